/*
 * Runs waves of Spawner entries through a small state machine ticked from Update. Start gives each
 * spawner this controller and, if it has no event, a generated event name, then picks the first
 * state: waiting for StartEvent, spawning, manual mode, or done when there are no waves. While
 * spawning, one entry of the current wave is started after each random delay, or reached by a
 * fired projectile that carries the spawner's event. The current population rises by one per spawn
 * and falls as objects passed to registerSpawnedObject are pruned every two seconds. Once the
 * population falls to the wave's threshold, the next wave begins, and after the last wave Destroy
 * fires EventOnEnd. In manual mode outside callers drive spawnNext and moveNextWave, and the wait
 * event is fired in place of automatic wave starts.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpawnController : MonoBehaviour, IEventListener, ISpawnController
{
	/// <summary>
	/// State ids passed to the StateMachine; they only need to be distinct.
	/// </summary>
	private const int kState_WaitingToStart = 1;
	private const int kState_SpawningWave = 2;
	private const int kState_WaitingForWaveToDie = 3;
	private const int kState_Done = 4;
	private const int kState_ManualMode = 5;
	/// <summary>
	/// Seconds between prunings of the active object list.
	/// </summary>
	private const float kActiveObjectsRefreshDelay = 2.0f;
	
	[System.Serializable]
	public class Wave
	{
		/// <summary>
		/// Spawned in array order, one per spawn delay, indexed by miCurObj.
		/// </summary>
		public Spawner[] Entries;
		/// <summary>
		/// When set, each entry is reached by firing this projectile at the spawner instead of
		/// starting the spawner directly; an angle of exactly zero fires straight, any other drawn
		/// angle fires along an arc.
		/// </summary>
		public GameObject SpawnerProjectile;
		public float MinProjectileFireAngle = 35f;
		public float MaxProjectileFireAngle = 45f;
		
		/// <summary>
		/// Bounds of the random delay drawn when the spawning state begins.
		/// </summary>
		public float MinDelayBetweenSpawn;
		public float MaxDelayBetweenSpawn;
		
		public int NextWaveSpawnThreshold; //When this number of monsters remain in the wave, the next wave will be triggered
		/// <summary>
		/// Zero means no cap; otherwise spawnNext spawns nothing while the current population is at
		/// or above it.
		/// </summary>
		public int MaxPopulation;		
		
		public string EventTriggeredOnSpawn;
	}
	
	public bool mbManualMode;
	public string StartEvent;
	public Wave[] Waves;	
	public string EventOnEnd;
	/// <summary>
	/// Incremented in Start so each controller gets its own number in generated event names.
	/// </summary>
	public static int s_ControllerNum = 0;
	public Transform ProjectileSpawnPoint;
	public Transform ProjectileReturnPoint;
	public bool mbReturnToSpawnerOnDeath;
	public GameObject mReturnProjectilPrefab;
	public EnemyTower mEnemyTower;
	
	public string EventKillAllSpawnedLogicCore;
	
	private StateMachine mStateMachine = new StateMachine();
	/// <summary>
	/// -1 before the first wave; methods that read it clamp it to 0 first.
	/// </summary>
	private int miCurWave = -1;
	private float mfActiveObjectsRefreshTimer;
	private float mfSpawnTimer; //timer that fires when its time to spawn the next cur wave object. 
	/// <summary>
	/// Index into the current wave's Entries of the next spawner to use.
	/// </summary>
	private int miCurObj;
	private List<GameObject> mCurrentlyActiveObjects = new List<GameObject>(); //list of objects for the current wave that are in the world
	/// <summary>
	/// Set by updateActiveObjects when the wave is over, cleared by every spawnNext call.
	/// </summary>
	private bool mbWaveCompleted;
	private float mControllerNum;
	private string mManualWaitEventName;
	private int miTotalCreeps;
	private float mCalcPopulationTimer;
	/// <summary>
	/// Raised by one per spawn, lowered by one per pruned object.
	/// </summary>
	private int mCurPopulation;
	
	private bool mbDestroyed;
	
	/// <summary>
	/// Set by moveNextWave, cleared when the manual wait event fires; read through waveFinished.
	/// </summary>
	private bool mbPreviousWaveFinished;
	
	void Start()
	{		
		mStateMachine.registerStateHandler(kState_WaitingToStart, onStateWaitingToStart);
		mStateMachine.registerStateHandler(kState_WaitingForWaveToDie, onStateWaitingForWaveToDie);
		mStateMachine.registerStateHandler(kState_SpawningWave, onStateSpawningWave);
		mStateMachine.registerStateHandler(kState_Done, onStateDone);
		mStateMachine.registerStateHandler(kState_ManualMode, onManualMode);
		// Post-increment, so the first controller gets 0.
		mControllerNum = s_ControllerNum++;
		int iWave = 1;
		// iSpawner keeps counting across waves, so generated names stay unique within one
		// controller: object "Gate", controller 0, second wave, third spawner overall gives
		// "Gate0_w2_s3".
		int iSpawner = 1;
		if(Waves != null && Waves.Length > 0)
		{
			foreach(Wave wave in Waves)
			{
				foreach(Spawner spawner in wave.Entries)
				{
					spawner.setController(this);
					if(spawner.Event == null || spawner.Event.Length ==0)
					{
						spawner.setEvent(this.gameObject.name + mControllerNum.ToString() + "_w" + iWave.ToString() + "_s" + iSpawner.ToString());
					
						if(mbReturnToSpawnerOnDeath)
						{
							// Return data and the creep count apply only to spawners that had no
							// event of their own.
							spawner.setReturnToSpawnData(ProjectileReturnPoint, mReturnProjectilPrefab, MakeUniquePerInstance(mEnemyTower, "event_damage_tower_of_evil"));
						}
					
						++miTotalCreeps;
					}
				
					++iSpawner;
				}
				++iWave;
			}
			
			//if start event is specified we must wait for it 
			if(StartEvent != null && StartEvent.Length > 0)
			{
				// A start event takes priority over manual mode; OnEvent chooses between spawning
				// and manual mode once it arrives.
				EventManager.GetInstance().AddListener(StartEvent, this);
				mStateMachine.changeState(kState_WaitingToStart);
			}
			else if(!mbManualMode)
			{
				mStateMachine.changeState(kState_SpawningWave);
			}
			else
				mStateMachine.changeState(kState_ManualMode);
		}
		else
		{
			//no waves so we must be done.
			mStateMachine.changeState(kState_Done);
		}
	}
	
	public void Destroy()
	{
		// Guard so the end event and teardown run once, whether reached from the done state or
		// called directly.
		if(!mbDestroyed)
		{
			mbDestroyed = true;
			EventManager.GetInstance ().TriggerEvent (EventOnEnd, null);
			EventOnEnd = string.Empty;

			if (StartEvent != null && StartEvent.Length > 0) {
				EventManager.GetInstance ().RemoveListener (StartEvent, this);
			}
			if(mbManualMode)
			{
				// Prunes first; if nothing remains the wait event is queued on the LogicCore at
				// most once, fired, and the component disabled, otherwise manual mode keeps
				// polling and fires it once the list empties past the last wave.
				updateActiveObjectsManual();
				if(mCurrentlyActiveObjects.Count == 0)
				{
					LogicSystem.LogicCore lc = this.gameObject.GetComponent<LogicSystem.LogicCore>();
					if(!lc.mEventsTriggeredQueue.Contains(mManualWaitEventName))
						lc.mEventsTriggeredQueue.Add(mManualWaitEventName);
					mbPreviousWaveFinished = false;
					EventManager.GetInstance().TriggerEvent(mManualWaitEventName, null);
					this.enabled = false;
				}
				else
					mStateMachine.changeState(kState_ManualMode);
			}
			else
			{
				this.enabled = false;
			}
		}
	}
	
	private string MakeUniquePerInstance(MonoBehaviour mono, string s)
	{
		// Appends the instance id so each tower gets its own event name.
		return s + "_" + mono.GetInstanceID();
	}

	// Update is called once per frame
	void Update () 
	{
		mStateMachine.runStates();
	}
	
	public void registerSpawnedObject(GameObject obj) 
	{ 
		mCurrentlyActiveObjects.Add(obj);
		
		// Gives each spawned LogicCore the shared die-now event name.
		if(!string.IsNullOrEmpty(EventKillAllSpawnedLogicCore))
		{
			LogicSystem.LogicCore lc = obj.GetComponent<LogicSystem.LogicCore>();
			if(lc != null)
				lc.setDieNowEvent(EventKillAllSpawnedLogicCore, false);
		}
		// Arms the refresh timer only when it is not already running, so a stream of registrations
		// does not keep delaying the pruning.
		if(mfActiveObjectsRefreshTimer <= 0.0f)
			mfActiveObjectsRefreshTimer = kActiveObjectsRefreshDelay;
	}
	
	public void OnEvent(string eventString, string userData)
	{
		// Events are ignored in every other state, so a repeated start event does nothing.
		if(mStateMachine.currentState() == kState_WaitingToStart)
		{
			if(eventString == StartEvent)
			{
				if(!mbManualMode)
					mStateMachine.changeState(kState_SpawningWave);
				else
					mStateMachine.changeState(kState_ManualMode);
			}
		}
	}
	
	public void setWaitEventName(string s)
	{
		mManualWaitEventName = s;
	}
	
	public void moveNextWave()
	{
		// The wave index is not advanced here; the waiting state advances it once
		// updateActiveObjects reports completion.
		miCurObj = 0;
		mbPreviousWaveFinished = true;
		mStateMachine.changeState(kState_WaitingForWaveToDie);
	}
	
	public int getTotalCreeps()
	{
		return miTotalCreeps;
	}
	
	public int numberToSpawnOfMax()
	{
		// The clamp to 0 is stored, not just used for this call.
		if(miCurWave == -1 || miCurWave >= Waves.Length)
			miCurWave = 0;
		Wave curWave = Waves[miCurWave];
		if(curWave.MaxPopulation == 0)
			return curWave.Entries.Length;
		// With a cap of 5 and 3 alive this returns 2.
		return curWave.MaxPopulation - mCurPopulation;
	}
	
	public bool waveFinished()
	{
		return mbPreviousWaveFinished;	
	}
	
	/// <summary>
	/// Returns false once the wave's last entry has been used or the index is out of range, true
	/// otherwise; with 3 entries the calls return true, true, false, the third still spawning.
	/// </summary>
	public bool spawnNext()
	{
		if(miCurWave >= Waves.Length)
			return false;
				
		if(miCurWave < 0)
			miCurWave = 0;
		
		Wave curWave = Waves[miCurWave];
		
		mbWaveCompleted = false;
		
		int iMaxPop = curWave.MaxPopulation;
		// Capped: returns true without spawning or advancing, so the spawning state tries again
		// after another delay.
		if(iMaxPop > 0 && mCurPopulation >= iMaxPop)
			return true;
		
		if(curWave.SpawnerProjectile != null)
		{
			if(miCurObj >= curWave.Entries.Length)
				return false;
		
			Spawner curEntry = curWave.Entries[miCurObj];
		
			if(curEntry == null)
				return false;
		
			float fFireAngle = Random.Range(curWave.MinProjectileFireAngle,curWave.MaxProjectileFireAngle);
		
			Vector3 v3FromPosition = ProjectileSpawnPoint!=null ? ProjectileSpawnPoint.position : transform.position;
		
			GameObject spawneProj = Utils.spawnOneShotPrefab(curWave.SpawnerProjectile, v3FromPosition, 0.0f);
		
			EnemyProjectile enemyProj = spawneProj.GetComponent<EnemyProjectile>();
		
			// The spawner's event travels with the projectile as its death event.
			enemyProj.mEventOnDeath = curEntry.Event;
			enemyProj.mbDestroyOnCollision = true;
		
			if(fFireAngle != 0.0f)
				enemyProj.fireParabolic(v3FromPosition, curEntry.transform.position, fFireAngle, true);
			else
				enemyProj.fireStraight(v3FromPosition, curEntry.transform.position, true);
		}
		else
		{
			if(miCurObj >= curWave.Entries.Length)
				return false;
		
			Spawner curEntry = curWave.Entries[miCurObj];
		
			// On a network client, spawners whose NPC the server reports destroyed are skipped
			// instead of started; skipped entries still advance the index and population.
			if(Network.peerType == NetworkPeerType.Client)
			{
				ClientServer clientServer	= GameSingletons.GetInstance().GetClientServer();
				NetworkViewID netViewID		= curEntry.GetNetworkView().viewID;
				bool bSkipSpawning			= clientServer.ClientIsNPCDestroyedOnServer(netViewID);
				if(!bSkipSpawning)
				{
					curEntry.startSpawn();			
				}
				else
				{
					curEntry.skipSpawn();
				}
			}
			else
			{
				curEntry.startSpawn();			
			}
		}
		
		++miCurObj;
		
		++mCurPopulation;
		
		if(miCurObj >= curWave.Entries.Length)
			return false;
		return true;
	}
	
	//spawning the objects of the current wave one after another
	void onStateSpawningWave(bool bFirstFrame)
	{
		updateActiveObjects();
		if(bFirstFrame)
		{
			// Only a -1 index is fixed here; onStateWaitingForWaveToDie ends in the done state
			// before the index can pass the last wave.
			if(miCurWave == -1)
				miCurWave = 0;
			Wave curWave = Waves[miCurWave];
			mfSpawnTimer = Random.Range(curWave.MinDelayBetweenSpawn, curWave.MaxDelayBetweenSpawn);
		}
		
		mfSpawnTimer -= Time.deltaTime;
		
		if(mfSpawnTimer <= 0.0f)
		{
			// False means the wave is used up: reset the entry index and wait for its creeps to
			// die.
			if(!spawnNext())
			{
				miCurObj = 0;
				mStateMachine.changeState(kState_WaitingForWaveToDie);
			}
			else
				mStateMachine.changeState(kState_SpawningWave);
		}
	}
	
	//waiting for the start event
	void onStateWaitingToStart(bool bFirstFrame)
	{
		//event will change the state
	}

	//waiting for spawned creeps to die 
	void onStateWaitingForWaveToDie(bool bFirstFrame)
	{
		updateActiveObjects();
		if(mbWaveCompleted)
		{
			//move to next wave
			++miCurWave;
			// Past the last wave the done state calls Destroy.
			if(miCurWave >= Waves.Length)
				mStateMachine.changeState(kState_Done);
			else if(mbManualMode)
			{
				// Manual mode does not start the next wave itself: it queues and fires the wait
				// event and hands control to outside callers.
				LogicSystem.LogicCore lc = this.gameObject.GetComponent<LogicSystem.LogicCore>();
				if(!lc.mEventsTriggeredQueue.Contains(mManualWaitEventName))
					lc.mEventsTriggeredQueue.Add(mManualWaitEventName);
				mbPreviousWaveFinished = false;
				EventManager.GetInstance().TriggerEvent(mManualWaitEventName, null);
				mStateMachine.changeState(kState_ManualMode);
			}
			else
			{	//trigger the next event 
				// Fires the next wave's EventTriggeredOnSpawn before its first spawn; the first
				// wave's event is not fired here.
				EventManager.GetInstance().TriggerEvent(Waves[miCurWave].EventTriggeredOnSpawn, null);
				mStateMachine.changeState(kState_SpawningWave);
			}
		}
	}
	
	//all waves are finished
	void onStateDone(bool bFirstFrame)
	{
		if(bFirstFrame)
		{
			Destroy();
		}
	}
	
	void onManualMode(bool bFirstFrame)
	{
		if(miCurWave >= Waves.Length)
		{	//I AM DONE! trigger child wait event if not done already
			updateActiveObjectsManual();
			if(mCurrentlyActiveObjects.Count == 0)
			{
				LogicSystem.LogicCore lc = this.gameObject.GetComponent<LogicSystem.LogicCore>();
				if(!lc.mEventsTriggeredQueue.Contains(mManualWaitEventName))
					lc.mEventsTriggeredQueue.Add(mManualWaitEventName);
				EventManager.GetInstance().TriggerEvent(mManualWaitEventName, null);
				this.enabled = false;
			}
		}
		else
			updateActiveObjectsManual();
	}
	
	private void updateActiveObjects()
	{
		// Counts down only while armed; with the timer at zero nothing is checked.
		if(mfActiveObjectsRefreshTimer > 0.0f)
		{
			mfActiveObjectsRefreshTimer -= Time.deltaTime;
			
			if(mfActiveObjectsRefreshTimer <= 0.0f && mCurrentlyActiveObjects.Count > 0)
			{
				Wave curWave = Waves[miCurWave];
				
				//see how many of our objects are still around 
				for(int q = mCurrentlyActiveObjects.Count - 1; q >= 0; --q)
				{
					GameObject obj = mCurrentlyActiveObjects[q];
					if(obj == null || obj.activeInHierarchy == false)
					{
						mCurrentlyActiveObjects.RemoveAt(q);
						mCurPopulation--;
					}
				}

				//see if we reached our 'threshold' yet.
				//if we did above then terminate this wave
				if(mCurPopulation > curWave.NextWaveSpawnThreshold)
				{
					//still have monsters in the wave above our threshold
					mfActiveObjectsRefreshTimer = kActiveObjectsRefreshDelay;
				}
				else if (mStateMachine.currentState() == kState_SpawningWave)
				{
					//wait for next spawn delay
					mfActiveObjectsRefreshTimer = kActiveObjectsRefreshDelay;
				}
				else if(mStateMachine.currentState() == kState_WaitingForWaveToDie)
				{
					mbWaveCompleted = true;
				}
				
			}
			else if(miCurWave >= Waves.Length && mCurPopulation == 0)
			{
				mbWaveCompleted = true;
			}
		}
	}
	
	private void updateActiveObjectsManual()
	{
		//see if its time to update the list
		mfActiveObjectsRefreshTimer -= Time.deltaTime;
			
		if(mfActiveObjectsRefreshTimer <= 0.0f && mCurrentlyActiveObjects.Count > 0)
		{
			for(int q = mCurrentlyActiveObjects.Count - 1; q >= 0; --q)
			{
				GameObject obj = mCurrentlyActiveObjects[q];
				if(obj == null || obj.activeInHierarchy == false)
				{
					mCurrentlyActiveObjects.RemoveAt(q);
					mCurPopulation--;
				}
			}
			
			mfActiveObjectsRefreshTimer = kActiveObjectsRefreshDelay;
		}
	}
	
	public void GetTaskState(RPCTaskParamPacket packet)
	{
		// Only the wave index is sent.
		packet.AddIntParam(miCurWave);
	}
	
	public void SetTaskStateFromStream(RPCTaskParamPacket packet)
	{
		int iCurrentWave = packet.GetIntParam();
		
		if(Waves != null)
		{			
			ClientServer clientServer = GameSingletons.GetInstance().GetClientServer();
			
			// Starts or skips every spawner of waves 0 through the received index inclusive: index
			// 1 covers waves 0 and 1, and -1 covers none; this controller's own state is left
			// unchanged.
			for(int iIndex = 0; iIndex <= iCurrentWave && iIndex < Waves.Length; iIndex++)
			{
				Wave curWave = Waves[iIndex];
				
				foreach(Spawner spawner in curWave.Entries)
				{				
					NetworkViewID netViewID		= spawner.GetNetworkView().viewID;
					bool bSkipSpawning			= clientServer.ClientIsNPCDestroyedOnServer(netViewID);
					if(!bSkipSpawning)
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
}
