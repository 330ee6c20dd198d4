using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ScreensTests : Engine
    {
        Host.Player StartPastIntro()
        {
            Host.Player player = StartGame();
            player.Do("place rama");
            Host.Player.Wait(12.0f);
            return player;
        }

        // From the title screen to the map, then the level's marker (EnterLevel).
        static void Enter(string marker)
        {
            Host.Player.Tap("SinglePlayerButton");
            Host.Player.Wait(3.0f);
            EnterLevel(marker);
        }

        // Touches the play field where an object of the scene shows.
        static void TouchAt(Host.Player player, string name)
        {
            Vector3 at = Camera.main.WorldToScreenPoint(GameObject.Find(name).transform.position);
            player.Do("touch " + (int)at.x + " " + (int)at.y);
        }

        // Taps a button of the encyclopedia's tab on show, as `tap` does.
        static void Tap(string name)
        {
            Host.Player.Tap(name);
            Host.Player.Frames(1);
        }

        // The encyclopedia's lines of `look`: what its root shows.
        static string Encyclopedia()
        {
            TextWriter console = Console.Out;
            StringWriter screen = new StringWriter();
            Console.SetOut(screen);
            try
            {
                Host.Look.Print();
            }
            finally
            {
                Console.SetOut(console);
            }
            string text = screen.ToString();
            int root = text.IndexOf("UI Root EncyclopediaWindow (2D)", StringComparison.Ordinal);
            return root < 0 ? "" : text.Substring(root, text.IndexOf("\nhero ", root, StringComparison.Ordinal) - root);
        }

        // The page label (none for a single page) and the number of entries the tab on show lists.
        static void AssertPage(string page, int entries)
        {
            string shown = Encyclopedia();
            Assert.Equal(page == null ? 0 : 1, Regex.Matches(shown, "PageNum \"" + page + "\"").Count);
            Assert.Equal(entries, Regex.Matches(shown, @"Select\d+\]").Count);
        }

        [Fact]
        public void TheEncyclopediasTabsListTheirEntriesAndTurnTheirPages()
        {
            StartPastIntro();
            Enter("TabletLibrary");
            // As the vanity hub's encyclopedia area opens it.
            ScrollViewer viewer = new GameObject("Encyclopedia").AddComponent<ScrollViewer>();
            viewer.OpenEncyclopedia();
            Host.Player.Wait(1.0f);
            Assert.Contains("TabLabel \"Legends\"", Encyclopedia());
            AssertPage(null, 6);
            Assert.DoesNotContain("SelectNextPage", Encyclopedia());

            Tap("Encyclopedia/Tab2");
            Host.Player.Wait(1.0f);
            Assert.Contains("TabLabel \"Enemies\"", Encyclopedia());
            AssertPage("1/2", 10);
            Tap("SelectNextPage");
            AssertPage("2/2", 2);
            Tap("SelectNextPage");
            AssertPage("1/2", 10);
            Tap("SelectPrevPage");
            AssertPage("2/2", 2);

            Tap("Encyclopedia/Tab3");
            Host.Player.Wait(1.0f);
            Assert.Contains("TabLabel \"Friends\"", Encyclopedia());
            AssertPage(null, 3);

            Tap("Encyclopedia/Tab4");
            Host.Player.Wait(1.0f);
            AssertPage("1/5", 0);
            Tap("PrevPage");
            AssertPage("5/5", 0);
            Tap("NextPage");
            AssertPage("1/5", 0);

            // Ten scrolls: pages of four, four and two, whichever way they are turned.
            Tap("Encyclopedia/Tab5");
            Host.Player.Wait(1.0f);
            AssertPage("1/3", 4);
            Tap("SelectPrevPage");
            AssertPage("3/3", 2);
            Tap("SelectNextPage");
            AssertPage("1/3", 4);
            Tap("SelectNextPage");
            Tap("SelectNextPage");
            AssertPage("3/3", 2);

            // As leaving the hub's encyclopedia area closes it.
            viewer.CloseWindow();
            Host.Player.Frames(1);
            Assert.Equal("", Encyclopedia());
        }

        [Fact]
        public void InTheSunChamberAFoundScrollsTabletOpensAndCloses()
        {
            Host.Player player = StartPastIntro();
            // As picking up the scroll in a level does.
            PlayerEntitlement.GetPlayerEntitlement().EntitleEncyclopediaData(402);
            Enter("TabletLibrary");
            Assert.Equal(1, GameObject.Find("OrbitRoot").transform.childCount);
            Assert.Equal("scroll_thumb_2", GameObject.Find("TabletTemplate(Clone)/thumb").GetComponent<UISprite>().spriteName);

            // Into the chamber, then a touch on its open-scroll stone.
            player.Do("touch 512 330");
            Host.Player.Wait(3.0f);
            TouchAt(player, "OpenScroll");
            Host.Player.Wait(3.0f);
            AssertPage("1/3", 4);

            // Its three sentences take turns in the two labels, then the ellipsis ends it in one of them.
            Tap("Select2");
            Host.Player.Wait(8.0f);
            Assert.Equal("His brother kept watch.", GameObject.Find("ScrollText_1").GetComponent<UILabel>().text);
            Assert.Equal("...", GameObject.Find("ScrollText_2").GetComponent<UILabel>().text);
            Tap("BackButton");
            Tap("ScrollViewerWindow/Close");
            Host.Player.Wait(3.0f);
            Assert.Null(GameObject.Find("ScrollViewerWindow"));
            Assert.Equal("", Encyclopedia());

            // The dais opens the viewer too; closing it returns the hero to the spot that closes it.
            TouchAt(player, "Dais");
            Host.Player.Wait(4.0f);
            AssertPage("1/3", 4);
            Tap("ScrollViewerWindow/Close");
            Host.Player.Wait(3.0f);
            Assert.Null(GameObject.Find("ScrollViewerWindow"));
            Assert.True(GameManager.GetInstance().GetGameInput().gameObject.activeInHierarchy);
        }

        [Fact]
        public void ALevelsEventsShowTheirMessagesOneRowEachATagInItsOwnRow()
        {
            Host.Player player = StartPastIntro();
            Enter("Palace1");
            // The level's trigger areas on the hero's way.
            Host.SceneBuilder.Area(null, "Courtyard", new Vector3(0, 0, -1.5f), new Vector3(8, 4, 1), "event_palace1_courtyard", null);
            Host.SceneBuilder.Area(null, "GateLocked", new Vector3(0, 0, -3), new Vector3(8, 4, 1), "event_palace1_gate_locked", null);
            Host.SceneBuilder.Area(null, "GateOpen", new Vector3(0, 0, -4.5f), new Vector3(8, 4, 1), "event_palace1_gate_open", null);
            Host.SceneBuilder.Area(null, "ThroneRoom", new Vector3(0, 0, -6), new Vector3(8, 4, 1), "event_palace1_throne_room", null);

            player.Do("touch 512 330");
            Host.Player.Wait(3.0f);
            Assert.Equal("Find the way out of the palace\nThe gate is open\nThe throne room is empty\n",
                GameObject.Find("MessageWindow/MessageLabel").GetComponent<UILabel>().text);
        }

        [Fact]
        public void TheEpisodesPanelListsItsVideosAndATapOnOneAsksForTheNetwork()
        {
            StartPastIntro();
            Host.Player.Tap("EpisodesButton");
            Host.Player.Wait(1.0f);
            EpisodePlayer episodes = GameObject.Find("VideosPanel").GetComponent<EpisodePlayer>();
            Assert.Equal(5, episodes.VideoDatas.Length);
            Assert.Equal("sugriva_gameplay", episodes.VideoDatas[2].YoutubeVideoID);
            Assert.NotNull(GameObject.Find("Episode5/Download"));

            // Sharing a video asks the OS to start its share intent, with the video's link in the message.
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try
            {
                Host.Player.Tap("Episode3/Share");
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("startActivity(android.content.Intent { setAction(\"ACTION_SEND\")", log.ToString());
            Assert.Contains("watch?v=sugriva_gameplay", log.ToString());

            // A download that fails saves nothing, and the video stays to be downloaded.
            Host.Player.Tap("Episode1/Download");
            Host.Player.Wait(0.5f);
            Assert.False(episodes.VideoDatas[0].mDownloaded);
            Assert.False(File.Exists(Application.persistentDataPath + "/videos/" + episodes.VideoDatas[0].YoutubeVideoID + ".mp4"));

            // The stand-in has no network: the game says so rather than open its web view.
            Host.Player.Tap("Episode3");
            Host.Player.Wait(0.5f);
            Assert.Contains("No Network Connection", GameObject.Find("MessageDialogueWindow/TitleLabel").GetComponent<UILabel>().text);
            Assert.Null(GameObject.Find("WebView"));
        }

        [Fact]
        public void TappingTheMusicSliderAt0_3SetsTheMusicVolumeTo0_3()
        {
            Host.Player player = StartPastIntro();
            Host.Player.Tap("SettingsButton");
            Host.Player.Wait(1.0f);
            player.Do("tap Music 0.3");
            Assert.Equal(0.3f, PlayerEntitlement.GetPlayerEntitlement().GetMusicVolume(), 3);
            Assert.Equal(1.0f, PlayerEntitlement.GetPlayerEntitlement().GetEffectsVolume(), 3);
        }
    }
}
