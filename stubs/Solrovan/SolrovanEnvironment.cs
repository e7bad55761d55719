// Stand-in for the Solrovan host's API (see README.md): the host's environment. The values the
// real host would hold are set by its caller (the host example or a test).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Solrovan.AirSchedule;

namespace Solrovan
{
    public static class SolrovanEnvironment
    {
        public static Configuration ConfigurationImpl { get; set; }

        public static Administration AdministrationImpl { get; set; }

        public static ScheduleManager ScheduleManagerImpl { get; set; }
    }

    public class Configuration
    {
        public string DumpsPath { get; set; }
        public string LogsPath { get; set; }
        public string SystemPath { get; set; }
        public string RootPath { get; set; }
        public string ExeName { get; set; }

        /// <summary>Version on the first line, licence on the second.</summary>
        public string AppInfo { get; set; }

        public string GetDumpsPath() => DumpsPath;
        public string GetLogsPath() => LogsPath;
        public string GetSystemPath() => SystemPath;
        public string GetCurrentRootPath() => RootPath;
        public string GetExeName() => ExeName;
        public string GetAppInfo() => AppInfo;
    }

    public class Administration
    {
        public User CurrentUser { get; set; }
    }

    public class User
    {
        public string Login { get; set; }
    }

    public class ScheduleManager
    {
        public List<IScheduleInfo> ScheduleFolders { get; } = new List<IScheduleInfo>();

        public IEnumerable<object> GetScheduleFolders(bool only_existing)
        {
            return ScheduleFolders.Where(x => !only_existing || Directory.Exists(x.Path));
        }
    }
}

namespace Solrovan.AirSchedule
{
    public interface IScheduleInfo
    {
        string Path { get; }
        string Name { get; }
    }

    public class ScheduleFolder : IScheduleInfo
    {
        public string Path { get; set; }
        public string Name { get; set; }
    }
}
