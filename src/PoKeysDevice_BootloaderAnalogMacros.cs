using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using System.Threading;
using System.Net.Sockets;

namespace PoKeysDevice_DLL
{
	#region PoKeys device class
	/// <summary>
	/// PoKeys device class
	/// </summary>
	public partial class PoKeysDevice : IPoKeysDevice
	{
		///<summary>
		/// Get joystick triggered mapping
		///</summary>
		///<param name="triggeredMappingEnabled">bool[32]: enabled flags for mapping with trigger (enable button or joystick center axes)</param>
		///<param name="axesMapping">byte[6]: mapping for axes</param>
		///<param name="buttonsMappingDown">byte[32]: button mapping for pressed buttons</param>
		///<param name="buttonsMappingUp">byte[32]: button mapping for released buttons</param>
		///<param name="HATpins">byte[4]: pins connected to HAT</param>
		///<returns>operation success</returns>
		virtual public bool GetJoystickTriggeredMapping(ref bool[] triggeredMappingEnabled, 
			ref byte[] axesMapping, ref byte[] buttonsMappingDown, ref byte[] buttonsMappingUp, ref byte[] HATpins)
		{
			byte[] inReport = new byte[64];
			bool result;
			byte[] outReport = new byte[64];
			result = SendRequestEx(96, 1, 0, 0, 0, ref outReport, ref inReport);
			// The reply layout is 6 axis bytes at 0..5, 32 button bytes at 6..37 and 4 HAT bytes
			// at 38..41.
			for (int i = 0; i < 6; i++)
			{
				axesMapping[i] = inReport[i];
			}
			for (int i = 0; i < 32; i++)
			{
				// A value of 255 marks an unmapped button. It is reported as mapping 0 with the
				// trigger disabled, not as 127 plus a flag.
				if (inReport[6 + i] != 255)
				{
					// Bit 7 of each button byte is the trigger-enable flag and the low 7 bits are
					// the button mapping. For example, 0x85 gives button 5 with its trigger
					// enabled.
					buttonsMappingDown[i] = (byte)(inReport[6 + i] & 0x7F);
					triggeredMappingEnabled[i] = (inReport[6 + i] & 0x80) > 0;
				}
				else
				{
					buttonsMappingDown[i] = 0;
					triggeredMappingEnabled[i] = false;
				}
			}
			for (int i = 0; i < 4; i++)
			{
				// The HAT pins must be copied here, before the second request below reuses
				// inReport and overwrites it.
				HATpins[i] = inReport[38 + i];
			}
			// The second request runs only if the first succeeded, because && short-circuits. If
			// the first fails, buttonsMappingUp is filled from the stale first reply.
			result = result && SendRequestEx(97, 1, 0, 0, 0, ref outReport, ref inReport);
			for (int i = 0; i < 32; i++)
			{
				// Released-button mappings are copied raw, with no 255 check and no bit 7 masking,
				// unlike the pressed-button mappings.
				buttonsMappingUp[i] = inReport[6 + i];
			}
			return result;
		}

		///<summary>
		/// Set joystick digital mapping
		///</summary>
		///<param name="mappingLowType">byte[6]: low position mapping key ID</param>
		///<param name="mappingLowKeyCode">byte[6]: low position mapping key code</param>
		///<param name="mappingLowModifier">byte[6]: low position mapping key modifier</param>
		///<param name="mappingLowDelay">byte[6]: low position mapping delay</param>
		///<param name="mappingLowMinRate">byte[6]: low position mapping minimal key pressed time</param>
		///<param name="mappingLowMaxRate">byte[6]: low position mapping maximal key pressed time</param>
		///<param name="mappingHighType">byte[6]: high position mapping key ID</param>
		///<param name="mappingHighKeyCode">byte[6]: high position mapping key code</param>
		///<param name="mappingHighModifier">byte[6]: high position mapping key modifier</param>
		///<param name="mappingHighDelay">byte[6]: high position mapping delay</param>
		///<param name="mappingHighMinRate">byte[6]: high position mapping minimal key pressed time</param>
		///<param name="mappingHighMaxRate">byte[6]: high position mapping maximal key pressed time</param>
		///<param name="LowMargin1">byte[6]: low position end value </param>
		///<param name="LowMargin2">byte[6]: low position start value</param>
		///<param name="HighMargin1">byte[6]: high position start value</param>
		///<param name="HighMargin2">byte[6]: high position end value</param>
		///<returns>operation success</returns>
		virtual public bool SetJoystickDigitalMapping(ref byte[] mappingLowType, ref byte[] mappingLowKeyCode, ref byte[] mappingLowModifier, ref byte[] mappingLowDelay, ref byte[] mappingLowMinRate, ref byte[] mappingLowMaxRate,
			ref byte[] mappingHighType, ref byte[] mappingHighKeyCode, ref byte[] mappingHighModifier, ref byte[] mappingHighDelay, ref byte[] mappingHighMinRate, ref byte[] mappingHighMaxRate,
			ref byte[] LowMargin1, ref byte[] LowMargin2, ref byte[] HighMargin1, ref byte[] HighMargin2)
		{
			byte[] inReport = new byte[64];
			bool result;
			byte[] outReport = new byte[64];
			for (int i = 0; i < 6; i++)
			{
				outReport[i] = mappingLowType[i];
				outReport[6 + i] = mappingLowKeyCode[i];
				outReport[12 + i] = mappingLowModifier[i];
				outReport[18 + i] = mappingLowDelay[i];
				outReport[24 + i] = mappingLowMinRate[i];
				outReport[30 + i] = mappingLowMaxRate[i];
			}
			// outReport is reused across the three pages, and each loop overwrites only the bytes
			// it lays out.
			result = SendRequestEx(106, 10, 0, 0, 0, ref outReport, ref inReport);
			for (int i = 0; i < 6; i++)
			{
				outReport[i] = mappingHighType[i];
				outReport[6 + i] = mappingHighKeyCode[i];
				outReport[12 + i] = mappingHighModifier[i];
				outReport[18 + i] = mappingHighDelay[i];
				outReport[24 + i] = mappingHighMinRate[i];
				outReport[30 + i] = mappingHighMaxRate[i];
			}
			result = result && SendRequestEx(106, 11, 0, 0, 0, ref outReport, ref inReport);
			for (int i = 0; i < 6; i++)
			{
				outReport[i] = LowMargin1[i];
				outReport[6 + i] = LowMargin2[i];
				outReport[12 + i] = HighMargin1[i];
				outReport[18 + i] = HighMargin2[i];
			}
			// Margin bytes go at offsets 0, 6, 12 and 18, six per axis.
			result = result && SendRequestEx(106, 12, 0, 0, 0, ref outReport, ref inReport);
			return result;
		}

