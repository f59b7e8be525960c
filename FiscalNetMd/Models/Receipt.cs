using System.Collections.Generic;

namespace FiscalNetMd.Models
{
    public class Receipt
    {
        public ReceiptInfo ReceiptInfo { get; set; }
        public List<ReceiptLine> ReceiptLines { get; set; }
        /// <summary>
        /// Interpretare reads Count without a null check, so the parser must set this list, even
        /// when empty. Zero payments selects reports and text; one or more selects a fiscal sale.
        /// </summary>
        public List<ReceiptPayment> ReceiptPayments { get; set; }
        /// <summary>
        /// Returned as the request result when no driver call is made.
        /// </summary>
        public OperationResult OperationResult { get; set; }
    }

    public class ReceiptInfo
    {
        public decimal Amount { get; set; }
    }

    /// <summary>
    /// One parsed receipt line; RType names its kind (Sale, Text, XReport, ...).
    /// </summary>
    public class ReceiptLine
    {
        public string RType { get; set; }
        public int LineNumber { get; set; }
        public string LineSource { get; set; }
        public string Article { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
        public string UM { get; set; }
        public int VatPoz { get; set; }
        public int DepPoz { get; set; }
        public int GrPoz { get; set; }
        public string StrR1 { get; set; }
        public string StrR2 { get; set; }
        public string StrR3 { get; set; }
    }

    public class ReceiptPayment
    {
        public decimal Amount { get; set; }
        public int PaymentPoz { get; set; }
        public string PaymentType { get; set; }
        public int LineNumber { get; set; }
        public string LineSource { get; set; }
    }

    public class Setting
    {
        public bool Disc100Pret0 { get; set; }
    }
}
