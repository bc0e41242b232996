/*
 * Runs a Design Checker pass on one SolidWorks document for a back-office task. The caller first
 * supplies the SolidWorks application and the task settings through the Set methods, then calls
 * RunSolidWorksDesignChecker. That method finds the add-in DLL path in the 64-bit registry, loads
 * the add-in with retries, and opens and activates the document. It then runs the check with
 * dialogs suppressed and writes the result summary to a text file in the working directory. When
 * auto-correction is on, it also saves the document.
 */
using System;
using SolidWorks.Interop.swconst;

namespace swBackOfficeTask
{ 
	internal class clsDesignCheckerTask : object
	{
        /// <summary>
        /// Local enum values are cast to int and passed as the type and option arguments of
        /// OpenDoc6 and Save3.
        /// </summary>
        public enum swDocumentTypes_e
        {
            swDocPART = 1,
            swDocASSEMBLY = 2,
            swDocDRAWING = 3
        }

        public enum swOpenDocOptions_e
        {
            swOpenDocOptions_Silent = 1
        }
		
		public enum swSaveAsVersion_e
        {
            swSaveAsCurrentVersion = 0
        }
		
		public enum swSaveAsOptions_e
        {
            swSaveAsOptions_Silent = 1,
            swSaveAsOptions_UpdateInactiveViews = 16
        }
		
		SolidWorks.Interop.sldworks.SldWorks swApp;
		
		clsLogger m_debugLogger;
		clsLogger m_warningLogger;

		SolidWorks.Interop.sldworks.IModelDoc2 Part;
		
		long glbProcessId;
		
        /// <summary>
        /// Holds the status bit flags written by OpenDoc6 and Save3; RunSolidWorksDesignChecker
        /// resets it to 0 and then tests individual bits after opening.
        /// </summary>
        int longstatus;
        int ret;
		object DrawingSheet;
		
        object Config;
        string BMPFileName;
        /// <summary>
        /// Receives the error output of OpenDoc6 and Save3; its value is not examined here.
        /// </summary>
        int dummyRet;
		
        string errorFilePath;
		
        string SaveAsFileName;
		
        bool AddReportToDesignBinderFlag;
        bool AutoCorrectAllFailuresFlag;
		
        string SWDocName;
        string SWSTDFileName;
        int StandardFileCount;
        string InputStandardStr;
		
        string taskFileName;
        string taskFilePathName;
        string taskFileType;
        string WorkingDir;
		
        string ReportFolderPath;
        string FailureReport;
        string ResultSummary;
        long lReportFormat;

        public const long REG_SZ = 1L;
        public const long REG_DWORD = 4L;
        public const int HKEY_CLASSES_ROOT = -2147483648;
        public const int HKEY_CURRENT_USER = -2147483647;
        public const int HKEY_LOCAL_MACHINE = -2147483646;
        public const int HKEY_USERS = -2147483645;
        private const string userRoot = "HKEY_CLASSES_ROOT\\";
        public const int ERROR_NONE = 0;
        public const int ERROR_BADDB = 1;
        public const int ERROR_BADKEY = 2;
        public const int ERROR_CANTOPEN = 3;
        public const int ERROR_CANTREAD = 4;
        public const int ERROR_CANTWRITE = 5;
        public const int ERROR_OUTOFMEMORY = 6;
        public const int ERROR_ARENA_TRASHED = 7;
        public const int ERROR_ACCESS_DENIED = 8;
        public const int ERROR_INVALID_PARAMETERS = 87;
        public const int ERROR_NO_MORE_ITEMS = 259;
        public const int KEY_QUERY_VALUE = 1;
        public const int KEY_SET_VALUE = 2;
        public const float KEY_ALL_ACCESS = 63f;
        public const int KEY_READ = 131097;
        public const int KEY_WOW64_32KEY = 512;
        public const int KEY_WOW64_64KEY = 256;
        public const int ERROR_SUCCESS = 0;
        public const int REG_OPTION_NON_VOLATILE = 0;

		public clsDesignCheckerTask() : base()
		{
			Class_Initialize_Renamed();
		}

        /// <summary>
        /// Only the warning logger is enabled, and it gets its file path later through
        /// SetErrorFilePath. swApp stays null until SetSolidWorks is called, so that call must come
        /// before RunSolidWorksDesignChecker.
        /// </summary>
        private void Class_Initialize_Renamed()
		{
			m_debugLogger = new clsLogger();
			m_warningLogger = new clsLogger();
			
			//debug statements are off by default
			m_debugLogger.IsEnabled = false;
			m_warningLogger.IsEnabled = true;
			
            swApp = null;
		}
		
		public void SetSolidWorks(ref SolidWorks.Interop.sldworks.ISldWorks objSolidWorks)
		{
            swApp = null;
            swApp = (SolidWorks.Interop.sldworks.SldWorks)objSolidWorks;
		}

		public void SetErrorFilePath(ref string setIn)
		{
			errorFilePath = setIn;
			m_warningLogger.FilePath = errorFilePath;
		}

