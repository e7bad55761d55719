using Newtonsoft.Json;

namespace RemoteIssueCreator.ObjectModel
{
    /// <summary>
    /// Объект модели - информация о расписании
    /// </summary>
    public class ScheduleInfo
    {
        /// <summary>
        /// Свойство для получения/установки имени расписания.
        /// </summary>
        public string ScheduleName { get; set; }
        /// <summary>
        /// Свойство для получения/установки директории расписаний.
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// Свойство для получения/установки флага выбранного расписания.
        /// </summary>
        public bool IsSelected { get; set; }
    }
}
