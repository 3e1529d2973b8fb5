/*
 * Builds the text of each file a domain transfer writes, returning strings rather than writing
 * files. Five of the six methods fill a writer from EvbeDex.Converters.Common, let it write into a
 * throwaway temp folder through WriterText and read the result back, so the text is exactly that
 * writer's output. The address book is built by hand. The domain config takes the writer's text
 * and inserts further elements before its closing tag, using options from Utility.Instance.
 */
using System;
using System.Collections;
using System.IO;
using System.Security;
using System.Text;
using EvbeDex.Converters.Common;

namespace ConversionUtilities
{
	/// <summary>
	/// the texts of the files TransferDomain writes; where a writer of EvbeDex.Converters.Common
	/// makes the same file, the text is that writer's own
	/// </summary>
	public class FileStringMaker
	{
		private FileStringMaker()
		{
		}

		/// <summary>
		/// lets a writer make its file in a folder of its own and hands back the file's text
		/// </summary>
		private static string WriterText (string fileName, Action<string> write)
		{
			// A new GUID-named folder for each call, so two calls running at once on different
			// threads never write to the same path, even when the file names match.
			string dir = Path.Combine(Path.GetTempPath(), "FileStringMaker." + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				write(dir);
				// Each lambda below closes its writer before returning, so the file is complete
				// when it is read here.
				return IOHelper.ReadTextFile(Path.Combine(dir, fileName));
			}
			finally
			{
				// Removes the folder and everything in it whether the read succeeded or the writer
				// threw; an exception from write still propagates after the cleanup.
				Directory.Delete(dir, true);
			}
		}

		public static string CreateList_xml_Text (MailList ml)
		{
			return WriterText("list.xml", dir =>
			{
				ListBaseSettings options = new ListBaseSettings();
				options.maxMessageSize = ml.maxMessageSize;
				options.recipientsPerMessage = ml.recipientsPerMessage;
				options.allowUnsubscribeViaSubject = ml.allowUnsubscribeViaSubject;
				options.disableListCommand = ml.disableListCommand;
				options.disableSubscriptions = ml.disableSubscriptions;
				options.enableDigest = ml.enableDigest;
				options.enablePosterList = ml.enablePosterList;
				options.prependSubject = ml.prependSubject;
				options.requirePassword = ml.requirePassword;
				options.useHeader = ml.useHeader;
				options.useTrailer = ml.useTrailer;
				options.postingPermissions = ml.postingPermissions;
				options.replyToList = ml.replyToList;
				// A null password, subject, description or moderator address becomes an empty
				// string before it reaches the writer.
				options.password = ml.password ?? "";
				options.subject = ml.subject ?? "";

				ListXmlWriter writer = new ListXmlWriter(Path.Combine(dir, "list.xml"), ml.description ?? "", ml.moderatorEmail ?? "");
				writer.WriteListOptions(options);
				writer.WriteDigestOptions(ml.digestOptions);
				// ToArray(typeof(string)) throws InvalidCastException if either list holds
				// anything but strings.
				writer.WritePosterList((string[])ml.postList.ToArray(typeof(string)));
				writer.WriteKillList((string[])ml.killList.ToArray(typeof(string)));
				writer.Close();
			});
		}

		/// <summary>
		/// an Active Directory user keeps no password of its own; a forward address without a
		/// domain is in the user's domain
		/// </summary>
		public static string CreateUserConfig_xml_Text (Mailbox mb, bool activeDirectory, string domainName)
		{
			string forwardAddress = "";
			if (mb.ForwardingEnabled && mb.ForwardingAddresses != null)
			{
				ArrayList addresses = new ArrayList();
				foreach (string address in mb.ForwardingAddresses)
				{
					// Blank and whitespace-only entries are dropped.
					if (address.Trim().Length == 0)
						continue;
					addresses.Add(address.IndexOf('@') > -1 ? address.Trim() : address.Trim() + "@" + domainName);
				}
				// Joined with commas and no spaces; stays empty when forwarding is off, the array
				// is null or every entry is blank.
				forwardAddress = string.Join(",", (string[])addresses.ToArray(typeof(string)));
			}

			// The size uses integer division: 10485760 bytes gives 10240 KB, and anything under
			// 1024 gives 0. Host administrators get the domainAdmin role.
			return WriterText("userConfig.xml", dir => SmarterMailXmlWriter.WriteUserConfigXml(dir, mb.Name, activeDirectory ? "" : mb.Password,
				mb.FirstName, mb.LastName, mb.IsHostAdmin ? "domainAdmin" : "user", mb.ForwardingOptionDeleteOnForward, forwardAddress,
				mb.AutoResponseEnabled, mb.AutoResponseSubject ?? "", mb.AutoResponseBody ?? "", (int)(mb.MaxSizeInBytes / 1024)));
		}

