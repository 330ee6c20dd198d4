/*
 * Drives a floor vent hazard through a timed state machine. The visual scales open, an effect and
 * sound play, a damaging hit box pulses while the vent is open, and then the visual scales closed.
 * Start builds the weapon and hit box data, registers the five state handlers and picks the first
 * state. Update then advances the machine once per frame. With Triggered off, mbTriggered starts
 * true, so the gate cycles on its own: PreStart, Idle, Opening, Open for OpenDuration, Closing,
 * and back to Idle, which reopens at once. With Triggered on, it waits in Idle for a switch enter
 * and stays open until the switch exit.
 */
using UnityEngine;

public class FloorHazardGate : Triggerable
{
	const int kState_Idle = 0;
	const int kState_Opening = 1;
	const int kState_Open = 2;
	const int kState_Closing = 3;
	const int kState_PreStart = 4;

	public bool Triggered = false;
	public float PreStartDelay = 0.0f;
	public float OpeningDuration = 0.0f;
	public float OpenDuration = 0.0f;
	public float ClosingDuration = 0.0f;
	public int HitBoxDelayFrames = 30;
	public float RepeatHitDelay = 2.0f;

	public ParticleSystem HazardEffect = null;
	public Transform Visual = null;
	public Vector3 VisualStartScale = Vector3.one;
	public Vector3 VisualEndScale = Vector3.one;

	public string OpeningSoundName = null;
	public string ClosingSoundName = null;
	public string HazardSoundName = null;

	public Weapon.eType DamageType = Weapon.eType.kLevelMechanic_FloorHazardJet;

	bool mbTriggered = false;
	float mfTimer = 0.0f;
	int miHitBoxDelay = 0;
	Weapon mWeapon = null;
	HitBox mHitBox = null;
	float mfRepeatHitTimer = 0.0f;

	StateMachine		mStateMachine = new StateMachine();

	void Start()
	{
		AttackInfo ai = AttackInfo.GetAttackInfo("floor_hazard_jet");
		// kNone falls back to the jet damage type, so the weapon always gets a concrete type.
		if (DamageType == Weapon.eType.kNone)
		{
			mWeapon = new Weapon(ai, Weapon.eType.kLevelMechanic_FloorHazardJet, null, string.Empty, 0, null, null);
		}
		else
		{
			mWeapon = new Weapon(ai, DamageType, null, string.Empty, 0, null, null);
		}
		// The hit box is found among the children and used here without a null check, so the
		// object needs one.
		mHitBox = GetComponentInChildren<HitBox>();
		mHitBox.SetDataFromWeapon(mWeapon, null);

		mStateMachine.registerStateHandler(kState_Idle, stateIdle);
		mStateMachine.registerStateHandler(kState_Opening, stateOpening);
		mStateMachine.registerStateHandler(kState_Open, stateOpen);
		mStateMachine.registerStateHandler(kState_Closing, stateClosing);
		mStateMachine.registerStateHandler(kState_PreStart, statePreStart);

		if (Triggered == true)
		{
			mStateMachine.changeState(kState_Idle);
			mbTriggered = false;
		}
		else
		{
			mStateMachine.changeState(kState_PreStart);
			mbTriggered= true;
		}

		// Starts with the effect stopped and the hit box disabled; turnOff also plays
		// ClosingSoundName here when one is set.
		turnOff();
	}
	
	void Update()
	{
		mStateMachine.runStates();
	}

	void statePreStart(bool bFirstFrame)
	{
		if (bFirstFrame)
		{
			mfTimer = PreStartDelay;
		}

		mfTimer -= Time.deltaTime;

		if (mfTimer <= 0.0f)
		{
			mStateMachine.changeState(kState_Idle);
		}
	}

	void stateIdle(bool bFirstFrame)
	{
		if (bFirstFrame)
		{
		}

		// Switch-driven gates wait here for a switch enter, while self-running gates leave on the
		// first frame.
		if (mbTriggered == true)
		{
			mStateMachine.changeState(kState_Opening);
		}
	}

