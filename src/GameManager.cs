using LogicSystem;
using UnityEngine;


public class GameManager : MonoBehaviour
{
	public const bool kShowDebug = true;

	public const string kEventGamePause = "game_manager_game_paused";
	public const string kEventGameUnPause = "game_manager_game_unpaused";

	public string 						TitleScreenName = null;
	public string[]						LevelNames = null;
	public PlayerController 			PlayerController = null;
	public GameObject[]					CharacterPrefabs;

	static GameManager					sInstance = null;
	GameObject 							mLevelRootGO = null;
	LockedGate[]						mLockedGates = null;
	GameInput							mGameInput = null;
	bool								mIsPaused = false;
	string 								mLastError = null;

	//Debugging
	string			mDebugText = null;

	int 		m_frameCounter 		= 0;
	float 		m_timeCounter 		= 0.0f;
	float 		m_lastFramerate 	= 0.0f;
	float 		m_lastCPUTime 		= 0.0f;
	float 		m_refreshTime 		= 0.5f;

	int 		m_avgframeCounter 		= 0;
	float 		m_avgtimeCounter 		= 0.0f;
	float 		m_avglastFramerate 		= 0.0f;
	float 		m_avglastCPUTime 		= 0.0f;
	float 		m_avgrefreshTime 		= 5.0f;

// ========================================
// Public Functions
// ========================================
	public static GameManager GetInstance()
	{
		return sInstance;
	}

	public ToyManager GetToyManager()
	{
		return GameSingletons.GetInstance().GetToyManager();
	}

	public GameObject GetLevelRootGO()
	{
		return mLevelRootGO;
	}

	public UIManager GetUIManager()
	{
		return GameSingletons.GetInstance().GetUIManager();
	}

	public LockedGate GetClosestGateFromPos(Vector3 pos)
	{
		if(mLockedGates == null)
		{
			mLockedGates = FindObjectsOfType(typeof(LockedGate)) as LockedGate[];
		}
		LockedGate returnGate = null;
		float shortestLength = float.MaxValue;
		Vector3 currVec;
		float sqrLength;

		foreach (LockedGate gate in mLockedGates)
		{
			if(gate != null)
			{
				currVec = pos - gate.transform.position;
				sqrLength = currVec.sqrMagnitude;
				if(sqrLength < shortestLength)
				{
					shortestLength = sqrLength;
					returnGate = gate;
				}
			}
		}

		return returnGate;

	}

	public GameInput GetGameInput()
	{
		return mGameInput;
	}

	public void RegisterGameInput(GameInput gameInput)
	{
		mGameInput = gameInput;
	}

	public void EnableInput(bool toggle)
	{
		if (mGameInput != null)
		{
			mGameInput.EnableInput(toggle);
		}
	}

	void Awake()
	{
		if(sInstance == null)
		{
#if true
			GameObject gmObj = GameObject.Find("GameManager");
			sInstance = gmObj.GetComponent<GameManager>();

			CharacterPrefabs = new GameObject[11];
			CharacterPrefabs[ 1] = Resources.Load("Prefabs/Characters/new_rama") as GameObject;
			CharacterPrefabs[ 3] = Resources.Load("Prefabs/Characters/hanuman_new") as GameObject;
			CharacterPrefabs[ 6] = Resources.Load("Prefabs/Characters/Jatayu") as GameObject;

			CharacterPrefabs[ 2] = Resources.Load("Prefabs/Characters/mahiravana") as GameObject;
			CharacterPrefabs[ 4] = Resources.Load("Prefabs/Characters/sugriva") as GameObject;
			CharacterPrefabs[ 5] = Resources.Load("Prefabs/Characters/sita") as GameObject;
#endif
			mLevelRootGO = GameObject.Find("_LevelRoot");
			Utils.Assert(mLevelRootGO != null);

			Utils.Initialize();
			QueryManager.initialize();
			EffectManager.initialize();

			GameSingletons.CreateSingleton();
			GameSingletons.GetInstance().Awake();

			//Make screen stay on while game is running
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}

		Application.logMessageReceived += HandleLog;
	}

	void Start ()
	{
		GameSingletons.GetInstance().Start();
	}
	
