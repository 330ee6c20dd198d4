// Stand-in for the Unity engine: the legacy Network class and its enums (NetworkPeerType, RPCMode,
// NetworkConnectionError, NetworkDisconnection).
using System;
using System.Collections.Generic;
using System.Reflection;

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

    // The session state of this game process. Nothing is carried between processes yet: a
    // process starts disconnected, may become a server with no clients, and every RPC goes
    // through SendRpc, the one place that decides where a call runs.
    public static class Network
    {
        private static NetworkPeerType mPeerType = NetworkPeerType.Disconnected;
        private static NetworkPlayer mPlayer = new NetworkPlayer(-1, NewGuid(), LoopbackAddress(), 0);
        private static readonly List<NetworkPlayer> mConnections = new List<NetworkPlayer>();
        private static readonly HashSet<int> mSendingDisabledGroups = new HashSet<int>();
        private static bool mIsMessageQueueRunning = true;
        private static string mNatFacilitatorIP = LoopbackAddress();
        private static int mNatFacilitatorPort = 50005;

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

        // The other peers: the clients on a server, the server on a client.
        public static NetworkPlayer[] connections
        {
            get { return mConnections.ToArray(); }
        }

        // While false, incoming RPCs wait (there are none until peers are carried).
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

        // Sending to other peers on a group is switched off or on; local calls are not affected.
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

        // Becomes a server with no clients yet.
        public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
        {
            if (mPeerType != NetworkPeerType.Disconnected)
            {
                return NetworkConnectionError.AlreadyConnectedToAnotherServer;
            }
            mPeerType = NetworkPeerType.Server;
            mPlayer = new NetworkPlayer(0, mPlayer.guid, LoopbackAddress(), listenPort);
            EngineLoop.SendToAll("OnServerInitialized", null);
            return NetworkConnectionError.NoError;
        }

        // No peer can be reached yet: the attempt fails and the process stays disconnected.
        public static NetworkConnectionError Connect(HostData hostData)
        {
            return Connect(hostData, "");
        }

        public static NetworkConnectionError Connect(HostData hostData, string password)
        {
            if (mPeerType != NetworkPeerType.Disconnected)
            {
                return NetworkConnectionError.AlreadyConnectedToAnotherServer;
            }
            if (hostData == null || hostData.ip == null || hostData.ip.Length == 0)
            {
                return NetworkConnectionError.EmptyConnectTarget;
            }
            return NetworkConnectionError.ConnectionFailed;
        }

        public static void Disconnect(int timeout)
        {
            if (mPeerType == NetworkPeerType.Disconnected)
            {
                return;
            }
            mPeerType = NetworkPeerType.Disconnected;
            mConnections.Clear();
            mPlayer = new NetworkPlayer(-1, mPlayer.guid, LoopbackAddress(), 0);
            EngineLoop.SendToAll("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
        }

        // Drops the buffered RPCs the player sent; none are buffered while no peer is carried.
        public static void RemoveRPCs(NetworkPlayer player)
        {
        }

        // Destroys the objects the player created with Network.Instantiate; there are none.
        public static void DestroyPlayerObjects(NetworkPlayer player)
        {
        }

        // Where an RPC runs: here when mode is All/AllBuffered, or Server on the server, or the
        // target is this process; on the other peers otherwise (not carried yet). target is
        // null for a call by mode.
        internal static void SendRpc(NetworkView view, string name, RPCMode mode, NetworkPlayer? target, object[] args)
        {
            bool runHere;
            if (target.HasValue)
            {
                runHere = mPeerType != NetworkPeerType.Disconnected && target.Value == mPlayer;
            }
            else
            {
                runHere = mode == RPCMode.All || mode == RPCMode.AllBuffered ||
                    (mode == RPCMode.Server && mPeerType == NetworkPeerType.Server);
            }
            if (runHere)
            {
                InvokeRpc(view, name, args);
            }
            // Calls for other peers are dropped until the loopback transport carries them.
        }

        // Runs the [RPC] method name on every script of the view's object that has one.
        internal static void InvokeRpc(NetworkView view, string name, object[] args)
        {
            if (args == null)
            {
                args = new object[0];
            }
            bool found = false;
            foreach (MonoBehaviour script in view.gameObject.GetComponents<MonoBehaviour>())
            {
                MethodInfo method = FindRpcMethod(script.GetType(), name, args.Length);
                if (method != null)
                {
                    found = true;
                    method.Invoke(script, args);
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
