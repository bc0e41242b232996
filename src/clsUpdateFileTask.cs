/*
 * Drives one SolidWorks document through a background update. UpdateDocument and
 * Update3DEXPERIENCE_Compatibiliaty first open the file through the Document Manager to reject
 * missing, non-SolidWorks or newer-version files. They then close it and pass the path to
 * RunSolidWorksUpdate or RunSolidWorks3DEXPERIENCE_CompatibiliatyUpdate, which open it in a
 * SolidWorks session, check load warnings, rebuild or convert, and save silently. The setters must
 * run first: SetFileName feeds the close and drawing-prefix steps, SetWarningFilePath creates both
 * loggers, and SetSolidWorks is optional because a session is created when none is held. Each
 * update ends in CleanUp, which nulls m_swApp, so the next call creates a session unless
 * SetSolidWorks is called again.
 */
using System;
using System.Windows;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.IO;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swdocumentmgr;
using swBackOfficeTask;
using Microsoft.VisualBasic;
using System.Runtime;
using System.Runtime.CompilerServices;

namespace swBackOfficeTask
{
public class clsUpdateFileTask
{
    /// <summary>
    /// Holds a session only for the length of one run, because CleanUp sets it to null at the end.
    /// </summary>
    SldWorks m_swApp;
    clsLogger debugLogger;
    clsLogger warningLogger;

    /// <summary>
    /// Result directory given to the clsApplication failure helpers, both as their ResultPath and
    /// as the first argument of their logging calls.
    /// </summary>
    string m_updatingDir;
    /// <summary>
    /// Joined with the drawing's title to build the prefix passed to the sheet failure and bitmap
    /// calls.
    /// </summary>
    string m_dataDir;
    /// <summary>
    /// Name given to CloseDoc after each save and to CleanUp's close. For drawings it is also the
    /// source of the title before the first dot.
    /// </summary>
    string m_FileName;
    bool m_bRebuildAllFeatures;


    /// <summary>
    /// Part, DrawingSheet and Config are only cleared in CleanUp. A non-null Part also makes
    /// CleanUp close m_FileName.
    /// </summary>
    object Part;
    object DrawingSheet;
    object Config;

    string errorFilePath;
    string finishedFilePath;

    /// <summary>
    /// Rebuilt at the start of each update and read by GetDocumentDM, so it must be set before that
    /// call.
    /// </summary>
    SwDMApplication m_swDocMgr;
    /// <summary>
    /// Version of the running session, filled by GetSolidWorksVersion and compared with the file's
    /// own version.
    /// </summary>
    int m_activeSWVersion;

    /// <summary>
    /// Integer values cast into the OpenDoc6 and Save3 calls. They must keep the same numbers the
    /// SolidWorks interop expects for those arguments.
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
    /// Replaces any session already held. The ref parameter is only read, never written back.
    /// </summary>
    public void SetSolidWorks(ref ISldWorks objSolidWorks)       //  for "shutdown cleanup"
    {
        m_swApp = null;
        m_swApp = (SldWorks)objSolidWorks;
    }

    public void SetUpdatingDirectory(ref string setIn)
    {
        m_updatingDir = setIn;
    }

    public void SetDataDirectory(ref string setIn)
    {
        m_dataDir = setIn;
    }

    public void SetFileName(ref string setIn)
    {
        m_FileName = setIn;
    }

    /// <summary>
    /// The loggers are created on first use here, so WarningOut depends on this setter having
    /// been called.
    /// </summary>
    public void SetWarningFilePath(ref string setIn)
    {
        if (warningLogger == null)
        {
            warningLogger = new clsLogger();
            warningLogger.IsEnabled = true;
            debugLogger = new clsLogger();
        }
        warningLogger.FilePath = setIn;
    }

    /// <summary>
    /// True makes RunSolidWorksUpdate use ForceRebuild3(true) instead of Rebuild with swRebuildAll.
    /// </summary>
    public void SetbRebuildAllFeatures(ref bool setIn)
    {
        m_bRebuildAllFeatures = setIn;
    }

