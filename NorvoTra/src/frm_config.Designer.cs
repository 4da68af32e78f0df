namespace NorvoTra
{
    partial class frm_config
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.DataGridView grid_werte;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_bereich;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_name;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_wert;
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frm_config));
            this.grid_werte = new System.Windows.Forms.DataGridView();
            this.col_bereich = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col_name = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col_wert = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btn_ok = new System.Windows.Forms.Button();
            this.btn_cancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.grid_werte)).BeginInit();
            this.SuspendLayout();
            // 
            // grid_werte
            // 
            this.grid_werte.AllowUserToAddRows = false;
            this.grid_werte.AllowUserToDeleteRows = false;
            resources.ApplyResources(this.grid_werte, "grid_werte");
            this.grid_werte.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.col_bereich,
            this.col_name,
            this.col_wert});
            this.grid_werte.Name = "grid_werte";
            this.grid_werte.RowHeadersVisible = false;
            // 
            // col_bereich
            // 
            resources.ApplyResources(this.col_bereich, "col_bereich");
            this.col_bereich.Name = "col_bereich";
            this.col_bereich.ReadOnly = true;
            // 
            // col_name
            // 
            resources.ApplyResources(this.col_name, "col_name");
            this.col_name.Name = "col_name";
            this.col_name.ReadOnly = true;
            // 
            // col_wert
            // 
            this.col_wert.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.col_wert, "col_wert");
            this.col_wert.Name = "col_wert";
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
            // frm_config
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btn_cancel;
            this.Controls.Add(this.btn_cancel);
            this.Controls.Add(this.btn_ok);
            this.Controls.Add(this.grid_werte);
            this.Name = "frm_config";
            ((System.ComponentModel.ISupportInitialize)(this.grid_werte)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
