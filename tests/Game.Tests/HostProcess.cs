/*
 * Runs a game host as a separate dotnet process on Host.dll and drives it through its standard
 * input and output. The constructor passes the data folder, port and any extra arguments, then
 * collects each printed line into a buffer shared with the output reader thread. Do writes lines
 * followed by a "wait 0" marker and polls until the marker's echo shows, returning what was
 * printed since the call. Dispose sends "quit" and kills the process if it has not exited within
 * 10 seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Game.Tests
{
    // A game host in a process of its own (the engine is one per process), meeting the others at a loopback port; it
    // is fed lines as a player types them, and what it prints is kept.
    public sealed class HostProcess : IDisposable
    {
        readonly Process mProcess;
        readonly StringBuilder mOutput = new StringBuilder();

        public HostProcess(string dataPath, int port, params string[] gameArgs)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet");
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
            start.ArgumentList.Add("--data");
            start.ArgumentList.Add(dataPath);
            start.ArgumentList.Add("--port");
            start.ArgumentList.Add(port.ToString());
            foreach (string arg in gameArgs)
            {
                start.ArgumentList.Add(arg);
            }
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            mProcess = Process.Start(start);
            // The handler runs on the process's reader thread, so it appends under the same lock
            // that Output reads under.
            mProcess.OutputDataReceived += (sender, e) =>
            {
                lock (mOutput)
                {
                    mOutput.AppendLine(e.Data);
                }
            };
            mProcess.BeginOutputReadLine();
        }

        /// <summary>
        /// Binding port 0 lets the system pick an unused loopback port, which is read back before
        /// the listener is stopped.
        /// </summary>
        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public string Output
        {
            get
            {
                lock (mOutput)
                {
                    return mOutput.ToString();
                }
            }
        }

        // Sends the lines and returns what the host prints for them.
        public string Do(string lines)
        {
            // Only output printed after this point is searched, so an earlier "> wait 0" cannot
            // end the wait.
            int from = Output.Length;
            // The host handles the lines in order, so once the echo of the trailing "wait 0"
            // appears, the lines before it have run.
            mProcess.StandardInput.WriteLine(lines + "\nwait 0");
            mProcess.StandardInput.Flush();
            string answer = "";
            Until(() => (answer = Output.Substring(from)).Contains("> wait 0"), "the host to run " + lines);
            return answer;
        }

        // Waits until the condition holds (at most 30 seconds).
        public static void Until(Func<bool> condition, string what)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition())
            {
                // The condition is checked every 50 ms, and the test fails once 30 seconds have
                // passed.
                Assert.True(clock.Elapsed.TotalSeconds < 30, "timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            // If the host has already exited, writing to its input can throw an IOException; it is
            // ignored so the wait and cleanup still run.
            try
            {
                mProcess.StandardInput.WriteLine("quit");
                mProcess.StandardInput.Close();
            }
            catch (IOException)
            {
            }
            if (!mProcess.WaitForExit(10000))
            {
                mProcess.Kill();
            }
            mProcess.Dispose();
        }
    }
}
