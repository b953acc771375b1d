using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.IO;
using System.Net.Sockets;
using System.Net;

namespace PoKeysDevice_DLL
{
    public partial class PoKeysDevice : IPoKeysDevice
    {
        #region get_broadcast_ip
        private bool IsValidIPAddr(string addr)
        {
            const string PATTERN = @"^([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])(\.([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])){3}$";

            System.Text.RegularExpressions.Regex rx = new System.Text.RegularExpressions.Regex(PATTERN);
            bool valid = false;
            if (addr == "") valid = false;
            else valid = rx.IsMatch(addr);
            return valid;
        }
        #endregion

        /// <summary>Calling this procedure will send IP address settings trough broadcast packets. If the device ID is not specified all connected device will change the IP. Should support communicating with multiple devices having the same serial number.</summary>
        /// <returns>Returns false if the IP address format and values are not correct.</returns>
        public virtual bool SetNetworkDeviceIPAddressWithBroadcast(uint deviceSerialNumber, byte[] ip_addr, byte useDHCP)
        {
            MyUdpClient broadcastClient = new MyUdpClient();
            int[] addr = GetBroadcastAddresses();

            AddToLog("SetNetworkDeviceIPAddressWithBroadcast " + deviceSerialNumber + "");

            // Only the length is checked here. Each of the four bytes goes out as given.
            if (ip_addr.Length != 4) return false;

            try
            {
                IPEndPoint broadcastEndpoint;

                byte[] packet = new byte[8];
                packet[0] = 0x20;
                // Only the low 16 bits of the serial are sent, high byte first. For example, 12345
                // (0x3039) goes out as 0x30, 0x39, and higher bits are dropped.
                packet[1] = (byte)((deviceSerialNumber >> 8) & 0xFF);
                packet[2] = (byte)(deviceSerialNumber & 0xFF);
                packet[3] = useDHCP;
                packet[4] = ip_addr[0];
                packet[5] = ip_addr[1];
                packet[6] = ip_addr[2];
                packet[7] = ip_addr[3];

                // The same 8-byte packet goes to every interface's broadcast address, so devices
                // on any attached subnet receive it.
                for (int i = 0; i < addr.Length; i++)
                {
                    long ip = (addr[i] & 0xFFFFFFFFL);
                    broadcastEndpoint = new IPEndPoint(ip, 20055);
                    broadcastClient.Send(packet, 8, broadcastEndpoint);
                    AddToLog("Sending change IP to address " + IPToString(addr[i]));
                }
                // Closing the client is held back 100 ms after the last send.
                Thread.Sleep(100);
                broadcastClient.Close();
                broadcastClient = null;

                AddToLog(" Successful");
            }
            catch (Exception e)
            {
                AddToLog(" ERR: " + e.Message);
            }
            return true;
        }

        /// <summary>Calling this procedure will send IP address settings trough broadcast packets. If the device ID is not specified all connected device will change the IP. Should support communicating with multiple devices having the same serial number.</summary>
        /// <returns>Returns false if the IP address format and values are not correct.</returns>
        public virtual bool SetNetworkDeviceIPAddressWithBroadcast(uint deviceSerialNumber, String ip_address, byte useDHCP)
        {
            MyUdpClient broadcastClient = new MyUdpClient();
            IPEndPoint broadcastEndpoint = new IPEndPoint(IPAddress.Broadcast, 20055);

            AddToLog("SetNetworkDeviceIPAddressWithBroadcast " + deviceSerialNumber + "");

            string[] IPAddrSplit = ip_address.Split('.');
            if (IPAddrSplit.Length != 4) return false;
            byte[] ip_addr = new byte[4];
            try
            {
                for (int i = 0; i < 4; i++)
                {
                    ip_addr[i] = byte.Parse(IPAddrSplit[i].Trim());
                }
            }
            catch { return false; }

            // Sends through the byte-array overload, which broadcasts to every interface and not
            // to the limited broadcast endpoint built above.
            return SetNetworkDeviceIPAddressWithBroadcast(deviceSerialNumber, ip_addr, useDHCP);
        }
        
        private int[] GetBroadcastAddresses()
        {
            #region dll_import_defines
            IntPtr pIPAddrTable;
            int dwSize = 0;

            int retVal = 0;
            // The first call passes no buffer and only fills dwSize with the bytes the table
            // needs. Its return value is not checked.
            GetIpAddrTable(IntPtr.Zero, ref dwSize, false);

            pIPAddrTable = Marshal.AllocHGlobal(dwSize);
            #endregion

            int[] addr = null;

            try
            {
                retVal = GetIpAddrTable(pIPAddrTable, ref dwSize, false);
                if (retVal != 0)
                {
                    throw new System.ComponentModel.Win32Exception(retVal);
                }

                Int32 rowStructSize = Marshal.SizeOf(typeof(MIB_IPADDRROW));
                // The table starts with a 32-bit entry count, and the rows follow straight after
                // it, which is why the first row is 4 bytes in.
                Int32 numEntries = Marshal.ReadInt32(pIPAddrTable);
                Int64 firstItemPtr = (long)pIPAddrTable + 4;

                addr = new int[numEntries];

                for (Int32 i = 0; i < numEntries; i++)
                {
                    IntPtr cur = (IntPtr)(firstItemPtr + i * rowStructSize);
                    MIB_IPADDRROW addrRow = (MIB_IPADDRROW)Marshal.PtrToStructure(cur, typeof(MIB_IPADDRROW));
                    addr[i] = (addrRow._address & addrRow._mask) | (~addrRow._mask);
                }
            }
            finally
            {
                if (pIPAddrTable != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pIPAddrTable);
                }
            }
            return addr;
        }

