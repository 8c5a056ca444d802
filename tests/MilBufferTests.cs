/*
 * Checks MilBuffer and MilImageData against the stub library. The tests cover allocation, clones
 * across depths, copies from bitmaps and raw memory, conversion back to a Bitmap, ROI children,
 * buffer facts, file size lookup, freeing and bit reversal. Pixel values are read back through the
 * base class's Pixel helper, and most expected numbers are chosen so that a wrong row, band or bit
 * order gives a different value.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Matrox.MatroxImagingLibrary;
using Xunit;

namespace mjMILUtility.Tests
{
    public class MilBufferTests : MilTestBase
    {
        /// <summary>
        /// The size is fixed at 5 x 3 because every buffer in AllocateABlankBuffer is allocated at
        /// that size. Every band of every pixel must hold the fill value.
        /// </summary>
        private static void AssertEveryPixel(MIL_ID mil_img, int depth, int value)
        {
            MilImageData data = new MilImageData(mil_img);
            Assert.Equal(new Size(5, 3), data.Size);
            Assert.Equal(depth, data.BandBit);
            for (int y = 0; y < data.Height; y++)
                for (int x = 0; x < data.Width; x++)
                    for (int b = 0; b < data.Band; b++)
                        Assert.Equal(value, Pixel(mil_img, x, y, b));
        }

        [Fact]
        public void AllocateABlankBuffer()
        {
            AssertEveryPixel(MilBuffer.AllocImage1(5, 3, false, true, 1), 1, 1);
            AssertEveryPixel(MilBuffer.AllocImage8(new Size(5, 3), true, true, 77), 8, 77);
            AssertEveryPixel(MilBuffer.AllocImage16(5, 3, true, true, 1000), 16, 1000);
            // A color buffer is three 8-bit bands, so each band of each pixel must read 9.
            MIL_ID color = MilBuffer.AllocImage24(new Size(5, 3), true, true, 9);
            Assert.Equal(3, MilBuffer.GetImageBand(color));
            AssertEveryPixel(color, 8, 9);
        }

        [Fact]
        public void CloneABuffer()
        {
            // The gray values 0, 1, 200 and 255 give 0, 1, 1, 1 in the 1-bit clone, because any
            // nonzero value becomes 1. Back in 8 bits they give 0, 255, 255, 255, because a 1
            // becomes the largest value. The color clone repeats 200 in all three bands.
            MIL_ID gray = Gray(4, 1, 0, 1, 200, 255);
            MIL_ID binary = MilBuffer.CloneImage1(gray);
            MIL_ID color = MilBuffer.CloneImage24(gray);
            MIL_ID back = MilBuffer.CloneImage8(binary);

            Assert.NotEqual(gray, back);
            Assert.Equal(new Size(4, 1), MilBuffer.GetImageSize(back));
            Assert.Equal(new[] { 0, 1, 1, 1 }, new[] { Pixel(binary, 0, 0), Pixel(binary, 1, 0), Pixel(binary, 2, 0), Pixel(binary, 3, 0) });
            Assert.Equal(new[] { 0, 255, 255, 255 }, new[] { Pixel(back, 0, 0), Pixel(back, 1, 0), Pixel(back, 2, 0), Pixel(back, 3, 0) });
            Assert.Equal(new[] { 200, 200, 200 }, new[] { Pixel(color, 2, 0, 0), Pixel(color, 2, 0, 1), Pixel(color, 2, 0, 2) });
        }

        [Fact]
        public void BufferFromABitmap()
        {
            // 1bpp rows hold the first pixel in the highest bit; 10 pixels take two bytes a row.
            byte[] bits = { 0xA5, 0x40, 0x00, 0x00, 0x0F, 0x80, 0x00, 0x00 };
            using (Bitmap mono = new Bitmap(10, 2, PixelFormat.Format1bppIndexed))
            using (Bitmap gray = new Bitmap(10, 2, PixelFormat.Format8bppIndexed))
            using (Bitmap color = new Bitmap(10, 2, PixelFormat.Format24bppRgb))
            {
                BitmapData monoData = mono.LockBits(new Rectangle(0, 0, 10, 2), ImageLockMode.WriteOnly, mono.PixelFormat);
                Marshal.Copy(bits, 0, monoData.Scan0, bits.Length);
                mono.UnlockBits(monoData);
                BitmapData grayData = gray.LockBits(new Rectangle(0, 0, 10, 2), ImageLockMode.WriteOnly, gray.PixelFormat);
                // Every byte of both rows is written, padding included, with i times 7 wrapping at
                // 256. The stride is kept before unlocking so the expected values can be worked
                // out afterwards.
                for (int i = 0; i < 2 * grayData.Stride; i++)
                    Marshal.WriteByte(grayData.Scan0, i, (byte)(i * 7));
                int grayStride = grayData.Stride;
                gray.UnlockBits(grayData);
                color.SetPixel(9, 1, Color.FromArgb(10, 20, 30));

                MIL_ID monoImg = MilBuffer.AllocImage1FromeBitmap(mono);
                MIL_ID grayImg = MilBuffer.AllocImage8FromeBitmap(gray);
                MIL_ID colorImg = MilBuffer.AllocImage24FromeBitmap(color);

                for (int y = 0; y < 2; y++)
                    for (int x = 0; x < 10; x++)
                    {
                        // With a row stride of 4 bytes, x = 9 of row 0 reads bit 6 of 0x40 and
                        // gives 1, and x = 8 of row 1 reads bit 7 of 0x80 and also gives 1.
                        Assert.Equal((bits[y * 4 + x / 8] >> (7 - x % 8)) & 1, Pixel(monoImg, x, y));
                        // For example, with a 12-byte stride, (9, 1) expects (12 + 9) * 7 = 147.
                        Assert.Equal((byte)((y * grayStride + x) * 7), Pixel(grayImg, x, y));
                    }
                // Bands keep the bitmap's byte order: blue, green, red.
                Assert.Equal(new[] { 30, 20, 10 }, new[] { Pixel(colorImg, 9, 1, 0), Pixel(colorImg, 9, 1, 1), Pixel(colorImg, 9, 1, 2) });
                // A neighbouring pixel that was never set reads 0, so the copied color lands on
                // pixel 9 alone.
                Assert.Equal(0, Pixel(colorImg, 8, 1, 2));

                // The caller's bitmap keeps its own bit order.
                monoData = mono.LockBits(new Rectangle(0, 0, 10, 2), ImageLockMode.ReadOnly, mono.PixelFormat);
                byte[] after = new byte[bits.Length];
                Marshal.Copy(monoData.Scan0, after, 0, after.Length);
                mono.UnlockBits(monoData);
                Assert.Equal(bits, after);
            }
        }

        [Fact]
        public void BufferFromRawMemory()
        {
            // Rows are 3 pixels read with a pitch of 5; the padding bytes must not show.
            byte[] rows = { 1, 2, 3, 99, 99, 4, 5, 6, 99, 99 };
            GCHandle pin = GCHandle.Alloc(rows, GCHandleType.Pinned);
            // The pin is released before any pixel is read, so the asserts only pass if the buffer
            // holds its own copy and not a view of the array.
            MIL_ID clone = MilBuffer.AllocImage8FromePtr(3, 2, 5, pin.AddrOfPinnedObject());
            pin.Free();

            Assert.Equal(new Size(3, 2), MilBuffer.GetImageSize(clone));
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 },
                new[] { Pixel(clone, 0, 0), Pixel(clone, 1, 0), Pixel(clone, 2, 0), Pixel(clone, 0, 1), Pixel(clone, 1, 1), Pixel(clone, 2, 1) });
        }

        [Fact]
        public void BufferToABitmap()
        {
            MIL_ID gray = Gray(3, 2, 0, 50, 100, 150, 200, 250);
            // Palette entry 200 must be the gray 200. Pixel (0, 1) is the fourth value, 150,
            // because row 1 starts at index 3.
            using (Bitmap bitmap = MilBuffer.ToManagedBitmap(gray, PixelFormat.Format8bppIndexed))
            {
                Assert.Equal(new Size(3, 2), bitmap.Size);
                Assert.Equal(Color.FromArgb(200, 200, 200).ToArgb(), bitmap.Palette.Entries[200].ToArgb());
                Assert.Equal(Color.FromArgb(150, 150, 150).ToArgb(), bitmap.GetPixel(0, 1).ToArgb());
            }

            // The id is freed through a copy so that gray keeps the dead value. A bitmap asked for
            // from that value must be null, not an exception.
            MIL_ID freed = gray;
            MilBuffer.Free(ref freed);
            Assert.Null(MilBuffer.ToManagedBitmap(gray, PixelFormat.Format8bppIndexed));
        }

        [Fact]
        public void RegionOfInterest()
        {
            // Each pixel holds y * 8 + x, so a child read names its parent pixel. Child (0, 0) at
            // offset (2, 1) is 10 and child (2, 1) is 20. After the move, child (3, 2) is parent
            // (7, 5), which is 47.
            byte[] pixels = new byte[8 * 6];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = (byte)i;
            MIL_ID parent = Gray(8, 6, pixels);

            MIL_ID child = MilBuffer.AttachROI(parent, new Rectangle(2, 1, 3, 2));
            Assert.Equal(new Point(2, 1), MilBuffer.GetParentOffset(child));
            Assert.Equal(new Size(3, 2), MilBuffer.GetImageSize(child));
            Assert.Equal(1 * 8 + 2, Pixel(child, 0, 0));
            Assert.Equal(2 * 8 + 4, Pixel(child, 2, 1));

            MilBuffer.MoveROI(child, new Rectangle(4, 3, 4, 3));
            Assert.Equal(new Point(4, 3), MilBuffer.GetParentOffset(child));
            Assert.Equal(new Size(4, 3), MilBuffer.GetImageSize(child));
            Assert.Equal(5 * 8 + 7, Pixel(child, 3, 2));

            // A child at x = 11 of a 1-bit row starts 11 / 8 = 1 byte in and 11 % 8 = 3 bits into
            // that byte. That gives the parent's address plus 1, and an offset bit of 3. An 8-bit
            // child always reports 0.
            MIL_ID binary = MilBuffer.AllocImage1(new Size(16, 2));
            MIL_ID binaryChild = MilBuffer.AttachROI(binary, new Rectangle(11, 0, 4, 2));
            Assert.Equal(3, MilBuffer.GetImageAncestorOffsetBit(binaryChild));
            Assert.Equal(MilBuffer.GetImageIntPtr(binary) + 1, MilBuffer.GetImageIntPtr(binaryChild));
            Assert.Equal(0, MilBuffer.GetImageAncestorOffsetBit(child));
        }

        [Fact]
        public void BufferFacts()
        {
            MIL_ID color = MilBuffer.AllocImage24(new Size(5, 3));
            Assert.Equal(5, MilBuffer.GetImageWidth(color));
            Assert.Equal(3, MilBuffer.GetImageHeight(color));
            // A row of 5 pixels of three 8-bit bands is 15 bytes, rounded up to a multiple of 4,
            // which is 16.
            Assert.Equal(16, MilBuffer.GetImagePitch(color));

            MilImageData data = new MilImageData(color);
            Assert.Equal(new object[] { color, 5, 3, 3, 8, 16, 0, MilBuffer.GetImageIntPtr(color) },
                new object[] { data.MILImage, data.Width, data.Height, data.Band, data.BandBit, data.Stride, data.OffsetBit, data.Scan0 });
            Assert.NotEqual(IntPtr.Zero, data.Scan0);

            // Sizes of the null id are Size.Empty. Updating from the null id leaves the earlier
            // fields as they were, 5, 3 and 16.
            Assert.Equal(Size.Empty, MilBuffer.GetImageSize(MIL.M_NULL));
            data.Update(MIL.M_NULL);
            Assert.Equal(new object[] { 5, 3, 16 }, new object[] { data.Width, data.Height, data.Stride });

            MIL_ID gray = MilBuffer.AllocImage8(new Size(2, 2));
            data.Update(gray);
            Assert.Equal(new object[] { gray, 2, 1 }, new object[] { data.MILImage, data.Width, data.Band });
        }

        [Fact]
        public void ImageFileSize()
        {
            // A Guid name keeps the temporary file apart from others. After deletion the same path
            // must give Size.Empty, not an exception.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (Bitmap bitmap = new Bitmap(7, 4))
                bitmap.Save(file, ImageFormat.Png);
            try
            {
                Assert.Equal(new Size(7, 4), MilBuffer.GetImageFileSize(file));
            }
            finally
            {
                File.Delete(file);
            }
            Assert.Equal(Size.Empty, MilBuffer.GetImageFileSize(file));
        }

        [Fact]
        public void FreeABuffer()
        {
            MIL_ID gray = MilBuffer.AllocImage8(new Size(2, 2));
            MIL_ID copy = gray;

            // Free sets the caller's id to M_NULL. A copy of the old id is dead, so reading it
            // throws. A second Free of M_NULL must do nothing.
            MilBuffer.Free(ref gray);
            Assert.Equal(MIL.M_NULL, gray);
            Assert.Throws<MILException>(() => MilBuffer.GetImageWidth(copy));
            MilBuffer.Free(ref gray);
        }

        [Fact]
        public void ReverseTheBitsOfAByte()
        {
            // The bit order is mirrored: 0x01 becomes 0x80, and 0xC0 (11000000) becomes 00000011,
            // which is 0x03.
            Assert.Equal(0x80, MilBuffer.BitReverse(0x01));
            Assert.Equal(0x03, MilBuffer.BitReverse(0xC0));
        }
    }
}
