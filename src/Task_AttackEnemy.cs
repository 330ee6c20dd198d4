/*
 * Runs one character's attack on a target GameObject or a fixed ground position as a state machine
 * built on Task's registered state handlers. start records the weapon and target, resets the
 * animator's attack parameters, and then either attacks at once or walks into range through a
 * nested Task_GotoLocation. In the kAttack state, the weapon type picks a routine (charge,
 * looping, one-shot, staff shot or dash). Each routine reads the Animator's layer-0 state and
 * fires through Weapon.fire at a timed point, then waits for the animation to reach idle or
 * hit-react. Weapons that carry an AttackScript hand the whole attack to it. stop tears down
 * movement, effects, the cursor and hit-box events, and ends in kDone, which raises done().
 */
using UnityEngine;

public class Task_AttackEnemy : Task
{
	public Task_AttackEnemy()
	{
		
	}

	/// <summary>
	/// Must run before start or update, which use the goto task and hit-box controller stored here.
	/// The nested goto task shares this character's transform, animator and nav agent, and gets
	/// null as its third argument. Each eState value is mapped to its handler method by its int
	/// value.
	/// </summary>
	public void	initialize( Transform transform, Animator anim, HitBoxController eventCtrl, UnityEngine.NavMeshAgent navAgent, GameObject handJoint, bool applyGravity, float speed )
	{
		mAnimComponent = anim;
		mHitBoxController = eventCtrl;
		mTransform = transform;

		mWeaponJoint = handJoint;
		mbApplyGravity = applyGravity;
		mfMovementSpeed = speed;
		mNavMeshAgent = navAgent;

		// May be absent; stop checks it for null before resetting its events.
		mVisibilityController = transform.gameObject.GetComponent<VisibilityController>();

		mGotoLocationTask = new Task_GotoLocation();
		mGotoLocationTask.initialize( mTransform, anim, null, navAgent, applyGravity );

		registerStateHandler( (int)eState.kMoveTowardsEnemy,			new stateHandler( this.stateMoveTowardsEnemy ) );
		registerStateHandler( (int)eState.kAttack,						new stateHandler( this.stateAttack ) );
		registerStateHandler( (int)eState.kWaitForAttackAnimEnd,		new stateHandler( this.stateWaitForAttackAnimEnd ) );
		registerStateHandler( (int)eState.kAttackScript,				new stateHandler( this.stateAttackScript ) );
		registerStateHandler( (int)eState.kDone,						new stateHandler( this.stateDone ) );


	}

	/// <summary>
	/// A null cursor makes every cursor step below do nothing.
	/// </summary>
	public void	setSelectionCursor( GameObject obj )
	{
		mSelectionCursor = obj;
	}

	public void	autoFindNewEnemies( bool bEnable)
	{
		mbFindNewEnemies = bEnable;
	}

	/// <summary>
	/// With bSwitchTarget, a full stop first tears down the previous attack's script, effects and
	/// cursor. A null enemy returns after only resetting animator parameters and aborting movement,
	/// so the current state is left as it was.
	/// </summary>
	public void start( GameObject enemy, Weapon w, StatAttribute.AggregateData aggregateStatsData, float moveSpeed, bool bSwitchTarget)
	{
		if (bSwitchTarget)
		{
			stop();
		}
		resetAttackAnimationParams();
		mGotoLocationTask.abort();

		if (enemy == null)
		{
			return;
		}
		mCurEnemy = enemy;
		// Called after mCurEnemy is set because the cursor scale and the enemy's pling are looked
		// up from the target.
		initSelectionCursor(mSelectionCursorColor, mCurEnemy);

		//this is cheap, but will suffice
		mfEnemyRadius = 1.5f;
		Collider enemyCollider = mCurEnemy.GetComponent<Collider>();
		if (enemyCollider != null)
		{
			// Takes the smaller horizontal half-extent, e.g. bounds extents x 2 and z 3 give a
			// radius of 2; with no collider the 1.5 default stays.
			mfEnemyRadius = Mathf.Min(enemyCollider.bounds.extents.x, enemyCollider.bounds.extents.z);
		}

		mbAbortIfInterruptable = false;

		mAttackTargetPos = mCurEnemy.transform.position;
		// The attack routines compare this against the nameHash of the animator's current layer-0
		// state to know the attack animation is playing.
		miAttackState = w.miAnimState;
		mbShootProjectile = false;
		mbDone = false;
		mWeapon = w;
		mfCharge = 0.0f;
		mbSpawnChargeFx = true;
		mbShootAtPos = false;
		mbSpecialAttackInProgress = false;
		mCurEnemyTag = enemy.tag;
		mfMovementSpeed = moveSpeed;

		//see if we need to switch to using an attack script
		mCurAttackScript = mWeapon.mAttackScript;
		
		//set the hitbox control
		mHitBoxController.CopyWeaponData(mWeapon, aggregateStatsData);

		// Uses 90% of the weapon range to begin attacking, the same factor the move state uses,
		// while a running loop rechecks at the full range.
		if (canAttack(0.9f))
		{
			switchToAttackState();
		}
		else
		{
			changeState((int)eState.kMoveTowardsEnemy);
		}
	}

