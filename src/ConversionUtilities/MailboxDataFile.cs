using System;
using System.IO;

namespace ConversionUtilities
{
	/// <summary>
	/// message flags of one message in a folder's index
	/// </summary>
	public class ImailMessageFlags
	{
		public uint uid = 0;

		public int size = 0;

		public DateTime date = DateTime.Now;

		public bool read = false;

		public bool repliedorforwarded = false;

		public bool deleted = false;
	}

	/// <summary>
	/// a folder's message index (&lt;folder&gt;.idx), little-endian: the folder's uid validity
	/// (4 bytes), then one 20-byte record a message, in the order of the messages in the .mbx:
	/// uid (4), size (4), date as a FILETIME (8), flags (4: bit 0 read, bit 1 replied or
	/// forwarded, bit 2 deleted)
	/// </summary>
	public class MailboxDataFile
	{
		private const int recordLength = 20;

		public uint uid = 0;

		public ImailMessageFlags[] Messages = new ImailMessageFlags[0];

		public MailboxDataFile (string path)
		{
			Utility u = Utility.Instance();
			byte[] data = File.ReadAllBytes(path);

			this.uid = u.GetByteData<UInt32>(data, 0, 0);
			this.Messages = new ImailMessageFlags[(data.Length - 4) / recordLength];

			for (int i = 0; i < this.Messages.Length; i++)
			{
				int start = 4 + i * recordLength;
				ImailMessageFlags msg = new ImailMessageFlags();
				msg.uid = u.GetByteData<UInt32>(data, start, 0);
				msg.size = u.GetByteData<Int32>(data, start + 4, 0);
				msg.date = DateTime.FromFileTime(u.GetByteData<long>(data, start + 8, 0));
				int flags = u.GetByteData<Int32>(data, start + 16, 0);
				msg.read = u.GetBit(flags, 0);
				msg.repliedorforwarded = u.GetBit(flags, 1);
				msg.deleted = u.GetBit(flags, 2);
				this.Messages[i] = msg;
			}
		}

		public uint GetHighestUID ()
		{
			uint highest = 0;
			foreach (ImailMessageFlags msg in this.Messages)
				highest = Math.Max(highest, msg.uid);

			return highest;
		}
	}
}
