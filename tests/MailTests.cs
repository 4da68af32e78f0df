/*
 * Covers the sending methods other than HTTP. These are appending to a local file, mail with a
 * manually sent send file, and SMTP through a Python aiosmtpd server that stores mails as files.
 * It also covers SMTP login prompts, unreachable servers, resending send files left in email, and
 * the checks that block sending when a required setting is missing. Smtp extends Sitzung.Grund
 * with method 0, SMTP, recipient, sender, server and this test's port.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace NorvoTra.Tests
{
    public class MailTests
    {
        /// <summary>
        /// A free loopback port per test instance, used by both the SMTP server and the
        /// mail/smtp_port entry.
        /// </summary>
        readonly int port = Sitzung.FreierPort();
        readonly string postfach = Path.Combine(Sitzung.Home, "postfach");

        string[] Smtp(params string[] mehr)
        {
            return Sitzung.Grund(new[] { "versand/methode=0", "mail/methode=smtp", "mail/to=bestellung@example.org",
                "mail/from=kunde@example.org", "mail/smtp_server=127.0.0.1", "mail/smtp_port=" + port }.Concat(mehr).ToArray());
        }

        void Mailserver(Sitzung s)
        {
            // The Mailbox handler stores each received mail as a file under postfach/new, which
            // Mails reads. Dienst returns once the port accepts connections.
            s.Dienst("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:" + port + " -c aiosmtpd.handlers.Mailbox " + postfach, port);
        }

        string[] Mails()
        {
            string neu = Path.Combine(postfach, "new");
            // Before the first mail the new folder does not exist, which counts as no mails.
            return Directory.Exists(neu) ? Directory.GetFiles(neu).Select(File.ReadAllText).ToArray() : new string[0];
        }

        [Fact]
        public void Lokal_haengt_die_Barcodes_mit_Dach_in_Codepage_1252_an()
        {
            // The entry without '=' removes versand/methode. lokal/ist_lokal=1 then sends to the
            // file named by lokal/dateiname from Grund.
            Sitzung.Lauf(s =>
            {
                Encoding cp1252 = Encoding.GetEncoding(1252);
                string datei = Path.Combine(Sitzung.Home, "lokal.txt");
                // The existing line checks that the file is appended to, not replaced. The ü in
                // Mü2 checks the code page 1252 encoding.
                File.WriteAllText(datei, "ALT^\n", cp1252);
                Sitzung.ScanDatei("1", "L1");
                Sitzung.ScanDatei("2", "Mü2");
                s.Starten();
                s.Klick("btn_senden");
                // Each barcode is written on its own line with a trailing ^, after the old
                // content.
                Assert.Equal(new[] { "ALT^", "L1^", "Mü2^" }, File.ReadAllLines(datei, cp1252));
                Assert.Empty(Sitzung.Dateien("scan"));
                Assert.Equal(2, Sitzung.Dateien("scan_erledigt").Length);
                s.Meldung("2 Barcodes geschrieben in Datei");
            }, Sitzung.Grund("versand/methode", "lokal/ist_lokal=1"));
        }

        [Fact]
        public void Methode_0_sendet_per_Mail_auch_mit_ist_lokal_und_manuell_entsteht_die_Sendedatei()
        {
            // mail/methode is not set, so the table default manuell applies. ist_lokal=1 is
            // ignored because method 0 sends by mail, and lokal.txt never appears.
            Sitzung.Lauf(s =>
            {
                Sitzung.ScanDatei("1", "M1", "M2");
                s.Starten();
                s.Klick("btn_senden");
                // The send file is named kanban-*.send.xml in email. It holds ELBETO_KANBANORDER
                // with ident/custno and one boxes/box/boxid per barcode.
                string[] sendedateien = Sitzung.Dateien("email", "kanban-*.send.xml");
                Assert.Single(sendedateien);
                XElement auftrag = XDocument.Load(Path.Combine(Sitzung.Daten, "email", sendedateien[0])).Root;
                Assert.Equal("ELBETO_KANBANORDER", auftrag.Name.LocalName);
                Assert.Equal("4711", auftrag.Element("ident").Element("custno").Value);
                Assert.Equal(new[] { "M1", "M2" }, auftrag.Element("boxes").Elements("box").Select(b => b.Element("boxid").Value));
                // The clipboard holds a path ending in the send file's name. Reading it needs the
                // STA thread Lauf provides.
                Assert.EndsWith(sendedateien[0], Clipboard.GetText());
                s.Meldung("Folgende Sendedatei wurde erzeugt");
                Assert.Single(Sitzung.Dateien("scan_erledigt"));
                Assert.False(File.Exists(Path.Combine(Sitzung.Home, "lokal.txt")));
            }, Sitzung.Grund("versand/methode=0", "lokal/ist_lokal=1"));
        }

        [Fact]
        public void Smtp_sendet_die_Bestellung_als_Anhang_und_legt_alles_ab()
        {
            Sitzung.Lauf(s =>
            {
                Mailserver(s);
                Sitzung.ScanDatei("1", "S1");
                Sitzung.ScanDatei("2", "S2");
                s.Starten();
                s.Klick("btn_senden");
                string mail = Mails().Single();
                // The mail carries the subject, the recipient and the line kdnr=4711. The name of
                // the file moved to email_erledigt also appears in the mail.
                Assert.Contains("Subject: XX-lbpkanban-YY", mail);
                Assert.Contains("To: bestellung@example.org", mail);
                Assert.Contains("kdnr=4711", mail);
                string[] erledigt = Sitzung.Dateien("email_erledigt");
                Assert.Single(erledigt);
                Assert.Contains(erledigt[0], mail);
                Assert.Empty(Sitzung.Dateien("email"));
                Assert.Equal(2, Sitzung.Dateien("scan_erledigt").Length);
                Assert.Equal(new[] { "Mail an bestellung@example.org gesendet" }, s.Meldungen);
            }, Smtp());
        }

        [Fact]
        public void Smtp_mit_Anmeldung_fragt_erst_und_sendet_nach_Abbruch_nichts()
        {
            Sitzung.Lauf(s =>
            {
                Mailserver(s);
                Sitzung.ScanDatei("1", "A1");
                // The first send is cancelled at the login dialog: one dialog, no mail, and the
                // scan file stays. The second Login replaces the answer, and the next send gets
                // through.
                s.Login(null, null);
                s.Starten();
                s.Klick("btn_senden");
                Assert.Single(s.Dialogtitel);
                Assert.Empty(Mails());
                Assert.Single(Sitzung.Dateien("scan"));
                s.Login("kunde", "geheim");
                s.Klick("btn_senden");
                Assert.Equal(2, s.Dialogtitel.Count);
                Assert.Single(Mails());
                Assert.Empty(Sitzung.Dateien("scan"));
            }, Smtp("mail/smtp_use_auth=1"));
        }

        [Fact]
        public void Unerreichbarer_Smtp_Server_oder_fehlende_Kopie_meldet_und_die_Scan_Dateien_bleiben()
        {
            Sitzung.Lauf(s =>
            {
                // No Mailserver is started, so the SMTP connection fails and nothing is moved.
                Sitzung.ScanDatei("1", "U1");
                s.Starten();
                s.Klick("btn_senden");
                s.Meldung("Fehler beim Senden der Mail");
                Assert.Single(Sitzung.Dateien("scan"));
                Assert.Empty(Sitzung.Dateien("email"));
                Assert.Empty(Sitzung.Dateien("email_erledigt"));

                // ohne Ordner email_tmp gibt es keine Kopie zum Anhängen
                Directory.Delete(Path.Combine(Sitzung.Daten, "email_tmp"), true);
                // Cleared so that the checks below see only the messages from the second send.
                s.Meldungen.Clear();
                s.Klick("btn_senden");
                // Both messages appear: first the failed copy into email_tmp, then the failed
                // send. The scan file still stays.
                s.Meldung("Kann Sende-Datei nicht kopieren");
                s.Meldung("Fehler beim Senden der Mail");
                Assert.Single(Sitzung.Dateien("scan"));
                Assert.Empty(Sitzung.Dateien("email_erledigt"));
            }, Smtp());
        }

        [Fact]
        public void Alte_Dateien_senden_fragt_die_Anmeldung_und_mailt_jede_liegengebliebene_Sendedatei()
        {
            Sitzung.Lauf(s =>
            {
                Mailserver(s);
                s.Login(null, null);
                s.Starten();
                // Written straight into email after start, as send files left over from earlier
                // runs.
                File.WriteAllText(Path.Combine(Sitzung.Daten, "email", "kanban-1.send.xml"), "<ELBETO_KANBANORDER/>");
                File.WriteAllText(Path.Combine(Sitzung.Daten, "email", "kanban-2.send.xml"), "<ELBETO_KANBANORDER/>");
                // The first click is cancelled at the login and sends none of the files. The
                // second click asks once and mails both without any message.
                s.Klick("btn_send_old");
                Assert.Single(s.Dialogtitel);
                Assert.Empty(Mails());
                Assert.Equal(2, Sitzung.Dateien("email").Length);
                s.Login("kunde", "geheim");
                s.Klick("btn_send_old");
                Assert.Equal(2, s.Dialogtitel.Count);
                Assert.Empty(s.Meldungen);
                Assert.Equal(2, Mails().Length);
                Assert.Empty(Sitzung.Dateien("email"));
                // Dateien returns sorted names, so this order holds regardless of the order in
                // which they were sent.
                Assert.Equal(new[] { "kanban-1.send.xml", "kanban-2.send.xml" }, Sitzung.Dateien("email_erledigt"));
            }, Smtp("mail/smtp_use_auth=1"));
        }

        [Fact]
        public void Fehlende_Angaben_der_Versandmethode_werden_gemeldet_und_sperren_das_Senden()
        {
            // Each case pairs the expected message with the config entry that causes it. An entry
            // without '=' removes that setting. The last case sets method 1 without any URL.
            string[][] faelle =
            {
                new[] { "Ein E-Mail-Empfänger muss angegeben werden.", "mail/to" },
                new[] { "Der SMTP-Mail-Server muss angegeben werden.", "mail/smtp_server" },
                new[] { "Bei SMTP muss ein Absender angegeben werden.", "mail/from" },
                new[] { "Die Kundennummer muss angegeben werden.", "ident/kdnr" },
                new[] { "Die Versand-URL muss angegeben werden.", "versand/methode=1" }
            };
            foreach (string[] fall in faelle)
            {
                // A new Sitzung per case, because Lauf wipes Home and writes the config anew.
                Sitzung.Lauf(s =>
                {
                    s.Starten();
                    Assert.Equal(new[] { fall[0] }, s.Meldungen);
                    Assert.False(s.Knopf("btn_senden").Enabled);
                }, Smtp(fall[1]));
            }
        }
    }
}
