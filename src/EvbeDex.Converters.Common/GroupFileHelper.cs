/*
 * Packs many messages into one .grp file per day, with index blocks and message bytes mixed in the
 * same file. Each 1208-byte block holds 100 twelve-byte slots (a uint uid and the 64-bit offset
 * where that message starts), followed by an 8-byte link to the next block. A new block is
 * appended at the end of the file when the current one fills. GroupFileWriter finds the next free
 * slot when it is built; each add then claims a slot that holds the current end of file and
 * appends the message there. GroupFileItem records each added message's offsets in memory.
 */
using System;
using System.Text;
using System.IO;

namespace EvbeDex.Converters.Common
{    
    public class GroupFileItem
    {
        public uint uid;
        public long startOffset;
        public long endOffset;

        /// <summary>
        /// Byte length of the stored message; for example, start 1208 and end 1708 give 500.
        /// </summary>
        public long Size
        {
            get { return endOffset - startOffset; }
        }

        public GroupFileItem(uint uid, long startOffset, long endOffset)
        {
            this.uid = uid;
            this.startOffset = startOffset;
            this.endOffset = endOffset;
        }

        public override string ToString()
        {
            return string.Format("{0}: {1} to {2}", this.uid, this.startOffset, this.endOffset);
        }
    }

    public class GroupMessageBoundary
    {
        public long startOffset;
        public long endOffset;

        public GroupMessageBoundary(long startOffset, long endOffset)
        {
            this.startOffset = startOffset;
            this.endOffset = endOffset;
        }
    }

    public class GroupFileWriter
    {
        private GroupFileItem[] items = new GroupFileItem[0];
        /// <summary>
        /// Offset of the block whose slots are being filled. nextBlockIndex (0 to 100) is the next
        /// free slot in that block, and 100 means the block is full.
        /// </summary>
        private long currentBlockOffset = 0;
        private int nextBlockIndex = 0;
        private int nextItemIndex = 0;
        private string filePath = "";
        private string directory = "";
        private DateTime date = DateTime.MinValue;
        private ILogger _logger;

        public GroupFileWriter(string directory, DateTime date, ILogger logger)
        {
            // Month and day are not zero-padded, so month 3 day 7 ends the name in _3_7.grp.
            // GetFileName must build exactly the same name.
            string fileName = string.Format("{0}_{1}_{2}.grp", date.Year, date.Month, date.Day);
            this.directory = directory;
            this.date = date;
            
            this.filePath = Path.Combine(directory, fileName);
            _logger = logger;

            // A file already written for this day keeps its blocks: the next slot is the first
            // free one (offset 0) in the last block of its chain, whose link is 0.
            if (File.Exists(this.filePath) && new FileInfo(this.filePath).Length > 0)
            {
                using (BinaryReader br = new BinaryReader(File.OpenRead(this.filePath)))
                {
                    while (true)
                    {
                        // Offset 1200 in a block is its link, right after its 100 twelve-byte
                        // slots. The walk follows links from the first block at 0 until a link is
                        // 0; no block can be linked to at 0, because the first block sits there.
                        br.BaseStream.Seek(this.currentBlockOffset + 1200, SeekOrigin.Begin);
                        long link = br.ReadInt64();
                        if (link == 0)
                            break;
                        this.currentBlockOffset = link;
                    }

                    for (; this.nextBlockIndex < 100; this.nextBlockIndex++)
                    {
                        // The +4 skips the slot's uid to read its start offset. A value of 0 marks
                        // an unused slot, because every message starts after the first block. If
                        // all 100 slots are used, the loop ends at 100, so the next add starts a
                        // new block.
                        br.BaseStream.Seek(this.currentBlockOffset + this.nextBlockIndex * 12 + 4, SeekOrigin.Begin);
                        if (br.ReadInt64() == 0)
                            break;
                    }
                }
            }
        }


        public static string GetFileName(DateTime date)
        {
            return string.Format("{0}_{1}_{2}.grp", date.Year, date.Month, date.Day);
        }


