/*
 * Runs a dungeon's reward room. SetupDungeon binds the scene's instance to the dungeon and
 * required-character data. It builds one attack coin per special attack that is not a starting
 * attack, and hides coins the local player already owns. After that, OnEvent drives it: the key
 * events plus a check event open a bridge once, completion or spawn-treasures fills each loot
 * container with a random drop, and spawn-treasures or the pedestal event spawns the coins. Update
 * keeps the one loot container the player chooses and makes the rest disappear.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelDungeon : MonoBehaviour, IEventListener
{
	public const string kEventDungeonComplete = "dungeon_complete";
	/// <summary>
	/// Not registered in Awake; OnEvent receives it only after SpawnPedestal adds the listener.
	/// </summary>
	public const string kEventActivateContainerAttack = "activate_attack_container";
	public const string kEventSpawnTreasures = "dungeon_spawn_treasures";
	public const string kEventCheckKeys = "check_got_keys";
	
	public string DungeonID;

	private LevelData mLevelData;
	private DungeonData mDungeonData;
	private CharacterData mCharacterData;
	/// <summary>
	/// Kept in the same order as ContainerAttack and CoinProxies; entry i also picks the coin
	/// prefab path at mCharacterData.mAttackCoins[i].
	/// </summary>
	private List<AttackInfo> mAvailableAttacks;

	private List<Container> mLootContainers = new List<Container>();

	public string PortraitSpriteName;

	public Container[] ContainerLoots;
	public Container[] ContainerAttack;
	public FootSwitchVisual PedestalPos;
	public CutSceneDialogue wrongCharDialogue;

	public GameObject StatueProxy;
	public GameObject[] CoinProxies;

	// Teleport
	public TeleportToLevel Teleport;

	private bool mSpawned = false;
	private bool mOneLootOpened = false;
	private Vector3 mPedestalOrigPos;
	private bool mRaisePedestal = false;

	/// <summary>
	/// For each available attack i, empties CoinProxies[i], instantiates the prefab named by
	/// mAttackCoins[i] under it at zero local offset, shows the attack icon on both coin faces and
	/// stores the coin's Container in a new ContainerAttack array. Example: 5 special attacks with
	/// 2 starters give 3 coins, in proxies 0 to 2.
	/// </summary>
	public void SetupGameObjects()
	{
		mAvailableAttacks = getAvailableAttacks();
		int count = mAvailableAttacks.Count;

		GameObject[] attackResource = new GameObject[count];
		GameObject[] fxAtt = new GameObject[count];
		ContainerAttack = new Container[count];

		for(int i = 0; i < count; i++)
		{
			Utils.DeleteAllChildren(CoinProxies[i]);
			attackResource[i] = Resources.Load(mCharacterData.mAttackCoins[i]) as GameObject;
			attackResource[i].GetComponent<SpinAndBob>().enabled = false;
			fxAtt[i] = Instantiate(attackResource[i], Vector3.zero, Quaternion.identity) as GameObject;
			fxAtt[i].transform.parent = CoinProxies[i].transform;
			fxAtt[i].transform.localRotation = Quaternion.identity;
			fxAtt[i].transform.localPosition = Vector3.zero;

			// set icon
			UISprite spriteFront = Utils.findChildRecurse(fxAtt[i], "sprite_front").GetComponent<UISprite>();
			UISprite spriteBack = Utils.findChildRecurse(fxAtt[i], "sprite_back").GetComponent<UISprite>();
			spriteFront.spriteName = spriteBack.spriteName = mAvailableAttacks[i].mIcon;

			ContainerAttack[i] = fxAtt[i].GetComponent<Container>();
			if(PortraitSpriteName != null)
			{
				ContainerAttack[i].setMessageAvatar(PortraitSpriteName);
			}
		}
	}

	/// <summary>
	/// Keeps the mSpecialAttackInfos order and drops any attack whose mID is listed in
	/// mStartingAttacks; the result is empty when every special attack is a starter.
	/// </summary>
	private List<AttackInfo> getAvailableAttacks()
	{

		List<AttackInfo> availableAttacks = new List<AttackInfo>();
		foreach(AttackInfo atk in mCharacterData.mSpecialAttackInfos)
		{
			// filter out starter attack
			if(!mCharacterData.mStartingAttacks.Contains(atk.mID))
			{
				availableAttacks.Add(atk);
			}
		}
		return availableAttacks;
	}

	/// <summary>
	/// Static entry point: caches the GameSingletons instance as mInstance, loads dungeon data by
	/// the level's dungeon id and character data by the dungeon's required toy, then builds and
	/// filters the coins before enabling the component.
	/// </summary>
	public static void SetupDungeon(LevelData levelData)
	{
		mInstance = GameSingletons.GetInstance().GetLevelDungeon();
		LevelDungeon inst = mInstance;
		inst.mLevelData = levelData;
		inst.mDungeonData = DungeonData.GetDungeonData(levelData.mDungeonId);
		if (inst.mDungeonData == null)
		{
			Debug.Log("Dungeon Data is null!");
		}
		inst.mCharacterData = CharacterData.GetCharacterData(inst.mDungeonData.mRequiredToy);
		inst.SetupGameObjects();
		inst.updateAttacksToShow();
		
		// If the component starts disabled in the scene, Unity holds back its Start and Update
		// until here, so Start reads the data set above.
		inst.enabled = true;
	}

	private static LevelDungeon mInstance = null;
	public static LevelDungeon GetInstance()
	{
		if(mInstance != null)
		{
			return mInstance;
		}
		return null;
	}

	/// <summary>
	/// Awake runs before SetupDungeon, so events arriving earlier hit OnEvent's null-data guard and
	/// are dropped.
	/// </summary>
	public void Awake()
	{
		EventManager.GetInstance().AddListener(kEventDungeonComplete, this);
		EventManager.GetInstance().AddListener(kEventSpawnTreasures, this);
		EventManager.GetInstance().AddListener("Runtime_ToyManager_ToyPlaced", this);

		EventManager.GetInstance().AddListener(mGotKeyOneEvent, this);
		EventManager.GetInstance().AddListener(mGotKeyTwoEvent, this);
		EventManager.GetInstance().AddListener(kEventCheckKeys, this);
	}

	public void Start()
	{
		UpdatePedestal();
		UpdateContainerSlotMachines();
	}

	private void UpdateContainerSlotMachines()
	{
		foreach (Container container in ContainerLoots)
		{
			container.setSlotMachine(mDungeonData.mSlotMachineID);
		}
	}

	public void SpawnTreasuresAfterDelay(float seconds)
	{
		StartCoroutine(FireEvtAfterDelay(seconds, kEventSpawnTreasures));
	}

	private IEnumerator<WaitForSeconds> FireEvtAfterDelay(float seconds, string evt)
	{
		yield return new WaitForSeconds(seconds);

		EventManager.GetInstance().TriggerEvent(evt, null);
	}

	/// <summary>
	/// Pairs attacks with ContainerAttack by index and shows only coins for attacks the local
	/// player lacks; attacks past the array's end are skipped, and nothing changes without a local
	/// player.
	/// </summary>
	private void updateAttacksToShow()
	{
		PlayerBase plyr = PlayerManager.GetInstance().GetLocalPlayerBase();
		if (plyr != null)
		{
			int idx = 0;
			foreach (AttackInfo att in mAvailableAttacks)
			{
				if (idx < ContainerAttack.Length)
				{
					if (ContainerAttack[idx] != null)
					{
						ContainerAttack[idx].SetupAsAttack(att);
						if (plyr.IsAttackOwned(att.mID))
						{
							ContainerAttack[idx].gameObject.SetActive(false);
						}
						else
						{
							ContainerAttack[idx].gameObject.SetActive(true);
						}
					}
					idx++;
				}

			}
		}
	}

	public string mGotKeyOneEvent;
	public string mGotKeyTwoEvent;

	private bool mbGotKeyOne = false;
	private bool mbGotKeyTwo = false;

	private bool mbBridgeOpen = false;

	/// <summary>
	/// The checks are separate ifs, so one event can match several branches: kEventSpawnTreasures
	/// both rolls new loot and spawns the coins. Key flags only latch true; e.g. key one, check,
	/// key two, check fires open_bridge_1 on the second check, and mbBridgeOpen stops it from
	/// firing again.
	/// </summary>
	public void OnEvent(string eventString, string userData)
	{		
		if (mDungeonData == null)
		{
			Debug.Log("Dungeon data is null in Level Dungeon : " + gameObject.name);
			return;
		}
		if ( eventString == mGotKeyOneEvent )
		{
			mbGotKeyOne = true;
		}
		if ( eventString == mGotKeyTwoEvent )
		{
			mbGotKeyTwo = true;
		}
		if ( eventString == kEventCheckKeys)
		{
			if (mbGotKeyOne && mbGotKeyTwo)
			{
				if (!mbBridgeOpen)
				{
					mbBridgeOpen = true;

					EventManager.GetInstance().TriggerEvent("open_bridge_1", null);

				}
			}
		}
		if (eventString == "Runtime_ToyManager_ToyPlaced")
		{
			updateAttacksToShow();
		}
		else if(eventString == kEventDungeonComplete || eventString == kEventSpawnTreasures)
		{
			mLootContainers.Clear();
			mSpawned = true;
			mOneLootOpened = false;
			SpawnLoots();
		}
		if(eventString == kEventActivateContainerAttack || eventString == kEventSpawnTreasures)
		{
			if(mDungeonData != null)
			{
				SpawnAttacks();
			}
		}
	}

	private void SpawnAttacks()
	{
		foreach (Container attackItem in ContainerAttack)
		{
			if (attackItem != null)
			{
				attackItem.Spawn();
			}
		}
	}

	/// <summary>
	/// Builds the refusal line from the required toy's name with its first letter capitalised, e.g.
	/// "abc" becomes "Abc".
	/// </summary>
	private void UpdatePedestal()
	{
		if (wrongCharDialogue != null)
		{
			string charname = ToyManager.GetStringFromToyType(mDungeonData.mRequiredToy);
			charname = char.ToUpper(charname[0]) + charname.Substring(1);
			string[] dialogue = { "Only " + charname + " can enter this dungeon.", };
			wrongCharDialogue.setDialogueTexts(dialogue);
		}
	}

	/// <summary>
	/// Does nothing without a local player or when that character has no attacks left to grant.
	/// Otherwise it shows the pedestal and makes its switch fire kEventActivateContainerAttack once
	/// for the dungeon's toy. It also starts the raise in Update and listens for that event.
	/// </summary>
	private void SpawnPedestal()
	{
		PlayerBase plyr = PlayerManager.GetInstance().GetLocalPlayerBase();
		if (plyr != null)
		{
			ToyManager.eToy plyrToyId = plyr.getToyID();
			// If no attacks to grant, don't spawn the attack token
			if (!CharacterData.AnyAttacksToGrant(plyrToyId))
			{
				return;
			}
		}
		else
		{
			return;
		}

		PedestalPos.gameObject.SetActive(true);
		GameObject ped = PedestalPos.gameObject;
		TriggerSwitch trs = ped.GetComponentInChildren<TriggerSwitch>();
		trs.RequiredToyType = mDungeonData.mRequiredToy;
		trs.mEventOnEnter = kEventActivateContainerAttack;
		trs.mTriggerOnlyOnce = true;
		mRaisePedestal = true;

		// Register the event
		EventManager.GetInstance().AddListener(kEventActivateContainerAttack, this);
	}

	/// <summary>
	/// Each container draws its own drop for this dungeon, using the local player's aggregate stats
	/// when a player exists and null otherwise.
	/// </summary>
	private void SpawnLoots()
	{
		GameObject goldRes = Resources.Load("Prefabs/Items/PickupGoldCoin") as GameObject;
		
		for (int i = 0; i < ContainerLoots.Length; i++)
		{
			GameObject loot = ContainerLoots[i].gameObject;
			PlayerBase playerBase = PlayerManager.GetInstance().GetLocalPlayerBase();
			StatAttribute.AggregateData aggData = null;
			if (playerBase != null)
			{
				aggData = playerBase.GetAggregateStatsData();
			}
			SlotMachine.LootData lootData = DungeonData.GetRandomLootDrop(mDungeonData.mID, aggData);
			string item = lootData.lootID;
			
			Container container = loot.GetComponent<Container>();
			container.SetupAsLoot(item);
			container.Spawn();
			
			mLootContainers.Add(container);
		}
	}

	void Update()
	{
		
		if(!mOneLootOpened && mSpawned)
		{
			foreach(Container loot in mLootContainers)
			{
				if(loot.IsChosen())
				{
					mOneLootOpened = true;
					// The removal inside foreach is followed straight by break, since continuing
					// the enumeration after a change would throw. Example: with three containers
					// and the second chosen, the other two get AutoDisappear, and mOneLootOpened
					// stops the scan until the next spawn event.
					mLootContainers.Remove(loot);
					break;
				}
			}
			if(mOneLootOpened)
			{
				for(int i = mLootContainers.Count-1; i > -1; i--)
				{
					// auto disappearance
					mLootContainers[i].AutoDisappear();
				}
			}
		}
		//Pedestal raising up set up.
		if(mRaisePedestal == true)
		{
			// Moves at most 0.1 units per frame, not scaled by time; MoveTowards lands exactly on
			// the target once close, so the equality check ends the raise.
			PedestalPos.transform.position = Vector3.MoveTowards(PedestalPos.transform.position, mPedestalOrigPos, 0.1f);
			if(PedestalPos.transform.position == mPedestalOrigPos)
			{
				mRaisePedestal = false;
			}
		}
	}
}
