/*
 * Defines a wizard page, derived from pBase, that collects where converted domains go: the
 * domainList.xml file, the domain folder root, a relative domain path, the destination and default
 * IPs, and two options. DoInit fills both IP combo boxes with the machine's addresses. The
 * read-only properties pass the current control values to callers. DoValidate checks the paths and
 * asks the user to confirm replacing domains already listed in the XML or already present as
 * folders. The browse buttons only write into their text boxes, so validation sees whatever text
 * is there when it runs.
 */
namespace ConversionWizard.Controls
{
    using System.Collections;
    using System.Drawing;
    using System.Net;
    using System.Text;
    using System.IO;
    using System.Windows.Forms;
    using System;
    using ConversionUtilities;

    /// <summary>
    /// Summary description for pSmarterMailSettings.
    /// </summary>
    public class pSmarterMailSettings : pBase
    {
        private ComboBox lstDefaultIP;
        private RadioButton rbForce;
        private Label label3;
        private Label label4;
        private Label label12;
        private Label label13;
        private RadioButton rbKeepOriginal;
        private Label label17;
        private ComboBox lstDestinationServerIP;
        private TextBox DomainListPath;
        private TextBox DomainPath;
        private Button DomainListPathBrowse;
        private Button DomainPathBrowse;
        private TextBox RelativeDomainPath;
        private CheckBox activeDirectoryUsers;
        private CheckBox useDBIfAvailable;

        /// <summary>
        /// Returns the text as typed or browsed; it is checked only when DoValidate runs.
        /// </summary>
        public string DomainListPathName
        {
            get
            {
                return this.DomainListPath.Text;
            }
        }

        public string DomainPathName
        {
            get
            {
                return this.DomainPath.Text;
            }
        }

        public string RelativeDomainPathName
        {
            get
            {
                return this.RelativeDomainPath.Text;
            }
        }

        public string DestinationServerIP
        {
            get
            {
                return this.lstDestinationServerIP.Text;
            }
        }

        public string DefaultIP
        {
            get
            {
                return this.lstDefaultIP.Text;
            }
        }

        /// <summary>
        /// True when rbForce is checked. Both radio buttons sit directly on this page, so false
        /// means rbKeepOriginal is selected.
        /// </summary>
        public bool UseDefaultIP
        {
            get
            {
                return this.rbForce.Checked;
            }
        }

        public bool UseActiveDirectory
        {
            get
            {
                return this.activeDirectoryUsers.Checked;
            }
        }

        public bool UseDB
        {
            get
            {
                return this.useDBIfAvailable.Checked;
            }
        }

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The controls exist only after InitializeComponent, so the properties and DoInit rely on
        /// construction having finished.
        /// </summary>
        public pSmarterMailSettings()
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


