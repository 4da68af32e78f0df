/*
 * Reads barcodes from a serial scanner into timestamped scan files and hands them on by one of
 * three routes: appending to a local text file, posting them over HTTP, or building an XML order
 * file that is mailed over SMTP or left for the user to send. config_lesen, run when the form is
 * shown and after the settings dialog, loads the settings into fields, checks them, creates the
 * folder tree and sets config_ok and the buttons. Every later action reads those fields. Scan
 * files move from "scan" to "scan_erledigt" once handed on, and sent mail files move from "email"
 * to "email_erledigt".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using IxtaNo;
using System.IO;
using NordeLor;
using System.Net.Mail;
using System.Net;
using System.Security;
using System.Xml;
using System.Web;
using System.Threading;

namespace NorvoTra
{
        public partial class frmMain : Form
        {
            /// <summary>
            /// Shared by DatenEinlesen and open_scanner; its Port is set from scanner_comport
            /// before each read, Connected is set true to open it and false to release it, and
            /// Barcodes and ClearBarcodes are used only while it is connected.
            /// </summary>
            NordeLor.Scanner f_scanner = new NordeLor.Scanner();

            /// <summary>
            /// Codes for versand_methode: 0 builds an XML file for mail, 1 posts the barcodes over
            /// HTTP, 2 appends them to a local file. The config value "versand/methode" is compared
            /// against these numbers, so changing them changes how stored configs are read.
            /// </summary>
            private int vm_mail = 0;
            private int vm_http = 1;
            private int vm_lokal = 2;

            /// <summary>
            /// nur Beim 1. lesen wird das Datenverzeichnis aufgeräumt und alte Dateien gelöscht
            /// </summary>
            private bool neustart = true;

            /// <summary>
            /// Chosen in internal_config_lesen. senden dispatches on it, and btn_lesen_senden_Click
            /// opens the browser only when it equals vm_http.
            /// </summary>
            private int versand_methode;
            /// <summary>
            /// Passed straight to SmtpClient.UseDefaultCredentials in send_as_smtp, whatever
            /// smtp_use_auth says.
            /// </summary>
            private bool defaultCredentialsVerwenden;
            private string lokal_dateiname = "";
            /// <summary>
            /// Compared exactly, after Trim, with "manuell", "smtp" and "smtp-ssl", so case
            /// matters. send_one_file sends only for the two smtp values, and the manual value
            /// makes prepare_sendfile stop after building the file.
            /// </summary>
            private string mail_methode;
            /// <summary>
            /// The single To address of every MailMessage and the address named in the manual-send
            /// hint. It is required for every mail method except "manuell".
            /// </summary>
            private string mail_to;
            private string mail_cc;
            private string mail_bcc;
            private string mail_from;
            /// <summary>
            /// In manual mode, true copies the path of the new send file to the clipboard and adds
            /// a note saying so.
            /// </summary>
            private bool mail_copy_filename;
            private string smtp_server;
            /// <summary>
            /// Default 25 from the config. Zero makes send_as_smtp use the SmtpClient constructor
            /// that takes only the host.
            /// </summary>
            private int smtp_port;
            private bool smtp_use_auth;
            /// <summary>
            /// Enables the message box in debug(). The SMTP connection summary in send_as_smtp is
            /// its only caller.
            /// </summary>
            private bool do_debug;
            /// <summary>
            /// When true, the separate read and send buttons are hidden and btn_lesen_senden reads
            /// and sends in one click.
            /// </summary>
            private bool sofortstart_variante;
            private string http_kanban_versand_url = "";
            private string http_kanban_info_url = "";
            /// <summary>
            /// Holds the decrypted password after internal_config_lesen or get_http_login. It is
            /// posted as a form field and put into the browser URL.
            /// </summary>
            private string http_password;
            /// <summary>
            /// Defaults to true. When false, get_http_login empties the HTTP user and password and
            /// no login fields are posted.
            /// </summary>
            private bool http_kanban_mit_login = true;
            private bool mit_proxy;
            private string http_username = "";
            private string proxy_url = "";
            private bool mit_proxy_authentification;
            private bool mit_proxy_default_credentials;
            /// <summary>
            /// Used only when proxy authentication is on and default credentials are off. True
            /// prompts for the proxy login on each HTTP send, false takes proxy_username and
            /// proxy_password from the config.
            /// </summary>
            private bool mit_proxy_credentials_fragen;
            private string proxy_username = "";
            private string proxy_password = "";
            /// <summary>
            /// Customer number. It is written into the XML ident block, into the mail body and into
            /// the "custno" POST field, but internal_config_lesen requires it only on the mail
            /// route.
            /// </summary>
            private string send_kdnr;
            private string data_basedir;   // basis-verzeichnis in dem die Unterordner angelegt werden
            private string data_scandir;   // Hier liegen die Scanner-Import-Dateien
            private string data_scandir_done;  // Ordner für bearbeitete Scan-Aufträge
            private string data_maildir;   // Hier liegen die zu versendenden Mail-Dateien
            private string data_maildir_done;  // Hier liegen alle abgeschickten Mail-Dateien
            /// <summary>
            /// Every file in it is deleted on the first config_lesen that finds a valid config.
            /// copy_sendfile puts the attachment copies here.
            /// </summary>
            private string data_maildir_tmp;   // Hier liegen Mail-Dateien die nicht verschickt werden konnten
            /// <summary>
            /// Reset to true at the start of internal_config_lesen and set false by the first
            /// failed check. It gates the tmp cleanup, the read and send buttons, DatenEinlesen,
            /// prepare_sendfile and send_files.
            /// </summary>
            private bool config_ok;  // wird auf false gesetzt wenn es ein Problem mit der config gibt
            /// <summary>
            /// Cached after the first successful get_smtp_login so the user is asked only once.
            /// internal_config_lesen sets it back to null, so a changed config takes effect.
            /// </summary>
            NetworkCredential smtp_login = null; // hier stehen user/password zum login auf einem Smtp Server
            /// <summary>
            /// Default 3. DatenEinlesen replaces it and saves the new value to the config when the
            /// port search finds a scanner that opens.
            /// </summary>
            int scanner_comport;
            /// <summary>
            /// Filled by build_file_list before each send and used by build_xml_sendfile and
            /// clear_scanfiles. clear_scanfiles moves exactly these files, so a scan file written
            /// after the list was built stays for the next send.
            /// </summary>
            List<string> the_scanfiles;   // die zu verarbeitenden xtsacn-Dateien
            /// <summary>
            /// Empty string means there is no send file. senden checks its length to decide whether
            /// anything is sent.
            /// </summary>
            string the_sendfile = "";   // stellt die zuletzt erzeugte Versand-Datei dar

            /// <summary>
            /// Opened once in the constructor and passed to the settings dialog, so config_lesen
            /// reads the same instance the dialog was given.
            /// </summary>
            ElbetoXmlConfig config;
            System.Resources.ResourceManager LocRM;

        /// <summary>
        /// The UI culture is set before InitializeComponent because ApplyResources in the designer
        /// code picks texts and layouts for the current UI culture. The config is only opened here;
        /// it is read and checked in the Shown handler.
        /// </summary>
        public frmMain()
            {
                Thread.CurrentThread.CurrentUICulture = Language.Culture();
                InitializeComponent();
                // All user messages are looked up by key in this resource set, which is loaded
                // from the assembly that contains frm_config.
                LocRM = new System.Resources.ResourceManager("NorvoTra.Messages", typeof(frm_config).Assembly);
                lab_version.Text = LocRM.GetString("Version_Info");
      
                open_config();
                // GetParent of the executable path gives the folder that holds the exe, so the
                // logo path goes one level up and into "images". For example, an exe in X\bin
                // gives X\images\ plus the bitmap name.
                DirectoryInfo mydir = Directory.GetParent(Application.ExecutablePath);
                pictureLogo.ImageLocation = mydir.FullName + "\\..\\images\\lbpkanban.bmp";
            }

            /// <summary>
            /// Builds the config path inside the Personal (Documents) folder and creates the
            /// subfolder first. The file itself may be absent; internal_config_lesen checks
            /// config.Loaded before it uses any value.
            /// </summary>
            private void open_config()
            {
                string mydocdir;
                mydocdir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                mydocdir += "\\lbpkanban_config";
                if (!Directory.Exists(mydocdir))
                {
                    Directory.CreateDirectory(mydocdir);
                }
                config = new ElbetoXmlConfig(mydocdir + "\\lbpkanban.conf.xml");
            }

            /// <summary>
            /// Called from the Shown handler and after the settings dialog. It rereads and checks
            /// all settings, empties email_tmp on the first call only, then sets which buttons are
            /// enabled and visible.
            /// </summary>
            private void config_lesen()
            {
                // Must run first, because it sets config_ok and data_maildir_tmp, which the
                // cleanup below depends on.
                internal_config_lesen();
                // Beim Start des Programms werden im Ordner email_tmp alle alten Dateien gelöscht
                if (neustart)
                {
                    // im 1. Durchlauf des Programms werden alle Dateien im Ordner email_tmp gelöscht
                    if (config_ok)
                    {
                        // Errors while listing email_tmp are swallowed. delete_file reports its
                        // own failures file by file.
                        try
                        {
                            string[] files = Directory.GetFiles(data_maildir_tmp);
                            foreach (string f in files)
                            {
                                delete_file(f);
                            }
                        }
                        catch
                        {
                        }
                    }
                    // Cleared even when the config was invalid, so the cleanup runs at most once
                    // per program run.
                    neustart = false;
                }

                // These three are first set from config_ok alone. With a valid config the block
                // below refines them; with an invalid one btn_lesen_senden keeps its previous
                // state.
                btn_lesen.Enabled = config_ok;
                btn_senden.Enabled = config_ok;
                btn_start_browser.Enabled = config_ok;


                if (config_ok)
                {
                    // Needs both the login flag and a non-empty info URL. For example, login true
                    // with an empty URL hides and disables the button.
                    btn_start_browser.Enabled = (http_kanban_mit_login && (http_kanban_info_url.Length > 0));
                    btn_start_browser.Visible = (http_kanban_mit_login && (http_kanban_info_url.Length > 0));

                    // Combined mode and separate mode exclude each other: exactly one of
                    // btn_lesen_senden or the btn_lesen and btn_senden pair is shown.
                    btn_lesen_senden.Enabled = sofortstart_variante;
                    btn_lesen_senden.Visible = sofortstart_variante;

                    btn_lesen.Enabled = !sofortstart_variante;
                    btn_lesen.Visible = !sofortstart_variante;
                    btn_senden.Enabled = !sofortstart_variante;
                    btn_senden.Visible = !sofortstart_variante;

                }


            }
            /**
             * Lesen der Konfiguration und Prüfen der Daten Ader
             */
            private void internal_config_lesen()
            {
                // Checks run in order and the first failure shows a message, sets config_ok false
                // and returns. All five data subfolders are created before the route checks, so a
                // valid config means they exist.
                bool ist_lokal = false;
                config_ok = true;
                if (!config.Loaded)
                {
                    MessageBox.Show(LocRM.GetString("Keine_Konfiguration_gefunden"));
                    config_ok = false;
                    return;
                }
                // Dropping the cached SMTP credentials makes the next mail send ask again or read
                // the changed config.
                smtp_login = null;
                defaultCredentialsVerwenden = config.GetBool("mail", "default_credentials", false);
                mail_methode = config.GetString("mail", "methode", "manuell").Trim();
                mail_to = config.GetString("mail", "to", "").Trim();
                mail_cc = config.GetString("mail", "cc", "").Trim();
                mail_bcc = config.GetString("mail", "bcc", "").Trim();
                mail_from = config.GetString("mail", "from", "").Trim();
                mail_copy_filename = config.GetBool("mail", "copy_filename", true);
                smtp_server = config.GetString("mail", "smtp_server", "").Trim();
                smtp_port = config.GetInt("mail", "smtp_port", 25);
                smtp_use_auth = config.GetBool("mail", "smtp_use_auth", false);
                do_debug = config.GetBool("mail", "debug", false);

                // -1 means the key is absent. The older flag lokal/ist_lokal then chooses between
                // vm_lokal and vm_mail, so an old config without versand/methode never selects
                // HTTP.
                versand_methode = config.GetInt("versand", "methode", -1);
                // ohne Versandmethode (-1) gilt das alte Kennzeichen "lokal/ist_lokal"
                if (versand_methode < 0)
                {
                    ist_lokal = config.GetBool("lokal", "ist_lokal", false);
                    if (ist_lokal)
                    {
                        versand_methode = vm_lokal;
                    }
                    else
                    {
                        versand_methode = vm_mail;
                    }
                }
                sofortstart_variante = config.GetBool("versand", "sofortstart", false);
                // Http-Versand
                http_kanban_versand_url = config.GetString("http", "kanban_versand_url", "").Trim();
                http_kanban_info_url = config.GetString("http", "kanban_info_url", "").Trim();
                http_kanban_mit_login = config.GetBool("http", "kanban_mit_login", true);
                http_username = config.GetString("http", "username", "").Trim();
                http_password = config.GetString("http", "password", "").Trim();
                // A stored password is decrypted only when it is longer than one character, so an
                // empty or one-character value is kept as it is.
                if (http_password.Length > 1)
                {
                    http_password = ElbetoSimpleCrypt.Decrypt(http_password, "<crypt-key>");
                }
                mit_proxy = config.GetBool("http", "mit_proxy", false);
                proxy_url = config.GetString("http", "proxy_url", "").Trim();
                mit_proxy_authentification = config.GetBool("http", "mit_proxy_authentification", false);
                mit_proxy_default_credentials = config.GetBool("http", "mit_proxy_default_credentials", false);
                mit_proxy_credentials_fragen = config.GetBool("http", "mit_proxy_credentials_fragen", false);
                proxy_username = config.GetString("http", "proxy_username", "").Trim();
                proxy_password = config.GetString("http", "proxy_password", "").Trim();

                // Not trimmed, unlike the other strings. senden_lokal appends to exactly this
                // path.
                lokal_dateiname = config.GetString("lokal", "dateiname", "");

                send_kdnr = config.GetString("ident", "kdnr", "").Trim();

                // Required. All five working folders are built as fixed subfolders of it.
                data_basedir = config.GetString("data", "directory", "").Trim();

                scanner_comport = config.GetInt("scanner", "comport", 3);

                // Hilfsvariable löschen
                data_scandir = "";
                data_scandir_done = "";
                data_maildir = "";
                data_maildir_done = "";


                // A missing base folder is created. If that fails, or no folder is configured,
                // validation stops with config_ok false.
                if (data_basedir.Length > 0)
                {
                    // Das Datenbasisverzeichnis muss existieren
                    if (!Directory.Exists(data_basedir))
                    {
                        // versuchen das Verzeichnis anzulegen
                        try
                        {
                            Directory.CreateDirectory(data_basedir);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(LocRM.GetString("Kann_Daten_Verzeichnis_nicht_anlegen")+" -> \r\n" + data_basedir + "\r\n" + ex.Message + "\r\n -> "+LocRM.GetString("Konfigurieren"));
                            config_ok = false;
                            return;
                        }
                    }
                }
                else
                {
                    MessageBox.Show(LocRM.GetString("Daten_Verzeichnis_nicht_definiert"));
                    config_ok = false;
                    return;
                }

                // jetzt die Daten aus dem Basisverzeichnis
                // scan-directory
                // maildir-Directory (wird nur angelegt wenn nötig)
                data_scandir = data_basedir + "\\scan";
                // Fixed names under the base folder. For example, base "D:\kb" gives "D:\kb\scan",
                // "D:\kb\scan_erledigt", "D:\kb\email", "D:\kb\email_erledigt" and
                // "D:\kb\email_tmp".
                data_scandir_done = data_basedir + "\\scan_erledigt";
                data_maildir = data_basedir + "\\email";
                data_maildir_done = data_basedir + "\\email_erledigt";
                data_maildir_tmp = data_basedir + "\\email_tmp";

                string[] alle_verz = new string[] { data_scandir, data_scandir_done, data_maildir, data_maildir_done,
            data_maildir_tmp };

                // Each missing folder is created in array order. The first failure names that
                // folder, sets config_ok false and stops, so the folders after it are not created.
                for (int i = 0; i < alle_verz.Length; i++)
                {
                    if (!Directory.Exists(alle_verz[i]))
                    {
                        try
                        {
                            Directory.CreateDirectory(alle_verz[i]);

                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(LocRM.GetString("Kann_Ordner_nicht_anlegen") + " -> \r\n" + alle_verz[i] + "\r\n" + ex.Message + "\r\n -> " + LocRM.GetString("Konfigurieren"));
                            config_ok = false;
                            return;
                        }
                    }
                }

                // Im Lokalmodus muss der zusätzliche Ordner HOMEPATH elbeto pdalists vorhanden sein
                if (versand_methode == vm_lokal)
                {
                    // Local mode also needs two nested folders under the user's home, built from
                    // HOMEDRIVE and HOMEPATH. For example, "C:" and "\Users\x" give "C:\Users\x",
                    // and the two subfolder names are appended in turn.
                    string lbpdir = Environment.GetEnvironmentVariable("HOMEDRIVE") + Environment.GetEnvironmentVariable("HOMEPATH");
                    lbpdir += "\\elbeto";
                    if (!Directory.Exists(lbpdir))
                    {
                        try
                        {
                            Directory.CreateDirectory(lbpdir);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(LocRM.GetString("Kann_Ordner_nicht_anlegen") + " -> \r\n" + lbpdir + "\r\n" + ex.Message);
                            return;
                        }
                    }
                    lbpdir += "\\pdalists";
                    if (!Directory.Exists(lbpdir))
                    {
                        try
                        {
                            Directory.CreateDirectory(lbpdir);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(LocRM.GetString("Kann_Ordner_nicht_anlegen") + " -> \r\n" + lbpdir + "\r\n" + ex.Message);
                            return;
                        }
                    }
                    // Local mode ends validation here, so the HTTP, mail and customer-number
                    // checks below do not apply to it.
                    return;
                }

                // HTTP mode needs only the send URL. The customer number is not checked on this
                // route, although senden_http posts it.
                if (versand_methode == vm_http)
                {
                    if (http_kanban_versand_url.Length < 1)
                    {
                        MessageBox.Show(LocRM.GetString("Versand_Url_muss_angegeben_werden"));
                        config_ok = false;
                    }
                    return;
                }

                // Wenn method=email auch mail_to, mail_from und bei smtp smtp_server setzen
                if ((mail_methode != "manuell") && (mail_to.Length < 1))
                {
                    // Only the mail route reaches this point. A recipient is required unless the
                    // method is "manuell", where the address only appears in the hint text.
                    MessageBox.Show(LocRM.GetString("Email_Empfaenger_muss_angegeben_werden"));
                    config_ok = false;
                    return;
                }
                // Both smtp variants also need a server and a sender, because send_as_smtp builds
                // the MailMessage from mail_from.
                if ((mail_methode == "smtp") || (mail_methode == "smtp-ssl"))
                {
                    if (smtp_server.Length < 1)
                    {
                        MessageBox.Show(LocRM.GetString("SMTP_Mail_Server_muss_angegeben_werden"));
                        config_ok = false;
                        return;
                    }
                    if (mail_from.Length < 1)
                    {
                        MessageBox.Show(LocRM.GetString("Absender_muss_bei_SMTP_angegeben_werden"));
                        config_ok = false;
                        return;
                    }

                }
                // Last check of the mail route. It sets config_ok false without returning because
                // nothing follows.
                if (send_kdnr == "")
                {
                    MessageBox.Show(LocRM.GetString("Kundennummer_muss_angegeben_werden"));
                    config_ok = false;
                }
            }

            // 
            // lesen FORMULAR
            //

            private void btn_ende_Click(object sender, EventArgs e)
            {
                this.Close();
            }

            /**
             * Daten lesen
             */
            private void btn_lesen_Click(object sender, EventArgs e)
            {
                // The result is ignored here. btn_lesen_senden_Click uses it to decide whether to
                // send.
                DatenEinlesen();
            }

            /**
             * Daten lesen
             */
            private bool DatenEinlesen()
            {
                // Returns true once the barcodes are saved, the scanner is cleared and it is
                // disconnected; zero barcodes and a failed clear also return true. It returns
                // false on an invalid config, a folder, open or write error, or a failed
                // disconnect.
                if (!config_ok)
                {
                    MessageBox.Show(LocRM.GetString("Konfiguration_ungueltig"));
                    return false;
                }
                // Set on every read, so a port found by the search carries over because
                // scanner_comport was updated.
                f_scanner.Port = scanner_comport;

                // Dateiname bestimmen
                string dn = data_scandir;
                DateTime now = DateTime.Now;
                // Two-digit year, month, day, a dash, then hours, minutes, seconds and hundredths,
                // 15 characters in all, so names sort by time within one century.
                string ds = now.ToString("yyMMdd-HHmmssff");

                dn = dn.Trim();
                if (dn.Length < 1)
                {
                    MessageBox.Show(LocRM.GetString("Daten_Verzeichnis_nicht_definiert"));
                    return false;
                }
                if (!Directory.Exists(dn))
                {
                    try
                    {
                        Directory.CreateDirectory(dn);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(LocRM.GetString("Fehler_beim_Anlegen_des_Ordners") + " " + dn + "\r\n" + ex.Message);
                        return false;
                    }
                }
                // Result is "<scan folder>\kanban-<timestamp>.scan.txt", the form that the
                // "kanban-*.scan.txt" pattern of the send routines finds.
                dn = dn + "\\kanban-" + ds + ".scan.txt";
                // The configured port is tried first. If it fails, FindPort is asked; a positive
                // result is tried and saved to the config when it opens, so the next start uses it
                // directly. Zero or less means no scanner was found.
                if (!open_scanner())
                {
                    // Parameter falsch (ComPort) -> Suchen
                    int newport = NordeLor.Scanner.FindPort();
                    if (newport > 0)
                    {
                        f_scanner.Port = newport;
                        if (open_scanner())
                        {
                            // den neuen Port setzen
                            scanner_comport = newport;
                            config.SetValue("scanner", "comport", newport);
                            config.Save();
                        }
                        else
                        {
                            MessageBox.Show(LocRM.GetString("Kann_Scanner_nicht_oeffnen"));
                            return false;
                        }
                    }
                    else
                    {
                        MessageBox.Show(LocRM.GetString("Kein_Scanner_gefunden"));
                        return false;
                    }
                }

                // jetzt geht der Scanner, auslesen und Datei speichern
                if (!f_scanner.Connected)
                {
                    // Connected is read back after the open. If it reports false, nothing is read
                    // and the scanner is left untouched.
                    MessageBox.Show(LocRM.GetString("Scanner_kann_nicht_gelesen_werden"));
                    return false;
                }
                // Counted once and reused in the messages, including the number of codes still on
                // the scanner after an error.
                int anz = f_scanner.Barcodes.Count;
                if (anz > 0)
                {
                    try
                    {
                        // One barcode per line. The send routines later trim each line and skip
                        // blank ones.
                        using (StreamWriter sw = new StreamWriter(dn))
                        {
                            foreach (string bc in f_scanner.Barcodes)
                            {
                                sw.WriteLine(bc);
                            }
                            sw.Flush();
                        }
                        MessageBox.Show(string.Format(LocRM.GetString("X_Barcodes_gescannt_und_gesichert"), anz.ToString()));
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(LocRM.GetString("Fehler_beim_Oeffnen_von") + " " + dn + " " + ex.Message + "\r\n" +
                            string.Format(LocRM.GetString("X_Barcodes_verbleiben_auf_dem_Scanner"), anz.ToString()),
                            LocRM.GetString("Fehler_beim_Sichern"));
                        // On a write error the barcodes stay on the scanner and are not cleared,
                        // so nothing scanned is lost; the method returns before ClearBarcodes.
                        // A partly written scan file is deleted, so its barcodes are not sent twice.
                        delete_file(dn);
                        f_scanner.Connected = false;
                        return false;
                    }

                }
                else
                {
                    // With no barcodes no file is written, but the method still clears,
                    // disconnects and returns true, so the combined button goes on to send any
                    // older scan files.
                    MessageBox.Show(LocRM.GetString("Es_waren_keine_Barcodes_auf_dem_Scanner"));
                }
                // Barcodes löschen
                try
                {
                    // Runs only after the file was written, because a write error returned
                    // earlier. A failure here is shown but does not change the result.
                    f_scanner.ClearBarcodes();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(LocRM.GetString("Fehler_beim_Loeschen_Barcodes") + "\r\n" + ex.Message +
                        string.Format(LocRM.GetString("X_Barcodes_verbleiben_auf_dem_Scanner"), anz.ToString()),
                        LocRM.GetString("Fehlermeldung_vom_Scanner"));
                }
                // Verbindung wieder trennen
                try
                {
                    // A failed disconnect returns false even though the file is saved and the
                    // scanner may be cleared.
                    f_scanner.Connected = false;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, LocRM.GetString("Fehlermeldung_vom_Scanner"));
                    return false;
                }
                return true;
            }

            /**
             * Versuche den Scanner zu öffnen
             */
            private bool open_scanner()
            {
                // Any exception from opening counts as failure and its text is dropped. The caller
                // then falls back to the port search.
                try
                {
                    f_scanner.Connected = true;
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }

            private void debug(string meld)
            {
                // Without the debug flag this returns at once, so debug() calls cost nothing in
                // normal use.
                if (!do_debug)
                {
                    return;
                }
                MessageBox.Show(meld, LocRM.GetString("DEBUG_MELDUNG"));
            }

            private void frmMain_Shown(object sender, EventArgs e)
            {
                // Reading the settings here rather than in the constructor means their message
                // boxes appear over the visible main window.
                config_lesen();
            }

            private void configure()
            {
                // An Abort result closes the main form. Any other result, Cancel included, rereads
                // the config, so fields and buttons follow whatever the shared config object
                // holds.
                frm_config cf = new frm_config(config);
                // Abbruch im Einstellungsdialog beendet das Programm
                if (cf.ShowDialog() == System.Windows.Forms.DialogResult.Abort)
                {
                    this.Close();
                    return;
                }
                config_lesen();
            }

            private void btnSetup_Click(object sender, EventArgs e)
            {
                configure();
            }

            /**
             * Versenden
             */
            private void btn_senden_Click(object sender, EventArgs e)
            {
                senden();
            }

            /// <summary>
            /// Sendevorgang starten
            /// Es werden alle orhandenen Scan-Dateien eingelesen, zu einem Paket
            /// zusammengestellt und versendet
            /// </summary>
            private void senden()
            {
                // The local and HTTP routes handle everything themselves. The rest is the mail
                // route: login if needed, build the file, send it, then move the send file and the
                // scan files.
                if (versand_methode == vm_lokal)
                {
                    senden_lokal();
                    return;
                }
                if (versand_methode == vm_http)
                {
                    senden_http();
                    return;
                }
                // The login comes before the file is built, so a cancelled login leaves no send
                // file behind.
                if (smtp_use_auth)
                {
                    if (!get_smtp_login())
                    {
                        return;
                    }
                }
                // Returns false for an invalid config, no scan files or manual mode, where the
                // file was built and shown to the user. It returns true with an empty name after a
                // build error or when all lines were blank.
                if (!prepare_sendfile())
                {
                    return;
                }
                if (the_sendfile.Length < 1)
                {
                    return;
                }
                try
                {
                    // send_one_file throws on an SMTP error or a failed copy, so the files are
                    // moved only after it returns normally.
                    send_one_file(the_sendfile);
                    // das Scanfile und die gesendete Datei an die erledigt-Directories weitergeben
                    move_sendfile(the_sendfile);
                    clear_scanfiles();

                    MessageBox.Show(string.Format(LocRM.GetString("Mail_an_X_gesendet"), mail_to));
                    
                }
                catch (Exception ex)
                {
                    // Only the send file is removed. The scan files stay in "scan", so the next
                    // send rebuilds the same barcodes into a new file.
                    delete_file(the_sendfile);    // die tmp-Datei wieder löschen
                    MessageBox.Show(LocRM.GetString("Fehler_beim_Senden_der_Mail")+" ->\r\n" + ex.Message);
                }
            }
        

        /// <summary>
        /// StartModus = lokal
        /// der Inhalt der Scan-Datei wird in die send-Datei kopiert
        /// </summary>
        void senden_lokal()
            {
                // Every non-blank trimmed line of every scan file is collected. With no scan
                // files, the first message is shown and the empty-lines check then shows its own
                // message and returns.
                the_scanfiles = build_file_list(data_scandir, "kanban-*.scan.txt");
                if (the_scanfiles.Count < 1)
                {
                    MessageBox.Show(LocRM.GetString("Keine_Scanner_Daten_vorhanden"));
                }
                List<string> all_lines = new List<string>();
                foreach (string f in the_scanfiles)
                {
                    StreamReader sr = new StreamReader(f);
                    while (!sr.EndOfStream)
                    {
                        string s = sr.ReadLine();
                        s = s.Trim();
                        if (s.Length > 0)
                        {
                            all_lines.Add(s);
                        }
                    }
                    sr.Close();
                    sr.Dispose();
                }
                if (all_lines.Count < 1)
                {
                    MessageBox.Show(LocRM.GetString("Keine_Scan_Daten_zu_Uebertragen"));
                    return;
                }
                // die Files enthalten Daten, diese jetzt auflisten
                StreamWriter sw;
                // die Datei mit dem Anhängen , neue Daten immer am Ende der Datei angeben
                // in der Datei werden Zeilen mit angefügtem ^ geschrieben, zum trennen der Anfragen voneinander
                try
                {
                    // Opened in append mode, so earlier entries stay, and written in code page
                    // 1252. For example, codes "A1" and "B2" add the lines "A1^" and "B2^".
                    sw = new StreamWriter(lokal_dateiname, true, System.Text.Encoding.GetEncoding(1252));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(LocRM.GetString("Kann_Datei_nicht_zum_Schreiben_oeffnen") + " ->\r\n" + lokal_dateiname + "\r\n" + ex.Message);
                    return;
                }

                foreach (string s in all_lines)
                {
                    sw.WriteLine(s + "^");
                }
                sw.Close();
                sw.Dispose();
                // The scan files are moved only after the target file is closed, so they stay in
                // "scan" if opening the target failed.
                clear_scanfiles();
                MessageBox.Show(string.Format(LocRM.GetString("X_Barcodes_geschrieben_in_Datei"), all_lines.Count) + "\r\n" + lokal_dateiname);
            }

        private void senden_http()
        {
            // Collects the lines, logs in, sets up the proxy, posts the barcodes and reads the
            // reply. The scan files are moved only on a reply with code 0, so every failure leaves
            // them for another attempt.
            the_scanfiles = build_file_list(data_scandir, "kanban-*.scan.txt");
            if (the_scanfiles.Count < 1)
            {
                MessageBox.Show(LocRM.GetString("Keine_Scanner_Daten_vorhanden"));
            }
            List<string> all_lines = new List<string>();
            foreach (string f in the_scanfiles)
            {
                StreamReader sr = new StreamReader(f);
                while (!sr.EndOfStream)
                {
                    string s = sr.ReadLine();
                    s = s.Trim();
                    if (s.Length > 0)
                    {
                        all_lines.Add(s);
                    }
                }
                sr.Close();
                sr.Dispose();
            }
            if (all_lines.Count < 1)
            {
                MessageBox.Show(LocRM.GetString("Keine_Scan_Daten_zu_Uebertragen"));
                return;
            }
            // The login comes after the data check, so no dialog opens when there is nothing to
            // send.
            if (!get_http_login())
            {
                return;
            }
            // Den Security-Level auf TLS 1.2 umstellen
            ServicePointManager.Expect100Continue = false;
            // ServicePointManager settings hold for the whole process, so later HTTP connections
            // also offer only TLS 1.2. With Expect100Continue off, the POST body is sent without
            // waiting for a 100-Continue reply.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // Den WebClient erstellen     
            using (WebClient cl = new WebClient())
            {
                // Wenn ein Proxy vorhanden ist, definieren
                if (mit_proxy)
                {
                    // The proxy is built only when mit_proxy is set. An empty proxy URL aborts
                    // before anything is sent.
                    WebProxy px = new WebProxy();
                    if (string.IsNullOrEmpty(proxy_url.Trim()))
                    {
                        MessageBox.Show(LocRM.GetString("Fehler_Proxy_Server_Adresse_URL_fehlt"));
                        return;
                    }
                    px.Address = new Uri(proxy_url.Trim());
                    if (mit_proxy_authentification)
                    {
                        // cred_ok ends up false only when the password prompt is cancelled.
                        // Default credentials and credentials from the config always count as
                        // available.
                        bool cred_ok = false;
                        NetworkCredential prx = null;
                        if (mit_proxy_default_credentials)
                        {
                            px.UseDefaultCredentials = true;
                            cred_ok = true;
                        }
                        else
                        {
                            px.UseDefaultCredentials = false;
                            if (mit_proxy_credentials_fragen)
                            {
                                // TARGET_NAME is set before the prompt. The values entered replace
                                // proxy_username and proxy_password until internal_config_lesen
                                // reads them from the config again.
                                Authentication.TARGET_NAME = "Proxy Server " + proxy_url;
                                cred_ok = Authentication.PromptForPassword(out proxy_username, out proxy_password);
                            }
                            else
                            {
                                cred_ok = true;   // in der config sind User und password gesetzt
                            }
                            prx = new NetworkCredential(proxy_username, proxy_password);
                        }
                        if (cred_ok)
                        {
                            px.Credentials = prx;
                        }
                        else
                        {
                            MessageBox.Show(LocRM.GetString("Fehler_Proxy_Authentifizierung_abgebrochen"));
                            return;
                        }
                    }
                    // Assigned only in proxy mode. Otherwise the WebClient keeps its default proxy
                    // setting.
                    cl.Proxy = px;
                }

                /* Put the vars into a name/value collection so that the WebClient class can translate it to post variables on the request. */
                System.Collections.Specialized.NameValueCollection reqparm =
                    new System.Collections.Specialized.NameValueCollection();
                // Form fields are username and password (only with login), then custno, then one
                // boxid field per barcode.
                if (http_kanban_mit_login)
                {
                    reqparm.Add("username", http_username);
                    reqparm.Add("password", http_password);
                }
                reqparm.Add("custno", send_kdnr);
                // die Barcode's
                int zeile = 0;
                foreach (string s in all_lines)
                {
                    // Numbered from 0 in file order. For example, lines "A1", "B2", "C3" become
                    // boxid[0]=A1, boxid[1]=B2 and boxid[2]=C3; duplicates are posted as they are.
                    string pname = "boxid[" + zeile.ToString() + "]";
                    reqparm.Add(pname, s);
                    zeile++;
                }
                byte[] responsebytes = null;
                try
                {
                    try
                    {
                        // 2021-02-18 -> merkwürdiger Fehler "Proxy" verursacht eine Exception
                        // nur beim ersten Request. Der lässt sich aber unterdrücken
                        _ = cl.Headers.AllKeys;
                        // UploadValues sends the collection as a form-encoded POST body and blocks
                        // the UI thread until the reply arrives.
                        responsebytes = cl.UploadValues(http_kanban_versand_url, reqparm);
                    }
                    catch (System.Net.WebException web_ex)
                    {
                        // ProtocolError means the server answered with an error status. Its body
                        // is shown first, then the exception text, and the method returns with the
                        // scan files left in place.
                        if (web_ex.Status == System.Net.WebExceptionStatus.ProtocolError)
                        {
                            using (var sr = new StreamReader(web_ex.Response.GetResponseStream()))
                            {
                                MessageBox.Show(sr.ReadToEnd());
                            }
                        }
                        MessageBox.Show(web_ex.Message);
                        return;

                    }
                    // Antwort analysieren, Antwort hat ein bestimmtes Format:
                    // Fehler:Meldung
                    // Fehler=0 -> Success
                    // Fehler>0 -> Fehlermeldung (: getrennt)

                    string response = Encoding.Default.GetString(responsebytes);
                    // nach Trenner suchen
                    int sep1 = response.IndexOf(':');
                    // The reply is "<code>:<message>", split at the first colon, so the message
                    // itself may contain colons. For example, "0:3 boxes stored" gives code 0 and
                    // the message "3 boxes stored".
                    if (sep1 < 0)
                    {
                        MessageBox.Show(LocRM.GetString("Fehlerhafte_Antwort_vom_Web_Server") + "\r\n" + response);
                        return;
                    }
                    // der 1. Abschnitt und der 2. Abschnitt
                    string sErr = response.Substring(0, sep1);
                    string sMld = response.Substring(sep1 + 1);
                    int error = -1;
                    try
                    {
                        // A code that is not a number, such as "x:..." in the reply, becomes -2.
                        // Both that and a negative code from the server, such as "-1:...", end in
                        // the wrong-format branch.
                        error = Convert.ToInt32(sErr);
                    }
                    catch (Exception)
                    {
                        error = -2;
                    }
                    if (error < 0)
                    {
                        MessageBox.Show(LocRM.GetString("Fehler_Antwort_vom_Server_hat_das_falsche_Format") + "\r\n" + response, "Server-Error",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    // A positive code shows the whole reply as an error and keeps the scan files.
                    if (error > 0)
                    {
                        // Server hat eine Fehlermeldung geliefert
                        MessageBox.Show(LocRM.GetString("FEHLER") + ":" + response, "Server-Data-Error",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    // keine Fehler, Bestätigung anzeigen
                    MessageBox.Show(sMld,
                        LocRM.GetString("Datenuebertragung_Ok"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // The only place on this route where scan files are moved: reached only when
                    // the code is exactly 0.
                    clear_scanfiles();    // Scanfiles nach \ordner_erledigt verschieben
                }
                catch (Exception ex)
                {
                    // Any other exception inside the outer try is shown together with the target
                    // URL.
                    MessageBox.Show("exception=" + ex.Message + "\r\nURL=" + http_kanban_versand_url, "HTTP-Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            } // End of WebClient
        }

        /// <summary>
        /// Wenn http-login verwendet wird, also der Web-Server Benutzername und Passwort
        /// haben will, wird bei Bedarf ein Fenster für den Login aufgemacht
        /// </summary>
        bool get_http_login()
        {
            // Reads user and password from the config again rather than from the fields,
            // decrypting the password when it is longer than one character. If either value has at
            // most one character, a prefilled login dialog opens; for example, user "ab" with an
            // empty password opens it. Cancelling returns false.
            if (!http_kanban_mit_login)
            {
                http_username = "";
                http_password = "";
                return true;
            }
            string un = config.GetString("http", "username", "").Trim();
            string pw = config.GetString("http", "password", "").Trim();
            if (pw.Length > 1)
            {
                pw = ElbetoSimpleCrypt.Decrypt(pw, "<crypt-key>");
            }
            if ((un.Length <= 1) || (pw.Length <= 1))
            {
                // The SMTP login form is reused here with its own title.
                frm_smtp_login smtplog = new frm_smtp_login();
                smtplog.Text = "Kanban Web Login";
                smtplog.username = un;
                smtplog.password = pw;
                DialogResult dr = smtplog.ShowDialog();
                if (dr != DialogResult.OK)
                {
                    return false;
                }
                un = smtplog.username;
                pw = smtplog.password;
                smtplog.Dispose();
            }
            // The result overwrites the fields used by the POST and by StartBrowser.
            http_password = pw;
            http_username = un;
            return true;
        }

        /// <summary>
        /// Alle einzelnen Mail-Dateien versenden die sich noch im Directory befinden
        /// </summary>
        void send_old_files()
            {
                if (smtp_use_auth)
                {
                    if (!get_smtp_login())
                    {
                        return;
                    }
                }
                // Sends every "kanban-*.send.xml" left in the email folder, such as files made in
                // manual mode or files that send_files could not send.
                List<string> maildateien = build_file_list(data_maildir, "kanban-*.send.xml");
                send_files(maildateien);
            }

            /**
             * zum Authentifizieren muss der Anwender sein Passwort eingeben
             */
            private bool get_smtp_login()
            {
                // Once credentials are cached, no dialog opens until internal_config_lesen clears
                // them.
                if (smtp_login != null)
                {
                    return true;
                }
                // wenn der user und password in der Config vorhanden ist wird kein Login Fenster aufgemacht
                string authusername = config.GetString("mail", "smtp_auth_user", "").Trim();
                string authpassword = config.GetString("mail", "smtp_auth_password", "").Trim();
                if (authpassword.Length > 1)
                {
                    authpassword = ElbetoSimpleCrypt.Decrypt(authpassword, "<crypt-key>");
                }
                // Same rule as the HTTP login: a user name or password of one character or less
                // opens the dialog with whatever was found.
                if ((authusername.Length <= 1) || (authpassword.Length <= 1))
                {
                    frm_smtp_login smtplog = new frm_smtp_login();
                    smtplog.username = authusername;
                    smtplog.password = authpassword;
                    DialogResult dr = smtplog.ShowDialog();
                    if (dr != DialogResult.OK)
                    {
                        return false;
                    }
                    authusername = smtplog.username;
                    authpassword = smtplog.password;
                    smtplog.Dispose();
                }

                // Built from user name and password only, with no domain.
                smtp_login = new NetworkCredential(authusername, authpassword);
                return true;
            }

            /// <summary>
            /// alle Dateiname bestimmen, sendefile bestimmen und die Sendedatei erzeugen
            /// </summary>
            private bool prepare_sendfile()
            {
                // Cleared first so that a path left from an earlier send is never used again.
                the_sendfile = "";
                if (!config_ok)
                {
                    MessageBox.Show(LocRM.GetString("Konfiguration_ungueltig"));
                    return false;
                }
                // alle Scan-Files finden
                the_scanfiles = build_file_list(data_scandir, "kanban-*.scan.txt");
                // Only files matching "kanban-*.scan.txt" in the top level of the scan folder are
                // used.
                if (the_scanfiles.Count < 1)
                {
                    MessageBox.Show(LocRM.GetString("Keine_Scanner_Daten_vorhanden"));
                    return false;
                }

                try
                {
                    // build_xml_sendfile returns an empty name when all scan files hold only blank
                    // lines.
                    the_sendfile = build_xml_sendfile();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(LocRM.GetString("Fehler_beim_Erzeugen_der_Sende_Datei") + "\r\n" + ex.Message);
                    // Bei Manuellem versand die Daten löschen
                    if (mail_methode == "manuell")
                    {
                        // In manual mode a build error returns false and the scan files stay in
                        // "scan".
                        return false;
                    }
                    // die Kubanstellung bleibt gespeichert und kann im smtp_mode gesendet werden
                    delete_file(the_sendfile);   // ist NICHT die auf dem Scanner gespeicherte Datei
                    the_sendfile = "";
                    // In the smtp modes a build error returns true with an empty send file, which
                    // senden treats as nothing to send. The scan files stay.
                    return true;
                }
                if (mail_methode == "manuell")
                {
                    // die Scan-Files verwenden wir auch nicht mehr (sind dann wieder leer vorhanden)
                    clear_scanfiles();
                    // In manual mode the scan files are moved as soon as the file is built, even
                    // when the name is empty because every line was blank. From here on the user
                    // sends the file outside the program.
                    if (the_sendfile.Length > 0)
                    {
                        string meld = LocRM.GetString("Folgende_Sendedatei_wurde_erzeugt") + "\r\n" + the_sendfile;
                        if (mail_copy_filename)
                        {
                            // Dateiname in die Zwischenablage kopieren
                            meld += "\r\n\r\n" + LocRM.GetString("Der_Dateiname_wurde_in_die_Zwischenablage_kopiert") + "\r\n";
                            Clipboard.Clear();
                            Clipboard.SetText(the_sendfile);
                        }
                        if (mail_to.Length > 0)
                        {
                            // An den Empfänger der in der Config angegeben ist schicken
                            meld += "\r\n" + LocRM.GetString("Bitte_an_folgende_E_Mail_Adresse_senden") + "\r\n" + mail_to;
                        }
                        else
                        {
                            meld += "\r\n" + LocRM.GetString("Bitte_senden");
                        }

                        MessageBox.Show(meld, LocRM.GetString("SendeDatei"));
                    }
                    else
                    {
                        MessageBox.Show(LocRM.GetString("Keine_neuen_Daten_zu_senden"));
                    }

                    // Returning false makes senden stop, so on this path manual mode never reaches
                    // send_one_file.
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Scan-Dateien nach erledigt verschieben
            /// </summary>
            private void clear_scanfiles()
            {
                // Each file is moved to "scan_erledigt" under its own name. MoveTo throws if a
                // file with that name is already there; the error is shown, the file stays in
                // "scan" and the loop goes on.
                foreach (string fn in the_scanfiles)
                {
                    // die Scanner-Datei vom directory "scan" unter dem alten Namen unter "scan_erledigt ablegen"
                    try
                    {
                        FileInfo f = new FileInfo(fn);
                        string fname = f.Name;
                        string fname2 = data_scandir_done + "\\" + fname;
                        f.MoveTo(fname2);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(LocRM.GetString("Kann_Scan_Datei_nicht_verschieben") + " ->\r\n" + fn + "\r\n" + ex.Message);
                    }

                }
            }

            /**
             * loesche eine Datei
             */
            private void delete_file(string filename)
            {
                // An empty name or a missing file is ignored. Failures are shown but not thrown,
                // so callers always continue.
                if (filename.Length < 1)
                {
                    return;
                }
                try
                {
                    FileInfo fileinf = new FileInfo(filename);
                    if (fileinf.Exists)
                    {
                        fileinf.Delete();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(LocRM.GetString("Kann_Datei_nicht_loeschen") + " ->\r\n" + filename + "\r\n" + ex.Message);
                }
            }

            /**
             * move file file
             */
            private void move_sendfile(string filename)
            {
                // Moves the file to "email_erledigt" under its own name. A failure is only shown
                // and the file stays in "email".
                if (filename.Length < 1)
                {
                    return;
                }
                try
                {
                    FileInfo f = new FileInfo(filename);
                    string zielname = data_maildir_done + "\\" + f.Name;
                    f.MoveTo(zielname);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(LocRM.GetString("Kann_Sende_Datei_nicht_verschieben") + " ->\r\n" + filename + "\r\n" + ex.Message);
                }
            }

            /**
             * copy file file
             * @returns name of copyed file
             */
            private string copy_sendfile(string filename)
            {
                // Copies into email_tmp under the same name. Any earlier copy is deleted first
                // because CopyTo without overwrite throws when the target exists. It returns the
                // copy's path, or an empty string on failure.
                string ret = "";
                if (filename.Length < 1)
                {
                    return ret;
                }
                try
                {
                    FileInfo f = new FileInfo(filename);
                    ret = data_maildir_tmp + "\\" + f.Name;
                    delete_file(ret);
                    f.CopyTo(ret);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(LocRM.GetString("Kann_Sende_Datei_nicht_kopieren") + " ->\r\n" + filename + "\r\n" + ex.Message);
                    ret = "";
                }
                return ret;
            }

            /**
             * liefert einen String-Array mit den Dateinamen die vorhanden sind
             */
            private List<string> build_file_list(string dirname, string pattern)
            {
                // Searches only the top level of the folder. A missing folder makes
                // Directory.GetFiles throw DirectoryNotFoundException to the caller.
                List<string> files = new List<string>();

                string[] einzelf = Directory.GetFiles(dirname, pattern, SearchOption.TopDirectoryOnly);
                foreach (string f in einzelf)
                {
                    files.Add(f);
                }
                return files;
            }

            /**
             * Dateien zusammenbauen und zum senden bzw Versenden vorbereiten
             * @return filename of send-file
             */
            private string build_xml_sendfile()
            {
                // Writes an XML document with an ident block (custno and created) and a boxes
                // block that holds one box element with a boxid per non-blank line. For example,
                // lines "A1" and "B2" give two box elements.
                List<string> lines = new List<string>();
                DateTime now = DateTime.Now;
                string ret = "";

                // alle scan-Dateien lesen und den Inhalt in eine Liste schreiben
                foreach (string fn in the_scanfiles)
                {
                    StreamReader sr = new StreamReader(fn);
                    while (!sr.EndOfStream)
                    {
                        string s = sr.ReadLine();
                        s = s.Trim();
                        if (s.Length > 0)
                        {
                            lines.Add(s);
                        }
                    }
                    sr.Close();
                    sr.Dispose();
                }
                // ohne Eingabezeilen macht das Senden keinen Sinn
                if (lines.Count < 1)
                {
                    // No lines means no file is created and the empty name is returned.
                    return ret;
                }
                // neuer Dateiname der Sendedatei
                string fsenden = data_maildir + "\\kanban-" + now.ToString("yyMMdd-HHmmssff") + ".send.xml";
                // The temporary name adds ".tmp" to the full final name, e.g. "...send.xml.tmp".
                string fsenden_tmp = fsenden + ".tmp";
                // neue Datei zum Versenden erstellen
                System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
                settings.Indent = true;
                settings.OmitXmlDeclaration = false;
                settings.NewLineOnAttributes = true;
                // UTF-8 with the XML declaration kept, since OmitXmlDeclaration is false.
                settings.Encoding = Encoding.UTF8;
                // Die Daten werden als temp-Datei erzeugt. Wenn das erfolgreich abgeschlossen ist,
                // wird die Datei umbenannt.

                FileStream stm = new FileStream(fsenden_tmp, FileMode.Create);
                try
                {

                    XmlWriter xmlwriter = XmlWriter.Create(stm, settings);

                    xmlwriter.WriteStartDocument(true);
                    xmlwriter.WriteStartElement("ELBETO_KANBANORDER");
                    // ident
                    xmlwriter.WriteStartElement("ident");
                    xmlwriter.WriteElementString("custno", send_kdnr);
                    // Uses the same instant as the file name, taken once at the start of the
                    // method.
                    xmlwriter.WriteElementString("created", now.ToString("yy-MM-dd HH:mm:ss:"));
                    xmlwriter.WriteEndElement();   // ident
                    // boxes
                    xmlwriter.WriteStartElement("boxes");
                    foreach (string s in lines)
                    {
                        // zu versendene box, es kann sein das zusätzliche Info wie Typ dazukomen
                        xmlwriter.WriteStartElement("box");
                        xmlwriter.WriteElementString("boxid", s);
                        xmlwriter.WriteEndElement();   // box
                    }
                    xmlwriter.WriteEndElement(); // boxes
                    xmlwriter.WriteEndElement();   // ELBETO_KANBANORDER
                    // Closing the writer flushes its buffered output into stm before stm itself is
                    // closed.
                    xmlwriter.Close();
                    stm.Close();
                    stm.Dispose();
                    stm = null;
                    // jetzt die echte Datei bestimmen
                    var fi = new FileInfo(fsenden_tmp);
                    // der Wawi-Server holt nur Dateien mit der Endung .xml ab
                    // das ist durch die Dateinamenserweiterung bereits erledigt
                    fi.MoveTo(fsenden);
                    // ret is set only after the rename succeeds, so the caller never gets the name
                    // of a file that is not in place.
                    ret = fsenden;
                }
                catch (Exception ex)
                {
                    // stm is already closed and null when only the rename failed
                    stm?.Close();
                    stm?.Dispose();
                    // die temporäre Datei wieder löschen
                    try
                    {
                        // Errors while deleting the temporary file are ignored, so the original
                        // exception is the one passed on.
                        FileInfo fi_del = new FileInfo(fsenden_tmp);
                        fi_del.Delete();
                    }
                    catch
                    {
                    }
                    // Passes the failure on to prepare_sendfile, whose catch shows the exception
                    // message.
                    throw ex;  // die Exception wieder erneut hochziehen
                }/* END of erstellen und schreiben der XML-Datei */
                return ret;
            }


            /**
             * die einzelnen pkaws senden
             */
            private void send_files(List<string> sendfiles)
            {
                // Each file is handled on its own: a failure is shown and the loop goes on, and
                // only files whose send returned normally are moved.
                if (!config_ok)
                {
                    MessageBox.Show(LocRM.GetString("Konfiguration_ungueltig"));
                    return;
                }
                if (sendfiles.Count < 1)
                {
                    MessageBox.Show(LocRM.GetString("Keine_Dateien_zu_Senden"));
                    return;
                }
                foreach (string f in sendfiles)
                {
                    try
                    {
                        send_one_file(f);
                        System.Threading.Thread.Sleep(500);      // 500 ms warten ob auch wirklich alles gesendet ist
                                                                 // sonst kann die Datei noch nicht verschoben werden, wird aber schon als gelesen und versendet angezeigt
                        move_sendfile(f);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(LocRM.GetString("Fehler_beim_Senden_von") + "\r\n" + f + "\r\n" + ex.Message);
                    }
                }
            }

            /**
             * eine Mail-Datei senden (entweder mit Option smtp oder smtp-ssl, beide als smpt)
             */
            private void send_one_file(string filename)
            {
                // Only the two smtp methods send anything. For any other method this returns
                // without sending or throwing, and the caller goes on to move the file.
                if (mail_methode == "smtp")
                {
                    send_as_smtp(filename, false);
                    return;
                }
                if (mail_methode == "smtp-ssl")
                {
                    send_as_smtp(filename, true);
                    return;
                }
            }

            /**
             * eine mail-datei im smtp- oder smpt-ssl-modus senden
             */
            private void send_as_smtp(string file_to_send, bool mit_ssl)
            {
                // Builds the client and the message, attaches a copy from email_tmp and sends it.
                // On SmtpException it shows an explanation and rethrows. With smtp_use_auth,
                // smtp_login must already be set, which senden and send_old_files do through
                // get_smtp_login.
                string out_info = "";
                SmtpClient client;
                // A server name is used only when it is longer than one character. The
                // parameterless SmtpClient takes host and port from the application's mail
                // settings.
                if (smtp_server.Length > 1)
                {
                    // es sollte ein bestimmter Server sein
                    if (smtp_port != 0)
                    {
                        // auch ein bestimmter Port
                        out_info += "\r\nSMTP=" + smtp_server + " port=" + smtp_port.ToString();
                        client = new SmtpClient(smtp_server, smtp_port);
                    }
                    else
                    {
                        // default Port (hoffentlich wird der nicht verwendet)
                        out_info += "\r\nSMTP=" + smtp_server + " port=default";
                        client = new SmtpClient(smtp_server);
                    }
                }
                else
                {
                    // default smtp-server, geht eigentlich auch nicht
                    out_info += "\r\n" + LocRM.GetString("SMTP_mit_default_server_und_port");
                    client = new SmtpClient();
                }
                // True for "smtp-ssl". SmtpClient then switches the connection to TLS with
                // STARTTLS.
                client.EnableSsl = mit_ssl;
                out_info += "\r\n" + LocRM.GetString("Mit_SSL") + "=" + client.EnableSsl.ToString();
                client.UseDefaultCredentials = defaultCredentialsVerwenden;
                if (smtp_use_auth)
                {
                    client.Credentials = smtp_login;
                    string dummypw = "";
                    // Builds one "?" per password character, so the debug output shows the length
                    // but not the text. For example, "abc" gives "???".
                    for ( ; dummypw.Length < smtp_login.Password.Length; dummypw+="?")
                    {
                    
                    }
                    out_info += "\r\n" + "CRDE DOMAIN" + smtp_login.Domain + " User=" + smtp_login.UserName + " Password=" + dummypw;
                }
                else
                {
                    out_info += "\r\n" + LocRM.GetString("Kein_Login_auf_SMTP_Server");
                }
                debug(out_info);
                // eine mail, wir schreiben die Email direkt an den angemeldeten User
                MailMessage msg = new MailMessage(mail_from, mail_to);
                if (mail_cc.Length > 0)
                {
                    try
                    {
                        // MailAddressCollection.Add accepts a comma-separated list. An invalid
                        // value is skipped so the mail still goes to mail_to.
                        msg.CC.Add(mail_cc);
                    }
                    catch
                    {
                    }
                }
                if (mail_bcc.Length > 0)
                {
                    try
                    {
                        msg.Bcc.Add(mail_bcc);
                    }
                    catch
                    {
                    }
                }
                // The subject is fixed and the body carries only the customer number, for example
                // "kdnr=4711".
                msg.Subject = "XX-lbpkanban-YY";
                msg.Body = "kdnr=" + send_kdnr;
                string real_fn = copy_sendfile(file_to_send);
                // The copy is made before the send, so a failed copy stops before any network
                // traffic.
                if (real_fn.Length < 1)
                {
                    // The error is thrown, so the caller leaves the file in place and does not
                    // move it as sent.
                    throw new IOException(LocRM.GetString("Kann_Sende_Datei_nicht_kopieren") + " ->\r\n" + file_to_send);
                }
                // Anhang erstellen
                Attachment data = new Attachment(real_fn, "text/xml");
                // Attached with content type text/xml under the copy's file name, which is the
                // same as the original's.
                msg.Attachments.Add(data);
                // Senden
                // Der Anhang wird als Kopie mit eigenem Namen versendet, da beim Versand aus der
                // Originaldatei Fehler beim Senden auftreten konnten.
                try
                {
                    // Send blocks until the server has accepted the message or raised an error.
                    client.Send(msg);
                }
                catch (SmtpException ex)
                {
                string smpte = "";
                string sErr2 = LocRM.GetString("Unbekannter_Fehler");
                    // The shown text starts with the numeric status and the exception message,
                    // followed by a localized explanation chosen by status code.
                    smpte += "Status=" + ex.StatusCode + "\r\n" + ex.Message + "\r\n";
                    switch (ex.StatusCode)
                    {
                        case SmtpStatusCode.BadCommandSequence:
                            sErr2 = "BadCommandSequence: "+LocRM.GetString("Falsche_Reihenfolge_der_Befehle"); break;
                        case SmtpStatusCode.ClientNotPermitted:
                            sErr2 = "ClientNotPermitted: "+LocRM.GetString("Benutzer_ist_unbekannt_oder_darf_keine_Mail_versenden"); break;
                        case SmtpStatusCode.CommandNotImplemented:
                            sErr2 = "CommandNotImplemented: "+LocRM.GetString("Befehl_auf_dem_Server_nicht_implementiert"); break;
                        case SmtpStatusCode.CommandParameterNotImplemented:
                            sErr2 = "CommanParameterNotImplemented: "+LocRM.GetString("Unbekannter_Parameter_fuer_Kommando"); break;
                        case SmtpStatusCode.CommandUnrecognized:
                            sErr2 = "CommandUnrecognized: "+LocRM.GetString("Unbekannter_Befehl_an_den_Server_gesendet"); break;
                        case SmtpStatusCode.ExceededStorageAllocation:
                            sErr2 = "ExceededStorageAllocationer: "+LocRM.GetString("Nachricht_zu_gross"); break;
                        case SmtpStatusCode.GeneralFailure:
                            sErr2 = "GeneralFailure: "+LocRM.GetString("Allgemeiner_Fehler"); break;
                        case SmtpStatusCode.HelpMessage:
                            sErr2 = "HelpMessage: "+LocRM.GetString("Hilfemeldung_vorhanden"); break;
                        case SmtpStatusCode.InsufficientStorage:
                            sErr2 = "InsufficientStorage: "+LocRM.GetString("Der_SMTP_Server_hat_nicht_genug_Speicher"); break;
                        case SmtpStatusCode.LocalErrorInProcessing:
                            sErr2 = "LocalErrorInProcessing:\r\n"+LocRM.GetString("Der_SMTP_Dienst_kann_die_Anforderung_nicht_ausfuehren")+"\r\n"+
                                LocRM.GetString("Dieser_Fehler_kann_auftreten_wenn") +"\r\n" +
                                "- " + LocRM.GetString("Die_IP_Adresse_des_Clients_nicht_aufgeloest_werden_kann") + "\r\n"+
                                "  (" + LocRM.GetString("Rueckwaertssuche_ist_fehlgeschlagen") + ")" + "\r\n" +
                                "- " + LocRM.GetString("Die_Clientdomaene_als_offenes_Relay_oder_Quelle_fuer_Spam_erkannt_wurde"); break;
                        case SmtpStatusCode.MailboxBusy:
                            sErr2 = "MailboxBusy: "+LocRM.GetString("Zielpostfach_wird_gerade_verwendet"); break;
                        case SmtpStatusCode.MailboxNameNotAllowed:
                            sErr2 = "MailboxNameNotAllowed: "+LocRM.GetString("Syntax_einer_Mailadresse_ist_falsch"); break;
                        case SmtpStatusCode.MailboxUnavailable:
                            sErr2 = "MailBoxUnavailable: "+LocRM.GetString("Zielpostfach_nicht_bekannt_oder_gesperrt"); break;
                        case SmtpStatusCode.MustIssueStartTlsFirst:
                            sErr2 = "MustIssueStartTlsFirst: Der_SMTP_Server_ist_nur_zum_Annehmen_von_TLS_Verbindungen_konfiguriert,"+
                                "\ref\namespace"+"\r\n" +
                                LocRM.GetString("SMTP_Client_versucht_das_Herstellen_der_Verbindung_mit_einer_anderen_als_einer_TLS_Verbindung")+"\r\n" +
                                LocRM.GetString("Protokoll_smtp_ssl_als_Protokoll_auswaehlen")+"\r\n" ; break;
                        case SmtpStatusCode.ServiceClosingTransmissionChannel:
                            sErr2 = "ServiceClosiningTransmissionChannel: "+LocRM.GetString("Der_SMTP_Dienst_schliesst_den_Uebertragungskanal"); break;
                        case SmtpStatusCode.ServiceNotAvailable:
                            sErr2 = "ServiceNotAvailable: "+LocRM.GetString("Der_SMTP_Dienst_ist_nicht_verfuegbar"); break;
                        case SmtpStatusCode.SyntaxError:
                            sErr2 = "SyntaxError:"; break;
                        case SmtpStatusCode.SystemStatus:
                            sErr2 = "SystemStatus: "+LocRM.GetString("Systemfehler"); break;
                        case SmtpStatusCode.TransactionFailed:
                            sErr2 = "TransactionFailed: "+LocRM.GetString("Die_Uebertragung_ist_fehlgeschlagen"); break;
                        case SmtpStatusCode.UserNotLocalTryAlternatePath:
                            sErr2 = "UserNotLocalTryAltrenatePath:\r\n"+LocRM.GetString("Das_Benutzerpostfach_befindet_sich_nicht_auf_dem_empfangenden_Server")+"\r\n"+
                                LocRM.GetString("Senden_Sie_die_Nachricht_mit_den_angegebenen_Adressinformationen_erneut"); break;
                        case SmtpStatusCode.UserNotLocalWillForward:
                            sErr2 = "UserNotLocalWillForward:\r\n"+LocRM.GetString("Das_Benutzerpostfach_befindet_sich_nicht_auf_dem_empfangenden_Server")+"\r\n"+
                                LocRM.GetString("Der_Server_leitet_die_E_Mail_Nachricht_weiter"); break;
                        case SmtpStatusCode.CannotVerifyUserWillAttemptDelivery:
                            sErr2 = "CannotVerifyUserWillAttempTDelivery=\r\n"+LocRM.GetString("Mail_angenommen_Benutzer_ist_nicht_lokal_Auslieferung_wird_versucht"); break;
                        default:
                        sErr2 = LocRM.GetString("Unbekannter_Fehler"); break;
                }
                // After the message, the message and the client are disposed and the exception is
                // rethrown, so senden or send_files leave the send file unmoved.
                MessageBox.Show(smpte + sErr2);
                    msg.Dispose();
                    client.Dispose();
                    throw ex;
                }
                // On success only the client and the message are released. The caller moves the
                // original send file; the copy stays in email_tmp until the next start cleans it
                // up.
                client.Dispose();
                client = null;
                msg.Attachments.Clear();
                // alle Objekte freigeben
                msg.Dispose();
                msg = null;
                // die Sendedatei wird von der aufrufenden Funktion verschoben
        }

        private void btn_send_old_Click(object sender, EventArgs e)
            {
                send_old_files();
            }


            private void btn_start_browser_Click(object sender, EventArgs e)
            {
                StartBrowser();
            }

            /**
             * Es wird der Browser mit der Kanban-Info-Seite gestartet
             */
            private void StartBrowser()
            {
                // Appends the login as query parameters. For example, user "a b" and password
                // "x&y" give "?username=a+b&password=x%26y", and the password is added only when a
                // user name exists.
                Process p = new Process();
                try
                {
                    string s = http_kanban_info_url;
                    if (http_username.Length > 0)
                    {
                        s += "?username=" + HttpUtility.UrlEncode(http_username);
                        if (http_password.Length > 0)
                        {
                            s += "&password=" + HttpUtility.UrlEncode(http_password);
                        }
                    }
                    // With UseShellExecute the URL is handed to the shell, which opens the default
                    // program for its scheme. Errors are only shown.
                    p.StartInfo.UseShellExecute = true;
                    p.StartInfo.FileName = s;
                    p.Start();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

            }

            private void lab_version_Click(object sender, EventArgs e)
            {

            }

            private void btn_lesen_senden_Click(object sender, EventArgs e)
            {
                // Does nothing unless combined mode is on, even if the button is clicked.
                if (!sofortstart_variante)
                {
                    return;
                }
                // Sending runs whenever reading returned true, including when the scanner held no
                // barcodes, so older scan files are sent as well.
                bool lesenok = this.DatenEinlesen();
                if (lesenok)
                {
                    senden();
                    // senden returns no result, so the info page opens after any HTTP send attempt
                    // with login and an info URL, whether or not the send worked.
                    if ((config_ok && (http_kanban_mit_login) && (http_kanban_info_url.Length > 0)
                        && (versand_methode == vm_http)))
                        {
                            this.StartBrowser();
                        }
                }
                else
                {
                    MessageBox.Show(LocRM.GetString("Daten_konnten_nicht_eingelesen_werden"));
                }

            }

            private void pictureBox1_Click(object sender, EventArgs e)
            {

            }

            /// <summary>
            /// returns typical temp folder
            /// </summary>
            /// <returns></returns>
            public string GetTempPath()
            {
                // Reads the TEMP environment variable of the current process.
                string path = System.Environment.GetEnvironmentVariable("TEMP");
                // Appending the backslash lets callers join a file name directly, e.g. "C:\Temp" +
                // "norvotra.log".
                if (!path.EndsWith("\\")) path += "\\";
                return path;
            }

            /// <summary>
            /// Debuggingfunction to log to a special file in %temp% folder (or any other)
            /// </summary>
            /// <param name="msg">message which should get logged</param>
            public void LogMessageToFile(string msg)
            {
                // The log file lives in the temp folder and is created if missing. Once it is over
                // 5,000,000 bytes it is emptied before the next line is added. Each line is "<date
                // and time, format G>: <message>.", so the message "start" ends as ": start.".
                System.IO.FileInfo logFile = new System.IO.FileInfo(GetTempPath() + "norvotra.log");
                if (!logFile.Exists)
                {
                    // File.Create returns an open stream, and disposing it at once frees the file
                    // for AppendText below.
                    logFile.Create().Dispose();
                }

                if (logFile.Exists && logFile.Length > 5000000)
                {
                    System.IO.File.WriteAllText(logFile.FullName, "");
                }

                // AppendText opens the file for appending, and the finally block closes it even if
                // formatting the line throws.
                System.IO.StreamWriter sw = System.IO.File.AppendText(logFile.FullName);
                try
                {
                    string logLine = System.String.Format("{0:G}: {1}.", System.DateTime.Now, msg);
                    sw.WriteLine(logLine);
                }
                finally
                {
                    sw.Close();
                }
            }
    }
}
