using CommonUtils.Log.Helpers;
using RemoteIssueCreator.DjinDataProvider;
using RemoteIssueCreator.IssueManager;
using RemoteIssueCreator.ObjectModel;
using RemoteIssueCreator.Properties;
using RemoteIssueCreator.Views;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using WpfUtils.Notifiers;
using WpfUtils.Windows.BaseViewModels;
using WpfUtils.Windows.Helpers;

namespace RemoteIssueCreator.ViewModels
{
    /// <summary>
    /// Main window model for the list of active issues. If the manager is not logged in after
    /// Initialize, the constructor queues OpenSigninWindow(true) on the current dispatcher, so the
    /// sign-in dialog opens only after construction has returned.
    /// </summary>
    public class IssuesViewModel : BaseWindowViewModel
    {
        #region Constraints and fields
        private readonly IDjinDataProvider _djinDataProvider;
        private readonly IRemoteIssueManager _issueManager;
        private bool _isSigned;
        private bool _isRefreshing;
        #endregion
        /// <summary>
        /// Конструктро
        /// </summary>
        /// <param name="djin_data_provider"></param>
        /// <param name="service_uri"></param>
        public IssuesViewModel(IDjinDataProvider djin_data_provider, string service_uri)
        {
            _djinDataProvider = djin_data_provider ?? throw new ArgumentNullException(nameof(djin_data_provider));

            #region Init commands
            // Passes false so that a manual sign-in does not turn on Remember from a saved
            // password.
            SigninCommand = new RelayCommand((x) => OpenSigninWindow(false));
            SignoutCommand = new RelayCommand(Signout, () => IsSigned);
            CreateIssueCommand = new RelayCommand(CreateIssue, () => IsSigned);
            // Enabled only for an IssueInfo parameter. CreateIssue calls AddComment(null)
            // directly, which opens the dialog for a new issue.
            AddCommentCommand = new RelayCommand(x => AddComment(x as IssueInfo), x => x is IssueInfo); 
            OpenUriInBrowserCommand = new RelayCommand(x => OpenUriInBrowser(x as string));
            // Disabled while a refresh runs. RefreshIssues also checks the flag itself because
            // other methods call it without going through the command.
            RefreshCommand = new RelayCommand(RefreshIssues, () => !IsRefreshing);
            #endregion
            #region Connect to service
            // Запускаем менеджер задач
            _issueManager = new RemoteIssueManager();
            // Подключаемся к сервису
            _issueManager.Initialize(service_uri);

            // Отладочный лог
            AppModel.DebugLog?.Log("IssuesViewModel created");
            #endregion
            // Подключились к сервису
            if (_issueManager.Logged)
                return;
            // Еще нет - предлагаем подключиться
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => OpenSigninWindow(true)));
        }

        #region ViewModel Properties
        /// <summary>
        /// Заголовок окна
        /// </summary>
        public override string WindowTitle { get; set; } = Resources.IssuesView_WindowTitle;
        /// <summary>
        /// Окно
        /// </summary>
        public Window MainWindow { get; set; }

        /// <summary>
        /// Комманда входа
        /// </summary>
        public ICommand SigninCommand { get; }

        /// <summary>
        /// Комманда выхода
        /// </summary>
        public ICommand SignoutCommand { get; }

        /// <summary>
        /// Комманда создания новой задачи
        /// </summary>
        public ICommand CreateIssueCommand { get; }

        /// <summary>
        /// Комманда к сервису добавить комментарий
        /// </summary>
        public ICommand AddCommentCommand { get; }

        /// <summary>
        /// Комманда кликнули на uri
        /// </summary>
        public ICommand OpenUriInBrowserCommand { get; }

        /// <summary>
        /// Комманда обновить список 
        /// </summary>
        public ICommand RefreshCommand { get; }

        /// <summary>
        /// Информация по активным задачам
        /// </summary>
        public ObservableCollection<IssueInfo> ActiveIssueInfos { get; } = new ObservableCollection<IssueInfo>();

        /// <summary>
        /// Состояние подключения
        /// </summary>
        public bool IsSigned 
        {
            get => _isSigned;
            set
            {
                if (value == _isSigned)
                    return;
                _isSigned = value;
                OnPropertyChanged(nameof(IsSigned));
            }
        }

        /// <summary>
        /// В процессе обновления
        /// </summary>
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                if (value == _isRefreshing)
                    return;
                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        /// <summary>
        /// Можно ли закрывать окно
        /// </summary>
        public override bool CanCloseWindow => !IsRefreshing;
        #endregion

        #region Commands implementation
        /// <summary>
        /// Асинхронное обновление списка
        /// </summary>
        private async void RefreshIssues()
        {
            // Signout, OpenSigninWindow and AddComment call this directly, so this check keeps two
            // refreshes from clearing and filling the list at the same time.
            if (IsRefreshing)
                return;
            // While true, CanCloseWindow is false. UpdateActiveIssuesAsync catches its own
            // exceptions, so the flag is always reset afterwards.
            IsRefreshing = true;
            await UpdateActiveIssuesAsync();
            IsRefreshing = false;
        }

        /// <summary>
        /// Выйти из аккаунта
        /// </summary>
        private void Signout()
        {
            // IsSigned must be false before RefreshIssues runs. The refresh then only clears the
            // list and does not query the service.
            try
            {
                // Сбрасываем состояние подключения
                IsSigned = false;
                // Чистим список задач
                RefreshIssues();
                // Чистим сохраненный пароль
                var user_info = _djinDataProvider.GetUserInfo();
                // Keeps the saved login and stores an empty string in place of the password.
                _djinDataProvider.SaveUserInfo(user_info.Item1, string.Empty);
            }
            catch (Exception ex)
            {
                AppModel.DebugLog?.Error("Signout fault", ex.Expand());
            }
        }

        /// <summary>
        /// Открывает окно авторизации, при необходимости подключается к сервису
        /// </summary>
        /// <param name="auto_login"></param>
        public async void OpenSigninWindow(bool auto_login)
        {
            try
            {
                // vm для авторизации
                var login_vm = new LoginViewModel(_djinDataProvider, _issueManager, auto_login);
                // Если есть имя - сразу и пробуем получить права
                var login_data = _djinDataProvider?.GetUserInfo();
                // The silent attempt uses the saved credentials and shows no message boxes. If it
                // fails, the dialog below is shown.
                await login_vm.TryLoginAsync(login_data?.Item1, login_data?.Item2, true);
                if (!login_vm.Loggined)
                {
                    // Создаем окно с содержимым
                    var login_view = new LoginView();
                    var login_win = WindowBuilder.BuildWindow(login_view, login_view.GetType(), login_vm.WindowTitle, true);
                    // Показываем окно, если нужно поменять учетную запись
                    var res = WindowShowHelper.ShowModal(login_vm, login_win, CurrentWindow);
                    // A null or false dialog result counts as cancel. The method then returns with
                    // IsSigned and the list unchanged.
                    if (!(res ?? false))
                        return;
                }
                // Проверяем статус подключения
                if (login_vm.Loggined)
                    IsSigned = true;
                // Обновляем текущие задачи
                RefreshIssues();
            }
            catch (Exception ex)
            {
                AppModel.DebugLog?.Error("OpenSigninWindow fault", ex.Expand());
            }
        }

        /// <summary>
        /// Обновить информацию по активным задачам конкретного клиента
        /// </summary>
        private async Task UpdateActiveIssuesAsync()
        {
            // The list is cleared first. It therefore stays empty when the user is not signed in,
            // when GetActiveIssues returns null, or when it throws. Task.Run keeps the service
            // call off the UI thread. The continuation resumes on the captured dispatcher context,
            // so the collection is filled on the UI thread.
            try
            {
                // Чистим
                ActiveIssueInfos.Clear();
                // Если не подключились
                if (!IsSigned)
                    return;
                // Активные задачи
                var active_issues = await Task.Run(() => _issueManager.GetActiveIssues());
                // Заполним таблицу
                active_issues?.ForEach(ActiveIssueInfos.Add);
            }
            catch (Exception ex)
            {
                AppModel.DebugLog?.Error("UpdateActiveIssuesAsync fault", ex.Expand());
            }
        }

        /// <summary>
        /// Создать новый запрос
        /// </summary>
        public void CreateIssue()
        {
            // Новая задача - без выбранной
            AddComment(null);
        }

        /// <summary>
        /// Добавить комментарий к выбранной задаче
        /// </summary>
        /// <param name="issue_info"></param>
        private void AddComment(IssueInfo issue_info)
        {
            // The list is refreshed after the dialog closes, whatever result the dialog returned.
            try
            {
                // Создаем окно с содержимым
                var new_issue_view = new NewIssueView();
                // A null issue_info means a new issue instead of a comment on an existing one.
                var new_issue_vm = new NewIssueViewModel(_issueManager, _djinDataProvider, issue_info);
                var new_issue_win = WindowBuilder.BuildWindow(new_issue_view, new_issue_view.GetType(), new_issue_vm.WindowTitle, true);
                // Показываем окно
                WindowShowHelper.ShowModal(new_issue_vm, new_issue_win, CurrentWindow);
                // Обновляем состояние активных задач
                RefreshIssues();
            }
            catch (Exception ex)
            {
                AppModel.DebugLog?.Error("AddComment fault", ex.Expand());
            }
        }

        /// <summary>
        /// Открыть в стандартном браузере URL
        /// </summary>
        /// <param name="uri"></param>
        private void OpenUriInBrowser(string uri)
        {
            // A null or empty uri is ignored without logging.
            if (string.IsNullOrEmpty(uri))
                return;
            try
            {
                // The string is passed as is to Process.Start. Any failure to open it is only
                // logged.
                Process.Start(uri);
            }
            catch (Exception ex)
            {
                AppModel.DebugLog?.Error("OpenUriInBrowser fault", ex.Expand());
            }
        }
        #endregion

        /// <summary>
        /// Диспозал
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
        }
    }
}
