using System;
using System.IO;
using PoKeysDevice_DLL;
using Xunit;

namespace PoKeysDevice_DLL.Tests
{
    // The simulated board, logging and USB run on this machine with no board stand-in.
    public class DemoAndLocalTests
    {
        [Fact]
        public void J33_DemoBoard_ConnectsReportsIdentityAndKeepsPinSetup()
        {
            IPoKeysDevice demo = new PoKeysDeviceDEMO((int)eDeviceTypes.PoKeys57E);
            Assert.Equal(1, demo.EnumerateDevices());
            Assert.True(demo.ConnectToDevice(0));
            Assert.True(demo.Connected());

            int serial = 0, major = 0, minor = 0;
            Assert.True(demo.GetDeviceIDEx(ref serial, ref major, ref minor));
            Assert.Equal(10000, serial);
            Assert.Equal("PoKeys57E", demo.GetDeviceTypeName());
            Assert.Equal("PoKeys57E DEMO", demo.GetDeviceName());

            Assert.True(demo.SetPinData(5, 2, 0, 1));
            Assert.True(demo.SetPinKeyMapping(5, 4, 2));
            byte function = 0, pull = 0, invert = 0, caps = 0, key = 0, modifier = 0;
            Assert.True(demo.GetPinData(5, ref function, ref pull, ref invert, ref caps));
            Assert.Equal(2, function);
            Assert.Equal(1, invert);
            Assert.True(demo.GetPinKeyMapping(5, ref key, ref modifier));
            Assert.Equal(4, key);
            Assert.Equal(2, modifier);

            bool state = false;
            Assert.True(demo.GetInput(5, ref state));
            Assert.True(state);
            Assert.True(demo.GetInput(6, ref state));
            Assert.False(state);
        }

        [Fact]
        public void J32_Logging_WritesTheCallToDllLog()
        {
            // The log file is deleted first, so Contains sees only text written by this run. The
            // path is relative to the working directory.
            File.Delete("dll_log.txt");
            var device = new PoKeysDevice();
            device.ConfigureLogging(true);
            device.StopEthernetDiscovery();
            Assert.Contains("StopEthernetDiscovery called", File.ReadAllText("dll_log.txt"));
        }

        [Fact]
        public void J4_Usb_FindsNoBoardHere_AndAClosedNetworkPortIsRefused()
        {
            var device = new PoKeysDevice();
            // This expects no USB board attached to the machine running the tests.
            Assert.Equal(0, device.EnumerateDevices());
            Assert.False(device.ConnectToDevice(0));

            // This relies on nothing listening on loopback port 1, so the connect is refused.
            Assert.False(device.ConnectToNetworkDevice("127.0.0.1:1"));
            Assert.False(device.Connected());
        }
    }
}
