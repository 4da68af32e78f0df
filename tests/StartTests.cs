/*
 * Checks how the main window starts up under different configurations. Each test hands a lambda
 * and a configuration from Sitzung.Grund to Sitzung.Lauf, calls Starten, and then checks the
 * reported messages and the state and text of the buttons. Grund's arguments are either a
 * "key=value" override or a bare key such as "data/directory".
 */
using System.Globalization;
using System.Threading;
using Xunit;

namespace NorvoTra.Tests
{
    public class StartTests
    {
        [Fact]
        public void Gute_Konfiguration_gibt_Lesen_und_Senden_frei_und_Ende_schliesst()
        {
            Sitzung.Lauf(s =>
            {
                s.Starten();
                // With the default configuration, start-up must report no messages at all.
                Assert.Empty(s.Meldungen);
                Assert.True(s.Knopf("btn_lesen").Enabled);
                Assert.True(s.Knopf("btn_senden").Enabled);
                Assert.False(s.Knopf("btn_lesen_senden").Visible);
                Assert.False(s.Knopf("btn_start_browser").Visible);
                Assert.Equal("Version 1.0", s.Fenster.Controls["lab_version"].Text);
                // Clicking the end button must dispose the window, not just hide it.
                s.Klick("btn_ende");
                Assert.True(s.Fenster.IsDisposed);
            }, Sitzung.Grund());
        }

        [Fact]
        public void Ohne_Daten_Verzeichnis_meldet_und_sperrt()
        {
            Sitzung.Lauf(s =>
            {
                s.Starten();
                // Passing the bare key "data/directory" leads to exactly this one message, and
                // both read and send stay disabled.
                Assert.Equal(new[] { "Daten-Verzeichnis nicht definiert" }, s.Meldungen);
                Assert.False(s.Knopf("btn_lesen").Enabled);
                Assert.False(s.Knopf("btn_senden").Enabled);
            }, Sitzung.Grund("data/directory"));
        }

        [Fact]
        public void Kanban_Info_nur_mit_Login_und_Info_Url()
        {
            Sitzung.Lauf(s =>
            {
                s.Starten();
                Assert.True(s.Knopf("btn_start_browser").Visible);
                Assert.True(s.Knopf("btn_start_browser").Enabled);
            }, Sitzung.Grund("http/kanban_info_url=http://127.0.0.1:9/info"));
            // The same info URL with "http/kanban_mit_login=0" hides the button, so it only
            // appears when the login flag is not 0 and an info URL is set.
            Sitzung.Lauf(s =>
            {
                s.Starten();
                Assert.False(s.Knopf("btn_start_browser").Visible);
            }, Sitzung.Grund("http/kanban_info_url=http://127.0.0.1:9/info", "http/kanban_mit_login=0"));
        }

        [Fact]
        public void Sprache_EN_zeigt_englische_Texte_sonst_deutsche()
        {
            Sitzung.Lauf(s =>
            {
                s.Starten();
                Assert.Equal("Read scanner", s.Knopf("btn_lesen").Text);
                Assert.Equal(new[] { "Data folder not defined" }, s.Meldungen);
            }, Sitzung.Grund("data/directory", "scanner/language=EN"));
            Sitzung.Lauf(s =>
            {
                // The UI culture is set to English before starting, but the texts still come out
                // German, so the configured language setting overrides the thread culture.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
                s.Starten();
                Assert.Equal("Scanner lesen", s.Knopf("btn_lesen").Text);
                Assert.Equal(new[] { "Daten-Verzeichnis nicht definiert" }, s.Meldungen);
            }, Sitzung.Grund("data/directory", "scanner/language=DE"));
        }
    }
}
