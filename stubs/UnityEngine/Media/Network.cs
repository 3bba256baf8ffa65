// Stand-in for the Unity engine: legacy networking as a plain transport between games on this machine (TCP on 127.0.0.1,
// length-prefixed messages): connections, players, RPCs and buffered RPCs, view IDs alike in both games; the master server in MasterServer.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RPC : Attribute { }

    public enum RPCMode { Server = 0, Others = 1, All = 2, OthersBuffered = 5, AllBuffered = 6 }
    public enum NetworkPeerType { Disconnected = 0, Server = 1, Client = 2, Connecting = 3 }
    public enum NetworkDisconnection { LostConnection = 20, Disconnected = 19 }
    public enum NetworkConnectionError
    {
        NoError = 0, ConnectionFailed = 15, CreateSocketOrThreadFailure = -2, AlreadyConnectedToServer = 16, AlreadyConnectedToAnotherServer = -1, EmptyConnectTarget = -4
    }
    public enum MasterServerEvent
    {
        RegistrationFailedGameName = 0, RegistrationFailedGameType = 1, RegistrationFailedNoServer = 2, RegistrationSucceeded = 3, HostListReceived = 4
    }

    public struct NetworkPlayer
    {
        internal int index;
        internal NetworkPlayer(int index) { this.index = index; }
        /// <summary>
        /// Always the loopback address in this stub, unlike Unity, which gives the player's own IP
        /// address.
        /// </summary>
        public string ipAddress => "127.0.0.1";
        /// <summary>
        /// Gives the listen port only when the server asks about its own player, and 0 for anyone
        /// else, unlike Unity, which reports each player's port.
        /// </summary>
        public int port => index == Network.player.index && Network.isServer ? Network.listenPort : 0;
        public override string ToString() => index.ToString();
        public override bool Equals(object other) => other is NetworkPlayer p && p.index == index;
        public override int GetHashCode() => index;
        public static bool operator ==(NetworkPlayer a, NetworkPlayer b) => a.index == b.index;
        public static bool operator !=(NetworkPlayer a, NetworkPlayer b) => a.index != b.index;
    }

    // Scene IDs count from 1 in each loaded scene; allocated IDs start at a million times (the owner's number + 1).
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
        /// <summary>
        /// Here this is the receiving game's Time.realtimeSinceStartup at the moment the RPC is
        /// invoked, unlike Unity, where it is the network time at which the sender sent the
        /// message.
        /// </summary>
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

        // A scene's views are numbered when it loads, in the order the scene makes them (Network.NumberSceneViews), so
        // alike in both games; a view made later that is given no ID gets the next scene ID the first time it is asked
        // (copies made by Instantiate get new ones).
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

        // Runs here where the mode says, and goes to the other games through the server (not connected: only here).
        public void RPC(string name, RPCMode mode, params object[] args)
        {
            args = args ?? new object[0];
            bool local = mode == RPCMode.All || mode == RPCMode.AllBuffered || (mode == RPCMode.Server && Network.isServer);
            if (local) Invoke(name, args, Network.player);
            if (Network.isServer && mode == RPCMode.Server) return;
            Network.SendRPC(viewID, name, (int)mode, 0, args);
        }

        public void RPC(string name, NetworkPlayer target, params object[] args)
        {
            args = args ?? new object[0];
            if (target == Network.player) Invoke(name, args, Network.player);
            else Network.SendRPC(viewID, name, -1, target.index, args);
        }

        // Calls the method of that name on every script of this object whose parameters take the arguments
        // (plus a trailing NetworkMessageInfo if the method wants one, telling who sent it).
        internal void Invoke(string name, object[] args, NetworkPlayer sender)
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
                        callArgs = Fit(m.GetParameters(), args, sender);
                        if (callArgs != null) { method = m; break; }
                    }
                if (method == null) continue;
                found = true;
                try { method.Invoke(mb, callArgs); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
            if (!found) Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to '" + gameObject.name + "'");
        }

        object[] Fit(ParameterInfo[] ps, object[] args, NetworkPlayer sender)
        {
            bool wantsInfo = ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(NetworkMessageInfo);
            if (ps.Length != args.Length && !wantsInfo) return null;
            for (int i = 0; i < args.Length; i++)
            {
                Type pt = ps[i].ParameterType;
                if (args[i] == null ? pt.IsValueType : !pt.IsInstanceOfType(args[i])) return null;
            }
            if (!wantsInfo) return args;
            var info = new NetworkMessageInfo { from = sender, view = this, time = Time.realtimeSinceStartup };
            return args.Concat(new object[] { info }).ToArray();
        }
    }

    public static class Network
    {
        // A connection to another game: the server holds one per client, a client one to the server. Its thread reads
        // the length-prefixed messages and queues them for the player loop, which handles them before the next frame.
        sealed class Link
        {
            internal readonly TcpClient socket;
            internal NetworkPlayer player;
            internal Link(TcpClient socket, NetworkPlayer player) { this.socket = socket; this.player = player; }

            internal void Send(byte[] message)
            {
                try
                {
                    NetworkStream stream = socket.GetStream();
                    lock (this) { stream.Write(BitConverter.GetBytes(message.Length), 0, 4); stream.Write(message, 0, message.Length); }
                }
                catch (Exception) { socket.Close(); } // its reader sees the connection lost
            }

            internal void Listen(int session) => new Thread(() =>
            {
                try
                {
                    var reader = new BinaryReader(socket.GetStream());
                    while (true)
                    {
                        byte[] message = reader.ReadBytes(reader.ReadInt32());
                        Queue(session, () => Received(this, message));
                    }
                }
                catch (Exception) { Queue(session, () => Lost(this)); }
            }) { IsBackground = true, Name = "Network link" }.Start();
        }

        const byte Welcome = 1, Call = 2, Bye = 3, Gone = 4;

        static NetworkPeerType peer = NetworkPeerType.Disconnected;
        static NetworkPlayer me;
        static int nextViewId, allocated, lastPlayer, session;
        static bool serverUsesNat;
        internal static int listenPort;
        static TcpListener listener;
        static readonly List<Link> links = new List<Link>();
        static readonly List<(NetworkPlayer sender, NetworkViewID view, byte[] message)> buffered = new List<(NetworkPlayer, NetworkViewID, byte[])>();
        static readonly List<Action> pending = new List<Action>();
        static readonly Queue<Action> incoming = new Queue<Action>();

        public static bool isServer => peer == NetworkPeerType.Server;
        public static bool isClient => peer == NetworkPeerType.Client;
        public static NetworkPeerType peerType => peer;
        public static NetworkPlayer player => me;
        public static string natFacilitatorIP { get; set; } = "";
        public static int natFacilitatorPort { get; set; }

        internal static NetworkViewID NewViewID(bool allocate) => allocate
            ? new NetworkViewID { id = (me.index + 1) * 1000000 + ++allocated, owner = me, allocated = true }
            : new NetworkViewID { id = ++nextViewId, owner = new NetworkPlayer(0) };

        // A newly loaded scene's views, numbered from 1 in the order the scene made them.
        internal static void NumberSceneViews(IEnumerable<GameObject> scene)
        {
            nextViewId = 0;
            foreach (GameObject g in scene.OrderBy(g => g.GetInstanceID()).ToList())
                foreach (NetworkView v in g.GetComponents<NetworkView>())
                    v.viewID = NewViewID(false);
        }

        // Network messages go to every script in the scene at the start of the next frame.
        internal static void Post(string message, object value)
        {
            Later(() => Send(message, value));
        }
        static void Send(string message, object value) =>
            Messages.Send(PlayerLoop.SceneObjects().ToList(), message, value, SendMessageOptions.DontRequireReceiver);
        static void Deliver()
        {
            Action[] now = pending.ToArray();
            pending.Clear();
            foreach (Action a in now) a();
            while (true)
            {
                Action next;
                lock (incoming) { if (incoming.Count == 0) break; next = incoming.Dequeue(); }
                next();
            }
        }
        internal static void Later(Action a)
        {
            DeliverEachFrame();
            pending.Add(a);
        }
        static void DeliverEachFrame()
        {
            PlayerLoop.BeforeFrame -= Deliver;
            PlayerLoop.BeforeFrame += Deliver;
        }

        // What a socket's thread hands to the player loop; once that network session has ended, `stale` runs instead.
        static void Queue(int from, Action a, Action stale = null)
        {
            lock (incoming) incoming.Enqueue(() => { if (from == session) a(); else stale?.Invoke(); });
        }

        /// <summary>
        /// The `connections` argument is ignored, so the accept loop takes any number of clients,
        /// unlike Unity, which caps incoming connections at that number. The listener also binds
        /// only the loopback address.
        /// </summary>
        public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
        {
            if (peer != NetworkPeerType.Disconnected) return NetworkConnectionError.AlreadyConnectedToAnotherServer;
            var socket = new TcpListener(IPAddress.Loopback, listenPort);
            try { socket.Start(); }
            catch (SocketException e)
            {
                Debug.LogError("Failed to initialize network interface. Is the listen port already in use? " + e.Message);
                return NetworkConnectionError.CreateSocketOrThreadFailure;
            }
            listener = socket;
            peer = NetworkPeerType.Server;
            me = new NetworkPlayer(0);
            lastPlayer = 0;
            Network.listenPort = listenPort;
            serverUsesNat = useNat;
            int current = session;
            new Thread(() =>
            {
                try { while (true) { TcpClient client = socket.AcceptTcpClient(); Queue(current, () => Accepted(client), client.Close); } }
                catch (Exception) { } // stopped
            }) { IsBackground = true, Name = "Network server" }.Start();
            Post("OnServerInitialized", null);
            return NetworkConnectionError.NoError;
        }

        // A client came: it gets its player number and the buffered RPCs, then the server's scripts hear of it.
        static void Accepted(TcpClient client)
        {
            var link = new Link(client, new NetworkPlayer(++lastPlayer));
            links.Add(link);
            link.Send(Message(Welcome, w => w.Write(link.player.index)));
            foreach (var b in buffered) link.Send(b.message);
            link.Listen(session);
            Send("OnPlayerConnected", link.player);
        }

        /// <summary>
        /// Always false in this stub, unlike Unity, which checks whether the machine has a public
        /// IP address.
        /// </summary>
        public static bool HavePublicAddress() => false;

        public static NetworkConnectionError Connect(string IP, int remotePort)
        {
            NetworkConnectionError error = CanConnect(IP);
            if (error != NetworkConnectionError.NoError) return error;
            peer = NetworkPeerType.Connecting;
            int current = session;
            string host = IP == "localhost" ? "127.0.0.1" : IP;
            new Thread(() =>
            {
                var client = new TcpClient();
                try { client.Connect(host, remotePort); }
                catch (Exception) { client.Close(); Queue(current, () => Failed()); return; }
                var link = new Link(client, new NetworkPlayer(0));
                Queue(current, () => links.Add(link), client.Close);
                link.Listen(current);
            }) { IsBackground = true, Name = "Network connect" }.Start();
            DeliverEachFrame();
            return NetworkConnectionError.NoError;
        }
        // The host with that guid at the master server (there is no NAT facilitator), at its address and port.
        public static NetworkConnectionError Connect(string GUID)
        {
            HostData host = string.IsNullOrEmpty(GUID) ? null : MasterServer.FindHost(GUID);
            return host == null ? NetworkConnectionError.ConnectionFailed : Connect(host.ip[0], host.port);
        }
        public static NetworkConnectionError Connect(HostData hostData) =>
            hostData?.ip != null && hostData.ip.Length > 0 ? Connect(hostData.ip[0], hostData.port) : NetworkConnectionError.EmptyConnectTarget;

        static NetworkConnectionError CanConnect(string target)
        {
            if (string.IsNullOrEmpty(target)) return NetworkConnectionError.EmptyConnectTarget;
            if (peer == NetworkPeerType.Server || peer == NetworkPeerType.Client) return NetworkConnectionError.AlreadyConnectedToAnotherServer;
            if (peer == NetworkPeerType.Connecting) return NetworkConnectionError.AlreadyConnectedToServer;
            return NetworkConnectionError.NoError;
        }

        static void Failed()
        {
            if (peer != NetworkPeerType.Connecting) return;
            End();
            Send("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
        }

        static void Received(Link link, byte[] message)
        {
            var r = new BinaryReader(new MemoryStream(message));
            switch (r.ReadByte())
            {
                case Welcome:
                    if (peer != NetworkPeerType.Connecting) return;
                    peer = NetworkPeerType.Client;
                    me = new NetworkPlayer(r.ReadInt32());
                    Send("OnConnectedToServer", null);
                    break;
                case Call:
                    var sender = new NetworkPlayer(r.ReadInt32());
                    int mode = r.ReadInt32(), target = r.ReadInt32();
                    NetworkViewID view = ReadViewID(r);
                    string name = r.ReadString();
                    var args = new object[r.ReadByte()];
                    for (int i = 0; i < args.Length; i++) args[i] = ReadArg(r);
                    bool here = true;
                    if (isServer)
                    {
                        here = mode == -1 ? target == 0 : true;
                        foreach (Link other in links)
                            if (other != link && (mode == -1 ? other.player.index == target : mode != (int)RPCMode.Server)) other.Send(message);
                        Buffer(mode, sender, view, message);
                    }
                    if (!here) return;
                    NetworkView found = NetworkView.Find(view);
                    if (found == null) Debug.LogWarning("Could't invoke RPC function '" + name + "' because the networkView '" + view + "' doesn't exist");
                    else found.Invoke(name, args, sender);
                    break;
                case Gone:
                    NetworkViewID gone = ReadViewID(r);
                    if (isServer)
                        foreach (Link other in links)
                            if (other != link) other.Send(message);
                    DestroyHere(gone);
                    break;
                case Bye:
                    Lost(link, NetworkDisconnection.Disconnected);
                    break;
            }
        }

        // The connection ended: the server forgets that client, a client is disconnected (or never connected).
        static void Lost(Link link) => Lost(link, NetworkDisconnection.LostConnection);
        static void Lost(Link link, NetworkDisconnection how)
        {
            if (!links.Remove(link)) return;
            link.socket.Close();
            if (isServer) { Send("OnPlayerDisconnected", link.player); return; }
            bool connected = isClient;
            End();
            if (connected) Send("OnDisconnectedFromServer", how);
            else Send("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
        }

        internal static void SendRPC(NetworkViewID view, string name, int mode, int target, object[] args)
        {
            if (!isServer && !isClient) return;
            byte[] message;
            try
            {
                message = Message(Call, w =>
                {
                    w.Write(me.index); w.Write(mode); w.Write(target); WriteViewID(w, view); w.Write(name);
                    w.Write((byte)args.Length);
                    foreach (object a in args) WriteArg(w, a);
                });
            }
            catch (ArgumentException e) { Debug.LogError("RPC " + name + ": " + e.Message); return; }
            foreach (Link link in links.ToList())
                if (!isServer || mode != -1 || link.player.index == target) link.Send(message);
            if (isServer) Buffer(mode, me, view, message);
        }

        // The server keeps a buffered RPC for the games that connect later.
        static void Buffer(int mode, NetworkPlayer sender, NetworkViewID view, byte[] message)
        {
            if (mode == (int)RPCMode.OthersBuffered || mode == (int)RPCMode.AllBuffered) buffered.Add((sender, view, message));
        }

        static byte[] Message(byte kind, Action<BinaryWriter> write)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write(kind);
            write(w);
            w.Flush();
            return stream.ToArray();
        }

        static void WriteViewID(BinaryWriter w, NetworkViewID v) { w.Write(v.id); w.Write(v.owner.index); w.Write(v.allocated); }
        static NetworkViewID ReadViewID(BinaryReader r) =>
            new NetworkViewID { id = r.ReadInt32(), owner = new NetworkPlayer(r.ReadInt32()), allocated = r.ReadBoolean() };

        // The argument types an RPC carries.
        static void WriteArg(BinaryWriter w, object a)
        {
            switch (a)
            {
                case int i: w.Write((byte)1); w.Write(i); break;
                case float f: w.Write((byte)2); w.Write(f); break;
                case bool b: w.Write((byte)3); w.Write(b); break;
                case string s: w.Write((byte)4); w.Write(s); break;
                case Vector3 v: w.Write((byte)5); w.Write(v.x); w.Write(v.y); w.Write(v.z); break;
                case Quaternion q: w.Write((byte)6); w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); break;
                case NetworkViewID id: w.Write((byte)7); WriteViewID(w, id); break;
                case NetworkPlayer p: w.Write((byte)8); w.Write(p.index); break;
                default: throw new ArgumentException("an argument of type " + (a?.GetType().Name ?? "null") + " can't be sent");
            }
        }

        static object ReadArg(BinaryReader r)
        {
            switch (r.ReadByte())
            {
                case 1: return r.ReadInt32();
                case 2: return r.ReadSingle();
                case 3: return r.ReadBoolean();
                case 4: return r.ReadString();
                case 5: return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                case 6: return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                case 7: return ReadViewID(r);
                default: return new NetworkPlayer(r.ReadInt32());
            }
        }

        // The connections close (the others hear it), the server stops listening and forgets its buffered RPCs.
        static void End()
        {
            session++;
            foreach (Link link in links) { link.Send(Message(Bye, w => { })); link.socket.Close(); }
            links.Clear();
            listener?.Stop();
            listener = null;
            buffered.Clear();
            peer = NetworkPeerType.Disconnected;
            me = new NetworkPlayer(0);
        }

        public static void Disconnect()
        {
            NetworkPeerType was = peer;
            End();
            if (was == NetworkPeerType.Server) MasterServer.UnregisterHost();
            if (was == NetworkPeerType.Server || was == NetworkPeerType.Client)
                Post("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
        }

        // The server closes a client's connection (a client, its own to the server).
        public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification)
        {
            if (isClient) { Disconnect(); return; }
            Link link = links.FirstOrDefault(l => l.player == target);
            if (link == null) return;
            if (sendDisconnectionNotification) link.Send(Message(Bye, w => { }));
            links.Remove(link);
            link.socket.Close();
            Post("OnPlayerDisconnected", target);
        }

        public static void RemoveRPCs(NetworkPlayer playerToRemove) => buffered.RemoveAll(b => b.sender == playerToRemove);

        public static NetworkViewID AllocateViewID() => NewViewID(true);

        // Destroys the object here and in the other games, and forgets the RPCs buffered for its view.
        public static void Destroy(GameObject gameObject)
        {
            NetworkView view = gameObject != null ? gameObject.GetComponent<NetworkView>() : null;
            if (view != null && (isServer || isClient))
            {
                NetworkViewID id = view.viewID;
                byte[] message = Message(Gone, w => WriteViewID(w, id));
                foreach (Link link in links) link.Send(message);
                buffered.RemoveAll(b => b.view == id);
            }
            Object.Destroy(gameObject);
        }

        static void DestroyHere(NetworkViewID id)
        {
            buffered.RemoveAll(b => b.view == id);
            NetworkView view = NetworkView.Find(id);
            if (view != null) Object.Destroy(view.gameObject);
        }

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
            End();
            listenPort = 0;
            serverUsesNat = false;
            pending.Clear();
            natFacilitatorIP = "";
            natFacilitatorPort = 0;
        }
    }
}
