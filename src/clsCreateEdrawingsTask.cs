/*
 * Opens one SolidWorks part, assembly or drawing and saves it as the matching eDrawings file
 * (EPRT, EASM or EDRW). Callers first hand over the application object, the task paths and the
 * eDrawings option flags through the Set methods, which only store values in fields.
 * RunSolidWorksCreateEdrawings then reads those fields to write the export preferences, build the
 * output path, save and close the document. Errors come back through the ref error string and a
 * false return, not as exceptions.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic.FileIO;
using Microsoft.VisualBasic.MyServices;
using System;
using static Microsoft.VisualBasic.Information;
using SolidWorks.Interop.sldworks;
using swBackOfficeTask;
namespace swBackOfficeTask
{
	internal class clsCreateEdrawingsTask
	{

		#region " Enums Section "

		/// <summary>
		/// These enums hold local copies of SolidWorks API constants, and every member is passed to
		/// the application in RunSolidWorksCreateEdrawings.
		/// </summary>
		public enum swDocumentTypes_e
		{
			swDocPART = 1,
			swDocASSEMBLY = 2,
			swDocDRAWING = 3
		}


		public enum swEdrawingSaveAsOption_e
		{
			swEdrawingSaveAll = 2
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


		public enum swUserPreferenceIntegerValue_e
		{
			swEdrawingsSaveAsSelectionOption = 237
		}


		#endregion

		SldWorks swApp;
		clsLogger m_debugLogger;
		clsLogger m_warningLogger;

		const int ForReading = 1, ForWriting = 2, ForAppending = 8;
		const int TristateUseDefault = -2, TristateTrue = -1, TristateFalse = 0;

		#region " Class Members "

		bool bRet;
		int longstatus;
		int dummyRet;
		int errors;
		int warnings;

		string errorFilePath;
		string finishedFilePath;
		string taskFileType;
		string taskFileName;
		string taskFilePathName;
		string WorkingDir;
		string DataDir;
		string taskFileDir;
		bool exportToOriginalFolderFlag;
		string outputFolderPath;

		string ExportFileName;
		string ExportEDrawingsFileType;

		bool bEDrawingsOkayToMeasure;
		bool bDrawingsExportSTLOkay;
		bool bEDrawingsSaveShadedData;
		bool bEDrawingsSaveBOM;
		bool bEDrawingsSaveAnimationOkay;
		bool bEDrawingsSaveAnimationToAllConfigs;
		bool bEDrawingsSaveAnimationRecalculate;
		bool bEDrawingsIncludeLayersNotToPrint;

		#endregion

		/// <summary>
		/// Debug logging starts off and warning logging on; the warning logger gets its file only
		/// when SetErrorFilePath is called.
		/// </summary>
		void Class_Initialize_Renamed()
		{
			m_debugLogger = new clsLogger();
			m_warningLogger = new clsLogger();
			m_debugLogger.IsEnabled = false;
			m_warningLogger.IsEnabled = true;
			swApp = null;
		}

		public clsCreateEdrawingsTask() : base()
		{
			Class_Initialize_Renamed();
		}

		/// <summary>
		/// The cast to the concrete SldWorks type throws InvalidCastException if the object passed
		/// in is not one. RunSolidWorksCreateEdrawings needs this set first, or its first
		/// application call throws and is caught as a failed run.
		/// </summary>
		public void SetSolidWorks(ref ISldWorks objSolidWorks)
		{
			swApp = null;
			swApp = (SldWorks)objSolidWorks;
		}

		public void SetErrorFilePath(ref string setIn)
		{
			errorFilePath = setIn;
			m_warningLogger.FilePath = errorFilePath;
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


		public void SetTaskFileDir(ref string setIn)
		{
			taskFileDir = setIn;
		}


		public void SetSaveToOriginalFolderFlag(ref bool setIn)
		{
			exportToOriginalFolderFlag = setIn;
		}


		public void SetOutPutFolderPath(ref string setIn)
		{
			outputFolderPath = setIn;
		}


		public void SetEDrawingsOkayToMeasure(ref bool setIn)
		{
			bEDrawingsOkayToMeasure = setIn;
		}


		public void SetEDrawingsExportSTLOkay(ref bool setIn)
		{
			bDrawingsExportSTLOkay = setIn;
		}


		public void SetEDrawingsSaveShadedData(ref bool setIn)
		{
			bEDrawingsSaveShadedData = setIn;
		}


		public void SetEDrawingsSaveBOM(ref bool setIn)
		{
			bEDrawingsSaveBOM = setIn;
		}


		public void SetEDrawingsSaveAnimationOkay(ref bool setIn)
		{
			bEDrawingsSaveAnimationOkay = setIn;
		}


		public void SetEDrawingsSaveAnimationToAllConfigs(ref bool setIn)
		{
			bEDrawingsSaveAnimationToAllConfigs = setIn;
		}


		public void SetEDrawingsSaveAnimationRecalculate(ref bool setIn)
		{
			bEDrawingsSaveAnimationRecalculate = setIn;
		}


		public void SetEDrawingsIncludeLayersNotToPrint(ref bool setIn)
		{
			bEDrawingsIncludeLayersNotToPrint = setIn;
		}


		/// <summary>
		/// Adds a fixed prefix to the text and returns whatever the warning logger's Log reports.
		/// </summary>
		private bool WarningOut(ref string warningString)
		{
			return m_warningLogger.Log("Custom Props Warning: " + warningString);
		}


		/// <summary>
		/// Returns true only when the document was opened, activated and saved by SaveAs4
		/// without an exception; any thrown error yields false.
		/// </summary>
		public bool RunSolidWorksCreateEdrawings(string docNameIn, ref string returnedErrString)
		{
			bool functionReturnValue = false;

			IModelDoc2 swDocument = null;

			string docTitleStr = null;
			string tempFilePath = null;

			try {
				returnedErrString = "";
				longstatus = 0;

				modBOUtilities utils = new modBOUtilities();

				// The file type is judged from docNameIn, but the document opened is always
				// taskFilePathName, so the two must refer to the same file. If the type matches
				// none of the branches, nothing is opened here and ActivateDoc alone decides the
				// outcome.
				string fileTypeStr = utils.GetFileType(docNameIn);
				if (fileTypeStr == "SW_PART_TYPE" || fileTypeStr == "SW_PART_TYPE_OLD") {
					swDocument = swApp.OpenDoc6(taskFilePathName, (int)swDocumentTypes_e.swDocPART, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref dummyRet, ref longstatus);
					ExportEDrawingsFileType = "EPRT";
				} else if (fileTypeStr == "SW_ASSEMBLY_TYPE" || fileTypeStr == "SW_ASSEMBLY_TYPE_OLD") {
					swDocument = swApp.OpenDoc6(taskFilePathName, (int)swDocumentTypes_e.swDocASSEMBLY, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref dummyRet, ref longstatus);
					ExportEDrawingsFileType = "EASM";
				} else if (fileTypeStr == "SW_DRAWING_TYPE" || fileTypeStr == "SW_DRAWING_TYPE_OLD") {
					swDocument = swApp.OpenDoc6(taskFilePathName, (int)swDocumentTypes_e.swDocDRAWING, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref dummyRet, ref longstatus);
					ExportEDrawingsFileType = "EDRW";
				}
				functionReturnValue = true;

				// Needs an unmodified document to be active to export the new type
				// Needs active document to use the SaveAs method
				swDocument = swApp.ActivateDoc(taskFilePathName);

				// ActivateDoc returns null when no open document has that path, for example when
				// OpenDoc6 failed or was skipped.
				if (ReferenceEquals(swDocument, null)) {
					returnedErrString = "Document could not be imported/opened.";
					swApp.SendMsgToUser("Document could not be imported/opened.");
					functionReturnValue = false;
				} else {
					tempFilePath = null;
					// The option flags are written as global application preferences before the
					// save, so they also stay in effect for later saves in the same session.
					swApp.SetUserPreferenceToggle(212, bEDrawingsOkayToMeasure);
					swApp.SetUserPreferenceToggle(221, bDrawingsExportSTLOkay);
					swApp.SetUserPreferenceToggle(218, bEDrawingsSaveShadedData);
					swApp.SetUserPreferenceToggle(385, bEDrawingsSaveBOM);
					swApp.SetUserPreferenceToggle(224, bEDrawingsSaveAnimationOkay);

					// Preference 366 is written inverted: it is set true when the
					// all-configurations flag is false.
					if (bEDrawingsSaveAnimationToAllConfigs) {
						swApp.SetUserPreferenceToggle(366, false);
					} else {
						swApp.SetUserPreferenceToggle(366, true);
					}
					swApp.SetUserPreferenceToggle(367, bEDrawingsSaveAnimationRecalculate);
					swApp.SetUserPreferenceToggle(582, bEDrawingsIncludeLayersNotToPrint);

					docTitleStr = swDocument.GetTitle();

					// The extension is stripped at the last dot, so "bracket.sldprt" (length 14,
					// dot at 7) keeps 14 - 7 = 7 characters, "bracket", which becomes
					// "bracket.EPRT" for a part. A name with no dot makes Substring(-1) throw, and
					// the catch turns that into a false result.
					ExportFileName = taskFileName.Substring(0, (taskFileName.Length - Strings.Len(taskFileName.Substring(taskFileName.LastIndexOf(".")))));
					ExportFileName = ExportFileName + "." + ExportEDrawingsFileType;
					// The output goes either beside the source file or into the configured output
					// folder, and the application's working directory is moved to match.
					if (exportToOriginalFolderFlag) {
						tempFilePath = taskFileDir + "\\" + ExportFileName;
						swApp.SetCurrentWorkingDirectory(taskFileDir);
					} else {
						tempFilePath = outputFolderPath + "\\" + ExportFileName;
						swApp.SetCurrentWorkingDirectory(outputFolderPath);
					}
					swDocument.GraphicsRedraw2();
					swApp.SetUserPreferenceIntegerValue((int)swUserPreferenceIntegerValue_e.swEdrawingsSaveAsSelectionOption, (int)swEdrawingSaveAsOption_e.swEdrawingSaveAll);

					// Silent (1) plus UpdateInactiveViews (16) gives option value 17; a failed
					// save fails the run.
					functionReturnValue = swDocument.SaveAs4(tempFilePath, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, ((int)swSaveAsOptions_e.swSaveAsOptions_Silent + (int)swSaveAsOptions_e.swSaveAsOptions_UpdateInactiveViews), ref errors, ref warnings);
					if (!functionReturnValue) {
						returnedErrString = "Document could not be saved.";
					}

					// The title is read before the save so the document can be closed by name
					// after the local reference is dropped.
					swDocument = null;
					swApp.CloseDoc(docTitleStr);
				}
			} catch (Exception ex) {
				functionReturnValue = false;
				returnedErrString = ex.Message + " in RunSolidWorksCreateEdrawings.";
			}
			return functionReturnValue;
		}

	}
}