		///<summary>
		/// Get triggered joystick mapping
		///</summary>
		///<param name="mappingLowType">byte[6]: low position mapping key ID</param>
		///<param name="mappingLowKeyCode">byte[6]: low position mapping key code</param>
		///<param name="mappingLowModifier">byte[6]: low position mapping key modifier</param>
		///<param name="mappingLowDelay">byte[6]: low position mapping delay</param>
		///<param name="mappingLowMinRate">byte[6]: low position mapping minimal key pressed time</param>
		///<param name="mappingLowMaxRate">byte[6]: low position mapping maximal key pressed time</param>
		///<param name="mappingHighType">byte[6]: high position mapping key ID</param>
		///<param name="mappingHighKeyCode">byte[6]: high position mapping key code</param>
		///<param name="mappingHighModifier">byte[6]: high position mapping key modifier</param>
		///<param name="mappingHighDelay">byte[6]: high position mapping delay</param>
		///<param name="mappingHighMinRate">byte[6]: high position mapping minimal key pressed time</param>
		///<param name="mappingHighMaxRate">byte[6]: high position mapping maximal key pressed time</param>
		///<param name="LowMargin1">byte[6]: low position end value </param>
		///<param name="LowMargin2">byte[6]: low position start value</param>
		///<param name="HighMargin1">byte[6]: high position start value</param>
		///<param name="HighMargin2">byte[6]: high position end value</param>
		///<returns>operation success</returns>
		virtual public bool GetJoystickDigitalMapping(ref byte[] mappingLowType, ref byte[] mappingLowKeyCode, ref byte[] mappingLowModifier, ref byte[] mappingLowDelay, ref byte[] mappingLowMinRate, ref byte[] mappingLowMaxRate,
			ref byte[] mappingHighType, ref byte[] mappingHighKeyCode, ref byte[] mappingHighModifier, ref byte[] mappingHighDelay, ref byte[] mappingHighMinRate, ref byte[] mappingHighMaxRate,
			ref byte[] LowMargin1, ref byte[] LowMargin2, ref byte[] HighMargin1, ref byte[] HighMargin2)
		{
			byte[] inReport = new byte[64];
			bool result;
			byte[] outReport = new byte[64];
			// The three pages 0, 1 and 2 hold the low mapping, the high mapping and the margins.
			// Writing uses pages 10, 11 and 12 with the same layout.
			result = SendRequestEx(106, 0, 0, 0, 0, ref outReport, ref inReport);
			for (int i = 0; i < 6; i++)
			{
				mappingLowType[i] = inReport[i];
				mappingLowKeyCode[i] = inReport[6 + i];
				mappingLowModifier[i] = inReport[12 + i];
				mappingLowDelay[i] = inReport[18 + i];
				mappingLowMinRate[i] = inReport[24 + i];
				mappingLowMaxRate[i] = inReport[30 + i];
			}
			result = result && SendRequestEx(106, 1, 0, 0, 0, ref outReport, ref inReport);
			for (int i = 0; i < 6; i++)
			{
				mappingHighType[i] = inReport[0 + i];
				mappingHighKeyCode[i] = inReport[6 + i];
				mappingHighModifier[i] = inReport[12 + i];
				mappingHighDelay[i] = inReport[18 + i];
				mappingHighMinRate[i] = inReport[24 + i];
				mappingHighMaxRate[i] = inReport[30 + i];
			}
			result = result && SendRequestEx(106, 2, 0, 0, 0, ref outReport, ref inReport);
			for (int i = 0; i < 6; i++)
			{
				LowMargin1[i] = inReport[0 + i];
				LowMargin2[i] = inReport[6 + i];
				HighMargin1[i] = inReport[12 + i];
				HighMargin2[i] = inReport[18 + i];
			}
			return result;
		}

        #region Bootloader commands
        ///<summary>
        /// Start bootloader (PoKeys88)
        ///</summary>
        ///<returns>operation success</returns>
        virtual public bool StartBootLoader()
		{
			byte[] outReport = new byte[64];
			outReport[0] = 0xBB;
			outReport[1] = 0x75;
			outReport[2] = 0x11;
			outReport[3] = 0x55;
			outReport[4] = 0xAA;
			outReport[5] = 0x00;
			// RequestID is incremented before it is stored, so every frame carries a new ID. It
			// wraps from 255 to 0.
			outReport[6] = ++RequestID;
			outReport[7] = 0x00;
			// Byte 7 is zeroed first so the checksum is computed with a known placeholder in that
			// slot, then replaced by the result.
			outReport[7] = CalculateChecksum(ref outReport);
			// Network devices use the Ethernet send path and all other connection types use the
			// USB report path.
			if (ConnectionType == ePoKeysDeviceConnectionType.NetworkDevice) SendEthReportEx(ref outReport);
			else SendReport(ref outReport);
			// No reply is read after the bootloader start frame, so this returns true whether or
			// not the device reacted.
			return true;
		}

		///<summary>
		/// Start a new firmware transfer (PoKeys88)
		///</summary>
		///<param name="version">BYTE: firmware version</param>
		///<param name="eraseOptions">BYTE: Erase memory on restart</param>
		///<param name="dataCRC">BYTE: data CRC</param>
		///<returns>operation success</returns>
		virtual public bool StartNewFirmwareTransfer(byte version, byte eraseOptions, byte dataCRC)
		{
			byte[] inReport = new byte[8];
			bool result;
			result = SendRequest(112, version, eraseOptions, dataCRC, 0, ref inReport);
			return result;
		}

		///<summary>
		/// Stop new firmware transfer (PoKeys88)
		///</summary>
		///<param name="len">int: firmware data length</param>
		///<param name="dataCRC">BYTE: firmware data CRC</param>
		///<returns>operation success</returns>
		virtual public bool StopNewFirmwareTransfer(int len, byte dataCRC)
		{
			byte[] inReport = new byte[8];
			bool result;
			// The length is split into low and high bytes. For example, 1000 is sent as 232, 3.
			// Any bits above 65535 are dropped.
			result = SendRequest(113, (byte)(len % 256), (byte)((len / 256) % 256), dataCRC, 0, ref inReport);
			// Success also requires status byte 1 of the reply to be zero. A transport success
			// with a non-zero status returns false.
			if (inReport[1] == 0) return result;
			return false;
		}

		///<summary>
		/// Retry the last sector (PoKeys88)
		///</summary>
		///<param name="sector">BYTE: Sector number to retry</param>
		///<returns>operation success</returns>
		virtual public bool RetryLastSector(byte sector)
		{
			byte[] inReport = new byte[8];
			bool result;
			result = SendRequest(114, sector, 0, 0, 0, ref inReport);
			// Like the other bootloader replies here, a non-zero byte 1 means the device rejected
			// the request.
			if (inReport[1] == 0) return result;
			return false;
		}

		//Send data packet - new method
		///<summary>
		/// Send a bootloader firmware data packet to device (PoKeys88)
		///</summary>
		///<param name="data1">BYTE: first data byte</param>
		///<param name="data2">BYTE: second data byte</param>
		///<param name="data3">BYTE: third data byte</param>
		///<param name="data4">BYTE: fourth data byte</param>
		///<returns>operation success</returns>
		virtual public bool SendFirmwarePacket(byte data1, byte data2, byte data3, byte data4)
		{
			byte[] inReport = new byte[8];
			bool result;
			result = SendRequest(119, data1, data2, data3, data4, ref inReport);
			return result;
		}
		///<summary>
		/// Unlock firmware update (PoKeys57CNCv3)
		///</summary>
		///<param name="code">features unlocking code</param>
		///<returns>operation success</returns>
		virtual public bool BootloaderUnlockFirmwareUpdate(uint code)
		{
			// Delays are turned on even when the code is rejected.
			USB_enableDelays = true;
			// Only this exact code sets the unlock flag. Any other code leaves the flag as it was
			// and returns false.
			if (code == 0x00628389)
			{
				FirmwareUpdateUnlocked = true;
				return true;
			}
			return false;
		}
		///<summary>
		/// Lock firmware update (PoKeys57CNCv3)
		///</summary>
		///<returns>operation success</returns>
		virtual public bool BootloaderLockFirmwareUpdate()
		{
			// Clearing the flag makes every unlock-guarded bootloader method below return false
			// without sending anything.
			FirmwareUpdateUnlocked = false;
			return true;
		}

