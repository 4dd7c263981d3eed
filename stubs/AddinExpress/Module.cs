// Stands in for Add-in Express's module base (AddinExpress.MSO.ADXAddinModule) with its lifecycle events, host facts, SendMessage and registration.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace AddinExpress.OL
{
    public class ADXSendMessageEventArgs : EventArgs
    {
        public ADXSendMessageEventArgs(int message, IntPtr wParam, IntPtr lParam) { Message = message; WParam = wParam; LParam = lParam; }
        public int Message { get; }
        public IntPtr WParam { get; }
        public IntPtr LParam { get; }
    }
}

namespace AddinExpress.Extensions
{
    internal static class ExtensionsNamespace { }
}

namespace AddinExpress.MSO
{
    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
    public delegate void ADXRibbonBeforeLoad_EventHandler(object sender, ADXRibbonBeforeLoadEventArgs e);
    public delegate void ADXSendMessage_EventHandler(object sender, ADXSendMessageEventArgs e);

    public enum ADXOfficeHostApp { ohaOutlook = 1 }

    public class ADXSendMessageEventArgs : AddinExpress.OL.ADXSendMessageEventArgs
    {
        public ADXSendMessageEventArgs(int message, IntPtr wParam, IntPtr lParam) : base(message, wParam, lParam) { }
    }

    public class ADXCancelEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    public class ADXRibbonBeforeLoadEventArgs : EventArgs
    {
        public ADXRibbonBeforeLoadEventArgs(string ribbonId, string xml) { RibbonId = ribbonId; Xml = xml; }
        public string RibbonId { get; }
        public string Xml { get; set; }
    }

    // Add-in Express catches what the add-in's handlers throw, so Outlook keeps running; the host collects them.
    internal static class AdxErrors
    {
        internal static Action<Exception> Sink;

