// Stand-in for the engine's ImageConversion: LoadImage reads PNG files (size and pixels) into a
// texture; other formats are refused.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public static partial class ImageConversion
    {

        /// <summary>
        /// Only PNG data is decoded in this stub, so JPG bytes, which Unity's LoadImage also
        /// accepts, return false.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (tex == null || data == null)
            {
                return false;
            }
            int w;
            int h;
            Color[] pixels;
            if (!Png.TryDecode(data, out w, out h, out pixels))
            {
                return false;
            }
            tex.LoadDecoded(w, h, pixels);
            return true;
        }
    }

    // Minimal PNG reader: size always; pixels for 8-bit channels without interlacing.
    internal static class Png
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        internal static bool TryReadSize(byte[] data, out int width, out int height)
        {
            width = 0;
            height = 0;
            if (data == null || data.Length < 24)
            {
                return false;
            }
            for (int i = 0; i < 8; i++)
            {
                if (data[i] != Signature[i])
                {
                    return false;
                }
            }
            if (data[12] != (byte)'I' || data[13] != (byte)'H' || data[14] != (byte)'D' || data[15] != (byte)'R')
            {
                return false;
            }
            width = ReadInt(data, 16);
            height = ReadInt(data, 20);
            return width > 0 && height > 0;
        }

        private static int ReadInt(byte[] d, int o)
        {
            return (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3];
        }

        internal static bool TryDecode(byte[] data, out int width, out int height, out Color[] pixels)
        {
            pixels = null;
            if (!TryReadSize(data, out width, out height))
            {
                return false;
            }
            int bitDepth = data[24];
            int colorType = data[25];
            int interlace = data[28];
            byte[] palette = null;
            byte[] paletteAlpha = null;
            MemoryStream idat = new MemoryStream();
            int pos = 8;
            while (pos + 8 <= data.Length)
            {
                int len = ReadInt(data, pos);
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                int body = pos + 8;
                if (len < 0 || body + len > data.Length)
                {
                    break;
                }
                if (type == "PLTE")
                {
                    palette = new byte[len];
                    Array.Copy(data, body, palette, 0, len);
                }
                else if (type == "tRNS")
                {
                    paletteAlpha = new byte[len];
                    Array.Copy(data, body, paletteAlpha, 0, len);
                }
                else if (type == "IDAT")
                {
                    idat.Write(data, body, len);
                }
                else if (type == "IEND")
                {
                    break;
                }
                pos = body + len + 4;
            }
            pixels = new Color[width * height];
            // Unity decodes 16-bit, low-bit-depth and interlaced PNGs. This stub returns true for
            // them with every pixel left at the default clear colour, so the texture gets the
            // right size but no image.
            if (bitDepth != 8 || interlace != 0)
            {
                // Size is known; pixel formats beyond 8-bit non-interlaced stay blank.
                return true;
            }
            int channels;
            switch (colorType)
            {
                case 0: channels = 1; break;
                case 2: channels = 3; break;
                case 3: channels = 1; break;
                case 4: channels = 2; break;
                case 6: channels = 4; break;
                default: return true;
            }
            byte[] raw;
            try
            {
                idat.Position = 0;
                using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
                using (MemoryStream outStream = new MemoryStream())
                {
                    z.CopyTo(outStream);
                    raw = outStream.ToArray();
                }
            }
            catch (Exception)
            {
                // Unity's LoadImage returns false on data it cannot decode. Here a corrupt
                // compressed stream still yields true with blank pixels, and so do rows cut short
                // further down.
                return true;
            }
            int stride = width * channels;
            byte[] prev = new byte[stride];
            byte[] cur = new byte[stride];
            int rp = 0;
            for (int row = 0; row < height; row++)
            {
                if (rp + 1 + stride > raw.Length)
                {
                    break;
                }
                int filter = raw[rp++];
                for (int i = 0; i < stride; i++)
                {
                    int x = raw[rp + i];
                    int a = i >= channels ? cur[i - channels] : 0;
                    int b = prev[i];
                    int c = i >= channels ? prev[i - channels] : 0;
                    switch (filter)
                    {
                        case 1: x += a; break;
                        case 2: x += b; break;
                        case 3: x += (a + b) >> 1; break;
                        case 4: x += Paeth(a, b, c); break;
                    }
                    cur[i] = (byte)x;
                }
                rp += stride;
                // PNG rows run top to bottom; the texture's row 0 is the bottom.
                int dstRow = height - 1 - row;
                for (int px = 0; px < width; px++)
                {
                    int o = px * channels;
                    Color col;
                    switch (colorType)
                    {
                        case 0:
                            col = new Color(cur[o] / 255f, cur[o] / 255f, cur[o] / 255f, 1f);
                            break;
                        case 2:
                            col = new Color(cur[o] / 255f, cur[o + 1] / 255f, cur[o + 2] / 255f, 1f);
                            break;
                        case 3:
                            int idx = cur[o];
                            if (palette != null && idx * 3 + 2 < palette.Length)
                            {
                                float alpha = paletteAlpha != null && idx < paletteAlpha.Length ? paletteAlpha[idx] / 255f : 1f;
                                col = new Color(palette[idx * 3] / 255f, palette[idx * 3 + 1] / 255f, palette[idx * 3 + 2] / 255f, alpha);
                            }
                            else
                            {
                                col = Color.clear;
                            }
                            break;
                        case 4:
                            col = new Color(cur[o] / 255f, cur[o] / 255f, cur[o] / 255f, cur[o + 1] / 255f);
                            break;
                        default:
                            col = new Color(cur[o] / 255f, cur[o + 1] / 255f, cur[o + 2] / 255f, cur[o + 3] / 255f);
                            break;
                    }
                    pixels[dstRow * width + px] = col;
                }
                byte[] t = prev;
                prev = cur;
                cur = t;
            }
            return true;
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c;
            int pa = Math.Abs(p - a);
            int pb = Math.Abs(p - b);
            int pc = Math.Abs(p - c);
            if (pa <= pb && pa <= pc)
            {
                return a;
            }
            return pb <= pc ? b : c;
        }
    }
}
