// Stands in for the COM side of Outlook's objects: Harmony prefixes so Marshal.ReleaseComObject and late-bound Type.InvokeMember treat stand-in objects as Outlook's COM objects would be treated.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using HarmonyLib;

namespace OfficeStandIn
{
    /// <summary>Marker for objects that play the part of host COM objects (implemented by every stand-in class, also by other stand-in assemblies).</summary>
    public interface IStandInObject { }

    public static class ComBehaviour
    {
        static readonly object Gate = new object();
        public static bool Installed { get; private set; }

        public static void Install()
        {
            lock (Gate)
            {
                if (Installed) return;
                var h = new Harmony("stand-in.office.com-behaviour");
                var release = new HarmonyMethod(typeof(ComBehaviour).GetMethod(nameof(ReleasePrefix), BindingFlags.Static | BindingFlags.NonPublic));
                h.Patch(typeof(Marshal).GetMethod(nameof(Marshal.ReleaseComObject), new[] { typeof(object) }), prefix: release);
                h.Patch(typeof(Marshal).GetMethod(nameof(Marshal.FinalReleaseComObject), new[] { typeof(object) }), prefix: release);
                var rt = typeof(Type).Assembly.GetType("System.RuntimeType", true);
                var invoke = rt.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .First(m => m.Name == "InvokeMember" && m.DeclaringType == rt && m.GetParameters().Length == 8);
                h.Patch(invoke, prefix: new HarmonyMethod(typeof(ComBehaviour).GetMethod(nameof(InvokePrefix), BindingFlags.Static | BindingFlags.NonPublic)));
                // Windows paths: MONO_IOMAP maps them for managed file IO, but Image.Save hands the
                // path to libgdiplus as it is and FileSystemWatcher watches it as it is, so the
                // same mapping is applied there.
                if (Environment.GetEnvironmentVariable("MONO_IOMAP") != null)
                {
                    var toPlatformPath = new HarmonyMethod(typeof(ComBehaviour).GetMethod(nameof(PathPrefix), BindingFlags.Static | BindingFlags.NonPublic));
                    h.Patch(typeof(System.Drawing.Image).GetMethod(nameof(System.Drawing.Image.Save), new[] { typeof(string) }), prefix: toPlatformPath);
                    h.Patch(typeof(System.IO.FileSystemWatcher).GetProperty(nameof(System.IO.FileSystemWatcher.Path)).GetSetMethod(), prefix: toPlatformPath);
                }
                Installed = true;
            }
        }

        static bool ReleasePrefix(object __0, ref int __result)
        {
            if (!(__0 is IStandInObject)) return true;
            __result = 0;
            return false;
        }

        static void PathPrefix(ref string __0)
        {
            if (System.IO.Path.DirectorySeparatorChar == '/') __0 = __0.Replace('\\', '/');
        }

        static void InvokePrefix(ref BindingFlags __1, object __3)
        {
            // only when the caller gave a visibility: with no lookup flag at all the runtime's own default (Public|Instance|Static) applies
            if (__3 is IStandInObject && (__1 & (BindingFlags.Public | BindingFlags.NonPublic)) != 0) __1 |= BindingFlags.Instance;
        }
    }
}
