/*
 * Shows a fixed array of pages one at a time in a panel. Next asks the current page to validate,
 * calls DoDone and moves forward; Back just moves back. The last page is treated as the progress
 * page, whose buttons follow the shared progressStates object that FrameUpdateButtons applies from
 * any thread. The assembly attribute lets the test assembly use the internal constructor.
 */
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ConversionWizard.Tests")]

namespace ConversionWizard
{
	using System;
	using System.Windows.Forms;
	using ConversionUtilities;
	using ConversionWizard.Controls;

	/// <summary>
	/// What one wizard button shows.
	/// </summary>
	public class ButtonState
	{
		public bool enabled = true;
		public string text = "";

		public ButtonState(bool enabled, string text)
		{
			this.enabled = enabled;
			this.text = text;
		}
	}

	/// <summary>
	/// The buttons' states while the progress page shows; the page changes them as the run goes.
	/// </summary>
	public class ProgressStates
	{
		/// <summary>
		/// When the run starts, only Cancel is enabled.
		/// </summary>
		public ButtonState backButtonState = new ButtonState(false, "< Back");
		public ButtonState nextButtonState = new ButtonState(false, "Next >");
		public ButtonState cancelButtonState = new ButtonState(true, "Cancel");
	}

	/// <summary>
	/// The wizard: a panel holding the current page, and Back, Next and Cancel. The last page is
	/// the progress page.
	/// </summary>
	public class WizardForm : Form
	{
		private Panel pagePanel;
		private Button btnBack;
		private Button btnNext;
		private Button btnCancel;
		private pBase[] pages;
		/// <summary>
		/// Stays -1 until OnLoad calls ShowPage(0); CurrentPage throws IndexOutOfRangeException
		/// before then.
		/// </summary>
		private int current = -1;

		public ProgressStates progressStates = new ProgressStates();

		public pChooseDomains PageChooseDomains;
		public pSmarterMailSettings PageSmarterMailSettings;
		public pConversionOptions PageConversionOptions;
		public pAboutToStart PageAboutToStart;

		public WizardForm()
		{
			this.PageChooseDomains = new pChooseDomains();
			this.PageSmarterMailSettings = new pSmarterMailSettings();
			this.PageConversionOptions = new pConversionOptions();
			this.PageAboutToStart = new pAboutToStart();
			// Pages show in array order, and OnProgressPage treats whichever page is last as the
			// progress page, so pProgress must stay at the end.
			this.Init(new pBase[] { new pWelcome(), new pIMailStop(), this.PageChooseDomains, this.PageSmarterMailSettings,
				this.PageConversionOptions, this.PageAboutToStart, new pProgress() });
		}

		/// <summary>
		/// With this constructor the Page fields stay null, and an empty array makes OnLoad's
		/// ShowPage(0) throw.
		/// </summary>
		internal WizardForm(params pBase[] pages)
		{
			this.Init(pages);
		}

		private void Init(pBase[] pages)
		{
			this.pages = pages;
			this.pagePanel = new Panel();
			this.btnBack = new Button();
			this.btnNext = new Button();
			this.btnCancel = new Button();
			this.SuspendLayout();
			this.pagePanel.Location = new System.Drawing.Point(0, 0);
			this.pagePanel.Size = new System.Drawing.Size(580, 270);
			this.btnBack.Name = "btnBack";
			this.btnBack.Location = new System.Drawing.Point(324, 282);
			this.btnBack.Size = new System.Drawing.Size(75, 23);
			this.btnBack.Text = "< Back";
			this.btnBack.Click += new EventHandler(this.btnBack_Click);
			this.btnNext.Name = "btnNext";
			this.btnNext.Location = new System.Drawing.Point(405, 282);
			this.btnNext.Size = new System.Drawing.Size(75, 23);
			this.btnNext.Text = "Next >";
			this.btnNext.Click += new EventHandler(this.btnNext_Click);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Location = new System.Drawing.Point(495, 282);
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
			this.ClientSize = new System.Drawing.Size(580, 315);
			this.Controls.Add(this.pagePanel);
			this.Controls.Add(this.btnBack);
			this.Controls.Add(this.btnNext);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Text = "SmarterMail Conversion Wizard";
			this.ResumeLayout(false);

			foreach (pBase page in this.pages)
			{
				page.parentForm = this;
			}
		}

		/// <summary>
		/// Without a supported source server on this machine there is nothing to convert.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Checked before any page shows; closing returns without ShowPage, so current stays
			// -1.
			if (!Utility.Instance().GetMailVersionInfo().IsSupported)
			{
				MessageBox.Show(this, "No supported IMail server was found on this machine.\r\n\r\nThis wizard will now close.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				this.Close();
				return;
			}
			this.ShowPage(0);
		}

		public pBase CurrentPage
		{
			get
			{
				return this.pages[this.current];
			}
		}

		private bool OnProgressPage
		{
			get
			{
				return this.current == this.pages.Length - 1;
			}
		}

		private void ShowPage(int index)
		{
			this.current = index;
			// This only detaches the old page. The page objects live on in pages, so their
			// controls keep their entries when Back returns to them.
			this.pagePanel.Controls.Clear();
			this.pagePanel.Controls.Add(this.CurrentPage);

			if (this.OnProgressPage)
			{
				this.FrameUpdateButtons();
			}
			else
			{
				this.btnBack.Enabled = index > 0;
				this.btnNext.Enabled = true;
				this.btnNext.Text = "Next >";
				this.btnCancel.Enabled = true;
				this.btnCancel.Text = "Cancel";
			}

			// DoInit runs on every show, including after Back, once the page is in the panel and
			// the buttons are set.
			this.CurrentPage.DoInit();
		}

		/// <summary>
		/// Puts progressStates on the buttons while the progress page shows; the run calls it from
		/// its own threads.
		/// </summary>
		public void FrameUpdateButtons()
		{
			// Off the UI thread, the call queues itself with BeginInvoke and returns at once,
			// without waiting for the buttons to change.
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new MethodInvoker(this.FrameUpdateButtons));
				return;
			}

			// An update that arrives after the user has left the progress page is dropped, so it
			// cannot overwrite the normal button states.
			if (!this.OnProgressPage)
			{
				return;
			}

			this.btnBack.Enabled = this.progressStates.backButtonState.enabled;
			this.btnBack.Text = this.progressStates.backButtonState.text;
			this.btnNext.Enabled = this.progressStates.nextButtonState.enabled;
			this.btnNext.Text = this.progressStates.nextButtonState.text;
			this.btnCancel.Enabled = this.progressStates.cancelButtonState.enabled;
			this.btnCancel.Text = this.progressStates.cancelButtonState.text;
		}

		private void btnNext_Click(object sender, EventArgs e)
		{
			// On the progress page Next does nothing here. Elsewhere, a false DoValidate keeps the
			// page, and DoDone runs only after validation passes.
			if (this.OnProgressPage || !this.CurrentPage.DoValidate())
			{
				return;
			}
			this.CurrentPage.DoDone();
			this.ShowPage(this.current + 1);
		}

		private void btnBack_Click(object sender, EventArgs e)
		{
			// Back skips DoValidate and DoDone, so leaving a page backwards neither checks nor
			// finishes it.
			if (this.current > 0)
			{
				this.ShowPage(this.current - 1);
			}
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			this.Close();
		}
	}
}
