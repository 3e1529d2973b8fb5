/*
 * Wizard page holding the conversion settings that the progress page reads later. Each read-only
 * property reads one of three controls: the domains-at-once box, the root-user check box or the
 * alternate port box.
 */
namespace ConversionWizard.Controls
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	public class pConversionOptions : pBase
	{
		private System.Windows.Forms.TextBox txt2_ThreadCount;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.CheckBox chkConvertRoot;
		private System.Windows.Forms.TextBox altSMTPPort;
		private System.Windows.Forms.Label label1;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Returns the raw text; RunThread in pProgress turns it into the thread limit with
		/// Convert.ToInt32.
		/// </summary>
		public string ThreadCount
		{
			get
			{
				return txt2_ThreadCount.Text;
			}
		}

		public bool ConvertRootUser
		{
			get
			{
				return chkConvertRoot.Checked;
			}
		}

		public int AlternateSMTPPort
		{
			get
			{
				try
				{
					// Text that isn't a whole number in int range, such as "abc" or an empty box,
					// throws and yields 0, the box's initial value; "25" yields 25.
					return Convert.ToInt32(altSMTPPort.Text);
				}
				catch
				{
					return 0;
				}
			}
		}

		public pConversionOptions()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.txt2_ThreadCount = new System.Windows.Forms.TextBox();
			this.label14 = new System.Windows.Forms.Label();
			this.chkConvertRoot = new System.Windows.Forms.CheckBox();
			this.altSMTPPort = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// txt2_ThreadCount
			// 
			this.txt2_ThreadCount.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txt2_ThreadCount.Location = new System.Drawing.Point(198, 79);
			this.txt2_ThreadCount.Name = "txt2_ThreadCount";
			this.txt2_ThreadCount.Size = new System.Drawing.Size(40, 20);
			this.txt2_ThreadCount.TabIndex = 23;
			this.txt2_ThreadCount.Text = "6";
			// 
			// label14
			// 
			this.label14.BackColor = System.Drawing.Color.White;
			this.label14.Location = new System.Drawing.Point(254, 76);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(248, 23);
			this.label14.TabIndex = 24;
			this.label14.Text = "Domains to convert at once";
			this.label14.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// chkConvertRoot
			// 
			this.chkConvertRoot.BackColor = System.Drawing.Color.White;
			this.chkConvertRoot.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.chkConvertRoot.Location = new System.Drawing.Point(198, 127);
			this.chkConvertRoot.Name = "chkConvertRoot";
			this.chkConvertRoot.Size = new System.Drawing.Size(219, 16);
			this.chkConvertRoot.TabIndex = 26;
			this.chkConvertRoot.Text = "Convert ROOT users, if they exist";
			this.chkConvertRoot.UseVisualStyleBackColor = false;
			// 
			// altSMTPPort
			// 
			this.altSMTPPort.Location = new System.Drawing.Point(307, 166);
			this.altSMTPPort.Name = "altSMTPPort";
			this.altSMTPPort.Size = new System.Drawing.Size(48, 20);
			this.altSMTPPort.TabIndex = 27;
			this.altSMTPPort.Text = "0";
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.White;
			this.label1.Location = new System.Drawing.Point(195, 166);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(112, 20);
			this.label1.TabIndex = 28;
			this.label1.Text = "Alternate SMTP Port";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// pConversionOptions
			// 
			this.BackgroundImage = global::ConversionWizard.Properties.Resources.wizardPanel_BackgroundImage;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.altSMTPPort);
			this.Controls.Add(this.chkConvertRoot);
			this.Controls.Add(this.txt2_ThreadCount);
			this.Controls.Add(this.label14);
			this.Name = "pConversionOptions";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void label16_Click(object sender, System.EventArgs e)
		{

		}
	}
}
