/*
 * Declares the value types and enums that carry device data between the PoKeysDevice methods and
 * their callers. Most structs are marked sequential with Pack = 0, which gives default alignment
 * when they are marshalled. The COM_ methods marshal sPoTLogDevice this way through a raw pointer.
 * Array fields carry no size of their own: the sensor and web methods allocate them when reading,
 * so callers writing to the device must supply arrays at least as long as the bytes those methods
 * copy.
 */
using System;
using System.Text;

using System.Runtime.InteropServices;

namespace PoKeysDevice_DLL
{
    #region Structures and classes

    #region Pin struct

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 0)]
    public struct sPoKeysPin
    {
        public uint pinFunction;
        public byte digitalCounterAvailable;
        public byte digitalCounterEnabled;
    }

    #endregion

    #region I2C

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 0)]
    public struct sPoKeysDevice_I2C_Status
    {
        /// <summary>
        /// Pending status: 0 - transaction done, 1 - transaction in progress
        /// </summary>
        public byte Status;
        /// <summary>
        /// last 10-bit I2C address
        /// </summary>
        public ushort Address;
    }

    #endregion

    #region SPI

    /// <summary>
    /// Values are implicit, so RES_OK is 0 and each following name is one higher, up to
    /// RES_NOT_SUPPORTED at 5; inserting a name in the middle renumbers the rest.
    /// </summary>
    public enum ResultCode
    {
        RES_OK,
        RES_TIME_OUT,
        RES_DEV_FORCE_REQ,
        RES_UNRECOGNIZED,
        RES_INVALID_PARAM,
        RES_NOT_SUPPORTED,
    }

    /// <summary>
    /// Implicit values 0 to 2, in declared order.
    /// </summary>
    public enum SPI_InterfaceMode
    {
        SPI_IF_MODE_NORMAL,
        SPI_IF_MODE_TI,
        SPI_IF_MODE_MICROWIRE,
    }

    /// <summary>
    /// Each member is a separate bit, 0 to 3, so settings combine with bitwise OR: SPI_CFG_CPOL |
    /// SPI_CFG_CPHA is 6, which fits the byte SPIconfiguration field.
    /// </summary>
    [Flags]
    public enum SPI_Configuration
    {
        SPI_CFG_LOOPBACK = (1 << 0),
        SPI_CFG_CPOL = (1 << 1),
        SPI_CFG_CPHA = (1 << 2),
        SPI_CFG_DORD = (1 << 3),
    }

    /// <summary>
    /// With sequential layout and default packing, the 32-bit Bitrate after the one-byte Mode is
    /// aligned, so padding falls between them when the struct is marshalled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 0)]
    public struct sPoKeysDevice_SPI_Configuration
    {
        public byte Mode;
        public UInt32 Bitrate;
        public byte SPIconfiguration;
        public byte ChipSelectPin;
        public UInt16 IdleCSclocks;
        public UInt16 CSClockToData;
        public UInt16 DataToCSClock;
        public UInt16 BetweenDataClocks;
        public UInt16 BetweenWordClocks;
        public byte ChipSelectLineActive;
    }

    /// <summary>
    /// DataWrite and DataRead are unsized arrays; their lengths are carried separately in
    /// DataWriteSize and DataReadSize.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 0)]
    public struct sPoKeysDevice_SPI_Data
    {
        public byte DataWriteSize;
        public byte DataReadSize;
        public byte SPIOptions;
        public byte CS_Line;
        /// <summary>
        /// Data written to SPI
        /// </summary>
        public byte[] DataWrite;
        /// <summary>
        /// Data read from SPI
        /// </summary>
        public byte[] DataRead;
    }

    #endregion

    #region Matrix keyboard

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 0)]
    public struct sPoKeysMatrixKbd
    {
        /// <summary>
        /// Description: Enable/Disable keyboard encoder
        /// </summary>
        public byte enabled;
        public byte COut1;
        public byte COut2;
        public byte COut3;
        public byte COut4;
        public byte ROut1;
        public byte ROut2;
        public byte RIn1;
        public byte RIn2;
        public byte RIn3;
        public byte RIn4;
        public byte KeyDebounceTime;
    }

    #endregion

    #region General device

    /// <summary>
    /// Information about the device using a dynamic structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 0)]
    public struct sPoKeysDevice
    {
        public byte DeviceTypeID;
        public string DeviceTypeName;

        public byte UserID;

        public byte FirmwareVersionMajor;
        public byte FirmwareVersionMinor;

        public byte PWM_maxVal;
        public byte PWM_active;

        public byte[] UID;
        public UInt32 numPins;
        public byte numFastEncoders;
        public byte numFastEncoderEnabled;
        public byte numEasySensors;
        public byte totalPoKeysNumber;
        public byte keyboardMappingAvailable;
        public byte numPWM;
        public byte enableAutostart;
        public byte lockPinSetup;

        public string NetDeviceMAC;
        public string NetDeviceIP;
        public UInt32 NetDeviceIPint;
        public UInt32 NetDeviceIPmask;
        public UInt32 NetDeviceGateway;
        public string NetDeviceGatewayIP;
        public string NetDeviceLastHostIP;
        public string LastUDPError;

        public byte DeviceDataSize;

        public bool NetworkDevice;

        public byte userLedStatus;
        public byte OEMDataSize;
        public byte OEMDataSupport;

        public IntPtr[] iAnalogIndex;

        public sPoKeysPin[] Pins;
        public sPoKeysMatrixKbd MatrixKeyboard;
        public sPoKeysDevice_I2C_Status I2CStatus;
    }

    #endregion

    #region Physicasl devices

    /// <summary>
    /// Physical devices basic information
    /// </summary>
    public struct sDevicesBasicInfo
    {
        /// <summary>
        /// Name of the device type
        /// </summary>
        public string DeviceTypeName;
        /// <summary>
        /// Device type ID
        /// </summary>
        public byte DeviceTypeID;
        /// <summary>
        /// Serial number of the device
        /// </summary>
        public UInt32 SerialNumber;
        /// <summary>
        /// Firmware mayor version
        /// </summary>
        public byte FirmwareVersionMajor;
        /// <summary>
        /// Firmware minor version
        /// </summary>
        public byte FirmwareVersionMinor;
        /// <summary>
        /// User ID of the device
        /// </summary>
        public byte UserID;
        /// <summary>
        /// Number of pins on the device
        /// </summary>
        public UInt32 iPinCount;

    }

    /// <summary>
    /// Physical devices basic information including IP address for LAN
    /// devices.
    /// </summary>
    public struct sDevicesInfo
    {
        public string basicInfo;
        public byte iNETpresent;
        public UInt32 iINETaddress;
        public string sINETaddress;

    }

    #endregion

    #region PWM

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 0)]
    public struct sPoKeysPWM
    {
        public UInt16[] PWMduty_cycle;
        public UInt16[] PWMperiod;
    }

    #endregion

    #region Encoder struct

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 0)]
    public struct sPoKeysEncoder
    {
        public byte encoderOptions;
        public byte encoderPin1;
        public byte encoderPin2;
        public int encoderValue;
    }

    #endregion

    #region Encoders struct

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 0)]
    public struct sPoKeysEncoders
    {
        public byte extEncodersEnabled;
        public sPoKeysEncoder[] encoders;
    }

    #endregion

    #region PoTLog structures

    /// <summary>
    /// sensorID receives the 8-byte ID from GetAllSensorIDs, and sensorValue receives the
    /// big-endian 4-byte reading from GetAllSensorValues.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 0)]
    public struct s1wireSensor
    {
        public byte[] sensorID;
        public int sensorValue;
    }

    /// <summary>
    /// COM_GetAllSensorValues and COM_GetAllSensorIDs copy this struct from and back to unmanaged
    /// memory. The sensor methods give sensors1Wire 27 entries when it is null.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 0)]
    public struct sPoTLogDevice
    {
        public bool enable1wire;
        public int refreshRate;
        public s1wireSensor[] sensors1Wire;
    }

    #endregion

    #region Easy sensors structures

    /// <summary>
    /// Holds every sensor kind at once, and GetSensorSetup and SetSensorSetup touch only the fields
    /// for the ID's range: I2C type, address and refresh period for 0 to 9; 8-byte 1-wire ID and
    /// refresh period for 10 to 19; analog channel, gain and offset for 20 to 26.
    /// failsafeConfiguration applies to every ID, and sensorValue is read for IDs 0 to 26.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 0)]
    public struct sPoKeysSensor
    {
        public byte sensorI2Ctype, sensorI2Caddress;
        public byte sensorRefreshPeriod;
        public byte[] sensor1wire64bitID;
        public byte sensorAnalogChannel;
        public int sensorAnalogGain;
        public int sensorAnalogOffset;
        public int sensorValue;
        public byte failsafeConfiguration;
    }

    /// <summary>
    /// The first five fields mirror the device's 12-byte setup record, with an 8-byte sensorID.
    /// sensorValue and sensorOKstatus come from value reads. The library sets
    /// sensorConfigurationSaved to 1 on every setup read or write, and sets sensorValueRead to 0
    /// there and to 1 after a value read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 0)]
    public struct sPoKeysEasySensor
    {
        public byte sensorType;
        public byte sensorReadingID;
        public byte sensorRefreshPeriod;
        public byte sensorFailsafeConfig;
        public byte[] sensorID;
		// runtime parameters
        public int sensorValue;
        public byte sensorConfigurationSaved;
        public byte sensorValueRead;
        public byte sensorOKstatus;
    }

    /// <summary>
    /// HTMLcode is 32 bytes and simpleText 8 bytes on the wire; CustomUnitGet allocates both, and
    /// CustomUnitSet needs them non-null.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 0)]
    public struct sPoKeysCustomSensorUnit
    {
        public byte[] HTMLcode;
        public byte[] simpleText;
    }

    #endregion

    #region Web interface sctruct

    /// <summary>
    /// Both arrays are 8 bytes on the wire; reads allocate them, and writes need at least 8 bytes
    /// in each.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 0)]
    public struct sPoKeysWebuser
    {
        public byte[] userName;
        public byte[] password;
    }

    /// <summary>
    /// itemLabel is 8 bytes, and minValue and maxValue travel as 16-bit big-endian values in
    /// GetDashboardItem and SetDashboardItem.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 0)]
    public struct sPoKeysDashboardItem
    {
        public byte[] itemLabel;
        public byte itemType;
        public byte sensorID;
        public byte displayType;
        public byte accessRights;
        public short minValue, maxValue;
    }


    /// <summary>
    /// Matches the 28-byte record of command 120: seven setting bytes, a 13-byte Label that reads
    /// allocate anew, and two 4-byte ints in host byte order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 0)]
    public struct sPoKeysDashboardItemEx
    {
        /// <summary>
        /// 0: Digital input, 1: Analog input, 2: Encoder, 3: Easy sensor
        /// </summary>
        public byte Source;
        public byte SourceParam;
        /// <summary>
        /// 0: Bargraph, 1: Text, 2: ON/OFF, 3: Button
        /// </summary>
        public byte DisplayType;
        public byte Unit;
        /// <summary>
        /// 0: hide name of device
        /// </summary>
        public byte DisplayParam1;
        /// <summary>
        /// 0: show vertical
        /// </summary>
        public byte DisplayParam2;
        /// <summary>
        /// 0: no rights, 1: read, 2: write, 3: read+write
        /// </summary>
        public byte AccessRights;
        public byte[] Label;
        public int MinValue, MaxValue;
    }

    #endregion
    #endregion
}
