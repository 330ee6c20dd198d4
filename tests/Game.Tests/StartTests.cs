/*
 * Boots the game through the host and checks startup. The intro's skip button is gone after twelve
 * seconds, and the title screen answers taps. A free trial with the station off loads Palace1 with
 * the toy of the day. Two separate host processes sharing one data path show the first writing the
 * saved profile and the second reading it.
 */
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartTests : Engine
    {
        [Fact]
        public void BootReachesTheTitleScreensReadyState()
        {
            Host.Player player = StartGame();
            Assert.NotNull(GameObject.Find("SkipIntroButton"));

            Host.Player.Wait(12.0f);

            // Ready: the skip button is gone and the title screen's buttons answer.
            Assert.Null(GameObject.Find("SkipIntroButton"));
            Host.Player.Tap("EpisodesButton");
            Assert.NotNull(GameObject.Find("VideosPanel"));
        }

        [Fact]
        public void FreeTrialPlaysTodaysToyInTheTrialLevel()
        {
            Host.Player player = StartGame();
            player.Do("station off");
            Host.Player.Wait(12.0f);
            Host.Player.Tap("FreeTrialButton");
            Host.Player.Tap("PlayButton");
            // The level loads, then the hero's intro plays before he is in.
            Host.Player.Wait(8.0f);

            // Whole days since the fixed epoch, modulo 5, plus 2 gives toy values 2 to 6; for
            // example, 12 days gives 12 % 5 = 2, and 2 + 2 = 4.
            ToyManager.eToy today = (ToyManager.eToy)((int)((System.DateTime.Now - new System.DateTime(1980, 1, 1)).TotalDays % 5) + 2);
            Assert.Equal("Palace1", Application.loadedLevelName);
            Assert.Equal(today, ToyManager.GetInstance().GetCurrentToyType());
            Assert.Equal(today, PlayerManager.GetInstance().GetLocalPlayerBase().ToyType);
            // The singleton must be the component on the scene's GameManager object, not a second
            // instance.
            Assert.Same(GameObject.Find("GameManager").GetComponent<GameManager>(), GameManager.GetInstance());
        }

        [Fact]
        public void SecondStartReadsTheProfileTheFirstWrote()
        {
            // Both runs share mDataPath, so the first run's save is on disk for the second; the
            // first run must find no saves there to read.
            string first = RunHost("wait 1\nquit\n");
            string second = RunHost("wait 1\nquit\n");

            string profile = Path.Combine(mDataPath, "saves");
            Assert.DoesNotContain("Read from: " + profile, first);
            Assert.Contains("Wrote to: " + profile, first);
            Assert.Contains("Read from: " + profile, second);
        }

        /// <summary>
        /// Runs Host.dll from the test output folder under dotnet and feeds it a script on standard
        /// input. Standard input is closed so the host sees the end of its input. All of standard
        /// output is read before WaitForExit, so a full pipe cannot block the child while the test
        /// waits on it.
        /// </summary>
        string RunHost(string input)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet");
            // ArgumentList passes each argument as one, so paths with spaces arrive intact.
            start.ArgumentList.Add(Path.Combine(System.AppContext.BaseDirectory, "Host.dll"));
            start.ArgumentList.Add("--data");
            start.ArgumentList.Add(mDataPath);
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            using (Process host = Process.Start(start))
            {
                host.StandardInput.Write(input);
                host.StandardInput.Close();
                string output = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
                return output;
            }
        }
    }
}
