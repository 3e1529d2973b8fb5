/*
 * Reads one mail domain's settings from the Windows registry, the domain's data folders and
 * optional ODBC databases into a Domain object. It then writes that domain out as a new folder
 * tree of XML and text files and registers it in a shared domain-list XML file. GetDomainNames and
 * GetDomain do the reading. TransferDomain_MultiThreaded starts one worker thread per domain; the
 * worker runs TransferDomain, which builds folders for lists, users and aliases and ends by
 * calling AddDomainToDomainListXML and AddDomainAliasToDomainListXML. The single instance returned
 * by Instance() holds the shared state: the log, the running-thread list, the work table keyed by
 * thread name, and the locks that serialize log writes and domain-list rewrites.
 */
using System;
using System.Text;
using System.Net;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.Data.Odbc;
using EvbeDex.Converters.Common;
using System.Management;

namespace ConversionUtilities
{
    /// <summary>
    /// Holds the per-run settings read by the transfer code, such as testMode and includeRootUser,
    /// and the locks that coordinate worker threads. Callers reach it only through Instance, so
    /// every thread sees the same fields.
    /// </summary>
    public class Utility : ILogger
    {
        #region singleton
        /// <summary>
        /// Stays null until the first call to Instance creates the object.
        /// </summary>
        private static Utility _instance = null;
        private static readonly object _instanceLock = new object();
        private Utility() { }
        /// <summary>
        /// The constructor is private, so this is the only way to get an instance, and every caller
        /// shares its log buffer, thread list and locks.
        /// </summary>
        public static Utility Instance()
        {
            // Double-checked locking. The unlocked null test skips the lock once the instance
            // exists. The second test inside the lock stops two threads that both saw null from
            // each creating an object.
            if (_instance == null)
                lock (_instanceLock)
                    if (_instance == null)
                        _instance = new Utility();
            return _instance;
        }
        #endregion
        /// <summary>
        /// Raised by TransferThread after each domain. Handlers run on that worker thread, not on
        /// the thread that queued the transfer.
        /// </summary>
        public event DomainFinishEventHandler DomainFinish;
        /// <summary>
        /// Log opens this path on every call, so a new value takes effect with the next entry.
        /// </summary>
        public string LogFilePath = @"c:\temp\MailConvLog.txt";
        /// <summary>
        /// Serializes Log, so entries from parallel transfer threads are not interleaved in the
        /// file or in sbLog.
        /// </summary>
        public object LogLocker = new object();
        /// <summary>
        /// Post-incremented by TransferDomain_MultiThreaded to give each worker thread a distinct
        /// name, and that name is its key into ThreadInfo.
        /// </summary>
        public int NextThreadID;
        /// <summary>
        /// Upper bound on entries in ThreadPool. TransferDomain_MultiThreaded waits while the count
        /// is at or above it.
        /// </summary>
        public int MaxThreads = 6;
        /// <summary>
        /// The running worker threads, not the framework thread pool. A thread is added before it
        /// starts and removes itself when TransferThread ends.
        /// </summary>
        public ArrayList ThreadPool = new ArrayList();
        public object ThreadPoolLockObj = new object();
        /// <summary>
        /// Maps a worker thread's name to the DomainTransferInfo it must process. TransferThread
        /// reads its own entry through Thread.CurrentThread.Name.
        /// </summary>
        public Hashtable ThreadInfo = new Hashtable();
        /// <summary>
        /// When true, TransferDomain returns at once and writes nothing. TransferThread still logs
        /// the domain as finished and raises DomainFinish.
        /// </summary>
        public bool testMode = false;
        public string DestinationIP = "";

        public object DomainListXmlLocker = new object();
        public object DomainListFileLockObj = new object();
        public bool showContentFilteringMenu = true;
        public bool showDomainAliasMenu = true;
        public bool showListMenu = true;
        public bool showSpamMenu = true;
        public bool showStatMenu = true;
        public bool includeRootUser = true;
        public int altSMTPPort;
        /// <summary>
        /// In-memory copy of every logged entry, kept alongside the log file.
        /// </summary>
        public StringBuilder sbLog = new StringBuilder();

        #region Logging
        /// <summary>
        /// Passes text from callers that use this object as a logger on to Log.
        /// </summary>
        public void LoggingCallback(string text)
        {
            Log(text);
        }
        public void Log(string text)
        {
            // Two CRLF pairs per entry leave a blank line between entries in the file.
            text = text + "\r\n\r\n";
            lock (LogLocker)
            {
                StreamWriter sw = null;
                try
                {
                    // The text reaches sbLog before the file is opened. If the file cannot be
                    // opened, the entry stays in memory and the exception goes to the caller.
                    sbLog.Append(text);
                    sw = new StreamWriter(LogFilePath, true);
                    sw.Write(text);
                }
                finally
                {
                    // The writer is closed even when Write throws, which releases the file for the
                    // next entry.
                    if (sw != null)
                        sw.Close();
                }
            }
        }
        public void LogDomainFailure(string domainName, Exception ex)
        {
            // The exception's full ToString text, with its stack trace, follows the domain name on
            // a tab-indented line.
            Log(string.Format("DOMAIN FAILED: {0}\r\n\t{1}\r\n\r\n", domainName, ex.ToString()));
        }
        public void LogUser(string userName, string domainName, Exception ex)
        {
            Log(string.Format("{0}@{1} -  FAILED USER\r\n\t{2}\r\n\r\n", userName, domainName, ex.ToString()));
        }
        public void LogMailBox(string userName, string domainName, string folderName, Exception ex)
        {
            // Placeholder {3} takes folderName and {2} takes the exception text, so the folder
            // name shows on the first line even though it is the last argument.
            Log(string.Format("{0}@{1} -  FAILED FOLDER: {3}\r\n\t{2}\r\n\r\n", userName, domainName, (ex.ToString() + "\r\n" + ex.ToString()), folderName));
        }
        #endregion
        /// <summary>
        /// Returns a filled VersionInfo only when the server's registry key exists and the version
        /// string equals the accepted one. Otherwise it returns the default VersionInfo from the
        /// parameterless constructor.
        /// </summary>
        public VersionInfo GetMailVersionInfo()
        {

            bool blIsValid = false;
            string mailServer = "";
            string ver = "";
            if (CheckForImail())
            {
                mailServer = "Imail";
                ver = this.GetImailVersion();
                // GetImailVersion returns a constant, so in this code the test passes whenever
                // CheckForImail returns true.
                if (ver == "7.13")
                    blIsValid = true;
            }
            if (blIsValid)
                return new VersionInfo(mailServer, ver);
            else
                return new VersionInfo();
        }

        /// <summary>
        /// Detects the installation only by whether the registry key under HKEY_LOCAL_MACHINE can
        /// be opened. No values are read.
        /// </summary>
        public bool CheckForImail()
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\Ipswitch\IMail");
            if (rk == null)
                return false;

            return true;
        }

        /// <summary>
        /// Returns a constant string and reads nothing. GetVersion is the method that reads the
        /// Version value from the registry.
        /// </summary>
        public string GetImailVersion()
        {
            return "7.13";
        }


		public void StopIMailService(string serverName)
		{
			// Empty strings make the other overload skip credentials, so WMI connects as the
			// current user.
			StopIMailService(serverName, string.Empty, string.Empty);
		}

		public void StopIMailService(string serverName, string adminUserName, string adminPassword)
		{
			// WMI path to the CIMV2 namespace on the target machine, in the form
			// \\serverName\root\cimv2.
			string scopePath = @"\\" + serverName + @"\root\cimv2";
			ManagementScope ms = new ManagementScope(scopePath);
			// Credentials are set only for a non-blank user name. With impersonation on, the
			// remote calls run under that account.
			if (adminUserName.Trim().Length > 0)
			{
				ms.Options.Impersonation = ImpersonationLevel.Impersonate;
				ms.Options.Username = adminUserName;
				ms.Options.Password = adminPassword;
			}

			// Selects the services to stop by exact service name. A name that does not exist on
			// the machine simply yields no row.
			var wqlQuery = "select name from win32_service where name='smtpd32' or name='pop3d32' or name='pserve' or name='whoisd32' or name='fingrd32' or name='syslogd' or name='iwebmsg' or name='imap4d32' or name='ildap' or name='imonitor' or name='iwebcal'";

			ObjectQuery query = new ObjectQuery(wqlQuery);
			ManagementObjectSearcher searcher = new ManagementObjectSearcher(ms, query);

			foreach (ManagementObject service in searcher.Get())
			{
				// Calls the Win32_Service StopService method on each match. Its return code is not
				// examined, so a service that refuses to stop raises nothing here.
				service.InvokeMethod("StopService", new object[] { });
			}
			searcher.Dispose();
		}




        /// <summary>
        /// Accepts text made of exactly four dot-separated integers, each from 0 to 255, with the
        /// same rule as VerifyIP. A part of 256, or a string with three parts, gives false.
        /// </summary>
        public bool IsValidIP(string ip)
        {
            string[] parts = ip.Split('.');
            if (parts.Length != 4)
                return false;
            foreach (string pt in parts)
            {

                int num = -1;
                try
                {
                    // Convert.ToInt32 throws on empty or non-numeric parts, such as the empty part
                    // in a double dot, and the catch turns that into false. It does allow
                    // surrounding spaces and a sign, so "-0" is accepted.
                    num = Convert.ToInt32(pt);
                }
                catch
                {
                    return false;
                }

                if (num < 0 || num > 255)
                    return false;
            }
            return true;
        }

        public long GetDirectorySize(string dirPath)
        {
            // Counts only files directly in dirPath; subfolders are left out.
            return GetDirectorySize(dirPath, false);
        }

        /// <summary>
        /// Adds up file lengths in bytes. With recursive set, each subfolder's total is added by a
        /// recursive call. A missing directory makes GetFiles throw DirectoryNotFoundException.
        /// </summary>
        public long GetDirectorySize(string dirPath, bool recursive)
        {
            DirectoryInfo di = new DirectoryInfo(dirPath);
            long output = 0;
            foreach (FileInfo file in di.GetFiles())
                output += file.Length;

            if (recursive)
                foreach (DirectoryInfo dir in di.GetDirectories())
                    output += GetDirectorySize(dir.FullName, true);

            return output;
        }

