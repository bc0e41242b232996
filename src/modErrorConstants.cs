namespace swBackOfficeTask
{
    /// <summary>
    /// Texts reported back to BackOffice for each document; callers compare and display them as
    /// given, so changing a value changes what reports show and match.
    /// </summary>
    internal static class modErrorConstants
    {
        //--- Success or "no error"
        public const int ERROR_SUCCESS = 0;

        //--- Errors that are reported to BackOffice
        //but have no failure icon.
        public const string ERR_STRING_NO_ERROR = "";

        /// <summary>
        /// Entries without a preceding comment carry their meaning only in the text itself.
        /// </summary>
        public const string ERR_STRING_NO_DISK_SPACE = "No Disk Space";

        //Error Retrieving From Vault
        public const string ERR_STRING_ERROR_RETRIEVING_FROM_VAULT = "Error Retrieving From Vault";
        //Error Retrieving References
        public const string ERR_STRING_ERROR_RETRIEVING_REFS = "Error Retrieving References";
        //Export Failed
        public const string ERR_STRING_EXPORT_FAILED = "Export Failed";
        //Error
        public const string ERR_STRING_INTERNAL_ERROR = "Error";
        //Login Failed
        public const string ERR_STRING_LOGIN_FAILED = "Login to Vault Failed";
        /// <summary>
        /// The Failed2 and Failed3 variants keep distinct texts so separate login failure paths can
        /// be told apart in reports.
        /// </summary>
        public const string ERR_STRING_LOGIN_FAILED2 = "Login to Vault Failed2";
        public const string ERR_STRING_LOGIN_FAILED3 = "Login to Vault Failed3";
        //Print Failed
        public const string ERR_STRING_PRINT_FAILED = "Print Failed";
        //Not Latest
        public const string ERR_STRING_NOT_LATEST = "Not Latest";
        //File is not an CAD file
        public const string ERR_STRING_NOT_SW_DOC = "Non-SolidWorks Document";

        //Already Up-To-Date
        public const string ERR_STRING_ALREADY_UP_TO_DATE = "Already Up To Date";
        //The document is higher version
        public const string ERR_STRING_FUTURE_VERSION = "Future Version";
        /// <summary>
        /// The retrieval, login and other failure texts differ in wording, so each must stay unique
        /// for reports to be matched to a cause.
        /// </summary>
        public const string ERR_STRING_DOC_REV_MISSING = "Revision Missing";
        public const string ERR_STRING_ERROR_RETRIEVING_DOC_FROM_VAULT = "Error Retrieving Document From Vault";
        //The user is not admin user of Vault
        public const string ERR_STRING_NOT_ADMIN_USER = "User Not Admin";
        //Bad Connection to Vault
        public const string ERR_STRING_BAD_CONN_IN_REPLACE_FILE = "Bad Connection to Vault";

        //Other error strings
        public const string ERR_STRING_OPEN_IN_SW_FAILED = "Document failed to open in SolidWorks";
        /// <summary>
        /// These texts are full sentences rather than short labels, and one ends with a period;
        /// keep them as they are if anything matches on the exact text.
        /// </summary>
        public const string ERR_STRING_REOPEN_IN_SW_FAILED = "Document failed to reopen in SolidWorks";
        public const string ERR_STRING_REBUILD_ERROR_ON_SAVE = "Rebuild errors on save.";
        public const string ERR_STRING_DOCUMENT_NOT_FOUND = "Document not found";
        /// <summary>
        /// The text names the swdocumentmgr library as written.
        /// </summary>
        public const string ERR_STRING_NO_DOCUMENT_MANAGER = "Unable to create swdocumentmgr";
        public const string ERR_STRING_NO_DOCUMENT_VERSION = "Document version missing";
        public const string ERR_STRING_NO_SW_VERSION = "SW Version missing";
        public const string ERR_STRING_NO_AUTOUPDATE_BOM = "Unable to set auto-update BOM";
        public const string ERR_STRING_MISSING_REFERENCES = "File is missing references";
        public const string ERR_STRING_READONLY = "File was marked as read only";
        public const string ERR_STRING_FILE_LOCKED = "File was locked by another user";
        public const string ERR_STRING_VIEWONLY = "File has view-only restriction";
    }
}