	void Update ()
	{
		if( m_timeCounter < m_refreshTime )
		{
			m_timeCounter += Time.unscaledDeltaTime;
			m_frameCounter++;
		}
		else
		{
			//This code will break if you set your m_refreshTime to 0, which makes no sense.
			m_lastFramerate = ( float )m_frameCounter/m_timeCounter;
			m_lastCPUTime = ( float )m_timeCounter/( float )m_frameCounter;
			m_frameCounter = 0;
			m_timeCounter = 0.0f;
		}

		
		if( m_avgtimeCounter < m_avgrefreshTime )
		{
			m_avgtimeCounter += Time.unscaledDeltaTime;
			m_avgframeCounter++;
		}
		else
		{
			//This code will break if you set your m_avgrefreshTime to 0, which makes no sense.
			m_avglastFramerate = ( float )m_avgframeCounter/m_avgtimeCounter;
			m_avglastCPUTime = ( float )m_avgtimeCounter/( float )m_avgframeCounter;
			m_avgframeCounter = 0;
			m_avgtimeCounter = 0.0f;
		}

		mDebugText = string.Empty;
		AddDebugText("[FF0000]" + mLastError + "[-]");
		AddDebugText("FPS:  " + ( Mathf.Round(m_lastFramerate*10.0f)/10.0f ).ToString("0.0") +
					"            Average: " + ( Mathf.Round(m_avglastFramerate*10.0f)/10.0f ).ToString("0.0"));
		AddDebugText("CPU: " + ( Mathf.Round(m_lastCPUTime*10000.0f)/10.0f ).ToString("0.0") +
					"ms     Average: " + ( Mathf.Round(m_avglastCPUTime*10000.0f)/10.0f ).ToString("0.0") + "ms");
		AddDebugText("Game " + (IsGamePaused() ? "PAUSED" : "unpaused"));

		GameSingletons.GetInstance().Update();
	}

	void LateUpdate ()
	{
		UIManager.GetInstance().GetHUDWindow().mDebugInfoLabel.text = mDebugText;
	}

	public Vector3 GetGroundPosAt(Vector3 pos)
	{
		Vector3 groundPos = pos;
		int layerMask = 1 << (int)ObjectLayer.kGround;
		RaycastHit hit;
		Ray ray = new Ray(pos, Vector3.down);
		if (Physics.Raycast(ray, out hit, Mathf.Infinity, layerMask))
		{
			groundPos = hit.point;
		}
		return groundPos;
	}

	public Vector3 GetGroundPosAt(Vector3 pos, float defaultY)
	{
		Vector3 groundPos = pos;
		int layerMask = 1 << (int)ObjectLayer.kGround;
		groundPos.y = defaultY;
		RaycastHit hit;
		Ray ray = new Ray(pos, Vector3.down);
		if (Physics.Raycast(ray, out hit, Mathf.Infinity, layerMask))
		{
			groundPos = hit.point;
		}
		return groundPos;
	}

	public bool GetGroundPosAt(Vector3 pos, out Vector3 groundPos)
	{
		groundPos = Vector3.zero;
		int layerMask = 1 << (int)ObjectLayer.kGround;
		pos.y += 5.0f;
		RaycastHit hit;
		Ray ray = new Ray(pos, Vector3.down);
		if (Physics.Raycast(ray, out hit, Mathf.Infinity, layerMask))
		{
			groundPos = hit.point;
			return true;
		}
		return false;
	}

	public Vector3 GetClosestPointOnNavMesh(Vector3 pos, float maxDist, int navMask)
	{
		NavMeshHit navHit;
		if (NavMesh.SamplePosition(pos, out navHit, maxDist, navMask))
		{
			return navHit.position;
		}
		return pos;
	}

	void OnApplicationPause(bool pause)
	{
		if (pause)
		{
			ToyManager.GetInstance().TurnOffDalnoViaLEDs();
			ToyManager.GetInstance().TurnOffScanning();
		}
		else
		{
			ToyManager.GetInstance().ResumeDalnoViaLEDs();
			ToyManager.GetInstance().ResumeScanning();
		}
	}

	public void PauseGame(bool toggle)
	{
		mIsPaused = toggle;
        if (mIsPaused)
        {
            Time.timeScale = 0;
        }
        else
        {
            Time.timeScale = 1f;
        }

		if(toggle)
		{
			EventManager.GetInstance().TriggerEvent(kEventGamePause, null);
		}
		else
		{
			EventManager.GetInstance().TriggerEvent(kEventGameUnPause, null);
		}
	}

	public bool IsGamePaused()
	{
		return mIsPaused;
	}

	/// <summary>
	/// Adds the debug text.
	/// trace("[#FF0000] text [-]")
	/// </summary>
	/// <param name='text'>
	/// Text.
	/// </param>
	public void AddDebugText(string text)
	{
		mDebugText = mDebugText + text + '\n';
	}

	void HandleLog(string message, string stackTrace, UnityEngine.LogType type)
	{
		if (type == LogType.Error || type == LogType.Assert || type == LogType.Exception)
		{
			mLastError = message + '\n' + stackTrace;
			if (UnityEngine.Debug.isDebugBuild)
			{
				UIManager.GetInstance().GetHUDWindow().mDebugInfoLabel.enabled = true;
			}
		}
	}


}
