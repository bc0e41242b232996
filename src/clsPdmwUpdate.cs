/*
 * Opens document revisions from a PDMWorks vault in SolidWorks, then rebuilds and saves each one.
 * The result goes back into the vault as a replacement file. A caller sets options through the Set
 * methods and calls InitPDMWorksAdminConnection to log in as an admin and lock the server. It then
 * calls UpdateDocument, which logs out and unlocks at its end, so each UpdateDocument call needs a
 * fresh connection. UpdateDocument passes each revision to UpdateSpecificDocument, which checks
 * NeedsUpdate and downloads the file and its references to updatingDir; DoUpdate then does the
 * SolidWorks run, the vault replacement and the "_bk_" backup copy. docNameAndRevUpdatedArray
 * records each name and revision replaced during one UpdateDocument call, so NeedsUpdate reports
 * such a revision as already up to date.
 */
using Microsoft.VisualBasic;
using System;
using Interop.PDMWorksInternal;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Win32;

namespace swBackOfficeTask
{
	internal class clsPdmwUpdate
	{
		/// <summary>
		/// Port numbers that GetRequestPort (40000) and GetDataPort (30000) hand to the vault
		/// login.
		/// </summary>
		private long REQUESTPORT = 40000;
		private long DATAPORT = 30000;

		private clsLogger m_debugLogger;
		private clsLogger m_warningLogger;
		private string updatingDir;
		/// <summary>
		/// Late-bound vault connection. InitPDMWorksAdminConnection creates it, and AdminLogout or
		/// a failed login sets it to null; every vault call in the class goes through it.
		/// </summary>
		private dynamic pdmwConn;
		private bool useOldModTimes;
		/// <summary>
		/// Holds "name_rev" strings from GetArrayItemName for each file replaced in the vault
		/// during the current UpdateDocument call. Index 0 is never filled and entries start at
		/// index 1.
		/// </summary>
		private string[] docNameAndRevUpdatedArray;
		private string skippedFileInformationPath;
		private string updatedFileInformationPath;
		private bool updateLatestOnly;
		private bool doReOpenCheck;
		/// <summary>
		/// SolidWorks major version filled by GetSolidWorksVersion. NeedsUpdate compares document
		/// versions against it only when it is above zero.
		/// </summary>
		private int m_activeSWVersion;
		/// <summary>
		/// Last VersionHistory entry from the latest save, written by RunSolidWorksUpdate and
		/// cleared by UpdateSpecificDocument. ReplaceFile puts it into the vault comment text.
		/// </summary>
		private string swUpdatedVersion;
		/// <summary>
		/// Admin user whose server lock AdminLogout releases; it is set only after a successful
		/// admin login.
		/// </summary>
		private string lockedUserName;

		private SolidWorks.Interop.sldworks.SldWorks m_swApp;

		/// <summary>
		/// ANSI entry point; it fills three LARGE_INTEGER byte counts for the given root path.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "GetDiskFreeSpaceExA", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true)]
		private static extern int GetDiskFreeSpaceEx(string lpRootPathName, ref LARGE_INTEGER lpFreeBytesAvailableToCaller, ref LARGE_INTEGER lpTotalNumberOfBytes, ref LARGE_INTEGER lpTotalNumberOfFreeBytes);

		/// <summary>
		/// Joins two signed 32-bit halves into one unsigned 64-bit count, returned as a double; a
		/// negative half is read as unsigned by adding 2^32. Example: Lo = -1 gives 4294967295 and
		/// Hi = 1 gives 4294967296, for a total of 8589934591.
		/// </summary>
		private double CLargeInt(ref int Lo, ref int Hi)
		{
			double result = 0.0;
			double result2 = 0.0;

			if (Lo < 0)
			{
				result = Math.Pow(2.0, 32.0) + Lo;
			}
			else
			{
				result = (double)Lo;
			}

			if (Hi < 0)
			{
				result2 = Math.Pow(2.0, 32.0) + Hi;
			}
			else
			{
				result2 = (double)Hi;
			}

			return result + result2 * Math.Pow(2.0, 32.0);
		}

		/// <summary>
		/// When true, RunSolidWorksUpdate reopens each saved file as a final check before reporting
		/// success.
		/// </summary>
		public void SetDoReOpenCheck(ref bool setIn)
		{
			doReOpenCheck = setIn;
		}

		public void SetSolidWorks(ref SolidWorks.Interop.sldworks.ISldWorks objSolidWorks)
		{
			m_swApp = null;
			m_swApp = (SolidWorks.Interop.sldworks.SldWorks)objSolidWorks;
		}

		/// <summary>
		/// When true, UpdateDocument handles only the revision the vault returns for the name
		/// alone, and NeedsUpdate rejects any revision that differs from it.
		/// </summary>
		public void SetUpdateLatestOnly(ref bool setIn)
		{
			updateLatestOnly = setIn;
		}

		/// <summary>
		/// Passed on to the vault's ReplaceFile as 1 or 0.
		/// </summary>
		public void SetUseOldModTimes(ref bool setIn)
		{
			useOldModTimes = setIn;
		}

		/// <summary>
		/// Working folder for downloads, updated files and backups; paths in the class are built as
		/// updatingDir + "\\" + name.
		/// </summary>
		public void SetUpdatingDirectory(ref string setIn)
		{
			updatingDir = setIn;
		}

		/// <summary>
		/// Needs the warning logger made in the constructor; call it before UpdateDocument so skip
		/// warnings land in the chosen file.
		/// </summary>
		public void SetUpdateWarningFilePath(ref string setIn)
		{
			m_warningLogger.FilePath = setIn;
		}

		/// <summary>
		/// Deletes the "_bk_" backup files in the updating directory. It returns false, with a
		/// logged warning, when the delete fails.
		/// </summary>
		private bool CleanUpBackupFiles()
		{
			bool result = false;

			try
			{
				result = false;

				if (!string.IsNullOrEmpty(updatingDir))
				{
					// The pattern matches names with a dot followed later by "_bk_", such as
					// "bracket.SLDPRT_bk_B" as BackupFile builds them. Deletion stops at the first
					// failure, and the catch reports it.
					foreach (string backupFile in System.IO.Directory.GetFiles(updatingDir, "*.*_bk_*"))
						System.IO.File.Delete(backupFile);
				}

				result = true;
			}
			catch
			{
				result = false;

				string WarningString = $"Error: {Information.Err().Description} deleting backup files in {updatingDir}.";

				WarningOut(ref WarningString);
			}

			return result;
		}

