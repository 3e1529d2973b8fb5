namespace EvbeDex.Converters.Common
{
	/// <summary>
	/// An enum for the different PostPermissionType found in a list
	/// </summary>
	public enum PostPermissionType
	{
		Anyone,
		Subscribers,
		Moderator
	}
}
