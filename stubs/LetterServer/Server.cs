// Stand-in for the game's letter server: answers every action SoldeLia.Mailman sends, over HTTP on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LetterServer
{
    class User { public string guid, secret, signature, created; public List<string> stickers = new List<string>(), newStickers = new List<string>(), adminSeen = new List<string>(); }
    class Request { public string requestguid, userguid, request, signature, timestamp; public bool deleted; }
    class Response { public string responseguid, requestguid, responderguid, response, signature, stickerid, timestamp; public string opened = "", acknowledged = "", acksticker = ""; public bool ackReceived, quarantined; }
    class Airplane { public string contentguid, userguid, content, timestamp; }
    class Report { public string userguid, contentguid, contentType, reason, labels, timestamp; }
    class Feedback { public string userguid, feedback, timestamp; }

    class Data
    {
        public List<User> users = new List<User>();
        public List<Request> requests = new List<Request>();
        public List<Response> responses = new List<Response>();
        public List<Airplane> airplanes = new List<Airplane>();
        public List<Report> reports = new List<Report>();
        public List<Feedback> feedback = new List<Feedback>();
    }

    class Reply { public string status = "ok", errorMessage = "", latestClientVersion; public Body body; }
    class Body { public JObject user; public int requestsFullSetSize, responsesFullSetSize; public List<object> requests = new List<object>(), responses = new List<object>(), airplanes = new List<object>(); }
    class Refusal : Exception { public Refusal(string message) : base(message) { } }

    public class Server
    {
        public const string ClientVersion = "2022.07.07";
        const int PageSize = 10, ApiVersion = 5;
        const string ContactWarning = "Letters here are anonymous, and yours looks like it may hold contact details "
            + "(an email address, a web link or a phone number). Do you want to send it anyway?";

        readonly object gate = new object();
        readonly string dataFile, latestVersion;
        readonly List<string> startingStickers, adminMessages;
        readonly Data data;
        HttpListener listener;
        bool dirty;

        public int Port { get; private set; }

        /// <summary>Port 0 picks a free port at Start. A null dataFile keeps the data in memory only.</summary>
        public Server(int port, string dataFile, string latestVersion, IEnumerable<string> startingStickers, IEnumerable<string> adminMessages)
        {
            Port = port;
            this.dataFile = dataFile;
            this.latestVersion = string.IsNullOrEmpty(latestVersion) ? ClientVersion : latestVersion;
            this.startingStickers = (startingStickers ?? Enumerable.Empty<string>()).Where(s => s != "").ToList();
            this.adminMessages = (adminMessages ?? Enumerable.Empty<string>()).Where(s => s != "").ToList();
            data = dataFile != null && File.Exists(dataFile)
                ? JsonConvert.DeserializeObject<Data>(File.ReadAllText(dataFile)) ?? new Data()
                : new Data();
        }

        public void Start()
        {
            if (Port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Start();
            Task.Run(Loop);
        }

        public void Stop()
        {
            if (listener == null)
                return;
            listener.Close();
            listener = null;
        }

        async Task Loop()
        {
            HttpListener l = listener;
            while (l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await l.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            try
            {
                NameValueCollection f = HttpUtility.ParseQueryString(ctx.Request.Url.Query);
                if (ctx.Request.HasEntityBody)
                    using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                        f.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
                string ip = ctx.Request.RemoteEndPoint.Address.ToString();
                string text, type = "application/json";
                if (f["action"] == "notifications")
                {
                    type = "text/html";
                    text = Notifications(f["id"], out int code);
                    ctx.Response.StatusCode = code;
                }
                else
                    text = Handle(f, ip);
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                ctx.Response.ContentType = type + "; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception e)
            {
                Console.WriteLine(Now() + " failed to serve: " + e.Message);
                try { ctx.Response.StatusCode = 500; } catch (Exception) { }
            }
            finally
            {
                try { ctx.Response.Close(); } catch (Exception) { }
            }
        }

        string Handle(NameValueCollection f, string ip)
        {
            string action = f["action"] ?? "";
            Reply reply;
            lock (gate)
            {
                dirty = false;
                try
                {
                    if (int.TryParse(f["apiVersion"], out int api) && api < ApiVersion)
                        throw new Refusal("This version of the game is too old for the post office. Please update it.");
                    reply = Act(action, f, ip);
                }
                catch (Refusal r)
                {
                    reply = new Reply { status = "error", errorMessage = r.Message };
                }
                if (dirty)
                    Save();
            }
            reply.latestClientVersion = latestVersion;
            string who = string.IsNullOrEmpty(f["userguid"]) ? "-" : f["userguid"];
            Console.WriteLine(Now() + " " + action + " " + who + " " + reply.status
                + (reply.status == "ok" ? "" : ": " + reply.errorMessage));
            return JsonConvert.SerializeObject(reply, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }

        Reply Act(string action, NameValueCollection f, string ip)
        {
            if (action == "checkVersion")
                return new Reply { body = new Body() };
            if (action == "createUser")
            {
                string signature = Required(f["signature"], "Please choose a signature.");
                var u = new User { guid = Guid.NewGuid().ToString(), secret = NewSecret(), signature = signature, created = Now() };
                u.stickers.AddRange(startingStickers);
                data.users.Add(u);
                dirty = true;
                return Ok(u, ip, true);
            }

            User me = SignIn(f["userguid"], f["secret"]);
            switch (action)
            {
                case "getUser":
                {
                    List<string> news = adminMessages.Where(m => !me.adminSeen.Contains(m)).ToList();
                    me.adminSeen.AddRange(news);
                    dirty = news.Count > 0;
                    Reply r = Ok(me, ip);
                    r.body.user["adminMessage"] = new JArray(news);
                    return r;
                }
                case "updateSignature":
                    me.signature = Required(f["signature"], "Please choose a signature.");
                    dirty = true;
                    return Ok(me, ip);

                case "createRequest":
                {
                    string text = Required(f["request"], "Your letter is empty.");
                    if (NeedsConfirm(f, text))
                        return Confirm(me, ip);
                    Request q = data.requests.Find(x => x.requestguid == f["requestguid"]);
                    if (q == null)
                    {
                        q = new Request { requestguid = NewGuid(f["requestguid"]), userguid = me.guid, request = text, signature = me.signature, timestamp = Now() };
                        data.requests.Add(q);
                        dirty = true;
                    }
                    Reply r = Ok(me, ip);
                    r.body.requests.Add(RequestJson(q));
                    return r;
                }
                case "createResponse":
                {
                    string text = Required(f["response"], "Your letter is empty.");
                    Request q = data.requests.Find(x => x.requestguid == f["requestguid"] && !x.deleted);
                    if (q == null)
                        throw new Refusal("That request is no longer there.");
                    if (NeedsConfirm(f, text))
                        return Confirm(me, ip);
                    Response p = data.responses.Find(x => x.responseguid == f["responseguid"]);
                    if (p == null)
                    {
                        string sticker = f["stickerid"] ?? "";
                        p = new Response { responseguid = NewGuid(f["responseguid"]), requestguid = q.requestguid, responderguid = me.guid,
                            response = text, signature = me.signature, stickerid = sticker, timestamp = Now() };
                        data.responses.Add(p);
                        User owner = data.users.Find(x => x.guid == q.userguid);
                        if (owner != null && sticker != "" && !owner.stickers.Contains(sticker) && !owner.newStickers.Contains(sticker))
                            owner.newStickers.Add(sticker);
                        dirty = true;
                    }
                    Reply r = Ok(me, ip);
                    r.body.responses.Add(ResponseJson(p));
                    return r;
                }
                case "createAirplane":
                {
                    string text = Required(f["content"], "Your paper airplane is blank.");
                    if (NeedsConfirm(f, text))
                        return Confirm(me, ip);
                    Airplane a = data.airplanes.Find(x => x.contentguid == f["contentguid"]);
                    if (a == null)
                    {
                        a = new Airplane { contentguid = NewGuid(f["contentguid"]), userguid = me.guid, content = text, timestamp = Now() };
                        data.airplanes.Add(a);
                        dirty = true;
                    }
                    Reply r = Ok(me, ip);
                    r.body.airplanes.Add(AirplaneJson(a));
                    return r;
                }
                case "getPublicRequests":
                {
                    List<Request> open = data.requests.Where(q => !q.deleted && q.userguid != me.guid
                            && !data.responses.Any(p => p.requestguid == q.requestguid && p.responderguid == me.guid)
                            && !Reported(me, q.requestguid))
                        .OrderBy(Count).ToList();
                    Reply r = Ok(me, ip);
                    r.body.requestsFullSetSize = open.Count;
                    r.body.requests.AddRange(open.Take(PageSize).Select(RequestJson));
                    return r;
                }
                case "getRequestSet":
                {
                    List<Request> mine = MyRequests(me);
                    Reply r = Ok(me, ip);
                    r.body.requestsFullSetSize = mine.Count;
                    r.body.requests.AddRange(Page(mine, f).Select(RequestJson));
                    return r;
                }
                case "getResponseSet":
                {
                    Request q = MyRequest(me, f["requestguid"]);
                    List<Response> replies = Replies(q).ToList();
                    Reply r = Ok(me, ip);
                    r.body.responsesFullSetSize = replies.Count;
                    r.body.responses.AddRange(Page(replies, f).Select(ResponseJson));
                    return r;
                }
                case "getInboxSortedByNewestResponse":
                {
                    List<Request> mine = MyRequests(me);
                    List<Response> replies = Inbox(me).ToList();
                    List<Response> page = Page(replies, f).ToList();
                    Reply r = Ok(me, ip);
                    r.body.responsesFullSetSize = replies.Count;
                    r.body.requestsFullSetSize = mine.Count;
                    r.body.responses.AddRange(page.Select(ResponseJson));
                    r.body.requests.AddRange(mine.Where(q => page.Any(p => p.requestguid == q.requestguid)).Select(RequestJson));
                    return r;
                }
                case "openResponse":
                {
                    Response p = MyReply(me, f["responseguid"]);
                    if (p.opened == "")
                        p.opened = Now();
                    if (me.newStickers.Remove(p.stickerid) && !me.stickers.Contains(p.stickerid))
                        me.stickers.Add(p.stickerid);
                    dirty = true;
                    return Ok(me, ip);
                }
                case "createResponseAck":
                {
                    Response p = MyReply(me, f["responseguid"]);
                    if (p.acknowledged == "")
                    {
                        p.acknowledged = Now();
                        p.acksticker = f["stickerid"] ?? "";
                        dirty = true;
                    }
                    return Ok(me, ip);
                }
                case "markResponseAckReceived":
                {
                    Response p = data.responses.Find(x => x.responseguid == f["responseguid"] && x.responderguid == me.guid && x.acknowledged != "");
                    if (p == null)
                        throw new Refusal("There is no thanks for that letter.");
                    p.ackReceived = true;
                    if (p.acksticker != "" && !me.stickers.Contains(p.acksticker))
                        me.stickers.Add(p.acksticker);
                    me.newStickers.Remove(p.acksticker);
                    dirty = true;
                    return Ok(me, ip);
                }
                case "deleteRequest":
                    MyRequest(me, f["requestguid"]).deleted = true;
                    dirty = true;
                    return Ok(me, ip);

                case "quarantineOwnedResponse":
                    MyReply(me, f["contentguid"]).quarantined = true;
                    dirty = true;
                    return Ok(me, ip);

                case "reportContent":
                    return Keep(me, ip, new Report { contentguid = f["contentGUID"], contentType = f["contentType"], reason = f["reason"], labels = f["labelList"] });
                case "reportRequest":
                    return Keep(me, ip, new Report { contentguid = f["requestguid"], contentType = "request", reason = f["reason"], labels = "" });
                case "reportResponse":
                    return Keep(me, ip, new Report { contentguid = f["responseguid"], contentType = "response", reason = f["reason"], labels = "" });

                case "userFeedback":
                {
                    var fb = new Feedback { userguid = me.guid, feedback = Required(f["feedback"], "Your feedback is empty."), timestamp = Now() };
                    data.feedback.Add(fb);
                    dirty = true;
                    Console.WriteLine(Now() + " feedback from " + me.guid + ": " + fb.feedback);
                    return Ok(me, ip);
                }
                case "getAirplanes":
                {
                    bool window = TryTime(f["upper"], out DateTime upper) & TryTime(f["lower"], out DateTime lower);
                    List<Airplane> found = Enumerable.Reverse(data.airplanes).Where(a => a.userguid != me.guid && !Reported(me, a.contentguid)
                        && (!window || !TryTime(a.timestamp, out DateTime t) || t < lower || t > upper)).ToList();
                    Reply r = Ok(me, ip);
                    r.body.airplanes.AddRange(found.Take(PageSize).Select(AirplaneJson));
                    return r;
                }
            }
            throw new Refusal("Unknown action: " + action);
        }

        User SignIn(string guid, string secret)
        {
            if (!Guid.TryParse(guid, out _))
                throw new Refusal("Could not recognize user id format");
            User u = data.users.Find(x => string.Equals(x.guid, guid, StringComparison.OrdinalIgnoreCase));
            if (u == null)
                throw new Refusal("User does not exist");
            if (u.secret != secret)
                throw new Refusal("The secret does not match this user");
            return u;
        }

        Reply Ok(User u, string ip, bool withSecret = false)
        {
            var user = JObject.FromObject(new
            {
                guid = u.guid,
                signature = u.signature,
                isAuthenticated = true,
                ip = ip,
                stickers = u.stickers,
                newStickers = u.newStickers,
                adminMessage = new List<string>(),
                newThanks = data.responses.Where(p => p.responderguid == u.guid && p.acknowledged != "" && !p.ackReceived).Select(ResponseJson),
                timestampOfMostRecentUnopenedLetter = Inbox(u).Where(p => p.opened == "").Select(p => p.timestamp).FirstOrDefault() ?? ""
            });
            if (withSecret)
                user["secret"] = u.secret;
            return new Reply { body = new Body { user = user } };
        }

        Reply Confirm(User u, string ip)
        {
            Reply r = Ok(u, ip);
            r.status = "confirm";
            r.errorMessage = ContactWarning;
            return r;
        }

        Reply Keep(User me, string ip, Report report)
        {
            report.userguid = me.guid;
            report.timestamp = Now();
            data.reports.Add(report);
            dirty = true;
            Console.WriteLine(Now() + " report by " + me.guid + " of " + report.contentType + " " + report.contentguid
                + " [" + report.labels + "]: " + report.reason);
            return Ok(me, ip);
        }

        static bool NeedsConfirm(NameValueCollection f, string text)
        {
            return f["confirm"] != "true" && (text.Contains("@") || text.IndexOf("http", StringComparison.OrdinalIgnoreCase) >= 0
                || Regex.IsMatch(text, "[0-9]{7}"));
        }

        bool Reported(User me, string contentguid)
        {
            return data.reports.Any(x => x.userguid == me.guid && x.contentguid == contentguid);
        }

        int Count(Request q)
        {
            return data.responses.Count(p => p.requestguid == q.requestguid && !p.quarantined);
        }

        List<Request> MyRequests(User me)
        {
            return Enumerable.Reverse(data.requests).Where(q => q.userguid == me.guid && !q.deleted).ToList();
        }

        Request MyRequest(User me, string requestguid)
        {
            return data.requests.Find(q => q.requestguid == requestguid && q.userguid == me.guid && !q.deleted)
                ?? throw new Refusal("That request is not yours or is no longer there.");
        }

        IEnumerable<Response> Replies(Request q)
        {
            return Enumerable.Reverse(data.responses).Where(p => p.requestguid == q.requestguid && !p.quarantined);
        }

        IEnumerable<Response> Inbox(User me)
        {
            HashSet<string> mine = new HashSet<string>(data.requests.Where(q => q.userguid == me.guid && !q.deleted).Select(q => q.requestguid));
            return Enumerable.Reverse(data.responses).Where(p => mine.Contains(p.requestguid) && !p.quarantined);
        }

        Response MyReply(User me, string responseguid)
        {
            return Inbox(me).FirstOrDefault(p => p.responseguid == responseguid)
                ?? throw new Refusal("That letter is not one of yours.");
        }

        static IEnumerable<T> Page<T>(List<T> all, NameValueCollection f)
        {
            int.TryParse(f["offset"], out int offset);
            return all.Skip(Math.Max(0, offset)).Take(PageSize);
        }

        object RequestJson(Request q)
        {
            return new { q.requestguid, q.request, q.userguid, q.signature, q.timestamp, responses = Count(q) };
        }

        static object ResponseJson(Response p)
        {
            return new { p.responseguid, p.requestguid, p.responderguid, p.response, p.signature, p.stickerid, p.timestamp, p.opened, p.acknowledged, p.acksticker };
        }

        static object AirplaneJson(Airplane a)
        {
            return new { a.contentguid, a.content, a.userguid, a.timestamp, viewed = false };
        }

        string Notifications(string id, out int code)
        {
            User u;
            int unopened = 0;
            lock (gate)
            {
                u = Guid.TryParse(id, out _) ? data.users.Find(x => string.Equals(x.guid, id, StringComparison.OrdinalIgnoreCase)) : null;
                if (u != null)
                    unopened = Inbox(u).Count(p => p.opened == "");
            }
            code = u == null ? 404 : 200;
            Console.WriteLine(Now() + " notifications " + (id ?? "-") + " " + code);
            string text = u == null ? "No player has that id." : "You have " + unopened + " unopened letter" + (unopened == 1 ? "" : "s") + " waiting.";
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Letters</title></head><body><p>"
                + WebUtility.HtmlEncode(text) + "</p></body></html>";
        }

        void Save()
        {
            if (dataFile == null)
                return;
            string dir = Path.GetDirectoryName(Path.GetFullPath(dataFile));
            Directory.CreateDirectory(dir);
            string tmp = dataFile + ".tmp";
            File.WriteAllText(tmp, JsonConvert.SerializeObject(data, Formatting.Indented));
            File.Move(tmp, dataFile, true);
        }

        static string Required(string value, string message)
        {
            if (string.IsNullOrWhiteSpace(value))
                throw new Refusal(message);
            return value;
        }

        static string NewGuid(string given)
        {
            return Guid.TryParse(given, out Guid g) ? g.ToString() : Guid.NewGuid().ToString();
        }

        static string NewSecret()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        }

        static bool TryTime(string s, out DateTime t)
        {
            return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out t);
        }

        static string Now()
        {
            return DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
