/*
 * Reads barcodes through the scanner stub that Sitzung sets up with environment variables. The
 * tests check saving to a scan file and clearing the device, an empty scanner, reading and sending
 * in one step, and the Scanner class on a port without a device and on the stub's port.
 */
using System.IO;
using NordeLor;
using Xunit;

namespace NorvoTra.Tests
{
    public class ScannerTests
    {
        [Fact]
        public void Scanner_lesen_sichert_die_Barcodes_und_leert_den_Scanner()
        {
            Sitzung.Lauf(s =>
            {
                // Writes the barcodes into the stub's file, which stands for the device's memory.
                s.Scanner("4711-01", "4711-02");
                s.Starten();
                s.Klick("btn_lesen");
                string[] dateien = Sitzung.Dateien("scan");
                Assert.Single(dateien);
                // Scan files are named kanban-, six digits, a dash, eight digits, then .scan.txt.
                Assert.Matches(@"^kanban-\d{6}-\d{8}\.scan\.txt$", dateien[0]);
                Assert.Equal(new[] { "4711-01", "4711-02" }, File.ReadAllLines(Path.Combine(Sitzung.Daten, "scan", dateien[0])));
                // After a successful read the stub file is empty, so the scanner was cleared.
                Assert.Equal("", File.ReadAllText(Sitzung.ScannerDatei));
                Assert.Equal(new[] { "2 Barcodes gescannt und gesichert" }, s.Meldungen);
            }, Sitzung.Grund());
        }

        [Fact]
        public void Leerer_Scanner_wird_gemeldet_und_schreibt_keine_Datei()
        {
            Sitzung.Lauf(s =>
            {
                s.Scanner();
                s.Starten();
                s.Klick("btn_lesen");
                Assert.Empty(Sitzung.Dateien("scan"));
                Assert.Equal(new[] { "Es waren keine Barcodes auf dem Scanner." }, s.Meldungen);
            }, Sitzung.Grund());
        }

        [Fact]
        public void Lesen_und_Senden_liest_und_sendet_in_einem_Schritt()
        {
            Sitzung.Lauf(s =>
            {
                s.Scanner("A1", "A2");
                s.Starten();
                // With sofortstart=1, btn_lesen is hidden and btn_lesen_senden does both steps.
                // Grund's method 2 writes the barcodes to lokal.txt.
                Assert.False(s.Knopf("btn_lesen").Visible);
                s.Klick("btn_lesen_senden");
                Assert.Equal(new[] { "A1^", "A2^" }, File.ReadAllLines(Path.Combine(Sitzung.Home, "lokal.txt")));
                Assert.Empty(Sitzung.Dateien("scan"));
                Assert.Single(Sitzung.Dateien("scan_erledigt"));
                Assert.Equal("", File.ReadAllText(Sitzung.ScannerDatei));
            }, Sitzung.Grund("versand/sofortstart=1"));
        }

        [Fact]
        public void Scanner_ohne_Geraet_am_Port_wirft_und_bleibt_getrennt()
        {
            Sitzung.Lauf(s =>
            {
                Scanner scanner = new Scanner();
                // Sitzung sets the stub to port 3, so port 4 finds no device, Connected stays
                // false and ClearBarcodes throws.
                scanner.Port = 4;
                Assert.Throws<ElbetoScannerException>(() => scanner.Connected = true);
                Assert.False(scanner.Connected);
                Assert.Throws<ElbetoScannerException>(() => scanner.ClearBarcodes());

                s.Scanner("X1", "X2");
                scanner.Port = 3;
                // Connecting on port 3 after the stub file is written makes Barcodes return its
                // lines.
                scanner.Connected = true;
                Assert.Equal(new[] { "X1", "X2" }, scanner.Barcodes);
                scanner.Connected = false;
                Assert.False(scanner.Connected);
            });
        }
    }
}
