using System;

namespace PoKeysDevice_DLL
{
    public partial class PoKeysDevice : IPoKeysDevice
    {
        /// <param name="pinID">PinID</param>
        /// <param name="KeyCode">USB Key (also see: http://www.usb.org/developers/devclass_docs/Hut1_12.pdf)</param>
        /// <param name="KeyModifier">USB Key Modifier</param>
        public virtual bool SetPinKeyMapping(byte pinID, byte KeyCode, byte KeyModifier)
        {
            byte[] responseData = new byte[8];
            // The byte order is pin, modifier, key code, then mapping type 0x03 for a normal key;
            // the modifier comes before the key code here, which is the reverse of the parameter
            // order.
            bool b = SendRequest(0x20, pinID, KeyModifier, KeyCode, 0x03, ref responseData, 0);
            // A nonzero status byte in responseData[1] means the board rejected the request, so
            // false is returned even when the transfer itself succeeded.
            if (responseData[1] == 0)
                return b;
            else return false;
        }
        /// <param name="pinID">PinID</param>
        /// <param name="PinKeyMappingType">Mapping type of key. Set to 0x03 for normal key, 0x04 for triggered key, or 0x05 for macro.</param>
        /// <param name="KeyCode">USB Key (also see: http://www.usb.org/developers/devclass_docs/Hut1_12.pdf)</param>
        /// <param name="KeyModifier">USB Key Modifier</param>
        public virtual bool SetPinKeyMapping(byte pinID, byte PinKeyMappingType, byte KeyCode, byte KeyModifier)
        {
            byte[] responseData = new byte[8];
            // Same request as the three-argument overload, but the caller picks the mapping type
            // (0x03 key, 0x04 triggered, 0x05 macro).
            bool b = SendRequest(0x20, pinID, KeyModifier, KeyCode, PinKeyMappingType, ref responseData, 0);
            if (responseData[1] == 0)
                return b;
            else return false;
        }
        /// <param name="pinID">PinID</param>
        /// <param name="MacroID">Macro ID (indexed from 0).</param>
        public virtual bool SetPinMacroMapping(byte pinID, byte MacroID)
        {
            byte[] responseData = new byte[8];
            // Macro mapping reuses the key mapping request: the macro ID goes in the key code
            // slot, the modifier is zero and the type is 0x05.
            bool b = SendRequest(0x20, pinID, 0x00, MacroID, 0x05, ref responseData, 0);
            if (responseData[1] == 0)
                return b;
            else return false;
        }

        /// <summary>
        /// Gets function key mapping based on pin ID number
        /// </summary>
        /// <param name="pinID">PinID</param>
        /// <param name="KeyCode">USB Key (also see: http://www.usb.org/developers/devclass_docs/Hut1_12.pdf)</param>
        /// <param name="KeyModifier">USB Key Modifier</param>
        /// <returns>True on success, false otherwise</returns>

        public virtual bool GetPinKeyMapping(byte pinID, ref byte KeyCode, ref byte KeyModifier)
        {
            byte[] responseData = new byte[8];
            bool b = SendRequest(0x25, pinID, 0x00, 0x00, 0x00, ref responseData, 0);
            // Key code and modifier are returned only when the pin's mapping type is 0x03; for
            // triggered or macro mappings both are set to 0, so 0/0 does not prove the pin is
            // unmapped.
            if (responseData[3] == 0x03)
            {
                KeyCode = responseData[2];
                KeyModifier = responseData[1];
            }
            else
            {
                KeyCode = 0;
                KeyModifier = 0;
            }

            // The transfer result is returned even when the mapping type did not match and the
            // outputs were zeroed.
            return b;
        }

        /// <param name="pinID">PinID</param>
        /// <param name="PinKeyMappingType">Mapping type of key. Even if the mapping is normal or triggered key, or a macro, this parameter is returned.</param>
        /// <param name="KeyCode">USB Key (also see: http://www.usb.org/developers/devclass_docs/Hut1_12.pdf)</param>
        /// <param name="KeyModifier">USB Key Modifier</param>
        /// <returns>True on success, false otherwise</returns>

        public virtual bool GetPinKeyMapping(byte pinID, ref byte PinKeyMappingType, ref byte KeyCode, ref byte KeyModifier)
        {
            byte[] responseData = new byte[8];
            bool b = SendRequest(0x25, pinID, 0x00, 0x00, 0x00, ref responseData, 0);
            // The response bytes are copied out without any type check, so for a macro mapping
            // KeyCode holds the macro ID.
            KeyCode = responseData[2];
            KeyModifier = responseData[1];
            PinKeyMappingType = responseData[3];

            return b;
        }

        /// <param name="pinID">PinID</param>
        /// <param name="MacroID">Macro ID (indexed from 0).</param>
        /// <returns>True on success, false otherwise</returns>

        public virtual bool GetPinMacroMapping(byte pinID, ref byte MacroID)
        {
            byte[] responseData = new byte[8];
            bool b = SendRequest(0x25, pinID, 0x00, 0x00, 0x00, ref responseData, 0);
            // The macro ID is taken only when the mapping type is 0x05, because the same byte
            // holds a key code for other mapping types.
            if (responseData[3] == 0x05)
            {
                MacroID = responseData[2];
            }
            else
            {
                MacroID = 0;
            }

            return b;
        }

        /// <summary>
        /// Sets triggered input mapping.
        /// </summary>
        /// <param name="downKeyCodes">Array of 55 bytes, containing key codes for each pin. Anything other than set will be ignored.</param>
        /// <param name="downKeyModifiers">Array of 55 bytes, containing key modifiers for each pin. Anything other than set will be ignored.</param>
        /// <param name="upKeyCodes">Array of 55 bytes, containing key codes for each pin. Anything other than set will be ignored.</param> 
        /// <param name="upKeyModifiers">Array of 55 bytes, containing key modifiers for each pin. Anything other than set will be ignored.</param> 
        /// <returns>True on success, false otherwise</returns>

        public virtual bool SetTriggeredInputMapping(ref byte[] downKeyCodes, ref byte[] downKeyModifiers,
            ref byte[] upKeyCodes, ref byte[] upKeyModifiers)
        {
            byte[] responseData = new byte[64];
            bool b;
            // One 64-byte buffer is reused for all four transfers; each loop overwrites only bytes
            // 0..54, and the arrays must hold at least 55 entries or the copy throws.
            byte[] requestData = new byte[64];
            for (int k = 0; k < 55; k++)
                requestData[k] = downKeyCodes[k];

            // Subcommands 0x01..0x04 send down codes, down modifiers, up codes and up modifiers in
            // that order; all four are sent even if an earlier one fails, and the results are
            // ANDed.
            b = SendRequestEx(0xd7, 0x01, 0x00, 0x00, 0x00, ref requestData, ref responseData);

            for (int k = 0; k < 55; k++)
                requestData[k] = downKeyModifiers[k];

            b &= SendRequestEx(0xd7, 0x02, 0x00, 0x00, 0x00, ref requestData, ref responseData);

            for (int k = 0; k < 55; k++)
                requestData[k] = upKeyCodes[k];

            b &= SendRequestEx(0xd7, 0x03, 0x00, 0x00, 0x00, ref requestData, ref responseData);

            for (int k = 0; k < 55; k++)
                requestData[k] = upKeyModifiers[k];

            b &= SendRequestEx(0xd7, 0x04, 0x00, 0x00, 0x00, ref requestData, ref responseData);

            return b;
        }
        /// <summary>
        /// Returns triggered key maximum event length
        /// </summary>
        /// <returns>True on success, false otherwise</returns>
        public virtual bool GetTriggeredEventLength(ref byte TriggeredKeyEventLength)
        {
            byte[] responseData = new byte[64];
            bool b;
            byte[] requestData = new byte[64];
            b = SendRequestEx(0xd7, 0x15, 0x00, 0x00, 0x00, ref requestData, ref responseData);
            // The length comes back in the first payload byte of the extended response, not at
            // offset 1 as in the 8-byte replies.
            TriggeredKeyEventLength = responseData[0];
            return b;
        }
        /// <summary>
        /// Sets triggered key event length (number of events on key down, and key up). Allowed number is from 2 to 10 events.
        /// </summary>
        /// <returns>True on success, false otherwise</returns>
        public virtual bool SetTriggeredEventLength(ref byte TriggeredKeyEventLength)
        {
            byte[] responseData = new byte[64];
            bool b;
            byte[] requestData = new byte[64];
            // The value is sent unchecked; the 2 to 10 limit is left to the board.
            requestData[0] = TriggeredKeyEventLength;
            b = SendRequestEx(0xd7, 0x14, 0x00, 0x00, 0x00, ref requestData, ref responseData);
            return b;
        }

