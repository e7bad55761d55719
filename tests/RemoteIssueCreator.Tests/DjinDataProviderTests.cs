using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using RemoteIssueCreator.DjinDataProvider;
using RemoteIssueCreator.ObjectModel;
using Xunit;

namespace RemoteIssueCreator.Tests
{
    public sealed class DjinDataProviderTests : System.IDisposable
    {
        private readonly HostFolder _host = new HostFolder();

        public void Dispose() => _host.Dispose();

        [Fact]
        public void DebugLogsAndDumpsAreThoseOfTheDateOnly()
        {
            var logs = _host.Provider.GetDebugLogs(HostFolder.Day1);
            var dumps = _host.Provider.GetDumps(HostFolder.Day2);

            Assert.Equal(new Dictionary<string, string> { ["debug_2026-12-01.txt"] = _host.PathOf("Logs/debug_2026-12-01.txt") }, logs);
            Assert.Equal(new Dictionary<string, string> { ["crash_2026-12-02.dmp"] = _host.PathOf("Dumps/crash_2026-12-02.dmp") }, dumps);
        }

        [Fact]
        public void SchedulesAreSortedAndGiveTheDatesFilesUnderTheirRelativeNames()
        {
            var schedules = _host.Provider.GetSchedules();
            Assert.Equal(new[] { "Alpha", "Beta" }, schedules.Select(x => x.ScheduleName));

            var files = _host.Provider.GetSchedules(HostFolder.Day2, schedules);

            Assert.Equal(new[] { "Alpha", "Beta" }, files.Select(x => x.Item1));
            Assert.Empty(files[0].Item2);
            var beta_file = Assert.Single(files[1].Item2);
            Assert.EndsWith(Path.Combine("Beta", "2026-12-02", "playlist.xml"), beta_file.Key);
            Assert.Equal(_host.PathOf("Schedules/Beta/2026-12-02/playlist.xml"), beta_file.Value);
        }

        [Fact]
        public void SettingsAreTheSystemFilesAndShParOfTheRoot()
        {
            var settings = _host.Provider.GetSettings();

            Assert.Equal(
                new[] { @"root\ShPar.ini", "system\\" + Path.Combine("devices", "card.cfg"), @"system\main.cfg" },
                settings.Keys.OrderBy(x => x));
            Assert.Equal(_host.PathOf("System/devices/card.cfg"), settings["system\\" + Path.Combine("devices", "card.cfg")]);
            Assert.Equal(_host.PathOf("ShPar.ini"), settings[@"root\ShPar.ini"]);
        }

        [Fact]
        public void MissingDumpsFolderAndShParGiveNothing()
        {
            Directory.Delete(_host.PathOf("Dumps"), true);
            File.Delete(_host.PathOf("ShPar.ini"));
            var provider = new DjinDataProvider.DjinDataProvider(DjinDataProviderSettingsFactory.BuildStandardSettings(() => _host.SettingsNode));

            Assert.False(provider.CanGetDumps);
            Assert.True(provider.CanGetDebugLogs);
            Assert.Empty(provider.GetDumps(HostFolder.Day1));
            Assert.DoesNotContain(@"root\ShPar.ini", provider.GetSettings().Keys);
        }

        [Fact]
        public void AppInfoIsReadFromTheHostsTwoLines()
        {
            var app_info = _host.Provider.GetAppInfo();

            Assert.Equal("Solrovan 5.2.1", app_info.AppVersion);
            Assert.Equal("Licence 0042, 4 channels", app_info.LicenceInfo);
            Assert.Equal("Solrovan.exe", app_info.AppName);
            Assert.Equal(_host.Root, app_info.RootPath);
        }

        [Fact]
        public void ArchiveFromMapHoldsEachFileUnderItsName()
        {
            var archive_path = DjinDataProvider.DjinDataProvider.CreateArchiveFromMap("Settings.zip", _host.Provider.GetSettings(), true);

            using (var archive = ZipFile.OpenRead(archive_path))
            {
                Assert.Equal(3, archive.Entries.Count);
                using (var reader = new StreamReader(archive.GetEntry(@"root\ShPar.ini").Open()))
                    Assert.Equal("content of ShPar.ini", reader.ReadToEnd());
            }
            File.Delete(archive_path);
        }

        [Fact]
        public void StatusTextIsTheResourceTextOrTheServersOwnWord()
        {
            Assert.Equal(Properties.Resources.IssueStatusInProgress, new IssueInfo { Status = "In Progress" }.StatusText);
            Assert.Equal("In progress", Properties.Resources.IssueStatusInProgress);
            Assert.Equal("Rejected", new IssueInfo { Status = "Rejected" }.StatusText);
        }
    }
}
