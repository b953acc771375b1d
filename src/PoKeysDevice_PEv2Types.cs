using System;
using System.Runtime.InteropServices;

// Pulse engine v2 definitions file
namespace PoKeysDevice_DLL
{
    // defines Pulse Engine v2 sub-commands (the byte after request 133)
    public enum sPEv2CommandType : byte
    {
        /// <summary>
        /// 0x00 is the status read, which PEv2_GetStatus sends as a literal, and 0x36 is the
        /// threading setup sent as a literal by PEv2_ThreadingSetup. No member below may take either.
        /// Each family starts at its own multiple of 0x10.
        /// </summary>
        PEv2CT_SetupPulseEngine = 0x01,
        /// <summary>
        /// Read with first parameter 0x00, written with 0x01.
        /// </summary>
        PEv2CT_AdditionalConfiguration = 0x02,

        PEv2CT_AxisConfiguration = 0x10,
        PEv2CT_AxisConfiguration_Set = 0x11,
        PEv2CT_InternalDriversCurrentConfiguration = 0x12,
        PEv2CT_InternalDriversCurrentConfiguration_Set = 0x13,
        PEv2CT_BacklashCompensationSettings_Get = 0x14,
        PEv2CT_BacklashCompensationSettings_Set = 0x15,

        PEv2CT_SetNewPosition = 0x20,
        PEv2CT_PulseEngineControl = 0x21,
        PEv2CT_Move = 0x22,
        PEv2CT_MoveX = 0x23,
        /// <summary>
        /// Read and written with the same value; the parameters carry the outputs on a write.
        /// </summary>
        PEv2CT_ExternalOutputs = 0x24,

        /// <summary>
        /// 0x30 to 0x35, followed by the threading setup at 0x36.
        /// </summary>
        PEv2CT_Threading_PrepareForTrigger = 0x30,
        PEv2CT_Threading_ForceTriggerReady = 0x31,
        PEv2CT_Threading_Trigger = 0x32,
        PEv2CT_Threading_Release = 0x33,
        PEv2CT_Threading_Cancel = 0x34,
        PEv2CT_Threading_Status = 0x35,

        PEv2CT_StartHoming = 0x40,
        PEv2CT_FinishHoming = 0x41,
        PEv2CT_StartProbe = 0x42,
        PEv2CT_FinishProbe = 0x43,

        PEv2CT_FillBuffer = 0x50,
        PEv2CT_ClearBuffer = 0x51,
        PEv2CT_RebootEngine = 0x52,
        PEv2CT_RawData = 0x53,

        PEv2CT_smartPE_getConfig = 0x60,
        PEv2CT_smartPE_setConfig = 0x61,
        PEv2CT_smartPE_resetCounters = 0x62,
        PEv2CT_smartPE_getStatus = 0x63,
        PEv2CT_smartPE_getEncoder = 0x64,

        /// <summary>
        /// Each of these is read with first parameter 0x00 and written with 0x10.
        /// </summary>
        PEv2CT_PoStepDrivers_Configuration = 0x70,
        PEv2CT_PoStepDrivers_State = 0x71,
        PEv2CT_PoStepDrivers_DriverConfiguration = 0x72,
        PEv2CT_PoStepDrivers_DriverConfiguration2 = 0x73,

        PEv2CT_Encoder_TestStatus = 0x80
    };

    // defines eight byte values, one per axis
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct cScalar8byte
    {
        /// <summary>
        /// Null in a default value: reads then give 0 and the first write allocates the eight slots.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
        private byte[] values;

        /// <summary>
        /// Reads data[offset] to data[offset + 7].
        /// </summary>
        public cScalar8byte(byte[] data, int offset)
        {
            values = new byte[8];
            Array.Copy(data, offset, values, 0, 8);
        }

        public byte this[int axis]
        {
            get
            {
                return (values == null) ? (byte)0 : values[axis];
            }
            set
            {
                if (values == null) values = new byte[8];
                values[axis] = value;
            }
        }

        /// <summary>
        /// Writes dest[offset] to dest[offset + 7].
        /// </summary>
        public void ToArray(ref byte[] dest, int offset)
        {
            for (int i = 0; i < 8; i++)
                dest[offset + i] = (values == null) ? (byte)0 : values[i];
        }
    };

    // defines eight signed 16-bit values, one per axis
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct cScalar8word
    {
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
        private Int16[] values;

        /// <summary>
        /// Reads 16 bytes from offset, as BitConverter.ToInt16 does.
        /// </summary>
        public cScalar8word(byte[] data, int offset)
        {
            values = new Int16[8];
            for (int i = 0; i < 8; i++)
                values[i] = BitConverter.ToInt16(data, offset + i * 2);
        }

        public Int16 this[int axis]
        {
            get
            {
                return (values == null) ? (Int16)0 : values[axis];
            }
            set
            {
                if (values == null) values = new Int16[8];
                values[axis] = value;
            }
        }
    };

