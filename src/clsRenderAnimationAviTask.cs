/*
 * Drives a SOLIDWORKS session to render one motion study of a part or assembly to an output file.
 * A caller first hands over the application object and the task settings as strings through the
 * Set methods, then calls RunSolidWorksRenderAnimationTask. That method checks the destination and
 * source paths, opens the document silently and sizes its view. It then builds AVI parameters from
 * the settings and saves each motion study whose name matches the view setting. Progress and
 * errors go to a warning logger whose file comes from SetErrorFilePath. Every path that exits the
 * application also sets swApp to null, so a new application object must be set before another run.
 */
namespace swBackOfficeTask
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Microsoft.VisualBasic;
    using SolidWorks.Interop.sldworks;
    using SolidWorks.Interop.swconst;

    class clsRenderAnimationAviTask
    {
        public struct FILETIME
        {
            private long dwLowDateTime;
            private long dwHighDateTime;
        }
        /// <summary>
        /// Record that the kernel32 FindFirstFileA and FindNextFileA imports fill with one
        /// directory entry; the two name fields are marshalled as ANSI strings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct WIN32_FIND_DATA
        {
            private long dwFileAttributes;
            private FILETIME ftCreationTime;
            private FILETIME ftLastAccessTime;
            private FILETIME ftLastWriteTime;
            private long nFileSizeHigh;
            private long nFileSizeLow;
            private long dwReserved0;
            private long dwReserved1;
            [MarshalAs(UnmanagedType.LPStr)]
            public string cFileName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string cAlternateFileName;
        }

        private struct POINTAPI
        {
            private long x;
            private long y;
        }
        /// <summary>
        /// Document opened by the run through OpenDoc6; several exit paths set it back to null once
        /// the model is no longer needed.
        /// </summary>
        private IModelDoc2 Part;
        /// <summary>
        /// Application session supplied by SetSolidWorks; each ExitApp call in this class is
        /// followed by setting this to null, and the run re-checks it for null only at the end and
        /// in the catch block.
        /// </summary>
        private SldWorks swApp;
        private const int SW_MAXIMIZE = 3;

        [DllImport("kernel32", EntryPoint = "FindFirstFileA", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern long FindFirstFile(string lpFileName, WIN32_FIND_DATA lpFindFileData);
        [DllImport("kernel32", EntryPoint = "FindNextFileA", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern long FindNextFile(long hFindFile, WIN32_FIND_DATA lpFindFileData);
        [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern long FindClose(long hFindFile);

        [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern string GetLastError();

        /// <summary>
        /// Local toggle id, so the run can lock the recent documents list while it opens the source
        /// file and unlock it right after.
        /// </summary>
        public enum swUserPreferenceToggle_e
        {
            swLockRecentDocumentsList = 455, //(0x1C7) Lock recent documents in the task pane.
        }
        public const int KEY_QUERY_VALUE = 0x1;
        public const int KEY_SET_VALUE = 0x2;
        public const float KEY_ALL_ACCESS = 63f;
        public const int KEY_READ = 131097;
        public const int KEY_WOW64_32KEY = 512;
        public const int KEY_WOW64_64KEY = 256;
        public const int ERROR_SUCCESS = 0;
        public const int REG_OPTION_NON_VOLATILE = 0;
        public const int INVALID_HANDLE_VALUE = -1;
        public const int MAX_PATH = 260;
        const int FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100;
        const int FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;
        const int LANG_NEUTRAL = 0x00;
        const int SUBLANG_DEFAULT = 0x01;

        // SolidWorks Task Additional Parameters returned to the user
        private string m_sErrorFilePath;
        /// <summary>
        /// Task settings are held as strings exactly as the Set methods receive them; the numeric
        /// ones are parsed with Convert only when the run builds the view and AVI parameters, so a
        /// bad value surfaces there as an exception.
        /// </summary>
        private string m_sBO_TASK_WORKING_DIR;
        private string m_sBO_TASK_FILE_TYPE;
        private string m_sBO_TASK_FILE_PATHNAME;
        /// <summary>
        /// Working folder for the run: it becomes the session's current working directory and, when
        /// cleanup is on, has its .sld* files deleted and is then removed recursively.
        /// </summary>
        private string m_sBO_TASK_FLDR_2B_DEL;
        /// <summary>
        /// Name of the motion study to render; it is compared with each name from
        /// GetMotionStudyNames using exact, case-sensitive string equality.
        /// </summary>
        private string m_sBO_TASK_RNDR_ANIM_VIEW;
        private string m_sBO_TASK_FILE_NAME;
        /// <summary>
        /// Full output path passed to SaveToAVI; it is also split so the run can check the
        /// destination folder before the document is opened.
        /// </summary>
        private string m_sBO_TASK_RNDR_AVI_NAME;
        private string m_sBO_TASK_RNDR_AVI_WD;
        private string m_sBO_TASK_RNDR_AVI_HT;
        private string m_sBO_TASK_RNDR_ANIM_BUFR;
        private string m_sBO_TASK_RNDR_AVI_FPS;
        private string m_sBO_TASK_RNDR_OUTPUT_TYPE;
        /// <summary>
        /// Start and end times as text; both parsing to 0, such as "0" and "0.0", selects
        /// SaveEntireAnimation, while "0" and "5" does not.
        /// </summary>
        private string m_sBO_TASK_RNDR_TIME_STRT;
        private string m_sBO_TASK_RNDR_TIME_END;
        /// <summary>
        /// Only the exact string "1" turns on cleanup; any other value, including null, leaves the
        /// working files and folder in place.
        /// </summary>
        private string m_sBO_TASK_DELETE_TEMP_FILES;
        /// <summary>
        /// Either empty, "INVALID_TOKEN", or four integers separated by ", " in the order width,
        /// height, left, top.
        /// </summary>
        private string m_sBO_VIEW_POSITION;

        /// <summary>
        /// Result of the last DeleteAllFiles call; the final cleanup removes the working folder
        /// only when this is true.
        /// </summary>
        private bool m_bStatus;
        /// <summary>
        /// Value passed to CheckAPIResult after the file and folder deletes; a value of 0 makes
        /// each of those calls write an API_Msg line.
        /// </summary>
        private long m_lStatus;
        /// <summary>
        /// Error and warning codes that OpenDoc6 fills through its ref parameters.
        /// </summary>
        private int m_lErrors;
        private int m_lWarnings;

        /// <summary>
        /// The debug logger is created disabled; the warning logger receives every ErrorOut
        /// message.
        /// </summary>
        private clsLogger m_debugLogger;
        private clsLogger m_warningLogger;


        /// <summary>
        /// Relative path of the animator add-in, which Check_n_LoadAnimAddIN hands to Load_AddIN
        /// when the add-in object lookup returns null.
        /// </summary>
        private string m_sAnim_PATH = @".\animator\animator.dll";

        /// <summary>
        /// Sets up the loggers and leaves swApp null; SetSolidWorks and the task setters must be
        /// called before the run.
        /// </summary>
        public clsRenderAnimationAviTask()
        {
            Class_Initialize_Renamed();
        }
        void Class_Initialize_Renamed()
        {
            m_debugLogger = new clsLogger();
            m_warningLogger = new clsLogger();
            // Debug Logger for debug info collection
            m_debugLogger.IsEnabled = false;

            // Warning Logger for collecting unwanted/unexpected behavior
            m_warningLogger.IsEnabled = true;

            //Instantiate Object(s)
            swApp = null;
        }
        /// <summary>
        /// Keeps the caller's object cast to the SldWorks class, so an object of another type
        /// throws InvalidCastException here; the ref parameter is only read.
        /// </summary>
        public void SetSolidWorks(ref ISldWorks objSolidWorks)
        {
            swApp = null;
            swApp = (SldWorks)objSolidWorks;

        }
        /// <summary>
        /// Also points the warning logger at this path, which is where every ErrorOut message is
        /// written.
        /// </summary>
        public void SetErrorFilePath(ref string setIn)
        {
            m_sErrorFilePath = setIn;
            m_warningLogger.FilePath = m_sErrorFilePath;
        }
        /// <summary>
        /// Each setter stores its string unchanged; nothing is checked until
        /// RunSolidWorksRenderAnimationTask reads the value.
        /// </summary>
        public void SetTaskFileName(ref string setIn)
        {
            m_sBO_TASK_FILE_NAME = setIn;
        }
        public void SetTaskFilePathName(ref string setIn)
        {
            m_sBO_TASK_FILE_PATHNAME = setIn;
        }
        public void SetTaskFileType(ref string setIn)
        {
            m_sBO_TASK_FILE_TYPE = setIn;
        }
        public void SetWorkingDir(ref string setIn)
        {
            m_sBO_TASK_WORKING_DIR = setIn;
        }
        public void SetTaskFileDir_2B_del(ref string setIn)
        {
            m_sBO_TASK_FLDR_2B_DEL = setIn;
        }
        public void SetTaskRenderAnimationView(ref string setIn)
        {
            m_sBO_TASK_RNDR_ANIM_VIEW = setIn;
        }
        public void SetTaskRenderAnimationBuffer(ref string setIn)
        {
            m_sBO_TASK_RNDR_ANIM_BUFR = setIn;
        }
        public void SetTaskRenderAnimationName(ref string setIn)
        {
            m_sBO_TASK_RNDR_AVI_NAME = setIn;
        }
        public void SetTaskRenderAnimationWidth(ref string setIn)
        {
            m_sBO_TASK_RNDR_AVI_WD = setIn;
        }
        public void SetTaskRenderAnimationHeight(ref string setIn)
        {
            m_sBO_TASK_RNDR_AVI_HT = setIn;
        }
        public void SetTaskRenderAnimationOutPutType(ref string setIn)
        {
            m_sBO_TASK_RNDR_OUTPUT_TYPE = setIn;
        }
        public void SetTaskRenderAnimationTimeStart(ref string setIn)
        {
            m_sBO_TASK_RNDR_TIME_STRT = setIn;
        }
        public void SetTaskRenderAnimationTimeEnd(ref string setIn)
        {
            m_sBO_TASK_RNDR_TIME_END = setIn;
        }
        public void SetTaskRenderAnimationAVI_FPS(ref string setIn)
        {
            m_sBO_TASK_RNDR_AVI_FPS = setIn;
        }
        public void SetTaskDeleteTempFiles(ref string setIn)
        {
            m_sBO_TASK_DELETE_TEMP_FILES = setIn;
        }
        public void SetTaskViewPosition(ref string setIn)
        {
            m_sBO_VIEW_POSITION = setIn;
        }

        /// <summary>
        /// Runs the whole job: open the source document, size its view, find the motion study named
        /// by the view setting and render it to the output file. The status is the result of that
        /// render. Any exception ends the run: it is logged, returned in returnedErrString, and the
        /// application is closed.
        /// </summary>
        public bool RunSolidWorksRenderAnimationTask(string docNameIn, ref string returnedErrString)
        {
            bool status = false;
            IModelView swView;
            // Set only inside the wait loop; when true, the run reports success and closes the
            // document by its file name.
            bool bAborted = false;
            bAborted = false;
            try
            {
                ErrorOut("Render_Task : Init Variables.", m_sErrorFilePath);

                if (swApp == null)
                {
                    if (m_sBO_TASK_DELETE_TEMP_FILES == "1")
                    {
                        CleanUP(true);
                        m_bStatus = DeleteAllFiles(m_sBO_TASK_FLDR_2B_DEL, "*.sld*");
                        Directory.Delete(m_sBO_TASK_FLDR_2B_DEL, true);
                    }
                }

                // Parse out path and filename from new Combo Box File name item.
                string sTempPath = null;
                string sLongFileName = null;
                // SplitPath fails only when a part comes back null, for example for a root such as
                // C:\ or a null name; in that case the destination check is skipped.
                if (SplitPath(m_sBO_TASK_RNDR_AVI_NAME, ref sTempPath, ref sLongFileName))
                {
                    // GetDirectory trims sTempPath once more: an output of C:\out\clip.avi gives
                    // sTempPath C:\out, and the folder checked is C:\.
                    if (!System.IO.Directory.Exists(GetDirectory(sTempPath)))
                    {
                        ErrorOut("Render_Task_Error : Destination Not Found.", m_sErrorFilePath);
                        m_bStatus = DeleteAllFiles(m_sBO_TASK_FLDR_2B_DEL, "*.sld*");
                        Directory.Delete(m_sBO_TASK_FLDR_2B_DEL, true);
                        swApp.ExitApp();
                        swApp = null;
                        return status;
                    }
                }

                ErrorOut("Render_Task : Application Started.", m_sErrorFilePath);
                // The working folder is checked through GetDirectory, so a value without a
                // trailing backslash tests its parent: C:\tmp\job gives C:\tmp\. A missing folder
                // is created, and the run goes on.
                if (!System.IO.Directory.Exists(GetDirectory(m_sBO_TASK_FLDR_2B_DEL)))
                {
                    ErrorOut("Render_Task_Error : Source Folder Not Found.", m_sErrorFilePath);
                    Directory.CreateDirectory(GetDirectory(m_sBO_TASK_FLDR_2B_DEL));
                }
                // A missing source file ends the run with status false and the application exited,
                // after the optional cleanup.
                if (!FileExists(m_sBO_TASK_FILE_PATHNAME))
                {
                    ErrorOut("Render_Task_Error : Source File Not Found.", m_sErrorFilePath);
                    if (m_sBO_TASK_DELETE_TEMP_FILES == "1")
                    {
                        CleanUP(true);
                        m_bStatus = DeleteAllFiles(m_sBO_TASK_FLDR_2B_DEL, "*.sld*");
                        Directory.Delete(m_sBO_TASK_FLDR_2B_DEL, true);
                    }
                    swApp.ExitApp();
                    swApp = null;
                    return status;
                }
                ErrorOut("Render_Task : Task Begin.", m_sErrorFilePath);

                //Redirect all files storage to seperate Source Folder
                swApp.SetCurrentWorkingDirectory(m_sBO_TASK_FLDR_2B_DEL);
                swApp.FrameState = (int)swWindowState_e.swWindowMinimized;
                swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swLockRecentDocumentsList, true);

                // Cleared only here, so the returns above leave the caller's string as it was.
                returnedErrString = "";

                modBOUtilities cModBOU = new modBOUtilities();

                //Convert SW Native-binary file
                string sRndrType = cModBOU.GetFileType(m_sBO_TASK_FILE_PATHNAME);
                // Only the four part and assembly type strings lead to OpenDoc6; any other type
                // leaves Part unchanged.
                if (sRndrType == "SW_PART_TYPE" | sRndrType == "SW_PART_TYPE_OLD")
                {
                    // Silent open; the error and warning codes land in m_lErrors and m_lWarnings.
                    this.Part = this.swApp.OpenDoc6(this.m_sBO_TASK_FILE_PATHNAME, (int)swDocumentTypes_e.swDocPART, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref m_lErrors, ref m_lWarnings);
                }
                else if (sRndrType == "SW_ASSEMBLY_TYPE" | sRndrType == "SW_ASSEMBLY_TYPE_OLD")
                {
                    this.Part = this.swApp.OpenDoc6(this.m_sBO_TASK_FILE_PATHNAME, (int)swDocumentTypes_e.swDocASSEMBLY, (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref m_lErrors, ref m_lWarnings);
                }

                // Unlocks the list whether or not the open succeeded.
                this.swApp.SetUserPreferenceToggle((int)swUserPreferenceToggle_e.swLockRecentDocumentsList, false);
                // A null Part is only logged; the run then falls through and returns false without
                // exiting the application or cleaning up.
                if (this.Part == null)
                {
                    ErrorOut("Render_Task_Error : Document not Loaded: Unknown Error.", m_sErrorFilePath);
                }
                else
                {
                    // Move or resize the view if required, otherwise minimize it.
                    swView = this.Part.ActiveView;
                        // An empty or INVALID_TOKEN position gives a 400 by 400 frame at the
                        // top-left corner, which is then minimized.
                        if (this.m_sBO_VIEW_POSITION == "" | this.m_sBO_VIEW_POSITION == "INVALID_TOKEN")
                        {
                            swView.FrameWidth = (Int32)400;
                            swView.FrameHeight = (Int32)400;
                            swView.FrameLeft = (Int32)(0.0);
                            swView.FrameTop = (Int32)(0.0);
                            swView.FrameState = (int)swWindowState_e.swWindowMinimized;
                        }
                        else
                        {
                            dynamic sSingleArray = null;
                            // Splits on the exact two-character separator ", ", so "800, 600, 10,
                            // 20" gives width 800, height 600, left 10 and top 20; fewer than four
                            // items or a non-numeric item throws and lands in the catch block.
                            sSingleArray = Strings.Split(m_sBO_VIEW_POSITION, ", ", (-1), Constants.vbBinaryCompare);
                            swView.FrameWidth = Convert.ToInt32(sSingleArray[0]);
                            swView.FrameHeight = Convert.ToInt32(sSingleArray[1]);
                            swView.FrameLeft = Convert.ToInt32(sSingleArray[2]);
                            swView.FrameTop = Convert.ToInt32(sSingleArray[3]);
                        }
                    dynamic MANAGER = null;

                    // get the motion study manager from the model extension
                    MANAGER = Part.Extension.GetMotionStudyManager();
                    // A null manager returns false; the application is exited only through the
                    // cleanup branch.
                    if (MANAGER == null)
                    {
                        ErrorOut("Render_Task_Error : Motion Study Not Found : Unknown Error.", m_sErrorFilePath);
                        Part = null;
                        if (m_sBO_TASK_DELETE_TEMP_FILES == "1")
                        {
                            CleanUP(true);
                            m_bStatus = DeleteAllFiles(m_sBO_TASK_FLDR_2B_DEL, "*.sld*");
                            Directory.Delete(m_sBO_TASK_FLDR_2B_DEL, true);
                        }
                        return status;
                    }
                    else
                    {
                        ErrorOut("Render_Task : Motion Study Found.", m_sErrorFilePath);

                    }
                    //Set options of AVI file
                    dynamic AVIParameter = null;
                    AVIParameter = MANAGER.CreateAVIParameter();
                    if (AVIParameter == null)
                    {
                        ErrorOut("Render_Task_Error : Could not create AVI Parameters : Unknown Error.", m_sErrorFilePath);
                        MANAGER = null;
                        Part = null;
                        if (m_sBO_TASK_DELETE_TEMP_FILES == "1")
                        {
                            CleanUP(true);
                            m_bStatus = DeleteAllFiles(m_sBO_TASK_FLDR_2B_DEL, "*.sld*");
                            Directory.Delete(m_sBO_TASK_FLDR_2B_DEL, true);
                        }
                        return status;
                    }
                    else
                    {
                        // Output width, height, type and frame rate come from the settings, while
                        // image size and renderer type are fixed at 0.
                        AVIParameter.ImageSize = 0;
                        AVIParameter.ScreenWidth = Convert.ToInt32(m_sBO_TASK_RNDR_AVI_WD);
                        AVIParameter.ScreenHeight = Convert.ToInt32(m_sBO_TASK_RNDR_AVI_HT);
                        AVIParameter.RendererType = 0;
                        AVIParameter.OutputType = Convert.ToInt32(m_sBO_TASK_RNDR_OUTPUT_TYPE);
                        AVIParameter.StartTime =(double)Convert.ToDouble(m_sBO_TASK_RNDR_TIME_STRT);
                        AVIParameter.EndTime = (double)Convert.ToDouble(m_sBO_TASK_RNDR_TIME_END);
                        // Parsing uses the current culture; when the times are 0 and 5,
                        // SaveEntireAnimation is false and the range stays 0 to 5.
                        if (Convert.ToDouble(m_sBO_TASK_RNDR_TIME_STRT) == 0 && Convert.ToDouble(m_sBO_TASK_RNDR_TIME_END) == 0)
                        {
                            AVIParameter.SaveEntireAnimation = true;
                        }
                        else
                        {
                            AVIParameter.SaveEntireAnimation = false;
                        }
                        AVIParameter.FramePerSecond = Convert.ToDouble(m_sBO_TASK_RNDR_AVI_FPS);
                        ErrorOut("Render_Task : AVI Params Created.", m_sErrorFilePath);
                    }

                    bool bRet = false;
                    string[] MotionStudyNames = null;
                    int iCount = 0;
                    // Scans every study name without stopping at the first match; each name is
                    // logged, and every name equal to the view setting is rendered, so a name
                    // listed twice is rendered twice.
                    MotionStudyNames = MANAGER.GetMotionStudyNames();
                    // A null name list skips rendering, leaves status false and goes straight to
                    // cleanup.
                    if (MotionStudyNames != null)
                    {
                        //Iterate through all the Motion Studies
                        for (iCount = 0; iCount <= MotionStudyNames.GetUpperBound(0); iCount++)
                        {
                            ErrorOut("Render_Task : View - " + MotionStudyNames[iCount],m_sErrorFilePath);
                            if (MotionStudyNames[iCount] == m_sBO_TASK_RNDR_ANIM_VIEW)
                            {
                                dynamic Animation = null;
                                Animation = MANAGER.GetMotionStudy(m_sBO_TASK_RNDR_ANIM_VIEW);
                                if (Animation == null)
                                {
                                    ErrorOut("Render_Task_Error : Document does not contain Animation." , m_sErrorFilePath);
                                }
                                else
                                {
                                    bRet = MANAGER.ActivateMotionStudy(m_sBO_TASK_RNDR_ANIM_VIEW);
                                    ErrorOut("Render_Task : Activate View - " + MotionStudyNames[iCount] + " # " + bRet.ToString(),m_sErrorFilePath);

                                    //save model as AVI to destination
                                    status = Animation.SaveToAVI(m_sBO_TASK_RNDR_AVI_NAME, AVIParameter);
                                    ErrorOut("Render_Task : SaveToAVI # " + status.ToString(), m_sErrorFilePath);
                                    //wait until the AVI creation is done because this can take a while
                                    Animation.IsPlaying();
                                    while (Animation.IsPlaying() == true)
                                    {
                                        if (!Animation.IsPlaying())
                                        {
                                            bAborted = true;
                                        }
                                    }
                                    ErrorOut("Render_Task : Completed.", m_sErrorFilePath);
                                    Animation = null;
                                }
                            }
                        }
                        AVIParameter = null;
                        // When bAborted is set, status is forced to true whatever SaveToAVI
                        // returned, and the document is closed by its file name.
                        if (bAborted)
                        {
                            status = true;
                            swApp.CloseDoc(m_sBO_TASK_FILE_NAME);
                        }
                        Part = null;
                    }
                    // With cleanup on, the document is closed and the application exited first;
                    // then the working folder's .sld* files are deleted, and the folder is removed
                    // only if DeleteAllFiles reported true.
                    if (m_sBO_TASK_DELETE_TEMP_FILES == "1")
                    {
                        swApp.CloseDoc(m_sBO_TASK_FILE_NAME);
                        swApp.ExitApp();
                        swApp = null;

                        //Delete all the created files as we have left nothing behind
                        m_bStatus = DeleteAllFiles(m_sBO_TASK_FLDR_2B_DEL, "*.sld*");

                        CheckAPIResult(m_lStatus, "Render_Task : Files Delete");
                        if (m_bStatus)
                        {
                            Directory.Delete(m_sBO_TASK_FLDR_2B_DEL, true);
                        }
                        CheckAPIResult(m_lStatus, "Render_Task : Folder Delete");
                    }
                    ErrorOut("Render_Task : Task Finished.",m_sErrorFilePath);
                    // Without cleanup the application is exited here; with cleanup it was already
                    // exited, so swApp is null and this is skipped.
                    if (swApp != null)
                    {
                        swApp.ExitApp();
                        swApp = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including parse errors from the settings, is reported through
                // returnedErrString and the log, and the application is exited if it is still
                // held; status keeps whatever value it had.
                returnedErrString = ex.Message + " in RunSolidWorksRenderAnimationTask.";
                ErrorOut("Render_Task_Error : " + returnedErrString, m_sErrorFilePath);
                if (swApp != null)
                {
                    swApp.ExitApp();
                    swApp = null;
                }
            }
            return status;
        }

        /// <summary>
        /// Split path Function
        /// </summary>
        public bool SplitPath(string sFile, ref string sPath, ref string sLongFileName)
        {
            bool status = false;
            // GetDirectoryName returns no trailing separator: C:\out\clip.avi gives C:\out and
            // clip.avi. It returns null for a root path or a null input, which makes the result
            // false.
            sPath = System.IO.Path.GetDirectoryName(sFile);
            sLongFileName = System.IO.Path.GetFileName(sFile);
            if(sPath != null && sLongFileName != null)
            {
                status = true;
            }
            return status;
        }
        /// <summary>
        /// Check if file Exists
        /// </summary>
        public bool FileExists(string sSource)
        {
            // File.Exists gives false rather than throwing for a null, empty or inaccessible path.
            return File.Exists(sSource);
        }

        /// <summary>
        /// Force Delete Files specified
        /// </summary>
        public bool DeleteAllFiles(string sFolder, string sPattern = "*.sld*")
        {
            // Lists the matching files first and then deletes each one; a missing folder or a
            // failed delete throws, so whenever the method returns, it returns true. The pattern
            // matches any extension that starts with sld.
            Directory.EnumerateFiles(sFolder, sPattern)
                .ToList()
                .ForEach(x =>File.Delete(x));
            return true;
        }

        /// <summary>
        /// Load AddIn in SldWorks
        /// </summary>
        private long Load_AddIN(string sDllFileName)
        {
            // Returns LoadAddIn's code unchanged; codes 0 and 2 skip logging, -1 and 1 log an
            // unknown-error line, and any other code is returned without a message.
            long status = 0;
            // Load the addin
            status = swApp.LoadAddIn(sDllFileName);
            //Check for success
            if (status != 0 & status != 2)
            {
                switch (status)
                {
                    case -1:
                        ErrorOut(sDllFileName + " Not Loaded: unknown error.", m_sErrorFilePath); break;
                    case 1:
                        ErrorOut(sDllFileName + " Not Loaded: unknown error.", m_sErrorFilePath); break;
                    case 2:
                        ErrorOut(sDllFileName + " Not Loaded: already loaded.", m_sErrorFilePath); break;
                    default:
                        break;
                }
            }

            return status;
        }
        /// <summary>
        /// Load Animator AddIn
        /// </summary>
        private object Check_n_LoadAnimAddIN()
        {
            // Looks up the add-in object, loads the animator DLL only if the lookup gave null, and
            // repeats the lookup only when loading returned 0; otherwise the null result is
            // returned.
            object functionReturnValue = null;
            functionReturnValue = swApp.GetAddInObject("AnimatorManager.AnimatorManager");
            if (functionReturnValue == null && Load_AddIN(m_sAnim_PATH) == 0)
            {
                functionReturnValue = swApp.GetAddInObject("AnimatorManager.AnimatorManager");
            }
            return functionReturnValue;
        }
        private void ErrorOut(string sErrorStr, string sErrorFilePath)
        {
            // Re-enables the warning logger before each message, so every call is written to the
            // path set by SetErrorFilePath.
            m_warningLogger.IsEnabled = true;
            m_warningLogger.Log(sErrorStr);
        }

        private string GetDirectory(string sPath)
        {
            string functionReturnValue = null;
            // Keeps everything up to and including the last backslash: C:\tmp\job\ stays
            // C:\tmp\job\, and C:\tmp\job gives C:\tmp\. With no separator the index is -1 and the
            // result is empty; a null path throws.
            functionReturnValue = sPath.Substring(0, sPath.LastIndexOfAny(new[] { '\\', Path.DirectorySeparatorChar }) + 1);
            return functionReturnValue;
        }

        private bool CleanUP(bool bExitApp)
        {
            // Requires swApp to be set when bExitApp is true; the application is exited and the
            // reference dropped only in that case, and the method always returns true.
            if (bExitApp)
            {
                swApp.ExitApp();
                swApp = null;
            }
            return true;

        }
        private void CheckAPIResult(long lResult, string sAppend = "")
        {
            // Logs only for a result of 0; the description stays null, so the line is the prefix
            // followed by sAppend.
            if (lResult == 0)
            {
                string sExitCodeDescription = null;
                ErrorOut("API_Msg : " + sAppend + sExitCodeDescription, m_sErrorFilePath);
            }
        }
    }
}
