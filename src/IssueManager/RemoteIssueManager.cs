using System;
using System.Collections.Generic;
using System.Net.Http;

using Newtonsoft.Json;
using DataServiceUtils.Client.Request;
using System.IO;
using CommonUtils.Log.Helpers;

namespace RemoteIssueCreator.IssueManager
{
    /// <summary>
    /// Класс отвечает за обработку подготовки файлов для отправки их на сервер при создании инцидента или сообщения в инциденте
    /// Используется во вью моделях при нажатии на кнопку создать инцидент или внутри всплывающего окна при создании сообщения
    /// </summary>
    public class RemoteIssueManager : IRemoteIssueManager, IIssueManager
    {
		private const string CHECK_AUTHENTICATION_POSTFIX = "/Authentication";
		private const string ACTIVE_ISSUES_POSTFIX = "/ActiveIssues";
		private const string NEW_ISSUE_MESSAGE_POSTFIX = "/WriteNewIssue";

		/// <summary>
		/// Свойство для проверки факта аутентификации - пришёл на сервер или нет
		/// Доступно только на чтение из вне класса
		/// </summary>
		public bool Logged { get; private set; }
		/// <summary>
		/// Свойство для проверки инициализации модели
		/// </summary>
		private bool _inited;
		/// <summary>
		/// Свойство для хранения uri-сервиса с которым будет происходить работа при инициализации
		/// </summary>
		private string _serviceUri;

		/// <summary>
		/// Свойство для получения имени пользователя в случае успешной аутентификации
		/// </summary>
		public string LoginName => _authentication?.Login;

		/// <summary>
		/// Свойство для хранения аутентификации пользователя которая будет использоваться при работе, при этом считает что в случае передачи пустого объекта - 
		/// работа будет не возможна в любое время внутри кода
		/// </summary>
		private ObjectModel.Authentication _authentication;

		/// <summary>
		/// Общий метод инициализации внутренних компонентов модели - запоминает uri-сервиса и отмечает факт инициализации,
		/// в случае передачи null выбросит exception
		/// </summary>
		/// <param name="service_uri"></param>
		public void Initialize(string service_uri)
        {
            // Calling this again changes the service address but keeps the current authentication.
            _serviceUri = service_uri ?? throw new ArgumentNullException(nameof(service_uri));
            _inited = true;
        }

		/// <summary>
		/// Метод для проверки факта аутентификации - отправляет данные аутентификации на сервер и в случае успешного ответа сервера возвращает в result true,
		/// а иначе - false
		/// </summary>
		/// <param name="authentication">объект аутентификации с уже проставленными данными</param>
		/// <param name="result">результат аутентификации; сам метод возвращает факт того, что запрос успешно дошёл до сервера и получен ответ, при этом кидает exception в случае
		/// если метод был использован без инициализации</param>
		/// <returns></returns>
		public bool TryCheckAuthentication(
			ObjectModel.Authentication authentication,
			out bool result)
		{
			if (!_inited) throw new Exception("Not initialized");

			// This is set before any return, so result is false whenever the post fails.
			result = false;

			// Plain concatenation, so service_uri must not end with '/'.
			string uri = _serviceUri + CHECK_AUTHENTICATION_POSTFIX;
			var formContent = new MultipartFormDataContent();
			formContent.Add(new StringContent(JsonConvert.SerializeObject(authentication)), "authentication");

			if (!PostHelper.TryPostContentByHttp(uri, formContent, out string str_result))
			{
				AppModel.DebugLog?.Warning("GetActiveIssues fault", "Failed to post raw data to server...");
				return false;
			}

			// The server answers with a JSON string, so the quotes are part of the comparison. Any
			// other body counts as a failed login.
			result = str_result == "\"Authentication successful\"";

			// A failed check leaves Logged and any earlier accepted authentication unchanged.
			if (!result) return true;
			Logged = true;
			_authentication = authentication;
			return true;
		}

