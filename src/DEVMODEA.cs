/*
 * Mirrors the ANSI DEVMODE in its printer form, field for field in native order, so a saved block
 * can be marshalled straight into it. The sizes add up to 156 bytes: 32 name bytes, four shorts,
 * one int, thirteen shorts, 32 form bytes, one short and thirteen ints.
 */
using System.Runtime.InteropServices;

namespace GDI_PrinterSettings
{
    /// <summary>
    /// Win32 DEVMODEA, printer form. Marshal.SizeOf gives 156, as Windows does, so saved settings
    /// files are these bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct DEVMODEA
    {
        /// <summary>
        /// ByValTStr with 32 ANSI bytes keeps at most 31 characters, because the last byte holds
        /// the terminating null.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmDeviceName;
        public short dmSpecVersion;
        public short dmDriverVersion;
        public short dmSize;
        public short dmDriverExtra;
        public int dmFields;
        public short dmOrientation;
        public short dmPaperSize;
        public short dmPaperLength;
        public short dmPaperWidth;
        public short dmScale;
        public short dmCopies;
        public short dmDefaultSource;
        public short dmPrintQuality;
        public short dmColor;
        public short dmDuplex;
        public short dmYResolution;
        public short dmTTOption;
        public short dmCollate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmFormName;
        /// <summary>
        /// The WORD slot that DEVMODE calls dmLogPixels.
        /// </summary>
        public short dmUnusedPadding;
        /// <summary>
        /// This is offset 104, and the thirteen 32-bit fields from here fill the last 52 bytes.
        /// </summary>
        public int dmBitsPerPel;
        public int dmPelsWidth;
        public int dmPelsHeight;
        public int dmDisplayFlags;
        public int dmDisplayFrequency;
        public int dmICMMethod;
        public int dmICMIntent;
        public int dmMediaType;
        public int dmDitherType;
        public int dmReserved1;
        public int dmReserved2;
        public int dmPanningWidth;
        public int dmPanningHeight;
    }
}
