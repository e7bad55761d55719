using RemoteIssueCreator.ObjectModel;
using System;
using System.Collections.Generic;

using Solrovan;

namespace RemoteIssueCreator.DjinDataProvider
{
    /// <summary>
    /// Класс описывающий настройки провайдера
    /// </summary>
    public  class DjinDataProviderSettings
    {
        /// <summary>
        /// Поле <see cref="ObjectModel.AppInfo"/> для хранения ссылки экзепляр класса с информацией о приложении.
        /// </summary>
        public AppInfo AppInfo { get; }
        /// <summary>
        /// Поле <see cref="Func{IValueContainerEditable}"/> для хранения ссылки экзепляр класса с информацией о настройках приложения.
        /// </summary>
        public Func<Solrovan.IValueContainerEditable> SettingsNodeProviderFunc { get; }
        /// <summary>
        /// Поле <see cref="List{ScheduleInfo}"/> для хранения ссылки экзепляр класса с информацией о одном или нескольких расписаниях.
        /// </summary>
        public List<RemoteIssueCreator.ObjectModel.ScheduleInfo> Schedules { get; }
        /// <summary>
        /// Поле типа string для хранения ссылки на то место где модель ожидает найти заранее подготовленные log файлы для утилизации
        /// </summary>
        public string LogsPath { get; }
        /// <summary>
        /// Поле типа string для хранения ссылки на то место где модель ожидает найти заранее подготовленные файлы с настройками для утилизации
        /// </summary>
        public string BaseSettingsPath { get; }
        /// <summary>
        /// Поле типа string для хранения ссылки на то место где модель ожидает найти заранее подготовленные dumps файлы для утилизации
        /// </summary>
        public string DumpsPath { get; }
        /// <summary>
        /// Конструктор - принимает 6 обязательных параметров и заполняет ими поля экземпляров класса
        /// </summary>
        /// <param name="app_info"></param>
        /// <param name="settings_node_provider_func"></param>
        /// <param name="schedules"></param>
        /// <param name="logs_path"></param>
        /// <param name="base_settings_path"></param>
        /// <param name="dumps_path"></param>
        public DjinDataProviderSettings(
            AppInfo app_info,
            Func<Solrovan.IValueContainerEditable> settings_node_provider_func,
            List<RemoteIssueCreator.ObjectModel.ScheduleInfo> schedules,
            string logs_path,
            string base_settings_path,
            string dumps_path)
        {
            // No argument is checked here. DjinDataProvider treats null paths as missing folders.
            // A null Schedules makes GetSchedules() throw.
            AppInfo = app_info;
            Schedules = schedules;
            // This may be null. SaveUserInfo and GetUserInfo then only log a warning and do
            // nothing.
            SettingsNodeProviderFunc = settings_node_provider_func;
            // LogsPath and DumpsPath are searched only at their top level.
            LogsPath = logs_path;
            // This must not end with a separator, because GetSettings cuts Length + 1 characters
            // from each file path.
            BaseSettingsPath = base_settings_path;
            DumpsPath = dumps_path;
        }
    }
}
