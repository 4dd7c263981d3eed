using System;
using System.Windows.Forms;
using System.Xml;
using PrivoRia.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace PrivoRia
{
    public partial class AddinModule
    {
        /// <summary>
        /// Reads the version document (urlVersionCheck) and compares its version with the running
        /// add-in. UpdateAvailable is true for a newer version, false otherwise, and stays null when
        /// the document can't be read. A newer version is offered in CMUpdate with the document's
        /// release notes, unless the reminder date the user snoozed to is still ahead.
        /// </summary>
        internal void CheckForUpdate()
        {
            using (Log.InfoCall())
            {
                Outlook.Explorer _explorer = null;
                try
                {
                    XmlDocument versionDocument = new XmlDocument();
                    versionDocument.Load(urlVersionCheck);

                    Version latest = new Version(versionDocument.DocumentElement["version"].InnerText);
                    UpdateAvailable = latest.CompareTo(GetAddinVersion()) > 0;
                    Log.InfoFormat("Latest version: {0}; running: {1}; update reminder: {2}", latest, GetAddinVersion(), Settings.UpdateReminder);

                    if (UpdateAvailable == true && Settings.UpdateReminder <= DateTime.Now)
                    {
                        _explorer = OutlookApp.ActiveExplorer();
                        using (CMUpdate update = new CMUpdate(Settings))
                        {
                            update.SetReleaseNotes(versionDocument.DocumentElement["releasenotes"]);
                            update.ShowDialog(_explorer as IWin32Window);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                finally
                {
                    if (_explorer != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(_explorer);
                        _explorer = null;
                    }
                }
            }
        }
    }
}
