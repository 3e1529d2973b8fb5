using System;
using System.IO;

namespace EvbeDex.Converters.Common
{
	/// <summary>
	/// This class is used to output a smarter mail formatted file that conatins
	/// a list of aliases that need to be set up in the SmarterMail database.
	/// </summary>
	public class AliasListXmlWriter
	{
		private bool isHeaderWritten = false;
		private bool isClosed = false;
		private string filePath = "";
		private object writeLockObj = new object();

		/// <summary>
		/// creates an instance of the AliasListXmlWriter class
		/// </summary>
		/// <param name="directory">The directory where the aliasList.xml file will be 
		/// written</param>
		public AliasListXmlWriter(string directory)
		{
			if(!Directory.Exists(directory))
				Directory.CreateDirectory(directory);

			this.filePath = Path.Combine(directory, "aliasList.xml");
		}

		/// <summary>
		/// Opens the aliasList.xml file for writing
		/// </summary>
		public void Open()
		{
			if(this.isClosed)
				throw new Exception("Can't open aliasList.xml.  The file has already been closed.");

			lock(this.writeLockObj)
			{
				if(this.isHeaderWritten)
					return;
				
				using(StreamWriter writer = new StreamWriter(new FileStream(this.filePath, FileMode.Create, FileAccess.Write, FileShare.Read)))
				{
					// The header carries the AliasDataSet namespace so the import can read the
					// file as that data set.
					writer.WriteLine("<?xml version=\"1.0\" standalone=\"yes\"?>");
					writer.WriteLine("<AliasDataSet xmlns=\"http://tempuri.org/AliasDataSet.xsd\">");
				}

				this.isHeaderWritten = true;
			}
		}

		/// <summary>
		/// writes an alias entry to the aliasList.xml file
		/// </summary>
		/// <param name="name">the name of the alias</param>
		public void AddAddress(string name)
		{
			if(this.isClosed)
				throw new Exception("Can't add an address to " +
						@"aliasList.xml.  The file has already been closed.");

			// Lets callers skip Open; the header is written before the first alias.
			if(!this.isHeaderWritten)
				this.Open();

			lock(this.writeLockObj)
			{
				using(StreamWriter writer = new StreamWriter(this.filePath, true))
				{
					// Each address repeats the namespace as a prefixed attribute; the name goes in
					// unescaped.
					writer.WriteLine("<Address d2p1:address=\"{0}\" xmlns:d2p1=\"http://tempuri.org/AliasDataSet.xsd\" />", name);
				}
			}
		}

		/// <summary>
		/// closes the aliasList.xml file
		/// </summary>
		public void Close()
		{
			// Closing with no aliases still gives a well-formed file with an empty AliasDataSet.
			if(!this.isHeaderWritten)
				this.Open();

			lock(this.writeLockObj)
			{
				using(StreamWriter writer = new StreamWriter(this.filePath, true))
				{
					writer.WriteLine("</AliasDataSet>");
				}

				this.isClosed = true;
			}
		}
	}
}
