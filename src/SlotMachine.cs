using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A weighted loot table from GameData/slot.machine.info.txt. A pull picks one drop with chance in
/// proportion to its weight; the puller's luck raises the weight of gold, health and vanity drops.
/// </summary>
public class SlotMachine
{
	/// <summary>
	/// One line of a machine: "lootdrops id,type,count,weight".
	/// </summary>
	public class LootDropData
	{
		public enum eLootType
		{
			None,
			Gold,
			Gem,
			Health,
			Vanity,
		}

		public string		lootID;
		public eLootType	lootType = eLootType.None;
		public int			count;
		public float		weight;
	}

	/// <summary>
	/// The result of a pull: what to give and how many.
	/// </summary>
	public class LootData
	{
		public string	lootID;
		public int		count;
	}

	public string mID;
	public List<LootDropData> mLootDrops = new List<LootDropData>();

	private static Dictionary<string, SlotMachine> sSlotMachines = new Dictionary<string, SlotMachine>();

	/// <summary>
	/// A machine registered again under the same id replaces the earlier one.
	/// </summary>
	public static void RegisterSlot(SlotMachine slotMachine)
	{
		sSlotMachines[slotMachine.mID] = slotMachine;
	}

	/// <summary>
	/// Picks one drop from the named machine. statData may be null (no luck bonus). Returns null
	/// when the machine is unknown or none of its drops has a positive weight.
	/// </summary>
	public static LootData PullSlot(string id, StatAttribute.AggregateData statData)
	{
		SlotMachine slotMachine;
		if (string.IsNullOrEmpty(id) || !sSlotMachines.TryGetValue(id, out slotMachine))
		{
			Debug.LogError("Missing slot machine: " + id + "\n");
			return null;
		}

		float luck = (statData != null) ? statData.mfLuck : 0.0f;

		float totalWeight = 0.0f;
		foreach (LootDropData drop in slotMachine.mLootDrops)
		{
			totalWeight += GetWeight(drop, luck);
		}
		if (totalWeight <= 0.0f)
		{
			return null;
		}

		// Random.value lies in [0, 1]; the pick falls into the drop whose weight band holds it.
		// The last drop with a weight takes the pick when rounding leaves it at the very top.
		float pick = Random.value * totalWeight;
		LootDropData chosen = null;
		foreach (LootDropData drop in slotMachine.mLootDrops)
		{
			float weight = GetWeight(drop, luck);
			if (weight <= 0.0f)
			{
				continue;
			}
			chosen = drop;
			if (pick < weight)
			{
				break;
			}
			pick -= weight;
		}

		LootData loot = new LootData();
		loot.lootID = chosen.lootID;
		loot.count = chosen.count;
		return loot;
	}

	/// <summary>
	/// Luck adds its multiple of the weight, as it does to coin pickups: luck 0.5 turns a gold
	/// weight of 10 into 15. Gems and untyped drops keep their weight.
	/// </summary>
	private static float GetWeight(LootDropData drop, float luck)
	{
		float multiplier = 0.0f;
		switch (drop.lootType)
		{
			case LootDropData.eLootType.Gold:
				multiplier = StatAttribute.kLuckGoldMultiplier;
				break;
			case LootDropData.eLootType.Health:
				multiplier = StatAttribute.kLuckHealthMultiplier;
				break;
			case LootDropData.eLootType.Vanity:
				multiplier = StatAttribute.kLuckVanityMultiplier;
				break;
		}
		float weight = drop.weight + drop.weight * luck * multiplier;
		return Mathf.Max(0.0f, weight);
	}
}
