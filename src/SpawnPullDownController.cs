/*
 * Runs a sequence of enemy waves as a per-frame state machine. Start binds every SpawnerPullDown
 * entry to this controller, gives unnamed entries generated event names, and picks the first state
 * from the start event and the manual flag. In SpawningWave, each timer expiry calls spawnNext,
 * which either fires a projectile whose death event wakes the entry or starts the entry directly.
 * Spawned creatures report back through registerSpawnedObject. mCurPopulation and
 * mCurrentlyActiveObjects are shared by spawning and by the periodic pruning in
 * updateActiveObjects, whose mbWaveCompleted flag moves WaitingForWaveToDie on to the next wave,
 * to ManualMode, or to Done, where Destroy fires EventOnEnd.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SpawnPullDownController : MonoBehaviour, IEventListener, ISpawnController
{
	#region Inner Classes
	
	//Summary:
	//Container class for a wave data
	[Serializable]
	public class Wave
	{
		/// <summary>
		/// Entries are started in array order, one per spawn timer expiry; Start calls
		/// setController on every entry of every wave.
		/// </summary>
		public SpawnerPullDown[] Entries;
		
		/// <summary>
		/// When set, each entry is woken by a projectile of this prefab fired at the entry's
		/// position instead of being started directly.
		/// </summary>
		public GameObject SpawnerProjectile;
		
		/// <summary>
		/// A new delay is drawn from this range whenever SpawningWave is entered on a first frame,
		/// so spawns in a wave are spaced randomly between the two values.
		/// </summary>
		public float MinDelayBetweenSpawn; //time in seconds
		public float MaxDelayBetweenSpawn; //time in seconds
		
		/// <summary>
		/// The launch angle is drawn per projectile from this range; a drawn value of exactly 0, as
		/// when both ends are 0, fires straight instead of on an arc.
		/// </summary>
		public float MinProjectileFireAngle = 35.0f;//35 degrees fire direction
		public float MaxProjectileFireAngle = 45.0f;
		
		/// <summary>
		/// A pruning pass while waiting completes the wave once mCurPopulation is at or below this
		/// value; with 2, a pass leaving 3 alive keeps waiting and one leaving 2 completes it.
		/// </summary>
		public int NextWaveSpawnThreshold;  // this is the max number of dudes that have to be alive before spawning the next wave.
		/// <summary>
		/// 0 means no cap; otherwise spawnNext returns true without spawning while mCurPopulation
		/// is at this value or above.
		/// </summary>
		public int MaxPopulation;
		/// <summary>
		/// Fired only when the controller advances into this wave outside manual mode, so the first
		/// wave's event is not fired by this class.
		/// </summary>
		public string EventTriggeredOnSpawn;
	}
	#endregion
			
	/// <summary>
	/// Each state id is registered with a handler in Start; ManualMode is entered instead of
	/// SpawningWave whenever mbManualMode is set.
	/// </summary>
	private const int kState_WaitingToStart = 1;
	private const int kState_SpawningWave = 2;
	private const int kState_WaitingForWaveToDie = 3;
	private const int kState_Done = 4;
	private const int kState_ManualMode = 5;
	/// <summary>
	/// Seconds between pruning passes, counted down with Time.deltaTime.
	/// </summary>
	private const float kActiveObjectsRefreshDelay = 2.0f;
	
	//Summary:
	//Before anything starts, should wait for manual command to kick it off
	public bool mbManualMode = false;
	
	//Summary:
	//OnEvent, start spawning
	public string StartEvent;
	
	//Summary:
	//Container for our waves of monsters;
	public Wave[] Waves;
	
	//Fired On Destroy
	public string EventOnEnd;
	
	//The point the projectile will fire from
	public Transform ProjectileSpawnPoint;
	
	public Transform ProjectileReturnPoint;
	/// <summary>
	/// When set, Start gives each default-named entry return data built from ProjectileReturnPoint,
	/// mReturnProjectilPrefab and a per-tower event name, so mEnemyTower must then be assigned.
	/// </summary>
	public bool mbReturnToSpawnerOnDeath;
	public GameObject mReturnProjectilPrefab;
	
	public EnemyTower mEnemyTower;

	public static int s_ControllerNum = 0;
	
	/// <summary>
	/// When non-empty, passed to setDieNowEvent on every registered object that has a LogicCore,
	/// the same name for all of them.
	/// </summary>
	public string EventKillAllSpawnedLogicCore;
	
	// runtime references
	private float mfActiveObjectsRefreshTimer = 0.0f;
	private float mfSpawnTimer = 0.0f;
	/// <summary>
	/// -1 until the first wave is chosen; several methods turn -1 into 0 on first use, and values
	/// at or past Waves.Length mean all waves are done.
	/// </summary>
	private int miCurWave = -1;
	/// <summary>
	/// Index of the next entry in the current wave; rewound to 0 when a wave's entries run out or
	/// moveNextWave is called.
	/// </summary>
	private int miCurObj = 0;
	/// <summary>
	/// Set by a pruning pass, cleared by every spawnNext call that gets past the end-of-waves
	/// check.
	/// </summary>
	private bool mbWaveCompleted = false;
	private float mControllerNum;
	/// <summary>
	/// Event queued on this object's LogicCore and fired when a manual-mode wave or the whole run
	/// completes.
	/// </summary>
	private string mManualWaitEventName;
	/// <summary>
	/// Counts only entries that received a generated event in Start.
	/// </summary>
	private int miTotalCreeps = 0;
	
    //Summary:
	//List of what is currently alive in the level
	private List<GameObject> mCurrentlyActiveObjects = new List<GameObject>();

	private float mCalcPopulationTimer = 0.0f;
	/// <summary>
	/// Raised by each spawnNext that spawns or fires, lowered by pruning; it can run ahead of the
	/// active list, because creatures register only once they appear.
	/// </summary>
	private int mCurPopulation = 0;
	
	private bool mbDestroyed = false;
	/// <summary>
	/// Set by moveNextWave, cleared whenever the manual wait event fires, read through
	/// waveFinished.
	/// </summary>
	private bool mbPreviousWaveFinished = false;
	
	// state machine
	private StateMachine mStateMachine = new StateMachine();
	
	// method definitions
	#region Basic World Update

	void Start()
	{
		mStateMachine.registerStateHandler(kState_WaitingToStart,onStateWaitingToStart);
		mStateMachine.registerStateHandler(kState_WaitingForWaveToDie, onStateWaitingForWaveToDie);
		mStateMachine.registerStateHandler(kState_SpawningWave, onStateSpawningWave);
		mStateMachine.registerStateHandler(kState_Done, onStateDone);
		mStateMachine.registerStateHandler(kState_ManualMode, onManualMode);
		
		// Takes the static counter on SpawnController and post-increments it, so the first
		// controller to start gets 0 and the next gets 1.
		mControllerNum = SpawnController.s_ControllerNum++;
		
		//Setup events
		int iWaveCount = 1;
		// Not reset per wave, so entry numbers run across all waves: with two entries in wave 1, a
		// GameObject named Gate with controller number 0 names its first wave-2 entry
		// "Gate0_w2_s3".
		int iEntriesCount = 1;
		if (Waves != null && Waves.Length > 0)
		{
			foreach (Wave w in Waves)
			{
				foreach (SpawnerPullDown e in w.Entries)
				{
					// Every entry is bound, even one with its own Event, so all of them report
					// spawned objects back here.
					e.setController(this);
					
					//Default assigments
					if (e.Event == null || e.Event.Length == 0)
					{
						e.setEvent( this.gameObject.name + mControllerNum.ToString() + "_w" + iWaveCount.ToString() + "_s" + iEntriesCount.ToString());
						if (mbReturnToSpawnerOnDeath)
						{
							e.setReturnToSpawnData(this.ProjectileReturnPoint, mReturnProjectilPrefab, 
								MakeUniquePerInstance(mEnemyTower, "event_damage_tower_of_evil"));
						}
						miTotalCreeps++;
					}
					iEntriesCount++;
				}
				iWaveCount++;
			}
			
			// A start event takes precedence over the manual flag; ManualMode is then entered
			// later from OnEvent.
			if ( StartEvent != null && StartEvent.Length > 0 )
			{
				//register our start this off event
				EventManager.GetInstance().AddListener(StartEvent, this);
				mStateMachine.changeState(kState_WaitingToStart);
			}
			else if (!mbManualMode)
			{
				mStateMachine.changeState(kState_SpawningWave);
			}
			else
			{
				mStateMachine.changeState(kState_ManualMode);
			}
		}
		else
		{
			// With no waves, the first update goes straight to Done, which calls Destroy and fires
			// EventOnEnd.
			mStateMachine.changeState(kState_Done);
		}
	}
	
    public void Destroy()
	{
		// The flag makes the body run once, so EventOnEnd fires at most once per controller.
		if (!mbDestroyed)
		{
			mbDestroyed = true;
			EventManager.GetInstance().TriggerEvent(EventOnEnd, null);
			EventOnEnd = string.Empty;
			if ( StartEvent != null && StartEvent.Length > 0 )
			{
				EventManager.GetInstance().RemoveListener(StartEvent, this);
			}
			
			// In manual mode the controller stays enabled until the active list is empty, so
			// onStateDone keeps polling through onManualMode; otherwise updates stop at once.
			if (mbManualMode)
			{
				this.updateActiveObjectsManual();
 				if (mCurrentlyActiveObjects.Count == 0)
				{
					LogicSystem.LogicCore core = gameObject.GetComponent<LogicSystem.LogicCore>();
					// Added only if absent, so repeated completions leave a single queue entry.
					if (core.mEventsTriggeredQueue.Contains(mManualWaitEventName) == false)
					{
						core.mEventsTriggeredQueue.Add(mManualWaitEventName);
					}
				
					mbPreviousWaveFinished = false;
					EventManager.GetInstance().TriggerEvent(mManualWaitEventName, null);
					this.enabled = false;
				}
				
			}
			else
			{
				this.enabled = false;
			}
		}
	}

	/// <summary>
	/// For example, "event_damage_tower_of_evil" with instance id 512 gives
	/// "event_damage_tower_of_evil_512"; all entries of one controller share the name for the same
	/// tower.
	/// </summary>
	private string MakeUniquePerInstance(MonoBehaviour mono, string s)
	{
		return s + "_" + mono.GetInstanceID().ToString();
	}
		 
	void Update()
	{
		mStateMachine.runStates();
	}
	
	/// <summary>
	/// Called by an entry once its creature exists. The refresh timer is armed only if idle, so a
	/// steady stream of spawns does not keep pushing the next pruning pass back.
	/// </summary>
	public void registerSpawnedObject(GameObject obj)
	{
		mCurrentlyActiveObjects.Add(obj);
		
		if (!String.IsNullOrEmpty(EventKillAllSpawnedLogicCore))
		{
			LogicSystem.LogicCore core = obj.GetComponent<LogicSystem.LogicCore>();
			if (core != null)
			{
				core.setDieNowEvent(EventKillAllSpawnedLogicCore, false);
			}
		}
		
		if (mfActiveObjectsRefreshTimer <= 0.0f)
		{
			mfActiveObjectsRefreshTimer = kActiveObjectsRefreshDelay;
		}
	}


	#endregion
	
	#region IEventListener
	
	public void OnEvent(string eventString, string userData)
	{
		// Start events are acted on only while waiting to start; a repeat after spawning has begun
		// is ignored.
		if (mStateMachine.currentState() == kState_WaitingToStart)
		{
        	if (eventString == StartEvent)
			{
				if (!mbManualMode)
				{
					mStateMachine.changeState(kState_SpawningWave);
				}
				else
				{
					mStateMachine.changeState(kState_ManualMode);
				}
			}
		}
	}

	#endregion
	
	public void setWaitEventName(string s)
	{
		mManualWaitEventName = s;
	}
	
	/// <summary>
	/// Rewinds the entry cursor and hands control to WaitingForWaveToDie, which advances miCurWave
	/// only once pruning sets mbWaveCompleted.
	/// </summary>
	public void moveNextWave()
	{
		miCurObj = 0;
		mbPreviousWaveFinished = true;
		mStateMachine.changeState(kState_WaitingForWaveToDie);
	}
	
	#region Properties	
	
	public int getTotalCreeps()
	{
		return miTotalCreeps;
	}
	
	/// <summary>
	/// Returns all entries when MaxPopulation is 0, otherwise the room left under the cap; for
	/// example, a cap of 5 with 3 alive gives 2. It also resets miCurWave to 0 when that index is
	/// -1 or past the last wave.
	/// </summary>
	public int numberToSpawnOfMax()
	{
		if ((miCurWave == -1) || (miCurWave >= Waves.Length))
		{
			miCurWave = 0;
		}
		Wave wave = Waves[miCurWave];
		
		if (wave.MaxPopulation == 0)
		{
			return wave.Entries.Length;
		}
		else
		{
			return (wave.MaxPopulation - mCurPopulation);
		}
	}
	
	public bool waveFinished()
	{
		return mbPreviousWaveFinished;
	}
 
    /// <summary>
    /// Returns whether another entry remains after this one. With three entries, the first two
    /// calls return true and the third spawns and returns false, sending SpawningWave to
    /// WaitingForWaveToDie. At the cap it returns true without spawning, so the state retries at
    /// the next timer expiry.
    /// </summary>
    public bool spawnNext()
	{
		if (miCurWave >= Waves.Length)
		{
			return false;
		}
		
		if (miCurWave < 0)
		{
			miCurWave = 0;
		}
		
		//It's going to spawn somebody, so clear out the wave finished while we do this.
		Wave curWave = Waves[miCurWave];
		mbWaveCompleted = false;
		
		int iMax = curWave.MaxPopulation;
		if (iMax > 0)
		{
			if (mCurPopulation >= iMax)
			{
				return true;
			}
		}
		
		if (curWave.SpawnerProjectile != null)
    	{
			if (miCurObj >= curWave.Entries.Length )
			{
				return false;
			}
			
        	SpawnerPullDown curSpawner = curWave.Entries[miCurObj];
			if (curSpawner == null)
			{
				return false;
			}
			
			float fDesiredAngle = UnityEngine.Random.Range(curWave.MinProjectileFireAngle, curWave.MaxProjectileFireAngle);
			// Falls back to this controller's own position when no spawn point is set.
			Vector3 startPos = ((ProjectileSpawnPoint != null) ? ProjectileSpawnPoint.position : transform.position);
			
			//create the spawner projectile, setup event on death
			GameObject projGo = Utils.spawnOneShotPrefab(curWave.SpawnerProjectile, startPos, 0.0f);
			EnemyProjectile proj = projGo.GetComponent<EnemyProjectile>();
			// The entry listens for its Event, so the projectile's death starts that entry's
			// StartDelay countdown.
			proj.mEventOnDeath = curSpawner.Event;
			proj.mbDestroyOnCollision = true;

			//fire projectile
			if (fDesiredAngle != 0.0f)
			{
				proj.fireParabolic(startPos, curSpawner.transform.position, fDesiredAngle, true);
			}
			else
			{
				proj.fireStraight(startPos, curSpawner.transform.position, true);
			}
		}
		else
		{
			if (miCurObj >= curWave.Entries.Length )
			{
				return false;
			}
			
			SpawnerPullDown spawner = curWave.Entries[miCurObj];
			
			// On a client, an entry whose creature the server reports destroyed is skipped, which
			// removes the spawner without spawning.
			if (Network.peerType == NetworkPeerType.Client)
			{
				ClientServer cs = GameSingletons.GetInstance().GetClientServer();
				NetworkViewID viewID = spawner.GetNetworkView().viewID;
				bool bDestroyed = cs.ClientIsNPCDestroyedOnServer(viewID);
				if (!bDestroyed)
				{
					spawner.startSpawn();
				}
				else
				{
					spawner.skipSpawn();
				}
				
			}
			else
			{
				spawner.startSpawn();
			}
			
		}

		miCurObj++;
		
		// Counted when spawning starts, so the cap also covers creatures still in flight or in
		// their StartDelay.
		mCurPopulation++;
		
		if (miCurObj >= curWave.Entries.Length )
		{
			return false;
		}
		else
		{
			return true;
		}
    }
    #endregion

	private void onStateSpawningWave(bool bFirstFrame)
    {
		updateActiveObjects();
		
		// The delay is drawn only on a first frame, so the spacing of the next spawn depends on
		// the changeState calls below marking a new first frame.
		if (bFirstFrame)
		{
			if (this.miCurWave == -1)
			{
				this.miCurWave = 0;
			}
			Wave curWave = Waves[miCurWave];

			mfSpawnTimer = UnityEngine.Random.Range(curWave.MinDelayBetweenSpawn, curWave.MaxDelayBetweenSpawn);
		}
		
		mfSpawnTimer -= UnityEngine.Time.deltaTime;
		if (mfSpawnTimer <= 0.0f)
		{
			// False means the current wave has nothing left to spawn; the cursor is rewound for
			// the next wave.
			if (!spawnNext())
			{
				miCurObj = 0;
				//no more to spawn, so go back and set this wave as having spawned all creeps to check for dying
				mStateMachine.changeState(kState_WaitingForWaveToDie);
			}
			else
			{
				//if it spawned, go back to slow down the timer.
				mStateMachine.changeState(kState_SpawningWave);	
			}
		}
    }

   	private void onStateWaitingToStart(bool bFirstFrame)
    {
    }
		
	/// <summary>
	/// Once pruning flags completion, advances miCurWave: past the last wave it goes to Done; in
	/// manual mode it announces the wait event and parks in ManualMode; otherwise it fires the next
	/// wave's spawn event and resumes spawning.
	/// </summary>
	private void onStateWaitingForWaveToDie(bool bFirstFrame)
	{
		updateActiveObjects();
		
		if (mbWaveCompleted)
		{
			//done moving on
			miCurWave++;
			if (miCurWave >= Waves.Length)
			{
				mStateMachine.changeState(kState_Done);
			}		
			else
			{
				if (mbManualMode)
				{
					LogicSystem.LogicCore core = gameObject.GetComponent<LogicSystem.LogicCore>();
					if (core.mEventsTriggeredQueue.Contains(mManualWaitEventName) == false)
					{
						core.mEventsTriggeredQueue.Add(mManualWaitEventName);
					}
		
					mbPreviousWaveFinished = false;
					EventManager.GetInstance().TriggerEvent(mManualWaitEventName, null);
					mStateMachine.changeState(kState_ManualMode);
				}
				else
				{
					EventManager.GetInstance().TriggerEvent(Waves[miCurWave].EventTriggeredOnSpawn, null); 
					mStateMachine.changeState(kState_SpawningWave);
				}
			}
		}
	}
	
	/// <summary>
	/// The first frame runs Destroy; later frames matter only in manual mode, where the controller
	/// stays enabled until the last creature is gone.
	/// </summary>
	private void onStateDone(bool bFirstFrame)
    {
       	if (bFirstFrame)
		{
			Destroy();
		}
		else if (mbManualMode && mbDestroyed)
		{
			onManualMode(false);
		}
    }
	
	/// <summary>
	/// Past the last wave, waits for the active list to empty, then fires the wait event and
	/// disables itself; before that it only prunes.
	/// </summary>
	private void onManualMode(bool bFirstFrame)
	{
		//Since we don't run the main state, we have to keep track of how many creeps are left on the field
		if (miCurWave >= Waves.Length)
		{
 			this.updateActiveObjectsManual();
			if (mCurrentlyActiveObjects.Count == 0)
			{
				LogicSystem.LogicCore core = gameObject.GetComponent<LogicSystem.LogicCore>();
				if (core.mEventsTriggeredQueue.Contains(mManualWaitEventName) == false)
				{
					core.mEventsTriggeredQueue.Add(mManualWaitEventName);
				}
				EventManager.GetInstance().TriggerEvent(mManualWaitEventName, null);
				this.enabled = false;
			}
		}
		else
		{
			updateActiveObjectsManual();
		}
	}
 
    #region Utility functionss
    
    private void updateActiveObjects()
    {
		// Pruning runs only while the timer is armed, so a wave can complete only after
		// registerSpawnedObject has armed it at least once.
		if (mfActiveObjectsRefreshTimer > 0)
		{
			mfActiveObjectsRefreshTimer -= UnityEngine.Time.deltaTime;
			if (mfActiveObjectsRefreshTimer <= 0.0f && mCurrentlyActiveObjects.Count > 0)
			{
				Wave curWave = Waves[miCurWave];
				//Currently alive
				for (int i = mCurrentlyActiveObjects.Count - 1; i >= 0; i --)
				{
					GameObject go = mCurrentlyActiveObjects[i];
					if (go == null || (go.activeInHierarchy == false))
					{
						mCurrentlyActiveObjects.RemoveAt(i);
						mCurPopulation--;
					}
				}
				
				// Above the threshold, or still spawning, it checks again in two seconds; only in
				// WaitingForWaveToDie does reaching the threshold complete the wave, leaving the
				// timer disarmed until the next registration.
				if (mCurPopulation > curWave.NextWaveSpawnThreshold)
				{
					mfActiveObjectsRefreshTimer = kActiveObjectsRefreshDelay;
				}
				else if (mStateMachine.currentState() == kState_SpawningWave)
				{
					mfActiveObjectsRefreshTimer = kActiveObjectsRefreshDelay;
				}
				else if (mStateMachine.currentState() == kState_WaitingForWaveToDie)
				{
					mbWaveCompleted = true;
				}
			}
			else if ((miCurWave >= Waves.Length) && (mCurPopulation == 0))
			{
				mbWaveCompleted = true;
			}
		}
    }
	
    private void updateActiveObjectsManual()
    {
		//Not currently running? Well we need to know when we can move onto the next wave
		//	even it isn't the normal method of checking waves, so lets just slam it here 
		mfActiveObjectsRefreshTimer -= UnityEngine.Time.deltaTime;
		if (mfActiveObjectsRefreshTimer <= 0.0f)
		{
			if (mCurrentlyActiveObjects.Count > 0)
			{
				//Currently alive
				for (int i = mCurrentlyActiveObjects.Count - 1; i >= 0; i --)
				{
					GameObject go = mCurrentlyActiveObjects[i];
					if (go == null || (go.activeInHierarchy == false))
					{
						mCurrentlyActiveObjects.RemoveAt(i);
						mCurPopulation--;
					}
				}
				
				mfActiveObjectsRefreshTimer = kActiveObjectsRefreshDelay;
			}
		}	
    }
	
	#endregion	
	
	#region IBaseMultiplayerSync
	
    /// <summary>
    /// Only the wave index is sent; the receiver replays entries up to it.
    /// </summary>
    public void GetTaskState(RPCTaskParamPacket packet)
	{
		packet.AddIntParam(this.miCurWave);
	}
	
	/// <summary>
	/// Starts or skips every entry of waves 0 through the received index, clamped to the wave
	/// count; index 1 with three waves replays waves 0 and 1, and -1 replays none.
	/// </summary>
	public void SetTaskStateFromStream(RPCTaskParamPacket packet)
	{
		int iTaskTargetWave = packet.GetIntParam();
		if (Waves != null )
		{
			ClientServer cs = GameSingletons.GetInstance().GetClientServer();
			for(int i = 0; i <= iTaskTargetWave && i < Waves.Length; ++i)
			{
				Wave curWave = Waves[i];
				foreach (SpawnerPullDown spawner in curWave.Entries)
				{
					//The first time a player joins the room, it always comes up as friendly. When you move from room to
					//	room it seems to work correctly. Unknown why, but it seemed that checking for pets that were
					//	destroyed then spanwed them fixed the problem.
					NetworkViewID viewID = spawner.GetNetworkView().viewID;
					bool bDestroyed = cs.ClientIsNPCDestroyedOnServer(viewID);
					if (!bDestroyed)
					{
						spawner.startSpawn();
					}
					else
					{
						spawner.skipSpawn();
					}
				}
		    }
		}
	}
	
    #endregion	
}
