/*
 * xUnit tests for the journal reader, the grouping of entries and the notification templates that
 * the service builds its mail from. Journals are written by NewDatabase from Entry strings. They
 * are read back with JournalReader from a starting offset and checked by action, file, version,
 * user and date. The template tests send mail to localhost and read it back through MailCount and
 * WaitForMail.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Fenrivia.SourceSafe;
using Xunit;
using static TestEnvironment;

// The journal, its groups and the templates that mail them: what the service's round rests on.
public class JournalTests
{
	static string JournalOf(string ini)
	{
		// The journal file sits beside the ini, named journal.log.
		return Path.GetDirectoryName(ini) + "/journal.log";
	}

	[Fact]
	public void ReadNextKnowsEachActionForm()
	{
		// There is one entry per action form, with versions 3 to 15, so entry i must report
		// version i + 3.
		string ini = NewDatabase(
			Entry("$/proj/a.cs", 3, "Checked in", "fix"),
			Entry("$/proj/a.cs", 4, "Rolled back to version 2", null),
			Entry("$/proj", 5, "b.cs added", null),
			Entry("$/proj", 6, "b.cs deleted", null),
			Entry("$/proj", 7, "sub created", null),
			Entry("$/proj", 8, "b.cs destroyed", null),
			Entry("$/proj", 9, "b.cs purged", null),
			Entry("$/proj", 10, "c.cs renamed to d.cs", null),
			Entry("$/proj", 11, "sub moved to $/other", null),
			Entry("$/proj/a.cs", 12, "Labeled v1.0", null),
			Entry("$/proj", 13, "e.cs shared from $/lib/e.cs", null),
			Entry("$/proj", 14, "b.cs recovered", null),
			Entry("$/proj", 15, "f.cs copied from $/lib/f.cs", null));
		JournalReader reader = new JournalReader(JournalOf(ini));
		JournalEntry[] entries = reader.GetEntries(0);
		reader.Close();

		string[] expected = {
			"Checkin $/proj/a.cs", "Rollback $/proj/a.cs", "Add $/proj/b.cs", "Delete $/proj/b.cs", "Create $/proj/sub",
			"Destroy $/proj/b.cs", "Purge $/proj/b.cs", "Rename to d.cs $/proj/c.cs", "Move from $/other $/proj/sub",
			"Label v1.0 $/proj/a.cs", "Share from $/lib/e.cs $/proj/e.cs", "Recover $/proj/b.cs", "Copy from $/lib/f.cs $/proj/f.cs" };
		Assert.Equal(expected.Length, entries.Length);
		for (int i = 0; i < entries.Length; i++)
		{
			JournalEntry entry = entries[i];
			// Collapsing double spaces lets the expected strings use single spaces wherever the
			// detail text has a doubled one.
			string detail = JournalEntry.GetActionDetail(entry.Action, entry.DestinationFileName, entry.Label).Replace("  ", " ");
			// Folder entries such as "b.cs added" under $/proj must resolve to $/proj/b.cs. The
			// folder line "sub moved to $/other" reads as "Move from $/other" on $/proj/sub.
			Assert.Equal(expected[i], detail + " " + entry.GetFileName());
			Assert.Equal(i + 3, entry.GetVersion());
			Assert.Equal("Admin", entry.UserName);
			Assert.Equal(new DateTime(2003, 6, 1, 15, 45, 0), entry.Date);
		}
		// The comment keeps its trailing newline.
		Assert.Equal("fix\n", entries[0].Comment);
	}

	[Fact]
	public void AnUnknownLineHaltsTheJournal()
	{
		string ini = NewDatabase(Entry("$/proj/a.cs", 1, "Checked in", null), Entry("$/proj/a.cs", 2, "Frobnicated", null));
		JournalReader reader = new JournalReader(JournalOf(ini));
		// A line that matches no known action form throws instead of being skipped, and the
		// message quotes that line.
		ApplicationException e = Assert.Throws<ApplicationException>(() => reader.GetEntries(0));
		reader.Close();
		Assert.Contains("unexpectedly halted by the following line: Frobnicated", e.Message);
	}

	[Fact]
	public void EntriesGroupByActionUserCommentAndTimeFromTheOffset()
	{
		string first = Entry("$/proj/old.cs", 1, "Checked in", "old");
		string ini = NewDatabase(first,
			Entry("$/proj/a.cs", 2, "Checked in", "one change"),
			Entry("$/proj/b.cs", 5, "Checked in", "one change"),
			Entry("$/proj/c.cs", 1, "Checked in", "another change"),
			Entry("$/proj/d.cs", 1, "Checked in", "another change", "Bob"),
			Entry("$/proj/e.cs", 1, "Checked in", "another change", "Bob", "3:46p"),
			Entry("$/proj", 1, "e.cs added", "another change", "Bob", "3:46p"));
		JournalReader reader = new JournalReader(JournalOf(ini));
		// Using the first entry's length as the offset skips that entry. Afterwards the position
		// is the end of the file, the value a caller would keep as the next offset.
		JournalEntryGroup[] groups = reader.GetGroupEntries(first.Length);
		Assert.Equal(new FileInfo(JournalOf(ini)).Length, reader.GetFilePosition());
		reader.Close();

		// Six entries after the offset make five groups. a.cs and b.cs share action, user and
		// comment. Then c.cs differs by comment, d.cs by user, e.cs by time, and the last entry by
		// action.
		Assert.Equal(5, groups.Length);
		FileVersion[] files = groups[0].GetFiles();
		Assert.Equal(2, files.Length);
		Assert.Equal("$/proj/a.cs 2 $/proj/b.cs 5", files[0].FileName + " " + files[0].Version + " " + files[1].FileName + " " + files[1].Version);
		Assert.Equal("Admin Bob Bob Bob", groups[1].UserName + " " + groups[2].UserName + " " + groups[3].UserName + " " + groups[4].UserName);
		Assert.Equal(JournalEntryAction.Add, groups[4].Action);
	}

	static JournalNotificationTemplate Template(string body)
	{
		// Builds a manager holding one template under the free license. The sender and subject use
		// the %user% and %action% placeholders.
		JournalNotificationTemplateManager mgr = new JournalNotificationTemplateManager(SourceWatchLicense.Free);
		mgr.AddTemplate("t", "%user%@localhost", "%action% by %user%", body);
		return mgr.GetTemplate("t");
	}

	static JournalEntryGroup Group()
	{
		DateTime date = new DateTime(2003, 6, 1, 15, 45, 0);
		// A Label group of two files by Admin, used as the content of the mail.
		JournalEntryGroup group = new JournalEntryGroup(JournalEntryAction.Label, "Admin", date, "release", null, "v1.0");
		group.Add(new JournalEntry(JournalEntryAction.Label, "Admin", date, "release", null, "v1.0", "$/proj/a.cs", 3));
		group.Add(new JournalEntry(JournalEntryAction.Label, "Admin", date, "release", null, "v1.0", "$/proj/b.cs", 7));
		return group;
	}

	[Fact]
	public void TemplateFillsPlaceholdersAndRepeatsTheFilesLine()
	{
		int from = MailCount;
		// Two recipients produce two separate mails, one addressed to each.
		Template("%action_detail% on %date%\r\nComment: %comment%, label %label%\r\n  file %files%\r\nEnd").SendEmail("localhost", new string[] { "dev@localhost", "qa@localhost" }, Group());
		string mail = WaitForMail(from, 2)[0];
		Assert.Contains("From: <Admin@localhost>\nTo: <dev@localhost>\nSubject: Label by Admin\n", mail);
		// %date% renders as 6/1/2003 3:45 PM, and %files% repeats its line once per file as "name
		// : version". The mail as read back has LF line endings, and the free license adds a
		// closing line after the body.
		Assert.Contains("\nLabel v1.0 on 6/1/2003 3:45 PM\nComment: release, label v1.0\n  file $/proj/a.cs : 3\n  file $/proj/b.cs : 7\nEnd\n\nSourceWatch Free version has been brought to you by Fenrivia Software.", mail);
		Assert.Contains("To: <qa@localhost>", WaitForMail(from, 2)[1]);

		// Each file's line ends as the template's line does, the first line too.
		MethodInfo getValue = typeof(JournalNotificationTemplate).GetMethod("GetValue", BindingFlags.NonPublic | BindingFlags.Instance);
		Assert.Equal("$/proj/a.cs : 3 labeled\r\n$/proj/b.cs : 7 labeled\r\nEnd",
			getValue.Invoke(Template(""), new object[] { "%files% labeled\r\nEnd", new Hashtable(), Group() }));
	}

	[Fact]
	public void TemplateSendsOnlyChosenActionsAndNeedsServerAndRecipients()
	{
		JournalNotificationTemplate template = Template("%files%");
		int from = MailCount;
		// An action list without Label filters out the Label group, so nothing is sent.
		template.SendEmail("localhost", new string[] { "dev@localhost" }, Group(), new JournalEntryAction[] { JournalEntryAction.Checkin });
		Assert.Empty(WaitForMail(from, 1, 2));
		// An empty server or an empty recipient array throws ApplicationException.
		Assert.Contains("No mail server", Assert.Throws<ApplicationException>(() => template.SendEmail("", new string[] { "dev@localhost" }, Group())).Message);
		Assert.Contains("No recipients", Assert.Throws<ApplicationException>(() => template.SendEmail("localhost", new string[0], Group())).Message);
	}
}
