/*
 * Runs a special attack with the state machine off while the base update drives it. start attaches
 * a charge effect to the "rightWeapon" bone that lasts 3 seconds and fades out if it has a
 * FadeObject, then plays a random sound from a range. update fires the weapon once normalized time
 * reaches the fire time. It then stops and switches the state machine on in kStateWaitForAnimToEnd
 * to finish the animation.
 */
using UnityEngine;

public class Mahiravana_SpecialAttack1 : AttackScript
{
	public override void initialize(Weapon weapon, Transform transform, Animator animComp, NavMeshAgent navAgent, GameObject weaponJoint)
	{
		base.initialize(weapon, transform, animComp, navAgent, weaponJoint);

        mbRunStateMachine = false;
    }

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos)
    {
        base.start(enemy, targetPos, bShootAtPos);

        // base.start may change this flag, so it is forced off again for the firing phase.
        mbRunStateMachine = false;
		
		// The bone is searched for recursively; if it is missing, no charge effect spawns.
		Transform weaponBone = Utils.findChildRecurse(mTransform, "rightWeapon");
		
		if (weaponBone != null)
		{
			GameObject go = Utils.spawnOneShotPrefabWithParent(EffectManager.getEffectPrefab("mahiravana_charge_spirits")
																, weaponBone
                                                    			, Vector3.zero
                                                    			, new Vector3(-7.0f, -11.0f, 33.0f)
                                                    			, 3.0f);
			
			FadeObject fadeObj = go.GetComponent<FadeObject>();
			
			if (fadeObj != null)
			{
				fadeObj.fadeOut();
			}
        }
		
		SoundBank.playRandomSound2d(mTransform.position, 172, 174, 1.0f, false);
    }
	
    public override int update()
    {
        int updateFnReturn = base.update();

        if (updateFnReturn == kUpdateReturn_Continue)
        {
            if (inAnimState(mWeapon.miAnimState))
            {
                float normTime = normalizedTime();

                // For example, a fire time of 0.6 fires on the first frame at or past 60% of the
                // clip.
                if (mbShootProjectile && normTime >= mWeapon.mAttackInfo.mProjectileFireTime)
                {
                    fireWeapon(Vector3.zero, true);
                    stop();

                    // Switched back on so kStateWaitForAnimToEnd runs on later frames.
                    mbRunStateMachine = true;
                    mStateMachine.changeState(kStateWaitForAnimToEnd);
                }
            }
        }

        return updateFnReturn;
    }
}
