/*
 * Plain settable properties of one service provider: name, contact details, account, a status and
 * a memo.
 */
namespace Primary.Models
{
    /// <summary>
    /// A service provider of DynamicDataProvider.ServiceProvider.
    /// </summary>
    public class ServiceProvider : Selectable
    {
        public int? Id { get; set; }

        public string Name { get; set; }

        public string Address { get; set; }

        public string Contact { get; set; }

        public string Phone { get; set; }

        public string Account { get; set; }

        /// <summary>
        /// Status is nullable, so a provider may carry none.
        /// </summary>
        public short? Status { get; set; }

        public string Memo { get; set; }
    }
}
