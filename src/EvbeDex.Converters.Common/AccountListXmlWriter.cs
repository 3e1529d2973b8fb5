using System;
using System.IO;

namespace EvbeDex.Converters.Common
{
	/// <summary>
	/// This class is used to output a smarter mail formatted file that contains a list of
	/// addresses(mailboxes, lists, aliases) that will be imported into the
	/// SmarterMail database.  This is accomplished via the converter.
	/// </summary>
	public class AccountListXmlWriter
	{
		/// <summary>
		/// The header is written once, on the first Open, AddAddress or Close, and every later
		/// write reopens the file in append mode.
		/// </summary>
		private bool isHeaderWritten = false;
		private bool isClosed = false;
		private string filePath = "";
		private object writeLockObj = new object();

		/// <summary>
		/// creates an instance of this class
		/// </summary>
		public AccountListXmlWriter(string directory)
		{
			if(!Directory.Exists(directory))
				Directory.CreateDirectory(directory);

			this.filePath = Path.Combine(directory, "accountList.xml");
		}

		/// <summary>
		/// Opens the accountList.xml file to be written
		/// </summary>
		public void Open()
		{
			// Once the closing tag is written the file is final, so reopening would put a second
			// header after it.
			if(this.isClosed)
				throw new Exception("Can't open accountList.xml.  The file has already been closed.");

			lock(this.writeLockObj)
			{
				// Checked inside the lock so two threads calling Open together write the header
				// only once.
				if(this.isHeaderWritten)
					return;

				// Create truncates, so no tail of a longer file from an earlier run is left after
				// the new header.
				using(StreamWriter writer = new StreamWriter(new FileStream(this.filePath, FileMode.Create, FileAccess.Write, FileShare.Read)))
				{
					writer.WriteLine("<?xml version=\"1.0\"?>");
					writer.WriteLine("<AddressesDataSet>");
				}

				this.isHeaderWritten = true;
			}
		}

		/// <summary>
		/// adds a user to the accountList.xml file
		/// </summary>
		public void AddUser(string userName)
		{
			this.AddAddress(userName, "mailbox");
		}

		/// <summary>
		/// adds a list to the accountList.xml file
		/// </summary>
		public void AddList(string userName)
		{
			this.AddAddress(userName, "list");
		}

		/// <summary>
		/// adds an alias to the accountList.xml file
		/// </summary>
		public void AddAlias(string aliasName)
		{
			this.AddAddress(aliasName, "alias");
		}

		/// <summary>
		/// adds an address to the accountList.xml file
		/// </summary>
		public void AddAddress(string name, string type)
		{
			if(this.isClosed)
				throw new Exception("Can't add an address to accountList.xml.  The file has already been closed.");

			// Lets callers skip Open; the header is written before the first address.
			if(!this.isHeaderWritten)
				this.Open();

			lock(this.writeLockObj)
			{
				using(StreamWriter writer = new StreamWriter(this.filePath, true))
				{
					// Name and type go in unescaped, so a quote or angle bracket in a name breaks
					// the XML.
					writer.WriteLine("<Address type=\"{1}\" name=\"{0}\" />", name, type);
				}
			}
		}


		/// <summary>
		/// closes the accountList.xml file
		/// </summary>
		public void Close()
		{
			// Closing with no addresses still gives a well-formed file with an empty
			// AddressesDataSet.
			if(!this.isHeaderWritten)
				this.Open();

			lock(this.writeLockObj)
			{
				using(StreamWriter writer = new StreamWriter(this.filePath, true))
				{
					writer.WriteLine("</AddressesDataSet>");
				}

				// Close does not check isClosed, so a second call appends another closing tag.
				this.isClosed = true;
			}
		}
	}
}
