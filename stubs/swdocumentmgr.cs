// Stand-in for the CAD system's document manager library (not the real product). The library is
// licence-gated: its class factory refuses every key, so no application or document object is
// ever handed out here. Its two enums are the project's own, in src/SolidWorks/Interop/swdocumentmgr.
namespace SolidWorks.Interop.swdocumentmgr
{
    public interface SwDMClassFactory
    {
        SwDMApplication GetApplication(string licenseKey);
    }

    public interface SwDMApplication
    {
        // Generic so that the project's own SwDmDocumentType and SwDmDocumentOpenError enums stay
        // their only definitions: the callers' argument types fill in the two type parameters.
        SwDMDocument GetDocument<TDocumentType, TOpenError>(string fullPathName, TDocumentType docType, bool allowReadOnly, out TOpenError result);
    }

    public interface SwDMDocument
    {
        int GetVersion();
        void CloseDoc();
    }

    /// <summary>The licence server's side of the factory: it accepts no key.</summary>
    [System.Runtime.InteropServices.Guid("00AB5D8D-2B8F-416B-9761-92FACC8872BE")]
    public class SwDMClassFactoryClass : SwDMClassFactory
    {
        public SwDMApplication GetApplication(string licenseKey)
        {
            throw new System.UnauthorizedAccessException("The document manager licence key is not valid.");
        }
    }
}