    // defines eight unsigned 16-bit values, one per axis
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct cScalar8uword
    {
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
        private UInt16[] values;

        /// <summary>
        /// Reads 16 bytes from offset, as BitConverter.ToUInt16 does.
        /// </summary>
        public cScalar8uword(byte[] data, int offset)
        {
            values = new UInt16[8];
            for (int i = 0; i < 8; i++)
                values[i] = BitConverter.ToUInt16(data, offset + i * 2);
        }

        public UInt16 this[int axis]
        {
            get
            {
                return (values == null) ? (UInt16)0 : values[axis];
            }
            set
            {
                if (values == null) values = new UInt16[8];
                values[axis] = value;
            }
        }

        /// <summary>
        /// Writes 16 bytes from offset, zeros for a default value.
        /// </summary>
        public void ToArray(ref byte[] dest, int offset)
        {
            for (int i = 0; i < 8; i++)
                BitConverter.GetBytes((values == null) ? (UInt16)0 : values[i]).CopyTo(dest, offset + i * 2);
        }
    };

    // defines eight signed 32-bit values, one per axis
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct cScalar8int
    {
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
        private Int32[] values;

        /// <summary>
        /// Reads 32 bytes from offset, as BitConverter.ToInt32 does.
        /// </summary>
        public cScalar8int(byte[] data, int offset)
        {
            values = new Int32[8];
            for (int i = 0; i < 8; i++)
                values[i] = BitConverter.ToInt32(data, offset + i * 4);
        }

        public Int32 this[int axis]
        {
            get
            {
                return (values == null) ? 0 : values[axis];
            }
            set
            {
                if (values == null) values = new Int32[8];
                values[axis] = value;
            }
        }

        /// <summary>
        /// Writes 32 bytes from offset, zeros for a default value.
        /// </summary>
        public void ToArray(ref byte[] dest, int offset)
        {
            for (int i = 0; i < 8; i++)
                BitConverter.GetBytes((values == null) ? 0 : values[i]).CopyTo(dest, offset + i * 4);
        }
    };

    // defines eight float values, one per axis
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct cScalar8float
    {
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
        private float[] values;

        public float this[int axis]
        {
            get
            {
                return (values == null) ? 0 : values[axis];
            }
            set
            {
                if (values == null) values = new float[8];
                values[axis] = value;
            }
        }
    };

