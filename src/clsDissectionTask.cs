/*
 * Keeps a SolidWorks application handle and caller-supplied task settings, then sends a command
 * naming a document to that application. SetSolidWorks must run before RunSolidWorks, which
 * otherwise returns false without acting. WarningOut needs SetWarningFilePath called first, since
 * that is where the logger is created.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;


namespace swBackOfficeTask
{
    class clsDissectionTask
    {
        private SldWorks m_swApp = null;

        clsLogger m_debugLogger = null;
        clsLogger m_warningLogger = null;

        private string m_FileName = null;
        private string m_workingDir = null;
        private string m_FilePathName = null;
        private string errorFilePath = null;

        public void SetSolidWorks(ref SolidWorks.Interop.sldworks.ISldWorks objSolidWorks)
        {
            m_swApp = null;
            m_swApp = (SolidWorks.Interop.sldworks.SldWorks)objSolidWorks;

            // This add-in is unloaded on every attach.
            m_swApp.UnloadAddIn("sldmdt.dll");

        }

        public void SetWorkingDirectory(ref string setIn)
        {
            m_workingDir = setIn;
        }

        public void SetTaskFilePathName(ref string setIn)
        {
            m_FilePathName = setIn;
        }

        public void SetWarningFilePath(ref string setIn)
        {
            // An existing logger is reused, so repeated calls only change its path.
            if(m_warningLogger == null)
            {
                m_warningLogger = new clsLogger();
            }
            m_warningLogger.FilePath = setIn;
        }

        private bool WarningOut(ref string warningString)
        {

            return m_warningLogger.Log("Warning: " + warningString);
        }

        public bool RunSolidWorks(string docNameIn, ref string returnedErrString)
        {
            bool retval = false;
            returnedErrString = "";

            if (m_swApp != null)
            {
                // retval becomes true once this call returns, whatever the command itself did.
                m_swApp.Command(5333, docNameIn);
                retval = true;

            }

            return retval;
        }
    }
}
