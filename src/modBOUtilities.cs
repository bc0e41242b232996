/*
 * Groups helpers used around SolidWorks batch work: closing a document, turning save-error bit
 * flags into text, classifying files by extension, reading the program version, and formatting
 * booleans for XML. The helpers share no state. Each one catches its own failures and returns
 * false, an empty string or zero rather than throwing, except GetSWVersion and
 * GetErrorStringFromError. CloseInSolidworks and GetSWVersion are static. The rest need an
 * instance of the class.
 */
using System;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace swBackOfficeTask
{
    class modBOUtilities
    {
        public static bool CloseInSolidworks(ref SldWorks swApp, string inDocumentName)
        {
            bool functionReturnValue = false;
            try
            {
                // The result is set before CloseDoc, so true only means the call did not throw,
                // not that a document with that name was open. A null swApp throws and yields
                // false.
                functionReturnValue = true;
                swApp.CloseDoc(inDocumentName);
            }
            catch
            {
                functionReturnValue = false;
            }


            return functionReturnValue;
        }

        /// <summary>
        /// Treats the code as a set of swFileSaveError_e bit flags and appends one phrase per set
        /// bit, in a fixed order. For example, generic plus read-only gives "Generic Save Error.
        /// ReadOnly Save Error. " with a trailing space. A code of zero, or one with only unlisted
        /// bits, returns null rather than an empty string.
        /// </summary>
        public string GetErrorStringFromError(ref int inErrorCode)
        {
            string functionReturnValue = null;
            if ((inErrorCode & ((int)swFileSaveError_e.swGenericSaveError)) != 0)
            {
                functionReturnValue = functionReturnValue + "Generic Save Error. ";
            }

            if ((inErrorCode & ((int)swFileSaveError_e.swReadOnlySaveError)) != 0)
            {
                functionReturnValue = functionReturnValue + "ReadOnly Save Error. ";
            }

            if ((inErrorCode & ((int)swFileSaveError_e.swFileNameEmpty)) != 0)
            {
                functionReturnValue = functionReturnValue + "File name Empty Save Error. ";
            }

            if ((inErrorCode & ((int)swFileSaveError_e.swFileNameContainsAtSign)) != 0)
            {
                functionReturnValue = functionReturnValue + "File name contains 'At' sign Save Error. ";
            }

            if ((inErrorCode & ((int)swFileSaveError_e.swFileLockError)) != 0)
            {
                functionReturnValue = functionReturnValue + "File Lock Save Error. ";
            }

            if ((inErrorCode & ((int)swFileSaveError_e.swFileSaveFormatNotAvailable)) != 0)
            {
                functionReturnValue = functionReturnValue + "Save Format Not Available Error. ";
            }

            if ((inErrorCode & ((int)swFileSaveError_e.swFileSaveWithRebuildError)) != 0)
            {
                functionReturnValue = functionReturnValue + "Save With Rebuild Error. ";
            }

            if ((inErrorCode & ((int)swFileSaveError_e.swFileSaveAsDoNotOverwrite)) != 0)
            {
                functionReturnValue = functionReturnValue + "Save As Do Not Overwrite Error. ";
            }

            return functionReturnValue;
        }
        public string GetFileType(string inDocumentName)
        {
            string functionReturnValue = null;
            try
            {
                // Starts at an empty string so unknown extensions, names without an extension, and
                // a null name (whose null extension throws at ToLower) all return "".
                functionReturnValue = "";
                string tempExtStr = null;
                tempExtStr = System.IO.Path.GetExtension(inDocumentName);
                // Lowercasing makes the match case-insensitive. For example, "Bracket.SLDPRT"
                // becomes ".sldprt", then "sldprt", and maps to "SW_PART_TYPE".
                tempExtStr = tempExtStr.ToLower();
                tempExtStr = tempExtStr.Replace(".", "");

                if (tempExtStr == "asm")
                {
                    functionReturnValue = "SW_ASSEMBLY_TYPE_OLD";
                }
                else if (tempExtStr == "sldasm")
                {
                    functionReturnValue = "SW_ASSEMBLY_TYPE";
                }
                else if (tempExtStr == "prt")
                {
                    functionReturnValue = "SW_PART_TYPE_OLD";
                }
                else if (tempExtStr == "sldprt")
                {
                    functionReturnValue = "SW_PART_TYPE";
                }
                else if (tempExtStr == "drw")
                {
                    functionReturnValue = "SW_DRAWING_TYPE_OLD";
                }
                else if (tempExtStr == "slddrw")
                {
                    functionReturnValue = "SW_DRAWING_TYPE";
                }
                else if (tempExtStr == "sldlfp")
                {
                    functionReturnValue = "SW_LIBFEATPART_EXT";
                }
                else if (tempExtStr == "igs" || tempExtStr == "iges")
                {
                    // IGES, DWG/DXF and STEP each collapse two spellings into one tag. Note that
                    // STEP returns lowercase "stp", unlike the other tags.
                    functionReturnValue = "IGS";
                }
                else if (tempExtStr == "dwg" || tempExtStr == "dxf")
                {
                    functionReturnValue = "DXF";
                }
                else if (tempExtStr == "stp" || tempExtStr == "step")
                {
                    functionReturnValue = "stp";
                }
            }


            catch
            {
            }

            return functionReturnValue;
        }
        public bool GetSolidWorksVersion(ref SldWorks swApp, ref int outSWVersion)
        {
            bool functionReturnValue = false;
            try
            {
                functionReturnValue = false;
                // Zeroed first so a caller reading outSWVersion after a throwing
                // GetLatestSupportedFileVersion sees 0 alongside the false result.
                outSWVersion = 0;
                outSWVersion = swApp.GetLatestSupportedFileVersion();
                // Returns true only for a positive version number; zero or negative is treated as
                // failure.
                if (outSWVersion > 0)
                {
                    functionReturnValue = true;
                }
            }
            catch
            {
                functionReturnValue = false;
            }

            return functionReturnValue;
        }

        //================================================================
        public string xmlBool(bool bFlag)
        {
            // Produces the lowercase literals XML booleans use, unlike bool.ToString(), which
            // gives "True" or "False".
            string functionReturnValue = null;
            if (bFlag)
            {
                functionReturnValue = "true";
            }
            else
            {
                functionReturnValue = "false";
            }

            return functionReturnValue;
        }
        //================================================================
        public static int GetSWVersion(ref SldWorks swApp)
        {
            if (swApp == null)
            {
                return 0;
            }

            // Takes the first two characters of RevisionNumber as an integer and adds 1992. A
            // revision starting "30" gives 2022. A revision shorter than two characters, or one
            // whose first two characters are not a number, throws to the caller.
            int j = Convert.ToInt16(swApp.RevisionNumber().Substring(0, 2)) + 1992;
            return j;
        }
    }       //  End modBOUtilities Class
}
