/*
 * Checks that a dungeon draws its random loot from the slot machine it names. A machine with
 * weighted drops is registered, a dungeon pointing at it is registered, and 4000 draws are counted
 * by loot ID. A dungeon naming a machine that was never registered must give null. Fresh GUID
 * suffixes keep every test's IDs apart from any registered earlier in the same process.
 */
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LootTests : Engine
    {
        // A dungeon's loot comes from its slot machine, registered as DataFileParser registers them.
        private static string RegisterDungeon(string slotMachineID)
        {
            // The "N" format gives 32 hex digits with no hyphens, so each call registers under a
            // new key.
            string dungeonID = "test.dungeon." + Guid.NewGuid().ToString("N");
            DungeonData dungeon = new DungeonData();
            dungeon.mID = dungeonID;
            dungeon.mSlotMachineID = slotMachineID;
            DungeonData.Register(dungeonID, dungeon);
            return dungeonID;
        }

        private static SlotMachine.LootDropData Drop(string lootID, int count, float weight)
        {
            SlotMachine.LootDropData drop = new SlotMachine.LootDropData();
            drop.lootID = lootID;
            drop.count = count;
            drop.weight = weight;
            return drop;
        }

        [Fact]
        public void DungeonLootFollowsTheSlotMachineWeights()
        {
            SlotMachine machine = new SlotMachine();
            machine.mID = "test.slot." + Guid.NewGuid().ToString("N");
            machine.mLootDrops.Add(Drop("common", 5, 3.0f));
            machine.mLootDrops.Add(Drop("never", 1, 0.0f));
            machine.mLootDrops.Add(Drop("rare", 2, 1.0f));
            SlotMachine.RegisterSlot(machine);
            string dungeonID = RegisterDungeon(machine.mID);

            // Seeds UnityEngine.Random before the loop so the draws come out the same from run to
            // run.
            UnityEngine.Random.seed = 1234;
            int common = 0;
            int rare = 0;
            for (int i = 0; i < 4000; i++)
            {
                SlotMachine.LootData loot = DungeonData.GetRandomLootDrop(dungeonID, null);
                if (loot.lootID == "common")
                {
                    Assert.Equal(5, loot.count);
                    common++;
                }
                else
                {
                    Assert.Equal("rare", loot.lootID);
                    Assert.Equal(2, loot.count);
                    rare++;
                }
            }

            // Weights 3 : 0 : 1 give three quarters common, one quarter rare, never the weightless drop.
            Assert.InRange(common, 2850, 3150);
            // Expected counts are 4000 × 3/4 = 3000 and 4000 × 1/4 = 1000, each allowed ±150 for
            // chance.
            Assert.InRange(rare, 850, 1150);
        }

        [Fact]
        public void DungeonWithAnUnknownSlotMachineGivesNoLoot()
        {
            string dungeonID = RegisterDungeon("test.slot.missing." + Guid.NewGuid().ToString("N"));

            // Registering the dungeon does not check its machine; the missing machine shows only
            // at draw time, as a null result.
            Assert.Null(DungeonData.GetRandomLootDrop(dungeonID, null));
        }
    }
}
