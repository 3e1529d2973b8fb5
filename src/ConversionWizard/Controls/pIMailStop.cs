/*
 * Wizard page where the user picks whether the source mail service is stopped by hand or by this
 * program, and whose validation step acts on that choice. Both paths end in the same OK/Cancel
 * prompt, so the page validates only after the user confirms both servers are ready.
 */
namespace ConversionWizard.Controls
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using ConversionUtilities;

	public class pIMailStop : pBase
	{
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.RadioButton ManualStopOption;
		private System.Windows.Forms.RadioButton AutoStopOption;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public pIMailStop()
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
			this.label15 = new System.Windows.Forms.Label();
			this.ManualStopOption = new System.Windows.Forms.RadioButton();
			this.AutoStopOption = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// label15
			// 
			this.label15.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.label15.BackColor = System.Drawing.Color.White;
			this.label15.Location = new System.Drawing.Point(198, 69);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(360, 56);
			this.label15.TabIndex = 8;
			this.label15.Text = "For the conversion to run properly, IMail needs to be disabled.  You can stop the" +
				" services yourself, or let this program attempt to stop it.";
			this.label15.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// ManualStopOption
			// 
			this.ManualStopOption.BackColor = System.Drawing.Color.White;
			this.ManualStopOption.Checked = true;
			this.ManualStopOption.Location = new System.Drawing.Point(201, 128);
			this.ManualStopOption.Name = "ManualStopOption";
			this.ManualStopOption.Size = new System.Drawing.Size(208, 24);
			this.ManualStopOption.TabIndex = 7;
			this.ManualStopOption.TabStop = true;
			this.ManualStopOption.Text = "Stop the IMail service yourself";
			this.ManualStopOption.UseVisualStyleBackColor = false;
			// 
			// AutoStopOption
			// 
			this.AutoStopOption.BackColor = System.Drawing.Color.White;
			this.AutoStopOption.Location = new System.Drawing.Point(201, 160);
			this.AutoStopOption.Name = "AutoStopOption";
			this.AutoStopOption.Size = new System.Drawing.Size(208, 24);
			this.AutoStopOption.TabIndex = 6;
			this.AutoStopOption.Text = "Let this program stop it for you";
			this.AutoStopOption.UseVisualStyleBackColor = false;
			// 
			// pIMailStop
			// 
			this.BackgroundImage = global::ConversionWizard.Properties.Resources.wizardPanel_BackgroundImage;
			this.Controls.Add(this.label15);
			this.Controls.Add(this.ManualStopOption);
			this.Controls.Add(this.AutoStopOption);
			this.Name = "pIMailStop";
			this.Size = new System.Drawing.Size(580, 270);
			this.ResumeLayout(false);

		}
		#endregion

		#region Events
		public override bool DoValidate()
		{
			// Manual path: nothing is stopped here, and the result is just the user's answer to
			// the prompt.
			if (ManualStopOption.Checked) 
			{
				if (MessageBox.Show("Press OK when IMail has been stopped on the source machine, and SmarterMail has been started on the destination machine.", this.Text, MessageBoxButtons.OKCancel) == DialogResult.OK)
				{
					return true;
				}
				else
				{
					return false;
				}
			} 
			else 
			{
				try
				{
					// The automatic option calls StopIMailService on localhost with empty
					// credentials.
					ConversionUtilities.Utility.Instance().StopIMailService("localhost", "", "");
				}
				catch (Exception ex)
				{
					// Only this message leads to one more attempt with the same arguments; any
					// other failure ends validation at once.
					if (ex.Message.IndexOf("User credentials cannot be used for local connections") > -1)
					{
						try
						{
							ConversionUtilities.Utility.Instance().StopIMailService("localhost", "", "");
						}
						catch (Exception exx)
						{
							// On the second failure the full exception text is appended to the
							// message.
							ShowError("Failed to stop the Imail service.\r\n\r\nPlease stop the services manually.\r\n" + exx.ToString());
							return false;
						}
					}
					else
					{
						ShowError("Failed to stop the Imail service.\r\n\r\nPlease stop the services manually.");
						return false;
					}
				}

				// Reached only when the stop call, or its retry, returned without throwing.
				if (MessageBox.Show("Press OK when IMail has been stopped on the source machine and SmarterMail has been started on the destination machine.", this.Text, MessageBoxButtons.OKCancel) == DialogResult.OK)
				{
					return true;
				}
				else
				{
					return false;
				}
			} 
		}

		/// <summary>
		/// Adds nothing to the base behaviour.
		/// </summary>
		public override void DoDone()
		{
			base.DoDone ();
		}

		#endregion


	}
}
