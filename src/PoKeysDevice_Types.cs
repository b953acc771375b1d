/*
 * Declares the enumerations and fixed-layout structs that describe PoKeys devices: numeric codes
 * for device types, access and operation flags, pin capabilities and pulse engine states, and
 * records for configuration and status blocks such as pins, encoders, matrix keyboard, PWM, LCD,
 * sensors, pulse engine, MCS, CAN and PoIL. Most array fields carry MarshalAs ByValArray with a
 * SizeConst, so each array is laid inline with a fixed element count when the struct is marshaled,
 * and many structs set Pack = 1 so their fields sit back to back with no padding. Structs nest by
 * value: the device status block embeds device data, pin, encoder, keyboard, PWM, LED matrix and
 * LCD records, and the pulse engine and PoIL blocks embed their own sub-records. The only
 * executable code is the three-field s3DPoint constructor, so the contract to keep is the layout
 * itself: field order, element counts, widths and packing.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Net;
using System.Windows.Forms;

// PoKeys definitions file
namespace PoKeysDevice_DLL
{
    // defines supported device types
    public enum eDeviceTypes : int{
        /// <summary>
        /// Members without an initializer take the previous value plus one, so PoKeys55v1 is 0,
        /// PoKeys55v2 1, PoKeys55v3 2 and PoKeys55_Recovery 3; inserting a name into such a run
        /// shifts every later value in it.
        /// </summary>
        PoKeys55v1, PoKeys55v2, PoKeys55v3, PoKeys55_Recovery,
        /// <summary>
        /// PoKeys56E follows PoKeys56U and becomes 11, and PoKeys56E_recovery follows the explicit
        /// 15 and becomes 16.
        /// </summary>
        PoKeys56U = 10, PoKeys56E, PoKeys56U_recovery = 15, PoKeys56E_recovery,
        /// <summary>
        /// Values here run 20 and 21, then 28 to 33, then 37 to 39, and then jump to 42; the next
        /// line takes 40, 41 and 43 to 45, so PoKeys57Utest5x needs its explicit 42, since
        /// following on from 39 it would become 40 and clash with PoKeys58EU.
        /// </summary>
        PoTLog27U = 20, PoTLog27E, PoKeys57Uv0 = 28, PoKeys57Ev0, PoKeys57U, PoKeys57E, PoKeys57CNC, PoKeys57CNCpro4x25, PoPLC57NG = 37, PoKeys57CNCdb25, PoKeys57Utest, PoKeys57Utest5x = 42,
        /// <summary>
        /// Every value on this line is explicit because the line interleaves with the previous one;
        /// dropping "= 40" from PoKeys58EU would make it 43, which C# accepts silently as a
        /// duplicate of LiniTesterProgrammer, and converting that number back to a name would then
        /// be ambiguous.
        /// </summary>
        PoKeys58EU = 40, PoBootload = 41, LiniTesterProgrammer = 43, LiniTesterCalibrator = 44, PoKeys57Industrial = 45,
        PoPLC = 50,
        /// <summary>
        /// SerialReader is 101, X15_02_24 is 102 and ZBBridge is 103; 105 has no name, and
        /// PoRotator on the next line follows SmartLightGateway as 107.
        /// </summary>
        OEM1 = 100, SerialReader, X15_02_24, ZBBridge, LiniTesterCalibratorRGB = 104, SmartLightGateway = 106,
        PoRotator,
        /// <summary>
        /// Types named by the identification code, each with a value of its own.
        /// </summary>
        PoKeys10 = 200, PoKeys55OEM, PoKeys56UOEM, PoKeys57UOEM, PoKeys56AC, PoKeys56electronics_proto,
        /// <summary>
        /// UnsupportedDevice takes 255, the largest value a byte can hold, well above the highest
        /// other code, 205 for PoKeys56electronics_proto.
        /// </summary>
        UnsupportedDevice = 255
    };

    // defines PoKeys device connection type
    public enum ePoKeysDeviceConnectionType : int { USBDevice, NetworkDevice };

    // defines header major version
    public enum ePoKeysDllHeaderMajorVersion : int { version = 50 };

    // defines header minor version
    public enum ePoKeysDllHeaderMinorVersion : int { version = 8 };

    // defines PoKeys access modes when requesting information from PoKeys device
    public enum eModbusAccess : int{
        /// <summary>
        /// Each access value is a distinct power of two, so several can be combined with bitwise OR
        /// and tested with AND; for example access_IO | access_Encoders is 1 + 256 = 257, and (257
        /// &amp; access_Encoders) != 0 holds. The enum has no Flags attribute, so ToString on a
        /// combined value prints the number rather than the names.
        /// </summary>
        access_IO = 1,
        access_analogIn = 2,
        access_PWMOut = 4,
        access_MatrixKB = 8,
        access_I2CMatrixKB = 16,
        access_I2CMatrixKBLED = 32,
        access_LEDMatrix = 64,
        access_PoExtBus = 128,
        access_Encoders = 256,
        access_Counters = 512,
        access_LCD = 1024,
        access_Sensors = 2048,
        /// <summary>
        /// 0x100 * 0x10 is 4096 and 0x100 * 0x20 is 8192, the next two powers of two after
        /// access_Sensors at 2048, so these products keep one bit per member.
        /// </summary>
        access_PoIL = 0x100 * 0x10,
        access_PoILcore = 0x100 * 0x20
    };

    // structure defines custom sensor unit
    public struct sPoKeysCustomSensorUnit
    {
        /// <summary>
        /// ByValArray with SizeConst lays the array inline with exactly that many elements when the
        /// struct is marshaled; a new struct leaves the field null, so assign an array of that
        /// exact length before marshaling. Together the two arrays take 40 bytes.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] HTMLcode;		//32
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] simpleText;	//8
    };

    // defines device failsafe settings
    public struct sPoKeysFailsafeSettings
    {
        /// <summary>
        /// Every field is a byte or a byte array, so nothing needs alignment: 2 single bytes plus
        /// arrays of 7, 10 and 6 make 25 bytes with no padding.
        /// </summary>
        public byte bFailSafeEnabled;
        public byte bFailSafePeripherals;
        //I/O
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 7)]
        public byte[] bFailSafeIO;
        //extender
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] bFailSafePoExtBus;
        //PWM
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] bFailSafePWM;
    };

    // defines PoKeys device data
    public struct sPoKeysDeviceData
    {
        //DEVICE DATA
        public Int32 SerialNumber;
        /// <summary>
        /// No field here carries a MarshalAs size, and DeviceName, DeviceHWName and BuildDate are
        /// managed strings, so this is not a fixed byte block like its neighbours; DeviceID has no
        /// declared length and holds whatever array is assigned to it.
        /// </summary>
        public Int32 FirmwareVersionMajor;
        public Int32 FirmwareVersionMinor;
        public Byte UserID;
        public string DeviceName;
        public string DeviceHWName;
        public string BuildDate;
        public bool ExtendedID;
        public bool DeviceLockStatus;
        public Byte HWtype;
        public Byte FWtype;
        public Byte ProductID;
        public Byte[] DeviceID;
        public Byte SecondaryFirmwareVersionMajor;
        public Byte SecondaryFirmwareVersionMinor;
        public bool deviceIsBootloader;
    };

    // structure defines general device status
    public struct sPoKeysDeviceStatus
    {
        //DEVICE DATA
        public sPoKeysDeviceData DeviceData;

        //PIN DATA
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 55)]
        public sPoKeysPinData[] Pins;
        /// <summary>
        /// Pins holds 55 records and Encoders 26, and both are embedded by value, so Pins[i] read
        /// from one copy of this struct is a separate copy that does not follow later changes made
        /// to another copy.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 26)]
        public sPoKeysEncoder[] Encoders;

        //MATRIX KEYBOARD
        public sMatrixKeyboard matrixKB;

        //PWM
        public sPoKeysPWM PWMout;

        //LED MATRIX
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 2)]
        public sPoKeysMatrixLED[] MatrixLED;

        //LCD
        public sPoKeysLCD LCD;

        /// <summary>
        /// In sequential layout, the offset of these four encoder bytes depends on the size of
        /// every embedded struct before them, so changing any nested struct moves them.
        /// </summary>
        public byte FastEncodersConfiguration;
        public byte FastEncodersOptions;
        public byte UltraFastEncoderConfiguration;
        public byte UltraFastEncoderOptions;
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] PoExtBusData;
    };

    // structure defines 1wire sensor
    public struct s1wireSensor
    {
        /// <summary>
        /// Each 1-wire record is an 8-byte ID followed by a 4-byte int at offset 8, a multiple of
        /// four, so the record is 12 bytes with no padding.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] sensorID; //8
        public int sensorValue; //4
    };

    // structure defines simple I2C sensor
    public struct sPoKeysEasySensor
    {
        /// <summary>
        /// The four leading bytes put sensorID at offset 4 and sensorValue at offset 12, which is
        /// aligned. The three status bytes after it bring the trailing counts to 19, and default
        /// sequential layout rounds the marshaled size up to 20, a multiple of the int alignment.
        /// </summary>
        public byte sensorType;		//1
        public byte sensorRefreshPeriod;	//1
        public byte sensorFailsafeConfig;	//1
        public byte sensorReadingID;	//1
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] sensorID; //8
        public int sensorValue; //4
        public byte sensorOKstatus; //1
        public byte sensorConfigurationSaved; //1
        public byte sensorValueRead; //1
    };

    // structure defines sensor
    public struct sPoKeysSensor
    {
        //I2C
        public byte sensorI2Ctype;
        public byte sensorI2Caddress;
        //1wire
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] sensor1wire64bitID;
        //General config
        public byte sensorRefreshPeriod;
        public byte sensorAnalogChannel;
        //Functions
        public int sensorAnalogGain;
        public int sensorAnalogOffset;
        //Data
        public int sensorValue;

        public byte failsafeConfiguration;
    };

    // structure defines custom dashboard item
    public struct sPoKeysDashboardItem
    {
        /// <summary>
        /// The trailing counts add up to 16 bytes: an 8-byte label, four single bytes, and two
        /// shorts starting at offset 12, which is even, so no padding is needed.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] itemLabel;	//8
        public byte itemType;	//1
        public byte sensorID;	//1
        public byte displayType;	//1
        public byte accessRights;   //1
        public short minValue;  //2
        public short maxValue;  //2
    };

    // structure defines extended custom dashboard item
    public struct sPoKeysDashboardItemEx
    {
        /// <summary>
        /// The explicit U1 matches how a byte marshals by default. The seven bytes and the 13-byte
        /// Label sum to 20, a multiple of four, so MinValue and MaxValue land at offsets 20 and 24
        /// without padding, for 28 bytes in all.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public byte Source;      //1
        [MarshalAs(UnmanagedType.U1)]
        public byte SourceParam; //1
        [MarshalAs(UnmanagedType.U1)]
        public byte DisplayType;  //1
        [MarshalAs(UnmanagedType.U1)]
        public byte Unit;        //1
        [MarshalAs(UnmanagedType.U1)]
        public byte DisplayParam1;//1
        [MarshalAs(UnmanagedType.U1)]
        public byte DisplayParam2;//1
        [MarshalAs(UnmanagedType.U1)]
        public byte AccessRights; //1
        /// <summary>
        /// Label is 13 bytes here against 8 in sPoKeysDashboardItem, and the limits are 32-bit ints
        /// instead of 16-bit shorts, so the two dashboard records cannot be swapped byte for byte.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 13)]
        public byte[] Label;  // 13
        [MarshalAs(UnmanagedType.I4)]
        public int MinValue;     //4
        [MarshalAs(UnmanagedType.I4)]
        public int MaxValue;     //4
    };

    // defines operations with PoKeys device (mainly used for internal use)
    public enum ePoKeysDLLOperations : int { GetDeviceData = 1, GetPinConfiguration = 32, SetPinConfiguration = 64, GetPeripheralConfiguration = 128, SetPeripheralConfiguration = 256, GetDigitalPinValues = 1024, SetDigitalPinValues = 2048, GetAnalogPinValues = 32768, GetEncoderValues = 65536, GetDigitalCounterValues = 131072, SetPWMOutputs = 262144, SetEncoderValues = 524288, GetMatrixKeyboardConfiguration = 1048576, SetMatrixKeyboardConfiguration = 2097152, GetMatrixKeyboardKeysStatus = 4194304, SetMatrixLEDconf = 8388608, SetMatrixLEDstat = 16777216, LCD = 33554432, poExtBusSet = 67108864 };

    // structure defines PoKeys reports server settings
    public struct sPoKeysReportsServerSettings
    {
        /// <summary>
        /// Fixed blocks of 250 and 4 bytes come first, so iPortNumber starts at offset 254, an even
        /// offset, with no padding before it.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 250)]
        public byte[] bRequestHeader;    //250
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] bServerIP;		//4
        public UInt16 iPortNumber;		//2
        public UInt16 iUpdateRate;		//2
        public byte bRequestType;		//1
        public UInt16 iLastResult;		//2
        public byte bValueFormat;		//1
        public byte bValueDelimiter;	//1
        public byte bLineDelimiter;		//1
    };

    /// <summary>
    /// userName and password are fixed 8-byte arrays rather than strings, so the record is exactly
    /// 16 bytes and text longer than 8 bytes cannot fit.
    /// </summary>
    public struct sPoKeysWebuser
    {
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] userName;          //8
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] password;          //8
    };

    // structure defines PoKeys web interface data
    public struct sPoKeysWebInterface
    {
        /// <summary>
        /// Three one-byte switches make 3 bytes; because they are bytes rather than bool, each
        /// marshals as a single numeric byte.
        /// </summary>
        public byte allowAnonymousAccess;   //1
        public byte allowOutputToggling;   //1
        public byte disableWebInterface;   //1
    };

    // structure defines generic device
    public struct sPoNETDevice
    {
        /// <summary>
        /// Four single-byte header fields, two 16-byte arrays and two trailing bytes make 38 bytes,
        /// all byte-aligned, so no padding is added.
        /// </summary>
        public byte moduleI2Caddress;   //1
        public byte moduleType; //1
        public byte moduleOptions;   //1
        public byte moduleSize; //1
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] LEDData;  //16
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] keyData;  //16
        public byte PWMdutyCycle;   //1
        public byte LightSensorValue;   //1
    };

    // structure defines PoKeys device options
    public struct sPoKeysOptions
    {
        /// <summary>
        /// One byte followed by an 8-byte array makes 9 bytes.
        /// </summary>
        public byte ActivatedOptions; //1
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] ActivationKey;   //8
    };

    // structure defines network device data
    public struct sPoKeysNetworkDeviceData
    {
        /// <summary>
        /// IPAddress and HostIP are managed strings, not fixed byte blocks, so their trailing
        /// counts are absent; the counts cover only the numeric fields.
        /// </summary>
        public string IPAddress;
        public string HostIP;
        public byte DHCPStatus;  //1
        public byte UserID;             //1
        public Int32 SerialNumber;   //4        
    };

    // structure defines PoKeys 1wire sensor data
    public struct sPoTLogDevice
    {
        /// <summary>
        /// 27 records of the 12-byte s1wireSensor give a 324-byte block.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 27)]
        public s1wireSensor[] sensors1Wire;
    };

    // structure defines PoKeys pin data
    public struct sPoKeysPinData
    {
        /// <summary>
        /// This is one record per pin, and sPoKeysDeviceStatus holds 55 of them, so adding a field
        /// here grows that array by the field's width for each of the 55 entries.
        /// </summary>
        public byte PinFunction;//(1)
        public byte CounterOptions; //(1)
        public byte DigitalInputValue;  //(1)
        public byte DigitalOutputValue; //(1)
        public Int32 DigitalCounterValue;   //(4)
        public byte DigitalCounterAvailable;    //(1)
        public Int32 AnalogValue;   //(4)
        public Int32 PWMduty;   //(4)
        public byte MappingType;//(1)
        public byte KeyCodeMacroID; //(1)
        public byte KeyModifier;    //(1)
        public byte downKeyCodeMacroID; //(1)
        public byte downKeyModifier;    //(1)
        public byte upKeyCodeMacroID;   //(1)
        public byte upKeyModifier;  //(1)
    };

    // structure defines matrix keyboard configuration data
    public struct sMatrixKeyboard
    {
        /// <summary>
        /// The column and row pin arrays hold 8 and 16 entries, and 8 times 16 is 128, the length
        /// of each per-key array below. Every field is a byte, so the struct is 3 + 8 + 16 + 7 ×
        /// 128 = 923 bytes with no padding.
        /// </summary>
        public byte matrixKBconfiguration;
        public byte matrixKBwidth;
        public byte matrixKBheight;
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] matrixKBcolumnsPins;   //8
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] matrixKBrowsPins;  //16
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] macroMappingOptions;   //128
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] keyMappingKeyCode; //128
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] keyMappingKeyModifier; //128
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] keyMappingTriggeredKey;    //128
        /// <summary>
        /// MarshalAs here is the same attribute as MarshalAsAttribute above, since C# lets the
        /// Attribute suffix be dropped.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] keyMappingKeyCodeUp; //128
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] keyMappingKeyModifierUp; //128
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] matrixKBvalues;    //128
    };

    // structure defines PoKeys PWM configuration
    public struct sPoKeysPWM
    {
        /// <summary>
        /// Two Int32 fields and six Int32 duty values (24 bytes) come before the six enable bytes,
        /// so every int stays aligned.
        /// </summary>
        public Int32 PWMinternalFrequency;   //4
        public Int32 PWMperiod;			//4
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 6)]
        public Int32[] PWMduty;   //24
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] PWMenabledChannels;    //6
    };

    // structure defines PoKeys encoder configuration
    public struct sPoKeysEncoder
    {
        public byte encoderOptions;
        public byte channelApin;
        public byte channelBpin;
        public byte dirAkeyCode;
        public byte dirAkeyModifier;
        public byte dirBkeyCode;
        public byte dirBkeyModifier;
        /// <summary>
        /// encoderValue follows seven single bytes; in default sequential layout the Int32 is
        /// aligned to four, so one padding byte comes before it, at offset 7.
        /// </summary>
        public Int32 encoderValue;
    };

    // defines PoKeys LCD configuration and current LCD state
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct sPoKeysLCD
    {
        //configuration
        public byte F_GetConfiguration;
        /// <summary>
        /// Pack = 1 fixes this layout: five configuration bytes, four line-update bytes and seven
        /// reserved bytes form a 16-byte header, and four 24-byte line buffers add 96, for 112
        /// bytes in total.
        /// </summary>
        public byte F_SetConfiguration;
        public byte option;
        public byte rows;
        public byte cols;
        //operational
        public byte F_UpdateLine1;
        public byte F_UpdateLine2;
        public byte F_UpdateLine3;
        public byte F_UpdateLine4;
        /// <summary>
        /// The seven reserved bytes keep line1 at offset 16; removing any of them shifts all four
        /// line buffers.
        /// </summary>
        public byte reserved1;
        public byte reserved2;
        public byte reserved3;
        public byte reserved4;
        public byte reserved5;
        public byte reserved6;
        public byte reserved7;
        //data
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 24)]
        public byte[] line1;	//24
        /// <summary>
        /// Each line is a fixed 24-byte array, not a string, so text is stored as bytes and more
        /// than 24 bytes per line cannot be held.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 24)]
        public byte[] line2;	//24
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 24)]
        public byte[] line3;	//24
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 24)]
        public byte[] line4;		//24
    };

    // defines PoKeys LED Matrix configuration and current state
    public struct sPoKeysMatrixLED
    {
        /// <summary>
        /// Three bytes plus the 8-byte data array make 11 bytes; sPoKeysDeviceStatus embeds two of
        /// these.
        /// </summary>
        public byte displayEnabled;
        public byte rows;
        public byte columns;
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] data;		//8
    };

    // defines PoNET device operations
    public enum ePoNEToperations : int { GetDeviceConfiguration = 1, GetDeviceInputStatus = 1024, SetDeviceOutputStatus = (1024 * 1024), SetLEDPWMduty = (1024 * 1024 * 1024), ReadLightSensor = 256 };

    // defines PoKeys Pulse engine configuration
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sPoKeysPE
    {
        /// <summary>
        /// With Pack = 1, each 12-byte s3DPoint follows the last without gaps: five points take 60
        /// bytes and info adds 4, so PulseEngineEnabled sits at offset 64.
        /// </summary>
        public s3DPoint ReferencePosition;
        public s3DPoint CurrentPosition;
        public s3DPoint MaxSpeed;
        public s3DPoint MaxAcceleration;
        public s3DPoint MaxDecceleration;
        public sPoKeysPEinfo info;

        public byte PulseEngineEnabled;
        /// <summary>
        /// This one declaration creates six separate byte fields in the order written, LimitStatusP
        /// first and HomeConfig last; reordering the names changes the byte layout.
        /// </summary>
        public byte LimitStatusP, LimitStatusN, HomeStatus, LimitConfigP, LimitConfigN, HomeConfig;
        public byte DirectionChange;
        public byte PulseEngineState;
        public byte xAxisState;
        public byte yAxisState;
        public byte zAxisState;
        public byte FreeBufferSize;

        public byte kb48CNCenabled;
        public byte HomingDirectionChange;
        public byte ChargePumpEnabled;
        public byte HomingSpeed;
        public byte HomingReturnSpeed;

        public byte MPGjogActivated;
        public byte MPGaxisXencoder;
        /// <summary>
        /// MPGaxisXencoder comes before the three Int32 multipliers, and the Y and Z encoder bytes
        /// come after them. The multipliers start at offset 84 and the packed struct totals 99
        /// bytes, so regrouping these fields moves every byte that follows.
        /// </summary>
        public Int32 MPGjogMultiplierX;
        public Int32 MPGjogMultiplierY;
        public Int32 MPGjogMultiplierZ;
        public byte MPGaxisYencoder;
        public byte MPGaxisZencoder;
        public byte EmergencySwitchPolarity;
    };

    // defines PoKeys backlash compensation configuration
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sPoKeysPE_BacklashCompensation
    {
        /// <summary>
        /// Two 16-bit values, a reserved Int16 and two bytes make 8 bytes packed.
        /// </summary>
        public UInt16 backlashWidth;    //2
        public Int16 backlashRegisterCurrent;   //2
        public Int16 reserved1;
        public byte backlashAcceleration;   //1
        public byte reserved;
    };

    // defines a PoKeys Pulse engine buffer
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sPoKeysPEbuffer55
    {
        /// <summary>
        /// 55 buffer bytes plus two count bytes make 57 bytes packed.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 55)]
        public byte[] buffer;
        public byte newEntries;
        public byte entriesAccepted;
    };

    // defines information about current Pulse Engine configuration
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sPoKeysPEinfo
    {
        /// <summary>
        /// Four single-byte fields make 4 bytes, embedded at offset 60 of sPoKeysPE.
        /// </summary>
        public byte nrOfAxes;
        public byte maxPulseFrequency;
        public byte bufferDepth;
        public byte slotTiming;
    };

    // defines PoKeys Pulse Engine v2 axis configuration options
    public enum ePEv2_AxisConfig : int { aoENABLED = 1, aoINVERTED = 2, aoINTERNAL_PLANNER = 4, aoPOSITION_MODE = 8, aoINVERTED_HOME = 0x10, aoSOFT_LIMIT_ENABLED = 0x20, aoENABLED_MASKED = 0x80 };

    // defines options for Pulse Engine v2 signal outputs
    public enum ePEv2_AxisSignalOptions : int { aoINVERT_STEP = 1, aoINVERT_DIRECTION = 2 };

    // defines options for limit & home switches
    public enum ePEv2_AxisSwitchOptions : int { aoSWITCH_LIMIT_N = 1, aoSWITCH_LIMIT_P = 2, aoSWITCH_HOME = 4, aoSWITCH_COMBINED_LN_H = 8, aoSWITCH_COMBINED_LP_H = 0x10, aoSWITCH_INVERT_LIMIT_N = 0x20, aoSWITCH_INVERT_LIMIT_P = 0x40, aoSWITCH_INVERT_HOME = 0x80  }

    // defines position axis state
    public enum ePoKeysPEAxisState : int { axSTOPPED = 0, axREADY = 1, axRUNNING = 2, axBUFFER = 5, axHOMING_RESETTING = 8, axHOMING_BACKING_OFF = 9, axHOME = 10, axHOMINGSTART = 11, axHOMINGSEARCH = 12, axHOMINGBACK = 13, axPROBED = 14, axPROBESTART = 15, axPROBESEARCH = 16, axERROR = 20, axLIMIT = 30 };

    // defines Pulse Engine state
    public enum ePoKeysPEState : int { peSTOPPED = 0, peINTERNAL = 1, peBUFFER = 2, peRUNNING = 3, peJOGGING = 10, peSTOPPING = 11, peHOME = 20, peHOMING, pePROBECOMPLETE = 30, pePROBE, pePROBEERROR, peSTOP_LIMIT = 100, peSTOP_EMERGENCY, peSTOP_BUFFER_UNDERFLOW, peSTOP_NOT_READY = 110  };

    // defines PoKeys MCS channel
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sMCS_channel
    {
        /// <summary>
        /// Four UInt32 fields (16 bytes), three UInt16 fields (6) and four bytes make a 26-byte
        /// channel with Pack = 1.
        /// </summary>
        public UInt32 Position;
        public UInt32 ReferencePosition;
        public UInt32 MaxAcc;
        public UInt32 MaxVel;
        public UInt16 DefaultPosition;
        public UInt16 MinPosition;
        public UInt16 MaxPosition;
        public byte FailsafeSettings;
        public byte ChannelEnabled;
        public byte PositionRough;
        public byte ReferenceRough;
    };

    // defines PoKeys MCS device
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sMCSstruct
    {
        /// <summary>
        /// 55 channels of 26 bytes take 1430 bytes, so MCS_Enabled sits at offset 1430 and the
        /// struct is 1431 bytes.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 55)]
        public sMCS_channel[] channels;
        public byte MCS_Enabled;
    };

    // defines PoKeys send CAN bus message function request
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sCANMsgstruct
    {
        /// <summary>
        /// messageID, the 8-byte data block and three single bytes pack to 15 bytes.
        /// </summary>
        public UInt32 messageID;
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] data;
        public byte len;
        public byte format;
        public byte type;
    };

    // defines types of mapping for keyboard keys
    public enum ePinMappingType : int { enableKeyMapping = 1, directKeyMapping = 2, macroKeyMapping = 4, continuousMacroMapping = 8, repeatedKeyMapping = 16 };

    // defines possible pin functions
    public enum ePinCap : int
    {
        /// <summary>
        /// pinRestricted is zero, the empty combination: (caps &amp; ePinCap.pinRestricted) is
        /// always 0, so only an equality test such as caps == ePinCap.pinRestricted detects it.
        /// </summary>
        pinRestricted = 0,
        pinNotAvailable = 1,
        /// <summary>
        /// From here on, each member is a distinct power of two from 2 to 4096, so one int can hold
        /// several capabilities; for example digitalInput | digitalOutput | analogInput is 2 + 4 +
        /// 8 = 14.
        /// </summary>
        digitalInput = 2,
        digitalOutput = 4,
        analogInput = 8,
        analogOutput = 16,
        triggeredInput = 32,
        digitalCounter = 64,
        invertPin = 128,
        PWMoutput = 256,
        MF_AnalogInput = 512,
        pinFunctionFixed = 1024,
        analog12bit = 2048,
        alternateFunction = 4096,
    };

    // defines PoKeys PoIL (PoKeys custom logic) 
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sPoILinfo
    {
        /// <summary>
        /// Three UInt32 fields make 12 bytes packed; this record sits first in sPoILStatus.
        /// </summary>
        public UInt32 DataMemorySize;
        public UInt32 CodeMemorySize;
        public UInt32 Version;
    };
    // defines PoKeys PoIL stack
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sPoILStack
    {
        /// <summary>
        /// Two UInt32 counters and a 1024-byte StackContents block make 1032 bytes, and sPoILStatus
        /// embeds two of these.
        /// </summary>
        public UInt32 stackPtr;
        public UInt32 stackSize;
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 1024)]
        public byte[] StackContents;
    };
    // defines PoKeys PoIL status
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sPoILStatus
    {
        public sPoILinfo info;

        /// <summary>
        /// STATUS through ExceptionData4 are twelve UInt32 fields, 48 bytes, starting at offset 12
        /// after info.
        /// </summary>
        public UInt32 STATUS;
        public UInt32 W;
        public UInt32 PC;
        public UInt32 ExceptionPC;
        public UInt32 CoreState;
        public UInt32 CoreDebugMode;
        public UInt32 CoreDebugBreakpoint;
        public UInt32 ExceptionLocation;
        public UInt32 ExceptionData1;
        public UInt32 ExceptionData2;
        public UInt32 ExceptionData3;
        public UInt32 ExceptionData4;
        /// <summary>
        /// DebugIn is 16 bits and four Debug bytes follow it, so MasterEnableStatus begins at
        /// offset 66 under Pack = 1.
        /// </summary>
        public UInt16 DebugIn;
        public byte DebugAM;
        public byte DebugDT;
        public byte DebugBA;
        public byte DebugBI;
        public UInt32 MasterEnableStatus;

        /// <summary>
        /// The two 1032-byte stacks run from offset 70 up to offset 2134.
        /// </summary>
        public sPoILStack functionStack;
        public sPoILStack dataStack;

        /// <summary>
        /// Three UInt16 fields and the two 256-byte memory pages bring the packed struct to 2652
        /// bytes.
        /// </summary>
        public UInt16 MemoryType;
        public UInt16 MemoryAddress;
        public UInt16 MemoryLength;
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] codeMemoryPage;
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] dataMemoryPage;
    };

    // defines PoKeys Web API Cosm.com settings
    public struct sPoKeysCosmSettings
    {
        /// <summary>
        /// Fixed blocks of 100, 10 and 4 bytes followed by two single bytes make 116 bytes, all
        /// byte-aligned.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 100)]
        public byte[] bCosmAPIkey;
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] bCosmFeedID;
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] bCosmServerIP;
        public byte bCosmUpdateRate;
        public byte bCosmLastResult;
    };

    // struct defines 3d (x, y, z) value (float)
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct s3DPointf
    {
        /// <summary>
        /// One declaration yields three float fields, x, y and z, in that order; each float is 4
        /// bytes, so the packed struct is 12 bytes, the same size as s3DPoint.
        /// </summary>
        public float x, y, z;
    };

    // struct defines 3d (x, y, z) value (int)
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct s3DPoint
    {
        /// <summary>
        /// Three ints make 12 bytes, packed with no padding.
        /// </summary>
        public int x, y, z;

        /// <summary>
        /// The parameters share the field names, so the body qualifies each field with this, and
        /// all three fields are set when construction ends.
        /// </summary>
        public s3DPoint(int x, int y, int z)
        {
            // Without this., the line would assign the parameter to itself and would not set the
            // field.
            this.x = x;
            this.y = y;
            this.z = z;
        }
    };
};