	/// <summary>
	/// Needs no enemy: with mbShootAtPos set, enemyDead returns false and canAttack returns true,
	/// so this always goes straight to an attack state without moving or showing a cursor.
	/// </summary>
	public void start( Vector3 targetPos, Weapon w, StatAttribute.AggregateData aggregateStatsData, float moveSpeed )
	{
		resetAttackAnimationParams();
		mGotoLocationTask.abort();

		mCurEnemy = null;
		mfEnemyRadius = 0.0f;
		mCurEnemyTag = string.Empty;
		mbAbortIfInterruptable = false;

		mAttackTargetPos = targetPos;
		mbShootAtPos = true;
		miAttackState = w.miAnimState;
		mbShootProjectile = false;
		mbDone = false;
		mWeapon = w;
		mfCharge = 0.0f;
		mbSpawnChargeFx = true;
		mbSpecialAttackInProgress = false;
		mfMovementSpeed = moveSpeed;

		//set the hitbox control
		mHitBoxController.CopyWeaponData(mWeapon,aggregateStatsData);

		//see if we need to switch to using an attack script
		mCurAttackScript = mWeapon.mAttackScript;

		switchToAttackState();
	}


	public GameObject	getEnemy()
	{
		return mCurEnemy;
	}

	/// <summary>
	/// An attack script's own answer takes precedence over the flag that setSpecialAttackInProgress
	/// sets.
	/// </summary>
	public bool	isSpecialAttackInProgress()
	{
		if (mCurAttackScript != null)
		{
			return mCurAttackScript.specialAttackInProgress();
		}

		return mbSpecialAttackInProgress;
	}

	public void enableQuickAbort()
	{
		mbQuickAbort = true;
	}

	/// <summary>
	/// The presence of an attack script decides between the scripted state and the built-in
	/// weapon-type routines.
	/// </summary>
	void switchToAttackState()
	{
		int state = (int)eState.kAttack;

		if (mCurAttackScript != null)
		{
			state = (int)eState.kAttackScript;
		}

		changeState(state);
	}
	/// <summary>
	/// beginAttack and resetAttackAnimationParams reset this trigger, so it only affects the attack
	/// currently running.
	/// </summary>
	void abortLoop()
	{
		if (mAnimComponent != null)
		{
			mAnimComponent.SetTrigger("Interrupt");
		}
	}

	/// <summary>
	/// The deferred-abort check runs first, so a stop takes effect before any state handler this
	/// frame. The goto task is ticked before runStates, so the move state sees its latest done or
	/// aborted result.
	/// </summary>
	public override void	update()
	{
		if (mbAbortIfInterruptable)
		{
			// Stops once the hit-box controller allows an interruption, or at once while merely
			// walking toward the enemy.
			if (mHitBoxController.canInterrupt() || currentState() == (int)eState.kMoveTowardsEnemy)
			{
				abortLoop();
				stop();
				mbAbortIfInterruptable = false;
			}
		}

		mGotoLocationTask.update();

		runStates();

		updateSelectionCursor(mCurEnemy);
	}

	/// <summary>
	/// Stops now regardless of the hit-box controller, then also clears the attack booleans,
	/// Interrupt trigger and Speed on the animator.
	/// </summary>
	public override void	abortImmediate()
	{
		stop();
		resetAttackAnimationParams();
	}

	/// <summary>
	/// Normally deferred: the flag makes update stop at the next interruptible moment. With quick
	/// abort enabled, interruptible weapons and the listed looping or arrow types stop at once
	/// instead.
	/// </summary>
	public override void	abort()
	{
		mbAbortIfInterruptable = true;

		if (mbQuickAbort)
		{
			if (mWeapon.mbCanBeInterrupted ||
				(mWeapon.meType == Weapon.eType.kArrow) ||
				(mWeapon.meType == Weapon.eType.kLoopingMelee) ||
				(mWeapon.meType == Weapon.eType.kMahiravana_DefaultAttack) ||
				(mWeapon.meType == Weapon.eType.kSugriva_Melee))
			{
				stop();
			}
		}
	}

	public override bool	done()
	{
		return mbDone;
	}

	/// <summary>
	/// Position attacks never count as dead, and a missing or destroyed enemy always does. The
	/// targetable interface is looked for on the object and then on its parent, and untargetable
	/// counts as dead. Objects without the interface are treated as alive.
	/// </summary>
	bool enemyDead()
	{
		if (mbShootAtPos)
		{
			return false;
		}

		if (mCurEnemy == null)
		{
			return true;
		}
		
		//see if this is the instance owned it
		ITargetableByPlayer target = mCurEnemy.GetComponent<ITargetableByPlayer>();

		//otherwise see if it belongs to a parent
		if ((target == null) && (mCurEnemy.transform.parent != null))
		{
			target = mCurEnemy.transform.parent.GetComponent<ITargetableByPlayer>();
		}

		if (target != null)
		{
			if (target.IsTargetable() == false)
			{
				return true;
			}

			return target.IsDead();
		}

		return false;

	}

