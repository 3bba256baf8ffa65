// Stand-in for Unity's master server: keeps the hosts that games register (by game type, with game name, comment, address, port,
// useNat and a guid it gives each) and lists them, one request a TCP connection on 127.0.0.1 (--master-port N, default 23466).
// Lines have fields escaped as in URLs and split by spaces: "register TYPE NAME COMMENT PORT USENAT" is answered "registered GUID"
// and the host stays listed until that connection closes (its game unregisters or ends); "list TYPE" and "find GUID" are
// answered by a line "host TYPE NAME COMMENT IP PORT USENAT GUID" for each host they match, then "end".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace GameServer
{
    internal sealed class MasterServer
    {
        private readonly object sync = new object();
        private readonly List<string[]> hosts = new List<string[]>(); // TYPE NAME COMMENT IP PORT USENAT GUID

        public static void Start(int port)
        {
            var master = new MasterServer();
            // It listens on loopback only, so only games on this machine can register or list
            // hosts. Unity's master server takes them over the network.
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => master.Serve(client));
                }
            });
        }

        private void Serve(TcpClient client)
        {
            string[] host = null;
            try
            {
                using (client)
                {
                    var reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                    var writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
                    string line = reader.ReadLine();
                    if (line == null) return;
                    string[] f = line.Split(' ').Select(Uri.UnescapeDataString).ToArray();
                    string answer;
                    if (f[0] == "register" && f.Length == 6)
                    {
                        string ip = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
                        host = new[] { f[1], f[2], f[3], ip, f[4], f[5], Guid.NewGuid().ToString("N") };
                        lock (sync) hosts.Add(host);
                        answer = "registered " + host[6];
                    }
                    else if ((f[0] == "list" || f[0] == "find") && f.Length == 2)
                    {
                        int field = f[0] == "list" ? 0 : 6;
                        lock (sync)
                            answer = string.Concat(hosts.Where(h => h[field] == f[1]).Select(h => "host " + string.Join(" ", h.Select(Uri.EscapeDataString)) + "\n")) + "end";
                    }
                    else
                        answer = "error unknown request";
                    writer.WriteLine(answer);
                    Console.WriteLine("master: " + line + " -> " + answer.Replace("\n", "; "));
                    if (host != null)
                        while (reader.ReadLine() != null) { }
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                if (host != null)
                {
                    lock (sync) hosts.Remove(host);
                    Console.WriteLine("master: dropped " + host[6]);
                }
            }
        }
    }
}
