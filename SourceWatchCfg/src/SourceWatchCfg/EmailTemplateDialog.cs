/*
 * Modal editor for one notification template that belongs to a SourceWatchConfig. The constructor
 * copies the template's name, sender, subject and body into text boxes. OK writes them back into
 * that same template object, but only when no field is blank and no other template in the config
 * already uses the name. Cancel closes without touching the template. The static validateFields is
 * shared with the recipient and settings dialogs, which pass their own labels and text boxes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Fenrivia.UI;
using Fenrivia.SourceSafe;

namespace SourceWatchCfg
{
	public class EmailTemplateDialog : System.Windows.Forms.Form
	{
		static private string ERROR_DIALOG_TITLE = "Email Template Setup";

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox nameTextBox;
		private System.Windows.Forms.TextBox senderTextBox;
		private System.Windows.Forms.TextBox subjectTextBox;
		private System.Windows.Forms.TextBox bodyTextBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private Fenrivia.SourceSafe.SourceWatchConfig config;
		private Fenrivia.SourceSafe.JournalNotificationTemplate template;
		private System.ComponentModel.Container components = null;

		public EmailTemplateDialog(Fenrivia.SourceSafe.SourceWatchConfig config, Fenrivia.SourceSafe.JournalNotificationTemplate template)
		{
			this.config = config;
			this.template = template;
			InitializeComponent();
			this.nameTextBox.Text = template.Name;
			this.senderTextBox.Text = template.Sender;
			this.subjectTextBox.Text = template.Subject;
			this.bodyTextBox.Text = template.Body;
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
			this.nameTextBox = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.senderTextBox = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.subjectTextBox = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.bodyTextBox = new System.Windows.Forms.TextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 16);
			this.label1.Name = "label1";
			this.label1.TabIndex = 0;
			this.label1.Text = "Name:";
			// 
			// nameTextBox
			// 
			this.nameTextBox.Location = new System.Drawing.Point(120, 16);
			this.nameTextBox.Name = "nameTextBox";
			this.nameTextBox.Size = new System.Drawing.Size(352, 20);
			this.nameTextBox.TabIndex = 1;
			this.nameTextBox.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 48);
			this.label2.Name = "label2";
			this.label2.TabIndex = 2;
			this.label2.Text = "Sender:";
			// 
			// senderTextBox
			// 
			this.senderTextBox.Location = new System.Drawing.Point(120, 48);
			this.senderTextBox.Name = "senderTextBox";
			this.senderTextBox.Size = new System.Drawing.Size(352, 20);
			this.senderTextBox.TabIndex = 3;
			this.senderTextBox.Text = "";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 80);
			this.label3.Name = "label3";
			this.label3.TabIndex = 4;
			this.label3.Text = "Subject:";
			// 
			// subjectTextBox
			// 
			this.subjectTextBox.Location = new System.Drawing.Point(120, 80);
			this.subjectTextBox.Name = "subjectTextBox";
			this.subjectTextBox.Size = new System.Drawing.Size(352, 20);
			this.subjectTextBox.TabIndex = 5;
			this.subjectTextBox.Text = "";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(16, 112);
			this.label4.Name = "label4";
			this.label4.TabIndex = 6;
			this.label4.Text = "Body:";
			// 
			// bodyTextBox
			// 
			this.bodyTextBox.AcceptsReturn = true;
			this.bodyTextBox.Location = new System.Drawing.Point(120, 112);
			this.bodyTextBox.Multiline = true;
			this.bodyTextBox.Name = "bodyTextBox";
			this.bodyTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.bodyTextBox.Size = new System.Drawing.Size(352, 160);
			this.bodyTextBox.TabIndex = 7;
			this.bodyTextBox.Text = "";
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(120, 288);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 8;
			this.okButton.Text = "&OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(320, 288);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 9;
			this.cancelButton.Text = "&Cancel";
			// 
			// EmailTemplateDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(490, 327);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.cancelButton,
																		  this.okButton,
																		  this.bodyTextBox,
																		  this.label4,
																		  this.subjectTextBox,
																		  this.label3,
																		  this.senderTextBox,
																		  this.label2,
																		  this.nameTextBox,
																		  this.label1});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EmailTemplateDialog";
			this.Text = "Email Template";
			this.ResumeLayout(false);

		}
		#endregion

		private void okButton_Click(object sender, System.EventArgs e)
		{
			if(!this.validate())
				return;

			this.template.Name = this.nameTextBox.Text;
			this.template.Sender = this.senderTextBox.Text;
			this.template.Subject = this.subjectTextBox.Text;
			this.template.Body = this.bodyTextBox.Text;
			this.DialogResult = DialogResult.OK;
		}

		private bool validate()
		{
			if(!validateFields(this, ERROR_DIALOG_TITLE, new Label[] {label1, label2, label3, label4},
				new TextBox[] {nameTextBox, senderTextBox, subjectTextBox, bodyTextBox}))
				return false;

			foreach(JournalNotificationTemplate other in this.config.GetTemplates())
			{
				// The reference comparison lets a template keep its own name while it is edited.
				// The name match uses Equals, so it is exact and case-sensitive.
				if(other != this.template && other.Name.Equals(this.nameTextBox.Text))
				{
					Fenrivia.UI.WinMsgBox.MsgBox(this.Handle.ToInt32(),
						"There is already an email template named " + other.Name + ".  Please choose another name.",
						ERROR_DIALOG_TITLE,
						Fenrivia.UI.WinMsgBox.MB_OK);
					return false;
				}
			}

			return true;
		}

		// Refuses an empty field: SourceWatchConfig.Load cannot read an empty setting back.
		internal static bool validateFields(Form dialog, string title, Label[] labels, TextBox[] textBoxes)
		{
			// labels[i] must describe textBoxes[i], because the label text without its trailing
			// colon names the field: "Body:" gives "Please enter the Body.". Whitespace-only text
			// counts as empty, and only the first empty field is reported.
			for(int i = 0; i < textBoxes.Length; i++)
			{
				if(textBoxes[i].Text.Trim().Equals(""))
				{
					Fenrivia.UI.WinMsgBox.MsgBox(dialog.Handle.ToInt32(),
						"Please enter the " + labels[i].Text.TrimEnd(':') + ".",
						title,
						Fenrivia.UI.WinMsgBox.MB_OK);
					return false;
				}
			}
			return true;
		}
	}
}
