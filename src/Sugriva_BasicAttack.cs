/*
 * A basic attack that runs without the state machine while its target lives. After each continuing
 * base update, it stops and reports status 1 if the enemy is alive but out of reach. If the enemy
 * has died, it turns the state machine on to wait for the animation to finish.
 */
using UnityEngine;

public class Sugriva_BasicAttack : AttackScript
{
	private bool mbEnemyIsDead;

	public override void initialize(Weapon weapon, Transform transform, Animator animComp, UnityEngine.NavMeshAgent navAgent, GameObject weaponJoint)
    {
		base.initialize( weapon, transform, animComp, navAgent, weaponJoint );
		mbRunStateMachine = false;
	}

	public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos)
    {
        base.start(enemy, targetPos, bShootAtPos);

		mbEnemyIsDead = false;
		mbAbortIfEnemyIsDead = false;
		mbRunStateMachine = false;

		// Clears any Interrupt trigger still pending from earlier, so it can't cut this attack
		// short.
		mAnimComponent.ResetTrigger("Interrupt");
	}

	public override int update()
	{
		int status = base.update();
		if (status == UpdateStatus.kStatus_Continue &&
			(! mbEnemyIsDead))
		{
			if(! enemyDead())
			{
				if(! canAttack())
				{
					stop();
					status = 1;
				}
			}
			else
			{
				mbRunStateMachine = true;
				mStateMachine.changeState( kStateWaitForAnimToEnd );
			}
		}

		return status;
	}
}