        public bool Add(string emailFilePath, uint uid, bool wait)
        {
            string ignore = "";

            return AddMessage(emailFilePath, uid, wait, ref ignore);

        }


        public bool Add(string emailFilePath, uint uid, bool wait, ref string headerText)
        {
            return AddMessage(emailFilePath, uid, wait, ref headerText);
        }


        private bool AddMessage(string emailFilePath, uint uid, bool wait, ref string headerText)
        {
            long endOffset,
                 startOffset;

            byte[] buffer = new byte[8192];

            try
            {
                using (BufferedStream bs = new BufferedStream(new FileStream(emailFilePath, FileMode.Open, FileAccess.Read, FileShare.Read)))
                {
                    using (BinaryReader br = new BinaryReader(bs))
                    {
                        using (BinaryWriter bw = new BinaryWriter(File.Open(this.filePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None)))
                        {
                            startOffset = AddHeaderItemAlreadyLocked(uid, bw);

                            // Writing the slot left the position inside the index block, so the
                            // position must move back to the end before the copy.
                            bw.BaseStream.Seek(0, SeekOrigin.End);

                            // A non-empty headerText replaces the message's own header. It is
                            // written trimmed and followed by a blank line, and the source is then
                            // read past its first blank line so that only its body is copied.
                            if (headerText.Length > 0)
                            {
                                byte[] bytes = Encoding.Default.GetBytes(headerText.Trim());
                                bw.Write(bytes);
                                bw.Write(new char[] { '\r', '\n', '\r', '\n' });

                                string tempLine = "";
                                MessageLineFeeder feeder = new MessageLineFeeder(br);

                                while (feeder.ReadLine(out tempLine))
                                {
                                    if (tempLine.Trim().Length == 0)
                                    {
                                        break;
                                    }
                                }

                                // The feeder reads ahead in chunks of up to 500 bytes, so the
                                // stream is moved back to the byte just after the blank line.
                                // FilePosition counts that byte from the start of the file.
                                br.BaseStream.Seek(feeder.FilePosition, SeekOrigin.Begin);
                            }
                            
                            Int32 bytesRead = br.Read(buffer, 0, buffer.Length);

                            while (bytesRead > 0)
                            {
                                bw.Write(buffer, 0, bytesRead);
                                bytesRead = br.Read(buffer, 0, buffer.Length);
                            }

                            bw.Flush();

                            bw.BaseStream.Seek(0, SeekOrigin.End);

                            endOffset = bw.BaseStream.Position;
                        }
                    }
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                // Only a missing file is wrapped, with its path in the message; other errors pass
                // through unchanged. In every failure no in-memory item is recorded.
                throw new Exception(string.Format("Failed to add message to group file.  '{0}' does not exist.", emailFilePath));
            }

            if (this.nextItemIndex >= this.items.Length)
            {
                GrowItemsArray(100);
            }

            this.items[this.nextItemIndex++] = new GroupFileItem(uid, startOffset, endOffset);

            return true;
        }

        /// <summary>
        /// Appends one message taken from an mbox-style stream: the given return-path line, then
        /// lines up to the next line that starts with "From &lt;" or the end of the stream. Returns
        /// the characters written plus two per line; for example, a 20-character return path and
        /// two 10-character lines give 22 + 12 + 12 = 46. Errors are logged and the method returns
        /// 0.
        /// </summary>
        public int AddFromIMailMBox(StreamReader sr, uint uid, string returnPathLine)
        {
            long endOffset,
                startOffset;
            string line;
            int sizeAdded;

            try
            {
                line = "";
                sizeAdded = 0;

                startOffset = AddHeaderItem(uid);

                using (StreamWriter sw = new StreamWriter(filePath, true, Encoding.Default))
                {
                    sw.WriteLine(returnPathLine);

                    sizeAdded += returnPathLine.Length + 2;

                    line = sr.ReadLine();

                    while (line != null)
                    {
                        // The separator line has already been read from sr and is not written, so
                        // the caller's next read starts after it.
                        if (line.StartsWith("From <"))
                        {
                            break;
                        }
                        sw.WriteLine(line);

                        sizeAdded += line.Length + 2;

                        line = sr.ReadLine();
                    }
                }

                // The end offset is the file length after the writer has been closed, so every
                // appended byte is counted.
                FileInfo fi = new FileInfo(filePath);

                endOffset = fi.Length;

                if (this.nextItemIndex >= this.items.Length)
                {
                    GrowItemsArray(100);
                }

                this.items[this.nextItemIndex++] = new GroupFileItem(uid, startOffset, endOffset);

                return sizeAdded;
            }
            catch (Exception ex)
            {
                _logger.LoggingCallback(String.Format("Exception with filepath[{0}]: {1}", this.filePath, ex.Message));
                return 0;
            }
        }
        
        /// <summary>
        /// Claims the next slot for uid through its own short-lived file handle and returns the
        /// current end of file, where the caller must then write the message. For example, on an
        /// empty file the first block takes bytes 0 to 1207, slot 0 gets the uid and 1208, and 1208
        /// is returned.
        /// </summary>
        public long AddHeaderItem(uint uid)
        {
            if (this.nextBlockIndex >= 100)
            {
                StartNewBlock();
            }

            long startOffset;
            long headerItemIndex = currentBlockOffset + (nextBlockIndex * 12);

            using (BinaryWriter bw = new BinaryWriter(File.OpenWrite(this.filePath)))
            {
                // Only an empty file gets the initial block; one written before keeps its blocks.
                if (bw.BaseStream.Length == 0)
                {
                    StartNewBlock(bw);
                }

                startOffset = bw.Seek(0, SeekOrigin.End);
                bw.Seek((int)headerItemIndex, SeekOrigin.Begin);
                bw.Write(uid);
                bw.Write(startOffset);
            }

            this.nextBlockIndex++;

            return startOffset;
        }

        /// <summary>
        /// Works like AddHeaderItem but uses a writer the caller already holds, so the file is not
        /// reopened. The position is left just after the slot.
        /// </summary>
        public long AddHeaderItemAlreadyLocked(uint uid, BinaryWriter bw)
        {
            if (this.nextBlockIndex >= 100)
            {
                StartNewBlock(bw);
            }

            long startOffset;
            long headerItemIndex = currentBlockOffset + (nextBlockIndex * 12);

            if (bw.BaseStream.Length == 0)
            {
                StartNewBlock(bw);
            }

            startOffset = bw.Seek(0, SeekOrigin.End);
            bw.Seek((int)headerItemIndex, SeekOrigin.Begin);
            bw.Write(uid);
            bw.Write(startOffset);

            this.nextBlockIndex++;

            return startOffset;
        }


        private void GrowItemsArray(int growthSize)
        {
            GroupFileItem[] oldItems = this.items;

            this.items = new GroupFileItem[this.items.Length + growthSize];

            for (int index = 0; index < oldItems.Length; index++)
            {
                this.items[index] = oldItems[index];
            }
        }

        private void StartNewBlock()
        {
            using (BinaryWriter bw = new BinaryWriter(File.Open(this.filePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None)))
            {
                StartNewBlock(bw);
            }
        }

        /// <summary>
        /// Appends an empty block (100 zeroed slots, then a zero link), points the current block's
        /// link at it, and makes it current with slot numbering back at 0. For the first block both
        /// offsets are 0, so the link write puts 0 into the new block's own link and the chain
        /// stays ended.
        /// </summary>
        private void StartNewBlock(BinaryWriter bw)
        {
            bw.Seek(0, SeekOrigin.End);

            long startOffset = bw.BaseStream.Position;

            this.nextBlockIndex = 0;
            

            for (int index = 0; index < 100; index++)
            {               
                bw.Write((uint)0);
                bw.Write((ulong)0);             
            }

            bw.Write((long)0);

            bw.Seek((int)this.currentBlockOffset + 1200, SeekOrigin.Begin);

            bw.Write(startOffset);

            this.currentBlockOffset = startOffset;
        }
    }
}
