/*
 * Writes per-domain and per-user configuration XML files, creating the target directory if needed
 * and replacing any file already there. Each method builds the XML line by line, escapes text
 * values with SecurityElement.Escape, and writes booleans in lowercase.
 */
using System;
using System.Text;
using System.IO;
using System.Security;

namespace EvbeDex.Converters.Common
{
    public class SmarterMailXmlWriter
    {
        public static void WriteDomainConfigXml(string directory, string ip, string primaryDomainAdmin, int sizeLimit)
        {
            // The short overload leaves the list menu hidden.
            WriteDomainConfigXml(directory, ip, primaryDomainAdmin, sizeLimit, false);
        }

        /// <summary>
        /// Writes domainConfig.xml with a single DomainConfig element.
        /// </summary>
        public static void WriteDomainConfigXml(string directory, string ip, string primaryDomainAdmin, int sizeLimit, bool showListMenu)
        {
            string configFilePath = Path.Combine(directory, "domainConfig.xml");

            if (!System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.CreateDirectory(directory);
            }

            using (StreamWriter sw = new StreamWriter(new FileStream(configFilePath, FileMode.Create, FileAccess.Write, FileShare.Read)))
            {
                sw.WriteLine("<?xml version=\"1.0\"?>");
                sw.WriteLine("<DomainConfigDataSet>");
                sw.WriteLine("\t<DomainConfig>");
                sw.WriteLine(string.Format("\t\t<serverIP>{0}</serverIP>", SecurityElement.Escape(ip)));
                sw.WriteLine(string.Format("\t\t<mainDomainAdmin>{0}</mainDomainAdmin>", SecurityElement.Escape(primaryDomainAdmin)));
                sw.WriteLine(string.Format("\t\t<maxSize>{0}</maxSize>", sizeLimit));
                // Lowercased so the file holds true or false rather than True or False.
                sw.WriteLine(string.Format("\t\t<showListMenu>{0}</showListMenu>", showListMenu.ToString().ToLower()));
                sw.WriteLine("\t\t<reloadAllUsers>true</reloadAllUsers>");
                sw.WriteLine("\t</DomainConfig>");
                sw.WriteLine("</DomainConfigDataSet>");
            }
        }

        /// <summary>
        /// Writes userConfig.xml: a UserConfig element, then optional ForwardList and
        /// AutoResponders sections, then UserSettings.
        /// </summary>
        public static void WriteUserConfigXml(string directory, string userName, string password, string firstName, string lastName, string securityLevel, bool deleteMailOnForward, string forwardAddress, bool useAutoResponse, string autoResponderSubject, string autoResponderBody, int sizeLimit)
        {
            string configFilePath = Path.Combine(directory, "userConfig.xml");
            string encodedPassword = "";

            if (!System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.CreateDirectory(directory);
            }

            // forwardAddress, autoResponderSubject and autoResponderBody are trimmed outside any
            // catch, so none of them may be null.
            forwardAddress = forwardAddress.Trim();

            try
            {
                // The password's Encoding.Default bytes are Base64-encoded, so abc becomes YWJj.
                // Any failure, such as a null password, leaves the result empty, and then no
                // importPassword element is written.
                encodedPassword = Convert.ToBase64String(Encoding.Default.GetBytes(password));
            }
            catch
            {
                encodedPassword = "";
            }

            using (StreamWriter sw = new StreamWriter(new FileStream(configFilePath, FileMode.Create, FileAccess.Write, FileShare.Read)))
            {
                sw.WriteLine("<?xml version=\"1.0\"?>");
                sw.WriteLine("<UserDataSet>");
                sw.WriteLine("\t<UserConfig>");
                sw.WriteLine(string.Format("\t\t<firstName>{0}</firstName>", SecurityElement.Escape(firstName)));
                sw.WriteLine(string.Format("\t\t<lastName>{0}</lastName>", SecurityElement.Escape(lastName)));
                sw.WriteLine(string.Format("\t\t<userName>{0}</userName>", SecurityElement.Escape(userName)));

                if (encodedPassword.Length > 0)
                {
                    sw.WriteLine(string.Format("\t\t<importPassword>{0}</importPassword>", encodedPassword));
                }
                
                sw.WriteLine(string.Format("\t\t<securityLevel>{0}</securityLevel>", SecurityElement.Escape(securityLevel)));
                sw.WriteLine(string.Format("\t\t<maxMailboxSize>{0}</maxMailboxSize>", sizeLimit));
                sw.WriteLine("\t</UserConfig>");

                // The forward entry is written only if the trimmed address is not empty, and the
                // trimmed form is what gets stored.
                if (forwardAddress.Length > 0)
                {
                    sw.WriteLine(string.Format("\t<ForwardList><address>{0}</address></ForwardList>", SecurityElement.Escape(forwardAddress)));
                }

                // The responder section needs a non-blank subject or body; both are written
                // untrimmed.
                if (autoResponderSubject.Trim().Length + autoResponderBody.Trim().Length > 0)
                {
                    sw.WriteLine(string.Format("\t<AutoResponders><subject>{0}</subject><body>{1}</body></AutoResponders>", SecurityElement.Escape(autoResponderSubject), SecurityElement.Escape(autoResponderBody)));
                }
                else
                {
                    // With neither, auto response is turned off even if the caller asked for it,
                    // so the settings never enable an empty responder.
                    useAutoResponse = false;
                }

                sw.WriteLine("\t<UserSettings>");
                sw.WriteLine(string.Format("\t\t<deleteMailOnForward>{0}</deleteMailOnForward>", deleteMailOnForward.ToString().ToLower()));
                sw.WriteLine(string.Format("\t\t<useAutoResponse>{0}</useAutoResponse>", useAutoResponse.ToString().ToLower()));
                sw.WriteLine("\t</UserSettings>");
                sw.WriteLine("</UserDataSet>");
            }
        }
    }
}
