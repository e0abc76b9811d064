namespace Drarotro.Hesiod.UI.PageHeader
{
    partial class HesiodPageHeader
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
            if (disposing && (components != null))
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
            this.HeaderDescription1 = new System.Windows.Forms.Label();
            this.picHeaderRight = new System.Windows.Forms.PictureBox();
            this.picHeaderLeft = new System.Windows.Forms.PictureBox();
            this.picHeaderMiddle = new System.Windows.Forms.PictureBox();
            this.HeaderImage1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.picHeaderRight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picHeaderLeft)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picHeaderMiddle)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.HeaderImage1)).BeginInit();
            this.SuspendLayout();
            // 
            // HeaderDescription1
            // 
            this.HeaderDescription1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.HeaderDescription1.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HeaderDescription1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(11)))), ((int)(((byte)(46)))), ((int)(((byte)(183)))));
            this.HeaderDescription1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.HeaderDescription1.Location = new System.Drawing.Point(55, 80);
            this.HeaderDescription1.Name = "HeaderDescription1";
            this.HeaderDescription1.Size = new System.Drawing.Size(533, 20);
            this.HeaderDescription1.TabIndex = 15;
            // 
            // picHeaderRight
            // 
            this.picHeaderRight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.picHeaderRight.BackColor = System.Drawing.Color.Transparent;
            this.picHeaderRight.Image = global::Drarotro.Hesiod.UI.Properties.Resources.header_Right;
            this.picHeaderRight.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.picHeaderRight.Location = new System.Drawing.Point(137, 1);
            this.picHeaderRight.Margin = new System.Windows.Forms.Padding(0);
            this.picHeaderRight.Name = "picHeaderRight";
            this.picHeaderRight.Size = new System.Drawing.Size(461, 50);
            this.picHeaderRight.TabIndex = 19;
            this.picHeaderRight.TabStop = false;
            // 
            // picHeaderLeft
            // 
            this.picHeaderLeft.BackColor = System.Drawing.SystemColors.Control;
            this.picHeaderLeft.Image = global::Drarotro.Hesiod.UI.Properties.Resources.header_Left;
            this.picHeaderLeft.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.picHeaderLeft.Location = new System.Drawing.Point(1, 1);
            this.picHeaderLeft.Margin = new System.Windows.Forms.Padding(0);
            this.picHeaderLeft.Name = "picHeaderLeft";
            this.picHeaderLeft.Size = new System.Drawing.Size(201, 50);
            this.picHeaderLeft.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picHeaderLeft.TabIndex = 18;
            this.picHeaderLeft.TabStop = false;
            // 
            // picHeaderMiddle
            // 
            this.picHeaderMiddle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.picHeaderMiddle.BackColor = System.Drawing.Color.Transparent;
            this.picHeaderMiddle.Image = global::Drarotro.Hesiod.UI.Properties.Resources.header_Middle;
            this.picHeaderMiddle.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.picHeaderMiddle.Location = new System.Drawing.Point(1, 1);
            this.picHeaderMiddle.Margin = new System.Windows.Forms.Padding(0, 0, 50, 0);
            this.picHeaderMiddle.Name = "picHeaderMiddle";
            this.picHeaderMiddle.Size = new System.Drawing.Size(597, 50);
            this.picHeaderMiddle.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picHeaderMiddle.TabIndex = 17;
            this.picHeaderMiddle.TabStop = false;
            // 
            // HeaderImage1
            // 
            this.HeaderImage1.BackColor = System.Drawing.Color.Transparent;
            this.HeaderImage1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.HeaderImage1.Location = new System.Drawing.Point(16, 68);
            this.HeaderImage1.Name = "HeaderImage1";
            this.HeaderImage1.Size = new System.Drawing.Size(32, 32);
            this.HeaderImage1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.HeaderImage1.TabIndex = 16;
            this.HeaderImage1.TabStop = false;
            // 
            // HesiodPageHeader
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.picHeaderLeft);
            this.Controls.Add(this.picHeaderRight);
            this.Controls.Add(this.picHeaderMiddle);
            this.Controls.Add(this.HeaderImage1);
            this.Controls.Add(this.HeaderDescription1);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "HesiodPageHeader";
            this.Padding = new System.Windows.Forms.Padding(1);
            this.Size = new System.Drawing.Size(600, 110);
            ((System.ComponentModel.ISupportInitialize)(this.picHeaderRight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picHeaderLeft)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picHeaderMiddle)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.HeaderImage1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.PictureBox HeaderImage1;
        private System.Windows.Forms.Label HeaderDescription1;
        private System.Windows.Forms.PictureBox picHeaderMiddle;
        private System.Windows.Forms.PictureBox picHeaderLeft;
        private System.Windows.Forms.PictureBox picHeaderRight;
    }
}
