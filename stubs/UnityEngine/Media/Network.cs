// Stand-in for the Unity engine: legacy networking with no transport (a lone local server, failing connects, local-only RPCs; the master server in MasterServer.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RPC : Attribute { }

    public enum RPCMode { Server = 0, Others = 1, All = 2, OthersBuffered = 5, AllBuffered = 6 }
    public enum NetworkPeerType { Disconnected = 0, Server = 1, Client = 2, Connecting = 3 }
    public enum NetworkDisconnection { LostConnection = 20, Disconnected = 19 }
    public enum NetworkConnectionError
    {
        NoError = 0, ConnectionFailed = 15, AlreadyConnectedToServer = 16, AlreadyConnectedToAnotherServer = -1, EmptyConnectTarget = -4
    }
    public enum MasterServerEvent
    {
        RegistrationFailedGameName = 0, RegistrationFailedGameType = 1, RegistrationFailedNoServer = 2, RegistrationSucceeded = 3, HostListReceived = 4
    }

    public struct NetworkPlayer
    {
        internal int index;
        internal NetworkPlayer(int index) { this.index = index; }
        public string ipAddress => "127.0.0.1";
        public int port => index == Network.player.index && Network.isServer ? Network.listenPort : 0;
        public override string ToString() => index.ToString();
        public override bool Equals(object other) => other is NetworkPlayer p && p.index == index;
        public override int GetHashCode() => index;
        public static bool operator ==(NetworkPlayer a, NetworkPlayer b) => a.index == b.index;
        public static bool operator !=(NetworkPlayer a, NetworkPlayer b) => a.index != b.index;
    }

    public struct NetworkViewID
    {
        internal int id;
        internal NetworkPlayer owner;
        internal bool allocated;
        public static NetworkViewID unassigned => new NetworkViewID();
        public bool isMine => owner == Network.player;
        public override string ToString() => allocated ? "AllocatedID: " + id : "SceneID: " + id;
        public override bool Equals(object other) => other is NetworkViewID v && v.id == id;
        public override int GetHashCode() => id;
        public static bool operator ==(NetworkViewID a, NetworkViewID b) => a.id == b.id;
        public static bool operator !=(NetworkViewID a, NetworkViewID b) => a.id != b.id;
    }

    public struct NetworkMessageInfo
    {
        internal NetworkPlayer from;
        internal NetworkView view;
        internal double time;
        public NetworkPlayer sender => from;
        public NetworkView networkView => view;
        public double timestamp => time;
    }

    public class HostData
    {
        public string gameName = "";
        public string comment = "";
        public string[] ip = new string[0];
        public int port;
        public bool useNat;
        public string guid = "";
        internal string gameType = "";
    }

    public class NetworkView : Behaviour
    {
        NetworkViewID id;
        int idFor;

        // Each view gets its own scene ID the first time it is asked (copies made by Instantiate get new ones).
        public NetworkViewID viewID
        {
            get
            {
                if (idFor != GetInstanceID()) { id = Network.NewViewID(false); idFor = GetInstanceID(); }
                return id;
            }
            set { id = value; idFor = GetInstanceID(); }
        }
        public int group { get; set; }
        public bool isMine => viewID.isMine;

        public static NetworkView Find(NetworkViewID viewID)
        {
            foreach (GameObject g in PlayerLoop.SceneObjects())
                foreach (NetworkView v in g.GetComponents<NetworkView>())
                    if (v.viewID == viewID) return v;
            return null;
        }

        public void RPC(string name, RPCMode mode, params object[] args)
        {
            bool local = mode == RPCMode.All || mode == RPCMode.AllBuffered || (mode == RPCMode.Server && Network.isServer);
            if (local) Invoke(name, args ?? new object[0]);
        }

        public void RPC(string name, NetworkPlayer target, params object[] args)
        {
            if (target == Network.player) Invoke(name, args ?? new object[0]);
        }

        // Calls the method of that name on every script of this object whose parameters take the arguments
        // (plus a trailing NetworkMessageInfo if the method wants one).
        void Invoke(string name, object[] args)
        {
            if (gameObject == null) return;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            bool found = false;
            foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
            {
                MethodInfo method = null;
                object[] callArgs = null;
                for (Type t = mb.GetType(); t != null && method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(flags | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name != name) continue;
                        callArgs = Fit(m.GetParameters(), args);
                        if (callArgs != null) { method = m; break; }
                    }
                if (method == null) continue;
                found = true;
                try { method.Invoke(mb, callArgs); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
            if (!found) Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to '" + gameObject.name + "'");
        }

        object[] Fit(ParameterInfo[] ps, object[] args)
        {
            bool wantsInfo = ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(NetworkMessageInfo);
            if (ps.Length != args.Length && !wantsInfo) return null;
            for (int i = 0; i < args.Length; i++)
            {
                Type pt = ps[i].ParameterType;
                if (args[i] == null ? pt.IsValueType : !pt.IsInstanceOfType(args[i])) return null;
            }
            if (!wantsInfo) return args;
            var info = new NetworkMessageInfo { from = Network.player, view = this, time = Time.realtimeSinceStartup };
            return args.Concat(new object[] { info }).ToArray();
        }
    }

    public static class Network
    {
        static NetworkPeerType peer = NetworkPeerType.Disconnected;
        static int nextViewId;
        static bool serverUsesNat;
        internal static int listenPort;
        static readonly List<Action> pending = new List<Action>();

        public static bool isServer => peer == NetworkPeerType.Server;
        public static bool isClient => peer == NetworkPeerType.Client;
        public static NetworkPeerType peerType => peer;
        public static NetworkPlayer player => new NetworkPlayer(0);
        public static string natFacilitatorIP { get; set; } = "";
        public static int natFacilitatorPort { get; set; }

        internal static NetworkViewID NewViewID(bool allocated) =>
            new NetworkViewID { id = ++nextViewId, owner = player, allocated = allocated };

        // Network messages go to every script in the scene at the start of the next frame.
        internal static void Post(string message, object value)
        {
            Later(() => Messages.Send(PlayerLoop.SceneObjects().ToList(), message, value, SendMessageOptions.DontRequireReceiver));
        }
        static void Deliver()
        {
            Action[] now = pending.ToArray();
            pending.Clear();
            foreach (Action a in now) a();
        }
        internal static void Later(Action a)
        {
            PlayerLoop.BeforeFrame -= Deliver;
            PlayerLoop.BeforeFrame += Deliver;
            pending.Add(a);
        }

        public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
        {
            if (peer != NetworkPeerType.Disconnected) return NetworkConnectionError.AlreadyConnectedToAnotherServer;
            peer = NetworkPeerType.Server;
            Network.listenPort = listenPort;
            serverUsesNat = useNat;
            Post("OnServerInitialized", null);
            return NetworkConnectionError.NoError;
        }

        public static bool HavePublicAddress() => false;

        public static NetworkConnectionError Connect(string IP, int remotePort) => StartConnecting(IP);
        // The host with that guid at the master server (there is no NAT facilitator), at its address and port.
        public static NetworkConnectionError Connect(string GUID)
        {
            HostData host = string.IsNullOrEmpty(GUID) ? null : MasterServer.FindHost(GUID);
            return host == null ? NetworkConnectionError.ConnectionFailed : Connect(host.ip[0], host.port);
        }
        public static NetworkConnectionError Connect(HostData hostData) =>
            StartConnecting(hostData?.ip != null && hostData.ip.Length > 0 ? hostData.ip[0] : null);

        // There is no peer to reach: the attempt starts and then fails.
        static NetworkConnectionError StartConnecting(string target)
        {
            if (string.IsNullOrEmpty(target)) return NetworkConnectionError.EmptyConnectTarget;
            if (peer == NetworkPeerType.Server || peer == NetworkPeerType.Client) return NetworkConnectionError.AlreadyConnectedToAnotherServer;
            if (peer == NetworkPeerType.Connecting) return NetworkConnectionError.AlreadyConnectedToServer;
            peer = NetworkPeerType.Connecting;
            Later(() =>
            {
                if (peer != NetworkPeerType.Connecting) return;
                peer = NetworkPeerType.Disconnected;
                Messages.Send(PlayerLoop.SceneObjects().ToList(), "OnFailedToConnect", NetworkConnectionError.ConnectionFailed, SendMessageOptions.DontRequireReceiver);
            });
            return NetworkConnectionError.NoError;
        }

        public static void Disconnect()
        {
            NetworkPeerType was = peer;
            peer = NetworkPeerType.Disconnected;
            if (was == NetworkPeerType.Server) MasterServer.UnregisterHost();
            if (was == NetworkPeerType.Server || was == NetworkPeerType.Client)
                Post("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
        }

        // No other peer is ever connected, so there is no connection to close and no buffered RPC to remove.
        public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification) { }
        public static void RemoveRPCs(NetworkPlayer playerToRemove) { }

        public static NetworkViewID AllocateViewID() => NewViewID(true);

        public static void Destroy(GameObject gameObject) => Object.Destroy(gameObject);

        // Destroys the objects whose network views were allocated by that player.
        public static void DestroyPlayerObjects(NetworkPlayer playerToDestroy)
        {
            foreach (GameObject g in PlayerLoop.SceneObjects())
                foreach (NetworkView v in g.GetComponents<NetworkView>())
                {
                    NetworkViewID id = v.viewID;
                    if (id.allocated && id.owner == playerToDestroy) { Object.Destroy(g); break; }
                }
        }

        internal static HostData OwnHost(string gameType, string gameName, string comment) => new HostData
        {
            gameType = gameType ?? "",
            gameName = gameName ?? "",
            comment = comment ?? "",
            port = listenPort,
            useNat = serverUsesNat,
        };

        internal static void ResetState()
        {
            peer = NetworkPeerType.Disconnected;
            listenPort = 0;
            serverUsesNat = false;
            pending.Clear();
            natFacilitatorIP = "";
            natFacilitatorPort = 0;
        }
    }
}
