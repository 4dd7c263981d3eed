// Stand-in for the TracerX logging library (not served by NuGet): named loggers with
// per-destination trace levels inherited from Root, writing their lines to a text file and
// a second ("binary") log file once those are opened.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace TracerX
{
    public enum TraceLevel { Inherited = 0, Off, Fatal, Error, Warn, Info, Debug, Verbose }

    public class Logger
    {
        private static readonly Dictionary<string, Logger> Loggers = new Dictionary<string, Logger>();
        private TraceLevel _binary, _text, _console, _debug;

        public static Logger Root { get; } = new Logger("Root", null);
        public static Logger StandardData { get; } = GetLogger("StandardData");
        public static BinaryFile DefaultBinaryFile { get; } = new BinaryFile();
        public static TextFile DefaultTextFile { get; } = new TextFile();

        public string Name { get; }
        private readonly Logger _parent;

        private Logger(string name, Logger parent)
        {
            Name = name;
            _parent = parent;
        }

        public static Logger GetLogger(string name)
        {
            lock (Loggers)
            {
                if (!Loggers.TryGetValue(name, out var logger))
                    Loggers[name] = logger = new Logger(name, Root);
                return logger;
            }
        }

        public static Logger GetLogger(Type type) => GetLogger(type.FullName);

        private TraceLevel Effective(Func<Logger, TraceLevel> own) =>
            own(this) != TraceLevel.Inherited || _parent == null ? own(this) : _parent.Effective(own);

        public TraceLevel BinaryFileTraceLevel { get => Effective(l => l._binary); set => _binary = value; }
        public TraceLevel TextFileTraceLevel { get => Effective(l => l._text); set => _text = value; }
        public TraceLevel ConsoleTraceLevel { get => Effective(l => l._console); set => _console = value; }
        public TraceLevel DebugTraceLevel { get => Effective(l => l._debug); set => _debug = value; }

        public class MessageCreatedEventArgs : EventArgs
        {
            public string Message { get; set; }
            public TraceLevel TraceLevel { get; set; }
        }

        private void Write(TraceLevel level, string message)
        {
            var line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1,-7} [{2}] {3}: {4}", DateTime.Now, level,
                Thread.CurrentThread.ManagedThreadId, Name, message);
            if (level <= TextFileTraceLevel) DefaultTextFile.Write(line);
            if (level <= BinaryFileTraceLevel) DefaultBinaryFile.Write(line);
            if (level <= ConsoleTraceLevel) Console.WriteLine(line);
            if (level <= DebugTraceLevel) System.Diagnostics.Debug.WriteLine(line);
        }

        private bool Enabled(TraceLevel level) =>
            level <= TextFileTraceLevel || level <= BinaryFileTraceLevel || level <= ConsoleTraceLevel || level <= DebugTraceLevel;

        private void Log(TraceLevel level, object[] items)
        {
            if (Enabled(level)) Write(level, string.Concat(items.Select(o => o is Exception e ? " " + e : o?.ToString())));
        }

        private void LogFormat(TraceLevel level, string format, object[] args)
        {
            if (Enabled(level)) Write(level, args == null || args.Length == 0 ? format : string.Format(format, args));
        }

        public void Fatal(params object[] items) => Log(TraceLevel.Fatal, items);
        public void Error(params object[] items) => Log(TraceLevel.Error, items);
        public void Warn(params object[] items) => Log(TraceLevel.Warn, items);
        public void Info(params object[] items) => Log(TraceLevel.Info, items);
        public void Debug(params object[] items) => Log(TraceLevel.Debug, items);
        public void Verbose(params object[] items) => Log(TraceLevel.Verbose, items);

        public void FatalFormat(string format, params object[] args) => LogFormat(TraceLevel.Fatal, format, args);
        public void ErrorFormat(string format, params object[] args) => LogFormat(TraceLevel.Error, format, args);
        public void WarnFormat(string format, params object[] args) => LogFormat(TraceLevel.Warn, format, args);
        public void InfoFormat(string format, params object[] args) => LogFormat(TraceLevel.Info, format, args);
        public void DebugFormat(string format, params object[] args) => LogFormat(TraceLevel.Debug, format, args);
        public void VerboseFormat(string format, params object[] args) => LogFormat(TraceLevel.Verbose, format, args);

        public IDisposable InfoCall(string method = null) => Call(TraceLevel.Info, method);
        public IDisposable DebugCall(string method = null) => Call(TraceLevel.Debug, method);
        public IDisposable VerboseCall(string method = null) => Call(TraceLevel.Verbose, method);

        private IDisposable Call(TraceLevel level, string method)
        {
            if (!Enabled(level)) return new CallScope(null);
            method = method ?? new System.Diagnostics.StackFrame(2).GetMethod()?.Name;
            Write(level, "{ " + method);
            return new CallScope(() => Write(level, "} " + method));
        }

        private sealed class CallScope : IDisposable
        {
            private Action _exit;
            public CallScope(Action exit) { _exit = exit; }
            public void Dispose() { _exit?.Invoke(); _exit = null; }
        }
    }

    /// <summary>A log file that is written once opened.</summary>
    public abstract class LogFile
    {
        private readonly object _lock = new object();
        private StreamWriter _writer;
        protected abstract string Extension { get; }

        public string Name { get; set; } = "TracerX";
        public string Directory { get; set; } = Path.GetTempPath();
        /// <summary>
        /// MaxSizeMb and Archives are stored but never read in this stub, so the file grows without
        /// limit and is never archived. In TracerX they cap the file's size and set how many older
        /// files are kept.
        /// </summary>
        public int MaxSizeMb { get; set; } = 10;
        public int Archives { get; set; } = 3;
        public bool IsOpen => _writer != null;
        public string FullPath => Path.Combine(Directory, Name + Extension);

        public bool Open()
        {
            lock (_lock)
            {
                if (_writer != null) return true;
                System.IO.Directory.CreateDirectory(Directory);
                var stream = new FileStream(FullPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                _writer = new StreamWriter(stream) { AutoFlush = true };
                return true;
            }
        }

        // Logging never fails its caller: a line that can't be written (the file closed at process
        // exit, a full disk) is dropped.
        internal void Write(string line)
        {
            lock (_lock)
            {
                try { _writer?.WriteLine(line); }
                catch (Exception) { _writer = null; }
            }
        }
    }

    public class TextFile : LogFile
    {
        protected override string Extension => ".txt";
    }

    public class BinaryFile : LogFile
    {
        /// <summary>
        /// This stub writes the .tx1 file as the same plain text lines as the text file, where
        /// TracerX writes a binary format that its viewer reads. Password and the circular, append
        /// and full-file settings below are never read here.
        /// </summary>
        protected override string Extension => ".tx1";
        public string Password { get; set; }
        public int CircularStartSizeKb { get; set; }
        public int CircularStartDelaySeconds { get; set; }
        public int AppendIfSmallerThanMb { get; set; }
        public bool UseKbForSize { get; set; }
        public FullFilePolicy FullFilePolicy { get; set; } = FullFilePolicy.Wrap;
    }

    public enum FullFilePolicy { Close, Wrap, Roll }
}