		///<summary>
		/// Clear settings - restore factory settings (PoKeys57CNCv3)
		///</summary>
		///<returns>operation success</returns>
		virtual public bool BootloaderClearSettings()
		{
			byte[] inReport = new byte[8];
			bool result;
			result = SendRequest(246, 0, 0, 0, 0, ref inReport);
			return result;
		}

		///<summary>
		/// Send part of the firmware data to the device (PoKeys57CNCv3)
		///</summary>
		///<param name="firmware_data">BYTE[56]: array of firmware data</param>
		///<returns>operation success</returns>
		virtual public bool BootloaderSendFirmwarePart(ref byte[] firmware_data)
		{
			// This method does nothing unless BootloaderUnlockFirmwareUpdate accepted the code
			// first.
			if (!FirmwareUpdateUnlocked) return false;
			bool result;
			byte[] inReport = new byte[64];
			int checksum = 0;
			// The checksum is the sum of the first 56 bytes, of which only the low byte is sent.
			// For example, 56 bytes of 0x10 sum to 896, which is 0x380, so 0x80 is sent.
			// firmware_data must hold at least 56 bytes.
			for (int i = 0; i < 56; i++)
			{
				checksum += firmware_data[i];
			}
			// firmware_data is passed as the outgoing buffer, so the caller's array is the
			// payload.
			result = SendRequestEx(242, 1, (byte)(checksum & 0xFF), 0, 0, ref firmware_data, ref inReport);
			return result;
		}

		///<summary>
		/// Start bootloader aplication (PoKeys57CNCv3)
		///</summary>
		///<returns>operation success</returns>
		virtual public bool BootloaderStartApplication()
		{
			byte[] inReport = new byte[64];
			// Delays are switched off before the start-application frame is sent.
			USB_enableDelays = false;
			inReport[0] = 0xBB;
			inReport[1] = 0xF3;
			inReport[2] = 0x00;
			inReport[3] = 0x00;
			inReport[4] = 0x00;
			inReport[5] = 0x00;
			inReport[6] = ++RequestID;
			inReport[7] = 0x00;
			// The checksum is built the same way as in StartBootLoader: byte 7 is zeroed, then
			// filled with the checksum.
			inReport[7] = CalculateChecksum(ref inReport);
            if (ConnectionType == ePoKeysDeviceConnectionType.NetworkDevice) SendEthReportEx(ref inReport);
            else SendReport(ref inReport);
			// The frame has already been sent whether or not the update is unlocked. The return
			// value reflects only the unlock flag.
			if (!FirmwareUpdateUnlocked) return false;
			return true;
		}

		///<summary>
		/// Clear firmware memory (PoKeys57CNCv3)
		///</summary>
		///<returns>operation success</returns>
		virtual public bool BootloaderClearFirmwareMemory(byte version, byte dataCRC)
		{
			if (!FirmwareUpdateUnlocked) return false;
			byte[] inReport = new byte[8];    // Create a data buffer.
			bool result;
			// Only this call passes the extra argument 500 to SendRequest.
			result = SendRequest(240, 0, 0, dataCRC, 0, ref inReport, 500);
			return result;
		}

		///<summary>
		/// Start boot loader transfer (PoKeys57CNCv3)
		///</summary>
		///<param name="version">BYTE: version number</param>
		///<param name="dataCRC">BYTE: data crc</param>
		///<returns>operation success</returns>
		virtual public bool BootloaderStartFirmwareUpdate(byte version, byte dataCRC)
		{
			if (!FirmwareUpdateUnlocked) return false;
			byte[] inReport = new byte[8];    // Create a data buffer.
			bool result;
			result = SendRequest(241, 0, 0, dataCRC, 0, ref inReport);
			return result;
		}

		///<summary>
		/// Get block checksum (PoKeys57CNCv3)
		///</summary>
		///<param name="checksum">Byte: checksum</param>
		///<returns>operation success</returns>
		virtual public bool BootloaderGetBlockChecksum(ref byte checksum)
		{
			if (!FirmwareUpdateUnlocked) return false;
			byte[] inReport = new byte[8];    // Create a data buffer.
			bool result;
			result = SendRequest(241, 10, 0, 0, 0, ref inReport);
			if (result)
			{
				// Replies to bootloader command 241 carry their status in byte 2, not byte 1, and
				// byte 3 holds the block checksum.
				if (inReport[2] == 0)
				{
					checksum = inReport[3];
					// checksum is written only when both the transport and the status succeed.
					// Otherwise the caller's value is left untouched.
					return true;
				}
				return false;
			}
			return false;
		}

		///<summary>
		/// Approve block (PoKeys57CNCv3)
		///</summary>
		///<returns>operation success</returns>
		virtual public bool BootloaderApproveBlock(byte checksum)
		{
			if (!FirmwareUpdateUnlocked) return false;
			byte[] inReport = new byte[8];    // Create a data buffer.
			bool result;
			// The checksum from BootloaderGetBlockChecksum goes back in byte 2 to confirm the
			// block. A non-zero status byte 2 rejects it.
			result = SendRequest(241, 20, checksum, 0, 0, ref inReport);
			if (result)
			{
				if (inReport[2] == 0)
				{
					return true;
				}
				return false;
			}
			return false;
		}

		///<summary>
		/// Restart block (PoKeys57CNCv3)
		///</summary>
		///<returns>operation success</returns>
		virtual public bool BootloaderRestartBlock()
		{
			if (!FirmwareUpdateUnlocked) return false;
			byte[] inReport = new byte[8];    // Create a data buffer.
			bool result;
			result = SendRequest(241, 30, 0, 0, 0, ref inReport);
			return result;
		}

		///<summary>
		/// Calculate CRC on firmware memory (PoKeys57CNCv3)
		///</summary>
		///<returns>operation success</returns>
		virtual public bool BootloaderCalculateCRC()
		{
			if (!FirmwareUpdateUnlocked) return false;
			byte[] inReport = new byte[8];    // Create a data buffer.
			bool result;
			result = SendRequest(245, 30, 0, 0, 0, ref inReport);
			return result;
		}

		//Send data packet - new method
		///<summary>
		///	Send data packet (PoKeys57CNCv3)
		///</summary>
		///<param name="firmware_data">BYTE[56]: Firmware data</param>
		///<returns>operation success</returns>
		virtual public bool SendExtendedFirmwarePacket(ref byte[] firmware_data)
		{
			bool result;
			byte[] inReport = new byte[64];
			int checksum = 0;
			// This uses the same low-byte sum over 56 bytes as BootloaderSendFirmwarePart, but
			// sends under command 122 and without the unlock check.
			for (int i = 0; i < 56; i++)
			{
				checksum += firmware_data[i];
			}
			result = SendRequestEx(122, 1, (byte)(checksum & 0xFF), 0, 0, ref firmware_data, ref inReport);
			return result;
		}
        #endregion

        #region Bootloader commands (28J60 network module)

