/*
 * Code-behind for the attachment picker, where schedule rows are chosen only through their
 * checkboxes, which write straight to each ScheduleInfo.
 */
using System.Windows;
using System.Windows.Controls;
using RemoteIssueCreator.ObjectModel;
using RemoteIssueCreator.ViewModels;
using WpfUtils.Windows.Helpers;

namespace RemoteIssueCreator.Views
{
    public partial class AttachStandardFilesView
    {
        public AttachStandardFilesView()
        {
            InitializeComponent();
            IncludeDebugLogsCheckBox.Focus();
            WindowsHelper.CloseWindowByEscape(this);
        }

        private void SchedulesListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = sender as DataGrid;
            if (list == null)
                return;
            // Clearing the selection stops rows from staying highlighted, so the checkbox is the
            // only selection state.
            list.SelectedIndex = -1;
        }

        private void ScheduleCheckBoxChanged(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is AttachStandardFilesViewModel view_model) || !(sender is CheckBox checkbox) || !(checkbox.DataContext is ScheduleInfo schedule_info))
                return;
            // An indeterminate checkbox counts as unchecked, and checking a schedule also switches
            // debug logs on.
            schedule_info.IsSelected = checkbox.IsChecked ?? false;
            if (schedule_info.IsSelected)
                view_model.IncludeDebugLogs = true;
        }
    }
}
