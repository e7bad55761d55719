/*
 * Backs the dialog that picks standard files to attach for an incident period: debug logs, dumps
 * and chosen schedules. The two date setters keep the start no later than the end and the span at
 * most seven days, each adjusting the other through its property. On confirm, each date in the
 * range is queried from the data provider, and each non-empty set becomes an AttachmentInfo in
 * AttachedFiles. The window then closes with a true result for the caller to read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CommonUtils.Common;
using CommonUtils.Log.Helpers;
using RemoteIssueCreator.DjinDataProvider;
using RemoteIssueCreator.ObjectModel;
using WpfUtils.Notifiers;
using WpfUtils.Windows.BaseViewModels;

namespace RemoteIssueCreator.ViewModels
{
    public class AttachStandardFilesViewModel : BaseWindowViewModel
    {
        public AttachStandardFilesViewModel(IDjinDataProvider djin_data_provider)
        {
            _djinDataProvider = djin_data_provider ?? throw new ArgumentNullException(nameof(djin_data_provider));
            // Schedules are loaded once here, and the user marks them through IsSelected before
            // confirming.
            foreach (var schedule_info in _djinDataProvider.GetSchedules())
                Schedules.Add(schedule_info);

            CancelCommand = new RelayCommand(x => Dispose());
            AddStandardAttachmentsCommand = new RelayCommand(x => AddStandardAttachments());
            WindowTitle = Properties.Resources.AttachStandardFilesView_Title;
        }

        private readonly IDjinDataProvider _djinDataProvider;
        public override string WindowTitle { get; set; }
        public ICommand CancelCommand { get; }
        public ICommand AddStandardAttachmentsCommand { get; }
        public ObservableCollection<ScheduleInfo> Schedules { get; set; } = new ObservableCollection<ScheduleInfo>();
        public readonly List<AttachmentInfo> AttachedFiles = new List<AttachmentInfo>();
        public bool CommentMode { get; }
        public bool CanGetDebugLogs => _djinDataProvider.CanGetDebugLogs;
        public bool CanGetDumps => _djinDataProvider.CanGetDumps;
        /// <summary>
        /// Both ends start at today's date, so a fresh dialog covers a single day.
        /// </summary>
        private DateTime _incidentStartDateTime = DateTime.Now.Date;
        private DateTime _incidentEndDateTime = DateTime.Now.Date;
        
        /// <summary>
        /// Runs for each date from start to end. A failure is only logged, which leaves the window
        /// open and keeps any attachments already added to AttachedFiles.
        /// </summary>
        private void AddStandardAttachments()
        {
            try
            {
                foreach (var date in IncidentStartDateTime.GetDatesBetween(IncidentEndDateTime))
                {
                    // The same date text goes into both the attachment title format and its zip
                    // name format.
                    var date_str = date.Date.ToString("yyyy-MM-dd");

                    if (CanGetDebugLogs && IncludeDebugLogs)
                    {
                        var debug_logs = _djinDataProvider.GetDebugLogs(date);
                        // Empty results add nothing, so a date with no logs creates no attachment.
                        if (debug_logs.Any())
                            AttachedFiles.Add(new AttachmentInfo(string.Format(Properties.Resources.LogsOnDate, date_str), string.Format(Properties.Resources.LogsOnDateZip, date_str), debug_logs));
                    }

                    if (CanGetDumps && IncludeDumps)
                    {
                        var dumps = _djinDataProvider.GetDumps(date);
                        if (dumps.Any())
                            AttachedFiles.Add(new AttachmentInfo(string.Format(Properties.Resources.DumpsOnDate, date_str), string.Format(Properties.Resources.DumpsOnDateZip, date_str), dumps));
                    }

                    // Selection is read at confirm time, not in the constructor, so checkbox
                    // changes made in the view are honoured.
                    var selected_schedules = Schedules.Where(x => x.IsSelected).ToList();
                    foreach (var (schedule_name, schedule_files) in _djinDataProvider.GetSchedules(date, selected_schedules))
                        AttachedFiles.Add(new AttachmentInfo(string.Format(Properties.Resources.AnyScheduleOnDate, schedule_name, date_str),
                            string.Format(Properties.Resources.AnyScheduleOnDateZip, schedule_name, date_str), schedule_files));
                }

                // This is reached only when every date succeeded, and the dialog result tells the
                // caller that AttachedFiles is filled.
                CurrentWindow.DialogResult = true;
                CurrentWindow.Close();
            }
            catch (Exception e)
            {
                AppModel.DebugLog?.Error("AddStandardAttachments fault", e.Expand());
            }
        }


        public DateTime IncidentStartDateTime
        {
            get => _incidentStartDateTime;
            set
            {
                if (value.Equals(_incidentStartDateTime))
                    return;
                _incidentStartDateTime = value;
                // Moving the start past the end drags the end along through the end's own setter.
                if (IncidentStartDateTime > IncidentEndDateTime)
                    IncidentEndDateTime = IncidentStartDateTime;

                // Example: with the end at start plus ten days, the end is pulled back to start
                // plus seven. The nested end setter sets DayLimitTextVisible to false, and the
                // assignment below then sets it to true, so this order matters.
                var is_limit = IncidentEndDateTime > IncidentStartDateTime + TimeSpan.FromDays(7);
                if (is_limit)
                    IncidentEndDateTime = IncidentStartDateTime + TimeSpan.FromDays(7);
                DayLimitTextVisible = is_limit;
                OnPropertyChanged(nameof(IncidentStartDateTime));
            }
        }

        public DateTime IncidentEndDateTime
        {
            get => _incidentEndDateTime;
            set
            {
                if (value.Equals(_incidentEndDateTime))
                    return;
                _incidentEndDateTime = value;
                if (IncidentStartDateTime > IncidentEndDateTime)
                    IncidentStartDateTime = IncidentEndDateTime;

                // This mirrors the start setter: a span over seven days moves the start forward to
                // end minus seven.
                var is_limit = IncidentEndDateTime > IncidentStartDateTime + TimeSpan.FromDays(7);
                if (is_limit)
                    IncidentStartDateTime = IncidentEndDateTime - TimeSpan.FromDays(7);
                DayLimitTextVisible = is_limit;
                OnPropertyChanged(nameof(IncidentEndDateTime));
            }
        }

        private bool _includeDebugLogs;
        public bool IncludeDebugLogs
        {
            // Reads true whenever dumps or any schedule is selected, so debug logs are then
            // attached too, whatever the backing flag holds.
            get => _includeDebugLogs || _includeDumps || Schedules.Any(x => x.IsSelected);
            set
            {
                _includeDebugLogs = value;
                OnPropertyChanged(nameof(IncludeDebugLogs));
            }
        }

        private bool _includeDumps;
        public bool IncludeDumps
        {
            get => _includeDumps;
            set
            {
                _includeDumps = value;
                // Turning dumps on also raises a change for IncludeDebugLogs, so its bound
                // checkbox refreshes.
                if (_includeDumps)
                    IncludeDebugLogs = true;
                OnPropertyChanged(nameof(IncludeDumps));
            }
        }

        private bool _dayLimitTextVisible;
        public bool DayLimitTextVisible
        {
            get => _dayLimitTextVisible;
            set
            {
                if (value == _dayLimitTextVisible)
                    return;
                _dayLimitTextVisible = value;
                OnPropertyChanged(nameof(DayLimitTextVisible));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            // Closes the window without setting DialogResult to true, unlike the confirm path.
            CurrentWindow?.Close();
        }
    }
}
