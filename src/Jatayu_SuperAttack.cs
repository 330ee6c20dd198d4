/*
 * Runs a two-phase area attack whose timing comes from animation triggers on the hit-box
 * controller. start enters the SuperAttack state. Its first frame collects every "Enemy" and
 * "SmashableObject" inside weapon range into mAffectedObjects and calls OnSuperAttack on each one.
 * The "jatayu_staff_slam" trigger then switches to the SpawnProjectiles state. That state launches
 * one projectile that receives the collected list and counts down a timer. When the timer runs out
 * it ends the effect on the collected objects, recharges the weapon and stops. The jump and land
 * triggers only spawn effects, and the slam fades out the orb and trail effects that the jump
 * created.
 */
using UnityEngine;
using System.Collections.Generic;

public class Jatayu_SuperAttack : AttackScript
{
    /// <summary>
    /// State ids registered with mStateMachine in initialize; the slam trigger moves from the first
    /// state to the second.
    /// </summary>
    private const int kState_SuperAttack = 1;
    private const int kState_SpawnProjectiles = 2;
	
	private Vector3					mStartPos;
    private float					mfTimer;
	/// <summary>
	/// Logic cores hit by the current activation. beginSuperAttack fills it, the launched
	/// projectile receives it, and endSuperAttack notifies and clears it.
	/// </summary>
	private List<LogicSystem.LogicCore>	mAffectedObjects = new List<LogicSystem.LogicCore>();
	private GameObject				mJatayuOrbFx;
	private GameObject				mTrailFx;

    public override void initialize(Weapon weapon, Transform transform, Animator animComp, NavMeshAgent navAgent, GameObject weaponJoint)
    {
        base.initialize(weapon, transform, animComp, navAgent, weaponJoint);

        // start sets this back to true, so the flag is off only between initialize and the first
        // attack.
        mbRunStateMachine = false;

        mStateMachine.registerStateHandler(kState_SuperAttack,  new StateMachine.stateHandler(stateSuperAttack));

        mStateMachine.registerStateHandler(kState_SpawnProjectiles,  new StateMachine.stateHandler(stateSpawnProjectiles));

		// The transform must carry a HitBoxController; GetComponent returns null otherwise and the
		// registration below would throw.
		HitBoxController hitController = transform.GetComponent<HitBoxController>();
		hitController.registerCustomTriggerFunction("jatayu_jump_up", new HitBoxController.customTriggerFunction(jatayuJumpUp) );
		hitController.registerCustomTriggerFunction("jatayu_land_on_ground", new HitBoxController.customTriggerFunction(jatayuLandOnGround) );
		hitController.registerCustomTriggerFunction("jatayu_staff_slam", new HitBoxController.customTriggerFunction(jatayuStaffSlam) );
    }

    public override void start(GameObject enemy, Vector3 targetPos, bool bShootAtPos)
    {
        base.start(enemy, targetPos, bShootAtPos);

        mbAutoFaceTarget = false;

        mbRunStateMachine = true;

		miUpdateFnReturnValue = kUpdateReturn_Continue;

        // Entering this state makes its first frame collect targets in beginSuperAttack.
        mStateMachine.changeState(kState_SuperAttack);

		mStartPos = mTransform.position;
    }

