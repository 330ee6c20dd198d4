/*
 * Plays a staged teleport effect on a child instance of an effect prefab: two rings fade in, then
 * a ring of beams rises one at a time, then a main beam flashes and fades while particles burst. A
 * StateMachine runs four handlers in the order inactive, script, beam circle, flash, and back to
 * inactive. Update lowers the shared mStateTimer before running the current handler, and each
 * handler uses that timer for its own delays. StartEffect begins the sequence, and CancelEffect
 * returns to inactive at any point.
 */
using UnityEngine;
using System.Collections.Generic;

public class TeleportCircle : MonoBehaviour
{
	const int kState_Inactive		= 0;
	const int kState_ScriptFX		= 1;
	const int kState_BeamCircleFX	= 2;
	const int kState_FlashFX		= 3;

	/// <summary>
	/// Per-beam state; mFinalHeight is the Z scale the beam grows back to after the inactive state
	/// squashes it to 0.05.
	/// </summary>
	class BeamFX
	{
		public GameObject mGO;
		public float mFinalHeight;
		public float mAlpha;
	};

	// Members
	List<BeamFX> mCircleBeamFXs = new List<BeamFX>();
	GameObject mActiveEffect;
	GameObject mScriptFX1GO;
	GameObject mScriptFX2GO;
	GameObject mMainBeamGO;
	GameObject mParticlesGO;
	OnTeleportFlashCallback mFlashCallback = null;
	GameObject mFXPrefab;
	Vector3 mFXPrefabOffset;

	StateMachine	mStateMachine;
	float mStateTimer;
	float mScript1Alpha;
	float mScript2Alpha;
	float mMainBeamAlpha;


	public delegate void OnTeleportFlashCallback(); // Prototype definition

	/// <summary>
	/// Has to be called before Start runs. Start instantiates whatever prefab is set at that point,
	/// or loads one from Resources with a zero offset if none was given.
	/// </summary>
	public void SetPrefab(GameObject prefab, Vector3 offset)
	{
		mFXPrefab = prefab;
		mFXPrefabOffset = offset;
	}

	void Start()
	{
		if (mFXPrefab == null)
		{
			mFXPrefab = Resources.Load<GameObject>("Prefabs/Effects/active_teleport_FX");
			mFXPrefabOffset = Vector3.zero;
		}
		mActiveEffect = GameObject.Instantiate(mFXPrefab) as GameObject;
		mActiveEffect.transform.parent		= this.gameObject.transform;
		mActiveEffect.transform.localPosition = mFXPrefabOffset;
		
		mStateMachine = new StateMachine();
		mStateMachine.registerStateHandler(kState_Inactive,			stateInactive);
		mStateMachine.registerStateHandler(kState_ScriptFX,			stateScriptFX);
		mStateMachine.registerStateHandler(kState_BeamCircleFX,		stateBeamCircleFX);
		mStateMachine.registerStateHandler(kState_FlashFX,			stateFlashFX);
		
		Utils.setMeshAlpha(mActiveEffect, 0);
		
		mScriptFX1GO		= Utils.findChildRecurse(mActiveEffect, "script_FX_1");
		mScriptFX2GO		= Utils.findChildRecurse(mActiveEffect, "script_FX_2");
		
		GameObject circleBeams = Utils.findChildRecurse(mActiveEffect, "circle_beams");
		// Children are looked up by name, so the N children of "circle_beams" have to include
		// beam_anchor_1 to beam_anchor_N.
		for (int i = 0; i < circleBeams.transform.childCount; i++)
		{
			BeamFX beamFX = new BeamFX();
			beamFX.mGO = Utils.findChildRecurse(circleBeams, "beam_anchor_" + (i+1));
			beamFX.mFinalHeight = beamFX.mGO.transform.localScale.z;

			mCircleBeamFXs.Add(beamFX);
		}
		
		mMainBeamGO			= Utils.findChildRecurse(mActiveEffect, "main_beams");
		Utils.setMeshAlpha(mMainBeamGO, 0);
		
		mParticlesGO		= Utils.findChildRecurse(mActiveEffect, "Particles");

		mStateMachine.changeState(kState_Inactive);
	}

	void stateInactive(bool firstFrame)
	{
		if (firstFrame == true)
		{
			Utils.setMeshAlpha(mActiveEffect, 0);
			mScript1Alpha = 0;
			mScript2Alpha = 0;
			mMainBeamAlpha = 0;

			foreach (BeamFX beamFX in mCircleBeamFXs)
			{	
				beamFX.mAlpha = 0;
				beamFX.mGO.transform.localScale = new Vector3(beamFX.mGO.transform.localScale.x,
															  beamFX.mGO.transform.localScale.y,
															  0.05f);
			}
			
			// The effect object stays active for ten seconds after returning to inactive before it
			// is hidden. The large value set below stops the hide from repeating every frame.
			mStateTimer = 10.0f;
		}
		
		if (mStateTimer <= 0)
		{
			mActiveEffect.SetActive(false);
			mStateTimer = 99999;
		}
	}

