// Stand-in for the Unity engine: the legacy Network class and its enums (NetworkPeerType, RPCMode,
// NetworkConnectionError, NetworkDisconnection).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public enum NetworkPeerType
    {
        Disconnected = 0,
        Server = 1,
        Client = 2,
        Connecting = 3
    }

    public enum RPCMode
    {
        Server = 0,
        Others = 1,
        OthersBuffered = 5,
        All = 2,
        AllBuffered = 6
    }

    public enum NetworkConnectionError
    {
        InternalDirectConnectFailed = -5,
        EmptyConnectTarget = -4,
        IncorrectParameters = -3,
        CreateSocketOrThreadFailure = -2,
        AlreadyConnectedToAnotherServer = -1,
        NoError = 0,
        ConnectionFailed = 15,
        AlreadyConnectedToServer = 16,
        TooManyConnectedPlayers = 18,
        RSAPublicKeyMismatch = 21,
        ConnectionBanned = 22,
        InvalidPassword = 23,
        NATTargetNotConnected = 69,
        NATTargetConnectionLost = 71,
        NATPunchthroughFailed = 73
    }

    public enum NetworkDisconnection
    {
        LostConnection = 20,
        Disconnected = 19
    }

    // The session of this game process with the others on this machine, carried by NetworkLink. A server listens at
    // the loopback port and numbers its clients from 1; a client dials it and is told its number. What arrives from a
    // peer (a connection, an RPC, a departure) waits in one queue that runs, in order, at the start of a frame while
    // isMessageQueueRunning. Every RPC goes through SendRpc, the one place that decides where a call runs.
    public static class Network
    {
        // The TCP port on the loopback address where the game processes meet; set by the host.
        public static int loopbackPort = 25000;

        private static NetworkPeerType mPeerType = NetworkPeerType.Disconnected;
        private static NetworkPlayer mPlayer = new NetworkPlayer(-1, NewGuid(), LoopbackAddress(), 0);
        // The other peers (the clients on a server, the server on a client) and, in the same order, the links to them.
        private static readonly List<NetworkPlayer> mConnections = new List<NetworkPlayer>();
        private static readonly List<NetworkLink> mLinks = new List<NetworkLink>();
        private static readonly Queue<Action> mIncoming = new Queue<Action>();
        private static readonly HashSet<int> mSendingDisabledGroups = new HashSet<int>();
        private static bool mIsMessageQueueRunning = true;
        private static string mNatFacilitatorIP = LoopbackAddress();
        private static int mNatFacilitatorPort = 50005;
        private static TcpListener mListener;
        private static int mSession;
        private static int mLastIndex;

        public static NetworkPeerType peerType
        {
            get { return mPeerType; }
        }

        public static bool isServer
        {
            get { return mPeerType == NetworkPeerType.Server; }
        }

        public static bool isClient
        {
            get { return mPeerType == NetworkPeerType.Client; }
        }

        public static NetworkPlayer player
        {
            get { return mPlayer; }
        }

        public static NetworkPlayer[] connections
        {
            get { return mConnections.ToArray(); }
        }

        // While false, what arrives from the peers waits.
        public static bool isMessageQueueRunning
        {
            get { return mIsMessageQueueRunning; }
            set { mIsMessageQueueRunning = value; }
        }

        public static string natFacilitatorIP
        {
            get { return mNatFacilitatorIP; }
            set { mNatFacilitatorIP = value; }
        }

        public static int natFacilitatorPort
        {
            get { return mNatFacilitatorPort; }
            set { mNatFacilitatorPort = value; }
        }

        // Sending to other peers on a group (every view is in group 0) is switched off or on; local calls run.
        public static void SetSendingEnabled(int group, bool enabled)
        {
            if (enabled)
            {
                mSendingDisabledGroups.Remove(group);
            }
            else
            {
                mSendingDisabledGroups.Add(group);
            }
        }

        // Only loopback is used, never a public address.
        public static bool HavePublicAddress()
        {
            return false;
        }

        // Listens at the loopback port (listenPort is kept as the server player's port, not opened).
        public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
        {
            if (mPeerType != NetworkPeerType.Disconnected)
            {
                return NetworkConnectionError.AlreadyConnectedToAnotherServer;
            }
            try
            {
                mListener = NetworkLink.Listen();
            }
            catch (SocketException e)
            {
                Debug.LogError("Failed to initialize network interface at loopback port " + loopbackPort + ": " + e.Message);
                return NetworkConnectionError.CreateSocketOrThreadFailure;
            }
            mPeerType = NetworkPeerType.Server;
            mPlayer = new NetworkPlayer(0, mPlayer.guid, LoopbackAddress(), listenPort);
            mLastIndex = 0;
            TcpListener listener = mListener;
            int session = mSession;
            Thread door = new Thread(() => Accept(listener, session));
            door.IsBackground = true;
            door.Start();
            EngineLoop.SendToAll("OnServerInitialized", null);
            return NetworkConnectionError.NoError;
        }

        public static NetworkConnectionError Connect(HostData hostData)
        {
            return Connect(hostData, "");
        }

        public static NetworkConnectionError Connect(HostData hostData, string password)
        {
            if (hostData == null || hostData.ip == null || hostData.ip.Length == 0)
            {
                return NetworkConnectionError.EmptyConnectTarget;
            }
            return Connect(hostData.ip[0], hostData.port, password);
        }

        public static NetworkConnectionError Connect(string IP, int remotePort)
        {
            return Connect(IP, remotePort, "");
        }

        // Dials the server at the loopback port (IP and remotePort are kept as the server player's, never dialled),
        // says this process's guid and is told its player index; OnConnectedToServer comes at the next frame, before
        // anything the server sends.
        public static NetworkConnectionError Connect(string IP, int remotePort, string password)
        {
            if (mPeerType != NetworkPeerType.Disconnected)
            {
                return NetworkConnectionError.AlreadyConnectedToAnotherServer;
            }
            if (string.IsNullOrEmpty(IP))
            {
                return NetworkConnectionError.EmptyConnectTarget;
            }
            NetworkLink link = null;
            int index;
            string serverGuid;
            try
            {
                link = NetworkLink.Dial(mSession);
                BinaryWriter hello = NetworkLink.NewFrame(NetworkLink.kHello);
                hello.Write(mPlayer.guid);
                link.Send(hello);
                BinaryReader welcome = new BinaryReader(new MemoryStream(link.Receive()));
                if (welcome.ReadByte() != NetworkLink.kWelcome)
                {
                    throw new IOException("no welcome");
                }
                index = welcome.ReadInt32();
                serverGuid = welcome.ReadString();
            }
            catch (Exception e) when (e is IOException || e is SocketException)
            {
                if (link != null)
                {
                    link.Close();
                }
                Debug.Log("Failed to connect to the server at loopback port " + loopbackPort + ": " + e.Message);
                return NetworkConnectionError.ConnectionFailed;
            }
            mPeerType = NetworkPeerType.Connecting;
            mPlayer = new NetworkPlayer(index, mPlayer.guid, LoopbackAddress(), 0);
            link.mPlayer = new NetworkPlayer(0, serverGuid, IP, remotePort);
            mConnections.Add(link.mPlayer);
            mLinks.Add(link);
            Post(link, () =>
            {
                mPeerType = NetworkPeerType.Client;
                EngineLoop.SendToAll("OnConnectedToServer", null);
            });
            link.StartReading(Received, Left);
            return NetworkConnectionError.NoError;
        }

        // Leaves the session: the peers are told, then this process gets OnDisconnectedFromServer while its peer
        // type is still what it was.
        public static void Disconnect(int timeout)
        {
            if (mPeerType == NetworkPeerType.Disconnected)
            {
                return;
            }
            foreach (NetworkLink link in mLinks)
            {
                link.Send(NetworkLink.NewFrame(NetworkLink.kBye));
                link.Close();
            }
            EngineLoop.SendToAll("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
            EndSession();
        }

        // Drops the buffered RPCs the player sent; calls are never buffered.
        public static void RemoveRPCs(NetworkPlayer player)
        {
        }

        // Destroys the objects the player created with Network.Instantiate; there are none.
        public static void DestroyPlayerObjects(NetworkPlayer player)
        {
        }

        // Runs what has arrived from the peers, in order, while the message queue runs. Called at the start of a frame.
        internal static void RunIncoming()
        {
            while (mIsMessageQueueRunning)
            {
                Action next;
                lock (mIncoming)
                {
                    if (mIncoming.Count == 0)
                    {
                        return;
                    }
                    next = mIncoming.Dequeue();
                }
                next();
            }
        }

        // A fresh process's state, as a test needs: every link closed, a new guid.
        internal static void Reset()
        {
            foreach (NetworkLink link in mLinks)
            {
                link.Close();
            }
            EndSession();
            mPlayer = new NetworkPlayer(-1, NewGuid(), LoopbackAddress(), 0);
            mSendingDisabledGroups.Clear();
            mIsMessageQueueRunning = true;
            mNatFacilitatorIP = LoopbackAddress();
            mNatFacilitatorPort = 50005;
            MasterServer.Reset();
        }

        // Where an RPC runs: here when mode is All/AllBuffered, or Server on the server, or the target is this
        // process; on the peers otherwise (a client sends everything to the server, which passes on what is not its
        // own). target is null for a call by mode. Calls are not buffered for later joiners.
        internal static void SendRpc(NetworkView view, string name, RPCMode mode, NetworkPlayer? target, object[] args)
        {
            if (args == null)
            {
                args = new object[0];
            }
            bool connected = mPeerType == NetworkPeerType.Server || mPeerType == NetworkPeerType.Client;
            bool runHere;
            bool send;
            if (target.HasValue)
            {
                runHere = connected && target.Value == mPlayer;
                send = connected && !runHere;
            }
            else
            {
                runHere = mode == RPCMode.All || mode == RPCMode.AllBuffered ||
                    (mode == RPCMode.Server && mPeerType == NetworkPeerType.Server);
                send = connected && !(mode == RPCMode.Server && mPeerType == NetworkPeerType.Server);
            }
            byte[] frame = send && !mSendingDisabledGroups.Contains(0) ?
                RpcFrame(view.viewID, name, mode, target.HasValue ? target.Value.Index : -1, args) : null;
            if (frame != null)
            {
                foreach (NetworkLink link in mLinks)
                {
                    if (!target.HasValue || mPeerType == NetworkPeerType.Client || link.mPlayer == target.Value)
                    {
                        link.Send(frame);
                    }
                }
            }
            if (runHere)
            {
                InvokeRpc(view, name, args);
            }
        }

        // Runs the [RPC] method name on every script of the view's object that has one.
        internal static void InvokeRpc(NetworkView view, string name, object[] args)
        {
            bool found = false;
            foreach (MonoBehaviour script in view.gameObject.GetComponents<MonoBehaviour>())
            {
                MethodInfo method = FindRpcMethod(script.GetType(), name, args.Length);
                if (method == null)
                {
                    continue;
                }
                found = true;
                try
                {
                    method.Invoke(script, args);
                }
                catch (ArgumentException)
                {
                    Debug.LogError("RPC call failed because the arguments of '" + name + "' do not fit its parameters");
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
            if (!found)
            {
                Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to'" + view.gameObject.name + "'");
            }
        }

        private static MethodInfo FindRpcMethod(Type type, string name, int argumentCount)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.Name == name && method.GetParameters().Length == argumentCount &&
                        method.IsDefined(typeof(RPC), true))
                    {
                        return method;
                    }
                }
            }
            return null;
        }

        // ---- the wire ----

        // An RPC frame; its arguments are of the seven types a call may carry, each kept exact. Null when one is not.
        private static byte[] RpcFrame(NetworkViewID viewID, string name, RPCMode mode, int target, object[] args)
        {
            BinaryWriter frame = NetworkLink.NewFrame(NetworkLink.kRpc);
            viewID.Write(frame);
            frame.Write(name);
            frame.Write((int)mode);
            frame.Write(target);
            frame.Write(args.Length);
            foreach (object arg in args)
            {
                if (arg is string)
                {
                    frame.Write((byte)'s');
                    frame.Write((string)arg);
                }
                else if (arg is int)
                {
                    frame.Write((byte)'i');
                    frame.Write((int)arg);
                }
                else if (arg is bool)
                {
                    frame.Write((byte)'b');
                    frame.Write((bool)arg);
                }
                else if (arg is float)
                {
                    frame.Write((byte)'f');
                    frame.Write((float)arg);
                }
                else if (arg is Vector3)
                {
                    Vector3 v = (Vector3)arg;
                    frame.Write((byte)'v');
                    frame.Write(v.x);
                    frame.Write(v.y);
                    frame.Write(v.z);
                }
                else if (arg is NetworkViewID)
                {
                    frame.Write((byte)'n');
                    ((NetworkViewID)arg).Write(frame);
                }
                else if (arg is byte[])
                {
                    frame.Write((byte)'y');
                    frame.Write(((byte[])arg).Length);
                    frame.Write((byte[])arg);
                }
                else
                {
                    Debug.LogError("RPC call failed: '" + name + "' has an argument of type " +
                        (arg == null ? "null" : arg.GetType().Name) + ", which can't be sent");
                    return null;
                }
            }
            return ((MemoryStream)frame.BaseStream).ToArray();
        }

        private static object ReadArgument(BinaryReader reader)
        {
            switch ((char)reader.ReadByte())
            {
                case 's':
                    return reader.ReadString();
                case 'i':
                    return reader.ReadInt32();
                case 'b':
                    return reader.ReadBoolean();
                case 'f':
                    return reader.ReadSingle();
                case 'v':
                    return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                case 'n':
                    return new NetworkViewID(reader);
                default:
                    return reader.ReadBytes(reader.ReadInt32());
            }
        }

        // An RPC from a peer. The server runs what is for it and passes on to the other clients what is for them
        // (Others and All, as everyone but the sender; a target, to that player).
        private static void ReceiveRpc(NetworkLink from, byte[] frame)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(frame));
            reader.ReadByte();
            NetworkViewID viewID = new NetworkViewID(reader);
            string name = reader.ReadString();
            RPCMode mode = (RPCMode)reader.ReadInt32();
            int target = reader.ReadInt32();
            object[] args = new object[reader.ReadInt32()];
            for (int i = 0; i < args.Length; i++)
            {
                args[i] = ReadArgument(reader);
            }
            if (mPeerType == NetworkPeerType.Server)
            {
                foreach (NetworkLink link in mLinks)
                {
                    if (link != from && (target < 0 ? mode != RPCMode.Server : link.mPlayer.Index == target))
                    {
                        link.Send(frame);
                    }
                }
                if (target >= 0 && target != mPlayer.Index)
                {
                    return;
                }
            }
            NetworkView view = NetworkView.Find(viewID);
            if (view == null)
            {
                Debug.LogWarning("Could't invoke RPC function '" + name + "' because the networkView '" + viewID + "' doesn't exist");
                return;
            }
            InvokeRpc(view, name, args);
        }

        // ---- the peers' threads ----

        // The server's door: a client says hello and is numbered; anyone may ask for the host list.
        private static void Accept(TcpListener listener, int session)
        {
            while (true)
            {
                NetworkLink link;
                try
                {
                    link = new NetworkLink(listener.AcceptTcpClient(), session);
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                Thread greeter = new Thread(() => Greet(link));
                greeter.IsBackground = true;
                greeter.Start();
            }
        }

        private static void Greet(NetworkLink link)
        {
            try
            {
                BinaryReader hello = new BinaryReader(new MemoryStream(link.Receive()));
                byte kind = hello.ReadByte();
                if (kind != NetworkLink.kHello)
                {
                    if (kind == NetworkLink.kHostList)
                    {
                        link.Send(MasterServer.HostListFrame(hello.ReadString()));
                    }
                    link.Close();
                    return;
                }
                int index = Interlocked.Increment(ref mLastIndex);
                link.mPlayer = new NetworkPlayer(index, hello.ReadString(), LoopbackAddress(), 0);
                BinaryWriter welcome = NetworkLink.NewFrame(NetworkLink.kWelcome);
                welcome.Write(index);
                welcome.Write(mPlayer.guid);
                link.Send(welcome);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                link.Close();
                return;
            }
            Post(link, () =>
            {
                mConnections.Add(link.mPlayer);
                mLinks.Add(link);
                EngineLoop.SendToAll("OnPlayerConnected", link.mPlayer);
            });
            link.StartReading(Received, Left);
        }

        private static void Received(NetworkLink link, byte[] frame)
        {
            if (frame[0] == NetworkLink.kRpc)
            {
                Post(link, () => ReceiveRpc(link, frame));
            }
        }

        // A peer left or was lost: on a server, that player is gone; on a client, the session is over.
        private static void Left(NetworkLink link, NetworkDisconnection how)
        {
            Post(link, () =>
            {
                int at = mLinks.IndexOf(link);
                if (at < 0)
                {
                    return;
                }
                mLinks.RemoveAt(at);
                mConnections.RemoveAt(at);
                if (mPeerType == NetworkPeerType.Server)
                {
                    EngineLoop.SendToAll("OnPlayerDisconnected", link.mPlayer);
                    return;
                }
                EngineLoop.SendToAll("OnDisconnectedFromServer", how);
                EndSession();
            });
        }

        // Queues what a peer's thread reports for the main thread; it is dropped if the link's session has ended.
        private static void Post(NetworkLink link, Action action)
        {
            lock (mIncoming)
            {
                mIncoming.Enqueue(() =>
                {
                    if (link.mSession == mSession)
                    {
                        action();
                    }
                    else
                    {
                        link.Close();
                    }
                });
            }
        }

        private static void EndSession()
        {
            mSession++;
            if (mListener != null)
            {
                mListener.Stop();
                mListener = null;
            }
            mLinks.Clear();
            mConnections.Clear();
            lock (mIncoming)
            {
                mIncoming.Clear();
            }
            mPeerType = NetworkPeerType.Disconnected;
            mPlayer = new NetworkPlayer(-1, mPlayer.guid, LoopbackAddress(), 0);
        }

        private static string LoopbackAddress()
        {
            return System.Net.IPAddress.Loopback.ToString();
        }

        private static string NewGuid()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
