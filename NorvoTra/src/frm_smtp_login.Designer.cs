using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;

namespace NorvoTra
{
    partial class frm_smtp_login
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lab_user;
        private System.Windows.Forms.TextBox inp_username;
        private System.Windows.Forms.Label lap_password;
        private System.Windows.Forms.TextBox inp_password;
        private System.Windows.Forms.Button btn_ok;
        private System.Windows.Forms.Button btn_cancel;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frm_smtp_login));
            this.lab_user = new System.Windows.Forms.Label();
            this.inp_username = new System.Windows.Forms.TextBox();
            this.lap_password = new System.Windows.Forms.Label();
            this.inp_password = new System.Windows.Forms.TextBox();
            this.btn_ok = new System.Windows.Forms.Button();
            this.btn_cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lab_user
            // 
            resources.ApplyResources(this.lab_user, "lab_user");
            this.lab_user.Name = "lab_user";
            // 
            // inp_username
            // 
            resources.ApplyResources(this.inp_username, "inp_username");
            this.inp_username.Name = "inp_username";
            // 
            // lap_password
            // 
            resources.ApplyResources(this.lap_password, "lap_password");
            this.lap_password.Name = "lap_password";
            // 
            // inp_password
            // 
            resources.ApplyResources(this.inp_password, "inp_password");
            this.inp_password.Name = "inp_password";
            // 
            // btn_ok
            // 
            resources.ApplyResources(this.btn_ok, "btn_ok");
            this.btn_ok.Name = "btn_ok";
            this.btn_ok.UseVisualStyleBackColor = true;
            this.btn_ok.Click += new System.EventHandler(this.btn_ok_Click);
            // 
            // btn_cancel
            // 
            resources.ApplyResources(this.btn_cancel, "btn_cancel");
            this.btn_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.UseVisualStyleBackColor = true;
            // 
            // frm_smtp_login
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btn_cancel;
            this.Controls.Add(this.btn_cancel);
            this.Controls.Add(this.btn_ok);
            this.Controls.Add(this.inp_password);
            this.Controls.Add(this.lap_password);
            this.Controls.Add(this.inp_username);
            this.Controls.Add(this.lab_user);
            this.Name = "frm_smtp_login";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }

    public static class Language
    {
        public static System.Globalization.CultureInfo Culture()
        {
            // Default language: German
            System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("de");

            // Language settings from configuration file
            string conf_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\lbpkanban_config";
            IxtaNo.ElbetoXmlConfig conf = new IxtaNo.ElbetoXmlConfig(conf_path + "\\lbpkanban.conf.xml");
            string lang = conf.GetString("scanner", "language", "DE");

            if ("EN".Equals(lang))
            {
                culture = new System.Globalization.CultureInfo("en");
            }
            return culture;
        }
    }

}
