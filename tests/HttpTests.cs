/*
 * Runs HTTP ordering end to end against a local order server. Each test starts the server through
 * Sitzung, places two scan files holding three boxes, starts frmMain and clicks send. It then
 * checks the lines the server accepted, the messages shown and the folder where the scan files
 * ended up. Konfig extends Sitzung.Grund with method 1, the server URL and the login kunde with
 * its encrypted password. Extra entries override these, or remove them when they have no '='.
 */
using System.IO;
using System.Linq;
using IxtaNo;
using Xunit;

namespace NorvoTra.Tests
{
    public class HttpTests
    {
        /// <summary>
        /// Taken per instance; xUnit creates a new instance for every test, so each test gets its
        /// own loopback port.
        /// </summary>
        readonly int port = Sitzung.FreierPort();
        /// <summary>
        /// The order server writes the accepted lines here. The file is missing when it accepted
        /// nothing.
        /// </summary>
        readonly string eingang = Path.Combine(Sitzung.Home, "server.txt");

        string[] Konfig(params string[] mehr)
        {
            // Later entries win in Sitzung.Konfiguration, so mehr can replace the password, or
            // drop username and password with entries that have no '='.
            return Sitzung.Grund(new[] { "versand/methode=1", "http/kanban_versand_url=http://127.0.0.1:" + port + "/bestellen",
                "http/username=kunde", "http/password=" + ElbetoSimpleCrypt.Encrypt("geheim", "<crypt-key>") }.Concat(mehr).ToArray());
        }

        void Starten(Sitzung s)
        {
            s.Bestellserver(port, eingang);
            // Three barcodes in two files. The server records each one as kdnr;box, for example
            // 4711;B1, where 4711 is the kdnr from Sitzung.Grund.
            Sitzung.ScanDatei("1", "B1", "B2");
            Sitzung.ScanDatei("2", "B3");
            s.Starten();
        }

        [Fact]
        public void Senden_per_HTTP_uebergibt_alle_Boxen_und_legt_die_Scan_Dateien_ab()
        {
            Sitzung.Lauf(s =>
            {
                Starten(s);
                s.Klick("btn_senden");
                Assert.Equal(new[] { "4711;B1", "4711;B2", "4711;B3" }, File.ReadAllLines(eingang));
                Assert.Equal(new[] { "3 Boxen angenommen" }, s.Meldungen);
                Assert.Empty(Sitzung.Dateien("scan"));
                Assert.Equal(2, Sitzung.Dateien("scan_erledigt").Length);
            }, Konfig());
        }

        [Fact]
        public void Abgelehnte_Bestellung_wird_gemeldet_und_die_Scan_Dateien_bleiben()
        {
            Sitzung.Lauf(s =>
            {
                Starten(s);
                s.Klick("btn_senden");
                // With the wrong password the server's reply text is shown as it is. No eingang
                // file is written and both scan files stay in scan.
                Assert.Equal(new[] { "FEHLER:1:Login falsch" }, s.Meldungen);
                Assert.False(File.Exists(eingang));
                Assert.Equal(2, Sitzung.Dateien("scan").Length);
            }, Konfig("http/password=" + ElbetoSimpleCrypt.Encrypt("falsch", "<crypt-key>")));
        }

        [Fact]
        public void Ohne_Login_in_der_Konfiguration_fragt_das_Login_Fenster()
        {
            Sitzung.Lauf(s =>
            {
                // Registered before the click, because the login dialog opens modally while
                // sending and is answered by Sitzung's timer.
                s.Login("kunde", "geheim");
                Starten(s);
                s.Klick("btn_senden");
                // Without username and password in the config, the login dialog asks once and all
                // three boxes still arrive.
                Assert.Equal(new[] { "Kanban Web Login" }, s.Dialogtitel);
                Assert.Equal(3, File.ReadAllLines(eingang).Length);
            }, Konfig("http/username", "http/password"));
        }

        [Fact]
        public void Abgebrochene_Proxy_Anmeldung_sendet_nichts()
        {
            Sitzung.Lauf(s =>
            {
                // Login(null, null) closes the dialog without OK. Here that dialog is the proxy
                // credential prompt, titled with the proxy URL, so sending stops.
                s.Login(null, null);
                Starten(s);
                s.Klick("btn_senden");
                Assert.Equal(new[] { "Proxy Server http://127.0.0.1:3128" }, s.Dialogtitel);
                Assert.Equal(new[] { "Fehler: Proxy-Authentifizierung abgebrochen" }, s.Meldungen);
                Assert.False(File.Exists(eingang));
                Assert.Equal(2, Sitzung.Dateien("scan").Length);
            }, Konfig("http/mit_proxy=1", "http/proxy_url=http://127.0.0.1:3128", "http/mit_proxy_authentification=1",
                "http/mit_proxy_credentials_fragen=1"));
        }
    }
}