        /// <summary>
        /// Gets triggered input mapping.
        /// </summary>
        /// <param name="downKeyCodes">Array of 55 bytes, containing key codes for each pin. </param>
        /// <param name="downKeyModifiers">Array of 55 bytes, containing key modifiers for each pin.</param>
        /// <param name="upKeyCodes">Array of 55 bytes, containing key codes for each pin.</param> 
        /// <param name="upKeyModifiers">Array of 55 bytes, containing key modifiers for each pin.</param> 
        /// <returns>True on success, false otherwise</returns>
        public virtual bool GetTriggeredInputMapping(ref byte[] downKeyCodes, ref byte[] downKeyModifiers,
            ref byte[] upKeyCodes, ref byte[] upKeyModifiers)
        {
            byte[] responseData = new byte[64];
            bool b;
            byte[] requestData = new byte[64];
            // The read subcommands 0x0b..0x0e mirror the write subcommands 0x01..0x04, and each
            // block is copied out before the next request overwrites responseData.
            b = SendRequestEx(0xd7, 0x0b, 0x00, 0x00, 0x00, ref requestData, ref responseData);

            for (int k = 0; k < 55; k++)
                downKeyCodes[k] = responseData[k];

            b &= SendRequestEx(0xd7, 0x0c, 0x00, 0x00, 0x00, ref requestData, ref responseData);

            for (int k = 0; k < 55; k++)
                downKeyModifiers[k] = responseData[k];

            b &= SendRequestEx(0xd7, 0x0d, 0x00, 0x00, 0x00, ref requestData, ref responseData);

            for (int k = 0; k < 55; k++)
                upKeyCodes[k] = responseData[k];

            b &= SendRequestEx(0xd7, 0x0e, 0x00, 0x00, 0x00, ref requestData, ref responseData);

            for (int k = 0; k < 55; k++)
                upKeyModifiers[k] = responseData[k];

            return b;
        }

        /// <summary>
        /// Sets a type-matic delay and rate for an input as set in Input behavior options. For each input, multiply value by 8 ms for delay, and by 16 ms for repetition rate to get actual timing.
        /// </summary>
        /// <param name="delays">Array of 55 bytes, containing delays for each input. Anything other than set will be ignored.</param>
        /// <param name="rates">Array of 55 bytes, containing repetition rates for each input</param>
        /// <returns>True on success, false otherwise</returns>
        public virtual bool SetTypeMaticDelaysAndRates(ref byte[] delays, ref byte[] rates)
        {
            byte[] responseData = new byte[64];
            bool b;
            byte[] requestData = new byte[64];
            // Delay and rate tables go to two separate commands (0x21 and 0x22); subcommand 0x01
            // writes and 0x00 reads.
            for (int k = 0; k < 55; k++)
                requestData[k] = delays[k];

            b = SendRequestEx(0x21, 0x01, 0x00, 0x00, 0x00, ref requestData, ref responseData);

            for (int k = 0; k < 55; k++)
                requestData[k] = rates[k];

            b &= SendRequestEx(0x22, 0x01, 0x00, 0x00, 0x00, ref requestData, ref responseData);

            return b;
        }

        /// <summary>
        /// Gets type-matic delays and rate for an input as set in Input behavior options. For each input, multiply value by 8 ms for delay, and by 16 ms for repetition rate to get actual timing.
        /// </summary>
        /// <param name="delays">Array of 55 bytes, containing delays for each input.</param>
        /// <param name="rates">Array of 55 bytes, containing repetition rates for each input.</param>
        /// <returns>True on success, false otherwise</returns>
        public virtual bool GetTypeMaticDelaysAndRates(ref byte[] delays, ref byte[] rates)
        {
            byte[] responseData = new byte[64];
            bool b;
            byte[] requestData = new byte[64];
            b = SendRequestEx(0x21, 0x00, 0x00, 0x00, 0x00, ref requestData, ref responseData);

            for (int k = 0; k < 55; k++)
                delays[k] = responseData[k];

            b &= SendRequestEx(0x22, 0x00, 0x00, 0x00, 0x00, ref requestData, ref responseData);

            for (int k = 0; k < 55; k++)
                rates[k] = responseData[k];

            return b;
        }
        #region Encoder Settings

        /// <summary>
        /// Sets encoder settings for a specified encoder ID.
        /// </summary>
        /// <param name="encoderID">Encoder ID is indexed from 0 (0..24)</param>
        /// <param name="encoderOption">Encoder options byte (bitmask 0x40 for four state encoders, 0x80 for turning encoder on)</param>
        /// <param name="pinChannelA">Encoder pin for channel A</param>
        /// <param name="pinChannelB">Encoder pin for channel B</param>
        /// <returns>True on success, false otherwise</returns>
        public virtual bool SetEncoderSettings(byte encoderID, byte encoderOption, byte pinChannelA, byte pinChannelB)
        {
            byte[] responseData = new byte[8];
            bool b = SendRequest(0x11, encoderID, encoderOption, pinChannelA, pinChannelB, ref responseData, 0);
            if (responseData[1] == 0)
                return b;
            else return false;
        }
        /// <summary>
        /// Sets encoder settings for a specified encoder ID that is acting as a wheel.
        /// </summary>
        /// <param name="encoderID">Encoder ID is indexed from 0 (0..24)</param>
        /// <param name="encoderEnabled">True to enable encoder, false if disabled.</param>
        /// <param name="pinChannelA">Encoder pin for channel A</param>
        /// <param name="pinChannelB">Encoder pin for channel B</param>
        /// <param name="macroID_DirA">Macro ID for direction A</param>
        /// <param name="macroID_DirB">Macro ID for direction B</param>
        /// <returns>True on success, false otherwise</returns>
        public virtual bool SetEncoderSettings(byte encoderID, bool encoderEnabled, byte pinChannelA, byte pinChannelB, byte macroID_DirA, byte macroID_DirB)
        {
            byte[] responseData = new byte[8];
            // The options byte combines enable bit 0 with 0x20 and 0x80, so an encoder configured
            // as a macro wheel keeps 0x80 set even when encoderEnabled is false (0xA0 off, 0xA1
            // on).
            bool b = SendRequest(0x11, encoderID, (byte)((encoderEnabled ? 1 : 0) + 0x20 + 0x80), pinChannelA, pinChannelB, ref responseData, 0);
            // The direction mappings are sent only if the previous step succeeded, so a failed
            // step leaves later steps unsent.
            b = b && SendRequest(0x12, encoderID, 0x00, macroID_DirA, 0x00, ref responseData, 0);
            b = b && SendRequest(0x13, encoderID, 0x00, macroID_DirB, 0x00, ref responseData, 0);

            // Only the status of the last request actually sent is checked; the statuses of
            // earlier steps are overwritten in the shared buffer.
            if (responseData[1] == 0)
                return b;
            else return false;
        }
        /// <summary>
        /// Sets encoder settings for a specified encoder ID that is acting as a button.
        /// </summary>
        /// <param name="encoderID">Encoder ID is indexed from 0 (0..24)</param>
        /// <param name="encoderEnabled">True to enable encoder, false if disabled.</param>
        /// <param name="pinChannelA">Encoder pin for channel A</param>
        /// <param name="pinChannelB">Encoder pin for channel B</param>
        /// <param name="KeyCode_DirA">Key code for direction A</param>
        /// <param name="KeyModifier_DirA">Key modifier for direction A</param>
        /// <param name="KeyCode_DirB">Key code for direction B</param>
        /// <param name="KeyModifier_DirB">Key modifier for direction B</param>
        /// <returns>True on success, false otherwise</returns>

        public virtual bool SetEncoderSettings(byte encoderID, bool encoderEnabled, byte pinChannelA, byte pinChannelB, byte KeyCode_DirA, byte KeyModifier_DirA, byte KeyCode_DirB, byte KeyModifier_DirB)
        {
            byte[] responseData = new byte[8];
            // The key variant uses 0x10 and 0x40 instead of 0x20 and 0x80, giving 0x50 when
            // disabled and 0x51 when enabled.
            bool b = SendRequest(0x11, encoderID, (byte)((encoderEnabled ? 1 : 0) + 0x10 + 0x40), pinChannelA, pinChannelB, ref responseData, 0);
            // Unlike the macro variant, the key modifier travels in the fourth byte alongside the
            // key code.
            b = b && SendRequest(0x12, encoderID, 0x00, KeyCode_DirA, KeyModifier_DirA, ref responseData, 0);
            b = b && SendRequest(0x13, encoderID, 0x00, KeyCode_DirB, KeyModifier_DirB, ref responseData, 0);

            if (responseData[1] == 0)
                return b;
            else return false;
        }

        /// <summary>
        /// Sets the encoder key map for direction A.
        /// </summary>
        /// <param name="encoderID">Encoder ID is indexed from 0 (0..24)</param>
        /// <param name="macroID">Macro ID for direction A</param>
        /// <returns>True on success, false otherwise</returns>
        public virtual bool SetEncoderKeyMappingDirA(byte encoderID, byte macroID)
        {
            byte[] responseData = new byte[8];
            bool b = SendRequest(0x12, encoderID, 0x00, macroID, 0x00, ref responseData, 0);
            if (responseData[1] == 0)
                return b;
            else return false;
        }
        /// <summary>
        /// Sets the encoder key map for direction A.
        /// </summary>
        /// <param name="encoderID">Encoder ID is indexed from 0 (0..24)</param>
        /// <param name="KeyCode">Key code for direction A</param>
        /// <param name="KeyModifier">Key modifier for direction A</param>
        /// <returns>True on success, false otherwise</returns>
        public virtual bool SetEncoderKeyMappingDirA(byte encoderID, byte KeyCode, byte KeyModifier)
        {
            byte[] responseData = new byte[8];
            bool b = SendRequest(0x12, encoderID, 0x00, KeyCode, KeyModifier, ref responseData, 0);
            if (responseData[1] == 0)
                return b;
            else return false;
        }

