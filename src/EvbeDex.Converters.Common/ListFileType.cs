namespace EvbeDex.Converters.Common
{
	/// <summary>
	/// An enum for the different ListFileTypes found in a list
	/// </summary>
	public enum ListFileType
	{
		Header,
		Footer,
		Separator,
		DigestHeader,
		DigestFooter,
		DigestSeparator,
		SubscribeResponse,
		HelpResponse
	}
}
