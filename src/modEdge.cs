using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace swBackOfficeTask
{
    public class modEdge
    {
        /// <summary>
        /// Counts the edges of the solid bodies of the active part, found through the session like
        /// the other clsApplication helpers. nErr is 0 on success and 1 when the count failed;
        /// BodyType is true when the part has a solid body.
        /// </summary>
        public static int GetEdgeCount(ref int nErr, ref bool BodyType)
        {
            int edgeCount = 0;
            nErr = 0;
            BodyType = false;
            try
            {
                modMainClassMod StartSw = new modMainClassMod();
                SldWorks swApp = (SldWorks)StartSw.CreateSWObject(false);
                PartDoc partDoc = (PartDoc)swApp.ActiveDoc;
                object[] bodies = (object[])partDoc.GetBodies2((int)swBodyType_e.swSolidBody, true);
                if (bodies != null)
                {
                    BodyType = true;
                    foreach (Body2 body in bodies)
                    {
                        edgeCount += body.GetEdgeCount();
                    }
                }
            }
            catch
            {
                nErr = 1;
            }
            return edgeCount;
        }
    }
}
