/*
 * Fires a basic ranged attack when the owner's local "mahiravana_staff_shoot_fx_on" event arrives,
 * not on a timer. The listener is added in initialize and removed in destroy under the same
 * converted name. update runs the base update first. While the weapon's animation plays, it stops
 * and returns 0 if the enemy is dead, or returns 1 if canAttack(1.0f) fails.
 */
using UnityEngine;

public class Mahiravana_BasicAttack : AttackScript
{
    private const string kShootEventName	= "mahiravana_staff_shoot_fx_on";
	
    public override void initialize(Weapon weapon, Transform transform, Animator animComp, NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);

        mbRunStateMachine = false;

		// The converted name must match the one used in destroy, or the listener stays registered.
		EventManager.GetInstance().AddListener(Utils.ConvertEventNameToLocalEventName(kShootEventName, mTransform.gameObject), mahiravanaFireProjectile);
    }
	
	public override void destroy()
	{
		EventManager.GetInstance().RemoveListener(Utils.ConvertEventNameToLocalEventName(kShootEventName, mTransform.gameObject), mahiravanaFireProjectile);
		
		// Flushes the removal before base.destroy runs, so no call reaches this object after
		// destruction.
		EventManager.GetInstance().FlushRemovedListeners();
		
		base.destroy();
	}

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos)
    {
        base.start(enemy, targetPos, bShootAtPos);
    }
	
	private void mahiravanaFireProjectile(string eventString, string userData)
	{
		// Events that arrive while mbShootProjectile is false are ignored.
		if ( mbShootProjectile )
		{
			fireWeapon(Vector3.zero, true);
        
	        mbShootProjectile = true;
		}
	}

    public override int update()
    {
        int updateFnReturn = base.update();

        if (updateFnReturn == kUpdateReturn_Continue)
        {
            if (inAnimState(mWeapon.miAnimState))
            {
                // The extra checks run only while the base still reports Continue and the weapon's
                // animation is playing.
                if (enemyDead())
                {
                    stop();
                    return 0;
                }
                else
                {
                    if(!canAttack(1.0f))
                    {
                      stop();
                      return 1;
                    }
                }
            }
        }

        return updateFnReturn;
    }
}
