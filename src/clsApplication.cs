/*
 * Works on the active document of a running SolidWorks session. It lists the features that report
 * errors, per drawing sheet or per configuration, into .dat files under a working directory. It
 * also steps through every sheet or configuration and then restores the starting one, counts
 * assembly components through swApp.RecordLine, saves sheet bitmaps and times steps. Most methods
 * get the application the same way: with MultiSession set they attach through
 * modMainClassMod.MyCreateObj using glbProcessID, and if that yields null they fall back to
 * CreateSWObject. Several methods record a step name before risky calls, and the catch block uses
 * it to decide whether to log, return quietly or rethrow. Progress and failures go to TraceLog.log
 * under ResultPath, and the .dat writers share the fixed VB file numbers 5 and 6.
 */
using Microsoft.VisualBasic;
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace swBackOfficeTask
{
	public class clsApplication
	{
#pragma warning disable 0169
		string[] strArr = new string[30001];
#pragma warning restore 0169
#pragma warning disable 0649
		public struct TIMECAPS
		{
			public int wPeriodMin;
			public int wPeriodMax;
		}
#pragma warning restore 0649
		private TIMECAPS tc;
		/// <summary>
		/// Start reading of Environment.TickCount in milliseconds, set by StartTimer and compared
		/// with lngEnd by StopTimer, so StopTimer gives a meaningful value only after StartTimer
		/// has run on the same instance.
		/// </summary>
		private int lngStart;
		private int lngEnd;

		[DllImport("winmm.dll", EntryPoint = "timeGetDevCaps", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
		private static extern int timeGetDevCaps(ref TIMECAPS lpTimeCaps, int uSize);
		[DllImport("winmm.dll", EntryPoint = "timeGetTime", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
		private static extern int timeGetTime();
		[DllImport("winmm.dll", EntryPoint = "timeBeginPeriod", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
		private static extern int timeBeginPeriod(int uPeriod);
		[DllImport("winmm.dll", EntryPoint = "timeEndPeriod", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
		private static extern int timeEndPeriod(int uPeriod);

		public string PathName;
		public string InputFile;
		public string InpPath;
		public bool Failure;
		public string FailureFile;
		public object tolerance;
		public string NameOnly;
		/// <summary>
		/// Process id handed to modMainClassMod.MyCreateObj when MultiSession is true, and passed
		/// by reference to the drawing-view, feature-tree and journal helpers.
		/// </summary>
		public int glbProcessID;
		public string SWPath;
		public string AltBaseLinePath;
		public string JournFile;
		public bool MultiSession;
		public string SWBuild;
		/// <summary>
		/// Folder that WriteTraceLog appends TraceLog.log to; when it is null the path becomes just
		/// \TraceLog.log, because null concatenates as an empty string.
		/// </summary>
		public string ResultPath;
		public string BLFile;
		public string perfLog;

		/// <summary>
		/// Writes one line per drawing sheet listing the features whose GetErrorCode is nonzero,
		/// plus a separate file holding the sheet count, both under WorkDir. Returns true on
		/// success, and false when a failure is caught at a recorded step.
		/// </summary>
		public bool FailFeatureInSheets(ref string WorkDir, ref string BMPResultPathName)
		{
			bool result = false;
			string errStep = null;
			SldWorks swApp = null;
			DrawingDoc swDrawing = null;
			ModelDoc2 swModel;
			int nFeatCount;
			int NumSheets;
			string[] SheetNames = null;
			string strName = null;
			int nFeatErrCode;
			int i;
			int j;
			string Line = null;
			string ErrorChars = null;

			Line = "";

			try
			{
				result = true;
				modMainClassMod StartSw = new modMainClassMod();
				// errStep stays null unless MultiSession is on, so without it any exception from
				// this method is rethrown to the caller.
				if (MultiSession)
				{
					errStep = "Err_MyCreateObject";
					swApp = (SldWorks)modMainClassMod.MyCreateObj(glbProcessID);
					errStep = "Err_ActivateSheets";
				}
				if (swApp == null)
				{
					swApp = (SldWorks)StartSw.CreateSWObject(false);
				}
				// With no active document swModel is null, both casts keep null, and the null
				// check below skips all file output while result stays true.
				swModel = (ModelDoc2)swApp.ActiveDoc;
				swDrawing = (DrawingDoc)swModel;
				if (swDrawing != null)
				{
					string DrawFeatureNameFile = WorkDir + @"\SWBackOfficeDrawing.dat";
					string DrawFeatureSheetCountFile = WorkDir + @"\SWBackOfficeDrawingSheetCount.dat";
					strName = ((Sheet)swDrawing.GetCurrentSheet()).GetName();
					NumSheets = swDrawing.GetSheetCount();
					SheetNames = (string[])swDrawing.GetSheetNames();
					// File 5 gets each sheet's list of failed features, file 6 the sheet count.
					Microsoft.VisualBasic.FileSystem.FileOpen(5, DrawFeatureNameFile, OpenMode.Output, OpenAccess.Default, OpenShare.Default, -1);
					// The count file is written and closed before the loop starts, while file 5
					// stays open across the whole loop.
					Microsoft.VisualBasic.FileSystem.FileOpen(6, DrawFeatureSheetCountFile, OpenMode.Output, OpenAccess.Default, OpenShare.Default, -1);
					Microsoft.VisualBasic.FileSystem.PrintLine(6, NumSheets);
					Microsoft.VisualBasic.FileSystem.FileClose(new int[] { 6 });
					for (i = 0; i < NumSheets; i++)
					{
						ErrorChars = "";
						swDrawing.ActivateSheet(SheetNames[i]);
						// Read again for each sheet after it is activated; the reverse-position
						// index below counts from nFeatCount - 1 down to 0 as j counts up.
						nFeatCount = swModel.GetFeatureCount();
						for (j = 0; j < nFeatCount; j++)
						{
							Feature swFeat = (Feature)swModel.FeatureByPositionReverse(nFeatCount - 1 - j);
							Line = swFeat.Name;
							nFeatErrCode = swFeat.GetErrorCode();
							if (nFeatErrCode != 0)
							{
								// Names of failing features are concatenated, each followed by ';'
								// unless empty. After the wrapping below, features A (error), B
								// (none) and C (error) give *A;C;*, and a sheet with no errors
								// gives **.
								ErrorChars = ErrorChars + Line;
								if (!String.IsNullOrEmpty(Line))
								{
									ErrorChars = ErrorChars + ";";
								}
							}
						}
						ErrorChars = "*" + ErrorChars + "*";
						Microsoft.VisualBasic.FileSystem.PrintLine(5, ErrorChars);
						string ResultBMPName = BMPResultPathName + Line + "__" + Convert.ToString(i + 1) + ".BMP";
					}
					Microsoft.VisualBasic.FileSystem.FileClose(new int[] { 5 });
					// Restores the sheet that was current on entry.
					swDrawing.ActivateSheet(strName);
				}
			}
			catch
			{
				// The step name recorded before the failing call decides the outcome. A failure
				// while attaching to a session returns false quietly, a known step is logged and
				// returns false, and anything else, including a null step, is rethrown.
				switch (errStep)
				{
					case "Err_MyCreateObject":
						swApp = null;
						result = false;
						return result;
					case "Err_ActivateSheets":
						string ErrMsg = "ActivateSheets - Failed";
						WriteTraceLog(ref ErrMsg);
						result = false;
						break;
					default:
						throw;
				}
			}

			swApp = null;
			swDrawing = null;
			return result;
		}

		/// <summary>
		/// Activates every sheet of the active drawing in turn, switching between template and
		/// sheet editing on each one, then reactivates the starting sheet. Returns 0 on success and
		/// 1 when a failure is logged. errStep is set before connecting, so unlike
		/// FailFeatureInSheets nearly every failure takes the logging route.
		/// </summary>
		public short ActivateSheets()
		{
			short result = 0;
			string errStep = null;
			dynamic swApp = null;
			dynamic swModel = null;
			dynamic swSheet = null;
			string sheetName;
			object[] vSheetName;
			int nSheetCount;
			short i;
			string ErrMsg;
			try
			{
				ErrMsg = "ActivateSheets - Enter";
				WriteTraceLog(ref ErrMsg);
				errStep = "Err_ActivateSheets";
				modMainClassMod StartSw = new modMainClassMod();
				if (MultiSession)
				{
					errStep = "Err_MyCreateObject";
					swApp = modMainClassMod.MyCreateObj(glbProcessID);
					errStep = "Err_ActivateSheets";
				}
				if (swApp == null)
				{
					swApp = StartSw.CreateSWObject(true);
				}
				swModel = swApp.ActiveDoc;
				swSheet = swModel.GetCurrentSheet();
				sheetName = (string)swSheet.getName();
				nSheetCount = (int)swModel.GetSheetCount();
				vSheetName = (object[])swModel.GetSheetNames();
				for (i = 0; i < nSheetCount; i++)
				{
					swModel.ActivateSheet((string)vSheetName[i]);
					// GetEditSheet tells which mode the sheet is in; each branch switches to the
					// other mode and back, so the sheet ends in the mode it started in.
					if (swModel.GetEditSheet())
					{
						swModel.EditTemplate();
						swModel.EditSheet();
					}
					else
					{
						swModel.EditSheet();
						swModel.EditTemplate();
					}
				}
				swModel.ActivateSheet(sheetName);
				result = 0;
			}
			catch
			{
				switch (errStep)
				{
					case "Err_ActivateSheets":
						ErrMsg = "ActivateSheets - Failed";
						WriteTraceLog(ref ErrMsg);
						result = 1;
						break;
					case "Err_MyCreateObject":
						swApp = null;
						return result;
					default:
						throw;
				}
			}

			swSheet = null;
			swModel = null;
			swApp = null;
			return result;
		}

		/// <summary>
		/// Shows every configuration of the active document other than the active one, then shows
		/// the original again. result is set to 1 before any work, so both the logged failure path
		/// and a failed MyCreateObj attach return 1; only the full loop reaches the early return of
		/// 0, along with the exit log line.
		/// </summary>
		public short ActivateConfigs()
		{
			short result = 0;
			string strErrStep = null;
			ISldWorks iSwApp = null;
			dynamic swModel = null;
			dynamic swConfig = null;
			object[] vConfigName;
			string configName;
			int nConfNum;
			short i;
			string ErrMsg;
			try
			{
				strErrStep = "Err_ActivateConfigs";
				result = 1;
				ErrMsg = "ActivateConfigs - Enter";
				WriteTraceLog(ref ErrMsg);
				modMainClassMod StartSw = new modMainClassMod();
				if (MultiSession)
				{
					strErrStep = "Err_MyCreateObject";
					iSwApp = (SldWorks)modMainClassMod.MyCreateObj(glbProcessID);
					strErrStep = "Err_ActivateConfigs";
				}
				if (iSwApp == null)
				{
					iSwApp = (SldWorks)StartSw.CreateSWObject(false);
				}
				swModel = iSwApp.ActiveDoc;
				swConfig = swModel.GetActiveConfiguration();
				configName = (string)swConfig.Name;
				nConfNum = (int)swModel.GetConfigurationCount();
				vConfigName = (object[])swModel.GetConfigurationNames();
				for (i = 0; i < nConfNum; i++)
				{
					// Comparing by name skips the active configuration inside the loop, since it
					// is shown once more after the loop anyway.
					if ((string)vConfigName[i] != configName)
					{
						swModel.ShowConfiguration((string)vConfigName[i]);
					}
				}
				swModel.ShowConfiguration(configName);
				result = 0;
				ErrMsg = "ActivateConfigs - Exit";
				WriteTraceLog(ref ErrMsg);
				return result;
			}
			catch
			{
				switch (strErrStep)
				{
					case "Err_ActivateConfigs":
						ErrMsg = "ActivateConfigs - Failed";
						WriteTraceLog(ref ErrMsg);
						result = 1;
						break;
					case "Err_MyCreateObject":
						iSwApp = null;
						return result;
					default:
						throw;
				}
			}

			swConfig = null;
			swModel = null;
			iSwApp = null;
			return result;
		}

		/// <summary>
		/// Wraps modDrawingViews.GetDrawingViews: any exception is logged and turned into 1, and
		/// the exit line is logged on both paths.
		/// </summary>
		public short ViewCutPaste()
		{
			short result = 0;
			try
			{
				string ErrMsg = "ViewCutPaste - Enter";
				WriteTraceLog(ref ErrMsg);
				modDrawingViews.GetDrawingViews(ref glbProcessID, ref MultiSession);
				result = 0;
			}
			catch
			{
				string ErrMsg = "ViewCutPaste - Failed";
				WriteTraceLog(ref ErrMsg);
				result = 1;
			}

			string ExitMsg = "ViewCutPaste - Exit";
			WriteTraceLog(ref ExitMsg);
			return result;
		}

		/// <summary>
		/// Same wrapping for modDrawingViews.InsertBOMPerView, but failures are only logged and the
		/// caller gets no status.
		/// </summary>
		public void InsertBOM()
		{
			try
			{
				string ErrMsg = "InsertBOM - Enter";
				WriteTraceLog(ref ErrMsg);
				modDrawingViews.InsertBOMPerView(ref glbProcessID, ref MultiSession);
			}
			catch
			{
				string ErrMsg = "InsertBOM - Failed";
				WriteTraceLog(ref ErrMsg);
			}

			string ExitMsg = "InsertBOM - Exit";
			WriteTraceLog(ref ExitMsg);
		}

		/// <summary>
		/// Success returns 0 straight from the try block, so the exit line is written only after a
		/// failure, and no entry line is written at all.
		/// </summary>
		public short CreateSectionView()
		{
			short result = 0;
			try
			{
				modDrawingViews.SectionView(ref glbProcessID, ref MultiSession);
				result = 0;
				return result;
			}
			catch
			{
				string ErrMsg = "SectionView - Failed";
				WriteTraceLog(ref ErrMsg);
				result = 1;
			}

			string ExitMsg = "SectionView - Exit";
			WriteTraceLog(ref ExitMsg);
			return result;
		}

		/// <summary>
		/// Shortcut for GetFailedFeaturesPerConfig over every configuration.
		/// </summary>
		public bool FailedFeatInCongs(string workingDirectory)
		{
			return GetFailedFeaturesPerConfig(workingDirectory, true);
		}

		/// <summary>
		/// Appends one record for the currently shown configuration to VB file number 5, which the
		/// caller must already have open. Line by line, the record holds the configuration name,
		/// the feature count and the *...*-wrapped list of failing feature names. Next comes the
		/// modEdge.GetEdgeCount result for parts, or -1 otherwise, then twelve mass-property lines
		/// for parts and assemblies. Any exception yields false, and lines already printed stay in
		/// the file.
		/// </summary>
		public bool GetFailedFeaturesForActiveConfig(ref IModelDoc2 Part)
		{
			bool result = false;
			IPartDoc partDoc;
			int featureCount;
			dynamic Feature = null;
			dynamic swFeatureData = null;
			int jFeat;
			int ErrorCode;
			string FeatName;
			string ErrorChars;
			dynamic FeatureObject = null;
			object[] vPropArray;
			int j;
			int status;
			double nEdgeCount;

			try
			{
				// partDoc is null for anything but a part; it is dereferenced only in the part
				// branch below.
				partDoc = Part as IPartDoc;
				swFeatureData = Part.GetActiveConfiguration();
				ErrorChars = "";

				featureCount = Part.GetFeatureCount();

				Microsoft.VisualBasic.FileSystem.PrintLine(5, (string)swFeatureData.Name);
				Microsoft.VisualBasic.FileSystem.PrintLine(5, featureCount);

				for (jFeat = 0; jFeat < featureCount; jFeat++)
				{
					Feature = Part.FeatureByPositionReverse(featureCount - 1 - jFeat);
					FeatName = (string)Part.GetEntityName(Feature);

					ErrorCode = (int)Feature.GetErrorCode();
					if (ErrorCode != 0)
					{
						ErrorChars = ErrorChars + FeatName;
						if (!String.IsNullOrEmpty(FeatName))
						{
							ErrorChars = ErrorChars + ";";
						}
					}
				}
				ErrorChars = "*" + ErrorChars + "*";
				Microsoft.VisualBasic.FileSystem.PrintLine(5, ErrorChars);

				// The document type is read again before each branch; only parts get a real edge
				// count.
				j = Part.GetType();
				if (j.Equals((int)swDocumentTypes_e.swDocPART))
				{
					int nErr = 0;
					bool BodyType = false;
					nEdgeCount = modEdge.GetEdgeCount(ref nErr, ref BodyType);
				}
				else
				{
					nEdgeCount = -1;
				}
				Microsoft.VisualBasic.FileSystem.PrintLine(5, nEdgeCount);

				j = Part.GetType();
				if (j.Equals((int)swDocumentTypes_e.swDocPART))
				{
					// A part with no body, or whose GetMassProperties2 status is not 0, still gets
					// twelve 0 lines, so every part record has the same length.
					if (partDoc.Body() != null)
					{
						status = 0;
						vPropArray = (object[])Part.GetMassProperties2(ref status);
						if (status == 0)
						{
							// Only indices 0 to 11 of the returned array are written.
							for (j = 0; j <= 11; j++)
							{
								Microsoft.VisualBasic.FileSystem.PrintLine(5, vPropArray[j]);
							}
						}
						else
						{
							for (j = 0; j <= 11; j++)
							{
								Microsoft.VisualBasic.FileSystem.PrintLine(5, 0);
							}
						}
					}
					else
					{
						for (j = 0; j <= 11; j++)
						{
							Microsoft.VisualBasic.FileSystem.PrintLine(5, 0);
						}
					}
				}
				else
				{
					// Documents that are neither part nor assembly get no mass lines at all, so
					// their records are twelve lines shorter.
					j = Part.GetType();
					if (j.Equals((int)swDocumentTypes_e.swDocASSEMBLY))
					{
						FeatureObject = swFeatureData.GetRootComponent();
						if (FeatureObject != null)
						{
							// GetUpperBound(0) + 1 is the child count; mass properties are read
							// only when it is at least 1, otherwise twelve zeros are written.
							if ((int)(FeatureObject.GetChildren.GetUpperBound(0) + 1) > 0)
							{
								status = 0;
								vPropArray = (object[])Part.GetMassProperties2(ref status);
								if (status == 0)
								{
									for (j = 0; j <= 11; j++)
									{
										Microsoft.VisualBasic.FileSystem.PrintLine(5, vPropArray[j]);
									}
								}
								else
								{
									for (j = 0; j <= 11; j++)
									{
										Microsoft.VisualBasic.FileSystem.PrintLine(5, 0);
									}
								}
							}
							else
							{
								for (j = 0; j <= 11; j++)
								{
									Microsoft.VisualBasic.FileSystem.PrintLine(5, 0);
								}
							}
						}
						else
						{
							for (j = 0; j <= 11; j++)
							{
								Microsoft.VisualBasic.FileSystem.PrintLine(5, 0);
							}
						}
					}
				}
				result = true;
			}
			catch
			{
				result = false;
			}

			FeatureObject = null;
			Feature = null;
			swFeatureData = null;
			return result;
		}

		/// <summary>
		/// Opens SWBackOfficePartAssembly.dat as file 5 and SWBackOfficePartAssemblyConfigCount.dat
		/// as file 6 under workingDirectory, overwriting both, and writes the configuration count
		/// to file 6. It then writes one record per configuration through
		/// GetFailedFeaturesForActiveConfig, or a single record for the active configuration when
		/// bAllConfigs is false. The count file always holds the total configuration count, even
		/// when only one record is written. No step names are kept: any exception gives false, and
		/// the finally block closes both files on every exit path, including the early returns.
		/// </summary>
		public bool GetFailedFeaturesPerConfig(string workingDirectory, bool bAllConfigs)
		{
			bool result = false;
			dynamic swApp = null;
			dynamic Part = null;
			dynamic swConfig = null;
			object[] vConfigName;
			string configName;
			string DrawFeatureNameFile;
			string DrawFeatureConfigCountFile;
			int nConfNum;
			short i;
			modMainClassMod StartSw = new modMainClassMod();
			try
			{
				string ErrMsg = "Getting Failed Features - Enter";
				WriteTraceLog(ref ErrMsg);
				if (MultiSession)
				{
					swApp = modMainClassMod.MyCreateObj(glbProcessID);
				}
				if (swApp == null)
				{
					swApp = StartSw.CreateSWObject(false);
				}
				Part = swApp.ActiveDoc;
				DrawFeatureConfigCountFile = workingDirectory + @"\SWBackOfficePartAssemblyConfigCount.dat";
				DrawFeatureNameFile = workingDirectory + @"\SWBackOfficePartAssembly.dat";

				Microsoft.VisualBasic.FileSystem.FileOpen(5, DrawFeatureNameFile, OpenMode.Output, OpenAccess.Default, OpenShare.Default, -1);
				Microsoft.VisualBasic.FileSystem.FileOpen(6, DrawFeatureConfigCountFile, OpenMode.Output, OpenAccess.Default, OpenShare.Default, -1);

				nConfNum = (int)Part.GetConfigurationCount();
				Microsoft.VisualBasic.FileSystem.PrintLine(6, nConfNum);
				Microsoft.VisualBasic.FileSystem.FileClose(new int[] { 6 });

				if (bAllConfigs)
				{
					// The active configuration's name is kept so it can be shown again after the
					// loop.
					swConfig = Part.GetActiveConfiguration();
					configName = (string)swConfig.Name;

					vConfigName = (object[])Part.GetConfigurationNames();

					for (i = 0; i < nConfNum; i++)
					{
						Part.ShowConfiguration((string)vConfigName[i]);

						IModelDoc2 PartsDoc = Part;
						// A failed record ends the method at once with false, and the
						// configuration shown at that point stays active.
						if (!GetFailedFeaturesForActiveConfig(ref PartsDoc))
							return false;
					}
					Part.ShowConfiguration(configName);
				}
				else
				{
					IModelDoc2 PartsDoc1 = Part;
					if (!GetFailedFeaturesForActiveConfig(ref PartsDoc1))
						return false;
				}
				// File 5 is closed here on success; the finally block closes both numbers again on
				// every path.
				Microsoft.VisualBasic.FileSystem.FileClose(new int[] { 5 });
				result = true;
			}
			catch
			{
				result = false;
			}
			finally
			{
				Microsoft.VisualBasic.FileSystem.FileClose(new int[] { 6 });
				Microsoft.VisualBasic.FileSystem.FileClose(new int[] { 5 });

				swConfig = null;
				Part = null;
				swApp = null;
			}
			return result;
		}

		/// <summary>
		/// On success returns whatever modFeatureTree.GetFeatures returns, straight from the try
		/// block, so the exit line is logged only after a failure, which gives 1.
		/// </summary>
		public short Features()
		{
			short result = 0;
			try
			{
				string ErrMsg = "Features - Enter";
				WriteTraceLog(ref ErrMsg);

				result = modFeatureTree.GetFeatures(ref glbProcessID, ref MultiSession, ref SWPath);
				return result;
			}
			catch
			{
				string ErrMsg = "Features - Failed";
				WriteTraceLog(ref ErrMsg);
				result = 1;
			}

			string ExitMsg = "Features - Exit";
			WriteTraceLog(ref ExitMsg);
			return result;
		}

		/// <summary>
		/// Counts the direct children of the active configuration's root component, or 0 when there
		/// is no root component. The count goes out through swApp.RecordLine after the header from
		/// JournalErrors.InfoHeaderToJournal. errStep is set to Err_CompCount before connecting, so
		/// a later failure is logged and returns 1, while a failed MyCreateObj attach returns 0.
		/// </summary>
		public short ComponentCount()
		{
			short result = 0;
			string errStep = null;
			dynamic swApp = null;
			dynamic Model = null;
			dynamic Configuration = null;
			dynamic RootComponent = null;
			short nCompCount = 0;
			dynamic PropMan2 = null;
			modMainClassMod StartSw = new modMainClassMod();
			string ErrMsg;

			try
			{
				ErrMsg = "Component Count - Enter";
				WriteTraceLog(ref ErrMsg);

				errStep = "Err_CompCount";
				if (MultiSession)
				{
					errStep = "Err_MyCreateObject";
					swApp = modMainClassMod.MyCreateObj(glbProcessID);
					errStep = "Err_CompCount";
				}
				if (swApp == null)
				{
					swApp = StartSw.CreateSWObject(false);
				}
				Model = swApp.ActiveDoc;
				Configuration = Model.GetActiveConfiguration();
				RootComponent = Configuration.GetRootComponent();
				if (RootComponent == null)
				{
					nCompCount = 0;
				}
				else
				{
					// GetUpperBound(0) + 1 is the array length, so children at indices 0 to 4 give
					// 5; the value is narrowed to short.
					nCompCount = (short)(RootComponent.GetChildren.GetUpperBound(0) + 1);
				}
				JournalErrors.InfoHeaderToJournal(ref glbProcessID, ref MultiSession);
				swApp.RecordLine("'   ComponentCount " + Convert.ToString(nCompCount));
				swApp.RecordLine("");

				result = 0;
				return result;
			}
			catch
			{
				switch (errStep)
				{
					case "Err_CompCount":
						ErrMsg = "Component Count - Failed";
						WriteTraceLog(ref ErrMsg);
						result = 1;
						break;
					case "Err_MyCreateObject":
						swApp = null;
						return result;
					default:
						throw;
				}
			}

			Configuration = null;
			RootComponent = null;
			Model = null;
			swApp = null;
			PropMan2 = null;

			ErrMsg = "Component Count - Exit";
			WriteTraceLog(ref ErrMsg);
			return result;
		}

		/// <summary>
		/// Opens TraceLog.log under ResultPath in append mode on each call and closes it again. The
		/// file number comes from FreeFile, so it does not collide with files 5 and 6, which the
		/// .dat writers may hold open while they log. VB WriteLine writes the message enclosed in
		/// double quotes.
		/// </summary>
		public void WriteTraceLog(ref string message)
		{
			string strPath = ResultPath + @"\TraceLog.log";
			short fNum = (short)Microsoft.VisualBasic.FileSystem.FreeFile();
			Microsoft.VisualBasic.FileSystem.FileOpen(fNum, strPath, OpenMode.Append, OpenAccess.Default, OpenShare.Default, -1);
			Microsoft.VisualBasic.FileSystem.WriteLine(fNum, message);
			Microsoft.VisualBasic.FileSystem.FileClose(new int[] { fNum });
		}

		/// <summary>
		/// Forwards to JournalErrors.ErrorToJournal2 with the fixed prefix '*** WARNING - '. The
		/// JournFile parameter hides the field of the same name, so the caller's value is the one
		/// used.
		/// </summary>
		public void SimpleWriteError(ref string perfType, ref string perf, ref string BLperf, ref string strRet, ref string Units, ref string JournFile)
		{
			string LogText = "'*** WARNING - ";
			JournalErrors.ErrorToJournal2(ref perfType, ref perf, ref BLperf, ref strRet, ref Units, ref JournFile, ref LogText);
		}

		/// <summary>
		/// Saves each sheet of the active drawing as a 400 by 400 bitmap named BMPFilePathNameInput
		/// plus the 1-based sheet number, so the prefix Run_ gives Run_1.BMP and Run_2.BMP for two
		/// sheets. It then reactivates the starting sheet. It always connects through
		/// CreateSWObject regardless of MultiSession, has no exception handling and returns null.
		/// </summary>
		public object GetBMPInSheets(ref string BMPFilePathNameInput)
		{
			SldWorks SW_ApiObject = null;
			DrawingDoc drawDoc;
			string[] SheetNames;
			string inSheetName;
			int NumofSheets;
			short j;
			const short IMG_WIDTH = 400;
			const short IMG_HEIGHT = 400;
			string BMPFilePathName;

			modMainClassMod StartSw = new modMainClassMod();
			if (SW_ApiObject == null)
			{
				SW_ApiObject = (SldWorks)StartSw.CreateSWObject(false);
			}
			ModelDoc2 swModelDoc = (ModelDoc2)SW_ApiObject.ActiveDoc;
			drawDoc = (DrawingDoc)swModelDoc;
			if (drawDoc != null)
			{
				inSheetName = ((Sheet)drawDoc.GetCurrentSheet()).GetName();
				NumofSheets = drawDoc.GetSheetCount();
				SheetNames = (string[])drawDoc.GetSheetNames();
				for (j = 0; j < NumofSheets; j++)
				{
					drawDoc.ActivateSheet(SheetNames[j]);
					BMPFilePathName = BMPFilePathNameInput + Convert.ToString(j + 1) + ".BMP";
					swModelDoc.SaveBMP(BMPFilePathName, IMG_WIDTH, IMG_HEIGHT);
				}
				drawDoc.ActivateSheet(inSheetName);
			}
			return null;
		}

		/// <summary>
		/// Zeroes both readings and stores the current Environment.TickCount as the start.
		/// </summary>
		public void StartTimer()
		{
			lngStart = 0;
			lngEnd = 0;
			lngStart = Environment.TickCount;
		}

		/// <summary>
		/// Returns 'Timer Change = ' followed by the milliseconds elapsed since StartTimer.
		/// </summary>
		public string StopTimer()
		{
			try
			{
				string PropertiesTimeResult = null;
				lngEnd = Environment.TickCount;
				// The millisecond count is a 32-bit value that wraps. When the end reading is smaller
				// than the start, the elapsed time is taken as end + (2^32 - start). For example,
				// start 2147483000 and end -2147483000 give 1296.
				if ((lngEnd >= lngStart))
				{
					PropertiesTimeResult = Convert.ToString(lngEnd - lngStart);
				}
				else
				{
					// The long literal makes this sum long arithmetic, so the wrap correction
					// cannot overflow int.
					PropertiesTimeResult = Convert.ToString(lngEnd + (4294967296L - lngStart));
				}
				return "Timer Change = " + PropertiesTimeResult;
			}
			catch
			{
			}
			return "no valid time";
		}
	}
}
