using System.ComponentModel;
using System.Windows.Forms;

namespace SetupBusiness
{
    partial class CtlWelcomeUpdate
    {
        /// <summary>
        /// Variável de designer necessária.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Limpar os recursos que estão sendo usados.
        /// </summary>
        /// <param name="disposing">true se for necessário descartar os recursos gerenciados; caso contrário, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código gerado pelo Designer de Componentes

        /// <summary>
        /// Método necessário para suporte do Designer - não modifique 
        /// o conteúdo deste método com o editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CtlWelcomeUpdate));
            this.chkAcceptTerms = new System.Windows.Forms.CheckBox();
            this.lblDisclaimer = new System.Windows.Forms.Label();
            this.linkLicense = new System.Windows.Forms.LinkLabel();
            this.lblAccept = new System.Windows.Forms.Label();
            this.lcircleLoading = new MRG.Controls.UI.LoadingCircle();
            this.lnkProxyConfig = new System.Windows.Forms.LinkLabel();
            this.lblWelcomeHeader = new System.Windows.Forms.Label();
            this.lnkManual = new System.Windows.Forms.LinkLabel();
            this.lnkFAQ = new System.Windows.Forms.LinkLabel();
            this.lblUpdateStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // chkAcceptTerms
            // 
            resources.ApplyResources(this.chkAcceptTerms, "chkAcceptTerms");
            this.chkAcceptTerms.ForeColor = System.Drawing.Color.DimGray;
            this.chkAcceptTerms.Name = "chkAcceptTerms";
            this.chkAcceptTerms.UseVisualStyleBackColor = true;
            this.chkAcceptTerms.CheckedChanged += new System.EventHandler(this.ChkAcceptTerms_CheckedChanged);
            // 
            // lblDisclaimer
            // 
            resources.ApplyResources(this.lblDisclaimer, "lblDisclaimer");
            this.lblDisclaimer.ForeColor = System.Drawing.Color.DimGray;
            this.lblDisclaimer.Name = "lblDisclaimer";
            // 
            // linkLicense
            // 
            resources.ApplyResources(this.linkLicense, "linkLicense");
            this.linkLicense.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkLicense.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(120)))), ((int)(((byte)(170)))));
            this.linkLicense.Name = "linkLicense";
            this.linkLicense.TabStop = true;
            this.linkLicense.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLicense_LinkClicked);
            // 
            // lblAccept
            // 
            resources.ApplyResources(this.lblAccept, "lblAccept");
            this.lblAccept.ForeColor = System.Drawing.Color.DimGray;
            this.lblAccept.Name = "lblAccept";
            this.lblAccept.Click += new System.EventHandler(this.LblAccept_Click);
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
            // lnkProxyConfig
            // 
            resources.ApplyResources(this.lnkProxyConfig, "lnkProxyConfig");
            this.lnkProxyConfig.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.lnkProxyConfig.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(120)))), ((int)(((byte)(170)))));
            this.lnkProxyConfig.Name = "lnkProxyConfig";
            this.lnkProxyConfig.TabStop = true;
            this.lnkProxyConfig.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LnkProxyConfig_LinkClicked);
            // 
            // lblWelcomeHeader
            // 
            this.lblWelcomeHeader.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.lblWelcomeHeader, "lblWelcomeHeader");
            this.lblWelcomeHeader.ForeColor = System.Drawing.Color.Black;
            this.lblWelcomeHeader.Name = "lblWelcomeHeader";
            // 
            // lnkManual
            // 
            resources.ApplyResources(this.lnkManual, "lnkManual");
            this.lnkManual.Name = "lnkManual";
            this.lnkManual.TabStop = true;
            this.lnkManual.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LnkManual_LinkClicked);
            // 
            // lnkFAQ
            // 
            resources.ApplyResources(this.lnkFAQ, "lnkFAQ");
            this.lnkFAQ.Name = "lnkFAQ";
            this.lnkFAQ.TabStop = true;
            this.lnkFAQ.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LnkFAQ_LinkClicked);
            // 
            // lblUpdateStatus
            // 
            resources.ApplyResources(this.lblUpdateStatus, "lblUpdateStatus");
            this.lblUpdateStatus.ForeColor = System.Drawing.Color.DimGray;
            this.lblUpdateStatus.Name = "lblUpdateStatus";
            // 
            // CtlWelcomeUpdate
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.lblUpdateStatus);
            this.Controls.Add(this.lnkManual);
            this.Controls.Add(this.lnkFAQ);
            this.Controls.Add(this.lblWelcomeHeader);
            this.Controls.Add(this.lnkProxyConfig);
            this.Controls.Add(this.lcircleLoading);
            this.Controls.Add(this.linkLicense);
            this.Controls.Add(this.chkAcceptTerms);
            this.Controls.Add(this.lblDisclaimer);
            this.Controls.Add(this.lblAccept);
            this.Name = "CtlWelcomeUpdate";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.CheckBox chkAcceptTerms;
        private System.Windows.Forms.Label lblDisclaimer;
        private System.Windows.Forms.LinkLabel linkLicense;
        private System.Windows.Forms.Label lblAccept;
        private MRG.Controls.UI.LoadingCircle lcircleLoading;
        private System.Windows.Forms.LinkLabel lnkProxyConfig;
        private System.Windows.Forms.Label lblWelcomeHeader;
        private LinkLabel lnkManual;
        private LinkLabel lnkFAQ;
        private Label lblUpdateStatus;
    }
}
