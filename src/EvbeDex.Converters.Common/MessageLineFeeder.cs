/*
 * Splits a byte stream into lines: it reads chunks of up to 500 bytes, scans for '\n' bytes, and
 * decodes each line with Encoding.Default, keeping the line-end bytes. FilePosition holds the byte
 * offset just past the last line returned, so a caller can seek the stream back to exactly where
 * line reading stopped. With the offset constructor, reads stop at endOffset. Lines of 2 MiB or
 * more are dropped.
 */
using System;
using System.Text;
using System.IO;

namespace EvbeDex.Converters.Common
{
    public class MessageLineFeeder
    {
        private StringBuilder sb = new StringBuilder();
        private int bufferIndex = 0;
        private byte[] buffer = new byte[500];
        private int bytesRead = 0;
        private BinaryReader br = null;
        private int newLine = '\n';
        private int lineStartPosition = 0;
        private int filePosition = 0;
        private int lineNumber = 0;
        private int lineLength = 0;
        private bool eof = false;
        private int bytesToRead = 500;
        private bool useOffsets = false;
        private int startOffset = -1;
        private int endOffset = -1;
        private int tempLineLength = 0;
        private const int maxLineLength = (1024 * 1024) * 2;

        public int FilePosition
        {
            get { return this.filePosition; }
        }

        public int LineNumber
        {
            get { return this.lineNumber; }
        }

        public int LineLength
        {
            get { return this.lineLength; }
        }

        public MessageLineFeeder(BinaryReader br)
        {
            this.br = br;
            // Positions count from 0 here whatever the stream's current position, so they match
            // file offsets only when reading starts at the beginning of the file.
            bytesRead = br.Read(buffer, 0, 500);
            this.lineStartPosition = this.filePosition = 0;
        }

        public MessageLineFeeder(BinaryReader br, int startOffset, int endOffset)
        {
            this.br = br;

            // A range that starts at 0 counts as no range. Without a range nothing is read yet:
            // the first ReadLine fills the buffer from the stream's current position, with no
            // limit.
            if (startOffset > 0 && endOffset > startOffset)
            {
                this.startOffset = startOffset;
                this.endOffset = endOffset;
                this.useOffsets = true;

                this.Seek(startOffset);
            }
        }

        public void Seek(long seekPos)
        {
            br.BaseStream.Seek(seekPos, SeekOrigin.Begin);

            if (this.useOffsets)
            {
                // Reads never go past endOffset; for example, seeking to 900 with endOffset 1000
                // reads at most 100 bytes.
                this.bytesToRead = Math.Min(500, this.endOffset - (int)seekPos);
            }
            else
            {
                this.bytesToRead = 500;
            }

            bytesRead = br.Read(buffer, 0, bytesToRead);
            // The next line starts at the new buffer's first byte, and there is input again.
            this.bufferIndex = 0;
            this.eof = false;

            this.lineStartPosition = this.filePosition = (int)seekPos;
        }

        public bool ReadLine(out string line)
        {
            if (this.eof)
            {
                line = "";
                return false;
            }

            this.lineStartPosition = this.filePosition;
            this.sb.Length = this.lineLength = 0;

            // retVal is false at the end of input and also for an overlong line, so a loop on
            // ReadLine stops at either.
            bool retVal = GetLine();

            line = sb.ToString();

            return retVal;
        }

        private bool GetLine()
        {
            for (int a = this.bufferIndex; a < this.bytesRead; a++)
            {
                // A match ends the line. Its length counts the '\n' byte, so the returned text
                // keeps its line ending; for example, bytes a, b, CR, LF make a 4-byte line.
                if (this.buffer[a] == this.newLine)
                {
                    //line found
                    this.tempLineLength = a - bufferIndex + 1;

                    this.lineLength += tempLineLength;
                    this.filePosition += tempLineLength;
                    this.lineNumber++;


                    if (this.lineLength < MessageLineFeeder.maxLineLength)
                    {
                        sb.Append(Encoding.Default.GetString(this.buffer, this.bufferIndex, tempLineLength));
                    }
                    else
                    {
                        sb.Length = 0;
                        this.lineLength = 0;
                        // the dropped line is consumed, so the next call starts after it
                        this.bufferIndex = a + 1;

                        return false;
                    }

                    this.bufferIndex = a + 1;

                    return true;
                }
            }

            //line not found in buffer, read another buffer full
            this.tempLineLength = this.bytesRead - bufferIndex;
            this.lineLength += tempLineLength;
            this.filePosition += tempLineLength;

            if (this.lineLength < MessageLineFeeder.maxLineLength)
            {
                sb.Append(Encoding.Default.GetString(this.buffer, this.bufferIndex, tempLineLength));
            }
            else
            {
                sb.Length = 0;
                this.lineLength = 0;

                return false;
            }

            if (this.useOffsets)
            {
                this.bytesToRead = Math.Min(500, this.endOffset - this.filePosition);
            }
            else
            {
                this.bytesToRead = 500;
            }

            // The partial line stays in sb, and scanning continues in the next chunk through a
            // recursive call, one level per chunk.
            this.bytesRead = br.Read(buffer, 0, this.bytesToRead);
            this.bufferIndex = 0;

            if (this.bytesRead > 0)
            {
                GetLine();
            }
            else
            {                
                this.eof = true;
            }


            // A last line without '\n' is still returned with true. For input ab LF cd, the calls
            // give ab with its LF, then cd (which also sets eof), then false.
            return (this.lineLength > 0);
        }
    }
}
