using System.Drawing;
using Matrox.MatroxImagingLibrary;

namespace mjMILUtility
{
    /// <summary>
    /// Static helpers over blob results; each method works on a result id that the caller
    /// allocates, fills and frees.
    /// </summary>
    public static class MilBlob
    {

        #region -- 區塊 1: 獲取影像物件個數 --
        /// <summary>
        /// 獲取影像物件個數
        /// </summary>
        /// <param name="mil_blob_results"> Blob 分析結果 </param>
        /// <returns></returns>
        public static int GetBlobCount(MIL_ID mil_blob_results)
        {
            MIL_INT resultCnt = 0;
            MIL.MblobGetNumber(mil_blob_results, ref resultCnt);

            return (int)resultCnt;
        }
        #endregion -- 區塊 1: 獲取影像物件個數 --

        #region -- 區塊 2: 區分每個 Blob 的外型座標陣列 --

        /// <summary>
        /// 區分每個 Blob 的外型座標陣列
        /// </summary>
        /// <param name="ary_x"> 外型的 x 座標陣列 </param>
        /// <param name="ary_y"> 外型的 y 座標陣列 </param>
        /// <param name="ary_id"> 物件 Id </param>
        /// <returns></returns>
        public static Point[][] BlobSpliteChainCodes(double[] ary_x, double[] ary_y, double[] ary_id)
        {
            // Result length is the last id rounded, so ids must be sorted ascending, start at 1
            // and leave no gaps; an empty id array throws here. Example: ids 1,1,2,2,2 give two
            // arrays of 2 and 3 points.
            Point[][] chainCodeResult = new Point[(int)(ary_id[ary_id.Length - 1] + 0.5)][];


            int nowId = 1;
            int idStartIdx = 0;
            int idEndIdx = 0;

            for (int i = 0; i < ary_id.Length; i++)
            {
                // Ids arrive as doubles, so adding 0.5 before truncating rounds them; 1.9999
                // becomes 2.
                if (nowId != (int)(ary_id[i] + 0.5))
                {
                    // The element that changed the id is examined again for the next run, so a
                    // last run of one element is closed too.
                    idEndIdx = --i;
                }
                else
                {
                    // A run is closed when the id changes or the last element is reached, so the
                    // final id is emitted without a sentinel.
                    if (i != ary_id.Length - 1)
                        continue;

                    idEndIdx = i;
                }

                Point[] chainCodeRef = new Point[idEndIdx - idStartIdx + 1];

                for (int j = idStartIdx, k = 0; j <= idEndIdx; j++, k++)
                {
                    // Coordinates are truncated toward zero, not rounded, so 3.7 becomes 3.
                    chainCodeRef[k] = new Point((int)ary_x[j], (int)ary_y[j]);
                }

                chainCodeResult[nowId - 1] = chainCodeRef;

                // The next run starts just after this one; the element that changed the id belongs
                // to it.
                idStartIdx = idEndIdx + 1;
                nowId++;
            }

            return chainCodeResult;
        }

        /// <summary>
        /// 區分每個 Blob 的外型座標陣列
        /// </summary>
        /// <param name="ary_x"> 外型的 x 座標陣列 </param>
        /// <param name="ary_y"> 外型的 y 座標陣列 </param>
        /// <param name="ary_id"> 物件 Id </param>
        /// <returns></returns>
        public static PointF[][] BlobSpliteChainCodesF(double[] ary_x, double[] ary_y, double[] ary_id)
        {
            // Same grouping rules as the Point version: sorted ids starting at 1, no gaps,
            // non-empty input.
            PointF[][] chainCodeResult = new PointF[(int)(ary_id[ary_id.Length - 1] + 0.5)][];

            int nowId = 1;
            int idStartIdx = 0;
            int idEndIdx = 0;

            for (int i = 0; i < ary_id.Length; i++)
            {
                if (nowId != (int)(ary_id[i] + 0.5))
                {
                    idEndIdx = --i;
                }
                else
                {
                    if (i != ary_id.Length - 1)
                        continue;

                    idEndIdx = i;
                }

                PointF[] chainCodeRef = new PointF[idEndIdx - idStartIdx + 1];

                for (int j = idStartIdx, k = 0; j <= idEndIdx; j++, k++)
                {
                    // Float keeps subpixel positions that the integer version drops.
                    chainCodeRef[k] = new PointF((float)ary_x[j], (float)ary_y[j]);
                }

                chainCodeResult[nowId - 1] = chainCodeRef;

                idStartIdx = idEndIdx + 1;
                nowId++;
            }

            return chainCodeResult;
        }
        #endregion -- 區塊 2: 區分每個 Blob 的外型座標陣列 --
    }
}
