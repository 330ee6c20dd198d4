using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    // Co-op over the loopback network between two host processes: one started with -server, one that joins it from
    // the map through the network menu (-logs shows its network log on the screen).
    public class CoopTests : Engine, System.IDisposable
    {
        HostProcess mServer;
        HostProcess mClient;

        // Both processes up, the client joined; returns its guid as its log shows it.
        string Join()
        {
            int port = HostProcess.FreePort();
            mServer = new HostProcess(Path.Combine(mDataPath, "server"), port, "-server");
            HostProcess.Until(() => mServer.Output.Contains("Server: RegisterHost"), "the server");
            mClient = new HostProcess(Path.Combine(mDataPath, "client"), port, "-logs");
            string joined = mClient.Do("place rama\ntap SkipIntroButton\nwait 4\ntap SinglePlayerButton\nwait 3\n" +
                "gui Start Client\nwait 2\ngui connect to\nwait 1\nlook");
            return Regex.Match(joined, "OnConnectedToServer : (\\w+)").Groups[1].Value;
        }

        public new void Dispose()
        {
            mClient?.Dispose();
            mServer?.Dispose();
            base.Dispose();
        }

        [Fact]
        public void AClientJoinsUnderTheGuidItSentAndItsLogoutRemovesThePlayer()
        {
            string guid = Join();
            Assert.NotEmpty(guid);
            HostProcess.Until(() => mServer.Do("look").Contains("Player: " + guid), "the server to register the player");

            mClient.Do("gui Logout");
            string screen = "";
            HostProcess.Until(() => (screen = mServer.Do("look")).Contains("Connections: 0"), "the server to drop the player");
            Assert.DoesNotContain("Player: ", screen);
        }

        // The client's vote carries strings; the server's lobby answers with an int state, a float timer and a bool
        // (the level is ready: the client's Vote turns to Start); the level's sync is four byte arrays; the client's
        // walk is a Vector3 the server's copy of its hero follows; the server's end area raises an event under the
        // network view's id, which opens the client's tally screen.
        [Fact]
        public void ACoopLevelCarriesEachArgumentTypeBetweenServerAndClient()
        {
            string guid = Join();
            Assert.Contains("\"Vote\"", mClient.Do("tap Palace1\nlook"));
            mClient.Do("tap LevelInfoCard/StartButton");
            HostProcess.Until(() => mServer.Output.Contains("Loaded level Palace1"), "the server to load the level");
            mServer.Do("wait 6\ntap LoadingScreenWindow/CloseButton");
            Assert.Contains("\"Start\"", mClient.Do("tap Palace1\nlook"));
            Assert.Contains("Client: Sync", mClient.Do("tap LevelInfoCard/StartButton\nwait 8\ntap LoadingScreenWindow/CloseButton\nwait 1\nlook"));

            mClient.Do("touch 512 330\nwait 3");
            Match remote = Regex.Match(mServer.Do("look"), "player " + guid + " .* at (\\S+) (\\S+)");
            Assert.InRange(float.Parse(remote.Groups[2].Value, CultureInfo.InvariantCulture), -10.0f, -5.0f);
            Assert.Contains("TallyScreenWindow", mClient.Do("touch 512 330\nwait 6\nlook"));

            // The server shuts down: the client is told while it is still a client, and its network menu comes back.
            mServer.Do("gui Kill Server");
            Assert.Contains("[Start Client]", mClient.Do("wait 1\nlook"));
        }
    }
}
