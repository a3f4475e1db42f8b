namespace RalmeTra
{
    partial class MainForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.LblSteps = new System.Windows.Forms.Label();
            this.PbSteps = new System.Windows.Forms.ProgressBar();
            this.BtnClose = new System.Windows.Forms.Button();
            this.LblLicense = new System.Windows.Forms.Label();
            this.TbLicense = new System.Windows.Forms.TextBox();
            this.BtnInstall = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // LblSteps
            // 
            this.LblSteps.AutoSize = true;
            this.LblSteps.Location = new System.Drawing.Point(21, 81);
            this.LblSteps.Name = "LblSteps";
            this.LblSteps.Size = new System.Drawing.Size(58, 13);
            this.LblSteps.TabIndex = 13;
            this.LblSteps.Text = "Step name";
            // 
            // PbSteps
            // 
            this.PbSteps.Location = new System.Drawing.Point(21, 96);
            this.PbSteps.Name = "PbSteps";
            this.PbSteps.Size = new System.Drawing.Size(410, 23);
            this.PbSteps.TabIndex = 12;
            // 
            // BtnClose
            // 
            this.BtnClose.Location = new System.Drawing.Point(356, 41);
            this.BtnClose.Name = "BtnClose";
            this.BtnClose.Size = new System.Drawing.Size(75, 23);
            this.BtnClose.TabIndex = 11;
            this.BtnClose.Text = "Close";
            this.BtnClose.UseVisualStyleBackColor = true;
            this.BtnClose.Click += new System.EventHandler(this.BtnClose_Click);
            // 
            // LblLicense
            // 
            this.LblLicense.AutoSize = true;
            this.LblLicense.Location = new System.Drawing.Point(21, 18);
            this.LblLicense.Name = "LblLicense";
            this.LblLicense.Size = new System.Drawing.Size(47, 13);
            this.LblLicense.TabIndex = 10;
            this.LblLicense.Text = "License:";
            // 
            // TbLicense
            // 
            this.TbLicense.Location = new System.Drawing.Point(180, 15);
            this.TbLicense.Name = "TbLicense";
            this.TbLicense.Size = new System.Drawing.Size(251, 20);
            this.TbLicense.TabIndex = 8;
            this.TbLicense.TextChanged += new System.EventHandler(this.TbLicense_TextChanged);
            this.TbLicense.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TbLicense_KeyDown);
            // 
            // BtnInstall
            // 
            this.BtnInstall.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.BtnInstall.Enabled = false;
            this.BtnInstall.Location = new System.Drawing.Point(180, 41);
            this.BtnInstall.Name = "BtnInstall";
            this.BtnInstall.Size = new System.Drawing.Size(75, 23);
            this.BtnInstall.TabIndex = 9;
            this.BtnInstall.Text = "Install";
            this.BtnInstall.UseVisualStyleBackColor = true;
            this.BtnInstall.Click += new System.EventHandler(this.BtnInstall_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(452, 144);
            this.Controls.Add(this.LblSteps);
            this.Controls.Add(this.PbSteps);
            this.Controls.Add(this.BtnClose);
            this.Controls.Add(this.LblLicense);
            this.Controls.Add(this.TbLicense);
            this.Controls.Add(this.BtnInstall);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "DALNORENLiides installation";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label LblSteps;
        private System.Windows.Forms.ProgressBar PbSteps;
        private System.Windows.Forms.Button BtnClose;
        private System.Windows.Forms.Label LblLicense;
        private System.Windows.Forms.TextBox TbLicense;
        private System.Windows.Forms.Button BtnInstall;
    }
}
