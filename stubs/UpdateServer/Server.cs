// Stand-in for the update server (DSPCloud API) that the program asks for its own version and the
// WiFi module's firmware (VTVersion.LastestRemoteVersion: GET <base>track/<channel>), for the
// firmware file itself (WiFiModule.downloadLasteVersion) and for the DSP's firmware status
// (DSPDevice.updateStatus: GET <base>device.php?c=statusUpdate&serial=…&fw=…).
// It serves http://127.0.0.1:<port>/ and answers from a JSON file given at start:
//   { "track":  { "<channel>": { "number": "1.2.3.4", "mandatory": false,
//                                "install_url": "https://…"  or  "file": "<file beside the JSON>" } },
//     "device": { "version": "3.2.1", "mandatory": false, "link": "https://…",
//                 "local": { "en": "…", "de": "…", "fr": "…", "it": "…" } } }
// A channel given a "file" gets an install_url on this server that serves that file's bytes.
// Start: mono UpdateServer.exe <port> <versions.json>
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace UpdateServer
{
    public class Server
    {
        public readonly string BaseURL;
        private readonly HttpListener listener = new HttpListener();
        private readonly JObject input;
        private readonly string folder;

        public static void Main(string[] args)
        {
            Server server = new Server(int.Parse(args[0]), args[1]);
            Console.WriteLine("Update server stand-in at " + server.BaseURL);
            Thread.Sleep(Timeout.Infinite);
        }

        public Server(int port, string inputPath)
        {
            input = JObject.Parse(File.ReadAllText(inputPath));
            folder = Path.GetDirectoryName(Path.GetFullPath(inputPath));
            BaseURL = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseURL);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery);

                int status = 404;
                byte[] body = new byte[0];
                string[] parts = context.Request.Url.AbsolutePath.Trim('/').Split('/');
                JToken entry = parts.Length == 2 ? input["track"]?[parts[1]] : null;
                if (parts[0] == "track" && entry != null)
                {
                    JObject version = new JObject();
                    version["number"] = (string)entry["number"];
                    version["mandatory"] = (bool)entry["mandatory"];
                    version["install_url"] = entry["file"] != null ? BaseURL + "files/" + parts[1] : (string)entry["install_url"];
                    status = 200;
                    body = Encoding.UTF8.GetBytes(new JObject(new JProperty("version", version)).ToString());
                }
                else if (parts[0] == "files" && entry?["file"] != null)
                {
                    status = 200;
                    body = File.ReadAllBytes(Path.Combine(folder, (string)entry["file"]));
                }
                else if (parts[0] == "device.php" && input["device"] != null)
                {
                    var query = context.Request.QueryString;
                    status = 400;
                    if (query["c"] == "statusUpdate" && query["serial"] != null && query["fw"] != null)
                    {
                        JToken device = input["device"];
                        JObject answer = new JObject();
                        answer["version"] = (string)device["version"];
                        answer["mandatory"] = (bool)device["mandatory"] ? 1 : 0;
                        answer["link"] = (string)device["link"];
                        if (device["local"] != null)
                            answer["local"] = device["local"];
                        status = 200;
                        body = Encoding.UTF8.GetBytes(answer.ToString());
                    }
                }

                context.Response.StatusCode = status;
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
