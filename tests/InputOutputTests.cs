/*
 * Checks that the device class builds the right request bytes and decodes canned replies for
 * digital I/O, analog, counters, PWM, WS2812 LEDs and encoders. Each test opens a Board and sets
 * replies on its StandIn by request type, and optionally by request byte 2. It then calls a
 * b.Device method and compares the recorded request, through Header and Payload, and the decoded
 * values. The Rules tests use RefusedUnsent to show that bad input fails before anything is
 * recorded, and a nonzero reply status byte to show that a board rejection makes the call return
 * false. ReportsType switches the reported device type, which changes limits such as the analog
 * range and PWM clock.
 */
using System;
using System.Threading;
using System.Linq;
using PoKeysDevice_DLL;
using Xunit;

namespace PoKeysDevice_DLL.Tests
{
    // Digital I/O, analog, counters, PWM and WS2812 LEDs, and encoders, against the board stand-in.
    // Short requests carry their parameters in bytes 2..5 and read the reply from byte 2 on (the
    // status, then the data); extended requests carry a payload from byte 8 and read one from there.
    public class InputOutputTests
    {
        // Reply bytes from byte 2 on with this payload at reply byte 8 + at.
        static byte[] Ex(int at, params byte[] payload)
        {
            // Six leading bytes cover reply bytes 2..7, so payload index 6 + at lands on reply
            // byte 8 + at; Ex(0, 0x11, 0x22) gives { 0, 0, 0, 0, 0, 0, 0x11, 0x22 }, a zero in
            // reply byte 2 followed by the payload at reply byte 8.
            var r = new byte[6 + at + payload.Length];
            Array.Copy(payload, 0, r, 6 + at, payload.Length);
            return r;
        }

        /// <summary>
        /// Reads back what an extended request carried: count bytes from request byte 8 on; Skip
        /// and Take stop at the array's end instead of throwing.
        /// </summary>
        static byte[] Payload(byte[] request, int count)
        {
            return request.Skip(8).Take(count).ToArray();
        }

        /// <summary>
        /// Request byte 1 is the request type and bytes 2..5 its four parameters, so the asserts
        /// compare these five bytes as one array; byte 0 is never checked.
        /// </summary>
        static byte[] Header(byte[] request)
        {
            return new[] { request[1], request[2], request[3], request[4], request[5] };
        }

        /// <summary>
        /// Clearing first means any request found afterwards came from this call, so a false result
        /// with nothing recorded was refused by the library before sending, not by the board.
        /// </summary>
        static void RefusedUnsent(Board b, Func<bool> call)
        {
            b.StandIn.ClearReceived();
            Assert.False(call());
            Assert.Empty(b.StandIn.Requests);
        }

