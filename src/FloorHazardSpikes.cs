/*
 * Alternates floor spikes between an extended and a retracted pose, with a hit box, effect and
 * sound while extended. Start chooses the attack data and listens for ShutdownEvent. It then
 * either begins cycling at once, when there is no TriggeredBySwitch, or stays disabled until a
 * switch enter. While enabled, the machine waits StartDelay, flips to the pose opposite the
 * starting one, then alternates On for OnDuration and Off for OffDuration. Once ShutdownEvent
 * arrives, switch enters are ignored for good and the spikes stay disabled.
 */
using UnityEngine;

public class FloorHazardSpikes : Triggerable, IEventListener
{
	const int kState_Disabled = 0;
	const int kState_StartDelay = 1;
	const int kState_On = 2;
	const int kState_Off = 3;
	
	public TriggerSwitch TriggeredBySwitch = null;
	public bool StartWithSpikes = false;
	public float StartDelay = 0.0f;
	public GameObject OnState = null;
	public GameObject OffState = null;

	public float OnDuration = 0.0f;
	public float OffDuration = 0.0f;

	public ParticleSystem StartUpEffect = null;
	public ParticleSystem HazardEffect = null;

	public string HazardSound = null;
	public string StartUpSound = null;

	public string ShutdownEvent = null;

	public string AttackInfoID = null;

	bool mEnabled = false;
	bool mShutdown = false;
	float mfTimer = 0.0f;
	Weapon mWeapon = null;
	HitBox mHitBox = null;
	
	StateMachine mStateMachine = new StateMachine();
	
	void Start()
	{
		// The shared spike attack data is used unless AttackInfoID names another entry.
		string aiid = "floor_hazard_spikes";
		if (!string.IsNullOrEmpty(AttackInfoID))
		{
			aiid = AttackInfoID;
		}
		AttackInfo ai = AttackInfo.GetAttackInfo(aiid);
		mWeapon = new Weapon(ai, Weapon.eType.kLevelMechanic_FloorHazardSpikes, null, string.Empty, 0, null, null);
		mHitBox = GetComponentInChildren<HitBox>();
		mHitBox.SetDataFromWeapon(mWeapon, null);

		EventManager.GetInstance().AddListener(ShutdownEvent, this);

		mStateMachine.registerStateHandler(kState_Disabled, stateDisabled);
		mStateMachine.registerStateHandler(kState_On, stateOn);
		mStateMachine.registerStateHandler(kState_Off, stateOff);
		mStateMachine.registerStateHandler(kState_StartDelay, stateStartDelay);

		if (TriggeredBySwitch == null)
		{
			EnableSpikes();
		}
		else
		{
			DisableSpikes();
		}
	}

	void EnableSpikes()
	{
		mEnabled = true;
		mStateMachine.changeState(kState_StartDelay);


		// Enabling and disabling both snap to the starting pose chosen by StartWithSpikes. Because
		// turnOn also enables the hit box, spikes that start extended keep it enabled while
		// disabled.
		if (StartWithSpikes == false)
		{
			turnOff();
		}
		else
		{
			turnOn();
		}
	}

	void DisableSpikes()
	{
		mEnabled = false;
		mStateMachine.changeState(kState_Disabled);


		if (StartWithSpikes == false)
		{
			turnOff();
		}
		else
		{
			turnOn();
		}
	}
	
	void Update()
	{
		mStateMachine.runStates();
	}

	void stateDisabled(bool bFirstFrame)
	{
		if (bFirstFrame)
		{
		}
	}
	
	void stateStartDelay(bool bFirstFrame)
	{
		if (bFirstFrame)
		{
			mfTimer = StartDelay;
		}
		mfTimer -= Time.deltaTime;
		if (mfTimer <= 0.0f)
		{
			
			// The first timed pose is the opposite of the starting one: StartWithSpikes false goes
			// to On, true goes to Off.
			if (StartWithSpikes == false)
			{
				mStateMachine.changeState(kState_On);
			}
			else
			{
				mStateMachine.changeState(kState_Off);
			}
		}
		// Checked last, so a cleared enabled flag overrides a pose change issued in the same
		// frame.
		if (mEnabled == false)
		{
			mStateMachine.changeState(kState_Disabled);
		}
	}
	
	void stateOn(bool bFirstFrame)
	{
		if (bFirstFrame)
		{
			mfTimer = OnDuration;
			turnOn();
		}
		mfTimer -= Time.deltaTime;
		if (mfTimer <= 0.0f)
		{
			mStateMachine.changeState(kState_Off);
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
			mStateMachine.changeState(kState_On);
		}
	}

	void stateFinished(bool bFirstFrame)
	{
		if (bFirstFrame)
		{

		}
	}

	public override void OnTriggerSwitchEnter()
	{
		if (mShutdown)
		{
			return;
		}
		EnableSpikes();
	}
	
	public override void OnTriggerSwitchExit()
	{
		DisableSpikes();
	}
	
	public override NetworkView GetNetworkView()
	{
		return null;
	}

	/// <summary>
	/// OnState and OffState are used without checks, so both must be assigned before Start runs.
	/// </summary>
	void turnOn()
	{
		OffState.SetActive(false);
		OnState.SetActive(true);
		Utils.PlayAnimationRecurse(OnState);
		if (HazardEffect != null)
		{
			HazardEffect.Play();
		}
		if (string.IsNullOrEmpty(HazardSound) == false)
		{
			SoundBank.playSound(transform.position, HazardSound, 0.3f, -1.0f, false);
		}
		if (mHitBox != null)
		{
			mHitBox.enable();
		}
	}

	void turnOff()
	{
		OffState.SetActive(true);
		OnState.SetActive(false);
		Utils.PlayAnimationRecurse(OffState);
		if (HazardEffect != null)
		{
			HazardEffect.Stop();
		}
		if (mHitBox != null)
		{
			mHitBox.disable();
		}
	}

	#region IEventListener implementation
	/// <summary>
	/// Shutdown latches mShutdown, so later switch enters return early, while switch exits still
	/// call DisableSpikes.
	/// </summary>
	public void OnEvent(string eventString, string userData)
	{
		if (eventString == ShutdownEvent)
		{
			mShutdown = true;
			DisableSpikes();

			if (StartUpEffect != null)
			{
				StartUpEffect.Stop();
			}
			
			if (string.IsNullOrEmpty(StartUpSound) == false)
			{
				SoundBank.playSound(transform.position, StartUpSound, 0.3f, -1.0f, false);
			}
		}
	}
	#endregion
}
