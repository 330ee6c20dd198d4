// Stand-in for the Unity engine: NetworkViewID, the network-wide name of a NetworkView.

namespace UnityEngine
{
    // A scene view gets the next number when it comes alive; the numbers start again at each level
    // load, after those of the views kept across loads, so two game processes that build the same
    // scene in the same order give their views the same ids. 0 is unassigned.
    public struct NetworkViewID
    {
        private static int mNextSceneId = 1;

        // Three numbers, as the engine lays a view id out in memory: the id, the level prefix and the owner.
        private int mId;
        private int mLevelPrefix;
        private int mOwner;

        internal NetworkViewID(int id)
        {
            mId = id;
            mLevelPrefix = 0;
            mOwner = 0;
        }

        internal NetworkViewID(System.IO.BinaryReader reader)
        {
            mId = reader.ReadInt32();
            mLevelPrefix = reader.ReadInt32();
            mOwner = reader.ReadInt32();
        }

        internal void Write(System.IO.BinaryWriter writer)
        {
            writer.Write(mId);
            writer.Write(mLevelPrefix);
            writer.Write(mOwner);
        }

        public static NetworkViewID unassigned
        {
            get { return new NetworkViewID(0); }
        }

        internal static NetworkViewID NextSceneId()
        {
            return new NetworkViewID(mNextSceneId++);
        }

        // A level load (or a fresh start) numbers its views from the first id no live view holds.
        internal static void RestartSceneIds()
        {
            mNextSceneId = 1;
            foreach (NetworkView view in EngineLoop.AllComponents<NetworkView>())
            {
                mNextSceneId = System.Math.Max(mNextSceneId, view.viewID.mId + 1);
            }
        }

        public static bool operator ==(NetworkViewID lhs, NetworkViewID rhs)
        {
            return lhs.mId == rhs.mId && lhs.mLevelPrefix == rhs.mLevelPrefix && lhs.mOwner == rhs.mOwner;
        }

        public static bool operator !=(NetworkViewID lhs, NetworkViewID rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object other)
        {
            return other is NetworkViewID && (NetworkViewID)other == this;
        }

        public override int GetHashCode()
        {
            return mId;
        }

        public override string ToString()
        {
            return mId == 0 ? "AllocatedID: 0" : "SceneID: " + mId + " Level Prefix: " + mLevelPrefix;
        }
    }
}
