/*
 * Runs SolidWorks Simulation studies on one part or assembly in a background session.
 * RunSolidWorksUpdateSimulation finds the add-in's DLL through its class id in the 64-bit registry
 * and loads it through LoadCosWorksAddin. It then reaches the CosmosWorks object through the
 * add-in callback, opens the task file, checks load warnings and rebuilds. Finally it queues any
 * studies named in studiesToRun, runs those or all studies, and saves. Before the call,
 * SetSolidWorks supplies the session, Set_CLSID_COSMOSWORKSADDIN the class id, SetTaskFilePathName
 * the file to open, SetErrorFilePath the warning log path and SetStudiesToRun the optional study
 * list.
 */
using System;
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.IO;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.cosworks;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Linq;

namespace swBackOfficeTask
{
    class clsUpdateSimulationTask
    {
        /// <summary>
        /// Holds first the opened task file, then the document activated by docNameIn.
        /// </summary>
        IModelDoc2 Part;

        SldWorks swApp;
        /// <summary>
        /// longstatus receives the OpenDoc6 load warnings and dummyRet its error code.
        /// </summary>
        int longstatus;
        int dummyRet;
        /// <summary>
        /// Result of the run: set true before the warning checks, and cleared by any warning, a
        /// failed activation or the catch.
        /// </summary>
        bool ret;
        long retVar;

        clsLogger debugLogger;
        clsLogger warningLogger;

        string errorFilePath;
        string finishedFilePath;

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

        public enum swSaveAsOptions_e
        {
            swSaveAsOptions_Silent = 1,
            swSaveAsOptions_UpdateInactiveViews = 16
        }

        public enum swSaveAsVersion_e
        {
            swSaveAsCurrentVersion = 0
        }



        /// <summary>
        /// Expected without braces, since the braces are added around it when the InprocServer32
        /// key path is built.
        /// </summary>
        string CLSID_COSMOSWORKSADDIN;
        ModelDoc2 swModel;
        ModelDocExtension swModelDocExt;
        SelectionMgr swSelMgr;
        CosmosWorks COSMOSWORKS;
        CwAddincallback COSMOSObject;
        CWModelDoc ActDoc;
        CWStudyManager StudyMngr;
        CWStudy Study;
        CWBeamManager BeamMgr;
        CWBeamBody BeamBody;
        CWJoints Joints;
        CWMesh Mesh;
        CWMeshControl MeshControl;

        /// <summary>
        /// taskFilePathName is the path actually opened. The docNameIn argument picks the file
        /// type, the attribute check and the document to activate.
        /// </summary>
        string taskFileName;
        string WorkingDir;
        string taskFileType;
        string taskFilePathName;
        /// <summary>
        /// Pipe-separated pairs of study name and solver type. An empty value means all studies are
        /// run.
        /// </summary>
        string studiesToRun;

        /// <summary>
        /// Debug logging starts disabled and warning logging enabled. The warning log has no path
        /// until SetErrorFilePath is called.
        /// </summary>
        void Class_Initialize_Renamed()
        {
            debugLogger = new clsLogger();
            warningLogger = new clsLogger();

            debugLogger.IsEnabled = false;
            warningLogger.IsEnabled = true;

            swApp = null;
        }

        public clsUpdateSimulationTask()
        {
            Class_Initialize_Renamed();
        }

        public void SetSolidWorks(ref ISldWorks objSolidWorks)
        {
            swApp = null;   //  for "shutdown cleanup"
            swApp = (SldWorks)objSolidWorks;
        }

        public void Set_CLSID_COSMOSWORKSADDIN(ref string setIn)
        {
            CLSID_COSMOSWORKSADDIN = setIn;
        }

        /// <summary>
        /// Also points the warning logger at this path, so it must be called before anything is
        /// logged.
        /// </summary>
        public void SetErrorFilePath(ref string setIn)
        {
            errorFilePath = setIn;
            warningLogger.FilePath = errorFilePath;
        }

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

        public void SetStudiesToRun(ref string setIn)
        {
            studiesToRun = setIn;
        }

        bool WarningOut(ref string warningString)
        {
            return warningLogger.Log("Custom Props Warning: " + warningString);
        }

