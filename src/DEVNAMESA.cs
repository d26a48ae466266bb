using System.Runtime.InteropServices;


namespace GDI_PrinterSettings
{
    /// <summary>
    /// DEVNAMES used for the Win32 interop to set the printer settings
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DEVNAMESA {

        /// <summary>
        /// Offsets count characters from the start of the structure, not from the start of names.
        /// </summary>
        public short iDriverOffset;
        public short iDeviceOffset;
        public short iOutputOffset;
        public short iDefault;

        /// <summary>
        /// Fixed 4096-character buffer holding the driver, device and output names as consecutive
        /// null-terminated strings that the offsets point into.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4096)]
        public string names;
    }
}
