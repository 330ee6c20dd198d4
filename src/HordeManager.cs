/*
 * Caps how many horde objects are alive at once. The first HordeManager to start becomes the
 * static instance that spawners consult through canSpawn and registerHorde. Every two seconds
 * Update drops destroyed or inactive objects and recounts, so between refreshes a deactivated
 * object still counts toward the cap. With no manager, canSpawn always allows spawning and
 * registrations are dropped.
 */
using UnityEngine;
using System.Collections.Generic;

public class HordeManager : MonoBehaviour
{
	public string HordeName;
	
	public int ConcurrentMaxPopulation = 30; // should match number of spawn points within prefab

	public string KillThemAllEvent;
	
	private int miCurPopulation;
	
	private List<HordeSpawner> mSpawners = new List<HordeSpawner>();
	// list of populated horde gameObjects
	private List<GameObject> mHordes = new List<GameObject>();

	private const float kActiveObjectsRefreshDelay = 2.0f;
	private float mfActiveObjectsRefreshTimer = 0;

	void Start()
	{
		if (string.IsNullOrEmpty(HordeName))
		{
			HordeName = gameObject.name;
		}
		gameObject.name = HordeName;
		
		// Later managers keep running but never take over the static instance, even after the
		// first one is destroyed.
		if (sHordeManager == null)
		{
			sHordeManager = this;
		}

		miCurPopulation = 0;
	}

	void OnDestroy()
	{
		mSpawners.Clear();
		if (sHordeManager == this)
		{
			sHordeManager = null;
		}
	}

	void Update()
	{
		// The timer starts at 0 and keeps falling while the list is empty, so the first Update
		// after a registration prunes at once.
		mfActiveObjectsRefreshTimer -= Time.deltaTime;
		if (mfActiveObjectsRefreshTimer <= 0 && mHordes.Count > 0)
		{
			for (int i = mHordes.Count - 1; i >= 0; i--)
			{
				GameObject go = mHordes[i];
				if (go == null || !go.activeInHierarchy)
				{
					mHordes.RemoveAt(i);
				}
			}
			miCurPopulation = mHordes.Count;
			mfActiveObjectsRefreshTimer = kActiveObjectsRefreshDelay;
		}
	}

	private static HordeManager sHordeManager = null;

	public static void registerHordeSpawner(HordeSpawner spawner)
	{
		if (sHordeManager != null)
		{
			spawner.setKillThemAllEvent(sHordeManager.KillThemAllEvent);
		}
	}
	
	public static void registerHorde(GameObject obj)
	{
		if (sHordeManager != null)
		{
			sHordeManager.mHordes.Add(obj);
			sHordeManager.miCurPopulation = sHordeManager.mHordes.Count;
		}
	}

	public static bool canSpawn()
	{
		if(sHordeManager != null)
		{
			// With a cap of 30 and 30 registered objects, spawning stays blocked until a refresh
			// removes inactive ones.
			if(sHordeManager.miCurPopulation < sHordeManager.ConcurrentMaxPopulation)
			{
				return true;
			}

			return false;
		}
		return true;
	}
}
