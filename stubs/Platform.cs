// Stand-in for the platform's web services (not the real platform), the calls swPlatformUtils
// makes: the passport login, the document service (security context, CSRF token, check-in ticket,
// xCAD search, derived outputs), the compass list of services, the file-access service's check-in
// ticket and the file store. An HttpListener on 127.0.0.1, at the port its settings name, keeps the
// tickets, the stored files, the xCAD objects and their derived outputs in memory.
//
// Settings, one "key=value" a line, '#' for comments:
//   port=8765, tenant=..., onpremise=1 (files are checked in through the document service; 0: a
//   cloud platform, where the compass names the file-access service that checks them in)
//   user=name|password|second factor 0/1|security context ("ctx::role.organization.collab space")
//   object=Drawing or Product|id|title|name|revision|state|owner|collab space|cad origin|formats in sync (a,b)
// Started, it points the client's settings (HKCU\Software\swBackOfficeTask\Platform) at itself,
// with its first user as the user name, and drops the stored login of an earlier platform.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using Microsoft.Win32;

namespace Platform
{
    public sealed class PlatformServer : IDisposable
    {
        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        readonly HttpListener listener = new HttpListener();
        readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        readonly string url, tenant;
        readonly bool onPremise;
        readonly Dictionary<string, string[]> users = new Dictionary<string, string[]>();
        readonly List<string[]> objects = new List<string[]>();
        // Object id -> format -> file name of its derived outputs in sync.
        readonly Dictionary<string, Dictionary<string, string>> outputs = new Dictionary<string, Dictionary<string, string>>();
        // Every ticket, token and receipt issued -> what it stands for (a user, a session, a file).
        readonly Dictionary<string, string> issued = new Dictionary<string, string>();
        readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

