using System.Collections;

namespace FiscalNetMd.Models
{
    /// <summary>
    /// Result of a driver or parser operation; MelvavelErrors holds MelvavelError items.
    /// </summary>
    public class OperationResult
    {
        public bool Succeded { get; set; }
        public string ResultInfo { get; set; }
        public string ErrorCode { get; set; }
        public int ErrorLine { get; set; }
        public string ErrorLineSource { get; set; }
        /// <summary>
        /// Holds MelvavelError items only: the controller casts item 0 to that type.
        /// </summary>
        public ArrayList MelvavelErrors { get; set; }

        public OperationResult(bool succeded, string resultInfo, string errorCode, ArrayList melvavelErrors = null)
        {
            Succeded = succeded;
            ResultInfo = resultInfo;
            ErrorCode = errorCode;
            // Null becomes an empty list, so callers can read Count without a check.
            MelvavelErrors = melvavelErrors ?? new ArrayList();
        }
    }
}
