using UnityEngine;
using System.Collections.Generic;
using LogicSystem;

/// <summary>
/// Lets a horde enemy summon its kind. Once started, it spawns HordePrefab every SpawnInterval
/// seconds at random points around the spawn position while it may: the horde manager's population
/// cap and this spawner's own caps (members alive at once, and in all) both have room. Every member
/// is registered with the horde manager, and dies when the manager's kill-them-all event fires.
/// </summary>
public class HordeSpawner : MonoBehaviour
{
	private const float kNavMeshSampleDistance = 5.0f;

	public GameObject HordePrefab;
	public float SpawnInterval = 0.5f;
	public int MaxAliveSpawns = 5;		// members of this spawner alive at once
	public int MaxTotalSpawns = 0;		// 0 or less: no limit

	private List<GameObject> mSpawnedInstances = new List<GameObject>();
	private int miTotalSpawned = 0;
	private bool mbSpawning = false;
	private float mfSpawnTimer = 0.0f;
	private Vector3 mSpawnPosition;
	private float mfSpawnRadius = 0.0f;
	private string mKillThemAllEvent;

	void Start()
	{
		mSpawnPosition = transform.position;
		HordeManager.registerHordeSpawner(this);
	}

	void Update()
	{
		pruneDeadInstances();

		if (!mbSpawning)
		{
			return;
		}

		mfSpawnTimer -= Time.deltaTime;
		if (mfSpawnTimer <= 0.0f)
		{
			if (canSpawn())
			{
				spawnOne();
			}
			mfSpawnTimer = SpawnInterval;
		}
	}

	public bool canSpawn()
	{
		if (HordePrefab == null)
		{
			return false;
		}

		pruneDeadInstances();
		if (mSpawnedInstances.Count >= MaxAliveSpawns)
		{
			return false;
		}
		if (MaxTotalSpawns > 0 && miTotalSpawned >= MaxTotalSpawns)
		{
			return false;
		}
		return HordeManager.canSpawn();
	}

	/// <summary>
	/// New members appear within radius of pos.
	/// </summary>
	public void setSpawnPosition(Vector3 pos, float radius)
	{
		mSpawnPosition = pos;
		mfSpawnRadius = Mathf.Max(0.0f, radius);
	}

	/// <summary>
	/// Safe to call every frame: the first call spawns at once, later calls keep the pace.
	/// </summary>
	public void startSpawning()
	{
		if (!mbSpawning)
		{
			mbSpawning = true;
			mfSpawnTimer = 0.0f;
		}
	}

	public void stopSpawning()
	{
		mbSpawning = false;
	}

	public void destroyAllSpawnedInstances()
	{
		foreach (GameObject go in mSpawnedInstances)
		{
			if (go != null)
			{
				GameObject.Destroy(go);
			}
		}
		mSpawnedInstances.Clear();
	}

	/// <summary>
	/// Members already alive and those spawned later all die when eventName fires.
	/// </summary>
	public void setKillThemAllEvent(string eventName)
	{
		mKillThemAllEvent = eventName;
		foreach (GameObject go in mSpawnedInstances)
		{
			listenForKillThemAll(go);
		}
	}

	private void spawnOne()
	{
		Vector3 pos = mSpawnPosition;
		if (mfSpawnRadius > 0.0f)
		{
			pos = Utils.randomPointAroundCenterXZ(mSpawnPosition, mfSpawnRadius);
		}

		NavMeshHit hit;
		if (NavMesh.SamplePosition(pos, out hit, kNavMeshSampleDistance, GameSingletons.GetInstance().GetWalkableMask()))
		{
			pos = hit.position;
		}

		GameObject go = Utils.spawnOneShotPrefab(HordePrefab, pos, 0.0f);
		go.name = name + "_Horde";
		go.transform.rotation = transform.rotation;

		mSpawnedInstances.Add(go);
		miTotalSpawned++;
		HordeManager.registerHorde(go);
		listenForKillThemAll(go);
	}

	private void listenForKillThemAll(GameObject go)
	{
		if (go == null || string.IsNullOrEmpty(mKillThemAllEvent))
		{
			return;
		}
		LogicCore core = go.GetComponent<LogicCore>();
		if (core != null && core.getDieNowEvent() != mKillThemAllEvent)
		{
			core.setDieNowEvent(mKillThemAllEvent, false);
		}
	}

	/// <summary>
	/// Destroyed or deactivated members no longer count.
	/// </summary>
	private void pruneDeadInstances()
	{
		for (int i = mSpawnedInstances.Count - 1; i >= 0; i--)
		{
			GameObject go = mSpawnedInstances[i];
			if (go == null || !go.activeInHierarchy)
			{
				mSpawnedInstances.RemoveAt(i);
			}
		}
	}
}
