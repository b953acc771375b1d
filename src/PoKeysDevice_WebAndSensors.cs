/*
 * Reads and writes the device's web interface settings, web users, dashboard items, easy sensor
 * setups and readings, 1-wire sensor values and IDs, and custom sensor units. It packs fields into
 * a 64-byte IOarray, sends a numbered command through SendRequestEx, SendRequestExFull or
 * SendRequestExFull2, and unpacks the 64-byte response. Methods that talk to the device allocate
 * fresh buffers per call, so the only shared state is the caller's structs passed by ref. Writes
 * usually reuse the read command, either with bit 7 of the first parameter set or with 16 or 1 in
 * another parameter. Batch methods split a range into chunks that fit one packet and stop at the
 * first failed request, leaving earlier chunks already applied. The COM_ methods copy a structure
 * out of unmanaged memory, run the managed method on it, and copy the result back.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PoKeysDevice_DLL
{
    public partial class PoKeysDevice : IPoKeysDevice
    {
        /// <summary>
        /// The reply fields are taken from the response buffer, response[0..2], and not from
        /// IOarray.
        /// </summary>
        public virtual bool GetWebSettings(ref sPoKeysWebInterface web)
        {
            byte[] response = new byte[64];
            byte[] IOarray = new byte[64];

            bool result;

            // Command 115 with a first parameter of 0 reads the three settings.
            result = SendRequestEx(115, 0, 0, 0, 0, ref IOarray, ref response);
            if (!result) return false;
            if (result)
            {
                web.disableWebInterface = response[0];
                web.allowAnonymousAccess = response[1];
                web.allowOutputToggling = response[2];
            }
            return result;
        }

        public virtual bool SetWebSettings(ref sPoKeysWebInterface web)
        {
            byte[] response = new byte[64];
            byte[] IOarray = new byte[64];

            // The settings occupy IOarray bytes 0 to 2, in the order GetWebSettings reads them,
            // and setting bit 7 (128) of the first parameter makes command 115 a write.
            IOarray[0] = web.disableWebInterface;
            IOarray[1] = web.allowAnonymousAccess;
            IOarray[2] = web.allowOutputToggling;

            bool result;

            result = SendRequestEx(115, 128, 0, 0, 0, ref IOarray, ref response);
            return result;
        }

        /// <summary>
        /// Returns the 1-wire sensor values as decimal numbers joined by '|', or an empty string if
        /// either request fails. Command 116 with parameter 0 returns the first page of values and
        /// parameter 1 the second, each value 4 bytes big-endian.
        /// </summary>
        public virtual string GetAllSensorValuesString()
        {
            byte[] response = new byte[64];
            byte[] IOarray = new byte[64];
            int[] values = new int[28];

            bool result;
            string returnValue = "";

            result = SendRequestEx(116, 0, 0, 0, 0, ref IOarray, ref response);
            if (!result) return "";

            // Each value is big-endian: bytes 0x00, 0x00, 0x01, 0x02 give 258. A first byte of
            // 0x80 or more gives a negative int, because the shift lands in the sign bit.
            for (int i = 0; i < 14; i++) values[i] = (response[i * 4] << 24) + (response[1 + i * 4] << 16) + (response[2 + i * 4] << 8) + response[3 + i * 4];

            // The second request reuses the same response buffer, so the first page has to be
            // decoded before this call.
            result = SendRequestEx(116, 1, 0, 0, 0, ref IOarray, ref response);
            if (!result) return "";

            for (int i = 0; i < 14; i++) values[i + 14] = (response[0 + i * 4] << 24) + (response[1 + i * 4] << 16) + (response[2 + i * 4] << 8) + response[3 + i * 4];

            // build return string
            for (int i = 0; i < 27; i++)
            {
                // Values 0 to 26 are appended with a separator after each except value 26, giving
                // 27 numbers and 26 separators, e.g. "12|0|...|7".
                returnValue += values[i].ToString();
                if (i < 26) returnValue += "|";
            }

            return returnValue;
        }

        /// <summary>
        /// Lets unmanaged callers pass a pointer to an sPoTLogDevice. Returns false at once when
        /// not connected; otherwise copies the structure into a managed value, fills it through
        /// GetAllSensorValues and writes it back to the same pointer. A copy failure in either
        /// direction shows a modal error box and returns false, and if the first copy fails the
        /// device is never queried.
        /// </summary>
        public virtual bool COM_GetAllSensorValues(IntPtr poTLogStruct)
        {
            bool result = true;
            if (Connected() == false) return false;

            sPoTLogDevice logDevice;
            try
            {
                logDevice = (sPoTLogDevice)Marshal.PtrToStructure(poTLogStruct, typeof(sPoTLogDevice));
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 1", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            result = GetAllSensorValues(ref logDevice);

            try
            {
                // Passing true frees the unmanaged substructures held at the pointer before the
                // updated structure is written over them. The device result is returned only once
                // this copy back has succeeded.
                Marshal.StructureToPtr(logDevice, poTLogStruct, true);
                return result;
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 2", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Fills sensorValue of the 27 entries of logDevice.sensors1Wire from two requests of
        /// command 116. Page 0 holds sensors 0 to 13 and page 1 holds sensors 14 to 26, each 4
        /// bytes big-endian. If the second request fails, the first 14 values are already written
        /// and false is returned.
        /// </summary>
        public virtual bool GetAllSensorValues(ref sPoTLogDevice logDevice)
        {
            byte[] response = new byte[64];
            byte[] IOarray = new byte[64];

            bool result;

            // A null array is replaced by 27 default entries; an existing array is used as is, so
            // it needs at least 27 elements.
            if (logDevice.sensors1Wire == null) logDevice.sensors1Wire = new s1wireSensor[27];

            result = SendRequestEx(116, 0, 0, 0, 0, ref IOarray, ref response);
            if (!result) return false;

            for (int i = 0; i < 14; i++)
            {
                logDevice.sensors1Wire[i].sensorValue = (response[i * 4] << 24) + (response[1 + i * 4] << 16) + (response[2 + i * 4] << 8) + response[3 + i * 4];
            }

            result = SendRequestEx(116, 1, 0, 0, 0, ref IOarray, ref response);
            if (!result) return false;

            for (int i = 0; i < 13; i++)
            {
                // Page 1 restarts at response offset 0, so sensor 14 + i is read from bytes i*4 to
                // i*4+3; for i = 12 that is sensor 26 from bytes 48 to 51.
                logDevice.sensors1Wire[14 + i].sensorValue = (response[0 + i * 4] << 24) + (response[1 + i * 4] << 16) + (response[2 + i * 4] << 8) + response[3 + i * 4];
            }
            return true;
        }

        /// <summary>
        /// Does the same pointer round trip as COM_GetAllSensorValues, with GetAllSensorIDs doing
        /// the device work and the same error boxes on copy failure.
        /// </summary>
        public virtual bool COM_GetAllSensorIDs(IntPtr poTLogStruct)
        {
            bool result = true;
            if (Connected() == false) return false;

            sPoTLogDevice logDevice;
            try
            {
                logDevice = (sPoTLogDevice)Marshal.PtrToStructure(poTLogStruct, typeof(sPoTLogDevice));
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 1", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            result = GetAllSensorIDs(ref logDevice);

            try
            {
                Marshal.StructureToPtr(logDevice, poTLogStruct, true);
                return result;
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 2", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Reads the 8-byte 1-wire IDs of sensors 0 to 26 with four requests of command 116,
        /// parameters 100 to 103. Each reply carries up to seven IDs packed back to back from
        /// response offset 0.
        /// </summary>
        public virtual bool GetAllSensorIDs(ref sPoTLogDevice logDevice)
        {
            byte[] response = new byte[64];
            byte[] IOarray = new byte[64];

            bool result;

            if (logDevice.sensors1Wire == null) logDevice.sensors1Wire = new s1wireSensor[27];

            for (int j = 0; j < 4; j++)
            {
                result = SendRequestEx(116, (byte)(100 + j), 0, 0, 0, ref IOarray, ref response);
                if (!result) return false;

                for (int i = 0; i < 7; i++)
                {
                    // sensorNum = j*7 + i runs from 0 to 27; the last slot of the fourth page (j =
                    // 3, i = 6 gives 27) has no entry and is skipped.
                    int sensorNum = j * 7 + i;
                    if (sensorNum < 27)
                    {
                        // Each sensor gets a fresh 8-byte array, so an ID array the caller passed
                        // in is replaced rather than filled.
                        logDevice.sensors1Wire[sensorNum].sensorID = new byte[8];
                        for (int nID = 0; nID < 8; nID++)
                        {
                            logDevice.sensors1Wire[sensorNum].sensorID[nID] = response[i * 8 + nID];
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the setup of one sensor with command 112 through SendRequestExFull. The failsafe
        /// byte is at response offset 3, and the rest depends on the ID range: 0 to 9 I2C, 10 to 19
        /// 1-wire, 20 to 26 analog. IDs 27 to 127 get only failsafeConfiguration. IDs with bit 7
        /// set are refused, because SetSensorSetup uses that bit to mark a write.
        /// </summary>
        public virtual bool GetSensorSetup(ref sPoKeysSensor sensor, byte sensorID)
        {
            byte[] response = new byte[64];
            byte[] IOarray = new byte[64];

            bool result;

            if ((sensorID & 128) > 0) return false;

            result = SendRequestExFull(112, sensorID, 0, 0, 0, ref IOarray, ref response);
            if (!result) return false;

            if (result)
            {
                sensor.failsafeConfiguration = response[3];

                if (sensorID < 10)
                {
                    //I2C device
                    sensor.sensorI2Ctype = response[8];
                    sensor.sensorI2Caddress = response[9];
                    sensor.sensorRefreshPeriod = response[10];
                    // The current value sits at offsets 19 to 22, big-endian, in all three
                    // layouts.
                    sensor.sensorValue = (response[19] << 24) + (response[20] << 16) + (response[21] << 8) + response[22];
                }
                else if (sensorID < 20)
                {
                    //1-wire device
                    sensor.sensor1wire64bitID = new byte[8];
                    // A new 8-byte array receives the 64-bit 1-wire ID from offsets 8 to 15, and
                    // the refresh period follows at offset 16.
                    for (int i = 0; i < 8; i++)
                    {
                        sensor.sensor1wire64bitID[i] = response[8 + i];
                    }
                    sensor.sensorRefreshPeriod = response[16];
                    sensor.sensorValue = (response[19] << 24) + (response[20] << 16) + (response[21] << 8) + response[22];
                }
                else if (sensorID < 27)
                {
                    //Analog input
                    sensor.sensorAnalogChannel = response[8];
                    // Gain and offset are 4-byte big-endian signed values at offsets 9 to 12 and
                    // 13 to 16.
                    sensor.sensorAnalogGain = (response[9] << 24) + (response[10] << 16) + (response[11] << 8) + response[12];
                    sensor.sensorAnalogOffset = (response[13] << 24) + (response[14] << 16) + (response[15] << 8) + response[16];
                    sensor.sensorValue = (response[19] << 24) + (response[20] << 16) + (response[21] << 8) + response[22];
                }

            }
            return result;
        }

        /// <summary>
        /// Writes one sensor's setup with command 112 and bit 7 set in the ID, sending
        /// failsafeConfiguration as the second command parameter. The range-specific fields start
        /// at IOarray offset 0. IDs 27 to 127 send a zeroed buffer with only the failsafe byte.
        /// </summary>
        public virtual bool SetSensorSetup(ref sPoKeysSensor sensor, byte sensorID)
        {
            byte[] response = new byte[64];
            byte[] IOarray = new byte[64];

            bool result;

            if ((sensorID & 128) > 0) return false;
            if (sensorID < 10)
            {
                //I2C device
                IOarray[0] = sensor.sensorI2Ctype;
                IOarray[1] = sensor.sensorI2Caddress;
                IOarray[2] = sensor.sensorRefreshPeriod;
            }
            else if (sensorID < 20)
            {
                //1-wire device
                for (int i = 0; i < 8; i++)
                {
                    // sensor1wire64bitID has to hold at least 8 bytes; a null array throws
                    // NullReferenceException.
                    IOarray[i] = sensor.sensor1wire64bitID[i];
                }
                IOarray[8] = sensor.sensorRefreshPeriod;
            }
            else if (sensorID < 27)
            {
                //Analog input
                IOarray[0] = sensor.sensorAnalogChannel;
                // Gain and offset are sent most significant byte first, matching how
                // GetSensorSetup decodes them. For example, gain 0x00010203 becomes bytes 0x00,
                // 0x01, 0x02, 0x03 at IOarray 1 to 4.
                IOarray[1] = (byte)(sensor.sensorAnalogGain >> 24);
                IOarray[2] = (byte)(sensor.sensorAnalogGain >> 16);
                IOarray[3] = (byte)(sensor.sensorAnalogGain >> 8);
                IOarray[4] = (byte)(sensor.sensorAnalogGain & 0xFF);
                IOarray[5] = (byte)(sensor.sensorAnalogOffset >> 24);
                IOarray[6] = (byte)(sensor.sensorAnalogOffset >> 16);
                IOarray[7] = (byte)(sensor.sensorAnalogOffset >> 8);
                IOarray[8] = (byte)(sensor.sensorAnalogOffset & 0xFF);
            }


            // OR-ing in 128 sets the write bit; the check at the top guarantees sensorID is below
            // 128, so the ID itself is not altered.
            result = SendRequestEx(112, (byte)(sensorID | 128), sensor.failsafeConfiguration, 0, 0, ref IOarray, ref response);
            return result;
        }

        /// <summary>
        /// Reads one easy sensor's setup with command 118, using the sensor number as first
        /// parameter, a count of 1 as second and 0 for read as third. The 12-byte record at
        /// response offset 8 holds type, reading ID, refresh period and failsafe config, then an
        /// 8-byte ID at offsets 12 to 19.
        /// </summary>
        public virtual bool EasySensorsSetupGet(ref sPoKeysEasySensor sensor, byte sensorID)
        {
            byte[] response = new byte[64];
            byte[] IOarray = new byte[64];

            bool result;

            result = SendRequestExFull2(118, sensorID, 1, 0, 0, ref IOarray, ref response);
            if (!result) return false;

            if (result)
            {
                sensor.sensorType = response[8];
                sensor.sensorReadingID = response[9];
                sensor.sensorRefreshPeriod = response[10];
                sensor.sensorFailsafeConfig = response[11];
                sensor.sensorID = new byte[8];
                // The cached reading is cleared and flagged unread, while the setup is marked
                // saved because it was just loaded from the device.
                sensor.sensorValue = 0;
                sensor.sensorConfigurationSaved = 1;
                sensor.sensorValueRead = 0;
                Array.Copy(response, 12, sensor.sensorID, 0, 8);
            }

            return result;
        }

        /// <summary>
        /// Reads one easy sensor's value with command 119. The value at offsets 8 to 11 is decoded
        /// with BitConverter in the host's byte order, little-endian on x86 and x64, unlike the
        /// big-endian 1-wire values. The OK flag is bit 0 of response[4].
        /// </summary>
        public virtual bool EasySensorsValueGet(ref sPoKeysEasySensor sensor, byte sensorID)
        {
            byte[] response = new byte[64];
            byte[] IOarray = new byte[64];

            bool result;

            result = SendRequestExFull2(119, sensorID, 1, 0, 0, ref IOarray, ref response);
            if (!result) return false;
            
            if (result)
            {
                sensor.sensorValue = BitConverter.ToInt32(response, 8);
                sensor.sensorOKstatus = (byte)(response[4] & 0x01);
                sensor.sensorValueRead = 1;
            }

            return result;
        }

        /// <summary>
        /// Writes one easy sensor's setup with command 118 and 1 as third parameter, in the same
        /// 12-byte record layout at offset 8 that EasySensorsSetupGet reads. sensorID must not be
        /// null, and the saved flag is set only after the request succeeds.
        /// </summary>
        public virtual bool EasySensorsSetupSet(ref sPoKeysEasySensor sensor, byte sensorID)
        {
            byte[] response = new byte[64];
            byte[] IOarray = new byte[64];

            bool result;

            IOarray[8] = sensor.sensorType;
            IOarray[9] = sensor.sensorReadingID;
            IOarray[10] = sensor.sensorRefreshPeriod;
            IOarray[11] = sensor.sensorFailsafeConfig;
            sensor.sensorID.CopyTo(IOarray, 12);

            result = SendRequestExFull2(118, sensorID, 1, 1, 0, ref IOarray, ref response);
            if (!result) return false;
            sensor.sensorConfigurationSaved = 1;

            return result;
        }

        /// <summary>
        /// Reads count easy-sensor setups four at a time, since four 12-byte records fill offsets 8
        /// to 55 of one packet. The chunk start i is both the first sensor number sent to the
        /// device and the position in sensorsList, so entries begin at index 0. For count 10 the
        /// requests cover sensors 0 to 3, 4 to 7 and 8 to 9.
        /// </summary>
        public virtual bool EasySensorsSetupGet(ref sPoKeysEasySensor[] sensorsList, int index, int count)
        {
            byte[] response = new byte[64];
            byte[] IOarray = new byte[64];
            bool result = true;

            byte numToRead = 4;
            for (byte i = 0; i < count; i += 4)
            {
                numToRead = 4;
                if ((i + 4) > count) numToRead = (byte)(count - i);

                result = SendRequestExFull2(118, i, numToRead, 0, 0, ref IOarray, ref response);
                if (!result) return false;

                if (result)
                {
                    for (int j = 0; j < numToRead; j++)
                    {
                        // Record j starts at offset 8 + j*12; for j = 3 the type is at 44 and the
                        // ID at 48 to 55.
                        sensorsList[i+j].sensorType = response[8 + j * 12];
                        sensorsList[i+j].sensorReadingID = response[9 + j * 12];
                        sensorsList[i+j].sensorRefreshPeriod = response[10 + j * 12];
                        sensorsList[i+j].sensorFailsafeConfig = response[11 + j * 12];
                        sensorsList[i + j].sensorID = new byte[8];
                        sensorsList[i + j].sensorConfigurationSaved = 1;
                        sensorsList[i + j].sensorValueRead = 0;
                        Array.Copy(response, 12 + j * 12, sensorsList[i + j].sensorID, 0, 8);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reads count easy-sensor values thirteen at a time, since thirteen 4-byte values fill
        /// offsets 8 to 59. OK status comes as a bit field: sensor j of the chunk uses bit j%8 of
        /// response[4 + j/8], so j = 10 reads bit 2 of response[5]. Values use the host byte order
        /// through BitConverter.
        /// </summary>
        public virtual bool EasySensorsValueGet(ref sPoKeysEasySensor[] sensorsList, int index, int count)
        {
            byte[] response = new byte[64];
            byte[] IOarray = new byte[64];
            bool result = true;

            byte numToRead = 13;
            for (byte i = 0; i < count; i += 13)
            {
                numToRead = 13;
                if ((i + 13) > count) numToRead = (byte)(count - i);

                result = SendRequestExFull2(119, i, numToRead, 0, 0, ref IOarray, ref response);
                if (!result) return false;

                if (result)
                {
                    for (int j = 0; j < numToRead; j++)
                    {
                        sensorsList[i + j].sensorValueRead = 1;
                        sensorsList[i + j].sensorValue = BitConverter.ToInt32(response, 8 + j * 4);
                        sensorsList[i + j].sensorOKstatus = (byte)((response[4+j/8] >> (j%8)) & 0x01);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns one easy sensor's value through command 119 as a plain int. A failed request and
        /// a reading of 0 both return 0, and the cast to byte means only the low 8 bits of sensorID
        /// select the sensor.
        /// </summary>
        public virtual int COM_EasySensorValueGet(int sensorID)
        {
            byte[] response = new byte[64];
            byte[] IOarray = new byte[64];

            bool result = true;
            result = SendRequestExFull2(119, (byte)sensorID, 1, 0, 0, ref IOarray, ref response);
            if (!result) return 0;

            if (result) return BitConverter.ToInt32(response, 8);
            return 0;
        }

        /// <summary>
        /// Writes count easy-sensor setups four at a time, mirroring the batch read: records go at
        /// 8 + j*12, and the chunk start serves as both device sensor number and list index. The
        /// saved and unread flags are set while the buffer is filled, before the request is sent.
        /// IOarray is reused across chunks, so a shorter last chunk leaves earlier bytes in its
        /// unused record slots.
        /// </summary>
        public virtual bool EasySensorsSetupSet(ref sPoKeysEasySensor[] sensorsList, int index, int count)
        {
            byte[] response = new byte[64];
            byte[] IOarray = new byte[64];
            bool result = true;

            byte numToWrite = 4;
            for (byte i = 0; i < count; i += 4)
            {
                numToWrite = 4;
                if ((i + 4) > count) numToWrite = (byte)(count - i);

                for (int j = 0; j < numToWrite; j++)
                {
                    IOarray[8 + j * 12] = sensorsList[i+j].sensorType;
                    IOarray[9 + j * 12] = sensorsList[i+j].sensorReadingID;
                    IOarray[10 + j * 12] = sensorsList[i+j].sensorRefreshPeriod;
                    IOarray[11 + j * 12] = sensorsList[i+j].sensorFailsafeConfig;
                    sensorsList[i+j].sensorID.CopyTo(IOarray, 12 + j * 12);
                    sensorsList[i+j].sensorConfigurationSaved = 1;
                    sensorsList[i + j].sensorValueRead = 0;
                }
                result = SendRequestExFull2(118, i, numToWrite, 1, 0, ref IOarray, ref response);
                if (!result) return false;
            }
            return result;
        }

        public virtual bool CustomUnitGet(ref sPoKeysCustomSensorUnit unit, byte unitID)
        {
            byte[] response = new byte[64];
            byte[] IOarray = new byte[64];

            bool result;

            // Parameter 128 selects the custom unit table, the third parameter 0 means read, and
            // unitID goes in the fourth. A nonzero response[3] from the device counts as failure.
            result = SendRequestExFull2(120, 128, 0, unitID, 0, ref IOarray, ref response);
            if (!result) return false;
            if (response[3] != 0) result = false;

            if (result)
            {
                // HTMLcode takes 32 bytes from offset 8 and simpleText 8 bytes from offset 40, the
                // layout CustomUnitSet writes; both arrays are replaced with new ones.
                unit.simpleText = new byte[8];
                unit.HTMLcode = new byte[32];
                Array.Copy(response, 8, unit.HTMLcode, 0, 32);
                Array.Copy(response, 40, unit.simpleText, 0, 8);
            }

            return result;
        }

        /// <summary>
        /// Writes one custom unit; 16 in the third parameter marks the write, in place of the 0
        /// CustomUnitGet sends. Both arrays must be non-null, and a nonzero response[3] is treated
        /// as failure.
        /// </summary>
        public virtual bool CustomUnitSet(ref sPoKeysCustomSensorUnit unit, byte unitID)
        {
            byte[] response = new byte[64];
            byte[] IOarray = new byte[64];

            bool result;

            // HTMLcode fills bytes 8 to 39 and simpleText follows at bytes 40 to 47.
            unit.HTMLcode.CopyTo(IOarray, 8);
            unit.simpleText.CopyTo(IOarray, 40);

            result = SendRequestExFull2(120, 128, 16, unitID, 0, ref IOarray, ref response);
            if (!result) return false;
            if (response[3] != 0) result = false;

            return result;
        }

        /// <summary>
        /// Reads units 0 to count-1 with one request each, using the loop counter as both unit ID
        /// and index in unitsList. Stops at the first failure with earlier units already filled; a
        /// count of 0 returns true without a request.
        /// </summary>
        public virtual bool CustomUnitGet(ref sPoKeysCustomSensorUnit[] unitsList, int index, int count)
        {
            bool result = true;
            for (byte i = 0; i < count; i++)
            {
                result = CustomUnitGet(ref unitsList[i], i);
                if (!result) return false;
            }
            return result;
        }

        /// <summary>
        /// Writes units 0 to count-1 one by one, with the same numbering and early stop as the
        /// batch read.
        /// </summary>
        public virtual bool CustomUnitSet(ref sPoKeysCustomSensorUnit[] unitsList, int index, int count)
        {
            bool result = true;
            for (byte i = 0; i < count; i++)
            {
                result = CustomUnitSet(ref unitsList[i], i);
                if (!result) return false;
            }
            return result;
        }

        /// <summary>
        /// Reads one extended dashboard item with command 120, passing 0 as first parameter, 0 for
        /// read as third, the item ID as fourth and a count of 1 as fifth. The 28-byte record at
        /// offset 8 holds seven setting bytes, a 13-byte label at 15 to 27, and MinValue and
        /// MaxValue as host-order ints at 28 and 32.
        /// </summary>
        public virtual bool DashboardItemGet(ref sPoKeysDashboardItemEx dashItem, byte itemID)
        {
            byte[] response = new byte[64];
            byte[] IOarray = new byte[64];

            bool result;

            result = SendRequestExFull2(120, 0, 0, itemID, 1, ref IOarray, ref response);
            if (!result) return false;

            if (result)
            {
                dashItem.Source = response[8];
                dashItem.SourceParam = response[9];
                dashItem.DisplayType = response[10];
                dashItem.Unit = response[11];
                dashItem.DisplayParam1 = response[12];
                dashItem.DisplayParam2 = response[13];
                dashItem.AccessRights = response[14];
                dashItem.Label = new byte[13];
                Array.Copy(response, 15, dashItem.Label, 0, 13);
                dashItem.MinValue = BitConverter.ToInt32(response, 28);
                dashItem.MaxValue = BitConverter.ToInt32(response, 32);
            }

            return result;
        }

        /// <summary>
        /// Writes one extended dashboard item in the same 28-byte layout, with 16 as the write
        /// flag. Label must be non-null; it is copied before MinValue and MaxValue, so those
        /// overwrite any label bytes that run past offset 27.
        /// </summary>
        public virtual bool DashboardItemSet(ref sPoKeysDashboardItemEx dashItem, byte itemID)
        {
            byte[] response = new byte[64];
            byte[] IOarray = new byte[64];

            bool result;

            IOarray[8] = dashItem.Source;
            IOarray[9] = dashItem.SourceParam;
            IOarray[10] = dashItem.DisplayType;
            IOarray[11] = dashItem.Unit;
            IOarray[12] = dashItem.DisplayParam1;
            IOarray[13] = dashItem.DisplayParam2;
            IOarray[14] = dashItem.AccessRights;
            dashItem.Label.CopyTo(IOarray, 15);
            BitConverter.GetBytes(dashItem.MinValue).CopyTo(IOarray, 28);
            BitConverter.GetBytes(dashItem.MaxValue).CopyTo(IOarray, 32);

            result = SendRequestExFull2(120, 0, 16, itemID, 1, ref IOarray, ref response);
            if (!result) return false;

            return result;
        }

        /// <summary>
        /// Reads count items starting at device item itemID, two per request with a fifth parameter
        /// of 2; the second record lies at offset 36, 28 bytes after the first. dashItems is filled
        /// from index 0. For count 5 and itemID 10, requests cover items 10 and 11, then 12 and 13,
        /// and item 14 goes through the single-item read into dashItems[4].
        /// </summary>
        public virtual bool DashboardItemGet(ref sPoKeysDashboardItemEx[] dashItems, byte itemID, int count)
        {
            byte[] response = new byte[64];
            byte[] IOarray = new byte[64];
            bool result = true;

            byte numToRead = 2;
            for (byte i = 0; i < count; i += 2)
            {
                numToRead = 2;
                if ((i + 2) > count) numToRead = (byte)(count - i);
                // An odd final item is read on its own, and its result is returned directly,
                // ending the loop.
                if (numToRead == 1) return DashboardItemGet(ref dashItems[i], (byte)(i + itemID));
                if (numToRead == 0) return result;

                result = SendRequestExFull2(120, 0, 0, (byte)(itemID + i), 2, ref IOarray, ref response);
                if (!result) return false;

                if (result)
                {

                    dashItems[i].Source = response[8];
                    dashItems[i].SourceParam = response[9];
                    dashItems[i].DisplayType = response[10];
                    dashItems[i].Unit = response[11];
                    dashItems[i].DisplayParam1 = response[12];
                    dashItems[i].DisplayParam2 = response[13];
                    dashItems[i].AccessRights = response[14];
                    dashItems[i].Label = new byte[13];
                    Array.Copy(response, 15, dashItems[i].Label, 0, 13);
                    dashItems[i].MinValue = BitConverter.ToInt32(response, 28);
                    dashItems[i].MaxValue = BitConverter.ToInt32(response, 32);

                    dashItems[i + 1].Source = response[36];
                    dashItems[i + 1].SourceParam = response[37];
                    dashItems[i + 1].DisplayType = response[38];
                    dashItems[i + 1].Unit = response[39];
                    dashItems[i + 1].DisplayParam1 = response[40];
                    dashItems[i + 1].DisplayParam2 = response[41];
                    dashItems[i + 1].AccessRights = response[42];
                    dashItems[i + 1].Label = new byte[13];
                    Array.Copy(response, 43, dashItems[i + 1].Label, 0, 13);
                    dashItems[i + 1].MinValue = BitConverter.ToInt32(response, 56);
                    dashItems[i + 1].MaxValue = BitConverter.ToInt32(response, 60);
                }
            }

            return result;
        }

        /// <summary>
        /// Writes count items two per request, in the same layout as the batch read. An odd final
        /// item is handed to the single-item write, and its result is returned.
        /// </summary>
        public virtual bool DashboardItemSet(ref sPoKeysDashboardItemEx[] dashItems, byte itemID, int count)
        {
            byte[] response = new byte[64];
            byte[] IOarray = new byte[64];
            bool result = true;

            for (byte i = 0; i < count; i += 2)
            {
                byte numToWrite = 2;
                if ((i + 2) > count) numToWrite = (byte)(count - i);
                if (numToWrite == 1) return DashboardItemSet(ref dashItems[i], (byte)(i + itemID));
                if (numToWrite == 0) return result;

                IOarray[8] = dashItems[i].Source;
                IOarray[9] = dashItems[i].SourceParam;
                IOarray[10] = dashItems[i].DisplayType;
                IOarray[11] = dashItems[i].Unit;
                IOarray[12] = dashItems[i].DisplayParam1;
                IOarray[13] = dashItems[i].DisplayParam2;
                IOarray[14] = dashItems[i].AccessRights;
                dashItems[i].Label.CopyTo(IOarray, 15);
                BitConverter.GetBytes(dashItems[i].MinValue).CopyTo(IOarray, 28);
                BitConverter.GetBytes(dashItems[i].MaxValue).CopyTo(IOarray, 32);

                // The second record starts at offset 36, 28 bytes after the first, so the pair
                // fills offsets 8 to 63.
                IOarray[36] = dashItems[i + 1].Source;
                IOarray[37] = dashItems[i + 1].SourceParam;
                IOarray[38] = dashItems[i + 1].DisplayType;
                IOarray[39] = dashItems[i + 1].Unit;
                IOarray[40] = dashItems[i + 1].DisplayParam1;
                IOarray[41] = dashItems[i + 1].DisplayParam2;
                IOarray[42] = dashItems[i + 1].AccessRights;
                dashItems[i + 1].Label.CopyTo(IOarray, 43);
                BitConverter.GetBytes(dashItems[i + 1].MinValue).CopyTo(IOarray, 56);
                BitConverter.GetBytes(dashItems[i + 1].MaxValue).CopyTo(IOarray, 60);


                result = SendRequestExFull2(120, 0, 16, (byte)(itemID + i), 2, ref IOarray, ref response);
                if (!result) return false;
            }

            return result;
        }

        /// <summary>
        /// Reads web user 0 to 3 with command 114: an 8-byte user name from response offsets 0 to 7
        /// and an 8-byte password from 8 to 15, each into a new array. IDs above 3 are refused
        /// without a request.
        /// </summary>
        public virtual bool GetWebUserData(ref sPoKeysWebuser user, byte userID)
        {
            byte[] response = new byte[64];
            byte[] IOarray = new byte[64];

            bool result;

            if (userID > 3) return false;
            result = SendRequestEx(114, userID, 0, 0, 0, ref IOarray, ref response);
            if (!result) return false;

            if (result)
            {
                user.userName = new byte[8];
                for (int i = 0; i < 8; i++)
                {
                    user.userName[i] = response[i];
                }
                user.password = new byte[8];
                for (int i = 0; i < 8; i++)
                {
                    user.password[i] = response[8 + i];
                }
            }
            return result;
        }

        /// <summary>
        /// Writes user 0 to 3 with command 114 and bit 7 set in the user ID. userName and password
        /// must each hold at least 8 bytes, and only the first 8 are sent.
        /// </summary>
        public virtual bool SetWebUserData(ref sPoKeysWebuser user, byte userID)
        {
            byte[] response = new byte[64];
            byte[] IOarray = new byte[64];

            bool result;

            if (userID > 3) return false;
            for (int i = 0; i < 8; i++)
            {
                IOarray[i] = user.userName[i];
            }
            for (int i = 0; i < 8; i++)
            {
                IOarray[8 + i] = user.password[i];
            }
            result = SendRequestEx(114, (byte)(userID | 128), 0, 0, 0, ref IOarray, ref response);

            return result;
        }

        /// <summary>
        /// Reads dashboard item 0 to 15 with command 113: an 8-byte label at offsets 0 to 7 and
        /// four setting bytes at 8 to 11, followed by minimum and maximum as 16-bit big-endian
        /// signed values.
        /// </summary>
        public virtual bool GetDashboardItem(ref sPoKeysDashboardItem dItem, byte itemID)
        {
            byte[] response = new byte[64];
            byte[] IOarray = new byte[64];

            bool result;

            if (itemID > 15) return false;
            result = SendRequestEx(113, itemID, 0, 0, 0, ref IOarray, ref response);
            if (!result) return false;

            if (result)
            {
                dItem.itemLabel = new byte[8];
                for (int i = 0; i < 8; i++)
                {
                    dItem.itemLabel[i] = response[i];
                }
                dItem.itemType = response[8];
                dItem.sensorID = response[9];
                dItem.displayType = response[10];
                dItem.accessRights = response[11];
                // The sum is cast to short, so the top bit becomes the sign: bytes 0xFF, 0xFE give
                // 65534, which becomes -2.
                dItem.minValue = (short)((response[12] << 8) + response[13]);
                dItem.maxValue = (short)((response[14] << 8) + response[15]);
            }

            return result;
        }

        /// <summary>
        /// Writes item 0 to 15 with command 113 and bit 7 set in the item ID, in the layout
        /// GetDashboardItem reads; itemLabel must hold at least 8 bytes.
        /// </summary>
        public virtual bool SetDashboardItem(ref sPoKeysDashboardItem dItem, byte itemID)
        {
            byte[] response = new byte[64];
            byte[] IOarray = new byte[64];

            bool result;

            if (itemID > 15) return false;
            for (int i = 0; i < 8; i++)
            {
                IOarray[i] = dItem.itemLabel[i];
            }
            IOarray[8] = dItem.itemType;
            IOarray[9] = dItem.sensorID;
            IOarray[10] = dItem.displayType;
            IOarray[11] = dItem.accessRights;
            // minValue and maxValue are split high byte first. -2 gives 0xFF then 0xFE, because
            // the arithmetic shift keeps the sign bits and the cast keeps the low 8.
            IOarray[12] = (byte)(dItem.minValue >> 8);
            IOarray[13] = (byte)(dItem.minValue & 0xFF);
            IOarray[14] = (byte)(dItem.maxValue >> 8);
            IOarray[15] = (byte)(dItem.maxValue & 0xFF);
            result = SendRequestEx(113, (byte)(itemID | 128), 0, 0, 0, ref IOarray, ref response);

            return result;
        }
    }
}
