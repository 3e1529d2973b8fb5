using EvbeDex.Converters.Common;

namespace ConversionUtilities
{
	/// <summary>
	/// a list's digest settings, with the texts that TransferDomain writes beside list.xml
	/// </summary>
	public class DigestOptions : ListDigestSettings
	{
		public string headerText = "";

		public string separatorText = "";

		public string footerText = "";
	}
}
