/*
 * Plays a spawn animation on the owner and, at a set point in that animation, has the spawn
 * controller spawn its next batch, then finishes. start sets the inherited timeout to 2 seconds.
 * It cancels with OnCancel when the previous state asks for it, when the controller reports its
 * wave finished, or when nothing is left to spawn. The spawning state picks one of the idle
 * state's spawn entries at random. That entry sets the animation, the event name handed to the
 * controller and, if such a child exists, the transform used as the projectile spawn point. stop
 * clears the animation parameter, passes the message to the base class and enters the done state.
 */
using System;

namespace LogicSystem
{
    public class Task_Spawn: Task_LogicSystem
    {
        // States.
        const int kState_Spawning						=	0;
        const int kState_Done							=	6;

        /// <summary>
        /// Index into mCurIdleStateInfo.mSpawnInfos. It is chosen on the first spawning frame and
        /// reused each frame for the spawn time check.
        /// </summary>
        private int miChosenSpawnAnimation;

        private SpawnController mSpawnController;
        private UnityEngine.GameObject mGameObject;

        public Task_Spawn()
        {
        }

        public void initialize(UnityEngine.Transform transform, UnityEngine.Animator anim, UnityEngine.NavMeshAgent navAgent, LogicCore logicCore, int id, SpawnController sc, UnityEngine.GameObject gameObject)
        {
            base.initialize(transform, anim, navAgent, logicCore, id);

            mSpawnController				=	sc;
            mGameObject						=	gameObject;

            registerStateHandler(kState_Spawning, stateSpawning);
            registerStateHandler(kState_Done, stateDone);
        }

        public override void start()
        {
            base.start();

            // Sets the inherited timeout; this class does not count it down.
            mfTimeout						=	2.0f;

            mSpawnController.waveFinished();
            if(checkIfTaskCancelledByPreviousState(ref mLogicCore, mCurIdleStateInfo.mGetParamMessage))
            {
                // Early cancel state.
                stop(EnemyLogicTypes.MessageConditionals.OnCancel);
                // why exited OnCancel instead of changeState(kState_Done) directly?
                // The set parameters of the OnCancel case are used for
                // other stuff that still needs to be done.
                return;
            }
            else if(mSpawnController.waveFinished() || mSpawnController.numberToSpawnOfMax() == 0)
            {
                stop(EnemyLogicTypes.MessageConditionals.OnCancel);
                return;
            }

            changeState(kState_Spawning);
        }

        public override void abort()
        {
            mbWasAborted = true;
            stop(EnemyLogicTypes.MessageConditionals.Aborted);
        }

        void stateSpawning(bool bFirstFrame)
        {
            if(bFirstFrame)
            {
                // The integer Random.Range excludes its upper bound, so the index falls in [0,
                // Count-1].
                miChosenSpawnAnimation		=	UnityEngine.Random.Range(0,
                    mCurIdleStateInfo.mSpawnInfos.Count);

                // The entry's animation state goes through the forward map to an animator value,
                // and that value goes through the reverse map to the state hash used by the time
                // check.
                int animationState			=	mLogicInfo.mAnimationStatesMap[mCurIdleStateInfo.mSpawnInfos[miChosenSpawnAnimation].miAnimationState];

                mAnimComponent.SetInteger(AnimationStates.sAnimationState, animationState);

                miCurAnimStateNameHash		=	mLogicInfo.mAnimationStatesReverseMap[animationState];

                resetAnimParamAfterStateChange(	AnimationStates.sAnimationState, 0,
                    miCurAnimStateNameHash);

                mSpawnController.setWaitEventName(mCurIdleStateInfo.mSpawnInfos[miChosenSpawnAnimation].mWaveEndEvent);
                string parentName			=	mCurIdleStateInfo.mSpawnInfos[miChosenSpawnAnimation].mSpawnFromChildName;
                UnityEngine.Transform parentTransform = Utils.findChildRecurse(mGameObject.transform, parentName);

                // If no child with that name is found, the controller keeps its current spawn
                // point.
                if(parentTransform != null)
                {
                    mSpawnController.ProjectileSpawnPoint = parentTransform;
                }
            }

            bool done						=	false;

            // Spawning happens on the frame the chosen animation state passes the entry's spawn
            // time. The task stops on that same frame, so the batch is spawned only once.
            if (inAnimStateAndTimeElapsed(miCurAnimStateNameHash, mCurIdleStateInfo.mSpawnInfos[miChosenSpawnAnimation].miSpawnTime))
            {
                // Calls spawnNext up to the count the controller reports. When a call returns
                // false, the controller moves to the next wave and the loop ends. For example,
                // with a count of 3 and the second call returning false, the third call never
                // happens.
                for(int i=0, s = mSpawnController.numberToSpawnOfMax(); i < s; ++i)
                {
                    done = mSpawnController.spawnNext();
                    if(!done)
                    {
                        mSpawnController.moveNextWave();
                        break;
                    }
                }
                stop(EnemyLogicTypes.MessageConditionals.OnExit);
            }
        }

        void stateDone(bool bFirstFrame)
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
