/*
 * Turns a print file into a PDF, queues it to a printer, or both, as the command-line switches
 * direct, and can then delete its temporary working folder. Main sets up a logger, parses the
 * switches into ArgumentList and restores saved printer settings. For PDF output it runs the first
 * helper writer found beside the executable. It then queues the input to the selected printer, and
 * it is an error if neither a PDF nor a printer job results. Any failure is logged and cancels the
 * folder deletion, so cleanup runs only after a pass without exceptions.
 */
using System;
using System.IO;
using System.Printing;
using CommandLineParser;
using CommandLineParser.Arguments;
using GDI_PrinterSettings;
using _Logger12d;
using System.Reflection;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;
using _FileUtils12d;
using System.Threading;

namespace _brateTo
{
    /// <summary>
    /// All work happens in Main in two try blocks: processing first, then optional cleanup, each
    /// logging its own errors.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Passed to Log12d.Init before any argument is parsed, so startup and the raw command line
        /// are recorded even when parsing fails.
        /// </summary>
        private const string long_term_log_file = @"%TEMP%\12d\brateTo.log";
        /// <summary>
        /// The work folder is deleted at the end only if its name ends with this suffix, so a
        /// folder without it, given with -d, is left in place.
        /// </summary>
        private const string tmp_folder_extensn = ".tmp";
        /// <summary>
        /// Fields are filled by CommandLineParser through the attributes, and Main reads their
        /// Parsed status with LookupArgument by long name ("printer", "input", "output", "folder").
        /// The names must match exactly.
        /// </summary>
        class ArgumentList
        {
            [SwitchArgument('d', "delete", false, Description = "Delete folder when finished")]
            public bool deleteOnComplete;

            [FileArgument('i', "input", Description = "Input file", FileMustExist = true)]
            public FileInfo inputFile;

            [FileArgument('o', "output", Description = "Output file", FileMustExist = false)]
            public FileInfo outputFile;

            [FileArgument('l', "log", Description = "Log file", FileMustExist = false)]
            public FileInfo logFile;

            [FileArgument('p', "printer", Description = "Printer settings file", FileMustExist = true)]
            public FileInfo printerFile;

            /// <summary>
            /// With SetAsCurrent the parser makes this folder the process's current directory,
            /// which is why cleanup moves to the parent before deleting it. The PDF writer also
            /// runs here.
            /// </summary>
            [DirectoryArgument('w', "work", Description = "Working directory", DirectoryMustExist=true, SetAsCurrent = true)]
            public DirectoryInfo workDirectory;

            /// <summary>
            /// When given, the PDF writer gets the *.tmp files listed from this folder instead of
            /// the single input file.
            /// </summary>
            [DirectoryArgument('F', "folder", Description = "Input folder", DirectoryMustExist = true)]
            public DirectoryInfo inputFolder;

            [ValueArgument(typeof(decimal), 'v', "version", Description = "Set desired version")]
            public decimal version = 2.0m;

            [ValueArgument(typeof(decimal), 'V', "Verbosity", Description = "Set desired logging level")]
            public decimal verbosity = 1m;

            /// <summary>
            /// A value of 1 forces the PDF path even when the output extension is not ".pdf". The
            /// bounds allow only 0 or 1.
            /// </summary>
            [BoundedValueArgument(typeof(Int32), 'f', "format", Description = "Set desired format", MinValue = 0, MaxValue = 1)]
            public Int32 format;

        }