	/// <summary>
	/// Compares squared horizontal distance against squared range plus squared radius. Example:
	/// range 10 at 0.9 gives 81, radius 1.5 adds 2.25, so the attack starts within about 9.12
	/// units. A disabled collider always blocks the attack.
	/// </summary>
	bool canAttack(float rangeMul)
	{
		if (mbShootAtPos)
		{
			return true;	
		}

		if (!enemyDead())
		{
			Collider enemyCollider = mCurEnemy.GetComponent<Collider>();
			if (enemyCollider != null && enemyCollider.enabled == false)
			{
				return false;
			}
			Vector3 enemyPos = mCurEnemy.transform.position;

			//can the enemy be attacked?
			float dst = Utils.distanceSquaredXZ(mTransform.position,enemyPos);
			float attackRange = mWeapon.mAttackInfo.mRange * rangeMul;
			attackRange *= attackRange;
			float enemyRadiusSqr = mfEnemyRadius * mfEnemyRadius;

			if (dst <= attackRange + enemyRadiusSqr)
			{
				return true;
			}
		}

		return false;
	}


	/// <summary>
	/// On its first frame, starts walking to the enemy's transform. While walking, it stops if the
	/// target dies, switches to attacking once in range, fails into kDone if the goto task was
	/// aborted, and re-enters itself to restart the walk if the goto task finished short of range.
	/// </summary>
	void stateMoveTowardsEnemy(bool bFirstFrame)
	{
		if (bFirstFrame)
		{
			if (!enemyDead())
			{
				mGotoLocationTask.start(mCurEnemy.transform, mfMovementSpeed,0.0f,false);
			}
		}

		if (enemyDead())
		{
			stop();
			return;
		}

		if (canAttack(0.9f))
		{
			mGotoLocationTask.abort();
			switchToAttackState();
		}
		else
		{
			//if goto location task has failed us, we need to bail out on all of this
			if (mGotoLocationTask.wasAborted())
			{
				stop();//fail
				changeState((int)eState.kDone);
				return;
			}
			else if (mGotoLocationTask.done())
			{
				//start all over
				changeState((int)eState.kMoveTowardsEnemy);
			}
		}
	}

	/// <summary>
	/// The script is started on this state's first frame with the stored target data. kDone from
	/// its update ends everything, and kReattack sends control back to the move state, which
	/// re-enters this state (and restarts the script) once in range. Other return values keep the
	/// script running.
	/// </summary>
	void	stateAttackScript(bool bFirstFrame)
	{
		if (bFirstFrame)
		{
			mCurAttackScript.start(mCurEnemy,mAttackTargetPos,mbShootAtPos, mfMovementSpeed);
		}

		int rtn = mCurAttackScript.update();

		if (rtn == (int)AttackScript.eAnimationExitType.kDone)
		{
			mCurAttackScript.stop();
			stop();
		}
		else
		if (rtn == (int)AttackScript.eAnimationExitType.kReattack)
		{
			changeState((int)eState.kMoveTowardsEnemy);
		}

	}

	/// <summary>
	/// Weapon types not listed in any branch do nothing per frame and stay here until the target
	/// dies or an abort arrives.
	/// </summary>
	void stateAttack( bool bFirstFrame )
	{

		if (bFirstFrame)
		{
			beginAttack();
			miAttackLoopVal = 0;
			
			// This type shoots even without a projectile prefab, overriding what beginAttack
			// derived, and is handled by the one-shot routine below.
			if (mWeapon.meType == Weapon.eType.kRama_FireSet_Summon)
			{
				mbShootProjectile = true;
			}
		}


		// Checked every frame before the weapon routine so a dead target ends the loop animation
		// through the Interrupt trigger.
		if (enemyDead())
		{
			abortLoop();
			stop();
			return;
		}

		if (mWeapon.meType == Weapon.eType.kChargeArrow ||
			 mWeapon.meType == Weapon.eType.kRamaChargeArrowFreeze)
		{
			doChargeAttack();
		}
		else if (mWeapon.meType == Weapon.eType.kArrow ||
				 mWeapon.meType == Weapon.eType.kLoopingMelee ||
				 mWeapon.meType == Weapon.eType.kSpinningAttack ||
				mWeapon.meType == Weapon.eType.kHanuman_Fire_Melee ||
				mWeapon.meType == Weapon.eType.kHanuman_Wind_Melee ||
				mWeapon.meType == Weapon.eType.kHanuman_Bear_Melee)
		{
			doLoopableAttack();
		}
		else if (mWeapon.meType == Weapon.eType.kMelee ||
				mWeapon.meType == Weapon.eType.kBoulder ||
				 mWeapon.meType == Weapon.eType.kJatayuStaffAttack ||
				mWeapon.meType == Weapon.eType.kHanumanGroundSlam	||
				mWeapon.meType == Weapon.eType.kHanumanBonusTornadoAttack ||
				mWeapon.meType == Weapon.eType.kRama_FireSet_Summon)
		{
			doOneShotAttack();
		}
		else if (mWeapon.meType == Weapon.eType.kJatayuStaffShoot)
		{
			doJatayuStaffShootAttack();
		}
		else if (mWeapon.meType == Weapon.eType.kDashAttack)
		{
			doDashAttack(bFirstFrame);
		}

	}

