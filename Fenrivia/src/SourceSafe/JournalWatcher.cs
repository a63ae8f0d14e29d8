/*
 * Runs the polling loop. After a 30-second start delay it reloads settings, mails each journal's
 * new groups, and saves settings so the advanced offsets persist, then sleeps for the configured
 * interval in seconds. Errors are logged instead of ending the loop, and clearing IsRunning stops
 * the loop after the current sleep.
 */
using System;
using System.Threading;

using Fenrivia.Utility;

namespace Fenrivia.SourceSafe
{
	public class JournalWatcher {
		public Logger Log;
		public bool IsRunning;
		SourceWatchConfig Config;

		public JournalWatcher(string settingsFileName, string logFileName) {
			IsRunning = false;
			Config = new SourceWatchConfig(settingsFileName);
			// Sets the working directory for the whole process, so later relative paths resolve
			// against the configured default directory.
			Environment.CurrentDirectory = Config.DefaultDir;
			Log = new Logger(logFileName);
		}

		public void run() {
			IsRunning = true;
			Thread.Sleep(30000);
			while (IsRunning) {
				try {
					ReadSettings();
					WatchJournals();
					SaveSettings();
				} catch (Exception e) {
					Log.LogException(e);
				}
				Thread.Sleep(Config.Interval*1000);
			}
		}

		public void ReadSettings() {
			Config.Load();
		}

		public void WatchJournals() {
			Journal[] journals = Config.GetJournals();
			foreach (Journal journal in journals) {
				JournalReader reader = null;
				try {
					reader = new JournalReader(journal.GetFileName());
					JournalEntryGroup[] entryGroups = reader.GetGroupEntries(journal.Offset);

					foreach (JournalEntryGroup entryGroup in entryGroups) {
						journal.GetEmailTemplate().SendEmail(Config.MailServer, journal.GetEmailRecipients(), entryGroup, journal.GetNotifyActions());
					}
					// The offset moves only when every group was mailed without throwing. After a
					// failure it stays where it was, so the same entries are read and mailed again
					// on the next pass.
					journal.Offset = reader.GetFilePosition();
				} catch (Exception e) {
					Log.LogException(e);
				} finally {
					if (reader != null) reader.Close();
				}
			}
		}

		public void SaveSettings() {
			Config.Save();
		}
	}
}