    private void stateSuperAttack(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            beginSuperAttack();

            mbShootProjectile = true;
			
			SoundBank.playSound(mTransform.position, 165, 1.0f, false);
        }
    }
	
	private void stateSpawnProjectiles(bool bFirstFrame)
	{
		if (bFirstFrame)
		{
            Vector3 pos = mWeaponJoint.transform.position;
			
			GameObject go = Utils.spawnOneShotPrefab(mWeapon.mProjectilePrefab
                                            , pos
                                            , Vector3.zero
                                            , 0.0f);
			
			JatayuSuperAttackProjectile proj = go.GetComponent<JatayuSuperAttackProjectile>();
            proj.setOwner(mTransform);
            proj.CopyWeaponData(mWeapon.mAttackInfo.mID, mWeapon.mAggregateStatsData);
			proj.launch(pos, mAffectedObjects);

            // The timer covers the projectile's spike delay plus 2 seconds, so a delay of 1.5
            // gives 3.5 s before the attack ends; the camera shake runs for the same time.
            mfTimer = proj.mfGroundSpikeDelayAfterLaunch + 2.0f;

			mbShootProjectile = false;
            mAnimComponent.SetBool(mWeapon.mControlParam, false);
			
			startCameraShakeData(mfTimer);
		}

        // The countdown also runs on the first frame, right after the launch.
        mfTimer -= Time.deltaTime;

        if ( mfTimer <= 0.0f )
        {
            endSuperAttack();
			
			stop();
			miUpdateFnReturnValue = 0;
			
			mAffectedObjects.Clear();
		}
	}

    private void beginSuperAttack()
    {
        // Compares squared distances so no square root is needed: a range of 10 gives r2 = 100,
        // and an enemy 9 units away has d = 81, so it is included.
        float r2 = mWeapon.mAttackInfo.mRange * mWeapon.mAttackInfo.mRange;

        List<GameObject> enemies = LogicSystem.QueryManager.findInstanceByTag("Enemy");
		
		// Dropping the previous activation's entries keeps each target from being notified twice.
		mAffectedObjects.Clear();

        if ( enemies != null )
        {
            Vector3 myPos = mTransform.position;

            foreach ( GameObject e in enemies )
            {
                if ( e != null )
                {
                    Vector3 ePos = e.transform.position;

                    float d = Utils.distanceSquared(myPos, ePos);

                    if (d <= r2)
                    {
						// Every object with a matching tag within range must have a LogicCore, or
						// the next call throws.
						LogicSystem.LogicCore logic = e.GetComponent<LogicSystem.LogicCore>();
						
						logic.OnSuperAttack(0.04f);
						
						mAffectedObjects.Add(logic);
					}
				}
            }
        }

        // A second pass over smashable objects uses the same range test and adds them to the same
        // list.
        enemies = LogicSystem.QueryManager.findInstanceByTag("SmashableObject");

        if ( enemies != null )
        {
            Vector3 myPos = mTransform.position;

            foreach ( GameObject e in enemies )
            {
                if ( e != null )
                {
                    Vector3 ePos = e.transform.position;

                    float d = Utils.distanceSquared(myPos, ePos);

                    if (d <= r2)
                    {
						LogicSystem.LogicCore logic = e.GetComponent<LogicSystem.LogicCore>();
						
						logic.OnSuperAttack(0.04f);
						
						mAffectedObjects.Add(logic);
					}
				}
            }
        }
    }

    private void endSuperAttack()
    {
		// Destroyed Unity objects compare equal to null, so targets removed during the attack are
		// skipped.
		foreach (LogicSystem.LogicCore logic in mAffectedObjects)
		{
			if (logic != null)
			{
				logic.OnSuperAttackEnd();
			}
		}

		mAffectedObjects.Clear();

        mWeapon.recharge();
    }

    private void fireSuperProjectile()
    {
        // Projectiles start 6 units above the character.
        Vector3 pos = mTransform.position;
        pos.y += 6.0f;

        float launchRange = mWeapon.mAttackInfo.mRange;

        if ( mAffectedObjects.Count > 0 )
        {
			// One projectile goes to each collected object, aimed at its focus point when it has
			// one and at its origin otherwise.
			foreach (LogicSystem.LogicCore logic in mAffectedObjects)
			{
				if (logic != null)
				{
					Vector3 targetPos = logic.transform.position;
					
					if (logic.mTargetFocusPoint != null)
					{
						targetPos = logic.mTargetFocusPoint.position;
					}
					
					spawnProjectile(pos, targetPos);
				}
			}
        }
		
        float angle = 10.0f;

        // Ten more projectiles go to points on a circle of weapon range around the raised origin.
        // The angle starts at 10 and grows by a random 45 to 75 per shot, for example 10, 70, 128
        // and so on.
        for ( int i = 0; i < 10; ++i )
        {
            Vector3 targetPos = Utils.angleToPointOnCircleXZ(pos, launchRange, angle);
			
            angle += UnityEngine.Random.Range(45.0f, 75.0f);
			
            spawnProjectile(pos, targetPos);
        }

		mbShootProjectile = false;
    }
	
	private void spawnProjectile(Vector3 startPos, Vector3 targetPos)
	{
        GameObject go = Utils.spawnOneShotPrefab(mWeapon.mProjectilePrefab
                                            , startPos
                                            , Vector3.zero
                                            , 0.0f);

        // A failed spawn is skipped, and each launched projectile carries the weapon's speed and
        // damage.
        if ( go != null )
        {
            PlayerProjectile proj = go.GetComponent<PlayerProjectile>();
            proj.setOwner(mTransform);
            proj.CopyWeaponData(mWeapon.mAttackInfo.mID, mWeapon.mAggregateStatsData);
            proj.launch(startPos, targetPos, mWeapon.mAttackInfo.mProjectileSpeed, mWeapon.mAttackInfo.mDamage, false);
        }
	}
	
	private void jatayuJumpUp(string eventName, float time)
	{
		// The ground effect is rotated 90 degrees about X, placed 1 unit up, and lives 4 seconds.
		Vector3 rot = new Vector3(90.0f, 0.0f, 0.0f);
		Vector3 yOff = new Vector3(0.0f, 1.0f, 0.0f);
		Utils.spawnOneShotPrefab(mWeapon.mAuxFx1, mTransform.position + yOff, rot, 4.0f);
		
		Vector3 orbOff = new Vector3(0.0f, 0.6f, 2.87f);
		mJatayuOrbFx = Utils.spawnOneShotPrefab(mWeapon.mChargeFx, Vector3.zero
															, 0.0f);
		// Parenting the orb to the weapon joint at a fixed local offset makes it follow the joint
		// through the animation.
		mJatayuOrbFx.transform.parent = mWeaponJoint.transform;
		mJatayuOrbFx.transform.localPosition = orbOff;
		
		if( mWeapon.mPlayerTrailFx != null )
		{
			// orbOff is reused as the trail position, 2 units below the character.
			orbOff = mTransform.position;
			orbOff.y -= 2.0f;
			mTrailFx = Utils.spawnOneShotPrefab(mWeapon.mPlayerTrailFx, orbOff, 0.0f);			
		}
	}

	private void jatayuLandOnGround(string eventName, float time)
	{
		Vector3 rot = new Vector3(90.0f, 0.0f, 0.0f);
		Utils.spawnOneShotPrefab(mWeapon.mAuxFx2, mTransform.position, rot, 4.0f);
	}

	private void jatayuStaffSlam(string eventName, float time)
	{
		mbShootProjectile = false;
		
		SoundBank.playSound(mTransform.position, 234, 1.0f, 500.0f, false);

		// The projectile launch and countdown happen on the next state frame, not inside this
		// trigger.
		mStateMachine.changeState(kState_SpawnProjectiles);
		
		if( mJatayuOrbFx != null )
		{
			// Each effect fades over 3 seconds. Its reference is then cleared, so a second slam
			// does not touch it again.
			Utils.softKillFx(mJatayuOrbFx, 3.0f);
			mJatayuOrbFx = null;
		}
		
		if( mTrailFx != null )
		{
			Utils.softKillFx(mTrailFx, 3.0f);
			mTrailFx = null;
		}
	}
	
	private void startCameraShakeData(float time)
	{
		CameraShake.CameraShakeData cameraShake = new CameraShake.CameraShakeData();
		       
	    cameraShake.ShakeTime = time;
        // Each axis gets its own random amplitude between 0.2 and 0.5.
        cameraShake.XShake = UnityEngine.Random.Range(0.2f, 0.5f);
        cameraShake.YShake = UnityEngine.Random.Range(0.2f, 0.5f);
		CameraShake.StartCameraShake(cameraShake);
	}
	
}
