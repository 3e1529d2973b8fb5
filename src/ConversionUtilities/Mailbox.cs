using System;
using System.Collections;
using System.IO;

namespace ConversionUtilities
{
	/// <summary>
	/// one source user, from the registry or the ODBC user table, with its folder's files
	/// </summary>
	public class Mailbox
	{
		public string Name = "";

		public string Password = "";

		public string EmailAddress = "";

		public int Flags = 0;

		public string FirstName = "";

		public string LastName = "";

		public int MaxMessages = 0;

		public uint MaxSizeInBytes = 0;

		public bool Disabled = false;

		public bool LockPassword = false;

		public string Signature = "";

		public bool AutoResponseEnabled = false;

		public string AutoResponseSubject = "";

		public string AutoResponseBody = "";

		public bool LimitAutoResp = false;

		public bool ForwardingEnabled = false;

		public string[] ForwardingAddresses = null;

		public bool ForwardingOptionDeleteOnForward = false;

		/// <summary>
		/// of Contact
		/// </summary>
		public ArrayList Contacts = new ArrayList();

		/// <summary>
		/// null until GetMailboxFolders has read the user's folder
		/// </summary>
		public MailboxFolder[] Folders = null;

		public Mailbox (string name, string password)
		{
			this.Name = name;
			this.Password = password;
		}

		/// <summary>
		/// bit value 1 of the user's Flags marks a host administrator, as bit value 4 marks a
		/// locked password
		/// </summary>
		public bool IsHostAdmin
		{
			get
			{
				return (this.Flags & 1) > 0;
			}
		}

		/// <summary>
		/// splits the full name the way a Contact does
		/// </summary>
		public void SetFirstAndLastNames (string fullName)
		{
			Contact c = new Contact(fullName, "");
			this.FirstName = c.FirstName;
			this.LastName = c.LastName;
		}

		/// <summary>
		/// each mail folder in the user's folder is a &lt;name&gt;.mbx file with its index
		/// beside it (see MailboxDataFile); main.mbx is the Inbox
		/// </summary>
		public void GetMailboxFolders (DirectoryInfo di)
		{
			ArrayList folders = new ArrayList();

			foreach (FileInfo mbx in di.GetFiles("*.mbx"))
			{
				string name = Path.GetFileNameWithoutExtension(mbx.Name);
				if (name.ToLower() == "main")
					name = "Inbox";

				folders.Add(new MailboxFolder(name, mbx.FullName));
			}

			this.Folders = (MailboxFolder[])folders.ToArray(typeof(MailboxFolder));
		}
	}
}
