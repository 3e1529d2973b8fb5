/*
 * Holds a mailing list's digest settings as public fields, which ListXmlWriter.WriteDigestOptions
 * writes out.
 */
using System;

namespace EvbeDex.Converters.Common
{
    public class ListDigestSettings
    {
        public bool useHeader = false;
        public bool useSeparator = false;
        public bool useTrailer = false;
        /// <summary>
        /// Has no initializer, so it starts at the enum's zero value.
        /// </summary>
        public DigestSendType sendType;
        public int sendTriggerSize = 0;
        public bool stripNonTextAttachments = true;
        /// <summary>
        /// Set to the local time at which each instance is created.
        /// </summary>
        public DateTime lastSendDate = DateTime.Now;
        public DateTime nextSendDate = DateTime.MaxValue;
        public DigestSendTriggerType sendTriggerType = DigestSendTriggerType.Weekly;
        public string subject = "";
        public string mailbox = "";
    }
}