        ///<summary>
        /// Start a new bootloader transfer (28J60 network)
        ///</summary>
        ///<param name="version">BYTE: bootloader version</param>
        ///<param name="eraseOptions">BYTE: erase memory on restart options</param>
        ///<param name="dataCRC">BYTE: data crc</param>
        ///<returns>operation success</returns>
        virtual public bool StartNewBootloaderTransfer(byte version, byte eraseOptions, byte dataCRC)
		{
			byte[] inReport = new byte[8];
			bool result;
			result = SendRequest(128, version, eraseOptions, dataCRC, 0, ref inReport);
			return result;
		}

		///<summary>
		/// Finish new bootloader transfer (28J60 network)
		///</summary>
		///<param name="len">int: new bootloader (firmware) data length</param>
		///<param name="dataCRC">BYTE: firmware data crc</param>
		///<returns>operation success</returns>
		virtual public bool FinishNewBootloaderTransfer(int len, byte dataCRC)
		{
			byte[] inReport = new byte[8];
			bool result;
			// The length is packed low byte then high byte, as in StopNewFirmwareTransfer. For
			// example, 300 becomes 44, 1.
			result = SendRequest(129, (byte)(len % 256), (byte)((len / 256) % 256), dataCRC, 0, ref inReport);
			if (inReport[1] == 0) return result;
			return false;
		}

		//Send data packet
		///<summary>
		/// Send bootloader packet (28J60 network)
		///</summary>
		///<param name="data1">BYTE: first data byte</param>
		///<param name="data2">BYTE: second data byte</param>
		///<param name="data3">BYTE: third data byte</param>
		///<param name="data4">BYTE: fourth data byte</param>
		///<returns>operation success</returns>
		virtual public bool SendBootloaderPacket(byte data1, byte data2, byte data3, byte data4)
		{
			byte[] inReport = new byte[8];
			bool result;
			result = SendRequest(135, data1, data2, data3, data4, ref inReport);
			return result;
		}

		//Send data packet - new method
		///<summary>
		/// Send extended bootloader packet (28J60 network)
		///</summary>
		///<param name="firmware_data">BYTE[56]: firmware data packet</param>
		///<returns>operation success</returns>
		virtual public bool SendExtendedBootloaderPacket(ref byte[] firmware_data)
		{
			bool result;
			byte[] inReport = new byte[64];
			int checksum = 0;
			// The checksum rule matches the other extended packets, here under command 138.
			for (int i = 0; i < 56; i++)
			{
				checksum += firmware_data[i];
			}
			result = SendRequestEx(138, 1, (byte)(checksum & 0xFF), 0, 0, ref firmware_data, ref inReport);
			return result;
		}
		#endregion
	 
		#region PoKeys device analog input functions
		///<summary>
		/// Get analog input - 10 bit value
		///</summary>
		///<param name="pinID">BYTE: analog input pin number</param>
		///<param name="inputValue">int: analog input value</param>
		///<returns>operation success</returns>
		virtual public bool GetAnalogInput(byte pinID, ref int inputValue)
		{
			byte[] inReport = new byte[8];
			bool result;
			result = SendRequest(0x35, pinID, 0, 0, 0, ref inReport);
			// The 10-bit reading is big-endian in bytes 3 and 4. For example, 3 and 255 give 1023.
			// It is written even when the request fails.
			inputValue = inReport[3] * 256 + inReport[4];
			if (inReport[1] == 0) return result;
			return false;
		}

		///<summary>
		/// Get maximal available input analog value
		///</summary>
		///<returns>max analog input value</returns>
		virtual public int GetAnalogValueMax()
		{
			// Device types below 10 report a 1024 range and all others 4096. Callers scale
			// readings against this value.
			if (GetDeviceType() < 10) return 1024;
			else return 4096;
		}

		///<summary>
		/// Get all analog inputs 10 bit values
		///</summary>
		///<param name="values">Int[7]: array of values length</param>
		///<returns>operation success</returns>
		virtual public bool GetAllAnalogInputs(ref int[] values)
		{
			// At least 7 entries are required. Every entry of a longer array is also filled, two
			// bytes each from the reply.
			if (values.Length < 7) return false;
			byte[] inReport = new byte[64];
			bool result;
			byte[] outReport = new byte[64];
			result = SendRequestEx(58, 1, 0, 0, 0, ref outReport, ref inReport);
			for (int i = 0; i < values.Length; i++)
			{
				// Each value is big-endian. For example, bytes 0x0F and 0xFF give 4095.
				values[i] = (256 * inReport[i * 2]) + inReport[i * 2 + 1];
			}
			return result;
		}

		///<summary>
		/// Get analog input 8 bit value
		///</summary>
		///<param name="pinID">BYTE: pin number</param>
		///<param name="inputValue">BYTE: input value</param>
		///<returns>operation success</returns>
		virtual public bool GetAnalogInput(byte pinID, ref byte inputValue)
		{
			byte[] inReport = new byte[8];
			bool result;
			result = SendRequest(0x35, pinID, 0, 0, 0, ref inReport);
			// The same request returns an 8-bit reading in byte 2, separate from the 10-bit pair
			// in bytes 3 and 4.
			inputValue = inReport[2];
			if (inReport[1] == 0) return result;
			return false;
		}

		///<summary>
		/// Get analog input RC filter value
		///</summary>
		///<param name="filter">int: filer value in us</param>
		///<returns>operation success</returns>
		virtual public bool GetAnalogRCFilterValue(ref uint filter)
		{
			byte[] inReport = new byte[8];
			bool result;
			result = SendRequest(0x38, 0, 0, 0, 0, ref inReport);
			// The filter value is little-endian across bytes 1..4. For example, bytes 0x10, 0x27,
			// 0, 0 give 10000.
			uint value = inReport[1];
			value += ((uint)inReport[2]) << 8;
			value += ((uint)inReport[3]) << 16;
			value += ((uint)inReport[4]) << 24;
			filter = value;
			return result;
		}

		///<summary>
		/// Set analog input RC filter value
		///</summary>
		///<param name="filter">Int: filter value in us</param>
		///<returns>operation success</returns>
		virtual public bool SetAnalogRCFilterValue(uint filter)
		{
			byte[] inReport = new byte[8];
			bool result;
			// The filter value is sent little-endian, the reverse of the read in
			// GetAnalogRCFilterValue.
			result = SendRequest(0x39, (byte)(filter & 0xFF), (byte)((filter >> 8) & 0xFF), (byte)((filter >> 16) & 0xFF), (byte)((filter >> 24) & 0xFF), ref inReport);
			return result;
		}

		///<summary>
		/// Set analog output value as 8 bit value
		///</summary>
		///<param name="pinID">BYTE: pin number</param>
		///<param name="value">BYTE: value for PWM output</param>
		///<returns>operation success</returns>
		virtual public bool SetAnalogOutputValue(byte pinID, byte value)
		{
			byte[] inReport = new byte[8];
			bool result;
			result = SendRequest(65, pinID, value, 0, 0, ref inReport);
			if (inReport[1] == 0) return result;
			return false;
		}

		///<summary>
		/// Set analog output value as 10 bit value 
		///</summary>
		///<param name="pinID">BYTE: pin number</param>
		///<param name="value">int: 10 bit value to PWM output</param>
		///<returns>operation success</returns>
		virtual public bool SetAnalogOutputValue(byte pinID, int value)
		{
			byte[] inReport = new byte[8];
			bool result;
			// The top 8 bits of the 10-bit value go in one byte and the low 2 bits go in bits 7..6
			// of the next. For example, 1023 gives 255 and 192, and 513 gives 128 and 64.
			int higher = value / 4;
			int lower = (value % 4) << 6;
			result = SendRequest(65, pinID, (byte)higher, (byte)lower, 0, ref inReport);
			// Reply status byte 1 must be zero for success.
			if (inReport[1] == 0) return result;
			return false;
		}
		#endregion

