/*
 * Holds one service-provider bill line: the provider's weight, cost, forecast cost and memo beside
 * the order, client, waybill, transfer and reference numbers, weight, fee, difference fields, a
 * comparison result and a selection flag. Every numeric field is nullable, so an absent value
 * stays null rather than becoming zero.
 */
namespace Primary.ViewModels.FM {
    public class BillData{
        public bool IsSelected { get; set; }
        public int? SERVICEPROVIDER_ID { get; set; }
        public decimal? SERVICEPROVIDER_WEIGHT { get; set; }
        public decimal? SERVICEPROVIDER_COST { get; set; }
        public decimal? ORIGINAL_AMOUNT { get; set; }
        public decimal? FORECAST_COST { get; set; }
        public decimal? SERVICEPROVIDER_FORECAST_COST { get; set; }
        public string SERVICEPROVIDER_MEMO { get; set; }
        public string MEMO { get; set; }
        public string HINT_INFORMATION { get; set; }
        public int? ORDER_ID { get; set; }
        public int? CLIENT_ID { get; set; }
        public string WAYBILL_NUM { get; set; }
        public string TRANSFER_NUM { get; set; }
        public string REFER_NUM { get; set; }
        public decimal? WEIGHT { get; set; }
        public decimal? FEE { get; set; }
        public decimal? DIFF_WEIGHT  { get; set; }
        public decimal? DIFF_AMOUNT  { get; set; }
        public int? COMPARISON_RESULT  { get; set; }
    }
}
