/*
 * Contract for user alerts and logging; the log variants take an operation name, info text and
 * error code.
 */
namespace FiscalNetMd.Interfaces
{
	public interface IMessage
	{
		void LongAlert(string message);
		void ShortAlert(string message);
		void LongAlertWithLog(string operatiune, string info, string codEroare);
		void PushNotificationWithLog(string operatiune, string info, string codEroare);
		void WriteLog(string operatiune, string info, string codEroare);
	}
}
