/*
 * Describes discovered devices, an OEM lock record and a USB device handle, and declares the
 * device contract that application code calls. PoKeysDeviceInfo gathers a serial number, device
 * data and a connection type for one device, and ToString turns them into a display label.
 * OEMLockData maps a fixed 32-byte image to typed fields and back: parse reads it from a buffer,
 * serialize writes it out, isValid checks only the header, and createNew builds a record that
 * passes that check. IPoKeysDevice lists the device operations; most return bool, and many hand
 * data back through ref parameters. Two enums pick the operation for the two Execute calls that
 * take them.
 */
using System;
using PoKeysDevice_DLL;

namespace PoKeysDevice_DLL
{
    /// <summary>
    /// Plain record for one discovered device, with public fields and no constructor. Until a
    /// caller fills them, SerialNumber is 0 and the reference-typed fields are null; ToString reads
    /// SerialNumber, deviceData and connectionType.
    /// </summary>
    public class PoKeysDeviceInfo
    {
        /// <summary>
        /// Builds the label in three steps: a serial prefix, an optional hardware part, then a
        /// connection tag. For serial 12345 with HWtype 0 over USB, the result is "SN 12345 [USB]".
        /// </summary>
        public override string ToString()
        {
            String stringToReturn = "SN " + this.SerialNumber.ToString();
            // A zero HWtype skips the whole hardware branch, so the label keeps only the serial
            // prefix and gets no name.
            if (this.deviceData.HWtype != 0)
            {
                stringToReturn += ": " + this.deviceData.DeviceHWName;

                // In recovery mode the serial prefix and hardware name are kept: for serial 12345
                // over Ethernet this gives "SN 12345: " + DeviceHWName + " - recovery mode
                // [Ethernet]".
                if (this.deviceData.deviceIsBootloader)
                {
                    stringToReturn += " - recovery mode";
                }
                else
                {
                    // This assignment replaces the whole string built so far, so the "SN" prefix
                    // and hardware name are dropped, and a normal device over USB reads DeviceName
                    // + " [USB]".
                    stringToReturn = this.deviceData.DeviceName;
                }
            }

            // Every connection type other than USBDevice is labelled as Ethernet, including any
            // value added to the enum later.
            if (this.connectionType == ePoKeysDeviceConnectionType.USBDevice)
            {
                stringToReturn += " [USB]";
            }
            else
            {
                stringToReturn += " [Ethernet]";
            }
            return stringToReturn;
        }

        public int SerialNumber;
        public sPoKeysDeviceData deviceData;
        public ePoKeysDeviceConnectionType connectionType;
        /// <summary>
        /// Neither this field nor the next is read by ToString, so a record can be labelled while
        /// they are unset.
        /// </summary>
        public sPoKeysNetworkDeviceData networkDeviceData;
        public PoKeysUSBDeviceObject USBDeviceDataObject;
    }

    /// <summary>
    /// Typed view of a fixed 32-byte lock image. The layout has header (4 bytes) at offset 0, OEMid
    /// (4) at 4, options (4) at 8, minFW (2) at 12 and misc (18) at 14, which adds up to 32. parse
    /// and serialize share this layout, and lockActive is not part of it.
    /// </summary>
    public class OEMLockData
    {
        /// <summary>
        /// Leaves header at 0, so a record made here fails isValid until a header is assigned. misc
        /// starts as 18 zero bytes and lockActive as false.
        /// </summary>
        public OEMLockData()
        {

        }

        /// <summary>
        /// Returns a record that passes isValid, with OEMid 0, every bit of options and minFW set,
        /// and misc left as 18 zero bytes. serialize on it yields a 32-byte image with those
        /// values.
        /// </summary>
        public static OEMLockData createNew()
        {
            OEMLockData emptyOEMlock = new OEMLockData();
            // This is the only value isValid accepts, so setting it here is what makes the new
            // record valid.
            emptyOEMlock.header = 0xDEADBEE5;
            emptyOEMlock.OEMid = 0;
            emptyOEMlock.options = 0xFFFFFFFF;
            emptyOEMlock.minFW = 0xFFFF;
            return emptyOEMlock;
        }
        /// <summary>
        /// Reads 32 bytes starting at offset. data must hold at least offset + 32 bytes, or
        /// BitConverter or Array.Copy throws, and a null data throws as well. The header is not
        /// checked here; call isValid on the result to know whether the bytes held a lock record.
        /// </summary>
        public static OEMLockData parse(byte[] data, int offset)
        {
            OEMLockData retObj = new OEMLockData();
            // BitConverter reads in the host's byte order, so the image is decoded with the same
            // order that serialize uses on that machine.
            retObj.header = BitConverter.ToUInt32(data, offset);
            retObj.OEMid = BitConverter.ToUInt32(data, offset + 4);
            retObj.options = BitConverter.ToUInt32(data, offset + 8);
            // minFW is two bytes wide, which is why misc starts at offset 14 rather than 16.
            retObj.minFW = BitConverter.ToUInt16(data, offset + 12);
            // Copies into the array that the field initializer made for this new object, so the
            // result does not share storage with data. Later changes to data do not reach it.
            Array.Copy(data, offset + 14, retObj.misc, 0, 18);
            return retObj;        
        }

