using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using PoKeysDevice_DLL;
using Stubs;
using Xunit;

namespace PoKeysDevice_DLL.Tests
{
    // Firmware update (J29), the COM interface (J30), real-time mode and debug values (J31), and
    // the two link rules every request rests on, against the board stand-in on loopback.
    public class FirmwareComAndLinkTests
    {
        // ---- J29 firmware update ----

        [Fact]
        public void J29_FirmwareUpdate_SendsTheTransferAndBootloaderCommands()
        {
            using (var b = new Board())
            {
                var d = b.Device;
                var part = new byte[56];
                for (int i = 0; i < 56; i++) part[i] = (byte)(0x10 + i); // sum 2436 = 0x984: checksum 0x84

                // firmware transfer
                Assert.True(d.StartNewFirmwareTransfer(0x21, 0x02, 0x5A));
                Sent(b.Last, 112, 0x21, 0x02, 0x5A, 0);
                Assert.True(d.SendFirmwarePacket(0x11, 0x22, 0x33, 0x44));
                Sent(b.Last, 119, 0x11, 0x22, 0x33, 0x44);
                Assert.True(d.RetryLastSector(9));
                Sent(b.Last, 114, 9, 0, 0, 0);
                Assert.True(d.StopNewFirmwareTransfer(1000, 0x5B));
                // 1000 = 0x03E8 goes out low byte first: byte 2 = 232 (0xE8), byte 3 = 3.
                Sent(b.Last, 113, 232, 3, 0x5B, 0);
                Assert.True(d.SendExtendedFirmwarePacket(ref part));
                // Byte 2 is 1 and byte 3 is the checksum 0x84 of the 56 data bytes, which follow
                // from byte 8 on.
                Sent(b.Last, 122, 1, 0x84, 0, 0);
                Assert.Equal(part, b.Last.Skip(8));

                // network module bootloader transfer
                Assert.True(d.StartNewBootloaderTransfer(3, 1, 0x6C));
                Sent(b.Last, 128, 3, 1, 0x6C, 0);
                Assert.True(d.SendBootloaderPacket(5, 6, 7, 8));
                Sent(b.Last, 135, 5, 6, 7, 8);
                Assert.True(d.SendExtendedBootloaderPacket(ref part));
                Sent(b.Last, 138, 1, 0x84, 0, 0);
                Assert.Equal(part, b.Last.Skip(8));
                Assert.True(d.FinishNewBootloaderTransfer(300, 0x6D));
                // 300 = 0x012C: byte 2 = 44 (0x2C), byte 3 = 1.
                Sent(b.Last, 129, 44, 1, 0x6D, 0);

                // unlocked bootloader
                Assert.False(d.BootloaderUnlockFirmwareUpdate(0x00628388));
                Assert.True(d.BootloaderUnlockFirmwareUpdate(0x00628389));
                Assert.True(d.BootloaderClearSettings());
                Sent(b.Last, 246, 0, 0, 0, 0);
                // The first argument shows in none of bytes 2..5; only the second goes out, in
                // byte 4.
                Assert.True(d.BootloaderClearFirmwareMemory(7, 0x4E));
                Sent(b.Last, 240, 0, 0, 0x4E, 0);
                Assert.True(d.BootloaderStartFirmwareUpdate(7, 0x4F));
                Sent(b.Last, 241, 0, 0, 0x4F, 0);
                Assert.True(d.BootloaderSendFirmwarePart(ref part));
                Sent(b.Last, 242, 1, 0x84, 0, 0);
                Assert.Equal(part, b.Last.Skip(8));
                // The key is type 241 with byte 2 = 10, the request GetBlockChecksum sends. The
                // payload starts at reply byte 2, so reply byte 4 carries the checksum.
                b.StandIn.SetReply(241, 10, new byte[] { 10, 0, 0xC7 }); // status 0, block checksum 0xC7
                byte sum = 0;
                Assert.True(d.BootloaderGetBlockChecksum(ref sum));
                Assert.Equal(0xC7, sum);
                Sent(b.Last, 241, 10, 0, 0, 0);
                Assert.True(d.BootloaderApproveBlock(sum));
                // The approved checksum goes back to the board in byte 3.
                Sent(b.Last, 241, 20, 0xC7, 0, 0);
                Assert.True(d.BootloaderRestartBlock());
                Sent(b.Last, 241, 30, 0, 0, 0);
                Assert.True(d.BootloaderCalculateCRC());
                Sent(b.Last, 245, 30, 0, 0, 0);

                // the two frames that read no reply go last, so no unread reply meets a later call
                int before = b.StandIn.Requests.Count;
                Assert.True(d.StartBootLoader());
                Assert.True(d.BootloaderStartApplication());
                var all = WaitForRequests(b.StandIn, before + 2);
                Sent(all[before], 0x75, 0x11, 0x55, 0xAA, 0x00);
                Sent(all[before + 1], 0xF3, 0, 0, 0, 0);
                // Each frame carries its own request ID in byte 6.
                Assert.NotEqual(all[before][6], all[before + 1][6]);
            }
        }

