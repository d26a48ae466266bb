/*
 * Mirrors the Win32 PRINTER_DEFAULTS sequential layout with the ANSI character set, for use in
 * printer interop calls.
 */
using System;
using System.Runtime.InteropServices;

namespace GDI_PrinterSettings
{
    [StructLayoutAttribute(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct PRINTER_DEFAULTS
    {
        public IntPtr pDatatype;
        public IntPtr pDevMode;
        public int DesiredAccess;
    }


}