		/// <summary>
		/// taskFileName is the name given to ActivateDoc straight after each open, while
		/// taskFilePathName is the path that is opened, activated again and closed.
		/// </summary>
		public void SetTaskFileName(ref string setIn)
		{
			taskFileName = setIn;
		}

		public void SetTaskFilePathName(ref string setIn)
		{
			taskFilePathName = setIn;
		}

		public void SetTaskFileType(ref string setIn)
		{
			taskFileType = setIn;
		}

		public void SetWorkingDir(ref string setIn)
		{
			WorkingDir = setIn;
		}

		/// <summary>
		/// This value becomes the report folder passed to RunDesignCheck5, and the summary file is
		/// written only when it names an existing directory.
		/// </summary>
		public void SetSaveAsFileName(ref string setIn)
		{
			SaveAsFileName = setIn;
		}

		public void SetAddReportToDesignBinderFlag(ref bool setIn)
		{
			AddReportToDesignBinderFlag = setIn;
		}

		public void SetAutoCorrectAllFailuresFlag(ref bool setIn)
		{
			AutoCorrectAllFailuresFlag = setIn;
		}

		public void SetStandardFileCount(ref int setIn)
		{
			StandardFileCount = setIn;
		}

		public void SetInputStandardStr(ref string setIn)
		{
			InputStandardStr = setIn;
		}


