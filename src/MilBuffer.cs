using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Matrox.MatroxImagingLibrary;

namespace mjMILUtility
{
    /// <summary>
    /// Static wrappers that allocate and inspect MIL buffers; every id returned by an Alloc or
    /// Clone method belongs to the caller and must be released with Free.
    /// </summary>
    public static class MilBuffer
    {
        #region -- 區塊 1:  Image --

        #region -- Binary image (MIL_INT8) --
        /// <summary>
        /// 產生 Image buffer
        /// </summary>
        /// <param name="width"> 影像寬度 </param>
        /// <param name="height"> 影像高度 </param>
        /// <param name="proc"> 影像處理功能開關 </param>
        /// <param name="clean_buffer"> 影像緩衝區清除功能開關 </param>
        /// <param name="clean_value"> 影像緩衝區清除時使用的值 </param>
        /// <returns> 回傳 Image buffer 的識別碼 </returns>
        public static MIL_ID AllocImage1(int width, int height, bool proc, bool clean_buffer, int clean_value)
        {
            // M_PROC is added only on request; buffers without it cannot be used as processing
            // sources or destinations.
            long attribute = MIL.M_IMAGE;

            if (proc)
                attribute += MIL.M_PROC;

            MIL_ID monoImage = MIL.M_NULL;
            // Depth 1 gives a packed binary buffer on the default host system.
            MIL.MbufAlloc2d(MIL.M_DEFAULT_HOST, width, height, 1, attribute, ref monoImage);

            if (clean_buffer)
                MIL.MbufClear(monoImage, clean_value);

            return monoImage;
        }
        /// <summary>
        /// 產生 Image buffer
        /// </summary>
        /// <param name="size"> 影像尺寸 </param>
        /// <param name="proc"> 影像處理功能開關 </param>
        /// <param name="clean_buffer"> 影像緩衝區清除功能開關 </param>
        /// <param name="clean_value"> 影像緩衝區清除時使用的值 </param>
        /// <returns> 回傳 Image buffer 的識別碼 </returns>
        public static MIL_ID AllocImage1(Size size, bool proc, bool clean_buffer, int clean_value)
        {
            return MilBuffer.AllocImage1(size.Width, size.Height, proc, clean_buffer, clean_value);
        }
        /// <summary>
        /// 產生 Image buffer
        /// </summary>
        /// <param name="size"> 影像尺寸 </param>
        /// <param name="proc"> 影像處理功能開關 </param>
        /// <param name="clean_buffer"> 影像緩衝區清除功能開關 </param>
        /// <returns> 回傳 Image buffer 的識別碼 </returns>
        public static MIL_ID AllocImage1(Size size, bool proc, bool clean_buffer)
        {
            return MilBuffer.AllocImage1(size.Width, size.Height, proc, clean_buffer, 0);
        }
        /// <summary>
        /// 產生 Image buffer
        /// </summary>
        /// <param name="size"> 影像尺寸 </param>
        /// <param name="proc"> 影像處理功能開關 </param>
        /// <returns> 回傳 Image buffer 的識別碼 </returns>
        public static MIL_ID AllocImage1(Size size, bool proc)
        {
            return MilBuffer.AllocImage1(size.Width, size.Height, proc, true, 0);
        }
        /// <summary>
        /// 產生 Image buffer
        /// </summary>
        /// <param name="size"> 影像尺寸 </param>
        /// <returns> 回傳 Image buffer 的識別碼 </returns>
        public static MIL_ID AllocImage1(Size size)
        {
            return MilBuffer.AllocImage1(size.Width, size.Height, true, true, 0);
        }
        /// <summary>
        /// 複製影像
        /// </summary>
        /// <param name="src_img"> 來源影像 Buffer </param>
        /// <returns></returns>
        public static MIL_ID CloneImage1(MIL_ID src_img)
        {
            //1. 取得原始影像大小
            Size imgSizeRef = MilBuffer.GetImageSize(src_img);

            //2. Alloc 1 bit buffer
            MIL_ID allocBuf = MIL.M_NULL;
            // Unlike the other allocators this one uses M_DEFAULT as the system, and it always
            // adds M_PROC whatever the source had.
            MIL.MbufAlloc2d(MIL.M_DEFAULT, imgSizeRef.Width, imgSizeRef.Height, 1, MIL.M_IMAGE + MIL.M_PROC, ref allocBuf);

            //3. Copy data
            MIL.MbufCopy(src_img, allocBuf);

            return allocBuf;
        }
        #endregion -- Binary image (MIL_INT8) --

