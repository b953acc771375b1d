using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Linq;

using System.Runtime.CompilerServices;


namespace PoKeysDevice_DLL
{
    public partial class PoKeysDevice:IPoKeysDevice
    {
       
        /// <summary>
        /// This function will set the device to be used in threading mode.
        /// Modified version for COM interface, only uses one sPoKeysPEv2 struct as parameter.
        /// </summary>
        /// <param name="PEstruct">struct sPoKeysPEv2 with the information needed to setup Threading Mode</param>
        /// <returns>true if the threading mode has been set, fasle otherwise</returns>
        public virtual bool PEv2_ThreadingSetup(ref sPoKeysPEv2 PEstruct, byte sensorMode, UInt16 ticksPerRevolution, UInt16 targetSpindleRPM)
        {
            return this.PEv2_ThreadingSetup(sensorMode, ticksPerRevolution, targetSpindleRPM);
        }

        /// <summary>
        /// This function will set the device to be used in threading mode.
        /// </summary>
        /// <param name="sensorMode">Sensor mode: 1 - normal, 2 - high speed, 3 - analog</param>
        /// <param name="ticksPerRevolution">Ticks per spindle revolution</param>
        /// <param name="targetSpindleRPM">Target spindle RPM</param>
        /// <returns>true if the threading mode has been set, fasle otherwise</returns>
        public virtual bool PEv2_ThreadingSetup(byte sensorMode, UInt16 ticksPerRevolution, UInt16 targetSpindleRPM)
        {
            byte[] request = new byte[64];
            byte[] response = new byte[64];

            AddToLog("PEv2_ThreadingSetup");

            request[0] = sensorMode;
            BitConverter.GetBytes(ticksPerRevolution).CopyTo(request, 4);
            BitConverter.GetBytes(targetSpindleRPM).CopyTo(request, 6);

            bool result = SendRequestExFull(0x85, 0x36, 0, 0, 0, ref request, ref response);
            return result;
        }

        /// <summary>
        /// This function will set the device to be used in threading mode.
        /// Modified interface (original using 8bit variables) for Excel compatibility
        /// </summary>
        /// <param name="sensorMode">Sensor mode: 1 - normal, 2 - high speed, 3 - analog</param>
        /// <param name="ticksPerRevolution">Ticks per spindle revolution</param>
        /// <param name="targetSpindleRPM">Target spindle RPM</param>
        /// <returns>true if the threading mode has been set, fasle otherwise</returns>
        public virtual bool COM_PEv2_ThreadingSetup(byte sensorMode, UInt16 ticksPerRevolution, UInt16 targetSpindleRPM)
        {
            byte[] request = new byte[64];
            byte[] response = new byte[64];

            AddToLog("PEv2_ThreadingSetup");

            request[0] = sensorMode;
            BitConverter.GetBytes(ticksPerRevolution).CopyTo(request, 4);
            BitConverter.GetBytes(targetSpindleRPM).CopyTo(request, 6);

            bool result = SendRequestExFull(0x85, 0x36, 0, 0, 0, ref request, ref response);
            return result;
        }


        ~PoKeysDevice()
        {
            StopEthernetDiscovery();
            DisconnectDevice();

            AddToLog("Class destructed");
            AddToLog("**************************************");
        }

        //local network device scan timing related parameters - must wait for program to be ready before using

        private int networkScanningTime = 5000;

        private DeviceManagement _MyDeviceManagement = new DeviceManagement();			// For accessing the DeviceManagement class
        private Hid _MyHID = new Hid();												//For accessing the HID class

        // Use a GUID to see if there are any devices that match its value.
        private Guid HidGuid = Guid.Empty;

        //USB fast bulk transfer variables
        private WinUsbDevice fastInterface = new WinUsbDevice();

        //Device constants
        private int MyProductID = 0x1001;	 // the defined PoKeys10 product ID
        private int MyVendorID = 0x1DC3;
        private int MyInterfaceID = 1;
        private int USB_maxTries = 100;
        private int USB_maxRetries = 2;

        public string _MyDevicePathName = "";

        //Detected device related variables
        public string[] DevicePathName = new string[128];							// store all detected device pathnames
        public string[] FoundDevicesNames = new string[128];						// store all detected device names

        //PoKeys network device related variables - ethernet detect
        public string[] EthDeviceIP = new string[128];								// store all detected device IP addresses
        public byte[] EthDeviceUserID = new byte[128];								// store all detected device user IDs
        public byte[] EthDeviceDHCP = new byte[128];								// store all detected device DHCP status
        public string[] EthDeviceHostIP = new string[128];							// store all detected device host IP addresses
        public UInt32[] EthDeviceSerial = new UInt32[128];							// store all detected device serial numbers

        public byte[] EthDeviceVersionMajor = new byte[128];						// store all detected device firmware versions major
        public byte[] EthDeviceVersionMinor = new byte[128];						// store all detected device firmware versions minor

        string deviceName = "";	/*temp variable for reading device	name*/
        private byte[] deviceExtendedDeviceID = new byte[0];

        //PoKeys network device related variables - single device
        public UInt32 EthernetRequestTimeout = 500;

        //device detection related variables

        public int[] DetectedDevices = new int[128];

        //device communication variables - both interfaces
        public double AverageTries = 1;

        //device communication variables - ethernet device

        
        Stopwatch EthSearchTimer = new Stopwatch();										// used for timing the Ethernet network scanning
         

        
        private string currentIPaddress = "";

        //security related variables

        private byte[] securityHashSeed = new byte[32];
        public byte CANRxQueuePtr = 0xFF;

        //USB quick method list
        private List<PoKeysUSBDeviceObject> detectedDevicesList = new List<PoKeysUSBDeviceObject>();
        
        //OEM customization loader

        private OEMLoader.OEMData OEMdata = new OEMLoader.OEMData();

        public PoKeysDevice() 
        {
            myClassID = ++classID;

            AddToLog("--------------------------------------");
            AddToLog("Class PoKeysDevice initialized " + DateTime.Now.ToString());

            //load OEM settings

            OEMLoader oemLoader = new OEMLoader();
            oemLoader.LoadOEM(ref OEMdata);
        }

        #region system functions
        //HID logging function

        public void ConfigureLogging(bool loggingEnabled)
        {
            LoggingEnabled = loggingEnabled;
        }

        private void AddToLog(string contents)
        {
            if (!LoggingEnabled)
                return;
            try
            {
                StackTrace st = new StackTrace();
                StackFrame[] sf = st.GetFrames();

                String stackText = "";

                bool first = true;
                foreach (StackFrame s in sf)
                {
                    if (first)
                    {
                        first = false;
                        continue;
                    }
                    stackText += " / " + s.GetMethod().Name;
                }

                String outText;

                outText = DateTime.Now.ToLongTimeString() + " " + myClassID.ToString().PadLeft(2, '0') + ": " + contents;
                outText = outText.PadRight(120, ' ');
                outText += " [Stack: " + stackText + "]";
                outText += "\n";
                try
                {
                    locker.AcquireWriterLock(int.MaxValue);
                    System.IO.File.AppendAllText("dll_log.txt", outText);
                }
                catch (Exception exc) { Console.WriteLine("Log exception " + exc.Message); }
                finally { locker.ReleaseWriterLock(); }
            }
            catch (Exception exc)
            {
                Console.WriteLine("Log exception " + exc.Message);
            }
        }

