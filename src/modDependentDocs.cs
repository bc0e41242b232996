/*
 * Copies a SolidWorks document and each existing file it depends on, recursively, into the folder
 * of the destination path, creating that folder first when it is missing. CopySWDependencies
 * drives the walk, using ExtractNameUsingSlash to split names from paths and
 * CreateNonExistingFolder to build missing folders. A caller-owned Hashtable keyed by lower-cased
 * source paths is shared through the recursion so each source is copied at most once.
 */
using System;
using System.Collections;
using System.Linq;
using System.IO;
using System.Management;
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace swBackOfficeTask
{
    class modDependentDocs
    {
        public bool CopySWDependencies(ref string CopyFromFilePath, ref string CopyToFilePath, ref Hashtable AlreadyCopiedFilesDict)
        {
            bool CopySWDependenciesRet = false;
            SolidWorks.Interop.sldworks.SldWorks SWApp = default(SolidWorks.Interop.sldworks.SldWorks);
            modMainClassMod cSWUtils = new modMainClassMod();
            try
            {
                Int16 I = 0;
                Int16 DepCount = 0;
                string[] Dependencies = null;
                string DepFilePath = null;
                string LocalDir = null;
                LocalDir = "";
                string DestDir = null;
                string FileName = null;
                CopySWDependenciesRet = false;
                // Lets pending window messages run so the UI keeps responding during a long
                // recursive copy.
                Application.DoEvents();
                // Lower-casing makes the Hashtable lookup match paths that differ only in letter
                // case.
                CopyFromFilePath = CopyFromFilePath.ToLower();
                CopyToFilePath = CopyToFilePath.ToLower();
                FileName = ExtractNameUsingSlash(ref CopyToFilePath);

                // Cuts the file name off and keeps the trailing backslash, e.g. "c:\out\p.sldprt"
                // gives "c:\out\".
                DestDir = CopyToFilePath.Substring(0, (CopyToFilePath == null ? 0 : CopyToFilePath.Length) - (FileName == null ? 0 : FileName.Length));

                if (!Directory.Exists(DestDir))
                {
                    CreateNonExistingFolder(ref DestDir);
                }
                // A source already in the table counts as success, so shared or circular
                // dependencies end here.
                if (AlreadyCopiedFilesDict.Contains(CopyFromFilePath))
                {
                    return true;
                }
                File.Copy(CopyFromFilePath, CopyToFilePath, true);

                // Recorded before recursing, so a dependency that refers back to this file is
                // skipped.
                AlreadyCopiedFilesDict.Add(CopyFromFilePath, true);
                SWApp = (SolidWorks.Interop.sldworks.SldWorks)cSWUtils.CreateSWObject(false);

                SWApp.SetCurrentWorkingDirectory(LocalDir);

                // A count above 32767 makes Convert.ToInt16 throw, which lands in the catch and
                // returns false.
                DepCount = Convert.ToInt16(SWApp.GetDocumentDependenciesCount(CopyFromFilePath, 1, 1));
                Dependencies = (string[])SWApp.GetDocumentDependencies2(CopyFromFilePath, true, true, false);

                SWApp = null;
                // Steps two at a time and reads only the odd indexes of Dependencies as full
                // paths.
                for (I = 0; I <= (DepCount - 1); I += 2)
                {
                    DepFilePath = Dependencies[I + 1];
                    if (File.Exists(DepFilePath))
                    {
                        // Every dependency goes flat into the same DestDir, whatever its source
                        // folder.
                        string copyToAssemblyDependencyFilePath = DestDir + "" + ExtractNameUsingSlash(ref DepFilePath);
                        // The first failing dependency stops the loop and returns false up the
                        // whole recursion.
                        if (!CopySWDependencies(ref DepFilePath, ref copyToAssemblyDependencyFilePath, ref AlreadyCopiedFilesDict))
                        {
                            SWApp = null;
                            return CopySWDependenciesRet;
                        }
                    }
                }
                CopySWDependenciesRet = true;
                return CopySWDependenciesRet;
            }
            catch
            {
                // The failure is logged from the VB Err object and the method falls through to
                // return false.
                string strmsg = "****    " + Information.Err().Number.ToString() + "  " + Information.Err().Description;
                cSWUtils.WriteTraceLog(ref strmsg);
            }

            SWApp = null;
            return CopySWDependenciesRet;
        }

        public string ExtractNameUsingSlash(ref string PathandName)
        {
            string ExtractNameUsingSlashRet = null;
            ExtractNameUsingSlashRet = "";
            int i = 0;
            // Scans backward, prepending characters until a backslash: "c:\a\b.sldprt" gives
            // "b.sldprt", a path with no backslash is returned whole, and null gives "".
            for (i = (PathandName == null ? 0 : PathandName.Length); i >= 1; i += -1)
            {
                if (PathandName.Substring(i - 1, 1) == @"\")
                {
                    break;
                }
                ExtractNameUsingSlashRet = PathandName.Substring(i - 1, 1) + ExtractNameUsingSlashRet;
            }
            return ExtractNameUsingSlashRet;
        }

        public static bool CreateNonExistingFolder(ref string tmpFolder)
        {
            bool ret = false;
            try
            {
                string[] BaseFolderArray = default(string[]);
                Int16 N = 0;
                Int16 i = 0;
                BaseFolderArray = tmpFolder.Split('\\');
                N = Convert.ToInt16(Information.UBound(BaseFolderArray, 1));
                // For a UNC path "\\srv\share\dir\" the split gives "", "", "srv", "share", "dir",
                // "", so index 4 is the first folder below the share; otherwise index 1 follows
                // the drive.
                if (tmpFolder.Substring(0, 2) == @"\\")
                {
                    i = 4;
                }
                else
                {
                    i = 1;
                }
                string MakeFolder = null;
                Int16 Cntr = 0;
                //Skip the root: C:\
                MakeFolder = tmpFolder.Substring(0, tmpFolder.IndexOf(@"\" + BaseFolderArray[i]) + 1 - 1);
                Cntr = i;
                for (Cntr = i; Cntr <= N; Cntr++)
                {
                    //Folder Paths
                    MakeFolder = MakeFolder + @"\" + BaseFolderArray[Cntr];
                    // Empty segments, such as the one after a trailing backslash, are skipped.
                    if (!Directory.Exists(MakeFolder) && !string.IsNullOrEmpty(BaseFolderArray[Cntr]))
                    {
                        Directory.CreateDirectory(MakeFolder);
                    }
                }
                ret = true;
            }
            catch
            {

            }
            // Any exception is swallowed and reported only as false.
            return ret;
        }
    }
}
