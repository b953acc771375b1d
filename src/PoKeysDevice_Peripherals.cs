/*
 * Exposes the device's peripheral features as methods that each turn one call into one or more
 * command requests: a character LCD, two LED matrices, a 10-byte auxiliary output bus, SPI, UART,
 * I2C, 1-Wire, PoNET modules and a raw real-time mode. Most methods fill a zeroed 8- or 64-byte
 * buffer and pass a command code, a subcommand and up to three parameter bytes to SendRequest,
 * SendRequestEx or their Full variants. They return that call's success flag and copy chosen reply
 * bytes into ref arguments. Longer operations, such as some PoNET reads and the bootloader steps,
 * send a start request and then poll with a second request, sleeping between polls. The real-time
 * methods skip those helpers, build raw HID reports themselves and share the RequestID counter,
 * which each of them increments on every call.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using System.Net.Sockets;

namespace PoKeysDevice_DLL
{
	public partial class PoKeysDevice : IPoKeysDevice
	{
		#region LCD functions
		/// <summary>
		/// The LCD writes share request code 209 and differ by subcommand. These 8-byte-buffer
		/// calls put their argument in the first parameter byte and return only the transport
		/// result, ignoring the reply contents.
		/// </summary>
		public virtual bool LCDSetMode(byte mode)
		{
			byte[] hidBuffer = new byte[8];
			bool retVal = SendRequest(209, 128, mode, 0, 0, ref hidBuffer, 0);
			return retVal;
		}

		public virtual bool LCDCustomCommand(byte cmdByte)
		{
			byte[] hidBuffer = new byte[8];
			bool retVal = SendRequest(209, 97, cmdByte, 0, 0, ref hidBuffer, 0);
			return retVal;
		}

		public virtual bool LCDCustomData(byte dataByte)
		{
			byte[] hidBuffer = new byte[8];
			bool retVal = SendRequest(209, 98, dataByte, 0, 0, ref hidBuffer, 0);
			return retVal;
		}

		/// <summary>
		/// Reads with code 208 and takes option, rows and columns from reply bytes 2, 3 and 4. The
		/// ref outputs are assigned whether or not the request succeeded, so check the return value
		/// before relying on them.
		/// </summary>
		public virtual bool LCDGetSettings(ref byte option, ref byte rows, ref byte cols)
		{
			byte[] hidBuffer = new byte[8];
			bool retVal = SendRequest(208, 1, 0, 0, 0, ref hidBuffer, 0);
			option = hidBuffer[2];
			rows = hidBuffer[3];
			cols = hidBuffer[4];
			return retVal;
		}
		public virtual bool LCDInit()
		{
			byte[] hidBuffer = new byte[8];
			bool retVal = SendRequest(209, 0, 0, 0, 0, ref hidBuffer, 0);
			return retVal;
		}

		public virtual bool LCDClear()
		{
			byte[] hidBuffer = new byte[8];
			bool retVal = SendRequest(209, 16, 0, 0, 0, ref hidBuffer, 0);
			return retVal;
		}

		public virtual bool LCDGotoXY(byte x, byte y)
		{
			byte[] hidBuffer = new byte[8];
			bool retVal = SendRequest(209, 32, x, y, 0, ref hidBuffer, 0);
			return retVal;
		}

		public virtual bool LCDPrint(String LCDText)
		{
			byte[] buffer = new byte[64];
			bool retVal;
			// A null LCDText throws here, because ToCharArray is called on it.
			char[] textChar = LCDText.ToCharArray();
			byte[] textData = new byte[64];

			// At most 25 characters are sent. Each char is cast to a byte, so only its low 8 bits
			// survive, and positions past the end of the text stay 0. For example, "Hi" yields
			// 0x48, 0x69 and then 23 zero bytes, while a 30-character string loses its last 5
			// characters.
			for (int i = 0; i < 25; i++)
			{
				if (i < textChar.Length) textData[i] = (byte)textChar[i];
				else textData[i] = 0;
			}

			retVal = SendRequestEx(209, 48, 0, 0, 0, ref textData, ref buffer);

			return retVal;
		}

		/// <summary>
		/// Sends one character in payload byte 0. As in LCDPrint, only the char's low 8 bits are
		/// kept.
		/// </summary>
		public virtual bool LCDPutc(char character)
		{
			byte[] buffer = new byte[64];
			bool retVal;
			byte[] textData = new byte[64];
			textData[0] = (byte)character;

			retVal = SendRequestEx(209, 49, 0, 0, 0, ref textData, ref buffer);

			return retVal;
		}

		public virtual bool LCDSetEntryMode(byte CursorMoveDirection, byte DisplayShift)
		{
			byte[] buffer = new byte[64];
			bool retVal;
			byte[] textData = new byte[64];
			textData[0] = CursorMoveDirection;
			textData[1] = DisplayShift;

			retVal = SendRequestEx(209, 80, 0, 0, 0, ref textData, ref buffer);

			return retVal;
		}

		/// <summary>
		/// The three flags go out unchecked as raw bytes in payload positions 0 to 2.
		/// </summary>
		public virtual bool LCDDisplayOnOffControl(byte DisplayOnOff, byte CursorOnOff, byte CursorBlinkingOnOff)
		{
			byte[] buffer = new byte[64];
			bool retVal;
			byte[] textData = new byte[64];

			textData[0] = DisplayOnOff;
			textData[1] = CursorOnOff;
			textData[2] = CursorBlinkingOnOff;

			retVal = SendRequestEx(209, 96, 0, 0, 0, ref textData, ref buffer);

			return retVal;
		}

		/// <summary>
		/// characterData must hold at least 8 bytes, or the copy loop throws
		/// IndexOutOfRangeException. The 8 pattern bytes follow the character code in payload bytes
		/// 1 to 8.
		/// </summary>
		public virtual bool LCDDefineCustomCharacter(Byte CharacterCode, byte[] characterData)
		{
			byte[] buffer = new byte[64];
			bool retVal;
			byte[] textData = new byte[64];

			textData[0] = CharacterCode;
			for (int i = 0; i < 8; i++)
				textData[1 + i] = characterData[i];

			retVal = SendRequestEx(209, 64, 0, 0, 0, ref textData, ref buffer);

			return retVal;
		}
		#endregion

		#region MLD-LED functions

		/// <summary>
		/// Enable flags become bits 0 and 1 of one byte. Each matrix's size packs rows into the low
		/// nibble and columns into the high nibble, and anything above 15 is masked off. Example:
		/// rows1 = 8 and cols1 = 5 give 8 + 5 * 16 = 88 (0x58); enabling only matrix 2 sends 2.
		/// </summary>
		public virtual bool MatrixLEDSetSettings(bool enabled1, byte rows1, byte cols1, bool enabled2, byte rows2, byte cols2)
		{
			byte[] hidBuffer = new byte[8];
			bool retVal = SendRequest(213, 0, (byte)((enabled1 ? 1 : 0) + (enabled2 ? 2 : 0)),
				(byte)((rows1 & 0xF) + (cols1 & 0xF) * 16), (byte)((rows2 & 0xF) + (cols2 & 0xF) * 16), ref hidBuffer, 0);
			return retVal;
		}

		/// <summary>
		/// Reverses the packing in MatrixLEDSetSettings. A reply byte 3 of 0x58 yields rows1 = 8
		/// and cols1 = 5. The outputs are written even when the request fails.
		/// </summary>
		public virtual bool MatrixLEDGetSettings(ref bool enabled1, ref byte rows1, ref byte cols1, ref bool enabled2, ref byte rows2, ref byte cols2)
		{
			byte[] hidBuffer = new byte[8];
			bool retVal = SendRequest(213, 1, 0, 0, 0, ref hidBuffer, 0);
			enabled1 = (hidBuffer[2] & 0x01) > 0;
			enabled2 = (hidBuffer[2] & 0x02) > 0;
			rows1 = (byte)(hidBuffer[3] & 0x0F);
			cols1 = (byte)((hidBuffer[3] >> 4) & 0x0F);
			rows2 = (byte)(hidBuffer[4] & 0x0F);
			cols2 = (byte)((hidBuffer[4] >> 4) & 0x0F);
			return retVal;
		}

		//MATRIX LED 1
		public virtual bool MatrixLED1Update(byte[] data)
		{
			// Copies exactly the first 8 bytes of data, so data needs at least 8 elements, and
			// sends them with subcommand 1 of code 214.
			byte[] buffer = new byte[64];
			bool retVal;
			byte[] sData = new byte[64];

			for (int i = 0; i < 8; i++) sData[i] = data[i];

			retVal = SendRequestEx(214, 1, 0, 0, 0, ref sData, ref buffer);

			return retVal;
		}

		public virtual bool MatrixLED1ClearAll(bool invert)
		{
			byte[] buffer = new byte[64];
			bool retVal;
			byte[] sData = new byte[64];

			// A clear is the same subcommand as Update, sent with a constant pattern: every row
			// byte is 0xFF when invert is set, otherwise 0x00.
			for (int i = 0; i < 8; i++) sData[i] = (byte)(invert ? 0xFF : 0x00);

			retVal = SendRequestEx(214, 1, 0, 0, 0, ref sData, ref buffer);

			return retVal;
		}

		public virtual bool MatrixLED1SetPixel(byte row, byte column, bool value)
		{
			byte[] buffer = new byte[64];
			bool retVal;

			// Setting and clearing a pixel are separate subcommands (5 and 6 here, 15 and 16 for
			// matrix 2) that take row and column as parameters. This changes one pixel without
			// resending the whole frame.
			if (value) retVal = SendRequest(214, 5, row, column, 0, ref buffer, 0);
			else retVal = SendRequest(214, 6, row, column, 0, ref buffer, 0);

			return retVal;
		}
		//END MATRIX LED 1
		//MATRIX LED 2
		public virtual bool MatrixLED2Update(byte[] data)
		{
			// Matrix 2 mirrors matrix 1, using subcommand 11 in place of 1.
			byte[] buffer = new byte[64];
			bool retVal;
			byte[] sData = new byte[64];

			for (int i = 0; i < 8; i++) sData[i] = data[i];

			retVal = SendRequestEx(214, 11, 0, 0, 0, ref sData, ref buffer);

			return retVal;
		}

		public virtual bool MatrixLED2ClearAll(bool invert)
		{
			byte[] buffer = new byte[64];
			bool retVal;
			byte[] sData = new byte[64];

			for (int i = 0; i < 8; i++) sData[i] = (byte)(invert ? 0xFF : 0x00);

			retVal = SendRequestEx(214, 11, 0, 0, 0, ref sData, ref buffer);

			return retVal;
		}

		public virtual bool MatrixLED2SetPixel(byte row, byte column, bool value)
		{
			byte[] buffer = new byte[64];
			bool retVal;

			if (value) retVal = SendRequest(214, 15, row, column, 0, ref buffer, 0);
			else retVal = SendRequest(214, 16, row, column, 0, ref buffer, 0);

			return retVal;
		}
		//END MATRIX LED 2
		#endregion

		#region Auxiliary bus functions
		public virtual bool AuxilaryBusSetData(byte auxilaryBusEnabled, byte moduleID, byte outputID, bool outputState)
		{
			// Changes one output bit by read-modify-write: the full 10-byte state is read, one bit
			// of byte moduleID is changed, and all 10 bytes are written back. A moduleID above 9
			// or an outputID above 7 returns false before any request is sent.
			byte[] buffer = new byte[10];
			if (moduleID > 9) return false;
			if (outputID > 7) return false;
			// If this read fails, nothing is written back.
			if (!AuxilaryBusGetData(ref buffer)) return false;
			// Example: moduleID 2 and outputID 3 give the mask 1 << 3 = 0x08. Setting ORs the mask
			// into buffer[2]; clearing ANDs it with ~0x08 = 0xF7. The other seven bits keep the
			// values just read.
			if (outputState) buffer[moduleID] |= (byte)(1 << outputID);
			else buffer[moduleID] &= (byte)(~(1 << outputID));
			// The subcommand sent is the caller's auxilaryBusEnabled, not a value read from the
			// device. Bytes for other modules are resent as they were read.
			return AuxilaryBusSetData(auxilaryBusEnabled, buffer);
		}

		/// <summary>
		/// auxilaryBusEnabled is sent as the subcommand of code 218. dataBytes must hold at least
		/// 10 bytes, and only those 10 are sent.
		/// </summary>
		public virtual bool AuxilaryBusSetData(byte auxilaryBusEnabled, byte[] dataBytes)
		{
			byte[] buffer = new byte[64];
			bool retVal;
			byte[] sData = new byte[64];
			for (int i = 0; i < 10; i++)
			{
				sData[i] = dataBytes[i];
			}

			retVal = SendRequestEx(218, auxilaryBusEnabled, 0, 0, 0, ref sData, ref buffer);

			return retVal;
		}

		public virtual bool AuxilaryBusSetDataBytes(byte auxilaryBusEnabled, byte data1, byte data2, byte data3, byte data4, byte data5, byte data6, byte data7, byte data8, byte data9, byte data10)
		{
			byte[] buffer = new byte[64];
			bool retVal;
			byte[] sData = new byte[64];
			sData[0] = data1;
			sData[1] = data2;
			sData[2] = data3;
			sData[3] = data4;
			sData[4] = data5;
			sData[5] = data6;
			sData[6] = data7;
			sData[7] = data8;
			sData[8] = data9;
			sData[9] = data10;

			retVal = SendRequestEx(218, auxilaryBusEnabled, 0, 0, 0, ref sData, ref buffer);
			return retVal;
		}

		/// <summary>
		/// Puts the connection byte in the first parameter position; the other two write overloads
		/// send 0 there.
		/// </summary>
		public virtual bool AuxilaryBusSetData(byte auxilaryBusEnabled, byte auxilaryBusConnection, byte[] dataBytes)
		{
			byte[] buffer = new byte[64];
			bool retVal;
			byte[] sData = new byte[64];

			for (int i = 0; i < 10; i++)
			{
				sData[i] = dataBytes[i];
			}

			retVal = SendRequestEx(218, auxilaryBusEnabled, auxilaryBusConnection, 0 , 0, ref sData, ref buffer);

			return retVal;
		}

		/// <summary>
		/// Uses the same code and subcommand (218, 2) as the array read below, but through
		/// SendRequest with an 8-byte buffer. The enable value comes from reply byte 1.
		/// </summary>
		public virtual bool AuxilaryBusGetData(ref byte auxilaryBusEnabled)
		{
			byte[] hidBuffer = new byte[8];
			bool retVal = SendRequest(218, 2, 0, 0, 0, ref hidBuffer, 0);
			auxilaryBusEnabled = hidBuffer[1];
			return retVal;
		}

		/// <summary>
		/// dataBytes must already have at least 10 elements. Reply bytes 0 to 9 are copied into it
		/// even when the request failed.
		/// </summary>
		public virtual bool AuxilaryBusGetData(ref byte[] dataBytes)
		{
			byte[] buffer = new byte[64];
			bool retVal;
			byte[] sData = new byte[64];

			retVal = SendRequestEx(218, 2, 0, 0, 0, ref sData, ref buffer);

			for (int i = 0; i < 10; i++)
			{
				dataBytes[i] = buffer[i];
			}

			return retVal;
		}

		/// <summary>
		/// Works like the single-value overload and also takes the connection byte from reply byte
		/// 2.
		/// </summary>
		public virtual bool AuxilaryBusGetData(ref byte auxilaryBusEnabled, ref byte auxilaryBusConnection)
		{
			byte[] hidBuffer = new byte[8];
			bool retVal = SendRequest(218, 2, 0, 0, 0, ref hidBuffer, 0);
			auxilaryBusEnabled = hidBuffer[1];
			auxilaryBusConnection = hidBuffer[2];
			return retVal;
		}

		public virtual bool AuxilaryBusPause()
		{
			byte[] hidBuffer = new byte[8];
			bool retVal = SendRequest(218, 10, 0, 0, 0, ref hidBuffer, 0);
			return retVal;
		}

		public virtual bool AuxilaryBusResume()
		{
			byte[] hidBuffer = new byte[8];
			bool retVal = SendRequest(218, 11, 0, 0, 0, ref hidBuffer, 0);
			return retVal;
		}
		#endregion

		#region SPI
		/// <summary>
		/// Sends up to 55 bytes, passing the byte count and chip-select pin as parameters. Success
		/// needs both a good transport result and reply byte 3 equal to 1.
		/// </summary>
		public virtual bool SPIWrite(byte[] data, int length,int pinCS)
		{
			byte[] buffer = new byte[64];
			bool retVal;
			byte[] sData = new byte[64];
			int l = length;
			// Length is capped at 55 data bytes per request before it is sent as a byte.
			if (l > 48 + 7) l = 48 + 7;
			// A negative length sends an empty transfer rather than failing.
			if (l < 0) l = 0;
			for (int i = 0; i < l; i++)
				sData[i] = data[i];

			retVal = SendRequestExFull(229, 0x10, (byte)l, (byte)pinCS, 0, ref sData, ref buffer);

			if (buffer[3]==1) return retVal;
			return false;
		}

		/// <summary>
		/// Asks for l bytes, with l clamped to 0..55, and reports the device status from reply byte
		/// 3. data is filled from reply offset 8 only when that status is 1, so it must then have
		/// room for l bytes.
		/// </summary>
		public virtual bool SPIRead(int length, ref int status, ref byte[] data)
		{
			byte[] buffer = new byte[64];
			byte[] sData = new byte[64];

			bool retVal;
			int l = length;
			if (l > 48 + 7) l = 48 + 7;
			if (l < 0) l = 0;
			retVal = SendRequestExFull(229, 0x20, (byte)l, 0, 0, ref sData, ref buffer);
			if (!retVal) return false;

			status = buffer[3];
			if (buffer[3] == 1)
			{
				for (int i = 0; i < l; i++)
					data[i] = buffer[8 + i];
			}

			// True only means the request went through. Check status to know whether data was
			// written.
			return true;
		}

		public virtual bool SPItest(byte[] data)
		{
			bool retVal=true;

			return retVal;
		}

		/// <summary>
		/// prescaler and format are sent unchanged as the two parameter bytes of subcommand 0x01.
		/// </summary>
		public virtual bool SPIconfigure(byte prescaler, byte format)
		{
			byte[] buffer = new byte[64];
			byte[] sData = new byte[64];

			bool retVal = SendRequestExFull(229, 0x01, prescaler, format , 0, ref sData, ref buffer);
			return retVal;
		}

		#endregion

		#region UART functions
		public virtual bool UARTconfigure(UInt32 baudrate, byte format, int interfaceID)
		{
			byte[] buffer = new byte[64];
			byte[] sData = new byte[64];
			// BitConverter uses the machine's byte order, which is little-endian on common
			// platforms. So 115200 = 0x0001C200 lands in payload bytes 0 to 3 as 00 C2 01 00.
			BitConverter.GetBytes(baudrate).CopyTo(sData, 0);

			// The & 0x7F clears the top bit of format, so 0x83 is sent as 0x03. The interface
			// number is passed as a byte parameter.
			bool retVal = SendRequestExFull(222, 0x10, (byte)interfaceID, (byte)(format&0x7F), 0, ref sData, ref buffer);
			return retVal;
		}

		/// <summary>
		/// Sends data in chunks of at most 55 bytes and advances by the count the device reports.
		/// Example with 120 bytes, all accepted: bytes 0–54, then 55–109, then the last 10, after
		/// which l becomes 0 and the loop ends.
		/// </summary>
		public virtual bool UARTWrite(byte[] data, int interfaceID)
		{
			byte[] buffer = new byte[64];
			byte[] sData = new byte[64];
			// An empty array skips the loop and returns true without sending anything; a null
			// array throws.
			int length = data.Length;
			int l = length;
			int pos = 0;

			while (l > 0)
			{
				if (l > 55) l = 55;
			
				for (int i = 0; i < l; i++)
					sData[i] = data[i + pos];
				// A failed request ends the call. A reported count of 0 repeats the same chunk.
				if (!SendRequestExFull(222, 0x20, (byte)interfaceID, (byte)l, 0, ref sData, ref buffer))
					return false;

				// Reply byte 3 is the number of bytes accepted. Because pos advances by that
				// count, a partial acceptance makes the next chunk start at the first byte not yet
				// accepted.
				int transfer = buffer[3];
				if (transfer <= l)
				{
					pos += transfer;
					l = length - pos;
				}
				else
				{
					// A reported count larger than the chunk just sent is treated as failure.
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns a new array sized to the reported count. A failed request also gives an empty
		/// array, so length alone cannot tell failure from no data.
		/// </summary>
		public virtual byte[] UARTRead(int interfaceID)
		{
			byte[] buffer = new byte[64];
			byte[] sData = new byte[64];

			bool retVal = SendRequestExFull(222, 0x30, (byte)interfaceID, 0, 0, ref sData, ref buffer);
			if (!retVal) return new byte[0];

			int l = buffer[3];
			// The count from reply byte 3 is capped at 56 because the data starts at offset 8 of a
			// 64-byte buffer, and 8 + 56 = 64.
			if (l > 56) l = 56;
			byte[] outBuffer = new byte[l];

			Array.Copy(buffer, 8, outBuffer, 0, l);

			return outBuffer;
		}
		#endregion

		#region I2C
		/// <summary>
		/// activated maps to subcommand 1 or 0 of code 219. I2CGetStatus uses subcommand 2 and
		/// reads the flag from reply byte 2.
		/// </summary>
		public virtual bool I2CSetStatus(bool activated)
		{
			byte[] hidBuffer = new byte[64];
			bool retVal = SendRequest(219, (byte)(activated ? 1 : 0), 0, 0, 0, ref hidBuffer, 0);
			return retVal;
		}

		public virtual bool I2CGetStatus(ref bool activated)
		{
			byte[] hidBuffer = new byte[64];
			bool retVal = SendRequest(219, 2, 0, 0, 0, ref hidBuffer, 0);
			activated = hidBuffer[2] > 0;
			return retVal;
		}

		public virtual bool I2CStartWrite(byte address, byte length, byte[] data)
		{
			byte[] buffer = new byte[64];
			bool retVal;
			byte[] sData = new byte[64];
			byte l = length;
			// Up to 32 bytes are copied and the capped count is sent. data must hold at least that
			// many bytes.
			if (l > 32) l = 32;
			for (int i = 0; i < l; i++)
				sData[i] = data[i];

			retVal = SendRequestEx(219, 0x10, address, l, 0, ref sData, ref buffer);

			return retVal;
		}

		/// <summary>
		/// Shares subcommand 0x10 with I2CStartWrite and adds a read count as the third parameter.
		/// Both counts are capped at 30 here, lower than the 32 allowed for a plain write or read.
		/// </summary>
		public virtual bool I2CStartWriteAndRead(byte address, byte lengthWrite, byte lengthRead, byte[] data)
		{
			byte[] buffer = new byte[64];
			bool retVal;
			byte[] sData = new byte[64];
			byte l = lengthWrite;
			if (l > 30) l = 30;
			byte r = lengthRead;
			if (r > 30) r = 30;			
			for (int i = 0; i < l; i++)
				sData[i] = data[i];

			retVal = SendRequestEx(219, 0x10, address, l, r, ref sData, ref buffer);

			return retVal;
		}


		public virtual bool I2CGetWriteStatus(ref byte status)
		{
			byte[] hidBuffer = new byte[64];
			bool retVal = SendRequest(219, 0x11, 0, 0, 0, ref hidBuffer, 0);
			status = hidBuffer[2];
			return retVal;
		}

		public virtual bool I2CStartRead(byte address, byte length)
		{
			byte[] buffer = new byte[64];
			bool retVal;
			byte[] sData = new byte[64];
			byte l = length;
			if (l > 32) l = 32;
			retVal = SendRequestEx(219, 0x20, address, l, 0, ref sData, ref buffer);

			return retVal;
		}

		public virtual bool I2CGetReadStatus(ref byte status, ref byte[] data)
		{
			byte[] buffer = new byte[64];
			byte[] sData = new byte[64];

			bool retVal = SendRequestEx(219, 0x21, 0, 0, 0, ref sData, ref buffer);
			if (!retVal) return false;

			// Reply byte 0 is the status. Only status 1 carries data, with the length in byte 1
			// and the bytes starting at offset 2.
			byte l = 0;
			if (buffer[0] == 1)
			{
				l = buffer[1];
				// A reported length above 32 yields status 0 and a true return with nothing
				// copied, so the caller sees a status value rather than a false return.
				if (l > 32)
				{
					status = 0;
					return true;
				}
				for (int i = 0; i < l; i++)
					data[i] = buffer[2 + i];
			}
		
			status = buffer[0];
			return true;
		}

		public virtual bool I2CStartBusScan()
		{
			byte[] buffer = new byte[64];
			bool retVal;
			byte[] sData = new byte[64];
			retVal = SendRequestEx(219, 0x30, 0, 0, 0, ref sData, ref buffer);
			return retVal;
		}

		public virtual bool I2CReadBusScanResults(ref byte status, ref bool[] devicePresent)
		{
			byte[] buffer = new byte[64];
			byte[] sData = new byte[64];

			bool retVal = SendRequestEx(219, 0x31, 0, 0, 0, ref sData, ref buffer);
			if (!retVal) return false;

			if (buffer[0] == 1)
			{
				// Reply bytes 1 to 16 form a 128-bit map with one bit per address, least
				// significant bit first. Address 10 is bit 10 % 8 = 2 of buffer[1 + 10 / 8] =
				// buffer[2]. devicePresent needs at least 128 elements and stays untouched unless
				// status is 1.
				for (int i = 0; i < 128; i++)
					devicePresent[i] = (buffer[1 + i / 8] & (1 << (i % 8))) > 0;
			}

			status = buffer[0];
			return true;
		}
		#endregion

		#region 1-Wire
		public virtual bool prot1WireSetStatus(bool activated)
		{
			byte[] hidBuffer = new byte[64];
			bool retVal = SendRequest(220, (byte)(activated ? 1 : 0), 0, 0, 0, ref hidBuffer, 0);
			return retVal;
		}

		public virtual bool prot1WireGetStatus(ref bool activated)
		{
			byte[] buffer = new byte[64];
			byte[] sData = new byte[64];

			// Uses the same subcommand 0x11 as prot1WireGetReadStatus. Any non-zero reply byte 0
			// counts as active.
			bool retVal = SendRequestEx(220, 0x11, 0, 0, 0, ref sData, ref buffer);
			if (!retVal) return false;

			if (buffer[0] == 0) activated = false;
			else activated = true;

			return true;
		}

		/// <summary>
		/// Matches the pinID overload below called with pinID 54. The read count is sent without a
		/// cap.
		/// </summary>
		public virtual bool prot1WireStartWriteAndRead(byte WriteCount, byte ReadCount, byte[] data)
		{
			byte[] buffer = new byte[64];
			bool retVal;
			byte[] sData = new byte[64];
			byte l = WriteCount;
			// Only up to 16 bytes are copied and sent, and the capped count goes to the device.
			if (l > 16) l = 16;
			for (int i = 0; i < l; i++)
				sData[i] = data[i];

			retVal = SendRequestEx(220, 0x10,	l, ReadCount, 54, ref sData, ref buffer);

			return retVal;
		}

		public virtual bool prot1WireStartWriteAndRead(byte pinID, byte WriteCount, byte ReadCount, byte[] data)
		{
			byte[] buffer = new byte[64];
			bool retVal;
			byte[] sData = new byte[64];
			byte l = WriteCount;
			if (l > 16) l = 16;
			for (int i = 0; i < l; i++)
				sData[i] = data[i];

			retVal = SendRequestEx(220, 0x10, l, ReadCount, pinID, ref sData, ref buffer);

			return retVal;
		}

		public virtual bool prot1WireGetReadStatus(ref byte status, ref byte[] data, ref byte DataLength)
		{
			byte[] buffer = new byte[64];
			byte[] sData = new byte[64];

			bool retVal = SendRequestEx(220, 0x11, 0, 0, 0, ref sData, ref buffer);
			if (!retVal) return false;

			// Same layout as I2CGetReadStatus, but with a 16-byte limit. DataLength is set only
			// when status is 1. A length above 16 gives status 0 and a true return, with nothing
			// copied.
			if (buffer[0] == 1)
			{
				DataLength = buffer[1];
				if (DataLength > 16)
				{
					status = 0;
					return true;
				}
				for (int i = 0; i < DataLength; i++)
					data[i] = buffer[2 + i];
			}

			status = buffer[0];
			return true;
		}

		public virtual bool prot1Wire_ScanStart(byte pinID)
		{
			byte[] buffer = new byte[64];
			bool retVal;
			byte[] sData = new byte[64];
			// The scan calls go through SendRequestExFull2: 0x20 starts a scan on pinID, 0x22
			// continues it, 0x23 stops it and 0x21 reads its result.
			retVal = SendRequestExFull2(220, 0x20, pinID, 0, 0, ref sData, ref buffer);
			return retVal;
		}
		public virtual bool prot1Wire_ScanStop()
		{
			byte[] buffer = new byte[64];
			bool retVal;
			byte[] sData = new byte[64];
			retVal = SendRequestExFull2(220, 0x23, 0, 0, 0, ref sData, ref buffer);
			return retVal;
		}
		public virtual bool prot1Wire_ScanContinue()
		{
			byte[] buffer = new byte[64];
			bool retVal;
			byte[] sData = new byte[64];
			retVal = SendRequestExFull2(220, 0x22, 0, 0, 0, ref sData, ref buffer);
			return retVal;
		}
		public virtual bool prot1Wire_ScanStatusGet(ref byte scanResult, ref byte[] foundROM)
		{
			byte[] buffer = new byte[64];
			bool retVal;
			byte[] sData = new byte[64];
			retVal = SendRequestExFull2(220, 0x21, 0, 0, 0, ref sData, ref buffer);
			// scanResult comes from reply byte 9 and the 8-byte ROM code from bytes 10 to 17. Both
			// are assigned even when the request fails. foundROM must hold at least 8 bytes, or
			// Array.Copy throws.
			scanResult = buffer[9];
			Array.Copy(buffer, 10, foundROM, 0, 8);
			return retVal;
		}
		#endregion

		#region PoNET
		public virtual bool PoNET_GetState(ref byte state)
		{
			byte[] buffer = new byte[64];
			byte[] sData = new byte[64];

			// On a failed request, state keeps its previous value.
			bool retVal = SendRequestEx(221, 0x00, 0, 0, 0, ref sData, ref buffer);
			if (!retVal) return false;
			state = buffer[0];

			return retVal;
		}

		public virtual bool PoNET_AddDeviceStart()
		{
			byte[] buffer = new byte[64];
			byte[] sData = new byte[64];

			// Start and stop both use subcommand 0x30, with parameters 0x10 and 0x20. A non-zero
			// reply byte 0 turns a delivered request into false.
			bool retVal = SendRequestEx(221, 0x30, 0x10, 0, 0, ref sData, ref buffer);
			if (!retVal) return false;
			if (buffer[0] != 0) return false; //PoNET error

			return retVal;
		}

		public virtual bool PoNET_AddDeviceStop()
		{
			byte[] buffer = new byte[64];
			byte[] sData = new byte[64];

			bool retVal = SendRequestEx(221, 0x30, 0x20, 0, 0, ref sData, ref buffer);
			if (!retVal) return false;
			if (buffer[0] != 0) return false; //PoNET error

			return retVal;
		}

		public virtual bool PoNET_AddDeviceStatus(ref byte status)
		{
			byte[] buffer = new byte[64];
			byte[] sData = new byte[64];

			bool retVal = SendRequestEx(221, 0x30, 0x30, 0, 0, ref sData, ref buffer);
			if (!retVal) return false;
			status = buffer[0]; 

			return retVal;
		}

		public virtual bool PoNET_ReinitializePoNET_noClear()
		{
			byte[] buffer = new byte[64];
			byte[] sData = new byte[64];

			// The two reinitialise calls differ only in subcommand, 0x21 versus 0x25.
			bool retVal = SendRequestEx(221, 0x21, 0x00, 0, 0, ref sData, ref buffer);
			return retVal;
		}

		public virtual bool PoNET_ReinitializePoNET_wClear()
		{
			byte[] buffer = new byte[64];
			byte[] sData = new byte[64];

			bool retVal = SendRequestEx(221, 0x25, 0x00, 0, 0, ref sData, ref buffer);
			return retVal;
		}
		//=========== PoNET Modules


		public virtual bool PoNET_GetModuleSettings(byte moduleID, ref byte i2cAddress, ref byte modType, ref byte modSize, ref byte modOpt)
		{
			byte[] buffer = new byte[64];
			byte[] sData = new byte[64];

			// Returns the four settings bytes of module moduleID from reply bytes 0 to 3. The
			// outputs stay unchanged if the request fails.
			bool retVal = SendRequestEx(221, 0x10, moduleID, 0, 0, ref sData, ref buffer);
			if (!retVal) return false;
			i2cAddress = buffer[0];
			modType = buffer[1];
			modSize = buffer[2];
			modOpt = buffer[3];

			return retVal;
		}

		public virtual bool PoNET_SetModuleSettings(byte moduleID, byte opt1)
		{
			byte[] buffer = new byte[64];
			byte[] sData = new byte[64];
			bool retVal = SendRequestEx(221, 0x15, moduleID, opt1, 0, ref sData, ref buffer);
			return retVal;
		}

		public virtual bool PoNET_CheckForNewDevices(ref byte newDevice)
		{
			byte[] buffer = new byte[64];
			byte[] sData = new byte[64];

			// A two-step exchange: parameter 0x10 starts the check, a fixed 100 ms pause follows,
			// and parameter 0x30 reads the result. retVal &= stays false if either request failed,
			// and newDevice is taken from the second reply in every case.
			bool retVal = SendRequestEx(221, 0x40, 0x10, 0, 0, ref sData, ref buffer);
			Thread.Sleep(100);
			retVal &= SendRequestEx(221, 0x40, 0x30, 0, 0, ref sData, ref buffer);
			newDevice = buffer[0];

			return retVal;
		}

		public virtual bool PoNET_GetFWversion(byte moduleID, ref byte FWversion)
		{
			byte[] buffer = new byte[64];
			byte[] sData = new byte[64];
			bool retVal = SendRequestEx(221, 0x11, moduleID, 0, 0, ref sData, ref buffer);
			// FWversion is taken from reply byte 0 whether or not the request succeeded.
			FWversion = buffer[0];
			return retVal;
		}

		public virtual bool PoNET_GetModuleStatus(byte moduleID, ref byte[] status)
		{
			byte[] buffer = new byte[64];
			byte[] sData = new byte[64];

			int tries = 0;

			// Starts a status read for moduleID, waits 5 ms, then polls until reply byte 0 is 0.
			// The 16 status bytes are then copied from reply offset 1, so status must hold at
			// least 16 bytes.
			bool retVal = SendRequestEx(221, 0x50, 0x10, moduleID, 0, ref sData, ref buffer);
			Thread.Sleep(5);
			// tries goes 0 to 5 while the condition holds, so the body runs at most 7 times. A
			// break leaves tries at 6 or less; if every poll misses, tries ends at 7 and the check
			// below returns false.
			do
			{
				retVal &= SendRequestEx(221, 0x50, 0x30, 0, 0, ref sData, ref buffer);
				if (buffer[0] == 0) break;
				Thread.Sleep(1);
			} while (tries++ <= 5);

			//fail
			if (tries > 6) return false;

			for (int i = 0; i < 16; i++)
				status[i] = buffer[i + 1];

			return retVal;
		}

		public virtual bool PoNET_SetModuleStatus(byte moduleID, ref byte[] status)
		{
			byte[] buffer = new byte[64];
			byte[] sData = new byte[64];

			// status must have at least 16 elements; only the first 16 are sent.
			for (int i = 0; i < 16; i++)
				sData[i] = status[i];

			bool retVal = SendRequestEx(221, 0x55, moduleID, 0, 0, ref sData, ref buffer);

			return retVal;
		}

		public virtual bool PoNET_SetPWM(byte moduleID, byte PWMvalue)
		{
			byte[] buffer = new byte[64];
			byte[] sData = new byte[64];

			bool retVal = SendRequestEx(221, 0x70, moduleID, PWMvalue, 0, ref sData, ref buffer);
			return retVal;
		}
		 
        public virtual bool PoNET_GetLightIntensity(byte moduleID, ref byte intensity)
        {
            byte[] buffer = new byte[64];
            byte[] sData = new byte[64];

            // Start, wait 10 ms, then read. A reply byte 0 of 0 means byte 1 holds the intensity.
            // Any other value returns false and leaves intensity unchanged.
            bool retVal = SendRequestEx(221, 0x60, 0x10, moduleID, 0, ref sData, ref buffer);
            Thread.Sleep(10);
            // Both requests must succeed.
            retVal &= SendRequestEx(221, 0x60, 0x30, moduleID, 0, ref sData, ref buffer);
            if (buffer[0] == 0)	intensity = buffer[1];
			else return false;
            return retVal;
        }

		//===========
		public virtual bool PoNET_BootloaderStart(byte moduleID)
		{
			byte[] buffer = new byte[64];
			byte[] sData = new byte[64];

			// Every bootloader step follows one pattern: send the step with parameter 0x10, then
			// poll with 0x30 up to 10 times at 2 ms intervals until reply byte 0 is 0. A failed
			// request returns false at once. Running out of polls also returns false, after at
			// least 20 ms of sleep.
			bool retVal = SendRequestEx(221, 0xF0, 0x10, moduleID, 0, ref sData, ref buffer);
			if (!retVal) return false;
			//wait for confirmation
			for (int x = 0; x < 10; x++)
			{
				Thread.Sleep(2);
				retVal = SendRequestEx(221, 0xF0, 0x30, 0, 0, ref sData, ref buffer);
				if (!retVal) return false;
				if (buffer[0] == 0)
				{
					return true;
				}
			}
			return false;
		}

		public virtual bool PoNET_BootloaderStartProgramming()
		{
			byte[] buffer = new byte[64];
			byte[] sData = new byte[64];
			bool retVal = SendRequestEx(221, 0xF1, 0x10, 0, 0, ref sData, ref buffer);
			if (!retVal) return false;
			//wait for command to finish
			for (int x = 0; x < 10; x++)
			{
				//wait for execution
				Thread.Sleep(2);
				retVal = SendRequestEx(221, 0xF1, 0x30, 0, 0, ref sData, ref buffer);
				if (!retVal) return false;
				if (buffer[0] == 0)
				{
					return true;
				}
			}
			return false;
		}

		public virtual bool PoNET_BootloaderTransferPart(ref byte[] firmware_data, ref byte status)
		{
			byte[] buffer = new byte[64];
			byte[] sData = new byte[64];
			// Sends 8 firmware bytes per call, so firmware_data needs at least 8, and polls up to
			// 200 times at 20 ms, about 4 s of sleep in total.
			for (int i = 0; i < 8; i++)
				sData[i] = firmware_data[i];

			bool retVal = SendRequestEx(221, 0xF2, 0x10, 0, 0, ref sData, ref buffer);
			if (!retVal) return false;
			//wait for command to finish
			for (int x = 0; x < 200; x++)
			{
				Thread.Sleep(20);
				retVal = SendRequestEx(221, 0xF2, 0x30, 0, 0, ref sData, ref buffer);
				if (!retVal) return false;

				//receive
				if (buffer[0] != 0x10)
				{
					status = buffer[0];
					return true;
				}
			}
			return false;
		}

		public virtual bool PoNET_BootloaderFinish()
		{
			byte[] buffer = new byte[64];
			byte[] sData = new byte[64];

			// Finish, Exit and Activate repeat the Start pattern with step codes 0xF3, 0xF4 and
			// 0xF5, without a module parameter.
			bool retVal = SendRequestEx(221, 0xF3, 0x10, 0, 0, ref sData, ref buffer);
			if (!retVal) return false;

			//wait for command to finish
			for (int x = 0; x < 10; x++)
			{
				Thread.Sleep(2);
				retVal = SendRequestEx(221, 0xF3, 0x30, 0, 0, ref sData, ref buffer);
				if (!retVal) return false;
				if (buffer[0] == 0)
				{
					return true;
				}
			}
			return false;
		}

		public virtual bool PoNET_BootloaderExit()
		{
			byte[] buffer = new byte[64];
			byte[] sData = new byte[64];
			bool retVal = SendRequestEx(221, 0xF4, 0x10, 0, 0, ref sData, ref buffer);
			if (!retVal) return false;

			//wait for command to finish
			for (int x = 0; x < 10; x++)
			{
				Thread.Sleep(2);
				retVal = SendRequestEx(221, 0xF4, 0x30, 0, 0, ref sData, ref buffer);
				if (!retVal) return false;
				if (buffer[0] == 0)
				{
					return true;
				}
			}
			return false;
		}

		public virtual bool PoNET_BootloaderActivate()
		{
			byte[] buffer = new byte[64];
			byte[] sData = new byte[64];

			bool retVal = SendRequestEx(221, 0xF5, 0x10, 0, 0, ref sData, ref buffer);
			if (!retVal) return false;

			//wait for command to finish
			for (int x = 0; x < 10; x++)
			{
				Thread.Sleep(2);
				retVal = SendRequestEx(221, 0xF5, 0x30, 0, 0, ref sData, ref buffer);
				if (!retVal) return false;
				if (buffer[0] == 0)
				{
					return true;
				}
			}
			return false;
		}

		#endregion

		#region RTMode

		public virtual bool RTmodeSetup(byte RTmodeStatus)
		{
			// Real-time mode writes to the HID handle directly instead of using the request
			// helpers. It returns false for network connections and when no handle is open.
			if (ConnectionType == ePoKeysDeviceConnectionType.NetworkDevice)
			{
				return false;
			}
			else
			{
				if (_HIDHandle == null) return false;
				byte[] buffer = new byte[64];
				// The header is built by hand: bytes 0 and 1 hold the command, byte 2 the mode
				// argument, byte 6 a freshly incremented RequestID and byte 7 the checksum. The
				// checksum is computed after bytes 0 to 6 hold their final values.
				buffer[0] = 187;
				buffer[1] = 160;
				buffer[2] = RTmodeStatus;
				buffer[3] = 0;
				buffer[4] = 0;
				buffer[5] = 0;
				buffer[6] = ++RequestID;
				buffer[7] = CalculateChecksum(ref buffer);

				SendReportEx(ref buffer);

				// True only means the report was handed to SendReportEx; no reply is read.
				return true;
			}
		}

		public virtual bool RTmodeSetData(byte[] DigitalOutputs,int[] PWMOutputs)
		{
			if (ConnectionType == ePoKeysDeviceConnectionType.NetworkDevice)
			{
				return false;
			}
			else
			{
				if (_HIDHandle == null) return false;
				// Packs 55 digital outputs and 6 PWM values into one report. DigitalOutputs needs
				// at least 55 entries and PWMOutputs at least 6.
				byte[] buffer = new byte[64];
				buffer[0] = 187;
				buffer[1] = 161;
				buffer[2] = 1;
				buffer[3] = 0;
				buffer[4] = 0;
				buffer[5] = 0;
				buffer[6] = ++RequestID;
				buffer[7] = CalculateChecksum(ref buffer);

				UInt32 DataOut = 0;
				int i;
				// Outputs 0 to 31 form one little-endian 32-bit mask in bytes 8 to 11, and any
				// value above 0 counts as on. Example: only entries 0 and 9 set gives 0x00000201,
				// so byte 8 = 0x01 and byte 9 = 0x02.
				for (i = 0; i < 32; i++) if (DigitalOutputs[i] > 0) DataOut += (1U << i);
				buffer[8] = (byte)(DataOut & 0xFF);
				buffer[9] = (byte)((DataOut >> 8) & 0xFF);
				buffer[10] = (byte)((DataOut >> 16) & 0xFF);
				buffer[11] = (byte)((DataOut >> 24) & 0xFF);

				DataOut = 0;
				// Outputs 32 to 54 become bits 0 to 22 of a second mask, of which three bytes (12
				// to 14) are sent.
				for (i = 0; i < 23; i++) if (DigitalOutputs[32 + i] > 0) DataOut += (1U << i);
				buffer[12] = (byte)(DataOut & 0xFF);
				buffer[13] = (byte)((DataOut >> 8) & 0xFF);
				buffer[14] = (byte)((DataOut >> 16) & 0xFF);

				for (i = 0; i < 6; i++)
				{
					// Each PWM value is written big-endian, unlike the masks. For index 0, 1000 =
					// 0x000003E8 gives bytes 15 to 18 = 00 00 03 E8; index 5 ends at byte 38.
					buffer[15 + i * 4] = (byte)((PWMOutputs[i] >> 24) & 0xFF);
					buffer[16 + i * 4] = (byte)((PWMOutputs[i] >> 16) & 0xFF);
					buffer[17 + i * 4] = (byte)((PWMOutputs[i] >> 8) & 0xFF);
					buffer[18 + i * 4] = (byte)((PWMOutputs[i]) & 0xFF);
				}

				SendReportEx(ref buffer);
	
				return true;
			}
		}

		public virtual bool RTmodeGetData(ref byte[] DigitalInputs, ref int[] AnalogInputs, ref int[] FastEncoders, ref int TickCounter)
		{
			if (ConnectionType == ePoKeysDeviceConnectionType.NetworkDevice)
			{
				return false;
			}
			else
			{
				if (_HIDHandle == null) return false;
				// Reads one input report and decodes it only if its first two bytes are 170 and
				// 161. Any other report returns false and leaves the arrays unchanged.
				// DigitalInputs needs 55 entries, AnalogInputs 7 and FastEncoders 4.
				byte[] buffer = new byte[64];

				RequestID++;
				GetReportEx(ref buffer);

				if (buffer[0] == 170 && buffer[1] == 161)
				{
					// Digital inputs use the same little-endian bit layout as RTmodeSetData and
					// are written as 1 or 0.
					UInt32 DataIn = (UInt32)(buffer[8] + (buffer[9] << 8) + (buffer[10] << 16) + (buffer[11] << 24));
					int i;
					for (i = 0; i < 32; i++)
					{
						DigitalInputs[i] = (byte)(((DataIn & (1U << i)) > 0) ? 1 : 0);
					}

					DataIn = (UInt32)(buffer[12] + (buffer[13] << 8) + (buffer[14] << 16));
					for (i = 0; i < 23; i++)
					{
						DigitalInputs[32 + i] = (byte)(((DataIn & (1U << i)) > 0) ? 1 : 0);
					}

					for (i = 0; i < 7; i++)
					{
						// Analog values are 16-bit big-endian pairs starting at byte 15. Bytes
						// 0x01 then 0x2C give 300, and input 6 uses bytes 27 and 28.
						DataIn = (UInt32)(buffer[16 + i * 2] + (buffer[15 + i * 2] << 8));
						AnalogInputs[i] = (int)DataIn;
					}

					for (i = 0; i < 4; i++)
					{
						// Encoders are 32-bit big-endian values at bytes 29 to 44, and the tick
						// counter sits at bytes 45 to 48. Casting the UInt32 to int makes values
						// of 0x80000000 or more read as negative.
						DataIn = (UInt32)(buffer[32 + i * 4] + (buffer[31 + i * 4] << 8) + (buffer[30 + i * 4] << 16) + (buffer[29 + i * 4] << 24));
						FastEncoders[i] = (int)DataIn;
					}

					DataIn = (UInt32)(buffer[48] + (buffer[47] << 8) + (buffer[46] << 16) + (buffer[45] << 24));
					TickCounter = (int)DataIn;
			
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		#endregion
	}
}