	void stateScriptFX(bool firstFrame)
	{
		if (firstFrame == true)
		{
			mActiveEffect.SetActive(true);
			mStateTimer = 0.25f;
		}

		// Ring 1 gains 0.8 alpha per second and caps at 0.5 after 0.625 s. Ring 2 starts 0.25 s
		// later, so the beam state begins about 0.875 s after StartEffect.
		mScript1Alpha += 0.8f * Time.deltaTime;
		if (mStateTimer <= 0)
		{
			mScript2Alpha += 0.8f * Time.deltaTime;
		}

		mScript1Alpha = Mathf.Clamp(mScript1Alpha, 0, 0.5f);
		mScript2Alpha = Mathf.Clamp(mScript2Alpha, 0, 0.5f);

		Utils.setMeshAlpha(mScriptFX1GO, mScript1Alpha);
		Utils.setMeshAlpha(mScriptFX2GO, mScript2Alpha);

		if (mScript2Alpha >= 0.5f)
		{
			mStateMachine.changeState(kState_BeamCircleFX);
		}
	}

	void stateBeamCircleFX(bool firstFrame)
	{
		if (firstFrame == true)
		{
			mStateTimer = 0;
		}

		int numFinished = 0;
		foreach (BeamFX beamFX in mCircleBeamFXs)
		{
			// A beam with zero alpha has not started yet. It starts only once the timer has run
			// out, which resets the timer to 0.07 s, and the break holds back later beams, so
			// beams start one every 0.07 s in list order.
			if (beamFX.mAlpha == 0)
			{
				if (mStateTimer <= 0)
				{
					beamFX.mAlpha += 1.0f * Time.deltaTime;
					mStateTimer = 0.07f;
				}
				break;
			}

			beamFX.mAlpha += 1.0f * Time.deltaTime;
			
			Transform dstTransform = beamFX.mGO.transform;
			// Eases the Z scale toward mFinalHeight at rate 5 per second. For example, going from
			// 0.05 toward 1.0 in a 0.02 s frame adds 0.095.
			dstTransform.localScale = dstTransform.localScale + ((new Vector3(0,0,beamFX.mFinalHeight - beamFX.mGO.transform.localScale.z) * 5.0f) * Time.deltaTime);
			
			Utils.setMeshAlpha(beamFX.mGO, beamFX.mAlpha);
			numFinished ++;
		}

		// Once every beam has started, the timer keeps falling from its last 0.07 s reset, so the
		// flash comes about 0.32 s after the last beam starts.
		if (numFinished >= mCircleBeamFXs.Count && mStateTimer <= -0.25f)
		{
			mStateMachine.changeState(kState_FlashFX);
		}
	}
	
	void stateFlashFX(bool firstFrame)
	{
		if (firstFrame == true)
		{
			// The main beam fades at 0.66 per second, so this state lasts about 1.5 s while the
			// beam's Y scale eases from 0.1 toward 1.5.
			mMainBeamAlpha = 1.0f;
			mMainBeamGO.transform.localScale = new Vector3(1.0f, 0.1f, 1.0f);

			BurstAllParticles(mParticlesGO);
			Utils.setObjectAlpha(mParticlesGO, 1.0f);

			// Called once, on entering the flash state; this is the only place the StartEffect
			// callback is used.
			mFlashCallback();
		}

		mMainBeamAlpha -= 0.66f * Time.deltaTime;
		if (mMainBeamGO.transform.localScale.y < 1.5f)
		{
			float	scaleY = mMainBeamGO.transform.localScale.y;
			scaleY += (1.5f - scaleY) * 3 * Time.deltaTime;

			mMainBeamGO.transform.localScale = new Vector3(mMainBeamGO.transform.localScale.x, scaleY, mMainBeamGO.transform.localScale.z);
		}
		Utils.setMeshAlpha(mMainBeamGO, mMainBeamAlpha);

		foreach (BeamFX beamFX in mCircleBeamFXs)
		{
			beamFX.mAlpha -= 1.0f * Time.deltaTime;
			Utils.setMeshAlpha(beamFX.mGO, beamFX.mAlpha);
		}

		if (mMainBeamAlpha <= 0)
		{
			mStateMachine.changeState(kState_Inactive);
		}
	}

	public void StartEffect(OnTeleportFlashCallback callback)
	{
		mFlashCallback = callback;
		mStateMachine.changeState(kState_ScriptFX);
	}
	
	public void CancelEffect()
	{
		mStateMachine.changeState(kState_Inactive);
	}
	
	void Update()
	{
		mScriptFX1GO.transform.localEulerAngles += new Vector3(0, 50, 0) * Time.deltaTime;
		mScriptFX2GO.transform.localEulerAngles -= new Vector3(0, 50, 0) * Time.deltaTime;

		mStateTimer -= Time.deltaTime;

		mStateMachine.runStates();
	}

	void BurstAllParticles(GameObject go)
	{
		// Passing true includes particle systems on inactive children. Each system emits one burst
		// equal to its emission rate.
		ParticleSystem[] particles = go.GetComponentsInChildren<ParticleSystem>(true);

		foreach (ParticleSystem particle in particles)
		{
			particle.Emit((int)particle.emissionRate);
		}
	}
}
