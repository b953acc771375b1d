/*
 * Wraps each pulse engine operation as one exchange of 64-byte buffers. A method packs fields from
 * the caller's structure into the request at fixed offsets in BitConverter's byte order. It then
 * sends command 133 with a subcommand from sPEv2CommandType and up to three parameter bytes, and
 * on success unpacks the response into the same structure passed by ref. Fields read after
 * SendRequestEx start at offset 0, while those read after SendRequestExFull start at offset 8,
 * with a few header bytes read at 2 to 4. A failed transfer returns false before any field is
 * decoded, and the raw-transfer methods stream a byte image in 56-byte bit-reversed chunks.
 */
using System;
using System.Text;

namespace PoKeysDevice_DLL
{
    public partial class PoKeysDevice : IPoKeysDevice
    {
	//---------------------------------------------------------------------
    //---------------------------------------------------------------------
    //---------------------------Pulse engine v2---------------------------
    //---------------------------------------------------------------------
    //---------------------------------------------------------------------
	// Setup pulse engine and status.
	public virtual bool PEv2_SetupPulseEngine(ref sPoKeysPEv2 PEstruct)
    {
        // Each method allocates fresh buffers, so any request byte it does not set is sent as
        // zero.
        byte[] request = new byte[64];
        byte[] response = new byte[64];

        // setup output datagram:
        request[0] = PEstruct.PulseEngineEnabled;
        request[1] = PEstruct.ChargePumpEnabled;
        request[2] = PEstruct.PulseGeneratorType;
        request[3] = PEstruct.PulseEngineBufferSize;
        request[4] = PEstruct.EmergencySwitchPolarity;
        request[5] = PEstruct.AxisEnabledStatesMask;

        // The six setup bytes fill request offsets 0 to 5 and the parameter byte is 0; the
        // response is not decoded, so only transfer success comes back.
        bool ret = SendRequestEx(133, (byte)sPEv2CommandType.PEv2CT_SetupPulseEngine, 0x00, 0, 0, ref request, ref response);

		return ret;
    }
    
    public virtual bool PEv2_GetAxisConfiguration(ref sPoKeysPEv2 PEstruct)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];

        // param1 is the axis index, 0 to 7; a higher index returns false without any transfer,
        // which also keeps the per-axis array writes below in range.
        if(PEstruct.param1>=8)
        {
            return false;
        }
        
        // The axis index goes out as the first parameter byte, so the response carries that one
        // axis's settings.
        bool ret = SendRequestEx(133, (byte)sPEv2CommandType.PEv2CT_AxisConfiguration, PEstruct.param1, 0, 0, ref request, ref response);
        if(!ret)        return false;

        // Layout: bytes 0 to 7 are single-byte settings, 8 to 19 three floats, 20 to 27 the two
        // Int32 soft limits, 28 to 29 the jog multiplier and 30 to 35 more single bytes.
        PEstruct.AxesConfig[PEstruct.param1] = response[0];
        PEstruct.AxesSwitchConfig[PEstruct.param1] = response[1];
        PEstruct.PinHomeSwitch[PEstruct.param1] = response[2];
        PEstruct.PinLimitMSwitch[PEstruct.param1] = response[3];
        PEstruct.PinLimitPSwitch[PEstruct.param1] = response[4];
        PEstruct.HomingSpeed[PEstruct.param1] = response[5];
        PEstruct.HomingReturnSpeed[PEstruct.param1] = response[6];
        PEstruct.MPGjogEncoder[PEstruct.param1] = response[7];
        PEstruct.MaxSpeed[PEstruct.param1] = BitConverter.ToSingle(response, 8);
        PEstruct.MaxAcceleration[PEstruct.param1] = BitConverter.ToSingle(response, 12);
        PEstruct.MaxDecceleration[PEstruct.param1] = BitConverter.ToSingle(response, 16);
        PEstruct.SoftLimitMinimum[PEstruct.param1] = BitConverter.ToInt32(response, 20);
        PEstruct.SoftLimitMaximum[PEstruct.param1] = BitConverter.ToInt32(response, 24);
        // Read as Int16 while the setter writes it as UInt16, so negative values survive a round
        // trip: -2 is sent as 0xFFFE and read back as -2.
        PEstruct.MPGjogMultiplier[PEstruct.param1] = BitConverter.ToInt16(response, 28);
        PEstruct.AxisEnableOutputPins[PEstruct.param1] = response[30];
        PEstruct.AxisEnabledInvertMask[PEstruct.param1] = response[31];
        PEstruct.FilterLimitMSwitch[PEstruct.param1] = response[32];
        PEstruct.FilterLimitPSwitch[PEstruct.param1] = response[33];
        PEstruct.FilterHomeSwitch[PEstruct.param1] = response[34];
        PEstruct.HomeAlgorithmSelection[PEstruct.param1] = response[35];
        // Byte 36 is skipped (the setter writes it as reserved zero), so this Int32 spans 37 to
        // 40, the UInt16 divider 41 to 42 and the signal byte sits at 43.
        PEstruct.HomeBackOffConfig[PEstruct.param1] = BitConverter.ToInt32(response, 37);
        PEstruct.MPGjogDivider[PEstruct.param1] = BitConverter.ToUInt16(response, 41);
        PEstruct.AxesSignalConfig[PEstruct.param1] = response[43];

