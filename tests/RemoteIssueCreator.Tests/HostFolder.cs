using System;
using System.IO;
using Solrovan;
using Solrovan.AirSchedule;
using RemoteIssueCreator.DjinDataProvider;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RemoteIssueCreator.Tests
{
    /// <summary>
    /// A host folder made for one test (logs, dumps, two schedules and settings over two days, ShPar.ini at
    /// its root), set into the Solrovan stand-in as the host would, and the data provider built on it as
    /// RedmineIssueManager builds it.
    /// </summary>
    public sealed class HostFolder : IDisposable
    {
        public static readonly DateTime Day1 = new DateTime(2026, 12, 1);
        public static readonly DateTime Day2 = new DateTime(2026, 12, 2);

        public string Root { get; } = Path.Combine(Path.GetTempPath(), "host_" + Guid.NewGuid().ToString("N"));

        public ValueContainer SettingsNode { get; } = new ValueContainer();

        public DjinDataProvider.DjinDataProvider Provider { get; }

        public HostFolder()
        {
            foreach (var day in new[] { "2026-12-01", "2026-12-02" })
            {
                Write($"Logs/debug_{day}.txt");
                Write($"Logs/trace_{day}.log");
                Write($"Dumps/crash_{day}.dmp");
                Write($"Schedules/Beta/{day}/playlist.xml");
            }
            Write("Schedules/Alpha/2026-12-01/playlist.xml");
            Write("System/main.cfg");
            Write("System/devices/card.cfg");
            Write("ShPar.ini");

            SolrovanEnvironment.ConfigurationImpl = new Configuration
            {
                LogsPath = Path.Combine(Root, "Logs"),
                DumpsPath = Path.Combine(Root, "Dumps"),
                SystemPath = Path.Combine(Root, "System"),
                RootPath = Root,
                ExeName = "Solrovan.exe",
                AppInfo = "Solrovan 5.2.1\r\nLicence 0042, 4 channels"
            };
            SolrovanEnvironment.AdministrationImpl = new Administration { CurrentUser = new User { Login = "operator" } };
            SolrovanEnvironment.ScheduleManagerImpl = new ScheduleManager();
            foreach (var name in new[] { "Beta", "Alpha" })
                SolrovanEnvironment.ScheduleManagerImpl.ScheduleFolders.Add(new ScheduleFolder { Name = name, Path = Path.Combine(Root, "Schedules", name) });

            Provider = new DjinDataProvider.DjinDataProvider(DjinDataProviderSettingsFactory.BuildStandardSettings(() => SettingsNode));
        }

        public string PathOf(string relative_path) => Path.Combine(Root, relative_path.Replace('/', Path.DirectorySeparatorChar));

        private void Write(string relative_path)
        {
            var path = PathOf(relative_path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "content of " + relative_path);
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}
