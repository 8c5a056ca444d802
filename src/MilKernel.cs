using Matrox.MatroxImagingLibrary;

namespace mjMILUtility
{
    /// <summary>
    /// MIL 系統檔
    /// </summary>
    public static class MilKernel
    {
        #region -- MIL 應用系統 --
        /// <summary>
        /// One application and one system per process; Initial must run before any buffer is
        /// allocated on the default system.
        /// </summary>
        public static MIL_ID MilAPP = MIL.M_NULL;
        public static MIL_ID MilSYS = MIL.M_NULL;
        /// <summary>
        /// 配置與初始化
        /// </summary> 
        public static void Initial()
        {
            //[建立系統] MIL 的應用程式資訊
            //MilAPP = MIL.M_NULL: 以 MapAlloc 建立新的應用程式資訊。
            MIL.MappAlloc(MIL.M_NULL, MIL.M_DEFAULT, ref MilAPP);

            //(1) 隨系統產生所需預期之總記憶體
            MIL.MappControl(MIL.M_DEFAULT, MIL.M_ERROR, MIL.M_PRINT_ENABLE);
            // A second error setting is applied after print-enable.
            MIL.MappControl(MIL.M_DEFAULT, MIL.M_ERROR, 11);
            // A multiprocessing control with a constant value is passed to the default
            // application.
            MIL.MappControlMp(MIL.M_DEFAULT, 15128L, MIL.M_DEFAULT, -9999, (ulong[])null);
            //(2) 系統建置--------------------------------------------------------------
            MIL.MsysAlloc(MIL.M_DEFAULT, "M_DEFAULT", MIL.M_DEFAULT, MIL.M_DEFAULT, ref MilSYS);
        }
        /// <summary>
        /// 釋放流程
        /// </summary> 
        public static void Release()
        {
            // Release frees the system before the application, since the system depends on it;
            // both ids are then reset so Release can run again.
            if (MilSYS != MIL.M_NULL)
                MIL.MsysFree(MilSYS);
            if (MilAPP != MIL.M_NULL)
                MIL.MappFree(MilAPP);

            MilSYS = MIL.M_NULL;
            MilAPP = MIL.M_NULL;

        }
        /// <summary>
        /// 檢驗MIL版權
        /// </summary>
        /// <returns> false = 無授權 </returns>         
        public static bool ExamLicense()
        {
            //檢驗MIL版權
            MIL_INT value = 0;
            // Reads a bit mask from MilAPP, so Initial must have been called before.
            MIL.MappInquire(MilAPP, 17002L, ref value);
            {
                int License = (int)value;
                // All four bits must be set; any one missing returns false.
                if ((License & 4) == 0)
                    return false;

                if ((License & 512) == 0)
                    return false;

                if ((License & 16) == 0)
                    return false;

                if ((License & 32) == 0)
                    return false;
            }

            return true;
        }
        #endregion -- MIL 應用系統 --
    }
}
