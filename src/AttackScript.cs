using UnityEngine;

public class AttackScript {
    public const int kStop = 0;                // We won't attack
    public const int kEnemyOutOfRange = 1;     // The caller should move to the enemy.
    public const int kContinue = 2;            // The caller shouldn't do anything while it returns this value, it's attacking.
    public const int kUFRV_InAction = kContinue;          // Other names the subclasses use for the same return values.
    public const int kUpdateReturn_Continue = kContinue;
    protected const int kStateShootProjectile = kContinue;
    protected const int kStateWaitForAttack = kEnemyOutOfRange;
    public static class UpdateStatus { public const int kStatus_Continue = kContinue; }
    public enum State { kState_Stop = kStop }
    public enum eAnimationExitType { kDone = kStop, kReattack = kEnemyOutOfRange }

	protected	Weapon					mWeapon;
	protected	Transform				mTransform;
	protected	Animator				mAnimComponent;
    protected   NavMeshAgent            mNavMeshAgent;
    protected   GameObject              mWeaponJoint;		// Weapon position.

	protected	GameObject				mCurEnemy;
    protected   Vector3                 mAttackTargetPos = Vector3.zero;
    protected   bool                    mbShootAtPos;
    protected   float                   mfEnemyRadius;
    protected   Vector3                 mEnemyLastPos;      // Last position of the enemy being attacked.
	protected	bool					mbSpecialAttackInProgress;
	protected	bool					mbShootProjectile;
	protected	StateMachine			mStateMachine = new StateMachine();
	protected	bool					mbRunStateMachine = true;
	protected	bool					mbAutoFaceTarget = true;
	protected	bool					mbAbortIfEnemyIsDead = true;
    protected   float                   mfSpeed;                 // We need to keep track of this value.
	
	protected const int kStateWaitForAnimToEnd = 999;

    protected AnimatorStateInfo mCurAnimatorStateInfo;

	protected int miUpdateFnReturnValue = kContinue; //On sub-classes code can control if update returns to parents
	protected int miAttackLoopVal;

	public virtual void initialize(Weapon weapon, Transform transform, Animator animComp, NavMeshAgent navAgent, GameObject weaponJoint) {
		mWeapon = weapon;
		mTransform = transform;
		mAnimComponent = animComp;
        mNavMeshAgent = navAgent;
        mWeaponJoint = weaponJoint;
        mStateMachine.registerStateHandler(kStateWaitForAnimToEnd, stateWaitForAttackAnimEnd);
	}

    public virtual void destroy()
    {
    }