        /// <summary>
        /// Sets the encoder key map for direction B.
        /// </summary>
        /// <param name="encoderID">Encoder ID is indexed from 0 (0..24)</param>
        /// <param name="macroID">Macro ID for direction B</param>
        /// <returns>True on success, false otherwise</returns>
        public virtual bool SetEncoderKeyMappingDirB(byte encoderID, byte macroID)
        {
            byte[] responseData = new byte[8];
            bool b = SendRequest(0x13, encoderID, 0x00, macroID, 0x00, ref responseData, 0);
            if (responseData[1] == 0)
                return b;
            else return false;
        }
        /// <summary>
        /// Sets the encoder key map for direction B.
        /// </summary>
        /// <param name="encoderID">Encoder ID is indexed from 0 (0..24)</param>
        /// <param name="KeyCode">Key code for direction B</param>
        /// <param name="KeyModifier">Key modifier for direction B</param>
        /// <returns>True on success, false otherwise</returns>
        public virtual bool SetEncoderKeyMappingDirB(byte encoderID, byte KeyCode, byte KeyModifier)
        {
            byte[] responseData = new byte[8];
            bool b = SendRequest(0x13, encoderID, 0x00, KeyCode, KeyModifier, ref responseData, 0);
            if (responseData[1] == 0)
                return b;
            else return false;
        }


        /// <summary>
        /// Gets encoder value from a specified encoder ID (both normal and ultra fast)
        /// </summary>
        /// <param name="encoderID">Encoder ID is indexed from 0 (0..24)</param>
        /// <returns>True on success, false otherwise</returns>

        public virtual bool GetEncoderValue(byte encoderID, ref byte encoderValue)
        {
            byte[] responseData = new byte[8];
            bool b = SendRequest(0x19, encoderID, 0x00, 0x00, 0x00, ref responseData, 0);
            // A status byte of 0xff means the encoder ID was refused; the value is then reported
            // as 0 while the transfer result is still returned.
            if (responseData[1] != 0xff)
                encoderValue = responseData[2];
            else encoderValue = 0;
            return b;
        }
        /// <summary>
        /// Resets the encoder value for a specified encoder ID (both normal and ultra fast)
        /// </summary>
        /// <param name="encoderID">Encoder ID is indexed from 0 (0..24)</param>
        /// <returns>True on success, false otherwise</returns>

        public virtual bool ResetEncoderValue(byte encoderID)
        {
            byte[] responseData = new byte[8];
            bool b = SendRequest(0x1a, encoderID, 0x00, 0x00, 0x00, ref responseData, 0);
            return b;
        }
        /// <summary>
        /// Gets encoder RAW value for a specific encoder ID (both normal and ultra fast)
        /// </summary>
        /// <param name="encoderID">Encoder ID is indexed from 0 (0..25)</param>
        /// <param name="encoderValue">RAW encoder value</param>
        /// <returns>True on success, false otherwise</returns>

        public virtual bool GetEncoderRAWValue(byte encoderID, ref int encoderValue)
        {
            byte[] requestData = new byte[64];
            byte[] responseData = new byte[64];
            // IDs above 25 are refused before any transfer. The value is read from a 64-byte block
            // that holds 13 four-byte values.
            if (encoderID > 25) return false;
            bool b;
            int index;
            // Encoders 0..12 come from block 0x00 and encoders 13..25 from block 0x01, at offset
            // (ID minus 13) times 4; for example, ID 15 is read from bytes 8..11 of the second
            // block.
            if (encoderID < 13)
            {
                b = SendRequestEx(0xcd, 0x00, 0x00, 0x00, 0x00, ref requestData, ref responseData);
                // The byte cast is harmless because the largest offset is 12 times 4, which is 48.
                index = (byte)(encoderID * 4);
            }
            else
            {
                b = SendRequestEx(0xcd, 0x01, 0x00, 0x00, 0x00, ref requestData, ref responseData);
                index = (byte)((encoderID - 13) * 4);
            }
            // The four bytes are little-endian; the top byte shifted left by 24 fills the sign
            // bit, so bytes 0xFF,0xFF,0xFF,0xFF decode to -1.
            Int32 value = responseData[index++];
            value += (responseData[index++] << 8);
            value += (responseData[index++] << 16);
            value += (responseData[index] << 24);
            encoderValue = value;
            return b;
        }
        /// <summary>
        /// Gets encoder RAW value for encoder ID 1 to 13 (both normal and ultra fast)
        /// </summary>
        /// <param name="encoderValue">Array of 13 encoder values (indexed from 0)</param>
        /// <returns>True on success, false otherwise</returns>
        public virtual bool GetEncoders1_13_RAWValue(ref int[] encoderValue)
        {
            byte[] requestData = new byte[64];
            byte[] responseData = new byte[64];
            bool b = SendRequestEx(0xcd, 0x00, 0x00, 0x00, 0x00, ref requestData, ref responseData);
            // decode encoder values
            Int32 value;
            // The caller's array needs at least 13 entries; 13 four-byte values take 52 of the 64
            // response bytes.
            for (int encoderID = 0; encoderID < 13; encoderID++)
            {
                value = responseData[encoderID * 4];
                value += (responseData[encoderID * 4 + 1] << 8);
                value += (responseData[encoderID * 4 + 2] << 16);
                value += (responseData[encoderID * 4 + 3] << 24);
                encoderValue[encoderID] = value;
            }
            return b;
        }
        /// <summary>
        /// Gets encoder RAW value for encoder ID 14 to 25 (16-bit ultra fast encoder only)
        /// </summary>
        /// <param name="encoderValue">Array of 12 encoder values (indexed from 0)</param>
        /// <returns>True on success, false otherwise</returns>
        public virtual bool GetEncoders14_25_RAWValue(ref int[] encoderValue)
        {
            byte[] requestData = new byte[64];
            byte[] responseData = new byte[64];
            bool b = SendRequestEx(0xcd, 0x01, 0x00, 0x00, 0x00, ref requestData, ref responseData);
            // decode encoder values
            Int32 value;
            // This reads the same 0x01 block as the 14 to 26 variant but copies only the first 12
            // values.
            for (int encoderID = 0; encoderID < 12; encoderID++)
            {
                value = responseData[encoderID * 4];
                value += (responseData[encoderID * 4 + 1] << 8);
                value += (responseData[encoderID * 4 + 2] << 16);
                value += (responseData[encoderID * 4 + 3] << 24);
                encoderValue[encoderID] = value;
            }
            return b;
        }

        /// <summary>
        /// Gets encoder RAW value for encoder ID 14 to 26 (hybrid ultra fast encoders only)
        /// </summary>
        /// <param name="encoderValue">Array of 13 encoder values (indexed from 0)</param>
        /// <returns>True on success, false otherwise</returns>
        public virtual bool GetEncoders14_26_RAWValue(ref int[] encoderValue)
        {
            byte[] requestData = new byte[64];
            byte[] responseData = new byte[64];
            bool b = SendRequestEx(0xcd, 0x01, 0x00, 0x00, 0x00, ref requestData, ref responseData);
            // decode encoder values
            Int32 value;
            for (int encoderID = 0; encoderID < 13; encoderID++)
            {
                value = responseData[encoderID * 4];
                value += (responseData[encoderID * 4 + 1] << 8);
                value += (responseData[encoderID * 4 + 2] << 16);
                value += (responseData[encoderID * 4 + 3] << 24);
                encoderValue[encoderID] = value;
            }
            return b;
        }


        /// <summary>
        /// Sets encoders 1 to 13 RAW values (both normal and ultra fast)
        /// </summary>
        /// <param name="encoderValue">Array of 13 encoder values (indexed from 0)</param>
        /// <returns>True on success, false otherwise</returns>
        public virtual bool SetEncoders1_13_RAWValue(ref int[] encoderValue)
        {
            byte[] requestData = new byte[64];
            byte[] responseData = new byte[64];
            bool b;

            // encode encoder values:
            for (int encoderID = 0; encoderID < 13; encoderID++)
            {
                // Each value is split into little-endian bytes, the inverse of the read decoding;
                // a negative value is sent in two's complement form.
                requestData[encoderID * 4] = (byte)(encoderValue[encoderID] & 0xff);
                requestData[encoderID * 4 + 1] = (byte)((encoderValue[encoderID] >> 8) & 0xff);
                requestData[encoderID * 4 + 2] = (byte)((encoderValue[encoderID] >> 16) & 0xff);
                requestData[encoderID * 4 + 3] = (byte)((encoderValue[encoderID] >> 24) & 0xff);
            }
            // Write subcommands 0x0a and 0x0b match read blocks 0x00 and 0x01.
            b = SendRequestEx(0xcd, 0x0a, 0x00, 0x00, 0x00, ref requestData, ref responseData);
            return b;
        }
        /// <summary>
        /// Sets encoders 14 to 25 RAW values (ultra fast encoders only)
        /// </summary>
        /// <param name="encoderValue">Array of 12 encoder values (indexed from 0)</param>
        /// <returns>True on success, false otherwise</returns>

