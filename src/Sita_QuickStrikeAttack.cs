/*
 * Runs a multi-dash strike. start collects up to ten Enemy objects within 15 units of the chosen
 * point, then fills any remaining room with SmashableObject ones. It sorts them nearest-first from
 * the attacker's starting position, pads the list to at least five entries with clones and random
 * positions, and appends the chosen point as the final stop. A three-state machine then drives the
 * attack: Dash_Start waits for the weapon's animation, Dash_Loop pops the head entry and moves the
 * nav agent to it, and Dash_Strike plays one of three strike animations in rotation before
 * returning to Dash_Loop. When no remaining entry starts a dash, stop restores the agent, trail,
 * range circle and invincibility.
 */
using UnityEngine;
using LogicSystem;
using System.Collections.Generic;

class Sita_QuickStrikeAttack : AttackScript, System.Collections.Generic.IComparer<QuickStrike_Target>
{
    const int kState_Dash_Start = 1;
    const int kState_Dash_Loop = 2;
    const int kState_Dash_Strike = 3;

    const int kGhostPose_Strike_A = 1;
    const int kGhostPose_Strike_B = 2;
    const int kGhostPose_Strike_C = 3;
    const int kGhostPose_Dash = 4;

    /// <summary>
    /// Target cap shared by both findTargets passes: enemies are gathered first, and smashable
    /// objects only fill whatever room is left up to this total.
    /// </summary>
    const int kNumTargetsAroundInputPos = 10;
    /// <summary>
    /// Minimum entry count before the end position is appended; start pads shorter lists with
    /// clones and random positions to reach it.
    /// </summary>
    const int kMinHits = 5;
    const float kSearchRadius = 15.0f;

    /// <summary>
    /// Greatest distance NavMesh.SamplePosition may search from an unreachable dash point for a
    /// nearby walkable spot.
    /// </summary>
    const float kNavDistanceCheck = 6.0f;             // nav mesh is way too big
    /// <summary>
    /// Dash queue, sorted nearest-first from the start position, with the chosen point last;
    /// stateDashLoop consumes it from the front and removes each entry as it is tried.
    /// </summary>
    List<QuickStrike_Target> mTargets = new List<QuickStrike_Target>();
    int miNextTargetIx = 0;
    Vector3 mDashTargetPos;                           // may be part of threat enemy, or just a passing position
    float mfDashDuration = 0.0f;
    int miDashAnim = 0;
    bool mbInDashStrikeAnim = false;
    /// <summary>
    /// Agent acceleration saved before setNavMeshAgentTarget raises it to 1000, so stop can put it
    /// back; a saved zero leaves the agent's current value in place.
    /// </summary>
    float mfOrigAcceleration = 0.0f;
    Sita mSitaScript = null;
    Vector3 mStartPos = Vector3.zero;
    int miNumHits = 0;
    PlayerController mPlayerController = null;
    /// <summary>
    /// Set when a dash starts toward a real object rather than a bare position; decides whether
    /// reaching it plays a strike animation.
    /// </summary>
    bool mbStrikeTarget = false;

    // strike a/b/c trigger
    int[] mDashAnimTriggers = new int[3];
    /// <summary>
    /// Hashed state names and ghost poses line up with mDashAnimTriggers by index, so one
    /// miDashAnim value selects the trigger, the state to watch and the ghost pose for a strike.
    /// </summary>
    int[] mDashAnimStates = new int[3];
    int[] mDashGhostPoses = new int[3];

    GameObject mGhostObjectPrefab = null;
    /// <summary>
    /// Loaded A, B, C in that order so spawnSlashMark can index this list with miDashAnim.
    /// </summary>
    List<GameObject> mSlashMarkPrefabs = new List<GameObject>();

    public override void initialize(Weapon weapon, Transform transform, Animator animComp, UnityEngine.NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);
        mSitaScript = transform.GetComponentInChildren<Sita>();
        mPlayerController = PlayerManager.GetInstance().GetLocalPlayerController();

        mStateMachine.registerStateHandler(kState_Dash_Start, stateDashStart);
        mStateMachine.registerStateHandler(kState_Dash_Loop, stateDashLoop);
        mStateMachine.registerStateHandler(kState_Dash_Strike, stateDashStrike);

