/*
 * Plain data record with no change notification; only Id is nullable, so CreateDate and ModifyDate
 * default to DateTime.MinValue when unset.
 */
using System;

namespace LineSetting.Models
{
    /// <summary>
    /// 分拣规则
    /// </summary>
    public class SortingRule
    {
        public int? Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Rule { get; set; }

        public string CreateUser { get; set; }

        public DateTime CreateDate { get; set; }

        public string ModifyUser { get; set; }

        public DateTime ModifyDate { get; set; }
    }
}
