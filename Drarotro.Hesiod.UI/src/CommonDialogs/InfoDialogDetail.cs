/*
 * Modal info dialog that shows a title, a read-only detail text and the system information icon,
 * with a button that shows or hides the detail area by resizing the form. The constructor calls
 * RefreshUI once, so the dialog opens expanded. Each click on btnDetail flips the shared
 * isDetailVisible flag again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Drarotro.Hesiod.UI.Properties;

namespace Drarotro.Hesiod.UI.CommonDialogs
{
	public class InfoDialogDetail : System.Windows.Forms.Form
	{
		/// <summary>
		/// False until RefreshUI first flips it; true means the form is at the tall 308 height with
		/// the "&lt; &lt;" caption.
		/// </summary>
		private bool isDetailVisible;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox txtDetails;
		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.Button btnDetail;
		private System.Windows.Forms.PictureBox errorPicture;
		private System.Windows.Forms.Button btnConfirm;
		
		public InfoDialogDetail(string errorTitle, string errorMessage)
		{
			InitializeComponent();
			this.Icon = Resources.RES_ICON_PWS;	
			labelTitle.Text = errorTitle;
			txtDetails.Text = errorMessage;
		    errorPicture.Image = SystemIcons.Information.ToBitmap();
			// Flips isDetailVisible from false to true, so the form opens at 308 with the "< <"
			// caption.
			RefreshUI();
            // Passing false moves focus to the previous control in tab order rather than the next.
            this.ProcessTabKey(false);
		}

		private void btnConfirm_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void btnDetail_Click(object sender, System.EventArgs e)
		{
            RefreshUI();
		}

        private void RefreshUI()
        {
            // The flag is toggled before it is checked and no state is passed in, so each call
            // alternates between 308 and 122.
            isDetailVisible = !isDetailVisible;
            if (isDetailVisible)
            {
                this.Height = 308;
                btnDetail.Text = Resources.RES_Details + " < <";
            }
            else
            {
                this.Height = 122;
                btnDetail.Text = Resources.RES_Details + " > >";
            }
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InfoDialogDetail));
			this.txtDetails = new System.Windows.Forms.TextBox();
			this.labelTitle = new System.Windows.Forms.Label();
			this.btnDetail = new System.Windows.Forms.Button();
			this.errorPicture = new System.Windows.Forms.PictureBox();
			this.btnConfirm = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.errorPicture)).BeginInit();
			this.SuspendLayout();
			// 
			// txtDetails
			// 
			resources.ApplyResources(this.txtDetails, "txtDetails");
			this.txtDetails.Name = "txtDetails";
			this.txtDetails.ReadOnly = true;
			// 
			// labelTitle
			// 
			resources.ApplyResources(this.labelTitle, "labelTitle");
			this.labelTitle.Name = "labelTitle";
			// 
			// btnDetail
			// 
			resources.ApplyResources(this.btnDetail, "btnDetail");
			this.btnDetail.Name = "btnDetail";
			this.btnDetail.UseVisualStyleBackColor = true;
			this.btnDetail.Click += new System.EventHandler(this.btnDetail_Click);
			// 
			// errorPicture
			// 
			resources.ApplyResources(this.errorPicture, "errorPicture");
			this.errorPicture.Name = "errorPicture";
			this.errorPicture.TabStop = false;
			// 
			// btnConfirm
			// 
			this.btnConfirm.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.btnConfirm, "btnConfirm");
			this.btnConfirm.Name = "btnConfirm";
			this.btnConfirm.UseVisualStyleBackColor = true;
			this.btnConfirm.Click += new System.EventHandler(this.btnConfirm_Click);
			// 
			// InfoDialogDetail
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.btnConfirm);
			this.Controls.Add(this.errorPicture);
			this.Controls.Add(this.btnDetail);
			this.Controls.Add(this.labelTitle);
			this.Controls.Add(this.txtDetails);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InfoDialogDetail";
			this.ShowInTaskbar = false;
			((System.ComponentModel.ISupportInitialize)(this.errorPicture)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
