/*
 * Shows the last notice before the run and a check box that TestMode reports. The page overrides
 * none of pBase's steps, so Next always passes it.
 */
namespace ConversionWizard.Controls
{
	using System.Windows.Forms;

	/// <summary>
	/// Last page before the run; test mode reads the domains but writes nothing.
	/// </summary>
	public class pAboutToStart : pBase
	{
		private Label label1;
		private CheckBox chkTestMode;

		public bool TestMode
		{
			get
			{
				// Read live from the box, so a change made after coming back with Back is seen;
				// false unless the user ticks it.
				return this.chkTestMode.Checked;
			}
		}

		public pAboutToStart()
		{
			this.label1 = new Label();
			this.chkTestMode = new CheckBox();
			this.label1.BackColor = System.Drawing.Color.White;
			this.label1.Location = new System.Drawing.Point(198, 69);
			this.label1.Size = new System.Drawing.Size(360, 56);
			this.label1.Text = "The conversion will start when you press Next.";
			this.chkTestMode.BackColor = System.Drawing.Color.White;
			this.chkTestMode.Location = new System.Drawing.Point(201, 140);
			this.chkTestMode.Name = "chkTestMode";
			this.chkTestMode.Size = new System.Drawing.Size(340, 24);
			this.chkTestMode.Text = "Test mode: read the domains but write nothing";
			this.BackgroundImage = global::ConversionWizard.Properties.Resources.wizardPanel_BackgroundImage;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.chkTestMode);
			this.Name = "pAboutToStart";
		}
	}
}
