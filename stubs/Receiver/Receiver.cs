// Stand-in for the telemetry and error-report servers: a local receiver on 127.0.0.1 that prints
// one line per event it gets.
//   GET  /track/?data=<Base64 of the event JSON>          -> event: <name> <properties as JSON>
//   POST /api/<project>/envelope/ (gzip-compressed envelope) -> report: <message> data=<JSON> tags=<JSON>
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace Receiver
{
    static class Program
    {
        static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        static void Main(string[] args)
        {
            var port = args.Length > 0 ? args[0] : "8931";
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + port);
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Handle(context.Request);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("bad request: " + ex.Message);
                }
                var reply = Encoding.UTF8.GetBytes("{}");
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }

        static void Handle(HttpListenerRequest request)
        {
            if (request.HttpMethod == "GET" && request.Url.AbsolutePath.StartsWith("/track"))
            {
                var json = Encoding.UTF8.GetString(Convert.FromBase64String(request.QueryString["data"]));
                var info = (Dictionary<string, object>)Json.DeserializeObject(json);
                Print("event: " + info["event"] + " " + Json.Serialize(info["properties"]));
            }
            else if (request.HttpMethod == "POST" && request.Url.AbsolutePath.EndsWith("/envelope/"))
            {
                Stream body = request.InputStream;
                if ((request.Headers["Content-Encoding"] ?? "").Contains("gzip"))
                    body = new GZipStream(body, CompressionMode.Decompress);
                var lines = new StreamReader(body, Encoding.UTF8).ReadToEnd().Split('\n');
                // The envelope header, then pairs of item header and payload.
                for (int i = 1; i + 1 < lines.Length; i += 2)
                {
                    var header = (Dictionary<string, object>)Json.DeserializeObject(lines[i]);
                    if ((string)header["type"] == "event")
                        PrintReport((Dictionary<string, object>)Json.DeserializeObject(lines[i + 1]));
                }
            }
        }

        static void PrintReport(Dictionary<string, object> evt)
        {
            var exception = (Dictionary<string, object>)((object[])((Dictionary<string, object>)evt["exception"])["values"])[0];
            object mechanism, data = null, tags;
            if (exception.TryGetValue("mechanism", out mechanism))
                ((Dictionary<string, object>)mechanism).TryGetValue("data", out data);
            evt.TryGetValue("tags", out tags);
            Print("report: " + exception["value"] + " data=" + Json.Serialize(data) + " tags=" + Json.Serialize(tags));
        }

        static void Print(string line)
        {
            Console.WriteLine(line);
            Console.Out.Flush();
        }
    }
}
