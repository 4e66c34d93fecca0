// Stand-in for the Canvas Screenshot asset: CanvasScreenshot, which takes a picture of a canvas and raises it as PNG bytes.
// Nothing is rendered here, so the picture is a blank (black) image of the canvas's size, encoded as a real PNG file.
// The screenshot type is the game's own SCREENSHOT_TYPE enum, which this assembly cannot name, hence the Enum parameter.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

public class CanvasScreenshot : MonoBehaviour
{
    public static event Action<byte[]> OnPictureTaken;

    private static uint[] crcTable;

    public void takeScreenShot(Canvas canvasPanel, Enum screenShotType)
    {
        Rect rect = canvasPanel.GetComponent<RectTransform>().rect;
        byte[] png = EncodeBlankPng((int)Math.Round(rect.width), (int)Math.Round(rect.height));
        OnPictureTaken?.Invoke(png);
    }

    // 8-bit RGB, every row filter type 0 and every pixel black.
    private static byte[] EncodeBlankPng(int width, int height)
    {
        byte[] rows = new byte[(width * 3 + 1) * height];

        MemoryStream compressed = new MemoryStream();
        using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
        {
            zlib.Write(rows, 0, rows.Length);
        }

        byte[] header = new byte[13];
        WriteBigEndian(header, 0, (uint)width);
        WriteBigEndian(header, 4, (uint)height);
        header[8] = 8;
        header[9] = 2;

        MemoryStream png = new MemoryStream();
        png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
        WriteChunk(png, "IHDR", header);
        WriteChunk(png, "IDAT", compressed.ToArray());
        WriteChunk(png, "IEND", new byte[0]);
        return png.ToArray();
    }

    private static void WriteChunk(Stream stream, string type, byte[] data)
    {
        byte[] typeBytes = Encoding.ASCII.GetBytes(type);
        byte[] field = new byte[4];
        WriteBigEndian(field, 0, (uint)data.Length);
        stream.Write(field, 0, 4);
        stream.Write(typeBytes, 0, 4);
        stream.Write(data, 0, data.Length);

        uint crc = UpdateCrc(0xFFFFFFFFu, typeBytes);
        crc = UpdateCrc(crc, data) ^ 0xFFFFFFFFu;
        WriteBigEndian(field, 0, crc);
        stream.Write(field, 0, 4);
    }

    private static uint UpdateCrc(uint crc, byte[] data)
    {
        if (crcTable == null)
        {
            crcTable = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                crcTable[n] = c;
            }
        }
        foreach (byte b in data)
        {
            crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
        }
        return crc;
    }

    private static void WriteBigEndian(byte[] buffer, int offset, uint value)
    {
        buffer[offset] = (byte)(value >> 24);
        buffer[offset + 1] = (byte)(value >> 16);
        buffer[offset + 2] = (byte)(value >> 8);
        buffer[offset + 3] = (byte)value;
    }
}
