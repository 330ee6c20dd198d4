// The start: runs the game as the Unity player runs it on the device, reading the player's actions from
// standard input (see README.md for the commands).
using System;
using System.Globalization;
using System.IO;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            string root = AppContext.BaseDirectory;
            while (root != null && !File.Exists(Path.Combine(root, "Game.csproj")))
            {
                root = Path.GetDirectoryName(root);
            }
            string resources = Path.Combine(root ?? ".", "Resources");
            string data = Environment.GetEnvironmentVariable("GAME_DATA_PATH") ??
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".toy-heroes");
            string port = Environment.GetEnvironmentVariable("GAME_NET_PORT");
            // The host's options take a value; any other argument is the game's (ClientServer reads its own flags
            // from the command line) and is skipped.
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--data")
                {
                    data = args[++i];
                }
                else if (args[i] == "--resources")
                {
                    resources = args[++i];
                }
                else if (args[i] == "--port")
                {
                    port = args[++i];
                }
            }
            if (port != null)
            {
                UnityEngine.Network.loopbackPort = int.Parse(port);
            }
            Player player = new Player(resources, data);
            player.Start();
            return player.Run(Console.In);
        }
    }
}