        /// <summary>
        /// One Board serves the whole test, so a reply set once stays in place for later calls with
        /// the same request type, as with both GetInput overloads and the GetInputI calls.
        /// </summary>
        [Fact]
        public void J9_DigitalIO_SetsOutputsAndDecodesInputs()
        {
            using (var b = new Board())
            {
                Assert.True(b.Device.SetOutput(7, true));
                Assert.Equal(new byte[] { 0x40, 7, 0, 0, 0 }, Header(b.Last));   // true goes as 0
                Assert.True(b.Device.SetOutput(9, false));
                // The byte sent is the inverse of the requested level, so false goes as 1.
                Assert.Equal(new byte[] { 0x40, 9, 1, 0, 0 }, Header(b.Last));

                // Reply byte 2 is the status (0 accepted) and byte 3 the pin level; both GetInput
                // overloads below decode this same reply.
                b.StandIn.SetReply(0x30, new byte[] { 0, 0x01 });
                bool state = false;
                Assert.True(b.Device.GetInput(12, ref state));
                Assert.True(state);
                Assert.Equal(new byte[] { 0x30, 12, 0, 0, 0 }, Header(b.Last));
                Assert.True(b.Device.GetInput(12));

                // Block 1: pins 0..31 in reply bytes 2..5; block 2: pins 32..54 in bytes 2..4.
                b.StandIn.SetReply(0x31, new byte[] { 0x05, 0x80, 0x00, 0x40 });
                // Block replies carry bitmap data from reply byte 2 with no status byte; in block
                // 2, 0x02 sets index 1 and 0x40 in the third byte is bit 6 of byte 2, index 16 + 6
                // = 22.
                b.StandIn.SetReply(0x32, new byte[] { 0x02, 0x00, 0x40 });
                // Block 1 decodes pin i from byte i / 8, bit i % 8: 0x05 gives pins 0 and 2, 0x80
                // pin 15, and 0x40 in the fourth byte pin 24 + 6 = 30.
                var in32 = new bool[32];
                Assert.True(b.Device.BlockGetInput1(ref in32));
                Assert.Equal(new[] { 0, 2, 15, 30 }, Enumerable.Range(0, 32).Where(i => in32[i]));
                var in23 = new bool[23];
                Assert.True(b.Device.BlockGetInput2(ref in23));
                Assert.Equal(new[] { 1, 22 }, Enumerable.Range(0, 23).Where(i => in23[i]));
                var in55 = new bool[55];
                // The 55-pin read joins both blocks, block-2 index i becoming pin 32 + i, so
                // indexes 1 and 22 show up as pins 33 and 54.
                Assert.True(b.Device.BlockGetInputAll55(ref in55));
                Assert.Equal(new[] { 0, 2, 15, 30, 33, 54 }, Enumerable.Range(0, 55).Where(i => in55[i]));
                // GetInputI returns 1 or 0; reading pin 54 leaves a block-2 request as the last
                // one sent.
                Assert.Equal(1, b.Device.GetInputI(15));
                Assert.Equal(0, b.Device.GetInputI(16));
                Assert.Equal(1, b.Device.GetInputI(54));
                Assert.Equal(0x32, b.Last[1]);

                var out55 = new bool[55];
                out55[0] = out55[9] = out55[31] = out55[32] = out55[54] = true;
                Assert.True(b.Device.BlockSetOutputAll55(ref out55));
                // Pin 0 sets bit 0 of request byte 2, pin 9 bit 1 of byte 3 (0x02) and pin 31 bit
                // 7 of byte 5 (0x80); pins 32 and 54 are block-2 indexes 0 and 22, giving 0x01 in
                // byte 2 and 0x40 in byte 4 of the 0x43 request.
                Assert.Equal(new byte[] { 0x42, 0x01, 0x02, 0x00, 0x80 }, Header(b.LastOf(0x42)));
                Assert.Equal(new byte[] { 0x43, 0x01, 0x00, 0x40, 0x00 }, Header(b.LastOf(0x43)));
                var out32 = new bool[32];
                out32[10] = true;
                Assert.True(b.Device.BlockSetOutput1(ref out32));
                // Pin 10 is bit 2 of the second bitmap byte, hence 0x04 in request byte 3.
                Assert.Equal(new byte[] { 0x42, 0x00, 0x04, 0x00, 0x00 }, Header(b.Last));
                var out23 = new bool[23];
                out23[22] = true;
                Assert.True(b.Device.BlockSetOutput2(ref out23));
                // Index 22 is bit 6 of the third bitmap byte, 0x40 in request byte 4, as for pin
                // 54 above.
                Assert.Equal(new byte[] { 0x43, 0x00, 0x00, 0x40, 0x00 }, Header(b.Last));

                // Full report: input bits from payload byte 0 (pin i = byte i/8, bit i%8).
                b.StandIn.SetReply(0xCC, 0, Ex(0, 0x03, 0x04, 0, 0, 0, 0, 0x40));
                // The second SetReply argument selects request byte 2, so subtypes 0 and 1 of
                // request type 0xCC get separate replies; the input-state reads and
                // GetFullDeviceReportIn decode subtype 0, GetFullDeviceReport subtype 1.
                b.StandIn.SetReply(0xCC, 1, Ex(0, 0x11, 0x22, 0x33));
                // 0x03 sets pins 0 and 1 and 0x04 pin 10, so the first eleven states joined by ';'
                // fill exactly 21 characters.
                Assert.Equal("1;1;0;0;0;0;0;0;0;0;1", b.Device.GetInputStatesAsString(";").Substring(0, 21));
                string all = b.Device.GetInputStatesAsString("");
                // With an empty separator each pin is one character; 0x40 in payload byte 6 is bit
                // 6, pin 6 * 8 + 6 = 54.
                Assert.Equal(55, all.Length);
                Assert.Equal('1', all[54]);
                var reportIn = new byte[64];
                Assert.True(b.Device.GetFullDeviceReportIn(ref reportIn));
                Assert.Equal(new byte[] { 0x03, 0x04, 0 }, reportIn.Take(3));
                var reportOut = new byte[64];
                reportOut[0] = 0x81;
                reportOut[6] = 0x7F;
                // Sends reportOut as the subtype-1 payload from request byte 8 and overwrites
                // reportIn with the subtype-1 reply payload, replacing the 0x03, 0x04 left by the
                // previous call.
                Assert.True(b.Device.GetFullDeviceReport(ref reportOut, ref reportIn));
                Assert.Equal(new byte[] { 0xCC, 1, 0, 0, 0 }, Header(b.Last));
                Assert.Equal(new byte[] { 0x81, 0, 0, 0, 0, 0, 0x7F }, Payload(b.Last, 7));
                Assert.Equal(new byte[] { 0x11, 0x22, 0x33 }, reportIn.Take(3));
            }
        }

        /// <summary>
        /// Two ways a call fails: the library refusing an undersized array before sending, and the
        /// board answering with a nonzero status in reply byte 2.
        /// </summary>
        [Fact]
        public void J9_Rules_ShortArraysAreRefusedUnsent_AndABoardRejectionFails()
        {
            using (var b = new Board())
            {
                // Block 1 needs 32 entries, so 31 is refused.
                var in31 = new bool[31];
                RefusedUnsent(b, () => b.Device.BlockGetInput1(ref in31));

                b.StandIn.SetReply(0x40, new byte[] { 0x01 });
                Assert.False(b.Device.SetOutput(3, true));
                // The level byte is 1, but the nonzero status alone makes GetInput return false.
                b.StandIn.SetReply(0x30, new byte[] { 0x01, 0x01 });
                bool state = false;
                Assert.False(b.Device.GetInput(3, ref state));
            }
        }

