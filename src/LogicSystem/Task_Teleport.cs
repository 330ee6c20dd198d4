/*
 * Runs an enemy teleport as a small state machine. start() either cancels at once or enters the
 * start state, which plays a random animation, may send one event, turns toward the target, and
 * moves the enemy when the clip is 95% played. getTeleportDestination picks the destination: it
 * cycles through the waypoints of a WayPointSet on the same transform, or picks a random point in
 * a ring around the target or a focal point. With a NavMeshAgent the point is snapped to the
 * NavMesh and must be reachable by a complete path; otherwise the agent falls back to its start
 * position. The end state then stops the task, and stop ends in the done state that sets mbDone.
 */
using UnityEngine;

namespace LogicSystem
{
    public class Task_Teleport : Task_LogicSystem
    {
        private const int kState_Teleport_Start = 1;
        private const int kState_Teleport_End = 2;
        private const int kState_Done = 6;

        /// <summary>
        /// Null when the transform has no WayPointSet component; getTeleportDestination then uses a
        /// random ring point instead.
        /// </summary>
        private WayPointSet mWaypointSet = null;
        /// <summary>
        /// Index of the next waypoint to use. It wraps to 0 after the last one, so repeated
        /// teleports visit the waypoints in order and then start over.
        /// </summary>
        private int miWaypointIx = 0;

        public Task_Teleport()
        {
        }

        #region Task
        public override void initialize(Transform transform, Animator anim, NavMeshAgent navAgent, LogicCore logicCore, int id)
        {
            base.initialize(transform,anim,navAgent,logicCore,id);

            // Looked up only once here, so a WayPointSet added to the object later isn't used by
            // this task.
            mWaypointSet = transform.GetComponent<WayPointSet>();

            registerStateHandler(kState_Teleport_Start, stateTeleportStart);
            registerStateHandler(kState_Teleport_End, stateTeleportEnd);
            registerStateHandler(kState_Done, stateDone);
        }
        public override void start()
        {
            base.start();

            // A cancel carried over from the previous state skips the teleport entirely and exits
            // with OnCancel instead of OnExit.
            if (checkIfTaskCancelledByPreviousState(ref mLogicCore, mCurIdleStateInfo.mGetParamMessage))
            {
                stop(EnemyLogicTypes.MessageConditionals.OnCancel);
            }
            else
            {
                changeState(kState_Teleport_Start);
            }
        }

        public override void abort()
        {
            mbWasAborted = true;
            stop(EnemyLogicTypes.MessageConditionals.Aborted);
        }
        #endregion

