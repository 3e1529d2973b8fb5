using System.Collections;
using System.Net;

namespace ConversionUtilities
{
	/// <summary>
	/// one source domain as GetDomain reads it from the registry and its TopDir
	/// </summary>
	public class Domain
	{
		public string Name = "";

		public IPAddress IP = null;

		public bool activeDirectory = false;

		public string TopDir = "";

		public int MaxUsers = 0;

		public int MaxMailboxSizeInKB = 0;

		public int MaxMessageSizeInKB = 0;

		public bool RequireSMTPAuthentication = false;

		/// <summary>
		/// other names of the domain, as strings
		/// </summary>
		public ArrayList DomainAliases = new ArrayList();

		public ArrayList MailLists = new ArrayList();

		public ArrayList Mailboxes = new ArrayList();

		public ArrayList Forwards = new ArrayList();

		public Domain (string name)
		{
			this.Name = name;
		}

		public void AddMailbox (Mailbox mb)
		{
			this.Mailboxes.Add(mb);
		}

		public void AddForward (Forward fwd)
		{
			this.Forwards.Add(fwd);
		}
	}
}
