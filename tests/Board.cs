using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PoKeysDevice_DLL;
using Stubs;
using Xunit;

namespace PoKeysDevice_DLL.Tests
{
    /// <summary>
    /// The board stand-in on a free loopback port, and a PoKeysDevice connected to it over TCP as
    /// a caller connects.
    /// </summary>
    public sealed class Board : IDisposable
    {
        public readonly BoardStandIn StandIn = new BoardStandIn { Port = 0, DiscoveryPort = 0 };
        public readonly PoKeysDevice Device = new PoKeysDevice();

        public Board()
        {
            StandIn.Start();
            Assert.True(Device.ConnectToNetworkDevice("127.0.0.1:" + StandIn.Port));
        }

        /// <summary>The last request the board received.</summary>
        public byte[] Last
        {
            get
            {
                var all = StandIn.Requests;
                Assert.NotEmpty(all);
                return all[all.Count - 1];
            }
        }

        /// <summary>The last request of this type (and byte 2, when given) the board received.</summary>
        public byte[] LastOf(byte type, int byte2 = -1)
        {
            return StandIn.Requests.Last(r => r[1] == type && (byte2 < 0 || r[2] == byte2));
        }

        /// <summary>Sets the board's device-ID reply: an extended ID of this hardware type.</summary>
        public void ReportsType(eDeviceTypes type)
        {
            var id = new byte[62];
            "PKEx".Select(c => (byte)c).ToArray().CopyTo(id, 6);   // bytes 8..11
            BitConverter.GetBytes(31234u).CopyTo(id, 10);           // serial, bytes 12..15
            id[14] = 4;                                              // firmware 4.5
            id[15] = 5;
            id[16] = (byte)type;                                     // byte 18
            StandIn.SetReply(0x00, id);
        }

        public void Dispose()
        {
            Device.DisconnectDevice();
            StandIn.Dispose();
        }
    }

    /// <summary>
    /// A one-connection TCP board on 127.0.0.1 that records each 64-byte request and answers it
    /// with whatever 'answer' builds, after an optional delay.
    /// </summary>
    public sealed class FakeBoard : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly Func<byte[], byte[]> answer;
        readonly int delayMs;
        readonly List<byte[]> requests = new List<byte[]>();
        readonly Thread thread;

        public FakeBoard(Func<byte[], byte[]> answer, int delayMs = 0)
        {
            this.answer = answer;
            this.delayMs = delayMs;
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// A board that answers as the stand-in does, but with a bad checksum in the reply to each
        /// request 'fails' picks, so that request fails and the others go through.
        /// </summary>
        public static FakeBoard Failing(Func<byte[], bool> fails)
        {
            var standIn = new BoardStandIn();
            return new FakeBoard(req => { var r = standIn.BuildReply(req); if (fails(req)) r[7]++; return r; });
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        /// <summary>A PoKeysDevice connected to this board over TCP.</summary>
        public PoKeysDevice Connect()
        {
            var d = new PoKeysDevice();
            Assert.True(d.ConnectToNetworkDevice("127.0.0.1:" + Port));
            return d;
        }

        public List<byte[]> Requests { get { lock (requests) return requests.ToList(); } }

        void Serve()
        {
            try
            {
                using (var c = listener.AcceptTcpClient())
                {
                    c.NoDelay = true;
                    var s = c.GetStream();
                    var buf = new byte[64];
                    while (true)
                    {
                        for (int got = 0; got < 64; )
                        {
                            int n = s.Read(buf, got, 64 - got);
                            if (n <= 0) return;
                            got += n;
                        }
                        var req = (byte[])buf.Clone();
                        lock (requests) requests.Add(req);
                        if (delayMs > 0) Thread.Sleep(delayMs);
                        s.Write(answer(req), 0, 64);
                    }
                }
            }
            catch { }
        }

        public void Dispose()
        {
            listener.Stop();
            thread.Join(1000);
        }
    }
}
