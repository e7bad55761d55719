using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using RemoteIssueCreator.Utils;
using CommonUtils.IO;
using CommonUtils.IO.Zip;
using CommonUtils.Log.Helpers;

namespace RemoteIssueCreator.DjinDataProvider
{
    /// <summary>
    /// Класс отвечает за получение информации о файлах расположенных внутри директории синхронизации
    /// </summary>
    public class DjinDataProvider : IDjinDataProvider
    {
        /// <summary>
        /// Поле типа DjinDataProviderSettings для хранения ссылки на объект класса
        /// </summary>
        private readonly DjinDataProviderSettings _settings;

        /// <summary>
        /// Конструктор - только принимает проинициализированные настройки и заполняет поле экземпляра класса
        /// </summary>
        /// <param name="settings"></param>
        public DjinDataProvider(
            [CommonUtils.Annotations.NotNull] DjinDataProviderSettings settings)
        {
            // The path checks below run only once, here. A folder created later still leaves its
            // flag false, though GetDumps and GetDebugLogs check again on each call.
            // Directory.Exists returns false for a null path.
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
			CanGetDumps = Directory.Exists(_settings.DumpsPath);
			CanGetDebugLogs = Directory.Exists(_settings.LogsPath);
			CanGetSchedules = true;
        }

        /// <summary>
        /// Общее свойство экземпляра класса, позволяющее установить возможность получения логов или нет
        /// задаётся приватно в классе через сеттер в зависимости от фактически найденного пути для логов
        /// </summary>
        public bool CanGetDebugLogs { get; private set; }

        /// <summary>
        /// Метод возвращающий файлы из папки: "DebugLogSaveDir" заданной через ShPar и логического указания пути "Settings\\DebugLogSaveDir", отбрасывая
        /// пути и оставляя только имена файлов для создания объекта с информацией <see cref="AttachmentInfo"/>
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetDebugLogs(DateTime date_time)
		{
			// Level 0 keys each file by its bare name, e.g. "a.txt".
			return GetFilesFromPathes(GetLogPathes(date_time), 0);
		}

		private IEnumerable<string> GetLogPathes(DateTime date_time) 
		{ 
			var result = new List<string>();

			// A missing folder gives an empty result rather than an exception.
			if (Directory.Exists(_settings.LogsPath))
				result.AddRange(Directory.GetFiles(_settings.LogsPath, $"*{date_time:yyyy-MM-dd}*.txt"));

			return result;
		}

		/// <summary>
		/// Общее свойство экземпляра класса, позволяющее установить возможность получения дампов работы или нет
		/// задаётся приватно в классе через сет в зависимости от фактически найденного пути к дампам
		/// </summary>
		public bool CanGetDumps { get; private set; }

		/// <summary>
		/// Метод возвращающий файлы из папки: "Dumps" заданной через ShPar и логического указания пути "Settings\\DumpsNewPath", отбрасывая
		/// пути и оставляя только имена файлов для создания объекта с информацией <see cref="AttachmentInfo"/>
		/// </summary>
		/// <returns></returns>
		public Dictionary<string, string> GetDumps(DateTime date_time)
        {
            return GetFilesFromPathes(GetDumpPathes(date_time), 0);
		}

		/// <summary>
		/// Метод возвращает список с информацией о всех расписаниях добавленных через ShPar
		/// </summary>
		/// <returns></returns>
		public List<ObjectModel.ScheduleInfo> GetSchedules()
		{
			// ToList returns a copy, so callers cannot change the settings list. A null Schedules
			// throws here.
			return _settings.Schedules.ToList();
		}

		private IEnumerable<string> GetDumpPathes(DateTime date_time)
		{
			var result = new List<string>();

			if (Directory.Exists(_settings.DumpsPath))
				result.AddRange(Directory.GetFiles(_settings.DumpsPath, $"*{date_time:yyyy-MM-dd}*.*"));

			return result;
		}