        [Fact]
        public void J29_LockedBootloader_RefusesAndSendsNothing()
        {
            using (var b = new Board())
            {
                var d = b.Device;
                var part = new byte[56];
                byte sum = 0x55;
                // This Board's device was never unlocked, so every bootloader step is refused.
                Assert.False(d.BootloaderClearFirmwareMemory(1, 2));
                Assert.False(d.BootloaderStartFirmwareUpdate(1, 2));
                Assert.False(d.BootloaderSendFirmwarePart(ref part));
                Assert.False(d.BootloaderGetBlockChecksum(ref sum));
                Assert.Equal(0x55, sum);
                Assert.False(d.BootloaderApproveBlock(sum));
                Assert.False(d.BootloaderRestartBlock());
                Assert.True(d.BootloaderUnlockFirmwareUpdate(0x00628389));
                Assert.True(d.BootloaderLockFirmwareUpdate());
                // After Lock, the steps are refused again.
                Assert.False(d.BootloaderCalculateCRC());
                // The wait gives a frame still in flight time to arrive, so Assert.Empty cannot
                // pass only because it checked too early.
                Thread.Sleep(50);
                Assert.Empty(b.StandIn.Requests);
            }
        }

        [Fact]
        public void J29_BoardStatusRejection_MakesTheCallFail()
        {
            using (var b = new Board())
            {
                var d = b.Device;
                // A nonzero status in reply byte 2 fails the call, even though the frame itself is
                // well formed.
                b.StandIn.SetReply(113, new byte[] { 1 });               // reply byte 2: status
                Assert.False(d.StopNewFirmwareTransfer(1000, 0x5B));
                Sent(b.Last, 113, 232, 3, 0x5B, 0);

                Assert.True(d.BootloaderUnlockFirmwareUpdate(0x00628389));
                // Reply byte 2 echoes 10 and byte 3 = 3 is the failing status. sum keeps 0x55
                // because a failed call does not write it.
                b.StandIn.SetReply(241, 10, new byte[] { 10, 3, 0xC7 }); // reply byte 3: status
                byte sum = 0x55;
                Assert.False(d.BootloaderGetBlockChecksum(ref sum));
                Assert.Equal(0x55, sum);
                // Reply byte 3 = 4 is the failing status for approve.
                b.StandIn.SetReply(241, 20, new byte[] { 20, 4 });
                Assert.False(d.BootloaderApproveBlock(0xC7));
                Sent(b.Last, 241, 20, 0xC7, 0, 0);
            }
        }

        // ---- J30 COM interface ----

