/*
 * Basic attack where the base class drives the action, and this class checks each in-action frame
 * whether the attack can go on. While the enemy lives, losing the ability to attack ends the
 * attack early. Once the enemy is dead, the state machine is switched on to wait for the animation
 * to finish.
 */
using UnityEngine;

public class Jatayu_BasicAttack : AttackScript
{
    private bool mbEnemyIsDead;

    public override void initialize(Weapon weapon, UnityEngine.Transform transform, Animator animComp, NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);
        // The state machine stays off so base update drives the attack until this class turns it
        // on.
        mbRunStateMachine = false;
    }

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos)
    {
        base.start(enemy, targetPos, bShootAtPos);
        mbEnemyIsDead = false;
        mbAbortIfEnemyIsDead = false;
        mbRunStateMachine = false;

        // Clears any pending Interrupt trigger so it cannot cut this new attack short.
        mAnimComponent.ResetTrigger("Interrupt");
    }

    public override int update()
    {
        int retVal = base.update();
        if (retVal == kUFRV_InAction)
        {
            if (!mbEnemyIsDead)
            {
                if (!enemyDead())
                {
                    // If the attacker can no longer attack, the attack stops and update returns 1
                    // instead of the in-action value.
                    if (!canAttack(1.0f))
                    {
                        stop();
                        retVal = 1;
                    }
                }
                else
                {
                    mbRunStateMachine = true;
                    mStateMachine.changeState(kStateWaitForAnimToEnd);
                }
            }
        }
        return retVal;
    }

   
}
