/*
 * Tests drive the game in this process through Host.Player, each starting it and waiting 12
 * seconds past the intro to the title screen. They check the text printed by "look", that a tap on
 * a button off the screen is refused with an ArgumentException, and the toy shop's drag reward and
 * its offline payment path.
 */
using System;
using System.IO;
using UnityEngine;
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
            // The printed listing is caught by swapping Console.Out for a StringWriter; the
            // finally block restores it even if Do throws.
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
        public void DraggingAcrossTheToyShopTurnsTheStatuesForACoinAndAnAmazonPaymentOfflineGivesTheScreenBack()
        {
            Host.Player player = StartPastIntro();
            player.Do("tap ToyShopButton");
            // The coin count is read first, so the check after the drag depends only on the single
            // coin it adds.
            int coins = PlayerEntitlement.GetPlayerEntitlement().GetCoins();

            // 0.1 degree a pixel: 3700 pixels held down turn the statues once around.
            player.Do("drag ToyShopWindow 3700");
            Assert.Equal(coins + 1, PlayerEntitlement.GetPlayerEntitlement().GetCoins());

            // The payment page cannot load offline: its web view closes on an error, and the UI camera is back on.
            player.Do("tap BuyButton");
            player.Do("tap AmazonPayment/BuyButton");
            // The half-second wait gives the failed page load time to close its web view and show
            // the message dialogue.
            Host.Player.Wait(0.5f);
            Assert.Contains("internet connection", GameObject.Find("MessageDialogueWindow/MessageLabel").GetComponent<UILabel>().text);
            Assert.True(Utils.GetNGUICamera().enabled);
        }
    }
}
