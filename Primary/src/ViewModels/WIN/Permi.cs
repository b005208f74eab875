/*
 * Wraps two fixed permission-key checks for work orders, each returning
 * UserPermition.HasPermition's answer for its key.
 */
using Core.Proxy;
using Primary.Utils;

namespace Primary.ViewModels.WIN
{
    /// <summary>
    /// 工单权限判断
    /// </summary>
    public static class Permi
    {
        /// <summary>
        /// 工单发送权限
        /// </summary>
        /// <returns></returns>
        public static bool IsHasQ_WorkOrder()
        {
            // True only when the current user holds the "Q_WorkOrder" key.
            if (UserPermition.HasPermition("Q_WorkOrder"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

       /// <summary>
       /// 工单权限
       /// </summary>
       /// <returns></returns>
        public static bool IsHasR_WorkOrder()
        {
            // Same check with the "R_WorkOrder" key.
            if (UserPermition.HasPermition("R_WorkOrder"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    

    }
}