        /// <summary>
        /// Writes the fields back into a new 32-byte array in the layout parse reads. For any 32
        /// bytes b, serialize(parse(b, 0)) gives the same bytes. lockActive is not written.
        /// </summary>
        public byte[] serialize()
        {
            // A fresh zero-filled array: every byte that is not copied in below stays 0, although
            // the five fields together fill all 32 bytes.
            byte[] data = new byte[32];
            BitConverter.GetBytes(this.header).CopyTo(data, 0);
            BitConverter.GetBytes(this.OEMid).CopyTo(data, 4);
            BitConverter.GetBytes(this.options).CopyTo(data, 8);
            BitConverter.GetBytes(this.minFW).CopyTo(data, 12);
            // misc must still have at least 18 elements; if a shorter array was assigned to the
            // public field, Array.Copy throws. Only its first 18 bytes are written.
            Array.Copy(this.misc, 0, data, 14, 18);
            return data;
        }

        /// <summary>
        /// Only the header is compared. A record with that header and any OEMid, options, minFW or
        /// misc counts as valid.
        /// </summary>
        public bool isValid()
        {
            if (this.header == 0xDEADBEE5)
            {
                return true;
            }
            return false;
        }

        public uint header;
        public uint OEMid;
        public uint options;
        public ushort minFW;
        /// <summary>
        /// Public and reassignable, so its length is not enforced; parse and serialize each move
        /// exactly 18 bytes.
        /// </summary>
        public byte[] misc = new byte[18];
        /// <summary>
        /// Kept only in memory: parse leaves it false and serialize ignores it, so it is lost on a
        /// round trip through bytes.
        /// </summary>
        public bool lockActive;
    }

    /// <summary>
    /// Holds a USB device path with a numeric type and serial. Only path and type come from the
    /// constructor.
    /// </summary>
    public class PoKeysUSBDeviceObject
    {
        /// <summary>
        /// type defaults to 0 when omitted. path is stored as given, so a null argument replaces
        /// the "" default with null.
        /// </summary>
        public PoKeysUSBDeviceObject(String path, int type = 0)
        {
            this.devicePath = path;
            this.deviceType = type;
        }

        public int deviceType;
        /// <summary>
        /// The "" initializer runs first and is then overwritten by the constructor argument.
        /// </summary>
        public String devicePath = "";
        /// <summary>
        /// Not set by the constructor, so it stays 0 until a caller assigns it.
        /// </summary>
        public int deviceSerial;
    }

    /// <summary>
    /// Contract for one device connection. Methods come in overload families that differ only by
    /// parameter types or counts, so the argument types a caller uses pick the overload. Because
    /// many outputs are ref arrays, an implementation may assign a new array, and the caller should
    /// read results from its own variable after the call.
    /// </summary>
    public interface IPoKeysDevice
    {
        //public main functionalities
        int GetDllMajorVersion();

        int GetDllMinorVersion();

        // USB device enumeration and connection
        int EnumerateDevices();

        // Ethernet device enumeration and connection
        bool SetNetworkDeviceIPAddressWithBroadcast(UInt32 deviceSerialNumber, byte[] ip_addr, byte useDHCP);
        /// <summary>
        /// Default values of optional parameters are fixed at the call site from the type used in
        /// the call. A call through IPoKeysDevice that omits them passes 5000 and false, whatever
        /// defaults an implementing class declares.
        /// </summary>
        bool StartEthernetDiscovery(int scanTime = 5000, bool blockExecution = false);
        bool StopEthernetDiscovery();
        bool isEthernetDiscoveryInProgress();
        int GetNumberOfDetectedNetworkDevices();
        String[] GetNetworkDevicesAddressses();
        String[] GetNetworkDevicesHostIP();
        byte[] GetNetworkDevicesDHCPstatus();
        UInt32[] GetNetworkDeviceSerialNumbers();
        String GetCurrentIPAddress();
        String GetNetworkDeviceAddress(int deviceIndex);
        String GetNetworkDeviceHostIP(int deviceIndex);
        bool ConnectToNetworkDevice_Probe(String address);
        bool GetConnectionProbeCompleteStatus();
        bool GetConnectionProbeStatus();
        bool ConnectToNetworkDevice(String address);
        void StartAutoPingingNetworkDevice();
        void StopAutoPingingNetworkDevice();

        // General device connection
        ePoKeysDeviceConnectionType GetCurrentDeviceConnectionType();
        ePinCap GetPinCapabilities(int pinID);
        /// <summary>
        /// Three overloads are told apart by their parameter lists: one int, an IntPtr then an int,
        /// or two ints. ConnectToDevice(3) therefore binds to the single-int form.
        /// </summary>
        bool ConnectToDevice(int deviceIndex);
        bool ConnectToDevice(System.IntPtr formHandle, int deviceIndex);
        bool ConnectToDevice(int SerialNumber, int checkEthernet);
        bool ConnectToNetworkDeviceUDP(String address);
        void DisconnectDevice();
        void SetUDPMode(int mode);
        bool Connected();
        bool ActivateFastInterface();
        int GetLastCommandLatency();

        // device info [getters]
        int GetDeviceSerialNumber();
        /// <summary>
        /// All three outputs are ref, so the caller must pass assigned int variables; plain values
        /// or properties do not compile.
        /// </summary>
        bool GetDeviceID(ref int SerialNumber, ref int firmwareVersion, ref int pinNum);
        int GetDeviceType();
        String GetDeviceTypeName();
        String GetDeviceName();
        bool GetDevicePID(ref byte devicePID);
        /// <summary>
        /// Takes its input by ref even though it is a setter, so the caller needs a byte variable
        /// rather than a literal.
        /// </summary>
        bool SetDevicePID(ref byte devicePID);
        bool GetDeviceIDEx(ref int SerialNumber, ref int firmwareVersionMajor, ref int firmwareVersionMinor);
        bool GetBuildDate(ref String buildDate);

