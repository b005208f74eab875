namespace Primary.Models
{
    /// <summary>
    /// A currency and its exchange rate of DynamicDataProvider.Currency.
    /// </summary>
    public class Currency
    {
        public string Name { get; set; }

        public decimal? ExchangeRate { get; set; }
    }
}