        [Fact]
        public void J30_ComInterface_WorksThroughTheCallersMemory()
        {
            using (var b = new Board())
            {
                var d = b.Device;

                // COM_ExecuteInner, the work of COM_Execute on the struct itself (COM_Execute's own
                // PtrToStructure fails under Mono on sPoKeysDeviceData.DeviceID, a byte[] without
                // MarshalAs, and then shows a modal message box): the outputs go out and the inputs
                // come back in one full report
                var st = NewStatus();
                st.Pins[0].DigitalOutputValue = 1;
                st.Pins[10].DigitalOutputValue = 1;
                st.Pins[54].DigitalOutputValue = 1;
                // Input pin i is reply byte 8 + i / 8, bit i % 8. So 0x05 at byte 8 gives pins 0
                // and 2, 0x80 at byte 9 gives pin 15, and 0x40 at byte 14 gives pin 54.
                b.StandIn.SetReply(0xCC, 1, Payload(0x05, 0x80, 0, 0, 0, 0, 0x40));
                var ops = ePoKeysDLLOperations.SetDigitalPinValues | ePoKeysDLLOperations.GetDigitalPinValues;
                Assert.True(d.COM_ExecuteInner(ref st, ops));
                var inputs = st.Pins.Select(x => x.DigitalInputValue).ToArray();
                Assert.Equal(new[] { 0, 2, 15, 54 }, Enumerable.Range(0, 55).Where(i => inputs[i] == 1));
                // Set and get travel in a single 0xCC request with byte 2 = 1.
                var req = Assert.Single(b.StandIn.Requests);
                Sent(req, 0xCC, 1, 0, 0, 0);
                // The outputs use the same layout: pin 0 is 0x01 at byte 8, pin 10 is 0x04 at byte
                // 9, and pin 54 is 0x40 at byte 14.
                Assert.Equal(new byte[] { 0x01, 0x04, 0, 0, 0, 0, 0x40 }, req.Skip(8).Take(7));

                // COM_PoNET: module 3, every step
                b.StandIn.ClearReceived();
                var led = Enumerable.Range(0xA0, 16).Select(x => (byte)x).ToArray();
                var keys = Enumerable.Range(0xB0, 16).Select(x => (byte)x).ToArray();
                b.StandIn.SetReply(221, 0x10, Payload(0x31, 0x32, 0x33, 0x34));
                // The leading 0 puts the 16 key bytes at reply byte 9 on.
                b.StandIn.SetReply(221, 0x50, Payload(new byte[] { 0 }.Concat(keys).ToArray()));
                b.StandIn.SetReply(221, 0x60, Payload(0, 0x66));
                // keyData starts zeroed, so the asserted keys can only come from the reply. 0x7B
                // must appear in byte 3 of the 0x70 request.
                IntPtr p = ToPtr(new sPoNETDevice { LEDData = led, keyData = new byte[16], PWMdutyCycle = 0x7B });
                try
                {
                    var poOps = ePoNEToperations.GetDeviceConfiguration | ePoNEToperations.GetDeviceInputStatus |
                              ePoNEToperations.SetDeviceOutputStatus | ePoNEToperations.SetLEDPWMduty | ePoNEToperations.ReadLightSensor;
                    Assert.True(d.COM_PoNET(p, (int)poOps, 3));
                    // COM_PoNET writes through the pointer, so the struct is read back from
                    // unmanaged memory.
                    var back = (sPoNETDevice)Marshal.PtrToStructure(p, typeof(sPoNETDevice));
                    Assert.Equal(0x31, back.moduleI2Caddress);
                    Assert.Equal(0x32, back.moduleType);
                    Assert.Equal(0x33, back.moduleSize);
                    Assert.Equal(0x34, back.moduleOptions);
                    Assert.Equal(keys, back.keyData);
                    Assert.Equal(0x66, back.LightSensorValue);
                }
                finally { Free(p, typeof(sPoNETDevice)); }
                var ponet = b.StandIn.Requests;
                Assert.All(ponet, r => Assert.Equal(221, r[1]));
                Sent(ponet.First(r => r[2] == 0x10), 221, 0x10, 3, 0, 0);
                Sent(ponet.First(r => r[2] == 0x50), 221, 0x50, 0x10, 3, 0);
                var set = ponet.Single(r => r[2] == 0x55);
                Sent(set, 221, 0x55, 3, 0, 0);
                Assert.Equal(led, set.Skip(8).Take(16));
                Sent(ponet.Single(r => r[2] == 0x70), 221, 0x70, 3, 0x7B, 0);
                Sent(ponet.Last(r => r[2] == 0x60), 221, 0x60, 0x30, 3, 0);

                // COM_Options (set, then get) and ClearOptions
                var key = new byte[] { 0xE1, 0xE2, 0xE3, 0xE4, 0xE5, 0xE6, 0xE7, 0xE8 };
                // Set (byte 2 = 1) and get (byte 2 = 0) get different replies, so each assert
                // shows which request was read.
                b.StandIn.SetReply(143, 1, Payload(0x0D));
                b.StandIn.SetReply(143, 0, Payload(0x2A));
                p = ToPtr(new sPoKeysOptions { ActivationKey = key });
                try
                {
                    Assert.True(d.COM_Options(p, true));
                    Sent(b.Last, 143, 1, 0, 0, 0);
                    Assert.Equal(key, b.Last.Skip(8).Take(8));
                    Assert.Equal(0x0D, ((sPoKeysOptions)Marshal.PtrToStructure(p, typeof(sPoKeysOptions))).ActivatedOptions);
                    Assert.True(d.COM_Options(p, false));
                    Sent(b.Last, 143, 0, 0, 0, 0);
                    Assert.Equal(0x2A, ((sPoKeysOptions)Marshal.PtrToStructure(p, typeof(sPoKeysOptions))).ActivatedOptions);
                }
                finally { Free(p, typeof(sPoKeysOptions)); }
                Assert.True(d.ClearOptions());
                Sent(b.Last, 143, 255, 0, 0, 0);

                // COM_GetNetworkDeviceData: a board found by discovery
                using (var found = new BoardStandIn { Port = 0, Serial = 0x5A3C, UserId = 0x42 })
                {
                    found.Start();
                    Assert.True(d.StartEthernetDiscovery(300, true));
                    p = ToPtr(new sPoKeysNetworkDeviceData());
                    try
                    {
                        Assert.True(d.COM_GetNetworkDeviceData(p, 0));
                        var net = (sPoKeysNetworkDeviceData)Marshal.PtrToStructure(p, typeof(sPoKeysNetworkDeviceData));
                        Assert.Equal("127.0.0.1", net.IPAddress);
                        Assert.Equal(0x5A3C, net.SerialNumber);
                        Assert.Equal(0x42, net.UserID);
                        Assert.Equal(0, net.DHCPStatus);
                        // The host IP is the sender's address echoed in announcement bytes 10..13;
                        // only its shape is checked.
                        Assert.Equal(4, net.HostIP.Split('.').Length);
                    }
                    finally { Free(p, typeof(sPoKeysNetworkDeviceData)); }
                }
            }
        }

