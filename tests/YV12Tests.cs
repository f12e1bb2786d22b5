/*
 * Decodes a 4x2 test frame, checks that every pixel holds its own luma as opaque grey, and then
 * frees the unmanaged frame.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Xunit;

namespace Tests
{
    public class YV12Tests
    {
        [Fact]
        public void DecodeWritesEachPixelsLumaAsOpaqueGrey()
        {
            IntPtr stream = Frames.Make(4, 2);
            using (Bitmap bitmap = new Bitmap(4, 2))
            {
                ImageProcessing.YV12.DecodeYV12ToGrey(stream, bitmap);
                Frames.AssertGrey(bitmap);
            }
            Marshal.FreeHGlobal(stream);
        }
    }
}
