/*
 * Plays a random footstep sound at set points of a looping animator state, once per foot per loop.
 */
using UnityEngine;

public class Footsteps : MonoBehaviour
{
	public float LeftFootTime = 0.0f;
	public float RightFootTime = 0.0f;
	public bool LeftFootSound = true;
	public bool RightFootSound = true;
	public string AnimationStateName;
	public string[] Sounds;

	Animator mAnimComponent = null;
	int miStateHash;

	bool mbTriggerLeft = false;
	bool mbTriggerRight = false;

	int miLastLoop = 0;

	void Start()
	{
		miStateHash = Animator.StringToHash(AnimationStateName);
		mAnimComponent = transform.gameObject.GetComponent<Animator>();
		mbTriggerLeft = true;
		mbTriggerRight = true;
		miLastLoop = 0;
	}

	void Update()
	{
		AnimatorStateInfo stateInfo = mAnimComponent.GetCurrentAnimatorStateInfo(0);
		// fullPathHash matches only when AnimationStateName is the full path of the state on layer
		// 0.
		if (stateInfo.fullPathHash == miStateHash)
		{
			float t = stateInfo.normalizedTime;
			// A normalizedTime of 2.3 means loop 2 at 30 percent; a new loop number re-arms both
			// feet.
			int looping = (int)t;
			t -= looping;
			if (looping > miLastLoop)
			{
				miLastLoop = looping;
				mbTriggerLeft = true;
				mbTriggerRight = true;
			}
			if (LeftFootSound)
			{
				if (t >= LeftFootTime && mbTriggerLeft)
				{
					int sound = Random.Range(0, Sounds.Length);
					SoundBank.playSound(transform.position, Sounds[sound], 1.0f, 550.0f, false, true);
					mbTriggerLeft = false;
				}
			}
			if (RightFootSound)
			{
				if (t >= RightFootTime && mbTriggerRight)
				{
					int sound = Random.Range(0, Sounds.Length);
					SoundBank.playSound(transform.position, Sounds[sound], 1.0f, 550.0f, false, true);
					mbTriggerRight = false;
				}
			}
		}
		else
		{
			// Leaving the state re-arms both feet and resets the loop count, so the next entry
			// starts fresh.
			miLastLoop = 0;
			mbTriggerLeft = true;
			mbTriggerRight = true;
		}
	}
}
