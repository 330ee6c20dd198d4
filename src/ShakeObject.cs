/*
 * Shakes mGameObject about its starting local position for mfShakeDuration seconds. The offset is
 * mShakeAmplitude times the sine of an angle that advances mfShakeFrequency degrees per frame.
 * Shaking starts from mbStartShaking, from startShaking, or from the named event, and startShaking
 * also plays a random sound.
 */
using UnityEngine;

public class ShakeObject : MonoBehaviour, IEventListener 
{
	public GameObject mGameObject;
	public Vector3 mShakeAmplitude = new Vector3(0.08f, 0, 0.08f);
	public float mfShakeFrequency = 10;
	public bool mbStartShaking;
	public float mfShakeDuration;
	
	float mfShakeAngle;
	float mfShakeCounter;
	Vector3 mStartPos;
	public string mEventToStartShaking;
	
	public string mShakeSound;
	public int miNumSounds = 1;
	public float mfRange = -1;


	// Use this for initialization
	void Start () 
	{
		if (mGameObject == null)
		{
			mGameObject = gameObject; 
		}
		mStartPos = mGameObject.transform.localPosition;
		
		mfShakeCounter = mfShakeDuration;
		
		if (mEventToStartShaking != null && mEventToStartShaking.Length > 0)
		{
			EventManager.GetInstance().AddListener(mEventToStartShaking, this);
		}
		return;

	}

    public void OnEvent(string eventString, System.String userData)
    {
        // Unity's == reports a destroyed component as null, so a call that reaches a destroyed
        // instance unregisters it.
        if (this == null)
        {
            EventManager.GetInstance().RemoveListener(mEventToStartShaking, this);
            return;
        }

        if (eventString == mEventToStartShaking)
        {
            startShaking();
        }
    }
	
	// Update is called once per frame
	void Update () 
	{
		if (mbStartShaking && mfShakeCounter > 0)
		{
			mfShakeCounter-= Time.deltaTime;
			// Resetting the counter and the flag lets the next start run a full duration again; a
			// duration of 0 never shakes.
			if (mfShakeCounter < 0)
			{
				mfShakeCounter = mfShakeDuration;
				mbStartShaking = false;
			}
			
			// The angle advances per frame, not per second: a frequency of 10 gives one sine cycle
			// every 36 frames.
			mfShakeAngle += mfShakeFrequency;
			if (mfShakeAngle > 360)
			{
				mfShakeAngle -= 360;
			}
			
			float sinAngle = Mathf.Sin(Mathf.Deg2Rad * mfShakeAngle);
			
			Vector3 p;
			p.x = mStartPos.x + mShakeAmplitude.x * sinAngle;
			p.y = mStartPos.y + mShakeAmplitude.y * sinAngle;			
			p.z = mStartPos.z + mShakeAmplitude.z * sinAngle;
			mGameObject.transform.localPosition = p;
		}

	}
	
	public void startShaking()
	{
		mbStartShaking = true;
		
		if(mShakeSound != null && mShakeSound.Length > 0)
		{
            SoundBank.playRandomSound(transform.position, mShakeSound, miNumSounds, 1.0f, mfRange);
		}
	}

}
