// Part of the Android stand-in's BitmapFactory: reads PNG images (non-interlaced, the usual colour types) into ARGB pixels.
using System.Buffers.Binary;
using System.IO.Compression;

namespace Android.Graphics
{
    /// <summary>
    /// Decodes a PNG byte span into a Bitmap of packed ARGB ints: it gathers the IHDR, PLTE, tRNS
    /// and IDAT chunks, inflates the joined IDAT data, undoes each row's filter against the
    /// previous row, then maps the samples to pixels. Interlaced images and 16-bit samples give
    /// null here, whereas Android's BitmapFactory decodes both.
    /// </summary>
    static class PngDecoder
    {
        static readonly byte[] Signature = [137, 80, 78, 71, 13, 10, 26, 10];

        public static Bitmap? Decode(ReadOnlySpan<byte> data)
        {
            if (data.Length < 8 || !data[..8].SequenceEqual(Signature)) return null;
            int width = 0, height = 0, depth = 0, type = 0, interlace = 0;
            byte[] palette = [], alpha = [];
            var idat = new MemoryStream();
            for (int p = 8; p + 8 <= data.Length;)
            {
                int len = BinaryPrimitives.ReadInt32BigEndian(data[p..]);
                string kind = System.Text.Encoding.ASCII.GetString(data.Slice(p + 4, 4));
                var body = data.Slice(p + 8, len);
                if (kind == "IHDR")
                {
                    width = BinaryPrimitives.ReadInt32BigEndian(body); height = BinaryPrimitives.ReadInt32BigEndian(body[4..]);
                    depth = body[8]; type = body[9]; interlace = body[12];
                }
                else if (kind == "PLTE") palette = body.ToArray();
                else if (kind == "tRNS") alpha = body.ToArray();
                else if (kind == "IDAT") idat.Write(body);
                else if (kind == "IEND") break;
                p += 12 + len;
            }
            int channels = type switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (width <= 0 || height <= 0 || channels == 0 || interlace != 0 || (depth != 8 && (depth > 8 || type is 2 or 4 or 6))) return null;

            idat.Position = 0;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
            byte[] bytes = raw.ToArray();
            int bpp = Math.Max(1, channels * depth / 8), stride = (width * channels * depth + 7) / 8;
            if (bytes.Length < height * (stride + 1)) return null;
            var prev = new byte[stride];
            var pixels = new int[width * height];
            for (int y = 0; y < height; y++)
            {
                var line = bytes[(y * (stride + 1) + 1)..((y + 1) * (stride + 1))];
                byte filter = bytes[y * (stride + 1)];
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= bpp ? line[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                    line[i] += (byte)(filter switch { 1 => a, 2 => b, 3 => (a + b) / 2, 4 => Paeth(a, b, c), _ => 0 });
                }
                prev = line;
                for (int x = 0; x < width; x++)
                {
                    int s(int ch) => line[x * channels + ch];
                    int sample = depth == 8 ? s(0) : (line[x * depth / 8] >> (8 - depth - x * depth % 8)) & ((1 << depth) - 1);
                    pixels[y * width + x] = type switch
                    {
                        2 => Argb(255, s(0), s(1), s(2)),
                        6 => Argb(s(3), s(0), s(1), s(2)),
                        4 => Argb(s(1), s(0), s(0), s(0)),
                        3 => Argb(sample < alpha.Length ? alpha[sample] : 255, palette[sample * 3], palette[sample * 3 + 1], palette[sample * 3 + 2]),
                        _ => Argb(255, sample * 255 / ((1 << depth) - 1), sample * 255 / ((1 << depth) - 1), sample * 255 / ((1 << depth) - 1))
                    };
                }
            }
            return new Bitmap(width, height, pixels);
        }

        static int Argb(int a, int r, int g, int b) => (a << 24) | (r << 16) | (g << 8) | b;

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }
    }
}