        // device user authentification
        bool GetUserID(ref byte userID);
        bool GetUserIDAndLockStatus(ref byte userID, ref byte lockStatus);
        bool SetUserID(byte newUserID);
        bool GetLoadStatus(ref byte CPUload);
        bool GetSecurityStatus(ref byte securityLevel);
        bool AuthorizeUser(ref String userPassword, ref byte securityLevel, ref bool UserAuthorised);
        bool SetUserSecurityPassword(ref String userPassword, ref byte defaultSecurityLevel);

        // device pin setup [setters and getters]
        bool SetPinData(Byte pinID, Byte PinFunction, Byte pullUpDownResistor, Byte invertPin);
        bool SetPinData(Byte pinID, Byte PinFunction);
        bool SetPinData(Byte pinID, Byte PinFunction, Byte CounterOptions);
        bool SetConnectionSignalData(Byte data);
        bool GetConnectionSignalData(ref Byte data);
        /// <summary>
        /// GetPinData overloads are likewise split by count, two, three or five ref bytes, and each
        /// ref argument must be a byte variable.
        /// </summary>
        bool GetPinData(Byte pinID, ref Byte PinFunction, ref Byte pullUpDownResistor, ref Byte invertPin, ref Byte pinPossibleFunctions);
        bool GetPinData(Byte pinID, ref Byte PinFunction);
        bool GetPinData(Byte pinID, ref Byte PinFunction, ref Byte CounterOptions);

        //device key mapping
        bool SetPinKeyMapping(Byte pinID, Byte KeyCode, Byte KeyModifier);
        bool SetPinKeyMapping(Byte pinID, Byte PinKeyMappingType, Byte KeyCode, Byte KeyModifier);
        bool SetPinMacroMapping(Byte pinID, Byte MacroID);
        bool GetPinKeyMapping(Byte pinID, ref Byte KeyCode, ref Byte KeyModifier);
        bool GetPinKeyMapping(Byte pinID, ref Byte PinKeyMappingType, ref Byte KeyCode, ref Byte KeyModifier);
        bool GetPinMacroMapping(Byte pinID, ref Byte MacroID);
        String GetInputStatesAsString(String separator);
        /// <summary>
        /// The four arrays travel together; each is passed by ref, so an implementation may resize
        /// or replace any of them.
        /// </summary>
        bool SetTriggeredInputMapping(ref Byte[] downKeyCodes, ref Byte[] downKeyModifiers, ref Byte[] upKeyCodes, ref Byte[] upKeyModifiers);
        bool GetTriggeredInputMapping(ref Byte[] downKeyCodes, ref Byte[] downKeyModifiers, ref Byte[] upKeyCodes, ref Byte[] upKeyModifiers);
        bool SetTypeMaticDelaysAndRates(ref Byte[] delays, ref Byte[] rates);
        bool GetTypeMaticDelaysAndRates(ref Byte[] delays, ref Byte[] rates);

        //device encoder features
        bool SetEncoderSettings(Byte encoderID, Byte encoderOption, Byte pinChannelA, Byte pinChannelB);
        bool SetEncoderSettings(Byte encoderID, bool encoderEnabled, Byte pinChannelA, Byte pinChannelB, Byte macroID_DirA, Byte macroID_DirB);
        bool SetEncoderSettings(Byte encoderID, bool encoderEnabled, Byte pinChannelA, Byte pinChannelB, Byte KeyCode_DirA, Byte KeyModifier_DirA, Byte KeyCode_DirB, Byte KeyModifier_DirB);
        bool SetEncoderKeyMappingDirA(Byte encoderID, Byte macroID);
        bool SetEncoderKeyMappingDirA(Byte encoderID, Byte KeyCode, Byte KeyModifier);
        bool SetEncoderKeyMappingDirB(Byte encoderID, Byte macroID);
        bool SetEncoderKeyMappingDirB(Byte encoderID, Byte KeyCode, Byte KeyModifier);
        bool GetEncoderValue(Byte encoderID, ref Byte encoderValue);
        bool ResetEncoderValue(Byte encoderID);
        bool GetEncoderRAWValue(Byte encoderID, ref int encoderValue);
        bool GetEncoders1_13_RAWValue(ref Int32[] encoderValue);
        bool GetEncoders14_25_RAWValue(ref Int32[] encoderValue);

        bool GetEncoders14_26_RAWValue(ref Int32[] encoderValue);
        bool GetEncoderSettings(Byte encoderID, ref Byte encoderOption, ref Byte pinChannelA, ref Byte pinChannelB);
        bool GetEncoderKeyMappingDirA(Byte encoderID, ref byte KeyCodeMacroID, ref byte KeyModifier);
        bool GetEncoderKeyMappingDirB(Byte encoderID, ref byte KeyCodeMacroID, ref byte KeyModifier);
        bool SetFastEncodersStatus(Byte status);
        bool GetFastEncodersStatus(ref byte status);
        bool SetUltraFastEncodersSettings(byte enabled, byte settings);
        bool GetUltraFastEncodersSettings(ref byte enabled, ref byte settings);
        bool GetUltraFastEncodersSettings(ref byte enabled, ref byte settings, ref Int32 filter);
        bool SetUltraFastEncodersSettings(byte enabled, byte settings, Int32 filter);

        //device specific functions
        bool CheckSupport(ePoKeysDeviceSupport request);

