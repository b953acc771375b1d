/*
 * Carries a caller's unmanaged structure to device requests and back. COM_Execute,
 * COM_GetNetworkDeviceData, COM_PoNET, COM_Options and the two failsafe COM_ methods copy a struct
 * in from a pointer with Marshal.PtrToStructure. They fill or act on it, then copy it back with
 * Marshal.StructureToPtr. If either copy fails they show an error box and return false.
 * COM_ExecuteInner works through a flag mask in a fixed order of sections, and each section maps
 * struct arrays to and from temporary buffers around device calls. The options, failsafe and
 * reports-server methods pack and unpack fields at fixed offsets of 64-byte buffers sent through
 * SendRequestEx or SendRequestExFull.
 */
using System;
using System.Collections.Generic;


using System.Runtime.InteropServices;


using System.IO.Ports;
using System.Net;
using System.Net.Sockets;




using System.Timers;



using System.Windows.Forms;

using System.Linq;

namespace PoKeysDevice_DLL
{
    //#### SOURCE CODE: DEVICE.CS ####
    //#############################################
    //#############################################
    ///////////////////////////////////////////////
    /// DEVICE FUNCTIONS
    ///////////////////////////////////////////////
    //#############################################
    //#############################################

    public partial class PoKeysDevice
    {
        /// <summary>
        /// Runs one section for each flag bit set in command, always in the order they appear
        /// below. Most sections fold their call results into result with &amp;=, so one failed call
        /// makes the method return false, but later sections still run. For example, GetDeviceData
        /// | GetDigitalPinValues fills the device data and then reads the input bits. devStat is
        /// passed by ref, so all changes reach the caller's copy.
        /// </summary>
        public virtual bool COM_ExecuteInner(ref sPoKeysDeviceStatus devStat, ePoKeysDLLOperations command)
        {
            byte[] lcdLine = new byte[64];
            byte[] lcdReply = new byte[64];
            // Starts true; if command has none of the tested bits set, nothing is sent and the
            // method returns true.
            bool result = true;

            int i;

            // part 1 - device data
            if ((command & ePoKeysDLLOperations.GetDeviceData) > 0)
            {
                // The three checked calls write straight into DeviceData fields by ref. The two
                // name strings are plain assignments whose outcome does not affect result.
                result &= (GetUserID(ref devStat.DeviceData.UserID));
                result &= (GetDeviceIDEx(ref devStat.DeviceData.SerialNumber, ref devStat.DeviceData.FirmwareVersionMajor, ref devStat.DeviceData.FirmwareVersionMinor));
                result &= (GetBuildDate(ref devStat.DeviceData.BuildDate));
                devStat.DeviceData.DeviceHWName = GetDeviceTypeName();
                devStat.DeviceData.DeviceName = GetDeviceName();
            }

            // part 6.1 - pins configuration
            if ((command & ePoKeysDLLOperations.GetPinConfiguration) > 0)
            {
                // These 64-byte buffers are reused by the four reads below, and only entries 0..54
                // (55 pins) are copied into Pins.
                byte[] tempP = new byte[64];
                byte[] tempC = new byte[64];

                result &= (GetAllPinConfiguration(ref tempP, ref tempC));
                for (i = 0; i < 55; i++)
                {
                    devStat.Pins[i].PinFunction = tempP[i];
                    // Stored as 0 or 1. CounterOptions is only overwritten when a counter is
                    // available; otherwise it keeps whatever value the struct held on entry.
                    devStat.Pins[i].DigitalCounterAvailable = (byte)(IsCounterAvailable((byte)i) ? 1 : 0);
                    if (devStat.Pins[i].DigitalCounterAvailable > 0) devStat.Pins[i].CounterOptions = tempC[i];
                }

                result &= (GetAllPinKeyMapping(ref tempP));
                for (i = 0; i < 55; i++)
                {
                    // Bit value 2 of PinFunction gates the key mapping: with it set the device's
                    // value is kept, otherwise the field is forced to 0. For example, PinFunction
                    // 0x06 keeps the mapping and 0x04 yields 0. This test relies on PinFunction
                    // having been filled by the first loop.
                    if ((devStat.Pins[i].PinFunction & 2) > 0)
                    {
                        devStat.Pins[i].MappingType = tempP[i];
                    }
                    else devStat.Pins[i].MappingType = 0;
                }

                result &= (GetAllPinKeyCodes(ref tempP));
                for (i = 0; i < 55; i++)
                {
                    if ((devStat.Pins[i].PinFunction & 2) > 0)
                    {
                        devStat.Pins[i].KeyCodeMacroID = tempP[i];
                    }
                    else devStat.Pins[i].KeyCodeMacroID = 0;
                }

                result &= (GetAllPinKeyModifierss(ref tempP));
                for (i = 0; i < 55; i++)
                {
                    if ((devStat.Pins[i].PinFunction & 2) > 0)
                    {
                        devStat.Pins[i].KeyModifier = tempP[i];
                    }
                    else devStat.Pins[i].KeyModifier = 0;
                }

                byte[] tempDownKey = new byte[55];
                byte[] tempDownModifier = new byte[55];
                byte[] tempUpKey = new byte[55];
                byte[] tempUpModifier = new byte[55];

                // Unlike the three mappings above, triggered down/up key codes and modifiers are
                // copied for all 55 pins whatever PinFunction holds.
                result &= (GetTriggeredInputMapping(ref tempDownKey, ref tempDownModifier, ref tempUpKey, ref tempUpModifier));
                for (i = 0; i < 55; i++)
                {
                    devStat.Pins[i].downKeyCodeMacroID = tempDownKey[i];
                    devStat.Pins[i].downKeyModifier = tempDownModifier[i];

                    devStat.Pins[i].upKeyCodeMacroID = tempUpKey[i];
                    devStat.Pins[i].upKeyModifier = tempUpModifier[i];
                }
            }

            // part 6.1.1 - pins configuration write
            if ((command & ePoKeysDLLOperations.SetPinConfiguration) > 0)
            {
                // The write path mirrors the read path but sends the mapping fields as they are,
                // without the PinFunction bit-2 gate. Each loop overwrites entries 0..54 of the
                // shared buffer before its Set call, and entries 55..63 stay zero.
                byte[] tempP = new byte[64];
                byte[] tempC = new byte[64];

                for (i = 0; i < 55; i++)
                {
                    tempC[i] = devStat.Pins[i].CounterOptions;
                    tempP[i] = devStat.Pins[i].PinFunction;
                }
                result &= SetAllPinConfiguration(ref tempP, ref tempC);

                for (i = 0; i < 55; i++)
                {
                    tempP[i] = devStat.Pins[i].MappingType;
                }
                result &= SetAllPinKeyMapping(ref tempP);

                for (i = 0; i < 55; i++)
                {
                    tempP[i] = devStat.Pins[i].KeyCodeMacroID;
                }
                result &= SetAllPinKeyCodes(ref tempP);

                for (i = 0; i < 55; i++)
                {
                    tempP[i] = devStat.Pins[i].KeyModifier;
                }
                result &= SetAllPinKeyModifierss(ref tempP);

                byte[] tempDownKey = new byte[55];
                byte[] tempDownModifier = new byte[55];
                byte[] tempUpKey = new byte[55];
                byte[] tempUpModifier = new byte[55];

                for (i = 0; i < 55; i++)
                {
                    tempDownKey[i] = devStat.Pins[i].downKeyCodeMacroID;
                    tempDownModifier[i] = devStat.Pins[i].downKeyModifier;

                    tempUpKey[i] = devStat.Pins[i].upKeyCodeMacroID;
                    tempUpModifier[i] = devStat.Pins[i].upKeyModifier;
                }
                result &= SetTriggeredInputMapping(ref tempDownKey, ref tempDownModifier, ref tempUpKey, ref tempUpModifier);
            }

            // part 6.2 - encoders configuration
            if ((command & ePoKeysDLLOperations.GetPeripheralConfiguration) > 0)
            {
                // Buffers hold 26 bytes while the loops move 25 encoders. Options, A/B channel
                // pins and the two direction key mappings go to Encoders[i], and fast and
                // ultra-fast encoder settings are read by ref straight into devStat fields.
                byte[] tempP = new byte[26];
                byte[] tempC = new byte[26];

                result &= (GetAllEncoderOptions(ref tempP));
                for (i = 0; i < 25; i++)
                {
                    devStat.Encoders[i].encoderOptions = tempP[i];
                }


                result &= (GetAllEncoderChannelPinMappings(ref tempP, ref tempC));
                for (i = 0; i < 25; i++)
                {
                    devStat.Encoders[i].channelApin = tempP[i];
                    devStat.Encoders[i].channelBpin = tempC[i];
                }

                result &= (GetAllEncoderKeyMappingsDirA(ref tempP, ref tempC));
                for (i = 0; i < 25; i++)
                {
                    devStat.Encoders[i].dirAkeyCode = tempP[i];
                    devStat.Encoders[i].dirAkeyModifier = tempC[i];
                }

                result &= (GetAllEncoderKeyMappingsDirB(ref tempP, ref tempC));
                for (i = 0; i < 25; i++)
                {
                    devStat.Encoders[i].dirBkeyCode = tempP[i];
                    devStat.Encoders[i].dirBkeyModifier = tempC[i];
                }

                result &= (GetFastEncodersStatusWOptions(ref devStat.FastEncodersConfiguration, ref devStat.FastEncodersOptions));

                result &= (GetUltraFastEncodersSettings(ref devStat.UltraFastEncoderConfiguration, ref devStat.UltraFastEncoderOptions));
            }
            // Same order as the read section: options, channel pins, direction A keys, direction B
            // keys, then fast and ultra-fast settings. The last two pass their values rather than
            // by ref.
            if ((command & ePoKeysDLLOperations.SetPeripheralConfiguration) > 0)
            {
                byte[] tempP = new byte[26];
                byte[] tempC = new byte[26];

                for (i = 0; i < 25; i++)
                {
                    tempP[i] = devStat.Encoders[i].encoderOptions;
                }
                result &= SetAllEncoderOptions(ref tempP);

                for (i = 0; i < 25; i++)
                {
                    tempP[i] = devStat.Encoders[i].channelApin;
                    tempC[i] = devStat.Encoders[i].channelBpin;
                }
                result &= SetAllEncoderChannelPinMappings(ref tempP, ref tempC);

                for (i = 0; i < 25; i++)
                {
                    tempP[i] = devStat.Encoders[i].dirAkeyCode;
                    tempC[i] = devStat.Encoders[i].dirAkeyModifier;
                }
                result &= SetAllEncoderKeyMappingsDirA(ref tempP, ref tempC);

                for (i = 0; i < 25; i++)
                {
                    tempP[i] = devStat.Encoders[i].dirBkeyCode;
                    tempC[i] = devStat.Encoders[i].dirBkeyModifier;
                }
                result &= SetAllEncoderKeyMappingsDirB(ref tempP, ref tempC);

                result &= (SetFastEncodersStatusWOptions(devStat.FastEncodersConfiguration, devStat.FastEncodersOptions));

                result &= (SetUltraFastEncodersSettings(devStat.UltraFastEncoderConfiguration, devStat.UltraFastEncoderOptions));
            }

            // part 4.7 - digital IO
            byte[] outputReport = new byte[64];
            // Outputs are packed eight pins per byte, lowest bit first. Pin i sets bit i % 8 of
            // byte i / 8, so pin 10 sets 0x04 in byte 1, and pins 0..54 use bytes 0..6. Any
            // nonzero DigitalOutputValue counts as on.
            byte[] inputReport = new byte[64];
            // Lets a combined set-and-get use one exchange. GetFullDeviceReport sends the outputs
            // and also fills inputReport, so the get section skips GetFullDeviceReportIn.
            bool reportReceived = false;
            if ((command & ePoKeysDLLOperations.SetDigitalPinValues) > 0)
            {
                // prepare temp reg data
                for (i = 0; i < 55; i++)
                {
                    if (devStat.Pins[i].DigitalOutputValue > 0)
                    {
                        outputReport[i / 8] |= (byte)(1 << (i % 8));
                    }
                }

                result &= (GetFullDeviceReport(ref outputReport, ref inputReport));
                reportReceived = true;
            }
            if ((command & ePoKeysDLLOperations.GetDigitalPinValues) > 0)
            {
                if (!reportReceived)
                {
                    result &= (GetFullDeviceReportIn(ref inputReport));
                    reportReceived = true;
                }

                // write reg in struct
                for (i = 0; i < 55; i++)
                {
                    // Unpacks with the same bit layout as the outputs; pin 10 reads bit 0x04 of
                    // inputReport[1]. Any set bit is stored as 1, otherwise 0.
                    devStat.Pins[i].DigitalInputValue = (byte)(((inputReport[i / 8] & (1 << (i % 8))) > 0) ? 1 : 0);
                }
            }

            // part 6.3 - get raw encoder values
            if ((command & ePoKeysDLLOperations.GetEncoderValues) > 0)
            {
                // Raw values arrive in two blocks of 13. The first fills Encoders 0..12; the
                // second fills 13..25 through index i - 13, so Encoders[13] takes tempP[0].
                int[] tempP = new int[13];

                result &= (GetEncoders1_13_RAWValue(ref tempP));
                for (i = 0; i < 13; i++)
                {
                    devStat.Encoders[i].encoderValue = tempP[i];
                }

                result &= (GetEncoders14_26_RAWValue(ref tempP));
                for (i = 13; i < 26; i++)
                {
                    devStat.Encoders[i].encoderValue = tempP[i - 13];
                }
            }
            if ((command & ePoKeysDLLOperations.SetEncoderValues) > 0)
            {
                // The first block sends Encoders 0..12. The same array is then refilled with
                // Encoders 13..24 at indices 0..11 for SetEncoders14_25_RAWValue.
                int[] tempP = new int[13];
                for (i = 0; i < 13; i++)
                {
                    tempP[i] = devStat.Encoders[i].encoderValue;
                }

                result &= (SetEncoders1_13_RAWValue(ref tempP));

                for (i = 13; i < 25; i++)
                {
                    tempP[i - 13] = devStat.Encoders[i].encoderValue;
                }

                result &= (SetEncoders14_25_RAWValue(ref tempP));
            }

            // part 6.4 - get analog values
            if ((command & ePoKeysDLLOperations.GetAnalogPinValues) > 0)
            {
                // Seven analog readings map onto Pins 40..46: tempP[0] goes to Pins[40] and
                // tempP[6] to Pins[46].
                int[] tempP = new int[7];
                result &= (GetAllAnalogInputs(ref tempP));
                for (i = 40; i < 47; i++)
                {
                    devStat.Pins[i].AnalogValue = tempP[i - 40];
                }
            }

            // part 6.5 - digital counters
            if ((command & ePoKeysDLLOperations.GetDigitalCounterValues) > 0)
            {
                // Counter values are stored for all 55 pins, including pins where
                // DigitalCounterAvailable is 0.
                int[] tempP = new int[55];
                result &= (GetDigitalCountersValues(ref tempP));
                for (i = 0; i < 55; i++)
                {
                    devStat.Pins[i].DigitalCounterValue = tempP[i];
                }
            }

            // part 6.10 - KB matrix configuration
            if ((command & ePoKeysDLLOperations.GetMatrixKeyboardConfiguration) > 0)
            {
                // Only the two 128-entry flag sets go through temporary bool arrays, which are
                // turned into 0/1 bytes below. Size, pin and key-code arrays are filled by ref
                // directly in devStat.matrixKB.
                bool[] tempMacroMapping = new bool[128];
                bool[] tempTrigMapping = new bool[128];

                result &= GetMatrixKeyboardConfiguration_TriggerSupport(ref devStat.matrixKB.matrixKBconfiguration, ref devStat.matrixKB.matrixKBwidth, ref devStat.matrixKB.matrixKBheight, ref devStat.matrixKB.matrixKBrowsPins, ref devStat.matrixKB.matrixKBcolumnsPins, ref tempMacroMapping, ref devStat.matrixKB.keyMappingKeyCode, ref devStat.matrixKB.keyMappingKeyModifier, ref tempTrigMapping, ref devStat.matrixKB.keyMappingKeyCodeUp, ref devStat.matrixKB.keyMappingKeyModifierUp);
                for (i = 0; i < 128; i++)
                {
                    devStat.matrixKB.macroMappingOptions[i] = (byte)(tempMacroMapping[i] ? 1 : 0);
                    devStat.matrixKB.keyMappingTriggeredKey[i] = (byte)(tempTrigMapping[i] ? 1 : 0);
                }
            }

            // part 6.10.1 - KB matrix configuration write
            if ((command & ePoKeysDLLOperations.SetMatrixKeyboardConfiguration) > 0)
            {
                // Any nonzero byte becomes true before the configuration is sent, so 0x01 and 0xFF
                // are treated alike.
                bool[] tempMacroMapping = new bool[128];
                bool[] tempTrigMapping = new bool[128];
                for (i = 0; i < 128; i++)
                {
                    tempMacroMapping[i] = (devStat.matrixKB.macroMappingOptions[i] > 0);
                    tempTrigMapping[i] = (devStat.matrixKB.keyMappingTriggeredKey[i] > 0);
                }
                result &= SetMatrixKeyboardConfiguration_TriggerSupport(ref devStat.matrixKB.matrixKBconfiguration, ref devStat.matrixKB.matrixKBwidth, ref devStat.matrixKB.matrixKBheight, ref devStat.matrixKB.matrixKBrowsPins, ref devStat.matrixKB.matrixKBcolumnsPins, ref tempMacroMapping, ref devStat.matrixKB.keyMappingKeyCode, ref devStat.matrixKB.keyMappingKeyModifier, ref tempTrigMapping, ref devStat.matrixKB.keyMappingKeyCodeUp, ref devStat.matrixKB.keyMappingKeyModifierUp);
            }

            if ((command & ePoKeysDLLOperations.GetMatrixKeyboardKeysStatus) > 0)
            {
                bool[] tempTrigMapping = new bool[128];
                // The 128 boolean states are stored in matrixKBvalues as 1 or 0.
                result &= GetMatrixKeyboardKeyStatus(ref tempTrigMapping);
                for (i = 0; i < 128; i++)
                {
                    devStat.matrixKB.matrixKBvalues[i] = (byte)(tempTrigMapping[i] ? 1 : 0);
                }
            }

            // part 6.12 - PWM
            if ((command & ePoKeysDLLOperations.SetPWMOutputs) > 0)
            {
                // set PWM values
                bool[] tempEN = new bool[6];
                uint[] tempPWM = new uint[6];
                // PWMperiod picks the action. If it is 0, only PWMinternalFrequency is read and
                // nothing is sent. If it is negative, only the six duty values go out through
                // SetPWMOutputsFast, and enabled flags are ignored. If it is positive, enabled
                // flags, period and duties are sent together. For example, PWMperiod = -1 sends
                // PWMduty[0..5] alone. The uint copy of the period is used only on the positive
                // path.
                uint tempPWMperiod = (uint)(devStat.PWMout.PWMperiod);

                if (tempPWMperiod == 0)
                {
                    // read internal frequency
                    devStat.PWMout.PWMinternalFrequency = GetPWMFrequency();
                }
                else
                {
                    if (devStat.PWMout.PWMperiod < 0)
                    {
                        for (i = 0; i < 6; i++)
                        {
                            tempPWM[i] = (uint)(devStat.PWMout.PWMduty[i]);
                        }
                        SetPWMOutputsFast(ref tempPWM);
                    }
                    else
                    {
                        for (int m = 0; m < 6; m++)
                        {
                            tempEN[m] = (devStat.PWMout.PWMenabledChannels[m] > 0);
                            tempPWM[m] = (uint)(devStat.PWMout.PWMduty[m]);
                        }
                        SetPWMOutputs(ref tempEN, ref tempPWMperiod, ref tempPWM);
                    }
                }
            }

            //#########################################
            // part 13.1 - LCD operations
            if ((command & ePoKeysDLLOperations.LCD) > 0) // smart panel LCD
            {
                // True only for the three PoKeys55 device types, which write each line with
                // LCDGotoXY and LCDPrint. All other types send raw line bytes with SendRequestEx.
                // GetDeviceType is called up to three times here.
                bool isPR48format = ((GetDeviceType() == (int)eDeviceTypes.PoKeys55v1) || (GetDeviceType() == (int)eDeviceTypes.PoKeys55v2) || (GetDeviceType() == (int)eDeviceTypes.PoKeys55v3));

                // first read the LCD information
                if (devStat.LCD.F_GetConfiguration > 0)
                {
                    LCDGetSettings(ref devStat.LCD.option, ref devStat.LCD.rows, ref devStat.LCD.cols);
                    devStat.LCD.F_GetConfiguration = 0;
                }
                // set new configuration
                if (devStat.LCD.F_SetConfiguration > 0)
                {
                    LCDSetSettings(devStat.LCD.option, devStat.LCD.rows, devStat.LCD.cols);
                    devStat.LCD.F_SetConfiguration = 0;
                }

                if (isPR48format)
                {
                    if (devStat.LCD.F_UpdateLine1 > 0)
                    {
                        LCDGotoXY(1, 1);
                        // Each byte becomes the char with the same code, so trailing zero bytes
                        // stay in the string as NUL characters. The text is cut to cols only when
                        // the array is longer; for example, a 32-byte line with cols 20 prints its
                        // first 20 characters.
                        string s = new string(getCharArray(devStat.LCD.line1));
                        if (s.Length > devStat.LCD.cols) s = s.Substring(0, (int)devStat.LCD.cols);
                        LCDPrint(s);
                        devStat.LCD.F_UpdateLine1 = 0;
                    }

                    if (devStat.LCD.F_UpdateLine2 > 0)
                    {
                        LCDGotoXY(1, 2);
                        string s = new string(getCharArray(devStat.LCD.line2));
                        if (s.Length > devStat.LCD.cols) s = s.Substring(0, (int)devStat.LCD.cols);
                        LCDPrint(s);
                        devStat.LCD.F_UpdateLine2 = 0;
                    }

                    if (devStat.LCD.F_UpdateLine3 > 0)
                    {
                        LCDGotoXY(1, 3);
                        string s = new string(getCharArray(devStat.LCD.line3));
                        if (s.Length > devStat.LCD.cols) s = s.Substring(0, (int)devStat.LCD.cols);
                        LCDPrint(s);
                        devStat.LCD.F_UpdateLine3 = 0;
                    }

                    if (devStat.LCD.F_UpdateLine4 > 0)
                    {
                        LCDGotoXY(1, 4);
                        string s = new string(getCharArray(devStat.LCD.line4));
                        if (s.Length > devStat.LCD.cols) s = s.Substring(0, (int)devStat.LCD.cols);
                        LCDPrint(s);
                        devStat.LCD.F_UpdateLine4 = 0;
                    }
                }
                else
                {
                    if (devStat.LCD.F_UpdateLine1 > 0)
                    {
                        // The 24-column clamp is written into devStat.LCD.cols, so the reduced
                        // value persists and is returned to the caller. The third SendRequestEx
                        // argument is 1 to 4, matching the line being sent.
                        if (devStat.LCD.cols > 24) { devStat.LCD.cols = 24; }
                        for (i = 0; i < devStat.LCD.cols; i++)
                        {
                            // lcdLine is shared by all four lines and never cleared, so a shorter line
                            // after a longer one carries the tail bytes of the earlier line.
                            lcdLine[i] = devStat.LCD.line1[i];
                        }
                        SendRequestEx(209, 133, 1, 0, 0, ref lcdLine, ref lcdReply);
                        devStat.LCD.F_UpdateLine1 = 0;
                    }
                    if (devStat.LCD.F_UpdateLine2 > 0)
                    {
                        if (devStat.LCD.cols > 24) { devStat.LCD.cols = 24; }
                        for (i = 0; i < devStat.LCD.cols; i++)
                        {
                            lcdLine[i] = devStat.LCD.line2[i];
                        }
                        SendRequestEx(209, 133, 2, 0, 0, ref lcdLine, ref lcdReply);
                        devStat.LCD.F_UpdateLine2 = 0;
                    }
                    if (devStat.LCD.F_UpdateLine3 > 0)
                    {
                        for (i = 0; i < 20; i++)
                        {
                            lcdLine[i] = devStat.LCD.line3[i];
                        }
                        SendRequestEx(209, 133, 3, 0, 0, ref lcdLine, ref lcdReply);
                        devStat.LCD.F_UpdateLine3 = 0;
                    }
                    if (devStat.LCD.F_UpdateLine4 > 0)
                    {
                        for (i = 0; i < 20; i++)
                        {
                            lcdLine[i] = devStat.LCD.line4[i];
                        }
                        SendRequestEx(209, 133, 4, 0, 0, ref lcdLine, ref lcdReply);
                        devStat.LCD.F_UpdateLine4 = 0;
                    }
                }
            } // LCD
            // Both displays are configured in one call from MatrixLED[0] and MatrixLED[1]; any
            // nonzero displayEnabled counts as enabled.
            if ((command & ePoKeysDLLOperations.SetMatrixLEDconf) > 0)
            {
                // set new configuration
                MatrixLEDSetSettings(devStat.MatrixLED[0].displayEnabled > 0, devStat.MatrixLED[0].rows, devStat.MatrixLED[0].columns,
                    devStat.MatrixLED[1].displayEnabled > 0, devStat.MatrixLED[1].rows, devStat.MatrixLED[1].columns);
            }
            if ((command & ePoKeysDLLOperations.SetMatrixLEDstat) > 0)
            {
                // Display data for both matrices is sent whenever this flag is set, whether or not
                // SetMatrixLEDconf ran in the same call.
                MatrixLED1Update(devStat.MatrixLED[0].data);
                MatrixLED2Update(devStat.MatrixLED[1].data);
            }

            // part 14 - PoExtBus
            if ((command & ePoKeysDLLOperations.poExtBusSet) > 0)
            {
                // set PoExtBus data
                AuxilaryBusSetData(1, devStat.PoExtBusData);
            }

            return result;
        }