        mDashAnimTriggers[0] = Animator.StringToHash("Dash_A");
        mDashAnimTriggers[1] = Animator.StringToHash("Dash_B");
        mDashAnimTriggers[2] = Animator.StringToHash("Dash_C");

        mDashAnimStates[0] = Animator.StringToHash("Base Layer.dash_strike_a");
        mDashAnimStates[1] = Animator.StringToHash("Base Layer.dash_strike_b");
        mDashAnimStates[2] = Animator.StringToHash("Base Layer.dash_strike_c");

        mDashGhostPoses[0] = kGhostPose_Strike_A;
        mDashGhostPoses[1] = kGhostPose_Strike_B;
        mDashGhostPoses[2] = kGhostPose_Strike_C;

        mGhostObjectPrefab = EffectManager.getEffectPrefab("sita_motionblur_quickstrike");

        mSlashMarkPrefabs.Add(Resources.Load("Prefabs/Effects/sita_dash_trail_A") as GameObject);
        mSlashMarkPrefabs.Add(Resources.Load("Prefabs/Effects/sita_dash_trail_B") as GameObject);
        mSlashMarkPrefabs.Add(Resources.Load("Prefabs/Effects/sita_dash_trail_C") as GameObject);
    }

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos)
    {
        // Captured before anything in this attack changes the agent's acceleration.
        mfOrigAcceleration = mNavMeshAgent.acceleration;
        mbAutoFaceTarget = false;

        base.start(enemy, targetPos, bShootAtPos);

        // Must be set before findTargets runs, since each target's sort key is its squared
        // distance from this position.
        mStartPos = mTransform.position;

        // 225, the square of kSearchRadius, compared against squared distances so no square roots
        // are needed.
        float fRangeSqr = 15.0f * 15.0f;          // only hit stuff within 15m of initial target point

        mTargets.Clear();
        mPlayerController.showWeaponRangeCircle(targetPos, kSearchRadius);
        findTargets("Enemy", kNumTargetsAroundInputPos, targetPos, fRangeSqr);      // find enemies first
        // findTargets stops on the total list count, so this pass adds at most ten minus the
        // enemies already found.
        if (mTargets.Count < kNumTargetsAroundInputPos)
        {
            findTargets("SmashableObject", kNumTargetsAroundInputPos, targetPos, fRangeSqr);      // find smashable objects after (consider making this a kind of intangible enemy)
        }

        if (mTargets.Count > 0)
        {
            // Nearest to the attacker's starting position first, via Compare below.
            mTargets.Sort(this);

            int numTargets = mTargets.Count;
            // Worked case with two targets: three clones are added, cycling entries 0, 1, 0, and
            // when the index wraps after the second clone one random position is inserted, giving
            // six entries before the end position.
            if (numTargets < kMinHits)
            {
                int neededExtraTargets = kMinHits - numTargets;
                int extraTargetIx = 0;
                for (int ix = 0; ix < neededExtraTargets; ix++)
                {
                    QuickStrike_Target newTarget = mTargets[extraTargetIx].clone();
                    mTargets.Add(newTarget);
                    extraTargetIx++;
                    if (extraTargetIx >= numTargets)
                    {
                        extraTargetIx = 0;

                        // all the targets are clones, so create a fake one this time
                        Vector3 fakeTargetPos = Utils.randomPointAroundCenterXZ(targetPos, kSearchRadius * 0.5f);
                        QuickStrike_Target fakeTarget = new QuickStrike_Target();
                        fakeTarget.mPos = fakeTargetPos;
                        fakeTarget.mDistanceSqToStartPos = Utils.distanceSquared(mStartPos, fakeTargetPos);
                        fakeTarget.mbJustAPosition = true;
                        mTargets.Add(fakeTarget);
                    }
                }
            }
        }

        // Appended after sorting and padding, so the dash sequence finishes at the originally
        // chosen point.
        QuickStrike_Target lastTargetInAttack = new QuickStrike_Target();
        lastTargetInAttack.mPos = targetPos;
        lastTargetInAttack.mbEndPos = true;
        lastTargetInAttack.mbJustAPosition = true;
        mTargets.Add(lastTargetInAttack);

        mSitaScript.setTrailTime(0.0f);
        mSitaScript.setTrailVisibility(true);
        mNavMeshAgent.updateRotation = false;

        miNumHits = 0;

        miNextTargetIx = 0;
        miDashAnim = 0;

        // Invincibility lasts until stop clears it.
        mPlayerController.getPlayerBase().SetInvincible(true);

        mStateMachine.changeState(kState_Dash_Start);
    }

    void findTargets(string type, int maxTargets, Vector3 targetPos, float rangeSq)
    {
        // Only the first object found within one unit of the chosen point is marked as an end
        // position.
        bool bAddedEndPos = false;

        List<GameObject> targets = QueryManager.findInstanceByTag(type);
        if (targets != null)
        {
            foreach (GameObject obj in targets)
            {
                if (obj != null)
                {
                    Vector3 srcPos = obj.transform.position;
                    float curDistSq = Utils.distanceSquared(targetPos, srcPos);
                    if (curDistSq <= rangeSq)
                    {
                        // store
                        QuickStrike_Target newTarget = new QuickStrike_Target();
                        newTarget.mEnemy = obj.GetComponent<LogicCore>();
                        newTarget.mTransform = obj.transform;
                        newTarget.mPos = srcPos;
                        newTarget.mDistanceSqToStartPos = Utils.distanceSquared(mStartPos, srcPos);
                        newTarget.mbJustAPosition = false;
                        if (curDistSq <= 1.0f && !bAddedEndPos)
                        {
                            newTarget.mbEndPos = true;
                            bAddedEndPos = true;
                        }

                        mTargets.Add(newTarget);
                        // Compares the whole list, so entries from an earlier pass count toward
                        // maxTargets.
                        if (mTargets.Count >= maxTargets)
                        {
                            break;
                        }
                    }
                }
            }
        }
    }

    void stateDashStart(bool bFirstFrame)
    {
        if( bFirstFrame)
        {
        }

        // Waits until the animator reaches the weapon's animation state before the first dash.
        if (inAnimState(mWeapon.miAnimState))
        {
            mSitaScript.setTrailTime(4.0f);

            mStateMachine.changeState(kState_Dash_Loop);
        }
    }

    void stateDashLoop(bool bFirstFrame)
    {
        if( bFirstFrame)
        {
            bool bStartedDash = false;
            bool bHitSomething = false;

            // Entries with a LogicCore count as hittable; fake and end positions are created
            // without one.
            foreach(QuickStrike_Target target in mTargets)
            {
                if (target.mEnemy != null)
                {
                    bHitSomething = true;
                }
            }

            if (!bHitSomething)
            {
                // With nothing hittable, every entry but the last (the end position) is dropped,
                // so the attack dashes straight to the chosen point.
                int entriesToRemove = mTargets.Count - 1;
                if (entriesToRemove > 0)
                {
                    mTargets.RemoveRange(0, entriesToRemove);
                }
            }

            // do
            while (!bStartedDash && mTargets.Count > 0)
            {
                // miNextTargetIx is only set to 0 here, so each pass takes the head entry and
                // removes it whether or not a dash started; invalid or unreachable entries are
                // skipped until one works or the list is empty.
                QuickStrike_Target target = mTargets[miNextTargetIx];
                if (target.isValid())
                {
                    mDashTargetPos = target.getCurrentPos();
                    bStartedDash = beginDashForward(mDashTargetPos);
                    // The dash ghost spawns on every valid attempt, including ones where no path
                    // was found.
                    spawnGhostObject(kGhostPose_Dash);

                    if (bStartedDash)
                    {
                        // Only real objects lead to a strike animation; padded positions and the
                        // end position just pass through.
                        mbStrikeTarget = !target.mbJustAPosition;
                        miNumHits++;
                    }

                    SoundBank.playRandomSound(mTransform.position, 283, 286, 1.0f);
                }

                mTargets.RemoveAt(miNextTargetIx);
            }

            // Reached when the list ran out without any dash starting.
            if (!bStartedDash)
            {
                // we attacked everything, so end immediately
                stop();
                mStateMachine.changeState(kStateWaitForAnimToEnd);
                return;
            }
        }

        // Done once within 5 units of mDashTargetPos; bare positions go straight back to Dash_Loop
        // for the next entry.
        if (dashComplete())
        {
            if (mbStrikeTarget)
            {
                mStateMachine.changeState(kState_Dash_Strike);
            }
            else
            {
                mStateMachine.changeState(kState_Dash_Loop);
            }
        }
    }

    void stateDashStrike(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            // miDashAnim cycles 0, 1, 2 across strikes, so consecutive targets get strike A, B, C,
            // then A again.
            mAnimComponent.SetTrigger(mDashAnimTriggers[miDashAnim]);
            mbInDashStrikeAnim = false;

            Utils.faceTargetPosImmediate(mTransform, mDashTargetPos);
        }

        // Two phases: wait to enter the strike state, then wait to leave it; testing only for
        // leaving would pass at once, before the animator has entered the strike.
        if (!mbInDashStrikeAnim)
        {
            if (inAnimState(mDashAnimStates[miDashAnim]))
            {
                mbInDashStrikeAnim = true;
            }
        }
        else
        {
            if (!inAnimState(mDashAnimStates[miDashAnim]))
            {
                // Ghost and slash mark use the index of the strike that just finished, before it
                // advances.
                spawnGhostObject(mDashGhostPoses[miDashAnim]);
                spawnSlashMark(miDashAnim);
                miDashAnim ++;
                if (miDashAnim >= mDashAnimTriggers.Length)
                {
                    miDashAnim = 0;
                }

                mStateMachine.changeState(kState_Dash_Loop);
            }
        }
    }

    public override void stop()
    {
        base.stop();

        mWeapon.recharge();
        mSitaScript.setTrailVisibility(false);
        mNavMeshAgent.updateRotation = true;
        mNavMeshAgent.acceleration = (mfOrigAcceleration != 0.0f) ? mfOrigAcceleration : mNavMeshAgent.acceleration;

        mPlayerController.hideWeaponRangeCircle();
        mPlayerController.getPlayerBase().SetInvincible(false);
    }

    bool beginDashForward(Vector3 targetPos)
    {
        // distance determines duration
        float distance = Vector3.Distance(mTransform.position, targetPos);
        // Example: a 20-unit dash at a projectile speed of 40 gives 0.5 seconds. Uses
        // straight-line distance, not the nav path.
        mfDashDuration = distance / mWeapon.mAttackInfo.mProjectileSpeed;      // cannot switch to enemies mid dash!
        mDashTargetPos = targetPos;

        Utils.faceTargetPosImmediate(mTransform, mDashTargetPos);
        // Passes bWarp, so with a complete path the agent is placed at the target at once.
        return setNavMeshAgentTarget(true);
    }

    bool setNavMeshAgentTarget(bool bWarp)
    {
        mNavMeshAgent.areaMask = GameSingletons.GetInstance().GetWalkableMask();
        mNavMeshAgent.speed = mWeapon.mAttackInfo.mProjectileSpeed;
        mNavMeshAgent.acceleration = 1000.0f;

        UnityEngine.NavMeshPath path = new UnityEngine.NavMeshPath();
        bool valid = mNavMeshAgent.CalculatePath(mDashTargetPos, path);

        // there always seems to be at least one partial path
        if (path.status == UnityEngine.NavMeshPathStatus.PathPartial)
        {
            // Partial paths are rejected here so the sampling step below tries a nearby walkable
            // point instead.
            valid = false;
        }

        // how close is close enough?
        if (!valid || path.status == UnityEngine.NavMeshPathStatus.PathInvalid)
        {
            UnityEngine.NavMeshHit hit;
            // Looks for the nearest walkable point within kNavDistanceCheck; if found, the dash
            // target moves there and the path is recalculated.
            bool bFoundNavMesh = UnityEngine.NavMesh.SamplePosition(
                mDashTargetPos,
                out hit,
                kNavDistanceCheck,
                mNavMeshAgent.areaMask
            );
            if(bFoundNavMesh)
            {
                mDashTargetPos = hit.position;
                valid = mNavMeshAgent.CalculatePath(mDashTargetPos, path);
            }
        }

        // A path still partial or invalid after resampling fails the dash.
        if( (path.status == UnityEngine.NavMeshPathStatus.PathPartial) ||
            (path.status == UnityEngine.NavMeshPathStatus.PathInvalid))
        {
            valid = false;
        }

        // decided against rotating to always get to the target - good AI shows you are trying to get exactly there, 
        // and if you trick the player, they learn to deal with it in the future
        if (path.status == UnityEngine.NavMeshPathStatus.PathComplete)
        {
            // A complete path returns true; without bWarp the agent follows the path and
            // mDashTargetPos takes the agent's destination.
            if (bWarp)
            {
                mNavMeshAgent.ResetPath();
                mNavMeshAgent.Warp(mDashTargetPos);
            }
            else
            {
                mNavMeshAgent.ResetPath();
                mNavMeshAgent.SetPath(path);
                mNavMeshAgent.Resume();             // have to do this

                mDashTargetPos = mNavMeshAgent.destination;         // recalc
            }

            valid = true;
        }

        return valid;
    }

    /// <summary>
    /// Moves straight toward the target on the horizontal plane by speed times frame time, ignoring
    /// the nav path, and reports completion within 5 units.
    /// </summary>
    bool dashAttackMove()
    {
        bool bComplete = false;
        Vector3 curPos = mTransform.position;
        Vector3 targetPos = mDashTargetPos;
        targetPos.y = curPos.y;                 // don't care about height adjustments
        Vector3 outDir = Utils.direction(curPos, targetPos);

        // forward movement based on projectile's speed
        outDir = outDir * mWeapon.mAttackInfo.mProjectileSpeed * Time.deltaTime;
        mNavMeshAgent.Move(outDir);

        curPos = mTransform.position;
        // Counts down the duration estimated in beginDashForward; it does not affect bComplete.
        mfDashDuration -= Time.deltaTime;

        // time to be considered complete (to avoid the crazy circle spin at the end)
        float curDist = Vector3.Distance(curPos, targetPos);
        if (curDist < 5.0f)
        {
            bComplete = true;
        }

        return bComplete;
    }

    bool dashComplete()
    {
        // determine when to evaluate
        float curDist = Vector3.Distance(mTransform.position, mDashTargetPos);
        // Unlike dashAttackMove, this uses full 3D distance including height.
        if (curDist < 5.0f)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Ascending by squared distance from mStartPos; List.Sort is unstable, so equal distances keep
    /// no defined order.
    /// </summary>
    public int Compare(QuickStrike_Target p1, QuickStrike_Target p2)
    {
        float distance1 = p1.mDistanceSqToStartPos;
        float distance2 = p2.mDistanceSqToStartPos;

        if (distance1 < distance2)
        {
            return -1;        // p1 < p2
        }
        else if (distance1 > distance2)
        {
            return 1;         // p2 < p1
        }
        else
        {
            // equal
            return 0;
        }
    }

    void spawnSlashMark(int index)
    {
        // Indices past the three loaded prefabs, or a prefab that failed to load, spawn nothing.
        if (index < mSlashMarkPrefabs.Count)
        {
            GameObject prefab = mSlashMarkPrefabs[index];
            if(prefab != null)
            {
                GameObject mark = Utils.spawnOneShotPrefab(prefab, Vector3.zero, 3.0f);
                if (mark != null)
                {
                    // Moved to the attacker's position and facing after spawning at the origin.
                    mark.transform.localPosition = mTransform.position;
                    mark.transform.localRotation = mTransform.rotation;
                }
            }
        }
    }

    /// <summary>
    /// Spawns a motion-blur copy at the attacker's current pose and starts its GhostEffect with the
    /// given pose number (1 to 3 for strikes, 4 for the dash).
    /// </summary>
    void spawnGhostObject(int pose)
    {
        if (mGhostObjectPrefab != null)
        {
            Vector3 curPos = mTransform.position;
            Quaternion curRot = mTransform.rotation;

            GameObject ghostObj = Utils.spawnOneShotPrefab(mGhostObjectPrefab, Vector3.zero, 3.0f);
            if (ghostObj != null)
            {
                ghostObj.transform.position = curPos;
                ghostObj.transform.rotation = curRot;

                // start
                GhostEffect ghostEffect = ghostObj.GetComponent<GhostEffect>();
                if (ghostEffect != null)
                {
                    ghostEffect.startEffect(pose);
                }
            }
        }
    }
};
