/*
 * Walks the owner to a random point near the logic core's random-walk focal point. It finishes on
 * arrival, on timeout, or when no navmesh point can be found. On the first frame, the walk state
 * picks a flat random direction and a distance between half the radius and the full radius, capped
 * by the idle state's max distance. With a NavMeshAgent, the point is snapped to the navmesh and
 * passed to the logic core's navigation. Without one, the transform is stepped toward the point
 * each frame. Every exit calls stop, which clears the animation parameter and moves to the done
 * state.
 */
using System;

namespace LogicSystem
{
    public class Task_RandomWalk: Task_LogicSystem
    {
        // States.
        const int kState_RandomWalk						=	4;
        const int kState_Done							=	6;

        /// Target that we will walk to.
        private UnityEngine.Vector3 mTargetPos			=	UnityEngine.Vector3.zero;

        public Task_RandomWalk()
        {
        }

        public override void initialize(UnityEngine.Transform transform, UnityEngine.Animator anim, UnityEngine.NavMeshAgent navAgent, LogicCore logicCore, int id)
        {
            base.initialize(transform, anim, navAgent, logicCore, id);

            registerStateHandler(kState_RandomWalk, stateRandomWalk);
            registerStateHandler(kState_Done, stateDone);
        }

        public override void start()
        {
            base.start();

            if (checkIfTaskCancelledByPreviousState(ref mLogicCore, mCurIdleStateInfo.mGetParamMessage))
            {
                // Early cancel state.
                stop(EnemyLogicTypes.MessageConditionals.OnCancel);
                return;
            }

            changeState(kState_RandomWalk);
        }

        public override void abort()
        {
            mbWasAborted = true;
            stop(EnemyLogicTypes.MessageConditionals.Aborted);
        }

        /// Update an in progress walk to - state.
        private void stateRandomWalk(bool bFirstFrame)
        {
            // Set when the inherited timeout runs out; only the navmesh branch reads it.
            bool bForceStop = false;

            if(bFirstFrame)
            {
                // Random X and Z in [-1,1] give a direction inside a square. Normalizing makes it
                // unit length so that randDist alone sets the distance. If both picks are zero,
                // Normalize leaves a zero vector and the target is the focal point itself.
                UnityEngine.Vector3 v	=	new UnityEngine.Vector3(	GetRandomRange(-1.0f, 1.0f),
                                                            0.0f ,
                                                            GetRandomRange(-1.0f, 1.0f));
                v.Normalize();
                v.y						=	0.0f;

                float radius			=	mfRadius;
                // A max distance of zero or below means no cap. For example, radius 8 with max 3
                // gives a distance of 3, while max 0 gives a value in [4,8].
                float distance			=	mCurIdleStateInfo.mfMaxDistance > 0.0f ? mCurIdleStateInfo.mfMaxDistance : float.MaxValue;

                float randDist			=	System.Math.Min(GetRandomRange(radius * 0.5f, radius), distance);
                mTargetPos				=	mLogicCore.getRandomWalkFocalPoint() + (v * randDist);

                if(mNavMeshAgent != null)
                {
                    UnityEngine.NavMeshHit hit;

                    // Looks for the nearest navmesh point within 10 units across all areas. If
                    // none is found, the walk ends immediately with OnExit.
                    if(UnityEngine.NavMesh.SamplePosition(mTargetPos, out hit,
                        10.0f, // Snap to sample 10 meter radius at most.
                        int.MaxValue))
                    {
                        // Speed varies by ±5% and is multiplied by the core's scale when movement
                        // scaling is on. For example, speed 4 at scale 2 gives 7.6 to 8.4.
                        float moveSpeed		=	mCurIdleStateInfo.mfMovementSpeed * GetRandomRange(0.95f, 1.05f);

                        if(mLogicCore.mScaleMovement)
                        {
                            moveSpeed *= mLogicCore.mfScale;
                        }

                        mLogicCore.startNavigation(hit.position, moveSpeed);

                        int randomAnimationState	=	EnemyLogicTypes.getRandomAnimationState(mCurIdleStateInfo.miAnimationStates);
                            
                        mAnimComponent.SetInteger(AnimationStates.sAnimationState, randomAnimationState);
                        // The reverse map turns the chosen animator value into the state hash that
                        // later animation checks compare against.
                        miCurAnimStateNameHash		=	mLogicInfo.mAnimationStatesReverseMap[randomAnimationState];
                    }
                    else
                    {
                        stop(EnemyLogicTypes.MessageConditionals.OnExit);
						// Returning right after stop keeps the rest of this frame from running
						// after the task has moved to the done state.
						return;
                    }
                }
            }

            mLogicCore.updateRandomHeadLookAt();

            if(mfTimeout > 0.0f)
            {
                mfTimeout-=UnityEngine.Time.deltaTime;

                if(mfTimeout <= 0.0f)
                {
                    bForceStop			=	true;
                }
            }

            if(mNavMeshAgent != null)
            {
                // The logic core judges arrival with a 1-unit tolerance, or the timeout forces the
                // stop. Finish actions run only on this navmesh path, after stop.
                if(mLogicCore.navigationDone(1.0f) || bForceStop)
                {
                    stop(EnemyLogicTypes.MessageConditionals.OnExit);

					executeFinishActions();
                }
            }
            else
            {
                // Manually move towards target.
                mTargetPos.y			=	mLogicCore.transform.position.y;

                Utils.faceTargetPos(mLogicCore.transform, mTargetPos, 5);
                mLogicCore.updateTargetHeadLookAt(mTargetPos);

                // A squared XZ distance below 1 means the owner is within 1 unit of the target.
                bool bDone				=	Utils.distanceSquaredXZ(mLogicCore.transform.position, mTargetPos) < 1.0f;

                if(!bDone)
                {
                    UnityEngine.Vector3 delta			=	mTargetPos - mLogicCore.transform.position;
                    // Each frame moves speed times deltaTime along the direction to the target.
                    // For example, speed 2 over a 0.05 s frame moves 0.1 units.
                    delta				=	delta.normalized * (UnityEngine.Time.deltaTime * mCurIdleStateInfo.mfMovementSpeed);
                    mLogicCore.transform.position		+=	delta;
                }
                else
                {
                    stop(EnemyLogicTypes.MessageConditionals.OnExit);
                }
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