        /// <summary>
        /// Returns false with a message at the first missing link in the add-in chain. After that,
        /// load warnings set false without stopping the run, so studies can still run and save
        /// while the result is false.
        /// </summary>
        public bool RunSolidWorksUpdateSimulation(string docNameIn, ref string returnedErrString)
        {
            long lrets = 0L;
            bool runSpecificStudies = false;
            // Decided before the list is parsed. Any non-empty string, even "|" alone, selects
            // RunSpecifiedStudyByName even if no study option gets added.
            if (!string.IsNullOrEmpty(studiesToRun)) { runSpecificStudies = true; }

            try
            {

                const string strRegStart = @"CLSID\{";
                const string strRegEnd = @"}\InprocServer32";
                string r = CLSID_COSMOSWORKSADDIN;
                string strRegEntry = strRegStart + r + strRegEnd;
                // Reads the default value of CLSID\{id}\InprocServer32 under HKEY_CLASSES_ROOT in
                // its 64-bit view. A missing key leaves strDllFileName null, which is passed on as
                // is. A missing default value makes ToString throw, and the catch reports it.
                Microsoft.Win32.RegistryKey compKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.ClassesRoot, Microsoft.Win32.RegistryView.Registry64);
                compKey = compKey.OpenSubKey(strRegEntry);
                string strDllFileName = null;
                Microsoft.Win32.RegistryKey compregistryKey = compKey;
                if (compregistryKey != null)
                {
                    strDllFileName = compregistryKey.GetValue("").ToString();
                }

                // Load the COSMOSWorks Add-in's DLL

                lrets = LoadCosWorksAddin(strDllFileName);
                // LoadAddIn results 0 and 2 both count as loaded. Other codes return false, and
                // only -1 and 1 set a message.
                if (lrets != 0L && lrets != 2L)
                {
                    if (lrets == -1L)
                    {
                        returnedErrString = strDllFileName + " Not loaded: unknown error.";
                    }
                    else if (lrets == 1L)
                    {
                        returnedErrString = strDllFileName + " Not loaded: not an error.";
                    }
                    return false;
                }

                // Connect to COSMOSWORKS Add-in's callback object
                COSMOSObject = (CwAddincallback)swApp.GetAddInObject("SldWorks.Simulation");
                if ((COSMOSObject == null))
                {
                    returnedErrString = "COSMOSObject object not found.";
                    return false;
                }

                // Connect to CosmosWorks and get a pointer to its highest-level object
                COSMOSWORKS = COSMOSObject.CosmosWorks;
                if ((COSMOSWORKS == null))
                {
                    returnedErrString = "COSMOSWORKS object not found.";
                    return false;
                }

                // The add-in is there, so the document steps start with an empty message.
                returnedErrString = "";

                // Reset here because only a part or assembly type reaches OpenDoc6. Other types
                // keep zero and pass all three warning checks.
                longstatus = 0;
                modBOUtilities util = new modBOUtilities();
                string fileType = util.GetFileType(docNameIn);

                if ((fileType == "SW_PART_TYPE") || (fileType == "SW_PART_TYPE_OLD"))
                {
                    Part = (IModelDoc2)swApp.OpenDoc6(taskFilePathName, (int)swDocumentTypes_e.swDocPART, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref dummyRet, ref longstatus);
                }
                else if ((fileType == "SW_ASSEMBLY_TYPE") || (fileType == "SW_ASSEMBLY_TYPE_OLD"))
                {
                    Part = (IModelDoc2)swApp.OpenDoc6(taskFilePathName, (int)swDocumentTypes_e.swDocASSEMBLY, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref dummyRet, ref longstatus);
                }

                ret = true;
                // Check file attributes
                FileAttributes attributes = File.GetAttributes(docNameIn);
                // Read-only needs both the attribute and the load warning. The first matching
                // check wins and sets the message.
                if ((((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) && (longstatus & (int)swFileLoadWarning_e.swFileLoadWarning_ReadOnly) == ((int)swFileLoadWarning_e.swFileLoadWarning_ReadOnly)))
                {
                    returnedErrString = "File(s) was marked as read only";
                    ret = false;
                }
                else if (((longstatus & (int)swFileLoadWarning_e.swFileLoadWarning_SharingViolation) == ((int)swFileLoadWarning_e.swFileLoadWarning_SharingViolation)))
                {
                    returnedErrString = "File(s) was locked by another user";
                    ret = false;
                }
                else if (((longstatus & (int)swFileLoadWarning_e.swFileLoadWarning_ViewOnlyRestrictions) == ((int)swFileLoadWarning_e.swFileLoadWarning_ViewOnlyRestrictions)))
                {
                    returnedErrString = "File(s) has view-only restriction";
                    ret = false;
                }

                // The document worked on comes from activating docNameIn, not from the OpenDoc6
                // result.
                Part = (IModelDoc2)swApp.ActivateDoc(docNameIn);
                if ((Part != null))
                {
                    Part.EditRebuild3();
                    swModelDocExt = Part.Extension;
                    swSelMgr = (SelectionMgr)Part.SelectionManager;

                    // Read after activation. A null ActiveDoc or StudyManager ends the run with
                    // false.
                    ActDoc = COSMOSWORKS.ActiveDoc;
                    if ((ActDoc == null))
                    {
                        returnedErrString = "No active document.";
                        return false;
                    }

                    StudyMngr = ActDoc.StudyManager;
                    if ((StudyMngr == null))
                    {
                        returnedErrString = "StudyMngr object not there.";
                        return false;
                    }

                    // A missing first study only sets the message; the run goes on to the study
                    // options.
                    Study = StudyMngr.GetStudy(0);
                    if ((Study == null))
                    {
                        returnedErrString = "No study at that index.";
                    }
                    // Set the specified study options before running the studies

                    CWRunSpecStudiesRunMeshOptions pOption = StudyMngr.RunSpecifiedStudyOptions;
                    int numSpecified = StudyMngr.StudyCount;

                    // Example: "Static|0||Thermal|1" splits into five entries. "Static" takes "0",
                    // the empty entry is skipped without taking a partner, and "Thermal" takes
                    // "1".
                    string[] studynames = (studiesToRun ?? "").Split(new Char[] { '|' });
                    for (int i = 0; i< studynames.Count(); i++)
                    {
                        string studyname = studynames[i];
                        if (!string.IsNullOrEmpty(studyname)) 
                        { 
                            // The name takes the next entry as its solver type. A name in last
                            // place has no partner, so the index runs past the array. A
                            // non-integer type fails int.Parse. Both end in the catch with false.
                            int solverType = int.Parse(studynames[i + 1]); i++;
                            pOption.AddStudyOption(studyname, solverType);
                        }
                    }

                    // Run All Studies
                    if (runSpecificStudies)
                    {
                        // numSpecified starts as StudyCount and is overwritten by the out value of
                        // the run call.
                        StudyMngr.RunSpecifiedStudyByName(out numSpecified);
                    }
                    else
                    {
                        StudyMngr.RunAllStudies(out numSpecified);
                    }

                    // Save returns no error or warning codes, so ret keeps whatever the earlier
                    // checks left.
                    Part.Save();
}
                else
                {
                    // Only a part or an assembly is opened, so a drawing, another type or a failed
                    // open leaves nothing to run the studies on.
                    returnedErrString = "Document failed to open in SolidWorks";
                    ret = false;
                }
            }

            catch (Exception ex)
            {
                returnedErrString = ex.Message + " in RunSolidWorksUpdateSimulation.";
                ret = false;
            }

            return ret;

        }