	/// <summary>
	/// Halts any nav movement left from walking or dashing, then ends the task when layer 0 reaches
	/// idle or hit-react. It has no timeout, so it waits for as long as another animation plays.
	/// </summary>
	void stateWaitForAttackAnimEnd(bool bFirstFrame)
	{
		if (bFirstFrame)
		{
			stopAttack();
			if (mNavMeshAgent != null)
			{
				mNavMeshAgent.ResetPath();
				mNavMeshAgent.Stop();
			}
		}

		//see if the attack anim has finished
		if (mAnimComponent != null)
		{
			AnimatorStateInfo stateInfo = mAnimComponent.GetCurrentAnimatorStateInfo(0);
			if (stateInfo.nameHash == AnimationStates.sIdle)
			{
				stop();
			}
			else
			if (stateInfo.nameHash == AnimationStates.sHitReact)
			{
				//failed to attack due to being hit, so fail out!
				stop();
			}
		}
	}


	void stateDone(bool bFirstFrame)
	{
		if (bFirstFrame)
		{
			mbDone = true;
		}

	}

	/// <summary>
	/// For the listed types, a live enemy target is converted into a position attack at the enemy's
	/// current location. The shot then aims where the enemy stood at attack start, and enemyDead
	/// stops ending it.
	/// </summary>
	void setSpecialAttackInProgress(Weapon w)
	{
		mbSpecialAttackInProgress = false;

		if (mWeapon.meType == Weapon.eType.kChargeArrow ||
			mWeapon.meType == Weapon.eType.kRamaChargeArrowFreeze ||
			mWeapon.meType == Weapon.eType.kJatayuStaffShoot ||
			mWeapon.meType == Weapon.eType.kHanumanGroundSlam ||
			mWeapon.meType == Weapon.eType.kDashAttack ||
			mWeapon.meType == Weapon.eType.kSpinningAttack)
		{
			mbSpecialAttackInProgress = true;
		}

		if (mbSpecialAttackInProgress)
		{
			if (!mbShootAtPos && mCurEnemy != null)
			{
				mbShootAtPos = true;
				mAttackTargetPos = mCurEnemy.transform.position;
			}
		}
	}
	/// <summary>
	/// Searches the character's hierarchy recursively by name and toggles the found child's active
	/// state; a missing child is ignored.
	/// </summary>
	void setWeaponMeshVisible( bool bVisible, string name)
	{
		if (mTransform != null)
		{
			Transform t = Utils.findChildRecurse(mTransform,name);
			if (t != null)
			{
				t.gameObject.SetActive(bVisible);
			}
		}
	}



	/// <summary>
	/// Clears every attack boolean, the Interrupt trigger and Speed so a new attack starts from a
	/// neutral animator whatever attack was running.
	/// </summary>
	void resetAttackAnimationParams()
	{
		//resets the animator's attack parameters

		//these are not accounted for... but reset them if we land a HIGH priority attack on a low pri attacker
		if (mAnimComponent != null)
		{
			mAnimComponent.SetBool("DefaultAttack", false);
			mAnimComponent.SetBool("Attack1", false);
			mAnimComponent.SetBool("Attack2", false);
			mAnimComponent.SetBool("Attack3", false);
			mAnimComponent.SetBool("Attack4", false);
			mAnimComponent.SetBool("Attack5", false);
			mAnimComponent.SetBool("Attack6", false);
			mAnimComponent.ResetTrigger("Interrupt");
			mAnimComponent.SetFloat("Speed", 0.0f);
		}
	}
	/// <summary>
	/// The common teardown path used by aborts, failures and finished attacks; each cleanup step
	/// checks for null so it can run more than once.
	/// </summary>
	void	stop()
	{
		
		//stop everything we're doing!
		mGotoLocationTask.abort();

		if (mNavMeshAgent != null)
		{
			mNavMeshAgent.ResetPath();
			mNavMeshAgent.Stop();
		}
		
		if (mCurAttackScript != null)
		{
			mCurAttackScript.stop();
		}
		
		stopAttack();


		if (mAnimComponent != null)
		{
			mAnimComponent.SetFloat("Speed", 0.0f);
		}
		
		if (mDashAttackProjectile != null)
		{
			// Detached before destruction so it is not tied to the character's hierarchy.
			mDashAttackProjectile.transform.parent = null;
			GameObject.Destroy(mDashAttackProjectile);
			mDashAttackProjectile = null;
		}
		

		//do one last check in case the trailfx was orphaned by having the weapon attack aborted
		if (mDashTrailFx != null)
		{
			// Emission stops and the effect is detached, then destroyed after 3 seconds so
			// particles already emitted can fade out.
			ParticleSystem ps = mDashTrailFx.GetComponent<ParticleSystem>();
			ps.enableEmission = false;
			mDashTrailFx.transform.parent = null;
			GameObject.Destroy(mDashTrailFx,3.0f);
			mDashTrailFx = null;
		}

		//force off the selection cursor in case it's still visible
		EnableSelectionCursor(false);
		
		// Cleared only after EnableSelectionCursor, which needs the enemy reference to turn off
		// its pling.
		mCurEnemy = null;
		miAttackState = -1;
		mHitBoxController.resetAllEvents();

		if (mVisibilityController != null)
		{
			mVisibilityController.resetAllEvents();
		}

		// Ends in kDone, whose handler raises mbDone.
		changeState((int)eState.kDone);
	}

