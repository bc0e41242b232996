using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System.IO;

namespace swBackOfficeTask
{
	/// <summary>
	/// Imports one exchange file per RunSolidWorks call into a native document, logging body-check
	/// problems to the warning file. SetWarningFilePath must be called before an IGES part is
	/// imported, because WarningOut uses the logger that it creates.
	/// </summary>
	internal class clsImportFilesTask
	{
		
		
		private SldWorks m_swApp;
		private clsLogger m_debugLogger;
		
		
		private clsLogger m_warningLogger;
		private string m_FileName;
		private string m_workingDir;
		private string m_FilePathName;
		private string m_dxf_cmdline_arg;

        private bool m_OutputToOriginalFolder;
        private string m_OutputFolderPath;

		private IModelDoc2 Part;
		private int ret;
		private string SaveAsFile;
		private string SaveAsFilePathName;
		private string SaveAsFileName;
		private string errorFilePath;
		
		public void SetSolidWorks(ref ISldWorks objSolidWorks)
		{
			m_swApp = null;
			m_swApp = (SldWorks) objSolidWorks;

			// The named add-in is unloaded as soon as the application is attached, before any file
			// is loaded through it.
			m_swApp.UnloadAddIn("sldmdt.dll");
		}
		
		public void SetWorkingDirectory(ref string setIn)
		{
			m_workingDir = setIn;
		}
		
		public void SetOutputToOriginalFolder(bool setIn)
		{
			m_OutputToOriginalFolder = setIn;

		}

		public void SetOutputFolderPath(string setIn)
		{
			m_OutputFolderPath = setIn;
		}
		public void SetFileName(ref string setIn)
		{
			m_FileName = setIn;
		}
		
		public void SetTaskFilePathName(ref string setIn)
		{
			m_FilePathName = setIn;
		}
		
		public void SetWarningFilePath(ref string setIn)
		{
			if (m_warningLogger == null)
			{
				m_warningLogger = new clsLogger();
			}
			m_warningLogger.FilePath = setIn;
		}
		
		/// <summary>
		/// Enables the logger on every call, so warnings are written even if it was created
		/// disabled.
		/// </summary>
		private bool WarningOut(ref string warningString)
		{
			m_warningLogger.IsEnabled = true;
			return m_warningLogger.Log("Warning: " + warningString);
		}
		
		public void SetUserPreferenceToggle(swUserPreferenceToggle_e setIn1, bool setIn2)
		{
			m_swApp.SetUserPreferenceToggle((int) setIn1, setIn2);
		}
		
		public void SetUserPreferenceIntegerValue(swUserPreferenceToggle_e setIn1, int setIn2)
		{
			m_swApp.SetUserPreferenceIntegerValue((int) setIn1, setIn2);
		}
		
		public void SetUserPreferenceIntegerValue(swUserPreferenceIntegerValue_e setIn1, int setIn2)
		{
			m_swApp.SetUserPreferenceIntegerValue((int) setIn1, setIn2);
		}

        public void SetUserPreferenceIntegerValue(swGeneralImportSurfaceSolidEntityOptions_e setIn1, int setIn2)
        {
            m_swApp.SetUserPreferenceIntegerValue((int)setIn1, setIn2);
        }

        public void SetUserPreferenceDoubleValue(swUserPreferenceDoubleValue_e setIn1, double setIn2)
		{
			m_swApp.SetUserPreferenceDoubleValue((int) setIn1, setIn2);
		}
		
		public void SetDxfCmdLineArguments(string setIn)
		{
			m_dxf_cmdline_arg = setIn;
		}
		
