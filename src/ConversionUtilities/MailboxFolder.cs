using System;
using System.Collections;
using System.IO;
using System.Text;
using EvbeDex.Converters.Common;

namespace ConversionUtilities
{
	/// <summary>
	/// one source mail folder: its messages in a .mbx file, each after a line starting
	/// "From &lt;", and its index in the .idx file of the same name
	/// </summary>
	public class MailboxFolder
	{
		public string Name = "";

		private string mbxPath = "";

		public MailboxFolder (string name, string mbxPath)
		{
			this.Name = name;
			this.mbxPath = mbxPath;
		}

		/// <summary>
		/// copies the messages into the group files of the user's Mail\&lt;folder&gt;, writes the
		/// folder's mailbox.cfg and adds the folder to accountdata for the user's root.cfg
		/// </summary>
		public void CopyMessages (string userPath, ArrayList accountdata)
		{
			string folderPath = userPath + @"\Mail\" + this.Name;
			Directory.CreateDirectory(folderPath);

			MailboxDataFile index = new MailboxDataFile(Path.ChangeExtension(this.mbxPath, ".idx"));

			// the return path of each message is on its separator line, which
			// AddFromIMailMBox reads past, so the separators are gathered first
			ArrayList returnPaths = new ArrayList();
			foreach (string line in File.ReadAllLines(this.mbxPath, Encoding.Default))
			{
				if (line.StartsWith("From <"))
					returnPaths.Add("Return-Path: " + line.Substring(5, line.IndexOf('>') - 4));
			}

			MailboxGroupFileManager groupFiles = new MailboxGroupFileManager();
			long folderSize = 0;
			StreamReader sr = new StreamReader(this.mbxPath, Encoding.Default);
			try
			{
				// the first separator
				sr.ReadLine();
				for (int i = 0; i < index.Messages.Length && i < returnPaths.Count; i++)
				{
					ImailMessageFlags msg = index.Messages[i];
					GroupFileWriter writer = groupFiles.GetGroupFileWriter(folderPath, msg.date, Utility.Instance());
					folderSize += writer.AddFromIMailMBox(sr, msg.uid, (string)returnPaths[i]);
				}
			}
			finally
			{
				sr.Close();
			}

			Utility.Instance().MakeMailboxFolderConfigFile(folderPath, index, folderSize);
			accountdata.Add(new SmarterMailMailboxInfo(this.Name, folderSize));
		}
	}
}
