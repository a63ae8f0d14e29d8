/*
 * Modal dialog that edits the mail server, administrator name and administrator email held in a
 * SourceWatchConfig. The constructor shows the config's current values. OK writes all three back
 * only when none is blank; otherwise it shows a message titled with ERROR_DIALOG_TITLE and the
 * dialog stays open. Cancel leaves the config untouched.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Fenrivia.UI;
using Fenrivia.SourceSafe;

namespace SourceWatchCfg
{
	public class SettingsDialog : System.Windows.Forms.Form
	{
		static private string ERROR_DIALOG_TITLE = "SourceWatch Options";

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox mailServerTextBox;
		private System.Windows.Forms.TextBox adminNameTextBox;
		private System.Windows.Forms.TextBox adminEmailTextBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private Fenrivia.SourceSafe.SourceWatchConfig config;
		private System.ComponentModel.Container components = null;

		public SettingsDialog(Fenrivia.SourceSafe.SourceWatchConfig config)
		{
			this.config = config;
			InitializeComponent();
			this.mailServerTextBox.Text = config.MailServer;
			this.adminNameTextBox.Text = config.AdminName;
			this.adminEmailTextBox.Text = config.AdminEmail;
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
			this.mailServerTextBox = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.adminNameTextBox = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.adminEmailTextBox = new System.Windows.Forms.TextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 16);
			this.label1.Name = "label1";
			this.label1.TabIndex = 0;
			this.label1.Text = "Mail Server:";
			// 
			// mailServerTextBox
			// 
			this.mailServerTextBox.Location = new System.Drawing.Point(136, 16);
			this.mailServerTextBox.Name = "mailServerTextBox";
			this.mailServerTextBox.Size = new System.Drawing.Size(224, 20);
			this.mailServerTextBox.TabIndex = 1;
			this.mailServerTextBox.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 48);
			this.label2.Name = "label2";
			this.label2.TabIndex = 2;
			this.label2.Text = "Administrator Name:";
			// 
			// adminNameTextBox
			// 
			this.adminNameTextBox.Location = new System.Drawing.Point(136, 48);
			this.adminNameTextBox.Name = "adminNameTextBox";
			this.adminNameTextBox.Size = new System.Drawing.Size(224, 20);
			this.adminNameTextBox.TabIndex = 3;
			this.adminNameTextBox.Text = "";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 80);
			this.label3.Name = "label3";
			this.label3.TabIndex = 4;
			this.label3.Text = "Administrator Email:";
			// 
			// adminEmailTextBox
			// 
			this.adminEmailTextBox.Location = new System.Drawing.Point(136, 80);
			this.adminEmailTextBox.Name = "adminEmailTextBox";
			this.adminEmailTextBox.Size = new System.Drawing.Size(224, 20);
			this.adminEmailTextBox.TabIndex = 5;
			this.adminEmailTextBox.Text = "";
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(104, 120);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 6;
			this.okButton.Text = "&OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(200, 120);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 7;
			this.cancelButton.Text = "&Cancel";
			// 
			// SettingsDialog
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(378, 159);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.cancelButton,
																		  this.okButton,
																		  this.adminEmailTextBox,
																		  this.label3,
																		  this.adminNameTextBox,
																		  this.label2,
																		  this.mailServerTextBox,
																		  this.label1});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SettingsDialog";
			this.Text = "Options";
			this.ResumeLayout(false);

		}
		#endregion

		private void okButton_Click(object sender, System.EventArgs e)
		{
			// The label order must match the text-box order, because validateFields pairs them by
			// index to word its message. For example, an empty adminNameTextBox gives "Please
			// enter the Administrator Name.".
			if(!EmailTemplateDialog.validateFields(this, ERROR_DIALOG_TITLE, new Label[] {label1, label2, label3},
				new TextBox[] {mailServerTextBox, adminNameTextBox, adminEmailTextBox}))
				return;

			this.config.MailServer = this.mailServerTextBox.Text;
			this.config.AdminName = this.adminNameTextBox.Text;
			this.config.AdminEmail = this.adminEmailTextBox.Text;
			this.DialogResult = DialogResult.OK;
		}
	}
}