		/// <summary>
		/// Returns true only when a document became active and was saved. A load that leaves no
		/// active document returns false with the error string still empty.
		/// </summary>
		public bool RunSolidWorks(string docNameIn, ref string returnedErrString)
		{
			bool functionReturnValue = false;
			string fileExt = null;

			// initialize errors to empty
			returnedErrString = "";

            // get file extension using GetFileType
            modBOUtilities boUtil = new modBOUtilities();
            fileExt = boUtil.GetFileType(docNameIn);
            // When output goes to a separate folder, the source file is copied there first and
            // imported from the copy. A copy left there by an earlier run is overwritten.
            if (!m_OutputToOriginalFolder)
            {
                string newDocNameIn = m_OutputFolderPath + "\\"+System.IO.Path.GetFileName(docNameIn);
                System.IO.File.Copy(docNameIn, newDocNameIn, true);
                docNameIn = newDocNameIn;
            }

            // get directory to save SolidWorks document to.  Use same one as the imported file is in.
            string saveDir = Path.GetDirectoryName(docNameIn);

            if ("IGS" == fileExt) // need to append igs option to import as surfaces or solids
            {
                // IGES files always get this fixed option string; the DXF argument string set by
                // SetDxfCmdLineArguments is used for every other type.
                m_swApp.LoadFile2(docNameIn, "-1, -1, 0, 0");
            }
            else
            {
                m_swApp.LoadFile2(docNameIn, m_dxf_cmdline_arg);
            }

            // The imported document is taken from ActiveDoc, so this relies on LoadFile2 leaving
            // the new document active.
            Part = m_swApp.ActiveDoc;

			// save the doc
			if (Part != null)
			{
                // Only IGES imports that produce a part are body-checked. The Check2 results of
                // all solid bodies are summed, so the warning reports a total and not which body
                // failed.
                if (Part.GetType() == (int) swDocumentTypes_e.swDocPART && fileExt == "IGS")
                {
                    object[] bodies = null;
                    object body = null;
                    int brepFailures = 0;
                    IPartDoc swPart = (IPartDoc) Part;

                    brepFailures = 0;
                    bodies = (object[]) swPart.GetBodies2((int) swBodyType_e.swSolidBody, true);
                    // A null body array means the part has no solid bodies, which is logged as its
                    // own warning.
                    if (bodies != null)
					{
                        for (int i = 0; i <= bodies.GetUpperBound(0); i++)
						{
                            body = bodies[i];
                            brepFailures += (int) ((Body2) body).Check2();
                        }
                        if (brepFailures > 0)
                        {
                            string warningString = "<CheckBodyFailure>" + brepFailures.ToString() + "</CheckBodyFailure>";
                            WarningOut(ref warningString);
                        }
                    }
                    else
					{
                        string warningString = "<NoSolidBodyFailure></NoSolidBodyFailure>";
                        WarningOut(ref warningString);
                    }
                }
                //save SolidWorks doc
                string temp = System.IO.Path.GetFileName(docNameIn);
                // Strips the last extension: "bracket.v2.igs" gives "bracket.v2". A name with no
                // dot makes LastIndexOf return -1 and Substring(0, -1) throw.
                SaveAsFileName = temp.Substring(0, temp.LastIndexOf(".") + 1 - 1);
                if (m_OutputToOriginalFolder)
                    SaveAsFileName = saveDir + "\\" + SaveAsFileName;
                else
                    SaveAsFileName = m_OutputFolderPath + "\\" + SaveAsFileName;

                // Drawings are saved as .slddrw. Every other document is tried as an assembly
                // first, and a nonzero SaveAs2 result retries it as a part. The result is true
                // only when the last save succeeded.
                if (Part.GetType() == (int) swDocumentTypes_e.swDocDRAWING)
				{
					SaveAsFilePathName = SaveAsFileName + ".slddrw";
					ret = Part.SaveAs2(SaveAsFilePathName, (int) swSaveAsVersion_e.swSaveAsCurrentVersion, false, false);
					functionReturnValue = ret == 0;
				}
				else
				{
					SaveAsFilePathName = SaveAsFileName + ".sldasm";
					ret = Part.SaveAs2(SaveAsFilePathName, (int) swSaveAsVersion_e.swSaveAsCurrentVersion, false, false);
					if (ret > 0)
					{
						SaveAsFilePathName = SaveAsFileName + ".sldprt";
						ret = Part.SaveAs2(SaveAsFilePathName, (int) swSaveAsVersion_e.swSaveAsCurrentVersion, false, false);
					}
					functionReturnValue = ret == 0;
				}
				
				// The title is read before closing because CloseDoc takes the document title, not
				// its path.
				SaveAsFile = Part.GetTitle();
				
				// close the doc
				Part = null;
				
				m_swApp.CloseDoc(SaveAsFile);
			}
			return functionReturnValue;
		}
	}
}
