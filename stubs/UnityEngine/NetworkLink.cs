// Stand-in for the Unity engine: the loopback transport under Network and MasterServer. The game processes on this
// machine meet at one TCP port on the loopback address (Network.loopbackPort, a setting of the host); no address or
// port the game names is ever dialled. A frame is its length, a kind byte and the kind's fields.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine
{
    // One connection to another game process. It is read on a thread of its own; sends come from the main thread.
    internal class NetworkLink
    {
        internal const byte kHello = (byte)'H';     // a client's guid
        internal const byte kWelcome = (byte)'W';   // the server's answer: the client's player index and the server's guid
        internal const byte kHostList = (byte)'L';  // a game type asked for; the answer: the hosts registered for it
        internal const byte kRpc = (byte)'R';       // view id, method name, mode, target index (-1 none), arguments
        internal const byte kBye = (byte)'B';       // the peer leaves on purpose
        const int kTimeoutMilliseconds = 2000;

        readonly TcpClient mClient;
        readonly BinaryReader mReader;
        readonly BinaryWriter mWriter;
        internal NetworkPlayer mPlayer;
        // The Network session the link belongs to; what it reports after that session ended is dropped.
        internal readonly int mSession;

        internal NetworkLink(TcpClient client, int session)
        {
            mClient = client;
            mClient.NoDelay = true;
            mReader = new BinaryReader(client.GetStream());
            mWriter = new BinaryWriter(client.GetStream());
            mSession = session;
        }

        // Connects to the process listening at the loopback port; the first answers wait at most two seconds.
        internal static NetworkLink Dial(int session)
        {
            TcpClient client = new TcpClient();
            try
            {
                client.Connect(IPAddress.Loopback, Network.loopbackPort);
            }
            catch (SocketException)
            {
                client.Close();
                throw;
            }
            client.ReceiveTimeout = kTimeoutMilliseconds;
            return new NetworkLink(client, session);
        }

        internal static TcpListener Listen()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, Network.loopbackPort);
            listener.Start();
            return listener;
        }

        internal static BinaryWriter NewFrame(byte kind)
        {
            BinaryWriter frame = new BinaryWriter(new MemoryStream());
            frame.Write(kind);
            return frame;
        }

        internal void Send(BinaryWriter frame)
        {
            Send(((MemoryStream)frame.BaseStream).ToArray());
        }

        // A peer that has gone is noticed by its reading thread; a send to it is lost.
        internal void Send(byte[] frame)
        {
            try
            {
                lock (mWriter)
                {
                    mWriter.Write(frame.Length);
                    mWriter.Write(frame);
                    mWriter.Flush();
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }
        }

        // The next frame's bytes (kind first); throws IOException when the peer has gone.
        internal byte[] Receive()
        {
            int length = mReader.ReadInt32();
            byte[] frame = mReader.ReadBytes(length);
            if (frame.Length < length || length == 0)
            {
                throw new EndOfStreamException();
            }
            return frame;
        }

        // Reads frames until the peer leaves: each frame, then the leaving, is handed to the handlers in order.
        internal void StartReading(Action<NetworkLink, byte[]> onFrame, Action<NetworkLink, NetworkDisconnection> onEnd)
        {
            mClient.ReceiveTimeout = 0;
            Thread reader = new Thread(() =>
            {
                NetworkDisconnection how = NetworkDisconnection.LostConnection;
                try
                {
                    for (byte[] frame = Receive(); frame[0] != kBye; frame = Receive())
                    {
                        onFrame(this, frame);
                    }
                    how = NetworkDisconnection.Disconnected;
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                }
                Close();
                onEnd(this, how);
            });
            reader.IsBackground = true;
            reader.Start();
        }

        internal void Close()
        {
            mClient.Close();
        }
    }
}
