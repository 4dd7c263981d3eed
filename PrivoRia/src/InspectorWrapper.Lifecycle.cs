using Microsoft.Office.Interop.Outlook;

namespace PrivoRia
{
    internal abstract partial class InspectorWrapper
    {
        /// <summary>
        /// Stores the window and what it shows, hooks the window's Activate and Close, and lets the
        /// subclass take its item (Initialize). Initialize runs here, before the subclass
        /// constructor body, so Item is already set there.
        /// </summary>
        protected InspectorWrapper(Inspector inspector, InspectorModes inspectorMode, InspectorTypes inspectorType)
        {
            using (Log.VerboseCall())
            {
                Inspector = inspector;
                InspectorMode = inspectorMode;
                InspectorType = inspectorType;

                try
                {
                    ((InspectorEvents_10_Event)inspector).Activate += Activate;
                    ((InspectorEvents_10_Event)inspector).Close += Inspector_Close;
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }

                Initialize();
            }
        }

        /// <summary>
        /// The window is closing: the subclass releases what it holds (Close), the window's
        /// events are unhooked, and Closed removes the wrapper from the module's list.
        /// </summary>
        private void Inspector_Close()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    Close();

                    ((InspectorEvents_10_Event)Inspector).Activate -= Activate;
                    ((InspectorEvents_10_Event)Inspector).Close -= Inspector_Close;
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }

                Closed?.Invoke(Id);
            }
        }
    }
}
