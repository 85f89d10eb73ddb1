using System;
using System.IO;
using System.Text;

namespace FenreLio
{
    /// <summary>
    /// службы платформы
    /// </summary>
    public interface IUtils
    {
        void RunInMainThread(Action action);
    }

    public static class Utils
    {
        public static IUtils Curr
        {
            // Resolved from the container on each access.
            get { return Ioc.Curr.GetInstance<IUtils>(); }
        }

        /// <summary>
        /// MD5 строки в UTF-8, шестнадцатеричный вид в нижнем регистре
        /// </summary>
        public static string MD5(string s)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(s));
                var sb = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// личная папка приложения
        /// </summary>
        public static string GetPersonalFolder()
        {
            // Create makes the folder if it is missing.
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
        }

        /// <summary>
        /// размер файла в байтах, -1 если файла нет
        /// </summary>
        public static long GetFileSize(string path)
        {
            var info = new FileInfo(path);
            // -1 tells a missing file from an empty one (0).
            return info.Exists ? info.Length : -1;
        }
    }
}
