/*
 * Holds an enemy inactive until an activator enables it. It derives from Task directly and keeps
 * its own animator, agent, logic core and flags. start() enters the waiting state only when
 * WaitToBeEnabledByActivator is true; otherwise it goes straight to done. The waiting state
 * disables the logic core on entry and, once mbEnabledByActivator is set, stops navigation and
 * finishes. For networking, the target transform travels as a player GUID: GetTaskState writes it
 * and SetTaskStateFromStream restores it.
 */
using UnityEngine;

namespace LogicSystem
{
    public class Task_WaitingToBeActivated : Task
    {
        private const int kState_WaitingToBeActivated = 0;
        private const int kState_Done = 6;
        private Animator mAnimComponent;
        private NavMeshAgent mNavMeshAgent;
        private Transform mTransform;
        private LogicCore mLogicCore;
        private bool mbDone;
        private bool mbWasAborted;

        private EnemyLogicTypes.LogicInfo mLogicInfo;

        private float mfTimeout;

        public Task_WaitingToBeActivated()
        {
        }

        #region Task
        /// <summary>
        /// Caches the components and logic info and registers both state handlers; start and update
        /// depend on them being set.
        /// </summary>
        public void initialize(Transform transform, Animator anim, NavMeshAgent navAgent, LogicCore logicCore, int id)
        {
            SetTaskID(id);

            mAnimComponent = anim;
            mNavMeshAgent = navAgent;
            mTransform = transform;
            mLogicCore = logicCore;
            mLogicInfo = mLogicCore.getLogicInfo();

            initAnimHelpers(mAnimComponent, mLogicCore.animatorDefaultStateNameHash());

            registerStateHandler(kState_WaitingToBeActivated, stateWaitingToBeActivated);
            registerStateHandler(kState_Done, stateDone);
        }

        public override byte[] GetTaskState()
        {
            // The packet is cleared first so it holds only this one string; with no target, an
            // empty GUID is written.
            mParamPacket.Clear();
            string guid = string.Empty;
            Transform targTransform = GetTargetTransform();
            if (targTransform != null)
            {
                guid = PlayerManager.GetInstance().GetNetworkGUIDByTransform(targTransform);
            }
            mParamPacket.AddStringParam(guid);
            return mParamPacket.GetStream();
        }

        /// <summary>
        /// Reads back the GUID written by GetTaskState. An unknown player leaves the target null.
        /// </summary>
        public override void SetTaskStateFromStream(byte[] b)
        {
            mParamPacket.AddParamsFromStream(b);
            string guid = mParamPacket.GetStringParam();

            PlayerController pc = PlayerManager.GetInstance().GetPlayerController(guid);
            Transform targTransform = null;
            if (pc != null)
            {
                targTransform = pc.getPlayerTransform();
            }
            setup(targTransform);
        }

        public void setup(Transform t)
        {
            SetTargetTransform(t);
        }

        public override string DebugStateDump()
        {
            Transform targTransform = GetTargetTransform();
            return base.DebugStateDump() + " t: " + (targTransform != null ? targTransform.gameObject.name : "null") + "\n";
        }

        public override void start()
        {
            base.start();

            // mbDone is reset per run, so done() returns false until the done state runs again.
            mbDone = false;
            mfTimeout = 0f;
            if(mLogicCore.WaitToBeEnabledByActivator() == true)
            {
                changeState(kState_WaitingToBeActivated);
            }
            else
            {
                //This is to ensure that the task moves to done if it does not
                //need to wait for an activator when start is called.
                changeState(kState_Done);
            }
        }
        /// <summary>
        /// States stop running once mbDone is set, so the done handler runs only until it sets the
        /// flag.
        /// </summary>
        public override void update()
        {
            if (!mbDone)
            {
                runStates();
            }
        }
        /// <summary>
        /// Abort reuses the normal stop, so navigation is halted just as it is on activation.
        /// </summary>
        public override void abort()
        {
            mbWasAborted = true;
            stop();
        }
        public override bool done()
        {
            return mbDone;
        }
        public bool wasAborted()
        {
            return mbWasAborted;
        }
        #endregion


        #region StateMachine
        private void stateWaitingToBeActivated(bool bFirstFrame)
        {
            if(bFirstFrame)
            {
                //Disable logics while waiting.
                mLogicCore.SetActive(false);
            }
            // Checked every frame; the activator's flag lives on the logic core, not on this task.
            if (mLogicCore.mbEnabledByActivator)
            {
                stop();
            }
        }
        #endregion

        private void stateDone(bool bFirstFrame)
        {
            mbDone = true;
        }

        /// <summary>
        /// Navigation is stopped before the done state is entered.
        /// </summary>
        private void stop()
        {
            mLogicCore.stopNavigation();
            changeState(kState_Done);
        }
    }
}
