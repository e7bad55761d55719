using System.Collections.Generic;

using Newtonsoft.Json;

namespace RemoteIssueCreator.ObjectModel
{
    /// <summary>
    /// Объект модели - информация о сообщении внутри инцидента
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class IssueMessage
    {
        /// <summary>
        /// Свойство для получения/установки уникального номера сообщения в инциденте
        /// </summary>
        [JsonProperty]
        public int? Id { get; set; }
        /// <summary>
        /// Свойство для получения/установки темы сообщения в инциденте
        /// </summary>
        [JsonProperty]
        public string Title { get; set; }
        /// <summary>
        /// Свойство для получения/установки основного текста сообщения в инциденте
        /// </summary>
        [JsonProperty]
        public string Body { get; set; }
        /// <summary>
        /// Свойство для получения/установки прикреплённых файлов в сообщениии в инциденте; читает и задаёт экземпляр класса List<AttachmentInfo>
        /// </summary>
        public List<AttachmentInfo> AttachedFiles { get; set; } = new List<AttachmentInfo>();
    }
}