		return ret;
    }       

	
	// Send axis configuration.
	public virtual bool PEv2_SetAxisConfiguration(ref sPoKeysPEv2 PEstruct)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];

        if(PEstruct.param1>=8)
        {
            return false;
        }
        // setup output datagram:
        request[0] = PEstruct.AxesConfig[PEstruct.param1];
        request[1] = PEstruct.AxesSwitchConfig[PEstruct.param1];
        request[2] = PEstruct.PinHomeSwitch[PEstruct.param1];
        request[3] = PEstruct.PinLimitMSwitch[PEstruct.param1];
        request[4] = PEstruct.PinLimitPSwitch[PEstruct.param1];
        request[5] = PEstruct.HomingSpeed[PEstruct.param1];
        request[6] = PEstruct.HomingReturnSpeed[PEstruct.param1];
        request[7] = PEstruct.MPGjogEncoder[PEstruct.param1];

        BitConverter.GetBytes(PEstruct.MaxSpeed[PEstruct.param1]).CopyTo(request, 8);
        BitConverter.GetBytes(PEstruct.MaxAcceleration[PEstruct.param1]).CopyTo(request, 12);
        BitConverter.GetBytes(PEstruct.MaxDecceleration[PEstruct.param1]).CopyTo(request, 16);
        BitConverter.GetBytes(PEstruct.SoftLimitMinimum[PEstruct.param1]).CopyTo(request, 20);
        BitConverter.GetBytes(PEstruct.SoftLimitMaximum[PEstruct.param1]).CopyTo(request, 24);
        // The cast writes the two low bytes of the multiplier at 28 to 29, matching the Int16 the
        // getter reads there.
        BitConverter.GetBytes((UInt16)PEstruct.MPGjogMultiplier[PEstruct.param1]).CopyTo(request, 28);

        request[30] = PEstruct.AxisEnableOutputPins[PEstruct.param1];
        request[31] = PEstruct.AxisEnabledInvertMask[PEstruct.param1];
        request[32] = PEstruct.FilterLimitMSwitch[PEstruct.param1];
        request[33] = PEstruct.FilterLimitPSwitch[PEstruct.param1];
        request[34] = PEstruct.FilterHomeSwitch[PEstruct.param1];
        request[35] = PEstruct.HomeAlgorithmSelection[PEstruct.param1];
        // The buffer is already zero here; the assignment marks byte 36 as unused so the back-off
        // value starts at 37.
        request[36] = 0; //Reserved

        BitConverter.GetBytes(PEstruct.HomeBackOffConfig[PEstruct.param1]).CopyTo(request, 37);
        BitConverter.GetBytes(PEstruct.MPGjogDivider[PEstruct.param1]).CopyTo(request, 41);
        request[43] = PEstruct.AxesSignalConfig[PEstruct.param1];

        // Uses the _Set subcommand with the axis index as parameter; the response is not decoded.
        bool ret = SendRequestEx(133, (byte)sPEv2CommandType.PEv2CT_AxisConfiguration_Set, PEstruct.param1, 0, 0, ref request, ref response);

		return ret;
    } 
    
	
	
	
	public virtual bool PK_PEv2_InternalDriversConfigurationGet(ref sPoKeysPEv2 PEstruct) 
	{
		byte[] request = new byte[64];
        byte[] response = new byte[64];
        
        bool ret = SendRequestEx(133, (byte)sPEv2CommandType.PEv2CT_InternalDriversCurrentConfiguration, 0, 0, 0, ref request, ref response);
        if(!ret)        return false;

        // Four drivers, two bytes each: step setting at the even offset and current at the odd
        // one, so driver 2 uses bytes 4 and 5.
        for(int i=0; i<4; i++)
        {
			PEstruct.InternalDriverStepConfig[i] = response[i*2];
			PEstruct.InternalDriverCurrentConfig[i] = response[i*2 + 1];
		}
        return ret;
	}

	public virtual bool PK_PEv2_InternalDriversConfigurationSet(ref sPoKeysPEv2 PEstruct) 
	{
		byte[] request = new byte[64];
        byte[] response = new byte[64];
	
		// Same interleaved layout as the getter, so values read there can be written back as they
		// are.
		for(int i=0; i<4; i++)
        {
			request[i*2] = PEstruct.InternalDriverStepConfig[i];
			request[i*2 + 1] = PEstruct.InternalDriverCurrentConfig[i];
		}
	
        bool	ret = SendRequestEx(133, (byte)sPEv2CommandType.PEv2CT_InternalDriversCurrentConfiguration_Set, 0, 0, 0, ref request, ref response);
        return ret;
		}
        
    
    
    
    // Set new position setup.
	public virtual bool PEv2_SetPositions(ref sPoKeysPEv2 PEstruct)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];

        // param2 is sent as the parameter byte; a zero value returns success without any transfer.
        if(PEstruct.param2 == 0) return true;

        // setup output datagram:
        for (int i = 0; i < 8; i++)
            BitConverter.GetBytes(PEstruct.PositionSetup[i]).CopyTo(request, 0 + i * 4);

        bool ret = SendRequestEx(133, (byte)sPEv2CommandType.PEv2CT_SetNewPosition, PEstruct.param2, 0, 0, ref request, ref response);

        return ret;
    }

    // Set pulse engine state.
	public virtual bool PEv2_SetState(ref sPoKeysPEv2 PEstruct)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];
        
        // State and limit override go out as the two parameter bytes; the payload stays empty.
        bool ret = SendRequestEx(133, (byte)sPEv2CommandType.PEv2CT_PulseEngineControl, PEstruct.PulseEngineStateSetup, PEstruct.LimitOverrideSetup, 0, ref request, ref response);
        if(!ret) return false;    

        return true;
    }

    
    
    

    // This command executes jog.
	public virtual bool PEv2_Move(ref sPoKeysPEv2 PEstruct)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];
        
        // ToArray writes the reference values from offset 0; param2 goes out as the parameter
        // byte.
        PEstruct.ReferencePositionSpeed.ToArray(ref request, 0);
        
        bool ret = SendRequestEx(133, (byte)sPEv2CommandType.PEv2CT_Move, PEstruct.param2, 0, 0, ref request, ref response);
        if(!ret) return false;    

        return true;
    }
    
    
    /// <summary>
    /// Both arrays need at least eight elements or the loop throws IndexOutOfRangeException;
    /// axesMask is sent as the parameter byte.
    /// </summary>
    public virtual bool PEv2_MovePV(byte axesMask, int[] referencePositions, float[] referenceVelocity)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];

        // setup output datagram:
        for (int i = 0; i < 8; i++)
        {
            // Positions take offsets 0 to 31, four bytes per axis.
            BitConverter.GetBytes(referencePositions[i]).CopyTo(request, 0 + i * 4);
            // Each velocity is multiplied by 65535 and truncated to 16 bits at offsets 32 to 47,
            // so 1.0 becomes 65535 and 0.5 becomes 32767.
            BitConverter.GetBytes((UInt16)(referenceVelocity[i] * UInt16.MaxValue)).CopyTo(request, 32 + i * 2);
        }         
            
        bool ret = SendRequestEx(133, (byte)sPEv2CommandType.PEv2CT_MoveX, axesMask, 0, 0, ref request, ref response);
        if(!ret) return false;             
            

        return true;
    }
    
    
    
    
    
    

    // Get external contact output setup.
	public virtual bool PEv2_ExternalOutputsGet(ref sPoKeysPEv2 PEstruct)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];
        
        // Relay and open-collector states are read from response header bytes 3 and 4; here the
        // fifth argument is 1 while the setter passes 0.
        bool ret = SendRequestExFull(133, (byte)sPEv2CommandType.PEv2CT_ExternalOutputs, 0x00, 0, 1, ref request, ref response);
        if(!ret) return false;

        PEstruct.ExternalRelayOutputs = response[3];
        PEstruct.ExternalOCOutputs = response[4];

        return true;
    }      

    // Set new external contact output setup.
	public virtual bool PEv2_ExternalOutputsSet(ref sPoKeysPEv2 PEstruct)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];

        // Both output bytes are passed as parameter bytes, not in the payload.
        bool ret = SendRequestExFull(133, (byte)sPEv2CommandType.PEv2CT_ExternalOutputs, 
                            PEstruct.ExternalRelayOutputs, PEstruct.ExternalOCOutputs, 0, ref request, ref response);
        
        if (!ret) return false;

        return true;
    } 

    public virtual bool PEv2_AdditionalParametersGet(ref sPoKeysPEv2 PEstruct)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];
        
        // Parameter 0 reads the settings; the emergency pin comes back at offset 8.
        bool ret = SendRequestExFull(133, (byte)sPEv2CommandType.PEv2CT_AdditionalConfiguration, 0x00, 0, 1, ref request, ref response);
        if(!ret) return false;

        PEstruct.EmergencySwitchPin = response[8];

        return true;
    }      

    public virtual bool PEv2_AdditionalParametersSet(ref sPoKeysPEv2 PEstruct)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];
        
        // The setter puts the pin in payload byte 0 and uses parameter 1 instead of 0.
        request[0] = PEstruct.EmergencySwitchPin;
        
        bool ret = SendRequestExFull(133, (byte)sPEv2CommandType.PEv2CT_AdditionalConfiguration, 
                            0x01, 0, 0, ref request, ref response);
        
        if (!ret) return false;

        return true;
    } 
    

    // This command fills pulse engine buffer.
	public virtual bool PEv2_FillBuffer(ref sPoKeysPEv2 PEstruct)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];

        
        // Whatever MotionBuffer holds is sent from offset 0; CopyTo throws if it is longer than
        // the 64-byte request.
        PEstruct.MotionBuffer.CopyTo(request, 0);
        
        bool ret =  SendRequestExFull(133, (byte)sPEv2CommandType.PEv2CT_FillBuffer, 
                            PEstruct.newMotionBufferEntries, (byte)(PEstruct.PulseEngineEnabled&0x0F), 0, ref request, ref response);
        if(!ret) return false;

        // check how many motion buffer entries were accepted:
        PEstruct.motionBufferEntriesAccepted = response[2];
        // decode pulse engine response buffer:
        PEv2_DecodeStatus(ref PEstruct, ref response);

        return true;
    }    

    public virtual bool PEv2_TransferRAW(ref sPoKeysPEv2 PEstruct, byte dataLen, byte endPart)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];

        
        // Data goes in from offset 8, leaving bytes 0 to 7 zero; 8 plus 56 fills the request, and
        // a longer MotionBuffer makes CopyTo throw.
        PEstruct.MotionBuffer.CopyTo(request, 8);
        
        int res = 0;
        // The pre-decrement allows at most four sends: retries goes 4, 3, 2, 1 before the test,
        // and the fourth pass reaching 0 ends the loop.
        int retries = 5;
        while ((res != 0x01) && ((--retries) > 0))
        {
            // dataLen and endPart are sent as parameter bytes; a failed transfer returns false at
            // once rather than being retried.
            bool ret = SendRequestExFull2(133, (byte)sPEv2CommandType.PEv2CT_RawData, 
                                dataLen, endPart, 0, ref request, ref response);
            if (!ret) return false;

            // check the response
            res = response[2];
        }
        
        // Reached zero only when all four attempts ran without response byte 2 equalling 1;
        // success on the fourth try leaves retries at 1 and returns true.
        if (retries <= 0)
            return false;
        
        return true;
    }
    
    
    
    
    
    
    
    
    /// <summary>
    /// Reverses the bit order of every byte in place through a 256-entry lookup table rebuilt on
    /// each call, so 0x01 becomes 0x80 and 0x06 becomes 0x60.
    /// </summary>
    private void InvertBits(ref byte[] data)
    {
        byte[] map = new byte[256];
        for(int i=0; i<256; i++)
        {
            byte b = 0;
            for(int j=0; j<8; j++)
            {
                // Bit j of the index is moved to position 7 - j.
                if((i&(1<<j))>0) b |= (byte)(1<<(7-j));
            }
            map[i] = b;
        }
        
        for(int n=0; n<data.Length; n++)
        {
            data[n] = map[data[n]];
        }
    }
    
    /// <summary>
    /// Sends data to the device in 56-byte chunks through PEv2_TransferRAW, bit-reversing each
    /// chunk first; it stops with false at the first failed chunk.
    /// </summary>
    public virtual bool PEv2_InitSmartExternalBoard(ref byte[] data)
    {
        sPoKeysPEv2 PEstruct = new sPoKeysPEv2();
        // Sized to 56 so one chunk plus the 8 leading zero bytes fills the 64-byte request in
        // PEv2_TransferRAW.
        PEstruct.MotionBuffer = new byte[56];

        // The status read fills PulseEngineState, which gates the whole transfer.
        PEv2_GetStatus(ref PEstruct);
        
        // Any engine state other than 0x6E returns false before any raw data is sent.
        if (PEstruct.PulseEngineState != 0x6E)
            return false;
        
        int len;
        int chunkCounter = 0;
        // For 120 bytes the chunks start at 0, 56 and 112 with lengths 56, 56 and 8.
        for (int i=0; i<data.Length; i += 56)
        {
            // The last chunk is shorter than 56 and is clamped to what remains.
            len = data.Length-i;
            if (len > 56) 
                len = 56;
            
            Array.Copy(data, i, PEstruct.MotionBuffer, 0, len);
            InvertBits(ref PEstruct.MotionBuffer);
            // endPart is 1 only when at most 56 bytes remain, so in the 120-byte example only the
            // chunk at 112 is marked final.
            if (!PEv2_TransferRAW(ref PEstruct, (byte)len, (byte)(((data.Length - i) > 56) ? 0 : 1)))
                return false;
            
            // Progress is printed on every 51st chunk, using integer math: i = 2856 of 10000
            // prints 28%.
            if ((++chunkCounter) > 50)
            {
                chunkCounter = 0;
                Console.WriteLine((100 * i /data.Length).ToString() + "% - " + i.ToString() + " / " + data.Length);
            }
        }
        
        return true;
    }
    
    
    public virtual bool PEv2_SE_GetConfiguration(ref sPoKeys_smartPE smartPEstruct)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];

        // AddToLog records the operation name before the transfer.
        AddToLog("PE_SE_Get_config");
        
        bool ret = SendRequestEx(133, (byte)sPEv2CommandType.PEv2CT_smartPE_getConfig, 0x00, 0, 0, ref request, ref response);
        if(!ret) return false;

        // The 8-byte groups are inferred from adjacent offsets: pulseWidth spans 0 to 7,
        // pulseMultiplication 23 to 30 and tickMultiplication 31 to 38.
        smartPEstruct.config.pulseWidth = new cScalar8byte(response, 0);
        smartPEstruct.config.spindlePWMperiod = BitConverter.ToInt32(response, 8);
        smartPEstruct.config.encoderConfig1 = response[12];
        smartPEstruct.config.encoderConfig2 = response[13];
        smartPEstruct.config.stepPWMperiod = BitConverter.ToUInt16(response, 14);
        smartPEstruct.config.activatedAxesNum = response[16];
        smartPEstruct.config.probeInputConfiguration = response[17];
        smartPEstruct.config.encoderDebounceFilter = response[18];
        smartPEstruct.config.probeDebounceFilter = response[19];
        smartPEstruct.config.stepGPIO = response[20];
        smartPEstruct.config.dirGPIO = response[21];
        smartPEstruct.config.stepPWM = response[22];
        smartPEstruct.config.pulseMultiplication = new cScalar8byte(response, 23);
        smartPEstruct.config.tickMultiplication = new cScalar8byte(response, 31);
        smartPEstruct.config.maxDismatchValue = new cScalar8uword(response, 39);

        return true;
    }
    
    public virtual bool PEv2_SE_SetConfiguration(ref sPoKeys_smartPE smartPEstruct)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];

        AddToLog("PE_SE_Set_config");

        // setup output datagram:
        smartPEstruct.config.pulseWidth.ToArray(ref request, 0);
        BitConverter.GetBytes(smartPEstruct.config.spindlePWMperiod).CopyTo(request, 8);
        request[12] = smartPEstruct.config.encoderConfig1;
        request[13] = smartPEstruct.config.encoderConfig2;
        BitConverter.GetBytes(smartPEstruct.config.stepPWMperiod).CopyTo(request, 14);
        request[16] = smartPEstruct.config.activatedAxesNum;
        request[17] = smartPEstruct.config.probeInputConfiguration;
        request[18] = smartPEstruct.config.encoderDebounceFilter;
        request[19] = smartPEstruct.config.probeDebounceFilter;
        request[20] = smartPEstruct.config.stepGPIO;
        request[21] = smartPEstruct.config.dirGPIO;
        request[22] = smartPEstruct.config.stepPWM;
        smartPEstruct.config.pulseMultiplication.ToArray(ref request, 23);
        smartPEstruct.config.tickMultiplication.ToArray(ref request, 31);
        smartPEstruct.config.maxDismatchValue.ToArray(ref request, 39);
        
        bool ret = SendRequestEx(133, (byte)sPEv2CommandType.PEv2CT_smartPE_setConfig, 0x00, 0, 0, ref request, ref response);
        if(!ret) return false;    

        return true;
    }
    
    
    public virtual bool PEv2_SE_ResetCounters(byte registerMask)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];

        AddToLog("PE_SE_Reset_counters");

        // registerMask is sent as the parameter byte with an empty payload.
        bool ret = SendRequestEx(133, (byte)sPEv2CommandType.PEv2CT_smartPE_resetCounters, registerMask, 0, 0, ref request, ref response);
        if(!ret) return false;    

        return true;
    }
    
    public virtual bool PEv2_SE_GetStatus(ref sPoKeys_smartPE smartPEstruct)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];

        AddToLog("PE_SE_Get_status");

        bool ret = SendRequestEx(133, (byte)sPEv2CommandType.PEv2CT_smartPE_getStatus, 0x00, 0, 0, ref request, ref response);
        if(!ret) return false;

        // Layout: mismatch flags at 0, UInt16 spindle period at 1 to 2, input byte at 3, mismatch
        // group from 4 and position group from 20.
        sPoKeys_smartPEstatus st = smartPEstruct.status;
        st.axisDismatchStatus = response[0];
        st.spindlePeriod = BitConverter.ToUInt16(response, 1);
        st.inputStatus = response[3];
        st.curDismatchValue = new cScalar8word(response, 4);
        st.curPosition = new cScalar8int(response, 20);

        return true;
    }
    
    
    
    public virtual bool PEv2_SE_GetEncoderPosition(ref sPoKeys_smartPE smartPEstruct)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];

        AddToLog("PE_SE_Get_encoder");

        bool ret = SendRequestEx(133, (byte)sPEv2CommandType.PEv2CT_smartPE_getEncoder, 0x00, 0, 0, ref request, ref response);
        if(!ret) return false;
        
        // Only the encoder position group is decoded, starting at offset 0.
        smartPEstruct.status.curEncoderPosition = new cScalar8int(response, 0);
        
        return true;
    }
    
    

    // This command clears pulse engine buffer.
	public virtual bool PEv2_ClearBuffer(ref sPoKeysPEv2 PEstruct)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];
        
        // The local entry counter is cleared before the send, so it is zero even when the transfer
        // fails.
        PEstruct.newMotionBufferEntries = 0;
        bool ret = SendRequestExFull(133, (byte)sPEv2CommandType.PEv2CT_ClearBuffer, 0, 0, 0, ref request, ref response);
        if(!ret) return false;

        return true;
    }
    
    // This command reboots pulse engine.
	public virtual bool PEv2_RebootEngine(ref sPoKeysPEv2 PEstruct)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];
        
        bool ret = SendRequestExFull(133, (byte)sPEv2CommandType.PEv2CT_RebootEngine, 0, 0, 0, ref request, ref response);
        if(!ret) return false;

        return true;
    }
    

    //This command starts homing procedure.
	public virtual bool PEv2_StartHoming(ref sPoKeysPEv2 PEstruct)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];
        
        // Homing offsets fill the payload from offset 0, and the start mask is the parameter byte.
        PEstruct.HomeOffsets.ToArray(ref request, 0);
        
        bool ret = SendRequestExFull(133, (byte)sPEv2CommandType.PEv2CT_StartHoming, 
                            PEstruct.HomingStartMaskSetup, 0, 0, ref request, ref response);
        if(!ret) return false;    

        return true;
    }

    //This command ends homing procedure.
	public virtual bool PEv2_FinishHoming(ref sPoKeysPEv2 PEstruct)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];

        bool ret = SendRequestExFull(133, (byte)sPEv2CommandType.PEv2CT_FinishHoming, 0, 0, 0, ref request, ref response);
        if(!ret) return false;    

        return true;
    }

    public virtual bool PEv2_StartProbing(ref sPoKeysPEv2 PEstruct)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];
        
        // The maximum positions take 0 to 31, so the speed starts at 32, followed by the input at
        // 36 and polarity at 37.
        PEstruct.ProbeMaxPosition.ToArray(ref request, 0);
        BitConverter.GetBytes(PEstruct.ProbeSpeed).CopyTo(request, 32);
        request[36] = PEstruct.ProbeInput;
        request[37] = PEstruct.ProbeInputPolarity;
        
        bool ret = SendRequestExFull(133, (byte)sPEv2CommandType.PEv2CT_StartProbe, 
                            PEstruct.ProbeStartMaskSetup, 0, 0, ref request, ref response);
        if(!ret)        return false;

        return true;
    }

    public virtual bool PEv2_FinishProbing(ref sPoKeysPEv2 PEstruct)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];
        
        bool ret = SendRequestExFull(133, (byte)sPEv2CommandType.PEv2CT_FinishProbe, 0, 0, 0, ref request, ref response);
        if(!ret) return false;

        // The probe position group starts at offset 8 and the probe status byte sits at 40.
        PEstruct.ProbePosition = new cScalar8int(response, 8);
        PEstruct.ProbeStatus = response[40];
        
        return true;
    }    
    
    public virtual bool PEv2_BacklashCompensationSettings_Get(ref sPoKeysPEv2 PEstruct)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];

        AddToLog("PEv2_BacklashCompensationSettings_Get");

        bool ret = SendRequestExFull(133, (byte)sPEv2CommandType.PEv2CT_BacklashCompensationSettings_Get, 0, 0, 0, ref request, ref response);
        if(!ret) return false;

        // Header bytes 3 and 4 carry the enable flag and maximum speed.
        PEstruct.BacklashCompensationEnabled = response[3];
        PEstruct.BacklashMaximumSpeed = response[4];
        for(int i=0; i<8; i++)
        {
            // Each axis has a 4-byte slot from offset 8 holding a 16-bit width and an acceleration
            // byte, plus an Int16 register from offset 40. Axis 1 reads width at 12, acceleration
            // at 14 and register at 42.
            PEstruct.backlashSettings[i].backlashWidth = BitConverter.ToUInt16(response, 8+i*4);
            PEstruct.backlashSettings[i].backlashAcceleration = response[10+i*4];
            PEstruct.backlashSettings[i].backlashRegisterCurrent = BitConverter.ToInt16(response, 40+i*2);
        }
        
        return true;
    }   
    
    public virtual bool PEv2_BacklashCompensationSettings_Set(ref sPoKeysPEv2 PEstruct)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];

        AddToLog("PEv2_BacklashCompensationSettings_Set");

        for(int i=0; i<8; i++)
        {
            // Request slots start at 0, not 8, so axis 1 writes width at 4 and acceleration at 6;
            // enable and maximum speed go as parameter bytes.
            BitConverter.GetBytes(PEstruct.backlashSettings[i].backlashWidth).CopyTo(request, i*4);
            request[2+i*4] = PEstruct.backlashSettings[i].backlashAcceleration;    
        }
        
        bool ret = SendRequestExFull(133, (byte)sPEv2CommandType.PEv2CT_BacklashCompensationSettings_Set, 
                        PEstruct.BacklashCompensationEnabled, PEstruct.BacklashMaximumSpeed, 0, ref request, ref response);
        if(!ret)        return false;


        // The response is decoded exactly as in the getter, so the structure ends up holding the
        // values the device reports after the set.
        PEstruct.BacklashCompensationEnabled = response[3];
        PEstruct.BacklashMaximumSpeed = response[4];
        for(int i=0; i<8; i++)
        {
            PEstruct.backlashSettings[i].backlashWidth = BitConverter.ToUInt16(response, 8+i*4);
            PEstruct.backlashSettings[i].backlashAcceleration = response[10+i*4];
            PEstruct.backlashSettings[i].backlashRegisterCurrent = BitConverter.ToInt16(response, 40+i*2);
        }
        
        return true;
    }       

    public virtual bool PEv2_PoStep_ConfigurationGet(ref sPoKeys_PoStepDriversConfig driversConfig)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];

        AddToLog("PEv2_PoStep_ConfigurationGet");

        bool ret = SendRequestExFull(133, (byte)sPEv2CommandType.PEv2CT_PoStepDrivers_Configuration, 0, 0, 0, ref request, ref response);
        if(!ret) return false;

        // Three bytes per driver from offset 8, so driver 7 uses bytes 29 to 31; the communication
        // enable flag comes from header byte 4.
        for(int i=0; i<8; i++)
        {
            driversConfig.DriverType[i] = response[8+i*3];
            driversConfig.AddressI2C[i] = response[9+i*3];
            driversConfig.UpdateConfig[i] = response[10+i*3];
        }
        driversConfig.EnablePoStepCommunication = response[4];
        
        return true;
    }    

    
    public virtual bool PEv2_PoStep_ConfigurationSet(ref sPoKeys_PoStepDriversConfig driversConfig)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];

        AddToLog("PEv2_PoStep_ConfigurationSet");

        for(int i=0; i<8; i++)
        {
            // Request slots start at 0, and the setter passes parameter 0x10 where the getter
            // passes 0; the enable flag is the second parameter.
            request[0+i*3] = driversConfig.DriverType[i];
            request[1+i*3] = driversConfig.AddressI2C[i];
            request[2+i*3] = driversConfig.UpdateConfig[i];
        }
        
        bool ret = SendRequestExFull(133, (byte)sPEv2CommandType.PEv2CT_PoStepDrivers_Configuration, 
                        0x10, driversConfig.EnablePoStepCommunication, 0, ref request, ref response);
        if(!ret)        return false;

        // The slots are reread from the response, but the enable flag is not.
        for(int i=0; i<8; i++)
        {
            driversConfig.DriverType[i] = response[8+i*3];
            driversConfig.AddressI2C[i] = response[9+i*3];
            driversConfig.UpdateConfig[i] = response[10+i*3];
        }
        
        return true;
    }    

    public virtual bool PEv2_PoStep_StatusGet(ref sPoKeys_PoStepDriversConfig driversConfig)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];

        AddToLog("PEv2_PoStep_StatusGet");

        bool ret = SendRequestExFull(133, (byte)sPEv2CommandType.PEv2CT_PoStepDrivers_State, 0, 0, 0, ref request, ref response);
        if(!ret) return false;

        for(int i=0; i<8; i++)
        {
            // Six status bytes per driver from offset 8, so driver 7 uses bytes 50 to 55.
            driversConfig.SupplyVoltage[i] = response[8+i*6];
            driversConfig.Temperature[i] = response[9+i*6];
            driversConfig.InputStatus[i] = response[10+i*6];
            driversConfig.DriverStatus[i] = response[11+i*6];
            driversConfig.FaultStatus[i] = response[12+i*6];
            driversConfig.UpdateCounter[i] = response[13+i*6];
        }
        return true;
    }   

    public virtual bool PEv2_PoStep_DriverConfigurationGet(ref sPoKeys_PoStepDriversConfig driversConfig)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];

        AddToLog("PEv2_PoStep_DriverConfigurationGet");

        bool ret = SendRequestExFull(133, (byte)sPEv2CommandType.PEv2CT_PoStepDrivers_DriverConfiguration, 0, 0, 0, ref request, ref response);
        if(!ret) return false;

        for(int i=0; i<8; i++)
        {
            // Three UInt16 currents per 6-byte slot, so driver 1 reads them at 14, 16 and 18.
            driversConfig.Current_FS[i] = BitConverter.ToUInt16(response, 8 + i * 6);
            driversConfig.Current_Idle[i] = BitConverter.ToUInt16(response, 10 + i * 6);
            driversConfig.Current_Overheat[i] = BitConverter.ToUInt16(response, 12 + i * 6);
        }
        
        // A second request reuses both buffers after the first response has been decoded; if it
        // fails, the current values are already stored but the mode fields are not.
        ret = SendRequestExFull(133, (byte)sPEv2CommandType.PEv2CT_PoStepDrivers_DriverConfiguration2, 0, 0, 0, ref request, ref response);
        if(!ret) return false;
        for(int i=0; i<8; i++)
        {
            // Mode, step mode and temperature limit take the first three bytes of each 6-byte
            // slot.
            driversConfig.DriverMode[i] = response[8+i*6];
            driversConfig.StepMode[i] = response[9+i*6];
            driversConfig.TemperatureLimit[i] = response[10+i*6];
        }
        
        
        return true;
    }  

    public virtual bool PEv2_PoStep_DriverConfigurationSet(ref sPoKeys_PoStepDriversConfig driversConfig)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];

        AddToLog("PEv2_PoStep_DriverConfigurationSet");

        for(int i=0; i<8; i++)
        {
            // Currents go at i*6, i*6+2 and i*6+4 in the request, 8 bytes earlier than where the
            // response returns them.
            BitConverter.GetBytes(driversConfig.Current_FS[i]).CopyTo(request, i * 6);
            BitConverter.GetBytes(driversConfig.Current_Idle[i]).CopyTo(request, 2 + i * 6);
            BitConverter.GetBytes(driversConfig.Current_Overheat[i]).CopyTo(request, 4 + i * 6);            
        }
        
        bool ret = SendRequestExFull(133, (byte)sPEv2CommandType.PEv2CT_PoStepDrivers_DriverConfiguration, 0x10, 0, 0, ref request, ref response);
        if(!ret) return false;
        
        for(int i=0; i<8; i++)
        {
            driversConfig.Current_FS[i] = BitConverter.ToUInt16(response, 8 + i * 6);
            driversConfig.Current_Idle[i] = BitConverter.ToUInt16(response, 10 + i * 6);
            driversConfig.Current_Overheat[i] = BitConverter.ToUInt16(response, 12 + i * 6);
        }
        
        // The same 48 request bytes are overwritten for the second command; bytes 3 to 5 of each
        // slot are zeroed because they still hold current values from the first request.
        for(int i=0; i<8; i++)
        {
            request[0+i*6] = driversConfig.DriverMode[i];
            request[1+i*6] = driversConfig.StepMode[i];
            request[2+i*6] = driversConfig.TemperatureLimit[i];
            request[3+i*6] = 0;
            request[4+i*6] = 0;
            request[5+i*6] = 0;            
        }
        
        // By this point the current values have already been sent, so a failure here returns false
        // after only part of the configuration was written.
        ret = SendRequestExFull(133, (byte)sPEv2CommandType.PEv2CT_PoStepDrivers_DriverConfiguration2, 0x10, 0, 0, ref request, ref response);
        if(!ret) return false;
        
        
        for(int i=0; i<8; i++)
        {
            driversConfig.DriverMode[i] = response[8+i*6];
            driversConfig.StepMode[i] = response[9+i*6];
            driversConfig.TemperatureLimit[i] = response[10+i*6];
        }
        
        return true;
    }      
    
    public virtual bool PEv2_ThreadingPrepareForTrigger()
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];

        AddToLog("PEv2_ThreadingPrepareForTrigger");

        // Each threading call just sends its subcommand with empty payload and zero parameters,
        // returning only the transfer result.
        bool ret = SendRequestExFull(133, (byte)sPEv2CommandType.PEv2CT_Threading_PrepareForTrigger, 
                        0, 0, 0, ref request, ref response);
        if(!ret)        return false;
        return ret;
    }
        
    public virtual bool PEv2_ThreadingForceTriggerReady()
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];

        AddToLog("PEv2_ThreadingForceTriggerReady");

        bool ret = SendRequestExFull(133, (byte)sPEv2CommandType.PEv2CT_Threading_ForceTriggerReady, 
                        0, 0, 0, ref request, ref response);
        if(!ret) return false;
        return ret;
    }
    
    public virtual bool PEv2_ThreadingTrigger()
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];

        AddToLog("PEv2_ThreadingTrigger");

        bool ret = SendRequestExFull(133, (byte)sPEv2CommandType.PEv2CT_Threading_Trigger, 
                        0, 0, 0, ref request, ref response);
        if(!ret) return false;
        
        return ret;
    }     
    
    public virtual bool PEv2_ThreadingRelease()
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];

        AddToLog("PEv2_ThreadingRelease");

        bool ret = SendRequestExFull(133, (byte)sPEv2CommandType.PEv2CT_Threading_Release, 
                        0, 0, 0, ref request, ref response);
        if(!ret) return false;
        
        return ret;
    }     
    
    public virtual bool PEv2_ThreadingCancel()
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];

        AddToLog("PEv2_ThreadingCancel");

        bool ret = SendRequestExFull(133, (byte)sPEv2CommandType.PEv2CT_Threading_Cancel, 
                        0, 0, 0, ref request, ref response);
        if(!ret) return false;
        
        return ret;
    }     

    
    public virtual bool PEv2_ThreadingStatusGet(ref sPoKeysPEv2 PEstruct)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];

        AddToLog("PEv2_ThreadingStatusGet");

        bool ret = SendRequestExFull(133, (byte)sPEv2CommandType.PEv2CT_Threading_Status, 
                        0, 0, 0, ref request, ref response);
        if(!ret) return false;
        
        // The four trigger flags are read from bytes 8 to 11.
        PEstruct.TriggerPreparing = response[8];
        PEstruct.TriggerPrepared = response[9];
        PEstruct.TriggerPending = response[10];
        PEstruct.TriggerActive = response[11];
        
        // Speed estimate, position error and RPM are 4-byte values at offsets 12, 16 and 20.
        PEstruct.SpindleSpeedEstimate = BitConverter.ToInt32(response, 12);
        PEstruct.SpindlePositionError = BitConverter.ToInt32(response, 16);
        PEstruct.SpindleRPM = BitConverter.ToUInt32(response, 20);
        
        return ret;
    }         
    
    
    
    
    public virtual bool PEv2_EncoderTestModeStatusGet(ref sPoKeysPEv2_EncoderTestData PEstruct)
    {
        byte[] request = new byte[64];
        byte[] response = new byte[64];

        AddToLog("PEv2_EncoderTestModeStatusGet");

        bool ret = SendRequestExFull(133, (byte)sPEv2CommandType.PEv2CT_Encoder_TestStatus, 
                        0, 0, 0, ref request, ref response);
        if(!ret) return false;
        
        // Four Int32 values are read from offsets 8, 12, 16 and 20.
        PEstruct.encoderPosition = BitConverter.ToInt32(response, 8);
        PEstruct.encoderIndexCount = BitConverter.ToInt32(response, 12);
        PEstruct.lastEncoderRotationTicks =BitConverter.ToInt32(response, 16);
        PEstruct.encoderRotationSpeed = BitConverter.ToInt32(response, 20);

        return ret;
    }         
    
    
    /// <summary>
    /// Sends the threading status command and derives a speed from its response; a failed transfer
    /// returns 0, the same value a stopped reading yields.
    /// </summary>
    public virtual double COM_PEv2_GetSpindleRPM(int sensorType)
    {
        byte[] Request = new byte[64];
        byte[] Response = new byte[64];

        AddToLog("PEv2_ThreadingStatusGet");

        bool ret = SendRequestExFull(133, (byte)sPEv2CommandType.PEv2CT_Threading_Status, 0, 0, 0, ref Request, ref Response);
        if (!ret)
            return 0;

        // encTicks comes from offset 12, the same field PEv2_ThreadingStatusGet stores as
        // SpindleSpeedEstimate.
        int encTicks  = BitConverter.ToInt32(Response, 12);
        uint spindlePeriod = BitConverter.ToUInt32(Response, 20);

        double SpindleRPM = 0;
        // A sensorType above 1 returns the raw value from offset 20 unchanged. Otherwise the value
        // is 60 * encTicks / 8192, so 4096 ticks gives 30.0 and -8192 gives -60.0.
        if (sensorType > 1)
            SpindleRPM = spindlePeriod;
        else
            SpindleRPM = (60.0 * encTicks) / 8192.0;

        return SpindleRPM;
    }
    
    
	}
}
