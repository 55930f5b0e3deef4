// Stand-in for the game's web API server: status.json, news.json, blank offer images and the api/ routes the game's
// WebAPIRequest classes send, on http://127.0.0.1:PORT/. Form fields are read from the body of
// any method; replies are JSON of the payload class each request reads, or the plain text a few
// requests expect. An unknown session token answers 503, which makes the game log in again.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Siege.Server
{
    /// <summary>One request: the path's wildcard segments in order, the form fields and the session's player.</summary>
    public class Call
    {
        public List<string> Args = new List<string>();
        public NameValueCollection Form;
        public Player Player;
        public string Token;

        public string Field(string name) { return Form[name] ?? string.Empty; }
        public int Int(int arg) { return int.Parse(Args[arg]); }
        public bool Bool(int arg) { return bool.Parse(Args[arg]); }
    }

    /// <summary>A reply with a status code other than 200 and no body.</summary>
    public class Status
    {
        public int Code;
        public Status(int code) { Code = code; }
    }

    public partial class WebApi
    {
        readonly SiegeServer server;
        readonly HttpListener listener = new HttpListener();
        readonly List<KeyValuePair<string[], Func<Call, object>>> routes = new List<KeyValuePair<string[], Func<Call, object>>>();
        public readonly int Port;

        MetaRuleset Meta { get { return server.Meta; } }

        public WebApi(SiegeServer server, int port)
        {
            this.server = server;
            Port = port != 0 ? port : FreePort();
            AddRoutes();
            listener.Prefixes.Add("http://" + SiegeServer.Host + ":" + Port + "/");
            listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "web api" }.Start();
        }

        static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Stop()
        {
            listener.Close();
        }

        /// <summary>"{s}" is the session token, "*" any segment handed to the handler in order.</summary>
        void Add(string pattern, Func<Call, object> handler)
        {
            routes.Add(new KeyValuePair<string[], Func<Call, object>>(pattern.Split('/'), handler));
        }

        void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Task.Run(() => Serve(context));
            }
        }

        void Serve(HttpListenerContext context)
        {
            int code = 200;
            string body = string.Empty;
            string type = "application/json";
            byte[] image = null;
            try
            {
                string form;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    form = reader.ReadToEnd();
                }
                object reply = Dispatch(context.Request.Url, HttpUtility.ParseQueryString(form));
                if (reply is Status)
                {
                    code = ((Status)reply).Code;
                }
                else if (reply is byte[])
                {
                    image = (byte[])reply;
                    type = "image/png";
                }
                else if (reply is string)
                {
                    body = (string)reply;
                    type = "text/plain";
                }
                else
                {
                    lock (server.Sync)
                    {
                        body = JsonConvert.SerializeObject(reply);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("web api: " + context.Request.Url.AbsolutePath + ": " + ex);
                code = 500;
                body = ex.Message;
                type = "text/plain";
            }
            try
            {
                byte[] bytes = image ?? Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = code;
                context.Response.ContentType = type;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        /// <summary>The offers' art is missing: every offer image is this blank 1x1 PNG.</summary>
        static readonly byte[] BlankImage = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        object Dispatch(Uri url, NameValueCollection form)
        {
            string path = url.AbsolutePath.Trim('/');
            NameValueCollection query = HttpUtility.ParseQueryString(url.Query);
            foreach (string key in query.AllKeys.Where(k => k != null && form[k] == null))
            {
                form[key] = query[key];
            }
            if (path == "status.json")
            {
                return new JObject { { "status", "up" }, { "key", server.LoginKey } };
            }
            if (path == "news.json")
            {
                return JToken.Parse(server.NewsJson);
            }
            if (path.StartsWith("offers/", StringComparison.Ordinal))
            {
                return BlankImage;
            }
            if (!path.StartsWith("api/", StringComparison.Ordinal))
            {
                return new Status(404);
            }
            string[] segments = path.Substring(4).Split('/').Select(Uri.UnescapeDataString).ToArray();
            foreach (KeyValuePair<string[], Func<Call, object>> route in routes)
            {
                string[] pattern = route.Key;
                if (pattern.Length != segments.Length)
                {
                    continue;
                }
                Call call = new Call { Form = form };
                bool matches = true;
                for (int i = 0; i < pattern.Length && matches; ++i)
                {
                    if (pattern[i] == "*") { call.Args.Add(segments[i]); }
                    else if (pattern[i] == "{s}") { call.Token = segments[i]; }
                    else { matches = string.Equals(pattern[i], segments[i], StringComparison.OrdinalIgnoreCase); }
                }
                if (!matches)
                {
                    continue;
                }
                lock (server.Sync)
                {
                    if (call.Token != null && !server.Sessions.TryGetValue(call.Token, out call.Player))
                    {
                        return new Status(503);
                    }
                    object reply = route.Value(call);
                    if (call.Player != null)
                    {
                        server.KeepDealState(call.Player);
                    }
                    return reply;
                }
            }
            return new Status(404);
        }
    }
}
