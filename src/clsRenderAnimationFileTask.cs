/*
 * Holds the settings of a render-animation task as strings, each stored as given by its setter,
 * and offers helpers for a SolidWorks session: loading an add-in, splitting paths, logging errors,
 * exiting the application and deleting files. SetSolidWorks must run before Load_AddIN or CleanUP,
 * since swApp starts null. SetErrorFilePath should run before ErrorOut so that messages reach the
 * intended log file.
 */
using System;
using System.IO;
using System.Windows.Forms;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Microsoft.VisualBasic;
using System.Linq;

namespace swBackOfficeTask
{
    internal class clsRenderAnimationFileTask
    {
        const int SW_MAXIMIZE = 3;

        IModelDoc2 Part;
        SldWorks swApp;

        private clsLogger m_debugLogger;
        private clsLogger m_warningLogger;
        private string m_sErrorFilePath;

        private string m_sBO_TASK_WORKING_DIR;
        private string m_sBO_TASK_FILE_TYPE;
        private string m_sBO_TASK_FILE_PATHNAME;
        private string m_sBO_TASK_FLDR_2B_DEL;
        private string m_sBO_TASK_FILE_NAME;

        private string m_sBO_TASK_RNDR_IMG_NAME;
        private string m_sBO_TASK_RNDR_IMG_WD;
        private string m_sBO_TASK_RNDR_IMG_HT;
        private string m_sBO_TASK_RNDR_IMG_TYPE;
        private string m_sBO_TASK_RNDR_IMG_UNIT;
        private string m_sBO_TASK_RNDR_IMG_DPU;
        private string m_sBO_TASK_DELETE_TEMP_FILES;
        private string m_sBO_VIEW_POSITION;
        private string m_sBO_TASK_RNDR_ANNOTATIONS;
        private string m_sBO_TASK_RNDR_ANNOTATIONS_TO_SEPARATE_IMAGE;
        private string m_sBO_TASK_RNDR_ALPHA_OUTPUT;

        private bool m_bStatus;
        private int m_lErrors;
        private int m_lWarnings;

        /// <summary>
        /// Debug logging starts off and warning logging on; swApp stays null until SetSolidWorks
        /// supplies the session.
        /// </summary>
        private void Class_Initialize_Renamed()
        {
            m_debugLogger = new clsLogger();
            m_warningLogger = new clsLogger();
            m_debugLogger.IsEnabled = false;
            m_warningLogger.IsEnabled = true;

            swApp = null;
        }

        public clsRenderAnimationFileTask()
        {
            Class_Initialize_Renamed();
        }

        public void SetSolidWorks(ref ISldWorks objSolidWorks)
        {
            swApp = null;
            swApp = (SldWorks)objSolidWorks;
        }

        /// <summary>
        /// The path also becomes the warning logger's file, which is where ErrorOut messages are
        /// written.
        /// </summary>
        public void SetErrorFilePath(ref string setIn)
        {
            m_sErrorFilePath = setIn;
            m_warningLogger.FilePath = m_sErrorFilePath;
        }

        public void SetTaskFileName(ref string setIn) { m_sBO_TASK_FILE_NAME = setIn; }

        public void SetTaskFilePathName(ref string setIn) { m_sBO_TASK_FILE_PATHNAME = setIn; }

        public void SetTaskFileType(ref string setIn) { m_sBO_TASK_FILE_TYPE = setIn; }

        public void SetWorkingDir(ref string setIn) { m_sBO_TASK_WORKING_DIR = setIn; }

        public void SetTaskFileDir_2B_del(ref string setIn) { m_sBO_TASK_FLDR_2B_DEL = setIn; }

