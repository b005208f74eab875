using System;

namespace SYS.Models
{
    /// <summary>
    /// A row of t_client as DynamicDataProvider lists it.
    /// </summary>
    public class Customer
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string MobilePhone { get; set; }
        public string ManagerName { get; set; }
        public DateTime CreateDate { get; set; }
    }
}
