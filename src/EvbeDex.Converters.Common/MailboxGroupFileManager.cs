/*
 * Caches one GroupFileWriter per day's group file name, so later requests for that day reuse the
 * writer's slot position.
 */
using System;
using System.Collections.Generic;

namespace EvbeDex.Converters.Common
{
    public class MailboxGroupFileManager
    {
        private Dictionary<string, GroupFileWriter> groupFileDict = new Dictionary<string, GroupFileWriter>();

        public GroupFileWriter GetGroupFileWriter(string directory, DateTime date, ILogger logger)
        {
            string fileName = GroupFileWriter.GetFileName(date);

            // For each day, the directory and logger from the first call are the ones kept.
            if (!this.groupFileDict.ContainsKey(fileName))
            {
                this.groupFileDict[fileName] = new GroupFileWriter(directory, date, logger);
            }

            return this.groupFileDict[fileName];
        }
    }
}
