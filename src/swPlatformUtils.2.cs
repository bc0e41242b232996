/*
 * Queries and updates a 3DSpace service through the shared static client, caching the
 * securityContext header value on first use. Get3DspaceXCADFiles pages through a drawing or
 * product search. It keeps members that pass isSOLIDWORKS_CAD_Origin and match the requested
 * collaborative space, maturity state and owner. It returns identifiers of those that
 * isDSDOuptodate reports as not current. GetTicketforFCSupload runs an upload as a fixed chain: it
 * gets a token, then a check-in ticket and store id, sends the file, and commits it against phid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using Microsoft.Win32;
using System.Windows;
using System.Runtime.InteropServices;
using System.Management;
using System.Net.Http;

using Microsoft.VisualBasic.FileIO;
using System.Net;
using Microsoft.VisualBasic;
using System.Net.Http.Headers;

namespace swBackOfficeTask
{
    public partial class swPlatformUtils
    {
        /// <summary>
        /// Returns null on any exception. m_XCADFiles is reset on each call and ends up holding
        /// every matching member, while the returned array lists only the stale ones. bUpToDate
        /// becomes true if at least one matching member is up to date.
        /// </summary>
        public static string[] Get3DspaceXCADFiles(out bool bUpToDate, string CollabSpace = "Common Space", int maturity = 0, int contentOwner = 0, string fileType = "")
        {
            bUpToDate = false;
            string curUser = "";
            m_XCADFiles = new List<Object>();
            List<string> dwgInst_Ids = new List<string>();
            try
            {
                // The context is fetched only while the static field is empty, so later calls
                // reuse it.
                if ((string.IsNullOrEmpty(securityContext)))
                {
                    securityContext = getSecurityContext(in client);
                }
                curUser = GetUserName();
                int tItems = 0;
                int maxRes = 1000;
                int skipRes = 0;
                string urlWithParam = "";
                string urlWithParamWithLoop = "";
                string requestPath = "";

                // Any other fileType leaves requestPath empty, so the query is appended directly
                // to spaceURL.
                if (string.Equals(fileType, "DWG") || string.Equals(fileType, "DXF") || string.Equals(fileType, "PDF"))
                    requestPath = "/resources/v1/modeler/dsxcad/dsxcad:Drawing/Search";
                else if (string.Equals(fileType, "STEP AP214") || string.Equals(fileType, "STEP AP203"))
                    requestPath = "/resources/v1/modeler/dsxcad/dsxcad:Product/search";

                RegistryKey st1 = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regPath);
                if (st1 != null)
                {
                    // A missing or zero registry value keeps the default page size of 1000; a
                    // value that is not an int makes the cast throw, which ends in the null
                    // return.
                    int maxRes_regVal = (int)st1.GetValue("ResultsPerPageForDerivedOutput", 0);
                    if (maxRes_regVal != 0)
                    {
                        maxRes = maxRes_regVal;
                    }
                    st1.Close();
                }
                // With contentOwner 0 the server search is narrowed by owner, and the same owner
                // is checked again per member below.
                if (contentOwner == 0)
                {
                    urlWithParam = spaceURL + requestPath + "?$searchStr=owner:" + curUser + "&$top=" + maxRes.ToString() + "&$skip=";
                    urlWithParamWithLoop = urlWithParam + skipRes.ToString();
                }
                else
                {
                    urlWithParam = spaceURL + requestPath + "?$top=" + maxRes.ToString() + "&$skip=";
                    urlWithParamWithLoop = urlWithParam + skipRes.ToString();
                }
                HttpRequestMessage httpReq = new HttpRequestMessage(HttpMethod.Get, urlWithParamWithLoop);
                httpReq.Headers.Add("SecurityContext", securityContext);
                httpReq.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                do
                {
                    using (HttpResponseMessage response = client.GetAsync(urlWithParamWithLoop).Result)
                    {
                        using (HttpContent content = response.Content)
                        {
                            string nameMsg = content.ReadAsStringAsync().Result;
                            var jsSerializer = new JavaScriptSerializer();
                            jsSerializer.MaxJsonLength = int.MaxValue;
                            dynamic jsonObj = jsSerializer.DeserializeObject(nameMsg);
                            // totalItems decides below whether another page is requested.
                            tItems = (int)(jsonObj["totalItems"]);
                            string sCurrentState = "";
                            string sOwner = "";
                            foreach (dynamic member in jsonObj["member"])
                            {
                                dynamic attrbs = member["dsxcad:xCADAttributes"];
                                if (isSOLIDWORKS_CAD_Origin(attrbs))
                                {
                                    string OriginApp = member["collabspace"];
                                    sCurrentState = member["state"];
                                    string sTitle = member["title"];
                                    string sName = member["name"];
                                    string sType = member["id"];
                                    string sRev = member["revision"];
                                    string sCollabSpace = "";
                                    // When OriginApp is not a key of the map, TryGetValue leaves
                                    // sCollabSpace null, so the space comparison fails and the
                                    // member is skipped.
                                    m_collabSpaceMap.TryGetValue(OriginApp, out sCollabSpace);
                                    // 0 for contentOwner stands for content belongs to current user, 1 for contentOwner if it belongs to any user. 
                                    if (contentOwner == 0)
                                    {
                                        sOwner = member["owner"];
                                    }
                                    else
                                    {
                                        // For any other owner setting, curUser and sOwner are both
                                        // empty, so the owner comparison passes for every member.
                                        curUser = "";
                                    }
                                    // Maturity 0 accepts only RELEASED, 1 accepts RELEASED or
                                    // FROZEN, and any other value accepts only IN_WORK.
                                    if (maturity == 0)
                                    {
                                        if ((string.Equals(CollabSpace, sCollabSpace)) && (string.Equals("RELEASED", sCurrentState)) && (string.Equals(curUser, sOwner)))
                                        {
                                            m_XCADFiles.Add(member);
                                            // Each entry joins four fields with underscores, for
                                            // example title Bracket, name A-100, revision B and id
                                            // 42 give Bracket_A-100_B_42.
                                            if (!isDSDOuptodate(sType, fileType))
                                            {
                                                // storing the Title of the file, displayName, revision, instance id
                                                dwgInst_Ids.Add(sTitle + "_" + sName + "_" + sRev + "_" + sType);
                                            }
                                            else
                                            {
                                                bUpToDate = true;
                                            }
                                        }
                                    }
                                    else if (maturity == 1)
                                    {
                                        if ((string.Equals(CollabSpace, sCollabSpace)) && ((string.Equals("RELEASED", sCurrentState)) || (string.Equals("FROZEN", sCurrentState))) && (string.Equals(curUser, sOwner)))
                                        {
                                            m_XCADFiles.Add(member);
                                            if (!isDSDOuptodate(sType, fileType))
                                            {
                                                // storing the Title of the file, displayName, revision, instance id
                                                dwgInst_Ids.Add(sTitle + "_" + sName + "_" + sRev + "_" + sType);
                                            }
                                            else
                                            {
                                                bUpToDate = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if ((string.Equals(CollabSpace, sCollabSpace)) && (string.Equals("IN_WORK", sCurrentState)) && (string.Equals(curUser, sOwner)))
                                        {
                                            m_XCADFiles.Add(member);
                                            if (!isDSDOuptodate(sType, fileType))
                                            {
                                                // storing the Title of the file, displayName, revision, instance id
                                                dwgInst_Ids.Add(sTitle + "_" + sName + "_" + sRev + "_" + sType);
                                            }
                                            else
                                            {
                                                bUpToDate = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The loop continues only while totalItems equals the page size. For example,
                    // with maxRes 1000, a reply of 1000 moves skip to 1000 and requests again,
                    // while a reply of 740 ends the loop.
                    if (tItems == maxRes)
                    {
                        skipRes += tItems;
                        urlWithParamWithLoop = urlWithParam + skipRes.ToString();
                    }
                }
                while (tItems == maxRes);
            }
            catch
            {
                // Failures in the request, JSON parsing or registry access give null instead of a
                // partial list.
                return null;
            }
            // The strings are copied unchanged into an array, in the order they were found across
            // pages.
            return dwgInst_Ids.Select(i => i.ToString()).ToArray();
        }

        /// <summary>
        /// Returns "Failed" unless every step before the commit succeeds; otherwise it returns
        /// whatever commitDerivedOutputFile reports.
        /// </summary>
        public static string GetTicketforFCSupload(string phid = "", string processFileName = "")
        {
            string dfsTicket = "";
            string bstoreId = "";
            string curToken = "";
            string fcsUploadStatus = "Failed";
            try
            {
                if ((string.IsNullOrEmpty(securityContext)))
                {
                    securityContext = getSecurityContext(in client);
                }
                // A fresh token is taken for each upload and passed into the ticket request.
                curToken = getCSRFToken(in client);
                getCheckInTicketUsing3DSpace(in client, in phid, in curToken, ref dfsTicket, ref bstoreId);
                // Both the ticket and the store id are needed for the upload, so if either is
                // empty the method stops before sending the file.
                if (string.IsNullOrEmpty(dfsTicket) || string.IsNullOrEmpty(bstoreId))
                {
                    return fcsUploadStatus;
                }
                // The location returned by the upload is what the commit step refers to, so an
                // empty one stops the chain here.
                string dfsLocation = uploadFileToDFSusingHttpClient(in processFileName, in dfsTicket, in bstoreId);
                if (string.IsNullOrEmpty(dfsLocation))
                {
                    return fcsUploadStatus;
                }
                int maturity = 0;
                // The commit is always made with maturity 0.
                fcsUploadStatus = commitDerivedOutputFile(in client, in processFileName, in phid, in dfsLocation, in maturity);
            }
            catch (WebException ex)
            {
                // Only WebException is caught here; other exceptions reach the caller, and after a
                // WebException the status still reads "Failed".
                Console.WriteLine(ex.Message);
            }
            return fcsUploadStatus;
        }
    }
}
