// Stands in for Outlook.exe starting with the add-in installed: builds the in-memory Outlook with a little content, loads PrivoRia.AddinModule through the Add-in Express host side, shows the explorer window and, at exit, raises Quit and shuts the add-in down.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.Host;
using Microsoft.Exchange.WebServices.Autodiscover;
using OfficeStandIn;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    static class Program
    {
        internal static OutlookApplication App;
        internal static AddinHost Host;
        internal static SynchronizationContext Ui;
        internal static readonly Dictionary<object, HostWindow> Windows = new Dictionary<object, HostWindow>();
        static readonly List<HostRegion> pending = new List<HostRegion>();
        static int printedErrors;
        static bool refreshQueued;
        internal static bool Asking; // the host is asking ribbon properties; an Invalidate from a get-handler asks for nothing new

        [STAThread]
        static int Main(string[] args)
        {
            string user = "user@mail.example";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--user" && i + 1 < args.Length) user = args[++i];
                else { Console.Error.WriteLine("usage: OutlookHost.exe [--user you@corp.example]"); return 2; }
            }

            ComBehaviour.Install();
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (s, e) => Console.Error.WriteLine("host error: " + e.Exception);

            App = new OutlookApplication(NameOf(user), user, exchange: true);
            AddStarterContent(App, user);
            ExchangeDirectory.Session = App.Profile;
            App.Inspectors.NewInspector += i => new InspectorWindow(i);

            var explorer = App.OpenExplorer();
            var main = new ExplorerWindow(explorer);
            Ui = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
            SynchronizationContext.SetSynchronizationContext(Ui);

            Host = AddinHost.Load(typeof(PrivoRia.AddinModule), App, PlaceRegion);
            Host.ControlInvalidated += c => QueueRibbonRefresh();
            FlushErrors();
            main.RefreshRibbon();

            Application.Run(main);
            return 0;
        }

        // Outlook's exit after its last explorer closes: open items close, the explorer closes, Quit, then the add-in is shut down.
        internal static void Exit(Outlook.Explorer explorer)
        {
            foreach (var w in Windows.Values.OfType<InspectorWindow>().ToList()) w.Close();
            explorer.Close();
            App.RaiseQuit();
            Host.Shutdown();
            FlushErrors();
        }

        static string NameOf(string smtp)
        {
            var local = smtp.Split('@')[0].Split(new[] { '.', '_', '-' }, StringSplitOptions.RemoveEmptyEntries);
            return local.Length == 0 ? smtp : string.Join(" ", local.Select(p => CultureInfo.InvariantCulture.TextInfo.ToTitleCase(p)));
        }

        static void AddStarterContent(OutlookApplication app, string user)
        {
            string domain = user.Contains("@") ? user.Substring(user.IndexOf('@') + 1) : "mail.example";
            app.Profile.AddExchangeUser("Dana Keller", "dana.keller@" + domain);
            app.ReceiveMail("Dana Keller", "dana.keller@" + domain, "Quarterly figures",
                "<html><body><p>Hi,</p><p>the quarterly figures are attached to the team site. Could you look at them before Friday?</p><p>Dana</p></body></html>");
            app.ReceiveMail("Sam Ortiz", "sam.ortiz@example.org", "Meeting next week",
                "<html><body><p>Hello,</p><p>would Tuesday at 10:00 suit you for the follow-up meeting?</p><p>Best regards,<br>Sam Ortiz</p></body></html>");
            app.AddContact("Lee Brandt", "lee.brandt@example.com", "Brandt & Co");
            app.AddDistributionList("Project team", "Dana Keller", "Lee Brandt");
            var start = DateTime.Today.AddDays(1).AddHours(10);
            app.AddAppointment("Team sync", start, start.AddMinutes(30), "Room 2");
        }

        // Where the forms manager puts a region: into the window of its explorer or inspector (kept until that window exists).
        static void PlaceRegion(HostRegion region)
        {
            if (Windows.TryGetValue(region.Window, out var w)) w.AddRegion(region);
            else pending.Add(region);
        }

        internal static void Register(object outlookWindow, HostWindow w)
        {
            Windows[outlookWindow] = w;
            foreach (var r in pending.Where(r => ReferenceEquals(r.Window, outlookWindow)).ToList()) { pending.Remove(r); w.AddRegion(r); }
        }

        internal static void FlushErrors()
        {
            if (Host == null) return;
            for (; printedErrors < Host.Errors.Count; printedErrors++) Console.Error.WriteLine("add-in error: " + Host.Errors[printedErrors]);
        }

        // After a click or an Invalidate the ribbons are asked again (once, later on the UI thread).
        internal static void QueueRibbonRefresh()
        {
            if (refreshQueued || Asking || Ui == null) return;
            refreshQueued = true;
            Ui.Post(_ =>
            {
                refreshQueued = false;
                foreach (var w in Windows.Values.ToList()) if (!w.IsDisposed) w.RefreshRibbon();
                FlushErrors();
            }, null);
        }
    }
}
