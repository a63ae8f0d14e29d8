/*
 * Edits the monitoring settings of one journal in a modal form: the path to a srcsafe.ini file,
 * the email recipients, a notification template, and which journal entry actions send a
 * notification. On Load the form fills the action checklist and the template list, then copies an
 * existing journal's values into the controls. OK validates the fields and writes them into the
 * existing journal, or into a new one stored in the public field. Checklist positions 0 to 12 map
 * to actions by the same fixed order on load and on save. A test button sends a sample email
 * through the configured mail server.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Fenrivia.UI;
using Fenrivia.SourceSafe;
using Fenrivia.Utility;
using System.IO;


namespace SourceWatchCfg
{
	public class JournalDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Caption for every validation and test-email message box shown by this form.
		/// </summary>
		static private string ERROR_DIALOG_TITLE = "SourceSafe Monitor Setup";

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button browseButton;
		private System.Windows.Forms.TextBox fileNameTextBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Button addButton;
		private System.Windows.Forms.Button deleteButton;
		/// <summary>
		/// Source of the mail server setting and of the templates, which are looked up by name from
		/// the combo box text.
		/// </summary>
		private Fenrivia.SourceSafe.SourceWatchConfig config;
		private System.Windows.Forms.ListBox emailListBox;
		private System.Windows.Forms.ComboBox emailTemplateComboBox;
		private System.Windows.Forms.Button testEmailButton;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.CheckedListBox notifyActionsCheckedListBox;
		/// <summary>
		/// Null when a new journal is being defined; okButton_Click then assigns a newly built
		/// journal here, so the caller can read it once the dialog closes.
		/// </summary>
		public Fenrivia.SourceSafe.Journal journal;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Fields are stored before InitializeComponent; the controls are filled later, in
		/// JournalDialog_Load.
		/// </summary>
		public JournalDialog(Fenrivia.SourceSafe.SourceWatchConfig config, Fenrivia.SourceSafe.Journal journal)
		{
			this.config = config;
			this.journal = journal;
			InitializeComponent();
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
			this.fileNameTextBox = new System.Windows.Forms.TextBox();
			this.browseButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.emailListBox = new System.Windows.Forms.ListBox();
			this.label4 = new System.Windows.Forms.Label();
			this.emailTemplateComboBox = new System.Windows.Forms.ComboBox();
			this.addButton = new System.Windows.Forms.Button();
			this.deleteButton = new System.Windows.Forms.Button();
			this.testEmailButton = new System.Windows.Forms.Button();
			this.label5 = new System.Windows.Forms.Label();
			this.notifyActionsCheckedListBox = new System.Windows.Forms.CheckedListBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 16);
			this.label1.Name = "label1";
			this.label1.TabIndex = 0;
			this.label1.Text = "Srcsafe.ini";
			// 
			// fileNameTextBox
			// 
			this.fileNameTextBox.Location = new System.Drawing.Point(120, 16);
			this.fileNameTextBox.Name = "fileNameTextBox";
			this.fileNameTextBox.Size = new System.Drawing.Size(272, 20);
			this.fileNameTextBox.TabIndex = 1;
			this.fileNameTextBox.Text = "";
			// 
			// browseButton
			// 
			this.browseButton.Location = new System.Drawing.Point(408, 16);
			this.browseButton.Name = "browseButton";
			this.browseButton.TabIndex = 2;
			this.browseButton.Text = "&Browse...";
			this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(64, 248);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 14;
			this.okButton.Text = "&OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(320, 248);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 15;
			this.cancelButton.Text = "&Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 48);
			this.label3.Name = "label3";
			this.label3.TabIndex = 5;
			this.label3.Text = "Email Recipients:";
			// 
			// emailListBox
			// 
			this.emailListBox.Location = new System.Drawing.Point(120, 48);
			this.emailListBox.Name = "emailListBox";
			this.emailListBox.Size = new System.Drawing.Size(192, 69);
			this.emailListBox.TabIndex = 6;
			this.emailListBox.SelectedIndexChanged += new System.EventHandler(this.emailListBox_SelectedIndexChanged);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(16, 128);
			this.label4.Name = "label4";
			this.label4.TabIndex = 9;
			this.label4.Text = "Email Template:";
			// 
			// emailTemplateComboBox
			// 
			this.emailTemplateComboBox.Location = new System.Drawing.Point(120, 128);
			this.emailTemplateComboBox.Name = "emailTemplateComboBox";
			this.emailTemplateComboBox.Size = new System.Drawing.Size(136, 21);
			this.emailTemplateComboBox.TabIndex = 10;
			// 
			// addButton
			// 
			this.addButton.Location = new System.Drawing.Point(320, 48);
			this.addButton.Name = "addButton";
			this.addButton.Size = new System.Drawing.Size(56, 23);
			this.addButton.TabIndex = 7;
			this.addButton.Text = "&Add...";
			this.addButton.Click += new System.EventHandler(this.addButton_Click);
			// 
			// deleteButton
			// 
			this.deleteButton.Location = new System.Drawing.Point(320, 88);
			this.deleteButton.Name = "deleteButton";
			this.deleteButton.Size = new System.Drawing.Size(56, 23);
			this.deleteButton.TabIndex = 8;
			this.deleteButton.Text = "&Delete";
			this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
			// 
			// testEmailButton
			// 
			this.testEmailButton.Location = new System.Drawing.Point(272, 128);
			this.testEmailButton.Name = "testEmailButton";
			this.testEmailButton.TabIndex = 11;
			this.testEmailButton.Text = "&Test Email";
			this.testEmailButton.Click += new System.EventHandler(this.testEmailButton_Click);
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(16, 160);
			this.label5.Name = "label5";
			this.label5.TabIndex = 12;
			this.label5.Text = "Notify Actions:";
			// 
			// notifyActionsCheckedListBox
			// 
			this.notifyActionsCheckedListBox.Location = new System.Drawing.Point(120, 160);
			this.notifyActionsCheckedListBox.Name = "notifyActionsCheckedListBox";
			this.notifyActionsCheckedListBox.Size = new System.Drawing.Size(160, 79);
			this.notifyActionsCheckedListBox.TabIndex = 13;
			this.notifyActionsCheckedListBox.SelectedIndexChanged += new System.EventHandler(this.notifyActionsCheckedListBox_SelectedIndexChanged);
			// 
			// JournalDialog
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(490, 287);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.notifyActionsCheckedListBox,
																		  this.label5,
																		  this.testEmailButton,
																		  this.deleteButton,
																		  this.addButton,
																		  this.emailTemplateComboBox,
																		  this.label4,
																		  this.emailListBox,
																		  this.label3,
																		  this.cancelButton,
																		  this.okButton,
																		  this.browseButton,
																		  this.fileNameTextBox,
																		  this.label1});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "JournalDialog";
			this.Text = "SourceSafe Monitor";
			this.Load += new System.EventHandler(this.JournalDialog_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void browseButton_Click(object sender, System.EventArgs e)
		{
			System.Windows.Forms.OpenFileDialog openDialog = new System.Windows.Forms.OpenFileDialog();
			// FilterIndex is 1-based, so 2 selects the "All files (*.*)" entry rather than the
			// *.log filter.
			openDialog.InitialDirectory = "c:\\" ;
			openDialog.Filter = "log files (*.log)|*.log|All files (*.*)|*.*";
			openDialog.FilterIndex = 2 ;
			openDialog.RestoreDirectory = true ;

			if(openDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// Only the path is taken here; validate checks that the file exists when OK is
				// pressed.
				this.fileNameTextBox.Text = openDialog.FileName;
			}
		}

		/// <summary>
		/// The button's DialogResult is already Cancel, so closing leaves the journal field
		/// unchanged.
		/// </summary>
		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void okButton_Click(object sender, System.EventArgs e)
		{
			// okButton carries DialogResult.OK, so resetting it to None is what keeps the form
			// open after a failed check.
			if(!this.validate())
			{
				this.DialogResult = DialogResult.None;
				return;
			}

			// The list items are copied into a new array before being passed on.
			string[] emailRecipients = new string[this.emailListBox.Items.Count];
			this.emailListBox.Items.CopyTo(emailRecipients, 0);
			// The template is looked up by the combo box text, so it matches only a name taken
			// from the config's templates.
			JournalNotificationTemplate template = this.config.GetTemplate(this.emailTemplateComboBox.Text);
			
			if(this.journal == null)
			{
				// A new journal is built only when none was passed in; -1 is passed as it stands.
				this.journal = new Journal(this.fileNameTextBox.Text, -1, emailRecipients, template);
			}
			else
			{
				// The existing journal is changed in place, so the caller's reference sees the
				// edits.
				this.journal.SrcsafeIniFileName = this.fileNameTextBox.Text;
				this.journal.SetEmailRecipients(emailRecipients);
				this.journal.SetEmailTemplate(template);
			}

			// Indices 0 to 12 must match the order in which JournalDialog_Load adds the actions;
			// reordering one list without the other would attach the wrong checkbox to each
			// action.
			this.journal.SetNotifyActions(Fenrivia.SourceSafe.JournalEntryAction.Copy, this.notifyActionsCheckedListBox.GetItemChecked(0));
			this.journal.SetNotifyActions(Fenrivia.SourceSafe.JournalEntryAction.Add, this.notifyActionsCheckedListBox.GetItemChecked(1));
			this.journal.SetNotifyActions(Fenrivia.SourceSafe.JournalEntryAction.Checkin, this.notifyActionsCheckedListBox.GetItemChecked(2));
			this.journal.SetNotifyActions(Fenrivia.SourceSafe.JournalEntryAction.Create, this.notifyActionsCheckedListBox.GetItemChecked(3));
			this.journal.SetNotifyActions(Fenrivia.SourceSafe.JournalEntryAction.Delete, this.notifyActionsCheckedListBox.GetItemChecked(4));
			this.journal.SetNotifyActions(Fenrivia.SourceSafe.JournalEntryAction.Rollback, this.notifyActionsCheckedListBox.GetItemChecked(5));
			this.journal.SetNotifyActions(Fenrivia.SourceSafe.JournalEntryAction.Destroy, this.notifyActionsCheckedListBox.GetItemChecked(6));
			this.journal.SetNotifyActions(Fenrivia.SourceSafe.JournalEntryAction.Move, this.notifyActionsCheckedListBox.GetItemChecked(7));
			this.journal.SetNotifyActions(Fenrivia.SourceSafe.JournalEntryAction.Label, this.notifyActionsCheckedListBox.GetItemChecked(8));
			this.journal.SetNotifyActions(Fenrivia.SourceSafe.JournalEntryAction.Recover, this.notifyActionsCheckedListBox.GetItemChecked(9));
			this.journal.SetNotifyActions(Fenrivia.SourceSafe.JournalEntryAction.Share, this.notifyActionsCheckedListBox.GetItemChecked(10));
			this.journal.SetNotifyActions(Fenrivia.SourceSafe.JournalEntryAction.Purge, this.notifyActionsCheckedListBox.GetItemChecked(11));
			this.journal.SetNotifyActions(Fenrivia.SourceSafe.JournalEntryAction.Rename, this.notifyActionsCheckedListBox.GetItemChecked(12));
			
			this.Close();
		}

		private void addButton_Click(object sender, System.EventArgs e)
		{
			// Null is passed to the recipient dialog for a new address; the address is added only
			// if that dialog returns OK.
			EmailRecipientDialog emailDialog = new EmailRecipientDialog(null);
			if(emailDialog.ShowDialog(this) == DialogResult.OK)
			{
				this.emailListBox.Items.Add(emailDialog.EmailAddress);
			}
			// The child dialog is disposed on both the OK and cancel paths.
			emailDialog.Dispose();
		}

		private void deleteButton_Click(object sender, System.EventArgs e)
		{
			// SelectedIndex is -1 when nothing is selected, so the click does nothing.
			if(this.emailListBox.SelectedIndex == -1)
				return;

			this.emailListBox.Items.RemoveAt(this.emailListBox.SelectedIndex);
		}

		private void JournalDialog_Load(object sender, System.EventArgs e)
		{
			// Items are added by enum name in a fixed order that okButton_Click and the
			// SetItemChecked calls below depend on by position.
			this.notifyActionsCheckedListBox.Items.Add(Fenrivia.SourceSafe.JournalEntryAction.Copy.ToString());
			this.notifyActionsCheckedListBox.Items.Add(Fenrivia.SourceSafe.JournalEntryAction.Add.ToString());
			this.notifyActionsCheckedListBox.Items.Add(Fenrivia.SourceSafe.JournalEntryAction.Checkin.ToString());
			this.notifyActionsCheckedListBox.Items.Add(Fenrivia.SourceSafe.JournalEntryAction.Create.ToString());
			this.notifyActionsCheckedListBox.Items.Add(Fenrivia.SourceSafe.JournalEntryAction.Delete.ToString());
			this.notifyActionsCheckedListBox.Items.Add(Fenrivia.SourceSafe.JournalEntryAction.Rollback.ToString());
			this.notifyActionsCheckedListBox.Items.Add(Fenrivia.SourceSafe.JournalEntryAction.Destroy.ToString());
			this.notifyActionsCheckedListBox.Items.Add(Fenrivia.SourceSafe.JournalEntryAction.Move.ToString());
			this.notifyActionsCheckedListBox.Items.Add(Fenrivia.SourceSafe.JournalEntryAction.Label.ToString());
			this.notifyActionsCheckedListBox.Items.Add(Fenrivia.SourceSafe.JournalEntryAction.Recover.ToString());
			this.notifyActionsCheckedListBox.Items.Add(Fenrivia.SourceSafe.JournalEntryAction.Share.ToString());
			this.notifyActionsCheckedListBox.Items.Add(Fenrivia.SourceSafe.JournalEntryAction.Purge.ToString());
			this.notifyActionsCheckedListBox.Items.Add(Fenrivia.SourceSafe.JournalEntryAction.Rename.ToString());

			// Every action starts checked, which is what a new journal gets when the list is left
			// untouched.
			for(int i = 0; i < this.notifyActionsCheckedListBox.Items.Count; i++)
			{
				this.notifyActionsCheckedListBox.SetItemChecked(i, true);
			}

			IEnumerator templates = this.config.GetTemplates().GetEnumerator();
			while(templates.MoveNext())
			{
				JournalNotificationTemplate template = (JournalNotificationTemplate) templates.Current;
				this.emailTemplateComboBox.Items.Add(template.Name);
			}
			
			// Selects the first template as a default; an existing journal's template may replace
			// it below.
			if(this.emailTemplateComboBox.SelectedIndex == -1)
				this.emailTemplateComboBox.SelectedIndex = 0;

			// A new journal has no values to load, so the form keeps these defaults.
			if(this.journal == null)
				return;

			this.fileNameTextBox.Text = this.journal.SrcsafeIniFileName;

			string[] emailRecipients = this.journal.GetEmailRecipients();
			foreach(string emailRecipient in emailRecipients)
			{
				this.emailListBox.Items.Add(emailRecipient);
			}

			// The templates are walked a second time to find the one whose name equals the
			// journal's template name. If none matches, or the journal has no template, the
			// default from above stays selected.
			templates = this.config.GetTemplates().GetEnumerator();
			while(templates.MoveNext())
			{
				JournalNotificationTemplate template = (JournalNotificationTemplate) templates.Current;
				if(this.journal.GetEmailTemplate() != null && template.Name.Equals(this.journal.GetEmailTemplate().Name))
				{
					this.emailTemplateComboBox.SelectedItem = template.Name;
				}
			}

			// Overwrites the all-checked defaults with the journal's saved choices, using the same
			// index order as the load and save code.
			this.notifyActionsCheckedListBox.SetItemChecked(0, this.journal.HasNotifyActions(Fenrivia.SourceSafe.JournalEntryAction.Copy));
			this.notifyActionsCheckedListBox.SetItemChecked(1, this.journal.HasNotifyActions(Fenrivia.SourceSafe.JournalEntryAction.Add));
			this.notifyActionsCheckedListBox.SetItemChecked(2, this.journal.HasNotifyActions(Fenrivia.SourceSafe.JournalEntryAction.Checkin));
			this.notifyActionsCheckedListBox.SetItemChecked(3, this.journal.HasNotifyActions(Fenrivia.SourceSafe.JournalEntryAction.Create));
			this.notifyActionsCheckedListBox.SetItemChecked(4, this.journal.HasNotifyActions(Fenrivia.SourceSafe.JournalEntryAction.Delete));
			this.notifyActionsCheckedListBox.SetItemChecked(5, this.journal.HasNotifyActions(Fenrivia.SourceSafe.JournalEntryAction.Rollback));
			this.notifyActionsCheckedListBox.SetItemChecked(6, this.journal.HasNotifyActions(Fenrivia.SourceSafe.JournalEntryAction.Destroy));
			this.notifyActionsCheckedListBox.SetItemChecked(7, this.journal.HasNotifyActions(Fenrivia.SourceSafe.JournalEntryAction.Move));
			this.notifyActionsCheckedListBox.SetItemChecked(8, this.journal.HasNotifyActions(Fenrivia.SourceSafe.JournalEntryAction.Label));
			this.notifyActionsCheckedListBox.SetItemChecked(9, this.journal.HasNotifyActions(Fenrivia.SourceSafe.JournalEntryAction.Recover));
			this.notifyActionsCheckedListBox.SetItemChecked(10, this.journal.HasNotifyActions(Fenrivia.SourceSafe.JournalEntryAction.Share));
			this.notifyActionsCheckedListBox.SetItemChecked(11, this.journal.HasNotifyActions(Fenrivia.SourceSafe.JournalEntryAction.Purge));
			this.notifyActionsCheckedListBox.SetItemChecked(12, this.journal.HasNotifyActions(Fenrivia.SourceSafe.JournalEntryAction.Rename));

			// Sets the Delete button's state to match the email list selection once the list has
			// been filled.
			this.updateButtons();
		}

		private void updateButtons()
		{
			// Delete is enabled only while a recipient is selected.
			this.deleteButton.Enabled = !(this.emailListBox.SelectedIndex == -1);
		}

		private void emailListBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.updateButtons();
		}

		/// <summary>
		/// Returns true only when every check below passes, in this order: a path is entered, the
		/// file exists, it names an existing journal file, and at least one recipient is listed,
		/// each containing "@". Each failure shows a message and stops at the first problem.
		/// </summary>
		private bool validate()
		{
			string fileName = this.fileNameTextBox.Text;

			if(fileName.Equals(""))
			{
				Fenrivia.UI.WinMsgBox.MsgBox(this.Handle.ToInt32(),
					"Please enter a valid path and file name to a srcsafe.ini.",
					ERROR_DIALOG_TITLE,
                    Fenrivia.UI.WinMsgBox.MB_OK);
				return false;
			}

			// A FileInfo for a missing file does not throw; Exists reports false, which is caught
			// here.
			FileInfo finfo = new FileInfo(fileName);

			if(!finfo.Exists)
			{
				Fenrivia.UI.WinMsgBox.MsgBox(this.Handle.ToInt32(),
					"The file " + fileName + " does not exist",
					ERROR_DIALOG_TITLE,
                    Fenrivia.UI.WinMsgBox.MB_OK);
				return false;
			}

			// Reads the Journal_File entry from the chosen ini file. A missing entry, or a path
			// that does not exist on disk, is treated as journaling being turned off.
			IniFileReader reader = new IniFileReader(fileName);
			string journalFile = reader.GetValue("Journal_File", null);
			if(journalFile == null || !new FileInfo(journalFile).Exists)
			{
				Fenrivia.UI.WinMsgBox.MsgBox(this.Handle.ToInt32(),
					"You must turn on SourceSafe journaling before you can setup SourceWatch.  Please refer to the documentation for further details.",
                    ERROR_DIALOG_TITLE,
					Fenrivia.UI.WinMsgBox.MB_OK);
				return false;
			}

			if(this.emailListBox.Items.Count == 0)
			{
				Fenrivia.UI.WinMsgBox.MsgBox(this.Handle.ToInt32(),
					"Please specify at least one recipient for your SourceWatch email notifications.",
					ERROR_DIALOG_TITLE,
					Fenrivia.UI.WinMsgBox.MB_OK);
				return false;
			}

			// The only address check is that "@" is present, so "a@" passes while "abc" fails.
			foreach(string email in this.emailListBox.Items)
			{
				int atIndex = email.IndexOf("@");

				if(atIndex == -1)
				{
					Fenrivia.UI.WinMsgBox.MsgBox(this.Handle.ToInt32(),
						"The email address " + email + " is not valid.  Please delete and re-add the correct email address.",
						ERROR_DIALOG_TITLE,
                        Fenrivia.UI.WinMsgBox.MB_OK);
					return false;
				}
			}

			return true;
		}

		private void testEmailButton_Click(object sender, System.EventArgs e)
		{
			try
			{
			    // Builds a sample entry group, so the template can be tried without a real journal
			    // event.
			    JournalEntryGroup entries = JournalEntryGroup.GetTestInstance();				//create a fake journal entry
			    string mailServer = this.config.MailServer;
			    string[] recipients = new string[this.emailListBox.Items.Count];
			    this.emailListBox.Items.CopyTo(recipients, 0);
			    JournalNotificationTemplate template = this.config.GetTemplate(this.emailTemplateComboBox.Text);

			    // Any exception while building or sending the email is caught below and shown as
			    // one generic message; nothing is rethrown.
			    template.SendEmail(mailServer, recipients, entries);
			}
			catch(Exception)
			{
				Fenrivia.UI.WinMsgBox.MsgBox(this.Handle.ToInt32(),
					"An error occured sending the test email.  Please correct your settings and try again.",
                    ERROR_DIALOG_TITLE,
					Fenrivia.UI.WinMsgBox.MB_OK);
			}
		}

		/// <summary>
		/// Flips the checked state of whichever item becomes selected, so each new selection in the
		/// list also toggles that action.
		/// </summary>
		private void notifyActionsCheckedListBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			int selectedIndex = this.notifyActionsCheckedListBox.SelectedIndex;
			// SelectedIndex is -1 when the selection is cleared; there is no item to toggle then.
			if(selectedIndex == -1)
			{
				return;
			}

			bool currentState = this.notifyActionsCheckedListBox.GetItemChecked(selectedIndex);
			this.notifyActionsCheckedListBox.SetItemChecked(selectedIndex, !currentState);
		}
	}
}
