/*
 * Lists seven triggers for sending a digest; the default value, zero, is Daily.
 */
namespace EvbeDex.Converters.Common
{
	public enum DigestSendTriggerType
	{
		Daily,
		Weekly,
		Biweekly,
		Monthly,
		SizeExceeds,
		UserDefined,
		Manual
	}
}
