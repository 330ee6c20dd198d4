// Stand-in for the Unity engine: NetworkPlayer, one peer of a network session.

namespace UnityEngine
{
    // index is the peer's number in the session (the server is 0, -1 when not connected);
    // guid names the game process; ipAddress and port are where it listens (loopback only).
    public struct NetworkPlayer
    {
        private int mIndex;
        private string mGuid;
        private string mIpAddress;
        private int mPort;

        internal NetworkPlayer(int index, string guid, string ipAddress, int port)
        {
            mIndex = index;
            mGuid = guid;
            mIpAddress = ipAddress;
            mPort = port;
        }

        public string guid
        {
            get { return mGuid ?? ""; }
        }

        public string ipAddress
        {
            get { return mIpAddress ?? ""; }
        }

        internal int Index
        {
            get { return mIndex; }
        }

        internal int Port
        {
            get { return mPort; }
        }

        public static bool operator ==(NetworkPlayer lhs, NetworkPlayer rhs)
        {
            return lhs.mIndex == rhs.mIndex;
        }

        public static bool operator !=(NetworkPlayer lhs, NetworkPlayer rhs)
        {
            return lhs.mIndex != rhs.mIndex;
        }

        public override bool Equals(object other)
        {
            return other is NetworkPlayer && ((NetworkPlayer)other).mIndex == mIndex;
        }

        public override int GetHashCode()
        {
            return mIndex;
        }

        public override string ToString()
        {
            return mIndex.ToString();
        }
    }
}
