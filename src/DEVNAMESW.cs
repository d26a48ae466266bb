using System.Runtime.InteropServices;


namespace GDI_PrinterSettings
{
    /// <summary>
    /// Wide form of DEVNAMESA, read by BytesToDevNames for Unicode names
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DEVNAMESW {
        public short iDriverOffset;
        public short iDeviceOffset;
        public short iOutputOffset;
        public short iDefault;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4096)]
        public string names;
    }
}