        //device hardware counter
        bool GetTickCounter(ref UInt32 tickCounter);
        bool GetDigitalCounterDirectionPin(ref Byte[] dirPins);
        bool SetDigitalCounterDirectionPin(ref Byte[] dirPins);
        bool GetDigitalCountersValues(ref Int32[] countersValues);
        bool IsCounterAvailable(byte pinID);
        bool ResetDigitalCounters();

        //pin I/O control [getters and setters]
        bool GetInput(Byte pinID, ref bool inputState);
        bool GetInput(Byte pinID);
        int GetInputI(Byte pinID);
        bool SetOutput(Byte pinID, bool outputState);

        //device configuration and configuration management
        bool SaveConfiguration();
        bool SaveConfigurationAndSetDeviceLock();
        bool ClearConfiguration();
        bool USBConfigurationGet(ref byte USBconfig);
        bool USBConfigurationSet(ref byte USBconfig);

        //device joystick functions
        bool SetJoystickMapping(ref Byte[] axesMapping, ref Byte[] buttonsMapping);
        bool GetJoystickMapping(ref Byte[] axesMapping, ref Byte[] buttonsMapping);
        bool SetJoystickTriggeredMapping(ref bool[] triggeredMappingEnabled, ref Byte[] axesMapping, ref Byte[] buttonsMappingDown, ref Byte[] buttonsMappingUp);
        bool GetJoystickTriggeredMapping(ref bool[] triggeredMappingEnabled, ref Byte[] axesMapping, ref Byte[] buttonsMappingDown, ref Byte[] buttonsMappingUp);
        bool SetJoystickDigitalMapping(ref Byte[] mappingLowType,
                                                  ref Byte[] mappingLowKeyCode,
                                                  ref Byte[] mappingLowModifier,
                                                  ref Byte[] mappingLowDelay,
                                                  ref Byte[] mappingLowMinRate,
                                                  ref Byte[] mappingLowMaxRate,
                                                  ref Byte[] mappingHighType,
                                                  ref Byte[] mappingHighKeyCode,
                                                  ref Byte[] mappingHighModifier,
                                                  ref Byte[] mappingHighDelay,
                                                  ref Byte[] mappingHighMinRate,
                                                  ref Byte[] mappingHighMaxRate,
                                                  ref Byte[] LowMargin1,
                                                  ref Byte[] LowMargin2,
                                                  ref Byte[] HighMargin1,
                                                  ref Byte[] HighMargin2);
        bool GetJoystickDigitalMapping(ref Byte[] mappingLowType,
                                                  ref Byte[] mappingLowKeyCode,
                                                  ref Byte[] mappingLowModifier,
                                                  ref Byte[] mappingLowDelay,
                                                  ref Byte[] mappingLowMinRate,
                                                  ref Byte[] mappingLowMaxRate,
                                                  ref Byte[] mappingHighType,
                                                  ref Byte[] mappingHighKeyCode,
                                                  ref Byte[] mappingHighModifier,
                                                  ref Byte[] mappingHighDelay,
                                                  ref Byte[] mappingHighMinRate,
                                                  ref Byte[] mappingHighMaxRate,
                                                  ref Byte[] LowMargin1,
                                                  ref Byte[] LowMargin2,
                                                  ref Byte[] HighMargin1,
                                                  ref Byte[] HighMargin2);

        //device analog inputs and analog output
        bool GetAnalogInput(byte pinID, ref int inputValue);
        /// <summary>
        /// Because inputValue is ref, the variable's declared type picks the overload: an int
        /// variable binds to the form above and a byte variable binds here.
        /// </summary>
        bool GetAnalogInput(byte pinID, ref byte inputValue);
        bool GetAllAnalogInputs(ref int[] values);
        int GetAnalogValueMax();
        bool GetAnalogRCFilterValue(ref UInt32 filter);
        bool SetAnalogRCFilterValue(UInt32 filter);
        bool SetAnalogOutputValue(byte pinID, byte value);
        /// <summary>
        /// With a literal such as SetAnalogOutputValue(5, 100), the value 100 is an int, so this
        /// int overload is the better match. Reaching the byte overload needs a byte variable or a
        /// cast.
        /// </summary>
        bool SetAnalogOutputValue(byte pinID, int value);

        //device fast block functions
        bool BlockGetInput1(ref Boolean[] inputState);
        bool BlockGetInput2(ref Boolean[] inputState);
        bool BlockGetInputAll55(ref Boolean[] inputState);
        bool BlockSetOutput1(ref Boolean[] outputState);
        bool BlockSetOutput2(ref Boolean[] outputState);
        bool BlockSetOutputAll55(ref Boolean[] outputState);
        /// <summary>
        /// Both block reads take the requested inputs as a byte array; they differ only in the
        /// element type of analogValues, byte here and int in the next one.
        /// </summary>
        bool BlockGetAnalogInput8bit(ref byte[] analogInputs, ref byte[] analogValues);
        bool BlockGetAnalogInput10bit(ref byte[] analogInputs, ref int[] analogValues);

        //device macro (freestyle keyboard functions)
        bool MacroCreate(byte length, ref byte newMacroID);
        bool MacroCreate(byte length);
        bool MacroModifyLength(byte macroID, byte newlength);
        bool MacroDelete(byte macroID);
        bool MacroSaveConfiguration();
        bool GetMacroName(byte macroID, ref String macroName);
        bool SetMacroName(byte macroID, String macroName);
        bool GetMacroKeys(byte macroID, ref Byte[] keys, ref Byte[] modifiers);
        /// <summary>
        /// Unlike GetMacroKeys, the arrays here are passed by value with an explicit length, so the
        /// implementation cannot replace the caller's arrays.
        /// </summary>
        bool SetMacroKeys(byte macroID, byte length, Byte[] keys, Byte[] modifiers);

