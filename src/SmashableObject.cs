/*
 * Gives a scene object health that drops each time a player-projectile hit box enters its trigger.
 * A hit that leaves health above zero plays a shake, effects and debris. A hit that empties it
 * runs the break-apart path, which fires triggers and an event, spawns drops and destroys the
 * object. With mSyncOnServer set, only a server or disconnected peer decides death and reports it
 * through the ClientServer, and other peers receive it through RemoteDie. SetActive mirrors
 * activation to clients, parking view IDs in a static list while the server's message queue is
 * paused; OnConnectedToServer replays and clears that list.
 */
using UnityEngine;
using System.Collections.Generic;

public class SmashableObject : MonoBehaviour, IRemoteDeathSync
{
	/// <summary>
	/// Spawned as pickups at the break position by Pickup.SpawnPickups.
	/// </summary>
	public Pickup.ItemDrop[] mItemDrops;
	/// <summary>
	/// Each entry is pulled once in die through Pickup.PullSlots; die reads Length without a null
	/// check, so this must be assigned (an empty array gives no pulls).
	/// </summary>
	public Pickup.ItemDropSlotMachine[] mItemDropSlotMachines;
	/// <summary>
	/// Lowered by each hit's damage; a hit that leaves it at zero or below is lethal, except on a
	/// synced client.
	/// </summary>
	public int miHealth;
	public GameObject mHitFxPrefab;
	public GameObject mDeathFxPrefab;
	public GameObject mDebrisPrefab;
	public Transform mCustomTargetPos;
	public bool mbShake;
	/// <summary>
	/// Degrees added to the sine phase every frame while shaking, not scaled by time; at 10 a full
	/// cycle takes 36 frames.
	/// </summary>
	public float mfShakeFrequency = 10.0f;
	/// <summary>
	/// Peak offset per axis from mStartPos; the default moves only x and z.
	/// </summary>
	public Vector3 mShakeAmplitude = new Vector3(0.08f, 0, 0.08f);
	public Triggerable[] mTriggerOnBreak;
	public string mEventOnBreak;
	/// <summary>
	/// When set, only a server or disconnected peer may kill the object, and the server also
	/// activates it on its first Update.
	/// </summary>
	public bool mSyncOnServer;
	
	// Internal
	private float mfShakeDuration;
	/// <summary>
	/// Phase in degrees, reset to 0 on each hit and kept within 0–360.
	/// </summary>
	private float mfShakeAngle;
	/// <summary>
	/// Local position from Start; each shake frame offsets from it rather than from the current
	/// position, so offsets never accumulate.
	/// </summary>
	private Vector3 mStartPos;
	private NetworkView mNetworkView;
	/// <summary>
	/// Makes the server-side activation in Update happen only once.
	/// </summary>
	private bool mActive;
	
	/// <summary>
	/// Shared by every instance and filled by the first Start that finds it null; GetClientServer
	/// returns null before that.
	/// </summary>
	private static ClientServer mClientServer;
	
	// Static
	private static List<NetworkViewID> mPreConnectionNPCs = new List<NetworkViewID>();
	
