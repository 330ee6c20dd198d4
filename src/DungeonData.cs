/*
 * Keeps a static table from dungeon ID to its data and turns a dungeon ID into a random loot drop
 * by pulling that dungeon's slot machine.
 */
using UnityEngine;
using System.Collections.Generic;

public class DungeonData
{
	public string mID;
	public ToyManager.eToy mRequiredToy;
	public string mSlotMachineID;
	
	public static Dictionary<string, DungeonData> mDungeonToLootDropDatas = new Dictionary<string, DungeonData>();
	
	public DungeonData() {}
	
	public static void Register(string dungeonID, DungeonData d)
	{
		// Add throws on a repeated dungeon ID, so each ID registers once.
		mDungeonToLootDropDatas.Add(dungeonID, d);
	}
	
	public static DungeonData GetDungeonData(string dungeonID)
	{
		return mDungeonToLootDropDatas[dungeonID];
	}
	
	public static SlotMachine.LootData GetRandomLootDrop(string dungeonID, StatAttribute.AggregateData statData)
	{
		// Unknown IDs give null here, while GetDungeonData throws.
		if (mDungeonToLootDropDatas.ContainsKey(dungeonID))
		{
			DungeonData d = mDungeonToLootDropDatas[dungeonID];
			SlotMachine.LootData data = SlotMachine.PullSlot(d.mSlotMachineID, statData);
			return data;
		}
		else
		{
			return null;
		}
	}
}
