/*
 * Runs GetDomain and TransferDomain against an ODBC data source named imailusers and a
 * SourceServer that each test fills with domains and users. Helpers drop, create and fill tables
 * over ODBC before each test, so every test sets up its own rows. The tests check which users and
 * contacts are read, how table names come from the AuthDatabaseDLL registry value, and how values
 * end up in the written userConfig.xml and addressBook.xml.
 */
using System;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using ConversionUtilities;
using Microsoft.Win32;
using Xunit;

namespace ConversionWizard.Tests
{
    /// <summary>
    /// GetDomain's ODBC paths, on unixODBC with psqlODBC and the PostgreSQL server that check.sh
    /// starts (stubs/odbc).
    /// </summary>
    public class OdbcTests
    {
        /// <summary>
        /// One shared Utility instance serves every test in the class.
        /// </summary>
        private static readonly Utility U = Utility.Instance();

        /// <summary>
        /// Opens a new connection for each statement and runs it, so every call is committed on its
        /// own.
        /// </summary>
        private static void Sql(string sql, params object[] values)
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

        /// <summary>A user table of the source server's layout, named by the test.</summary>
        private static void UserTable(string table, params object[][] rows)
        {
            // Dropping first lets a test rerun on a table left behind by an earlier run.
            Sql("DROP TABLE IF EXISTS " + table);
            // Each row array passed in must follow this column order: userid, password, flags,
            // fullname, maxmsgs, maxsize, mailaddr.
            Sql("CREATE TABLE " + table + " (userid text, password text, flags integer, fullname text, maxmsgs integer, maxsize integer, mailaddr text)");
            foreach (object[] row in rows)
                Sql("INSERT INTO " + table + " VALUES (?, ?, ?, ?, ?, ?, ?)", row);
        }

        private static string Read(string path)
        {
            return File.ReadAllText(path);
        }

        [Fact]
        public void DomainUsersComeFromTheOdbcUserTable()
        {
            using (SourceServer s = new SourceServer())
            {
                UserTable("dbusers_test",
                    new object[] { "erin", "erin-pw", 1, "Erin Stone", 100, 2097152, "erin@db.net" },
                    new object[] { "fred", "fred-pw", 0, "Fred", 0, 0, "fred@db.net" });
                // The value names a DSN and a table; the test expects rows from dbusers_test for
                // the name dbusers.test.
                s.AddDomain("db.net", "$virtual1").SetValue("AuthDatabaseDLL", "IMailODBC.dll*imailusers*dbusers.test");
                // This user exists only in the registry, and the assertion below shows it is not
                // listed once ODBC supplies the users.
                s.AddUser("db.net", "notintable", "pw", "Not In Table", 0);

                string[] errors;
                Domain d = U.GetDomain("db.net", out errors, IPAddress.Loopback, false, true);
                Assert.Equal(new[] { "erin", "fred" }, d.Mailboxes.Cast<Mailbox>().Select(m => m.Name).OrderBy(n => n));
                Assert.Equal("erin@db.net", d.Mailboxes.Cast<Mailbox>().First(m => m.Name == "erin").EmailAddress);

                string dest = s.Folder["Domains/db.net"];
                File.WriteAllText(s.Folder["domainList.xml"], "<DomainList>\r\n</DomainList>\r\n");
                U.TransferDomain(new DomainTransferInfo(s.Folder["domainList.xml"], "db.net", d, dest));
                XmlDocument user = new XmlDocument();
                user.LoadXml(Read(Path.Combine(dest, @"Users\erin\userConfig.xml")));
                Assert.Equal("Erin", user.SelectSingleNode("//firstName").InnerText);
                Assert.Equal("Stone", user.SelectSingleNode("//lastName").InnerText);
                // maxsize 2097152 in the table becomes 2097152 / 1024 = 2048.
                Assert.Equal("2048", user.SelectSingleNode("//maxMailboxSize").InnerText);
                // Erin's flags value of 1 leads to the domainAdmin level; Fred's 0 does not.
                Assert.Equal("domainAdmin", user.SelectSingleNode("//securityLevel").InnerText);
                Assert.Equal(Convert.ToBase64String(System.Text.Encoding.Default.GetBytes("erin-pw")), user.SelectSingleNode("//importPassword").InnerText);
            }
        }