    // defines Pulse engine v2 configuration and status
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sPoKeysPEv2
    {
        /// <summary>
        /// Per-axis values use the cScalar8 types, which work in a new sPoKeysPEv2(). MotionBuffer
        /// and backlashSettings stay null until assigned or filled by Marshal.PtrToStructure, and
        /// must then hold exactly their SizeConst entries.
        /// </summary>
        public sPoKeysPEinfo info;

        // status
        public cScalar8byte axisState;
        public cScalar8int CurrentPosition;
        public cScalar8int PositionSetup;
        public cScalar8int ReferencePositionSpeed;

        // axis configuration, one entry per axis
        public cScalar8byte AxesConfig;
        public cScalar8byte AxesSwitchConfig;
        public cScalar8byte PinHomeSwitch;
        public cScalar8byte PinLimitMSwitch;
        public cScalar8byte PinLimitPSwitch;
        public cScalar8byte HomingSpeed;
        public cScalar8byte HomingReturnSpeed;
        public cScalar8byte MPGjogEncoder;
        public cScalar8float MaxSpeed;
        public cScalar8float MaxAcceleration;
        public cScalar8float MaxDecceleration;
        public cScalar8int SoftLimitMinimum;
        public cScalar8int SoftLimitMaximum;
        public cScalar8word MPGjogMultiplier;
        public cScalar8byte AxisEnableOutputPins;
        public cScalar8byte AxisEnabledInvertMask;
        public cScalar8byte FilterLimitMSwitch;
        public cScalar8byte FilterLimitPSwitch;
        public cScalar8byte FilterHomeSwitch;
        public cScalar8byte HomeAlgorithmSelection;
        public cScalar8int HomeBackOffConfig;
        public cScalar8uword MPGjogDivider;
        public cScalar8byte AxesSignalConfig;

        /// <summary>
        /// Only entries 0-3 are used, one per internal driver.
        /// </summary>
        public cScalar8byte InternalDriverStepConfig;
        public cScalar8byte InternalDriverCurrentConfig;

        // engine status
        public byte PulseEngineEnabled;
        public byte PulseEngineActivated;
        public byte PulseEngineState;
        public byte ChargePumpEnabled;
        public byte PulseGeneratorType;
        public byte LimitStatusP;
        public byte LimitStatusN;
        public byte HomeStatus;
        public byte SoftLimitStatus;
        public byte AxisEnabledStatesMask;
        public byte LimitOverride;
        public byte ErrorInputStatus;
        public byte MiscInputStatus;

        // engine setup
        public byte PulseEngineBufferSize;
        public byte EmergencySwitchPolarity;
        public byte EmergencySwitchPin;

        // state control and outputs
        public byte PulseEngineStateSetup;
        public byte LimitOverrideSetup;
        public byte ExternalRelayOutputs;
        public byte ExternalOCOutputs;

        /// <summary>
        /// 56 bytes: PEv2_TransferRAW copies it to request byte 8, which leaves room for 56.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 56)]
        public byte[] MotionBuffer;
        public byte newMotionBufferEntries;
        public byte motionBufferEntriesAccepted;

        // homing and probing
        public byte HomingStartMaskSetup;
        public cScalar8int HomeOffsets;
        public byte ProbeStartMaskSetup;
        public cScalar8int ProbeMaxPosition;
        public float ProbeSpeed;
        public byte ProbeInput;
        public byte ProbeInputPolarity;
        public cScalar8int ProbePosition;
        public byte ProbeStatus;

        // backlash compensation
        public byte BacklashCompensationEnabled;
        public byte BacklashMaximumSpeed;
        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 8)]
        public sPoKeysPE_BacklashCompensation[] backlashSettings;

        // threading
        public byte TriggerPreparing;
        public byte TriggerPrepared;
        public byte TriggerPending;
        public byte TriggerActive;
        public Int32 SpindleSpeedEstimate;
        public Int32 SpindlePositionError;
        public UInt32 SpindleRPM;

        /// <summary>
        /// param1 selects the axis (0-7) for the axis configuration commands; param2 is an axis
        /// bit mask for PEv2_SetPositions.
        /// </summary>
        public byte param1;
        public byte param2;
    };

    // defines smart pulse engine configuration
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sPoKeys_smartPEconfig
    {
        public cScalar8byte pulseWidth;
        public Int32 spindlePWMperiod;
        public byte encoderConfig1;
        public byte encoderConfig2;
        public UInt16 stepPWMperiod;
        public byte activatedAxesNum;
        public byte probeInputConfiguration;
        public byte encoderDebounceFilter;
        public byte probeDebounceFilter;
        public byte stepGPIO;
        public byte dirGPIO;
        public byte stepPWM;
        public cScalar8byte pulseMultiplication;
        public cScalar8byte tickMultiplication;
        public cScalar8uword maxDismatchValue;
    };

    // defines smart pulse engine status
    public class sPoKeys_smartPEstatus
    {
        /// <summary>
        /// A class, because PEv2_SE_GetStatus fills it through a local copy of the reference.
        /// </summary>
        public byte axisDismatchStatus;
        public UInt16 spindlePeriod;
        public byte inputStatus;
        public cScalar8word curDismatchValue;
        public cScalar8int curPosition;
        public cScalar8int curEncoderPosition;
    };

    // defines smart pulse engine configuration and status
    public class sPoKeys_smartPE
    {
        /// <summary>
        /// status is created with the object, so a new sPoKeys_smartPE() can be passed straight
        /// to the PEv2_SE_ functions.
        /// </summary>
        public sPoKeys_smartPEconfig config;
        public sPoKeys_smartPEstatus status = new sPoKeys_smartPEstatus();
    };

    // defines external stepper driver configuration and state, one entry per driver
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sPoKeys_PoStepDriversConfig
    {
        public byte EnablePoStepCommunication;

        // configuration
        public cScalar8byte DriverType;
        public cScalar8byte AddressI2C;
        public cScalar8byte UpdateConfig;

        // state
        public cScalar8byte SupplyVoltage;
        public cScalar8byte Temperature;
        public cScalar8byte InputStatus;
        public cScalar8byte DriverStatus;
        public cScalar8byte FaultStatus;
        public cScalar8byte UpdateCounter;

        // driver configuration
        public cScalar8uword Current_FS;
        public cScalar8uword Current_Idle;
        public cScalar8uword Current_Overheat;
        public cScalar8byte DriverMode;
        public cScalar8byte StepMode;
        public cScalar8byte TemperatureLimit;
    };

    // defines Pulse Engine v2 encoder test mode data
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sPoKeysPEv2_EncoderTestData
    {
        public Int32 encoderPosition;
        public Int32 encoderIndexCount;
        public Int32 lastEncoderRotationTicks;
        public Int32 encoderRotationSpeed;
    };
};