        [Fact]
        public void J10_Analog_ReadsInputsAndFilter_SetsOutputsAndFilter()
        {
            using (var b = new Board())
            {
                // 0x35: 8-bit value in reply byte 3, 10-bit big-endian in bytes 4, 5.
                b.StandIn.SetReply(0x35, new byte[] { 0, 0xA7, 0x02, 0x9C });
                // Reply byte 2 is status 0; the int overload gives 0x029C = 668 from bytes 4 and
                // 5, and the byte overload below gives 0xA7 from byte 3, both from this one reply.
                int v10 = 0;
                Assert.True(b.Device.GetAnalogInput(41, ref v10));
                Assert.Equal(0x29C, v10);
                Assert.Equal(new byte[] { 0x35, 41, 0, 0, 0 }, Header(b.Last));
                byte v8 = 0;
                Assert.True(b.Device.GetAnalogInput(42, ref v8));
                Assert.Equal(0xA7, v8);

                // Seven 2-byte big-endian values from payload byte 0: 0x0FFF = 4095, 0x0102, four
                // zero pairs, then 0x0ABC from payload bytes 12 and 13.
                b.StandIn.SetReply(0x3A, Ex(0, 0x0F, 0xFF, 0x01, 0x02, 0, 0, 0, 0, 0, 0, 0, 0, 0x0A, 0xBC));
                var all = new int[7];
                Assert.True(b.Device.GetAllAnalogInputs(ref all));
                Assert.Equal(new[] { 4095, 0x102, 0, 0, 0, 0, 0xABC }, all);
                Assert.Equal(new byte[] { 0x3A, 1, 0, 0, 0 }, Header(b.Last));

                // Little-endian in reply bytes 2..5: 10 27 01 80 reads as 0x80012710; the set
                // writes the same order, 0x12345678 going as 78 56 34 12.
                b.StandIn.SetReply(0x38, new byte[] { 0x10, 0x27, 0x01, 0x80 });
                uint filter = 0;
                Assert.True(b.Device.GetAnalogRCFilterValue(ref filter));
                Assert.Equal(0x80012710u, filter);
                Assert.True(b.Device.SetAnalogRCFilterValue(0x12345678));
                Assert.Equal(new byte[] { 0x39, 0x78, 0x56, 0x34, 0x12 }, Header(b.Last));

                // The byte overload puts the value straight into request byte 3.
                Assert.True(b.Device.SetAnalogOutputValue(43, (byte)200));
                Assert.Equal(new byte[] { 0x41, 43, 200, 0, 0 }, Header(b.Last));
                // The int overload splits a 10-bit value: 513 = 0x201 gives the upper eight bits
                // 513 >> 2 = 128 in request byte 3, and the low two bits (1) go to the top of byte
                // 4, 1 << 6 = 64.
                Assert.True(b.Device.SetAnalogOutputValue(43, 513));
                Assert.Equal(new byte[] { 0x41, 43, 128, 64, 0 }, Header(b.Last));

                // Four pin numbers go in request bytes 2..5 and the four 8-bit values come back in
                // reply bytes 2..5, slot for slot.
                b.StandIn.SetReply(0x36, new byte[] { 11, 22, 33, 44 });
                byte[] pins = { 41, 42, 43, 44 }, values8 = new byte[4];
                Assert.True(b.Device.BlockGetAnalogInput8bit(ref pins, ref values8));
                Assert.Equal(new byte[] { 0x36, 41, 42, 43, 44 }, Header(b.Last));
                Assert.Equal(new byte[] { 11, 22, 33, 44 }, values8);

                // High 8 bits in reply bytes 2..4, the low 2 bits of each packed in byte 5.
                b.StandIn.SetReply(0x37, new byte[] { 200, 1, 255, 0x27 });
                // 0x27 = 0b00100111 holds two low bits per pin from bit 0 up: 3, 1, 2. So the
                // values are 200 * 4 + 3 = 803, 1 * 4 + 1 = 5 and 255 * 4 + 2 = 1022; the unused
                // fourth pin slot goes as 0.
                byte[] pins3 = { 41, 42, 43 };
                var values10 = new int[3];
                Assert.True(b.Device.BlockGetAnalogInput10bit(ref pins3, ref values10));
                Assert.Equal(new byte[] { 0x37, 41, 42, 43, 0 }, Header(b.Last));
                Assert.Equal(new[] { 803, 5, 1022 }, values10);

                Assert.Equal(1024, b.Device.GetAnalogValueMax());   // the stand-in's serial 12345: a type below 10
            }
            using (var b = new Board())
            {
                // The reported type sets the analog range: 4096 here against 1024 above.
                b.ReportsType(eDeviceTypes.PoKeys57E);
                Assert.Equal(4096, b.Device.GetAnalogValueMax());
            }
        }

        [Fact]
        public void J10_Rules_BadArraysAreRefusedUnsent_AndABoardRejectionFails()
        {
            using (var b = new Board())
            {
                // GetAllAnalogInputs needs seven slots and the 8-bit block read four pins, so six
                // and five are refused before sending.
                var six = new int[6];
                RefusedUnsent(b, () => b.Device.GetAllAnalogInputs(ref six));
                byte[] pins = { 1, 2, 3, 4, 5 }, values = new byte[5];
                RefusedUnsent(b, () => b.Device.BlockGetAnalogInput8bit(ref pins, ref values));

                // Status 1 in reply byte 2 makes the set fail.
                b.StandIn.SetReply(0x41, new byte[] { 0x01 });
                Assert.False(b.Device.SetAnalogOutputValue(43, 100));
            }
        }