	void	EnableSelectionCursor(bool toggle)
	{
		if (mSelectionCursor != null)
		{
			mSelectionCursor.SetActive(toggle);
		}

		if (mCurEnemy != null)
		{
			EnemyBase enemy = mCurEnemy.GetComponent<EnemyBase>();
			if (enemy != null)
			{
				enemy.EnablePling(toggle);
			}
		}
	}

	/// <summary>
	/// Re-arms shooting only when the weapon has a projectile prefab, and starts the weapon's
	/// control parameter. A random animator speed between 0.95 and 1.05 keeps repeated attacks from
	/// looking identical.
	/// </summary>
	void	beginAttack()
	{
		
		mbShootProjectile = (mWeapon.mProjectilePrefab != null);
		mfCharge = 0.0f;
		
		if (mAnimComponent != null)
		{
			//vary the speed to break up repeated anims
			mAnimComponent.speed = Random.Range(0.95f,1.05f);
			
			mAnimComponent.SetBool(mWeapon.mControlParam,true);
			mAnimComponent.ResetTrigger("Interrupt");
		}

		mWeapon.onBeginAttack(mTransform);
		
		setSpecialAttackInProgress(mWeapon);
	}
	/// <summary>
	/// Ends the weapon's attack and clears every per-attack flag, including mbShootAtPos, so a
	/// later position attack must set it again through start.
	/// </summary>
	void	stopAttack()
	{
		
		if (mWeapon != null)
		{
			mWeapon.onEndAttack(mTransform);
			
			if (mAnimComponent != null)
			{
				mAnimComponent.SetBool(mWeapon.mControlParam,false );
			}
		}

		mbShootProjectile = false;
		mfCharge = 0.0f;
		mbShootAtPos = false;
		mbSpecialAttackInProgress = false;
		mbSwitchToDashEndAnim = false;
	}

	/// <summary>
	/// Each loop of the attack animation fires once and then decides whether another loop follows,
	/// using the animator's normalized time.
	/// </summary>
	void	doLoopableAttack()
	{
		//looping attacks do not end unless an enemy is killed or the player stops attacking
		
		if (mCurEnemy != null)
		{
			Utils.faceTargetPos(mTransform,mCurEnemy.transform.position);
		}

		//let the attacker's animation control how much damage we do with a state
		AnimatorStateInfo stateInfo = mAnimComponent.GetCurrentAnimatorStateInfo(0);
		if ((stateInfo.nameHash == miAttackState))
		{
			//fire the projectile at the proper point in the loop
			float t = (stateInfo.normalizedTime * 100.0f % 100.0f)/100.0f;
			int loopCount = (int)stateInfo.normalizedTime;
			if (mbShootProjectile && (t > 0.22f))
			{
				fireWeapon(Vector3.zero,true);
				// Records the loop that fired. A later loop count above this triggers the
				// continue-or-stop check, and beginAttack repeats on each frame until the next
				// shot fires and records the new count.
				miAttackLoopVal = loopCount;

				//if there is no more enemy, we need to stop the attack now
				if (mCurEnemy == null)
				{
					stop();
					return;
				}
			}
			
			//transitioning to a new attack
			if (loopCount > miAttackLoopVal)
			{
				
				//can we keep attacking?
				if (!enemyDead())
				{
					// Continuation uses the full weapon range; a target beyond it sends the
					// character walking again without ending the task.
					if (canAttack(1.0f))
					{
						beginAttack();
					}
					else
					{
						stopAttack();
						changeState((int)eState.kMoveTowardsEnemy);
					}
				}
				else
				{
					//we've killed it, so end the loop
					mAnimComponent.SetBool(mWeapon.mControlParam,false);
					// Clearing the control parameter lets the animator leave the loop once the
					// target is judged dead.
					mbShootProjectile = true;
				}
			}
		}
	}


	/// <summary>
	/// Charge time only accumulates while the attack animation plays. The charge effect spawns
	/// once, 3 units ahead of the weapon joint, and the shot fires when mfCharge reaches the
	/// weapon's charge time, e.g. 0.8 seconds of accumulated frames.
	/// </summary>
	void	doChargeAttack()
	{
		
		if (mCurEnemy != null)
		{
			Utils.faceTargetPos(mTransform,mCurEnemy.transform.position);
		}
		else
		if (mbShootAtPos)
		{
			Utils.faceTargetPos(mTransform,mAttackTargetPos);
		}	
		
		AnimatorStateInfo stateInfo = mAnimComponent.GetCurrentAnimatorStateInfo(0);
		if ((stateInfo.nameHash == miAttackState))
		{

			if (mbSpawnChargeFx)
			{
				Vector3 offset = mWeaponJoint.transform.position;
				offset += mTransform.forward * 3.0f;
				Utils.spawnOneShotPrefab(mWeapon.mChargeFx,offset,3.0f);
				mbSpawnChargeFx = false;
			}
			
			mfCharge += Time.deltaTime;
			
			if (mbShootProjectile && (mfCharge >= mWeapon.mAttackInfo.mProjectileChargeTime))
			{
				fireWeapon(Vector3.zero,true );
				changeState((int)eState.kWaitForAttackAnimEnd);
			}
		}
	}