        public virtual bool SetEncoders14_25_RAWValue(ref int[] encoderValue)
        {
            byte[] requestData = new byte[64];
            byte[] responseData = new byte[64];
            bool b;

            // encode encoder values:
            for (int encoderID = 0; encoderID < 12; encoderID++)
            {
                requestData[encoderID * 4] = (byte)(encoderValue[encoderID] & 0xff);
                requestData[encoderID * 4 + 1] = (byte)((encoderValue[encoderID] >> 8) & 0xff);
                requestData[encoderID * 4 + 2] = (byte)((encoderValue[encoderID] >> 16) & 0xff);
                requestData[encoderID * 4 + 3] = (byte)((encoderValue[encoderID] >> 24) & 0xff);
            }
            b = SendRequestEx(0xcd, 0x0b, 0x00, 0x00, 0x00, ref requestData, ref responseData);
            return b;
        }


        /// <summary>
        /// Gets encoder settings for a specified encoder ID
        /// </summary>
        /// <param name="encoderID">Encoder ID is indexed from 0 (0..24)</param>
        /// <param name="encoderOption">Encoder options byte (bitmask 0x40 for four state encoders, 0x80 for turning encoder on)</param>
        /// <param name="pinChannelA">Encoder pin for channel A</param>
        /// <param name="pinChannelB">Encoder pin for channel B</param>
        /// <returns>True on success, false otherwise</returns>

        public virtual bool GetEncoderSettings(byte encoderID, ref byte encoderOption, ref byte pinChannelA, ref byte pinChannelB)
        {
            byte[] responseData = new byte[8];
            bool b = SendRequest(0x16, encoderID, 0x00, 0x00, 0x00, ref responseData, 0);
            // On a 0xff status the method returns false and leaves the ref outputs unchanged.
            if (responseData[1] != 0xff)
            {
                encoderOption = responseData[2];
                pinChannelA = responseData[3];
                pinChannelB = responseData[4];
            }
            else return false;
            return b;
        }

        /// <summary>
        /// Gets encoder key mapping for direction A (macro/key code and key modifier) for a specific encoder ID
        /// </summary>
        /// <param name="encoderID">Encoder ID is indexed from 0 (0..24)</param>
        /// <param name="KeyCodeMacroID">Key code or macro ID for direction A</param>
        /// <param name="KeyModifier">Key modifier for direction A</param>
        /// <returns>True on success, false otherwise</returns>

        public virtual bool GetEncoderKeyMappingDirA(byte encoderID, ref byte KeyCodeMacroID, ref byte KeyModifier)
        {
            byte[] responseData = new byte[8];
            bool b = SendRequest(0x17, encoderID, 0x00, 0x00, 0x00, ref responseData, 0);
            if (responseData[1] != 0xff)
            {
                // The key code or macro ID sits at offset 3 here, while offset 2 in this reply is
                // not used.
                KeyCodeMacroID = responseData[3];
                KeyModifier = responseData[4];
            }
            else return false;
            return b;
        }

        /// <summary>
        /// Gets encoder key mapping for direction B (macro/key code and key modifier) for a specific encoder ID
        /// </summary>
        /// <param name="encoderID">Encoder ID is indexed from 0 (0..24)</param>
        /// <param name="KeyCodeMacroID">Key code or macro ID for direction B</param>
        /// <param name="KeyModifier">Key modifier for direction B</param>
        /// <returns>True on success, false otherwise</returns>

        public virtual bool GetEncoderKeyMappingDirB(byte encoderID, ref byte KeyCodeMacroID, ref byte KeyModifier)
        {
            byte[] responseData = new byte[8];
            bool b = SendRequest(0x18, encoderID, 0x00, 0x00, 0x00, ref responseData, 0);
            if (responseData[1] != 0xff)
            {
                KeyCodeMacroID = responseData[3];
                KeyModifier = responseData[4];
            }
            else return false;
            return b;
        }


        #endregion Encoder Settings
        #region Fast Encoders

        /// <summary>
        /// Enables/disables fast encoders.
        /// </summary>
        /// <param name="status">0x00 - disables encoders, 0x01 - enables fast encoders.</param>
        public virtual bool SetFastEncodersStatus(byte status)
        {
            byte[] responseData = new byte[8];
            bool b = SendRequest(0xce, status, 0x00, 0x00, 0x00, ref responseData, 0);
            return b;
        }

        /// <summary>
        /// Enables/disables fast encoders.
        /// </summary>
        /// <param name="status">0x00 - disables encoders, 0x01 - enables fast encoders.</param>
        /// <param name="additionalOptions">See fast encoder options</param>

        public virtual bool SetFastEncodersStatusWOptions(byte status, byte additionalOptions)
        {
            byte[] responseData = new byte[8];
            bool b = SendRequest(0xce, status, additionalOptions, 0x00, 0x00, ref responseData, 0);
            return b;
        }

        /// <summary>
        /// Gets the current fast encoders status
        /// </summary>
        /// <param name="status">0x00 - encoders disabled, 0x01 - fast encoders enabled</param>

        public virtual bool GetFastEncodersStatus(ref byte status)
        {
            byte[] responseData = new byte[8];
            // Sending 0x02 as the status byte reads the status back instead of setting it, so 0x02
            // cannot be passed to SetFastEncodersStatus as a mode.
            bool b = SendRequest(0xce, 0x02, 0x00, 0x00, 0x00, ref responseData, 0);
            status = responseData[1];
            return b;
        }
        /// <summary>
        /// Gets the current fast encoders status
        /// </summary>
        /// <param name="status">0x00 - encoders disabled, 0x01 - fast encoders enabled</param>
        /// <param name="additionalOptions">0x00 - normal, 0x01 - Force source always to Pololu, 0x02 - Force source always HW optical, 0x03 - Force source always internal</param>

        public virtual bool GetFastEncodersStatusWOptions(ref byte status, ref byte additionalOptions)
        {
            byte[] responseData = new byte[8];
            bool b = SendRequest(0xce, 0x02, 0x00, 0x00, 0x00, ref responseData, 0);
            status = responseData[1];
            additionalOptions = responseData[2];
            return b;
        }

        /// <summary>
        /// Sets ultra fast encoders configuration (up to 3).
        /// </summary>
        /// <param name="enabled">0x00 - disabled, 0x01 - enabled.</param>
        /// <param name="settings">0x01 - Mode 2x (code 2x), 0x02 - Mode 4x, 0x04 - two pins (disables the I0 input), 0x08 - LOT filter inverted, 0x10 - High speed (I0 used as PB when two pins are used)</param>
        /// <returns>True on success, false otherwise</returns>
        public virtual bool SetUltraFastEncodersSettings(byte enabled, byte settings)
        {
            byte[] requestData = new byte[64];
            byte[] responseData = new byte[64];
            bool b = SendRequestEx(0x1c, enabled, settings, 0x00, 0x00, ref requestData, ref responseData);
            return b;
        }

        /// <summary>
        /// Sets ultra fast encoders configuration (up to 3).
        /// </summary>
        /// <param name="enabled">0x00 - disabled, 0x01 - enabled.</param>
        /// <param name="settings">0x01 - Mode 2x (code 2x), 0x02 - Mode 4x, 0x04 - two pins (disables the I0 input), 0x08 - LOT filter inverted, 0x10 - High speed (I0 used as PB when two pins are used)</param>
        /// <param name="filter">0x01: No filtering, 0x02: LOT 1, 0x03: LOT 2, 0x04: LOT 3, 0x05: LOT 4, 0x06: LOT 5, 0x07: LOT 6, 0x08: LOT 7, 0x09: LOT 8 (default), 0x0A: LOT 9 , 0x0B: LOT 10, 0x0C: LOT 11, 0x0D: LOT 12, 0x0E: LOT 13, 0x0F: LOT 14, 0x10: LOT 15</param>
        /// <returns>True on success, false otherwise</returns>
        public virtual bool SetUltraFastEncodersSettings(byte enabled, byte settings, int filter)
        {
            byte[] requestData = new byte[64];
            byte[] responseData = new byte[64];
            // The filter is sent as four little-endian bytes in the payload, while the enable and
            // settings bytes travel in the header.
            requestData[0] = (byte)(filter & 0xff);
            requestData[1] = (byte)((filter >> 8) & 0xff);
            requestData[2] = (byte)((filter >> 16) & 0xff);
            requestData[3] = (byte)((filter >> 24) & 0xff);
            bool b = SendRequestEx(0x1c, enabled, settings, 0x00, 0x00, ref requestData, ref responseData);
            return b;
        }

