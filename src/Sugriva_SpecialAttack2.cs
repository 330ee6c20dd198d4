/*
 * Like the summon attacks, it aims at a point along the direction to the target, at the weapon's
 * full range, and plays one of two random sounds at start. When the animator enters the weapon's
 * state it faces the target once. At the fire time it fires a projectile 4 units up, calls stop,
 * and lets the state machine wait for the animation to end.
 */
using UnityEngine;

public class Sugriva_SpecialAttack2 : AttackScript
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
        // Only the direction to the requested target is kept; its length is replaced by mRange.
        targetPos = startPos + (Utils.direction(mTransform.position, targetPos) * range);
        
        base.start( enemy, targetPos, bShootAtPos );
		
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
			// This latches, so the animator is polled only until the state is first seen.
			if (! mbInAnimState)
			{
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
					// Unlike the summon versions, stop is called right after firing, before the
					// state machine takes over.
					stop();
					mbRunStateMachine = true;
					mStateMachine.changeState( kStateWaitForAnimToEnd );
				}
            }
        }

        return status;
	}

}
