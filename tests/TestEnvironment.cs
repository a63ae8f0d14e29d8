using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Fenrivia.SourceSafe;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// What the tests share: Mono's registry in a folder of their own (InstallDir, Notify and the service's
// ImagePath; never License), an install folder with the default sourcewatch.xml, the SMTP server on
// 127.0.0.1:25 (Python's smtpd DebuggingServer, whose printout is read back), and an xmessage first on
// PATH that logs each message box and answers it at once with XMESSAGE_ANSWER (else OK).
static class TestEnvironment
{
	/// <summary>
	/// The process id keeps each test run's folder apart from any other run.
	/// </summary>
	public static readonly string Root = Path.Combine(Path.GetTempPath(), "sourcewatch-tests-" + Process.GetCurrentProcess().Id);
	public static readonly string InstallDir = Path.Combine(Root, "install") + "/";
	public static readonly string ConfigFile = InstallDir + "sourcewatch.xml";
	public static readonly string BinDir = Path.GetDirectoryName(new Uri(typeof(TestEnvironment).Assembly.CodeBase).LocalPath) + "/";
	public const string SETTINGS_KEY = @"SOFTWARE\Fenrivia Software\SourceWatch";
	public const string SERVICE_KEY = @"SYSTEM\CurrentControlSet\Services\SourceWatch";
	static readonly string MessageLog = Path.Combine(Root, "messages.log");
	static readonly List<string> mails = new List<string>();
	static StringBuilder mail;
	static Process mailServer;