        internal static void Run(Action action)
        {
            try { action(); }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Add-in error: " + ex);
                Sink?.Invoke(ex);
            }
        }
    }

    public sealed class ADXAddinDomain
    {
        internal ADXAddinDomain(string baseDirectory) { BaseDirectory = baseDirectory; }
        public string BaseDirectory { get; }
    }

    public class ADXAddinModule : Component
    {
        readonly ConcurrentQueue<ADXSendMessageEventArgs> pendingMessages = new ConcurrentQueue<ADXSendMessageEventArgs>();
        SynchronizationContext uiContext;
        int drainPosted;

        public ADXAddinModule()
        {
            CurrentInstance = this;
            string dir = Path.GetDirectoryName(GetType().Assembly.Location);
            ADXAppDomain = new ADXAddinDomain(string.IsNullOrEmpty(dir) ? AppDomain.CurrentDomain.BaseDirectory
                : dir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? dir : dir + Path.DirectorySeparatorChar);
        }

        public static ADXAddinModule CurrentInstance { get; private set; }

        public event ADXEvents_EventHandler AddinInitialize;
        public event ADXEvents_EventHandler AddinStartupComplete;
        public event ADXEvents_EventHandler AddinBeginShutdown;
        public event ADXRibbonBeforeLoad_EventHandler OnRibbonBeforeLoad;
        public event ADXSendMessage_EventHandler OnSendMessage;

        public string AddinName { get; set; }
        public bool DisplayAlerts { get; set; }
        public bool HandleShortcuts { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }

        public object HostApplication { get; private set; }
        public int HostMajorVersion { get; private set; }
        public int HostBitness => IntPtr.Size * 8;
        public string HostStartMode { get; private set; }
        public string StartMode { get; private set; }
        public string OutlookProfileName { get; private set; }
        public string OutlookShutdownBehavior { get; private set; }
        public ADXAddinDomain ADXAppDomain { get; }
        public string RegistryKey => AddinRegistryKey(GetType());

        public virtual IContainer GetContainer() => null;

        /// <summary>
        /// This stub only clears each command bar's Installed flag. Add-in Express removes the
        /// add-in's command bars and their controls from the Office UI.
        /// </summary>
        public virtual void UninstallControls()
        {
            foreach (var bar in Components<ADXCommandBar>()) bar.Installed = false;
        }

        /// <summary>
        /// No window message is sent here. The message goes into a queue, and a drain is posted to
        /// the UI SynchronizationContext that Connect captured, with at most one drain outstanding
        /// at a time. Messages sent before Connect wait in the queue. Add-in Express instead posts
        /// a Windows message to its own hidden window and raises OnSendMessage when that message
        /// arrives.
        /// </summary>
        public void SendMessage(int message, IntPtr wParam = default(IntPtr), IntPtr lParam = default(IntPtr))
        {
            pendingMessages.Enqueue(new ADXSendMessageEventArgs(message, wParam, lParam));
            var context = uiContext;
            if (context != null && Interlocked.Exchange(ref drainPosted, 1) == 0)
                context.Post(_ => { drainPosted = 0; AdxErrors.Run(DeliverPendingMessages); }, null);
        }

        internal int DeliveredMessages { get; private set; }

        internal void DeliverPendingMessages()
        {
            while (pendingMessages.TryDequeue(out var e))
            {
                DeliveredMessages++;
                OnSendMessage?.Invoke(this, e);
            }
        }

        public static void ADXRegister(Type t)
        {
            // This stub writes the registration only under HKEY_CURRENT_USER. Add-in Express can
            // also register an add-in for all users on the machine.
            using (var key = Registry.CurrentUser.CreateSubKey(AddinRegistryKey(t)))
            {
                key.SetValue("FriendlyName", t.Name);
                key.SetValue("Description", t.FullName);
                key.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
            }
            var guid = t.GetCustomAttribute<GuidAttribute>();
            if (guid != null)
                using (var clsid = Registry.CurrentUser.CreateSubKey(@"Software\Classes\CLSID\{" + guid.Value.ToUpperInvariant() + @"}\InprocServer32"))
                {
                    clsid.SetValue("Class", t.FullName);
                    clsid.SetValue("Assembly", t.Assembly.FullName);
                    clsid.SetValue("CodeBase", new Uri(t.Assembly.Location).AbsoluteUri);
                }
        }

        public static void ADXUnregister(Type t)
        {
            Registry.CurrentUser.DeleteSubKeyTree(AddinRegistryKey(t), false);
            var guid = t.GetCustomAttribute<GuidAttribute>();
            if (guid != null)
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\CLSID\{" + guid.Value.ToUpperInvariant() + "}", false);
        }

        static string AddinRegistryKey(Type t)
        {
            string progId = t.GetCustomAttribute<ProgIdAttribute>()?.Value ?? t.FullName;
            return @"Software\Microsoft\Office\Outlook\Addins\" + progId;
        }

        // ---- host side (AddinExpress.Host drives these) ----

        internal void Connect(object application, string profileName, bool firstStart)
        {
            HostApplication = application;
            string version = (application as Microsoft.Office.Interop.Outlook._Application)?.Version ?? "";
            int dot = version.IndexOf('.');
            HostMajorVersion = int.TryParse(dot < 0 ? version : version.Substring(0, dot), out int major) ? major : 0;
            HostStartMode = "Normal";
            StartMode = firstStart ? "FirstStart" : "Normal";
            OutlookProfileName = profileName;
            OutlookShutdownBehavior = "Normal";
            uiContext = SynchronizationContext.Current as WindowsFormsSynchronizationContext;
            if (uiContext == null)
            {
                uiContext = new WindowsFormsSynchronizationContext();
                SynchronizationContext.SetSynchronizationContext(uiContext);
            }
            if (!pendingMessages.IsEmpty) { drainPosted = 1; uiContext.Post(_ => { drainPosted = 0; AdxErrors.Run(DeliverPendingMessages); }, null); }
        }

        internal void RaiseAddinInitialize() => AddinInitialize?.Invoke(this, EventArgs.Empty);
        internal void RaiseAddinStartupComplete() => AddinStartupComplete?.Invoke(this, EventArgs.Empty);
        internal void RaiseAddinBeginShutdown() => AddinBeginShutdown?.Invoke(this, EventArgs.Empty);

        internal string RaiseRibbonBeforeLoad(string ribbonId, string xml)
        {
            var e = new ADXRibbonBeforeLoadEventArgs(ribbonId, xml);
            OnRibbonBeforeLoad?.Invoke(this, e);
            return e.Xml;
        }

        internal IEnumerable<T> Components<T>() where T : class
        {
            var seen = new HashSet<object>();
            var container = GetContainer();
            if (container != null)
                foreach (IComponent c in container.Components)
                    if (c is T t && seen.Add(c)) yield return t;
            for (var type = GetType(); type != null && type != typeof(ADXAddinModule); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(T).IsAssignableFrom(f.FieldType) || f.FieldType.IsAssignableFrom(typeof(T)))
                        if (f.GetValue(this) is T t && seen.Add(t)) yield return t;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && CurrentInstance == this) CurrentInstance = null;
            base.Dispose(disposing);
        }
    }
}
