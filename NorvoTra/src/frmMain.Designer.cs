namespace NorvoTra
{
    partial class frmMain
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.btnSetup = new System.Windows.Forms.Button();
            this.btn_lesen = new System.Windows.Forms.Button();
            this.btn_ende = new System.Windows.Forms.Button();
            this.btn_senden = new System.Windows.Forms.Button();
            this.btn_send_old = new System.Windows.Forms.Button();
            this.btn_start_browser = new System.Windows.Forms.Button();
            this.lab_version = new System.Windows.Forms.Label();
            this.btn_lesen_senden = new System.Windows.Forms.Button();
            this.pictureLogo = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // btnSetup
            // 
            resources.ApplyResources(this.btnSetup, "btnSetup");
            this.btnSetup.Name = "btnSetup";
            this.btnSetup.UseVisualStyleBackColor = true;
            this.btnSetup.Click += new System.EventHandler(this.btnSetup_Click);
            // 
            // btn_lesen
            // 
            resources.ApplyResources(this.btn_lesen, "btn_lesen");
            this.btn_lesen.Name = "btn_lesen";
            this.btn_lesen.UseVisualStyleBackColor = true;
            this.btn_lesen.Click += new System.EventHandler(this.btn_lesen_Click);
            // 
            // btn_ende
            // 
            resources.ApplyResources(this.btn_ende, "btn_ende");
            this.btn_ende.Name = "btn_ende";
            this.btn_ende.UseVisualStyleBackColor = true;
            this.btn_ende.Click += new System.EventHandler(this.btn_ende_Click);
            // 
            // btn_senden
            // 
            resources.ApplyResources(this.btn_senden, "btn_senden");
            this.btn_senden.Name = "btn_senden";
            this.btn_senden.UseVisualStyleBackColor = true;
            this.btn_senden.Click += new System.EventHandler(this.btn_senden_Click);
            // 
            // btn_send_old
            // 
            resources.ApplyResources(this.btn_send_old, "btn_send_old");
            this.btn_send_old.Name = "btn_send_old";
            this.btn_send_old.UseVisualStyleBackColor = true;
            this.btn_send_old.Click += new System.EventHandler(this.btn_send_old_Click);
            // 
            // btn_start_browser
            // 
            resources.ApplyResources(this.btn_start_browser, "btn_start_browser");
            this.btn_start_browser.Name = "btn_start_browser";
            this.btn_start_browser.UseVisualStyleBackColor = true;
            this.btn_start_browser.Click += new System.EventHandler(this.btn_start_browser_Click);
            // 
            // lab_version
            // 
            resources.ApplyResources(this.lab_version, "lab_version");
            this.lab_version.Name = "lab_version";
            this.lab_version.Click += new System.EventHandler(this.lab_version_Click);
            // 
            // btn_lesen_senden
            // 
            resources.ApplyResources(this.btn_lesen_senden, "btn_lesen_senden");
            this.btn_lesen_senden.Name = "btn_lesen_senden";
            this.btn_lesen_senden.UseVisualStyleBackColor = true;
            this.btn_lesen_senden.Click += new System.EventHandler(this.btn_lesen_senden_Click);
            // 
            // pictureLogo
            // 
            resources.ApplyResources(this.pictureLogo, "pictureLogo");
            this.pictureLogo.Name = "pictureLogo";
            this.pictureLogo.TabStop = false;
            this.pictureLogo.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // frmMain
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pictureLogo);
            this.Controls.Add(this.btn_lesen_senden);
            this.Controls.Add(this.lab_version);
            this.Controls.Add(this.btn_start_browser);
            this.Controls.Add(this.btn_send_old);
            this.Controls.Add(this.btn_senden);
            this.Controls.Add(this.btn_ende);
            this.Controls.Add(this.btn_lesen);
            this.Controls.Add(this.btnSetup);
            this.Name = "frmMain";
            this.Shown += new System.EventHandler(this.frmMain_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pictureLogo)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button btnSetup;
        private System.Windows.Forms.Button btn_lesen;
        private System.Windows.Forms.Button btn_ende;
        private System.Windows.Forms.Button btn_senden;
        private System.Windows.Forms.Button btn_send_old;
        private System.Windows.Forms.Button btn_start_browser;
        private System.Windows.Forms.Label lab_version;
        private System.Windows.Forms.Button btn_lesen_senden;
        private System.Windows.Forms.PictureBox pictureLogo;
    }
}