		#region PoKeys device IO functions
		///<summary>
		/// Block get input 32 bit (1)
		///</summary>
		///<param name="inputState">Bool[32]: input state</param>
		///<returns>operation success</returns>
		virtual public bool BlockGetInput1(ref bool[] inputState)
		{
			byte[] inReport = new byte[8];
			if (inputState.Length < 32) return false;
			bool result;
			result = SendRequest(49, 0, 0, 0, 0, ref inReport);
			for (int i = 1; i < 5; i++)
			{
				for (int j = 0; j < 8; j++)
				{
					// Reply bytes 1..4 each hold 8 pins, least significant bit first, so byte 1
					// bit 0 is input 0 and byte 4 bit 7 is input 31.
					inputState[(i - 1) * 8 + j] = (inReport[i] & (1 << j)) > 0;
				}
			}
			return result;
		}

		///<summary>
		/// Block get input 23 bit (2)
		///</summary>
		///<param name="inputState">bool[23]: input state</param>
		///<returns>operation success</returns>
		virtual public bool BlockGetInput2(ref bool[] inputState)
		{
			byte[] inReport = new byte[8];
			if (inputState.Length < 23) return false;
			bool result;
			result = SendRequest(50, 0, 0, 0, 0, ref inReport);
			for (int i = 1; i < 4; i++)
			{
				for (int j = 0; j < 8; j++)
				{
					// The third byte carries only 7 pins, giving 8 + 8 + 7 = 23 inputs.
					if (i == 3 && j >= 7) break;
					inputState[(i - 1) * 8 + j] = (inReport[i] & (1 << j)) > 0;
				}
			}
			return result;
		}

		///<summary>
		/// Get input 55 bit - all inputs (1)+(2)
		///</summary>
		///<param name="inputState">bool[55]: input state</param>
		///<returns>operation success</returns>
		virtual public bool BlockGetInputAll55(ref bool[] inputState)
		{
			byte[] inReport = new byte[8];
			if (inputState.Length < 55) return false;
			bool result;
			// The first block fills indices 0..31 and the second block fills 32..54.
			result = SendRequest(49, 0, 0, 0, 0, ref inReport);
			for (int i = 1; i < 5; i++)
			{
				for (int j = 0; j < 8; j++)
				{
					inputState[(i - 1) * 8 + j] = (inReport[i] & (1 << j)) > 0;
				}
			}
			// If the first request fails, the second is skipped, so indices 32..54 keep their old
			// values.
			result = result && SendRequest(50, 0, 0, 0, 0, ref inReport);
			for (int i = 1; i < 4; i++)
			{
				for (int j = 0; j < 8; j++)
				{
					if (i == 3 && j >= 7) break;
					inputState[32 + (i - 1) * 8 + j] = (inReport[i] & (1 << j)) > 0;
				}
			}
			return result;
		}

		///<summary>
		/// Block set output 32 bit (1)
		///</summary>
		///<param name="outputState">bool[32]: output state</param>
		///<returns>operation success</returns>
		virtual public bool BlockSetOutput1(ref bool[] outputState)
		{
			byte[] inReport = new byte[8];
			if (outputState.Length < 32) return false;
			bool result;
			byte[] output = new byte[4];
			for (int i = 0; i < 4; i++)
			{
				output[i] = 0;
				for (int j = 0; j < 8; j++)
				{
					// Pins are packed least significant bit first, so pin i*8+j sets bit j of byte
					// i.
					if (outputState[i * 8 + j]) output[i] |= (byte)(1 << j);
				}
			}
			result = SendRequest(66, output[0], output[1], output[2], output[3], ref inReport);
			return result;
		}

		///<summary>
		/// Block set output 23 bit (2)
		///</summary>
		///<param name="outputState">bool[23]: output state</param>
		///<returns>operation success</returns>
		virtual public bool BlockSetOutput2(ref bool[] outputState)
		{
			byte[] inReport = new byte[8];
			if (outputState.Length < 23) return false;
			bool result;
			byte[] output = new byte[3];
			for (int i = 0; i < 3; i++)
			{
				output[i] = 0;
				for (int j = 0; j < 8; j++)
				{
					// The loop stops after index 22 so a 23-entry array is never read past its
					// end.
					if (i * 8 + j >= 23) break;
					if (outputState[i * 8 + j]) output[i] |= (byte)(1 << j);
				}
			}
			result = SendRequest(67, output[0], output[1], output[2], 0, ref inReport);
			return result;
		}

		///<summary>
		/// Block set output 55 bit - all outputs (1)+(2)
		///</summary>
		///<param name="outputState">bool[55]: output state to set</param>
		///<returns>operation success</returns>
		virtual public bool BlockSetOutputAll55(ref bool[] outputState)
		{
			byte[] inReport = new byte[8];
			if (outputState.Length < 55) return false;

			bool result;
			byte[] output = new byte[4];
			for (int i = 0; i < 4; i++)
			{
				output[i] = 0;
				for (int j = 0; j < 8; j++)
				{
					if (outputState[i * 8 + j]) output[i] |= (byte)(1 << j);
				}
			}
			result = SendRequest(66, output[0], output[1], output[2], output[3], ref inReport);

			byte[] output2 = new byte[3];
			for (int i = 0; i < 3; i++)
			{
				output2[i] = 0;
				for (int j = 0; j < 8; j++)
				{
					if (i * 8 + j >= 23) break;
					// The second output block starts at index 32 of the same 55-entry array.
					if (outputState[32 + (i * 8) + j]) output2[i] |= (byte)(1 << j);
				}
			}
			// The second block is sent only if the first succeeded.
			result = result && SendRequest(67, output2[0], output2[1], output2[2], 0, ref inReport);
			return result;
		}

		///<summary>
		/// Block get analog input 8 bit values
		///</summary>
		///<param name="analogInputs">Byte[4]: inputs to read</param>
		///<param name="analogValues">Byte[4]: analog input values</param>
		///<returns>operation success</returns>
		virtual public bool BlockGetAnalogInput8bit(ref byte[] analogInputs, ref byte[] analogValues)
		{
			byte[] inReport = new byte[8];
			// Both arrays must be the same length, from 1 to 4. Any other length returns false
			// without a request.
			if (analogInputs.Length != analogValues.Length) return false;
			bool result;
			switch (analogInputs.Length)
			{
				case 1:
					result = SendRequest(54, analogInputs[0], 0, 0, 0, ref inReport);
					// Each 8-bit reading is returned in the byte at the same position as its pin
					// ID in the request.
					analogValues[0] = inReport[1];
					break;
				case 2:
					result = SendRequest(54, analogInputs[0], analogInputs[1], 0, 0, ref inReport);
					analogValues[0] = inReport[1];
					analogValues[1] = inReport[2];
					break;
				case 3:
					result = SendRequest(54, analogInputs[0], analogInputs[1], analogInputs[2], 0, ref inReport);
					analogValues[0] = inReport[1];
					analogValues[1] = inReport[2];
					analogValues[2] = inReport[3];
					break;
				case 4:
					result = SendRequest(54, analogInputs[0], analogInputs[1], analogInputs[2], analogInputs[3], ref inReport);
					analogValues[0] = inReport[1];
					analogValues[1] = inReport[2];
					analogValues[2] = inReport[3];
					analogValues[3] = inReport[4];
					break;
				default: return false;
			}
			return result;
		}

