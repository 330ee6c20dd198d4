/*
 * A clickable chest that rises into place and waits for the player to tap it. It then grants
 * either an attack or slot-machine loot, and finally sinks and destroys itself. A StateMachine
 * drives it: Start registers one handler per state and enters Inactive, and Update runs the
 * current handler each frame. Spawn moves it to Spawning, Idle validates the click, Opening waits,
 * and Opened shows a dialogue whose close leads to GiveContents and then Disappearing. Awake
 * subscribes to the loot-chosen and loot-given events, suffixed with the namespace, so choosing
 * one chest makes the other chests listening on the same names vanish.
 */
using UnityEngine;
using System;

public class Container : MonoBehaviour, IEventListener
{
	/// <summary>
	/// Receiving this event, under its namespaced name, sends the container straight to
	/// Disappearing.
	/// </summary>
	public const string kEventLootGiven			= "internal_container_loot_given";	//this event finishes component
	/// <summary>
	/// stateIdle raises this when this chest is picked, and every container listening on the same
	/// name reacts to it.
	/// </summary>
	public const string kEventLootChosen		= "internal_container_loot_chosen";	//when the container chest is opened by player

	/// <summary>
	/// State ids for mStateMachine; Start registers a handler for each one.
	/// </summary>
	private const int kState_Inactive			= 0;
	private const int kState_Spawning			= 1;
	private const int kState_Idle				= 2;
	private const int kState_Opening			= 3;
	private const int kState_Opened				= 4;
	private const int kState_Disappearing		= 5;
	private const int kState_GiveContents		= 6;

	/// <summary>
	/// Optional suffix for both event names; for example "a" turns the chosen event into
	/// "internal_container_loot_chosen_a". It must be set before Awake runs.
	/// </summary>
	public string 	mEventNamespace;	
	private string	mEventLootGiven;
	private string	mEventLootChosen;

	/// <summary>
	/// Slot machine id that SlotMachine.PullSlot uses when a loot chest opens.
	/// </summary>
	public string mSlotMachine = "fire_dungeon_rama";
	
	/// <summary>
	/// Distance the chest drops on entering Inactive; Spawning climbs back by the same amount.
	/// </summary>
	public float mInactiveYOffset = 5.0f;
    /// <summary>
    /// When false, this chest ignores loot-chosen broadcasts and stays after another chest is
    /// picked.
    /// </summary>
    public bool mbDissapearOnChoose = true;
	
	/// <summary>
	/// Resting local position recorded in Start; Spawning moves the chest toward it.
	/// </summary>
	private Vector3 mOriginalPos;
	
	//loot specific properties
	public bool mAttackOrLoot = false;
	/// <summary>
	/// Set before the loot-chosen broadcast, so this chest ignores its own event and keeps opening.
	/// </summary>
	private bool mChosen = false;

	//attack specific properties
	private AttackInfo mAttackInfo = null;

	//loot specific
	private SlotMachine.LootData mLoot;
	
	/// <summary>
	/// When true, Disappearing destroys the object on its first frame instead of after the sink.
	/// </summary>
	public bool mDestroyImmediately = false;
	/// <summary>
	/// Countdown shared by Opening and Disappearing; each resets it on its first frame.
	/// </summary>
	private float mTimer;
	/// <summary>
	/// Seconds Opening waits before moving to Opened.
	/// </summary>
	public float mfStartDelay = 1.5f;
	
	private GameObject mItemUIGO = null;
	
	/// <summary>
	/// Must have its handlers registered in Start before Update drives it.
	/// </summary>
	StateMachine mStateMachine = new StateMachine();
	
	/// <summary>
	/// Portrait for speech windows; when it is null, the simple window without a portrait is shown
	/// instead.
	/// </summary>
	public string PortraitSpriteName;

