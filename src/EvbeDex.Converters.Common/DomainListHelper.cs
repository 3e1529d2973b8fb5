/*
 * Keeps one process-wide list of domain names read from an XML file. LoadDomains clears the list,
 * adds the name of each usable domain element, and returns a copy. DomainsArr returns the same
 * kind of copy until the next load. Because the list is static, every caller sees the result of
 * the last load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace EvbeDex.Converters.Common
{
    public class DomainListHelper
    {
        private static List<string> domainList = new List<string>();

        public static string[] DomainsArr
        {
            get
            {
                return domainList.ToArray();
            }
        }

        public static string[] LoadDomains(string domainListXmlPath)
        {
            domainList.Clear();

            try
            {
                using (XmlTextReader reader = new XmlTextReader(domainListXmlPath))
                {
                    while (reader.Read())
                    {
                        // Matches a domain element at any depth and compares the tag
                        // case-insensitively, so <Domain> and <DOMAIN> both count.
                        if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "domain")
                        {
                            LoadDomain(reader);
                        }
                    }
                }
            }
            // a missing file lists no domains; a file that cannot be read through is an error,
            // not a shorter list
            catch (FileNotFoundException) { }
            catch (DirectoryNotFoundException) { }

            return domainList.ToArray();
        }

        private static void LoadDomain(System.Xml.XmlTextReader reader)
        {
            string name = reader.GetAttribute("name");
            string directory = reader.GetAttribute("directory");

            // If either unprefixed attribute is missing, both are read again in their
            // d2p1-prefixed form, so name and directory never come from different forms.
            if (name == null || directory == null)
            {
                name = reader.GetAttribute("d2p1:name");
                directory = reader.GetAttribute("d2p1:directory");
            }

            // An element that lacks either attribute in both forms is skipped; directory must be
            // present, although only the name is kept.
            if (name == null || directory == null)
            {
                return;
            }

            AddDomain(name);
        }

        private static void AddDomain(string name)
        {
            domainList.Add(name);
        }
    }
}
