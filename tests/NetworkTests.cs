/*
 * Drives a PoKeysDevice against a BoardStandIn listening on loopback, covering UDP discovery in
 * blocking and threaded form, device enumeration, the IP-change broadcast, connecting over TCP,
 * UDP, by serial number and by probe, and stopping auto-pinging while a ping reply is still
 * pending. Each test starts its own BoardStandIn inside a using block and then creates a fresh
 * device. Results are read back through the device's getters and through what the BoardStandIn
 * records: its datagrams, requests and text log.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PoKeysDevice_DLL;
using Stubs;
using Xunit;

namespace PoKeysDevice_DLL.Tests
{
    // Discovery, the IP-change broadcast and connecting, against the board stand-in on loopback.
    public class NetworkTests
    {
        [Fact]
        public void J1_Discovery_FindsTheBoard_BlockingThreadedAndInTheDeviceList()
        {
            using (var standIn = new BoardStandIn { Serial = 23456, UserId = 7 })
            {
                standIn.Start();
                var device = new PoKeysDevice();

                // With true, the call returns only once discovery has ended, so the counts and
                // lists can be checked straight after it.
                Assert.True(device.StartEthernetDiscovery(300, true));
                Assert.Equal(1, device.GetNumberOfDetectedNetworkDevices());
                Assert.Equal("127.0.0.1", device.GetNetworkDevicesAddressses()[0]);
                // The serial list holds unsigned values, hence 23456u compared against the Serial
                // set on the BoardStandIn.
                Assert.Equal(23456u, device.GetNetworkDeviceSerialNumbers()[0]);

                // With false, discovery runs on its own thread; the next assert needs it still
                // running when the call returns.
                Assert.True(device.StartEthernetDiscovery(300, false));
                Assert.True(device.isEthernetDiscoveryInProgress());
                // Polls for at most 100 × 20 ms = 2 s until the thread reports that it is done.
                for (int i = 0; i < 100 && device.isEthernetDiscoveryInProgress(); i++) Thread.Sleep(20);
                // The extra wait gives any late work on the discovery thread time to show before
                // the flag and the count are checked again. A count of 1 after a second run shows
                // the board is not listed twice.
                Thread.Sleep(400);
                Assert.False(device.isEthernetDiscoveryInProgress());
                Assert.Equal(1, device.GetNumberOfDetectedNetworkDevices());

                // Not in UDP mode, the extended information is read over TCP.
                var log = new StringWriter();
                // The log is attached only now, so it holds just the traffic of the enumeration
                // below.
                standIn.Log = log;
                var listed = device.EnumeratePoKeysDevices(true, false, true);
                var board = Assert.Single(listed);
                Assert.Equal(23456, board.SerialNumber);
                Assert.Equal(ePoKeysDeviceConnectionType.NetworkDevice, board.connectionType);
                // The writer is locked while it is read, the same object the BoardStandIn was
                // handed as its log.
                lock (log)
                {
                    Assert.Contains("tcp  <-", log.ToString());
                    Assert.DoesNotContain("udp  <-", log.ToString());
                }
            }
        }

        [Fact]
        public void J2_IpChangeBroadcast_SendsTheEightBytePacket_AndRefusesABadAddress()
        {
            using (var standIn = new BoardStandIn { Port = 0 })
            {
                standIn.Start();
                var device = new PoKeysDevice();

                // Serial 12345 is 0x3039, so packet bytes 1 and 2 are 0x30, 0x39 with the high
                // byte first. Byte 3 is 0 and bytes 4..7 are the four octets 10, 0, 0, 7.
                Assert.True(device.SetNetworkDeviceIPAddressWithBroadcast(12345, "10.0.0.7", 0));
                Assert.Equal(new byte[] { 0x20, 0x30, 0x39, 0, 10, 0, 0, 7 }, Assert.Single(standIn.Datagrams));

                // Clears the first datagram so the refused call below can be shown to send
                // nothing.
                standIn.ClearReceived();
                Assert.False(device.SetNetworkDeviceIPAddressWithBroadcast(12345, "10.0.7", 0));
                // A three-octet address is refused; the pause lets any stray datagram arrive
                // before the list is checked as empty.
                Thread.Sleep(100);
                Assert.Empty(standIn.Datagrams);
            }
        }

        [Fact]
        public void J3_Connect_OverTcpAndUdp_BySerial_AndRefusesBadPorts()
        {
            using (var standIn = new BoardStandIn { Serial = 4321 })
            {
                standIn.Start();
                var device = new PoKeysDevice();
                int serial = 0, major = 0, minor = 0;

                // The address is given as "host:port"; 20055 is the port the BoardStandIn answers
                // on throughout this test.
                Assert.True(device.ConnectToNetworkDevice("127.0.0.1:20055"));
                Assert.True(device.Connected());
                Assert.Equal("127.0.0.1", device.GetCurrentIPAddress());
                Assert.Equal(ePoKeysDeviceConnectionType.NetworkDevice, device.GetCurrentDeviceConnectionType());
                // The serial is read over the live connection, so 4321 proves the connection
                // reaches the BoardStandIn.
                Assert.True(device.GetDeviceIDEx(ref serial, ref major, ref minor));
                Assert.Equal(4321, serial);
                device.DisconnectDevice();
                Assert.False(device.Connected());

                device.SetUDPMode(100);
                Assert.True(device.ConnectToNetworkDeviceUDP("127.0.0.1:20055"));
                serial = 0;
                Assert.True(device.GetDeviceIDEx(ref serial, ref major, ref minor));
                Assert.Equal(4321, serial);
                device.DisconnectDevice();
                Assert.False(device.Connected());

                device.SetUDPMode(0);
                Assert.True(device.ConnectToDevice(4321, 1));
                Assert.True(device.Connected());
                device.DisconnectDevice();

                // A probe is complete only once its status is settled.
                for (int i = 0; i < 200; i++)
                {
                    // Repeating the probe 200 times gives many chances for the completion flag to
                    // be seen before the status is set. Each wait is capped at 2 s.
                    Assert.True(device.ConnectToNetworkDevice_Probe("127.0.0.1:20055"));
                    var wait = Stopwatch.StartNew();
                    while (!device.GetConnectionProbeCompleteStatus()) Assert.True(wait.ElapsedMilliseconds < 2000);
                    Assert.True(device.GetConnectionProbeStatus());
                }
                // Nothing answers on port 1, yet starting the probe still returns true. Only the
                // settled status, polled for up to 2 s, reports false.
                Assert.True(device.ConnectToNetworkDevice_Probe("127.0.0.1:1"));
                for (int i = 0; i < 200 && !device.GetConnectionProbeCompleteStatus(); i++) Thread.Sleep(10);
                Assert.True(device.GetConnectionProbeCompleteStatus());
                Assert.False(device.GetConnectionProbeStatus());

                // Port 0 and port 70000, which is above 65535, are both refused.
                Assert.False(device.ConnectToNetworkDevice("127.0.0.1:0"));
                Assert.False(device.ConnectToNetworkDevice("127.0.0.1:70000"));
            }
        }

        [Fact]
        public void J3_StopAutoPinging_WhileAPingWaitsForItsReply_LeavesTheConnectionUsable()
        {
            // This BoardStandIn is never started; it only supplies BuildReply, which the FakeBoard
            // answers with after a 300 ms delay.
            var board = new BoardStandIn { Serial = 4321 };
            using (var slow = new FakeBoard(board.BuildReply, 300))
            {
                var device = slow.Connect();
                device.StartAutoPingingNetworkDevice();
                Thread.Sleep(100); // the first ping is out, its reply 200 ms away
                // Stopping happens while the first ping waits for its reply. The next request must
                // still succeed and read serial 4321.
                device.StopAutoPingingNetworkDevice();
                int serial = 0, major = 0, minor = 0;
                Assert.True(device.GetDeviceIDEx(ref serial, ref major, ref minor));
                Assert.Equal(4321, serial);
                device.DisconnectDevice();
            }
        }
    }
}
