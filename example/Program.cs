using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Matrox.MatroxImagingLibrary;
using mjMILUtility;

namespace MilExample
{
    /// <summary>
    /// 範例程式: 讀入影像檔, 以 MilBuffer / MilBlob 處理後寫出灰階影像
    /// </summary>
    public static class Program
    {
        #region -- 進入點 --
        /// <summary>
        /// 範例進入點
        /// </summary>
        /// <param name="args"> 輸入影像檔路徑, 輸出 PNG 路徑 </param>
        /// <returns> 0 = 成功 </returns>
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: mono MilExample.exe <input image> <output.png>");
                return 2;
            }

            MilKernel.Initial();
            Console.WriteLine("license: " + MilKernel.ExamLicense());
            try
            {
                return Run(args[0], args[1]);
            }
            finally
            {
                MilKernel.Release();
            }
        }
        #endregion

        #region -- 範例流程 --
        /// <summary>
        /// 載入影像, 印出影像資料, Blob 數與 ROI 位移, 寫出灰階影像
        /// </summary>
        /// <param name="input_file"> 輸入影像檔 </param>
        /// <param name="output_file"> 輸出 PNG </param>
        /// <returns> 0 = 成功, 1 = 找不到輸入影像檔 </returns>
        private static int Run(string input_file, string output_file)
        {
            Size fileSize = MilBuffer.GetImageFileSize(input_file);
            if (fileSize.IsEmpty)
            {
                Console.Error.WriteLine("missing image file: " + input_file);
                return 1;
            }
            Console.WriteLine("file: {0} x {1}", fileSize.Width, fileSize.Height);

            MIL_ID colorImg, grayImg;
            using (Bitmap source = new Bitmap(input_file))
            using (Bitmap color = source.Clone(new Rectangle(Point.Empty, source.Size), PixelFormat.Format24bppRgb))
            using (Bitmap gray = ToGrayBitmap(color))
            {
                colorImg = MilBuffer.AllocImage24FromeBitmap(color);
                grayImg = MilBuffer.AllocImage8FromeBitmap(gray);
            }
            PrintImageData("color", colorImg);
            PrintImageData("gray", grayImg);

            // Blobs are the groups of nonzero pixels of the binary clone.
            MIL_ID binaryImg = MilBuffer.CloneImage1(grayImg);
            MIL_ID blobResult = MIL.M_NULL;
            MIL.MblobAllocResult(MIL.M_DEFAULT, ref blobResult);
            MIL.MblobCalculate(binaryImg, blobResult);
            Console.WriteLine("blobs: " + MilBlob.GetBlobCount(blobResult));
            MIL.MblobFree(blobResult);

            Size size = MilBuffer.GetImageSize(grayImg);
            MIL_ID roiImg = MilBuffer.AttachROI(grayImg, new Rectangle(size.Width / 4, size.Height / 4, size.Width / 2, size.Height / 2));
            Console.WriteLine("roi offset: " + MilBuffer.GetParentOffset(roiImg));
            MilBuffer.MoveROI(roiImg, new Rectangle(size.Width / 2, size.Height / 2, size.Width / 2, size.Height / 2));
            Console.WriteLine("roi moved to: " + MilBuffer.GetParentOffset(roiImg));

            // The bitmap wraps the buffer's memory, so it is saved and disposed before the free.
            using (Bitmap output = MilBuffer.ToManagedBitmap(grayImg, PixelFormat.Format8bppIndexed))
                output.Save(output_file, ImageFormat.Png);
            Console.WriteLine("written: " + output_file);

            MilBuffer.Free(ref roiImg);
            MilBuffer.Free(ref binaryImg);
            MilBuffer.Free(ref grayImg);
            MilBuffer.Free(ref colorImg);
            return 0;
        }

        /// <summary>
        /// 印出影像資料
        /// </summary>
        /// <param name="name"> 影像名稱 </param>
        /// <param name="mil_img"> MIL 影像 </param>
        private static void PrintImageData(string name, MIL_ID mil_img)
        {
            MilImageData data = new MilImageData(mil_img);
            Console.WriteLine("{0}: {1} x {2}, bands {3}, depth {4}, pitch {5}", name, data.Width, data.Height, data.Band, data.BandBit, data.Stride);
        }

        /// <summary>
        /// 24bpp Bitmap 轉 8bpp 灰階 Bitmap
        /// </summary>
        /// <param name="color"> 24bpp Bitmap </param>
        /// <returns> 8bpp Bitmap </returns>
        private static Bitmap ToGrayBitmap(Bitmap color)
        {
            Rectangle rect = new Rectangle(Point.Empty, color.Size);
            Bitmap gray = new Bitmap(color.Width, color.Height, PixelFormat.Format8bppIndexed);
            BitmapData srcData = color.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            BitmapData dstData = gray.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            byte[] src = new byte[srcData.Stride * rect.Height];
            byte[] dst = new byte[dstData.Stride * rect.Height];
            Marshal.Copy(srcData.Scan0, src, 0, src.Length);

            for (int y = 0; y < rect.Height; y++)
            {
                for (int x = 0; x < rect.Width; x++)
                {
                    // Bytes are blue, green, red.
                    int i = y * srcData.Stride + x * 3;
                    dst[y * dstData.Stride + x] = (byte)((src[i] * 114 + src[i + 1] * 587 + src[i + 2] * 299) / 1000);
                }
            }

            Marshal.Copy(dst, 0, dstData.Scan0, dst.Length);
            color.UnlockBits(srcData);
            gray.UnlockBits(dstData);
            return gray;
        }
        #endregion
    }
}