	/// <summary>
	/// Switches to attack mode; stateIdle checks the attack's toy type, id and save id against the
	/// local player.
	/// </summary>
	public void SetupAsAttack(AttackInfo ai)
	{
		mAttackOrLoot = true;
		mAttackInfo = ai;
	}
	
	/// <summary>
	/// Switches to loot mode; the reward itself is pulled from mSlotMachine when the chest opens.
	/// </summary>
	public void SetupAsLoot(string lootID)
	{
		mAttackOrLoot = false;
	}

	public void setSlotMachine( string slotID )
	{
		mSlotMachine = slotID;
	}

	public void setMessageAvatar(string portraitSpriteName)
	{
		PortraitSpriteName = portraitSpriteName;
	}
	
	public bool IsChosen()
	{
		return mChosen == true;
	}
	
	/// <summary>
	/// Acts only from Inactive, so calls made while the chest is rising, idle or opening are
	/// ignored.
	/// </summary>
	public void Spawn()
	{
		if (mStateMachine.currentState() == kState_Inactive)
		{
			mStateMachine.changeState(kState_Spawning);
		}
	}
	
	/// <summary>
	/// Jumps to Disappearing from any state, skipping the reward.
	/// </summary>
	public void AutoDisappear()
	{
		mStateMachine.changeState(kState_Disappearing);
	}
	
	public void Awake()
	{
		this.mEventLootGiven = kEventLootGiven;
		this.mEventLootChosen = kEventLootChosen;
		if (!string.IsNullOrEmpty(this.mEventNamespace))
		{
			this.mEventLootGiven += "_" + this.mEventNamespace;
			this.mEventLootChosen += "_" + this.mEventNamespace;
		}
		// Both listeners use the final namespaced names.
		EventManager.GetInstance().AddListener(this.mEventLootGiven, this);
		EventManager.GetInstance().AddListener(this.mEventLootChosen, this);
	}
	
	// Use this for initialization
	public void Start () 
	{
		mStateMachine.registerStateHandler(kState_Inactive,            stateInactive);
		mStateMachine.registerStateHandler(kState_Spawning,            stateSpawning);
		mStateMachine.registerStateHandler(kState_Idle,                stateIdle);
		mStateMachine.registerStateHandler(kState_Opening,             stateOpening);
		mStateMachine.registerStateHandler(kState_Opened,              stateOpened);
		mStateMachine.registerStateHandler(kState_Disappearing,        stateDisappearing);
		mStateMachine.registerStateHandler(kState_GiveContents,		   stateGiveContents);

		// Entering Inactive lowers the chest by mInactiveYOffset on the handler's first frame.
		mStateMachine.changeState(kState_Inactive);
		
		mOriginalPos = transform.localPosition;
	}
		
