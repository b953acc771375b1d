using System;
using System.Threading;

namespace PoKeysDevice_DLL
{
    /// <summary>
    /// Simulated PoKeys device that can be used without connected hardware.
    /// Pin functions, pin inversion and key mappings are kept in memory, while
    /// all other commands only report success after a short simulated delay.
    /// </summary>
    public class PoKeysDeviceDEMO : PoKeysDevice
    {
        /// <summary>
        /// The device type is kept as a plain int, so any value can be passed in. Only the two name
        /// lookups and the HWtype byte in GetDeviceIDEx interpret it.
        /// </summary>
        private int DEMOdeviceType;
        /// <summary>
        /// Each per-pin table holds 55 entries indexed directly by pinID, so valid indices are 0 to
        /// 54. A larger pinID throws IndexOutOfRangeException. All entries start at zero and live
        /// only as long as this instance.
        /// </summary>
        private byte[] pinfunc = new byte[55];
        /// <summary>
        /// Key codes written by SetPinKeyMapping and read back by GetPinKeyMapping, under the same
        /// pinID index as the other tables.
        /// </summary>
        private byte[] pinmap = new byte[55];
        /// <summary>
        /// Key modifiers stored next to pinmap. Both Set overloads write code and modifier
        /// together, so the two tables always change as a pair.
        /// </summary>
        private byte[] pinmodifier = new byte[55];
        /// <summary>
        /// Inversion flags written only by the four-argument SetPinData. GetPinData reads them
        /// back, and GetInput turns them into the simulated input level.
        /// </summary>
        private byte[] pininvert = new byte[55];
        private byte[] axismap = new byte[55];
        /// <summary>
        /// Serial reported by GetDeviceID, GetDeviceIDEx(ref int...) and GetDeviceSerialNumber.
        /// Discovery reports 30000 and the device data structure reports 25000, so the three
        /// sources do not match each other.
        /// </summary>
        private int serial = 10000;
        /// <summary>
        /// User ID starts at 1 and only SetUserID changes it. The device data structure reports 0
        /// whatever this holds.
        /// </summary>
        private byte user = 1;
        /// <summary>
        /// Major and minor firmware versions returned by the ID calls. The structure overload of
        /// GetDeviceIDEx writes the same numbers as literals, so changing these fields does not
        /// change what it reports.
        /// </summary>
        private byte vers = 49;
        private byte vers_min = 63;
        /// <summary>
        /// Base latency unit in milliseconds; each simulated call sleeps a multiple of it. With 10,
        /// most commands take 3 * 10 = 30 ms, the bulk 55-pin calls 60 ms, enumeration 100 ms and
        /// macro names 120 ms. The sleep blocks the calling thread, which is the UI thread when a
        /// form calls in. A value of 0 makes Thread.Sleep(0), which only gives up the rest of the
        /// time slice.
        /// </summary>
        private int sim_delay = 10;

        /// <summary>
        /// Any int is accepted. A value that is not an eDeviceTypes member only makes the name
        /// lookups fall back to their default text, and values above 255 wrap when stored as
        /// HWtype.
        /// </summary>
        public PoKeysDeviceDEMO(int deviceType = 31)
        {
            DEMOdeviceType = deviceType;
        }

        #region Device Connection

        /// <summary>
        /// Enumerates the devices. The demo always reports a single device.
        /// </summary>
        public override int EnumerateDevices()
        {
            // Only slot 1 of DetectedDevices is marked, and other slots keep whatever they held.
            // The call always reports one device, whatever state came before, and takes 10 *
            // sim_delay = 100 ms.
            DetectedDevices[1] = 1;
            _MyDeviceDetected = true;
            Thread.Sleep(10 * sim_delay);
            return 1;
        }

        /// <summary>
        /// Starts the network device discovery. The demo reports a single local device.
        /// </summary>
        public override bool StartEthernetDiscovery(int scanTime = 5000, bool blockExecution = false)
        {
            // Discovery completes at once and fills only slot 0 of each result array; scanTime and
            // blockExecution have no effect. Slot 0 is overwritten on every call, so repeated
            // discovery never adds entries.
            EthDeviceIP[0] = "127.0.0.1";
            EthDeviceUserID[0] = 0;
            EthDeviceSerial[0] = 30000;
            EthDeviceDHCP[0] = 0;
            EthDeviceHostIP[0] = "127.0.0.1";
            return true;
        }

        /// <summary>
        /// Stops the network device discovery.
        /// </summary>
        public override bool StopEthernetDiscovery()
        {
            return true;
        }

        /// <summary>
        /// Returns whether the network device discovery is still running.
        /// </summary>
        public override bool isEthernetDiscoveryInProgress()
        {
            // Always false, so a caller polling until discovery finishes stops on its first check.
            return false;
        }

        /// <summary>
        /// Returns the number of detected network devices.
        /// </summary>
        public override int GetNumberOfDetectedNetworkDevices()
        {
            // Fixed at 1, even before StartEthernetDiscovery has filled slot 0.
            return 1;
        }

        /// <summary>
        /// Returns the addresses of the detected network devices.
        /// </summary>
        public override string[] GetNetworkDevicesAddressses()
        {
            // The stored array itself is returned, not a copy, so a caller that writes into it
            // changes what later calls return.
            return EthDeviceIP;
        }

        /// <summary>
        /// Returns the host addresses of the detected network devices.
        /// </summary>
        public override string[] GetNetworkDevicesHostIP()
        {
            // Returns the stored array directly, as GetNetworkDevicesAddressses does.
            return EthDeviceHostIP;
        }

        /// <summary>
        /// Returns the DHCP status of the detected network devices.
        /// </summary>
        public override byte[] GetNetworkDevicesDHCPstatus()
        {
            // Slot 0 holds 0 after discovery, while GetNetworkConfiguration reports DHCP as
            // enabled.
            return EthDeviceDHCP;
        }

        /// <summary>
        /// Returns the serial numbers of the detected network devices.
        /// </summary>
        public override uint[] GetNetworkDeviceSerialNumbers()
        {
            // Slot 0 holds 30000 after discovery, which differs from the serial returned by
            // GetDeviceID.
            return EthDeviceSerial;
        }

        /// <summary>
        /// Probing succeeds for any address, including null or empty, and takes no simulated delay.
        /// </summary>
        public override bool ConnectToNetworkDevice_Probe(string address)
        {
            return true;
        }

        /// <summary>
        /// Both probe status calls report a completed, successful probe, even if
        /// ConnectToNetworkDevice_Probe was never called.
        /// </summary>
        public override bool GetConnectionProbeCompleteStatus()
        {
            return true;
        }

        public override bool GetConnectionProbeStatus()
        {
            return true;
        }

        /// <summary>
        /// Any address connects at once. Nothing is remembered, so GetNetworkDeviceAddress still
        /// answers localhost.
        /// </summary>
        public override bool ConnectToNetworkDevice(string address)
        {
            return true;
        }

        /// <summary>
        /// Auto-pinging has no effect in the simulation, so the start and stop calls can be made in
        /// any order or repeated.
        /// </summary>
        public override void StartAutoPingingNetworkDevice()
        {
        }

        public override void StopAutoPingingNetworkDevice()
        {
        }

        public override ePoKeysDeviceConnectionType GetCurrentDeviceConnectionType()
        {
            // Reported as a network device no matter which ConnectToDevice overload was used.
            return ePoKeysDeviceConnectionType.NetworkDevice;
        }

        /// <summary>
        /// Connects to the device with the specified index.
        /// </summary>
        public override bool ConnectToDevice(int deviceIndex)
        {
            // deviceIndex is ignored, so any index, including negative ones, connects after 2 *
            // sim_delay = 20 ms.
            Thread.Sleep(2 * sim_delay);
            return true;
        }

        /// <summary>
        /// Connects to the device with the specified index.
        /// </summary>
        public override bool ConnectToDevice(IntPtr formHandle, int deviceIndex)
        {
            // The form handle and the index are ignored. The delay is the same 20 ms as the other
            // overload.
            Thread.Sleep(2 * sim_delay);
            return true;
        }

        /// <summary>
        /// Disconnecting keeps all stored pin, inversion and key mapping state, and Connected still
        /// reports true afterwards.
        /// </summary>
        public override void DisconnectDevice()
        {
        }

