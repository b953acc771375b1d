namespace PoKeysDevice_DLL
{
    partial class frmPEStatus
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
            if (disposing && (temp != null))
            {
                g.Dispose();
                temp.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.picPulses = new System.Windows.Forms.PictureBox();
            this.chkDraw = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.picPulses)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(44, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Position";
            // 
            // picPulses
            // 
            this.picPulses.Location = new System.Drawing.Point(15, 82);
            this.picPulses.Name = "picPulses";
            this.picPulses.Size = new System.Drawing.Size(674, 300);
            this.picPulses.TabIndex = 1;
            this.picPulses.TabStop = false;
            // 
            // chkDraw
            // 
            this.chkDraw.AutoSize = true;
            this.chkDraw.Location = new System.Drawing.Point(632, 59);
            this.chkDraw.Name = "chkDraw";
            this.chkDraw.Size = new System.Drawing.Size(51, 17);
            this.chkDraw.TabIndex = 2;
            this.chkDraw.Text = "Draw";
            this.chkDraw.UseVisualStyleBackColor = true;
            // 
            // frmPEStatus
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(695, 391);
            this.Controls.Add(this.chkDraw);
            this.Controls.Add(this.picPulses);
            this.Controls.Add(this.label1);
            this.Name = "frmPEStatus";
            this.Text = "Pulse engine status";
            this.Load += new System.EventHandler(this.frmPEStatus_Load);
            ((System.ComponentModel.ISupportInitialize)(this.picPulses)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox picPulses;
        private System.Windows.Forms.CheckBox chkDraw;
    }
}
