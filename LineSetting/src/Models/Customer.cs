/*
 * Plain data record for a customer, with a nullable Id, contact fields and the manager's name.
 */
using System;

namespace LineSetting.Models
{
    /// <summary>
    /// 客户
    /// </summary>
    public class Customer
    {
        public int? Id { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public string MobilePhone { get; set; }

        public string ManagerName { get; set; }

        /// <summary>
        /// Non-nullable, so it is DateTime.MinValue when never set.
        /// </summary>
        public DateTime CreateDate { get; set; }
    }
}
