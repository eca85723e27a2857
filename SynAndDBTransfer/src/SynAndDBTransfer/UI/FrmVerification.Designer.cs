namespace SynAndDBTransfer.UI
{
    partial class FrmVerification
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.lbBranch = new System.Windows.Forms.Label();
            this.lbBranchName = new System.Windows.Forms.Label();
            this.lbOrgId = new System.Windows.Forms.Label();
            this.txtOrgId = new System.Windows.Forms.TextBox();
            this.lbBranchId = new System.Windows.Forms.Label();
            this.txtBranchId = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbBranch
            // 
            this.lbBranch.AutoSize = true;
            this.lbBranch.Location = new System.Drawing.Point(20, 20);
            this.lbBranch.Name = "lbBranch";
            this.lbBranch.Size = new System.Drawing.Size(53, 12);
            this.lbBranch.TabIndex = 0;
            this.lbBranch.Text = "分店名称";
            // 
            // lbBranchName
            // 
            this.lbBranchName.AutoSize = true;
            this.lbBranchName.Location = new System.Drawing.Point(110, 20);
            this.lbBranchName.Name = "lbBranchName";
            this.lbBranchName.Size = new System.Drawing.Size(11, 12);
            this.lbBranchName.TabIndex = 1;
            this.lbBranchName.Text = "";
            // 
            // lbOrgId
            // 
            this.lbOrgId.AutoSize = true;
            this.lbOrgId.Location = new System.Drawing.Point(20, 55);
            this.lbOrgId.Name = "lbOrgId";
            this.lbOrgId.Size = new System.Drawing.Size(53, 12);
            this.lbOrgId.TabIndex = 2;
            this.lbOrgId.Text = "机构编号";
            // 
            // txtOrgId
            // 
            this.txtOrgId.Location = new System.Drawing.Point(110, 51);
            this.txtOrgId.Name = "txtOrgId";
            this.txtOrgId.Size = new System.Drawing.Size(180, 21);
            this.txtOrgId.TabIndex = 3;
            // 
            // lbBranchId
            // 
            this.lbBranchId.AutoSize = true;
            this.lbBranchId.Location = new System.Drawing.Point(20, 90);
            this.lbBranchId.Name = "lbBranchId";
            this.lbBranchId.Size = new System.Drawing.Size(53, 12);
            this.lbBranchId.TabIndex = 4;
            this.lbBranchId.Text = "分店编号";
            // 
            // txtBranchId
            // 
            this.txtBranchId.Location = new System.Drawing.Point(110, 86);
            this.txtBranchId.Name = "txtBranchId";
            this.txtBranchId.Size = new System.Drawing.Size(180, 21);
            this.txtBranchId.TabIndex = 5;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(110, 125);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 28);
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "验证";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(215, 125);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 28);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // FrmVerification
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(320, 170);
            this.Controls.Add(this.lbBranch);
            this.Controls.Add(this.lbBranchName);
            this.Controls.Add(this.lbOrgId);
            this.Controls.Add(this.txtOrgId);
            this.Controls.Add(this.lbBranchId);
            this.Controls.Add(this.txtBranchId);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmVerification";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "分店验证";
            this.Load += new System.EventHandler(this.FrmVerification_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lbBranch;
        private System.Windows.Forms.Label lbBranchName;
        private System.Windows.Forms.Label lbOrgId;
        private System.Windows.Forms.TextBox txtOrgId;
        private System.Windows.Forms.Label lbBranchId;
        private System.Windows.Forms.TextBox txtBranchId;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
