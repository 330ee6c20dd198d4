/*
 * Spawns one prefab at its own position and rotation, either at Start or when its Event fires,
 * after StartDelay seconds. Optional overrides are copied onto the new object's LogicCore, the
 * object is reported to a SpawnController, and the spawner then removes its listener and destroys
 * itself, so each spawner spawns at most once.
 */
using UnityEngine;
using System;
using static Pickup;

public class Spawner : MonoBehaviour, IEventListener
{
	public enum eSpawnType
	{
		Sequential,
		Simultaneous,
	}
	
	public bool spawnAutomatically = false;
	public string Event;
	public GameObject SpawnObject;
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
	private SpawnController mController;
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
		// spawnAutomatically takes precedence, and Event is then not listened for here, although
		// setEvent can still register it.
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
		// The countdown starts from StartDelay; spawn sets mbDie, so the destroy block below runs
		// in the same frame as the spawn.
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

	public void setController( SpawnController controller )
	{
        mController = controller;
	}
	
	public void startSpawn()
	{
		mbSpawn = true;
		mfTimer = StartDelay;
	}
	
	/// <summary>
	/// Marks the spawner for removal on the next Update without spawning anything.
	/// </summary>
	public void skipSpawn()
	{
		mbDie = true;
	}
	
	/// <summary>
	/// Also registers the listener, so a name set here works without spawnAutomatically.
	/// </summary>
	public void setEvent(string eventName)
	{
		Event = eventName;
		EventManager.GetInstance().AddListener(Event, this);
	}
	
	public void setReturnToSpawnData(Transform t, GameObject go, string e)
	{
		mSpawnControllerPoint = t;
		mReturnToSpawnPrefab = go;
		mReturnEventOnDeath = e;
	}
	
	#region Spawning
	
	private void spawn(System.Object userData)
	{
		GameObject gameObjectToSpawn = SpawnObject;
		spawnObject(gameObjectToSpawn);
		
		mbSpawn = false;
		mbDie = true;
	}
	
	private void spawnObject(GameObject prefab)
	{
        if (prefab != null)
		{
			GameObject spawnedInstance = Utils.spawnOneShotPrefab(prefab, transform.position, 0.0f);
			// The prefab needs a LogicCore whenever any override below applies, since core is used
			// without a null check.
			LogicSystem.LogicCore core = spawnedInstance.GetComponent<LogicSystem.LogicCore>();
			spawnedInstance.name = name + "_Spawned";
			spawnedInstance.transform.localEulerAngles = transform.localEulerAngles;
			
			if (mSpawnControllerPoint != null)
			{
				core.setSpawnControllerTransform(mSpawnControllerPoint, mReturnToSpawnPrefab, mReturnEventOnDeath);
			}
			
			// The -1 defaults, and zero, leave the prefab's own values; only positive overrides
			// are applied. Drop lists replace the prefab's lists only when non-empty.
			if (miHealth > 0)
			{
				core.miHealth = miHealth;
			}
			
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
			
			if (mController != null)
			{
				mController.registerSpawnedObject(spawnedInstance);
			}

			if (mNetworkView != null)
			{
				NetworkView spawnedView = spawnedInstance.GetComponent(typeof(NetworkView)) as NetworkView;
				if (spawnedView != null)
				{
					// The spawned object takes this spawner's viewID, so lookups made through
					// GetNetworkView refer to the same id.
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