        #region -- Gray image (MIL_INT8) --
        /// <summary>
        /// 產生 Image buffer
        /// </summary>
        /// <param name="width"> 影像寬度 </param>
        /// <param name="height"> 影像高度 </param>
        /// <param name="proc"> 影像處理功能開關 </param>
        /// <param name="clean_buffer"> 影像緩衝區清除功能開關 </param>
        /// <param name="clean_value"> 影像緩衝區清除時使用的值 </param>
        /// <returns> 回傳 Image buffer 的識別碼 </returns>
        public static MIL_ID AllocImage8(int width, int height, bool proc, bool clean_buffer, int clean_value)
        {
            long attribute = MIL.M_IMAGE;

            if (proc)
                attribute += MIL.M_PROC;

            MIL_ID monoImage = MIL.M_NULL;
            MIL.MbufAlloc2d(MIL.M_DEFAULT_HOST, width, height, 8, attribute, ref monoImage);

            if (clean_buffer)
                MIL.MbufClear(monoImage, clean_value);

            return monoImage;
        }
        /// <summary>
        /// 產生 Image buffer
        /// </summary>
        /// <param name="size"> 影像尺寸 </param>
        /// <param name="proc"> 影像處理功能開關 </param>
        /// <param name="clean_buffer"> 影像緩衝區清除功能開關 </param>
        /// <param name="clean_value"> 影像緩衝區清除時使用的值 </param>
        /// <returns> 回傳 Image buffer 的識別碼 </returns>
        public static MIL_ID AllocImage8(Size size, bool proc, bool clean_buffer, int clean_value)
        {
            return MilBuffer.AllocImage8(size.Width, size.Height, proc, clean_buffer, clean_value);
        }
        /// <summary>
        /// 產生 Image buffer
        /// </summary>
        /// <param name="size"> 影像尺寸 </param>
        /// <param name="proc"> 影像處理功能開關 </param>
        /// <param name="clean_buffer"> 影像緩衝區清除功能開關 </param>
        /// <returns> 回傳 Image buffer 的識別碼 </returns>
        public static MIL_ID AllocImage8(Size size, bool proc, bool clean_buffer)
        {
            return MilBuffer.AllocImage8(size.Width, size.Height, proc, clean_buffer, 0);
        }
        /// <summary>
        /// 產生 Image buffer
        /// </summary>
        /// <param name="size"> 影像尺寸 </param>
        /// <param name="proc"> 影像處理功能開關 </param>
        /// <returns> 回傳 Image buffer 的識別碼 </returns>
        public static MIL_ID AllocImage8(Size size, bool proc)
        {
            return MilBuffer.AllocImage8(size.Width, size.Height, proc, true, 0);
        }
        /// <summary>
        /// 產生 Image buffer
        /// </summary>
        /// <param name="size"> 影像尺寸 </param>
        /// <returns> 回傳 Image buffer 的識別碼 </returns>
        public static MIL_ID AllocImage8(Size size)
        {
            return MilBuffer.AllocImage8(size.Width, size.Height, true, true, 0);
        }
        /// <summary>
        /// 產生 Image buffer
        /// </summary>
        /// <param name="width"> 影像寬度 </param>
        /// <param name="height"> 影像高度 </param>
        /// <param name="proc"> 影像處理功能開關 </param>
        /// <param name="clean_buffer"> 影像緩衝區清除功能開關 </param>
        /// <param name="clean_value"> 影像緩衝區清除時使用的值 </param>
        /// <returns> 回傳 16Bit Image buffer 的識別碼 </returns>
        public static MIL_ID AllocImage16(int width, int height, bool proc, bool clean_buffer, int clean_value)
        {
            long attribute = MIL.M_IMAGE;

            if (proc)
                attribute += MIL.M_PROC;

            MIL_ID monoImage = MIL.M_NULL;
            MIL.MbufAlloc2d(MIL.M_DEFAULT_HOST, width, height, 16, attribute, ref monoImage);

            if (clean_buffer)
                MIL.MbufClear(monoImage, clean_value);

            return monoImage;
        }
        /// <summary>
        /// 產生 Image buffer
        /// </summary>
        /// <param name="size"> 影像尺寸 </param>
        /// <returns> 回傳 16Bit Image buffer 的識別碼 </returns>
        public static MIL_ID AllocImage16(Size size)
        {
            return MilBuffer.AllocImage16(size.Width, size.Height, true, true, 0);
        }
        /// <summary>
        /// 複製影像
        /// </summary>
        /// <param name="src_img"> 來源影像 Buffer </param>
        /// <returns></returns>
        public static MIL_ID CloneImage8(MIL_ID src_img)
        {
            //1. 取得原始影像大小
            Size imgSizeRef = MilBuffer.GetImageSize(src_img);

            //2. Alloc 8 bits buffer
            MIL_ID allocBuf = MIL.M_NULL;
            // The clone is always 8-bit with M_PROC, so MbufCopy converts a source of any depth to
            // 8 bits.
            MIL.MbufAlloc2d(MIL.M_DEFAULT_HOST, imgSizeRef.Width, imgSizeRef.Height, 8, MIL.M_IMAGE + MIL.M_PROC, ref allocBuf);

            //3. Copy data
            MIL.MbufCopy(src_img, allocBuf);

            return allocBuf;
        }

