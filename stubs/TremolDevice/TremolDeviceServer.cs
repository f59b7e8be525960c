// Stand-in for the Tremol fiscal printer (a device that cannot be had here).
// A TCP server on 127.0.0.1 that answers the driver's frames.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TremolDevice
{
    /// <summary>
    /// Emulates a fiscal printer on the loopback address: an accept thread gives each connection
    /// its own thread, whose Serve answers 0x09 with 0x40 and reads STX frames, sending 0x15 for a
    /// bad length or checksum. Each good frame's command is logged to Commands and OnCommand, then
    /// matched against FailRules, where a rule's text before its last colon is a command prefix (or
    /// *any) and the hex after it is the status put in the ACK. Otherwise Answer updates counters,
    /// the open receipt and the journal under one lock and replies with a data frame or a status-0
    /// ACK; two journal commands stream extra bytes after it.
    /// </summary>
    public class TremolDeviceServer : IDisposable
    {
        static readonly Encoding Enc = Encoding.GetEncoding(1252);
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public string Serial = "ZK000001", FiscalMemoryNumber = "50000001", Cif = "12345678";
        public string JournalText = "TREMOL JOURNAL\r\nZ 0001\r\nEND\r\n";
        public int ReceiptCounter, ZCounter;
        public decimal Total;
        public List<string> FailRules = new List<string>();
        public IList<string> Commands = new List<string>();
        /// <summary>Called with every received command (Main prints it).</summary>
        public Action<string> OnCommand;
        /// <summary>The listening port (the real one after Start when 0 was asked for).</summary>
        public int Port;

        readonly object state = new object();
        readonly List<Receipt> journal = new List<Receipt>();
        readonly List<TcpClient> clients = new List<TcpClient>();
        Receipt open;              // fiscal receipt between '0' and '8'
        TcpListener listener;
        volatile bool running, rstNext;

        public TremolDeviceServer(int port = 8000) { Port = port; }

        public string[] ReceivedCommands() { lock (Commands) return Commands.ToArray(); }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            running = true;
            new Thread(AcceptLoop) { IsBackground = true, Name = "TremolDevice accept" }.Start();
        }

        public void Stop()
        {
            running = false;
            try { listener?.Stop(); } catch { }
            lock (clients) { foreach (var c in clients) try { c.Close(); } catch { } clients.Clear(); }
        }

        public void Dispose() => Stop();

        void AcceptLoop()
        {
            while (running)
            {
                TcpClient c;
                try { c = listener.AcceptTcpClient(); } catch { return; }
                if (rstNext) { rstNext = false; Reset(c); continue; }
                c.NoDelay = true;
                lock (clients) clients.Add(c);
                new Thread(() => Serve(c)) { IsBackground = true, Name = "TremolDevice client" }.Start();
            }
        }

        static void Reset(TcpClient c)
        {
            try { c.Client.LingerState = new LingerOption(true, 0); c.Client.Close(); } catch { }   // no shutdown first: RST, not FIN
        }

        void Serve(TcpClient c)
        {
            try
            {
                var s = c.GetStream();
                while (running)
                {
                    int b = ReadByte(s);
                    if (b == 0x09) Send(s, new byte[] { 0x40 });
                    else if (b == 0x02 && !Frame(c, s)) return;   // false: connection was reset on purpose
                    // any other byte outside a frame is ignored
                }
            }
            catch { }
            finally { lock (clients) clients.Remove(c); }
        }

        static int ReadByte(NetworkStream s)
        {
            int b = s.ReadByte();
            if (b < 0) throw new System.IO.EndOfStreamException();
            return b;
        }

        static void Send(NetworkStream s, byte[] b) => s.Write(b, 0, b.Length);

        /// <summary>Reads one STX frame (STX already read) and answers it. False when the connection was closed.</summary>
        bool Frame(TcpClient c, NetworkStream s)
        {
            int len = ReadByte(s), n = ((len - 32) & 127) - 1;
            if (n < 1) { Send(s, new byte[] { 0x15 }); return true; }
            var body = new byte[n];                       // ID + data
            for (int i = 0; i < n; i++) body[i] = (byte)ReadByte(s);
            int cs1 = ReadByte(s), cs2 = ReadByte(s), lf = ReadByte(s);
            int x = len;
            foreach (var b in body) x ^= b;
            if (cs1 != ((x >> 4) | 0x30) || cs2 != ((x & 0xF) | 0x30) || lf != 0x0A) { Send(s, new byte[] { 0x15 }); return true; }
            byte id = body[0];
            string cmd = Enc.GetString(body, 1, n - 1);
            lock (Commands) Commands.Add(cmd);
            OnCommand?.Invoke(cmd);
            return Answer(c, s, id, cmd);
        }

        int? FailStatus(string cmd)
        {
            string[] rules;
            lock (FailRules) rules = FailRules.ToArray();
            foreach (var r in rules)
            {
                int k = r?.LastIndexOf(':') ?? -1;
                if (k < 0) continue;
                string prefix = r.Substring(0, k);
                if (prefix == "*any" || cmd.StartsWith(prefix, StringComparison.Ordinal))
                    return Convert.ToInt32(r.Substring(k + 1).Trim(), 16) & 0xFF;
            }
            return null;
        }

        bool Answer(TcpClient c, NetworkStream s, byte id, string cmd)
        {
            if (cmd.Length == 0) { Send(s, Ack(id, 0)); return true; }
            int? fail = FailStatus(cmd);
            if (fail != null) { Send(s, Ack(id, fail.Value)); return true; }
            string data = null;          // DATA reply, or null for ACK 00
            lock (state)
            {
                if (open != null && cmd[0] != '0') open.Lines.Add(cmd);
                switch (cmd[0])
                {
                    case '`': data = "`" + Serial + ";" + FiscalMemoryNumber; break;
                    case 'a': data = "a" + Cif + ";1"; break;
                    case '0':
                        Total = 0;
                        open = new Receipt { Z = ZCounter + 1 };
                        open.Lines.Add(cmd);
                        break;
                    case '1': Total += SaleAmount(cmd); break;
                    case '3': data = "3" + Math.Abs(Subtotal(cmd)).ToString("0.00", Inv); break;
                    case '8':
                        ReceiptCounter++;
                        if (open != null) { open.Number = ReceiptCounter; journal.Add(open); open = null; }
                        break;
                    case '9': open = null; Total = 0; break;
                    case 'q': data = "q" + ReceiptCounter.ToString("D7") + ";" + ReceiptCounter.ToString("D7"); break;
                    case 'Z':
                        data = cmd.StartsWith("Z2") ? "Z2;" + Math.Max(ZCounter + 1, 1).ToString("D4") : "Z1;0001";
                        break;
                    case 'I': data = "I0;0"; break;
                    case '|':
                        if (cmd.StartsWith("|Z")) ZCounter++;
                        break;
                }
            }
            if (data != null) { Send(s, DataFrame(id, data)); return true; }
            Send(s, Ack(id, 0));
            if (cmd[0] == 'U') Send(s, Enc.GetBytes("0;0\n"));
            else if (cmd.StartsWith("|J0;") && cmd.EndsWith(";4")) { JournalAndReset(c, s); return false; }
            else if (cmd.StartsWith("|J0;") && cmd.EndsWith(";X")) Export(s, cmd);
            return true;
        }

        /// <summary>|J0;Z;a;b;4: the journal text raw, then RST this connection and the next one.</summary>
        void JournalAndReset(TcpClient c, NetworkStream s)
        {
            Send(s, Enc.GetBytes(JournalText ?? ""));
            Thread.Sleep(1000);
            rstNext = true;
            lock (clients) clients.Remove(c);
            Reset(c);
        }

        /// <summary>|J0;Z;z1;z2;X: header "total;pages\n", then CRC-checked pages of the zipped XML journal.</summary>
        void Export(NetworkStream s, string cmd)
        {
            var f = cmd.Split(';');
            int z1 = f.Length > 2 && int.TryParse(f[2], out var a) ? a : 1;
            int z2 = f.Length > 3 && int.TryParse(f[3], out var b) ? b : z1;
            List<Receipt> picked;
            lock (state) picked = journal.Where(r => r.Z >= z1 && r.Z <= z2).ToList();
            byte[] zip = Journal.Zip(z1, z2, picked);
            int pages = (zip.Length + 255) / 256;
            Send(s, Enc.GetBytes(zip.Length + ";" + pages + "\n"));
            WaitOk(s);
            for (int p = 0; p < pages; p++)
            {
                int off = p * 256, len = Math.Min(256, zip.Length - off);
                var page = new byte[len + 4];
                page[0] = (byte)len; page[1] = (byte)(len >> 8);
                Array.Copy(zip, off, page, 2, len);
                ushort crc = Journal.Crc16Arc(zip, off, len);
                page[len + 2] = (byte)crc; page[len + 3] = (byte)(crc >> 8);
                Send(s, page);
                WaitOk(s);
            }
        }

        /// <summary>Reads until the client sends "OK\r\n" (answers pings meanwhile).</summary>
        static void WaitOk(NetworkStream s)
        {
            string tail = "";
            while (tail != "OK\r\n")
            {
                int b = ReadByte(s);
                if (b == 0x09) { Send(s, new byte[] { 0x40 }); continue; }
                tail = (tail + (char)b);
                if (tail.Length > 4) tail = tail.Substring(tail.Length - 4);
            }
        }

        /// <summary>Sale '1': 1&lt;36 chars&gt;;&lt;VAT&gt;;&lt;price&gt;[*&lt;qty&gt;][:&lt;abs&gt;|,&lt;pct&gt;%]</summary>
        static decimal SaleAmount(string cmd)
        {
            int i = cmd.IndexOf(';', Math.Min(37, cmd.Length));
            i = i < 0 ? -1 : cmd.IndexOf(';', i + 1);
            if (i < 0) return 0;
            string p = cmd.Substring(i + 1);
            int k = p.IndexOfAny(new[] { ':', ',' });
            string main = k < 0 ? p : p.Substring(0, k);
            var pq = main.Split('*');
            decimal amount = Math.Round(Num(pq[0]) * (pq.Length > 1 ? Num(pq[1]) : 1m), 2, MidpointRounding.AwayFromZero);
            return amount + Adjust(amount, k < 0 ? "" : p.Substring(k));
        }

        /// <summary>Subtotal '3': 30;0 | 31;0;&lt;abs&gt; | 31;0,&lt;pct&gt;% ; applies the adjustment to the total.</summary>
        decimal Subtotal(string cmd)
        {
            Total += Adjust(Total, cmd.Length > 4 ? cmd.Substring(4) : "");
            return Total;
        }

        /// <summary>":abs" / ";abs" → abs; ",pct%" → pct of the amount; otherwise 0.</summary>
        static decimal Adjust(decimal amount, string adj)
        {
            if (adj.Length < 2) return 0;
            if (adj[0] == ',') return Math.Round(amount * Num(adj.Substring(1).TrimEnd('%')) / 100m, 2, MidpointRounding.AwayFromZero);
            return adj[0] == ':' || adj[0] == ';' ? Num(adj.Substring(1)) : 0;
        }

        static decimal Num(string s) =>
            decimal.TryParse(s.Trim(), NumberStyles.Number, Inv, out var d) ? d : 0m;

        static byte[] Ack(byte id, int status)
        {
            byte s1 = (byte)((status >> 4) | 0x30), s2 = (byte)((status & 0xF) | 0x30);
            int x = id ^ s1 ^ s2;
            return new byte[] { 0x06, id, s1, s2, (byte)((x >> 4) | 0x30), (byte)((x & 0xF) | 0x30), 0x0A };
        }

        static byte[] DataFrame(byte id, string data)
        {
            var d = Enc.GetBytes(data);
            var f = new byte[d.Length + 6];
            f[0] = 0x02; f[1] = (byte)(d.Length + 2 + 32); f[2] = id;
            Array.Copy(d, 0, f, 3, d.Length);
            int x = f[1] ^ id;
            foreach (var b in d) x ^= b;
            f[d.Length + 3] = (byte)((x >> 4) | 0x30); f[d.Length + 4] = (byte)((x & 0xF) | 0x30); f[d.Length + 5] = 0x0A;
            return f;
        }

        /// <summary>mono TremolDevice.exe [port] [--fail RULE]...</summary>
        public static void Main(string[] args)
        {
            int port = 8000;
            var srv = new TremolDeviceServer(port);
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--fail" && i + 1 < args.Length) srv.FailRules.Add(args[++i]);
                else if (int.TryParse(args[i], out var p)) srv.Port = p;
            }
            srv.OnCommand = c => Console.WriteLine(c);
            srv.Start();
            Console.Error.WriteLine("TremolDevice listening on 127.0.0.1:" + srv.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
