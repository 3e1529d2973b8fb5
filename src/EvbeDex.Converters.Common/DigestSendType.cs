/*
 * Chooses the digest format: HTML, plain text, or both; the default value, zero, is Both.
 */
namespace EvbeDex.Converters.Common
{
	public enum DigestSendType
	{
		Both,
		HTML,
		PlainText
	}
}
