/*
 * Brings a SolidWorks part, assembly or drawing up to the running SolidWorks version and reports
 * what it finds along the way. UpdateDocument first reads the file's stored version through the
 * Document Manager and returns a status string without opening the file in SolidWorks when it is
 * already current or newer. Otherwise RunSolidWorksUpdate applies the BOM toggle and swaps in the
 * load-external-references preference. It then opens the file through OpenDoc, rebuilds it,
 * optionally shows every configuration, saves it and puts the preference back. Reservations, bad
 * external references, feature errors, missing references and save rebuild errors are written as
 * XML fragments through WarningOut. The setters must run before UpdateDocument, and CleanUp at its
 * end drops the SolidWorks object and both loggers.
 */
using Microsoft.VisualBasic;
using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swdocumentmgr;
using System.IO;
using SolidWorks.Interop.swconst;
using System.Collections;
using System.Reflection;

namespace swBackOfficeTask
{
    public class clsConversionTask
    {
        private SolidWorks.Interop.sldworks.SldWorks m_swApp;
        /// <summary>
        /// Created only in SetWarningFilePath, together with m_warningLogger; DebugOut needs it, so
        /// SetWarningFilePath must have run before any debug entry is written.
        /// </summary>
        private clsLogger m_debugLogger;
        private clsLogger m_warningLogger;
        /// <summary>
        /// When false, OpenDoc rejects a file whose load errors include swFileNotFoundError; the
        /// missing-references warning is logged either way.
        /// </summary>
        private bool m_bConvertFilesWithMissingRefs;
        /// <summary>
        /// Applied to the swAutomaticallyUpdateBOM toggle at the start of RunSolidWorksUpdate,
        /// before the file is opened.
        /// </summary>
        private bool m_bAutoUpdateBom;
        /// <summary>
        /// When true, parts and assemblies have every configuration shown before the rebuild,
        /// through ActivateAllConfigs; drawings do not use it.
        /// </summary>
        private bool m_bActivateAllConfigs;
        /// <summary>
        /// When true, a file whose version already equals the running SolidWorks version is still
        /// opened, rebuilt and saved.
        /// </summary>
        private bool m_bUpdateAll;
        /// <summary>
        /// Written to the swLoadExternalReferences preference for the duration of
        /// RunSolidWorksUpdate; the value found there before is written back at its end.
        /// </summary>
        private int m_lLoadExternalRefs;
        /// <summary>
        /// Filled by GetSolidWorksVersion in UpdateDocument and compared with the version the
        /// Document Manager reads from the file.
        /// </summary>
        private int m_activeSWVersion;

        /// <summary>
        /// Created anew in each UpdateDocument call and released by CleanUp; GetDocumentDM depends
        /// on it being set.
        /// </summary>
        private SwDMApplication m_swDocMgr;
        /// <summary>
        /// Passed as ResultPath to clsApplication when a drawing is processed.
        /// </summary>
        private string m_updatingDir;


        //  Sets the m_lLoadExternalRefs if other than default
        public void SetLoadExternalReferences(ref int lLoadExternalRefsIn)
        {
            // These options are found in the, "SolidWorks Enterprise PDM - Options" dialog in PDMWorks Professional
            m_lLoadExternalRefs = lLoadExternalRefsIn;
        }

        // Define options used when opening DrawingDoc
        public void SetOptions(ref bool bConvertFilesWithMissingRefsIn, ref bool bAutoUpdateBomIn, ref bool bActivateAllConfigsIn)
        {
            // These options are found in the, "SolidWorks Enterprise PDM - Options" dialog in PDMWorks Professional
            m_bConvertFilesWithMissingRefs = bConvertFilesWithMissingRefsIn;
            m_bAutoUpdateBom = bAutoUpdateBomIn;
            m_bActivateAllConfigs = bActivateAllConfigsIn;
        }
        /// <summary>
        /// Replaces any instance set before; UpdateDocument creates its own through CreateSWObject
        /// only when none is set.
        /// </summary>
        public void SetSolidWorks(ref SolidWorks.Interop.sldworks.ISldWorks objSolidWorks)
        {
            m_swApp = null;
            m_swApp = (SolidWorks.Interop.sldworks.SldWorks)objSolidWorks;
        }

        public void SetUpdateAll(ref bool bUpdateAll)
        {
            m_bUpdateAll = bUpdateAll;
        }