        public override void DoInit()
        {
            // Any exception is swallowed so that base.DoInit at the end still runs. If the host
            // lookup itself throws, the lists keep their earlier contents because the clearing
            // comes after it.
            try
            {
                // Get the IP list
                IPHostEntry localNameEntries = Dns.GetHostByName(Environment.MachineName);

                // Clear the list
                this.lstDestinationServerIP.Text = String.Empty;
                // Both combo boxes are emptied so that repeated DoInit calls do not append
                // duplicate addresses.
                this.lstDestinationServerIP.Items.Clear();
                this.lstDefaultIP.Items.Clear();
                this.lstDefaultIP.Text = String.Empty;

                // Populate it
                foreach (IPAddress aIP in localNameEntries.AddressList)
                {
                    if (aIP.ToString() != "127.0.0.1")
                    {
                        string ip = aIP.ToString();
                        this.lstDefaultIP.Items.Add(ip);
                        this.lstDestinationServerIP.Items.Add(ip);
                    }
                }

                // Both lists receive identical items, so one count covers both. With no usable
                // address, neither list gets a selection and both keep empty text.
                if (this.lstDefaultIP.Items.Count > 0)
                {
                    this.lstDefaultIP.SelectedIndex = 0;
                    this.lstDestinationServerIP.SelectedIndex = 0;
                }
            }
            catch (Exception) { }

            base.DoInit();
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lstDefaultIP = new System.Windows.Forms.ComboBox();
            this.rbForce = new System.Windows.Forms.RadioButton();
            this.DomainListPath = new System.Windows.Forms.TextBox();
            this.DomainPath = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.DomainListPathBrowse = new System.Windows.Forms.Button();
            this.DomainPathBrowse = new System.Windows.Forms.Button();
            this.RelativeDomainPath = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.rbKeepOriginal = new System.Windows.Forms.RadioButton();
            this.label17 = new System.Windows.Forms.Label();
            this.lstDestinationServerIP = new System.Windows.Forms.ComboBox();
            this.activeDirectoryUsers = new System.Windows.Forms.CheckBox();
            this.useDBIfAvailable = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // lstDefaultIP
            // 
            this.lstDefaultIP.Location = new System.Drawing.Point(394, 185);
            this.lstDefaultIP.Name = "lstDefaultIP";
            this.lstDefaultIP.Size = new System.Drawing.Size(170, 32);
            this.lstDefaultIP.TabIndex = 26;
            // 
            // rbForce
            // 
            this.rbForce.BackColor = System.Drawing.Color.White;
            this.rbForce.Checked = true;
            this.rbForce.Location = new System.Drawing.Point(173, 212);
            this.rbForce.Name = "rbForce";
            this.rbForce.Size = new System.Drawing.Size(160, 24);
            this.rbForce.TabIndex = 24;
            this.rbForce.TabStop = true;
            this.rbForce.Text = "Force all domains to this IP";
            this.rbForce.UseVisualStyleBackColor = false;
            // 
            // DomainListPath
            // 
            this.DomainListPath.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.DomainListPath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.DomainListPath.Location = new System.Drawing.Point(170, 32);
            this.DomainListPath.Name = "DomainListPath";
            this.DomainListPath.Size = new System.Drawing.Size(370, 29);
            this.DomainListPath.TabIndex = 21;
            this.DomainListPath.Text = "C:\\temp\\garbage\\st\\domainlist.xml";
            // 
            // DomainPath
            // 
            this.DomainPath.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.DomainPath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.DomainPath.Location = new System.Drawing.Point(170, 80);
            this.DomainPath.Name = "DomainPath";
            this.DomainPath.Size = new System.Drawing.Size(370, 29);
            this.DomainPath.TabIndex = 20;
            this.DomainPath.Text = "C:\\temp\\garbage\\st\\Domains";
            // 
            // label3
            // 
            this.label3.BackColor = System.Drawing.Color.White;
            this.label3.Location = new System.Drawing.Point(170, 6);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(160, 23);
            this.label3.TabIndex = 19;
            this.label3.Text = "domainList.xml Path";
            this.label3.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // label4
            // 
            this.label4.BackColor = System.Drawing.Color.White;
            this.label4.Location = new System.Drawing.Point(170, 56);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(302, 23);
            this.label4.TabIndex = 18;
            this.label4.Text = "Domain Path (w/o domain name)";
            this.label4.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // DomainListPathBrowse
            // 
            this.DomainListPathBrowse.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.DomainListPathBrowse.BackColor = System.Drawing.Color.White;
            this.DomainListPathBrowse.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.DomainListPathBrowse.Location = new System.Drawing.Point(540, 32);
            this.DomainListPathBrowse.Name = "DomainListPathBrowse";
            this.DomainListPathBrowse.Size = new System.Drawing.Size(24, 20);
            this.DomainListPathBrowse.TabIndex = 9;
            this.DomainListPathBrowse.Text = "...";
            this.DomainListPathBrowse.UseVisualStyleBackColor = false;
            this.DomainListPathBrowse.Click += new EventHandler(this.DomainListPathBrowse_Click);
            // 
            // DomainPathBrowse
            // 
            this.DomainPathBrowse.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.DomainPathBrowse.BackColor = System.Drawing.Color.White;
            this.DomainPathBrowse.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.DomainPathBrowse.Location = new System.Drawing.Point(540, 80);
            this.DomainPathBrowse.Name = "DomainPathBrowse";
            this.DomainPathBrowse.Size = new System.Drawing.Size(24, 20);
            this.DomainPathBrowse.TabIndex = 10;
            this.DomainPathBrowse.Text = "...";
            this.DomainPathBrowse.UseVisualStyleBackColor = false;
            this.DomainPathBrowse.Click += new EventHandler(this.DomainPathBrowse_Click);
            // 
            // RelativeDomainPath
            // 
            this.RelativeDomainPath.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.RelativeDomainPath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.RelativeDomainPath.Location = new System.Drawing.Point(170, 127);
            this.RelativeDomainPath.Name = "RelativeDomainPath";
            this.RelativeDomainPath.Size = new System.Drawing.Size(370, 29);
            this.RelativeDomainPath.TabIndex = 14;
            this.RelativeDomainPath.Text = "C:\\temp\\garbage\\st\\Domains";
            // 
            // label12
            // 
            this.label12.BackColor = System.Drawing.Color.White;
            this.label12.Location = new System.Drawing.Point(170, 103);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(302, 23);
            this.label12.TabIndex = 13;
            this.label12.Text = "Relative Domain Path (w/o domain name)";
            this.label12.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // label13
            // 
            this.label13.BackColor = System.Drawing.Color.White;
            this.label13.Location = new System.Drawing.Point(391, 159);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(127, 23);
            this.label13.TabIndex = 16;
            this.label13.Text = "Default Domain IP";
            this.label13.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // rbKeepOriginal
            // 
            this.rbKeepOriginal.BackColor = System.Drawing.Color.White;
            this.rbKeepOriginal.Location = new System.Drawing.Point(173, 234);
            this.rbKeepOriginal.Name = "rbKeepOriginal";
            this.rbKeepOriginal.Size = new System.Drawing.Size(216, 24);
            this.rbKeepOriginal.TabIndex = 23;
            this.rbKeepOriginal.Text = "Try to keep each domain\'s original IP";
            this.rbKeepOriginal.UseVisualStyleBackColor = false;
            // 
            // label17
            // 
            this.label17.BackColor = System.Drawing.Color.White;
            this.label17.Location = new System.Drawing.Point(170, 159);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(124, 23);
            this.label17.TabIndex = 15;
            this.label17.Text = "Destination Server IP";
            this.label17.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // lstDestinationServerIP
            // 
            this.lstDestinationServerIP.Location = new System.Drawing.Point(170, 185);
            this.lstDestinationServerIP.Name = "lstDestinationServerIP";
            this.lstDestinationServerIP.Size = new System.Drawing.Size(170, 32);
            this.lstDestinationServerIP.TabIndex = 25;
            // 
            // activeDirectoryUsers
            // 
            this.activeDirectoryUsers.AutoSize = true;
            this.activeDirectoryUsers.Location = new System.Drawing.Point(394, 212);
            this.activeDirectoryUsers.Name = "activeDirectoryUsers";
            this.activeDirectoryUsers.Size = new System.Drawing.Size(218, 29);
            this.activeDirectoryUsers.TabIndex = 27;
            this.activeDirectoryUsers.Text = "Uses active directory";
            this.activeDirectoryUsers.UseVisualStyleBackColor = true;
            // 
            // useDBIfAvailable
            // 
            this.useDBIfAvailable.AutoSize = true;
            this.useDBIfAvailable.Location = new System.Drawing.Point(394, 234);
            this.useDBIfAvailable.Name = "useDBIfAvailable";
            this.useDBIfAvailable.Size = new System.Drawing.Size(201, 29);
            this.useDBIfAvailable.TabIndex = 28;
            this.useDBIfAvailable.Text = "Use DB if available";
            this.useDBIfAvailable.UseVisualStyleBackColor = true;
            // 
            // pSmarterMailSettings
            // 
            this.BackgroundImage = ConversionWizard.Properties.Resources.wizardPanel_BackgroundImage;
            this.Controls.Add(this.useDBIfAvailable);
            this.Controls.Add(this.activeDirectoryUsers);
            this.Controls.Add(this.lstDefaultIP);
            this.Controls.Add(this.rbForce);
            this.Controls.Add(this.DomainListPath);
            this.Controls.Add(this.DomainPath);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.DomainListPathBrowse);
            this.Controls.Add(this.DomainPathBrowse);
            this.Controls.Add(this.RelativeDomainPath);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.rbKeepOriginal);
            this.Controls.Add(this.label17);
            this.Controls.Add(this.lstDestinationServerIP);
            this.Name = "pSmarterMailSettings";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// The filter shows only files named domainList.xml. Cancelling leaves the current text
        /// unchanged.
        /// </summary>
        private void DomainListPathBrowse_Click(object sender, EventArgs e)
        {
            OpenFileDialog theDialog = new OpenFileDialog();
            theDialog.Filter = "Domain List File (domainList.xml)|domainList.xml";
            if (theDialog.ShowDialog() == DialogResult.OK)
            {
                this.DomainListPath.Text = theDialog.FileName;
            }
        }

