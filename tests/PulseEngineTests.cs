/*
 * Checks the device's pulse engine v1 and v2, smart pulse generator and PoStep calls. Each block
 * registers reply payloads on the Board's StandIn with SetReply, keyed by request type and
 * sub-command, then calls one device entry. It then compares b.Last (the newest request) or
 * StandIn.Requests with expected bytes through Head and Slice, and checks the fields the device
 * decoded. Helpers pack ints, shorts and floats and place them at packet offsets, so offsets in
 * the asserts follow the packet layout. COM entries get structs in unmanaged memory from In, which
 * Out reads back and frees, so every In needs an Out or a FreeHGlobal.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using PoKeysDevice_DLL;
using Xunit;

namespace PoKeysDevice_DLL.Tests
{
    // Pulse engine v1 (request 0x80), v2 (request 0x85) and the smart pulse generator and PoStep
    // drivers (0x85 sub-commands), against the board stand-in on loopback.
    public class PulseEngineTests
    {
        // Reply bytes 2..62 as the stand-in takes them; byte 63 stays the stand-in's PEv2 check byte.
        static byte[] Reply() { return new byte[61]; }

        // Puts bytes at a packet offset of such a reply (packet byte 8 is payload byte 0).
        static byte[] At(byte[] reply, int packetOffset, params byte[] bytes)
        {
            // Packet offset 8 lands at array index 6 because the array starts at reply byte 2. An
            // offset below 2, or a run past byte 62, throws from CopyTo. Returning the same array
            // lets calls nest, as in At(At(Reply(), 8, ...), 20, ...).
            bytes.CopyTo(reply, packetOffset - 2);
            return reply;
        }

        /// <summary>
        /// Values are packed back to back in BitConverter's machine byte order, so I32(1, 2) gives
        /// eight bytes with 1 in the first four. The decoded fields below assume little-endian,
        /// e.g. 0xFE, 0xFF reading as -2.
        /// </summary>
        static byte[] I32(params int[] v) { return v.SelectMany(BitConverter.GetBytes).ToArray(); }
        static byte[] U16(params ushort[] v) { return v.SelectMany(BitConverter.GetBytes).ToArray(); }
        static byte[] F32(params float[] v) { return v.SelectMany(BitConverter.GetBytes).ToArray(); }
        /// <summary>
        /// Seq(0x41, 7) yields 0x41 through 0x47, and the byte cast wraps past 255. Slice returns
        /// fewer bytes than asked when the array is short, so an Equal fails rather than throws.
        /// </summary>
        static byte[] Seq(int first, int count) { return Enumerable.Range(first, count).Select(i => (byte)i).ToArray(); }
        static byte[] Slice(byte[] a, int offset, int count) { return a.Skip(offset).Take(count).ToArray(); }

        // Request bytes 1.. (type, sub-command or parameters).
        static void Head(byte[] request, params byte[] fromByte1) { Assert.Equal(fromByte1, Slice(request, 1, fromByte1.Length)); }

        // A struct in unmanaged memory, as a COM caller hands it in, and read back from there.
        static IntPtr In<T>(T value)
        {
            // The block is fresh, so fDeleteOld is false. Marshal.SizeOf sizes it by T's
            // marshalled layout, fixed arrays included.
            IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
            Marshal.StructureToPtr(value, p, false);
            return p;
        }

        /// <summary>
        /// Frees the block after reading it, so the pointer must not be used again. A block that
        /// never reaches Out is freed by hand, as after COM_PE_SetCurrentPosition.
        /// </summary>
        static T Out<T>(IntPtr p)
        {
            var v = (T)Marshal.PtrToStructure(p, typeof(T));
            Marshal.FreeHGlobal(p);
            return v;
        }

        [Fact]
        public void J23_PulseEngineV1_StatusParametersMovesBufferAndJog()
        {
            using (var b = new Board())
            {
                var d = b.Device;
                var s = b.StandIn;

                // Status reply: three int32 positions at packet 8..19 (1000, -2000, 300000). Nine
                // state bytes from packet 20 follow, in order limit P, limit N, home, engine
                // state, the three axis states, engine enabled and charge pump.
                s.SetReply(0x80, 0x00, At(At(Reply(), 8, I32(1000, -2000, 300000)), 20, 0x11, 0x12, 0x13, 0x04, 0x21, 0x22, 0x23, 0x31, 0x32));
                // The COM getter fills the struct through the pointer; Out then decodes it and
                // frees the memory.
                IntPtr p = In(new sPoKeysPE());
                Assert.True(d.COM_PE_GetStatus(p));
                var pe = Out<sPoKeysPE>(p);
                Head(b.Last, 0x80, 0x00);
                Assert.Equal(new[] { 1000, -2000, 300000 }, new[] { pe.CurrentPosition.x, pe.CurrentPosition.y, pe.CurrentPosition.z });
                Assert.Equal(new byte[] { 0x11, 0x12, 0x13, 0x04, 0x21, 0x22, 0x23, 0x31, 0x32 },
                    new[] { pe.LimitStatusP, pe.LimitStatusN, pe.HomeStatus, pe.PulseEngineState, pe.xAxisState, pe.yAxisState, pe.zAxisState, pe.PulseEngineEnabled, pe.ChargePumpEnabled });

                // Parameters go out as floats (speed / 1000, acceleration / 1e6) and come back scaled.
                pe.MaxSpeed = new s3DPoint(25000, 500, 0);
                pe.MaxAcceleration = new s3DPoint(2000000, 0, 250000);
                pe.MaxDecceleration = new s3DPoint(0, 4000000, 0);
                pe.HomingSpeed = 40; pe.HomingReturnSpeed = 41; pe.EmergencySwitchPolarity = 1;
                // Traced: MaxSpeed.x 25000 / 1000 = 25f and MaxAcceleration.z 250000 / 1e6 =
                // 0.25f. The nine floats fill payload 0..35 as speed, acceleration and
                // deceleration triples, and the homing and polarity bytes go to packet 44.
                Assert.True(d.PE_SetParameters(ref pe));
                Head(b.Last, 0x80, 0x11);
                Assert.Equal(F32(25f, 0.5f, 0f, 2f, 0f, 0.25f, 0f, 4f, 0f), Slice(b.Last, 8, 36));
                Assert.Equal(new byte[] { 40, 41, 1 }, Slice(b.Last, 44, 3));
                // The read reverses the scaling: 2.5f × 1000 = 2500 for MaxSpeed.x and 0.0002f ×
                // 1e6 = 200 for MaxAcceleration.x.
                s.SetReply(0x80, 0x10, At(At(Reply(), 8, F32(2.5f, 0.125f, 7f, 0.0002f, 1f, 0.25f, 2f, 0.0007f, 0f)), 44, 50, 51, 52));
                var got = new sPoKeysPE();
                Assert.True(d.PE_GetParameters(ref got));
                Assert.Equal(new[] { 2500, 125, 7000, 200, 1000000, 250000, 2000000, 700, 0 },
                    new[] { got.MaxSpeed.x, got.MaxSpeed.y, got.MaxSpeed.z, got.MaxAcceleration.x, got.MaxAcceleration.y, got.MaxAcceleration.z,
                            got.MaxDecceleration.x, got.MaxDecceleration.y, got.MaxDecceleration.z });
                Assert.Equal(new byte[] { 50, 51, 52 }, new[] { got.HomingSpeed, got.HomingReturnSpeed, got.EmergencySwitchPolarity });

                // The move puts its parameter (2) in request byte 3 and the three int32 targets at
                // payload 0.
                Assert.True(d.COM_PE_Move(10, -20, 30, 2));
                Head(b.Last, 0x80, 0x05, 2);
                Assert.Equal(I32(10, -20, 30), Slice(b.Last, 8, 12));
                // This pointer never reaches Out, so it is freed right after the call.
                p = In(new s3DPoint(7, -8, 9));
                Assert.True(d.COM_PE_SetCurrentPosition(p));
                Marshal.FreeHGlobal(p);
                Head(b.Last, 0x80, 0x01);
                Assert.Equal(I32(7, -8, 9), Slice(b.Last, 8, 12));
                // COM_PE_SetStatus sends 0xFF in the charge-pump byte, while COM_PE_SetStatuswCP
                // sends the value it is given, here 0.
                Assert.True(d.COM_PE_SetStatus(1));
                Head(b.Last, 0x80, 0x06, 1, 0xFF);
                Assert.True(d.COM_PE_SetStatuswCP(1, 0));
                Head(b.Last, 0x80, 0x06, 1, 0);
                pe.PulseEngineState = 3;
                Assert.True(d.PE_SetState(ref pe));
                Head(b.Last, 0x80, 0x02);
                Assert.Equal(3, b.Last[8]);
                Assert.True(d.COM_PE_StartHoming(1, 0, 4));
                Head(b.Last, 0x80, 0x20);
                Assert.Equal(new byte[] { 1, 0, 4 }, Slice(b.Last, 8, 3));

                // Axes and keyboard configuration, info and free buffer through the COM entries.
                s.SetReply(0x80, 0x12, At(Reply(), 8, 0x0F, 0x0E, 0x07, 0x02, 0x05));
                s.SetReply(0x80, 0x14, At(Reply(), 8, 0x01));
                s.SetReply(0x80, 0x30, At(Reply(), 8, 3, 25, 16, 10));
                s.SetReply(0x80, 0x37, At(Reply(), 8, 44));
                p = In(new sPoKeysPE());
                // All four getters write into one unmanaged struct before a single Out. All eleven
                // values surviving together shows that each call leaves the fields set by the
                // others untouched.
                Assert.True(d.COM_PE_GetAxesConfiguration(p));
                Assert.True(d.COM_PE_GetKeyboardConfiguration(p));
                Assert.True(d.COM_PE_GetInfo(p));
                Assert.True(d.COM_PE_GetFreeBufferSize(p));
                pe = Out<sPoKeysPE>(p);
                Assert.Equal(new byte[] { 0x0F, 0x0E, 0x07, 0x02, 0x05, 0x01, 3, 25, 16, 10, 44 },
                    new[] { pe.LimitConfigP, pe.LimitConfigN, pe.HomeConfig, pe.DirectionChange, pe.HomingDirectionChange, pe.kb48CNCenabled,
                            pe.info.nrOfAxes, pe.info.maxPulseFrequency, pe.info.bufferDepth, pe.info.slotTiming, pe.FreeBufferSize });
                // The struct just read is marshalled again so the setters echo the same values:
                // five configuration bytes under 0x13 and kb48CNCenabled under 0x15. This block
                // stays live until the Out after the buffer fill.
                p = In(pe);
                Assert.True(d.COM_PE_SetAxesConfiguration(p));
                Head(b.Last, 0x80, 0x13);
                Assert.Equal(new byte[] { 0x0F, 0x0E, 0x07, 0x02, 0x05 }, Slice(b.Last, 8, 5));
                Assert.True(d.COM_PE_SetKeyboardConfiguration(p));
                Head(b.Last, 0x80, 0x15);
                Assert.Equal(1, b.Last[8]);

                // Buffer: 55 slot bytes with the entry count as parameter; accepted count, position and states back.
                s.SetReply(0x80, 0x35, At(At(Reply(), 8, 6), 9, I32(5, 6, -7).Concat(Seq(0x41, 7)).ToArray()));
                // Buffer reply: accepted count 6 at packet 8, three int32 positions at 9..20, then
                // seven bytes 0x41..0x47 at 21..27 for the limit, home, engine and axis states.
                IntPtr slot = In(new sPoKeysPEbuffer55 { buffer = Seq(100, 55), newEntries = 9 });
                // newEntries (9) goes out in request byte 3 and the 55 slot bytes (100..154) as
                // payload. The accepted count comes back into the slot struct, while positions and
                // states go into the struct at p.
                Assert.True(d.COM_PE_FillBuffer(p, slot));
                Head(b.Last, 0x80, 0x35, 9);
                Assert.Equal(Seq(100, 55), Slice(b.Last, 8, 55));
                Assert.Equal(6, Out<sPoKeysPEbuffer55>(slot).entriesAccepted);
                pe = Out<sPoKeysPE>(p);
                Assert.Equal(new[] { 5, 6, -7 }, new[] { pe.CurrentPosition.x, pe.CurrentPosition.y, pe.CurrentPosition.z });
                Assert.Equal(Seq(0x41, 7), new[] { pe.LimitStatusP, pe.LimitStatusN, pe.HomeStatus, pe.PulseEngineState, pe.xAxisState, pe.yAxisState, pe.zAxisState });
                Assert.True(d.COM_PE_ClearBuffer());
                Head(b.Last, 0x80, 0x36);

                // MPG jog: read, then written back with the same layout under parameter 10.
                var mpg = At(At(At(Reply(), 8, 1), 9, I32(10000, -1, 0x01020304)), 21, 5, 6, 7);
                // MPG reply: activation byte at packet 8, three int32 multipliers at 9..20
                // (0x01020304 exposes byte order), and one encoder byte per axis at 21..23.
                s.SetReply(0x80, 0x03, mpg);
                var jog = new sPoKeysPE();
                Assert.True(d.PE_GetMPGjogStatus(ref jog));
                Head(b.Last, 0x80, 0x03, 0);
                Assert.Equal(new[] { 1, 10000, -1, 0x01020304, 5, 6, 7 },
                    new[] { jog.MPGjogActivated, jog.MPGjogMultiplierX, jog.MPGjogMultiplierY, jog.MPGjogMultiplierZ, jog.MPGaxisXencoder, jog.MPGaxisYencoder, jog.MPGaxisZencoder });
                // The write sends packet bytes 8..23 of the read unchanged (index 6 onward of
                // mpg), with 10 instead of 0 in request byte 3.
                Assert.True(d.PE_SetMPGjogStatus(ref jog));
                Head(b.Last, 0x80, 0x03, 10);
                Assert.Equal(Slice(mpg, 6, 16), Slice(b.Last, 8, 16));
            }
        }

        [Fact]
        public void J24_PulseEngineV2_StatusSetupAxesMovesOutputsBufferHomingProbingBacklashThreading()
        {
            using (var b = new Board())
            {
                var d = b.Device;
                var s = b.StandIn;

                // Status (sub 0x00): offsets of the whole reply, read through the COM entry.
                var status = At(At(At(At(Reply(), 3, 0x31, 0x32, 0x33), 8, 6, 0, 0x0A, 1, 0x41, 0x42, 0x43, 2, 1, 2, 3, 4, 5, 6, 7, 8),
                                   24, I32(11, 22, -123456, 44, 55, 66, 77, 88)), 56, 8, 25, 200, 10, 1, 0x44, 0x45);
                // In the status, bytes 3..5 hold soft-limit status, axis-enabled mask and limit
                // override, and 10 holds the engine state. Then 12..14 are limit P, limit N and
                // home, and 15 the generator type. Bytes 16..23 hold one state per axis, 24..55
                // eight int32 positions, 56..59 info, and 60..62 polarity, error and misc inputs.
                // Byte 63 is left to the StandIn.
                s.SetReply(0x85, 0x00, status);
                IntPtr p = In(new sPoKeysPEv2());
                Assert.True(d.COM_PEv2_GetStatus(p));
                var pe = Out<sPoKeysPEv2>(p);
                Head(b.Last, 0x85, 0x00);
                Assert.Equal(new byte[] { 0x31, 0x32, 0x33, 6, 1, 0x0A, 1, 0x41, 0x42, 0x43, 2, 8, 25, 200, 10, 1, 0x44, 0x45 },
                    new[] { pe.SoftLimitStatus, pe.AxisEnabledStatesMask, pe.LimitOverride, pe.PulseEngineEnabled, pe.PulseEngineActivated,
                            pe.PulseEngineState, pe.ChargePumpEnabled, pe.LimitStatusP, pe.LimitStatusN, pe.HomeStatus, pe.PulseGeneratorType,
                            pe.info.nrOfAxes, pe.info.maxPulseFrequency, pe.info.bufferDepth, pe.info.slotTiming,
                            pe.EmergencySwitchPolarity, pe.ErrorInputStatus, pe.MiscInputStatus });
                Assert.Equal(8, pe.axisState[7]);
                Assert.Equal(-123456, pe.CurrentPosition[2]);
                Assert.Equal(88, pe.CurrentPosition[7]);
                // Each COM reader issues its own status request and gets the reply registered
                // above. Axis 2 reads the int32 at packet 32, -123456, and the state is the 0x0A
                // at packet 10.
                Assert.Equal(-123456, d.COM_PEv2_GetAxisPosition(2));
                Assert.Equal(0x0A, d.COM_PEv2_GetPEState());

                // Emergency switch: additional parameters (sub 0x02) and status read, setup (0x01)
                // sent back with the new polarity, the pin written at payload 0.
                s.SetReply(0x85, 0x02, At(Reply(), 8, 33));
                Assert.True(d.PEv2_AdditionalParametersGet(ref pe));
                Assert.Equal(33, pe.EmergencySwitchPin);
                // Clearing the log makes r hold exactly the switch setup's four requests: read
                // additional parameters (0x02), read status (0x00), write setup (0x01) and write
                // additional parameters (0x02 with 1 in byte 3).
                s.ClearReceived();
                Assert.True(d.COM_PEv2_SetEmergencySwitchInput(17, 0));
                var r = s.Requests;
                Assert.Equal(new byte[] { 0x02, 0x00, 0x01, 0x02 }, r.Select(q => q[2]).ToArray());
                // The setup payload repeats status values (6, 1, 2 and the axis-enabled mask 0x32)
                // with the new polarity 0 where the status had 1.
                Assert.Equal(new byte[] { 6, 1, 2, 0, 0, 0x32 }, Slice(r[2], 8, 6));
                Head(r[3], 0x85, 0x02, 0x01);
                Assert.Equal(17, r[3][8]);

                // Axis configuration (sub 0x10 read, 0x11 write) for axis 3, through COM_PEv2_Execute.
                var axis = At(Reply(), 8, 0x0D, 0x14, 5, 6, 7, 30, 10, 2);
                At(axis, 16, F32(1500f, 0.25f, 0.5f));
                At(axis, 28, I32(-1000, 90000));
                At(axis, 36, 0xFE, 0xFF, 9, 1, 3, 4, 5, 2, 0);
                At(axis, 45, I32(0x01020304));
                At(axis, 49, 0x34, 0x12, 0x03);
                s.SetReply(0x85, 0x10, axis);
                // param1 picks the axis. It goes out in request byte 3 and selects index 3 of each
                // per-axis array, so index 2 stays 0.
                p = In(new sPoKeysPEv2 { param1 = 3 });
                Assert.True(d.COM_PEv2_Execute(p, eCOM_PEv2_Operations.GetAxisParameters));
                pe = Out<sPoKeysPEv2>(p);
                Head(b.Last, 0x85, 0x10, 3);
                Assert.Equal(new byte[] { 0x0D, 0x14, 5, 6, 7, 30, 10, 2, 9, 1, 3, 4, 5, 2, 3 },
                    new[] { pe.AxesConfig[3], pe.AxesSwitchConfig[3], pe.PinHomeSwitch[3], pe.PinLimitMSwitch[3], pe.PinLimitPSwitch[3],
                            pe.HomingSpeed[3], pe.HomingReturnSpeed[3], pe.MPGjogEncoder[3], pe.AxisEnableOutputPins[3], pe.AxisEnabledInvertMask[3],
                            pe.FilterLimitMSwitch[3], pe.FilterLimitPSwitch[3], pe.FilterHomeSwitch[3], pe.HomeAlgorithmSelection[3], pe.AxesSignalConfig[3] });
                Assert.Equal(new[] { 1500f, 0.25f, 0.5f }, new[] { pe.MaxSpeed[3], pe.MaxAcceleration[3], pe.MaxDecceleration[3] });
                Assert.Equal(new[] { -1000, 90000, 0x01020304, -2, 0x1234 },
                    new[] { pe.SoftLimitMinimum[3], pe.SoftLimitMaximum[3], pe.HomeBackOffConfig[3], pe.MPGjogMultiplier[3], pe.MPGjogDivider[3] });
                Assert.Equal(0, pe.AxesConfig[2]);
                // The write (0x11, same axis in byte 3) reproduces all 44 payload bytes of the
                // read, so both layouts match byte for byte.
                Assert.True(d.PEv2_SetAxisConfiguration(ref pe));
                Head(b.Last, 0x85, 0x11, 3);
                Assert.Equal(Slice(axis, 6, 44), Slice(b.Last, 8, 44));

                // Internal drivers (0x12 read, 0x13 write): step and current byte per driver.
                s.SetReply(0x85, 0x12, At(Reply(), 8, 0x21, 0x31, 0x22, 0x32, 0x23, 0x33, 0x24, 0x34));
                Assert.True(d.PK_PEv2_InternalDriversConfigurationGet(ref pe));
                // Step and current bytes alternate per driver, so driver 2 sits at payload 4 and
                // 5.
                Assert.Equal(0x23, pe.InternalDriverStepConfig[2]);
                Assert.Equal(0x33, pe.InternalDriverCurrentConfig[2]);
                Assert.True(d.PK_PEv2_InternalDriversConfigurationSet(ref pe));
                Head(b.Last, 0x85, 0x13);
                Assert.Equal(new byte[] { 0x21, 0x31, 0x22, 0x32, 0x23, 0x33, 0x24, 0x34 }, Slice(b.Last, 8, 8));

                // State (0x21) and positions (0x20, axis mask as parameter); the status says 6 axes.
                Assert.True(d.COM_PEv2_SetPEState(3, true));
                // The state (3) and the bool, as 1, go in request bytes 3 and 4.
                Head(b.Last, 0x85, 0x21, 3, 1);
                s.ClearReceived();
                // With 6 axes in the status, axis 2 is allowed. r[1] sends state 0, then r[2]
                // writes mask 1 << 2 = 0x04 with 777 in axis 2's int32 slot at payload 8; the
                // other slots stay 0.
                Assert.True(d.COM_PEv2_SetAxisPosition(2, 777));
                r = s.Requests;
                Head(r[1], 0x85, 0x21, 0);
                Head(r[2], 0x85, 0x20, 0x04);
                Assert.Equal(I32(0, 0, 777, 0), Slice(r[2], 8, 16));

                // Moves: a velocity move on a position-mode axis stops the engine, switches the
                // axis to velocity mode (config 5) and restarts it before the move (0x22).
                s.ClearReceived();
                // The 0x10 reply set earlier still reports 0x0D, which is replaced by 0x05 in the
                // 0x11 write. The restart carries state 3, and the move mask is 1 << 4 = 0x10 with
                // -300 in axis 4's slot at payload 16.
                Assert.True(d.COM_PEv2_MoveV(4, -300));
                r = s.Requests;
                Assert.Equal(new byte[] { 0x10, 0x21, 0x11, 0x21, 0x22 }, r.Select(q => q[2]).ToArray());
                Assert.Equal(0x05, r[2][8]);
                Assert.Equal(3, r[3][3]);
                Assert.Equal(0x10, r[4][3]);    // only axis 4 in the move mask
                Assert.Equal(-300, BitConverter.ToInt32(r[4], 8 + 16));
                // Mask 0x05 selects axes 0 and 2. Positions are int32 from payload 0, and
                // velocities are uint16 fractions of 65535 from payload 32: 1f gives 65535, and
                // 0.5f gives 32767, with the .5 dropped.
                Assert.True(d.PEv2_MovePV(0x05, new[] { 100, 0, -200, 0, 0, 0, 0, 0 }, new[] { 1f, 0, 0.5f, 0, 0, 0, 0, 0 }));
                Head(b.Last, 0x85, 0x23, 0x05);
                Assert.Equal(I32(100, 0, -200), Slice(b.Last, 8, 12));
                Assert.Equal(U16(65535, 0, 32767), Slice(b.Last, 40, 6));

                // Outputs (0x24): read relay and OC outputs from bytes 3, 4; set one OC bit.
                s.SetReply(0x85, 0x24, At(Reply(), 3, 0xA5, 0x10));
                // Reply bytes 3 and 4 carry the current relay (0xA5) and OC (0x10) outputs.
                s.ClearReceived();
                // Setting output 1 is a read then a write. The write keeps 0xA5 and sets bit 1 of
                // the OC byte: 0x10 | 0x02 = 0x12.
                Assert.True(d.COM_PEv2_SetOutput(1, true));
                r = s.Requests;
                Head(r[0], 0x85, 0x24, 0, 0, 1);
                Head(r[1], 0x85, 0x24, 0xA5, 0x12, 0);

                // Buffer (0x50): 56 bytes with entry count and engine bits; accepted count in byte 2, status after.
                pe.MotionBuffer = Seq(1, 56);
                // The fill sends newMotionBufferEntries (7) in byte 3 and 0x06, derived from
                // PulseEngineEnabled 0x36, in byte 4. The reply's byte 2 (5) becomes the accepted
                // count, and packet 10 (0x0B) the engine state.
                pe.newMotionBufferEntries = 7;
                pe.PulseEngineEnabled = 0x36;
                s.SetReply(0x85, 0x50, At(At(Reply(), 2, 5), 10, 0x0B));
                Assert.True(d.PEv2_FillBuffer(ref pe));
                Head(b.Last, 0x85, 0x50, 7, 0x06);
                Assert.Equal(Seq(1, 56), Slice(b.Last, 8, 56));
                Assert.Equal(5, pe.motionBufferEntriesAccepted);
                Assert.Equal(0x0B, pe.PulseEngineState);
                // Clearing also resets newMotionBufferEntries to 0 in the struct.
                Assert.True(d.PEv2_ClearBuffer(ref pe));
                Head(b.Last, 0x85, 0x51);
                Assert.Equal(0, pe.newMotionBufferEntries);
                Assert.True(d.PEv2_RebootEngine(ref pe));
                Head(b.Last, 0x85, 0x52);

                // Homing (0x40, 0x41) and probing (0x42, 0x43).
                pe.HomeOffsets[1] = -55;
                // Home offsets are int32 per axis from payload 0, so axis 1's -55 sits at packet
                // 12. The start mask 3 goes in byte 3.
                pe.HomingStartMaskSetup = 3;
                Assert.True(d.PEv2_StartHoming(ref pe));
                Head(b.Last, 0x85, 0x40, 3);
                Assert.Equal(-55, BitConverter.ToInt32(b.Last, 12));
                // HomeAxis builds the mask itself: 1 << 4 = 0x10.
                Assert.True(d.COM_PEv2_HomeAxis(4));
                Head(b.Last, 0x85, 0x40, 0x10);
                Assert.True(d.PEv2_FinishHoming(ref pe));
                Head(b.Last, 0x85, 0x41);
                // Probing uses the same per-axis int32 layout for maximum positions, with the
                // speed float at payload 32 followed by input pin and polarity.
                pe.ProbeMaxPosition[1] = -500;
                pe.ProbeSpeed = 0.25f;
                pe.ProbeInput = 9;
                pe.ProbeInputPolarity = 1;
                pe.ProbeStartMaskSetup = 2;
                Assert.True(d.PEv2_StartProbing(ref pe));
                Head(b.Last, 0x85, 0x42, 2);
                Assert.Equal(-500, BitConverter.ToInt32(b.Last, 12));
                Assert.Equal(F32(0.25f).Concat(new byte[] { 9, 1 }), Slice(b.Last, 40, 6));
                // Probe positions come back as int32 per axis, so axis 5's 4321 is at packet 28,
                // and the probe status at packet 40.
                s.SetReply(0x85, 0x43, At(At(Reply(), 28, I32(4321)), 40, 3));
                Assert.True(d.PEv2_FinishProbing(ref pe));
                Head(b.Last, 0x85, 0x43);
                Assert.Equal(4321, pe.ProbePosition[5]);
                Assert.Equal(3, pe.ProbeStatus);

                // Backlash (0x14 read, 0x15 write): enable and speed in bytes 3, 4, four bytes an axis, registers at 40.
                var backlash = At(At(At(Reply(), 3, 1, 50), 16, 0x2C, 0x01, 7), 44, 0xF4, 0xFF);
                // Axis 2's four bytes start at payload 8 (packet 16): uint16 width 0x012C = 300,
                // then acceleration 7. Its int16 register sits at payload 32 + 2 × 2 (packet 44),
                // where 0xF4 0xFF reads -12.
                s.SetReply(0x85, 0x14, backlash);
                pe.backlashSettings = new sPoKeysPE_BacklashCompensation[8];
                Assert.True(d.PEv2_BacklashCompensationSettings_Get(ref pe));
                Head(b.Last, 0x85, 0x14);
                Assert.Equal(new[] { 1, 50, 300, 7, -12 }, new int[] { pe.BacklashCompensationEnabled, pe.BacklashMaximumSpeed,
                    pe.backlashSettings[2].backlashWidth, pe.backlashSettings[2].backlashAcceleration, pe.backlashSettings[2].backlashRegisterCurrent });
                // The write puts enable and speed in bytes 3 and 4 and echoes the 32 per-axis
                // bytes of the read.
                Assert.True(d.PEv2_BacklashCompensationSettings_Set(ref pe));
                Head(b.Last, 0x85, 0x15, 1, 50);
                Assert.Equal(Slice(backlash, 6, 32), Slice(b.Last, 8, 32));

                // Threading: setup (0x36) by both entries, the trigger commands, status (0x35) and spindle RPM.
                Assert.True(d.PEv2_ThreadingSetup(2, 1000, 1500));
                // Payload: the first argument as a byte and three zero bytes, then the other two
                // as uint16.
                Head(b.Last, 0x85, 0x36);
                Assert.Equal(new byte[] { 2, 0, 0, 0 }.Concat(U16(1000, 1500)), Slice(b.Last, 8, 8));
                Assert.True(d.COM_PEv2_ThreadingSetup(3, 400, 60));
                Head(b.Last, 0x85, 0x36);
                Assert.Equal(new byte[] { 3, 0, 0, 0 }.Concat(U16(400, 60)), Slice(b.Last, 8, 8));
                // The five commands map in this order to consecutive sub-commands 0x30..0x34.
                var triggers = new Func<bool>[] { d.PEv2_ThreadingPrepareForTrigger, d.PEv2_ThreadingForceTriggerReady, d.PEv2_ThreadingTrigger, d.PEv2_ThreadingRelease, d.PEv2_ThreadingCancel };
                for (int i = 0; i < triggers.Length; i++)
                {
                    Assert.True(triggers[i]());
                    Head(b.Last, 0x85, (byte)(0x30 + i));
                }
                // Four flag bytes at payload 0..3, then int32 speed estimate 16384, position error
                // -7 and RPM 2400 from packet 12.
                s.SetReply(0x85, 0x35, At(At(Reply(), 8, 1, 0, 1, 1), 12, I32(16384, -7, 2400)));
                Assert.True(d.PEv2_ThreadingStatusGet(ref pe));
                Assert.Equal(new[] { 1, 0, 1, 1, 16384, -7, 2400 }, new long[] { pe.TriggerPreparing, pe.TriggerPrepared, pe.TriggerPending, pe.TriggerActive,
                    pe.SpindleSpeedEstimate, pe.SpindlePositionError, pe.SpindleRPM }.Select(v => (int)v));
                // The argument selects the figure: 2 returns the SpindleRPM field (2400), while 1
                // yields 120. Both read status 0x35 again.
                Assert.Equal(120.0, d.COM_PEv2_GetSpindleRPM(1));
                Assert.Equal(2400.0, d.COM_PEv2_GetSpindleRPM(2));
                Head(b.Last, 0x85, 0x35);

                // Encoder test mode (0x80).
                s.SetReply(0x85, 0x80, At(Reply(), 8, I32(-5, 3, 8192, 600)));
                // The reply above gives four int32 from payload 0: position, index count, last
                // rotation ticks and rotation speed.
                var enc = new sPoKeysPEv2_EncoderTestData();
                Assert.True(d.PEv2_EncoderTestModeStatusGet(ref enc));
                Head(b.Last, 0x85, 0x80);
                Assert.Equal(new[] { -5, 3, 8192, 600 }, new[] { enc.encoderPosition, enc.encoderIndexCount, enc.lastEncoderRotationTicks, enc.encoderRotationSpeed });
            }
        }

        [Fact]
        public void J24_OutOfRangeAxisOrOutput_IsRefusedBeforeSending()
        {
            using (var b = new Board())
            {
                var d = b.Device;
                b.StandIn.ClearReceived();
                // Indexes 8 and -1 fall outside 0..7 and are refused before any request is built.
                // Requests stays empty across all ten calls.
                var pe = new sPoKeysPEv2 { param1 = 8 };
                Assert.False(d.PEv2_GetAxisConfiguration(ref pe));
                Assert.False(d.PEv2_SetAxisConfiguration(ref pe));
                Assert.False(d.COM_PEv2_SetAxisOptions(8, 1, 0));
                Assert.False(d.COM_PEv2_SetAxisMotionProfile(-1, 1, 1, 1));
                Assert.False(d.COM_PEv2_MoveP(8, 0));
                Assert.False(d.COM_PEv2_MoveV(-1, 0));
                Assert.False(d.COM_PEv2_MovePV(8, 0, 1));
                Assert.False(d.COM_PEv2_SetOutput(8, true));
                Assert.False(d.COM_PEv2_HomeAxis(8));
                Assert.True(d.PEv2_SetPositions(ref pe)); // an empty axis mask: nothing to send
                Assert.Empty(b.StandIn.Requests);

                // An axis beyond the status's axis count: only the status is read.
                b.StandIn.SetReply(0x85, 0x00, At(At(Reply(), 8, 2), 24, I32(0, 0, 999)));
                // The status now reports 2 at packet 8 and 999 for axis 2. With only axes 0 and 1
                // allowed, setting fails, reading returns 0 instead of 999, and every logged
                // request is a status read.
                Assert.False(d.COM_PEv2_SetAxisPosition(2, 5));
                Assert.Equal(0, d.COM_PEv2_GetAxisPosition(2));
                Assert.All(b.StandIn.Requests, q => Head(q, 0x85, 0x00));
            }
        }

        [Fact]
        public void J24_StatusWithAWrongCheckByte_IsNotDecoded()
        {
            using (var b = new Board())
            {
                // Byte 63 = 89 never equals 90 + the request's random byte 0..254.
                var reply = new byte[62];
                // The 62 bytes cover reply bytes 2..63, so index 61 reaches the check byte.
                reply[8 - 2] = 6;
                reply[10 - 2] = 0x0A;
                reply[63 - 2] = 89;
                b.StandIn.SetReply(0x85, 0x00, reply);
                // The preset values show the effect of a failed check. The call still returns
                // true, the enabled and activated fields are zeroed, and the state keeps 0x55
                // instead of 0x0A.
                var pe = new sPoKeysPEv2 { PulseEngineEnabled = 7, PulseEngineActivated = 1, PulseEngineState = 0x55 };
                Assert.True(b.Device.PEv2_GetStatus(ref pe));
                Assert.Equal(0, pe.PulseEngineEnabled);
                Assert.Equal(0, pe.PulseEngineActivated);
                Assert.Equal(0x55, pe.PulseEngineState);
            }
        }

        [Fact]
        public void J24_RawTransfer_SendsBitReversedChunks_AndFailsWhileTheBoardRejects()
        {
            using (var b = new Board())
            {
                var d = b.Device;
                var s = b.StandIn;
                s.SetReply(0x85, 0x00, At(Reply(), 10, 0x6E)); // engine state 0x6E: ready for the load
                s.SetReply(0x85, 0x53, new byte[] { 0x01 }); // reply byte 2 = 1: chunk taken
                // 60 bytes split into a 56-byte chunk and a 4-byte chunk. Request bytes 3 and 4
                // carry each chunk's length and index.
                var data = new byte[60];
                data[0] = 0x01;
                data[57] = 0x03;
                s.ClearReceived();
                Assert.True(d.PEv2_InitSmartExternalBoard(ref data));
                var raw = s.Requests.Where(q => q[2] == 0x53).ToList();
                Assert.Equal(2, raw.Count);
                Head(raw[0], 0x85, 0x53, 56, 0);
                Head(raw[1], 0x85, 0x53, 4, 1);
                // data[0] 0x01 goes out as 0x80. data[57], the second byte of chunk 1, goes from
                // 0x03 to 0xC0.
                Assert.Equal(0x80, raw[0][8]);
                Assert.Equal(0xC0, raw[1][9]);

                // A board that never answers 1 gets four tries, then false.
                s.SetReply(0x85, 0x53, new byte[] { 0x00 });
                s.ClearReceived();
                // Four logged requests in all show that PEv2_TransferRAW retries this chunk
                // without a status read of its own.
                var pe = new sPoKeysPEv2 { MotionBuffer = new byte[56] };
                Assert.False(d.PEv2_TransferRAW(ref pe, 56, 1));
                Assert.Equal(4, s.Requests.Count);

                // An engine not in state 0x6E: nothing but the status request.
                s.SetReply(0x85, 0x00, Reply());
                // An all-zero reply leaves state 0 at packet 10, so the init stops after its
                // status check.
                s.ClearReceived();
                Assert.False(d.PEv2_InitSmartExternalBoard(ref data));
                Head(Assert.Single(s.Requests), 0x85, 0x00);
            }
        }

        [Fact]
        public void J25_SmartPulseGeneratorAndPoStepDrivers_ConfigurationStatusAndDriverSettings()
        {
            using (var b = new Board())
            {
                var d = b.Device;
                var s = b.StandIn;

                // Smart pulse generator configuration (0x60 read, 0x61 write), payload offsets.
                var cfg = At(Reply(), 8, Seq(1, 8));
                // The pulse widths occupy packet 8..15, and these writes add the int32 spindle PWM
                // period and two encoder bytes. Next come the uint16 step PWM period 0x2710 =
                // 10000 at 22 and seven single bytes at 24..30. Last come eight pulse and eight
                // tick multiplications, then eight uint16 maximum mismatch values at 47..62.
                At(cfg, 16, I32(100000));
                At(cfg, 20, 0x21, 0x22, 0x10, 0x27, 4, 5, 6, 7, 8, 9, 10);
                At(cfg, 31, Seq(0x31, 8));
                At(cfg, 39, Seq(0x41, 8));
                At(cfg, 47, U16(1000, 2000, 3000, 4000, 5000, 6000, 7000, 8000));
                s.SetReply(0x85, 0x60, cfg);
                var se = new sPoKeys_smartPE();
                Assert.True(d.PEv2_SE_GetConfiguration(ref se));
                Head(b.Last, 0x85, 0x60);
                var c = se.config;
                Assert.Equal(new[] { 8, 100000, 0x21, 0x22, 10000, 4, 5, 6, 7, 8, 9, 10, 0x31, 0x48, 8000 },
                    new[] { c.pulseWidth[7], c.spindlePWMperiod, c.encoderConfig1, c.encoderConfig2, c.stepPWMperiod, c.activatedAxesNum,
                            c.probeInputConfiguration, c.encoderDebounceFilter, c.probeDebounceFilter, c.stepGPIO, c.dirGPIO, c.stepPWM,
                            c.pulseMultiplication[0], c.tickMultiplication[7], c.maxDismatchValue[7] });
                // The write echoes all 55 payload bytes (packet 8..62) of the read.
                Assert.True(d.PEv2_SE_SetConfiguration(ref se));
                Head(b.Last, 0x85, 0x61);
                Assert.Equal(Slice(cfg, 6, 55), Slice(b.Last, 8, 55));
                // The reset mask 0x0B goes in request byte 3.
                Assert.True(d.PEv2_SE_ResetCounters(0x0B));
                Head(b.Last, 0x85, 0x62, 0x0B);

                // Status (0x63) and encoder positions (0x64).
                var st = At(Reply(), 8, 0x5A, 0x34, 0x12, 0x3C);
                // Status: mismatch byte, uint16 spindle period 0x1234 at packet 9 and input status
                // at 11. Then come int16 mismatch values from 12 (axis 5 at 22) and int32
                // positions from 28 (axis 7 at 56).
                At(st, 12 + 2 * 5, BitConverter.GetBytes((short)-300));
                At(st, 28 + 4 * 7, I32(-70000));
                s.SetReply(0x85, 0x63, st);
                // Eight int32 encoder positions from payload 0; axis 6 holds -7.
                s.SetReply(0x85, 0x64, At(Reply(), 8, I32(1, 2, 3, 4, 5, 6, -7, 8)));
                Assert.True(d.PEv2_SE_GetStatus(ref se));
                Head(b.Last, 0x85, 0x63);
                Assert.True(d.PEv2_SE_GetEncoderPosition(ref se));
                Head(b.Last, 0x85, 0x64);
                Assert.Equal(new[] { 0x5A, 0x1234, 0x3C, -300, -70000, -7 }, new[] { se.status.axisDismatchStatus, se.status.spindlePeriod,
                    se.status.inputStatus, se.status.curDismatchValue[5], se.status.curPosition[7], se.status.curEncoderPosition[6] });

                // PoStep configuration (0x70; written with 0x10 and the enable flag as parameters).
                var conf = At(At(Reply(), 4, 1), 8, Seq(0x50, 24));
                // The communication flag is at packet 4. Then each driver has three bytes from
                // packet 8 (type, I2C address, update flag), so driver 7 starts at packet 29 with
                // 0x65.
                s.SetReply(0x85, 0x70, conf);
                var ps = new sPoKeys_PoStepDriversConfig();
                Assert.True(d.PEv2_PoStep_ConfigurationGet(ref ps));
                Head(b.Last, 0x85, 0x70, 0);
                Assert.Equal(new byte[] { 1, 0x65, 0x66, 0x67 }, new[] { ps.EnablePoStepCommunication, ps.DriverType[7], ps.AddressI2C[7], ps.UpdateConfig[7] });
                Assert.True(d.PEv2_PoStep_ConfigurationSet(ref ps));
                // The read sent 0 in byte 3. The write sends 0x10 and the flag 1, and echoes the
                // 24 driver bytes.
                Head(b.Last, 0x85, 0x70, 0x10, 1);
                Assert.Equal(Slice(conf, 6, 24), Slice(b.Last, 8, 24));

                // PoStep state (0x71), six bytes a driver.
                s.SetReply(0x85, 0x71, At(Reply(), 8, Seq(0x60, 48)));
                // Driver 1's six bytes start at packet 14: 0x66..0x6B for supply voltage,
                // temperature, input, driver, fault and update counter.
                Assert.True(d.PEv2_PoStep_StatusGet(ref ps));
                Head(b.Last, 0x85, 0x71);
                Assert.Equal(Seq(0x66, 6), new[] { ps.SupplyVoltage[1], ps.Temperature[1], ps.InputStatus[1], ps.DriverStatus[1], ps.FaultStatus[1], ps.UpdateCounter[1] });

                // Driver currents (0x72) and modes (0x73), both read and written (0x10).
                var cur = At(Reply(), 8, Enumerable.Range(0, 8).SelectMany(i => U16((ushort)(1000 + i), (ushort)(500 + i), (ushort)(300 + i))).ToArray());
                // Currents are three uint16 per driver (full scale, idle, overheat). Modes are six
                // bytes per driver, ending in three zeros, so driver 3 reads 1003, 503, 303, 0x73,
                // 0x83, 0x93.
                var mode = At(Reply(), 8, Enumerable.Range(0, 8).SelectMany(i => new byte[] { (byte)(0x70 + i), (byte)(0x80 + i), (byte)(0x90 + i), 0, 0, 0 }).ToArray());
                s.SetReply(0x85, 0x72, cur);
                s.SetReply(0x85, 0x73, mode);
                Assert.True(d.PEv2_PoStep_DriverConfigurationGet(ref ps));
                Assert.Equal(new[] { 1003, 503, 303, 0x73, 0x83, 0x93 }, new int[] { ps.Current_FS[3], ps.Current_Idle[3], ps.Current_Overheat[3], ps.DriverMode[3], ps.StepMode[3], ps.TemperatureLimit[3] });
                s.ClearReceived();
                // The set issues exactly two requests, currents then modes. Each has 0x10 in byte
                // 3 and the 48 bytes read earlier.
                Assert.True(d.PEv2_PoStep_DriverConfigurationSet(ref ps));
                var r = s.Requests;
                Assert.Equal(2, r.Count);
                Head(r[0], 0x85, 0x72, 0x10);
                Assert.Equal(Slice(cur, 6, 48), Slice(r[0], 8, 48));
                Head(r[1], 0x85, 0x73, 0x10);
                Assert.Equal(Slice(mode, 6, 48), Slice(r[1], 8, 48));
            }
        }
    }
}
