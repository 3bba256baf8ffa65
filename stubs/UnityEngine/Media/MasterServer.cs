// Stand-in for the Unity engine: the legacy networking's MasterServer, a client of the master-server stand-in in stubs/GameServer
// (one line over TCP at ipAddress:port a request); a host stays registered while its registration's connection is open.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace UnityEngine
{
    public static class MasterServer
    {
        const int Timeout = 2000; // ms to connect or wait for an answer
        static TcpClient registration;
        static HostData[] received = new HostData[0];

        public static string ipAddress { get; set; } = "";
        public static int port { get; set; }

        public static void RegisterHost(string gameTypeName, string gameName) => RegisterHost(gameTypeName, gameName, "");
        public static void RegisterHost(string gameTypeName, string gameName, string comment)
        {
            MasterServerEvent failed = !Network.isServer ? MasterServerEvent.RegistrationFailedNoServer
                : string.IsNullOrEmpty(gameTypeName) ? MasterServerEvent.RegistrationFailedGameType
                : string.IsNullOrEmpty(gameName) ? MasterServerEvent.RegistrationFailedGameName : MasterServerEvent.RegistrationSucceeded;
            if (failed != MasterServerEvent.RegistrationSucceeded)
            {
                Network.Post("OnMasterServerEvent", failed);
                return;
            }
            UnregisterHost();
            HostData host = Network.OwnHost(gameTypeName, gameName, comment);
            TcpClient client = null;
            try
            {
                client = Open();
                string[] answer = Ask(client, "register", host.gameType, host.gameName, host.comment, host.port.ToString(), host.useNat.ToString()).First();
                if (answer[0] != "registered") throw new IOException(string.Join(" ", answer));
                registration = client;
                Network.Post("OnMasterServerEvent", MasterServerEvent.RegistrationSucceeded);
            }
            catch (Exception e)
            {
                client?.Close();
                Unreachable(e);
            }
        }

        // The master server drops the host when its connection closes.
        public static void UnregisterHost()
        {
            registration?.Close();
            registration = null;
        }

        // The list arrives with HostListReceived; PollHostList gives it from then on.
        public static void RequestHostList(string gameTypeName)
        {
            HostData[] hosts = Request("list", gameTypeName ?? "");
            if (hosts == null) return;
            Network.Later(() => received = hosts);
            Network.Post("OnMasterServerEvent", MasterServerEvent.HostListReceived);
        }

        public static HostData[] PollHostList() => received.ToArray();
        public static void ClearHostList() => received = new HostData[0];

        // The registered host with that guid, or null (Network.Connect(guid) asks so).
        internal static HostData FindHost(string guid) => Request("find", guid ?? "")?.FirstOrDefault();

        static HostData[] Request(params string[] line)
        {
            try
            {
                using (TcpClient client = Open())
                    return Ask(client, line).TakeWhile(f => f[0] == "host").Select(f => new HostData
                    {
                        gameType = f[1], gameName = f[2], comment = f[3], ip = new[] { f[4] }, port = int.Parse(f[5]), useNat = f[6] == "True", guid = f[7],
                    }).ToArray();
            }
            catch (Exception e)
            {
                Unreachable(e);
                return null;
            }
        }

        static void Unreachable(Exception e)
        {
            Debug.Log("Master server " + ipAddress + ":" + port + ": " + e.GetBaseException().Message);
            Network.Post("OnFailedToConnectToMasterServer", NetworkConnectionError.ConnectionFailed);
        }

        static TcpClient Open()
        {
            var client = new TcpClient { ReceiveTimeout = Timeout, SendTimeout = Timeout };
            if (!client.ConnectAsync(ipAddress, port).Wait(Timeout))
            {
                client.Close();
                throw new IOException("no answer");
            }
            return client;
        }

        // Sends one line of fields (escaped as in URLs, split by spaces) and reads the answer's lines up to "end" or the first line
        // that is not a host.
        static IEnumerable<string[]> Ask(TcpClient client, params string[] fields)
        {
            NetworkStream stream = client.GetStream();
            byte[] line = Encoding.UTF8.GetBytes(string.Join(" ", fields.Select(Uri.EscapeDataString)) + "\n");
            stream.Write(line, 0, line.Length);
            var reader = new StreamReader(stream, Encoding.UTF8);
            var answer = new List<string[]>();
            for (string text; (text = reader.ReadLine()) != null;)
            {
                answer.Add(text.Split(' ').Select(Uri.UnescapeDataString).ToArray());
                if (answer.Last()[0] != "host") break;
            }
            if (answer.Count == 0) throw new IOException("closed");
            return answer;
        }

        internal static void ResetState()
        {
            UnregisterHost();
            received = new HostData[0];
            ipAddress = "";
            port = 0;
        }
    }
}