        /// <summary>
        /// Return DLL major version
        /// </summary>
        /// <returns>int with the major version of the PoKeysDevice.dll</returns>
        public virtual int GetDllMajorVersion()
        {
            return 50;
        }

        /// <summary>
        /// Return DLL minor version
        /// </summary>
        /// <returns>int with the minor version of the PoKeysDevice.dll</returns>
        public virtual int GetDllMinorVersion()
        {
            return 8;
        }

        /// <summary>
        /// Returns the current device type USB or ethernet
        /// </summary>
        /// <returns>ePoKeysDeviceConnection type containing the type of the connection the library is connected to currently</returns>
        public virtual ePoKeysDeviceConnectionType GetCurrentDeviceConnectionType()
        {
            return this.ConnectionType;
        }

        /// <summary>
        /// Scans for all detected PoKeys devices and returns a list of sPoKeysDeviceData objects with information about each device.
        /// </summary>
        /// <param name="extendedDeviceInformation">True if extended device information is to be obtained, false if the information from discovery process is sufficient</param>
        /// <param name="enumerateUSBdevices">True if USB devices are to be enumerated</param>
        /// <param name="enumerateNetworkDevices">True if network devices are to be enumerated</param>
        /// <returns>An array of detected PoKeysDeviceInfo objects</returns>
        public virtual List<PoKeysDeviceInfo> EnumeratePoKeysDevices(bool extendedDeviceInformation, bool enumerateUSBdevices, bool enumerateNetworkDevices, int ethernetDiscoveryTimeout = 1000)
        {
            
            List<PoKeysDeviceInfo> detectedDevices = new List<PoKeysDeviceInfo>();

            if (enumerateUSBdevices == true)
            {
                AddToLog("## EnumerateDevices called with preferHID = " + this.bPreferHIDconnection.ToString());
                
                detectedDevicesList.Clear();

                this.EnumerateDevices_HID();

                AddToLog("## Found " + detectedDevicesList.Count + " HID devices");

                this.EnumerateDevices_Bulk();

                AddToLog("## Found total of " + detectedDevicesList.Count + " devices");

                //filter out the same devices if found on HID and Bulk interfaces

                //get serial numbers first

                HashSet<int> serialList = new HashSet<int>();

                try
                {
                    foreach (PoKeysUSBDeviceObject d in detectedDevicesList)
                    {
                        if (ConnectToDevice(d, IntPtr.Zero))
                        {
                            d.deviceSerial = GetDeviceSerialNumber();
                            AddToLog("Read serial (" + d.deviceSerial + ") for device at " + d.devicePath);
                            DisconnectDevice();
                        }
                    }
                }
                catch (Exception)
                {
                }

                AddToLog("## Serial numbers obtained, filtering...");

                if (this.bPreferHIDconnection == true)
                {
                    for (int i = 0; i < detectedDevicesList.Count; i++)
                    {
                        if ((detectedDevicesList[i].deviceSerial == 0 && !bUSBIgnoreInvalidSerial) || serialList.Contains(detectedDevicesList[i].deviceSerial))
                        {
                            AddToLog("Removed duplicate device " + detectedDevicesList[i].deviceSerial + " (" + detectedDevicesList[i].devicePath + ")");
                            detectedDevicesList.RemoveAt(i);
                            i--;
                        }
                        else
                        {
                            serialList.Add(detectedDevicesList[i].deviceSerial);
                        }
                    }
                }
                else
                {
                    for (int i = detectedDevicesList.Count - 1; i >= 0; i--)
                    {
                        if ((detectedDevicesList[i].deviceSerial == 0 && !bUSBIgnoreInvalidSerial) || serialList.Contains(detectedDevicesList[i].deviceSerial))
                        {
                            AddToLog("Removed duplicate device " + detectedDevicesList[i].deviceSerial + " (" + detectedDevicesList[i].devicePath + ")");
                            detectedDevicesList.RemoveAt(i);
                        }
                        else
                        {
                            serialList.Add(detectedDevicesList[i].deviceSerial);
                        }
                    }
                }

                foreach (int devSerial in serialList)
                {
                    PoKeysDeviceInfo pInfo = new PoKeysDeviceInfo();

                    pInfo.SerialNumber = devSerial;
                    pInfo.connectionType = ePoKeysDeviceConnectionType.USBDevice;
                    pInfo.USBDeviceDataObject = detectedDevicesList.Where(dd => dd.deviceSerial == devSerial).FirstOrDefault();
                    detectedDevices.Add(pInfo);
                }
            }

            if (enumerateNetworkDevices == true)
            {

                StartEthernetDiscovery(ethernetDiscoveryTimeout, true);

                for (int i = 0; i < EthDetectedDevices; i++)
                {
                    PoKeysDeviceInfo pInfo = new PoKeysDeviceInfo();

                    pInfo.SerialNumber = (int)EthDeviceSerial[i];
                    pInfo.connectionType = ePoKeysDeviceConnectionType.NetworkDevice;
                    pInfo.networkDeviceData = new sPoKeysNetworkDeviceData();
                    pInfo.networkDeviceData.IPAddress = EthDeviceIP[i];
                    pInfo.networkDeviceData.SerialNumber = (int)EthDeviceSerial[i];
                    pInfo.networkDeviceData.UserID = EthDeviceUserID[i];
                    pInfo.networkDeviceData.HostIP = EthDeviceHostIP[i];
                    pInfo.networkDeviceData.DHCPStatus = EthDeviceDHCP[i];
                    detectedDevices.Add(pInfo);
                }
            }

            if (extendedDeviceInformation == true)
            {
                detectedDevices.ForEach( (de) =>
                {
                    if (ConnectToDevice(de))
                    {
                        GetDeviceIDEx(ref de.deviceData);
                        GetUserID(ref de.deviceData.UserID);
                        DisconnectDevice();
                    } 
                }
                );
            }

            return detectedDevices;
        }

        public virtual bool ConnectToDevice(PoKeysDeviceInfo device)
        {
            if (device.connectionType == ePoKeysDeviceConnectionType.USBDevice)
            {
                return ConnectToDevice(device.USBDeviceDataObject, IntPtr.Zero);
            }
            else if (device.connectionType == ePoKeysDeviceConnectionType.NetworkDevice)
            {
                if (this.iUseUDP > 0)
                {
                    return ConnectToNetworkDeviceUDP(device.networkDeviceData.IPAddress);
                }
                else return ConnectToNetworkDevice(device.networkDeviceData.IPAddress);
            }
            return false;
        }

        #endregion

        #region miscellaneous device functions
        /// <summary>
        /// Returns the latency in ms of the last command execution
        /// </summary>
        /// <returns>latency in ms</returns>
        public virtual int GetLastCommandLatency()
        {
            return lastCommandLatency;
        }

        /// <summary>
        /// Returns the device Serial Number, firmware version and number of available pins
        /// When using network devices, old devices return correct data for 10bit SN
        /// 
        /// Old function, use GetDeviceIDEx for refined results
        /// </summary>
        /// <param name="SerialNumber">Device Serial Number</param>
        /// <param name="firmwareVersion">Device firmware version</param>
        /// <param name="pinNum">Number of device pins available</param>
        /// <returns>True if communication was successful, false otherwise</returns>
        public virtual bool GetDeviceID(ref int SerialNumber, ref Int32 firmwareVersion, ref int pinNum)
        {
            byte[] Buff = new byte[8];

            bool result = SendRequest(0, 0, 0, 0, 0, ref Buff);
            SerialNumber = Buff[1] * 256 + Buff[2];
            firmwareVersion = Buff[3];

            pinNum = 55;
            return result;
        }

