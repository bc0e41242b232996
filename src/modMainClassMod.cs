/*
 * Gathers Win32 GDI, user32, kernel32, ole32 and shell32 P/Invoke declarations with their
 * constants, together with instance helpers for the add-in. WriteTraceLog appends messages to a
 * log file and is used by the enum loader. BrowseForFolder drives the shell folder dialog through
 * SHBrowseForFolder and SHGetPathFromIDList. CreateSWObject and CreateSWDMObject obtain COM
 * application objects and return null or propagate failures as noted below. SplitPath and Trim2
 * are string utilities that swallow exceptions and report failure through their return values.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swdocumentmgr;

namespace swBackOfficeTask
{
    public class modMainClassMod
    {
        /// <summary>
        /// Laid out in the GUID field order. Data4 is null in a default instance until Initialize
        /// allocates its eight bytes.
        /// </summary>
        public struct uGUID
        {
            public int Data1;
            public short Data2;
            public short Data3;
            public Byte[] Data4;
            public void Initialize()
            {
                Data4 = new byte[8];
            }
        }
        // VB-style Right()
        public static class SimulateRight
        {
            public static string Right(string expression, int length)
            {
                if (string.IsNullOrEmpty(expression)) return string.Empty;
                if (length >= expression.Length) return expression;
                return expression.Substring(expression.Length - length);
            }
        }
        /// <summary>
        /// Raster operation codes for the dwRop argument of BitBlt and StretchBlt.
        /// </summary>
        public const int SRCAND = 8913094;
        public const int SRCCOPY = 13369376;
        public const int SRCERASE = 4457256;
        public const int SRCINVERT = 6684742;
        public const int SRCPAINT = 15597702;

        /// <summary>
        /// Window handles, GDI handles and device contexts are carried as int in these
        /// declarations.
        /// </summary>
        [DllImport("gdi32", EntryPoint = "GetObjectA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int GetObjectA(int hObject, int nCount, ref byte lpObject);

        [DllImport("gdi32", EntryPoint = "DeleteObject", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int DeleteObject(int hObject);

        [DllImport("gdi32", EntryPoint = "CreateCompatibleDC", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int CreateCompatibleDC(int hdc);

        [DllImport("gdi32", EntryPoint = "DeleteDC", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int DeleteDC(int hdc);

        [DllImport("gdi32", EntryPoint = "SelectObject", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int SelectObject(int hdc, int hObject);

        /// <summary>
        /// LoadImage takes IMAGE_BITMAP as its type argument and LR_LOADFROMFILE as a load flag, so
        /// that lpsz is read as a file path.
        /// </summary>
        public const short IMAGE_BITMAP = 0;
        public const short LR_LOADFROMFILE = 16;
        [DllImport("user32", EntryPoint= "LoadImageA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int LoadImage(int hInst, string lpsz, int un1, int n1, int n2, int un2);

        [DllImport("gdi32", EntryPoint = "CreateCompatibleBitmap", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int CreateCompatibleBitmap(int hdc, int nWidth, int nHeight);

        [DllImport("gdi32", EntryPoint = "StretchBlt", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int StretchBlt(int hdc, int x, int y, int nWidth, int nHeight, int hSrcDC, int xSrc, int ySrc, int nSrcWidth, int nSrcHeight, int dwRop);

        [DllImport("user32", EntryPoint = "GetDC", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int GetDC(int hwnd);

        [DllImport("user32", EntryPoint = "GetWindowDC", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int GetWindowDC(int hwnd);

        [DllImport("gdi32", EntryPoint = "BitBlt", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int BitBlt(int hDestDC, int x, int y, int nWidth, int nHeight, int hSrcDC, int xSrc, int ySrc, int dwRop);

        [DllImport("user32", EntryPoint = "GetParent", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int GetParent(int hwnd);

        /// <summary>
        /// Relationship codes for GetWindow's wCmd argument.
        /// </summary>
        public const short GW_CHILD = 5;
        public const short GW_HWNDPREV = 3;
        public const short GW_HWNDNEXT = 2;
        public const short GW_HWNDLAST = 1;
        [DllImport("user32", EntryPoint = "GetWindow", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int GetWindow(int hwnd, int wCmd);

        [DllImport("user32", EntryPoint = "GetWindowTextA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int GetWindowText(int hwnd, string lpString, int CCh);

        [DllImport("user32", EntryPoint = "SetActiveWindow", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern short SetActiveWindow(int hwnd);

        [DllImport("user32", EntryPoint = "SetFocus", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int SetFocus(int hwnd);

        [DllImport("user32", EntryPoint = "MoveWindow", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int MoveWindow(int hwnd, int x, int y, int nWidth, int nHeight, int bRepaint);

        [DllImport("user32", EntryPoint = "GetCursorPos", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern void GetCursorPos(ref POINTAPI p);

        [DllImport("user32", EntryPoint = "SetCursorPos", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int SetCursorPos(int x, int y);

        [DllImport("kernel32", EntryPoint = "GetModuleFileNameA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int GetModuleFileName(int hModule, string lpFileName, int nSize);

        public const short MAX_PATH = 1024;

        [DllImport("user32", EntryPoint = "GetWindowRect", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int GetWindowRect(int hwnd, ref RECT lpRect);

        /// <summary>
        /// The native entry point takes a process id and returns a COM object, which is marshalled
        /// here as object.
        /// </summary>
        [DllImport("swutils.dll", EntryPoint = "GetSolidWorksObjByPID", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern object MyCreateObj(int ProcId);

        /// <summary>
        /// Copies ByteLen bytes from pSource to pDest. Callers pass the first element of a byte
        /// array or struct buffer by reference.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "RtlMoveMemory", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern void CopyMemory(ref Byte pDest, ref Byte pSource, int ByteLen);

        /// <summary>
        /// Well-known COM interface IDs, safety option flags and HRESULT failure codes, the codes
        /// held as signed 32-bit values.
        /// </summary>
        public const string IID_IDispatch = "{00020400-0000-0000-C000-000000000046}";
        public const string IID_IPersistStorage = "{0000010A-0000-0000-C000-000000000046}";
        public const string IID_IPersistStream = "{00000109-0000-0000-C000-000000000046}";
        public const string IID_IPersistPropertyBag = "{37D84F60-42CB-11CE-8135-00AA004BB851}";
        public const short INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x1;
        public const short INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x2;
        public const int E_NOINTERFACE = -2147467262;
        public const int E_FAIL = -2147467259;
        public const short MAX_GUIDLEN = 40;

        [DllImport("ole32.dll", EntryPoint = "StringFromGUID2", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int StringFromGUID2(ref string rguid, int lpstrClsId, short cbMax);

        /// <summary>
        /// Within this class, only Main_Renamed writes these flags, setting both to true.
        /// </summary>
        public bool m_fSafeForScripting;
        public bool m_fSafeForInitializing;

        public void Main_Renamed() {
            m_fSafeForScripting = true;
            m_fSafeForInitializing = true;
        }

        /// <summary>
        /// Each call opens, appends one line and closes, so nothing stays open between messages.
        /// The rooted path "\TraceLog.log" resolves to the root of the current drive.
        /// FileSystem.WriteLine writes a string in quotation marks, as VB's Write # does.
        /// </summary>
        public void WriteTraceLog(ref string message)
        {
            string @out = null;
            short cb = 0;
			@out = "\\TraceLog.log";
            cb = Convert.ToInt16(FileSystem.FreeFile());
            FileSystem.FileOpen(cb, @out, OpenMode.Append, OpenAccess.Default, OpenShare.Default, -1);
            FileSystem.WriteLine(cb, message);
            FileSystem.FileClose(cb);
        }

        [DllImport("shell32.dll", EntryPoint = "SHGetPathFromIDListA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int SHGetPathFromIDList(int pidl, System.Text.StringBuilder pszPath);

        [DllImport("shell32.dll", EntryPoint = "SHBrowseForFolderA", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int SHBrowseForFolder(ref BROWSEINFO lpBrowseInfo);

        public const short BIF_RETURNONLYFSDIRS = 1;

        /// <summary>
        /// The field order must match the native BROWSEINFO structure, because SHBrowseForFolder
        /// reads it by position.
        /// </summary>
        public struct BROWSEINFO
        {
            public int hOwner;
            public int pidlRoot;
            public string pszDisplayName;
            public string lpszTitle;
            public int ulFlags;
            public int lpfn;
            public int lParam;
            public int iImage;
        }

        public struct ITEMIDLIST
        {
            public SHITEMID mkid;
        }

        public struct POINTAPI
        {
            public int x;
            public int y;
        }

        public struct RECT
        {
            public int Left_Renamed;
            public int Top;
            public int Right_Renamed;
            public int Bottom;
        }

        public struct SHITEMID
        {
            public int cb;
            public byte abID;
        }

        /// <summary>
        /// Shows the shell folder dialog and converts the returned item list into a path string. If
        /// the user cancels, pidl is 0, the buffer stays empty, and freeing a zero pointer does
        /// nothing, so the result is an empty string.
        /// </summary>
        public string BrowseForFolder(ref object szPrompt)
        {
            BROWSEINFO udtBI = default(BROWSEINFO);
            System.Text.StringBuilder lpBuffer = null;

            // The buffer holds 512 characters so the shell has room to write the path. A cancelled
            // dialog leaves it empty.
            lpBuffer = new System.Text.StringBuilder(512);
            // szPrompt is passed by ref, so the caller's variable now holds the string form of the
            // prompt.
            szPrompt = Convert.ToString(szPrompt);
            udtBI.hOwner = 0;
            udtBI.pidlRoot = 0;
            udtBI.lpszTitle = szPrompt.ToString();
            // Limits the dialog to folders in the file system.
            udtBI.ulFlags = modMainClassMod.BIF_RETURNONLYFSDIRS;
            int pidl = modMainClassMod.SHBrowseForFolder(ref udtBI);
            modMainClassMod.SHGetPathFromIDList(pidl, lpBuffer);
            // The shell allocates the item list with the task allocator; the caller frees it.
            Marshal.FreeCoTaskMem(new IntPtr(pidl));

            // Trimming removes only spaces, not the unused capacity of the StringBuilder.
            return lpBuffer.ToString().Trim(' ');
        }

        /// <summary>
        /// The executable path is lowercased and searched for a "\geometry\" folder. For
        /// "c:\apps\geometry\bin\x.exe", index is 8, which gives the check path
        /// "c:\apps\application\designstar.exe". If that file exists, the other ProgID is created.
        /// Otherwise a SldWorks instance is used, and checkExisting decides whether a running
        /// instance is tried first.
        /// </summary>
        public object CreateSWObject(bool checkExisting = false)
        {
            object functionReturnValue = null;
            string appPath = null;
            appPath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            bool bFlag = false;
            bFlag = false;
    
            appPath = appPath.ToLower();
            int index = 0;
            index = appPath.IndexOf("\\geometry\\") + 1;
            if ((index > 0)) {
                if ((System.IO.File.Exists(appPath.Substring(0, index) + "application\\designstar.exe")))
                    bFlag = true;
            }
            if ((bFlag)) {
                functionReturnValue = Interaction.CreateObject("DesignStar2007.Application");
            } else {
                if ((checkExisting)) {
                    object swApp = null;
                    swApp = null;
                    try {
                        // GetObject with a null path attaches to a running instance. Its failure
                        // is swallowed, so swApp stays null and a new instance is created below.
                        swApp = Microsoft.VisualBasic.Interaction.GetObject(null, "SldWorks.Application");
                    } catch {
                    }

                    if (swApp == null) {
                        functionReturnValue = Interaction.CreateObject("SldWorks.Application");
                    } else {
                        functionReturnValue = swApp;
                    }
                } else {
                    functionReturnValue = Interaction.CreateObject("SldWorks.Application");
                }
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Creates the COM class with this CLSID, casts it to the Document Manager class factory
        /// and asks it for an application object, passing the key that SwVersion supplies. Any
        /// failure along the way returns null.
        /// </summary>
        public SwDMApplication CreateSWDMObject()
        {
            SwDMClassFactory classFactory = null;
            try {
                classFactory = (SwDMClassFactory)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00AB5D8D-2B8F-416B-9761-92FACC8872BE")));
                return classFactory.GetApplication(SwVersion.SwDocumentManagerLicenseKey());
            } catch  {
            }
            return null;
        }

        /// <summary>
        /// The path is first made absolute against the current directory. For "parts\a.txt" with
        /// current directory C:\w, the results are "C:\w\parts", "a" and ".txt", with the extension
        /// keeping its dot. An exception returns false, and any output not yet assigned keeps its
        /// old value.
        /// </summary>
        public bool SplitPath(ref string inPath, ref string outDir, ref string OutFileName, ref string outFileExt)
        {
            bool functionReturnValue = false;
            try {
                functionReturnValue = false;
                string sNameExt = null;

                sNameExt = System.IO.Path.GetFullPath(inPath);
                outDir = System.IO.Path.GetDirectoryName(sNameExt);
                OutFileName = System.IO.Path.GetFileNameWithoutExtension(sNameExt);
                outFileExt = System.IO.Path.GetExtension(sNameExt);
                functionReturnValue = true;
            } catch  {
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Removes characters outside codes 33 to 127 from both ends, such as control characters,
        /// spaces and non-ASCII characters. " \tabc\r\n" becomes "abc". Null input, or input made
        /// only of such characters, makes indexing throw, and the catch returns null.
        /// </summary>
        public string Trim2(ref string inString)
        {
            string functionReturnValue = null;
            try {
                string tempStr = null;

                tempStr = inString.Trim(' ');

                // Right(tempStr, 1)[0] is the last character; removed characters are dropped one
                // at a time from the end.
                while (Convert.ToInt32(SimulateRight.Right(tempStr, 1)[0]) < 33 || Convert.ToInt32(SimulateRight.Right(tempStr, 1)[0]) > 127)
                {
                    tempStr = tempStr.Substring(0, (tempStr == null ? 0 : tempStr.Length) - 1);
                }

                while (Convert.ToInt32(tempStr[0]) < 33 || Convert.ToInt32(tempStr[0]) > 127)
                {
                    // Right(s, Length - 1) drops the first character, and spaces exposed at the
                    // front are trimmed on each pass.
                    tempStr = SimulateRight.Right(tempStr, (tempStr == null ? 0 : tempStr.Length) - 1);
                    tempStr = tempStr.Trim(' ');
                }

                functionReturnValue = tempStr;
            } catch  {
            }
            return functionReturnValue;
        }
    }
}