        [Fact]
        public void J11_Counters_TickCounterValuesAndDirectionPins()
        {
            using (var b = new Board())
            {
                b.ReportsType(eDeviceTypes.PoKeys57E);

                // Four little-endian bytes from reply byte 2, with no status byte read first: 78
                // 56 34 F2 gives 0xF2345678.
                b.StandIn.SetReply(0xCF, new byte[] { 0x78, 0x56, 0x34, 0xF2 });
                uint ticks = 0;
                Assert.True(b.Device.GetTickCounter(ref ticks));
                Assert.Equal(0xF2345678u, ticks);
                Assert.Equal(0xCF, b.Last[1]);

                // Pin 2 is not among the 25 counter pins in the batch payloads checked below, and
                // 55 is past the last pin, 54.
                Assert.True(b.Device.IsCounterAvailable(0));
                Assert.False(b.Device.IsCounterAvailable(2));
                Assert.True(b.Device.IsCounterAvailable(48));
                Assert.False(b.Device.IsCounterAvailable(55));

                // The 25 counter pins go 13 to a request; each reply slot i holds the value of the
                // pin in request slot i.
                var reply = new byte[56];
                // Slot i holds 1000 * (i + 1) + i, so slot 0 is 1000, slot 2 is 3002 and slot 11
                // is 12011; slot 1 is then overwritten with -2.
                for (int i = 0; i < 13; i++) BitConverter.GetBytes(1000 * (i + 1) + i).CopyTo(reply, i * 4);
                BitConverter.GetBytes(-2).CopyTo(reply, 4);
                // The payload holds only 13 slots (52 bytes), and this one reply answers both
                // batches, so the second batch reads the same values by slot.
                b.StandIn.SetReply(0xD8, Ex(0, reply.Take(52).ToArray()));
                // Clears earlier requests so only this call's batches are counted.
                b.StandIn.ClearReceived();
                var counts = new int[55];
                Assert.True(b.Device.GetDigitalCountersValues(ref counts));
                var batches = b.StandIn.Requests.Where(r => r[1] == 0xD8).ToList();
                Assert.Equal(2, batches.Count);
                Assert.Equal(new byte[] { 0, 1, 4, 5, 8, 10, 14, 15, 18, 19, 20, 21, 22 }, Payload(batches[0], 13));
                Assert.Equal(new byte[] { 23, 24, 25, 26, 27, 40, 41, 42, 43, 45, 47, 48 }, Payload(batches[1], 12));
                // Pin 24 is slot 1 of the second batch, so it reads -2 like pin 1; pin 48 is slot
                // 11, giving 12011; pin 2, not a counter pin, stays 0.
                Assert.Equal(1000, counts[0]);
                Assert.Equal(-2, counts[1]);
                Assert.Equal(3002, counts[4]);
                Assert.Equal(-2, counts[24]);
                Assert.Equal(12011, counts[48]);
                Assert.Equal(0, counts[2]);

                // All 55 bytes are sent unchanged as the subtype-1 payload.
                var dir = Enumerable.Repeat((byte)0xFF, 55).ToArray();
                dir[0] = 7;
                dir[54] = 9;
                Assert.True(b.Device.SetDigitalCounterDirectionPin(ref dir));
                Assert.Equal(new byte[] { 0xD9, 1, 0, 0, 0 }, Header(b.Last));
                Assert.Equal(dir, Payload(b.Last, 55));

                // Subtype 0 reads the bytes back from reply byte 8; entries past the four given
                // bytes read as 0.
                b.StandIn.SetReply(0xD9, 0, Ex(0, 3, 0xFF, 0xFF, 5));
                var got = new byte[55];
                Assert.True(b.Device.GetDigitalCounterDirectionPin(ref got));
                Assert.Equal(new byte[] { 0xD9, 0, 0, 0, 0 }, Header(b.Last));
                Assert.Equal(new byte[] { 3, 0xFF, 0xFF, 5, 0 }, got.Take(5));

                Assert.True(b.Device.ResetDigitalCounters());
                Assert.Equal(new byte[] { 0x1D, 0, 0, 0, 0 }, Header(b.Last));
            }
        }

