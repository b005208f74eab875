/*
 * Checks whether aPermitionCode equals one of the comma-separated codes in
 * Environmental.Permission. The comparison is exact and case-sensitive with no trimming, so with
 * "a, b" the code "b" is not found, because that piece is " b". A null Permission makes
 * Regex.Split throw.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace Core.Proxy
{
    /// <summary> 用户权限检查 </summary>
    public class UserPermition
    {
        /// <summary> 检查是否具有相关权限 </summary>
        public static bool HasPermition(string aPermitionCode)
        {
            var permitions = Regex.Split(
                Environmental.Permission,
                ",",
                RegexOptions.IgnoreCase).ToList();
            foreach (var permition in permitions)
            {
                if (aPermitionCode.Equals(permition))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
