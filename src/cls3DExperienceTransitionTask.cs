/*
 * Processes one SolidWorks file per call to Run3DExperienceTransitionTask. The Document Manager
 * first checks that the file opens and was not saved by a newer version than the running
 * SolidWorks. SolidWorks then opens the file and runs the steps chosen through the setters: custom
 * property upgrade, the 3DEXPERIENCE compatibility command, rebuild save mark, sheet or
 * configuration activation, rebuild, macros, then a silent save and a close. Per-step timings are
 * appended to a CSV file, and problems are written to the warning logger as XML fragments. CleanUp
 * runs at the end of every call and clears the application, Document Manager and logger
 * references, so the logger and application setters must be called again before the next file.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using Microsoft.VisualBasic;
using SldWorks = SolidWorks.Interop.sldworks;
using SwConst = SolidWorks.Interop.swconst;
using SwDmAppMgr = SolidWorks.Interop.swdocumentmgr;



namespace swBackOfficeTask
{
    class cls3DExperienceTransitionTask
	{
        /// <summary>
        /// Path of the CSV file that receives one timing row per processed file. The empty default
        /// means no row is written.
        /// </summary>
        private string taskStatusCsvFile = "";
        #region tasksoptions

        #region 3dExperience options

        /// <summary>
        /// When true, ActivateAllConfigs shows each non-active configuration and checks it for
        /// feature errors.
        /// </summary>
        private bool activateAllConfigs = false;

        /// <summary>
        /// Enables the compatibility command, which RunSolidWorksTask runs only for parts and
        /// assemblies.
        /// </summary>
        private bool need3DexpCompatibility = false;

        private bool need3DexpIntegrationRulesFile = false;

        private string ExpIntegrationRulesFile;
            
        #endregion

        #region Upgrade Settings

        /// <summary>
        /// When true, legacy custom properties are upgraded right after the document is activated.
        /// </summary>
        private bool m_bUpdateCustomProperties = false;

        /// <summary>
        /// When true, a rebuild save mark is added through the configuration manager for any
        /// document type.
        /// </summary>
        private bool m_bRebuildDataMark = false;

        /// <summary>
        /// When true, every configuration gets its LargeDesignReviewMark set. This flag alone is
        /// enough for RunSolidWorksTask to call ActivateAllConfigs.
        /// </summary>
        private bool m_bDisplayDataMark = false;

        /// <summary>
        /// When true, the macros listed in macroFile run after the rebuild and before the save.
        /// </summary>
        private bool needMacro = false;

        /// <summary>
        /// Holds one or more macro paths separated by ';'. It is read only when needMacro is true.
        /// </summary>
        private string macroFile;

        /// <summary>
        /// Passed as ResultPath to clsApplication when drawing sheets are activated.
        /// </summary>
        private string dataDir;

        #endregion

        /// <summary>
        /// Filled by GetSolidWorksVersion on each run and compared with the file's Document Manager
        /// version to reject files from a newer release.
        /// </summary>
        private int m_activeSWVersion;

        private bool m_bUpdateAll = false;

        #endregion

        #region solidworks objects

        /// <summary>
        /// Either injected through SetSolidWorks or created inside Run3DExperienceTransitionTask
        /// when it is null. CleanUp sets it back to null after every run.
        /// </summary>
        private SldWorks.SldWorks m_swApp = null;

        /// <summary>
        /// A new Document Manager object is created at the start of every run and released by
        /// CleanUp.
        /// </summary>
        private SwDmAppMgr.SwDMApplication m_swDocMgr;

        /// <summary>
        /// WarningOut dereferences this field without a null check, so SetWarningFilePath must be
        /// called after each CleanUp and before the next run.
        /// </summary>
        private clsLogger m_warningLogger = null;

        /// <summary>
        /// DebugOut writes only while this field is non-null.
        /// </summary>
        private clsLogger m_debugLogger = null;

        #endregion

        /// <summary>
        /// Raw preference IDs, values and a command ID passed straight to the SolidWorks API.
        /// RunSolidWorksTask saves the current default answer before overwriting it and restores it
        /// in its finally block.
        /// </summary>
        private const int swDisableMessageBoxesToggle = 87;
        private const int swMessageBoxDefaultAnswer = 82;
        private const int swMessageBoxAnswerYes = 1;
        private const int swCommands_Compare_3DEXPERIENCE = 70126;
        private const int swWindowMinimized = 1;
        private const int swWindowMaximized = 2;

        /// <summary>
        /// The step timings below are whole seconds for the current file. RunSolidWorksTask resets
        /// them, each step fills its own field, and all of them go into the CSV row.
        /// </summary>
        int openDoc = 0;
       
        int saveDoc = 0;
        int rebuildTime = 0;
        int activateDrawingSheets = 0;
        int activateConfigs = 0;
        int compatibility = 0;
        int totalTime = 0;

        #region Methods

        /// <summary>
        /// Each setter takes its argument by ref but only reads it and copies the value into the
        /// matching field. All setters must be called before Run3DExperienceTransitionTask.
        /// </summary>
        public void SetTaskStatusFileName(ref string setIn)
        {
            taskStatusCsvFile = setIn;
        }
        public void SetActivateAllConfigs(ref bool setIn)
        {
            activateAllConfigs = setIn;
        }

        public void SetNeed3DExpCompatiblity(ref bool setIn)
        {
            need3DexpCompatibility = setIn;
        }
        public void SetNeed3DExpIntegratoionRulesFile(ref bool setIn)
        {
            need3DexpIntegrationRulesFile = setIn;
        }

        public void Set3DExpIntegratoionRulesFile(ref string setIn)
        {
            ExpIntegrationRulesFile = setIn;
        }

        public void SetNeedUpgradeCustomProperties(ref bool setIn)
        {
            m_bUpdateCustomProperties = setIn;
        }
       
        public void SetNeedRebuildDataMark(ref bool setIn)
        {
            m_bRebuildDataMark = setIn;
        }
       
        public void SetNeedDisplayDataMark(ref bool setIn)
        {
            m_bDisplayDataMark = setIn;
        }
      
        public void SetNeedMacro(ref bool setIn)
        {
            needMacro = setIn;
        }
       
        public void SetMacroFile(ref string setIn)
        {
            macroFile = setIn;
        }

        public void SetDataDir(ref string setIn)
        {
            dataDir =setIn;
        }

        /// <summary>
        /// Creates the logger on first use and keeps reusing it until CleanUp drops it. After that,
        /// the next call creates a new logger.
        /// </summary>
        public void SetWarningFilePath(ref string setIn)
        {
            if(m_warningLogger == null)
            {
                m_warningLogger = new clsLogger();
            }
            m_warningLogger.FilePath = setIn;
        }

        /// <summary> 
        /// This function runs the 3DExperienceTransitionTask on the specified file.
        /// </summary>
        /// <param name="docNameIn" in>the name of the file to process</param name="retrunedErrString" out>err string if error</param>
        /// <returns>bool</returns>
        /// 
        public bool Run3DExperienceTransitionTask(string docNameIn, ref string returnedErrString)
        {
            // Validation happens in two stages. The Document Manager runs a cheap open and version
            // check, and only then does RunSolidWorksTask open the file in full SolidWorks.
            DevLog.WriteLine("Execute task in Run3DExperienceTransitionTask", true, 134, "Run3DExperienceTransitionTask");

            bool functionReturnValue = false;

            SwDmAppMgr.SwDMDocument document = null;

            try
            {
                functionReturnValue = false;
                returnedErrString = "";

                m_swDocMgr = null;

                modMainClassMod modMainClass = new modMainClassMod();
             
                // A Document Manager object is created per call because CleanUp released the
                // previous one at the end of the last run.
                m_swDocMgr = modMainClass.CreateSWDMObject();
                if (m_swDocMgr == null)
                {
                    returnedErrString = "Unable to create swdocumentmgr";
                    return functionReturnValue;
                }

                //skip read only & fail if needed
                if (!GetDocumentDM(ref docNameIn, ref document, ref returnedErrString))
                {
                    return functionReturnValue;
                }

                //validation
                int version = 0;
                // A version of 0 or less is treated as unreadable and ends the run before
                // SolidWorks is started.
                version = document.GetVersion();
                if (version <= 0)
                {
                    returnedErrString = "Document version missing";
                    return functionReturnValue;
                }
                if (m_swApp == null)
                {
                    // SolidWorks is created here only when SetSolidWorks did not supply an
                    // instance since the last CleanUp.
                    m_swApp = (SldWorks.SldWorks)modMainClass.CreateSWObject(false);
                }

                modBOUtilities modUtility = new modBOUtilities();

                //compare versions
                if (!modUtility.GetSolidWorksVersion(ref m_swApp, ref m_activeSWVersion))
                {
                    returnedErrString = "SW Version missing";
                    return functionReturnValue;
                }
                // A file saved by a newer release than the running SolidWorks cannot be processed.
                // For example, a file version of 30 with an active version of 29 fails with
                // "Future Version".
                if (version > m_activeSWVersion)
                {
                    returnedErrString = "Future Version";
                    return functionReturnValue;
                }

                // The Document Manager handle is closed before SolidWorks opens the same file, and
                // it is set to null so the finally block does not close it a second time.
                document.CloseDoc();

                document = null;

                functionReturnValue = RunSolidWorksTask(docNameIn, ref returnedErrString);

            }
            catch
            {
                // Any exception from the checks or from RunSolidWorksTask ends up here. The text
                // comes from Information.Err().Description, with the method context added.
                returnedErrString = Information.Err().Description + " in 3DExperienceTransition.";
                functionReturnValue = false;
            }
            finally
            {
                if (document != null)
                {
                    document.CloseDoc();
                }

                document = null;
                // CleanUp runs on every exit path. It clears m_swApp and both loggers, so the next
                // call needs its setters again.
                CleanUp();
            }

            return functionReturnValue;

        }


        /// <summary>
        /// Maps the file type tag from GetFileType to a Document Manager type and opens the file.
        /// On failure it returns false with a readable reason, and document is null.
        /// </summary>
        private bool GetDocumentDM(ref string documentName, ref SwDmAppMgr.SwDMDocument document, ref string returnedErrString)
        {
            bool functionReturnValue = false;
            
            var swOpenErrs = default(SwDmAppMgr.SwDmDocumentOpenError);

            SwDmAppMgr.SwDmDocumentType docType = default(SwDmAppMgr.SwDmDocumentType);

            modBOUtilities modUtility = new modBOUtilities();

            functionReturnValue = false;

            string docName = modUtility.GetFileType(documentName);
            if (docName == "SW_PART_TYPE" || docName == "SW_PART_TYPE_OLD")
            {
                docType = SwDmAppMgr.SwDmDocumentType.swDmDocumentPart;
            }
            else if (docName == "SW_ASSEMBLY_TYPE" || docName == "SW_ASSEMBLY_TYPE_OLD")
            {
                docType = SwDmAppMgr.SwDmDocumentType.swDmDocumentAssembly;
            }
            else if (docName == "SW_DRAWING_TYPE" || docName == "SW_DRAWING_TYPE_OLD")
            {
                docType = SwDmAppMgr.SwDmDocumentType.swDmDocumentDrawing;
            }
            else
            {
                // Unrecognised extensions still reach GetDocument as an unknown type. The result
                // then depends on the open error that GetDocument reports.
                docType = SwDmAppMgr.SwDmDocumentType.swDmDocumentUnknown;
            }

            document = m_swDocMgr.GetDocument(documentName, docType, true, out swOpenErrs);

            // Only a result of exactly swDmDocumentOpenErrorNone counts as success. Any other
            // error code clears the document and picks one of three messages.
            if (swOpenErrs == SwDmAppMgr.SwDmDocumentOpenError.swDmDocumentOpenErrorNone)
            {
                functionReturnValue = true;
            }
            else
            {
                document = null;

                if (swOpenErrs == SwDmAppMgr.SwDmDocumentOpenError.swDmDocumentOpenErrorFileNotFound)
                {
                    returnedErrString = "Document not found";
                }
                else if (swOpenErrs == SwDmAppMgr.SwDmDocumentOpenError.swDmDocumentOpenErrorNonSW)
                {
                    returnedErrString = "Non-SolidWorks Document";
                }
                else
                {
                    returnedErrString = "Document failed to open in SolidWorks";
                }
            }

            return functionReturnValue;
        }

        /// <summary>
        /// This function opens the document in SolidWorks and runs the selected tasks on it.
        /// </summary>
        /// <returns>bool</returns>
        /// 
        private bool RunSolidWorksTask(string docNameIn, ref string returnedErrString)
        {
            bool functionReturnValue = false;

            SldWorks.ModelDoc2 modelDoc = null;
            SldWorks.ConfigurationManager cfgMgr = null;

            SldWorks.ModelDocExtension extension = null;


            bool defMessageBoxDisable = false;
            int defMessageBoxValue = 0;

            try
            {
                functionReturnValue = false;
                returnedErrString = "";
                // The timings are reset so a step that is skipped for this file records 0 instead
                // of the previous file's value.
                openDoc = saveDoc = rebuildTime = activateDrawingSheets = activateConfigs = compatibility = 0;

                string docType = null;
                int errors = default(int);
                int warnings = default(int);
                modBOUtilities modUtility = new modBOUtilities();

                docType = modUtility.GetFileType(docNameIn);

                //Disable messagebox and auto-answer yes
                m_swApp.SetUserPreferenceToggle(swDisableMessageBoxesToggle, true);
                // The current default answer is read before it is replaced. defMessageBoxDisable
                // becomes true only after that read, so the finally block restores only a value
                // that was actually captured.
                defMessageBoxValue = m_swApp.GetUserPreferenceIntegerValue(swMessageBoxDefaultAnswer);
                defMessageBoxDisable = true;
                m_swApp.SetUserPreferenceIntegerValue(swMessageBoxDefaultAnswer, swMessageBoxAnswerYes);
               

                bool openSuccessful = OpenDoc(docNameIn, ref returnedErrString);

                if (!openSuccessful)
                {

                    // OpenDoc can fail without setting a message, for example when the file type
                    // matches none of its three branches. A generic message is then supplied here.
                    if (returnedErrString == "")
                    {
                        returnedErrString = "Document failed to open in SolidWorks";
                    }
                    return functionReturnValue;
                }

               // The activated document is the model used by all later steps. If ActivateDoc
               // returns null, every step is skipped and control falls through to the failure
               // message after the main block.
               modelDoc = (SldWorks.ModelDoc2)m_swApp.ActivateDoc(docNameIn);

                //upgrade custom properties
                if (modelDoc != null && m_bUpdateCustomProperties)
                {
                    extension = modelDoc.Extension;
                    if (extension != null)
                    {
                        extension.UpgradeLegacyCustomProperties(false);
                    }
                }

                //**********Execute tasks*******************
                //3DExp Compatibility
                string title;
                int dlgOption = 0;
                // dlgCaption is passed as the single parameter of the compatibility command.
                int dlgCaption = 2;
                DateTime startTime;
                if (need3DexpCompatibility)
                {
                    // The compatibility check runs only for parts and assemblies. Drawings skip
                    // it, and their compatibility time stays 0.
                    if (docType == "SW_PART_TYPE" || docType == "SW_PART_TYPE_OLD" || docType == "SW_ASSEMBLY_TYPE" || docType == "SW_ASSEMBLY_TYPE_OLD")
                    {
                        title = Path.GetFileName(docNameIn);
                        dlgOption = 0;

                        dlgCaption = 2;
                        startTime = DateTime.Now;
                        // The document is activated again by file name alone, without its
                        // directory, right before the command runs against the active document.
                        m_swApp.ActivateDoc2(title, false, ref dlgOption);
                        object[] Parameter = new object[1];
                        Parameter[0] = dlgCaption;
                        Convert.ToBoolean(m_swApp.Command(swCommands_Compare_3DEXPERIENCE, Parameter));
                        TimeSpan ts = DateTime.Now - startTime;
                        int timetotal = (int)ts.TotalSeconds;
                        DevLog.WriteLine("Time for 3DExp Compatibility for " + docNameIn + " is " + timetotal, true, 344, "RunSolidWorksTask");
                        compatibility = timetotal;
                    }
                }


                // The rebuild save mark is added before any rebuild, whatever the document type.
                if (modelDoc != null && m_bRebuildDataMark)
                {
                    cfgMgr = modelDoc.ConfigurationManager;
                    if (cfgMgr != null)

                    {
                        cfgMgr.AddRebuildSaveMark(2, null);
                    }
                }

                if (modelDoc != null)
                {
                    //Activate drawing sheets
                    if (docType == "SW_DRAWING_TYPE" || docType == "SW_DRAWING_TYPE_OLD")
                    {
                       
                            // The sheet activation time is measured in whole seconds and stored in
                            // activateDrawingSheets. Parts and assemblies take the other branch,
                            // so this value stays 0 for them.
                            DevLog.WriteLine("Activate sheets for Drawing", true, 362, "RunSolidWorksTask");

                            clsApplication clsApp = new clsApplication();
                            clsApp.ResultPath = dataDir;
                            clsApp.glbProcessID = 0;
                            clsApp.MultiSession = false;
                            startTime = DateTime.Now;
                            clsApp.ActivateSheets();
                            TimeSpan ts = DateTime.Now - startTime;
                            int timetotal = (int)ts.TotalSeconds;
                            DevLog.WriteLine("Time to activate sheets for " + docNameIn  + " is " + timetotal, true, 373, "RunSolidWorksTask");
                            activateDrawingSheets = timetotal;
                        
                        
                    }
                    else if(docType == "SW_PART_TYPE" || docType == "SW_PART_TYPE_OLD" || docType == "SW_ASSEMBLY_TYPE" || docType == "SW_ASSEMBLY_TYPE_OLD")
                        {
                        //Activate all Configurations

                        if (activateAllConfigs || m_bDisplayDataMark)
                        {
                            startTime = DateTime.Now;
                            // A false result with an empty error string does not stop the task.
                            // ActivateAllConfigs sets the string when it throws, so a configuration
                            // that fails stops the task before the rebuild and save.
                            if (!ActivateAllConfigs(ref modelDoc, ref returnedErrString))
                            {
                                if (returnedErrString != "")
                                {
                                    return functionReturnValue;
                                }
                            }
                            TimeSpan ts = DateTime.Now - startTime;
                            activateConfigs = (int)ts.TotalSeconds;
                            DevLog.WriteLine("Time to activate configuration for " + docNameIn + " is " + activateConfigs, true, 398, "RunSolidWorksTask");
                        }
                    }

                    //Rebuild

                    startTime = DateTime.Now;

                    // Rebuilding all features runs after any configuration cycling. By then
                    // ActivateAllConfigs has restored the original active configuration, so the
                    // rebuild and save apply to that configuration.
                    modelDoc.Rebuild((int)SwConst.swRebuildOptions_e.swRebuildAll);
                    TimeSpan ts1 = DateTime.Now - startTime;
                    rebuildTime = (int)ts1.TotalSeconds;
                    DevLog.WriteLine("Time to rebuild for " + docNameIn + " is " + rebuildTime, true, 407, "RunSolidWorksTask");


                    //Check for rebuild errors
                    bool hasErrors = false;
                    // With addToReport true, the active configuration's What's Wrong list is
                    // written to the warning log. hasErrors does not change the flow here.
                    CheckFeatureErrors(ref modelDoc, ref hasErrors, true);

                    //macro
                    
                    if(needMacro){

                        // A copy of the macro field is split on ';' and the prefix is trimmed off
                        // as each macro runs, so every file runs the whole list. For example,
                        // "a.swp;b.swp" runs a.swp, then b.swp.
                        var macroList = macroFile;
                        var semicolonIndex = macroList.IndexOf(';');

                        // An empty entry, such as one before a leading ';', is passed to RunMacro,
                        // which runs nothing for it.
                        while(semicolonIndex >= 0)
                        { 
                            var macroToRun = macroList.Substring(0, semicolonIndex);
                            m_swApp.RunMacro(macroToRun, "", "main");
                            macroList = macroList.Substring(semicolonIndex+1);
                            semicolonIndex = macroList.IndexOf(';');
                        }

                        // After the loop the index is -1 and the last entry is run. A trailing
                        // ';' leaves an empty string here, which is still passed to RunMacro.
                        if (semicolonIndex == -1)
                        {
                            m_swApp.RunMacro(macroList, "", "main");
                        }
                        
                    }

                    // The main window is minimized for the zoom and the save and maximized again
                    // afterwards, whatever its earlier state.
                    m_swApp.FrameState = swWindowMinimized;

                    modelDoc.ViewZoomtofit();

                    //saveDoc
                    startTime = DateTime.Now;

                    // The silent save fills errors and warnings, which decide the return value
                    // after the document is closed.
                    modelDoc.Save3((int)SwConst.swSaveAsOptions_e.swSaveAsOptions_Silent, ref errors, ref warnings);

                    m_swApp.FrameState = swWindowMaximized;

                    TimeSpan ts2 = DateTime.Now - startTime;
                    // The cast truncates toward zero, so a save lasting 2.9 seconds records 2.
                    int savetime = (int)ts2.TotalSeconds;
                    DevLog.WriteLine("Time to save " + docNameIn + " is " + savetime, true, 438, "RunSolidWorksTask");
                    saveDoc = savetime;

                    // The timing fields are reset for each file, so a step skipped for this file
                    // counts 0 in the total and in the CSV row.
                    totalTime = openDoc + saveDoc + activateConfigs + activateDrawingSheets + rebuildTime + compatibility;
                    DevLog.WriteLine("Total time taken by " + docNameIn + "  " + totalTime, true, 442, "RunSolidWorksTask");
                    if (taskStatusCsvFile != "")
                    {
                        StreamWriter writer = new StreamWriter(taskStatusCsvFile, true);
                        // The file is opened in append mode, one row per file, with columns name,
                        // open, save, rebuild, compatibility, configs, sheets, total. For example
                        // "part.sldprt,3,2,5,0,4,0,14", where 14 = 3+2+5+0+4+0.
                        writer.WriteLine(docNameIn + "," + openDoc + ","+ saveDoc + "," +rebuildTime + "," + compatibility + "," + activateConfigs + "," + activateDrawingSheets + "," + totalTime);
                        writer.Close();
                    }
                    //close doc
                    modelDoc = null;
                    // All documents are closed, including unsaved ones, before the save result is
                    // examined. The finally block closes them again.
                    CloseAllDocuments(true);
                    DevLog.WriteLine("File Closed", true, 453, "RunSolidWorksTask");

                    // Any save error makes the task fail even though the file was already written
                    // and closed. The utility turns the error code into the message text.
                    if (errors > 0)
                    {
                        returnedErrString = modUtility.GetErrorStringFromError(ref errors);
                        return functionReturnValue;
                    }
                    else if ((warnings & (int)SwConst.swFileSaveWarning_e.swFileSaveWarning_RebuildError) > 0)
                    {

                        var warningString = "<SaveWarning>" + (Convert.ToString(SwConst.swFileSaveWarning_e.swFileSaveWarning_RebuildError)) + "</SaveWarning>";
                        WarningOut(ref warningString);
                    }

                    functionReturnValue = true;
                    return functionReturnValue;
                }

                // Reached only when OpenDoc succeeded but ActivateDoc returned no model. Both
                // debug lines are written only if a debug logger exists.
                string message = "Document failed to open in SolidWorks";
                DebugOut(ref message);
                returnedErrString = "Document failed to open in SolidWorks";
                string payload = string.Format("RunSolidWorksTask {0}: {1}", "Document failed to open in SolidWorks", docNameIn);
                DebugOut(ref payload);
                CloseAllDocuments(true);

            }
            catch
            {
                CloseAllDocuments(true);
                // An error message that was already set, for example by OpenDoc or
                // ActivateAllConfigs, is kept rather than replaced by the exception text.
                if (returnedErrString == "")
                {
                    returnedErrString = "Error: " + Information.Err().Description + " in function RunSolidWorksTask.";
                }
            }
            finally
            {
                // Only the default message box answer is restored here. The closing call makes
                // sure no document stays open after any exit.
                if(defMessageBoxDisable & m_swApp!=null)
                {
                    m_swApp.SetUserPreferenceIntegerValue(swMessageBoxDefaultAnswer, defMessageBoxValue);
                }
                CloseAllDocuments(true);
                modelDoc = null;
            }
            return functionReturnValue;
        }
        /// <summary>
        /// Opens the file silently in SolidWorks using the document type taken from its extension.
        /// It records the open time in openDoc and returns false when the model is missing or a
        /// read-only, locked or view-only warning comes back.
        /// </summary>
        private bool OpenDoc(string docNameIn, ref string returnedErrString)
        {
            SldWorks.ModelDoc2 modelDoc = null;

            bool functionReturnValue = false;
            try
            {
                functionReturnValue = false;
                returnedErrString = "";

                string docType = null;

                int Errors = default(int);
                int warnings = default(int);
                bool success = false;

                modBOUtilities modUtility = new modBOUtilities();

                docType = modUtility.GetFileType(docNameIn);

                //if already opened, skip
                 modelDoc = (SldWorks.ModelDoc2)m_swApp.GetOpenDocumentByName(docNameIn);

                // An already-open document counts as success, and the open timing and the
                // load-warning checks are skipped, so openDoc stays 0.
                if (modelDoc != null)
                {
                    functionReturnValue = true;
                    return functionReturnValue;
                }

                DevLog.WriteLine("Open file: " + docNameIn, true, 542, "OpenDoc");
                DateTime startTime = DateTime.Now;
                //open document
                warnings = 0;
                // For an unknown file type no branch matches, modelDoc stays null, and the method
                // returns false with an empty message.
                if (docType == "SW_PART_TYPE" || docType == "SW_PART_TYPE_OLD")
                {
                    modelDoc = (SldWorks.ModelDoc2)m_swApp.OpenDoc6(docNameIn, (int)SwConst.swDocumentTypes_e.swDocPART, (int)SwConst.swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref Errors, ref warnings);
                }
                else if (docType == "SW_ASSEMBLY_TYPE" || docType == "SW_ASSEMBLY_TYPE_OLD")
                {
                    modelDoc = (SldWorks.ModelDoc2)m_swApp.OpenDoc6(docNameIn, (int)SwConst.swDocumentTypes_e.swDocASSEMBLY, (int)SwConst.swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref Errors, ref warnings);
                }
                else if (docType == "SW_DRAWING_TYPE" || docType == "SW_DRAWING_TYPE_OLD")
                {
                    modelDoc = (SldWorks.ModelDoc2)m_swApp.OpenDoc6(docNameIn, (int)SwConst.swDocumentTypes_e.swDocDRAWING, (int)SwConst.swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref Errors, ref warnings);
                    
                }

                TimeSpan ts = DateTime.Now - startTime;
                int timetotal = (int)ts.TotalSeconds;
                DevLog.WriteLine("Time to open " + docNameIn + " is " + timetotal, true, 561, "OpenDoc");
                openDoc = timetotal;

                //by default the open is successful if the document opens
                success = true;

                // File.GetAttributes throws for a missing file, and the catch then reports a
                // failed open. The read-only case fails only when the file attribute and the
                // SolidWorks load warning both say read-only.
                if (Convert.ToBoolean((File.GetAttributes(docNameIn) & FileAttributes.ReadOnly)) && (warnings & (int)SwConst.swFileLoadWarning_e.swFileLoadWarning_ReadOnly) > 0)
                {
                    returnedErrString = "File was marked as read only";
                    // CheckFileReservation logs who currently holds the file, when SolidWorks
                    // reports a user.
                    CheckFileReservation(ref docNameIn);
                    success = false;
                }
                else if ((warnings & (int)SwConst.swFileLoadWarning_e.swFileLoadWarning_SharingViolation) > 0)
                {
                    returnedErrString = "File was locked by another user";
                    CheckFileReservation(ref docNameIn);
                    success = false;
                }
                else if ((warnings & (int)SwConst.swFileLoadWarning_e.swFileLoadWarning_ViewOnlyRestrictions) > 0)
                {
                    returnedErrString = "File has view-only restriction";
                    success = false;
                }

                
                //warning is created if external references are missing
                if ((Errors & (int)SwConst.swFileLoadError_e.swFileNotFoundError) > 0)
                {

                    var warningString = "<MissingReferences></MissingReferences>";
                    WarningOut(ref warningString);
                }

                if (modelDoc == null)
                {
                    functionReturnValue = false;
                }
                else
                {
                    //check for missing references
                    CheckExternalReferences(ref modelDoc);

                    //if open isn't valid, close all and return false
                    if (!success)
                    {
                        // A rejected open closes every document, unsaved ones included, so nothing
                        // stays loaded for the next file.
                        CloseAllDocuments(true);
                        functionReturnValue = false;
                    }
                    else
                    {
                        functionReturnValue = true;
                    }


                }

            }
            catch
            {
                returnedErrString = "Document failed to open in SolidWorks";
                functionReturnValue = false;
                //assume that all docs are currently open
                CloseAllDocuments(true);
            }

            modelDoc = null;
            return functionReturnValue;
        }

        /// <summary>
        /// This function activates all configurations and collects their feature errors.
        /// </summary>
        /// <returns>bool</returns>
        /// 
        private bool ActivateAllConfigs(ref SldWorks.ModelDoc2 Part, ref string returnedErrString)
        {

            bool functionReturnValue = false;

            try
            {
                functionReturnValue = false;
                
                dynamic Conf = null;
                string[] ConfNames = null;
                string activeConfigName = null;
                int i = 0;
                modBOUtilities modBOUtilities = new modBOUtilities();

                Conf = Part.GetActiveConfiguration();
                activeConfigName = Conf.Name;

                // Get the number of configurations
                var numConfig = Part.GetConfigurationCount();


                ConfNames = Part.GetConfigurationNames();

                string confWithWarnings = string.Empty;

                // The loop bound comes from GetConfigurationCount, while names come from the
                // GetConfigurationNames array, so the count and the array length must match.
                for (i = 0; i < numConfig; i++)
                {
                    //Apply Large Design Review to all configs
                    if (m_bDisplayDataMark)
                    {
                        var conf = Part.GetConfigurationByName(ConfNames[i]);
                        if (conf != null)
                        {
                            conf.LargeDesignReviewMark = true;
                        }
                    }

                    //get errors for all configs
                    if (activateAllConfigs & ConfNames[i] != activeConfigName)
                    {
                        Part.ShowConfiguration2(ConfNames[i]);
                        bool hasErrors = false;
                        // addToReport is false, so the detailed What's Wrong XML for this
                        // configuration is not logged. Only the configuration name is collected.
                        CheckFeatureErrors(ref Part, ref hasErrors, false);

                        if (hasErrors)
                        {
                            if (confWithWarnings == string.Empty)
                            {
                                confWithWarnings = ConfNames[i];
                            }
                            else
                            {
                                // Names are joined with ", ". For example, errors in "A" and "B"
                                // produce one warning "<configuration>A, B</configuration>".
                                confWithWarnings = confWithWarnings + ", " + ConfNames[i];
                            }
                        }
                    }
                }
                //report for multiple configs
                if (confWithWarnings != string.Empty)
                {
                    var warningString = "<configuration>" + confWithWarnings + "</configuration>";
                    WarningOut(ref warningString);
                }

                // The original configuration is reshown so the caller's rebuild and save act on
                // the configuration that was active on open.
                Part.ShowConfiguration2(activeConfigName);

                functionReturnValue = true;
                return functionReturnValue;
            }

            catch (Exception ex)
            {
                // The message is non-empty here, and RunSolidWorksTask uses that to stop before
                // the rebuild and save.
                returnedErrString = ex.Message + " in ActivateAllConfigs.";
            }

            return functionReturnValue;

        }

        /// <summary> 
        /// Check feature errors.
        /// </summary>
        /// <param name="part" in, byvalue>The ModelDoc2 object</param>
        private bool CheckFeatureErrors(ref SldWorks.ModelDoc2 Part, ref bool hasErrors, bool addToReport = true)
        {
            bool functionReturnValue = false;

            string errorHandler = null;

            SldWorks.ModelDocExtension extension = null;

            // hasErrors is reset before the try block, so a caller never sees a value left over
            // from an earlier call, even when this method throws.
            hasErrors = false;
            try
            {
                // errorHandler marks the stage the method has reached. The catch block decides
                // from it whether to log the failure or drop it silently.
                errorHandler = "func_err_handler";

                functionReturnValue = false;


                object fVal = null;
                object errorsVal = null;
                object warningFlagVal = null;
                object[] Features = null;
                int[] Errors = null;

                bool[] WarningFlags = null;
                int numWhatsWrong = 0;
                int i = 0;
                string WhatsWrongXml = null;
                string FeatName = null;
                string TypeName = null;
                short ErrorCode = 0;
                bool Warning = false;

                if (Part == null)
                {
                    return functionReturnValue;
                }

                extension = Part.Extension;

                // A failure while reading the count or fetching the What's Wrong arrays falls
                // under "func_cleanup" and is swallowed without a debug message.
                errorHandler = "func_cleanup";

                numWhatsWrong = extension.GetWhatsWrongCount();

                //Let's assume here that users of the customer instance
                //want ALL errors reported, so no max here.
                //The output is XML, so the receiving application
                //should parse and cascade the list according to what
                //the user wants to see.

                if (numWhatsWrong > 0)
                {
                    hasErrors = true;
                    // The three out arrays run in parallel: entry i has a feature, its error code
                    // and its warning flag.
                    extension.GetWhatsWrong(out fVal, out errorsVal, out warningFlagVal);
                }

                errorHandler = "func_err_handler";

                Features = (object[])fVal;
                Errors = (int[])errorsVal;
                WarningFlags = (bool[])warningFlagVal;
                modBOUtilities modBOUtilities = new modBOUtilities();

                // With a count of 0 the arrays stay null and the loop does not run, so
                // WhatsWrongXml stays null and nothing is logged.
                for (i = 0; i < numWhatsWrong; i++)
                {

                    SldWorks.Feature tempFeature = (SldWorks.Feature)Features[i];

                    FeatName = tempFeature.Name;
                    TypeName = tempFeature.GetTypeName();
                    ErrorCode = (short)Errors[i];
                    Warning = WarningFlags[i];

                    // Each entry adds, for example,
                    // <Feature><FeatureName>Boss1</FeatureName><FeatureTypeName>...</FeatureTypeName><FeatureError>code</FeatureError><Warning>...</Warning></Feature>,
                    // with the flag converted by xmlBool.
                    WhatsWrongXml = WhatsWrongXml + "<Feature>" + "<FeatureName>" + FeatName + "</FeatureName>" + "<FeatureTypeName>" + TypeName + "</FeatureTypeName>" + "<FeatureError>" + Convert.ToString(ErrorCode) + "</FeatureError>" + "<Warning>" + modBOUtilities.xmlBool(Warning) + "</Warning>" + "</Feature>";
                }

                if (!string.IsNullOrEmpty(WhatsWrongXml))
                {

                    var warningString = "<WhatsWrong>" + WhatsWrongXml + "</WhatsWrong>";
                    if (addToReport)
                    {
                        WarningOut(ref warningString);
                    }

                }

                functionReturnValue = true;

            }
            catch
            {
                // Errors raised after the What's Wrong data has been read go to DebugOut. The
                // default case rethrows for any other stage marker.
                switch (errorHandler)
                {
                    case "func_err_handler":

                        //Resolve error based on where it occurred
                        //----------------------------------------
                        string message = "Error: " + Information.Err().Description + " in function CheckFeatureErrors.";
                        DebugOut(ref message);

                        break;
                    case "func_cleanup":
                        break;
                    default:
                        throw;
                }
            }

            extension = null;

            return functionReturnValue;
        }

        /// <summary> 
        /// Close all the documents open in SolidWorks.
        /// </summary>
        /// <param name="inIncludeUnsaved" in, byvalue>Include unsaved docs, True/False</param>
        private bool CloseAllDocuments(bool inIncludeUnsaved)
        {
            var functionReturnValue = false;

            try
            {
                functionReturnValue = true;
                functionReturnValue = m_swApp.CloseAllDocuments(inIncludeUnsaved);

            }
            catch
            {
                functionReturnValue = false;
            }

            return functionReturnValue;
        }

        /// <summary>
        /// Turns the logger on before every write and prefixes each XML fragment with "Warning: ".
        /// </summary>
        private bool WarningOut(ref string warningString)
        {
            m_warningLogger.IsEnabled = true;
            var functionReturnValue = m_warningLogger.Log("Warning: " + warningString);


            return functionReturnValue;
        }

        private bool DebugOut(ref string message)
        {
            if (m_debugLogger == null)
            {
                return false;
            }
            return m_debugLogger.Log(message);
        }

        /// <summary>
        /// Lists the model's external file references and logs each reference whose status is
        /// broken, out of context or dangling, once per distinct path and status.
        /// </summary>
        private bool CheckExternalReferences(ref SldWorks.ModelDoc2 Part)
        {
            bool functionReturnValue = false;
            string strErrMessage = null;

            try
            {
                functionReturnValue = false;


                object FileNames = null;
                object AssemblyConfigs = null;
                object AssemblyComponentConfigs = null;
                object Statuses = null;
                object ExternalRefStatus = null;
                object ExternalRefStatusNames = null;
                object ExternalRefConfigs = null;
                int errorCode = 0;
                string resolveStatus = null;
                int numFileRef = 0;
                int i = 0;
                var extrefFLs = new Hashtable();
                SldWorks.ModelDocExtension activeModExt = null;
                activeModExt = Part.Extension;

                //-- Get list of external references
                //-------------------------------------------------------------------------
                numFileRef = activeModExt.ListExternalFileReferencesCount();

                FileNames = null;
                AssemblyConfigs = null;
                AssemblyComponentConfigs = null;
                Statuses = null;
                ExternalRefStatus = null;
                ExternalRefStatusNames = null;
                ExternalRefConfigs = null;
                errorCode = 0;
                resolveStatus = "";

                // The out values are parallel arrays indexed by reference. Only the file names and
                // the external reference statuses are used below.
                activeModExt.ListExternalFileReferences(out FileNames, out AssemblyConfigs, out AssemblyComponentConfigs, out Statuses, out ExternalRefStatus, out ExternalRefStatusNames, out ExternalRefConfigs, out errorCode, out resolveStatus);

                SwConst.swExternalReferenceStatus_e extRefStatus = default(SwConst.swExternalReferenceStatus_e);
                string extXml = null;

                //go through and find broken references
                if (numFileRef >= 1)
                {
                    var extRefStat = new int[numFileRef - 1]; 
                    // The preallocated array is replaced by the out value, so indexing relies on
                    // that array holding numFileRef entries.
                    extRefStat = (int[])ExternalRefStatus;

                    var cFile = new object[numFileRef - 1]; 
                    cFile = (object[])FileNames;

                    for(i = 0; i < numFileRef; i++)
                    {
                        extRefStatus = (SwConst.swExternalReferenceStatus_e)extRefStat[i];

                        switch (extRefStatus)
                        {
                            case SwConst.swExternalReferenceStatus_e.swExternalReferenceBroken:
                            case SwConst.swExternalReferenceStatus_e.swExternalReferenceOutOfContext:
                            case SwConst.swExternalReferenceStatus_e.swExternalReferenceDangling:
                            
                                //only report a file once
                                extXml = $"<ExternalReference><FilePath>{cFile[i]}</FilePath><ExternalReferenceStatus>{(int)extRefStatus}</ExternalReferenceStatus></ExternalReference>";
                                // The Hashtable key is the whole XML fragment. The same path with
                                // the same status is logged once, while the same path with two
                                // different statuses is logged twice.
                                if (!extrefFLs.Contains(extXml))
                                {
                                    extrefFLs[extXml] = i;
                                
                                    WarningOut(ref extXml);
                                }

                                break;
                        }
                    }
                }

                functionReturnValue = true;

            }
            catch
            {
                strErrMessage = "Error: " + Information.Err().Description + " in function CheckExternalReferences.";
                DebugOut(ref strErrMessage);
            }

            // Clears the caller's reference, because the parameter is passed by ref.
            Part = null;
            return functionReturnValue;
        }

        /// <summary>
        /// Asks SolidWorks which user holds the file and logs a &lt;ReservedBy&gt; warning only
        /// when the trimmed name is not empty.
        /// </summary>
        private bool CheckFileReservation(ref string docNameIn)
        {
            bool functionReturnValue = false;

            string strErrMessage = null;

            try
            {
                functionReturnValue = false;

                string reservedBy = null;
                modMainClassMod modUtility = new modMainClassMod();

                reservedBy = m_swApp.GetCurrentFileUser(docNameIn);
                reservedBy = modUtility.Trim2( ref reservedBy);
                if (!string.IsNullOrEmpty(reservedBy))
                {
                    var warningString = "<ReservedBy>" + reservedBy + "</ReservedBy>";
                    WarningOut(ref warningString);
                }

                functionReturnValue = true;

            }
            catch
            {
                strErrMessage = "Error: " + Information.Err().Description + " in function CheckFileReservation.";
                DebugOut(ref strErrMessage);
            }

            return functionReturnValue;
        }

        /// <summary> 
        /// Resets class-wide variables.
        /// </summary>
        private void CleanUp()
        {
            //-- Set all objects to 'nothing' to insure that they are
            //   released to memory
            if (m_swDocMgr != null)
            {
                m_swDocMgr = null;
            }

            // Clearing m_swApp means the next run creates a new SolidWorks object, unless
            // SetSolidWorks is called again first.
            m_swApp = null;
            
            m_debugLogger = null;
            m_warningLogger = null;
        }

        /// <summary>
        /// The injected instance is cast to the concrete SldWorks type and kept only until the next
        /// CleanUp.
        /// </summary>
        public void SetSolidWorks(ref SolidWorks.Interop.sldworks.ISldWorks objSolidWorks)
        {
            m_swApp = null;
            m_swApp = (SldWorks.SldWorks)objSolidWorks;
        }

        ~cls3DExperienceTransitionTask()
        {
            // The finalizer repeats CleanUp, which only sets fields to null.
            CleanUp();
        }

        #endregion

       #region SwConst enums
        //solidworks documents types
        public enum swDocumentTypes_e
        {
            swDocPART = 1, //SOLIDWORKS part document
            swDocASSEMBLY = 2, //SOLIDWORKS assembly document
            swDocDRAWING = 3 //SOLIDWORKS drawing document
        }

        //solidworks open document options
        public enum swOpenDocOptions_e
        {
            swOpenDocOptions_Silent = 1
        }

        //solidworks save as version
        public enum swSaveAsVersion_e
        {
            swSaveAsCurrentVersion
        }

        //solidworks options for save as routine
        public enum swSaveAsOptions_e
        {
            swSaveAsOptions_Silent = 1,
            swSaveAsOptions_UpdateInactiveViews = 16
        }

        #endregion
    
    }
}
