/*
 * Exercises the attack slots that a SlotController on the player hands out through Utils. With two
 * slots, two enemies get distinct ones, and a third gets -1. Once one is released, the third
 * receives that same slot. Destroying a holder frees its slot a frame later.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SlotControllerTests : Engine
    {
        [Fact]
        public void EnemiesShareThePlayersAttackSlots()
        {
            GameObject player = new GameObject("player");
            player.AddComponent<SlotController>().NumSlots = 2;
            Transform first = new GameObject("enemy1").transform;
            Transform second = new GameObject("enemy2").transform;
            Transform third = new GameObject("enemy3").transform;

            // As the attack tasks reserve and LogicCore releases, through Utils.
            int firstSlot = Utils.reserveSlotInTransform(first, player.transform);
            int secondSlot = Utils.reserveSlotInTransform(second, player.transform);
            Assert.NotEqual(-1, firstSlot);
            Assert.NotEqual(-1, secondSlot);
            Assert.NotEqual(firstSlot, secondSlot);
            Assert.False(Utils.hasFreeSlot(player.transform));
            // -1 is the "no free slot" result.
            Assert.Equal(-1, Utils.reserveSlotInTransform(third, player.transform));

            Utils.releaseSlotInTransform(first, player.transform, firstSlot);
            Assert.Equal(firstSlot, Utils.reserveSlotInTransform(third, player.transform));

            // An enemy destroyed while holding a slot leaves it free.
            Object.Destroy(second.gameObject);
            // Unity's Object.Destroy takes effect only after the current frame, so one frame must
            // pass before the slot shows as free.
            Frames(1);
            // first, which gave its slot to third, now gets the slot the destroyed second held.
            Assert.Equal(secondSlot, Utils.reserveSlotInTransform(first, player.transform));
        }
    }
}