        public void SetUpdatingDirectory(ref string setIn)
        {
            m_updatingDir = setIn;
        }

        /// <summary>
        /// Creates both loggers when none exist, which is also the case after CleanUp has cleared
        /// them, so it has to be called before every UpdateDocument for warnings and debug output
        /// to have a logger.
        /// </summary>
        public void SetWarningFilePath(ref string setIn)
        {
            if((m_warningLogger == null))
            {
                m_warningLogger = new clsLogger();
                m_debugLogger = new clsLogger();
            }
            m_warningLogger.FilePath = setIn;
        }

        /// <summary>
        /// Returns true only when RunSolidWorksUpdate succeeds. Every other outcome leaves text in
        /// returnedErrString, including the status "Already Up To Date", which is not an exception
        /// but still returns false.
        /// </summary>
        public bool UpdateDocument(
            string documentName,
            ref string returnedErrString)
        {
            bool UpdateDocument = false;
            SwDMDocument swDocument = null;

            try
            {
                UpdateDocument = false;
                returnedErrString = "";
                m_swDocMgr = null;

                modMainClassMod classFuncs = new modMainClassMod();
                // A null result stops the run before any file is touched.
                m_swDocMgr = classFuncs.CreateSWDMObject();

                if((m_swDocMgr == null))
                {
                    returnedErrString = "Unable to create swdocumentmgr";
                    goto clean;
                }

                // Get SwDMDocument
                if(!GetDocumentDM(ref documentName, ref swDocument, ref returnedErrString))
                {
                    goto clean;
                }

                // Check the document version

                var docVersion = 0;
                // Zero or a negative value is treated as an unreadable version and stops the run.
                docVersion = swDocument.GetVersion();

                // check integer version to be passed back to gui
                if((docVersion <= 0))
                {
                    returnedErrString = "Document version missing";
                    goto clean;
                }

                // get active version for comparison
                if((m_swApp == null))
                {
                    // Only needed when SetSolidWorks was not called, or when CleanUp from an
                    // earlier call has cleared the instance.
                    m_swApp = (SolidWorks.Interop.sldworks.SldWorks)classFuncs.CreateSWObject(false);
                }
                modBOUtilities utils = new modBOUtilities();
                if(!utils.GetSolidWorksVersion(ref m_swApp, ref m_activeSWVersion))
                {
                    returnedErrString = "SW Version missing";
                    goto clean;
                }

                // check if document version is already the same as active version
                if((docVersion == m_activeSWVersion) && !m_bUpdateAll)
                {
                    returnedErrString = "Already Up To Date";
                    goto clean;
                }

                // Example: file version 9 with running version 8 stops here whatever m_bUpdateAll
                // says.
                if((docVersion > m_activeSWVersion))
                {
                    returnedErrString = "Future Version";
                    goto clean;
                }

                // Close swdoc
                swDocument.CloseDoc();
                // The Document Manager handle is closed before SolidWorks opens the same file, and
                // it is set to null so the clean block does not close it a second time.
                swDocument = null;


                UpdateDocument = RunSolidWorksUpdate(documentName, ref returnedErrString);
                goto clean;
            }
            catch
            {
                // The error text is taken from the Visual Basic Err object rather than from the
                // caught exception.
                returnedErrString = Information.Err().Description + " in UpdateDocument.";
                UpdateDocument = false;
            }

        // Reached on every path, the early exits included, so the Document Manager handle is
        // closed and CleanUp runs whatever the outcome.
        clean:
            ;
            if((swDocument != null))
            {
                swDocument.CloseDoc();
            }
            swDocument = null;

            // Because m_swApp and the loggers are cleared here, a later call needs SetSolidWorks
            // (or falls back to CreateSWObject) and needs SetWarningFilePath again.
            CleanUp();
            return UpdateDocument;
        }

        /// <summary>
        /// Releases references only; it does not close any document.
        /// </summary>
        private void CleanUp()
        {
            if((m_swDocMgr != null))
            {
                m_swDocMgr = null;
            }

            m_swApp = null;
            m_debugLogger = null;
            m_warningLogger = null;
        }

