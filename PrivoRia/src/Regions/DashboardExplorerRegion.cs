/*
 * Hosts the sidebar dashboard in an Add-in Express Outlook explorer region. A WebBrowser sits in a
 * panel alongside a get-started panel, a loading image and an error panel. The constructor builds
 * the controls, subscribes the region's lifecycle events and hands those controls and both timers
 * to a DashboardHelper, which handles the browser events, the get-started button and the timer
 * ticks. The Load event sets Loaded, prepares the get-started panel and links the region to its
 * ExplorerWrapper. The show handlers skip their work until Loaded is true, and the show and close
 * handlers keep the sidebar toggle in step.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AddinExpress.OL;
using PrivoRia.Objects;
using PrivoRia.Properties;
using Timer = System.Windows.Forms.Timer;

namespace PrivoRia.Regions
{
    public class DashboardExplorerRegion : ADXOlForm
    {
        // @formatter:off
        #region Logger
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("AddIn.DashboardExplorerRegion");
        #endregion Logger
        // @formatter:on

        private IContainer components;
        private ToolTip toolTipStatsControl;
        /// <summary>
        /// Ticks every 1000 ms, as set in InitializeComponent; its Tick is handled by
        /// DashboardHelper.
        /// </summary>
        private Timer timerReAttachHtmlElementsEventHandlers;
        /// <summary>
        /// Ticks after 30000 ms, as set in InitializeComponent; its Tick is handled by
        /// DashboardHelper.
        /// </summary>
        private Timer timerFailedToLoad;
        private FlowLayoutPanel flowLayoutPanelWrapper;
        private Panel panelWebBrowserContainer;
        private Panel panelGetStarted;
        private Label lblWarning;
        private Button btnGetStarted;
        private PictureBox pictureBox1;
        private Panel panelErrorMessage;
        private Button btnConnect;
        private Label lblErrorMessage;
        private PictureBox picBoxLoading;
        private WebBrowser webBrowserDashboard;
        private Panel panelAnalyticsLogoWrapper;
        private Panel panelAnalyticsLogo;

        /// <summary>
        /// Set to true when the user closes the region with its close button.
        /// </summary>
        private bool CloseButtonClicked { get; set; }
        internal DashboardHelper DashboardHelper { get; set; }

        public DashboardExplorerRegion()
        {
            // Must run first: the event subscriptions and the DashboardHelper below use controls
            // and timers that are null until it creates them.
            InitializeComponent();

            SizeChanged += DashboardExplorerRegion_SizeChanged;
            // Event handling
            this.ADXBeforeFormShow += DashboardExplorerRegion_ADXBeforeFormShow;
            this.ADXAfterFormShow += DashboardExplorerRegion_ADXAfterFormShow;
            this.ADXCloseButtonClick += DashboardExplorerRegion_ADXCloseButtonClick;
            this.Load += DashboardExplorerRegion_Load;
            this.ADXFolderSwitch += DashboardExplorerRegion_ADXFolderSwitch;

            // The helper gets the browser plus every panel and timer it switches between, so it
            // can drive the view without reaching back into this form.
            DashboardHelper = new DashboardHelper(
                this.webBrowserDashboard,
                DashboardHelper.ContainerTypes.ExplorerRegion,
                this.panelGetStarted,
                this.picBoxLoading,
                this.timerReAttachHtmlElementsEventHandlers,
                this.timerFailedToLoad,
                this.panelErrorMessage
            );

            // These handlers are instance methods of the helper, so they can only be subscribed
            // after it has been built.
            this.btnGetStarted.Click += DashboardHelper.btnGetStarted_Click;
            this.webBrowserDashboard.DocumentCompleted += DashboardHelper.webBrowserDashboard_DocumentCompleted;
            this.webBrowserDashboard.ProgressChanged += DashboardHelper.webBrowserDashboard_ProgressChanged;
            this.timerFailedToLoad.Tick += DashboardHelper.timerFailedToLoad_Tick;
            this.timerReAttachHtmlElementsEventHandlers.Tick += DashboardHelper.timerReAttachHtmlElementsEventHandlers_Tick;
        }

        private void DashboardExplorerRegion_ADXFolderSwitch(object sender, ADXFolderSwitchEventArgs args)
        {
            // Hides the region whenever the explorer switches to the Outbox.
            if (OutlookUtility.IsOutbox(ExplorerObj as Microsoft.Office.Interop.Outlook._Explorer))
            {
                Hide();
            }
        }

        /// <summary>
        /// Set in Load only when a wrapper for this region's explorer is found; otherwise it stays
        /// null.
        /// </summary>
        internal ExplorerWrapper explorerWrapper { get; private set; }

        internal bool Initialized { get; set; }
        /// <summary>
        /// Set at the start of Load; both show handlers return early while it is false.
        /// </summary>
        internal bool Loaded { get; set; }

        /// <summary>
        /// On Outlook 2007 the command bar captions are set directly; other versions invalidate the
        /// ribbon button so it is refreshed.
        /// </summary>
        private void DashboardExplorerRegion_ADXAfterFormShow()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (!Loaded)
                    {
                        Log.Verbose("Not loaded - leaving");
                        return;
                    }

                    if (AddinModule.CurrentInstance.IsOutlook2007)
                    {
                        AddinModule.CurrentInstance.adxCommandBarButtonBarSidebar.Caption = "Hide Sidebar";
                        AddinModule.CurrentInstance.adxCommandBarButtonSidebar.Caption = "Hide Sidebar";
                    }
                    else
                    {
                        AddinModule.CurrentInstance.adxRBExplorerHideSidebar.Invalidate();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        private void DashboardExplorerRegion_ADXBeforeFormShow()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // For the Outbox it returns before the staging suffix or width are applied.
                    if (OutlookUtility.IsOutbox(ExplorerObj as Microsoft.Office.Interop.Outlook._Explorer)) return;

                    if(AddinModule.CurrentInstance.Settings != null)
                    {
                        if(AddinModule.CurrentInstance.Settings.IsStaging)
                        {
                            // The Contains check stops the suffix being appended again each time
                            // the region is shown.
                            if (!this.Text.Contains("staging"))
                                this.Text += " (staging)";
                        }
                    }
                    

                    if (!Loaded)
                    {
                        Log.Verbose("Not loaded - leaving");
                        return;
                    }
                    //side bar width added
                    if (AddinModule.CurrentInstance.Settings != null) { 
                        // The width setting is only applied when the region's splitter is fixed.
                        if (AddinModule.CurrentInstance.adxOlFCIExplorerRegion.Splitter == ADXOlSplitterBehavior.adxSplitterFixed)
                        {
                            // A setting of "350" gives a width of 350; a null or non-numeric value
                            // makes Int32.Parse throw, the error is logged below and the width
                            // stays as it was.
                            this.Width = Int32.Parse(AddinModule.CurrentInstance.Settings.FixedSidebarWidth);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Mirrors the after-show handler, but sets the Outlook 2007 captions to Show Sidebar.
        /// </summary>
        private void DashboardExplorerRegion_ADXCloseButtonClick(object sender, ADXCloseButtonClickEventArgs e)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (AddinModule.CurrentInstance.IsOutlook2007)
                    {
                        AddinModule.CurrentInstance.adxCommandBarButtonBarSidebar.Caption = "Show Sidebar";
                        AddinModule.CurrentInstance.adxCommandBarButtonSidebar.Caption = "Show Sidebar";
                    }
                    else
                    {
                        AddinModule.CurrentInstance.adxRBExplorerHideSidebar.Invalidate();
                    }

                    CloseButtonClicked = true;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        private void DashboardExplorerRegion_Load(object sender, EventArgs e)
        {
            using (Log.DebugCall())
            {
                try
                {
                    // Loaded is set before LoadForm and the wrapper lookup, so it stays true even
                    // if the lookup below throws.
                    Loaded = true;
                    AddinModule.CurrentInstance.HasExplorerRegionCompletedFirstLoad = true;

                    LoadForm();

                    // The wrapper of this region's explorer takes the region and loads the
                    // sidebar; its selection changes are ignored until then.
                    AddinModule addin = AddinModule.CurrentInstance;
                    ExplorerWrapper wrapper;
                    // The lookup uses the explorer id found for this region's explorer. With no
                    // match, explorerWrapper stays null and InitializeRegion is not called. If
                    // ExplorerObj is not an Explorer, the hard cast throws and the catch logs it.
                    if (addin.wrappedExplorers.TryGetValue(addin.GetExplorerIdByMatchingExplorer((Microsoft.Office.Interop.Outlook.Explorer)ExplorerObj), out wrapper))
                    {
                        explorerWrapper = wrapper;
                        explorerWrapper.InitializeRegion();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        private void DashboardExplorerRegion_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                // With the designer sizes the wrapper is 731 high and its default margin gives a
                // vertical total of 6, so the browser height is 731 - 6 - 0 = 725 and the
                // container gets 725 - 6 = 719. Below 30, for example 20, the container is set to
                // 30.
                int dashboardMinHeight = 30;
                int opportunityBarHeight = 6;
                int transparentSpaceHeight = 0;

                int sumHeight = flowLayoutPanelWrapper.Height - flowLayoutPanelWrapper.Margin.Vertical -
                                transparentSpaceHeight;
                int webBrowserHeight = sumHeight - transparentSpaceHeight;

                panelWebBrowserContainer.Height = (webBrowserHeight < dashboardMinHeight)
                    ? dashboardMinHeight
                    : (webBrowserHeight - opportunityBarHeight);
            }
                catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Only asks DashboardHelper to navigate to the dashboard page with false; any error is
        /// logged and not rethrown.
        /// </summary>
        internal void InjectSalesforceQuickAddForm()
        {
            using (Log.DebugCall())
            {
                try
                {
                    DashboardHelper.NavigateToDashboardPage(false);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        private void LoadForm()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (AddinModule.CurrentInstance.Settings != null)
                    {
                        // Script errors are shown only when the settings enable them. With no
                        // settings, the designer value, suppressed, is kept.
                        webBrowserDashboard.ScriptErrorsSuppressed = !AddinModule.CurrentInstance.Settings.EnableScriptErrors;
                    }

                    // Once get-started is done, the panel is hidden and sent behind the browser,
                    // and no warning checks run.
                    if (AddinModule.CurrentInstance.IsGetStartedDoneWith)
                    {
                        // if already completed get started, hide
                        Log.Verbose("Hiding 'Getting started' panel...");
                        panelGetStarted.Visible = false;
                        panelGetStarted.SendToBack();
                        return;
                    }

                    // A visible warning means it was already decided on an earlier load, so its
                    // text is not evaluated again.
                    if (lblWarning.Visible) return;

                    // This shows the label's designer text, which asks the user to restart
                    // Outlook.
                    if (AddinModule.CurrentInstance.CheckOfficeRegistryKey())
                        lblWarning.Visible = true;

                    // If both checks hit, this message replaces the restart text in the same
                    // label.
                    if (!AddinModule.CurrentInstance.IsValidIEConfig()) // invalid version of IE
                    {
                        Log.Warn("Showing invalid IE version warning");
                        lblWarning.Text = "You are using an unsupported version of Internet Explorer. " +
                                          "Please upgrade to the latest version so you have " +
                                          "the best PrivoRia experience.";
                        lblWarning.Visible = true;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }


        #region Methods

        /// <summary>
        /// Release the unmanaged or managed resources created by the region.
        /// </summary>
        /// <param name="disposing">true to release managed and unmanaged resources; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The container holds the tooltip and both timers, which were created with it, so
            // disposing it releases them. The child controls are released by the base call.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initialize the components belonging to the region form.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DashboardExplorerRegion));
            this.toolTipStatsControl = new System.Windows.Forms.ToolTip(this.components);
            this.timerReAttachHtmlElementsEventHandlers = new System.Windows.Forms.Timer(this.components);
            this.timerFailedToLoad = new System.Windows.Forms.Timer(this.components);
            this.flowLayoutPanelWrapper = new System.Windows.Forms.FlowLayoutPanel();
            this.panelWebBrowserContainer = new System.Windows.Forms.Panel();
            this.panelGetStarted = new System.Windows.Forms.Panel();
            this.lblWarning = new System.Windows.Forms.Label();
            this.btnGetStarted = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panelErrorMessage = new System.Windows.Forms.Panel();
            this.btnConnect = new System.Windows.Forms.Button();
            this.lblErrorMessage = new System.Windows.Forms.Label();
            this.picBoxLoading = new System.Windows.Forms.PictureBox();
            this.webBrowserDashboard = new System.Windows.Forms.WebBrowser();
            this.panelAnalyticsLogoWrapper = new System.Windows.Forms.Panel();
            this.panelAnalyticsLogo = new System.Windows.Forms.Panel();
            this.flowLayoutPanelWrapper.SuspendLayout();
            this.panelWebBrowserContainer.SuspendLayout();
            this.panelGetStarted.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panelErrorMessage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxLoading)).BeginInit();
            this.panelAnalyticsLogoWrapper.SuspendLayout();
            this.SuspendLayout();
            // 
            // timerReAttachHtmlElementsEventHandlers
            // 
            this.timerReAttachHtmlElementsEventHandlers.Interval = 1000;
            // 
            // timerFailedToLoad
            // 
            this.timerFailedToLoad.Interval = 30000;
            // 
            // flowLayoutPanelWrapper
            // 
            this.flowLayoutPanelWrapper.BackColor = System.Drawing.Color.White;
            this.flowLayoutPanelWrapper.Controls.Add(this.panelWebBrowserContainer);
            this.flowLayoutPanelWrapper.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanelWrapper.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanelWrapper.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanelWrapper.Name = "flowLayoutPanelWrapper";
            this.flowLayoutPanelWrapper.Size = new System.Drawing.Size(287, 731);
            this.flowLayoutPanelWrapper.TabIndex = 3;
            // 
            // panelWebBrowserContainer
            // 
            this.panelWebBrowserContainer.Controls.Add(this.panelGetStarted);
            this.panelWebBrowserContainer.Controls.Add(this.panelErrorMessage);
            this.panelWebBrowserContainer.Controls.Add(this.picBoxLoading);
            this.panelWebBrowserContainer.Controls.Add(this.webBrowserDashboard);
            this.panelWebBrowserContainer.Location = new System.Drawing.Point(0, 3);
            this.panelWebBrowserContainer.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.panelWebBrowserContainer.Name = "panelWebBrowserContainer";
            this.panelWebBrowserContainer.Size = new System.Drawing.Size(285, 575);
            this.panelWebBrowserContainer.TabIndex = 4;
            // 
            // panelGetStarted
            // 
            this.panelGetStarted.BackColor = System.Drawing.Color.White;
            this.panelGetStarted.Controls.Add(this.lblWarning);
            this.panelGetStarted.Controls.Add(this.btnGetStarted);
            this.panelGetStarted.Controls.Add(this.pictureBox1);
            this.panelGetStarted.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelGetStarted.Location = new System.Drawing.Point(0, 0);
            this.panelGetStarted.Name = "panelGetStarted";
            this.panelGetStarted.Size = new System.Drawing.Size(285, 575);
            this.panelGetStarted.TabIndex = 5;
            // 
            // lblWarning
            // 
            this.lblWarning.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblWarning.ForeColor = System.Drawing.Color.Maroon;
            this.lblWarning.Location = new System.Drawing.Point(34, 121);
            this.lblWarning.Name = "lblWarning";
            this.lblWarning.Size = new System.Drawing.Size(206, 165);
            this.lblWarning.TabIndex = 4;
            this.lblWarning.Text = "PrivoRia has modified a few settings so it works with Outlook as you expect!" +
    " You will need to restart Outlook for these changes to take effect.";
            this.lblWarning.Visible = false;
            // 
            // btnGetStarted
            // 
            this.btnGetStarted.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnGetStarted.Location = new System.Drawing.Point(87, 78);
            this.btnGetStarted.Name = "btnGetStarted";
            this.btnGetStarted.Size = new System.Drawing.Size(100, 28);
            this.btnGetStarted.TabIndex = 3;
            this.btnGetStarted.Text = "Get Started!";
            this.btnGetStarted.UseVisualStyleBackColor = true;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::PrivoRia.Properties.Resources.PrivoRia_Logo_03;
            this.pictureBox1.Location = new System.Drawing.Point(34, 18);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(206, 51);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // panelErrorMessage
            // 
            this.panelErrorMessage.Controls.Add(this.btnConnect);
            this.panelErrorMessage.Controls.Add(this.lblErrorMessage);
            this.panelErrorMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelErrorMessage.Location = new System.Drawing.Point(0, 0);
            this.panelErrorMessage.Name = "panelErrorMessage";
            this.panelErrorMessage.Size = new System.Drawing.Size(285, 575);
            this.panelErrorMessage.TabIndex = 8;
            this.panelErrorMessage.Visible = false;
            // 
            // btnConnect
            // 
            this.btnConnect.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnConnect.Location = new System.Drawing.Point(92, 84);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(100, 28);
            this.btnConnect.TabIndex = 1;
            this.btnConnect.Text = "Connect";
            this.btnConnect.UseVisualStyleBackColor = true;
            // 
            // lblErrorMessage
            // 
            this.lblErrorMessage.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblErrorMessage.Location = new System.Drawing.Point(3, 9);
            this.lblErrorMessage.Name = "lblErrorMessage";
            this.lblErrorMessage.Size = new System.Drawing.Size(279, 72);
            this.lblErrorMessage.TabIndex = 0;
            this.lblErrorMessage.Text = "The PrivoRia Sidebar failed to load. Please try to Connect using the button " +
    "below.";
            // 
            // picBoxLoading
            // 
            this.picBoxLoading.Dock = System.Windows.Forms.DockStyle.Fill;
            this.picBoxLoading.Image = global::PrivoRia.Properties.Resources.Loading_Circle;
            this.picBoxLoading.Location = new System.Drawing.Point(0, 0);
            this.picBoxLoading.Name = "picBoxLoading";
            this.picBoxLoading.Size = new System.Drawing.Size(285, 575);
            this.picBoxLoading.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picBoxLoading.TabIndex = 7;
            this.picBoxLoading.TabStop = false;
            // 
            // webBrowserDashboard
            // 
            this.webBrowserDashboard.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowserDashboard.Location = new System.Drawing.Point(0, 0);
            this.webBrowserDashboard.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowserDashboard.Name = "webBrowserDashboard";
            this.webBrowserDashboard.ScriptErrorsSuppressed = true;
            this.webBrowserDashboard.Size = new System.Drawing.Size(285, 575);
            this.webBrowserDashboard.TabIndex = 6;
            // 
            // panelAnalyticsLogoWrapper
            // 
            this.panelAnalyticsLogoWrapper.BackColor = System.Drawing.Color.White;
            this.panelAnalyticsLogoWrapper.Controls.Add(this.panelAnalyticsLogo);
            this.panelAnalyticsLogoWrapper.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelAnalyticsLogoWrapper.Location = new System.Drawing.Point(0, 731);
            this.panelAnalyticsLogoWrapper.Name = "panelAnalyticsLogoWrapper";
            this.panelAnalyticsLogoWrapper.Size = new System.Drawing.Size(287, 19);
            this.panelAnalyticsLogoWrapper.TabIndex = 4;
            // 
            // panelAnalyticsLogo
            // 
            this.panelAnalyticsLogo.BackgroundImage = global::PrivoRia.Properties.Resources.AnalyticsByPrivoRia2;
            this.panelAnalyticsLogo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.panelAnalyticsLogo.Location = new System.Drawing.Point(10, 0);
            this.panelAnalyticsLogo.Name = "panelAnalyticsLogo";
            this.panelAnalyticsLogo.Size = new System.Drawing.Size(273, 19);
            this.panelAnalyticsLogo.TabIndex = 1;
            // 
            // DashboardExplorerRegion
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(287, 750);
            this.Controls.Add(this.flowLayoutPanelWrapper);
            this.Controls.Add(this.panelAnalyticsLogoWrapper);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "DashboardExplorerRegion";
            this.Text = "PrivoRia";
            this.flowLayoutPanelWrapper.ResumeLayout(false);
            this.panelWebBrowserContainer.ResumeLayout(false);
            this.panelGetStarted.ResumeLayout(false);
            this.panelGetStarted.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panelErrorMessage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picBoxLoading)).EndInit();
            this.panelAnalyticsLogoWrapper.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion Methods

    }
}