	/// <summary>
	/// The charge effect is attached to the weapon joint 2 units along its local negative x and is
	/// kept in mDashTrailFx, so stop can remove it if the attack is cut short. It is soft-killed
	/// just before the shot, which fires when the attack animation's normalized time reaches the
	/// weapon's fire time.
	/// </summary>
	void	doJatayuStaffShootAttack()
	{
		
		if (mCurEnemy != null)
		{
			Utils.faceTargetPos(mTransform,mCurEnemy.transform.position);
		}
		else
		if (mbShootAtPos)
		{
			Utils.faceTargetPos(mTransform,mAttackTargetPos);
		}			
		
		AnimatorStateInfo stateInfo = mAnimComponent.GetCurrentAnimatorStateInfo(0);
		if ((stateInfo.nameHash == miAttackState))
		{
			if (mbSpawnChargeFx)
			{
				if (mWeapon.mChargeFx != null)
				{
					Vector3 posOffset = Vector3.zero;
					posOffset.x = -2.0f;
					mDashTrailFx = Utils.spawnOneShotPrefab(mWeapon.mChargeFx,Vector3.zero,0.0f);
					mDashTrailFx.transform.parent = mWeaponJoint.transform;
					mDashTrailFx.transform.localPosition = posOffset;
					SoundBank.playSound( mTransform.position, 158, 1.0f, false );
				}

				mbSpawnChargeFx = false;

			}
			
			if (mbShootProjectile && (stateInfo.normalizedTime >= mWeapon.mAttackInfo.mProjectileFireTime) )
			{

				if (mDashTrailFx != null)
				{
					Utils.softKillFx(mDashTrailFx,3.0f);
					mDashTrailFx = null;
				}

				fireWeapon(Vector3.zero, true );
				changeState((int)eState.kWaitForAttackAnimEnd);
			}
			
		}
	}

	/// <summary>
	/// An animation state of 0 skips all work. Without a projectile, reaching the attack animation
	/// is enough to move on to waiting for its end; with one, the shot waits for the fire time
	/// first.
	/// </summary>
	void	doOneShotAttack()
	{
		if (mCurEnemy != null)
		{
			Utils.faceTargetPos(mTransform,mCurEnemy.transform.position);
		}
		else
		if (mbShootAtPos)
		{
			Utils.faceTargetPos(mTransform,mAttackTargetPos);
		}		

		if (mAnimComponent != null && miAttackState != 0)
		{
			AnimatorStateInfo stateInfo = mAnimComponent.GetCurrentAnimatorStateInfo(0);
			if ((stateInfo.nameHash == miAttackState))
			{
				if (mbShootProjectile )
				{
					
					if (stateInfo.normalizedTime >= mWeapon.mAttackInfo.mProjectileFireTime)
					{
						
						fireWeapon(Vector3.zero, true );
						changeState((int)eState.kWaitForAttackAnimEnd);
						stopAttack();
					}
				}
				else
				{
					changeState((int)eState.kWaitForAttackAnimEnd);
					stopAttack();
				}
			}
		}
	}
	
	/// <summary>
	/// On the first frame, the dash length is set as distance over projectile speed, e.g. 20 units
	/// at speed 40 gives 0.5 seconds. Movement only begins once the attack animation is current and
	/// not in transition, and then continues every frame.
	/// </summary>
	void	doDashAttack( bool bFirstFrame )
	{
		if (bFirstFrame)
		{
			//spawn the dash start fx
			Vector3 fxPos = mWeaponJoint.transform.position;
			
			//must do the charge fx first because this makes it faster than the trail fx
			if (mbSpawnChargeFx)
			{
				Utils.spawnOneShotPrefab(mWeapon.mChargeFx,fxPos,4.0f);
				mbSpawnChargeFx = false;
			}
			
			SoundBank.playSound2d( mTransform.position, 50, 1.0f, false );
			
			//only process the first time
			mfDashDuration = Vector3.Distance(mTransform.position,mAttackTargetPos)/mWeapon.mAttackInfo.mProjectileSpeed;

			//face the enemy so we move in the right direction
			if (mbShootAtPos)
			{
				Utils.faceTargetPosImmediate(mTransform,mAttackTargetPos);
			}


			//allow transtion out of this anim before moving
			mbApplyDashMove = false;
			mbSwitchToDashEndAnim = true;
		}
		
		//don't interpolate while in transition between anims, because this effects
		//when the weapon spawns per-frame (jumps around a lot - undesirable)
		if (!mAnimComponent.IsInTransition(0))
		{
		
			AnimatorStateInfo stateInfo = mAnimComponent.GetCurrentAnimatorStateInfo(0);
			
			if ((stateInfo.nameHash == miAttackState))
			{
				if (mbShootProjectile)
				{
					fireDashAttackProjectile();
				}
				
				// Holds the effect 4 units from the character along the direction to the target
				// point.
				if (mDashAttackProjectile != null)
				{
					//keep the dash attack effect in front of the player model
					Vector3 pos = mAttackTargetPos - mTransform.position;
					pos.Normalize();
					pos *= 4.0f;
					pos += mTransform.position;
					mDashAttackProjectile.transform.localPosition = pos;
				}
				
				if (!mbApplyDashMove)
				{
					//begin the dash move!
					mbApplyDashMove = true;
				}
			}
		}
		
		if (mbApplyDashMove)
		{
			dashAttackMove();
		}
	}

