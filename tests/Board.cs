using System;
using System.Linq;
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

        public void Dispose()
        {
            Device.DisconnectDevice();
            StandIn.Dispose();
        }
    }
}
