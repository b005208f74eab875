/*
 * Holds process-wide static session data: DataRequest sends Account and Password as its key and
 * secret headers, and UserPermition splits Permission on commas. Global shares one ScanWeight list
 * in the same static way.
 */
namespace Core.Proxy
{
    /// <summary>
    /// 运行环境
    /// </summary>
    public class Environmental
    {
        public static string Account { get; set; }
        public static string Password { get; set; }
        public static string Name { get; set; }
        public static string Permission { get; set; }
        public static string OrganizationName { get; set; }
        public static string OrganizationId { get; set; }
        public static string Role { get; set; }
        public static string Phone { get; set; }
        public static string Email { get; set; }
        public static string Id { get; set; }
        /// <summary>
        /// This is the only property with a default; the others stay null until assigned.
        /// </summary>
        public static string ScanWeightName { get; set; } = "电子秤";
    }

    /// <summary>
    /// 全局用的对象
    /// </summary>
    public class Global
    {
        public static System.Collections.Generic.List<ScanWeight> ScanWeightData { get; set; }
    }
}
