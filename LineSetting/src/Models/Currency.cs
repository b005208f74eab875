/*
 * Holds a currency name with an optional, nullable exchange rate.
 */
namespace LineSetting.Models
{
    /// <summary>
    /// 币种
    /// </summary>
    public class Currency
    {
        public string Name { get; set; }

        public decimal? ExchangeRate { get; set; }
    }
}
