// Stand-in for the font service and its image CDN: blank PNG and WebP images of a given size.
using System.Buffers.Binary;
using System.IO.Compression;
using System.Text;

namespace FontService;

static class Images
{
    static readonly uint[] crcTable = [.. Enumerable.Range(0, 256).Select(n =>
    {
        uint c = (uint)n;
        for (int k = 0; k < 8; k++)
        {
            c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
        }
        return c;
    })];

    // RGBA, fully transparent: each row is filter byte 0 and zero pixels.
    public static byte[] Png(int width, int height)
    {
        var idat = new MemoryStream();
        using (var z = new ZLibStream(idat, CompressionLevel.Optimal))
        {
            z.Write(new byte[(long)height * (1 + 4 * width)]);
        }
        var ihdr = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(ihdr, width);
        BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), height);
        ihdr[8] = 8;
        ihdr[9] = 6;
        var png = new MemoryStream();
        png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
        Chunk(png, "IHDR", ihdr);
        Chunk(png, "IDAT", idat.ToArray());
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    static void Chunk(Stream s, string type, byte[] data)
    {
        byte[] body = [.. Encoding.ASCII.GetBytes(type), .. data];
        var buf = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(buf, data.Length);
        s.Write(buf);
        s.Write(body);
        BinaryPrimitives.WriteUInt32BigEndian(buf, ~body.Aggregate(~0u, (c, b) => crcTable[(c ^ b) & 0xff] ^ (c >> 8)));
        s.Write(buf);
    }

    // Lossless VP8L, LSB first: signature 0x2f, 14 bits width-1, 14 bits height-1, alpha hint 0, version 0, no transform,
    // no color cache, no meta codes, then five simple prefix codes (1, one symbol, 1-bit symbol, 0): pixels take 0 bits.
    public static byte[] Webp(int width, int height)
    {
        var webp = new byte[28];
        "RIFF\0\0\0\0WEBPVP8L"u8.CopyTo(webp);
        webp[4] = 20;
        webp[16] = 8;
        BinaryPrimitives.WriteUInt64LittleEndian(webp.AsSpan(20), 0x2fUL | (ulong)(width - 1) << 8 | (ulong)(height - 1) << 22 | 0x11111UL << 43);
        return webp;
    }
}
