using CommonUtils;
using CommonUtils.Log.Helpers;
using RemoteIssueCreator.DjinDataProvider;
using RemoteIssueCreator.IssueManager;
using RemoteIssueCreator.ObjectModel;
using RemoteIssueCreator.Properties;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using WpfUtils.Notifiers;
using WpfUtils.Windows.BaseViewModels;

namespace RemoteIssueCreator.ViewModels
{
    /// <summary>
    /// Модель представления окна авторизации
    /// </summary>
    public class LoginViewModel : BaseWindowViewModel
    {
        /// <summary>
        /// Only the manager is checked for null in the constructor.
        /// </summary>
        private readonly IDjinDataProvider _djinDataProvider;
        private readonly IIssueManager _manager;
        private bool _isBusy;

        ///<inheritdoc/>
        public LoginViewModel(IDjinDataProvider djin_data_provider, IIssueManager manager, bool auto_login = false)
        {
            _djinDataProvider = djin_data_provider;
            _manager = manager ?? throw new ArgumentNullException(nameof(manager));

            #region Init commands
            // Enabled only while LoginText is non-empty.
            LoginCommand = new RelayCommand(LoginClicked, () => CanLogin);
            #endregion

            // загружаем конфигурацию
            var config_info = djin_data_provider?.GetUserInfo();
            // The saved login is copied only when non-empty. With auto_login, Remember becomes
            // true only when a saved password exists, that is, Item2 is not null.
            if (!string.IsNullOrEmpty(config_info?.Item1))
                LoginText = config_info.Item1;
            // если не автоматический вход - выйдем
            if (!auto_login)
                return;
            // иначе проверим пароль
            if (config_info?.Item2 == null) 
                return;
            // Запомним пароль
            Remember = true;
        }

        #region ViewModel properties
        /// <summary>
        /// Заголовок окна
        /// </summary>
        public override string WindowTitle { get; set; } = Resources.LoginView_WindowTitle;

        #region BiderProperties
        /// <summary>
        /// Запомнить пароль
        /// </summary>
        public bool Remember { get; set; }

        /// <summary>
        /// Логин
        /// </summary>
        public string LoginText { get; set; }

        /// <summary>
        /// Функция получения пароля
        /// </summary>
        public Func<string> GetPasswordUnsecure { get; set; }

        /// <summary>
        /// Состояние обработки
        /// </summary>
        public bool IsBusy
        {
            get =>  _isBusy;
            set
            {
                if (value == _isBusy) 
                    return;
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }
        #endregion

        /// <summary>
        /// Команда - войти
        /// </summary>
        public ICommand LoginCommand { get; }
        #endregion

        #region Business logic
        /// <summary>
        /// Асинхронно запускает процесс логина + сохраняет данные о последнем входе
        /// </summary>
        private async void LoginClicked()
        {
            // LoginAndSaveUserInfoAsync catches every exception, so IsBusy is always reset.
            IsBusy = true;
            await LoginAndSaveUserInfoAsync();
            IsBusy = false;
        }

        /// <summary>
        /// Асинхронно вызвает метод TryCheckAuthentication(), проверяющий 
        ///  актуальность пары логин/пароль, и взводит флаг статуса, 
        ///  в случае успешной проверки
        /// </summary>
        /// <param name="login"></param>
        /// <param name="password"></param>
        public async Task TryLoginAsync(string login, string password, bool silent)
        {
            // Есть ошибки коннекта?
            bool has_errors = true;
            // Валидность пароля
            bool result = false;
            // асинхронно проверяем актуальность
            await Task.Run(() =>
            {
                // A false return from TryCheckAuthentication is treated as a connection error. In
                // that case result is ignored. Both locals are captured by the lambda and read
                // after the await.
                has_errors = !_manager.TryCheckAuthentication(new Authentication { Login = login, Password = password }, out result);
            });
            // Есть ошибки?
            if (has_errors)
            {
                // Если silent - неважно
                if (silent)
                    return;
                // A connection error and a wrong password each leave Loggined unchanged. Loggined
                // is only ever set to true, never back to false.
                MessageBox.Show(Resources.MB_FailedToConnectToServer, 
                                Resources.MB_Title_Error, 
                                MessageBoxButton.OK, 
                                MessageBoxImage.Hand);
                return;
            }
            // Пароль некорректный
            if (!result)
            {
                // Если silent - неважно
                if (silent)
                    return;
                MessageBox.Show(Resources.LoginView_MB_InvalidAuth,
                                Resources.MB_Title_Error,
                                MessageBoxButton.OK,
                                MessageBoxImage.Hand);
                return;
            }
            // login ok
            Loggined = true;
        }

        /// <summary>
        /// Асинхронно вызывает метод Login(), пытаясь войти на сервер, в случае успешного захода, 
        ///  сохраняет логин и, в зависимости от состояния свойства Remember, пароль.
        /// </summary>
        private async Task LoginAndSaveUserInfoAsync()
        {
            try
            {
                // проверяем
                CanCloseWindow = false;
                // If GetPasswordUnsecure is not set, the check runs with a null password. Closing
                // the window is blocked until the finally block.
                await TryLoginAsync(LoginText, GetPasswordUnsecure?.Invoke(), false);
                // On success the login is always saved. The password is read again and saved only
                // when Remember is set, otherwise null is saved.
                if (Loggined)
                {
                    // Сохраняем наши параметры
                    _djinDataProvider.SaveUserInfo(LoginText, Remember ? GetPasswordUnsecure?.Invoke() : null);
                    // закрываем текущее окно
                    CanCloseWindow = true;
                    if (CurrentWindow != null)
                    {
                        // OpenSigninWindow continues to IsSigned and the refresh only when the
                        // dialog result is true.
                        CurrentWindow.DialogResult = true;
                        CurrentWindow.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                AppModel.DebugLog?.Error("Login fault", ex.Expand());
            }
            finally
            {
                // This restores closing on every path, including a failed check or an exception.
                CanCloseWindow = true;
            }
        }

        /// <summary>
        /// Проверяет возможность существования логина: если он не пустой - ок.
        /// </summary>
        private bool CanLogin => !string.IsNullOrEmpty(LoginText);

        /// <summary>
        /// Подключены ли
        /// </summary>
        public bool Loggined { get; private set; }
        #endregion

        ///<inheritdoc/>
        protected override void Dispose(bool disposing)
        {
        }
    }
}