        bool MacroSetName(byte macroID, string newname);
        bool MacroSetKey(byte macroID, byte index, byte keyCode, byte keyModifier);
        bool MacroGetLength(byte macroID, ref byte length);
        bool MacroGetName(byte macroID, ref string macroName);
        bool MacroGetKey(byte macroID, byte index, ref byte keyCode, ref byte keyModifier);
        bool MacroGetFreeSpace(ref int freeSpace);
        bool MacroGetActiveMacros(ref bool[] activeMacros);


        /// <summary>
        /// Get the last error returned by PoKeysDevice DLL
        /// </summary>
        int GetLastError();

        // device setup configuration [getters and setters]
        bool GetFullDeviceReport(ref Byte[] FullReportOut, ref Byte[] FullReportIn);
        bool GetFullDeviceReportIn(ref Byte[] FullReportIn);
        bool GetAllPinConfiguration(ref Byte[] pinConfiguration);
        bool GetAllPinConfiguration(ref Byte[] pinConfiguration, ref Byte[] additionalPinOptions);
        bool GetAllPinKeyMapping(ref byte[] pinMapping);
        bool GetAllPinKeyCodes(ref Byte[] pinKeyCodes);
        bool GetAllPinKeyModifierss(ref Byte[] pinKeyModifers);
        bool SetAllPinConfiguration(ref Byte[] pinConfiguration);
        bool SetAllPinConfiguration(ref Byte[] pinConfiguration, ref Byte[] additionalPinOptions);
        bool SetAllPinKeyMapping(ref byte[] pinMapping);
        bool SetAllPinKeyCodes(ref Byte[] pinKeyCodes);
        bool SetAllPinKeyModifierss(ref Byte[] pinKeyModifers);
        bool GetAllEncoderOptions(ref Byte[] encoderOptions);
        bool GetAllEncoderChannelPinMappings(ref Byte[] channelApins, ref Byte[] channelBpins);
        bool GetAllEncoderKeyMappingsDirA(ref Byte[] keyCodes, ref Byte[] keyModifiers);
        bool GetAllEncoderKeyMappingsDirB(ref Byte[] keyCodes, ref Byte[] keyModifiers);
        bool SetAllEncoderOptions(ref Byte[] encoderOptions);
        bool SetAllEncoderChannelPinMappings(ref Byte[] channelApins, ref Byte[] channelBpins);
        bool SetAllEncoderKeyMappingsDirA(ref Byte[] keyCodes, ref Byte[] keyModifiers);
        bool SetAllEncoderKeyMappingsDirB(ref Byte[] keyCodes, ref Byte[] keyModifiers);
        bool GetNetworkConfiguration(ref byte DHCPenabled, ref Byte[] IPAddress, ref Byte[] currentIPaddress);
        bool SetNetworkConfiguration(ref byte DHCPenabled, ref Byte[] IPAddress);
        bool GetModbusSettings(ref UInt16 ModbusPort, ref UInt16 ModbusTimeout, ref UInt32 ModbusReadAccess, ref UInt32 ModbusWriteAccess);
        bool SetModbusSettings(ref UInt16 ModbusPort, ref UInt16 ModbusTimeout, ref UInt32 ModbusReadAccess, ref UInt32 ModbusWriteAccess);

        //matrix keyboard
        bool GetMatrixKeyboardKeyStatus(ref bool[] status);
        bool GetMatrixKeyboardConfiguration(ref byte configuration, ref byte width, ref byte height, ref byte[] row_pins, ref byte[] column_pins, ref bool[] macro_mapping, ref byte[] keycodes, ref byte[] keymodifiers);
        bool SetMatrixKeyboardConfiguration(ref byte configuration, ref byte width, ref byte height, ref byte[] row_pins, ref byte[] column_pins, ref bool[] macro_mapping, ref byte[] keycodes, ref byte[] keymodifiers);
        bool GetMatrixKeyboardConfiguration_TriggerSupport(ref byte configuration, ref byte width, ref byte height, ref byte[] row_pins, ref byte[] column_pins, ref bool[] macro_mapping, ref byte[] keycodesDown, ref byte[] keymodifiersDown, ref bool[] triggeredKey, ref byte[] keycodesUp, ref byte[] keymodifiersUp);
        bool SetMatrixKeyboardConfiguration_TriggerSupport(ref byte configuration, ref byte width, ref byte height, ref byte[] row_pins, ref byte[] column_pins, ref bool[] macro_mapping, ref byte[] keycodesDown, ref byte[] keymodifiersDown, ref bool[] triggeredKey, ref byte[] keycodesUp, ref byte[] keymodifiersUp);
        bool GetMatrixKeyboardConfiguration_AlternateFunctionSupport(ref byte configuration, ref byte alternateFunction, ref byte width, ref byte height, ref byte[] row_pins, ref byte[] column_pins, ref byte[] keycodes1, ref byte[] keymodifiers1, ref byte[] keycodes2, ref byte[] keymodifiers2);
        bool SetMatrixKeyboardConfiguration_AlternateFunctionSupport(ref byte configuration, ref byte alternateFunction, ref byte width, ref byte height, ref byte[] row_pins, ref byte[] column_pins, ref byte[] keycodes1, ref byte[] keymodifiers1, ref byte[] keycodes2, ref byte[] keymodifiers2);

