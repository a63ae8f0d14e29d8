/*
 * Tests the SourceWatch configuration file, the Journal monitor, one watcher round that mails new
 * journal entries, the service's start, pause and stop handlers, and the setup script. They share
 * TestEnvironment's registry folder, install folder and mail server. Each test first rebuilds the
 * install folder with ResetInstall or InstallWithMonitor. Mails are counted from MailCount before
 * a round, so earlier tests' mails are skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Fenrivia.SourceSafe;
using Xunit;
using static TestEnvironment;

// The configuration that both programs load, the service's round over it, and the installer.
public class ServiceTests
{
	[Fact]
	public void ConfigurationRoundTripsAndTheFreeVersionKeepsOneMonitorAndOneTemplate()
	{
		ResetInstall();
		SetRegistry(@"SOFTWARE\Fenrivia Software\SourceWatch", "Notify", 1);
		SourceWatchConfig config = new SourceWatchConfig(ConfigFile);
		Assert.Equal("SourceWatch 1.0 Free", config.GetProductName());
		config.Load();
		config.AddTemplate(new JournalNotificationTemplate(config.TemplateMgr, "Second", "s@localhost", "subject", "body"));
		string ini = NewDatabase();
		config.AddJournal(new Journal(ini, 0, new string[] { "a@localhost", "b@localhost" }, config.GetTemplate("Default"),
			new ArrayList(new JournalEntryAction[] { JournalEntryAction.Add, JournalEntryAction.Purge })));
		config.AddJournal(new Journal(NewDatabase(), 0, new string[] { "c@localhost" }, config.GetTemplate("Second")));
		config.Interval = 240;
		config.Save();
		Assert.Contains("c@localhost", File.ReadAllText(ConfigFile));

		SourceWatchConfig loaded = new SourceWatchConfig(ConfigFile);
		loaded.Load();
		Assert.Equal(240, loaded.Interval);
		Assert.Equal("localhost Administrator administrator@localhost", loaded.MailServer + " " + loaded.AdminName + " " + loaded.AdminEmail);
		// Two monitors and two templates were added, but the reloaded file holds only the first of
		// each.
		Journal journal = Assert.Single(loaded.GetJournals());
		Assert.Equal(ini, journal.SrcsafeIniFileName);
		Assert.Equal(new string[] { "a@localhost", "b@localhost" }, journal.GetEmailRecipients());
		Assert.Equal(new JournalEntryAction[] { JournalEntryAction.Add, JournalEntryAction.Purge }, journal.GetNotifyActions());
		JournalNotificationTemplate template = Assert.Single(loaded.GetTemplates());
		Assert.Same(template, journal.GetEmailTemplate());
		Assert.Equal(config.GetTemplate("Default").Body, template.Body);
		// The template body keeps its CRLF line breaks through saving and loading.
		Assert.Contains("\r\n", template.Body);
	}

	[Fact]
	public void MonitorNeedsJournalingOnAndItsJournalFile()
	{
		string ini = NewDatabase(Entry("$/proj/a.cs", 1, "Checked in", null));
		string journal = Path.GetDirectoryName(ini) + "/journal.log";
		// An offset of -1 starts the monitor at the end of the journal file, so existing entries
		// are skipped.
		Assert.Equal(new FileInfo(journal).Length, new Journal(ini, -1, new string[0], null).Offset);
		File.Delete(journal);
		Assert.Contains("does not exist", Assert.Throws<ApplicationException>(() => new Journal(ini, 0, new string[0], null)).Message);
		// A srcsafe.ini with no Journal_File line fails with a different message than a missing
		// journal file.
		File.WriteAllText(ini, "[Journal]\r\n");
		Assert.Contains("journaling is not enabled", Assert.Throws<ApplicationException>(() => new Journal(ini, 0, new string[0], null)).Message);
	}

	[Fact]
	public void ServiceRoundMailsNewEntriesOfTheChosenActionsAndSavesTheOffset()
	{
		string ini = InstallWithMonitor(JournalEntryAction.Checkin);
		string journal = Path.GetDirectoryName(ini) + "/journal.log";
		// The monitor watches only Checkin, so of these two entries only the b.cs check-in should
		// be mailed.
		File.AppendAllText(journal, Entry("$/proj/b.cs", 2, "Checked in", "new work") + Entry("$/proj", 1, "c.cs added", "new work"));
		JournalWatcher watcher = new JournalWatcher("sourcewatch.xml", "sourcewatch.log");
		int from = MailCount;
		watcher.ReadSettings();
		watcher.WatchJournals();
		watcher.SaveSettings();
		// This waits up to three seconds for two mails, so an unwanted second mail would make
		// Assert.Single fail. The mail reader joins lines with \n.
		string mail = Assert.Single(WaitForMail(from, 2, 3));
		Assert.Contains("To: <dev@localhost>\nSubject: SourceSafe Checkin by Admin\n", mail);
		Assert.Contains("\nComment: new work\n", mail);
		Assert.Contains("\n    $/proj/b.cs : 2\n", mail);

		watcher.ReadSettings();
		// The saved offset is the journal's full length, so the next round starts after both
		// entries.
		Assert.Equal(new FileInfo(journal).Length, Get<SourceWatchConfig>(watcher, "Config").GetJournals()[0].Offset);
		watcher.WatchJournals();
		// A second round over the same journal must send nothing.
		Assert.Empty(WaitForMail(from + 1, 1, 2));
	}

	[Fact]
	public void ServiceLogsAWatcherItCannotMake()
	{
		ResetInstall();
		// The install folder is made to not exist, so creating the watcher throws and the service
		// logs the error to sourcewatch.log in the current directory.
		SetRegistry(SETTINGS_KEY, "InstallDir", Root + "/missing/");
		Environment.CurrentDirectory = Root;
		try
		{
			SourceWatch.SourceWatch service = new SourceWatch.SourceWatch();
			Assert.Null(service.Watcher);
			// Disposing the log before reading lets File.ReadAllText see the text written to
			// sourcewatch.log.
			service.Log.Dispose();
			Assert.Contains("DirectoryNotFoundException", File.ReadAllText(Root + "/sourcewatch.log"));
		}
		finally { SetRegistry(SETTINGS_KEY, "InstallDir", InstallDir); }
	}

	[Fact]
	public void ServiceStoppedWhilePausedLetsItsThreadGoOn()
	{
		ResetInstall();
		SourceWatch.SourceWatch service = new SourceWatch.SourceWatch();
		Call(service, "OnStart", new object[] { new string[0] });
		Thread thread = Get<Thread>(service, "thread");
		// As a background thread, it cannot keep the test process alive if the service leaves it
		// running.
		thread.IsBackground = true;
		// This waits up to five seconds (100 × 50 ms) for the watcher to start.
		for (int i = 0; i < 100 && !service.Watcher.IsRunning; i++) Thread.Sleep(50);
		Call(service, "OnPause", new object[0]);
		Call(service, "OnStop", new object[0]);
		System.Threading.ThreadState held = thread.ThreadState & (System.Threading.ThreadState.Suspended | System.Threading.ThreadState.SuspendRequested);
		// The thread is resumed before the assertion, so a failed test does not leave it
		// suspended.
		if (held != 0) thread.Resume();
		Assert.Equal((System.Threading.ThreadState) 0, held);
	}

	// What the service host calls on a service.
	static void Call(SourceWatch.SourceWatch service, string handler, object[] args)
	{
		// The handlers are non-public instance methods, so they are called by reflection.
		typeof(SourceWatch.SourceWatch).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);
	}

	[Fact]
	public void SetupRunsTheInstallerWhichStartsTheConfigurator()
	{
		ProcessStartInfo info = new ProcessStartInfo("sh", BinDir + "../../../../stubs/setup.sh");
		info.UseShellExecute = false;
		// The setup gets its own registry folder, so the one the other tests use stays as it is.
		info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Root + "/setup-registry";
		Process setup = Process.Start(info);
		Assert.True(setup.WaitForExit(60000));
		Assert.Equal(0, setup.ExitCode);
		bool shown = false;
		// This polls the window list up to 60 times, 500 ms apart (30 seconds), for the
		// configurator's title.
		for (int i = 0; i < 60 && !shown; i++)
		{
			Thread.Sleep(500);
			Process windows = Process.Start(new ProcessStartInfo("xwininfo", "-root -tree") { UseShellExecute = false, RedirectStandardOutput = true });
			shown = windows.StandardOutput.ReadToEnd().Contains("\"SourceWatch 1.0\"");
		}
		// The configurator is closed before the assertion, so it does not stay open when the test
		// fails.
		Process.Start("pkill", "-f bin/SourceWatchCfg.exe").WaitForExit();
		Assert.True(shown, "the configurator did not open");
	}
}
