using System;
using UnityEngine;

/// <summary>
/// Reads a Windows bitmap (.bmp) into a Texture2D: uncompressed 1, 4, 8, 16, 24 and 32 bits per
/// pixel, rows stored bottom-up or top-down. The headers are read into the structs of
/// BitmapToTexture.cs. Anything else throws.
/// </summary>
public class BMPDecoder
{
    private tagBITMAPFILEHEADER fileHeader;
    private tagBMP_INFOHEADER infoHeader;
    private tagRGBQUAD[] palette;

    private const int BI_RGB = 0;
    private const int BI_BITFIELDS = 3;

    public Texture2D Decode(byte[] bytes)
    {
        ReadFileHeader(bytes);
        ReadInfoHeader(bytes);
        ReadPalette(bytes);

        int width = infoHeader.biWidth;
        bool topDown = infoHeader.biHeight < 0;
        int height = Math.Abs(infoHeader.biHeight);
        int bitCount = infoHeader.biBitCount;
        // Each row is padded to a whole number of 4-byte words.
        int rowSize = ((width * bitCount + 31) / 32) * 4;

        Color32[] pixels = new Color32[width * height];
        for (int row = 0; row < height; row++)
        {
            int rowStart = fileHeader.bfOffBits + row * rowSize;
            // Texture rows run bottom-up, as a bitmap normally stores them.
            int y = topDown ? height - 1 - row : row;
            for (int x = 0; x < width; x++)
            {
                pixels[y * width + x] = ReadPixel(bytes, rowStart, x, bitCount);
            }
        }

        Texture2D texture = new Texture2D(width, height);
        texture.SetPixels32(pixels);
        texture.Apply();
        return texture;
    }

    private void ReadFileHeader(byte[] bytes)
    {
        if (bytes.Length < 54 || bytes[0] != 'B' || bytes[1] != 'M')
        {
            throw new FormatException("Not a bitmap file");
        }
        fileHeader = new tagBITMAPFILEHEADER
        {
            bfType = "BM",
            bfSize = BitConverter.ToInt32(bytes, 2),
            bfReserved1 = BitConverter.ToInt16(bytes, 6),
            bfReserved2 = BitConverter.ToInt16(bytes, 8),
            bfOffBits = BitConverter.ToInt32(bytes, 10),
        };
    }

    private void ReadInfoHeader(byte[] bytes)
    {
        infoHeader = new tagBMP_INFOHEADER
        {
            biSize = BitConverter.ToInt32(bytes, 14),
            biWidth = BitConverter.ToInt32(bytes, 18),
            biHeight = BitConverter.ToInt32(bytes, 22),
            biPlanes = BitConverter.ToInt16(bytes, 26),
            biBitCount = BitConverter.ToInt16(bytes, 28),
            biCompression = BitConverter.ToInt32(bytes, 30),
            biSizeImage = BitConverter.ToInt32(bytes, 34),
            biXPelsPerMeter = BitConverter.ToInt32(bytes, 38),
            biYPelsPerMeter = BitConverter.ToInt32(bytes, 42),
            biClrUsed = BitConverter.ToInt32(bytes, 46),
            biClrImportant = BitConverter.ToInt32(bytes, 50),
        };

        int bitCount = infoHeader.biBitCount;
        bool supported = bitCount == 1 || bitCount == 4 || bitCount == 8 || bitCount == 16 || bitCount == 24 || bitCount == 32;
        // 32-bit files often say BI_BITFIELDS with the usual BGRA masks; those read as plain BGRA.
        bool uncompressed = infoHeader.biCompression == BI_RGB || (infoHeader.biCompression == BI_BITFIELDS && bitCount == 32);
        if (!supported || !uncompressed || infoHeader.biWidth <= 0 || infoHeader.biHeight == 0)
        {
            throw new NotSupportedException("Bitmap format not supported: " + bitCount + " bits, compression " + infoHeader.biCompression);
        }
    }

    private void ReadPalette(byte[] bytes)
    {
        if (infoHeader.biBitCount > 8)
        {
            palette = null;
            return;
        }
        int count = infoHeader.biClrUsed != 0 ? infoHeader.biClrUsed : 1 << infoHeader.biBitCount;
        palette = new tagRGBQUAD[count];
        // The colour table follows the info header, four bytes an entry in blue, green, red order.
        int start = 14 + infoHeader.biSize;
        for (int i = 0; i < count; i++)
        {
            int offset = start + i * 4;
            palette[i] = new tagRGBQUAD
            {
                rgbB = bytes[offset],
                rgbG = bytes[offset + 1],
                rgbR = bytes[offset + 2],
                rgbReserved = bytes[offset + 3],
                color = new Color32(bytes[offset + 2], bytes[offset + 1], bytes[offset], 255),
            };
        }
    }

    private Color32 ReadPixel(byte[] bytes, int rowStart, int x, int bitCount)
    {
        switch (bitCount)
        {
            case 1:
                return PaletteColor((bytes[rowStart + x / 8] >> (7 - x % 8)) & 0x01);
            case 4:
                return PaletteColor((bytes[rowStart + x / 2] >> (x % 2 == 0 ? 4 : 0)) & 0x0F);
            case 8:
                return PaletteColor(bytes[rowStart + x]);
            case 16:
                {
                    // Five bits each of red, green and blue.
                    int value = BitConverter.ToUInt16(bytes, rowStart + x * 2);
                    byte r = (byte)(((value >> 10) & 0x1F) * 255 / 31);
                    byte g = (byte)(((value >> 5) & 0x1F) * 255 / 31);
                    byte b = (byte)((value & 0x1F) * 255 / 31);
                    return new Color32(r, g, b, 255);
                }
            case 24:
                {
                    int offset = rowStart + x * 3;
                    return new Color32(bytes[offset + 2], bytes[offset + 1], bytes[offset], 255);
                }
            default:
                {
                    // The fourth byte is alpha only when the header gives bit fields; otherwise it
                    // is unused and the pixel is opaque.
                    int offset = rowStart + x * 4;
                    byte a = infoHeader.biCompression == BI_BITFIELDS ? bytes[offset + 3] : (byte)255;
                    return new Color32(bytes[offset + 2], bytes[offset + 1], bytes[offset], a);
                }
        }
    }

    private Color32 PaletteColor(int index)
    {
        tagRGBQUAD entry = palette[index];
        return new Color32((byte)entry.rgbR, (byte)entry.rgbG, (byte)entry.rgbB, 255);
    }
}