        /// <summary>
        /// Chooses the Document Manager document type from the string returned by GetFileType:
        /// current and _OLD spellings map to the same type, and anything else becomes
        /// swDmDocumentUnknown. Returns true only for swDmDocumentOpenErrorNone; on any other
        /// result, document is set to null and returnedErrString names the failure.
        /// </summary>
        private bool GetDocumentDM(
            ref string documentName,
            ref SwDMDocument document,
            ref string returnedErrString)
        {
            bool GetDocumentDM = false;
            SwDmDocumentOpenError nRetval = default(SwDmDocumentOpenError);
            SwDmDocumentType nFileType = default(SwDmDocumentType);
            string ext = null;

            modBOUtilities utils = new modBOUtilities();

            GetDocumentDM = false;
            ext = utils.GetFileType(documentName);


            if((ext == "SW_PART_TYPE") || (ext == "SW_PART_TYPE_OLD"))
            {
                nFileType = SwDmDocumentType.swDmDocumentPart;
            }
            else if((ext == "SW_ASSEMBLY_TYPE") || (ext == "SW_ASSEMBLY_TYPE_OLD"))
            {
                nFileType = SwDmDocumentType.swDmDocumentAssembly;
            }
            else if((ext == "SW_DRAWING_TYPE") || (ext == "SW_DRAWING_TYPE_OLD"))
            {
                nFileType = SwDmDocumentType.swDmDocumentDrawing;
            }
            else
            {
                nFileType = SwDmDocumentType.swDmDocumentUnknown;
            }


            // The returned error code, not the returned object, decides success.
            document = m_swDocMgr.GetDocument(documentName, nFileType, true, out nRetval);

            if((nRetval == SwDmDocumentOpenError.swDmDocumentOpenErrorNone))
            {
                GetDocumentDM = true;
            }
            else
            {
                document = null;

                if((nRetval == SwDmDocumentOpenError.swDmDocumentOpenErrorFileNotFound))
                {
                    returnedErrString = "Document not found";
                }
                else if((nRetval == SwDmDocumentOpenError.swDmDocumentOpenErrorNonSW))
                {
                    returnedErrString = "Non-SolidWorks Document";
                }
                else
                {
                    returnedErrString = "Document failed to open in SolidWorks";
                }
            }
            return GetDocumentDM;
        }
        /// <summary>
        /// Runs the SolidWorks side of the update on a file UpdateDocument has already checked. The
        /// order is: BOM toggle, swap in m_lLoadExternalRefs, open, activate, prepare drawing
        /// sheets or configurations, rebuild, collect feature errors, save, close. The Herr block
        /// writes the original external-references value back on every path that got past reading
        /// it.
        /// </summary>
        private bool RunSolidWorksUpdate(
            string docNameIn,
            ref string returnedErrString)
        {
            bool RunSolidWorksUpdate = false;
            SolidWorks.Interop.sldworks.IModelDoc2 Part = null;

            bool bChanged = false;
            int lOrgLoadExternalRefs = 0;

            try
            {
                RunSolidWorksUpdate = false;
                returnedErrString = "";

                string docType = null;
                int errors = 0;
                int warnings = 0;
                modBOUtilities utils = new modBOUtilities();
                docType = utils.GetFileType(docNameIn);

                // Applied before OpenDoc, so it is in effect when the file is opened and saved.
                m_swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swAutomaticallyUpdateBOM, m_bAutoUpdateBom);

                // save current settings
                lOrgLoadExternalRefs = m_swApp.GetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swLoadExternalReferences);
                // bChanged is set right after the original value is read, so Herr restores
                // lOrgLoadExternalRefs only when it holds the value actually read; an exception
                // during the read leaves the preference untouched.
                bChanged = true;
                m_swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swLoadExternalReferences, m_lLoadExternalRefs);


                // OpenDoc can return false with an empty string, for example when OpenDoc6 returns
                // null without any of the warnings OpenDoc checks, hence the default text.
                if (!OpenDoc(docNameIn, ref returnedErrString))
                {
                    if ((returnedErrString == ""))
                    {
                        // we need to provide output
                        returnedErrString = "Document failed to open in SolidWorks";
                    }
                    // we failed to open, so lets not do anything
                    goto Herr;
                }

