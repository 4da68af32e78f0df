/*
 * Login dialog for a user name and password, shown in the language set in the configuration file;
 * callers read the entered values after OK closes it.
 */
using System;
using System.Windows.Forms;

namespace NorvoTra
{
    public partial class frm_smtp_login : Form
    {
        public frm_smtp_login()
        {
            // This must come before InitializeComponent, because ApplyResources reads the current
            // UI culture to pick the localized texts.
            System.Threading.Thread.CurrentThread.CurrentUICulture = Language.Culture();
            InitializeComponent();
        }

        public string username {
            get {
                return this.inp_username.Text.Trim();
            }
            set {
                this.inp_username.Text = value.Trim();
            }
        }
        public string password
        {
            get
            {
                // Unlike the user name getter, this returns the password untrimmed.
                return this.inp_password.Text;
            }
            set
            {
                this.inp_password.Text = value.Trim();
            }
        }

        private void btn_ok_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes the form when it was opened with ShowDialog.
            this.DialogResult = DialogResult.OK;
        }
    }
}
