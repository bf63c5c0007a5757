using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Password_Reset
{
    public partial class Main
    {
        private IContainer components;

        internal GroupBox GroupBox1;
        internal Label lblSQLUsername;
        internal TextBox txtSQLUsername;
        internal TextBox txtSQLPassword;
        internal Label lblSQLPassword;
        internal GroupBox GroupBox2;
        internal Label Label1;
        internal TextBox txtConfirmPassword;
        internal Label lblConfirmPassword;
        internal TextBox txtNewPassword;
        internal Label lblNewPassword;
        internal Button btnApply;
        internal Button btnClose;
        internal TextBox txtSQLInstance;
        internal Label lblSQLInstance;

        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(Main));
            GroupBox1 = new GroupBox();
            txtSQLInstance = new TextBox();
            lblSQLInstance = new Label();
            txtSQLPassword = new TextBox();
            lblSQLPassword = new Label();
            txtSQLUsername = new TextBox();
            lblSQLUsername = new Label();
            GroupBox2 = new GroupBox();
            txtConfirmPassword = new TextBox();
            lblConfirmPassword = new Label();
            txtNewPassword = new TextBox();
            lblNewPassword = new Label();
            Label1 = new Label();
            btnApply = new Button();
            btnClose = new Button();
            GroupBox1.SuspendLayout();
            GroupBox2.SuspendLayout();
            SuspendLayout();
            //
            // GroupBox1
            //
            GroupBox1.Controls.Add(txtSQLInstance);
            GroupBox1.Controls.Add(lblSQLInstance);
            GroupBox1.Controls.Add(txtSQLPassword);
            GroupBox1.Controls.Add(lblSQLPassword);
            GroupBox1.Controls.Add(txtSQLUsername);
            GroupBox1.Controls.Add(lblSQLUsername);
            GroupBox1.Location = new Point(18, 18);
            GroupBox1.Margin = new Padding(4, 5, 4, 5);
            GroupBox1.Name = "GroupBox1";
            GroupBox1.Padding = new Padding(4, 5, 4, 5);
            GroupBox1.Size = new Size(390, 162);
            GroupBox1.TabIndex = 0;
            GroupBox1.TabStop = false;
            GroupBox1.Text = "SQL Authentication";
            //
            // txtSQLInstance
            //
            txtSQLInstance.Location = new Point(109, 29);
            txtSQLInstance.Margin = new Padding(4, 5, 4, 5);
            txtSQLInstance.Name = "txtSQLInstance";
            txtSQLInstance.Size = new Size(270, 26);
            txtSQLInstance.TabIndex = 1;
            txtSQLInstance.Text = "localhost\\AutodeskVault";
            //
            // lblSQLInstance
            //
            lblSQLInstance.AutoSize = true;
            lblSQLInstance.Location = new Point(11, 35);
            lblSQLInstance.Margin = new Padding(4, 0, 4, 0);
            lblSQLInstance.Name = "lblSQLInstance";
            lblSQLInstance.Size = new Size(75, 20);
            lblSQLInstance.TabIndex = 4;
            lblSQLInstance.Text = "Instance:";
            //
            // txtSQLPassword
            //
            txtSQLPassword.Location = new Point(108, 117);
            txtSQLPassword.Margin = new Padding(4, 5, 4, 5);
            txtSQLPassword.Name = "txtSQLPassword";
            txtSQLPassword.Size = new Size(270, 26);
            txtSQLPassword.TabIndex = 3;
            txtSQLPassword.UseSystemPasswordChar = true;
            //
            // lblSQLPassword
            //
            lblSQLPassword.AutoSize = true;
            lblSQLPassword.Location = new Point(10, 123);
            lblSQLPassword.Margin = new Padding(4, 0, 4, 0);
            lblSQLPassword.Name = "lblSQLPassword";
            lblSQLPassword.Size = new Size(82, 20);
            lblSQLPassword.TabIndex = 2;
            lblSQLPassword.Text = "Password:";
            //
            // txtSQLUsername
            //
            txtSQLUsername.Location = new Point(108, 74);
            txtSQLUsername.Margin = new Padding(4, 5, 4, 5);
            txtSQLUsername.Name = "txtSQLUsername";
            txtSQLUsername.Size = new Size(270, 26);
            txtSQLUsername.TabIndex = 2;
            //
            // lblSQLUsername
            //
            lblSQLUsername.AutoSize = true;
            lblSQLUsername.Location = new Point(10, 80);
            lblSQLUsername.Margin = new Padding(4, 0, 4, 0);
            lblSQLUsername.Name = "lblSQLUsername";
            lblSQLUsername.Size = new Size(87, 20);
            lblSQLUsername.TabIndex = 0;
            lblSQLUsername.Text = "Username:";
            //
            // GroupBox2
            //
            GroupBox2.Controls.Add(txtConfirmPassword);
            GroupBox2.Controls.Add(lblConfirmPassword);
            GroupBox2.Controls.Add(txtNewPassword);
            GroupBox2.Controls.Add(lblNewPassword);
            GroupBox2.Controls.Add(Label1);
            GroupBox2.Location = new Point(16, 202);
            GroupBox2.Margin = new Padding(4, 5, 4, 5);
            GroupBox2.Name = "GroupBox2";
            GroupBox2.Padding = new Padding(4, 5, 4, 5);
            GroupBox2.Size = new Size(388, 218);
            GroupBox2.TabIndex = 1;
            GroupBox2.TabStop = false;
            GroupBox2.Text = "Password Reset";
            //
            // txtConfirmPassword
            //
            txtConfirmPassword.Location = new Point(10, 163);
            txtConfirmPassword.Margin = new Padding(4, 5, 4, 5);
            txtConfirmPassword.Name = "txtConfirmPassword";
            txtConfirmPassword.Size = new Size(367, 26);
            txtConfirmPassword.TabIndex = 4;
            txtConfirmPassword.UseSystemPasswordChar = true;
            //
            // lblConfirmPassword
            //
            lblConfirmPassword.AutoSize = true;
            lblConfirmPassword.Location = new Point(10, 137);
            lblConfirmPassword.Margin = new Padding(4, 0, 4, 0);
            lblConfirmPassword.Name = "lblConfirmPassword";
            lblConfirmPassword.Size = new Size(141, 20);
            lblConfirmPassword.TabIndex = 3;
            lblConfirmPassword.Text = "Confirm Password:";
            //
            // txtNewPassword
            //
            txtNewPassword.Location = new Point(10, 95);
            txtNewPassword.Margin = new Padding(4, 5, 4, 5);
            txtNewPassword.Name = "txtNewPassword";
            txtNewPassword.Size = new Size(367, 26);
            txtNewPassword.TabIndex = 2;
            txtNewPassword.UseSystemPasswordChar = true;
            //
            // lblNewPassword
            //
            lblNewPassword.AutoSize = true;
            lblNewPassword.Location = new Point(9, 71);
            lblNewPassword.Margin = new Padding(4, 0, 4, 0);
            lblNewPassword.Name = "lblNewPassword";
            lblNewPassword.Size = new Size(117, 20);
            lblNewPassword.TabIndex = 1;
            lblNewPassword.Text = "New Password:";
            //
            // Label1
            //
            Label1.AutoSize = true;
            Label1.Location = new Point(3, 28);
            Label1.Margin = new Padding(4, 0, 4, 0);
            Label1.Name = "Label1";
            Label1.Size = new Size(377, 20);
            Label1.TabIndex = 0;
            Label1.Text = "Enter new password for the Administrator's account.";
            //
            // btnApply
            //
            btnApply.Location = new Point(34, 435);
            btnApply.Margin = new Padding(4, 5, 4, 5);
            btnApply.Name = "btnApply";
            btnApply.Size = new Size(112, 35);
            btnApply.TabIndex = 2;
            btnApply.Text = "Apply";
            btnApply.UseVisualStyleBackColor = true;
            btnApply.Click += btnApply_Click;
            //
            // btnClose
            //
            btnClose.DialogResult = DialogResult.OK;
            btnClose.Location = new Point(282, 435);
            btnClose.Margin = new Padding(4, 5, 4, 5);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(112, 35);
            btnClose.TabIndex = 3;
            btnClose.Text = "Close";
            btnClose.UseVisualStyleBackColor = true;
            btnClose.Click += btnClose_Click;
            //
            // Main
            //
            AutoScaleDimensions = new SizeF(9F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnClose;
            ClientSize = new Size(426, 494);
            Controls.Add(btnClose);
            Controls.Add(btnApply);
            Controls.Add(GroupBox2);
            Controls.Add(GroupBox1);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Margin = new Padding(4, 5, 4, 5);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Main";
            Text = "Vault Password Reset";
            GroupBox1.ResumeLayout(false);
            GroupBox1.PerformLayout();
            GroupBox2.ResumeLayout(false);
            GroupBox2.PerformLayout();
            ResumeLayout(false);
        }
    }
}
