/*
 * Drives a laser-style turret attack. start() gets the idle weapon and sets the firing time to
 * mfTimeOut scaled by the current difficulty modifier. The start state plays a random animation,
 * spawns a hit effect with its particles stopped, and aims near the target until the clip is 90%
 * played. The loop state spawns one projectile per prefab on the weapon. Each frame it slides the
 * hit point toward the target, rotates and stretches every projectile to reach it, and moves the
 * hit effect there. When the firing time runs out, the end state returns the animator to its
 * default state and stops, which destroys the projectiles, recharges the weapon and fades the
 * effect.
 */
using UnityEngine;
namespace LogicSystem
{
    public class Task_Turret : Task_LogicSystem
    {
        private const int kState_StartTurret = 1;
        private const int kState_TurretLoop = 2;
        private const int kState_TurretEnd = 3;
        private const int kState_Done = 6;
        /// <summary>
        /// Projectiles spawned in the loop state; stop destroys them and clears the list.
        /// </summary>
        private System.Collections.Generic.List<GameObject> mTurretBullets = new System.Collections.Generic.List<GameObject>();
        private Vector3 mStartPosition;
        /// <summary>
        /// Local scale of the first projectile, the base that the z stretch is multiplied from.
        /// </summary>
        private Vector3 mStartScale;
        /// <summary>
        /// Where the beam meets the ground. The start state seeds it near the target, and
        /// updateHitPosition then moves it.
        /// </summary>
        private Vector3 mLaserHitPosition;
        private Weapon mCurWeapon;
        private GameObject mCollisionFx = null;

        private float mfTimeToFire;
        private float mfInterpTime;
        /// <summary>
        /// Z size of the first projectile's BoxCollider, taken as the beam length at the
        /// unstretched scale.
        /// </summary>
        private float mDefaultShotLength = 0.0f;

        public Task_Turret()
        {
        }

        public override void initialize(Transform transform, Animator anim, NavMeshAgent navAgent, LogicCore logicCore, int id)
        {
            base.initialize(transform,anim,navAgent,logicCore,id);

            registerStateHandler(kState_StartTurret, stateStartTurret);
            registerStateHandler(kState_TurretLoop, stateTurretLoop);
            registerStateHandler(kState_TurretEnd, stateTurretEnd);
            registerStateHandler(kState_Done, stateDone);
        }

        public override void start()
        {
            base.start();

            mCurWeapon = mLogicCore.getIdleWeapon(miCurIdleStateIx);

            // The countdown runs only in the loop state. For example, mfTimeOut 4 with a modifier
            // of 1.5 gives 6 seconds of firing.
            mfTimeToFire = mCurIdleStateInfo.mfTimeOut * mCurIdleStateInfo.getGameDifficultyModifier(PlayerEntitlement.GetPlayerEntitlement().GetCurrentDifficulty());

            if (checkIfTaskCancelledByPreviousState(ref mLogicCore, mCurIdleStateInfo.mGetParamMessage))
            {
                stop(EnemyLogicTypes.MessageConditionals.OnCancel);
            }
            else
            {
                changeState(kState_StartTurret);
            }
        }

        public override void abort()
        {
            mbWasAborted = true;
            stop(EnemyLogicTypes.MessageConditionals.Aborted);
        }

