/*
 * Drives the basic bow attack without its own states: an animation event named for this object
 * fires the arrow, and update ends the attack when the enemy dies or can no longer be attacked
 * while the attack animation plays.
 */
using UnityEngine;

public class Rama_BasicAttack : AttackScript
{
    const string kShootEventName = "rama_arrow_shoot";

    public override void initialize(Weapon weapon, Transform transform, Animator animComp, UnityEngine.NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);
        mbRunStateMachine = false;

        EventManager.GetInstance().AddListener(Utils.ConvertEventNameToLocalEventName(kShootEventName, mTransform.gameObject), ramaFireProjectile);
    }

    public override void destroy()
    {
        // Removal must rebuild the same local event name and pass the same delegate as initialize,
        // or the listener stays registered.
        EventManager.GetInstance().RemoveListener(Utils.ConvertEventNameToLocalEventName(kShootEventName, mTransform.gameObject), ramaFireProjectile);
        EventManager.GetInstance().FlushRemovedListeners();
        base.destroy();
    }

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos)
    {
        base.start(enemy, targetPos, bShootAtPos);
    }

    void ramaFireProjectile(string eventString, string userData)
    {
        if (mbShootProjectile)
        {
            fireWeapon(Vector3.zero, true);
            mbShootProjectile = true;
        }
    }

    public override int update()
    {
        int iResult = base.update();
        if (iResult == kStateShootProjectile)
        {
            if (inAnimState(mWeapon.miAnimState))
            {
                if (enemyDead())
                {
                    stop();
                    // A dead enemy ends the attack with 0, while a failed canAttack check below
                    // returns kStateWaitForAttack instead.
                    return 0;
                }

                if (canAttack(1f) == false)
                {
                    stop();
                    return kStateWaitForAttack;
                }
            }
        }
        return iResult;
    }
}
