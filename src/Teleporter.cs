/*
 * Moves a player to TeleportLocation, or loads TeleportToScene when that is set, on player-layer
 * trigger entry or through TeleportFromScript. Without the fire effect the teleport starts at
 * once. With it, a TeleportCircle added in Start plays first, the player is walked to the centre
 * and hidden at the flash, and the teleport happens FadeTime * 2 seconds later. The screen fades
 * out with input disabled, the fade-out callback warps the player, and then the screen fades back
 * in with input restored.
 */
using UnityEngine;

public class Teleporter : MonoBehaviour
{
	const float kPlayerDisappearTime = 2.5f;
	const float kFireStopTime = 3.0f;
	const float kFadeoutStartTime = 4.5f;

	public GameObject	TeleportLocation;

	public bool			UseFireEffect;
	public	GameObject	FireEffectPrefab;
	public Vector3		FireEffectPrefabOffset;
	public UnityEngine.Color FadeOutStartColor = UnityEngine.Color.black;
	public UnityEngine.Color FadeOutEndColor = UnityEngine.Color.black;
	public UnityEngine.Color FadeInStartColor = UnityEngine.Color.black;
	public UnityEngine.Color FadeInEndColor = UnityEngine.Color.black;
	public float FadeTime = 1.0f;
	public string SoundEffect;
	public string TeleportToScene;

	// Members
	bool			mTeleporting;
	bool			mTeleported;
	PlayerBase		mTeleportingPB;
	float			mTeleportTimer;
	TeleportCircle	mTeleportFXScript;

	void Start()
	{
		if (UseFireEffect == true)
		{
			mTeleportFXScript = gameObject.AddComponent<TeleportCircle>();
			mTeleportFXScript.SetPrefab(FireEffectPrefab, FireEffectPrefabOffset);
		}
	}

	public void TeleportFromScript(PlayerBase pb)
	{
		TriggerTeleport(pb);
	}
	
	void OnTriggerEnter(Collider other)
	{
		if (ObjectLayer.IsPlayerLayer(other.gameObject.layer))
		{
			if (UseFireEffect)
			{
				if (!mTeleporting)
				{
					mTeleportingPB = other.gameObject.GetComponent<PlayerBase>();
					mTeleporting = true;
					// Gives 0.5 s of walking the player toward the teleporter centre; after the
					// timer goes negative, the walk is stopped.
					mTeleportTimer = kFireStopTime - kPlayerDisappearTime;
					mTeleportFXScript.StartEffect(OnTeleportFXFlashCallback);

					// Teleport sound
					if (SoundEffect != null && SoundEffect.Length > 0)
					{
						SoundBank.playSound2d(transform.position, SoundEffect, 1.0f, 0, false);
					}

					// Buttons stay off until Update completes or aborts the teleport.
					ButtonScript.ToggleButtons(false);
                    mTeleportingPB.GetPlayerController().stopAll();
				}
			}
			else
			{
				TriggerTeleport(other.gameObject.GetComponent<PlayerBase>());
			}
		}
	}
	
	void TriggerTeleport(PlayerBase pb)
	{
		// A scene switch skips the fade and warp entirely, so TeleportLocation is not used.
		if (!string.IsNullOrEmpty(TeleportToScene))
		{
			GameSingletons.GetInstance().SwitchLevel(TeleportToScene, null, true);
		}
		else
		{
			if (pb != null)
			{
				GameSingletons.GetInstance().GetUIManager().ScreenFadeOut(FadeTime, FadeOutStartColor, FadeOutEndColor, new ScreenFade.OnScreenFadeOutCompleted(OnScreenFadeOutCompleted), pb);
				GameManager.GetInstance().GetGameInput().EnableInput(false);
			}
		}
	}
	
	void Update()
	{
		// mTeleported is set by the flash callback. The timer keeps counting down below while
		// mTeleporting is true, so with FadeTime 1 the teleport fires 2 s after the flash.
		if (mTeleported && mTeleportTimer <= 0)
		{
			ButtonScript.ToggleButtons(true);
			TriggerTeleport(mTeleportingPB);
			mTeleportTimer = 0;
			mTeleporting = false;
			mTeleported = false;
		}
		
		if (mTeleporting)
		{
			PlayerBase pb = mTeleportingPB;
			
			if(pb == null)
			{
				// The teleporting player has gone, so abort the effect
				mTeleporting = false;
				mTeleportFXScript.CancelEffect();
				ButtonScript.ToggleButtons(true);
				return;
			} // end if
			
			if (pb != null)
			{
				if (mTeleportTimer >= 0)
				{
					// Walking and stopping only happen while ToyManager reports a current toy tag.
					if (ToyManager.GetInstance().GetCurrentToyTag() != null)
					{
						pb.gotoLocation(gameObject.transform.position, PlayerBase.eMoveSpeed.kSlow);
					}
				}
				else
				{
					// Stop the player running into the circle
					if (ToyManager.GetInstance().GetCurrentToyTag() != null)
					{
						pb.stopGotoLocation();
					}
				}
			}	
			
			mTeleportTimer -= Time.deltaTime;
		}
	}

	private void OnTeleportFXFlashCallback()
	{
		if (mTeleporting==true)
		{
			if (mTeleportingPB != null)
			{
				mTeleportingPB.setVisibility(false);
			}

			mTeleportTimer = FadeTime * 2;
			mTeleported = true;
		}
	}
	
	void OnScreenFadeOutCompleted(object userData)
	{
		PlayerBase pb = userData as PlayerBase;
		if (pb != null)
		{
			// userData is the PlayerBase passed to ScreenFadeOut in TriggerTeleport.
			pb.warpToLocation(TeleportLocation.transform.position, TeleportLocation.transform.rotation);
			pb.setVisibility(true);
			
			// reset the current camera box in case the player isn't warping back to where they came
			CameraBox.SetCurrentCameraBox(TeleportLocation.transform.position);
			PlayerController.SnapCameraImmediate();
		}
		GameSingletons.GetInstance().GetUIManager().ScreenFadeIn(FadeTime, FadeInStartColor, FadeInEndColor, null, null);
		GameManager.GetInstance().GetGameInput().EnableInput(true);
	}

	void OnDrawGizmosSelected()
	{
		// Draws a line in the editor from the teleporter to its destination while it is selected.
		if (TeleportLocation != null)
		{
			Gizmos.color = UnityEngine.Color.red;
			Gizmos.DrawLine(transform.position, TeleportLocation.transform.position);
		}
	}

}
