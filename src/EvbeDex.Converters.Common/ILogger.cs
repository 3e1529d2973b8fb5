namespace EvbeDex.Converters.Common
{
	/// <summary>
	/// An interface that is used by converters to log
	/// </summary>
	public interface ILogger
	{
		/// <summary>
		/// Called by converters with each line of progress text to log.
		/// </summary>
		void LoggingCallback(string text);
	}
}
