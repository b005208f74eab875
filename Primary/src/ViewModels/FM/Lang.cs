/*
 * Every constant holds the resource key that is its own member name after the "Lang." prefix, and
 * the nested Alert and Tips classes add their own name to that prefix, so Alert.Select is
 * "Lang.Alert.Select". Because these are const fields, C# copies each value into the code that
 * uses it when that code is compiled, so a changed value only takes effect after every caller is
 * rebuilt.
 */
namespace Primary.ViewModels.FM
{
    /// <summary>
    /// The resource keys the service-provider bill import names as constants: each holds the key
    /// "Lang.Name" that Core.Proxy.Language.Get looks up.
    /// </summary>
    public static class Lang
    {
        public const string ActualCosts = "Lang.ActualCosts";
        public const string AddFailed = "Lang.AddFailed";
        public const string BillName = "Lang.BillName";
        public const string BillingStatus = "Lang.BillingStatus";
        public const string CostOfServiceProviders = "Lang.CostOfServiceProviders";
        public const string Currency = "Lang.Currency";
        public const string Data = "Lang.Data";
        public const string DiffAmount = "Lang.DiffAmount";
        public const string DiffWeight = "Lang.DiffWeight";
        public const string ExcelError = "Lang.ExcelError";
        public const string ExchangeRate = "Lang.ExchangeRate";
        public const string HintInformation = "Lang.HintInformation";
        public const string IsRequired = "Lang.IsRequired";
        public const string Memo = "Lang.Memo";
        /// <summary>
        /// IndemnityWindowViewModel passes this same key as a literal string, so changing this
        /// value does not change what that dialog looks up.
        /// </summary>
        public const string PleaseCheckTheData = "Lang.PleaseCheckTheData";
        public const string Receipt = "Lang.Receipt";
        public const string RunFailed = "Lang.RunFailed";
        public const string RunSuccess = "Lang.RunSuccess";
        public const string SaveFailed = "Lang.SaveFailed";
        public const string SaveSuccess = "Lang.SaveSuccess";
        public const string SendCompleted = "Lang.SendCompleted";
        public const string ServiceProvider = "Lang.ServiceProvider";
        public const string ServiceProviderNumber = "Lang.ServiceProviderNumber";
        public const string ServiceProviderWeight = "Lang.ServiceProviderWeight";
        public const string TransportNumber = "Lang.TransportNumber";
        public const string TryCalc = "Lang.TryCalc";
        public const string WaybillNumber = "Lang.WaybillNumber";
        public const string Weight = "Lang.Weight";

        /// <summary>
        /// Keys under the "Lang.Alert." prefix; Alert.Select is used with a second key, as in
        /// Language.Get("Lang.Alert.Select", "Lang.Supply").
        /// </summary>
        public static class Alert
        {
            public const string Select = "Lang.Alert.Select";
        }

        /// <summary>
        /// The payout dialog's Export uses this key as a literal, so the two must be kept equal by
        /// hand.
        /// </summary>
        public static class Tips
        {
            public const string DataRequired = "Lang.Tips.DataRequired";
        }
    }
}
