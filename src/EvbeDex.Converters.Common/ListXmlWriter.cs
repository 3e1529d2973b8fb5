/*
 * Builds a list.xml file piece by piece and reopens the file for every call. Open creates the file
 * with the XML declaration, the ListDataSet root and a ListInfo element; each Write method appends
 * one section; Close appends the closing root tag. Two flags keep the calls in order: any writing
 * method first runs Open if the header is missing, and after Close the Open and Write methods
 * throw. Sections appear in the order they are written, and nothing stops a section from being
 * written twice. String values pass through SecurityElement.Escape, so a&b is stored as a&amp;b.
 */
using System;
using System.Text;
using System.IO;
using System.Security;

namespace EvbeDex.Converters.Common
{
    /// <summary>
    /// Writes a list.xml file to the specified file path.
    /// </summary>
    public class ListXmlWriter
    {
        private string filePath = "";
        private string name = "";
        private string moderator = "";
        /// <summary>
        /// isHeaderWritten makes Open write the header only once; isClosed stops further writing
        /// after Close.
        /// </summary>
        private bool isHeaderWritten = false;
        private bool isClosed = false;

        public ListXmlWriter(string filePath, string name, string moderator)
        {
            this.filePath = filePath;
            this.name = name;
            this.moderator = moderator;
        }

        public void Open()
        {
            // Opening after Close throws, so a finished file is never truncated.
            if (this.isClosed)
            {
                throw new Exception("Can't open list.xml.  The file has already been closed.");
            }

            // A second Open leaves the file as it is; only the first call truncates it.
            if (this.isHeaderWritten)
            {
                return;
            }            

            // append set to false truncates any file already at the path, so an existing list.xml
            // is replaced rather than extended.
            using (StreamWriter sw = new StreamWriter(this.filePath, false))
            {
                sw.WriteLine("<?xml version=\"1.0\"?>");                
                sw.WriteLine("<ListDataSet>");
                // name becomes the list description. A null name or moderator comes back from
                // SecurityElement.Escape as null, which leaves that element empty.
                sw.WriteLine(string.Format("<ListInfo><description>{0}</description><moderator>{1}</moderator></ListInfo>", SecurityElement.Escape(this.name), SecurityElement.Escape(this.moderator)));
            }

            this.isHeaderWritten = true;
        }

        public void WriteListOptions(ListBaseSettings listOptions)
        {
            if (this.isClosed)
            {
                throw new Exception("Can't write list options to list.xml.  The file has already been closed.");
            }

            if (!this.isHeaderWritten)
            {
                this.Open();
            }

            // Booleans are written with bool.ToString, giving True or False, and
            // postingPermissions is written as its enum member name.
            using (StreamWriter sw = new StreamWriter(this.filePath, true))
            {
                sw.WriteLine("<ListOptions>");
                sw.WriteLine(string.Format("<allowUnsubscribeViaSubject>{0}</allowUnsubscribeViaSubject>", listOptions.allowUnsubscribeViaSubject));
                sw.WriteLine(string.Format("<disableListCommand>{0}</disableListCommand>", listOptions.disableListCommand));
                sw.WriteLine(string.Format("<disableSubscriptions>{0}</disableSubscriptions>", listOptions.disableSubscriptions));
                sw.WriteLine(string.Format("<enableDigest>{0}</enableDigest>", listOptions.enableDigest));
                sw.WriteLine(string.Format("<enablePosterList>{0}</enablePosterList>", listOptions.enablePosterList));
                sw.WriteLine(string.Format("<maxMessageSize>{0}</maxMessageSize>", listOptions.maxMessageSize));
                sw.WriteLine(string.Format("<password>{0}</password>", SecurityElement.Escape(listOptions.password)));
                sw.WriteLine(string.Format("<postingPermissions>{0}</postingPermissions>", listOptions.postingPermissions.ToString()));
                sw.WriteLine(string.Format("<prependSubject>{0}</prependSubject>", listOptions.prependSubject));
                sw.WriteLine(string.Format("<recipientsPerMessage>{0}</recipientsPerMessage>", listOptions.recipientsPerMessage));
                sw.WriteLine(string.Format("<replyToList>{0}</replyToList>", listOptions.replyToList));
                sw.WriteLine(string.Format("<requirePassword>{0}</requirePassword>", listOptions.requirePassword));
                sw.WriteLine(string.Format("<subject>{0}</subject>", SecurityElement.Escape(listOptions.subject)));
                sw.WriteLine(string.Format("<useHeader>{0}</useHeader>", listOptions.useHeader));
                sw.WriteLine(string.Format("<useTrailer>{0}</useTrailer>", listOptions.useTrailer));
                sw.WriteLine("</ListOptions>");
            }
        }

