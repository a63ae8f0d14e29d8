/*
 * Modal dialog that edits one email address. The constructor shows the given address, with null
 * shown as empty. OK copies the text into the public EmailAddress field only if it is not blank.
 * Cancel returns DialogResult.Cancel and leaves EmailAddress at the constructor's value.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace SourceWatchCfg
{
	public class EmailRecipientDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox emailTextBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		public string EmailAddress;
		private System.ComponentModel.Container components = null;

		public EmailRecipientDialog(string emailAddress)
		{
			this.EmailAddress = emailAddress;
			InitializeComponent();
			this.emailTextBox.Text = (emailAddress == null ? "" : emailAddress);
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.emailTextBox = new System.Windows.Forms.TextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 16);
			this.label1.Name = "label1";
			this.label1.TabIndex = 0;
			this.label1.Text = "Email Address:";
			// 
			// emailTextBox
			// 
			this.emailTextBox.Location = new System.Drawing.Point(120, 16);
			this.emailTextBox.Name = "emailTextBox";
			this.emailTextBox.Size = new System.Drawing.Size(224, 20);
			this.emailTextBox.TabIndex = 1;
			this.emailTextBox.Text = "";
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(96, 56);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 2;
			this.okButton.Text = "&OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(192, 56);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "&Cancel";
			// 
			// EmailRecipientDialog
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(362, 95);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.cancelButton,
																		  this.okButton,
																		  this.emailTextBox,
																		  this.label1});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EmailRecipientDialog";
			this.Text = "Email Recipient";
			this.ResumeLayout(false);

		}
		#endregion

		private void okButton_Click(object sender, System.EventArgs e)
		{
			// Passing the form's own title makes a blank entry show "Please enter the Email
			// Address." under "Email Recipient". A refused entry leaves DialogResult unset, so the
			// dialog stays open.
			if(!EmailTemplateDialog.validateFields(this, this.Text, new Label[] {label1}, new TextBox[] {emailTextBox}))
				return;

			this.EmailAddress = this.emailTextBox.Text;
			this.DialogResult = DialogResult.OK;
		}
	}
}
