/*
 * A single-shot spawner whose prefab is picked by SpawnObjectNameIndex from a fixed table of
 * resource paths instead of a direct reference. It starts automatically or waits for its Event,
 * often a name given by SpawnPullDownController, then counts down StartDelay. It then loads and
 * instantiates the chosen prefab, copies overrides to its LogicCore, reports it to the controller,
 * and destroys itself in the same frame. The controller can also start or skip it directly.
 */
using UnityEngine;
using System;
using static Pickup;

public class SpawnerPullDown : MonoBehaviour, IEventListener
{
	public enum eSpawnType
	{
		Sequential,
		Simultaneous,
	}
	
	public bool spawnAutomatically = false;
	public string Event;
	public string SpawnObjectName = null;
	/// <summary>
	/// Index into sSpawnerPrefabs; it must lie in 0 to 17, because spawn indexes the table without
	/// a bounds check.
	/// </summary>
	public int SpawnObjectNameIndex = 0;
	
	/// <summary>
	/// Display names for each index. All four static tables have 18 entries in the same order, so
	/// adding or removing one means changing all four at the same position.
	/// </summary>
	public static string[] sPullDownNames = new string[]{
			"Deprecated Asura Mid Boss", 
			"Basic Melee Asura", 
			"Fire Dungeon Basic Bow",
			"Fire Dungeon Basic Sword",
			"Fire Dungeon Special Bow",
			"Fire Dungeon Special Sword",
			"Flying Asura",
			"Heavy Asura",
			"Lava Monster",
			"Lava Monster Claw Attacker",
			"Fire Dungeon Conjuror",
			"Fire Dungeon Horde Guard",
			"Basic Asura Sword",
			"Buffalo Asura",
			"Special Asura Flier",
			"Tree Sage",
			"Tree Slug",
			"Sage Asura"
	};
	
	// Please keep in order of above string array
	private static string[] sSpawnerPrefabs = new string[]{
			"Prefabs/Characters/Asura_Mid_Boss",
			"Prefabs/Characters/basic_asura_walker_melee",
			"Prefabs/Characters/fire_dungeon_guard_basic_bow",
			"Prefabs/Characters/fire_dungeon_guard_basic_sword",
			"Prefabs/Characters/fire_dungeon_guard_special_bow",
			"Prefabs/Characters/fire_dungeon_guard_special_sword",
			"Prefabs/Characters/basic_asura_flier",
			"Prefabs/Characters/heavy_asura_normal",
			"Prefabs/Characters/lava_monster",
			"Prefabs/Characters/lava_monster_claw_attacker",
			"Prefabs/Characters/fire_dungeon_guard_conjuror",
			"Prefabs/Characters/fire_dungeon_horde_guard",
			"Prefabs/Characters/basic_asura_walker_sword",
			"Prefabs/Characters/buffalo_asura",
			"Prefabs/Characters/special_asura_flier",
			"Prefabs/Characters/tree_sage",
			"Prefabs/Characters/tree_slug",
			"Prefabs/Characters/sage_asura"
	};
	
	/// <summary>
	/// Model prefab paths, indexed like sPullDownNames.
	/// </summary>
	private static string[] sEditorSpawnerModelPrefabs = new string[]{
			"Prefabs/Characters/Spawners/SpawnerPullDownModels/Asura_Mid_Boss",
			"Prefabs/Characters/Spawners/SpawnerPullDownModels/basic_asura_walker_melee",
			"Prefabs/Characters/Spawners/SpawnerPullDownModels/fire_dungeon_guard_basic_bow",
			"Prefabs/Characters/Spawners/SpawnerPullDownModels/fire_dungeon_guard_basic_sword",
			"Prefabs/Characters/Spawners/SpawnerPullDownModels/fire_dungeon_guard_special_bow",
			"Prefabs/Characters/Spawners/SpawnerPullDownModels/fire_dungeon_guard_special_sword",
			"Prefabs/Characters/Spawners/SpawnerPullDownModels/basic_asura_flier",
			"Prefabs/Characters/Spawners/SpawnerPullDownModels/heavy_asura_normal",
			"Prefabs/Characters/Spawners/SpawnerPullDownModels/lava_monster",
			"Prefabs/Characters/Spawners/SpawnerPullDownModels/lava_monster_claw_attacker",
			"Prefabs/Characters/Spawners/SpawnerPullDownModels/fire_dungeon_guard_conjuror",
			"Prefabs/Characters/Spawners/SpawnerPullDownModels/fire_dungeon_horde_guard",
			"Prefabs/Characters/Spawners/SpawnerPullDownModels/basic_asura_sword",
			"Prefabs/Characters/Spawners/SpawnerPullDownModels/buffalo_asura",
			"Prefabs/Characters/Spawners/SpawnerPullDownModels/special_asura_flier",
			"Prefabs/Characters/Spawners/SpawnerPullDownModels/tree_sage",
			"Prefabs/Characters/Spawners/SpawnerPullDownModels/tree_slug",
			"Prefabs/Characters/Spawners/SpawnerPullDownModels/sage_asura"
	};
	
