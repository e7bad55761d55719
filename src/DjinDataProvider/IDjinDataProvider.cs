using System;
using System.Collections.Generic;
using RemoteIssueCreator.ObjectModel;

namespace RemoteIssueCreator.DjinDataProvider
{
    /// <summary>
    /// Source of the diagnostic data (logs, dumps, schedules, settings) attached to an issue.
    /// </summary>
    public interface IDjinDataProvider
    {
        /// <summary>
        /// Determines whether we can get debug logs
        /// </summary>
        bool CanGetDebugLogs { get; }

        /// <summary>
        /// Determines whether we can get dumps
        /// </summary>
        bool CanGetDumps { get; }

        /// <summary>
        /// Gets debug logs at given date.
        /// </summary>
        Dictionary<string, string> GetDebugLogs(DateTime date_time);

        /// <summary>
        /// Gets dumps at given date.
        /// </summary>
        Dictionary<string, string> GetDumps(DateTime date_time);


        /// <summary>
        /// Gets schedules.
        /// </summary>
        List<ScheduleInfo> GetSchedules();

        /// <summary>
        /// Gets schedules at given date.
        /// </summary>
        List<Tuple<string, Dictionary<string, string>>> GetSchedules(DateTime date_time, IEnumerable<ScheduleInfo> shedules);

        /// <summary>
        /// Returned as key/value pairs of strings, like logs and dumps.
        /// </summary>
        Dictionary<string, string> GetSettings();

        AppInfo GetAppInfo();

        void SaveUserInfo(string login, string password);

        /// <summary>
        /// Counterpart of SaveUserInfo; the tuple holds two strings.
        /// </summary>
        Tuple<string, string> GetUserInfo();
    }
}