        /// <summary>
        /// Compare device firmware version against the provided minimum versions - major and minor version.
        /// </summary>
        /// <param name="firmwareMajor">firmware major version for comparison</param>
        /// <param name="firmwareMinor">firmware minor version for comparison</param>
        /// <returns>true if device firmware version is greater or equal than provided major and minor versions.</returns>
        public virtual bool isFirmwareNewerOrEqual(int firmwareMajor, int firmwareMinor)
        {
            int devID = 0;
            int devMajor = 0, devMinor = 0;

            if (!Connected())
            {
                return false;
            }

            if (!GetDeviceIDEx(ref devID, ref devMajor, ref devMinor)) return false;

            //compare devMajor with provided version
            if (devMajor > firmwareMajor) return true;

            if (devMajor < firmwareMajor) return false;

            //compare devMinor
            if (devMinor >= firmwareMinor) return true;

            return false;
        }

        /// <summary>
        /// Obtains current firmware version as a string value.
        /// </summary>
        /// <returns>firmware version string, null string "" on error or device not connected.</returns>
        public virtual string GetDeviceFirmwareVersionString()
        {
            int devID = 0;
            int devMajor = 0;
            int devMinor = 0;

            GetDeviceIDEx(ref devID, ref devMajor, ref devMinor);
            return ((devMajor / 16) + 1).ToString() + "." + (devMajor % 16).ToString() + "." + (devMinor).ToString();
        }


        /// <summary>
        /// Returns the device Serial Number, firmware version and device indetifier (PoKeys10, PoKeys56U, PoKeys56E, PoKeys57U). The
        /// function is compatible with all available PoKeys devices.
        /// 
        /// 
        /// </summary>
        /// <param name="SerialNumber">Device Serial Number</param>
        /// <param name="firmwareVersionMajor">Device firmware version - major</param>
        /// <param name="firmwareVersionMinor">Device firmware version - minor</param>
        /// <returns></returns>
        public virtual bool GetDeviceIDEx(ref int SerialNumber, ref Int32 firmwareVersionMajor, ref Int32 firmwareVersionMinor)
        {
            byte[] Buff = new byte[64];
            byte[] Buff2 = new byte[64];

            bool result = SendRequestExFull(0, 0, 0, 0, 0, ref Buff, ref Buff2);

            byte[] tmp = new byte[4];

            for (int i = 0; i < 4; i++)
            {
                tmp[i] = Buff2[8 + i];
            }

            deviceExtendedID = false;

            string tmp_str = Encoding.Default.GetString(tmp);

            if (tmp_str == "PK58" || tmp_str == "PKEx")
            {
                deviceExtendedID = true;

                SerialNumber = (int)BitConverter.ToUInt32(Buff2, 12);
                deviceExtended_HWType = Buff2[18];
                deviceExtended_Bootloader = Buff2[61] > 0 ? true : false;
                firmwareVersionMajor = Buff2[16];
                firmwareVersionMinor = Buff2[17];
                if (((firmwareVersionMajor > 50)) || ((firmwareVersionMajor == 50) && (firmwareVersionMinor >= 38)))
                {
                    byte[] deviceIDbuff = new byte[15];
                    Array.Copy(Buff2, 42, deviceIDbuff, 0, 15);
                    deviceExtendedDeviceID = deviceIDbuff;
                }
                else
                {
                    deviceExtendedDeviceID = new byte[0];
                }
            }
            else
            {
                SerialNumber = Buff2[2] * 256 + Buff2[3];
                firmwareVersionMajor = Buff2[4];
                firmwareVersionMinor = Buff2[5];
            }

            return result;
        }

        /// <summary>
        /// Pings the currently connected device to establish it is still connected
        /// </summary>
        /// <returns>true if device is still connected</returns>
        public virtual bool PingDevice()
        {
            byte[] Buff = new byte[64];
            byte[] Buff2 = new byte[64];

            return SendRequestExFull(0, 0, 0, 0, 0, ref Buff, ref Buff2);
        }

        /// <summary>
        /// Returns the device Serial Number, firmware version and device indetifier (PoKeys10, PoKeys56U, PoKeys56E, PoKeys57U). The
        /// function is compatible with all available PoKeys devices.
        /// 
        /// Retrieved device hardware type and firmware type are decoded from the available SerialNumber value!
        /// 
        /// </summary>
        /// <returns></returns>
        public virtual bool GetDeviceIDEx(ref PoKeysDevice_DLL.sPoKeysDeviceData deviceData)
        {
            byte[] Buff = new byte[64];
            byte[] Buff2 = new byte[64];
            bool result;

            result = SendRequestExFull(0, 0, 0, 0, 0, ref Buff, ref Buff2);
            if (!result) return false;

            byte[] tmp = new byte[4];

            for (int i = 0; i < 4; i++)
            {
                tmp[i] = Buff2[8 + i];
            }

            deviceData.ExtendedID = false;

            string tmp_str = Encoding.Default.GetString(tmp);

            if (tmp_str == "PK58" || tmp_str == "PKEx")
            {
                deviceData.ExtendedID = true;

                deviceData.SerialNumber = (int)BitConverter.ToUInt32(Buff2, 12);
                deviceData.FirmwareVersionMajor = Buff2[16];
                deviceData.FirmwareVersionMinor = Buff2[17];
                deviceData.HWtype = Buff2[18];
                deviceData.UserID = Buff2[19];

                char[] buildDateChars = new char[11];
                Array.Copy(Buff2, 20, buildDateChars, 0, 11);
                deviceData.BuildDate = new string(buildDateChars);

                char[] deviceNameChars = new char[10];
                Array.Copy(Buff2, 31, deviceNameChars, 0, 10);
                deviceData.DeviceName = new string(deviceNameChars);

                deviceData.FWtype = Buff2[41];
                deviceData.SecondaryFirmwareVersionMajor = Buff2[42];
                deviceData.SecondaryFirmwareVersionMinor = Buff2[43];

                deviceData.ProductID = Buff2[57];
                deviceData.DeviceLockStatus = Buff2[58] > 0 ? true : false;

                deviceData.deviceIsBootloader = Buff2[61] > 0 ? true : false;
            }
            else
            {
                deviceData.SerialNumber = Buff2[2] * 256 + Buff2[3];
                deviceData.FirmwareVersionMajor = Buff2[4];
                deviceData.FirmwareVersionMinor = Buff2[5];
                deviceData.HWtype = 0;
                deviceData.FWtype = 0;
                deviceData.deviceIsBootloader = false;

                GetUserID(ref deviceData.UserID);
                if (!GetUserDeviceName(ref deviceData.DeviceName)) deviceData.DeviceName = "";
                GetBuildDate(ref deviceData.BuildDate);

                //decode identifiers

                if (deviceData.SerialNumber == 65535)
                {
                    deviceData.deviceIsBootloader = true;
                    //this is after flash erase, bootloader only has this serial number
                    deviceData.HWtype = (int)eDeviceTypes.PoKeys56electronics_proto;
                }
                else if (deviceData.SerialNumber >= 20000)
                {
                    //PoKeys57 device
                    if (GetCurrentDeviceConnectionType() == ePoKeysDeviceConnectionType.NetworkDevice)
                    {
                        deviceData.HWtype = (int)eDeviceTypes.PoKeys57E; //PoKeys57E
                    }
                    else
                    {
                        deviceData.HWtype = (int)eDeviceTypes.PoKeys57U; //PoKeys57U
                    }

                    //decode firmware type from FWversionMajor

                    if ((deviceData.FirmwareVersionMajor & 0x80) > 0)
                    {
                        deviceData.deviceIsBootloader = true;
                    }
                    else
                    {
                        if (deviceData.FirmwareVersionMajor == 0x40) deviceData.FWtype = 1; //enhanced
                    }
                }
                else if (deviceData.SerialNumber >= 11500)
                {
                    //PoKeys56UE device
                    deviceData.HWtype = (int)eDeviceTypes.PoKeys56AC; //PoKeys56AC / PoKeys56UE
                    //no firmware type decoding

                }
                else if (deviceData.SerialNumber >= 10113)
                {
                    //PoKeys56E device
                    deviceData.HWtype = (int)eDeviceTypes.PoKeys56E; //PoKeys56E
                    //no firmware type decoding
                }
                else
                {
                    //PoKeys10 device
                    deviceData.HWtype = (int)eDeviceTypes.PoKeys10; //PoKeys10
                    //no firmware type, no major/minor encapsulated
                }
            }

            deviceData.DeviceHWName = this.GetDeviceTypeName((eDeviceTypes)deviceData.HWtype);

            return true;
        }


