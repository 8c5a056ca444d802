/*
 * Tests blob counting on a 1-bit clone of a gray image, and the splitting of parallel x, y and
 * blob id arrays into one point array per blob, in both Point and PointF forms.
 */
using System.Drawing;
using Matrox.MatroxImagingLibrary;
using Xunit;

namespace mjMILUtility.Tests
{
    public class MilBlobTests : MilTestBase
    {
        [Fact]
        public void BlobCount()
        {
            // Traced in 8-connectivity there are four groups: the 9s at (0,0), (1,0) and (2,1),
            // which touch diagonally; the 7 alone; the three 5s; the 3 alone. With only
            // 4-connected neighbours (2,1) would stand alone and the count would be 5.
            MIL_ID gray = Gray(6, 4,
                9, 9, 0, 0, 0, 7,
                0, 0, 9, 0, 0, 0,
                0, 0, 0, 0, 5, 5,
                3, 0, 0, 0, 5, 0);
            MIL_ID binary = MilBuffer.CloneImage1(gray);
            MIL_ID result = MIL.M_NULL;
            MIL.MblobAllocResult(MIL.M_DEFAULT, ref result);
            MIL.MblobCalculate(binary, result);

            Assert.Equal(4, MilBlob.GetBlobCount(result));
            MIL.MblobFree(result);
        }

        [Fact]
        public void SplitChainCodesByBlobId()
        {
            // A new group starts where the id changes, and 1.9999 counts with the 2s. Point
            // coordinates are cut toward zero (1.7 gives 1, 5.5 gives 5), while PointF keeps 1.7.
            double[] x = { 1.7, 2, 3, 4, 5.5 }, y = { 0, 1, 2, 3, 4 }, id = { 1, 1, 2, 2, 1.9999 };

            Point[][] points = MilBlob.BlobSpliteChainCodes(x, y, id);
            Assert.Equal(new[] { new Point(1, 0), new Point(2, 1) }, points[0]);
            Assert.Equal(new[] { new Point(3, 2), new Point(4, 3), new Point(5, 4) }, points[1]);
            PointF[][] pointsF = MilBlob.BlobSpliteChainCodesF(x, y, id);
            Assert.Equal(new PointF(1.7f, 0), pointsF[0][0]);
            Assert.Equal(3, pointsF[1].Length);
        }

        [Fact]
        public void SplitChainCodesKeepsALastBlobOfOnePoint()
        {
            // The last id appears once, so the final group must be kept even though no later id
            // change closes it.
            double[] x = { 10, 11, 20 }, y = { 5, 6, 7 }, id = { 1, 1, 2 };

            Assert.Equal(new[] { new[] { new Point(10, 5), new Point(11, 6) }, new[] { new Point(20, 7) } },
                MilBlob.BlobSpliteChainCodes(x, y, id));
            Assert.Equal(new[] { new[] { new PointF(10, 5), new PointF(11, 6) }, new[] { new PointF(20, 7) } },
                MilBlob.BlobSpliteChainCodesF(x, y, id));
        }
    }
}
