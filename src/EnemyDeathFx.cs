/*
 * Death effect that, once spawn is called, sends a few trail effects away from the hit, slows them
 * each frame, and after TrailDuration stops their particles and destroys them and itself a second
 * later.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyDeathFx : MonoBehaviour
{
	public float TrailDuration = 2.0f;
	public float TrailSpeed = 10.0f;
	public GameObject TrailFx;
	public int MinTrails = 1;
	public int MaxTrails = 3;
	
	public class Trail
	{
		public GameObject mFx;
		public Vector3 mVel;
		public float mfSpeed;
	}
	
	private List<Trail> mTrails = new List<Trail>();
	
	private float mfTimer;
	private Vector3 mVel;
	
	public void spawn(Vector3 pos, Vector3 hitDir)
	{
		// Integer Random.Range excludes the max, so the defaults 1 and 3 give one or two trails.
		int num = UnityEngine.Random.Range(MinTrails, MaxTrails);
		for(int i = 0; i < num; ++i)
		{
			Trail t = new Trail();
			t.mFx = Utils.spawnOneShotPrefab(TrailFx, pos, 0.0f);
			// Each trail heads opposite the hit, turned up to 30 degrees either way about the
			// vertical axis.
			t.mVel = Quaternion.Euler(0.0f, UnityEngine.Random.Range(-30.0f, 30.0f), 0.0f) * -hitDir;
			t.mfSpeed = (UnityEngine.Random.Range(0.9f, 1.1f) * TrailSpeed);
			mTrails.Add(t);
		}
		
		mfTimer = TrailDuration;
		SoundBank.playRandomSound2d(pos, 58, 61);
	}
	
	void Update()
	{
		bool bKill = false;
		mfTimer -= Time.deltaTime;
		if(mfTimer <= 0.0f)
		{
			bKill = true;
		}
		
		Vector3 pos = transform.localPosition + (mVel* Time.deltaTime * TrailSpeed);
		mVel *= 0.93f;
		transform.localPosition = pos;
		
		foreach(Trail t in mTrails)
		{
			pos = t.mFx.transform.localPosition + (t.mVel * Time.deltaTime * t.mfSpeed);
			// Damping is per frame, so the slowdown depends on frame rate.
			t.mVel *= 0.95f;
			t.mFx.transform.localPosition = pos;
			if(bKill)
			{
				ParticleSystem sys = t.mFx.GetComponent<ParticleSystem>();
				if(sys != null)
				{
					sys.Stop();
				}
				
				Destroy(t.mFx, 1.0f);
			}
		}
		
		if(bKill)
		{
			mTrails.Clear();
			ParticleSystem mysys = GetComponent<ParticleSystem>();
			if(mysys != null)
			{
				mysys.Stop();
			}
			
			Destroy(gameObject, 1);
		}
	
	}
}