        [Fact]
        public void J30_ComCalls_RefuseWithoutAConnectionOrABoard()
        {
            using (var b = new Board())
            {
                var d = b.Device;
                IntPtr p = ToPtr(new sPoKeysNetworkDeviceData { UserID = 9 });
                try
                {
                    // This device ran no discovery, so index 0 is refused and the struct keeps
                    // UserID 9.
                    Assert.False(d.COM_GetNetworkDeviceData(p, 0)); // nothing discovered
                    Assert.Equal(9, ((sPoKeysNetworkDeviceData)Marshal.PtrToStructure(p, typeof(sPoKeysNetworkDeviceData))).UserID);
                }
                finally { Free(p, typeof(sPoKeysNetworkDeviceData)); }

                // From here on, with no connection, every COM call must refuse without sending a
                // frame.
                d.DisconnectDevice();
                p = ToPtr(new sPoKeysOptions { ActivationKey = new byte[8] });
                try { Assert.False(d.COM_Options(p, true)); }
                finally { Free(p, typeof(sPoKeysOptions)); }
                p = ToPtr(new sPoNETDevice { LEDData = new byte[16], keyData = new byte[16] });
                try { Assert.False(d.COM_PoNET(p, (int)ePoNEToperations.SetLEDPWMduty, 1)); }
                finally { Free(p, typeof(sPoNETDevice)); }
                p = ToPtr(NewStatus());
                try { Assert.False(d.COM_Execute(p, (int)ePoKeysDLLOperations.SetDigitalPinValues)); }
                finally { Free(p, typeof(sPoKeysDeviceStatus)); }
                Thread.Sleep(50);
                Assert.Empty(b.StandIn.Requests);
            }
        }

        [Fact]
        public void J30_ComExecuteInner_AFailedStepFailsTheCall_EvenWithAMatrixKeyboardStepAfterIt()
        {
            // every reply to the analog-inputs read carries a bad checksum
            using (var fake = FakeBoard.Failing(req => req[1] == 58))
            {
                // Only replies to type 58 have a bad checksum; every other request succeeds.
                var d = fake.Connect();
                var st = NewStatus();
                var ops = ePoKeysDLLOperations.GetAnalogPinValues | ePoKeysDLLOperations.GetMatrixKeyboardConfiguration;
                Assert.False(d.COM_ExecuteInner(ref st, ops));
                // The matrix keyboard step (202) still runs after the failed step, yet the call
                // returns false.
                Assert.Contains(fake.Requests, r => r[1] == 202);
                d.DisconnectDevice();
            }
        }

        // ---- J31 real-time mode and debug values ----

