/*
 * Tracking configuration record whose constructor fills every property at once, while the
 * properties stay settable afterwards.
 */
namespace LineSetting.Models
{
    /// <summary>
    /// 轨迹配置
    /// </summary>
    public class OrderTrack
    {
        /// <summary>
        /// The only constructor, so callers must pass all five values, with null allowed for Id and
        /// TrackingStatus.
        /// </summary>
        public OrderTrack(int? id, string code, string name, string alias, int? trackingStatus)
        {
            Id = id;
            Code = code;
            Name = name;
            Alias = alias;
            TrackingStatus = trackingStatus;
        }

        public int? Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string Alias { get; set; }

        public int? TrackingStatus { get; set; }
    }
}