		private bool DebugOut(ref string message)
		{
			return m_debugLogger.Log(message);
		}

		private bool WarningOut(ref string warningString)
		{
			return m_warningLogger.Log("PDMWorks Update Warning: " + warningString);
		}

		/// <summary>
		/// Decides whether one revision should be updated, returning false with a short reason in
		/// returnedErrString. When isSpecificDocument is false, only the file-type check runs.
		/// Otherwise it checks, in order, the already-updated record, then the saved SolidWorks
		/// version against the running one, then, with updateLatestOnly, whether this is the
		/// vault's newest revision. A failure in these lookups returns true with an empty reason,
		/// so errors let the update go ahead.
		/// </summary>
		private bool NeedsUpdate(dynamic document, bool isSpecificDocument, ref string returnedErrString)
		{
			bool result = false;
			dynamic specificDocument = null;
			string ErrorString;

			try
			{
				result = true;

				returnedErrString = "";

				string docName = null;
				string rev = null;
				int swVersion = 0;

				docName = document.Name;
				rev = document.Revision;
				string projectName = document.project;

				swVersion = -1;

				modBOUtilities boUtilities = new modBOUtilities();

				if (boUtilities.GetFileType(docName) == "")
				{
					result = false;
					returnedErrString = "Non-SolidWorks Document";
				}
				else if (isSpecificDocument)
				{
					if (GetFileHasAlreadyBeenUpdated(docName, rev))
					{
						result = false;
						returnedErrString = "Already Up To Date";
					}
					else
					{
						swVersion = document.SolidWorksVersion;

						// A document whose SolidWorksVersion is -1 is treated as needing an
						// update.
						if (swVersion != -1)
						{
							// With no known running version (zero or less) the comparison is
							// skipped and the revision counts as needing an update. Example: with
							// a running version of 8, a document version of 7 passes, 8 gives
							// "Already Up To Date" and 9 gives "Future Version".
							if (m_activeSWVersion > 0)
							{
								if (swVersion > m_activeSWVersion)
								{
									result = false;
									returnedErrString = "Future Version";
								}
								else if (swVersion == m_activeSWVersion)
								{
									result = false;
									returnedErrString = "Already Up To Date";
								}
							}
						}
						else
						{
							result = true;
						}
					}

					if (result && updateLatestOnly)
					{
						// The revision returned for the name alone is compared as text with rev;
						// any difference gives "Not Latest".
						specificDocument = pdmwConn.GetSpecificDocument(docName);

						if (specificDocument == null)
						{
							result = false;
							returnedErrString = "Revision Missing";
						}
						else
						{
							if (specificDocument.Revision.ToString() != rev)
							{
								result = false;
								returnedErrString = "Not Latest";
							}
						}
					}
				}
			}
			catch
			{
				result = true;

				returnedErrString = "";

				ErrorString = $"Error: {Information.Err().Description} in function NeedsUpdate.";

				WarningOut(ref ErrorString);
			}

			specificDocument = null;

			return result;
		}

		/// <summary>
		/// Puts a document into updatingDir and returns true when it is there. A "_bk_&lt;rev&gt;"
		/// copy left by BackupFile is renamed back to the plain name instead of being downloaded.
		/// Otherwise the document is saved from the vault after GetEnoughSizeOnDisk confirms room.
		/// The code after the try runs only when an exception was thrown, since every path inside
		/// the try returns.
		/// </summary>
		private bool GetDocumentToDisk(dynamic document, ref string returnedErrString)
		{
			bool result = false;
			double fileSize;
			string fileName;
			string rev;
			string arrayItem;
			string fileBackup;

			try
			{
				result = false;

				returnedErrString = "";

				fileSize = document.Size;
				fileName = document.Name;
				rev = document.Revision;
				arrayItem = updatingDir + "\\" + fileName;
				fileBackup = updatingDir + "\\" + fileName + "_bk_" + rev;

				// Convert.ToString(true) is "True", which GetFileAlreadyExistsOnDisk turns back
				// into true, so a found backup is renamed into place.
				if (GetFileAlreadyExistsOnDisk(fileBackup, arrayItem, Convert.ToString(true)))
				{
					result = true;
				}
				else if (GetEnoughSizeOnDisk(fileSize, updatingDir, ref returnedErrString))
				{
					document.save(updatingDir);
					result = true;
				}
				else
				{
					result = false;
					returnedErrString = "No Disk Space";
				}

				return result;
			}
			catch { }


			result = false;

			returnedErrString = System.Convert.ToString(Microsoft.VisualBasic.Information.Err().Description + " in function GetDocumentToDisk.");

			return result;
		}

		/// <summary>
		/// DoUpdate calls this after every SolidWorks run, before the file goes back to the vault.
		/// Failures go to the debug log only and return false.
		/// </summary>
		private bool CloseAllInSolidworks()
		{
			bool result = false;

			try
			{
				result = true;

				m_swApp.CloseAllDocuments(true);
			}
			catch
			{
				result = false;

				string ErrorString = $"PDMWorksError: {Information.Err().Description} in function CloseAllInSolidworks.";

				DebugOut(ref ErrorString);
			}

			return result;
		}

