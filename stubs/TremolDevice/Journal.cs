// Stand-in for the Tremol fiscal printer (a device that cannot be had here).
// The device's own journal of printed fiscal receipts, exported as a zipped XML document.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace TremolDevice
{
    /// <summary>A fiscal receipt closed with '8': its Z period, its number and the commands from '0' to '8'.</summary>
    class Receipt
    {
        public int Z, Number;
        public List<string> Lines = new List<string>();
    }

    static class Journal
    {
        /// <summary>A zip with one entry Z&lt;z1&gt;-&lt;z2&gt;.xml listing the given receipts.</summary>
        public static byte[] Zip(int z1, int z2, IEnumerable<Receipt> receipts)
        {
            var doc = new XDocument(new XElement("Receipts",
                new XAttribute("z1", z1), new XAttribute("z2", z2),
                receipts.Select(r => new XElement("Receipt",
                    new XAttribute("number", r.Number), new XAttribute("z", r.Z),
                    r.Lines.Select(l => new XElement("Line", Clean(l)))))));
            var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            using (var w = new StreamWriter(zip.CreateEntry("Z" + z1 + "-" + z2 + ".xml").Open(), new UTF8Encoding(false)))
                doc.Save(w);
            return ms.ToArray();
        }

        static string Clean(string s) => new string(s.Select(c => c < ' ' ? '?' : c).ToArray());

        /// <summary>CRC-16/ARC: reflected polynomial 0xA001, initial 0, no final xor.</summary>
        public static ushort Crc16Arc(byte[] b, int off, int len)
        {
            int crc = 0;
            for (int i = off; i < off + len; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
            }
            return (ushort)crc;
        }
    }
}
