#region ComRegister
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;

using System.Windows;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using BOOLVARIANT = System.Int16;

namespace PoKeysDevice_DLL
{
    /// <summary>
    /// class containing all methods for PoKeys device communication
    /// </summary>
    public partial class PoKeysDevice : IPoKeysDevice
    {
#endregion ### start Hid-------------------------------------------------------------------------------------------------------
#region Hid
        /// <summary>
        /// Writes the first 64 bytes of OutPacket to the network device as a single frame. It
        /// returns silently when the client is missing, when a TCP client is not connected, or when
        /// the packet is too short. Exceptions are caught, logged and set NapakaPriPrenosu, so
        /// callers learn of failure only through that flag.
        /// </summary>
        private void SendEthReportEx(ref byte[] OutPacket)
        {
            // The empty else is needed: without it, the outer else would bind to the inner UDP
            // null check. A UDP client is only checked for null, while TCP needs both a client and
            // Connected.
            if (UDPconnection)
                if (EthDeviceCOMClientUDP == null) return;
                else { }
            else
            {
                if (EthDeviceCOMClient == null) return;
                if (EthDeviceCOMClient.Connected == false)
                    return;
            }

            // A fixed 64 bytes is always sent, and a shorter array could not supply them, so such
            // a packet is dropped before any transport call.
            if (OutPacket.Length < 64)
                return;

            if (UDPconnection)
            {
                try
                {
                    // Send without an endpoint goes to the client's default remote host and puts
                    // all 64 bytes in one datagram.
                    EthDeviceCOMClientUDP.Send(OutPacket, 64);
                }
                catch (Exception e)
                {
                    NapakaPriPrenosu = true;
                    AddToLog(" ERR " + e.Message);
                    Console.WriteLine("Error sending UDP report");
                }
            }
            else
            {
                try
                {
                    NetworkStream serverStream;
                    serverStream = EthDeviceCOMClient.GetStream();

                    serverStream.Flush();
                    serverStream.Write(OutPacket, 0, 64);
                    NapakaPriPrenosu = false;
                }
                catch (Exception e)
                {
                    NapakaPriPrenosu = true;
                    AddToLog(" ERR " + e.Message);
                    Console.WriteLine("Error sending TCP report");
                }
            }
        }

        /// <summary>
        /// Fetches one 64-byte reply into InPacket. Over UDP, Receive waits for a datagram and the
        /// caller's array is replaced. A datagram of exactly 64 bytes is used as it is; any other
        /// length, or any exception, yields a new zeroed array. The caller then sees byte 0 as 0
        /// rather than 0xAA and rejects the reply. Over TCP, the read is conditional, as described
        /// below.
        /// </summary>
        private void GetEthReportEx(ref byte[] InPacket)
        {
            if (UDPconnection)
                if (EthDeviceCOMClientUDP == null) return;
                else { }
            else
            {
                if (EthDeviceCOMClient == null) return;
                if (EthDeviceCOMClient.Connected == false)
                    return;
            }

            if (InPacket.Length < 64)
                return;

            if (UDPconnection)
            {
                try
                {
                    // Receive overwrites this endpoint with the sender's address; the address is
                    // not used afterwards.
                    IPEndPoint receivepoint = new IPEndPoint(0, 0);
                    var receivebuffer = EthDeviceCOMClientUDP.Receive(ref receivepoint);

                    // InPacket is passed by ref, so this assignment swaps the caller's array for
                    // the received one instead of copying into it.
                    if (receivebuffer.Length == 64)
                        InPacket = receivebuffer;
                    else
                        InPacket = new byte[64];
                }
                catch (Exception)
                {
                    // Exceptions on this path are neither logged nor flagged in NapakaPriPrenosu;
                    // the zeroed packet alone marks the failure.
                    InPacket = new byte[64];
                }
            }
            else
            {
                try
                {
                    NetworkStream serverStream = EthDeviceCOMClient.GetStream();
                    // One 64-byte packet is read when at least 64 bytes are waiting, so a stale
                    // reply is read and skipped by the caller's request-ID check. With fewer
                    // bytes waiting, nothing is read and InPacket keeps its earlier contents.
                    if (EthDeviceCOMClient.Available >= 64)
                        serverStream.Read(InPacket, 0, 64);
                    else
                        if (EthDeviceCOMClient.Available > 0)
                            serverStream.Flush();

                    // The flag is cleared even when nothing was read, so a poll with no data
                    // waiting does not count as a transfer error.
                    NapakaPriPrenosu = false;
                }
                catch (Exception e)
                {
                    NapakaPriPrenosu = true;
                    Console.WriteLine("Error reading TCP report");                    
                    AddToLog(" ERR " + e.Message);
                }
            }
        }

        /// <summary>
        /// Sends a finished 64-byte request, which must already hold its ID and checksum, over the
        /// bulk interface and then polls for the matching reply. It makes up to 2 rounds of 8 reads
        /// with a 1 ms sleep after each round, so there are at most 16 reads. A read that does not
        /// match is skipped and the next one is tried. A failed send or a failed read returns false
        /// at once.
        /// </summary>
        public bool SendRequestFast(byte[] Request, ref byte[] Response)
        {
            uint bytesRead = 0;
            bool Success = false;

            Success = fastInterface.SendViaBulkTransfer(ref Request, 64);
            if (Success == false)
                return false;

            for (int x = 0; x < 2; x++)
            {
                for (int n = 0; n < 8; n++)
                {
                    fastInterface.ReadViaBulkTransfer(fastInterface.myDevInfo.bulkInPipe, 64, ref Response, ref bytesRead, ref Success);
                    if (!Success)
                        return false;

                    // 170 is 0xAA. Comparing byte 6 with the current RequestID discards late
                    // replies to earlier requests. The type byte is not compared on this path.
                    if (Response[0] == 170 && (Response[6] == RequestID) && (CalculateChecksum(ref Response) == Response[7]))
                        return true;
                }
                Thread.Sleep(1);
            }

            return false;
        }

