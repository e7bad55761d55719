/*
 * Opens the issue list as a modal dialog. It applies the requested culture, builds a data provider
 * from the settings node the caller supplies, pairs an IssuesView with its view model in a window,
 * and shows that window over the current process's main window.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using D23API.Telemetry;
using Solrovan;
using Solrovan.Plugins;
using RemoteIssueCreator.DjinDataProvider;
using RemoteIssueCreator.ObjectModel;
using RemoteIssueCreator.ViewModels;
using RemoteIssueCreator.Views;
using WpfUtils.Windows.Helpers;

namespace RemoteIssueCreator
{
    [Exporting(typeof(IRedmineIssueManager))]
    public class RedmineIssueManager : IRedmineIssueManager
    {
        public void ShowIssues(string service_uri, CultureInfo culture, Func<IValueContainerEditable> settings_node_provider_func)
        {
            // The culture is set before any view or view model exists, so their resource strings
            // load in it.
            Properties.Resources.Culture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            var djin_data_provider = new DjinDataProvider.DjinDataProvider(DjinDataProviderSettingsFactory.BuildStandardSettings(settings_node_provider_func));
#pragma warning disable WPF0041
            var view = new IssuesView();
            var view_model = new IssuesViewModel(djin_data_provider, service_uri);
#pragma warning restore WPF0041
            var window = WindowBuilder.BuildWindow(view, view.GetType(), view_model.WindowTitle, true);
            var parent_handle = Process.GetCurrentProcess().MainWindowHandle;
            WindowShowHelper.ShowModal(view_model, window, parent_handle);
        }
    }
}
