/*
 * Identifies the connected board, drives WS2812 LED strips, and exposes pulse-engine commands for
 * this COM-visible device class. GetDeviceType reads the device ID and user name on first use and
 * caches the serial number and firmware version in fields. The other identification methods
 * (names, hardware type, bootloader check) are built on that cache or on the extended-ID fields.
 * Each LED and pulse-engine method fills 64-byte request and reply buffers and sends them through
 * the request helpers. The COM_ wrappers copy a native structure into a managed one, call the
 * matching PE_ method, and copy the result back to the caller's memory.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Resources;
using System.Threading;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Linq;


namespace PoKeysDevice_DLL
{
    /// <summary>
    /// PoKeys device
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public partial class PoKeysDevice : IPoKeysDevice
    {
        /// <summary>
        /// Win32 IP Helper call that fills a table of the machine's IPv4 addresses; pdwSize is
        /// in/out, giving the buffer size on entry and the size needed on return, and bOrder asks
        /// for a sorted table.
        /// </summary>
        [DllImport("iphlpapi.dll", SetLastError = true)]
        public static extern Int32 GetIpAddrTable(IntPtr pIpAddrTable, ref Int32 pdwSize, bool bOrder);

        private const string PoKeys_GUID_WinUSB = "{2EA10865-4FFD-4BF3-8EF3-161549BFA270}";

        private IntPtr _DeviceNotificationHandle;

        private SafeFileHandle _HIDHandle = null;
        private FileStream hidStream = null;

        private bool USB_enableDelays = false;      //We need delays in USB if connecting through a hub

        //we want to use different ID in different instances of the DLL
        //with PoKeysLib, it could be required to manage more than one board at a time
        private int myClassID = 0;
        private static int classID = 0;
        // guards dll_log.txt, which all instances append to
        private static ReaderWriterLock locker = new ReaderWriterLock();

        /// <summary>
        /// terminate next USB operation due to error detection
        /// </summary>
        private bool NapakaPriPrenosu = false;

        /// <summary>
        /// Specifies if DLL should keep a log of operations
        /// </summary>
        private bool LoggingEnabled = false;

        //for detection of USB device
        public bool _MyDeviceDetected;
        //the request counter has to be incremented on every request
        public byte RequestID = 0x01;
        //if UDP is used for Ethernet connection, instead of TCP, this has to be set
        public int iUseUDP = 0;

        //use fast interface will try to use bulk/interrupt USB transfers (instead of USB HID). This increases the speed, 
        //but won't be supported on Linux (because the kernel handles interrupt transfers)
        public int iUseFastInterface = 0;
        public bool bOutputDebugInfo = false;
        //force connection through fast interface (winusb)
        private int iForceFastInterface = 0;

        //device variables
        private int deviceSerial = 0;
        /// <summary>
        /// Firmware version byte cached by GetDeviceType next to deviceSerial, where a serial of 0
        /// means nothing has been read yet. For serials of 20000 and up, bit 0x80 selects a
        /// recovery type and the exact value 0x40 selects a PoKeys57 type.
        /// </summary>
        private int deviceVersion = 0;
        private bool deviceExtendedID = false;          //did get support for extended device ID (have to use GetDeviceData to select high level type)
        /// <summary>
        /// When deviceExtendedID is true, GetDeviceType and GetHWtype return this value as the
        /// type, and getHWName switches on it, instead of using the serial-number ranges.
        /// </summary>
        private UInt32 deviceExtended_HWType = 0;       //hardware type (from device ID field)
        private bool deviceExtended_Bootloader = false; //is device a boot loader

        public bool DEMO_MODE;
        public bool bPreferHIDconnection;
        private bool EthernetDiscoveryInProgress;
        private int LastError;
        private bool FirmwareUpdateUnlocked;
        private TcpClient EthDeviceCOMClient;
        private UdpClient EthDeviceCOMClientUDP;
        private bool EthSearchStarted;
        private int EthDetectedDevices;
        private int USBDetectedDevices;
        private int USBDetectedDevicesBulk;
        private int lastCommandLatency;
        /// <summary>
        /// WS2812_SendLEDdata compares this with NetworkDevice to choose between an Ethernet send
        /// that reads no reply and SendReportEx.
        /// </summary>
        private ePoKeysDeviceConnectionType ConnectionType;
        private bool UDPconnection;
        private IPEndPoint EthDeviceDiscoveryEndpoint;
        private PoKeysDevice.MyUdpClient EthDeviceDiscoveryClient;
        private bool connectionAttemptComplete;
        private bool connectionOK;
        private bool CommunicationInProgress;
        private bool AutoPingcheck;
        private Thread EthDiscoveryThread;
        private Thread AutoPingThread;
        public bool bUSBIgnoreInvalidSerial;

        /// <summary>
        /// Returns the device type as an int, or 255 when not connected or when the ID read fails.
        /// If deviceSerial is still 0, it first reads the ID, the short user name and, for firmware
        /// above 34, the long name, then caches serial and version. After that, an extended
        /// hardware type wins, and otherwise the serial range decides. Example: serial 25000 with
        /// version 0x40 over USB gives PoKeys57U, serial 12000 gives PoKeys55v3, and serial 10000
        /// gives PoKeys55v1.
        /// </summary>
        public virtual int GetDeviceType()
        {
            // Locals start from the cached values, so once the cache is filled the ID is not read
            // again.
            int DeviceID = deviceSerial;
            int FWver = deviceVersion;
            int HWconfig = 0;

            // Callers such as GetDeviceTypeName cast this 255 straight to eDeviceTypes.
            if (!Connected()) return 255;
            if (deviceSerial == 0)
            {
                //we have to read the data
                if (!GetDeviceIDEx(ref DeviceID, ref FWver, ref HWconfig)) return 255;
                // A failed name read leaves an empty name rather than stale text, and
                // GetDeviceName treats an empty name as "no user name".
                if (!GetUserDeviceName(ref deviceName)) deviceName = "";
                // Only versions 35 and up ask for the long name; if that read fails, the short
                // name read just before stays in deviceName.
                if (FWver > 34)
                {
                    string longDeviceName = "";
                    if (GetUserDeviceNameLong(ref longDeviceName)) deviceName = longDeviceName;
                }
                // Cached before the name checks, so the early returns below still leave serial and
                // version filled in.
                deviceSerial = DeviceID;
                deviceVersion = FWver;
                //add (if not returned with ID, just the name)
                if (deviceName == "PoKeys56U") return (int)eDeviceTypes.PoKeys56U;
                if (deviceName == "PoKeys56E") return (int)eDeviceTypes.PoKeys56E;
            }
            deviceSerial = DeviceID;
            deviceVersion = FWver;

            // An extended hardware type overrides every serial-number rule below.
            if (deviceExtendedID) return (int)deviceExtended_HWType;

            //Old style device IDs
            if (deviceSerial == 0xFFFF) return (int)eDeviceTypes.PoKeys55_Recovery;
            // Serials of 20000 and up, other than 0xFFFF (taken as recovery just above), are
            // 56/57-series boards; the connection type then picks the network or USB variant.
            if (deviceSerial >= 20000)
            {
                // Tested before the 0x40 check, so a version such as 0xC0 counts as recovery, not
                // as a PoKeys57.
                if ((deviceVersion & 0x80) > 0)
                {
                    if (GetCurrentDeviceConnectionType() == ePoKeysDeviceConnectionType.NetworkDevice) return (int)eDeviceTypes.PoKeys56E_recovery;
                    else return (int)eDeviceTypes.PoKeys56U_recovery;
                };
                // Only an exact 0x40 matches; 0x41 falls through to the PoKeys56 types.
                if (deviceVersion == 0x40)
                {
                    if (GetCurrentDeviceConnectionType() == ePoKeysDeviceConnectionType.NetworkDevice) return (int)eDeviceTypes.PoKeys57E;
                    else return (int)eDeviceTypes.PoKeys57U;
                }
                if (GetCurrentDeviceConnectionType() == ePoKeysDeviceConnectionType.NetworkDevice) return (int)eDeviceTypes.PoKeys56E;
                return (int)eDeviceTypes.PoKeys56U;
            }
            // Lower serials split into three ranges: 11500 and up is v3, 10113–11499 is v2, and
            // anything below is v1.
            if (deviceSerial >= 11500) return (int)eDeviceTypes.PoKeys55v3;
            if (deviceSerial >= 10113) return (int)eDeviceTypes.PoKeys55v2;
            return (int)eDeviceTypes.PoKeys55v1;
        }

        /// <summary>
        /// Goes through GetDeviceType, so on first use this may trigger the device reads.
        /// </summary>
        public virtual string GetDeviceTypeName()
        {
            return GetDeviceTypeName((eDeviceTypes)GetDeviceType());
        }

        /// <summary>
        /// Maps a type to its display string, mostly taken from OEMdata. Several types share one
        /// name, and any type not listed gets the plain OEM device name.
        /// </summary>
        public virtual string GetDeviceTypeName(eDeviceTypes typeID)
        {
            switch (typeID)
            {
                case eDeviceTypes.PoKeys55v1: return "generic " + OEMdata.OEMDeviceName + " device";
                case eDeviceTypes.UnsupportedDevice: return "generic " + OEMdata.OEMDeviceName + " device";
                // Falls through, so v2 and v3 both use the PoKeys55 name.
                case eDeviceTypes.PoKeys55v2:
                case eDeviceTypes.PoKeys55v3: return OEMdata.OEMDeviceName55;
                case eDeviceTypes.PoKeys55_Recovery: return OEMdata.OEMDeviceName55 + " - recovery";

                case eDeviceTypes.PoKeys56U: return OEMdata.OEMDeviceName56U;
                case eDeviceTypes.PoKeys56E: return OEMdata.OEMDeviceName56E;
                case eDeviceTypes.PoKeys56U_recovery: return OEMdata.OEMDeviceName56U + " - recovery";
                case eDeviceTypes.PoKeys56E_recovery: return OEMdata.OEMDeviceName56E + " - recovery";

                case eDeviceTypes.PoTLog27U: return OEMdata.OEMDeviceName27U;
                case eDeviceTypes.PoTLog27E: return OEMdata.OEMDeviceName27E;

                case eDeviceTypes.PoKeys57U: return OEMdata.OEMDeviceName57U;
                case eDeviceTypes.PoKeys57E: return OEMdata.OEMDeviceName57E;

                case eDeviceTypes.PoKeys57Utest: return OEMdata.OEMDeviceName57Utest;
                case eDeviceTypes.PoKeys57Utest5x: return OEMdata.OEMDeviceName57Utest5;
                case eDeviceTypes.LiniTesterProgrammer: return OEMdata.OEMDeviceNameLiniTesterProgrammer;
                case eDeviceTypes.LiniTesterCalibrator: return OEMdata.OEMDeviceNameLiniTesterCalibrator;
                case eDeviceTypes.LiniTesterCalibratorRGB: return OEMdata.OEMDeviceNameLiniTesterCalibratorRGB;

                case eDeviceTypes.PoKeys57CNC: return OEMdata.OEMDeviceName57CNC;
                case eDeviceTypes.PoKeys57CNCpro4x25: return OEMdata.OEMDeviceName57CNCpro4x25;
                case eDeviceTypes.PoKeys57CNCdb25: return OEMdata.OEMDeviceName57CNCdb25;

                case eDeviceTypes.PoKeys57Industrial: return OEMdata.OEMDeviceName57Industrial;

                // The v0 variants reuse the regular PoKeys57 names.
                case eDeviceTypes.PoKeys57Uv0: return OEMdata.OEMDeviceName57U;
                case eDeviceTypes.PoKeys57Ev0: return OEMdata.OEMDeviceName57E;

                case eDeviceTypes.PoPLC57NG: return OEMdata.OEMDeviceNamePoPLC57NG;

                // These two names are fixed strings, not taken from OEMdata.
                case eDeviceTypes.PoKeys58EU: return "PoKeys58EU";
                case eDeviceTypes.PoBootload: return "PoBootload";

                case eDeviceTypes.PoPLC: return OEMdata.OEMDeviceNamePoPLC;

                case eDeviceTypes.X15_02_24: return OEMdata.OEMDeviceNameX150224;
                case eDeviceTypes.ZBBridge: return OEMdata.OEMDeviceNameZBBridge;
                case eDeviceTypes.SmartLightGateway: return OEMdata.OEMDeviceNameSmartLightGateway;
                case eDeviceTypes.PoRotator: return OEMdata.OEMDeviceNamePoRotator;

                default: return OEMdata.OEMDeviceName;
            }
        }

        /// <summary>
        /// Prefers the user-set name that GetDeviceType stored in deviceName; calling GetDeviceType
        /// first also fills that name on first use. PoKeys55 and PoKeys56 types fall back to the
        /// OEM model name when the name is empty. Recovery types always return the model name plus
        /// " - recovery".
        /// </summary>
        public virtual string GetDeviceName()
        {
            switch (GetDeviceType())
            {
                case (int)eDeviceTypes.PoKeys55v1:
                    if (deviceName == "") return "generic " + OEMdata.OEMDeviceName + " device";
                    else return deviceName;
                case (int)eDeviceTypes.PoKeys55v2:
                    if (deviceName == "") return OEMdata.OEMDeviceName55;
                    else return deviceName;
                case (int)eDeviceTypes.PoKeys55v3:
                    if (deviceName == "") return OEMdata.OEMDeviceName55;
                    else return deviceName;
                case (int)eDeviceTypes.PoKeys55_Recovery: return OEMdata.OEMDeviceName55 + " - recovery";

                case (int)eDeviceTypes.PoKeys56U:
                    if (deviceName == "") return OEMdata.OEMDeviceName56U;
                    else return deviceName;
                case (int)eDeviceTypes.PoKeys56E:
                    if (deviceName == "") return OEMdata.OEMDeviceName56E;
                    else return deviceName;
                case (int)eDeviceTypes.PoKeys56U_recovery: return OEMdata.OEMDeviceName56U + " - recovery";
                case (int)eDeviceTypes.PoKeys56E_recovery: return OEMdata.OEMDeviceName56E + " - recovery";

                // The PoKeys57 family and the types after it return deviceName as it stands, even
                // when empty, with no OEM fallback.
                case (int)eDeviceTypes.PoKeys57U: return deviceName;
                case (int)eDeviceTypes.PoKeys57E: return deviceName;

                case (int)eDeviceTypes.PoKeys57Uv0: return deviceName;
                case (int)eDeviceTypes.PoKeys57Ev0: return deviceName;

                case (int)eDeviceTypes.PoKeys57Utest: return deviceName;
                case (int)eDeviceTypes.PoKeys57Utest5x: return deviceName;
                case (int)eDeviceTypes.LiniTesterProgrammer: return deviceName;
                case (int)eDeviceTypes.LiniTesterCalibrator: return deviceName;
                case (int)eDeviceTypes.LiniTesterCalibratorRGB: return deviceName;

                case (int)eDeviceTypes.PoKeys57CNC: return deviceName;
                case (int)eDeviceTypes.PoKeys57CNCpro4x25: return deviceName;
                case (int)eDeviceTypes.PoKeys57CNCdb25: return deviceName;

                case (int)eDeviceTypes.PoKeys57Industrial: return deviceName;

                case (int)eDeviceTypes.PoTLog27U: return deviceName;
                case (int)eDeviceTypes.PoTLog27E: return deviceName;

                case (int)eDeviceTypes.PoPLC57NG: return deviceName;

                case (int)eDeviceTypes.SmartLightGateway: return deviceName;
                case (int)eDeviceTypes.PoRotator: return deviceName;

                // These three ignore any user name and return a fixed string.
                case (int)eDeviceTypes.PoKeys58EU: return "PoKeys58EU";
                case (int)eDeviceTypes.PoBootload: return "PoBootload";
                case (int)eDeviceTypes.PoPLC: return OEMdata.OEMDeviceNamePoPLC;

                case (int)eDeviceTypes.ZBBridge: return OEMdata.OEMDeviceNameZBBridge;

                // Unlisted types, including the 255 "not connected" value, use the user name if
                // set, else the OEM device name.
                default:
                    if (deviceName == "") return OEMdata.OEMDeviceName;
                    else return deviceName;
            }
        }

        /// <summary>
        /// With an extended ID, returns the model name for the cached hardware type and ignores the
        /// user name. Types not in this switch, and all devices without an extended ID, fall
        /// through to GetDeviceTypeName, which calls GetDeviceType and so may query the device.
        /// </summary>
        public virtual string getHWName()
        {
            if (deviceExtendedID)
            {
                //we don't know the names of the devices, but we might have gotten the device name data
                switch ((eDeviceTypes)deviceExtended_HWType)
                {
                    case eDeviceTypes.PoKeys57E: return OEMdata.OEMDeviceName57E;
                    case eDeviceTypes.PoKeys57U: return OEMdata.OEMDeviceName57U;
                    case eDeviceTypes.PoKeys57Ev0: return OEMdata.OEMDeviceName57E;
                    case eDeviceTypes.PoKeys57Uv0: return OEMdata.OEMDeviceName57U;

                    case eDeviceTypes.PoKeys57Utest: return OEMdata.OEMDeviceName57Utest;
                    case eDeviceTypes.PoKeys57Utest5x: return OEMdata.OEMDeviceName57Utest5;
                    case eDeviceTypes.LiniTesterProgrammer: return OEMdata.OEMDeviceNameLiniTesterProgrammer;
                    case eDeviceTypes.LiniTesterCalibrator: return OEMdata.OEMDeviceNameLiniTesterCalibrator;
                    case eDeviceTypes.LiniTesterCalibratorRGB: return OEMdata.OEMDeviceNameLiniTesterCalibratorRGB;

                    case eDeviceTypes.PoKeys57CNC: return OEMdata.OEMDeviceName57CNC;
                    case eDeviceTypes.PoKeys57CNCdb25: return OEMdata.OEMDeviceName57CNCdb25;
                    case eDeviceTypes.PoKeys57CNCpro4x25: return OEMdata.OEMDeviceName57CNCpro4x25;

                    case eDeviceTypes.PoPLC57NG: return OEMdata.OEMDeviceNamePoPLC57NG;

                    case eDeviceTypes.PoKeys57Industrial: return OEMdata.OEMDeviceName57Industrial;

                    case eDeviceTypes.PoKeys58EU: return "PoKeys58EU";
                    case eDeviceTypes.PoPLC: return OEMdata.OEMDeviceNamePoPLC;
                    case eDeviceTypes.ZBBridge: return OEMdata.OEMDeviceNameZBBridge;
                    case eDeviceTypes.SmartLightGateway: return OEMdata.OEMDeviceNameSmartLightGateway;
                    case eDeviceTypes.PoRotator: return OEMdata.OEMDeviceNamePoRotator;
                }
            }

            return GetDeviceTypeName();
        }

        /// <summary>
        /// With an extended ID, returns the cached type without checking the connection; otherwise
        /// defers to GetDeviceType, which can return 255.
        /// </summary>
        public virtual int GetHWtype()
        {
            if (deviceExtendedID) return (int)deviceExtended_HWType;
            else return GetDeviceType();
        }

        /// <summary>
        /// With an extended ID and a non-empty ID byte array, decodes those bytes as ASCII, where
        /// any byte above 0x7F becomes '?'. Otherwise returns the type's display name.
        /// </summary>
        public virtual string GetDeviceManufacturerID()
        {
            //we don't know the names of the devices, but we might have gotten the device name data
            if ((deviceExtendedID) && (deviceExtendedDeviceID.Length > 0))
            {
                ASCIIEncoding encoding = new ASCIIEncoding();
                return encoding.GetString(deviceExtendedDeviceID);
            }
            else return GetDeviceTypeName();
        }

        /// <summary>
        /// Always 0, whatever device is connected.
        /// </summary>
        public virtual int GetFWtype()
        {
            return 0;
        }

        /// <summary>
        /// GetDeviceType runs before the flag test so that, on first use, the device ID is read
        /// first. When not connected, the type is 255 and the switch returns false unless the
        /// extended flag is already set.
        /// </summary>
        public virtual bool isDeviceBootloader()
        {
            int deviceType = GetDeviceType();
            //we don't know the names of the devices, but we might have gotten the device name data
            if (deviceExtendedID)
            {
                return deviceExtended_Bootloader;
            }
            switch (deviceType)
            {
                case (int)eDeviceTypes.PoKeys55_Recovery: return true;
                case (int)eDeviceTypes.PoKeys56U_recovery: return true;
                case (int)eDeviceTypes.PoKeys56E_recovery: return true;
                default: return false;
            }
        }

        /// <summary>
        /// Sends command 0x4B with the LED count split into low and high bytes, plus the update
        /// flag as 1 or 0. Example: 300 LEDs send 0x2C then 0x01; counts above 65535 lose their
        /// upper bits in the byte casts.
        /// </summary>
        public virtual bool WS2812_Update(int LEDcount, bool updateFlag)
        {
            byte[] inReport = new byte[64];
            byte[] outReport = new byte[64];

            bool PRSendRequestEx = SendRequestExFull(0x4B, 0x00, (byte)(LEDcount), (byte)(LEDcount >> 8), (byte)(updateFlag == true ? 1 : 0), ref outReport, ref inReport);
            if (PRSendRequestEx == false) return false;

            return true;
        }

        /// <summary>
        /// Builds one 64-byte LED report by hand. The header is 8 bytes and each LED takes 3 bytes,
        /// so 18 LEDs fill bytes 8–61; that is why the count is capped at 18.
        /// </summary>
        public virtual bool WS2812_SendLEDdata(UInt32[] LEDdata, int LEDoffset, UInt16 startLED, byte LEDcount)
        {
            if (LEDcount > 18) return false;

            byte[] outReport = new byte[64];

            // Header layout: 0xBB, command 0x4B, subcommand 16, start LED in bytes 3–4, count in
            // byte 5, request ID in byte 6 and checksum in byte 7.
            outReport[0] = 0xBB;
            outReport[1] = 0x4B;
            outReport[2] = 16;

            // BitConverter writes in machine byte order, which is little-endian on x86/x64, so LED
            // 300 becomes 0x2C, 0x01.
            BitConverter.GetBytes(startLED).CopyTo(outReport, 3);
            outReport[5] = LEDcount;
            // RequestID is a byte, so after 255 it wraps to 0.
            outReport[6] = ++RequestID;
            // The checksum is computed before the LED bytes are copied in, so at that moment bytes
            // 8 and up are still zero.
            outReport[7] = CalculateChecksum(ref outReport);

            for (int i = 0; i < LEDcount; i++)
            {
                // Only the three low bytes of each UInt32 are sent. Example: on a little-endian
                // machine 0x00112233 goes out as 0x33, 0x22, 0x11, and the top byte is dropped.
                // LEDoffset plus LEDcount must stay within LEDdata.
                byte[] c = BitConverter.GetBytes(LEDdata[i + LEDoffset]);
                Array.Copy(c, 0, outReport, 8 + i * 3, 3);
            }

            // As the other prebuilt reports, a network connection sends it without reading a reply.
            if (ConnectionType == ePoKeysDeviceConnectionType.NetworkDevice)
            {
                // Success is reported as the negation of NapakaPriPrenosu after the send.
                SendEthReportEx(ref outReport);
                return !NapakaPriPrenosu;
            }
            return SendReportEx(ref outReport);
        }

        /// <summary>
        /// Splits the whole array into reports of up to 18 LEDs. Example: 40 LEDs from startLED 100
        /// go as 18 at 100, 18 at 118 and 4 at 136. It stops at the first failed report, leaving
        /// earlier chunks already sent. An empty array returns true without sending anything, and
        /// start positions above 65535 wrap in the UInt16 cast.
        /// </summary>
        public virtual bool WS2812_SendLEDdata(UInt32[] LEDdata, UInt16 startLED)
        {
            int ledCount = LEDdata.Length;
            int dataOffset = 0;
            while (ledCount > 0)
            {
                if (ledCount >= 18)
                {
                    if (!WS2812_SendLEDdata(LEDdata, dataOffset, (UInt16)(startLED + dataOffset), 18)) return false;
                    dataOffset += 18;
                    ledCount -= 18;
                }
                else
                {
                    if (!WS2812_SendLEDdata(LEDdata, dataOffset, (UInt16)(startLED + dataOffset), (byte)ledCount)) return false;
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// COM entry point: copies the native structure into a managed sPoKeysPE, fills it through
        /// PE_GetStatus and writes it back. A marshalling failure shows a modal error box and
        /// returns false. The structure is written back even when the read failed.
        /// </summary>
        public virtual bool COM_PE_GetStatus(IntPtr PEstruct)
        {
            bool PEret = true;
            if (!Connected()) return false;

            AddToLog("COM_PE_GetStatus");
            sPoKeysPE pe;
            try
            {
                pe = (sPoKeysPE)Marshal.PtrToStructure(PEstruct, typeof(sPoKeysPE));
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 1", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            PEret = PE_GetStatus(ref pe);
            try
            {
                // With fDeleteOld true, the marshaller first frees any nested references held in
                // the caller's existing structure before overwriting it.
                Marshal.StructureToPtr(pe, PEstruct, true);
                return PEret;
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 2", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Pulse-engine status request (0x80, subcommand 0x00). Reply bytes 0–11 are read as an
        /// s3DPoint position, and bytes 12–20 map one by one to the limit, home, engine, axis,
        /// enable and charge-pump fields.
        /// </summary>
        public virtual bool PE_GetStatus(ref sPoKeysPE PEstruct)
        {
            byte[] inReport = new byte[64];
            byte[] outReport = new byte[64];

            AddToLog("PE_GetStatus");

            bool PRSendRequestEx = SendRequestEx(0x80, 0x00, 0x00, 0x00, 0x00, ref outReport, ref inReport);
            if (PRSendRequestEx == false) return false;
            byte[] posBytes = new byte[12];
            for (int i = 0; i < 12; i++) posBytes[i] = inReport[i];
            // The copy is pinned so its address stays fixed while PtrToStructure reads it, and the
            // pin is released straight after.
            GCHandle gch = GCHandle.Alloc(posBytes, GCHandleType.Pinned);
            s3DPoint p = (s3DPoint)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(s3DPoint));
            gch.Free();

            AddToLog("Position: " + p.x.ToString() + ", " + p.y.ToString() + ", " + p.z.ToString());

            PEstruct.CurrentPosition = p;
            PEstruct.LimitStatusP = inReport[12];
            PEstruct.LimitStatusN = inReport[13];
            PEstruct.HomeStatus = inReport[14];
            PEstruct.PulseEngineState = inReport[15];
            PEstruct.xAxisState = inReport[16];
            PEstruct.yAxisState = inReport[17];
            PEstruct.zAxisState = inReport[18];
            PEstruct.PulseEngineEnabled = inReport[19];
            PEstruct.ChargePumpEnabled = inReport[20];

            return true;
        }

        public virtual bool COM_PE_SetStatus(byte PE_enabled)
        {
            return PE_SetStatus(PE_enabled);
        }

        public virtual bool COM_PE_SetStatuswCP(byte PE_enabled, byte chargePumpEnabled)
        {
            return PE_SetStatuswCP(PE_enabled, chargePumpEnabled);
        }

        /// <summary>
        /// Same request as PE_SetStatuswCP, but sends 0xFF in the slot where that method puts
        /// chargePumpEnabled.
        /// </summary>
        public virtual bool PE_SetStatus(byte PE_enabled)
        {
            byte[] inReport = new byte[64];
            byte[] outReport = new byte[64];

            bool PRSendRequestEx = SendRequestEx(0x80, 0x06, PE_enabled, 0xFF, 0x00, ref outReport, ref inReport);

            return PRSendRequestEx;
        }

        public virtual bool PE_SetStatuswCP(byte PE_enabled, byte chargePumpEnabled)
        {
            byte[] inReport = new byte[64];
            byte[] outReport = new byte[64];

            bool PRSendRequestEx = SendRequestEx(0x80, 0x06, PE_enabled, chargePumpEnabled, 0x00, ref outReport, ref inReport);

            return PRSendRequestEx;
        }

        /// <summary>
        /// Same marshal-in, call, marshal-back pattern as COM_PE_GetStatus, applied to a single
        /// s3DPoint.
        /// </summary>
        public virtual bool COM_PE_SetCurrentPosition(IntPtr position)
        {
            bool PEret = true;
            if (!Connected()) return false;

            s3DPoint pos;
            try
            {
                pos = (s3DPoint)Marshal.PtrToStructure(position, typeof(s3DPoint));
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 1", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            PEret = PE_SetCurrentPosition(ref pos);
            try
            {
                Marshal.StructureToPtr(pos, position, true);
                return PEret;
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 2", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// The position's 12 marshalled bytes go at the start of the request payload, then
        /// subcommand 0x01 is sent.
        /// </summary>
        public virtual bool PE_SetCurrentPosition(ref s3DPoint position)
        {
            byte[] inReport = new byte[64];
            byte[] outReport = new byte[64];

            Point3DtoByteArray(position).CopyTo(outReport, 0);

            bool PRSendRequestEx = SendRequestEx(0x80, 0x01, 0x00, 0x00, 0x00, ref outReport, ref inReport);
            if (PRSendRequestEx == false) return false;

            return true;
        }

        public virtual bool COM_PE_GetAxesConfiguration(IntPtr PEstruct)
        {
            bool PEret = true;
            if (!Connected()) return false;

            sPoKeysPE pe;
            try
            {
                pe = (sPoKeysPE)Marshal.PtrToStructure(PEstruct, typeof(sPoKeysPE));
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 1", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            PEret = PE_GetAxesConfiguration(ref pe);
            try
            {
                Marshal.StructureToPtr(pe, PEstruct, true);
                return PEret;
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 2", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Subcommand 0x12; reply bytes 0–4 are, in order, positive limit, negative limit, home,
        /// direction change and homing direction change.
        /// </summary>
        public virtual bool PE_GetAxesConfiguration(ref sPoKeysPE PEstruct)
        {
            byte[] inReport = new byte[64];
            byte[] outReport = new byte[64];

            bool PRSendRequestEx = SendRequestEx(0x80, 0x12, 0x00, 0x00, 0x00, ref outReport, ref inReport);
            if (PRSendRequestEx == false) return false;

            PEstruct.LimitConfigP = inReport[0];
            PEstruct.LimitConfigN = inReport[1];
            PEstruct.HomeConfig = inReport[2];
            PEstruct.DirectionChange = inReport[3];
            PEstruct.HomingDirectionChange = inReport[4];

            return PRSendRequestEx;
        }

        public virtual bool COM_PE_SetAxesConfiguration(IntPtr PEstruct)
        {
            bool PEret = true;
            if (!Connected()) return false;

            sPoKeysPE pe;
            try
            {
                pe = (sPoKeysPE)Marshal.PtrToStructure(PEstruct, typeof(sPoKeysPE));
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 1", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            PEret = PE_SetAxesConfiguration(ref pe);
            try
            {
                Marshal.StructureToPtr(pe, PEstruct, true);
                return PEret;
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 2", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Subcommand 0x13 writes the same five bytes, in the same order, that
        /// PE_GetAxesConfiguration reads.
        /// </summary>
        public virtual bool PE_SetAxesConfiguration(ref sPoKeysPE PEstruct)
        {
            byte[] inReport = new byte[64];
            byte[] outReport = new byte[64];

            outReport[0] = PEstruct.LimitConfigP;
            outReport[1] = PEstruct.LimitConfigN;
            outReport[2] = PEstruct.HomeConfig;
            outReport[3] = PEstruct.DirectionChange;
            outReport[4] = PEstruct.HomingDirectionChange;

            bool PRSendRequestEx = SendRequestEx(0x80, 0x13, 0x00, 0x00, 0x00, ref outReport, ref inReport);

            return PRSendRequestEx;
        }

        public virtual bool COM_PE_GetKeyboardConfiguration(IntPtr PEstruct)
        {
            bool PEret = true;
            if (!Connected()) return false;

            sPoKeysPE pe;
            try
            {
                pe = (sPoKeysPE)Marshal.PtrToStructure(PEstruct, typeof(sPoKeysPE));
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 1", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            PEret = PE_GetKeyboardConfiguration(ref pe);
            try
            {
                Marshal.StructureToPtr(pe, PEstruct, true);
                return PEret;
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 2", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Subcommand 0x14; only reply byte 0 is used.
        /// </summary>
        public virtual bool PE_GetKeyboardConfiguration(ref sPoKeysPE PEstruct)
        {
            byte[] inReport = new byte[64];
            byte[] outReport = new byte[64];

            bool PRSendRequestEx = SendRequestEx(0x80, 0x14, 0x00, 0x00, 0x00, ref outReport, ref inReport);
            if (PRSendRequestEx == false) return false;

            PEstruct.kb48CNCenabled = inReport[0];

            return PRSendRequestEx;
        }

        public virtual bool COM_PE_SetKeyboardConfiguration(IntPtr PEstruct)
        {
            bool PEret = true;
            if (!Connected()) return false;

            sPoKeysPE pe;
            try
            {
                pe = (sPoKeysPE)Marshal.PtrToStructure(PEstruct, typeof(sPoKeysPE));
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 1", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            PEret = PE_SetKeyboardConfiguration(ref pe);
            try
            {
                Marshal.StructureToPtr(pe, PEstruct, true);
                return PEret;
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 2", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Subcommand 0x15 sends the keyboard flag in payload byte 0, mirroring
        /// PE_GetKeyboardConfiguration.
        /// </summary>
        public virtual bool PE_SetKeyboardConfiguration(ref sPoKeysPE PEstruct)
        {
            byte[] inReport = new byte[64];
            byte[] outReport = new byte[64];

            outReport[0] = PEstruct.kb48CNCenabled;

            bool PRSendRequestEx = SendRequestEx(0x80, 0x15, 0x00, 0x00, 0x00, ref outReport, ref inReport);
            if (PRSendRequestEx == false) return false;

            return PRSendRequestEx;
        }

        public virtual bool COM_PE_SetState(IntPtr PEstruct)
        {
            bool PEret = true;
            if (!Connected()) return false;

            sPoKeysPE pe;
            try
            {
                pe = (sPoKeysPE)Marshal.PtrToStructure(PEstruct, typeof(sPoKeysPE));
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 1", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            PEret = PE_SetState(ref pe);
            try
            {
                Marshal.StructureToPtr(pe, PEstruct, true);
                return PEret;
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 2", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Subcommand 0x02 sends the requested PulseEngineState in payload byte 0; no other field
        /// is used.
        /// </summary>
        public virtual bool PE_SetState(ref sPoKeysPE PEstruct)
        {
            byte[] inReport = new byte[64];
            byte[] outReport = new byte[64];


            outReport[0] = PEstruct.PulseEngineState;

            bool PRSendRequestEx = SendRequestEx(0x80, 0x02, 0x00, 0x00, 0x00, ref outReport, ref inReport);
            if (PRSendRequestEx == false) return false;

            return true;
        }

        public virtual bool COM_PE_StartHoming(byte x, byte y, byte z)
        {
            return PE_StartHoming(x, y, z);
        }

        /// <summary>
        /// Subcommand 0x20 sends one byte per axis (x, y, z) in payload bytes 0–2.
        /// </summary>
        public virtual bool PE_StartHoming(byte x, byte y, byte z)
        {
            byte[] inReport = new byte[64];
            byte[] outReport = new byte[64];

            outReport[0] = x;
            outReport[1] = y;
            outReport[2] = z;

            bool PRSendRequestEx = SendRequestEx(0x80, 0x20, 0x00, 0x00, 0x00, ref outReport, ref inReport);

            if (PRSendRequestEx == false) return false;

            return true;
        }

        public virtual bool COM_PE_GetParameters(IntPtr PEstruct)
        {
            bool PEret = true;
            if (!Connected()) return false;

            AddToLog("COM_PE_GetParameters");

            sPoKeysPE pe;
            try
            {
                pe = (sPoKeysPE)Marshal.PtrToStructure(PEstruct, typeof(sPoKeysPE));
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 1", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            PEret = PE_GetParameters(ref pe);
            try
            {
                Marshal.StructureToPtr(pe, PEstruct, true);
                return PEret;
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 2", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Subcommand 0x10 returns three float triples: speed at bytes 0–11, acceleration at 12–23
        /// and deceleration at 24–35, followed by three single-byte settings at 36–38. Each triple
        /// is converted to integer points before it is stored.
        /// </summary>
        public virtual bool PE_GetParameters(ref sPoKeysPE PEstruct)
        {
            byte[] inReport = new byte[64];
            byte[] outReport = new byte[64];

            AddToLog("PE_GetParameters");

            bool PRSendRequestEx = SendRequestEx(0x80, 0x10, 0x00, 0x00, 0x00, ref outReport, ref inReport);
            if (PRSendRequestEx == false) return false;

            byte[] posBytes = new byte[12];
            for (int i = 0; i < 12; i++) posBytes[i] = inReport[i];
            GCHandle gch = GCHandle.Alloc(posBytes, GCHandleType.Pinned);
            s3DPointf p = (s3DPointf)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(s3DPointf));
            gch.Free();

            //get floating point data converted to PoPLC data
            PEstruct.MaxSpeed = new s3DPoint((int)(1000.0f * p.x), (int)(1000.0f * p.y), (int)(1000.0f * p.z));

            AddToLog(" Max speed: " + PEstruct.MaxSpeed.x.ToString() + ", " + PEstruct.MaxSpeed.y.ToString() + ", " + PEstruct.MaxSpeed.z.ToString());

            // The same 12-byte buffer is reused for each triple, so it is pinned again after the
            // previous handle was freed.
            for (int i = 0; i < 12; i++) posBytes[i] = inReport[i + 12];
            gch = GCHandle.Alloc(posBytes, GCHandleType.Pinned);
            p = (s3DPointf)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(s3DPointf));
            gch.Free();
            // Acceleration and deceleration are scaled by 1,000,000 and rounded, so 0.0002 becomes
            // 200. Values above about 2147 overflow the int conversion.
            PEstruct.MaxAcceleration = new s3DPoint((int)Math.Round(1000000.0 * p.x), (int)Math.Round(1000000.0 * p.y), (int)Math.Round(1000000.0 * p.z));

            AddToLog(" Max acceleration: " + PEstruct.MaxAcceleration.x.ToString() + ", " + PEstruct.MaxAcceleration.y.ToString() + ", " + PEstruct.MaxAcceleration.z.ToString());

            for (int i = 0; i < 12; i++) posBytes[i] = inReport[i + 24];
            gch = GCHandle.Alloc(posBytes, GCHandleType.Pinned);
            p = (s3DPointf)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(s3DPointf));
            gch.Free();
            // Deceleration uses the same 1,000,000 scaling and rounding as acceleration.
            PEstruct.MaxDecceleration = new s3DPoint((int)Math.Round(1000000.0 * p.x), (int)Math.Round(1000000.0 * p.y), (int)Math.Round(1000000.0 * p.z));

            AddToLog(" Max decceleration: " + PEstruct.MaxDecceleration.x.ToString() + ", " + PEstruct.MaxDecceleration.y.ToString() + ", " + PEstruct.MaxDecceleration.z.ToString());

            PEstruct.HomingSpeed = inReport[36];
            PEstruct.HomingReturnSpeed = inReport[37];
            PEstruct.EmergencySwitchPolarity = inReport[38];

            return true;
        }

        /// <summary>
        /// Returns the marshalled bytes of an s3DPoint, staged through a 12-byte unmanaged buffer
        /// that is freed before returning. It relies on the structure marshalling to exactly 12
        /// bytes.
        /// </summary>
        private byte[] Point3DtoByteArray(s3DPoint pt)
        {
            byte[] arr = new byte[12];
            IntPtr ptr = Marshal.AllocHGlobal(12);
            Marshal.StructureToPtr(pt, ptr, true);
            Marshal.Copy(ptr, arr, 0, 12);
            Marshal.FreeHGlobal(ptr);
            return arr;
        }
    }
}
