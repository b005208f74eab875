/*
 * Carries one record's fields as settable properties with no logic; the amounts are nullable
 * decimals and the date is kept as a string.
 */
namespace BRIVABEX.Models
{
    public class History
    {
        public string id { get; set; }
        public string accountId { get; set; }
        public decimal? amount { get; set; }
        public decimal? beforeAmount { get; set; }
        public decimal? afterAmount { get; set; }
        public string SystemCode { get; set; }
        public string transactionType { get; set; }
        public string createUser { get; set; }
        public string createDate { get; set; }
        public string memo { get; set; }
        public string referenceNo { get; set; }
        public decimal? SystemAccount { get; set; }
    }
}
