namespace ConversionWizard.Controls
{
	using System.Windows.Forms;

	/// <summary>
	/// The base of every wizard page. The wizard form calls DoInit when the page shows,
	/// DoValidate on Next (true lets the wizard go on) and then DoDone.
	/// </summary>
	public class pBase : UserControl
	{
		public WizardForm parentForm;

		public pBase()
		{
			this.Size = new System.Drawing.Size(580, 270);
		}

		public virtual void DoInit()
		{
		}

		public virtual bool DoValidate()
		{
			return true;
		}

		public virtual void DoDone()
		{
		}

		public void ShowError(string text)
		{
			MessageBox.Show(this, text, "Conversion Wizard", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public DialogResult ShowYesNoError(string text)
		{
			return MessageBox.Show(this, text, "Conversion Wizard", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
		}
	}
}
