using System.ComponentModel;
using System.Diagnostics;

namespace LordaNia.FontRes;

/// <summary>Registers font files for the user: copies them into a Fontoscope folder of the per-user font folder.</summary>
public static class FontReg
{
    /// <summary>
    /// Under ~/.local/share/fonts, where fontconfig looks for user fonts.
    /// </summary>
    public static string FontFolder { get; set; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "fonts", "Fontoscope");

    public static void RegisterFont(string fileName, byte[] data)
    {
        Directory.CreateDirectory(FontFolder);
        // A file with the same name is overwritten.
        File.WriteAllBytes(Path.Combine(FontFolder, fileName), data);
    }

    public static void UnregisterFont(string fileName)
    {
        // File.Delete does nothing when the file is missing.
        File.Delete(Path.Combine(FontFolder, fileName));
    }

    /// <summary>Removes every font file of the folder; true when there was one.</summary>
    public static bool UnregisterAllFonts()
    {
        // Only files directly in the folder; subfolders are left alone.
        string[] files = Directory.Exists(FontFolder) ? Directory.GetFiles(FontFolder) : [];
        foreach (string file in files)
        {
            File.Delete(file);
        }
        return files.Length > 0;
    }

    /// <summary>Tells the font cache (fc-cache, where it exists) that the folder changed.</summary>
    public static void NotifyFontChange()
    {
        if (!Directory.Exists(FontFolder))
        {
            return;
        }

        try
        {
            // The process is not waited for, and its handle is released at once. A missing
            // fc-cache raises Win32Exception, which is ignored.
            Process.Start(new ProcessStartInfo("fc-cache", [FontFolder]) { UseShellExecute = false })?.Dispose();
        }
        catch (Win32Exception)
        {
        }
    }
}
