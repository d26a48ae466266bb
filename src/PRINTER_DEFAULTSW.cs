/*
 * Has the same fields and order as PRINTER_DEFAULTS, but is marked Unicode for wide-character
 * printer calls.
 */
using System;
using System.Runtime.InteropServices;

namespace GDI_PrinterSettings
{
    [StructLayoutAttribute(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PRINTER_DEFAULTSW
    {
        public IntPtr pDatatype;
        public IntPtr pDevMode;
        public int DesiredAccess;
    }


}
