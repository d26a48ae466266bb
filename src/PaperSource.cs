namespace GDI_PrinterSettings
{
    public enum PaperSource : int
    {
        /// <summary>
        /// Values match the DEVMODE dmDefaultSource constants.
        /// </summary>
        DMBIN_UPPER = 1,
        DMBIN_LOWER = 2,
        DMBIN_AUTO = 7
    }
}
