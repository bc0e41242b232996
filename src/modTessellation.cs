/*
 * Reads tessellation data from an open SolidWorks model through static helpers. Each helper writes
 * its result into a ref argument and returns true, or returns false when any call throws.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace swBackOfficeTask
{
    class modTessellation
    {
        // ##1 - GetTessellationTriangleCount
        public static bool GetTessellationTriangleCount(ref ModelDoc2 mDoc, ref int numTriangles)
        {
            bool functionReturnValue = false;
            try
            {
                numTriangles = 0;
                // Only part documents report a triangle count. Other document types keep 0 and
                // still return true.
                if (((IModelDoc2)mDoc).GetType() == (int)swDocumentTypes_e.swDocPART)
                {
                    PartDoc pDoc = (PartDoc)mDoc;
                    numTriangles = pDoc.GetTessTriangleCount();
                }
                functionReturnValue = true;
            }
            catch { }
            return functionReturnValue;
        }

        // ##2 - GetTessellationQuality
        public static bool GetTessellationQuality(ref ModelDoc2 mDoc, ref short tessQuality)
        {
            bool functionReturnValue = false;
            try
            {
                // Clearing the value first means a call that throws leaves 0 behind.
                tessQuality = 0;
                tessQuality = (short)mDoc.GetTessellationQuality();
                functionReturnValue = true;
            }
            catch { }
            return functionReturnValue;
        }
    }
}
