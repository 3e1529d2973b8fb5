/*
 * Lists the source server's domain names for the user to tick. DoInit fills the list, DoValidate
 * refuses Next while none is ticked, and GetSelectedDomainNames hands on the ticked names.
 */
namespace ConversionWizard.Controls
{
	using System.Collections;
	using System.Windows.Forms;
	using ConversionUtilities;

	/// <summary>
	/// Wizard page listing the source server's domains, each with a check box.
	/// </summary>
	public class pChooseDomains : pBase
	{
		private Label label1;
		private CheckedListBox lstDomains;

		public pChooseDomains()
		{
			this.label1 = new Label();
			this.lstDomains = new CheckedListBox();
			this.label1.BackColor = System.Drawing.Color.White;
			this.label1.Location = new System.Drawing.Point(174, 10);
			this.label1.Size = new System.Drawing.Size(390, 23);
			this.label1.Text = "Choose the domains to convert";
			this.lstDomains.Location = new System.Drawing.Point(174, 36);
			this.lstDomains.Name = "lstDomains";
			this.lstDomains.Size = new System.Drawing.Size(390, 220);
			// A single click toggles the check, instead of the first click only selecting the
			// item.
			this.lstDomains.CheckOnClick = true;
			this.BackgroundImage = global::ConversionWizard.Properties.Resources.wizardPanel_BackgroundImage;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lstDomains);
			this.Name = "pChooseDomains";
		}

		/// <summary>
		/// The list is read once, so the checks stay when the user comes back with Back.
		/// </summary>
		public override void DoInit()
		{
			// An empty list is read again on each show, so a server with no domains is asked every
			// time the page appears.
			if (this.lstDomains.Items.Count == 0)
			{
				this.lstDomains.Items.AddRange(Utility.Instance().GetDomainNames());
			}
		}

		public string[] GetSelectedDomainNames()
		{
			ArrayList selected = new ArrayList();
			// Every item is one of GetDomainNames' strings, so this cast holds; the result keeps
			// the list's order.
			foreach (string domainName in this.lstDomains.CheckedItems)
			{
				selected.Add(domainName);
			}
			return (string[])selected.ToArray(typeof(string));
		}

		public override bool DoValidate()
		{
			if (this.lstDomains.CheckedItems.Count == 0)
			{
				ShowError("Please choose at least one domain to convert.");
				return false;
			}
			return true;
		}
	}
}