		/// <summary>
		/// Общее свойство экземпляра класса, позволяющее установить возможность получения расписаний или нет
		/// задаётся приватно в классе через сет
		/// </summary>
		public bool CanGetSchedules { get; private set; }

		/// <summary>
		/// Метод возвращает список кортежей, с именем расписания и набором файлов расписания за указанную дату, с путями относительно папки расписания
		/// объекты будут созданны позже и описаны как <see cref="AttachmentInfo"/>
		/// </summary>
		/// <returns></returns>
		public List<Tuple<string, Dictionary<string, string>>> GetSchedules(DateTime date_time, IEnumerable<ObjectModel.ScheduleInfo> shedules)
		{
			// Level 2 keeps the schedule folder and the date folder in each key. Every schedule
			// gets an entry, with an empty dictionary when it has no folder for that date.
			return shedules.Select(schedule_info => new Tuple<string, Dictionary<string, string>>(schedule_info.ScheduleName, GetFilesFromPathes(GetSchedulesPathes(date_time, schedule_info), 2))).ToList();
		}

		private IEnumerable<string> GetSchedulesPathes(DateTime date_time, ObjectModel.ScheduleInfo schedule_info) 
		{ 
			// Files for a schedule are expected in a subfolder named by the date in yyyy-MM-dd
			// form.
			var path = Path.Combine(schedule_info.Path, date_time.ToString("yyyy-MM-dd"));

			if (!Directory.Exists(path)) return new string[0];

			// This is enumerated lazily, but the ToList in GetSchedules forces it before
			// returning.
			return Directory.EnumerateFiles(path);
		}

		/// <summary>
		/// Метод для получения настроек - возвращает словарь:
		/// ключ - "system\\" и путь файла относительно базового пути настроек из конфига ShPar (со всеми подпапками),
		/// а также "root\\ShPar.ini" для файла ShPar.ini из папки приложения, если он есть;
		/// значение - полный путь к файлу
		/// </summary>
		/// <returns></returns>
		public Dictionary<string, string> GetSettings()
		{
			// Any I/O error drops the whole result, including files already collected, and returns
			// an empty dictionary.
			try
			{
				var files = new Dictionary<string, string>();

				if (Directory.Exists(_settings.BaseSettingsPath))
				{
					foreach (var filePath in Directory.GetFiles(_settings.BaseSettingsPath, "*.*", SearchOption.AllDirectories))
						files.Add("system\\" + filePath.Substring(_settings.BaseSettingsPath.Length + 1), filePath);
				}

				var rootPath = this.GetAppInfo()?.RootPath;

				if (rootPath != null && Directory.Exists(rootPath) && File.Exists(Path.Combine(rootPath, @"ShPar.ini")))
				{
					// This key cannot clash with the entries above, since those all start with
					// "system\".
					files.Add(@"root\ShPar.ini", Path.Combine(rootPath, @"ShPar.ini"));
				}

                return files;
			}
			catch (Exception exc)
			{
				AppModel.DebugLog?.Error("GetSettings() error", exc.Expand());
				return new Dictionary<string, string>();
			}
		}

        /// <summary>
        /// Метод для получения информации о программе.
        /// </summary>
        public ObjectModel.AppInfo GetAppInfo()
        {
            return _settings.AppInfo;
		}

        /// <summary>
        /// Метод для сохранения логина и пароля текущего пользователя в настройках.
		/// Пароль сохраняется зашифрованным.
        /// </summary>
        public void SaveUserInfo(string login, string password)
		{
			var settingsNode = _settings.SettingsNodeProviderFunc?.Invoke();
			if(settingsNode == null)
			{
				AppModel.DebugLog?.Warning("SaveUserInfo() error", "settings_node == null");
				return;
			}

			var currentUserLogin = Solrovan.SolrovanEnvironment.AdministrationImpl?.CurrentUser?.Login;
			if(currentUserLogin == null)
			{
				AppModel.DebugLog?.Warning("SaveUserInfo() error", "current_user == null");
				return;
			}

			// Values are kept per current user under user_infos\<login>, so each user has a
			// separate saved login.
			settingsNode.SetValue($@"user_infos\{currentUserLogin}\login", login);
			// A null or empty password is stored as an empty string without encryption.
			settingsNode.SetValue($@"user_infos\{currentUserLogin}\password", string.IsNullOrEmpty(password) ? string.Empty : SecurityLogic.EncryptString(password, SecurityLogic.ClientKey, SecurityLogic.ClientIv));
		}

