/*
 * Spawns Count copies of a prefab one at a time, DelayBetweenObjects apart, and moves each one
 * every frame on a path around the position this component had in Start. Each object keeps its own
 * angles, radii, timeout and random speed factor in a SwirlObject. updateObjects advances these
 * values, and computePosition turns angles and radii into an x/z offset, which it passes back
 * through the shared mTempPosition field. Objects whose timeout runs out are removed, and once
 * none are left and none remain to spawn, AutoDestruct tears down this object too.
 */
using UnityEngine;
using System.Collections.Generic;




public class Swirl : MonoBehaviour
{
    public bool	AutoDestruct = true;
    public GameObject SwirlObjectPrefab;
    public int Count;
    public float DelayBetweenObjects;
    public float	XAngularVelocity;
    public float	ZAngularVelocity;
    public float	XStartRadius;
    public float	XEndRadius;
    public float	ZStartRadius;
    public float	ZEndRadius;
    public float	XRadiusDuration;
    public float	ZRadiusDuration;
    public float	YVelocity;
    public float TimeOut;
    public float MinVariance;
    public float MaxVariance;
    public float StartAngleMin;
    public float StartAngleMax;
    public bool IgnorePause;
	
	float mfTimer;
	List<SwirlObject> mObjects = new List<SwirlObject>();

	Vector3 mTempPosition;
	/// <summary>
	/// Captured once in Start, so moving this object later does not move the path.
	/// </summary>
	Vector3 mCenter;
	float mfSpawnTimer;
    Vector3 mDeltaRadius;
 	int miToSpawn;
    float mfYDelta;

    void Start()
    {
        miToSpawn = Count;
        mfTimer = TimeOut;
        mCenter = transform.position;
        mfSpawnTimer = 0;
        // Per-second radius change; a zero duration keeps the radius constant. Example: start 1, end 3,
        // duration 2 gives 1 per second.
        mDeltaRadius.x = XRadiusDuration != 0f ? (XEndRadius - XStartRadius) / XRadiusDuration : 0f;
        mDeltaRadius.z = ZRadiusDuration != 0f ? (ZEndRadius - ZStartRadius) / ZRadiusDuration : 0f;
    }

	void Update()
	{
        float deltaTime;
        if ( IgnorePause)
            deltaTime = Time.unscaledDeltaTime;
        else
            deltaTime = Time.deltaTime;

		// Spawns on the first frame at which the timer is at or below zero, then reloads it; with
		// a delay of 0.5 and Count 3, objects appear at roughly 0, 0.5 and 1 second.
		if(mfSpawnTimer <= 0)
		{
            if (miToSpawn > 0)
            {
                spawnObject();
                mfSpawnTimer = DelayBetweenObjects;
                miToSpawn--;
            }            
		}
		else
        {
            mfSpawnTimer -= deltaTime;
        }
         

		updateObjects(deltaTime);
	}

	void OnDestroy()
	{
		for(int i = mObjects.Count - 1; i >= 0; i --)
		{
			SwirlObject o = mObjects[i];
			if(o.mObject != null)
			{
                ParticleSystem ps = o.mObject.GetComponent<ParticleSystem>();
                if(ps != null)
                {
                    ps.enableEmission = false;
                    Destroy(o.mObject, 5f);
                }
                else
                {
                    Destroy(o.mObject);
                }
			}				
		}
		
		mObjects.Clear();
	}

	void updateObjects(float deltaTime)
	{
		// Walks backward so that RemoveAt on an expired entry does not skip the next one.
		for(int i = mObjects.Count - 1; i >= 0; i --)
		{
			SwirlObject o = mObjects[i];
            o.mRadius += o.mRadiusDelta * deltaTime * o.mfJitterValue;
            o.mSpinAngle.x += XAngularVelocity * deltaTime * o.mfJitterValue;
            o.mSpinAngle.z += ZAngularVelocity * deltaTime * o.mfJitterValue;
            o.mfTimeOut -= deltaTime;
            if (o.mfTimeOut <= 0)
            {
                // Particle emitters stop emitting and are destroyed five seconds later so
                // particles already out can fade; anything else is destroyed at once.
                ParticleSystem ps = o.mObject.GetComponent<ParticleSystem>();
                if (ps != null)
                {
                    ps.enableEmission = false;
                    Destroy(o.mObject, 5f);
                }
                else
                {
                    Destroy(o.mObject);
                }
                
                mObjects.RemoveAt(i);
            }
            else
            {            

                // Only y accumulates between frames; x and z are rebuilt from the center, angles
                // and radii each time.
                float ySave = o.mObject.transform.position.y;
                computePosition(o.mSpinAngle.x, o.mSpinAngle.z, o.mRadius.x, o.mRadius.z, mCenter);
                mTempPosition.y = ySave + YVelocity * deltaTime * o.mfJitterValue;
                o.mObject.transform.localPosition = mTempPosition;
            }
		}

        if(mObjects.Count == 0 && miToSpawn <= 0 && AutoDestruct)
        {
            ParticleSystem ps = gameObject.GetComponent<ParticleSystem>();
            if(ps != null)
            {
                ps.enableEmission = false;
            }
            Destroy(gameObject, 5f);
        }
	}
		
	void spawnObject()
	{
		SwirlObject o = new SwirlObject();
        o.mRadius.Set(XStartRadius, 0, ZStartRadius);
        o.mRadiusDelta = mDeltaRadius;
        // Angles are in degrees, since computePosition converts them; x and z draw their start
        // angles independently.
        o.mSpinAngle.Set(Random.Range(StartAngleMin, StartAngleMax), 0, Random.Range(StartAngleMin, StartAngleMax));
        computePosition(o.mSpinAngle.x, o.mSpinAngle.z, XStartRadius, ZStartRadius, mCenter);

		o.mObject = Utils.spawnOneShotPrefab(SwirlObjectPrefab, mTempPosition, 0);
		Utils.fixWorldSpaceParticleSystems(o.mObject);	
        o.mObject.SetActive(true);
        o.mfTimeOut = TimeOut;

        // Jitter scales radius growth, spin and rise speed together; with both variances at zero
        // every object moves at the base rates.
        if (MinVariance > 0 || MaxVariance > 0)
            o.mfJitterValue = Random.Range(MinVariance, MaxVariance);
        else
            o.mfJitterValue = 1.0f;

		mObjects.Add(o);
	}

    class SwirlObject
    {
        public Vector3 mSpinAngle;
        public Vector3 mRadius;
        public Vector3 mRadiusDelta;
        public GameObject mObject;
        public float mfTimeOut;
        public float mfJitterValue;
    };

    /// <summary>
    /// Example: angle 90 and radius 2 on both axes give center.x + 2 and center.z + 0, since sin 90
    /// is 1 and cos 90 is 0; equal angles and radii trace a circle.
    /// </summary>
    void computePosition(float xangle, float zangle, float xrad, float zrad, Vector3 center)
    {
        mTempPosition.x = center.x + xrad * Mathf.Sin(xangle * Mathf.PI / 180.0f);
        mTempPosition.y = center.y;
        mTempPosition.z = center.z + zrad * Mathf.Cos(zangle * Mathf.PI / 180.0f);
    }

    public void stopAll()
    {
        for (int i = mObjects.Count - 1; i >= 0; i--)
        {
            SwirlObject o = mObjects[i];
            Utils.softKillFx(o.mObject, 1f);
        }

        mObjects.Clear();
        // Resetting the counters makes Update start spawning a fresh set of Count objects on the
        // next frame.
        miToSpawn = Count;
        mfTimer = TimeOut;
        mfSpawnTimer = 0f;
    }
}
