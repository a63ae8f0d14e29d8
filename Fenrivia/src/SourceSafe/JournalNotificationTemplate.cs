/*
 * Renders and sends notification mail for entry groups. The manager holds a list of named
 * templates and the license level, and each template keeps a reference back to its manager so
 * SendEmail can check that level. SendEmail filters by action and fills a table of %placeholder%
 * values from the group. It then expands sender, subject and body through GetValue and sends one
 * message per recipient through SmtpMail, retrying on one kind of failure. The %files% block is
 * built once per call and cached in that table, so all three fields reuse it.
 */
using System;
using System.Collections;
using System.IO;
using System.Web.Mail;

namespace Fenrivia.SourceSafe
{
	public class JournalNotificationTemplateManager {
		private ArrayList templates;
		internal SourceWatchLicense License;
		public JournalNotificationTemplateManager(SourceWatchLicense license) {
			License = license;
			templates = new ArrayList();
		}

		public void AddTemplate(string name, string sender, string subject, string body) {
			JournalNotificationTemplate newTemplate = new JournalNotificationTemplate(this, name, sender, subject, body);
			AddTemplate(newTemplate);
		}

		public void AddTemplate(JournalNotificationTemplate template) {
			templates.Add(template);
		}

		/// <summary>
		/// Linear, case-sensitive search by exact name; the first match wins when names repeat, and
		/// null means none was found.
		/// </summary>
		public JournalNotificationTemplate GetTemplate(string name) {
			foreach(JournalNotificationTemplate template in templates) {
				if (template.Name.Equals(name)) {
					return template;
				}
				
			}
			return null;
		}

		public JournalNotificationTemplate[] GetTemplates() {
			JournalNotificationTemplate[] ret = new JournalNotificationTemplate[templates.Count];
			templates.CopyTo(ret);
			return ret;
		}

		/// <summary>
		/// The class does not override Equals, so removal is by reference.
		/// </summary>
		public void RemoveTemplate(JournalNotificationTemplate template) {
			templates.Remove(template);
		}
	}



	public class JournalNotificationTemplate {	
		public JournalNotificationTemplateManager Mgr;
		public string Name;
		public string Sender;
		public string Subject;
		public string Body;

		/// <summary>
		/// Used when no action filter is given, so every action listed here sends mail.
		/// </summary>
		private static JournalEntryAction[] AllNotifyActions = new JournalEntryAction[]
																 {JournalEntryAction.Checkin, JournalEntryAction.Copy, JournalEntryAction.Add,
																  JournalEntryAction.Delete, JournalEntryAction.Rollback, JournalEntryAction.Create,
																  JournalEntryAction.Destroy, JournalEntryAction.Rename, JournalEntryAction.Move,
																  JournalEntryAction.Label, JournalEntryAction.Share, JournalEntryAction.Recover,
																  JournalEntryAction.Purge};

		public JournalNotificationTemplate(JournalNotificationTemplateManager mgr, string name, string sender, string subject, string body) {
			Mgr = mgr;
			Name = name;
			Sender = sender;
			Subject = subject;
			Body = body;
		}

		public void SendEmail(string mailServer, string[] recipients, JournalEntryGroup entry) {
			SendEmail(mailServer, recipients, entry, AllNotifyActions);
		}
		
