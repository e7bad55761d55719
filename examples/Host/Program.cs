// The host's part, as Solrovan does it from its Help menu: sets the host's API (the Solrovan stand-in) up
// on a host folder and calls the plug-in's ShowIssues. Arguments: the issue service's address and the host
// folder (Logs, Dumps, System, Schedules/<name>, ShPar.ini).
using System;
using System.Globalization;
using System.IO;
using D23API.Telemetry;
using RemoteIssueCreator;
using Solrovan;
using Solrovan.AirSchedule;
using Solrovan.Sys;

namespace Host
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var service_uri = args[0];
            var host_folder = Path.GetFullPath(args[1]);

            SolrovanEnvironment.ConfigurationImpl = new Configuration
            {
                LogsPath = Path.Combine(host_folder, "Logs"),
                DumpsPath = Path.Combine(host_folder, "Dumps"),
                SystemPath = Path.Combine(host_folder, "System"),
                RootPath = host_folder,
                ExeName = "Solrovan.exe",
                AppInfo = "Solrovan (example host)" + Environment.NewLine + "Licence: none"
            };
            SolrovanEnvironment.AdministrationImpl = new Administration { CurrentUser = new User { Login = Environment.UserName } };
            SolrovanEnvironment.ScheduleManagerImpl = new ScheduleManager();
            var schedules_folder = Path.Combine(host_folder, "Schedules");
            if (Directory.Exists(schedules_folder))
                foreach (var schedule_folder in Directory.GetDirectories(schedules_folder))
                    SolrovanEnvironment.ScheduleManagerImpl.ScheduleFolders.Add(new ScheduleFolder { Name = Path.GetFileName(schedule_folder), Path = schedule_folder });
            D23Environment.DebugLogImpl = new DebugLog(Console.Out);

            var settings_node = new ValueContainer();
            IRedmineIssueManager issue_manager = new RedmineIssueManager();
            issue_manager.ShowIssues(service_uri, CultureInfo.CurrentUICulture, () => settings_node);
        }
    }
}
