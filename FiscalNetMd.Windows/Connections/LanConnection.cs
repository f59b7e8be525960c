/*
 * Connects to the device at AppSettings.AdresaEchipament over TCP, choosing the port from
 * AppSettings.BrandEchipament. Open replaces the TcpClient, connects, and for one brand logs in
 * before it returns. Read, ReadByte and Write each call Open first whenever the client is not
 * connected, so callers can use them without opening. BaudRate, BtName, ConnectionType and
 * ReadAsync throw NotImplementedException, so only the host and Port matter here.
 */
using FiscalNetMd.FiscalDriver;
using FiscalNetMd.Models;
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace FiscalNetMd.Windows.Connections
{
    class LanConnection : Interfaces.IConnection
    {
        /// <summary>
        /// Null until the first Open, which replaces it on every call.
        /// </summary>
        private TcpClient tcpClient;

        public Interfaces.ConnectionType ConnectionType
        {
            get => throw new NotImplementedException();
        }
        /// <summary>
        /// Static, so the port is shared by every LanConnection: setting Port on one instance, or
        /// Open picking a brand port, changes it for all of them.
        /// </summary>
        static string port = "8000";
        public string Port { get => port; set => port = value; }
        public string BaudRate
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }
        public string BtName
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }
        public string IpAdress { get; set; }

        /// <summary>
        /// Closes the current client's stream but keeps the field. It needs a prior Open, since
        /// tcpClient is null before that.
        /// </summary>
        public OperationResult Close()
        {
            tcpClient.GetStream().Close();
            return new OperationResult(true, "", "", null);
        }

        public bool IsData()
        {
            return tcpClient.GetStream().DataAvailable;
        }

        public Task<byte[]> ReadAsync(byte[] buffer, int ofset, int lenght)
        {
            throw new NotImplementedException();
        }

        public OperationResult Open(string name)
        {
            // Any previous client is closed and replaced, so each Open starts a fresh connection.
            // The ?. covers the first call, when tcpClient is still null.
            tcpClient?.Close();
            tcpClient = new TcpClient();
            var OpResult = new OperationResult(true, "", "", null);
            try
            {
                // The brand setting picks the port: one value gives 8000 and another gives 3999.
                // Any other value keeps the current Port, which starts as 8000.
                if (AppSettings.BrandEchipament == "Tremol")
                {
                    Port = "8000";
                }
                if (AppSettings.BrandEchipament == "Datecs")
                {
                    Port = "3999";
                }
                if (!tcpClient.Connected)
                {
                    // Convert.ToInt32 throws on a non-numeric Port and Connect throws when the
                    // host cannot be reached. Both go to the catch below, which returns the
                    // message as ResultInfo.
                    int port = Convert.ToInt32(Port);
                    tcpClient.Connect(AppSettings.AdresaEchipament, port);
                    if (AppSettings.BrandEchipament == "Tremol")
                    {
                        // Login: the password line is sent, then the ping byte, and replies are
                        // read until one of them settles the outcome.
                        byte[] ping = { Tremol.PING_NEW };
                        var Result = new byte[10];
                        var pswd = Encoding.ASCII.GetBytes("123456\n");
                        tcpClient.GetStream().Write(pswd, 0, pswd.Length);
                        tcpClient.GetStream().Write(ping, 0, ping.Length);
                        while (true)
                        {
                            // Up to ten bytes are read, but only the first one decides. '@'
                            // accepts; 'P' or 'p' asks for the password again, and the loop then
                            // reads the next reply.
                            tcpClient.GetStream().Read(Result, 0, Result.Length);
                            if (Convert.ToChar(Result[0]) == '@')
                            {
                                OpResult.Succeded = true;
                                return OpResult;
                            }
                            else if (Convert.ToChar(Result[0]) == 'P')
                            {
                                tcpClient.GetStream().Write(pswd, 0, pswd.Length);
                            }
                            else if (Convert.ToChar(Result[0]) == 'p')
                            {
                                tcpClient.GetStream().Write(pswd, 0, pswd.Length);
                            }
                            else
                            {
                                // Any other reply means the login was not accepted, so Open fails.
                                throw new Exception("Casa de marcat nu a acceptat parola");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // After a failure the client is closed and replaced, so Connected stays false and
                // later calls try Open again.
                this.tcpClient.Close();
                this.tcpClient = new TcpClient();
                OpResult.Succeded = false;
                OpResult.ResultInfo = e.Message;
                return OpResult;
            }
            // Other brands return success right after Connect, with no login.
            return OpResult;
        }

        /// <summary>
        /// Each call does one Stream.Read, which returns what has arrived up to lenght. For
        /// example, lenght 10 with 4 bytes waiting gives a 4-byte array, and a link closed by the
        /// device gives an empty one.
        /// </summary>
        public byte[] Read(byte[] buffer, int ofset, int lenght)
        {
            if (!tcpClient.Connected)
            {
                // The result of the reconnect is ignored; GetStream throws if it failed.
                Open(AppSettings.AdresaEchipament);
            }
            var Stream = tcpClient.GetStream();
            // Reads up to lenght bytes into buffer at ofset and returns just the bytes read; a
            // failed read throws to the caller.
            var Result = new byte[Stream.Read(buffer, ofset, lenght)];
            Stream.Flush();
            Array.Copy(buffer, ofset, Result, 0, Result.Length);
            return Result;
        }

        /// <summary>
        /// Declared async but has no await, so the blocking read runs on the caller's thread before
        /// the task is returned.
        /// </summary>
        public async Task<int> ReadByte()
        {
            if (!tcpClient.Connected)
            {
                Open(AppSettings.AdresaEchipament);
            }
            var Stream = tcpClient.GetStream();
            // A failed read throws to the caller; -1 means the device closed the link, and is
            // thrown the same way rather than read again.
            int Result = Stream.ReadByte();
            Stream.Flush();
            if (Result == -1)
            {
                throw new IOException("Casa de marcat a inchis conexiunea");
            }
            return Result;
        }

        /// <summary>
        /// Connects on demand. When Open fails, its result is kept but ResultInfo is replaced with
        /// a fixed message. Exceptions from the stream become a failed result instead of escaping.
        /// </summary>
        public OperationResult Write(byte[] byteToSend)
        {
            var Operation = new OperationResult(true, "", "", null);
            try
            {
                if (!tcpClient.Connected)
                {
                    Operation = Open(AppSettings.AdresaEchipament);
                }
                if (Operation.Succeded)
                {
                    var Stream = tcpClient.GetStream();
                    Stream.Write(byteToSend, 0, byteToSend.Length);
                    Stream.Flush();
                }
                else
                {
                    Operation.Succeded = false;
                    Operation.ResultInfo = "Nu s-a putut conecta";
                }
            }
            catch (Exception e)
            {
                Operation.Succeded = false;
                Operation.ResultInfo = e.Message;
            }
            return Operation;
        }

        /// <summary>
        /// Only a null client triggers Open here. A client that exists but is not connected is left
        /// as it is, and nothing is drained.
        /// </summary>
        public void DiscardInBuffer()
        {
            if (tcpClient == null)
            {
                Open("");
            }
            if (tcpClient.Connected)
            {
                try
                {
                    // Reads and drops the input already received, so stale bytes are not taken
                    // for the next reply.
                    while (tcpClient.Available > 0)
                    {
                        // Each pass reads as many bytes as Available reports into a throwaway
                        // array; any exception ends the draining silently.
                        tcpClient.GetStream().Read(new byte[tcpClient.Available], 0, tcpClient.Available);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Counts the bytes received and not yet read. It needs a prior Open, as tcpClient is null
        /// before that.
        /// </summary>
        public int Avaible()
        {
            return tcpClient.Available;
        }
    }
}
