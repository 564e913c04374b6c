// Stands in for the cardiology API server, which cannot be had here: an HttpListener on loopback
// that speaks shared/api.md over its own data.json. It computes no analysis: a recording is a
// generated tone, a method's result only names the method and the cardiogram.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace CardioApi
{
    public class Server : IDisposable
    {
        private static readonly string[] lists = { "profile", "cardiogram", "event", "method" };
        private static readonly string[] paging = { "start", "end", "order", "desc" };
        private readonly string folder = AppDomain.CurrentDomain.BaseDirectory;
        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentDictionary<string, bool> tokens = new ConcurrentDictionary<string, bool>();
        private readonly JObject data;

        public Server(int port)
        {
            data = JObject.Parse(File.ReadAllText(Path.Combine(folder, "data.json")));
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            listener.BeginGetContext(Serve, null);
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            using (new Server(port))
            {
                Console.WriteLine("The stand-in API server listens on http://localhost:" + port + "/");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(Serve, null);
            }
            catch (Exception)
            {
                return;
            }
            HttpListenerResponse response = context.Response;
            try
            {
                Answer(context.Request, response);
            }
            catch (Exception ex)
            {
                Send(response, 400, "text/plain", Encoding.UTF8.GetBytes(ex.Message));
            }
            response.Close();
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            if (request.HttpMethod == "POST" && path[0] == "login")
            {
                Login(request, response);
                return;
            }
            string authorization = request.Headers["Authorization"] ?? "";
            if (!authorization.StartsWith("Bearer ") || !tokens.ContainsKey(authorization.Substring(7)))
            {
                response.StatusCode = 401;
                return;
            }
            if (request.HttpMethod != "GET" || path.Length > 2)
            {
                response.StatusCode = 404;
                return;
            }
            if (path[0] == "static" && path.Length == 2)
            {
                string file = Path.Combine(folder, "static", Path.GetFileName(path[1]));
                if (File.Exists(file))
                    Send(response, 200, file.EndsWith(".html") ? "text/html; charset=utf-8" : "application/octet-stream", File.ReadAllBytes(file));
                else
                    response.StatusCode = 404;
                return;
            }
            if (path.Length == 1 && lists.Contains(path[0]))
            {
                SendJson(response, List(path[0], request.QueryString));
                return;
            }
            JObject cardiogram = Find("cardiogram", path.Length == 2 ? path[1] : null);
            if (path.Length == 2 && lists.Contains(path[0]))
            {
                JObject record = Find(path[0], path[1]);
                if (record != null)
                    SendJson(response, record);
                else
                    response.StatusCode = 404;
            }
            else if (cardiogram != null && path[0].StartsWith("wav-"))
                Send(response, 200, "audio/wav", Wav(int.Parse(path[0].Substring(4))));
            else if (cardiogram != null && Find("method", path[0]) != null)
                SendJson(response, new JObject { ["method"] = path[0], ["cardiogram"] = cardiogram["id"] });
            else
                response.StatusCode = 404;
        }

        /// <summary>
        /// 401 for no such account or a wrong password, 403 for another role, else a new token.
        /// </summary>
        private void Login(HttpListenerRequest request, HttpListenerResponse response)
        {
            JObject body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = JObject.Parse(reader.ReadToEnd());
            string id = (string)body["id"] ?? "";
            JObject account = Find("profile", id);
            if (account == null || (string)data["passwords"][id] != (string)body["password"])
                response.StatusCode = 401;
            else if ((long)account["role"] != (long)body["role"])
                response.StatusCode = 403;
            else
            {
                string token = Guid.NewGuid().ToString("N");
                tokens[token] = true;
                SendJson(response, new JObject { ["token"] = token });
            }
        }

        /// <summary>
        /// The records that every filter keeps, sorted by order, from start to end inclusive.
        /// </summary>
        private JObject List(string type, NameValueCollection query)
        {
            IEnumerable<JObject> records = data[type].Children<JObject>();
            foreach (string name in query.AllKeys.Where(key => key != null && !paging.Contains(key)))
            {
                JValue value = Value(query[name]);
                bool min = name.Length > 3 && name.StartsWith("min"), max = name.Length > 3 && name.StartsWith("max");
                string field = min || max ? char.ToLowerInvariant(name[3]) + name.Substring(4) : name;
                records = records.Where(record => record[field] != null && record[field].Type != JTokenType.Null).Where(record =>
                    min ? Compare(record[field], value) >= 0 : max ? Compare(record[field], value) <= 0 : Compare(record[field], value) == 0).ToList();
            }
            string order = query["order"] ?? "id";
            Comparer<JToken> comparer = Comparer<JToken>.Create(Compare);
            JObject[] sorted = (query["desc"] == "true" ? records.OrderByDescending(record => record[order], comparer) : records.OrderBy(record => record[order], comparer)).ToArray();
            int start = int.Parse(query["start"]);
            int end = int.Parse(query["end"]);
            return new JObject
            {
                ["start"] = start,
                ["total"] = sorted.Length,
                ["items"] = new JArray(sorted.Skip(start).Take(end - start + 1)),
            };
        }

        /// <summary>
        /// Numbers as numbers, anything else as text.
        /// </summary>
        private static int Compare(JToken a, JToken b)
        {
            if (IsNumber(a) && IsNumber(b))
                return ((double)a).CompareTo((double)b);
            return string.CompareOrdinal(a == null ? "" : a.ToString(), b == null ? "" : b.ToString());
        }

        private static bool IsNumber(JToken token)
        {
            return token != null && (token.Type == JTokenType.Integer || token.Type == JTokenType.Float);
        }

        private static JValue Value(string text)
        {
            double number;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? new JValue(number) : new JValue(text);
        }

        private JObject Find(string type, string id)
        {
            return data[type].Children<JObject>().FirstOrDefault(record => record["id"].ToString() == id);
        }

        /// <summary>
        /// A short 16-bit mono tone, its pitch set by the recording kind.
        /// </summary>
        private static byte[] Wav(int kind)
        {
            const int rate = 8000, samples = 4000;
            MemoryStream memory = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memory);
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            writer.Write(36 + samples * 2);
            writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(rate);
            writer.Write(rate * 2);
            writer.Write((short)2);
            writer.Write((short)16);
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write(samples * 2);
            for (int i = 0; i < samples; i++)
                writer.Write((short)(8000 * Math.Sin(2 * Math.PI * (kind + 200) * i / rate)));
            writer.Flush();
            return memory.ToArray();
        }

        private static void SendJson(HttpListenerResponse response, JObject json)
        {
            Send(response, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(json.ToString()));
        }

        private static void Send(HttpListenerResponse response, int status, string type, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = type;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
