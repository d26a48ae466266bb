using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace _FileUtils12d
{
    /// <summary>
    /// Polling waits on files and folders that other processes still write, hold or remove.
    /// </summary>
    public static class File12d
    {
        /// <summary>
        /// Polls every retry_interval ms until the file exists and can be opened for exclusive read
        /// and write. After time_limit ms it throws a TimeoutException where throw_on_timeout is
        /// set, and returns false otherwise.
        /// </summary>
        public static bool wait_on_file(ref string file_name, int time_limit = 600000, int retry_interval = 50, bool throw_on_timeout = false)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    using (new FileStream(file_name, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    {
                        return true;
                    }
                }
                catch (IOException)
                {
                }
                if (watch.ElapsedMilliseconds >= time_limit)
                {
                    if (throw_on_timeout)
                        throw new TimeoutException("Timeout waiting on file " + file_name);
                    return false;
                }
                Thread.Sleep(retry_interval);
            }
        }

        /// <summary>
        /// Polls until the file no longer exists, or throws a TimeoutException after time_limit ms.
        /// </summary>
        public static bool wait_on_file_to_go(ref string file_name, int time_limit, int retry_interval = 250)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (File.Exists(file_name))
            {
                if (watch.ElapsedMilliseconds >= time_limit)
                    throw new TimeoutException("Timeout waiting on removal of file " + file_name);
                Thread.Sleep(retry_interval);
            }
            return true;
        }

        /// <summary>
        /// Deletes the folder with all it holds, retrying while something still holds a file. After
        /// time_limit ms the last error is thrown.
        /// </summary>
        public static bool wait_on_delete_folder(ref DirectoryInfo folder, int time_limit, int retry_interval)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    folder.Delete(true);
                    return true;
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    if (watch.ElapsedMilliseconds >= time_limit)
                        throw;
                }
                Thread.Sleep(retry_interval);
            }
        }

        /// <summary>
        /// The files that match pattern, each full path in double quotes, in name order and
        /// separated by spaces, for a command line.
        /// </summary>
        public static string list_files_in_folder(ref DirectoryInfo folder, string pattern, bool recursive)
        {
            FileInfo[] files = folder.GetFiles(pattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
            string[] names = Array.ConvertAll(files, file => "\"" + file.FullName + "\"");
            Array.Sort(names, StringComparer.OrdinalIgnoreCase);
            return String.Join(" ", names);
        }
    }
}
