/*
 * Serializable settings for order input. They hold flags for which fields to read, auto-print,
 * electronic scale and voice readout, optional weight and cost ratio error thresholds, and two
 * tables of bag number data. The class has no logic of its own.
 */
using System;
using System.Data;

namespace Primary.Views.ServiceProvider
{
    [Serializable]
    public class OrderInputPreSettingModel
    {
        /// <summary>
        /// All flags default to false until set.
        /// </summary>
        public bool IsReadWeight { get; set; }
        public bool IsReadExpressModel { get; set; }
        public bool IsReadServiceType { get; set; }
        public bool IsReadDes { get; set; }

        public bool IsAutoPrint { get; set; }


        /// <summary>
        /// 是否使用电子秤
        /// </summary>
        public bool IsElectronicBalanceWeight { get; set; }

        public bool IsReadOutVoice { get; set; }

        #region 比率误差提示
        /// <summary>
        /// 重量比率误差
        /// </summary>
        public decimal? WeightError { get; set; }
    
        /// <summary>
        /// 费用比率误差
        /// </summary>
        public decimal? CostError { get; set; }
        #endregion

        #region 袋子号码段
        /// <summary>
        /// Both tables stay null until assigned.
        /// </summary>
        public DataTable BagNumData { get; set; }
        #endregion

        #region 要输入袋子号码规则
        public DataTable BagRuleData { get; set; }
        #endregion




        
    }
}