		///<summary>
		/// Block get analog input 10 bit values
		///</summary>
		///<param name="analogInputs">Byte[3]: analog inputs id to get values</param>
		///<param name="analogValues">Int[3]: input values</param>
		///<returns>operation success</returns>
		virtual public bool BlockGetAnalogInput10bit(ref byte[] analogInputs, ref int[] analogValues)
		{
			byte[] inReport = new byte[8];
			// Only 1 to 3 inputs fit, because byte 4 holds the packed low bits.
			if (analogInputs.Length != analogValues.Length) return false;
			bool result;
			switch (analogInputs.Length)
			{
				case 1:
					result = SendRequest(55, analogInputs[0], 0, 0, 0, ref inReport);
					// The high 8 bits come from byte 1..3. The low 2 bits of all readings are
					// packed in byte 4, two bits per input starting at bit 0. For example, byte 1
					// = 200 with low bits 3 gives 803.
					analogValues[0] = inReport[1] * 4 + (inReport[4] & 0x03);
					break;
				case 2:
					result = SendRequest(55, analogInputs[0], analogInputs[1], 0, 0, ref inReport);
					analogValues[0] = inReport[1] * 4 + (inReport[4] & 0x03);
					analogValues[1] = inReport[2] * 4 + ((inReport[4] >> 2) & 0x03);
					break;
				case 3:
					result = SendRequest(55, analogInputs[0], analogInputs[1], analogInputs[2], 0, ref inReport);
					analogValues[0] = inReport[1] * 4 + (inReport[4] & 0x03);
					analogValues[1] = inReport[2] * 4 + ((inReport[4] >> 2) & 0x03);
					analogValues[2] = inReport[3] * 4 + ((inReport[4] >> 4) & 0x03);
					break;
				default: return false;
			}
			return result;
		}
		#endregion

		#region PoKeys device macros
		///<summary>
		/// Create a new macro
		///</summary>
		///<param name="length">BYTE: Macro length</param>
		///<param name="newMacroID">BYTE: newly created macro id</param>
		///<returns>operation success</returns>
		virtual public bool MacroCreate(byte length, ref byte newMacroID)
		{
			byte[] inReport = new byte[8];
			bool result;
			result = SendRequest(144, 0, length, 0, 0, ref inReport);
			// Macro replies carry their status in byte 3. The new ID is taken from byte 1 only
			// when that status is zero.
			if (inReport[3] == 0)
			{
				newMacroID = inReport[1];
				return result;
			}
			return false;
		}

		///<summary>
		/// Create a new macro
		///</summary>
		///<param name="length">BYTE: Macro length</param>
		///<returns>operation success</returns>
		virtual public bool MacroCreate(byte length)
		{
			byte[] inReport = new byte[8];
			bool result;
			result = SendRequest(144, 0, length, 0, 0, ref inReport);
			if (inReport[3] == 0) return result;
			return false;
		}

		///<summary>
		/// Modify selected macro length
		///</summary>
		///<param name="macroID">BYTE: Macro id</param>
		///<param name="newlength">BYTE: New macro length</param>
		///<returns>operation success</returns>
		virtual public bool MacroModifyLength(byte macroID, byte newlength)
		{
			byte[] inReport = new byte[8];
			bool result;
			result = SendRequest(145, macroID, newlength, 0, 0, ref inReport);
			if (inReport[3] == 0) return result;
			return false;
		}

		///<summary>
		/// Delete selected macro
		///</summary>
		///<param name="macroID">BYTE: Macro id to delete</param>
		///<returns>operation success</returns>
		virtual public bool MacroDelete(byte macroID)
		{
			byte[] inReport = new byte[8];
			bool result;
			result = SendRequest(146, macroID, 0, 0, 0, ref inReport);
			if (inReport[3] == 0) return result;
			return false;
		}

		///<summary>
		/// Save macro configuration
		///</summary>
		///<returns>operation success</returns>
		virtual public bool MacroSaveConfiguration()
		{
			byte[] inReport = new byte[8];
			bool result;
			result = SendRequest(147, 0, 0, 0, 0, ref inReport);
			if (inReport[3] == 0) return result;
			return false;
		}

		///<summary>
		/// Set macro name
		///</summary>
		///<param name="macroID">BYTE: Macro id</param>
		///<param name="newname">string: New macro name (7 chars)</param>
		///<returns>operation success</returns>
		virtual public bool MacroSetName(byte macroID, string newname)
		{
			byte[] inReport = new byte[8];
			bool result;
			char[] nameChars = new char[7];
			for (int i = 0; i < 7; i++)
			{
				// The name is padded with spaces to 7 characters and longer names are cut at 7.
				// Each char keeps only its low 8 bits when sent.
				if (i > (newname.Length - 1)) nameChars[i] = ' ';
				else nameChars[i] = newname[i];
			}
			// The name goes in four requests with sub-index 0..3, two characters each except the
			// last, which carries one.
			result = SendRequest(148, macroID, 0, (byte)nameChars[0], (byte)nameChars[1], ref inReport);
			result &= SendRequest(148, macroID, 1, (byte)nameChars[2], (byte)nameChars[3], ref inReport);
			result &= SendRequest(148, macroID, 2, (byte)nameChars[4], (byte)nameChars[5], ref inReport);
			result &= SendRequest(148, macroID, 3, (byte)nameChars[6], 0, ref inReport);
			if (inReport[3] == 0) return result;
			return false;
		}

		///<summary>
		/// Set key for macro
		///</summary>
		///<param name="macroID">BYTE: Macro id</param>
		///<param name="index">BYTE: Macro step index</param>
		///<param name="keyCode">BYTE: Key code</param>
		///<param name="keyModifier">BYTE: Key modifier</param>
		///<returns>operation success</returns>
		virtual public bool MacroSetKey(byte macroID, byte index, byte keyCode, byte keyModifier)
		{
			byte[] inReport = new byte[8];
			bool result;
			result = SendRequest(149, macroID, index, keyCode, keyModifier, ref inReport);
			if (inReport[3] == 0) return result;
			return false;
		}

		///<summary>
		/// Get macro length
		///</summary>
		///<param name="macroID">BYTE: Macro id</param>
		///<param name="length">BYTE: Macro length</param>
		///<returns>operation success</returns>
		virtual public bool MacroGetLength(byte macroID, ref byte length)
		{
			byte[] inReport = new byte[8];
			bool result;
			result = SendRequest(150, macroID, 0, 0, 0, ref inReport);
			if (inReport[3] == 0)
			{
				length = inReport[2];
				return result;
			}
			return false;
		}

		///<summary>
		/// Get macro name
		///</summary>
		///<param name="macroID">BYTE: Macro id</param>
		///<param name="macroName">string: Macro name (7 chars)</param>
		///<returns>operation success</returns>
		virtual public bool MacroGetName(byte macroID, ref string macroName)
		{
			byte[] inReport = new byte[8];
			bool result;
			char[] nameChars = new char[7];
			result = SendRequest(151, macroID, 0, 0, 0, ref inReport);
			nameChars[0] = (char)inReport[3];
			nameChars[1] = (char)inReport[4];
			// After a failed request the later ones are skipped, and the remaining characters come
			// from the last reply received.
			result = result && SendRequest(151, macroID, 1, 0, 0, ref inReport);
			nameChars[2] = (char)inReport[3];
			nameChars[3] = (char)inReport[4];
			result = result && SendRequest(151, macroID, 2, 0, 0, ref inReport);
			nameChars[4] = (char)inReport[3];
			nameChars[5] = (char)inReport[4];
			result = result && SendRequest(151, macroID, 3, 0, 0, ref inReport);
			// Only byte 3 is used from the final reply, because the name is 7 characters.
			nameChars[6] = (char)inReport[3];
			macroName = new string(nameChars);
			return result;
		}

