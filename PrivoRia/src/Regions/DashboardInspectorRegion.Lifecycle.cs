/*
 * Sets up the dashboard region shown in an inspector window. The form's lifecycle events go to the
 * region's own handlers, while the button, web browser and timer events go to a shared
 * DashboardHelper built over the same controls and timers.
 */
namespace PrivoRia.Regions
{
    public partial class DashboardInspectorRegion
    {
        /// <summary>
        /// Created by the forms manager for each mail or appointment window. Builds the designer
        /// controls and attaches the form's own handlers, as DashboardExplorerRegion does.
        /// </summary>
        public DashboardInspectorRegion()
        {
            InitializeComponent();

            this.Activated += DashboardInspectorRegion_Activated;
            this.ADXBeforeFormShow += DashboardInspectorRegion_ADXBeforeFormShow;
            this.ADXAfterFormShow += DashboardInspectorRegion_ADXAfterFormShow;
            this.ADXCloseButtonClick += DashboardInspectorRegion_ADXCloseButtonClick;
            this.ADXPostMessageReceived += DashboardInspectorRegion_ADXPostMessageReceived;
            this.Load += DashboardInspectorRegion_Load;
            this.SizeChanged += DashboardInspectorRegion_SizeChanged;
            this.Disposed += DashboardInspectorRegion_Disposed;

            // The helper must exist before the next lines run, because they subscribe its instance
            // methods. With DashboardHelper still null, creating those delegates would throw a
            // NullReferenceException.
            DashboardHelper = new PrivoRia.Objects.DashboardHelper(this.webBrowserDashboard, PrivoRia.Objects.DashboardHelper.ContainerTypes.InspectorRegion,
                this.panelGetStarted, this.picBoxLoading, this.timerReAttachHtmlElementsEventHandlers, this.timerFailedToLoad, this.panelErrorMessage);
            this.btnGetStarted.Click += DashboardHelper.btnGetStarted_Click;
            // The browser's load events go to the helper, which was given the loading picture,
            // error panel and get-started panel to switch between.
            this.webBrowserDashboard.DocumentCompleted += DashboardHelper.webBrowserDashboard_DocumentCompleted;
            this.webBrowserDashboard.ProgressChanged += DashboardHelper.webBrowserDashboard_ProgressChanged;
            // These are the same timer objects passed to the helper's constructor, so the helper
            // handles the ticks of the timers it was handed.
            this.timerFailedToLoad.Tick += DashboardHelper.timerFailedToLoad_Tick;
            this.timerReAttachHtmlElementsEventHandlers.Tick += DashboardHelper.timerReAttachHtmlElementsEventHandlers_Tick;
        }
    }
}
