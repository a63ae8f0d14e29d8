/*
 * Parses one journal record into a JournalEntry and turns actions back into display text. ReadNext
 * reads a record as four fixed lines (item path, version, user/date/time, action text) followed by
 * comment lines up to a blank line. It chooses the action from the wording of the fourth line and
 * passes all the lines to Create, which splits them with the small Parse helpers. FileVersion
 * pairs the resolved item path with its version and is what groups and mails list per file.
 * Entries compare by date with the newest first.
 */
using System;
using System.IO;

namespace Fenrivia.SourceSafe
{
	public class JournalEntry : IComparable {
		public JournalEntryAction Action;
		public string Comment;
		public DateTime Date;
		public string UserName;
		/// <summary>
		/// For actions whose first line is a directory, the path is that directory joined with the
		/// item name taken from the action line.
		/// </summary>
		public FileVersion FileVersion;
		/// <summary>
		/// Filled only for Rename, Move, Share and Copy; null for every other action.
		/// </summary>
		public string DestinationFileName;
		/// <summary>
		/// Filled only for Label actions; null otherwise.
		/// </summary>
		public string Label;

		public JournalEntry(JournalEntryAction action, string userName, DateTime date, string comment, string destinationFileName, string label,
							string fileName, int version) {
			Action = action;
			UserName = userName;
			Date = date;
			Comment = comment;
			DestinationFileName = destinationFileName;
			Label = label;
			FileVersion = new FileVersion(fileName, version);
		}

		/// <summary>
		/// Returns null only when the stream is already at its end. The caller must have placed the
		/// reader on the first line of a record.
		/// </summary>
		public static JournalEntry ReadNext(StreamReader reader) {
			string fileName = reader.ReadLine();
			if (fileName == null)
				return null;
			string version = reader.ReadLine();
			string user = reader.ReadLine();
			string action = reader.ReadLine();
			string comment = null;
			// Gathers comment lines until the next line starts with a carriage return (a blank
			// CRLF line) or the stream ends. Each gathered line gets a trailing newline, and
			// comment stays null if there are none.
			while (reader.Peek() != '\r' && reader.Peek() != -1) {
				comment = comment + reader.ReadLine() + "\n";
			}
			// The order of the tests matters, because a line could satisfy more than one; prefix
			// tests run first. A line that matches none throws, which stops the rest of the pass.
			if (action.StartsWith("Checked in"))
				return Create(fileName, version, user, action, comment, JournalEntryAction.Checkin, null);
			else if (action.StartsWith("Rolled back"))
				return Create(fileName, version, user, action, comment, JournalEntryAction.Rollback, null);
			else if (action.EndsWith("added"))
				return Create(fileName, version, user, action, comment, JournalEntryAction.Add, null);
			else if (action.EndsWith("deleted"))
				return Create(fileName, version, user, action, comment, JournalEntryAction.Delete, null);
			else if (action.EndsWith("created"))
				return Create(fileName, version, user, action, comment, JournalEntryAction.Create, null);
			else if (action.EndsWith("destroyed"))
				return Create(fileName, version, user, action, comment, JournalEntryAction.Destroy, null);
			else if (action.EndsWith("purged"))
				return Create(fileName, version, user, action, comment, JournalEntryAction.Purge, null);
			else if (action.IndexOf(" renamed to ") !=-1)
				return Create(fileName, version, user, action, comment, JournalEntryAction.Rename, " renamed to ");
			else if (action.IndexOf(" moved to ") !=-1)
				return Create(fileName, version, user, action, comment, JournalEntryAction.Move, " moved to $");
			else if (action.StartsWith("Labeled"))
				return Create(fileName, version, user, action, comment, JournalEntryAction.Label, null);
			else if (action.IndexOf(" shared from ") != -1) {
				return Create(fileName, version, user, action, comment, JournalEntryAction.Share, " shared from $");
			} else if (action.EndsWith("recovered"))
				return Create(fileName, version, user, action, comment, JournalEntryAction.Recover, null);
			else if (action.IndexOf(" copied from ") !=-1)
				return Create(fileName, version, user, action, comment, JournalEntryAction.Copy, " copied from $");
			else {
				throw new ApplicationException("Processing of the journal has been unexpectedly halted by the following line: "+action);
			}
		}

