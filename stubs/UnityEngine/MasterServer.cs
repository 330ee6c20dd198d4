// Stand-in for the Unity engine: MasterServer (the list of hosted games) and HostData.
using System;
using System.IO;
using System.Net.Sockets;

namespace UnityEngine
{
    public class HostData
    {
        private string[] mIp = new string[0];
        private int mPort;
        private string mGameName = "";

        public string[] ip
        {
            get { return mIp; }
            set { mIp = value; }
        }

        public int port
        {
            get { return mPort; }
            set { mPort = value; }
        }

        public string gameName
        {
            get { return mGameName; }
            set { mGameName = value; }
        }
    }

    // Keeps what this process registers and asks for. A host list is asked of the server listening at the loopback
    // port (Network.loopbackPort), which answers with the host it registered; the master server's own address and
    // port are kept, never dialled.
    public static class MasterServer
    {
        private static string mIpAddress = System.Net.IPAddress.Loopback.ToString();
        private static int mPort = 23466;
        private static HostData mRegisteredHost;
        private static string mRegisteredGameType;
        private static readonly System.Collections.Generic.List<HostData> mHostList = new System.Collections.Generic.List<HostData>();

        public static string ipAddress
        {
            get { return mIpAddress; }
            set { mIpAddress = value; }
        }

        public static int port
        {
            get { return mPort; }
            set { mPort = value; }
        }

        public static void RegisterHost(string gameTypeName, string gameName, string comment)
        {
            HostData host = new HostData();
            host.gameName = gameName;
            host.ip = new string[] { Network.player.ipAddress };
            host.port = Network.player.Port;
            mRegisteredGameType = gameTypeName;
            mRegisteredHost = host;
        }

        public static void UnregisterHost()
        {
            mRegisteredHost = null;
        }

        // Asks the server at the loopback port; the answer is in the host list at once (empty when none answers).
        public static void RequestHostList(string gameTypeName)
        {
            NetworkLink link = null;
            try
            {
                link = NetworkLink.Dial(0);
                BinaryWriter request = NetworkLink.NewFrame(NetworkLink.kHostList);
                request.Write(gameTypeName);
                link.Send(request);
                BinaryReader answer = new BinaryReader(new MemoryStream(link.Receive()));
                answer.ReadByte();
                mHostList.Clear();
                for (int count = answer.ReadInt32(); count > 0; count--)
                {
                    HostData host = new HostData();
                    host.gameName = answer.ReadString();
                    host.ip = new string[] { answer.ReadString() };
                    host.port = answer.ReadInt32();
                    mHostList.Add(host);
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException)
            {
            }
            if (link != null)
            {
                link.Close();
            }
        }

        public static HostData[] PollHostList()
        {
            return mHostList.ToArray();
        }

        public static void ClearHostList()
        {
            mHostList.Clear();
        }

        // The answer to a host list request, from the door's thread: the registered host, if of that game type.
        internal static BinaryWriter HostListFrame(string gameTypeName)
        {
            HostData host = mRegisteredHost;
            BinaryWriter frame = NetworkLink.NewFrame(NetworkLink.kHostList);
            bool listed = host != null && mRegisteredGameType == gameTypeName;
            frame.Write(listed ? 1 : 0);
            if (listed)
            {
                frame.Write(host.gameName);
                frame.Write(host.ip[0]);
                frame.Write(host.port);
            }
            return frame;
        }

        internal static void Reset()
        {
            mIpAddress = System.Net.IPAddress.Loopback.ToString();
            mPort = 23466;
            mRegisteredHost = null;
            mHostList.Clear();
        }
    }
}
