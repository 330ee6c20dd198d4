/*
 * A summon attack aimed at a point pushed out along the direction to the target by the weapon's
 * range. It plays one of two random sounds at start. Update waits for the animator to enter the
 * weapon's state, faces the target once, and fires a projectile 4 units up once normalized time
 * passes the fire time. It then runs the state machine until the animation ends.
 */
using UnityEngine;

public class Sugriva_EarthSummonAttack : AttackScript
{
	private bool mbInAnimState;
	private bool mbFaceTarget;
	
	public override void initialize(Weapon weapon, Transform transform, Animator animComp, UnityEngine.NavMeshAgent navAgent, GameObject weaponJoint)
    {
		base.initialize( weapon, transform, animComp, navAgent, weaponJoint );
		mbRunStateMachine = false;
	}
	
	public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos)
    {
        float range = mWeapon.mAttackInfo.mRange;
        Vector3 startPos = mTransform.position;
        // The requested target sets only the direction. The distance comes from mRange.
        targetPos = startPos + (Utils.direction(mTransform.position, targetPos) * range);
		base.start(enemy, targetPos, bShootAtPos);
		
		mbRunStateMachine = false;
		mbInAnimState = false;
		mbFaceTarget = true;
		mbAbortIfEnemyIsDead = false;

		SoundBank.playRandomSound2d(mTransform.position, 276, 277, UnityEngine.Random.Range(0.75f, 1f), false);
	}
	
	public override int update()
	{
		int status = base.update();
		if(status == UpdateStatus.kStatus_Continue) 
		{
			if (! mbInAnimState)
			{
				// The flag latches, so later frames skip the animator check even after the state
				// changes.
				if(inAnimState(mWeapon.miAnimState))
				{
					mbInAnimState = true;
				}
			}

			if (mbInAnimState && mbFaceTarget)
			{
				mbFaceTarget = false;
				Utils.faceTargetPos( mTransform, mAttackTargetPos, 100f );
			}

			if (mbInAnimState)
			{
				float fNormalizedTime = normalizedTime();
				if (mbShootProjectile && (fNormalizedTime >= mWeapon.mAttackInfo.mProjectileFireTime))
				{
                    fireWeapon(new Vector3(0, 4, 0), true);
					mbRunStateMachine = true;
					mStateMachine.changeState( kStateWaitForAnimToEnd );
				}
            }
        }

        return status;
	}

}
