/*
 * Exports one SolidWorks drawing or assembly to DXF, DWG, PDF or STEP and passes the result to the
 * platform upload helpers. A caller builds the object, hands over the running SolidWorks instance
 * with SetSolidWorks, fills the task and format options through the Set methods, and then calls
 * RunGenerateDerivedOutPutTask. That method opens the document into the shared Part field, writes
 * the stored options into SolidWorks user preferences, and saves through Save_File (directly or
 * through Export_File_1). It then uploads the output with retries and deletes both the output and
 * the source file. Save_File reads exportFolderPath and exportFileType, so it works only after
 * RunGenerateDerivedOutPutTask has set them.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System.Windows;

namespace swBackOfficeTask
{
    /// <summary>
    /// Holds all option values as instance fields between the Set calls and the run, so one
    /// instance is set up for one task and then run.
    /// </summary>
    class clsGenerateDerivedOutputTask
    {
        /// <summary>
        /// These nested enums hold the few constant values this class casts to int; inside the
        /// class their names take precedence over the same-named swconst types, while
        /// swWindowState_e and swExportDataFileType_e still come from swconst.
        /// </summary>
        public enum swSaveAsVersion_e : int
        {
            swSaveAsCurrentVersion = 0
        }
        public enum swSaveAsOptions_e : int
        {
            swSaveAsOptions_Silent = (int)1,
            swSaveAsOptions_UpdateInactiveViews = (int)16
        }
        public enum swOpenDocOptions_e : int
        {
            swOpenDocOptions_Silent = 1
        }
        public enum swDocumentTypes_e : int
        {
            swDocPART = 1,
            swDocASSEMBLY = 2,
            swDocDRAWING = 3
        }



        /// <summary>
        /// The SolidWorks application; it stays null until SetSolidWorks is called, and
        /// RunGenerateDerivedOutPutTask then fails at its first call on it.
        /// </summary>
        SldWorks swApp;
        /// <summary>
        /// The one document being exported, shared by RunGenerateDerivedOutPutTask, the Export_File
        /// methods and Save_File; it is set when the document opens and cleared to null at the end
        /// of every run.
        /// </summary>
        IModelDoc2 Part;
        string oldCurrentWorkingDirectory;
        /// <summary>
        /// Folder the files are written to, chosen in RunGenerateDerivedOutPutTask from
        /// exportToOriginalFolderFlag before any save; Save_File builds each output path from it.
        /// </summary>
        string exportFolderPath;
        /// <summary>
        /// The debug logger is created disabled and the warning logger enabled; SetErrorFilePath
        /// points the warning logger at the error file, so Save_File's path entries end up there.
        /// </summary>
        clsLogger m_debugLogger;
        clsLogger m_warningLogger;

        // task parameters
        string errorFilePath;
        string finishedFilePath;
        string taskFileName;
        string taskFilePath;
        string taskFileType;
        string taskFileDir;
        string taskFileNameOnly;

        string exportFileType;
        string exportWorkingDir;
        bool exportToOriginalFolderFlag;
        string outputFolderPath;

        bool pdfInColor;
        bool pdfEmbedFonts;
        bool pdfHighQuality;
        bool pdfHighQualityShadedEdges;
        bool pdfPrintHeaderFooter;
        bool pdfUsePrinterLineWeights;
        bool pdfIncludeLayersNotPrint;
        bool pdfIncludeDrawingsPaperColor;
        int pdfGeometryDPI;
        int pdfOleDPI;
        /// <summary>
        /// Lookup tables from a stored index to a DPI value: pdfGeometryDPI and pdfOleDPI are
        /// indexes 0 to 3 into them, not DPI numbers, so index 2 gives "300" and then 300.
        /// </summary>
        string[] pdfDPIOptionsArray = new string[] {"96","200","300","600"};
        string[] pdfOLEDPIOptionsArray = new string[] { "96", "200", "300", "600" };

        bool dxfMappingFlag;
        string dxfMappingFileName;
        bool dxfDontShowMappingFlag;
        bool dxfOutputNoScaleFlag;
        int dxfSaveFormat;
        int dxfFontTrueType;
        bool dxfLineStyleAutocadStdFlag;
        double dxfOutputScaleFactor;
        int dxfSheetRangeType;
        string dxfSheetRange;
        bool dxfAllSheetPaperSpace;

        int stepGeometryPreference;
        int stepType;
        bool stepConfigData;
        bool stepFaceEdgeProps;
        bool stepSplitPeriodicFaces;
        bool stepExp3DCurveFeatures;






        /// <summary>
        /// Besides storing the path, this redirects the warning logger, so it must run after
        /// construction and before any export for Save_File's log lines to reach this file.
        /// </summary>
        public void SetErrorFilePath(ref string setIn)
        {
            this.errorFilePath = setIn;
            this.m_warningLogger.FilePath = this.errorFilePath;
        }

        public void SetTaskFileName(ref string setIn)
        {
            this.taskFileName = setIn;
        }

        public void SetTaskFilePath(ref string setIn)
        {
            this.taskFilePath = setIn;
        }

        public void SetTaskFileType(ref string setIn)
        {
            this.taskFileType = setIn;
        }

        public void SetTaskFileDir(ref string setIn)
        {
            this.taskFileDir = setIn;
        }

        public void SetTaskFileNameOnly(ref string setIn)
        {
            this.taskFileNameOnly = setIn;
        }

        public void SetExportFileType(ref string setIn)
        {
            this.exportFileType = setIn;
        }

        public void SetExportWorkingDir(ref string setIn)
        {
            this.exportWorkingDir = setIn;
        }

        public void SetExportToOriginalFolderFlag(ref bool setIn)
        {
            this.exportToOriginalFolderFlag = setIn;
        }

        public void SetOutputFolderPath(ref string setIn)
        {
            this.outputFolderPath = setIn;
        }

        public void SetDxfMappingFlag(ref bool setIn)
        {
            this.dxfMappingFlag = setIn;
        }

        public void SetDxfMappingFileName(ref string setIn)
        {
            this.dxfMappingFileName = setIn;
        }

        public void SetDxfDontShowMappingFlag(ref bool setIn)
        {
            this.dxfDontShowMappingFlag = setIn;
        }

        public void SetDxfOutputNoScaleFlag(ref bool setIn)
        {
            this.dxfOutputNoScaleFlag = setIn;
        }

        public void SetDxfSaveFormat(ref int setIn)
        {
            this.dxfSaveFormat = setIn;
        }

        public void SetDxfFontTrueType(ref int setIn)
        {
            this.dxfFontTrueType = setIn;
        }

        public void SetDxfLineStyleAutocadStdFlag(ref bool setIn)
        {
            this.dxfLineStyleAutocadStdFlag = setIn;
        }

        public void SetDxfOutputScaleFactor(ref double setIn)
        {
            this.dxfOutputScaleFactor = setIn;
        }

        public void SetDxfSheetRangeType(ref int setIn)
        {
            this.dxfSheetRangeType = setIn;
        }

        public void SetDxfSheetRange(ref string setIn)
        {
            this.dxfSheetRange = setIn;
        }

        public void SetDxfAllSheetPaperSpace(ref bool setIn)
        {
            this.dxfAllSheetPaperSpace = setIn;
        }

        public void SetPdfInColor(ref bool setIn)
        {
            this.pdfInColor = setIn;
        }

        public void SetPdfEmbedFonts(ref bool setIn)
        {
            this.pdfEmbedFonts = setIn;
        }

        public void SetPdfHighQuality(ref bool setIn)
        {
            this.pdfHighQuality = setIn;
        }

        public void SetPdfPrintHeaderFooter(ref bool setIn)
        {
            this.pdfPrintHeaderFooter = setIn;
        }

        public void SetPdfUsePrinterLineWeights(ref bool setIn)
        {
            this.pdfUsePrinterLineWeights = setIn;
        }

        public void SetpdfHighQualityShadedEdges(ref bool setIn)
        {
            this.pdfHighQualityShadedEdges = setIn;
        }

        public void SetpdfIncludeLayersNotPrint(ref bool setIn)
        {
            this.pdfIncludeLayersNotPrint = setIn;
        }

        public void SetpdfIncludeDrawingsPaperColor(ref bool setIn)
        {
            this.pdfIncludeDrawingsPaperColor = setIn;
        }

        public void SetpdfGeometryDPI(ref int setIn)
        {
            this.pdfGeometryDPI = setIn;
        }

        public void SetpdfOleDPI(ref int setIn)
        {
            this.pdfOleDPI = setIn;
        }

        public void SetStepGeometryPreference(ref int setIn)
        {
            this.stepGeometryPreference = setIn;
        }

        public void SetStepType(ref int setIn)
        {
            this.stepType = setIn;
        }

        public void SetStepConfigData(ref bool setIn)
        {
            this.stepConfigData = setIn;
        }

        public void SetStepFaceEdgeProps(ref bool setIn)
        {
            this.stepFaceEdgeProps = setIn;
        }

        public void SetStepSplitPeriodicFaces(ref bool setIn)
        {
            this.stepSplitPeriodicFaces = setIn;
        }

        public void SetStepExp3DCurveFeatures(ref bool setIn)
        {
            this.stepExp3DCurveFeatures = setIn;
        }
        /// <summary>
        /// Returns true once the document opened and the export step was reached, even if the
        /// export or upload then fails; failures are reported as text in returnedErrString. On
        /// success that string carries the upload helper's return value. Any exception is caught
        /// and turned into false with its message.
        /// </summary>
        public bool RunGenerateDerivedOutPutTask(string docNameIn, ref string returnedErrString)
        {
            
            string PLMID = "";

            bool functionReturnValue = false;
            try
            {

                string fileType = null;
                int openDocError = 0;
                bool openFlag = false;
                modBOUtilities mod = new modBOUtilities();

                // Closing every open document first ensures that Part refers only to this task's
                // document.
                swApp.CloseAllDocuments(true);
                returnedErrString = "";

                // Only drawing and assembly types are opened; any other type leaves openFlag false
                // and the method returns false.
                fileType = mod.GetFileType(docNameIn);
                if (fileType == "SW_DRAWING_TYPE" || fileType == "SW_DRAWING_TYPE_OLD" || fileType == "SW_ASSEMBLY_TYPE" || fileType == "SW_ASSEMBLY_TYPE_OLD")
                {
                    var Part_Name = System.IO.Path.GetFileNameWithoutExtension(docNameIn);
                    // The PLMID is the last 32 characters of the file name without extension: a
                    // 40-character name gives characters 9 to 40. Names of 32 characters or fewer
                    // leave PLMID as the empty string set above.
                    if (Part_Name.Length > 32)
                    {
                        PLMID = Part_Name.Substring(Part_Name.Length - 32);
                    }
                    

                    // The open spec is requested with an empty file name, and the only value this
                    // code sets on it is the PLMID, so the document OpenDoc7 opens is selected
                    // through that specification object.
                    var docSpec = (DocumentSpecification)swApp.GetOpenDocSpec("");
                    var plmspec = (PLMObjectSpecification)docSpec.PLMObjectSpecification;

                    if(plmspec != null)
                    { 
                         plmspec.PLMID = PLMID; 
                    }

                   
                    // openFlag is set without checking the result; the null test on Part further
                    // down is what detects a failed open.
                    Part = swApp.OpenDoc7(docSpec);

                    openFlag = true;
                }
                if ((openDocError & 512) != 0)
                {
                    returnedErrString = "File '" + docNameIn + "' has view-only restriction.";
                    openFlag = false;
                }

                if (openFlag && Part != null)
                {
                    var SwModelExt = Part.Extension;

                    if (Part != null)
                    {
                        // From here the method reports success to the caller even when the save or
                        // upload below fails; those outcomes are passed back only through
                        // returnedErrString.
                        functionReturnValue = true;
                        //Set Export options
                        if (this.exportFileType == "dxf" || this.exportFileType == "dwg")
                        {
                            // The preference IDs and values here are raw SolidWorks integers; each
                            // branch writes only the preferences for the chosen format, and
                            // nothing restores the earlier values after the export.
                            this.swApp.SetUserPreferenceIntegerValue(0, this.dxfSaveFormat);
                            this.swApp.SetUserPreferenceIntegerValue(1, this.dxfFontTrueType);
                            // The line-style flag is written in reverse: true stores 0 and false
                            // stores 1.
                            if (this.dxfLineStyleAutocadStdFlag)
                            {
                                this.swApp.SetUserPreferenceIntegerValue(135, 0);
                            }
                            else
                            {
                                this.swApp.SetUserPreferenceIntegerValue(135, 1);
                            }
                            this.swApp.SetUserPreferenceToggle(8, this.dxfMappingFlag);
                            this.swApp.SetUserPreferenceToggle(21, true);

                            this.swApp.SetUserPreferenceIntegerValue(2, 0);

                            this.swApp.SetUserPreferenceStringListValue(0, this.dxfMappingFileName);

                            // The scale factor is written only when scaling is on (no-scale flag
                            // false), in which case preference 136 gets 1 and preference 79 gets
                            // dxfOutputScaleFactor.
                            if (this.dxfOutputNoScaleFlag)
                            {
                                this.swApp.SetUserPreferenceIntegerValue(136, 0);
                            }
                            else
                            {
                                this.swApp.SetUserPreferenceIntegerValue(136, 1);
                                this.swApp.SetUserPreferenceDoubleValue(79, this.dxfOutputScaleFactor);
                            }
                            // The sheet range type is fixed at 2 on every run, replacing what
                            // SetDxfSheetRangeType stored, and that value is what is sent with
                            // preference 253.
                            this.dxfSheetRangeType = 2;
                            this.swApp.SetUserPreferenceIntegerValue(253, this.dxfSheetRangeType);
                            this.swApp.SetUserPreferenceToggle(484, this.dxfAllSheetPaperSpace);
                        }
                        else if (this.exportFileType == "pdf")
                        {
                            this.swApp.SetUserPreferenceToggle(323, this.pdfInColor);
                            this.swApp.SetUserPreferenceToggle(324, this.pdfEmbedFonts);
                            this.swApp.SetUserPreferenceToggle(325, this.pdfHighQuality);
                            // The DPI values are sent only in high-quality mode. An index outside
                            // 0 to 3 throws IndexOutOfRangeException, which the outer catch turns
                            // into a false return.
                            if (this.pdfHighQuality)
                            {
                                this.swApp.SetUserPreferenceIntegerValue(534, Convert.ToInt32(pdfDPIOptionsArray[this.pdfGeometryDPI]));
                                this.swApp.SetUserPreferenceIntegerValue(535, Convert.ToInt32(pdfOLEDPIOptionsArray[this.pdfOleDPI]));
                            }
                            this.swApp.SetUserPreferenceToggle(326, this.pdfPrintHeaderFooter);
                            this.swApp.SetUserPreferenceToggle(327, this.pdfUsePrinterLineWeights);

                            this.swApp.SetUserPreferenceToggle(581, this.pdfIncludeLayersNotPrint);

                            this.swApp.SetUserPreferenceToggle(773, this.pdfIncludeDrawingsPaperColor);
                        }
                        else if (this.exportFileType == "step")
                        {
                            // Geometry preference 0 writes 0 and 1 ends at 2 (it writes 1 and then
                            // overwrites it). Any other value, for example 2 or -1, leaves 1.
                            if (this.stepGeometryPreference == 0)
                            {
                                this.swApp.SetUserPreferenceIntegerValue(142, 0);
                            }
                            else
                            {
                                this.swApp.SetUserPreferenceIntegerValue(142, 1);
                                if (this.stepGeometryPreference == 1)
                                {
                                    this.swApp.SetUserPreferenceIntegerValue(142, 2);
                                }
                            }

                            this.swApp.SetUserPreferenceIntegerValue(75, this.stepType);
                            this.swApp.SetUserPreferenceToggle(403, this.stepConfigData);
                            this.swApp.SetUserPreferenceToggle(397, this.stepFaceEdgeProps);
                            this.swApp.SetUserPreferenceToggle(396, this.stepSplitPeriodicFaces);
                            this.swApp.SetUserPreferenceToggle(497, this.stepExp3DCurveFeatures);
                        }

                        // When exporting to the original folder, taskFileDir must have been set
                        // through SetTaskFileDir, because docNameIn's folder is not used here.
                        this.exportFolderPath = this.exportToOriginalFolderFlag ? this.taskFileDir : this.outputFolderPath;

                        // The base name is always recomputed from docNameIn, replacing any value
                        // given through SetTaskFileNameOnly; for "C:\\work\\Frame.SLDDRW" it
                        // becomes "Frame".
                        this.taskFileNameOnly = System.IO.Path.GetFileNameWithoutExtension(docNameIn);

                        // DXF and DWG are written only from drawings. An assembly is reported as
                        // not exported, and nothing is uploaded.
                        if (exportFileType == "dxf" || exportFileType == "dwg")
                        {
                            // The cast selects IModelDoc2.GetType, which returns the SolidWorks
                            // document type as an int, rather than object.GetType; only type 3
                            // (drawing) is exported.
                            if (((IModelDoc2)Part).GetType() == (int)swDocumentTypes_e.swDocDRAWING)
                            {
                                // Export_File_1 saves only the active sheet, under the base name
                                // with the export extension.
                                openFlag = Export_File_1(this.taskFileNameOnly, this.exportFileType);
                            }
                            else
                            {
                                openFlag = false;
                            }
                        }
                       
                        else
                        {
                            // PDF and STEP go straight to Save_File for any document type; an
                            // export type outside the four handled by Save_File gives false here.
                            openFlag = Save_File(this.taskFileNameOnly + "." + this.exportFileType);
                        }

                        if (!openFlag)
                        {
                            returnedErrString = "Document could not be exported/saved.";
                        }
                        else
                        {
                            string derivedOutputName = string.Format("{0}.{1}", this.taskFileNameOnly, this.exportFileType);
                            // The upload path is the file Save_File wrote in exportFolderPath.
                            string derivedOutputFullPath = this.exportFolderPath + "\\" + derivedOutputName;
                            string derivedOutputUploadError = "";

                            // The two upload branches are chosen by format and deployment: DXF,
                            // DWG and PDF use the ticket upload on premise and the platform upload
                            // otherwise, while STEP always uses the platform upload.
                            if ((string.Equals(this.exportFileType, "dxf") || string.Equals(this.exportFileType, "dwg") || string.Equals(this.exportFileType, "pdf")) && swPlatformUtils.isOnPremise())
                            {
                                // The loop runs i = 0 to 3, so the upload is tried up to four
                                // times and stops at the first return value other than "Failed".
                                for (var i = 0; i <= 3; i++)
                                {
                                    derivedOutputUploadError = swPlatformUtils.GetTicketforFCSupload(PLMID, derivedOutputFullPath);
                                    if(derivedOutputUploadError != "Failed")
                                    {
                                        break;
                                    }
                                }
                            }
                            else if (string.Equals(this.exportFileType, "step") || ((string.Equals(this.exportFileType, "dxf") || string.Equals(this.exportFileType, "dwg") || string.Equals(this.exportFileType, "pdf")) && !swPlatformUtils.isOnPremise()))
                            {
                                // Same four-attempt retry, with stepType passed to the platform
                                // upload by read-only reference.
                                for (var i = 0; i <= 3; i++)
                                {
                                    derivedOutputUploadError = swPlatformUtils.uploadDerivedOutputFiletoPlatform(PLMID, derivedOutputFullPath, in stepType);
                                    if (derivedOutputUploadError != "Failed")
                                    {
                                        break;
                                    }
                                }
                            }
                            // The upload's return value, including "Failed" after four failed
                            // attempts, becomes the message given back to the caller.
                            returnedErrString = derivedOutputUploadError;
                            swApp.CloseAllDocuments(true);
                            // Both the exported file and the source file docNameIn are deleted
                            // once the upload attempts finish, whatever their outcome; documents
                            // are closed first.
                            System.IO.File.Delete(derivedOutputFullPath);
                            System.IO.File.Delete(docNameIn);
                        } // if

                        // Runs on both the saved and the unsaved path, so the document is closed
                        // even when the export failed.
                        swApp.CloseAllDocuments(true);
                        Part = null;
                    } // End if active
                } // End If (Part = openDoc)
                else
                {
                    functionReturnValue = false;
                    Part = null;
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown in the steps above, including those from SolidWorks calls,
                // preference lookups or file deletion, ends up here.
                functionReturnValue = false;
                returnedErrString = ex.Message + " in function RunGenerateDerivedOutPutTask.";
            }

            // On failure the document is closed by name as a second cleanup, because an exception
            // may have skipped the CloseAllDocuments calls above.
            if (!functionReturnValue)
            {
                if (swApp != null)
                {
                    swApp.CloseDoc(docNameIn);
                }
                
                // A message is filled in from the Visual Basic error object only when no earlier
                // step set one, for example for an unsupported file type or a failed open.
                if (returnedErrString == "")
                {
                    returnedErrString = Microsoft.VisualBasic.Information.Err().Description + " in function RunSolidworksExport.";
                }
            }

            Part = null;

            return functionReturnValue;

        } // End function RunGenerateDerivedOutPutTask()

        /// <summary>
        /// Saves every sheet of the drawing in Part in order, activating and rebuilding each first.
        /// It returns false at the first sheet that fails to save (later sheets are not written) or
        /// on any exception, and true only after all sheets are saved.
        /// </summary>
        public bool Export_File_0(string taskFileNameOnly, string exportFileType)
        {
            bool Result = false;

            IDrawingDoc drw = (IDrawingDoc)Part;

            try
            {
                long numberOfSheets;
                string[] sheetsName;
                string exportFileName;

                Result = false;
                numberOfSheets = drw.GetSheetCount();
                sheetsName = drw.GetSheetNames();

                for (var sheetIndex = 0; sheetIndex < numberOfSheets; sheetIndex++)
                {
                    drw.ActivateSheet((string)sheetsName[sheetIndex]);
                    Part.ForceRebuild3(false);
                    // With several sheets each file is named base_number_sheetname.ext, numbered
                    // from 1: the second sheet "Detail" of "Frame" exported as dxf gives
                    // "Frame_2_Detail.dxf". A single sheet keeps the plain "Frame.dxf".
                    if (numberOfSheets > 1)
                    {
                        exportFileName = string.Format("{0}_{1}_{2}.{3}", taskFileNameOnly, Convert.ToString(sheetIndex + 1), sheetsName[sheetIndex], exportFileType);
                    }
                    else
                    {
                        exportFileName = string.Format("{0}.{1}", taskFileNameOnly, exportFileType);
                    }

                    if (!Save_File(exportFileName))
                    {
                        return Result;
                    }
                }
                Result = true;
            }
            catch
            {

            }
            return Result;
        }
        /// <summary>
        /// Exports only the sheet that is active when called: it reads the current sheet's name
        /// and, when that name appears in the sheet list, saves once under the base name and
        /// returns Save_File's result. If the name is not found or an exception occurs, it returns
        /// false.
        /// </summary>
        public bool Export_File_1(string taskFileNameOnly, string exportFileType)
        {
            bool Result = false;

            object vSheet = null;
            IDrawingDoc drw = (IDrawingDoc)Part;
            try {
                int i;
                long numberOfSheets;
                string[] sheetsName;
                string exportFileName;

                Result = false;
                numberOfSheets = drw.GetSheetCount();
                sheetsName = drw.GetSheetNames();
                vSheet = drw.GetCurrentSheet();

                // The sheet object is called through dynamic, so GetName is resolved at run time,
                // and a failure there lands in the empty catch.
                string currentSheetName = ((dynamic)vSheet).GetName();
                vSheet = null;

                for (i = 0; i < numberOfSheets; i++)
                {
                    if (sheetsName[i] == currentSheetName)
                    {
                        exportFileName = string.Format("{0}.{1}", taskFileNameOnly, exportFileType);
                        return Save_File(exportFileName);
                    }
                }
            }
            catch
            {

            }
            vSheet = null;
            return Result;
        }
        /// <summary>
        /// Saves the sheets named by a 1-based range string such as "1-5,7,10", one file per sheet,
        /// with the same naming as Export_File_0. It returns false only for the "INVALID_TOKEN"
        /// string and otherwise true, whether or not each save succeeded. A non-numeric part makes
        /// Convert.ToInt32 throw, and that exception is not caught here.
        /// </summary>
        public bool Export_File_2(string sheetRange, string taskFileNameOnly, string exportFileType)
        {
            IDrawingDoc drw = (IDrawingDoc)Part;
            bool Result = false;
            int sheetIndex;
            long numberOfSheets;
            string[] sheetsName;
            string exportFileName;
            string rangeString;
            int token;
            string rangeToken;
            int rangeDelimiter;
            int rangeLower;
            int rangeUpper;

            Result = false;

            rangeString = sheetRange; //e.g. "1-5,7,10"


            if (rangeString == "INVALID_TOKEN")
            {
                return Result;
            }

            numberOfSheets = drw.GetSheetCount();
            sheetsName = drw.GetSheetNames();

            // IndexOf returns -1 when there is no comma, so adding 1 makes 0 the stop value for
            // the loop. For "1-5,7,10" the first pass takes "1-5", keeps "7,10", and then splits
            // at the dash into lower 1 and upper 5.
            token = rangeString.IndexOf(",") + 1;
            while (token > 0)
            {
                rangeToken = rangeString.Substring(0, token - 1);
                rangeString = rangeString.Substring(token);
                rangeDelimiter = rangeToken.IndexOf("-") + 1;
                if (rangeDelimiter > 0)
                {
                    rangeLower = System.Convert.ToInt32(rangeToken.Substring(0, rangeDelimiter - 1));
                    rangeUpper = System.Convert.ToInt32(rangeToken.Substring(rangeDelimiter));
                }
                else
                {
                    rangeLower = System.Convert.ToInt32(rangeToken);
                    rangeUpper = System.Convert.ToInt32(rangeToken);
                }

                // A range is used only when 1 ≤ lower ≤ upper ≤ the sheet count; others, such as
                // "5-3" or "9" on a 4-sheet drawing, are skipped without notice.
                if (rangeUpper >= rangeLower && rangeUpper <= numberOfSheets && rangeLower >= 1)
                {
                    for (sheetIndex = rangeLower - 1; sheetIndex < rangeUpper; sheetIndex++)
                    {
                        drw.ActivateSheet((string)sheetsName[sheetIndex]);
                        Part.ForceRebuild3(false);

                        if (numberOfSheets > 1)
                        {
                            exportFileName = string.Format("{0}_{1}_{2}.{3}", taskFileNameOnly, Convert.ToString(sheetIndex + 1), sheetsName[sheetIndex], exportFileType);
                        }
                        else
                        {
                            exportFileName = string.Format("{0}.{1}", taskFileNameOnly, exportFileType);
                        }
                        // The result of each save is not checked, so a failed sheet does not stop
                        // the others or change the return value.
                        Save_File(exportFileName);
                    }
                }

                token = rangeString.IndexOf(",") + 1;
            } // End While

            // include last token in range string

            if (!string.IsNullOrEmpty(rangeString))
            {
                // The text after the last comma, or the whole string when it has no comma, is
                // handled here with the same rules; for "1-5,7,10" that is "10".
                rangeDelimiter = rangeString.IndexOf("-") + 1;
                if (rangeDelimiter > 0)
                {
                    rangeLower = System.Convert.ToInt32(rangeString.Substring(0, rangeDelimiter - 1));
                    rangeUpper = System.Convert.ToInt32(rangeString.Substring(rangeDelimiter));
                }
                else
                {
                    rangeLower = System.Convert.ToInt32(rangeString);
                    rangeUpper = System.Convert.ToInt32(rangeString);
                }

                if (rangeUpper >= rangeLower && rangeUpper <= numberOfSheets && rangeLower >= 1)
                {
                    for (sheetIndex = rangeLower - 1; sheetIndex < rangeUpper; sheetIndex++)
                    {
                        drw.ActivateSheet((string)sheetsName[sheetIndex]);
                        Part.ForceRebuild3(false);

                        if (numberOfSheets > 1)
                        {
                            exportFileName = string.Format("{0}_{1}_{2}.{3}", taskFileNameOnly, Convert.ToString(sheetIndex + 1), sheetsName[sheetIndex], exportFileType);
                        }
                        else
                        {
                            exportFileName = string.Format("{0}.{1}", taskFileNameOnly, exportFileType);
                        }

                        Save_File(exportFileName);
                    }
                }

            }

            Result = true;
            return Result;
        }

        /// <summary>
        /// Saves the open document to exportFolderPath under the given name and logs the full path
        /// to the warning log. It returns true only when the SaveAs call reported success.
        /// </summary>
        public bool Save_File(string exportFileName)
        {
            // The working directory is changed to the export folder and stays changed after the
            // save. Any exception is swallowed and gives false.
            bool Result = false;
            try
            {
                int Error = 0;
                int Warning = 0;

                string exportFilePath = null;
                Result = false;
                swApp.SetCurrentWorkingDirectory(this.exportFolderPath);
                // Set new File Path

                exportFilePath = this.exportFolderPath + "\\" + exportFileName;
                //Stop the document from displaying in modified state when converting between 3D and 2D
                Part.GraphicsRedraw2();

                // The format comes from the exportFileType field, not from the file name passed
                // in. For DXF and DWG a SaveAs3 return of 0 counts as success.
                if (this.exportFileType == "dxf" || this.exportFileType == "dwg")
                {

                    Result = Part.SaveAs3(exportFilePath, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, 0) == 0;
                }
                else if (this.exportFileType == "pdf")
                {
                    // The window is minimized while the PDF is written and then maximized,
                    // whatever its earlier state. Zoom to fit runs before the save so that the
                    // view covers the whole drawing.
                    swApp.FrameState = (int)swWindowState_e.swWindowMinimized;
                    Part.ViewZoomtofit();   // Fix for pdf/dxf views displaying only portion of drawing 
                    // The PDF export data object is fetched from the application and marked for 2D
                    // output before it goes to SaveAs.
                    var pdfExportData = (ExportPdfData)swApp.GetExportFileData((int)swExportDataFileType_e.swExportPdfData);
                    pdfExportData.ExportAs3D = false;
                    Result = ((ModelDocExtension)Part.Extension).SaveAs(exportFilePath, (int)swSaveAsVersion_e.swSaveAsCurrentVersion,
                                        (int)swSaveAsOptions_e.swSaveAsOptions_Silent, pdfExportData, ref Error, ref Warning);
                    swApp.FrameState = (int)swWindowState_e.swWindowMaximized;
                }
                else if (this.exportFileType == "step")
                {
                    // The options add up to 1 + 16 = 17, a silent save that also updates inactive
                    // views.
                    Result = Part.SaveAs4(exportFilePath, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, ((int)swSaveAsOptions_e.swSaveAsOptions_Silent) + ((int)swSaveAsOptions_e.swSaveAsOptions_UpdateInactiveViews), ref Error, ref Warning);
                }

                // Only successful saves are logged, wrapped in ExportFilePath tags, through the
                // warning logger.
                if (Result)
                {
                    string exportFile = "<ExportFilePath>" + exportFilePath + "</ExportFilePath>";
                    // Log new filename to file					
                    WarningOut(ref exportFile);
                }
            }

            catch
            {

            }
            return Result;
        } // End function Save_File
        /// <summary>
        /// Prefixes the text with "Export Warning: " and returns what the warning logger's Log call
        /// returns.
        /// </summary>
        public bool WarningOut(ref string warningString)
        {
            bool function_retval = m_warningLogger.Log("Export Warning: " + warningString);
            return function_retval;
        }



        /// <summary>
        /// Passes the message to the debug logger, which the constructor creates disabled.
        /// </summary>
        public bool DebugOut(ref string message)
        {
            bool function_retval = m_debugLogger.Log(message);
            return function_retval;
        }
        /// <summary>
        /// Creates both loggers, enables only the warning logger, and leaves swApp null until
        /// SetSolidWorks is called.
        /// </summary>
        private void Class_Initialize_Renamed()
        {
            m_debugLogger = new clsLogger();
            m_warningLogger = new clsLogger();

            m_debugLogger.IsEnabled = false;
            m_warningLogger.IsEnabled = true;

            this.swApp = null;
        }

        /// <summary>
        /// The constructor runs the setup above, so m_warningLogger already exists when
        /// SetErrorFilePath is called.
        /// </summary>
        public clsGenerateDerivedOutputTask()
        {
            Class_Initialize_Renamed();
        }

        /// <summary>
        /// The given interface is cast to the SldWorks class, so an object that is not an SldWorks
        /// makes the cast throw.
        /// </summary>
        public void SetSolidWorks(ref ISldWorks objSolidWorks)
        {
            this.swApp = null;
            this.swApp = (SldWorks)objSolidWorks;
        }

        /// <summary>
        /// Clears the logger and application references when the finalizer runs.
        /// </summary>
        private void Class_Terminate_Renamed()
        {
            m_debugLogger = null;
            m_warningLogger = null;
            this.swApp = null;
        }

        /// <summary>
        /// The finalizer only drops references; it does not close documents or the application.
        /// </summary>
        ~clsGenerateDerivedOutputTask()
        {
            Class_Terminate_Renamed();
        }
    }
}