        /// <summary>
        /// Метод для получения сохранённых логина и пароля текущего пользователя.
		/// Возвращает не шифрованный пароль, а расшифрованный.
        /// </summary>
        public Tuple<string, string> GetUserInfo()
        {
			var settingsNode = _settings.SettingsNodeProviderFunc?.Invoke();
			if (settingsNode == null)
			{
				AppModel.DebugLog?.Warning("GetUserInfo() error", "settings_node == null");
				return new Tuple<string, string>(null, null);
			}

			var currentUserLogin = Solrovan.SolrovanEnvironment.AdministrationImpl?.CurrentUser?.Login;
			if (currentUserLogin == null)
			{
				AppModel.DebugLog?.Warning("GetUserInfo() error", "current_user == null");
				return new Tuple<string, string>(null, null);
			}

			// "as string" yields null when the value is missing or is not a string.
			var login = settingsNode.GetValue($@"user_infos\{currentUserLogin}\login") as string;
			var password = settingsNode.GetValue($@"user_infos\{currentUserLogin}\password") as string;

			if (login == null)
			{
				AppModel.DebugLog?.Info("GetUserInfo()", "login == null");

				return new Tuple<string, string>(null, null);
			}

			if (password == null)
			{
				return new Tuple<string, string>(login, null);
			}
			else
				return new Tuple<string, string>(login, SecurityLogic.DecryptString(password, SecurityLogic.ClientKey, SecurityLogic.ClientIv));
		}

		private static Dictionary<string, string> GetFilesFromPathes(IEnumerable<string> file_pathes, int file_path_level)
		{
			var files = new Dictionary<string, string>();

			foreach (var file_path in file_pathes)
				files[GetFileNameWithFolders(file_path, file_path_level)] = file_path;

			return files;
		}

		private static string GetFileNameWithFolders(string file_path, int file_path_level)
		{
			var str_name = Path.GetFileName(file_path);
			file_path = Path.GetDirectoryName(file_path);

			// Returns null when the path has no name or no folder. Paths from Directory.GetFiles
			// or EnumerateFiles always have both.
			if (string.IsNullOrEmpty(str_name) || string.IsNullOrEmpty(file_path))
				return null;

			var tmpPath = file_path;

			for (int i = 0; i < file_path_level; i++)
			{
				// GetFullPath resolves ".." so the result is an absolute prefix to strip.
				tmpPath = Path.GetFullPath(Path.Combine(tmpPath, "..")); 
			}

			// With level 0 the whole folder is stripped, leaving just the name. With level 2,
			// "C:\s\A\D\f.txt" becomes "\A\D\f.txt", starting with a separator. The prefix matches
			// only when file_path is already absolute.
			return Path.Combine(file_path.Replace(tmpPath, ""), str_name);
		}

		public static string CreateArchiveFromMap(string archive_name, Dictionary<string, string> files_for_archive, bool speed_limit_mode)
		{
			var archiveFolder = Path.Combine(Path.GetTempPath(), @"issue_archives");

			if (!Directory.Exists(archiveFolder))
				Directory.CreateDirectory(archiveFolder);

			string archivePath = Path.Combine(archiveFolder, archive_name);

			// An archive with the same name in the shared temp folder is replaced.
			if (File.Exists(archivePath))
				File.Delete(archivePath);

			// Returns null when zipping fails, so callers must check before using the path.
			if (!ZipHelper.ZipData(archivePath, files_for_archive, speed_limit_mode))
				return null;

			return archivePath;
		}
    }
}
