/*
 * Exercises the converters' output writers against temporary folders and reads the results back:
 * XML list, domain, user and address files, binary .grp group files with their slot tables, binary
 * .cfg configuration files, and a line reader that tracks byte positions. Each test builds its
 * input, drives one writer through the call order it needs (open, add, close, or a constructor
 * followed by adds), and then checks the file with XmlDocument, string searches or a BinaryReader
 * at fixed offsets. The group-file tests rely on one layout: each block starts with 100 slots of
 * 12 bytes (a uint uid, then an Int64 message offset) and an Int64 link to the next block at byte
 * 1200, so the first message body starts at byte 1208.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using EvbeDex.Converters.Common;
using Xunit;

namespace ConversionWizard.Tests
{
    /// <summary>
    /// Each ListXmlWriter section is written when its method is called, so the order of calls fixes
    /// the order of elements in the file.
    /// </summary>
    public class ListXmlWriterTests
    {
        [Fact]
        public void SectionsFollowCallOrderAndValuesAreEscaped()
        {
            using (TempFolder t = new TempFolder())
            {
                // The second and third constructor arguments hold XML-special characters and end
                // up as escaped text, as the description assertion below shows.
                ListXmlWriter w = new ListXmlWriter(t["list.xml"], "Sales & <more>", "mod@x.com");
                w.WriteKillList(new[] { "bad@x.com" });
                // Only password is set; the assertion on it shows option values are escaped just
                // like the constructor arguments.
                w.WriteListOptions(new ListBaseSettings { password = "a<b" });
                w.WritePosterList(new[] { "p@x.com" });
                w.Close();

                string text = File.ReadAllText(t["list.xml"]);
                Assert.Contains("<description>Sales &amp; &lt;more&gt;</description>", text);
                Assert.Contains("<password>a&lt;b</password>", text);
                // IndexOf returns -1 when a tag is absent, so these order checks are only
                // meaningful together with the parse below, which proves the file is well formed.
                Assert.True(text.IndexOf("<KillList>") < text.IndexOf("<ListOptions>"));
                Assert.True(text.IndexOf("<ListOptions>") < text.IndexOf("<PostList>"));
                // LoadXml throws on a malformed document, so reaching the end of the test means
                // the escaped output parses.
                new XmlDocument().LoadXml(text);
            }
        }

        [Fact]
        public void WriteAfterCloseThrows()
        {
            using (TempFolder t = new TempFolder())
            {
                ListXmlWriter w = new ListXmlWriter(t["list.xml"], "l", "m");
                w.Close();
                // xUnit's Assert.Throws matches the exact type, so the writer must throw
                // System.Exception itself, not a subclass, when used after Close; Open after Close
                // is rejected the same way.
                Assert.Throws<Exception>(() => w.WritePosterList(new string[0]));
                Assert.Throws<Exception>(() => w.Open());
            }
        }
    }

    public class SmarterMailXmlWriterTests
    {
        [Fact]
        public void DomainConfigCarriesItsValues()
        {
            using (TempFolder t = new TempFolder())
            {
                // The first argument is a folder; the file name domainConfig.xml is chosen by the
                // writer, as the Load path below shows.
                SmarterMailXmlWriter.WriteDomainConfigXml(t["d"], "10.0.0.1", "admin&co", 5120);
                XmlDocument doc = new XmlDocument();
                doc.Load(Path.Combine(t["d"], "domainConfig.xml"));
                Assert.Equal("10.0.0.1", doc.SelectSingleNode("//serverIP").InnerText);
                Assert.Equal("admin&co", doc.SelectSingleNode("//mainDomainAdmin").InnerText);
                Assert.Equal("5120", doc.SelectSingleNode("//maxSize").InnerText);
                // showListMenu is not passed in, yet the file carries it with the value false.
                Assert.Equal("false", doc.SelectSingleNode("//showListMenu").InnerText);
            }
        }

        [Fact]
        public void UserConfigWithForwardAndAutoReply()
        {
            using (TempFolder t = new TempFolder())
            {
                // The forward address is passed with spaces on both sides, and both boolean
                // arguments are true, so a forward list and an auto-responder should both be
                // written.
                SmarterMailXmlWriter.WriteUserConfigXml(t.Path, "bob", "pw", "Bob", "Smith", "user", true, " fwd@x.com ", true, "Away", "Back soon", 100);
                XmlDocument doc = new XmlDocument();
                doc.Load(t["userConfig.xml"]);
                // The stored password is Base64 over Encoding.Default bytes, so the expected value
                // is rebuilt the same way here rather than written as a literal.
                Assert.Equal(Convert.ToBase64String(Encoding.Default.GetBytes("pw")), doc.SelectSingleNode("//importPassword").InnerText);
                Assert.Equal("fwd@x.com", doc.SelectSingleNode("//ForwardList/address").InnerText);
                Assert.Equal("Away", doc.SelectSingleNode("//AutoResponders/subject").InnerText);
                Assert.Equal("true", doc.SelectSingleNode("//deleteMailOnForward").InnerText);
                Assert.Equal("true", doc.SelectSingleNode("//useAutoResponse").InnerText);
            }
        }

        [Fact]
        public void UserConfigWithoutForwardAndBlankAutoReplyForcedOff()
        {
            using (TempFolder t = new TempFolder())
            {
                // The auto-reply flag is true here, but the subject is only a space and the body
                // is empty; the writer treats that as no auto-reply at all.
                SmarterMailXmlWriter.WriteUserConfigXml(t.Path, "bob", "pw", "Bob", "", "user", false, "", true, " ", "", 0);
                XmlDocument doc = new XmlDocument();
                doc.Load(t["userConfig.xml"]);
                // With the forward flag false, the writer leaves the ForwardList element out
                // entirely rather than writing an empty one.
                Assert.Null(doc.SelectSingleNode("//ForwardList"));
                Assert.Null(doc.SelectSingleNode("//AutoResponders"));
                // The flag is written as false even though true was passed, because the reply text
                // is blank.
                Assert.Equal("false", doc.SelectSingleNode("//useAutoResponse").InnerText);
            }
        }
    }

    public class AddressListWriterTests
    {
        [Fact]
        public void AccountListHeaderOnceAndEmptyFileWellFormed()
        {
            using (TempFolder t = new TempFolder())
            {
                AccountListXmlWriter w = new AccountListXmlWriter(t["a"]);
                w.Open();
                // A second Open must not write a second header; the count of two Address nodes
                // below would break if the root were opened twice.
                w.Open();
                w.AddUser("bob");
                w.AddAlias("sales");
                w.Close();
                XmlDocument doc = new XmlDocument();
                doc.Load(Path.Combine(t["a"], "accountList.xml"));
                Assert.Equal(2, doc.SelectNodes("/AddressesDataSet/Address").Count);
                // Users and aliases share one Address element type and are told apart by the type
                // attribute.
                Assert.Equal("alias", doc.SelectSingleNode("//Address[@name='sales']/@type").Value);

                // a longer file from an earlier run leaves nothing behind
                Directory.CreateDirectory(t["b"]);
                File.Copy(Path.Combine(t["a"], "accountList.xml"), Path.Combine(t["b"], "accountList.xml"));
                AccountListXmlWriter empty = new AccountListXmlWriter(t["b"]);
                // Close without any Open or Add still writes a complete, empty document, and it
                // replaces the longer copied file fully instead of overwriting only its start.
                empty.Close();
                doc.Load(Path.Combine(t["b"], "accountList.xml"));
                // Leftover bytes from the longer copy would either break the Load or add child
                // nodes, so an empty child list proves the old content is gone.
                Assert.Empty(doc.DocumentElement.ChildNodes);
            }
        }

        [Fact]
        public void AliasListHeaderOnceAndEmptyFileWellFormed()
        {
            using (TempFolder t = new TempFolder())
            {
                AliasListXmlWriter w = new AliasListXmlWriter(t["a"]);
                w.Open();
                w.AddAddress("x@y.com");
                w.AddAddress("z@y.com");
                w.Close();
                string text = File.ReadAllText(Path.Combine(t["a"], "aliasList.xml"));
                // IndexOf and LastIndexOf agree only when the root start tag appears exactly once.
                Assert.Equal(text.IndexOf("<AliasDataSet"), text.LastIndexOf("<AliasDataSet"));
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(text);
                Assert.Equal(2, doc.DocumentElement.ChildNodes.Count);

                Directory.CreateDirectory(t["b"]);
                File.WriteAllText(Path.Combine(t["b"], "aliasList.xml"), text);
                AliasListXmlWriter empty = new AliasListXmlWriter(t["b"]);
                empty.Close();
                doc.Load(Path.Combine(t["b"], "aliasList.xml"));
                Assert.Empty(doc.DocumentElement.ChildNodes);
            }
        }
    }

    public class DomainListTests
    {
        [Fact]
        public void WriterKeepsEntriesAppendsAndRewritesChangedDomain()
        {
            using (TempFolder t = new TempFolder())
            {
                string file = t["domainList.xml"];
                File.WriteAllText(file, "<?xml version=\"1.0\"?>\n<DomainList>\n<Domain name=\"old.com\" directory=\"d\\old.com\" />\n</DomainList>");
                // The constructor reads the existing file, so old.com is kept; the second argument
                // is false here and true in the thread test, where no file exists beforehand.
                DomainListXmlWriter w = new DomainListXmlWriter(file, false);
                // The name is passed as New.com but the lookup below finds new.com, so names are
                // stored lower-cased.
                w.AddDomain("New.com", "d\\new.com");
                w.AddDomainAlias("alias.com", "new.com");
                // After every add the whole file is written back, ending right at the closing root
                // tag with nothing after it.
                Assert.EndsWith("</DomainList>", File.ReadAllText(file));

                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                Assert.Equal("d\\old.com", doc.SelectSingleNode("//Domain[@name='old.com']/@directory").Value);
                Assert.Equal("d\\new.com", doc.SelectSingleNode("//Domain[@name='new.com']/@directory").Value);
                Assert.NotNull(doc.SelectSingleNode("//DomainAlias[@name='alias.com']"));

                // Adding a name that is already listed replaces its directory instead of adding a
                // second entry.
                w.AddDomain("old.com", "e\\old.com");
                doc.Load(file);
                Assert.Equal(1, doc.SelectNodes("//Domain[@name='old.com']").Count);
                Assert.Equal("e\\old.com", doc.SelectSingleNode("//Domain[@name='old.com']/@directory").Value);
                // Three children remain: old.com, new.com and the alias; a duplicate old.com would
                // make it four.
                Assert.Equal(3, doc.DocumentElement.ChildNodes.Count);
            }
        }

        [Fact]
        public void WriterLeavesABrokenFileAsItIs()
        {
            using (TempFolder t = new TempFolder())
            {
                string file = t["domainList.xml"];
                string broken = "<DomainList>\n<Domain name=\"a.com\" directory=\"a\" />\n<Domain name=\"b.com\" directory=\"b\" </DomainList>";
                File.WriteAllText(file, broken);
                // The constructor throws XmlException on a malformed file before writing anything,
                // so the broken content stays as it was.
                Assert.Throws<XmlException>(() => new DomainListXmlWriter(file, false));
                Assert.Equal(broken, File.ReadAllText(file));
            }
        }

        [Fact]
        public void WriterTakesDomainsFromTwoThreads()
        {
            using (TempFolder t = new TempFolder())
            {
                // Passing true with a file that does not exist yet gives an empty list to start
                // from.
                DomainListXmlWriter w = new DomainListXmlWriter(t["domainList.xml"], true);
                for (int i = 0; i < 200; i++)
                    w.AddDomain("old" + i + ".com", "o");
                Exception thrown = null;
                // Exceptions on the second thread would not fail the test by themselves, so they
                // are caught into thrown and checked after the loop.
                Thread changer = new Thread(() => { try { for (int i = 0; i < 200; i++) w.AddDomain("old0.com", "s" + i); } catch (Exception ex) { thrown = ex; } });
                changer.Start();
                // new domains are added for as long as the other thread changes one
                int added = 0;
                while (changer.IsAlive)
                    w.AddDomain("d" + added++ + ".com", "d");
                Assert.Null(thrown);
                XmlDocument doc = new XmlDocument();
                doc.Load(t["domainList.xml"]);
                Assert.Equal(200 + added, doc.SelectNodes("//Domain").Count);
                // The changer thread writes s0 to s199 in order, so its last call must be the one
                // that sticks, whatever the main thread added in between.
                Assert.Equal("s199", doc.SelectSingleNode("//Domain[@name='old0.com']/@directory").Value);
            }
        }

        [Fact]
        public void HelperLoadsPlainAndPrefixedEntriesAndSkipsThoseWithoutDirectory()
        {
            using (TempFolder t = new TempFolder())
            {
                // b.com uses namespace-prefixed attributes and c.com has no directory attribute;
                // only the first two should be loaded.
                File.WriteAllText(t["domainList.xml"], "<DomainList xmlns:d2p1=\"urn:x\">" +
                    "<Domain name=\"a.com\" directory=\"a\" />" +
                    "<Domain d2p1:name=\"b.com\" d2p1:directory=\"b\" />" +
                    "<Domain name=\"c.com\" /></DomainList>");
                // Entries are returned in file order, and c.com is dropped because it has no
                // directory.
                Assert.Equal(new[] { "a.com", "b.com" }, DomainListHelper.LoadDomains(t["domainList.xml"]));
                // DomainsArr is static and holds the same list after LoadDomains, so tests that
                // use it share that state.
                Assert.Equal(new[] { "a.com", "b.com" }, DomainListHelper.DomainsArr);
            }
        }
    }

    public class GroupFileTests
    {
        /// <summary>
        /// Slot n of a block starts at blockOffset + n * 12; its first four bytes are the message
        /// uid.
        /// </summary>
        private static uint SlotUid(BinaryReader br, long blockOffset, int slot)
        {
            br.BaseStream.Seek(blockOffset + slot * 12, SeekOrigin.Begin);
            return br.ReadUInt32();
        }

        private static long SlotOffset(BinaryReader br, long blockOffset, int slot)
        {
            br.BaseStream.Seek(blockOffset + slot * 12 + 4, SeekOrigin.Begin);
            return br.ReadInt64();
        }

        [Fact]
        public void AddWritesHeaderSlotsWithMessageOffsets()
        {
            using (TempFolder t = new TempFolder())
            {
                File.WriteAllText(t["m1.eml"], "Subject: one\r\n\r\nbody one\r\n");
                File.WriteAllText(t["m2.eml"], "Subject: two\r\n\r\nbody two\r\n");
                DateTime day = new DateTime(2024, 3, 5);
                // The group file is named after the day, year_month_day without zero padding, so 5
                // March 2024 becomes 2024_3_5.grp.
                GroupFileWriter w = new MailboxGroupFileManager().GetGroupFileWriter(t.Path, day, null);
                w.Add(t["m1.eml"], 7, false);
                w.Add(t["m2.eml"], 9, false);

                string grp = t["2024_3_5.grp"];
                using (BinaryReader br = new BinaryReader(File.OpenRead(grp)))
                {
                    Assert.Equal(7u, SlotUid(br, 0, 0));
                    // The first message starts right after the slot table and the next-block link:
                    // 100 * 12 + 8 = 1208.
                    Assert.Equal(1208L, SlotOffset(br, 0, 0));
                    Assert.Equal(9u, SlotUid(br, 0, 1));
                    // Messages are written back to back, so the second starts where the first
                    // ends, at 1208 plus the length of m1.eml.
                    Assert.Equal(1208L + new FileInfo(t["m1.eml"]).Length, SlotOffset(br, 0, 1));
                }
                Assert.EndsWith("body one\r\nSubject: two\r\n\r\nbody two\r\n", File.ReadAllText(grp));

                // a new writer for the same day goes on after the slots already written
                long end = new FileInfo(grp).Length;
                // A fresh writer for the same day, not the one from the manager, reads the
                // existing slots and takes slot 2 instead of starting over at slot 0.
                new GroupFileWriter(t.Path, day, null).Add(t["m1.eml"], 11, false);
                using (BinaryReader br = new BinaryReader(File.OpenRead(grp)))
                {
                    Assert.Equal(7u, SlotUid(br, 0, 0));
                    Assert.Equal(1208L, SlotOffset(br, 0, 0));
                    Assert.Equal(11u, SlotUid(br, 0, 2));
                    // The new message is appended at the old end of the file, so its offset equals
                    // the length measured just before.
                    Assert.Equal(end, SlotOffset(br, 0, 2));
                    // Only one block exists, so the next-block link at byte 1200 still holds zero.
                    br.BaseStream.Seek(1200, SeekOrigin.Begin);
                    Assert.Equal(0L, br.ReadInt64());
                }
            }
        }

        [Fact]
        public void ManagerHandsOutOneWriterPerDay()
        {
            MailboxGroupFileManager m = new MailboxGroupFileManager();
            // Writers are keyed by calendar day only: the same day at 08:00 and 20:00 gives the
            // same instance even with different folders.
            Assert.Same(m.GetGroupFileWriter("a", new DateTime(2024, 1, 1, 8, 0, 0), null), m.GetGroupFileWriter("b", new DateTime(2024, 1, 1, 20, 0, 0), null));
            // Different days give different writers even for the same folder.
            Assert.NotSame(m.GetGroupFileWriter("a", new DateTime(2024, 1, 1), null), m.GetGroupFileWriter("a", new DateTime(2024, 1, 2), null));
        }

        [Fact]
        public void NewBlockIsChainedAfterHundredMessages()
        {
            using (TempFolder t = new TempFolder())
            {
                File.WriteAllText(t["m.eml"], "Subject: x\r\n\r\nbody\r\n");
                GroupFileWriter w = new GroupFileWriter(t.Path, new DateTime(2024, 1, 1), null);
                // 101 messages fill slots 0 to 99 of the first block and force a second block for
                // uid 101.
                for (uint uid = 1; uid <= 101; uid++)
                    w.Add(t["m.eml"], uid, false);

                using (BinaryReader br = new BinaryReader(File.OpenRead(t["2024_1_1.grp"])))
                {
                    long msgLength = new FileInfo(t["m.eml"]).Length;
                    // The second block starts right after the 100th message: 1208 + 100 *
                    // msgLength.
                    long secondBlock = 1208 + 100 * msgLength;
                    br.BaseStream.Seek(1200, SeekOrigin.Begin);
                    Assert.Equal(secondBlock, br.ReadInt64());
                    Assert.Equal(100u, SlotUid(br, 0, 99));
                    Assert.Equal(101u, SlotUid(br, secondBlock, 0));
                    // Inside the new block the layout repeats, so its first message sits 1208
                    // bytes after the block's own start.
                    Assert.Equal(secondBlock + 1208, SlotOffset(br, secondBlock, 0));
                }
            }
        }

        [Fact]
        public void AddWithHeaderTextReplacesTheMessageHeader()
        {
            using (TempFolder t = new TempFolder())
            {
                File.WriteAllText(t["m.eml"], "Subject: old\r\nX-Old: 1\r\n\r\nthe body\r\n");
                GroupFileWriter w = new GroupFileWriter(t.Path, new DateTime(2024, 1, 1), null);
                string header = "Subject: new\r\n";
                // The header is passed by ref; everything in the .eml file before the blank line
                // is replaced by this text, and the body is kept.
                w.Add(t["m.eml"], 1, false, ref header);

                string text = File.ReadAllText(t["2024_1_1.grp"]).Substring(1208);
                // The old Subject and X-Old lines are gone; the new header is followed by the
                // original blank line and body.
                Assert.Equal("Subject: new\r\n\r\nthe body\r\n", text);
            }
        }

        [Fact]
        public void AddFromIMailMBoxStopsAtTheNextSeparator()
        {
            using (TempFolder t = new TempFolder())
            {
                GroupFileWriter w = new GroupFileWriter(t.Path, new DateTime(2024, 1, 1), null);
                // The stream holds two mbox messages separated by a line starting with From; each
                // AddFromIMailMBox call reads one message from the shared reader.
                using (StreamReader sr = new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes("Subject: a\r\n\r\nbody a\r\nFrom <b@x.com> Mon\r\nSubject: b\r\n"))))
                {
                    int size = w.AddFromIMailMBox(sr, 1, "Return-Path: <a@x.com>");
                    // The returned size is the three line lengths plus 8, which matches four
                    // two-character line ends: after the Return-Path line, the subject, the blank
                    // line and the body.
                    Assert.Equal(("Return-Path: <a@x.com>" + "Subject: a" + "body a").Length + 8, size);
                    // The reader now stands after the From separator line, so the second call
                    // starts at Subject: b.
                    w.AddFromIMailMBox(sr, 2, "Return-Path: <b@x.com>");
                }

                string text = File.ReadAllText(t["2024_1_1.grp"]).Substring(1208);
                string nl = Environment.NewLine;
                // The separator line is not written, the given Return-Path line opens each
                // message, and lines are ended with Environment.NewLine whatever the source used.
                Assert.Equal("Return-Path: <a@x.com>" + nl + "Subject: a" + nl + nl + "body a" + nl + "Return-Path: <b@x.com>" + nl + "Subject: b" + nl, text);
            }
        }
    }

    public class BinaryConfigTests
    {
        [Fact]
        public void MailboxConfigRoundTrip()
        {
            using (TempFolder t = new TempFolder())
            {
                FolderInfo fi = new FolderInfo { uidValidityValue = 42, lastUid = 9, size = 300 };
                DateTime date = new DateTime(2024, 5, 6, 7, 8, 9);
                // The messages are listed with uid 9 before uid 3, so the read-back order below is
                // checked against this one.
                fi.messages = new[]
                {
                    new MailMessageInfo { uid = 9, size = 200, internalDate = date, flags = new MessageFlags(false, true, false, true, false, false) },
                    new MailMessageInfo { uid = 3, size = 100, internalDate = date },
                };
                MailboxHelper.Serialize(t.Path, fi);

                FolderInfo back = MailboxHelper.Deserialize(t["mailbox.cfg"]);
                Assert.Equal(42u, back.uidValidityValue);
                Assert.Equal(9u, back.lastUid);
                Assert.Equal(300L, back.size);
                // The messages come back ordered by uid, 3 then 9, not in the order they were
                // given.
                Assert.Equal(new uint[] { 3, 9 }, new[] { back.messages[0].uid, back.messages[1].uid });
                Assert.Equal(200, back.messages[1].size);
                Assert.Equal(date, back.messages[1].internalDate);
                // The test expects 10 for the flags built with only the second and fourth
                // arguments true.
                Assert.Equal(10u, back.messages[1].flags.FullValue);
                // The message given no flags reads back with a FullValue of 1.
                Assert.Equal(1u, back.messages[0].flags.FullValue);

                fi.messages[0].internalDate = new DateTime(1500, 1, 1);
                // A year-1500 internal date cannot be written; Serialize throws
                // ArgumentOutOfRangeException.
                Assert.Throws<ArgumentOutOfRangeException>(() => MailboxHelper.Serialize(t.Path, fi));
            }
        }

        [Fact]
        public void RootConfigLayout()
        {
            using (TempFolder t = new TempFolder())
            {
                AccountHelper.Serialize(t.Path, new[] { new MailboxInfo("Inbox", 10), new MailboxInfo("Inbox/Work", 20) }, new[] { "Inbox/Work" });
                using (BinaryReader br = new BinaryReader(File.OpenRead(t["root.cfg"]), Encoding.UTF8))
                {
                    // root.cfg starts with a fixed 64-bit value, then an Int32 count and one
                    // length-prefixed string plus Int64 per mailbox.
                    Assert.Equal(1144920696791929707L, br.ReadInt64());
                    Assert.Equal(2, br.ReadInt32());
                    Assert.Equal("Inbox", br.ReadString());
                    Assert.Equal(10L, br.ReadInt64());
                    // Folder names given with a forward slash are stored with a backslash.
                    Assert.Equal("Inbox\\Work", br.ReadString());
                    Assert.Equal(20L, br.ReadInt64());
                    // A second list follows: its count, then the names from the third argument,
                    // with slashes turned the same way.
                    Assert.Equal(1, br.ReadInt32());
                    Assert.Equal("Inbox\\Work", br.ReadString());
                    // Reaching the stream's end exactly proves nothing is written after the second
                    // list.
                    Assert.Equal(br.BaseStream.Length, br.BaseStream.Position);
                }
                // Serialize does not create the target folder; a missing one makes it throw
                // DirectoryNotFoundException.
                Assert.Throws<DirectoryNotFoundException>(() => AccountHelper.Serialize(t["missing"], new MailboxInfo[0], new string[0]));
            }
        }
    }

    public class MessageLineFeederTests
    {
        private static BinaryReader Reader(string text)
        {
            return new BinaryReader(new MemoryStream(Encoding.ASCII.GetBytes(text)));
        }

        [Fact]
        public void TracksPositionsAndReturnsLastLineWithoutNewline()
        {
            // Lines keep their terminators, and CRLF and lone LF both end a line.
            MessageLineFeeder f = new MessageLineFeeder(Reader("ab\r\ncd\nlast"));
            string line;
            Assert.True(f.ReadLine(out line));
            Assert.Equal("ab\r\n", line);
            // FilePosition counts bytes consumed, terminator included: "ab\r\n" is 4 bytes.
            Assert.Equal(4, f.FilePosition);
            Assert.True(f.ReadLine(out line));
            // The second line "cd\n" adds 3 bytes, 4 + 3 = 7, and LineNumber has counted two
            // lines.
            Assert.Equal(7, f.FilePosition);
            Assert.Equal(2, f.LineNumber);
            Assert.True(f.ReadLine(out line));
            Assert.Equal("last", line);
            Assert.False(f.ReadLine(out line));

            // Seek moves back to a byte offset, and reading starts again from there with the line
            // "cd\n".
            f.Seek(4);
            Assert.True(f.ReadLine(out line));
            Assert.Equal("cd\n", line);
            Assert.Equal(7, f.FilePosition);
        }

        [Fact]
        public void OffsetRangeReadsOnlyThatRange()
        {
            string line;
            // Offsets 3 and 6 bound the bytes "cd\n", so one line is returned and the next read
            // reports the end of the range.
            MessageLineFeeder f = new MessageLineFeeder(Reader("ab\ncd\nef\n"), 3, 6);
            Assert.True(f.ReadLine(out line));
            Assert.Equal("cd\n", line);
            Assert.Equal(6, f.FilePosition);
            Assert.False(f.ReadLine(out line));
        }
    }
}