        /// <summary>
        /// Widens each byte to a char with the same numeric value, so 0..255 map to U+0000..U+00FF
        /// and no text encoding is applied. The output length always equals the input length.
        /// </summary>
        private char[] getCharArray(byte[] input)
        {
            char[] output = new char[input.Length];
            for (int i = 0; i < input.Length; i++) output[i] = (char)input[i];
            return output;
        }

        /// <summary>
        /// Entry point for callers that hold an unmanaged sPoKeysDeviceStatus. When no device is
        /// connected it returns false before reading the pointer. If copying back fails, the device
        /// operations have already run, but the caller's memory does not receive the results.
        /// </summary>
        public virtual bool COM_Execute(IntPtr pkStruct, Int32 commandCodes)
        {
            bool result = true;

            if (!Connected()) return false;

            sPoKeysDeviceStatus devStat;

            // move data from pointer to struct
            try
            {
                devStat = (sPoKeysDeviceStatus)Marshal.PtrToStructure(pkStruct, typeof(sPoKeysDeviceStatus));
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 1", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // Bits that match no tested flag are simply ignored by COM_ExecuteInner.
            ePoKeysDLLOperations command = (ePoKeysDLLOperations)commandCodes;

            result = COM_ExecuteInner(ref devStat, command);

            // copy struct back to pointer
            try
            {
                // With fDeleteOld true, Marshal.StructureToPtr frees any unmanaged data held by
                // reference fields of the old block before writing the new values.
                Marshal.StructureToPtr(devStat, pkStruct, true);
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 2", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return result;
        }

        /// <summary>
        /// Unlike the other COM_ wrappers, this one does not check Connected(); it serves data from
        /// the EthDevice arrays filled by an earlier detection. Only the five fields below are
        /// replaced, and the rest of the caller's struct returns as copied in.
        /// </summary>
        public virtual bool COM_GetNetworkDeviceData(IntPtr ptStruct, Int32 deviceIndex)
        {
            bool result = true;

            if (deviceIndex >= EthDetectedDevices) return false;

            sPoKeysNetworkDeviceData networkDeviceInfo;

            // move data from pointer to struct

            try
            {
                networkDeviceInfo = (sPoKeysNetworkDeviceData)Marshal.PtrToStructure(ptStruct, typeof(sPoKeysNetworkDeviceData));
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 1", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            networkDeviceInfo.DHCPStatus = EthDeviceDHCP[deviceIndex];
            networkDeviceInfo.HostIP = EthDeviceHostIP[deviceIndex];
            networkDeviceInfo.IPAddress = EthDeviceIP[deviceIndex];
            // The serial number is cast to int for the struct field.
            networkDeviceInfo.SerialNumber = (int)EthDeviceSerial[deviceIndex];
            networkDeviceInfo.UserID = EthDeviceUserID[deviceIndex];

            // copy struct back to pointer
            try
            {
                Marshal.StructureToPtr(networkDeviceInfo, ptStruct, true);
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 2", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return result;
        }

        //#############################################
        //#############################################
        ///////////////////////////////////////////////
        /// PoNET FUNCTIONS
        ///////////////////////////////////////////////
        //#############################################
        //#############################################

        public virtual bool COM_PoNET(IntPtr poebpStruct, Int32 commandCodes, Int32 moduleID)
        {
            // Each flag runs one module operation and assigns result rather than ANDing it, so the
            // returned value is the outcome of the last operation that ran, or true if none did.
            // moduleID is cast to byte, so 256 becomes 0.
            bool result = true;

            if (!Connected()) return false;

            sPoNETDevice poebData;

            // move data from pointer to struct

            try
            {
                poebData = (sPoNETDevice)Marshal.PtrToStructure(poebpStruct, typeof(sPoNETDevice));
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 1", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            ePoNEToperations command = (ePoNEToperations)commandCodes;

            if ((command & ePoNEToperations.GetDeviceConfiguration) > 0)
            {
                result = PoNET_GetModuleSettings((byte)moduleID, ref poebData.moduleI2Caddress, ref poebData.moduleType, ref poebData.moduleSize, ref poebData.moduleOptions);
            }
            if ((command & ePoNEToperations.GetDeviceInputStatus) > 0)
            {
                result = PoNET_GetModuleStatus((byte)moduleID, ref poebData.keyData);
            }
            if ((command & ePoNEToperations.SetDeviceOutputStatus) > 0)
            {
                result = PoNET_SetModuleStatus((byte)moduleID, ref poebData.LEDData);
            }
            if ((command & ePoNEToperations.SetLEDPWMduty) > 0)
            {
                result = PoNET_SetPWM((byte)moduleID, poebData.PWMdutyCycle);
            }

            if ((command & ePoNEToperations.ReadLightSensor) > 0)
            {
                result = PoNET_GetLightIntensity((byte)moduleID, ref poebData.LightSensorValue);
            }

            // copy struct back to pointer
            try
            {
                Marshal.StructureToPtr(poebData, poebpStruct, true);
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 2", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return result;
        }


        //#############################################
        //#############################################
        ///////////////////////////////////////////////
        /// POKEYS OPTIONS FUNCTIONS
        ///////////////////////////////////////////////
        //#############################################
        //#############################################

        public virtual bool COM_Options(IntPtr poebpStruct, bool setOptions)
        {
            bool result = true;

            if (!Connected()) return false;

            sPoKeysOptions optionsData;

            // move data from pointer to struct

            try
            {
                optionsData = (sPoKeysOptions)Marshal.PtrToStructure(poebpStruct, typeof(sPoKeysOptions));
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 1", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // Neither call's return value is stored, so result stays true and only a failed
            // structure copy makes this method return false.
            if (setOptions) SetOptions(ref optionsData);
            else GetOptions(ref optionsData);

            // copy struct back to pointer
            try
            {
                Marshal.StructureToPtr(optionsData, poebpStruct, true);
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 2", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return result;
        }

        /// <summary>
        /// Sends request 143 with sub-code 0 and takes only reply byte 0 into ActivatedOptions; the
        /// other fields are left as they were.
        /// </summary>
        public virtual bool GetOptions(ref sPoKeysOptions opt)
        {
            byte[] ReceiveBuffer = new byte[64];
            byte[] SendBuffer = new byte[64];

            bool result = SendRequestEx(143, 0, 0, 0, 0, ref SendBuffer, ref ReceiveBuffer);
            if (!result) return false;
            opt.ActivatedOptions = ReceiveBuffer[0];
            return true;
        }

        public virtual bool SetOptions(ref sPoKeysOptions opt)
        {
            byte[] ReceiveBuffer = new byte[64];
            byte[] SendBuffer = new byte[64];

            // Copies the key to the start of the send buffer. Array.CopyTo throws if ActivationKey
            // is null or longer than 64 bytes. Sub-code 1 is used here, and reply byte 0 refreshes
            // ActivatedOptions so the caller sees the state after the write.
            opt.ActivationKey.CopyTo(SendBuffer, 0);
            bool result = SendRequestEx(143, 1, 0, 0, 0, ref SendBuffer, ref ReceiveBuffer);

            if (!result) return false;
            opt.ActivatedOptions = ReceiveBuffer[0];
            return true;
        }

        public virtual bool ClearOptions()
        {
            byte[] ReceiveBuffer = new byte[64];
            byte[] SendBuffer = new byte[64];

            // Sub-code 255 with an all-zero payload; the result is passed straight through.
            return SendRequestEx(143, 255, 0, 0, 0, ref SendBuffer, ref ReceiveBuffer);
        }

        //#############################################
        //#############################################
        ///////////////////////////////////////////////
        /// POKEYS FAILSAFE FUNCTIONS
        ///////////////////////////////////////////////
        //#############################################
        //#############################################

        public virtual bool GetFailsafeSettings(ref sPoKeysFailsafeSettings failsafeStruct)
        {
            byte[] ReceiveBuffer = new byte[64];
            byte[] SendBuffer = new byte[64];

            // SendRequestExFull's reply is read at absolute offsets. Bytes 3 and 4 carry the two
            // values that SetFailsafeSettings passes as its third and fourth arguments. The arrays
            // follow: IO in 8..14, PoExtBus in 15..24, PWM in 25..30. They are payload offsets
            // 0..22 of the write, shifted by 8.
            bool result = SendRequestExFull(0x81, 0x00, 0, 0, 0, ref SendBuffer, ref ReceiveBuffer);
            if (!result) return false;

            failsafeStruct.bFailSafeEnabled = ReceiveBuffer[3];
            failsafeStruct.bFailSafePeripherals = ReceiveBuffer[4];

            // Fresh arrays of the exact sizes replace whatever arrays the struct held, so their
            // lengths after this call are always 7, 10 and 6.
            failsafeStruct.bFailSafeIO = new byte[7];
            failsafeStruct.bFailSafePoExtBus = new byte[10];
            failsafeStruct.bFailSafePWM = new byte[6];

            for (int i = 0; i < 7; i++) failsafeStruct.bFailSafeIO[i] = ReceiveBuffer[8 + i];
            for (int i = 0; i < 10; i++) failsafeStruct.bFailSafePoExtBus[i] = ReceiveBuffer[15 + i];
            for (int i = 0; i < 6; i++) failsafeStruct.bFailSafePWM[i] = ReceiveBuffer[25 + i];

            return true;
        }

        public virtual bool COM_GetFailsafeSettings(IntPtr failSafeStruct)
        {
            bool result = true;

            if (!Connected()) return false;
            sPoKeysFailsafeSettings failsafeStruct;

            // move data from pointer to struct

            try
            {
                failsafeStruct = (sPoKeysFailsafeSettings)Marshal.PtrToStructure(failSafeStruct, typeof(sPoKeysFailsafeSettings));
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 1", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // The struct is copied back even when the read fails. In that case the fields keep
            // their copied-in values, because GetFailsafeSettings returns before assigning any.
            result = GetFailsafeSettings(ref failsafeStruct);

            // copy struct back to pointer
            try
            {
                Marshal.StructureToPtr(failsafeStruct, failSafeStruct, true);
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 2", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return result;
        }

        public virtual bool SetFailsafeSettings(ref sPoKeysFailsafeSettings failsafeStruct)
        {
            byte[] ReceiveBuffer = new byte[64];
            byte[] SendBuffer = new byte[64];

            // Packs IO, PoExtBus and PWM bytes back-to-back at payload offsets 0..6, 7..16 and
            // 17..22. The arrays must hold at least 7, 10 and 6 entries, otherwise indexing throws
            // IndexOutOfRangeException. The two flag bytes travel as call arguments, not in the
            // payload.
            for (int i = 0; i < 7; i++) SendBuffer[i] = failsafeStruct.bFailSafeIO[i];
            for (int i = 0; i < 10; i++) SendBuffer[7 + i] = failsafeStruct.bFailSafePoExtBus[i];
            for (int i = 0; i < 6; i++) SendBuffer[17 + i] = failsafeStruct.bFailSafePWM[i];

            bool result = SendRequestExFull(0x81, 0x01, failsafeStruct.bFailSafeEnabled, failsafeStruct.bFailSafePeripherals, 0, ref SendBuffer, ref ReceiveBuffer);
            if (!result) return false;

            return true;
        }

        public virtual bool COM_SetFailsafeSettings(IntPtr failSafeStruct)
        {
            bool result = true;

            if (!Connected()) return false;
            sPoKeysFailsafeSettings failsafeStruct;

            // move data from pointer to struct

            try
            {
                failsafeStruct = (sPoKeysFailsafeSettings)Marshal.PtrToStructure(failSafeStruct, typeof(sPoKeysFailsafeSettings));
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 1", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            result = SetFailsafeSettings(ref failsafeStruct);

            // copy struct back to pointer
            try
            {
                Marshal.StructureToPtr(failsafeStruct, failSafeStruct, true);
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 2", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return result;
        }


        public virtual bool GetReportsServerSettings(ref sPoKeysReportsServerSettings settings)
        {
            byte[] ReceiveBuffer = new byte[64];
            byte[] SendBuffer = new byte[64];

            bool result = SendRequestExFull(0xEF, 0, 0, 0, 0, ref SendBuffer, ref ReceiveBuffer);
            if (!result) return false;

            // Values are little-endian pairs; for example, reply bytes 8 = 0xE8 and 9 = 0x03 give
            // an update rate of 1000. Sub-code 0 returns the main fields, and sub-codes 1..5
            // return the header text.
            settings.iUpdateRate = (ushort)(ReceiveBuffer[8] + (ReceiveBuffer[9] << 8));
            settings.bServerIP = new byte[4];
            for (int i = 0; i < 4; i++) settings.bServerIP[i] = ReceiveBuffer[10 + i];
            settings.bRequestType = ReceiveBuffer[14];
            settings.bValueFormat = ReceiveBuffer[19];
            settings.bValueDelimiter = ReceiveBuffer[20];
            settings.bLineDelimiter = ReceiveBuffer[21];
            settings.iLastResult = (ushort)(ReceiveBuffer[15] + (ReceiveBuffer[16] << 8));
            settings.iPortNumber = (ushort)(ReceiveBuffer[17] + (ReceiveBuffer[18] << 8));

            settings.bRequestHeader = new byte[250];
            // Five chunks of 50 bytes, taken from reply bytes 8..57, fill the 250-byte header in
            // order, so chunk i lands at i * 50. If any request fails the method returns false
            // with the header only partly filled.
            for (int i = 0; i < 5; i++)
            {
                result = SendRequestExFull(0xEF, (byte)(0x01 + i), 0, 0, 0, ref SendBuffer, ref ReceiveBuffer);
                if (!result) return false;

                for (int m = 0; m < 50; m++) settings.bRequestHeader[i * 50 + m] = ReceiveBuffer[8 + m];
            }

            return result;
        }

        public virtual bool SetReportsServerSettings(ref sPoKeysReportsServerSettings settings)
        {
            byte[] ReceiveBuffer = new byte[64];
            byte[] SendBuffer = new byte[64];

            // The payload matches the reply's: rate at 0..1, IP at 2..5, type at 6, port at 9..10
            // (7..8 hold the last result in the reply), format fields at 11..13.
            SendBuffer[0] = (byte)(settings.iUpdateRate & 0xFF);
            // For example, a port of 8080 (0x1F90) is stored as byte 9 = 0x90 and byte 10 = 0x1F.
            SendBuffer[1] = (byte)(settings.iUpdateRate >> 8);
            for (int i = 0; i < 4; i++) SendBuffer[2 + i] = settings.bServerIP[i];
            SendBuffer[6] = settings.bRequestType;
            SendBuffer[9] = (byte)(settings.iPortNumber & 0xFF);
            SendBuffer[10] = (byte)(settings.iPortNumber >> 8);
            SendBuffer[11] = settings.bValueFormat;
            SendBuffer[12] = settings.bValueDelimiter;
            SendBuffer[13] = settings.bLineDelimiter;

            // The main block goes out with sub-code 0x0A before any header chunk. If it fails, no
            // header bytes are sent.
            bool result = SendRequestExFull(0xEF, 0x0A, 0, 0, 0, ref SendBuffer, ref ReceiveBuffer);
            if (!result) return false;

            // Header chunks use sub-codes 0x0B..0x0F and need bRequestHeader to hold at least 250
            // bytes. SendBuffer is reused: each chunk overwrites bytes 0..49, and bytes 50..63
            // stay zero because the main block wrote only 0..13. A failure partway leaves the
            // earlier chunks already sent.
            for (int i = 0; i < 5; i++)
            {
                for (int m = 0; m < 50; m++) SendBuffer[m] = settings.bRequestHeader[i * 50 + m];

                result = SendRequestExFull(0xEF, (byte)(0x0B + i), 0, 0, 0, ref SendBuffer, ref ReceiveBuffer);
                if (!result) return false;
            }

            return result;
        }
    } // device class
} // name space
