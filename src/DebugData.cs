/*
 * Stores default consumables, gem shard counts and a level progress value statically, and hands
 * them out only when not running with real hardware. GiveDefaultStuffToPlayer gives the queued
 * consumables to one player and then empties the queue. GiveDefaultStuffForGame gives gem shards
 * once per save, guarded by the entitlement's debug flag. It applies the level progress on every
 * call.
 */
using UnityEngine;
using System.Collections.Generic;

public class DebugData 
{
	private class DefaultConsumableData
	{
		public Consumable.eType type;
		public int count;
	}
	
	private static List<DefaultConsumableData> mDefaultConsumables = new List<DefaultConsumableData>();
	private static int mLevelMaxProgress = -1;
	/// <summary>
	/// Counts for the pickup types whose values are 5 to 7, indexed by type minus 5.
	/// </summary>
	private static int[] mGemShards = new int[3];
	
	public static void AddDefaultConsumable(Consumable.eType type, int count)
	{
		DefaultConsumableData d = new DefaultConsumableData();
		d.type = type;
		d.count = count;
		mDefaultConsumables.Add(d);
	}
	
	public static void SetLevelProgress(int t)
	{
		mLevelMaxProgress = t;
	}
	
	public static void AddDefaultGems(Pickup.eType type, int count)
	{
		// Only types with values 5, 6 or 7 fit: type 6 lands in slot 1. A repeated call overwrites
		// the count rather than adding to it.
		mGemShards[(int)type-5] = count;
	}
	
	public static void GiveDefaultStuffToPlayer(PlayerBase pb)
	{
		if (!DalnoviaControllerAPI.runningWithRealHardware())
		{
			GiveConsumables(pb);			
		}
	}
	
	public static void GiveDefaultStuffForGame()
	{
		if (!DalnoviaControllerAPI.runningWithRealHardware())
		{
			if (PlayerEntitlement.GetPlayerEntitlement().DebugDataRecieved() == false)
			{
				PlayerEntitlement.GetPlayerEntitlement().SetDebugDataRecieved();
				GiveGemShards();
			}

			GiveLevelData();
		}
	}
	
	// Called when we want to give the player x amount of each consumable.
	// This also assumes the local player will equip those consumablkes.
	private static void GiveConsumables(PlayerBase pb)
	{
		if (!DalnoviaControllerAPI.runningWithRealHardware() &&
			pb != null)
		{
			foreach(DefaultConsumableData data in mDefaultConsumables)
			{
				// Each consumable is entitled count times but added to an available slot only
				// once.
				for(int i=0; i<data.count; ++i)
				{
					pb.EntitleConsumable(data.type);
				}
				pb.AddToAvailableConsumableSlot(data.type);
			}
			
			// Clearing the list makes this a one-time grant, so a second player gets nothing.
			mDefaultConsumables.Clear();
		}
	}
	
	private static void GiveLevelData()
	{
		if (!DalnoviaControllerAPI.runningWithRealHardware())
		{
			PlayerEntitlement pe = PlayerEntitlement.GetPlayerEntitlement();

			// Progress stays -1 when SetLevelProgress was never called.
			pe.SetLevelProgress(mLevelMaxProgress);
			LevelData.DebugUnlockLevels(mLevelMaxProgress);			
		}
	}
	
	private static void GiveGemShards()
	{
		if (!DalnoviaControllerAPI.runningWithRealHardware())
		{
			PlayerEntitlement pe = PlayerEntitlement.GetPlayerEntitlement();
			for(int i=5; i<8; ++i)
			{
				pe.AddGemShard((Pickup.eType)i, mGemShards[i-5]);
			}
		}
	}
}