        //device PWM [setters and getters]
        bool SetPWMOutputs(ref Boolean[] channels, ref UInt32 period, ref UInt32[] duty_values);
        /// <summary>
        /// The UInt32 and int forms are distinguished only by their ref types, so period and
        /// duty_values must be declared with exactly one of those types.
        /// </summary>
        bool SetPWMOutputs(ref Boolean[] channels, ref int period, ref int[] duty_values);
        bool GetPWMOutputs(ref Boolean[] channels, ref UInt32 period, ref UInt32[] duty_values);
        bool SetPWMOutputsFast(ref UInt32[] duty_values);
        int GetPWMFrequency();

        //LCD device support
        bool LCDSetSettings(byte option, byte rows, byte cols);
        bool LCDGetSettings(ref byte option, ref byte rows, ref byte cols);
        bool LCDInit();
        bool LCDClear();
        bool LCDGotoXY(byte x, byte y);
        bool LCDPrint(string LCDText);
        bool LCDSetEntryMode(byte CursorMoveDirection, byte DisplayShift);
        bool LCDDisplayOnOffControl(byte DisplayOnOff, byte CursorOnOff, byte CursorBlinkingOnOff);
        bool LCDDefineCustomCharacter(Byte CharacterCode, Byte[] characterData);
        bool LCDPutc(char character);
        bool LCDSetMode(byte mode);
        int COM_EasySensorValueGet(int sensorID);

        //Matrix LED devices support
        bool MatrixLEDSetSettings(bool enabled1, byte rows1, byte cols1, bool enabled2, byte rows2, byte cols2);
        bool MatrixLEDGetSettings(ref bool enabled1, ref byte rows1, ref byte cols1, ref bool enabled2, ref byte rows2, ref byte cols2);
        bool MatrixLED1Update(byte[] data);
        bool MatrixLED1ClearAll(bool invert);
        bool MatrixLED1SetPixel(byte row, byte column, bool value);
        bool MatrixLED2Update(byte[] data);
        bool MatrixLED2ClearAll(bool invert);
        bool MatrixLED2SetPixel(byte row, byte column, bool value);

        //Auxiliary bus support
        bool AuxilaryBusSetData(byte auxilaryBusEnabled, byte[] dataBytes);
        bool AuxilaryBusGetData(ref byte auxilaryBusEnabled);
        /// <summary>
        /// Takes ten separate bytes where AuxilaryBusSetData takes an array, so callers with fixed
        /// values need not allocate one.
        /// </summary>
        bool AuxilaryBusSetDataBytes(byte auxilaryBusEnabled, byte data1, byte data2, byte data3, byte data4, byte data5, byte data6, byte data7, byte data8, byte data9, byte data10);
        bool AuxilaryBusSetData(byte auxilaryBusEnabled, byte moduleID, byte outputID, bool outputState);
        bool AuxilaryBusGetData(ref byte[] dataBytes);

        //I2C master functions
        bool I2CSetStatus(bool activated);
        bool I2CGetStatus(ref bool activated);
        bool I2CStartWrite(byte address, byte length, Byte[] data);
        bool I2CGetWriteStatus(ref byte status);
        bool I2CStartWriteAndRead(byte address, byte lengthWrite, byte lengthRead, Byte[] data);
        bool I2CStartRead(byte address, byte length);
        bool I2CGetReadStatus(ref byte status, ref Byte[] data);
        bool I2CStartBusScan();
        bool I2CReadBusScanResults(ref byte status, ref Boolean[] devicePresent);

        //PoNET functionalities
        bool PoNET_GetState(ref byte state);
        bool PoNET_AddDeviceStart();
        bool PoNET_AddDeviceStop();
        bool PoNET_AddDeviceStatus(ref byte status);
        bool PoNET_ReinitializePoNET_noClear();
        bool PoNET_ReinitializePoNET_wClear();
        bool PoNET_GetModuleSettings(byte moduleID, ref byte i2cAddress, ref byte modType, ref byte modSize, ref byte modOpt);
        bool PoNET_SetModuleSettings(byte moduleID, byte opt1);
        bool PoNET_CheckForNewDevices(ref byte newDevice);
        bool PoNET_GetFWversion(byte moduleID, ref byte FWversion);
        bool PoNET_GetModuleStatus(byte moduleID, ref byte[] status);
        bool PoNET_SetModuleStatus(byte moduleID, ref byte[] status);
        bool PoNET_SetPWM(byte moduleID, byte PWMvalue);
        bool PoNET_GetLightIntensity(byte moduleID, ref byte intensity);

        //Protocol 1 wire
        bool prot1WireSetStatus(bool activated);
        bool prot1WireStartWriteAndRead(byte WriteCount, byte ReadCount, Byte[] data);
        bool prot1WireGetReadStatus(ref byte status, ref Byte[] data, ref byte DataLength);
        bool prot1WireGetStatus(ref bool activated);

        //SPI functions
        bool SPIWrite(byte[] data, int length, int pinCS);
        bool SPIRead(int length, ref int status, ref byte[] data);
        bool SPIconfigure(byte prescaler, byte format);
        bool SPItest(byte[] data);

