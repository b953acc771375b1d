using System;
using PoKeysDevice_DLL;

// Finds the network boards, connects to the first one, shows what it is, drives one output and
// reads the inputs.
class Program
{
    static int Main()
    {
        var device = new PoKeysDevice();

        device.StartEthernetDiscovery(1000, true);
        if (device.GetNumberOfDetectedNetworkDevices() == 0)
        {
            Console.WriteLine("No network board found.");
            return 1;
        }

        string address = device.GetNetworkDevicesAddressses()[0];
        if (!device.ConnectToNetworkDevice(address))
        {
            Console.WriteLine("Could not connect to the board at " + address + ".");
            return 1;
        }

        Console.WriteLine("Connected to " + address);
        Console.WriteLine("Serial:   " + device.GetDeviceSerialNumber());
        Console.WriteLine("Type:     " + device.GetDeviceTypeName());
        Console.WriteLine("Name:     " + device.GetDeviceName());
        Console.WriteLine("Firmware: " + device.GetDeviceFirmwareVersionString());

        // Pin 1 as a digital output (pin function 1), switched on.
        Console.WriteLine("Pin 1 as output: " + device.SetPinData(1, 1));
        Console.WriteLine("Pin 1 on:        " + device.SetOutput(1, true));
        Console.WriteLine("Inputs:   " + device.GetInputStatesAsString(""));

        device.DisconnectDevice();
        return 0;
    }
}
