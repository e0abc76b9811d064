using System.ComponentModel;
using System.Windows.Forms;

namespace SetupBusiness
{
    partial class CtlDccCredentials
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CtlDccCredentials));
            this.lblIntroCredentials = new System.Windows.Forms.Label();
            this.lblDominio = new System.Windows.Forms.Label();
            this.txtDominio = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.lblWarning = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblIntroCredentials
            // 
            resources.ApplyResources(this.lblIntroCredentials, "lblIntroCredentials");
            this.lblIntroCredentials.ForeColor = System.Drawing.Color.DimGray;
            this.lblIntroCredentials.Name = "lblIntroCredentials";
            // 
            // lblDominio
            // 
            resources.ApplyResources(this.lblDominio, "lblDominio");
            this.lblDominio.ForeColor = System.Drawing.Color.DimGray;
            this.lblDominio.Name = "lblDominio";
            // 
            // txtDominio
            // 
            resources.ApplyResources(this.txtDominio, "txtDominio");
            this.txtDominio.ForeColor = System.Drawing.Color.DimGray;
            this.txtDominio.Name = "txtDominio";
            // 
            // lblPassword
            // 
            resources.ApplyResources(this.lblPassword, "lblPassword");
            this.lblPassword.ForeColor = System.Drawing.Color.DimGray;
            this.lblPassword.Name = "lblPassword";
            // 
            // txtPassword
            // 
            resources.ApplyResources(this.txtPassword, "txtPassword");
            this.txtPassword.ForeColor = System.Drawing.Color.DimGray;
            this.txtPassword.Name = "txtPassword";
            // 
            // lblWarning
            // 
            resources.ApplyResources(this.lblWarning, "lblWarning");
            this.lblWarning.ForeColor = System.Drawing.Color.DimGray;
            this.lblWarning.Name = "lblWarning";
            // 
            // CtlDccCredentials
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.lblWarning);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.lblDominio);
            this.Controls.Add(this.txtDominio);
            this.Controls.Add(this.lblIntroCredentials);
            this.Name = "CtlDccCredentials";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Label lblIntroCredentials;
        private System.Windows.Forms.Label lblDominio;
        private System.Windows.Forms.TextBox txtDominio;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Timer warningTimer;
        private bool uiDirty = false;
        private System.Windows.Forms.Label lblWarning;
        private string savedPassword;
        private string passwordMask = "**********";
    }
}
