using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Win32.SafeHandles;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

namespace PoKeysDevice_DLL
{
    public partial class PoKeysDevice : IPoKeysDevice
    {
        /// <summary>
        /// Returns COSM settings
        /// </summary>
        public virtual bool GetCosmSettings(ref sPoKeysCosmSettings cosm)
        {
            //prepare request and response packets
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];

            bool res;
            //time to communicate - get usual state
            res = this.SendRequestExFull(0xEF, 0x00, 0, 0, 0, ref outBuffer, ref inBuffer);
            if (res == false) return false;

            // Settings reply layout: update rate at 8, server IP at 9 to 12, feed ID at 13 to 22,
            // last result at 23.
            cosm.bCosmUpdateRate = inBuffer[8];
            cosm.bCosmServerIP = new byte[4];
            for (int i = 0; i < 4; i++)
                cosm.bCosmServerIP[i] = inBuffer[9 + i];
            cosm.bCosmFeedID = new byte[10];
            for (int i = 0; i < 10; i++)
                cosm.bCosmFeedID[i] = inBuffer[13 + i];
            cosm.bCosmLastResult = inBuffer[23];


            // The 100-byte API key arrives in two 50-byte pages, requests 0x01 and 0x02, which
            // fill indices 0 to 49 and 50 to 99.
            cosm.bCosmAPIkey = new byte[100];

            //time to communicate - get usual state
            res = this.SendRequestExFull(0xEF, 0x01, 0, 0, 0, ref outBuffer, ref inBuffer);
            // Any failed exchange returns false, with cosm already partly filled by the earlier
            // steps.
            if (res == false) return false;
            for (int i = 0; i < 50; i++)
                cosm.bCosmAPIkey[i] = inBuffer[8 + i];

            //time to communicate - get usual state
            res = this.SendRequestExFull(0xEF, 0x02, 0, 0, 0, ref outBuffer, ref inBuffer);
            if (res == false) return false;
            for (int i = 0; i < 50; i++)
                cosm.bCosmAPIkey[50 + i] = inBuffer[8 + i];

            return res;
        }

        /// <summary>
        /// Sets COSM settings
        /// </summary>
        public virtual bool SetCosmSettings(ref sPoKeysCosmSettings cosm)
        {
            //prepare request and response packets
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res;
            //prepare packet information
            outBuffer[0] = cosm.bCosmUpdateRate;

            // Only the server IP is null-checked. bCosmFeedID needs at least 10 bytes and
            // bCosmAPIkey at least 100.
            if (cosm.bCosmServerIP == null) return false;
            for (int i = 0; i < 4; i++)
                outBuffer[1 + i] = cosm.bCosmServerIP[i];
            for (int i = 0; i < 10; i++)
                outBuffer[5 + i] = cosm.bCosmFeedID[i];

            //time to communicate - set settings
            res = this.SendRequestExFull(0xEF, 0x0A, 0, 0, 0, ref outBuffer, ref inBuffer);
            // The three writes are separate requests. If a later one fails, the earlier settings
            // or key page have already been sent.
            if (res == false) return false;

            //prepare packet API key page 1
            for (int i = 0; i < 50; i++)
                outBuffer[i] = cosm.bCosmAPIkey[i];

            //time to communicate - set API key page 1
            res = this.SendRequestExFull(0xEF, 0x0B, 0, 0, 0, ref outBuffer, ref inBuffer);
            if (res == false) return false;

            //prepare packet API key page 2
            for (int i = 0; i < 50; i++)
                outBuffer[i] = cosm.bCosmAPIkey[i + 50];

            //time to communicate - set API key page 2
            res = this.SendRequestExFull(0xEF, 0x0C, 0, 0, 0, ref outBuffer, ref inBuffer);
            if (res == false) return false;

            return res;
        }

        #region Integrated PoIL