		/// <summary>
		/// line1 to line5 are the raw record lines in file order; line5 is the gathered comment
		/// text and may be null.
		/// </summary>
		private static JournalEntry Create(string line1, string line2, string line3, string line4, string line5, JournalEntryAction action,
										   string fileSeparator) {
			string fileName = null;
			string destinationFileName = null;
			string label = null;
			// These actions name the item itself on line1. The other actions give the parent
			// directory there and the item name on the action line.
			if (action==JournalEntryAction.Checkin || action==JournalEntryAction.Rollback || action==JournalEntryAction.Label) {
				fileName = line1;
				if (action==JournalEntryAction.Label) {
					// Drops the 8-character "Labeled " prefix, so "Labeled Release1" gives
					// "Release1".
					label = line4.Substring(8);
				}
			} else if (action==JournalEntryAction.Add || action==JournalEntryAction.Delete || action==JournalEntryAction.Create
				|| action==JournalEntryAction.Destroy || action==JournalEntryAction.Purge || action==JournalEntryAction.Recover) {
				string parentDirectory = line1;
				string name = null;
				// The name is everything before the last space, so "file.txt added" yields
				// "file.txt".
				ParseFileName(line4, ref name);
				// For example, "$/proj" joined with "file.txt" gives "$/proj/file.txt".
				fileName = parentDirectory+GetPathSeparator(parentDirectory)+name;
			} else if (action==JournalEntryAction.Rename || action == JournalEntryAction.Move || action == JournalEntryAction.Share || action==JournalEntryAction.Copy) {
				string parentDirectory = line1;
				string name1 = null;
				ParseFiles(line4, fileSeparator, ref name1, ref destinationFileName);
				fileName = parentDirectory+GetPathSeparator(parentDirectory)+name1;
			}
			int version = 0;
			ParseVersion(line2, ref version);
			string user = null;
			// ParseUserAndDate either replaces this value or throws.
			DateTime date = DateTime.Now;
			ParseUserAndDate(line3, ref user, ref date);
			string comment = null;
			ParseComment(line5, ref comment);
			return new JournalEntry(action, user, date, comment, destinationFileName, label, fileName, version);
		}

		/// <summary>
		/// Avoids a doubled slash under a root directory: "$/" plus "a.txt" gives "$/a.txt".
		/// </summary>
		private static string GetPathSeparator(string directory) {
			if (directory.EndsWith("/"))
				return "";
			else
				return "/";
		}

		private static void ParseFileName(string line, ref string fileName) {
			// A line with no space gives -1 here, and Substring then throws.
			int pos = line.LastIndexOf(" ");
			fileName = line.Substring(0, pos);
		}

		private static void ParseVersion(string line, ref int version) {
			// Takes the digits after the last ": ", so "Version: 12" gives 12; text that isn't a
			// number throws FormatException.
			int idx = line.LastIndexOf(": ");
			string value = line.Substring(idx+2);
			version = int.Parse(value);
		}

		/// <summary>
		/// Expects "User: ", "Date: " and "Time: " to appear in that order on one line.
		/// </summary>
		private static void ParseUserAndDate(string line, ref string userName, ref DateTime date) {
			int userIndex = line.IndexOf("User: ");
			int dateIndex = line.IndexOf("Date: ");
			int timeIndex = line.IndexOf("Time: ");
			userName = line.Substring(userIndex+6, dateIndex-6);
			userName = userName.TrimEnd();
			// The date text ends one character before "Time: " and is trimmed.
			string sDate = line.Substring(dateIndex+6, timeIndex-(dateIndex+6)-1);
			sDate = sDate.Trim();
			string sTime = line.Substring(timeIndex+6);
			sTime = sTime.Trim();
			// Upper-casing lets the single "t" specifier match a trailing a or p, so "3:07p"
			// becomes "3:07P" before parsing. Parsed dates carry only hours and minutes.
			sTime = sTime.ToUpper();
			string sDatetime = sDate+" "+sTime;
			date = DateTime.ParseExact(sDatetime, "M/dd/yy h:mmt", null);
		}

		/// <summary>
		/// Leaves comment null unless the text starts with "Labeled " or "Comment: ". That prefix
		/// (8 or 9 characters) is dropped, and any further gathered lines are kept as they are.
		/// </summary>
		private static void ParseComment(string line, ref string comment) {
			if (line == null)
				return;
			else if (line.StartsWith("Labeled ")) {
				comment = line.Substring(8);
				return;
			} else if (line.StartsWith("Comment: ")) {
				comment = line.Substring(9);
				return;
			}
		}

