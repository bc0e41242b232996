/*
 * Declares two COM interop enums, matched to the document manager library through their type
 * identifiers, which give the result of opening a document and the kind of document it is.
 */
using System;
using System.Runtime.InteropServices;

namespace SolidWorks.Interop.swdocumentmgr
{
    [Guid("B3373D34-0D7B-4E3B-8458-A84D54ECF47C")]
    [TypeIdentifier("4F55C30F-4CFD-49E9-A1A2-00C161EF4395", "SolidWorks.Interop.swdocumentmgr.SwDmDocumentOpenError")]
    public enum SwDmDocumentOpenError
    {
        /// <summary>
        /// Zero alone means the open succeeded; every other value names a failure.
        /// </summary>
        swDmDocumentOpenErrorNone = 0,
        swDmDocumentOpenErrorFail = 1,
        swDmDocumentOpenErrorNonSW = 2,
        swDmDocumentOpenErrorFileNotFound = 3,
        swDmDocumentOpenErrorFileReadOnly = 4,
        swDmDocumentOpenErrorNoLicense = 5,
        swDmDocumentOpenErrorFutureVersion = 6
    }

    [Guid("46AC2AEE-4EE9-4A29-9966-78300320C0F6")]
    [TypeIdentifier("4F55C30F-4CFD-49E9-A1A2-00C161EF4395", "SolidWorks.Interop.swdocumentmgr.SwDmDocumentType")]
    public enum SwDmDocumentType
    {
        /// <summary>
        /// Zero stands for an unrecognised type, not a part.
        /// </summary>
        swDmDocumentUnknown = 0,
        swDmDocumentPart = 1,
        swDmDocumentAssembly = 0x2,
        swDmDocumentDrawing = 0x3
    }
}
