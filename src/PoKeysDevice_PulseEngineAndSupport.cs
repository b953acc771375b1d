/*
 * Wraps the PoKeys pulse-engine, MPG jog and OEM-parameter commands as 64-byte request/response
 * exchanges through SendRequestEx or SendRequestExFull, and decides which features the connected
 * device supports. Each COM_ method takes a pointer to unmanaged memory, copies the structure into
 * a managed sPoKeysPE (and slot buffer), calls the matching PE_ method, then writes the updated
 * structure back to the same pointer. The PE_ methods put fields into the request at fixed byte
 * offsets and read results back from fixed offsets of the response. CheckSupport and GetPinCount
 * both key off GetDeviceType, and CheckSupport also consults firmware and bootloader state.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PoKeysDevice_DLL
{
    public partial class PoKeysDevice : IPoKeysDevice
    {
        /// <summary>
        /// Serializes a point into exactly 12 bytes by marshaling it through a temporary unmanaged
        /// block, so the bytes follow the struct's marshaled layout rather than its managed one.
        /// The callers place these 12 bytes back to back at offsets 0, 12 and 24, so the layout
        /// must marshal to exactly 12 bytes. A larger struct would be cut off at 12 bytes, and a
        /// smaller one would overrun the copy.
        /// </summary>
        private byte[] Point3DtoByteArray(s3DPointf pt)
        {
            byte[] array = new byte[12];
            IntPtr ptr = Marshal.AllocHGlobal(12);
            Marshal.StructureToPtr(pt, ptr, true);
            Marshal.Copy(ptr, array, 0, 12);
            // The block is freed before returning, and the managed array holds the only copy of
            // the bytes.
            Marshal.FreeHGlobal(ptr);
            return array;
        }

        /// <summary>
        /// Unmanaged entry point: reads the caller's sPoKeysPE from PEstruct, sends the motion
        /// limits with PE_SetParameters, and copies the structure back so the caller's memory
        /// matches the managed copy. It returns false without touching the device when not
        /// connected or when the first copy fails.
        /// </summary>
        public virtual bool COM_PE_SetParameters(IntPtr PEstruct)
        {
            bool ret = true;

            // Checked before any marshaling, so a disconnected device leaves the caller's memory
            // unread and unchanged.
            if (!Connected())
                return false;

            sPoKeysPE PE_intern;
            try
            {
                PE_intern = (sPoKeysPE)Marshal.PtrToStructure(PEstruct, typeof(sPoKeysPE));
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 1", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            // The result is held rather than returned right away, so the structure is still
            // written back even when the device request fails.
            ret = PE_SetParameters(ref PE_intern);

            try
            {
                // If this copy-back fails, the method returns false even though the request above
                // may already have reached the device, so false does not prove the settings were
                // not applied.
                Marshal.StructureToPtr(PE_intern, PEstruct, true);
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 2", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            return ret;
        }

        /// <summary>
        /// Builds one request holding max speed, acceleration and deceleration as three scaled
        /// float points plus three homing and emergency bytes, and sends it with sub-code 0x11. The
        /// response is not read. The result only reflects whether SendRequestEx succeeded, and
        /// PEstruct is not modified.
        /// </summary>
        public virtual bool PE_SetParameters(ref sPoKeysPE PEstruct)
        {
            byte[] responseBuffer = new byte[64];
            byte[] requestBuffer = new byte[64];

            bool ret;

            s3DPointf[] PE_Parameters = new s3DPointf[3];

            PE_Parameters[0] = new s3DPointf();
            PE_Parameters[1] = new s3DPointf();
            PE_Parameters[2] = new s3DPointf();

            // Speed is sent divided by 1000, so a MaxSpeed.x of 5000 goes out as 5.0. The division
            // is done in float, so integer inputs keep their fraction: 1500 becomes 1.5.
            PE_Parameters[0].x = PEstruct.MaxSpeed.x / 1000.0f;
            PE_Parameters[0].y = PEstruct.MaxSpeed.y / 1000.0f;
            PE_Parameters[0].z = PEstruct.MaxSpeed.z / 1000.0f;
            // Acceleration and deceleration are divided by 1,000,000, so 2,000,000 goes out as 2.0
            // and 500 as 0.0005.
            PE_Parameters[1].x = PEstruct.MaxAcceleration.x / 1000000.0f;
            PE_Parameters[1].y = PEstruct.MaxAcceleration.y / 1000000.0f;
            PE_Parameters[1].z = PEstruct.MaxAcceleration.z / 1000000.0f;
            PE_Parameters[2].x = PEstruct.MaxDecceleration.x / 1000000.0f;
            PE_Parameters[2].y = PEstruct.MaxDecceleration.y / 1000000.0f;
            PE_Parameters[2].z = PEstruct.MaxDecceleration.z / 1000000.0f;

            // Request layout: bytes 0–11 speed, 12–23 acceleration, 24–35 deceleration, each 12
            // bytes from Point3DtoByteArray. Bytes 36–38 follow, and the rest of the 64 bytes stay
            // zero.
            Point3DtoByteArray(PE_Parameters[0]).CopyTo(requestBuffer, 0);
            Point3DtoByteArray(PE_Parameters[1]).CopyTo(requestBuffer, 12);
            Point3DtoByteArray(PE_Parameters[2]).CopyTo(requestBuffer, 24);
            // These three fields are copied as raw bytes with no scaling, unlike the three points
            // above.
            requestBuffer[36] = PEstruct.HomingSpeed;
            requestBuffer[37] = PEstruct.HomingReturnSpeed;
            requestBuffer[38] = PEstruct.EmergencySwitchPolarity;

            ret = this.SendRequestEx(0x80, 0x11, 0, 0, 0, ref requestBuffer, ref responseBuffer);
            
            if (ret == false)
                return false;

            return true;
        }

        /// <summary>
        /// Packs the three integer coordinates into an s3DPoint and forwards to PE_Move. Unlike the
        /// other COM_ wrappers, it does not check Connected first.
        /// </summary>
        public virtual bool COM_PE_Move(Int32 x, Int32 y, Int32 z, byte mode)
        {
            s3DPoint Point = new s3DPoint(x, y, z);
            return PE_Move(ref Point, mode);
        }

        /// <summary>
        /// Sends a target position with sub-code 05. The position bytes go at the start of the
        /// request, and mode goes in the first parameter slot of SendRequestEx rather than in the
        /// payload. The response is ignored, so true only means the exchange succeeded.
        /// referencePosition is passed by ref but is not changed here.
        /// </summary>
        public virtual bool PE_Move(ref s3DPoint referencePosition, byte mode)
        {
            byte[] responseBuffer = new byte[64];
            byte[] requestBuffer = new byte[64];

            Point3DtoByteArray(referencePosition).CopyTo(requestBuffer, 0);

            bool ret = this.SendRequestEx(0x80, 05, mode, 0, 0, ref requestBuffer, ref responseBuffer);

            if (ret == false)
                return false;

            return true;
        }

        /// <summary>
        /// Reads the caller's structure, fills in its info block from the device, and writes the
        /// whole structure back. The read before the call matters: PE_GetInfo only overwrites the
        /// four info fields, so every other field must come from the caller's memory to survive the
        /// copy-back.
        /// </summary>
        public virtual bool COM_PE_GetInfo(IntPtr PEstruct)
        {
            bool ret = true;

            if (!Connected())
                return false;

            sPoKeysPE PE_intern;
            try
            {
                PE_intern = (sPoKeysPE)Marshal.PtrToStructure(PEstruct, typeof(sPoKeysPE));
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 1", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            ret = PE_GetInfo(ref PE_intern);
            try
            {
                Marshal.StructureToPtr(PE_intern, PEstruct, true);
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 2", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            return ret;
        }

        /// <summary>
        /// Queries sub-code 0x30 and stores response bytes 0–3 as the axis count, maximum pulse
        /// frequency, buffer depth and slot timing. On failure it returns before writing, so the
        /// info fields keep their previous values.
        /// </summary>
        public virtual bool PE_GetInfo(ref sPoKeysPE PEstruct)
        {
            byte[] responseBuffer = new byte[64];
            byte[] requestBuffer = new byte[64];

            bool ret = this.SendRequestEx(0x80, 0x30, 0, 0, 0, ref requestBuffer, ref responseBuffer);      //Pulse engine basic parameters

            if (ret == false)
                return false;

            // Each field is one raw byte from the response, so each can only hold 0–255 as
            // received here.
            PEstruct.info.nrOfAxes = responseBuffer[0];
            PEstruct.info.maxPulseFrequency = responseBuffer[1];
            PEstruct.info.bufferDepth = responseBuffer[2];
            PEstruct.info.slotTiming = responseBuffer[3];

            return ret;
        }

        /// <summary>
        /// Marshals both the pulse-engine structure and a 55-slot buffer structure from unmanaged
        /// memory, runs PE_FillBuffer, then writes both back. The status fields go out through
        /// PEstruct and the accepted count through slotBuffer. Any of the four copies failing
        /// returns false at that point, and later copies are skipped.
        /// </summary>
        public virtual bool COM_PE_FillBuffer(IntPtr PEstruct, IntPtr slotBuffer)
        {
            bool ret = true;

            if (!Connected())
                return false;

            sPoKeysPE PE_intern;
            try
            {
                PE_intern = (sPoKeysPE)Marshal.PtrToStructure(PEstruct, typeof(sPoKeysPE));
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 1", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            // Read separately from PEstruct, so a fault in either pointer is reported as the same
            // copy error 1.
            sPoKeysPEbuffer55 slotBuffer_intern;

            try
            {
                slotBuffer_intern = (sPoKeysPEbuffer55)Marshal.PtrToStructure(slotBuffer, typeof(sPoKeysPEbuffer55));
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 1", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            // The result is kept so both write-backs still run after a failed request.
            ret = PE_FillBuffer(ref PE_intern, ref slotBuffer_intern);

            try
            {
                Marshal.StructureToPtr(PE_intern, PEstruct, true);
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 2", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            try
            {
                // Written back last because PE_FillBuffer stores entriesAccepted into this
                // structure, and the caller needs that count to know which slots to resend.
                Marshal.StructureToPtr(slotBuffer_intern, slotBuffer, true);
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 2", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            return ret;
        }

        /// <summary>
        /// Sends the first 55 bytes of the slot buffer with sub-code 0x35 and the newEntries count
        /// as a parameter. It then decodes the reply: the accepted count, the current position and
        /// seven status bytes. On a failed exchange it returns false before touching either
        /// structure, so the caller's previous position and states remain.
        /// </summary>
        public virtual bool PE_FillBuffer(ref sPoKeysPE PEstruct, ref sPoKeysPEbuffer55 slotBuffer)
        {
            byte[] responseBuffer = new byte[64];
            byte[] requestBuffer = new byte[64];

            bool ret;

            int j;
            // slotBuffer.buffer must have at least 55 elements, or this loop throws. Bytes 55–63
            // of the request stay zero.
            for (j = 0; j < 55; j++)
                requestBuffer[j] = slotBuffer.buffer[j];

            // newEntries tells the device how many of the 55 bytes are new. The data itself always
            // goes out as the full 55.
            ret = this.SendRequestEx(0x80, 0x35, slotBuffer.newEntries, 0, 0, ref requestBuffer, ref responseBuffer);
            if (ret == false)
                return false;

            // Response byte 0 is how many of the offered entries were taken. It can be lower than
            // newEntries, and the unaccepted ones must be sent again in a later call.
            slotBuffer.entriesAccepted = responseBuffer[0];
            byte[] temp = new byte[12];

            for (j = 0; j < 12; j++)
                temp[j] = responseBuffer[j + 1];

            // Response bytes 1–12 are copied to their own array and pinned so PtrToStructure can
            // read them as an s3DPoint at a stable address. The handle is freed right after,
            // because the resulting struct is an independent value.
            GCHandle pinnedPacket = GCHandle.Alloc(temp, GCHandleType.Pinned);
            s3DPoint Point = (s3DPoint)Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(), typeof(s3DPoint));
            pinnedPacket.Free();

            // Bytes 13–19 map in order to positive limits, negative limits, home status, engine
            // state and the x, y and z axis states.
            PEstruct.CurrentPosition = Point;
            PEstruct.LimitStatusP = responseBuffer[13];
            PEstruct.LimitStatusN = responseBuffer[14];
            PEstruct.HomeStatus = responseBuffer[15];
            PEstruct.PulseEngineState = responseBuffer[16];
            PEstruct.xAxisState = responseBuffer[17];
            PEstruct.yAxisState = responseBuffer[18];
            PEstruct.zAxisState = responseBuffer[19];

            return true;
        }

        public virtual bool PE_FillBufferBurst(ref sPoKeysPE PEstruct, ref sPoKeysPEbuffer55 slotBuffer1, ref sPoKeysPEbuffer55 slotBuffer2, ref sPoKeysPEbuffer55 slotBuffer3, ref sPoKeysPEbuffer55 slotBuffer4)
        {
            return false;
        }

        /// <summary>
        /// Unlike the pointer-based wrappers, this does not check Connected and simply returns
        /// PE_ClearBuffer's result.
        /// </summary>
        public virtual bool COM_PE_ClearBuffer()
        {
            return PE_ClearBuffer();
        }

        public virtual bool PE_StartDebug()
        {
            return true;
        }

        /// <summary>
        /// Sends sub-code 0x36 with an empty payload and returns only whether the exchange
        /// succeeded. No structure is updated.
        /// </summary>
        public virtual bool PE_ClearBuffer()
        {
            byte[] responseBuffer = new byte[64];
            byte[] requestBuffer = new byte[64];

            bool ret = this.SendRequestEx(0x80, 0x36, 0, 0, 0, ref requestBuffer, ref responseBuffer);

            return ret;
        }

        /// <summary>
        /// Round-trips the caller's structure around PE_GetFreeBufferSize so that only
        /// FreeBufferSize can change in the caller's memory.
        /// </summary>
        public virtual bool COM_PE_GetFreeBufferSize(IntPtr PEstruct)
        {
            bool ret = true;

            if (!Connected())
                return false;

            sPoKeysPE PE_intern;
            try
            {
                PE_intern = (sPoKeysPE)Marshal.PtrToStructure(PEstruct, typeof(sPoKeysPE));
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 1", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            ret = PE_GetFreeBufferSize(ref PE_intern);

            try
            {
                Marshal.StructureToPtr(PE_intern, PEstruct, true);
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 2", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            return ret;
        }

        /// <summary>
        /// Queries sub-code 0x37 and stores response byte 0 as the free buffer size.
        /// </summary>
        public virtual bool PE_GetFreeBufferSize(ref sPoKeysPE PEstruct)
        {
            byte[] responseBuffer = new byte[64];
            byte[] requestBuffer = new byte[64];

            bool ret = this.SendRequestEx(0x80, 0x37, 0, 0, 0, ref requestBuffer, ref responseBuffer);

            // Written only on success, so a failed query leaves the previous FreeBufferSize in
            // place.
            if (ret == true)
                PEstruct.FreeBufferSize = responseBuffer[0];

            return ret;
        }

        /// <summary>
        /// Reads the MPG jog state with sub-code 03 and parameter 0: an activation byte, three
        /// 32-bit multipliers and three encoder bytes. PE_SetMPGjogStatus writes the same layout
        /// back using parameter 10.
        /// </summary>
        public virtual bool PE_GetMPGjogStatus(ref sPoKeysPE PEstruct)
        {
            byte[] responseBuffer = new byte[64];
            byte[] requestBuffer = new byte[64];

            bool ret = this.SendRequestEx(0x80, 03, 0, 0, 0, ref requestBuffer, ref responseBuffer);

            if (ret == false)
                return false;

            PEstruct.MPGjogActivated = responseBuffer[0];
            // Each multiplier is rebuilt little-endian from four bytes. For example, bytes 0x10,
            // 0x27, 0x00, 0x00 give 0x2710 = 10000. A top byte of 0x80 or more lands in the sign
            // bit of the Int32, so the value comes out negative, as a signed 32-bit value should.
            PEstruct.MPGjogMultiplierX = (((Int32)responseBuffer[1]) + (((Int32)responseBuffer[2]) << 8) + (((Int32)responseBuffer[3]) << 16)
                + (((Int32)responseBuffer[4]) << 24));
            PEstruct.MPGjogMultiplierY = (((Int32)responseBuffer[5]) + (((Int32)responseBuffer[6]) << 8) + (((Int32)responseBuffer[7]) << 16)
                + (((Int32)responseBuffer[8]) << 24));
            PEstruct.MPGjogMultiplierZ = (((Int32)responseBuffer[9]) + (((Int32)responseBuffer[10]) << 8) + (((Int32)responseBuffer[11]) << 16)
                + (((Int32)responseBuffer[12]) << 24));
            // Bytes 13–15 are taken as single bytes, so these encoder fields only carry 0–255 from
            // the device.
            PEstruct.MPGaxisXencoder = responseBuffer[13];
            PEstruct.MPGaxisYencoder = responseBuffer[14];
            PEstruct.MPGaxisZencoder = responseBuffer[15];

            return true;
        }

        /// <summary>
        /// Mirrors PE_GetMPGjogStatus's layout so a structure read, changed and written back
        /// round-trips byte for byte. Parameter 10 in the call below is what tells the shared
        /// sub-code 03 to write instead of read.
        /// </summary>
        public virtual bool PE_SetMPGjogStatus(ref sPoKeysPE PEstruct)
        {
            byte[] responseBuffer = new byte[64];
            byte[] requestBuffer = new byte[64];

            requestBuffer[0] = PEstruct.MPGjogActivated;
            // The casts keep the low 8 bits of each shift. For example, 10000 (0x2710) gives bytes
            // 0x10, 0x27, 0x00, 0x00, the reverse of the read path.
            requestBuffer[1] = (byte)PEstruct.MPGjogMultiplierX;
            requestBuffer[2] = (byte)(PEstruct.MPGjogMultiplierX >> 8);
            requestBuffer[3] = (byte)(PEstruct.MPGjogMultiplierX >> 16);
            requestBuffer[4] = (byte)(PEstruct.MPGjogMultiplierX >> 24);
            requestBuffer[5] = (byte)PEstruct.MPGjogMultiplierY;
            requestBuffer[6] = (byte)(PEstruct.MPGjogMultiplierY >> 8);
            requestBuffer[7] = (byte)(PEstruct.MPGjogMultiplierY >> 16);
            requestBuffer[8] = (byte)(PEstruct.MPGjogMultiplierY >> 24);
            requestBuffer[9] = (byte)PEstruct.MPGjogMultiplierZ;
            requestBuffer[10] = (byte)(PEstruct.MPGjogMultiplierZ >> 8);
            requestBuffer[11] = (byte)(PEstruct.MPGjogMultiplierZ >> 16);
            requestBuffer[12] = (byte)(PEstruct.MPGjogMultiplierZ >> 24);
            requestBuffer[13] = PEstruct.MPGaxisXencoder;
            requestBuffer[14] = PEstruct.MPGaxisYencoder;
            requestBuffer[15] = PEstruct.MPGaxisZencoder;

            // The response is not parsed, so the structure is not refreshed from the device after
            // the write.
            bool ret = this.SendRequestEx(0x80, 03, 10, 0, 0, ref requestBuffer, ref responseBuffer);

            if (ret == false)
                return false;

            return true;
        }

        /// <summary>
        /// Reads the OEM parameter table in blocks of eight through SendRequestExFull with command
        /// 0xFD and sub-command 0. Each request asks for eight entries starting at i, and the
        /// device's reply states where the returned block actually starts and how many entries it
        /// holds. Both arrays must be large enough for any start plus count the device reports. The
        /// callers here pass 64-element arrays.
        /// </summary>
        public virtual bool OEMparams_Read(ref uint[] paramsList, ref bool[] paramStatus)
        {

            // i takes the values 0, 8, …, 56, which is eight requests covering start indices 0
            // through 63.
            for (int i = 0; i < 62; i += 8)
            {
                byte[] responseBuffer = new byte[64];
                byte[] requestBuffer = new byte[64];
                // Buffers are created fresh for each block, so no bytes from an earlier reply can
                // be mistaken for this block's data.
                bool ret = this.SendRequestExFull(0xFD, 0, (byte)i, 8, 0, ref requestBuffer, ref responseBuffer);

                if (ret == false)
                {
                    // Returns at the first failed block. Entries from blocks already read stay
                    // filled in, and later ones are untouched.
                    return false;
                }

                // The loop trusts these response fields for the target positions rather than using
                // i, so the device decides where each block lands.
                int paramStartIndex = responseBuffer[3];
                int paramNumber = responseBuffer[4];

                for (int j = 0; j < paramNumber; j++)
                {
                    // Values start at response byte 8, four bytes each, decoded by BitConverter in
                    // the machine's byte order. Entry j of a block is at byte 8 + 4·j, so entry 3
                    // comes from bytes 20–23.
                    paramsList[j + paramStartIndex] = BitConverter.ToUInt32(responseBuffer, 8 + j * 4);
                    // Byte 5 is a per-block bitmask with bit j for entry j. For example, 0x05
                    // marks entries 0 and 2 as set and the others as not set.
                    paramStatus[j + paramStartIndex] = (responseBuffer[5] & (1 << j)) > 0;
                }

            }

            return true;
        }

        /// <summary>
        /// Returns one OEM parameter by reading the whole table and picking an element. A failed
        /// read and an out-of-range index both return 0, so 0 cannot be told apart from a stored
        /// zero.
        /// </summary>
        public virtual UInt32 OEMparam_Read(UInt32 paramIndex)
        {
            // Rejects indexes 64 and up before any device traffic, matching the 64-entry arrays
            // below.
            if (paramIndex >= 64)
                return 0;

            UInt32[] paramsList = new UInt32[64];
            bool[] paramStatus = new bool[64];

            if (!OEMparams_Read(ref paramsList, ref paramStatus))
            {
                return 0;
            }

            // The status flags are read but not consulted, so an entry flagged as not set still
            // returns whatever value the device reported.
            return paramsList[paramIndex];
        }

        /// <summary>
        /// Writes one OEM parameter with sub-command 1. The value goes in the first four request
        /// bytes and the index in the first parameter slot. The response is not inspected.
        /// </summary>
        public virtual bool OEMparams_SetValue(int paramIndex, UInt32 paramValue)
        {
            byte[] responseBuffer = new byte[64];
            byte[] requestBuffer = new byte[64];

            BitConverter.GetBytes(paramValue).CopyTo(requestBuffer, 0);

            // The index is cast to byte, so only its low 8 bits reach the device. For example, 300
            // would be sent as 44, and a negative index wraps the same way.
            bool ret = this.SendRequestExFull(0xFD, 1, (byte)paramIndex, 0, 0, ref requestBuffer, ref responseBuffer);

            return ret;
        }

        /// <summary>
        /// Sub-command 2 with only the index. Like SetValue, the index is truncated to a byte and
        /// only the exchange result is returned.
        /// </summary>
        public virtual bool OEMparams_ClearValue(int paramIndex)
        {
            byte[] responseBuffer = new byte[64];
            byte[] requestBuffer = new byte[64];

            bool ret = this.SendRequestExFull(0xFD, 2, (byte)paramIndex, 0, 0, ref requestBuffer, ref responseBuffer);

            return ret;
        }

        /// <summary>
        /// Maps the device type to a set of local flags, then answers one feature request from
        /// those flags, sometimes combined with firmware checks. Types not listed in the switch
        /// leave every flag false. Each feature block either returns or falls through to the next
        /// block, and a request matched by no block returns false.
        /// </summary>
        public virtual bool CheckSupport(ePoKeysDeviceSupport request)
        {
            // The flags group device types into families. Several flags can be true at once, and
            // the feature rules below combine them.
            bool is55v2 = false;
            bool is56U = false;
            bool is57U = false;
            bool is27lin = false;
            bool is27_out = false;
            bool is57CNC = false;
            bool is56NG = false;
            bool isPoPLC = false;
            bool is57test = false;
            bool isLiniTester = false;
            bool is57CNCdb25 = false;
            bool is57Unet = false;
            bool is57Enet = false;
            bool isSerialReader = false;
            bool is15_02 = false;
            bool is57Industrial = false;
            bool is57CNCpro4x25 = false;

            // The raw type code is cast to the enum, so a code with no matching case silently
            // leaves all flags false.
            eDeviceTypes deviceType = (eDeviceTypes)GetDeviceType();
            switch (deviceType)
            {
                case eDeviceTypes.PoKeys55v1:
                case eDeviceTypes.PoKeys55v2:
                case eDeviceTypes.PoKeys55v3:
                    is55v2 = true;
                    is57Unet = true;
                    break;
                case eDeviceTypes.PoKeys56U:
                    is56U = true;
                    is57Unet = true;
                    break;
                case eDeviceTypes.PoKeys56E:
                    is56U = true;
                    is57Enet = true;
                    break;
                // This case sets is57U with is57Enet but leaves is57Unet false, so features gated
                // on is57Unet (USB, Macros, KeyRepeatDelay and so on) report unsupported for it.
                case eDeviceTypes.PoRotator:
                    is57U = true;
                    is57Unet = false;
                    is57Enet = true;
                    break;
                case eDeviceTypes.PoTLog27U:
                    is27_out = true;
                    is57Unet = true;
                    break;
                case eDeviceTypes.PoTLog27E:
                    is27_out = true;
                    is57Enet = true;
                    break;
                case eDeviceTypes.PoKeys57U:
                    is57U = true;
                    is57Unet = true;
                    break;
                case eDeviceTypes.PoKeys57Utest:
                    is57U = true;
                    is57Unet = true;
                    is57test = true;
                    break;
                case eDeviceTypes.PoKeys57Utest5x:
                    is57U = true;
                    is57Unet = true;
                    is57test = true;
                    break;
                case eDeviceTypes.LiniTesterProgrammer:
                case eDeviceTypes.LiniTesterCalibrator:
                case eDeviceTypes.LiniTesterCalibratorRGB:
                    is57U = true;
                    is57Unet = true;
                    is57test = true;
                    isLiniTester = true;
                    break;
                case eDeviceTypes.PoKeys57E:
                    is57U = true;
                    is57Enet = true;
                    break;
                case eDeviceTypes.PoKeys57Uv0:
                    is57U = true;
                    is57Unet = true;
                    break;
                case eDeviceTypes.PoKeys57Ev0:
                    is57U = true;
                    is57Enet = true;
                    break;
                case eDeviceTypes.PoKeys57CNC:
                    is57U = true;
                    is57Enet = true;
                    is57Unet = true;
                    is57CNC = true;
                    break;
                case eDeviceTypes.PoKeys57CNCpro4x25:
                    is57U = true;
                    is57Enet = true;
                    is57Unet = true;
                    is57CNCpro4x25 = true;
                    break;
                case eDeviceTypes.PoKeys57Industrial:
                    is57U = true;
                    is57Enet = true;
                    is57Unet = true;
                    is57Industrial = true;
                    break;
                case eDeviceTypes.PoKeys57CNCdb25:
                    is57U = true;
                    is57Unet = true;
                    is57CNCdb25 = true;
                    break;
                case eDeviceTypes.PoPLC57NG:
                    is57U = true;
                    is56NG = true;
                    is57Unet = true;
                    is57Enet = true;
                    break;
                case eDeviceTypes.PoPLC:
                    is27lin = true;
                    is57Unet = true;
                    is57Enet = true;
                    isPoPLC = true;
                    break;
                case eDeviceTypes.SerialReader:
                    is57Unet = true;
                    isSerialReader = true;
                    break;
                case eDeviceTypes.OEM1:
                    is57Unet = true;
                    is57Enet = true;
                    is57U = true;
                    break;
                case eDeviceTypes.X15_02_24:
                    is57Unet = false;
                    is57Enet = true;
                    is57U = true;
                    is15_02 = true;
                    break;
                case eDeviceTypes.SmartLightGateway:
                    is57U = true;
                    is57Unet = true;
                    is57Enet = true;
                    break;
            }

            // Checked after the switch but before any feature, so in bootloader mode every request
            // returns false whatever the device type.
            if (isDeviceBootloader())
                return false;

            // Example: PoKeys57U sets is57U and not is57CNCdb25 or is57test, so it returns true.
            // PoKeys57Utest sets is57test, so it returns false.
            if (request == ePoKeysDeviceSupport.UltraFastEncoders)
            {
                if (is56U || is57U)
                    if (!is57CNCdb25 && !is57test)
                        return true;
                return false;
            }

            if (request == ePoKeysDeviceSupport.SensorList)
            {
                if (is27_out)
                    return true;
                else
                    return is56U;
            }

            // Example: PoKeys57CNC sets is57U and none of the excluded flags, so it returns true.
            // PoPLC57NG sets is56NG and is rejected at the first test even though it also sets
            // is57U.
            if (request == ePoKeysDeviceSupport.LCD)
            {
                if (!is56NG)
                    if (is55v2 || is56U || is57U)
                        if (!is57CNCdb25 && !is57test && !is15_02 && !is57Industrial && !is57CNCpro4x25)
                            return true;
                return false;
            }

            // Only Ethernet variants qualify. PoKeys56U sets is56U without is57Enet and gets
            // false, while PoKeys56E gets true.
            if (request == ePoKeysDeviceSupport.WebInterface)
            {
                if (is27_out || is56U)
                    return is57Enet;

                return false;
            }

            if (request == ePoKeysDeviceSupport.WebInterfaceEx)
            {
                if (is57U)
                    if (is57Enet)
                        if (!is15_02 && !is57Industrial)
                            return true;

                return false;
            }

            // This depends on is57Enet alone, so any type with that flag qualifies, including
            // PoPLC and X15_02_24.
            if (request == ePoKeysDeviceSupport.Modbus)
            {
                if (is57Enet)
                    return true;
                return false;
            }

            if (request == ePoKeysDeviceSupport.OEMparameters)
            {
                // Requires both the is57U family and the isFirmwareNewerOrEqual check.
                // OEMparams_Read and its siblings in this file do not call this check themselves.
                if (is57U && isFirmwareNewerOrEqual(51, 24))
                    return true;
                return false;
            }

            if (request == ePoKeysDeviceSupport.VersionCheck)
            {
                if (is55v2 || is56U || is57U)
                    return is57Unet;
                return false;
            }

            if (request == ePoKeysDeviceSupport.PWM)
            {
                if (is55v2 || is56U || is57U)
                    return true;
                return isSerialReader;
            }

            if (request == ePoKeysDeviceSupport.TriggeredKeyMapping)
            {
                if (is55v2 || is56U || is57U)
                    return is57Unet;
                return false;
            }

            if (request == ePoKeysDeviceSupport.KeyRepeatDelay)
            {
                if (is55v2 || is56U || is57U)
                    return is57Unet;
                return false;
            }

            if (request == ePoKeysDeviceSupport.JoystickButtonAxisMapping)
            {
                if (is55v2 || is56U || is57U)
                    if (is57Unet && !is57CNCdb25)
                        return true;

                return false;
            }

            if (request == ePoKeysDeviceSupport.JoystickAnalogToDigitalMapping)
            {
                if (is55v2 || is56U || is57U)
                    if (is57Unet && !is57CNCdb25)
                        return true;

                return false;
            }

            // Test types pass only when the firmware check also passes, while non-test types in
            // the family pass without it. is57CNCdb25 excludes the device either way.
            if (request == ePoKeysDeviceSupport.Encoders)
            {
                if (is55v2 || is56U || is57U)
                {
                    if (!is57CNCdb25 && (!is57test || isFirmwareNewerOrEqual(53, 9)))
                        return true;
                }
                return false;
            }

            if (request == ePoKeysDeviceSupport.FastEncoders)
            {
                if (is55v2 || is56U || is57U)
                    if (!is57CNCdb25 && (!is57test || isFirmwareNewerOrEqual(53, 9)))
                        if (!is57CNCpro4x25)
                            return true;
                return false;
            }

            if (request == ePoKeysDeviceSupport.Macros)
            {
                if (is55v2 || is56U || is57U)
                    return is57Unet;
                return false;
            }

            if (request == ePoKeysDeviceSupport.MatrixKeyboard)
            {
                if (is55v2 || is56U || is57U || is27_out)
                    if (!is57CNCdb25 && !is57test)
                        if (!is57Industrial && !is57CNCpro4x25)
                            return true;
                return false;
            }

            // Stricter than MatrixKeyboard above: it also needs is57Unet, so Ethernet-only types
            // such as PoKeys57E pass MatrixKeyboard but fail here.
            if (request == ePoKeysDeviceSupport.MatrixKeyboardTriggeredMapping)
            {
                if (is55v2 || is56U || is57U)
                    if (is57Unet && !is57CNCdb25 && !is57test)
                        if (!is57Industrial)
                            if (!is57CNCpro4x25)
                                return true;
                return false;
            }

            if (request == ePoKeysDeviceSupport.PoNETMatrixKeyboard)
            {
                if (is56U || is57U || is27_out)
                    if (!is57CNCdb25)
                        if (!is57Industrial && !is57CNCpro4x25)
                            return true;
                return false;
            }

            if (request == ePoKeysDeviceSupport.ConnectionSignal)
            {
                if (is55v2 || is56U || is57U)
                    if (!is57CNCdb25 && !is57test)
                        if (!is57Industrial)
                            return true;
                return false;
            }

            if (request == ePoKeysDeviceSupport.PoNET)
            {
                if (is56U || is57U || is27_out)
                    if (!is57CNCdb25 && (!is15_02) && (!is57Industrial))
                        if (!is57CNCpro4x25)
                            return true;
                return false;
            }

            if (request == ePoKeysDeviceSupport.PoExtBus)
            {
                if (is55v2 || is56U || is57U)
                    if (!is57CNCdb25 && !is57Industrial)
                        if (!is57CNCpro4x25)
                            return true;
                return false;
            }

            // This depends only on is57CNCdb25, so an unknown device type with all flags false
            // reports analog inputs as supported.
            if (request == ePoKeysDeviceSupport.AnalogInputs)
            {
                if (!is57CNCdb25)
                    return true;
                return false;
            }

            if (request == ePoKeysDeviceSupport.AnalogFiltering)
            {
                if (!is57CNCdb25 && !is57Industrial)
                    return true;
                return false;
            }

            if (request == ePoKeysDeviceSupport.DigitalCounters)
            {
                if (is56U || is57U || is27_out)
                    if (!is57CNCdb25)
                        if (!is57test)
                            return true;
                return false;
            }

            if (request == ePoKeysDeviceSupport.InitOutputsStart)
            {
                if (is56U || is57U)
                    return true;
                return is27_out;
            }

            if (request == ePoKeysDeviceSupport.protI2C)
            {
                if (is56U || is57U || is27_out)
                    if (!is57CNCdb25 && !is15_02 && !is57Industrial)
                        if (!is57CNCpro4x25)
                            return true;
                return false;
            }

            if (request == ePoKeysDeviceSupport.prot1wire)
            {
                if (is56U || is57U)
                    if (!is57CNCdb25 && !is15_02 && !is57Industrial)
                        if (!is57CNCpro4x25)
                            return true;
                return false;
            }

            if (request == ePoKeysDeviceSupport.AdditionalOptions)
            {
                if (is56U && isFirmwareNewerOrEqual(32, 13))
                    return true;
                return is57U;
            }

            if (request == ePoKeysDeviceSupport.DigitalIOStartupValues)
            {
                if (is56U && isFirmwareNewerOrEqual(32, 44))
                    return true;
                return is57U;
            }

            // Likewise true for any type that does not set is55v2, including unknown types.
            if (request == ePoKeysDeviceSupport.LoadStatus)
            {
                return !is55v2;
            }

            if (request == ePoKeysDeviceSupport.CustomDeviceName)
            {
                if (is55v2 || is56U)
                    return true;
                return is57U;
            }

            if (request == ePoKeysDeviceSupport.PoTLog27support)
            {
                if (is56U)
                    return true;
                return is27_out;
            }

            if (request == ePoKeysDeviceSupport.MatrixLED)
            {
                if (is55v2 || is56U || is57U)
                    if (!is57CNCdb25 && !is57CNC && !is57test && !is15_02 && !is57Industrial)
                        if (!is57CNCpro4x25)
                            return true;
                return false;
            }

            if (request == ePoKeysDeviceSupport.FailSafeSettings)
            {
                if (is56U)
                    return true;
                return is57U;
            }

            if (request == ePoKeysDeviceSupport.JoystickHATswitch)
            {
                if (is56U || is57U)
                    return is57Unet;
                return false;
            }

            // Needs Ethernet plus one of three family conditions. The 56 and 27 families also have
            // to pass their own firmware checks, while is57U devices need no firmware check here.
            if (request == ePoKeysDeviceSupport.UniversalReportServer)
            {
                if (is57Enet)
                    if (is57U || (is56U && isFirmwareNewerOrEqual(32, 39)) || (is27_out && isFirmwareNewerOrEqual(64, 4)))
                        if (!is15_02 && !is57Industrial && !is57CNCpro4x25)
                            return true;
                return false;
            }

            if (request == ePoKeysDeviceSupport.Cosm)
            {
                if (is57Enet)
                    if (is57U || (is56U && isFirmwareNewerOrEqual(32, 36)) || (is27_out && isFirmwareNewerOrEqual(64, 4)))
                        if (!is15_02 && !is57Industrial && !is57CNCpro4x25)
                            return true;
                return false;
            }

            if (request == ePoKeysDeviceSupport.ConfigurableDevicePID)
            {
                if (is57Unet)
                    return is57U || (is56U && isFirmwareNewerOrEqual(32, 40));
                return false;
            }

            if (request == ePoKeysDeviceSupport.PoIL)
            {
                if (is57U)
                    return true;
                return (is56U && isFirmwareNewerOrEqual(32, 49));
            }

            if (request == ePoKeysDeviceSupport.FastUSBInterface)
            {
                if (is57Unet)
                    return is57U || (is56U && isFirmwareNewerOrEqual(32, 50));
                return false;
            }

            if (request == ePoKeysDeviceSupport.ConfigurableUSBInterfaces)
            {
                if (is57Unet && is57U)
                    return isFirmwareNewerOrEqual(50, 3);
                return false;
            }

            if (request == ePoKeysDeviceSupport.SensorFailsafeSettings)
            {
                if (is57U || (is56U && isFirmwareNewerOrEqual(32, 53)) || (is27_out && isFirmwareNewerOrEqual(64, 7)))
                    if (!is57CNCdb25)
                        if (!is57Industrial)
                            return true;
                return false;
            }

            // The LiniTester types set is57test, but isLiniTester lets them past the test
            // exclusion that blocks the other test types.
            if (request == ePoKeysDeviceSupport.PulseEnginev2)
            {
                if (is57U || (is56U && isFirmwareNewerOrEqual(32, 66)))
                    if (!is57test || isLiniTester)
                        if (!is15_02 && !is57Industrial)
                            return true;
                return false;
            }

            // This block returns only on success. Otherwise it falls through the remaining checks,
            // none of which match this request, and it ends at the final false. The extended-ID
            // fields are read directly rather than through the flags.
            if (request == ePoKeysDeviceSupport.Selectable10kPullUp)
            {
                if (deviceExtendedID && deviceExtended_HWType == 50)
                    return true;
            }

            if (request == ePoKeysDeviceSupport.MultiFunctionAnalogInput)
            {
                if (isPoPLC)
                    return true;
                return is56NG;
            }

            if (request == ePoKeysDeviceSupport.EasySensors)
            {
                if (is57U)
                    if (!is57CNCdb25)
                        if (!is15_02 && !is57Industrial)
                            return true;
                return false;
            }

            if (request == ePoKeysDeviceSupport.CustomSensorUnits)
            {
                if (is57U)
                    if (!is57CNCdb25)
                        if (is57Enet)
                            if (!is57Industrial)
                                return true;
                return false;
            }

            if (request == ePoKeysDeviceSupport.LongDeviceName)
            {
                return is57U;
            }

            if (request == ePoKeysDeviceSupport.LCDprimary)
            {
                if (is55v2 || is56U || is57U || is27lin)
                    if (!is57CNCdb25 && !is57test && !is15_02)
                        if (!is57Industrial && !is57CNCpro4x25)
                            return true;
                return false;
            }

            // Example: PoKeys57CNC sets is57U and is57CNC, so the is57U term is false and the
            // other terms are false too, giving false. PoKeys57U has no is57CNC and gets true.
            if (request == ePoKeysDeviceSupport.LCDsecondary)
            {
                if (is55v2 || is56U || (is57U && !is57CNC) || is27lin)
                    if (!is57CNCdb25 && !is57test && !is15_02)
                        if (!is57Industrial && !is57CNCpro4x25)
                            return true;
                return false;
            }

            if (request == ePoKeysDeviceSupport.USBDelayedStart)
            {
                if (is57Unet)
                {
                    if (is56U && isFirmwareNewerOrEqual(32, 52))
                        return true;
                    return is57U;
                }
                return false;
            }

            if (request == ePoKeysDeviceSupport.RTC)
            {
                if (is56U || is57U)
                    if (!is57CNCdb25)
                        if (!is15_02)
                            return true;
                return false;
            }

            if (request == ePoKeysDeviceSupport.RTC_DST)
            {
                if (is57U)
                    if (!is57CNCdb25)
                        return true;
                return false;
            }


            if (request == ePoKeysDeviceSupport.PPM_Decode)
            {
                if (is57U)
                    if (!is57CNC)
                        if (isFirmwareNewerOrEqual(49, 16))
                            if (!is57CNCdb25)
                                if (!is57test)
                                    if (!is15_02 && !is57Industrial && !is57CNCpro4x25)
                                        return true;
                return false;
            }

            if (request == ePoKeysDeviceSupport.MCS)
            {
                if (is57U)
                    if (!is57CNC)
                        if (isFirmwareNewerOrEqual(49, 23))
                            if (!is57CNCdb25 && !is57Industrial && !is57CNCpro4x25)
                            {
                                // Test types are normally excluded, but the type code is re-read
                                // so PoKeys57Utest5x can pass. SmartLightGateway does not set
                                // is57test, so it already passes the first term.
                                if (!is57test || GetDeviceType() == (int)eDeviceTypes.PoKeys57Utest5x || GetDeviceType() == (int)eDeviceTypes.SmartLightGateway)
                                    if (!is15_02)
                                        return true;
                            }
                return false;
            }

            if (request == ePoKeysDeviceSupport.SimplePulseGenerator)
            {
                if (is57U)
                    if (!is57CNC)
                        if (isFirmwareNewerOrEqual(49, 23))
                            if (!is57CNCdb25)
                                if (!is57Industrial)
                                    if (!is57CNCpro4x25)
                                        if (!is15_02)
                                            return true;
                return false;
            }

            if (request == ePoKeysDeviceSupport.PE_BacklashCompensation)
            {
                if (is57U)
                    if (isFirmwareNewerOrEqual(49, 27))
                        if (!is57test)
                            if (!is57Industrial)
                                return true;
                return false;
            }

            if (request == ePoKeysDeviceSupport.MiscUSBSettings)
            {
                if (is57Unet)
                    if ((is56U && isFirmwareNewerOrEqual(32, 60)) || (is57U && isFirmwareNewerOrEqual(49, 28)))
                        return true;
                return false;
            }

            if (request == ePoKeysDeviceSupport.PoStepInterface)
            {
                if (is57CNC)
                    if (isFirmwareNewerOrEqual(49, 44))
                        if (!is57test)
                            if (!is57Industrial && !is57CNCpro4x25)
                                return true;
                return false;
            }

            // The is55v2 family returns true at once with no firmware check. The is57U family must
            // pass the firmware check and several exclusions.
            if (request == ePoKeysDeviceSupport.DACOutput)
            {
                if (is55v2)
                    return true;

                if (is57U)
                    if (isFirmwareNewerOrEqual(49, 44))
                        if (!is57CNC)
                            if (!is57test)
                                if (!is15_02)
                                    if (!is57Industrial && !is57CNCpro4x25)
                                        return true;
                return false;
            }

            if (request == ePoKeysDeviceSupport.EstopMoveable)
            {
                if (is57U)
                    if (isFirmwareNewerOrEqual(50, 9))
                        if (!is57CNC)
                            if (!is57test)
                                if (!is57Industrial && !is57CNCpro4x25)
                                    return true;
                return false;
            }

            if (request == ePoKeysDeviceSupport.USB)
            {
                return is57Unet;
            }

            if (request == ePoKeysDeviceSupport.Ethernet)
            {
                return is57Enet;
            }
            if (request == ePoKeysDeviceSupport.PE_BackOffDistance)
            {
                return is57U && isFirmwareNewerOrEqual(50, 26);
            }
            // Compares raw type codes rather than flags, so only plain PoKeys57E and PoKeys57U can
            // qualify. Other types in the is57U family get false.
            if (request == ePoKeysDeviceSupport.WS2812)
            {
                if (GetDeviceType() == (int)eDeviceTypes.PoKeys57E || GetDeviceType() == (int)eDeviceTypes.PoKeys57U)
                    if (isFirmwareNewerOrEqual(50, 36))
                        if (!is57Industrial && !is57CNCpro4x25)
                            return true;
                return false;
            }
            if (request == ePoKeysDeviceSupport.ServerReports_v2)
            {
                // && binds tighter than ||, so this is two separate alternatives: an Ethernet
                // is57U device with its firmware check and not 15_02 or Industrial, or an Ethernet
                // is56U device with its own firmware check.
                return is57U && is57Enet && isFirmwareNewerOrEqual(51, 9) && (!is15_02) && (!is57Industrial) || is56U && is57Enet && isFirmwareNewerOrEqual(33, 69);
            }
            if (request == ePoKeysDeviceSupport.MatrixKBScanDecimation)
            {
                return is57U && isFirmwareNewerOrEqual(51, 27);
            }

            if (request == ePoKeysDeviceSupport.BinaryUDP)
            {
                return is57U && is57Enet && isFirmwareNewerOrEqual(52, 5);
            }

            if (request == ePoKeysDeviceSupport.OEMLock)
            {
                return is57CNC && isFirmwareNewerOrEqual(52, 12);
            }

            if (request == ePoKeysDeviceSupport.PoCAN)
            {
                return is57U &&  isFirmwareNewerOrEqual(53, 7);
            }

            if (request == ePoKeysDeviceSupport.InternalMotorDrivers)
            {
                return is57CNCpro4x25;
            }

            // Reached by any request that no block above returned for, including the
            // Selectable10kPullUp fall-through.
            return false;
        }

        /// <summary>
        /// Returns the pin count for the connected device type, or 0 when the type matches none of
        /// the rules. GetDeviceType is called again for each comparison, so each test reads the
        /// type afresh.
        /// </summary>
        public virtual int GetPinCount()
        {
            switch (GetDeviceType())
            {
                // OEM types are matched as switch cases, before the default branch's numeric rules
                // can give them 55.
                case (int)eDeviceTypes.PoKeys55OEM: //OEM devices
                case (int)eDeviceTypes.PoKeys56UOEM:
                case (int)eDeviceTypes.PoKeys57UOEM:
                    return 0;       //Pin count depends on application
                default:
                    // Checked before the code-range rule, so PoTLog27U reports 27 no matter what
                    // its numeric code is.
                    if (GetDeviceType() == (int)eDeviceTypes.PoTLog27U)
                        return 27;
                    // This compares the raw type code, so every other code up to 40 gets 55 pins,
                    // including codes added to the enum later. The OEM cases are matched before
                    // this rule, so they stay at 0 whatever their codes are.
                    if (GetDeviceType() <= 40)
                        return 55;
                    // These comparisons only matter for codes above 40, since any lower code has
                    // already returned 55. The same holds for the 52 and 48 cases below.
                    if (GetDeviceType() == (int)eDeviceTypes.PoKeys57Ev0)
                        return 55;
                    if (GetDeviceType() == (int)eDeviceTypes.PoKeys57Uv0)
                        return 55;
                    if (GetDeviceType() == (int)eDeviceTypes.PoKeys57Utest5x)
                        return 55;
                    if (GetDeviceType() == (int)eDeviceTypes.SmartLightGateway)
                        return 55;
                    if (GetDeviceType() == (int)eDeviceTypes.LiniTesterProgrammer)
                        return 55;
                    if (GetDeviceType() == (int)eDeviceTypes.LiniTesterCalibrator)
                        return 55;
                    // Example: PoPLC gives 52 and PoKeys57Industrial gives 48, as long as their
                    // codes are above 40.
                    if (GetDeviceType() == (int)eDeviceTypes.PoPLC)
                        return 52;
                    if (GetDeviceType() == (int)eDeviceTypes.PoKeys57CNC)
                        return 55;
                    if (GetDeviceType() == (int)eDeviceTypes.PoKeys57Industrial)
                        return 48;
                    if (GetDeviceType() == (int)eDeviceTypes.PoKeys57CNCdb25)
                        return 55;
                    break;
            }
            // Reached through the break for any type code above 40 that matches no listed type.
            return 0;
        }
    }
}
