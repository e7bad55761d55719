using Newtonsoft.Json;

namespace RemoteIssueCreator.ObjectModel
{
    /// <summary>
    /// Объект модели - информация о инциденте
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class IssueInfo
    {
        /// <summary>
        /// Свойство для получения/установки уникального номера инцидента
        /// </summary>
        [JsonProperty]
        public int Id { get; set; }
        /// <summary>
        /// Свойство для получения/установки темы инцидента
        /// </summary>
        [JsonProperty]
        public string Title { get; set; }
        /// <summary>
        /// Свойство для получения/установки статуса инцидента для работы внутри кода
        /// </summary>
        [JsonProperty]
        public string Status { get; set; }
        /// <summary>
        /// Свойство для получения текста статуса инцидента для пользователя
        /// </summary>
        public string StatusText => Status.ToText();
        /// <summary>
        /// Свойство для получения/установки адреса для перехода к инциденту в браузере
        /// </summary>
        [JsonProperty]
        public string UriToIssue { get; set; }
    }

    /// <summary>
    /// Метод расширения Text для получения типа статуса инцидента в виде текста для пользователя
    /// </summary>
    public static class IssueStatusLocalization
    {
        /// <summary>
        /// Метод расширения для перевода статуса из ответа сервера в локализованный текст для пользователя;
        /// неизвестный статус возвращается без изменений
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public static string ToText(this string status)
        {
            // A null status throws here, so StatusText throws when Status is missing from the
            // server's JSON. ToLower makes matching case-insensitive.
            switch (status.ToLower())
            {
                case "new":
                    return Properties.Resources.IssueStatusNew;
                // This needs the space exactly, so "in_progress" or "inprogress" falls to the
                // default.
                case "in progress":
                    return Properties.Resources.IssueStatusInProgress;
                case "resolved":
                    return Properties.Resources.IssueStatusResolved;
                case "awaiting":
                    return Properties.Resources.IssueStatusAwaiting;
               case "feedback":
                    return Properties.Resources.IssueStatusFeedback;
                default:
                    // Unknown statuses are shown as received, keeping their original case.
                    return status;
            }
        }
    }
}