        /// <summary>
        /// Returns the device Serial Number, firmware version and device indetifier (PoKeys10, PoKeys56U, PoKeys56E, PoKeys57U). The
        /// function is compatible with all available PoKeys devices.
        /// 
        /// Extended version, supporting secondary device firmware version
        /// </summary>
        /// <param name="SerialNumber">Device Serial Number</param>
        /// <param name="firmwareVersionMajor">Device firmware version - master fw - major</param>
        /// <param name="firmwareVersionMinor">Device firmware version - master fw - minor</param>
        /// <param name="firmwareVersionMajor2">Device firmware version - slave cpu fw - major</param>
        /// <param name="firmwareVersionMinor2">Device firmware version - slave cpu fw - minor</param>
        /// <returns></returns>
        public virtual bool GetDeviceIDEx(ref int SerialNumber, ref int firmwareVersionMajor, ref int firmwareVersionMinor, ref int firmwareVersionMajor2, ref int firmwareVersionMinor2)
        {
            byte[] Buff = new byte[64];
            byte[] Buff2 = new byte[64];
            bool result;

            result = SendRequestExFull(0, 0, 0, 0, 0, ref Buff, ref Buff2);

            byte[] tmp = new byte[4];

            for (int i = 0; i < 4; i++)
            {
                tmp[i] = Buff2[8 + i];
            }

            deviceExtendedID = false;

            string tmp_str = Encoding.Default.GetString(tmp);

            if (tmp_str == "PK58" || tmp_str == "PKEx")
            {
                deviceExtendedID = true;

                SerialNumber = (int)BitConverter.ToUInt32(Buff2, 12);
                deviceExtended_HWType = Buff2[18];
                deviceExtended_Bootloader = Buff2[61] > 0 ? true : false;
                firmwareVersionMajor = Buff2[16];
                firmwareVersionMinor = Buff2[17];
                firmwareVersionMajor2 = Buff2[42];
                firmwareVersionMinor2 = Buff2[43];
            }
            else
            {
                SerialNumber = Buff2[2] * 256 + Buff2[3];
                firmwareVersionMajor = Buff2[4];
                firmwareVersionMinor = Buff2[5];
                firmwareVersionMajor2 = 0;
                firmwareVersionMinor2 = 0;
            }
            return result;
        }

        /// <summary>
        /// Gets currently connected device's serial number.
        /// </summary>
        /// <returns>device serial number.</returns>
        public virtual int GetDeviceSerialNumber()
        {
            Int32 major = 0;
            Int32 minor = 0;
            int serial = 0;

            GetDeviceIDEx(ref serial, ref major, ref minor);
            return serial;
        }

        /// <summary>
        /// Returns the built date for the current firmware
        /// </summary>
        /// <param name="buildDate">Build date as returned from device</param>
        /// <returns>true if device is connected and communication is successful</returns>
        public virtual bool GetBuildDate(ref string buildDate)
        {
            byte[] Buff = new byte[8];
            bool result;
            char[] chars = new char[11];

            result = SendRequest(4, 0, 0, 0, 0, ref Buff);

            chars[0] = (char)Buff[1];
            chars[1] = (char)Buff[2];
            chars[2] = (char)Buff[3];
            chars[3] = (char)Buff[4];

            result &= SendRequest(4, 1, 0, 0, 0, ref Buff);

            chars[4] = (char)Buff[1];
            chars[5] = (char)Buff[2];
            chars[6] = (char)Buff[3];
            chars[7] = (char)Buff[4];

            result &= SendRequest(4, 2, 0, 0, 0, ref Buff);

            chars[8] = (char)Buff[1];
            chars[9] = (char)Buff[2];
            chars[10] = (char)Buff[3];

            buildDate = new string(chars);
            return result;
        }

        /// <summary>
        /// Retrieved device Family code.
        /// </summary>
        /// <returns>device family code.</returns>
        public virtual int GetDeviceFamily()
        {
            byte[] Buff = new byte[8];
            SendRequest(4, 10, 0, 0, 0, ref Buff);
            return Buff[3];
        }

        /// <summary>
        /// Returns the device User ID - 8bit integer that can be changed by the user
        /// </summary>
        /// <param name="userID">Returns user ID byte as set</param>
        /// <returns>true if successfull</returns>
        public virtual bool GetUserID(ref byte userID)
        {
            byte[] Buff = new byte[8];
            bool result;


            result = SendRequest(3, 0, 0, 0, 0, ref Buff);
            userID = Buff[1];

            return result;
        }

        /// <summary>
        /// Returns user ID and its lock status (userID cannot be changed until lock is reset by connecting J9/J15 pins
        /// </summary>
        /// <param name="userID">The current userID</param>
        /// <param name="lockStatus">Status whether the userID can be changed</param>
        /// <returns>true if communication with the device was successfull</returns>
        public virtual bool GetUserIDAndLockStatus(ref byte userID, ref byte lockStatus)
        {
            byte[] Buff = new byte[8];
            bool result;


            result = SendRequest(3, 0, 0, 0, 0, ref Buff);
            userID = Buff[1];
            lockStatus = Buff[2];

            return result;
        }

        /// <summary>
        /// Sets the user ID of the device. Can be used by the user to identify the device.
        /// </summary>
        /// <param name="newUserID">The 8bit new user ID that will be stored into the device</param>
        /// <returns>true if the user ID has been properly set, false otherwise</returns>
        public virtual bool SetUserID(byte newUserID)
        {
            byte[] Buff = new byte[8];
            bool result;

            byte newID = 0, uUniqueID = 0;

            result = SendRequest(2, newUserID, 0, uUniqueID, 0, ref Buff);
            result &= GetUserID(ref newID);
            if (newID == newUserID)
            {
                return result;
            }
            return false;
        }

