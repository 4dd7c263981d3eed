using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;

namespace PrivoRia
{
    partial class FolderWrapper
    {
        /// <summary>
        /// Watches the folder's Items for new mails. The timer is created stopped; ItemAdd starts
        /// it for each queued mail.
        /// </summary>
        internal FolderWrapper(Folder folder)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    folderPath = folder.FolderPath;
                    entryIdsToBeSavedList = new List<KeyValuePair<string, string>>();

                    timerTrySave = new Timer();
                    timerTrySave.Tick += timerTrySave_Tick;

                    items = folder.Items;
                    ((ItemsEvents_Event)items).ItemAdd += Items_ItemAdd;

                    Log.DebugFormat("Watching '{0}' for new items", folderPath);
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Stops watching: the timer is stopped and dropped, ItemAdd is unhooked and the Items
        /// collection released. Entries still queued are dropped with it.
        /// </summary>
        internal void Clear()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (timerTrySave != null)
                    {
                        timerTrySave.Stop();
                        timerTrySave.Tick -= timerTrySave_Tick;
                        timerTrySave.Dispose();
                        timerTrySave = null;
                    }

                    if (items != null)
                    {
                        ((ItemsEvents_Event)items).ItemAdd -= Items_ItemAdd;
                        Marshal.ReleaseComObject(items);
                        items = null;
                    }

                    Log.DebugFormat("Stopped watching '{0}' ({1} entries dropped)", folderPath, entryIdsToBeSavedList?.Count);
                    entryIdsToBeSavedList?.Clear();
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }
    }
}
