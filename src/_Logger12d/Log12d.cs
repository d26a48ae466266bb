using System;
using System.Collections.Generic;
using System.IO;

namespace _Logger12d
{
    /// <summary>
    /// Appends dated lines to the long-term log and to the log file given with -l, if any.
    /// </summary>
    public class Log12d
    {
        private readonly List<string> log_files = new List<string>();

        public Int32 Log_Level { get; set; }

        /// <summary>
        /// Opens the long-term log. Environment variables in the path are expanded and its folder
        /// is created when missing.
        /// </summary>
        public void Init(string log_file, string header)
        {
            add_log_file(Environment.ExpandEnvironmentVariables(log_file), header);
        }

        public void log_command_line(string[] args)
        {
            message_log_print("Command line: " + String.Join(" ", args));
        }

        /// <summary>
        /// With "-l FILE" or "--log FILE" in args, that file also gets the header and every line
        /// logged after it.
        /// </summary>
        public void check_for_log_file(string[] args, string header)
        {
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "-l" || args[i] == "--log")
                {
                    add_log_file(Path.GetFullPath(args[i + 1]), header);
                    return;
                }
            }
        }

        public void message_log_print(string message)
        {
            foreach (string log_file in log_files)
            {
                write_line(log_file, message);
            }
        }

        /// <summary>
        /// Logs the message of e, then of each inner exception, where the cause is kept.
        /// </summary>
        public void error_log_print(Exception e)
        {
            for (Exception ex = e; ex != null; ex = ex.InnerException)
            {
                message_log_print("Error: " + ex.Message);
            }
        }

        public void log_completion()
        {
            message_log_print("Completed");
        }

        private void add_log_file(string log_file, string header)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(log_file));
            log_files.Add(log_file);
            write_line(log_file, header);
        }

        private static void write_line(string log_file, string message)
        {
            using (FileStream stream = new FileStream(log_file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
            using (StreamWriter writer = new StreamWriter(stream))
            {
                writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message);
            }
        }
    }
}
