/*
 * Runs a ring-of-fire effect. Start finds three named child particle systems and a Swirl, builds a
 * legacy clip that sweeps the flame's shape arc from 0 to 360 degrees over CircleCompleteTime, and
 * turns the jet off. After that time, Update enables the Swirl and shortens its spawn delay. Once
 * the delay reaches the minimum, the jet fires, unless StopLargeFire has been called.
 */
using UnityEngine;

public class FireCircle : MonoBehaviour {

    public float CircleCompleteTime = 1f;
    public float MinSwirlSpawnRate = 0.1f;
    public float SwirlSpawnRateChange = 0.1f;
    public bool SlowAndGrand;

    bool mLargeFireOn = true;

    ParticleSystem mMainFire;
    ParticleSystem mSparkFire;
    ParticleSystem mJetFire;
    Swirl mSwirl;

    float mTimer;

	// Use this for initialization
	void Start () {

		mMainFire = Utils.findChildRecurse(gameObject, "flame").GetComponent<ParticleSystem>();
		mSparkFire = Utils.findChildRecurse(gameObject, "fire_hit_spark").GetComponent<ParticleSystem>();
		mJetFire =  Utils.findChildRecurse(gameObject, "fire_jet").GetComponent<ParticleSystem>();
		mSwirl = gameObject.GetComponent<Swirl>();

        Animation mainrot = mMainFire.GetComponent<Animation>();
        AnimationCurve ac = AnimationCurve.Linear(0f, 0f, CircleCompleteTime, 360f);

        AnimationClip anim =new AnimationClip();
        anim.legacy = true;
        // An empty path binds the curve to the animated object itself.
        anim.SetCurve("",typeof(ParticleSystem), "ShapeModule.arc", ac);
        mainrot.AddClip(anim, "Circle");
        mainrot.Play("Circle");

		if(SlowAndGrand)
			mSwirl.enabled = false;

		mJetFire.enableEmission = false;
	}

    public void StopLargeFire()
    {
        mJetFire.enableEmission = false;
        mLargeFireOn = false;
    }
	
	// Update is called once per frame
	void Update () {

        // With CircleCompleteTime 2, the spark turns 180 degrees per second, one full turn per
        // circle.
        mSparkFire.gameObject.transform.localEulerAngles += new Vector3(0,0,360f / CircleCompleteTime) * Time.deltaTime;

        mTimer += Time.deltaTime;

        if (mTimer > CircleCompleteTime)
        {
            mSparkFire.loop = false;
            mSwirl.enabled = true;

            // The delay drops by SwirlSpawnRateChange per second, so 0.1 takes 1 second to shorten
            // it by 0.1.
            mSwirl.DelayBetweenObjects -= SwirlSpawnRateChange * Time.deltaTime;
            if (mSwirl.DelayBetweenObjects <= MinSwirlSpawnRate && mLargeFireOn)
            {
                mJetFire.enableEmission = true;
                mSwirl.DelayBetweenObjects = MinSwirlSpawnRate;

            }

            // Without SlowAndGrand the delay is pinned at the minimum every frame. With a positive
            // rate change, the next frame's decrement then reaches the minimum and turns the jet
            // on.
            if (!SlowAndGrand)
                mSwirl.DelayBetweenObjects = MinSwirlSpawnRate;
        }

	}
}
