// Stand-in for the sensor portal (sensorportal.example, a server that can't be had): serves upload/productCheck2.php,
// upload/createProduct4.php and upload/uploadDataExtra.php on 127.0.0.1 as the app calls them, keeping the registered
// sensors and their uploads while it runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Stubs
{
    public class SensorPortal : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Dictionary<string, string>> _sensors = new Dictionary<string, Dictionary<string, string>>();
        // the last uploaded JSON of each sensor
        public readonly Dictionary<string, string> Uploads = new Dictionary<string, string>();

        public SensorPortal(int port)
        {
            Url = "http://127.0.0.1:" + port + "/upload/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(Serve);
        }

        public string Url { get; }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                string answer;
                lock (_sensors)
                    answer = Answer(context.Request.Url.AbsolutePath, context.Request.QueryString, body);
                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = answer == null ? 404 : 200;
                context.Response.OutputStream.Write(bytes);
                context.Response.Close();
            }
        }

        private string Answer(string path, System.Collections.Specialized.NameValueCollection query, string body)
        {
            string id = query["productId"];
            switch (path)
            {
                case "/upload/productCheck2.php":
                    if (id == null || !_sensors.TryGetValue(id, out var s))
                        return " NotRegistered ";
                    return $"Customer:{s["Customer"]};SensorName:{s["SensorName"]};Contact:{s["Contact"]};Comment:{s["Comment"]};LastTimestamp:{LastTimestamp(id)};Url:{s["Url"]} ";
                case "/upload/createProduct4.php":
                    bool known = _sensors.ContainsKey(id);
                    _sensors[id] = new Dictionary<string, string>
                    {
                        ["Customer"] = query["givenCustomer"], ["SensorName"] = query["givenName"], ["Contact"] = query["givenContact"],
                        ["Comment"] = query["givenComment"], ["Url"] = query["givenUrl"]
                    };
                    return "Sensor " + id + (known ? " changed" : " created") + " (" + query["givenAction"] + ")";
                case "/upload/uploadDataExtra.php":
                    using (var json = JsonDocument.Parse(body))
                    {
                        id = json.RootElement.GetProperty("Id").GetString();
                        if (!_sensors.ContainsKey(id))
                            return " NotRegistered ";
                        Uploads[id] = body;
                        return "Uploaded " + json.RootElement.GetProperty("MeasurementsRaw").GetArrayLength() + " measurements of " + id;
                    }
                default:
                    return null;
            }
        }

        // the newest uploaded measurement's timestamp, 0 before any upload
        private long LastTimestamp(string id)
        {
            if (!Uploads.TryGetValue(id, out var body))
                return 0;
            using (var json = JsonDocument.Parse(body))
                return json.RootElement.GetProperty("MeasurementsRaw").EnumerateArray().Select(m => m.GetProperty("Timestamp").GetInt64()).DefaultIfEmpty(0).Max();
        }

        public void Dispose() => _listener.Close();
    }
}
