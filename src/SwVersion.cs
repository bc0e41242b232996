namespace swBackOfficeTask
{
    /// <summary>
    /// The document manager licence key is issued to each licensee and is not part of this source,
    /// so none is returned here and the document manager refuses to start without it.
    /// </summary>
    internal static class SwVersion
    {
        public static string SwDocumentManagerLicenseKey()
        {
            return string.Empty;
        }
    }
}
