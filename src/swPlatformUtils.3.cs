/*
 * Fetches two values from platform web services for the class's tenant: the tenant's security
 * context, and the URL of its "derivedformataccess" service. Each fetch sends a blocking GET with
 * the caller's HttpClient and parses the reply through deSerializeObject. Lookups walk the
 * resulting dictionaries and arrays. Any failure is printed to the console and yields an empty
 * string rather than an exception.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Http;
using System.Web.Script.Serialization;

namespace swBackOfficeTask
{
    //this is the class use to exchange Json data and .net Dictionary
    public partial class swPlatformUtils
    {
        public static dynamic deSerializeObject(in string responseString)
        {
            dynamic retVal = null; ;
            // An empty reply returns null without parsing, so callers that index the result then
            // throw.
            if (responseString != "")
            {
                var jss = new JavaScriptSerializer();
                // Raises the serializer's default length limit so that large replies are not
                // rejected.
                jss.MaxJsonLength = int.MaxValue;

                // JSON objects come back as string-keyed dictionaries and arrays as object arrays,
                // so callers can index with ["key"] and enumerate arrays.
                retVal = jss.DeserializeObject(responseString);
            }

            return retVal;
        }

        public static string getSecurityContext(in HttpClient client)
        {
            string securityContext = "";

            try
            {
                // This sets a process-wide setting, so it applies to every later connection in the
                // process, not just this request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                string url1 = spaceURL + "/resources/pno/person/getsecuritycontext?tenant=" + tenantId.ToUpper();

                // Blocking on .Result makes the call synchronous; request failures surface as
                // exceptions caught by the handler below.
                using (HttpResponseMessage response = client.GetAsync(url1).Result)
                using (HttpContent content = response.Content)
                {
                    string data = content.ReadAsStringAsync().Result;

                    dynamic result = deSerializeObject(data);
                    // A missing key or an empty body (null result) throws; the handler below
                    // leaves the empty string as the result.
                    securityContext = result["SecurityContext"];
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return securityContext;
        }

        public static string getDerivedFormatAccessURL(in HttpClient client)
        {
            string derivedFormataccessURL = "";
            string url1 = compassURL + "/api/v1/services";

            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                using (HttpResponseMessage response = client.GetAsync(url1).Result)
                using (HttpContent content = response.Content)
                {
                    string data = content.ReadAsStringAsync().Result;

                    dynamic result = deSerializeObject(data);

                    //get platforms
                    dynamic platforms = result["platforms"];

                    //find the platform of the tenant
                    foreach (dynamic platform in (IEnumerable)platforms)
                    {
                        // The comparison is case-sensitive, so a tenantId of "ab12" matches only a
                        // platform id of "AB12".
                        if (platform["id"] == tenantId.ToUpper())
                        {
                            //get list of services of the platform
                            dynamic platformServices = platform["services"];
                            foreach (dynamic platformService in (IEnumerable)platformServices)
                            {
                                if (string.Equals("derivedformataccess", platformService["id"]))
                                {
                                    //found the url
                                    derivedFormataccessURL = platformService["url"];
                                    // The first matching service wins, and any remaining platforms
                                    // are not examined.
                                    return derivedFormataccessURL;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            // Stays empty when no platform or service matches, or after a failed request or reply.
            return derivedFormataccessURL;
        }

    }
}
