/*
 * Generic enemy behaviour for derived enemy classes: health, damage flash, activation, targeting,
 * death and a priority task queue, with the server or a single-player game deciding and
 * ClientServer carrying state to clients. Tasks come from SetTask locally or from RemoteSetTask
 * rebuilding one from a task ID and seed, and both pass through InternalSetTask. Activation on a
 * client is reported to the server, or held until the connection's message queue runs. Destroy
 * only marks the object; Update removes it on its next run and also restores materials after a hit
 * flash.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

// EnemyBase is a super class for all enemies
// NOTE: it's not an abstract class, will be used as a generic enemy character
public class EnemyBase : Triggerable, IRemoteDeathSync, ITargetableByPlayer
{
	private const float kWalkSpeed = 3.6f; // in unity unit/second
	public const float kSlotReserveDistanceSq = 100.0f;
	/// <summary>
	/// Used when the target has no Collider.
	/// </summary>
	public const float kDefaultTargetRadius = 1.5f;
	
	public GameObject mAppearFxPrefab;
	
	/// <summary>
	/// Start scales this by GlobalData.enemyHealthMultiplier for objects on the Enemy layer,
	/// truncating: 4 at 1.3 gives 5, then copies it to miMaxHealth.
	/// </summary>
	public int miHealth = 4;
	public List<Pickup.ItemDrop> mItemDrops = new List<Pickup.ItemDrop>();
	public List<Pickup.ItemDropSlotMachine> mItemDropSlotMachines = new List<Pickup.ItemDropSlotMachine>();
	[HideInInspector]
	public int miMaxHealth;
	[HideInInspector]
	public bool mbWillBeEnabledByActivator;
	[HideInInspector]
	public bool mbEnabledByActivator;
	[HideInInspector]
	public GameObject mAttackerGO = null;
	[HideInInspector]
	public GameObject mAttackOwnerGO = null;
	[HideInInspector]
	public HitBox mDamageHitBox = null; // for player attacked
	
	[HideInInspector]
	public bool mbHitReactPushBack = false;
	[HideInInspector]
	public Vector3 mHitReactPushBackDir;
	
	private EnemyController mEnemyController;
	
	protected NetworkView mNetworkView;
	
	private PlingController mPlingController;
	private TextPlingController mTextPlingController;
	
	private bool mDestroyNextFrame = false;
	
	/// <summary>
	/// InternalSetTask empties this and puts the winning task first; runCurrentTask advances
	/// mCurTask, not the queue.
	/// </summary>
	protected LinkedList<Task> mTaskQueue = new LinkedList<Task>();
	protected Task mCurTask;
	
	protected Transform mCurTargetTransform;
	protected float mfCurTargetRadius;
	
	protected bool mIsDead = false;
	
	/// <summary>
	/// Static, so all enemies share one flash material loaded by the first Start.
	/// </summary>
	private static Material mFlashMaterial;
	
	private static ClientServer mClientServer;
	
	public bool mHitflashAffectUnskinned = false;
	
	/// <summary>
	/// Snapshot taken in Start and put back when the flash timer runs out.
	/// </summary>
	private Dictionary<GameObject,List<Material>> mOriginalMaterials = new Dictionary<GameObject, List<Material>>();
	private float mFlashTimer;
	
	
    /// <summary>
    /// Ends with SetActive on the current state so that, on a client, this enemy's activation is
    /// reported to the server.
    /// </summary>
    public virtual void Start()
    {
        if (mFlashMaterial == null)
        {
            mFlashMaterial = Resources.Load("Prefabs/Characters/HitDamageRedFlashMat") as Material;
        }
        mOriginalMaterials.Clear();
        Utils.saveMaterialsOffRenderers(gameObject, mOriginalMaterials, !mHitflashAffectUnskinned);

		if(mClientServer == null)
		{
			mClientServer = GameSingletons.GetInstance().GetClientServer();
			Utils.Assert(mClientServer != null, "Couldn't find ClientServer.  Order of execution problem?");
		}
		
		mNetworkView = gameObject.GetComponent<NetworkView>();
		
		mPlingController = gameObject.GetComponent<PlingController>();
		mTextPlingController = gameObject.GetComponent<TextPlingController>();

        // Increase enemy health based on user config
        if (gameObject.layer == LayerMask.NameToLayer("Enemy"))
        {
            miHealth = (int)(miHealth * GlobalData.enemyHealthMultiplier);            
        }

        miMaxHealth = miHealth;
		
		SetActive(gameObject.activeSelf);
	}

    /// <summary>
    /// View IDs of enemies activated on a client while its network message queue was paused;
    /// OnConnectedToServer sends them and empties the list.
    /// </summary>
    private static List<NetworkViewID> mPreConnectionNPCs = new List<NetworkViewID>();
    public static void ClearPreConnections()
    {
        mPreConnectionNPCs.Clear();
    }
    public static void OnConnectedToServer()
    {
        if (Network.peerType == NetworkPeerType.Client)
        {
            foreach (NetworkViewID viewID in mPreConnectionNPCs)
            {
                GetClientServer().NPCClientSetActivate(viewID, true);
            }
            ClearPreConnections();
        }
    }
	
	public virtual void Update ()
	{
		if(mFlashTimer > 0)
		{
			mFlashTimer -= Time.deltaTime;
			if(mFlashTimer <= 0)
			{
				Utils.loadMaterialsOffRenderers(gameObject, mOriginalMaterials, !mHitflashAffectUnskinned);
			}
		}
		
		if(mDestroyNextFrame)
		{
			Destroy(transform.gameObject);
		}
	}

	// Called by remotely to sync task run by other peers
	public virtual void RemoteSetTask(int taskID, int randomSeed, Transform targetT, byte[] taskParamStream)
	{
		string targetName = string.Empty;
		if(targetT != null)
		{
			targetName = targetT.gameObject.name;
		}
		// GetTask must be overridden to build the task for this ID; the sender's seed, target and
		// state are applied before InternalSetTask's priority check.
		Task newTask = GetTask(taskID);
		
		// Init data with what's been synced
		newTask.SetRandomSeed(randomSeed);
		newTask.SetTargetTransform(targetT);
		newTask.SetTaskStateFromStream(taskParamStream);
		
		InternalSetTask(newTask);
	}

	// Called by the server only to set a task
	protected virtual void SetTask (Task t)
	{
		// Ignored on a client unless the task ID is 1. The seed is seconds times 1000 plus
		// milliseconds, 0 to 59999; at 12.345 s it is 12345.
		bool isServer = false;
		if(Network.peerType == NetworkPeerType.Server || Network.peerType == NetworkPeerType.Disconnected)
		{
			isServer = true;
		}
		else if(t.GetTaskID() == 1)
		{
			// Sometimes client can be in a state where its the only one in the game
			// allow client to update tasks instead
			isServer = true;
		}
		
		if(isServer)
		{			
			int randomSeed = DateTime.Now.Second * 1000 + DateTime.Now.Millisecond;
			t.SetRandomSeed(randomSeed);
			
			InternalSetTask(t);
		}
	}
	
	/// <summary>
	/// A task wins if there is no current task or its priority is at least the current one's, so
	/// ties replace. The current task is aborted and the queue emptied, dropping any waiting task
	/// whatever its priority; a losing task is discarded.
	/// </summary>
	protected virtual void InternalSetTask(Task t)
	{
		if(mCurTask == null || (mCurTask != null && t.GetPriority() >= mCurTask.GetPriority()))
		{
			if(mCurTask != null)
			{
				mCurTask.abort();
				mCurTask = null;
			}

			// Add the new task so it'll take over
			mTaskQueue.Clear();
			mTaskQueue.AddFirst(t);
		}
	}
	
	/// <summary>
	/// Sends view ID, task ID, position, seed, the target's network GUID (empty with no target) and
	/// task state; does nothing without a NetworkView or task.
	/// </summary>
	protected virtual void syncTaskWithClients(Task task)
	{
		if (mNetworkView != null && task != null)
		{
			// Get the network ID of the target
			string targetID = string.Empty;
			Transform target = task.GetTargetTransform();
			
			if(target != null)
			{
				targetID = PlayerManager.GetInstance().GetNetworkGUIDByTransform(target);
			}
			
			GetClientServer().NPCServerCurrentState(mNetworkView.viewID, task.GetTaskID(), transform.position, task.GetRandomSeed(), targetID, task.GetTaskState());
		}
	}
	
	protected virtual void abortCurrentTask()
	{
		if (mCurTask != null)
		{
			mCurTask.abort();
			mCurTask = null;
		}
	}

	protected virtual bool canAbortCurrentTask()
	{
		if (mCurTask != null)
		{
			return mCurTask.canAbort();
		}
		return true; // no task in progress, can pick up next task
	}
	
	protected virtual void runCurrentTask()
	{
		if (mCurTask != null)
		{
			mCurTask.update();
			
			if (mCurTask.done())
			{
				mCurTask = null;
			}
		}
	}
	
	protected virtual bool hasValidTask()
	{
		if (mTaskQueue.Count > 0 || mCurTask != null)
		{
			return true;
		}
		return false;
	}

    /// <summary>
    /// The base version asserts and returns null, so every derived class that receives remote tasks
    /// must override it.
    /// </summary>
    protected virtual Task GetTask(int state)
    {
        Utils.Assert(false, "GetTask not overridden");
        return null;
    }
	

	/// <summary>
	/// On a client whose message queue is stopped, the view ID is added to or removed from the
	/// pre-connection list instead of being sent; on a server or offline only the GameObject
	/// changes. mNetworkView is fetched here if Start has not cached it yet.
	/// </summary>
	public void SetActive (bool toggle)
	{
		gameObject.SetActive (toggle);

        if (mNetworkView == null)
        {
            mNetworkView = gameObject.GetComponent<NetworkView>();
        }

        bool bPreConnect = false;
        if (Network.peerType == NetworkPeerType.Client)
        {
            if (!Network.isMessageQueueRunning)
            {
                bPreConnect = true;
            }
            else
            {
                GetClientServer().NPCClientSetActivate(mNetworkView.viewID, toggle);
            }
        }
        if (bPreConnect)
        {
            if (toggle)
            {
                mPreConnectionNPCs.Add(mNetworkView.viewID);
            }
            else
            {
                mPreConnectionNPCs.Remove(mNetworkView.viewID);
            }
        }		
	}

	protected static ClientServer GetClientServer()
    {
		return mClientServer;
	}
	
	public EnemyController GetEnemyController ()
	{
		return mEnemyController;
	}
	
	/// <summary>
	/// Current over max health, e.g. 3 of 4 gives 0.75; before Start sets miMaxHealth this divides
	/// by zero.
	/// </summary>
	public float GetHealthPercentage()
	{
		return ((float)miHealth) / ((float)miMaxHealth);
	}
	
	public virtual bool IsDead()
	{
		return miHealth <= 0 ? true : false;
	}
	
    public virtual bool IsTargetable()
    {
        return true;
    }
	
	public void playAppearFx()
	{
		if(mAppearFxPrefab != null)
		{
			Vector3 pos = transform.position;
			pos.y += 4.0f;
			GameObject vfxGo = Utils.spawnOneShotPrefab(mAppearFxPrefab, pos, 3.0f);
		}
	}
	
	public bool WaitToBeEnabledByActivator()
	{
		return mbWillBeEnabledByActivator;
	}
	
	public virtual void WillBeEnabledByActivator()
	{
		mbWillBeEnabledByActivator = true;
	}

	public virtual void EnabledByActivator()
	{
		SetActive(true);
		mbEnabledByActivator = true;
	}
	
	public virtual void DisabledByActivator()
	{
		SetActive(false);
	}
	
	public void EnablePling(bool toggle)
	{
		if(mPlingController != null) 
		{
			mPlingController.Toggle(toggle);
		}
			
	}

    public void DestroyPling()
    {
        if (mPlingController != null)
        {
            mPlingController.Destroy();
        }
    }

	public void ShowTextPling(string text)
	{
		if(mTextPlingController != null)
		{
			mTextPlingController.ShowText(text);
		}
	}
	
	/// <summary>
	/// Only reports the death through ClientServer when there is a NetworkView; it does not call
	/// RemoteDie or die.
	/// </summary>
	public void Die (Vector3 dir, Vector3 attackerPos, Weapon.eType weaponType, ClientServer.RemoteClassType classType)
	{
        if (mNetworkView != null)
        {
            GetClientServer().NPCServerDie(mNetworkView.viewID, dir, attackerPos, weaponType, classType);
        }
	}
	
	public void RemoteDestroy()
	{
		Destroy();
	}
	
	/// <summary>
	/// The GameObject is removed by Update on its next run, not here; only the server tells
	/// ClientServer.
	/// </summary>
	public void Destroy ()
	{
		DestroyPling();
		
		if(Network.peerType == NetworkPeerType.Server && mNetworkView != null)
		{
			GetClientServer().NPCServerDestroy(mNetworkView.viewID);
		}
		
		mDestroyNextFrame = true;
	}
	
	protected bool IsDestroyed()
	{
		bool result = true;
		return mDestroyNextFrame == result;
	}
	
	public void RemoteSetCurTargetTransform(Transform t)
	{
		internalSetTargetTransform(t);
	}
	
	/// <summary>
	/// Runs only on a server or offline. A target with no player GUID is sent as an empty string.
	/// </summary>
	public void SetTargetTransformServer(Transform t)
	{
		if(Network.peerType == NetworkPeerType.Server || Network.peerType == NetworkPeerType.Disconnected)
		{
			internalSetTargetTransform(t);
			
			// Sync to clients
			string guid = PlayerManager.GetInstance().GetNetworkGUIDByTransform(t);
			if(string.IsNullOrEmpty(guid))
			{
				guid = string.Empty;
			}
			
			if(mNetworkView != null)
			{
				GetClientServer().NPCServerCurTargetTransform(mNetworkView.viewID, guid);
			}
		}
	}
	
	/// <summary>
	/// The radius is recomputed only when the target changes to a non-null one; clearing the target
	/// keeps the old radius.
	/// </summary>
	protected void internalSetTargetTransform(Transform t)
	{
		if(mCurTargetTransform != t)
		{
			mCurTargetTransform = t;
			if(t != null)
			{
                mfCurTargetRadius = getCurrentTargetRadius();
			}
		}
	}
    /// <summary>
    /// Larger horizontal half-extent of the collider's bounds, ignoring height: extents (0.5, 2,
    /// 1.2) give 1.2.
    /// </summary>
    private float getCurrentTargetRadius()
    {
        Collider c = mCurTargetTransform.GetComponent<Collider>();
        if (c != null)
        {
            return Mathf.Max(c.bounds.extents.x, c.bounds.extents.z);
        }
        return kDefaultTargetRadius;
    }
	
	/// <summary>
	/// Zeroes health so IsDead is true, then runs the overridable die only once.
	/// </summary>
	public void RemoteDie (Vector3 dir, Vector3 attackerPos, Weapon.eType weaponType)
	{
		if(!mIsDead)
		{
			mIsDead = true;
			miHealth = 0;			
			die(dir, attackerPos, weaponType);
		}
	}

    protected virtual void die(Vector3 dir, Vector3 attackerPos, Weapon.eType weaponType) { }

    protected bool isFlashingOnDamage()
    {
        return mFlashTimer > 0;
    }

    /// <summary>
    /// Swaps in the red material for 0.075 s; each new hit restarts the timer, and dead enemies do
    /// not flash.
    /// </summary>
    protected void flashMaterialOnDamage()
    {
        if (!IsDead())
        {
            mFlashTimer = 0.075f;
            Utils.setMaterialOnAllRenderers(gameObject, mFlashMaterial, !mHitflashAffectUnskinned);
        }
    }

	protected virtual void OnTriggerEnter(Collider other) { }

	public bool IsInPushBackStun()
	{
		return mbHitReactPushBack;
	}
	
	public Vector3 GetHitReactPushBackDir()
	{
		return mHitReactPushBackDir;
	}
	
	public virtual void StopPushBack()
	{
		if(mbHitReactPushBack)
		{
			mbHitReactPushBack = false;
		}
	}

    public override NetworkView GetNetworkView()
    {
        return mNetworkView;
    }
}
