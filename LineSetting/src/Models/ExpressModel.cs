/*
 * Plain data record for a line channel: nullable Id, code, name and nullable integer status.
 */
namespace LineSetting.Models
{
    /// <summary>
    /// 线路渠道
    /// </summary>
    public class ExpressModel
    {
        public int? Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public int? Status { get; set; }
    }
}