        #region -- Help --
        /// <summary>
        /// Bitmap 轉 Image 1 會有Bit 反轉 所以函式
        /// </summary>
        /// <param name="bData"></param>
        /// <returns></returns>
        public static byte BitReverse(byte bData)
        {
            byte[] bMask = { 0x00, 0x08, 0x04, 0x0c, 0x02, 0x0a, 0x06, 0x0e, 0x01, 0x09, 0x05, 0x0d, 0x03, 0x0b, 0x07, 0x0f };
            // Reverses the bit order of a byte by swapping nibbles through a 16-entry reverse
            // table. Example: 0x01 becomes 0x80, 0xC0 becomes 0x03.
            return (byte)((bMask[(bData & 0x0f)] << 4) + bMask[(bData & 0xf0) >> 4]);
        }
        #endregion
        /// <summary>
        /// 從 Bitmap 產生 Image Buffer (Binary)
        /// </summary>
        /// <param name="bitmap"> Bitmap </param>
        /// <returns> 回傳 Image buffer 的識別碼 </returns>
        public static MIL_ID AllocImage1FromeBitmap(Bitmap bitmap)
        {
            //1. Clone Bitmap 的 Scan0
            int width = bitmap.Width;
            int height = bitmap.Height;
            // The pixel format is passed through unchanged; this path assumes a 1bpp bitmap so
            // that a depth-1 buffer matches its memory.
            BitmapData srcBmpData = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, bitmap.PixelFormat);

            MIL_ID srcMilImg = MIL.M_NULL;

            // MbufCreate2d wraps the bitmap memory without copying, so the bitmap pixels
            // themselves are changed below. The pitch is the bitmap stride in pixels.
            MIL.MbufCreate2d(MIL.M_DEFAULT_HOST, width, height, 1L, MIL.M_IMAGE + MIL.M_PROC, MIL.M_HOST_ADDRESS, srcBmpData.Stride * 8L, (ulong)srcBmpData.Scan0, ref srcMilImg);

            MilImageData milImgData = new MilImageData(srcMilImg);
            // Height times pitch covers every packed byte, padding included, so the whole bitmap
            // area is reversed.
            int DataLens = milImgData.Height * milImgData.Stride;
            unsafe
            {
                byte* wp = (byte*)milImgData.Scan0;
                for (int i = 0; i < DataLens; i++)
                {
                    // Reverses each byte in place; they are reversed back once the clone is made.
                    wp[i] = BitReverse(wp[i]);
                }
            }
            // The clone owns its own memory; only then is the wrapper over the bitmap freed.
            MIL_ID milCloneImg = CloneImage1(srcMilImg);
            unsafe
            {
                byte* wp = (byte*)milImgData.Scan0;
                // Leaves the caller's bitmap as it was.
                for (int i = 0; i < DataLens; i++)
                    wp[i] = BitReverse(wp[i]);
            }
            MIL.MbufFree(srcMilImg);
            bitmap.UnlockBits(srcBmpData);
            return milCloneImg;
        }
        /// <summary>
        /// 從 Bitmap 產生 Image Buffer (Gray)
        /// </summary>
        /// <param name="bitmap"> Bitmap </param>
        /// <returns> 回傳 Image buffer 的識別碼 </returns>
        public static MIL_ID AllocImage8FromeBitmap(Bitmap bitmap)
        {
            //1. Clone Bitmap 的 Scan0
            int width = bitmap.Width;
            int height = bitmap.Height;
            BitmapData srcBmpData = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, bitmap.PixelFormat);

