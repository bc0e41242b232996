/*
 * Builds a new drawing for a part or assembly: it creates a document from drawTemplateFileName,
 * opens the model hidden, inserts it into the template's predefined views on every sheet and saves
 * the result as a .SLDDRW file. The setters store the task's paths and flags, and must run before
 * RunSolidWorksCreateDrawings, which reads taskFileName, drawTemplateFileName and either
 * taskFileDir or outputFolderPath. Toolbar visibility is saved before the work starts and restored
 * afterwards.
 */
using Microsoft.VisualBasic;
using System;
using SolidWorks.Interop.sldworks;
using System.Threading;
using SolidWorks.Interop.swconst;

namespace swBackOfficeTask
{
    class clsCreateDrawingsTask
    {
        /// <summary>
        /// Number of toolbar indices, 0 through 49, whose visibility is saved, hidden and restored.
        /// </summary>
        private const long MAX_TOOLBARS = 50;

        private IModelDoc2 Part; // Currently opened part
        private SldWorks swApp;
        private string oldCurrentWorkingDirectory;

        private clsLogger m_debugLogger;

        private clsLogger m_warningLogger;

        private string errorFilePath;
        private string finishedFilePath;

        //
        // Constants used by TextStream
        //

        const int ForReading = 1;
        const int ForWriting = 2;
        const int ForAppending = 8;
        const int TristateUseDefault = -2;
        const int TristateTrue = -1;
        const int TristateFalse = 0;
        //
        // Input folder and other paths
        //

        private string WorkingDir;
        private string DataDir;
        // Task Parameters
        private string taskFileType; // Unused
        private string taskFileName;
        private string taskFilePath; // Full path to file
        private string drawTemplateFileName;
        private string taskFileDir;
        private string taskFileNameOnly;
        private bool saveToOriginalFolderFlag;
        private string outputFolderPath;
        private string SaveAsFilePathName;


        /// <summary>
        /// These nested enums share names with the swconst ones; inside this class the nested names
        /// take precedence, so casts such as swDocumentTypes_e.swDocASSEMBLY use the values
        /// declared here.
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
        /// Debug logging starts off and warning logging starts on; warnings go to the path given
        /// through SetErrorFilePath.
        /// </summary>
        private void Class_Initialize_Renamed()
        {
            m_debugLogger = new clsLogger();
            m_warningLogger = new clsLogger();

            m_debugLogger.IsEnabled = false;
            m_warningLogger.IsEnabled = true;

            swApp = null;
        }

        public clsCreateDrawingsTask()
        {
            Class_Initialize_Renamed();
        }

        public void SetSolidWorks(ref SolidWorks.Interop.sldworks.ISldWorks objSolidWorks)
        {
            swApp = null;

            swApp = (SolidWorks.Interop.sldworks.SldWorks)objSolidWorks;

        }

        /// <summary>
        /// The warning logger exists from construction on, so this can be called at any time before
        /// the run.
        /// </summary>
        public void SetErrorFilePath(ref string setIn)
        {
            errorFilePath = setIn;
            m_warningLogger.FilePath = errorFilePath;
        }



        public void SetTaskFileName(ref string setIn)
        {
            taskFileName = setIn;

        }

        public void SetTaskFilePath(ref string setIn)
        {

            taskFilePath = setIn;

        }

        public void SetTaskFileType(ref string setIn)
        {

            taskFileType = setIn;

        }


        public void SetTaskFileDir(ref string setIn)
        {
            taskFileDir = setIn;

        }


        public void SetTaskFileNameOnly(ref string setIn)
        {
            taskFileNameOnly = setIn;

        }


        public void SetWorkingDir(ref string setIn)
        {

            WorkingDir = setIn;

        }


        public void SetDrawTemplateFileName(ref string setIn)
        {
            drawTemplateFileName = setIn;
        }

        public void SetSaveToOriginalFolderFlag(ref bool setIn)
        {
            saveToOriginalFolderFlag = setIn;

        }


        public void SetOutputFolderPath(ref string setIn)
        {
            outputFolderPath = setIn;

        }

