using System;
using System.Runtime.Serialization.Formatters;
using System.Net;
using System.Web.Script.Serialization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Policy;
using swBackOfficeTask;
using System.Security.RightsManagement;

namespace swBackOfficeTask
{
    public partial class swPlatformUtils
    {
        /// Returns update status of requested drawing.
        public static Boolean isDrawingDOuptodate(in HttpClient client, in String phid, in String fileType)
        {
            try
            {
                // * Request future Derived Output details.
                String draJson = "{\"referencedObject\":[{\"source\":\"$3DSpace\",\"type\":\"VPMReference\",\"id\":\""
                + phid + "\",\"relativePath\":\"resource/v1/dsxcad/dsxcad:Drawing/" + phid + "\"}]}";
                String doLocateUrl = spaceURL + @"/resources/v1/modeler/dsdo/dsdo:DerivedOutputs/Locate?tenant="
                    + tenantId.ToUpper();

                // Get Derived Output details.
                var drwContent = new StringContent(draJson);
                drwContent.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
                // The blocking .Result waits on the request; failures surface wrapped in
                // AggregateException, which the WebException handler does not catch.
                using (var drwResponse = client.PostAsync(doLocateUrl, drwContent).Result)
                {
                    using (HttpContent drwResponseContent = drwResponse.Content)
                    {
                        String drwResponseValues = drwResponseContent.ReadAsStringAsync().Result;
                        var drwDetails = deSerializeObject(drwResponseValues);
                        foreach (var member in drwDetails["member"])
                        {
                            if (member.ContainsKey("derivedOutputs"))
                            {
                                var derivedOutput = member["derivedOutputs"];
                                if (derivedOutput.ContainsKey("derivedOutputfiles"))
                                {
                                    var derivedOutputfiles = derivedOutput["derivedOutputfiles"];
                                    foreach (var derivedOutputfile in derivedOutputfiles)
                                    {
                                        var isSync = derivedOutputfile["isSync"];
                                        // Only the first derived output file whose format matches
                                        // decides the result; later files of the same format are
                                        // never examined.
                                        if (fileType.Equals(derivedOutputfile["format"],
                                            StringComparison.OrdinalIgnoreCase))
                                        {
                                            // isSync is compared by its text, so a JSON boolean
                                            // true and the string "true" both count as in sync;
                                            // anything else, including null, does not.
                                            if ((isSync.ToString()).Equals("true",
                                                StringComparison.OrdinalIgnoreCase))
                                            {
                                                return true;
                                            }
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                Console.WriteLine(ex.Message);
            }
            // Reached when no member lists a file of the requested format, so a drawing with no
            // matching export reports out of date.
            return false;
        }

        public static Boolean isDSDOuptodate(String phid = "", String fileType = "")
        {
            // A missing physical id is treated as in sync, so callers with nothing to check are
            // not blocked.
            if (String.IsNullOrEmpty(phid))
            {
                return true;
            }

            // Exceptions thrown inside the two callees, not only from the type test, end here; a
            // WebException yields false (out of date) rather than propagating.
            try
            {
                // Format names match exactly and case-sensitively; any other value, including a
                // lower-case "pdf", falls through and reports false.
                if (String.Equals(fileType, "STEP AP203") || String.Equals(fileType, "STEP AP214"))
                {
                    return isAssemblyDOuptodate(client, phid, fileType);
                }
                else if (String.Equals(fileType, "DWG") || String.Equals(fileType, "DXF") ||
                    String.Equals(fileType, "PDF"))
                {
                    return isDrawingDOuptodate(client, phid, fileType);
                }
            }
            catch (WebException ex)
            {
                Console.WriteLine(ex.Message);
            }
            return false;
        }

        static Boolean isSOLIDWORKS_CAD_Origin(dynamic xCADAttrib)
        {
            // this is CAD native or one of the many prodividers and is part of the cad attributes ecosystem
            Boolean isSOLIDWORKS_CAD = false;
            String cadOrigin = xCADAttrib["cadorigin"];
            // Throws if the attributes carry no cadorigin value; the comparison ignores case.
            if (cadOrigin.Equals("SOLIDWORKS", StringComparison.OrdinalIgnoreCase))
            {
                isSOLIDWORKS_CAD = true;
            }
            return isSOLIDWORKS_CAD;
        }
    }
}
