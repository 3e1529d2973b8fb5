/*
 * Saves and loads a folder's state in a binary mailbox.cfg file. Serialize sorts the messages by
 * uid, then writes a header (a fixed 64-bit value, uid validity, last uid, no-select flag, total
 * size, message count) followed by one 20-byte record per message. Deserialize reads the same
 * layout back into a FolderInfo and returns null on any error. MessageFlags packs six flags into
 * the uint that each record stores, and the IComparable types supply the sort orders.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace EvbeDex.Converters.Common
{
    public class MailboxInfo : IComparable
    {
        public string name = "";
        public long size = 0;

        public MailboxInfo(string name, long size)
        {
            this.name = name;
            this.size = size;
        }

        public override string ToString()
        {
            return this.name;
        }

        /// <summary>
        /// Orders by name with string.Compare, which is culture-sensitive and case-sensitive.
        /// </summary>
        public int CompareTo(Object obj)
        {
            MailboxInfo a = this;
            MailboxInfo b = (MailboxInfo)obj;

            return string.Compare(a.name, b.name);
        }
    }

    public class MailMessageInfo : IComparable
    {
        public uint uid;
        public int size;
        public DateTime internalDate = DateTime.Now;
        /// <summary>
        /// A new message defaults to Seen only, with the time it was created as its date.
        /// </summary>
        public MessageFlags flags = new MessageFlags(true, false, false, false, false, false);
        /// <summary>
        /// Orders by uid alone; Array.Sort in Serialize relies on this order.
        /// </summary>
        public int CompareTo(Object obj)
        {
            if (this.uid > ((MailMessageInfo)obj).uid)
            {
                return 1;
            }
            else if (this.uid < ((MailMessageInfo)obj).uid)
            {
                return -1;
            }

            return 0;
        }
    }

    public class FolderInfo
    {
        public uint uidValidityValue = 0;
        public uint lastUid = 0;
        public bool noSelect = false;
        public long size = 0;
        public MailMessageInfo[] messages = new MailMessageInfo[0];
    }

    public class MessageFlags
    {
        public bool isSeen;
        public bool isAnswered;
        public bool isFlagged;
        public bool isDeleted;
        public bool isDraft;
        public bool isRecent;

        /// <summary>
        /// Each flag is one bit: Seen 1, Answered 2, Flagged 4, Deleted 8, Draft 16, Recent 32. For
        /// example, Seen and Flagged together give 5.
        /// </summary>
        public uint FullValue
        {
            get
            {
                uint fullValue = 0;

                if (this.isSeen)
                {
                    fullValue++;
                }

                if (this.isAnswered)
                {
                    fullValue += 2;
                }

                if (this.isFlagged)
                {
                    fullValue += 4;
                }

                if (this.isDeleted)
                {
                    fullValue += 8;
                }

                if (this.isDraft)
                {
                    fullValue += 16;
                }

                if (this.isRecent)
                {
                    fullValue += 32;
                }

                return fullValue;
            }
            // Bits worth 64 and above are ignored, so 65 sets only isSeen.
            set
            {
                this.isSeen = ((value & 1) != 0);
                this.isAnswered = ((value & 2) != 0);
                this.isFlagged = ((value & 4) != 0);
                this.isDeleted = ((value & 8) != 0);
                this.isDraft = ((value & 16) != 0);
                this.isRecent = ((value & 32) != 0);
            }
        }

        public MessageFlags()
        {

        }

        public MessageFlags(bool isSeen, bool isAnswered, bool isFlagged, bool isDeleted, bool isDraft, bool isRecent)
        {
            this.isSeen = isSeen;
            this.isAnswered = isAnswered;
            this.isFlagged = isFlagged;
            this.isDeleted = isDeleted;
            this.isDraft = isDraft;
            this.isRecent = isRecent;
        }
    }
    public class MailboxHelper
    {
        /// <summary>
        /// Replaces mailbox.cfg in the directory path. The header takes 29 bytes (8+4+4+1+8+4) and
        /// each record 20 (uid 4, size 4, date 8, flags 4), so three messages give 89 bytes.
        /// </summary>
        public static void Serialize(string path, FolderInfo folderInfo)
        {
            string filePath = Path.Combine(path, "mailbox.cfg");
            Stream mailboxStream = null;
            BinaryWriter binaryWriter = null;

            // Sorts the caller's array in place, so the caller also sees its messages ordered by
            // uid.
            Array.Sort(folderInfo.messages);

            try
            {
                if (File.Exists(filePath))
                {
                    // The file is removed first, although FileMode.Create would also truncate it.
                    File.Delete(filePath);
                }

                mailboxStream = new BufferedStream(new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None));
                binaryWriter = new BinaryWriter(mailboxStream, Encoding.Default);

                // The literal is too large for an int, so it is written as an 8-byte long; this is
                // the value Deserialize reads as version.
                binaryWriter.Write(1098820046022180099);

                binaryWriter.Write(folderInfo.uidValidityValue);

                binaryWriter.Write(folderInfo.lastUid);

                binaryWriter.Write(folderInfo.noSelect);

                binaryWriter.Write(folderInfo.size);

                binaryWriter.Write(folderInfo.messages.Length);

                for (int index = 0; index < folderInfo.messages.Length; index++)
                {
                    binaryWriter.Write(folderInfo.messages[index].uid);
                    binaryWriter.Write(folderInfo.messages[index].size);
                    // Dates are stored as local-time FILETIME values. Dates before 1601 throw
                    // here, and that error reaches the caller.
                    binaryWriter.Write(folderInfo.messages[index].internalDate.ToFileTime());
                    binaryWriter.Write(folderInfo.messages[index].flags.FullValue);
                }
            }
            finally
            {
                if (binaryWriter != null)
                {
                    binaryWriter.Close();
                }

                if (mailboxStream != null)
                {
                    mailboxStream.Close();
                }
            }
        }

        /// <summary>
        /// Takes the full path of the file, unlike Serialize, which takes its directory. Any
        /// failure, such as a missing file or a record cut short at the end, discards everything
        /// read and returns null, so callers must check for null.
        /// </summary>
        public static FolderInfo Deserialize(string path)
        {
            FolderInfo fi = new FolderInfo();

            try
            {
                MailMessageInfo msg;
                MessageFlags flags;

                using (BinaryReader br = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)))
                {
                    Int64 version = br.ReadInt64();
                    fi.uidValidityValue = br.ReadUInt32();
                    fi.lastUid = br.ReadUInt32();
                    fi.noSelect = br.ReadBoolean();
                    fi.size = br.ReadInt64();

                    Int32 msgCount = br.ReadInt32();

                    List<MailMessageInfo> messageList = new List<MailMessageInfo>();

                    // Records are read until the end of the file rather than by the stored count,
                    // so msgCount is not enforced. The end is found by position, as record bytes
                    // need not decode as text.
                    while (br.BaseStream.Position < br.BaseStream.Length)
                    {
                        msg = new MailMessageInfo();

                        msg.uid = br.ReadUInt32();
                        msg.size = br.ReadInt32();
                        // FromFileTime converts back to local time, matching ToFileTime in
                        // Serialize.
                        msg.internalDate = DateTime.FromFileTime(br.ReadInt64());

                        flags = new MessageFlags();

                        flags.FullValue = br.ReadUInt32();

                        // Each flag is copied into the message's own flags object, which the
                        // MailMessageInfo field initializer created.
                        msg.flags.isAnswered = flags.isAnswered;
                        msg.flags.isDeleted = flags.isDeleted;
                        msg.flags.isDraft = flags.isDraft;
                        msg.flags.isFlagged = flags.isFlagged;
                        msg.flags.isRecent = flags.isRecent;
                        msg.flags.isSeen = flags.isSeen;
                        
                        messageList.Add(msg);
                    }

                    fi.messages = messageList.ToArray();
                }
            }
            catch
            {
                return null;
            }

            return fi;
        }
    }
}