        /// <summary>
        /// Returns true only when at least one sheet received the model and SaveAs2 succeeded.
        /// Toolbar visibility is saved before any toolbar is hidden, so it can be put back on
        /// success and on failure.
        /// </summary>
        public bool RunSolidWorksCreateDrawings(
            string docNameIn,
            ref string returnedErrString)
        {
            bool RunSolidWorksCreateDrawings = false;
            IModelDoc2 swDoc = default(IModelDoc2);
            bool[] toolbarsv = new bool[MAX_TOOLBARS];


            try
            {
                string docType = null;
                int warnings = 0;
                int openDocErr = 0;
                int paperSize = (int)swDwgPaperSizes_e.swDwgPaperBsize;
                string[] strArr;

                // The same object is later cast to DrawingDoc, so the template has to produce a
                // drawing.
                swDoc = (SolidWorks.Interop.sldworks.ModelDoc2)swApp.NewDocument(drawTemplateFileName, paperSize, 0.2794, 0.4318);
                swDoc.SetFeatureManagerWidth(30);
                // Each toolbar's state is read before it is hidden, so the restore loops put back
                // the original visibility.
                for (int n = 0; n < MAX_TOOLBARS; n++) // Turn off all toolbars
                {
                    toolbarsv[n] = swDoc.GetToolbarVisibility(n);
                    swDoc.SetToolbarVisibility(n, false);
                }

                // Function should exit gracefully if we are unable to create the view
                modBOUtilities utils = new modBOUtilities();
                docType = utils.GetFileType(docNameIn);

                // Stays 0 for any type other than part or assembly, and OpenDoc6 is then called
                // with that 0.
                int openDocType = 0;

                if ((docType == "SW_ASSEMBLY_TYPE") || (docType == "SW_ASSEMBLY_TYPE_OLD")) openDocType = (int)swDocumentTypes_e.swDocASSEMBLY;
                if ((docType == "SW_PART_TYPE") || (docType == "SW_PART_TYPE_OLD")) openDocType = (int)swDocumentTypes_e.swDocPART;

                // Documents of this type are hidden only while OpenDoc6 runs, and are made visible
                // again right after.
                swApp.DocumentVisible(false, openDocType);
                Part = swApp.OpenDoc6(docNameIn,
                    openDocType,
                    (int)swOpenDocOptions_e.swOpenDocOptions_Silent,
                    "",
                    ref openDocErr,
                    ref warnings);
                swApp.DocumentVisible(true, openDocType);

                // If OpenDoc6 returned null, this call throws and the catch reports the exception
                // message.
                Part.EditRebuild3();

                //
                // Fill documents with model views using model speced views on their model
                //

                bool documentChanged = false;
                DrawingDoc swDrawingDoc = (DrawingDoc)swDoc;

                // The starting sheet is remembered and activated again once the model has been
                // inserted.
                string actSheet = ((Sheet)swDrawingDoc.GetCurrentSheet()).GetName();
                int sheetCount = swDrawingDoc.GetSheetCount();

                strArr = (string[])swDrawingDoc.GetSheetNames();

                // documentChanged becomes true as soon as any sheet accepts the model; sheets
                // where the insertion returns false are still rebuilt.
                for (int i = 0; i <= sheetCount - 1; i++)
                {
                    swDrawingDoc.ActivateSheet(strArr[i]);
                    Thread.Sleep(10);
                    if (swDrawingDoc.InsertModelInPredefinedView(docNameIn))
                        documentChanged = true;
                    Thread.Sleep(10);
                    swDrawingDoc.EditRebuild();
                }

                if (documentChanged)
                {
                    swDrawingDoc.ActivateSheet(actSheet);
                    swDrawingDoc.EditRebuild();

                    //
                    // Save Drawing Doc
                    //
                    int xIndex = taskFileName.LastIndexOf(".") + 1;
                    // Example: "bracket.sldprt" gives LastIndexOf 7, xIndex 8 and the base name
                    // "bracket", saved as "bracket.SLDDRW"; a name with no dot gives xIndex 0 and
                    // keeps the whole name. The field itself is overwritten with the new name.
                    if (xIndex > 0)
                    {
                        taskFileName = taskFileName.Substring(0, xIndex - 1);
                    }
                    taskFileName = taskFileName + ".SLDDRW";

                    // The flag chooses between taskFileDir and outputFolderPath, each joined to
                    // the name with a backslash.
                    if (saveToOriginalFolderFlag)
                    {
                        SaveAsFilePathName = taskFileDir + "\\" + taskFileName;
                    }
                    else
                    {
                        SaveAsFilePathName = outputFolderPath + "\\" + taskFileName;
                    }

                    //save the file -> Silent, No Prop's
                    RunSolidWorksCreateDrawings = swDoc.SaveAs2(SaveAsFilePathName, (int)clsCreateDrawingsTask.swSaveAsVersion_e.swSaveAsCurrentVersion, false, true) == 0;
                    // A SaveAs2 result of 0 counts as success; any other value gives false with
                    // this message.
                    if (!RunSolidWorksCreateDrawings)
                    {
                        returnedErrString = "Document could not be saved.";
                    }
                }

                for (int i = 0; i < MAX_TOOLBARS; i++)
                {
                    swDoc.SetToolbarVisibility(i, toolbarsv[i]);
                }
            }
            catch (Exception ex)
            {
                // Clean up and try to exit cleanly
                if (swDoc != null)
                {
                    // swDoc is null when NewDocument failed, and in that case no toolbar was
                    // changed.
                    for (int v = 0; v < MAX_TOOLBARS; v++)
                    {
                        swDoc.SetToolbarVisibility(v, toolbarsv[v]);
                    }
                }
                RunSolidWorksCreateDrawings = false;
                returnedErrString = ex.Message + " in RunSolidWorksCreateDrawings.";
            }
            return RunSolidWorksCreateDrawings;
        }
    }
}
