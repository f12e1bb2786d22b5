/*
 * Builds YV12 test frames in unmanaged memory with a known luma pattern. It also checks that a
 * bitmap holds that same pattern as opaque grey, pixel by pixel.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Xunit;

namespace Tests
{
    //测试用YV12帧：各像素的亮度Y互不相同（小帧内），色度不为128
    static class Frames
    {
        static byte Luma(int i)
        {
            // The byte cast wraps: i=0 gives 11, i=1 gives 48 and i=7 gives 270, which becomes 14.
            return (byte)(i * 37 + 11);
        }

        public static IntPtr Make(int width, int height)
        {
            byte[] frame = new byte[width * height * 3 / 2];
            for (int i = 0; i < frame.Length; i++)
                frame[i] = i < width * height ? Luma(i) : (byte)(i % 2 == 0 ? 0 : 255);
            IntPtr stream = Marshal.AllocHGlobal(frame.Length);
            Marshal.Copy(frame, 0, stream, frame.Length);
            // The caller must release the returned memory with Marshal.FreeHGlobal.
            return stream;
        }

        public static void AssertGrey(Bitmap bitmap)
        {
            for (int y = 0; y < bitmap.Height; y++)
                for (int x = 0; x < bitmap.Width; x++)
                {
                    byte luma = Luma(y * bitmap.Width + x);
                    Assert.Equal(Color.FromArgb(255, luma, luma, luma).ToArgb(), bitmap.GetPixel(x, y).ToArgb());
                }
        }
    }
}