        private void DomainPathBrowse_Click(object sender, EventArgs e)
        {
            // The chosen folder becomes the root that DoValidate combines with each selected
            // domain name.
            FolderBrowserDialog theDialog = new FolderBrowserDialog();
            theDialog.Description = "Please select the root folder that you want the domains to be created in.\r\nFor example, if you choose c:\\smartermail\\domains, the domain 'test.com' will be created in c:\\smartermail\\domains\\test.com\\";
            if (theDialog.ShowDialog() == DialogResult.OK)
            {
                this.DomainPath.Text = theDialog.SelectedPath;
            }
        }


        #endregion
        /// <summary>
        /// Returns false on the first failed check or declined prompt. The domain root is created
        /// only after every earlier prompt has been answered Yes.
        /// </summary>
        public override bool DoValidate()
        {
            
            // Validate path information
            if (Path.GetFileName(DomainListPath.Text.ToLower()) != "domainlist.xml")
            {
                // The check is case-insensitive and looks at the file name only. For example,
                // D:\data\DomainList.XML passes, while D:\data\domains.xml stops here.
                ShowError("Please select the location where domainList.xml resides");
                return false;
            }

            if (!File.Exists(DomainListPath.Text))
            {
                ShowError("domainList.xml does not exist at that location");
                return false;
            }

            // Validate against existing domains
            string[] definedDomains = Utility.Instance().GetDomainNamesFromXml(DomainListPath.Text);
            // Names are stored lowercased with a non-null value, so the indexer returns null
            // exactly for names not in the file.
            Hashtable ht = new Hashtable(definedDomains.Length + 1);

            foreach (string domName in definedDomains)
                ht[domName.ToLower()] = "";

            ArrayList duplicateDomains = new ArrayList();

            // See which duplicates we already have
            ArrayList existingDomains = new ArrayList();
            // A selected domain can land in both lists. For example, Test.com matches test.com in
            // the XML and also has an existing folder under the domain root.
            foreach (string selectedDomain in this.parentForm.PageChooseDomains.GetSelectedDomainNames())
            {
                if (ht[selectedDomain.ToLower()] != null)
                    duplicateDomains.Add(selectedDomain);
                // For example, C:\Domains combined with test.com gives C:\Domains\test.com.
                string smDomainPath = System.IO.Path.Combine(DomainPath.Text, selectedDomain);
                if (System.IO.Directory.Exists(smDomainPath))
                {
                    existingDomains.Add(selectedDomain);
                }
            }

            // Notify the user appropriately
            if (duplicateDomains.Count > 0)
            {
                StringBuilder errMsg = new StringBuilder();

                foreach (string d in duplicateDomains)
                    errMsg.AppendFormat("{0}\r\n", d);

                // Each duplicate name goes on its own line under the question. Any answer other
                // than Yes ends validation.
                if (ShowYesNoError(String.Format("The domains below already exist and will be replaced with the domains you have selected to import.  Are you sure you want to replace them?\r\n\r\n{0}", errMsg.ToString())) != DialogResult.Yes)
                    return false;
            }


            if (existingDomains.Count > 0)
            {
                StringBuilder errMsg = new StringBuilder();

                foreach (string d in existingDomains)
                    errMsg.AppendFormat("{0}\r\n", d);

                // This prompt is reached only after the duplicate prompt, if shown, was answered
                // Yes.
                if (ShowYesNoError(String.Format("The directories for the domains below will be created in already exist and will be overwritten with the domains you have selected to import:\r\n\r\nWARNING: All emails, settings, and other associated files in these directories will be PERMANENTLY lost!\r\n\r\nAre you sure you want to overwrite them?\r\n\r\n{0}", errMsg.ToString())) != DialogResult.Yes)
                {
                    
                    return false;
                }
            }
            

            // This check runs last, so nothing is created if the user declined an earlier prompt.
            // When the root is missing, the folder check above finds no existing domains.
            if (!Directory.Exists(DomainPath.Text))
            {
                if (ShowYesNoError("The directory you have specified does not exist.  Would you like to create it?") == DialogResult.Yes)
                    Directory.CreateDirectory(DomainPath.Text);
                else
                    return false;
            }
            
            return true;
        }
        
    }
}