		///<summary>
		/// Get key for macro
		///</summary>
		///<param name="macroID">BYTE: Macro id</param>
		///<param name="index">BYTE: Macro step index</param>
		///<param name="keyCode">BYTE: Key code</param>
		///<param name="keyModifier">BYTE: Key modifier</param>
		///<returns>operation success</returns>
		virtual public bool MacroGetKey(byte macroID, byte index, ref byte keyCode, ref byte keyModifier)
		{
			byte[] inReport = new byte[8];
			bool result;
			result = SendRequest(152, macroID, index, 0, 0, ref inReport);
			keyCode = inReport[3];
			keyModifier = inReport[4];
			return result;
		}

		///<summary>
		/// Get free macro space
		///</summary>
		///<param name="freeSpace">Int: Free macro space</param>
		///<returns>operation success</returns>
		virtual public bool MacroGetFreeSpace(ref int freeSpace)
		{
			byte[] inReport = new byte[8];
			bool result;
			result = SendRequest(153, 0, 0, 0, 0, ref inReport);
			freeSpace = inReport[1] * 256 + inReport[2];
			return result;
		}

		///<summary>
		/// Get active macros
		///</summary>
		///<param name="activeMacros">Bool[64]: Active macro IDs</param>
		///<returns>operation success</returns>
		virtual public bool MacroGetActiveMacros(ref bool[] activeMacros)
		{
			byte[] inReport = new byte[8];
			if (activeMacros.Length < 64) return false;
			bool result;
			result = SendRequest(154, 0, 0, 0, 0, ref inReport);
			// Request 0 fills macros 32..63, with reply byte 1 holding 56..63. Request 1 fills
			// macros 0..31, with reply byte 4 holding 0..7.
			for (int j = 0; j < 8; j++) activeMacros[56 + j] = (inReport[1] & (1 << j)) > 0;
			for (int j = 0; j < 8; j++) activeMacros[48 + j] = (inReport[2] & (1 << j)) > 0;
			for (int j = 0; j < 8; j++) activeMacros[40 + j] = (inReport[3] & (1 << j)) > 0;
			for (int j = 0; j < 8; j++) activeMacros[32 + j] = (inReport[4] & (1 << j)) > 0;
			result &= SendRequest(154, 1, 0, 0, 0, ref inReport);
			for (int j = 0; j < 8; j++) activeMacros[24 + j] = (inReport[1] & (1 << j)) > 0;
			for (int j = 0; j < 8; j++) activeMacros[16 + j] = (inReport[2] & (1 << j)) > 0;
			for (int j = 0; j < 8; j++) activeMacros[8 + j] = (inReport[3] & (1 << j)) > 0;
			for (int j = 0; j < 8; j++) activeMacros[0 + j] = (inReport[4] & (1 << j)) > 0;
			return result;
		}

		///<summary>
		/// Get macro name
		///</summary>
		///<param name="macroID">BYTE: Macro id</param>
		///<param name="macroName">string: Macro name (7 chars)</param>
		///<returns>operation success</returns>
		virtual public bool GetMacroName(byte macroID, ref string macroName)
		{
			bool result;
			byte[] outReport = new byte[64];
			byte[] inReport = new byte[64];
			result = SendRequestEx(200, 0, macroID, 0, 0, ref outReport, ref inReport);
			char[] nameChars = new char[7];
			for (int i = 0; i < 7; i++)
			{
				// The 7 raw bytes are returned as they are, including any space padding.
				nameChars[i] = (char)inReport[i];
			}
			macroName = new string(nameChars);
			return result;
		}

		///<summary>
		/// Set macro name
		///</summary>
		///<param name="macroID">BYTE: Macro id</param>
		///<param name="macroName">string: Macro name (7 chars)</param>
		///<returns>operation success</returns>
		virtual public bool SetMacroName(byte macroID, string macroName)
		{
			bool result;
			byte[] outReport = new byte[64];
			byte[] inReport = new byte[64];
			char[] nameChars = macroName.ToCharArray();
			for (int i = 0; i < 7; i++)
			{
				// Missing characters are filled with spaces so the device always receives 7 bytes.
				if (i < nameChars.Length) outReport[i] = (byte)nameChars[i];
				else outReport[i] = (byte)' ';
			}
			result = SendRequestEx(200, 1, macroID, 0, 0, ref outReport, ref inReport);
			return result;
		}

		///<summary>
		/// Get macro keys
		///</summary>
		///<param name="macroID">BYTE: Macro id</param>
		///<param name="keys">BYTE[]: keys</param>
		///<param name="modifiers">BYTE[]: modifiers</param>
		///<returns>operation success</returns>
		virtual public bool GetMacroKeys(byte macroID, ref byte[] keys, ref byte[] modifiers)
		{
			bool result = true;
			byte[] outReport = new byte[64];
			byte[] inReport = new byte[64];
			byte length = 0;
			// The result of this call is not checked. If it fails, length stays 0 and a single
			// request with count 0 is still sent.
			MacroGetLength(macroID, ref length);
			// Keys move in chunks of 25, two bytes each, which is 50 bytes per report. For
			// example, length 60 gives chunks of 25, 25 and 10, and length 50 gives 25, 25 and a
			// final count of 0.
			for (byte i = 0; i < (length / 25) + 1; i++)
			{
				byte count = 0;
				if ((i + 1) * 25 < length) count = 25;
				else count = (byte)(length - (i * 25));
				result = result && SendRequestEx(201, 0, macroID, i, count, ref outReport, ref inReport);
				for (int j = 0; j < count; j++)
				{
					// keys and modifiers must hold at least length entries.
					keys[i * 25 + j] = inReport[j * 2];
					modifiers[i * 25 + j] = inReport[j * 2 + 1];
				}
			}
			return result;
		}

		///<summary>
		/// Set macro configuration
		///</summary>
		///<param name="macroID">BYTE: Macro id</param>
		///<param name="length">BYTE: length</param>
		///<param name="keys">BYTE[]: keys</param>
		///<param name="modifiers">BYTE[]: modifiers</param>
		///<returns>operation success</returns>
		virtual public bool SetMacroKeys(byte macroID, byte length, byte[] keys, byte[] modifiers)
		{
			bool result = true;
			byte[] outReport = new byte[64];
			byte[] inReport = new byte[64];
			// The length is changed on the device before any keys are written, and its result is
			// not checked.
			MacroModifyLength(macroID, length);
			for (byte i = 0; i < (length / 25) + 1; i++)
			{
				byte count = 0;
				if ((i + 1) * 25 < length) count = 25;
				else count = (byte)(length - (i * 25));
				// outReport is reused between chunks, so bytes beyond count*2 keep data from the
				// earlier chunk.
				for (byte j = 0; j < count; j++)
				{
					outReport[j * 2] = keys[i * 25 + j];
					outReport[j * 2 + 1] = modifiers[i * 25 + j];
				}
				result = result && SendRequestEx(201, 1, macroID, i, count, ref outReport, ref inReport);
			}
			return result;
		}

