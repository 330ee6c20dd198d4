using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BuffTests : Engine
    {
        private const float kFrame = 1.0f / 30.0f;

        // Steps the buff as PlayerBase.Update does each frame.
        private static void Run(Buff buff, float seconds)
        {
            for (int i = 0; i < Mathf.RoundToInt(seconds / kFrame); i++)
            {
                buff.Update(kFrame);
            }
        }

        [Fact]
        public void ArmorBuffLastsItsTimeAndAPickupWhileActiveRestartsIt()
        {
            // The template, as DataFileParser registers it from buffs.data.txt.
            Buff template = new Buff();
            template.mType = Buff.GetTypeFromID("armorbuff");
            template.mActiveTime = 2.0f;
            template.AddAttributeBonus(StatAttribute.eAttributeType.kArmor, 25.0f);
            Buff.Register(template);

            // As PlayerBase does for the first pickup: a new buff, used on the player.
            Transform player = new GameObject("player").transform;
            Buff buff = Buff.GetNewBuff(Buff.eType.kArmorBuff);
            buff.Use(player, "guid", null);

            Run(buff, 1.5f);
            Assert.False(buff.IsFinishedUsing());
            Assert.Equal(25.0f, buff.GetBonusStatValue(StatAttribute.eAttributeType.kArmor));

            // A second pickup while it is active uses the same buff again: its full time starts over.
            buff.Use(player, "guid", null);
            Run(buff, 1.9f);
            Assert.False(buff.IsFinishedUsing());

            Run(buff, 0.2f);
            Assert.True(buff.IsFinishedUsing());
            Assert.Equal(0.0f, buff.GetBonusStatValue(StatAttribute.eAttributeType.kArmor));
        }
    }
}