        [Fact]
        public void J31_RealTimeMode_RefusesWithoutAUsbHidHandle()
        {
            byte[] din = new byte[55];
            int[] ain = new int[7], enc = new int[4];
            int tick = 0;
            using (var b = new Board())
            {
                // This device is connected over the network and has no HID handle, so real-time
                // mode refuses without sending.
                Assert.False(b.Device.RTmodeSetup(1));
                Assert.False(b.Device.RTmodeSetData(new byte[55], new int[6]));
                Assert.False(b.Device.RTmodeGetData(ref din, ref ain, ref enc, ref tick));
                Thread.Sleep(50);
                Assert.Empty(b.StandIn.Requests);
            }
            var usb = new PoKeysDevice(); // USB type, never connected: no HID handle
            Assert.False(usb.RTmodeSetup(1));
            Assert.False(usb.RTmodeSetData(new byte[55], new int[6]));
            Assert.False(usb.RTmodeGetData(ref din, ref ain, ref enc, ref tick));
        }

        [Fact]
        public void J31_DebugValues_LastErrorAndLatency()
        {
            using (var b = new Board())
            {
                var d = b.Device;
                // Reply bytes 2..5 are read high byte first: 81 23 45 67 gives 0x81234567.
                b.StandIn.SetReply(0xBB, 5, new byte[] { 0x81, 0x23, 0x45, 0x67 });
                int v = 0;
                Assert.True(d.GetDebugValue(5, ref v));
                Assert.Equal(unchecked((int)0x81234567), v);
                Sent(b.Last, 0xBB, 5, 0, 0, 0);
                Assert.Equal(17, d.GetLastError());

                Assert.True(d.SetDebugValue(6, 0xA1B2C3D4));
                // A set sends byte 4 = 1, and the value goes in bytes 8..11 low byte first:
                // 0xA1B2C3D4 goes out as D4 C3 B2 A1.
                Sent(b.Last, 0xBB, 6, 0, 1, 0);
                Assert.Equal(new byte[] { 0xD4, 0xC3, 0xB2, 0xA1 }, b.Last.Skip(8).Take(4));

                b.StandIn.SetReply(0xBB, 7, Payload(0xD0, 0xD1, 0xD2));
                var raw = new byte[56];
                Assert.True(d.GetDebugValueEx(7, ref raw));
                Assert.Equal(new byte[] { 0xD0, 0xD1, 0xD2, 0 }, raw.Take(4));
                Sent(b.Last, 0xBB, 7, 0, 0, 0);

                var page = new byte[52];
                BitConverter.GetBytes(0x01020304).CopyTo(page, 0);
                BitConverter.GetBytes(-2).CopyTo(page, 4);
                BitConverter.GetBytes(0x7EADBEEF).CopyTo(page, 48);
                // The 52-byte page is 13 ints from reply byte 8. Index 26 = 2 × 13 goes out in
                // byte 2, and the page fills values[26..38].
                b.StandIn.SetReply(0xBB, 2, Payload(page));
                var values = new int[39];
                Assert.True(d.GetDebugValues(26, ref values));
                Sent(b.Last, 0xBB, 2, 1, 0, 0);
                Assert.Equal(new[] { 0x01020304, -2 }, values.Skip(26).Take(2));
                Assert.Equal(0x7EADBEEF, values[38]);
                // Slots outside the page stay untouched.
                Assert.Equal(0, values[25]);
            }

            // latency: a board that answers correctly after 60 ms, short and extended requests
            using (var slow = new FakeBoard(req => Reply(req, 2, 1, 2, 3, 4), 60))
            {
                var d = slow.Connect();
                int v = 0;
                Assert.True(d.GetDebugValue(1, ref v));
                // The board waits 60 ms; the wide upper bound allows for scheduling delays.
                Assert.InRange(d.GetLastCommandLatency(), 50, 450);
                var raw = new byte[56];
                Assert.True(d.GetDebugValueEx(1, ref raw));
                Assert.InRange(d.GetLastCommandLatency(), 50, 450);
                d.DisconnectDevice();
            }
        }

        // ---- link rules ----

        [Fact]
        public void Link_ReplyWithABadChecksum_IsNotTaken()
        {
            // every reply is right but for byte 7
            using (var fake = new FakeBoard(req => { var r = Reply(req, 2, 0x81, 0x23, 0x45, 0x67); r[7]++; return r; }))
            {
                var d = fake.Connect();
                int v = 0;
                Assert.False(d.GetDebugValue(5, ref v));
                Assert.Equal(0, v);
                Assert.Equal(22, d.GetLastError());
                var got = fake.Requests; // the request is sent again, under the same ID, five times in all
                Assert.Equal(5, got.Count);
                Assert.All(got, r => Assert.Equal(got[0], r));
                d.DisconnectDevice();
            }
        }

