/*
 * Converts the luma plane of a YV12 frame into an opaque 32bpp grey bitmap. It copies width*height
 * bytes from unmanaged memory, then writes each row as packed ARGB ints.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ImageProcessing
{
    public static class YV12
    {
        //YV12：Y平面w*h字节，其后为V、U平面。只取亮度Y，写为灰度图像；尺寸由bitmap给出
        public static void DecodeYV12ToGrey(IntPtr stream, Bitmap bitmap)
        {
            int width = bitmap.Width;
            int height = bitmap.Height;
            byte[] luma = new byte[width * height];
            Marshal.Copy(stream, luma, 0, luma.Length);

            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            int[] row = new int[width];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int grey = luma[y * width + x];
                    // unchecked is needed because 0xFF000000 exceeds int.MaxValue; for example,
                    // grey 0x40 packs to 0xFF404040.
                    row[x] = unchecked((int)0xFF000000) | grey << 16 | grey << 8 | grey;
                }
                // Rows start at multiples of Stride, which can be wider than width*4 bytes, so
                // each row is placed by Stride and not packed back to back.
                Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, width);
            }
            bitmap.UnlockBits(data);
        }
    }
}