		/// <summary>
		/// Метод для получения списка активных инцидентов пользователя с сервера - возвращает null, если пользователь не аутентифицирован,
		/// запрос не удался или ответ сервера не удалось разобрать; кидает exception в случае если метод был использован без
		/// инициализации модели
		/// </summary>
		/// <returns></returns>
		public List<ObjectModel.IssueInfo> GetActiveIssues()
		{
			if (!_inited) throw new Exception("Not initialized");

			// This stays null until a TryCheckAuthentication call succeeds.
			if (_authentication == null) return null;

			string uri = _serviceUri + ACTIVE_ISSUES_POSTFIX;
			var formContent = new MultipartFormDataContent();
			formContent.Add(new StringContent(JsonConvert.SerializeObject(_authentication)), "authentication");

			if (!PostHelper.TryPostContentByHttp(uri, formContent, out string str_result))
			{
				AppModel.DebugLog?.Warning("GetActiveIssues fault", "Failed to post GetActiveIssues to server...");
				return null;
			}

			try
			{
				// A body of "null" gives null without an exception.
				return JsonConvert.DeserializeObject<List<ObjectModel.IssueInfo>>(str_result);
			}
			catch (Exception exc)
			{
				AppModel.DebugLog?.Error("GetActiveIssues fault", exc.Expand());
				return null;
			}
		}

		/// <summary>
		/// Метод для создания нового инцидента - отсылает информацию на сервер,
		/// использует StreamContent для передачи файлов, файлы с FilePath == null пропускаются,
		/// как и файлы, с которыми общий размер вложений превышает 2 ГБ;
		/// выкидывает exception в случае если метод был использован без
		/// инициализации модели, в случае проблем на стороне сервера возвращает false
		/// </summary>
		/// <param name="message">информация о создоваемом инциденте</param>
		/// <returns></returns>
		public bool TryWriteNewIssue(ObjectModel.IssueMessage message)
		{
			if (!_inited) throw new Exception("Not initialized");

			if (_authentication == null) return false;

			string uri = _serviceUri + NEW_ISSUE_MESSAGE_POSTFIX;
			var formContent = new MultipartFormDataContent();
			formContent.Add(new StringContent(JsonConvert.SerializeObject(_authentication)), "authentication");
			formContent.Add(new StringContent(JsonConvert.SerializeObject(message)), "message");
			
			if(message.AttachedFiles != null)
			{
				long size = 0;

				foreach (ObjectModel.AttachmentInfo info in message.AttachedFiles)
				{
					// Attachments made with the archive constructor have no FilePath and are
					// skipped. Their FilePath must be set before sending.
					if (info.FilePath == null)
					{
						AppModel.DebugLog?.Warning("TryWriteNewIssue() error: FilePath equal null", $"FilePath = null, FileName = '{info.FileName ?? "null"}'");
						continue;
					}

					FileInfo file_info = new FileInfo(info.FilePath);
					// A missing file makes Length throw out of this method.
					size += file_info.Length;

					// The total keeps the skipped sizes, so after the first overflow every later
					// file is skipped too. Example: with 1.5 GB, 1 GB and 0.1 GB, only the first
					// is sent. Int32.MaxValue is 2147483647 bytes.
					if (size > Int32.MaxValue)
					{
						AppModel.DebugLog?.Warning("Issue attachments limit overflow (2GB)", $"File skipped - '{info.FilePath}'");
						continue;
					}

					// FileShare.ReadWrite allows files that another process still holds open for
					// writing, such as logs.
					var fileContent = new StreamContent(File.Open(info.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
					fileContent.Headers.Add("Content-Type", "application/octet-stream");
					// The form field name is the full local path, and FileName is sent as the file
					// name.
					formContent.Add(fileContent, info.FilePath, info.FileName);
				}
			}

			// Only delivery is checked, and the response body is ignored.
			if (!PostHelper.TryPostContentByHttp(uri, formContent))
			{
				AppModel.DebugLog?.Warning("GetActiveIssues fault", "Failed to post raw data to server...");
				return false;
			}

			return true;
		}
	}
}
