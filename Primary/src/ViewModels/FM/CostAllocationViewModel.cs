/*
 * Collects the inputs for one cost allocation entry in a WPF dialog. The constructor loads the
 * cost-type choices from the t_config row with key cost.type, and each bound property raises a
 * change notification when it is set. SaveCommand runs Save, which checks the fields in a fixed
 * order, stops at the first failure with a message box, and consults the database through QueryNum
 * and IsExistNum. Only when every check passes are the values copied onto the CostAllocationWindow
 * and its DialogResult set, so the caller reads the entered data from the window rather than from
 * this view model.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Views.FM;
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;

namespace Primary.ViewModels.FM
{
    class CostAllocationViewModel : NotificationObject
    {
        /// <summary>
        /// Backing fields for the bound properties; each setter writes its field and then raises
        /// PropertyChanged with the property's name, so bound controls refresh.
        /// </summary>
        private DataTable _data;
        private string _costNo;
        private string _costType;
        private string _apportionType;
        private decimal _amount;
        private string _waybillNum;
        /// <summary>
        /// 保存。
        /// </summary>
        public DelegateCommand<CostAllocationWindow> SaveCommand { get; private set; }
        /// <summary>
        /// 关闭。
        /// </summary>
        public DelegateCommand<Window> CloseCommand { get; private set; }
        /// <summary>
        /// 下拉框中的值。
        /// </summary>
        public DataTable Data
        {
            get { return _data; }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }
        /// <summary>
        /// 成本编号。
        /// </summary>
        public string CostNo
        {
            get { return _costNo; }
            set
            {
                _costNo = value;
                RaisePropertyChanged("CostNo");
            }
        }
        /// <summary>
        /// 成本类型。
        /// </summary>
        public string CostType
        {
            get { return _costType; }
            set
            {
                _costType = value;
                RaisePropertyChanged("CostType");
            }
        }
        /// <summary>
        /// 分摊方法。
        /// </summary>
        public string ApportionType
        {
            get { return _apportionType; }
            set
            {
                _apportionType = value;
                RaisePropertyChanged("ApportionType");
            }
        }
        /// <summary>
        /// 总金额。
        /// </summary>
        public decimal Amount
        {
            get { return _amount; }
            set
            {
                _amount = value;
                RaisePropertyChanged("Amount");
            }
        }
        /// <summary>
        /// 运单号。
        /// </summary>
        public string WaybillNum
        {
            get { return _waybillNum; }
            set
            {
                _waybillNum = value;
                RaisePropertyChanged("WaybillNum");
            }
        }

        /// <summary>
        /// The configuration query runs once, when the view model is created, so later changes to
        /// the config row are not seen by this instance.
        /// </summary>
        public CostAllocationViewModel()
        {
            //查询下拉列表中的值
            var sql = string.Format("select t.value from t_config t where t.key='cost.type'");
            string value = DataRequest.QueryOne<string>(sql);
            //根据逗号分割
            string[] info = value.Split(new char[] { ',' });
            // Each comma-separated piece becomes one Name row, in order; for example "a,b" gives
            // two rows, and empty pieces from doubled or trailing commas become empty rows.
            this.Data = new DataTable();
            this.Data.Columns.Add("Name", typeof(string));//创建表头
            //for循环读取出里面的值
            foreach (var item in info)
            {
                DataRow row = this.Data.NewRow();
                row["Name"] = Converter.Convert<string>(item);
                this.Data.Rows.Add(row);
            }

            // Save takes the dialog itself as the command parameter so it can hand the results
            // back on it.
            SaveCommand = new DelegateCommand<CostAllocationWindow>(Save);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
        }

        public void Save(CostAllocationWindow win)
        {
            if (string.IsNullOrWhiteSpace(Converter.Convert<string>(CostType)))
            {
                MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.CostType"));
                return;
            }
            if (string.IsNullOrWhiteSpace(Converter.Convert<string>(ApportionType)))
            {
                MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.DistributionMethod"));
                return;
            }
            if (string.IsNullOrWhiteSpace(Converter.Convert<string>(Amount)))
            {
                MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.TotalAmount"));
                return;
            }
            // Rejects an amount whose integer conversion equals zero.
            if(Converter.Convert<int>(Amount) == 0)
            {
                MessageBox.Show(Language.Get("Lang.TheAmountCannotBeLessThan0"));
                return;
            }
            // At least one of waybill number and cost number must be filled in; either one alone
            // is enough.
            if (string.IsNullOrWhiteSpace(Converter.Convert<string>(WaybillNum)) && string.IsNullOrWhiteSpace(Converter.Convert<string>(CostNo)))
            {
                MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.WaybillNumberOrCostNo"));
                return;
            }
            // For this cost type, the cost number must also be a batch number present in
            // t_site_forwarding.
            if (CostType == "站点转发")
            {
                if (!QueryNum(CostNo))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.NotExist", "Lang.BatchNumber"));
                    return;
                }
            }
            // Runs for every cost type; a null cost number is looked up as an empty string.
            if (IsExistNum(CostNo))
            {
                MessageBox.Show(Language.Get("Lang.CostNumberExistsNotAdd"));
                return;
            }
            try
            {
                win.CostType = CostType;
                win.Amount = Amount;
                win.ApportionType = ApportionType;
                win.WaybillNum = WaybillNum;
                win.CostNo = CostNo;
                // Setting DialogResult closes a window opened with ShowDialog; on a window not
                // shown modally, WPF throws InvalidOperationException, which the catch reports.
                win.DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void CloseWindown(Window win)
        {
            win.Close();
        }

        public bool QueryNum(string num)
        {
            // Single quotes are doubled before the value is put into the SQL literal, so O'Brien
            // is sent as O''Brien; a null number is searched as an empty string.
            var sql = string.Format(@"SELECT t.batch_num FROM t_site_forwarding t where t.batch_num='{0}'", (num ?? string.Empty).Replace("'", "''"));
            var data = DataRequest.Query(sql);
            //判断，如果数据库中存在该值，返回true
            if (data.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 判断数据库中是否已经存在该成本编号。
        /// 存在，返回true，不存在，返回false
        /// </summary>
        /// <param name="num">成本编号</param>
        /// <returns></returns>
        public bool IsExistNum(string num)
        {
            // Uses the same quoting and null handling as QueryNum, checked against
            // t_merged_cost.num.
            var sql = string.Format(@"SELECT t.num FROM t_merged_cost t where t.num='{0}'", (num ?? string.Empty).Replace("'", "''"));
            var data = DataRequest.Query(sql);
            //判断，如果数据库中存在该值，返回true
            if (data.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }
    }
}
