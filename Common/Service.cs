/*
 * A single client, made by Init and reached through Instance. Login posts the credentials and
 * keeps the returned token, which Request then sends as a Bearer header on every call. Request
 * returns error answers instead of throwing, and Fetch turns any status other than 200 into a
 * WebException. GetRange, Get and Download read through Fetch. ProxyPort starts, on first use, a
 * loopback listener that replays browser GETs to the server with the token.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Cardio.Common
{
    /// <summary>
    /// Client of the cardiology API server; every view reaches it through Instance.
    /// </summary>
    public class Service
    {
        private readonly string server;
        private string token;
        private HttpListener proxy;
        private int proxyPort;

        private Service(string server)
        {
            this.server = server;
        }

        public static Service Instance { get; private set; }

        public static void Init(string api, int port)
        {
            Instance = new Service("http://" + api + ":" + port + "/");
        }

        /// <summary>
        /// Status code of the last Login; 0 when no answer came.
        /// </summary>
        public int LoginStatus { get; private set; }

        public void Login(string login, string password, Role role)
        {
            // The role is sent as its number, so Patient goes as 5.
            JObject body = new JObject { ["id"] = login, ["password"] = password, ["role"] = (long)role };
            try
            {
                using (HttpWebResponse response = Request("POST", "login", body.ToString()))
                {
                    LoginStatus = (int)response.StatusCode;
                    // A token is stored only on 200; other codes leave any earlier token in place.
                    if (response.StatusCode == HttpStatusCode.OK)
                        token = (string)JObject.Parse(Encoding.UTF8.GetString(Read(response)))["token"];
                }
            }
            catch (WebException)
            {
                // Request returns error statuses, so reaching here means no answer came at all.
                LoginStatus = 0;
            }
        }

        /// <summary>
        /// Rows start to end (inclusive) of the filtered list of type, sorted by order.
        /// </summary>
        public Range GetRange(string type, FilterValue[] filter, string order, bool desc, int start, int end)
        {
            // The type is used unescaped as the path; start 0, end 99, order "id" gives
            // "profile?start=0&end=99&order=id&desc=false".
            string query = type + "?start=" + start + "&end=" + end + "&order=" + Uri.EscapeDataString(order) + "&desc=" + (desc ? "true" : "false");
            // filter may be empty but not null; each condition adds one escaped name=value pair.
            foreach (FilterValue value in filter)
                query += "&" + Uri.EscapeDataString(value.Field.Name) + "=" + Uri.EscapeDataString(value.Value);
            JObject range = JObject.Parse(Encoding.UTF8.GetString(Fetch(query)));
            // Items holds the JSON rows as they came, one JObject per record.
            return new Range { Start = (int)range["start"], Total = (int)range["total"], Items = range["items"].Cast<object>().ToArray() };
        }

        public JObject Get(string type, string id)
        {
            // The id is escaped so that it stays one path segment.
            return JObject.Parse(Encoding.UTF8.GetString(Fetch(type + "/" + Uri.EscapeDataString(id))));
        }

        /// <summary>
        /// Saves {type}/{id} as downloads/{id}-{type}.wav for a wav-N type, .json otherwise.
        /// </summary>
        public void Download(long id, string type)
        {
            // Fetch throws before anything is written if the answer is not 200.
            byte[] data = Fetch(type + "/" + id);
            Directory.CreateDirectory("downloads");
            // The folder is relative to the working directory, and an existing file is
            // overwritten: id 12 with type "wav-2" gives downloads/12-wav-2.wav, and with type
            // "cardiogram" gives downloads/12-cardiogram.json.
            File.WriteAllBytes(Path.Combine("downloads", id + "-" + type + (type.StartsWith("wav-") ? ".wav" : ".json")), data);
        }

        /// <summary>
        /// Loopback port of a listener that passes GETs on to the server with the token, so that
        /// a browser can open the server's pages; started on first use.
        /// </summary>
        public int ProxyPort
        {
            get
            {
                // The lock keeps two first callers from starting two listeners.
                lock (this)
                {
                    if (proxy == null)
                    {
                        // Binding to port 0 makes the system pick a free loopback port, which the
                        // HttpListener then reuses after this socket is stopped.
                        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
                        free.Start();
                        proxyPort = ((IPEndPoint)free.LocalEndpoint).Port;
                        free.Stop();
                        proxy = new HttpListener();
                        proxy.Prefixes.Add("http://localhost:" + proxyPort + "/");
                        proxy.Start();
                        proxy.BeginGetContext(Pass, null);
                    }
                    return proxyPort;
                }
            }
        }

        private void Pass(IAsyncResult result)
        {
            HttpListenerContext context = proxy.EndGetContext(result);
            // The next accept starts before this request is served, so several browser requests
            // can be served at once.
            proxy.BeginGetContext(Pass, null);
            try
            {
                // The leading slash is dropped, so "/static/a.html?x=1" becomes the server base
                // plus "static/a.html?x=1", sent with the token.
                using (HttpWebResponse response = Request("GET", context.Request.Url.PathAndQuery.Substring(1), null))
                {
                    context.Response.StatusCode = (int)response.StatusCode;
                    context.Response.ContentType = response.ContentType;
                    byte[] data = Read(response);
                    context.Response.OutputStream.Write(data, 0, data.Length);
                }
            }
            catch (WebException)
            {
                // No answer from the server gives the browser 502.
                context.Response.StatusCode = (int)HttpStatusCode.BadGateway;
            }
            // Closing sends the response; without it the browser would wait.
            context.Response.Close();
        }

        /// <summary>
        /// The body of a GET; an answer other than 200 throws with its status as the message.
        /// </summary>
        private byte[] Fetch(string path)
        {
            using (HttpWebResponse response = Request("GET", path, null))
            {
                if (response.StatusCode != HttpStatusCode.OK)
                    throw new WebException((int)response.StatusCode + " " + response.StatusDescription + ": " + path);
                return Read(response);
            }
        }

        /// <summary>
        /// The server's answer, an error status included; throws only when no answer came.
        /// </summary>
        private HttpWebResponse Request(string method, string path, string body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(server + path);
            request.Method = method;
            // Before a successful Login no Authorization header is sent.
            if (token != null)
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
            try
            {
                if (body != null)
                {
                    byte[] data = Encoding.UTF8.GetBytes(body);
                    request.ContentType = "application/json";
                    using (Stream stream = request.GetRequestStream())
                        stream.Write(data, 0, data.Length);
                }
                // GetResponse throws a WebException for 4xx and 5xx statuses.
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                return (HttpWebResponse)ex.Response;
            }
        }

        private static byte[] Read(HttpWebResponse response)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                // The whole body is read into memory.
                response.GetResponseStream().CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
