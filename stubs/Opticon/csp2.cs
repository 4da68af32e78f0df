// STAND-IN für den Opticon-Treiber csp2 (serielle Barcode-Scanner); Gerät und Treiber gibt es hier nicht.
// Ein Stand-in-Scanner hängt an der COM-Port-Nummer aus OPTICON_STUB_PORT und hält seine Barcodes,
// einen je Zeile, in der Textdatei aus OPTICON_STUB_FILE. Nur die Aufrufe, die NordeLor.Scanner braucht.
using System;
using System.Collections.Generic;
using System.IO;

namespace Opticon
{
    /// <summary>
    /// Reads barcodes from a text file instead of a scanner: Init succeeds only if
    /// OPTICON_STUB_PORT matches the port and OPTICON_STUB_FILE is set, ReadData loads the file's
    /// trimmed non-blank lines, and ClearData empties the file.
    /// </summary>
    public class csp2
    {
        public struct BarCodeDataPacket
        {
            public string strBarData;
        }

        const int FEHLER = -1;
        static bool f_offen = false;
        static List<string> f_barcodes = new List<string>();

        static string datei()
        {
            return Environment.GetEnvironmentVariable("OPTICON_STUB_FILE");
        }

        public static int Init(int port)
        {
            f_offen = (Environment.GetEnvironmentVariable("OPTICON_STUB_PORT") == port.ToString()) && (datei() != null);
            return f_offen ? 0 : FEHLER;
        }

        public static int GetSystemStatus()
        {
            return f_offen ? 0 : FEHLER;
        }

        public static int ReadData()
        {
            if (!f_offen)
                return FEHLER;
            f_barcodes.Clear();
            if (File.Exists(datei()))
            {
                foreach (string zeile in File.ReadAllLines(datei()))
                {
                    if (zeile.Trim().Length > 0)
                        f_barcodes.Add(zeile.Trim());
                }
            }
            return f_barcodes.Count;
        }

        public static int GetPacket(out BarCodeDataPacket packet, int index)
        {
            packet = new BarCodeDataPacket();
            if (!f_offen || (index < 0) || (index >= f_barcodes.Count))
                return FEHLER;
            packet.strBarData = f_barcodes[index];
            return 0;
        }

        public static int ClearData()
        {
            if (!f_offen)
                return FEHLER;
            File.WriteAllText(datei(), "");
            f_barcodes.Clear();
            return 0;
        }

        public static int Restore()
        {
            if (!f_offen)
                return FEHLER;
            f_offen = false;
            return 0;
        }
    }
}
