using ICSharpCode.AvalonEdit.Document;
using Microsoft.Practices.Prism.ViewModel;

namespace Primary.ViewModels.Sys
{
    /// <summary>
    /// 计价规则: the product channel's order price rule, tariff fee rule and tax refund fee rule,
    /// each edited as text; the channel window fills them before ShowDialog and reads them back
    /// when the dialog closes with true.
    /// </summary>
    public class PriceRuleWindowViewModel : NotificationObject
    {
        public TextDocument OrderPirceRuleDocument { get; private set; }
        public TextDocument TariffFeeRuleDocument { get; private set; }
        public TextDocument TaxRefundFeeRuleDocument { get; private set; }

        public PriceRuleWindowViewModel()
        {
            this.OrderPirceRuleDocument = new TextDocument();
            this.TariffFeeRuleDocument = new TextDocument();
            this.TaxRefundFeeRuleDocument = new TextDocument();
        }
    }
}