		/// <summary>
		/// Walks a document's references depth-first and updates, as references, those already in
		/// updatingDir. For each one it runs DoUpdate only when NeedsUpdate agrees and the
		/// recursive call returned true, closing the file afterwards. When no update is needed it
		/// still recurses and then closes the file. References not on disk are only logged. When
		/// the vault cannot find a reference revision, the method logs it, closes the file and
		/// returns at once, with result still true and the text in returnedErrString.
		/// </summary>
		private bool UpdateDocumentReferences(dynamic document, ref string returnedErrString)
		{
			bool result = false;
			dynamic references = null;
			dynamic specificDocument = null;
			string rName;
			string fileName;
			string fileNameAndRevisionString;
			short refNum;

			try
			{
				result = true;

				returnedErrString = "";

				string docName = null;
				docName = "";

				references = document.references;

				// A document with no references returns true at once.
				if (references.Count == 0)
				{
					return result;
				}

				string requestName2 = null;
				requestName2 = "";

				string rev2 = null;
				rev2 = "";

				string ERROR_TEXT = "";

				string startMessage = "Start updateDocumentReferences for " + Convert.ToString(document.Name) + " #References: " + Convert.ToString(references.Count);
				DebugOut(ref startMessage);

				refNum = 0;
				foreach (var reference in references)
				{
					// refNum only numbers the log lines.
					refNum = Convert.ToInt16(refNum + 1);

					rName = reference.Name;
					rev2 = reference.Revision;
					fileName = updatingDir + "\\" + rName;
					fileNameAndRevisionString = string.Format("Start Update Ref Number {0} Name: {1}", Convert.ToString(refNum), rName);

					DebugOut(ref fileNameAndRevisionString);

					if (System.IO.File.Exists(fileName))
					{
						specificDocument = pdmwConn.GetSpecificDocument(rName, rev2);

						if (specificDocument == null)
						{
							returnedErrString = "GetSpecificDocument failed in REFERENCE UPDATE " + rName + " Revision: " + rev2;

							DebugOut(ref returnedErrString);

							modBOUtilities.CloseInSolidworks(ref m_swApp, fileName);

							return result;
						}
						else
						{
							if (NeedsUpdate(specificDocument, true, ref ERROR_TEXT))
							{
								requestName2 = string.Format("Start Update Ref Number 3a{0} Name: {1}", Convert.ToString(refNum), rName);

								DebugOut(ref requestName2);

								if (UpdateDocumentReferences(specificDocument, ref returnedErrString))
								{
									// docName is passed as the error argument, so DoUpdate's
									// failure text does not reach this method's caller.
									DoUpdate(rName, fileName, rev2, true, ref docName);

									modBOUtilities.CloseInSolidworks(ref m_swApp, fileName);
								}
							}
							else
							{
								requestName2 = string.Format("Start Update Ref Number 3b{0} Name: {1}", Convert.ToString(refNum), rName);

								DebugOut(ref requestName2);

								UpdateDocumentReferences(specificDocument, ref returnedErrString);

								modBOUtilities.CloseInSolidworks(ref m_swApp, fileName);
							}
						}
					}
					else
					{
						fileNameAndRevisionString = string.Format("Start Update Ref Number 4 FILE DOES NOT EXIST{0} Name: {1}", Convert.ToString(refNum), rName);
						DebugOut(ref fileNameAndRevisionString);
					}
				}
			}
			catch
			{
				result = false;

				returnedErrString = Microsoft.VisualBasic.Information.Err().Description + " in function updateDocumentReferences.";
			}

			specificDocument = null;
			references = null;

			return result;
		}

		/// <summary>
		/// Downloads every reference of a document into updatingDir, then recursively the
		/// references of each one downloaded. A reference missing from the vault or failing to
		/// download is logged as a warning and skipped. Exceptions are logged too, so the method
		/// returns true in every path. References with a Size of 0 or less are passed over without
		/// a warning.
		/// </summary>
		private bool getDocumentReferences(dynamic document, ref string returnedErrString)
		{
			bool result = true;
			dynamic references = null;
			dynamic specificDocument = null;

			string ErrorText;

			try
			{
				result = true;

				returnedErrString = "";

				string rName = null;
				string rev2 = null;
				short refNum;

				string handleStr;
				string tempFileName;

				references = document.references;

				if (references.Count == 0)
				{
					return result;
				}

				refNum = 0;

				foreach (var reference in references)
				{
					refNum = Convert.ToInt16(refNum + 1);

					rName = reference.Name;
					rev2 = reference.Revision;

					handleStr = string.Format("Start Ref Number {0} Name: {1}", Convert.ToString(refNum), rName);

					DebugOut(ref handleStr);

					specificDocument = pdmwConn.GetSpecificDocument(rName, rev2);

					if (specificDocument == null)
					{
						string tempWarningString = "Unable to find document '" + rName + "' revision '" + rev2 + "' in SolidWorks Workgroup PDM vault but continuing with Update task.";

						WarningOut(ref tempWarningString);
					}
					else if (specificDocument.Size > 0)
					{
						if (GetDocumentToDisk(specificDocument, ref returnedErrString) == false)
						{
							if (returnedErrString == "")
							{
								string tempWarningString = "Unable to retrieve document '" + rName + "' revision '" + rev2 + "' from SolidWorks Workgroup PDM vault but continuing with Print task.";
								WarningOut(ref tempWarningString);
							}
							else
							{
								var fileIOError = Microsoft.VisualBasic.Information.Err().Description;
								WarningOut(ref fileIOError);
								// Cleared so one reference's error text does not carry into the
								// next iteration or back to the caller.
								returnedErrString = "";
							}
						}
						else
						{
							handleStr = "GetDocumentToDisk Ref Number " + Convert.ToString(refNum) + " Name: " + rName;
							DebugOut(ref handleStr);

							tempFileName = updatingDir + "\\" + rName;

							// The recursive call shares returnedErrString, and its return value is
							// not checked.
							getDocumentReferences(specificDocument, ref returnedErrString);
						}
					}
				}
			}
			catch
			{
				result = true;
				returnedErrString = "";
				ErrorText = Microsoft.VisualBasic.Information.Err().Description + " in GetDocumentReferences";

				WarningOut(ref ErrorText);
			}

			references = null;
			specificDocument = null;

			return result;
		}

