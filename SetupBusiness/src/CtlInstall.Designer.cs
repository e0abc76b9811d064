namespace SetupBusiness
{
    partial class CtlInstall
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CtlInstall));
            this.lblMain = new System.Windows.Forms.Label();
            this.lblDetail = new System.Windows.Forms.Label();
            this.progBarDetail = new SetupBusiness.Core.NewProgressBar();
            this.progBarMain = new SetupBusiness.Core.NewProgressBar();
            this.SuspendLayout();
            // 
            // lblMain
            // 
            this.lblMain.AutoEllipsis = true;
            resources.ApplyResources(this.lblMain, "lblMain");
            this.lblMain.ForeColor = System.Drawing.Color.DimGray;
            this.lblMain.Name = "lblMain";
            // 
            // lblDetail
            // 
            this.lblDetail.AutoEllipsis = true;
            resources.ApplyResources(this.lblDetail, "lblDetail");
            this.lblDetail.ForeColor = System.Drawing.Color.DimGray;
            this.lblDetail.Name = "lblDetail";
            // 
            // progBarDetail
            // 
            resources.ApplyResources(this.progBarDetail, "progBarDetail");
            this.progBarDetail.Name = "progBarDetail";
            this.progBarDetail.Value = 50;
            // 
            // progBarMain
            // 
            resources.ApplyResources(this.progBarMain, "progBarMain");
            this.progBarMain.Name = "progBarMain";
            this.progBarMain.Value = 50;
            // 
            // CtlInstall
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.lblMain);
            this.Controls.Add(this.progBarDetail);
            this.Controls.Add(this.progBarMain);
            this.Controls.Add(this.lblDetail);
            this.Name = "CtlInstall";
            this.ResumeLayout(false);
        }

        #endregion

        private SetupBusiness.Core.NewProgressBar progBarMain;
        private SetupBusiness.Core.NewProgressBar progBarDetail;
        private System.Windows.Forms.Label lblMain;
        private System.Windows.Forms.Label lblDetail;
    }
}
