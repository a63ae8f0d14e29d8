/*
 * Gathers adjacent journal entries that share one operation into a single notification unit. A
 * group copies the action, user, date, comment, label and destination from its first entry. Add
 * accepts a later entry only when all of those fields match, and then appends just that entry's
 * FileVersion. Callers rely on Add returning false to start a new group, so only the file list
 * grows while the shared fields stay fixed.
 */
using System;
using System.Collections;
using System.IO;

namespace Fenrivia.SourceSafe
{
	public class JournalEntryGroup {
		public JournalEntryAction Action;
		public string Comment;
		public string Label;
		public DateTime Date;
		public string UserName;
		public string DestinationFileName;
		private ArrayList FileVersions;

		public JournalEntryGroup(JournalEntry entry) {
			Action = entry.Action;
			UserName = entry.UserName;
			Date = entry.Date;
			Comment = entry.Comment;
			DestinationFileName = entry.DestinationFileName;
			Label = entry.Label;
			FileVersions = new ArrayList();
			FileVersions.Add(entry.FileVersion);
		}

		/// <summary>
		/// Starts with no files; files come in through Add, which checks each entry against these
		/// fields.
		/// </summary>
		public JournalEntryGroup(JournalEntryAction action, string userName, DateTime date, string comment, string destinationFileName, string label) {
			Action = action;
			UserName = userName;
			Date = date;
			Comment = comment;
			DestinationFileName = destinationFileName;
			Label = label;
			FileVersions = new ArrayList();
		}

		public bool IsInGroup(JournalEntry entry) {
			// Null-tolerant comparison: two nulls match, and a null never matches a non-null.
			bool labelsEqual = (Label == null || entry.Label == null) ? Label == entry.Label : Label.Equals(entry.Label);
			bool commentsEqual = (Comment == null || entry.Comment == null) ? Comment == entry.Comment : Comment.Equals(entry.Comment);
			bool destinationFileNamesEqual = (DestinationFileName == null || entry.DestinationFileName == null) ? DestinationFileName == entry.DestinationFileName : DestinationFileName.Equals(entry.DestinationFileName);

			// UserName must be non-null here. Parsed dates carry only minutes, so entries written
			// in the same minute with every other field equal fall into one group.
			return (Action == entry.Action &&
					UserName.Equals(entry.UserName) &&
					commentsEqual &&
					labelsEqual &&
					destinationFileNamesEqual &&
					Date.Equals(entry.Date));
		}

		public bool Add(JournalEntry entry) {
			if (IsInGroup(entry)) {
				FileVersions.Add(entry.FileVersion);
				return true;
			} else {
				return false;
			}
		}

		public FileVersion[] GetFiles() {
			FileVersion[] ret = new FileVersion[FileVersions.Count];
			FileVersions.CopyTo(ret);
			return ret;
		}

		public string GetAction() {
			return JournalEntry.GetAction(this.Action);
		}

		public string GetActionDetail() {
			return JournalEntry.GetActionDetail(this.Action, this.DestinationFileName, this.Label);
		}

		public string ToString() {
			StringWriter s = new StringWriter();
			s.WriteLine(GetAction());
			s.WriteLine(UserName);
			s.WriteLine(Date.ToString("M/d/yy h:mt"));
			s.WriteLine(Comment);
			s.WriteLine("Files:");
			foreach (FileVersion fileVersion in FileVersions) {
				s.WriteLine("\t"+fileVersion.FileName+" : "+fileVersion.Version);
			}
			s.Close();
			return s.ToString();
		}

		/// <summary>
		/// Builds a one-file Checkin group for trying out a template; the entry's fields match the
		/// group's, so Add accepts it.
		/// </summary>
		public static JournalEntryGroup GetTestInstance() {
			DateTime date = DateTime.Now;
			string comment = "This is a test email from SourceWatch";
			string fileName = "$/myproject/test";
			string userName = "TestUser";

			JournalEntryGroup retJournalEntryGroup = new JournalEntryGroup(JournalEntryAction.Checkin, userName, date, comment, null, null);
			retJournalEntryGroup.Add(new JournalEntry(JournalEntryAction.Checkin, userName, date, comment, null, null, fileName, 2));
			return retJournalEntryGroup;
		}
	}
}