        /// <summary>
        /// Builds the per-folder metadata file from a source mailbox data file and serializes it to
        /// ConfigFilePath. The UID validity comes from folder.uid and the last UID from the highest
        /// UID among the folder's messages.
        /// </summary>
        public void MakeMailboxFolderConfigFile(string ConfigFilePath, MailboxDataFile folder, long folderSize)
        {
            FolderInfo fi = new FolderInfo();
            fi.lastUid = folder.GetHighestUID();

            ArrayList messageList = new ArrayList();
            foreach (ImailMessageFlags flags in folder.Messages)
            {
                MailMessageInfo mmi = new MailMessageInfo();
                // Only the read, replied-or-forwarded and deleted states carry over. The other
                // three MessageFlags arguments are always false.
                mmi.flags = new MessageFlags(flags.read, flags.repliedorforwarded, false, flags.deleted, false, false);

                mmi.internalDate = flags.date;
                mmi.size = flags.size;
                mmi.uid = flags.uid;

                messageList.Add(mmi);
            }

            // The ArrayList is turned into a typed array for the serializer. A folder with no
            // messages gives an empty array.
            fi.messages = (MailMessageInfo[])messageList.ToArray(typeof(MailMessageInfo));
            fi.noSelect = false;
            fi.size = folderSize;
            fi.uidValidityValue = folder.uid;

            MailboxHelper.Serialize(ConfigFilePath, fi);
        }

        /// <summary>
        /// Writes the account root file that lists mailbox folders. The names array runs parallel
        /// to the MailboxInfo array, index for index. TransferDomain passes an empty array for each
        /// mailing list folder.
        /// </summary>
        public void MakeMailboxRootConfigFile(string UserPath, SmarterMailMailboxInfo[] mailboxinfos)
        {

            MailboxInfo[] mailboxinfoarray = new MailboxInfo[mailboxinfos.Length];
            string[] stringarray = new string[mailboxinfos.Length];
            for (int i = 0; i < mailboxinfos.Length; i++)
            {
                mailboxinfoarray[i] = new MailboxInfo(mailboxinfos[i].name, mailboxinfos[i].size);
                stringarray[i] = mailboxinfoarray[i].name;
            }

            AccountHelper.Serialize(UserPath, mailboxinfoarray, stringarray);
        }

        /// <summary>
        /// Returns the name attribute of each line that, once trimmed, starts with "&lt;domain " in
        /// any case. For the line &lt;Domain name="d.example" directory="x" /&gt; the result is
        /// d.example.
        /// </summary>
        public string[] GetDomainNamesFromXml(String fullFilePath)
        {

            StreamReader sr = new StreamReader(GetReadStream(fullFilePath));
            ArrayList all = new ArrayList();
            while (sr.Peek() != -1)
            {

                string line = sr.ReadLine().Trim();
                string mline = line.ToLower();
                if (mline.StartsWith("<domain "))
                {

                    // Positions are found in the lowercased copy but applied to the original line,
                    // so the name keeps its original case. This relies on lowercasing not changing
                    // the string's length.
                    int start = mline.IndexOf("name");
                    // start moves to the first character after the first quote following "name",
                    // and end moves to the next quote.
                    start = mline.IndexOf('"', start) + 1;
                    int end = mline.IndexOf('"', start);
                    string domainname = line.Substring(start, end - start).Trim();
                    all.Add(domainname);
                }
            }
            sr.Close();
            return (string[])all.ToArray(typeof(string));
        }

        /// <summary>
        /// Deletes depth first: each subfolder is emptied and removed by recursion, then this
        /// folder's files, then the folder itself. The order matters because DirectoryInfo.Delete
        /// without recursion fails on a folder that is not empty.
        /// </summary>
        public void DeleteRecursiveDirs(DirectoryInfo di)
        {
            foreach (DirectoryInfo subdir in di.GetDirectories())
                DeleteRecursiveDirs(subdir);

            foreach (FileInfo file in di.GetFiles())
                file.Delete();

            di.Delete();
        }

        /// <summary>
        /// Queues one domain transfer on a new thread and blocks the caller while MaxThreads
        /// workers are running. The thread finds its work only by its name, so the work item is
        /// stored in ThreadInfo before Start.
        /// </summary>
        public void TransferDomain_MultiThreaded(DomainTransferInfo dti)
        {
            Thread thr = new System.Threading.Thread(new ThreadStart(TransferThread));
            // Post-increment: the first thread of a new instance is named "0", the next "1", and
            // so on.
            thr.Name = (NextThreadID++).ToString();
            ThreadInfo[thr.Name] = dti;

            // Polls every 20 ms. A slot frees up when a worker's TransferThread removes itself
            // from ThreadPool in its finally block.
            while (ThreadPool.Count >= MaxThreads)
            {
                Thread.Sleep(20);
            }
            lock (ThreadPoolLockObj)
            {
                // The thread joins the pool before it starts, so it is counted from the moment it
                // can run.
                ThreadPool.Add(thr);
            }

            thr.Start();
        }
        /// <summary>
        /// Entry point of each worker thread. It looks up its work by its own name, runs
        /// TransferDomain, and logs either success or a domain failure. It always leaves
        /// ThreadPool, so a caller waiting for a slot can start another thread.
        /// </summary>
        public void TransferThread()
        {
            DomainTransferInfo info = null;
            try
            {
                // A missing entry gives null. TransferDomain then throws, the inner catch throws
                // again on info.Domain, and the outer catch logs it; because info stays null,
                // DomainFinish is not raised.
                info = (DomainTransferInfo)ThreadInfo[Thread.CurrentThread.Name];
                try
                {
                    // Exceptions from TransferDomain are logged as a domain failure, so the thread
                    // never ends with an unhandled exception from the transfer.
                    TransferDomain(info);
                    Log("Domain Finished " + info.Domain.Name);
                }
                catch (Exception ex1)
                {
                    LogDomainFailure(info.Domain.Name, ex1);
                }
            }
            catch (Exception ex2)
            {
                // Each carriage return becomes a tab followed by that carriage return, so every
                // line of the exception text ends with a tab.
                Log("ERROR GETTING DOMAIN INFO:\r\n\t" + ex2.ToString().Replace("\r", "\t\r"));
            }
            finally
            {
                lock (ThreadPoolLockObj)
                {
                    // Removing under the same lock that guards adding keeps the ArrayList
                    // consistent between threads.
                    ThreadPool.Remove(Thread.CurrentThread);
                }
                // DomainFinish fires for failed domains as well as finished ones. It is skipped
                // when the transfer info could not be read, and when no handler is attached, as
                // after the wizard's Stop.
                if (info != null && DomainFinish != null)
                {
                    DomainFinish(new DomainFinishEventArgs(info.Domain.Name));
                }
            }
        }

