using System;
using System.IO;
using Xunit;

namespace Game.Tests
{
    public class HostTests : Engine
    {
        Host.Player StartPastIntro()
        {
            Host.Player player = StartGame();
            Host.Player.Wait(12.0f);
            return player;
        }

        [Fact]
        public void LookListsTheTitleScreensButtonsAndLabels()
        {
            Host.Player player = StartPastIntro();
            TextWriter console = Console.Out;
            StringWriter screen = new StringWriter();
            Console.SetOut(screen);
            try
            {
                player.Do("look");
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("[SinglePlayerButton]", screen.ToString());
            Assert.Contains("shard_count \"0\"", screen.ToString());
        }

        [Fact]
        public void TheHudSlidOffTheTitleScreenTakesNoTap()
        {
            Host.Player player = StartPastIntro();
            ArgumentException refused = Assert.Throws<ArgumentException>(() => player.Do("tap Player1IconButton"));
            Assert.Equal("Player1IconButton is off the screen", refused.Message);
        }

        [Fact]
        public void DraggingAcrossTheToyShopTurnsTheStatuesForACoin()
        {
            Host.Player player = StartPastIntro();
            player.Do("tap ToyShopButton");
            int coins = PlayerEntitlement.GetPlayerEntitlement().GetCoins();

            // 0.1 degree a pixel: 3700 pixels held down turn the statues once around.
            player.Do("drag ToyShopWindow 3700");
            Assert.Equal(coins + 1, PlayerEntitlement.GetPlayerEntitlement().GetCoins());
        }
    }
}
