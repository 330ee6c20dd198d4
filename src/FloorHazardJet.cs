/*
 * Runs a floor jet hazard as a repeating state machine: Idle, then a wind-up StartDelay that turns
 * the visual in steps, then On with the particle effect and a delayed hit box, then Off for
 * OffDuration before returning to Idle. Without Triggered the jet loops on its own, because
 * mbTriggered starts true. With Triggered it waits for a switch enter, stays on until the switch
 * exit, and drops back to Idle if released during the wind-up.
 */
using UnityEngine;

public class FloorHazardJet : Triggerable
{
	const int kState_Idle = 0;
	const int kState_StartDelay = 1;
	const int kState_On = 2;
	const int kState_Off = 3;

	public bool Triggered = false;
	public float StartDelay = 0.0f;
	public float OnDuration = 0.0f;
	public float OffDuration = 0.0f;
	public int HitBoxDelayFrames = 30;
	public Vector3 VisualRotationPerStep = new Vector3(0, 30, 0);

	public ParticleSystem HazardEffect = null;
	public Transform Visual = null;

	bool mbTriggered = false;
	float mfTimer = 0.0f;
	float mfVisualStepTimer = 0.0f;
	int miHitBoxDelay = 0;
	Weapon mWeapon = null;
	HitBox mHitBox = null;

	StateMachine mStateMachine = new StateMachine();
	
	void Start()
	{
		AttackInfo ai = AttackInfo.GetAttackInfo("floor_hazard_jet");
		mWeapon = new Weapon(ai, Weapon.eType.kLevelMechanic_FloorHazardJet, null, string.Empty, 0, null, null);
		mHitBox = GetComponentInChildren<HitBox>();
		mHitBox.SetDataFromWeapon(mWeapon, null);

		mStateMachine.registerStateHandler(kState_Idle, stateIdle);
		mStateMachine.registerStateHandler(kState_On, stateOn);
		mStateMachine.registerStateHandler(kState_Off, stateOff);
		mStateMachine.registerStateHandler(kState_StartDelay, stateStartDelay);

		if (Triggered == true)
		{
			mStateMachine.changeState(kState_Idle);
			mbTriggered = false;
		}
		else
		{
			mStateMachine.changeState(kState_StartDelay);
			mbTriggered= true;
		}

		turnOff();
	}
	
	void Update()
	{
		mStateMachine.runStates();
	}

	void stateIdle(bool bFirstFrame)
	{
		if (bFirstFrame)
		{
		}

		if (mbTriggered == true)
		{
			mStateMachine.changeState(kState_StartDelay);
		}
	}

	void stateStartDelay(bool bFirstFrame)
	{
		if (bFirstFrame)
		{
			mfTimer = StartDelay;
			// Each rotation step lasts a third of the time still left, so the steps speed up. With
			// StartDelay 3, the first step comes after 1 s, the next about 0.67 s later, then
			// about 0.44 s.
			mfVisualStepTimer = mfTimer / 3;
		}
		if (Visual != null)
		{
			mfVisualStepTimer -= Time.deltaTime;
			if (mfVisualStepTimer <= 0.0f)
			{
				mfVisualStepTimer = mfTimer / 3;
				Vector3 rot = Visual.localEulerAngles;
				rot += VisualRotationPerStep;
				Visual.localEulerAngles = rot;
			}
		}
		mfTimer -= Time.deltaTime;
		if (mfTimer <= 0.0f)
		{
			mStateMachine.changeState(kState_On);
		}
		// Checked after the timer, so a released switch overrides the change to On issued in the
		// same frame.
		if (mbTriggered == false)
		{
			mStateMachine.changeState(kState_Idle);
		}
	}

	void stateOn(bool bFirstFrame)
	{
		if (bFirstFrame)
		{
			mfTimer = OnDuration;
			turnOn();

			miHitBoxDelay = HitBoxDelayFrames;
		}

		// The hit box waits HitBoxDelayFrames frames after the effect starts, then stays enabled
		// until turnOff runs in Off.
		if (miHitBoxDelay > 0)
		{
			miHitBoxDelay--;
			if (miHitBoxDelay <= 0)
			{
				if (mHitBox != null)
				{
					mHitBox.enable();
				}
			}
		}

		// In Triggered mode OnDuration is not used; the jet stays on while the switch is held.
		if (Triggered == true)
		{
			if (mbTriggered == false)
			{
				mStateMachine.changeState(kState_Off);
			}
		}
		else
		{
			mfTimer -= Time.deltaTime;
			if (mfTimer <= 0.0f)
			{
				mStateMachine.changeState(kState_Off);
			}
		}
	}

	void stateOff(bool bFirstFrame)
	{
		if (bFirstFrame)
		{
			mfTimer = OffDuration;
			turnOff();
		}

		mfTimer -= Time.deltaTime;
		if (mfTimer <= 0.0f)
		{
			mStateMachine.changeState(kState_Idle);
		}
	}

	public override void OnTriggerSwitchEnter()
	{
		mbTriggered = true;
	}
	
	public override void OnTriggerSwitchExit()
	{
		mbTriggered = false;
	}

	public override NetworkView GetNetworkView()
	{
		return null;
	}

	void turnOn()
	{
		if (HazardEffect != null)
		{
			HazardEffect.Play();
		}
	}

	void turnOff()
	{
		if (HazardEffect != null)
		{
			HazardEffect.Stop();
		}
		if (mHitBox != null)
		{
			mHitBox.disable();
		}
	}
}
