/*
 * Holds debug switches set in the inspector and exposes them through static getters that fall back
 * to fixed defaults when no instance is registered. Awake registers the instance only when not
 * running with real hardware, and Update acts only while one is registered. One-shot flags clear
 * as they fire, and toggles are compared with stored previous values so they act once per change.
 * Keys trigger restart, toy placement, pause, window toggles and events.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A collection of debug cheats we use on selected individual builds.
/// </summary>
public class DebugCheats : MonoBehaviour  
{

	/// <summary>
	/// The single registered instance. It stays null on real hardware, which makes every static
	/// getter return its default and leaves Update doing nothing.
	/// </summary>
	static DebugCheats sDebugCheats = null;

	
	public bool PlayIntroSequence = false;

	// If we should place a character on the left hand side instead of placing one at random.
	public ToyManager.eToy PlaceCharacterOnLeft = ToyManager.eToy.MaxToys;

	// Enable/disable audio...
	public bool Audio = true;

	public bool GodMode = false;
	public bool EnemyGodMode = false;
	public bool KillAllNPCs = false;
	public bool KillAllToys = false;
	public float MoveSpeedMultiplier = 1.0f;
	public bool PlayerLinkedMode = false;
	public bool ShowHealth = false;
	public int AddToPlayerDamage = 0;
	public int AddToEnemyDamage = 0;
	public float MaxDistanceBetweenPlayers = 40.0f;

    public bool ShowCameraInfo = false;

    /// <summary>
    /// These hold the previous toggle values, so Update acts only when the inspector value changes.
    /// mbPrevState_Audio starts false while Audio starts true, so the first registered Update
    /// pushes the audio setting once.
    /// </summary>
    private bool mbPrevState_KillAllNPCs = false;
    private bool mbPrevState_KillAllToys = false;
    private bool mbPrevState_Audio = false;
    private bool mbPrevState_ShowCameraInfo = false;
    private bool mbPrevState_DisableLevelScenarioVariance = false;
    private bool mPrevState_ShowHealth = false;
    private int toyType;

	public bool PrintHitboxDamage = false;

	public float ExperiencePickupDist = 27.0f;

	/// <summary>
	/// When set, Awake sends this address to both the master server and the facilitator.
	/// </summary>
	public string 	ServerIP     = string.Empty;
	/// <summary>
	/// A nonzero port goes to the master server and port + 1 to the facilitator, for example 5000
	/// and 5001.
	/// </summary>
	public int		ServerPort	 = 0;

	public bool LogEvents = false;

	public bool IgnoreCollisions = false;

	public bool DisableLevelScenarioVariance = false;

	public Level.eDifficulty LevelScenarioVarianceDifficulty = Level.eDifficulty.kNormal;
	/// <summary>
	/// -1 is also what the static getter returns when no instance is registered.
	/// </summary>
	public int LevelScenarioVarianceTestIndex = -1;
	
	// DEBUG: Use this to give a single type of pickup.
	public Pickup.eType GivePickupType = Pickup.eType.Coin;
	/// <summary>
	/// One-shot request: Update gives GivePickupCount of GivePickupType to the local player and
	/// clears the flag. Choosing kVanityMax instead entitles every vanity for every toy.
	/// </summary>
	public bool GivePickup = false;
	public int GivePickupCount = 1;
	public bool EquipOnPickup = false;
	public bool GivePet = false;
	public string GivePetName = "eagle_red";
	public bool GiveAllEncyclopediaData = false;

	public bool DeleteSaveData = false;
	public bool ClearSplineControllerDebugPreview = false;

    public bool SkipCutScenes = false;
    /// <summary>
    /// -1 marks that no time scale is saved; SkipCutScenes stores the real scale here before
    /// speeding up.
    /// </summary>
    private float mbOldTimeScale = -1.0f;

	// Use this for initialization
	public void Awake() 
	{
		// Registration comes first so the serverIP and serverPort getters below read this
		// instance's fields. On real hardware they return empty and 0, and no server setting
		// changes.
		if( !DalnoviaControllerAPI.runningWithRealHardware() ) 
		{
			sDebugCheats = this;
		}

		if( !string.IsNullOrEmpty( serverIP ) )
		{
			ClientServer.GetInstance().SetMasterServerIP( serverIP );
			ClientServer.GetInstance().SetFacilitatorIP( serverIP );
		}

		if( serverPort != 0 )
		{
			ClientServer.GetInstance().SetMasterServerPort( serverPort );
			ClientServer.GetInstance().SetFacilitatorPort( serverPort + 1);
		}

		if(sDebugCheats != null)
		{
			// An out-of-range toy, including None, is replaced with Rama, so right after Awake a
			// registered instance names a real toy.
			if(PlaceCharacterOnLeft <= ToyManager.eToy.None ||
			   PlaceCharacterOnLeft >= ToyManager.eToy.MaxToys)
			{
				PlaceCharacterOnLeft = ToyManager.eToy.Rama;
			}
		}
	}
	
	// Update is called once per frame
	public void Update() 
	{
		if(sDebugCheats != null)
		{
			// Each one-shot flag is cleared before its action runs, so ticking it in the inspector
			// acts once.
			if (DeleteSaveData)
			{
				DeleteSaveData = false;
				FileManager.Delete( PlayerEntitlement.GetSaveFileName(14) );
			}

			if (GivePet)
			{
				GivePet = false;
				PlayerBase localPlayer = PlayerManager.GetInstance().GetLocalPlayerBase();
				if (localPlayer != null)
				{
					// If the named pet is unknown, petIndex stays 0 and index 0 is equipped
					// without any entitlement.
					int petIndex = 0;
					PetData pd = PetData.GetPetData(GivePetName);
					if ( pd != null )
					{
						petIndex = pd.mSaveID;
						PlayerEntitlement.GetPlayerEntitlement().EntitlePet( petIndex );
					}

					localPlayer.EquipPet( petIndex );
				}
			}
									
			if (GivePickup)
			{
				GivePickup = false;
				PlayerBase localPlayer = PlayerManager.GetInstance().GetLocalPlayerBase();
				if (localPlayer != null)
				{
					if(GivePickupType == Pickup.eType.kVanityMax)
					{
						// Give all of this as quick hack...
						for(int toyIndex=0; toyIndex<(int)ToyManager.eToy.MaxToys; ++toyIndex)
						{
							// Every toy index below MaxToys is walked, and toys with no vanity
							// list are skipped.
							List<VanityInfo> infos = VanityInfo.GetAllVanitiesForToy((ToyManager.eToy)toyIndex);
							if(infos != null)
							{
								foreach(VanityInfo info in infos)
								{
									PlayerEntitlement.GetPlayerEntitlement().EntitleVanity( info.mVanityId );
								}
							}
						}
					}
					else
					{
						// The field is forced on during the call, so anything reading the
						// equipOnPickup getter then sees true. The inspector value is restored
						// afterwards.
						bool oldEquipOnPickup = EquipOnPickup;
						EquipOnPickup = true;
	                    localPlayer.pickupCollected(GivePickupType, GivePickupCount);
						EquipOnPickup = oldEquipOnPickup;
					}
				}
			}

			if(GiveAllEncyclopediaData)
			{
				GiveAllEncyclopediaData = false;
				PlayerEntitlement.GetPlayerEntitlement().DEBUGGiveAllEncyclopediaData();
			}
			
			// Enable/disable audio...
			if (mbPrevState_Audio != Audio)
			{
				SoundBank.DebugEnableAudio( Audio );

                mbPrevState_Audio = Audio;
			}
			
			if ( mbPrevState_KillAllNPCs != KillAllNPCs )
			{
                mbPrevState_KillAllNPCs = KillAllNPCs;
			}
			
			// Any change of KillAllToys, on or off, kills the local player once.
			if ( mbPrevState_KillAllToys != KillAllToys )
			{
				PlayerBase localPlayer = PlayerManager.GetInstance().GetLocalPlayerBase();
				if ( localPlayer != null )
				{
					localPlayer.debugKill();
				}

                mbPrevState_KillAllToys = KillAllToys;
			}

            if ( mbPrevState_ShowCameraInfo != ShowCameraInfo )
            {
                mbPrevState_ShowCameraInfo = ShowCameraInfo;
                UIManager.GetInstance().ToggleDebugText( ShowCameraInfo );
            }

			if ( mPrevState_ShowHealth != ShowHealth )
			{
				mPrevState_ShowHealth = ShowHealth;

				TextPlingController.Enable( ShowHealth );
			}
			
			// Keyboard only restart button at the moment.
			// This will be shared across all levels.
			if(Input.GetKeyUp(KeyCode.R))
			{
				GameSingletons.GetInstance().RestartLevel();
			}
	
			if(Input.GetKeyUp(KeyCode.V))
			{
				GameSingletons.GetInstance().GetToyManager().PlaceDebugToy(ToyManager.eToy.None);
			}
		
			if(Input.GetKeyUp(KeyCode.B))
			{
				GameSingletons.GetInstance().GetToyManager().PlaceDebugToy(ToyManager.eToy.Rama);
			}	
		
			if(Input.GetKeyUp(KeyCode.N))
			{
				GameSingletons.GetInstance().GetToyManager().PlaceDebugToy(ToyManager.eToy.Mahiravana);
			}	
			
			if(Input.GetKeyUp(KeyCode.P))
			{
				// P toggles pause: any nonzero scale, including a cut-scene speed-up, becomes 0,
				// and resuming always sets 1.
				if (Time.timeScale != 0.0f)
				{
					Time.timeScale = 0.0f;
				}
				else
				{
					Time.timeScale = 1.0f;
				}
			}	
		
			// Debug dump for network data...
			if(Input.GetKeyUp(KeyCode.D))
			{
				GameSingletons.GetInstance().GetPlayerManager().DebugDump();
			}

			if(Input.GetKeyUp(KeyCode.Y))
			{
				// Y toggles the tally screen, closing it if open and otherwise opening it with
				// CloseWindow as the callback.
				if(UIManager.GetInstance().IsWindowAlreadyOpen( UIManager.GetInstance().GetTallyScreenWindow() ))
				{
					UIManager.GetInstance().GetTallyScreenWindow().Close();
				}
				else
				{
					UIManager.GetInstance().ShowTallyScreenWindow(UIManager.GetInstance().CloseWindow);
				}						
			}
			
			if (Input.GetKeyUp(KeyCode.L))
			{
				// If this step is in the list of map steps, then we need to go to the next level for debugging
				if (UIManager.GetInstance().IsWindowAlreadyOpen( UIManager.GetInstance().GetMapScreenWindow() ))
				{
					UIManager.GetInstance().GetMapScreenWindow().IncrementNextLevel();
				}
			}

			// Because of the else-if chain, only one of X, Z and C fires its event per frame, with
			// X taking precedence.
			if(Input.GetKeyUp(KeyCode.X))
			{
				string strEvent = "open_bridge_1";
				Debug.Log( " << " + strEvent + " >> " );
				EventManager.GetInstance().TriggerEvent( strEvent, null );
			}
			else if(Input.GetKeyUp(KeyCode.Z))
			{
				string strEvent = "dungeon_spawn_treasures";
				Debug.Log( " << " + strEvent + " >> " );
				EventManager.GetInstance().TriggerEvent( strEvent, null );
			}
			else if(Input.GetKeyUp(KeyCode.C))
			{
				string strEvent = "wave_end_event";
				Debug.Log( " << " + strEvent + " >> " );
				EventManager.GetInstance().TriggerEvent( strEvent, null );
			}
			
			if (Input.GetKeyUp(KeyCode.K))
			{
				// K shows a reward window for one gold statue vanity, passing its first asset
				// path.
				VanityInfo vi = VanityInfo.GetVanityInfoByID( "vanity_goldstatue" ) ;
				string[] buttonText = new string[1];

				SlotMachine.LootData lootInfo = new SlotMachine.LootData();
				lootInfo.lootID = vi.mVanityId; 
				lootInfo.count = 1;
				UIManager.GetInstance().ShowRewardWindow(buttonText, UIManager.GetInstance().CloseWindow, null, null, vi.mAssetPaths[0], lootInfo);
			}

            // While SkipCutScenes is on, cut scenes run at 20 times speed. The original scale is
            // saved once in mbOldTimeScale and put back when no cut scene plays.
            if ( SkipCutScenes )
            {
                HUDWindow hudWindow = UIManager.GetInstance().GetHUDWindow();
                if ( hudWindow.IsCutScenePlaying() == true )
                {
                    if ( mbOldTimeScale == -1.0f )
                    {
                        mbOldTimeScale = Time.timeScale;
                    }
                    Time.timeScale = 20.0f;

                    // (try to) close the speech window if it's open
                    SpeechWindow speechWindow = UIManager.GetInstance().GetSpeechWindow();
                    if ( UIManager.GetInstance().IsWindowAlreadyOpen( speechWindow ) == true )
                    {
                        speechWindow.OnCloseButtonClickCallback( false, null );
                    }
                }
                else
                {
                    // The saved scale is restored but kept, so the next cut scene does not
                    // overwrite it with 20.
                    if ( mbOldTimeScale != -1.0f )
                    {
                        Time.timeScale = mbOldTimeScale;
                    }
                }
            }
            else
            {
                // Turning SkipCutScenes off restores the saved scale once and clears the marker.
                if ( mbOldTimeScale != -1.0f )
                {
                    Time.timeScale = mbOldTimeScale;
                    mbOldTimeScale = -1.0f;
                }
            }

        }
    }

	int mPrevState_LevelScenarioVarianceSeed = -1;
	/// <summary>
	/// Starting at kMax means the first SetupLevelVariance call forwards the difficulty unless the
	/// inspector is also set to kMax.
	/// </summary>
	Level.eDifficulty mPrevState_LevelScenarioVarianceDifficulty = Level.eDifficulty.kMax;
	/// <summary>
	/// Forwards the inspector difficulty to LevelScenarioVariance only when it changed since the
	/// last call; with no registered instance it does nothing.
	/// </summary>
	public static void SetupLevelVariance()
	{
		if (sDebugCheats != null)
		{
			// check for change of state...
			if (sDebugCheats.mPrevState_LevelScenarioVarianceDifficulty != sDebugCheats.LevelScenarioVarianceDifficulty)
			{
	            sDebugCheats.mPrevState_LevelScenarioVarianceDifficulty = sDebugCheats.LevelScenarioVarianceDifficulty;
				LevelScenarioVariance.SetVarianceInputDifficulty( sDebugCheats.LevelScenarioVarianceDifficulty );
			}
		}
	}

	/// <summary>
	/// The getter returns MaxToys when no instance is registered; the setter writes straight to the
	/// registered instance, so one must exist.
	/// </summary>
	public static ToyManager.eToy placeCharacterOnLeft
	{
		get
		{
			if(sDebugCheats == null)
			{
				return ToyManager.eToy.MaxToys;
			}
			return sDebugCheats.PlaceCharacterOnLeft;
		}
		
		set
		{
			sDebugCheats.PlaceCharacterOnLeft = value;
		}
	}

	/// <summary>
	/// Each static getter from here on returns the instance field when one is registered and
	/// otherwise a fixed default, such as audio on here.
	/// </summary>
	public static bool audioEnabled
	{
		get
		{
			if(sDebugCheats == null)
			{
				return true;
			}
			return sDebugCheats.Audio;
		}
	}
	
	public static bool godMode
	{
		get
		{
			if(sDebugCheats == null)
			{
				return false;
			}
			return sDebugCheats.GodMode;
		}
	}
	
	public static bool enemyGodMode
	{
		get
		{
			if(sDebugCheats == null)
			{
				return false;
			}
			return sDebugCheats.EnemyGodMode;
		}
	}
	
	/// <summary>
	/// Without an instance the intro plays, while a registered instance left at the field's default
	/// of false skips it.
	/// </summary>
	public static bool playIntroSequence
	{
		get
		{
			if(sDebugCheats == null)
			{
				return true;
			}
			return sDebugCheats.PlayIntroSequence;
		}
	}
	
	public static float moveSpeedMultiplier
	{
		get
		{
			if(sDebugCheats == null)
			{
				return 1.0f;
			}
			return sDebugCheats.MoveSpeedMultiplier;
		}
	}
	
	public static bool showCameraInfo
	{
		get
		{
			if(sDebugCheats == null)
			{
				return false;
			}
			return sDebugCheats.ShowCameraInfo;
		}
	}
	
	/// <summary>
	/// The fallback 27 matches the field's initial value, as 40 does for maxDistanceBetweenPlayers.
	/// </summary>
	public static float experiencePickupDist
	{
		get
		{
			if(sDebugCheats == null)
			{
				return 27;
			}
			return sDebugCheats.ExperiencePickupDist;
		}
	}	
	
	public static int addToPlayerDamage
	{
		get
		{
			if(sDebugCheats == null)
			{
				return 0;
			}
			return sDebugCheats.AddToPlayerDamage;
		}
	}

	public static int addToEnemyDamage
	{
		get
		{
			if(sDebugCheats == null)
			{
				return 0;
			}
			return sDebugCheats.AddToEnemyDamage;
		}
	}
	
	public static bool playerLinkedMode
	{
		get
		{
			if(sDebugCheats == null)
			{
				return false;
			}
			return sDebugCheats.PlayerLinkedMode;
		}
	}
	
	public static float maxDistanceBetweenPlayers
	{
		get
		{
			if(sDebugCheats == null)
			{
				return 40;
			}
			return sDebugCheats.MaxDistanceBetweenPlayers;
		}
	}

	public static string serverIP
	{
		get
		{
			if(sDebugCheats == null)
			{
				return string.Empty;
			}
			return sDebugCheats.ServerIP;
		}
	}

	public static int serverPort
	{
		get
		{
			if(sDebugCheats == null)
			{
				return 0;
			}
			return sDebugCheats.ServerPort;
		}
	}

	public static bool logEvents
	{
		get
		{
			if(sDebugCheats == null)
			{
				return false;
			}
			return sDebugCheats.LogEvents;
		}
	}

	public static bool ignoreCollisions
	{
		get
		{
			if(sDebugCheats == null)
			{
				return false;
			}
			return sDebugCheats.IgnoreCollisions;
		}
	}
	
	public static bool disableLevelScenarioVariance
	{
		get
		{
			if(sDebugCheats == null)
			{
				return false;
			}
			return sDebugCheats.DisableLevelScenarioVariance;
		}
	}

	public static int levelScenarioVarianceTestIndex
	{
		get
		{
			if(sDebugCheats == null)
			{
				return -1;
			}
			return sDebugCheats.LevelScenarioVarianceTestIndex;
		}
	}
	
	public static bool printHitboxDamage
	{
		get
		{
			if(sDebugCheats == null)
			{
				return false;
			}
			return sDebugCheats.PrintHitboxDamage;
		}
	}

	public static bool equipOnPickup
	{
		get
		{
			if(sDebugCheats == null)
			{
				return false;
			}
			return sDebugCheats.EquipOnPickup;
		}
	}
    /// <summary>
    /// Unity calls this in the editor when gizmos draw, so these one-shot flags act outside play
    /// mode; unlike Update, it does not check for a registered instance.
    /// </summary>
    public void OnDrawGizmos()
    {
        if (DeleteSaveData)
        {
            DeleteSaveData = false;
            FileManager.Delete(PlayerEntitlement.GetSaveFileName(14));
        }


        if (ClearSplineControllerDebugPreview)
        {
            ClearSplineControllerDebugPreview = false;

            // Resets every SplineController's DebugPreview to 0, then copies the CameraInitArea
            // object's local position, rotation and scale onto the main camera.
            SplineController[] controllers = FindObjectsOfType<SplineController>();
            foreach (SplineController controller in controllers)
            {
                controller.DebugPreview = 0.0f;
            }

            GameObject camInitObject = GameObject.Find("CameraInitArea");
            if (camInitObject == null)
            {
                Debug.LogError("Couldn't find CameraInitArea\n");
            }
            else
            {
                Camera.main.transform.localPosition = camInitObject.transform.localPosition;
                Camera.main.transform.localRotation = camInitObject.transform.localRotation;
                Camera.main.transform.localScale = camInitObject.transform.localScale;
            }
        }
    }
}
