namespace GDI_PrinterSettings
{
    /// <summary>
    /// The printer driver settings structure for the .Net Interop
    /// </summary>
    public struct DevNames
    {
        /// <summary>
        /// Plain managed copy of the three names, with no native layout.
        /// </summary>
        public string driver;
        public string device;
        public string output;
     }
}
