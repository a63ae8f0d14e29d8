/*
 * Reads journal records from a byte offset onward and can group them. GetEntries seeks the stream,
 * skips lines until one starts with "$", and parses records until the end of the file.
 * GetGroupEntries then merges adjacent matching entries. GetFilePosition reports the stream
 * position afterward, which the caller stores as the next offset.
 */
using System;
using System.Collections;
using System.IO;

namespace Fenrivia.SourceSafe
{
	public class JournalReader {
		public string FileName;
		private FileInfo FileInfo;
		private FileStream FileStream;
		private StreamReader Reader;

		public JournalReader(string fileName) {
			FileName = fileName;
			FileInfo = new FileInfo(FileName);
			FileStream = FileInfo.OpenRead();
			Reader = new StreamReader(FileStream);
		}

		public void Close() {
			Reader.Close();
		}

		public long GetFilePosition() {
			return FileStream.Position;
		}

		public JournalEntry[] GetEntries(long byteOffset) {
			return GetEntries(byteOffset, false);
		}

		public JournalEntry[] GetEntries(long byteOffset, bool sorted) {
			ArrayList entries = new ArrayList();
			try {
				// A negative offset starts at the end of the file, so no entries are read.
				if (byteOffset >= 0)
					FileStream.Seek(byteOffset, SeekOrigin.Begin);
				else
					FileStream.Seek(0, SeekOrigin.End);
				while (true) {
					// Drops lines until one starts with "$" (the start of a record), which also
					// skips any partial record when the offset lands in the middle of one.
					while (Reader.Peek() != '$' && Reader.Peek() != -1) {
						Reader.ReadLine();
					}
					JournalEntry entry = JournalEntry.ReadNext(Reader);
					if (entry == null)
						break;
					entries.Add(entry);
					// Consumes the blank separator line that follows each record.
					Reader.ReadLine();
				}
			} catch (Exception e) {
				// Any failure, including an unknown action line, is rethrown with only its message
				// kept.
				throw new ApplicationException("The following error occured: "+e.Message);
			}
			if (sorted)
				entries.Sort();

			JournalEntry[] ret = new JournalEntry[entries.Count];
			entries.CopyTo(ret);
			return ret;
		}

		public JournalEntryGroup[] GetGroupEntries(long byteOffset) {
			JournalEntry[] entries = GetEntries(byteOffset);
			ArrayList groups = new ArrayList();
			JournalEntryGroup currentGroup = null;
			// Each entry is compared only with the latest group, so only neighbouring entries can
			// merge.
			foreach (JournalEntry entry in entries) {
				bool added = false;
				if (currentGroup != null)
					added = currentGroup.Add(entry);
				if (!added) {
					currentGroup = new JournalEntryGroup(entry);
					groups.Add(currentGroup);
				}
			}

			JournalEntryGroup[] ret = new JournalEntryGroup[groups.Count];
			groups.CopyTo(ret);
			return ret;
		}
	}
}
