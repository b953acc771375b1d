// Stand-in for the I/O board, used only for tests and the example on this machine. It is not
// the board's firmware: it answers the library's 64-byte requests as src/ expects a board to,
// on loopback only (TCP and UDP on 127.0.0.1, discovery on 127.255.255.255), and never sends
// to any other address.
//
// Reply to a request (byte 0 = 0xBB): byte 0 = 0xAA, byte 1 = request type, byte 6 = request
// ID, byte 7 = sum of bytes 0..6 mod 256, every other byte 0 unless
//  - a reply was set for the type (or type + byte 2, which wins): its bytes fill the reply from
//    byte 2 on (bytes 6 and 7 are still set as above), or else
//  - type 0x00 (device ID): bytes 2, 3 = serial high, low; 4 = firmware major; 5 = minor;
//  - type 0x85 with byte 2 = 0x00 (pulse engine v2 status): byte 63 = 90 + request byte 3,
//    also under a set reply that is shorter than 62 bytes (one of 62 bytes sets byte 63 itself).
// Discovery: an empty datagram to 127.255.255.255:20055 gets the 14-byte announcement; every
// datagram there (the 8-byte IP-change packet too) is recorded, and only empty ones are answered.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs
{
    public sealed class BoardStandIn : IDisposable
    {
        public const int DefaultPort = 20055;
        public static readonly IPAddress Address = IPAddress.Loopback;
        public static readonly IPAddress DiscoveryAddress = IPAddress.Parse("127.255.255.255");

        /// <summary>TCP and UDP port on 127.0.0.1. 0 picks a free port at Start, read it back here.</summary>
        public int Port { get; set; } = DefaultPort;
        /// <summary>Discovery port on 127.255.255.255 (the library always uses 20055). 0 = no discovery.</summary>
        public int DiscoveryPort { get; set; } = DefaultPort;
        /// <summary>16-bit serial reported by the device-ID reply and the announcement.</summary>
        public int Serial { get; set; } = 12345;
        public byte UserId { get; set; }
        public byte FirmwareMajor { get; set; } = 1;
        public byte FirmwareMinor { get; set; }
        /// <summary>Gets one hex line per request and reply; null = silent.</summary>
        public TextWriter Log { get; set; }

        readonly object gate = new object();
        readonly Dictionary<int, byte[]> replies = new Dictionary<int, byte[]>();
        readonly List<byte[]> requests = new List<byte[]>();
        readonly List<byte[]> datagrams = new List<byte[]>();
        readonly List<Socket> connections = new List<Socket>();
        readonly List<Thread> threads = new List<Thread>();
        Socket listener, udp, discovery;
        volatile bool running;

        /// <summary>Reply for a request type: the bytes go to reply byte 2 on (at most 62).</summary>
        public void SetReply(byte type, byte[] fromByte2) { PutReply(type, fromByte2); }

        /// <summary>Reply for a request type with this byte 2; wins over the type alone.</summary>
        public void SetReply(byte type, byte sub, byte[] fromByte2) { PutReply(0x10000 | type << 8 | sub, fromByte2); }

        public void ClearReplies() { lock (gate) replies.Clear(); }

        /// <summary>Copies of the requests received over TCP and UDP, in order (64 bytes each).</summary>
        public List<byte[]> Requests { get { lock (gate) return requests.ConvertAll(r => (byte[])r.Clone()); } }

        /// <summary>Copies of the datagrams received on the discovery socket (empty ones included).</summary>
        public List<byte[]> Datagrams { get { lock (gate) return datagrams.ConvertAll(d => (byte[])d.Clone()); } }

        public void ClearReceived() { lock (gate) { requests.Clear(); datagrams.Clear(); } }

        void PutReply(int key, byte[] data)
        {
            if (data == null || data.Length > 62) throw new ArgumentException("a reply holds 0 to 62 bytes (reply bytes 2..63)");
            lock (gate) replies[key] = (byte[])data.Clone();
        }

        public void Start()
        {
            if (running) throw new InvalidOperationException("already started");
            try
            {
                listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                listener.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Bind(new IPEndPoint(Address, Port));
                listener.Listen(16);
                Port = ((IPEndPoint)listener.LocalEndPoint).Port;
                udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                udp.Bind(new IPEndPoint(Address, Port));
                if (DiscoveryPort != 0)
                {
                    // Reuse lets several stand-ins share the discovery port; each gets every broadcast.
                    discovery = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    discovery.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    discovery.Bind(new IPEndPoint(DiscoveryAddress, DiscoveryPort));
                }
            }
            catch
            {
                Stop();
                throw;
            }
            running = true;
            Spawn(AcceptLoop);
            Spawn(UdpLoop);
            if (discovery != null) Spawn(DiscoveryLoop);
        }

        public void Stop()
        {
            running = false;
            List<Socket> all;
            List<Thread> started;
            lock (gate)
            {
                all = new List<Socket>(connections) { listener, udp, discovery };
                started = new List<Thread>(threads);
                connections.Clear();
                threads.Clear();
            }
            foreach (var s in all)
                if (s != null) try { s.Close(); } catch { }
            listener = udp = discovery = null;
            foreach (var t in started)
                if (t != Thread.CurrentThread) t.Join(1000);
        }

        public void Dispose() { Stop(); }

        void Spawn(ThreadStart body)
        {
            var t = new Thread(body) { IsBackground = true, Name = "BoardStandIn" };
            lock (gate) threads.Add(t);
            t.Start();
        }

        void AcceptLoop()
        {
            var l = listener;
            while (running)
            {
                Socket c;
                try { c = l.Accept(); }
                catch { if (!running) return; Thread.Sleep(10); continue; }
                c.NoDelay = true;
                lock (gate)
                {
                    if (!running) { c.Close(); return; }
                    connections.Add(c);
                }
                Spawn(() => Serve(c));
            }
        }

        void Serve(Socket c)
        {
            try
            {
                var buf = new byte[64];
                while (running)
                {
                    for (int got = 0; got < 64; )
                    {
                        int n = c.Receive(buf, got, 64 - got, SocketFlags.None);
                        if (n <= 0) return;
                        got += n;
                    }
                    byte[] reply = Handle((byte[])buf.Clone(), "tcp");
                    if (reply != null) c.Send(reply, 0, 64, SocketFlags.None); // one write
                }
            }
            catch { }
            finally
            {
                lock (gate) connections.Remove(c);
                try { c.Close(); } catch { }
            }
        }

        void UdpLoop()
        {
            var u = udp;
            var buf = new byte[2048];
            while (running)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int n;
                try { n = u.ReceiveFrom(buf, ref from); }
                catch { if (!running) return; continue; }
                if (n != 64)
                {
                    Write("udp  <- " + n + " bytes, not a request: ignored");
                    continue;
                }
                var data = new byte[64];
                Array.Copy(buf, data, 64);
                byte[] reply = Handle(data, "udp");
                if (reply != null) try { u.SendTo(reply, from); } catch { }
            }
        }

        void DiscoveryLoop()
        {
            var d = discovery;
            var buf = new byte[2048];
            while (running)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int n;
                try { n = d.ReceiveFrom(buf, ref from); }
                catch { if (!running) return; continue; }
                var data = new byte[n];
                Array.Copy(buf, data, n);
                lock (gate) datagrams.Add(data);
                Write("disc <- " + from + " " + (n == 0 ? "(empty)" : Hex(data)));
                if (n != 0) continue; // the IP-change packet (0x20 ...) and others: recorded only

                var asker = (IPEndPoint)from;
                byte[] ann = new byte[14];
                ann[0] = UserId;
                ann[1] = (byte)(Serial >> 8);
                ann[2] = (byte)Serial;
                ann[3] = FirmwareMajor;
                ann[4] = FirmwareMinor;
                Address.GetAddressBytes().CopyTo(ann, 5);
                ann[9] = 0; // DHCP off
                asker.Address.GetAddressBytes().CopyTo(ann, 10);
                if (!IPAddress.IsLoopback(asker.Address)) continue; // loopback only
                try { udp.SendTo(ann, asker); Write("disc -> " + asker + " " + Hex(ann)); } catch { }
            }
        }

        byte[] Handle(byte[] req, string via)
        {
            lock (gate) requests.Add(req);
            Write(via + "  <- " + Hex(req));
            if (req[0] != 0xBB) return null;
            byte[] reply = BuildReply(req);
            Write(via + "  -> " + Hex(reply));
            return reply;
        }

        /// <summary>The reply this stand-in gives to a 64-byte request (see the top of the file).</summary>
        public byte[] BuildReply(byte[] req)
        {
            var r = new byte[64];
            r[0] = 0xAA;
            r[1] = req[1];
            byte[] set;
            lock (gate)
                if (!replies.TryGetValue(0x10000 | req[1] << 8 | req[2], out set))
                    replies.TryGetValue(req[1], out set);
            if (set != null)
                Array.Copy(set, 0, r, 2, set.Length);
            else if (req[1] == 0x00)
            {
                r[2] = (byte)(Serial >> 8);
                r[3] = (byte)Serial;
                r[4] = FirmwareMajor;
                r[5] = FirmwareMinor;
            }
            if (req[1] == 0x85 && req[2] == 0x00 && (set == null || set.Length < 62))
                r[63] = (byte)(90 + req[3]);
            r[6] = req[6];
            r[7] = Checksum(r);
            return r;
        }

        public static byte Checksum(byte[] p)
        {
            int sum = 0;
            for (int i = 0; i < 7; i++) sum += p[i];
            return (byte)sum;
        }

        static string Hex(byte[] b) { return BitConverter.ToString(b).Replace('-', ' '); }

        void Write(string line)
        {
            var log = Log;
            if (log == null) return;
            lock (log) { log.WriteLine(line); log.Flush(); }
        }

        // ---- console program ----

        const string Usage =
            "usage: mono BoardStandIn.exe [--port N] [--serial N] [--user-id N] [--firmware MAJOR.MINOR]\n" +
            "                             [--reply TYPE[/SUB]=HEX]...   (numbers: decimal or 0x..; HEX = reply bytes 2..)";

        public static int Main(string[] args)
        {
            var board = new BoardStandIn { Log = Console.Out };
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string opt = args[i];
                    if (opt == "-h" || opt == "--help") { Console.WriteLine(Usage); return 0; }
                    if (i + 1 >= args.Length) throw new ArgumentException("missing value for " + opt);
                    string v = args[++i];
                    switch (opt)
                    {
                        case "--port": board.Port = Number(v, 65535); break;
                        case "--serial": board.Serial = Number(v, 65535); break;
                        case "--user-id": board.UserId = (byte)Number(v, 255); break;
                        case "--firmware":
                            string[] mm = v.Split('.');
                            if (mm.Length != 2) throw new ArgumentException("--firmware takes MAJOR.MINOR");
                            board.FirmwareMajor = (byte)Number(mm[0], 255);
                            board.FirmwareMinor = (byte)Number(mm[1], 255);
                            break;
                        case "--reply":
                            int eq = v.IndexOf('=');
                            if (eq < 0) throw new ArgumentException("--reply takes TYPE[/SUB]=HEX");
                            string[] key = v.Substring(0, eq).Split('/');
                            byte[] data = ParseHex(v.Substring(eq + 1));
                            if (key.Length == 1) board.SetReply((byte)Number(key[0], 255), data);
                            else if (key.Length == 2) board.SetReply((byte)Number(key[0], 255), (byte)Number(key[1], 255), data);
                            else throw new ArgumentException("--reply takes TYPE[/SUB]=HEX");
                            break;
                        default: throw new ArgumentException("unknown option " + opt);
                    }
                }
                board.Start();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine(Usage);
                return 2;
            }
            Console.WriteLine("ready: tcp and udp " + Address + ":" + board.Port + ", discovery " + DiscoveryAddress + ":" +
                              board.DiscoveryPort + ", serial " + board.Serial + ", firmware " + board.FirmwareMajor + "." + board.FirmwareMinor);
            Console.Out.Flush();
            var done = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            done.WaitOne();
            board.Stop();
            return 0;
        }

        static int Number(string s, int max)
        {
            s = s.Trim();
            int n = s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? int.Parse(s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : int.Parse(s, NumberStyles.None, CultureInfo.InvariantCulture);
            if (n > max) throw new ArgumentException(s + " is above " + max);
            return n;
        }

        static byte[] ParseHex(string s)
        {
            s = s.Replace(" ", "").Replace(":", "").Replace("-", "");
            if (s.Length % 2 != 0) throw new ArgumentException("odd number of hex digits: " + s);
            var b = new byte[s.Length / 2];
            for (int i = 0; i < b.Length; i++)
                b[i] = byte.Parse(s.Substring(2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return b;
        }
    }
}