    public virtual void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos) {
        miUpdateFnReturnValue = kContinue;
        mbAutoFaceTarget = true;
        mCurEnemy = enemy;
        mAttackTargetPos = targetPos;
        mbShootAtPos = bShootAtPos;
		// Projectile use follows the weapon's prefab, not this attack's data.
		mbShootProjectile = (mWeapon.mProjectilePrefab != null);
		miAttackLoopVal = 0;

        // Calcluate the enemy center to face and shoot at + the radius
        mfEnemyRadius = 1.5f; // default value in case we shoot at a vector or the enemy has no collider.
        // Shooting at a position drops the enemy and uses zero radius, so range checks use the
        // bare weapon range.
        if(bShootAtPos)
        {
            mCurEnemy = null;
            mfEnemyRadius = 0.0f;
        }
        else if(mCurEnemy != null)
        {
            Collider enemyCollider = mCurEnemy.GetComponent<Collider>();
            if(enemyCollider != null)
            {
                // Uses the smaller horizontal half-extent, so wide but thin colliders count as
                // their narrow side.
                mfEnemyRadius = Mathf.Min(enemyCollider.bounds.extents.x, enemyCollider.bounds.extents.z);
            }
        }

		//Set the attack animation
		if(mAnimComponent != null) {
            mAnimComponent.speed = randomAnimSpeedRange();
            mAnimComponent.SetBool(mWeapon.mControlParam, true);
		}

		//Notify weapon that attack begins
		if(mTransform != null) {
			mWeapon.onBeginAttack(mTransform);
		}
        // Must run after mbShootAtPos and mCurEnemy are set, since it may switch a special attack
        // to shoot at a fixed position.
        setSpecialAttackInProgress(mWeapon);
	}

    /// <summary>
    /// mfSpeed is stored before the base start runs.
    /// </summary>
    public virtual void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos, float speed)
    {
        mfSpeed = speed;
        start(enemy, targetPos, bShootAtPos);
    }

    public virtual int update()
    {
        // STOP IF the enemy has died!
        if (mbAbortIfEnemyIsDead && enemyDead())
        {
            return kStop;
        }

        // Cached each frame for inAnimState, currentLoopValue and normalizedTime. mAnimComponent
        // must not be null here, unlike in start.
        mCurAnimatorStateInfo = mAnimComponent.GetCurrentAnimatorStateInfo(0);

		//Always auto orient towards target
		if(mbAutoFaceTarget){
			if(mCurEnemy != null) {
                Utils.faceTargetPos(mTransform, mCurEnemy.transform.position);
			} else if(mbShootAtPos) {
				Utils.faceTargetPos(mTransform, mAttackTargetPos);
			}
		}
		
		if(mbRunStateMachine) {
			mStateMachine.runStates();	
		}

		// Subclasses or states set this value; stateWaitForAttackAnimEnd sets it to kStop.
		return miUpdateFnReturnValue;
	}

	public virtual void stop() {
		//Notify weapon that attack ended
		if(mWeapon != null) {
			mWeapon.onEndAttack(mTransform);								// Removes the charging fx for example.
            if (mAnimComponent != null)
            {
                mAnimComponent.SetBool(mWeapon.mControlParam, false);
            }
		}
		
		
		//Reset attack vars
		mbShootProjectile = false;
		mbShootAtPos = false;
        mbSpecialAttackInProgress = false;
	}

    protected bool inAnimState(int state) {
        return mCurAnimatorStateInfo.fullPathHash == state;
    }
	
	protected int currentLoopValue() {
		// The whole part of normalizedTime counts finished loops of the animation state.
		return (int)mCurAnimatorStateInfo.normalizedTime;
	}

    protected float normalizedTime()
    {
        // Keeps only the fraction of the current loop: 2.37 gives 237 % 100 = 37, then 0.37. The
        // result is cut to two decimals of precision in percent steps.
        return (mCurAnimatorStateInfo.normalizedTime * 100) % 100 / 100.0f;
    }

    protected float randomAnimSpeedRange()
    {
        return Random.Range(0.95f, 1.05f);
    }
	
	protected void setChildVisibility(bool bVisible, string name) {
		if(mTransform != null) {
			Transform jointTransform = Utils.findChildRecurse(mTransform, name);
			if(jointTransform != null) {
				jointTransform.gameObject.SetActive(bVisible);
			}
		}
	}
	
	protected void fireWeapon(Vector3 offset, bool bRecharge) {
        // Refreshes the aim point before firing, so the shot goes to where the enemy is now.
        setEnemyPos();
        Transform transformToFocus = mCurEnemy != null ? mCurEnemy.transform : null;
        mWeapon.fire(mTransform, mWeaponJoint.transform, offset, mEnemyLastPos, bRecharge, transformToFocus, 0);
        PlayerBase playerBase = mTransform.GetComponent<PlayerBase>();
		if(playerBase != null) {
           playerBase.CreateBuff(mWeapon);
		}
		// Clears both flags so the same attack does not fire twice. A later fire without a target
		// keeps the last mEnemyLastPos.
		mbShootProjectile = false;
		mbShootAtPos = false;
	}

    protected bool enemyDead()
    {
        // A fixed position target never dies, so the attack goes on.
        if (mbShootAtPos) // In this case we wont break
        {
            return false;
        }

        if (mCurEnemy == null) // No enemy to attack.
        {
            return true;
        }

        ITargetableByPlayer targetable = mCurEnemy.GetComponent<ITargetableByPlayer>();
        // In the case where we are using a collider we need to check the parent.
        if (targetable == null && mCurEnemy.transform.parent != null)
        {
            targetable = mCurEnemy.transform.parent.GetComponent<ITargetableByPlayer>();
        }

        if (targetable != null)
        {
            if (!targetable.IsTargetable())
            {
                return true;
            }
            return targetable.IsDead();
        }
        // Objects with no targetable component are treated as alive.
        return false;
    }

    // Returns true if the object we are trying to attack in the specified radius
	protected bool canAttack(float rangeMul = 1.0f)
    {
        if(mbShootAtPos)
        {
            return true;
        }

        if(!enemyDead()) // Is the enemy valid and alive.
        {
            Collider enemyCollider = mCurEnemy.GetComponent<Collider>();
            // A live enemy may lack a Collider; a disabled one makes it out of reach.
            if(enemyCollider != null && !enemyCollider.enabled)
            {
                return false;
            }

            // Check for distance from the enemy basic position using the weapon range
            Vector3 enemyPos = mCurEnemy.transform.position;
            float distFromEnemySqr = Utils.distanceSquaredXZ(mTransform.position, enemyPos);
            // Squared after scaling, so rangeMul works on the range itself. Range 4 with mul 1.5
            // gives 36.
            float weaponRangeSqr = mWeapon.mAttackInfo.mRange * rangeMul;
            weaponRangeSqr *= weaponRangeSqr;
            // Just use square range because square root is an expensive function so its better this way.
            float enemyRangeSqr = mfEnemyRadius * mfEnemyRadius;

            // Adding squares rather than squaring the sum makes the radius count less than a true
            // edge distance. Range 3 and radius 4 allow up to 5, not 7.
            if (distFromEnemySqr <= weaponRangeSqr + enemyRangeSqr)
            {
                return true;
            }
        }
        return false;
    }

    // Set the last enemy position when attacking. Used for shooting projectiles.
    protected void setEnemyPos()
    {
        if(mCurEnemy != null)
        {
            Vector3 enemyPos;
            LogicSystem.LogicCore logicCore = mCurEnemy.GetComponent<LogicSystem.LogicCore>();
			SmashableObject smashable = mCurEnemy.GetComponentInParent<SmashableObject>();
            // Priority: logic focus point, then smashable custom target, then collider centre,
            // then the transform position.
            if(logicCore != null && logicCore.mTargetFocusPoint != null)
            {
                enemyPos = logicCore.mTargetFocusPoint.position;
            }
			else if (smashable != null && smashable.mCustomTargetPos != null)
			{
				enemyPos = smashable.mCustomTargetPos.position;
			}
			else
            {
                Collider enemyCollider = mCurEnemy.GetComponent<Collider>();
                if(enemyCollider != null)
                {
                    enemyPos = enemyCollider.bounds.center;
                }
                else
                {
                    enemyPos = mCurEnemy.transform.position;
                }
            }
            mEnemyLastPos = enemyPos;
        }
        else if(mbShootAtPos)
        {
            mEnemyLastPos = mAttackTargetPos;
        }
    }

    private void setSpecialAttackInProgress(Weapon w)
    {
        // Any attack not marked as default counts as special.
        mbSpecialAttackInProgress = !mWeapon.mAttackInfo.mDefaultAttack;
        if (mbSpecialAttackInProgress && !mbShootAtPos && mCurEnemy != null)
        {
            mbShootAtPos = true;  // Make sure this flag is true so if the character moves we still keep shooting at old enemy pos.
            // Locks the target to where the enemy stands at start; later movement by the enemy is
            // ignored.
            mAttackTargetPos = mCurEnemy.transform.position;
        }
    }

	public bool specialAttackInProgress() {
		return mbSpecialAttackInProgress;
	}

    protected void beginAttack()
    {
		mbShootProjectile = (mWeapon.mProjectilePrefab != null);
		
		if(mAnimComponent != null) {
            mAnimComponent.speed = Random.Range(0.95f, 1.05f);
			mAnimComponent.SetBool(mWeapon.mControlParam, true);
			// Clears any pending Interrupt so it cannot cut off the new attack at once.
			mAnimComponent.ResetTrigger("Interrupt");
		}
		
		mWeapon.onBeginAttack(mTransform);
        setSpecialAttackInProgress(mWeapon);
    }
	
	protected void stateWaitForAttackAnimEnd(bool bFirstFrame) {
		// Drops the attack flag once so the animator can leave the attack state, and halts
		// navigation for the wait.
		if(bFirstFrame) {
			if(mAnimComponent != null) {
				mAnimComponent.SetBool(mWeapon.mControlParam, false);
			}
			
			//Stop moving
			if(mNavMeshAgent != null) {
				mNavMeshAgent.ResetPath();
				mNavMeshAgent.Stop();
			}
		}
		
		if(mAnimComponent != null ) {
			AnimatorStateInfo stateInfo = mAnimComponent.GetCurrentAnimatorStateInfo(0);
			// Ends only when the animator reaches idle or hit react. Any other state keeps the
			// wait going.
			if(stateInfo.fullPathHash == AnimationStates.sIdle || 
               stateInfo.fullPathHash == AnimationStates.sHitReact) {
                    stop();
                    miUpdateFnReturnValue = kStop;
			}
		}
	}

    public virtual void updateTaskLocation(Vector3 pos)
    {

    }

    // Attack scripts are not engine objects: these forward the engine's statics they call.
    protected static void Destroy(Object obj) { Object.Destroy(obj); }
    protected static Object Instantiate(Object original) { return Object.Instantiate(original); }
}