	/// <summary>
	/// Moves toward the stored target point at the character's own height, so the direction stays
	/// fixed even if the enemy moves. Within 5 units, the control parameter is cleared once so the
	/// end animation can play. The dash ends within 2.25 units or when the duration runs out, and
	/// then recharges the weapon.
	/// </summary>
	void	dashAttackMove()
	{
		
		Vector3 tmp = mTransform.position;
		Vector3 enemyPos = mAttackTargetPos;	//track the last enemy pos (we want a fixed direction)
		enemyPos.y = tmp.y;
		
		Vector3 dir = Utils.direction(tmp,enemyPos);
		dir = dir * mWeapon.mAttackInfo.mProjectileSpeed * Time.deltaTime;

		//test - should force keeping the player on the ground if gravity is applied
		if (mbApplyGravity)
		{
			// Adding one frame of gravity to the nav move keeps the character pressed toward the
			// ground while dashing.
			dir += (Physics.gravity * Time.deltaTime);
		}

		mNavMeshAgent.Move(dir);

		tmp = mTransform.position;

		
		mfDashDuration -= Time.deltaTime;
		
		float dst = Vector3.Distance(tmp,enemyPos);
		if ((mbSwitchToDashEndAnim) && (dst <= 5.0f))
		{
			if (mWeapon != null && mAnimComponent != null)
			{
				mbSwitchToDashEndAnim = false;
				mAnimComponent.SetBool(mWeapon.mControlParam, false);
			}
		}
		if (dst < 2.25f || mfDashDuration <= 0.0f)
		{
			//END the attack...
			changeState((int)eState.kWaitForAttackAnimEnd);
			mbApplyDashMove = false;
			mWeapon.recharge();
		}
		
		processPeriodicFx(tmp,mTransform.localEulerAngles);
	}
	
	/// <summary>
	/// A non-positive timer spawns one effect and restarts at the weapon's delay, so the first
	/// effect appears on the first dash frame when the timer starts at 0.
	/// </summary>
	void	processPeriodicFx(Vector3 curPos,Vector3 curRot)
	{
		
		if (mWeapon.mPeriodicFx != null)
		{
			//since we don't step by milestones, need to bring the timer down manually
			mfPeriodicFxTimer -= Time.deltaTime;
			
			if (mfPeriodicFxTimer <= 0.0f)
			{
				mfPeriodicFxTimer = mWeapon.mfPeriodicFxDelay;
				Utils.spawnOneShotPrefab(mWeapon.mPeriodicFx,curPos,curRot,2.0f);
			}
		}
	}	
	
	/// <summary>
	/// Spawns the dash projectile at the character, points it at the target point and assigns the
	/// weapon's data and owner. It may also attach a trail effect 3 units back from the direction
	/// to mEnemyLastPos and 4 units up.
	/// </summary>
	void	fireDashAttackProjectile()
	{
		
		Vector3 offset = mTransform.forward;
		offset *= 4.0f;
		
		mDashAttackProjectile = Utils.spawnOneShotPrefab(mWeapon.mProjectilePrefab,mTransform.position,Vector3.zero,0.0f);
		//must look at the target so fwd vector is correct for destroying breakables (when hit)
		mDashAttackProjectile.transform.LookAt(mAttackTargetPos, new Vector3(0.0f, 1.0f, 0.0f));
		
		
		Projectile p = mDashAttackProjectile.GetComponent<Projectile>();
		p.CopyWeaponData(mWeapon.mAttackInfo.mID,mWeapon.mAggregateStatsData);
		p.setOwner(mTransform);
		
		
		// Clearing this keeps the dash routine from spawning a second projectile on later frames.
		mbShootProjectile = false;
		mfCharge = 0.0f;
		
		if (mWeapon.mPlayerTrailFx != null)
		{
			mDashTrailFx = Utils.spawnOneShotPrefab(mWeapon.mPlayerTrailFx,Vector3.zero,Vector3.zero,0.0f);
			mDashTrailFx.transform.parent = mTransform;
			offset = Utils.direction(mTransform.position, mEnemyLastPos) * -3.0f;
			offset.y += 4.0f;
			mDashTrailFx.transform.localPosition = offset;
		}
	}



	//--------------------------------------------------------

		void fireWeapon( Vector3 offset, bool bRecharge)
		{
			// Refreshes the aim point first so Weapon.fire gets the target's current position. The
			// cleared flags afterwards keep every routine from firing twice.
			setEnemyPos();

			mWeapon.fire(mTransform,mWeaponJoint.transform,offset,mEnemyLastPos,bRecharge,null,0);

			PlayerBase pb = mTransform.GetComponent<PlayerBase>();
			if (pb != null)
			{
				pb.CreateBuff(mWeapon);
			}

			mbShootProjectile = false;
			mbShootAtPos = false;
			mfCharge = 0.0f;

		}