                // activate correct view
                Part = (ModelDoc2)m_swApp.ActivateDoc(docNameIn);
                // A null result from ActivateDoc falls through to the failure text after this
                // block.
                if (Part != null)
                {
                    // Drawing sheets are handled by clsApplication.ActivateSheets, set up with
                    // m_updatingDir as ResultPath, process ID 0 and MultiSession off.
                    if ((docType == "SW_DRAWING_TYPE") || (docType == "SW_DRAWING_TYPE_OLD"))
                    {
                        //Set working directory, process ID and multisession options
                        var clsApplication = new clsApplication
                        {
                            ResultPath = m_updatingDir,
                            glbProcessID = 0,
                            MultiSession = false


                        };
                        clsApplication.ActivateSheets();

                    }
                    else if ((docType == "SW_PART_TYPE") || (docType == "SW_PART_TYPE_OLD") ||
                            (docType == "SW_ASSEMBLY_TYPE") || (docType == "SW_ASSEMBLY_TYPE_OLD"))
                    {
                        if (m_bActivateAllConfigs)
                        {
                            // A false return with an empty error string stops nothing;
                            // ActivateAllConfigs sets returnedErrString when it throws, so a
                            // configuration that fails stops the run before the rebuild and save.
                            if (!ActivateAllConfigs(ref Part, ref returnedErrString) && (returnedErrString != ""))
                            {
                                goto Herr;
                            }
                        }
                    }

                    //Rebuild the document
                    Part.Rebuild((int)swRebuildOptions_e.swRebuildAll);

                    // addToReport is left at its default of true, so the feature error list of the
                    // active configuration goes to the warning log.
                    bool hasFeatureErrs = false;
                    CheckFeatureErrors(ref Part, ref hasFeatureErrs);

                    // document must be visible on screen in order to register as modified since docs are no longer opened as graphics visible
                    // also the entire window will have to be updated in order to get thumbnail to display correctly
                    m_swApp.FrameState = (int)swWindowState_e.swWindowMinimized;

                    // Make sure the complete drawing fits in the window
                    Part.ViewZoomtofit();

                    // The three options are distinct flag bits, so adding them equals OR-ing them;
                    // errors and warnings come back as bit masks that are checked only after the
                    // documents are closed.
                    Part.Save3(((int)swSaveAsOptions_e.swSaveAsOptions_Silent + (int)swSaveAsOptions_e.swSaveAsOptions_UpdateInactiveViews + (int)swSaveAsOptions_e.swSaveAsOptions_SaveReferenced), ref errors, ref warnings);
                    m_swApp.FrameState = (int)swWindowState_e.swWindowMaximized;

                    // Close document
                    Part = null;
                    // Closing happens before the save result is examined, so a failed save still
                    // leaves no document open.
                    CloseAllDocuments(true);

                    //Check save errors
                    if (errors > 0)
                    {
                        // Any nonzero error mask is turned into text by GetErrorStringFromError
                        // and ends the run as failed.
                        returnedErrString = utils.GetErrorStringFromError(ref errors);
                        goto Herr;
                    }
                    else if ((warnings & (int)swFileSaveWarning_e.swFileSaveWarning_RebuildError) != 0)
                    {
                        // A save that reports a rebuild-error warning still counts as success; it
                        // only adds a <SaveWarning> entry holding the enum member's name, which
                        // Convert.ToString produces for an enum.
                        var warningString = "<SaveWarning>" + Convert.ToString(swFileSaveWarning_e.swFileSaveWarning_RebuildError) + "</SaveWarning>";
                        WarningOut(ref warningString);
                    }

                    RunSolidWorksUpdate = true;
                    // Jumping to Herr skips the failure block below, so a successful run does not
                    // get an error text written into returnedErrString.
                    goto Herr;
                }
                // Reached only when ActivateDoc returned null.
                string errString = "Document failed to open in SolidWorks";
                DebugOut(ref errString);
                returnedErrString = "Document failed to open in SolidWorks";
                string strErr = string.Format("RunSolidWorksUpdate {0}: {1}", "Document failed to open in SolidWorks", docNameIn);
                DebugOut(ref strErr);
            }
            catch
            {
            }

            // Reached after an exception in the try block or after the ActivateDoc failure; the
            // Err description is used only when nothing more specific was set.
            if (!RunSolidWorksUpdate)
            {
                CloseAllDocuments(true);
                if ((returnedErrString == ""))
                {
                    returnedErrString = "Error: " + Information.Err().Description + " in function RunSolidWorksUpdate.";
                }
            }

        Herr:
            ;
            if (bChanged & (m_swApp != null))
            {
                m_swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swLoadExternalReferences, lOrgLoadExternalRefs); // set back to original state
            }

            // Closes again here so that no document stays open, whichever path led to Herr.
            CloseAllDocuments(true);
            Part = null;

            return RunSolidWorksUpdate;
        }
        /// <summary>
        /// Opens the file silently with OpenDoc6, choosing the type from GetFileType; a file of any
        /// other type is not opened, so swModel stays null and the result is false. A file that is
        /// already open counts as success without any of the checks below. The warning and error
        /// masks are tested in a fixed order, and the first match sets returnedErrString and
        /// rejects the file.
        /// </summary>
        private bool OpenDoc(
            string docNameIn,
            ref string returnedErrString)
        {
            SolidWorks.Interop.sldworks.IModelDoc2 swModel = null;
            bool OpenDoc = false;

            try
            {
                OpenDoc = false;
                returnedErrString = "";

                string docType = null;
                int lErrors = 0;
                int lWarnings = 0;
                bool bOkToOpen = false;

                modBOUtilities utils = new modBOUtilities();
                docType = utils.GetFileType(docNameIn);

                // Check if already open
                if ((m_swApp.GetOpenDocumentByName(docNameIn) != null))
                {
                    OpenDoc = true;
                    goto clean;
                }

                lWarnings = 0;

                if ((docType == "SW_PART_TYPE") || (docType == "SW_PART_TYPE_OLD"))
                {
                    swModel = m_swApp.OpenDoc6(docNameIn,
                        (int)swDocumentTypes_e.swDocPART,
                        (int)swOpenDocOptions_e.swOpenDocOptions_Silent,
                        "",
                        ref lErrors,
                        ref lWarnings);
                }
                else if ((docType == "SW_ASSEMBLY_TYPE") || (docType == "SW_ASSEMBLY_TYPE_OLD"))
                {
                    swModel = m_swApp.OpenDoc6(docNameIn,
                        (int)swDocumentTypes_e.swDocASSEMBLY,
                        (int)swOpenDocOptions_e.swOpenDocOptions_Silent,
                        "",
                        ref lErrors,
                        ref lWarnings);
                }
                else if ((docType == "SW_DRAWING_TYPE") || (docType == "SW_DRAWING_TYPE_OLD"))
                {
                    swModel = m_swApp.OpenDoc6(docNameIn,
                        (int)swDocumentTypes_e.swDocDRAWING,
                        (int)swOpenDocOptions_e.swOpenDocOptions_Silent,
                        "",
                        ref lErrors,
                        ref lWarnings);
                }

                // Default case is to proceed
                bOkToOpen = true;

                // Check for possible errors

                if (((File.GetAttributes(docNameIn) & FileAttributes.ReadOnly)) != 0 &&
                    ((lWarnings & (int)swFileLoadWarning_e.swFileLoadWarning_ReadOnly)) != 0)
                {
                    returnedErrString = "File was marked as read only";
                    // Adds a <ReservedBy> entry naming the file's current user when SolidWorks
                    // reports one.
                    CheckFileReservation(ref docNameIn);
                    bOkToOpen = false;
                }
                else if ((lWarnings & (int)swFileLoadWarning_e.swFileLoadWarning_SharingViolation) != 0)
                {
                    returnedErrString = "File was locked by another user";
                    CheckFileReservation(ref docNameIn);
                    bOkToOpen = false;
                }
                else if ((lWarnings & (int)swFileLoadWarning_e.swFileLoadWarning_ViewOnlyRestrictions) != 0)
                {
                    returnedErrString = "File has view-only restriction";
                    bOkToOpen = false;
                }
                else if (!m_bConvertFilesWithMissingRefs & (lErrors & (int)swFileLoadError_e.swFileNotFoundError) != 0)
                {
                    returnedErrString = "File is missing references";
                    bOkToOpen = false;
                }

                //If the file is opened but has missing references we need to notfy about it in the report
                if ((lErrors & (int)swFileLoadError_e.swFileNotFoundError) != 0)
                {
                    // Missing refs is not deterministic in PDMWorks
                    var warningString = "<MissingReferences></MissingReferences>";
                    WarningOut(ref warningString);
                }

                // If failed to open doc
                if (swModel == null)
                {
                    OpenDoc = false;
                }
                else
                {

                    // check for read errors in external references
                    CheckExternalReferences(ref swModel);

                    // A rejected file has already been opened, so every document is closed before
                    // false is returned; external-reference warnings for it have already been
                    // logged above.
                    if (!bOkToOpen)
                    {
                        CloseAllDocuments(true);
                        OpenDoc = false;
                    }
                    else
                    {
                        OpenDoc = true;
                    }
                }
                goto clean;
            }
            catch
            {
            }

            // Reached only from the catch, and it replaces any more specific text set before the
            // exception.
            returnedErrString = "Document failed to open in SolidWorks";
            OpenDoc = false;

            CloseAllDocuments(true);

        clean:
            ;
            swModel = null;

            return OpenDoc;
        }

        /// <summary>
        /// Looks up who currently has the file through GetCurrentFileUser and Trim2; a null or
        /// empty name adds nothing. Returns true when the lookup finished, and false with a debug
        /// entry when it threw.
        /// </summary>
        private bool CheckFileReservation(ref string docNameIn)
        {
            bool CheckFileReservation = false;
            string errString = null;

            try
            {
                CheckFileReservation = false;
                string reservedName = null;

                reservedName = m_swApp.GetCurrentFileUser(docNameIn);
                modMainClassMod mainFuncs = new modMainClassMod();
                reservedName = mainFuncs.Trim2(ref reservedName);

                if ((!string.IsNullOrEmpty(reservedName)))
                {
                    var warningString = "<ReservedBy>" + reservedName + "</ReservedBy>";
                    WarningOut(ref warningString);
                }
                CheckFileReservation = true;
                goto clean;
            }
            catch
            {
            }

            errString = "Error: " + Information.Err().Description + " in function CheckFileReservation.";
            DebugOut(ref errString);
        clean:
            ;

            return CheckFileReservation;
        }

        /// <summary>
        /// Wraps SldWorks.CloseAllDocuments; any exception, including one from a null m_swApp,
        /// becomes a false result.
        /// </summary>
        private bool CloseAllDocuments(bool inIncludeUnsaved)
        {
            bool CloseAllDocuments = false;
            try
            {
                CloseAllDocuments = true;
                CloseAllDocuments = m_swApp.CloseAllDocuments(inIncludeUnsaved);
                goto clean;
            }
            catch
            {
            }
            CloseAllDocuments = false;

        clean:
            ;

            return CloseAllDocuments;
        }

        private bool DebugOut(ref string message)
        {
            return m_debugLogger.Log(message);
        }

        private bool WarningOut(ref string warningString)
        {
            // The warning logger is switched on before every entry, so warnings are written
            // whatever IsEnabled held before.
            m_warningLogger.IsEnabled = true;

            return m_warningLogger.Log("Warning: " + warningString);
        }

        /// <summary>
        /// Lists the model's external references and writes one &lt;ExternalReference&gt; warning
        /// for each distinct path and status pair whose status is broken, out of context or
        /// dangling; healthy references are skipped. Returns true after the scan, and false with a
        /// debug entry when any call throws.
        /// </summary>
        private bool CheckExternalReferences(ref SolidWorks.Interop.sldworks.IModelDoc2 Part)
        {
            bool CheckExternalReferences = false;

            string errString = null;

            try
            {
                //True if a broken, dangling, or out of context external reference is found
                CheckExternalReferences = false;
                object FilePaths = null;

                object FileReferences = null;
                object Storages = null;
                object ReadOnly = null;
                object FileStatus = null;
                object Speedpak = null;
                object FileVersions = null;

                int configOption = 0;
                int numRefs = 0;
                string readTooltip = null;

                int i = 0;
                var exDoc = (SolidWorks.Interop.sldworks.IModelDocExtension)Part.Extension;
                {
                    {
                        // The loop bound comes from this count, so the FileStatus and FilePaths
                        // arrays from ListExternalFileReferences must hold at least numRefs
                        // entries.
                        numRefs = exDoc.ListExternalFileReferencesCount();
                        FilePaths = null;
                        FileReferences = null;
                        Storages = null;
                        ReadOnly = null;
                        FileStatus = null;
                        Speedpak = null;
                        FileVersions = null;
                        readTooltip = "";
                        exDoc.ListExternalFileReferences(
                            out FilePaths,
                            out FileReferences,
                            out Storages,
                            out ReadOnly,
                            out FileStatus,
                            out Speedpak,
                            out FileVersions,
                            out configOption,
                            out readTooltip);
                        int fileStatusCode;//Keep track of file status code
                        string badRefString;//Keep track of current bad ref and dont appended if refString already exists
                                            //Track unique entires
                                            //Result: no duplicate entries in report even when using features mirror and in context to 
                                            //generate circular dependency
                        var uniqueRefSet = new Hashtable();

                        if ((numRefs >= 1))
                        {
                            var fileStatusArray = new int[numRefs - 1];
                            fileStatusArray = (int[])FileStatus;

                            var fileNames = new object[numRefs - 1];
                            fileNames = (object[])FilePaths;

                            for (i = 0; i < numRefs; i++)
                            {
                                fileStatusCode = (int)fileStatusArray[i];
                                switch (fileStatusCode)
                                {
                                    //Inspected the fileStatusCode in SolidWorks 2013. It has the status code (values of enumerator swExternalReferenceStatus_e).
                                    case (int)swExternalReferenceStatus_e.swExternalReferenceBroken:
                                    case (int)swExternalReferenceStatus_e.swExternalReferenceOutOfContext:
                                    case (int)swExternalReferenceStatus_e.swExternalReferenceDangling:
                                        // Example: a path listed twice with a broken status
                                        // produces the same string both times, so only the first
                                        // is logged; the same path with two different statuses
                                        // gives two entries, because the status code is part of
                                        // the key.
                                        badRefString = string.Format("<ExternalReference><FilePath>{0}</FilePath><ExternalReferenceStatus>{1}</ExternalReferenceStatus></ExternalReference>",
                                            fileNames[i], fileStatusCode);
                                        if (!uniqueRefSet.Contains(badRefString))
                                        {
                                            // Only the key's presence is checked; the stored index
                                            // is not read.
                                            uniqueRefSet[badRefString] = i;
                                            WarningOut(ref badRefString);
                                        }
                                        break;

                                    //default: case is for healthy references. Nothing has to be done for healthy references.
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                    CheckExternalReferences = true;
                }
                goto clean;
            }
            catch
            {
            }

            errString = "Error: " + Information.Err().Description + " in function CheckExternalReferences.";
            DebugOut(ref errString);
        clean:

            Part = null;

            return CheckExternalReferences;
        }

        /// <summary>
        /// Shows each configuration other than the starting one and collects the names of those
        /// with feature errors into a single comma-separated warning. The starting configuration is
        /// shown again at the end. Any exception returns false with its message in
        /// returnedErrString.
        /// </summary>
        private bool ActivateAllConfigs(
            ref SolidWorks.Interop.sldworks.IModelDoc2 Part,
            ref string returnedErrString)
        {
            bool ActivateAllConfigs = false;
            try
            {
                ActivateAllConfigs = false;

                object ActiveConfiguration = null;
                string[] m_vConfigNamesList = null;
                string m_strActiveConfigName = null;
                int m_lConfigCount = 0;
                modBOUtilities utils = new modBOUtilities();
                ActiveConfiguration = Part.GetActiveConfiguration();
                // The active configuration is read only for its name, and configurations are
                // matched by name in the loop.
                m_strActiveConfigName = ((SolidWorks.Interop.sldworks.IConfiguration)ActiveConfiguration).Name;
                // The count bounds the loop over the names array, so both are read from the same
                // Part before any configuration changes.
                m_lConfigCount = Part.GetConfigurationCount();
                m_vConfigNamesList = (string[])Part.GetConfigurationNames();

                string configuration = string.Empty;


                for (int i = 0; i < m_lConfigCount; i++)
                {
                    //Make sure we only activatge configs we did not start with
                    if (m_vConfigNamesList[i] != m_strActiveConfigName)
                    {
                        Part.ShowConfiguration2(m_vConfigNamesList[i]);
                        bool hasFeatureErrs = false;
                        // addToReport is false, so the per-feature <WhatsWrong> details are not
                        // logged for these configurations; only their names collected below are.
                        CheckFeatureErrors(ref Part, ref hasFeatureErrs, false);
                        if (hasFeatureErrs)
                        {
                            if(configuration == string.Empty)
                            {
                                // Example: configurations A (active), B and C, where B and C have
                                // feature errors, give "B, C" and a single <configuration>B,
                                // C</configuration> warning.
                                configuration = m_vConfigNamesList[i];
                            }
                            else
                            {
                                configuration = configuration + ", " + m_vConfigNamesList[i];
                            }
                            
                        }
                    }
                }

                if (configuration != string.Empty)
                {
                    var strConfiguration = "<configuration>" + configuration + "</configuration>";
                     WarningOut(ref strConfiguration);
                }

                // Skipped when an exception occurs above, which leaves the last configuration
                // shown; RunSolidWorksUpdate then stops before the rebuild and save because
                // returnedErrString is set.
                Part.ShowConfiguration2(m_strActiveConfigName);

                ActivateAllConfigs = true;
                return ActivateAllConfigs;
            }
            catch (Exception ex)
            {
                returnedErrString = ex.Message + " in ActivateAllConfigs.";
            }
            return ActivateAllConfigs;
        }


        /// <summary>
        /// Reads the What's Wrong list of the configuration being shown and sets hasErrors when its
        /// count is above zero. When addToReport is true, it logs one &lt;WhatsWrong&gt; warning
        /// with a &lt;Feature&gt; element per entry. Returns false at once for a null Part.
        /// calledFunc records the current stage so the catch can pick the exit: "func_cleanup"
        /// around GetWhatsWrongCount and GetWhatsWrong returns false without logging, and
        /// "func_err_handler" elsewhere writes a debug entry first.
        /// </summary>
        private bool CheckFeatureErrors(
            ref SolidWorks.Interop.sldworks.IModelDoc2 Part, ref bool hasErrors, bool addToReport = true)
        {
            bool CheckFeatureErrors = false;
            string calledFunc = null;
            SolidWorks.Interop.sldworks.IModelDocExtension swModelDocExt = null;
            hasErrors = false;
            // Check for feature errors
            string errString;
            try
            {
                calledFunc = "func_err_handler";
                CheckFeatureErrors = false;

                object errorNames = null;
                object errorIDs = null;
                object warningStates = null;
                object[] ErrNames = null;
                int[] ErrIDs = null;
                bool[] WarnStats = null;
                string errList = null;
                int numErrors = 0;
                string errName = null;
                string featureType = null;
                short errID = 0;
                bool warnState = false;


                if ((Part == null))
                    goto clean;
                swModelDocExt = (SolidWorks.Interop.sldworks.IModelDocExtension)Part.Extension;
                calledFunc = "func_cleanup";
                numErrors = swModelDocExt.GetWhatsWrongCount();


                if ((numErrors > 0))
                {
                    // hasErrors is set before the list is read, so it stays true even if reading
                    // the list throws.
                    hasErrors = true;
                    swModelDocExt.GetWhatsWrong(out errorNames, out errorIDs, out warningStates);
                }
                calledFunc = "func_err_handler";

                // With no errors the three objects stay null, the casts give null arrays and the
                // loop does not run, so errList stays null and nothing is logged.
                ErrNames = (object[])errorNames;
                ErrIDs = (int[])errorIDs;
                WarnStats = (bool[])warningStates;
                modBOUtilities utils = new modBOUtilities();
                for (int i = 0; i < numErrors; i++)
                {
                    // Each entry of the names array is a Feature object, from which the name and
                    // the type name are read.
                    var feature = (SolidWorks.Interop.sldworks.Feature)ErrNames[i];
                    errName = feature.Name;
                    featureType = feature.GetTypeName();
                    errID = (short)ErrIDs[i];
                    warnState = WarnStats[i];
                    // Example: a feature named F1 of type T with ID 2 appends one <Feature>
                    // element holding F1, T, 2 and the xmlBool text of its warning state to
                    // errList.
                    errList = errList + "<Feature><FeatureName>" +
                        errName + "</FeatureName><FeatureTypeName>" +
                        featureType + "</FeatureTypeName><FeatureError>" +
                        Convert.ToString(errID) + "</FeatureError><Warning>" +
                        utils.xmlBool(warnState) + "</Warning></Feature>";

                }

                if (!string.IsNullOrEmpty(errList))
                {
                    var strfeatureError =  "<WhatsWrong>" + errList + "</WhatsWrong>";
                    if (addToReport)
                    {
                        WarningOut(ref strfeatureError);
                    }
                }

                CheckFeatureErrors = true;
                goto clean;

            }


            catch
            {
                // The exit depends on the stage last written to calledFunc before the exception.
                switch (calledFunc)
                {
                    case "func_err_handler":
                        goto err_handler;
                    case "func_cleanup":
                        goto clean;
                    default:
                        throw;
                }
            }

        err_handler:
            ;
            errString = "Error: " + Information.Err().Description + " in function CheckFeatureErrors.";
            DebugOut(ref errString);
        clean:
            ;
            swModelDocExt = null;

            return CheckFeatureErrors;
        }
    }
}