        //Real Time mode (RTmode)
        bool RTmodeSetup(Byte RTmodeStatus);
        bool RTmodeSetData(Byte[] DigitalOutputs, Int32[] PWMOutputs);
        bool RTmodeGetData(ref Byte[] DigitalInputs, ref Int32[] AnalogInputs, ref Int32[] FastEncoders, ref Int32 TickCounter);
        bool GetSensorSetup(ref sPoKeysSensor sensor, byte sensorID);
        bool SetSensorSetup(ref sPoKeysSensor sensor, byte sensorID);
        String GetAllSensorValuesString();

        //WebPoKeys user funcitons
        bool GetWebUserData(ref sPoKeysWebuser user, byte userID);
        bool SetWebUserData(ref sPoKeysWebuser user, byte userID);
        bool GetWebSettings(ref sPoKeysWebInterface web);
        bool SetWebSettings(ref sPoKeysWebInterface web);
        /// <summary>
        /// The IntPtr parameters are untyped pointers, so the compiler cannot check what structure
        /// the caller points at; the typed ref forms nearby carry that check.
        /// </summary>
        bool COM_Execute(System.IntPtr pkStruct, int commandCodes);
        bool COM_GetNetworkDeviceData(System.IntPtr pkStruct, int deviceIndex);
        bool COM_PoNET(System.IntPtr poebpStruct, int commandCodes, int moduleID);
        //Pulse Engine functions

        bool COM_PE_GetStatus(System.IntPtr PEstruct);
        bool PE_GetStatus(ref sPoKeysPE PEstruct);
        bool COM_PE_SetStatus(byte PE_enabled);
        bool PE_SetStatus(byte PE_enabled);
        bool PE_StartDebug();
        bool COM_PE_SetCurrentPosition(System.IntPtr position);
        bool PE_SetCurrentPosition(ref s3DPoint position);
        bool COM_PE_GetAxesConfiguration(System.IntPtr PEstruct);
        bool PE_GetAxesConfiguration(ref sPoKeysPE PEstruct);
        bool COM_PE_SetAxesConfiguration(System.IntPtr PEstruct);
        bool PE_SetAxesConfiguration(ref sPoKeysPE PEstruct);
        bool COM_PE_GetKeyboardConfiguration(System.IntPtr PEstruct);
        bool PE_GetKeyboardConfiguration(ref sPoKeysPE PEstruct);
        bool COM_PE_SetKeyboardConfiguration(System.IntPtr PEstruct);
        bool PE_SetKeyboardConfiguration(ref sPoKeysPE PEstruct);
        bool COM_PE_SetState(System.IntPtr PEstruct);
        bool PE_SetState(ref sPoKeysPE PEstruct);
        bool COM_PE_StartHoming(byte x, byte y, byte z);
        bool PE_StartHoming(byte x, byte y, byte z);
        bool COM_PE_GetParameters(System.IntPtr PEstruct);
        bool PE_GetParameters(ref sPoKeysPE PEstruct);
        bool COM_PE_SetParameters(System.IntPtr PEstruct);
        bool PE_SetParameters(ref sPoKeysPE PEstruct);
        /// <summary>
        /// Takes three ints for x, y and z, where PE_Move takes a ref s3DPoint; both take the same
        /// byte mode.
        /// </summary>
        bool COM_PE_Move(int x, int y, int z, byte mode);
        bool PE_Move(ref s3DPoint referencePosition, byte mode);
        bool COM_PE_GetInfo(System.IntPtr PEstruct);
        bool PE_GetInfo(ref sPoKeysPE PEstruct);
        bool COM_PE_FillBuffer(System.IntPtr PEstruct, System.IntPtr slotBuffer);
        bool PE_FillBuffer(ref sPoKeysPE PEstruct, ref sPoKeysPEbuffer55 slotBuffer);
        bool COM_PE_ClearBuffer();
        bool PE_ClearBuffer();
        bool COM_PE_GetFreeBufferSize(System.IntPtr PEstruct);
        bool PE_GetFreeBufferSize(ref sPoKeysPE PEstruct);
        bool COM_PE_SetStatuswCP(byte PE_enabled, byte chargePumpEnabled);
        bool PE_SetStatuswCP(byte PE_enabled, byte chargePumpEnabled);
        bool PE_GetMPGjogStatus(ref sPoKeysPE PEstruct);
        bool PE_SetMPGjogStatus(ref sPoKeysPE PEstruct);


        //Pulse Engine v2 functions

        bool COM_PEv2_Execute(System.IntPtr PEv2struct, eCOM_PEv2_Operations operation);
        double COM_PEv2_GetSpindleRPM(int sensorType);
        bool PEv2_ThreadingSetup(ref sPoKeysPEv2 PEstruct, byte sensorMode, ushort ticksPerRevolution, ushort targetSpindleRPM);
        bool COM_PEv2_ThreadingSetup(byte sensorMode, ushort ticksPerRevolution, ushort targetSpindleRPM);
        bool COM_PEv2_GetStatus(System.IntPtr PEv2struct);