        /// <summary>
        /// Gets the serial number, firmware version and number of pins of the device.
        /// </summary>
        public override bool GetDeviceID(ref int SerialNumber, ref int firmwareVersion, ref int pinNum)
        {
            // pinNum is fixed at 55 to match the length of the per-pin tables. Only the major
            // firmware version is returned here; GetDeviceIDEx adds the minor one.
            SerialNumber = serial;
            firmwareVersion = vers;
            pinNum = 55;
            // 3 * sim_delay = 30 ms, applied after the values are written.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        public override int GetDeviceType()
        {
            // Returns the raw int given to the constructor, without checking it against
            // eDeviceTypes.
            return DEMOdeviceType;
        }

        /// <summary>
        /// Returns the name of the simulated device type.
        /// </summary>
        public override string GetDeviceTypeName()
        {
            // The int is cast without a range check. A value matching none of the cases returns
            // the default text.
            switch ((eDeviceTypes)DEMOdeviceType)
            {
                case eDeviceTypes.PoKeys57E:
                    return "PoKeys57E";
                case eDeviceTypes.PoKeys56U:
                    return "PoKeys56U";
                case eDeviceTypes.PoKeys57CNC:
                    return "PoKeys57CNC";
                case eDeviceTypes.PoKeys57CNCpro4x25:
                    return "PoKeys57CNCpro4x25";
                case eDeviceTypes.PoKeys57U:
                    return "PoKeys57U";
                case eDeviceTypes.PoKeys57Utest:
                    return "PoKeys57Utest";
                case eDeviceTypes.PoKeys57Utest5x:
                    return "PoKeys57Utest5x";
                case eDeviceTypes.PoKeys57CNCdb25:
                    return "PoKeys57CNCdb25";
                case eDeviceTypes.PoKeys57Industrial:
                    return "PoKeys57Industrial";
                // Also reached by eDeviceTypes members that are not listed above.
                default:
                    return "PoKeys - DEMO";
            }
        }

        /// <summary>
        /// Gets the firmware build date.
        /// </summary>
        public override bool GetBuildDate(ref string buildDate)
        {
            // Fixed build string. The 9 * sim_delay = 90 ms delay also applies inside
            // GetDeviceIDEx(ref sPoKeysDeviceData), which calls this method.
            buildDate = "Mar 20 2023";
            Thread.Sleep(9 * sim_delay);
            return true;
        }

        /// <summary>
        /// Gets the serial number and the major and minor firmware version of the device.
        /// </summary>
        public override bool GetDeviceIDEx(ref int SerialNumber, ref int firmwareVersionMajor, ref int firmwareVersionMinor)
        {
            // Same serial and versions as the shorter GetDeviceID, plus the minor version from
            // vers_min.
            SerialNumber = serial;
            firmwareVersionMajor = vers;
            firmwareVersionMinor = vers_min;
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Returns the name of the simulated device.
        /// </summary>
        public override string GetDeviceName()
        {
            // Unlike GetDeviceTypeName, this switch has no PoKeys57Utest or PoKeys57Utest5x case.
            // Those two types get the default name here while keeping their own type name.
            switch ((eDeviceTypes)DEMOdeviceType)
            {
                case eDeviceTypes.PoKeys57E:
                    return "PoKeys57E DEMO";
                case eDeviceTypes.PoKeys56U:
                    return "PoKeys56U DEMO";
                case eDeviceTypes.PoKeys57CNC:
                    return "PoKeys57CNC DEMO";
                case eDeviceTypes.PoKeys57CNCpro4x25:
                    return "PoKeys57CNCpro4x25 DEMO";
                case eDeviceTypes.PoKeys57U:
                    return "PoKeys57U DEMO";
                case eDeviceTypes.PoKeys57CNCdb25:
                    return "PoKeys57CNCdb25 DEMO";
                case eDeviceTypes.PoKeys57Industrial:
                    return "PoKeys57Industrial DEMO";
                default:
                    return "PoKeys - DEMO";
            }
        }

        /// <summary>
        /// Fills the device data structure with the simulated device information.
        /// </summary>
        public override bool GetDeviceIDEx(ref sPoKeysDeviceData deviceData)
        {
            // Serial number, versions and user ID are literals here. They stay fixed even after
            // SetUserID, and they do not follow the serial and vers fields.
            deviceData.ExtendedID = true;
            deviceData.SerialNumber = 25000;
            deviceData.FirmwareVersionMajor = 49;
            deviceData.FirmwareVersionMinor = 63;
            // The cast to byte keeps only the low 8 bits, so a device type above 255 wraps.
            // ProductID then copies the same byte.
            deviceData.HWtype = (byte)DEMOdeviceType;
            deviceData.UserID = 0;
            // The structure field is passed by ref, so the build string lands directly in
            // deviceData. The call adds the 90 ms build-date delay, making this the only ID call
            // slower than 30 ms.
            GetBuildDate(ref deviceData.BuildDate);
            // The device name and the hardware name come from two separate switches, so a type
            // listed in only one of them gets the default text in the other.
            deviceData.DeviceName = GetDeviceName();
            deviceData.FWtype = 0;
            deviceData.SecondaryFirmwareVersionMajor = 0;
            deviceData.SecondaryFirmwareVersionMinor = 0;
            deviceData.ProductID = deviceData.HWtype;
            deviceData.DeviceLockStatus = false;
            deviceData.deviceIsBootloader = false;
            deviceData.DeviceHWName = GetDeviceTypeName();
            return true;
        }

        /// <summary>
        /// Gets the user ID of the device.
        /// </summary>
        public override bool GetUserID(ref byte userID)
        {
            // The delay comes before the read, so the value returned is the one stored when the
            // delay ends.
            Thread.Sleep(3 * sim_delay);
            userID = user;
            return true;
        }

        /// <summary>
        /// Gets the user ID and the lock status of the device.
        /// </summary>
        public override bool GetUserIDAndLockStatus(ref byte userID, ref byte lockStatus)
        {
            // Only userID is written. lockStatus comes back exactly as the caller passed it.
            Thread.Sleep(3 * sim_delay);
            userID = user;
            return true;
        }

        /// <summary>
        /// Sets the user ID of the device.
        /// </summary>
        public override bool SetUserID(byte newUserID)
        {
            // The new ID is held in memory only. GetUserID returns it, while the structure
            // overload of GetDeviceIDEx still reports 0.
            Thread.Sleep(3 * sim_delay);
            user = newUserID;
            return true;
        }

        public override bool GetLoadStatus(ref byte CPUload)
        {
            // CPU load is always reported as 0.
            CPUload = 0;
            return true;
        }

        public override bool GetSecurityStatus(ref byte securityLevel)
        {
            // Security level is always reported as 0, whatever AuthorizeUser or
            // SetUserSecurityPassword received.
            securityLevel = 0;
            return true;
        }

        public override bool AuthorizeUser(ref string userPassword, ref byte securityLevel, ref bool UserAuthorised)
        {
            // Authorisation succeeds for any password, including null, and securityLevel is left
            // unchanged.
            UserAuthorised = true;
            return true;
        }

        /// <summary>
        /// The password is not stored, so AuthorizeUser behaves the same before and after this
        /// call.
        /// </summary>
        public override bool SetUserSecurityPassword(ref string userPassword, ref byte defaultSecurityLevel)
        {
            return true;
        }

        #endregion

        #region Device Configuration

        /// <summary>
        /// Sets the configuration of the specified pin.
        /// </summary>
        /// <param name="pinID">The name of the pin to configure. For the pin name specify numbers from 1 to the available pins of the device. (eg. to configure pin 1 specify a pinID of 1; to configure pin 45 specify a pinID of 45) </param>
        /// <param name="pinFunction">Specifies the pin function by specifying a pin function ID. (The pin functions are bit-masked 8bit values)</param>
        /// <param name="pullUpDownResistor">Enables or disables the pull up/down resistor. (1 - Pull-Up resistor enabled; 2 - Pull-Down resistor enabled; 0 - None; pull-up/pull-down resistors are not available on all devices)</param>
        /// <param name="invertPin">Sets pin inversion.</param>
        /// <returns>The function returns false on failure. Connection with the device specifically can fail if the device is busy.</returns>
        public override bool SetPinData(byte pinID, byte pinFunction, byte pullUpDownResistor, byte invertPin)
        {
            // The sleep runs before the writes. A pinID of 55 or more therefore throws
            // IndexOutOfRangeException only after the 30 ms delay.
            Thread.Sleep(3 * sim_delay);
            // Function and inversion are stored. The pull-up/down setting is dropped, so
            // GetPinData always reports 0 for it.
            pinfunc[pinID] = pinFunction;
            pininvert[pinID] = invertPin;
            return true;
        }

        /// <summary>
        /// Sets the configuration of the specified pin.
        /// </summary>
        /// <param name="pinID">The name of the pin to configure. For the pin name specify numbers from 1 to the available pins of the device. (eg. to configure pin 1 specify a pinID of 1; to configure pin 45 specify a pinID of 45) </param>
        /// <param name="pinFunction">Specifies the pin function by specifying a pin function ID. (The pin functions are bit-masked 8bit values)</param>
        /// <returns>The function returns false on failure. Connection with the device specifically can fail if the device is busy.</returns>
        public override bool SetPinData(byte pinID, byte pinFunction)
        {
            // This overload changes only the function and keeps the stored inversion flag.
            Thread.Sleep(3 * sim_delay);
            pinfunc[pinID] = pinFunction;
            return true;
        }

        /// <summary>
        /// Assign a function to the specified PoKeys pin. The available functions are listed in the "ePinFunction" enumerator.
        /// </summary>
        /// <param name="pinID">ID of the pin to configure. Pins are indexed from 1.</param>
        /// <param name="pinFunction">New function assigned to the pin.</param>
        /// <param name="CounterOptions">Configuration specific to special purpose modules like counters. Use "CounterOptions.counterModeEnabled" to configure the pin as a high-speed counter input, and to configure the second pin of the fast encoder with "CounterOptions = PK_FastEncoderOptions.ioEncoderB" (The fast encoder pins are automatically set to their configuration)</param>
        /// <returns></returns>
        public override bool SetPinData(byte pinID, byte pinFunction, byte CounterOptions)
        {
            Thread.Sleep(3 * sim_delay);
            // CounterOptions is not stored, so the matching GetPinData overload leaves its
            // CounterOptions argument as passed.
            pinfunc[pinID] = pinFunction;
            return true;
        }

        /// <summary>
        /// Gets the configuration of the specified pin.
        /// </summary>
        /// <param name="pinID">The name of the pin to  read from. For the pin name specify numbers from 1 to the available pins of the device. (eg. to read from pin 1 specify a pinID of 1; to read from pin 45 specify a pinID of 45) </param>
        /// <param name="pinFunction">Specifies the pin function by specifying a pin function ID. The pin functions are listed in the documentation and can be accessed through the netPoKeysLib.PinIODefinitions namespace.</param>
        /// <param name="pullUpDownResistor">Enables or disables the pull up/down resistor. (1 - Pull-Up resistor enabled; 2 - Pull-Down resistor enabled; 0 - None; pull-up/pull-down resistors are not available on all devices)</param>
        /// <param name="invertPin">Sets pin inversion.</param>
        /// <param name="pinPossibleFunctions">Specifies the pin options. (Use this to check, what options are available on the device, e.g 1wire sensors) The pin options or capabilities are bit-masked 8bit values listed in the netPoKeysLib.PinIODefinitions.PinCaps namespace</param>
        /// <returns></returns>
        public override bool GetPinData(byte pinID, ref byte pinFunction, ref byte pullUpDownResistor, ref byte invertPin, ref byte pinPossibleFunctions)
        {
            // A pin never written returns function 0 and inversion 0. The same 0 to 54 index range
            // applies as for the Set overloads.
            Thread.Sleep(3 * sim_delay);
            pinFunction = pinfunc[pinID];
            // Pull-up/down and possible-function bits are always 0, whatever the pin or its stored
            // function.
            pullUpDownResistor = 0;
            invertPin = pininvert[pinID];
            pinPossibleFunctions = 0;
            return true;
        }


        /// <summary>
        /// Get the configuration of the specified PoKeys pin. The available functions are listed in the "ePinFunction" enumerator.
        /// </summary>
        /// <param name="pinID">ID of the pin to configure. Pins are indexed from 1.</param>
        /// <param name="pinFunction">New function assigned to the pin.</param>        
        public override bool GetPinData(byte pinID, ref byte pinFunction)
        {
            Thread.Sleep(3 * sim_delay);
            // Returns the function set by any SetPinData overload, since all three write the same
            // table.
            pinFunction = pinfunc[pinID];
            return true;
        }

        /// <summary>
        /// Get the configuration of the specified PoKeys pin. The available functions are listed in the "ePinFunction" enumerator
        /// </summary>
        /// <param name="pinID">ID of the pin to configure. Pins are indexed from 1.</param>
        /// <param name="pinFunction">New function assigned to the pin. This parameter will return the current pin function.</param>
        /// <param name="CounterOptions">Additional Configuration specific to special purpose modules like counters. This parameter will return the current option status. </param>
        public override bool GetPinData(byte pinID, ref byte pinFunction, ref byte CounterOptions)
        {
            Thread.Sleep(3 * sim_delay);
            // CounterOptions is not written and keeps the caller's value.
            pinFunction = pinfunc[pinID];
            return true;
        }

        /// <summary>
        /// Set Information about connection on the optional connection LED. <see cref="ConnectionSignalData"/> Contains the description of the bit field.
        /// </summary>
        /// <param name="data">Each bit controls one aspect of the signal</param>
        public override bool SetConnectionSignalData(byte data)
        {
            // The signal data is not kept.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Get Information about connection on the optional connection LED. <see cref="ConnectionSignalData"/> Contains the description of the bit field.
        /// </summary>
        /// <param name="data">Each bit controls one aspect of the signal</param>
        public override bool GetConnectionSignalData(ref byte data)
        {
            // data is not written, so the caller sees the value it passed in.
            Thread.Sleep(3 * sim_delay);
            return true;
        }
  
        #endregion

        #region Configure Keyboard Mapping

        /// <summary>
        /// Set the mapping associated with this pin. Currently the key mapping only supports digital inputs. The parameter values are specified in the KeyboardMapping.cs static class.
        /// </summary>
        /// <param name="pinID">ID of the pin to configure. Pins are indexed from 1.</param>
        /// <param name="KeyCode">Key define virtual key (VK) code.</param>
        /// <param name="KeyModifier">Key modifier (combination of keys Ctrl, shift, etc.) value is the key</param>
        public override bool SetPinKeyMapping(byte pinID, byte KeyCode, byte KeyModifier)
        {
            // Code and modifier are stored together under pinID and replace any earlier pair. The
            // same 0 to 54 index range applies as for the pin tables.
            Thread.Sleep(3 * sim_delay);
            pinmap[pinID] = KeyCode;
            pinmodifier[pinID] = KeyModifier;
            return true;
        }

        /// <summary>
        /// Set the mapping associated with this pin. Currently the key mapping only supports digital inputs. The parameter values are specified in the KeyboardMapping.cs static class.
        /// </summary>
        /// <param name="pinID">ID of the pin to configure. Pins are indexed from 1.</param>
        /// <param name="KeyCode">Key define virtual key (VK) code.</param>
        /// <param name="KeyModifier">Key modifier (combination of keys Ctrl, shift, etc.) value is the key</param>
        public override bool SetPinKeyMapping(byte pinID, byte PinKeyMappingType, byte KeyCode, byte KeyModifier)
        {
            Thread.Sleep(3 * sim_delay);
            // PinKeyMappingType is accepted but not stored. This overload writes the same two
            // tables as the three-argument one.
            pinmap[pinID] = KeyCode;
            pinmodifier[pinID] = KeyModifier;
            return true;
        }

        /// <summary>
        /// Set the macro associated with this pin. Currently only digital inputs can be mapped to the macros.
        /// </summary>
        /// <param name="pinID">ID of the pin to configure. Pins are indexed from 1.</param>
        /// <param name="MacroID">ID of the macro to assign to the pin</param>
        public override bool SetPinMacroMapping(byte pinID, byte MacroID)
        {
            // Macro assignments are not stored, so GetPinMacroMapping keeps returning 0.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Get the mapping associated with this pin.
        /// </summary>
        /// <param name="pinID">ID of the pin to configure. Pins are indexed from 1.</param>
        /// <param name="KeyCode">Key define virtual key (VK) code.</param>
        /// <param name="KeyModifier">Key modifier (combination of keys Ctrl, shift, etc.)</param>
        public override bool GetPinKeyMapping(byte pinID, ref byte KeyCode, ref byte KeyModifier)
        {
            Thread.Sleep(3 * sim_delay);
            // A pin never mapped returns code 0 and modifier 0.
            KeyCode = pinmap[pinID];
            KeyModifier = pinmodifier[pinID];
            return true;
        }

        /// <summary>
        /// Get the mapping associated with this pin.
        /// </summary>
        /// <param name="pinID">ID of the pin to configure. Pins are indexed from 1.</param>
        /// <param name="KeyCode">Key define virtual key (VK) code.</param>
        /// <param name="KeyModifier">Key modifier (combination of keys Ctrl, shift, etc.)</param>
        public override bool GetPinKeyMapping(byte pinID, ref byte PinKeyMappingType, ref byte KeyCode, ref byte KeyModifier)
        {
            Thread.Sleep(3 * sim_delay);
            // PinKeyMappingType comes back as passed. Code and modifier come from the tables
            // shared with the three-argument overload.
            KeyCode = pinmap[pinID];
            KeyModifier = pinmodifier[pinID];
            return true;
        }

        /// <summary>
        /// Get the macro associated with this pin. Currently only digital inputs can be mapped to the macros.
        /// </summary>
        /// <param name="pinID">ID of the pin to configure. Pins are indexed from 1.</param>
        /// <param name="MacroID">ID of the macro assigned to the pin</param>
        public override bool GetPinMacroMapping(byte pinID, ref byte MacroID)
        {
            Thread.Sleep(3 * sim_delay);
            // Always 0, regardless of earlier SetPinMacroMapping calls.
            MacroID = 0;
            return true;
        }

        /// <summary>
        /// This function sets the triggered event keyboard mappings. 
        /// Key up and Key down events are mapped for each input in the mapping array, in total 55 events. If a key down or up event on pin 1 
        /// should be mapped to virtual keycode 0x41, that pin would be mapped as: downKeyCodes[0] = 0x41, upKeyCodes = 0x41
        /// </summary>
        /// <param name="down_key_codes">Array of down key codes assigned to each of the 55 inputs. 0x00-no mapping assigned.</param>
        /// <param name="down_key_modifiers">Array of down key modifiermod values assigned to each of the 55 inputs. 0x00-no mapping assigned.</param>
        /// <param name="up_key_codes">Array of up key codes assigned to each of the 55 inputs. 0x00-no mapping assigned.</param>
        /// <param name="up_key_modifiers">Array of up key modifiermod values assigned to each of the 55 inputs. 0x00-no mapping assigned.</param>
        public override bool SetTriggeredInputMapping(ref byte[] downKeyCodes, ref byte[] downKeyModifiers, ref byte[] upKeyCodes, ref byte[] upKeyModifiers)
        {
            // The arrays are neither read nor stored, so null or short arrays are accepted.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// This function gets the triggered event keyboard mappings. 
        /// Key up and Key down events are mapped for each input in the mapping array, in total 55 events. If a key down or up event on pin 1 
        /// should be mapped to virtual keycode 0x41, that pin would be mapped as: downKeyCodes[0] = 0x41, upKeyCodes = 0x41
        /// </summary>
        /// <param name="down_key_codes">Array of down key codes assigned to each of the 55 inputs. 0x00-no mapping assigned.</param>
        /// <param name="down_key_modifiers">Array of down key modifiermod values assigned to each of the 55 inputs. 0x00-no mapping assigned.</param>
        /// <param name="up_key_codes">Array of up key codes assigned to each of the 55 inputs. 0x00-no mapping assigned.</param>
        /// <param name="up_key_modifiers">Array of up key modifiermod values assigned to each of the 55 inputs. 0x00-no mapping assigned.</param>
        public override bool GetTriggeredInputMapping(ref byte[] downKeyCodes, ref byte[] downKeyModifiers, ref byte[] upKeyCodes, ref byte[] upKeyModifiers)
        {
            // The caller's arrays come back unchanged, not filled from pinmap or pinmodifier.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Sets the repeat delays and repetition rate. <see cref="Typematic"/> has the description of the parameters
        /// </summary>
        /// <param name="delays">Time in milliseconds</param>
        /// <param name="rates">Frequency in hertz.</param>
        public override bool SetTypeMaticDelaysAndRates(ref byte[] delays, ref byte[] rates)
        {
            // Delays and rates are not kept.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Gets the repeat delays and repetition rate. <see cref="Typematic"/> has the description of the parameters
        /// </summary>
        /// <param name="delays">Time in milliseconds</param>
        /// <param name="rates">Frequency in hertz.</param>
        public override bool GetTypeMaticDelaysAndRates(ref byte[] delays, ref byte[] rates)
        {
            // The arrays are returned as passed.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        #endregion

        #region Configure Encoder interface

        /// <summary>
        /// This function can be used to configure an encoder to act like keyboard or mouse. <see cref="EncoderOptions"/> has the description of the parameters
        /// </summary>
        public override bool SetEncoderSettings(byte encoderID, byte encoderOption, byte pinChannelA, byte pinChannelB)
        {
            // Encoder settings are not stored in any overload, so the Get counterparts leave their
            // ref arguments unchanged.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Sets the Macro based encoder setting with acceleration. <see cref="EncoderOptions"/> has the description of the parameters.
        /// The parameters MacroID are overloaded on MOUSE_X_AXIS, MOUSE_Y_AXIS, MOUSE_WHEEL_AXIS, MOUSE_HWHEEL_AXIS 
        /// and  MOUSE_WHEEL_AXIS_MULT values of options. They represent axis index to move and multiplication factor - 1
        /// </summary>
        public override bool SetEncoderSettings(byte encoderID, bool encoderEnabled, byte pinChannelA, byte pinChannelB, byte macroID_DirA, byte macroID_DirB)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// This function can be used to configure an encoder to act like keyboard or mouse.
        /// </summary>
        public override bool SetEncoderSettings(byte encoderID, bool encoderEnabled,
                                   byte pinChannelA,
                                   byte pinChannelB,
                                   byte KeyCode_DirA,
                                   byte KeyModifier_DirA,
                                   byte KeyCode_DirB,
                                   byte KeyModifier_DirB)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Sets the key mapping of an encoder (macro IDs).  <see cref="EncoderOptions"/> has the description of the parameters
        /// </summary>
        public override bool SetEncoderKeyMappingDirA(byte encoderID, byte macroID)
        {
            // Neither direction's mapping is stored, so GetEncoderKeyMappingDirA and DirB return
            // the caller's own values.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        ///  Sets the key mapping of an encoder (virtual keycodes and modifiers).  <see cref="EncoderOptions"/> has the description of the parameters
        /// </summary>
        public override bool SetEncoderKeyMappingDirA(byte encoderID, byte KeyCode, byte KeyModifier)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Sets the key mapping of an encoder (macro IDs).  <see cref="EncoderOptions"/> has the description of the parameters
        /// </summary>
        public override bool SetEncoderKeyMappingDirB(byte encoderID, byte macroID)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Sets the key mapping of an encoder (virtual keycodes and modifiers).  <see cref="EncoderOptions"/> has the description of the parameters
        /// </summary>
        public override bool SetEncoderKeyMappingDirB(byte encoderID, byte KeyCode, byte KeyModifier)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Gets the encoder value. <see cref="Encoders"/> has the description of the return value.
        /// </summary>
        public override bool GetEncoderValue(byte encoderID, ref byte encoderValue)
        {
            // encoderValue is not written and keeps the caller's value.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Resets the encoder value. The encoder value is symetrical around 0. If you want it to return values 0-255, you have to call this function with value 127 after reading.
        /// </summary>
        public override bool ResetEncoderValue(byte encoderID)
        {
            // There is no encoder state, so there is nothing to reset.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// This function can be used to read the 32bit RAW values of the specified software encoder.
        /// </summary>
        public override bool GetEncoderRAWValue(byte encoderID, ref int encoderValue)
        {
            // Returns without the simulated delay, and encoderValue keeps the caller's value.
            return true;
        }

        /// <summary>
        /// This function can be used to read the 32bit RAW values for encoders 1 to 13.
        /// </summary>
        public override bool GetEncoders1_13_RAWValue(ref int[] encoderValue)
        {
            // The array is neither checked nor filled, and the call returns at once. The same
            // holds for the 14 to 25 and 14 to 26 variants.
            return true;
        }

        /// <summary>
        /// This function can be used to read the 32bit RAW values for encoders 14 to 25.
        /// </summary>
        public override bool GetEncoders14_25_RAWValue(ref int[] encoderValue)
        {
            return true;
        }

        /// <summary>
        /// This function can be used to read the 32bit RAW values for encoders 14 to 26.
        /// </summary>
        public override bool GetEncoders14_26_RAWValue(ref int[] encoderValue)
        {
            return true;
        }
    
        /// <summary>
        /// Gets the settings of the specified encoder of the device (encoder number is the argument of this function)
        /// </summary>
        /// <returns></returns>
        public override bool GetEncoderSettings(byte encoderID,
                                   ref byte encoderOption,
                                   ref byte pinChannelA,
                                   ref byte pinChannelB)
        {
            // All three ref values come back as passed.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Gets the key mapping of the specified encoder (Key code and modifier for rotating encoder in direction A)
        /// </summary>
        public override bool GetEncoderKeyMappingDirA(byte encoderID, ref byte KeyCodeMacroID, ref byte KeyModifier)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Gets the key mapping of the specified encoder (Key code and modifier for rotating encoder in direction B)
        /// </summary>
        public override bool GetEncoderKeyMappingDirB(byte encoderID, ref byte KeyCodeMacroID, ref byte KeyModifier)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }
   
        /// <summary>
        /// Fast encoders can be used to free up 24 or 25 pins on the PoKeys57E/U. In total up to 4 encoders can be enabled or disabled with this function
        /// </summary>
        public override bool SetFastEncodersStatus(byte status)
        {

            // The status is not stored, so GetFastEncodersStatus leaves its status argument as
            // passed.
            return true;
        }

        /// <summary>
        /// Can be used to determine if the fast encoders are active or not.
        /// </summary>
        public override bool GetFastEncodersStatus(ref byte status)
        {
            return true;
        }

        /// <summary>
        /// Enables or disables ultra fast encoders and sets up parameters.
        /// </summary>
        /// <param name="enabled">Enabled encoders mask</param>
        /// <param name="encoderFilter">Encoder filtering value 0-100, lower 7 bits of the value</param>
        /// <param name="direction">Encoder direction mask</param>
        public override bool SetUltraFastEncodersSettings(byte enabled, byte settings)
        {
            
            // No delay and no stored state. The Get counterpart returns the caller's values.
            return true;
        }

        /// <summary>
        /// Returns ultra fast encoders configuration.
        /// </summary>
        /// <param name="enabled">Enabled encoders mask</param>
        /// <param name="encoderFilter">Encoder filtering value 0-100</param>
        /// <param name="direction">Encoder direction mask</param>
        public override bool GetUltraFastEncodersSettings(ref byte enabled, ref byte settings)
        {
            return true;
        }

        #endregion

        #region GPIO

        /// <summary>
        /// Based on the type of the pin, this function reads the status from a GPIO, counter or analog input.
        /// </summary>
        /// <param name="pinID">The ID of the pin to read from. Starts with the number 1.</param>
        /// <param name="inputValue">This value will contain the counter value or reference to a bool variable that will hold the current input state.</param>
        public override bool GetInput(byte pinID, ref bool inputState)
        {
            // The simulated input level follows the stored inversion flag: a pin set with a
            // non-zero invertPin reads true, and all other pins read false. The read happens
            // before the 30 ms delay.
            inputState = (pininvert[pinID] == 0) ? false : true;
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Sets the digital output to the specified state. The current states of inputs can be read through the Inputs array, while it is possible to set the state of the outputs through the Outputs array.
        /// </summary>
        /// <param name="pinID">The ID of the pin to control. Starts with the number 1.</param>
        /// <param name="outputState">The new state of the pin - logical value true or false, or integer value 1 or 0</param>
        public override bool SetOutput(byte pinID, bool outputState)
        {
            // Output states are not kept, so GetInput does not reflect them.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        #endregion

        #region Storage

        /// <summary>
        /// Saves all the device settings to the non-volatile memory.
        /// </summary>
        /// <returns>The function returns false on failure. Connection with the device specifically can fail if the device is busy.</returns>
        public override bool SaveConfiguration()
        {
            // Nothing is persisted. All stored pin and mapping data is lost when the instance goes
            // away.
            Thread.Sleep(3 * sim_delay);
            return true;
        }


        /// <summary>
        /// Saves all the device settings to the non-volatile memory and makes the device lock its configuration.
        /// In order to remove the custom settings and unlock the device use bootloader mode or the PoKeysDeviceDiscovery tool.
        /// </summary>
        /// <returns>The function returns false on failure. Connection with the device specifically can fail if the device is busy.</returns>
        public override bool SaveConfigurationAndSetDeviceLock()
        {
            // No lock is applied, so later Set calls keep changing the stored tables.
            Thread.Sleep(3 * sim_delay);
            return true;
        }
        

        /// <summary>
        /// Clears all the device settings from the non-volatile memory and resets the device configuration to the factory default.
        /// </summary>
        /// <returns>The function returns false on failure. Connection with the device specifically can fail if the device is busy.</returns>
        public override bool ClearConfiguration()
        {
            // The stored pin functions, inversions and key mappings are left as they were.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        #endregion

        #region Configure Joystick Interface

        /// <summary>
        /// Sets the joystick mapping of the device. <see cref="Joystick"/> contains the description of the parameters
        /// </summary>
        /// <returns></returns>
        public override bool SetJoystickMapping(ref byte[] axesMapping, ref byte[] buttonsMapping)
        {
            // The joystick mapping is not stored, so GetJoystickMapping leaves both arrays as
            // passed.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Gets the joystick mapping of the device. <see cref="Typematic"/> contains the description of the parameters.
        /// </summary>
        /// <param name="axesMapping">Axes mapping configuration.</param>
        /// <param name="buttonsMapping">Buttons mapping configuration.</param>
        public override bool GetJoystickMapping(ref byte[] axesMapping, ref byte[] buttonsMapping)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }


        /// <summary>
        /// Sets the status of digital triggered mapping per joystick button.
        /// <see cref="Typematic"/> contains the description of the parameters.
        /// </summary>
        /// <param name="triggeredMappingEnabled">Enable or disable triggered mapping for joystick buttons</param>
        /// <param name="axesMapping">Axes mapping configuration</param>
        /// <param name="buttonsMappingDown">Buttons down mapping configuration</param>
        /// <param name="buttonsMappingUp">Buttons up mapping configuration</param>
        public override bool SetJoystickTriggeredMapping(ref bool[] triggeredMappingEnabled, ref byte[] axesMapping, ref byte[] buttonsMappingDown, ref byte[] buttonsMappingUp)
        {
            // Nothing is kept. The Get overloads, with or without HATpins, return the caller's
            // arrays unchanged.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Gets the status of digital triggered mapping per joystick button.
        /// <see cref="Typematic"/> contains the description of the parameters.
        /// </summary>
        /// <param name="triggeredMappingEnabled">Enable or disable triggered mapping for joystick buttons</param>
        /// <param name="axesMapping">Axes mapping configuration</param>
        /// <param name="buttonsMappingDown">Buttons down mapping configuration</param>
        /// <param name="buttonsMappingUp">Buttons up mapping configuration</param>
        public override bool GetJoystickTriggeredMapping(ref bool[] triggeredMappingEnabled, ref byte[] axesMapping, ref byte[] buttonsMappingDown, ref byte[] buttonsMappingUp)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Gets the status of digital triggered mapping per joystick button.
        /// <see cref="Typematic"/> contains the description of the parameters.
        /// </summary>
        /// <param name="triggeredMappingEnabled">Enable or disable triggered mapping for joystick buttons</param>
        /// <param name="axesMapping">Axes mapping configuration</param>
        /// <param name="buttonsMappingDown">Buttons down mapping configuration</param>
        /// <param name="buttonsMappingUp">Buttons up mapping configuration</param>
        /// <param name="HATpins">Joystick HAT pin mapping</param>
        public override bool GetJoystickTriggeredMapping(ref bool[] triggeredMappingEnabled, ref byte[] axesMapping, ref byte[] buttonsMappingDown, ref byte[] buttonsMappingUp, ref byte[] HATpins)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }


        #endregion

        #region Special Functions

        public override double COM_PEv2_GetSpindleRPM(int sensorType)
        {
            return 0;
        }

        public override bool COM_PEv2_ThreadingSetup(byte sensorMode, ushort ticksPerRevolution, ushort targetSpindleRPM)
        {
            return true;
        }

        #endregion

        #region Low level functions

        /// <summary>
        /// This function gets the device serial number.
        /// </summary>
        /// <returns></returns>
        public override int GetDeviceSerialNumber()
        {            
            // Same value as GetDeviceID, but returned without any delay.
            return serial;
        }

        /// <summary>
        /// Not implemented!!
        /// </summary>
        public override bool SetJoystickDigitalMapping(
                                                ref byte[] mappingLowType, 
                                                ref byte[] mappingLowKeyCode, 
                                                ref byte[] mappingLowModifier,
                                                ref byte[] mappingLowDelay, 
                                                ref byte[] mappingLowMinRate, 
                                                ref byte[] mappingLowMaxRate,
                                                ref byte[] mappingHighType,
                                                ref byte[] mappingHighKeyCode,
                                                ref byte[] mappingHighModifier,
                                                ref byte[] mappingHighDelay,
                                                ref byte[] mappingHighMinRate,
                                                ref byte[] mappingHighMaxRate,
                                                ref byte[] LowMargin1,
                                                ref byte[] LowMargin2,
                                                ref byte[] HighMargin1,
                                                ref byte[] HighMargin2)
        {
            // None of the sixteen arrays is read or stored, so null arrays are accepted.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Not implemented!!
        /// </summary>
        public override bool GetJoystickDigitalMapping(ref byte[] mappingLowType,
                                                        ref byte[] mappingLowKeyCode,
                                                        ref byte[] mappingLowModifier,
                                                        ref byte[] mappingLowDelay,
                                                        ref byte[] mappingLowMinRate,
                                                        ref byte[] mappingLowMaxRate,
                                                        ref byte[] mappingHighType,
                                                        ref byte[] mappingHighKeyCode,
                                                        ref byte[] mappingHighModifier,
                                                        ref byte[] mappingHighDelay,
                                                        ref byte[] mappingHighMinRate,
                                                        ref byte[] mappingHighMaxRate,
                                                        ref byte[] LowMargin1,
                                                        ref byte[] LowMargin2,
                                                        ref byte[] HighMargin1,
                                                        ref byte[] HighMargin2)
        {
            // The arrays come back unchanged.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// This function puts the device into bootloader mode. (Use the DFU button on the richgpio boards)
        /// </summary>
        public override bool StartBootLoader()
        {                   
            // The device does not switch into bootloader mode; isDeviceBootloader stays false.
            Thread.Sleep(3 * sim_delay);
            return true;
        }


        /// <summary>
        /// This function sets the firmware transfer state -> the transfer options for flash memory.
        /// </summary>
        /// <param name="version">
        /// The PK_FWVersion enumerator is used to list valid versions
        /// </param>
        /// <param name="eraseOptions">
        /// The PK_FWUpdateOptions enumerator is used to erase settings flash memory area and unlock row 0, which is locked by default 
        /// to protect the settings memory. (Flash memory cells have limited life-time. Erase the flash options only if needed)
        /// </param>
        /// <returns>The function returns false on failure. Connection with the device specifically can fail if the device is busy.</returns>
        public override bool StartNewFirmwareTransfer(byte version, byte eraseOptions, byte dataCRC)
        {
            // Each firmware step succeeds independently. Start, send and stop are not checked
            // against each other, so any call order passes.
            Thread.Sleep(3 * sim_delay);
            return true;
        }
     
        /// <summary>
        /// This function sets the firmware transfer state -> the transfer is completed and the device can use the new firmware version.
        /// This function should be executed after all data <see cref="SendFirmwarePacket(byte, byte, byte, byte)"/> have been transferred.
        /// </summary>
        /// <returns>The function returns false on failure. Connection with the device specifically can fail if the device is busy.</returns>
        public override bool StopNewFirmwareTransfer(int len, byte dataCRC)
        {            
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Error correction function if some packets were lost.
        /// </summary>
        public override bool RetryLastSector(byte sector)
        {
            return true;
        }
        /// <summary>
        /// Sends the new firmware data packet. Each full firmware transfer should send 16384 bytes of data packages using this command.
        /// </summary>
        /// <returns>The function returns false on failure. Connection with the device specifically can fail if the device is busy.</returns>
        public override bool SendFirmwarePacket(byte data1, byte data2, byte data3, byte data4)
        {
            // Each packet costs 30 ms. A full 16384-byte transfer at four bytes per call is 4096
            // calls, about 4096 * 30 ms = 123 s of simulated delay.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// This function is used to confirm the correct reception of block. Can accept status 0x00 or 0x01
        /// If 0x00 - restart transfer, 0x01 - block is ok and acknowledged.
        /// </summary>
        public override bool BootloaderApproveBlock(byte checksum)
        {
            // Any checksum is accepted.
            return true;
        }

        /// <summary>
        /// This function is used to calculate CRC of firmware data after block transfer.
        /// Flash memory read speed varies drom device to device. Read status byte <see cref="BootloaderGetBlockChecksum"/>, to check
        /// when the flash memory data calculation is finished.
        /// </summary>
        public override bool BootloaderCalculateCRC()
        {
            // The bootloader calls from here on return at once, with no simulated delay.
            return true;
        }

        /// <summary>
        /// This function is used to clear device firmware memory for new data to be transferred.
        /// Flash memory erasing speed varies drom device to device. Read status byte <see cref="BootloaderGetBlockChecksum"/>, to check
        /// when the flash memory erasing is finished.
        /// </summary>
        public override bool BootloaderClearFirmwareMemory(byte version, byte dataCRC)
        {
            return true;
        }

        /// <summary>
        /// This function sets clears PoKeys settings memory.
        /// </summary>
        public override bool BootloaderClearSettings()
        {
            return true;
        }

        /// <summary>
        /// This function gets status of last executed Flash memory command
        /// </summary>
        public override bool BootloaderGetBlockChecksum(ref byte checksum)
        {
            // checksum is not written, so callers polling it see their own value.
            return true;
        }

        /// <summary>
        /// This function gets status of last executed Flash memory command
        /// </summary>
        public override bool BootloaderLockFirmwareUpdate()
        {
            return true;
        }

        /// <summary>
        /// Tries to restart transfer of current block.
        /// </summary>
        public override bool BootloaderRestartBlock()
        {
            return true;
        }

        /// <summary>
        /// This function transfers part of firmware to PoKeys device.  
        /// </summary>
        public override bool BootloaderSendFirmwarePart(ref byte[] firmware_data)
        {
            // The data array is not read, so null is accepted.
            return true;
        }

        /// <summary>
        /// Leaves the bootloader mode and starts the device firmware.
        /// </summary>
        public override bool BootloaderStartApplication()
        {
            return true;
        }

        /// <summary>
        /// Starts firmware update transfer.
        /// </summary>
        public override bool BootloaderStartFirmwareUpdate(byte version, byte dataCRC)
        {
            return true;
        }

        /// <summary>
        /// Used to unlock flash memory after START_FW_UPDATE command. This command must be sent
        /// to device along with PoKeys receiver UID before update start. UID can be copied from log 
        /// file printed in PoKeys device discovery.
        /// </summary>
        public override bool BootloaderUnlockFirmwareUpdate(uint code)
        {
            // Any code is accepted.
            return true;
        }

        /// <summary>
        /// This function sets the firmware transfer state -> the transfer options. Command is used to transfer bootloader software
        /// to Flash memory.
        /// </summary>
        /// <param name="version">
        /// The PK_FWVersion enumerator is used to list valid versions
        /// </param>
        /// <param name="eraseOptions">
        /// The PK_FWUpdateOptions enumerator is used to erase settings flash memory area and unlock row 0, which is locked by default 
        /// to protect the settings memory. (Flash memory cells have limited life-time. Erase the flash options only if needed)
        /// </param>
        /// <returns>The function returns false on failure. Connection with the device specifically can fail if the device is busy.</returns>
        public override bool StartNewBootloaderTransfer(byte version, byte eraseOptions, byte dataCRC)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// This function sets the firmware transfer state -> the transfer is completed and the device can use the new firmware version.
        /// This function should be executed after all data <see cref="SendFirmwarePacket(byte, byte, byte, byte)"/> have been transferred.
        /// </summary>
        /// <returns>The function returns false on failure. Connection with the device specifically can fail if the device is busy.</returns>
        public override bool FinishNewBootloaderTransfer(int len, byte dataCRC)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Sends new bootloader data packet. Each full bootloader transfer should send 16384 bytes of data packages using this command.
        /// </summary>
        /// <returns>The function returns false on failure. Connection with the device specifically can fail if the device is busy.</returns>
        public override bool SendBootloaderPacket(byte data1, byte data2, byte data3, byte data4)
        {
            // Same arithmetic as SendFirmwarePacket: 4096 calls of 30 ms for a full 16384-byte
            // transfer.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        #endregion

        #region GPIO

        /// <summary>
        ///  This function updates the status of a single analog input pin. The analog value is 8-bit.
        /// </summary>
        /// <param name="PinNumber">
        /// Index of analog pin in the analog channel mapping array to read. Counting starts from 1.
        /// </param>
        /// <param name="inputValue">The analog input value. Value range for 8-bit mode: 0-255</param>
        public override bool GetAnalogInput(byte pinID, ref byte inputValue)
        {
            // Every analog pin reads 0 in 8-bit mode, whatever function it holds.
            Thread.Sleep(3 * sim_delay);
            inputValue = 0;
            return true;
        }

        /// <summary>
        /// Based on the type of the pin, this function reads the status from a GPIO, counter or analog input ADC status are 10bit.
        /// </summary>
        /// <param name="pinID">The ID of the pin to read from. Starts with the number 1.</param>
        /// <param name="inputValue">This value will contain the counter value or reference to an integer variable that will hold the analog input value.</param>
        public override bool GetAnalogInput(byte pinID, ref int inputValue)
        {
            // The int overload also reads 0, the bottom of the range that GetAnalogValueMax
            // reports.
            Thread.Sleep(3 * sim_delay);
            inputValue = 0;
            return true;
        }

        /// <summary>
        /// Get a single analog pin value RC filter value. (For 10-bit analog input devices only like PoKeys56U).
        /// </summary>
        /// <param name="filter">Analog input RC filter value range (0-65535).</param>
        public override bool GetAnalogRCFilterValue(ref uint filter)
        {
            Thread.Sleep(3 * sim_delay);
            // The filter value is always 0, and SetAnalogRCFilterValue does not change it.
            filter = 0;
            return true;
        }

        /// <summary>
        /// Set a single analog pin value RC filter value. (For 10-bit analog input devices only like PoKeys56U).
        /// </summary>
        /// <param name="filter">Analog input RC filter value range (0-65535)</param>
        public override bool SetAnalogRCFilterValue(uint filter)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Sets the analog output to the specified value. The analog value is 8-bit.
        /// </summary>
        /// <param name="PinNumber">
        /// Index of analog pin in the analog channel mapping array to read. Counting starts from 1.
        /// </param>
        /// <param name="value">The analog output value. Value range for 8-bit mode: 0-255</param>
        /// <returns>The function returns false on failure. Connection with the device specifically can fail if the device is busy.</returns>
        public override bool SetAnalogOutputValue(byte pinID, byte value)
        {
            // Output values are dropped in both the byte and the int overload.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Sets the analog output to the specified value. The analog value is 8-bit.
        /// </summary>
        /// <param name="PinNumber">
        /// Index of analog pin in the analog channel mapping array to read. Counting starts from 1.
        /// </param>
        /// <param name="value">The analog output value. Value range for 10-bit mode: 0-1023</param>
        /// <returns>The function returns false on failure. Connection with the device specifically can fail if the device is busy.</returns>
        public override bool SetAnalogOutputValue(byte pinID, int value)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }
        #endregion

        #region GPIO Multiple Pins

        /// <summary>
        /// Updates the first 24 GPIO pins in the inputState array. (Use this for faster updates of the pins, or when the GPIO pins are connected to the chip, but they use the non-GPIO related functions like encoders)
        /// </summary>
        public override bool BlockGetInput1(ref bool[] inputState)
        {
            // The array is left untouched, so its length is never checked.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Updates pins 25 to 40 in the inputState array.
        /// </summary>
        public override bool BlockGetInput2(ref bool[] inputState)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Updates all 55 pins in the inputState array.
        /// </summary>
        public override bool BlockGetInputAll55(ref bool[] inputState)
        {
            // 6 * sim_delay = 60 ms, twice the single-block calls, matching two block reads.
            Thread.Sleep(6 * sim_delay);
            return true;
        }

        /// <summary>
        /// Set the first 24 GPIO pins to the values in the outputState array. (Use this for faster updates of the pins, or when the GPIO pins are connected to the chip, but they use the non-GPIO related functions like encoders)
        /// </summary>
        public override bool BlockSetOutput1(ref bool[] outputState)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Set the pins 25 to 40 to the values in the outputState array.
        /// </summary>
        public override bool BlockSetOutput2(ref bool[] outputState)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Sets the first 55 pins to the values in the outputState array.
        /// </summary>
        public override bool BlockSetOutputAll55(ref bool[] outputState)
        {
            // Same 60 ms as BlockGetInputAll55. Output states are not kept.
            Thread.Sleep(6 * sim_delay);
            return true;
        }

        /// <summary>
        /// Reads 55 analog inputs 8-bit values. Input pins are passed with the inputPins array. Values for each of the 55 inputs that can be enabled are contained in the analogValues array.
        /// </summary>
        public override bool BlockGetAnalogInput8bit(ref byte[] analogInputs, ref byte[] analogValues)
        {
            // Neither array is read or filled.
            Thread.Sleep(3 * sim_delay);
            return true;
        }
        /// <summary>
        /// Reads 55 analog inputs 10-bit values. Input pins are passed with the inputPins array. Values for each of the 55 inputs that can be enabled are contained in the analogValues array.
        /// </summary>
        public override bool BlockGetAnalogInput10bit(ref byte[] analogInputs, ref int[] analogValues)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }
        #endregion

        #region Macros

        /// <summary>
        /// Macros can be added to the device. This command creates a new (empty) macro and reserves a specified space for it. A new ID for the created macro is returned. The macro is not saved to non-volatile memory yet. Use the "SaveAllMacro()" function to save all the macros.
        /// </summary>
        /// <param name="length">Maximal number of keys/characters the macro can hold.</param>
        /// <param name="newMacroID">The ID of the new macro is returned by reference.</param>
        public override bool MacroCreate(byte length, ref byte newMacroID)
        {

            // newMacroID is not written, so the caller keeps the ID it passed in.
            Thread.Sleep(3 * sim_delay);

            return true;
        }

        /// <summary>
        /// Macros can be added to the device. This command creates a new (empty) macro and reserves a specified space for it. A new ID for the created macro is returned. The macro is not saved to non-volatile memory yet. Use the "SaveAllMacro()" function to save all the macros.
        /// </summary>
        /// <param name="length">Maximal number of keys/characters the macro can hold.</param>
        /// <returns>The function returns false on failure. Connection with the device specifically can fail if the device is busy.</returns>
        public override bool MacroCreate(byte length)
        {

            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// The length of the macro is changed.
        /// </summary>
        /// <param name="macroID">Index of the macro</param>
        /// <param name="length">Length of the macro (number of keycodes/modifiers)</param>
        /// <returns>The function returns false on failure. Connection with the device specifically can fail if the device is busy.</returns>
        public override bool MacroModifyLength(byte macroID, byte newlength)
        {
            // Macro length changes are not stored, so MacroGetLength leaves its length argument as
            // passed.
            Thread.Sleep(3 * sim_delay);
            return true;
        }


        /// <summary>
        /// This function deletes the macro and frees the space. The function returns false on failure. The changes are not saved to non-volatile memory yet. Use the "SaveAllMacro()" function to save all the macros.
        /// </summary>
        public override bool MacroDelete(byte macroID)
        {
            Thread.Sleep(3 * sim_delay);
            return true;

        }

        /// <summary>
        /// Saves all the changes made to the macros.
        /// </summary>
        public override bool MacroSaveConfiguration()
        {
            Thread.Sleep(3 * sim_delay);
            return true;

        }

        /// <summary>
        /// Sets the name of the macro.
        /// </summary>
        /// <param name="macroID">ID of the macro to edit.</param>
        /// <param name="newname">New name of the macro.</param>
        public override bool MacroSetName(byte macroID, string newname)
        {
            // 12 * sim_delay = 120 ms, the longest per-call delay in this class, shared with
            // MacroGetName. The name is not stored.
            Thread.Sleep(12 * sim_delay);
            return true;
        }

        /// <summary>
        /// Sets the key in a specified index of the macro.
        /// </summary>
        /// <param name="macroID">ID of the macro to edit.</param>
        /// <param name="index">Index of the keycode to edit. The first index value is 1.</param>
        /// <param name="keyCode">Virtual key code of the key.</param>
        /// <param name="keyModifier">Virtual modifier of the key.</param>
        public override bool MacroSetKey(byte macroID, byte index, byte keyCode, byte keyModifier)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }


        /// <summary>
        /// Gets the macro length.
        /// </summary>
        /// <param name="macroID">ID of the macro to get the length from.</param>
        /// <param name="length">The length of the macro is returned in the variable by reference.</param>
        public override bool MacroGetLength(byte macroID, ref byte length)
        {          
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Gets the macro name.
        /// </summary>
        /// <param name="macroID">ID of the macro to get the length from.</param>
        /// <param name="macroName">The name of the macro is returned in the variable by reference.</param>
        public override bool MacroGetName(byte macroID, ref string macroName)
        {
            // Every macro ID returns the same name: the word padded with spaces to 7 characters,
            // that is four letters and three trailing spaces. The name is written before the 120
            // ms delay.
            macroName = "DEMO".PadRight(7);
            Thread.Sleep(12 * sim_delay);
            return true;
        }

        /// <summary>
        /// Gets the key in a specified index of the macro.
        /// </summary>
        /// <param name="macroID">ID of the macro to get the length from.</param>
        /// <param name="index">Index of the macro starts at 1.</param>
        /// <param name="keyCode">The virtual key code of the key is returned in the variable by reference.</param>
        /// <param name="keyModifier">The virtual modifier of the key is returned in the variable by reference.</param>
        public override bool MacroGetKey(byte macroID, byte index, ref byte keyCode, ref byte keyModifier)
        {
            // keyCode and keyModifier are not written.
            Thread.Sleep(3 * sim_delay);
            return true;
        }


        /// <summary>
        /// Gets the amount of free space left for macros. The free space is calculated from the current configuration.
        /// </summary>
        public override bool MacroGetFreeSpace(ref int freeSpace)
        {
            // freeSpace is not written and keeps the caller's value.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Gets an array with information about, which of the macros are active.
        /// </summary>
        public override bool MacroGetActiveMacros(ref bool[] activeMacros)
        {
            // 60 ms. The array is returned unchanged, so no macro is reported as newly active.
            Thread.Sleep(6 * sim_delay);
            return true;
        }

        #endregion

        #region Debug functions

        /// <summary>
        /// Gets an internal debug value of the device. The meanings of the debug values may change between firmware versions. This function is usually only used for debugging purposes.
        /// </summary>
        public override bool GetDebugValue(byte valueIndex, ref int value)
        {
            // value is not written.
            Thread.Sleep(3 * sim_delay);
            return true;
        }


        #endregion

        #region All Pin Settings

        /// <summary>
        /// This function gets configuration of all device pins.
        /// </summary>
        /// <param name="pin_configuration">This byte array holds pin configurations. User must pass byte array, where array length equals number of pins.
        /// If read command fails, function returns false and pin configuration will not be read.</param>
        /// <returns>The function returns false on failure. Connection with the device specifically can fail if the device is busy.</returns>
        public override bool GetAllPinConfiguration(ref byte[] pinConfiguration)
        {
            // The caller's array keeps its contents and does not reflect pins set through
            // SetPinData.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// This function updates the key mappings for all the device pins.
        /// </summary>
        /// <param name="pin_mapping">This byte array holds pin key mappings. User must pass byte array, where array length equals number of pins.
        /// If read command fails, function returns false and pin configuration will not be read.</param>
        /// <returns>The function returns false on failure. Connection with the device specifically can fail if the device is busy.</returns>
        public override bool GetAllPinKeyMapping(ref byte[] pinMapping)
        {
            // Not filled from pinmap. Only GetPinKeyMapping shows the stored mappings, one pin at
            // a time.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// This function updates the virtual keycodes for all the device pins.
        /// </summary>
        /// <param name="pin_keycodes">This byte array holds pin key codes. User must pass byte array, where array length equals number of pins.
        /// If read command fails, function returns false and pin configuration will not be read.</param>
        /// <returns>The function returns false on failure. Connection with the device specifically can fail if the device is busy.</returns>
        public override bool GetAllPinKeyCodes(ref byte[] pinKeyCodes)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }


        /// <summary>
        /// This function updates the virtual modifiers for all the device pins.
        /// </summary>
        /// <param name="pin_modifiers">This byte array holds pin key codes. User must pass byte array, where array length equals number of pins.
        /// If read command fails, function returns false and pin configuration will not be read.</param>
        /// <returns>The function returns false on failure. Connection with the device specifically can fail if the device is busy.</returns>
        public override bool GetAllPinKeyModifierss(ref byte[] pinKeyModifers)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }


        /// <summary>
        /// This function sets configuration of all device pins.
        /// </summary>
        /// <param name="pin_configuration">This byte array holds pin configurations. User must pass byte array, where array length equals number of pins.
        /// If write command fails, function returns false and failure has occurred.</param>
        /// <returns>The function returns false on failure. Connection with the device specifically can fail if the device is busy.</returns>
        public override bool SetAllPinConfiguration(ref byte[] pinConfiguration)
        {
            // Bulk writes are not stored, so GetPinData keeps returning only what the single-pin
            // overloads wrote.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// This function updates the key mappings for all the device pins.
        /// </summary>
        /// <param name="pin_mapping">This byte array holds pin key mappings. User must pass byte array, where array length equals number of pins.
        /// If read command fails, function returns false and pin configuration will not be read.</param>
        /// <returns>The function returns false on failure. Connection with the device specifically can fail if the device is busy.</returns>
        public override bool SetAllPinKeyMapping(ref byte[] pinMapping)
        {
            // Leaves pinmap and pinmodifier untouched, as do the key code and modifier variants
            // below.
            Thread.Sleep(3 * sim_delay);
            return true;
        }


        /// <summary>
        /// This function updates the virtual keycodes for all the device pins.
        /// </summary>
        /// <param name="pin_keycodes">This byte array holds pin key codes. User must pass byte array, where array length equals number of pins.
        /// If read command fails, function returns false and pin configuration will not be read.</param>
        /// <returns>The function returns false on failure. Connection with the device specifically can fail if the device is busy.</returns>
        public override bool SetAllPinKeyCodes(ref byte[] pinKeyCodes)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }


        /// <summary>
        /// This function updates the virtual modifiers for all the device pins.
        /// </summary>
        /// <param name="pin_modifiers">This byte array holds pin key modifiers. User must pass byte array, where array length equals number of pins.
        /// If read command fails, function returns false and pin configuration will not be read.</param>
        /// <returns>The function returns false on failure. Connection with the device specifically can fail if the device is busy.</returns>
        public override bool SetAllPinKeyModifierss(ref byte[] pinKeyModifers)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }


        #endregion

        #region All Encoder ettings

        /// <summary>
        /// This function gets the key mappings for all of the encoders. It is equal to several single GetEncoderSettings, GetEncoderKeyMappingDirA and GetEncoderKeyMappingDirB calls into one 4 function call.
        /// </summary>
        public override bool GetAllEncoderOptions(ref byte[] encoderOptions)
        {
            // None of the encoder bulk calls fill or store their arrays; each sleeps 30 ms and
            // returns the caller's data.
            Thread.Sleep(3 * sim_delay);
            return true;
        }


        /// <summary>
        /// This function gets the channel A and channel B pin mapping for all of the encoders. It is equal to several single GetEncoderSettings call into one 4 function call.
        /// </summary>
        public override bool GetAllEncoderChannelPinMappings(ref byte[] channelApins, ref byte[] channelBpins)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// This function gets the key mappings for all of the encoders. It is equal to several single GetEncoderKeyMappingDirA calls into one 4 function call.
        /// </summary>
        public override bool GetAllEncoderKeyMappingsDirA(ref byte[] keyCodes, ref byte[] keyModifiers)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// This function gets the key mappings for all of the encoders. It is equal to several single GetEncoderKeyMappingDirB calls into one 4 function call.
        /// </summary>
        public override bool GetAllEncoderKeyMappingsDirB(ref byte[] keyCodes, ref byte[] keyModifiers)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }


        /// <summary>
        /// This function sets the key mappings for all of the encoders. It is equal to several single SetEncoderSettings, SetEncoderKeyMappingDirA and SetEncoderKeyMappingDirB calls into one 4 function call.
        /// </summary>
        public override bool SetAllEncoderOptions(ref byte[] encoderOptions)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// This function sets the channel A and channel B pin mapping for all of the encoders. It is equal to several single SetEncoderSettings call into one 4 function call.
        /// </summary>
        public override bool SetAllEncoderChannelPinMappings(ref byte[] channelApins, ref byte[] channelBpins)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// This function sets the key mappings for all of the encoders. It is equal to several single SetEncoderKeyMappingDirA calls into one 4 function call.
        /// </summary>
        public override bool SetAllEncoderKeyMappingsDirA(ref byte[] keyCodes, ref byte[] keyModifiers)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// This function sets the key mappings for all of the encoders. It is equal to several single SetEncoderKeyMappingDirB calls into one 4 function call.
        /// </summary>
        public override bool SetAllEncoderKeyMappingsDirB(ref byte[] keyCodes, ref byte[] keyModifiers)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }



        #endregion

        #region Single Macro Settings

        /// <summary>
        /// This function gets the macro name for a single macro.
        /// </summary>
        public override bool GetMacroName(byte macroID, ref string macroName)
        {
            // macroName is left as passed, unlike MacroGetName, which always returns the padded
            // demo name.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// This function sets the macro name for a single macro.
        /// </summary>
        public override bool SetMacroName(byte macroID, string macroName)
        {
            // The name is not stored.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// This function updates the key values and modifiers of a single macro
        /// </summary>
        public override bool GetMacroKeys(byte macroID, ref byte[] keys, ref byte[] modifiers)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// This function updates the key values and modifiers of a single macro. 
        /// You must pass values for all the macro indexes length if all the macro values should not be deleted
        /// </summary>
        public override bool SetMacroKeys(byte macroID, byte length, byte[] keys, byte[] modifiers)
        {
            // length is not checked against the array sizes, since neither array is read.
            Thread.Sleep(3 * sim_delay);
            return true;
        }


        #endregion

        #region Key Matrix

        /// <summary>
        /// Gets the configuration of the supported 4x8 keyboard matrix. <see cref="PoKeysDevice_DLL.MatrixKeyboard"/> has the description of the parameters.
        /// </summary>
        public override bool GetMatrixKeyboardConfiguration(ref byte configuration, ref byte width, ref byte height, ref byte[] row_pins, ref byte[] column_pins, ref bool[] macro_mapping, ref byte[] keycodes, ref byte[] keymodifiers)
        {
            // All matrix keyboard arguments come back as passed, in every Get variant below.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Sets the configuration of the supported 4x8 keyboard matrix. <see cref="PoKeysDevice_DLL.MatrixKeyboard"/> has the description of the parameters.
        /// </summary>
        public override bool SetMatrixKeyboardConfiguration(ref byte configuration, ref byte width, ref byte height, ref byte[] row_pins, ref byte[] column_pins, ref bool[] macro_mapping, ref byte[] keycodes, ref byte[] keymodifiers)
        {
            // Matrix settings are not stored.
            Thread.Sleep(3 * sim_delay);
            return true;
        }
        /// <summary>
        /// Gets the configuration of the supported 4x8 keyboard matrix. <see cref="PoKeysDevice_DLL.MatrixKeyboard"/> has the description of the parameters.
        /// </summary>
        public override bool GetMatrixKeyboardConfiguration_TriggerSupport(ref byte configuration, ref byte width, ref byte height, ref byte[] row_pins, ref byte[] column_pins, ref bool[] macro_mapping, ref byte[] keycodesDown, ref byte[] keymodifiersDown, ref bool[] triggeredKey, ref byte[] keycodesUp, ref byte[] keymodifiersUp)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Sets the configuration of the supported 4x8 keyboard matrix. <see cref="PoKeysDevice_DLL.MatrixKeyboard"/> has the description of the parameters.
        /// </summary>
        public override bool SetMatrixKeyboardConfiguration_TriggerSupport(ref byte configuration, ref byte width, ref byte height, ref byte[] row_pins, ref byte[] column_pins, ref bool[] macro_mapping, ref byte[] keycodesDown, ref byte[] keymodifiersDown, ref bool[] triggeredKey, ref byte[] keycodesUp, ref byte[] keymodifiersUp)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Gets Key matrix status
        /// </summary>
        public override bool GetMatrixKeyboardKeyStatus(ref bool[] status)
        {
            // status is not written, so no key reads as pressed unless the caller's array already
            // says so.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Gets the configuration of the supported 4x8 keyboard matrix. <see cref="PoKeysDevice_DLL.MatrixKeyboard"/> has the description of the parameters.
        /// </summary>
        public override bool GetMatrixKeyboardConfiguration_AlternateFunctionSupport(ref byte configuration, ref byte alternateFunction, ref byte width, ref byte height, ref byte[] row_pins, ref byte[] column_pins, ref byte[] keycodes1, ref byte[] keymodifiers1, ref byte[] keycodes2, ref byte[] keymodifiers2)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Sets the configuration of the supported 4x8 keyboard matrix. <see cref="PoKeysDevice_DLL.MatrixKeyboard"/> has the description of the parameters.
        /// </summary>
        public override bool SetMatrixKeyboardConfiguration_AlternateFunctionSupport(ref byte configuration, ref byte alternateFunction, ref byte width, ref byte height, ref byte[] row_pins, ref byte[] column_pins, ref byte[] keycodes1, ref byte[] keymodifiers1, ref byte[] keycodes2, ref byte[] keymodifiers2)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        #endregion

        #region PWM

        /// <summary>
        /// Configures up to 6 PWM outputs on PoKeys device.
        /// </summary>
        /// <param name="channels">Channel enable flags as bits in a bit-mask.</param>
        /// <param name="period">The period register value. The lowest value of the period is 4, which sets the flicker frequency to 15kHz (2000/48/4=10400), change of the value below 400 has no effect. 
        /// Greater value sets the lower frequency. Maximal allowed value is 6510 which corresponds to 320Hz.</param>
        /// <param name="duty_values">Pulse widths for each channel. 25.6895MHz is used as the base frequency.</param>
        /// <returns></returns>
        public override bool SetPWMOutputs(ref bool[] channels, ref uint period, ref uint[] duty_values)
        {
            // Nothing is stored. GetPWMOutputs leaves all three arguments as passed.
            Thread.Sleep(3 * sim_delay);
            return true;
        }
        /// <summary>
        /// Gets PWM output channel values from PoKeys device.
        /// </summary>
        /// <param name="channels">Channel enabled flags.</param>
        /// <param name="period">The PWM period.</param>
        /// <param name="duty_values">Values of the duty register for all of the channels. If the channel is not enabled, the actual status of the outputs is not certain.</param>
        public override bool GetPWMOutputs(ref bool[] channels, ref uint period, ref uint[] duty_values)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }
        #endregion

        #region LCD

        /// <summary>
        /// Sets the LCD settings. Set the device mode value to 0x01 and set the exact LCD parameters to make the PoKeys communicate with the LCD display.
        /// </summary>
        /// <param name="option">For PoKeys57E set the option to 0x01, for all the other boards it is always zero.</param>
        /// <param name="rows">Number of rows. (Standard LCD display has 2)</param>
        /// <param name="cols">Number of columns.(Standard LCD display has 16)</param>
        /// <returns>The function returns false on failure. Connection with the device specifically can fail if the device is busy.</returns>
        public override bool LCDSetSettings(byte option, byte rows, byte cols)
        {
            // LCD settings are not stored, so LCDGetSettings returns the caller's values.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Gets the LCD settings.
        /// </summary>
        /// <param name="option">Option byte, while it is different from zero, LCD execution is enabled.</param>
        /// <param name="rows">Number of rows.</param>
        /// <param name="cols">Number of columns.</param>
        public override bool LCDGetSettings(ref byte option, ref byte rows, ref byte cols)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Initializes the LCD display.
        /// </summary>
        public override bool LCDInit()
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Clears the LCD display.
        /// </summary>
        public override bool LCDClear()
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Sets the cursor location on the LCD display.
        /// </summary>
        /// <param name="x">Zero based row index.</param>
        /// <param name="y">Zero based column index.</param>
        public override bool LCDGotoXY(byte x, byte y)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Prints a string to the LCD display.
        /// </summary>
        /// <param name="LCDText">The text to print.</param>
        public override bool LCDPrint(string LCDText)
        {
            // The text is discarded. Null is accepted, since the text is never read.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Sets the LCD entry mode.
        /// </summary>
        /// <param name="CursorMoveDirection">By default, the cursor increments as we write each character, moving right.</param>
        /// <param name="DisplayShift">By default, the display does not shift as you write new characters.</param>
        public override bool LCDSetEntryMode(byte CursorMoveDirection, byte DisplayShift)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Sets the LCD display configuration.
        /// </summary>
        /// <param name="DisplayOnOff">On/off control of the display.</param>
        /// <param name="CursorOnOff">On/off control of the cursor.</param>
        /// <param name="CursorBlinkingOnOff">On/off control of cursor blinking.</param>
        public override bool LCDDisplayOnOffControl(byte DisplayOnOff, byte CursorOnOff, byte CursorBlinkingOnOff)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Defines a custom character on the LCD display.
        /// </summary>
        /// <param name="CharacterCode">Character code: 0x00-0x07</param>
        /// <param name="characterData">Character data: an array of 8 bytes</param>
        public override bool LCDDefineCustomCharacter(byte CharacterCode, byte[] characterData)
        {
            // The length of characterData is not checked, since the array is never read.
            Thread.Sleep(3 * sim_delay);
            return true;
        }

        /// <summary>
        /// Puts a character on the LCD display.
        /// </summary>
        /// <param name="character">A single character that should be printed.</param>
        public override bool LCDPutc(char character)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }
        #endregion

        #region Auxilary Bus
        /// <summary>
        /// Set the auxilary bus value.
        /// </summary>
        /// <param name="auxilaryBusEnabled">Indicates if the auxilary bus should be enabled. With this method you can only set it to enabled -> <see cref="AuxilaryBusEnabled"/></param>
        /// <param name="dataBytes">New auxilary bus value. The <see cref="AuxilaryBus"/> class describes the meaning of the bitfields.</param>
        public override bool AuxilaryBusSetData(byte auxilaryBusEnabled, byte[] dataBytes)
        {
            // The enabled flag and data are not stored. AuxilaryBusGetData leaves its argument as
            // passed.
            Thread.Sleep(3 * sim_delay);
            return true;

        }

        /// <summary>
        /// Gets the current auxilary bus value.
        /// </summary>
        /// <param name="auxilaryBusEnabled">Indicates if the auxialary bus is enabled.</param>
        public override bool AuxilaryBusGetData(ref byte auxilaryBusEnabled)
        {
            Thread.Sleep(3 * sim_delay);
            return true;
        }


        #endregion
        #region Old functions
        public override int GetLastError()
        {
            // Always 0.
            return 0;
        }

        public override bool Connected()
        {
            // Always connected, even before any ConnectToDevice call or after DisconnectDevice.
            return true;
        }

        public override bool GetAllAnalogInputs(ref int[] values)
        {
            return true;
        }

        public override bool GetAllPinConfiguration(ref byte[] pinConfiguration, ref byte[] additionalPinOptions)
        {
            return true;
        }

        public override int GetAnalogValueMax()
        {
            // Fixed analog maximum. Readings from GetAnalogInput are always 0.
            return 4096;
        }

        public override bool GetDebugValueEx(byte valueIndex, ref byte[] value)
        {
            return true;
        }

        public override byte CalculateChecksum(ref byte[] packet)
        {
            // Checksums are always 0 and the packet is not read, so a null packet is accepted.
            return 0;
        }

        public override byte CalculateChecksumEx(ref byte[] packet)
        {
            return 0;
        }

        public override bool GetDigitalCountersValues(ref int[] countersValues)
        {
            return true;
        }

        public override bool GetFullDeviceReport(ref byte[] FullReportOut, ref byte[] FullReportIn)
        {
            return true;
        }
        public override bool GetFullDeviceReportIn(ref byte[] FullReportIn)
        {
            return true;
        }

        /// <summary>
        /// Every instance hashes to 0. Hash-based collections still work but put all instances in
        /// one bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }

        public override bool GetModbusSettings(ref ushort ModbusPort, ref ushort ModbusTimeout, ref uint ModbusReadAccess, ref uint ModbusWriteAccess)
        {
            // 502 is the standard Modbus TCP port. These fixed values come back even after
            // SetModbusSettings, which stores nothing.
            ModbusPort = 502;
            ModbusTimeout = 3000;
            ModbusReadAccess = 0;
            ModbusWriteAccess = 0;
            return true;
        }

        public override bool GetNetworkConfiguration(ref byte DHCPenabled, ref byte[] IPAddress, ref byte[] currentIPaddress)
        {
            // DHCP is reported as enabled, and the address arrays are left as passed.
            DHCPenabled = 0x01;
            return true;
        }

        public override bool GetTickCounter(ref uint tickCounter)
        {
            // The tick counter is always 0, so elapsed time cannot be measured from it.
            tickCounter = 0;
            return true;
        }

        public override bool I2CGetReadStatus(ref byte status, ref byte[] data)
        {
            // The I2C and 1-Wire status calls all report 1 and leave their data arrays unchanged.
            status = 1;
            return true;
        }

        public override bool I2CGetWriteStatus(ref byte status)
        {
            status = 1;
            return true;
        }

        public override bool I2CReadBusScanResults(ref byte status, ref bool[] devicePresent)
        {
            status = 1;
            return true;
        }

        public override bool I2CSetStatus(bool activated)
        {
            return true;
        }

        public override bool I2CStartBusScan()
        {
            return true;
        }

        public override bool I2CStartRead(byte address, byte length)
        {
            return true;
        }

        public override bool I2CStartWrite(byte address, byte length, byte[] data)
        {
            return true;
        }

        public override bool MatrixLED1ClearAll(bool invert)
        {
            return true;
        }

        public override bool MatrixLED1SetPixel(byte row, byte column, bool value)
        {
            return true;
        }

        public override bool MatrixLED1Update(byte[] data)
        {
            return true;
        }

        public override bool MatrixLED2ClearAll(bool invert)
        {
            return true;
        }

        public override bool MatrixLED2SetPixel(byte row, byte column, bool value)
        {
            return true;
        }

        public override bool MatrixLED2Update(byte[] data)
        {
            return true;
        }

        public override bool MatrixLEDGetSettings(ref bool enabled1, ref byte rows1, ref byte cols1, ref bool enabled2, ref byte rows2, ref byte cols2)
        {
            return true;
        }

        public override bool MatrixLEDSetSettings(bool enabled1, byte rows1, byte cols1, bool enabled2, byte rows2, byte cols2)
        {
            return true;
        }

        public override bool prot1WireGetReadStatus(ref byte status, ref byte[] data, ref byte DataLength)
        {
            status = 1;
            return true;
        }

        public override bool prot1WireSetStatus(bool activated)
        {
            return true;
        }

        public override bool prot1WireStartWriteAndRead(byte WriteCount, byte ReadCount, byte[] data)
        {
            return true;
        }

        public override bool ResetDigitalCounters()
        {
            return true;
        }

        public override bool SendExtendedBootloaderPacket(ref byte[] firmware_data)
        {
            return true;
        }

        public override bool SendExtendedFirmwarePacket(ref byte[] firmware_data)
        {
            return true;
        }

        public override bool SetAllPinConfiguration(ref byte[] pinConfiguration, ref byte[] additionalPinOptions)
        {
            return true;
        }

        public override bool SetModbusSettings(ref ushort ModbusPort, ref ushort ModbusTimeout, ref uint ModbusReadAccess, ref uint ModbusWriteAccess)
        {
            return true;
        }

        public override bool SetNetworkConfiguration(ref byte DHCPenabled, ref byte[] IPAddress)
        {
            return true;
        }

        public override bool SetNetworkDeviceIPAddressWithBroadcast(uint deviceSerialNumber, byte[] ip_addr, byte useDHCP)
        {
            return true;
        }

        public override ePinCap GetPinCapabilities(int pinID)
        {
            // pinRestricted is replaced on the next line, so every pin starts as digital input and
            // output.
            ePinCap ret = ePinCap.pinRestricted;
            ret = ePinCap.digitalInput;
            ret |= ePinCap.digitalOutput;
            // Both bounds are exclusive, so pins 41 to 47 (seven pins) also report analog input.
            // For example, pin 45 gives digitalInput | digitalOutput | analogInput.
            if (pinID > 40 && pinID < 48)
                ret |= ePinCap.analogInput;
            // The counter flag needs a device type of 10 or more, which the default 31 passes, and
            // a positive answer from the base class. Because && short-circuits, IsCounterAvailable
            // runs only for such types. The cast to byte wraps pinIDs above 255.
            if (GetDeviceType()>=10&& IsCounterAvailable((byte)pinID))
                ret |= ePinCap.digitalCounter;
            return ret;
        }

        public override bool IsCounterAvailable(byte pinID)
        {
            // Forwards to the base class unchanged.
            return base.IsCounterAvailable(pinID);
        }

        public override bool prot1WireGetStatus(ref bool activated)
        {
            // Always reports inactive, even after prot1WireSetStatus(true); I2CGetStatus behaves
            // the same.
            activated = false;
            return true;
        }

        public override string GetCurrentIPAddress()
        {
            return "";
        }

        public override bool I2CGetStatus(ref bool activated)
        {
            activated = false;
            return true;
        }

        public override bool AuxilaryBusGetData(ref byte auxilaryBusEnabled, ref byte auxilaryBusConnection)
        {
            return true;
        }

        public override bool AuxilaryBusSetData(byte auxilaryBusEnabled, byte auxilaryBusConnection, byte[] dataBytes)
        {
            return true;
        }

        public override bool ClearOptions()
        {
            return true;
        }

        public override bool COM_Execute(IntPtr pkStruct, int commandCodes)
        {
            return true;
        }

        public override bool COM_GetNetworkDeviceData(IntPtr ptStruct, int deviceIndex)
        {
            return true;
        }

        public override bool COM_PoNET(IntPtr poebpStruct, int commandCodes, int moduleID)
        {
            return true;
        }

        public override bool GetAllSensorIDs(ref sPoTLogDevice logDevice)
        {
            return true;
        }

        public override bool GetAllSensorValues(ref sPoTLogDevice logDevice)
        {
            // A fresh 27-element array replaces whatever the caller held, so every call returns
            // default sensor entries.
            logDevice.sensors1Wire = new s1wireSensor[27];
            return true;
        }

        public override string GetAllSensorValuesString()
        {
            return "";
        }

        public override bool GetAutoSetOutputs(ref byte setting)
        {
            return true;
        }

        public override bool GetDashboardItem(ref sPoKeysDashboardItem dItem, byte itemID)
        {
            return true;
        }

       

        public override bool GetDigitalCounterDirectionPin(ref byte[] dirPins)
        {
            return true;
        }
        
        public override bool GetFastEncodersStatusWOptions(ref byte status, ref byte additionalOptions)
        {
            return true;
        }

        /// <summary>
        /// Reports 0 even though most calls sleep a multiple of sim_delay.
        /// </summary>
        public override int GetLastCommandLatency()
        {
            return 0;
        }

        public override bool GetNetworkConfiguration2(ref byte DHCPenabled, ref byte[] IPAddress, ref byte[] currentIPaddress, ref ushort TCPTimeout)
        {
            return true;
        }

        public override string GetNetworkDeviceAddress(int deviceIndex)
        {
            // Any index, including a negative one, gives localhost, while discovery stored the
            // loopback address in slot 0.
            return "localhost";
        }

        public override string GetNetworkDeviceHostIP(int deviceIndex)
        {
            return "localhost";
        }

        public override bool GetOptions(ref sPoKeysOptions opt)
        {
            return true;
        }

        public override int GetPWMFrequency()
        {
            // Fixed PWM base frequency of 25000000 Hz. It does not change with SetPWMOutputs.
            return 25000000;
        }

        public override bool GetSensorSetup(ref sPoKeysSensor sensor, byte sensorID)
        {
            // An 8-byte zero array is supplied, so callers can index the ID without a null check.
            // The other sensor fields stay as passed.
            sensor.sensor1wire64bitID = new byte[8];
            return true;
        }

        public override bool GetUltraFastEncodersSettings(ref byte enabled, ref byte settings, ref int filter)
        {
            return true;
        }

        public override bool GetUserDeviceName(ref string deviceName)
        {
            return true;
        }

        public override bool GetWebSettings(ref sPoKeysWebInterface web)
        {
           
            return true;
        }

        public override bool GetWebUserData(ref sPoKeysWebuser user, byte userID)
        {
            // Both fields get fresh 8-byte zero arrays, and the other fields of user are left as
            // passed.
            user.userName = new byte[8];
            user.password = new byte[8];
            return true;
        }

        public override bool PoNET_AddDeviceStart()
        {
            return true;
        }

        public override bool PoNET_AddDeviceStatus(ref byte status)
        {
            return true;
        }

        public override bool PE_GetParameters(ref sPoKeysPE PEstruct)
        {
            return true;
        }

        public override bool PE_GetStatus(ref sPoKeysPE PEstruct)
        {
            return true;
        }

        public override bool PE_Move(ref s3DPoint referencePosition, byte mode)
        {
            return true;
        }

        public override bool PE_SetParameters(ref sPoKeysPE PEstruct)
        {
            return true;
        }

        public override bool PE_SetState(ref sPoKeysPE PEstruct)
        {
            return true;
        }

        public override bool PoNET_AddDeviceStop()
        {
            return true;
        }

        public override bool PoNET_BootloaderActivate()
        {
            return true;
        }

        public override bool PoNET_BootloaderExit()
        {
            return true;
        }

        public override bool PoNET_BootloaderFinish()
        {
            return true;
        }

        public override bool PoNET_BootloaderStart(byte moduleID)
        {
            return true;
        }

        public override bool PoNET_BootloaderStartProgramming()
        {
            return true;
        }

        public override bool PoNET_BootloaderTransferPart(ref byte[] firmware_data, ref byte status)
        {
            return true;
        }

        public override bool PoNET_CheckForNewDevices(ref byte newDevice)
        {
            return true;
        }

        public override bool PoNET_GetFWversion(byte moduleID, ref byte FWversion)
        {
            return true;
        }

        public override bool PoNET_GetLightIntensity(byte moduleID, ref byte intensity)
        {
            return true;
        }

        public override bool PoNET_GetModuleSettings(byte moduleID, ref byte i2cAddress, ref byte modType, ref byte modSize, ref byte modOpt)
        {
            return true;
        }

        public override bool PoNET_GetModuleStatus(byte moduleID, ref byte[] status)
        {
            return true;
        }

        public override bool PoNET_GetState(ref byte state)
        {
            return true;
        }

        public override bool PoNET_ReinitializePoNET_noClear()
        {
            return true;
        }

        public override bool PoNET_ReinitializePoNET_wClear()
        {
            return true;
        }

        public override bool PoNET_SetModuleSettings(byte moduleID, byte opt1)
        {
            return true;
        }

        public override bool PoNET_SetModuleStatus(byte moduleID, ref byte[] status)
        {
            return true;
        }

        public override bool PoNET_SetPWM(byte moduleID, byte PWMvalue)
        {
            return true;
        }

        public override bool RTmodeGetData(ref byte[] DigitalInputs, ref int[] AnalogInputs, ref int[] FastEncoders, ref int TickCounter)
        {
            return true;
        }

        public override bool RTmodeSetData(byte[] DigitalOutputs, int[] PWMOutputs)
        {
            return true;
        }

        public override bool RTmodeSetup(byte RTmodeStatus)
        {
            return true;
        }

        public override bool SetAutoSetOutputs(byte setting)
        {
            return true;
        }

        public override bool SetDashboardItem(ref sPoKeysDashboardItem dItem, byte itemID)
        {
            return true;
        }

        public override bool SetDigitalCounterDirectionPin(ref byte[] dirPins)
        {
            return true;
        }

        public override bool SetFastEncodersStatusWOptions(byte status, byte additionalOptions)
        {
            return true;
        }

        public override bool SetNetworkConfiguration2(ref byte DHCPenabled, ref byte[] IPAddress, ref ushort TCPTimeout)
        {
            return true;
        }

        public override bool SetNetworkDeviceIPAddressWithBroadcast(uint deviceSerialNumber, string ip_address, byte useDHCP)
        {
            return true;
        }

        public override bool SetOptions(ref sPoKeysOptions opt)
        {
            return true;
        }

        public override bool SetPWMOutputs(ref bool[] channels, ref int period, ref int[] duty_values)
        {
            return true;
        }

        public override bool SetSensorSetup(ref sPoKeysSensor sensor, byte sensorID)
        {
            return true;
        }

        public override bool SetUltraFastEncodersSettings(byte enabled, byte settings, int filter)
        {
            return true;
        }

        public override bool SetUserDeviceName(ref string deviceName)
        {
            return true;
        }

        public override bool SetWebSettings(ref sPoKeysWebInterface web)
        {
            
            return true;
        }
        public override bool SetWebUserData(ref sPoKeysWebuser user, byte userID)
        {
            return true;
        }
        public override bool AuxilaryBusGetData(ref byte[] dataBytes)
        {
            return true;
        }
        public override bool AuxilaryBusSetData(byte auxilaryBusEnabled, byte moduleID, byte outputID, bool outputState)
        {
            return true;
        }

        public override bool AuxilaryBusSetDataBytes(byte auxilaryBusEnabled, byte data1, byte data2, byte data3, byte data4, byte data5, byte data6, byte data7, byte data8, byte data9, byte data10)
        {
            return true;
        }

        public override bool COM_ExecuteInner(ref sPoKeysDeviceStatus devStat, ePoKeysDLLOperations command)
        {
            return true;
        }

        public override bool COM_GetAllSensorIDs(IntPtr poTLogStruct)
        {
            return true;
        }

        public override bool COM_GetAllSensorValues(IntPtr poTLogStruct)
        {
            return true;
        }

        public override bool COM_GetFailsafeSettings(IntPtr failSafeStruct)
        {
            return true;
        }

        public override bool COM_Options(IntPtr poebpStruct, bool setOptions)
        {
            return true;
        }

        public override bool COM_PE_ClearBuffer()
        {
            return true;
        }

        public override bool COM_PE_FillBuffer(IntPtr PEstruct, IntPtr slotBuffer)
        {
            return true;
        }

        public override bool COM_PE_GetAxesConfiguration(IntPtr PEstruct)
        {
            return true;
        }

        public override bool COM_PE_GetFreeBufferSize(IntPtr PEstruct)
        {
            return true;
        }

        public override bool COM_PE_GetInfo(IntPtr PEstruct)
        {
            return true;
        }

        public override bool COM_PE_GetKeyboardConfiguration(IntPtr PEstruct)
        {
            return true;
        }

        public override bool COM_PE_GetParameters(IntPtr PEstruct)
        {
            return true;
        }

        public override bool COM_PE_GetStatus(IntPtr PEstruct)
        {
            return true;
        }

        public override bool COM_PE_Move(int x, int y, int z, byte mode)
        {
            return true;
        }

        public override bool COM_PE_SetAxesConfiguration(IntPtr PEstruct)
        {
            return true;
        }

        public override bool COM_PE_SetCurrentPosition(IntPtr position)
        {
            return true;
        }

        public override bool COM_PE_SetKeyboardConfiguration(IntPtr PEstruct)
        {
            return true;
        }

        public override bool COM_PE_SetParameters(IntPtr PEstruct)
        {
            return true;
        }

        public override bool COM_PE_SetState(IntPtr PEstruct)
        {
            return true;
        }

        public override bool COM_PE_SetStatus(byte PE_enabled)
        {
            return true;
        }

        public override bool COM_PE_SetStatuswCP(byte PE_enabled, byte chargePumpEnabled)
        {
            return true;
        }

        public override bool COM_PE_StartHoming(byte x, byte y, byte z)
        {
            return true;
        }

        public override bool COM_SetFailsafeSettings(IntPtr failSafeStruct)
        {
            return true;
        }

        /// <summary>
        /// The serial number and checkEthernet are ignored. This overload returns without the 20 ms
        /// delay of the index-based ones.
        /// </summary>
        public override bool ConnectToDevice(int SerialNumber, int checkEthernet)
        {
            return true;
        }

        public override bool GetCosmSettings(ref sPoKeysCosmSettings cosm)
        {
            return true;
        }

        public override bool GetFailsafeSettings(ref sPoKeysFailsafeSettings failsafeStruct)
        {
            // Fresh zero arrays of 7, 10 and 6 bytes replace the caller's arrays, so indexing them
            // cannot hit null. Other fields stay as passed.
            failsafeStruct.bFailSafeIO = new byte[7];
            failsafeStruct.bFailSafePoExtBus = new byte[10];
            failsafeStruct.bFailSafePWM = new byte[6];
            return true;
        }

        public override bool GetInput(byte pinID)
        {
            // Always true for every pin, unlike the two-argument GetInput, which follows the
            // inversion flag.
            return true;
        }

        public override bool GetJoystickMapping(ref byte[] axesMapping, ref byte[] buttonsMapping, ref byte[] HATpins)
        {
            return true;
        }

        public override bool GetNetworkConfiguration2(ref byte DHCPenabled, ref byte[] IPAddress, ref byte[] currentIPaddress, ref byte[] netmask, ref byte[] gatewayIP, ref ushort TCPTimeout)
        {
            return true;
        }

        public override bool GetUserJoystickName(ref string deviceName)
        {
            return true;
        }

        public override bool LCDSetMode(byte mode)
        {
            return true;
        }

        public override bool PE_ClearBuffer()
        {
            return true;
        }

        public override bool PE_FillBuffer(ref sPoKeysPE PEstruct, ref sPoKeysPEbuffer55 slotBuffer)
        {
            return true;
        }

        public override bool PE_FillBufferBurst(ref sPoKeysPE PEstruct, ref sPoKeysPEbuffer55 slotBuffer1, ref sPoKeysPEbuffer55 slotBuffer2, ref sPoKeysPEbuffer55 slotBuffer3, ref sPoKeysPEbuffer55 slotBuffer4)
        {
            return true;
        }

        public override bool PE_GetAxesConfiguration(ref sPoKeysPE PEstruct)
        {
            return true;
        }

        public override bool PE_GetFreeBufferSize(ref sPoKeysPE PEstruct)
        {
            return true;
        }

        public override bool PE_GetInfo(ref sPoKeysPE PEstruct)
        {
            return true;
        }

        public override bool PE_GetKeyboardConfiguration(ref sPoKeysPE PEstruct)
        {
            return true;
        }

        public override bool PE_GetMPGjogStatus(ref sPoKeysPE PEstruct)
        {
            return true;
        }

        public override bool PE_SetAxesConfiguration(ref sPoKeysPE PEstruct)
        {
            return true;
        }

        public override bool PE_SetCurrentPosition(ref s3DPoint position)
        {
            return true;
        }

        public override bool PE_SetKeyboardConfiguration(ref sPoKeysPE PEstruct)
        {
            return true;
        }

        public override bool PE_SetMPGjogStatus(ref sPoKeysPE PEstruct)
        {
            return true;
        }

        public override bool PE_SetStatus(byte PE_enabled)
        {
            return true;
        }

        public override bool PE_SetStatuswCP(byte PE_enabled, byte chargePumpEnabled)
        {
            return true;
        }

        public override bool PE_StartDebug()
        {
            return true;
        }

        public override bool PE_StartHoming(byte x, byte y, byte z)
        {
            return true;
        }

        public override bool SetCosmSettings(ref sPoKeysCosmSettings cosm)
        {
            return true;
        }

        public override bool SetEncoders1_13_RAWValue(ref int[] encoderValue)
        {
            return true;
        }

        public override bool SetEncoders14_25_RAWValue(ref int[] encoderValue)
        {
            return true;
        }

        public override bool SetFailsafeSettings(ref sPoKeysFailsafeSettings failsafeStruct)
        {
            return true;
        }

        public override bool SetJoystickMapping(ref byte[] axesMapping, ref byte[] buttonsMapping, ref byte[] HATpins)
        {
            return true;
        }

        public override bool SetNetworkConfiguration2(ref byte DHCPenabled, ref byte[] IPAddress, ref byte[] netmask, ref byte[] gatewayIP, ref ushort TCPTimeout)
        {
            return true;
        }

        public override bool SetPWMOutputsFast(ref uint[] duty_values)
        {
            return true;
        }

        public override bool SetUserJoystickName(ref string deviceName)
        {
            return true;
        }

        public override bool GetReportsServerSettings(ref sPoKeysReportsServerSettings settings)
        {
            return true;
        }

        public override bool GetAutoSetOutputs(ref byte setting, ref byte[] outputs)
        {
            return true;
        }

        public override bool SetReportsServerSettings(ref sPoKeysReportsServerSettings settings)
        {
            return true;
        }

        public override bool ActivateFastInterface()
        {
            return true;
        }

        public override bool COM_PEv2_Execute(IntPtr PEv2struct, eCOM_PEv2_Operations operation)
        {
            return true;
        }

        public override bool COM_PEv2_GetStatus(IntPtr PEv2struct)
        {
            return true;
        }

        public override bool ConnectToNetworkDeviceUDP(string address)
        {
            return true;
        }

        public override bool GetDebugValues(byte valueIndex, ref int[] value)
        {
            return true;
        }

        public override bool GetDevicePID(ref byte devicePID)
        {
            return true;
        }

        public override bool GetFastUSBEnableStatus(ref bool fastUSBenabled)
        {
            return true;
        }

        public override int GetInputI(byte pinID)
        {
            // Always 0 for every pin.
            return 0;
        }

        public override bool GetLoadStatusEx(ref byte CPUload, ref byte maxCPUload, ref byte minCPUload)
        {
            return true;
        }

        public override bool GetNetworkConfiguration2a(ref byte DHCPenabled, ref byte[] IPAddress, ref byte[] currentIPaddress, ref byte[] netmask, ref byte[] gatewayIP, ref ushort TCPTimeout, ref byte additionalOptions)
        {
            return true;
        }

        public override bool GetTriggeredEventLength(ref byte TriggeredKeyEventLength)
        {
            return true;
        }

        public override bool isDeviceBootloader()
        {
            // Always false, and StartBootLoader does not change it.
            return false;
        }

        public override bool PEv2_GetAxisConfiguration(ref sPoKeysPEv2 PEstruct)
        {
            return true;
        }

        public override bool PEv2_GetStatus(ref sPoKeysPEv2 PEstruct)
        {
            return true;
        }

        public override bool PEv2_Move(ref sPoKeysPEv2 PEstruct)
        {
            return true;
        }

        public override bool PEv2_SetAxisConfiguration(ref sPoKeysPEv2 PEstruct)
        {
            return true;
        }

        public override bool PEv2_SetPositions(ref sPoKeysPEv2 PEstruct)
        {
            return true;
        }

        public override bool PEv2_SetState(ref sPoKeysPEv2 PEstruct)
        {
            return true;
        }

        public override bool PEv2_SetupPulseEngine(ref sPoKeysPEv2 PEstruct)
        {
            return true;
        }

        public override bool PoILGetState(ref sPoILStatus status)
        {
            return true;
        }

        public override bool SetTriggeredEventLength(ref byte TriggeredKeyEventLength)
        {
            return true;
        }

        public override bool COM_PoIL_Execute(IntPtr PoILstruct, eCOM_PoIL_Operations operation)
        {
            return true;
        }

        public override bool CustomUnitGet(ref sPoKeysCustomSensorUnit unit, byte unitID)
        {
            return true;
        }

        public override bool CustomUnitGet(ref sPoKeysCustomSensorUnit[] unitsList, int index, int count)
        {
            return true;
        }

        public override bool CustomUnitSet(ref sPoKeysCustomSensorUnit unit, byte unitID)
        {
            return true;
        }

        public override bool CustomUnitSet(ref sPoKeysCustomSensorUnit[] unitsList, int index, int count)
        {
            return true;
        }

        public override bool DashboardItemGet(ref sPoKeysDashboardItemEx dashItem, byte itemID)
        {
            return true;
        }

        public override bool DashboardItemGet(ref sPoKeysDashboardItemEx[] dashItems, byte itemID, int count)
        {
            return true;
        }

        public override bool DashboardItemSet(ref sPoKeysDashboardItemEx dashItem, byte itemID)
        {
            return true;
        }

        public override bool DashboardItemSet(ref sPoKeysDashboardItemEx[] dashItems, byte itemID, int count)
        {
            return true;
        }

        public override bool EasySensorsSetupGet(ref sPoKeysEasySensor sensor, byte sensorID)
        {
            return true;
        }

        public override bool EasySensorsSetupGet(ref sPoKeysEasySensor[] sensorsList, int index, int count)
        {
            return true;
        }

        public override bool EasySensorsSetupSet(ref sPoKeysEasySensor sensor, byte sensorID)
        {
            return true;
        }

        public override bool EasySensorsSetupSet(ref sPoKeysEasySensor[] sensorsList, int index, int count)
        {
            return true;
        }

        public override bool EasySensorsValueGet(ref sPoKeysEasySensor sensor, byte sensorID)
        {
            return true;
        }

        public override bool EasySensorsValueGet(ref sPoKeysEasySensor[] sensorsList, int index, int count)
        {
            return true;
        }

        public override int GetFWtype()
        {
            // Always 0, matching FWtype in the device data structure.
            return 0;
        }

        public override bool GetUserDeviceNameLong(ref string deviceName)
        {
            // The long name equals GetDeviceName. SetUserDeviceNameLong stores nothing, so this
            // name cannot be changed.
            deviceName = GetDeviceName();
            return true;
        }

        public override bool I2CStartWriteAndRead(byte address, byte lengthWrite, byte lengthRead, byte[] data)
        {
            return true;
        }

        public override bool PEv2_ClearBuffer(ref sPoKeysPEv2 PEstruct)
        {
            return true;
        }

        public override bool PEv2_ExternalOutputsGet(ref sPoKeysPEv2 PEstruct)
        {
            return true;
        }

        public override bool PEv2_ExternalOutputsSet(ref sPoKeysPEv2 PEstruct)
        {
            return true;
        }

        public override bool PEv2_FillBuffer(ref sPoKeysPEv2 PEstruct)
        {
            return true;
        }

        public override bool PEv2_FinishHoming(ref sPoKeysPEv2 PEstruct)
        {
            return true;
        }

        public override bool PEv2_FinishProbing(ref sPoKeysPEv2 PEstruct)
        {
            return true;
        }

        public override bool PEv2_InitSmartExternalBoard(ref byte[] data)
        {
            return true;
        }

        public override bool PEv2_RebootEngine(ref sPoKeysPEv2 PEstruct)
        {
            return true;
        }

        public override bool PEv2_StartHoming(ref sPoKeysPEv2 PEstruct)
        {
            return true;
        }

        public override bool PEv2_StartProbing(ref sPoKeysPEv2 PEstruct)
        {
            return true;
        }

        public override bool PEv2_TransferRAW(ref sPoKeysPEv2 PEstruct, byte dataLen, byte endPart)
        {
            return true;
        }

        public override bool prot1Wire_ScanContinue()
        {
            return true;
        }

        public override bool prot1Wire_ScanStart(byte pinID)
        {
            return true;
        }

        public override bool prot1Wire_ScanStatusGet(ref byte scanResult, ref byte[] foundROM)
        {
            return true;
        }

        public override bool prot1Wire_ScanStop()
        {
            return true;
        }

        public override bool prot1WireStartWriteAndRead(byte pinID, byte WriteCount, byte ReadCount, byte[] data)
        {
            return true;
        }

        public override bool ReadLog(ref ushort[] log, ref int log_cnt)
        {
            // A count of 0 marks no entries as valid. The log array itself is not touched.
            log_cnt = 0;
            return true;
        }

        public override bool SetNetworkConfiguration2a(ref byte DHCPenabled, ref byte[] IPAddress, ref byte[] netmask, ref byte[] gatewayIP, ref ushort TCPTimeout, ref byte additionalOptions)
        {
            return true;
        }

        public override bool SetUserDeviceNameLong(ref string deviceName)
        {
            return true;
        }


        #endregion
    }
}