	static TestEnvironment()
	{
		Directory.CreateDirectory(InstallDir);
		Directory.CreateDirectory(Root + "/path");
		// These variables are set before the first registry access below, so the registry lives
		// under Root.
		Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Root + "/registry");
		Environment.SetEnvironmentVariable("XMESSAGE_LOG", MessageLog);
		// The stub goes first on PATH so it is found before any real xmessage. With no
		// XMESSAGE_ANSWER it exits with 1.
		Environment.SetEnvironmentVariable("PATH", Root + "/path:" + Environment.GetEnvironmentVariable("PATH"));
		File.WriteAllText(Root + "/path/xmessage", "#!/bin/sh\necho \"$@\" >> \"$XMESSAGE_LOG\"\nexit ${XMESSAGE_ANSWER:-1}\n");
		Process.Start("chmod", "+x " + Root + "/path/xmessage").WaitForExit();
		// ImagePath makes the configurator see the service as installed.
		SetRegistry(SERVICE_KEY, "ImagePath", BinDir + "SourceWatch.exe");
		SetRegistry(SETTINGS_KEY, "InstallDir", InstallDir);
		StartMailServer();
	}

	// The install folder as the setup leaves it: the default sourcewatch.xml, Notify = 0.
	public static void ResetInstall()
	{
		File.Copy(BinDir + "sourcewatch.xml", ConfigFile, true);
		SetRegistry(SETTINGS_KEY, "Notify", 0);
		Environment.SetEnvironmentVariable("XMESSAGE_ANSWER", null);
		// Old message boxes are discarded so that later asserts see only new ones.
		TakeMessages();
	}

	// The install folder with one monitor on a new database: returns its srcsafe.ini.
	public static string InstallWithMonitor(params JournalEntryAction[] actions)
	{
		ResetInstall();
		string ini = NewDatabase(Entry("$/proj/a.cs", 1, "Checked in", null));
		// Notify 1 keeps config.Save from mailing the install notification.
		SetRegistry(SETTINGS_KEY, "Notify", 1);
		SourceWatchConfig config = new SourceWatchConfig(ConfigFile);
		config.Load();
		// An offset of -1 starts the monitor at the journal's end, so the a.cs entry already there
		// is never mailed.
		config.AddJournal(new Journal(ini, -1, new string[] { "dev@localhost" }, config.GetTemplate("Default"), new System.Collections.ArrayList(actions)));
		config.Save();
		return ini;
	}

	public static void SetRegistry(string path, string name, object value)
	{
		RegistryKey key = Registry.LocalMachine.CreateSubKey(path);
		key.SetValue(name, value);
		key.Close();
	}

	public static object GetSetting(string name)
	{
		return Registry.LocalMachine.OpenSubKey(SETTINGS_KEY).GetValue(name);
	}

	// A SourceSafe database of its own: a srcsafe.ini that names a journal file with these entries.
	public static string NewDatabase(params string[] entries)
	{
		// Each database gets a fresh folder, and so a journal of its own.
		string dir = Path.Combine(Root, Guid.NewGuid().ToString("N")) + "/";
		Directory.CreateDirectory(dir);
		File.WriteAllText(dir + "srcsafe.ini", "[Journal]\r\nJournal_File = " + dir + "journal.log\r\n");
		File.WriteAllText(dir + "journal.log", string.Concat(entries));
		return dir + "srcsafe.ini";
	}

	// One journal entry as SourceSafe writes it, CRLF and all.
	public static string Entry(string file, int version, string action, string comment, string user = "Admin", string time = "3:45p")
	{
		// The date 6/01/03 reads as 1 June 2003, and "3:45p" as 15:45.
		return file + "\r\nVersion: " + version + "\r\nUser: " + user + "        Date:  6/01/03   Time:  " + time + "\r\n" + action + "\r\n"
			+ (comment == null ? "" : "Comment: " + comment + "\r\n") + "\r\n";
	}

	public static string TakeMessages()
	{
		string text = File.Exists(MessageLog) ? File.ReadAllText(MessageLog) : "";
		File.Delete(MessageLog);
		return text;
	}

	static void StartMailServer()
	{
		ProcessStartInfo info = new ProcessStartInfo("/usr/bin/python3", "-u -m smtpd -n -c DebuggingServer 127.0.0.1:25");
		info.UseShellExecute = false;
		info.RedirectStandardOutput = true;
		mailServer = new Process();
		mailServer.StartInfo = info;
		mailServer.OutputDataReceived += delegate(object sender, DataReceivedEventArgs e) {
			lock (mails)
			{
				// Null data marks the end of the server's output.
				if (e.Data == null) return;
				// Lines before the first marker belong to no message and are ignored.
				if (e.Data.StartsWith("---------- MESSAGE FOLLOWS")) mail = new StringBuilder();
				else if (e.Data.StartsWith("------------ END MESSAGE")) mails.Add(mail.ToString());
				else if (mail != null) mail.Append(e.Data.Substring(2, e.Data.Length - 3)).Append('\n');
			}
		};
		mailServer.Start();
		mailServer.BeginOutputReadLine();
		AppDomain.CurrentDomain.DomainUnload += delegate { mailServer.Kill(); };
		// The loop waits up to 10 seconds for the server to accept connections.
		for (int i = 0; i < 100; i++)
		{
			try { new TcpClient("127.0.0.1", 25).Close(); return; }
			catch (SocketException) { Thread.Sleep(100); }
		}
	}

	public static int MailCount
	{
		get { lock (mails) return mails.Count; }
	}

	// The mails received after the first 'from', once there are 'count' of them.
	public static List<string> WaitForMail(int from, int count, int seconds = 10)
	{
		for (int i = 0; i < seconds * 10 && MailCount < from + count; i++) Thread.Sleep(100);
		// The extra 300 ms lets any surplus mail arrive, so that Assert.Single also catches
		// duplicates. An Empty check likewise sees every mail sent within the wait.
		Thread.Sleep(300);
		lock (mails) return mails.GetRange(from, mails.Count - from);
	}

	// Runs a piece of the configurator on a thread of its own, as its UI thread, for two minutes at most.
	public static void OnUiThread(Action body)
	{
		Exception error = null;
		Thread thread = new Thread(delegate() {
			try { body(); }
			catch (Exception e) { error = e; }
		});
		thread.IsBackground = true;
		// Windows Forms needs an STA thread. IsBackground keeps a hung UI from holding the process
		// open.
		thread.SetApartmentState(ApartmentState.STA);
		thread.Start();
		Assert.True(thread.Join(120000), "the configurator did not finish in time");
		// An exception thrown through reflection arrives wrapped, so the inner one is rethrown
		// with its own stack trace.
		if (error != null) ExceptionDispatchInfo.Capture(error is TargetInvocationException ? error.InnerException : error).Throw();
	}

	public static T Get<T>(object form, string field)
	{
		return (T) form.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(form);
	}

	public static void Click(object form, string button)
	{
		Get<Button>(form, button).PerformClick();
	}

	// Opens a modal dialog with 'open' and, once a dialog of type T shows, acts on it in its modal loop.
	public static void WithDialog<T>(Action open, Action<T> act) where T : Form
	{
		Exception error = null;
		T shown = null;
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
		timer.Interval = 50;
		// The timer ticks inside the modal loop that open() starts, on the same thread.
		timer.Tick += delegate {
			// OpenForms is copied first because act may open or close forms.
			Form[] forms = new Form[Application.OpenForms.Count];
			((System.Collections.ICollection) Application.OpenForms).CopyTo(forms, 0);
			foreach (Form form in forms)
				if (form is T && form.Visible) shown = (T) form;
			if (shown == null) return;
			// The timer stops before act, so dialogs that act opens in turn do not tick it again.
			timer.Stop();
			try { act(shown); }
			catch (Exception e) { error = e; }
			// The dialog is closed if it is still open, so that open() returns. Otherwise the test
			// would hang until OnUiThread times out.
			if (shown.Visible) shown.Close();
		};
		timer.Start();
		open();
		timer.Dispose();
		if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
		Assert.True(shown != null, typeof(T).Name + " did not show");
	}
}
