/*
 * Runs the basic attack without states while the enemy lives, stopping early when canAttack fails,
 * and switches the state machine on to wait for the animation end once the enemy is dead.
 */
using UnityEngine;

public class Sita_BasicAttack : AttackScript
{
    private bool mbEnemyIsDead;

    public override void initialize(Weapon weapon, Transform transform, Animator animComp, UnityEngine.NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);
        mbRunStateMachine = false;
    }

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos)
    {
        base.start(enemy, targetPos, bShootAtPos);
        mbEnemyIsDead = false;
        mbAbortIfEnemyIsDead = false;
        mbRunStateMachine = false;
        // Clears a pending Interrupt trigger so one set before this attack is not still waiting
        // when it starts.
        mAnimComponent.ResetTrigger("Interrupt");
    }

    public override int update()
    {
        int val = base.update();
        if (val == kStateShootProjectile)
        {
            if (mbEnemyIsDead == false)
            {
                if (!enemyDead())
                {
                    if (!canAttack(1f))
                    {
                        stop();
                        val = kStateWaitForAttack;
                    }
                }
                else
                {
                    // The dead-enemy case is handled here, since start turns off
                    // mbAbortIfEnemyIsDead.
                    mbRunStateMachine = true;
                    mStateMachine.changeState(kStateWaitForAnimToEnd);
                }
            }
        }
        return val;
    }
}