        /// <summary>
        /// Calls LoadAddIn and, when the code is neither 0 nor 2, tries exactly once more and
        /// returns the second code.
        /// </summary>
        long LoadCosWorksAddin(string strDllFileName)
        {
            long lres;
            // Attempt to load the DLL
            lres = swApp.LoadAddIn(strDllFileName);
            if (lres != 0L & lres != 2L)
            {
                // Reload
                lres = swApp.LoadAddIn(strDllFileName);
            }

            return lres;
        }

        public static class SimulateIsNumeric
        {
            /// <summary>
            /// Counts a value as numeric when its text parses as a double in the current culture or
            /// as a boolean. So "3.5" and "True" give true, while "abc" gives false.
            /// </summary>
            public static bool IsNumeric(object expression)
            {
                // Variable to collect the Return value of the TryParse method.
                bool isNum;

                // Define variable to collect out parameter of the TryParse method. If the conversion fails, the out parameter is zero.
                double retNum;

                // The TryParse method converts a string in a specified style and culture-specific format to its double-precision floating point number equivalent.
                // The TryParse method does not generate an exception if the conversion fails. If the conversion passes, True is returned. If it does not, False is returned.
                if (expression == null)
                    return false;

                isNum = Double.TryParse(expression.ToString(), out retNum);

                if (isNum)
                {
                    return true;
                }
                else
                {
                    bool resultus;
                    if (bool.TryParse(expression.ToString(), out resultus))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

    }
}
