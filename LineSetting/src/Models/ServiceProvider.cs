/*
 * Plain data record with settable properties and no change notification; Id and Status are
 * nullable, so either may be left null.
 */
namespace LineSetting.Models
{
    /// <summary>
    /// 服务商
    /// </summary>
    public class ServiceProvider
    {
        public int? Id { get; set; }

        public string Name { get; set; }

        public string Address { get; set; }

        public string Contact { get; set; }

        public string Phone { get; set; }

        public string Account { get; set; }

        public short? Status { get; set; }

        public string Memo { get; set; }
    }
}
