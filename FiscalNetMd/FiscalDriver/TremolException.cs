using System;

namespace FiscalNetMd.FiscalDriver
{
    /// <summary>
    /// Alignment of a printed text line.
    /// </summary>
    public enum TextLineAlignment
    {
        Left,
        Center,
        Right
    }

    /// <summary>
    /// Error of the Tremol driver. Codes below 0x100 are the status byte the device answered
    /// (high nibble the device state, low nibble the command error); the others are FiscalStatusCode values.
    /// </summary>
    public class TremolException : Exception
    {
        /// <summary>
        /// Last error code raised by the driver, reset to None after a good command.
        /// </summary>
        public static FiscalStatusCode LastError = FiscalStatusCode.None;

        /// <summary>
        /// Indexed by the high nibble of a device status byte, so it needs all 16 entries; entry 0
        /// is empty so a zero state adds no text.
        /// </summary>
        static readonly string[] stareCasa =
        {
            "", "FP: out of paper;", "FP: cover open;", "FP: printing unit error;", "FP: EJ nearly full;",
            "FP: EJ full;", "FP: fiscal memory nearly full;", "FP: fiscal memory full;", "FP: clock error;",
            "FP: service required;", "FP: fiscal receipt open;", "FP: 24 hours without daily report;",
            "FP: non-fiscal receipt open;", "FP: blocked;", "FP: state 0xE;", "FP: state 0xF;"
        };

        /// <summary>
        /// Indexed by the low nibble of the status byte; entry 0 is empty, so a code with no
        /// command error adds no text.
        /// </summary>
        static readonly string[] eroareComanda =
        {
            "", "Command: syntax error;", "Command: invalid command;", "Command: illegal value;",
            "Command: not permitted in this state;", "Command: overflow;", "Command: receipt total is zero;",
            "Command: payment not finished;", "Command: error 0x8;", "Command: error 0x9;", "Command: error 0xA;",
            "Command: error 0xB;", "Command: error 0xC;", "Command: error 0xD;", "Command: error 0xE;", "Command: error 0xF;"
        };

        public int Code { get; }

        public TremolException(int code) : base(Mesaj(code))
        {
            Code = code;
        }

        public TremolException(FiscalStatusCode code) : this((int)code)
        {
        }

        /// <summary>
        /// innerException must not be null, because its Message is read while the text is built.
        /// </summary>
        public TremolException(FiscalStatusCode code, Exception innerException) : base(Mesaj((int)code) + " " + innerException.Message, innerException)
        {
            Code = (int)code;
        }

        static string Mesaj(int code)
        {
            // A status byte splits into two texts, e.g. 0x13 gives "FP: out of paper; Command:
            // illegal value;". A negative code also lands here and fails the array lookup.
            if (code < 0x100)
            {
                // Trim drops the joining space when either half is empty; code 0 gives an empty
                // message.
                return (stareCasa[code >> 4] + " " + eroareComanda[code & 0xF]).Trim();
            }
            switch ((FiscalStatusCode)code)
            {
                case FiscalStatusCode.Status100: return "Eroare de comunicatie cu casa de marcat";
                case FiscalStatusCode.Status101: return "Valoare in afara limitelor";
                case FiscalStatusCode.Status102: return "Casa de marcat nu raspunde (timeout)";
                case FiscalStatusCode.Status103: return "Casa de marcat a refuzat comanda (NACK)";
                case FiscalStatusCode.Status104: return "Suma de control gresita in raspuns";
                case FiscalStatusCode.Status105: return "Raspuns prea lung";
                case FiscalStatusCode.Status106: return "Raspuns gresit de la casa de marcat";
                case FiscalStatusCode.Status107: return "Casa de marcat cere repetarea comenzii prea des";
                case FiscalStatusCode.Status10A: return "Casa de marcat este ocupata";
                case FiscalStatusCode.Status10B: return "Raspunsul nu corespunde comenzii";
                case FiscalStatusCode.Status10D: return "Casa de marcat a ramas ocupata prea mult timp";
                case FiscalStatusCode.Status10E: return "Ecou in loc de raspuns";
                case FiscalStatusCode.Status10F: return "Nu exista conexiune cu casa de marcat";
                case FiscalStatusCode.Status110: return "Casa de marcat: lipsa hartie sau eroare";
                // Unlisted codes are shown in hex, e.g. 0x108 gives "Eroare casa de marcat 0x108".
                default: return "Eroare casa de marcat 0x" + code.ToString("X");
            }
        }
    }

    /// <summary>
    /// CRC-16/ARC of a data page; ComputeHash gives the low byte first.
    /// </summary>
    public class Crc16
    {
        /// <summary>
        /// Reflected polynomial 0xA001, start value 0, no final XOR; e.g. "123456789" gives 0xBB3D,
        /// returned as {0x3D, 0xBB}. Empty data gives {0, 0}.
        /// </summary>
        public byte[] ComputeHash(byte[] data)
        {
            ushort crc = 0;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return new byte[] { (byte)crc, (byte)(crc >> 8) };
        }
    }
}
