using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters;
using System.Net;
using System.Web.Script.Serialization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Policy;
using Microsoft.Win32;
using swBackOfficeTask;

namespace swBackOfficeTask
{
    public partial class swPlatformUtils
    {
        // The platform settings are values under the current user's registry key regPath, written
        // where the platform is chosen and signed in to: the service addresses, the tenant, the user
        // name, the CAS cookie of the last login and whether the platform is on premise.
        static string regPath = @"Software\swBackOfficeTask\Platform";
        static string spaceURL { get { return getRegistryValue("SpaceURL"); } }
        static string passportURL { get { return getPassportURL(); } }
        static string compassURL { get { return getRegistryValue("CompassURL"); } }
        static string tenantId { get { return getTenant(); } }
        // The file-access service of the tenant, as the compass names it for a cloud upload.
        static string dfaURL = "";

        static string securityContext = "";
        static List<object> m_XCADFiles = new List<object>();
        // The client starts with the CAS cookie of the last login, so a later process works as that
        // user; verifyLogin replaces both.
        static HttpClientHandler handler = new HttpClientHandler { CookieContainer = getCasCookies() };
        static HttpClient client = new HttpClient(handler);

        // Collab-space id to name. The security context ("ctx::role.organization.collab space")
        // names the user's collab space, the one whose records the searches can keep.
        static Dictionary<string, string> m_collabSpaceMap
        {
            get
            {
                string collabSpace = securityContext.Substring(securityContext.LastIndexOf('.') + 1);
                return new Dictionary<string, string> { { collabSpace, collabSpace } };
            }
        }

        static string getRegistryValue(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(regPath))
            {
                return key == null ? "" : Convert.ToString(key.GetValue(name, ""));
            }
        }

        public static string getPassportURL()
        {
            return getRegistryValue("PassportURL");
        }

        public static string getTenant()
        {
            return getRegistryValue("Tenant");
        }

        public static string getUserNameFromRegistry()
        {
            return getRegistryValue("UserName");
        }

        /// Returns the user signed in by the stored CAS cookie, or "" when no login is stored.
        public static string GetUserName()
        {
            return getRegistryValue("CASCookies") == "" ? "" : getUserNameFromRegistry();
        }

        public static void setCasCookies(string casCookies)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(regPath))
            {
                key.SetValue("CASCookies", casCookies);
            }
        }

        static CookieContainer getCasCookies()
        {
            CookieContainer cookies = new CookieContainer(20);
            string casCookies = getRegistryValue("CASCookies");
            if (casCookies != "" && passportURL != "")
            {
                cookies.SetCookies(new Uri(passportURL), casCookies + "; path=/");
            }
            return cookies;
        }

        public static Boolean isOnPremise()
        {
            return getRegistryValue("OnPremise") == "1";
        }

        /// <summary>
        /// The cloud upload of a derived output: the compass names the tenant's file-access
        /// service, which gives the check-in ticket; the file goes to the store and its receipt is
        /// committed. Returns "Failed" unless every step succeeds, else what the commit returns.
        /// </summary>
        public static string uploadDerivedOutputFiletoPlatform(string phid, string path, in int stepType)
        {
            string ticketURL = "";
            string ticket = "";
            try
            {
                if (string.IsNullOrEmpty(securityContext))
                {
                    securityContext = getSecurityContext(in client);
                }
                dfaURL = getDerivedFormatAccessURL(in client);
                if (dfaURL != "")
                {
                    getCheckInTicketUsingDFA(in client, ref ticketURL, ref ticket);
                }
                if (string.IsNullOrEmpty(ticketURL) || string.IsNullOrEmpty(ticket))
                {
                    return "Failed";
                }
                string receipt = uploadFileToDFSusingHttpClient(in path, in ticketURL, in ticket);
                if (string.IsNullOrEmpty(receipt))
                {
                    return "Failed";
                }
                return commitDerivedOutputFile(in client, in path, in phid, in receipt, in stepType);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return "Failed";
        }

        /// <summary>
        /// Commits the stored file (its receipt) as the derived output of the object phid, in the
        /// format its extension names: a STEP file of a Product, whose protocol the cloud upload
        /// hands in the last argument (its step type, 203 or 214), the others of a Drawing.
        /// Returns the platform's answer, or "Failed" when the platform refuses it.
        /// </summary>
        public static string commitDerivedOutputFile(in HttpClient client, in string file, in string phid, in string receipt, in int maturity)
        {
            string format = System.IO.Path.GetExtension(file).TrimStart('.').ToUpper();
            string type = format == "STEP" ? "Product" : "Drawing";
            if (format == "STEP")
            {
                format = "STEP AP" + maturity;
            }
            string commitJson = new JavaScriptSerializer().Serialize(new
            {
                referencedObject = new { source = "$3DSpace", type = "VPMReference", id = phid, relativePath = "resource/v1/dsxcad/dsxcad:" + type + "/" + phid },
                derivedOutputfiles = new[] { new { filename = System.IO.Path.GetFileName(file), format = format, receipt = receipt } }
            });
            HttpRequestMessage commitReqMsg = new HttpRequestMessage(HttpMethod.Post, spaceURL + "/resources/v1/modeler/dsdo/dsdo:DerivedOutputs?tenant=" + tenantId.ToUpper());
            commitReqMsg.Content = new StringContent(commitJson);
            commitReqMsg.Content.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
            commitReqMsg.Headers.Add("SecurityContext", securityContext);
            commitReqMsg.Headers.Add("ENO_CSRF_TOKEN", getCSRFToken(in client));
            using (HttpResponseMessage response = client.SendAsync(commitReqMsg).Result)
            {
                return response.IsSuccessStatusCode ? response.Content.ReadAsStringAsync().Result : "Failed";
            }
        }

        /// Returns update status of requested assembly (its Product record).
        public static Boolean isAssemblyDOuptodate(HttpClient client, string phid, string fileType)
        {
            String productJson = "{\"referencedObject\":[{\"source\":\"$3DSpace\",\"type\":\"VPMReference\",\"id\":\""
                + phid + "\",\"relativePath\":\"resource/v1/dsxcad/dsxcad:Product/" + phid + "\"}]}";
            var productContent = new StringContent(productJson);
            productContent.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
            using (var response = client.PostAsync(spaceURL + "/resources/v1/modeler/dsdo/dsdo:DerivedOutputs/Locate?tenant=" + tenantId.ToUpper(), productContent).Result)
            {
                var details = deSerializeObject(response.Content.ReadAsStringAsync().Result);
                foreach (var member in details["member"])
                {
                    if (member.ContainsKey("derivedOutputs") && member["derivedOutputs"].ContainsKey("derivedOutputfiles"))
                    {
                        foreach (var derivedOutputfile in member["derivedOutputs"]["derivedOutputfiles"])
                        {
                            // As for drawings, the first file of the format decides.
                            if (fileType.Equals(derivedOutputfile["format"], StringComparison.OrdinalIgnoreCase))
                            {
                                return derivedOutputfile["isSync"].ToString().Equals("true", StringComparison.OrdinalIgnoreCase);
                            }
                        }
                    }
                }
            }
            return false;
        }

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
                // AggregateException, which the handler below reports as out of date.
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
            catch (Exception ex)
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
            // failed request yields false (out of date) rather than propagating.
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
            catch (Exception ex)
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