        /// <summary>
        /// Writes one domain's folder tree under info.DestDir, then registers the domain and its
        /// aliases in the domain-list file. Lists, mailboxes and forwards each run in their own try
        /// block, so one failing item is logged and skipped. A failure while writing the domain
        /// config or the account list goes to the caller, and the domain-list file is then left
        /// unchanged.
        /// </summary>
        public void TransferDomain(DomainTransferInfo info)
        {
            if (testMode)
                return;

            string fullDomainListXmlFilePath = info.FullDomainListXmlFilePath;
            string relativeDomainPath = info.RelativeDomainPath;
            Domain d = info.Domain;
            string destDir = info.DestDir;


            string domainFullPath = destDir;
            // An old destination is removed first. Directory.Delete without recursion only
            // succeeds on an empty folder. Otherwise the catch falls back to DeleteRecursiveDirs,
            // and if that also fails the error is logged and the new tree is created over whatever
            // remains.
            if (Directory.Exists(domainFullPath))
            {
                try
                {
                    Directory.Delete(domainFullPath);
                }
                catch
                {
                    try
                    {
                        DeleteRecursiveDirs(new DirectoryInfo(domainFullPath));
                    }
                    catch (Exception ex)
                    {
                        Log("Failed recursive dir deletion: " + d.Name + "\r\n" + ex.ToString());
                    }
                }

            }

            // CreateDirectory does nothing for folders that already exist, so the steps below also
            // work over a partly deleted tree.
            Directory.CreateDirectory(domainFullPath);

            Directory.CreateDirectory(Path.Combine(domainFullPath, "Users"));

            Directory.CreateDirectory(Path.Combine(domainFullPath, "Stats"));

            // The Lists folder is made only when the domain has lists. Each list's CreateDirectory
            // would create it anyway as part of the longer path.
            if (d.MailLists.Count > 0)
            {
                Directory.CreateDirectory(Path.Combine(domainFullPath, "Lists"));
            }

            // Collects the names of mailboxes flagged as host administrators, in mailbox order.
            // Only the first name is used, for the domain config.
            ArrayList listOfAdministrators = new ArrayList();
            foreach (MailList ml in d.MailLists)
            {
                try
                {
                    string listFullPath = Path.Combine(domainFullPath, @"Lists\" + ml.name);
                    Directory.CreateDirectory(listFullPath);
                    Directory.CreateDirectory(listFullPath + @"\Digest");
                    Directory.CreateDirectory(listFullPath + @"\Inbox");
                    Directory.CreateDirectory(listFullPath + @"\Send");
                    // Each optional text file is written only when its text is non-null and
                    // non-empty. An absent file therefore means no text, never empty text.
                    if (ml.digestOptions.footerText != null && ml.digestOptions.footerText.Length > 0)
                        IOHelper.WriteTextFile(listFullPath + @"\digestFooter.txt", ml.digestOptions.footerText);

                    if (ml.digestOptions.headerText != null && ml.digestOptions.headerText.Length > 0)
                        IOHelper.WriteTextFile(listFullPath + @"\digestHeader.txt", ml.digestOptions.headerText);

                    if (ml.digestOptions.separatorText != null && ml.digestOptions.separatorText.Length > 0)
                        IOHelper.WriteTextFile(listFullPath + @"\digestSeparator.txt", ml.digestOptions.separatorText);

                    if (ml.footerText != null && ml.footerText.Length > 0)
                        IOHelper.WriteTextFile(listFullPath + @"\footer.txt", ml.footerText);

                    if (ml.headerText != null && ml.headerText.Length > 0)
                        IOHelper.WriteTextFile(listFullPath + @"\header.txt", ml.headerText);

                    if (ml.helpFileText != null && ml.helpFileText.Length > 0)
                        IOHelper.WriteTextFile(listFullPath + @"\helpResponse.txt", ml.helpFileText);

                    if (ml.subscribeFileText != null && ml.subscribeFileText.Length > 0)
                        IOHelper.WriteTextFile(listFullPath + @"\subscribeResponse.txt", ml.subscribeFileText);


                    // A list folder gets an account root file that lists no mailboxes.
                    MakeMailboxRootConfigFile(listFullPath, new SmarterMailMailboxInfo[0]);


                    try
                    {
                        // A failure writing list.xml is logged on its own and does not stop the
                        // subscriber files below.
                        StreamWriter outFile = new StreamWriter(GetWriteStream(listFullPath + @"\list.xml"));
                        outFile.Write(FileStringMaker.CreateList_xml_Text(ml));
                        outFile.Close();
                    }
                    catch (Exception ex)
                    {
                        Log("Failed to write list: " + ml.name + "\r\n" + ex.ToString());
                    }

                    {
                        // Subscribers are read from users.lst in the source list folder.
                        // GetEmailAddresses lowercases and deduplicates them, and they are written
                        // one per line.
                        string subscribersPath = Path.Combine(ml.topDir, @"users.lst");
                        if (File.Exists(subscribersPath))
                        {
                            StreamWriter subscribers = new StreamWriter(GetWriteStream(listFullPath + @"\subscribers.txt"));
                            foreach (string sub in GetEmailAddresses(subscribersPath))
                            {
                                subscribers.WriteLine(sub);
                            }
                            subscribers.Close();
                        }

                        // Digest subscribers come from Digest.lst in the same way. Either source
                        // file may be absent, and then its output file is not created.
                        string digestSubscribersPath = Path.Combine(ml.topDir, "Digest.lst");
                        if (File.Exists(digestSubscribersPath))
                        {

                            StreamWriter digestSubscribers = new StreamWriter(GetWriteStream(listFullPath + @"\digestSubscribers.txt"));
                            foreach (string sub in GetEmailAddresses(digestSubscribersPath))
                            {
                                digestSubscribers.WriteLine(sub);
                            }
                            digestSubscribers.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure for a list, such as a folder that cannot be created, skips
                    // the rest of that list only.
                    Log("Failed list: " + ml.name + " for domain " + d.Name + "\r\n" + ex.ToString());
                }

            }



            // Each mailbox gets Users\name\Mail\Inbox, a stats folder, its copied messages and
            // root file, then userConfig.xml and addressBook.xml. A failure at any point is logged
            // for that user and the loop moves on, leaving whatever was already written.
            foreach (Mailbox mb in d.Mailboxes)
            {

                try
                {

                    // The admin name is recorded before anything can fail, so a mailbox whose
                    // files fail to write still counts as an administrator.
                    if (mb.IsHostAdmin)
                        listOfAdministrators.Add(mb.Name);


                    string path = Path.Combine(domainFullPath, @"Users\" + mb.Name);
                    Directory.CreateDirectory(path);
                    Directory.CreateDirectory(path + @"\Mail\Inbox");
                    // On a case-insensitive file system, "stats" resolves to the Stats folder
                    // created above.
                    Directory.CreateDirectory(Path.Combine(domainFullPath, @"stats\" + mb.Name));
                    ArrayList accountdata = new ArrayList();
                    // The root config file is written only for mailboxes that have folders. A
                    // mailbox without folders gets just its Inbox folder and the two XML files.
                    if (mb.Folders != null && mb.Folders.Length > 0)
                    {
                        foreach (MailboxFolder folder in mb.Folders)
                        {
                            try
                            {
                                // accountdata is filled through this call, and the entries it
                                // holds become the folder list in the root file. A folder that
                                // throws is logged, and the next folder is tried.
                                folder.CopyMessages(path, accountdata);
                            }
                            catch (Exception ex)
                            {
                                LogMailBox(mb.Name, d.Name, folder.Name, ex);
                            }
                        }


                        this.MakeMailboxRootConfigFile(path, (SmarterMailMailboxInfo[])accountdata.ToArray(typeof(SmarterMailMailboxInfo)));


                    }

                    // The user config is written whether or not any folders were copied.
                    string fullXmlConfigPath = path + @"\userConfig.xml";
                    Instance().Log(string.Format("Creating user config for: {0}", fullXmlConfigPath));
                    StreamWriter outFile = new StreamWriter(GetWriteStream(fullXmlConfigPath));
                    outFile.Write(FileStringMaker.CreateUserConfig_xml_Text(mb, d.activeDirectory, d.Name));
                    outFile.Close();

                    //--------------------------------------Address Book xml file---------------------------------------------------
                    string fullXMLAddressBookPath = path + @"\addressBook.xml";
                    StreamWriter addressBookOutFile = new StreamWriter(GetWriteStream(fullXMLAddressBookPath));
                    addressBookOutFile.Write(FileStringMaker.CreateAddressBook_xml_Text(mb.Contacts));
                    addressBookOutFile.Close();

                }
                catch (Exception ex)
                {
                    LogUser(mb.Name, d.Name, ex);
                }




            }
            foreach (Forward fwd in d.Forwards)
            {
                try
                {
                    // Each forward becomes Alias\name\aliasList.xml. The finally block closes the
                    // writer even when building the text throws, and the outer catch logs the
                    // forward as a user with an "[alias]" suffix.
                    string aliasPath = domainFullPath + @"\Alias\" + fwd.Name;
                    Directory.CreateDirectory(aliasPath);
                    StreamWriter outFile = null;
                    try
                    {
                        outFile = new StreamWriter(GetWriteStream(aliasPath + @"\aliasList.xml"));
                        outFile.Write(FileStringMaker.CreateForwardList_xml_Text(fwd));
                    }
                    finally
                    {
                        if (outFile != null)
                            outFile.Close();
                    }
                }
                catch (Exception ex)
                {
                    LogUser(fwd.Name + "[alias]", d.Name, ex);
                }

            }

            string adminString = string.Empty;

            // With no host administrator, the domain config receives an empty admin name and the
            // log records the domain.
            if (listOfAdministrators.Count == 0)
                Log(string.Format("NO DOMAIN ADMINS FOR '{0}'", d.Name));
            else
                adminString = listOfAdministrators[0].ToString();


            //create sys config
            StreamWriter sysConfigWriter = null;
            try
            {
                string FallbackForward = "";
                // FallbackForward becomes "nobody" when any forward is named nobody in any case,
                // and stays empty otherwise. The loop does not stop early, but the result is the
                // same.
                foreach (Forward fwd in d.Forwards)
                {
                    if (fwd.Name.ToLower() == "nobody")
                        FallbackForward = "nobody";

                }

                // These two writes have no catch here. An exception ends TransferDomain before the
                // domain-list update.
                sysConfigWriter = new StreamWriter(GetWriteStream(domainFullPath + @"\domainConfig.xml"));
                sysConfigWriter.Write(FileStringMaker.CreateDomainConfig_xml_Text(adminString, FallbackForward, d));
            }
            finally
            {
                if (sysConfigWriter != null)
                    sysConfigWriter.Close();
            }


            //create accountList.xml
            StreamWriter userXmlWriter = null;
            try
            {
                userXmlWriter = new StreamWriter(GetWriteStream(domainFullPath + @"\accountList.xml"));
                // domainFullPath is passed along with the mailboxes, forwards and lists that make
                // up the account list.
                userXmlWriter.Write(FileStringMaker.CreateAccountList_xml_Text(d.Mailboxes, d.Forwards, d.MailLists, domainFullPath));

            }
            finally
            {
                if (userXmlWriter != null)
                    userXmlWriter.Close();
            }


            // Registration comes last, after all files exist. An alias equal to the domain name,
            // ignoring case and surrounding spaces, is skipped because the domain entry already
            // covers it.
            AddDomainToDomainListXML(fullDomainListXmlFilePath, d.Name, relativeDomainPath);
            foreach (string domainAlias in d.DomainAliases)
            {
                if (domainAlias.ToLower().Trim() != d.Name.ToLower().Trim())
                    AddDomainAliasToDomainListXML(fullDomainListXmlFilePath, d.Name, domainAlias);
            }
        }

        /// <summary>
        /// Opens an existing file, buffered. The two-argument FileStream constructor asks for read
        /// and write access with FileShare.Read, so it throws for a missing file or one another
        /// process holds for writing; the retry loops below catch that.
        /// </summary>
        public Stream GetReadStream(string filename)
        {
            return new BufferedStream(new FileStream(filename, FileMode.Open));
        }
        /// <summary>
        /// Creates the file or truncates an existing one, buffered. Callers close the writer around
        /// it, which flushes the buffer.
        /// </summary>
        public Stream GetWriteStream(string filename)
        {
            return new BufferedStream(new FileStream(filename, FileMode.Create));
        }


        #region SmarterMail Specific

        /// <summary>
        /// Rewrites the domain-list file line by line with one entry for DomainName pointing at
        /// DomainPath. An existing line holding the quoted name, in any case, is replaced in place.
        /// Otherwise the new entry goes before the first line that follows the run of Domain lines,
        /// or, when there are none, before the closing DomainList tag.
        /// </summary>
        public void AddDomainToDomainListXML(string FullFileName, string DomainName, string DomainPath)
        {
            // DomainListXmlLocker spans the whole read-modify-write, so two transfer threads
            // cannot both read the old file and then overwrite each other's entry.
            lock (DomainListXmlLocker)
            {
                StringBuilder newXml = new StringBuilder();
                // Matching uses lowercase text, but the entry is written with DomainName exactly
                // as given.
                string lName = DomainName.ToLower();
                StreamReader reader = null;

                lock (DomainListFileLockObj)
                {
                    bool ReadSuccessful = false;
                    // The read is retried once a second for up to a minute, while the file is held
                    // by another writer or reader; a file that stays missing or unreadable is
                    // logged as a failure.
                    for (int tries = 0; tries < 60; tries++)
                    {
                        try
                        {
                            reader = new StreamReader(GetReadStream(FullFileName));
                            ReadSuccessful = true;
                            break;
                        }
                        catch
                        {
                        }
                        Thread.Sleep(1000);
                    }
                    if (!ReadSuccessful)
                    {
                        this.Log("***FAILED TO ADD DOMAIN TO XML (read failure): " + DomainName);
                        return;
                    }
                }

                bool sectionFound = false;
                bool placed = false;

                while (reader.Peek() != -1)
                {
                    string line = reader.ReadLine();
                    string lline = line.ToLower().Trim();
                    if (lline.StartsWith("<domain "))
                    {
                        sectionFound = true;
                        // Looks for the name in quotes anywhere on the line, so the name d.example
                        // matches name="d.example" but not name="m.d.example".
                        if (lline.IndexOf("\"" + lName + "\"") > -1)
                        {
                            newXml.AppendFormat("  <Domain name=\"{0}\" directory=\"{1}\" />\r\n", DomainName, DomainPath);
                            placed = true;
                        }
                        else
                        {
                            //print the line
                            newXml.AppendFormat("{0}\r\n", line);
                        }
                    }
                    else if (sectionFound && !placed)
                    {
                        // Example: with Domain lines for a and b followed by a DomainAlias line,
                        // adding c inserts c's entry just before the DomainAlias line, which keeps
                        // all Domain entries together.
                        newXml.AppendFormat("  <Domain name=\"{0}\" directory=\"{1}\" />\r\n", DomainName, DomainPath);
                        newXml.AppendFormat("{0}\r\n", line);
                        placed = true;
                    }
                    else
                    {
                        // Reached only when no Domain line came before the closing tag. The loop
                        // then stops, so any lines after </DomainList> are not copied.
                        if (lline.StartsWith("</domainlist") && !placed)
                        {
                            newXml.AppendFormat("  <Domain name=\"{0}\" directory=\"{1}\" />\r\n", DomainName, DomainPath);
                            newXml.AppendFormat("{0}\r\n", line);
                            placed = true;
                            break;
                        }
                        // Blank lines outside the Domain run are dropped from the rewritten file.
                        if (!string.IsNullOrEmpty(line))
                            newXml.AppendFormat("{0}\r\n", line);
                    }
                }
                // The reader is closed before the write, so this class's own handle does not block
                // WriteDomainToDomainListXML.
                reader.Close();


                lock (DomainListFileLockObj)
                {
                    bool result = false;
                    // The write is retried once a second, for up to a minute, until
                    // WriteDomainToDomainListXML reports success, so a file locked by something
                    // else delays the thread instead of losing the update.
                    for (int tries = 0; tries < 60; tries++)
                    {
                        if (this.WriteDomainToDomainListXML(FullFileName, newXml.ToString()))
                        {
                            result = true;
                            break;
                        }
                        Thread.Sleep(1000);
                    }
                    if (!result)
                        this.Log("***FAILED TO ADD DOMAIN TO XML: " + DomainName);
                }
            }
        }
        /// <summary>
        /// Works on the whole file as one string rather than line by line, and \s+ in the pattern
        /// also matches line breaks, so an entry split across lines is removed too.
        /// </summary>
        public void RemoveAliasFromDomainListXML(string FullFileName, string AliasName)
        {
            // Both the read and the write are retried for up to a minute; a file that cannot be
            // read is left as it is.
            string data = null;
            for (int tries = 0; tries < 300; tries++)
            {
                try
                {
                    StreamReader reader = new StreamReader(GetReadStream(FullFileName));
                    data = reader.ReadToEnd();
                    reader.Close();
                    break;
                }
                catch
                {
                }
                System.Threading.Thread.Sleep(200);
            }
            if (data == null)
                return;
            // Escapes regular-expression metacharacters so the alias is matched literally. For
            // example, m.d.example becomes m\.d\.example, where an unescaped dot would match any
            // character. The backslash is replaced first, so the backslashes added by later
            // replacements are not doubled.
            string aName = AliasName.Trim().Replace("\\", "\\\\").Replace(".", "\\.").Replace("$", "\\$").Replace("^", "\\^").Replace("{", "\\{").Replace("[", "\\[").Replace("(", "\\(").Replace("|", "\\|").Replace(")", "\\)").Replace("*", "\\*").Replace("+", "\\+").Replace("?", "\\?");

            // This matches a whole <DomainAlias> entry whose name equals the alias, ignoring case,
            // self-closing or with its closing tag, along with the whitespace that follows it. Any
            // domain attribute matches, so each matching entry is removed no matter which domain
            // it points to.
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"<DomainAlias\s+name=""\s*" + aName + @"\s*""\s+domain=""[^""]*""\s*(/>|>\s*<\/DomainAlias>)\s*", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline);
            // Each match is removed together with the whitespace after it. When nothing matches,
            // the text is written back unchanged.
            data = r.Replace(data, "");
            for (int tries = 0; tries < 300; tries++)
            {
                try
                {
                    StreamWriter writer = new StreamWriter(FullFileName, false);
                    // WriteLine adds a line break after the text. If all 300 attempts fail, the
                    // method returns without reporting it.
                    writer.WriteLine(data);
                    writer.Close();
                    break;
                }
                catch
                {
                }
                System.Threading.Thread.Sleep(200);
            }

        }
        /// <summary>
        /// Adds a DomainAlias entry mapping AliasName to DomainName just before the closing
        /// DomainList tag, after first removing existing entries for that alias. Lines up to the
        /// tag are copied unchanged, and anything after the tag is not copied.
        /// </summary>
        public void AddDomainAliasToDomainListXML(string FullFileName, string DomainName, string AliasName)
        {
            lock (DomainListXmlLocker)
            {
                StringBuilder newXml = new StringBuilder();
                string lName = AliasName.ToLower();
                StreamReader reader = null;

                lock (DomainListFileLockObj)
                {
                    // Any existing entry for this alias is removed before the file is read again,
                    // so re-running a domain does not leave two copies of one alias. This call
                    // runs while DomainListFileLockObj is held, and it waits on the file in its
                    // own loop.
                    RemoveAliasFromDomainListXML(FullFileName, AliasName);
                    bool ReadSuccessful = false;
                    for (int tries = 0; tries < 60; tries++)
                    {
                        try
                        {
                            reader = new StreamReader(GetReadStream(FullFileName));
                            ReadSuccessful = true;
                            break;
                        }
                        catch
                        {
                        }
                        Thread.Sleep(1000);
                    }
                    if (!ReadSuccessful)
                    {
                        this.Log("***FAILED TO ADD DOMAIN ALIAS TO XML (read failure): " + AliasName);
                        return;
                    }
                }


                bool placed = false;

                while (reader.Peek() != -1)
                {
                    string line = reader.ReadLine();
                    string lline = line.ToLower().Trim();
                    // The closing tag is matched by prefix on the trimmed, lowercased line. If the
                    // file has no such line, every line is copied and the file is rewritten
                    // without the alias.
                    if (lline.StartsWith("</domainlist"))
                    {
                        if (placed)
                        {
                            break;
                        }
                        else
                        {
                            // The format takes its arguments in swapped order, so name gets
                            // AliasName and domain gets DomainName, producing <DomainAlias
                            // name="alias" domain="domain" />.
                            newXml.AppendFormat("  <DomainAlias name=\"{1}\" domain=\"{0}\" />\r\n", DomainName, AliasName);
                            newXml.AppendFormat("{0}\r\n", line);
                            placed = true;
                            break;
                        }
                    }
                    else
                    {

                        // Unlike AddDomainToDomainListXML, blank lines are kept here.
                        newXml.AppendFormat("{0}\r\n", line);
                    }
                }
                reader.Close();

                lock (DomainListFileLockObj)
                {
                    bool result = false;
                    for (int tries = 0; tries < 60; tries++)
                    {
                        if (this.WriteDomainToDomainListXML(FullFileName, newXml.ToString()))
                        {
                            result = true;
                            break;
                        }
                        Thread.Sleep(1000);
                    }
                    if (!result)
                        this.Log("***FAILED TO ADD DOMAIN ALIAS TO XML: " + AliasName);
                }
            }
        }
        /// <summary>
        /// Replaces the file's contents with domainListText and reports success as a bool instead
        /// of throwing, so callers can retry. FileShare.Read lets others read the file while it is
        /// written, but not open it for writing.
        /// </summary>
        public bool WriteDomainToDomainListXML(string fileName, string domainListText)
        {
            FileStream outFile = null;
            StreamWriter writer = null;
            try
            {
                outFile = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read);
                writer = new StreamWriter(new BufferedStream(outFile));
                writer.Write(domainListText);
            }
            catch
            {
                return false;
            }
            finally
            {
                // Closing the writer also closes the buffered stream and the FileStream beneath
                // it. The FileStream is closed directly only when the writer was never created.
                if (writer != null)
                    writer.Close();
                else if (outFile != null)
                    outFile.Close();
            }

            return true;
        }

        /// <summary>
        /// Returns the names of the domain registry subkeys, leaving out keys that start with
        /// $virtual and keys whose names are themselves IPv4 addresses.
        /// </summary>
        public string[] GetDomainNames()
        {
            ArrayList list = new ArrayList();
            RegistryKey reg = Registry.LocalMachine.OpenSubKey("software\\ipswitch\\imail\\domains");

            if (reg == null)
            {
                // Without the registry key the user is told, and Application.Exit is called.
                // Application.Exit only begins shutdown, so the caller still receives the empty
                // array.
                MessageBox.Show("Unable to find IMail registry info.\r\n\r\nThis application will now close", "Fatal Exception", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                Application.Exit();
                return new string[0];
            }

            string[] domKeys = reg.GetSubKeyNames();
            foreach (string domName in domKeys)
            {
                if (domName.ToLower().StartsWith("$virtual"))
                    continue;

                // A true result from VerifyIP means the key is named by an address; only the other
                // keys are kept.
                if (!VerifyIP(domName))
                {
                    try
                    {
                        list.Add(domName);
                    }
                    catch
                    {
                        continue;
                    }
                }
            }


            return (string[])list.ToArray(typeof(string));
        }
        /// <summary>
        /// Builds a Domain from the registry subkey whose name matches domainName, ignoring case,
        /// plus files under its TopDir and optional ODBC tables. It returns null with an empty
        /// Errors array when no key matches. Errors lists missing alias files. Most other problems
        /// are logged and skipped, but a bad address, failing ODBC reads or a missing domains key
        /// throw.
        /// </summary>
        public Domain GetDomain(string domainName, out string[] Errors, System.Net.IPAddress DefaultIP, bool activeDirectory, bool useDB)
        {
            ArrayList errors = new ArrayList();
            Domain d = null;
            RegistryKey reg = null;

            string[] domKeys = new string[0];

            Domain dom = null;
            RegistryKey rDom = null;
            string authDatabaseDll = "";
            bool usingODBC = false;

            reg = Registry.LocalMachine.OpenSubKey("software\\ipswitch\\imail\\domains");
            if (reg == null)
                throw new Exception("Registry key not found: software\\ipswitch\\imail\\domains");

            domKeys = reg.GetSubKeyNames();
            // domainName is lowercased here, so the forwards and ODBC table names built from it
            // later use the lowercase form.
            domainName = domainName.ToLower();
            foreach (string domName in domKeys)
            {
                if (domName.ToLower() != domainName)
                    continue;

                dom = new Domain(domName);
                dom.activeDirectory = activeDirectory;

                rDom = reg.OpenSubKey(domName);


                #region Odbc
                // With useDB set, a domain whose key has an AuthDatabaseDLL value takes its users
                // from ODBC instead of the registry. Without useDB, the registry is always used.
                if (useDB)
                {
                    if (rDom.GetValue("AuthDatabaseDLL") == null)
                    {
                        usingODBC = false;
                    }
                    else
                    {
                        usingODBC = true;
                        authDatabaseDll = rDom.GetValue("AuthDatabaseDLL").ToString();
                    }
                }

                #endregion


                //local
                string address = rDom.GetValue("Address").ToString();
                // TopDir is the source folder for the lists and user folders read below.
                dom.TopDir = rDom.GetValue("TopDir").ToString();
                Log(string.Format("Registry key [{0}] has a TopDir value of [{1}]", domName, dom.TopDir));

                try
                {
                    dom.MaxUsers = Convert.ToInt32(rDom.GetValue("MaxUsers", 0));
                }
                catch
                {
                }

                try
                {
                    // The registry holds bytes, and integer division by 1024 gives whole
                    // kilobytes: 10485760 becomes 10240. A missing value yields 0. A value that
                    // cannot be converted leaves the property at its default.
                    dom.MaxMailboxSizeInKB = Convert.ToInt32(rDom.GetValue("MaxSize", 0)) / 1024;
                }
                catch
                {
                }
                try
                {
                    dom.MaxMessageSizeInKB = Convert.ToInt32(rDom.GetValue("MaxOutboundSize", 0)) / 1024;
                }
                catch
                {
                }




                // A $virtual address takes the caller's DefaultIP. A four-part address is parsed,
                // and IPAddress.Parse throws on invalid parts. Any other shape throws and aborts
                // the whole domain.
                if (address.ToLower().StartsWith("$virtual"))
                    dom.IP = DefaultIP;
                else if (address.Split('.').Length == 4)
                    dom.IP = IPAddress.Parse(address);
                else
                    throw new Exception("Invalid IP: " + address);


                //set ALIASES 
                dom.DomainAliases.Clear();
                try
                {
                    // Aliases are read from the key named by the domain's Address value, not from
                    // the domain's own key. A single string gives one alias and a multi-string
                    // gives one per entry. A missing key or value throws inside the try, leaving
                    // no aliases.
                    RegistryKey rkAddress = Registry.LocalMachine.OpenSubKey("software\\ipswitch\\imail\\domains\\" + address);
                    RegistryValueKind rvk = rkAddress.GetValueKind("Aliases");
                    if (rvk == RegistryValueKind.String)
                    {
                        string AliasString = (string)rkAddress.GetValue("Aliases", "");
                        dom.DomainAliases.Add(AliasString);
                    }
                    else if (rvk == RegistryValueKind.MultiString)
                    {
                        string[] AliasStringArray = (string[])rkAddress.GetValue("Aliases", new string[0]);
                        dom.DomainAliases.AddRange(AliasStringArray);
                    }
                }
                catch
                {
                }

                try
                {
                    // Comes from a global service setting, so every domain read gets the same
                    // value: true only when NoRelayLocal is 1, and false when the key is missing.
                    if (Convert.ToInt32(Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\SMTPD32\Parameters").GetValue("NoRelayLocal", 0)) == 1)
                        dom.RequireSMTPAuthentication = true;
                }
                catch
                {
                    dom.RequireSMTPAuthentication = false;
                }

                //--------------------LISTS ---------------------------

                {

                    RegistryKey rkDomain = Registry.LocalMachine.OpenSubKey(@"software\ipswitch\imail\domains\" + domName);
                    RegistryKey rkLists = rkDomain.OpenSubKey("_lists");
                    string listsTextFile = Path.Combine(dom.TopDir, @"lists\lists.txt");
                    // Lists are loaded only when both the _lists subkey and the lists.txt file
                    // exist.
                    if (rkLists != null && File.Exists(listsTextFile))
                    {
                        try
                        {
                            Hashtable listDescriptions = new Hashtable();

                            StreamReader sr = null;
                            try
                            {
                                sr = new StreamReader(GetReadStream(listsTextFile), Encoding.Default);
                                while (sr.Peek() != -1)
                                {
                                    string line = sr.ReadLine().Trim();
                                    if (line != null && line.Length > 0)
                                    {
                                        // Each line splits at its first space into a name and a
                                        // description: "sales Sales team" gives key sales and
                                        // description "Sales team". A line with no space gives an
                                        // empty description. Keys are lowercased to match the
                                        // lookup by list name below.
                                        string[] spargs = line.Split(new char[] { ' ' }, 2);
                                        if (spargs.Length == 2)
                                        {
                                            listDescriptions[spargs[0].ToLower()] = spargs[1];
                                        }
                                        else
                                        {
                                            listDescriptions[spargs[0].ToLower()] = string.Empty;
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                if (sr != null)
                                    sr.Close();
                            }

                            // Each subkey of _lists is one list. Its settings are read one value
                            // at a time, each in its own try, so a missing or mistyped value
                            // leaves that field at its default. A failure outside those blocks
                            // logs the list and leaves it out of dom.MailLists.
                            foreach (string listName in rkLists.GetSubKeyNames())
                            {
                                MailList ml = new MailList();
                                ml.name = listName;
                                ml.topDir = Path.Combine(dom.TopDir, @"lists\" + listName);
                                try
                                {
                                    //load extra
                                    try
                                    {
                                        string killListPath = Path.Combine(dom.TopDir, @"lists\" + listName + @"\kill.lst");

                                        if (File.Exists(killListPath))
                                        {
                                            ml.killList.AddRange(GetEmailAddresses(killListPath));
                                        }
                                    }
                                    catch
                                    {
                                    }

                                    try
                                    {
                                        string postersListPath = Path.Combine(dom.TopDir, @"lists\" + listName + @"\posters.lst");

                                        if (File.Exists(postersListPath))
                                        {
                                            ml.postList.AddRange(GetEmailAddresses(postersListPath));
                                        }
                                    }
                                    catch
                                    {
                                    }

                                    RegistryKey rkList = rkLists.OpenSubKey(listName);

                                    try
                                    {
                                        // The (int) cast throws on a missing value or on one
                                        // stored as a string, and the empty catch then keeps the
                                        // default.
                                        ml.allowUnsubscribeViaSubject = (int)rkList.GetValue("EnableSubjectUnsubscribes") == 1;
                                    }
                                    catch
                                    {
                                    }

                                    try
                                    {
                                        // A list missing from lists.txt gets a null description,
                                        // because the Hashtable indexer returns null for an
                                        // unknown key.
                                        ml.description = (string)listDescriptions[listName.ToLower()];
                                    }
                                    catch
                                    {
                                    }


                                    try
                                    {
                                        ml.disableListCommand = (int)rkList.GetValue("DisableListCommand") == 1;
                                    }
                                    catch
                                    {
                                    }

                                    try
                                    {
                                        ml.disableSubscriptions = (int)rkList.GetValue("PrivateList") == 1;
                                    }
                                    catch
                                    {
                                    }


                                    try
                                    {
                                        ml.enableDigest = (int)rkList.GetValue("EnableDigest") == 1;
                                    }
                                    catch
                                    {
                                    }

                                    try
                                    {
                                        ml.enablePosterList = (int)rkList.GetValue("EnableAuthPosters") == 1;
                                    }
                                    catch
                                    {
                                    }

                                    try
                                    {
                                        // The moderator is the Administrator value joined to the
                                        // domain name, so "admin" becomes admin@ followed by
                                        // dom.Name.
                                        ml.moderatorEmail = rkList.GetValue("Administrator").ToString() + @"@" + dom.Name;
                                    }
                                    catch
                                    {
                                    }

                                    try
                                    {
                                        ml.password = (string)rkList.GetValue("Password");
                                    }
                                    catch
                                    {
                                    }

                                    try
                                    {
                                        // The registry integer is cast straight to
                                        // PostPermissionType, so both sides must use the
                                        // same numeric values.
                                        ml.postingPermissions = (PostPermissionType)(int)rkList.GetValue("Restricted");
                                    }
                                    catch
                                    {
                                    }

                                    try
                                    {
                                        ml.recipientsPerMessage = (int)rkList.GetValue("Split");
                                    }
                                    catch
                                    {
                                    }
                                    try
                                    {
                                        ml.prependSubject = (int)rkList.GetValue("EnableSubjectMods") == 1;
                                    }
                                    catch
                                    {
                                    }

                                    try
                                    {
                                        ml.replyToList = (int)rkList.GetValue("ReplyToList") == 1;
                                    }
                                    catch
                                    {
                                    }

                                    try
                                    {
                                        ml.requirePassword = (int)rkList.GetValue("UsePassword") == 1;
                                    }
                                    catch
                                    {
                                    }

                                    try
                                    {
                                        ml.useHeader = (int)rkList.GetValue("EnableHeader") == 1;
                                    }
                                    catch
                                    {
                                    }

                                    try
                                    {
                                        ml.useTrailer = (int)rkList.GetValue("EnableTrailer") == 1;
                                    }
                                    catch
                                    {
                                    }


                                    try
                                    {
                                        ml.maxMessageSize = (int)rkList.GetValue("Limit");
                                    }
                                    catch
                                    {
                                    }


                                    try
                                    {
                                        ml.digestOptions.lastSendDate = DateTime.Parse(rkList.GetValue("LastProcessingTime").ToString());
                                    }
                                    catch
                                    {
                                    }
                                    // Defaults to true, so a missing AMPM value makes the next
                                    // send time pm. When the value exists, "1" selects pm and
                                    // anything else am.
                                    bool ampm = true;
                                    try
                                    {
                                        ampm = rkList.GetValue("AMPM").ToString() == "1";
                                    }
                                    catch
                                    {
                                    }

                                    try
                                    {
                                        // Builds text in the form month/day/year hour:minute
                                        // am-or-pm and parses it with the current culture. A
                                        // missing part, or a culture that reads a different order,
                                        // throws and leaves nextSendDate unset.
                                        ml.digestOptions.nextSendDate = DateTime.Parse(string.Format("{0}/{1}/{2} {3}:{4} {5}", rkList.GetValue("Month"), rkList.GetValue("Day"), rkList.GetValue("Year"), rkList.GetValue("Hour"), rkList.GetValue("Minute"), (ampm) ? "pm" : "am"));
                                    }
                                    catch
                                    {
                                    }

                                    string otherPeriodicity = null;
                                    try
                                    {
                                        otherPeriodicity = (string)rkList.GetValue("OtherPeriodicity");
                                    }
                                    catch
                                    {
                                    }
                                    // int.Parse is outside any try of its own, so a non-numeric
                                    // value throws to the per-list catch and the whole list is
                                    // skipped.
                                    if (otherPeriodicity != null && otherPeriodicity.Length > 0)
                                    {
                                        ml.digestOptions.sendTriggerSize = int.Parse(otherPeriodicity);
                                    }

                                    try
                                    {
                                        // A missing Periodicity value reaches
                                        // ParseMailDigestSendTriggerType as null and gives Manual.
                                        ml.digestOptions.sendTriggerType = ParseMailDigestSendTriggerType((string)rkList.GetValue("Periodicity"));
                                    }
                                    catch
                                    {
                                    }

                                    try
                                    {
                                        ml.digestOptions.stripNonTextAttachments = (int)rkList.GetValue("StripNonTextAttachments") == 1;
                                    }
                                    catch
                                    {
                                    }

                                    try
                                    {
                                        ml.digestOptions.subject = (string)rkList.GetValue("DigestSubject");
                                    }
                                    catch
                                    {
                                    }

                                    try
                                    {
                                        // The &nbsp; entity in the digest subject becomes a plain
                                        // space. A null subject throws and is ignored here.
                                        ml.digestOptions.subject = ml.digestOptions.subject.Replace("&nbsp;", " ");
                                    }
                                    catch
                                    {
                                    }


                                    try
                                    {
                                        ml.digestOptions.useHeader = (int)rkList.GetValue("EnableDigestHeader") == 1;
                                    }
                                    catch
                                    {
                                    }

                                    try
                                    {
                                        ml.digestOptions.useSeparator = (int)rkList.GetValue("EnableDigestSeparator") == 1;
                                    }
                                    catch
                                    {
                                    }

                                    try
                                    {
                                        ml.digestOptions.useTrailer = (int)rkList.GetValue("EnableDigestTrailer") == 1;
                                    }
                                    catch
                                    {
                                    }

                                    // Help and subscribe texts are trimmed. Header, trailer and
                                    // digest texts are read only when their enable flag was set
                                    // above, and they are kept as read.
                                    ml.subject = IOHelper.ReadTextFile(Path.Combine(ml.topDir, @"subject.txt"));
                                    ml.helpFileText = IOHelper.ReadTextFile(Path.Combine(ml.topDir, @"help.txt")).Trim();
                                    ml.subscribeFileText = IOHelper.ReadTextFile(Path.Combine(ml.topDir, @"subscrib.txt")).Trim();

                                    //trailer & header
                                    if (ml.useHeader)
                                        ml.headerText = IOHelper.ReadTextFile(Path.Combine(ml.topDir, @"header.txt"));
                                    if (ml.useTrailer)
                                        ml.footerText = IOHelper.ReadTextFile(Path.Combine(ml.topDir, @"trailer.txt"));

                                    if (ml.digestOptions.useHeader)
                                        ml.digestOptions.headerText = IOHelper.ReadTextFile(Path.Combine(ml.topDir, @"digest_header.txt"));
                                    if (ml.digestOptions.useSeparator)
                                        ml.digestOptions.separatorText = IOHelper.ReadTextFile(Path.Combine(ml.topDir, @"digest_separator.txt"));
                                    if (ml.digestOptions.useTrailer)
                                        ml.digestOptions.footerText = IOHelper.ReadTextFile(Path.Combine(ml.topDir, @"digest_trailer.txt"));



                                    dom.MailLists.Add(ml);

                                }
                                catch (Exception ex)
                                {
                                    Log("Failed list for " + dom.Name + " (" + listName + ")\r\n" + ex.ToString());
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            Log("Failed lists for " + dom.Name + ":\r\n" + ex.ToString());
                        }
                    }
                }



                // Users are enumerated from the registry even in ODBC mode, because the _aliases
                // subkey lives here. Ordinary user keys are turned into mailboxes only in registry
                // mode.
                RegistryKey rkUsers = reg.OpenSubKey(domName + @"\Users");
                if (rkUsers != null)
                {
                    foreach (string user in rkUsers.GetSubKeyNames())
                    {
                        // root is skipped only when includeRootUser is false. The name checked
                        // next is always skipped.
                        if (user == "root" && !includeRootUser)
                            continue;

                        if (user == "imailsrv")
                            continue;

                        // _aliases holds one value per alias, and those values become forwards,
                        // not mailboxes. The continue at the end of this block bypasses the
                        // mailbox code.
                        if (user == "_aliases")
                        {
                            try
                            {
                                RegistryKey rkAliases = rkUsers.OpenSubKey(user);
                                foreach (string alias in rkAliases.GetValueNames())
                                {
                                    // postmaster is not carried over, and neither is any value
                                    // starting with a pipe character.
                                    if (alias == "postmaster")
                                        continue;

                                    string strVal = rkAliases.GetValue(alias).ToString();
                                    if (strVal.StartsWith("|"))
                                        continue;

                                    // A value containing a backslash is taken as the path of a
                                    // file with one address per line. Any other value is an inline
                                    // address list.
                                    if (strVal.IndexOf("\\") > -1)
                                    {
                                        if (File.Exists(strVal))
                                        {

                                            ArrayList addresses = new ArrayList();
                                            StreamReader sr = null;
                                            try
                                            {
                                                sr = new StreamReader(GetReadStream(strVal));
                                                while (sr.Peek() != -1)
                                                {
                                                    string line = sr.ReadLine().Trim();
                                                    if (line != null && line.Length > 0)
                                                    {
                                                        // A line without @ gets the domain appended, so
                                                        // "bob" becomes bob@ followed by dom.Name.
                                                        if (line.IndexOf('@') != -1)
                                                            addresses.Add(line);
                                                        else
                                                            addresses.Add(line + "@" + dom.Name);
                                                    }
                                                }
                                            }
                                            finally
                                            {
                                                if (sr != null)
                                                    sr.Close();
                                            }
                                            // An alias file with no non-blank lines throws. The
                                            // catch surrounds the whole loop, so the aliases after
                                            // it are not read.
                                            if (addresses.Count > 0)
                                            {
                                                dom.AddForward(new Forward(alias, (string[])addresses.ToArray(typeof(string))));
                                            }
                                            else
                                                throw new Exception("There were no valid aliases in " + alias);
                                        }
                                        else
                                        {
                                            errors.Add("[" + dom.Name + "] Missing alias file: " + strVal);
                                        }
                                    }
                                    else
                                    {
                                        // Commas become spaces and angle brackets are removed,
                                        // then the text is split on spaces. For "bob, <x@y>" the
                                        // parts are bob, an empty string and x@y. The result is
                                        // bob@ plus the lowercased domainName, and x@y; the empty
                                        // part is skipped.
                                        string[] addys = strVal.Replace(',', ' ').Replace("<", "").Replace(">", "").Split(' ');
                                        ArrayList finalAddys = new ArrayList(addys.Length);
                                        foreach (string addy in addys)
                                        {
                                            string newAddy = addy.Trim();
                                            if (newAddy == null) newAddy = "";
                                            if (newAddy.IndexOf('@') > -1)
                                                finalAddys.Add(newAddy);
                                            else if (newAddy.Length > 0)
                                                finalAddys.Add(newAddy + "@" + domainName);
                                        }
                                        if (finalAddys.Count > 0)
                                        {

                                            dom.AddForward(new Forward(alias, (string[])finalAddys.ToArray(typeof(string))));
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log("Failed aliases for " + domainName + "\r\n" + ex.ToString());
                            }

                            continue;
                        }

                        // In ODBC mode the user keys are ignored, and mailboxes come from the
                        // database below.
                        if (!usingODBC)
                        {
                            RegistryKey rkUser = rkUsers.OpenSubKey(user);
                            Mailbox mb = null;
                            // Passwords are decrypted from registry data only for domains not
                            // using Active Directory. Directory accounts get an empty password.
                            if (!dom.activeDirectory)
                            {
                                mb = new Mailbox(user, PasswordTools.DecryptPassword(dom.Name, user));
                            }
                            else
                            {
                                mb = new Mailbox(user, "");
                            }

                            mb.Flags = (int)rkUser.GetValue("Flags", 0);

                            // FullName may be stored as text or as bytes; any other kind sets no
                            // name. GetValueKind throws when the value does not exist.
                            RegistryValueKind kind = rkUser.GetValueKind("FullName");
                            if (kind == RegistryValueKind.String)
                            {
                                mb.SetFirstAndLastNames(rkUser.GetValue("FullName", "").ToString());
                            }
                            else if (kind == RegistryValueKind.Binary)
                            {
                                byte[] fullNameByteArr = (byte[])rkUser.GetValue("FullName", new byte[] { });

                                //strip off length bytes
                                byte[] fullnameVal = new byte[fullNameByteArr.Length - 4];
                                // Copies from offset 2 and also leaves out the last two bytes. A
                                // 20-byte value yields bytes 2 through 17, which are decoded as
                                // UTF-8 with NUL characters removed.
                                Buffer.BlockCopy(fullNameByteArr, 2, fullnameVal, 0, fullnameVal.Length);
                                string fullName = System.Text.Encoding.UTF8.GetString(fullnameVal).Replace("\0", "");
                                mb.SetFirstAndLastNames(fullName);
                            }


                            mb.MaxMessages = (int)rkUser.GetValue("MaxMsgs", 0);
                            try
                            {
                                mb.MaxSizeInBytes = Convert.ToUInt32(rkUser.GetValue("MaxSize", 0));
                            }
                            catch
                            {
                            }
                            mb.EmailAddress = rkUser.GetValue("MailAddr").ToString();

                            //really not disabled by default, but I figure some accounts may have 'not existed'
                            //so this is a safety that if its account was never disabeld/enabled, it will 'not exist' after convert
                            mb.Disabled = false;

                            // The bit with value 4 in Flags sets LockPassword: Flags 5 gives true
                            // and Flags 3 gives false.
                            mb.LockPassword = (mb.Flags & 4) > 0;

                            try
                            {
                                // 0 keeps the account enabled and any other number disables it. A
                                // missing value throws on the cast and leaves the account enabled.
                                if ((int)rkUser.GetValue("SuspendUserAccount") == 0)
                                    mb.Disabled = false;
                                else
                                    mb.Disabled = true;
                            }
                            catch
                            {
                            }

                            dom.AddMailbox(mb);

                        }
                    }

                }

                // The AuthDatabaseDLL value is split on asterisks to get the ODBC data source name
                // and the table. Users are listed with one query, then each user's row is read
                // with a second, parameterized query.
                if (usingODBC)
                {

                    // Three-part form a*b*c: group 2 is the DSN and group 3 the table. The first
                    // group is greedy, so with extra asterisks the last two parts are used:
                    // w*x*y*z gives DSN y and table z.
                    string regexStr = @"^(.*)\*(.*)\*(.*)";
                    string dsnStr = "";
                    string tableStr = "";
                    ArrayList userArrList = new ArrayList();

                    Regex r = new Regex(regexStr);
                    Match m = r.Match(authDatabaseDll);

                    if (m.Success == true)
                    {
                        dsnStr = m.Groups[2].ToString();
                        // Dots and hyphens become underscores, so a-b.c becomes a_b_c.
                        tableStr = m.Groups[3].ToString().Replace('.', '_').Replace('-', '_');

                    }
                    else
                    {
                        // Two-part form: the DSN is the text after the asterisk, and the table
                        // name is derived from the lowercased domain name.
                        Regex r1 = new Regex(@"^(.*)\*(.*)");
                        m = r1.Match(authDatabaseDll);

                        if (m.Success == true)
                        {
                            dsnStr = m.Groups[2].ToString();
                            tableStr = domainName.Replace('.', '_').Replace('-', '_');
                            // A table name that starts with a digit gets an underscore prefix, so
                            // 1a.b becomes _1a_b.
                            if (tableStr[0] >= '0' && tableStr[0] <= '9')
                            {
                                tableStr = '_' + tableStr;
                            }
                        }
                        else
                        {
                            throw new Exception("Unknown AuthDatabaseDLL format for " + domainName);
                        }
                    }


                    // The connection string names only the DSN, so the server and login come from
                    // the DSN's own definition.
                    OdbcConnection odbcCon = new OdbcConnection(@"DSN=" + dsnStr);
                    OdbcCommand odbcCmd = new OdbcCommand("SELECT userid FROM " + tableStr, odbcCon);
                    OdbcDataReader odbcDataReader;
                    try
                    {
                        odbcCon.Open();
                        odbcDataReader = odbcCmd.ExecuteReader();
                        while (odbcDataReader.Read())
                        {
                            userArrList.Add(odbcDataReader.GetString(0));
                        }

                        odbcDataReader.Close();
                        odbcCon.Close();
                    }
                    catch (Exception ex1)
                    {
                        odbcCon.Close();
                        Log("Failed to get ODBC username list for " + domainName + "\r\nConnection String: \"" + odbcCon.ConnectionString + "\"\r\nCommand: \"" + odbcCmd.CommandText + "\"\r\n" + ex1.ToString());
                        // Any failure while listing users aborts the whole domain, after the
                        // connection string and query are logged.
                        throw new Exception("Failed to convert " + domainName);
                    }

                    foreach (string odbUser in userArrList)
                    {
                        string uPassword = "";
                        int uFlags = 0;
                        string uFullname = "";
                        int uMaxmsgs = 0;
                        uint uMaxsize = 0;
                        string uMailaddr = "";

                        try
                        {
                            // The connection is opened and closed again for each user. Read's
                            // result is not checked, so a user with no row throws on GetString and
                            // aborts the domain like any other failure here.
                            odbcCon.Open();
                            odbcCmd.CommandText = "SELECT password,flags,fullname,maxmsgs,maxsize,mailaddr FROM " + tableStr + " WHERE userid=?";
                            odbcCmd.Parameters.Clear();
                            // ODBC parameters are positional: the value fills the ? placeholder,
                            // and the parameter name is not matched against the query.
                            odbcCmd.Parameters.AddWithValue("@userid", odbUser);
                            odbcDataReader = odbcCmd.ExecuteReader();
                            odbcDataReader.Read();
                            uPassword = odbcDataReader.GetString(0);
                            uFlags = odbcDataReader.GetInt32(1);
                            uFullname = odbcDataReader.GetString(2);
                            uMaxmsgs = odbcDataReader.GetInt32(3);
                            uMaxsize = (uint)odbcDataReader.GetInt32(4);
                            uMailaddr = odbcDataReader.GetString(5);
                            odbcDataReader.Close();
                            odbcCon.Close();
                        }
                        catch (Exception ex)
                        {
                            odbcCon.Close();
                            Log("Failed to get ODBC data for username: " + odbUser + " in domain: " + domainName + "\r\nConnection String: \"" + odbcCon.ConnectionString + "\"\r\nCommand: \"" + odbcCmd.CommandText + "\"\r\n" + ex.ToString());
                            throw new Exception("Failed to convert " + domainName);
                        }

                        // ODBC users keep the password exactly as the table stores it, and no
                        // suspend setting is read, so they are always enabled.
                        Mailbox mb = new Mailbox(odbUser, uPassword);
                        mb.Flags = uFlags;
                        mb.SetFirstAndLastNames(uFullname);
                        mb.MaxMessages = uMaxmsgs;
                        mb.MaxSizeInBytes = uMaxsize;
                        mb.EmailAddress = uMailaddr;

                        //really not disabled by default, but I figure some accounts may have 'not existed'
                        //so this is a safety that if its account was never disabeld/enabled, it will 'not exist' after convert
                        mb.Disabled = false;

                        mb.LockPassword = (mb.Flags & 4) > 0;

                        dom.AddMailbox(mb);

                    }



                }

                foreach (Mailbox mb in dom.Mailboxes)
                {

                    string mailPath = Path.Combine(dom.TopDir, @"users\" + mb.Name);



                    if (!Directory.Exists(mailPath))
                        continue;

                    //verifies to existence
                    DirectoryInfo di = new DirectoryInfo(mailPath);
                    // Fills the mailbox's folder list from the user's directory; TransferDomain
                    // later copies messages from those folders.
                    mb.GetMailboxFolders(di);

                    //sigfile
                    try
                    {
                        mb.Signature = "";
                        string SigFilePath = Path.Combine(di.FullName, @"signature.txt");
                        try
                        {
                            // A SIGFILE path in the user's registry key replaces the default
                            // signature.txt. When the user has no key, as for ODBC users, the
                            // catch keeps the default.
                            string alternateSignatureLocation = rDom.OpenSubKey(@"users\" + mb.Name).GetValue("SIGFILE", "").ToString();
                            if (alternateSignatureLocation != null && alternateSignatureLocation.Length > 0)
                                SigFilePath = alternateSignatureLocation;
                        }
                        catch
                        {

                        }
                        mb.Signature = IOHelper.ReadTextFile(SigFilePath);
                    }
                    catch
                    {
                    }



                    try
                    {

                        string Vacationfile = Path.Combine(di.FullName, @"vacation.ima");
                        // When vacation.ima exists it wins and main.inf is not read. Its whole
                        // text becomes the body, with a fixed subject and LimitAutoResp set.
                        if (File.Exists(Vacationfile))
                        {
                            StreamReader sr = null;
                            string inf = string.Empty;
                            try
                            {
                                try
                                {
                                    sr = new StreamReader(GetReadStream(Vacationfile), Encoding.Default);
                                    inf = sr.ReadToEnd();
                                }
                                catch (Exception ex)
                                {
                                    Log("failed to read vacation file (vacation.ima) for " + mb.EmailAddress + "\r\n" + ex.ToString());
                                }
                            }
                            finally
                            {
                                if (sr != null)
                                {
                                    sr.Close();
                                    sr = null;
                                }
                            }
                            // An empty or unreadable file leaves AutoResponseBody unchanged, so
                            // the auto-reply is enabled only if a body is set.
                            if (inf != null && inf.Length > 0)
                            {
                                mb.AutoResponseBody = inf;
                                mb.LimitAutoResp = true;
                            }

                            if (mb.AutoResponseBody != null && mb.AutoResponseBody.Length > 0)
                            {
                                mb.AutoResponseEnabled = true;
                                mb.AutoResponseSubject = "Auto Response Message";
                            }
                        }
                        else
                        {
                            ///main.inf file can be corrupt, but vacation.ima takes precendence
                            string autorespMsgFilePath = Path.Combine(di.FullName, @"main.inf");
                            if (File.Exists(autorespMsgFilePath))
                            {
                                StreamReader sr = null;
                                string inf = string.Empty;
                                try
                                {
                                    try
                                    {
                                        sr = new StreamReader(GetReadStream(autorespMsgFilePath), Encoding.Default);
                                        inf = sr.ReadToEnd();
                                    }
                                    catch (Exception ex)
                                    {
                                        Log("failed to read autoresponse file (main.inf) for " + mb.EmailAddress + "\r\n" + ex.ToString());
                                    }
                                }
                                finally
                                {
                                    if (sr != null)
                                    {
                                        sr.Close();
                                        sr = null;
                                    }
                                }
                                if (inf != null && inf.Length > 0)
                                {
                                    // For main.inf, the first line is the subject, and the whole
                                    // text, subject line included, is the body.
                                    mb.AutoResponseSubject = inf.Split(new char[] { '\n' }, 2)[0].Trim();
                                    mb.AutoResponseBody = inf;
                                }

                                if (mb.AutoResponseBody != null && mb.AutoResponseBody.Length > 0)
                                {
                                    mb.AutoResponseEnabled = true;
                                }

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log("autoresponse failed for " + mb.EmailAddress + "\r\n" + ex.ToString());
                    }

                    try
                    {
                        string forwardMsgFilePath = Path.Combine(di.FullName, @"forward.ima");
                        if (File.Exists(forwardMsgFilePath))
                        {
                            StreamReader sr = null;
                            try
                            {
                                sr = new StreamReader(GetReadStream(forwardMsgFilePath), Encoding.Default);
                                // Only the first line is read. A leading ".," keeps a copy in the
                                // mailbox: ".,x@y,z@w" gives two addresses with delete off, while
                                // "x@y" alone deletes after forwarding.
                                string inf = sr.ReadLine().Trim();
                                mb.ForwardingOptionDeleteOnForward = true;
                                if (inf.StartsWith(".,"))
                                {
                                    inf = inf.Substring(2);
                                    mb.ForwardingOptionDeleteOnForward = false;
                                }

                                // Empty entries are dropped, so a blank line gives no address,
                                // and neither forwarding nor delete-on-forward is set.
                                mb.ForwardingAddresses = inf.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                if (mb.ForwardingAddresses.Length == 0)
                                    mb.ForwardingOptionDeleteOnForward = false;

                            }
                            catch (Exception ex)
                            {
                                Log("failed to read forward file (forward.ima) for " + mb.EmailAddress + "\r\n" + ex.ToString());
                            }
                            finally
                            {
                                if (sr != null)
                                {
                                    sr.Close();
                                    sr = null;
                                }
                            }
                            // Forwarding is turned on only when at least one address came from the
                            // file.
                            if (mb.ForwardingAddresses != null && mb.ForwardingAddresses.Length > 0)
                                mb.ForwardingEnabled = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log("forwarding info failed for " + mb.EmailAddress + "\r\n" + ex.ToString());
                    }



                    // aliases.txt is the user's address book. An error stops reading at that line
                    // but keeps the contacts already added.
                    string addressBook = Path.Combine(di.FullName, @"aliases.txt");
                    if (File.Exists(addressBook))
                    {
                        StreamReader sr = null;
                        try
                        {
                            sr = new StreamReader(GetReadStream(addressBook), Encoding.Default);
                            while (sr.Peek() != -1)
                            {
                                // & becomes "and" on each line before parsing.
                                string line = sr.ReadLine().Trim().Replace("&", "and");
                                if (line != null && line.Length > 0)
                                {
                                    // A line with exactly one < is split into a display name and
                                    // an address: "Ann Lee" <x@y> gives Ann Lee and x@y. Any other
                                    // line adds its first token containing @ as a contact with no
                                    // name.
                                    string[] args = line.Split('<');
                                    if (args.Length == 2 && args[0] != null && args[1] != null)
                                    {
                                        string name = args[0].Replace("\"", "").Trim();
                                        string email = args[1].Replace(">", "").Trim();
                                        mb.Contacts.Add(new Contact(name, email));
                                    }
                                    else
                                    {
                                        foreach (string part in line.Replace('<', ' ').Replace('>', ' ').Replace(';', ' ').Replace(',', ' ').Replace('"', ' ').Replace('\'', ' ').Replace('\t', ' ').Split(' '))
                                        {
                                            if (part.IndexOf('@') > -1)
                                            {
                                                mb.Contacts.Add(new Contact("", part));
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log("failed on contact for " + mb.EmailAddress + " : " + addressBook + "\r\n" + ex.ToString());
                        }
                        finally
                        {
                            if (sr != null)
                                sr.Close();
                        }
                    }

                    try
                    {
                        bool workgroupShareFound = false;
                        string wsPath = null;
                        // The path of the shared contacts database comes from one registry key's
                        // InstallDir, or else from the global TopDir. If neither key exists the
                        // path has no base folder, and two fixed install folders are tried next.
                        RegistryKey rkWorkgroupShare = Registry.LocalMachine.OpenSubKey(@"software\ipswitch\ICS");

                        if (rkWorkgroupShare != null) // ipswitch
                        {
                            wsPath = rkWorkgroupShare.GetValue("InstallDir", "").ToString();
                        }
                        else
                        {
                            rkWorkgroupShare = Registry.LocalMachine.OpenSubKey(@"software\ipswitch\IMail\Global");
                            if (rkWorkgroupShare != null)
                            {
                                wsPath = rkWorkgroupShare.GetValue("TopDir", "").ToString();
                            }
                        }
                        string wsDatabasePath = wsPath + @"\WorkgroupShare\Data\WorkgroupShare.mdb";

                        workgroupShareFound = File.Exists(wsDatabasePath);
                        if (!workgroupShareFound)
                        {
                            workgroupShareFound = File.Exists(@"C:\Program Files\Ipswitch\IMail\WorkgroupShare\Data\WorkgroupShare.mdb");
                            if (workgroupShareFound)
                                wsDatabasePath = @"C:\Program Files\Ipswitch\IMail\WorkgroupShare\Data\WorkgroupShare.mdb";
                        }
                        if (!workgroupShareFound)
                        {
                            workgroupShareFound = File.Exists(@"C:\Program Files (x86)\Ipswitch\IMail\WorkgroupShare\Data\WorkgroupShare.mdb");
                            if (workgroupShareFound)
                                wsDatabasePath = @"C:\Program Files (x86)\Ipswitch\IMail\WorkgroupShare\Data\WorkgroupShare.mdb";
                        }
                        if (workgroupShareFound)
                        {
                            // The .mdb file is opened through its ODBC driver and is located only
                            // by the path found above.
                            string connectionString = "Driver={Microsoft Access Driver (*.mdb)};" + "Dbq=" + wsDatabasePath + ";" + "Uid=Admin;" + "Pwd=;";

                            // Create and open a connection to the Access database.
                            using (OdbcConnection cn = new OdbcConnection())
                            {
                                cn.ConnectionString = connectionString;
                                cn.Open();
                                OdbcDataReader odbcDataReader;

                                // Create and execute the OdbcCommand.
                                OdbcCommand cmd = cn.CreateCommand();
                                // Joins each contact to its owner and its addresses, keeping rows
                                // whose owner's login name equals the mailbox's email address.
                                cmd.CommandText = "SELECT EmailAddresses.Address, Contacts.Name" +
                                   " FROM EmailAddresses" +
                                   " INNER JOIN (Contacts" +
                                   " INNER JOIN Users" +
                                   " ON Contacts.Owner = Users.ID)" +
                                   " ON EmailAddresses.OwnerID = Contacts.ID" +
                                   " WHERE (((Users.LoginName)= ?))" +
                                   " ORDER BY Users.LoginName";
                                // A null EmailAddress is sent as an empty string, so the parameter
                                // always has a value.
                                cmd.Parameters.AddWithValue("@login", mb.EmailAddress ?? string.Empty);
                                odbcDataReader = cmd.ExecuteReader();

                                // Rows are read only when the query returns the two expected
                                // columns. NULL columns become empty strings, and rows whose
                                // address has no @ are skipped.
                                if (odbcDataReader.FieldCount == 2)
                                {
                                    while (odbcDataReader.Read())
                                    {
                                        String contactAddress = string.Empty;
                                        String contactName = string.Empty;

                                        if (!odbcDataReader.IsDBNull(0))
                                        {
                                            contactAddress = odbcDataReader.GetString(0);
                                        }
                                        if (!odbcDataReader.IsDBNull(1))
                                        {
                                            contactName = odbcDataReader.GetString(1);
                                        }
                                        if (contactAddress.IndexOf('@') > -1)
                                        {
                                            mb.Contacts.Add(new Contact(contactName, contactAddress));
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            Log("Could not locate WorkgroupShare.mdb file");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log("failed on DB contact for " + mb.EmailAddress + "\r\n" + ex);
                    }
                }
                // Only the first matching key is used; the loop ends here.
                d = dom;
                break;
            }
            // Errors is set on every normal return, and is empty when nothing was recorded.
            Errors = (string[])errors.ToArray(typeof(string));
            return d;
        }

        /// <summary>
        /// Returns the trimmed Version string from the server's global key, or null when the key or
        /// the value is missing.
        /// </summary>
        public string GetVersion()
        {
            string ret = null;
            RegistryKey rkVersion = Registry.LocalMachine.OpenSubKey(@"software\ipswitch\imail\global\");
            if (rkVersion != null)
            {
                ret = (string)rkVersion.GetValue("Version", null);
                if(ret != null)
                    ret = ret.Trim();
            }

            return ret;
        }
        public ICollection GetEmailAddresses(string fullFileName)
        {
            Hashtable output = new Hashtable();

            StreamReader sr = null;
            try
            {
                sr = new StreamReader(GetReadStream(fullFileName), Encoding.Default);
                while (sr.Peek() > -1)
                {
                    string line = sr.ReadLine().ToLower();
                    if (line.IndexOf('@') > -1)
                    {
                        line = line.Replace("<", "").Replace(">", "").Trim();
                        if (line != null && line.Length >= 5 && line[0] != '@')
                            output[line] = string.Empty;

                    }

                }
            }
            finally
            {
                if (sr != null)
                    sr.Close();
            }
            // These are the keys of a Hashtable, so duplicates are merged and their order is not
            // defined.
            return output.Keys;

        }

        /// <summary>
        /// Maps a free-text period name to a trigger by substring, ignoring case. null, or text
        /// containing none of the words, gives Manual.
        /// </summary>
        public DigestSendTriggerType ParseMailDigestSendTriggerType(string s)
        {
            if (s == null)
            {
                return DigestSendTriggerType.Manual;
            }
            else
            {
                s = s.ToLower();
                // Order matters: bi-week is tested before week because "bi-weekly" also contains
                // "week".
                if (s.IndexOf("daily") != -1)
                {
                    return DigestSendTriggerType.Daily;
                }
                else if (s.IndexOf("bi-week") != -1)
                {
                    return DigestSendTriggerType.Biweekly;
                }
                else if (s.IndexOf("week") != -1)
                {
                    return DigestSendTriggerType.Weekly;
                }
                else if (s.IndexOf("month") != -1)
                {
                    return DigestSendTriggerType.Monthly;
                }
                else if (s.IndexOf("user") != -1)
                {
                    return DigestSendTriggerType.UserDefined;
                }
                else if (s.IndexOf("size") != -1)
                {
                    return DigestSendTriggerType.SizeExceeds;
                }
                else if (s.IndexOf("manual") != -1)
                {
                    return DigestSendTriggerType.Manual;
                }
                return DigestSendTriggerType.Manual;
            }
        }

        #endregion



        #region Utilities
        /// <summary>
        /// Uses the same rule as IsValidIP: four dot-separated integers, each from 0 to 255.
        /// GetDomainNames uses it to leave out registry keys named by address.
        /// </summary>
        public bool VerifyIP(string ip)
        {
            string[] parts = ip.Split('.');
            if (parts.Length != 4)
                return false;
            foreach (string pt in parts)
            {

                try
                {
                    int num = Convert.ToInt32(pt);
                    if (num < 0 || num > 255)
                        return false;
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Tests one bit, counting from the least significant. GetBit(6, 1): 6 &gt;&gt; 1 is 3, and
        /// 3 &amp; 1 is 1, so the result is true.
        /// </summary>
        public bool GetBit(int val, int index)
        {
            return ((val >> index) & 0x01) == 1;
        }
        /// <summary>
        /// Copies 4 bytes from source at copyIndex (8 for long) and converts them with BitConverter
        /// in the machine's byte order. convertOffset indexes into that copy, which is exactly as
        /// long as the value, so only 0 works; a larger offset makes BitConverter throw. Any type
        /// other than int, uint and long falls through to casting a plain object, which throws
        /// InvalidCastException.
        /// </summary>
        public T GetByteData<T>(byte[] source, int copyIndex, int convertOffset)
        {
            object returnObj = new object();
            byte[] byteVal = new byte[4];
            // source must hold 4 bytes from copyIndex, or BlockCopy throws ArgumentException
            // before any type is checked.
            Buffer.BlockCopy(source, copyIndex, byteVal, 0, 4);
            Type valType = typeof(T);
            if (valType == typeof(Int32))
            {
                returnObj = BitConverter.ToInt32(byteVal, convertOffset);
            }
            else if (valType == typeof(UInt32))
            {
                returnObj = BitConverter.ToUInt32(byteVal, convertOffset);
            }
            else if (valType == typeof(long))
            {
                byteVal = new byte[8];
                Buffer.BlockCopy(source, copyIndex, byteVal, 0, 8);
                returnObj = BitConverter.ToInt64(byteVal, convertOffset);
            }
            return (T)returnObj;

        }

        #endregion
    }
}
