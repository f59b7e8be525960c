using System;

namespace FiscalNetMd.FiscalDriver
{
    /// <summary>
    /// Driver error codes; each value is the FiscalStatusCode with the same position.
    /// </summary>
    public enum GEnum0
    {
        const_0 = 0,
        const_1 = 0x100,
        const_2 = 0x101,
        const_3 = 0x102,
        const_4 = 0x103,
        const_5 = 0x104,
        const_6 = 0x105,
        const_7 = 0x106,
        const_8 = 0x107,
        const_9 = 0x109,
        const_10 = 0x10A,
        const_11 = 0x10B,
        const_12 = 0x10D,
        const_13 = 0x10E,
        const_14 = 0x10F,
        const_15 = 0x110,
        const_16 = 0x111,
        const_17 = 0x112,
        const_18 = 0x113
    }

    /// <summary>
    /// Alignment of a printed text line.
    /// </summary>
    public enum GEnum2
    {
        Left,
        Center,
        Right
    }

    /// <summary>
    /// Error of the Tremol driver. Codes below 0x100 are the status byte the device answered
    /// (high nibble the device state, low nibble the command error); the others are GEnum0 values.
    /// </summary>
    public class GException0 : Exception
    {
        /// <summary>
        /// Last error code raised by the driver, reset to const_0 after a good command.
        /// </summary>
        public static GEnum0 genum0_0 = GEnum0.const_0;

        static readonly string[] stareCasa =
        {
            "", "FP: out of paper;", "FP: cover open;", "FP: printing unit error;", "FP: EJ nearly full;",
            "FP: EJ full;", "FP: fiscal memory nearly full;", "FP: fiscal memory full;", "FP: clock error;",
            "FP: service required;", "FP: fiscal receipt open;", "FP: 24 hours without daily report;",
            "FP: non-fiscal receipt open;", "FP: blocked;", "FP: state 0xE;", "FP: state 0xF;"
        };

        static readonly string[] eroareComanda =
        {
            "", "Command: syntax error;", "Command: invalid command;", "Command: illegal value;",
            "Command: not permitted in this state;", "Command: overflow;", "Command: receipt total is zero;",
            "Command: payment not finished;", "Command: error 0x8;", "Command: error 0x9;", "Command: error 0xA;",
            "Command: error 0xB;", "Command: error 0xC;", "Command: error 0xD;", "Command: error 0xE;", "Command: error 0xF;"
        };

        public int Code { get; }

        public GException0(int code) : base(Mesaj(code))
        {
            Code = code;
        }

        public GException0(GEnum0 code) : this((int)code)
        {
        }

        public GException0(GEnum0 code, Exception innerException) : base(Mesaj((int)code) + " " + innerException.Message, innerException)
        {
            Code = (int)code;
        }

        static string Mesaj(int code)
        {
            if (code < 0x100)
            {
                return (stareCasa[code >> 4] + " " + eroareComanda[code & 0xF]).Trim();
            }
            switch ((GEnum0)code)
            {
                case GEnum0.const_1: return "Eroare de comunicatie cu casa de marcat";
                case GEnum0.const_2: return "Valoare in afara limitelor";
                case GEnum0.const_3: return "Casa de marcat nu raspunde (timeout)";
                case GEnum0.const_4: return "Casa de marcat a refuzat comanda (NACK)";
                case GEnum0.const_5: return "Suma de control gresita in raspuns";
                case GEnum0.const_6: return "Raspuns prea lung";
                case GEnum0.const_7: return "Raspuns gresit de la casa de marcat";
                case GEnum0.const_8: return "Casa de marcat cere repetarea comenzii prea des";
                case GEnum0.const_10: return "Casa de marcat este ocupata";
                case GEnum0.const_11: return "Raspunsul nu corespunde comenzii";
                case GEnum0.const_12: return "Casa de marcat a ramas ocupata prea mult timp";
                case GEnum0.const_13: return "Ecou in loc de raspuns";
                case GEnum0.const_14: return "Nu exista conexiune cu casa de marcat";
                case GEnum0.const_15: return "Casa de marcat: lipsa hartie sau eroare";
                default: return "Eroare casa de marcat 0x" + code.ToString("X");
            }
        }
    }

    /// <summary>
    /// CRC-16/ARC of a data page; ComputeHash gives the low byte first.
    /// </summary>
    public class Crc16
    {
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