		/// <summary>
		/// Runs the SolidWorks update on a file in updatingDir. On success it replaces the file in
		/// the vault, copies it to a "_bk_&lt;rev&gt;" backup and records the name and revision in
		/// docNameAndRevUpdatedArray. CloseAllInSolidworks runs between the SolidWorks step and the
		/// vault step whatever the outcome. A failed SolidWorks run or vault replacement deletes
		/// the local file.
		/// </summary>
		private bool DoUpdate(string documentName, string FileName, string rev, bool bIsReference, ref string returnedErrString)
		{
			bool result = false;

			try
			{
				result = false;
				returnedErrString = "";

				string errorString = null;
				errorString = "";

				short iSize = 0;
				string fileBackup = null;

				fileBackup = "";

				string startingMessage = "Start File Update: " + documentName + " Revision: " + rev;
				DebugOut(ref startingMessage);

				bool UpdateDocum = RunSolidWorksUpdate(FileName, ref errorString);

				CloseAllInSolidworks();

				if (UpdateDocum)
				{
					// The vault result alone decides success; the backup result below is followed
					// only by a log line.
					result = (bool)ReplaceFile(documentName, FileName, rev, useOldModTimes, ref returnedErrString);

					// fileBackup receives the backup's error text, not a path.
					bool backupResult = (bool)BackupFile(documentName, rev, ref fileBackup);
					startingMessage = "BackupFile Returned in DoUpdate for " + documentName + " Rev: " + rev;
					DebugOut(ref startingMessage);

				}
				else
				{
					result = false;
					returnedErrString = "Failed File Update: " + documentName + " Revision: " + rev;

					if (!string.IsNullOrEmpty(errorString))
					{
						startingMessage = "Failed File Update: " + documentName + " Revision: " + rev + " because the solidworks update failed. " + errorString;
						DebugOut(ref startingMessage);
					}
					else
					{
						startingMessage = "Failed File Update: " + documentName + " Revision: " + rev + " because the solidworks update failed";
						DebugOut(ref startingMessage);
					}
				}

				if (result)
				{
					iSize = 0;

					// Grows the record by one and appends at the end. Example: after
					// UpdateDocument resizes it to length 1, the upper bound of 0 gives iSize 1, a
					// new length-2 array and the entry at index 1; the next success writes index
					// 2.
					iSize = (short)(docNameAndRevUpdatedArray.GetUpperBound(0) + 1);

					string[] newArray = new string[iSize + 1];
					if (docNameAndRevUpdatedArray is object)
					{
						System.Array.Copy(docNameAndRevUpdatedArray, newArray, Math.Min(docNameAndRevUpdatedArray.Length, newArray.Length)); // preserve the original Array Data
					}
					docNameAndRevUpdatedArray = newArray;
					docNameAndRevUpdatedArray[(int)iSize] = GetArrayItemName(documentName, rev);

					startingMessage = "Succeeded DoUpdate for " + documentName + " Rev: " + rev;
					DebugOut(ref startingMessage);
				}
				else
				{

					result = false;

					if (returnedErrString == "")
					{
						returnedErrString = "Failed File Replace: " + documentName + " Revision: " + rev;
					}

					startingMessage = "Failed File Update: " + documentName + " Revision: " + rev + " because the vault failed to replace the file";
					DebugOut(ref startingMessage);

					// Removes the local copy so no half-processed file stays in updatingDir.
					System.IO.File.Delete(FileName);
				}

				return result;
			}
			catch { }

			result = false;

			string exceptionMessage = "Failed File Update: " + documentName + " Revision: " + rev + " " + Microsoft.VisualBasic.Information.Err().Description + " in function UpdateSpecificDocument.";

			DebugOut(ref exceptionMessage);

			returnedErrString = Microsoft.VisualBasic.Information.Err().Description + " in UpdateSpecificDocument.";

			return result;
		}

		/// <summary>
		/// Handles one revision. It skips with a warning when NeedsUpdate says no or the vault Size
		/// is zero or less, and both skips return true. Otherwise it downloads the file and its
		/// references and runs DoUpdate. It returns false when the download or DoUpdate fails. The
		/// result is declared dynamic but holds a bool.
		/// </summary>
		private dynamic UpdateSpecificDocument(ref dynamic specificDocument, ref string returnedErrString)
		{

			dynamic result = null;
			string docName;
			string fileName;
			string rev;
			string message;

			try
			{
				result = false;

				returnedErrString = "";

				// Cleared so ReplaceFile falls back to the running SolidWorks revision unless this
				// document's save sets a new value.
				swUpdatedVersion = "";

				if (specificDocument == null)
				{

					result = false;
					returnedErrString = "Error";
				}
				else
				{
					docName = specificDocument.Name;
					fileName = updatingDir + "\\" + docName;
					rev = specificDocument.Revision;

					if (NeedsUpdate(specificDocument, true, ref returnedErrString) == false)
					{
						if (returnedErrString != "")
						{
							message = "Skipping file: " + docName + " Revision: " + rev + ". " + returnedErrString;
							WarningOut(ref message);
						}

						// A skip counts as success, so its reason is dropped once logged.
						returnedErrString = "";
						result = true;
					}
					else
					{
						if (specificDocument.Size <= 0)
						{
							message = "Skipping file: " + docName + " Revision: " + rev + " does not exist in the vault";
							WarningOut(ref message);
							result = true;
						}
						else if (!GetDocumentToDisk(specificDocument, ref returnedErrString))
						{
							result = false;
						}
						else
						{
							if (!getDocumentReferences(specificDocument, ref returnedErrString))
							{
								if (returnedErrString == "")
								{
									message = "Skipping file: " + docName + " Revision: " + rev + " is missing some references";
									WarningOut(ref message);
								}
								else
								{
									message = "Skipping file: " + docName + " Revision: " + rev + " Reason: " + returnedErrString;
									WarningOut(ref message);
								}

								// The downloaded file is deleted so it is not left in updatingDir.
								System.IO.File.Delete(fileName);
								result = false;
							}
							else
							{
								result = DoUpdate(docName, fileName, rev, false, ref returnedErrString);
							}
						}
					}
				}
			}
			catch
			{
				result = false;

				returnedErrString = Microsoft.VisualBasic.Information.Err().Description + " in function UpdateSpecificDocument.";
			}

			return result;
		}

		/// <summary>
		/// Public entry point; it expects InitPDMWorksAdminConnection to have succeeded so pdmwConn
		/// is set. It creates SolidWorks when none was passed in and reads its version. It then
		/// updates either the revision the vault returns for the name alone (updateLatestOnly) or
		/// every revision the vault lists. In the all-revisions case, result and returnedErrString
		/// hold only the last revision's outcome.
		/// </summary>
		public dynamic UpdateDocument(string documentName, ref string returnedErrString)
		{
			dynamic result = null;
			dynamic x = null;
			dynamic specificDocument = null;

			try
			{
				returnedErrString = "";

				modMainClassMod mainClass = new modMainClassMod();

				var isNotSilent = false;

				if (m_swApp is null)
				{
					m_swApp = (SolidWorks.Interop.sldworks.SldWorks)mainClass.CreateSWObject(isNotSilent);
				}

				modBOUtilities mod2 = new modBOUtilities();

				if (GetSolidWorksVersion() == false)
				{
					returnedErrString = "SW Version missing";
				}
				else
				{
					// Resizing to one element drops entries kept from an earlier call, since index
					// 0 is never written. Within this call the record then stops a revision from
					// being processed twice.
					Array.Resize(ref docNameAndRevUpdatedArray, 1);

					if (updateLatestOnly)
					{
						specificDocument = pdmwConn.GetSpecificDocument(documentName);

						if (specificDocument == null)
						{
							returnedErrString = "Error Retrieving Document From Vault";
						}
						else
						{
							result = UpdateSpecificDocument(ref specificDocument, ref returnedErrString);
						}
					}
					else
					{
						x = pdmwConn.GetSpecificDocument(documentName);

						object[] revsArray = (object[])x.Revisions;

						foreach (var specDoc in revsArray)
						{
							specificDocument = specDoc;

							// Null entries in the revision list are skipped.
							if (specificDocument != null)
							{
								result = UpdateSpecificDocument(ref specificDocument, ref returnedErrString);
							}
						}
					}
				}
			}
			catch
			{
				result = false;

				returnedErrString = Microsoft.VisualBasic.Information.Err().Description + " in UpdateDocument.";
			}

			// Runs after the catch, so the lock and login are released on both the normal and the
			// error path.
			AdminLogout();
			specificDocument = null;
			x = null;

			return result;
		}