            MIL_ID srcMilImg = MIL.M_NULL;
            // The bitmap stride is passed as the pitch, so padded rows are read correctly; the
            // format is assumed to be 8bpp.
            MIL.MbufCreate2d(MIL.M_DEFAULT_HOST, width, height, 8, MIL.M_IMAGE + MIL.M_PROC, MIL.M_HOST_ADDRESS, srcBmpData.Stride, (ulong)srcBmpData.Scan0, ref srcMilImg);

            //2. Clone 傳出去的影像
            MIL_ID milCloneImg = CloneImage8(srcMilImg);

            // Freeing the wrapper leaves the bitmap memory untouched; only the clone survives.
            MIL.MbufFree(srcMilImg);
            bitmap.UnlockBits(srcBmpData);

            return milCloneImg;
        }
        /// <summary>
        /// 從 直接讀record 產生 Image Buffer (Gray)
        /// </summary>
        /// <param name="width"> 影像寬度 </param>
        /// <param name="height"> 影像高度 </param>
        /// <param name="pitch"> 影像掃描線寬度 </param>
        /// <param name="img_ptr"> 影像資料起始位址 </param>
        /// <returns> 回傳 Image buffer 的識別碼 </returns>
        public static MIL_ID AllocImage8FromePtr(int width, int height, int pitch, IntPtr img_ptr)
        {
            MIL_ID srcMilImg = new MIL_ID();
            // The caller's memory must stay valid until the clone is made, and pitch must be at
            // least width bytes.
            MIL.MbufCreate2d(MIL.M_DEFAULT_HOST, width, height, 8, MIL.M_IMAGE + MIL.M_PROC, MIL.M_HOST_ADDRESS, pitch, (ulong)img_ptr, ref srcMilImg);

            //2. Clone 傳出去的影像
            MIL_ID milCloneImg = CloneImage8(srcMilImg);

            MIL.MbufFree(srcMilImg);

            return milCloneImg;
        }
        #endregion -- Gray image (MIL_INT8) --

        #region -- Color image (MIL_INT8) --
        /// <summary>
        /// 從 Bitmap 產生 Image Buffer (Color)
        /// </summary>
        /// <param name="bitmap"> Bitmap </param>
        /// <returns> 回傳 Image buffer 的識別碼 </returns>
        public static MIL_ID AllocImage24FromeBitmap(Bitmap bitmap)
        {
            //1. 取得 Bitmap 影像參數
            int width = bitmap.Width;
            int height = bitmap.Height;
            // Rows are read by stride and pixels by a 3-byte step, so the bitmap must be 24bpp;
            // other formats read the wrong bytes.
            BitmapData srcBmpData = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
            // The destination is cleared and has M_PROC through the Size overload.
            MIL_ID dstBufImg = MilBuffer.AllocImage24(bitmap.Size);
            MilImageData milImgData = new MilImageData(dstBufImg);
            int colorChannel= 3;
            //2. 進行影像資料複製
            int milRgbDataSize = 3;
            unsafe
            {
                byte* srcRgbPtr = (byte*)srcBmpData.Scan0;
                byte* dstRgbPtr = (byte*)milImgData.Scan0;

                byte* tmpSrcRgbPtr = (byte*)srcBmpData.Scan0;
                byte* tmpDstRgbPtr = (byte*)milImgData.Scan0;

                for (int Yindex = 0; Yindex < bitmap.Height; Yindex++)
                {
                    // Each row restarts from its stride offset, so row padding in either buffer is
                    // skipped.
                    tmpSrcRgbPtr = srcRgbPtr + Yindex * srcBmpData.Stride;
                    tmpDstRgbPtr = dstRgbPtr + Yindex * milImgData.Stride;

                    for (int Xindex = 0; Xindex < bitmap.Width; Xindex++)
                    {
                        // Bytes are copied in bitmap order (blue, green, red) with no channel
                        // swap.
                        tmpDstRgbPtr[0] = tmpSrcRgbPtr[0];
                        tmpDstRgbPtr[1] = tmpSrcRgbPtr[1];
                        tmpDstRgbPtr[2] = tmpSrcRgbPtr[2];

                        tmpSrcRgbPtr += colorChannel;
                        tmpDstRgbPtr += milRgbDataSize;
                    }
                }
            }
            bitmap.UnlockBits(srcBmpData);

            return dstBufImg;
        }
        /// <summary>
        /// 產生 Image buffer
        /// </summary>
        /// <param name="width"> 影像寬度 </param>
        /// <param name="height"> 影像高度 </param>
        /// <param name="proc"> 影像處理功能開關 </param>
        /// <param name="clean_buffer"> 影像緩衝區清除功能開關 </param>
        /// <param name="clean_value"> 影像緩衝區清除時使用的值 </param>
        /// <returns> 回傳 Image buffer 的識別碼 </returns>
        public static MIL_ID AllocImage24(int width, int height, bool proc, bool clean_buffer, int clean_value)
        {
            // An extra attribute bit is added to the image attribute here.
            long attribute = MIL.M_IMAGE + 131072;

            if (proc)
                attribute += MIL.M_PROC;

            MIL_ID colorImage = MIL.M_NULL;
            // Three bands at 8 bits each on the default host system.
            MIL.MbufAllocColor(MIL.M_DEFAULT_HOST, 3L, width, height, 8L, attribute, ref colorImage);

            if (clean_buffer)
                MIL.MbufClear(colorImage, clean_value);

            return colorImage;
        }
        /// <summary>
        /// 產生 Image buffer
        /// </summary>
        /// <param name="size"> 影像尺寸 </param>
        /// <param name="proc"> 影像處理功能開關 </param>
        /// <param name="clean_buffer"> 影像緩衝區清除功能開關 </param>
        /// <param name="clean_value"> 影像緩衝區清除時使用的值 </param>
        /// <returns> 回傳 Image buffer 的識別碼 </returns>
        public static MIL_ID AllocImage24(Size size, bool proc, bool clean_buffer, int clean_value)
        {
            return MilBuffer.AllocImage24(size.Width, size.Height, proc, clean_buffer, clean_value);
        }
        /// <summary>
        /// 產生 Image buffer
        /// </summary>
        /// <param name="size"> 影像尺寸 </param>
        /// <param name="proc"> 影像處理功能開關 </param>
        /// <returns> 回傳 Image buffer 的識別碼 </returns>
        public static MIL_ID AllocImage24(Size size, bool proc)
        {
            return MilBuffer.AllocImage24(size.Width, size.Height, proc, true, 0);
        }
        /// <summary>
        /// 產生 Image buffer
        /// </summary>
        /// <param name="size"> 影像尺寸 </param>
        /// <param name="proc"> 影像處理功能開關 </param>
        /// <param name="clean_buffer"> 影像緩衝區清除功能開關 </param>
        /// <returns> 回傳 Image buffer 的識別碼 </returns>
        public static MIL_ID AllocImage24(Size size, bool proc, bool clean_buffer)
        {
            return MilBuffer.AllocImage24(size.Width, size.Height, proc, clean_buffer, 0);
        }
        /// <summary>
        /// 產生 Image buffer
        /// </summary>
        /// <param name="size"> 影像尺寸 </param>
        /// <returns> 回傳 Image buffer 的識別碼 </returns>
        public static MIL_ID AllocImage24(Size size)
        {
            return MilBuffer.AllocImage24(size.Width, size.Height, true, true, 0);
        }
        /// <summary>
        /// 複製影像
        /// </summary>
        /// <param name="src_img"> 來源影像 Buffer </param>
        /// <returns></returns>
        public static MIL_ID CloneImage24(MIL_ID src_img)
        {
            //1. 取得原始影像大小
            Size imgSizeRef = MilBuffer.GetImageSize(src_img);

            //2. Alloc 8 bits buffer
            MIL_ID allocBuf = MIL.M_NULL;
            // The clone always gets three 8-bit bands, so MbufCopy converts the source to that
            // layout.
            MIL.MbufAllocColor(MIL.M_DEFAULT_HOST, 3L, imgSizeRef.Width, imgSizeRef.Height, 8, MIL.M_IMAGE + MIL.M_PROC + 262144, ref allocBuf);

            //3. Copy data
            MIL.MbufCopy(src_img, allocBuf);

            return allocBuf;
        }
        #endregion -- Color image (MIL_INT8) --

        #region --  --
        /// <summary>
        /// 釋放影像記憶體
        /// </summary>
        /// <param name="buf_img"> 欲釋放的影像 Buffer </param>
        public static void Free(ref MIL_ID buf_img)
        {
            // Lets Free be called twice or on a never-allocated id; the ref id is reset so it is
            // not freed a second time.
            if (buf_img == MIL.M_NULL)
                return;

            MIL.MbufFree(buf_img);
            buf_img = MIL.M_NULL;
        }
        /// <summary>
        /// 附加 ROI 影像在影像上
        /// </summary>
        /// <param name="src_img"> 來源影像 </param>
        /// <param name="target_roi"> 附加的影像範圍 </param>
        /// <returns></returns>
        public static MIL_ID AttachROI(MIL_ID src_img, Rectangle target_roi)
        {
            // The child shares its parent's memory and must be freed before the parent.
            return MIL.MbufChild2d(src_img, target_roi.X, target_roi.Y, target_roi.Width, target_roi.Height, MIL.M_NULL);
        }
        /// <summary>
        /// 移動 child 影像範圍
        /// </summary>
        /// <param name="child_img"> child 影像 </param>
        /// <param name="target_roi"> 欲移動的影像範圍 </param>
        public static void MoveROI(MIL_ID child_img, Rectangle target_roi)
        {
            // Only the child's window changes; the child keeps the same id.
            MIL.MbufChildMove(child_img, target_roi.X, target_roi.Y, target_roi.Width, target_roi.Height, MIL.M_DEFAULT);
        }
        /// <summary>
        /// 取得原始影像寬度
        /// </summary>
        /// <param name="mil_img"> 影像 buffer 參考 </param>
        /// <returns></returns>
        public static int GetImageWidth(MIL_ID mil_img)
        {
            MIL_INT getWidth = 0;
            MIL.MbufInquire(mil_img, MIL.M_SIZE_X, ref getWidth);

            return (int)getWidth;
        }
        /// <summary>
        /// 取得原始影像高度
        /// </summary>
        /// <param name="mil_img"> 影像 buffer 參考 </param>
        /// <returns></returns>
        public static int GetImageHeight(MIL_ID mil_img)
        {
            MIL_INT getHeight = 0;
            MIL.MbufInquire(mil_img, MIL.M_SIZE_Y, ref getHeight);

            return (int)getHeight;
        }
        /// <summary>
        /// 取得原始影的尺寸
        /// </summary>
        /// <param name="mil_img"> 影像 buffer 參考 </param>
        /// <returns></returns>
        public static Size GetImageSize(MIL_ID mil_img)
        {
            // A null id returns 0x0 instead of calling MbufInquire.
            if (mil_img == MIL.M_NULL)
                return new Size(0, 0);

            //1. 取得原始影像大小
            MIL_INT getWidth = 0;
            MIL_INT getHeight = 0;
            MIL.MbufInquire(mil_img, MIL.M_SIZE_X, ref getWidth);
            MIL.MbufInquire(mil_img, MIL.M_SIZE_Y, ref getHeight);

            return new Size((int)getWidth, (int)getHeight);
        }
        /// <summary>
        /// 取得影像通道數
        /// </summary>
        /// <param name="mil_img"> 影像 buffer 參考 </param>
        /// <returns></returns>
        public static int GetImageBand(MIL_ID mil_img)
        {
            MIL_INT ImageBand = 0;
            MIL.MbufInquire(mil_img, MIL.M_SIZE_BAND, ref ImageBand);

            return (int)ImageBand;
        }
        /// <summary>
        /// 取得影像資料位元深度
        /// 8 (8bit) 
        /// 15 (15bit)
        /// 16 (16bit)
        /// 24 (24bit)
        /// 32 (32bit) {FLOAT/M_INTENSITY}
        /// 64 (64bit)
        /// </summary>
        /// <param name="mil_img"> 影像 buffer 參考 </param>
        /// <returns></returns>
        public static int GetImageDepth(MIL_ID mil_img)
        {
            MIL_INT ImageDepth = 0;
            MIL.MbufInquire(mil_img, MIL.M_SIZE_BIT, ref ImageDepth);

            return (int)ImageDepth;
        }
        /// <summary>
        /// 取得影像掃描線寬度
        /// </summary>
        /// <param name="mil_img"> 影像 buffer 參考 </param>
        /// <returns></returns>
        public static int GetImagePitch(MIL_ID mil_img)
        {
            MIL_INT imagePitch = 0;
            MIL.MbufInquire(mil_img, MIL.M_PITCH_BYTE, ref imagePitch);

            return (int)imagePitch;
        }
        /// <summary>
        /// 取得 child 影像相對於 parent 的 bit 位移量
        /// </summary>
        /// <param name="mil_img"> 影像 buffer 參考 </param>
        /// <returns></returns>
        public static int GetImageAncestorOffsetBit(MIL_ID mil_img)
        {
            MIL_INT Offset_Bit = 0;
            MIL.MbufInquire(mil_img, MIL.M_ANCESTOR_OFFSET_BIT, ref Offset_Bit);

            return (int)Offset_Bit;
        }
        /// <summary>
        /// 取得影片記憶體位址
        /// </summary>
        /// <param name="mil_img"> 影像 buffer 參考 </param>
        /// <returns></returns>
        public static IntPtr GetImageIntPtr(MIL_ID mil_img)
        {
            MIL_INT image_ptr = 0;
            MIL.MbufInquire(mil_img, MIL.M_HOST_ADDRESS, ref image_ptr);

            return (IntPtr)image_ptr;
        }
        /// <summary>
        /// 取得 child ROI 在 parent 影像的相對位移
        /// </summary>
        /// <param name="mil_img"> 影像 buffer 參考 </param>
        /// <returns></returns>
        public static Point GetParentOffset(MIL_ID mil_img)
        {
            MIL_INT Parent_X_Offset = 0, Parent_Y_Offset = 0;
            MIL.MbufInquire(mil_img, MIL.M_PARENT_OFFSET_X, ref Parent_X_Offset);
            MIL.MbufInquire(mil_img, MIL.M_PARENT_OFFSET_Y, ref Parent_Y_Offset);

            return new Point((int)Parent_X_Offset, (int)Parent_Y_Offset);
        }
 
        /// <summary>
        /// 取得影像檔寬高
        /// </summary>
        /// <param name="img_file"> 影像檔路徑 </param>
        /// <returns> 回傳影像檔寬高 </returns>
        public static Size GetImageFileSize(string img_file)
        {
            // A missing file returns 0x0 without asking MIL.
            if (!File.Exists(img_file))
                return new Size(0, 0);

            MIL_INT imgSzx = 0, imgSzy = 0;
            MIL.MbufDiskInquire(img_file, MIL.M_SIZE_X, ref imgSzx);
            MIL.MbufDiskInquire(img_file, MIL.M_SIZE_Y, ref imgSzy);

            return new Size((int)imgSzx, (int)imgSzy);
        }

        /// <summary>
        /// 影像轉換至.NET Bitmap
        /// </summary>
        /// <param name="img"> MIL影像識別碼 </param>
        /// <param name="format"> .Net PixelFormat </param>
        /// <returns></returns>
        public static Bitmap ToManagedBitmap(MIL_ID img, PixelFormat format)
        {
            MIL_INT width = 0;
            MIL_INT height = 0;
            MIL_INT pitch = 0;
            MIL_INT scan0 = 0;

            try
            {
                MIL.MbufInquire(img, MIL.M_SIZE_X, ref width);
                MIL.MbufInquire(img, MIL.M_SIZE_Y, ref height);
                // The host address is null for buffers with no host mapping, and the Bitmap
                // constructor below would then fail.
                MIL.MbufInquire(img, MIL.M_HOST_ADDRESS, ref scan0);
                MIL.MbufInquire(img, MIL.M_PITCH_BYTE, ref pitch);
            }
            catch (MILException)
            {
                // Any MIL inquire failure gives null, not an exception.
                return null;
            }

            //2. 產生 Bitmap
            Bitmap converted;
            try
            {
                // The Bitmap wraps the MIL memory without a copy; the MIL buffer must outlive it
                // and be freed only after it.
                converted = new Bitmap((int)width, (int)height, (int)pitch, format, (IntPtr)scan0);
            }
            catch (Exception)
            {
                return null;
            }

            // An 8bpp indexed bitmap needs a 256-step grey palette, or values show through the
            // default palette.
            if (format == PixelFormat.Format8bppIndexed)
            {
                ColorPalette pltGray = converted.Palette;

                for (int i = 0; i < 256; i++)
                {
                    pltGray.Entries[i] = Color.FromArgb(i, i, i);
                }

                // The palette getter returns a copy, so the edited copy must be assigned back.
                converted.Palette = pltGray;

            }
            return converted;
        }

        #endregion
        #endregion -- 區塊 1: Image --
    }
}
