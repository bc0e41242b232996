/*
 * Writes development log lines to a file in the user's temp folder, but only when a flag read from
 * a current-user registry value is true. The static constructor reads that flag once into a
 * readonly field, so a registry change takes effect only in a new process. WriteLine appends one
 * line per call, and WriteExceptionInfo sends an exception's details through it.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace swBackOfficeTask
{
    public class DevLog
    {
        public static bool isEnabledLogDev { get => m_isEnableLogDev; }
      
        /// <summary>
        /// Writes three lines: the message, the stack trace, then one line joining the message with
        /// the first and second inner exception messages; any deeper inner exceptions are left out.
        /// </summary>
        public static void WriteExceptionInfo(Exception ex) 
        {
            WriteLine("Exception: " + ex.Message);
            WriteLine(ex.StackTrace);
            string info = "Exception : " + ex.Message;
            if (ex.InnerException != null)
            {
                info += " " + ex.InnerException.Message;
                if(ex.InnerException.InnerException != null)
                {
                    info += " " + ex.InnerException.InnerException.Message;
                }
            }
            WriteLine(info);

        }
        /// <summary>
        /// The compiler fills lineNumber with the caller's line, so calling LineNumber() with no
        /// argument returns the line it was called from.
        /// </summary>
        public static int LineNumber([System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
        {
            return lineNumber;
        }
        private static readonly bool m_isEnableLogDev;


        public static bool GetValueLogDev()
        {

            bool isEnableLogDev = false;
            string SubKeyPath = string.Format(@"Software\SolidWorks\SolidWorks {0}\General", "2026");
            Microsoft.Win32.RegistryKey regDevKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(SubKeyPath);

            // OpenSubKey returns null when the subkey does not exist, which leaves logging off.
            if (regDevKey != null)
            {
                try
                {
                    // A missing value converts to false, a number or numeric string is true unless
                    // it is zero, and a value that is neither a boolean nor a number leaves it false.
                    isEnableLogDev = Microsoft.VisualBasic.CompilerServices.Conversions.ToBoolean(regDevKey.GetValue("sldDevLog"));
                }
                catch
                {
                }
                finally
                {
                    // Closing in finally releases the key even when the conversion throws.
                    regDevKey.Close();
                }
            }

            return isEnableLogDev;

        }

        static DevLog()
        {
            m_isEnableLogDev = GetValueLogDev();
        }
        public static bool WriteLine(string inMessage,
                                 bool bLogDateTime = true,
                                 [CallerLineNumber] int lineNumber = 0,
                                 [CallerMemberName] string caller = null)
        {
            try
            {

                if (m_isEnableLogDev == true)
                {
                    
                    // The file is opened in append mode on each call and closed after the line, so
                    // it is not held open between calls.
                    StreamWriter writer = new StreamWriter(Path.GetTempPath() + "TransitionTask.Log", true);
                    if (bLogDateTime == true)
                    {
                        writer.WriteLine(DateTime.Now.ToString() + ",  LineNo: " + lineNumber.ToString() + " , Caller: " + caller + " , MSG: " + inMessage);
                    }
                    else
                    {
                        // Without the prefix, the time runs straight into the message with no
                        // separator.
                        writer.WriteLine(DateTime.Now.ToString() + inMessage);
                    }
                    writer.Close();
                }
                // True is returned even when logging is off; false means writing failed, and the
                // error is shown in a message box rather than rethrown.
                return true;
            }
            catch (Exception offSideContinueExceptionErsults)
            {
                MessageBox.Show(offSideContinueExceptionErsults.Message);
            }
            return false;
        }
    }
}
