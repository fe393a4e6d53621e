// A plain stand-in for the amplifier's WiFi module, which this machine lacks: its HTTP endpoints on
// a port of this machine. GET /wifi gives the WiFi settings (JSON of strings), GET /ver the module
// firmware version (a JSON number), GET /mac its MAC address; POST /wifi stores the urlencoded
// settings it is sent, so the next GET /wifi returns them; POST /upgrade takes the multipart
// firmware file and keeps it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

namespace DspStandIn
{
    public class WiFiModuleServer
    {
        public readonly Dictionary<string, string> Settings = new Dictionary<string, string>
        {
            { "ssid", "IXVEVIK-MELMEDEX-1234" }, { "mode", "ap" }, { "channel", "auto" },
            { "encryption", "psk2" }, { "key", "standin8" }
        };
        public decimal Version = 1.2m;
        public string MacAddress = "02:00:00:00:12:34";
        // The firmware file received by the last POST /upgrade.
        public byte[] Firmware;

        readonly HttpListener listener = new HttpListener();

        public WiFiModuleServer(string address, int port)
        {
            listener.Prefixes.Add("http://" + address + ":" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Serve()
        {
            while (true)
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
                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                string answer;
                lock (this)
                    answer = Answer(context.Request, body.ToArray());
                context.Response.StatusCode = answer == null ? 404 : 200;
                byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "not found");
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        string Answer(HttpListenerRequest request, byte[] body)
        {
            switch (request.HttpMethod + " " + request.Url.AbsolutePath)
            {
                case "GET /wifi":
                    return new JavaScriptSerializer().Serialize(Settings);
                case "GET /ver":
                    return "{\"version\": " + Version.ToString(CultureInfo.InvariantCulture) + "}";
                case "GET /mac":
                    return "{\"macaddr\":\"" + MacAddress + "\"}";
                case "POST /wifi":
                    var sent = HttpUtility.ParseQueryString(Encoding.ASCII.GetString(body));
                    foreach (string key in sent.AllKeys.Where(k => !string.IsNullOrEmpty(k)))
                        Settings[key] = sent[key];
                    return "{}";
                case "POST /upgrade":
                    Firmware = FilePart(body, request.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1]);
                    return "{}";
            }
            return null;
        }

        // The content of the first part of a multipart/form-data body.
        static byte[] FilePart(byte[] body, string boundary)
        {
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            int start = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), IndexOf(body, delimiter, 0)) + 4;
            int end = IndexOf(body, Encoding.ASCII.GetBytes("\r\n--" + boundary), start);
            return body.Skip(start).Take(end - start).ToArray();
        }

        static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }
    }
}
