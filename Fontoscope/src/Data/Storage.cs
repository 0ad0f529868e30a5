using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;
using LordaNia.Common;

namespace LordaNia.Data;

/// <summary>The app's data folder and image cache folder, and image sizes.</summary>
public static class Storage
{
    public static string AppDataFolder { get; set; } = FileSystem.AppDataDirectory;
    public static string ImageCacheFolder { get; set; } = Path.Combine(FileSystem.CacheDirectory, "images");

    /// <summary>"" when both folders can be written, else a text for the user.</summary>
    public static string Status => CanWrite(AppDataFolder) && CanWrite(ImageCacheFolder) ? "" : UI.StorageFailed;

    /// <summary>Empties the image cache, or only the sub-folder of one instance.</summary>
    public static void ClearImageCache(string? instanceId = null)
    {
        try
        {
            // A null id combines to ImageCacheFolder itself, so the whole cache is deleted.
            string folder = Path.Combine(ImageCacheFolder, instanceId ?? "");
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
        }
    }

    public static string GetInstanceId() => Guid.NewGuid().ToString("N");

    /// <summary>Width and height from a PNG or WebP header, (-1, -1) for other data.</summary>
    public static (int, int) GetImageSize(byte[] data)
    {
        var d = data.AsSpan();
        // PNG has an 8-byte signature and the IHDR type at 12..16. Width and height are big-endian
        // int32 at 16 and 20, so 24 bytes are needed.
        if (d.Length >= 24 && d[..8].SequenceEqual((byte[])[137, 80, 78, 71, 13, 10, 26, 10]) && d[12..16].SequenceEqual("IHDR"u8))
        {
            return (BinaryPrimitives.ReadInt32BigEndian(d[16..]), BinaryPrimitives.ReadInt32BigEndian(d[20..]));
        }
        // This is the RIFF/WEBP header with the chunk type at 12..16. 25 bytes cover the 4-byte
        // VP8L read at 21.
        if (d.Length >= 25 && d[..4].SequenceEqual("RIFF"u8) && d[8..12].SequenceEqual("WEBP"u8))
        {
            var chunk = d[12..16];
            if (chunk.SequenceEqual("VP8 "u8) && d.Length >= 30)
            {
                // Lossy VP8 stores 14-bit sizes at 26 and 28. The top two bits hold scale and are
                // masked off.
                return (BinaryPrimitives.ReadUInt16LittleEndian(d[26..]) & 0x3fff, BinaryPrimitives.ReadUInt16LittleEndian(d[28..]) & 0x3fff);
            }
            if (chunk.SequenceEqual("VP8L"u8))
            {
                // VP8L packs width-1 and height-1 as 14 bits each. For example, low bits of 99
                // give a width of 100.
                uint bits = BinaryPrimitives.ReadUInt32LittleEndian(d[21..]);
                return ((int)(bits & 0x3fff) + 1, (int)((bits >> 14) & 0x3fff) + 1);
            }
            if (chunk.SequenceEqual("VP8X"u8) && d.Length >= 30)
            {
                // VP8X stores the canvas width-1 and height-1 as 24-bit little-endian values at 24
                // and 27.
                return ((d[24] | d[25] << 8 | d[26] << 16) + 1, (d[27] | d[28] << 8 | d[29] << 16) + 1);
            }
        }
        return (-1, -1);
    }

    public static void GCCollect()
    {
        GC.Collect();
    }

    /// <summary>
    /// The file name is the 64-character SHA-256 hex of the URL, so the same URL always maps to the
    /// same file.
    /// </summary>
    internal static string GetCacheFilePath(string url) =>
        Path.Combine(ImageCacheFolder, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(url))));

    private static bool CanWrite(string folder)
    {
        try
        {
            Directory.CreateDirectory(folder);
            // The probe name is a fresh GUID, so it cannot clash with a cached file.
            string probe = Path.Combine(folder, GetInstanceId());
            File.WriteAllText(probe, "");
            File.Delete(probe);
            return true;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }
}