        /// <summary>
        /// COM_PoIL_Execute function is used to interract with the PoIL core.
        /// </summary>
        /// <param name="PoILstruct">Pointer to the PoIL structure</param>
        /// <param name="operation">PoIL operation</param>
        /// <returns></returns>
        public virtual bool COM_PoIL_Execute(IntPtr PoILstruct, eCOM_PoIL_Operations operation)
        {
            bool res = true;
            // This returns false before reading the unmanaged structure, so PoILstruct is left
            // untouched when not connected.
            if (!this.Connected()) return (false);
            sPoILStatus tempStatus;
            try
            {
                // The operation works on a managed copy, and its results reach the caller only
                // through the copy-back below.
                tempStatus = (sPoILStatus)Marshal.PtrToStructure(PoILstruct, typeof(sPoILStatus));
            }
            catch
            {

                // Marshalling failures are reported in a modal dialog, which blocks the calling
                // thread until it is dismissed.
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 1", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            switch (operation)
            {
                case eCOM_PoIL_Operations.GetState:
                    res = this.PoILGetState(ref tempStatus);
                    break;
                case eCOM_PoIL_Operations.SetState:
                    // The requested state is taken from the caller's CoreState field. Values above
                    // 0xFFFF lose their upper bits in the cast.
                    res = this.PoILSetCoreState(ref tempStatus, ((ushort)tempStatus.CoreState));
                    break;
                case eCOM_PoIL_Operations.ReadMemory:
                    res = this.PoILReadMemory((byte)tempStatus.MemoryType, tempStatus.MemoryAddress, tempStatus.MemoryLength, ref tempStatus.dataMemoryPage);
                    break;
                case eCOM_PoIL_Operations.WriteMemory:
                    res = this.PoILWriteMemory((byte)tempStatus.MemoryType, tempStatus.MemoryAddress, tempStatus.MemoryLength, ref tempStatus.dataMemoryPage);
                    break;
                // An unknown operation writes the structure back unchanged and returns true.
                default:
                    break;
            }
            // The copy-back runs whether or not the operation succeeded. After a failed read,
            // dataMemoryPage may hold the chunks that did arrive.
            try
            {
                // With fDeleteOld set to true, substructures referenced by the existing unmanaged
                // block are freed before it is overwritten.
                Marshal.StructureToPtr(tempStatus, PoILstruct, true);
            }
            catch
            {

                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 2", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return res;
        }


        /// <summary>
        /// Function returns the status of PoIL core
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public virtual bool PoILGetState(ref sPoILStatus status)
        {

            //prepare request and response packets
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res;
            //time to communicate - get usual state
            res = this.SendRequestExFull(0x82, 0x00, 0, 0, 0, ref outBuffer, ref inBuffer);
            if (res == false) return false;

            // Multi-byte fields are little-endian, low byte first, and bytes 16 and 58 are not
            // decoded. Among the PoIL decoders here, only this one fills the exception, debug,
            // stack size and master-enable fields.
            status.info.CodeMemorySize = (uint)inBuffer[8] + (((uint)inBuffer[9]) << 8);
            status.info.DataMemorySize = (uint)inBuffer[10] + (((uint)inBuffer[11]) << 8);
            status.info.Version = (uint)inBuffer[12];
            status.CoreState = inBuffer[13] + (((uint)inBuffer[14]) << 8);
            status.CoreDebugMode = (uint)inBuffer[15];
            status.CoreDebugBreakpoint = (uint)inBuffer[17] + (((uint)inBuffer[18]) << 8);
            status.PC = (uint)inBuffer[19] + (((uint)inBuffer[20]) << 8);
            status.STATUS = (uint)inBuffer[21];

            // W spans bytes 22 to 25, low byte first: 0x78, 0x56, 0x34, 0x12 give 0x12345678.
            status.W = (uint)(inBuffer[22] + ((uint)inBuffer[23] << 8) + ((uint)inBuffer[24] << 16) + ((uint)inBuffer[25] << 24));

            status.ExceptionPC = (uint)inBuffer[26] + (((uint)inBuffer[27]) << 8);

            status.functionStack.stackPtr = (uint)inBuffer[28] + ((uint)inBuffer[29] << 8);

            status.dataStack.stackPtr = (uint)inBuffer[30] + ((uint)inBuffer[31] << 8);

            status.ExceptionLocation = System.BitConverter.ToUInt32(inBuffer, 32);
            status.ExceptionData1 = System.BitConverter.ToUInt32(inBuffer, 36);
            status.ExceptionData2 = System.BitConverter.ToUInt32(inBuffer, 40);
            status.ExceptionData3 = System.BitConverter.ToUInt32(inBuffer, 44);
            status.ExceptionData4 = System.BitConverter.ToUInt32(inBuffer, 48);

            status.DebugIn = System.BitConverter.ToUInt16(inBuffer, 52);
            status.DebugAM = inBuffer[54];
            status.DebugDT = inBuffer[55];
            status.DebugBA = inBuffer[56];
            status.DebugBI = inBuffer[57];

            // The stack sizes are fixed values set here, not read from the reply.
            status.functionStack.stackSize = 128;
            status.dataStack.stackSize = 64;
            status.MasterEnableStatus = inBuffer[59];

            return true;
        }

        /// <summary>
        /// This function sets the desired core status
        /// </summary>
        /// <param name="status">Set state</param>
        /// <param name="state">ushort with core state</param>
        /// <returns></returns>
        public virtual bool PoILSetCoreState(ref sPoILStatus status, UInt16 state)
        {

            //prepare request and response packets
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res;
            // state goes out as two header bytes, low then high, so 0x0102 is sent as 0x02, 0x01.
            res = this.SendRequestExFull(0x82, 0x01, (byte)(state), (byte)(state >> 8), 0, ref outBuffer, ref inBuffer);
            if (res == false) return false;

            // Only reply bytes 8 to 31 are decoded. The exception, debug, stack size and
            // master-enable fields in status keep whatever they held before.
            status.info.CodeMemorySize = (uint)inBuffer[8] + (((uint)inBuffer[9]) << 8);
            status.info.DataMemorySize = (uint)inBuffer[10] + (((uint)inBuffer[11]) << 8);
            status.info.Version = (uint)inBuffer[12];
            status.CoreState = inBuffer[13] + (((uint)inBuffer[14]) << 8);
            status.CoreDebugMode = (uint)inBuffer[15];
            status.CoreDebugBreakpoint = (uint)inBuffer[17] + (((uint)inBuffer[18]) << 8);
            status.PC = (uint)inBuffer[19] + (((uint)inBuffer[20]) << 8);
            status.STATUS = (uint)inBuffer[21];

            status.W = (uint)(inBuffer[22] + ((uint)inBuffer[23] << 8) + ((uint)inBuffer[24] << 16) + ((uint)inBuffer[25] << 24));

            status.ExceptionPC = (uint)inBuffer[26] + (((uint)inBuffer[27]) << 8);

            status.functionStack.stackPtr = (uint)inBuffer[28] + ((uint)inBuffer[29] << 8);

            status.dataStack.stackPtr = (uint)inBuffer[30] + ((uint)inBuffer[31] << 8);

            return true;
        }

        /// <summary>
        /// This function resets the PoIL core
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public virtual bool PoILResetCore(ref sPoILStatus status)
        {

            //prepare request and response packets
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res;
            res = this.SendRequestExFull(0x82, 0x02, 0, 0, 0, ref outBuffer, ref inBuffer);
            if (res == false) return false;

            // This uses the same partial decoding as PoILSetCoreState, so fields beyond byte 31
            // keep their previous values.
            status.info.CodeMemorySize = (uint)inBuffer[8] + (((uint)inBuffer[9]) << 8);
            status.info.DataMemorySize = (uint)inBuffer[10] + (((uint)inBuffer[11]) << 8);
            status.info.Version = (uint)inBuffer[12];
            status.CoreState = inBuffer[13] + (((uint)inBuffer[14]) << 8);
            status.CoreDebugMode = (uint)inBuffer[15];
            status.CoreDebugBreakpoint = (uint)inBuffer[17] + (((uint)inBuffer[18]) << 8);
            status.PC = (uint)inBuffer[19] + (((uint)inBuffer[20]) << 8);
            status.STATUS = (uint)inBuffer[21];

            status.W = (uint)(inBuffer[22] + ((uint)inBuffer[23] << 8) + ((uint)inBuffer[24] << 16) + ((uint)inBuffer[25] << 24));

            status.ExceptionPC = (uint)inBuffer[26] + (((uint)inBuffer[27]) << 8);

            status.functionStack.stackPtr = (uint)inBuffer[28] + ((uint)inBuffer[29] << 8);

            status.dataStack.stackPtr = (uint)inBuffer[30] + ((uint)inBuffer[31] << 8);

            return true;
        }

        /// <summary>
        /// This function sets the debug mode
        /// </summary>
        /// <param name="status">Core status</param>
        /// <param name="debugMode">Debug mode</param>
        /// <param name="breakpoint">Breakpoint in instruction mode</param>
        /// <returns></returns>
        public virtual bool PoILSetDebugMode(ref sPoILStatus status, byte debugMode, UInt16 breakpoint)
        {

            //prepare request and response packets
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res;
            //time to communicate - set debug mode
            res = this.SendRequestExFull(0x82, 0x05, debugMode, (byte)(breakpoint), (byte)((int)breakpoint >> 8), ref outBuffer, ref inBuffer);
            if (res == false) return false;

            // This uses the same partial decoding as PoILSetCoreState. The breakpoint was sent low
            // byte first, in the last two header bytes.
            status.info.CodeMemorySize = (uint)inBuffer[8] + (((uint)inBuffer[9]) << 8);
            status.info.DataMemorySize = (uint)inBuffer[10] + (((uint)inBuffer[11]) << 8);
            status.info.Version = (uint)inBuffer[12];
            status.CoreState = inBuffer[13] + (((uint)inBuffer[14]) << 8);
            status.CoreDebugMode = (uint)inBuffer[15];
            status.CoreDebugBreakpoint = (uint)inBuffer[17] + (((uint)inBuffer[18]) << 8);
            status.PC = (uint)inBuffer[19] + (((uint)inBuffer[20]) << 8);
            status.STATUS = (uint)inBuffer[21];

            status.W = (uint)(inBuffer[22] + ((uint)inBuffer[23] << 8) + ((uint)inBuffer[24] << 16) + ((uint)inBuffer[25] << 24));

            status.ExceptionPC = (uint)inBuffer[26] + (((uint)inBuffer[27]) << 8);

            status.functionStack.stackPtr = (uint)inBuffer[28] + ((uint)inBuffer[29] << 8);

            status.dataStack.stackPtr = (uint)inBuffer[30] + ((uint)inBuffer[31] << 8);

            return true;
        }

        /// <summary>
        /// This function reads the memory blocks
        /// </summary>
        /// <param name="memoryType">Memory type</param>
        /// <param name="address">Address</param>
        /// <param name="size">Size</param>
        /// <param name="contents">Memory contents</param>
        /// <returns></returns>
        public virtual bool PoILReadMemory(byte memoryType, ushort address, uint size, ref byte[] contents)
        {

            //prepare request and response packets
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res;
            uint addr = 0;
            uint readSize = 0;
            // This reads in chunks of up to 55 bytes, with the count carried in outBuffer[0]. For
            // size = 120 the chunks are 55, 55 and 10 at offsets 0, 55 and 110. contents must hold
            // at least size bytes, and size = 0 sends nothing and returns true.
            for (uint i = 0; i < size; i += 55)
            {
                if ((i + 55) < size)
                {
                    readSize = 55;
                }
                else
                {
                    readSize = size - i;
                }
                // Only the low 16 bits of addr reach the device, so an address past 0xFFFF wraps:
                // 0xFFF0 + 55 goes out as 0x0027.
                addr = (uint)(address + i);
                outBuffer[0] = (byte)(readSize);
                //time to communicate - read memory block
                res = this.SendRequestExFull(0x82, 0x10, memoryType, (byte)(addr), (byte)(addr >> 8), ref outBuffer, ref inBuffer);
                if (res == false) return false;

                for (int j = 0; j < readSize; j++)
                    contents[i + j] = inBuffer[8 + j];
            }

            return true;
        }

        /// <summary>
        /// This function writes memory blocks
        /// </summary>
        /// <param name="memoryType">Memory type</param>
        /// <param name="address">Start address</param>
        /// <param name="size">Size</param>
        /// <param name="contents">Memory contents</param>
        /// <returns></returns>
        public virtual bool PoILWriteMemory(byte memoryType, ushort address, uint size, ref byte[] contents)
        {

            //prepare request and response packets
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res;
            uint addr = 0;
            uint writeSize = 0;
            // This writes in chunks of up to 54 bytes, because outBuffer[0] holds the count and
            // the data occupies bytes 1 to 54. For size = 120 the chunks are 54, 54 and 12. If a
            // chunk fails, the method returns false with the earlier chunks already sent.
            for (uint i = 0; i < size; i += 54)
            {
                if ((i + 54) < size)
                {
                    writeSize = 54;
                }
                else
                {
                    writeSize = size - i;
                }
                addr = (uint)(address + i);
                outBuffer[0] = (byte)(writeSize);
                for (int j = 0; j < writeSize; j++)
                    outBuffer[j + 1] = contents[i + j];
                //time to communicate - write memory block
                res = this.SendRequestExFull(0x82, 0x15, memoryType, (byte)(addr), (byte)(addr >> 8), ref outBuffer, ref inBuffer);
                if (res == false) return false;

            }
            return true;
        }

        /// <summary>
        /// This function gets time-code log
        /// </summary>
        /// <param name="log">Time-code log array</param>
        /// <param name="log_cnt">Log counter</param>
        /// <returns></returns>
        public virtual bool ReadLog(ref ushort[] log, ref int log_cnt)
        {

            //prepare request and response packets
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res;
            uint i = 0;
            // log_cnt stays 0 if any exchange fails, though entries already copied into log
            // remain.
            log_cnt = 0;
            // Each reply holds at most 27 16-bit entries, 54 bytes from offset 8. Reading
            // continues while a reply reports 27 or more and i is at most 256. The last page can
            // start at i = 256 and add 27, so log must hold at least 283 entries.
            do
            {
                res = this.SendRequestExFull(0x84, 0, 0, 0, 0, ref outBuffer, ref inBuffer);
                if (res == false) return false;
                byte read = inBuffer[2];
                // A count above 27 is clamped for copying, but the loop condition still tests the
                // raw byte.
                if (read > 27) read = 27;
                for (byte j = 0; j < read; j++)
                {
                    log[j + i] = (ushort)(inBuffer[8 + j * 2] + (inBuffer[9 + j * 2] << 8));

                }
                i += read;
            }
            while (inBuffer[2] >= 27 && i <= 256);
            log_cnt = (int)i;
            return true;
        }



        #endregion


        #region Integrated RTC

        /// <summary>
        /// This function gets PoKeys internal date and time.
        /// </summary>
        /// <param name="deviceTime">PoKeys internal time</param>
        /// <returns></returns>
        public virtual bool RTC_Get(ref System.DateTime deviceTime)
        {
            //prepare request and response packets
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res;
            //time to communicate - get usual state
            res = this.SendRequestExFull(0x83, 0x00, 0x00, 0x00, 0x00, ref outBuffer, ref inBuffer);
            if (res == false) return false;

            // Reply layout: second, minute and hour at 8 to 10, day and month at 12 and 13, year
            // little-endian at 16 and 17. Bytes 11, 14 and 15 are not used here.
            int second = inBuffer[0x08];
            int minute = inBuffer[0x09];
            int hour = inBuffer[0x0A];
            int day = inBuffer[0x0C];
            int month = inBuffer[0x0D];
            int year = inBuffer[0x10] + (inBuffer[0x11] << 8);
            // An impossible combination, such as month 0, makes the DateTime constructor throw:
            // deviceTime keeps the caller's value and the method returns false.
            try
            {
                deviceTime = new System.DateTime(year, month, day, hour, minute, second);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// This function sets internal date and time.
        /// </summary>
        /// <param name="deviceTime">PoKeys internal time</param>
        /// <returns></returns>
        public virtual bool RTC_Set(ref System.DateTime deviceTime)
        {

            //prepare request and response packets
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res;
            outBuffer[0] = (byte)deviceTime.Second;
            outBuffer[1] = (byte)deviceTime.Minute;
            outBuffer[2] = (byte)deviceTime.Hour;
            // .NET numbers Sunday as 0. Adding 6 modulo 7 makes Monday 0 and Sunday 6: Sunday
            // gives (0 + 6) % 7 = 6 and Monday gives (1 + 6) % 7 = 0.
            outBuffer[3] = (byte)(((int)deviceTime.DayOfWeek + 6) % 7);
            outBuffer[4] = (byte)(deviceTime.Day);
            outBuffer[5] = (byte)deviceTime.Month;
            // DayOfYear and Year are sent low byte first, and the byte cast keeps the low 8 bits,
            // so day 300 goes out as 44 and 1.
            outBuffer[6] = (byte)deviceTime.DayOfYear;
            outBuffer[7] = (byte)(deviceTime.DayOfYear / 256);
            outBuffer[8] = (byte)(deviceTime.Year);
            outBuffer[9] = (byte)(deviceTime.Year / 256);
            //time to communicate - set date and time
            res = this.SendRequestExFull(0x83, 0x10, 0x00, 0x00, 0x00, ref outBuffer, ref inBuffer);
            if (res == false) return false;

            return true;
        }

        /// <summary>
        /// This function gets RTC DST and UTC offset options
        /// </summary>
        /// <param name="DSTrule"></param>
        /// <param name="UTCoffset"></param>
        /// <returns></returns>
        public virtual bool RTC_GetDSTOptions(ref int DSTrule, ref int UTCoffset)
        {
            //prepare request and response packets
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res;
            //time to communicate - get usual state
            res = this.SendRequestExFull(0x83, 0x00, 0x00, 0x00, 0x00, ref outBuffer, ref inBuffer);
            if (res == false) return false;
            // This uses the same read request as RTC_Get. The DST rule and UTC offset sit at reply
            // bytes 18 and 19.
            DSTrule = inBuffer[18];
            // The offset byte is signed, so 0xFE reads as -2.
            UTCoffset = ((sbyte)inBuffer[19]);
            return true;
        }

        /// <summary>
        /// This function sets DST and UTC offset options
        /// </summary>
        /// <param name="DSTrule"></param>
        /// <param name="UTCoffset"></param>
        public virtual bool RTC_SetDSTOptions(ref int DSTrule, ref int UTCoffset)
        {

            //prepare request and response packets
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res;
            //time to communicate - set DST options
            outBuffer[10] = (byte)DSTrule;
            // These offsets follow the ten time bytes that RTC_Set fills. Both values are cut to
            // one byte. A negative offset goes out in two's complement (-2 as 0xFE), which
            // RTC_GetDSTOptions reads back as -2. A DSTrule outside 0 to 255 or a UTCoffset
            // outside -128 to 127 does not survive the round trip.
            outBuffer[11] = (byte)UTCoffset;
            res = this.SendRequestExFull(0x83, 0x11, 0x00, 0x00, 0x00, ref outBuffer, ref inBuffer);
            if (res == false) return false;

            return true;
        }
        #endregion

        #region Integrated PPM decoder

        /// <summary>
        /// This function sets PPM decoder configuration.
        /// </summary>
        /// <param name="configuration">PPM decoder configuration</param>
        /// <returns></returns>
        public virtual bool PPM_Decoder_Set(int configuration)
        {
            //prepare request and response packets
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res = false;
            res = this.SendRequestExFull(0x09, 0x10, (byte)configuration, 0x00, 0x00, ref outBuffer, ref inBuffer);
            if (res == false) return false;
            return true;
        }

        /// <summary>
        /// This function gets PPM decoder configuration
        /// </summary>
        /// <param name="configuration">PPM decoder configuration</param>
        /// <param name="channels">array of 8 PPM channel values</param>
        /// <param name="timeout">timeout for valid signal detection</param>
        /// <returns></returns>
        public virtual bool PPM_Decoder_Get(ref int configuration, ref int[] channels, ref int timeout)
        {
            //prepare request and response packets
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res = false;
            res = this.SendRequestExFull(0x09, 0x00, 0x00, 0x00, 0x00, ref outBuffer, ref inBuffer);
            if (res == false) return false;
            configuration = inBuffer[0x02];
            // timeout is read as signed and the channel values as unsigned, both 16-bit
            // little-endian. channels must already hold at least 8 entries, which are filled from
            // bytes 10 to 25.
            timeout = System.BitConverter.ToInt16(inBuffer, 0x08);
            for (int i = 0; i < 8; i++)
            {
                channels[i] = System.BitConverter.ToUInt16(inBuffer, 0x0A + i * 2);
            }
            return true;
        }

        #endregion

        #region Integrated SimplePulseGenerator

        /// <summary>
        /// This function starts signal generation on the specified pin.
        /// </summary>
        /// <param name="pinID">Which pin to use.</param>
        /// <param name="pulsePeriod">Pulse period.</param>
        /// <param name="pulseWidth">Pulse width.</param>
        /// <param name="pulseCount">Number of pulses to output.</param>
        public virtual bool SimplePulseGenerator_start(byte pinID, ushort pulsePeriod, byte pulseWidth, ushort pulseCount)
        {
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res = false;
            // Period and count are 16-bit values at offsets 8 and 10, and the width is one byte at
            // 12. The pin travels in the header.
            System.BitConverter.GetBytes(pulsePeriod).CopyTo(outBuffer, 8);
            System.BitConverter.GetBytes(pulseCount).CopyTo(outBuffer, 10);
            outBuffer[12] = pulseWidth;
            res = this.SendRequestExFull2(0x4C, 0x00, pinID, 0x00, 0x00, ref outBuffer, ref inBuffer);
            if (res == false) return false;
            return true;
        }

        /// <summary>
        /// This function stops signal generation on the specified pin.
        /// </summary>
        /// <param name="pinID">Which pin to use.</param>
        public virtual bool SimplePulseGenerator_stop(byte pinID)
        {
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res = false;
            res = this.SendRequestExFull2(0x4C, 0x01, pinID, 0x00, 0x00, ref outBuffer, ref inBuffer);
            if (res == false) return false;
            return true;
        }

        /// <summary>
        /// This function returns the status of pins for SPG.
        /// </summary>
        /// <param name="pinStatus">55 bytes of status data, one for each pin.</param>
        /// <returns></returns>
        public virtual bool SimplePulseGenerator_status(ref byte[] pinStatus)
        {
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            // pinStatus is replaced by a new 55-byte array before the request, so after a failed
            // exchange the caller gets all zeros, not its old array.
            pinStatus = new byte[55];
            bool res = false;
            res = this.SendRequestExFull2(0x4C, 0x10, 0x00, 0x00, 0x00, ref outBuffer, ref inBuffer);
            if (res == false) return false;
            Array.Copy(inBuffer, 8, pinStatus, 0, 55);
            return true;
        }

        #endregion

        #region Integrated MCS

        /// <summary>
        /// This function gets main MCS configuration and the enabled state of each channel.
        /// </summary>
        /// <param name="status">Standard MCS status structure. In this function only MCS_Enabled and ChannelEnabled parameters are used.</param>
        /// <returns></returns>
        public virtual bool MCS_StatusGet(ref sMCSstruct status)
        {
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res;
            res = this.SendRequestExFull(0x4A, 0x00, 0x00, 0x00, 0x00, ref outBuffer, ref inBuffer);
            if (res == false) return false;
            // This writes channels 0 to 54 without a length check, so status.channels must already
            // hold at least 55 entries.
            status.MCS_Enabled = inBuffer[3];
            for (int i=0; i<55; i++)
                status.channels[i].ChannelEnabled=inBuffer[8+i];
            return true;
        }

        /// <summary>
        /// This function sets main MCS configuration and the enabled state of each channel.
        /// </summary>
        public virtual bool MCS_StatusSet(ref sMCSstruct status)
        {
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res;
            if ((status.channels == null) || (status.channels.Length < 55)) return false;
            for (int i = 0; i < 55; i++)
                outBuffer[i] = status.channels[i].ChannelEnabled;

            // MCS_Enabled travels in the header. The value echoed at reply byte 3 is stored back,
            // so status reflects what the device reports.
            res = this.SendRequestExFull(0x4A, 0x01, status.MCS_Enabled, 0x00, 0x00, ref outBuffer, ref inBuffer);
            if (res == false) return false;
            status.MCS_Enabled = inBuffer[3];
            return true;
        }

        /// <summary>
        /// This function reads hardware parameters of an MCS output.
        /// </summary>
        public virtual bool MCS_ParametersGet(ref sMCSstruct status, byte channel)
        {
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res;
            // Channels are numbered 0 to 54, and higher numbers return false with no request sent.
            // The channels array itself is not checked here.
            if (channel >= 55) return false;
            res = this.SendRequestExFull(0x4A, 0x10, channel, 0x00, 0x00, ref outBuffer, ref inBuffer);
            if (res == false) return false;
            status.channels[channel].MaxVel = System.BitConverter.ToUInt32(inBuffer, 8);
            status.channels[channel].MaxAcc = System.BitConverter.ToUInt32(inBuffer, 12);
            status.channels[channel].MinPosition = System.BitConverter.ToUInt16(inBuffer, 16);
            status.channels[channel].MaxPosition = System.BitConverter.ToUInt16(inBuffer, 18);
            status.channels[channel].DefaultPosition = System.BitConverter.ToUInt16(inBuffer, 20);
            status.channels[channel].FailsafeSettings = inBuffer[22];
            return true;
        }

        /// <summary>
        /// This function writes hardware parameters of an MCS output.
        /// </summary>
        public virtual bool MCS_ParametersSet(ref sMCSstruct status, byte channel)
        {
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res;
            if (channel >= 55) return false;
            if ((status.channels == null) || (status.channels.Length <= channel)) return false;
            // Parameters are packed from offset 0: MaxVel and MaxAcc as 32-bit values, then the
            // three positions as 16-bit values at 8, 10 and 12.
            System.BitConverter.GetBytes(status.channels[channel].MaxVel).CopyTo(outBuffer, 0);
            System.BitConverter.GetBytes(status.channels[channel].MaxAcc).CopyTo(outBuffer, 4);
            System.BitConverter.GetBytes(status.channels[channel].MinPosition).CopyTo(outBuffer, 8);
            System.BitConverter.GetBytes(status.channels[channel].MaxPosition).CopyTo(outBuffer, 10);
            System.BitConverter.GetBytes(status.channels[channel].DefaultPosition).CopyTo(outBuffer, 12);
            outBuffer[14] = status.channels[channel].FailsafeSettings;
            res = this.SendRequestExFull(0x4A, 0x11, channel, 0x00, 0x00, ref outBuffer, ref inBuffer);
            if (res == false) return false;
            return true;
        }

        /// <summary>
        /// This function reads rough positions of all MCS channels.
        /// </summary>
        public virtual bool MCS_RoughPositionsGet(ref sMCSstruct status)
        {
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res;
            res = this.SendRequestExFull(0x4A, 0x20, 0x00, 0x00, 0x00, ref outBuffer, ref inBuffer);
            if (res == false) return false;
            // This has the same 55-entry requirement on status.channels as MCS_StatusGet.
            for (int i = 0; i < 55; i++)
                status.channels[i].PositionRough = inBuffer[8 + i];
            return true;
        }

        /// <summary>
        /// This function writes rough reference positions of all MCS channels.
        /// </summary>
        public virtual bool MCS_RoughPositionsSet(ref sMCSstruct status)
        {
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res;
            // This has the same 55-entry requirement on status.channels as MCS_StatusGet.
            for (int i = 0; i < 55; i++)
                outBuffer[i] = status.channels[i].ReferenceRough;
            res = this.SendRequestExFull(0x4A, 0x21, 0x00, 0x00, 0x00, ref outBuffer, ref inBuffer);
            if (res == false) return false;
            return true;
        }

        #endregion

        #region PoCAN

        /// <summary>
        /// Gets status of PoCAN.
        /// </summary>
        /// <param name="enabledStatus">PoCAN enabled status</param>
        public virtual bool CAN_PoCANEnabledGet(out byte enabledStatus)
        {
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            enabledStatus = 0x00;
            bool res;
            res = this.SendRequestExFull(0xE6, 0x00, 0x00, 0x00, 0x00, ref outBuffer, ref inBuffer);
            if (res == false) return false;
            enabledStatus = inBuffer[3];
            return true;
        }

        /// <summary>
        /// Sets status of PoCAN.
        /// </summary>
        /// <param name="enabledStatus">PoCAN enabled status</param>
        public virtual bool CAN_PoCANEnabledSet(byte enabledStatus)
        {
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res;
            res = this.SendRequestExFull(0xE6, 0x01, enabledStatus, 0x00, 0x00, ref outBuffer, ref inBuffer);
            if (res == false) return false;
            return true;
        }

        /// <summary>
        /// Configures bitrate in PoCAN.
        /// </summary>
        public virtual bool CAN_Configure(UInt32 bitrate)
        {
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res;
            System.BitConverter.GetBytes(bitrate).CopyTo(outBuffer, 0);
            res = this.SendRequestExFull(0x86, 0x01, 0x00, 0x00, 0x00, ref outBuffer, ref inBuffer);
            if (res == false) return false;
            return true;
        }

        /// <summary>
        /// Registers ID filter on PoCAN.
        /// </summary>
        public virtual bool CAN_RegisterFilter(UInt32 filterID)
        {
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res;
            System.BitConverter.GetBytes(filterID).CopyTo(outBuffer, 0);
            res = this.SendRequestExFull(0x86, 0x10, 0x00, 0x00, 0x00, ref outBuffer, ref inBuffer);
            if (res == false) return false;
            return true;
        }

        private byte[] CANmsgtoByteArray(sCANMsgstruct msg)
        {
            byte[] arr = new byte[15];
            // The 15-byte buffer assumes the marshalled size of sCANMsgstruct is 15, the same slot
            // size the receive methods copy out of replies.
            IntPtr ptr = Marshal.AllocHGlobal(15);
            Marshal.StructureToPtr(msg, ptr, true);
            Marshal.Copy(ptr, arr, 0, 15);
            Marshal.FreeHGlobal(ptr);
            return arr;
        }

        /// <summary>
        /// Sends CAN message with PoCAN
        /// </summary>
        public virtual bool CAN_SendMessage(sCANMsgstruct msg)
        {
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res;
            // Shorter data arrays are padded with zeros to 8 bytes, so marshalling always has 8
            // data bytes. Longer arrays are left as they are.
            if (msg.data.Length < 8)
            {
                byte[] newarr = new byte[8];
                Array.Copy(msg.data, newarr, msg.data.Length);
                msg.data = newarr;
            }
            this.CANmsgtoByteArray(msg).CopyTo(outBuffer, 0);
            res = this.SendRequestExFull(0x86, 0x20, 0x00, 0x00, 0x00, ref outBuffer, ref inBuffer);
            if (res == false) return false;
            return true;
        }

        /// <summary>
        /// Receives CAN message with PoCAN;
        /// </summary>
        /// <param name="msg">received data</param>
        /// <param name="bStatus">data available status</param>
        /// <returns>communication status</returns>
        public virtual bool CAN_ReceiveMessage(ref sCANMsgstruct msg, out bool bStatus)
        {
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bStatus = false;
            bool res;
            res = this.SendRequestExFull(0x86, 0x30, 0x00, 0x00, 0x00, ref outBuffer, ref inBuffer);
            if (res == false) return false;
            // Byte 3 gives the number of frames waiting, and only the first, at offset 8, is
            // decoded here. When none are waiting, msg is left as passed in.
            if (inBuffer[3] > 0)
            {
                byte[] templateArray = new byte[15];
                Array.Copy(inBuffer, 8, templateArray, 0, 15);
                // Pinning keeps the array from moving while PtrToStructure reads through its
                // address. The handle is freed right after.
                GCHandle gch = GCHandle.Alloc(templateArray, GCHandleType.Pinned);
                msg = (sCANMsgstruct)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(sCANMsgstruct));
                gch.Free();
                bStatus = true;
            }
            return true;
        }

        /// <summary>
        /// Receives CAN message queue from PoCAN; response message can contain multiple CAN frames
        /// </summary>
        /// <returns>error or received message list</returns>
        public virtual List<sCANMsgstruct> CAN_ReceiveMessage()
        {
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res;
            // CANRxQueuePtr goes out as a header byte and is replaced by reply byte 4. Each call
            // on this instance therefore continues from the position the device returned.
            res = this.SendRequestExFull(0x86, 0x30, 0x00, CANRxQueuePtr, 0x00, ref outBuffer, ref inBuffer);
            // null means the exchange failed, and CANRxQueuePtr is then left as it was.
            if (res == false) return null;
            this.CANRxQueuePtr = inBuffer[4];

            List<sCANMsgstruct> msgList = new List<sCANMsgstruct>();
            // Three 15-byte frames fit from offset 8 (8 + 3 * 15 = 53). A count above 3 yields an
            // empty list, while the queue position is still updated.
            if (inBuffer[3] <= 3)
            {
                for (int i = 0; i < inBuffer[3]; i++)
                {
                    byte[] templateArray = new byte[15];
                    Array.Copy(inBuffer, 8 + i * 15, templateArray, 0, 15);
                    GCHandle gch = GCHandle.Alloc(templateArray, GCHandleType.Pinned);
                    sCANMsgstruct msg = (sCANMsgstruct)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(sCANMsgstruct));
                    msgList.Add(msg);
                    gch.Free();
                }
            }
            return msgList;
        }
        #endregion

        #region OEM lock activation measures

        /// <summary>
        /// Gets OEM lock status.
        /// </summary>
        /// <returns>null if communication fails</returns>
        public virtual OEMLockData OEMLock_GetStatus()
        {
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res = this.SendRequestExFull2(0xF7, 0x00, 0x00, 0x00, 0x00, ref outBuffer, ref inBuffer);
            if (res == false) return null;
            // A null from parse is passed on as null, the same value used for a failed exchange,
            // so callers cannot tell the two apart.
            OEMLockData ret = OEMLockData.parse(inBuffer, 0x08);
            if (ret != null)
            {
                // lockActive needs both a valid parsed block and a zero status byte at offset 3.
                ret.lockActive = ret.isValid() && (inBuffer[0x03] == 0x00);
                return ret;
            }
            else
                return null;
        }


        /// <summary>
        /// Activates OEM lock
        /// </summary>
        public virtual bool OEMLock_Activate(byte function, byte[] key)
        {
            // Any function code other than 0x55 returns false without contacting the device.
            if (function == 0x55)
            {
                byte[] keyToEncrypt = new byte[10];
                byte[] inBuffer = new byte[64];
                byte[] outBuffer = new byte[64];
                // The mask is 10 bytes long, so keys of 1 to 10 bytes are accepted. An empty or
                // longer key returns false before any request is sent.
                if ((key.Length == 0) || (key.Length > 10)) return false;
                //request additional encryption key
                bool res = this.SendRequestExFull2(0xF7, 0xE1, 0x00, 0x00, 0x00, ref outBuffer, ref inBuffer);
                if (res == false) return false;
                Array.Copy(inBuffer, 8, keyToEncrypt, 0, 10);
                // This masks the key with the 10 bytes just fetched from the device. It writes
                // into the caller's array, so after the call key holds the masked bytes, not the
                // ones passed in.
                for (int i = 0; i < key.Length; i++)
                    key[i] = (byte)(key[i] ^ keyToEncrypt[i]);
                SHA1CryptoServiceProvider crypt = new SHA1CryptoServiceProvider();
                byte[] unshuffled = new byte[20];
                crypt.ComputeHash(key).CopyTo(unshuffled, 0);
                // The SHA-1 digest is sent with the byte order reversed inside each 4-byte group.
                // outBuffer[8..11] takes digest bytes 3, 2, 1, 0, and i = 5 reads digest byte (5 /
                // 4) * 4 + (3 - 5 % 4) = 6.
                for (int i = 0; i < 20; i++)
                    outBuffer[8 + i] = unshuffled[(i / 4) * 4 + (3 - (i % 4))];

                res = this.SendRequestExFull2(0xF7, 0xE2, 0x00, 0x00, 0x00, ref outBuffer, ref inBuffer);
                if (res == false) return false;
                // Activation counts as successful only when the reply carries 0x01 at offset 8.
                // Any other value returns false even though the exchange itself worked.
                if (inBuffer[0x08] == 0x01)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        #endregion

        #region IP UDP functions

        /// <summary>
        /// Reads binary UDP mapping
        /// </summary>
        public virtual bool BinaryUDP_Read(ref UInt16[] mappingOutputs, ref UInt16[] mappingInputs)
        {
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res;
            //time to communicate - get usual state
            res = this.SendRequestExFull(0xA2, 0x02, 0x00, 0x00, 0x00, ref outBuffer, ref inBuffer);
            if (res == false) return false;

            // Eight 16-bit output mappings come from bytes 8 to 23 and eight input mappings from
            // 24 to 39. Both arrays must hold at least 8 entries.
            for (int i = 0; i < 8; i++)
            {
                mappingOutputs[i] = System.BitConverter.ToUInt16(inBuffer, 0x08 + i * 2);
                mappingInputs[i] = System.BitConverter.ToUInt16(inBuffer, 0x18 + i * 2);
            }
            return true;
        }

        /// <summary>
        /// Sets binary UDP mapping
        /// </summary>
        public virtual bool BinaryUDP_Write(ref UInt16[] mappingOutputs, ref UInt16[] mappingInputs)
        {
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res;
            // This is the BinaryUDP_Read layout shifted down by 8: outputs at 0 to 15, inputs at
            // 16 to 31.
            for (int i = 0; i < 8; i++)
            {
                System.BitConverter.GetBytes(mappingOutputs[i]).CopyTo(outBuffer, i * 2);
                System.BitConverter.GetBytes(mappingInputs[i]).CopyTo(outBuffer, 0x10 + i * 2);
            }
            //time to communicate - set mapping
            res = this.SendRequestExFull(0xA2, 0x01, 0x00, 0x00, 0x00, ref outBuffer, ref inBuffer);
            if (res == false) return false;

            return true;
        }

        #endregion

        #region Misc USB Matrix functions

        /// <summary>
        /// Gets misc USB configuration bytes
        /// </summary>
        public virtual bool MiscUSB_Get(ref byte[] configBytes)
        {
            //prepare request and response packets
            byte[] inBuffer = new byte[64];
            byte[] outBuffer = new byte[64];
            bool res;
            //time to communicate - get usual state
            res = this.SendRequestExFull(0x0B, 0x00, 0x00, 0x00, 0x00, ref outBuffer, ref inBuffer);
            if (res == false) return false;
            // configBytes must already hold at least 56 bytes, because reply bytes 8 to 63 are
            // copied.
            Array.Copy(inBuffer, 8, configBytes, 0, 56);
            return true;

        }

        /// <summary>
        /// Sets misc USB configuration bytes
        /// </summary>
        public virtual bool MiscUSB_Set(ref byte[] configBytes)
        {
            //prepare request and response packets
            byte[] inBuffer = new byte[64];
            // configBytes is handed over directly as the request buffer, with no copy and no
            // length check.
            bool res;
            //time to communicate - set configuration
            res = this.SendRequestExFull(0x0B, 0x10, 0x00, 0x00, 0x00, ref configBytes, ref inBuffer);
            if (res == false) return false;
            return true;
        }
        #endregion

        /// <summary>
        /// This function reboots the device. Since the device is rebooting it also disconnects from the host.
        /// </summary>
        public virtual bool RebootDevice()
        {
            byte[] inBuffer = new byte[8];
            bool res = this.SendRequest(0xF3, 0x00, 0x00, 0x00, 0x00, ref inBuffer, 0);
            return res;
        }

        #region Enumerate functions


        /// <summary>
        /// Searches for HID devices and list them
        /// </summary>
        private void EnumerateDevices_HID()
        {
            //prepare variables for HID access
            System.Guid hidGuid;
            PoKeysDevice.FileIOApiDeclarations.SECURITY_ATTRIBUTES mySecurityAttributes = new PoKeysDevice.FileIOApiDeclarations.SECURITY_ATTRIBUTES();
            // The unlock flag is cleared at the start of every HID enumeration.
            this.FirmwareUpdateUnlocked = false;
            this.AddToLog("## Enumerate HID devices started");
            try
            {
                hidGuid = System.Guid.Empty;
                mySecurityAttributes.lpSecurityDescriptor = 0;
                mySecurityAttributes.bInheritHandle = Convert.ToInt32(true);
                mySecurityAttributes.nLength = Marshal.SizeOf(mySecurityAttributes);
                PoKeysDevice.HidApiDeclarations.HidD_GetHidGuid(ref hidGuid);
            }
            catch
            {
                // If the HID class GUID cannot be obtained, nothing is added to the list.
                return;
            }
            // Any exception during matching ends enumeration quietly and keeps the devices already
            // added.
            try
            {
                //find all HID devices
                DevicePathName = new string[128];
                // DevicePathName here is the instance field, reallocated on each call. The bulk
                // search uses a local array of the same name.
                if (!(_MyDeviceManagement.FindDeviceFromGuid(hidGuid, ref DevicePathName)))
                    return;

                //prepare regex
                string regex = "hid#vid_" + MyVendorID.ToString("x").PadLeft(4, '0') + "&pid_" + (MyProductID >> 8).ToString("x").PadLeft(2, '0') + "[0-9aA]+&mi_" + MyInterfaceID.ToString("00");
                // Both patterns take the vendor ID as four lower-case hex digits and only the high
                // byte of the product ID as two, so product ID 0x1234 gives "pid_12". One or more
                // of 0-9, a or A must follow. The first pattern then requires "&mi_" plus the
                // interface as two decimal digits, and the second requires "#".
                string regex2 = "hid#vid_" + MyVendorID.ToString("x").PadLeft(4, '0') + "&pid_" + (MyProductID >> 8).ToString("x").PadLeft(2, '0') + "[0-9aA]+#";
                Regex rgxMI = new Regex(regex);
                Regex rgxMI2 = new Regex(regex2);
                // The array is read up to the first null, and its last slot is never examined.
                for (int i = 0; i < DevicePathName.Length - 1; i++)
                {
                    if (DevicePathName[i] == null)
                        break;
                    if (rgxMI.IsMatch(DevicePathName[i]) || rgxMI2.IsMatch(DevicePathName[i]))
                    {
                        if (isCOMinterface(DevicePathName[i])) //make sure that our device is the right one
                        {
                            // Entries are appended without clearing detectedDevicesList or
                            // checking for duplicates. Type 0 marks HID paths, while bulk entries
                            // use 1.
                            detectedDevicesList.Add(new PoKeysUSBDeviceObject(DevicePathName[i], 0)); //2012.09.26 - added object for usb type
                            this.AddToLog("## Found HID PoKeys device at " + DevicePathName[i]);
                        }
                    }

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Searches for bulk devices and lists them
        /// </summary>
        private void EnumerateDevices_Bulk()
        {
            PoKeysDevice.WinUsbDevice myWinUSB = new PoKeysDevice.WinUsbDevice();
            this.AddToLog("## Enumerate bulk devices started");

            //find all bulk devices
            string[] DevicePathName = new string[128];
            System.Guid bulkGuid = new System.Guid(PoKeys_GUID_WinUSB);
            if (!(_MyDeviceManagement.FindDeviceFromGuid(bulkGuid, ref DevicePathName)))
                return;

            // Every bulk path found is added, with no pattern or interface check as in the HID
            // search.
            for (int i = 0; i < 128; i++)
            {
                if (DevicePathName[i] == null)
                    break;
                this.AddToLog("## Found bulk PoKeys device at " + DevicePathName[i]);
                detectedDevicesList.Add(new PoKeysUSBDeviceObject(DevicePathName[i], 1)); //2012.09.26 - added object for usb type
            }
        }
        #endregion
    }
}
