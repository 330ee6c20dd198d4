// Stand-in for the Unity engine: NetworkView (RPC calls, view ids) and NetworkStateSynchronization.

namespace UnityEngine
{
    public enum NetworkStateSynchronization
    {
        Off = 0,
        ReliableDeltaCompressed = 1,
        Unreliable = 2
    }

    public class NetworkView : Behaviour
    {
        private NetworkViewID mViewID;
        private NetworkStateSynchronization mStateSynchronization = NetworkStateSynchronization.ReliableDeltaCompressed;

        public NetworkViewID viewID
        {
            get { return mViewID; }
            set { mViewID = value; }
        }

        public NetworkStateSynchronization stateSynchronization
        {
            get { return mStateSynchronization; }
            set { mStateSynchronization = value; }
        }

        // Calls the [RPC] method name on this object's scripts wherever mode says; see Network.SendRpc.
        public void RPC(string name, RPCMode mode, params object[] args)
        {
            Network.SendRpc(this, name, mode, null, args);
        }

        // Calls the [RPC] method name on this object's scripts on the target peer only.
        public void RPC(string name, NetworkPlayer target, params object[] args)
        {
            Network.SendRpc(this, name, RPCMode.Others, target, args);
        }

        // The live view with this id (active or not), or null.
        public static NetworkView Find(NetworkViewID viewID)
        {
            foreach (NetworkView view in EngineLoop.AllComponents<NetworkView>())
            {
                if (view.mViewID == viewID)
                {
                    return view;
                }
            }
            return null;
        }

        internal override void EngineAwake()
        {
            if (mViewID == NetworkViewID.unassigned)
            {
                mViewID = NetworkViewID.NextSceneId();
            }
        }
    }
}
