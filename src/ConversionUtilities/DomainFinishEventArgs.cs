using System;

namespace ConversionUtilities
{
	public delegate void DomainFinishEventHandler(DomainFinishEventArgs e);

	/// <summary>
	/// raised once a domain's transfer thread ends, whether the domain converted or failed
	/// </summary>
	public class DomainFinishEventArgs : EventArgs
	{
		public string DomainName = "";

		public DomainFinishEventArgs (string domainName)
		{
			this.DomainName = domainName;
		}
	}
}
