/*
 * Builds settings files by hand, feeds them to PrinterSettings.RestorePrinterSettings, and then
 * reads its private fields by reflection to see what was restored. Each file holds a DEVMODE
 * length, the DEVMODE bytes, a DEVNAMES length and the DEVNAMES block. Other tests check native
 * layout offsets and the hex helpers.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using GDI_PrinterSettings;
using _Logger12d;
using Xunit;

public class PrinterSettingsTests
{
    // Writes a settings file as -p reads it: DEVMODE length, DEVMODE, DEVNAMES length, DEVNAMES.
    // Wide names go in the 64-bit layout, where each length takes 8 bytes.
    private static FileInfo WriteSettings(byte[] devmode, int devmodeLength, bool wide)
    {
        Encoding encoding = wide ? Encoding.Unicode : Encoding.ASCII;
        int charSize = wide ? 2 : 1;
        string[] names = { "winspool", "PDF995", "PORTPROMPT:" };
        MemoryStream block = new MemoryStream();
        // Offsets count characters from the block's start, and the four-short header takes 8
        // bytes, so the first name starts at 8 for ANSI and at 4 for wide. For example, ANSI gives
        // 8, 17 and 24 for the three names, and wide gives 4, 13 and 20.
        short offset = (short)(8 / charSize);
        foreach (string name in names)
        {
            block.Write(BitConverter.GetBytes(offset));
            offset += (short)(name.Length + 1);
        }
        // The fourth short, iDefault, is zero.
        block.Write(BitConverter.GetBytes((short)0));
        foreach (string name in names)
            block.Write(encoding.GetBytes(name + "\0"));

        string path = Path.GetTempFileName();
        using (FileStream file = File.Create(path))
        {
            // The 64-bit layout writes each length as a long of 8 bytes, and the 32-bit layout as
            // an int of 4 bytes.
            file.Write(wide ? BitConverter.GetBytes((long)devmodeLength) : BitConverter.GetBytes(devmodeLength));
            file.Write(devmode);
            file.Write(wide ? BitConverter.GetBytes(block.Length) : BitConverter.GetBytes((int)block.Length));
            file.Write(block.ToArray());
        }
        return new FileInfo(path);
    }

    private static PrinterSettings Restore(FileInfo file)
    {
        Log12d log = new Log12d();
        log.Init(Path.Combine(Path.GetTempPath(), "brateTo.tests.log"), "test");
        log.Log_Level = 3;
        PrinterSettings settings = new PrinterSettings();
        settings.set_logging(log);
        settings.RestorePrinterSettings(file);
        return settings;
    }

    private static T Field<T>(PrinterSettings settings, string name)
    {
        // Reflection finds the field by name, so a renamed private field fails here with a null
        // reference rather than at compile time.
        return (T)typeof(PrinterSettings).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(settings);
    }

    // ANSI names in the 32-bit layout, and a DEVMODEW with wide names in the 64-bit layout.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void RestoresSavedSettings(bool wide)
    {
        byte[] devmode = wide
            ? PrinterSettings.RawSerialize(new DEVMODEW { dmDeviceName = "PDF995", dmFormName = "A4", dmOrientation = 2, dmCopies = 3 })
            : PrinterSettings.RawSerialize(new DEVMODEA { dmDeviceName = "PDF995", dmFormName = "A4", dmOrientation = 2, dmCopies = 3 });
        Assert.Equal(wide ? 220 : 156, devmode.Length);

        PrinterSettings settings = Restore(WriteSettings(devmode, devmode.Length, wide));

        Assert.True(settings.PrinterSelected());
        DevNames names = Field<DevNames>(settings, "devnames");
        Assert.Equal("winspool", names.driver);
        Assert.Equal("PDF995", names.device);
        Assert.Equal("PORTPROMPT:", names.output);
        // DMW is read in both cases, so the test expects the ANSI DEVMODEA to end up in the wide
        // structure as well.
        DEVMODEW dmw = Field<DEVMODEW>(settings, "DMW");
        Assert.Equal("PDF995", dmw.dmDeviceName);
        Assert.Equal("A4", dmw.dmFormName);
        Assert.Equal((short)2, dmw.dmOrientation);
        Assert.Equal((short)3, dmw.dmCopies);
    }

    [Fact]
    public void RejectsADevmodeLengthBeyondTheBuffer()
    {
        byte[] devmode = PrinterSettings.RawSerialize(new DEVMODEA { dmDeviceName = "PDF995", dmOrientation = 1 });

        // The file gives 40000 as the DEVMODE length though only 156 bytes follow, and the outer
        // exception must carry "Checking Settings Format" as its cause.
        Exception ex = Assert.Throws<Exception>(() => Restore(WriteSettings(devmode, 40000, false)));
        Assert.Equal("Checking Settings Format", ex.InnerException.Message);
    }

    // The printer-open defaults hold two pointers before the access mask, as the native structure does.
    [Fact]
    public void PrinterDefaultsMatchTheNativeLayout()
    {
        // Each pointer takes IntPtr.Size bytes, so DesiredAccess must sit at 16 in a 64-bit
        // process and at 8 in a 32-bit one.
        Assert.Equal(2 * IntPtr.Size, (int)Marshal.OffsetOf<PRINTER_DEFAULTS>("DesiredAccess"));
        Assert.Equal(2 * IntPtr.Size, (int)Marshal.OffsetOf<PRINTER_DEFAULTSW>("DesiredAccess"));
    }

    [Fact]
    public void HexHelpersRoundTrip()
    {
        byte[] bytes = { 0x00, 0x1F, 0xA5, 0xFF };
        Assert.Equal("001FA5FF", PrinterSettings.ByteArrayToHexString(bytes));
        Assert.Equal(bytes, PrinterSettings.HexStringToByteArray("001fa5FF"));
    }
}