        [Fact]
        public void J12_PwmAndLeds_SetAndReadOutputsAndSendLedCount()
        {
            using (var b = new Board())
            {
                // The reported type sets the PWM clock: 25000000 here and 12000000 for the default
                // type in the second Board below.
                b.ReportsType(eDeviceTypes.PoKeys57E);
                Assert.Equal(25000000, b.Device.GetPWMFrequency());

                // Payload: byte 0 enable bits, bytes 1..24 six 32-bit duties, bytes 25..28 period.
                var channels = new[] { true, false, true, false, false, true };
                uint period = 0x00BC614E;
                var duty = new uint[] { 0x11223344, 0, 0, 0, 0, 0xA0B0C0D0 };
                // Channels 0, 2 and 5 give enable bits 1 + 4 + 32 = 0x25. Duty i sits
                // little-endian at payload 1 + 4 * i, so duty 5 starts at 21, and the period goes
                // little-endian at 25.
                Assert.True(b.Device.SetPWMOutputs(ref channels, ref period, ref duty));
                Assert.Equal(new byte[] { 0xCB, 1, 0, 0, 0 }, Header(b.Last));
                var p = Payload(b.Last, 29);
                Assert.Equal(0x25, p[0]);
                Assert.Equal(new byte[] { 0x44, 0x33, 0x22, 0x11 }, p.Skip(1).Take(4));
                Assert.Equal(new byte[] { 0xD0, 0xC0, 0xB0, 0xA0 }, p.Skip(21).Take(4));
                Assert.Equal(new byte[] { 0x4E, 0x61, 0xBC, 0x00 }, p.Skip(25).Take(4));

                var fast = new uint[] { 1, 2, 3, 4, 5, 0x01020304 };
                // The fast set marks itself with 1 in request byte 3 and sends only duties: the
                // enable byte and period stay 0, duty 1 = 2 goes at payload 5, and duty 5 goes as
                // 04 03 02 01 at 21.
                Assert.True(b.Device.SetPWMOutputsFast(ref fast));
                Assert.Equal(new byte[] { 0xCB, 1, 1, 0, 0 }, Header(b.Last));
                p = Payload(b.Last, 29);
                Assert.Equal(0, p[0]);
                Assert.Equal(new byte[] { 2, 0, 0, 0 }, p.Skip(5).Take(4));
                Assert.Equal(new byte[] { 4, 3, 2, 1 }, p.Skip(21).Take(4));
                Assert.Equal(new byte[4], p.Skip(25).Take(4));

                // Enable byte 0x12 has bits 1 and 4 set, so channels 1 and 4 read as on; the get
                // is subtype 0 and fills all three outputs from the reply payload.
                var reply = new byte[29];
                reply[0] = 0x12;
                reply[5] = 0x99; reply[6] = 0x01;                 // duty 1 = 0x199
                reply[21] = 0xFF; reply[24] = 0x7F;               // duty 5 = 0x7F0000FF
                reply[25] = 0x40; reply[26] = 0x42; reply[27] = 0x0F;   // period 1000000
                b.StandIn.SetReply(0xCB, 0, Ex(0, reply));
                var gotChannels = new bool[6];
                uint gotPeriod = 0;
                var gotDuty = new uint[6];
                Assert.True(b.Device.GetPWMOutputs(ref gotChannels, ref gotPeriod, ref gotDuty));
                Assert.Equal(new byte[] { 0xCB, 0, 0, 0, 0 }, Header(b.Last));
                Assert.Equal(new[] { false, true, false, false, true, false }, gotChannels);
                Assert.Equal(1000000u, gotPeriod);
                Assert.Equal(new uint[] { 0, 0x199, 0, 0, 0, 0x7F0000FF }, gotDuty);

                // 300 = 0x012C goes little-endian in request bytes 3 and 4 after a 0 in byte 2,
                // and true goes as 1 in byte 5.
                Assert.True(b.Device.WS2812_Update(300, true));
                Assert.Equal(new byte[] { 0x4B, 0, 0x2C, 0x01, 1 }, Header(b.Last));

                // 20 LEDs from LED 5 go out as 18 from 5 and 2 from 23, three colour bytes each.
                var leds = new uint[20];
                // leds[19] is LED 5 + 19 = 24, the second LED of the batch from 23; its bytes go
                // low byte first, CC BB AA, at payload 3..5 after LED 23's zeros.
                leds[19] = 0x00AABBCC;
                int sent = b.StandIn.Requests.Count;
                Assert.True(b.Device.WS2812_SendLEDdata(leds, 5));
                // Polls up to 100 times at 10 ms until both batch requests are recorded, so the
                // checks below see the final one.
                for (int i = 0; i < 100 && b.StandIn.Requests.Count < sent + 2; i++) Thread.Sleep(10);
                // Request byte 2 is 16, start LED 23 goes little-endian in bytes 3 and 4, and
                // count 2 in byte 5.
                Assert.Equal(new byte[] { 0x4B, 16, 23, 0, 2 }, Header(b.Last));
                Assert.Equal(new byte[] { 0, 0, 0, 0xCC, 0xBB, 0xAA }, b.Last.Skip(8).Take(6));
            }
            using (var b = new Board())
            {
                // A type below 3 (the stand-in's serial 12345) gets the fast set as a full set
                // that keeps the enable bits and period read from the board.
                var reply = new byte[29];
                // Enable byte 0x21 and period 0x2710 = 10000 in the board's reply are what the
                // fast set must carry over.
                reply[0] = 0x21;
                reply[25] = 0x10; reply[26] = 0x27;
                b.StandIn.SetReply(0xCB, 0, Ex(0, reply));
                var fast = new uint[] { 0, 0, 0, 0, 0, 0x0102 };
                // The last request has 0 in byte 3, not the 1 of the fast form; duty 5 = 0x0102
                // goes as 02 01 at payload 21.
                Assert.True(b.Device.SetPWMOutputsFast(ref fast));
                Assert.Equal(new byte[] { 0xCB, 1, 0, 0, 0 }, Header(b.Last));
                var p = Payload(b.Last, 29);
                Assert.Equal(0x21, p[0]);
                Assert.Equal(new byte[] { 0x02, 0x01, 0, 0 }, p.Skip(21).Take(4));
                Assert.Equal(new byte[] { 0x10, 0x27, 0, 0 }, p.Skip(25).Take(4));
                Assert.Equal(12000000, b.Device.GetPWMFrequency());
            }
        }

