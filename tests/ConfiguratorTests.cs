/*
 * xUnit tests that open the configurator's main window on the UI thread and drive it and its
 * dialogs through menu items, buttons and text boxes, reaching each control or member by name
 * through TestEnvironment's Get, Click and WithDialog. Each test first prepares the install with
 * ResetInstall, InstallWithMonitor or NewDatabase. It then checks the resulting SourceWatchConfig,
 * the messages returned by TakeMessages, the mail counted by MailCount and WaitForMail, or the
 * config file on disk. WithApp disposes the window after its body, so assertions about the window
 * belong inside the body.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Fenrivia.SourceSafe;
using Microsoft.Win32;
using SourceWatchCfg;
using Xunit;
using static TestEnvironment;

// SourceWatchCfg.exe: the main window and its dialogs, driven as a user drives them.
public class ConfiguratorTests
{
	/// <summary>
	/// Builds and shows the window, runs the body, and disposes the window even when an assertion
	/// throws. All of this runs inside OnUiThread, so the controls are touched on the thread that
	/// created them.
	/// </summary>
	static void WithApp(Action<SourceWatchApp> body)
	{
		OnUiThread(delegate {
			SourceWatchApp app = new SourceWatchApp();
			app.Show();
			try { body(app); }
			finally { app.Dispose(); }
		});
	}

	static SourceWatchConfig Config(SourceWatchApp app)
	{
		// Reads the window's SourceWatchConfig by name, which is the same object the dialogs edit,
		// so a test sees their changes before any save.
		return Get<SourceWatchConfig>(app, "Config");
	}

	static void Menu(SourceWatchApp app, string item)
	{
		// PerformClick raises the item's Click handler. The tests open serviceMenuItem this way
		// before reading which Service items are enabled.
		Get<MenuItem>(app, item).PerformClick();
	}

	// Fills JournalDialog as a user does: the srcsafe.ini, then each recipient through Add...
	static void Fill(JournalDialog dialog, string ini, params string[] recipients)
	{
		Get<TextBox>(dialog, "fileNameTextBox").Text = ini;
		foreach (string recipient in recipients)
			WithDialog<EmailRecipientDialog>(() => Click(dialog, "addButton"), r => {
				Get<TextBox>(r, "emailTextBox").Text = recipient;
				Click(r, "okButton");
			});
	}

	[Fact]
	public void StartListsMonitorsTemplatesIntervalAndServiceState()
	{
		string ini = InstallWithMonitor(JournalEntryAction.Checkin);
		WithApp(app => {
			Assert.Equal("SourceWatch 1.0", app.Text);
			Assert.Equal(ini, Get<ListBox>(app, "journalsListBox").Items[0]);
			Assert.Equal("Default", Get<ListBox>(app, "templateListBox").Items[0]);
			Assert.Equal("1 minute", Get<ComboBox>(app, "intervalComboBox").Text);
			// The installed service is not running yet, so Start is the one Service item expected
			// to be enabled.
			Assert.True(Get<MenuItem>(app, "startServiceMenuItem").Enabled);
			Assert.False(Get<MenuItem>(app, "stopServiceMenuItem").Enabled || Get<MenuItem>(app, "pauseServiceMenuItem").Enabled || Get<MenuItem>(app, "resumeServiceMenuItem").Enabled);
		});

		// Without the service installed it starts all the same, with no Service item to choose.
		Registry.LocalMachine.DeleteSubKeyTree(SERVICE_KEY);
		// The finally restores the service key with its ImagePath, so later tests that read the
		// service state still find the service installed.
		try
		{
			WithApp(app => {
				Menu(app, "serviceMenuItem");
				Assert.False(Get<MenuItem>(app, "startServiceMenuItem").Enabled || Get<MenuItem>(app, "stopServiceMenuItem").Enabled);
				Assert.Equal(ini, Get<ListBox>(app, "journalsListBox").Items[0]);
			});
		}
		finally { SetRegistry(SERVICE_KEY, "ImagePath", BinDir + "SourceWatch.exe"); }
	}

	[Fact]
	public void AddMonitorStartsAtTheJournalsEndAndTheFreeVersionKeepsOne()
	{
		ResetInstall();
		// The journal already holds one entry, so the new monitor's Offset must equal the journal
		// file's length, meaning watching begins after existing entries.
		string ini = NewDatabase(Entry("$/proj/a.cs", 1, "Checked in", null));
		WithApp(app => {
			WithDialog<JournalDialog>(() => Click(app, "addButton"), d => {
				Fill(d, ini, "dev@localhost", "qa@localhost");
				Click(d, "okButton");
			});
			Journal journal = Assert.Single(Config(app).GetJournals());
			Assert.Equal(new string[] { "dev@localhost", "qa@localhost" }, journal.GetEmailRecipients());
			Assert.Equal("Default", journal.GetEmailTemplate().Name);
			// The default list of notify actions for a new monitor holds 13 actions.
			Assert.Equal(13, journal.GetNotifyActions().Length);
			Assert.Equal(new FileInfo(journal.GetFileName()).Length, journal.Offset);
			Assert.Equal(ini, Get<ListBox>(app, "journalsListBox").Items[0]);

			// A second Add is refused with a message and leaves the single journal in place, which
			// is the free license's limit.
			Click(app, "addButton");
			Assert.Contains("restricted to a single database", TakeMessages());
			Assert.Single(Config(app).GetJournals());
		});
	}

	[Fact]
	public void AddMonitorRefusesWhatTheServiceCannotWatch()
	{
		ResetInstall();
		string ini = NewDatabase();
		string off = NewDatabase();
		// An ini whose [Journal] section is empty is expected to be refused as journaling being
		// off.
		File.WriteAllText(off, "[Journal]\r\n");
		// Each case gives an ini path, a recipient (null for none) and a fragment of the expected
		// message. Each case carries one fault, so exactly one message is expected.
		string[][] cases = {
			new string[] { "", "dev@localhost", "Please enter a valid path" },
			new string[] { ini + ".missing", "dev@localhost", "does not exist" },
			new string[] { off, "dev@localhost", "You must turn on SourceSafe journaling" },
			new string[] { ini, null, "Please specify at least one recipient" },
			new string[] { ini, "dev.localhost", "The email address dev.localhost is not valid" } };
		WithApp(app => {
			foreach (string[] c in cases)
			{
				WithDialog<JournalDialog>(() => Click(app, "addButton"), d => {
					Fill(d, c[0], c[1] == null ? new string[0] : new string[] { c[1] });
					Click(d, "okButton");
				});
				Assert.Contains(c[2], TakeMessages());
				// One window serves every case, so a refused monitor that reached the config would
				// show up here and in every later case.
				Assert.Empty(Config(app).GetJournals());
			}
			WithDialog<JournalDialog>(() => Click(app, "addButton"), d => {
				WithDialog<EmailRecipientDialog>(() => Click(d, "addButton"), r => {
					// A single space counts as empty because validateFields trims. The recipient
					// dialog must stay open, and nothing may reach the journal's recipient list.
					Get<TextBox>(r, "emailTextBox").Text = " ";
					Click(r, "okButton");
					Assert.Contains("Please enter the Email Address.", TakeMessages());
					Assert.True(r.Visible);
				});
				Assert.Empty(Get<ListBox>(d, "emailListBox").Items);
			});
		});
	}

	[Fact]
	public void EditMonitorShowsItAndSavesTheNotifyActions()
	{
		string ini = InstallWithMonitor(JournalEntryAction.Checkin, JournalEntryAction.Add);
		WithApp(app => {
			Get<ListBox>(app, "journalsListBox").SelectedIndex = 0;
			WithDialog<JournalDialog>(() => Click(app, "editButton"), d => {
				Assert.Equal(ini, Get<TextBox>(d, "fileNameTextBox").Text);
				Assert.Equal("dev@localhost", Get<ListBox>(d, "emailListBox").Items[0]);
				CheckedListBox actions = Get<CheckedListBox>(d, "notifyActionsCheckedListBox");
				Assert.Equal(Enum.GetNames(typeof(JournalEntryAction)).Length, actions.Items.Count);
				Assert.Equal(2, actions.CheckedIndices.Count);
				// CheckedIndices come back in ascending list order, so this also fixes Add above
				// Checkin in the list, whatever order the monitor was installed with.
				Assert.Equal(new int[] { actions.Items.IndexOf("Add"), actions.Items.IndexOf("Checkin") }, new int[] { actions.CheckedIndices[0], actions.CheckedIndices[1] });
				actions.SetItemChecked(actions.Items.IndexOf("Add"), false);
				actions.SetItemChecked(actions.Items.IndexOf("Label"), true);
				Click(d, "okButton");
			});
			// After unticking Add and ticking Label, the saved actions are Checkin then Label, and
			// hasChanged marks that a save is pending.
			Assert.Equal(new JournalEntryAction[] { JournalEntryAction.Checkin, JournalEntryAction.Label }, Config(app).GetJournals()[0].GetNotifyActions());
			Assert.True(Get<bool>(app, "hasChanged"));
		});
	}

	[Fact]
	public void DeleteMonitor()
	{
		InstallWithMonitor(JournalEntryAction.Checkin);
		WithApp(app => {
			Get<ListBox>(app, "journalsListBox").SelectedIndex = 0;
			// Delete acts on the selected row, which is why SelectedIndex is set first; both the
			// config and the list box must lose the entry.
			Click(app, "deleteButton");
			Assert.Empty(Config(app).GetJournals());
			Assert.Empty(Get<ListBox>(app, "journalsListBox").Items);
		});
	}

	[Fact]
	public void TestEmailMailsTheRecipientsOrShowsAnError()
	{
		ResetInstall();
		WithApp(app => {
			WithDialog<JournalDialog>(() => Click(app, "addButton"), d => {
				// An empty ini path is enough here, because the test email needs only the
				// recipients and the config's mail server.
				Fill(d, "", "dev@localhost");
				// Taking MailCount before the click makes WaitForMail count only the mail sent by
				// this click.
				int from = MailCount;
				Click(d, "testEmailButton");
				string mail = Assert.Single(WaitForMail(from, 1));
				Assert.Contains("To: <dev@localhost>\nSubject: SourceSafe Checkin by TestUser\n", mail);
				Assert.Contains("This is a test email from SourceWatch", mail);
				// Blanking the mail server on the shared config makes the next send fail. The
				// dialog reports the failure in a message, and the exception does not escape the
				// click.
				Config(app).MailServer = "";
				Click(d, "testEmailButton");
				Assert.Contains("An error occured sending the test email", TakeMessages());
				Click(d, "cancelButton");
			});
		});
	}

	[Fact]
	public void AddTemplateRefusesEmptyFieldsAndTheFreeVersionKeepsOne()
	{
		ResetInstall();
		WithApp(app => {
			Get<TabControl>(app, "tabControl1").SelectedIndex = 1;
			// With the Default template present, Add is refused under the free license. Deleting
			// that template first frees the single slot.
			Click(app, "addFormatButton");
			Assert.Contains("restricted to a single email template", TakeMessages());

			Get<ListBox>(app, "templateListBox").SelectedIndex = 0;
			Click(app, "deleteFormatButton");
			Assert.Empty(Config(app).GetTemplates());
			WithDialog<EmailTemplateDialog>(() => Click(app, "addFormatButton"), d => {
				Get<TextBox>(d, "nameTextBox").Text = "Short";
				Get<TextBox>(d, "senderTextBox").Text = "sourcewatch@localhost";
				Get<TextBox>(d, "subjectTextBox").Text = "%action%";
				Click(d, "okButton");
				// validateFields checks the fields in order and reports the first empty one, so
				// this message shows that name, sender and subject passed.
				Assert.Contains("Please enter the Body.", TakeMessages());
				Get<TextBox>(d, "bodyTextBox").Text = "%files%";
				Click(d, "okButton");
			});
			Assert.Equal("Short", Assert.Single(Config(app).GetTemplates()).Name);
			Assert.Equal("Short", Get<ListBox>(app, "templateListBox").Items[0]);
		});
	}

	[Fact]
	public void EditTemplateWritesBackOnOkOnly()
	{
		ResetInstall();
		WithApp(app => {
			Get<TabControl>(app, "tabControl1").SelectedIndex = 1;
			Get<ListBox>(app, "templateListBox").SelectedIndex = 0;
			WithDialog<EmailTemplateDialog>(() => Click(app, "editFormatButton"), d => {
				Get<TextBox>(d, "subjectTextBox").Text = "changed";
				// Cancel must leave the Default subject unchanged, because only OK copies the text
				// boxes back into the template.
				Click(d, "cancelButton");
			});
			Assert.Equal("SourceSafe %action% by %user%", Config(app).GetTemplate("Default").Subject);
			Get<ListBox>(app, "templateListBox").SelectedIndex = 0;
			WithDialog<EmailTemplateDialog>(() => Click(app, "editFormatButton"), d => {
				Assert.Equal("Default", Get<TextBox>(d, "nameTextBox").Text);
				Get<TextBox>(d, "subjectTextBox").Text = "changed";
				Click(d, "okButton");
			});
			Assert.Equal("changed", Config(app).GetTemplate("Default").Subject);
		});
	}

	[Fact]
	public void OptionsEditTheMailSettingsAndRefuseAnEmptyOne()
	{
		ResetInstall();
		WithApp(app => {
			WithDialog<SettingsDialog>(() => Menu(app, "optionsMenuItem"), d => {
				Get<TextBox>(d, "mailServerTextBox").Text = "127.0.0.1";
				// Clearing one of the three fields must keep the dialog open, with a message
				// naming that field.
				Get<TextBox>(d, "adminNameTextBox").Text = "";
				Click(d, "okButton");
				Assert.Contains("Please enter the Administrator Name.", TakeMessages());
				Assert.True(d.Visible);
				Get<TextBox>(d, "adminNameTextBox").Text = "Root";
				Get<TextBox>(d, "adminEmailTextBox").Text = "root@localhost";
				Click(d, "okButton");
			});
			SourceWatchConfig config = Config(app);
			// Joining the three values into one string lets a single assertion cover all three
			// values written back on OK.
			Assert.Equal("127.0.0.1 Root root@localhost", config.MailServer + " " + config.AdminName + " " + config.AdminEmail);
		});
	}

	[Fact]
	public void SaveWritesTheIntervalInSecondsAndMailsTheInstallNotificationOnce()
	{
		ResetInstall();
		WithApp(app => {
			// Index 0 shows "1 minute", and index 2 is written as 180, which is three minutes
			// expressed in seconds.
			Get<ComboBox>(app, "intervalComboBox").SelectedIndex = 2;
			int from = MailCount;
			Menu(app, "saveMenuItem");
			Assert.Contains("<interval>180</interval>", File.ReadAllText(ConfigFile));
			string mail = Assert.Single(WaitForMail(from, 1));
			Assert.Contains("To: <license@vendor.example>\nSubject: SourceWatch install\n", mail);
			// The first save sends an install notice carrying the administrator's name and email,
			// and it sets the Notify setting to 1 to record that it was sent.
			Assert.Contains("Administrator (administrator@localhost)", mail);
			Assert.Equal(1, GetSetting("Notify"));
			Menu(app, "saveMenuItem");
			// With Notify already at 1, a second save must send nothing within the short wait
			// given as the third argument.
			Assert.Empty(WaitForMail(from + 1, 1, 2));
		});
	}

	[Fact]
	public void ExitAsksWhetherToSaveChanges()
	{
		// "6" equals QuestionResponse.YES, so the interval is saved only for that answer. Each
		// answer is set through XMESSAGE_ANSWER before its run.
		foreach (string answer in new string[] { "7", "6" })
		{
			ResetInstall();
			Environment.SetEnvironmentVariable("XMESSAGE_ANSWER", answer);
			WithApp(app => {
				// When saved, index 4 is written as 300 seconds.
				Get<ComboBox>(app, "intervalComboBox").SelectedIndex = 4;
				Menu(app, "exitMenuItem");
			});
			Assert.Contains("Would you like to save your changes?", TakeMessages());
			Assert.Equal(answer == "6", File.ReadAllText(ConfigFile).Contains("<interval>300</interval>"));
		}
	}

	[Fact]
	public void AboutNamesTheFreeVersion()
	{
		ResetInstall();
		WithApp(app => Menu(app, "aboutMenuItem"));
		Assert.Contains("SourceWatch 1.0 Free", TakeMessages());
	}

	[Fact]
	public void ServiceMenuRunsTheServiceWhichMailsNewEntries()
	{
		string ini = InstallWithMonitor(JournalEntryAction.Checkin);
		WithApp(app => {
			// The menu starts the installed service, and WaitForStatus then polls until Stop is
			// the enabled item.
			Menu(app, "startServiceMenuItem");
			Assert.True(WaitForStatus(app, "stopServiceMenuItem"), "the service did not start");
			int from = MailCount;
			// An entry appended to the database's journal.log is what the running service should
			// pick up and mail. The wait passed to WaitForMail is long, to give the service time
			// to notice the entry.
			File.AppendAllText(Path.GetDirectoryName(ini) + "/journal.log", Entry("$/proj/b.cs", 2, "Checked in", "by the service"));
			Assert.Contains("Comment: by the service", Assert.Single(WaitForMail(from, 1, 60)));

			Menu(app, "pauseServiceMenuItem");
			Assert.True(WaitForStatus(app, "resumeServiceMenuItem"), "the service did not pause");
			Menu(app, "resumeServiceMenuItem");
			Assert.True(WaitForStatus(app, "pauseServiceMenuItem"), "the service did not resume");
			Menu(app, "stopServiceMenuItem");
			Assert.True(WaitForStatus(app, "startServiceMenuItem"), "the service did not stop");
		});
		// The service's log in the install directory records that it started.
		Assert.Contains("Starting SourceWatcher service", File.ReadAllText(InstallDir + "sourcewatch.log"));
	}

	// Opens the Service menu until the item is the one enabled for the service's state.
	static bool WaitForStatus(SourceWatchApp app, string enabledItem)
	{
		// The loop makes up to 50 tries 200 ms apart, about 10 seconds in all, before returning
		// false.
		for (int i = 0; i < 50; i++)
		{
			Menu(app, "serviceMenuItem");
			if (Get<MenuItem>(app, enabledItem).Enabled) return true;
			Thread.Sleep(200);
		}
		return false;
	}
}
