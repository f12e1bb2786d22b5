/*
 * Generates random smoke and fire detection results without reading any pixels, using the image's
 * width and height only to keep the rectangles inside it. About nine calls in a hundred report
 * from one to five regions, each with a type code; the remaining calls report nothing and return
 * null arrays.
 */
using System;
using System.Drawing;

namespace SmokeFireAnalyze
{
    public class SmokeFireAnalyze : IAnalyze.IAnalyze
    {
        public void Reset() { }

        public bool Analyze(Bitmap image, out Rectangle[] region, out int[] regionType)
        {
            // Next(100) yields 0 to 99, so only 91 to 99 pass, which is nine values in a hundred.
            if (r.Next(100) > 90)
            {
                int count = r.Next(1, 6);
                region = new Rectangle[count];
                regionType = new int[count];
                for (int i = 0; i < count; i++)
                {
                    // The image must be at least 10 pixels wide and high, or Next gets a negative
                    // bound and throws. Width and height can be 0, giving an empty rectangle.
                    int x = r.Next(image.Width - 10);
                    int width = r.Next(image.Width - x);
                    int y = r.Next(image.Height - 10);
                    int height = r.Next(image.Height - y);
                    region[i] = new Rectangle(x, y, width, height);
                    // Type codes range from 1 to 6 inclusive.
                    regionType[i] = r.Next(1, 7);
                }
                return true;
            }
            else
            {
                region = null;
                regionType = null;
                return false;
            }
        }

        /// <summary>
        /// One generator is shared by every instance.
        /// </summary>
        static Random r = new Random();
    }
}
