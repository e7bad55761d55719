/*
 * Assembles a DjinDataProviderSettings from the Solrovan configuration: application identity,
 * name-sorted schedule folders, and the logs, system and dumps paths. The caller's settings-node
 * delegate is passed through without being invoked.
 */
using Solrovan;
using Solrovan.AirSchedule;
using static Solrovan.SolrovanEnvironment;
using RemoteIssueCreator.ObjectModel;
using System;
using System.Linq;

namespace RemoteIssueCreator.DjinDataProvider
{
    public static class DjinDataProviderSettingsFactory
    {
        public static DjinDataProviderSettings BuildStandardSettings(Func<IValueContainerEditable> settings_node_provider_func)
        {
            var app_info = GetAppInfo();
            // Each schedule folder becomes a ScheduleInfo with its path and name, sorted by name
            // using the culture-aware default comparer.
            var scheduleInfos = ScheduleManagerImpl.GetScheduleFolders(true)
                .Select(x => new ScheduleInfo { Path = ((IScheduleInfo)x).Path, ScheduleName = ((IScheduleInfo)x).Name })
                .OrderBy(x => x.ScheduleName)
                .ToList();
            var dumps_path = ConfigurationImpl.GetDumpsPath();
            var logs_path = ConfigurationImpl.GetLogsPath();
            var system_path = ConfigurationImpl.GetSystemPath();
            var settings = new DjinDataProviderSettings(
                app_info,
                settings_node_provider_func,
                scheduleInfos,
                logs_path,
                system_path,
                dumps_path);

            return settings;
        }

        private static AppInfo GetAppInfo()
        {
            // Splitting on CRLF, CR or LF gives the version first, then the licence, so "2.1\nPro"
            // yields AppVersion "2.1" and LicenceInfo "Pro"; text with fewer than two lines throws
            // on indexing.
            var appInfo = ConfigurationImpl.GetAppInfo().Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            return new AppInfo
            {
                RootPath = ConfigurationImpl.GetCurrentRootPath(),
                AppName = ConfigurationImpl.GetExeName(),
                LicenceInfo = appInfo[1],
                WorkStation = Environment.MachineName,
                AppVersion = appInfo[0]
            };
        }
    }
}
