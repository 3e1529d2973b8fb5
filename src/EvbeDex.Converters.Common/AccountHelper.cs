/*
 * Writes an account's folder list into a root.cfg file in the given directory as one binary
 * record: a fixed 64-bit header value, then each mailbox name with its size, then the subscribed
 * folder names, with each list preceded by its count.
 */
using System;
using System.Text;
using System.IO;

namespace EvbeDex.Converters.Common
{
    public class AccountHelper
    {
        public static void Serialize(string path, MailboxInfo[] subMailboxPaths, string[] subscribedList)
        {
            string filePath = System.IO.Path.Combine(path, "root.cfg");
            Stream accountStream = null;
            BinaryWriter fileBinaryWriter = null;

            try
            {
                try
                {
                    // Any error from the delete is ignored, since FileMode.Create below truncates
                    // an existing file anyway.
                    System.IO.File.Delete(filePath);
                }
                catch
                {

                }

                accountStream = new BufferedStream(new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None));
                fileBinaryWriter = new BinaryWriter(accountStream, Encoding.UTF8);


                fileBinaryWriter.Write(1144920696791929707L);

                fileBinaryWriter.Write(subMailboxPaths.Length);

                for (int index = 0; index < subMailboxPaths.Length; index++)
                {
                    // Every "/" in a name becomes a backslash before the name is written as a
                    // length-prefixed UTF-8 string; for example, Inbox/Work is stored as
                    // Inbox\Work.
                    fileBinaryWriter.Write(subMailboxPaths[index].name.Replace("/", "\\"));
                    fileBinaryWriter.Write(subMailboxPaths[index].size);
                }

                fileBinaryWriter.Write(subscribedList.Length);

                for (int index = 0; index < subscribedList.Length; index++)
                {
                    fileBinaryWriter.Write(subscribedList[index].Replace("/", "\\"));
                }
            }
            finally
            {
                if (fileBinaryWriter != null)
                {
                    // Closing the writer also closes accountStream, so the second Close finds that
                    // stream already closed.
                    fileBinaryWriter.Close();
                }
                if (accountStream != null)
                {
                    accountStream.Close();
                }
            }
        }
    }
}
