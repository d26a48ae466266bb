/*
 * Preset print qualities, given as negative values from -1 for draft to -4 for high.
 */
namespace GDI_PrinterSettings
{
    public enum PrintResolution : int
    {
        DMRES_DRAFT = (-1),
        DMRES_LOW = (-2),
        DMRES_MEDIUM = (-3),

        DMRES_HIGH = (-4),
    }
}
