/*
 * Connection contract exposing its ConnectionType and string settings for Port, BaudRate, BtName
 * and IpAdress, plus open, close, a pending-data check, reads and an asynchronous write.
 */
using System.Threading.Tasks;
using FiscalNetMd.Models;

namespace FiscalNetMd.Interfaces
{
	public interface ITCPConnection : IConnection
	{
		ConnectionType ConnectionType { get; }
		string Port { get; set; }
		string BaudRate { get; set; }
		string BtName { get; set; }
		string IpAdress { get; set; }
		OperationResult Open(string name);
		OperationResult Close();
		bool IsData();
		byte[] Read(byte[] buffer, int ofset, int lenght);
		Task<int> ReadByte();
		Task<OperationResult> Write(byte[] byteToSend);
	}
}
