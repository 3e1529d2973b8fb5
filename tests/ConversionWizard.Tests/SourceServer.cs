/*
 * Builds the registry keys and files of a source mail server so that each test can set up domains,
 * users, mail folders and aliases before it calls the conversion code. The constructor clears the
 * registry trees the tests use. It also points the Utility singleton at a log in this instance's
 * TempFolder, with testMode off and includeRootUser on. AddDomain records each domain's TopDir in
 * its key, and AddUser and AddMailFolder write under that same folder. The whole process shares
 * these keys and that singleton, so the assembly runs its tests one at a time.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ConversionWizard.Tests
{
    /// <summary>
    /// Writes a source server's set-up for a test: registry keys (Mono's registry, in the folder
    /// MONO_REGISTRY_PATH names) and files under a TopDir, joined the way the code joins them.
    /// </summary>
    public sealed class SourceServer : IDisposable
    {
        /// <summary>
        /// Each subkey under this key is read as one domain. Its users sit under
        /// users\&lt;name&gt;, and aliases sit under users\_aliases.
        /// </summary>
        public const string DomainsKey = @"software\ipswitch\imail\domains";
        public readonly TempFolder Folder = new TempFolder();

        public SourceServer()
        {
            // Passing false means a tree that isn't there is not an error, so a registry with no
            // earlier run works too. Dispose leaves the Services tree in place, so only this call
            // clears service keys set by an earlier test.
            Registry.LocalMachine.DeleteSubKeyTree(@"software\ipswitch", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet\Services", false);
            ConversionUtilities.Utility.Instance().LogFilePath = Folder["log.txt"];
            // Resets a flag that a test may have left set on the shared singleton;
            // TestModeWritesNothingButRaisesDomainFinish sets it.
            ConversionUtilities.Utility.Instance().testMode = false;
            ConversionUtilities.Utility.Instance().includeRootUser = true;
        }

        public string TopDir(string domain) { return Folder["top." + domain]; }

        /// <summary>
        /// Returns the key still open for writing, so a test can add more values such as MaxSize or
        /// MaxUsers.
        /// </summary>
        public RegistryKey AddDomain(string domain, string address)
        {
            RegistryKey key = Registry.LocalMachine.CreateSubKey(DomainsKey + @"\" + domain);
            key.SetValue("Address", address);
            key.SetValue("TopDir", TopDir(domain));
            Directory.CreateDirectory(TopDir(domain));
            return key;
        }

        /// <summary>
        /// Adds each password character's code to the code of the user character at the same index
        /// modulo the user's length, and writes the sum in hex with at least two digits. For
        /// example, password "ab" with user "x" gives 97+120=217 → D9 and 98+120=218 → DA, so
        /// "D9DA". An empty user makes the modulo throw DivideByZeroException.
        /// </summary>
        public static string Encode(string password, string user)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < password.Length; i++)
                sb.Append(((int)password[i] + user[i % user.Length]).ToString("X2"));
            return sb.ToString();
        }

        /// <summary>The user's key and its source folder (TopDir joined with users\name).</summary>
        public string AddUser(string domain, string user, string password, string fullName, int flags)
        {
            RegistryKey key = Registry.LocalMachine.CreateSubKey(DomainsKey + @"\" + domain + @"\users\" + user);
            key.SetValue("Password", Encode(password, user));
            key.SetValue("FullName", fullName);
            // Flags is stored as a DWORD. DomainConvertsEndToEnd maps 1|4 to securityLevel
            // domainAdmin and 0 to user.
            key.SetValue("Flags", flags);
            key.SetValue("MailAddr", user + "@" + domain);
            string dir = Path.Combine(TopDir(domain), @"users\" + user);
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A folder's .mbx with its .idx (see MailboxDataFile): one entry a message.</summary>
        public static void AddMailFolder(string userDir, string name, uint uidValidity, params Tuple<uint, DateTime, int, string>[] messages)
        {
            StringBuilder mbx = new StringBuilder();
            // The .idx begins with the UID validity as a 4-byte uint. Then it holds 20
            // little-endian bytes per message, in order: uid (uint), text length in chars (int),
            // date as FILETIME (long) and flags (int).
            using (BinaryWriter idx = new BinaryWriter(File.Create(Path.Combine(userDir, name + ".idx"))))
            {
                idx.Write(uidValidity);
                foreach (Tuple<uint, DateTime, int, string> m in messages)
                {
                    // Each .mbx message is a From line naming sender<uid>, followed by the message
                    // text. The length written to the .idx counts only the text, not this line.
                    mbx.Append("From <sender" + m.Item1 + "@x.com> Mon Mar 4 10:00:00 2024\r\n").Append(m.Item4);
                    idx.Write(m.Item1);
                    idx.Write(m.Item4.Length);
                    // ToFileTime treats the date as local time and stores UTC ticks, so converting
                    // back with FromFileTime returns the same local value.
                    idx.Write(m.Item2.ToFileTime());
                    idx.Write(m.Item3);
                }
            }
            // The .mbx is written only after the using block has closed the .idx.
            File.WriteAllText(Path.Combine(userDir, name + ".mbx"), mbx.ToString());
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"software\ipswitch", false);
            Folder.Dispose();
        }
    }
}
