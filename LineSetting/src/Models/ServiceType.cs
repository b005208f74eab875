/*
 * Plain data record with no change notification; Id may be null, while Status is not nullable and
 * defaults to 0.
 */
using System;

namespace LineSetting.Models
{
    /// <summary>
    /// 服务方式
    /// </summary>
    public class ServiceType
    {
        public int? Id { get; set; }

        public string Name { get; set; }

        public string CreateUser { get; set; }

        public DateTime CreateDate { get; set; }

        public string ModifyUser { get; set; }

        /// <summary>
        /// Unlike CreateDate, ModifyDate is held as text, so it is carried in whatever format it
        /// arrives.
        /// </summary>
        public string ModifyDate { get; set; }

        public short Status { get; set; }

        public string Memo { get; set; }

        public string ApiCode { get; set; }
    }
}
