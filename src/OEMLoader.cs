namespace PoKeysDevice_DLL
{
    /// <summary>
    /// Loads the OEM customization of the device names. With no customization present, the names
    /// are the device type names the code uses elsewhere.
    /// </summary>
    public class OEMLoader
    {
        /// <summary>
        /// Holds one display name per device type, all filled with defaults at construction.
        /// </summary>
        public class OEMData
        {
            /// <summary>
            /// These first two defaults are fixed strings. Every default below is the name of an
            /// eDeviceTypes member, so renaming a member changes that default name.
            /// </summary>
            public string OEMDeviceName = "PoKeys";
            public string OEMDeviceName55 = "PoKeys55";
            public string OEMDeviceName56U = nameof(eDeviceTypes.PoKeys56U);
            public string OEMDeviceName56E = nameof(eDeviceTypes.PoKeys56E);
            public string OEMDeviceName27U = nameof(eDeviceTypes.PoTLog27U);
            public string OEMDeviceName27E = nameof(eDeviceTypes.PoTLog27E);
            public string OEMDeviceName57U = nameof(eDeviceTypes.PoKeys57U);
            public string OEMDeviceName57E = nameof(eDeviceTypes.PoKeys57E);
            public string OEMDeviceName57Utest = nameof(eDeviceTypes.PoKeys57Utest);
            public string OEMDeviceName57Utest5 = nameof(eDeviceTypes.PoKeys57Utest5x);
            public string OEMDeviceName57CNC = nameof(eDeviceTypes.PoKeys57CNC);
            public string OEMDeviceName57CNCpro4x25 = nameof(eDeviceTypes.PoKeys57CNCpro4x25);
            public string OEMDeviceName57CNCdb25 = nameof(eDeviceTypes.PoKeys57CNCdb25);
            public string OEMDeviceName57Industrial = nameof(eDeviceTypes.PoKeys57Industrial);
            public string OEMDeviceNamePoPLC = nameof(eDeviceTypes.PoPLC);
            public string OEMDeviceNamePoPLC57NG = nameof(eDeviceTypes.PoPLC57NG);
            public string OEMDeviceNameLiniTesterProgrammer = nameof(eDeviceTypes.LiniTesterProgrammer);
            public string OEMDeviceNameLiniTesterCalibrator = nameof(eDeviceTypes.LiniTesterCalibrator);
            public string OEMDeviceNameLiniTesterCalibratorRGB = nameof(eDeviceTypes.LiniTesterCalibratorRGB);
            public string OEMDeviceNameX150224 = nameof(eDeviceTypes.X15_02_24);
            public string OEMDeviceNameZBBridge = nameof(eDeviceTypes.ZBBridge);
            public string OEMDeviceNameSmartLightGateway = nameof(eDeviceTypes.SmartLightGateway);
            public string OEMDeviceNamePoRotator = nameof(eDeviceTypes.PoRotator);
        }

        public void LoadOEM(ref OEMData data)
        {
            // The caller's variable is always replaced by a new instance holding the defaults, so
            // anything in the object passed in is discarded. A null argument is fine, because it
            // is never read.
            data = new OEMData();
        }
    }
}