        /// <summary>
        /// Sends an 8-byte request and on success copies reply bytes 1 to 6 into answer[0..5], so
        /// answer[0] is the echoed type and answer[5] the echoed ID. A retries value of 0 means
        /// USB_maxTries. Network devices go to SendEthRequest. The fast interface is used when it
        /// is enabled and connected. A forced but disconnected fast interface fails the call, while
        /// one that is only enabled falls back to HID.
        /// </summary>
        public bool SendRequest(byte type, byte param1, byte param2, byte param3, byte param4, ref byte[] answer, int retries = 0)
        {
            if (retries == 0)
                retries = USB_maxTries;

            if (ConnectionType == ePoKeysDeviceConnectionType.NetworkDevice)
                return SendEthRequest(type, param1, param2, param3, param4, ref answer);

            AddToLog("SendRequest");

            NapakaPriPrenosu = false;
            // The sum of the two flags only tests whether either flag is set.
            if ((iForceFastInterface + iUseFastInterface) > 0)
            {
                if (!fastInterface.Connected)
                {
                    if (iForceFastInterface > 0)
                        return false;
                }
                else
                {
                    byte[] localRequest = new byte[64];
                    localRequest[0] = 0xBB;
                    localRequest[1] = type;
                    localRequest[2] = param1;
                    localRequest[3] = param2;
                    localRequest[4] = param3;
                    localRequest[5] = param4;
                    // unchecked lets RequestID wrap around rather than throw when it passes its
                    // largest value. The new value is stored both in the field and in the packet,
                    // which is what the reply checks compare against.
                    localRequest[6] = RequestID = unchecked(RequestID += 1);
                    // The checksum is filled in last, once the header bytes it is computed from
                    // are in place.
                    localRequest[7] = CalculateChecksum(ref localRequest);

                    byte[] localAnswer = new byte[64];

                    bool ok = SendRequestFast(localRequest, ref localAnswer);
                    if (ok)
                    {
                        // Only six bytes are copied, so answer needs at least 6 elements; the fast
                        // reply's remaining bytes are dropped.
                        for (int i = 0; i < 6; i++)
                            answer[i] = localAnswer[1 + i];
                    }
                    return ok;
                }
            }

            // The HID path cannot run without the handle. Returning here leaves LastError
            // unchanged.
            if (_HIDHandle == null)
            {
                Console.WriteLine("Lost HID handle!");
                return false;
            }

            // Attempt counts reads for the current send and is reset only after a timeout.
            // timeout_retries counts resends and is shared by the timeout branch and the bad-reply
            // branch.
            int timeout_retries = 0;
            int Attempt = 0;
            while (true)
            {
                // Each pass builds a new packet with a new RequestID, so a late reply to an
                // earlier pass can never match this one.
                byte[] OutPacket = new byte[8];
                OutPacket[0] = 0xBB;
                OutPacket[1] = type;
                OutPacket[2] = param1;
                OutPacket[3] = param2;
                OutPacket[4] = param3;
                OutPacket[5] = param4;
                OutPacket[6] = RequestID = unchecked(RequestID += 1);

                OutPacket[7] = CalculateChecksum(ref OutPacket);

                SendReport(ref OutPacket);
                _MyHID.FlushQueue(_HIDHandle);

                byte[] InPacket = new byte[8];

                while (true)
                {
                    // Reads until a report has 0xAA and the current ID, which sets LastError 17.
                    // Otherwise LastError records the last problem seen: 18 for a wrong marker, or
                    // 19 for a wrong ID, which takes precedence when both are wrong.
                    if (GetReport(ref InPacket))
                    {
                        if (InPacket[0] == 0xAA && InPacket[6] == RequestID)
                        {
                            LastError = 17;
                            break;
                        }
                        if (InPacket[0] != 0xAA)
                            LastError = 18;
                        if (InPacket[6] != RequestID)
                            LastError = 19;
                    }

                    // The check comes after the read, so retries = 3 allows 4 reads: the fourth
                    // failing read raises Attempt to 4, which exceeds 3.
                    if (++Attempt > retries)
                        break;

                    // A transfer exception raised in SendReport or GetReport ends the request at
                    // once with LastError 20 instead of being retried.
                    if (NapakaPriPrenosu)
                    {
                        LastError = 20;
                        return false;
                    }

                    if (USB_enableDelays)
                        Thread.Sleep(1);
                }

                // On a timeout the loop waits 100 ms, adds 256 to LastError (so 19 becomes 275)
                // and resends. The old counter value is compared, so with USB_maxRetries = 2 the
                // loop gives up on the fourth timeout.
                if (Attempt > retries)
                {
                    Thread.Sleep(100);
                    LastError += 256;
                    Console.WriteLine("Input packet timeout");
                    if (timeout_retries++ > USB_maxRetries)
                        break;
                    Attempt = 0;
                }
                else
                {
                    // The final check adds the checksum and the type echo to the marker and ID
                    // tests. A reply with the right ID but a bad checksum or type sets LastError
                    // 22 and triggers a resend. Starting from 0, the fifth such reply ends the
                    // loop, because 4 > 3.
                    if (InPacket[0] == 0xAA && CalculateChecksum(ref InPacket) == InPacket[7] && InPacket[1] == type && InPacket[6] == RequestID)
                    {
                        // user can read from packet now

                        for (int i = 0; i < 6; i++)
                            answer[i] = InPacket[1 + i];

                        // The input queue is flushed after a good reply, as it was after the send.
                        _MyHID.FlushQueue(_HIDHandle);

                        return true;
                    }
                    else
                    {
                        LastError = 22;
                        if (timeout_retries++ > 3)
                            break;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Writes an 8-byte packet. On the fast interface it becomes an 8-byte bulk transfer. Over
        /// HID, a report of OutputReportByteLength bytes is built: byte 0 is 0, bytes 1 to 8 hold
        /// the packet and the rest stay zero, which requires a report length of at least 9. A
        /// missing or unwritable stream returns false; an exception also sets NapakaPriPrenosu.
        /// </summary>
        private Boolean SendReport(ref byte[] OutPacket)
        {
            if (_HIDHandle == null)
                return false;

            if ((iForceFastInterface + iUseFastInterface) > 0)
            {
                if (!fastInterface.Connected)
                {
                    if (iForceFastInterface > 0)
                        return false;
                }
                else
                {
                    return fastInterface.SendViaBulkTransfer(ref OutPacket, 8);
                }
            }

            try
            {
                Boolean Success = false;

                if (hidStream != null)
                    if (hidStream.CanWrite)
                    {
                        byte[] reportBuffer = new byte[_MyHID.Capabilities.OutputReportByteLength];

                        // A HID output report starts with its report ID, and 0 is used here, so
                        // the packet is shifted up by one byte.
                        reportBuffer[0] = 0;

                        for (int j = 0; j < 8; j++)
                            reportBuffer[j + 1] = OutPacket[j];

                        // Builds a hex dump of the report ID and the 8 packet bytes for the log,
                        // for example "00 BB 01 ...".
                        string s = "";
                        for (int j = 0; j < 9; j++)
                            s += reportBuffer[j].ToString("X2") + " ";

                        AddToLog(" SendReport " + s);

                        hidStream.Write(reportBuffer, 0, reportBuffer.Length);
                        Success = true;
                    }
                return Success;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                AddToLog(" ERR " + e.Message);
                Console.WriteLine(" ERR " + e.Message);

                NapakaPriPrenosu = true;
                return false;
            }
        }

        /// <summary>
        /// Reads one whole input report and copies bytes 1 to 8, skipping the leading report-ID
        /// byte, into InPacket. A short read, or a missing or unreadable stream, returns false and
        /// leaves InPacket unchanged. An exception returns false and sets NapakaPriPrenosu.
        /// </summary>
        private Boolean GetReport(ref byte[] InPacket)
        {
            if (_HIDHandle == null)
                return false;

            try
            {
                if (hidStream != null)
                    if (hidStream.CanRead)
                    {
                        byte[] reportBuffer = new byte[_MyHID.Capabilities.InputReportByteLength];
                        int r = hidStream.Read(reportBuffer, 0, reportBuffer.Length);
                        if (r != reportBuffer.Length)
                            return false;

                        string s = "";
                        for (int j = 0; j < 9; j++)
                            s += reportBuffer[j].ToString("X2") + " ";

                        AddToLog(" GetReport " + s);

                        for (int j = 0; j < 8; j++)
                            InPacket[j] = reportBuffer[j + 1];

                        return true;
                    }

                return false;
            }
            catch (Exception e)
            {
                AddToLog(" ERR " + e.Message);
                NapakaPriPrenosu = true;
                return false;
            }
        }
#endregion ### end Hid---------------------------------------------------------------------------------------------------------

#region RequestFast
        /// <summary>
        /// Sums every byte except the last and keeps the low 8 bits, so the last byte can hold the
        /// result. For example, {0xBB, 0x01, 0x02, x} gives 187+1+2 = 190 = 0xBE. For a 64-byte
        /// packet the sum covers 63 bytes. An empty or one-byte array gives 0.
        /// </summary>
        public virtual Byte CalculateChecksumEx(ref byte[] packet)
        {
            // **** calculate device checksum ****
            int checksum = 0;
            for (int i = 0; i < (packet.Length - 1); i++)
                checksum += packet[i];
            return (Byte)(checksum % 256);
        }

        /// <summary>
        /// Sends a 64-byte request and on success copies all 64 reply bytes, header included, into
        /// answer, so the payload begins at answer[8]. When useExtended is above 0, Request[0..55]
        /// fills packet bytes 8 to 63. Network devices go to SendEthRequestExFull. Otherwise the
        /// fast interface or the HID resend loop is used, with the same counters and LastError
        /// codes as SendRequest.
        /// </summary>
        public Boolean SendRequestExFull(byte type, byte useExtended, byte data3, byte data4, byte data5, ref byte[] Request, ref byte[] answer)
        {
            if (ConnectionType == ePoKeysDeviceConnectionType.NetworkDevice)
                return SendEthRequestExFull(type, useExtended, data3, data4, data5, ref Request, ref answer);

            int ftry = 0;
            int ctry = 0;

            bool cFast = false;

            // The transport is chosen once, before the loop. A forced fast interface is used even
            // while disconnected rather than falling back to HID.
            if ((iForceFastInterface + iUseFastInterface) > 0 && fastInterface != null)
                cFast = fastInterface.Connected || (iForceFastInterface > 0);

            NapakaPriPrenosu = false;

            AddToLog("SendRequestExFull");

            while (true)
            {
                byte[] OutPacket = new byte[64];
                OutPacket[0] = 0xBB;
                OutPacket[1] = type;
                OutPacket[2] = useExtended;
                OutPacket[3] = data3;
                OutPacket[4] = data4;
                OutPacket[5] = data5;
                OutPacket[6] = RequestID = unchecked(RequestID += 1);

                OutPacket[7] = CalculateChecksum(ref OutPacket);

                // When useExtended is 0, bytes 8 to 63 stay zero and Request is never read.
                if (useExtended > 0)
                    Array.Copy(Request, 0, OutPacket, 8, 56);

                // The fast path makes a single exchange: on failure it returns false with no
                // resend and no HID fallback.
                if (cFast)
                {
                    byte[] localAnswer = new byte[64];

                    bool ok = SendRequestFast(OutPacket, ref localAnswer);
                    if (ok)
                    {
                        localAnswer.CopyTo(answer, 0);
                        return true;
                    }
                    return false;
                }

                if (_HIDHandle == null)
                    return false;

                SendReportEx(ref OutPacket);
                _MyHID.FlushQueue(_HIDHandle);

                while (true)
                {
                    // The reply is read into OutPacket itself, over the request. If GetReportEx
                    // reads nothing, the packet still starts with 0xBB, so the loop records
                    // LastError 18 and counts a failed try.
                    GetReportEx(ref OutPacket);

                    if (OutPacket[0] == 0xAA && OutPacket[6] == RequestID)
                    {
                        LastError = 17;
                        break;
                    }
                    if (OutPacket[0] != 0xAA)
                        LastError = 18;
                    if (OutPacket[6] != RequestID)
                        LastError = 19;

                    // ftry counts reads for the current send, and ctry counts resends from both
                    // the timeout branch and the bad-reply branch.
                    if (++ftry > USB_maxTries)
                        break;

                    if (NapakaPriPrenosu)
                    {
                        LastError = 20;
                        return false;
                    }
                }
                if (ftry > USB_maxTries)
                {
                    Thread.Sleep(100);
                    LastError += 256;
                    if (ctry++ > USB_maxRetries)
                        break;
                    ftry = 0;
                }
                else
                {
                    // On success, AverageTries becomes a running average that gives the new ftry a
                    // weight of 1/16. For example, an average of 2.0 and ftry 6 gives (30+6)/16 =
                    // 2.25.
                    if (OutPacket[0] == 0xAA && CalculateChecksum(ref OutPacket) == OutPacket[7] && OutPacket[1] == type && OutPacket[6] == RequestID)
                    {
                        // user can read from packet now

                        AverageTries = (AverageTries * 15.0d + ftry) / 16.0d;

                        // All 64 bytes are copied, so answer needs at least 64 elements.
                        for (int i = 0; i < 64; i++)
                            answer[i] = OutPacket[i];

                        _MyHID.FlushQueue(_HIDHandle);

                        return true;
                    }
                    else
                    {
                        LastError = 22;
                        if (ctry++ > 3)
                            break;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sends one 64-byte request, built as in SendRequestExFull, and returns no result. Unlike
        /// the other request methods, the packet is built before the network check. Network devices
        /// only get the packet through SendEthReportEx; no reply is read and no retry is made.
        /// </summary>
        public void SendRequestExFull_WaitLong(byte type, byte useExtended, byte data3, byte data4, byte data5, ref byte[] Request)
        {
            bool cFast = false;

            if ((iForceFastInterface + iUseFastInterface) > 0 && fastInterface != null)
                cFast = fastInterface.Connected || (iForceFastInterface > 0);

            NapakaPriPrenosu = false;
            AddToLog("SendRequestExFull_WaitLong");

            byte[] OutPacket = new byte[64];
            OutPacket[0] = 0xBB;
            OutPacket[1] = type;
            OutPacket[2] = useExtended;
            OutPacket[3] = data3;
            OutPacket[4] = data4;
            OutPacket[5] = data5;
            OutPacket[6] = RequestID = unchecked(RequestID += 1);
            OutPacket[7] = CalculateChecksum(ref OutPacket);

            if (useExtended > 0)
                Array.Copy(Request, 0, OutPacket, 8, 56);

            if (ConnectionType == ePoKeysDeviceConnectionType.NetworkDevice)
            {
                SendEthReportEx(ref OutPacket);
                return;
            }

            if (cFast)
            {
                byte[] localAnswer = new byte[64];
                // The bulk reply is ignored.
                SendRequestFast(OutPacket, ref localAnswer);
                return;
            }

            if (_HIDHandle == null)
                return;

            SendReportEx(ref OutPacket);
            _MyHID.FlushQueue(_HIDHandle);
            // The fixed 200 ms pause comes before a single HID read, and the ID and checksum of
            // what is read are not checked.
            Thread.Sleep(200);

            byte[] InPacket = new byte[64];

            GetReport(ref InPacket);
            // Clearing the flag here means a failed read in this call does not affect the next
            // request.
            NapakaPriPrenosu = false;
        }


        /// <summary>
        /// Works like SendRequestExFull, except that byte 2 is an ordinary parameter and the
        /// payload is always copied. A reply is read only if SendReportEx succeeds. After a failed
        /// write, OutPacket still starts with 0xBB, so the final check treats it as a bad reply:
        /// LastError becomes 22 and ctry grows, until the fifth such failure ends the loop.
        /// </summary>
        public Boolean SendRequestExFull2(byte type, byte data2, byte data3, byte data4, byte data5, ref byte[] Request, ref byte[] answer)
        {
            if (ConnectionType == ePoKeysDeviceConnectionType.NetworkDevice)
                return SendEthRequestExFull2(type, data2, data3, data4, data5, ref Request, ref answer);

            int ftry = 0;
            int ctry = 0;

            bool cFast = false;

            if ((iForceFastInterface + iUseFastInterface) > 0 && fastInterface != null)
                cFast = fastInterface.Connected || (iForceFastInterface > 0);

            NapakaPriPrenosu = false;
            AddToLog("SendRequestExFull");

            while (true)
            {
                byte[] OutPacket = new byte[64];
                OutPacket[0] = 0xBB;
                OutPacket[1] = type;
                OutPacket[2] = data2;
                OutPacket[3] = data3;
                OutPacket[4] = data4;
                OutPacket[5] = data5;
                OutPacket[6] = RequestID = unchecked(RequestID += 1);

                OutPacket[7] = CalculateChecksum(ref OutPacket);

                // Request is indexed at the same offsets as the packet, so it must hold at least
                // 64 bytes; Request[0..7] are ignored and the payload sits at Request[8..63].
                Array.Copy(Request, 8, OutPacket, 8, 56);

                if (cFast)
                {
                    byte[] localAnswer = new byte[64];

                    bool ok = SendRequestFast(OutPacket, ref localAnswer);
                    if (ok)
                    {
                        localAnswer.CopyTo(answer, 0);
                        return true;
                    }
                    return false;
                }

                if (_HIDHandle == null)
                    return false;

                if (SendReportEx(ref OutPacket))
                {
                    _MyHID.FlushQueue(_HIDHandle);

                    while (true)
                    {
                        GetReportEx(ref OutPacket);

                        if (OutPacket[0] == 0xAA && OutPacket[6] == RequestID)
                        {
                            LastError = 17;
                            break;
                        }
                        if (OutPacket[0] != 0xAA)
                            LastError = 18;
                        if (OutPacket[6] != RequestID)
                            LastError = 19;

                        if (++ftry > USB_maxTries)
                            break;

                        if (NapakaPriPrenosu)
                        {
                            LastError = 20;
                            return false;
                        }
                    }
                }

                if (ftry > USB_maxTries)
                {
                    Thread.Sleep(100);
                    LastError += 256;
                    if (ctry++ > USB_maxRetries)
                        break;
                    ftry = 0;
                }
                else
                {
                    if (OutPacket[0] == 0xAA && CalculateChecksum(ref OutPacket) == OutPacket[7] && OutPacket[1] == type && OutPacket[6] == RequestID)
                    {
                        // user can read from packet now

                        AverageTries = (AverageTries * 15.0d + ftry) / 16.0d;

                        // The whole reply, header included, goes into answer, which needs at least
                        // 64 elements.
                        OutPacket.CopyTo(answer, 0);

                        _MyHID.FlushQueue(_HIDHandle);

                        return true;
                    }
                    else
                    {
                        LastError = 22;
                        if (ctry++ > 3)
                            break;
                    }
                }
            }
            return false;
        }
#endregion RequestFast

#region RequestEx
        /// <summary>
        /// Sends a 64-byte request whose bytes 8 to 63 always come from Request[0..55], whatever
        /// useExtended holds, so Request needs at least 56 elements. On success, only reply bytes 8
        /// to 63 are returned, as answer[0..55]. Network devices go to SendEthRequestEx. Unlike
        /// SendRequestExFull, the read loop here can sleep 1 ms between reads when USB_enableDelays
        /// is set.
        /// </summary>
        private Boolean SendRequestEx(byte type, byte useExtended, byte data3, byte data4, byte data5, ref byte[] Request, ref byte[] answer)
        {
            if (ConnectionType == ePoKeysDeviceConnectionType.NetworkDevice)
                return SendEthRequestEx(type, useExtended, data3, data4, data5, ref Request, ref answer);

            int ftry = 0;
            int ctry = 0;
            NapakaPriPrenosu = false;

            bool cFast = false;

            if ((iForceFastInterface + iUseFastInterface) > 0 && fastInterface != null)
                cFast = fastInterface.Connected || (iForceFastInterface > 0);

            AddToLog("SendRequestEx");

            while (true)
            {
                byte[] OutPacket = new byte[64];
                OutPacket[0] = 0xBB;
                OutPacket[1] = type;
                OutPacket[2] = useExtended;
                OutPacket[3] = data3;
                OutPacket[4] = data4;
                OutPacket[5] = data5;
                OutPacket[6] = RequestID = unchecked(RequestID += 1);

                OutPacket[7] = CalculateChecksum(ref OutPacket);

                for (int i = 8; i < 64; i++)
                    OutPacket[i] = Request[i - 8];

                if (cFast)
                {
                    byte[] localAnswer = new byte[64];
                    bool ok = SendRequestFast(OutPacket, ref localAnswer);
                    if (ok)
                    {
                        // The fast path strips the 8-byte header in the same way as the HID path,
                        // so callers see the same layout from either transport.
                        for (int i = 8; i < 64; i++)
                            answer[i - 8] = localAnswer[i];
                        return true;
                    }
                    return false;
                }

                // A missing handle is reported on the console and the request fails without a
                // resend.
                if (_HIDHandle == null)
                {
                    Console.WriteLine("Lost HID handle");
                    return false;
                }

                SendReportEx(ref OutPacket);
                _MyHID.FlushQueue(_HIDHandle);

                while (true)
                {
                    GetReportEx(ref OutPacket);

                    if (OutPacket[0] == 0xAA && OutPacket[6] == RequestID)
                    {
                        LastError = 17;
                        break;
                    }
                    if (OutPacket[0] != 0xAA)
                        LastError = 18;
                    if (OutPacket[6] != RequestID)
                        LastError = 19;

                    if (++ftry > USB_maxTries)
                        break;

                    if (NapakaPriPrenosu)
                    {
                        LastError = 20;
                        return false;
                    }

                    if (USB_enableDelays)
                        Thread.Sleep(1);
                }

                if (ftry > USB_maxTries)
                {
                    Thread.Sleep(100);
                    LastError += 256;
                    Console.WriteLine("Input packet timeout");
                    if (ctry++ > USB_maxRetries)
                        break;
                    ftry = 0;
                }
                else
                {
                    if (OutPacket[0] == 0xAA && CalculateChecksum(ref OutPacket) == OutPacket[7] && OutPacket[1] == type && OutPacket[6] == RequestID)
                    {
                        // user can read from packet now

                        AverageTries = (AverageTries * 15.0d + ftry) / 16.0d;

                        for (int i = 8; i < 64; i++)
                            answer[i - 8] = OutPacket[i];

                        _MyHID.FlushQueue(_HIDHandle);

                        return true;
                    }
                    else
                    {
                        LastError = 22;
                        if (ctry++ > 3)
                            break;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Writes a 64-byte packet. The fast interface is checked before the HID handle, so a
        /// connected fast interface works even with no HID handle. Over HID the report is a 0
        /// report-ID byte followed by the 64 packet bytes, which requires OutputReportByteLength of
        /// at least 65.
        /// </summary>
        private Boolean SendReportEx(ref byte[] OutPacket)
        {
            if ((iForceFastInterface + iUseFastInterface) > 0)
            {
                if (!fastInterface.Connected)
                {
                    if (iForceFastInterface > 0)
                        return false;
                }
                else
                {
                    return fastInterface.SendViaBulkTransfer(ref OutPacket,64);
                }
            }

            if (_HIDHandle == null)
                return false;

            try
            {
                Boolean Success = false;

                if (hidStream != null)
                    if (hidStream.CanWrite)
                    {
                        byte[] reportBuffer = new byte[_MyHID.Capabilities.OutputReportByteLength];

                        reportBuffer[0] = 0;

                        for (int j = 0; j < 64; j++)
                            reportBuffer[j + 1] = OutPacket[j];

                        hidStream.Write(reportBuffer, 0, reportBuffer.Length);
                        Success = true;
                    }
                return Success;
            }
            catch (Exception e)
            {
                AddToLog(" ERR " + e.Message);
                Console.WriteLine(" ERR " + e.Message);

                NapakaPriPrenosu = true;
                return false;
            }
        }

        /// <summary>
        /// Reads one input report and copies bytes 1 to 64 into InPacket. Nothing is returned:
        /// after a short read, a missing stream or an exception, InPacket keeps its old contents,
        /// so callers can detect failure only from those contents. An exception also sets
        /// NapakaPriPrenosu.
        /// </summary>
        private void GetReportEx(ref byte[] InPacket)
        {
            if (_HIDHandle == null)
                return;

            try
            {
                if (hidStream != null)
                    if (hidStream.CanRead)
                    {
                        byte[] reportBuffer = new byte[_MyHID.Capabilities.InputReportByteLength];
                        int r = hidStream.Read(reportBuffer, 0, reportBuffer.Length);
                        if (r != reportBuffer.Length)
                            return;

                        for (int j = 0; j < 64; j++)
                            InPacket[j] = reportBuffer[j + 1];

                        return;
                    }
            }
            catch (Exception e)
            {
                NapakaPriPrenosu = true;
                AddToLog(" ERR " + e.Message);
            }
        }
#endregion RequestEx

#region PEv2
        /// <summary>
        /// The result of PEv2_GetStatus is not checked. After a failed request, or a failed engine
        /// check, PulseEngineState is not decoded, and the value left in the newly created
        /// structure is returned.
        /// </summary>
        public virtual byte COM_PEv2_GetPEState()
        {
            sPoKeysPEv2 PEstruct = new sPoKeysPEv2();
            PEv2_GetStatus(ref PEstruct);

            return PEstruct.PulseEngineState;
        }

        /// <summary>
        /// Only the requested state and the override flag are set before sending; true maps to 1
        /// and false to 0.
        /// </summary>
        public virtual Boolean COM_PEv2_SetPEState(byte state, bool limitOverride)
        {
            sPoKeysPEv2 PEstruct = new sPoKeysPEv2();
            PEstruct.PulseEngineStateSetup = state;
            PEstruct.LimitOverrideSetup = (byte)(limitOverride ? 1 : 0);
            return PEv2_SetState(ref PEstruct);
        }

        /// <summary>
        /// Both reads run even if the first one fails, because &amp;= does not stop early. The
        /// setup write and then the additional-parameter write each run only while every earlier
        /// step has succeeded. pinPolarityInverted is truncated to a byte.
        /// </summary>
        public virtual Boolean COM_PEv2_SetEmergencySwitchInput(int pinID, int pinPolarityInverted)
        {
            sPoKeysPEv2 PEstruct = new sPoKeysPEv2();
            bool ok = true;
            ok &= PEv2_AdditionalParametersGet(ref PEstruct);
            ok &= PEv2_GetStatus(ref PEstruct);

            PEstruct.EmergencySwitchPin = (byte)pinID;
            PEstruct.EmergencySwitchPolarity = (byte)pinPolarityInverted;
            ok = ok && PEv2_SetupPulseEngine(ref PEstruct);
            return ok && PEv2_AdditionalParametersSet(ref PEstruct);
        }

        /// <summary>
        /// Axes 0 to 7 are accepted. param1 selects the axis whose configuration is read and
        /// written.
        /// </summary>
        public virtual Boolean COM_PEv2_SetAxisOptions(int axis, byte axisConfig, byte axisSwitchConfig)
        {
            if (axis < 0 || axis >= 8)
                return false;

            sPoKeysPEv2 PEstruct = new sPoKeysPEv2();
            PEstruct.param1 = (byte)axis;
            // The rest of the axis configuration is read first so that the write keeps the fields
            // not changed here; if that read fails, nothing is written.
            if (!PEv2_GetAxisConfiguration(ref PEstruct)) return false;

            // Only this axis's entries in the arrays are changed.
            PEstruct.AxesConfig[axis] = axisConfig;
            PEstruct.AxesSwitchConfig[axis] = axisSwitchConfig;

            return PEv2_SetAxisConfiguration(ref PEstruct);
        }

        /// <summary>
        /// Like COM_PEv2_SetAxisOptions, it reads the axis configuration first and changes only
        /// this axis's acceleration, deceleration and maximum speed.
        /// </summary>
        public virtual Boolean COM_PEv2_SetAxisMotionProfile(int axis, float acceleration, float maxVelocity, float deceleration)
        {
            if (axis < 0 || axis >= 8)
                return false;

            sPoKeysPEv2 PEstruct = new sPoKeysPEv2();
            PEstruct.param1 = (byte)axis;
            if (!PEv2_GetAxisConfiguration(ref PEstruct)) return false;

            PEstruct.MaxAcceleration[axis] = acceleration;
            PEstruct.MaxDecceleration[axis] = deceleration;
            PEstruct.MaxSpeed[axis] = maxVelocity;

            return PEv2_SetAxisConfiguration(ref PEstruct);
        }

        /// <summary>
        /// Before moving, the axis configuration must have every bit of mask 13 (binary 1101) set.
        /// If any is missing, the engine is set to state 0, the bits are ORed in and written, and
        /// the engine is set to state 3. For example, a configuration of 0x01 becomes 0x0D. Those
        /// three steps all run even if one fails, but any failure skips the move.
        /// </summary>
        public virtual Boolean COM_PEv2_MoveP(int axis, int referencePosition)
        {
            bool ok = true;

            if (axis < 0 || axis >= 8)
                return false;

            sPoKeysPEv2 PEstruct = new sPoKeysPEv2();
            PEstruct.param1 = (byte)axis;
            if (!PEv2_GetAxisConfiguration(ref PEstruct)) return false;

            byte axConfig = PEstruct.AxesConfig[axis];
            byte mask = 13;
            if ((axConfig & mask) != mask)
            {
                PEstruct.PulseEngineStateSetup = 0x00; // stop pulses and make the state NONE
                ok &= PEv2_SetState(ref PEstruct);

                PEstruct.AxesConfig[axis] = (byte)(axConfig | mask);
                ok &= PEv2_SetAxisConfiguration(ref PEstruct);
                PEstruct.PulseEngineStateSetup = 0x03; // restart the PE device
                ok &= PEv2_SetState(ref PEstruct);
            }

            // param2 is a one-bit axis mask, so axis 2 gives 0x04.
            PEstruct.param2 = (byte)(1 << axis);
            PEstruct.ReferencePositionSpeed[axis] = referencePosition;

            return ok && PEv2_Move(ref PEstruct);
        }

        /// <summary>
        /// Moves by velocity: the bits under mask 13 must equal exactly 5, with bits 0 and 2 set
        /// and bit 3 clear, while the other bits are kept. For example, 0x0D becomes (0x0D &amp;
        /// ~13) | 5 = 0x05, and 0x2F becomes 0x22 | 5 = 0x27. The engine is stopped and restarted
        /// around the change, as in COM_PEv2_MoveP.
        /// </summary>
        public virtual Boolean COM_PEv2_MoveV(int axis, int referenceVelocity)
        {
            bool ok = true;

            if (axis < 0 || axis >= 8)
                return false;

            sPoKeysPEv2 PEstruct = new sPoKeysPEv2();
            PEstruct.param1 = (byte)axis;
            if (!PEv2_GetAxisConfiguration(ref PEstruct)) return false;

            byte axConfig = PEstruct.AxesConfig[axis];
            byte mask = 13;
            byte req = 5;
            if ((axConfig & mask) != req)
            {
                PEstruct.PulseEngineStateSetup = 0x00; // stop pulses and make the state NONE
                ok &= PEv2_SetState(ref PEstruct);

                PEstruct.AxesConfig[axis] = (byte)((axConfig & (~mask)) | req);
                ok &= PEv2_SetAxisConfiguration(ref PEstruct);
                PEstruct.PulseEngineStateSetup = 0x03; // restart the PE device
                ok &= PEv2_SetState(ref PEstruct);
            }

            PEstruct.param2 = (byte)(1 << axis);
            PEstruct.ReferencePositionSpeed[axis] = referenceVelocity;

            return ok && PEv2_Move(ref PEstruct);
        }

        /// <summary>
        /// Reconfigures the axis as COM_PEv2_MoveP does, then sends a position and a velocity
        /// through PEv2_MovePV. Both arrays hold 8 entries, and only this axis's entry is nonzero.
        /// </summary>
        public virtual Boolean COM_PEv2_MovePV(int axis, int referencePosition, float velocity)
        {
            bool ok = true;

            if (axis < 0 || axis >= 8)
                return false;

            sPoKeysPEv2 PEstruct = new sPoKeysPEv2();
            PEstruct.param1 = (byte)axis;
            if (!PEv2_GetAxisConfiguration(ref PEstruct)) return false;

            byte axConfig = PEstruct.AxesConfig[axis];
            byte mask = 13;
            if ((axConfig & mask) != mask)
            {
                PEstruct.PulseEngineStateSetup = 0x00; // stop pulses and make the state NONE
                ok &= PEv2_SetState(ref PEstruct);

                PEstruct.AxesConfig[axis] = (byte)(axConfig | mask);
                ok &= PEv2_SetAxisConfiguration(ref PEstruct);
                PEstruct.PulseEngineStateSetup = 0x03; // restart the PE device
                ok &= PEv2_SetState(ref PEstruct);
            }

            int[] positions = new int[8];
            float[] velocityT = new float[8];

            positions[axis] = referencePosition;
            velocityT[axis] = velocity;

            return ok && PEv2_MovePV((byte)(1 << axis), positions, velocityT);
        }

        /// <summary>
        /// Reads the current output mask, changes one bit and writes the mask back, so the other
        /// outputs keep their state. For example, 0x05 with index 1 set gives 0x07, and 0x07 with
        /// index 2 cleared gives 0x03. If the read fails, nothing is written.
        /// </summary>
        public virtual Boolean COM_PEv2_SetOutput(int outputIndex, bool state)
        {
            if (outputIndex < 0 || outputIndex > 7)
                return false;

            sPoKeysPEv2 PEstruct = new sPoKeysPEv2();
            if (!PEv2_ExternalOutputsGet(ref PEstruct)) return false;

            if (state)
                PEstruct.ExternalOCOutputs |= (byte)(1 << outputIndex);
            else
                PEstruct.ExternalOCOutputs &= (byte)(~(1 << outputIndex));

            return PEv2_ExternalOutputsSet(ref PEstruct);
        }

        /// <summary>
        /// Starts homing with a one-bit mask, so axis 3 gives 0x08. No configuration is read first.
        /// </summary>
        public virtual Boolean COM_PEv2_HomeAxis(int axis)
        {
            sPoKeysPEv2 PEstruct = new sPoKeysPEv2();

            if (axis > 7)
                return false;

            PEstruct.HomingStartMaskSetup = (byte)(1 << axis);
            return PEv2_StartHoming(ref PEstruct);
        }

        /// <summary>
        /// PulseEngineEnabled is the upper bound for a valid axis index. When the engine check in
        /// PEv2_GetStatus fails, it is set to 0, so every axis then returns 0, the same as a real
        /// position of 0.
        /// </summary>
        public virtual int COM_PEv2_GetAxisPosition(int axis)
        {
            sPoKeysPEv2 PEstruct = new sPoKeysPEv2();
            PEv2_GetStatus(ref PEstruct);

            if (axis >= PEstruct.PulseEngineEnabled || axis < 0)
                return 0;

            return PEstruct.CurrentPosition[axis];
        }

        /// <summary>
        /// The status read sets the bound for the axis index. The engine is then set to state 0,
        /// and nothing restarts it. The position write runs only if the read and the state change
        /// both succeeded.
        /// </summary>
        public virtual Boolean COM_PEv2_SetAxisPosition(int axis, int position)
        {
            bool ok = true;
            sPoKeysPEv2 PEstruct = new sPoKeysPEv2();
            ok &= PEv2_GetStatus(ref PEstruct);

            if (axis >= PEstruct.PulseEngineEnabled || axis < 0)
                return false;

            PEstruct.PulseEngineStateSetup = 0x00; // stop pulses and make the state NONE
            ok &= PEv2_SetState(ref PEstruct);

            PEstruct.PositionSetup[axis] = position;
            PEstruct.param2 = (byte)(1 << axis);

            return ok && PEv2_SetPositions(ref PEstruct);
        }

        // packs and executes data from IntPTR
        public virtual Boolean COM_PEv2_Execute(IntPtr PEv2struct, eCOM_PEv2_Operations operation)
        {
            bool requestOK = true;
            // When the device is not connected, the call returns false without reading or writing
            // the caller's memory.
            if (!Connected())
                return false;

            sPoKeysPEv2 PEstruct;

            try
            {
                // Copies the unmanaged structure into a managed one. If the copy fails, a message
                // box is shown and false is returned before any request is made.
                PEstruct = (sPoKeysPEv2)Marshal.PtrToStructure(PEv2struct, typeof(sPoKeysPEv2));
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 1", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // An operation value with no case here runs no request; requestOK stays true, and the
            // structure is copied back unchanged.
            switch (operation)
            {
                case eCOM_PEv2_Operations.GetStatus:
                    requestOK = PEv2_GetStatus(ref PEstruct);
                    break;
                case eCOM_PEv2_Operations.SetupPulseEngine:
                    requestOK = PEv2_SetupPulseEngine(ref PEstruct);
                    break;
                case eCOM_PEv2_Operations.GetAxisParameters:
                    requestOK = PEv2_GetAxisConfiguration(ref PEstruct);
                    break;
                case eCOM_PEv2_Operations.SetAxisParameters:
                    requestOK = PEv2_SetAxisConfiguration(ref PEstruct);
                    break;
                case eCOM_PEv2_Operations.SetPosition:
                    requestOK = PEv2_SetPositions(ref PEstruct);
                    break;
                case eCOM_PEv2_Operations.SetState:
                    requestOK = PEv2_SetState(ref PEstruct);
                    break;
                case eCOM_PEv2_Operations.Move:
                    requestOK = PEv2_Move(ref PEstruct);
                    break;

                case eCOM_PEv2_Operations.ExternalOutputsGet:
                    requestOK = PEv2_ExternalOutputsGet(ref PEstruct);
                    break;
                case eCOM_PEv2_Operations.ExternalOutputsSet:
                    requestOK = PEv2_ExternalOutputsSet(ref PEstruct);
                    break;
                case eCOM_PEv2_Operations.FillBuffer:
                    requestOK = PEv2_FillBuffer(ref PEstruct);
                    break;
                case eCOM_PEv2_Operations.ClearBuffer:
                    requestOK = PEv2_ClearBuffer(ref PEstruct);
                    break;
                case eCOM_PEv2_Operations.RebootEngine:
                    requestOK = PEv2_RebootEngine(ref PEstruct);
                    break;
                case eCOM_PEv2_Operations.StartHoming:
                    requestOK = PEv2_StartHoming(ref PEstruct);
                    break;
                case eCOM_PEv2_Operations.StopHoming:
                    requestOK = PEv2_FinishHoming(ref PEstruct);
                    break;
                case eCOM_PEv2_Operations.StartProbing:
                    requestOK = PEv2_StartProbing(ref PEstruct);
                    break;
                case eCOM_PEv2_Operations.StopProbing:
                    requestOK = PEv2_FinishProbing(ref PEstruct);
                    break;
            }

            try
            {
                // The structure is written back even when the request failed, so the caller sees
                // whatever the operation left in it. Passing true releases the memory that the old
                // contents referenced before they are overwritten.
                Marshal.StructureToPtr(PEstruct, PEv2struct, true);
                return requestOK;
            }
            catch
            {
                MessageBox.Show("PoKeysDevice_DLL: Structure copy error 2", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Shorthand for COM_PEv2_Execute with the GetStatus operation.
        /// </summary>
        public virtual Boolean COM_PEv2_GetStatus(IntPtr PEv2struct)
        {
            return COM_PEv2_Execute(PEv2struct, eCOM_PEv2_Operations.GetStatus);
        }

        /// <summary>
        /// The offsets index the full 64-byte reply, header included. Bytes 3 to 5 are therefore
        /// header parameter bytes, and the payload starts at 8. The axis states take bytes 16 to
        /// 23, and because the info fields start at 56, the current positions occupy bytes 24 to
        /// 55.
        /// </summary>
        private void PEv2_DecodeStatus(ref sPoKeysPEv2 PEstruct, ref byte[] ans)
        {
            PEstruct.SoftLimitStatus = ans[3];
            PEstruct.AxisEnabledStatesMask = ans[4];
            PEstruct.LimitOverride = ans[5];
            PEstruct.PulseEngineEnabled = ans[8];
            PEstruct.PulseEngineActivated = ans[9];
            PEstruct.PulseEngineState = ans[10];
            PEstruct.ChargePumpEnabled = ans[11];
            PEstruct.PulseGeneratorType = ans[15];

            PEstruct.LimitStatusP = ans[12];
            PEstruct.LimitStatusN = ans[13];
            PEstruct.HomeStatus = ans[14];

            PEstruct.axisState = new cScalar8byte(ans, 16);
            PEstruct.CurrentPosition = new cScalar8int(ans, 24);

            PEstruct.info.nrOfAxes = ans[56];
            PEstruct.info.maxPulseFrequency = ans[57];
            PEstruct.info.bufferDepth = ans[58];
            PEstruct.info.slotTiming = ans[59];
            PEstruct.EmergencySwitchPolarity = ans[60];
            PEstruct.ErrorInputStatus = ans[61];
            PEstruct.MiscInputStatus = ans[62];
        }

        /// <summary>
        /// Sends command 0x85 with a random byte from 0 to 254 as its third parameter. Only a
        /// failed transfer returns false: a reply that fails the engine check still returns true,
        /// with PulseEngineEnabled and PulseEngineActivated set to 0.
        /// </summary>
        public virtual Boolean PEv2_GetStatus(ref sPoKeysPEv2 PEstruct)
        {
            byte[] data = new byte[64];
            byte[] request = new byte[64];

            bool ok;
            AddToLog("PEv2_GetStatus");

            var r = new Random();
            byte test = (byte)r.Next(255);

            ok = SendRequestExFull(0x85, 0x00, test, 0, 0, ref request, ref data);
            if (!ok)
                return false;
            // The engine counts as present only when the last reply byte equals 90 plus the random
            // byte, truncated to 8 bits. For example, test 200 gives 290, which truncates to 34.
            if (data[63] == (byte)(90 + test))
            {
                // After decoding, PulseEngineActivated is forced to 1, replacing the value decoded
                // from reply byte 9.
                PEv2_DecodeStatus(ref PEstruct, ref data);
                PEstruct.PulseEngineActivated = 1;
            }
            else
            {
                PEstruct.PulseEngineEnabled = 0;
                PEstruct.PulseEngineActivated = 0;
            }

            return true;
        }
#endregion
    }
}
