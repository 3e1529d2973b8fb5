/*
 * Wizard page that runs the conversion and shows its progress. DoInit starts RunThread on a
 * background thread and starts a 250 ms timer. RunThread copies the other pages' settings into the
 * shared Utility singleton, queues each selected domain for multi-threaded transfer and waits for
 * the worker pool to empty. Each DomainFinish event advances the finished/total count on the
 * page's thread, while the timer mirrors the pool's domains and the shared log.
 */
namespace ConversionWizard.Controls
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;

	public class pProgress : pBase
	{
		private System.Windows.Forms.TextBox txtLog;
		private System.Windows.Forms.ListBox lbCurrentThreads;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.ProgressBar pbStatusBar;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label lbl4_Status;
		private System.Windows.Forms.Button StopButton;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private System.Threading.Thread ConversionThread = null;

		public ConversionUtilities.DomainFinishEventHandler domainFinishHandler;
		public bool HasAttachedFinish = false;
		/// <summary>
		/// Reset to 0 by RunThread and raised by DomainFinished; reaching total, the number of
		/// selected domains, switches the buttons to done.
		/// </summary>
		protected int finished = 0;
		private System.Windows.Forms.Timer timer2;
		protected int total = 0;

		public System.Windows.Forms.TextBox LogControl
		{
			get
			{
				return txtLog;
			}
		}

		/// <summary>
		/// Static and shared by all instances: DoInit starts a run only while it is false, and sets
		/// it true before doing anything else.
		/// </summary>
		public static bool AlreadyRun = false;
		
		public pProgress() : base()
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
			this.components = new System.ComponentModel.Container();
			this.txtLog = new System.Windows.Forms.TextBox();
			this.lbCurrentThreads = new System.Windows.Forms.ListBox();
			this.label18 = new System.Windows.Forms.Label();
			this.pbStatusBar = new System.Windows.Forms.ProgressBar();
			this.label6 = new System.Windows.Forms.Label();
			this.lbl4_Status = new System.Windows.Forms.Label();
			this.StopButton = new System.Windows.Forms.Button();
			this.timer2 = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// txtLog
			// 
			this.txtLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtLog.BackColor = System.Drawing.Color.White;
			this.txtLog.Location = new System.Drawing.Point(316, 34);
			this.txtLog.Multiline = true;
			this.txtLog.Name = "txtLog";
			this.txtLog.ReadOnly = true;
			this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtLog.Size = new System.Drawing.Size(248, 171);
			this.txtLog.TabIndex = 4;
			// 
			// lbCurrentThreads
			// 
			this.lbCurrentThreads.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.lbCurrentThreads.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lbCurrentThreads.IntegralHeight = false;
			this.lbCurrentThreads.Location = new System.Drawing.Point(174, 36);
			this.lbCurrentThreads.Name = "lbCurrentThreads";
			this.lbCurrentThreads.Size = new System.Drawing.Size(130, 171);
			this.lbCurrentThreads.TabIndex = 17;
			// 
			// label18
			// 
			this.label18.BackColor = System.Drawing.Color.White;
			this.label18.Location = new System.Drawing.Point(171, 10);
			this.label18.Name = "label18";
			this.label18.Size = new System.Drawing.Size(86, 23);
			this.label18.TabIndex = 13;
			this.label18.Text = "Current Threads";
			this.label18.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// pbStatusBar
			// 
			this.pbStatusBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pbStatusBar.Location = new System.Drawing.Point(174, 211);
			this.pbStatusBar.Name = "pbStatusBar";
			this.pbStatusBar.Size = new System.Drawing.Size(259, 24);
			this.pbStatusBar.TabIndex = 16;
			// 
			// label6
			// 
			this.label6.BackColor = System.Drawing.Color.White;
			this.label6.Location = new System.Drawing.Point(313, 10);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(86, 23);
			this.label6.TabIndex = 9;
			this.label6.Text = "Log";
			this.label6.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// lbl4_Status
			// 
			this.lbl4_Status.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lbl4_Status.BackColor = System.Drawing.Color.White;
			this.lbl4_Status.Location = new System.Drawing.Point(171, 238);
			this.lbl4_Status.Name = "lbl4_Status";
			this.lbl4_Status.Size = new System.Drawing.Size(393, 23);
			this.lbl4_Status.TabIndex = 18;
			// 
			// StopButton
			// 
			this.StopButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.StopButton.Location = new System.Drawing.Point(452, 209);
			this.StopButton.Name = "StopButton";
			this.StopButton.Size = new System.Drawing.Size(112, 23);
			this.StopButton.TabIndex = 21;
			this.StopButton.Text = "Stop Conversion";
			this.StopButton.Click += new System.EventHandler(this.StopButton_Click);
			// 
			// timer2
			// 
			this.timer2.Interval = 250;
			this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
			// 
			// pProgress
			// 
			this.BackgroundImage = global::ConversionWizard.Properties.Resources.wizardPanel_BackgroundImage;
			this.Controls.Add(this.StopButton);
			this.Controls.Add(this.lbCurrentThreads);
			this.Controls.Add(this.label18);
			this.Controls.Add(this.pbStatusBar);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.lbl4_Status);
			this.Controls.Add(this.txtLog);
			this.Name = "pProgress";
			this.Size = new System.Drawing.Size(580, 270);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Events
		/// <summary>
		/// Raised through Utility.DomainFinish once per transferred domain, on the worker's
		/// thread; the count and the controls are updated on the page's own thread.
		/// </summary>
		private void DomainFinished(ConversionUtilities.DomainFinishEventArgs e)
		{
			if (this.InvokeRequired)
			{
				try
				{
					this.BeginInvoke(new ConversionUtilities.DomainFinishEventHandler(DomainFinished), new object[] { e });
				}
				catch (InvalidOperationException)
				{
					// the wizard was closed while the run went on: no page is left to update
				}
				return;
			}
			finished++;
			try
			{
				// Percent truncated to a whole number: 3 of 8 gives 3 / 8 * 100 = 37.5, shown as
				// 37. Any exception from setting the value is swallowed, so the label and finish
				// check still run.
				pbStatusBar.Value = (int)((float)finished / total * 100);
			}
			catch {}
			lbl4_Status.Text = String.Format("Finished {0} / {1} domains", finished, total);
			if (finished >= total) 
			{
				SetButtonsToDone();
			}
		}

		public override void DoInit()
		{
			if (!AlreadyRun) 
			{
				AlreadyRun = true;
				// Skips subscribing when a handler is already attached, so one domain never counts
				// twice.
				if (!HasAttachedFinish) 
				{
					domainFinishHandler = new ConversionUtilities.DomainFinishEventHandler(DomainFinished);
					ConversionUtilities.Utility.Instance().DomainFinish += domainFinishHandler;
					HasAttachedFinish = true;
				}
				ConversionUtilities.Utility.Instance().DestinationIP = parentForm.PageSmarterMailSettings.DestinationServerIP.Length == 0 ? "localhost" : parentForm.PageSmarterMailSettings.DestinationServerIP;

				// run this puppy
				ConversionThread = new System.Threading.Thread(new System.Threading.ThreadStart(RunThread));
				ConversionThread.Start();
				timer2.Start();
				parentForm.progressStates.backButtonState.enabled = true;
				parentForm.FrameUpdateButtons();
			}
		}

		private void RunThread()
		{
			try 
			{
				string[] domainErrors = null;

				ConversionUtilities.Utility.Instance().sbLog.Length = 0;

				// Settings are copied into the singleton before any domain is handed over, so
				// every transfer sees the same values.
				ConversionUtilities.Utility.Instance().includeRootUser = parentForm.PageConversionOptions.ConvertRootUser;
				ConversionUtilities.Utility.Instance().testMode = parentForm.PageAboutToStart.TestMode;
				ConversionUtilities.Utility.Instance().altSMTPPort = parentForm.PageConversionOptions.AlternateSMTPPort;
				DateTime started = DateTime.Now;
				ConversionUtilities.Utility.Instance().Log("Started at " + started.ToString());
				// Non-numeric thread count text throws here and ends the whole run in the fatal
				// handler below, before any domain is sent.
				ConversionUtilities.Utility.Instance().MaxThreads = Convert.ToInt32(parentForm.PageConversionOptions.ThreadCount);

				finished = 0;
				total = parentForm.PageChooseDomains.GetSelectedDomainNames().Length;

				ArrayList domainsList = new ArrayList();
				domainsList.AddRange(parentForm.PageChooseDomains.GetSelectedDomainNames());
				// A default IP that doesn't parse also throws before any transfer and is logged as
				// fatal.
				System.Net.IPAddress defaultIP = System.Net.IPAddress.Parse(parentForm.PageSmarterMailSettings.DefaultIP);
				foreach (string d in domainsList)
				{
					try 
					{
						// Any exception while loading or queueing this domain is logged below, and
						// the loop moves on to the next domain.
						ConversionUtilities.Domain domain = ConversionUtilities.Utility.Instance().GetDomain(d, out domainErrors, defaultIP, parentForm.PageSmarterMailSettings.UseActiveDirectory, parentForm.PageSmarterMailSettings.UseDB);
						if (parentForm.PageSmarterMailSettings.UseDefaultIP)
						{
							domain.IP = defaultIP;
						}
						// Passes the domain list path unchanged, plus relative and full paths with
						// the domain name appended.
						ConversionUtilities.Utility.Instance().TransferDomain_MultiThreaded(new ConversionUtilities.DomainTransferInfo(parentForm.PageSmarterMailSettings.DomainListPathName, 
							System.IO.Path.Combine(parentForm.PageSmarterMailSettings.RelativeDomainPathName, domain.Name),
							domain,
							System.IO.Path.Combine(parentForm.PageSmarterMailSettings.DomainPathName, domain.Name)));
					}
					catch (Exception ex)
					{
						Log(String.Format("DOMAIN TRANSFER FAILED: {0} - {1}", d, ex.Message), ex);
					}
				}


				// Polls every 200 ms until the worker pool is empty, so the end time logged below
				// covers all transfers.
				while (ConversionUtilities.Utility.Instance().ThreadPool.Count > 0)
				{
					System.Threading.Thread.Sleep(200);
				}
				ConversionUtilities.Utility.Instance().Log("Ended at " + DateTime.Now.ToString());

				// Shown from the page's own thread: a second message loop on this worker thread
				// competes with it for the window system's events and can hang both.
				this.Invoke(new MethodInvoker(delegate { MessageBox.Show(String.Format("The conversion has finished.\r\n\r\nStarted: {0}\r\nEnded: {1}", started, DateTime.Now), this.Text); }));
			}
			catch (Exception ex)
			{
				Log("FATAL EXCEPTION!!!\r\n" + ex.ToString());
			}

			// Runs after success and after a fatal error alike, on the page's own thread.
			try
			{
				this.BeginInvoke(new MethodInvoker(delegate { StopButton.Enabled = false; }));
			}
			catch (InvalidOperationException)
			{
				// the wizard was closed while the run went on
			}
		}
	
		private void SetButtonsToDone()
		{
			// Cancel becomes Finish and Next is disabled, leaving Finish or Back as the ways out.
			parentForm.progressStates.cancelButtonState.text = "Finish";
			parentForm.progressStates.cancelButtonState.enabled = true;
			parentForm.progressStates.backButtonState.enabled = true;
			parentForm.progressStates.nextButtonState.enabled = false;
			parentForm.FrameUpdateButtons();
		}

		private void Log(string Text, Exception ex)
		{
			// Each line break in the exception text and stack trace gets a tab after it, so a
			// multi-line trace sits indented under the message.
			Log(String.Format("{0}:\r\n\t{1}\r\n\r\n\tSTACK TRACE:\r\n\t{2}", Text, ex.ToString().Replace("\r\n", "\r\n\t"), ex.StackTrace.Replace("\r\n", "\r\n\t")));
		}

		private void Log(string text)
		{
			ConversionUtilities.Utility.Instance().Log(text);
		}


		#endregion

		private void StopButton_Click(object sender, System.EventArgs e)
		{
			if (MessageBox.Show("Are you sure you want to abort this process?", "Abort Process", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				// The handler is removed first so workers finishing during the abort no longer
				// touch the count or buttons.
				ConversionUtilities.Utility.Instance().DomainFinish -= domainFinishHandler;
				HasAttachedFinish = false;
				try
				{
					ConversionThread.Abort();
				}
				catch (Exception ex)
				{
					MessageBox.Show("Failed to abort:\r\n\t" + ex.ToString().Replace("\r\n", "\r\n\t"));
				}
				
				// Workers are aborted one by one; failures are ignored so the rest still get
				// aborted. A copy taken under the pool's lock is walked, as each aborted worker
				// removes itself from the pool.
				object[] workers;
				lock (ConversionUtilities.Utility.Instance().ThreadPoolLockObj)
				{
					workers = ConversionUtilities.Utility.Instance().ThreadPool.ToArray();
				}
				foreach (System.Threading.Thread worker in workers)
				{
					try
					{
						worker.Abort();
					}
					catch{}
				}

				StopButton.Enabled = false;
				SetButtonsToDone();
			}
		}

		private void timer2_Tick(object sender, System.EventArgs e)
		{
			// Runs every 250 ms on the page's thread; the list is rebuilt from scratch from the
			// domains now in the pool.
			lbCurrentThreads.Items.Clear();
			foreach (string i in GetCurrentDomains())
			{
				lbCurrentThreads.Items.Add(i);
			}

			string sNewLogText = ConversionUtilities.Utility.Instance().sbLog.ToString();
			// The box is rewritten only when the shared text changed, so an idle tick leaves the
			// scroll position alone.
			if (sNewLogText != LogControl.Text)
			{
				LogControl.Text = sNewLogText;
				// scroll to bottom
				LogControl.SelectionStart = Math.Max(0, LogControl.Text.Length - 1);    // Set the current caret position to the end
				LogControl.ScrollToCaret(); 
			}
		}


		private string [] GetCurrentDomains()
		{
			ArrayList doms = new ArrayList();
			lock (ConversionUtilities.Utility.Instance().ThreadPoolLockObj) 
			{
				foreach (System.Threading.Thread t in ConversionUtilities.Utility.Instance().ThreadPool)
				{
					try 
					{
						// ThreadInfo is looked up by the worker's Name; a worker with no entry, or
						// one that isn't transfer info, throws and is left out.
						ConversionUtilities.DomainTransferInfo dti = (ConversionUtilities.DomainTransferInfo) ConversionUtilities.Utility.Instance().ThreadInfo[t.Name];
						doms.Add(dti.Domain.Name);
					}
					catch {}
				}
			}
			return (string[])doms.ToArray(typeof(string));
		}
	}
}
