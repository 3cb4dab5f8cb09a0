// Stand-in for the GraphQL API server (and file/update host) that the program talks to.
// This file: generated media (icon PNGs, preview WAV tones) and the throttled stream for file downloads.
using System.Buffers.Binary;
using System.Diagnostics;
using System.IO.Compression;
using System.Text;

namespace CosmosApiServer;

public static class Media
{
    /// <summary>A square RGB PNG, the given colour fading darker towards the bottom.</summary>
    public static byte[] Png(string hexColor, int size = 128)
    {
        var c = Convert.FromHexString(hexColor.TrimStart('#'));
        var pixels = new MemoryStream();
        using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, leaveOpen: true))
            for (var y = 0; y < size; y++)
            {
                z.WriteByte(0); // filter: none
                var f = 1.0 - 0.4 * y / size;
                for (var x = 0; x < size; x++)
                    z.Write([(byte)(c[0] * f), (byte)(c[1] * f), (byte)(c[2] * f)]);
            }

        var png = new MemoryStream();
        png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
        var header = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(header, size);
        BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), size);
        header[8] = 8; // bit depth
        header[9] = 2; // colour type: RGB
        Chunk(png, "IHDR", header);
        Chunk(png, "IDAT", pixels.ToArray());
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    static void Chunk(Stream s, string type, byte[] data)
    {
        var typeAndData = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        var buf = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(buf, data.Length);
        s.Write(buf);
        s.Write(typeAndData);
        BinaryPrimitives.WriteUInt32BigEndian(buf, Crc32(typeAndData));
        s.Write(buf);
    }

    static uint Crc32(byte[] data)
    {
        var crc = 0xFFFFFFFFu;
        foreach (var b in data)
        {
            crc ^= b;
            for (var k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
        }
        return ~crc;
    }

    /// <summary>A 16-bit mono WAV sine tone.</summary>
    public static byte[] Wav(double hz, double seconds = 2, int rate = 22050)
    {
        var samples = (int)(rate * seconds);
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        w.Write("RIFF"u8); w.Write(36 + samples * 2); w.Write("WAVE"u8);
        w.Write("fmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
        w.Write("data"u8); w.Write(samples * 2);
        for (var i = 0; i < samples; i++)
            w.Write((short)(8000 * Math.Sin(2 * Math.PI * hz * i / rate) * Math.Min(1, (samples - i) / 2000.0)));
        return ms.ToArray();
    }
}

/// <summary>Serves a byte array no faster than the given rate (0 = unlimited); seekable, so range requests work.</summary>
public sealed class ThrottledStream(byte[] data, int bytesPerSecond) : MemoryStream(data, writable: false)
{
    readonly Stopwatch _clock = Stopwatch.StartNew();
    long _sent;

    public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
    {
        if (bytesPerSecond <= 0) return Read(buffer.Span);
        var n = Read(buffer.Span[..Math.Min(buffer.Length, Math.Max(1024, bytesPerSecond / 10))]);
        _sent += n;
        var due = TimeSpan.FromSeconds((double)_sent / bytesPerSecond) - _clock.Elapsed;
        if (due > TimeSpan.Zero) await Task.Delay(due, cancellationToken);
        return n;
    }

    public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
        ReadAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();
}
