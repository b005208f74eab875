/*
 * Holds one service-provider bill line whose properties match initDataTable's column names, apart
 * from IsSelected.
 */
namespace Primary.ViewModels.FM {
    public class SomeData {
        public string SERVICEPROVIDER_NUMBER { get; set; }
        public decimal? SERVICEPROVIDER_WEIGHT { get; set; }
        public decimal? SERVICEPROVIDER_COST { get; set; }
        public string SERVICEPROVIDER_MEMO { get; set; }
        public string MEMO { get; set; }
    }
}