        bool PEv2_GetStatus(ref sPoKeysPEv2 PEstruct);
        bool PEv2_SetupPulseEngine(ref sPoKeysPEv2 PEstruct);
        bool PEv2_GetAxisConfiguration(ref sPoKeysPEv2 PEstruct);
        bool PEv2_SetAxisConfiguration(ref sPoKeysPEv2 PEstruct);
        bool PEv2_SetPositions(ref sPoKeysPEv2 PEstruct);
        bool PEv2_SetState(ref sPoKeysPEv2 PEstruct);
        bool PEv2_Move(ref sPoKeysPEv2 PEstruct);
        bool PEv2_ExternalOutputsGet(ref sPoKeysPEv2 PEstruct);
        bool PEv2_ExternalOutputsSet(ref sPoKeysPEv2 PEstruct);
        bool PEv2_FillBuffer(ref sPoKeysPEv2 PEstruct);
        bool PEv2_TransferRAW(ref sPoKeysPEv2 PEstruct, byte dataLen, byte endPart);
        bool PEv2_InitSmartExternalBoard(ref Byte[] data);
        bool PEv2_ClearBuffer(ref sPoKeysPEv2 PEstruct);
        bool PEv2_RebootEngine(ref sPoKeysPEv2 PEstruct);
        bool PEv2_StartHoming(ref sPoKeysPEv2 PEstruct);
        bool PEv2_FinishHoming(ref sPoKeysPEv2 PEstruct);
        bool PEv2_StartProbing(ref sPoKeysPEv2 PEstruct);
        bool PEv2_FinishProbing(ref sPoKeysPEv2 PEstruct);
        /// <summary>
        /// Unlike the ref-struct PEv2 methods, this one takes an axis mask with position and
        /// velocity arrays, passed by value.
        /// </summary>
        bool PEv2_MovePV(byte axesMask, int[] referencePositions, float[] referenceVelocity);

        /// <summary>
        /// Returns the state as a raw byte, and COM_PEv2_SetPEState takes a byte too, so the values
        /// read here can be passed straight back.
        /// </summary>
        byte COM_PEv2_GetPEState();
        bool COM_PEv2_SetPEState(byte state, bool limitOverride);
        bool COM_PEv2_SetAxisOptions(int axis, byte axisConfig, byte axisSwitchConfig);
        bool COM_PEv2_SetAxisMotionProfile(int axis, float acceleration, float maxVelocity, float deceleration);
        bool COM_PEv2_MoveP(int axis, int referencePosition);
        bool COM_PEv2_MoveV(int axis, int referenceVelocity);
        bool COM_PEv2_MovePV(int axis, int referencePosition, float velocity);
        int COM_PEv2_GetAxisPosition(int axis);
        bool COM_PEv2_SetAxisPosition(int axis, int position);
        bool COM_PEv2_SetEmergencySwitchInput(int pinID, int pinPolarityInverted);
        bool COM_PEv2_SetOutput(int outputIndex, bool state);
        bool COM_PEv2_HomeAxis(int axis);

        //failsafe settings
        bool GetFailsafeSettings(ref sPoKeysFailsafeSettings failsafeStruct);
        bool COM_GetFailsafeSettings(System.IntPtr failSafeStruct);
        bool SetFailsafeSettings(ref sPoKeysFailsafeSettings failsafeStruct);
        bool COM_SetFailsafeSettings(System.IntPtr failSafeStruct);

        //PoIL device functions

        bool PoILGetState(ref sPoILStatus status);
        bool PoILSetCoreState(ref sPoILStatus status, UInt16 state);
        bool PoILResetCore(ref sPoILStatus status);
        bool PoILSetDebugMode(ref sPoILStatus status, byte debugMode, UInt16 breakpoint);
        bool PoILReadMemory(Byte MemoryType, UInt16 address, UInt32 size, ref byte[] contents);
        bool PoILWriteMemory(Byte MemoryType, UInt16 address, UInt32 size, ref byte[] contents);
        /// <summary>
        /// The operation is chosen through eCOM_PoIL_Operations, just as COM_PEv2_Execute uses its
        /// own enum.
        /// </summary>
        bool COM_PoIL_Execute(System.IntPtr PoILstruct, eCOM_PoIL_Operations operation);

        bool COM_Options(System.IntPtr poebpStruct, bool setOptions);
        /// <summary>
        /// The read takes a uint index, while the set and clear calls take an int, so a variable of
        /// one type needs a cast to be used with the other.
        /// </summary>
        uint OEMparam_Read(uint paramIndex);
        bool OEMparams_SetValue(int paramIndex, uint paramValue);
        bool OEMparams_ClearValue(int paramIndex);
    }

    /// <summary>
    /// No member has an explicit value, so they number from 0 in declaration order: GetStatus is 0,
    /// SetPosition 4 and ConfigureThreading 16, 17 members in all. Inserting or reordering members
    /// changes every value after that point.
    /// </summary>
    public enum eCOM_PEv2_Operations
    {
        /// <summary>
        /// As the zero member, this is also the value of default(eCOM_PEv2_Operations) and of an
        /// uninitialised field of this type.
        /// </summary>
        GetStatus,
        SetupPulseEngine,
        GetAxisParameters,
        SetAxisParameters,
        SetPosition,
        SetState,
        Move,
        ExternalOutputsGet,
        ExternalOutputsSet,
        FillBuffer,
        ClearBuffer,
        RebootEngine,
        StartHoming,
        StopHoming,
        StartProbing,
        StopProbing,
        /// <summary>
        /// Last member, value 16; a cast from any larger integer still compiles but matches no
        /// named member.
        /// </summary>
        ConfigureThreading
    };

    /// <summary>
    /// Implicit values from 0 to 3 in declaration order, so GetState is 0 and WriteMemory is 3, and
    /// reordering changes them.
    /// </summary>
    public enum eCOM_PoIL_Operations
    {
        /// <summary>
        /// As the zero member, this is what default(eCOM_PoIL_Operations) yields.
        /// </summary>
        GetState,
        SetState,
        ReadMemory,
        WriteMemory
    };

}
