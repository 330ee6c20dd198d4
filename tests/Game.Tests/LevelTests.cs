/*
 * Plays Palace1 as Rama through the host and checks the level, the toy and a full health label
 * once it loads. A touch above the hero then walks him forward, and a second touch carries him on
 * into the end area. Only after the tally screen is closed does the saved level progress go from 0
 * to 1, and the next chapter's vanity closet appear.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LevelTests : Engine
    {
        [Fact]
        public void FromTheMapTheHeroEntersALevelAndWalksWhereTheGroundIsTouched()
        {
            Host.Player player = PlayLevel("place rama", "Palace1");
            PlayerBase hero = PlayerManager.GetInstance().GetLocalPlayerBase();
            Assert.Equal("Palace1", Application.loadedLevelName);
            Assert.Equal(ToyManager.eToy.Rama, hero.ToyType);
            // The health label is compared as its full text, so the "current / max" format is part
            // of what is checked.
            Assert.Equal("100 / 100", GameObject.Find("Player1Health Bar/HealthText").GetComponent<UILabel>().text);

            // Above the hero on the screen is ahead of him on the ground.
            player.Do("touch 512 330");
            Host.Player.Wait(3.0f);
            // A range rather than an exact z, so the test does not depend on where three seconds
            // of walking stop.
            Assert.InRange(hero.transform.position.z, -10.0f, -5.0f);
        }

        [Fact]
        public void WalkingIntoTheEndAreaTalliesTheLevelAndUnlocksTheVanityCloset()
        {
            Host.Player player = PlayLevel("place rama", "Palace1");
            player.Do("touch 512 330");
            Host.Player.Wait(3.0f);
            Assert.Null(GameObject.Find("TallyScreenWindow"));
            // Progress is still 0 here, so it is the second touch that reaches the end area, not
            // the first.
            Assert.Equal(0, PlayerEntitlement.GetPlayerEntitlement().GetLevelMaxProgress());
            player.Do("touch 512 330");
            Host.Player.Wait(6.0f);

            Host.Player.Tap("TallyScreenWindow/MainCard/CloseButton");
            Host.Player.Wait(3.0f);
            Assert.Equal(1, PlayerEntitlement.GetPlayerEntitlement().GetLevelMaxProgress());
            Assert.NotNull(GameObject.Find("Chapter2/VanityCloset"));
        }
    }
}