        private void stateTeleportStart(bool bFirstFrame)
        {
            if (bFirstFrame)
            {
                int animationState = EnemyLogicTypes.getRandomAnimationState(mCurIdleStateInfo.miAnimationStates);
                mAnimComponent.SetInteger(AnimationStates.sAnimationState, animationState);
                miCurAnimStateNameHash = mLogicInfo.mAnimationStatesReverseMap[animationState];
                // A non-zero miEndAnimationState overrides the clip just chosen; zero means none
                // was set, so the chosen clip's hash is used both for the parameter reset and for
                // setSpecificAnimState.
                int setEndAnimState = mCurIdleStateInfo.miEndAnimationState != 0 ? mCurIdleStateInfo.miEndAnimationState : miCurAnimStateNameHash;
                resetAnimParamAfterStateChange(AnimationStates.sAnimationState, 0, setEndAnimState);
                setSpecificAnimState(setEndAnimState);
            }

            // mbEventSent limits the event to one send per run, once the clip has played for
            // mfSendEventTime.
            if (!mbEventSent && mCurIdleStateInfo.mSendEventName != null && inAnimStateAndTimeElapsed(miCurAnimStateNameHash, mCurIdleStateInfo.mfSendEventTime))
            {
                EventManager.GetInstance().TriggerEvent(mCurIdleStateInfo.mSendEventName, mCurIdleStateInfo.mSendEventTag);
                mbEventSent = true;
            }

            updateTargetPositionToTrack();
            if (mbTrackTarget)
            {
                if (mCurIdleStateInfo.mfTrackTargetSpeed > 0.0f)
                {
                    Utils.faceTargetPos(mLogicCore.transform, mTargetPosition, mCurIdleStateInfo.mfTrackTargetSpeed);
                }
                mLogicCore.updateTargetHeadLookAt(mTargetPosition);
            }

            // did we time out
            if (mfTimeout > 0.0f)
            {
                // While a positive timeout is running, the else branch below is skipped, so no
                // teleport happens and reaching zero exits with OnExit instead.
                mfTimeout -= Time.deltaTime;
                if (mfTimeout <= 0.0f)
                {
                    stop(EnemyLogicTypes.MessageConditionals.OnExit);
                }
            }

            else if (inAnimStateAndTimeElapsed(miCurAnimStateNameHash, 0.95f))
            {
                // An agent is moved with Warp rather than by setting the transform, so the agent's
                // own position follows the jump.
                if (mNavMeshAgent != null)
                {
                    // Two candidates are tried. With waypoints, each attempt advances the index,
                    // so a failed waypoint is skipped: with 3 waypoints at index 2, a miss tries
                    // waypoint 2 and then waypoint 0.
                    int numAttempts = 2;
                    bool bWarped = false;
                    while (numAttempts > 0)
                    {
                        numAttempts--;
                        Vector3 warpwPos = getTeleportDestination();

                        NavMeshHit navMeshHit;
                        int mask = GameSingletons.GetInstance().GetWalkableMask();
                        // Looks for the nearest NavMesh point within 5 units on the walkable mask;
                        // a candidate with none nearby counts as a failed attempt.
                        if (NavMesh.SamplePosition(warpwPos, out navMeshHit, 5f, mask) == true)
                        {
                            NavMeshPath navMeshPath = new NavMeshPath();
                            NavMesh.CalculatePath(mTransform.position, navMeshHit.position, mask, navMeshPath);

                            // Only a point reachable by a complete path from the current position
                            // is accepted; partial or invalid paths count as failures.
                            if (navMeshPath.status == NavMeshPathStatus.PathComplete)
                            {
                                // The agent warps to the snapped NavMesh position.
                                mNavMeshAgent.Warp(navMeshHit.position);
                                bWarped = true;
                                break;
                            }
                        }
                    }
                    // Both attempts failed, so the agent is sent back to the start position held
                    // by the logic core.
                    if (!bWarped)
                    {
                        mNavMeshAgent.Warp(mLogicCore.getStartPos());
                    }
                }
                else
                {
                    // Without an agent, the transform is placed directly at the raw destination,
                    // with no NavMesh snapping or path check.
                    mTransform.position = getTeleportDestination();
                }

                changeState(kState_Teleport_End);
            }
        }

        private Vector3 getTeleportDestination()
        {
            Vector3 warpwPos = Vector3.zero;
            if (mWaypointSet != null)
            {
                warpwPos = mWaypointSet.mWayPoints[miWaypointIx].position;
                miWaypointIx++;
                if (miWaypointIx >= mWaypointSet.mWayPoints.Length)
                {
                    miWaypointIx = 0;
                }
            }
            else
            {
                Vector3 origin = Vector3.zero;
                if (mTargetTransform != null)
                {
                    origin = mTargetTransform.position;
                }
                else
                {
                    origin = mLogicCore.getRandomWalkFocalPoint();
                }
                // A random XZ point between mfMinDistance and mfMaxDistance from origin. A target
                // transform takes precedence over the random-walk focal point.
                warpwPos = Utils.randomPointInsideRingXZ(origin, mCurIdleStateInfo.mfMinDistance, mCurIdleStateInfo.mfMaxDistance);
            }
            return warpwPos;
        }

        private void stateTeleportEnd(bool bFirstFrame)
        {
            if (bFirstFrame)
            {
                // A fleeing enemy passes 10 to setUntargetable as it arrives, before the task
                // exits.
                if(mbFleeing)
                {
                    mLogicCore.setUntargetable(10);
                }

                stop(EnemyLogicTypes.MessageConditionals.OnExit);
            }
        }

        private void stateDone(bool bFirstFrame)
        {
            mbDone = true;
        }

        /// <summary>
        /// Every exit path (timeout, end state, cancel, abort) comes through here. The animation
        /// parameter returns to 0, the base stop gets the message, and the done state then sets
        /// mbDone.
        /// </summary>
        public override void stop(EnemyLogicTypes.MessageConditionals message)
        {
            mAnimComponent.SetInteger(AnimationStates.sAnimationState, 0);
            base.stop(message);
            changeState(kState_Done);
        }
    }
}
