/*
 * Spawns Prefab at its own position every SpawnDelay seconds as a one-shot that lasts
 * PrefabLifetime, optionally copying the owner's facing and scale. A positive MaxCount limits the
 * number of spawns, a negative one repeats forever, and zero spawns once.
 */
using UnityEngine;

public class PeriodicSpawner : MonoBehaviour
{
	public GameObject Prefab;
	public float PrefabLifetime;
	public float SpawnDelay;
	public int MaxCount;
	public bool FaceOwnerDirection;
	public bool UseOwnerScale;
	
	private Transform mOwner;
	private float mfTimer;
	
	public void setOwner( Transform owner )
	{
		mOwner = owner;
	}
	
	void Start()
	{
		mfTimer = SpawnDelay;
		
		if ( mOwner == null )
		{
			mOwner = transform;
		}
	}
	
	void Update()
	{
		// A timer at or below zero is the stopped state, so a SpawnDelay of zero or less never
		// spawns.
		if ( mfTimer > 0.0f && Prefab != null )
		{
			mfTimer -= Time.deltaTime;
			
			if ( mfTimer <= 0.0f )
			{
				GameObject go = Utils.spawnOneShotPrefab( Prefab, transform.position, Vector3.zero, PrefabLifetime );
				if ( go != null && mOwner != null )
				{
					if ( FaceOwnerDirection )
					{
						go.transform.localRotation = Quaternion.LookRotation( mOwner.forward, Vector3.up );
					}
					if ( UseOwnerScale )
					{
						go.transform.localScale = mOwner.localScale;
					}
				}
				// Trace with MaxCount 3: after the three spawns it drops 2, 1, 0, and at 0 the
				// timer is not reset, so spawning stops.
				if ( MaxCount > 0 )
				{
					MaxCount --;
					if ( MaxCount > 0 )
					{
						mfTimer = SpawnDelay;
					}
				}
				else if ( MaxCount < 0 )
				{
					mfTimer = SpawnDelay;
				}
			}
		}
	}
};
