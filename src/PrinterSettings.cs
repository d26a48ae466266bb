/*
 * Loads a saved printer configuration (a DEVMODE block followed by a DEVNAMES block) from a file.
 * It merges that configuration with the named printer's driver settings through winspool, then
 * prints an XPS file to that printer's queue using a print ticket copied from the loaded settings.
 * The settings are held in DMW and devnames, which RestorePrinterSettings fills and most later
 * steps read, so a restore must come before set_output_file, add_to_queue or print_via_dialog.
 * add_to_queue applies the settings, opens the queue, synchronizes the ticket and submits the job,
 * and it runs clean_up at the end. For the device named by device_PDF995 it also claims a lock
 * file, rewrites the PDF995 ini values for the output name and a helper program, and afterwards
 * waits for the output file. set_logging must be called first, because several error paths log
 * without checking the level.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Windows.Xps.Packaging;
using System.Windows.Documents;
using System.Windows.Xps;
using System.IO;
using System.Printing;
using System.Printing.Interop;
using System.Threading;
using System.Reflection;
using _FileUtils12d;
using _WinRegistry12d;
using _Logger12d;

namespace GDI_PrinterSettings
{
    public class PrinterSettings
    {
        /// <summary>
        /// Handle from OpenPrinter(bool); ClosePrinter() closes it and resets it to IntPtr.Zero, so
        /// zero means no printer is open.
        /// </summary>
        private IntPtr hPrinter;
        /// <summary>
        /// Settings in wide DEVMODE form. read_printer_settings fills it, either directly or
        /// through import_settings from the ANSI form, and ApplyPrinterSettings, SynchPrintTicket,
        /// set_output_file and the PDF995 checks read it.
        /// </summary>
        private DEVMODEW DMW;
        /// <summary>
        /// Output buffer sized by the first DocumentProperties call; it is freed and reset to zero
        /// inside the same Apply call.
        /// </summary>
        private IntPtr ptrDM;
        private int sizeOfDevMode;
        private int lastError;
        private int nBytesNeeded;
        /// <summary>
        /// Result of the last OpenPrinter or DocumentProperties call, shared by OpenPrinter(bool)
        /// and both Apply methods; zero is treated as failure.
        /// </summary>
        private Int64 nRet;
        /// <summary>
        /// Unmanaged copy of the settings handed to DocumentProperties as input; it is freed and
        /// reset to zero inside the same Apply call.
        /// </summary>
        private IntPtr yDevModeData;
        /// <summary>
        /// Device, driver and output names decoded by BytesToDevNames; device is the printer name
        /// used both to open the printer and to find its queue.
        /// </summary>
        private DevNames devnames;
        /// <summary>
        /// Taken from the queue's current job settings in add_to_queue; SynchPrintTicket writes
        /// into it, so that assignment must come first.
        /// </summary>
        private PrintTicket printTicket;

        /// <summary>
        /// Previous ProcessPDF value from the ini, saved by PDF995_SetFlag before it is
        /// overwritten; clean_up resets it to empty.
        /// </summary>
        private string PDF995_process;
        /// <summary>
        /// Previous Output File value from the ini, saved by PDF995_SetFlag before it is
        /// overwritten.
        /// </summary>
        private string PDF995_filename;
        private const Int32 DMA_saved_len = 2516;

        private const int DM_DUPLEX=0x00000001;
        private const int DM_IN_PROMPT=0x00000004;
        /// <summary>
        /// DM_IN_BUFFER | DM_OUT_BUFFER is the fMode for the merge calls: the driver reads the
        /// input DEVMODE and writes the merged result to the output buffer.
        /// </summary>
        private const int DM_IN_BUFFER=0x00000008;
        private const int DM_OUT_BUFFER=0x00000002;
        private const Int16 DM_COLOR=0x00000800;
        /// <summary>
        /// The dmColor value for colour; SynchPrintTicket maps every other value to Grayscale.
        /// </summary>
        private const Int16 DMCOLOR_COLOR=2;
        private const int PRINTER_ACCESS_ADMINISTER = 0x00000004;
        private const int SERVER_ACCESS_ADMINISTER = 0x00000001;
        private const int SERVER_ACCESS_ENUMERATE = 0x00000002;
        private const int PRINTER_ACCESS_USE = 0x00000008;
        private const int STANDARD_RIGHTS_REQUIRED = 0x000F0000;
        /// <summary>
        /// 0x000F0000 | 0x4 | 0x8 = 0x000F000C.
        /// </summary>
        private const int PRINTER_ALL_ACCESS = (STANDARD_RIGHTS_REQUIRED | PRINTER_ACCESS_ADMINISTER | PRINTER_ACCESS_USE);
        private const int SERVER_ALL_ACCESS = (STANDARD_RIGHTS_REQUIRED | SERVER_ACCESS_ADMINISTER | SERVER_ACCESS_ENUMERATE);
        /// <summary>
        /// Compared exactly, and so case-sensitively, with DMW.dmDeviceName to switch on the PDF995
        /// handling in set_output_file, add_to_queue and clean_up.
        /// </summary>
        private const string device_PDF995 = "PDF995";
        /// <summary>
        /// Placed around output_file by set_output_file when the device is PDF995.
        /// </summary>
        private const string output_prefix = "&lt;pdf995:";
        private const string output_suffix = "&gt;";
        /// <summary>
        /// Section and key names that PDF995_SetFlag reads and writes in the ini file;
        /// cn_Process_Flag is the flag file name inside the PDF995 folder.
        /// </summary>
        private const string cn_PARAMETERS = "PARAMETERS";
        private const string cn_Output_Key = "Output File";
        private const string cn_Process_Key = "ProcessPDF";
        private const string cn_Process_Flag = "flag";
        /// <summary>
        /// Relative path appended to the folder returned by PDF995_GetPath.
        /// </summary>
        private const string cn_IniFile_Name = @"res\pdf995.ini";
        /// <summary>
        /// 30 * 60 * 1000 = 1,800,000. This is the wait limit used when PDF995_TIME_LIMIT_4D is
        /// unset, empty or not a number.
        /// </summary>
        private const int def_time_limit = 30 * 60 * 1000;
        /// <summary>
        /// Retry interval passed to the File12d waits on the output file and on the lock file.
        /// </summary>
        private const int def_retry_interval = 250;

        private string output_file;          // put here actual value of printer output name
        /// <summary>
        /// Output name wrapped with the PDF995 prefix and suffix, or a plain copy for other
        /// devices; set by set_output_file.
        /// </summary>
        private string decorated_output_file;
        private Log12d log12d;
        /// <summary>
        /// Above 0, the main steps are logged; above 1, the detailed steps are logged too. Error
        /// messages are logged at any level.
        /// </summary>
        private Int64 logLevel;

        /// <summary>
        /// ANSI and wide forms of the same winspool functions follow. OpenPrinter(bool) picks the
        /// order in which to try them, and each Apply method uses the matching DocumentProperties
        /// form.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "DocumentPropertiesA", SetLastError = true,
            ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int DocumentProperties(IntPtr hwnd, IntPtr hPrinter,
            [MarshalAs(UnmanagedType.LPStr)] string pDeviceName, IntPtr pDevModeOutput, IntPtr pDevModeInput, int fMode);

        [DllImport("winspool.Drv", EntryPoint = "DocumentPropertiesW", SetLastError = true,
            ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int DocumentPropertiesW(IntPtr hwnd, IntPtr hPrinter,
            [MarshalAs(UnmanagedType.LPWStr)] string pDeviceName, IntPtr pDevModeOutput, IntPtr pDevModeInput, int fMode);

        [DllImport("winspool.Drv", EntryPoint = "GetPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true,
           CallingConvention = CallingConvention.StdCall)]
        private static extern bool GetPrinter(IntPtr hPrinter, Int32 dwLevel, IntPtr pPrinter, int dwBuf, out int dwNeeded);

        [DllImport("winspool.Drv", EntryPoint = "GetPrinterW", SetLastError = true, CharSet = CharSet.Auto, ExactSpelling = true,
           CallingConvention = CallingConvention.StdCall)]
        private static extern bool GetPrinterW(IntPtr hPrinter, Int32 dwLevel, IntPtr pPrinter, int dwBuf, out int dwNeeded);

        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true,
         CallingConvention = CallingConvention.StdCall)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true,
         CallingConvention = CallingConvention.StdCall)]
        private static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter, out IntPtr hPrinter, IntPtr pd);

        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterW", SetLastError = true, CharSet = CharSet.Auto, ExactSpelling = true,
        CallingConvention = CallingConvention.StdCall)]
        private static extern bool OpenPrinterW([MarshalAs(UnmanagedType.LPWStr)] string  szPrinter, out IntPtr hPrinter, IntPtr pd);

        [DllImport("winspool.drv", EntryPoint = "SetPrinterA", SetLastError = true, CharSet = CharSet.Ansi,
        ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool SetPrinter(IntPtr hPrinter, Int32 Level, IntPtr pPrinter, Int32 Command);

        [DllImport("winspool.drv", EntryPoint = "SetPrinterW", SetLastError = true, CharSet = CharSet.Auto,
        ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool SetPrinterW(IntPtr hPrinter, Int32 Level, IntPtr pPrinter, Int32 Command);

        /// <summary>
        /// Copies the copy count, orientation, colour and quality from DMW into printTicket;
        /// add_to_queue must assign printTicket first. Always returns true.
        /// </summary>
        public bool SynchPrintTicket()
        {
            // Example: dmCopies 3 gives CopyCount 3. Any orientation other than portrait, zero
            // included, becomes Landscape.
            printTicket.CopyCount = DMW.dmCopies;
            // 1. Orientation
            printTicket.PageOrientation = ((PageOrientation)DMW.dmOrientation == PageOrientation.DMORIENT_PORTRAIT ? System.Printing.PageOrientation.Portrait : System.Printing.PageOrientation.Landscape);
            // 2. Color/MonoChrome
            printTicket.OutputColor = (DMW.dmColor == DMCOLOR_COLOR ? OutputColor.Color : OutputColor.Grayscale);
            // 3. dmPrintQuality

            switch ((PrintResolution)DMW.dmPrintQuality)
            {
                // A dmPrintQuality outside these four cases, such as a positive dots-per-inch
                // value, leaves OutputQuality as the queue had it.
                case PrintResolution.DMRES_HIGH:
                    printTicket.OutputQuality = OutputQuality.High;
                    break;
                case PrintResolution.DMRES_MEDIUM:
                    printTicket.OutputQuality = OutputQuality.Normal;
                    break;
                case PrintResolution.DMRES_LOW:
                case PrintResolution.DMRES_DRAFT:
                    printTicket.OutputQuality = OutputQuality.Draft;
                    break;
            }
            return true;
        }
        /// <summary>
        /// Wide path, used by add_to_queue when the OS major version is above 5. It marshals DMW,
        /// opens the printer (wide form first) and asks the driver for its DEVMODE size. It then
        /// merges the input into a buffer of that size, frees both buffers and closes the printer.
        /// If nRet is zero at the end, it throws a Win32Exception carrying the last error, after
        /// the printer has been closed.
        /// </summary>
        public bool ApplyPrinterSettings()
        {
            // 3 = DM_ORIENTATION (1) | DM_PAPERSIZE (2), so the driver takes only orientation and
            // paper size from the input and keeps its own values for every other field. The value
            // is written into DMW itself, so later reads of DMW see it.
            DMW.dmFields = 3;
            // DocumentPropertiesW takes a pointer, so the managed struct is copied into unmanaged
            // memory first.
            yDevModeData = Marshal.AllocHGlobal(Marshal.SizeOf(DMW));
            Marshal.StructureToPtr(DMW, yDevModeData, true);

            if (logLevel > 1)
            {
                log12d.message_log_print("Opening Printer Connection");
            }
            OpenPrinter(true);

            IntPtr ptr = IntPtr.Zero;

            // With null buffers and fMode 0, the call returns the size in bytes of the driver's
            // full DEVMODE, including any private driver data after the public fields.
            sizeOfDevMode = DocumentPropertiesW(IntPtr.Zero, hPrinter, devnames.device, ptr, ptr, 0);
            if (sizeOfDevMode > 0)
            {
                ptrDM = Marshal.AllocCoTaskMem(sizeOfDevMode);
                // The input DEVMODE is merged in and the result is written to ptrDM.
                int fMode = DM_OUT_BUFFER | DM_IN_BUFFER;
                if (logLevel > 1)
                {
                    log12d.message_log_print("Merging Printer Settings");
                }
                try
                {
                    nRet = DocumentPropertiesW(IntPtr.Zero, hPrinter, devnames.device, ptrDM, yDevModeData, fMode);
                    Marshal.PtrToStructure(ptrDM, typeof(DEVMODEW));
                }
                catch
                {
                    log12d.message_log_print("Failed to apply Printer Settings: ignored");
                }
                // Freed here whether the merge returned or threw.
                Marshal.FreeCoTaskMem(ptrDM);
                ptrDM = IntPtr.Zero;
            }   else
            {
                log12d.message_log_print("Failed to query Printer Settings: ignored");
            }
            Marshal.FreeHGlobal(yDevModeData);
            yDevModeData = IntPtr.Zero;
            if (nRet == 0)
            {
                lastError = Marshal.GetLastWin32Error();
                ClosePrinter();
                throw new Win32Exception(lastError);
            }
            ClosePrinter();
            return Convert.ToBoolean(nRet);         // full settings now applied to printer
        }
        /// <summary>
        /// ANSI path, used when the OS major version is 5 or lower. It converts DMW with
        /// export_settings and opens the printer ANSI form first. On a zero nRet it logs the
        /// problem and returns false rather than throwing; both buffers are freed and the printer
        /// is closed in either case.
        /// </summary>
        public bool ApplyPrinterSettingsA()
        {
            DEVMODEA  temp = export_settings();

            // 15 = DM_ORIENTATION | DM_PAPERSIZE | DM_PAPERLENGTH | DM_PAPERWIDTH (1 + 2 + 4 + 8).
            // The flags are set on the exported copy, so DMW keeps its own value.
            temp.dmFields = 15;
            yDevModeData = Marshal.AllocHGlobal(Marshal.SizeOf(temp));
            Marshal.StructureToPtr(temp, yDevModeData, true);
            if (logLevel > 1)
            {
                log12d.message_log_print("Opening Printer Connection");
            }
            OpenPrinter(false);

            IntPtr ptr = IntPtr.Zero;
            sizeOfDevMode = DocumentProperties(IntPtr.Zero, hPrinter, devnames.device, ptr, ptr, 0);
            ptrDM = Marshal.AllocCoTaskMem(sizeOfDevMode);
            int fMode = DM_OUT_BUFFER | DM_IN_BUFFER;
            if (logLevel > 1)
            {
                log12d.message_log_print("Merging Printer Settings(ANSI)");
            }
            try
            {
                nRet = DocumentProperties(IntPtr.Zero, hPrinter, devnames.device, ptrDM, yDevModeData, fMode);
                // The merged result is read back only to log its device and form names.
                DEVMODEA PrintDM = (DEVMODEA)Marshal.PtrToStructure(ptrDM, typeof(DEVMODEA));
                if (logLevel > 1)
                {
                    log12d.message_log_print("Merged properties for " + PrintDM.dmDeviceName + " (" + PrintDM.dmFormName + ")");
                }
            }
            catch 
            {
                log12d.message_log_print("Failed to apply Printer Settings: ignored");
            }
            Marshal.FreeCoTaskMem(ptrDM);
            ptrDM = IntPtr.Zero;
            Marshal.FreeHGlobal(yDevModeData);
            yDevModeData = IntPtr.Zero;
            if (nRet == 0)
            {
                lastError = Marshal.GetLastWin32Error();
                log12d.message_log_print("Unable to set printer properties");
            }
            if (logLevel > 1)
            {
                log12d.message_log_print("Close Printer Settings");
            }
            ClosePrinter();
            return Convert.ToBoolean(nRet);         // full settings now applied to printer
        }
        /// <summary>
        /// Opens devnames.device into hPrinter, trying the preferred form first and then the other
        /// one. With bln_unicode true the order is W then A; with false it is A then W. If every
        /// attempt fails, it throws a Win32Exception. An empty device name skips all of this and
        /// just reports whether a handle is already held. devnames.device must not be null.
        /// </summary>
        private bool OpenPrinter(bool bln_unicode)
        {
            if (devnames.device.Length > 0)
            {
                nRet = 0;
                if (bln_unicode)
                {
                    // The bool result becomes 1 or 0, so a zero nRet means the open failed.
                    nRet = Convert.ToInt32(OpenPrinterW(devnames.device, out hPrinter, IntPtr.Zero));
                }
                if (nRet == 0)
                {
                    nRet = Convert.ToInt32(OpenPrinter(devnames.device, out hPrinter, IntPtr.Zero));
                }
                if ((nRet == 0)&&(bln_unicode==false))
                {
                    nRet = Convert.ToInt32(OpenPrinterW(devnames.device, out hPrinter, IntPtr.Zero));
                }
                if (nRet == 0)
                {
                    lastError = Marshal.GetLastWin32Error();
                    throw new Win32Exception(lastError);
                }
                if (bln_unicode)
                {
                    // A call with no buffer only reports the size of the level-2 printer
                    // information in nBytesNeeded. Its false return is expected and is ignored;
                    // only a size of zero or less counts as failure.
                    GetPrinterW(hPrinter, 2, IntPtr.Zero, 0, out nBytesNeeded);
                }
                else
                {
                    GetPrinter(hPrinter, 2, IntPtr.Zero, 0, out nBytesNeeded);
                }
                if (nBytesNeeded <= 0)
                {
                    throw new Exception("Unable to allocate memory");
                }
            }
            return (hPrinter != IntPtr.Zero);
        }
        /// <summary>
        /// The handle is reset to zero in the finally block even if the close throws, so a second
        /// call does nothing.
        /// </summary>
        private void ClosePrinter()
        {
            if (hPrinter != IntPtr.Zero)
            {
                try
                {
                    ClosePrinter(hPrinter);
                }
                catch (Exception ex)
                {
                    log12d.message_log_print("Error Closing Printer: ignored : " + ex.Message);
                }
                finally
                {
                    hPrinter = IntPtr.Zero;
                }
            }
        }
        /// <summary>
        /// True once RestorePrinterSettings has loaded a non-empty device name.
        /// </summary>
        public bool PrinterSelected()
        {
            return (devnames.device != null &&  devnames.device.Length > 0);
        }
        /// <summary>
        /// Overrides the level copied from the logger by set_logging.
        /// </summary>
        public void SetLogLevel(Int32 level)
        {
            logLevel = level;
        }
        /// <summary>
        /// The stream is closed whether read_printer_settings returns or throws.
        /// </summary>
        public bool RestorePrinterSettings(FileInfo SettingsFile)
        {
            // Always returns true. Format and read errors reach the caller as exceptions from
            // read_printer_settings, wrapped with the device name.
            using (FileStream settingsStream = SettingsFile.OpenRead())
            {
                read_printer_settings(settingsStream);
            }
            return true;
        }
        /// <summary>
        /// DMW must already hold the loaded device name, because the choice below depends on it.
        /// Example: "plot.pdf" on PDF995 becomes output_prefix + "plot.pdf" + output_suffix; on any
        /// other device it stays "plot.pdf". output_file always keeps the plain name, which
        /// PDF995_SetFlag writes to the ini and wait_on_printfile waits on.
        /// </summary>
        public bool set_output_file(string outputFile)
        {
            output_file = outputFile;               // ultimately final output file prefixed by [path-]filename
            if (DMW.dmDeviceName == device_PDF995)          // names that we are visible of!
            {
                decorated_output_file = output_prefix + output_file + output_suffix;
            }
            else
            {
                decorated_output_file = outputFile;
            }

            return true;
        }
        /// <summary>
        /// Must be called before the other methods. It also takes the logger's level as logLevel.
        /// </summary>
        public void set_logging(Log12d l12d)
        {
            log12d = l12d;
            logLevel = l12d.Log_Level;
        }
        /// <summary>
        /// Returns true at once for any device other than PDF995. For PDF995 it returns the result
        /// of waiting for the output file; any exception during the wait counts as false, and
        /// PDF995_process is cleared either way. add_to_queue calls this in a finally block and
        /// throws when it returns false.
        /// </summary>
        public bool clean_up()
        {
            bool bln_waited = true;

            if (DMW.dmDeviceName == device_PDF995)
            {
                PDF995_GetIniFilePath();
                try
                {
                    try                    
                    {
                        bln_waited = wait_on_printfile();
                    }
                    catch
                    {
                        bln_waited = false;
                    }
                }
                finally
                {
                    PDF995_process = "";            // set global back to clear any dependencies
                }
            }
            return bln_waited;
        }
        public bool wait_on_printfile()
        {
            // What true means, and whether output_file changes through the ref, is decided by
            // File12d.wait_on_file; the limit comes from PDF995_time_limit.
            return File12d.wait_on_file(ref output_file,PDF995_time_limit(), def_retry_interval, true);
        }
        /// <summary>
        /// Searches the local and connected queues of ps for a FullName equal to PrinterName. The
        /// first match goes into pq and the method returns true. With no match, pq is left as it
        /// was and the method returns false. The FullName of a connected queue includes its server
        /// part, so the stored device name must use the same form.
        /// </summary>
        public bool OpenPrintQueue(ref PrintQueue pq, PrintServer ps, string PrinterName)
        {
            PrintQueueCollection printQueues = ps.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, 
 EnumeratedPrintQueueTypes.Connections });

            IEnumerator<PrintQueue> enumerate = printQueues.GetEnumerator();
            while (enumerate.MoveNext())
            {
                PrintQueue printer = enumerate.Current;
                if (printer.FullName == PrinterName)
                {
                    log12d.message_log_print("Print Queue found [" + printer.Name + "] on [" +printer.HostingPrintServer.Name+"]");
                    pq = printer;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Runs in two stages, and each wraps its errors with context. Stage one applies the
        /// settings, takes the PDF995 lock when that device is used, opens the queue and
        /// synchronizes the ticket. Stage two submits the file. clean_up runs only after stage two
        /// has started, whether it succeeds or throws. If clean_up returns false, the exception
        /// thrown from the finally block replaces any exception already leaving stage two.
        /// </summary>
        public bool add_to_queue(ref FileInfo XPS_file)
        {
            PrintQueue pq = null;
            try
            {
                if (logLevel > 0)
                {
                    log12d.message_log_print(String.Format("Apply Printer Settings for [{0}]", devnames.device));
                }
                // Above major version 5 the wide path is used, which throws on failure; otherwise
                // the ANSI path is used, which logs and returns false. The return value is not
                // checked here.
                if (Environment.OSVersion.Version.Major > 5)
                {
                    ApplyPrinterSettings(); // updates dev mode of the printer itself
                }
                else
                {
                    ApplyPrinterSettingsA();
                }
                if (logLevel > 0)
                {
                    log12d.message_log_print("Printer Settings Applied");
                }
                if (DMW.dmDeviceName == device_PDF995)
                {
                    // At most two calls to PDF995_SetFlag; retry_count reaches 2 only when both
                    // return false. Each call can wait up to twice the time limit in
                    // PDF995_Wait_On_Flag.
                    int retry_count = 0;
                    do
                    {
                        if (PDF995_SetFlag(output_file))
                        {
                            break;
                        }
                        else
                        {
                            retry_count++;
                        }
                    }
                    while (retry_count < 2);
                    if (retry_count == 2)
                    {
                        throw new Exception("Exception: failed to get printer lock");
                    }
                }
                if (logLevel > 0)
                {
                    log12d.message_log_print("Open Print Queue");
                }
                PrintServer printServer = new PrintServer();
                if (OpenPrintQueue(ref pq, printServer, devnames.device))
                {
                    if (logLevel > 0)
                    {
                        log12d.message_log_print("Acquire Print Ticket");
                    }
                    // The ticket is changed in place on the queue's current job settings.
                    printTicket = pq.CurrentJobSettings.CurrentPrintTicket;
                    if (logLevel > 0)
                    {
                        log12d.message_log_print("Synch Print Ticket");
                    }
                    // Writes into the ticket object assigned just above, so it must stay after
                    // that line.
                    SynchPrintTicket();
                }
                else
                {
                    throw new Exception("Print Queue not found");
                }
             }
            catch (Exception ex)
            {

                // The original exception is kept as the InnerException.
                throw new Exception(String.Format("Exception: Opening print queue for [{0}]"+Environment.NewLine, devnames.device), ex);
            }
            try
            {
                // For an XPS-capable queue, the file is handed to the spooler by its full path,
                // with the true flag for fast copy. Other queues get the document written
                // through an XpsDocumentWriter.
                if (pq != null && pq.IsXpsDevice)
                {
                    if (logLevel > 0)
                    {
                        log12d.message_log_print("Adding Print Job to queue");
                    }
                    // The job is named after the file name only; the full path tells the spooler
                    // where to read the file.
                    pq.AddJob(XPS_file.Name, XPS_file.FullName, true);
                }
                else
                {
                    if (logLevel > 1)
                    {
                        log12d.message_log_print("Creating Writer from Print queue");
                    }
                    XpsDocumentWriter xpswrtr = System.Printing.PrintQueue.CreateXpsDocumentWriter(pq);
                    // Above major version 3 the writer is given the file path. Otherwise the file
                    // is opened as an XpsDocument, and its fixed document sequence is written
                    // while the package is still open inside the using block.
                    if (Environment.OSVersion.Version.Major > 3)
                    {
                        log12d.message_log_print("Writing Document to queue");
                        xpswrtr.Write(XPS_file.FullName);
                    }
                    else
                    {
                        log12d.message_log_print("Opening XPS Document");
                        using (XpsDocument xpsdoc = new XpsDocument(XPS_file.FullName, FileAccess.Read))
                        {
                            try
                            {
                                xpswrtr.Write(xpsdoc.GetFixedDocumentSequence());
                            }
                            catch(IOException ex)
                            {
                                if (Environment.OSVersion.Version.Major < 6)
                                {
                                    log12d.message_log_print("Warning : " + ex.Message);
                                }
                                else
                                {
                                    throw ex;
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Exception: adding document to queue [{0}]" + Environment.NewLine, XPS_file.Name), ex);
            }
            finally
            {
                if (clean_up() == false)
                {
                    throw new Exception(String.Format("Failed to find output file [{0}]" + Environment.NewLine, XPS_file.Name));
                }
            }
            return true;
        }
        /// <summary>
        /// The WinForms settings are built as print-to-file settings from devnames.device and
        /// output_file. The pages themselves are printed through a WPF PrintDialog, which is shown
        /// before printing. The method returns false only when ShowDialog returns false; a null
        /// result is not treated as a cancel.
        /// </summary>
        public bool print_via_dialog(FileInfo inputFile, bool show_dialog)
        {
            System.Drawing.Printing.PrinterSettings psd = new System.Drawing.Printing.PrinterSettings();
            psd.PrinterName = devnames.device;
            psd.PrintToFile = true;
            psd.PrintFileName = output_file;
                // Create and populate a FixedDocumentSequence for the XPS document
            using (XpsDocument xpsDocument = new XpsDocument(inputFile.FullName, FileAccess.Read))
            {
                FixedDocumentSequence fixedDocSeq = xpsDocument.GetFixedDocumentSequence();

                // Setup the printing
                System.Windows.Forms.PrintDialog printDialog = new System.Windows.Forms.PrintDialog();
                printDialog.PrinterSettings = psd;
                printDialog.PrinterSettings.PrintFileName = output_file;
                printDialog.AllowPrintToFile = true;
                printDialog.PrintToFile = true;
                show_dialog = true;

                System.Windows.Controls.PrintDialog dialog = new System.Windows.Controls.PrintDialog();
                if (show_dialog)
                {
                    bool? showme = dialog.ShowDialog();
                    if (showme == false)
                    {
                        return false;
                    }
                }

                // Send XPS document to output
                dialog.PrintDocument(fixedDocSeq.DocumentPaginator, "oblazo Print job");
                return true;
            }
        }
        /// <summary>
        /// Marshals a struct or boxed value into a byte array of its Marshal.SizeOf length.
        /// Example: a boxed Int32 gives 4 bytes in memory order, which is least significant byte
        /// first on x86 and x64. The unmanaged buffer is freed before the array is returned.
        /// </summary>
        public static byte[] RawSerialize(object anything)
        {
            int rawsize = Marshal.SizeOf(anything);
            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            Marshal.StructureToPtr(anything, buffer, false);
            byte[] rawdatas = new byte[rawsize];
            Marshal.Copy(buffer, rawdatas, 0, rawsize);
            Marshal.FreeHGlobal(buffer);
            return rawdatas;
        }
        /// <summary>
        /// dataIn starts with a DEVNAMES header whose offsets count characters from the start of
        /// the block. In the ANSI form a character is one byte; in the wide form it is two, so the
        /// offsets are doubled. Example: a wide iDeviceOffset of 4 means byte 8. The array is
        /// pinned so that its address stays valid while the header is marshalled. Always returns
        /// true.
        /// </summary>
        public bool BytesToDevNames(byte[] dataIn, bool isAnsi)
        {
            GCHandle gch = GCHandle.Alloc(dataIn, GCHandleType.Pinned);

            if (isAnsi)
            {
                DEVNAMESA theDevNames = (DEVNAMESA)Marshal.PtrToStructure(gch.AddrOfPinnedObject(),
                                                                                    typeof(DEVNAMESA));
                devnames.driver = theDevNames.names;

                devnames.device = ByteArrayToStr(dataIn, theDevNames.iDeviceOffset);
                devnames.output = ByteArrayToStr(dataIn, theDevNames.iOutputOffset);
            }
            else
            {
                DEVNAMESW theDevNames = (DEVNAMESW)Marshal.PtrToStructure(gch.AddrOfPinnedObject(),
                                                                                typeof(DEVNAMESW));
                devnames.driver = theDevNames.names;

                devnames.device = UnicodeByteArrayToStr(dataIn, 2*theDevNames.iDeviceOffset);
                devnames.output = UnicodeByteArrayToStr(dataIn, 2*theDevNames.iOutputOffset);
            }
            gch.Free();
            return true;
        }
        /// <summary>
        /// Returns null when the array is shorter than the marshalled size of anytype; any extra
        /// bytes are ignored. Example: reading an Int32 from the 32000-byte buffer in
        /// read_printer_settings uses only bytes 0 to 3.
        /// </summary>
        public static object RawDeserialize(byte[] rawdatas, Type anytype)
        {
            int rawsize = Marshal.SizeOf(anytype);
            if (rawsize > rawdatas.Length)
                return null;
            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            Marshal.Copy(rawdatas, 0, buffer, rawsize);
            object retobj = Marshal.PtrToStructure(buffer, anytype);
            Marshal.FreeHGlobal(buffer);
            return retobj;
        }
        public static byte[] StrToByteArray(string str)
        {
            // Characters outside ASCII become '?'.
            return System.Text.Encoding.ASCII.GetBytes(str);
        }
        public static string ByteArrayToStr(byte[] bytes, int byteFrom, int byteCount)
        {
            return System.Text.Encoding.ASCII.GetString(bytes, byteFrom, byteCount);
        }
        /// <summary>
        /// Reads from byteFrom up to the first zero byte. Example: 41 42 00 43 read from 0 gives
        /// "AB". When there is no zero byte, ix steps back one, so the last byte is left out: 41 42
        /// gives "A".
        /// </summary>
        public static string ByteArrayToStr(byte[] bytes, int byteFrom)
        {
            int ix = byteFrom;
            for (; ix < bytes.Length; ix++)
            {
                if (bytes[ix] == 0) break;
            }
            if (ix == bytes.Length) ix--;

            return System.Text.Encoding.ASCII.GetString(bytes, byteFrom, ix - byteFrom);
        }
        /// <summary>
        /// Scans two bytes at a time, counting from byteFrom, for a 00 00 pair. Example: 41 00 42
        /// 00 00 00 read from 0 stops at ix 4 and gives "AB". With no terminator and an even number
        /// of bytes remaining, ix steps back two, so the last character is left out.
        /// </summary>
        public static string UnicodeByteArrayToStr(byte[] bytes, int byteFrom)
        {
            int ix = byteFrom;
            for (; ix + 1 < bytes.Length; ix+=2)
            {
                if ((bytes[ix] == 0) && (bytes[ix+1] == 0) ) break;
            }
            if (ix == bytes.Length) ix-=2;

            return System.Text.Encoding.Unicode.GetString(bytes, byteFrom, ix - byteFrom);
        }
        /// <summary>
        /// Two upper-case hex digits per byte, high nibble first. Example: {0x1F, 0xA0} gives
        /// "1FA0".
        /// </summary>
        public static string ByteArrayToHexString(byte[] Bytes)
        {
            StringBuilder Result = new StringBuilder();
            string HexAlphabet = "0123456789ABCDEF";

            foreach (byte B in Bytes)
            {
                Result.Append(HexAlphabet[B >> 4]);
                Result.Append(HexAlphabet[B & 0xF]);
            }
            return Result.ToString();
        }
        /// <summary>
        /// Each pair of characters becomes one byte. Each character is upper-cased, 0x30 is
        /// subtracted, and the result indexes map; the first character of the pair gives the high
        /// nibble. Example: "1f" gives map[1] = 1 and map['F' - 0x30 = 22] = 0x0F, so the byte is
        /// 0x1F. Hex must be non-empty, because Hex[0] is read before the loop, and of even length.
        /// A character beyond 'F' after upper-casing falls outside the table.
        /// </summary>
        public static byte[] HexStringToByteArray(String Hex)
        {
            byte[] data = new byte[Hex.Length / 2];
            int[] map = new int[23] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07,
                                      0x08, 0x09, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                      0x00, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F};
            int iOffset = 0;

            int charSize = Marshal.SizeOf(Hex[0]);

            for (int i = 0; i < Hex.Length; i += 2)
            {
                data[iOffset] = (byte)((map[Char.ToUpper(Hex[i]) - 0x30] << 4) |
                                (map[Char.ToUpper(Hex[i + 1]) - 0x30]));
                iOffset++;
            }
            return data;
        }
        /// <summary>
        /// Returns null for a null or odd-length string. If a pair fails to parse, the bytes
        /// decoded so far are kept and the rest stay zero.
        /// </summary>
        private byte[] HexString2Bytes(string hexString)
        {
            if (hexString == null) return null;
            int len = hexString.Length;
            if (len % 2 == 1) return null;
            int len2 = len / 2;
            byte[] buffer = new byte[len2];
            try
            {
                for (int i = 0; i != len2; i++)
                {
                    buffer[i] = (byte)int.Parse(hexString.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
                }
            }
            catch
            {
                // not worried if this fails could be unicode in which case devname ignored anyway
            }
            return buffer;
        }
        /// <summary>
        /// Copies every field of the ANSI form into DMW one by one, so DMW holds the same values
        /// whichever layout the file used. dmSize and dmDriverExtra are copied as they were stored
        /// in the file.
        /// </summary>
        private void import_settings(DEVMODEA DMA)
        {
            DMW.dmDeviceName = DMA.dmDeviceName;
            DMW.dmSpecVersion  =	DMA.dmSpecVersion;
            DMW.dmDriverVersion = DMA.dmDriverVersion ;
            DMW.dmSize = DMA.dmSize ;
            DMW.dmDriverExtra = DMA.dmDriverExtra ;
            DMW.dmFields = DMA.dmFields ;
            DMW.dmOrientation = DMA.dmOrientation ;
            DMW.dmPaperSize = DMA.dmPaperSize ;
            DMW.dmPaperLength =	DMA.dmPaperLength;
            DMW.dmPaperWidth = DMA.dmPaperWidth ;
            DMW.dmScale = DMA.dmScale ;
            DMW.dmCopies = DMA.dmCopies ;
            DMW.dmDefaultSource = DMA.dmDefaultSource ;
            DMW.dmPrintQuality =DMA.dmPrintQuality  ;
            DMW.dmColor  = DMA.dmColor  ;
            DMW.dmDuplex = DMA.dmDuplex ;
            DMW.dmYResolution= DMA.dmYResolution ;
            DMW.dmTTOption = DMA.dmTTOption ;
            DMW.dmCollate = DMA.dmCollate ;
            DMW.dmFormName = DMA.dmFormName ;
            DMW.dmUnusedPadding = DMA.dmUnusedPadding ;
            DMW.dmBitsPerPel =DMA.dmBitsPerPel ;
            DMW.dmPelsWidth = DMA.dmPelsWidth ;
            DMW.dmPelsHeight = DMA.dmPelsHeight ;
            DMW.dmDisplayFlags = DMA.dmDisplayFlags ;
            DMW.dmDisplayFrequency = DMA.dmDisplayFrequency ;
            DMW.dmICMMethod =DMA.dmICMMethod  ;
            DMW.dmICMIntent = DMA.dmICMIntent ;
            DMW.dmMediaType = DMA.dmMediaType ;
            DMW.dmDitherType =DMA.dmDitherType  ;
            DMW.dmReserved1 = DMA.dmReserved1 ;
            DMW.dmReserved2 = DMA.dmReserved2 ;
            DMW.dmPanningWidth = DMA.dmPanningWidth ;
            DMW.dmPanningHeight =DMA.dmPanningHeight ;
        }
        /// <summary>
        /// Builds a new ANSI struct from DMW for ApplyPrinterSettingsA; DMW itself is not changed.
        /// </summary>
        private DEVMODEA export_settings( )
        {
            DEVMODEA DMA = new DEVMODEA() 
            { 
                 dmDeviceName = DMW.dmDeviceName,
                 dmSpecVersion  =	DMW.dmSpecVersion,
                 dmDriverVersion = DMW.dmDriverVersion ,
                 dmSize = DMW.dmSize ,
                 dmDriverExtra = DMW.dmDriverExtra ,
                 dmFields = DMW.dmFields ,
                 dmOrientation = DMW.dmOrientation ,
                 dmPaperSize = DMW.dmPaperSize ,
                 dmPaperLength =	DMW.dmPaperLength,
                 dmPaperWidth = DMW.dmPaperWidth ,
                 dmScale = DMW.dmScale ,
                 dmCopies = DMW.dmCopies ,
                 dmDefaultSource = DMW.dmDefaultSource ,
                 dmPrintQuality =DMW.dmPrintQuality  ,
                 dmColor  = DMW.dmColor  ,
                 dmDuplex = DMW.dmDuplex ,
                 dmYResolution= DMW.dmYResolution ,
                 dmTTOption = DMW.dmTTOption ,
                 dmCollate = DMW.dmCollate ,
                 dmFormName = DMW.dmFormName ,
                 dmUnusedPadding = DMW.dmUnusedPadding ,
                 dmBitsPerPel =DMW.dmBitsPerPel ,
                 dmPelsWidth = DMW.dmPelsWidth ,
                 dmPelsHeight = DMW.dmPelsHeight ,
                 dmDisplayFlags = DMW.dmDisplayFlags ,
                dmDisplayFrequency = DMW.dmDisplayFrequency ,
                 dmICMMethod =DMW.dmICMMethod  ,
                 dmICMIntent = DMW.dmICMIntent ,
                 dmMediaType = DMW.dmMediaType ,
                 dmDitherType =DMW.dmDitherType  ,
                 dmReserved1 = DMW.dmReserved1 ,
                 dmReserved2 = DMW.dmReserved2 ,
                dmPanningWidth = DMW.dmPanningWidth ,
                 dmPanningHeight =DMW.dmPanningHeight 
             };
            return DMA;
        }
        /// <summary>
        /// Reads a 4-byte length, then a 4-byte word. If the word is all zero, the file uses the
        /// 64-bit layout and the word is padding; otherwise the word is the first four DEVMODE
        /// bytes. The DEVMODE bytes up to the length follow, and read_printer_names then reads the
        /// names from the same stream. One 32000-byte buffer is reused for both blocks. If the
        /// stream cannot be read, nothing is loaded and no error is raised.
        /// </summary>
        private void read_printer_settings(FileStream settingsStream)
        {
            byte[] b;
            bool bln_ansi_names = false;

            try
            {
                if (logLevel > 1)
                {
                    log12d.message_log_print("Reading Printer Settings");
                }
                if (settingsStream.CanRead)
                {
                    b = new byte[32000];        // big enough for Devmode not sure byte worst case
                    settingsStream.Read(b, 0, 4);
                    // Takes the Int32 from bytes 0 to 3 of b; RawDeserialize ignores the rest of
                    // the buffer.
                    int len = (Int32)RawDeserialize(b, typeof(Int32));
                    settingsStream.Read(b, 0, 4);
                    int index = 0;
                    // index stops at the first non-zero byte of the four, so reaching 4 means all
                    // four were zero.
                    for ( ;  b[index] == 0 && index < 4;  index++ );
                    bool is64bit = ( index == 4);
                if (logLevel > 0)
                {
                    if (is64bit)
                    {
                        log12d.message_log_print("Printer Settings are 64 bit");
                    }
                }
                    // Example with len = 220: in the 32-bit layout, four bytes are already in
                    // b[0..3] and 216 more are read into b[4..219]. In the 64-bit layout, the zero
                    // padding is overwritten and all 220 bytes are read into b[0..219].
                    int start_ofwidth = (is64bit ? 0 : 4);
                    // len must cover the bytes already in place and fit in the buffer; otherwise
                    // the format is rejected.
                    if (len < start_ofwidth || len > b.Length)
                    {
                        throw new Exception("Checking Settings Format");
                    }
                    // A short read is only logged, and parsing goes on with whatever the rest of b
                    // already holds.
                    int count = settingsStream.Read(b, start_ofwidth, len - start_ofwidth);
                    if (count != (len-start_ofwidth))
                    {
                        log12d.message_log_print(String.Format("Printer Settings read [{0}] bytes, requested [{1}]",
                            count,(len-start_ofwidth))+Environment.NewLine);
                    }
                    object DM = RawDeserialize(b, typeof(DEVMODEA));
                    if (DM == null)
                    {
                        throw new Exception("Checking Settings Format");
                    }
                    DEVMODEA DMA = ((DEVMODEA)DM);
                    // The ANSI reading is accepted only when orientation is 1 or 2 and the device
                    // name has more than one character; otherwise the same bytes are read again as
                    // DEVMODEW. The choice also decides whether the names block is decoded as ANSI
                    // or wide.
                    bln_ansi_names = (DMA.dmOrientation > 0 && DMA.dmOrientation < 3 && DMA.dmDeviceName.Length > 1);
                    if (bln_ansi_names)
                    {
                        if (logLevel > 1)
                        {
                            log12d.message_log_print("Importing ANSI Settings");
                        }
                        import_settings(DMA);
                    }
                    else
                    {

                        object DMAW = RawDeserialize(b, typeof(DEVMODEW));
                        if (DMAW == null)
                        {
                            throw new Exception("Decoding Settings");
                        }
                        DMW = ((DEVMODEW)DMAW);
                    }

                    if (logLevel > 0)
                    {
                        log12d.message_log_print("Reading Printer Names");
                    }
                    // The stream position and buffer carry straight on into the names block.
                    read_printer_names(settingsStream, b, bln_ansi_names,is64bit);
                }
            }
            catch (Exception ex)
            {
                // The device name may still be empty when the error occurs; "Unknown" is used
                // then.
                throw new Exception(String.Format("Exception: Opening/reading printer settings for [{0}]" + Environment.NewLine, (String.IsNullOrEmpty(DMW.dmDeviceName)? "Unknown" : DMW.dmDeviceName)), ex);
            }
        }
        /// <summary>
        /// Reads the 4-byte size of the names block and checks it against the buffer. On the 64-bit
        /// layout it skips 4 padding bytes. It then reads that many bytes to the start of the
        /// buffer, overwriting the DEVMODE bytes there; bytes past the size keep their earlier
        /// content. The result is decoded with the character set chosen in read_printer_settings.
        /// </summary>
        private void read_printer_names(FileStream settingsStream, byte[] bytes, bool isAnsi, bool is64bit)
        {
            settingsStream.Read(bytes, 0, 4);
            Int32 dev = (Int32)RawDeserialize(bytes, typeof(Int32));
            if (dev < 0 || dev > bytes.Length)
            {
                throw new Exception("Checking Printer Names Format");
            }
            if (is64bit)
            {
                settingsStream.Read(bytes, 0, 4);
            }
            // Read device information and divide it according to nule characters
            settingsStream.Read(bytes, 0, dev);
            BytesToDevNames(bytes, isAnsi);
        }
        /// <summary>
        /// Example: a registry Path of "D:\Apps" gives "D:\Apps\Pdf995\res\pdf995.ini".
        /// </summary>
        private string PDF995_GetIniFilePath()
        {
            string pdf995_path = PDF995_GetPath();
            return pdf995_path + cn_IniFile_Name;
        }
        private string PDF995_GetPath()
        {
            // Reads the value "Path" under HKEY_LOCAL_MACHINE\Software\Pdf995.
            string pdf995_path =   WinReg12d.ReadRegKey(WinReg12d.HKEY_LOCAL_MACHINE, @"Software\Pdf995\", "Path");
            return pdf995_path + @"\Pdf995\";
        }
        private string PDF995_GetFlagFilePath()
        {
            string pdf995_path = PDF995_GetPath();
            return pdf995_path + cn_Process_Flag;
        }
        /// <summary>
        /// Lock file under the TEMP folder. PDF995_SetFlag creates it to claim the printer, and
        /// while it exists no new claim is made.
        /// </summary>
        private string PDF995_GetFlagFilePath12d()
        {
            string ini_path = Environment.GetEnvironmentVariable("TEMP");
            return ini_path + "/oblazo/flag";
        }
        /// <summary>
        /// Waits first for this class's lock file to go and then for the PDF995 flag file, each for
        /// up to the time limit, so the worst case is twice the limit. An exception from either
        /// wait becomes a timeout exception. The result comes from the second wait only.
        /// </summary>
        private bool PDF995_Wait_On_Flag()
        {
            bool bln_complete = false;
            int time_limit = PDF995_time_limit();
            string flag12d = PDF995_GetFlagFilePath12d();
            try
            {
                bln_complete = File12d.wait_on_file_to_go(ref flag12d, time_limit, def_retry_interval);
            }
            catch (Exception ex)
            {
                throw new Exception(@"Timeout waiting for Pdf995 to complete current plot file"+Environment.NewLine,ex);
            }

            string flag = PDF995_GetFlagFilePath();
            try
            {
                bln_complete = File12d.wait_on_file_to_go(ref flag, time_limit);
            }
            catch (Exception ex)
            {
                throw new Exception(@"Timeout waiting for Pdf995 to complete current plot file" + Environment.NewLine, ex);
            }
            return bln_complete;

        }
        /// <summary>
        /// Example: "60000" gives 60000. An unset variable throws on .Length inside the try; that,
        /// an empty string or a non-numeric value leaves the default.
        /// </summary>
        private int PDF995_time_limit()
        {
            string time_limit_text = Environment.GetEnvironmentVariable("PDF995_TIME_LIMIT_4D");
            int time_limit_val = def_time_limit;
            try
            {
                if (time_limit_text.Length > 0)
                {
                    time_limit_val = Convert.ToInt32(time_limit_text);
                }
            }
            catch { }

            return time_limit_val;
        }
        /// <summary>
        /// Finds the helper program, waits for earlier jobs, claims the lock by creating the lock
        /// file, then saves the old ini values and writes new ones. It returns true only when all
        /// of these steps succeed. Any failure gives false. The lock file is deleted only when this
        /// call created it and the ini step then failed. If the helper is missing, it returns false
        /// without waiting or touching the lock.
        /// </summary>
        private bool PDF995_SetFlag(string output_file)
        {
            string ini_pathnm = PDF995_GetIniFilePath();
            bool can_set = false;

            // CodeBase is a URI string. Uri resolves the "\.." segment, so the first place tried
            // is an nt.x86 folder beside the assembly's own folder.
            string local_filenm = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
            local_filenm += @"\..\nt.x86\pdf995kill.exe";
            Uri uriOrigFile = new Uri(local_filenm);
            try
            {
                string pdf995killexe = uriOrigFile.LocalPath;
                if (!File.Exists(pdf995killexe))
                {
                    // Else the helper is looked for beside this assembly.
                    pdf995killexe = new Uri(local_filenm.Replace(@"\..\nt.x86", "")).LocalPath;
                }
                if (File.Exists(pdf995killexe))
                {

                    string pdf995_flag12d = PDF995_GetFlagFilePath12d();


                    try
                    {
                        StreamWriter writer = null;

                        if (PDF995_Wait_On_Flag() == false)
                        {
                            throw new Exception("Timeout waiting on printer lock");
                        }
                        // If the lock file already exists, writer stays null and the method
                        // returns false with the ini unchanged.
                        if (!File.Exists(pdf995_flag12d))
                        {
                            writer = File.CreateText(pdf995_flag12d);
                        }
                        if (writer != null)
                        {
                            try
                            {
                                System.Threading.Thread.Sleep(100);
                                // The old value is saved before it is overwritten. The helper path
                                // is quoted so that spaces survive, and the delete_lock12d
                                // argument is added after it.
                                this.PDF995_process = IniFile.GetIniFileString(ini_pathnm, cn_PARAMETERS, cn_Process_Key, "");
                                pdf995killexe = "\"" + pdf995killexe + "\" delete_lock12d";
                                IniFile.PutIniFileString(ini_pathnm, cn_PARAMETERS, cn_Process_Key, pdf995killexe);
                                this.PDF995_filename = IniFile.GetIniFileString(ini_pathnm, cn_PARAMETERS, cn_Output_Key, "");
                                // The plain output_file is written here, not the decorated name.
                                IniFile.PutIniFileString(ini_pathnm, cn_PARAMETERS, cn_Output_Key, output_file);
                                if (writer != null)
                                {
                                    // Closing the writer leaves the empty lock file in place as
                                    // the claim; setting writer to null tells the finally block to
                                    // keep the file.
                                    writer.Close();
                                    writer = null;
                                    can_set = true;
                                }

                            }
                            catch
                            {
                                can_set = false;
                            }
                            finally
                            {
                                if (writer != null)
                                {
                                    // The ini update failed: the lock taken above is released.
                                    writer.Close();
                                    File.Delete(pdf995_flag12d);
                                }
                            }
                        }
                    }
                    catch
                    {
                        can_set = false;
                    }

                }
            }
            catch
            {
                can_set = false;
            }
            return can_set;
        }
    }
}
