/*
 * Converts ECAD board files into SolidWorks assemblies through the CircuitWorks add-in.
 * GetCWAddinObject finds the add-in's assembly through the registry, loads it into the held
 * SolidWorks instance and keeps the add-in object in a field. BuildECADAssembly then hands one
 * file at a time to that object. RunSolidWorkCircuitWorks drives the whole pass: it obtains the
 * add-in, walks the given paths, converts each matching file, retries once in a fresh instance
 * after a failure, and finishes through DoCleanup. A SolidWorks instance must be attached with
 * SetSolidWorks before a run; with none held, the first add-in lookup throws inside its try and
 * the run returns false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using SolidWorks.Interop.sldworks;
using static swBackOfficeTask.modBOUtilities;
using static swBackOfficeTask.modMainClassMod;

namespace swBackOfficeTask
{
    internal class clsCircuitWorksBuild
    {
        #region Module/Class Variables

        private const int ForReading = 1;
        private const int ForWriting = 2;
        private const int ForAppending = 8;
        private const int TristateUseDefault = -2;
        private const int TristateTrue = -1;
        private const int TristateFalse = 0;
        /// <summary>
        /// Late-bound add-in object, set by GetCWAddinObject and called by BuildECADAssembly; it
        /// stays null until a lookup succeeds.
        /// </summary>
        private dynamic iCWAddinObj;
        /// <summary>
        /// True only while m_swApp holds an instance this class created, so DoCleanup knows it may
        /// exit it.
        /// </summary>
        private bool iIsNewSW;
        private clsLogger m_debugLogger;
        private clsLogger m_warningLogger;
        private string DataDir;
        private string taskFileType;
        private SldWorks m_swApp;

        #endregion

        #region External Variables and Properties

        public void SetDataDirectory(ref string setIn)
        {
            DataDir = setIn;
        }

        public void SetSolidWorks(ref ISldWorks objSolidWorks)
        {
            m_swApp = null;
            m_swApp = (SldWorks)objSolidWorks;
        }

        #endregion

        #region External Functions and Subroutines

        public void CleanUp()
        {
        }

        /// <summary>
        /// Returns true only when the add-in object is obtained. Any exception, such as a missing
        /// registry key (OpenSubKey gives null, so GetValue throws), a null SolidWorks reference or
        /// a COM failure, gives false.
        /// </summary>
        public bool GetCWAddinObject(bool launchSW = false)
        {

            bool GetCWAddinObject = false;

            try
            {
                modMainClassMod moduleClass = new modMainClassMod();
                modBOUtilities moduleSharedClass = new modBOUtilities();

                string fileCodeBase = "";

                // The ProgID's CLSID key holds the class id as its default value, which leads to
                // the InprocServer32 key below.
                string subKeyClsid = "cwSwAddin.SwAddIn\\CLSID";
                RegistryKey regkeyCodeBase = Registry.ClassesRoot.OpenSubKey(subKeyClsid);
                var keyClsid = (string)regkeyCodeBase.GetValue(null);
                regkeyCodeBase.Close();

                string subKeyIpsrvr32 = @"CLSID\" + keyClsid + @"\InprocServer32";
                regkeyCodeBase = Registry.ClassesRoot.OpenSubKey(subKeyIpsrvr32);
                Uri uri = new Uri((string)regkeyCodeBase.GetValue("CodeBase"));
                regkeyCodeBase.Close();
                fileCodeBase = uri.LocalPath;

                if (fileCodeBase.Length > 0)
                {
                    if (launchSW)
                    {
                        // Starts a new SolidWorks instance through its COM class id, replacing any
                        // instance held before; one started by an earlier relaunch is exited
                        // first. The new one is marked as self-started, so that DoCleanup exits
                        // it. An instance that was attached through SetSolidWorks is never closed.
                        _ = DoCleanup();
                        m_swApp = (SldWorks)Activator.CreateInstance(Type.GetTypeFromCLSID(
                            new Guid("666AAEE2-7A21-40FC-B768-2078840A88C3")));
                        iIsNewSW = true;
                    }

                    // The LoadAddIn result is ignored; success is judged only by whether
                    // GetAddInObject returns an object.
                    _ = m_swApp.LoadAddIn(fileCodeBase);

                    iCWAddinObj = m_swApp.GetAddInObject("cwSwAddin.SwAddIn");

                    if (iCWAddinObj == null)
                    {
                        GetCWAddinObject = false;
                    }
                    else
                    {
                        GetCWAddinObject = true;
                    }
                }
                else
                {
                    GetCWAddinObject = false;
                }
            }
            catch
            {
                GetCWAddinObject = false;
            }

            return GetCWAddinObject;
        }

        /// <summary>
        /// Passes a null application and an empty output folder to the add-in's ProcessECADFiles.
        /// It always returns true, so errors reach the caller only as exceptions.
        /// </summary>
        public bool BuildECADAssembly(string ecadFileName)
        {
            SldWorks decSwapp = null;
            string swOutputConvertDir = "";

            iCWAddinObj.ProcessECADFiles(decSwapp, ecadFileName, swOutputConvertDir, true);
            return true;
        }

        /// <summary>
        /// Exits SolidWorks only when this class started it, and drops the reference either way.
        /// The second collect reclaims objects whose finalizers ran during the first pass. Always
        /// returns true.
        /// </summary>
        public bool DoCleanup()
        {
            if (m_swApp != null)
            {
                if (iIsNewSW)
                {
                    m_swApp.ExitApp();
                    iIsNewSW = false;
                }

                m_swApp = null;
            }

            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();

            return true;
        }

        /// <summary>
        /// Returns false without setting returnedErrString or cleaning up when the add-in cannot
        /// first be obtained. Returns false with the message after a later failure, and true
        /// otherwise; on success returnedErrString is left unchanged.
        /// </summary>
        public bool RunSolidWorkCircuitWorks(string swDataPath, ref string returnedErrString)
        {

            try
            {
                if (!GetCWAddinObject())
                {
                    return false;
                }

                char[] semicolon = { ';' };
                char dot = '.';

                // For example "C:\a;D:\b.emn;" yields two entries, "C:\a" and "D:\b.emn".
                string[] dataPathArray = swDataPath.Split(semicolon, StringSplitOptions.RemoveEmptyEntries);

                // These patterns serve both as folder search patterns and as the list of accepted
                // single-file extensions.
                List<string> ecadFileList = new List<string>
                {
                    "*.emn",
                    "*.brd",
                    "*.bdf",
                    "*.idb",
                    "*.asc",
                    "*.idf",
                    "*.idx",
                    "*.xml",
                    "*.idz",
                    "*.cwx"
                };
                foreach (string dataPath in dataPathArray)
                {
                    // Any entry that is not an existing file is treated as a folder. Empty
                    // entries, such as the one after a trailing semicolon, are dropped by the
                    // split.
                    if (File.Exists(dataPath))
                    {
                        // The extension is taken from the last dot. For "C:\x\board.v2.EMN" that
                        // gives "EMN", which is looked up in lower case as "*.emn".
                        int dotIndex = dataPath.LastIndexOf(dot);
                        // A dot in a folder name can be the last one: "C:\v1.0\board" gives the
                        // extension "0\board", which is not in the list, so the file is skipped.
                        if (-1 != dotIndex)
                        {
                            string filePath = dataPath;
                            string fileExtension = filePath.Substring(dotIndex + 1);

                            // Files with other extensions are skipped silently. A conversion
                            // failure here has no retry and ends the run through the outer catch.
                            if (ecadFileList.Contains("*." + fileExtension.ToLower()))
                            {
                                _ = BuildECADAssembly(filePath);
                            }

                        }
                    }
                    else
                    {
                        foreach(string fileType in ecadFileList)
                        {
                            // Searches the folder and all its subfolders. An entry that is neither
                            // an existing file nor an existing folder makes GetFiles throw, which
                            // ends the run through the outer catch.
                            string [] fileList = Directory.GetFiles(dataPath, fileType, SearchOption.AllDirectories);
                            foreach(string setFile in fileList)
                            {
                                try
                                {
                                    _ = BuildECADAssembly(setFile);
                                }
                                catch(Exception ex)
                                {
                                    // When a conversion throws, a new SolidWorks instance is
                                    // created, the add-in is loaded into it and the file that
                                    // failed is tried once more; a second failure ends the run
                                    // through the outer catch. If the add-in cannot be obtained,
                                    // the run cleans up and returns false.
                                    if(!GetCWAddinObject(true))
                                    {
                                        // The message reported is the one from the first
                                        // conversion failure, not from the failed add-in lookup.
                                        returnedErrString = ex.Message + " in RunSolidWorkCircuitWorks.";
                                        _ = DoCleanup();
                                        return false;
                                    }
                                    _ = BuildECADAssembly(setFile);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                returnedErrString = ex.Message + " in RunSolidWorkCircuitWorks.";
                _ = DoCleanup();
                return false;
            }

            // Runs when the loop completes; the failures after the add-in was first obtained
            // clean up before they return.
            _ = DoCleanup();

            return true;
        }

        /// <summary>
        /// Counts the processes named "sldworks", compared without regard to case; it returns 0
        /// when none are found.
        /// </summary>
        private int IsSWRunning()
        {
            int running = 0;
            Process[] processlist = Process.GetProcesses();
            foreach (Process process in processlist)
            {
                if (string.Compare(process.ProcessName, "sldworks", true) == 0)
                {
                    running++;
                }
            }

            return running;
        }

        /// <summary>
        /// The debug logger is created disabled, so the result here depends on how clsLogger.Log
        /// treats a disabled logger.
        /// </summary>
        public bool DebugOut(ref string message)
        {
            return m_debugLogger.Log(message);
        }

        public bool WarningOut(ref string warningString)
        {
            // Each warning carries this prefix, which marks its source in a shared log.
            string warningMsgString = "CircuitWorks Build Warning: " + warningString;
            return m_warningLogger.Log(warningMsgString);
        }

        #endregion

        #region Initialize / Terminate Class Events

        /// <summary>
        /// Debug output starts disabled and warning output enabled; callers may change IsEnabled
        /// afterwards.
        /// </summary>
        private void Class_Initialize_Renamed()
        {
            m_debugLogger = new clsLogger();
            m_warningLogger = new clsLogger();
            m_debugLogger.IsEnabled = false;
            m_warningLogger.IsEnabled = true;
            m_swApp = null;
        }

        public clsCircuitWorksBuild()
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
        /// Only clears references and never exits SolidWorks, so a self-started instance is closed
        /// only when DoCleanup is called.
        /// </summary>
        ~clsCircuitWorksBuild()
        {
            Class_Terminate_Renamed();
        }
        #endregion

    }
}