    /// <summary>
    /// Runs the same checks as UpdateDocument and differs only in the final call. It returns false
    /// with a short reason at the first failed check, such as a Document Manager that cannot be
    /// created, a file that will not open, a missing version or a file newer than the session.
    /// </summary>
    public bool Update3DEXPERIENCE_Compatibiliaty(string documentName, ref string returnedErrString)
    {
        bool b = false;
        SwDMDocument Document = null;

        try
        {
            b = false;
            returnedErrString = "";

            // Cleared first so that, if creation fails, the method returns before any earlier
            // manager can be used.
            m_swDocMgr = null;

            modMainClassMod mod = new modMainClassMod();

            m_swDocMgr = mod.CreateSWDMObject();
            if (m_swDocMgr == null)
            {
                returnedErrString = "Unable to create swdocumentmgr";
                return b;
            }
               

            if (!(GetDocumentDM(ref documentName, ref Document, ref returnedErrString)))
            {
                return b;
            }

            int myVersion = 0;
            // A value of zero or below is treated as having no version, and the file is rejected.
            myVersion = Document.GetVersion();
            if (myVersion <= 0)
            {
                returnedErrString = "Document version missing";
                return b;
            }

            // A session is created only when none was passed in through SetSolidWorks. The false
            // argument goes to CreateSWObject as is.
            if ((m_swApp == null))
            {
                m_swApp = (SldWorks)mod.CreateSWObject(false);
            }

            modBOUtilities util = new modBOUtilities();
            if (!(util.GetSolidWorksVersion(ref m_swApp, ref m_activeSWVersion)))
            {
                returnedErrString = "SW Version missing";
                return b;
            }

            DateTime myModified;
            myModified = System.IO.File.GetLastWriteTime(documentName);

            // Only a file version strictly above the session version is rejected. Equal versions
            // pass on to the SolidWorks open.
            if (myVersion > m_activeSWVersion)
            {
                returnedErrString = "Future Version";
                return b;
            }

            // The Document Manager handle is closed before SolidWorks opens the same file. It is
            // nulled so the finally block does not close it a second time.
            Document.CloseDoc();
            Document = null;
            b = RunSolidWorks3DEXPERIENCE_CompatibiliatyUpdate(documentName, ref returnedErrString);
        }
        catch
        {
            {
                // The reason is built from the VB Err object rather than from a caught exception
                // variable.
                returnedErrString = Information.Err().Description + "  Update 3DEXPERIENCE Compatibiliaty Document.";
                b = false;
            }
        }
        finally
        {
            // Closes the handle on every early return or exception, then CleanUp drops the session
            // reference.
            if (Document != null)
                Document.CloseDoc();
            Document = null;
            CleanUp();
        }
        return b;
    }
    /// <summary>
    /// Runs the same checks as Update3DEXPERIENCE_Compatibiliaty, followed by RunSolidWorksUpdate.
    /// Example: a file whose Document Manager version is above m_activeSWVersion returns false with
    /// "Future Version" and is never opened in SolidWorks.
    /// </summary>
    public bool UpdateDocument(string documentName, ref string returnedErrString)
    {
        bool b = false;
        SwDMDocument Document = null;
            try
            {
                b = false;
                returnedErrString = "";

                m_swDocMgr = null;

                modMainClassMod mod = new modMainClassMod();

                m_swDocMgr = mod.CreateSWDMObject();
                if (m_swDocMgr == null)
                {
                    returnedErrString = "Unable to create swdocumentmgr";
                    return b;
                }

                if (!(GetDocumentDM(ref documentName, ref Document, ref returnedErrString)))
                {
                    return b;
                }

                int myVersion = 0;
                myVersion = Document.GetVersion();
                if (myVersion <= 0)
                {
                    returnedErrString = "Document version missing";
                    return b;
                }

                if ((m_swApp == null))
                {
                    m_swApp = (SldWorks)mod.CreateSWObject(false);
                }

                modBOUtilities util = new modBOUtilities();
                if (!(util.GetSolidWorksVersion(ref m_swApp, ref m_activeSWVersion)))
                {
                    returnedErrString = "SW Version missing";
                    return b;
                }

                DateTime myModified;
                myModified = System.IO.File.GetLastWriteTime(documentName);

                if (myVersion > m_activeSWVersion)
                {
                    returnedErrString = "Future Version";
                    return b;
                }

                // As in the 3DEXPERIENCE path, the handle is released before the session opens the
                // file.
                Document.CloseDoc();
                Document = null;
                b = RunSolidWorksUpdate(documentName, ref returnedErrString);
            }
            catch
            {
                {
                    returnedErrString = Information.Err().Description + " in UpdateDocument.";
                    b = false;
                }
            }
            finally
            {
            if (Document != null)
                Document.CloseDoc();
            Document = null;
            // Runs even though RunSolidWorksUpdate already ran CleanUp in its own finally. CleanUp
            // swallows errors inside its try and always returns true.
            CleanUp();
            }
        return b;
    }