		/// <summary>
		/// Checks free space on the drive holding directoryForFiles through
		/// DriveInfo.AvailableFreeSpace. Example: a sizeNeeded of 10000 bytes with 12000 free fails
		/// the first check (13000 &gt; 12000) and triggers the cleanup. An exception returns false
		/// with its text.
		/// </summary>
		private bool GetEnoughSizeOnDisk(double sizeNeeded, string directoryForFiles, ref string returnedErrString)
		{
			bool result = false;

			try
			{
				result = false;

				returnedErrString = "";

				double diskSize = 0.0;
				LARGE_INTEGER i64FreeBytesToCaller = default(LARGE_INTEGER);
				LARGE_INTEGER i64TotalBytes = default(LARGE_INTEGER);
				LARGE_INTEGER i64FreeBytes = default(LARGE_INTEGER);

				diskSize = new System.IO.DriveInfo(System.IO.Path.GetPathRoot(directoryForFiles)).AvailableFreeSpace;

				// Requires 3000 bytes of headroom beyond the file size. If that check fails, this
				// deletes the earlier "_bk_" backups in the updating directory, then checks free
				// space once more.
				if (sizeNeeded + 3000d > diskSize)
				{
					CleanUpBackupFiles();

					diskSize = new System.IO.DriveInfo(System.IO.Path.GetPathRoot(directoryForFiles)).AvailableFreeSpace;

					if (sizeNeeded + 3000d > diskSize)
					{
						result = false;
					}
					else
					{
						result = true;
					}
				}
				else
				{
					result = true;
				}
			}
			catch
			{
				result = false;

				returnedErrString = Microsoft.VisualBasic.Information.Err().Description + " in function GetEnoughSizeOnDisk.";
			}

			return result;
		}

		/// <summary>
		/// Copies the updated file to "&lt;name&gt;_bk_&lt;rev&gt;" in updatingDir, the name
		/// GetDocumentToDisk and CleanUpBackupFiles look for. File.Copy here does not overwrite, so
		/// an existing backup for the same revision throws, and the method returns false with the
		/// error text.
		/// </summary>
		private dynamic BackupFile(dynamic fnIn, dynamic RevIn, ref string returnedErrString)
		{
			dynamic result = null;

			try
			{
				result = false;
				returnedErrString = "";

				string backupName = null;
				string dname = null;
				dname = updatingDir + "\\" + fnIn.ToString();
				backupName = updatingDir + "\\" + fnIn.ToString() + "_bk_" + RevIn.ToString();

				System.IO.File.Copy(dname, backupName);

				result = true;
			}
			catch
			{
				result = false;

				returnedErrString = Microsoft.VisualBasic.Information.Err().Description + " in function BackupFile.";
			}

			return result;
		}

		/// <summary>
		/// Returns true when backupName exists, first renaming it to documentName when
		/// renameTheDocument parses as true. The check runs only when the VB Err number is anything
		/// other than 1. An exception from Rename is not caught here and reaches
		/// GetDocumentToDisk's catch.
		/// </summary>
		private bool GetFileAlreadyExistsOnDisk(string backupName, string documentName, string renameTheDocument)
		{
			bool result = false;

			result = false;

			if ((Information.Err().Number < 0) || (!(Information.Err().Number == 1)))
			{
				if (System.IO.File.Exists(backupName))
				{
					if (Convert.ToBoolean(renameTheDocument))
					{
						result = true;
						Microsoft.VisualBasic.FileSystem.Rename(backupName, documentName);
					}
					else
					{
						result = true;
					}
				}
			}
			else
			{
				result = false;
			}

			return result;
		}

		/// <summary>
		/// Example: "bracket.SLDPRT" and "B" give "bracket.SLDPRT_B"; lookups compare this text
		/// exactly, case included.
		/// </summary>
		private string GetArrayItemName(dynamic docNameIn, dynamic RevIn)
		{
			return System.Convert.ToString((docNameIn.ToString() + "_" + RevIn.ToString()));
		}

		private bool GetFileHasAlreadyBeenUpdated(dynamic docNameIn, dynamic RevIn)
		{
			bool result = false;

			try
			{
				string itemName;
				short iPlace;

				if (Information.IsArray(docNameAndRevUpdatedArray))
				{
					itemName = GetArrayItemName(docNameIn, RevIn);

					// Searches only when index 1 exists, since index 0 is the empty slot left by
					// UpdateDocument's resize.
					if (docNameAndRevUpdatedArray.GetUpperBound(0) > 0)
					{
						for (iPlace = 0; iPlace <= docNameAndRevUpdatedArray.GetUpperBound(0); iPlace++)
						{
							if (docNameAndRevUpdatedArray[iPlace] == itemName)
							{
								result = true;
								break;
							}
						}
					}
				}

			}
			catch
			{
				result = false;
			}

			return result;
		}

		/// <summary>
		/// Sends the local file back to the vault as the new content of revision rev, with the
		/// comment "File Revision (&lt;rev&gt;) SolidWorks Version (&lt;version&gt;)". The version
		/// is swUpdatedVersion when RunSolidWorksUpdate set it, otherwise m_swApp.RevisionNumber().
		/// useOldDates goes over as 1 or 0, and a return of 0 from the vault counts as success.
		/// </summary>
		private dynamic ReplaceFile(string DocName, string fn, string rev, bool useOldDates, ref string returnedErrString)
		{
			dynamic result = null;
			IPDMWConnectionInternal vaultMan = null;

			try
			{
				result = false;
				returnedErrString = "";

				string tempVersion;

				if (swUpdatedVersion == "")
				{
					tempVersion = "File Revision (" + rev + ") SolidWorks Version (" + m_swApp.RevisionNumber() + ")";
				}
				else
				{
					tempVersion = "File Revision (" + rev + ") SolidWorks Version (" + swUpdatedVersion + ")";
				}

				if (pdmwConn == null)
				{
					returnedErrString = "Bad Connection to Vault";
				}
				else
				{
					// The cast to the internal interface throws when the object does not support
					// it, and the catch reports the error.
					vaultMan = (IPDMWConnectionInternal)pdmwConn;

					if (vaultMan is null)
					{
						returnedErrString = "Bad Connection to Vault";
					}
					else
					{
						if (vaultMan.ReplaceFile(fn, tempVersion, rev, System.Convert.ToInt32(useOldDates)) == 0)
						{
							result = true;
							string fileUpdatedMessage = "File Updated: " + DocName + " Revision: " + rev;
							DebugOut(ref fileUpdatedMessage);
						}
						else
						{
							string replaceFileFailedMessage = "ReplaceFile failed: " + DocName + " Revision: " + rev;
							DebugOut(ref replaceFileFailedMessage);
						}
					}
				}
			}
			catch
			{
				result = false;

				returnedErrString = Microsoft.VisualBasic.Information.Err().Description + " in function ReplaceFile.";
			}

			vaultMan = null;

			return result;
		}

