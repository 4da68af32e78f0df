/*
 * Shows every setting from the einstellungen table in an editable grid and writes them back to the
 * ElbetoXmlConfig passed in. The constructor reads each entry, using the table's default when the
 * entry is missing, and decrypts the two password entries before showing them. OK commits the
 * grid, encrypts those passwords again, writes every row, and saves. The dialog returns OK only if
 * saving succeeds. A failed save shows a message and leaves the dialog open. Cancel needs no
 * handler, because the designer gives btn_cancel DialogResult.Cancel.
 */
using System;
using System.Windows.Forms;
using IxtaNo;

namespace NorvoTra
{
    public partial class frm_config : Form
    {
        /// <summary>
        /// Alle Einstellungen, die frmMain liest: Bereich, Name und der Wert, den frmMain ohne Eintrag verwendet
        /// </summary>
        static readonly string[,] einstellungen = new string[,] {
            { "data", "directory", "" },
            { "ident", "kdnr", "" },
            { "versand", "methode", "-1" },
            { "versand", "sofortstart", "0" },
            { "lokal", "ist_lokal", "0" },
            { "lokal", "dateiname", "" },
            { "mail", "methode", "manuell" },
            { "mail", "to", "" },
            { "mail", "cc", "" },
            { "mail", "bcc", "" },
            { "mail", "from", "" },
            { "mail", "copy_filename", "1" },
            { "mail", "smtp_server", "" },
            { "mail", "smtp_port", "25" },
            { "mail", "smtp_use_auth", "0" },
            { "mail", "smtp_auth_user", "" },
            { "mail", "smtp_auth_password", "" },
            { "mail", "default_credentials", "0" },
            { "mail", "debug", "0" },
            { "http", "kanban_versand_url", "" },
            { "http", "kanban_info_url", "" },
            { "http", "kanban_mit_login", "1" },
            { "http", "username", "" },
            { "http", "password", "" },
            { "http", "mit_proxy", "0" },
            { "http", "proxy_url", "" },
            { "http", "mit_proxy_authentification", "0" },
            { "http", "mit_proxy_default_credentials", "0" },
            { "http", "mit_proxy_credentials_fragen", "0" },
            { "http", "proxy_username", "" },
            { "http", "proxy_password", "" },
            { "scanner", "comport", "3" },
            { "scanner", "language", "DE" }
        };

        /// <summary>
        /// The object passed to the constructor; btn_ok_Click writes every row into it and saves
        /// it.
        /// </summary>
        ElbetoXmlConfig config;

        public frm_config(ElbetoXmlConfig a_config)
        {
            // Set before InitializeComponent because ApplyResources picks the localized column
            // headers and button texts by the current UI culture.
            System.Threading.Thread.CurrentThread.CurrentUICulture = Language.Culture();
            InitializeComponent();
            this.Text = Messages.Elbeto_Konfiguration;
            config = a_config;
            // Adds one row per table entry, in table order. When the file lacks an entry,
            // GetString returns the third column, so a file without scanner/comport shows 3.
            for (int i = 0; i < einstellungen.GetLength(0); i++)
            {
                string wert = config.GetString(einstellungen[i, 0], einstellungen[i, 1], einstellungen[i, 2]);
                // die Passwörter liest frmMain verschlüsselt, ein Zeichen oder weniger als Klartext
                if (verschluesselt(einstellungen[i, 0], einstellungen[i, 1]) && (wert.Trim().Length > 1))
                {
                    // Decrypts the trimmed value with the same fixed key that btn_ok_Click
                    // encrypts with, so the grid shows the plain password.
                    wert = ElbetoSimpleCrypt.Decrypt(wert.Trim(), "<crypt-key>");
                }
                // The cells are bereich, name and wert. Only wert is editable, and btn_ok_Click
                // reads the cells back by index 0, 1 and 2.
                grid_werte.Rows.Add(einstellungen[i, 0], einstellungen[i, 1], wert);
            }
        }

        /// <summary>
        /// Only http/password and mail/smtp_auth_password are stored encrypted. proxy_password and
        /// all other entries pass through unchanged.
        /// </summary>
        private static bool verschluesselt(string bereich, string name)
        {
            return (bereich == "http" && name == "password") || (bereich == "mail" && name == "smtp_auth_password");
        }

        private void btn_ok_Click(object sender, EventArgs e)
        {
            // Commits a cell that is still being edited; otherwise the last typed value would be
            // missing from Cells[2].Value.
            grid_werte.EndEdit();
            try
            {
                foreach (DataGridViewRow row in grid_werte.Rows)
                {
                    // The first two cells come from the table and are read-only, so the casts
                    // hold. Convert.ToString turns a null value cell into an empty string.
                    string bereich = (string)row.Cells[0].Value;
                    string name = (string)row.Cells[1].Value;
                    string wert = Convert.ToString(row.Cells[2].Value);
                    if (verschluesselt(bereich, name) && (wert.Trim().Length > 1))
                    {
                        // A trimmed password of one character or less stays plain, which matches
                        // how the constructor reads it back.
                        wert = ElbetoSimpleCrypt.Encrypt(wert.Trim(), "<crypt-key>");
                    }
                    // Writes every row, not only the changed ones, so after saving the file holds
                    // every table entry, with the default wherever the user did not edit the
                    // value.
                    config.SetValue(bereich, name, wert);
                }
                // Any exception from SetValue or Save lands in the catch below, before
                // DialogResult is set.
                config.Save();
            }
            catch (Exception ex)
            {
                // das Fenster bleibt offen, die Eingaben gehen nicht verloren
                MessageBox.Show(Messages.Fehler_beim_Speichern_der_Konfiguration + "\r\n" + ex.Message);
                return;
            }
            // Set only after a successful save; on a modal dialog this closes it with OK.
            this.DialogResult = DialogResult.OK;
        }
    }
}
