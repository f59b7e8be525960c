/*
 * Talks to the device over a serial port whose name and baud rate come from
 * AppSettings.AdresaEchipament when the object is built. Read, ReadAsync, ReadByte and Write open
 * the port themselves if it is closed. Open reports success both when it opens the port and when
 * the port was already open. Avaible and ConnectionType throw NotImplementedException, and
 * DiscardInBuffer does nothing.
 */
using FiscalNetMd.Interfaces;
using FiscalNetMd.Models;
using System;
using System.IO.Ports;
using System.Threading.Tasks;

namespace FiscalNetMd.Windows.Connections
{
    class SerialConnection : IConnection
    {
        /// <summary>
        /// Stays null when AppSettings.AdresaEchipament is empty at construction, and then every
        /// member that reads it throws NullReferenceException.
        /// </summary>
        SerialPort SerialPort;

        public ConnectionType ConnectionType => throw new NotImplementedException();

        public string Port { get; set; }
        public string BaudRate { get; set; }
        public string BtName { get; set; }
        public string IpAdress { get; set; }

        public SerialConnection()
        {
            if (!String.IsNullOrEmpty(AppSettings.AdresaEchipament))
            {
                // Without a ':' the port keeps SerialPort's default baud rate, 9600.
                string[] detalii = AppSettings.AdresaEchipament.Split(':');
                // The format is name or name:baud, so "COM3:115200" gives port COM3 at 115200
                // baud. A non-numeric baud makes Convert.ToInt32 throw out of the constructor.
                // Reads and writes time out after 1500 ms.
                SerialPort = new SerialPort()
                {
                    BaudRate = detalii.Length > 1 ? Convert.ToInt32(detalii[1]) : 9600,
                    PortName = detalii[0],
                    ReadTimeout = 1500,
                    WriteTimeout = 1500
                };
            }
        }

        public int Avaible()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reports failure with "Not Open" when the port was not open, so a second Close also
        /// fails.
        /// </summary>
        public OperationResult Close()
        {
            OperationResult Result = new OperationResult(false, "", "", null);
            if (SerialPort.IsOpen)
            {
                SerialPort.Close();
                Result = new OperationResult(true, "", "", null);
            }
            else
            {
                Result = new OperationResult(false, "Not Open", "", null);
            }
            return Result;
        }

        public void DiscardInBuffer()
        {
        }

        public bool IsData()
        {
            if (SerialPort.BytesToRead != 0)
                return true;
            return false;

        }

        /// <summary>
        /// Calling this on a port that is already open still succeeds, with "Is open" as the info.
        /// </summary>
        public OperationResult Open(string name)
        {
            OperationResult Result = new OperationResult(false, "", "", null);
            if (SerialPort.IsOpen == false)
            {
                try
                {
                    // A port that is missing or in use fails the open, with the reason.
                    SerialPort.Open();
                }
                catch (Exception e)
                {
                    return new OperationResult(false, e.Message, "", null);
                }
                Result = new OperationResult(true, "", "", null);
            }
            else
            {
                Result = new OperationResult(true, "Is open", "", null);
            }
            return Result;
        }
        /// <summary>
        /// The open here is not wrapped in a try, so a failed open throws to the caller. A read
        /// that gets no data within 1500 ms throws TimeoutException.
        /// </summary>
        public byte[] Read(byte[] buffer, int ofset, int lenght)
        {
            if (!SerialPort.IsOpen)
            {
                SerialPort.Open();
            }
            // Reads up to lenght bytes into buffer at ofset and returns just the bytes read.
            var Result = new byte[SerialPort.Read(buffer, ofset, lenght)];
            Array.Copy(buffer, ofset, Result, 0, Result.Length);
            return Result;
        }
        /// <summary>
        /// The blocking read runs on a pool thread. buff is replaced inside the lambda, and the
        /// copy after the await fills it from buffer.
        /// </summary>
        public async Task<byte[]> ReadAsync(byte[] buffer, int ofset, int lenght)
        {
            byte[] buff = buffer;
            await Task.Run(() =>
            {
                if (!SerialPort.IsOpen)
                {
                    SerialPort.Open();
                }
                // Just the bytes read, from ofset in buffer.
                buff = new byte[SerialPort.Read(buffer, ofset, lenght)];
            });
            Array.Copy(buffer, ofset, buff, 0, buff.Length);
            return buff;
        }

        /// <summary>
        /// Has no await, so it runs synchronously and returns the next byte, or throws
        /// TimeoutException after 1500 ms.
        /// </summary>
        public async Task<int> ReadByte()
        {
            if (!SerialPort.IsOpen)
            {
                SerialPort.Open();
            }
            return SerialPort.ReadByte();
        }

        /// <summary>
        /// The result of the on-demand Open is overwritten by the write's own result. A failed open
        /// therefore shows up as the exception thrown by SerialPort.Write.
        /// </summary>
        public OperationResult Write(byte[] byteToSend)
        {
            OperationResult result = new OperationResult(false, "", "", null);
            if (!SerialPort.IsOpen)
            {
                result = Open("");
            }
            try
            {
                SerialPort.Write(byteToSend, 0, byteToSend.Length);
                result = new OperationResult(true, "", "", null);
            }
            catch (Exception e)
            {
                result = new OperationResult(false, e.Message, "", null);
            }
            return result;
        }
    }
}
