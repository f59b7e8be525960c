using System;
using System.Collections.Generic;
using System.Drawing;

namespace FiscalNetMd.Models
{
    public class LogModel
    {
        /// <summary>
        /// The controller uses Black for a printed request and Red for any failure.
        /// </summary>
        public Color Color { get; set; }
        public string Text { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// The receipt lines the request carried.
        /// </summary>
        public List<string> Lines { get; set; }

        public LogModel(Color color, string text, DateTime date, List<string> lines)
        {
            Color = color;
            Text = text;
            Date = date;
            Lines = lines;
        }
    }

    /// <summary>
    /// Answer of the receipt API.
    /// </summary>
    public class ApiResponse
    {
        public bool ReceiptStatus { get; set; }
        public string ReceiptNumber { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorInfo { get; set; }
    }
}
