/*
 * Logs a user in to a passport login service over HTTP and reports the outcome as an integer code.
 * verifyLogin may first accept an existing session, then resolves the user name and replaces the
 * shared static handler and client. It fetches a login ticket with a GET and posts it with the
 * credentials. When the service redirects to the profile page, it takes the CASTGC cookie, stores
 * it through setCasCookies, and adds a SecurityContext header to the shared client so later
 * requests on that client carry it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Http;


using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;


namespace swBackOfficeTask
{
    public partial class swPlatformUtils
    {
        /// <summary>
        /// Returns 0 on success, 1 for an empty user name or password, 2 when the response body
        /// holds the bad-credentials key, 4 on a redirect to the TOTP page, and 3 otherwise.
        /// </summary>
        public static int verifyLogin(string password, string strUserName = "", bool bCheckCASCookie = false)
        {
            
            // With an empty password and the cookie check requested, any non-empty name from
            // GetUserName counts as logged in, and no request is sent.
            if (bCheckCASCookie && password == "")
            {
                string iID = GetUserName();
                if (String.Empty != iID)
                {
                    return 0;

                }
            }

            int iRet = 3;
            string userName = "";
            // An empty strUserName falls back to the name stored in the registry.
            if (strUserName == "")
                userName = getUserNameFromRegistry();
            else
                userName = strUserName;
            if (userName == "" || password == "")
                return 1;
            
            try
            {


                string lt = "", castgc = "";
                string s_passportURL = getPassportURL();

                // The earlier login's handler and client are disposed and replaced, so each
                // attempt starts with an empty cookie container.
                if (handler != null)
                    handler.Dispose();
                if (client != null)
                    client.Dispose();
                handler = null;
                client = null;

                // for tls 1.1 and 1.2 support
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                
                Uri P_uri = new Uri(passportURL);
                handler = new HttpClientHandler();
                handler.CookieContainer = new CookieContainer(20);
                client = new HttpClient(handler);

                string passport_url = s_passportURL + "/login?type=1";
                // get the login ticket; 
                using (HttpResponseMessage response = client.GetAsync(passport_url).Result)
                using (HttpContent content = response.Content)
                {
                    // .Result blocks until the body arrives. The ticket comes wrapped in double
                    // quotes, which are trimmed, so "abc" becomes abc.
                    lt = content.ReadAsStringAsync().Result;
                    if (lt != "")
                    {
                        lt = lt.Trim(new char[] { '\"' });
                    }

                }
                if (lt == "")
                {
                    // An empty ticket is only traced; the form is still posted with an empty lt.
                    Trace.WriteLine("Error retrieving login ticket");
                }
                
                string login_url = s_passportURL + "/login";

                // now the login form.. the url is the same, but now we're using more params
                var formcontent = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("lt", lt),
                    new KeyValuePair<string, string>("username", userName),
                    new KeyValuePair<string, string>("password", password)
                });

                // The form goes to the same /login?type=1 address. HttpClient follows redirects by
                // default, so the request URI read below is the final one.
                using (HttpResponseMessage response = client.PostAsync(passport_url, formcontent).Result)
                using (HttpContent content = response.Content)
                {
                    string result = content.ReadAsStringAsync().Result;

                    string url = response.RequestMessage.RequestUri.ToString();
                    
                    if (url.Contains("/my-profile") )
                    {
                        // we are logged in, so get our CASTGC for doing authorites
                        Uri cas_uri = new Uri(login_url);
                        CookieCollection CC_castgc = handler.CookieContainer.GetCookies(cas_uri);
                        foreach (Cookie current in CC_castgc)
                        {
                            string suffix = "CASTGC";
                            string tenant = getTenant();
                            tenant = tenant.ToLower();
                            
                            string prefixed_suffix = "CASTGC_" + tenant;

                            // Either the bare CASTGC cookie or one suffixed with the lower-cased
                            // tenant matches; tenant Sales gives CASTGC_sales.
                            if (current.Name == suffix || current.Name == prefixed_suffix)
                            {
                                castgc = current.Value;
                                castgc = "CASTGC=" + castgc;
                                if (castgc != "")
                                {
                                    //now write the CASTGC out to registry..
                                    setCasCookies(castgc);
                                    Trace.WriteLine("Got updated cas cookies");
                                    // The security context is fetched with the client that now
                                    // holds the login cookies, and only then added as a default
                                    // header.
                                    securityContext = getSecurityContext(client);
                                    // now add the security context t the cleint
                                    client.DefaultRequestHeaders.Add("SecurityContext", securityContext);
                                    return 0;  // success!
                                }
                            }

                        }
                        
                    }
                    else if (url.Contains("login/totp")) // if 2FA is enabled (multifactor auth)
                    {
                        return 4;
                    }
                    
                    // Reached when no matching cookie was found on the profile redirect, or when
                    // the service returned some other page.
                    if (result.Contains("error.authentication.credentials.bad"))
                    {
                        iRet = 2;  // bad login or password error..
                    }

                }

                if (castgc == "")
                {
                    Trace.WriteLine("Error retrieving cas cookies");
                }

            }
            catch (Exception ex)
            {
                // Network, URI and blocking-wait exceptions end up here, and the method returns
                // the current code, normally 3.
                Console.WriteLine(ex.Message);
            }

            return iRet;
        }
    }
}
