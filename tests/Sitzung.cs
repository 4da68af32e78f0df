// Hilfe der Tests: schreibt die Konfiguration, startet frmMain wie Program, beantwortet Meldungen und
// Dialoge (ein Timer im modalen Loop) und startet die Server, die ein Test braucht.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorvoTra.Tests
{
    /// <summary>
    /// One instance per test inside Lauf. The constructor wipes Home, writes the config and starts
    /// the answering timer. Dispose stops the timer, disposes the main form and kills the started
    /// servers. Parallel tests are turned off because every session shares Home and the process
    /// environment variables.
    /// </summary>
    class Sitzung : IDisposable
    {
        // HOME setzt test.runsettings; Mono liest es einmal je Prozess
        public static readonly string Home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        /// <summary>
        /// Matches data/directory in Grund, so the tests and frmMain use the same data folders.
        /// </summary>
        public static readonly string Daten = Path.Combine(Home, "daten");
        public static readonly string ScannerDatei = Path.Combine(Home, "scanner.txt");
        /// <summary>
        /// Konfiguration writes the test config here, and Gespeichert reads the dialog's saved
        /// values from here.
        /// </summary>
        public static readonly string KonfigDatei = Path.Combine(Home, "lbpkanban_config", "lbpkanban.conf.xml");

        /// <summary>
        /// Meldungen holds the texts of answered message boxes in order. Dialogtitel is filled only
        /// by answers that add to it, such as Login.
        /// </summary>
        public readonly List<string> Meldungen = new List<string>();
        public readonly List<string> Dialogtitel = new List<string>();
        public frmMain Fenster;
        /// <summary>
        /// antworten is keyed by the exact form type. erledigt keeps a form from being handled on a
        /// second tick.
        /// </summary>
        readonly Dictionary<Type, Action<Form>> antworten = new Dictionary<Type, Action<Form>>();
        readonly HashSet<Form> erledigt = new HashSet<Form>();
        readonly List<Process> dienste = new List<Process>();
        readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Führt den Test in einem eigenen STA-Thread aus, wie das Programm selbst läuft
        /// </summary>
        public static void Lauf(Action<Sitzung> test, params string[] konfig)
        {
            // Captured inside the thread and rethrown on the calling thread, with the original as
            // inner exception, so xUnit reports the failure.
            Exception fehler = null;
            Thread t = new Thread(() =>
            {
                try
                {
                    using (Sitzung s = new Sitzung(konfig))
                    {
                        test(s);
                    }
                }
                catch (Exception ex)
                {
                    fehler = ex;
                }
            });
            // Windows Forms and the clipboard need a single-threaded apartment.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();
            if (fehler != null)
            {
                throw new Exception(fehler.Message, fehler);
            }
        }

        /// <summary>
        /// Eine gültige Konfiguration (lokaler Versand) und weitere Einträge "bereich/name=wert";
        /// ein Eintrag ohne "=" fehlt in der Datei.
        /// </summary>
        public static string[] Grund(params string[] mehr)
        {
            // Method 2 with lokal/dateiname is the local-file sending. Entries in mehr come later
            // and win in Konfiguration.
            string[] grund = { "data/directory=" + Daten, "ident/kdnr=4711", "scanner/comport=3", "versand/methode=2",
                "lokal/dateiname=" + Path.Combine(Home, "lokal.txt") };
            return grund.Concat(mehr).ToArray();
        }

        Sitzung(string[] konfig)
        {
            // Removing Home means no file from an earlier test survives. Each test starts with
            // only Daten/scan.
            if (Directory.Exists(Home))
            {
                Directory.Delete(Home, true);
            }
            Directory.CreateDirectory(Path.Combine(Daten, "scan"));
            // The stub port 3 matches scanner/comport=3 in Grund, and the stub reads the barcodes
            // from ScannerDatei.
            Environment.SetEnvironmentVariable("OPTICON_STUB_PORT", "3");
            Environment.SetEnvironmentVariable("OPTICON_STUB_FILE", ScannerDatei);
            // With no entries, no config file is written; the first-start test relies on that.
            if (konfig.Length > 0)
            {
                Konfiguration(konfig);
            }
            // This Windows Forms timer ticks on this thread's message loop every 50 ms. It keeps
            // ticking inside the loops of modal dialogs and message boxes, which is how they get
            // answered.
            timer.Interval = 50;
            timer.Tick += beantworten;
            timer.Start();
        }

        static void Konfiguration(string[] eintraege)
        {
            Dictionary<string, string> werte = new Dictionary<string, string>();
            foreach (string e in eintraege)
            {
                // The key is everything before the first '='. An entry without '=' deletes that
                // key. For example, "versand/methode=2" followed by "versand/methode" leaves no
                // versand element at all.
                int p = e.IndexOf('=');
                if (p < 0)
                {
                    werte.Remove(e);
                }
                else
                {
                    werte[e.Substring(0, p)] = e.Substring(p + 1);
                }
            }
            // Groups keys by the part before '/'. For example, "mail/smtp_port=25" becomes an
            // element mail with a child smtp_port holding 25.
            XElement root = new XElement("ElbetoConfig",
                werte.GroupBy(w => w.Key.Split('/')[0]).Select(g => new XElement(g.Key,
                    g.Select(w => new XElement(w.Key.Split('/')[1], w.Value)))));
            Directory.CreateDirectory(Path.GetDirectoryName(KonfigDatei));
            root.Save(KonfigDatei);
        }

        public void Scanner(params string[] barcodes)
        {
            File.WriteAllLines(ScannerDatei, barcodes);
        }

        /// <summary>
        /// legt eine Scan-Datei an, wie sie "Scanner lesen" schreibt
        /// </summary>
        public static string ScanDatei(string name, params string[] barcodes)
        {
            // Uses the same folder and suffix as the files written by reading the scanner:
            // kanban-name.scan.txt.
            string f = Path.Combine(Daten, "scan", "kanban-" + name + ".scan.txt");
            File.WriteAllLines(f, barcodes);
            return f;
        }

        public static string[] Dateien(string ordner, string muster = "*")
        {
            // Returns file names only, sorted, so tests can compare them with fixed arrays.
            return Directory.GetFiles(Path.Combine(Daten, ordner), muster).Select(Path.GetFileName).OrderBy(n => n).ToArray();
        }

        public frmMain Starten()
        {
            // Show rather than ShowDialog, so the test keeps control. The loop pumps messages for
            // at most 500 × 10 ms until Shown fires, and the timer answers startup messages
            // meanwhile.
            Fenster = new frmMain();
            bool gezeigt = false;
            Fenster.Shown += (o, e) => gezeigt = true;
            Fenster.Show();
            for (int i = 0; (i < 500) && !gezeigt; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return Fenster;
        }

        public Button Knopf(string name)
        {
            return (Button)Fenster.Controls[name];
        }

        public void Klick(string name)
        {
            // Fails with the button name, so a click on a disabled button does not go unnoticed.
            Assert.True(Knopf(name).Enabled, name + " ist gesperrt");
            Knopf(name).PerformClick();
            // Processes the messages still pending after the click handler has returned.
            Application.DoEvents();
        }

        /// <summary>
        /// beantwortet jedes Fenster dieses Typs, das der Programmablauf modal öffnet
        /// </summary>
        public void Antwort<T>(Action<T> antwort) where T : Form
        {
            // A later call for the same type replaces the earlier answer, as the tests do between
            // two sends.
            antworten[typeof(T)] = f => antwort((T)f);
        }

        /// <summary>
        /// das Login-Fenster mit Benutzer und Passwort bestätigen, ohne Benutzer abbrechen
        /// </summary>
        public void Login(string benutzer, string passwort)
        {
            Antwort<frm_smtp_login>(f =>
            {
                Dialogtitel.Add(f.Text);
                // Closing without OK is what the tests treat as a cancelled login.
                if (benutzer == null)
                {
                    f.Close();
                    return;
                }
                f.username = benutzer;
                f.password = passwort;
                ((Button)f.Controls["btn_ok"]).PerformClick();
            });
        }

        void beantworten(object sender, EventArgs e)
        {
            // Copied to an array because closing forms changes OpenForms during the loop.
            foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (erledigt.Contains(f) || !f.Visible)
                {
                    continue;
                }
                // Message boxes are matched by type name. Their text comes from the private field
                // msgbox_text through reflection.
                if (f.GetType().Name == "MessageBoxForm")
                {
                    erledigt.Add(f);
                    FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    Meldungen.Add((string)text.GetValue(f));
                    // Closing ends the modal MessageBox.Show, so the program flow continues with
                    // the next step.
                    f.Close();
                }
                else if (antworten.ContainsKey(f.GetType()))
                {
                    // erst nach diesem Tick, damit eine Meldung aus der Antwort wieder beantwortet wird
                    erledigt.Add(f);
                    Form dialog = f;
                    // Runs the answer later on the form's thread, with the form captured in
                    // dialog.
                    f.BeginInvoke((Action)(() => antworten[dialog.GetType()](dialog)));
                }
            }
        }

        public string Meldung(string teil)
        {
            // The first message that contains the given text, so tests can match part of a longer
            // message.
            string m = Meldungen.FirstOrDefault(x => x.Contains(teil));
            Assert.True(m != null, "Meldung mit \"" + teil + "\" fehlt in: " + string.Join(" | ", Meldungen));
            return m;
        }

        /// <summary>
        /// startet einen Server und wartet, bis er auf seinem Port antwortet
        /// </summary>
        public void Dienst(string programm, string argumente, int port)
        {
            // Started directly without the shell, and kept so that Dispose can kill it.
            dienste.Add(Process.Start(new ProcessStartInfo(programm, argumente) { UseShellExecute = false }));
            // Polls up to 100 times at 100 ms intervals, about ten seconds, until a TCP connection
            // succeeds.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new Exception(programm + " antwortet nicht auf Port " + port);
        }

        /// <summary>
        /// der Stand-in des Bestell-Servers, mit Login kunde/geheim
        /// </summary>
        public void Bestellserver(int port, string eingang)
        {
            // Runs OrderServer.exe from the test output folder with mono, passing the port, the
            // file for accepted lines, and the login kunde/geheim.
            Dienst("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OrderServer.exe") + " " + port + " " + eingang + " kunde geheim", port);
        }

        public static int FreierPort()
        {
            // Port 0 lets the system pick a free port. The listener is stopped at once so the
            // server can bind that port.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            timer.Stop();
            if ((Fenster != null) && !Fenster.IsDisposed)
            {
                Fenster.Dispose();
            }
            foreach (Process p in dienste)
            {
                // Killed and waited for, so ports and open files are released before the next test
                // deletes Home.
                p.Kill();
                p.WaitForExit();
            }
        }
    }
}
