// Stand-in for the source server (IMail): writes a small sample of its set-up into the folder it
// is given, its registry keys into the Mono registry that MONO_REGISTRY_PATH names, its domain
// folders under <folder>/imail, and an empty destination (<folder>/dest, with domainList.xml).
// Paths are joined the way the converter joins them, so a '\' stays in the name, as the converter
// reads it under Mono.
using System;
using System.Data.Odbc;
using System.IO;
using System.Text;
using Microsoft.Win32;

/// <summary>
/// Main writes the sample in one pass using helpers: Domain and User each make a registry key and a
/// folder, and MailFolder writes a message file and its index. Sql runs each statement on its own
/// ODBC connection to the imailusers DSN, numbering parameters in order.
/// </summary>
class MakeSample
{
    const string Domains = @"software\ipswitch\imail\domains";
    static string top;

    static void Main(string[] args)
    {
        string folder = Path.GetFullPath(args[0]);
        top = Path.Combine(folder, "imail");
        Directory.CreateDirectory(top);
        Directory.CreateDirectory(Path.Combine(folder, "dest/Domains"));
        File.WriteAllText(Path.Combine(folder, "dest/domainList.xml"), "<?xml version=\"1.0\"?>\r\n<DomainList>\r\n</DomainList>\r\n");

        RegistryKey global = Registry.LocalMachine.CreateSubKey(@"software\ipswitch\imail\Global");
        global.SetValue("TopDir", top);
        global.SetValue("Version", "7.13");
        Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\SMTPD32\Parameters").SetValue("NoRelayLocal", 1);
        // the source server's services, running (the WMI stand-in stops them)
        foreach (string service in new[] { "smtpd32", "pop3d32", "pserve", "whoisd32", "fingrd32", "syslogd", "iwebmsg", "imap4d32", "ildap", "imonitor", "iwebcal" })
            Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\" + service).SetValue("State", "Running");

        // example.com: two users with mail, a list with subscribers, aliases and a domain alias
        Domain("example.com", "$virtual0", 52428800);
        Registry.LocalMachine.CreateSubKey(Domains + @"\$virtual0").SetValue("Aliases", new[] { "mail.example.com" }, RegistryValueKind.MultiString);
        string bob = User("example.com", "bob", "bobs-secret", "Bob Smith", 1);
        File.WriteAllText(Path.Combine(bob, "forward.ima"), ".,bob@home.example.net\r\n");
        File.WriteAllText(Path.Combine(bob, "aliases.txt"), "\"Ann Lee\" <ann@example.org>\r\n\"Smith, John\" <john@example.org>\r\n");
        MailFolder(bob, "main", 1001, 3);
        MailFolder(bob, "Sent", 1002, 2);
        string carol = User("example.com", "carol", "carol&pw", "Lee, Carol", 0);
        File.WriteAllText(Path.Combine(carol, "main.inf"), "Out of the office\r\nI am away until Monday.\r\n");
        MailFolder(carol, "main", 1003, 1);
        RegistryKey aliases = Registry.LocalMachine.CreateSubKey(Domains + @"\example.com\users\_aliases");
        aliases.SetValue("sales", "bob, carol");
        aliases.SetValue("info", "<bob@example.com>, partner@example.org");

        RegistryKey news = Registry.LocalMachine.CreateSubKey(Domains + @"\example.com\_lists\news");
        news.SetValue("Administrator", "bob");
        news.SetValue("Restricted", 1);
        news.SetValue("EnableDigest", 1);
        news.SetValue("Periodicity", "Weekly");
        news.SetValue("DigestSubject", "News&nbsp;digest");
        File.WriteAllText(Path.Combine(Path.Combine(top, "example.com"), @"lists\lists.txt"), "news Company news\r\n");
        string newsDir = Path.Combine(Path.Combine(top, "example.com"), @"lists\news");
        Directory.CreateDirectory(newsDir);
        File.WriteAllText(Path.Combine(newsDir, "users.lst"), "ann@example.org\r\n<john@example.org>\r\n");
        File.WriteAllText(Path.Combine(newsDir, "help.txt"), "Send 'subscribe news' to join.\r\n");

        // sample.org: one user
        Domain("sample.org", "$virtual1", 0);
        string dave = User("sample.org", "dave", "dave1234", "Dave", 0);
        MailFolder(dave, "main", 2001, 2);

        // dbusers.example.org: its users in the ODBC user table (DSN imailusers, stubs/odbc)
        RegistryKey db = Domain("dbusers.example.org", "$virtual2", 0);
        db.SetValue("AuthDatabaseDLL", "IMailODBC.dll*imailusers*sampleusers");
        Sql("DROP TABLE IF EXISTS sampleusers");
        Sql("CREATE TABLE sampleusers (userid text, password text, flags integer, fullname text, maxmsgs integer, maxsize integer, mailaddr text)");
        Sql("INSERT INTO sampleusers VALUES (?, ?, ?, ?, ?, ?, ?)", "erin", "erin-pw", 1, "Erin Stone", 500, 20971520, "erin@dbusers.example.org");
        Sql("INSERT INTO sampleusers VALUES (?, ?, ?, ?, ?, ?, ?)", "fred", "fred-pw", 0, "Fred Lane", 100, 5242880, "fred@dbusers.example.org");
        string erin = Path.Combine(Path.Combine(top, "dbusers.example.org"), @"users\erin");
        Directory.CreateDirectory(erin);
        MailFolder(erin, "main", 3001, 2);

        // WorkgroupShare: bob's contacts in its database (stand-in: the same PostgreSQL database)
        File.WriteAllText(top + @"\WorkgroupShare\Data\WorkgroupShare.mdb", "");
        Sql("DELETE FROM EmailAddresses");
        Sql("DELETE FROM Contacts");
        Sql("DELETE FROM Users");
        Sql("INSERT INTO Users VALUES (?, ?)", 1, "bob@example.com");
        Sql("INSERT INTO Contacts VALUES (?, ?, ?)", 1, 1, "Grace Hopper");
        Sql("INSERT INTO EmailAddresses VALUES (?, ?)", 1, "grace@example.org");

        Registry.LocalMachine.Flush();
        Console.WriteLine("sample source server written under " + folder);
    }

