/*
 * Page orientations, which use the DEVMODE values 1 for portrait and 2 for landscape.
 */
namespace GDI_PrinterSettings
{
    public enum PageOrientation : int
    {
        DMORIENT_PORTRAIT = 1,
        DMORIENT_LANDSCAPE = 2
    }
}
