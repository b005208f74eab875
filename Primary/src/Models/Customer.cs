/*
 * Plain data record for one client, deriving from Selectable; Id and CreateDate are nullable, so
 * either may be absent when read.
 */
using System;

namespace Primary.Models
{
    /// <summary>
    /// A client of DynamicDataProvider.Client.
    /// </summary>
    public class Customer : Selectable
    {
        public int? Id { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public string MobilePhone { get; set; }

        public string ManagerName { get; set; }

        public DateTime? CreateDate { get; set; }
    }
}