    static RegistryKey Domain(string name, string address, int maxSize)
    {
        RegistryKey key = Registry.LocalMachine.CreateSubKey(Domains + @"\" + name);
        key.SetValue("Address", address);
        key.SetValue("TopDir", Path.Combine(top, name));
        key.SetValue("MaxSize", maxSize);
        key.SetValue("MaxUsers", 50);
        Directory.CreateDirectory(Path.Combine(top, name));
        return key;
    }

    static void Sql(string sql, params object[] values)
    {
        using (OdbcConnection con = new OdbcConnection("DSN=imailusers"))
        using (OdbcCommand cmd = new OdbcCommand(sql, con))
        {
            foreach (object value in values)
                cmd.Parameters.AddWithValue("@p" + cmd.Parameters.Count, value);
            con.Open();
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>IMail's password form: each character plus the code of the user name's character at the same position, as two hex digits.</summary>
    static string User(string domain, string user, string password, string fullName, int flags)
    {
        StringBuilder encoded = new StringBuilder();
        for (int i = 0; i < password.Length; i++)
            encoded.Append((password[i] + user[i % user.Length]).ToString("X2"));

        RegistryKey key = Registry.LocalMachine.CreateSubKey(Domains + @"\" + domain + @"\users\" + user);
        key.SetValue("Password", encoded.ToString());
        key.SetValue("FullName", fullName);
        key.SetValue("Flags", flags);
        key.SetValue("MaxSize", 10485760);
        key.SetValue("MailAddr", user + "@" + domain);
        string dir = Path.Combine(Path.Combine(top, domain), @"users\" + user);
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>A folder's messages (name.mbx) and its index (name.idx, see MailboxDataFile).</summary>
    static void MailFolder(string userDir, string name, uint uidValidity, int count)
    {
        StringBuilder mbx = new StringBuilder();
        using (BinaryWriter idx = new BinaryWriter(File.Create(Path.Combine(userDir, name + ".idx"))))
        {
            idx.Write(uidValidity);
            for (int n = 1; n <= count; n++)
            {
                DateTime date = new DateTime(2024, 3, n, 9, 30, 0);
                string message = string.Format("From: friend{0}@example.org\r\nSubject: {1} message {0}\r\nDate: {2:R}\r\n\r\nHello, this is message {0}.\r\n", n, name, date);
                mbx.Append("From <friend" + n + "@example.org> " + date.ToString("ddd MMM d HH:mm:ss yyyy") + "\r\n").Append(message);
                idx.Write((uint)n);
                idx.Write(message.Length);
                idx.Write(date.ToFileTime());
                idx.Write(n == 1 ? 1 : 0);
            }
        }
        File.WriteAllText(Path.Combine(userDir, name + ".mbx"), mbx.ToString());
    }
}