        /// <summary>
        /// Appends a DigestOptions section: mailbox and subject are escaped, flags are written as
        /// True or False, and sendTriggerType is written as its member name.
        /// </summary>
        public void WriteDigestOptions(ListDigestSettings digestOptions)
        {
            if (this.isClosed)
            {
                throw new Exception("Can't write list digest options to list.xml.  The file has already been closed.");
            }

            if (!this.isHeaderWritten)
            {
                this.Open();
            }

            using (StreamWriter sw = new StreamWriter(this.filePath, true))
            {
                sw.WriteLine("<DigestOptions>");
                sw.WriteLine(string.Format("<mailbox>{0}</mailbox>", SecurityElement.Escape(digestOptions.mailbox)));
                sw.WriteLine(string.Format("<subject>{0}</subject>", SecurityElement.Escape(digestOptions.subject)));
                sw.WriteLine(string.Format("<stripNonTextAttachments>{0}</stripNonTextAttachments>", digestOptions.stripNonTextAttachments));
                sw.WriteLine(string.Format("<useSeparator>{0}</useSeparator>", digestOptions.useSeparator));
                sw.WriteLine(string.Format("<useHeader>{0}</useHeader>", digestOptions.useHeader));
                sw.WriteLine(string.Format("<useTrailer>{0}</useTrailer>", digestOptions.useTrailer));
                sw.WriteLine(string.Format("<sendTriggerType>{0}</sendTriggerType>", digestOptions.sendTriggerType.ToString()));
                sw.WriteLine(string.Format("<sendTriggerSize>{0}</sendTriggerSize>", digestOptions.sendTriggerSize));
                sw.WriteLine("</DigestOptions>");
            }
        }

        /// <summary>
        /// Writes each address as its own address element inside PostList. posters must not be
        /// null, and an empty array still writes an empty PostList element.
        /// </summary>
        public void WritePosterList(string[] posters)
        {
            if (this.isClosed)
            {
                throw new Exception("Can't write poster list to list.xml.  The file has already been closed.");
            }

            if (!this.isHeaderWritten)
            {
                this.Open();
            }

            using (StreamWriter sw = new StreamWriter(this.filePath, true))
            {
                sw.WriteLine("<PostList>");

                foreach (string poster in posters)
                {
                    sw.WriteLine(string.Format("<address>{0}</address>", SecurityElement.Escape(poster)));
                }

                sw.WriteLine("</PostList>");
            }
        }

        /// <summary>
        /// Uses the same layout as WritePosterList, but under KillList.
        /// </summary>
        public void WriteKillList(string[] killList)
        {
            if (this.isClosed)
            {
                throw new Exception("Can't write kill list to list.xml.  The file has already been closed.");
            }

            if (!this.isHeaderWritten)
            {
                this.Open();
            }

            using (StreamWriter sw = new StreamWriter(this.filePath, true))
            {
                sw.WriteLine("<KillList>");

                foreach (string poster in killList)
                {
                    sw.WriteLine(string.Format("<address>{0}</address>", SecurityElement.Escape(poster)));
                }

                sw.WriteLine("</KillList>");
            }
        }

        /// <summary>
        /// If nothing has been written yet, Open runs first, so a writer closed straight away still
        /// produces a well-formed file that holds only ListInfo.
        /// </summary>
        public void Close()
        {
            if (!this.isHeaderWritten)
            {
                this.Open();
            }

            using (StreamWriter sw = new StreamWriter(this.filePath, true, Encoding.Default))
            {
                sw.WriteLine("</ListDataSet>");
            }

            this.isClosed = true;
        }
    }
}