        public PlatformServer(string settingsFile)
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(settingsFile).Where(l => l.Contains("=") && !l.TrimStart().StartsWith("#")))
            {
                string key = line.Substring(0, line.IndexOf('=')).Trim(), value = line.Substring(line.IndexOf('=') + 1);
                string[] fields = value.Split('|');
                if (key == "user") users[fields[0]] = fields;
                else if (key == "object")
                {
                    objects.Add(fields);
                    outputs[fields[1]] = (fields.Length > 9 ? fields[9] : "").Split(',').Where(f => f != "").ToDictionary(f => f, f => "");
                }
                else settings[key] = value;
            }
            url = "http://127.0.0.1:" + settings["port"] + "/";
            tenant = settings["tenant"].ToUpperInvariant();
            onPremise = settings.ContainsKey("onpremise") && settings["onpremise"] == "1";
            listener.Prefixes.Add(url);
            listener.Start();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\swBackOfficeTask\Platform"))
            {
                key.SetValue("SpaceURL", url + "space");
                key.SetValue("PassportURL", url + "passport");
                key.SetValue("CompassURL", url + "compass");
                key.SetValue("Tenant", tenant);
                key.SetValue("UserName", users.Keys.FirstOrDefault() ?? "");
                key.SetValue("OnPremise", onPremise ? 1 : 0);
                key.DeleteValue("CASCookies", false);
            }
        }

        /// <summary>Starts serving on a background thread (the tests' way); Dispose stops it.</summary>
        public static PlatformServer Start(string settingsFile)
        {
            PlatformServer server = new PlatformServer(settingsFile);
            new System.Threading.Thread(server.Serve) { IsBackground = true }.Start();
            return server;
        }

        /// <summary>Answers one request after another until stopped.</summary>
        public void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                try { Handle(context.Request, context.Response); }
                catch (Exception e) { Send(context.Response, 500, e.Message); }
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        string Issue(string prefix, string value)
        {
            string ticket = prefix + Guid.NewGuid().ToString("N").ToUpperInvariant();
            issued[ticket] = value;
            return ticket;
        }

        /// <summary>What a ticket of this kind stands for, or null; a one-time ticket is used up.</summary>
        string Of(string prefix, string ticket, bool take = false)
        {
            string value;
            if (ticket == null || !ticket.StartsWith(prefix) || !issued.TryGetValue(ticket, out value)) return null;
            if (take) issued.Remove(ticket);
            return value;
        }

        static bool HeaderHas(HttpListenerRequest request, string name, Func<string, bool> valid)
        {
            return (request.Headers[name] ?? "").Split(',').Any(v => valid(v.Trim()));
        }

        static void Send(HttpListenerResponse response, int status, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = text.StartsWith("{") || text.StartsWith("\"") ? "application/json" : "text/plain";
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
            response.Close();
        }

        static void Redirect(HttpListenerResponse response, string location, string cookie)
        {
            if (cookie != null) response.Headers.Add("Set-Cookie", cookie + "; path=/");
            response.Redirect(location);
            response.Close();
        }

        static IEnumerable<string> Ids(object referenced)
        {
            return (referenced as object[] ?? new[] { referenced }).Select(r => (string)((Dictionary<string, object>)r)["id"]);
        }

        Dictionary<string, object> Record(string[] o)
        {
            return new Dictionary<string, object> { { "id", o[1] }, { "title", o[2] }, { "name", o[3] }, { "revision", o[4] }, { "state", o[5] },
                { "owner", o[6] }, { "collabspace", o[7] }, { "dsxcad:xCADAttributes", new Dictionary<string, object> { { "cadorigin", o[8] } } } };
        }

        Dictionary<string, object> Outputs(string id)
        {
            object list = outputs[id].Select(f => new { format = f.Key, filename = f.Value, isSync = true }).ToArray();
            return new Dictionary<string, object> { { "id", id }, { "derivedOutputs", new Dictionary<string, object> { { "derivedOutputfiles", list } } } };
        }

        string Ticket(string user)
        {
            return json.Serialize(new { ticketURL = url + "fcs/upload", ticket = Issue("FCS-", user) });
        }

        void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            byte[] data;
            using (MemoryStream stream = new MemoryStream())
            {
                request.InputStream.CopyTo(stream);
                data = stream.ToArray();
            }
            string body = Encoding.UTF8.GetString(data);
            string path = request.Url.AbsolutePath.ToLowerInvariant();
            string post = request.HttpMethod == "POST" ? path : null;
            string user = Of("TGT-", request.Cookies["CASTGC"] == null ? null : request.Cookies["CASTGC"].Value);
            string context = user == null ? null : users[user][3];
            Func<string, bool> byUser = v => Of("CSRF-", v) == user;
            bool signed = user != null && (request.QueryString["tenant"] ?? tenant).ToUpperInvariant() == tenant;

            if (post == "/passport/login")
            {
                Dictionary<string, string> form = body.Split('&').Select(p => p.Split('=')).Where(p => p.Length == 2)
                    .ToDictionary(p => Uri.UnescapeDataString(p[0].Replace('+', ' ')), p => Uri.UnescapeDataString(p[1].Replace('+', ' ')));
                string[] account;
                string session = request.Cookies["SESSION"] == null ? null : request.Cookies["SESSION"].Value;
                // A user whose second factor is on gets only a redirect to the totp page, which in
                // this stub answers every request with a message and takes no code, so that user
                // can never sign in, unlike the platform, which accepts the one-time code there.
                if (session == null || !form.ContainsKey("lt") || Of("LT-", form["lt"], true) != session) Send(response, 403, "error.authentication.loginticket.bad");
                else if (!users.TryGetValue(form["username"], out account) || account[1] != form["password"]) Send(response, 200, "login: error.authentication.credentials.bad");
                else if (account[2] == "1") Redirect(response, url + "passport/login/totp", null);
                else Redirect(response, url + "passport/my-profile", "CASTGC=" + Issue("TGT-", account[0]));
            }
            else if (path == "/passport/login" && request.QueryString["service"] != null)
            {
                if (user == null) Send(response, 401, "not signed in");
                else Send(response, 200, json.Serialize(new { access_token = Issue("ST-", user + "|" + request.QueryString["service"]) }));
            }
            else if (path == "/passport/login")
            {
                string session = request.Cookies["SESSION"] == null ? Guid.NewGuid().ToString("N") : request.Cookies["SESSION"].Value;
                response.Headers.Add("Set-Cookie", "SESSION=" + session + "; path=/");
                Send(response, 200, "\"" + Issue("LT-", session) + "\"");
            }
            else if (path == "/passport/login/totp") Send(response, 200, "login: a second factor is required");
            else if (path == "/passport/my-profile" && user != null) Send(response, 200, json.Serialize(new { name = user }));
            else if (post == "/fcs/upload")
            {
                // multipart/form-data: the job ticket field and the file, read byte for byte.
                string boundary = "--" + request.ContentType.Substring(request.ContentType.IndexOf("boundary=") + 9).Trim('"');
                Dictionary<string, string> parts = new Dictionary<string, string>();
                string fileName = "";
                foreach (string part in Latin1.GetString(data).Split(new[] { boundary }, StringSplitOptions.None).Where(p => p.Contains("\r\n\r\n")))
                {
                    string head = part.Substring(0, part.IndexOf("\r\n\r\n"));
                    Match file = Regex.Match(head, "filename=\"([^\"]*)\"");
                    if (file.Success) fileName = Encoding.UTF8.GetString(Latin1.GetBytes(file.Groups[1].Value));
                    parts[Regex.Match(head, " name=\"([^\"]*)\"").Groups[1].Value] = part.Substring(head.Length + 4, part.Length - head.Length - 6);
                }
                if (!parts.ContainsKey("file_0") || !parts.ContainsKey("__fcs__jobTicket") || Of("FCS-", parts["__fcs__jobTicket"], true) == null) Send(response, 403, "");
                else
                {
                    string receipt = Issue("R-", fileName);
                    files[receipt] = Latin1.GetBytes(parts["file_0"]);
                    Send(response, 200, receipt);
                }
            }
            else if (post == "/dfa/api/v2/modeler/checkinticket")
            {
                string[] service = (Of("ST-", request.QueryString["ticket"], true) ?? "|").Split('|');
                if (service[1] != url + "dfa/api/v2/modeler/checkinticket" || !HeaderHas(request, "SecurityContext", v => v == users[service[0]][3])) Send(response, 403, "");
                else Send(response, 200, "{\"data\":[{\"dataelements\":" + Ticket(service[0]) + "}]}");
            }
            else if (!signed) Send(response, 401, "not signed in");
            else if (path == "/compass/api/v1/services")
            {
                object services = new[] { new { id = "space", url = url + "space" }, new { id = "passport", url = url + "passport" },
                    new { id = onPremise ? "" : "derivedformataccess", url = url + "dfa" } }.Where(service => service.id != "").ToArray();
                Send(response, 200, json.Serialize(new { platforms = new[] { new { id = tenant, services = services } } }));
            }
            else if (path == "/space/resources/pno/person/getsecuritycontext") Send(response, 200, json.Serialize(new { SecurityContext = context }));
            else if (path == "/space/resources/v1/application/csrf") Send(response, 200, json.Serialize(new { csrf = new { name = "ENO_CSRF_TOKEN", value = Issue("CSRF-", user) } }));
            else if (path == "/space/resources/v1/modeler/dsxcad/dsxcad:drawing/search" || path == "/space/resources/v1/modeler/dsxcad/dsxcad:product/search")
            {
                string type = path.Contains("dsxcad:drawing") ? "Drawing" : "Product", search = request.QueryString["$searchStr"] ?? "";
                // Only a search string starting with owner: filters, by exact owner name; any
                // other search string is ignored and every object of the type matches, unlike the
                // platform, which searches for the text.
                List<Dictionary<string, object>> page = objects.Where(o => o[0] == type && (!search.StartsWith("owner:") || o[6] == search.Substring(6)))
                    .Skip(int.Parse(request.QueryString["$skip"] ?? "0")).Take(int.Parse(request.QueryString["$top"] ?? "50")).Select(Record).ToList();
                Send(response, 200, json.Serialize(new Dictionary<string, object> { { "totalItems", page.Count }, { "member", page } }));
            }
            else if (post == "/space/resources/v1/modeler/dsdo/dsdo:derivedoutputs/locate")
            {
                object found = Ids(((Dictionary<string, object>)json.DeserializeObject(body))["referencedObject"]).Where(outputs.ContainsKey).Select(Outputs).ToArray();
                Send(response, 200, json.Serialize(new { member = found }));
            }
            else if (post != null && !(HeaderHas(request, "ENO_CSRF_TOKEN", byUser) && HeaderHas(request, "SecurityContext", v => v == context))) Send(response, 403, "");
            else if (post == "/space/resources/v1/modeler/dsdo/checkinticket" && onPremise)
            {
                string id = Ids(((Dictionary<string, object>)json.DeserializeObject(body))["referencedObject"]).First();
                if (!outputs.ContainsKey(id)) Send(response, 404, "no object " + id);
                else Send(response, 200, "{\"data\":{\"dataelements\":" + Ticket(user) + "}}");
            }
            else if (post == "/space/resources/v1/modeler/dsdo/dsdo:derivedoutputs")
            {
                // The commit: each file received (its receipt) becomes the object's output in sync.
                Dictionary<string, object> commit = (Dictionary<string, object>)json.DeserializeObject(body);
                string id = Ids(commit["referencedObject"]).First();
                Dictionary<string, object>[] committed = ((object[])commit["derivedOutputfiles"]).Cast<Dictionary<string, object>>().ToArray();
                if (!outputs.ContainsKey(id)) Send(response, 404, "no object " + id);
                else if (committed.Any(f => Of("R-", (string)f["receipt"]) == null)) Send(response, 400, "no such file");
                else
                {
                    foreach (Dictionary<string, object> f in committed) outputs[id][(string)f["format"]] = Of("R-", (string)f["receipt"], true);
                    Send(response, 200, json.Serialize(Outputs(id)));
                }
            }
            else Send(response, 404, "no service " + path);
        }
    }
}
