/*
 * Defines the contract for a fiscal device driver: settable Receipt and Setting properties hold
 * shared state, while the device operations return an OperationResult, all but two of them
 * asynchronously.
 */
using System;
using System.Threading.Tasks;
using FiscalNetMd.Models;

namespace FiscalNetMd.Interfaces
{
    public interface IFiscalDriver
    {
        Receipt Receipt { get; set; }
        Setting Setting { get; set; }
        OperationResult SaveSettings(Setting setting);
        Task<OperationResult> TestDriver(int param);
        Task<OperationResult> PrintBon();
        Task<OperationResult> PrintBonNefiscal();
        Task<OperationResult> AnulareBon();
        Task<OperationResult> InchidereBon();
        Task<OperationResult> XReport();
        Task<OperationResult> ZReport();
        Task<OperationResult> CashIn(decimal amount);
        Task<OperationResult> CashOut(decimal amount);
        Task<OperationResult> DeschideSertar();
        Task<OperationResult> MesajDisplay(string rand1, string rand2);
        /// <summary>
        /// The two overloads pick the export range either by start and end dates or by start and
        /// end Z numbers, and both take a target exportPath.
        /// </summary>
        Task<OperationResult> ExportAnafFiles(DateTime deLa, DateTime panaLa, string exportPath);
        Task<OperationResult> ExportAnafFiles(int nrZDeLa, int nrZPanaLa, string exportPath);
        Task<OperationResult> Rapoarte(DateTime deLa, DateTime panaLa, int type);
        Task<OperationResult> SetariEchipament();
        /// <summary>
        /// Unlike most members this is synchronous, and besides the OperationResult it hands back
        /// an arbitrary object through the out parameter.
        /// </summary>
        OperationResult ExecutaOperatiune(out Object objReturn, string operatiune);
        Task<OperationResult> CreatePacket(int command, string arguments);
        Task<string> ReadPacket();
    }
}