		/// <summary>
		/// Fills m_activeSWVersion through modBOUtilities; UpdateDocument stops with "SW Version
		/// missing" when this returns false.
		/// </summary>
		public bool GetSolidWorksVersion()
		{
			modBOUtilities mod2 = new modBOUtilities();

			 return mod2.GetSolidWorksVersion(ref m_swApp, ref m_activeSWVersion);
		}

		/// <summary>
		/// Creates the vault connection by ProgID and logs in through AdminLogin; this must succeed
		/// before UpdateDocument. On any failure, pdmwConn is null and returnedErrString holds a
		/// reason, "Login to Vault Failed" when nothing more specific was given.
		/// </summary>
		public bool InitPDMWorksAdminConnection(ref string returnedErrString)
		{
			bool result = false;

			try
			{
				returnedErrString = "";
				pdmwConn = Interaction.CreateObject("PDMWorks.PDMWConnection");

				if (pdmwConn == null)
				{
					returnedErrString = "Login to Vault Failed";
				}
				else
				{
					if (AdminLogin(ref returnedErrString))
					{
						result = true;
					}
					else
					{
						pdmwConn = null;

						if (returnedErrString == "")
						{
							returnedErrString = "Login to Vault Failed";
						}
					}
				}

				return result;
			}
			catch { }

			result = false;

			returnedErrString = System.Convert.ToString(Microsoft.VisualBasic.Information.Err().Description + " in function InitPDMWorksAdminConnection.");
			pdmwConn = null;

			return result;
		}

		public long GetDataPort(SolidWorks.Interop.sldworks.SldWorks swApp)
		{

			long result = 0L;
			long _SWVersion;

			_SWVersion = modBOUtilities.GetSWVersion(ref swApp);
			string.Concat("HKEY_LOCAL_MACHINE\\SOFTWARE\\SolidWorks\\SolidWorks ", System.Convert.ToString(_SWVersion), "\\PDMWorks Workgroup\\Client\\");

			// result stays 0 up to this check, so the method returns DATAPORT, 30000.
			if (result == 0)
			{
				result = DATAPORT;
			}

			return result;
		}

		public long GetRequestPort(SolidWorks.Interop.sldworks.SldWorks swApp)
		{
			long result = 0L;
			long _SWVersion;

			_SWVersion = modBOUtilities.GetSWVersion(ref swApp);
			string.Concat("HKEY_LOCAL_MACHINE\\SOFTWARE\\SolidWorks\\SolidWorks ", System.Convert.ToString(_SWVersion), "\\PDMWorks Workgroup\\Client\\");

			// result stays 0 up to this check, so the method returns REQUESTPORT, 40000.
			if (result == 0)
			{
				result = REQUESTPORT;
			}

			return result;
		}

		/// <summary>
		/// Logs in with the user name, password and vault computer read from the current user's
		/// registry, and checks that the user is a vault admin. It then locks the server for that
		/// user. A missing user name or computer fails before any login, while an empty password is
		/// passed on. A non-admin is logged out and gets "User Not Admin".
		/// </summary>
		private bool AdminLogin(ref string returnedErrString)
		{
			bool result = false;
			dynamic userMan = null;
			dynamic user = null;

			try
			{
				returnedErrString = "";

				string pdmwUserName;
				string pdmwPassword, pdmwComputer;

				if (pdmwConn == null)
				{
					returnedErrString = "Login to Vault Failed";
				}
				else
				{
					pdmwUserName = GetUserName();
					pdmwPassword = GetPassword();
					pdmwComputer = GetVaultComputer();

					if (string.IsNullOrEmpty(pdmwUserName) || string.IsNullOrEmpty(pdmwComputer))
					{
						returnedErrString = "Login to Vault Failed2";
					}
					else
					{
						// Both port getters receive m_swApp for their version lookup.
						pdmwConn.Login(pdmwUserName, pdmwPassword, pdmwComputer, GetRequestPort(m_swApp), GetDataPort(m_swApp));
						userMan = pdmwConn.users;
						user = userMan.Item(pdmwUserName);

						if (user.IsAdmin == false)
						{
							pdmwConn.Logout();
							returnedErrString = "User Not Admin";
						}
						else
						{
							result = true;
							lockedUserName = pdmwUserName;

							var tempDynamicPdmwConn = (IPDMWConnectionInternal)pdmwConn;

							tempDynamicPdmwConn.LockServerForUser(lockedUserName);
						}
					}
				}

			}
			catch
			{
				result = false;

				returnedErrString = Microsoft.VisualBasic.Information.Err().Description + " in AdminLogin.";
			}

			userMan = null;
			user = null;

			return result;
		}

		/// <summary>
		/// Releases the server lock when lockedUserName is not empty, then logs out. pdmwConn is
		/// set to null whatever happened, so another InitPDMWorksAdminConnection is needed before
		/// more vault calls. It returns false only when unlock or logout throws.
		/// </summary>
		private bool AdminLogout()
		{
			bool result = false;
			IPDMWConnectionInternal vaultMan = null;

			try
			{
				if (pdmwConn != null)
				{
					vaultMan = (IPDMWConnectionInternal)pdmwConn;

					if (lockedUserName != "" && vaultMan != null)
					{
						vaultMan.UnlockServerForUser();
					}

					vaultMan = null;

					pdmwConn.Logout();
				}
				result = true;
			}
			catch
			{
				result = false;
			}

			pdmwConn = null;
			vaultMan = null;

			return result;
		}

