/*
 * Code-behind for the new issue form, which sets the starting focus by mode and keeps a row
 * selected in the attached files grid.
 */
using System.Windows;
using System.Windows.Controls;
using RemoteIssueCreator.DjinDataProvider;
using RemoteIssueCreator.ViewModels;
using WpfUtils.Windows.BaseViews;
using WpfUtils.Windows.Helpers;

namespace RemoteIssueCreator.Views
{
    public partial class NewIssueView
    {
        public NewIssueView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
            SubjectTextBox.Focus();
            WindowsHelper.CloseWindowByEscape(this);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (!(DataContext is NewIssueViewModel view_model))
                return;

            // In comment mode the subject field is skipped and typing starts in the description.
            if (view_model.CommentMode)
                DescriptionTextBox.Focus();
            else
                SubjectTextBox.Focus();
        }

        private void AttachedFilesListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(sender is DataGrid list))
                return;
            // Whenever the selection is cleared while rows remain, the first row is selected
            // again.
            if (list.SelectedItem == null && list.Items.Count > 0)
                list.SelectedIndex = 0;
        }
    }
}