        /// <summary>
        /// Sets ultra fast encoders configuration (up to 3).
        /// </summary>
        /// <param name="enabled">0x00 - disabled, 0x01 - enabled.</param>
        /// <param name="settings">0x01 - Mode 2x (code 2x), 0x02 - Mode 4x, 0x04 - two pins (disables the I0 input), 0x08 - LOT filter inverted, 0x10 - High speed (I0 used as PB when two pins are used)</param>
        /// <param name="filter">0x01: No filtering, 0x02: LOT 1, 0x03: LOT 2, 0x04: LOT 3, 0x05: LOT 4, 0x06: LOT 5, 0x07: LOT 6, 0x08: LOT 7, 0x09: LOT 8 (default), 0x0A: LOT 9 , 0x0B: LOT 10, 0x0C: LOT 11, 0x0D: LOT 12, 0x0E: LOT 13, 0x0F: LOT 14, 0x10: LOT 15</param>
        /// <returns>True on success, false otherwise</returns>
        public virtual bool SetUltraFastEncodersSettings(byte enabled, byte settings, int filter, byte resetOnIndex)
        {
            byte[] requestData = new byte[64];
            byte[] responseData = new byte[64];
            requestData[0] = (byte)(filter & 0xff);
            requestData[1] = (byte)((filter >> 8) & 0xff);
            requestData[2] = (byte)((filter >> 16) & 0xff);
            requestData[3] = (byte)((filter >> 24) & 0xff);
            bool b = SendRequestEx(0x1c, enabled, settings, resetOnIndex, 0x00, ref requestData, ref responseData);
            return b;
        }

        /// <summary>
        /// Gets ultra fast encoders configuration
        /// </summary>
        /// <param name="enabled">0x00 - disabled, 0x01 - enabled.</param>
        /// <param name="settings">0x01 - Mode 2x (code 2x), 0x02 - Mode 4x, 0x04 - two pins (disables the I0 input), 0x08 - LOT filter inverted, 0x10 - High speed (I0 used as PB when two pins are used)</param>
        /// <returns>True on success, false otherwise</returns>
        public virtual bool GetUltraFastEncodersSettings(ref byte enabled, ref byte settings)
        {
            byte[] responseData = new byte[8];
            // 0xff in the enable slot means read, not set. This 8-byte form returns the enable
            // flag and settings at offsets 1 and 2, while the extended form below puts them at 4
            // and 5, after the filter.
            bool b = SendRequest(0x1c, 0xff, 0x00, 0x00, 0x00, ref responseData, 0);
            enabled = responseData[1];
            settings = responseData[2];
            return b;
        }
        /// <summary>
        /// Gets ultra fast encoders configuration
        /// </summary>
        /// <param name="enabled">0x00 - disabled, 0x01 - enabled.</param>
        /// <param name="settings">0x01 - Mode 2x (code 2x), 0x02 - Mode 4x, 0x04 - two pins (disables the I0 input), 0x08 - LOT filter inverted, 0x10 - High speed (I0 used as PB when two pins are used)</param>
        /// <param name="filter">0x01: No filtering, 0x02: LOT 1, 0x03: LOT 2, 0x04: LOT 3, 0x05: LOT 4, 0x06: LOT 5, 0x07: LOT 6, 0x08: LOT 7, 0x09: LOT 8 (default), 0x0A: LOT 9 , 0x0B: LOT 10, 0x0C: LOT 11, 0x0D: LOT 12, 0x0E: LOT 13, 0x0F: LOT 14, 0x10: LOT 15</param>
        /// <returns>True on success, false otherwise</returns>
        public virtual bool GetUltraFastEncodersSettings(ref byte enabled, ref byte settings, ref int filter)
        {
            byte[] requestData = new byte[64];
            byte[] responseData = new byte[64];
            bool b = SendRequestEx(0x1c, 0xff, 0x00, 0x00, 0x00, ref requestData, ref responseData);
            filter = responseData[0] + (responseData[1] << 8) + (responseData[2] << 16) + (responseData[3] << 24);
            enabled = responseData[4];
            settings = responseData[5];
            return b;
        }

        #endregion Fast Encoders
        #region Counters
        /// <summary>
        /// Gets PoKeys device tick counter value. Tick counter is a 32-bit counter that is incremented with configured frequency (default is 1000 Hz) and is used for general timing purposes and for digital counters frequency measurements. 
        /// </summary>
        /// <returns>True on success, false otherwise</returns>
        public virtual bool GetTickCounter(ref uint tickCounter)
        {
            byte[] responseData = new byte[8];
            bool b = SendRequest(0xcf, 0x00, 0x00, 0x00, 0x00, ref responseData, 0);
            uint value;
            // The 32-bit tick count is little-endian starting at offset 1; the uint casts keep the
            // top byte from going negative.
            value = (uint)responseData[1];
            value += (uint)responseData[2] << 8;
            value += (uint)responseData[3] << 16;
            value += (uint)responseData[4] << 24;
            tickCounter = value;
            return b;
        }

        /// <summary>
        /// Gets values from all of the digital counters. When digital counter is configured for frequency measurements, the unit of the counter value is Hz. 
        /// </summary>
        /// <param name="countersValues">By default, the digital counter returns the number of rising edges since the last counter reset - a Int32 or an Int64 value. 
        /// If digital counters is configured for frequency measurements, the value is in Hz.
        /// The order of counter values are ascending (e.g. counter 1, counter 2, counter 3, ... , counter n).</param>
        /// <returns>True on success, false otherwise</returns>
        public virtual bool GetDigitalCountersValues(ref int[] countersValues)
        {
            byte[] requestData = new byte[64];
            byte[] responseData = new byte[64];
            bool b = true;
            bool lastBatchBlockIsDone = false;
            int value = 0;
            int counterIndex = 0;
            // Pins that have a counter are queued 13 at a time, because one 64-byte reply holds 13
            // four-byte values.
            for (int k = 0; k < 55; k++)
            {
                if (IsCounterAvailable((byte)k))
                {
                    lastBatchBlockIsDone = false;
                    // requestData carries the pin IDs, and each reply value is written back to
                    // countersValues at the index of its pin, so that array needs at least 55
                    // entries.
                    requestData[counterIndex] = (byte)k;
                    counterIndex++;
                    if (counterIndex >= 13)
                    {
                        // The payload is built in requestData and the reply read from
                        // responseData, in that order, so each value lines up with the pin ID in
                        // the same slot.
                        b = b & SendRequestEx(0xd8, 0x00, 0x00, 0x00, 0x00, ref requestData, ref responseData);
                        for (int slot = 0; slot < 13; slot++)
                        {
                            value = responseData[slot * 4];
                            value += responseData[slot * 4 + 1] << 8;
                            value += responseData[slot * 4 + 2] << 16;
                            value += responseData[slot * 4 + 3] << 24;
                            countersValues[requestData[slot]] = value;
                        }
                        lastBatchBlockIsDone = true;
                        counterIndex = 0;
                    }
                }
            }
            // A partial final batch is sent here. Its slots past counterIndex still hold pin IDs
            // from the previous full batch, or 0 if there was none, so those entries are
            // overwritten with whatever the board returns for them.
            if (!lastBatchBlockIsDone)
            {
                // When no pin has a counter, this still sends one request, with all IDs 0, and
                // writes slot 0 of countersValues.
                b = b & SendRequestEx(0xd8, 0x00, 0x00, 0x00, 0x00, ref requestData, ref responseData);
                for (int slot = 0; slot < 13; slot++)
                {
                    value = responseData[slot * 4];
                    value += responseData[slot * 4 + 1] << 8;
                    value += responseData[slot * 4 + 2] << 16;
                    value += responseData[slot * 4 + 3] << 24;
                    countersValues[requestData[slot]] = value;
                }
            }
            return b;
        }
        /// <summary>
        /// Sets direction pin numbers for digital counters. This feature is used for frequency meter mode where the sign of the wheel is defined by the value of the digital pin configured as direction pin. Set to 255 for "pin not configured".
        /// </summary>
        /// <param name="dirPins">Direction pins for counters. Indexed by pin ID. Values must be 0xff if not used!</param>
        /// <returns>True on success, false otherwise</returns>
        public virtual bool SetDigitalCounterDirectionPin(ref byte[] dirPins)
        {
            byte[] requestData = new byte[64];
            byte[] responseData = new byte[64];
            bool b = true;
            for (int k = 0; k < 55; k++)
                requestData[k] = dirPins[k];
            b = SendRequestEx(0xd9, 0x01, 0x00, 0x00, 0x00, ref requestData, ref responseData);
            return b;
        }
        /// <summary>
        /// Gets direction pin numbers for digital counters.
        /// </summary>
        /// <param name="dirPins">Direction pins. Indexed by pin ID. Values must be 0xff if not used!</param>
        /// <returns>True on success, false otherwise</returns>

