namespace SetupBusiness
{
    partial class CtlSqlServer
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CtlSqlServer));
            this.lcircleLoading = new MRG.Controls.UI.LoadingCircle();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.lblStatus = new System.Windows.Forms.Label();
            this.lblInstallType = new System.Windows.Forms.Label();
            this.cmbInstallType = new System.Windows.Forms.ComboBox();
            this.txtSqlPassword = new System.Windows.Forms.TextBox();
            this.txtSqlLogin = new System.Windows.Forms.TextBox();
            this.lblSqlLogin = new System.Windows.Forms.Label();
            this.lblPassword = new System.Windows.Forms.Label();
            this.lblServerName = new System.Windows.Forms.Label();
            this.txtServerName = new System.Windows.Forms.TextBox();
            this.lblSqlInstallFolder = new System.Windows.Forms.Label();
            this.txtDataFolder = new System.Windows.Forms.TextBox();
            this.lblDataFolder = new System.Windows.Forms.Label();
            this.cmdBrowseSqlDataFolder = new System.Windows.Forms.Button();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.lblWelcomeHeader = new System.Windows.Forms.Label();
            this.flowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
            this.txtSqlInstallFolder = new System.Windows.Forms.TextBox();
            this.cmdBrowseSqlInstallFolder = new System.Windows.Forms.Button();
            this.flowLayoutPanel4 = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.flowLayoutPanel3.SuspendLayout();
            this.flowLayoutPanel4.SuspendLayout();
            this.SuspendLayout();
            // 
            // lcircleLoading
            // 
            this.lcircleLoading.Active = true;
            resources.ApplyResources(this.lcircleLoading, "lcircleLoading");
            this.lcircleLoading.BackColor = System.Drawing.Color.Transparent;
            this.lcircleLoading.Color = System.Drawing.Color.DodgerBlue;
            this.lcircleLoading.InnerCircleRadius = 8;
            this.lcircleLoading.Name = "lcircleLoading";
            this.lcircleLoading.NumberSpoke = 24;
            this.lcircleLoading.OuterCircleRadius = 9;
            this.lcircleLoading.RotationSpeed = 50;
            this.lcircleLoading.SpokeThickness = 4;
            this.lcircleLoading.StylePreset = MRG.Controls.UI.LoadingCircle.StylePresets.IE7;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.lcircleLoading);
            this.flowLayoutPanel1.Controls.Add(this.lblStatus);
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // lblStatus
            // 
            resources.ApplyResources(this.lblStatus, "lblStatus");
            this.lblStatus.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lblStatus.ForeColor = System.Drawing.Color.DimGray;
            this.lblStatus.Name = "lblStatus";
            // 
            // lblInstallType
            // 
            resources.ApplyResources(this.lblInstallType, "lblInstallType");
            this.lblInstallType.ForeColor = System.Drawing.Color.DimGray;
            this.lblInstallType.Name = "lblInstallType";
            // 
            // cmbInstallType
            // 
            this.cmbInstallType.FormattingEnabled = true;
            resources.ApplyResources(this.cmbInstallType, "cmbInstallType");
            this.cmbInstallType.Name = "cmbInstallType";
            this.cmbInstallType.SelectedIndexChanged += new System.EventHandler(this.cmbInstallType_SelectedIndexChanged);
            this.cmbInstallType.Click += new System.EventHandler(this.cmbInstallType_Click);
            // 
            // txtSqlPassword
            // 
            resources.ApplyResources(this.txtSqlPassword, "txtSqlPassword");
            this.txtSqlPassword.ForeColor = System.Drawing.Color.DimGray;
            this.txtSqlPassword.Name = "txtSqlPassword";
            this.txtSqlPassword.UseSystemPasswordChar = true;
            // 
            // txtSqlLogin
            // 
            resources.ApplyResources(this.txtSqlLogin, "txtSqlLogin");
            this.txtSqlLogin.ForeColor = System.Drawing.Color.DimGray;
            this.txtSqlLogin.Name = "txtSqlLogin";
            // 
            // lblSqlLogin
            // 
            resources.ApplyResources(this.lblSqlLogin, "lblSqlLogin");
            this.lblSqlLogin.ForeColor = System.Drawing.Color.DimGray;
            this.lblSqlLogin.Name = "lblSqlLogin";
            // 
            // lblPassword
            // 
            resources.ApplyResources(this.lblPassword, "lblPassword");
            this.lblPassword.ForeColor = System.Drawing.Color.DimGray;
            this.lblPassword.Name = "lblPassword";
            // 
            // lblServerName
            // 
            resources.ApplyResources(this.lblServerName, "lblServerName");
            this.lblServerName.ForeColor = System.Drawing.Color.DimGray;
            this.lblServerName.Name = "lblServerName";
            // 
            // txtServerName
            // 
            resources.ApplyResources(this.txtServerName, "txtServerName");
            this.txtServerName.ForeColor = System.Drawing.Color.DimGray;
            this.txtServerName.Name = "txtServerName";
            // 
            // lblSqlInstallFolder
            // 
            resources.ApplyResources(this.lblSqlInstallFolder, "lblSqlInstallFolder");
            this.lblSqlInstallFolder.ForeColor = System.Drawing.Color.DimGray;
            this.lblSqlInstallFolder.Name = "lblSqlInstallFolder";
            // 
            // txtDataFolder
            // 
            this.txtDataFolder.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.txtDataFolder.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            resources.ApplyResources(this.txtDataFolder, "txtDataFolder");
            this.txtDataFolder.ForeColor = System.Drawing.Color.DimGray;
            this.txtDataFolder.Name = "txtDataFolder";
            this.txtDataFolder.TextChanged += new System.EventHandler(this.txtDataFolder_TextChanged);
            // 
            // lblDataFolder
            // 
            resources.ApplyResources(this.lblDataFolder, "lblDataFolder");
            this.lblDataFolder.ForeColor = System.Drawing.Color.DimGray;
            this.lblDataFolder.Name = "lblDataFolder";
            // 
            // cmdBrowseSqlDataFolder
            // 
            this.cmdBrowseSqlDataFolder.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(120)))), ((int)(((byte)(170)))));
            resources.ApplyResources(this.cmdBrowseSqlDataFolder, "cmdBrowseSqlDataFolder");
            this.cmdBrowseSqlDataFolder.FlatAppearance.BorderColor = System.Drawing.Color.DarkGray;
            this.cmdBrowseSqlDataFolder.FlatAppearance.BorderSize = 0;
            this.cmdBrowseSqlDataFolder.ForeColor = System.Drawing.Color.WhiteSmoke;
            this.cmdBrowseSqlDataFolder.Name = "cmdBrowseSqlDataFolder";
            this.cmdBrowseSqlDataFolder.UseVisualStyleBackColor = false;
            this.cmdBrowseSqlDataFolder.Click += new System.EventHandler(this.cmdBrowseSqlDataFolder_Click);
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.Controls.Add(this.lblWelcomeHeader);
            this.flowLayoutPanel2.Controls.Add(this.lblInstallType);
            this.flowLayoutPanel2.Controls.Add(this.cmbInstallType);
            this.flowLayoutPanel2.Controls.Add(this.lblServerName);
            this.flowLayoutPanel2.Controls.Add(this.txtServerName);
            this.flowLayoutPanel2.Controls.Add(this.lblSqlLogin);
            this.flowLayoutPanel2.Controls.Add(this.txtSqlLogin);
            this.flowLayoutPanel2.Controls.Add(this.lblPassword);
            this.flowLayoutPanel2.Controls.Add(this.txtSqlPassword);
            this.flowLayoutPanel2.Controls.Add(this.lblSqlInstallFolder);
            this.flowLayoutPanel2.Controls.Add(this.flowLayoutPanel3);
            this.flowLayoutPanel2.Controls.Add(this.lblDataFolder);
            this.flowLayoutPanel2.Controls.Add(this.flowLayoutPanel4);
            this.flowLayoutPanel2.Controls.Add(this.flowLayoutPanel1);
            resources.ApplyResources(this.flowLayoutPanel2, "flowLayoutPanel2");
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            // 
            // lblWelcomeHeader
            // 
            this.lblWelcomeHeader.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.lblWelcomeHeader, "lblWelcomeHeader");
            this.lblWelcomeHeader.ForeColor = System.Drawing.Color.Black;
            this.lblWelcomeHeader.Name = "lblWelcomeHeader";
            // 
            // flowLayoutPanel3
            // 
            this.flowLayoutPanel3.Controls.Add(this.txtSqlInstallFolder);
            this.flowLayoutPanel3.Controls.Add(this.cmdBrowseSqlInstallFolder);
            resources.ApplyResources(this.flowLayoutPanel3, "flowLayoutPanel3");
            this.flowLayoutPanel3.Name = "flowLayoutPanel3";
            // 
            // txtSqlInstallFolder
            // 
            this.txtSqlInstallFolder.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.txtSqlInstallFolder.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            resources.ApplyResources(this.txtSqlInstallFolder, "txtSqlInstallFolder");
            this.txtSqlInstallFolder.ForeColor = System.Drawing.Color.DimGray;
            this.txtSqlInstallFolder.Name = "txtSqlInstallFolder";
            this.txtSqlInstallFolder.TextChanged += new System.EventHandler(this.txtSqlInstallFolder_TextChanged);
            // 
            // cmdBrowseSqlInstallFolder
            // 
            this.cmdBrowseSqlInstallFolder.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(120)))), ((int)(((byte)(170)))));
            resources.ApplyResources(this.cmdBrowseSqlInstallFolder, "cmdBrowseSqlInstallFolder");
            this.cmdBrowseSqlInstallFolder.FlatAppearance.BorderColor = System.Drawing.Color.DarkGray;
            this.cmdBrowseSqlInstallFolder.FlatAppearance.BorderSize = 0;
            this.cmdBrowseSqlInstallFolder.ForeColor = System.Drawing.Color.WhiteSmoke;
            this.cmdBrowseSqlInstallFolder.Name = "cmdBrowseSqlInstallFolder";
            this.cmdBrowseSqlInstallFolder.UseVisualStyleBackColor = false;
            this.cmdBrowseSqlInstallFolder.Click += new System.EventHandler(this.cmdBrowseSqlInstallFolder_Click);
            // 
            // flowLayoutPanel4
            // 
            this.flowLayoutPanel4.Controls.Add(this.txtDataFolder);
            this.flowLayoutPanel4.Controls.Add(this.cmdBrowseSqlDataFolder);
            resources.ApplyResources(this.flowLayoutPanel4, "flowLayoutPanel4");
            this.flowLayoutPanel4.Name = "flowLayoutPanel4";
            // 
            // CtlSqlServer
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.flowLayoutPanel2);
            this.Name = "CtlSqlServer";
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.flowLayoutPanel3.ResumeLayout(false);
            this.flowLayoutPanel3.PerformLayout();
            this.flowLayoutPanel4.ResumeLayout(false);
            this.flowLayoutPanel4.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private MRG.Controls.UI.LoadingCircle lcircleLoading;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Label lblInstallType;
        private System.Windows.Forms.ComboBox cmbInstallType;
        private System.Windows.Forms.TextBox txtSqlPassword;
        private System.Windows.Forms.TextBox txtSqlLogin;
        private System.Windows.Forms.Label lblSqlLogin;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.Label lblServerName;
        private System.Windows.Forms.TextBox txtServerName;
        private System.Windows.Forms.Label lblSqlInstallFolder;
        private System.Windows.Forms.TextBox txtDataFolder;
        private System.Windows.Forms.Label lblDataFolder;
        private System.Windows.Forms.Button cmdBrowseSqlDataFolder;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel3;
        private System.Windows.Forms.TextBox txtSqlInstallFolder;
        private System.Windows.Forms.Button cmdBrowseSqlInstallFolder;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel4;
        private System.Windows.Forms.Label lblWelcomeHeader;
    }
}
