// Stand-in for BestHTTP (Best HTTP/2 Pro): HTTPRequest, a small working replacement over
// System.Net.Http. Send() runs the request on a pool thread and delivers the callback on the
// engine loop's thread (HTTPManager, in the frame's update); a timeout, refused connection or other
// transport failure calls back with a null response.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
    public class HTTPRequest
    {
        static readonly Dictionary<TimeSpan, HttpClient> clients = new Dictionary<TimeSpan, HttpClient>();

        readonly OnRequestFinishedDelegate callback;
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

        public Uri Uri { get; private set; }
        public HTTPMethods MethodType { get; private set; }
        public TimeSpan ConnectTimeout { get; set; }
        public TimeSpan Timeout { get; set; }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            this.callback = callback;
            ConnectTimeout = TimeSpan.FromSeconds(20);
            Timeout = TimeSpan.FromSeconds(60);
        }

        /// <summary>
        /// Fields are sent as an application/x-www-form-urlencoded body, with any method (the game
        /// adds fields to some GETs).
        /// </summary>
        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddHeader(string name, string value)
        {
            headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public HTTPRequest Send()
        {
            Task.Run(() => Run());
            return this;
        }

        async Task Run()
        {
            HTTPResponse response = null;
            try
            {
                using (var message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri))
                using (var cts = new CancellationTokenSource(Timeout))
                {
                    if (fields.Count > 0 && MethodType != HTTPMethods.Head)
                        message.Content = new FormUrlEncodedContent(fields);
                    foreach (var h in headers)
                    {
                        if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null)
                            message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    using (var reply = await Client(ConnectTimeout).SendAsync(message, cts.Token).ConfigureAwait(false))
                    {
                        byte[] data = await reply.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
                        response = new HTTPResponse((int)reply.StatusCode, reply.ReasonPhrase, data);
                    }
                }
            }
            catch (Exception)
            {
                // A failure gives a null response and nothing more; BestHTTP also calls back with
                // a null response, but it records the failure in the request's State and
                // Exception, which this stub does not have.
                response = null;
            }
            if (callback != null)
                HTTPManager.Finished(() => callback(this, response));
        }

        static HttpClient Client(TimeSpan connectTimeout)
        {
            lock (clients)
            {
                HttpClient client;
                if (!clients.TryGetValue(connectTimeout, out client))
                {
                    client = new HttpClient(new SocketsHttpHandler { ConnectTimeout = connectTimeout });
                    client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
                    clients.Add(connectTimeout, client);
                }
                return client;
            }
        }
    }
}
