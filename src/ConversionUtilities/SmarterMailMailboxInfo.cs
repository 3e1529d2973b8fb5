namespace ConversionUtilities
{
	/// <summary>
	/// one converted mail folder of a user, listed in the user's root.cfg
	/// </summary>
	public class SmarterMailMailboxInfo
	{
		public string name = "";

		public long size = 0;

		public SmarterMailMailboxInfo (string name, long size)
		{
			this.name = name;
			this.size = size;
		}
	}
}