		public void SendEmail(string mailServer, string[] recipients, JournalEntryGroup entry, JournalEntryAction[] notifyActions) {
			// A null notifyActions sends for every action. Otherwise a group whose action is
			// absent is skipped silently, before the server and recipients are checked.
			if (notifyActions != null && Array.IndexOf(notifyActions, entry.Action) == -1) return;
			if (mailServer == null || mailServer.Length == 0) throw new ApplicationException("No mail server was specified");
			if (recipients.Length == 0) throw new ApplicationException("No recipients were specified");

			Hashtable values = new Hashtable();
			values["%action%"] = entry.GetAction();
			values["%action_detail%"] = entry.GetActionDetail();
			values["%user%"] = entry.UserName;
			// Mail dates use four-digit years and an AM/PM designator, unlike the format used for
			// parsing.
			values["%date%"] = entry.Date.ToString("M/d/yyyy h:mm tt");
			values["%comment%"] = (entry.Comment==null ? "" : entry.Comment);
			values["%label%"] = (entry.Label==null ? "" : entry.Label);
			

			string sender = GetSender(values, entry);
			string subject = GetSubject(values, entry);
			string body = GetBody(values, entry);

			if (Mgr.License == SourceWatchLicense.Free)
				body = body + FREE_LICENSE_EMAIL_TAG_LINE;
			
			// SmtpServer is static, so this setting applies to every send in the process.
			SmtpMail.SmtpServer = mailServer;
			foreach (string recipient in recipients) {
				// Each recipient gets up to three tries. Only an HttpException whose message
				// contains the CDO access text is retried, after a one-second pause. The third
				// such failure, or any other error, is rethrown and ends sending to the remaining
				// recipients.
				for (int i=0; i<3; i++) {
					try {
						SmtpMail.Send(sender, recipient, subject, body);
					} catch (System.Web.HttpException e) {
						if (e.Message.IndexOf("Could not access 'CDO.Message' object") == -1 || i == 2)
							throw e;
						System.Threading.Thread.Sleep(1000);
						continue;
					}
					// Reached only after a successful send, which ends the retries for this
					// recipient.
					break;
				}
			}
		}

		

		private string GetSender(Hashtable values, JournalEntryGroup entry) {
			return GetValue(Sender, values, entry);
		}

		private string GetSubject(Hashtable values, JournalEntryGroup entry) {
			return GetValue(Subject, values, entry);
		}

		private string GetBody(Hashtable values, JournalEntryGroup entry) {
			return GetValue(Body, values, entry);
		}

		/// <summary>
		/// Expands %files% by repeating its whole template line once per file, then substitutes
		/// every key. For example, the line "- %files%\n" with files a at version 2 and b at
		/// version 3 becomes "- a : 2\n- b : 3\n".
		/// </summary>
		private string GetValue(string template, Hashtable values, JournalEntryGroup entry) {
			int filesStartIndex = -1;
			if ((filesStartIndex=template.IndexOf("%files%"))!=-1 && !values.ContainsKey("%files%")) {
				int endOfLineIndex = template.IndexOf("\n", filesStartIndex);
				if (endOfLineIndex==-1)
					endOfLineIndex = template.Length-1;
				int startOfLineIndex = filesStartIndex;
				// Walks back to the previous newline; reaching -1 means the line starts at index
				// 0.
				while (startOfLineIndex != -1 && template[startOfLineIndex] != '\n') {
					startOfLineIndex--;
				}
				string origLine = template.Substring(startOfLineIndex+1, endOfLineIndex-startOfLineIndex);
				// Cuts the line out and leaves only the bare %files% token, so the generic replace
				// below inserts the expanded block. With no trailing newline, the last character
				// counts as the end of the line.
				template = template.Substring(0, startOfLineIndex+1)+"%files%"+(endOfLineIndex==template.Length-1 ? "" : template.Substring(endOfLineIndex+1));
				StringWriter w = new StringWriter();
				FileVersion[] files = entry.GetFiles();
				foreach(FileVersion file in files) {
					string replacement = file.FileName+" : "+file.Version;
					w.Write(origLine.Replace("%files%", replacement));
				}
				w.Close();
				// Cached in the shared table, so later calls for subject and body skip the
				// rebuild.
				values["%files%"] = w.ToString();
			}
			// Values are plain strings; keys that do not appear in the template are skipped.
			foreach (string key in values.Keys) {
				if (template.IndexOf(key) != -1) {
					template = template.Replace(key, (string)values[key]);
				}
			}
			

			return template;
		}

		private static string FREE_LICENSE_EMAIL_TAG_LINE = "\r\n\r\nSourceWatch Free version has been brought to you by Fenrivia Software.  For information on the Professional version, or our other products, please see www.fenriviasoftware.example.";
	}
}
