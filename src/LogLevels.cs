/*
 * Three log levels, where logHigh is set to 3 so that no member has the value 2.
 */
namespace GDI_PrinterSettings
{
    public enum LogLevels
    {
        LogLow,LogMedium,logHigh = 3
    }
}
