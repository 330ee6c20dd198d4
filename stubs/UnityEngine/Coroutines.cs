// Stand-in for the Unity engine: what a coroutine may yield (Coroutine, WaitForSeconds, AsyncOperation...).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour mOwner;
        internal Stack<IEnumerator> mStack = new Stack<IEnumerator>();
        internal object mWaitingOn;
        internal float mResumeTime;
        internal int mResumeFrame;
        internal bool mDone;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float mSeconds;

        public WaitForSeconds(float seconds)
        {
            mSeconds = seconds;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool mDone;

        public bool isDone
        {
            get { return mDone; }
        }

        /// <summary>
        /// Only stored in this stub; Unity holds a scene load back while it is false.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
    }
}
