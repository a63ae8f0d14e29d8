/*
 * Edits the SourceWatch configuration in a Windows Forms window and controls the SourceWatch
 * Windows service. On load the form reads the config file, fills the journal and template list
 * boxes from arrays fetched from the config, and selects the polling interval. The add, edit and
 * delete handlers change the config object, rebuild the affected list and set a shared dirty flag.
 * Save clears that flag, and the Closing handler checks it before offering to save. The Service
 * menu items are enabled from the service's current status each time the menu opens.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Fenrivia.SourceSafe;
using Fenrivia.UI;

namespace SourceWatchCfg
{
	public class SourceWatchApp : System.Windows.Forms.Form
	{
		/// <summary>
		/// Relative name handed to SourceWatchConfig; Load runs only after the working directory
		/// has been switched to the config's DefaultDir.
		/// </summary>
		static private string CONFIG_FILE_NAME = "sourcewatch.xml";

		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button deleteButton;
		private System.Windows.Forms.Button editButton;
		private System.Windows.Forms.Button addButton;
		private System.Windows.Forms.Button deleteFormatButton;
		private System.Windows.Forms.Button editFormatButton;
		private System.Windows.Forms.Button addFormatButton;
		private System.Windows.Forms.TabPage emailPage;
		/// <summary>
		/// Created in the Load handler, so every handler that touches it relies on the form having
		/// loaded first.
		/// </summary>
		private SourceWatchConfig Config;
		
		private System.Windows.Forms.ListBox journalsListBox;
		private System.Windows.Forms.ListBox templateListBox;
		/// <summary>
		/// Snapshot from Config.GetJournals, index-aligned with the journalsListBox items;
		/// displayJournals refreshes both together, so a list box index can be used directly into
		/// this array.
		/// </summary>
		private Journal[] Journals;
		private System.Windows.Forms.ComboBox intervalComboBox;
		
		/// <summary>
		/// Same pairing with templateListBox, refreshed together by displayTemplates.
		/// </summary>
		private JournalNotificationTemplate[] Templates;
		private System.Windows.Forms.MenuItem fileMenuItem;
		private System.Windows.Forms.MenuItem saveMenuItem;
		private System.Windows.Forms.MenuItem fileSeparatorMenuItem;
		private System.Windows.Forms.MenuItem exitMenuItem;
		private System.Windows.Forms.MenuItem helpMenuItem;
		private System.Windows.Forms.MenuItem aboutMenuItem;
		private System.Windows.Forms.MainMenu menu;
		private System.Windows.Forms.MenuItem startServiceMenuItem;
		private System.Windows.Forms.MenuItem stopServiceMenuItem;
		private System.Windows.Forms.MenuItem serviceMenuItem;
		private System.Windows.Forms.MenuItem serviceSeparatorMenuItem;
		private System.Windows.Forms.MenuItem pauseServiceMenuItem;
		private System.Windows.Forms.MenuItem resumeServiceMenuItem;
		private System.Windows.Forms.MenuItem toolsMenuItem;
		private System.Windows.Forms.MenuItem optionsMenuItem;
		private System.Windows.Forms.TabPage journalPage;
		/// <summary>
		/// Dirty flag: set by every edit handler and by the interval box, cleared after load and
		/// after Save, and read when the form closes.
		/// </summary>
		private bool hasChanged;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SourceWatchApp()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.Closing += new CancelEventHandler(this.sourceWatchApp_Closing);
			// Refreshing on Popup keeps Start, Stop, Pause and Resume in step with the service
			// state each time the menu opens, besides the Click hook set in InitializeComponent.
			serviceMenuItem.Popup += new System.EventHandler(this.serviceMenuItem_Click);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SourceWatchApp));
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.journalPage = new System.Windows.Forms.TabPage();
			this.journalsListBox = new System.Windows.Forms.ListBox();
			this.intervalComboBox = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.deleteButton = new System.Windows.Forms.Button();
			this.editButton = new System.Windows.Forms.Button();
			this.addButton = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.emailPage = new System.Windows.Forms.TabPage();
			this.templateListBox = new System.Windows.Forms.ListBox();
			this.deleteFormatButton = new System.Windows.Forms.Button();
			this.editFormatButton = new System.Windows.Forms.Button();
			this.addFormatButton = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.fileMenuItem = new System.Windows.Forms.MenuItem();
			this.saveMenuItem = new System.Windows.Forms.MenuItem();
			this.fileSeparatorMenuItem = new System.Windows.Forms.MenuItem();
			this.exitMenuItem = new System.Windows.Forms.MenuItem();
			this.helpMenuItem = new System.Windows.Forms.MenuItem();
			this.aboutMenuItem = new System.Windows.Forms.MenuItem();
			this.menu = new System.Windows.Forms.MainMenu();
			this.serviceMenuItem = new System.Windows.Forms.MenuItem();
			this.startServiceMenuItem = new System.Windows.Forms.MenuItem();
			this.stopServiceMenuItem = new System.Windows.Forms.MenuItem();
			this.serviceSeparatorMenuItem = new System.Windows.Forms.MenuItem();
			this.pauseServiceMenuItem = new System.Windows.Forms.MenuItem();
			this.resumeServiceMenuItem = new System.Windows.Forms.MenuItem();
			this.toolsMenuItem = new System.Windows.Forms.MenuItem();
			this.optionsMenuItem = new System.Windows.Forms.MenuItem();
			this.tabControl1.SuspendLayout();
			this.journalPage.SuspendLayout();
			this.emailPage.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.AddRange(new System.Windows.Forms.Control[] {
																				  this.journalPage,
																				  this.emailPage});
			this.tabControl1.Location = new System.Drawing.Point(8, 8);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(552, 312);
			this.tabControl1.TabIndex = 0;
			// 
			// journalPage
			// 
			this.journalPage.Controls.AddRange(new System.Windows.Forms.Control[] {
																					  this.journalsListBox,
																					  this.intervalComboBox,
																					  this.label2,
																					  this.deleteButton,
																					  this.editButton,
																					  this.addButton,
																					  this.label1});
			this.journalPage.Location = new System.Drawing.Point(4, 22);
			this.journalPage.Name = "journalPage";
			this.journalPage.Size = new System.Drawing.Size(544, 286);
			this.journalPage.TabIndex = 0;
			this.journalPage.Text = "SourceSafe Monitor";
			// 
			// journalsListBox
			// 
			this.journalsListBox.Location = new System.Drawing.Point(8, 40);
			this.journalsListBox.Name = "journalsListBox";
			this.journalsListBox.Size = new System.Drawing.Size(336, 121);
			this.journalsListBox.TabIndex = 1;
			this.journalsListBox.SelectedIndexChanged += new System.EventHandler(this.journalsListBox_SelectedIndexChanged);
			// 
			// intervalComboBox
			// 
			this.intervalComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.intervalComboBox.Items.AddRange(new object[] {
																  "1 minute",
																  "2 minutes",
																  "3 minutes",
																  "4 minutes",
																  "5 minutes"});
			this.intervalComboBox.Location = new System.Drawing.Point(152, 184);
			this.intervalComboBox.Name = "intervalComboBox";
			this.intervalComboBox.Size = new System.Drawing.Size(80, 21);
			this.intervalComboBox.TabIndex = 6;
			this.intervalComboBox.SelectedIndexChanged += new System.EventHandler(this.intervalComboBox_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 184);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(136, 23);
			this.label2.TabIndex = 5;
			this.label2.Text = "Check for changes every";
			// 
			// deleteButton
			// 
			this.deleteButton.Location = new System.Drawing.Point(368, 128);
			this.deleteButton.Name = "deleteButton";
			this.deleteButton.TabIndex = 4;
			this.deleteButton.Text = "&Delete";
			this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
			// 
			// editButton
			// 
			this.editButton.Location = new System.Drawing.Point(368, 88);
			this.editButton.Name = "editButton";
			this.editButton.TabIndex = 3;
			this.editButton.Text = "&Edit...";
			this.editButton.Click += new System.EventHandler(this.editButton_Click);
			// 
			// addButton
			// 
			this.addButton.Location = new System.Drawing.Point(368, 48);
			this.addButton.Name = "addButton";
			this.addButton.TabIndex = 2;
			this.addButton.Text = "&Add...";
			this.addButton.Click += new System.EventHandler(this.addButton_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(144, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "SourceSafe Monitors:";
			// 
			// emailPage
			// 
			this.emailPage.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.templateListBox,
																					this.deleteFormatButton,
																					this.editFormatButton,
																					this.addFormatButton,
																					this.label3});
			this.emailPage.Location = new System.Drawing.Point(4, 22);
			this.emailPage.Name = "emailPage";
			this.emailPage.Size = new System.Drawing.Size(544, 286);
			this.emailPage.TabIndex = 1;
			this.emailPage.Text = "Email Template";
			// 
			// templateListBox
			// 
			this.templateListBox.Location = new System.Drawing.Point(8, 40);
			this.templateListBox.Name = "templateListBox";
			this.templateListBox.Size = new System.Drawing.Size(344, 121);
			this.templateListBox.TabIndex = 1;
			this.templateListBox.SelectedIndexChanged += new System.EventHandler(this.templateListBox_SelectedIndexChanged);
			// 
			// deleteFormatButton
			// 
			this.deleteFormatButton.Location = new System.Drawing.Point(376, 120);
			this.deleteFormatButton.Name = "deleteFormatButton";
			this.deleteFormatButton.TabIndex = 4;
			this.deleteFormatButton.Text = "Delete";
			this.deleteFormatButton.Click += new System.EventHandler(this.deleteFormatButton_Click);
			// 
			// editFormatButton
			// 
			this.editFormatButton.Location = new System.Drawing.Point(376, 80);
			this.editFormatButton.Name = "editFormatButton";
			this.editFormatButton.TabIndex = 3;
			this.editFormatButton.Text = "Edit...";
			this.editFormatButton.Click += new System.EventHandler(this.editFormatButton_Click);
			// 
			// addFormatButton
			// 
			this.addFormatButton.Location = new System.Drawing.Point(376, 40);
			this.addFormatButton.Name = "addFormatButton";
			this.addFormatButton.TabIndex = 2;
			this.addFormatButton.Text = "Add...";
			this.addFormatButton.Click += new System.EventHandler(this.addFormatButton_Click);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 16);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(96, 16);
			this.label3.TabIndex = 0;
			this.label3.Text = "Email Templates:";
			// 
			// fileMenuItem
			// 
			this.fileMenuItem.Index = 0;
			this.fileMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.saveMenuItem,
																						 this.fileSeparatorMenuItem,
																						 this.exitMenuItem});
			this.fileMenuItem.Text = "&File";
			// 
			// saveMenuItem
			// 
			this.saveMenuItem.Index = 0;
			this.saveMenuItem.Text = "&Save";
			this.saveMenuItem.Click += new System.EventHandler(this.saveMenuItem_Click);
			// 
			// fileSeparatorMenuItem
			// 
			this.fileSeparatorMenuItem.Index = 1;
			this.fileSeparatorMenuItem.Text = "-";
			// 
			// exitMenuItem
			// 
			this.exitMenuItem.Index = 2;
			this.exitMenuItem.Text = "E&xit";
			this.exitMenuItem.Click += new System.EventHandler(this.exitMenuItem_Click);
			// 
			// helpMenuItem
			// 
			this.helpMenuItem.Index = 3;
			this.helpMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.aboutMenuItem});
			this.helpMenuItem.Text = "&Help";
			// 
			// aboutMenuItem
			// 
			this.aboutMenuItem.Index = 0;
			this.aboutMenuItem.Text = "&About";
			this.aboutMenuItem.Click += new System.EventHandler(this.aboutMenuItem_Click);
			// 
			// menu
			// 
			this.menu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				 this.fileMenuItem,
																				 this.serviceMenuItem,
																				 this.toolsMenuItem,
																				 this.helpMenuItem});
			// 
			// serviceMenuItem
			// 
			this.serviceMenuItem.Index = 1;
			this.serviceMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							 this.startServiceMenuItem,
																							 this.stopServiceMenuItem,
																							 this.serviceSeparatorMenuItem,
																							 this.pauseServiceMenuItem,
																							 this.resumeServiceMenuItem});
			this.serviceMenuItem.Text = "&Service";
			this.serviceMenuItem.Click += new System.EventHandler(this.serviceMenuItem_Click);
			// 
			// startServiceMenuItem
			// 
			this.startServiceMenuItem.Index = 0;
			this.startServiceMenuItem.Text = "St&art";
			this.startServiceMenuItem.Click += new System.EventHandler(this.startServiceMenuItem_Click);
			// 
			// stopServiceMenuItem
			// 
			this.stopServiceMenuItem.Index = 1;
			this.stopServiceMenuItem.Text = "St&op";
			this.stopServiceMenuItem.Click += new System.EventHandler(this.stopServiceMenuItem_Click);
			// 
			// serviceSeparatorMenuItem
			// 
			this.serviceSeparatorMenuItem.Index = 2;
			this.serviceSeparatorMenuItem.Text = "-";
			// 
			// pauseServiceMenuItem
			// 
			this.pauseServiceMenuItem.Index = 3;
			this.pauseServiceMenuItem.Text = "&Pause";
			this.pauseServiceMenuItem.Click += new System.EventHandler(this.pauseMenuItem_Click);
			// 
			// resumeServiceMenuItem
			// 
			this.resumeServiceMenuItem.Index = 4;
			this.resumeServiceMenuItem.Text = "&Resume";
			this.resumeServiceMenuItem.Click += new System.EventHandler(this.resumeMenuItem_Click);
			// 
			// toolsMenuItem
			// 
			this.toolsMenuItem.Index = 2;
			this.toolsMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						  this.optionsMenuItem});
			this.toolsMenuItem.Text = "&Tools";
			// 
			// optionsMenuItem
			// 
			this.optionsMenuItem.Index = 0;
			this.optionsMenuItem.Text = "&Options";
			this.optionsMenuItem.Click += new System.EventHandler(this.optionsMenuItem_Click);
			// 
			// SourceWatchApp
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(480, 261);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.tabControl1});
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.menu;
			this.Name = "SourceWatchApp";
			this.Text = "SourceWatch 1.0";
			this.Load += new System.EventHandler(this.SourceWatchApp_Load);
			this.tabControl1.ResumeLayout(false);
			this.journalPage.ResumeLayout(false);
			this.emailPage.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Runs the message loop until the main form closes.
			Application.Run(new SourceWatchApp());
		}

		private void addButton_Click(object sender, System.EventArgs e)
		{
			// Under the Free license this count check caps the list at one entry; a second Add
			// shows the restriction message and returns before any dialog opens.
			if ((Config.License == SourceWatchLicense.Free) && (journalsListBox.Items.Count > 0)) {
				WinMsgBox.MsgBox(this.Handle.ToInt32(), "The SourceWatch Free version is restricted to a single database.  If you'd like the Professional version, please contact Brightfield Labs at www.brightfieldlabs.example.", "Free Version Restriction", 4);
				return;
			}

			// The dialog gets null instead of an existing journal; the result is read from its
			// journal field and added only on OK, so Cancel leaves Config untouched.
			JournalDialog dlg = new JournalDialog(Config, null);
			if (dlg.ShowDialog(this) == DialogResult.OK) {
				Journal journal = dlg.journal;
				Config.AddJournal(journal);
				displayJournals();
				hasChanged = true;
			}
			dlg.Dispose();	
		}
		private void editButton_Click(object sender, System.EventArgs e)
		{
			// Only reachable with a selection, since updateButtons disables Edit while
			// SelectedIndex is -1. No Config method is called after OK; the list is just rebuilt
			// from Config.
			Journal journal = Journals[journalsListBox.SelectedIndex];
			JournalDialog dlg = new JournalDialog(Config, journal);
			if (dlg.ShowDialog(this) == DialogResult.OK) {
				displayJournals();
				hasChanged = true;
			}
			dlg.Dispose();				
		}

		private void addFormatButton_Click(object sender, System.EventArgs e)
		{
			if ((Config.License == SourceWatchLicense.Free) && (templateListBox.Items.Count > 0)) {
				WinMsgBox.MsgBox(this.Handle.ToInt32(), "The SourceWatch Free version is restricted to a single email template.  If you'd like the Professional version, please contact Brightfield Labs at www.brightfieldlabs.example.", "Free Version Restriction", 4);
				return;
			}

			// The empty template exists before the dialog opens so the dialog has an object to
			// fill; it joins Config only if the dialog returns OK.
			JournalNotificationTemplate template = new JournalNotificationTemplate(this.Config.TemplateMgr, "", "", "", "");
			EmailTemplateDialog dlg = new EmailTemplateDialog(Config, template);
			if (dlg.ShowDialog(this) == DialogResult.OK) {
				Config.AddTemplate(template);
				displayTemplates();
				hasChanged = true;	
			}
			dlg.Dispose();	
		}

		private void editFormatButton_Click(object sender, System.EventArgs e)
		{
			JournalNotificationTemplate template = Templates[templateListBox.SelectedIndex];
			EmailTemplateDialog dlg = new EmailTemplateDialog(Config, template);
			if (dlg.ShowDialog(this) == DialogResult.OK) {
				displayTemplates();
				hasChanged = true;
			}
			dlg.Dispose();	
		}

		private void deleteFormatButton_Click(object sender, System.EventArgs e)
		{
			// Delete is enabled only with a selection, and the rebuild afterwards realigns
			// Templates with the list box.
			JournalNotificationTemplate template = Templates[templateListBox.SelectedIndex];
			Config.RemoveTemplate(template);
			displayTemplates();
			hasChanged = true;
		}

		private void SourceWatchApp_Load(object sender, System.EventArgs e)
		{
			// Order matters: the config object supplies DefaultDir before Load reads the file, and
			// the directory change affects every later relative path in the process.
			Config = new SourceWatchConfig(CONFIG_FILE_NAME);
			System.Environment.CurrentDirectory = Config.DefaultDir;
			Config.Load();
			
			// Interval is kept in seconds and divided with integer division: 180 gives 3 and index
			// 2, 90 gives 1. Any other result, such as 0 or 10, falls to the default and shows 5
			// minutes. Setting the index fires intervalComboBox_SelectedIndexChanged, which then
			// writes 300 back into Config.Interval.
			int minutes = Config.Interval / 60;
			switch (minutes) {
			case 1:
				intervalComboBox.SelectedIndex = 0;
				break;
			case 2:
				intervalComboBox.SelectedIndex = 1;
				break;
			case 3:
				intervalComboBox.SelectedIndex = 2;
				break;
			case 4:
				intervalComboBox.SelectedIndex = 3;
				break;
			case 5:
			default:
				intervalComboBox.SelectedIndex = 4;
				break;
			}

			displayJournals();
			displayTemplates();
			updateServiceMenu();
			// Cleared last because setting the combo box index above raised SelectedIndexChanged,
			// which marked the form changed although nothing was edited.
			hasChanged = false;
		}

		private void displayJournals()
		{
			journalsListBox.Items.Clear();
			Journals = Config.GetJournals();
			foreach (Journal journal in Journals) {
				journalsListBox.Items.Add(journal.SrcsafeIniFileName);
			}
			// Rebuilding leaves no item selected, so Edit and Delete stay disabled until the user
			// picks an item again.
			journalsListBox.SelectedIndex = -1;
			this.updateButtons();
		}

		private void displayTemplates()
		{
			templateListBox.Items.Clear();
			Templates = Config.GetTemplates();
			foreach (JournalNotificationTemplate template in Templates) {
				templateListBox.Items.Add(template.Name);
			}
			templateListBox.SelectedIndex = -1;
			this.updateButtons();
		}

		private void updateButtons()
		{
			// The edit and delete handlers index Journals and Templates straight from
			// SelectedIndex, so disabling their buttons at -1 keeps those handlers from running
			// without a selection.
			editButton.Enabled = (journalsListBox.SelectedIndex != -1);
			deleteButton.Enabled = (journalsListBox.SelectedIndex != -1);
			editFormatButton.Enabled = (templateListBox.SelectedIndex != -1);
			deleteFormatButton.Enabled = (templateListBox.SelectedIndex != -1);
		}

		private void deleteButton_Click(object sender, System.EventArgs e)
		{
			// After removal the list is rebuilt from Config, so Journals and the list box stay
			// aligned.
			Journal journal = Journals[journalsListBox.SelectedIndex];
			Config.RemoveJournal(journal);
			displayJournals();
			hasChanged = true;
		}

		private void journalsListBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			updateButtons();
		}

		private void templateListBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			updateButtons();
		}

		private void saveMenuItem_Click(object sender, System.EventArgs e)
		{
			// Writes the config and clears the dirty flag, so closing no longer prompts.
			Config.Save();
			hasChanged = false;
		}

		private void exitMenuItem_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void intervalComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Reads the number from the item text. For "5 minutes", IndexOf finds "minute" at 2,
			// Substring(0, 1) gives "5", and Interval becomes 300 seconds. The minus one drops the
			// space before the word, so items must keep the "N minute" form.
			string strInterval = intervalComboBox.Text;
			int nMinuteIndex = strInterval.IndexOf("minute");
			strInterval = strInterval.Substring(0, nMinuteIndex-1);
			int nMinutes = int.Parse(strInterval);
			Config.Interval = nMinutes * 60;
			hasChanged = true;
		}
		
		private void sourceWatchApp_Closing(object sender, CancelEventArgs e)
		{
			// if nothing has been modified just close.
			if (hasChanged == true) {
				// Only a YES answer saves; any other answer lets the form close without saving,
				// since e.Cancel is never set.
				QuestionResponse response = (QuestionResponse)WinMsgBox.MsgBox(this.Handle.ToInt32(),
					"Would you like to save your changes?", "Closing SourceWatch", 4);
				if (response == QuestionResponse.YES) {
					Config.Save();
				}
			}

		}

		private void aboutMenuItem_Click(object sender, System.EventArgs e)
		{
			WinMsgBox.MsgBox(this.Handle.ToInt32(), Config.GetProductName() + "\n(c) 2003 Brightfield Labs", "Help About", WinMsgBox.MB_OK);
		}

		private void startServiceMenuItem_Click(object sender, System.EventArgs e)
		{
			try {
				// Targets the installed service named SourceWatch. Any failure, such as a missing
				// service or a state that refuses the command, ends in the error message.
				System.ServiceProcess.ServiceController ctrl = new System.ServiceProcess.ServiceController("SourceWatch");
				ctrl.Start();
				ctrl.Dispose();
			} catch (Exception) {
				WinMsgBox.MsgBox(this.Handle.ToInt32(), "An error occured starting the SourceWatch service", "Service Error", WinMsgBox.MB_OK);
			}
		}

		private void stopServiceMenuItem_Click(object sender, System.EventArgs e)
		{
			try {
				System.ServiceProcess.ServiceController ctrl = new System.ServiceProcess.ServiceController("SourceWatch");
				ctrl.Stop();
				ctrl.Dispose();
			} catch (Exception) {
				WinMsgBox.MsgBox(this.Handle.ToInt32(), "An error occured stopping the SourceWatch service", "Service Error", WinMsgBox.MB_OK);
			}
		}

		private void updateServiceMenu()
		{
			// 0 matches no ServiceControllerStatus member, so when the status can't be read all
			// four items come out disabled. Pending states such as StartPending also match none of
			// the comparisons below.
			System.ServiceProcess.ServiceControllerStatus status = 0;
			try {
				System.ServiceProcess.ServiceController ctrl = new System.ServiceProcess.ServiceController("SourceWatch");
				status = ctrl.Status;
			} catch (Exception) {
				// the service is not installed: no item applies
			}
			startServiceMenuItem.Enabled = (status == System.ServiceProcess.ServiceControllerStatus.Stopped);
			stopServiceMenuItem.Enabled = (status == System.ServiceProcess.ServiceControllerStatus.Running);
			pauseServiceMenuItem.Enabled = (status == System.ServiceProcess.ServiceControllerStatus.Running);
			resumeServiceMenuItem.Enabled = (status == System.ServiceProcess.ServiceControllerStatus.Paused);
		}

		private void serviceMenuItem_Click(object sender, System.EventArgs e)
		{
			this.updateServiceMenu();
		}

		private void pauseMenuItem_Click(object sender, System.EventArgs e)
		{
			try {
				System.ServiceProcess.ServiceController ctrl = new System.ServiceProcess.ServiceController("SourceWatch");
				// Pause and Continue are accepted only while the service is running or paused,
				// which is what updateServiceMenu enables these items for.
				ctrl.Pause();
				ctrl.Dispose();
			} catch (Exception) {
				WinMsgBox.MsgBox(this.Handle.ToInt32(), "An error occured pausing the SourceWatch service", "Service Error", WinMsgBox.MB_OK);
			}
		}

		private void resumeMenuItem_Click(object sender, System.EventArgs e)
		{
			try {
				System.ServiceProcess.ServiceController ctrl = new System.ServiceProcess.ServiceController("SourceWatch");
				ctrl.Continue();
				ctrl.Dispose();
			} catch (Exception) {
				WinMsgBox.MsgBox(this.Handle.ToInt32(), "An error occured resuming the SourceWatch service", "Service Error", WinMsgBox.MB_OK);
			}
		}

		private void optionsMenuItem_Click(object sender, System.EventArgs e)
		{
			// Only OK marks the form changed; the settings still reach the file only through Save
			// or the closing prompt.
			SettingsDialog dlg = new SettingsDialog(Config);
			if (dlg.ShowDialog(this) == DialogResult.OK) {
				hasChanged = true;
			}
			dlg.Dispose();
		}

	}
}
