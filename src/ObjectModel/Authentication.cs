using Newtonsoft.Json;

namespace RemoteIssueCreator.ObjectModel
{
    /// <summary>
    /// Объект модели для работы с аутентификацией
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Authentication
    {
        /// <summary>
        /// Свойство для получения/установки имени пользователя
        /// </summary>
        [JsonProperty]
        public string Login { get; set; }
        /// <summary>
        /// Свойство для получения/установки пароля пользователя
        /// </summary>
        [JsonProperty]
        public string Password { get; set; }
    }
}
