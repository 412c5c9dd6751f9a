using System;
using System.IO;
using QuaviZo.sources;

namespace QuaviZo.Tests;

/// <summary>
/// getMediaInfoDuration / getMediaInfoSize of the database layer, which read files through
/// MediaInfoLib.MediaInfo (libmediainfo.so.0), on small files the tests write.
/// </summary>
public class MediaInfoTests
{
    static TVToolsLocalDatabase NewDatabase()
    {
        // No .sdf is created for these tests; only the media files are written.
        return new TVToolsLocalDatabase(new masterTVTClass { typeDB = 1 }, "unused.sdf", "tests");
    }

    static string TempFile(string ext) => Path.Combine(Path.GetTempPath(), "mi-" + Guid.NewGuid().ToString("N") + "." + ext);

    // 8 kHz mono 16-bit PCM of the given length
    static string WriteWav(int milliseconds)
    {
        string file = TempFile("wav");
        // Example: 2500 ms gives 20000 samples, or 40000 data bytes at 2 bytes each.
        int samples = 8000 * milliseconds / 1000;
        using var w = new BinaryWriter(File.Create(file));
        // The RIFF size counts everything after these 8 bytes: a 36-byte header plus the data.
        w.Write("RIFF"u8.ToArray()); w.Write(36 + samples * 2); w.Write("WAVE"u8.ToArray());
        // Byte rate 16000 = 8000 Hz × 2 bytes; block align 2 for mono 16-bit.
        w.Write("fmt "u8.ToArray()); w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
        w.Write("data"u8.ToArray()); w.Write(samples * 2); w.Write(new byte[samples * 2]);
        return file;
    }

    // 24-bit BMP, rows padded to 4 bytes
    static string WriteBmp(int width, int height)
    {
        string file = TempFile("bmp");
        // Rounds the row up to a multiple of 4. For example, width 5 gives 15 bytes, padded to 16;
        // 1920 × 3 = 5760 needs no padding.
        int row = (width * 3 + 3) / 4 * 4;
        using var w = new BinaryWriter(File.Create(file));
        // Pixel data starts at 54, after the 14-byte file header and the 40-byte info header.
        w.Write("BM"u8.ToArray()); w.Write(54 + row * height); w.Write(0); w.Write(54);
        w.Write(40); w.Write(width); w.Write(height); w.Write((short)1); w.Write((short)24); w.Write(0); w.Write(row * height); w.Write(2835); w.Write(2835); w.Write(0); w.Write(0);
        w.Write(new byte[row * height]);
        return file;
    }

    [Fact]
    public void Duration_OfAudioFile_InWholeSeconds()
    {
        // "00:00:02.500": the fraction is dropped, so 2000 ms
        Assert.Equal(2000, NewDatabase().getMediaInfoDuration(WriteWav(2500)));
    }

    [Fact]
    public void Size_OfImage()
    {
        TVToolsLocalDatabase db = NewDatabase();
        // A height of 3 keeps the file at 17280 pixel bytes.
        db.getMediaInfoSize(WriteBmp(1920, 3), out int w, out int h);
        Assert.Equal(1920, w);
        Assert.Equal(3, h);
    }

    [Fact]
    public void MissingFile_GivesZero()
    {
        TVToolsLocalDatabase db = NewDatabase();
        Assert.Equal(0, db.getMediaInfoDuration(TempFile("wav")));
        db.getMediaInfoSize(TempFile("mp4"), out int w, out int h);
        Assert.Equal(0, w);
        Assert.Equal(0, h);
        Assert.NotNull(db.error);
    }
}
