/*
 * Applies custom property changes, each given as a pipe-delimited token, to one SolidWorks part,
 * assembly or drawing. The caller first supplies the session, file path, property count and token
 * array through the setters. RunSolidWorksUpdateCustomProp then opens the document by its detected
 * type, loads its configuration count and names into shared fields, and passes tokens one by one
 * to changeCustomProps. That method parses each token, matches its configuration and adds or
 * overwrites the property. It reports through the isValidConfigName field whether a configuration
 * matched, and the run uses that to decide on saving.
 */
using System;
using System.Windows.Forms;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Microsoft.VisualBasic;

namespace swBackOfficeTask
{
    internal class clsUpdateCustomPropTask
    {
        IModelDoc2 Part;
        SldWorks swApp;


        string oldCurrentWorkingDirectory;

        bool isValidConfigName;
        int configCount = 0;
        string[] configNameArray;

        string[] CustomPropTokens;

        private clsLogger m_debugLogger;
        private clsLogger m_warningLogger;
        private string errorFilePath;
        private string finishedFilePath;

        const int ForReading = 1;
        const int ForWriting = 2;
        const int ForAppending = 8;
        const int TristateUseDefault = -2;
        const int TristateTrue = -1;
        const int TristateFalse = 0;

        private string taskFileName;
        private string WorkingDir;
        private string DataDir;
        private string taskFileType;
        private string taskFilePathName;
        private int NumberOfProps;

        private void Class_Initialize_Renamed()
        {
            m_debugLogger = new clsLogger();
            m_warningLogger = new clsLogger();
            m_debugLogger.IsEnabled = false;
            m_warningLogger.IsEnabled = true;

            swApp = null;
        }

        public clsUpdateCustomPropTask()
        {
            Class_Initialize_Renamed();
        }


        public void SetSolidWorks(ref ISldWorks objSolidWorks)
        {
            swApp = null;
            swApp = (SldWorks)objSolidWorks;
        }

        /// <summary>
        /// The path also becomes the warning logger's file, which is where WarningOut messages are
        /// written.
        /// </summary>
        public void SetErrorFilePath(ref string setIn)
        {
            errorFilePath = setIn;
            m_warningLogger.FilePath = errorFilePath;
        }
        public void SetTaskFileName(ref string setIn) { taskFileName = setIn; }
        public void SetTaskFilePathName(ref string setIn) { taskFilePathName = setIn; }
        public void SetTaskFileType(ref string setIn) { taskFileType = setIn; }
        public void SetWorkingDir(ref string setIn) { WorkingDir = setIn; }
        /// <summary>
        /// Only its sign is used: a count of zero or less makes the run return false without
        /// opening the document.
        /// </summary>
        public void SetNumOfcustomProp(ref int setIn) { NumberOfProps = setIn; }
        /// <summary>
        /// Write-only; the array reference itself is kept, so later changes to the caller's array
        /// are seen by the run.
        /// </summary>
        public string[] SetCustom_Prop_Tokens
        {
            set { CustomPropTokens = value; }
        }

        /// <summary>
        /// Adds a fixed prefix and returns the logger's result, which changeCustomProps does not
        /// check.
        /// </summary>
        private bool WarningOut(ref string warningString)
        {
            return m_warningLogger.Log("Custom Props Warning: " + warningString);
        }


        /// <summary>
        /// The document type is taken from docNameIn, but the file opened, saved and closed is
        /// taskFilePathName, so both should refer to the same document. Returns false when no
        /// properties are requested, when anything throws, or when the save fails. It returns true
        /// without saving when no token named a valid configuration.
        /// </summary>
        public bool RunSolidWorksUpdateCustomProp(string docNameIn, ref string returnedErrString)
        {
            bool result = false;

            try
            {
                if (NumberOfProps > 0)
                {
                    int Status = 0;

                    modBOUtilities thisModule = new modBOUtilities();
                    string sFileType = thisModule.GetFileType(docNameIn);

                    // An unrecognised type leaves Part null, so the next call on it throws and the
                    // catch returns false without closing anything; if OpenDoc2 returns null the
                    // run ends the same way.
                    switch (sFileType)
                    {
                        case "SW_PART_TYPE":
                        case "SW_PART_TYPE_OLD":
                            int argWarningArray = 0;
                            Part = (IModelDoc2)swApp.OpenDoc2(taskFilePathName, (int)swDocumentTypes_e.swDocPART, false, false, false, ref argWarningArray);
                            break;
                        case "SW_ASSEMBLY_TYPE":
                        case "SW_ASSEMBLY_TYPE_OLD":
                            int argWarningArray1 = 0;
                            Part = (IModelDoc2)swApp.OpenDoc2(taskFilePathName, (int)swDocumentTypes_e.swDocASSEMBLY, false, false, false, ref argWarningArray1);
                            break;
                        case "SW_DRAWING_TYPE":
                        case "SW_DRAWING_TYPE_OLD":
                            int argWarningArray2 = 0;
                            Part = (IModelDoc2)swApp.OpenDoc2(taskFilePathName, (int)swDocumentTypes_e.swDocDRAWING, false, false, false, ref argWarningArray2);
                            break;
                    }


                    // These shared fields are what changeCustomProps searches when matching a
                    // token's configuration name, so they must be filled before the loop.
                    configCount = Part.GetConfigurationCount();
                    configNameArray = (string[])Part.GetConfigurationNames();

                    // Always reads 50 tokens regardless of NumberOfProps; a shorter token array
                    // throws into the catch, which closes the document unsaved.
                    bool anyValidConfigName = false;
                    for (int i = 0; i < 50; i++)
                    {
                        changeCustomProps(CustomPropTokens[i], Part);
                        // isValidConfigName is reset only for tokens that get parsed, so an empty
                        // or INVALID_TOKEN entry leaves the previous token's value in place, and
                        // the OR keeps any earlier true.
                        anyValidConfigName |= isValidConfigName;
                    }

                    // The document is saved when any token named a valid configuration, so an
                    // invalid token does not discard what the others wrote. A failed save, such as
                    // that of a read-only file, fails the run.
                    int errors = 0, warnings = 0;
                    bool saved = true;
                    if (anyValidConfigName)
                    {
                        saved = Part.Save3((int)swSaveAsOptions_e.swSaveAsOptions_Silent, ref errors, ref warnings);
                    }

                    result = saved;
                    // Clearing Part first means that if CloseDoc throws, the catch finds it null
                    // and does not try to close the document again.
                    Part = null;
                    // The document is closed whether or not it was saved.
                    swApp.CloseDoc(taskFilePathName);
                }
            }
            catch
            {
                // The document opened for this run is closed unsaved.
                if (Part != null)
                {
                    Part = null;
                    swApp.CloseDoc(taskFilePathName);
                }
                result = false;
            }
            return result;
        }


