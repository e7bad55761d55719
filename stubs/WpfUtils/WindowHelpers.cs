// Stand-in for the maker's WpfUtils library (see README.md): building and showing windows.
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using WpfUtils.Windows.BaseViewModels;

namespace WpfUtils.Windows.Helpers
{
    public static class WindowBuilder
    {
        /// <summary>A window that holds the view, sized to it when size_to_content is set.</summary>
        public static Window BuildWindow(FrameworkElement view, Type view_type, string title, bool size_to_content)
        {
            return new Window
            {
                Name = view_type.Name + "Window",
                Title = title,
                Content = view,
                SizeToContent = size_to_content ? SizeToContent.WidthAndHeight : SizeToContent.Manual,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
        }
    }

    public static class WindowShowHelper
    {
        public static bool? ShowModal(BaseWindowViewModel view_model, Window window, Window owner)
        {
            window.Owner = owner;
            return ShowModal(view_model, window);
        }

        public static bool? ShowModal(BaseWindowViewModel view_model, Window window, IntPtr owner_handle)
        {
            new WindowInteropHelper(window).Owner = owner_handle;
            return ShowModal(view_model, window);
        }

        /// <summary>Shows the window as a dialog over the view model; it stays open while CanCloseWindow is false.</summary>
        private static bool? ShowModal(BaseWindowViewModel view_model, Window window)
        {
            window.DataContext = view_model;
            view_model.CurrentWindow = window;
            window.Closing += (sender, args) => args.Cancel |= !view_model.CanCloseWindow;
            return window.ShowDialog();
        }
    }

    public static class WindowsHelper
    {
        /// <summary>Escape closes the element's window.</summary>
        public static void CloseWindowByEscape(FrameworkElement element)
        {
            element.PreviewKeyDown += (sender, args) =>
            {
                if (args.Key == Key.Escape)
                    Window.GetWindow(element)?.Close();
            };
        }
    }
}