    /// <summary>
    /// Opens a part or assembly, sends the session command held in saveAs3DExperienceCommand, and
    /// saves silently. Drawings return false at once with an empty message. Otherwise the result is
    /// the Save3 return value.
    /// </summary>
    public bool RunSolidWorks3DEXPERIENCE_CompatibiliatyUpdate(string docNameIn, ref string returnedErrString)
    {
        bool b = false;
        ModelDoc2 swDoc = null;
        string fileType = null;
        try
        {
            b = false;
            returnedErrString = "";

            int errors = 0;
            int warnings = 0;

            modBOUtilities util = new modBOUtilities();
            // The type comes from the path through GetFileType. An unrecognised type opens
            // nothing, and ActivateDoc below then decides whether any document is available.
            fileType = util.GetFileType(docNameIn);
            // check
            if ((fileType == "SW_PART_TYPE") || (fileType == "SW_PART_TYPE_OLD"))
            {
                swDoc = (ModelDoc2)m_swApp.OpenDoc6(docNameIn, (int)swDocumentTypes_e.swDocPART, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref errors, ref warnings);
            }
            else if ((fileType == "SW_ASSEMBLY_TYPE") || (fileType == "SW_ASSEMBLY_TYPE_OLD"))
            {
                swDoc = (ModelDoc2)m_swApp.OpenDoc6(docNameIn, (int)swDocumentTypes_e.swDocASSEMBLY, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref errors, ref warnings);
            }
            else if ((fileType == "SW_DRAWING_TYPE") || (fileType == "SW_DRAWING_TYPE_OLD"))
            {
                // This return happens inside try, so the CleanUp call at the end of this method is
                // skipped. The calling update method still runs CleanUp in its finally.
                return b;
            }

            // Check file attributes
            FileAttributes attributes = File.GetAttributes(docNameIn);
            // Read-only needs both the file attribute and the matching load warning. These
            // branches only record a reason and, for read-only or locked files, log the reserving
            // user. Processing continues, so a true result can come back with a non-empty message.
            if (((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) && (warnings & (int)swFileLoadWarning_e.swFileLoadWarning_ReadOnly) == ((int)swFileLoadWarning_e.swFileLoadWarning_ReadOnly))
            {
                returnedErrString = "File was marked as read only";
                CheckFileReservation(ref docNameIn);
            }
            else if ((warnings & (int)swFileLoadWarning_e.swFileLoadWarning_SharingViolation) == ((int)swFileLoadWarning_e.swFileLoadWarning_SharingViolation))
            {
                returnedErrString = "File was locked by another user";
                CheckFileReservation(ref docNameIn);
            }
            else if ((warnings & (int)swFileLoadWarning_e.swFileLoadWarning_ViewOnlyRestrictions) == ((int)swFileLoadWarning_e.swFileLoadWarning_ViewOnlyRestrictions))
            {
                returnedErrString = "File has view-only restriction";
            }

            // ActivateDoc on the same path returns the open document. A null here covers both a
            // failed open and an unrecognised type.
            swDoc = (ModelDoc2)m_swApp.ActivateDoc(docNameIn);

            if (swDoc == null)
                m_swApp.SendMsgToUser("Document could not be imported/opened.");
            else if ((fileType == "SW_PART_TYPE") || (fileType == "SW_PART_TYPE_OLD") || (fileType == "SW_ASSEMBLY_TYPE") || (fileType == "SW_ASSEMBLY_TYPE_OLD"))
            {
                string filetitle = System.IO.Path.GetFileName(docNameIn);
                int longerrors = 0;
                const int compatibilityBackupOption = 2;
                const int saveAs3DExperienceCommand = 70126;
                // Activates the document by its file name so the following Command call acts on
                // it. compatibilityBackupOption is the command's single parameter.
                m_swApp.ActivateDoc2(filetitle, false, ref longerrors);
                object[] parameter1 = { compatibilityBackupOption };
                // Success depends only on Save3 below, not on this converted return value.
                bool dummy_val = Convert.ToBoolean(m_swApp.Command(saveAs3DExperienceCommand, parameter1));

                bool saved = swDoc.Save3(((int)swSaveAsOptions_e.swSaveAsOptions_Silent), ref errors, ref warnings);

                // The close uses m_FileName rather than docNameIn.
                m_swApp.CloseDoc(m_FileName);
                b = saved;
            }
        }
        catch
        {
        }
        // The catch above keeps no message, so an exception in this method shows only as false
        // with whatever reason was set before it.
        CleanUp();
        return b;
    }
    /// <summary>
    /// Opens, logs failed features, rebuilds and saves a part, assembly or drawing. It returns true
    /// only when the save succeeds, and any exception yields false with its message in
    /// returnedErrString.
    /// </summary>
    public bool RunSolidWorksUpdate(string docNameIn, ref string returnedErrString)
    {
        bool b = false;
        ModelDoc2 swDoc = null;
        string filetitle = null;
        string fileType = null;
        try
        {
            b = false;
            returnedErrString = "";

            bool bFeatLog = false;
            int errors = 0;
            int warnings = 0;

            modBOUtilities util = new modBOUtilities();
            fileType = util.GetFileType(docNameIn);
            // Detect document type
            if ((fileType == "SW_PART_TYPE") || (fileType == "SW_PART_TYPE_OLD"))
            {
                swDoc = (ModelDoc2)m_swApp.OpenDoc6(docNameIn, (int)swDocumentTypes_e.swDocPART, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref errors, ref warnings);
            }
            else if ((fileType == "SW_ASSEMBLY_TYPE") || (fileType == "SW_ASSEMBLY_TYPE_OLD"))
            {
                swDoc = (ModelDoc2)m_swApp.OpenDoc6(docNameIn, (int)swDocumentTypes_e.swDocASSEMBLY, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref errors, ref warnings);
            }
            else if ((fileType == "SW_DRAWING_TYPE") || (fileType == "SW_DRAWING_TYPE_OLD"))
            {
                swDoc = (ModelDoc2)m_swApp.OpenDoc6(docNameIn, (int)swDocumentTypes_e.swDocDRAWING, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref errors, ref warnings);
            }

            // Set once the open has been attempted. Any load warning below clears it, and while it
            // stays true two marker lines are recorded before the failure analysis.
            bFeatLog = true;

            // Check file attributes
            FileAttributes attributes = File.GetAttributes(docNameIn);
            // Same warning checks as the 3DEXPERIENCE path. Here each one also clears bFeatLog,
            // which suppresses the recorded marker lines.
            if (((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) && (warnings & (int)swFileLoadWarning_e.swFileLoadWarning_ReadOnly) == ((int)swFileLoadWarning_e.swFileLoadWarning_ReadOnly))
            {
                returnedErrString = "File was marked as read only";
                CheckFileReservation(ref docNameIn);
                bFeatLog = false;
            }
            else if ((warnings & (int)swFileLoadWarning_e.swFileLoadWarning_SharingViolation) == ((int)swFileLoadWarning_e.swFileLoadWarning_SharingViolation))
            {
                returnedErrString = "File was locked by another user";
                CheckFileReservation(ref docNameIn);
                bFeatLog = false;
            }
            else if ((warnings & (int)swFileLoadWarning_e.swFileLoadWarning_ViewOnlyRestrictions) == ((int)swFileLoadWarning_e.swFileLoadWarning_ViewOnlyRestrictions))
            {
                returnedErrString = "File has view-only restriction";
                bFeatLog = false;
            }

            swDoc = (ModelDoc2)m_swApp.ActivateDoc(docNameIn);

            if (swDoc == null)
                m_swApp.SendMsgToUser("Document could not be imported/opened.");
            else if ((fileType == "SW_DRAWING_TYPE") || (fileType == "SW_DRAWING_TYPE_OLD"))
            {
                // A fresh helper is set up for a single process, with ResultPath, process id 0 and
                // MultiSession false, before any of its logging calls.
                clsApplication glbFail2 = new clsApplication();
                glbFail2.ResultPath = m_updatingDir;  // Need to set since new instance
                glbFail2.glbProcessID = 0;
                glbFail2.MultiSession = false;
                if (bFeatLog == true)
                {
                    m_swApp.RecordLine("'*** WARNING - Fatal Error");
                    m_swApp.RecordLine("'*** Failure Changing Sheets");
                }

                // Keeps the text before the first dot. Example: "bracket.SLDDRW" has its first dot
                // at index 7, so 14 - 7 = 7 characters give "bracket". For "a.b.SLDDRW" it gives
                // "a". A name with no dot makes Substring(-1) throw, which the catch turns into
                // false.
                filetitle = m_FileName.Substring(0, m_FileName.Length - m_FileName.Substring(m_FileName.IndexOf(".")).Length);

                // Example: m_dataDir "C:\Data" and title "bracket" give "C:\Data\bracket__",
                // passed by ref to both sheet calls.
                string myFilePath = string.Format("{0}\\{1}__", m_dataDir, filetitle);
                // The returned flag replaces bFeatLog but does not change whether the rebuild and
                // save run.
                bFeatLog = glbFail2.FailFeatureInSheets(ref m_updatingDir, ref myFilePath);
                glbFail2.GetBMPInSheets(ref myFilePath);
                if (m_bRebuildAllFeatures)
                {
                    swDoc.ForceRebuild3(true);
                }
                else
                {
                    swDoc.Rebuild((int)swRebuildOptions_e.swRebuildAll);
                }


                // The frame is minimized during the zoom and save, then maximized again whatever
                // its earlier state was. The run succeeds only when the save does.
                m_swApp.FrameState = (int)swWindowState_e.swWindowMinimized;
                swDoc.ViewZoomtofit();
                bool saved = swDoc.Save3((int)swSaveAsOptions_e.swSaveAsOptions_Silent, ref errors, ref warnings);
                m_swApp.FrameState = (int)swWindowState_e.swWindowMaximized;


                // Closed by m_FileName before the result is set, so an exception during the close
                // leaves b false.
                m_swApp.CloseDoc(m_FileName);
                b = saved;
            }
            else if ((fileType == "SW_PART_TYPE") || (fileType == "SW_PART_TYPE_OLD") || (fileType == "SW_ASSEMBLY_TYPE") || (fileType == "SW_ASSEMBLY_TYPE_OLD"))
            {
                clsApplication glbFail = new clsApplication();
                glbFail.ResultPath = m_updatingDir;
                glbFail.glbProcessID = 0;
                glbFail.MultiSession = false;
                if (bFeatLog == true)
                {
                    m_swApp.RecordLine("'*** WARNING - Fatal Error");
                    m_swApp.RecordLine("'*** Assembly Config Failure");
                }
                // Failures are gathered per configuration into m_updatingDir before the rebuild,
                // so they come from the model as it was opened.
                bFeatLog = glbFail.GetFailedFeaturesPerConfig(m_updatingDir, true);


                if (m_bRebuildAllFeatures)
                {
                    swDoc.ForceRebuild3(true);
                }
                else
                {
                    swDoc.Rebuild((int)swRebuildOptions_e.swRebuildAll);
                }


                // Same minimize, zoom, save and maximize order as the drawing branch.
                m_swApp.FrameState = (int)swWindowState_e.swWindowMinimized;
                swDoc.ViewZoomtofit();
                bool saved = swDoc.Save3((int)swSaveAsOptions_e.swSaveAsOptions_Silent, ref errors, ref warnings);
                m_swApp.FrameState = (int)swWindowState_e.swWindowMaximized;

                m_swApp.CloseDoc(m_FileName);
                b = saved;
            }
        }
        catch (Exception ex)
        {
            // Unlike the 3DEXPERIENCE path, the exception text is returned, and CleanUp runs in
            // finally on every path.
            returnedErrString = ex.Message + " in RunSolidWorksUpdate.";
        }
        finally
        {
            CleanUp();
        }
        return b;
    }

    /// <summary>
    /// Maps the file-type string to a Document Manager type, falling back to swDmDocumentUnknown,
    /// then opens the file. It returns true only when the open error is none. Otherwise document is
    /// set to null and returnedErrString names the cause; for example, FileNotFound gives "Document
    /// not found".
    /// </summary>
    bool GetDocumentDM(ref string documentName, ref SwDMDocument document, ref string returnedErrString)
    {
        bool b = false;
        SwDmDocumentOpenError openError;
        SwDmDocumentType docType;
        string fileType = null;
        modBOUtilities util = new modBOUtilities();

        b = false;
        fileType = util.GetFileType(documentName);
        if ((fileType == "SW_PART_TYPE") || (fileType == "SW_PART_TYPE_OLD"))
        {
            docType = SwDmDocumentType.swDmDocumentPart;
        }
        else if ((fileType == "SW_ASSEMBLY_TYPE") || (fileType == "SW_ASSEMBLY_TYPE_OLD"))
        {
            docType = SwDmDocumentType.swDmDocumentAssembly;
        }
        else if ((fileType == "SW_DRAWING_TYPE") || (fileType == "SW_DRAWING_TYPE_OLD"))
        {
            docType = SwDmDocumentType.swDmDocumentDrawing;
        }
        else
        {
            docType = SwDmDocumentType.swDmDocumentUnknown;
        }

        // Needs m_swDocMgr to be set, which both public update methods do before calling here.
        document = m_swDocMgr.GetDocument(documentName, docType, true, out openError);
        if (openError == SwDmDocumentOpenError.swDmDocumentOpenErrorNone)
        {
            b = true;
        }
        else
        {
            document = null;
            if (openError == SwDmDocumentOpenError.swDmDocumentOpenErrorFileNotFound)
            {
                returnedErrString = "Document not found";
            }
            else if (openError == SwDmDocumentOpenError.swDmDocumentOpenErrorNonSW)
            {
                returnedErrString = "Non-SolidWorks Document";
            }
            else
            {
                returnedErrString = "Document failed to open in SolidWorks";
            }
        }
        return b;
    }

    /// <summary>
    /// Drops the held objects and always returns true. Errors while closing are swallowed so it can
    /// run from finally blocks.
    /// </summary>
    public bool CleanUp()
    {
        try
        {
            //END OF PROCESS ---------------
            Config = null;
            DrawingSheet = null;
            if ((Part != null))
            {
                Part = null;
                m_swApp.CloseDoc(m_FileName);
            }
        }
        catch
        {
        }

        // Cleared outside the try, so the reference is dropped even when the close throws.
        m_swApp = null;
        return true;
    }

    /// <summary>
    /// Returns the session's own result, or false when the call throws.
    /// </summary>
    bool CloseAllDocuments(bool inIncludeUnsaved)
    {
        bool b = false;
        try
        {
            b = true;
            b = m_swApp.CloseAllDocuments(inIncludeUnsaved);
        }
        catch
        {
            b = false;
        }
        return b;
    }
    /// <summary>
    /// Asks the session who holds the file. When Trim2 leaves a non-empty name, it logs that name
    /// as &lt;ReservedBy&gt;name&lt;/ReservedBy&gt; to the warning log. It returns true whether or
    /// not a user was found, and false only when it throws; in that case the error goes to the
    /// debug log.
    /// </summary>
    bool CheckFileReservation(ref string docNameIn)
    {

        bool b = false;
        try
        {
            b = false;
            string fileowner = null;

            fileowner = m_swApp.GetCurrentFileUser(docNameIn);
            modMainClassMod module = new modMainClassMod();
            fileowner = module.Trim2(ref fileowner);
            if (!(string.IsNullOrEmpty(fileowner)))
            {
                string errLine = "<ReservedBy>" + fileowner + "</ReservedBy>";
                WarningOut(ref errLine);
            }
            b = true;
        }
        catch
        {
            {
                string errLine = "Error: " + Information.Err().Description + " in function CheckFileReservation.";
                DebugOut(ref errLine);
            }
        }
        return b;

    }

    /// <summary>
    /// Like WarningOut, relies on SetWarningFilePath having created the loggers.
    /// </summary>
    bool DebugOut(ref string message)
    {
        return debugLogger.Log(message);
    }

    bool WarningOut(ref string warningString)
    {
        // The prefix gives log lines such as "Warning: <ReservedBy>name</ReservedBy>".
        return warningLogger.Log("Warning: " + warningString);
    }
}
}
