using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LevelTests : Engine
    {
        // Rama on the base station, Single Player, the Palace1 marker on the map, its Start, then the loading
        // screen's close button once the level stands.
        Host.Player PlayPalace1()
        {
            Host.Player player = new Host.Player(Path.Combine(RepoRoot(), "Resources"), mDataPath);
            player.Start();
            player.Do("place rama");
            Host.Player.Wait(12.0f);
            Host.Player.Tap("SinglePlayerButton");
            Host.Player.Wait(3.0f);
            Assert.Null(GameObject.Find("Chapter2/VanityCloset"));
            Host.Player.Tap("Palace1");
            Host.Player.Tap("LevelInfoCard/StartButton");
            Host.Player.Wait(8.0f);
            Host.Player.Tap("LoadingScreenWindow/CloseButton");
            Host.Player.Wait(1.0f);
            return player;
        }

        [Fact]
        public void FromTheMapTheHeroEntersALevelAndWalksWhereTheGroundIsTouched()
        {
            Host.Player player = PlayPalace1();
            PlayerBase hero = PlayerManager.GetInstance().GetLocalPlayerBase();
            Assert.Equal("Palace1", Application.loadedLevelName);
            Assert.Equal(ToyManager.eToy.Rama, hero.ToyType);
            Assert.Equal("100 / 100", GameObject.Find("Player1Health Bar/HealthText").GetComponent<UILabel>().text);

            // Above the hero on the screen is ahead of him on the ground.
            player.Do("touch 512 330");
            Host.Player.Wait(3.0f);
            Assert.InRange(hero.transform.position.z, -10.0f, -5.0f);
        }

        [Fact]
        public void WalkingIntoTheEndAreaTalliesTheLevelAndUnlocksTheVanityCloset()
        {
            Host.Player player = PlayPalace1();
            player.Do("touch 512 330");
            Host.Player.Wait(3.0f);
            Assert.Null(GameObject.Find("TallyScreenWindow"));
            player.Do("touch 512 330");
            Host.Player.Wait(6.0f);

            Host.Player.Tap("TallyScreenWindow/MainCard/CloseButton");
            Host.Player.Wait(3.0f);
            Assert.Equal(1, PlayerEntitlement.GetPlayerEntitlement().GetLevelMaxProgress());
            Assert.NotNull(GameObject.Find("Chapter2/VanityCloset"));
        }
    }
}
