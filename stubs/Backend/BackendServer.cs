// Stands in for the product's web backend (CMSettings.PrivoRiaBaseURL): an HttpListener on
// 127.0.0.1 that keeps what it receives in memory and answers from it. This file: the listener,
// request parsing, sign-in sessions and the public in-process API used by tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace Backend
{
    public partial class BackendServer
    {
        public const string CookieName = "_privoria_session";
        readonly HttpListener listener = new HttpListener();
        readonly object gate = new object();
        Thread thread;
        int nextTemplate = 1, nextList = 1, nextCampaign = 1, nextTask = 1;

        readonly Dictionary<string, User> users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
        readonly List<SfEvent> events = new List<SfEvent>();
        readonly List<AddToSfRecord> addToSf = new List<AddToSfRecord>();
        readonly List<AttachmentRecord> attachments = new List<AttachmentRecord>();
        readonly List<EmailRecord> emails = new List<EmailRecord>();
        readonly List<EmailSessionKey> sessionKeys = new List<EmailSessionKey>();
        readonly List<TrackerRequest> trackerRequests = new List<TrackerRequest>();
        readonly Dictionary<string, Tracker> trackers = new Dictionary<string, Tracker>();
        readonly List<TrackerHit> hits = new List<TrackerHit>();
        readonly List<RecipientList> lists = new List<RecipientList>();
        readonly List<Campaign> campaigns = new List<Campaign>();
        readonly List<SendStatus> statuses = new List<SendStatus>();
        readonly List<Template> templates = new List<Template>();
        readonly HashSet<string> proxyRefusals = new HashSet<string>();
        readonly Dictionary<string, List<Newtonsoft.Json.Linq.JObject>> sfRecords = new Dictionary<string, List<Newtonsoft.Json.Linq.JObject>>(StringComparer.OrdinalIgnoreCase);
        string updateVersion = "0.0.0.0";
        List<string> updateNotes = new List<string>();
        byte[] installer;

        public BackendServer(int port = 5080)
        {
            Port = port;
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
        }

        public int Port { get; }
        /// <summary>http://127.0.0.1:{port}/ (with the trailing slash the callers expect).</summary>
        public string BaseUrl { get; }

        public void Start()
        {
            EmptyBodies.Install();
            listener.Start();
            thread = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext c;
                    try { c = listener.GetContext(); } catch { break; }
                    ThreadPool.QueueUserWorkItem(_ => Serve(c));
                }
            }) { IsBackground = true, Name = "Backend" };
            thread.Start();
        }

        public void Stop()
        {
            try { listener.Stop(); listener.Close(); } catch { }
        }

        // ---- in-process API (tests) ----

        /// <summary>The account of an address, created on first use.</summary>
        public User GetUser(string email)
        {
            lock (gate)
            {
                if (!users.TryGetValue(email, out var u))
                {
                    var n = users.Count + 1;
                    users[email] = u = new User
                    {
                        Email = email,
                        SfUserId = "005" + n.ToString("D15"),
                        SfOrgId = OrgOf(email),
                        SfBccEmail = "bcc." + "005" + n.ToString("D15") + "@sf.invalid",
                    };
                }
                return u;
            }
        }

        readonly Dictionary<string, string> orgs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        string OrgOf(string email)
        {
            var dom = email.Split('@').Last();
            if (!orgs.TryGetValue(dom, out var id)) orgs[dom] = id = "00D" + (orgs.Count + 1).ToString("D15");
            return id;
        }

        public void SetPaid(string email, bool paid) { lock (gate) GetUser(email).Paid = paid; }

        /// <summary>The next request for the path is answered 407, as an authenticating proxy on the way would.</summary>
        public void RequireProxyAuthenticationOnce(string path) { lock (gate) proxyRefusals.Add(path); }

        /// <summary>Starts a session for the address and returns the Cookie header value ("name=token").</summary>
        public string SignIn(string email)
        {
            GetUser(email);
            var token = Guid.NewGuid().ToString("N");
            lock (gate) sessions[token] = email;
            return CookieName + "=" + token;
        }

        public Template AddTemplate(string name, string owner, string html, DateTime? updatedAt = null, string subject = null)
        {
            lock (gate)
            {
                var t = new Template { Id = nextTemplate++, Name = name, Owner = owner, Html = html, UpdatedAt = updatedAt ?? DateTime.UtcNow, Subject = subject };
                templates.Add(t);
                return t;
            }
        }

        /// <summary>Adds a Salesforce record (e.g. type "EmailTemplate" or "Folder") served to ?table= queries.</summary>
        public void AddSalesforceRecord(string type, object fields)
        {
            var o = Newtonsoft.Json.Linq.JObject.FromObject(fields);
            o.AddFirst(new Newtonsoft.Json.Linq.JProperty("attributes", new Newtonsoft.Json.Linq.JObject { ["type"] = type }));
            lock (gate)
            {
                if (!sfRecords.TryGetValue(type, out var l)) sfRecords[type] = l = new List<Newtonsoft.Json.Linq.JObject>();
                l.Add(o);
            }
        }

        /// <summary>Sets the version served in Outlook/ADXVersion.xml and the file served as Outlook/PrivoRia.exe.</summary>
        public void SetUpdate(string version, byte[] installerFile, params string[] releaseNotes)
        {
            lock (gate) { updateVersion = version; installer = installerFile; updateNotes = releaseNotes.ToList(); }
        }

        List<T> Snap<T>(IEnumerable<T> x) { lock (gate) return x.ToList(); }
        List<Newtonsoft.Json.Linq.JObject> SfRecords(string type) { lock (gate) return sfRecords.TryGetValue(type, out var r) ? r.ToList() : new List<Newtonsoft.Json.Linq.JObject>(); }
        public List<User> Users => Snap(users.Values);
        public Dictionary<string, string> Sessions { get { lock (gate) return new Dictionary<string, string>(sessions); } }
        public List<SfEvent> Events => Snap(events);
        public List<AddToSfRecord> AddToSfRecords => Snap(addToSf);
        public List<AttachmentRecord> Attachments => Snap(attachments);
        public List<EmailRecord> Emails => Snap(emails);
        public List<EmailSessionKey> EmailSessionKeys => Snap(sessionKeys);
        public List<TrackerRequest> TrackerRequests => Snap(trackerRequests);
        public List<Tracker> Trackers => Snap(trackers.Values);
        public List<TrackerHit> TrackerHits => Snap(hits);
        public List<RecipientList> RecipientLists => Snap(lists);
        public List<Campaign> Campaigns => Snap(campaigns);
        public List<SendStatus> SendStatuses => Snap(statuses);
        public List<Template> Templates => Snap(templates);

        // ---- request handling ----

        class Req
        {
            public string Method, Path, RawQuery, ContentType, Token;
            public Dictionary<string, List<string>> Query;
            public byte[] Body;
            public User User;
            public HttpListenerContext Ctx;
            public string Q(string k) => Query.TryGetValue(k, out var l) ? l[0] : null;
            public string Text => Encoding.UTF8.GetString(Body);
        }

        class Reply
        {
            public int Status = 200;
            public string ContentType = "application/json; charset=utf-8", Location;
            public byte[] Body = new byte[0];
            public List<string> Cookies = new List<string>();
        }

        void Serve(HttpListenerContext c)
        {
            Reply r;
            try
            {
                var raw = c.Request.RawUrl ?? "/";
                int qi = raw.IndexOf('?');
                var ms = new MemoryStream();
                if (c.Request.HasEntityBody) c.Request.InputStream.CopyTo(ms);
                var q = new Req
                {
                    Ctx = c,
                    Method = c.Request.HttpMethod.ToUpperInvariant(),
                    Path = Uri.UnescapeDataString(qi < 0 ? raw : raw.Substring(0, qi)).Trim('/'),
                    RawQuery = qi < 0 ? "" : raw.Substring(qi + 1),
                    ContentType = c.Request.ContentType ?? "",
                    Body = ms.ToArray(),
                };
                q.Query = Form(q.RawQuery);
                q.Token = TokenOf(c.Request.Headers["Cookie"]);
                lock (gate) q.User = q.Token != null && sessions.TryGetValue(q.Token, out var em) ? users[em] : null;
                bool refused;
                lock (gate) refused = proxyRefusals.Remove(q.Path);
                r = refused ? Text(407, "Proxy Authentication Required", "text/plain") : Route(q);
            }
            catch (Exception ex)
            {
                r = Text(500, ex.Message, "text/plain");
            }
            try
            {
                var resp = c.Response;
                resp.StatusCode = r.Status;
                resp.ContentType = r.ContentType;
                foreach (var ck in r.Cookies) resp.Headers.Add("Set-Cookie", ck);
                if (r.Location != null) resp.RedirectLocation = r.Location;
                resp.ContentLength64 = r.Body.Length;
                resp.OutputStream.Write(r.Body, 0, r.Body.Length);
                resp.Close();
            }
            catch { }
        }

        /// <summary>Finds the session token in a raw Cookie header ("a=b; _privoria_session=t" or just "t").</summary>
        string TokenOf(string cookie)
        {
            if (string.IsNullOrWhiteSpace(cookie)) return null;
            foreach (var part in cookie.Split(';').Select(p => p.Trim()))
            {
                int i = part.IndexOf('=');
                var v = i < 0 ? part : part.Substring(i + 1);
                if (i < 0 || part.Substring(0, i) == CookieName) lock (gate) if (sessions.ContainsKey(v)) return v;
            }
            return null;
        }

        /// <summary>Parses a form/query string. Keys containing one of rawKeys keep their value as sent
        /// (the callers send those unencoded); the others are URL-decoded. Empty pieces are skipped.</summary>
        static Dictionary<string, List<string>> Form(string s, params string[] rawKeys)
        {
            var d = new Dictionary<string, List<string>>();
            foreach (var p in (s ?? "").Split('&'))
            {
                if (p.Length == 0) continue;
                int i = p.IndexOf('=');
                var k = WebUtility.UrlDecode(i < 0 ? p : p.Substring(0, i));
                var v = i < 0 ? "" : p.Substring(i + 1);
                if (!rawKeys.Any(k.Contains)) v = WebUtility.UrlDecode(v);
                if (!d.TryGetValue(k, out var l)) d[k] = l = new List<string>();
                l.Add(v);
            }
            return d;
        }

        class Part { public string Name, FileName; public byte[] Data; public string Text => Encoding.UTF8.GetString(Data); }

        /// <summary>Parses multipart/form-data. The boundary comes from the Content-Type or, when that is
        /// missing (callers set it after opening the stream), from the first "--" line of the body.
        /// Empty parts (an extra boundary line) are skipped.</summary>
        static List<Part> Multipart(Req q)
        {
            var latin = Encoding.GetEncoding(28591);
            var s = latin.GetString(q.Body);
            var m = System.Text.RegularExpressions.Regex.Match(q.ContentType, "boundary=\"?([^\";]+)");
            string b = m.Success ? m.Groups[1].Value : null;
            if (b == null)
            {
                var first = s.TrimStart('\r', '\n');
                int e = first.IndexOf("\r\n");
                if (!first.StartsWith("--") || e < 0) return new List<Part>();
                b = first.Substring(2, e - 2);
            }
            var parts = new List<Part>();
            foreach (var chunk in s.Split(new[] { "--" + b }, StringSplitOptions.None).Skip(1))
            {
                if (chunk.StartsWith("--")) break;
                var c = chunk.StartsWith("\r\n") ? chunk.Substring(2) : chunk;
                int h = c.IndexOf("\r\n\r\n");
                if (h < 0) continue;
                var head = c.Substring(0, h);
                var data = c.Substring(h + 4);
                if (data.EndsWith("\r\n")) data = data.Substring(0, data.Length - 2);
                var name = System.Text.RegularExpressions.Regex.Match(head, "name=\"([^\"]*)\"");
                if (!name.Success) continue;
                var fn = System.Text.RegularExpressions.Regex.Match(head, "filename=\"([^\"]*)\"");
                parts.Add(new Part { Name = name.Groups[1].Value, FileName = fn.Success ? fn.Groups[1].Value : null, Data = latin.GetBytes(data) });
            }
            return parts;
        }

        static readonly JsonSerializerSettings JsonOut = new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii };

        /// <summary>JSON reply, ASCII only (several readers decode replies as ASCII).</summary>
        static Reply Json(object o, int status = 200) =>
            new Reply { Status = status, Body = Encoding.ASCII.GetBytes(JsonConvert.SerializeObject(o, JsonOut)) };

        static Reply Text(int status, string text, string type) =>
            new Reply { Status = status, ContentType = type, Body = Encoding.UTF8.GetBytes(text) };

        static Reply Fail(int status, string message) => Json(new { status = "failure", message }, status);

        static string FileNameOf(string path) => path?.Split('\\', '/').Last();
    }

    /// <summary>
    /// Mono's HttpListener answers 411 to a PUT or POST with neither Content-Length nor a chunked
    /// body, which is what Mono's HttpWebRequest sends for a PUT without a body. HTTP/1.1 reads
    /// such a request as having an empty body, and so does this listener once this is installed.
    /// </summary>
    static class EmptyBodies
    {
        static bool installed;

        internal static void Install()
        {
            lock (typeof(EmptyBodies))
            {
                var m = typeof(HttpListenerRequest).GetMethod("FinishInitialization", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                // Without the private FinishInitialization method and the cl_set field, nothing is
                // patched, and the listener keeps its own 411 answer to such requests.
                if (installed || m == null || typeof(HttpListenerRequest).GetField("cl_set", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic) == null) return;
                // Harmony patches the method for the whole process, so every HttpListener in it
                // reads a PUT or POST without Content-Length or chunking as empty, not only this
                // server's listener.
                new HarmonyLib.Harmony("stand-in.backend.empty-body").Patch(m, prefix: new HarmonyLib.HarmonyMethod(typeof(EmptyBodies), nameof(Prefix)));
                installed = true;
            }
        }

        static void Prefix(HttpListenerRequest __instance, ref bool ___cl_set)
        {
            if (__instance.Headers["Transfer-Encoding"] == null) ___cl_set = true;
        }
    }
}
