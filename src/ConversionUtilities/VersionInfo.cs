namespace ConversionUtilities
{
	/// <summary>
	/// the source mail server found on this machine; the empty constructor means none that is
	/// supported
	/// </summary>
	public class VersionInfo
	{
		public string Name = "";

		public string Version = "";

		public bool IsSupported = false;

		public VersionInfo ()
		{
		}

		public VersionInfo (string name, string version)
		{
			this.Name = name;
			this.Version = version;
			this.IsSupported = true;
		}
	}
}