	/// <summary>
	/// Per-index offsets: 3 units up on Y for some entries, zero for the rest.
	/// </summary>
	private static Vector3[] sSpawnerOffsetsPrefabs = new Vector3[]{
			Vector3.zero,
			Vector3.zero,
			new Vector3(0f, 3f, 0f),
			new Vector3(0f, 3f, 0f),
			new Vector3(0f, 3f, 0f),
			new Vector3(0f, 3f, 0f),
			Vector3.zero,
			Vector3.zero,
			Vector3.zero,
			Vector3.zero,
			new Vector3(0f, 3f, 0f),
			new Vector3(0f, 3f, 0f),
			Vector3.zero,
			Vector3.zero,
			new Vector3(0f, 3f, 0f),
			Vector3.zero,
			Vector3.zero,
			new Vector3(0f, 3f, 0f),
	};
	
	public float StartDelay;
	public ItemDrop[] mItemDrops;
	public ItemDropSlotMachine[] mItemDropSlotMachines;
	public string mEventOnDeath;
	
	public int miHealth = -1;
	public float mfAttackBehaviorRadius = -1.0f;
	public float mfIdleBehaviorRadius = -1.0f;
	public float mfScale = -1.0f;
	
	public string mIntroBehavior;
	
	// RUNTIME REFERENCES
	//
	private SpawnPullDownController mController;
	private int miNextIndexToSpawn = 0;
	private float mfTimer = 0.0f;				// used for improved simultaneous spawn type
	private bool mbDie = false;
	private bool mbSpawn = false;
	
	private Transform mSpawnControllerPoint;
	private GameObject mReturnToSpawnPrefab;
	private string mReturnEventOnDeath;
	private NetworkView	mNetworkView;

	void Start()
	{
		mNetworkView = GetComponent(typeof(NetworkView)) as NetworkView;
		if (spawnAutomatically)
		{
			startSpawn();
		}
		else if (Event != null && Event.Length > 0)
		{
			EventManager.GetInstance().AddListener(Event, this);
		}

		for (int i = this.transform.childCount - 1; i >= 0; --i)
		{
			Destroy(this.transform.GetChild(i).gameObject);
		}
	}
	 
	void Update()
	{
		// When the timer expires, spawn also sets mbDie, so listener removal and destruction
		// follow in the same frame and each instance spawns at most once.
		if (mbSpawn)
		{
			mfTimer -= Time.deltaTime;
			if (mfTimer <= 0.0f)
			{
				mfTimer = StartDelay;
				spawn(null);
			}
		}
		
		if (mbDie)
		{
			EventManager.GetInstance().RemoveListener(Event, this);
			Destroy(gameObject);
			
			mbDie = false;
		}
	}
	
	#region IEventListener

	/// <summary>
	/// A repeat of the event before the timer runs out restarts the countdown at StartDelay.
	/// </summary>
	public void OnEvent(string eventString, string userData)
	{
        if (eventString == Event)
		{
			mfTimer = StartDelay;
			mbSpawn = true;
		}
	}

	#endregion

	/// <summary>
	/// Called by SpawnPullDownController.Start for every entry, so each creature is reported back
	/// through registerSpawnedObject.
	/// </summary>
	public void setController( SpawnPullDownController controller )
	{
        mController = controller;
	}
	
	/// <summary>
	/// Used for direct starts by the controller and by network replay; StartDelay still elapses
	/// before spawning.
	/// </summary>
	public void startSpawn()
	{
		mbSpawn = true;
		mfTimer = StartDelay;
	}
	