        [Fact]
        public void Link_ReplyWithAnotherRequestId_IsNotTaken()
        {
            // every reply is well formed but carries the next request ID
            using (var fake = new FakeBoard(req => { var q = (byte[])req.Clone(); q[6]++; return Reply(q, 2, 0x81, 0x23, 0x45, 0x67); }))
            {
                // Each reply's ID is one above the request's, wrapping 255 to 0 as a byte.
                var d = fake.Connect();
                // A short timeout keeps the four waits near 200 ms.
                d.EthernetRequestTimeout = 50;
                var watch = Stopwatch.StartNew();
                int v = 0;
                Assert.False(d.GetDebugValue(5, ref v));
                // Four sends, each waiting at least one 50 ms timeout.
                Assert.InRange(watch.ElapsedMilliseconds, 4 * 50, 2000);
                Assert.Equal(0, v);
                // Only the low byte of the error is compared.
                Assert.Equal(19, d.GetLastError() & 0xFF);
                Assert.Equal(4, fake.Requests.Count); // sent, then resent after each of three timeouts
                d.DisconnectDevice();
            }
        }

        // ---- helpers ----

        /// <summary>Checks request bytes 0..7: header, type, bytes 2..5 and the checksum.</summary>
        static void Sent(byte[] req, byte type, byte b2, byte b3, byte b4, byte b5)
        {
            Assert.Equal(new byte[] { 0xBB, type, b2, b3, b4, b5 }, req.Take(6));
            // The checksum is the sum of bytes 0..6 mod 256; the byte cast drops the carry.
            Assert.Equal((byte)req.Take(7).Sum(x => x), req[7]);
        }

        /// <summary>Stand-in reply bytes from byte 2 that put data at reply byte 8 on.</summary>
        static byte[] Payload(params byte[] fromByte8) { return new byte[6].Concat(fromByte8).ToArray(); }

        /// <summary>A correct reply to req with data at reply byte 'at' on.</summary>
        static byte[] Reply(byte[] req, int at, params byte[] data)
        {
            var r = new byte[64];
            r[0] = 0xAA;
            r[1] = req[1];
            // Reply bytes 6 and 7 are set after the copy, so data placed from byte 2 must end by
            // byte 5 to survive.
            data.CopyTo(r, at);
            r[6] = req[6];
            r[7] = (byte)r.Take(7).Sum(x => x);
            return r;
        }

        static List<byte[]> WaitForRequests(BoardStandIn s, int count)
        {
            // This polls up to 100 × 10 ms, about one second.
            for (int i = 0; i < 100 && s.Requests.Count < count; i++) Thread.Sleep(10);
            var all = s.Requests;
            // Equal rather than at least: an extra request also fails.
            Assert.Equal(count, all.Count);
            return all;
        }

        static IntPtr ToPtr(object s)
        {
            IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(s.GetType()));
            // fDeleteOld is false because fresh memory holds no old structure to free.
            Marshal.StructureToPtr(s, p, false);
            return p;
        }

        static void Free(IntPtr p, Type t)
        {
            // This releases any memory the marshaler allocated for fields before the block itself
            // is freed.
            Marshal.DestroyStructure(p, t);
            Marshal.FreeHGlobal(p);
        }

        /// <summary>A device status struct with every inline array at its declared size.</summary>
        static sPoKeysDeviceStatus NewStatus()
        {
            Func<int, byte[]> n = k => new byte[k];
            return new sPoKeysDeviceStatus
            {
                DeviceData = new sPoKeysDeviceData { DeviceID = n(8) },
                Pins = new sPoKeysPinData[55],
                Encoders = new sPoKeysEncoder[26],
                matrixKB = new sMatrixKeyboard
                {
                    matrixKBcolumnsPins = n(8), matrixKBrowsPins = n(16), macroMappingOptions = n(128),
                    keyMappingKeyCode = n(128), keyMappingKeyModifier = n(128), keyMappingTriggeredKey = n(128),
                    keyMappingKeyCodeUp = n(128), keyMappingKeyModifierUp = n(128), matrixKBvalues = n(128),
                },
                PWMout = new sPoKeysPWM { PWMduty = new int[6], PWMenabledChannels = n(6) },
                MatrixLED = new[] { new sPoKeysMatrixLED { data = n(8) }, new sPoKeysMatrixLED { data = n(8) } },
                LCD = new sPoKeysLCD { line1 = n(24), line2 = n(24), line3 = n(24), line4 = n(24) },
                PoExtBusData = n(10),
            };
        }
    }
}
