/*
 * Code-behind for the login form. Enter runs the login button's command, and the view model reads
 * the password through a delegate that reads the password box.
 */
using System.Windows;
using System.Windows.Input;
using WpfUtils.Windows.BaseViews;
using WpfUtils.Windows.Helpers;
using RemoteIssueCreator.ViewModels;

namespace RemoteIssueCreator.Views
{
    public partial class LoginView
    {
        public LoginView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
            KeyDown += OnKeyDown;
            WindowsHelper.CloseWindowByEscape(this);
        }

        private void OnKeyDown(object sender, KeyEventArgs key_event_args)
        {
            if (key_event_args.Key != Key.Return)
                return;
            // Enter does nothing when no command is bound or when the command cannot run.
            if (LoginButton.Command?.CanExecute(null) ?? false)
                LoginButton.Command?.Execute(null);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (!(DataContext is LoginViewModel view_model))
                return;
            // The password is read only on demand, straight from the box, as plain text.
            view_model.GetPasswordUnsecure = GetPasswordUnsecure;

            if (string.IsNullOrEmpty(view_model.LoginText))
                LoginTextBox.Focus();
            else
                FormPasswordBox.Focus();
        }

        private string GetPasswordUnsecure() => FormPasswordBox.Password;
    }
}
