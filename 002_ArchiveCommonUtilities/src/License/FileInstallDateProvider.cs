/*
 * Gives the install date as the file-system creation time of Archive.BE.dll in the application
 * base directory. It throws FileNotFoundException when that file is absent.
 */
using System;
using System.IO;

namespace Archive.Common.Utilities.License
{
    public class FileInstallDateProvider : IInstallDateProvider
    {
        private static string s_contentRoot => AppDomain.CurrentDomain.BaseDirectory;

        private const string Filename = "Archive.BE.dll";

        private static string s_filepath => Path.Combine(s_contentRoot, Filename);
        public DateTime GetInstallDate()
        {
            if (!File.Exists(s_filepath))
            {
                throw new FileNotFoundException("Не удаётся найти файл.", s_filepath);
            }

            // GetCreationTime returns local time, the same clock the trial check compares with
            // DateTime.Now.
            return File.GetCreationTime(s_filepath);
        }
    }
}
