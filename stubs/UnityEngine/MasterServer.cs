// Stand-in for the Unity engine: MasterServer (the list of hosted games) and HostData.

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

    // Keeps what this process registers and asks for; no master server is reached yet, so the
    // host list stays empty.
    public static class MasterServer
    {
        private static string mIpAddress = System.Net.IPAddress.Loopback.ToString();
        private static int mPort = 23466;
        private static HostData mRegisteredHost;
        private static string mRequestedGameType;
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
            mRegisteredHost = new HostData();
            mRegisteredHost.gameName = gameName;
            mRegisteredHost.ip = new string[] { Network.player.ipAddress };
            mRegisteredHost.port = Network.player.Port;
        }

        public static void UnregisterHost()
        {
            mRegisteredHost = null;
        }

        public static void RequestHostList(string gameTypeName)
        {
            mRequestedGameType = gameTypeName;
        }

        public static HostData[] PollHostList()
        {
            return mHostList.ToArray();
        }

        public static void ClearHostList()
        {
            mHostList.Clear();
        }
    }
}
