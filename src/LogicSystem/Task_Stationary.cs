/*
 * Keeps the owner in place playing one random idle animation, optionally turning toward a tracked
 * target. It finishes when a timeout runs out or when the ending animation state has been entered
 * and left. start fetches the idle weapon for the current idle state and either cancels early or
 * enters the stationary state. During that state, an optional event fires once at a set animation
 * time. stop clears the animation parameter, passes the message to the base class and enters the
 * done state.
 */
namespace LogicSystem
{
    public class Task_Stationary : Task_LogicSystem
    {
        // States.
        const int kState_Stationary						=	3;
        const int kState_Done							=	6;

        private Weapon mCurWeapon;

        public Task_Stationary()
        {
        }
        public override void initialize(UnityEngine.Transform transform, UnityEngine.Animator anim, UnityEngine.NavMeshAgent navAgent, LogicCore logicCore, int id)
        {
            base.initialize(transform, anim, navAgent, logicCore, id);

            registerStateHandler(kState_Stationary, stateStationary);
            registerStateHandler(kState_Done, stateDone);
        }

        public override void start()
        {
            base.start();

            mCurWeapon					=	mLogicCore.getIdleWeapon(miCurIdleStateIx);

            if(checkIfTaskCancelledByPreviousState(ref mLogicCore, mCurIdleStateInfo.mGetParamMessage))
            {
                // Early cancel state.
                stop(EnemyLogicTypes.MessageConditionals.OnCancel);
                return;
            }

            changeState(kState_Stationary);
        }

        public override void abort()
        {
            mbWasAborted = true;
            stop(EnemyLogicTypes.MessageConditionals.Aborted);
        }

        void stateStationary(bool bFirstFrame)
        {
            if (bFirstFrame)
            {
                int randomAnimation			=	EnemyLogicTypes.getRandomAnimationState(mCurIdleStateInfo.miAnimationStates);

                mAnimComponent.SetInteger(AnimationStates.sAnimationState, randomAnimation);

                miCurAnimStateNameHash		=	mLogicInfo.mAnimationStatesReverseMap[randomAnimation];

                // A nonzero miEndAnimationState replaces the random state's hash as the state to
                // force and wait on. Zero means the random animation itself is the end state.
                int endingAnimation			=	mCurIdleStateInfo.miEndAnimationState != 0 ? mCurIdleStateInfo.miEndAnimationState : miCurAnimStateNameHash;

                resetAnimParamAfterStateChange(	AnimationStates.sAnimationState, 0,
                    endingAnimation);

                // Force state since default animation state calculation will not
                // properly calculate the correct value.
                setSpecificAnimState(endingAnimation);

                // Weapon data is copied once, on entry.
                mLogicCore.copyWeaponData(mCurWeapon);
            }

            // check if event should be sent.
            if( !mbEventSent && mCurIdleStateInfo.mSendEventName != null &&
                inAnimStateAndTimeElapsed(miCurAnimStateNameHash, mCurIdleStateInfo.mfSendEventTime))
            {
                EventManager.GetInstance().TriggerEvent(mCurIdleStateInfo.mSendEventName, mCurIdleStateInfo.mSendEventTag);
                mbEventSent				=	true;
            }

            updateTargetPositionToTrack();

            // Track target, in this state trackspeed is optional.
            // If track speed <= 0 then we are in a static state.
            if(mbTrackTarget && mCurIdleStateInfo.mfTrackTargetSpeed > 0.0f)
            {
                Utils.faceTargetPos(mLogicCore.transform, mTargetPosition, mCurIdleStateInfo.mfTrackTargetSpeed);
            }

            mLogicCore.updateTargetHeadLookAt(mTargetPosition);

            // A positive timeout takes over: while it runs the animation end check is skipped, so
            // the task ends only when the time runs out.
            if(mfTimeout > 0.0f)
            {
                mfTimeout				-=	UnityEngine.Time.deltaTime;

                if(mfTimeout <= 0.0f)
                {
                    stop(EnemyLogicTypes.MessageConditionals.OnExit);
                }
            }
            else if(didEnterAndExitSpecificAnimState())
            {
                stop(EnemyLogicTypes.MessageConditionals.OnExit);
            }
        }

        void	stateDone(bool bFirstFrame)
        {
            mbDone = true;
        }

        public override void stop(EnemyLogicTypes.MessageConditionals message)
        {
            mAnimComponent.SetInteger(AnimationStates.sAnimationState, 0);
            base.stop(message);
            changeState(kState_Done);
        }
    }
}
