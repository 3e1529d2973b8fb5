namespace ConversionWizard.Properties
{
	using System.Drawing;

	/// <summary>
	/// The wizard's images. The panel art is missing, so its image is a blank placeholder.
	/// </summary>
	internal class Resources
	{
		private static Bitmap wizardPanel;

		internal static Bitmap wizardPanel_BackgroundImage
		{
			get
			{
				if (wizardPanel == null)
				{
					wizardPanel = new Bitmap(580, 270);
					using (Graphics g = Graphics.FromImage(wizardPanel))
					{
						g.Clear(Color.White);
					}
				}
				return wizardPanel;
			}
		}
	}
}
