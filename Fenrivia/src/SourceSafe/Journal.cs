/*
 * Holds the settings for one watched journal: the journal file path read from the given ini file,
 * the byte offset where unread entries begin, the mail recipients, the notification template, and
 * which actions trigger mail. Both constructors go through Init, which throws ApplicationException
 * if the ini has no Journal_File key or if the named file does not exist. Offset is public so the
 * caller can move it forward after each pass, which keeps already-mailed entries from being read
 * again.
 */
using System;
using System.Collections;
using System.IO;

using Fenrivia.Utility;

namespace Fenrivia.SourceSafe
{
	public class Journal {
		public string SrcsafeIniFileName;
		private string FileName;
		public long Offset;
		private string[] EmailRecipients;
		private JournalNotificationTemplate EmailTemplate;
		private ArrayList NotifyActions;


		/// <summary>
		/// The default set holds all thirteen actions listed here. A fresh ArrayList is built for
		/// each instance, so SetNotifyActions on one journal leaves every other journal alone.
		/// </summary>
		public Journal(string srcsafeIniFileName, long offset, string[] emailRecipients, JournalNotificationTemplate emailTemplate) {
			ArrayList notifyActions = new ArrayList();
			notifyActions.Add(JournalEntryAction.Add);
			notifyActions.Add(JournalEntryAction.Checkin);
			notifyActions.Add(JournalEntryAction.Copy);
			notifyActions.Add(JournalEntryAction.Delete);
			notifyActions.Add(JournalEntryAction.Destroy);
			notifyActions.Add(JournalEntryAction.Create);
			notifyActions.Add(JournalEntryAction.Label);
			notifyActions.Add(JournalEntryAction.Move);
			notifyActions.Add(JournalEntryAction.Purge);
			notifyActions.Add(JournalEntryAction.Recover);
			notifyActions.Add(JournalEntryAction.Rename);
			notifyActions.Add(JournalEntryAction.Rollback);
			notifyActions.Add(JournalEntryAction.Share);
			Init(srcsafeIniFileName, offset, emailRecipients, emailTemplate, notifyActions);
		}

		/// <summary>
		/// The caller's list is stored by reference, so later changes the caller makes to it also
		/// change what this journal notifies on.
		/// </summary>
		public Journal(string srcsafeIniFileName, long offset, string[] emailRecipients, JournalNotificationTemplate emailTemplate, ArrayList notifyActions) {
			Init(srcsafeIniFileName, offset, emailRecipients, emailTemplate, notifyActions);
		}

		public void Init(string srcsafeIniFileName, long offset, string[] emailRecipients, JournalNotificationTemplate emailTemplate, ArrayList notifyActions) {
			SrcsafeIniFileName = srcsafeIniFileName;
			IniFileReader inif = new IniFileReader(SrcsafeIniFileName);
			// Uses the sectionless line-scan lookup; the null default is how a missing journal
			// setting is detected.
			FileName = inif.GetValue("Journal_File", null);
			if (FileName == null) {
				throw new ApplicationException("SourceSafe journaling is not enabled in "+SrcsafeIniFileName);
			}
			FileInfo fi = new FileInfo(FileName);
			if (!fi.Exists) {
				throw new ApplicationException("The journaling file "+FileName+" specified in "+SrcsafeIniFileName+" does not exist.");
			} else {
				Offset = offset;
				// An offset of -1 means start at the file's current length, so existing history is
				// skipped and only entries written later are reported.
				if (Offset == -1)
					Offset = fi.Length;
				EmailRecipients = emailRecipients;
				EmailTemplate = emailTemplate;
				NotifyActions = notifyActions;
			}
		}

		public string[] GetEmailRecipients() {
			return EmailRecipients;
		}

		public void SetEmailRecipients(string[] emailRecipients) {
			// Copies the array so later edits by the caller don't change the stored recipients,
			// whereas GetEmailRecipients returns the stored array itself.
			EmailRecipients = new string[emailRecipients.Length];
			emailRecipients.CopyTo(EmailRecipients, 0);
		}

		public JournalNotificationTemplate GetEmailTemplate() {
			return EmailTemplate;
		}

		public void SetEmailTemplate(JournalNotificationTemplate template) {
			EmailTemplate = template;
		}

		public JournalEntryAction[] GetNotifyActions() {
			// Returns a copy, so editing the result does not change the notify set.
			JournalEntryAction[] ret = new JournalEntryAction[NotifyActions.Count];
			NotifyActions.CopyTo(ret);
			return ret;
		}

		public bool HasNotifyActions(JournalEntryAction action) {
			return NotifyActions.Contains(action);
		}

		/// <summary>
		/// Turning on an action already present, or off one that is absent, leaves the list
		/// unchanged, so duplicates never build up.
		/// </summary>
		public void SetNotifyActions(JournalEntryAction action, bool on) {
			if (on) {
				if (!NotifyActions.Contains(action))
					NotifyActions.Add(action);
			}
			if (!on) {
				if (NotifyActions.Contains(action))
					NotifyActions.Remove(action);
			}
		}

		public string GetFileName() {
			return FileName;
		}
	}
}