	/// <summary>
	/// Used when the server reports this entry's creature destroyed; the spawner removes itself on
	/// the next Update without spawning.
	/// </summary>
	public void skipSpawn()
	{
		mbDie = true;
	}
	
	/// <summary>
	/// The controller calls this only for entries with no Event of their own. It registers the
	/// listener at once, so a projectile whose death event has this name starts the countdown.
	/// </summary>
	public void setEvent(string eventName)
	{
		Event = eventName;
		EventManager.GetInstance().AddListener(Event, this);
	}
	
	/// <summary>
	/// Stored for the spawned LogicCore; spawnObject applies it only when the transform is
	/// non-null.
	/// </summary>
	public void setReturnToSpawnData(Transform t, GameObject go, string e)
	{
		mSpawnControllerPoint = t;
		mReturnToSpawnPrefab = go;
		mReturnEventOnDeath = e;
	}
	
	#region Spawning
	
	private void spawn(System.Object userData)
	{
		// Resources.Load returns null for a missing path; spawnObject then does nothing, but the
		// spawner still marks itself to die.
		GameObject gameObjectToSpawn = Resources.Load(sSpawnerPrefabs[SpawnObjectNameIndex]) as GameObject;
		spawnObject(gameObjectToSpawn);
		
		mbSpawn = false;
		mbDie = true;
	}
	
	private void spawnObject(GameObject prefab)
	{
        if (prefab != null)
		{
			GameObject spawnedInstance = Utils.spawnOneShotPrefab(prefab, transform.position, 0.0f);
			// The loaded prefab needs a LogicCore whenever any override below applies, since core
			// is used without a null check.
			LogicSystem.LogicCore core = spawnedInstance.GetComponent<LogicSystem.LogicCore>();
			spawnedInstance.name = name + "_Spawned";
			spawnedInstance.transform.localEulerAngles = transform.localEulerAngles;
			
			if (mSpawnControllerPoint != null)
			{
				core.setSpawnControllerTransform(mSpawnControllerPoint, mReturnToSpawnPrefab, mReturnEventOnDeath);
			}
			
			// The -1 defaults, and zero, keep the prefab's values; only positive overrides are
			// written.
			if (miHealth > 0)
			{
				core.miHealth = miHealth;
			}
			
			// Drop lists replace the prefab's own lists only when this spawner supplies a
			// non-empty array.
			if (mItemDrops != null && mItemDrops.Length > 0)
			{
				core.mItemDrops.Clear();
				foreach (ItemDrop itemDrop in mItemDrops)
				{
					core.mItemDrops.Add(itemDrop);
				}
			}

			if (mItemDropSlotMachines != null && mItemDropSlotMachines.Length > 0)
			{
				core.mItemDropSlotMachines.Clear();
				foreach (ItemDropSlotMachine itemDropSlotMachine in mItemDropSlotMachines)
				{
					core.mItemDropSlotMachines.Add(itemDropSlotMachine);
				}
			}
			
			if (mfAttackBehaviorRadius > 0.0f)
			{
				core.setAttackBehaviorRadius(mfAttackBehaviorRadius);
			}

			if (mfIdleBehaviorRadius > 0.0f)
			{
				core.setIdleBehaviorRadius(mfIdleBehaviorRadius);
			}

			if (mfScale > 0.0f)
			{
				core.mfScale = mfScale;
			}
			
			if (mEventOnDeath != null && mEventOnDeath.Length > 0)
			{
				core.mEventOnDeath = mEventOnDeath;
			}
			
			if (!String.IsNullOrEmpty(mIntroBehavior))
			{
				core.setInitialIntroBehavior(mIntroBehavior);
			}
			
			// Registration adds the creature to the controller's active list and arms its pruning
			// timer; without a controller, the creature is not tracked for wave completion.
			if (mController != null)
			{
				mController.registerSpawnedObject(spawnedInstance);
			}

			if (mNetworkView != null)
			{
				NetworkView spawnedView = spawnedInstance.GetComponent(typeof(NetworkView)) as NetworkView;
				if (spawnedView != null)
				{
					// The spawned creature takes this spawner's viewID, the same id the controller
					// passes to ClientIsNPCDestroyedOnServer through GetNetworkView.
					spawnedView.viewID = mNetworkView.viewID;
				}
			}
			
		}
    }
    #endregion
    
    public NetworkView GetNetworkView()
    {
		return mNetworkView;
    }
    
}