        /// <summary>
        /// Gets the current user device name, short version (10chars)
        /// </summary>
        /// <param name="deviceName">user device name</param>
        /// <returns>true if the device is connected and transfer was successful</returns>
        public virtual bool GetUserDeviceName(ref string deviceName)
        {
            byte[] Buff = new byte[64];
            bool result;

            byte[] tmpBuffer = new byte[64];
            string tmpString = "";

            result = SendRequestEx(6, 0, 0, 0, 0, ref tmpBuffer, ref Buff);
            for (int i = 0; i < 10; i++)
            {
                if (Buff[i] == 0) break;
                tmpString += (char)Buff[i];
            }

            deviceName = tmpString;
            return result;
        }

        /// <summary>
        /// Gets the current user device name, long version (20chars)
        /// </summary>
        /// <param name="deviceName">user device name</param>
        /// <returns>true if the device is connected and transfer was successful</returns>
        public virtual bool GetUserDeviceNameLong(ref string deviceName)
        {
            byte[] Buff = new byte[64];
            bool result;

            byte[] tmpBuffer = new byte[64];
            string tmpString = "";

            result = SendRequestEx(6, 0, 1, 0, 0, ref tmpBuffer, ref Buff);
            for (int i = 0; i < 20; i++)
            {
                if (Buff[27 + i] == 0) break;
                tmpString += (char)Buff[27 + i];
            }

            deviceName = tmpString;
            return result;
        }

        /// <summary>
        /// Sets the user device name, short version (10chars) 
        /// </summary>
        /// <param name="deviceName">device name</param>
        /// <returns>true if the device is connected and transfer was successful</returns>
        public virtual bool SetUserDeviceName(ref string deviceName)
        {
            byte[] Buff = new byte[64];
            bool result;

            byte[] tmpBuffer = new byte[64];


            char[] tmpString = deviceName.ToCharArray();
            for (int i = 0; i < 10; i++)
            {
                if (i < tmpString.Length)
                {
                    tmpBuffer[i] = (byte)tmpString[i];
                }
                else tmpBuffer[i] = 0x00;
            }

            result = SendRequestEx(6, 1, 0, 0, 0, ref tmpBuffer, ref Buff);

            return result;
        }

        /// <summary>
        /// Sets the user device name - long version (20chars).
        /// </summary>
        /// <param name="deviceName">device name</param>
        /// <returns>true if the device is connected and transfer is successful</returns>
        public virtual bool SetUserDeviceNameLong(ref string deviceName)
        {
            byte[] Buff = new byte[64];
            bool result;

            byte[] tmpBuffer = new byte[64];


            char[] tmpString = deviceName.ToCharArray();
            for (int i = 0; i < 20; i++)
            {
                if (i < tmpString.Length)
                {
                    tmpBuffer[27 + i] = (byte)tmpString[i];
                }
                else tmpBuffer[27 + i] = 0x00;
            }

            result = SendRequestEx(6, 1, 1, 0, 0, ref tmpBuffer, ref Buff);

            return result;
        }



        /// <summary>
        /// Gets the current user joystick name
        /// </summary>
        /// <param name="deviceName">user joystick name</param>
        /// <returns>true if the device is connected and transfer was successful</returns>
        public virtual bool GetUserJoystickName(ref string deviceName)
        {
            byte[] Buff = new byte[64];
            bool result;

            byte[] tmpBuffer = new byte[64];
            string tmpString = "";

            result = SendRequestEx(6, 0, 0, 0, 0, ref tmpBuffer, ref Buff);
            for (int i = 0; i < 16; i++)
            {
                if (Buff[10 + i] == 0) break;
                tmpString += (char)Buff[10 + i];
            }

            deviceName = tmpString;

            return result;
        }

        /// <summary>
        /// Sets the user joystick name
        /// </summary>
        /// <param name="deviceName">joystick device name</param>
        /// <returns>true if the device is connected and transfer is successful</returns>
        public virtual bool SetUserJoystickName(ref string deviceName)
        {
            byte[] Buff = new byte[64];
            bool result;

            byte[] tmpBuffer = new byte[64];


            char[] tmpString = deviceName.ToCharArray();
            for (int i = 0; i < 16; i++)
            {
                if (i < tmpString.Length)
                {
                    tmpBuffer[10 + i] = (byte)tmpString[i];
                }
                else tmpBuffer[10 + i] = 0x00;
            }

            result = SendRequestEx(6, 2, 0, 0, 0, ref tmpBuffer, ref Buff);

            return result;
        }

        /// <summary>
        /// Gets USB VID and PID of the joystick device
        /// </summary>
        /// <param name="devicePID">VID / PID structure</param>
        /// <returns>true if the device is connected and transfer was successful</returns>
        public virtual bool GetDevicePID(ref byte devicePID)
        {
            byte[] Buff = new byte[64];
            bool result;

            byte[] tmpBuffer = new byte[64];

            result = SendRequestEx(6, 4, 0, 0, 0, ref tmpBuffer, ref Buff);
            devicePID = Buff[26];

            return result;
        }

        /// <summary>
        /// Sends VID and PID to the device
        /// </summary>
        /// <param name="devicePID">VID and PID structure</param>
        /// <returns>true if device connection is active and transfer was successful</returns>
        public virtual bool SetDevicePID(ref byte devicePID)
        {
            byte[] Buff = new byte[64];
            bool result;

            byte[] tmpBuffer = new byte[64];

            tmpBuffer[26] = devicePID;

            result = SendRequestEx(6, 8, 0, 0, 0, ref tmpBuffer, ref Buff);

            return result;
        }


        /// <summary>
        /// Returns the device CPU load
        /// </summary>
        /// <param name="CPUload">load in percent, value from 0 to 100</param>
        /// <returns>true if communication with device was successfull</returns>
        public virtual bool GetLoadStatus(ref byte CPUload)
        {
            byte[] Buff = new byte[8];
            bool result;

            result = SendRequest(5, 0, 0, 0, 0, ref Buff);
            CPUload = Buff[1];

            return result;
        }

        /// <summary>
        /// Returns the device CPU load, and min and max load
        /// </summary>
        /// <param name="CPUload">CPU load, from 0 to 100 percent</param>
        /// <param name="maxCPUload">Maximum CPU load, since last call of GetLoadStatus</param>
        /// <param name="minCPUload">Minumum CPU load since last call of GetLoadStatus</param>
        /// <returns>true if communication with the device was possible, false otherwise</returns>
        public virtual bool GetLoadStatusEx(ref byte CPUload, ref byte maxCPUload, ref byte minCPUload)
        {
            byte[] Buff = new byte[8];
            bool result;

            result = SendRequest(5, 0, 0, 0, 0, ref Buff);
            CPUload = Buff[1];
            maxCPUload = Buff[2];
            minCPUload = Buff[3];

            return result;
        }

        /// <summary>
        /// Returns device USB configuration - USB connection speed and ethernet support.
        /// </summary>
        /// <param name="USBconfig">USB configuration byte</param>
        /// <returns>true if communication with the device is successful</returns>
        public virtual bool USBConfigurationGet(ref byte USBconfig)
        {
            byte[] Buff = new byte[8];
            bool result;

            result = SendRequest(7, 10, 0, 0, 0, ref Buff);
            USBconfig = Buff[1];

            return result;
        }

