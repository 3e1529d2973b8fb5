/*
 * Starts the wizard form on a single-threaded apartment thread.
 */
namespace ConversionWizard
{
	using System;
	using System.Windows.Forms;

	public class Program
	{
		[STAThread]
		public static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new WizardForm());
		}
	}
}