        private static string IPToString(int ipaddr)
        {        
            // Prints the lowest byte first, so the octets come out in address order for values
            // from the interface table.
            return string.Format("{3}.{2}.{1}.{0}",
                (ipaddr >> 24) & 0xFF,
                 (ipaddr >> 16) & 0xFF,
                 (ipaddr >> 8) & 0xFF,
                 (ipaddr & 0xFF)
                 );
        }

        /// <summary>Initiate the enumeration of the devices connected to the network. Should support multiple devices being entumerated using the same serial number.</summary>
        /// <param name="scanTime">Scanning process will automatically terminate after the time expires.</param>
        /// <param name="blockExecution">When set to true the calling function will be blocked until the specified scan time expires.</param>
        /// <returns>Returns true if call completed successful.</returns>
        public virtual bool StartEthernetDiscovery(int scanTime = 5000, bool blockExecution = false)
        {
            AddToLog("StartEthernetDiscovery");
            // Marks the search as started, and resets the timer and count, before the listener
            // runs. The listening loop checks all three on every pass.
            EthSearchStarted = true;
            EthDetectedDevices = 0;
            EthSearchTimer.Reset();
            EthSearchTimer.Start();
            EthDetectedDevices = 0;
            networkScanningTime = scanTime;

            try
            {
                if (EthDeviceDiscoveryClient != null)
                {
                    EthDeviceDiscoveryClient.Close();
                }
                // Any earlier discovery socket is closed first, so only one socket receives
                // replies and they all land in one result set.
                EthDeviceDiscoveryClient = new MyUdpClient();

                // The discovery request is an empty datagram, so the device reacts to its arrival
                // alone. This one-byte buffer is never sent.
                byte[] message = new byte[1];

                int[] addr = GetBroadcastAddresses();
                if (addr == null)
                {
                    // Falls back to the limited broadcast address when no interface table is
                    // available.
                    EthDeviceDiscoveryEndpoint = new IPEndPoint(IPAddress.Broadcast, 20055);
                    EthDeviceDiscoveryClient.Send(message, 0, EthDeviceDiscoveryEndpoint);
                }
                else
                {
                    for (int i = 0; i < addr.Length; i++)
                    {
                        long ip = (addr[i] & 0xFFFFFFFFL);
                        EthDeviceDiscoveryEndpoint = new IPEndPoint(ip, 20055);
                        EthDeviceDiscoveryClient.Send(message, 0, EthDeviceDiscoveryEndpoint);
                        AddToLog("Sending discovery to address " + IPToString(addr[i]));
                    }
                }
            }
            catch { }

            if (blockExecution == false)
            {
                // Any previous listener is aborted and joined before a new one starts, so two
                // threads never fill the same result arrays.
                if (EthDiscoveryThread != null)
                {
                    EthDiscoveryThread.Abort();
                    EthDiscoveryThread.Join();
                    EthDiscoveryThread = null;
                }
                AddToLog(" Starting listing thread");
                // In progress as soon as this call returns, before the new thread runs.
                EthernetDiscoveryInProgress = true;
                try
                {
                    EthDiscoveryThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.ListEthernetDevices));
                    EthDiscoveryThread.Start();
                }
                catch { }
            }
            else
            {
                // In blocking mode the listener runs on the caller's thread and returns only when
                // the scan time runs out, the search is stopped, or the result arrays are full.
                ListEthernetDevices();
            }
            return true;
        }

        ///<summary>Stops the Ethernet device enumeration if it was started.</summary>
        public virtual bool StopEthernetDiscovery()
        {
            AddToLog("StopEthernetDiscovery called");
            // Clearing EthSearchStarted makes the listening loop exit on its next pass. The abort
            // comes after a 100 ms grace period.
            EthSearchStarted = false;
            EthSearchTimer.Stop();
            EthernetDiscoveryInProgress = false;
            if (EthDiscoveryThread != null)
            {
                Thread.Sleep(100);
                EthDiscoveryThread.Abort();

                EthDiscoveryThread = null;
                AddToLog("Ethernet discovery aborted");
            }

            // Stopping discovery also closes the TCP command connection, if there is one.
            if (EthDeviceCOMClient != null)
            {
                EthDeviceCOMClient.Close();
                EthDeviceCOMClient = null;
                AddToLog("COM client closed");
            }

            return true;
        }

        ///<summary>Reset the results of Ethernet device enumeration.</summary>
        public void ResetEthernetDiscovery()
        {
            StopEthernetDiscovery();
            // The count is the only thing cleared. Old entries stay in the arrays until they are
            // overwritten.
            EthDetectedDevices = 0;
        }

        private void ListEthernetDevices()
        {
            AddToLog(" ListEthernetDevices thread start");
            EthernetDiscoveryInProgress = true;
            // Listening ends at the first of three: the scan time elapses, StopEthernetDiscovery
            // clears the flag, or EthDeviceIP has no free slot left.
            while ((EthSearchTimer.ElapsedMilliseconds < networkScanningTime) && (EthSearchStarted) && (EthDetectedDevices < EthDeviceIP.Length))
            {
                try
                {
                    if (EthDeviceDiscoveryClient != null)
                    {
                        // The socket is polled through Available, so Receive is called only when a
                        // datagram is waiting and never blocks the loop.
                        if (EthDeviceDiscoveryClient.Available > 0)
                        {
                            byte[] recv = EthDeviceDiscoveryClient.Receive(ref EthDeviceDiscoveryEndpoint);
                            // 14-byte reply layout: [0] user ID, [1..2] serial (big-endian),
                            // [3..4] version major.minor, [5..8] device IP, [9] DHCP flag,
                            // [10..13] host IP. For example, 0x30, 0x39 in [1..2] gives serial
                            // 12345.
                            if (recv.Length == 14)
                            {
                                if (bOutputDebugInfo)
                                {
                                    System.Console.WriteLine("User ID: " + recv[0]);
                                    System.Console.WriteLine("Serial: " + (recv[1] * 256 + recv[2]));
                                    System.Console.WriteLine("Version: " + recv[3] + "." + recv[4]);
                                    System.Console.WriteLine("IP: " + recv[5] + "." + recv[6] + "." + recv[7] + "." + recv[8]);
                                    System.Console.WriteLine("DHCP enabled: " + recv[9]);
                                    System.Console.WriteLine("Host IP: " + recv[10] + "." + recv[11] + "." + recv[12] + "." + recv[13]);
                                }
                                AddToLog(" Found device at " + recv[5] + "." + recv[6] + "." + recv[7] + "." + recv[8] + "");

                                EthDeviceIP[EthDetectedDevices] = recv[5] + "." + recv[6] + "." + recv[7] + "." + recv[8];
                                EthDeviceUserID[EthDetectedDevices] = recv[0];
                                EthDeviceSerial[EthDetectedDevices] = (uint)(recv[1] * 256 + recv[2]);
                                EthDeviceVersionMajor[EthDetectedDevices] = recv[3];
                                EthDeviceVersionMinor[EthDetectedDevices] = recv[4];
                                EthDeviceDHCP[EthDetectedDevices] = recv[9];
                                EthDeviceHostIP[EthDetectedDevices] = recv[10] + "." + recv[11] + "." + recv[12] + "." + recv[13];

                                // Every parallel array is written at the same index before the
                                // count is raised, so readers that stop at the count see complete
                                // entries.
                                EthDetectedDevices++;
                            }
                            else if (recv.Length == 19)    //extended announcement response
                            {
                                // BitConverter reads with the machine's byte order, which is
                                // little-endian on Windows.
                                EthDeviceSerial[EthDetectedDevices] = (BitConverter.ToUInt32(recv, 14));

                                if (bOutputDebugInfo == true)
                                {
                                    System.Console.WriteLine("Extended discovery response...");
                                    System.Console.WriteLine("User ID: " + recv[0]);
                                    System.Console.WriteLine("FW type: " + recv[1]);
                                    System.Console.WriteLine("Bootloader: " + recv[2]);
                                    System.Console.WriteLine("Serial: " + EthDeviceSerial[EthDetectedDevices]);
                                    System.Console.WriteLine("Version: " + recv[3] + "." + recv[4]);
                                    System.Console.WriteLine("IP: " + recv[5] + "." + recv[6] + "." + recv[7] + "." + recv[8]);
                                    System.Console.WriteLine("DHCP enabled: " + recv[9]);
                                    System.Console.WriteLine("Host IP: " + recv[10] + "." + recv[11] + "." + recv[12] + "." + recv[13]);
                                    System.Console.WriteLine("Hardware type: " + recv[18]);
                                }
                                AddToLog(" Found device at " + recv[5] + "." + recv[6] + "." + recv[7] + "." + recv[8] + "");

                                EthDeviceIP[EthDetectedDevices] = recv[5] + "." + recv[6] + "." + recv[7] + "." + recv[8];
                                EthDeviceUserID[EthDetectedDevices] = recv[0];
                                EthDeviceVersionMajor[EthDetectedDevices] = recv[3];
                                EthDeviceVersionMinor[EthDetectedDevices] = recv[4];
                                EthDeviceDHCP[EthDetectedDevices] = recv[9];
                                EthDeviceHostIP[EthDetectedDevices] = recv[10] + "." + recv[11] + "." + recv[12] + "." + recv[13];

                                EthDetectedDevices++;
                            }
                        }
                    }
                }
                catch { }
                // Polls every 50 ms.
                Thread.Sleep(50);
            }
            AddToLog(" End of listening");
            // The listener owns the discovery socket and closes it when it exits. A new search
            // creates a fresh one.
            if (EthDeviceDiscoveryClient != null)
            {
                EthDeviceDiscoveryClient.Close();
                EthDeviceDiscoveryClient = null;
            }
            EthernetDiscoveryInProgress = false;
        }

        ///<summary>Returns true if network discovery is still in progress (within the specified timeout).</summary>
        public virtual bool isEthernetDiscoveryInProgress()
        {
            return EthernetDiscoveryInProgress;
        }

        /// <summary>Returns the number of detected PoKeys devices on the network.</summary>
        public virtual int GetNumberOfDetectedNetworkDevices()
        {
            return EthDetectedDevices;
        }

        ///<summary>Returns the the list of IP addresses where the found devices are located.</summary> 
        public virtual string[] GetNetworkDevicesAddressses()
        {
            // Copies only the first EthDetectedDevices entries, so stale entries from an earlier
            // scan beyond the count are not returned.
            string[] EthDeviceIP_local = new string[EthDetectedDevices];
            for (int i = 0; i < EthDetectedDevices; i++)
            {
                EthDeviceIP_local[i] = EthDeviceIP[i];
            }
            return EthDeviceIP_local;
        }

        ///<summary>Returns the host network adapter IP addresses for each discovered device.</summary>
        public virtual string[] GetNetworkDevicesHostIP()
        {
            string[] EthDeviceHostIP_local = new string[EthDetectedDevices];
            for (int i = 0; i < EthDetectedDevices; i++)
            {
                EthDeviceHostIP_local[i] = EthDeviceHostIP[i];
            }
            return EthDeviceHostIP_local;
        }

        ///<summary>Returns the DHCP status of the network adapter for each discovered device.</summary>
        public virtual byte[] GetNetworkDevicesDHCPstatus()
        {
            byte[] EthDeviceDHCP_local = new byte[EthDetectedDevices];
            for (int i = 0; i < EthDetectedDevices; i++)
            {
                EthDeviceDHCP_local[i] = EthDeviceDHCP[i];
            }
            return EthDeviceDHCP_local;
        }

        ///<summary>Returns serial numbers of all discovered devices.</summary>
        public virtual uint[] GetNetworkDeviceSerialNumbers()
        {
            uint[] EthDeviceSerial_local = new uint[EthDetectedDevices];
            for (int i = 0; i < EthDetectedDevices; i++)
            {
                EthDeviceSerial_local[i] = EthDeviceSerial[i];
            }
            return EthDeviceSerial_local;
        }

        ///<summary>Returns the device address for which the device index is provided. Useful for enumerating all the discovered devices in a while loop.</summary>
        public virtual string GetNetworkDeviceAddress(int deviceIndex)
        {
            // The bounds are those of the array, not the detected count. An index past the count
            // returns whatever that slot holds.
            if ((deviceIndex < EthDeviceIP.Length) && (deviceIndex >= 0))
            {
                return EthDeviceIP[deviceIndex];
            }
            else  //device index out of bounds
            {
                return "";
            }
        }

        ///<summary>Returns the host IP address for which discovered device is returned. Useful if the computer has more than 1 network adapters adapter connected to multiple networks. Indexing is used.</summary>
        public virtual string GetNetworkDeviceHostIP(int deviceIndex)
        {
            if ((deviceIndex < EthDeviceHostIP.Length) && (deviceIndex >= 0))
            {
                return EthDeviceHostIP[deviceIndex];
            }
            else  //device index out of bounds
            {
                return "";
            }
        }
        #region connect_probe
        //connection object using BeginConnect
        //normal connect may take 30 seconds or more (even if TCP server is listening)
        //this approach lets us probe the connection

        public virtual bool ConnectToNetworkDevice_Probe(string address)
        {
            // In UDP mode the probe runs synchronously. The completion flag is already set when
            // this returns, and the name query is what proves the device answers.
            if (iUseUDP > 0)
            {
                if (ConnectToNetworkDeviceUDP(address) == false)
                {
                    connectionOK = false;
                    connectionAttemptComplete = true;
                    return false;
                }
                //check connection
                string _device_name = "";
                if (GetUserDeviceName(ref _device_name) == false)
                {
                    connectionOK = false;
                    connectionAttemptComplete = true;
                    DisconnectDevice();
                    // Returns true even when the device did not answer. The result is in
                    // connectionOK, which GetConnectionProbeStatus reports.
                    return true;
                }
                connectionOK = true;
                connectionAttemptComplete = true;
                return true;
            }
            AddToLog("ConnectToNetwork device - probe " + address);

            {
                int port = 20055;
                connectionOK = false;
                connectionAttemptComplete = false;
                // An optional ":port" suffix overrides port 20055. More than one colon, a
                // non-numeric port, 0, or 65536 and above returns false.
                if (address.Contains(':'))
                {
                    string[] addrs = address.Split(':');

                    if (addrs.Length != 2) { return false; }
                    try { port = int.Parse(addrs[1]); }
                    catch { return false; }
                    if ((port == 0) || (port >= 65536)) { return false; }
                    address = addrs[0];
                }
                // IPAddress.Parse accepts only numeric addresses and throws on a host name. The
                // exception is not caught here.
                IPEndPoint ep = new IPEndPoint(IPAddress.Parse(address), port);
                Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Returns at once. The outcome arrives later in ConnectCallback on a thread-pool
                // thread.
                sock.BeginConnect(ep, new AsyncCallback(ConnectCallback), sock);

                return true;
            }
        }

        private void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                //extract the socket from the state object
                //the client is local to the callback, so we can't use class-level variables
                Socket client = (Socket)ar.AsyncState;
                //complete the connection
                client.EndConnect(ar);
                // The socket only tests that the port accepts connections. It is dropped straight
                // away and is separate from the command connection.
                client.Disconnect(false);
                connectionOK = true;
                System.Console.WriteLine("Connection was successful!");
                AddToLog(" Connection established");
            }
            catch (Exception e)
            {
                connectionOK = false;
                System.Console.WriteLine(e.ToString());
                AddToLog(" ERR: " + e.Message);
            }
            // Complete only once connectionOK holds the outcome.
            connectionAttemptComplete = true;
        }

        /// <summary>Call this repeatedly to see if a probe has finished.</summary>
        public virtual bool GetConnectionProbeCompleteStatus()
        {
            return connectionAttemptComplete;
        }

        /// <summary>Call this after GetConnectionProbeCompleteStatus returns true to see if the connection attempt was successful.</summary>
        public virtual bool GetConnectionProbeStatus()
        {
            return connectionOK;
        }
        #endregion
        ///<summary>Connect to a networked device with the specified IP address: e.g. "192.168.1.20".</summary>
        /// <param name="address">Address of the device to which we want to connect to <para>The IP address can also include the port like: "192.168.2.1:20055". If no port is specified the default port is used.</para></param>
        /// <returns>Returns true if the device was connected OR probed successfully. If this call was just a probe, a call to GetConnectionProbeStatus is needed to check if the device is actually responding (this function returns true as soon as the probe was sent).</returns>
        public virtual bool ConnectToNetworkDevice(string address)
        {
            if (iUseUDP > 0)
            {
                return ConnectToNetworkDeviceUDP(address);
            }
            int port = 20055;
            AddToLog("ConnectToNetworkDevice " + address);

            // The connection type is set before the address is parsed, so it changes even when the
            // address is later rejected.
            ConnectionType = ePoKeysDeviceConnectionType.NetworkDevice;

            if (address.Contains(':'))
            {
                string[] addrs = address.Split(':');

                if (addrs.Length != 2) return false;
                try { port = int.Parse(addrs[1]); }
                catch { return false; }
                if ((port == 0) || (port >= 65536))
                {
                    AddToLog(" ERR: Invalid port");
                    return false;
                }

                address = addrs[0];
            }


            // Any existing TCP connection is closed and dropped first. If closing it throws, the
            // method gives up and does not open a new one.
            if (EthDeviceCOMClient != null)
            {
                try
                {
                    if (EthDeviceCOMClient.Connected)
                    {
                        AddToLog(" Initiating close");
                        EthDeviceCOMClient.Close();
                    }
                    EthDeviceCOMClient = null;
                }
                catch
                {
                    AddToLog(" Error while trying to close existing connection");
                    return false;
                }
            }
            try
            {
                EthDeviceCOMClient = new TcpClient();
                AddToLog(" Opening connection");

                IAsyncResult result = EthDeviceCOMClient.BeginConnect(address, port, null, null);

                // Waits at most 1 s for the connect. Success is judged by Connected, not by the
                // wait result.
                result.AsyncWaitHandle.WaitOne(System.TimeSpan.FromSeconds(1));
                if (!EthDeviceCOMClient.Connected)
                {
                    AddToLog(" Connection did not succeed");
                    return false;
                }

                // EndConnect runs only after Connected is true and finishes the async operation.
                // If it throws, the catch below handles it.
                EthDeviceCOMClient.EndConnect(result);

                currentIPaddress = address;
                AddToLog(" OK");

                // Turning off Nagle makes each small request packet go out at once instead of
                // being held for coalescing.
                EthDeviceCOMClient.NoDelay = true;
                // Clears the busy flag so a request cut off by the previous connection does not
                // block the new one.
                CommunicationInProgress = false;
                this.UDPconnection = false;
                Thread.Sleep(10);
                return true;
            }
            catch (Exception e)
            {
                AddToLog(" Error while trying to establish connection " + e.Message);
                return false;
            }
        }

        ///<summary>Connect to a networked device with the specified IP address: e.g. "192.168.1.20".</summary>
        /// <param name="address">Address of the device to which we want to connect to <para>The IP address can also include the port like: "192.168.2.1:20055". If no port is specified the default port is used.</para></param>
        /// <returns>Returns true if the device was connected OR probed successfully. If this call was just a probe, a call to GetConnectionProbeStatus is needed to check if the device is actually responding (this function returns true as soon as the probe was sent).</returns>
        public virtual bool ConnectToNetworkDeviceUDP(string address)
        {
            int port = 20055;
            // Connecting over UDP always selects UDP mode, whatever SetUDPMode set, and fixes the
            // per-attempt timeout at 100 ms.
            this.iUseUDP = 1;
            EthernetRequestTimeout = 100;
            AddToLog("ConnectToNetworkDevice " + address);

            if (address.Contains(':'))
            {
                string[] addrs = address.Split(':');

                if (addrs.Length != 2) return false;
                try { port = int.Parse(addrs[1]); }
                catch { return false; }
                if ((port == 0) || (port >= 65536))
                {
                    AddToLog(" ERR: Invalid port");
                    return false;
                }

                address = addrs[0];
            }
            if (EthDeviceCOMClientUDP != null)
            {
                try
                {
                    EthDeviceCOMClientUDP.Close();
                    EthDeviceCOMClientUDP = null;
                }
                catch
                {
                    AddToLog(" Error while trying to close existing UDP connection");
                    return false;
                }
            }
            try
            {
                EthDeviceCOMClientUDP = new UdpClient();
                AddToLog(" Opening connection");

                // A UDP Connect only fixes the remote endpoint. Nothing is sent, so success here
                // does not mean a device is listening.
                EthDeviceCOMClientUDP.Connect(address, port);

                currentIPaddress = address;
                AddToLog(" OK");

                // Short socket timeouts keep each receive poll inside the request loops brief
                // compared with EthernetRequestTimeout.
                EthDeviceCOMClientUDP.Client.ReceiveTimeout = 10;
                EthDeviceCOMClientUDP.Client.SendTimeout = 10;

                ConnectionType = ePoKeysDeviceConnectionType.NetworkDevice;
                CommunicationInProgress = false;
                this.UDPconnection = true;
                Thread.Sleep(10);
                return true;
            }
            catch (Exception e)
            {
                AddToLog(" Error while trying to establish connection " + e.Message);
                return false;
            }
        }

        ///<summary>Returns the IP address of the device the software is currently connected to.</summary>
        public virtual string GetCurrentIPAddress()
        {
            if (Connected() == true) return currentIPaddress;
            else return "";
        }

        private bool DisconnectNetworkDevice()
        {
            AddToLog("DisconnectNetworkDevice");
            CommunicationInProgress = false;
            try
            {
                // The UDP client is closed only while UDPconnection is set. The TCP client is
                // closed and dropped, as a closed client cannot report its state.
                if ((UDPconnection)&&(EthDeviceCOMClientUDP != null))
                {
                    EthDeviceCOMClientUDP.Close();
                    EthDeviceCOMClientUDP = null;

                    AddToLog("UDP closed");
                }

                if (EthDeviceCOMClient != null)
                {
                    EthDeviceCOMClient.Close();
                    EthDeviceCOMClient = null;
                }
                if (AutoPingThread != null)
                {
                    // The ping thread is joined after the abort, so it has stopped before this
                    // returns.
                    AutoPingThread.Abort();
                    AutoPingThread.Join();
                    AutoPingThread = null;
                    AddToLog("Auto-ping terminated");
                }
            }
            catch { }
            return true;
        }

        ///<summary>Start automatically pinging the connected device. The function is useful if the connection stability has to be monitored. In case the device is not responding to the commands PoKeysDevice library will automatically try to reconnect to the USB device if the USB connection is used. For network connected devices only the connected status will be updated, but reconnection is the task of the software (close and initiate a new connection). In addition to the connected status the input values in the buffer are also automatically refreshed.</summary> 
        public virtual void StartAutoPingingNetworkDevice()
        {
            if (Connected() == false) return;
            AddToLog("Start auto pinging");

            // Only one ping thread runs at a time. A call while it is alive changes nothing.
            if ((AutoPingThread != null) && (AutoPingThread.IsAlive)) return;
            AutoPingcheck = true;
            AutoPingThread = new System.Threading.Thread(AutoPingVoid);
            AutoPingThread.Start();
        }

        /// <summary>Stop automatically pinging the connected device.</summary> 
        public virtual void StopAutoPingingNetworkDevice()
        {
            AddToLog("Stop auto pinging");
            AutoPingcheck = false;
            if (AutoPingThread != null)
            {
                // The thread ends after its current ping, so a request it has started completes
                // and releases the connection.
                AutoPingThread.Join();
                AutoPingThread = null;
            }
        }

        void AutoPingVoid()
        {
            byte cpuLoad = 0;
            // Pings once a second through GetLoadStatus. The thread ends when the device reports
            // disconnected or AutoPingcheck is cleared.
            while ((Connected() == true) && (AutoPingcheck))
            {
                AddToLog("Ping");
                GetLoadStatus(ref cpuLoad);
                Thread.Sleep(1000);
            }
        }

        /// <summary>Sets if the UDP protocol will be used for communication over the network. The communication is not guaranteed and needs special packet sending/receiving handling in the device software. It will only return the data to the request address whereas all other packets will be ignored on the reception side. The program will thus instead of having 2 second timeout register 308 communication attempts before timeout. The list of supported commands is not the same as on TCP protocol. The new protocol may be faster - tested on Linux.</summary>
        /// <param name="mode">0 - use the default TCP protocol, >0 - value of the request timeout. Minimum request timeout value is 10ms (resolution is ~ 5ms) on Windows and minimum request timeout on Linux systems is >2ms)</param>
        public virtual void SetUDPMode(int mode)
        {
            // 0 selects TCP, and any value above 0 selects UDP on the next connect.
            iUseUDP = mode;
        }

        /// <summary>Calculate checksum of the command packet.</summary> 
        public virtual byte CalculateChecksum(ref byte[] packet)
        {
            // Sums bytes 0..6 modulo 256. For example, bytes BB 01 00 00 00 00 05 give 0xC1.
            int checksum = 0;
            for (int i = 0; i < 7; i++)
            {
                checksum += packet[i];
            }
            return (byte)(checksum % 256);
        }

        /// <summary>Calculate checksum of the command packet. Allows adding an offset.</summary> 
        public virtual byte CalculateChecksum(ref byte[] packet, int offset)
        {
            int checksum = 0;
            // The same sum, starting at offset, so the array needs at least offset + 7 bytes.
            for (int i = offset; i < (offset + 7); i++)
            {
                checksum += packet[i];
            }
            return (byte)(checksum % 256);
        }
        
        private bool SendEthRequest(byte type, byte param1, byte param2, byte param3, byte param4, ref byte[] answer)
        {
            Stopwatch stw = new Stopwatch();
            AddToLog("SendEthRequest");
            stw.Start();
            // A second caller gets false at once instead of waiting. Every return path below
            // clears the flag again.
            if (CommunicationInProgress == true) return false;
            CommunicationInProgress = true;
                if (((EthDeviceCOMClient != null) && (EthDeviceCOMClient.Connected == true)) || ((UDPconnection) && (EthDeviceCOMClientUDP != null)))
                {

                    int tryCount = 0;
                    //send network request
                    RequestID++;
                    while (true)
                    {
                        byte[] request_packet = new byte[64];
                        request_packet[0] = 0xBB;
                        request_packet[1] = type;
                        request_packet[2] = param1;
                        request_packet[3] = param2;
                        request_packet[4] = param3;
                        request_packet[5] = param4;
                        request_packet[6] = RequestID;
                        // The checksum covers only header bytes 0..6, so the payload bytes are not
                        // protected by it.
                        request_packet[7] = CalculateChecksum(ref request_packet);

                        SendEthReportEx(ref request_packet);

                        System.Diagnostics.Stopwatch ethRetryTimer = System.Diagnostics.Stopwatch.StartNew();
                        while (ethRetryTimer.ElapsedMilliseconds < EthernetRequestTimeout)
                        {
                            // The reply is read into request_packet, overwriting the request. Each
                            // resend therefore builds the packet again from the parameters.
                            GetEthReportEx(ref request_packet);
                            // A reply counts only if byte 0 is 0xAA and byte 6 echoes this
                            // request's ID. Anything else is skipped while the timeout runs.
                            if (request_packet[0] == 0xAA && request_packet[6] == RequestID)
                            {
                                LastError = 17;
                                break;
                            }
                            else
                            {
                                if (request_packet[0] != 0xAA) LastError = 18;
                                if (request_packet[6] != RequestID) LastError = 19;
                                // A set NapakaPriPrenosu ends the request at once with LastError
                                // 20, with no retry.
                                if (NapakaPriPrenosu == true)
                                {
                                    LastError = 20;
                                    CommunicationInProgress = false;
                                    return false;
                                }
                            }
                        }

                        // Each timeout adds 0x100 to LastError, so the high bits count timeouts on
                        // top of the last code. The check passes on 0, 1, 2 and fails on 3, so a
                        // fourth timed-out send ends the request.
                        if (ethRetryTimer.ElapsedMilliseconds >= EthernetRequestTimeout)
                        {
                            Thread.Sleep(10);
                            LastError += 0x100;

                            if (tryCount++ > 2) { break; }      //retry transmission - if device does not answer we stop trying after 3 try
                            continue;
                        }

                        // The reply must also carry a valid checksum and echo the request type. A
                        // mismatch resends the request and does not keep waiting.
                        if ((request_packet[0] == 0xAA) && ((CalculateChecksum(ref request_packet) == request_packet[7]) && ((request_packet[1] == type) && (request_packet[6] == RequestID))))
                        {
                            // Returns reply bytes 1..6, so answer must hold at least 6 bytes.
                            for (int i = 0; i < 6; i++)
                            {
                                answer[i] = request_packet[1 + i];
                            }

                            lastCommandLatency = (int)stw.ElapsedMilliseconds;
                            CommunicationInProgress = false;
                            return true;
                        }
                        else
                        {
                            LastError = 22;
                            // Timeouts and bad replies share tryCount, so a mix of the two ends
                            // the request sooner than either alone.
                            if (tryCount++ > 3)
                            {
                                break;
                            }
                        }
                    }
                    CommunicationInProgress = false;
                    return false;
                }
                else
                {
                    CommunicationInProgress = false;
                    return false;
                }
        }

        private bool SendEthRequestEx(byte type, byte useExtended, byte data3, byte data4, byte data5, ref byte[] Request, ref byte[] answer)
        {
            Stopwatch stw = Stopwatch.StartNew();
            if (CommunicationInProgress == true) return false;
            CommunicationInProgress = true;
            if (((EthDeviceCOMClient != null) && (EthDeviceCOMClient.Connected == true)) || ((this.UDPconnection == true) && (EthDeviceCOMClientUDP != null)))
            {

                int tryCount = 0;
                int repeatedTransmission = 0;
                //send network request
                RequestID++;
                while (true)
                {
                    byte[] request_packet = new byte[64];
                    request_packet[0] = 0xBB;
                    request_packet[1] = type;
                    request_packet[2] = useExtended;
                    request_packet[3] = data3;
                    request_packet[4] = data4;
                    request_packet[5] = data5;
                    request_packet[6] = RequestID;
                    request_packet[7] = CalculateChecksum(ref request_packet);
                    // The payload copy follows the checksum, and Request must hold at least 56
                    // bytes.
                    for (int i = 8; i < 64; i++)
                    {
                        request_packet[i] = Request[i - 8];
                    }

                    SendEthReportEx(ref request_packet);

                    System.Diagnostics.Stopwatch ethRetryTimer = System.Diagnostics.Stopwatch.StartNew();
                    while (ethRetryTimer.ElapsedMilliseconds < EthernetRequestTimeout)
                    {
                        GetEthReportEx(ref request_packet);
                        if (request_packet[0] == 0xAA && request_packet[6] == RequestID)
                        {
                            LastError = 17;
                            break;
                        }
                        else
                        {
                            if (request_packet[0] != 0xAA) LastError = 18;
                            if (request_packet[6] != RequestID) LastError = 19;
                            if (NapakaPriPrenosu == true)
                            {
                                LastError = 20;
                                CommunicationInProgress = false;
                                return false;
                            }

                            // While waiting, a dropped TCP link ends the request, unless a UDP
                            // client is active.
                            if ((EthDeviceCOMClient == null) || (EthDeviceCOMClient.Connected == false))
                            {
                                if ((this.UDPconnection == false) || (EthDeviceCOMClientUDP == null))
                                {
                                    CommunicationInProgress = false;
                                    return false;
                                }
                            }
                        }
                    }

                    if (ethRetryTimer.ElapsedMilliseconds >= EthernetRequestTimeout)
                    {
                        Thread.Sleep(10);
                        LastError += 0x100;

                        // Timeouts here are counted by repeatedTransmission. The loop breaks on
                        // the fourth timed-out send, as above.
                        tryCount = 0;
                        if (repeatedTransmission++ > 2) { break; }      //retry transmission - if device does not answer we stop trying after 3 try
                        continue;
                    }

                    if ((request_packet[0] == 0xAA) && ((CalculateChecksum(ref request_packet) == request_packet[7]) && ((request_packet[1] == type) && (request_packet[6] == RequestID))))
                    {
                        // Moving average weighted 15/16 to the old value, with integer division.
                        // For example, 16 and 0 give 15.
                        AverageTries = (AverageTries * 15 + tryCount) / 16;

                        lastCommandLatency = (int)stw.ElapsedMilliseconds;
                        // Returns only the payload bytes 8..63, so answer needs 56 bytes.
                        for (int i = 8; i < 64; i++)
                        {
                            answer[i - 8] = request_packet[i];
                        }

                        CommunicationInProgress = false;
                        return true;
                    }
                    else
                    {
                        LastError = 22;
                        if (repeatedTransmission++ > 3)
                        {
                            break;
                        }
                    }
                }
                CommunicationInProgress = false;
                return false;
            }
            else
            {
                CommunicationInProgress = false;
                return false;
            }
        }

        private bool SendEthRequestExFull(byte type, byte useExtended, byte data3, byte data4, byte data5, ref byte[] Request, ref byte[] answer)
        {
            Stopwatch stw = Stopwatch.StartNew();
            if (CommunicationInProgress == true) return false;
            CommunicationInProgress = true;
            if (((EthDeviceCOMClient != null) && (EthDeviceCOMClient.Connected == true)) || ((this.UDPconnection == true) && (EthDeviceCOMClientUDP != null)))
            {

                int tryCount = 0;
                int repeatedTransmission = 0;
                //send network request
                RequestID++;
                while (true)
                {
                    byte[] request_packet = new byte[64];
                    request_packet[0] = 0xBB;
                    request_packet[1] = type;
                    request_packet[2] = useExtended;
                    request_packet[3] = data3;
                    request_packet[4] = data4;
                    request_packet[5] = data5;
                    request_packet[6] = RequestID;
                    request_packet[7] = CalculateChecksum(ref request_packet);
                    for (int i = 8; i < 64; i++)
                    {
                        request_packet[i] = Request[i - 8];
                    }

                    SendEthReportEx(ref request_packet);

                    System.Diagnostics.Stopwatch ethRetryTimer = System.Diagnostics.Stopwatch.StartNew();
                    while (ethRetryTimer.ElapsedMilliseconds < EthernetRequestTimeout)
                    {
                        GetEthReportEx(ref request_packet);
                        if (request_packet[0] == 0xAA && request_packet[6] == RequestID)
                        {
                            LastError = 17;
                            break;
                        }
                        else
                        {
                            // Over UDP, the first non-matching read leaves the wait loop at once.
                            // The check after it then counts this as a bad reply and resends.
                            if (this.UDPconnection == true) break;
                            if (request_packet[0] != 0xAA) LastError = 18;
                            if (request_packet[6] != RequestID) LastError = 19;
                            if (NapakaPriPrenosu == true)
                            {
                                LastError = 20;
                                CommunicationInProgress = false;
                                return false;
                            }
                            if (EthDeviceCOMClient.Connected == false)
                            {
                                CommunicationInProgress = false;
                                return false;
                            }
                        }
                    }

                    if (ethRetryTimer.ElapsedMilliseconds >= EthernetRequestTimeout)
                    {
                        Thread.Sleep(10);
                        LastError += 0x100;

                        tryCount = 0;
                        if (repeatedTransmission++ > 2) { break; }      //retry transmission - if device does not answer we stop trying after 3 try
                        continue;
                    }

                    if ((request_packet[0] == 0xAA) && ((CalculateChecksum(ref request_packet) == request_packet[7]) && ((request_packet[1] == type) && (request_packet[6] == RequestID))))
                    {
                        AverageTries = (AverageTries * 15 + tryCount) / 16;

                        lastCommandLatency = (int)stw.ElapsedMilliseconds;
                        // Returns the whole 64-byte reply, header included, so answer needs 64
                        // bytes.
                        for (int i = 0; i < 64; i++)
                        {
                            answer[i] = request_packet[i];
                        }

                        CommunicationInProgress = false;
                        return true;
                    }
                    else
                    {
                        LastError = 22;
                        if (repeatedTransmission++ > 3)
                        {
                            break;
                        }
                    }
                }
                CommunicationInProgress = false;
                return false;
            }
            else
            {
                CommunicationInProgress = false;
                return false;
            }
        }

        private bool SendEthRequestExFull2(byte type, byte data2, byte data3, byte data4, byte data5, ref byte[] Request, ref byte[] answer)
        {
            Stopwatch stw = Stopwatch.StartNew();
            if (CommunicationInProgress == true) return false;
            CommunicationInProgress = true;
            if (((EthDeviceCOMClient != null) && (EthDeviceCOMClient.Connected == true)) || ((this.UDPconnection == true) && (EthDeviceCOMClientUDP != null)))
            {

                int tryCount = 0;
                int repeatedTransmission = 0;
                //send network request
                RequestID++;
                while (true)
                {
                    byte[] request_packet = new byte[64];
                    request_packet[0] = 0xBB;
                    request_packet[1] = type;
                    request_packet[2] = data2;
                    request_packet[3] = data3;
                    request_packet[4] = data4;
                    request_packet[5] = data5;
                    request_packet[6] = RequestID;
                    request_packet[7] = CalculateChecksum(ref request_packet);
                    // Request is read from index 8, so it must be a full 64-byte buffer. Its first
                    // 8 bytes are ignored in favour of the header built above.
                    Array.Copy(Request, 8, request_packet, 8, 56);
                    SendEthReportEx(ref request_packet);

                    System.Diagnostics.Stopwatch ethRetryTimer = System.Diagnostics.Stopwatch.StartNew();
                    while (ethRetryTimer.ElapsedMilliseconds < EthernetRequestTimeout)
                    {
                        GetEthReportEx(ref request_packet);
                        if (request_packet[0] == 0xAA && request_packet[6] == RequestID)
                        {
                            LastError = 17;
                            break;
                        }
                        else
                        {
                            if (this.UDPconnection == true) break;
                            if (request_packet[0] != 0xAA) LastError = 18;
                            if (request_packet[6] != RequestID) LastError = 19;
                            if (NapakaPriPrenosu == true)
                            {
                                LastError = 20;
                                CommunicationInProgress = false;
                                return false;
                            }
                            if (EthDeviceCOMClient.Connected == false)
                            {
                                CommunicationInProgress = false;
                                return false;
                            }
                        }
                    }

                    if (ethRetryTimer.ElapsedMilliseconds >= EthernetRequestTimeout)
                    {
                        Thread.Sleep(10);
                        LastError += 0x100;

                        tryCount = 0;
                        if (repeatedTransmission++ > 2) { break; }      //retry transmission - if device does not answer we stop trying after 3 try
                        continue;
                    }

                    if ((request_packet[0] == 0xAA) && ((CalculateChecksum(ref request_packet) == request_packet[7]) && ((request_packet[1] == type) && (request_packet[6] == RequestID))))
                    {
                        AverageTries = (AverageTries * 15 + tryCount) / 16;

                        lastCommandLatency = (int)stw.ElapsedMilliseconds;
                        // CopyTo needs answer to hold at least 64 bytes from index 0.
                        request_packet.CopyTo(answer, 0);

                        CommunicationInProgress = false;
                        return true;
                    }
                    else
                    {
                        LastError = 22;
                        if (repeatedTransmission++ > 3)
                        {
                            break;
                        }
                    }
                }
                CommunicationInProgress = false;
                return false;
            }
            else
            {
                CommunicationInProgress = false;
                return false;
            }
        }

        /// <summary>
        /// UDP client that may send to broadcast addresses (discovery and the IP-change packet).
        /// </summary>
        public class MyUdpClient : UdpClient
        {
            public MyUdpClient() : base()
            {
                EnableBroadcast = true;
            }
        }
    }

    /// <summary>
    /// One row of the Windows IP address table filled by GetIpAddrTable (MIB_IPADDRROW, 24 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MIB_IPADDRROW
    {
        public int _address;
        public int _index;
        public int _mask;
        public int _broadcastAddress;
        public int _reassemblySize;
        public ushort _unused1;
        public ushort _type;
    }
}