        /// <summary>
        /// Queries to device to see if "fast USB" is enabled.
        /// </summary>
        /// <param name="fastUSBenabled">Is reporting fast USB enable state</param>
        /// <returns>true if device is connected and query successful, false otherwise</returns>
        public virtual bool GetFastUSBEnableStatus(ref bool fastUSBenabled)
        {
            byte[] Buff = new byte[8];
            bool result;

            result = SendRequest(7, 10, 0, 0, 0, ref Buff);
            fastUSBenabled = (Buff[1] & 1) > 0;

            return result;
        }

        /// <summary>
        /// Sets "fast USB" state in device
        /// </summary>
        /// <param name="fastUSBenabled">To which state is the setting (fast USB enabled or disabled) to be set</param>
        /// <returns>true if set was successful, false if device is not connected or communication was not successful</returns>
        public virtual bool SetFastUSBEnableStatus(ref bool fastUSBenabled)
        {
            byte[] Buff = new byte[8];
            bool result;

            result = SendRequest(7, 10, 0, 0, 0, ref Buff);

            result &= SendRequest(7, (byte)((Buff[1] & 0xFE) | (fastUSBenabled ? 1 : 0)), 0, 0, 0, ref Buff);

            return result;
        }

        /// <summary>
        /// Sets the USB speed and enables Ethelrnet functionality.
        /// </summary>
        /// <param name="USBconfig"></param>
        /// <returns></returns>
        public virtual bool USBConfigurationSet(ref byte USBconfig)
        {
            byte[] Buff = new byte[8];
            bool result;

            result = SendRequest(7, USBconfig, 0, 0, 0, ref Buff);

            return result;
        }

        /// <summary>
        /// Returns the security level - allows writing to the device configuration.
        /// </summary>
        /// <param name="securityLevel">Security level on 0 - Full read/write access, 1 - Limited - use only current settings can only download input status, 2 - No access - device is not usavle, waiting for write requests.</param>
        /// <returns>true if the communication was successful</returns>
        public virtual bool GetSecurityStatus(ref byte securityLevel)
        {
            /*
             * this command is not available on USB connection, always return 0 (full access)
             */

            if (this.ConnectionType == ePoKeysDeviceConnectionType.NetworkDevice)
            {
                byte[] bufferRequest = new byte[64];
                byte[] bufferResponse = new byte[64];
                bool result;

                result = SendRequestEx(225, 0, 0, 0, 0, ref bufferRequest, ref bufferResponse);

                securityLevel = bufferResponse[0];

                for (int i = 0; i < 32; i++) this.securityHashSeed[i] = bufferResponse[1 + i];

                return result;
            }
            else
            {
                securityLevel = 0;
            }
            return true;
        }

        /// <summary>
        /// Authorizes user to device. SHA-1 of hashSeed and userPassword is transfered to
        /// device to increase password security
        /// </summary>
        /// <param name="userPassword">user password</param>
        /// <param name="securityLevel">defines to which level the access is elevated on successful connection</param>
        /// <returns>true if operation is successful, false otherwise</returns>
        public virtual bool AuthorizeUser(ref string userPassword, ref byte securityLevel, ref bool UserAuthorised)
        {
            if (this.ConnectionType == ePoKeysDeviceConnectionType.NetworkDevice)
            {
                byte secStat = 0;
                this.GetSecurityStatus(ref secStat);

                byte[] bufferRequest = new byte[64];
                byte[] bufferResponse = new byte[64];
                bool result;

                String pass;

                pass = userPassword;
                //fit password length (to xor operation) to hashseed size (32 bytes)
                if (pass.Length > 32) pass = pass.Substring(0, 32);

                //xor password with hash seed
                for (int i = 0; i < pass.Length; i++) this.securityHashSeed[i] ^= (byte)pass[i];

                //calculate SHA-1 hash of the current start of the password
                System.Security.Cryptography.SHA1CryptoServiceProvider sha1Converter = new System.Security.Cryptography.SHA1CryptoServiceProvider();
                byte[] securityPasswordHash = sha1Converter.ComputeHash(this.securityHashSeed);

                for (int i = 0; i < 20; i++) bufferRequest[i] = securityPasswordHash[i];

                result = SendRequestEx(226, securityLevel, 0, 0, 0, ref bufferRequest, ref bufferResponse);

                if (bufferResponse[0] == 0xAA)
                {
                    UserAuthorised = true;
                }
                else
                {
                    UserAuthorised = false;
                }

                return result;
            }
            return true;
        }


        /// <summary>
        /// Sets the user password of the device to protect its configuration
        /// </summary>
        /// <param name="userPassword">user password</param>
        /// <param name="defaultSecurityLevel">sets the default security level after the connection has been established</param>
        /// <returns>true if device was connected and communication was successful</returns>
        public virtual bool SetUserSecurityPassword(ref string userPassword, ref byte defaultSecurityLevel)
        {
            if (this.ConnectionType == ePoKeysDeviceConnectionType.NetworkDevice)
            {
                byte[] bufferRequest = new byte[64];
                byte[] bufferResponse = new byte[64];
                bool result;

                String pass;

                pass = userPassword;
                //check password length - fit to 32 bytes - format cannot contain shorter or longer passwords
                if (pass.Length > 32) pass = pass.Substring(0, 32);

                for (int i = 0; i < pass.Length; i++) bufferRequest[i] = (byte)pass[i];

                result = SendRequestEx(227, defaultSecurityLevel, 0, 0, 0, ref bufferRequest, ref bufferResponse);

                return result;
            }
            return true;
        }


        /// <summary>
        /// Sets the pin function of a selected pin
        /// </summary>
        /// <param name="pinID">Pin ID (direct numbering from 1 to 55 pins)</param>
        /// <param name="pinFunction">Pin Function from 
        ///   <item>PoKeys10 available functions</item>
        ///   <item>0 - not available</item>
        ///   <item>1 - digital output</item>
        ///   <item>2 - digital input</item>
        ///   <item>3 - Reserved</item>
        ///   <item>4 - analog input e.g. for analog joystick</item>
        ///   <item>5 - analog output - PWM</item>
        ///   <item>6 - external LED matrix row latch</item>
        ///   <item>7 - external LED matrix column serial data</item>
        ///   <item>8 - LED matrix data output clock</item>
        ///   <item>9 - external 7 segment display data output</item>
        ///   <item>10 - external 7 segment display clock</item>
        /// 
        ///   <item>PoKeys56 firmware only v3.5 and lower</item>
        ///   <item>11 - PoNET data</item>
        ///   <item>12 - PoNET clock</item>
        /// 
        ///   <item>PoKeys56 firmware only v4.0 and higher</item>
        ///   <item>11 - PWM</item>
        ///   <item>12 - PWM</item>
        ///   <item>13 - PWM</item>
        ///   <item>14 - encoder input</item>
        ///   <item>15 - reserved</item>
        ///   <item>16 - matrix keyboard data output</item>
        ///   <item>17 - matrix keyboard data input</item>
        /// 
        ///   </param>
        /// <param name="pullUpDownResistor">not used at the moment</param>
        /// <param name="invertPin">not used at the moment</param>
        /// <returns>True if communication with the device was successful</returns>
        public virtual bool SetPinData(byte pinID, byte pinFunction, byte pullUpDownResistor, byte invertPin)
        {
            byte[] request = new byte[8];
            bool result;

            result = SendRequest(16, pinID, pinFunction, 0, 0, ref request);

            if (request[1] == 0) return result;
            else return false;
        }

