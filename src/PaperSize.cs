namespace GDI_PrinterSettings
{
    public enum PaperSize : int
    {
        /// <summary>
        /// Values match the DEVMODE dmPaperSize constants.
        /// </summary>
        DMPAPER_LETTER = 1,
        DMPAPER_A3 = 8,
        DMPAPER_A4 = 9
    }
}
