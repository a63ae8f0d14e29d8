/*
 * Reads and writes the XML settings for a tool that watches journals and mails notifications, and
 * holds install data read from the registry. The constructor reads the install folder, the
 * install-notification flag and the license tier from the registry. Load must run before any
 * journal or template method, because it creates the journal list and the template manager. Load
 * turns template and journal elements into objects, and Save rebuilds the whole document from
 * those objects and overwrites the file. The license tier caps how many entries Load keeps and
 * chooses the product name.
 */
using System;
using System.Xml;
using System.Web.Mail;
using System.Collections;
using Microsoft.Win32;

namespace Fenrivia.SourceSafe
{
	public enum SourceWatchLicense
	{
		Free,
		Professional
	}

	public enum JournalEntryAction
	{
		Checkin, Copy, Add, Delete, Rollback, Create, Destroy, Rename, Move, Label, Share, Recover, Purge
	}

	public class SourceWatchConfig
	{
		public string FileName;
		/// <summary>
		/// Read from settings/interval by Load and written back by Save; Int32.Parse throws on text
		/// that is not a whole number.
		/// </summary>
		public int Interval;
		public string AdminName;
		public string AdminEmail;
		public string MailServer;

		public JournalNotificationTemplateManager TemplateMgr;
		/// <summary>
		/// Null until Load runs, so AddJournal, RemoveJournal, GetJournals and Save all need Load
		/// to have been called first.
		/// </summary>
		ArrayList Journals;

		public SourceWatchLicense License;

		public string DefaultDir;
		/// <summary>
		/// True when the registry Notify value equals 1; Save sets it after an install mail
		/// succeeds, so later Saves skip the mail.
		/// </summary>
		private bool HasSentInstallNotification;

		public SourceWatchConfig(string configFileName)
		{
			FileName = configFileName;

			// Opened read-only; the key and its Notify value must exist, since a null key or a
			// missing Notify value makes the next lines throw.
			RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Fenrivia Software\SourceWatch");
			DefaultDir = (string) key.GetValue("InstallDir");
			HasSentInstallNotification = ((int) key.GetValue("Notify") == 1);

			// An absent License value, or any text other than the fixed string below, leaves the
			// tier at Free.
			string key2 = (string) key.GetValue("License");
			key.Close();

			if (key2 != null && key2.Equals("YOUR_LICENSE_KEY"))
			{
				License = SourceWatchLicense.Professional;
			}
			else
			{
				License = SourceWatchLicense.Free;
			}
		}

