/*
 * Reads one named enum block from the swconst.bas sample file and fills a Hashtable with
 * value-to-name pairs. LoadSWEnum looks for the file under SWPath first, then under SWPath's
 * grandparent folder, and logs through modMainClassMod.WriteTraceLog when neither exists. It uses
 * SimulateVal.Val to read each value and SimulateRight.Right to drop leading tabs. It returns a
 * boxed 0 when the file was read and 1 when it was missing or reading threw. SimulateDateDiff is a
 * separate helper that nothing in this file calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualBasic;

namespace swBackOfficeTask
{
    // Loads enum values and names from swconst.bas
    static class modGetSWEnum
    {
        /// <summary>
        /// The Hashtable is filled in place with integer values as keys and names as values. A
        /// value that is already a key keeps its first name.
        /// </summary>
        public static object LoadSWEnum(ref Hashtable enumDict, ref string enumStr, ref string SWPath)
        {
            object functionReturnValue = null;
            // This local is named System, so inside this method System.WriteTraceLog means this
            // instance and not the namespace.
            modMainClassMod System = new modMainClassMod();
            // The file number is declared outside the try so that the catch can close the same
            // file.
            short cb = 0;

            try
            {
                string templine = null;
                string parentPath = null;
                string @out = null;
                int P = 0;
                short slashCount = 0;
                
                // FreeFile returns the next unused VB file number, which the open, read and close
                // calls below share.
                cb = Convert.ToInt16(FileSystem.FreeFile());

                // Path two levels above SWPath
                short idx = (short)((SWPath == null ? 0 : SWPath.Length) - 1);
                // The loop scans backwards and stops after the second backslash. For
                // "C:\Prog\SW\bin" it first sets parentPath to "C:\Prog\SW" and then to "C:\Prog".
                // With fewer than two backslashes, parentPath stays null or holds the text before
                // the only backslash.
                for (; idx >= 1; idx--)
                {
                    if (SWPath.Substring(idx - 1, 1) == "\\")
                    {
                        parentPath = SWPath.Substring(0, idx - 1);
                        slashCount = Convert.ToInt16(slashCount + 1);
                    }
                    if (slashCount == 2)
                        idx = 1;
                }
                
                string[] checkPaths = new string[] { 
                    SWPath + "\\samples\\appComm\\swconst.bas", 
                    parentPath + "\\samples\\appComm\\swconst.bas"
                };

                string resolvedPath = null;

                foreach (string path in checkPaths)
                {
                    // Dir returns an empty string when nothing matches, so the first path that
                    // exists wins.
                    if (FileSystem.Dir(path, FileAttribute.Normal) != "")
                    {
                        resolvedPath = path;
                        break;
                    }
                }

                if (resolvedPath != null)
                {
                    FileSystem.FileOpen(cb, resolvedPath, OpenMode.Input, OpenAccess.Default, OpenShare.Default, -1);
                    
                    while (!FileSystem.EOF(cb))
                    {
                        templine = FileSystem.LineInput(cb);
                        
                        // This is a substring test, so the first line that contains enumStr
                        // anywhere starts the block. Scanning goes on after End Enum, and any
                        // later line that contains enumStr starts another block; duplicate keys
                        // from that block are skipped.
                        if (templine.IndexOf(enumStr) + 1 > 0)
                        {
                            // Found the start! Now read until the end.
                            templine = FileSystem.LineInput(cb);
                            // If the file ends before an End Enum line, the next LineInput throws
                            // and the catch returns 1.
                            while (templine.IndexOf("End Enum") + 1 == 0)
                            {
                                if (!string.IsNullOrEmpty(templine))
                                {
                                    // Parsing Logic
                                    P = Convert.ToInt32(Math.Floor(SimulateVal.Val(templine.Substring(2 + templine.IndexOf("=")))));
                                    @out = templine;
                                    
                                    // Cleanup "sw" prefix and whitespace
                                    while (@out.Substring(0, 1) == "\t") 
                                        @out = SimulateRight.Right(@out, @out.Length - 1);
                                    
                                    // The name keeps everything before '=', including the space
                                    // before it. "swFoo = 3" gives "swFoo " here, and "Foo " after
                                    // the prefix check.
                                    @out = @out.Trim(' ').Substring(0, @out.Trim(' ').IndexOf("="));
                                    
                                    if (@out.Substring(0, 2) == "sw") 
                                        @out = @out.Substring(2);
                                        
                                    if (!enumDict.Contains(P))
                                        enumDict.Add(P, @out);
                                }
                                templine = FileSystem.LineInput(cb);
                            }
                        }
                    }
                    // The return is 0 even when enumStr was never found; in that case the
                    // Hashtable is left unchanged.
                    functionReturnValue = 0;
                }
                else
                {
                    string tempStr = "Couldn't find swconst.bas";
                    string tempStr2 = string.Format("Failed to load Dictionary: {0}", enumStr);
                    System.WriteTraceLog(ref tempStr);
                    System.WriteTraceLog(ref tempStr2);
                    functionReturnValue = 1;
                }
                
                // The catch closes the file when an exception is thrown.
                FileSystem.FileClose(cb);
                return functionReturnValue;
            }
            catch
            {
                FileSystem.FileClose(cb);
                string tempStr3 = string.Format("Failed to load Dictionary: {0}", enumStr);
                System.WriteTraceLog(ref tempStr3);
            }
            return 1;
        }
    }

    // VB-style Val()
    public static class SimulateVal
    {
        /// <summary>
        /// Parsing tries ever shorter prefixes and returns the first one that parses as a double.
        /// "12abc" tries "12abc", "12ab" and "12a", then parses "12". Null or empty text, or text
        /// with no numeric prefix, gives 0. double.TryParse uses the current culture's number
        /// format.
        /// </summary>
        public static double Val(string expression)
        {
            if (expression == null) return 0;
            for (int i = expression.Length; i > 0; i--)
            {
                double result;
                if (double.TryParse(expression.Substring(0, i), out result))
                    return result;
            }
            return 0;
        }

        /// <summary>
        /// Other conversions are tried in order: number, then boolean, where true gives -1 as in
        /// VB, then date, which gives its day of the month. Anything else gives 0.
        /// </summary>
        public static double Val(object expression)
        {
             if (expression == null) return 0;
             double result;
             if (double.TryParse(expression.ToString(), out result))
                return result;
             
             bool b;
             if (bool.TryParse(expression.ToString(), out b))
                return b ? -1 : 0;
                
             DateTime dt;
             if (DateTime.TryParse(expression.ToString(), out dt))
                return dt.Day;
             
             return 0;
        }
        
        /// <summary>
        /// A digit character gives its value, for example '7' gives 7; any other character gives 0.
        /// </summary>
        public static int Val(char expression)
        {
            int result;
            if (int.TryParse(expression.ToString(), out result))
                return result;
            return 0;
        }
    }

    // VB-style Right()
    public static class SimulateRight
    {
        /// <summary>
        /// Returns the last length characters. Null or empty input gives an empty string, and a
        /// length of at least the string's length returns the whole string.
        /// </summary>
        public static string Right(string expression, int length)
        {
            if (string.IsNullOrEmpty(expression)) return string.Empty;
            if (length >= expression.Length) return expression;
            return expression.Substring(expression.Length - length);
        }
    }

    // VB-style DateDiff()
    public static class SimulateDateDiff
    {
        public enum DateInterval
        {
            Second
        }

        /// <summary>
        /// Returns the number of whole intervals from startDate to endDate; negative when endDate is
        /// earlier.
        /// </summary>
        public static long DateDiff(DateInterval interval, DateTime startDate, DateTime endDate)
        {
            // The result is in seconds whatever interval is passed. The cast truncates toward
            // zero, so 90.7 seconds gives 90 and -1.5 seconds gives -1.
            return (long)(endDate - startDate).TotalSeconds;
        }
    }
}