	// Use this for initialization
	void Start()
	{
		mStartPos = transform.localPosition;
		
		// Cached here, but SetActive fetches it again if it runs on an object whose Start has not
		// run yet.
		mNetworkView = gameObject.GetComponent<NetworkView>();
		
		if (mClientServer == null)
		{
			mClientServer = GameSingletons.GetInstance().GetClientServer();
			Utils.Assert(mClientServer != null, "Couldn't find ClientServer.  Order of execution problem?");
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		// Goes through SetActive rather than just setting the flag, so the activation is also sent
		// to clients, or parked until connection.
		if (mSyncOnServer && Network.peerType == NetworkPeerType.Server && !mActive)
		{
			mActive = true;
			SetActive(true);
		}
		
		if (mfShakeDuration > 0.0f)
		{
			// Clamping at zero makes the outer test fail on the next frame, which ends the shake.
			mfShakeDuration -= Time.deltaTime;
			if (mfShakeDuration < 0.0f)
			{
				mfShakeDuration = 0.0f;
			}
			
			mfShakeAngle += mfShakeFrequency;
			if (mfShakeAngle > 360.0f)
			{
				mfShakeAngle -= 360.0f;
			}

			// Example: at angle 90 the offset is 1, so x becomes mStartPos.x + 0.08 with the
			// default amplitude; at 270 it is mStartPos.x − 0.08.
			float fPosOffset = Mathf.Sin(Mathf.Deg2Rad * mfShakeAngle);
			Vector3 pos;
			pos.x = mStartPos.x + mShakeAmplitude.x * fPosOffset;
			pos.y = mStartPos.y + mShakeAmplitude.y * fPosOffset;
			pos.z = mStartPos.z + mShakeAmplitude.z * fPosOffset;

			transform.localPosition = pos;
		}
	}
	
	void OnTriggerEnter(Collider other)
	{
		if (!gameObject.activeSelf)
		{
			return; // can't hit if you're inactive!
		}

		// Only colliders on the player-projectile layer that carry a HitBox do damage; anything
		// else is ignored.
		if (other.gameObject.layer == ObjectLayer.kPlayerProjectile)
		{
			HitBox hitbox = other.gameObject.GetComponent<HitBox>();
			if (hitbox != null)
			{
				miHealth -= hitbox.GetDamage();
				
				if (mSyncOnServer)
				{
					bool bDie = false;
					// A connected client never sets bDie, so it only plays hit reactions even when
					// its local health reaches zero; its death comes later through RemoteDie.
					if (Network.peerType == NetworkPeerType.Disconnected || Network.peerType == NetworkPeerType.Server)
					{
						if (miHealth <= 0)
						{
							bDie = true;
						}
					}

					if (bDie)
					{
						// die calls Destroy before the report below, but Destroy takes effect at
						// the end of the frame, so mNetworkView.viewID can still be read.
						die(hitbox.GetDir());
						
						// send deets for server
						GameSingletons.GetInstance().GetClientServer().NPCServerDie(mNetworkView.viewID, hitbox.GetDir(), Vector3.zero, Weapon.eType.kNone, ClientServer.RemoteClassType.kSmashableObject);
					}
					else
					{
						hitReact(hitbox.GetDir());
					}
				}
				else
				{
					if (miHealth <= 0)
					{
						die(hitbox.GetDir());
					}
					else
					{
						hitReact(hitbox.GetDir());
					}
				}
			}
		}
	}
	
	void OnCollisionEnter(Collision other)
	{
	}
	
	/// <summary>
	/// Places the hit effect two units above the local position, restarts the shake for a random
	/// 0.25–0.5 s, throws two debris pieces along dir and plays one of sounds 198–199.
	/// </summary>
	private void hitReact(Vector3 dir)
	{
		Vector3 pos = transform.localPosition;
		pos.y += 2.0f;
		if (mHitFxPrefab != null)
		{
			Utils.spawnOneShotPrefab(mHitFxPrefab, pos, 2.0f);
		}
		
		if (mbShake)
		{
			mfShakeDuration = Random.Range(0.25f, 0.5f);
			mfShakeAngle = 0.0f;
		}
		
		if(mDebrisPrefab != null)
		{
			Vector3 vel = Vector3.zero;
			vel.Set(1.0f, 1.0f, 1.0f);
			Utils.spawnDebris(mDebrisPrefab, pos, 2, 0.2f, 0.4f, 10.0f, 20.0f, 0.0f, 1.0f, dir, 5.0f, vel);
		}
		
		SoundBank.playRandomSound(transform.position, 198, 199, Random.Range(0.5f, 0.7f), false);
	}

	/// <summary>
	/// Entry point for a death decided on another peer; health is zeroed so this object's state
	/// matches that death.
	/// </summary>
	public void RemoteDie(Vector3 dir, Vector3 attackerPos, Weapon.eType weaponType)
	{
		miHealth = 0;
		
		die(dir);
	}
	
	/// <summary>
	/// Runs in this order: break triggers, the named event, death effect and destroy, pickups,
	/// slot-machine pulls, four debris pieces and two random sounds. Everything from the destroy
	/// onward still runs in this frame because the destroy is deferred.
	/// </summary>
	private void die(Vector3 dir)
	{
		if (mTriggerOnBreak != null)
		{
			foreach (Triggerable item in mTriggerOnBreak)
			{
				item.OnTriggerSwitchEnter();
			}
		}

		if (!string.IsNullOrEmpty(mEventOnBreak))
		{
			EventManager.GetInstance().TriggerEvent(mEventOnBreak, null);
		}
		
		Vector3 pos = transform.localPosition;
		pos.y += 2.0f;
		
		if (mDeathFxPrefab != null)
		{
			Utils.spawnOneShotPrefab(mDeathFxPrefab, pos, 5.0f);
		}

		Destroy(transform.gameObject);

        Pickup.SpawnPickups(mItemDrops, pos, Quaternion.identity);
		// With no local player, the slot machines are pulled with null stats data.
		PlayerBase localPlayer = PlayerManager.GetInstance().GetLocalPlayerBase();
		StatAttribute.AggregateData aggregateStatsData = null;
		if( localPlayer != null )
		{
			aggregateStatsData = localPlayer.GetAggregateStatsData();
		}

		int iNumItemSlotMachines = mItemDropSlotMachines.Length;
		for (int i = 0; i < iNumItemSlotMachines; ++i)
		{
			Pickup.PullSlots(mItemDropSlotMachines[i], pos, aggregateStatsData);
		}
		
		if(mDebrisPrefab != null)
		{
			Vector3 vel = Vector3.zero;
			vel.Set(1.0f, 1.0f, 1.0f);
			Utils.spawnDebris(mDebrisPrefab, pos, 4, 0.2f, 0.6f, 10.0f, 20.0f, 0.0f, 1.0f, dir, 5.0f, vel);
		}
		
		SoundBank.playRandomSound(transform.position, 198, 199, Random.Range(0.5f, 0.7f), false);
		SoundBank.playRandomSound(transform.position, 202, 204, Random.Range(0.7f, 1f), false);
	}
	
	#region Activator State Changes
	/// <summary>
	/// Keeps the object hidden until the activator later calls EnabledByActivator.
	/// </summary>
	public virtual void WillBeEnabledByActivator()
	{
		SetActive(false);
	}
	public virtual void EnabledByActivator()
	{
		SetActive(true);
	}
	public virtual void DisabledByActivator()
	{
		SetActive(false);
	}
	#endregion	
	
	/// <summary>
	/// Always toggles the GameObject locally. Only a server sends the change: immediately when its
	/// message queue runs, or by recording the view ID while the queue is paused.
	/// </summary>
	public void SetActive(bool toggle)
	{
		gameObject.SetActive(toggle);

		if (mNetworkView == null)
		{
			// Fetched here because an object that starts inactive has not run Start, so the cached
			// view can still be null.
			mNetworkView = gameObject.GetComponent<NetworkView>();
		}

		bool bPreConnection = false;
		if (Network.peerType == NetworkPeerType.Server)
		{
			if (!Network.isMessageQueueRunning)
			{
				bPreConnection = true;
			}
			else
			{
				GetClientServer().NPCClientSetActivate(mNetworkView.viewID, toggle);
			}
		}
		
		if (bPreConnection)
		{
			if (toggle)
			{
				// List.Add keeps duplicates and Remove drops only the first match, so two
				// activations while paused need two deactivations to clear the entry.
				mPreConnectionNPCs.Add(mNetworkView.viewID);
			}
			else
			{
				mPreConnectionNPCs.Remove(mNetworkView.viewID);
			}
		}
	}
	
	public static void ClearPreConnections()
	{
		Debug.Log("ClearPreConnections\n");
		mPreConnectionNPCs.Clear();
	}
	
	/// <summary>
	/// On the server, every view ID still parked is sent as active, and then the list is emptied so
	/// none is sent twice.
	/// </summary>
	public static void OnConnectedToServer()
	{
		if (Network.peerType == NetworkPeerType.Server)
		{
			foreach (NetworkViewID viewId in mPreConnectionNPCs)
			{
				GetClientServer().NPCClientSetActivate(viewId, true);
			}

			ClearPreConnections();
		}
	}
	
	protected static ClientServer GetClientServer()
	{
		return mClientServer;
	}
}