        [STAThread]
        static void Main(string[] args)
        {

            Log12d log12d = new Log12d();
            int winver = Environment.OSVersion.Version.Major;

            // The assembly full name ("name, Version=..., Culture=..., PublicKeyToken=...") is cut
            // before ", Culture" and the OS version is added, giving the header line for the log.
            string log = Assembly.GetExecutingAssembly().GetName().ToString();
            int ver_end = log.IndexOf(", Culture");
            if (ver_end == 0 )
                ver_end = log.Length;
            log = log.Substring(0,ver_end) + "   O/S version "+ Environment.OSVersion.Version;

            Int32 _custom_settings;
            // This is a bit field read from the environment. A missing or non-numeric value gives
            // 0x0001, which leaves bit 0x0002 (open the PDF afterwards) clear, while "3" sets it.
            String _s_custom_setting = Environment.GetEnvironmentVariable("allow_pdf_writer_4d");
            if (!Int32.TryParse(_s_custom_setting, out _custom_settings))
                _custom_settings = 0x0001;

            // Fixed at 3 and used as the log level, so the verbosity > 2 checks during cleanup
            // always log their messages.
            Int32 verbosity = 3;
            log12d.Init(long_term_log_file, log);
            log12d.log_command_line(args);
            log12d.check_for_log_file(args, log);
            log12d.Log_Level = verbosity;

            CommandLineParser.CommandLineParser parser = new CommandLineParser.CommandLineParser();
            // Short switches must be written separately, e.g. "-d -w x", not grouped as "-dw".
            parser.AllowShortSwitchGrouping = false;

             
            ArgumentList parsedArguments = new ArgumentList();
            parser.ExtractArgumentAttributes(parsedArguments);          
                        
            try
            {       
                PrinterSettings settings = new PrinterSettings();
                
                // Parsing is inside the try, so a bad argument or a file that must exist but
                // doesn't is logged by the catch and turns off folder deletion.
                parser.ParseCommandLine(args);
                settings.set_logging(log12d);

                // restore printer settings first if any
                if (parser.LookupArgument("printer").Parsed)
                {
                    log12d.message_log_print("Restore printer settings");
                    // Printer settings are restored before the input is queued further down.
                    settings.RestorePrinterSettings(parsedArguments.printerFile);
                }
                
                // add file to queue if any
                if (parser.LookupArgument("input").Parsed)
                {
                    
                    string input = parsedArguments.inputFile.FullName;

                    // The local string is passed by ref, but later steps use
                    // parsedArguments.inputFile, not this variable.
                    File12d.wait_on_file(ref input);

                    // Becomes true once the PDF writer has exited, which lets a run with no
                    // printer selected still succeed.
                    bool have_output = false;
                    // if we specify output then see if the format is pdf and we have a pdf writer
                    if (parser.LookupArgument("output").Parsed)
                    {
                        // Either condition picks the PDF path, e.g. -f 1 with "a.out", or -f 0
                        // with "a.pdf". The extension test is case-sensitive, so "a.PDF" qualifies
                        // only with -f 1.
                        if (parsedArguments.format == 1 || parsedArguments.outputFile.Extension == ".pdf")
                        {
                            // check output directory exists
                            if (!parsedArguments.outputFile.Directory.Exists )
                                throw new Exception("pdf output folder does not exist!");

                            // delete output if it already exists
                            if (parsedArguments.outputFile.Exists)
                            {
                                try
                                {
                                    // The old output is removed before the writer runs, so a
                                    // leftover file cannot pass for new output. A failure is
                                    // rethrown with its cause attached.
                                    parsedArguments.outputFile.Delete();
                                }                  
                                catch (System.Exception ex)
                                {
                                    throw new Exception("Cannot replace pdf output file!",ex);
                                }
                                  
                            }

                            string pdfWriter = Path.GetDirectoryName(Application.ExecutablePath) + "\\";

                            // Candidates are tried in this order beside the executable. The first
                            // that exists wins, and w_num then selects its options; e.g. only
                            // gxps.exe present gives w_num 2. If none exists, pdf_writer is left
                            // holding the last candidate, and the File.Exists check below skips
                            // the PDF step.
                            string[] writers = new string[] {"oblazoPdf.bat", "oblazoPdf.exe","gxps.exe"};
                            // The batch file gets no extra options, and both executables get the
                            // same pdfwrite options.
                            string[] writer_options =  new string[] { "", " -sDEVICE=pdfwrite -dAutoFilterColorImages=true " , " -sDEVICE=pdfwrite -dAutoFilterColorImages=true " };
                            string pdf_writer="";
                            int w_num = 0;
                            for( ; w_num <= writers.GetUpperBound(0); ++w_num )
                            {
                                pdf_writer = pdfWriter + writers[w_num];
                                if (File.Exists(pdf_writer))
                                    break;
                            }
                            // if we have a pdf writer
                            if (File.Exists(pdf_writer))
                            {
                                using (Process process = new Process())
                                {
                                    try
                                    {
                                        // write the pdf
                                        ProcessStartInfo _path_info = new System.Diagnostics.ProcessStartInfo();
                                        _path_info.FileName = pdf_writer;
                                        // E.g. output C:\out\a.pdf with gxps.exe builds ' -o
                                        // "C:\out\a.pdf"  -sDEVICE=pdfwrite
                                        // -dAutoFilterColorImages=true ', and the input comes
                                        // next.
                                        String _options = " -o \"" + parsedArguments.outputFile.FullName + "\" " + writer_options[w_num];
                                        if (parser.LookupArgument("folder").Parsed )
                                        {
                                            // The folder listing is appended as returned, without
                                            // the quotes that a single input file gets.
                                            _path_info.Arguments = _options + File12d.list_files_in_folder(ref parsedArguments.inputFolder, "*.tmp", false); // pdf writer knows about temp folders so dont have to append .tmp to log file folder
                                        }
                                        else
                                            _path_info.Arguments = _options + "\"" + parsedArguments.inputFile.FullName + "\"";
                                        _path_info.CreateNoWindow = true;
                                        // CreateNoWindow works only when UseShellExecute is false,
                                        // so the writer runs without a console window.
                                        _path_info.UseShellExecute = false;
                                        _path_info.WorkingDirectory = parsedArguments.workDirectory.FullName;
                                        process.StartInfo = _path_info;
                                        process.Start();
                                        // A writer still running after 600000 ms (ten minutes)
                                        // fails the run as a pdf not written.
                                        if (!process.WaitForExit(600000)) // will time out in 10 mins -should be plenty :)
                                            throw new TimeoutException();
                                    }
                                    catch (Exception)
                                    {
                                        // Every failure, the timeout included, becomes this
                                        // message without the original exception. The outer catch
                                        // logs it and keeps the work folder.
                                        throw new Exception("writing pdf");
                                    }

                                    // Runs only when bit 0x0002 of allow_pdf_writer_4d is set.
                                    if( (_custom_settings & 0x0002) == 0x0002 )
                                    { 
                                        try
                                        {
                                            // open the pdf
                                            ProcessStartInfo _viewer = new System.Diagnostics.ProcessStartInfo();
                                            _viewer.FileName = parsedArguments.outputFile.FullName;
                                            // The same Process object is reused, and shell
                                            // execution opens the PDF in the application
                                            // associated with the file type. Errors are swallowed
                                            // so a viewer problem cannot fail a PDF that was
                                            // already written.
                                            _viewer.UseShellExecute = true;
                                            _viewer.WorkingDirectory = Path.GetDirectoryName(_viewer.FileName);
                                            process.StartInfo = _viewer;
                                            process.Start();
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    have_output = true;
                                }
                            }
                        }
                    }

                    // A selected printer still gets the job even after a PDF was written. The
                    // exception is raised only when neither happened.
                    if (settings != null && settings.PrinterSelected())
                    {
                        // The output path is given to the settings before the file is queued.
                        if (parser.LookupArgument("output").Parsed)
                            settings.set_output_file(parsedArguments.outputFile.FullName);
                        settings.add_to_queue(ref parsedArguments.inputFile);
                    }
                    else if (!have_output)
                        throw new Exception("No Printer specified");
                }
            }
            catch (Exception e)
            {
                log12d.error_log_print(e);
                // After any failure the working folder is kept, leaving its files in place.
                parsedArguments.deleteOnComplete = false;
            }


            try
            {
                // Deletion needs both -d and a work folder whose name ends in ".tmp".
                if (parsedArguments.deleteOnComplete && parsedArguments.workDirectory.Name.EndsWith(tmp_folder_extensn))
                {
                    // wait on pdf writer to release prt file
                    if (verbosity > 2)
                        log12d.message_log_print("Waiting on input file");

                    // Leaves the work folder, which the parser made current, so that it is not the
                    // current directory while it is being deleted.
                    Directory.SetCurrentDirectory("..");

                    // we only need to wait on the prt file since all other files will have finished and closed by now
                    string file = parsedArguments.inputFile.FullName;
                    // This waits on the input file with the values 600000, 50 and true. The 600000
                    // matches the ten-minute limit given to the pdf writer above.
                    File12d.wait_on_file(ref file, 600000, 50, true);

                    //and give time for last minute writes
                    System.Threading.Thread.Sleep(10000);

                    if (verbosity > 2)
                        log12d.message_log_print("Removing temp files");

                    // The folder is removed only after the input-file wait and the ten-second
                    // pause.
                    File12d.wait_on_delete_folder(ref parsedArguments.workDirectory, 60000, 50);
                }

                // Reached whether or not deletion applied. A failure in cleanup goes to the catch
                // below.
                log12d.log_completion();
            }
            catch (Exception e)
            {
                // Cleanup errors are only logged, and nothing is rethrown.
                log12d.error_log_print(e);
            }

        }

    }

}
