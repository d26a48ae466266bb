/*
 * Duplex modes, which use the Win32 DEVMODE values 1, 2 and 3.
 */
namespace GDI_PrinterSettings
{
    public enum PageDuplex : int
    {
        DMDUP_SIMPLEX = 0x0001,
        DMDUP_VERTICAL = 0x0002,
        DMDUP_HORIZONTAL = 0x0003

    }


}
