using System;
using System.Drawing;
using Matrox.MatroxImagingLibrary;

namespace mjMILUtility
{
    /// <summary>
    /// MIL 影像資料
    /// </summary>
    public class MilImageData
    {
        #region -- 類別屬性 --
        /// <summary>
        /// MIL 影像
        /// </summary>
        public MIL_ID MILImage = MIL.M_NULL;
        /// <summary>
        /// 影像資料起始位址
        /// </summary>
        public IntPtr Scan0;
        /// <summary>
        /// 影像大小
        /// </summary>
        public Size Size;
        /// <summary>
        /// 影像寬度
        /// </summary>
        public int Width
        {
            // Derived from Size so width, height and size cannot disagree.
            get { return this.Size.Width; }
        }
        /// <summary>
        /// 影像高度
        /// </summary>
        public int Height
        {
            get { return this.Size.Height; }
        }
        /// <summary>
        /// 影像的行緩衝位元組大小
        /// </summary>
        public int Stride;
        /// <summary>
        /// Ancestor影像的bit偏移數
        /// </summary>
        public int OffsetBit;
        /// <summary>
        /// 影像通道數
        /// </summary>
        public int Band;
        /// <summary>
        /// 影像深度
        /// </summary>
        public int BandBit;
        #endregion

        #region -- 類別建構方法 --
        /// <summary>
        /// MIL 影像資料
        /// </summary>
        /// <param name="mil_img"> MIL 影像 </param>
        public MilImageData(MIL_ID mil_img)
        {
            // The id is stored even when null; Update then leaves all other fields at their
            // defaults.
            this.MILImage = mil_img;

            // This is a snapshot; if the buffer is freed or a child is moved, Scan0 and Size go
            // stale until Update is called again.
            this.Update(mil_img);
        }
        #endregion

        #region -- 類別動作方法 --
        /// <summary>
        /// 更新影像資料
        /// </summary>
        /// <param name="mil_img"> MIL 影像 </param>
        public void Update(MIL_ID mil_img)
        {
            // On a null id the earlier values are kept, not reset.
            if (mil_img != MIL.M_NULL)
            {
                this.MILImage = mil_img;
                this.Scan0 = MilBuffer.GetImageIntPtr(mil_img);
                this.Stride = MilBuffer.GetImagePitch(mil_img);
                // Nonzero for a binary child that starts inside a byte; Scan0 then points at the
                // byte that holds the first pixel.
                this.OffsetBit = MilBuffer.GetImageAncestorOffsetBit(mil_img);
                this.Size = MilBuffer.GetImageSize(mil_img);
                this.Band = MilBuffer.GetImageBand(mil_img);
                this.BandBit = MilBuffer.GetImageDepth(mil_img);
            }
        }
        #endregion
    }
}