		public void Load()
		{
			// Both collections are recreated, so calling Load again discards journals or templates
			// added or removed since the last Save.
			Journals = new ArrayList();
			TemplateMgr = new JournalNotificationTemplateManager(License);

			XmlDocument doc = new XmlDocument();
			// With no resolver, external DTDs and entities are not fetched while the file is
			// parsed.
			doc.XmlResolver = null;
			doc.Load(FileName);

			// Each setting node is required: SelectSingleNode returns null for a missing path, and
			// reading InnerText on it throws.
			XmlNode intervalNode = doc.SelectSingleNode("/sourcesafe/settings/interval/text()");
			Interval = Int32.Parse(intervalNode.InnerText);

			AdminName = doc.SelectSingleNode("/sourcesafe/settings/administrator/name/text()").InnerText;
			AdminEmail = doc.SelectSingleNode("/sourcesafe/settings/administrator/email/text()").InnerText;

			MailServer = doc.SelectSingleNode("/sourcesafe/settings/mailserver/text()").InnerText;
			
			XmlNodeList templateNodes = doc.SelectNodes("/sourcesafe/templates/template");
			foreach (XmlNode templateNode in templateNodes)
			{
				string name = ((XmlElement) templateNode).GetAttribute("name");
				string sender = templateNode.SelectSingleNode("sender/text()").InnerText;
				sender = sender.Trim();
				string subject = templateNode.SelectSingleNode("subject/text()").InnerText;
				subject = subject.Trim();
				string body = templateNode.SelectSingleNode("body/text()").InnerText;
				// Normalizes every line break to CRLF, e.g. "a\nb\r\nc" becomes "a~~b~~c" and then
				// "a\r\nb\r\nc"; a literal "~~" already in the text also turns into a line break.
				body = body.Replace("\r\n", "~~");
				body = body.Replace("\r", "~~");
				body = body.Replace("\n", "~~");
				body = body.Replace("~~", "\r\n");
				TemplateMgr.AddTemplate(name, sender, subject, body);

				// Under the Free license only the first template in document order is kept.
				if (License == SourceWatchLicense.Free)
				{
					break;
				}
			}

			XmlNodeList journalNodes = doc.SelectNodes("/sourcesafe/journals/journal");

			foreach (XmlNode journalNode in journalNodes)
			{
				string srcsafeIniFileName = ((XmlElement) journalNode).GetAttribute("name");
				XmlNode offsetNode = journalNode.SelectSingleNode("offset/text()");
				string offsetStr = offsetNode.InnerText;
				// The offset must be digits that fit in a long, or Int64.Parse throws.
				long offset = Int64.Parse(offsetStr);
				XmlNodeList notifyEmailNodes = journalNode.SelectNodes("notification/recipients/recipient/text()");

				// Recipient texts are copied in document order; a journal with no recipients gets
				// an empty array.
				string[] notifyEmails = new string[notifyEmailNodes.Count];
				for (int i = 0; i < notifyEmailNodes.Count; i++)
				{
					XmlNode notifyEmailNode = notifyEmailNodes.Item(i);
					notifyEmails[i] = notifyEmailNode.InnerText;
				}

				// Only the template name is read here; it is resolved through TemplateMgr below,
				// after all templates have already been loaded.
				string templateName = journalNode.SelectSingleNode("template/@name").InnerText;

				XmlNodeList actionNodes = journalNode.SelectNodes("notification/actions/action");
				ArrayList actions = new ArrayList();
				foreach (XmlElement actionNode in actionNodes)
				{
					string name = actionNode.GetAttribute("name");
					string on = actionNode.GetAttribute("on");

					// Only actions whose on attribute is exactly "true" are kept; the others are
					// dropped, and Save writes back only the kept ones.
					if (on.Equals("true"))
					{
						// Names are compared case-sensitively with enum member names, and a name
						// that matches none keeps this default, so "checkin" or "Foo" both become
						// Checkin.
						JournalEntryAction action = JournalEntryAction.Checkin;
						if (JournalEntryAction.Add.ToString().Equals(name))
						{
							action = JournalEntryAction.Add;
						}
						else if (JournalEntryAction.Checkin.ToString().Equals(name))
						{
							action = JournalEntryAction.Checkin;
						}
						else if (JournalEntryAction.Copy.ToString().Equals(name))
						{
							action = JournalEntryAction.Copy;
						}
						else if (JournalEntryAction.Create.ToString().Equals(name))
						{
							action = JournalEntryAction.Create;
						}
						else if (JournalEntryAction.Delete.ToString().Equals(name))
						{
							action = JournalEntryAction.Delete;
						}
						else if (JournalEntryAction.Destroy.ToString().Equals(name))
						{
							action = JournalEntryAction.Destroy;
						}
						else if (JournalEntryAction.Label.ToString().Equals(name))
						{
							action = JournalEntryAction.Label;
						}
						else if (JournalEntryAction.Move.ToString().Equals(name))
						{
							action = JournalEntryAction.Move;
						}
						else if (JournalEntryAction.Purge.ToString().Equals(name))
						{
							action = JournalEntryAction.Purge;
						}
						else if (JournalEntryAction.Recover.ToString().Equals(name))
						{
							action = JournalEntryAction.Recover;
						}
						else if (JournalEntryAction.Rename.ToString().Equals(name))
						{
							action = JournalEntryAction.Rename;
						}
						else if (JournalEntryAction.Rollback.ToString().Equals(name))
						{
							action = JournalEntryAction.Rollback;
						}
						else if (JournalEntryAction.Share.ToString().Equals(name))
						{
							action = JournalEntryAction.Share;
						}

						actions.Add(action);
					}
				}

				JournalNotificationTemplate template = TemplateMgr.GetTemplate(templateName);

				Journal journal = new Journal(srcsafeIniFileName, offset, notifyEmails, template, actions);
				Journals.Add(journal);

				// Under the Free license only the first journal is kept.
				if (License == SourceWatchLicense.Free)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Builds a new document from in-memory state instead of editing the file, so anything Load
		/// ignored is lost. Element order under settings differs from the loaded file, but Load
		/// finds nodes by path, so the saved file reads back the same.
		/// </summary>
		public void Save()
		{
			XmlDocument doc = new XmlDocument();

			XmlElement rootNode = doc.CreateElement("sourcesafe"); // root node
			XmlElement parent = rootNode;
			doc.AppendChild(rootNode);

			XmlElement newNode;

			// settings
			newNode = doc.CreateElement("settings");
			parent.AppendChild(newNode);
			parent = newNode;

			// interval
			newNode = doc.CreateElement("interval");
			newNode.AppendChild(doc.CreateTextNode(Interval.ToString()));
			parent.AppendChild(newNode);

			// mailserver
			newNode = doc.CreateElement("mailserver");
			newNode.AppendChild(doc.CreateTextNode(MailServer));
			parent.AppendChild(newNode);

			// administrator
			newNode = doc.CreateElement("administrator");
			parent.AppendChild(newNode);
			parent = newNode;

			// name
			newNode = doc.CreateElement("name");
			newNode.AppendChild(doc.CreateTextNode(AdminName));
			parent.AppendChild(newNode);

			// email
			newNode = doc.CreateElement("email");
			newNode.AppendChild(doc.CreateTextNode(AdminEmail));
			parent.AppendChild(newNode);


			// journals
			parent = rootNode;
			newNode = doc.CreateElement("journals");
			parent.AppendChild(newNode);
			parent = newNode;

			// Kept so that each journal iteration can reset parent to the journals element after
			// descending into notification and recipients.
			XmlElement journalsNode = parent;
			//Iterate the journals
			foreach (Journal j in Journals)
			{
				parent = journalsNode;
				// journal
				newNode = doc.CreateElement("journal");
				newNode.SetAttribute("name", j.SrcsafeIniFileName);
				parent.AppendChild(newNode);
				parent = newNode;

				// offset
				newNode = doc.CreateElement("offset");
				newNode.AppendChild(doc.CreateTextNode(j.Offset.ToString()));
				parent.AppendChild(newNode);

				// template.name
				newNode = doc.CreateElement("template");
				newNode.SetAttribute("name", j.GetEmailTemplate().Name);
				parent.AppendChild(newNode);

				// notification
				newNode = doc.CreateElement("notification");
				parent.AppendChild(newNode);
				parent = newNode;

				// recipients
				newNode = doc.CreateElement("recipients");
				parent.AppendChild(newNode);
				parent = newNode;

				//Iterate the recipients and add one by one
				foreach (string s in j.GetEmailRecipients())
				{
					newNode = doc.CreateElement("recipient");
					newNode.AppendChild(doc.CreateTextNode(s)); 
					parent.AppendChild(newNode);
				}

				// Steps back from recipients to notification, so that actions becomes its sibling
				// and matches the notification/actions path that Load reads.
				parent = (XmlElement) parent.ParentNode;

				// actions
				newNode = doc.CreateElement("actions");
				parent.AppendChild(newNode);
				parent = newNode;

				//Iterate the actions and add one by one
				foreach (JournalEntryAction action in j.GetNotifyActions())
				{
					newNode = doc.CreateElement("action");
					newNode.SetAttribute("name", action.ToString());
					// Every action is written as on, because only enabled actions are held in
					// memory.
					newNode.SetAttribute("on", "true");
					parent.AppendChild(newNode);
				}
			}

			// templates
			parent = rootNode;
			newNode = doc.CreateElement("templates");
			parent.AppendChild(newNode);
			parent = newNode;

			XmlElement templatesNode = parent;
			//Iterate the templates and add one by one
			foreach (JournalNotificationTemplate t in TemplateMgr.GetTemplates())
			{
				parent = templatesNode;
				// template
				newNode = doc.CreateElement("template");
				newNode.SetAttribute("name", t.Name);
				parent.AppendChild(newNode);
				parent = newNode;

				// sender
				newNode = doc.CreateElement("sender");
				newNode.AppendChild(doc.CreateTextNode(t.Sender));
				parent.AppendChild(newNode);

				// subject
				newNode = doc.CreateElement("subject");
				newNode.AppendChild(doc.CreateTextNode(t.Subject)); 
				parent.AppendChild(newNode);

				// body
				newNode = doc.CreateElement("body");
				newNode.AppendChild(doc.CreateTextNode(t.Body)); 
				parent.AppendChild(newNode);
			}

			// Overwrites FileName with ASCII encoding and elements indented by four spaces.
			XmlTextWriter xtr = new XmlTextWriter(FileName, System.Text.Encoding.ASCII);
			xtr.Formatting = Formatting.Indented;
			xtr.Indentation = 4;
			doc.Save(xtr);
			xtr.Close();

			// send notification that someone installed the software
			if (!HasSentInstallNotification && !MailServer.Equals("") && !AdminEmail.Equals(""))
			{
				SmtpMail.SmtpServer = MailServer;
				bool notificationSent = false;
				// Up to three attempts, with a one-second sleep after each failure; e.g. failure,
				// failure, success takes about two seconds and then sets the flag.
				for (int tries = 0; tries < 3; tries++)
				{
					try
					{
						string from = "sourcewatch@vendor.example";
						string to = "license@vendor.example";
						string subject = "SourceWatch install";
						string body = AdminName + " (" + AdminEmail + ")";
						SmtpMail.Send(from, to, subject, body);
						notificationSent = true;
					}
					catch (Exception)
					{
						System.Threading.Thread.Sleep(1000);
						continue;
					}
					// Reached only after a send succeeds, because the catch's continue skips it.
					break;
				}

				if (notificationSent)
				{
					HasSentInstallNotification = true;
					// Opened writable so the flag is stored and later runs skip the mail.
					RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Fenrivia Software\SourceWatch", true);
					key.SetValue("Notify", 1);
				}
			}
		}

		/// <summary>
		/// Returns a new array on each call, so changing the array leaves the list unchanged; the
		/// Journal objects themselves are shared.
		/// </summary>
		public Journal[] GetJournals()
		{
			Journal[] ret = new Journal[Journals.Count];
			Journals.CopyTo(ret);

			return ret;
		}

		public void AddJournal(Journal journal)
		{
			Journals.Add(journal);
		}

		public void RemoveJournal(Journal journal)
		{
			// ArrayList.Remove matches by Equals and does nothing when the journal is absent.
			Journals.Remove(journal);
		}

		public JournalNotificationTemplate[] GetTemplates()
		{
			return TemplateMgr.GetTemplates();
		}

		public JournalNotificationTemplate GetTemplate(string name)
		{
			return TemplateMgr.GetTemplate(name);
		}

		public void AddTemplate(JournalNotificationTemplate template)
		{
			TemplateMgr.AddTemplate(template);
		}

		public void RemoveTemplate(JournalNotificationTemplate template)
		{
			TemplateMgr.RemoveTemplate(template);
		}

		/// <summary>
		/// Depends only on the license tier set in the constructor.
		/// </summary>
		public string GetProductName()
		{
			if (License == SourceWatchLicense.Professional)
			{
				return "SourceWatch 1.0 Professional";
			}
			else
			{
				return "SourceWatch 1.0 Free";
			}
		}
	}
}
