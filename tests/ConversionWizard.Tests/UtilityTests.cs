/*
 * Drives the Utility singleton against sources built with SourceServer. GetDomain reads a domain's
 * registry keys and files into a Domain, and Transfer hands that Domain to
 * TransferDomain_MultiThreaded and blocks until DomainFinish names it. The end-to-end test then
 * reads back the written XML, group, mailbox.cfg and root.cfg files and checks the converted
 * values. The other tests each check one reader or writer: alias parsing, domain-list updates,
 * digest periodicity, address lists and service stopping. U is shared by every test, so each
 * handler added to it is removed again, and a testMode set here lasts until the next SourceServer
 * constructor resets it.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml;
using ConversionUtilities;
using EvbeDex.Converters.Common;
using Microsoft.Win32;
using Xunit;

namespace ConversionWizard.Tests
{
    public class UtilityTests
    {
        /// <summary>
        /// One instance for the whole process, so settings and event subscriptions made by one test
        /// are still there for the next.
        /// </summary>
        private static readonly Utility U = Utility.Instance();

        /// <summary>
        /// Gives the transfer a domain list with no entries; the transfer adds its Domain and
        /// DomainAlias elements to this file.
        /// </summary>
        private static string EmptyDomainList(TempFolder t)
        {
            string path = t["domainList.xml"];
            File.WriteAllText(path, "<?xml version=\"1.0\"?>\r\n<DomainList>\r\n</DomainList>\r\n");
            return path;
        }

        /// <summary>Runs TransferDomain_MultiThreaded as the progress page does and waits for DomainFinish.</summary>
        private static string Transfer(Domain d, string domainList, string destDir)
        {
            // The handler runs on the worker thread. Setting the event after storing the name
            // makes the name visible here once WaitOne returns.
            string finished = null;
            ManualResetEvent done = new ManualResetEvent(false);
            DomainFinishEventHandler handler = e => { finished = e.DomainName; done.Set(); };
            // Subscribes before the transfer starts, because the worker may finish and raise
            // DomainFinish before any later subscription.
            U.DomainFinish += handler;
            try
            {
                // The second argument is the relative directory that ends up as the Domain
                // element's directory attribute (checked near the end of DomainConvertsEndToEnd).
                U.TransferDomain_MultiThreaded(new DomainTransferInfo(domainList, @"Domains\" + d.Name, d, destDir));
                // Fails the test after 30 seconds if no DomainFinish arrives.
                Assert.True(done.WaitOne(30000));
            }
            finally
            {
                // Removing the handler keeps later tests' transfers from calling into this
                // finished test.
                U.DomainFinish -= handler;
            }
            return finished;
        }

        private static XmlDocument Xml(string path)
        {
            // read as text: XmlDocument.Load takes a path as a URI, which turns '\' into '/'
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(File.ReadAllText(path));
            return doc;
        }

        private static string Text(XmlDocument doc, string xpath)
        {
            // SelectSingleNode returns null when nothing matches, so a missing element fails the
            // test with NullReferenceException.
            return doc.SelectSingleNode(xpath).InnerText;
        }

        [Fact]
        public void DomainConvertsEndToEnd()
        {
            using (SourceServer s = new SourceServer())
            {
                RegistryKey dom = s.AddDomain("example.com", "127.0.0.1");
                // 5242880 is expected back as maxSize 5120, that is, divided by 1024.
                dom.SetValue("MaxSize", 5242880);
                dom.SetValue("MaxUsers", 25);
                // The key named by the domain's address lists its aliases. "Example.com" differs
                // from the domain only in case, and the domain list ends up with exactly one
                // DomainAlias, for mail.example.com.
                Registry.LocalMachine.CreateSubKey(SourceServer.DomainsKey + @"\127.0.0.1").SetValue("Aliases", new[] { "mail.example.com", "Example.com" }, RegistryValueKind.MultiString);
                // With NoRelayLocal set to 1, the test expects requireSMTPAuthentication true.
                Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\SMTPD32\Parameters").SetValue("NoRelayLocal", 1);

                // "Smith, Bob" is expected to split into lastName Smith and firstName Bob. Flags
                // 1|4 make bob the domainAdmin and the domain's mainDomainAdmin.
                string bob = s.AddUser("example.com", "bob", "s3cret!", "Smith, Bob", 1 | 4);
                // 10485760 is expected as maxMailboxSize 10240, again divided by 1024.
                Registry.LocalMachine.OpenSubKey(SourceServer.DomainsKey + @"\example.com\users\bob", true).SetValue("MaxSize", 10485760);
                // The bare "carol" is expected to gain @example.com. This line has no leading "."
                // entry, and deleteMailOnForward is expected true here, while amy's ".," line in
                // VacationOverMainInfAndForwardPrefix expects false.
                File.WriteAllText(Path.Combine(bob, "forward.ima"), "fwd@other.com,carol\r\n");
                // The first line of main.inf becomes the autoresponder subject.
                File.WriteAllText(Path.Combine(bob, "main.inf"), "On holiday\r\nBack next week.\r\n");
                // Each line becomes a contact. The quoted name gives lastName Lee, and the bare
                // address has no name.
                File.WriteAllText(Path.Combine(bob, "aliases.txt"), "\"Ann Lee\" <ann@x.com>\r\nplain@x.com\r\n");
                // Both messages share this day, so both land in the single group file
                // 2024_3_5.grp.
                DateTime day = new DateTime(2024, 3, 5, 12, 0, 0);
                // Folder "main" is expected as Inbox. UID validity 77 and uids 5 and 9 give
                // lastUid 9, and flags 1|2 and 4 are expected as 3 and 8.
                SourceServer.AddMailFolder(bob, "main", 77,
                    Tuple.Create(5u, day, 1 | 2, "Subject: one\r\n\r\nfirst\r\n"),
                    Tuple.Create(9u, day, 4, "Subject: two\r\n\r\nsecond\r\n"));
                s.AddUser("example.com", "carol", "pw", "Carol", 0);

                RegistryKey aliases = Registry.LocalMachine.CreateSubKey(SourceServer.DomainsKey + @"\example.com\users\_aliases");
                aliases.SetValue("sales", "bob, carol@other.com");

                string lists = Path.Combine(s.TopDir("example.com"), @"lists\news");
                Directory.CreateDirectory(lists);
                // Each lists.txt line is the list name followed by its description, so "news" gets
                // "The news & views".
                File.WriteAllText(Path.Combine(s.TopDir("example.com"), @"lists\lists.txt"), "news The news & views\r\n");
                // The bracketed address is expected lower-cased, and "not-an-address" is expected
                // dropped from subscribers.txt.
                File.WriteAllText(Path.Combine(lists, "users.lst"), "<Reader@x.com>\r\nnot-an-address\r\n");
                File.WriteAllText(Path.Combine(lists, "digest_header.txt"), "Digest top");
                RegistryKey news = Registry.LocalMachine.CreateSubKey(SourceServer.DomainsKey + @"\example.com\_lists\news");
                news.SetValue("Administrator", "bob");
                // Restricted 2 is expected as postingPermissions Moderator, and Periodicity
                // "Bi-Weekly" as sendTriggerType Biweekly.
                news.SetValue("Restricted", 2);
                news.SetValue("EnableDigestHeader", 1);
                news.SetValue("Periodicity", "Bi-Weekly");

                string[] errors;
                // The name is given in a different case from the registry key, and the finish
                // event is still expected to report "example.com".
                Domain d = U.GetDomain("Example.com", out errors, IPAddress.Loopback, false, false);
                string dest = s.Folder["Domains/example.com"];
                string domainList = EmptyDomainList(s.Folder);
                Assert.Equal("example.com", Transfer(d, domainList, dest));

                XmlDocument user = Xml(Path.Combine(dest, @"Users\bob\userConfig.xml"));
                // The password is stored with Encode, and the output holds the plain password's
                // bytes in Base64, so reading the domain must undo Encode.
                Assert.Equal(Convert.ToBase64String(System.Text.Encoding.Default.GetBytes("s3cret!")), Text(user, "//importPassword"));
                Assert.Equal("Bob", Text(user, "//firstName"));
                Assert.Equal("Smith", Text(user, "//lastName"));
                Assert.Equal("domainAdmin", Text(user, "//securityLevel"));
                Assert.Equal("10240", Text(user, "//maxMailboxSize"));
                Assert.Equal("fwd@other.com,carol@example.com", Text(user, "//ForwardList/address"));
                Assert.Equal("true", Text(user, "//deleteMailOnForward"));
                Assert.Equal("On holiday", Text(user, "//AutoResponders/subject"));
                Assert.Equal("true", Text(user, "//useAutoResponse"));
                Assert.Equal("user", Text(Xml(Path.Combine(dest, @"Users\carol\userConfig.xml")), "//securityLevel"));

                XmlDocument book = Xml(Path.Combine(dest, @"Users\bob\addressBook.xml"));
                Assert.Equal(new[] { "ann@x.com", "plain@x.com" }, book.SelectNodes("//email").Cast<XmlNode>().Select(n => n.InnerText));
                Assert.Equal("Lee", Text(book, "//Contact[email='ann@x.com']/lastName"));

                string inbox = Path.Combine(dest, @"Users\bob\Mail\Inbox");
                string group = File.ReadAllText(Path.Combine(inbox, "2024_3_5.grp"));
                // The From line's sender5 is expected to become the first message's Return-Path in
                // the group file.
                Assert.Contains("Return-Path: <sender5@x.com>", group);
                Assert.Contains("second", group);
                FolderInfo cfg = MailboxHelper.Deserialize(Path.Combine(inbox, "mailbox.cfg"));
                Assert.Equal(77u, cfg.uidValidityValue);
                Assert.Equal(9u, cfg.lastUid);
                Assert.Equal(new uint[] { 5, 9 }, cfg.messages.Select(m => m.uid));
                // Size is the message text's length only, as written to the .idx, without the From
                // line.
                Assert.Equal("Subject: one\r\n\r\nfirst\r\n".Length, cfg.messages[0].size);
                // Equal only because SourceServer stored the date with ToFileTime and the reader
                // gives back the same local time.
                Assert.Equal(day, cfg.messages[0].internalDate);
                Assert.Equal(3u, cfg.messages[0].flags.FullValue);
                Assert.Equal(8u, cfg.messages[1].flags.FullValue);
                using (BinaryReader br = new BinaryReader(File.OpenRead(Path.Combine(dest, @"Users\bob", "root.cfg"))))
                {
                    // Skips an 8-byte leading value. Then come the folder count and each name as a
                    // length-prefixed BinaryWriter string.
                    br.ReadInt64();
                    Assert.Equal(1, br.ReadInt32());
                    Assert.Equal("Inbox", br.ReadString());
                }

                XmlDocument list = Xml(Path.Combine(dest, @"Lists\news\list.xml"));
                Assert.Equal("The news & views", Text(list, "//description"));
                Assert.Equal("bob@example.com", Text(list, "//moderator"));
                Assert.Equal("Moderator", Text(list, "//postingPermissions"));
                Assert.Equal("Biweekly", Text(list, "//sendTriggerType"));
                Assert.Equal("Digest top", File.ReadAllText(Path.Combine(dest, @"Lists\news\digestHeader.txt")));
                Assert.Equal("reader@x.com", File.ReadAllText(Path.Combine(dest, @"Lists\news\subscribers.txt")).Trim());

                XmlDocument alias = Xml(dest + @"\Alias\sales\aliasList.xml");
                // Each alias entry carries its address in a namespaced attribute, not a plain one.
                Assert.Equal(new[] { "bob@example.com", "carol@other.com" },
                    alias.DocumentElement.ChildNodes.Cast<XmlElement>().Select(e => e.GetAttribute("address", "http://tempuri.org/AliasDataSet.xsd")));

                XmlDocument config = Xml(dest + @"\domainConfig.xml");
                Assert.Equal("127.0.0.1", Text(config, "//serverIP"));
                Assert.Equal("bob", Text(config, "//mainDomainAdmin"));
                Assert.Equal("5120", Text(config, "//maxSize"));
                Assert.Equal("25", Text(config, "//maxUsers"));
                Assert.Equal("true", Text(config, "//requireSMTPAuthentication"));

                XmlDocument accounts = Xml(dest + @"\accountList.xml");
                // Accounts are expected in this order: mailboxes first, then aliases, then lists.
                Assert.Equal(new[] { "bob:mailbox", "carol:mailbox", "sales:alias", "news:list" },
                    accounts.DocumentElement.ChildNodes.Cast<XmlElement>().Select(e => e.GetAttribute("name") + ":" + e.GetAttribute("type")));

                XmlDocument domains = Xml(domainList);
                Assert.Equal(@"Domains\example.com", domains.SelectSingleNode("//Domain[@name='example.com']/@directory").Value);
                Assert.Equal(1, domains.SelectNodes("//DomainAlias").Count);
                Assert.Equal("example.com", domains.SelectSingleNode("//DomainAlias[@name='mail.example.com']/@domain").Value);
            }
        }

        [Fact]
        public void TestModeWritesNothingButRaisesDomainFinish()
        {
            using (SourceServer s = new SourceServer())
            {
                // The address is not an IP, so the domain takes the IPAddress passed to GetDomain,
                // as the next assert checks.
                s.AddDomain("quiet.com", "$virtual1");
                s.AddUser("quiet.com", "amy", "pw", "Amy", 0);
                string[] errors;
                Domain d = U.GetDomain("quiet.com", out errors, IPAddress.Loopback, false, false);
                Assert.Equal(IPAddress.Loopback, d.IP);
                string domainList = EmptyDomainList(s.Folder);
                string before = File.ReadAllText(domainList);
                // Set on the shared instance; the next SourceServer constructor turns it off
                // again.
                U.testMode = true;
                Assert.Equal("quiet.com", Transfer(d, domainList, s.Folder["Domains/quiet.com"]));
                // In test mode nothing is written: no domain folder is made, the domain list stays
                // byte for byte the same, and DomainFinish is still raised.
                Assert.False(Directory.Exists(s.Folder["Domains/quiet.com"]));
                Assert.Equal(before, File.ReadAllText(domainList));
            }
        }

        [Fact]
        public void DomainEndsWithoutDomainFinishHandlerAsAfterStop()
        {
            using (SourceServer s = new SourceServer())
            {
                s.AddDomain("stopped.com", "$virtual1");
                s.AddUser("stopped.com", "amy", "pw", "Amy", 0);
                string[] errors;
                Domain d = U.GetDomain("stopped.com", out errors, IPAddress.Loopback, false, false);
                // the worker as TransferDomain_MultiThreaded starts it, with its exception kept here
                Exception thrown = null;
                // An unhandled exception on a thread that is not the test's would end the process
                // instead of failing the test, so it is caught and asserted below.
                Thread thr = new Thread(() => { try { U.TransferThread(); } catch (Exception ex) { thrown = ex; } });
                thr.Name = "no-handler";
                // TransferThread finds its work under the current thread's name, so the name must
                // be set before this entry is added and before Start.
                U.ThreadInfo[thr.Name] = new DomainTransferInfo(EmptyDomainList(s.Folder), @"Domains\stopped.com", d, s.Folder["Domains/stopped.com"]);
                // Adding the thread under the same lock the utility uses lets the test check that
                // the worker removes itself once it ends.
                lock (U.ThreadPoolLockObj) { U.ThreadPool.Add(thr); }
                thr.Start();
                Assert.True(thr.Join(30000));
                Assert.Null(thrown);
                Assert.DoesNotContain(thr, U.ThreadPool.Cast<Thread>());
            }
        }

        [Fact]
        public void DomainListLineReplacedAndAliasNotDoubledOnSecondRun()
        {
            using (TempFolder t = new TempFolder())
            {
                string path = EmptyDomainList(t);
                // Starts with an unrelated entry, which must survive both runs in first place.
                File.WriteAllText(path, "<?xml version=\"1.0\"?>\r\n<DomainList>\r\n  <Domain name=\"other.com\" directory=\"o\" />\r\n</DomainList>\r\n");
                for (int run = 1; run <= 2; run++)
                {
                    // The second run must replace the first run's directory, so one Example.com
                    // element is left holding "run2".
                    U.AddDomainToDomainListXML(path, "Example.com", "run" + run);
                    // Given in lower case and run twice, this must still leave a single alias.com
                    // entry.
                    U.AddDomainAliasToDomainListXML(path, "example.com", "alias.com");
                }

                XmlDocument doc = Xml(path);
                Assert.Equal(new[] { "other.com", "Example.com" }, doc.SelectNodes("//Domain").Cast<XmlElement>().Select(e => e.GetAttribute("name")));
                Assert.Equal("run2", doc.SelectSingleNode("//Domain[@name='Example.com']/@directory").Value);
                Assert.Equal(1, doc.SelectNodes("//DomainAlias[@name='alias.com']").Count);
                // Names come back in document order, so Skip(1) drops other.com.
                Assert.Equal(new[] { "Example.com" }, U.GetDomainNamesFromXml(path).Skip(1));
            }
        }

        [Fact]
        public void GetDomainNamesSkipsVirtualAndIPKeys()
        {
            using (SourceServer s = new SourceServer())
            {
                s.AddDomain("b.com", "127.0.0.1");
                s.AddDomain("127.0.0.1", "127.0.0.1");
                // Keys named by an IP address or by $virtual1 are not domains and must not be
                // listed.
                s.AddDomain("$virtual1", "$virtual1");
                s.AddDomain("a.com", "$virtual1");
                // No order is promised, so the names are sorted before comparing.
                Assert.Equal(new[] { "a.com", "b.com" }, U.GetDomainNames().OrderBy(n => n));
            }
        }

        [Fact]
        public void AliasValuesInlineFileAndPipe()
        {
            using (SourceServer s = new SourceServer())
            {
                s.AddDomain("al.com", "$virtual1");
                string file = Path.Combine(s.TopDir("al.com"), @"aliases\team.txt");
                File.WriteAllText(file, "dan\r\n\r\neve@x.com\r\n");
                RegistryKey aliases = Registry.LocalMachine.CreateSubKey(SourceServer.DomainsKey + @"\al.com\users\_aliases");
                // Angle brackets are stripped, and the bare amy gets @al.com.
                aliases.SetValue("inline", "<amy>, bo@x.com");
                // A value naming an existing file is read line by line, and its blank line yields
                // nothing.
                aliases.SetValue("team", file);
                // A missing file adds the single "Missing alias file" error and no Forward.
                aliases.SetValue("missing", Path.Combine(s.TopDir("al.com"), @"aliases\none.txt"));
                // The pipe value and postmaster below yield neither a Forward nor an error, since
                // only two forwards and one error are expected.
                aliases.SetValue("prog", "|/bin/prog");
                aliases.SetValue("postmaster", "amy");

                string[] errors;
                Domain d = U.GetDomain("al.com", out errors, IPAddress.Loopback, false, false);
                Hashtable byName = new Hashtable();
                foreach (Forward f in d.Forwards)
                    byName[f.Name] = string.Join(" ", f.Addresses);
                Assert.Equal(2, byName.Count);
                Assert.Equal("amy@al.com bo@x.com", byName["inline"]);
                Assert.Equal("dan@al.com eve@x.com", byName["team"]);
                Assert.Single(errors);
                Assert.Contains("Missing alias file", errors[0]);
            }
        }

        [Fact]
        public void VacationOverMainInfAndForwardPrefix()
        {
            using (SourceServer s = new SourceServer())
            {
                s.AddDomain("v.com", "$virtual1");
                string amy = s.AddUser("v.com", "amy", "pw", "Amy", 0);
                // vacation.ima wins over main.inf: the subject becomes the fixed "Auto Response
                // Message", the body is the file's text and LimitAutoResp is set.
                File.WriteAllText(Path.Combine(amy, "vacation.ima"), "Away until Monday");
                File.WriteAllText(Path.Combine(amy, "main.inf"), "Other subject\r\nother body");
                // A leading "." entry keeps forwarding on with delete-on-forward off, and is
                // itself dropped from the addresses.
                File.WriteAllText(Path.Combine(amy, "forward.ima"), ".,a@x.com,b@x.com");
                string ben = s.AddUser("v.com", "ben", "pw", "Ben", 0);
                // With only main.inf, the first line is the subject, the whole file is the body
                // and LimitAutoResp stays off.
                File.WriteAllText(Path.Combine(ben, "main.inf"), "Gone\r\nfishing");
                // A forward.ima that starts with a blank line leaves forwarding off.
                File.WriteAllText(Path.Combine(ben, "forward.ima"), "\r\nlater@x.com\r\n");

                string[] errors;
                Domain d = U.GetDomain("v.com", out errors, IPAddress.Loopback, false, false);
                Mailbox a = d.Mailboxes.Cast<Mailbox>().Single(m => m.Name == "amy");
                Assert.Equal("Auto Response Message", a.AutoResponseSubject);
                Assert.Equal("Away until Monday", a.AutoResponseBody);
                Assert.True(a.LimitAutoResp);
                Assert.True(a.ForwardingEnabled);
                Assert.False(a.ForwardingOptionDeleteOnForward);
                Assert.Equal(new[] { "a@x.com", "b@x.com" }, a.ForwardingAddresses);

                Mailbox b = d.Mailboxes.Cast<Mailbox>().Single(m => m.Name == "ben");
                Assert.Equal("Gone", b.AutoResponseSubject);
                Assert.Equal("Gone\r\nfishing", b.AutoResponseBody);
                Assert.False(b.LimitAutoResp);
                Assert.False(b.ForwardingEnabled);
                Assert.False(b.ForwardingOptionDeleteOnForward);
            }
        }

        [Fact]
        public void ListTextFileWriteFailureReachesTheCaller()
        {
            using (TempFolder t = new TempFolder())
            {
                // WriteTextFile does not make the missing parent folder; the exception reaches the
                // caller instead.
                Assert.Throws<DirectoryNotFoundException>(() => IOHelper.WriteTextFile(Path.Combine(t["missing"], "footer.txt"), "x"));
            }
        }

        [Fact]
        public void ParseMailDigestSendTriggerTypeOrder()
        {
            Assert.Equal(DigestSendTriggerType.Daily, U.ParseMailDigestSendTriggerType("Daily"));
            // Matching ignores case. "bi-weekly" also contains "weekly" and must still give
            // Biweekly.
            Assert.Equal(DigestSendTriggerType.Biweekly, U.ParseMailDigestSendTriggerType("bi-weekly"));
            Assert.Equal(DigestSendTriggerType.Weekly, U.ParseMailDigestSendTriggerType("Weekly"));
            Assert.Equal(DigestSendTriggerType.Monthly, U.ParseMailDigestSendTriggerType("monthly"));
            Assert.Equal(DigestSendTriggerType.UserDefined, U.ParseMailDigestSendTriggerType("user"));
            Assert.Equal(DigestSendTriggerType.SizeExceeds, U.ParseMailDigestSendTriggerType("size"));
            // Both null and an unknown word fall back to Manual.
            Assert.Equal(DigestSendTriggerType.Manual, U.ParseMailDigestSendTriggerType(null));
            Assert.Equal(DigestSendTriggerType.Manual, U.ParseMailDigestSendTriggerType("whenever"));
        }

        [Fact]
        public void GetEmailAddressesKeepsDistinctLowerCaseAddresses()
        {
            using (TempFolder t = new TempFolder())
            {
                File.WriteAllText(t["users.lst"], "<Ann@X.com>\r\nann@x.com\r\n@x.com\r\na@b\r\nno address\r\nbo@x.com\r\n");
                // No order is promised, so the addresses are sorted before comparing.
                Assert.Equal(new[] { "ann@x.com", "bo@x.com" }, U.GetEmailAddresses(t["users.lst"]).Cast<string>().OrderBy(a => a));
            }
        }

        [Fact]
        public void StopServiceStopsTheListedServicesThroughTheWmiStandIn()
        {
            using (SourceServer s = new SourceServer())
            {
                string services = @"SYSTEM\CurrentControlSet\Services\";
                foreach (string name in new[] { "smtpd32", "IMAP4D32", "unrelated" })
                    Registry.LocalMachine.CreateSubKey(services + name).SetValue("State", "Running");

                U.StopIMailService("localhost", "", "");

                // the stand-in in the output folder, not Mono's own System.Management
                Assert.Empty(typeof(System.Management.ManagementScope).Assembly.GetName().GetPublicKeyToken());
                Assert.Equal("Stopped", Registry.LocalMachine.OpenSubKey(services + "smtpd32").GetValue("State"));
                // Created as IMAP4D32 but opened in lower case here, so this relies on registry
                // lookups ignoring case.
                Assert.Equal("Stopped", Registry.LocalMachine.OpenSubKey(services + "imap4d32").GetValue("State"));
                Assert.Equal("Running", Registry.LocalMachine.OpenSubKey(services + "unrelated").GetValue("State"));
                // Stopping must not create keys for services that were never there.
                Assert.Null(Registry.LocalMachine.OpenSubKey(services + "pop3d32"));
            }
        }
    }
}
