/*
 * Checks that lookups ignore case in both section and key, that a key is found only within its own
 * section, and that an added key goes after the section's last non-blank line.
 */
using System;
using System.IO;
using _FileUtils12d;
using Xunit;

public class IniFileTests
{
    [Fact]
    public void PutsAndGetsKeysAndLeavesTheOtherLines()
    {
        string ini = Path.GetTempFileName();
        File.WriteAllLines(ini, new[] { "; settings", "[Parameters]", "Output File=old.pdf", "Quality=high", "", "[Other]", "ProcessPDF=other" });

        IniFile.PutIniFileString(ini, "PARAMETERS", "Output File", @"C:\out\new.pdf");
        IniFile.PutIniFileString(ini, "PARAMETERS", "ProcessPDF", "\"kill.exe\" delete_lock12d");

        Assert.Equal(@"C:\out\new.pdf", IniFile.GetIniFileString(ini, "parameters", "output file", ""));
        Assert.Equal("\"kill.exe\" delete_lock12d", IniFile.GetIniFileString(ini, "PARAMETERS", "ProcessPDF", ""));
        Assert.Equal("other", IniFile.GetIniFileString(ini, "Other", "ProcessPDF", ""));
        Assert.Equal("none", IniFile.GetIniFileString(ini, "PARAMETERS", "Missing", "none"));
        // ProcessPDF lands before the blank line because find_key's end points just past
        // "Quality=high".
        Assert.Equal(new[] { "; settings", "[Parameters]", @"Output File=C:\out\new.pdf", "Quality=high", "ProcessPDF=\"kill.exe\" delete_lock12d", "", "[Other]", "ProcessPDF=other" },
            File.ReadAllLines(ini));
    }
}