        private void stateStartTurret(bool bFirstFrame)
        {
            if (bFirstFrame)
            {
                mStartPosition = mLogicCore.transform.position;
                int animationState = EnemyLogicTypes.getRandomAnimationState(mCurIdleStateInfo.miAnimationStates);
                mAnimComponent.SetInteger(AnimationStates.sAnimationState, animationState);
                miCurAnimStateNameHash = mLogicInfo.mAnimationStatesReverseMap[animationState];

                // Spawned early with a 20 second lifetime, but its particles stay stopped until
                // the loop state plays them.
                mCollisionFx = Utils.spawnOneShotPrefab(mLogicCore.mHitFx, mLaserHitPosition, 20.0f);
                var ps = mCollisionFx.GetComponent<ParticleSystem>();
                if (ps != null)
                {
                    ps.Stop();
                }
            }

            // The loop state is requested at 90% of the clip, but the rest of this handler still
            // runs this frame and sets the hit point.
            if (inAnimStateAndTimeElapsed(miCurAnimStateNameHash, 0.9f))
            {
                changeState(kState_TurretLoop);
            }

            updateTargetPositionToTrack();
            mLaserHitPosition = mTargetPosition;

            // The hit point starts 10 units ahead of or behind the target on z, chosen at random,
            // so the beam sweeps in from one side.
            var pointLaserAtGround = Random.value > .5f ? 10.0f : -10.0f;
            mLaserHitPosition.z  += pointLaserAtGround;

            // The aim point moves 5 units along -x and up by mfTargetLeadDistance; this affects
            // only body facing and head look-at during wind-up.
            mTargetPosition.x -= 5.0f;
            mTargetPosition.y += mCurIdleStateInfo.mfTargetLeadDistance;
            if(mbTrackTarget)
            {
                if(mCurIdleStateInfo.mfTrackTargetSpeed > 0.0f)
                {
                    Utils.faceTargetPos(mLogicCore.transform, mTargetPosition, mCurIdleStateInfo.mfTrackTargetSpeed);
                }
                mLogicCore.updateTargetHeadLookAt(mTargetPosition);
            }
        }
        /// <summary>
        /// Clears mbTrackTarget, and while the current state's time is within mfTrackTargetTime,
        /// moves the hit point toward the target and then snaps it to the ground. Dividing speed by
        /// the distance makes the step a fixed world distance: at speed 10 and 20 units apart, the
        /// lerp factor is 0.5·deltaTime, which moves about 10 units per second.
        /// </summary>
        public void updateHitPosition(float speed)
        {
            mbTrackTarget = false;
            if (mCurIdleStateInfo.mfTrackTargetTime > 0.0f && currentStateTime() <= mCurIdleStateInfo.mfTrackTargetTime)
            {
                Transform t = GetTargetTransform();
                if (t != null)
                {
                    float distBetween = (mLaserHitPosition - mTargetPosition).magnitude;
                    speed = speed * (1f / distBetween) * Time.deltaTime;
                    mLaserHitPosition = Vector3.Lerp(mLaserHitPosition, mTargetPosition, speed);
                    mLaserHitPosition = GameManager.GetInstance().GetGroundPosAt(mLaserHitPosition);
                }
            }
        }
        private void stateTurretLoop(bool bFirstFrame)
        {
            if (bFirstFrame)
            {
                mLogicCore.copyWeaponData(mCurWeapon);

                // Prefabs load from Resources under Prefabs/Items. With no joints listed, every
                // projectile attaches to the weapon joint; otherwise joint i is found by name
                // among the children.
                for (int i = 0; i < mCurWeapon.mAttackInfo.mProjectilePrefabs.Count; i++)
                {
                    GameObject prefabBullet = (GameObject)Resources.Load("Prefabs/Items/" + mCurWeapon.mAttackInfo.mProjectilePrefabs[i]);
                    Transform projectileAttachJoint = mCurWeapon.mAttackInfo.mProjectileJoints.Count == 0 ? mLogicCore.mWeaponJoint.transform : Utils.findChildRecurse(mLogicCore.gameObject, mCurWeapon.mAttackInfo.mProjectileJoints[i]).transform;
                    GameObject projectile = Utils.spawnOneShotPrefabWithParent(prefabBullet, projectileAttachJoint, Vector3.zero, Vector3.zero, 0.0f);
                    mTurretBullets.Add(projectile);

                    // Each projectile is owned by this enemy, set for repeat damage, and given the
                    // weapon's attack id.
                    EnemyProjectile enemyProjectile = projectile.GetComponent<EnemyProjectile>();
                    enemyProjectile.setDuration(0.0f);
                    enemyProjectile.setOwner(mLogicCore.transform);
                    enemyProjectile.SetCausesRepeatDamage();
                    enemyProjectile.CopyWeaponData(mCurWeapon.mAttackInfo.mID, null);

                    // Scale and length always come from the first projectile, so every beam is
                    // stretched by the same ratio.
                    mStartScale = mTurretBullets[0].transform.localScale;
                    mDefaultShotLength = mTurretBullets[0].GetComponent<BoxCollider>().size.z;
                    mCollisionFx.transform.position = mLaserHitPosition;

                    var ps = mCollisionFx.GetComponent<ParticleSystem>();
                    if(ps != null)
                    {
                        ps.Play();
                    }
                }
            }

            updateTargetPositionToTrack();

            updateHitPosition(10f);

            Utils.faceTargetPos(mLogicCore.transform, mLaserHitPosition, 20.0f);
            mLogicCore.updateTargetHeadLookAt(mLaserHitPosition);

            for (int i = 0; i < mTurretBullets.Count; i++)
            {
                Utils.faceTargetPos3d(mTurretBullets[i].transform, mLaserHitPosition, 100.0f);

                // Stretch ratio is the distance from the weapon joint to the hit point over the
                // default length. For example, 30 units with a 10 unit collider gives three times
                // the start z scale.
                float laserDistanceToHit = (mLaserHitPosition - mLogicCore.mWeaponJoint.transform.position).magnitude;
                Vector3 currScale = mStartScale;
                currScale.z = mStartScale.z * (laserDistanceToHit / mDefaultShotLength);
                mTurretBullets[i].transform.localScale = currScale;
                mCollisionFx.transform.position = mLaserHitPosition;
            }

            mfTimeToFire -= Time.deltaTime;
            if (mfTimeToFire <= 0.0f)
            {
                changeState(kState_TurretEnd);
            }
        }

        private void stateTurretEnd(bool bFirstFrame)
        {
            if (bFirstFrame)
            {
                mAnimComponent.SetInteger(AnimationStates.sAnimationState, 0);
            }

            // The task ends only once the animator is moving to its default state, so the turret
            // finishes returning before the next task.
            if (mAnimComponent.IsInTransition(0))
            {
                if (mAnimComponent.GetNextAnimatorStateInfo(0).fullPathHash == mLogicCore.animatorDefaultStateNameHash())
                {
                    stop(EnemyLogicTypes.MessageConditionals.OnExit);
                }
            }
        }

        private void stateDone(bool bFirstFrame)
        {
            mbDone = true;
        }

        /// <summary>
        /// Shared by every exit. It destroys the beams, recharges the weapon, resets the animation,
        /// fades the hit effect over 5 seconds, and enters the done state that sets mbDone.
        /// </summary>
        public override void stop(EnemyLogicTypes.MessageConditionals message)
        {
            foreach (GameObject go in mTurretBullets)
            {
                Object.Destroy(go);
            }
            mTurretBullets.Clear();

            mCurWeapon.recharge();

            mAnimComponent.SetInteger(AnimationStates.sAnimationState, 0);

            if (mCollisionFx != null)
            {
                Utils.softKillFx(mCollisionFx, 5.0f);
            }

            changeState(kState_Done);
        }
    }
}
