namespace Primary.Models
{
    /// <summary>
    /// A warehouse (t_warehouse) as the order windows list it for a destination country.
    /// </summary>
    public class Warehouse : Selectable
    {
        public long? Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string Country { get; set; }

        public string State { get; set; }

        public string City { get; set; }

        public string Address { get; set; }

        public string ZipCode { get; set; }

        public string Memo { get; set; }

        public string ContactPerson { get; set; }

        public string ContactPhone { get; set; }

        public int? Status { get; set; }
    }
}