        /// <summary>
        /// Sets the pin function of a selected pin
        /// </summary>
        /// <param name="pinID">Pin ID (direct numbering from 1 - 55 pins, starting at 1)</param>
        /// <param name="pinFunction">Pin Function (PinFunction, refer to enumeration - ePinFunctionBitMask and updated available pins) from:
        ///   <item>0 - not available</item>
        ///   <item>1 - digital output</item>
        ///   <item>2 - digital input</item>
        ///   <item>3 - Reserved</item>
        ///   <item>4 - analog input e.g. for analog joystick</item>
        ///   <item>5 - analog output - PWM</item>
        ///   <item>6 - external LED matrix row latch</item>
        ///   <item>7 - external LED matrix column serial data</item>
        ///   <item>8 - LED matrix data output clock</item>
        ///   <item>9 - external 7 segment display data output</item>
        ///   <item>10 - external 7 segment display clock</item>
        /// 
        ///   <item>PoKeys56 firmware only v3.5 and lower</item>
        ///   <item>11 - buzzer output</item>
        ///   <item>12 - reserved</item>
        /// 
        ///   <item>PoKeys56 firmware only v4.0 and higher</item>
        ///   <item>11 - PoKeys56 pin function 0x0b PWM</item>
        ///   <item>12 - PoKeys56 pin function 0x0c PWM</item>
        ///   <item>13 - PoKeys56 pin function 0x0d PWM</item>
        ///   <item>14 - PoKeys56 pin function 0x0e Encoder input</item>
        ///   <item>15 - Reserved</item>
        ///   <item>16 - PoKeys56 Matrix Keyboard Output</item>
        ///   <item>17 - PoKeys56 Matrix Keyboard Input</item>
        ///   </param>
        /// <returns></returns>
        public virtual bool SetPinData(byte pinID, byte pinFunction)
        {
            byte[] request = new byte[8];
            bool result;
            
            

            result = SendRequest(16, pinID, pinFunction, 0, 0, ref request);

            if (request[1] == 0) return result;
            else return false;
        }

        /// <summary>
        /// Sets the pin function of a selected pin - Allows special modes for counters
        /// </summary>
        /// <param name="pinID">Pin ID (direct numbering from 1 - 55 pins, starting at 1)</param>
        /// <param name="pinFunction">Pin Function (PinFunction, refer to enumeration - ePinFunctionBitMask and updated available pins) from:
        ///   <item>0 - not available</item>
        ///   <item>1 - digital output</item>
        ///   <item>2 - digital input</item>
        ///   <item>3 - Reserved</item>
        ///   <item>4 - analog input e.g. for analog joystick</item>
        ///   <item>5 - analog output - PWM</item>
        ///   <item>6 - external LED matrix row latch</item>
        ///   <item>7 - external LED matrix column serial data</item>
        ///   <item>8 - LED matrix data output clock</item>
        ///   <item>9 - external 7 segment display data output</item>
        ///   <item>10 - external 7 segment display clock</item>
        /// 
        ///   <item>PoKeys56 firmware only v3.5 and lower</item>
        ///   <item>11 - buzzer output</item>
        ///   <item>12 - reserved</item>
        /// 
        ///   <item>PoKeys56 firmware only v4.0 and higher</item>
        ///   <item>11 - PoKeys56 pin function 0x0b PWM</item>
        ///   <item>12 - PoKeys56 pin function 0x0c PWM</item>
        ///   <item>13 - PoKeys56 pin function 0x0d PWM</item>
        ///   <item>14 - PoKeys56 pin function 0x0e Encoder input</item>
        ///   <item>15 - Reserved</item>
        ///   <item>16 - PoKeys56 Matrix Keyboard Output</item>
        ///   <item>17 - PoKeys56 Matrix Keyboard Input</item>
        ///   </param>
        /// <param name="CounterOptions">check enum ePinFunctionCounterOptions - pulse counter for pinfunction of type 2 - digital input</param>
        /// <returns></returns>
        public virtual bool SetPinData(byte pinID, byte pinFunction, byte CounterOptions)
        {
            byte[] request = new byte[8];
            bool result;
            

            result = SendRequest(16, pinID, pinFunction, CounterOptions, 0, ref request);

            if (request[1] == 0) return result;
            else return false;
        }

        /// <summary>
        /// Sets the connection signal configuration for the device
        /// </summary>
        /// <param name="data">Configuration data for connection signal functionality</param>
        /// <returns>true if device is connected and communication successful</returns>
        public virtual bool SetConnectionSignalData(byte data)
        {
            byte[] request = new byte[8];
            bool result;


            result = SendRequest(27, 1, data, 0, 0, ref request);

            return result;
        }

        /// <summary>
        /// Queries the device to see what the connection signal configuration is
        /// </summary>
        /// <param name="data">returned connection signal settings - 0 - higher priority on ethernet, 1 - priority on USB</param>
        /// <returns>true if device is connected and communication successful</returns>
        public virtual bool GetConnectionSignalData(ref byte data)
        {
            byte[] request = new byte[8];
            bool result;
            
            result = SendRequest(27, 0, data, 0, 0, ref request);

            data = request[2];
            return result;
        }

        /// <summary>
        /// Gets the device boot delay configuration
        /// </summary>
        /// <param name="delay">boot delay configuration in seconds</param>
        /// <returns>true if communication with the device was successful</returns>
        public virtual bool GetDelayedStartConfiguration(ref byte delay)
        {
            byte[] request = new byte[8];
            bool result;

            result = SendRequest(8, 0, 0, 0, 0, ref request);

            delay = request[2];

            return result;
        }

        /// <summary>
        /// Sets the device boot delay configuration (0-10 seconds)
        /// </summary>
        /// <param name="delay">boot delay configuration in seconds</param>
        /// <returns>true if communication with the device was successful</returns>
        public virtual bool SetDelayedStartConfiguration(ref byte delay)
        {
            byte[] request = new byte[8];
            bool result;


            result = SendRequest(8, 1, delay, 0, 0, ref request);


            delay = request[2];
            return result;
        }

        /// <summary>
        /// Sets the auto set outputs configuration
        /// 
        /// Available in v6.2 firmware and up
        /// </summary>
        /// <param name="setting">which type will be set up as the initial setting - digital, PWM duty cycle or PWM period</param>
        /// <returns>true if communication with the device was successful</returns>
        public virtual bool SetAutoSetOutputs(byte setting)
        {
            byte[] request = new byte[8];
            bool result;

            result = SendRequest(30, 1, setting, 0, 0, ref request);

            return result;
        }

        /// <summary>
        /// Sets the auto set outputs configuration
        /// 
        /// Available in v6.2 firmware and up
        /// </summary>
        /// <param name="setting">which type will be set up as the initial setting - digital, PWM duty cycle or PWM period</param>
        /// <param name="outputs">user set outputs - bit mask of available PoKeys PWM channels</param>
        /// <returns>true if communication with the device was successful</returns>
        public virtual bool SetAutoSetOutputs(byte setting, ref byte[] outputs)
        {
            byte[] request = new byte[64];
            bool result;

            byte[] response = new byte[64];

            for (int i = 0; i < 7; i++)
            {
                request[i] = outputs[i];
            }

            result = SendRequestEx(30, 1, setting, 1, 0, ref request, ref response); //ExFull not necessary here

            return result;
        }

