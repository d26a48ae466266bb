using Microsoft.Win32;

namespace _WinRegistry12d
{
    /// <summary>
    /// Reads values from the Windows registry.
    /// </summary>
    public static class WinReg12d
    {
        public static readonly RegistryKey HKEY_LOCAL_MACHINE = Registry.LocalMachine;

        /// <summary>
        /// The value as a string, or an empty string when the key or value is missing.
        /// </summary>
        public static string ReadRegKey(RegistryKey root, string sub_key, string value_name)
        {
            using (RegistryKey key = root.OpenSubKey(sub_key))
            {
                object value = (key == null ? null : key.GetValue(value_name));
                return (value == null ? "" : value.ToString());
            }
        }
    }
}
