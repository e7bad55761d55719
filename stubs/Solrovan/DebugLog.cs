// Stand-in for the Solrovan host's API (see README.md): the host's debug log, written to a TextWriter.
using System;
using System.Collections.Generic;
using System.IO;

namespace Solrovan.Sys
{
    public static class D23Environment
    {
        public static DebugLog DebugLogImpl { get; set; }
    }

    public class DebugLog
    {
        private readonly TextWriter _writer;
        private readonly HashSet<string> _enabledLogs = new HashSet<string>();

        public DebugLog(TextWriter writer)
        {
            _writer = writer;
        }

        public void Register(string name, string description, bool enabled)
        {
            if (enabled)
                _enabledLogs.Add(name);
        }

        public void Write(string name, string level, string text)
        {
            if (_enabledLogs.Contains(name))
                _writer.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{name}] {level}: {text}");
        }
    }

    public class D2LogStream
    {
        private readonly DebugLog _debugLog;
        private readonly string _name;

        public D2LogStream(DebugLog debug_log, string name)
        {
            _debugLog = debug_log;
            _name = name;
        }

        public void Log(string text) => _debugLog.Write(_name, "Log", text);
        public void Info(string title, string text) => _debugLog.Write(_name, "Info", $"{title}: {text}");
        public void Warning(string title, string text) => _debugLog.Write(_name, "Warning", $"{title}: {text}");
        public void Error(string title, string text) => _debugLog.Write(_name, "Error", $"{title}: {text}");
    }
}
