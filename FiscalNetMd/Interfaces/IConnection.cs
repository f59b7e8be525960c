using FiscalNetMd.Models;
using System.Threading.Tasks;

namespace FiscalNetMd.Interfaces
{

    /// <summary>
    /// Tells which of Port/BaudRate, BtName or IpAdress applies to a connection.
    /// </summary>
    public enum ConnectionType
    {
       COM,
       Bluetooth,
       IP

    }
    public interface IConnection
    {

       ConnectionType ConnectionType { get; }

       string Port { get; set; }

       string BaudRate { get; set; }

      string BtName { get; set; }
      
      string IpAdress { get; set; }
      /// <summary>
      /// Failure comes back in the OperationResult rather than as a thrown exception.
      /// </summary>
      OperationResult Open(string name);

        OperationResult Close();

        /// <summary>
        ///  Discards data from the serial driver's receive buffer.
        /// </summary>
        void DiscardInBuffer();

        /// <summary>
        /// Define if the connection has data in read buffer
        /// </summary>
        /// <returns></returns>
        bool IsData();

        /// <summary>
        /// Number of bytes avaible to read
        /// </summary>
        /// <returns></returns>
        int Avaible();

        /// <summary>
        ///  Reads the specified number of bytes from the serial port info for  The byte array that contains the data read from the input buffer.  The byte array to write the input to.  The offset in the buffer array to begin writing.  The number of bytes to read.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="ofset"></param>
        /// <param name="lenght"></param>
        /// <returns></returns>
        byte[] Read(byte[] buffer, int ofset, int lenght);


        /// <summary>
        /// Read a byte from read buffer async
        /// </summary>
        /// <returns></returns>
        Task<int> ReadByte();


        /// <summary>
        /// Read from the input buffer the specified number of bytes, as an asynchronous operation.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="ofset"></param>
        /// <param name="lenght"></param>
        /// <returns></returns>
        Task<byte[]> ReadAsync(byte[] buffer, int ofset, int lenght);

        /// <summary>
        ///  write the specified bytes from the buffer to the serial port.
        /// </summary>
        /// <param name="byteToSend"></param>
        /// <returns></returns>
        OperationResult Write(byte[] byteToSend);

    


    }
}
