using System.Data;

namespace RPT.Data
{
    /// <summary>
    /// 动态数据提供类
    /// </summary>
    public class DynamicDataProvider
    {
        /// <summary>
        /// 角色: loaded afresh on each read, with an IsSelected column that starts false.
        /// </summary>
        public DataTable Role
        {
            get { return DataCache.LoadRole(); }
        }
    }
}
