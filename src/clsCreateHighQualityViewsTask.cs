/*
 * Opens a drawing silently, hides its visible toolbars, and on every sheet reapplies each view's
 * current display mode and tangent-edge setting before saving. It then turns the hidden toolbars
 * back on and closes every open document. The application object comes from SetSolidWorks and is
 * cleared at the end of a drawing run, so it must be set again before the next run.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic.FileIO;
using Microsoft.VisualBasic.MyServices;
using static Microsoft.VisualBasic.Information;
using SolidWorks.Interop.sldworks;
using swBackOfficeTask;
namespace swBackOfficeTask
{
	internal class clsCreateHighQualityViewsTask
	{
		private const long MAX_TOOLBARS = 50;
		const int swDocDRAWING = 3;


		IModelDoc2 Part;
		SldWorks swApp;
		string oldCurrentWorkingDirectory;
		clsLogger m_debugLogger;
		clsLogger m_warningLogger;

		const int ForReading = 1, ForWriting = 2, ForAppending = 8;
		const int TristateUseDefault = -2, TristateTrue = -1, TristateFalse = 0;

		string errorFilePath;
		string finishedFilePath;
		string WorkingDir;
		string DataDir;
		string taskFileType;
		string taskFilePathName;

		void Class_Initialize_Renamed()
		{
			m_debugLogger = new clsLogger();
			m_warningLogger = new clsLogger();
			m_debugLogger.IsEnabled = false;
			m_warningLogger.IsEnabled = true;
			swApp = null;
		}

		public clsCreateHighQualityViewsTask() : base()
		{
			Class_Initialize_Renamed();
		}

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


		public bool RunSolidWorksCreateHighQualityViews(string docNameIn, ref string returnedErrString)
		{
			bool functionReturnValue = false;
			IModelDoc2 swDocument = null;
			try {
				string fileTypeStr = null;
				int i = 0;

				// The 51 slots cover indices 0 through MAX_TOOLBARS (50), because both toolbar
				// loops run up to and including that value.
				bool[] toolBarStates = new bool[51];


				modBOUtilities utils = new modBOUtilities();

				fileTypeStr = utils.GetFileType(docNameIn);
				if (fileTypeStr == "SW_DRAWING_TYPE" || fileTypeStr == "SW_DRAWING_TYPE_OLD") {
				  // i receives OpenDoc2's error code here and is then reused as a loop counter.
				  swDocument = swApp.OpenDoc2(taskFilePathName, swDocDRAWING, false, false, false, ref i);
				}

				// If no document with this name is open, swDocument is null and the next call
				// throws, which the catch reports as failure.
				swDocument = swApp.ActivateDoc(docNameIn);
				swDocument.SetFeatureManagerWidth(30);

				for (i = 0; i <= MAX_TOOLBARS; i++) {
					toolBarStates[i] = swDocument.GetToolbarVisibility(i);
					if (toolBarStates[i]) {
						swDocument.SetToolbarVisibility(i, false);
					}
				}

				// Only drawings are processed; for any other document type the method returns
				// false without saving or closing.
				if (swDocument.GetType() == swDocDRAWING) {
					IDrawingDoc swDrawdoc = (IDrawingDoc)swDocument;

					// The starting sheet is remembered and reactivated after each sheet is
					// processed.
					string currentSheetName = ((ISheet)swDrawdoc.GetCurrentSheet()).GetName();
					int numSheets = swDrawdoc.GetSheetCount();
					string[] Sheets = (string[])swDrawdoc.GetSheetNames();
					View swView;

					for (i = 0; i < numSheets; i++) {
						swDrawdoc.ActivateSheet(Sheets[i]);
						swView = (View)swDrawdoc.GetFirstView();
						// The first view returned is skipped, and only the views after it are
						// updated.
						swView = (View)swView.GetNextView();
						if (swView != null) {
							while (swView != null) {
								int dispMode = (int)swView.GetDisplayMode();
								bool tangentEdgeDispMode = (bool)swView.GetDisplayEdgesInShadedMode();
								swView.SetDisplayMode2(dispMode, false, tangentEdgeDispMode);
								swView = (View)swView.GetNextView();
							}
						}
						swDrawdoc.ActivateSheet(currentSheetName);
					}
					swDocument.Save();

					for (i = 0; i <= MAX_TOOLBARS; i++) {
						if (toolBarStates[i]) {
							swDocument.SetToolbarVisibility(i, true);
						}
					}

					string docTitle = swDocument.GetTitle();
					swDocument = null;
					swApp.CloseDoc(docTitle);

					// CloseAllDocuments also closes documents this task did not open, and swApp is
					// cleared so it cannot be reused without another SetSolidWorks call.
					swApp.CloseAllDocuments(true);
					swApp = null;
					functionReturnValue = true;
				}

			} catch (System.Exception ex) {
				functionReturnValue = false;
				returnedErrString = ex.Message + " in RunSolidWorksCreateHighQualityViews.";
			}
			return functionReturnValue;
		}

	}
}
