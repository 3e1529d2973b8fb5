/*
 * Shows the wizard's opening page: a fixed heading and a borderless multiline text box whose text
 * InitializeComponent loads from this class's resources. It has no logic beyond setup and
 * disposal.
 */
namespace ConversionWizard.Controls
{
    using System.Drawing;
    using System.Windows.Forms;
    using System.Resources;
    using System;

    /// <summary>
    /// Summary description for pWelcome.
    /// </summary>
    public class pWelcome : pBase
    {
        private Label label1;
        /// <summary>
        /// Anchored to all four sides, so it grows with the page while the heading keeps its fixed
        /// size.
        /// </summary>
        private TextBox txtSummary;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public pWelcome()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ResourceManager resources = new System.Resources.ResourceManager(typeof(pWelcome));
            this.label1 = new System.Windows.Forms.Label();
            this.txtSummary = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label1.Location = new System.Drawing.Point(179, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(363, 56);
            this.label1.TabIndex = 0;
            this.label1.Text = "Welcome to the SmarterMail Conversion Wizard for IMail";
            // 
            // txtSummary
            // 
            this.txtSummary.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSummary.BackColor = System.Drawing.Color.White;
            this.txtSummary.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtSummary.Location = new System.Drawing.Point(179, 88);
            this.txtSummary.Multiline = true;
            this.txtSummary.Name = "txtSummary";
            this.txtSummary.Size = new System.Drawing.Size(363, 161);
            this.txtSummary.TabIndex = 1;
            this.txtSummary.Text = resources.GetString("txtSummary.Text");
            // 
            // pWelcome
            // 
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImage = ConversionWizard.Properties.Resources.wizardPanel_BackgroundImage;
            this.Controls.Add(this.txtSummary);
            this.Controls.Add(this.label1);
            this.Name = "pWelcome";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