		private static void ParseFiles(string line, string separator, ref string file1, ref string file2) {
			// Splits at the last separator. For the separators that end in "$", the cut starts one
			// character early, so the "$" stays on the destination: "a.txt moved to $/proj" gives
			// "a.txt" and "$/proj".
			int pos = line.LastIndexOf(separator);
			file1 = line.Substring(0, pos);
			file2 = line.Substring(pos+separator.Length-1);
		}

		public bool HasDestination() {
			return HasDestination(Action);
		}

		/// <summary>
		/// These are exactly the four actions for which Create fills DestinationFileName.
		/// </summary>
		public static bool HasDestination(JournalEntryAction action) {
			return (action == JournalEntryAction.Rename || action == JournalEntryAction.Move || action == JournalEntryAction.Share || action == JournalEntryAction.Copy);
		}

		/// <summary>
		/// Share, Copy and Move read "from" the destination, Rename reads "to" it, and Label
		/// appends the label text.
		/// </summary>
		public static string GetActionDetail(JournalEntryAction action, string destFileName, string label) {
			if (action == JournalEntryAction.Share || action == JournalEntryAction.Copy || action == JournalEntryAction.Move) {
				return GetAction(action) + " from " + destFileName;
			} else if (action == JournalEntryAction.Rename) {
				return GetAction(action) + " to " + destFileName;
			} else if (action == JournalEntryAction.Label) {
				return GetAction(action) + " " + label;
			} else {
				return GetAction(action);
			}
		}

		public string GetAction() {
			return GetAction(Action);
		}

		/// <summary>
		/// Any value not listed yields "Unknown".
		/// </summary>
		public static string GetAction(JournalEntryAction Action) {
			switch (Action) {
				case JournalEntryAction.Checkin:
					return "Checkin";
				case JournalEntryAction.Copy:
					return "Copy";
				case JournalEntryAction.Add:
					return "Add";
				case JournalEntryAction.Delete:
					return "Delete";
				case JournalEntryAction.Rollback:
					return "Rollback";
				case JournalEntryAction.Create:
					return "Create";
				case JournalEntryAction.Destroy:
					return "Destroy";
				case JournalEntryAction.Rename:
					return "Rename";
				case JournalEntryAction.Move:
					return "Move";
				case JournalEntryAction.Label:
					return "Label";
				case JournalEntryAction.Share:
					return "Share";
				case JournalEntryAction.Recover:
					return "Recover";
				case JournalEntryAction.Purge:
					return "Purge";
				default:
					return "Unknown";
			}
		}

		/// <summary>
		/// Declared without override, so it hides object.ToString; a call through an object-typed
		/// reference does not reach this method.
		/// </summary>
		public string ToString() {
			StringWriter s = new StringWriter();
			s.WriteLine(GetAction());
			s.WriteLine(FileVersion.FileName);
			s.WriteLine(FileVersion.Version);
			s.WriteLine(UserName);
			s.WriteLine(Date.ToString("M/d/yy h:mt"));
			s.WriteLine(Comment);
			s.Close();
			return s.ToString();
		}

		public string GetFileName() {
			return FileVersion.FileName;
		}

		public int GetVersion() {
			return FileVersion.Version;
		}

		public string GetDirectory() {
			return FileVersion.GetDirectory();
		}

		/// <summary>
		/// Compares the other entry's date to this one, reversing the usual order, so Sort puts the
		/// newest entry first. An argument that isn't a JournalEntry throws InvalidCastException.
		/// </summary>
		public int CompareTo(object obj) {
			JournalEntry other = (JournalEntry)obj;
			return other.Date.CompareTo(Date);
		}
	}


	public class FileVersion {
		public string FileName;
		public int Version;
		public FileVersion(string fileName, int version) {
			FileName = fileName;
			Version = version;
		}

		/// <summary>
		/// Returns the text from index 1 up to the last "/", so "$/proj/a.txt" gives "/proj".
		/// </summary>
		public string GetDirectory() {
			int pos = FileName.LastIndexOf("/");
			string dir = FileName.Substring(1, pos-1);
			return dir;
		}
	}
}
