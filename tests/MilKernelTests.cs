/*
 * Checks that MilKernel.Initial sets the application and system handles, that buffers can be
 * allocated while they are set, that Release clears them, and that ExamLicense reports false while
 * the application runs.
 */
using Matrox.MatroxImagingLibrary;
using Xunit;

namespace mjMILUtility.Tests
{
    public class MilKernelTests
    {
        [Fact]
        public void StartAndStopTheImagingApplication()
        {
            MilKernel.Initial();
            Assert.NotEqual(MIL.M_NULL, MilKernel.MilAPP);
            Assert.NotEqual(MIL.M_NULL, MilKernel.MilSYS);
            // The default system is live: CloneImage1 allocates on it.
            MIL_ID clone = MilBuffer.CloneImage1(MilBuffer.AllocImage8(new System.Drawing.Size(2, 2)));
            Assert.Equal(1, MilBuffer.GetImageDepth(clone));

            MilKernel.Release();
            Assert.Equal(MIL.M_NULL, MilKernel.MilAPP);
            Assert.Equal(MIL.M_NULL, MilKernel.MilSYS);
            // A second Release on already cleared handles is expected not to throw.
            MilKernel.Release();
            Assert.Throws<MILException>(() => MilBuffer.AllocImage8(new System.Drawing.Size(2, 2)));
        }

        [Fact]
        public void LicenceCheck()
        {
            MilKernel.Initial();
            try
            {
                Assert.False(MilKernel.ExamLicense());
            }
            finally
            {
                // Release sits in finally so a failed assertion still ends the application.
                MilKernel.Release();
            }
        }
    }
}
