/*
 * Holds the settings of one mailing list as public fields: posting permission, subject and reply
 * handling, digest options, header and trailer text, help and subscribe texts, and two ArrayLists.
 * Two size limits are properties whose setters turn any value below 1 into int.MaxValue.
 */
using EvbeDex.Converters.Common;

namespace ConversionUtilities
{
	public class MailList
	{
		#region declarations

		public string name = "";

		public PostPermissionType postingPermissions = PostPermissionType.Subscribers;

		public bool replyToList = false;

		public string subject = "";

		public bool disableListCommand = false;

		public bool disableSubscriptions = false;

		public bool enableDigest = false;

		public string password = "";

		public string moderatorEmail = "";

		public string description = "";

		public System.Collections.ArrayList killList = new System.Collections.ArrayList();

		public System.Collections.ArrayList postList = new System.Collections.ArrayList();

		public bool enablePosterList = false;

		public bool prependSubject = false;

		public bool requirePassword = false;

		public bool allowUnsubscribeViaSubject = false;

		public DigestOptions digestOptions = new DigestOptions();

		public bool useHeader = false;

		public string topDir = "";

		public string headerText = "";

		public bool useTrailer = false;

		public string footerText = "";

		public string helpFileText = "";

		public string subscribeFileText = "";


		#endregion

		#region properties

		protected int _maxMessageSize = int.MaxValue;
		public int maxMessageSize
		{
			get
			{
				return _maxMessageSize;
			}
			set
			{
				// A value of 0 or -5 is stored as int.MaxValue, so both read back as int.MaxValue.
				if (value < 1)
				{
					_maxMessageSize = int.MaxValue;
				}
				else
				{
					_maxMessageSize = value;
				}
			}
		}

		/// <summary>
		/// Unlike _maxMessageSize, this backing field is public, so writing it directly skips the
		/// setter's below-1 rule.
		/// </summary>
		public int _recipientsPerMessage = int.MaxValue;
		public int recipientsPerMessage
		{
			get
			{
				return _recipientsPerMessage;
			}
			set
			{
				if (value < 1)
				{
					_recipientsPerMessage = int.MaxValue;
				}
				else
				{
					_recipientsPerMessage = value;
				}
			}
		}

		#endregion

	}
}
