/*
 * Holds one mailing list's settings as public fields with defaults; ListXmlWriter.WriteListOptions
 * writes them into list.xml as a ListOptions section.
 */
namespace EvbeDex.Converters.Common
{
    public class ListBaseSettings
    {
        public int maxMessageSize = 0;
        public int recipientsPerMessage = 0;
        public bool allowUnsubscribeViaSubject = false;
        public bool disableListCommand = false;
        public bool disableSubscriptions = false;
        public bool enableDigest = false;
        public bool enablePosterList = false;
        public bool prependSubject = false;
        public bool requirePassword = false;
        public bool useHeader = false;
        public bool useTrailer = false;
        public bool disabled = false;
        /// <summary>
        /// By default only the moderator may post, replies go to the list, and subscribe and
        /// unsubscribe emails are sent.
        /// </summary>
        public PostPermissionType postingPermissions = PostPermissionType.Moderator;
        public bool replyToList = true;
        public string password = "";
        public string subject = "";

        public bool sendSubscribeEmail = true;
        public bool sendUnsubscribeEmail = true;
    }
}
