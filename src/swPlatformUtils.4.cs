/*
 * Fetches a CSRF token and a login access token over a caller-supplied HttpClient, using the
 * class-wide spaceURL, tenantId and passportURL values. Each method sends one blocking GET, parses
 * the body with deSerializeObject and reads a single field from the result. Caught exceptions are
 * written to the console and come back as an empty string, so callers check for "" rather than
 * catching.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace swBackOfficeTask
{
   public partial class swPlatformUtils
   {
      /// <summary>
      /// Gets the CSRF token from the Platform Services.
      /// </summary>
      /// <returns>CSRF token</returns>
      public static string getCSRFToken(in HttpClient client)
      {
         string token = "";
         string URL = $"{spaceURL}/resources/v1/application/CSRF?tenant={tenantId.ToUpper()}";

         try
         {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, URL);
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            // Send the request.
            using var response = client.SendAsync(request).Result;
            using var content = response.Content;

            string resultContent = content.ReadAsStringAsync().Result;
            dynamic json = deSerializeObject(resultContent);
            dynamic csrf = json["csrf"];

            // A token is taken only when the csrf object's name is ENO_CSRF_TOKEN; a missing csrf
            // entry or any other name falls through to return the empty string.
            if (csrf != null && csrf.ContainsKey("name") && string.Equals("ENO_CSRF_TOKEN", csrf["name"]))
            {
               token = csrf["value"];
               return token;
            }

         }
         catch (Exception ex)
         {
            Console.WriteLine(ex.Message);
         }
         return token;
      }
      public static string loginToService(in HttpClient client, in string serviceURl)
      {
         string access_token = "";
         string URL = passportURL + "/login?service=" + serviceURl + "/api/v2/modeler/checkinticket";

         try
         {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            // Default headers apply to every later request sent through this client; the value an
            // earlier call set is replaced, not repeated.
            client.DefaultRequestHeaders.Remove("X-Requested-With");
            client.DefaultRequestHeaders.Add("X-Requested-With", "XMLHttpRequest");

            // Send the request.
            using var response = client.GetAsync(URL).Result;
            using var content = response.Content;
            string resultContent = content.ReadAsStringAsync().Result;
            dynamic json = deSerializeObject(resultContent);
            access_token = json["access_token"];
            return access_token;
         }
         catch (Exception ex)
         {
            // Prints the full exception, unlike getCSRFToken, which prints only the message.
            Console.WriteLine(ex.ToString());
         }
         return access_token;
      }
   }
}