        public virtual bool GetDigitalCounterDirectionPin(ref byte[] dirPins)
        {
            byte[] requestData = new byte[64];
            byte[] responseData = new byte[64];
            bool b = true;
            b = SendRequestEx(0xd9, 0x00, 0x00, 0x00, 0x00, ref requestData, ref responseData);
            for (int k = 0; k < 55; k++)
                dirPins[k] = responseData[k];
            return b;
        }
        /// <summary>
        /// Gets has the pin with a given ID a counter enabled.
        /// </summary>
        /// <param name="pinID"></param>
        /// <returns>True if available, false otherwise</returns>
        public virtual bool IsCounterAvailable(byte pinID)
        {
            // Counter availability depends on the device type reported by GetDeviceType; types not
            // listed in the switch get false.
            eDeviceTypes dt = (eDeviceTypes)GetDeviceType();
            bool[] counterAvailable56U = new bool[]{
                true, true, false, false, true, 
                true, false, false, true, false, 
                true, false, false, false, true, 
                true, false, false, true, true, 
                true, true, true, true, true, 
                true, true, true, false, false, 
                false, false, false, false, false, 
                false, false, false, false, false, 
                true, true, true, true, false, 
                true, false, true, true, false, 
                false, false, false, false, false, 
                false, false
            };
            bool[] counterAvailable56CNC = new bool[]{
                    true, true, true, true, true, true, false, false, 
                    true, true, true, false, false, false, true, true, 
                    false, false, true, true, false, false, false, false, 
                    false, false, false, false, false, false, false, false, 
                    true, true, true, true, true, 
                    true, false, false, true, true, 
                    true, true, false, false, false, 
                    false, false, false, false, false, false, false, false
            };
            switch (dt)
            {
                case eDeviceTypes.PoKeys56U:
                case eDeviceTypes.PoKeys56E:
                case eDeviceTypes.PoKeys57Uv0:
                case eDeviceTypes.PoKeys57Ev0:
                case eDeviceTypes.PoKeys57U:
                case eDeviceTypes.PoKeys57E:
                    // The tables hold at least 55 entries and are indexed by pin ID, so the bound
                    // check keeps the index inside the table.
                    if (pinID >= 55) return false;
                    return counterAvailable56U[pinID];
                case eDeviceTypes.PoKeys57CNC:
                    if (pinID >= 55) return false;
                    return counterAvailable56CNC[pinID];
                case eDeviceTypes.PoKeys57CNCdb25:
                    return false;
                case eDeviceTypes.PoKeys57Utest:
                case eDeviceTypes.PoKeys57Utest5x:
                    return false;
                case eDeviceTypes.PoKeys57Industrial:
                    // Only pins 8 to 12 have counters on this device type.
                    if ((pinID >= 8) && (pinID <= 12)) return true;
                    return false;

            }
            return false;
        }

        /// <summary>
        /// Clears/resets digital counters values to zero.
        /// </summary>
        /// <returns>True on success, false otherwise</returns>

        public virtual bool ResetDigitalCounters()
        {
            byte[] responseData = new byte[8];
            bool b = SendRequest(0x1d, 0x00, 0x00, 0x00, 0x00, ref responseData, 0);
            return b;
        }

        #endregion Counters
        #region Directly Controlling Inputs and Outputs

        /// <summary>
        /// Returns each input logical state as a string. Separator is a string which is inserted between the input status. To get individual status result from the string, do str[index1] when separator is of zero length (e.g. str = GetInputStatesAsString("");, in this case str[0] is I0 status), if separator is one character (e.g. str = GetInputStatesAsString(";")), index of input is 2 * inputIndex (e.g. str[0] -> I0 status, str[2] -> I1 status).
        /// </summary>
        /// <returns>Output string to perform the operation.</returns>
        public virtual string GetInputStatesAsString(string separator)
        {
            byte[] requestData = new byte[64];
            byte[] responseData = new byte[64];
            bool b = SendRequestEx(0xcc, 0x00, 0x00, 0x00, 0x00, ref requestData, ref responseData);
            if (!b) return null;
            // 7 bytes of 8 bits give 56 states, but the join uses only the first 55.
            string[] states = new string[56];
            for (int k = 0; k < 7; k++)
                for (int p = 0; p < 8; p++)
                {
                    // Bit p of byte k is input k*8+p; for example, byte 1 bit 2 is input 10.
                    if ((responseData[k] & (1 << p)) > 0) states[k * 8 + p] = "1"; else states[k * 8 + p] = "0";
                }
            return String.Join(separator, states, 0, 55);

        }

        /// <summary>
        /// Gets the specified input state.
        /// </summary>
        /// <param name="pinID">Pin ID for which the input state is returned.</param>
        /// <param name="inputState">Input status.</param>
        /// <returns>True if operation succeded.</returns>
        public virtual bool GetInput(byte pinID, ref bool inputState)
        {
            byte[] responseData = new byte[8];
            bool b = SendRequest(0x30, pinID, 0x00, 0x00, 0x00, ref responseData, 0);
            inputState = responseData[2] > 0;
            if (responseData[1] == 0)
                return b;
            else return false;
        }
        /// <summary>
        /// Gets the specified input state.
        /// </summary>
        /// <param name="pinID">Pin ID for which the input state is returned.</param>
        /// <returns>Input state.</returns>
        public virtual bool GetInput(byte pinID)
        {
            byte[] responseData = new byte[8];
            // The transfer result and the status byte are ignored, so a failed request reads as
            // input low.
            SendRequest(0x30, pinID, 0x00, 0x00, 0x00, ref responseData, 0);
            return (responseData[2] > 0);
        }
        /// <summary>
        /// Gets the specified input state.
        /// </summary>
        /// <param name="pinID">Pin ID for which the input state is returned.</param>
        /// <returns>Input state (1/0).</returns>
        public virtual int GetInputI(byte pinID)
        {
            bool[] inputState = new bool[32];
            // Pins 0..31 come from the first block read and pins 32 and up from the second, at
            // index pinID minus 32; pin IDs of 64 or more go past the 32-entry array.
            if (pinID < 32)
            {
                BlockGetInput1(ref inputState);
                if (!inputState[pinID]) return 0;
                else return 1;
            }
            else
            {
                BlockGetInput2(ref inputState);
                if (!inputState[pinID - 32]) return 0;
                else return 1;
            }
        }

        /// <summary>
        /// Sets the specified output state.
        /// </summary>
        /// <param name="pinID">Select pin for which you would like to change the output state.</param>
        /// <param name="outputState">Logical state of the pin.</param>
        /// <returns>True if the operation succeded.</returns>
        public virtual bool SetOutput(byte pinID, bool outputState)
        {
            byte[] responseData = new byte[8];
            // The state byte is inverted: true is sent as 0 and false as 1.
            bool b = SendRequest(0x40, pinID, (byte)((outputState) ? 0 : 1), 0x00, 0x00, ref responseData, 0);
            if (responseData[1] == 0)
                return b;
            else return false;
        }
        #endregion Directly Controlling Inputs and Outputs

        #region General API Reques

        /// <summary>
        /// Saves configuration to the device's non-volatile memory. The configuration is then retained even if the device is powered off. Function uses API URI 187.
        /// </summary>
        /// <returns>True if the operation succeded.</returns>
        public virtual bool SaveConfiguration()
        {
            byte[] lpRequest = new byte[64];
            byte[] lpResponse = new byte[64];
            // The 0xBB header with 0xAA and 0x55 in bytes 2 and 3 is built by hand here instead of
            // through SendRequest; byte 1 selects the operation (0x50 save, 0x51 save and lock,
            // 0x52 clear).
            lpRequest[0] = 0xBB;
            lpRequest[1] = 0x50;
            lpRequest[2] = 0xAA;
            lpRequest[3] = 0x55;
            lpRequest[4] = 0x00;
            lpRequest[5] = 0x00;
            // RequestID is incremented and stored in the header in one step, so each save, lock or
            // clear request carries a new ID; as a byte it wraps from 255 back to 0.
            lpRequest[6] = this.RequestID = (byte)(this.RequestID + 1);
            lpRequest[7] = 0x00;
            // The checksum is computed over the header with byte 7 still zero, so byte 7 must be
            // cleared before the call and written only afterwards; setting it in another order
            // changes the checksum the board checks.
            lpRequest[7] = CalculateChecksum(ref lpRequest);
            // On a network connection the report is sent without reading any reply, so this path
            // returns true whatever the board does.
            if (this.ConnectionType == ePoKeysDeviceConnectionType.NetworkDevice)
            {
                this.SendEthReportEx(ref lpRequest);
            }
            else
            {
                // When NapakaPriPrenosu is already set, nothing is sent over USB and the method
                // still returns true.
                if (!this.NapakaPriPrenosu)
                {
                    // A nonzero force or use flag selects the fast interface; if it is not
                    // connected, the force flag makes the call fail, while the use flag alone
                    // falls back to the normal report below.
                    if (iForceFastInterface + iUseFastInterface > 0)
                    {
                        if (fastInterface.Connected == false)
                        {
                            if (iForceFastInterface > 0) return false;
                        }
                        else
                        {
                            lpResponse = new byte[64];
                            // Only the fast interface path reports a real result; the normal USB
                            // path below always returns true once it has run.
                            return this.SendRequestFast(lpRequest, ref lpResponse);
                        }
                    }

                    this.SendReport(ref lpRequest);
                    // The 200 ms wait before reading the reply gives the board time to finish the
                    // operation before GetReport is called; shortening it can read a reply that is
                    // not ready yet.
                    System.Threading.Thread.Sleep(200);
                    this.GetReport(ref lpResponse);
                    // The flag is cleared whether or not the reply was read correctly.
                    this.NapakaPriPrenosu = false;
                }
            }
            return true;
        }

