namespace FiscalNetMd.Models
{
    public class MelvavelError
    {
        public string ErrorCode { get; set; }
        public string ErrorInfo { get; set; }
        public string ErrorObservation { get; set; }
    }

    /// <summary>
    /// Errors the driver and the receipt parser report by code.
    /// </summary>
    public static class CommonMelvavelErrors
    {
        /// <summary>
        /// These are shared static instances, so changing a field on one shows in every result that
        /// reports it. ErrorCode is what the API sends back to the caller.
        /// </summary>
        public static MelvavelError EroareSintaxa = new MelvavelError { ErrorCode = "ERR100", ErrorInfo = "Eroare de sintaxa in linia bonului", ErrorObservation = "" };
        public static MelvavelError DiferentaBonInchidereFortata = new MelvavelError { ErrorCode = "ERR101", ErrorInfo = "Suma platilor difera de totalul bonului", ErrorObservation = "" };
        public static MelvavelError Depasire24hZ = new MelvavelError { ErrorCode = "ERR102", ErrorInfo = "Au trecut 24 de ore fara raport Z", ErrorObservation = "" };
        public static MelvavelError EroareConectareCasa = new MelvavelError { ErrorCode = "ERR103", ErrorInfo = "Eroare conectare casa de marcat", ErrorObservation = "" };
    }
}
