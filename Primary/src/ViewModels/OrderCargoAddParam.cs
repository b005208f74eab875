/*
 * Carries one cargo item as public fields with no logic; nullable numbers stay null when unset
 * rather than zero, and OrderUpdateParam lists these.
 */
namespace Primary.ViewModels
{
    public class OrderCargoAddParam
    {
        public int? orderId;
        public string name;
        public string alias;
        public string hsCode;
        public string sku;
        public decimal? declareValue;
        public decimal? weight;
        public int? quantity;
        public string url;
        public string memo;
        public string unit;
        public string attribute;
    }
}
