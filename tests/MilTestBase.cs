using System;
using System.Runtime.InteropServices;
using Matrox.MatroxImagingLibrary;
using mjMILUtility;
using Xunit;

// MilKernel holds one application per process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace mjMILUtility.Tests
{
    /// <summary>
    /// Starts the imaging application around each test and reads pixels the way a caller does.
    /// </summary>
    public abstract class MilTestBase : IDisposable
    {
        protected MilTestBase()
        {
            MilKernel.Initial();
        }

        public void Dispose()
        {
            MilKernel.Release();
        }

        /// <summary>
        /// A grey buffer holding the given rows, made through AllocImage8FromePtr.
        /// </summary>
        protected static MIL_ID Gray(int width, int height, params byte[] pixels)
        {
            GCHandle pin = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            try
            {
                return MilBuffer.AllocImage8FromePtr(width, height, width, pin.AddrOfPinnedObject());
            }
            finally
            {
                pin.Free();
            }
        }

        /// <summary>
        /// Reads one pixel through MilImageData: 1-bit buffers hold the first pixel in the lowest bit.
        /// </summary>
        protected static int Pixel(MIL_ID mil_img, int x, int y, int band = 0)
        {
            MilImageData data = new MilImageData(mil_img);
            if (data.BandBit == 1)
            {
                int bit = data.OffsetBit + x;
                return (Marshal.ReadByte(data.Scan0, y * data.Stride + bit / 8) >> (bit % 8)) & 1;
            }

            int offset = y * data.Stride + (x * data.Band + band) * data.BandBit / 8;
            return data.BandBit == 8 ? Marshal.ReadByte(data.Scan0, offset) : (ushort)Marshal.ReadInt16(data.Scan0, offset);
        }
    }
}
