namespace RemoteIssueCreator.ObjectModel
{
    /// <summary>
    /// Объект модели отвечающий за информацию о приложении
    /// </summary>
    public class AppInfo
    {
        /// <summary>
        /// Свойство для получения/установки WorkStation.
        /// </summary>
        public string WorkStation { get; set; }
        /// <summary>
        /// Свойство для получения/установки пути к папке приложения
        /// </summary>
        public string RootPath { get; set; }
        /// <summary>
        /// Свойство для получения/установки AppName.
        /// </summary>
        public string AppName { get; set; }
        /// <summary>
        /// Свойство для получения/установки AppVersion.
        /// </summary>
        public string AppVersion { get; set; }
        /// <summary>
        /// Свойство для получения/установки LicenceInfo.
        /// </summary>
        public string LicenceInfo { get; set; }
    }

    /// <summary>
    /// Объект модели - информация о вложении на сервер
    /// </summary>
    public class AttachmentInfo
    {
        /// <summary>
        /// Свойство для полычения/установки имени для категории файла.
        /// </summary>
        public string ViewName { get; set; }
        /// <summary>
        /// Свойство для полычения/установки имени файла.
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// Свойство для получения/установки пути к файлу.
        /// </summary>
        public string FilePath { get; set; }
        /// <summary>
        /// Свойство для получения/установки размера файла.
        /// </summary>
        public long Size { get; set; }
        
        /// <summary>
        /// Свойство для получения/приватной установки признака - должен ли передаваться файл архивированным.
        /// </summary>
        public bool MustBeArchived { get; private set; }
        /// <summary>
        /// Свойство для получения/приватной установки словаря файлов для архива, ключ это имя файла внутри архива
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> ArchiveContent { get; private set; }

        /// <summary>
        /// Конструктор для вложения файла.
        /// </summary>
        /// <param name="view_name"> - категория файла.</param>
        /// <param name="file_name"> - имя файла.</param>
        /// <param name="file_path"> - путь к файлу.</param>
        /// <param name="size"> - размер файла.</param>
        public AttachmentInfo(string view_name, string file_name, string file_path, long size = 0)
        {
            ViewName = view_name;
            FileName = file_name;
            FilePath = file_path;
            // A size of 0 is the default when the caller does not pass one.
            Size = size;
        }

        /// <summary>
        /// Конструктор для вложения архивированных файлов.
        /// </summary>
        /// <param name="view_name"> - категория архивируемого файла.</param>
        /// <param name="file_name"> - имя создоваемого архива.</param>
        /// <param name="archive_content"> - словарь с файлами для создания архива, ключ имя файла внутри архива.</param>
        public AttachmentInfo(string view_name, string file_name, System.Collections.Generic.Dictionary<string, string> archive_content) 
        {
            // FilePath stays null and Size stays 0. RemoteIssueManager skips attachments whose
            // FilePath is null, so the archive must be built, for example by CreateArchiveFromMap,
            // and its path set before sending.
            ViewName = view_name;
            FileName =  file_name;
            ArchiveContent = archive_content;
            MustBeArchived = true;
        }
    }
}