		/// <summary>
		/// Joins hive and path into the full key name Registry.GetValue expects. It returns "" when
		/// the value is absent or reading it throws; Registry.GetValue gives null when the key
		/// itself is missing, which AdminLogin's IsNullOrEmpty checks also cover.
		/// </summary>
		private string GetRegistryValue(string hkeyIn, string pathIn, string strValueIn)
		{
			string result = null;

			try
			{
				result = "";
				result = (string)Registry.GetValue(hkeyIn + pathIn, strValueIn, "");
			}
			catch
			{
				result = "";
			}

			return result;
		}

		/// <summary>
		/// The three login values sit under one key, with the names Temp-1, Temp-2 and Temp-3 read
		/// by these three getters in that order.
		/// </summary>
		private string GetUserName()
		{
			return System.Convert.ToString(GetRegistryValue(userRoot, ADMINLOGINREGPATH, "Temp-1"));
		}

		private string GetPassword()
		{
			return System.Convert.ToString(GetRegistryValue(userRoot, ADMINLOGINREGPATH, "Temp-2"));
		}

		private string GetVaultComputer()
		{
			return System.Convert.ToString(GetRegistryValue(userRoot, ADMINLOGINREGPATH, "Temp-3"));
		}

		/// <summary>
		/// Opens a document silently in SolidWorks, returning true at once when it is already open.
		/// The document type comes from modBOUtilities.GetFileType; a type other than part,
		/// assembly or drawing opens nothing and returns false. Load warnings and the
		/// file-not-found error are checked in a fixed order, and only the first match sets
		/// returnedErrString. Any of them, or a null model, returns false. An exception closes the
		/// document and returns false.
		/// </summary>
		private bool OpenDoc(string docNameIn, ref string returnedErrString)
		{
			bool result = false;
			dynamic tempModel = null;
			string fileType;

			try
			{
				returnedErrString = "";

				int lOpenDocFileErrors = 0;
				int lOpenDocFileWarnings = 0;

				bool ret;

				modBOUtilities mod2 = new modBOUtilities();
				fileType = mod2.GetFileType(docNameIn);

				if (m_swApp.GetOpenDocumentByName(docNameIn) != null)
				{
					result = true;
					return result;
				}

				lOpenDocFileWarnings = 0;

				if (fileType == "SW_PART_TYPE" || fileType == "SW_PART_TYPE_OLD")
				{
					tempModel = m_swApp.OpenDoc6(docNameIn, (int)SolidWorks.Interop.swconst.swDocumentTypes_e.swDocPART, (int)SolidWorks.Interop.swconst.swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref lOpenDocFileErrors, ref lOpenDocFileWarnings);
				}
				else if (fileType == "SW_ASSEMBLY_TYPE" || fileType == "SW_ASSEMBLY_TYPE_OLD")
				{
					tempModel = m_swApp.OpenDoc6(docNameIn, (int)SolidWorks.Interop.swconst.swDocumentTypes_e.swDocASSEMBLY, (int)SolidWorks.Interop.swconst.swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref lOpenDocFileErrors, ref lOpenDocFileWarnings);
				}
				else if (fileType == "SW_DRAWING_TYPE" || fileType == "SW_DRAWING_TYPE_OLD")
				{
					tempModel = m_swApp.OpenDoc6(docNameIn, (int)SolidWorks.Interop.swconst.swDocumentTypes_e.swDocDRAWING, (int)SolidWorks.Interop.swconst.swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref lOpenDocFileErrors, ref lOpenDocFileWarnings);
				}

				ret = true;

				if ((lOpenDocFileWarnings & (int)SolidWorks.Interop.swconst.swFileLoadWarning_e.swFileLoadWarning_ReadOnly) != 0)
				{
					returnedErrString = "File was marked as read only";
					ret = false;
				}
				else if ((lOpenDocFileWarnings & (int)SolidWorks.Interop.swconst.swFileLoadWarning_e.swFileLoadWarning_SharingViolation) != 0)
				{
					returnedErrString = "File was locked by another user";
					ret = false;
				}
				else if ((lOpenDocFileWarnings & (int)SolidWorks.Interop.swconst.swFileLoadWarning_e.swFileLoadWarning_ViewOnlyRestrictions) != 0)
				{
					returnedErrString = "File has view-only restriction";
					ret = false;
				}
				else if ((lOpenDocFileErrors & (int)SolidWorks.Interop.swconst.swFileLoadError_e.swFileNotFoundError) != 0)
				{
					returnedErrString = "File is missing references";
					ret = false;
				}

				if (tempModel == null)
				{
					string warningMessage = "555:  PART IS NOTHING " + docNameIn;
					DebugOut(ref warningMessage);
				}

				if (!ret)
				{
					string warningMessage = "555:  ret = False " + docNameIn;
					DebugOut(ref warningMessage);
				}

				if ((ret == false) || (tempModel == null))
				{
					result = false;
				}
				else
				{
					result = true;
				}
			}
			catch
			{
				modBOUtilities.CloseInSolidworks(ref m_swApp, docNameIn);

				returnedErrString = "Document failed to open in SolidWorks";

				string ERROR_TEXT = "5555:  OpenDoc ERRORHANDLER " + docNameIn + " " + Information.Err().Description;
				DebugOut(ref ERROR_TEXT);

				result = false;
			}

			tempModel = null;

			return result;
		}

