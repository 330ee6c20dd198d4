/*
 * A damageable switch that shows one of several stage objects and advances them as player
 * projectiles hit it. Each hit moves forward one stage at once and sets a ceiling stage from the
 * total damage taken. Update then steps forward one more stage each time the current stage's
 * animation ends, until it reaches that ceiling. Reaching the last stage fires TriggerEventOnEnd
 * and disables the collider.
 */
using UnityEngine;

public class ActivatorSwitch : MonoBehaviour, ITargetableByPlayer
{
	public GameObject[] Stages; 
	public int OpenedByHealth;
	public string TriggerEventOnEnd;
	public PlingController PlingController;

	private int mCurrentStageIndex;
	private int mMaxStageIndex;
	private bool mFinished;
	private int mCurrentHealth;
	private BoxCollider mBoxCollider;
	private NetworkView mNetworkView;

	// Use this for initialization
	void Start ()
	{
		mCurrentHealth = OpenedByHealth;
		mNetworkView = this.gameObject.GetComponent<NetworkView> ();
		mBoxCollider = this.gameObject.GetComponent<BoxCollider>();
		if (PlingController != null)
		{
			PlingController.Toggle (true);
		}
		SyncStage ();
	}

	public bool IsDead ()
	{
		return mCurrentHealth <= 0;
	}
	public bool IsTargetable()
	{
		return true;
	}

	void Update()
	{
		if (!Utils.IsAnimationPlayingRecurse (Stages [mCurrentStageIndex]) && mMaxStageIndex > mCurrentStageIndex &&
		    mMaxStageIndex != mCurrentStageIndex) 
		{
			mCurrentStageIndex++;
			SyncStage ();
		}
	}

	void OnTriggerEnter(Collider other)
	{
		if (!mFinished && OpenedByHealth > 0)
		{
			int lyr = other.gameObject.layer;
			if (lyr == ObjectLayer.kPlayerProjectile)
			{
				mCurrentStageIndex++;
				SyncStage ();

				var hb = other.gameObject.GetComponent<HitBox> ();
				int damage = hb.GetDamage () + DebugCheats.addToPlayerDamage;
				mCurrentHealth -= damage;

				// With OpenedByHealth 100 and 5 stages, stepSize is 25, so after 60 damage the
				// ceiling is 60/25 = 2, capped at the last stage index.
				int stepSize = (OpenedByHealth)/(Stages.Length - 1);
				mMaxStageIndex = (OpenedByHealth - mCurrentHealth)/stepSize;
				mMaxStageIndex = Mathf.Min(mMaxStageIndex, Stages.Length - 1);
			}
		}
	}

	private void SyncStage()
	{
		if (!mFinished) 
		{	
			// Every stage is hidden before only the current one is shown and its animation
			// restarted.
			foreach (GameObject stage in Stages) 
			{
				stage.SetActive (false);
			}

			// Clamps here because both a hit and Update increment the index without bounds checks.
			if (mCurrentStageIndex >= Stages.Length) 
			{
				mCurrentStageIndex = Stages.Length-1;
			}
			Stages [mCurrentStageIndex].SetActive(true);
			Utils.PlayAnimationRecurse (Stages [mCurrentStageIndex]);
			if (mCurrentStageIndex == Stages.Length - 1) 
			{
				mFinished = true;
				EventManager.GetInstance ().TriggerEvent (TriggerEventOnEnd, string.Empty);
				mBoxCollider.enabled = false;
			}
			// The pling effect turned on in Start goes off once the second stage is shown.
			if (PlingController != null && mCurrentStageIndex == 1)
			{
				PlingController.Toggle (false);
			}
		}
	}
}
