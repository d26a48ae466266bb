using System.Runtime.InteropServices;

namespace GDI_PrinterSettings
{
    [StructLayoutAttribute(LayoutKind.Sequential, CharSet = CharSet.Ansi)]

    //DEVMODE Structure  https://msdn.microsoft.com/en-us/library/windows/desktop/dd183565(v=vs.85).aspx

    public struct PrinterData
    {
        //plus many more but these are the ones we are changing
        public PageOrientation Orientation;
        /// <summary>
        /// Holds only the settings this tool changes, using DEVMODE constant values.
        /// </summary>
        public PaperSize Size;
        public PaperSource source;
        public PageDuplex Duplex;

    }
}