		public static string CreateAddressBook_xml_Text (ArrayList contacts)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("<?xml version=\"1.0\"?>\r\n");
			sb.Append("<AddressBookDataSet>\r\n");
			foreach (Contact c in contacts)
			{
				// Each value is XML-escaped, so "Tom & Co" is written as "Tom &amp; Co"; a null
				// value gives an empty element, since Escape returns null for null.
				sb.AppendFormat("\t<Contact><firstName>{0}</firstName><lastName>{1}</lastName><email>{2}</email></Contact>\r\n",
					SecurityElement.Escape(c.FirstName), SecurityElement.Escape(c.LastName), SecurityElement.Escape(c.Email));
			}
			sb.Append("</AddressBookDataSet>\r\n");
			return sb.ToString();
		}

		public static string CreateForwardList_xml_Text (Forward fwd)
		{
			return WriterText("aliasList.xml", dir =>
			{
				AliasListXmlWriter writer = new AliasListXmlWriter(dir);
				foreach (string address in fwd.Addresses)
					writer.AddAddress(address);
				writer.Close();
			});
		}

		/// <summary>
		/// the writer's domain config, with what the domain and the conversion options carry
		/// </summary>
		public static string CreateDomainConfig_xml_Text (string adminString, string fallbackForward, Domain d)
		{
			Utility u = Utility.Instance();
			string text = WriterText("domainConfig.xml", dir => SmarterMailXmlWriter.WriteDomainConfigXml(dir,
				d.IP == null ? "" : d.IP.ToString(), adminString, d.MaxMailboxSizeInKB, u.showListMenu));

			StringBuilder extra = new StringBuilder();
			extra.AppendFormat("\t\t<name>{0}</name>\r\n", SecurityElement.Escape(d.Name));
			extra.AppendFormat("\t\t<maxUsers>{0}</maxUsers>\r\n", d.MaxUsers);
			extra.AppendFormat("\t\t<maxMessageSize>{0}</maxMessageSize>\r\n", d.MaxMessageSizeInKB);
			// Boolean.ToString gives True or False, which is lowered to true or false for the XML.
			extra.AppendFormat("\t\t<requireSMTPAuthentication>{0}</requireSMTPAuthentication>\r\n", d.RequireSMTPAuthentication.ToString().ToLower());
			extra.AppendFormat("\t\t<fallbackForward>{0}</fallbackForward>\r\n", SecurityElement.Escape(fallbackForward));
			extra.AppendFormat("\t\t<altSMTPPort>{0}</altSMTPPort>\r\n", u.altSMTPPort);
			extra.AppendFormat("\t\t<showContentFilteringMenu>{0}</showContentFilteringMenu>\r\n", u.showContentFilteringMenu.ToString().ToLower());
			extra.AppendFormat("\t\t<showDomainAliasMenu>{0}</showDomainAliasMenu>\r\n", u.showDomainAliasMenu.ToString().ToLower());
			extra.AppendFormat("\t\t<showSpamMenu>{0}</showSpamMenu>\r\n", u.showSpamMenu.ToString().ToLower());
			extra.AppendFormat("\t\t<showStatMenu>{0}</showStatMenu>\r\n", u.showStatMenu.ToString().ToLower());

			// The closing tag must appear in the writer's text with exactly one leading tab. If it
			// is missing, IndexOf gives -1 and Insert throws ArgumentOutOfRangeException.
			int end = text.IndexOf("\t</DomainConfig>");
			return text.Insert(end, extra.ToString());
		}

		public static string CreateAccountList_xml_Text (ArrayList mailboxes, ArrayList forwards, ArrayList lists, string domainFullPath)
		{
			return WriterText("accountList.xml", dir =>
			{
				AccountListXmlWriter writer = new AccountListXmlWriter(dir);
				foreach (Mailbox mb in mailboxes)
					writer.AddUser(mb.Name);
				foreach (Forward fwd in forwards)
					writer.AddAlias(fwd.Name);
				foreach (MailList ml in lists)
					writer.AddList(ml.name);
				writer.Close();
			});
		}
	}
}
