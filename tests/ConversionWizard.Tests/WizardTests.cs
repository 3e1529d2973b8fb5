/*
 * Builds the wizard's form and pages in-process, fills their controls by designer name and checks
 * what the pages read, validate and show. Page tests call DoInit and DoValidate directly, while
 * navigation tests show a WizardForm, press its buttons and read CurrentPage. StubPage lets a test
 * set a page's validity and count its DoInit calls, so WizardForm's Next, Back and last-page
 * button states can be checked without the real pages. The progress test runs a real transfer in
 * test mode and pumps the message loop until the page reports that it has finished.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ConversionWizard.Controls;
using Xunit;

namespace ConversionWizard.Tests
{
    /// <summary>The wizard's windows, made under Xvfb (check.sh); no test opens a modal dialog.</summary>
    public class WizardTests
    {
        private class StubPage : pBase
        {
            public bool valid;
            /// <summary>
            /// Counts each DoInit call, so a test can see that a page is initialised once each time
            /// it is shown.
            /// </summary>
            public int inits;
            public override void DoInit() { inits++; }
            public override bool DoValidate() { return valid; }
        }

        /// <summary>
        /// Controls[name] gives null for an unknown name, which fails the cast. PerformClick raises
        /// Click only when the button can be selected, so the form must be shown and the button
        /// enabled.
        /// </summary>
        private static void Click(Form form, string button)
        {
            ((Button)form.Controls[button]).PerformClick();
        }

        [Fact]
        public void ChooseDomainsListsRegistryDomainsAndReturnsTheCheckedOnes()
        {
            using (SourceServer s = new SourceServer())
            {
                s.AddDomain("a.com", "$virtual1");
                s.AddDomain("b.com", "$virtual2");
                pChooseDomains page = new pChooseDomains();
                // Fills lstDomains from the registry keys SourceServer made.
                page.DoInit();
                CheckedListBox list = (CheckedListBox)page.Controls["lstDomains"];
                Assert.Equal(2, list.Items.Count);
                list.SetItemChecked(list.Items.IndexOf("b.com"), true);
                Assert.Equal(new[] { "b.com" }, page.GetSelectedDomainNames());
            }
        }

        [Fact]
        public void SettingsPageAcceptsValidSetupAndKeepsItsFields()
        {
            using (SourceServer s = new SourceServer())
            {
                s.AddDomain("new.com", "$virtual1");
                // The domain list already holds old.com, and the registry's new.com is checked
                // below, so the new domain does not clash with one already listed.
                File.WriteAllText(s.Folder["domainList.xml"], "<DomainList>\r\n<Domain name=\"old.com\" directory=\"Domains\\old.com\" />\r\n</DomainList>\r\n");
                Directory.CreateDirectory(s.Folder["Domains"]);
                WizardForm form = new WizardForm();
                form.PageChooseDomains.DoInit();
                ((CheckedListBox)form.PageChooseDomains.Controls["lstDomains"]).SetItemChecked(0, true);

                pSmarterMailSettings page = form.PageSmarterMailSettings;
                page.Controls["DomainListPath"].Text = s.Folder["domainList.xml"];
                page.Controls["DomainPath"].Text = s.Folder["Domains"];
                page.Controls["RelativeDomainPath"].Text = "Domains";
                Assert.True(page.DoValidate());
                Assert.Equal(s.Folder["domainList.xml"], page.DomainListPathName);
                Assert.Equal(s.Folder["Domains"], page.DomainPathName);
                Assert.Equal("Domains", page.RelativeDomainPathName);
                // These two defaults are read back unchanged, since no control for them is set.
                Assert.True(page.UseDefaultIP);
                Assert.False(page.UseDB);
            }
        }

        [Fact]
        public void ProgressPageCountsFinishedDomainsOnItsOwnThread()
        {
            // This setting is static, so it is restored in finally to keep it from reaching later
            // tests.
            bool check = Control.CheckForIllegalCrossThreadCalls;
            // a control touched from another thread throws, as under a debugger
            Control.CheckForIllegalCrossThreadCalls = true;
            using (SourceServer s = new SourceServer())
            using (Form host = new Form())
            using (Timer closer = new Timer { Interval = 100 })
            {
                s.AddDomain("run.com", "$virtual1");
                File.WriteAllText(s.Folder["domainList.xml"], "<DomainList>\r\n</DomainList>\r\n");
                Directory.CreateDirectory(s.Folder["Domains"]);
                WizardForm form = new WizardForm();
                form.PageChooseDomains.DoInit();
                ((CheckedListBox)form.PageChooseDomains.Controls["lstDomains"]).SetItemChecked(0, true);
                form.PageSmarterMailSettings.Controls["DomainListPath"].Text = s.Folder["domainList.xml"];
                form.PageSmarterMailSettings.Controls["DomainPath"].Text = s.Folder["Domains"];
                form.PageSmarterMailSettings.Controls["RelativeDomainPath"].Text = "Domains";
                // The source domain's address is $virtual1, so it needs this default IP.
                form.PageSmarterMailSettings.Controls["lstDefaultIP"].Text = "127.0.0.1";
                Assert.True(form.PageSmarterMailSettings.DoValidate());
                ((CheckBox)form.PageAboutToStart.Controls["chkTestMode"]).Checked = true;

                // Hosted in a shown Form, so its controls have window handles, as in the running
                // wizard.
                pProgress page = new pProgress { parentForm = form };
                host.Controls.Add(page);
                host.Show();
                // the end-of-run message is closed as it shows
                closer.Tick += (o, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) if (f != host) f.Close(); };
                closer.Start();
                try
                {
                    page.DoInit();
                    Stopwatch wait = Stopwatch.StartNew();
                    // Pumps messages until the page disables StopButton at the end of the run, or
                    // until 30 seconds pass.
                    while (page.Controls["StopButton"].Enabled && wait.ElapsedMilliseconds < 30000)
                        Application.DoEvents();
                    Assert.False(page.Controls["StopButton"].Enabled);
                    Assert.Equal("Finished 1 / 1 domains", page.Controls["lbl4_Status"].Text);
                }
                finally
                {
                    Control.CheckForIllegalCrossThreadCalls = check;
                    // The page subscribed to the shared singleton in DoInit. Removing its handler
                    // keeps later tests' transfers from calling into this disposed page.
                    ConversionUtilities.Utility.Instance().DomainFinish -= page.domainFinishHandler;
                }
            }
        }

        [Fact]
        public void OptionsPageValues()
        {
            pConversionOptions page = new pConversionOptions();
            // ThreadCount is text, with "6" as its default.
            Assert.Equal("6", page.ThreadCount);
            Assert.False(page.ConvertRootUser);
            page.Controls["altSMTPPort"].Text = "2525";
            Assert.Equal(2525, page.AlternateSMTPPort);
            // Text that is not a number gives 0 rather than throwing.
            page.Controls["altSMTPPort"].Text = "port";
            Assert.Equal(0, page.AlternateSMTPPort);
        }

        [Fact]
        public void WizardOpensOnWelcomeAndNextShowsTheIMailStopPage()
        {
            using (SourceServer s = new SourceServer())
            {
                s.AddDomain("a.com", "$virtual1");
                WizardForm form = new WizardForm();
                form.Show();
                try
                {
                    Assert.IsType<pWelcome>(form.CurrentPage);
                    Assert.False(form.Controls["btnBack"].Enabled);
                    // Going from Welcome to pIMailStop also sets that page's parentForm to this
                    // form.
                    Click(form, "btnNext");
                    Assert.IsType<pIMailStop>(form.CurrentPage);
                    Assert.Same(form, form.CurrentPage.parentForm);
                }
                finally
                {
                    form.Close();
                }
            }
        }

        [Fact]
        public void NextOnlyWhenPageValidatesAndProgressStatesOnLastPage()
        {
            using (SourceServer s = new SourceServer())
            {
                s.AddDomain("a.com", "$virtual1");
                StubPage first = new StubPage(), second = new StubPage { valid = true }, progress = new StubPage();
                // The last page passed in is treated as the progress page, whose buttons follow
                // progressStates.
                WizardForm form = new WizardForm(first, second, progress);
                form.Show();
                try
                {
                    Assert.Equal(1, first.inits);
                    // first is not yet valid, so Next leaves it in place.
                    Click(form, "btnNext");
                    Assert.Same(first, form.CurrentPage);

                    first.valid = true;
                    Click(form, "btnNext");
                    Assert.Same(second, form.CurrentPage);
                    Assert.Equal(1, second.inits);
                    // Back moves without validating.
                    Click(form, "btnBack");
                    Assert.Same(first, form.CurrentPage);
                    Click(form, "btnNext");
                    Click(form, "btnNext");
                    Assert.Same(progress, form.CurrentPage);
                    // On the last page, Next and Back are both turned off.
                    Assert.False(form.Controls["btnNext"].Enabled);
                    Assert.False(form.Controls["btnBack"].Enabled);

                    // While the last page shows, FrameUpdateButtons takes the buttons' state and
                    // text from progressStates, so a change there shows only after this call.
                    form.progressStates.backButtonState.enabled = true;
                    form.progressStates.cancelButtonState.text = "Finish";
                    form.FrameUpdateButtons();
                    Assert.True(form.Controls["btnBack"].Enabled);
                    Assert.Equal("Finish", form.Controls["btnCancel"].Text);
                }
                finally
                {
                    form.Close();
                }
            }
        }
    }
}
