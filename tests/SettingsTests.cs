/*
 * Checks the device wrapper's settings calls against a scripted board. Each test sets a canned
 * reply for a request type (and sometimes its byte 2) with b.StandIn.SetReply. It calls the device
 * method, then reads b.Last or b.StandIn.Requests to check the bytes sent and the fields decoded.
 * Replies come from Numbered, so every decoded field can be traced to its reply offset by value.
 * Calls that must send nothing are checked by clearing the received list first and asserting it
 * stays empty.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using PoKeysDevice_DLL;
using Stubs;
using Xunit;

namespace PoKeysDevice_DLL.Tests
{
    // Settings, failsafe, store/reboot, PoIL, RTC/PPM/pulse generator/MCS/CAN and OEM jobs, through
    // the board stand-in: the request bytes a setter sends and the values a getter decodes.
    public class SettingsTests
    {
        // Reply byte k holds 100 + k, so every offset reads back as its own distinct value.
        static byte At(int k) { return (byte)(100 + k); }
        /// <summary>
        /// Little-endian pair from reply bytes k and k+1. For example, U16(8) = 108 | 109 &lt;&lt;
        /// 8 = 28012.
        /// </summary>
        static ushort U16(int k) { return (ushort)(At(k) | At(k + 1) << 8); }
        /// <summary>
        /// Little-endian 32-bit value from four consecutive reply bytes, low word first, matching
        /// how the device decodes U32 fields.
        /// </summary>
        static uint U32(int k) { return U16(k) | (uint)U16(k + 2) << 16; }
        /// <summary>
        /// The n numbered values starting at reply byte k, used to compare whole decoded arrays at
        /// once.
        /// </summary>
        static byte[] Ats(int k, int n) { return Enumerable.Range(k, n).Select(At).ToArray(); }

        /// <summary>Reply bytes 2..63 numbered as At(k), then the given bytes put at reply byte `at`.</summary>
        static byte[] Numbered(int at = 2, params byte[] bytes)
        {
            // Index 0 holds reply byte 2, so reply byte k sits at index k - 2. The 62 entries run
            // to reply byte 63.
            var r = Ats(2, 62);
            // Overwrites from reply byte `at`. Numbered(27, 0xA5) puts 0xA5 at index 25, which is
            // reply byte 27. With no bytes given, the reply stays fully numbered.
            bytes.CopyTo(r, at - 2);
            return r;
        }

        /// <summary>
        /// Slice of n bytes from offset `at`, used on requests where offset 1 is the request type.
        /// </summary>
        static byte[] Bytes(byte[] a, int at, int n) { return a.Skip(at).Take(n).ToArray(); }
        static byte[] Ascii(string s) { return Encoding.ASCII.GetBytes(s); }

        /// <summary>Asserts the request's header from byte 1: type, then bytes 2, 3...</summary>
        static void Sent(byte[] req, params byte[] header) { Assert.Equal(header, Bytes(req, 1, header.Length)); }

        /// <summary>Hands a struct to a COM_ method in unmanaged memory, as a COM caller does, and reads it back.</summary>
        static T ThroughPointer<T>(T value, Func<IntPtr, bool> call) where T : struct
        {
            // Memory is sized from the marshalled layout of T, so array fields must already have
            // their fixed lengths before the call, as NewPoIL and the failsafe blanks provide.
            IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
            try
            {
                // fDeleteOld is false because the block is freshly allocated and holds no earlier
                // structure to release.
                Marshal.StructureToPtr(value, p, false);
                // The call must report success before the buffer is read back. A false return
                // fails the test rather than returning stale data.
                Assert.True(call(p));
                // The read-back value is what the COM_ method left in unmanaged memory, so getters
                // are checked through the same path a COM caller uses.
                return (T)Marshal.PtrToStructure(p, typeof(T));
            }
            finally { Marshal.FreeHGlobal(p); }
        }

        /// <summary>For calls that send without reading a reply: waits until the board has the request.</summary>
        static byte[] Received(Board b, byte type)
        {
            // Polls up to 200 times, 10 ms apart, so a send-only request gets about two seconds to
            // arrive before the test fails.
            for (int i = 0; i < 200; i++)
            {
                // Takes the most recent request whose byte 1 matches the type, so an earlier
                // request of another type cannot satisfy the wait.
                var req = b.StandIn.Requests.LastOrDefault(r => r[1] == type);
                if (req != null) return req;
                Thread.Sleep(10);
            }
            throw new Exception("the board got no request of type " + type);
        }

        /// <summary>
        /// Web, dashboard, network, Modbus, reports server, Cosm and binary UDP calls, each checked
        /// for getter offsets and setter bytes.
        /// </summary>
        [Fact]
        public void J20_WebNetworkAndServerSettings_SendAndDecodeTheirLayouts()
        {
            using (var b = new Board())
            {
                var d = b.Device;
                // The reply is keyed by type 115 alone, so it answers whatever byte 2 the getter
                // sends.
                b.StandIn.SetReply(115, Numbered());
                var web = new sPoKeysWebInterface();
                Assert.True(d.GetWebSettings(ref web));
                // The web getter reads its three flags from reply bytes 8, 9 and 10.
                Assert.Equal(Ats(8, 3), new[] { web.disableWebInterface, web.allowAnonymousAccess, web.allowOutputToggling });
                web = new sPoKeysWebInterface { disableWebInterface = 1, allowAnonymousAccess = 2, allowOutputToggling = 3 };
                Assert.True(d.SetWebSettings(ref web));
                // Byte 2 is 128 (0x80) on the web settings write. The user and item setters below
                // send 0x80 ORed with their index: user 3 gives 0x83 and item 6 gives 0x86.
                Sent(b.Last, 115, 128);
                Assert.Equal(new byte[] { 1, 2, 3 }, Bytes(b.Last, 8, 3));

                b.StandIn.SetReply(114, Numbered());
                var user = new sPoKeysWebuser();
                Assert.True(d.GetWebUserData(ref user, 2));
                // On a read, byte 2 carries the plain user index, with no 0x80 bit.
                Assert.Equal(2, b.Last[2]);
                Assert.Equal(Ats(8, 8), user.userName);
                Assert.Equal(Ats(16, 8), user.password);
                user = new sPoKeysWebuser { userName = Ascii("operator"), password = Ascii("s3cret!!") };
                Assert.True(d.SetWebUserData(ref user, 3));
                Assert.Equal(0x83, b.Last[2]);
                // User name and password go out back to back as 16 ASCII bytes from byte 8, with
                // no separator.
                Assert.Equal("operators3cret!!", Encoding.ASCII.GetString(b.Last, 8, 16));

                b.StandIn.SetReply(113, Numbered());
                var item = new sPoKeysDashboardItem();
                Assert.True(d.GetDashboardItem(ref item, 5));
                Assert.Equal(5, b.Last[2]);
                Assert.Equal(Ats(8, 8), item.itemLabel);
                Assert.Equal(Ats(16, 4), new[] { item.itemType, item.sensorID, item.displayType, item.accessRights });
                // Dashboard limits are decoded high byte first, so minValue is (short)(120 << 8 |
                // 121), unlike the little-endian U16 fields elsewhere.
                Assert.Equal((short)(At(20) << 8 | At(21)), item.minValue);
                Assert.Equal((short)(At(22) << 8 | At(23)), item.maxValue);
                item = new sPoKeysDashboardItem { itemLabel = Ascii("Boiler  "), itemType = 1, sensorID = 2, displayType = 3, accessRights = 4, minValue = -2, maxValue = 300 };
                Assert.True(d.SetDashboardItem(ref item, 6));
                Assert.Equal(0x86, b.Last[2]);
                // The limits are sent high byte first as well: -2 becomes 0xFF 0xFE and 300
                // (0x012C) becomes 0x01 0x2C.
                Assert.Equal(Ascii("Boiler  ").Concat(new byte[] { 1, 2, 3, 4, 0xFF, 0xFE, 0x01, 0x2C }), Bytes(b.Last, 8, 16));

                // Extended items: two per report, 28 bytes each from byte 8.
                b.StandIn.SetReply(120, Numbered());
                var items = new sPoKeysDashboardItemEx[2];
                Assert.True(d.DashboardItemGet(ref items, 4, 2));
                // The read request carries 0 at byte 3, the first index 4 at byte 4 and the count
                // 2 at byte 5.
                Sent(b.Last, 120, 0, 0, 4, 2);
                // Item 0 occupies reply bytes 8 to 35: seven single-byte fields, a 13-byte label
                // from 15, then MinValue at 28 and MaxValue at 32.
                Assert.Equal(Ats(8, 7), new[] { items[0].Source, items[0].SourceParam, items[0].DisplayType, items[0].Unit, items[0].DisplayParam1, items[0].DisplayParam2, items[0].AccessRights });
                Assert.Equal(Ats(15, 13), items[0].Label);
                Assert.Equal((int)U32(28), items[0].MinValue);
                Assert.Equal((int)U32(32), items[0].MaxValue);
                // Item 1 starts 28 bytes later at byte 36, so its label is at 43 and its MaxValue
                // fills the last reply bytes, 60 to 63.
                Assert.Equal(At(36), items[1].Source);
                Assert.Equal(Ats(43, 13), items[1].Label);
                Assert.Equal((int)U32(60), items[1].MaxValue);
                var one = new sPoKeysDashboardItemEx { Source = 1, SourceParam = 2, DisplayType = 3, Unit = 4, DisplayParam1 = 5, DisplayParam2 = 6, AccessRights = 7, Label = Ascii("Tank level   "), MinValue = -1000, MaxValue = 0x01020304 };
                Assert.True(d.DashboardItemSet(ref one, 9));
                // A write uses 16 at byte 3 where the read used 0, with index 9 and count 1 after
                // it.
                Sent(b.Last, 120, 0, 16, 9, 1);
                // The extended item's 32-bit limits go out little-endian: 0x01020304 as 4, 3, 2,
                // 1, unlike the big-endian limits of the plain dashboard item.
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7 }.Concat(Ascii("Tank level   ")).Concat(BitConverter.GetBytes(-1000)).Concat(new byte[] { 4, 3, 2, 1 }), Bytes(b.Last, 8, 28));

                // Keyed on byte 2 = 1. Options is placed at reply byte 27, the byte the getter
                // decodes.
                b.StandIn.SetReply(224, 1, Numbered(27, 0xA5));
                byte dhcp = 0, options = 0;
                ushort timeout = 0;
                byte[] ip = new byte[4], current = new byte[4], mask = new byte[4], gateway = new byte[4];
                // The reference arguments list mask before gateway, but the asserts below show
                // gateway at reply bytes 19 to 22 and mask at 23 to 26.
                Assert.True(d.GetNetworkConfiguration2a(ref dhcp, ref ip, ref current, ref mask, ref gateway, ref timeout, ref options));
                Assert.Equal(At(8), dhcp);
                Assert.Equal(Ats(9, 4), ip);
                Assert.Equal(Ats(13, 4), current);
                // The timeout is little-endian at reply bytes 17 and 18, between the current IP
                // and the gateway.
                Assert.Equal(U16(17), timeout);
                Assert.Equal(Ats(19, 4), gateway);
                Assert.Equal(Ats(23, 4), mask);
                Assert.Equal(0xA5, options);
                dhcp = 0; options = 0x05; timeout = 10000;
                ip = new byte[] { 10, 0, 0, 9 }; mask = new byte[] { 255, 255, 0, 0 }; gateway = new byte[] { 10, 0, 0, 1 };
                Assert.True(d.SetNetworkConfiguration2a(ref dhcp, ref ip, ref mask, ref gateway, ref timeout, ref options));
                Sent(b.Last, 224, 10);
                // Bytes 13 to 16 stay zero because the current IP is not sent. Timeout 10000
                // (0x2710) goes out as 0x10 0x27, and with options 0x05 the assert expects 0x01
                // then 0xA5 at bytes 27 and 28.
                Assert.Equal(new byte[] { 0, 10, 0, 0, 9, 0, 0, 0, 0, 0x10, 0x27, 10, 0, 0, 1, 255, 255, 0, 0, 0x01, 0xA5 }, Bytes(b.Last, 8, 21));

                b.StandIn.SetReply(228, 1, Numbered());
                ushort port = 0, mbTimeout = 0;
                uint readAccess = 0, writeAccess = 0;
                Assert.True(d.GetModbusSettings(ref port, ref mbTimeout, ref readAccess, ref writeAccess));
                // The port is at 8, the timeout at 10, read access at 12 and write access at 16.
                // All are read as little-endian and widened to uint so that one array comparison
                // covers all four.
                Assert.Equal(new uint[] { U16(8), U16(10), U32(12), U32(16) }, new uint[] { port, mbTimeout, readAccess, writeAccess });
                port = 502; mbTimeout = 0x1234; readAccess = 0x80000001; writeAccess = 0x00FF00AA;
                Assert.True(d.SetModbusSettings(ref port, ref mbTimeout, ref readAccess, ref writeAccess));
                Sent(b.Last, 228, 10);
                // 502 = 0x01F6 gives F6 01, and 0x1234 gives 34 12. 0x80000001 gives 01 00 00 80,
                // and 0x00FF00AA gives AA 00 FF 00.
                Assert.Equal(new byte[] { 0xF6, 0x01, 0x34, 0x12, 0x01, 0, 0, 0x80, 0xAA, 0, 0xFF, 0 }, Bytes(b.Last, 8, 12));

                // Reports server (request 0xEF): settings, then the 250-byte header in five pages.
                b.StandIn.SetReply(0xEF, Numbered());
                var reports = new sPoKeysReportsServerSettings();
                Assert.True(d.GetReportsServerSettings(ref reports));
                Assert.Equal(U16(8), reports.iUpdateRate);
                Assert.Equal(Ats(10, 4), reports.bServerIP);
                Assert.Equal(At(14), reports.bRequestType);
                // Reply bytes 15 to 18 are skipped here. The value format and the two delimiters
                // follow at 19, 20 and 21.
                Assert.Equal(Ats(19, 3), new[] { reports.bValueFormat, reports.bValueDelimiter, reports.bLineDelimiter });
                // Every header page gets the same numbered reply, so the fifth page (header bytes
                // 200 to 249) holds reply bytes 8 to 57.
                Assert.Equal(Ats(8, 50), reports.bRequestHeader.Skip(200));
                // Clearing the received list makes Requests hold only the six writes that follow.
                b.StandIn.ClearReceived();
                reports = new sPoKeysReportsServerSettings { iUpdateRate = 0x0102, bServerIP = new byte[] { 192, 168, 1, 20 }, bRequestType = 7, bValueFormat = 1, bValueDelimiter = 2, bLineDelimiter = 3, iPortNumber = 8080, bRequestHeader = Enumerable.Range(0, 250).Select(i => (byte)i).ToArray() };
                Assert.True(d.SetReportsServerSettings(ref reports));
                var sent = b.StandIn.Requests;
                // One settings request (0x0A) and five 50-byte header pages (0x0B to 0x0F)
                // together cover the 250-byte header.
                Assert.Equal(new byte[] { 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F }, sent.Select(r => r[2]));
                Assert.Equal(new byte[] { 0x02, 0x01, 192, 168, 1, 20, 7 }, Bytes(sent[0], 8, 7));
                // Bytes 15 and 16 are zero, and port 8080 = 0x1F90 goes out as 0x90 0x1F at bytes
                // 17 and 18.
                Assert.Equal(new byte[] { 0, 0, 0x90, 0x1F, 1, 2, 3 }, Bytes(sent[0], 15, 7));   // port where the getter reads it
                // The last page carries header bytes 200 to 249 from byte 8.
                Assert.Equal(reports.bRequestHeader.Skip(200), Bytes(sent[5], 8, 50));

                // Cosm (also request 0xEF): settings at 0x00, API key pages at 0x01 and 0x02.
                b.StandIn.ClearReplies();
                // After ClearReplies, each 0xEF reply is keyed by byte 2, so the settings page and
                // the two key pages answer differently.
                b.StandIn.SetReply(0xEF, 0x00, Numbered());
                b.StandIn.SetReply(0xEF, 0x01, Numbered(8, 0x11));
                b.StandIn.SetReply(0xEF, 0x02, Numbered(8, 0x22));
                var cosm = new sPoKeysCosmSettings();
                Assert.True(d.GetCosmSettings(ref cosm));
                Assert.Equal(At(8), cosm.bCosmUpdateRate);
                Assert.Equal(Ats(9, 4), cosm.bCosmServerIP);
                Assert.Equal(Ats(13, 10), cosm.bCosmFeedID);
                Assert.Equal(At(23), cosm.bCosmLastResult);
                // Each key page gives 50 bytes from reply byte 8, and its first byte is the marker
                // put there. The two pages join into the 100-byte API key.
                Assert.Equal(new byte[] { 0x11 }.Concat(Ats(9, 49)).Concat(new byte[] { 0x22 }).Concat(Ats(9, 49)), cosm.bCosmAPIkey);
                b.StandIn.ClearReceived();
                cosm = new sPoKeysCosmSettings { bCosmUpdateRate = 9, bCosmServerIP = new byte[] { 1, 2, 3, 4 }, bCosmFeedID = Ascii("FEED000042"), bCosmAPIkey = Enumerable.Range(0, 100).Select(i => (byte)(i + 1)).ToArray() };
                Assert.True(d.SetCosmSettings(ref cosm));
                sent = b.StandIn.Requests;
                // Three writes: settings at 0x0A, then key halves at 0x0B and 0x0C.
                Assert.Equal(new byte[] { 0x0A, 0x0B, 0x0C }, sent.Select(r => r[2]));
                // Update rate at byte 8, IP at 9 to 12 and the 10-byte feed ID at 13 to 22, the
                // same offsets the getter reads.
                Assert.Equal(new byte[] { 9, 1, 2, 3, 4 }.Concat(Ascii("FEED000042")), Bytes(sent[0], 8, 15));
                // The third request carries key bytes 50 to 99.
                Assert.Equal(cosm.bCosmAPIkey.Skip(50), Bytes(sent[2], 8, 50));

                b.StandIn.SetReply(0xA2, 2, Numbered());
                ushort[] outputs = new ushort[8], inputs = new ushort[8];
                Assert.True(d.BinaryUDP_Read(ref outputs, ref inputs));
                // Eight little-endian outputs from reply byte 8, then eight inputs from byte 24.
                Assert.Equal(Enumerable.Range(0, 8).Select(i => U16(8 + 2 * i)), outputs);
                Assert.Equal(Enumerable.Range(0, 8).Select(i => U16(24 + 2 * i)), inputs);
                outputs = Enumerable.Range(0, 8).Select(i => (ushort)(0x0100 + i)).ToArray();
                inputs = Enumerable.Range(0, 8).Select(i => (ushort)(0x0200 + i)).ToArray();
                Assert.True(d.BinaryUDP_Write(ref outputs, ref inputs));
                Sent(b.Last, 0xA2, 0x01);
                // Outputs 0x0100 and 0x0101 go out as 00 01 and 01 01, low byte first.
                Assert.Equal(new byte[] { 0x00, 0x01, 0x01, 0x01 }, Bytes(b.Last, 8, 4));
                // Inputs start at byte 24 on the write as well, with 0x0200 sent as 00 02.
                Assert.Equal(new byte[] { 0x00, 0x02, 0x01, 0x02 }, Bytes(b.Last, 24, 4));
            }
        }

        /// <summary>
        /// Each call below fails its own argument check before any request is built.
        /// </summary>
        [Fact]
        public void J20_OutOfRangeWebUserOrDashboardItemAndMissingCosmAddress_AreRefusedUnsent()
        {
            using (var b = new Board())
            {
                // The received list is cleared so the final Assert.Empty sees only what these
                // three calls sent.
                b.StandIn.ClearReceived();
                var user = new sPoKeysWebuser();
                // User index 4 is refused, while indexes 2 and 3 were accepted in the previous
                // test.
                Assert.False(b.Device.GetWebUserData(ref user, 4));
                var item = new sPoKeysDashboardItem { itemLabel = new byte[8] };
                // Item index 16 is refused, while 5 and 6 were accepted earlier.
                Assert.False(b.Device.SetDashboardItem(ref item, 16));
                // bCosmServerIP is left null while the other arrays are sized, so only the address
                // is missing.
                var cosm = new sPoKeysCosmSettings { bCosmFeedID = new byte[10], bCosmAPIkey = new byte[100] };
                Assert.False(b.Device.SetCosmSettings(ref cosm));
                Assert.Empty(b.StandIn.Requests);
            }
        }

        [Fact]
        public void J21_Failsafe_ComCallsDecodeAndSendTheBlocks()
        {
            using (var b = new Board())
            {
                // Keyed on byte 2 = 0x00, the subtype the getter sends.
                b.StandIn.SetReply(0x81, 0x00, Numbered());
                // Arrays are pre-sized to the fixed lengths the struct marshals, 7, 10 and 6, so
                // ThroughPointer can copy it out.
                var blank = new sPoKeysFailsafeSettings { bFailSafeIO = new byte[7], bFailSafePoExtBus = new byte[10], bFailSafePWM = new byte[6] };
                var got = ThroughPointer(blank, b.Device.COM_GetFailsafeSettings);
                Sent(b.Last, 0x81, 0x00);
                // The enabled flag and peripherals come from header bytes 3 and 4, not the data
                // area.
                Assert.Equal(At(3), got.bFailSafeEnabled);
                Assert.Equal(At(4), got.bFailSafePeripherals);
                Assert.Equal(Ats(8, 7), got.bFailSafeIO);
                // The three arrays are contiguous: IO at 8 to 14, PoExtBus at 15 to 24 and PWM at
                // 25 to 30.
                Assert.Equal(Ats(15, 10), got.bFailSafePoExtBus);
                Assert.Equal(Ats(25, 6), got.bFailSafePWM);

                var set = new sPoKeysFailsafeSettings
                {
                    bFailSafeEnabled = 1,
                    bFailSafePeripherals = 0x0C,
                    bFailSafeIO = new byte[] { 1, 2, 3, 4, 5, 6, 7 },
                    bFailSafePoExtBus = new byte[] { 11, 12, 13, 14, 15, 16, 17, 18, 19, 20 },
                    bFailSafePWM = new byte[] { 21, 22, 23, 24, 25, 26 },
                };
                ThroughPointer(set, b.Device.COM_SetFailsafeSettings);
                // The write puts the enabled flag and peripherals at bytes 3 and 4, the same bytes
                // the getter decodes.
                Sent(b.Last, 0x81, 0x01, 1, 0x0C);
                Assert.Equal(set.bFailSafeIO.Concat(set.bFailSafePoExtBus).Concat(set.bFailSafePWM), Bytes(b.Last, 8, 23));
                // Byte 31, just past the 23-byte block, must stay zero.
                Assert.Equal(0, b.Last[31]);
            }
        }

        [Fact]
        public void J22_StoreClearAndReboot_SendTheirRequests()
        {
            using (var b = new Board())
            {
                // Reboot waits for the reply; save, save-and-lock and clear only send.
                Assert.True(b.Device.RebootDevice());
                // RebootDevice returned after its reply, so b.Last already holds its request and
                // no polling is needed.
                Assert.Equal(0xF3, b.Last[1]);
                foreach (var call in new[] { Tuple.Create((byte)0x50, (Func<bool>)b.Device.SaveConfiguration),
                                             Tuple.Create((byte)0x51, (Func<bool>)b.Device.SaveConfigurationAndSetDeviceLock),
                                             Tuple.Create((byte)0x52, (Func<bool>)b.Device.ClearConfiguration) })
                {
                    Assert.True(call.Item2());
                    // These calls return without waiting for a reply, so the test polls until the
                    // request reaches the board.
                    var req = Received(b, call.Item1);
                    // Checked from byte 0, so the lead byte and the fixed bytes 2 to 5 are
                    // verified along with the type.
                    Assert.Equal(new byte[] { 0xBB, call.Item1, 0xAA, 0x55, 0, 0 }, Bytes(req, 0, 6));
                    // Byte 7 must equal the checksum the board computes over the request.
                    Assert.Equal(BoardStandIn.Checksum(req), req[7]);
                }

                // Their replies are skipped: the next request on this connection gets its own.
                int serial = 0, major = 0, minor = 0;
                Assert.True(b.Device.GetDeviceIDEx(ref serial, ref major, ref minor));
                // The serial decodes correctly only if this call read its own reply rather than
                // one left over from the three send-only calls.
                Assert.Equal(12345, serial);
            }
        }

        /// <summary>
        /// Sizes every array the sPoILStatus layout marshals, so it can pass through
        /// ThroughPointer.
        /// </summary>
        static sPoILStatus NewPoIL()
        {
            var s = new sPoILStatus { codeMemoryPage = new byte[256], dataMemoryPage = new byte[256] };
            // s is a local variable, so writing through the struct-typed field functionStack
            // changes s itself rather than a copy.
            s.functionStack.StackContents = new byte[1024];
            s.dataStack.StackContents = new byte[1024];
            return s;
        }

        [Fact]
        public void J26_PoIL_StateMemoryAndLog()
        {
            using (var b = new Board())
            {
                var d = b.Device;
                b.StandIn.SetReply(0x82, Numbered());
                var s = ThroughPointer(NewPoIL(), p => d.COM_PoIL_Execute(p, eCOM_PoIL_Operations.GetState));
                Sent(b.Last, 0x82, 0x00);
                // Memory sizes are at reply bytes 8 and 10 and the version is at byte 12.
                Assert.Equal(new uint[] { U16(8), U16(10), At(12) }, new[] { s.info.CodeMemorySize, s.info.DataMemorySize, s.info.Version });
                // Reply byte 16 is skipped: the debug mode is at 15 and the breakpoint at 17. W is
                // 32-bit, from 22 to 25.
                Assert.Equal(new uint[] { U16(13), At(15), U16(17), U16(19), At(21), U32(22), U16(26) },
                             new[] { s.CoreState, s.CoreDebugMode, s.CoreDebugBreakpoint, s.PC, s.STATUS, s.W, s.ExceptionPC });
                // Stack pointers come from reply bytes 28 and 30, but the stack sizes are fixed at
                // 128 and 64 rather than decoded.
                Assert.Equal(new uint[] { U16(28), 128, U16(30), 64 }, new[] { s.functionStack.stackPtr, s.functionStack.stackSize, s.dataStack.stackPtr, s.dataStack.stackSize });
                Assert.Equal(new uint[] { U32(32), U32(36), U32(40), U32(44), U32(48) }, new[] { s.ExceptionLocation, s.ExceptionData1, s.ExceptionData2, s.ExceptionData3, s.ExceptionData4 });
                Assert.Equal(U16(52), s.DebugIn);
                Assert.Equal(Ats(54, 4), new[] { s.DebugAM, s.DebugDT, s.DebugBA, s.DebugBI });
                // Reply byte 58 is skipped: the debug bytes end at 57 and the master enable status
                // is at 59.
                Assert.Equal(At(59), s.MasterEnableStatus);

                s = NewPoIL();
                s.CoreState = 0x0102;
                ThroughPointer(s, p => d.COM_PoIL_Execute(p, eCOM_PoIL_Operations.SetState));
                // CoreState 0x0102 is sent little-endian in bytes 3 and 4, right after subtype
                // 0x01.
                Sent(b.Last, 0x82, 0x01, 0x02, 0x01);
                Assert.True(d.PoILResetCore(ref s));
                Sent(b.Last, 0x82, 0x02);
                Assert.True(d.PoILSetDebugMode(ref s, 1, 0x0304));
                // The mode goes in byte 3, and breakpoint 0x0304 goes out little-endian as 0x04
                // 0x03.
                Sent(b.Last, 0x82, 0x05, 1, 0x04, 0x03);
                // The 0x82 reply is still the numbered one, and PC reads as U16(19). So the call
                // refills the ref struct from the board's answer.
                Assert.Equal(U16(19), s.PC);

                // 60 bytes are read as 55 + 5 and written as 54 + 6, each chunk at its own address.
                b.StandIn.ClearReceived();
                s = NewPoIL();
                s.MemoryType = 3; s.MemoryAddress = 0x1234; s.MemoryLength = 60;
                s = ThroughPointer(s, p => d.COM_PoIL_Execute(p, eCOM_PoIL_Operations.ReadMemory));
                var sent = b.StandIn.Requests;
                Assert.Equal(2, sent.Count);
                // The address goes out little-endian after the memory type: 0x1234 gives 0x34
                // 0x12.
                Sent(sent[0], 0x82, 0x10, 3, 0x34, 0x12);
                // The second chunk starts 55 bytes later: 0x1234 + 55 = 0x126B.
                Sent(sent[1], 0x82, 0x10, 3, 0x6B, 0x12);
                // Byte 8 of each request holds that chunk's length, 55 then 5.
                Assert.Equal(new byte[] { 55, 5 }, sent.Select(r => r[8]));
                // Both replies are numbered, so each chunk copies reply bytes from 8 onward, and
                // the page holds two runs that each start at 108.
                Assert.Equal(Ats(8, 55).Concat(Ats(8, 5)), s.dataMemoryPage.Take(60));
                // Nothing past the requested 60 bytes is written.
                Assert.Equal(0, s.dataMemoryPage[60]);

                b.StandIn.ClearReceived();
                // MemoryLength is still 60 from the read-back struct, so the write also covers 60
                // bytes.
                s.MemoryType = 2; s.MemoryAddress = 0x0100;
                s.dataMemoryPage = Enumerable.Range(0, 256).Select(i => (byte)(255 - i)).ToArray();
                ThroughPointer(s, p => d.COM_PoIL_Execute(p, eCOM_PoIL_Operations.WriteMemory));
                sent = b.StandIn.Requests;
                Assert.Equal(2, sent.Count);
                Sent(sent[0], 0x82, 0x15, 2, 0x00, 0x01);
                // The second chunk starts 54 bytes later: 0x0100 + 54 = 0x0136.
                Sent(sent[1], 0x82, 0x15, 2, 0x36, 0x01);
                // Each chunk sends its length at byte 8 and its data from byte 9, so 54 bytes fill
                // 9 to 62.
                Assert.Equal(new byte[] { 54 }.Concat(s.dataMemoryPage.Take(54)), Bytes(sent[0], 8, 55));
                Assert.Equal(new byte[] { 6 }.Concat(s.dataMemoryPage.Skip(54).Take(6)), Bytes(sent[1], 8, 7));

                // Log: reply byte 2 counts the 16-bit entries from byte 8; fewer than 27 ends the read.
                b.StandIn.SetReply(0x84, Numbered(2, 5));
                b.StandIn.ClearReceived();
                ushort[] log = new ushort[300];
                int count = -1;
                Assert.True(d.ReadLog(ref log, ref count));
                Assert.Equal(5, count);
                // Five entries is fewer than 27, so a single request ends the read.
                Assert.Single(b.StandIn.Requests);
                Assert.Equal(Enumerable.Range(0, 5).Select(i => U16(8 + 2 * i)), log.Take(5));
                // Entries past the count stay untouched at zero.
                Assert.Equal(0, log[5]);
            }
        }

        [Fact]
        public void J27_RtcPpmPulseGeneratorMcsAndCan()
        {
            using (var b = new Board())
            {
                var d = b.Device;
                // RTC reply: second, minute, hour, day of week, day, month, day of year, year, DST rule, UTC offset.
                b.StandIn.SetReply(0x83, 0x00, Numbered(8, 56, 34, 12, 6, 27, 10, 0x2D, 0x01, 0xE8, 0x07, 2, 0xFE));
                var time = DateTime.MinValue;
                Assert.True(d.RTC_Get(ref time));
                // Year 0x07E8 = 2024 and day-of-year 0x012D = 301 are little-endian pairs. The
                // constructed DateTime uses the year, month, day, hour, minute and second.
                Assert.Equal(new DateTime(2024, 10, 27, 12, 34, 56), time);
                int rule = 0, offset = 0;
                Assert.True(d.RTC_GetDSTOptions(ref rule, ref offset));
                Assert.Equal(2, rule);
                // 0xFE at reply byte 19 decodes as a signed byte, -2.
                Assert.Equal(-2, offset);
                time = new DateTime(2024, 10, 27, 12, 34, 56); // a Sunday, day 301
                Assert.True(d.RTC_Set(ref time));
                Sent(b.Last, 0x83, 0x10);
                // The write uses the same layout as the reply: Sunday goes out as 6, and 301 =
                // 31+29+31+30+31+30+31+31+30+27 because 2024 is a leap year.
                Assert.Equal(new byte[] { 56, 34, 12, 6, 27, 10, 0x2D, 0x01, 0xE8, 0x07 }, Bytes(b.Last, 8, 10));
                rule = 3; offset = -5;
                Assert.True(d.RTC_SetDSTOptions(ref rule, ref offset));
                Sent(b.Last, 0x83, 0x11);
                // Rule 3 and offset -5 go at bytes 18 and 19, and -5 is sent as 0xFB.
                Assert.Equal(new byte[] { 3, 0xFB }, Bytes(b.Last, 18, 2));

                Assert.True(d.PPM_Decoder_Set(5));
                Sent(b.Last, 0x09, 0x10, 5);
                b.StandIn.SetReply(0x09, 0x00, Numbered());
                int config = 0, ppmTimeout = 0;
                int[] channels = new int[8];
                Assert.True(d.PPM_Decoder_Get(ref config, ref channels, ref ppmTimeout));
                // The timeout at reply bytes 8 and 9 is compared as a signed short.
                Assert.Equal((short)U16(8), ppmTimeout);
                // Eight channels are read little-endian from reply bytes 10 to 25.
                Assert.Equal(Enumerable.Range(0, 8).Select(i => (int)U16(10 + 2 * i)), channels);

                Assert.True(d.SimplePulseGenerator_start(9, 0x1234, 0x56, 0x789A));
                Sent(b.Last, 0x4C, 0x00, 9);
                // 0x1234 goes first, then the fourth argument 0x789A, then 0x56. The wire order
                // differs from the argument order.
                Assert.Equal(new byte[] { 0x34, 0x12, 0x9A, 0x78, 0x56 }, Bytes(b.Last, 8, 5));
                Assert.True(d.SimplePulseGenerator_stop(9));
                Sent(b.Last, 0x4C, 0x01, 9);
                b.StandIn.SetReply(0x4C, 0x10, Numbered());
                byte[] pins = null;
                Assert.True(d.SimplePulseGenerator_status(ref pins));
                // The status getter fills pins with 55 bytes from reply byte 8, replacing the null
                // array.
                Assert.Equal(Ats(8, 55), pins);

                // Keyed by type alone, so one reply serves the status, rough-position and
                // parameter reads.
                b.StandIn.SetReply(0x4A, Numbered());
                var mcs = new sMCSstruct { channels = new sMCS_channel[55] };
                Assert.True(d.MCS_StatusGet(ref mcs));
                Assert.Equal(At(3), mcs.MCS_Enabled);
                // Channel k's enabled flag is reply byte 8 + k, across 55 channels.
                Assert.Equal(Ats(8, 55), mcs.channels.Select(c => c.ChannelEnabled));
                Assert.True(d.MCS_RoughPositionsGet(ref mcs));
                Sent(b.Last, 0x4A, 0x20);
                Assert.Equal(Ats(8, 55), mcs.channels.Select(c => c.PositionRough));
                Assert.True(d.MCS_ParametersGet(ref mcs, 7));
                Sent(b.Last, 0x4A, 0x10, 7);
                var ch = mcs.channels[7];
                // Fields land in channels[7] only: MaxVel at 8, MaxAcc at 12, the three 16-bit
                // positions at 16, 18 and 20, and failsafe at 22.
                Assert.Equal(new uint[] { U32(8), U32(12), U16(16), U16(18), U16(20), At(22) },
                             new uint[] { ch.MaxVel, ch.MaxAcc, ch.MinPosition, ch.MaxPosition, ch.DefaultPosition, ch.FailsafeSettings });

                // ReferenceRough runs from 200 down to 146, so each channel's byte is distinct in
                // the rough-position write.
                for (int i = 0; i < 55; i++) { mcs.channels[i].ChannelEnabled = (byte)(i % 2); mcs.channels[i].ReferenceRough = (byte)(200 - i); }
                mcs.MCS_Enabled = 1;
                Assert.True(d.MCS_StatusSet(ref mcs));
                Sent(b.Last, 0x4A, 0x01, 1);
                Assert.Equal(mcs.channels.Select(c => c.ChannelEnabled), Bytes(b.Last, 8, 55));
                // The set call writes the reply's byte 3 back into MCS_Enabled, replacing the 1
                // that was sent.
                Assert.Equal(At(3), mcs.MCS_Enabled); // the board's echo is kept
                Assert.True(d.MCS_RoughPositionsSet(ref mcs));
                Sent(b.Last, 0x4A, 0x21);
                Assert.Equal(mcs.channels.Select(c => c.ReferenceRough), Bytes(b.Last, 8, 55));
                mcs.channels[3] = new sMCS_channel { MaxVel = 0x01020304, MaxAcc = 0x05060708, MinPosition = 0x0A0B, MaxPosition = 0x0C0D, DefaultPosition = 0x0E0F, FailsafeSettings = 0x42 };
                Assert.True(d.MCS_ParametersSet(ref mcs, 3));
                Sent(b.Last, 0x4A, 0x11, 3);
                // The same offsets MCS_ParametersGet reads.
                Assert.Equal(new byte[] { 4, 3, 2, 1, 8, 7, 6, 5, 0x0B, 0x0A, 0x0D, 0x0C, 0x0F, 0x0E, 0x42 }, Bytes(b.Last, 8, 15));

                b.StandIn.SetReply(0xE6, Numbered());
                byte enabled;
                Assert.True(d.CAN_PoCANEnabledGet(out enabled));
                // The enabled flag is reply byte 3.
                Assert.Equal(At(3), enabled);
                Assert.True(d.CAN_PoCANEnabledSet(1));
                Sent(b.Last, 0xE6, 0x01, 1);
                Assert.True(d.CAN_Configure(500000));
                Sent(b.Last, 0x86, 0x01);
                // Compared with BitConverter output, so the baud rate must match the host byte
                // order, which is little-endian on usual hardware.
                Assert.Equal(BitConverter.GetBytes(500000u), Bytes(b.Last, 8, 4));
                Assert.True(d.CAN_RegisterFilter(0x18FF50E5));
                Sent(b.Last, 0x86, 0x10);
                Assert.Equal(new byte[] { 0xE5, 0x50, 0xFF, 0x18 }, Bytes(b.Last, 8, 4));
                Assert.True(d.CAN_SendMessage(new sCANMsgstruct { messageID = 0x123, data = new byte[] { 0xDE, 0xAD }, len = 2, format = 1, type = 0 }));
                Sent(b.Last, 0x86, 0x20);
                // The frame is 15 bytes: a 4-byte ID, 8 data bytes padded with zeros after the 2
                // given, then len, format and type.
                Assert.Equal(new byte[] { 0x23, 0x01, 0, 0, 0xDE, 0xAD, 0, 0, 0, 0, 0, 0, 2, 1, 0 }, Bytes(b.Last, 8, 15));

                // Receive: byte 3 = frames waiting, byte 4 = next queue position, 15-byte frames from byte 8.
                b.StandIn.SetReply(0x86, 0x30, Numbered(3, 2, 7));
                var msg = new sCANMsgstruct();
                bool waiting;
                Assert.True(d.CAN_ReceiveMessage(ref msg, out waiting));
                // waiting is true because the reply reports frames.
                Assert.True(waiting);
                Assert.Equal(U32(8), msg.messageID);
                Assert.Equal(Ats(12, 8), msg.data);
                // Frame 0 spans reply bytes 8 to 22, and its last three bytes are len, format and
                // type.
                Assert.Equal(Ats(20, 3), new[] { msg.len, msg.format, msg.type });
                var frames = d.CAN_ReceiveMessage();
                // The first list read sends 0xFF at byte 4.
                Assert.Equal(0xFF, b.Last[4]);
                Assert.Equal(2, frames.Count);
                // Frame 1 follows 15 bytes later, so its ID is at 23 and its type at 37.
                Assert.Equal(U32(23), frames[1].messageID);
                Assert.Equal(At(37), frames[1].type);
                d.CAN_ReceiveMessage();
                // The next list read sends back the queue position 7 from the previous reply, at
                // byte 4.
                Sent(b.Last, 0x86, 0x30, 0, 7);
                // An empty reply means no frame and no count.
                b.StandIn.SetReply(0x86, 0x30, new byte[0]);
                msg = new sCANMsgstruct { messageID = 99 };
                Assert.True(d.CAN_ReceiveMessage(ref msg, out waiting));
                Assert.False(waiting);
                // With no frame, msg is left as it was and the call still returns true.
                Assert.Equal(99u, msg.messageID);
            }
        }

        [Fact]
        public void J27_McsChannelAbove54OrMissingChannels_AreRefusedUnsent()
        {
            using (var b = new Board())
            {
                b.StandIn.ClearReceived();
                // The array has 56 entries, so index 55 is refused by the channel limit rather
                // than by the array length.
                var mcs = new sMCSstruct { channels = new sMCS_channel[56] };
                Assert.False(b.Device.MCS_ParametersGet(ref mcs, 55));
                Assert.False(b.Device.MCS_ParametersSet(ref mcs, 55));
                // channels is null here, which the status setter refuses before sending.
                var none = new sMCSstruct();
                Assert.False(b.Device.MCS_StatusSet(ref none));
                Assert.Empty(b.StandIn.Requests);
            }
        }

        static byte[] LockRecord(byte status)
        {
            // Status goes at reply byte 3. Index 6 of the array is reply byte 8, where the 14
            // record bytes start.
            var r = Numbered(3, status);
            // These bytes decode as the header at 8 to 11, OEMid at 12 to 15, options at 16 to 19
            // and minFW at 20 and 21, all little-endian.
            new byte[] { 0xE5, 0xBE, 0xAD, 0xDE, 4, 3, 2, 1, 0x0D, 0x0C, 0x0B, 0x0A, 0x05, 0x01 }.CopyTo(r, 6);
            return r;
        }

        [Fact]
        public void J28_OemParametersAndOemLock()
        {
            using (var b = new Board())
            {
                var d = b.Device;
                // Each batch reply names its first parameter (byte 3), count (byte 4) and set flags (byte 5).
                b.StandIn.SetReply(0xFD, 0x00, Numbered(3, 16, 3, 0x05));
                b.StandIn.ClearReceived();
                uint[] values = new uint[64];
                bool[] isSet = new bool[64];
                Assert.True(d.OEMparams_Read(ref values, ref isSet));
                var sent = b.StandIn.Requests;
                // 64 parameters are read in 8 batches of 8, whose start indexes 0, 8, ... 56 go at
                // byte 3.
                Assert.Equal(Enumerable.Range(0, 8).Select(i => (byte)(i * 8)), sent.Select(r => r[3]));
                Assert.All(sent, r => Sent(r, 0xFD, 0, r[3], 8));
                // Every batch gets the same reply, so only parameters 16 to 18 are filled, from
                // reply bytes 8, 12 and 16. Their neighbours 15 and 19 stay zero.
                Assert.Equal(new uint[] { 0, U32(8), U32(12), U32(16), 0 }, values.Skip(15).Take(5));
                // Flag bit k marks parameter 16 + k as set. 0x05 sets 16 and 18, and 17 has a
                // value but is not set.
                Assert.Equal(new[] { false, true, false, true, false }, isSet.Skip(15).Take(5));
                // Parameter 17 is one past the reply's first parameter 16, so its value comes from
                // reply byte 12.
                Assert.Equal(U32(12), d.OEMparam_Read(17));

                Assert.True(d.OEMparams_SetValue(5, 0x11223344));
                Sent(b.Last, 0xFD, 1, 5);
                // 0x11223344 is sent little-endian after index 5 at byte 3.
                Assert.Equal(new byte[] { 0x44, 0x33, 0x22, 0x11 }, Bytes(b.Last, 8, 4));
                Assert.True(d.OEMparams_ClearValue(9));
                Sent(b.Last, 0xFD, 2, 9);

                b.StandIn.SetReply(0xF7, 0x00, LockRecord(0));
                var lockData = d.OEMLock_GetStatus();
                Sent(b.Last, 0xF7, 0x00);
                // Status byte 3 is 0, and lockActive is true.
                Assert.True(lockData.lockActive);
                Assert.Equal(new uint[] { 0xDEADBEE5, 0x01020304, 0x0A0B0C0D, 0x0105 }, new uint[] { lockData.header, lockData.OEMid, lockData.options, lockData.minFW });
                // The 18 misc bytes follow minFW, from reply byte 22.
                Assert.Equal(Ats(22, 18), lockData.misc);

                // Activation: the key is masked with 10 bytes from the board, hashed with SHA-1 and
                // sent with each 4-byte group reversed; the board confirms with 0x01 at byte 8.
                byte[] mask = { 0x10, 0x20, 0x30, 0x40, 0x50, 0x60, 0x70, 0x80, 0x90, 0xA0 };
                b.StandIn.SetReply(0xF7, 0xE1, Numbered(8, mask));
                b.StandIn.SetReply(0xF7, 0xE2, Numbered(8, 0x01));
                byte[] key = { 1, 2, 3, 4, 5, 6 };
                // Each key byte is XORed with the mask byte at the same position, so keys longer
                // than the 10-byte mask cannot be masked.
                byte[] digest = SHA1.Create().ComputeHash(key.Select((k, i) => (byte)(k ^ mask[i])).ToArray());
                b.StandIn.ClearReceived();
                Assert.True(d.OEMLock_Activate(0x55, key));
                sent = b.StandIn.Requests;
                // One request fetches the mask (0xE1) and one sends the digest (0xE2).
                Assert.Equal(new byte[] { 0xE1, 0xE2 }, sent.Select(r => r[2]));
                // The 20-byte digest goes out in 4-byte groups, each reversed: sent byte 0 is
                // digest[3] and sent byte 4 is digest[7].
                Assert.Equal(Enumerable.Range(0, 20).Select(i => digest[i / 4 * 4 + 3 - i % 4]), Bytes(sent[1], 8, 20));
            }
        }

        [Fact]
        public void J28_BadLockFunctionKeyOrParameterIndex_AreRefusedUnsent_AndBoardRejectionsReadFalse()
        {
            using (var b = new Board())
            {
                var d = b.Device;
                b.StandIn.ClearReceived();
                // The function code must be 0x55, and 0x54 is refused.
                Assert.False(d.OEMLock_Activate(0x54, new byte[] { 1 }));
                // An empty key and an 11-byte key are refused.
                Assert.False(d.OEMLock_Activate(0x55, new byte[0]));
                Assert.False(d.OEMLock_Activate(0x55, new byte[11]));
                // Index 64 is past the 64 parameters, so the call returns 0 without a request.
                Assert.Equal(0u, d.OEMparam_Read(64));
                Assert.Empty(b.StandIn.Requests);

                // The board does not confirm the activation (byte 8 = 0), or reports the lock
                // status with a nonzero byte 3.
                Assert.False(d.OEMLock_Activate(0x55, new byte[] { 1, 2 }));
                // Both requests still go out, so the rejection comes from the board's answer, not
                // from an argument check.
                Assert.Equal(new byte[] { 0xE1, 0xE2 }, b.StandIn.Requests.Select(r => r[2]));
                b.StandIn.SetReply(0xF7, 0x00, LockRecord(1));
                var lockData = d.OEMLock_GetStatus();
                // A nonzero status still gives a valid record, but lockActive is false.
                Assert.True(lockData.isValid());
                Assert.False(lockData.lockActive);
            }
        }
    }
}
