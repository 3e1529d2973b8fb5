using System;
using System.IO;
using System.Xml;
using System.Collections;

namespace EvbeDex.Converters.Common
{
	/// <summary>
	/// A class used to write the domainList.xml file.  This is the file that contains
	/// a list of domains and domain aliases that the EvbeDex.Importer will create.
	/// </summary>
	public class DomainListXmlWriter
	{
		private bool rewrite = false;
		private string filePath = "";
		/// <summary>
		/// When set, the entries already in the file are not loaded, so the rewrite starts it
		/// afresh.
		/// </summary>
		private bool overwrite = true;
		private object writeLockObj = new object();
		private Hashtable domainHash = new Hashtable();
		private Hashtable domainAliasHash = new Hashtable();

		/// <summary>
		/// creates an instance of this class
		/// </summary>
		public DomainListXmlWriter(string filePath, bool overwrite)
		{
			this.overwrite = overwrite;
			this.filePath = filePath;

			// Unless overwriting, existing entries are read first so the rewrite below keeps them;
			// a missing file just gives empty tables.
			if(!this.overwrite)
				this.LoadCurrentDomains();
			this.Rewrite();
		}

		/// <summary>
		/// loads the domains and domain aliases already in the file
		/// </summary>
		public void LoadCurrentDomains()
		{
			try
			{
				using(XmlTextReader reader = new XmlTextReader(this.filePath))
				{
					// No resolver, so external entities and DTDs in the file are not fetched.
					reader.XmlResolver = null;
					while(reader.Read())
					{
						if(reader.NodeType == XmlNodeType.Element)
						{
							switch(reader.Name.ToLower())
							{
								case "domain":
									this.LoadDomain(reader);
									break;
								case "domainalias":
									this.LoadDomainAlias(reader);
									break;
							}
						}
					}
				}
			}
			catch(FileNotFoundException)
			{
				// a missing file has no entries; any other read error is thrown before the
				// rewrite can drop the entries that were not read
			}
		}

		/// <summary>
		/// Read a domain from an XmlReader
		/// </summary>
		/// <param name="reader">The XmlReader to use</param>
		private void LoadDomain(XmlTextReader reader)
		{
			string name = reader.GetAttribute("name");
			string directory = reader.GetAttribute("directory");

			if(name == null || directory == null)
				return;

			// Keys are trimmed and lowercased, so "Example.com " and "example.com" count as one
			// domain; the first one read wins.
			string cleanedName = name.Trim().ToLower();

			if(!this.domainHash.Contains(cleanedName))
				this.domainHash.Add(cleanedName, directory);
		}

		/// <summary>
		/// Read a domain alias from an XmlReader
		/// </summary>
		/// <param name="reader">The XmlReader to use</param>
		private void LoadDomainAlias(XmlTextReader reader)
		{
			string name = reader.GetAttribute("name");
			string domain = reader.GetAttribute("domain");

			if(name == null || domain == null)
				return;

			string cleanedName = name.Trim().ToLower();

			if(!this.domainAliasHash.Contains(cleanedName))
				this.domainAliasHash.Add(cleanedName, domain);
		}

		/// <summary>
		/// Rewrite the file - this is needed if an existing domain was changed in the file
		/// because we don't want duplicates in the file.
		/// </summary>
		private void Rewrite()
		{
			// Writes the whole file from the tables, dropping duplicates and ending without a
			// newline so the 13-byte seek below lands on the closing tag.
			lock(this.writeLockObj)
			{
				using(StreamWriter writer = new StreamWriter(this.filePath, false))
				{
					writer.WriteLine("<?xml version=\"1.0\"?>");
					writer.WriteLine("<DomainList>");

					foreach(string domainName in this.domainHash.Keys)
						writer.WriteLine("<Domain name=\"{0}\" directory=\"{1}\" />", domainName, this.domainHash[domainName]);

					foreach(string domainAliasName in this.domainAliasHash.Keys)
						writer.WriteLine("<DomainAlias name=\"{0}\" domain=\"{1}\"></DomainAlias>", domainAliasName, this.domainAliasHash[domainAliasName]);

					// Write, not WriteLine: the appends rely on the file ending in exactly the 13
					// characters of this tag.
					writer.Write("</DomainList>");
				}

				this.rewrite = false;
			}
		}

		/// <summary>
		/// adds a domain to the domainList.xml file
		/// </summary>
		/// <param name="domainName">the name of the domain</param>
		/// <param name="domainPath">the directory that domain's files can be found</param>
		public void AddDomain(string domainName, string domainPath)
		{
			domainName = domainName.Trim().ToLower();
			// One lock guards the table, the rewrite flag and the file, so an entry is never
			// written by a rewrite and an append both, nor a table walked while it changes.
			lock(this.writeLockObj)
			{
				if(this.domainHash.Contains(domainName))
				{
					// Changing an existing domain cannot be done in place, so the whole file is
					// rebuilt.
					this.domainHash[domainName] = domainPath;
					this.rewrite = true;
				}
				else
				{
					this.domainHash.Add(domainName, domainPath);
				}

				if(this.rewrite)
				{
					this.Rewrite();
				}
				else
				{
					using(StreamWriter writer = new StreamWriter(File.OpenWrite(this.filePath)))
					{
						// Steps back over the 13-character closing tag so the new entry overwrites
						// it and the tag is written again after it.
						writer.BaseStream.Seek(-13, SeekOrigin.End);
						writer.WriteLine("<Domain name=\"{0}\" directory=\"{1}\" />", domainName, domainPath);
						writer.Write("</DomainList>");
					}
				}
			}
		}

		/// <summary>
		/// adds a domainAlias to the domainList.xml file
		/// </summary>
		/// <param name="domainAliasName">the name of the domain alias</param>
		/// <param name="domainName">the name of the domain the alias points to</param>
		public void AddDomainAlias(string domainAliasName, string domainName)
		{
			// Aliases use the same cleaned key as domains; the target domain name is kept as
			// given.
			domainAliasName = domainAliasName.Trim().ToLower();
			lock(this.writeLockObj)
			{
				if(this.domainAliasHash.Contains(domainAliasName))
				{
					this.domainAliasHash[domainAliasName] = domainName;
					this.rewrite = true;
				}
				else
				{
					this.domainAliasHash.Add(domainAliasName, domainName);
				}

				if(this.rewrite == true)
				{
					this.Rewrite();
				}
				else
				{
					using (StreamWriter writer = new StreamWriter(File.OpenWrite(filePath)))
					{
						writer.BaseStream.Seek(-13, SeekOrigin.End);
						// Written self-closing here but as an open and close pair by Rewrite; both
						// read the same.
						writer.WriteLine("<DomainAlias name=\"{0}\" domain=\"{1}\" />", domainAliasName, domainName);
						writer.Write("</DomainList>");
					}
				}
			}
		}
	}
}
