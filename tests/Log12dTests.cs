/*
 * Runs one logger session through two files: the long-term log, whose path is built from an
 * environment variable that the test sets, and the file named after -l. Each expected line must
 * appear in both files.
 */
using System;
using System.IO;
using _Logger12d;
using Xunit;

public class Log12dTests
{
    [Fact]
    public void LogsEveryLineToTheLongTermLogAndTheLogFileGiven()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Environment.SetEnvironmentVariable("BRATETO_TEST_TEMP", folder);
        string longTerm = Path.Combine(folder, "12d", "brateTo.log");
        string given = Path.Combine(folder, "run.log");
        // Only "-l" with the word after it adds a second file; "-p printer.dat" is just logged.
        string[] args = { "-p", "printer.dat", "-l", given };

        Log12d log = new Log12d();
        log.Init(Path.Combine("%BRATETO_TEST_TEMP%", "12d", "brateTo.log"), "brateTo header");
        log.log_command_line(args);
        log.check_for_log_file(args, "brateTo header");
        log.message_log_print("Restore printer settings");
        log.error_log_print(new Exception("Exception: Opening/reading printer settings", new Exception("Checking Settings Format")));
        log.log_completion();

        foreach (string file in new[] { longTerm, given })
        {
            string text = File.ReadAllText(file);
            foreach (string line in new[] { "brateTo header", "Restore printer settings", "Opening/reading printer settings", "Checking Settings Format", "Completed" })
                Assert.Contains(line, text);
        }
        // The command line is logged before check_for_log_file adds the second file, so only the
        // long-term log holds it.
        Assert.Contains("-p printer.dat -l", File.ReadAllText(longTerm));
        Directory.Delete(folder, true);
    }
}
