/*
 * Gets a file check-in ticket from a remote modeler service by one of two routes, then uploads a
 * local file as a multipart form to the URL that ticket names. Each ticket method posts a small
 * JSON body, parses the JSON reply and writes the ticket URL and ticket into its ref parameters.
 * The upload method takes those two strings and returns the server's reply text. Both ticket
 * methods change default headers on the HttpClient they receive, so those headers stay on every
 * later request made with it. Exceptions are caught and printed rather than rethrown.
 */
using System;
using System.Web;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;
using System.Net.Http;
using System.Linq.Expressions;

namespace swBackOfficeTask
{
  public partial class swPlatformUtils
    {

        /// <summary>
        /// Asks the 3DSpace check-in endpoint for a ticket tied to the object whose id is phid,
        /// using the given CSRF token.
        /// </summary>
        public static void getCheckInTicketUsing3DSpace(in HttpClient client, in string phid, in string csrfToken, ref string fcsUploadTicketURL, ref string fcsUploadTicket )
        {
            try
            {

                // The body embeds phid twice, so phid "ABC" gives id "ABC" and relativePath
                // "resource/v1/dsxcad/dsxcad:Drawing/ABC"; fileCount is sent as the string "1".
                string contextualizationJSON = "{\"fileCount\":\"1\"," +
                                                "\"referencedObject\": {" +
                                                        "\"source\":\"$3DSpace\"," +
                                                        "\"type\":\"VPMReference\"," +
                                                        "\"id\":\"" + phid + "\"," +
                                                        "\"relativePath\":\"resource/v1/dsxcad/dsxcad:Drawing/" + phid + "\"}}";

                string getFCSUploadTicketURL = spaceURL + "/resources/v1/modeler/dsdo/CheckinTicket?tenant=" + tenantId.ToUpper();
                // Puts the token in the shared client's default headers, in place of the one an
                // earlier call set, for every later request made with this client.
                client.DefaultRequestHeaders.Remove("ENO_CSRF_TOKEN");
                client.DefaultRequestHeaders.Add("ENO_CSRF_TOKEN", csrfToken);

                HttpRequestMessage checkinTicketReqMsg = new HttpRequestMessage(HttpMethod.Post, getFCSUploadTicketURL);
                checkinTicketReqMsg.Content = new StringContent(contextualizationJSON);
                checkinTicketReqMsg.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json");
                // SecurityContext is added to this request only, not to the client's defaults.
                checkinTicketReqMsg.Headers.Add("SecurityContext", securityContext);
                checkinTicketReqMsg.Headers.Add("ENO_CSRF_TOKEN", csrfToken);

                //Here We call for the uploadticket
                using (var response2 = client.SendAsync(checkinTicketReqMsg).Result)
                {
                    var statusCode = response2.StatusCode;
                    using (HttpContent content = response2.Content)
                    {
                        var contents = content.ReadAsStringAsync().Result;
                        // MaxJsonLength is raised to int.MaxValue so a large reply is not rejected
                        // by the serializer's default size limit.
                        var ticketRes = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(contents);

                        // The outputs are written only when the reply has "data" containing
                        // "dataelements"; otherwise they keep the values passed in. A reply with
                        // no "data" key makes the indexer throw, which the catch below reports.
                        var data = (ticketRes as dynamic)["data"];
                        if (data != null && data.ContainsKey("dataelements"))
                        {
                            data = data["dataelements"];
                            if (data != null)
                            {
                                fcsUploadTicketURL = data["ticketURL"];
                                fcsUploadTicket = data["ticket"];
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure both ref outputs are left as they came in.
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Logs in to the service at dfaURL first and passes the returned login ticket in the query
        /// string of the check-in request.
        /// </summary>
        public static void getCheckInTicketUsingDFA(in HttpClient client, ref string fcsUploadTicketURL, ref string fcsUploadTicket)
        {
            //Get DFA_ticket using 3DPASSPORT service
            string dfaLoginTicket = loginToService(in client, in dfaURL);

            string contextualizationJSON = "{\"fileCount\": 1}";
            string getFCSUploadTicketURL = dfaURL + "/api/v2/modeler/checkinticket" + "?ticket=" + dfaLoginTicket;
            try
            {
                // This setting is process-wide and limits every later connection made through
                // ServicePointManager to TLS 1.1 or 1.2.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

                // These go to the shared client's default headers, replacing the values an earlier
                // call or the login set there, so that repeated calls send each header once.
                client.DefaultRequestHeaders.Remove("SecurityContext");
                client.DefaultRequestHeaders.Remove("Accept");
                client.DefaultRequestHeaders.Add("SecurityContext", securityContext);
                client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                using (HttpContent content = new System.Net.Http.StringContent(contextualizationJSON))
                {
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json");
                    using (HttpResponseMessage response = client.PostAsync(getFCSUploadTicketURL, content).Result)
                    using (HttpContent contentRes = response.Content)
                    {
                        string contents = contentRes.ReadAsStringAsync().Result;
                        var ticketRes = deSerializeObject(in contents);

                        // "data" is read as a collection and only its first element is used; an
                        // empty collection leaves both outputs unchanged.
                        foreach (var data in (ticketRes as dynamic)["data"])
                        {
                            var tickets = data["dataelements"];
                            fcsUploadTicketURL = tickets["ticketURL"];
                            fcsUploadTicket = tickets["ticket"];
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

        }

    /// <summary>
    /// Posts the file to the ticket URL and returns the reply with newlines removed, or an empty
    /// string if a failure came before the reply was read.
    /// </summary>
    public static string uploadFileToDFSusingHttpClient(in string processFileName, in string fcsUploadTicketURL, in string fcsUploadTicket)
    {
      string uploadURL = fcsUploadTicketURL;
      string ticket = fcsUploadTicket;
      string FCSUploadResponse = "";

      try
      {
        // The boundary is a new GUID in "N" format, 32 hex digits with no hyphens.
        using (var content = new System.Net.Http.MultipartFormDataContent(string.Format("{0:N}", Guid.NewGuid())))
        {
           StringContent strCont = new StringContent(ticket);

          // The ticket part is sent with no Content-Type header.
          strCont.Headers.Remove("Content-Type");

          content.Add(strCont, "\"__fcs__jobTicket\"");

          // The file stream is owned by the StreamContent and is disposed along with the multipart
          // content.
          StreamContent sContent = new System.Net.Http.StreamContent(File.OpenRead(processFileName));
          // Each UTF-8 byte of the file name becomes one char, so the header carries the raw
          // bytes; "é" (bytes C3 A9) becomes the two characters "Ã©".
          string newString = new string(Encoding.UTF8.GetBytes(Path.GetFileName(processFileName)).Select(b => (char)b).ToArray());
          sContent.Headers.Add("Content-Disposition", "form-data; name=\"file_0\"; filename=\"" + newString + "\"");
          content.Add(sContent);

          var uri = new Uri(uploadURL);

          // The request goes through the class-level client, not a client passed by the caller.
          using (var response = client.PostAsync(fcsUploadTicketURL, content).Result)
          {
            var statusCode = response.StatusCode;
            using (HttpContent cont = response.Content)
            {
              FCSUploadResponse = cont.ReadAsStringAsync().Result;
              FCSUploadResponse = FCSUploadResponse.Replace("\n", "");
              return FCSUploadResponse;
            }
          }
        }
      }
      catch (Exception ex)
      {
                // The message is logged with code 1066 before the full exception is printed.
                DevLog.WriteLine(ex.Message, true, 1066, "uploadFileToDFSusingHttpClient");

        Console.WriteLine(ex.ToString());
      }
      return FCSUploadResponse;
    }

    }
}
