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
}