        /// <summary>
        /// Gets the auto set outputs configuration
        /// 
        /// Available in v6.2 firmware and up
        /// </summary>
        /// <param name="setting">initial setting - digital, PWM duty cycle or PWM period</param>
        /// <returns>true if communication with the device was successful</returns>
        public virtual bool GetAutoSetOutputs(ref byte setting)
        {
            byte[] request = new byte[8];
            bool result;

            result = SendRequest(30, 0, 0, 0, 0, ref request);

            setting = request[2];
            return result;
        }

        /// <summary>
        /// Gets the auto set outputs configuration
        /// 
        /// Available in v6.2 firmware and up
        /// </summary>
        /// <param name="setting">initial setting - digital, PWM duty cycle or PWM period</param>
        /// <param name="outputs">user set outputs - bit mask of available PoKeys PWM channels</param>
        /// <returns>true if communication with the device was successful</returns>
        public virtual bool GetAutoSetOutputs(ref byte setting, ref byte[] outputs)
        {
            byte[] request = new byte[64];
            bool result;
            int i;

            byte[] response = new byte[64];


            result = SendRequestExFull(30, 0, 0, 0, 0, ref request, ref response);

            if (response[4] == 1)
            {
                for (i = 0; i < 7; i++)
                {
                    outputs[i] = response[8 + i];
                }
            }
            setting = response[3];
            return result;
        }


        /// <summary>
        /// Gets the pin configuration
        /// </summary>
        /// <param name="pinID">Pin ID (direct numbering from 1-55, starting at 1)</param>
        /// <param name="pinFunction">
        ///   <item>PoKeys10 available functions</item>
        ///   <item>0 - not available</item>
        ///   <item>1 - digital output</item>
        ///   <item>2 - digital input</item>
        ///   <item>3 - Reserved</item>
        ///   <item>4 - analog input e.g. for analog joystick</item>
        ///   <item>5 - analog output - PWM</item>
        ///   <item>6 - external LED matrix row latch</item>
        ///   <item>7 - external LED matrix column serial data</item>
        ///   <item>8 - LED matrix data output clock</item>
        ///   <item>9 - external 7 segment display data output</item>
        ///   <item>10 - external 7 segment display clock</item>
        /// 
        ///   <item>PoKeys56 firmware only v3.5 and lower</item>
        ///   <item>11 - PoNET data</item>
        ///   <item>12 - PoNET clock</item>
        /// 
        ///   <item>PoKeys56 firmware only v4.0 and higher</item>
        ///   <item>11 - PWM</item>
        ///   <item>12 - PWM</item>
        ///   <item>13 - PWM</item>
        ///   <item>14 - encoder input</item>
        ///   <item>15 - reserved</item>
        ///   <item>16 - matrix keyboard data output</item>
        ///   <item>17 - matrix keyboard data input</item>
        ///   </param>
        /// <param name="pullUpDownResistor">not currently implemented</param>
        /// <param name="invertPin">not currently implemented</param>
        /// <param name="pinPossibleFunctions">not currently implemented</param>
        /// <returns>true if communication with the device was possible, false otherwise</returns>
        public virtual bool GetPinData(byte pinID, ref byte pinFunction, ref byte pullUpDownResistor, ref byte invertPin, ref byte pinPossibleFunctions)
        {
            byte[] request = new byte[8];
            bool result;

            result = SendRequest(21, pinID, 0, 0, 0, ref request);

            pinFunction = request[2];
            pullUpDownResistor = 0;
            invertPin = (byte)((request[2] & 0x80) > 0 ? 1 : 0);
            pinPossibleFunctions = 0;

            return result;
        }

        /// <summary>
        /// Gets the pin configuration
        /// </summary>
        /// <param name="pinID">Pin ID (direct numbering from 1-55, starting at 1)</param>
        /// <param name="pinFunction">
        ///   <item>PoKeys10 available functions</item>
        ///   <item>0 - not available</item>
        ///   <item>1 - digital output</item>
        ///   <item>2 - digital input</item>
        ///   <item>3 - Reserved</item>
        ///   <item>4 - analog input e.g. for analog joystick</item>
        ///   <item>5 - analog output - PWM</item>
        ///   <item>6 - external LED matrix row latch</item>
        ///   <item>7 - external LED matrix column serial data</item>
        ///   <item>8 - LED matrix data output clock</item>
        ///   <item>9 - external 7 segment display data output</item>
        ///   <item>10 - external 7 segment display clock</item>
        /// 
        ///   <item>PoKeys56 firmware only v3.5 and lower</item>
        ///   <item>11 - PoNET data</item>
        ///   <item>12 - PoNET clock</item>
        /// 
        ///   <item>PoKeys56 firmware only v4.0 and higher</item>
        ///   <item>11 - PWM</item>
        ///   <item>12 - PWM</item>
        ///   <item>13 - PWM</item>
        ///   <item>14 - encoder input</item>
        ///   <item>15 - reserved</item>
        ///   <item>16 - matrix keyboard data output</item>
        ///   <item>17 - matrix keyboard data input</item>
        ///   </param>
        /// <returns>true if communication with the device was successful</returns>
        public virtual bool GetPinData(byte pinID, ref byte pinFunction)
        {
            byte[] request = new byte[8];
            bool result;

            result = SendRequest(21, pinID, 0, 0, 0, ref request);

            pinFunction = request[2];

            return result;
        }

        /// <summary>
        /// Gets the pin configuration - allows special modes for counters
        /// </summary>
        /// <param name="pinID">Pin ID (direct numbering from 1-55, starting at 1)</param>
        /// <param name="pinFunction">
        ///   <item>PoKeys10 available functions</item>
        ///   <item>0 - not available</item>
        ///   <item>1 - digital output</item>
        ///   <item>2 - digital input</item>
        ///   <item>3 - Reserved</item>
        ///   <item>4 - analog input e.g. for analog joystick</item>
        ///   <item>5 - analog output - PWM</item>
        ///   <item>6 - external LED matrix row latch</item>
        ///   <item>7 - external LED matrix column serial data</item>
        ///   <item>8 - LED matrix data output clock</item>
        ///   <item>9 - external 7 segment display data output</item>
        ///   <item>10 - external 7 segment display clock</item>
        /// 
        ///   <item>PoKeys56 firmware only v3.5 and lower</item>
        ///   <item>11 - PoNET data</item>
        ///   <item>12 - PoNET clock</item>
        /// 
        ///   <item>PoKeys56 firmware only v4.0 and higher</item>
        ///   <item>11 - PWM</item>
        ///   <item>12 - PWM</item>
        ///   <item>13 - PWM</item>
        ///   <item>14 - encoder input</item>
        ///   <item>15 - reserved</item>
        ///   <item>16 - matrix keyboard data output</item>
        ///   <item>17 - matrix keyboard data input</item>
        ///   </param>
        /// <param name="CounterOptions">counter settings read from the device</param>
        /// <returns>true if communication with the device was successful</returns>
        public virtual bool GetPinData(byte pinID, ref byte pinFunction, ref byte CounterOptions)
        {
            byte[] request = new byte[8];
            bool result;

            result = SendRequest(21, pinID, 0, 0, 0, ref request);

            pinFunction = request[2];
            CounterOptions = request[3];

            return result;
        }
        #endregion
    }
}