        [Fact]
        public void WorkgroupShareContactsGoIntoTheAddressBook()
        {
            using (SourceServer s = new SourceServer())
            {
                // The child tables are cleared before Users, and then all rows are inserted fresh
                // for this test.
                Sql("DELETE FROM EmailAddresses");
                Sql("DELETE FROM Contacts");
                Sql("DELETE FROM Users");
                Sql("INSERT INTO Users VALUES (?, ?)", 1, "gina@ws.net");
                Sql("INSERT INTO Users VALUES (?, ?)", 2, "other@ws.net");
                Sql("INSERT INTO Contacts VALUES (?, ?, ?)", 10, 1, "Hal Jones");
                Sql("INSERT INTO Contacts VALUES (?, ?, ?)", 11, 1, "No Address");
                Sql("INSERT INTO Contacts VALUES (?, ?, ?)", 12, 2, "Not Gina's");
                Sql("INSERT INTO EmailAddresses VALUES (?, ?)", 10, "hal@x.com");
                // Contact 11 has no usable address and contact 12 belongs to user 2, so neither
                // should reach Gina's address book.
                Sql("INSERT INTO EmailAddresses VALUES (?, ?)", 11, "not-an-address");
                Sql("INSERT INTO EmailAddresses VALUES (?, ?)", 12, "other@x.com");

                string top = s.Folder["imail"];
                // TopDir points the converter at the folder where the empty WorkgroupShare.mdb
                // file is then created.
                Registry.LocalMachine.CreateSubKey(@"software\ipswitch\IMail\Global").SetValue("TopDir", top);
                File.WriteAllText(top + @"\WorkgroupShare\Data\WorkgroupShare.mdb", "");
                s.AddDomain("ws.net", "$virtual1");
                s.AddUser("ws.net", "gina", "pw", "Gina", 0);

                string[] errors;
                Domain d = U.GetDomain("ws.net", out errors, IPAddress.Loopback, false, false);
                string dest = s.Folder["Domains/ws.net"];
                File.WriteAllText(s.Folder["domainList.xml"], "<DomainList>\r\n</DomainList>\r\n");
                U.TransferDomain(new DomainTransferInfo(s.Folder["domainList.xml"], "ws.net", d, dest));

                XmlDocument book = new XmlDocument();
                book.LoadXml(Read(Path.Combine(dest, @"Users\gina\addressBook.xml")));
                // Only Hal's address survives: the malformed entry and the other user's contact
                // are both left out.
                Assert.Equal(new[] { "hal@x.com" }, book.SelectNodes("//email").Cast<XmlNode>().Select(n => n.InnerText));
                Assert.Equal("Jones", book.SelectSingleNode("//lastName").InnerText);
            }
        }

        [Fact]
        public void DsnOnlyFormNamesTheTableFromTheDomain()
        {
            using (SourceServer s = new SourceServer())
            {
                // The test expects a domain named 1st-db.net to be read from the table _1st_db_net
                // when the setting gives only the DSN.
                UserTable("_1st_db_net", new object[] { "ivan", "pw", 0, "Ivan", 0, 0, "ivan@1st-db.net" });
                s.AddDomain("1st-db.net", "$virtual1").SetValue("AuthDatabaseDLL", "IMailODBC.dll*imailusers");
                string[] errors;
                Domain d = U.GetDomain("1st-db.net", out errors, IPAddress.Loopback, false, true);
                Assert.Equal("ivan", d.Mailboxes.Cast<Mailbox>().Single().Name);
            }
        }

        [Fact]
        public void UnknownAuthDatabaseDllFormFailsTheDomain()
        {
            using (SourceServer s = new SourceServer())
            {
                s.AddDomain("bad.net", "$virtual1").SetValue("AuthDatabaseDLL", "IMailODBC.dll");
                string[] errors;
                // A bare DLL name without a DSN is rejected; Assert.Throws needs the exact type
                // System.Exception here.
                Exception ex = Assert.Throws<Exception>(() => U.GetDomain("bad.net", out errors, IPAddress.Loopback, false, true));
                Assert.Contains("Unknown AuthDatabaseDLL format", ex.Message);
            }
        }
    }
}