        /// <summary>
        /// Expects name|field|value|configuration|type: the second field is read but then replaced
        /// by everything after the fourth pipe, which becomes the type code. For example
        /// "Cost|x|12.5|Default|5" sets Cost to 12.5 as a double in Default. A token with fewer
        /// than four pipes makes IndexOf return -1 and Substring(0, -1) throw, which ends the whole
        /// run through its catch.
        /// </summary>
        public void changeCustomProps(string ntv, IModelDoc2 Part)
        {
            int i = 0;

            if (!string.IsNullOrEmpty(ntv) && (ntv != "INVALID_TOKEN"))
            {
                int propType = 0;

                string propName = null;
                string propTypeString = null;
                string propValue = null;
                string propConfigName = null;

                int intLoop = 0;

                intLoop = ntv.IndexOf("|") + 1;
                propName = ntv.Substring(0, intLoop - 1);
                ntv = ntv.Substring(intLoop);

                intLoop = ntv.IndexOf("|") + 1;
                propTypeString = ntv.Substring(0, intLoop - 1);
                ntv = ntv.Substring(intLoop);

                intLoop = ntv.IndexOf("|") + 1;
                propValue = ntv.Substring(0, intLoop - 1);
                ntv = ntv.Substring(intLoop);

                intLoop= ntv.IndexOf("|") + 1;
                propConfigName = ntv.Substring(0, intLoop - 1);
                propTypeString = ntv.Substring(intLoop);


                // Codes 30 and 31 map to text, 64 to date, 3 to number, 5 to double and 11 to
                // yes/no; any other code leaves propType at 0 and is passed on as it is.
                if (propTypeString == "30")
                {
                    propType = (int)swCustomInfoType_e.swCustomInfoText;
                }
                else if (propTypeString == "31")
                {
                    propType = (int)swCustomInfoType_e.swCustomInfoText;
                }
                else if (propTypeString == "64")
                {
                    propType = (int)swCustomInfoType_e.swCustomInfoDate;
                }
                else if (propTypeString == "3")
                {
                    propType = (int)swCustomInfoType_e.swCustomInfoNumber;
                }
                else if (propTypeString == "5")
                {
                    propType = (int)swCustomInfoType_e.swCustomInfoDouble;
                }
                else if (propTypeString == "11")
                {
                    propType = (int)swCustomInfoType_e.swCustomInfoYesOrNo;
                }

                isValidConfigName = false;

                // Names are compared case-insensitively against the document's configurations, so
                // "default" matches "Default"; an empty name or "*.*" counts as valid without a
                // search.
                if (!string.IsNullOrEmpty(propConfigName) && (propConfigName != "*.*"))
                {
                    i = 0;
                    while (i < configCount)
                    {
                        if (propConfigName.ToUpper() == configNameArray[i].ToUpper())
                        {
                            isValidConfigName = true;
                            break;
                        }
                        i++;
                    }
                }
                else
                {
                    isValidConfigName = true;
                }

                // An unmatched configuration logs a warning carrying the name in
                // InvalidConfiguration tags and skips the token; the message also includes the
                // current Visual Basic Err description.
                if (!isValidConfigName) 
                {
                    string warningString = string.Format("Error: {0}, changeCustomProps, <InvalidConfiguration>{1}</InvalidConfiguration>", Information.Err().Description, propConfigName);
                    WarningOut(ref warningString);
                    return;
                }

                // The wildcard writes the property into every configuration in configNameArray,
                // adding it where it is new and overwriting the value where adding fails.
                if (propConfigName == "*.*")
                {
                    i = 0;
                    while (i < configCount)
                    {
                        propConfigName = configNameArray[i];
                        if (!Part.AddCustomInfo3(propConfigName, propName, propType, propValue))
                        {
                            Part[propConfigName, propName] = propValue;
                        }
                        i++;
                    }
                }
                else
                {
                    // If adding fails, usually because the property already exists, the value is
                    // overwritten instead, as in the "*.*" branch above.
                    if (!Part.AddCustomInfo3(propConfigName, propName, propType, propValue))
                    {
                        Part[propConfigName, propName] = propValue;
                    }
                }
            }
        }
    }
}
