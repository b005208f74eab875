namespace Primary.Models
{
    /// <summary>
    /// A product channel as the order windows list it: its id, code, name and delivery type.
    /// </summary>
    public class ProductModel : Selectable
    {
        public int? Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public int? DeliveryType { get; set; }
    }
}