        public virtual bool SaveConfigurationAndSetDeviceLock()
        {
            // This busy-waits on CommunicationInProgress and then sets it; the check and the set
            // are separate steps, so two threads can pass the loop together.
            while (CommunicationInProgress) { }
            CommunicationInProgress = true;
            byte[] lpRequest = new byte[64];
            byte[] lpResponse = new byte[64];
            lpRequest[0] = 0xBB;
            lpRequest[1] = 0x51;
            lpRequest[2] = 0xAA;
            lpRequest[3] = 0x55;
            lpRequest[4] = 0x00;
            lpRequest[5] = 0x00;
            lpRequest[6] = this.RequestID = (byte)(this.RequestID + 1);
            lpRequest[7] = 0x00;
            lpRequest[7] = CalculateChecksum(ref lpRequest);

            if (this.ConnectionType == ePoKeysDeviceConnectionType.NetworkDevice)
            {
                this.SendEthReportEx(ref lpRequest);
            }
            else
            {
                if (iForceFastInterface + iUseFastInterface > 0)
                {
                    if (fastInterface.Connected == false)
                    {
                        if (iForceFastInterface > 0)
                        {
                            // Every early return must clear CommunicationInProgress, or later
                            // callers spin forever in the loop above.
                            CommunicationInProgress = false;
                            return false;
                        }
                    }
                    else
                    {
                        lpResponse = new byte[64];
                        bool fastResult = this.SendRequestFast(lpRequest, ref lpResponse);
                        // The fast interface result is captured before the flag is cleared, so the
                        // flag is released before the result is returned.
                        CommunicationInProgress = false;
                        return fastResult;
                    }
                }

                this.SendReport(ref lpRequest);
                System.Threading.Thread.Sleep(200);
                this.GetReport(ref lpResponse);
                this.NapakaPriPrenosu = false;
            }
            CommunicationInProgress = false;
            return true;
        }



        /// <summary>
        /// Clears device's non-volatile memory configuration. The configuration is still kept present in the RAM memory. Function uses API URI 188.
        /// </summary>
        /// <returns>True if the operation succeded.</returns>
        public virtual bool ClearConfiguration()
        {
            byte[] lpRequest = new byte[64];
            byte[] lpResponse = new byte[64];
            lpRequest[0] = 0xBB;
            lpRequest[1] = 0x52;
            lpRequest[2] = 0xAA;
            lpRequest[3] = 0x55;
            lpRequest[4] = 0x00;
            lpRequest[5] = 0x00;
            lpRequest[6] = this.RequestID = (byte)(this.RequestID + 1);
            lpRequest[7] = 0x00;
            lpRequest[7] = CalculateChecksum(ref lpRequest);
            if (this.ConnectionType == ePoKeysDeviceConnectionType.NetworkDevice)
            {
                this.SendEthReportEx(ref lpRequest);
            }
            else
            {
                // Unlike SaveConfiguration, this path does not test NapakaPriPrenosu before
                // sending.
                if (iForceFastInterface + iUseFastInterface > 0)
                {
                    if (fastInterface.Connected == false)
                    {
                        // With the fast interface forced but not connected, the clear is not sent
                        // at all.
                        if (iForceFastInterface > 0) return false;
                    }
                    else
                    {
                        lpResponse = new byte[64];
                        return this.SendRequestFast(lpRequest, ref lpResponse);
                    }
                }

                this.SendReport(ref lpRequest);
                System.Threading.Thread.Sleep(200);
                this.GetReport(ref lpResponse);
                this.NapakaPriPrenosu = false;
            }

            return true;
        }



        #endregion General API Requests
        #region Joystick Mapping Functions

        /// <summary>
        /// Sets the joystick mapping. Called Set joystick axes and button inputs configuration in the API specification.
        /// </summary>
        /// <param name="axesMapping">Array of 6 bytes, each bit corresponds to a physical ADC or encoder channel of the device (e.g. ADC0 or I0).  ADC output can be used for axes inputs, and mask 0x20 can be used for fast encoders or encoder indexes 6-12 (mask 40), encoder index 6-13 for 13-bit encoder add masks 0x80 and 0x20. Pin with index 6-7 use HW optimized decoding for four state encoders. 0xff values are ignored.</param>
        /// <param name="buttonsMapping">Array of 32 bytes, each containing pins and encoder indexes which map to joystick buttons (0-31). Function/special function pins can also be mapped to buttons. Mask 0x80 is used for "joystick center reset" feature. 0xff values are ignored.</param>
        public virtual bool SetJoystickMapping(ref byte[] axesMapping, ref byte[] buttonsMapping)
        {
            byte[] responseData = new byte[64];
            bool b;
            byte[] requestData = new byte[64];
            for (int k = 0; k < 6; k++)
            {
                requestData[k] = axesMapping[k];
            }
            for (int k = 0; k < 32; k++)
            {
                // Buttons follow the six axis bytes, taking payload bytes 6..37; HAT pins follow
                // at bytes 38..41.
                requestData[6 + k] = buttonsMapping[k];
            }
            b = SendRequestEx(0x65, 0x01, 0x00, 0x00, 0x00, ref requestData, ref responseData);
            return b;
        }

        /// <summary>
        /// Sets the joystick mapping. Called Set joystick axes and button inputs configuration in the API specification.
        /// </summary>
        /// <param name="axesMapping">Array of 6 bytes, each bit corresponds to a physical ADC or encoder channel of the device (e.g. ADC0 or I0).  ADC output can be used for axes inputs, and mask 0x20 can be used for fast encoders or encoder indexes 6-12 (mask 40), encoder index 6-13 for 13-bit encoder add masks 0x80 and 0x20. Pin with index 6-7 use HW optimized decoding for four state encoders. 0xff values are ignored.</param>
        /// <param name="buttonsMapping">Array of 32 bytes, each containing pins and encoder indexes which map to joystick buttons (0-31). Function/special function pins can also be mapped to buttons. Mask 0x80 is used for "joystick center reset" feature. 0xff values are ignored.</param>
        /// <param name="HATpins">Up to 4 HAT switches can be mapped. This array maps pins for all operations (4 pins for each HAT switch).</param>
        public virtual bool SetJoystickMapping(ref byte[] axesMapping, ref byte[] buttonsMapping, ref byte[] HATpins)
        {
            byte[] responseData = new byte[64];
            bool b;
            byte[] requestData = new byte[64];
            for (int k = 0; k < 6; k++)
            {
                requestData[k] = axesMapping[k];
            }
            for (int k = 0; k < 32; k++)
            {
                requestData[6 + k] = buttonsMapping[k];
            }
            for (int k = 0; k < 4; k++)
            {
                requestData[38 + k] = HATpins[k];
            }
            b = SendRequestEx(0x65, 0x01, 0x00, 0x00, 0x00, ref requestData, ref responseData);
            return b;
        }

        /// <summary>
        /// Gets the joystick mapping. Called Set joystick axes and button inputs configuration in the API specification.
        /// </summary>
        /// <param name="axesMapping">Array of 6 bytes, each bit corresponds to a physical ADC or encoder channel of the device (e.g. ADC0 or I0).  ADC output can be used for axes inputs, and mask 0x20 can be used for fast encoders or encoder indexes 6-12 (mask 40), encoder index 6-13 for 13-bit encoder add masks 0x80 and 0x20. Pin with index 6-7 use HW optimized decoding for four state encoders. 0xff values are ignored.</param>
        /// <param name="buttonsMapping">Array of 32 bytes, each containing pins and encoder indexes which map to joystick buttons (0-31). Function/special function pins can also be mapped to buttons. Mask 0x80 is used for "joystick center reset" feature. 0xff values are ignored.</param>
        public virtual bool GetJoystickMapping(ref byte[] axesMapping, ref byte[] buttonsMapping)
        {
            byte[] responseData = new byte[64];
            bool b;
            byte[] requestData = new byte[64];
            b = SendRequestEx(0x60, 0x01, 0x00, 0x00, 0x00, ref requestData, ref responseData);
            for (int k = 0; k < 6; k++)
            {
                axesMapping[k] = responseData[k];
            }
            for (int k = 0; k < 32; k++)
            {
                // Bit 0x80 is masked off, so the triggered flag is dropped from the plain mapping.
                buttonsMapping[k] = (byte)(responseData[6 + k] & 0x7F);
            }
            return b;
        }


