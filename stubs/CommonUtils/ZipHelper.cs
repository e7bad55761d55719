// Stand-in for the maker's CommonUtils library (see README.md): zip archives of the host's files.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;

namespace CommonUtils.IO.Zip
{
    public static class ZipHelper
    {
        private const int PIECE_SIZE = 1024 * 1024;
        private const int PAUSE_MS = 20;

        /// <summary>
        /// Writes a zip archive holding each file of the map under its key. The sources are read with
        /// FileShare.ReadWrite, since the host keeps writing its logs; with speed_limit_mode they are read
        /// in pieces with short pauses, so that the host's disk is not saturated.
        /// </summary>
        public static bool ZipData(string archive_path, Dictionary<string, string> files, bool speed_limit_mode)
        {
            try
            {
                using (var archive = new ZipArchive(new FileStream(archive_path, FileMode.Create), ZipArchiveMode.Create))
                {
                    foreach (var file in files)
                    {
                        using (var source = new FileStream(file.Value, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (var target = archive.CreateEntry(file.Key).Open())
                            Copy(source, target, speed_limit_mode);
                    }
                }
                return true;
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                return false;
            }
        }

        private static void Copy(Stream source, Stream target, bool speed_limit_mode)
        {
            var buffer = new byte[PIECE_SIZE];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                target.Write(buffer, 0, read);
                if (speed_limit_mode)
                    Thread.Sleep(PAUSE_MS);
            }
        }
    }
}
