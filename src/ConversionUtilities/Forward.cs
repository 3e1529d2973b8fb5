namespace ConversionUtilities
{
	/// <summary>
	/// an alias of the domain that forwards to one or more addresses
	/// </summary>
	public class Forward
	{
		public string Name = "";

		public string[] Addresses = new string[0];

		public Forward (string name, string[] addresses)
		{
			this.Name = name;
			this.Addresses = addresses;
		}
	}
}