	void stateOpening(bool bFirstFrame)
	{
		if (bFirstFrame)
		{
			mfTimer = OpeningDuration;
			if (OpeningSoundName != null && OpeningSoundName.Length > 0)
			{
				SoundBank.playSound(transform.position, OpeningSoundName, 1.0f, -1.0f, false);
			}
		}

		mfTimer -= Time.deltaTime;
		if (Visual != null)
		{
			// Clamping makes t exactly 1 on the last frame, so the visual ends at VisualEndScale.
			mfTimer = Mathf.Max(0.0f, mfTimer);
			float t = 1.0f - mfTimer / OpeningDuration;
			t = Utils.SineEaseIn(0.0f, 1.0f, t, 1.0f);

			Vector3 scale = Vector3.Lerp(VisualStartScale, VisualEndScale, t);
			Visual.localScale = scale;
		}
		if (mfTimer <= 0.0f)
		{
			// If the switch was released during opening, the gate skips Open and closes straight
			// away.
			if (mbTriggered == false)
			{
				mStateMachine.changeState(kState_Closing);
			}
			else
			{
				mStateMachine.changeState(kState_Open);
			}
		}
	}

	void stateOpen(bool bFirstFrame)
	{
		if (bFirstFrame)
		{
			mfTimer = OpenDuration;
			turnOn();

			miHitBoxDelay = HitBoxDelayFrames;
		}

		// The hit box turns on HitBoxDelayFrames frames after opening, counted in frames rather
		// than seconds.
		if (miHitBoxDelay > 0)
		{
			miHitBoxDelay--;
			if (miHitBoxDelay <= 0)
			{
				if (mHitBox != null)
				{
					mHitBox.enable();
					mfRepeatHitTimer = RepeatHitDelay;
				}
			}
		}

		if (Triggered == true)
		{
			if (mbTriggered == false)
			{
				mStateMachine.changeState(kState_Closing);
			}
		}
		else
		{
			mfTimer -= Time.deltaTime;
			if (mfTimer <= 0.0f)
			{
				mStateMachine.changeState(kState_Closing);
			}
		}

		// This makes the hit box pulse. With 30 frames and 2.0 s, it is off for 30 frames, on for
		// 2 s, then off for 30 frames again, for as long as the gate stays open.
		if (mfRepeatHitTimer > 0.0f)
		{
			mfRepeatHitTimer -= Time.deltaTime;
			if (mfRepeatHitTimer <= 0.0f)
			{
				if (mHitBox != null)
				{
					mHitBox.disable();
				}

				miHitBoxDelay = HitBoxDelayFrames;
			}
		}
	}

	void stateClosing(bool bFirstFrame)
	{
		if (bFirstFrame)
		{
			mfTimer = ClosingDuration;
			turnOff();
		}

		mfTimer -= Time.deltaTime;
		if (Visual != null)
		{
			mfTimer = Mathf.Max(0.0f, mfTimer);
			// Here t runs from 1 down to 0, so the visual shrinks from VisualEndScale back to
			// VisualStartScale.
			float t = mfTimer / ClosingDuration;
			t = Utils.SineEaseIn(0.0f, 1.0f, t, 1.0f);
			
			Vector3 scale = Vector3.Lerp(VisualStartScale, VisualEndScale, t);
			Visual.localScale = scale;
		}
		if (mfTimer <= 0.0f)
		{
			mStateMachine.changeState(kState_Idle);
		}
	}

	/// <summary>
	/// Switch enter and exit only set the flag; the states read it on their next run.
	/// </summary>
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
		if (HazardSoundName != null && HazardSoundName.Length > 0)
		{
			SoundBank.playSound(transform.position, HazardSoundName, 1.0f, -1.0f, false);
		}
	}

	void turnOff()
	{
		if (HazardEffect != null)
		{
			HazardEffect.Stop();
		}
		if (ClosingSoundName != null && ClosingSoundName.Length > 0)
		{
			SoundBank.playSound(transform.position, ClosingSoundName, 1.0f, -1.0f, false);
		}
		if (mHitBox != null)
		{
			mHitBox.disable();
		}
	}
}