        [Fact]
        public void J12_Rules_BadLengthsAndLedCountsAreRefusedUnsent()
        {
            using (var b = new Board())
            {
                // Both PWM calls need six channels and six duties, so five of each, or six
                // channels with five duties, are refused.
                var channels = new bool[5];
                uint period = 100;
                var duty = new uint[5];
                RefusedUnsent(b, () => b.Device.SetPWMOutputs(ref channels, ref period, ref duty));
                var six = new bool[6];
                RefusedUnsent(b, () => b.Device.SetPWMOutputs(ref six, ref period, ref duty));
                RefusedUnsent(b, () => b.Device.GetPWMOutputs(ref six, ref period, ref duty));
                // This LED send of a 19-entry array is refused before anything is recorded.
                RefusedUnsent(b, () => b.Device.WS2812_SendLEDdata(new uint[19], 0, 0, 19));
            }
        }

        [Fact]
        public void J13_Encoders_SettingsMappingsValuesAndFastEncoders()
        {
            using (var b = new Board())
            {
                // The byte form sends the option in request byte 3 and the two channel pins in
                // bytes 4 and 5, as given.
                Assert.True(b.Device.SetEncoderSettings(4, 0xC0, 11, 12));
                Assert.Equal(new byte[] { 0x11, 4, 0xC0, 11, 12 }, Header(b.Last));

                b.StandIn.ClearReceived();
                // The bool form sends three requests in order: settings (0x11), dir-A mapping
                // (0x12) and dir-B mapping (0x13), each with the encoder in byte 2; with one key
                // per direction, the key goes in byte 4 and 0 in byte 5.
                Assert.True(b.Device.SetEncoderSettings(5, true, 13, 14, (byte)21, (byte)22));
                Assert.Equal(new[] { new byte[] { 0x11, 5, 0xA1, 13, 14 }, new byte[] { 0x12, 5, 0, 21, 0 }, new byte[] { 0x13, 5, 0, 22, 0 } },
                    b.StandIn.Requests.Select(Header));
                b.StandIn.ClearReceived();
                // The eight-argument form sends key and modifier pairs (4, 2) and (5, 1) in bytes
                // 4 and 5 of the mapping requests.
                Assert.True(b.Device.SetEncoderSettings(6, false, 15, 16, 0x04, 0x02, 0x05, 0x01));
                Assert.Equal(new[] { new byte[] { 0x11, 6, 0x50, 15, 16 }, new byte[] { 0x12, 6, 0, 4, 2 }, new byte[] { 0x13, 6, 0, 5, 1 } },
                    b.StandIn.Requests.Select(Header));
                // Dir A takes code and modifier in bytes 4 and 5; the one-key dir-B call leaves
                // byte 5 at 0.
                Assert.True(b.Device.SetEncoderKeyMappingDirA(7, 0x1E, 0x04));
                Assert.Equal(new byte[] { 0x12, 7, 0, 0x1E, 0x04 }, Header(b.Last));
                Assert.True(b.Device.SetEncoderKeyMappingDirB(7, 9));
                Assert.Equal(new byte[] { 0x13, 7, 0, 9, 0 }, Header(b.Last));

                // Reply byte 2 is the status, then option, pin A and pin B in bytes 3..5.
                b.StandIn.SetReply(0x16, new byte[] { 0, 0x80, 31, 32 });
                byte option = 0, pinA = 0, pinB = 0;
                Assert.True(b.Device.GetEncoderSettings(8, ref option, ref pinA, ref pinB));
                Assert.Equal(new byte[] { 0x16, 8, 0, 0, 0 }, Header(b.Last));
                Assert.Equal(new byte[] { 0x80, 31, 32 }, new[] { option, pinA, pinB });
                // For the key-mapping reads reply byte 3 (0x99) is skipped, and code and modifier
                // come from bytes 4 and 5; the same ref variables are reused for both directions.
                b.StandIn.SetReply(0x17, new byte[] { 0, 0x99, 0x1F, 0x02 });
                b.StandIn.SetReply(0x18, new byte[] { 0, 0x99, 0x20, 0x08 });
                byte code = 0, modifier = 0;
                Assert.True(b.Device.GetEncoderKeyMappingDirA(8, ref code, ref modifier));
                Assert.Equal(new byte[] { 0x1F, 0x02 }, new[] { code, modifier });
                Assert.True(b.Device.GetEncoderKeyMappingDirB(8, ref code, ref modifier));
                Assert.Equal(new byte[] { 0x20, 0x08 }, new[] { code, modifier });

                // Status in reply byte 2, the 8-bit encoder value in byte 3.
                b.StandIn.SetReply(0x19, new byte[] { 0, 0xB7 });
                byte value = 0;
                Assert.True(b.Device.GetEncoderValue(9, ref value));
                Assert.Equal(0xB7, value);
                Assert.Equal(new byte[] { 0x19, 9, 0, 0, 0 }, Header(b.Last));
                Assert.True(b.Device.ResetEncoderValue(9));
                Assert.Equal(new byte[] { 0x1A, 9, 0, 0, 0 }, Header(b.Last));

                // RAW values: 13 little-endian ints a block; block 0 = encoders 0..12, 1 = 13..25.
                var block0 = new byte[52];
                var block1 = new byte[52];
                // Encoder i of a block sits at offset 4 * i: -1 is encoder 0, offset 48 is encoder
                // 12 of block 0 and 25 of block 1, and offset 8 of block 1 is encoder 13 + 2 = 15.
                BitConverter.GetBytes(-1).CopyTo(block0, 0);
                BitConverter.GetBytes(0x01020304).CopyTo(block0, 48);
                BitConverter.GetBytes(-123456).CopyTo(block1, 8);
                BitConverter.GetBytes(0x7A000001).CopyTo(block1, 48);
                b.StandIn.SetReply(0xCD, 0x00, Ex(0, block0));
                b.StandIn.SetReply(0xCD, 0x01, Ex(0, block1));
                int raw = 0;
                // Single reads pick the block from the encoder number: 12 comes from subtype 0,
                // and 15 from subtype 1, which is the last request sent.
                Assert.True(b.Device.GetEncoderRAWValue(12, ref raw));
                Assert.Equal(0x01020304, raw);
                Assert.True(b.Device.GetEncoderRAWValue(15, ref raw));
                Assert.Equal(-123456, raw);
                Assert.Equal(new byte[] { 0xCD, 1, 0, 0, 0 }, Header(b.Last));
                var raws = new int[13];
                Assert.True(b.Device.GetEncoders1_13_RAWValue(ref raws));
                Assert.Equal(-1, raws[0]);
                Assert.Equal(0x01020304, raws[12]);
                raws = new int[13];
                Assert.True(b.Device.GetEncoders14_26_RAWValue(ref raws));
                Assert.Equal(-123456, raws[2]);
                Assert.Equal(0x7A000001, raws[12]);
                raws = new int[12];
                // The 12-value variant leaves out encoder 25, the 13th slot of block 1.
                Assert.True(b.Device.GetEncoders14_25_RAWValue(ref raws));
                Assert.Equal(-123456, raws[2]);

                var set13 = new int[13];
                set13[0] = -2;
                set13[12] = 0x0A0B0C0D;
                // Block 0 is written with subtype 0x0A as 13 little-endian ints from payload byte
                // 0: -2 as FE FF FF FF, the 13th at payload 48.
                Assert.True(b.Device.SetEncoders1_13_RAWValue(ref set13));
                Assert.Equal(new byte[] { 0xCD, 0x0A, 0, 0, 0 }, Header(b.Last));
                Assert.Equal(new byte[] { 0xFE, 0xFF, 0xFF, 0xFF }, Payload(b.Last, 4));
                Assert.Equal(new byte[] { 0x0D, 0x0C, 0x0B, 0x0A }, Payload(b.Last, 52).Skip(48));
                var set12 = new int[12];
                set12[11] = 0x55;
                // Block 1 is written with subtype 0x0B and only 12 values; the 12th lands at
                // payload 44..47, and payload byte 48, where a 13th would start, is 0.
                Assert.True(b.Device.SetEncoders14_25_RAWValue(ref set12));
                Assert.Equal(new byte[] { 0xCD, 0x0B, 0, 0, 0 }, Header(b.Last));
                Assert.Equal(new byte[] { 0x55, 0, 0, 0, 0 }, Payload(b.Last, 49).Skip(44));

                // All settings in one request each: 25 values, then 25 more from payload byte 25.
                var options = Enumerable.Range(1, 25).Select(i => (byte)i).ToArray();
                var second = Enumerable.Range(101, 25).Select(i => (byte)i).ToArray();
                // Each set-all sends subtype 1 with its arrays joined in argument order: 25 bytes
                // for options, 50 for the pairs.
                Assert.True(b.Device.SetAllEncoderOptions(ref options));
                Assert.Equal(new byte[] { 0xC4, 1, 0, 0, 0 }, Header(b.Last));
                Assert.Equal(options, Payload(b.Last, 25));
                Assert.True(b.Device.SetAllEncoderChannelPinMappings(ref options, ref second));
                Assert.Equal(new byte[] { 0xC5, 1, 0, 0, 0 }, Header(b.Last));
                Assert.Equal(options.Concat(second), Payload(b.Last, 50));
                Assert.True(b.Device.SetAllEncoderKeyMappingsDirA(ref second, ref options));
                Assert.Equal(new byte[] { 0xC6, 1, 0, 0, 0 }, Header(b.Last));
                Assert.Equal(second.Concat(options), Payload(b.Last, 50));
                Assert.True(b.Device.SetAllEncoderKeyMappingsDirB(ref options, ref second));
                Assert.Equal(new byte[] { 0xC7, 1, 0, 0, 0 }, Header(b.Last));
                Assert.Equal(options.Concat(second), Payload(b.Last, 50));

                var both = options.Concat(second).ToArray();
                // The four get-alls all use subtype 0 and get the same 50-byte reply; the first 25
                // bytes go to the first array and the rest to the second, and GetAllEncoderOptions
                // takes only the first 25.
                foreach (byte type in new byte[] { 0xC4, 0xC5, 0xC6, 0xC7 })
                    b.StandIn.SetReply(type, 0, Ex(0, both));
                byte[] gotA = new byte[25], gotB = new byte[25];
                Assert.True(b.Device.GetAllEncoderOptions(ref gotA));
                Assert.Equal(new byte[] { 0xC4, 0, 0, 0, 0 }, Header(b.Last));
                Assert.Equal(options, gotA);
                Assert.True(b.Device.GetAllEncoderChannelPinMappings(ref gotA, ref gotB));
                Assert.Equal(new[] { options, second }, new[] { gotA, gotB });
                // Fresh arrays make each check prove that the call filled them, not that the
                // previous results remained.
                gotA = new byte[25]; gotB = new byte[25];
                Assert.True(b.Device.GetAllEncoderKeyMappingsDirA(ref gotA, ref gotB));
                Assert.Equal(new[] { options, second }, new[] { gotA, gotB });
                gotA = new byte[25]; gotB = new byte[25];
                Assert.True(b.Device.GetAllEncoderKeyMappingsDirB(ref gotA, ref gotB));
                Assert.Equal(new[] { options, second }, new[] { gotA, gotB });
                Assert.Equal(0xC7, b.Last[1]);

                // Fast encoders (0xCE; 2 reads back) and ultra-fast encoders (0x1C; 0xFF reads back).
                Assert.True(b.Device.SetFastEncodersStatusWOptions(1, 3));
                // The set puts 1 and 3 in request bytes 2 and 3; the get sends 2 in byte 2 and
                // reads status and extra from reply bytes 2 and 3, so a 1 there is data, not a
                // failure.
                Assert.Equal(new byte[] { 0xCE, 1, 3, 0, 0 }, Header(b.Last));
                b.StandIn.SetReply(0xCE, new byte[] { 0x01, 0x02 });
                byte status = 0, extra = 0;
                Assert.True(b.Device.GetFastEncodersStatusWOptions(ref status, ref extra));
                Assert.Equal(new byte[] { 0xCE, 2, 0, 0, 0 }, Header(b.Last));
                Assert.Equal(new byte[] { 1, 2 }, new[] { status, extra });

                // The first two values go in request bytes 2 and 3 and the last in byte 4; 0x0A0B
                // goes as a 4-byte little-endian value from payload byte 0.
                Assert.True(b.Device.SetUltraFastEncodersSettings(1, 0x12, 0x0A0B, 1));
                Assert.Equal(new byte[] { 0x1C, 1, 0x12, 1, 0 }, Header(b.Last));
                Assert.Equal(new byte[] { 0x0B, 0x0A, 0, 0 }, Payload(b.Last, 4));
                // Enabled 1 and settings 0x16 sit both in reply bytes 2 and 3 (set just below) and
                // at payload 4 and 5; 0x09, 0x01 at payload 0 and 1 read little-endian as 0x109
                // for the three-argument get.
                var ultra = Ex(0, 0x09, 0x01, 0, 0, 0x01, 0x16);
                ultra[0] = 0x01;
                ultra[1] = 0x16;
                b.StandIn.SetReply(0x1C, ultra);
                byte enabled = 0, settings = 0;
                int lot = 0;
                Assert.True(b.Device.GetUltraFastEncodersSettings(ref enabled, ref settings));
                Assert.Equal(new byte[] { 0x1C, 0xFF, 0, 0, 0 }, Header(b.Last));
                Assert.Equal(new byte[] { 1, 0x16 }, new[] { enabled, settings });
                // Zeroed again, so the three-argument overload must fill enabled and settings
                // itself.
                enabled = settings = 0;
                Assert.True(b.Device.GetUltraFastEncodersSettings(ref enabled, ref settings, ref lot));
                Assert.Equal(0x109, lot);
                Assert.Equal(new byte[] { 1, 0x16 }, new[] { enabled, settings });
            }
        }

        [Fact]
        public void J13_Rules_AnOutOfRangeEncoderIsRefusedUnsent_AndABoardRejectionFails()
        {
            using (var b = new Board())
            {
                int raw = 0;
                // The two 13-value blocks hold encoders 0..25, so 26 is refused before sending.
                RefusedUnsent(b, () => b.Device.GetEncoderRAWValue(26, ref raw));

                b.StandIn.SetReply(0x11, new byte[] { 0x01 });
                Assert.False(b.Device.SetEncoderSettings(4, 0x80, 1, 2));
                // Status 0xFF fails the read and leaves option at its old value 7.
                b.StandIn.SetReply(0x16, new byte[] { 0xFF, 0x80, 31, 32 });
                byte option = 7, pinA = 7, pinB = 7;
                Assert.False(b.Device.GetEncoderSettings(4, ref option, ref pinA, ref pinB));
                Assert.Equal(7, option);
            }
        }
    }
}
