using System;
using System.Data;

namespace BRIVABEX.Models.Settings
{
    /// <summary>
    /// Order-entry presets. A null tolerance means no value was set, which is not the same as zero.
    /// The bag tables are saved along with the flags.
    /// </summary>
    [Serializable]
    public class OrderInputPreSettingModel
    {
        public bool IsReadWeight { get; set; }
        public bool IsReadExpressModel { get; set; }
        public bool IsReadServiceType { get; set; }
        public bool IsReadDes { get; set; }
        public bool IsAutoPrint { get; set; }
        public bool IsElectronicBalanceWeight { get; set; }
        public bool IsReadOutVoice { get; set; }
        public decimal? WeightError { get; set; }
        public decimal? CostError { get; set; }
        /// <summary>
        /// Allowed excess of the scale weight over the recorded weight when reweighing (read by
        /// OrderReWeighingViewModel); null means no prompt.
        /// </summary>
        public decimal? OrderInWeightError { get; set; }

        public DataTable BagNumData { get; set; }
        public DataTable BagRuleData { get; set; }
    }
}
