// Stand-in for the game's server: listens on 127.0.0.1 (--port N, default 8090), answers the lobby list, the signed JSON REST
// paths the client calls and the stats/benchmark posts; with --stats-port N it also takes the statistics UDP packets;
// --life-delay N sets the seconds a missing life takes to come back (default 1800, the game's RubySetup.LifeIncomeDelay);
// it keeps the master server's host list on --master-port N (default 23466, the game's MasterServer.port; 0 for none).
// Start it with `dotnet run --project stubs/GameServer -- --port 8090` and start the game with `server=http://127.0.0.1:8090/`.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
    public static class Program
    {
        // The secrets WWWRequestEncoder signs with: requests MD5(key + body + "!!-00" + r), responses MD5("s-((" + body + "$6$" + r).
        internal const string RequestKey = "SIGNING_KEY_PLACEHOLDER";
        internal const string RequestSalt = "!!-00";
        internal const string ResponsePrefix = "s-((";
        internal const string ResponseSalt = "$6$";

        private static readonly UTF8Encoding Utf8 = new UTF8Encoding(false);

        public static int Main(string[] args)
        {
            int port = IntArgument(args, "port", 8090);
            int statsPort = IntArgument(args, "stats-port", 0);
            Server.LifeIncomeDelay = IntArgument(args, "life-delay", Server.LifeIncomeDelay);
            string baseUrl = "http://127.0.0.1:" + port + "/";
            var server = new Server(baseUrl);
            HttpListener listener = Start(port, server);
            Console.WriteLine("GameServer listening on " + baseUrl);

            if (statsPort > 0)
                StartStatsListener(server, statsPort);
            int masterPort = IntArgument(args, "master-port", 23466);
            if (masterPort > 0)
                try
                {
                    StartMaster(masterPort);
                    Console.WriteLine("GameServer keeping the master server's list on 127.0.0.1:" + masterPort);
                }
                catch (SocketException e)
                {
                    Console.Error.WriteLine("GameServer: no master server on port " + masterPort + ": " + e.Message);
                }

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
            stop.Wait();
            listener.Close();
            return 0;
        }

        // Starts the stand-in on 127.0.0.1:port inside the calling process (tests host it so); Close() stops it.
        public static HttpListener Start(int port)
        {
            return Start(port, new Server("http://127.0.0.1:" + port + "/"));
        }

        // Starts the master server's list on 127.0.0.1:port inside the calling process (tests host it so, on a free port).
        public static void StartMaster(int port)
        {
            MasterServer.Start(port);
        }

        private static HttpListener Start(int port, Server server)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Task.Run(() => Accept(listener, server));
            return listener;
        }

        private static int IntArgument(string[] args, string name, int fallback)
        {
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i].TrimStart('-');
                if (arg == name && i + 1 < args.Length) return int.Parse(args[i + 1]);
                if (arg.StartsWith(name + "=")) return int.Parse(arg.Substring(name.Length + 1));
            }
            return fallback;
        }

        private static async Task Accept(HttpListener listener, Server server)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context, server));
            }
        }

        private static void Handle(HttpListenerContext context, Server server)
        {
            try
            {
                HttpListenerRequest request = context.Request;
                string body;
                using (var reader = new StreamReader(request.InputStream, Utf8))
                    body = reader.ReadToEnd();
                string random = request.Headers["r"] ?? string.Empty;
                string path = request.Url.AbsolutePath;

                Reply reply;
                int rest = path.IndexOf("/rest/", StringComparison.Ordinal);
                if (rest >= 0)
                {
                    if (request.Headers["sig"] != Md5Hex(RequestKey + body + RequestSalt + random))
                        reply = Reply.Error(403, "Signature is wrong");
                    else
                        reply = server.Rest(path.Substring(rest + 6), body, request.Headers["loginToken"]);
                }
                else
                    reply = server.Plain(path, request.Url.Query, body);

                byte[] bytes = Utf8.GetBytes(reply.Body);
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = reply.ContentType;
                context.Response.AddHeader("SIG", Md5Hex(ResponsePrefix + reply.Body + ResponseSalt + random));
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.OutputStream.Close();
                Console.WriteLine(request.HttpMethod + " " + path + " -> " + reply.Status + " " + (reply.Body.Length > 120 ? reply.Body.Substring(0, 120) + "..." : reply.Body));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("GameServer: " + e);
                try
                {
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        internal static string Md5Hex(string text)
        {
            byte[] hash = MD5.HashData(Utf8.GetBytes(text));
            var result = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash) result.Append(b.ToString("x2"));
            return result.ToString();
        }

        private static void StartStatsListener(Server server, int statsPort)
        {
            var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, statsPort));
            Console.WriteLine("GameServer taking statistics on udp 127.0.0.1:" + statsPort);
            Task.Run(async () =>
            {
                while (true)
                {
                    UdpReceiveResult packet = await udp.ReceiveAsync();
                    server.Statistics(Utf8.GetString(packet.Buffer));
                }
            });
        }
    }

    internal sealed class Reply
    {
        public int Status = 200;
        public string ContentType = "application/json; charset=utf-8";
        public string Body;

        public static Reply Json(string body)
        {
            return new Reply { Body = body };
        }

        public static Reply Text(string body)
        {
            return new Reply { Body = body, ContentType = "text/plain; charset=utf-8" };
        }

        // The client throws what it reads back as its Error class (code, error).
        public static Reply Error(int code, string error)
        {
            return new Reply { Body = "{\"_t\":\"Error\",\"code\":" + code + ",\"error\":\"" + error + "\"}" };
        }
    }
}