		#endregion

		#region PoKeys device debug
		///<summary>
		/// Get device debug data (in case of debug firmware)
		///</summary>
		///<param name="valueIndex">BYTE: value index</param>
		///<param name="value">Int: value</param>
		///<returns>operation success</returns>
		virtual public bool GetDebugValue(byte valueIndex, ref int value)
		{
			byte[] inReport = new byte[8];
			bool result;
			result = SendRequest(0xBB, valueIndex, 0, 0, 0, ref inReport);
			// The value is assembled big-endian. A top byte of 128 or more gives a negative int.
			value = ((int)inReport[1]) << 24;
			value = value + (((int)inReport[2]) << 16);
			value = value + (((int)inReport[3]) << 8);
			value = value + ((int)inReport[4]);
			return result;
		}

		///<summary>
		/// Set debug value in device debug firmware mode
		///</summary>
		///<param name="valueIndex">BYTE: value index</param>
		///<param name="value">Int: value</param>
		///<returns>operation success</returns>
		virtual public bool SetDebugValue(byte valueIndex, uint value)
		{
			bool result;
			byte[] outReport = new byte[64];
			byte[] inReport = new byte[64];
			// BitConverter uses the machine's byte order, which is little-endian on typical
			// Windows hosts.
			BitConverter.GetBytes(value).CopyTo(outReport, 0);
			// The fourth argument 1 marks this 0xBB request as a write, where GetDebugValueEx
			// passes 0.
			result = SendRequestEx(0xBB, valueIndex, 0, 1, 0, ref outReport, ref inReport);
			return result;
		}

		///<summary>
		/// Get debug value 64 bytes
		///</summary>
		///<param name="valueIndex">BYTE: Value index</param>
		///<param name="value">BYTE[]: value</param>
		///<returns>operation success</returns>
		virtual public bool GetDebugValueEx(byte valueIndex, ref byte[] value)
		{
			bool result;
			byte[] outReport = new byte[64];
			result = SendRequestEx(0xBB, valueIndex, 0, 0, 0, ref outReport, ref value);
			return result;
		}

		///<summary>
		/// Get debug values 64 bytes
		///</summary>
		///<param name="valueIndex">BYTE: Value index</param>
		///<param name="value">Int[]: values</param>
		///<returns>operation success</returns>
		virtual public bool GetDebugValues(byte valueIndex, ref int[] value)
		{
			bool result;
			byte[] outReport = new byte[64];
			byte[] inReport = new byte[64];
			// Each page holds 13 ints (52 bytes), and the page number is valueIndex / 13. For
			// example, valueIndex 26 requests page 2 and fills value[26..38]. value must hold at
			// least valueIndex + 13 entries.
			result = SendRequestEx(0xBB, (byte)(valueIndex / 13), 1, 0, 0, ref outReport, ref inReport);
			for (int i = 0; i < 13; i++)
			{
				value[valueIndex + i] = BitConverter.ToInt32(inReport, i * 4);
			}
			return result;
		}
		#endregion

		#region PoKeys device long requests
		//Long requests

		///<summary>
		/// Get last operation error code (for device access debug)
		///</summary>
		///<returns>the code for the last error in send or receive functions</returns>
		virtual public int GetLastError()
		{
			return LastError;
		}

		///<summary>
		/// Get full device configuration report
		///</summary>
		///<param name="FullReportOut">BYTE[55]: full device configuration report</param>
		///<param name="FullReportIn">BYTE[]: full device configuration report</param>
		///<returns>operation success</returns>
		virtual public bool GetFullDeviceReport(ref byte[] FullReportOut, ref byte[] FullReportIn)
		{
			// The caller supplies both the outgoing buffer and the reply buffer.
			bool result = SendRequestEx(0xCC, 1, 0, 0, 0, ref FullReportOut, ref FullReportIn);
			return result;
		}

		///<summary>
		/// Get full device configuration report
		///</summary>
		///<param name="FullReportIn">BYTE[]: full device configuration report</param>
		///<returns>operation success</returns>
		virtual public bool GetFullDeviceReportIn(ref byte[] FullReportIn)
		{
			bool result;
			byte[] outReport = new byte[64];
			result = SendRequestEx(0xCC, 0, 0, 0, 0, ref outReport, ref FullReportIn);
			return result;
		}

		///<summary>
		/// Get all pin configuration
		///</summary>
		///<param name="pinConfiguration">BYTE[56]: pin configuration</param>
		///<returns>operation success</returns>
		virtual public bool GetAllPinConfiguration(ref byte[] pinConfiguration)
		{
			bool result;
			byte[] outReport = new byte[64];
			// The reply buffer is 56 bytes, so pinConfiguration must hold at least 56 entries or
			// Array.Copy throws.
			byte[] inReport = new byte[56];
			result = SendRequestEx(0xC0, 0, 0, 0, 0, ref outReport, ref inReport);
			Array.Copy(inReport, pinConfiguration, inReport.Length);
			return result;
		}
        
        ///<summary>
        /// Get all pin configuration
        ///</summary>
        ///<param name="pinConfiguration">BYTE[56]: pin configuration</param>
        ///<param name="additionalPinOptions">BYTE[56]: pin configuration options</param>
        ///<returns>operation success</returns>
        virtual public bool GetAllPinConfiguration(ref byte[] pinConfiguration, ref byte[] additionalPinOptions)
        {
            bool result;
            byte[] outReport = new byte[64];
            byte[] inReport = new byte[56];
            byte[] optionsReport = new byte[56];
            result = SendRequestEx(0xC0, 0, 0, 0, 0, ref outReport, ref inReport);
            // The second argument 1 selects the page with the additional pin options. It is
            // requested only if the first page succeeded.
            result = result && SendRequestEx(0xC0, 0, 1, 0, 0, ref outReport, ref optionsReport);
            Array.Copy(inReport, pinConfiguration, inReport.Length);
            // Both arrays are copied even after a failure, so they may hold zeros from the fresh
            // buffers.
            Array.Copy(optionsReport, additionalPinOptions, optionsReport.Length);
            return result;
        }

        ///<summary>
        /// Get all pin key mapping
        ///</summary>
        ///<param name="pinMapping">BYTE[56]: pin mapping</param>
        ///<returns>operation success</returns>
        virtual public bool GetAllPinKeyMapping(ref byte[] pinMapping)
		{
			bool result;
			byte[] outReport = new byte[64];
			byte[] inReport = new byte[56];
			result = SendRequestEx(0xC1, 0, 0, 0, 0, ref outReport, ref inReport);
			// pinMapping must hold at least 56 entries.
			Array.Copy(inReport, pinMapping, inReport.Length);
			return result;
		}

		///<summary>
		/// Get all pin key codes
		///</summary>
		///<param name="pinKeyCodes">BYTE[56]: pin key codes</param>
		///<returns>operation success</returns>
		virtual public bool GetAllPinKeyCodes(ref byte[] pinKeyCodes)
		{
			bool result;
			byte[] outReport = new byte[64];
			byte[] inReport = new byte[56];
			result = SendRequestEx(0xC2, 0, 0, 0, 0, ref outReport, ref inReport);
			// pinKeyCodes must hold at least 56 entries.
			Array.Copy(inReport, pinKeyCodes, inReport.Length);
			return result;
		}
		#endregion
	}
	#endregion
}
