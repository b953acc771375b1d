/*
 * Drives PoKeysDevice peripheral calls, such as key mapping, macros, joystick, matrix keyboard,
 * LCD and LED displays, buses, PoNET and sensors, through a Board that pairs a connected device
 * with a BoardStandIn. Each check primes a reply with SetReply, keyed by request type and
 * optionally by the request's second byte. It then calls the device method and compares the
 * captured request, read through Last, LastOf or Requests, and the values the method decoded.
 * Request byte 1 is the type, the following bytes are header parameters, and the payload starts at
 * byte 8. Reply arrays handed to SetReply start at byte 2. Refusal tests clear the captured
 * requests first and check that nothing was sent; FakeBoard covers failing replies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using PoKeysDevice_DLL;
using Xunit;

namespace PoKeysDevice_DLL.Tests
{
    // Keyboard emulation, joystick, matrix keyboard, displays, buses and sensors, against the
    // board stand-in on loopback.
    public class PeripheralTests
    {
        /// <summary>
        /// Packs literal bytes into an array, so an expected header can be written inline.
        /// </summary>
        static byte[] B(params byte[] x) { return x; }

        /// <summary>
        /// Counts upward from start, e.g. Seq(1, 4) is 1, 2, 3, 4; the byte cast wraps values past
        /// 255 to 0.
        /// </summary>
        static byte[] Seq(int start, int n) { return Enumerable.Range(start, n).Select(i => (byte)i).ToArray(); }

        /// <summary>
        /// ASCII bytes of a string, one byte per character.
        /// </summary>
        static byte[] Text(string s) { return Encoding.ASCII.GetBytes(s); }

        // n payload bytes of a request, from byte 8 on.
        static byte[] Pay(byte[] r, int n) { return r.Skip(8).Take(n).ToArray(); }

        // Checks request bytes 1.. (type, then header parameters) and, when given, its payload.
        static void Sent(byte[] r, byte[] head, IEnumerable<byte> payload = null)
        {
            // Compares request bytes 1 onward for exactly the header's length; later header bytes
            // are not checked.
            Assert.Equal(head, r.Skip(1).Take(head.Length));
            // Only as many payload bytes as are expected are compared, so trailing padding goes
            // unchecked unless it is listed.
            if (payload != null) Assert.Equal(payload, Pay(r, payload.Count()));
        }

        // A reply (from byte 2) whose bytes from 8 on are this payload.
        static byte[] Ex(IEnumerable<byte> payload) { return new byte[6].Concat(payload).ToArray(); }
        /// <summary>
        /// The cast picks the IEnumerable overload. Without it, a byte array would bind to this
        /// params overload again and recurse forever. Six leading zeros put the payload at byte 8,
        /// because the reply array starts at byte 2.
        /// </summary>
        static byte[] Ex(params byte[] payload) { return Ex((IEnumerable<byte>)payload); }

        /// <summary>
        /// Indices of the true entries, e.g. {false, true, true} gives 1, 2.
        /// </summary>
        static int[] Set(bool[] a) { return Enumerable.Range(0, a.Length).Where(i => a[i]).ToArray(); }

        [Fact]
        public void J14_KeyMappingTriggeredTypematicAllPinAndMacros()
        {
            // The Board's device is already connected to its BoardStandIn, so requests and replies
            // flow from the first call.
            using (var b = new Board())
            {
                var s = b.StandIn;
                var d = b.Device;

                // Pin key mapping request: pin, modifier, key code, mapping type.
                Assert.True(d.SetPinKeyMapping(7, 0x1E, 0x02));
                // The call takes the key code 0x1E before the modifier 0x02, but the request
                // carries the modifier first. Mapping type 0x03 marks a key mapping; a macro
                // mapping (next request) uses 0x05 and puts the macro number in the key-code slot.
                Sent(b.Last, B(0x20, 7, 0x02, 0x1E, 0x03));
                Assert.True(d.SetPinMacroMapping(9, 6));
                Sent(b.Last, B(0x20, 9, 0, 6, 0x05));

                byte key = 0, mod = 0, macro = 0;
                s.SetReply(0x25, B(0x12, 0x2A, 0x03));   // modifier, key code, type
                // The reply's modifier 0x12 and key code 0x2A come back through the key and
                // modifier refs respectively.
                Assert.True(d.GetPinKeyMapping(7, ref key, ref mod));
                Sent(b.Last, B(0x25, 7));
                Assert.Equal(B(0x2A, 0x12), B(key, mod));
                // Reading a macro mapping takes the macro number from the key-code slot, here
                // 0x0B.
                s.SetReply(0x25, B(0, 0x0B, 0x05));
                Assert.True(d.GetPinMacroMapping(9, ref macro));
                Assert.Equal(0x0B, macro);

                // Triggered mapping: four 55-byte tables, written with 0x01..0x04, read with 0x0B..0x0E.
                byte[] dc = Seq(1, 55), dm = Seq(60, 55), uc = Seq(120, 55), um = Seq(180, 55);
                // The four tables go out in argument order under second bytes 1, 2, 3, 4.
                Assert.True(d.SetTriggeredInputMapping(ref dc, ref dm, ref uc, ref um));
                Assert.Equal(new[] { dc, dm, uc, um }, Seq(1, 4).Select(i => Pay(b.LastOf(0xD7, i), 55)));
                // Each read page gets a different table, so the assert shows page 0x0B fills the
                // first argument and 0x0E the last.
                s.SetReply(0xD7, 0x0B, Ex(um));
                s.SetReply(0xD7, 0x0C, Ex(uc));
                s.SetReply(0xD7, 0x0D, Ex(dm));
                s.SetReply(0xD7, 0x0E, Ex(dc));
                byte[] g1 = new byte[55], g2 = new byte[55], g3 = new byte[55], g4 = new byte[55];
                Assert.True(d.GetTriggeredInputMapping(ref g1, ref g2, ref g3, ref g4));
                Assert.Equal(new[] { um, uc, dm, dc }, new[] { g1, g2, g3, g4 });

                byte length = 7;
                // The length travels in the payload's first byte; the read below overwrites the
                // same variable with 9 from the reply.
                Assert.True(d.SetTriggeredEventLength(ref length));
                Sent(b.Last, B(0xD7, 0x14), B(7));
                s.SetReply(0xD7, 0x15, Ex(9));
                Assert.True(d.GetTriggeredEventLength(ref length));
                Assert.Equal(9, length);

                // Typematic delays (0x21) and rates (0x22): 0x01 writes, 0x00 reads.
                byte[] delays = Seq(3, 55), rates = Seq(100, 55);
                // Delays go under type 0x21 and rates under 0x22, both with second byte 1.
                Assert.True(d.SetTypeMaticDelaysAndRates(ref delays, ref rates));
                Sent(b.LastOf(0x21), B(0x21, 1), delays);
                Sent(b.LastOf(0x22), B(0x22, 1), rates);
                // The replies are swapped on purpose: the 0x21 reply fills the first argument and
                // the 0x22 reply the second.
                s.SetReply(0x21, 0, Ex(rates));
                s.SetReply(0x22, 0, Ex(delays));
                byte[] gd = new byte[55], gr = new byte[55];
                Assert.True(d.GetTypeMaticDelaysAndRates(ref gd, ref gr));
                Assert.Equal(new[] { rates, delays }, new[] { gd, gr });

                // All-pin tables: mapping types 193, key codes 194, modifiers 195.
                byte[] maps = Seq(150, 56), codes = Seq(10, 56), mods = Seq(80, 56);
                Assert.True(d.SetAllPinKeyMapping(ref maps));
                Sent(b.Last, B(193, 1), maps);
                Assert.True(d.SetAllPinKeyCodes(ref codes));
                Sent(b.Last, B(194, 1), codes);
                Assert.True(d.SetAllPinKeyModifierss(ref mods));
                Sent(b.Last, B(195, 1), mods);
                // The contents are swapped again so that each getter is shown to read its own
                // type: 193 fills a1, 194 fills a2 and 195 fills a3.
                s.SetReply(193, 0, Ex(codes));
                s.SetReply(194, 0, Ex(mods));
                s.SetReply(195, 0, Ex(maps));
                byte[] a1 = new byte[56], a2 = new byte[56], a3 = new byte[56];
                Assert.True(d.GetAllPinKeyMapping(ref a1));
                Assert.True(d.GetAllPinKeyCodes(ref a2));
                Assert.True(d.GetAllPinKeyModifierss(ref a3));
                Assert.Equal(new[] { codes, mods, maps }, new[] { a1, a2, a3 });

                // Macros over 8-byte requests: reply byte 4 is the status.
                byte id = 0;
                // The new macro number 4 comes from reply byte 2; byte 4 is 0, an accepted status.
                s.SetReply(144, B(4, 0, 0));
                Assert.True(d.MacroCreate(12, ref id));
                Sent(b.Last, B(144, 0, 12));
                Assert.Equal(4, id);
                // Clears earlier traffic so that Requests holds only the name writes.
                s.ClearReceived();
                // "PUMP" is padded with spaces to seven characters and sent two at a time under
                // indices 0..3; the eighth byte is 0.
                Assert.True(d.MacroSetName(4, "PUMP"));
                Assert.Equal(new[] { B(148, 4, 0, 0x50, 0x55), B(148, 4, 1, 0x4D, 0x50), B(148, 4, 2, 0x20, 0x20), B(148, 4, 3, 0x20, 0) },
                    s.Requests.Select(r => r.Skip(1).Take(5).ToArray()));
                string name = null;
                // Every read of a name part gets the same reply 'A', 'B'. Four pairs make eight
                // characters, of which seven are kept, giving "ABABABA".
                s.SetReply(151, B(0, 0, 0x41, 0x42));
                Assert.True(d.MacroGetName(4, ref name));
                Assert.Equal("ABABABA", name);
                // Unlike the pin mapping, this request keeps the argument order: key code 0x1E,
                // then modifier 0x02.
                Assert.True(d.MacroSetKey(4, 2, 0x1E, 0x02));
                Sent(b.Last, B(149, 4, 2, 0x1E, 0x02));
                // The key code comes from reply byte 4 and the modifier from byte 5.
                s.SetReply(152, B(0, 0, 0x21, 0x04));
                Assert.True(d.MacroGetKey(4, 2, ref key, ref mod));
                Sent(b.Last, B(152, 4, 2));
                Assert.Equal(B(0x21, 0x04), B(key, mod));
                int free = 0;
                // Free space is big-endian in reply bytes 2 and 3: 0x01 × 256 + 0x2C = 300.
                s.SetReply(153, B(0x01, 0x2C));
                Assert.True(d.MacroGetFreeSpace(ref free));
                Assert.Equal(300, free);
                var active = new bool[64];
                // Two pages are answered, and the result array of 64 entries combines the bits of
                // both.
                s.SetReply(154, 0, B(0x80, 0, 0, 0x01));
                s.SetReply(154, 1, B(0x02, 0, 0, 0x01));
                Assert.True(d.MacroGetActiveMacros(ref active));
                Assert.Equal(new[] { 0, 25, 32, 63 }, Set(active));

                // Macro name and keys over 64-byte requests.
                Assert.True(d.SetMacroName(4, "LIGHTS"));
                // "LIGHTS" is six characters, so one space pads it to seven.
                Sent(b.Last, B(200, 1, 4), Text("LIGHTS "));
                s.SetReply(200, 0, Ex(Text("FAN1xyz")));
                Assert.True(d.GetMacroName(4, ref name));
                Assert.Equal("FAN1xyz", name);
                // Setting keys first sends type 145 with the macro number and count, then type 201
                // with the key codes and modifiers interleaved pairwise.
                Assert.True(d.SetMacroKeys(4, 3, B(0x04, 0x05, 0x06), B(1, 2, 3)));
                Sent(b.LastOf(145), B(145, 4, 3));
                Sent(b.Last, B(201, 1, 4, 0, 3), B(0x04, 1, 0x05, 2, 0x06, 3));
                // Reading keys first learns the count from reply byte 3 here.
                s.SetReply(150, B(0, 3, 0));                 // length 3, status 0
                // The interleaved reply 7, 11, 8, 12, 9, 13 is split into key codes 7, 8, 9 and
                // modifiers 11, 12, 13.
                s.SetReply(201, 0, Ex(7, 11, 8, 12, 9, 13));
                byte[] keys = new byte[3], keyMods = new byte[3];
                Assert.True(d.GetMacroKeys(4, ref keys, ref keyMods));
                Sent(b.Last, B(201, 0, 4, 0, 3));
                Assert.Equal(new[] { B(7, 8, 9), B(11, 12, 13) }, new[] { keys, keyMods });
            }
        }

        [Fact]
        public void J14_BoardStatusRejectingAMappingOrMacro_ReturnsFalse()
        {
            using (var b = new Board())
            {
                // A nonzero reply byte 2 to type 0x20 makes both pin mapping calls, which share
                // that reply, return false.
                b.StandIn.SetReply(0x20, B(1));
                Assert.False(b.Device.SetPinKeyMapping(7, 0x1E, 0x02));
                Assert.False(b.Device.SetPinMacroMapping(7, 3));

                byte id = 0;
                // Reply byte 4 is 2 here, so creating the macro fails even though byte 2 still
                // carries an ID.
                b.StandIn.SetReply(144, B(4, 0, 2));
                Assert.False(b.Device.MacroCreate(12, ref id));
                b.StandIn.SetReply(149, B(0, 0, 1));
                Assert.False(b.Device.MacroSetKey(4, 0, 0x1E, 0));
            }
        }

        [Fact]
        public void J14_ActiveMacrosIntoAShortArray_IsRefusedBeforeSending()
        {
            using (var b = new Board())
            {
                b.StandIn.ClearReceived();
                var active = new bool[63];
                Assert.False(b.Device.MacroGetActiveMacros(ref active));
                Assert.Empty(b.StandIn.Requests);
            }
        }

        [Fact]
        public void J15_JoystickAxesButtonsHatTriggeredAndDigitalMapping()
        {
            using (var b = new Board())
            {
                var s = b.StandIn;
                var d = b.Device;
                byte[] axes = Seq(1, 6), buttons = Seq(10, 32), hat = Seq(40, 4);

                // Layout: 6 axes, 32 buttons, 4 HAT pins; written with 0x65, read with 0x60.
                Assert.True(d.SetJoystickMapping(ref axes, ref buttons, ref hat));
                // One request carries 6 axes, 32 buttons and 4 HAT pins back to back: a 42-byte
                // payload.
                Sent(b.Last, B(0x65, 1), axes.Concat(buttons).Concat(hat));

                byte[] raw = Seq(10, 32), axes2 = Seq(7, 6), hat2 = Seq(50, 4);
                raw[0] = 0x8A;      // triggered flag on button 0
                raw[1] = 0xFF;      // unmapped button 1
                s.SetReply(0x60, 1, Ex(axes2.Concat(raw).Concat(hat2)));
                byte[] ga = new byte[6], gb = new byte[32], gh = new byte[4];
                Assert.True(d.GetJoystickMapping(ref ga, ref gb, ref gh));
                Assert.Equal(axes2, ga);
                Assert.Equal(raw.Select(x => (byte)(x & 0x7F)), gb);
                Assert.Equal(hat2, gh);

                // Triggered: bit 0x80 marks the pressed mapping as triggered; released goes with 0x66 / 0x61.
                var trig = new bool[32];
                trig[0] = trig[5] = true;
                byte[] down = Seq(20, 32), up = Seq(60, 32);
                Assert.True(d.SetJoystickTriggeredMapping(ref trig, ref axes, ref down, ref up, ref hat));
                // Pressed mappings whose trig entry is true go out with 0x80 set, here buttons 0
                // and 5.
                Sent(b.LastOf(0x65), B(0x65, 1), axes.Concat(down.Select((x, i) => (byte)(trig[i] ? x | 0x80 : x))).Concat(hat));
                Sent(b.LastOf(0x66), B(0x66, 1), axes.Concat(up));

                // The pressed side is still read from the earlier 0x60 reply and the released side
                // from this 0x61 reply.
                s.SetReply(0x61, 1, Ex(new byte[6].Concat(up)));
                var gt = new bool[32];
                byte[] gd = new byte[32], gu = new byte[32];
                Assert.True(d.GetJoystickTriggeredMapping(ref gt, ref ga, ref gd, ref gu, ref gh));
                // Only button 0 counts as triggered. Button 1's 0xFF has bit 7 set too, but it
                // reads as unmapped: a 0 pressed mapping and no trigger flag.
                Assert.Equal(new[] { 0 }, Set(gt));
                Assert.Equal(B(0x0A, 0).Concat(raw.Skip(2)), gd);
                Assert.Equal(up, gu);

                // Digital mapping: pages 10, 11, 12 write and 0, 1, 2 read the same layout.
                byte[][] m = Enumerable.Range(0, 16).Select(i => Seq(1 + i * 6, 6)).ToArray();
                // Sixteen groups of six bytes form one run 1..96, sent as 36, 36 and 24 bytes
                // under pages 10, 11 and 12.
                Assert.True(d.SetJoystickDigitalMapping(ref m[0], ref m[1], ref m[2], ref m[3], ref m[4], ref m[5], ref m[6], ref m[7],
                    ref m[8], ref m[9], ref m[10], ref m[11], ref m[12], ref m[13], ref m[14], ref m[15]));
                Sent(b.LastOf(106, 10), B(106, 10), Seq(1, 36));
                Sent(b.LastOf(106, 11), B(106, 11), Seq(37, 36));
                Sent(b.LastOf(106, 12), B(106, 12), Seq(73, 24));
                s.SetReply(106, 0, Ex(Seq(1, 36)));
                s.SetReply(106, 1, Ex(Seq(37, 36)));
                s.SetReply(106, 2, Ex(Seq(73, 24)));
                byte[][] g = Enumerable.Range(0, 16).Select(i => new byte[6]).ToArray();
                Assert.True(d.GetJoystickDigitalMapping(ref g[0], ref g[1], ref g[2], ref g[3], ref g[4], ref g[5], ref g[6], ref g[7],
                    ref g[8], ref g[9], ref g[10], ref g[11], ref g[12], ref g[13], ref g[14], ref g[15]));
                Assert.Equal(m, g);
            }
        }

        // The matrix keyboard header payload: config, size, rows 0-7, columns, macro bits, rows 8-15, alternate, decimation.
        static byte[] KbHeader(byte config, byte size, byte[] rows, byte[] cols, int[] macroKeys, byte alt, byte decimation)
        {
            // Only the first 44 payload bytes are filled; the rest stay zero.
            var h = new byte[56];
            h[0] = config;
            h[1] = size;
            // Rows 0-7 go to bytes 2..9, the columns to 10..17 and rows 8-15 to 34..41.
            for (int i = 0; i < 8; i++) { h[2 + i] = rows[i]; h[10 + i] = cols[i]; h[34 + i] = rows[8 + i]; }
            // Key k sets bit k % 8 of byte 18 + k / 8, e.g. key 9 sets bit 1 of byte 19 and key
            // 127 sets bit 7 of byte 33.
            foreach (int k in macroKeys) h[18 + k / 8] |= (byte)(1 << (k % 8));
            h[42] = alt;
            h[43] = decimation;
            return h;
        }

        [Fact]
        public void J16_MatrixKeyboardPlainTriggerAlternateStatusAndDecimation()
        {
            using (var b = new Board())
            {
                var s = b.StandIn;
                var d = b.Device;
                byte config = 1, width = 4, height = 3, alt = 7;
                byte[] rows = Seq(20, 16), cols = Seq(40, 8), codes = Seq(1, 128), mods = Seq(100, 128);
                byte[] upCodes = Seq(128, 128), upMods = Seq(0, 128);
                var macro = new bool[128];
                macro[0] = macro[9] = macro[127] = true;
                var header = KbHeader(1, 0x32, rows, cols, new[] { 0, 9, 127 }, 0, 0).Take(42).ToArray();
                // Collects every matrix keyboard request (type 202) in the order sent.
                Func<byte[][]> sent = () => s.Requests.Where(r => r[1] == 202).ToArray();

                // Plain: header with config 0, blocks 2..9, then the header with the real config.
                s.ClearReceived();
                Assert.True(d.SetMatrixKeyboardConfiguration(ref config, ref width, ref height, ref rows, ref cols, ref macro, ref codes, ref mods));
                var w = sent();
                // The order is header, key blocks 2..9, header again: ten requests.
                Assert.Equal(B(1).Concat(Seq(2, 8)).Concat(B(1)), w.Select(r => r[2]));
                // The first header differs from the last only in its config byte, which is 0.
                Assert.Equal(B(0).Concat(header.Skip(1)), Pay(w[0], 42));
                Assert.Equal(header, Pay(w[9], 42));
                // Block 2 + i carries key codes 16i..16i+15 and then their modifiers.
                for (int i = 0; i < 8; i++)
                    Assert.Equal(codes.Skip(i * 16).Take(16).Concat(mods.Skip(i * 16).Take(16)), Pay(w[1 + i], 32));

                // Trigger support: flags for keys 3 and 13 in block 0, key-up blocks 22..29.
                var trig = new bool[128];
                trig[3] = trig[13] = true;
                s.ClearReceived();
                Assert.True(d.SetMatrixKeyboardConfiguration_TriggerSupport(ref config, ref width, ref height, ref rows, ref cols, ref macro,
                    ref codes, ref mods, ref trig, ref upCodes, ref upMods));
                w = sent();
                // The trigger variant adds key-up blocks 22..29 before the final header, making 18
                // requests.
                Assert.Equal(B(1).Concat(Seq(2, 8)).Concat(Seq(22, 8)).Concat(B(1)), w.Select(r => r[2]));
                // Trigger flags sit at block payload bytes 32 and 33. Key 3 sets bit 3 of byte 32
                // (0x08) and key 13 sets bit 5 of byte 33 (0x20).
                Assert.Equal(B(0x08, 0x20), Pay(w[1], 34).Skip(32));
                Assert.Equal(upCodes.Take(16).Concat(upMods.Take(16)), Pay(w[9], 32));
                Assert.Equal(header, Pay(w[17], 42));

                // Alternate function: travels only in the final header, at payload byte 42.
                s.ClearReceived();
                Assert.True(d.SetMatrixKeyboardConfiguration_AlternateFunctionSupport(ref config, ref alt, ref width, ref height, ref rows, ref cols,
                    ref codes, ref mods, ref upCodes, ref upMods));
                w = sent();
                Assert.Equal(18, w.Length);
                Assert.Equal(0, Pay(w[0], 43)[42]);
                Assert.Equal(B(1, 0x32), Pay(w[17], 2));
                Assert.Equal(alt, Pay(w[17], 43)[42]);
                // This variant takes no macro array, so payload bytes 18..33 stay zero.
                Assert.Equal(new byte[16], Pay(w[17], 34).Skip(18));    // no key block left in the macro bits

                Assert.True(d.SetMatrixKeyboardScanDecimation(6));
                // The scan decimation goes alone under second byte 50.
                Sent(b.Last, B(202, 50), B(6));

                // Reading: header 10, down blocks 12..19 (flags at 32, 33), up blocks 32..39.
                byte[] rows2 = Seq(60, 16), cols2 = Seq(80, 8);
                // The header reply gives config 2, width 8, height 5, macro keys 1, 64 and 126,
                // alternate 5 and decimation 9.
                s.SetReply(202, 10, Ex(KbHeader(2, 0x74, rows2, cols2, new[] { 1, 64, 126 }, 5, 9)));
                for (int i = 0; i < 8; i++)
                {
                    // Every down block sets flag byte 33 to 0x80, marking key 16i + 15; block 1
                    // also sets byte 32 to 1, marking key 16. The up blocks chain to key codes
                    // 50..177.
                    s.SetReply(202, (byte)(12 + i), Ex(Seq(i * 16 + 1, 16).Concat(Seq(i * 16 + 100, 16)).Concat(B((byte)(i == 1 ? 1 : 0), 0x80))));
                    s.SetReply(202, (byte)(32 + i), Ex(Seq(i * 16 + 50, 16)));
                }
                byte gc = 0, gw = 0, gh = 0, ga = 0;
                byte[] gr = new byte[16], gcol = new byte[8], k1 = new byte[128], m1 = new byte[128], k2 = new byte[128], m2 = new byte[128];
                bool[] gm = new bool[128], gt = new bool[128];
                Assert.True(d.GetMatrixKeyboardConfiguration(ref gc, ref gw, ref gh, ref gr, ref gcol, ref gm, ref k1, ref m1));
                Assert.Equal(B(2, 8, 5), B(gc, gw, gh));
                Assert.Equal(rows2, gr);
                Assert.Equal(cols2, gcol);
                Assert.Equal(new[] { 1, 64, 126 }, Set(gm));
                // The eight down blocks chain to key codes 1..128.
                Assert.Equal(Seq(1, 128), k1);

                Assert.True(d.GetMatrixKeyboardConfiguration_TriggerSupport(ref gc, ref gw, ref gh, ref gr, ref gcol, ref gm, ref k1, ref m1, ref gt, ref k2, ref m2));
                // The expected set joins key 16 from block 1 with key 16i + 15 from every block.
                Assert.Equal(new[] { 15, 16, 31, 47, 63, 79, 95, 111, 127 }, Set(gt));
                Assert.Equal(Seq(50, 128), k2);

                Assert.True(d.GetMatrixKeyboardConfiguration_AlternateFunctionSupport(ref gc, ref ga, ref gw, ref gh, ref gr, ref gcol, ref k1, ref m1, ref k2, ref m2));
                Assert.Equal(5, ga);

                byte decimation = 0;
                // The 9 matches byte 43 of the header reply above.
                Assert.True(d.GetMatrixKeyboardScanDecimation(ref decimation));
                Assert.Equal(9, decimation);

                var keyBits = new byte[16];
                keyBits[1] = 0x04;      // key 10
                keyBits[15] = 0x80;     // key 127
                s.SetReply(202, 20, Ex(keyBits));
                var status = new bool[128];
                Assert.True(d.GetMatrixKeyboardKeyStatus(ref status));
                // Key status uses the same bit rule as the macro bits: byte 1 bit 2 is key 10, and
                // byte 15 bit 7 is key 127.
                Assert.Equal(new[] { 10, 127 }, Set(status));
            }
        }

        [Fact]
        public void J16_MatrixKeyboardWithZeroWidthOrHeight_IsRefusedBeforeSending()
        {
            using (var b = new Board())
            {
                byte config = 1, zero = 0, three = 3, alt = 0;
                byte[] rows = new byte[16], cols = new byte[8], k = new byte[128], m = new byte[128];
                bool[] macro = new bool[128], trig = new bool[128];
                b.StandIn.ClearReceived();
                // Each overload is tried with a zero width or a zero height; none may send a
                // request.
                Assert.False(b.Device.SetMatrixKeyboardConfiguration(ref config, ref zero, ref three, ref rows, ref cols, ref macro, ref k, ref m));
                Assert.False(b.Device.SetMatrixKeyboardConfiguration_TriggerSupport(ref config, ref three, ref zero, ref rows, ref cols, ref macro, ref k, ref m, ref trig, ref k, ref m));
                Assert.False(b.Device.SetMatrixKeyboardConfiguration_AlternateFunctionSupport(ref config, ref alt, ref zero, ref three, ref rows, ref cols, ref k, ref m, ref k, ref m));
                Assert.Empty(b.StandIn.Requests);
            }
        }

        [Fact]
        public void J17_LcdAndMatrixLedSettingsTextAndPixels()
        {
            using (var b = new Board())
            {
                var d = b.Device;

                Assert.True(d.LCDSetSettings(2, 4, 20));
                Sent(b.Last, B(208, 0, 2, 4, 20));
                // Reply byte 2 is 0, and bytes 3..5 hold the option, rows and columns.
                b.StandIn.SetReply(208, 1, B(0, 3, 2, 16));
                byte option = 0, rows = 0, cols = 0;
                Assert.True(d.LCDGetSettings(ref option, ref rows, ref cols));
                Sent(b.Last, B(208, 1));
                Assert.Equal(B(3, 2, 16), B(option, rows, cols));

                Assert.True(d.LCDGotoXY(3, 1));
                Sent(b.Last, B(209, 32, 3, 1));
                Assert.True(d.LCDPrint("Hello"));
                // The text is zero-padded to a fixed 25 bytes.
                Sent(b.Last, B(209, 48), Text("Hello").Concat(new byte[20]));
                // Text beyond 25 characters is cut, so "TAIL" never leaves.
                Assert.True(d.LCDPrint(new string('x', 25) + "TAIL"));          // 25 characters at most
                Sent(b.Last, B(209, 48), Text(new string('x', 25)).Concat(new byte[4]));
                Assert.True(d.LCDDefineCustomCharacter(2, Seq(0x11, 8)));
                Sent(b.Last, B(209, 64), B(2).Concat(Seq(0x11, 8)));

                // Matrix LED settings: enable bits, then rows (low nibble) and columns (high nibble).
                Assert.True(d.MatrixLEDSetSettings(true, 8, 5, false, 7, 6));
                // Enable byte 0x01 sets bit 0 for display 1 only. 0x58 holds rows 8 in the low
                // nibble and columns 5 in the high nibble; 0x67 does the same for 7 and 6.
                Sent(b.Last, B(213, 0, 0x01, 0x58, 0x67));
                b.StandIn.SetReply(213, 1, B(0, 0x02, 0x34, 0x8C));
                bool en1 = true, en2 = false;
                byte r1 = 0, c1 = 0, r2 = 0, c2 = 0;
                // Reply 0x02 sets only bit 1, so display 1 reads as off and display 2 as on; 0x34
                // and 0x8C decode to rows 4, columns 3 and rows 12, columns 8.
                Assert.True(d.MatrixLEDGetSettings(ref en1, ref r1, ref c1, ref en2, ref r2, ref c2));
                Assert.False(en1);
                Assert.True(en2);
                Assert.Equal(B(4, 3, 12, 8), B(r1, c1, r2, c2));

                Assert.True(d.MatrixLED1Update(Seq(0xA0, 8)));
                Sent(b.Last, B(214, 1), Seq(0xA0, 8));
                Assert.True(d.MatrixLED2ClearAll(true));
                // Clearing display 2 with true fills all eight bytes with 0xFF under second byte
                // 11.
                Sent(b.Last, B(214, 11), Enumerable.Repeat((byte)0xFF, 8));
                Assert.True(d.MatrixLED1SetPixel(3, 4, true));
                Sent(b.Last, B(214, 5, 3, 4));
            }
        }

        [Fact]
        public void J18_AuxBusSpiUartI2cOneWireAndPoNet()
        {
            using (var b = new Board())
            {
                var s = b.StandIn;
                var d = b.Device;

                // PoExtBus: ten module bytes; reading also gives the enable and connection bytes.
                Assert.True(d.AuxilaryBusSetData(1, 2, Seq(0x41, 10)));
                Sent(b.Last, B(218, 1, 2), Seq(0x41, 10));
                // Reply byte 2 is the enable byte, byte 3 the connection byte, and the ten module
                // bytes start at byte 8.
                s.SetReply(218, 2, B(1, 2, 0, 0, 0, 0).Concat(Seq(0x51, 10)).ToArray());
                byte en = 0, conn = 0;
                var bus = new byte[10];
                Assert.True(d.AuxilaryBusGetData(ref en, ref conn));
                Assert.Equal(B(1, 2), B(en, conn));
                Assert.True(d.AuxilaryBusGetData(ref bus));
                Assert.Equal(Seq(0x51, 10), bus);
                // Setting one output reads all ten module bytes first, sets bit 5 of module 3
                // (0x54 becomes 0x74) and writes all ten back.
                Assert.True(d.AuxilaryBusSetData(1, 3, 5, true));       // read, set one bit, write back
                bus[3] |= 0x20;
                Sent(b.Last, B(218, 1), bus);

                // SPI: status 1 in reply byte 3 means done; read data from byte 8.
                s.SetReply(229, 0x10, B(0, 1));
                Assert.True(d.SPIWrite(B(9, 8, 7), 3, 12));
                Sent(b.Last, B(229, 0x10, 3, 12), B(9, 8, 7));
                // A count of 300 is cut to 55, and only the first 55 of the 60 bytes go out.
                Assert.True(d.SPIWrite(Seq(1, 60), 300, 12));       // at most 55 bytes a request
                Sent(b.Last, B(229, 0x10, 55, 12), Seq(1, 55));
                s.SetReply(229, 0x20, B(0, 1, 0, 0, 0, 0, 0xC1, 0xC2, 0xC3, 0xC4));
                int status = 0;
                var spi = new byte[4];
                Assert.True(d.SPIRead(4, ref status, ref spi));
                Sent(b.Last, B(229, 0x20, 4));
                var spi55 = new byte[55];
                // The read count is capped at 55 the same way; status keeps the value from the
                // latest reply.
                Assert.True(d.SPIRead(300, ref status, ref spi55));
                Sent(b.Last, B(229, 0x20, 55));
                Assert.Equal(1, status);
                Assert.Equal(B(0xC1, 0xC2, 0xC3, 0xC4), spi);

                // UART: baud rate little-endian in the payload; reply byte 3 counts bytes.
                Assert.True(d.UARTconfigure(115200, 0x83, 1));
                // The second argument 0x83 appears as 0x03 in header byte 4. 115200 is sent as
                // four little-endian bytes.
                Sent(b.Last, B(222, 0x10, 1, 0x03), BitConverter.GetBytes(115200u));
                // Reply byte 3 reports 3 bytes taken, which matches the 3 offered, so the write
                // succeeds.
                s.SetReply(222, 0x20, B(0, 3));
                Assert.True(d.UARTWrite(B(0x61, 0x62, 0x63), 1));
                Sent(b.Last, B(222, 0x20, 1, 3), B(0x61, 0x62, 0x63));
                s.SetReply(222, 0x30, B(0, 2, 0, 0, 0, 0, 0x71, 0x72, 0x73));
                // Reply byte 3 counts 2, so only two of the three bytes after byte 8 are returned.
                Assert.Equal(B(0x71, 0x72), d.UARTRead(1));
                Sent(b.Last, B(222, 0x30, 1));

                // I2C
                s.SetReply(219, 2, B(0, 1));
                bool on = false;
                Assert.True(d.I2CGetStatus(ref on));
                Assert.True(on);
                Assert.True(d.I2CStartWrite(0x50, 3, B(1, 2, 3)));
                Sent(b.Last, B(219, 0x10, 0x50, 3, 0), B(1, 2, 3));
                // Payload byte 8 is the status, byte 9 the count, and the data follows from byte
                // 10.
                s.SetReply(219, 0x21, Ex(1, 3, 0xD1, 0xD2, 0xD3));
                byte st = 0;
                var i2c = new byte[3];
                Assert.True(d.I2CGetReadStatus(ref st, ref i2c));
                Assert.Equal(1, st);
                Assert.Equal(B(0xD1, 0xD2, 0xD3), i2c);
                // After the status byte, address a sets bit a % 8 of scan byte 1 + a / 8: 0x09 is
                // bit 1 of scan[2], and 0x50 is bit 0 of scan[11].
                var scan = new byte[17];
                scan[0] = 1;
                scan[1 + 0x09 / 8] |= 1 << (0x09 % 8);
                scan[1 + 0x50 / 8] |= 1 << (0x50 % 8);
                s.SetReply(219, 0x31, Ex(scan));
                var present = new bool[128];
                Assert.True(d.I2CReadBusScanResults(ref st, ref present));
                Assert.Equal(new[] { 0x09, 0x50 }, Set(present));

                // 1-Wire
                Assert.True(d.prot1WireStartWriteAndRead(12, 2, 8, B(0x33, 0x44)));
                // The header holds the write count 2, the read count 8 and then the first argument
                // 12.
                Sent(b.Last, B(220, 0x10, 2, 8, 12), B(0x33, 0x44));
                // A write count of 20 is cut to 16. The payload carries 16 bytes and then zeros
                // where the rest would have been.
                Assert.True(d.prot1WireStartWriteAndRead(12, 20, 8, Seq(1, 20)));      // at most 16 bytes
                Sent(b.Last, B(220, 0x10, 16, 8, 12), Seq(1, 16).Concat(new byte[4]));
                Assert.True(d.prot1WireStartWriteAndRead(20, 8, Seq(1, 20)));
                // Without the first argument, the last header byte is 54.
                Sent(b.Last, B(220, 0x10, 16, 8, 54));
                // Payload: status, length, then eight data bytes.
                s.SetReply(220, 0x11, Ex(B(1, 8).Concat(Seq(0xE0, 8))));
                byte len = 0;
                var ow = new byte[8];
                Assert.True(d.prot1WireGetReadStatus(ref st, ref ow, ref len));
                Assert.Equal(B(1, 8), B(st, len));
                Assert.Equal(Seq(0xE0, 8), ow);
                s.SetReply(220, 0x21, new byte[7].Concat(B(2)).Concat(Seq(0x28, 8)).ToArray());   // result at byte 9, ROM at 10..17
                byte found = 0;
                var rom = new byte[8];
                Assert.True(d.prot1Wire_ScanStatusGet(ref found, ref rom));
                Assert.Equal(2, found);
                Assert.Equal(Seq(0x28, 8), rom);

                // PoNET
                s.SetReply(221, 0x10, Ex(0x21, 0x02, 0x04, 0x07));
                byte addr = 0, modType = 0, size = 0, opt = 0;
                Assert.True(d.PoNET_GetModuleSettings(3, ref addr, ref modType, ref size, ref opt));
                Sent(b.Last, B(221, 0x10, 3));
                Assert.Equal(B(0x21, 0x02, 0x04, 0x07), B(addr, modType, size, opt));
                var outs = Seq(0x90, 16);
                Assert.True(d.PoNET_SetModuleStatus(3, ref outs));
                Sent(b.Last, B(221, 0x55, 3), outs);
                s.SetReply(221, 0x50, Ex(B(0).Concat(Seq(0x70, 16))));
                var ins = new byte[16];
                Assert.True(d.PoNET_GetModuleStatus(3, ref ins));
                // The check uses the first such request, which carries 0x10 and the module number
                // 3 after the second byte.
                Sent(s.Requests.First(r => r[1] == 221 && r[2] == 0x50), B(221, 0x50, 0x10, 3));
                Assert.Equal(Seq(0x70, 16), ins);
            }
        }

        [Fact]
        public void J18_AuxBusOutOfRangeModuleOrOutput_IsRefusedBeforeSending()
        {
            using (var b = new Board())
            {
                b.StandIn.ClearReceived();
                // Module 10, one past the ten module bytes, and output bit 8 are both refused
                // before anything is sent.
                Assert.False(b.Device.AuxilaryBusSetData(1, 10, 0, true));
                Assert.False(b.Device.AuxilaryBusSetData(1, 0, 8, true));
                Assert.Empty(b.StandIn.Requests);
            }
        }

        [Fact]
        public void J18_AuxBusOneOutput_WhenTheReadFails_WritesNothingBack()
        {
            // every reply to the module-state read carries a bad checksum
            using (var fake = FakeBoard.Failing(req => req[1] == 218 && req[2] == 2))
            {
                // Because the read of module state fails, the call returns false and no write
                // request (second byte 1) follows.
                var d = fake.Connect();
                Assert.False(d.AuxilaryBusSetData(1, 3, 5, true));
                Assert.DoesNotContain(fake.Requests, r => r[1] == 218 && r[2] == 1);
                d.DisconnectDevice();
            }
        }

        [Fact]
        public void J18_BoardReportingABusError_ReturnsFalse()
        {
            using (var b = new Board())
            {
                // SPI status other than 1, a UART count above the chunk offered, a PoNET error byte.
                b.StandIn.SetReply(229, 0x10, B(0, 2));
                Assert.False(b.Device.SPIWrite(B(1), 1, 0));
                // A reported count of 9 exceeds the 2 bytes offered, which fails the write.
                b.StandIn.SetReply(222, 0x20, B(0, 9));
                Assert.False(b.Device.UARTWrite(B(1, 2), 0));
                // Payload byte 8 carries 5, a nonzero error byte, which fails the call.
                b.StandIn.SetReply(221, 0x30, Ex(5));
                Assert.False(b.Device.PoNET_AddDeviceStart());
            }
            // With no board connected, a UART write ends with false instead of resending.
            var write = System.Threading.Tasks.Task.Run(() => new PoKeysDevice().UARTWrite(B(1, 2), 0));
            Assert.True(write.Wait(5000));
            Assert.False(write.Result);
        }

        [Fact]
        public void J19_SensorSetupValuesIdsEasySensorsAndCustomUnits()
        {
            using (var b = new Board())
            {
                var s = b.StandIn;
                var d = b.Device;

                // Analog sensor (IDs 20..26): channel, gain and offset big-endian; failsafe in byte 3.
                var analog = new sPoKeysSensor { sensorAnalogChannel = 3, sensorAnalogGain = 0x01020304, sensorAnalogOffset = -2, failsafeConfiguration = 0x11 };
                Assert.True(d.SetSensorSetup(ref analog, 22));
                // The set request ORs 128 into the sensor ID (22 becomes 150). Gain 0x01020304 and
                // offset −2 go big-endian: 01 02 03 04 and FF FF FF FE.
                Sent(b.Last, B(112, 22 | 128, 0x11), B(3, 1, 2, 3, 4, 0xFF, 0xFF, 0xFF, 0xFE));

                // From byte 2: the failsafe is at byte 3 and the channel at byte 8. Gain 00 00 01
                // 00 = 256 is at bytes 9..12, offset FF FF FF F0 = −16 at 13..16, and the value 00
                // 12 34 56 at 19..22.
                s.SetReply(112, 22, B(0, 0x21, 0, 0, 0, 0, 7, 0, 0, 1, 0, 0xFF, 0xFF, 0xFF, 0xF0, 0, 0, 0, 0x12, 0x34, 0x56));
                var got = new sPoKeysSensor();
                Assert.True(d.GetSensorSetup(ref got, 22));
                Assert.Equal(new[] { 0x21, 7, 256, -16, 0x00123456 },
                    new[] { got.failsafeConfiguration, got.sensorAnalogChannel, got.sensorAnalogGain, got.sensorAnalogOffset, got.sensorValue });

                // All 27 values (14 + 13, big-endian) and IDs (four replies of seven), through COM.
                s.SetReply(116, 0, Ex(Enumerable.Range(0, 14).SelectMany(i => B(0, 0, (byte)i, 0x10))));
                s.SetReply(116, 1, Ex(Enumerable.Range(14, 14).SelectMany(i => B(0x80, 0, (byte)i, 0x10))));
                for (int j = 0; j < 4; j++)
                    s.SetReply(116, (byte)(100 + j), Ex(Enumerable.Range(j * 7, 7).SelectMany(i => Seq(i * 8, 8))));
                // Every sensor gets an 8-byte ID array so the structure can be marshalled.
                var log = new sPoTLogDevice { sensors1Wire = Enumerable.Range(0, 27).Select(i => new s1wireSensor { sensorID = new byte[8] }).ToArray() };
                // The COM calls work on unmanaged memory: the structure is copied in, both calls
                // fill it, and it is copied back before the memory is freed.
                IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(sPoTLogDevice)));
                try
                {
                    Marshal.StructureToPtr(log, p, false);
                    Assert.True(d.COM_GetAllSensorValues(p));
                    Assert.True(d.COM_GetAllSensorIDs(p));
                    log = (sPoTLogDevice)Marshal.PtrToStructure(p, typeof(sPoTLogDevice));
                }
                finally { Marshal.FreeHGlobal(p); }
                Assert.Equal(new[] { 0x0010, 0x0D10, unchecked((int)0x80000E10), unchecked((int)0x80001A10) },
                    new[] { 0, 13, 14, 26 }.Select(i => log.sensors1Wire[i].sensorValue));
                Assert.Equal(Seq(26 * 8, 8), log.sensors1Wire[26].sensorID);

                // Easy sensors: 12-byte setup records and little-endian values from byte 8.
                var easy = new sPoKeysEasySensor { sensorType = 0x21, sensorReadingID = 2, sensorRefreshPeriod = 50, sensorFailsafeConfig = 0x81, sensorID = Seq(0xA0, 8) };
                Assert.True(d.EasySensorsSetupSet(ref easy, 5));
                // The record is 12 bytes: type, reading ID, refresh period, failsafe, then the
                // eight ID bytes.
                Sent(b.Last, B(118, 5, 1, 1), B(0x21, 2, 50, 0x81).Concat(Seq(0xA0, 8)));
                s.SetReply(118, 5, Ex(B(0x31, 3, 60, 0x82).Concat(Seq(0xB0, 8))));
                var eg = new sPoKeysEasySensor();
                Assert.True(d.EasySensorsSetupGet(ref eg, 5));
                Sent(b.Last, B(118, 5, 1, 0));
                Assert.Equal(B(0x31, 3, 60, 0x82), B(eg.sensorType, eg.sensorReadingID, eg.sensorRefreshPeriod, eg.sensorFailsafeConfig));
                Assert.Equal(Seq(0xB0, 8), eg.sensorID);

                // Reply byte 4 (v0[2]) and byte 5 (v0[3]) hold OK bits, and the values sit
                // little-endian at byte 8 + 4j; sensor 9 gives 9 × 1000 − 7 = 8993.
                var v0 = new byte[62];
                v0[2] = 0x05;       // OK bits for sensors 0 and 2
                v0[3] = 0x02;       // and sensor 9
                for (int j = 0; j < 13; j++) BitConverter.GetBytes(j * 1000 - 7).CopyTo(v0, 6 + j * 4);
                var v13 = new byte[62];
                // The second page starts at sensor 13, so bit 1 marks sensor 14 and the first two
                // values belong to sensors 13 and 14.
                v13[2] = 0x02;      // sensor 14
                BitConverter.GetBytes(-123456).CopyTo(v13, 6);
                BitConverter.GetBytes(654321).CopyTo(v13, 10);
                s.SetReply(119, 0, v0);
                s.SetReply(119, 13, v13);
                var list = new sPoKeysEasySensor[15];
                Assert.True(d.EasySensorsValueGet(ref list, 0, 15));
                // The first request covers 13 sensors, so the last one asks for 2 sensors from
                // index 13.
                Sent(b.Last, B(119, 13, 2));
                Assert.Equal(new[] { 0, 2, 9, 14 }, Enumerable.Range(0, 15).Where(i => list[i].sensorOKstatus == 1));
                Assert.Equal(new[] { 8993, -123456, 654321 }, new[] { 9, 13, 14 }.Select(i => list[i].sensorValue));
                Assert.Equal(-123456, d.COM_EasySensorValueGet(13));

                // Custom units: HTML code at bytes 8..39, simple text at 40..47; reply byte 3 is the status.
                var unit = new sPoKeysCustomSensorUnit { HTMLcode = Seq(0x40, 32), simpleText = Text("degC    ") };
                Assert.True(d.CustomUnitSet(ref unit, 2));
                // The header holds 128, 16 and the unit index 2; the payload is 32 HTML bytes
                // followed by 8 text bytes.
                Sent(b.Last, B(120, 128, 16, 2), Seq(0x40, 32).Concat(Text("degC    ")));
                s.SetReply(120, 128, Ex(Seq(0x60, 32).Concat(Text("kPa     "))));
                var ug = new sPoKeysCustomSensorUnit();
                Assert.True(d.CustomUnitGet(ref ug, 3));
                Sent(b.Last, B(120, 128, 0, 3));
                Assert.Equal(Seq(0x60, 32), ug.HTMLcode);
                Assert.Equal(Text("kPa     "), ug.simpleText);
            }
        }

        [Fact]
        public void J19_SensorIdWithBit7_IsRefusedBeforeSending()
        {
            using (var b = new Board())
            {
                var sensor = new sPoKeysSensor();
                b.StandIn.ClearReceived();
                // Both IDs already have bit 7 set, the bit the set request ORs in, so both calls
                // fail before sending.
                Assert.False(b.Device.GetSensorSetup(ref sensor, 128));
                Assert.False(b.Device.SetSensorSetup(ref sensor, 130));
                Assert.Empty(b.StandIn.Requests);
            }
        }

        [Fact]
        public void J19_BoardStatusRejectingACustomUnit_ReturnsFalse()
        {
            using (var b = new Board())
            {
                // A nonzero status in reply byte 3 makes both the get and the set fail.
                b.StandIn.SetReply(120, 128, B(0, 1));
                var unit = new sPoKeysCustomSensorUnit { HTMLcode = new byte[32], simpleText = new byte[8] };
                Assert.False(b.Device.CustomUnitGet(ref unit, 0));
                Assert.False(b.Device.CustomUnitSet(ref unit, 0));
            }
        }
    }
}
