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
            Host.Player player = new Host.Player(Path.Combine(RepoRoot(), "Resources"), mDataPath);
            player.Start();
            Assert.NotNull(GameObject.Find("SkipIntroButton"));

            Host.Player.Wait(12.0f);

            // Ready: the skip button is gone and a new profile is shown what is new.
            Assert.Null(GameObject.Find("SkipIntroButton"));
            Assert.NotNull(GameObject.Find("WhatsNewPanel"));
            Host.Player.Tap("WhatsNewCloseButton");
            Host.Player.Wait(1.0f);
            Assert.Null(GameObject.Find("WhatsNewPanel"));
        }

        [Fact]
        public void SecondStartReadsTheProfileTheFirstWrote()
        {
            string first = RunHost("wait 1\nquit\n");
            string second = RunHost("wait 1\nquit\n");

            string profile = Path.Combine(mDataPath, "saves");
            Assert.DoesNotContain("Read from: " + profile, first);
            Assert.Contains("Wrote to: " + profile, first);
            Assert.Contains("Read from: " + profile, second);
        }

        string RunHost(string input)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet");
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
