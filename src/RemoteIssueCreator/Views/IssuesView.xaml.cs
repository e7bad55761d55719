/*
 * Code-behind for the issue list, where double-clicking a row adds a comment to that row's issue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RemoteIssueCreator.ViewModels;
using RemoteIssueCreator.DjinDataProvider;
using WpfUtils.Windows.BaseViews;
using WpfUtils.Windows.Helpers;

namespace RemoteIssueCreator.Views
{
    public partial class IssuesView
    {
        public IssuesView()
        {
            InitializeComponent();
            CreateIssueButton.Focus();
            WindowsHelper.CloseWindowByEscape(this);
        }

        private void IssueRow_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!(DataContext is IssuesViewModel view_model))
                return;
            // The row item is passed to both CanExecute and Execute, so a disabled command ignores
            // the double-click.
            if (!view_model.AddCommentCommand.CanExecute(((DataGridRow)sender).Item))
                return;
            view_model.AddCommentCommand.Execute(((DataGridRow)sender).Item);
        }
    }
}