		/// <summary>
		/// Opens, activates, rebuilds and saves one document, then closes it and judges the save.
		/// Drawings first go through clsApplication to activate sheets, check failed features and
		/// write sheet bitmaps. After saving, the last VersionHistory entry goes to
		/// swUpdatedVersion for ReplaceFile. Save errors, rebuild warnings or, with doReOpenCheck,
		/// a failed reopen return false with a reason.
		/// </summary>
		private bool RunSolidWorksUpdate(string docNameIn, ref string returnedErrString)
		{
			bool result = false;
			SolidWorks.Interop.sldworks.ModelDoc2 swModel = null;

			try
			{
				returnedErrString = "";

				string fileType = null;
				int lOpenDocFileErrors = 0;
				int lOpenDocFileWarnings = 0;
				dynamic answer = null;
				string fileName = null;
				short lversion = 0;

				modBOUtilities mod2 = new modBOUtilities();

				fileType = mod2.GetFileType(docNameIn);

				if (OpenDoc(docNameIn, ref returnedErrString) == false)
				{
					result = false;
					return result;
				}

				swModel = m_swApp.ActivateDoc(docNameIn);

				if (swModel != null)
				{
					if (fileType == "SW_DRAWING_TYPE" || fileType == "SW_DRAWING_TYPE_OLD")
					{
						clsApplication clsAPP = new clsApplication();
						clsAPP.ResultPath = updatingDir;
						clsAPP.glbProcessID = 0;
						clsAPP.MultiSession = false;

						answer = clsAPP.ActivateSheets();
						// An answer of 1 from ActivateSheets writes two warning lines through
						// RecordLine.
						if (System.Convert.ToInt32(answer) == 1)
						{
							m_swApp.RecordLine(("'*** WARNING - Fatal Error"));
							m_swApp.RecordLine("'*** Failure Changing Sheets");
						}

						fileName = System.IO.Path.GetFileName(docNameIn.Replace('\\', System.IO.Path.DirectorySeparatorChar));
						// Strips everything from the first dot onward. Example: "a.b.SLDPRT" gives
						// "a", and the bitmap prefix becomes "<updatingDir>\a__".
						fileName = fileName.Substring(0, fileName.Length - System.Convert.ToString(fileName.Substring(fileName.IndexOf("."))).Length);
						string swBMPFile = updatingDir + "\\" + fileName + "__";
						answer = clsAPP.FailFeatureInSheets(ref updatingDir, ref swBMPFile);
						clsAPP.GetBMPInSheets(ref swBMPFile);
					}


					if (fileType == "SW_PART_TYPE" || fileType == "SW_PART_TYPE_OLD" || fileType == "SW_ASSEMBLY_TYPE" || fileType == "SW_ASSEMBLY_TYPE_OLD")
					{
						clsApplication clsAPP = new clsApplication();
						clsAPP.ResultPath = updatingDir;
						clsAPP.glbProcessID = 0;
						clsAPP.MultiSession = false;

						string compName = updatingDir;

						if (System.Convert.ToInt32(answer) == 1)
						{
							m_swApp.RecordLine(("'*** WARNING - Fatal Error"));
							m_swApp.RecordLine("'*** Assembly Config Failure");
						}

					}

					swModel.Rebuild((int)SolidWorks.Interop.swconst.swRebuildOptions_e.swRebuildAll);

					var tempSwModel = swModel;

					// Silent save that also saves referenced documents and updates inactive views;
					// lOpenDocFileErrors and lOpenDocFileWarnings receive the save results checked
					// below.
					tempSwModel.Save3((int)SolidWorks.Interop.swconst.swSaveAsOptions_e.swSaveAsOptions_Silent | (int)SolidWorks.Interop.swconst.swSaveAsOptions_e.swSaveAsOptions_SaveReferenced | (int)SolidWorks.Interop.swconst.swSaveAsOptions_e.swSaveAsOptions_UpdateInactiveViews, ref lOpenDocFileErrors, ref lOpenDocFileWarnings);

					string[] versionHistory = swModel.VersionHistory();

					// Takes the last element of the history array.
					lversion = (short)versionHistory.GetUpperBound(0);
					swUpdatedVersion = versionHistory[lversion];

					swModel = null;

					// Closing comes before the result checks, so the document is closed whatever
					// the save reported; a reopen under doReOpenCheck leaves it open again for
					// DoUpdate's CloseAllInSolidworks.
					modBOUtilities.CloseInSolidworks(ref m_swApp, docNameIn);

					if (lOpenDocFileErrors > 0)
					{
						result = false;
						returnedErrString = mod2.GetErrorStringFromError(ref lOpenDocFileErrors);
					}
					else if ((lOpenDocFileWarnings & (int)SolidWorks.Interop.swconst.swFileSaveWarning_e.swFileSaveWarning_RebuildError) != 0)
					{
						result = false;
						returnedErrString = "Rebuild errors on save.";
					}
					else if (doReOpenCheck)
					{
						if (OpenDoc(docNameIn, ref returnedErrString) == false)
						{
							string ERROR_TEXT = "RunSolidWorksUpdate:  REOPENDOC FAILED 2  " + docNameIn;
							DebugOut(ref ERROR_TEXT);

							result = false;
						}
						else
						{
							result = true;
						}
					}
					else
					{
						result = true;
					}
				}
				else
				{
					m_swApp.SendMsgToUser(("Document failed to open in SolidWorks"));

					returnedErrString = "Document failed to open in SolidWorks";

					string warningMessage = "RunSolidWorksUpdate Document failed to open in SolidWorks: " + docNameIn;
					DebugOut(ref warningMessage);

					result = false;

					modBOUtilities.CloseInSolidworks(ref m_swApp, docNameIn);
				}
			}
			catch
			{
				// result can still be true here when the exception came after success was set.
				// Only a false result closes the document and sets a message, and an earlier
				// reason is kept.
				if (result == false)
				{
					modBOUtilities.CloseInSolidworks(ref m_swApp, docNameIn);

					if (returnedErrString == "")
					{
						returnedErrString = ("PDMWorksError: " + Information.Err().Description + " in function RunSolidWorksUpdate.");
					}
				}
			}

			swModel = null;

			return result;
		}

		/// <summary>
		/// Turns the warning logger on and the debug logger off from construction; the Set methods
		/// and every logging call rely on both existing.
		/// </summary>
		private void Class_Initialize_Renamed()
		{
			m_swApp = null;
			m_debugLogger = new clsLogger();
			m_warningLogger = new clsLogger();
			m_debugLogger.IsEnabled = false;
			m_warningLogger.IsEnabled = true;
		}

		public clsPdmwUpdate()
		{
			Class_Initialize_Renamed();
		}
		private void Class_Terminate_Renamed()
		{
			m_debugLogger = null;
			m_warningLogger = null;
			m_swApp = null;
		}
		/// <summary>
		/// The finalizer only drops references; it does not log out of the vault or release a lock.
		/// </summary>
		~clsPdmwUpdate()
		{
			Class_Terminate_Renamed();
		}

		/// <summary>
		/// Matches the Win32 LARGE_INTEGER layout, low 32 bits first, as GetDiskFreeSpaceEx writes
		/// it; CLargeInt takes its two halves.
		/// </summary>
		private struct LARGE_INTEGER
		{
			public int lowpart;
			public int highpart;
		}

		/// <summary>
		/// userRoot + ADMINLOGINREGPATH forms the key that GetUserName, GetPassword and
		/// GetVaultComputer read.
		/// </summary>
		private const string userRoot = @"HKEY_CURRENT_USER\";
		private const string ADMINLOGINREGPATH = @"Software\SolidWorks\Applications\PDMWorks Workgroup\TempAdminUser\";
		private const int ERROR_SUCCESS = 0;
	}
}