	public void OnEvent(string eventString, string userData)
	{
		if (eventString == mEventLootGiven)
		{
			// Unity reports a destroyed component as null here, so a still-registered listener
			// whose object is gone does nothing.
			if(this != null)
			{
				// The Default layer is outside the Selectable mask that CheckClicked raycasts
				// against, so the chest can no longer be tapped.
				gameObject.layer = LayerMask.NameToLayer("Default");
				mStateMachine.changeState(kState_Disappearing);
			}
		}
		else if (eventString == mEventLootChosen)
		{
			// The chest that was picked has mChosen set, so only the other chests disappear.
			if (mChosen == false && mbDissapearOnChoose)
			{	
				if (this != null)
				{
					gameObject.layer = LayerMask.NameToLayer("Default");
					mStateMachine.changeState(kState_Disappearing);
				}
			}

		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		mStateMachine.runStates();
	}


//STATE HANDLERS
	
	void stateInactive(bool bFirstFrame)
	{
		if (bFirstFrame == true)
		{
			Vector3 newPos = transform.localPosition;
			newPos.y -= mInactiveYOffset;
			transform.localPosition = newPos;
		}
	}
	
	void stateSpawning(bool bFirstFrame)
	{
		if (bFirstFrame == true)
		{
			GameObject prefab = Resources.Load("Prefabs/Effects/large_fire_explosion") as GameObject;
			Utils.spawnOneShotPrefab(prefab, transform.position, 4.0f);
		}
	
		// Moves 0.1 units per frame, so the default 5-unit offset takes 50 frames. MoveTowards
		// lands exactly on the target, which makes the equality test end the state.
		transform.localPosition = Vector3.MoveTowards(transform.localPosition,mOriginalPos,0.1f);
		if(transform.localPosition == mOriginalPos)
		{
			mStateMachine.changeState(kState_Idle);
		}
	}
	
	//glow and do spin while waiting for player to select it
	void stateIdle(bool bFirstFrame)
	{
		if (bFirstFrame == true)
		{
			// Spin and bob are enabled only while the chest waits to be picked.
			SpinAndBob sab = gameObject.GetComponent<SpinAndBob>();
			if (sab != null)
			{
				sab.enabled = true;
			}
		}
	
		if (CheckClicked() == true)	
		{
			// A tap is ignored while a speech window is open, so refusal messages don't stack.
			if (UIManager.GetInstance().IsWindowAlreadyOpen(UIManager.GetInstance().GetSpeechWindow()))
			{
				return;
			}
			
			bool result = false;
						
			PlayerManager.GetInstance().GetLocalPlayerController().stopAll();		
			if (mAttackOrLoot == true)
			{
				PlayerBase pb = PlayerManager.GetInstance().GetLocalPlayerBase();
				if (pb != null)
				{
					bool alreadyOwned = pb.IsAttackOwned(mAttackInfo.mID);
					// An attack can only be taken by a player whose toy type matches the attack's
					// toy type.
					bool canHaveAttack = (pb.ToyType == mAttackInfo.mToyType);
					int requiredLevel = CharacterData.GetRequiredLevelForAttackGrant(mAttackInfo.mToyType, mAttackInfo.mID);
	
					// The branch below still handles an owned attack: result stays false and
					// nothing happens.
					Utils.Assert(alreadyOwned == false, "Player already owns this attack??  Check how did this Container get spawned?");
		
					if (alreadyOwned == false)
					{
						if (canHaveAttack == false)
						{
							string toyType = ToyManager.GetStringFromToyType(mAttackInfo.mToyType);
							// Capitalises the first letter, turning "abc" into "Abc".
							toyType = char.ToUpper(toyType[0]) + toyType.Substring(1);
							string[] texts = new string[1] {"You must be " + GlobalData.goalTextColor + toyType + GlobalData.endTextColor + " in order to obtain this attack."};
							if (this.PortraitSpriteName != null)
							{
								UIManager.GetInstance().ShowSpeechWindowCharacter(texts, UIManager.GetInstance().CloseWindow, null, null, this.PortraitSpriteName);
							}
							else
							{
								UIManager.GetInstance().ShowSpeechWindowSimple(texts, UIManager.GetInstance().CloseWindow, null, null);
							}
							
							return;
						}
						
						// For example, an attack that needs level 5 is refused for a level 4
						// player, and the chest stays idle.
						if (requiredLevel > pb.GetLevel())
						{
							string[] texts = new string[1] {"You are not strong enough yet.  This attack is available at " + GlobalData.goalTextColor + "Level " + requiredLevel + GlobalData.endTextColor + "."};
							if (this.PortraitSpriteName != null)
							{
								UIManager.GetInstance().ShowSpeechWindowCharacter(texts, UIManager.GetInstance().CloseWindow, null, null, this.PortraitSpriteName);
							}
							else
							{
								UIManager.GetInstance().ShowSpeechWindowSimple(texts, UIManager.GetInstance().CloseWindow, null, null);
							}
							return;
						}
						
						// Attacks with save id 1 or lower skip the prerequisite check.
						if (mAttackInfo.mSaveID > 1 && pb.hasPrerequisitesForAttack(mAttackInfo) == false)
						{
							string[] texts = new string[1] {"You must obtain all available lower level attacks before obtaining this attack."};
							if (this.PortraitSpriteName != null)
							{
								UIManager.GetInstance().ShowSpeechWindowCharacter(texts, UIManager.GetInstance().CloseWindow, null, null, this.PortraitSpriteName);
							}
							else
							{
								UIManager.GetInstance().ShowSpeechWindowSimple(texts, UIManager.GetInstance().CloseWindow, null, null);
							}
							return;
						}
						
						result = true;
					}
				}
			}
			else
			{
				// Loot chests have no conditions; any valid tap opens them.
				result = true;
			}
			
			if (result == true)
			{
				// mChosen is set before the broadcast so this chest's own OnEvent leaves it alone.
				mChosen = true;			
				//make sure any other managers know this has been chosen
				EventManager.GetInstance().TriggerEvent(mEventLootChosen, null);
				mStateMachine.changeState(kState_Opening);
				// Player input is switched off while the chest opens.
				GameManager.GetInstance().EnableInput(false);
			}
		}
			
	}
	
	void stateOpening(bool bFirstFrame)
	{
		if (bFirstFrame)
		{
			mTimer = mfStartDelay;
		}
		// The timer is checked before it is decremented, so the default 1.5 s wait lasts one extra
		// frame.
		if (mTimer <= 0)
		{
			mStateMachine.changeState(kState_Opened);
		}
		mTimer -= Time.deltaTime;	
	}
	
	void stateOpened(bool bFirstFrame)
	{
		if (bFirstFrame)
		{
			// The dialogue is shown only when the level check passes here; closing it is what
			// advances to GiveContents.
			if (mAttackOrLoot)
			{
				PlayerBase pb = PlayerManager.GetInstance().GetLocalPlayerBase();
				if (pb != null)
				{		
					int requiredLevel = CharacterData.GetRequiredLevelForAttackGrant(pb.getToyID(), mAttackInfo.mID);
					if (requiredLevel <= pb.GetLevel())
					{
						string iconPath = "Prefabs/Items/GrantAttackIcon";
						string dialogue = "You have been granted " + GlobalData.goalTextColor + mAttackInfo.mName + GlobalData.endTextColor + ".";
						string[] texts = new string[1] {dialogue};
						ShowDialogue(dialogue, iconPath);
					}
				}
			}
			else
			{
				PlayerBase pb = PlayerManager.GetInstance().GetLocalPlayerBase();
				StatAttribute.AggregateData data = null;
				if (pb != null)
				{
					data = pb.GetAggregateStatsData();
				}
				// Data stays null when there is no local player, and it is passed to the slot pull
				// as is.
				mLoot = SlotMachine.PullSlot(mSlotMachine, data);
				
				string dialogue = "You have found " + GlobalData.goalTextColor + GlobalData.goalTextColor
					+ VanityInfo.GetVanityInfoByID(mLoot.lootID).mName + GlobalData.endTextColor + ".";
				
				ShowDialogue(dialogue, VanityInfo.GetVanityInfoByID(mLoot.lootID).GetPrefabPathFromVanityID());
			}
		}
	}
	
	//presents a dialogue box to player before the attack/loot is granted
	private void ShowDialogue(string text, string itemPrefabPath)
	{
		// Attack chests use a speech window, and loot chests use a reward window that also
		// receives mLoot. Both close through OnDialogueClose.
		string[] texts = new string[1] { text };

		if (mAttackOrLoot)
		{
			if (this.PortraitSpriteName != null)
			{
				UIManager.GetInstance().ShowSpeechWindowCharacter(texts, OnDialogueClose, null, null, this.PortraitSpriteName);
			}
			else
			{
				UIManager.GetInstance().ShowSpeechWindowSimple(texts, OnDialogueClose, null, null);
			}
		}
		else
		{
			UIManager.GetInstance().ShowRewardWindow(texts, OnDialogueClose, null, null, itemPrefabPath, mLoot);			
		}
	}
	
	/// <summary>
	/// The only path into GiveContents, so the reward is granted only after the player closes the
	/// dialogue.
	/// </summary>
	private void OnDialogueClose()
	{
		UIManager.GetInstance().CloseWindow();
		mStateMachine.changeState(kState_GiveContents);
	}
	
	void stateDisappearing(bool bFirstFrame)
	{
		if (bFirstFrame == true)
		{
			// The sink below runs while this countdown is positive, then the object is destroyed.
			mTimer = 1.0f; //must be enough time for visual to settle and look clean
			GameObject prefab = Resources.Load("Prefabs/Effects/large_fire_explosion") as GameObject;
			// Each effect is instantiated first so its scale can change without altering the
			// loaded asset. The copy is passed to spawnOneShotPrefab and then destroyed.
			GameObject temp = (GameObject)(GameObject.Instantiate(prefab));
			Utils.spawnOneShotPrefab(temp, transform.position, 4.0f);
			GameObject.Destroy(temp);
			
			prefab = Resources.Load("Prefabs/Effects/lava_steam") as GameObject;
			temp = (GameObject)(GameObject.Instantiate(prefab));
			temp.transform.localScale *= 2.0f;
			Utils.spawnOneShotPrefab(temp, transform.position, 4.0f);
			GameObject.Destroy(temp);
			
			prefab = Resources.Load("Prefabs/Effects/fire_jet_explosion_mid_air") as GameObject;
			temp = (GameObject)(GameObject.Instantiate(prefab));
			temp.transform.localScale *= 3.0f;
			Utils.spawnOneShotPrefab(temp, transform.position, 4.0f);
			GameObject.Destroy(temp);
			// Destroying here skips the sinking animation.
			if (mDestroyImmediately)
			{
				UnityEngine.GameObject.Destroy(gameObject);
			}
		}

		if (mTimer > 0.0f)
		{
			// The chest drops 0.05 units per frame until the timer runs out.
			float yOffset = 0.05f;
			
			Vector3 newPos = transform.localPosition;
			newPos.y -= yOffset;
			transform.localPosition = newPos;
			
			BoxCollider bc = GetComponent<BoxCollider>() as BoxCollider;
			// The collider centre is raised to offset the drop. With localScale.y 2 it rises 0.025
			// local units, which matches 0.05 after scaling, so the clickable area stays put.
			bc.center += new Vector3(0.0f, yOffset * (1.0f / transform.localScale.y), 0.0f);
		}
		else
		{
			// The object is reset to the Default layer before it is destroyed.
			if (this.gameObject.layer != LayerMask.NameToLayer("Default"))
			{
				this.gameObject.layer = LayerMask.NameToLayer("Default");
			}
			UnityEngine.GameObject.Destroy(gameObject);
		}
		
		mTimer -= Time.deltaTime;
	}
	
	void stateGiveContents(bool bFirstFrame)
	{
		// Rewards are granted only on the first frame, so they are given once.
		if (bFirstFrame)
		{
			//give the player attacks here
			PlayerBase pb = PlayerManager.GetInstance().GetLocalPlayerBase();
			if (pb!= null)
			{
				if (mAttackOrLoot)
				{
					// The attack is entitled first, then placed into a free attack slot.
					pb.EntitleAttack(mAttackInfo.mID);
				
					//smart equip
					pb.AddToAvailableAttackSlot(mAttackInfo.mID);
				}
				else
				{
					// Gold amount is value times count; for example, mValue 10 and count 3 give 30
					// gold.
					if(VanityInfo.IsNotRealVanity_IsGold(mLoot.lootID))//real gold vs vanity wearables
					{
						VanityInfo vi = VanityInfo.GetVanityInfoByID(mLoot.lootID);
						pb.pickupCollected(Pickup.eType.kGoldCoin, vi.mValue * mLoot.count);
					}
					else if(VanityInfo.IsNotRealVanity_IsGem(mLoot.lootID)) //real gem would have been handled in Pickup class
					{
						// Only the three ids below map to a gem type; any other id keeps kInvalid.
						Pickup.eType realGemType = Pickup.eType.kInvalid;
						VanityInfo gi = VanityInfo.GetVanityInfoByID(mLoot.lootID);
						
						if (mLoot.lootID == "vanity_gem_level_3_health")
							realGemType = Pickup.eType.kGemShardHealth;
						else if (mLoot.lootID == "vanity_gem_level_3_damage")
							realGemType = Pickup.eType.kGemMin;
						else if (mLoot.lootID == "vanity_gem_level_3_loot")
							realGemType = Pickup.eType.kGemShardLoot;
							
						
						pb.pickupCollected( realGemType, gi.mValue * mLoot.count);
					}
					else
					{
						//Registering the newly found item with entitlements for when its time to save the progress later 
						PlayerEntitlement.GetPlayerEntitlement().EntitleVanity(mLoot.lootID);
					}
					// Cleared only for loot chests; attack chests keep it set.
					mChosen = false;
				}
			}
			
			//make sure to remove the item from UI
			UnityEngine.Object.Destroy(mItemUIGO);
			mItemUIGO = null;
		}

		// Runs every time this handler is called, so the state lasts a single frame.
		mStateMachine.changeState(kState_Disappearing);
	}
	
	/// <summary>
	/// Scales the object so its largest half-extent becomes 0.4. For example, an extent of 2 at
	/// scale 1 gives scale 0.2. It then adds a spin with no bob.
	/// </summary>
	void SetupItemInUI(GameObject go)
	{
		Utils.SetLayerRecurse(go, ObjectLayer.kNGUI);
		go.transform.localPosition = Vector3.zero;
		Bounds b = Utils.getRendererBounds(go);
		float item_max = Mathf.Max(b.extents.x, b.extents.y);
		item_max = Mathf.Max(b.extents.z, item_max);
		float size = 0.4f;
		go.transform.localScale = new Vector3(size / item_max, size / item_max, size/ item_max);
		
		SpinAndBob sab = go.AddComponent<SpinAndBob>();
		sab.SpinSpeed = 50.0f;
		sab.BobSpeed = 0;
		sab.BobAmplitude = 0f;
	}
	
	/// <summary>
	/// Spawns the prefab 3 units above the chest with a spin and a bob.
	/// </summary>
	GameObject PlaceItemInWorld(string prefabPath)
	{
		GameObject asset = Resources.Load(prefabPath) as GameObject;
		GameObject temp = (GameObject)GameObject.Instantiate(asset);
		Vector3 newPos = transform.position;
		newPos.y += 3.0f;
		temp.transform.localPosition = newPos;
		SpinAndBob sab = temp.AddComponent<SpinAndBob>();
		sab.SpinSpeed = 10.0f;
		sab.BobSpeed = 100.0f;
		sab.BobAmplitude = 0.75f;
		
		return temp;
	}
		
	/// <summary>
	/// True only on the frame a touch begins and a ray within 1000 units on the Selectable layer
	/// first hits this object.
	/// </summary>
	private bool CheckClicked()
	{
		GameInput gi = GameManager.GetInstance().GetGameInput();
		if (gi != null && GameManager.GetInstance().GetGameInput().GetTouchEvent() == GameInput.eTouchEvent.kBeginTouch)
		{
			Vector2 pos = GameManager.GetInstance().GetGameInput().GetTouchPos();
	
			Ray ray = new Ray();
			ray = Camera.main.ScreenPointToRay(pos);
			
			int layerMask = LayerMask.GetMask("Selectable");
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit, 1000, layerMask) == true)
			{
				if (hit.collider.gameObject == this.gameObject)
				{
					return true;
				}
			}
		}
		
		return false;
	}
}
