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
        }
    }
}