        /// <summary>
        /// Gets the joystick mapping. Called Set joystick axes and button inputs configuration in the API specification.
        /// </summary>
        /// <param name="axesMapping">Array of 6 bytes, each bit corresponds to a physical ADC or encoder channel of the device (e.g. ADC0 or I0).  ADC output can be used for axes inputs, and mask 0x20 can be used for fast encoders or encoder indexes 6-12 (mask 40), encoder index 6-13 for 13-bit encoder add masks 0x80 and 0x20. Pin with index 6-7 use HW optimized decoding for four state encoders. 0xff values are ignored.</param>
        /// <param name="buttonsMapping">Array of 32 bytes, each containing pins and encoder indexes which map to joystick buttons (0-31). Function/special function pins can also be mapped to buttons. Mask 0x80 is used for "joystick center reset" feature. 0xff values are ignored.</param>
        /// <param name="HATpins">Up to 4 HAT switches can be mapped. This array maps pins for all operations (4 pins for each HAT switch).</param>
        public virtual bool GetJoystickMapping(ref byte[] axesMapping, ref byte[] buttonsMapping, ref byte[] HATpins)
        {
            byte[] responseData = new byte[64];
            bool b;
            byte[] requestData = new byte[64];
            b = SendRequestEx(0x60, 0x01, 0x00, 0x00, 0x00, ref requestData, ref responseData);
            for (int k = 0; k < 6; k++)
            {
                axesMapping[k] = responseData[k];
            }
            for (int k = 0; k < 32; k++)
            {
                buttonsMapping[k] = (byte)(responseData[6 + k] & 0x7F);
            }
            for (int k = 0; k < 4; k++)
            {
                HATpins[k] = responseData[38 + k];
            }
            return b;
        }

        /// <summary>
        /// Sets joystick triggered button mapping.
        /// </summary>
        /// <param name="triggeredMappingEnabled">Array of 32 bytes, with bool TRUE on elements that use the triggered button mapping</param>
        /// <param name="axesMapping">Array of 6 bytes, each bit corresponds to a physical ADC or encoder channel of the device (e.g. ADC0 or I0).  ADC output can be used for axes inputs, and mask 0x20 can be used for fast encoders or encoder indexes 6-12 (mask 40), encoder index 6-13 for 13-bit encoder add masks 0x80 and 0x20. Pin with index 6-7 use HW optimized decoding for four state encoders. 0xff values are ignored.</param>
        /// <param name="buttonsMappingDown">Array of 32 bytes, each containing pins and encoder indexes which map to joystick buttons (0-31). Function/special function pins can also be mapped to buttons. Mask 0x80 is used for "joystick center reset" feature. 0xff values are ignored.</param>
        /// <param name="buttonsMappingUp">Array of 32 bytes, each containing pins and encoder indexes which map to joystick buttons (0-31). Function/special function pins can also be mapped to buttons. Mask 0x80 is used for "joystick center reset" feature. 0xff values are ignored.</param>
        public virtual bool SetJoystickTriggeredMapping(ref bool[] triggeredMappingEnabled, ref byte[] axesMapping, ref byte[] buttonsMappingDown, ref byte[] buttonsMappingUp)
        {
            byte[] responseData = new byte[64];
            bool b;
            byte[] requestData = new byte[64];
            for (int k = 0; k < 6; k++)
            {
                requestData[k] = axesMapping[k];
            }
            for (int k = 0; k < 32; k++)
            {
                // Bit 0x80 marks a button as triggered, so button indexes must fit in 7 bits.
                requestData[6 + k] = (byte)(buttonsMappingDown[k] | ((!triggeredMappingEnabled[k]) ? 0x00 : 0x80));
            }
            b = SendRequestEx(0x65, 0x01, 0x00, 0x00, 0x00, ref requestData, ref responseData);
            for (int k = 0; k < 32; k++)
            {
                // The up mappings overwrite bytes 6..37 while the axis bytes stay from the first
                // request; they are sent with 0x66 only if 0x65 succeeded.
                requestData[6 + k] = buttonsMappingUp[k];
            }
            b = b ? SendRequestEx(0x66, 0x01, 0x00, 0x00, 0x00, ref requestData, ref responseData) : false;
            return b;
        }

        /// <summary>
        /// Sets joystick triggered button mapping.
        /// </summary>
        /// <param name="triggeredMappingEnabled">Array of 32 bytes, with bool TRUE on elements that use the triggered button mapping</param>
        /// <param name="axesMapping">Array of 6 bytes, each bit corresponds to a physical ADC or encoder channel of the device (e.g. ADC0 or I0).  ADC output can be used for axes inputs, and mask 0x20 can be used for fast encoders or encoder indexes 6-12 (mask 40), encoder index 6-13 for 13-bit encoder add masks 0x80 and 0x20. Pin with index 6-7 use HW optimized decoding for four state encoders. 0xff values are ignored.</param>
        /// <param name="buttonsMappingDown">Array of 32 bytes, each containing pins and encoder indexes which map to joystick buttons (0-31). Function/special function pins can also be mapped to buttons. Mask 0x80 is used for "joystick center reset" feature. 0xff values are ignored.</param>
        /// <param name="buttonsMappingUp">Array of 32 bytes, each containing pins and encoder indexes which map to joystick buttons (0-31). Function/special function pins can also be mapped to buttons. Mask 0x80 is used for "joystick center reset" feature. 0xff values are ignored.</param>
        /// <param name="HATpins">Up to 4 HAT switches can be mapped. This array maps pins for all operations (4 pins for each HAT switch).</param>
        public virtual bool SetJoystickTriggeredMapping(ref bool[] triggeredMappingEnabled, ref byte[] axesMapping, ref byte[] buttonsMappingDown, ref byte[] buttonsMappingUp, ref byte[] HATpins)
        {
            byte[] responseData = new byte[64];
            bool b;
            byte[] requestData = new byte[64];
            for (int k = 0; k < 6; k++)
            {
                requestData[k] = axesMapping[k];
            }
            for (int k = 0; k < 32; k++)
            {
                requestData[6 + k] = (byte)(buttonsMappingDown[k] | ((!triggeredMappingEnabled[k]) ? 0x00 : 0x80));
            }
            for (int k = 0; k < 4; k++)
            {
                requestData[38 + k] = HATpins[k];
            }

            b = SendRequestEx(0x65, 0x01, 0x00, 0x00, 0x00, ref requestData, ref responseData);
            for (int k = 0; k < 32; k++)
            {
                requestData[6 + k] = buttonsMappingUp[k];
            }
            b = b ? SendRequestEx(0x66, 0x01, 0x00, 0x00, 0x00, ref requestData, ref responseData) : false;
            return b;
        }

        /// <summary>
        /// Gets joystick triggered button mapping.
        /// </summary>
        /// <param name="triggeredMappingEnabled">Array of 32 bytes, with bool TRUE on elements that use the triggered button mapping</param>
        /// <param name="axesMapping">Array of 6 bytes, each bit corresponds to a physical ADC or encoder channel of the device (e.g. ADC0 or I0).  ADC output can be used for axes inputs, and mask 0x20 can be used for fast encoders or encoder indexes 6-12 (mask 40), encoder index 6-13 for 13-bit encoder add masks 0x80 and 0x20. Pin with index 6-7 use HW optimized decoding for four state encoders. 0xff values are ignored.</param>
        /// <param name="buttonsMappingDown">Array of 32 bytes, each containing pins and encoder indexes which map to joystick buttons (0-31). Function/special function pins can also be mapped to buttons. Mask 0x80 is used for "joystick center reset" feature. 0xff values are ignored.</param>
        /// <param name="buttonsMappingUp">Array of 32 bytes, each containing pins and encoder indexes which map to joystick buttons (0-31). Function/special function pins can also be mapped to buttons. Mask 0x80 is used for "joystick center reset" feature. 0xff values are ignored.</param>
        public virtual bool GetJoystickTriggeredMapping(ref bool[] triggeredMappingEnabled, ref byte[] axesMapping, ref byte[] buttonsMappingDown, ref byte[] buttonsMappingUp)
        {
            byte[] responseData = new byte[64];
            bool b;
            byte[] requestData = new byte[64];
            b = SendRequestEx(0x60, 0x01, 0x00, 0x00, 0x00, ref requestData, ref responseData);
            for (int k = 0; k < 6; k++)
            {
                axesMapping[k] = responseData[k];
            }

            for (int k = 0; k < 32; k++)
            {
                // 0xff means the button is unmapped; it is reported as 0 and not triggered, not as
                // 0x7F.
                if (responseData[6 + k] != 0xff)
                {
                    buttonsMappingDown[k] = (byte)(responseData[6 + k] & 0x7F);
                    triggeredMappingEnabled[k] = (responseData[6 + k] & 0x80) > 0;
                }
                else
                {
                    buttonsMappingDown[k] = 0x00;
                    triggeredMappingEnabled[k] = false;
                }
            }
            // The up mappings come from 0x61 at the same offsets and are copied without masking.
            b = b && SendRequestEx(0x61, 0x01, 0x00, 0x00, 0x00, ref requestData, ref responseData);
            for (int k = 0; k < 32; k++)
                buttonsMappingUp[k] = responseData[6 + k];
            return b;
        }

        #endregion Joystick Mapping Functions

    }
}
