using System.Runtime.InteropServices;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace PrivoRia.Regions
{
  public partial class DesktopMailMergeRegion2
  {
    /// <summary>
    /// True while the mail-item handlers are attached to _mailItem.
    /// </summary>
    bool mailItemEventsAttached;

    /// <summary>
    /// Created by the forms manager for a desktop mail merge (v2) draft. Builds the designer
    /// controls (InitializeComponent also attaches Load) and attaches the form and panel
    /// handlers. Each form event that can find the draft (InitializeMailItem) is followed by
    /// AttachMailItemEvents, so the draft's Send and Close reach the region once it is known.
    /// </summary>
    public DesktopMailMergeRegion2()
    {
      InitializeComponent();

      ADXBeforeFormShow += DesktopMailMergeRegion2_ADXBeforeFormShow;
      ADXBeforeFormShow += AttachMailItemEvents;
      ADXAfterFormShow += DesktopMailMergeRegion2_ADXAfterFormShow;
      Activated += DesktopMailMergeRegion2_Activated;
      Activated += (sender, e) => AttachMailItemEvents();
      ADXInspectorActivate += DesktopMailMergeRegion2_ADXInspectorActivate;
      ADXInspectorActivate += (sender, args) => AttachMailItemEvents();

      dmmControl1.EditTemplate += dmmControl1_EditTemplate;
      dmmControl1.ImportCsv += dmmControl1_ImportCsv;
      dmmControl1.InsertHtml += dmmControl1_InsertHtml;
      dmmControl1.ImportHtml += dmmControl1_ImportHtml;
      dmmControl1.LogOut += dmmControl1_LogOut;
      dmmControl1.PreviewEmail += dmmControl1_PreviewEmail;
      dmmControl1.SearchQueryChanged += dmmControl1_SearchQueryChanged;
      dmmControl1.SearchFilterChanged += dmmControl1_SearchFilterChanged;
      dmmControl1.SettingsChanged += dmmControl1_SettingsChanged;
      dmmControl1.TrackingOptionsChanged += dmmControl1_TrackingOptionsChanged;
    }

    void AttachMailItemEvents()
    {
      if (_mailItem == null || mailItemEventsAttached)
        return;

      using (Log.VerboseCall())
      {
        try
        {
          ((Outlook.ItemEvents_10_Event)_mailItem).Send += mailItem_Send;
          ((Outlook.ItemEvents_10_Event)_mailItem).Close += mailItem_Close;
          mailItemEventsAttached = true;
        }
        catch (System.Exception e)
        {
          Log.Error(e);
        }
      }
    }

    /// <summary>
    /// Unhooks the draft's events and releases it; InitializeMailItem fetches it again when the
    /// region next needs it.
    /// </summary>
    void ReleaseMailItem()
    {
      using (Log.VerboseCall())
      {
        try
        {
          if (_mailItem == null)
            return;

          if (mailItemEventsAttached)
          {
            ((Outlook.ItemEvents_10_Event)_mailItem).Send -= mailItem_Send;
            ((Outlook.ItemEvents_10_Event)_mailItem).Close -= mailItem_Close;
            mailItemEventsAttached = false;
          }

          Marshal.ReleaseComObject(_mailItem);
          _mailItem = null;
        }
        catch (System.Exception e)
        {
          Log.Error(e);
        }
      }
    }
  }
}
