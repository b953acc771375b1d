/*
 * Moves pin, encoder, network, Modbus, matrix keyboard, PWM and LCD settings between caller arrays
 * and fixed-size request and response buffers sent through SendRequestEx, or SendRequest for the
 * LCD. Getters send a command code and unpack response bytes into the caller's ref arguments.
 * Setters pack caller values into a freshly zeroed request and send it. Multi-byte numbers are
 * little-endian, least significant byte first. Matrix keyboard setters keep a fixed order: a
 * header write with configuration 0, then the per-block key mapping writes, then the header again
 * carrying the real configuration.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace PoKeysDevice_DLL
{
	public partial class PoKeysDevice : IPoKeysDevice
	{
		/// <summary>
		/// Sends command 195 with sub-parameter 0 and copies all 56 response bytes, so
		/// pinKeyModifers must hold at least 56 entries or Array.Copy throws. The copy runs whether
		/// or not the request succeeded.
		/// </summary>
		public virtual bool GetAllPinKeyModifierss(ref byte[] pinKeyModifers)
		{
			bool status;
			byte[] request = new byte[64];
			byte[] response = new byte[56];
			status = SendRequestEx(195, 0, 0, 0, 0, ref request, ref response);
			Array.Copy(response, pinKeyModifers, response.Length);
			return status;
		}

		/// <summary>
		/// Copies exactly the first 56 bytes of pinConfiguration, so the source needs at least 56
		/// entries or Array.Copy throws; any bytes past 56 are ignored.
		/// </summary>
		public virtual bool SetAllPinConfiguration(ref byte[] pinConfiguration)
		{
			bool status;
			byte[] request = new byte[56];
			byte[] response = new byte[64];
			Array.Copy(pinConfiguration, request, request.Length);
			status = SendRequestEx(192, 1, 0, 0, 0, ref request, ref response);
			return status;
		}

		/// <summary>
		/// Sends the base configuration and then the additional options as two separate 56-byte
		/// requests with the same command, told apart only by the third argument, 0 or 1.
		/// </summary>
		public virtual bool SetAllPinConfiguration(ref byte[] pinConfiguration, ref byte[] additionalPinOptions)
		{
			bool status;
			byte[] request = new byte[56];
			byte[] response = new byte[64];
			byte[] additionalPinOptionsRequest = new byte[56];

			Array.Copy(pinConfiguration, request, request.Length);
			Array.Copy(additionalPinOptions, additionalPinOptionsRequest, additionalPinOptionsRequest.Length);

			status = SendRequestEx(192, 1, 0, 0, 0, ref request, ref response);
			// The && short-circuits, so the additional options are sent only if the base
			// configuration request succeeded, and a failure in either request gives false.
			status = status && SendRequestEx(192, 1, 1, 0, 0, ref additionalPinOptionsRequest, ref response);
			return status;
		}

		/// <summary>
		/// Uses the same 56-byte copy-and-send pattern as SetAllPinConfiguration, with command 193.
		/// </summary>
		public virtual bool SetAllPinKeyMapping(ref byte[] pinMapping)
		{
			bool status;
			byte[] request = new byte[56];
			byte[] response = new byte[64];
			Array.Copy(pinMapping, request, request.Length);
			status = SendRequestEx(193, 1, 0, 0, 0, ref request, ref response);
			return status;
		}

		/// <summary>
		/// Uses the same 56-byte copy-and-send pattern, with command 194.
		/// </summary>
		public virtual bool SetAllPinKeyCodes(ref byte[] pinKeyCodes)
		{
			bool status;
			byte[] request = new byte[56];
			byte[] response = new byte[64];
			Array.Copy(pinKeyCodes, request, request.Length);
			status = SendRequestEx(194, 1, 0, 0, 0, ref request, ref response);
			return status;
		}

		/// <summary>
		/// Writes the block that GetAllPinKeyModifierss reads: the same command 195, but with
		/// sub-parameter 1 instead of 0.
		/// </summary>
		public virtual bool SetAllPinKeyModifierss(ref byte[] pinKeyModifers)
		{
			bool status;
			byte[] request = new byte[56];
			byte[] response = new byte[64];
			Array.Copy(pinKeyModifers, request, request.Length);
			status = SendRequestEx(195, 1, 0, 0, 0, ref request, ref response);
			return status;
		}

		/// <summary>
		/// Reads 25 option bytes with command 196, so encoderOptions needs at least 25 entries.
		/// Convert.ToByte on a byte returns it unchanged.
		/// </summary>
		public virtual bool GetAllEncoderOptions(ref byte[] encoderOptions)
		{
			bool status;
			byte[] request = new byte[64];
			byte[] response = new byte[64];
			status = SendRequestEx(196, 0, 0, 0, 0, ref request, ref response);
			for (int i = 0; (i < 25); i++)
			{
				encoderOptions[i] = System.Convert.ToByte(response[i]);
			}
			return status;
		}

		/// <summary>
		/// The response carries channel A pins in bytes 0 to 24 and channel B pins in bytes 25 to
		/// 49. For example, encoder 3 takes its A pin from byte 3 and its B pin from byte 28.
		/// </summary>
		public virtual bool GetAllEncoderChannelPinMappings(ref byte[] channelApins, ref byte[] channelBpins)
		{
			bool status;
			byte[] request = new byte[64];
			byte[] response = new byte[64];
			status = SendRequestEx(197, 0, 0, 0, 0, ref request, ref response);
			for (int i = 0; (i < 25); i++)
			{
				channelApins[i] = System.Convert.ToByte(response[i]);
				channelBpins[i] = System.Convert.ToByte(response[i + 25]);
			}
			return status;
		}

		/// <summary>
		/// Uses the same 25-plus-25 split as the channel pin mapping, read with command 198: key
		/// codes first, then modifiers. Both arrays need 25 entries.
		/// </summary>
		public virtual bool GetAllEncoderKeyMappingsDirA(ref byte[] keyCodes, ref byte[] keyModifiers)
		{
			bool status;
			byte[] request = new byte[64];
			byte[] response = new byte[64];
			status = SendRequestEx(198, 0, 0, 0, 0, ref request, ref response);
			for (int i = 0; (i < 25); i++)
			{
				keyCodes[i] = System.Convert.ToByte(response[i]);
				keyModifiers[i] = System.Convert.ToByte(response[i + 25]);
			}
			return status;
		}

		/// <summary>
		/// Uses the same layout as GetAllEncoderKeyMappingsDirA, read with command 199.
		/// </summary>
		public virtual bool GetAllEncoderKeyMappingsDirB(ref byte[] keyCodes, ref byte[] keyModifiers)
		{
			bool status;
			byte[] request = new byte[64];
			byte[] response = new byte[64];
			status = SendRequestEx(199, 0, 0, 0, 0, ref request, ref response);
			for (int i = 0; (i < 25); i++)
			{
				keyCodes[i] = System.Convert.ToByte(response[i]);
				keyModifiers[i] = System.Convert.ToByte(response[i + 25]);
			}
			return status;
		}

		/// <summary>
		/// Only bytes 0 to 24 are filled; the rest of the 64-byte request stays zero.
		/// encoderOptions needs at least 25 entries.
		/// </summary>
		public virtual bool SetAllEncoderOptions(ref byte[] encoderOptions)
		{
			bool status;
			byte[] request = new byte[64];
			byte[] response = new byte[64];
			for (int i = 0; (i < 25); i++)
			{
				request[i] = encoderOptions[i];
			}
			status = SendRequestEx(196, 1, 0, 0, 0, ref request, ref response);
			return status;
		}

		/// <summary>
		/// Mirrors GetAllEncoderChannelPinMappings: A pins go to bytes 0 to 24 and B pins to bytes
		/// 25 to 49, then the block is sent with command 197, sub-parameter 1.
		/// </summary>
		public virtual bool SetAllEncoderChannelPinMappings(ref byte[] channelApins, ref byte[] channelBpins)
		{
			bool status;
			byte[] request = new byte[64];
			byte[] response = new byte[64];
			for (int i = 0; (i < 25); i++)
			{
				request[i] = channelApins[i];
				request[i + 25] = channelBpins[i];
			}
			status = SendRequestEx(197, 1, 0, 0, 0, ref request, ref response);
			return status;
		}

		/// <summary>
		/// Packs 25 key codes and then 25 modifiers, in the same layout the matching getter reads,
		/// with command 198.
		/// </summary>
		public virtual bool SetAllEncoderKeyMappingsDirA(ref byte[] keyCodes, ref byte[] keyModifiers)
		{
			bool status;
			byte[] request = new byte[64];
			byte[] response = new byte[64];
			for (int i = 0; (i < 25); i++)
			{
				request[i] = keyCodes[i];
				request[i + 25] = keyModifiers[i];
			}
			status = SendRequestEx(198, 1, 0, 0, 0, ref request, ref response);
			return status;
		}

		/// <summary>
		/// Uses the same packing as SetAllEncoderKeyMappingsDirA, with command 199.
		/// </summary>
		public virtual bool SetAllEncoderKeyMappingsDirB(ref byte[] keyCodes, ref byte[] keyModifiers)
		{
			bool status;
			byte[] request = new byte[64];
			byte[] response = new byte[64];
			for (int i = 0; (i < 25); i++)
			{
				request[i] = keyCodes[i];
				request[i + 25] = keyModifiers[i];
			}
			status = SendRequestEx(199, 1, 0, 0, 0, ref request, ref response);
			return status;
		}

		/// <summary>
		/// Command 224 with sub-parameter 1 returns the DHCP byte at 0, IPAddress in bytes 1 to 4
		/// and currentIPaddress in bytes 5 to 8. Both arrays need four entries. The outputs are
		/// written even when the request fails.
		/// </summary>
		public virtual bool GetNetworkConfiguration(ref byte DHCPenabled, ref byte[] IPAddress, ref byte[] currentIPaddress)
		{
			byte[] response = new byte[64];
			bool status;
			byte[] request = new byte[64];
			status = SendRequestEx(224, 1, 0, 0, 0, ref request, ref response);
			DHCPenabled = response[0];
			IPAddress[0] = response[1];
			IPAddress[1] = response[2];
			IPAddress[2] = response[3];
			IPAddress[3] = response[4];
			currentIPaddress[0] = response[5];
			currentIPaddress[1] = response[6];
			currentIPaddress[2] = response[7];
			currentIPaddress[3] = response[8];
			return status;
		}

        /// <summary>
        /// Writes with sub-parameter 10, not the 1 used to read. Only bytes 0 to 4 are set, so the
        /// bytes where the longer variants put timeout, gateway and netmask go out as zero.
        /// </summary>
        public virtual bool SetNetworkConfiguration(ref byte DHCPenabled, ref byte[] IPAddress)
		{
			byte[] response = new byte[64];
			bool status;
			byte[] request = new byte[64];
			request[0] = DHCPenabled;
			request[1] = IPAddress[0];
			request[2] = IPAddress[1];
			request[3] = IPAddress[2];
			request[4] = IPAddress[3];
			status = SendRequestEx(224, 10, 0, 0, 0, ref request, ref response);
			return status;
		}

        /// <summary>
        /// Adds the timeout from bytes 9 and 10, low byte first. For example, 0xE8 and 0x03 give
        /// 0xE8 + 0x03 * 256 = 1000.
        /// </summary>
        public virtual bool GetNetworkConfiguration2(ref byte DHCPenabled, ref byte[] IPAddress, ref byte[] currentIPaddress, ref ushort TCPTimeout)
		{
			byte[] response = new byte[64];
			bool status;
			byte[] request = new byte[64];
			status = SendRequestEx(224, 1, 0, 0, 0, ref request, ref response);
			DHCPenabled = response[0];
			IPAddress[0] = response[1];
			IPAddress[1] = response[2];
			IPAddress[2] = response[3];
			IPAddress[3] = response[4];
			currentIPaddress[0] = response[5];
			currentIPaddress[1] = response[6];
			currentIPaddress[2] = response[7];
			currentIPaddress[3] = response[8];
			TCPTimeout = (ushort)(response[9] + (response[10] << 8));
			return status;
		}

		/// <summary>
		/// Extends the layout with the gateway in bytes 11 to 14 and the netmask in bytes 15 to 18.
		/// The parameter list puts netmask before gatewayIP, the reverse of their byte order.
		/// </summary>
		public virtual bool GetNetworkConfiguration2(ref byte DHCPenabled, ref byte[] IPAddress, ref byte[] currentIPaddress, ref byte[] netmask, ref byte[] gatewayIP, ref ushort TCPTimeout)
		{
			byte[] response = new byte[64];
			bool status;
			byte[] request = new byte[64];
			status = SendRequestEx(224, 1, 0, 0, 0, ref request, ref response);
			DHCPenabled = response[0];
			IPAddress[0] = response[1];
			IPAddress[1] = response[2];
			IPAddress[2] = response[3];
			IPAddress[3] = response[4];
			currentIPaddress[0] = response[5];
			currentIPaddress[1] = response[6];
			currentIPaddress[2] = response[7];
			currentIPaddress[3] = response[8];
			TCPTimeout = (ushort)(response[9] + (response[10] << 8));
			gatewayIP[0] = response[11];
			gatewayIP[1] = response[12];
			gatewayIP[2] = response[13];
			gatewayIP[3] = response[14];
			netmask[0] = response[15];
			netmask[1] = response[16];
			netmask[2] = response[17];
			netmask[3] = response[18];
			return status;
		}

		public virtual bool GetNetworkConfiguration2a(ref byte DHCPenabled, ref byte[] IPAddress, ref byte[] currentIPaddress, ref byte[] netmask, ref byte[] gatewayIP, ref ushort TCPTimeout, ref byte additionalOptions)
		{
			byte[] response = new byte[64];
			bool status;
			byte[] request = new byte[64];
			status = SendRequestEx(224, 1, 0, 0, 0, ref request, ref response);
			DHCPenabled = response[0];
			IPAddress[0] = response[1];
			IPAddress[1] = response[2];
			IPAddress[2] = response[3];
			IPAddress[3] = response[4];
			currentIPaddress[0] = response[5];
			currentIPaddress[1] = response[6];
			currentIPaddress[2] = response[7];
			currentIPaddress[3] = response[8];
			TCPTimeout = (ushort)(response[9] + (response[10] << 8));
			gatewayIP[0] = response[11];
			gatewayIP[1] = response[12];
			gatewayIP[2] = response[13];
			gatewayIP[3] = response[14];
			netmask[0] = response[15];
			netmask[1] = response[16];
			netmask[2] = response[17];
			netmask[3] = response[18];

			// Byte 19 is passed through only when both bits of 0xA0 are set. For example, 0xA3 is
			// returned as 0xA3, while 0x81 gives 0. The low bits are not masked.
			if ((response[19] & 0xA0) == 0xA0)
			{
				additionalOptions = response[19];
			}
			else
			{
				additionalOptions = 0;
			}

			return status;
		}


        /// <summary>
        /// Uses the same byte layout as GetNetworkConfiguration2. Bytes 5 to 8 are left zero, and
        /// byte 19 is set to 0x01 before the write with sub-parameter 10.
        /// </summary>
        public virtual bool SetNetworkConfiguration2(ref byte DHCPenabled, ref byte[] IPAddress, ref byte[] netmask, ref byte[] gatewayIP, ref ushort TCPTimeout)
		{
			byte[] response = new byte[64];
			bool status;
			byte[] request = new byte[64];
			request[0] = DHCPenabled;
			request[1] = IPAddress[0];
			request[2] = IPAddress[1];
			request[3] = IPAddress[2];
			request[4] = IPAddress[3];
			request[9] = (byte)(TCPTimeout & 0xFF);
			request[10] = (byte)((TCPTimeout >> 8) & 0xFF);
			for (int i = 0; i < 4; i++)
			{
				request[11 + i] = gatewayIP[i];
				request[15 + i] = netmask[i];
			}
			request[19] = 0x01;
			status = SendRequestEx(224, 10, 0, 0, 0, ref request, ref response);
			return status;
		}

        public virtual bool SetNetworkConfiguration2a(ref byte DHCPenabled, ref byte[] IPAddress, ref byte[] netmask, ref byte[] gatewayIP, ref ushort TCPTimeout, ref byte additionalOptions)
		{
			byte[] response = new byte[64];
			bool status;
			byte[] request = new byte[64];
			request[0] = DHCPenabled;
			request[1] = IPAddress[0];
			request[2] = IPAddress[1];
			request[3] = IPAddress[2];
			request[4] = IPAddress[3];
			request[9] = (byte)(TCPTimeout & 0xFF);
			request[10] = (byte)((TCPTimeout >> 8) & 0xFF);
			for (int i = 0; i < 4; i++)
			{
				request[11 + i] = gatewayIP[i];
				request[15 + i] = netmask[i];
			}
			request[19] = 0x01;
			// Keeps only the low four bits of additionalOptions and forces 0xA0 on top, so 0x05 is
			// sent as 0xA5. This value goes into byte 20, after the 0x01 in byte 19.
			request[20] = (byte)(0xA0 | (additionalOptions & 0x0F));
			status = SendRequestEx(224, 10, 0, 0, 0, ref request, ref response);
			return status;
		}

        /// <summary>
        /// A timeout-only variant: the gateway and netmask bytes and byte 19 stay zero.
        /// </summary>
        public virtual bool SetNetworkConfiguration2(ref byte DHCPenabled, ref byte[] IPAddress, ref ushort TCPTimeout)
		{
			byte[] response = new byte[64];
			bool status;
			byte[] request = new byte[64];
			request[0] = DHCPenabled;
			request[1] = IPAddress[0];
			request[2] = IPAddress[1];
			request[3] = IPAddress[2];
			request[4] = IPAddress[3];
			request[9] = (byte)(TCPTimeout & 0xFF);
			request[10] = (byte)((TCPTimeout >> 8) & 0xFF);
			status = SendRequestEx(224, 10, 0, 0, 0, ref request, ref response);
			return status;
		}

    //ENET MODBUS SETTINGS    
	#region networkModbus

		public virtual bool GetModbusSettings(ref ushort ModbusPort, ref ushort ModbusTimeout, ref uint ModbusReadAccess, ref uint ModbusWriteAccess)
		{
			byte[] response = new byte[64];
			bool status;
			byte[] request = new byte[64];
			status = SendRequestEx(228, 1, 0, 0, 0, ref request, ref response);
			// Port and timeout are 16-bit values in bytes 0 to 3. The read and write access masks
			// are 32-bit values in bytes 4 to 7 and 8 to 11. For example, bytes 0x01, 0x00, 0x00,
			// 0x80 give 0x80000001.
			ModbusPort = (ushort)(response[0] + (response[1] << 8));
			ModbusTimeout = (ushort)(response[2] + (response[3] << 8));
			ModbusReadAccess = response[4] + (uint)(response[5] << 8) + (uint)(response[6] << 16) + (uint)(response[7] << 24);
			ModbusWriteAccess = response[8] + (uint)(response[9] << 8) + (uint)(response[10] << 16) + (uint)(response[11] << 24);
			return status;
		}

		/// <summary>
		/// Packs the same twelve-byte layout that GetModbusSettings reads and sends it with
		/// sub-parameter 10. The returned flag comes from that final write.
		/// </summary>
		public virtual bool SetModbusSettings(ref ushort ModbusPort, ref ushort ModbusTimeout, ref uint ModbusReadAccess, ref uint ModbusWriteAccess)
		{
			byte[] response = new byte[64];
			bool status;
			byte[] request = new byte[64];
			status = SendRequestEx(228, 1, 0, 0, 0, ref request, ref response);
			request[0] = (byte)(ModbusPort & 0xFF);
			request[1] = (byte)((ModbusPort >> 8) & 0xFF);
			request[2] = (byte)(ModbusTimeout & 0xFF);
			request[3] = (byte)((ModbusTimeout >> 8) & 0xFF);
			request[4] = (byte)(ModbusReadAccess & 0xFF);
			request[5] = (byte)((ModbusReadAccess >> 8) & 0xFF);
			request[6] = (byte)((ModbusReadAccess >> 16) & 0xFF);
			request[7] = (byte)((ModbusReadAccess >> 24) & 0xFF);
			request[8] = (byte)(ModbusWriteAccess & 0xFF);
			request[9] = (byte)((ModbusWriteAccess >> 8) & 0xFF);
			request[10] = (byte)((ModbusWriteAccess >> 16) & 0xFF);
			request[11] = (byte)((ModbusWriteAccess >> 24) & 0xFF);
			status = SendRequestEx(228, 10, 0, 0, 0, ref request, ref response);

			return status;
		}
	#endregion


		/// <summary>
		/// Command 202 with sub-parameter 20 returns 128 key states as bits: key i is bit i % 8 of
		/// byte i / 8, so key 10 is bit 2 of byte 1. The status array needs 128 entries; the
		/// request flag is held in code because status names the output.
		/// </summary>
		public virtual bool GetMatrixKeyboardKeyStatus(ref bool[] status)
		{
			bool code = true;

			byte[] request = new byte[64];
			byte[] response = new byte[64];
			code = SendRequestEx(202, 20, 0, 0, 0, ref request, ref response);
			for (int i = 0; i < 128; i++)
			{
				status[i] = (response[i / 8] & (1 << (i % 8))) > 0;
			}
			return code;
		}

		/// <summary>
		/// The header read (sub-parameter 10) supplies configuration, dimensions, pins and macro
		/// bits. Eight further reads with sub-parameters 12 to 19 each return 16 key codes in bytes
		/// 0 to 15 and 16 modifiers in bytes 16 to 31. keycodes, keymodifiers and macro_mapping
		/// each need 128 entries.
		/// </summary>
		public virtual bool GetMatrixKeyboardConfiguration(ref byte configuration, ref byte width, ref byte height, ref byte[] row_pins, ref byte[] column_pins, ref bool[] macro_mapping, ref byte[] keycodes, ref byte[] keymodifiers)
		{
			bool code = true;
			byte[] request = new byte[64];
			byte[] response = new byte[64];

			code = SendRequestEx(202, 10, 0, 0, 0, ref request, ref response);
			configuration = response[0];
			// Dimensions are stored minus one, in nibbles: height in the low nibble, width in the
			// high one. For example, 0x32 decodes to height 3 and width 4.
			height = (byte)((response[1] & 0xF) + 1);
			width = (byte)(((response[1] >> 4) & 0xF) + 1);
			// Row pins 0 to 7 sit in bytes 2 to 9 and rows 8 to 15 in bytes 34 to 41, with the
			// eight column pins between them at bytes 10 to 17. So row_pins needs 16 entries and
			// column_pins needs 8.
			for (int i = 0; i < 8; i++)
			{
				row_pins[i] = response[2 + i];
				column_pins[i] = response[2 + 8 + i];
				row_pins[8 + i] = response[2 + 32 + i];
			}

			for (int i = 0; i < 128; i++)
			{
				// Macro flags form a 128-bit field in bytes 18 to 33: key i is bit i % 8 of byte
				// 18 + i / 8.
				macro_mapping[i] = (response[2 + 16 + i / 8] & (1 << (i % 8))) > 0;
			}

			for (int i = 0; i < 8; i++) // read key mappings
			{
				// Block i covers keys i * 16 to i * 16 + 15. After a failure, && skips the
				// remaining requests, but the copy loop still runs over whatever the response
				// buffer holds.
				code = code && SendRequestEx(202, Convert.ToByte(12 + i), 0, 0, 0, ref request, ref response);
				for (int j = 0; j < 16; j++)
				{
					keycodes[i * 16 + j] = System.Convert.ToByte(response[j]);
					keymodifiers[i * 16 + j] = System.Convert.ToByte(response[16 + j]);
				}
			}
			return code;
		}

		/// <summary>
		/// Reuses the header read (sub-parameter 10) and keeps only byte 43.
		/// </summary>
		public virtual bool GetMatrixKeyboardScanDecimation(ref byte scanDecimation)
		{
			bool code = true;

			byte[] request = new byte[64];
			byte[] response = new byte[64];
			code = SendRequestEx(202, 10, 0, 0, 0, ref request, ref response);
			scanDecimation = response[43];
			return code;
		}

		/// <summary>
		/// Written with its own sub-parameter 50, apart from the header and key block writes.
		/// </summary>
		public virtual bool SetMatrixKeyboardScanDecimation(byte scanDecimation)
		{
			byte[] request = new byte[64];
			byte[] response = new byte[64];
			request[0] = scanDecimation;

			return SendRequestEx(202, 50, 0, 0, 0, ref request, ref response);
		}

		/// <summary>
		/// Writes in three phases: the header with configuration 0, eight key blocks with
		/// sub-parameters 2 to 9, then the header again carrying the real configuration. Each
		/// dimension must be 1 to 16 to fit its nibble. A zero dimension returns false before
		/// anything is sent.
		/// </summary>
		public virtual bool SetMatrixKeyboardConfiguration(ref byte configuration, ref byte width, ref byte height, ref byte[] row_pins, ref byte[] column_pins, ref bool[] macro_mapping, ref byte[] keycodes, ref byte[] keymodifiers)
		{
			bool code = true;
			byte[] request = new byte[64];
			byte[] response = new byte[64];

			request[0] = 0; // initialize

			// For example, width 4 and height 3 encode as (3 << 4) + 2 = 0x32.
			if ((height > 0) && (width > 0))
				request[1] = (byte)(((width - 1) << 4) + ((height - 1) & 0xF));
			else
				return false;

			for (int i = 0; i < 8; i++)
			{
				request[2 + i] = row_pins[i];
				request[2 + 8 + i] = column_pins[i];
				request[2 + 32 + i] = row_pins[8 + i];
			}

			for (int i = 0; i < 128; i++)
			{
				// The request starts zeroed here, so ORing sets exactly the flagged keys' bits.
				if (macro_mapping[i])
					request[2 + 16 + i / 8] |= (byte)(1 << (i % 8));
			}

			// This first result seeds code. Later calls chain with &&, so one failure stops every
			// write after it.
			code = SendRequestEx(202, 1, 0, 0, 0, ref request, ref response);

			for (int i = 0; i < 8; i++) // set key mappings
			{
				for (int j = 0; j < 16; j++)
				{
					// Each block overwrites bytes 0 to 31, reusing the buffer left over from the
					// header write.
					request[j] = keycodes[i * 16 + j];
					request[16 + j] = keymodifiers[i * 16 + j];
				}

				code = code && SendRequestEx(202, (byte)(2 + i), 0, 0, 0, ref request, ref response);
			}

			request[0] = configuration; // ready to apply, last write command

			if ((height > 0) && (width > 0))
				request[1] = (byte)(((width - 1) << 4) + ((height - 1) & 0xF));
			else
				return false;

			// The pins must be written again because the key blocks overwrote bytes 2 to 31.
			for (int i = 0; i < 8; i++)
			{
				request[2 + i] = row_pins[i];
				request[2 + 8 + i] = column_pins[i];
				request[2 + 32 + i] = row_pins[8 + i];
			}

			// Bytes 18 to 31 still hold modifiers from the last key block. Clearing 16 bytes from
			// 18 keeps those values out of the macro bits ORed in next.
			Array.Clear(request, 2 + 16, 16);
			for (int i = 0; i < 128; i++)
			{
				if (macro_mapping[i])
					request[2 + 16 + i / 8] |= (byte)(1 << (i % 8));
			}

			// This last header write, carrying the real configuration, is sent only if every
			// earlier write succeeded.
			code = code && SendRequestEx(202, 1, 0, 0, 0, ref request, ref response);

			return code;
		}

		/// <summary>
		/// Performs the same header and down-key reads as GetMatrixKeyboardConfiguration. Each
		/// block response also carries trigger flags in bytes 32 and 33, and a second pass with
		/// sub-parameters 32 to 39 reads the up-key codes. triggeredKey needs 128 entries.
		/// </summary>
		public virtual bool GetMatrixKeyboardConfiguration_TriggerSupport(ref byte configuration, ref byte width, ref byte height, ref byte[] row_pins, ref byte[] column_pins, ref bool[] macro_mapping, ref byte[] keycodesDown, ref byte[] keymodifiersDown, ref bool[] triggeredKey, ref byte[] keycodesUp, ref byte[] keymodifiersUp)
		{
			bool code = true;
			byte[] request = new byte[64];
			byte[] response = new byte[64];

			code = SendRequestEx(202, 10, 0, 0, 0, ref request, ref response);
			configuration = response[0];
			height = (byte)((response[1] & 0xF) + 1);
			width = (byte)(((response[1] >> 4) & 0xF) + 1);
			for (int i = 0; i < 8; i++)
			{
				row_pins[i] = response[2 + i];
				column_pins[i] = response[2 + 8 + i];
				row_pins[8 + i] = response[2 + 32 + i];
			}

			for (int i = 0; i < 128; i++)
			{
				macro_mapping[i] = (response[2 + 16 + i / 8] & (1 << (i % 8))) > 0;
			}

			for (int i = 0; i < 8; i++) // read key mappings
			{
				code = code && SendRequestEx(202, Convert.ToByte(12 + i), 0, 0, 0, ref request, ref response);
				for (int j = 0; j < 16; j++)
				{
					keycodesDown[i * 16 + j] = System.Convert.ToByte(response[j]);
					keymodifiersDown[i * 16 + j] = System.Convert.ToByte(response[16 + j]);
				}
				for (int j = 0; j < 8; j++)
				{
					// Byte 32 holds the flags for the first eight keys of the block and byte 33
					// those for the next eight. For example, in block 2, bit 1 of byte 33 sets
					// triggeredKey[2 * 16 + 8 + 1] = triggeredKey[41].
					triggeredKey[i * 16 + j] = (response[32] & (byte)(1 << j)) > 0;
				}
				for (int j = 0; j < 8; j++)
				{
					triggeredKey[i * 16 + 8 + j] = (response[33] & (byte)(1 << j)) > 0;
				}
			}
			// Up-key blocks use the same 16-plus-16 layout, read with sub-parameters 32 to 39.
			for (int i = 0; i < 8; i++) // read key mappings
			{
				code = code && SendRequestEx(202, Convert.ToByte(32 + i), 0, 0, 0, ref request, ref response);
				for (int j = 0; j < 16; j++)
				{
					keycodesUp[i * 16 + j] = System.Convert.ToByte(response[j]);
					keymodifiersUp[i * 16 + j] = System.Convert.ToByte(response[16 + j]);
				}
			}
			return code;
		}

		/// <summary>
		/// Follows the three-phase write of SetMatrixKeyboardConfiguration. It adds trigger bytes
		/// 32 and 33 to each down-key block (sub-parameters 2 to 9) and an up-key pass with
		/// sub-parameters 22 to 29 before the final header write.
		/// </summary>
		public virtual bool SetMatrixKeyboardConfiguration_TriggerSupport(ref byte configuration, ref byte width, ref byte height, ref byte[] row_pins, ref byte[] column_pins, ref bool[] macro_mapping, ref byte[] keycodesDown, ref byte[] keymodifiersDown, ref bool[] triggeredKey, ref byte[] keycodesUp, ref byte[] keymodifiersUp)
		{
			bool code = true;
			byte[] request = new byte[64];
			byte[] response = new byte[64];

			byte temp = 0;

			request[0] = 0; // initialize

			if ((height > 0) && (width > 0))
				request[1] = (byte)(((width - 1) << 4) + ((height - 1) & 0xF));
			else
				return false;

			for (int i = 0; i < 8; i++)
			{
				request[2 + i] = row_pins[i];
				request[2 + 8 + i] = column_pins[i];
				request[2 + 32 + i] = row_pins[8 + i];
			}

			for (int i = 0; i < 128; i++)
			{
				if (macro_mapping[i])
					request[2 + 16 + i / 8] |= (byte)(1 << (i % 8));
			}

			code = SendRequestEx(202, 1, 0, 0, 0, ref request, ref response);

			for (int i = 0; i < 8; i++) // set key mappings
			{
				for (int j = 0; j < 16; j++)
				{
					request[j] = keycodesDown[i * 16 + j];
					request[16 + j] = keymodifiersDown[i * 16 + j];
				}
				// temp is reset before each byte so that bits from the previous block or half
				// cannot carry over.
				temp = 0;
				for (int j = 0; j < 8; j++)
				{
					if (triggeredKey[i * 16 + j])
						temp |= (byte)(1 << j);
				}
				request[32] = temp;
				temp = 0;
				for (int j = 0; j < 8; j++)
				{
					if (triggeredKey[i * 16 + 8 + j])
						temp |= (byte)(1 << j);
				}
				request[33] = temp;
				code = code && SendRequestEx(202, (byte)(2 + i), 0, 0, 0, ref request, ref response);
			}

			for (int i = 0; i < 8; i++) // set key mappings
			{
				for (int j = 0; j < 16; j++)
				{
					request[j] = keycodesUp[i * 16 + j];
					request[16 + j] = keymodifiersUp[i * 16 + j];
				}
				// This loop rewrites only bytes 0 to 31, so bytes 32 and 33 still carry the last
				// down-key block's trigger flags.
				code = code && SendRequestEx(202, (byte)(22 + i), 0, 0, 0, ref request, ref response);
			}

			request[0] = configuration; // ready to apply, last write command

			if ((height > 0) && (width > 0))
				request[1] = (byte)(((width - 1) << 4) + ((height - 1) & 0xF));
			else
				return false;

			for (int i = 0; i < 8; i++)
			{
				request[2 + i] = row_pins[i];
				request[2 + 8 + i] = column_pins[i];
				request[2 + 32 + i] = row_pins[8 + i];
			}

			// Clears bytes 18 to 33, which hold the up-key data and trigger bytes, before the
			// macro bits are ORed in.
			Array.Clear(request, 2 + 16, 16);
			for (int i = 0; i < 128; i++)
			{
				if (macro_mapping[i])
					request[2 + 16 + i / 8] |= (byte)(1 << (i % 8));
			}

			code = code && SendRequestEx(202, 1, 0, 0, 0, ref request, ref response);

			return code;
		}

		/// <summary>
		/// Reads no macro bits. Byte 42, just past row pins 8 to 15, holds the alternate function
		/// value. Key set 1 comes from sub-parameters 12 to 19 and key set 2 from sub-parameters 32
		/// to 39.
		/// </summary>
		public virtual bool GetMatrixKeyboardConfiguration_AlternateFunctionSupport(ref byte configuration, ref byte alternateFunction, ref byte width, ref byte height, ref byte[] row_pins, ref byte[] column_pins, ref byte[] keycodes1, ref byte[] keymodifiers1, ref byte[] keycodes2, ref byte[] keymodifiers2)
		{
			bool code = true;
			byte[] request = new byte[64];
			byte[] response = new byte[64];

			code = SendRequestEx(202, 10, 0, 0, 0, ref request, ref response);
			configuration = response[0];
			height = (byte)((response[1] & 0xF) + 1);
			width = (byte)(((response[1] >> 4) & 0xF) + 1);
			for (int i = 0; i < 8; i++)
			{
				row_pins[i] = response[2 + i];
				column_pins[i] = response[2 + 8 + i];
				row_pins[8 + i] = response[2 + 32 + i];
			}

			alternateFunction = response[2 + 40];

			for (int i = 0; i < 8; i++) // read key mappings
			{
				code = code && SendRequestEx(202, Convert.ToByte(12 + i), 0, 0, 0, ref request, ref response);
				for (int j = 0; j < 16; j++)
				{
					keycodes1[i * 16 + j] = System.Convert.ToByte(response[j]);
					keymodifiers1[i * 16 + j] = System.Convert.ToByte(response[16 + j]);
				}
			}
			for (int i = 0; i < 8; i++) // read key mappings
			{
				code = code && SendRequestEx(202, Convert.ToByte(32 + i), 0, 0, 0, ref request, ref response);
				for (int j = 0; j < 16; j++)
				{
					keycodes2[i * 16 + j] = System.Convert.ToByte(response[j]);
					keymodifiers2[i * 16 + j] = System.Convert.ToByte(response[16 + j]);
				}
			}

			return code;
		}

		/// <summary>
		/// Uses the same three-phase write. Key set 1 goes out with sub-parameters 2 to 9, key set
		/// 2 with sub-parameters 22 to 29, and the final header carries the alternate function in
		/// byte 42 instead of macro bits.
		/// </summary>
		public virtual bool SetMatrixKeyboardConfiguration_AlternateFunctionSupport(ref byte configuration, ref byte alternateFunction, ref byte width, ref byte height, ref byte[] row_pins, ref byte[] column_pins, ref byte[] keycodes1, ref byte[] keymodifiers1, ref byte[] keycodes2, ref byte[] keymodifiers2)
		{
			bool code = true;
			byte[] request = new byte[64];
			byte[] response = new byte[64];

			request[0] = 0; // initialize

			if ((height > 0) && (width > 0))
				request[1] = (byte)(((width - 1) << 4) + ((height - 1) & 0xF));
			else
				return false;

			for (int i = 0; i < 8; i++)
			{
				request[2 + i] = row_pins[i];
				request[2 + 8 + i] = column_pins[i];
				request[2 + 32 + i] = row_pins[8 + i];
			}

			// Bytes 18 to 33 are zero in this first header because the request is new.
			code = SendRequestEx(202, 1, 0, 0, 0, ref request, ref response);

			for (int i = 0; i < 8; i++) // set key mappings
			{
				for (int j = 0; j < 16; j++)
				{
					request[j] = keycodes1[i * 16 + j];
					request[16 + j] = keymodifiers1[i * 16 + j];
				}
				// Zeroing bytes 32 and 33 sends key set 1 with no trigger flags set.
				request[32] = 0;
				request[33] = 0;
				code = code && SendRequestEx(202, (byte)(2 + i), 0, 0, 0, ref request, ref response);

			}
			for (int i = 0; i < 8; i++) // set key mappings
			{
				for (int j = 0; j < 16; j++)
				{
					request[j] = keycodes2[i * 16 + j];
					request[16 + j] = keymodifiers2[i * 16 + j];
				}
				code = code && SendRequestEx(202, (byte)(22 + i), 0, 0, 0, ref request, ref response);
			}

			request[0] = configuration; // ready to apply, last write command

			if ((height > 0) && (width > 0))
				request[1] = (byte)(((width - 1) << 4) + ((height - 1) & 0xF));
			else
				return false;

			for (int i = 0; i < 8; i++)
			{
				request[2 + i] = row_pins[i];
				request[2 + 8 + i] = column_pins[i];
				request[2 + 32 + i] = row_pins[8 + i];
			}
			// Bytes 18 to 33 still hold the last key block; they carry no macro bits here.
			Array.Clear(request, 2 + 16, 16);
			// Byte 42 is written only in the final header, never in the initial one.
			request[2 + 40] = alternateFunction;

			code = code && SendRequestEx(202, 1, 0, 0, 0, ref request, ref response);
			return code;
		}

		/// <summary>
		/// Returns false without sending if either array does not hold exactly six entries.
		/// </summary>
		public virtual bool SetPWMOutputs(ref bool[] channels, ref uint period, ref uint[] duty_values)
		{
			bool code = true;
			byte[] request = new byte[64];
			byte[] response = new byte[64];
			if ((channels.Length != 6) || (duty_values.Length != 6))
			{
				return false;
			}
			// Layout: byte 0 holds the enable bits, one per channel (channels 0 and 2 give 0x05).
			// Bytes 1 to 24 hold six 32-bit little-endian duty values, and bytes 25 to 28 hold the
			// period. Both arrays are indexed 0 to 5, so each must hold six entries.
			for (int i = 0; i < 6; i++)
			{
				// request[0] starts at zero, so only the bits of enabled channels are set.
				if (channels[i])
					request[0] |= (byte)(1 << i);
				request[1 + i * 4] = (byte)(duty_values[i] & 0xFF);
				request[2 + i * 4] = (byte)((duty_values[i] >> 8) & 0xFF);
				request[3 + i * 4] = (byte)((duty_values[i] >> 16) & 0xFF);
				request[4 + i * 4] = (byte)((duty_values[i] >> 24) & 0xFF);
			}
			request[25] = (byte)(period & 0xFF);
			request[26] = (byte)((period >> 8) & 0xFF);
			request[27] = (byte)((period >> 16) & 0xFF);
			request[28] = (byte)((period >> 24) & 0xFF);
			// Command 203 with sub-parameter 1 writes enables, duties and period together.
			code = SendRequestEx(203, 1, 0, 0, 0, ref request, ref response);

			return code;
		}

        /// <summary>
        /// Casts each value to uint unchecked, so -1 becomes 4294967295. The loop reads
        /// duty_values[0] to [5] before any length check, so a shorter array throws. The copy
        /// always has six entries, so a longer int array is accepted and only its first six values
        /// are used.
        /// </summary>
        public virtual bool SetPWMOutputs(ref bool[] channels, ref int period, ref int[] duty_values)
        {
            uint[] duty_valuesU = new uint[6];
            for (int i = 0; i < 6; i++) duty_valuesU[i] = (uint)duty_values[i];
            uint periodU = (uint)period;
            return SetPWMOutputs(ref channels, ref periodU, ref duty_valuesU);
        }

		public virtual bool SetPWMOutputsFast(ref uint[] duty_values)
		{
			// Device types 0, 1 and 2 take the full set. The current enable bits and period are
			// read back first, so that only the duty values change; if that read fails, nothing is
			// written.
			if ((GetDeviceType() == (int)eDeviceTypes.PoKeys55v1) || (GetDeviceType() == (int)eDeviceTypes.PoKeys55v2) || (GetDeviceType() == (int)eDeviceTypes.PoKeys55v3))
			{
				bool[] channels = new bool[6];
				uint period = 0;
				uint[] duty = new uint[6];
				if (!GetPWMOutputs(ref channels, ref period, ref duty)) return false;
				return SetPWMOutputs(ref channels, ref period, ref duty_values);
			}
			// Other device types get a single write with third argument 1. Byte 0, which holds the
			// enable bits in the full write, stays zero, and the period bytes are left unfilled.
			bool code = true;
			byte[] request = new byte[64];
			byte[] response = new byte[64];
			if (duty_values.Length != 6)
			{
				return false;
			}
			for (int i = 0; i < 6; i++)
			{
				request[1 + i * 4] = (byte)(duty_values[i] & 0xFF);
				request[2 + i * 4] = (byte)((duty_values[i] >> 8) & 0xFF);
				request[3 + i * 4] = (byte)((duty_values[i] >> 16) & 0xFF);
				request[4 + i * 4] = (byte)((duty_values[i] >> 24) & 0xFF);
			}
			code = SendRequestEx(203, 1, 1, 0, 0, ref request, ref response);
			return code;
		}

		/// <summary>
		/// Reads with sub-parameter 0 and fills the outputs even if the request failed. If either
		/// array length is not six, it returns false without sending.
		/// </summary>
		public virtual bool GetPWMOutputs(ref bool[] channels, ref uint period, ref uint[] duty_values)
		{
			bool code = true;
			byte[] request = new byte[64];
			byte[] response = new byte[64];
			if ((channels.Length != 6) || (duty_values.Length != 6))
			{
				return false;
			}
			code = SendRequestEx(203, 0, 0, 0, 0, ref request, ref response);
			for (int i = 0; i < 6; i++)
			{
				channels[i] = (response[0] & (1 << i)) > 0;
				duty_values[i] = response[1 + i * 4];
				duty_values[i] += (uint)(response[2 + i * 4]) << 8;
				duty_values[i] += (uint)(response[3 + i * 4]) << 16;
				duty_values[i] += (uint)(response[4 + i * 4]) << 24;
			}
			// Decodes with the same little-endian order as the duty values, using multiplication.
			// For example, bytes 0x40, 0x0D, 0x03, 0x00 give 64 + 13 * 256 + 3 * 65536 = 200000.
			period = response[25] + (uint)(response[26]) * 256 + (uint)(response[27]) * 256 * 256 + (uint)(response[28]) * 256 * 256 * 256;

			return code;
		}

		/// <summary>
		/// Returns a fixed rate chosen by device type: types 10 and above give 25000000, and lower
		/// types give 12000000.
		/// </summary>
		public virtual int GetPWMFrequency()
		{
			if (GetDeviceType() >= 10)
			{
				return 25000000; //HiSpeed series
			}
			else
			{
				return 12000000;
			}
		}

		/// <summary>
		/// Sends option, rows and cols as request parameters with command 208, along with an 8-byte
		/// data buffer that stays all zero.
		/// </summary>
		public virtual bool LCDSetSettings(byte option, byte rows, byte cols)
		{
			byte[] data = new byte[8];
			bool res = SendRequest(208, 0, option, rows, cols, ref data, 0);
			return res;
		}

	}

}
