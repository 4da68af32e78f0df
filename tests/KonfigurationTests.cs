/*
 * Covers the settings dialog and the configuration classes: a first start without a config file,
 * password encryption through the dialog, a failing save, and direct round trips through
 * ElbetoXmlConfig and ElbetoSimpleCrypt. The dialog tests register an Antwort for frm_config,
 * which edits rows through Wert and presses OK. They then click btnSetup and read the saved XML
 * back with Gespeichert.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using IxtaNo;
using Xunit;

namespace NorvoTra.Tests
{
    public class KonfigurationTests
    {
        static void Wert(Form f, string bereich, string name, string wert)
        {
            DataGridView grid = (DataGridView)f.Controls["grid_werte"];
            // Single throws when the row is missing or appears twice, so a renamed setting fails
            // the test at this point.
            grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == bereich && (string)r.Cells[1].Value == name)
                .Cells[2].Value = wert;
        }

        static string Gespeichert(string bereich, string name)
        {
            // Reads the file from disk rather than the dialog's config object, so the value proves
            // it was saved. The layout is a root, one element per bereich and one child per name.
            return XDocument.Load(Sitzung.KonfigDatei).Root.Element(bereich).Element(name).Value;
        }

        [Fact]
        public void Einstellungen_beim_ersten_Start_schreiben_die_Konfiguration()
        {
            // Lauf without config entries writes no config file, which is what triggers the
            // first-start message.
            Sitzung.Lauf(s =>
            {
                s.Antwort<frm_config>(f =>
                {
                    s.Dialogtitel.Add(f.Text);
                    Wert(f, "data", "directory", Sitzung.Daten);
                    Wert(f, "ident", "kdnr", "4711");
                    Wert(f, "versand", "methode", "2");
                    ((Button)f.Controls["btn_ok"]).PerformClick();
                });
                s.Starten();
                Assert.Equal(new[] { "Keine Konfiguration gefunden. Bitte unter Einstellungen konfigurieren." }, s.Meldungen);
                Assert.False(s.Knopf("btn_lesen").Enabled);
                s.Klick("btnSetup");
                Assert.Equal(new[] { "Elbeto Konfiguration" }, s.Dialogtitel);
                Assert.Equal(Sitzung.Daten, Gespeichert("data", "directory"));
                Assert.Equal("4711", Gespeichert("ident", "kdnr"));
                // comport was never edited; it is 3 because OK writes every table row with its
                // default.
                Assert.Equal("3", Gespeichert("scanner", "comport"));
                Assert.True(s.Knopf("btn_lesen").Enabled);
                Assert.True(s.Knopf("btn_senden").Enabled);
            });
        }

        [Fact]
        public void Passwort_aus_den_Einstellungen_wird_verschluesselt_und_beim_Senden_entschluesselt()
        {
            // Chosen outside Lauf because both the order server and the config argument need it.
            int port = Sitzung.FreierPort();
            Sitzung.Lauf(s =>
            {
                string eingang = Path.Combine(Sitzung.Home, "server.txt");
                s.Bestellserver(port, eingang);
                s.Antwort<frm_config>(f =>
                {
                    Wert(f, "http", "username", "kunde");
                    Wert(f, "http", "password", "geheim");
                    ((Button)f.Controls["btn_ok"]).PerformClick();
                });
                s.Starten();
                s.Klick("btnSetup");
                string gespeichert = Gespeichert("http", "password");
                // The stored value differs from the plain text but decrypts back to it with the
                // same key.
                Assert.NotEqual("geheim", gespeichert);
                Assert.Equal("geheim", ElbetoSimpleCrypt.Decrypt(gespeichert, "<crypt-key>"));
                Sitzung.ScanDatei("1", "B1");
                s.Klick("btn_senden");
                // Sending succeeds only if frmMain decrypted the password, because the server
                // accepts only kunde/geheim.
                Assert.Equal(new[] { "4711;B1" }, File.ReadAllLines(eingang));
            }, Sitzung.Grund("versand/methode=1", "http/kanban_versand_url=http://127.0.0.1:" + port + "/"));
        }

        [Fact]
        public void Fehler_beim_Speichern_wird_gemeldet_und_der_Dialog_bleibt_offen()
        {
            Sitzung.Lauf(s =>
            {
                bool offen = false;
                // A directory at the config file's path makes Save throw, so OK shows the error
                // instead of closing.
                Directory.CreateDirectory(Sitzung.KonfigDatei);
                s.Antwort<frm_config>(f =>
                {
                    ((Button)f.Controls["btn_ok"]).PerformClick();
                    // Read right after OK: true means the dialog is still open. Cancel then closes
                    // it.
                    offen = f.Visible;
                    ((Button)f.Controls["btn_cancel"]).PerformClick();
                });
                s.Starten();
                s.Klick("btnSetup");
                Assert.True(offen);
                s.Meldung("Fehler beim Speichern der Konfiguration");
                Assert.False(s.Knopf("btn_lesen").Enabled);
            });
        }

        [Fact]
        public void XmlConfig_liest_Werte_mit_Vorgaben_und_speichert_sie()
        {
            string datei = Path.Combine(Path.GetTempPath(), "norvotra-config-test.xml");
            // ja, an (with spaces), and zwei should read as true; nein, null, leer and dez as
            // false; text is not a boolean.
            File.WriteAllText(datei, "<ElbetoConfig><b><ja>yes</ja><an> On </an><nein>no</nein><null>0</null><zwei>2</zwei>" +
                "<leer></leer><dez>0.0</dez><text>abc</text></b></ElbetoConfig>");
            ElbetoXmlConfig c = new ElbetoXmlConfig(datei);
            Assert.True(c.Loaded);
            Assert.True(c.GetBool("b", "ja") && c.GetBool("b", "an") && c.GetBool("b", "zwei"));
            Assert.False(c.GetBool("b", "nein") || c.GetBool("b", "null") || c.GetBool("b", "leer") || c.GetBool("b", "dez"));
            // A present but unparsable value throws even when a default is given. The default
            // applies only when the entry is missing.
            Assert.Throws<ElbetoConfigException>(() => c.GetBool("b", "text", true));
            Assert.Throws<ElbetoConfigException>(() => c.GetInt("b", "text", 1));
            Assert.Throws<ElbetoConfigException>(() => c.GetDecimal("b", "text", 1m));
            // With no default, a missing entry throws. With a default, the default is returned,
            // even when the whole section x is missing.
            Assert.Throws<ElbetoConfigException>(() => c.GetString("b", "fehlt"));
            Assert.Equal("v", c.GetString("x", "fehlt", "v"));
            Assert.Equal(25, c.GetInt("b", "fehlt", 25));
            Assert.True(c.GetBool("b", "fehlt", true));
            Assert.Equal(1.5m, c.GetDecimal("b", "fehlt", 1.5m));

            c.SetValue("b", "text", "neu");
            // SetValue creates a missing section and entry, and true is stored as "1", as the
            // reload shows.
            c.SetValue("neu", "zahl", 42);
            c.SetValue("neu", "dez", 2.25m);
            c.SetValue("neu", "flag", true);
            c.Save();
            ElbetoXmlConfig wieder = new ElbetoXmlConfig(datei);
            Assert.Equal("neu", wieder.GetString("b", "text"));
            Assert.Equal(42, wieder.GetInt("neu", "zahl"));
            Assert.Equal(2.25m, wieder.GetDecimal("neu", "dez"));
            Assert.Equal("1", wieder.GetString("neu", "flag"));
            Assert.True(wieder.HasEntry("neu", "flag"));

            // After the file is deleted, Reload sets Loaded to false and drops the entries that
            // were kept in memory.
            File.Delete(datei);
            wieder.Reload();
            Assert.False(wieder.Loaded);
            Assert.False(wieder.HasEntry("neu", "flag"));
        }

        [Fact]
        public void SimpleCrypt_Decrypt_gibt_zurueck_was_Encrypt_nahm()
        {
            // The umlaut and the space check that Decrypt returns the exact text Encrypt was
            // given.
            string verschluesselt = ElbetoSimpleCrypt.Encrypt("Passwört 1", "<crypt-key>");
            Assert.NotEqual("Passwört 1", verschluesselt);
            Assert.Equal("Passwört 1", ElbetoSimpleCrypt.Decrypt(verschluesselt, "<crypt-key>"));
        }
    }
}
