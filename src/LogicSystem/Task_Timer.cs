/*
 * Holds an enemy in an animation for a named delay. start() gets the idle weapon for the current
 * idle state and, unless cancelled, enters the timer state. On its first frame the timer state
 * plays a random animation, copies the weapon data to the logic core and reads the delay by timer
 * name. After that, each frame it may send one event, turns toward the target, and counts down
 * until stop exits with OnExit.
 */
using UnityEngine;
namespace LogicSystem
{
    public class Task_Timer : Task_LogicSystem
    {
        private const int kState_Timer = 3;
        private const int kState_Done = 6;
        private Weapon mCurWeapon;
        private float mfTimer;

        public Task_Timer()
        {
        }

        public override void initialize(Transform transform, Animator anim, NavMeshAgent navAgent, LogicCore logicCore, int id)
        {
            base.initialize(transform,anim,navAgent,logicCore,id);

            registerStateHandler(kState_Timer, stateTimer);
            registerStateHandler(kState_Done, stateDone);
        }

        public override void start()
        {
            base.start();

            // Read on every run because it depends on the idle state index chosen for this run.
            mCurWeapon = mLogicCore.getIdleWeapon(miCurIdleStateIx);

            if (checkIfTaskCancelledByPreviousState(ref mLogicCore, mCurIdleStateInfo.mGetParamMessage))
            {
                stop(EnemyLogicTypes.MessageConditionals.OnCancel);
            }
            else
            {
                changeState(kState_Timer);
            }
        }

        public override void abort()
        {
            mbWasAborted = true;
            stop(EnemyLogicTypes.MessageConditionals.Aborted);
        }

        private void stateTimer(bool bFirstFrame)
        {
            if(bFirstFrame)
            {
                int animationState = EnemyLogicTypes.getRandomAnimationState(mCurIdleStateInfo.miAnimationStates);
                mAnimComponent.SetInteger(AnimationStates.sAnimationState, animationState);
                miCurAnimStateNameHash = mLogicInfo.mAnimationStatesReverseMap[animationState];
                // With mbHoldAnimState set, the animation parameter isn't handed back to 0 after
                // the state change, so the chosen clip stays requested.
                if (!mCurIdleStateInfo.mbHoldAnimState)
                {
                    resetAnimParamAfterStateChange(AnimationStates.sAnimationState, 0, miCurAnimStateNameHash);
                }

                mLogicCore.copyWeaponData(mCurWeapon);

                // Read once on entry. A delay of 0 or less makes this same frame's countdown stop
                // the task at once.
                mfTimer = mLogicCore.getTimerDelay(mCurIdleStateInfo.mTimerName);
            }

            if (!mbEventSent && mCurIdleStateInfo.mSendEventName != null && inAnimStateAndTimeElapsed(miCurAnimStateNameHash, mCurIdleStateInfo.mfSendEventTime))
            {
                EventManager.GetInstance().TriggerEvent(mCurIdleStateInfo.mSendEventName, mCurIdleStateInfo.mSendEventTag);
                mbEventSent = true;
            }

            updateTargetPositionToTrack();
            // Only the body turns here, and only at a positive track speed; unlike the teleport
            // task, the head look-at isn't updated.
            if(mbTrackTarget && mCurIdleStateInfo.mfTrackTargetSpeed > 0.0f)
            {
                Utils.faceTargetPos(mLogicCore.transform, mTargetPosition, mCurIdleStateInfo.mfTrackTargetSpeed);
            }

            mfTimer -= Time.deltaTime;
            if (mfTimer <= 0.0f)
            {
                stop(EnemyLogicTypes.MessageConditionals.OnExit);
            }
        }

        private void stateDone(bool bFirstFrame)
        {
            mbDone = true;
        }

        /// <summary>
        /// The animation parameter is reset before the base stop, and the done state then marks the
        /// task finished.
        /// </summary>
        public override void stop(EnemyLogicTypes.MessageConditionals message)
        {
            mAnimComponent.SetInteger(AnimationStates.sAnimationState, 0);
            base.stop(message);
            changeState(kState_Done);
        }
    }
}
