namespace ConversionUtilities
{
	/// <summary>
	/// what one transfer thread needs: the domain read from the source and where it goes
	/// </summary>
	public class DomainTransferInfo
	{
		public string FullDomainListXmlFilePath = "";

		public string RelativeDomainPath = "";

		public Domain Domain = null;

		public string DestDir = "";

		public DomainTransferInfo (string domainListXmlPath, string relativeDomainPath, Domain domain, string destDir)
		{
			this.FullDomainListXmlFilePath = domainListXmlPath;
			this.RelativeDomainPath = relativeDomainPath;
			this.Domain = domain;
			this.DestDir = destDir;
		}
	}
}
