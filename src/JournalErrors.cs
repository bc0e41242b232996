/*
 * Writes comparison failures and section headers into a SolidWorks macro journal, or appends
 * comparison failures to a plain text file. Both journal writers first attach to SolidWorks by
 * process ID when MultiSession is set. If that yields nothing, they fall back to
 * modMainClassMod.CreateSWObject, then send every line through RecordLine. A whereAmI marker
 * records the current stage so the catch block can choose its reaction. A failure while attaching
 * ends the call quietly. A failure while writing surfaces a message box or a trace log entry.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace swBackOfficeTask
{
    internal static class JournalErrors
    {

        //===============================================================
        public static void ErrorToJournal(ref string PropertyType, ref object Property_Renamed, ref object PropertyBaseLine, ref string strRet, ref string unit, ref int glbProcessID, ref bool MultiSession, ref string Msg)
        {
            // Delegates to the full overload with an empty Text, so a "Pixel Compare" entry
            // written through this path ends with trailing spaces after the unit.
            string Text = "";
            ErrorToJournal(ref PropertyType, ref Property_Renamed, ref PropertyBaseLine, ref strRet, ref unit, ref glbProcessID, ref MultiSession, ref Msg, ref Text);
        }

        //===============================================================
        public static void ErrorToJournal(ref string PropertyType, ref object Property_Renamed, ref object PropertyBaseLine, ref string strRet, ref string unit, ref int glbProcessID, ref bool MultiSession, ref string Msg, ref string Text)
        {
            // whereAmI must be set before any call that can throw, because the catch switch
            // rethrows for any stage it does not recognise.
            string whereAmI = null;
            dynamic objSwApp = null;

            try
            {
                whereAmI = "Err_ErrorToJournal";
                var oSWMain = new modMainClassMod();

                //  connect to the solidworks if multisession

                if (MultiSession)
                {
                    // The marker is switched only around MyCreateObj, so an exception from
                    // CreateSWObject or RecordLine is still treated as a write failure.
                    whereAmI = "Err_MyCreateObject";
                    objSwApp = modMainClassMod.MyCreateObj(glbProcessID);
                    whereAmI = "Err_ErrorToJournal";
                }


                // Covers both the single-session case and a multi-session lookup that returned
                // null.
                if (objSwApp == null)
                    objSwApp = oSWMain.CreateSWObject(false);

                objSwApp.RecordLine("");

                objSwApp.RecordLine(Msg + PropertyType);

                // IndexOf returns -1 when absent, so adding 1 gives zero only when "Pixel Compare"
                // does not occur (case-sensitive) anywhere in PropertyType.
                if ((PropertyType.IndexOf("Pixel Compare") + 1) != 0)
                {
                    // Pixel comparisons record a single line with the result, unit and
                    // caller-supplied Text instead of New/BaseLine values.
                    objSwApp.RecordLine("'*** " + strRet + "    " + unit + "    " + Text);
                    objSwApp.RecordLine("");
                }
                else
                {
                    objSwApp.RecordLine("'*** " + strRet);
                    // A null Property_Renamed or PropertyBaseLine throws here and is reported
                    // through the write-failure branch, leaving a partly written entry in the
                    // journal.
                    objSwApp.RecordLine("'*** New = " + Property_Renamed.ToString() + " " + unit);
                    objSwApp.RecordLine("'*** BaseLine = " + PropertyBaseLine.ToString() + " " + unit);
                    objSwApp.RecordLine("");
                }

                return;
            }
            catch (Exception ex)
            {
                switch (whereAmI)
                {
                    case "Err_ErrorToJournal":
                        {
                            // Failures while writing show the exception's message in a modal box,
                            // which halts an unattended batch until someone dismisses it.
                            MessageBox.Show(ex.Message);
                            break;
                        }

                    // Reaching this branch skips everything after MyCreateObj, so nothing is
                    // recorded for this call.
                    case "Err_MyCreateObject":
                        {
                            objSwApp = null;   //  Don't update here is we are using an existing session
                            break;
                        }

                    default:
                        {
                            throw ;
                        }
                }
            }
            finally
            {
            }

            return;
        }

        //===============================================================
        public static void ErrorToJournal2(ref string PropertyType, ref string Property_Renamed, ref string PropertyBaseLine, ref string strRet, ref string unit, ref string JournFile, ref string Msg)
        {
            // Same entry layout as the non-pixel branch above, but appended to the text file at
            // JournFile instead of recorded through SolidWorks.
            short iTextFile = 0;
            try
            {
                // FreeFile hands out the next unused VB file number, which every later FileSystem
                // call must use.
                iTextFile = (short)FileSystem.FreeFile();
                FileSystem.FileOpen(iTextFile, JournFile, OpenMode.Append, OpenAccess.Default, OpenShare.Default, -1);

                FileSystem.PrintLine(iTextFile, "");
                FileSystem.PrintLine(iTextFile, Msg + PropertyType);
                FileSystem.PrintLine(iTextFile, "'*** " + strRet);
                FileSystem.PrintLine(iTextFile, "'*** New = " + Property_Renamed.ToString() + " " + unit);
                FileSystem.PrintLine(iTextFile, "'*** BaseLine = " + PropertyBaseLine.ToString() + " " + unit);
                FileSystem.PrintLine(iTextFile, "");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Closing in finally releases the file number even when opening or writing fails.
                FileSystem.FileClose(iTextFile);
            }

            return;
        }

        //===============================================================
        public static void InfoHeaderToJournal(ref int glbProcessID, ref bool MultiSession)
        {
            string Header;
            Header = "Information (ST)";
            // Header is copied to a local because MessageHeaderToJournal takes it by ref.
            MessageHeaderToJournal(ref Header, ref glbProcessID, ref MultiSession);
        }

        //===============================================================
        public static void WarningHeaderToJournal(ref int glbProcessID, ref bool MultiSession)
        {
            string Header;
            Header = "Warning (ST)";
            MessageHeaderToJournal(ref Header, ref glbProcessID, ref MultiSession);
        }
        //===============================================================
        public static void MessageHeaderToJournal(ref string Header, ref int glbProcessID, ref bool MultiSession)
        {
            string whereAmI = null;

            dynamic objSwApp = null;
            // Created outside the try so the catch block can still reach WriteTraceLog.
            var oSWMain = new modMainClassMod();
            try
            {
                whereAmI = "Err_ErrorToJournal";
                string strHeader = null;
                short i = 0;

                //  connect to the solidworks if multisession

                if (MultiSession)
                {
                    whereAmI = "Err_MyCreateObject";
                    objSwApp = modMainClassMod.MyCreateObj(glbProcessID);
                    whereAmI = "Err_ErrorToJournal";
                }


                if (objSwApp == null)
                    objSwApp = oSWMain.CreateSWObject(false);

                //    '    Add a header to the journal file
                strHeader = "'   ";
                // Headers longer than 45 characters, the width of the dashes, get no padding and
                // start right after the prefix.
                if ((Header == null ? 0 : Header.Length) <= 45)
                {
                    // Pads 23 minus half the length (integer division) to centre the text under
                    // the 45 dashes. For "Warning (ST)", 12 characters give 23 - 6 = 17 spaces.
                    // For "Information (ST)", 16 characters give 15 spaces. A null header gets 23
                    // spaces and nothing after them.
                    for (i = 1; i <= (short)(23 - (Header == null ? 0 : Header.Length) / 2); i++)
                        strHeader = strHeader + " ";
                }

                strHeader = strHeader + Header;
                objSwApp.RecordLine("");
                objSwApp.RecordLine("'   ---------------------------------------------");
                objSwApp.RecordLine(strHeader);
                objSwApp.RecordLine("'   ---------------------------------------------");

                return;
            }
            catch
            {
                switch (whereAmI)
                {
                    case "Err_ErrorToJournal":
                        {
                            // Unlike ErrorToJournal, write failures here go to the trace log
                            // rather than a message box, using the description held by the VB Err
                            // object.
                            var sErrMessage = string.Format("MessageHeaderToJournal Failed:  {0}", Microsoft.VisualBasic.Information.Err().Description);
                            oSWMain.WriteTraceLog(ref sErrMessage);
                            break;
                        }

                    case "Err_MyCreateObject":
                        {
                            objSwApp = null;   //  Don't update here is we are using an existing session
                            break;
                        }

                    default:
                        {
                            throw ;
                        }
                }
            }
            finally
            {
            }

            return;
        }
    }
}