        public void SetTaskRenderAnimationName(ref string setIn) { m_sBO_TASK_RNDR_IMG_NAME = setIn; }
        public void SetTaskRenderAnimationWidth(ref string setIn) { m_sBO_TASK_RNDR_IMG_WD = setIn; }
        public void SetTaskRenderAnimationHeight(ref string setIn) { m_sBO_TASK_RNDR_IMG_HT = setIn; }
        public void SetTaskRenderAnimationImageType(ref string setIn) { m_sBO_TASK_RNDR_IMG_TYPE = setIn; }
        public void SetTaskRenderAnimationImageUnit(ref string setIn) { m_sBO_TASK_RNDR_IMG_UNIT = setIn; }
        public void SetTaskRenderAnimationImageDPU(ref string setIn) { m_sBO_TASK_RNDR_IMG_DPU = setIn; }
        public void SetTaskDeleteTempFiles(ref string setIn) { m_sBO_TASK_DELETE_TEMP_FILES = setIn; }
        public void SetTaskViewPosition(ref string setIn) { m_sBO_VIEW_POSITION = setIn; }
        public void SetTaskRenderIncludeAnnotations(ref string setIn) { m_sBO_TASK_RNDR_ANNOTATIONS = setIn; }
        public void SetRenderAnnotationsToSeparateImage(ref string setIn) { m_sBO_TASK_RNDR_ANNOTATIONS_TO_SEPARATE_IMAGE = setIn; }
        public void SetRenderAlphaOutput(ref string setIn) { m_sBO_TASK_RNDR_ALPHA_OUTPUT = setIn; }

        /// <summary>
        /// The return code is shifted by one before the switch: a code of -1 gives 0 and a code of
        /// 1 gives 2, and both are logged as unknown errors. Codes 0 and 2 skip logging, and any
        /// other code is returned without a message.
        /// </summary>
        private long Load_AddIN(string sDllFileName)
        {
            long addin_loaded = 0;
            long i;
            addin_loaded = swApp.LoadAddIn(sDllFileName);
            if (addin_loaded != 0 & addin_loaded != 2)
            {
                i = addin_loaded - (-1);
                switch (i)
                {
                    case 0:
                        ErrorOut(sDllFileName + " Not Loaded: unknown error.", m_sErrorFilePath);
                        break;
                    case 2:
                        ErrorOut(sDllFileName + " Not Loaded: unknown error.", m_sErrorFilePath);
                        break;
                    case 3:
                        ErrorOut(sDllFileName + " Not Loaded: already loaded.", m_sErrorFilePath);
                        break;
                }
            }
            return addin_loaded;
        }

        /// <summary>
        /// Uses the non-short-circuit &amp; and returns true only when neither part is null. For
        /// example "C:\Jobs\a.sldprt" gives "C:\Jobs" and "a.sldprt", while the root "C:\" has a
        /// null directory and returns false.
        /// </summary>
        public bool SplitPath(string sFile, ref string sPath, ref string sLongFileName)
        {
            bool bRetCode = default;
            bRetCode = false;

            sPath = Path.GetDirectoryName(sFile);
            sLongFileName = Path.GetFileName(sFile);
            if (sPath is object & sLongFileName is object)
            {
                bRetCode = true;
            }
            return bRetCode;
        }

        /// <summary>
        /// Keeps everything up to and including the last backslash, so "C:\Jobs\a.sldprt" becomes
        /// "C:\Jobs\". A path with no backslash gives an empty string, since LastIndexOf returns -1
        /// and the length becomes 0.
        /// </summary>
        private string GetDirectory(string sPath)
        {
            string strFullPath = sPath;
            string strDirectory = sPath.Substring(0, sPath.LastIndexOf(@"\") + 1);
            return strDirectory;
        }

        /// <summary>
        /// The logger is re-enabled on every call so errors are written even if it was switched
        /// off; the message goes to the logger's own FilePath.
        /// </summary>
        private void ErrorOut(string sErrorStr, string sErrorFilePath)
        {
            m_warningLogger.IsEnabled = true;
            m_warningLogger.Log(sErrorStr);
        }

        /// <summary>
        /// Exiting clears swApp, so SetSolidWorks must be called again before any method that uses
        /// the session; the result is true either way.
        /// </summary>
        private bool CleanUP(bool bExitApp)
        {
            if (bExitApp)
            {
                swApp.ExitApp();
                swApp = null;
            }

            return true;
        }
        /// <summary>
        /// Only files directly in sFolder match, and the default pattern takes extensions starting
        /// with "sld". The list is built before any delete, and a delete that fails throws instead
        /// of returning false.
        /// </summary>
        public bool DeleteAllFiles(string sFolder, string sPattern = "*.sld*")
        {
            Directory.EnumerateFiles(sFolder, sPattern).ToList().ForEach(x =>
            {
                File.Delete(x);
            });
            return true;
        }
    }
}
