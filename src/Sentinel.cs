/*
 * A switch-driven trap that cycles a state machine through these states: Idle; PreStart on the
 * first cycle only; StartDelay with a wind-up animation and effects; Attack with the mace hitbox
 * enabled for 1.5 s; Off for OffDuration; then back to Idle. Idle is left only while mbTriggered
 * is set, and switch enter and exit turn that flag on and off. Each state handler sets up its
 * timer when bFirstFrame is true and counts it down each frame.
 */
using UnityEngine;

public class Sentinel : Triggerable
{
    public bool Triggered;
    public float StartDelay = 2f;
    public float OffDuration = 2f;
    public float PreStartDelay;
    public ParticleSystem WeaponHitFx;

    const int kState_Idle = 0;
    const int kState_StartDelay = 1;
    const int kState_Attack = 2;
    const int kState_Off = 3;
    const int kState_PreStart = 4;

    bool mbTriggered;
    float mfTimer;
    StateMachine mStateMachine = new StateMachine();
    Weapon mWeapon;
    HitBox mHitBox;
    Animator mAnimator;
    public ParticleSystem[] WindUpFx;
    bool mbPreStart = false;

    NetworkView mNetworkView;

	// Use this for initialization
	void Start ()
	{
	    // A StartDelay of 0 or less is raised to 1, which keeps the animator speed set in
	    // stateStartDelay from dividing by zero.
	    if (StartDelay <= 0)
	    {
	        StartDelay = 1;
	    }
		mbPreStart = true;
	    mAnimator = GetComponent<Animator>();

	    mNetworkView = GetComponent<NetworkView>();

	    // The hitbox gets its data from a Weapon built on the sentinel_mace attack info.
	    AttackInfo mace = AttackInfo.GetAttackInfo("sentinel_mace");
	    mWeapon = new Weapon(mace, Weapon.eType.kLevelMechanic_SentinelMace);

	    mHitBox = GetComponentInChildren<HitBox>();

	    if (mHitBox != null)
	    {
	        mHitBox.SetDataFromWeapon(mWeapon);

            //prevent the weapon destroying itself on impact since it is mounted on the sentinel
	        EnemyProjectile ep = mHitBox.gameObject.GetComponent<EnemyProjectile>();
	        ep.NotDestroyable();
	        ep.setOwner(gameObject.transform);
	    }

	    mStateMachine.registerStateHandler(kState_Idle, stateIdle);
		mStateMachine.registerStateHandler(kState_PreStart, statePreStart);
	    mStateMachine.registerStateHandler(kState_Attack, stateAttack);
	    mStateMachine.registerStateHandler(kState_StartDelay, stateStartDelay);
	    mStateMachine.registerStateHandler(kState_Off, stateOff);

	    // Triggered works inverted: when it is set the sentinel waits for a switch, otherwise it
	    // starts armed and attacks on its own cycle.
	    if (Triggered)
	    {
	        mbTriggered = false;
	    }
	    else
	    {
	        mbTriggered = true;
	    }

	    mStateMachine.changeState(kState_Idle);
	}
	
	// Update is called once per frame
	void Update ()
	{
	    mStateMachine.runStates();
	}

    void stateIdle(bool bFirstFrame)
    {
        if (mbTriggered)
        {
			if(mbPreStart)
			{
				mStateMachine.changeState(kState_PreStart);
			}
			else
			{
            	mStateMachine.changeState(kState_StartDelay);
			}
        }
    }

	void statePreStart(bool bFirstFrame)
	{
		if(bFirstFrame)
		{
			mfTimer = PreStartDelay;
			// Clearing the flag here keeps later cycles from passing through PreStart again.
			mbPreStart = false;
		}
		
		mfTimer -= Time.deltaTime;
		if(mfTimer <= 0)
		{
			mStateMachine.changeState(kState_StartDelay);
		}
	}

    void stateStartDelay( bool bFirstFrame )
    {
        if (bFirstFrame)
        {
            mfTimer = StartDelay;
            mAnimator.SetTrigger("WindUp");
            // This stretches the wind-up to match the delay: a StartDelay of 2 gives speed 0.25,
            // four times slower than normal.
            mAnimator.speed = 1 / (2 * StartDelay);
            foreach (ParticleSystem wuFx in WindUpFx)
            {
                wuFx.Play();
            }
        }

        mfTimer -= Time.deltaTime;
        mfTimer = Mathf.Max(0, mfTimer);

        if (mfTimer <= 0)
        {
            // Speed is restored to 1 before the attack animation starts.
            mAnimator.speed = 1;
            mStateMachine.changeState(kState_Attack);
            foreach (ParticleSystem wuFx in WindUpFx)
            {
                wuFx.Stop();
            }
        }
    }

    void stateAttack(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            mAnimator.SetTrigger("Attack");
            mfTimer = 1.5f;
            mHitBox.enable();
        }

        mfTimer -= Time.deltaTime;

        if (mfTimer <= 0)
        {
            mStateMachine.changeState(kState_Off);
            // The hitbox is live only during the 1.5 s attack window.
            mHitBox.disable();

            if (WeaponHitFx != null)
            {
                WeaponHitFx.Stop();
            }
        }
    }

    void stateOff(bool bFirstFrame)
    {
        if (bFirstFrame)
        {
            mfTimer = OffDuration;
        }

        mfTimer -= Time.deltaTime;

        if (mfTimer <= 0)
        {
            mStateMachine.changeState(kState_Idle);
        }

    }

    //called on anim event
    void onEvent_WeaponHit()
    {
        if (WeaponHitFx != null)
        {
            WeaponHitFx.Play();
        }
    }

    public override void OnTriggerSwitchEnter()
    {
        mbTriggered = true;
    }

    public override void OnTriggerSwitchExit()
    {
        // Leaving the switch lets the current cycle finish; Idle then waits until the switch is
        // entered again.
        mbTriggered = false;
    }

    public override NetworkView GetNetworkView()
    {
        return mNetworkView;
    }
};
