using PoKeysDevice_DLL;
using Xunit;

namespace PoKeysDevice_DLL.Tests
{
    public class DeviceInfoTests
    {
        static PoKeysDeviceInfo Entry(byte hwType, bool bootloader, ePoKeysDeviceConnectionType connection)
        {
            var info = new PoKeysDeviceInfo { SerialNumber = 12345, connectionType = connection };
            info.deviceData.HWtype = hwType;
            info.deviceData.DeviceName = "Bench board";
            info.deviceData.DeviceHWName = "PoKeys57U";
            info.deviceData.deviceIsBootloader = bootloader;
            return info;
        }

        [Fact]
        public void ToString_LabelsAnEntryBySerialNameOrRecoveryAndConnection()
        {
            // The three cases: HWtype 0 is labelled by serial; a known type by DeviceName; a
            // bootloader by serial, DeviceHWName and "recovery mode".
            Assert.Equal("SN 12345 [Ethernet]", Entry(0, false, ePoKeysDeviceConnectionType.NetworkDevice).ToString());
            Assert.Equal("Bench board [USB]", Entry(30, false, ePoKeysDeviceConnectionType.USBDevice).ToString());
            Assert.Equal("SN 12345: PoKeys57U - recovery mode [Ethernet]", Entry(30, true, ePoKeysDeviceConnectionType.NetworkDevice).ToString());
        }
    }
}