		/// <summary>
		/// This routine runs the SolidWorks Design Checker add-in DLL.
		/// </summary>
		/// <param name="docNameIn">The doc name in.</param>
		/// <param name="returnedErrString">The returned err string.</param>
		/// <returns></returns>
        public bool RunSolidWorksDesignChecker(string docNameIn, ref string returnedErrString)
		{
			bool functionReturnValue = false;
			
			long lRetVal = 0;
			
			longstatus = 0;
			
			try//runsolidworksdesigncheck
			{
				string strResult = null;
				string sGuid = "{995F6EC5-EBFF-474F-A39E-A99E221A3627}";
				
				string XRTKeyValue = "CLSID\\" + sGuid + "\\InprocServer32";
				
                // The 64-bit view of HKEY_CLASSES_ROOT is read, so the lookup does not depend on
                // whether this process runs as 32-bit or 64-bit.
                Microsoft.Win32.RegistryKey baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.ClassesRoot, 
                    Microsoft.Win32.RegistryView.Registry64);
                
				Microsoft.Win32.RegistryKey theKey = baseKey.OpenSubKey(XRTKeyValue);
				// Closing the base key does not invalidate the subkey already opened from it.
				baseKey.Close();

                // If the class ID is not registered, strResult stays null and that null is passed
                // to LoadAddIn.
                if (theKey != null)
				{
					strResult = theKey.GetValue("").ToString();
					theKey.Close();
				}
				
				lRetVal = LoadDesignCheckerAddin(strResult);
				
				// Statuses 0 and 2 count as loaded. Codes -1, 1 and 7 get a message, and any other
				// failing code returns false with returnedErrString left unchanged.
				if (lRetVal != 0 && lRetVal != 2)
				{
					switch (lRetVal)
					{
                        case -1:
							returnedErrString = strResult + " Not loaded: unknown error.";
							break;
                        case 1:
							returnedErrString = strResult + " Not loaded: not an error.";
							break;
                        case 7:
							returnedErrString = strResult + " Not loaded: license error.";
							break;
					}

                    return functionReturnValue;
				}
				
				modBOUtilities modBOUtilities = new modBOUtilities();
				
				// docNameIn drives only the type detection and the read-only attribute test. An
				// unrecognised type opens nothing, and the later activation by path decides the
				// outcome.
				string tempFileType = modBOUtilities.GetFileType(docNameIn);
				
				//Determine document type and open the document silently
                if (tempFileType == "SW_PART_TYPE" || tempFileType == "SW_PART_TYPE_OLD")
                {
                    Part = swApp.OpenDoc6(taskFilePathName, (int)swDocumentTypes_e.swDocPART, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref dummyRet, ref longstatus);
                    // The ActivateDoc result replaces the document returned by OpenDoc6.
                    Part = swApp.ActivateDoc(taskFileName);
                }
                else if (tempFileType == "SW_ASSEMBLY_TYPE" || tempFileType == "SW_ASSEMBLY_TYPE_OLD")
				{
                    Part = swApp.OpenDoc6(taskFilePathName, (int)swDocumentTypes_e.swDocASSEMBLY, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref dummyRet, ref longstatus);
					Part = swApp.ActivateDoc(taskFileName);
				}
				else if (tempFileType == "SW_DRAWING_TYPE" || tempFileType == "SW_DRAWING_TYPE_OLD")
				{
                    Part = swApp.OpenDoc6(taskFilePathName, (int)swDocumentTypes_e.swDocDRAWING, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref dummyRet, ref longstatus);
					Part = swApp.ActivateDoc(taskFileName);
				}
				
				//Determine if Read only, Locked, or View-only
				bool Open_Status = false;
				Open_Status = true;
                // Read-only is reported only when both the file attribute and the open status flag
                // are set. Each later check overwrites the message, so if the file is both locked
                // and view-only, the caller sees the view-only text.
                if ((System.IO.File.GetAttributes(docNameIn) & System.IO.FileAttributes.ReadOnly) != 0 && (longstatus & (int)swOpenDocStatus_e.swOpenDocStatus_ReadOnlyAccess) != 0)
				{
					returnedErrString = "File(s) was marked as read only";
					Open_Status = false;
				}
                if ((longstatus & (int)swOpenDocStatus_e.swOpenDocStatus_LockedAccess) != 0)
				{
					returnedErrString = "File(s) was locked by another user";
					Open_Status = false;
				}
                if ((longstatus & (int)swOpenDocStatus_e.swOpenDocStatus_ViewOnly) != 0)
				{
					returnedErrString = "File(s) has view-only restriction";
					Open_Status = false;
				}
				// A blocked open closes the document but keeps its message in returnedErrString
				// for the caller.
				if (! Open_Status)
				{
					Part = null;
					swApp.CloseDoc(taskFilePathName);
				}
				// Activation by full path decides whether a usable document exists. A null result
				// closes the document and returns false.
				Part = swApp.ActivateDoc(taskFilePathName);
				
				
				if (Part == null)
				{
					swApp.CloseDoc(taskFilePathName);
                    return functionReturnValue;
				}
				
				ReportFolderPath = SaveAsFileName;
				
				// The add-in object is late-bound through dynamic, so a missing RunDesignCheck5
				// member would only fail at run time and land in the catch block.
				dynamic objTmp = swApp.GetAddInObject("SWDesignChecker.SWDesignCheck");
				if (objTmp == null)
				{
					swApp.CloseDoc(taskFilePathName);
                    return functionReturnValue;
				}
				
                // Report format 1 is passed to the check and also written as the last line of the
                // summary file.
                lReportFormat = 1L;
				
				// A return value of 0 from RunDesignCheck5 is taken as a passed check;
				// ResultSummary is filled in either way.
				if ((long)objTmp.RunDesignCheck5(InputStandardStr, ReportFolderPath, AddReportToDesignBinderFlag, (int)swDesignCheckOptions_e.DESIGNCHECK_OPTION_SUPPRESS_DIALOGS_ENABLE, AutoCorrectAllFailuresFlag, lReportFormat, ref ResultSummary) == 0)
				{
                    functionReturnValue = true;
				}
                
				FailureReport = WorkingDir + @"\" + "DesignCheckerReport.txt";
				
                object o = Microsoft.VisualBasic.Interaction.CreateObject("Scripting.FileSystemObject");
                o = null;
                
				// The StreamWriter overwrites any earlier DesignCheckerReport.txt in the working
				// directory.
				if (System.IO.Directory.Exists(ReportFolderPath) && ResultSummary != null)
				{
					System.IO.StreamWriter stOutput = new System.IO.StreamWriter(FailureReport);
					stOutput.WriteLine(ResultSummary);
					
					stOutput.WriteLine(lReportFormat);
					
					
					stOutput.Close();
				}
				
				//Save any corrected documents; the run succeeds only when the check passed and the
				//save succeeded.
				if (AutoCorrectAllFailuresFlag)
				{
					// Save3 is evaluated first, so the save happens even when the check failed.
					// For example, a failed check (false) with a successful save (true) still
					// returns false.
					functionReturnValue = Part.Save3((int)swSaveAsOptions_e.swSaveAsOptions_Silent, ref dummyRet, ref longstatus) && functionReturnValue;
				}
				
                return functionReturnValue;
			}
			catch (Exception ex)
			{
                // The exception message with the method name appended is the only failure detail
                // returned from this path.
                returnedErrString = ex.Message + " in RunSolidWorksDesignChecker.";
                // As on the other failure paths, the document is closed.
                if (swApp != null)
                {
                    swApp.CloseDoc(taskFilePathName);
                }
                functionReturnValue = false;
                return functionReturnValue;
            }
		}


		/// <summary>
		/// Loads the design checker add-in.
		/// </summary>
		/// <param name="strDllFileName">Name of the string DLL file.</param>
		/// <returns></returns>
		private long LoadDesignCheckerAddin(string strDllFileName)
		{
			// A first attempt that returns 0 or 2 is returned at once. Otherwise the load is
			// retried up to ten times, two seconds apart, but only while the status stays 1 or 7.
			// For example, a status of 7 on every attempt ends after about twenty seconds and
			// returns 7.
			long status = 0;
			status = swApp.LoadAddIn(strDllFileName);
			
			//Check the add-in status, if it's an error, try again
            if (status != 0 && status != 2)
			{
				int i = 0;
				do
				{
                    //Let this thread rest for 2 seconds, giving another thread a chance to execute
                    System.Threading.Thread.Sleep(2000);
					
					status = swApp.LoadAddIn(strDllFileName);
					
					i++;
                    // Any status other than 1 or 7 ends the retries, whether it is a success code
                    // such as 0 or 2 or a different failure.
                    if (status != 7 && status != 1)
					{
						break;
					}
				}
				while (i < 10);
			}
			
			return status;
		}
	}
}
