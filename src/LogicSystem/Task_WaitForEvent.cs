/*
 * Keeps an enemy in a waiting animation until the event named by mWaveEndEvent is seen. The wait
 * ends in one of two ways: OnEvent, reached through the EventManager listener added on the first
 * waiting frame, or a per-frame check of the logic core's triggered-events queue, which also
 * covers an event that was queued without reaching the listener. Either way stop is called, which
 * removes the listener and enters the done state that sets mbDone.
 */
using UnityEngine;

namespace LogicSystem
{
    public class Task_WaitForEvent : Task_LogicSystem, IEventListener
    {
        private const int kState_WaitingForEvent = 0;
        private const int kState_Done = 6;

        public Task_WaitForEvent()
        {
        }

        #region Task
        public override void initialize(Transform transform, Animator anim, NavMeshAgent navAgent, LogicCore logicCore, int id)
        {
            base.initialize(transform,anim,navAgent,logicCore,id);

            registerStateHandler(kState_WaitingForEvent, stateWaitingForEvent);
            registerStateHandler(kState_Done, stateDone);
        }

        public override void start()
        {
            base.start();

            // to satisfy conditions that may not have been set.
            mfTimeout = 0.0f;

            if (checkIfTaskCancelledByPreviousState(ref mLogicCore, mCurIdleStateInfo.mGetParamMessage))
            {
                stop(EnemyLogicTypes.MessageConditionals.OnCancel);
            }
            else
            {
                changeState(kState_WaitingForEvent);
            }
        }

        public override void abort()
        {
            mbWasAborted = true;
            stop(EnemyLogicTypes.MessageConditionals.Aborted);
        }

        /// <summary>
        /// True only after the done state has run, not at the moment stop is called.
        /// </summary>
        public override bool done()
        {
            return mbDone;
        }

        public bool wasAborted()
        {
            return mbWasAborted;
        }
        #endregion

        private void stateWaitingForEvent(bool bFirstFrame)
        {
            if (bFirstFrame)
            {
                string eventString = mCurIdleStateInfo.mWaveEndEvent;
                // The listener is added on the first frame of waiting and removed when the task
                // stops.
                EventManager.GetInstance().AddListener(eventString, this);

                int animationState = EnemyLogicTypes.getRandomAnimationState(mCurIdleStateInfo.miAnimationStates);
                mAnimComponent.SetInteger(AnimationStates.sAnimationState, animationState);
                miCurAnimStateNameHash = mLogicInfo.mAnimationStatesReverseMap[animationState];

                if (!mCurIdleStateInfo.mbHoldAnimState)
                {
                    resetAnimParamAfterStateChange(AnimationStates.sAnimationState, 0, miCurAnimStateNameHash);
                }
            }
            
            updateTargetPositionToTrack();
            // Facing uses a fixed turn speed of 10 here, not the idle state's track speed.
            if(mbTrackTarget)
            {
                Utils.faceTargetPos(mLogicCore.transform, mTargetPosition, 10.0f);
            }

            // start sets mfTimeout to 0, so this countdown runs only if something sets it to a
            // positive value afterwards.
            if (mfTimeout > 0.0f)
            {
                mfTimeout -= Time.deltaTime;
                if (mfTimeout <= 0.0f)
                {
                    stop(EnemyLogicTypes.MessageConditionals.OnExit);
                }
            }

            // The queued entry is removed here, so a later wait on the same event doesn't end at
            // once.
            if (mLogicCore.mEventsTriggeredQueue.Contains(mCurIdleStateInfo.mWaveEndEvent))
            {
                stop(EnemyLogicTypes.MessageConditionals.OnExit);
                mLogicCore.mEventsTriggeredQueue.Remove(mCurIdleStateInfo.mWaveEndEvent);
            }
        }

        public void OnEvent(string eventString, string userData)
        {
            // Removed first, so further sends of this event don't reach the task while it stops.
            EventManager.GetInstance().RemoveListener(mCurIdleStateInfo.mWaveEndEvent, this);

            // A matching queued entry is cleared only while waiting, so the queue check can't end
            // the next wait early.
            if (currentState() == kState_WaitingForEvent && mLogicCore.mEventsTriggeredQueue.Contains(mCurIdleStateInfo.mWaveEndEvent))
            {
                mLogicCore.mEventsTriggeredQueue.Remove(mCurIdleStateInfo.mWaveEndEvent);
            }
            stop(EnemyLogicTypes.MessageConditionals.OnExit);
        }

        private void stateDone(bool bFirstFrame)
        {
            mbDone = true;
        }

        public override void stop(EnemyLogicTypes.MessageConditionals message)
        {
            // Removes the listener on every exit path, including cancel and abort, where the
            // waiting state may never have added it.
            EventManager.GetInstance().RemoveListener(mCurIdleStateInfo.mWaveEndEvent, this);
            base.stop(message);
            mAnimComponent.SetInteger(AnimationStates.sAnimationState, 0);
            changeState(kState_Done);
        }

    }
}