		//--------------------------------------------

		void setEnemyPos()
		{
			// The aim point falls back to the world origin when there is neither an enemy nor a
			// position target.
			Vector3 temp = Vector3.zero;

			//this allow for auto ground position based on an enemy's dimensions
			if (mCurEnemy != null)
			{
				temp = Utils.getEnemyPos(mCurEnemy);
			}
			else if (mbShootAtPos)
			{
				temp = mAttackTargetPos;
			}

			mEnemyLastPos = temp;
		}


	//--------------------------------------------

	void	initSelectionCursor( Color c, GameObject target)
	{
		// Shows the cursor with the given color at a flat scale of 4, or 14 for tower targets; the
		// y scale of 0 keeps it flat on the ground.
		if (mSelectionCursor != null)
		{
			//override the default red
			if (mSelectionCursor.GetComponent<Renderer>() != null)
			{
				mSelectionCursor.GetComponent<Renderer>().material.color = c;
			}

			EnableSelectionCursor(true);

			mSelectionCursor.transform.localScale = new Vector3(4.0f, 0.0f, 4.0f);

			EnemyTower enemy = target.GetComponent<EnemyTower>();

			//cursor scale should be bigger for towers
			if (enemy != null)
			{
				mSelectionCursor.transform.localScale = new Vector3(14.0f, 0.0f, 14.0f);
			}

		}
	}

	//--------------------------------------------

	void	updateSelectionCursor( GameObject target )
	{
		// Follows the target slightly above its position each frame and hides the cursor once
		// enemyDead reports the target gone.
		if ((target != null) && (mSelectionCursor != null))
		{
			if (!enemyDead())
			{
				Vector3 t = target.transform.position;
				t.y += 0.3f;
				mSelectionCursor.transform.localPosition = t;
			}
			else
			{
				EnableSelectionCursor(false);
			}
		}
	}

	/// <summary>
	/// Only scripted attacks react to a new task location; the built-in routines ignore it.
	/// </summary>
	public override void updateTaskLocation( Vector3 pos )
	{
		if (mCurAttackScript != null)
		{
			mCurAttackScript.updateTaskLocation(pos);
		}
	}

	//------------------------



	private	enum eState
	{
		/// <summary>
		/// Values are used as the int keys given to registerStateHandler and changeState.
		/// </summary>
		kMoveTowardsEnemy=0,
		kAttack,
		kAttackScript,
		kWaitForAttackAnimEnd,
		kDone,
	}
	Animator	mAnimComponent;
	HitBoxController	mHitBoxController;
	VisibilityController mVisibilityController;
	UnityEngine.NavMeshAgent	mNavMeshAgent;
	Transform	mTransform;
	bool	mbDone;

	GameObject	mWeaponJoint;
	bool	mbApplyGravity;
	float	mfMovementSpeed;
	
	bool	mbFindNewEnemies;
	GameObject	mCurEnemy;
	/// <summary>
	/// Squared and added to the squared weapon range in canAttack; 0 for position attacks.
	/// </summary>
	float	mfEnemyRadius = 0.0f;
	Vector3	mEnemyLastPos;
	bool	mbShootProjectile;
	/// <summary>
	/// The loop count at the last shot of a looping attack; reset to 0 on each entry into kAttack.
	/// </summary>
	int		miAttackLoopVal;
	/// <summary>
	/// Aim point for position attacks and dashes, also filled in from the enemy when a special
	/// attack starts.
	/// </summary>
	Vector3	mAttackTargetPos;
	/// <summary>
	/// When set, the target never counts as dead and is always in range.
	/// </summary>
	bool	mbShootAtPos;
	Weapon	mWeapon;
	float	mfCharge;
	bool	mbSpawnChargeFx;

	//dash attack specifics
	GameObject	mDashAttackProjectile;
	GameObject	mDashTrailFx;
	float	mfDashDuration;

	/// <summary>
	/// Counts down only during dash movement.
	/// </summary>
	float	mfPeriodicFxTimer;

	/// <summary>
	/// Set at dash start and cleared once the character comes within 5 units, so the end animation
	/// is switched only once.
	/// </summary>
	bool	mbSwitchToDashEndAnim;
	
	bool	mbApplyDashMove;
	
	//----------------------------
	Task_GotoLocation	mGotoLocationTask;
	/// <summary>
	/// -1 while idle after stop; 0 makes the one-shot routine skip its animation check.
	/// </summary>
	int		miAttackState = -1;
	string	mCurEnemyTag;
	float	mfLookForNewEnemiesTimer;
	bool	mbSwitch;

	GameObject	mSelectionCursor;   //child of this gameobject
	Color		mSelectionCursorColor = new Color(1, 0, 0);

	bool	mbSpecialAttackInProgress;
	bool	mbQuickAbort;

	/// <summary>
	/// Set by abort and consumed by update once an interruption point is reached.
	/// </summary>
	bool mbAbortIfInterruptable;
	
	/// <summary>
	/// Non-null means the attack runs through kAttackScript instead of the weapon-type routines.
	/// </summary>
	AttackScript mCurAttackScript;

}
