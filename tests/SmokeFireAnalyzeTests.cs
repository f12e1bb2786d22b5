/*
 * Calls the real detector 1000 times on one blank 352x288 bitmap and requires both outcomes to
 * occur, so its result varies between calls on the same input. When it finds something, it must
 * report 1 to 5 regions, each inside the frame and paired with a type from 1 to 6. When it finds
 * nothing, both outputs must be null.
 */
using System.Drawing;
using Xunit;

namespace Tests
{
    public class SmokeFireAnalyzeTests
    {
        [Fact]
        public void AnalyzeReportsRegionsInsideTheFrameOrNothing()
        {
            IAnalyze.IAnalyze detector = new SmokeFireAnalyze.SmokeFireAnalyze();
            bool found = false, notFound = false;
            using (Bitmap image = new Bitmap(352, 288))
            {
                for (int i = 0; i < 1000; i++)
                {
                    Rectangle[] region;
                    int[] regionType;
                    if (detector.Analyze(image, out region, out regionType))
                    {
                        found = true;
                        Assert.InRange(region.Length, 1, 5);
                        Assert.Equal(region.Length, regionType.Length);
                        foreach (Rectangle r in region)
                            Assert.True(new Rectangle(0, 0, 352, 288).Contains(r));
                        foreach (int type in regionType)
                            Assert.InRange(type, 1, 6);
                    }
                    else
                    {
                        notFound = true;
                        Assert.Null(region);
                        Assert.Null(regionType);
                    }
                }
            }
            // Both outcomes must occur at least once across the 1000 calls.
            Assert.True(found && notFound);
        }
    }
}
