/*
 * Backs a window that adds or edits one merged cost record and lets the user pick a service
 * provider from a searchable list. If Id is set, Query copies a row from t_merged_cost into the
 * bindable properties. Save then checks the required fields and posts the values as JSON to an add
 * endpoint when Id is null, or to an update endpoint otherwise. The provider list is loaded once
 * in the constructor. SaveService keeps the unfiltered list, and SelectSerCommand replaces
 * DataService with the entries whose names contain the Server text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Utils;
using Primary.Views.FM;
using Core.Proxy;
using System.Windows;

namespace Primary.ViewModels.FM
{
    using ServiceProvider = Primary.Models.ServiceProvider;
    /// <summary>
    /// Each setter raises PropertyChanged with a hard-coded name. That string must match the
    /// property name exactly, or bound controls will not refresh.
    /// </summary>
    class TotalCostAddViewModel : NotificationObject
    {
        /// <summary>
        /// This is the list the provider filter writes to. It starts as the full list and is
        /// replaced on every search.
        /// </summary>
        List<ServiceProvider> _dataService;
        /// <summary>
        /// This list is never filtered, and every search reads from it. So a second search starts
        /// from all providers, not from the result of the previous one.
        /// </summary>
        List<ServiceProvider> _saveService;
        /// <summary>
        /// A null Id means the record is new. It makes Query return at once and sends Save down the
        /// add path.
        /// </summary>
        int? _id = null;
        string _type;
        string _lable;
        string _costName;
        string _costNo;
        string _memo;
        decimal? _money = null;
        public int? _serviceProviderId = null;
        public DelegateCommand SelectSerCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<TotalCostAddWindow> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public List<ServiceProvider> SaveService
        {
            get
            {
                return _saveService;
            }
            set
            {
                this._saveService = value;
                RaisePropertyChanged("SaveService");
            }
        }
        public List<ServiceProvider> DataService
        {
            get
            {
                return _dataService;
            }
            set
            {
                this._dataService = value;
                RaisePropertyChanged("DataService");
            }
        }
        public int? Id
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }
        public string Type
        {
            get
            {
                return _type;
            }

            set
            {
                _type = value;
                RaisePropertyChanged("Type");
            }
        }
        public string Lable
        {
            get
            {
                return _lable;
            }

            set
            {
                _lable = value;
                RaisePropertyChanged("Lable");
            }
        }
        public string CostName
        {
            get
            {
                return _costName;
            }

            set
            {
                _costName = value;
                RaisePropertyChanged("CostName");
            }
        }
        public string CostNo
        {
            get
            {
                return _costNo;
            }

            set
            {
                _costNo = value;
                RaisePropertyChanged("CostNo");
            }
        }
        public string Memo
        {
            get
            {
                return _memo;
            }

            set
            {
                _memo = value;
                RaisePropertyChanged("Memo");
            }
        }
        public decimal? Money
        {
            get
            {
                return _money;
            }

            set
            {
                _money = value;
                RaisePropertyChanged("Money");
            }
        }
        /// <summary>
        /// This starts as an empty string rather than null, so Server.ToString() in the filter
        /// works before the user types anything.
        /// </summary>
        public string _server = "";
        public string Server
        {
            get
            {
                return _server;
            }

            set
            {
                _server = value;
                RaisePropertyChanged("Server");
            }
        }
        public int? ServiceProviderId
        {
            get
            {
                return _serviceProviderId;
            }

            set
            {
                _serviceProviderId = value;
                RaisePropertyChanged("ServiceProviderId");
            }
        }

        public TotalCostAddViewModel()
        {
            this.SelectSerCommand = new DelegateCommand(SelectSeriveProvide);
            this.QueryCommand = new DelegateCommand(Query);
            this.SaveCommand = new DelegateCommand<TotalCostAddWindow>(Save);
            this.CloseCommand = new DelegateCommand<Window>(CloseWindown);
            // Two separate provider objects fill the two lists. SaveService is the one to keep as
            // the full source.
            this.DataService = new DynamicDataProvider().ServiceProvider;
            this.SaveService = new DynamicDataProvider().ServiceProvider;
        }

        //服务商选择
        private void SelectSeriveProvide()
        {
            try
            {
                // Empty search text restores the full unfiltered list.
                if (string.IsNullOrEmpty(Server.ToString()))
                {
                    this.DataService = _saveService;
                }
                else
                {
                    // Contains is a case-sensitive ordinal match on Name. For example, Server "Ex"
                    // matches "Express" but not "express".
                    this.DataService = _saveService.Where(p => p.Name.Contains(Server)).ToList();
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown while filtering is shown to the user and not rethrown.
                // DataService then keeps its previous value.
                MessageBox.Show(ex.Message);
            }
        }
        //查询总部费用信息
        public void Query()
        {
            // Id must be assigned before Query is called. With no Id there is nothing to load, and
            // the fields keep their current values.
            if (Id == null)
                return;
            // Id is an int?, so the formatted SQL only ever gets digits here.
            string sql = string.Format("select * from t_merged_cost t where t.id={0}", Id);
            var dt = DataRequest.Query(sql, true);
            // If no row matches, nothing changes. If several rows match, the values of the last
            // row win.
            foreach (DataRow row in dt.Rows)
            {
                CostName = row["NAME"].ToString();
                CostNo = row["NUM"].ToString();
                // AMOUNT is passed through Converter rather than cast, so a database value that is
                // not a decimal still goes through the conversion helper.
                Money = Converter.Convert<decimal>(row["AMOUNT"]);
                Memo = row["MEMO"].ToString();
                Type = row["TYPE"].ToString();
                Lable = row["MARK"].ToString();
            }
        }

        //保存
        public void Save(TotalCostAddWindow win)
        {
            // 保存总部费用信息
            if (this.Id == null)
            {
                // The snapshot is taken before validation. Its property names become the JSON keys
                // the add endpoint receives, so renaming one changes the request.
                var data = new {
                    name = CostName,
                    amount = Money,
                    type = Type,
                    num = CostNo,
                    mark = Lable,
                    memo = Memo,
                    serviceProviderId = ServiceProviderId
                };
                // Checks run in a fixed order. The first failure shows one message and returns
                // without posting, and the window stays open.
                if (string.IsNullOrWhiteSpace(Converter.Convert<string>(CostName)))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.CostName"));
                    return;
                }
                // A service provider is required only when adding. The update path does not check
                // it.
                if (ServiceProviderId == null)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.ServiceProvider"));
                    return;
                }
                if (string.IsNullOrWhiteSpace(Converter.Convert<string>(Money)))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Money"));
                    return;
                }
                if(string.IsNullOrWhiteSpace(Converter.Convert<string>(Type)))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.AmountTypes"));
                    return;
                }
                if (string.IsNullOrWhiteSpace(Converter.Convert<string>(CostNo)))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.CostNo"));
                    return;
                }
                // The amount is converted to int before the zero test. For example, Money 250
                // passes and Money 0 is rejected.
                if (Converter.Convert<int>(data.amount) == 0)
                {
                    MessageBox.Show(Language.Get("Lang.TheAmountCannotBeLessThan0"));
                    return;
                }
                // CostNo must not already exist in t_merged_cost. This check is made only when
                // adding, so editing a record keeps its own number.
                if (IsExistNum(data.num))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Existed", "Lang.CostNo"));
                    return;
                }
                //环节为站点转发时 批次号须在站点转发表中已经存在
                if (Type == "站点转发")
                {
                    // For this cost type, the number entered in CostNo must also exist as a
                    // batch_num in t_site_forwarding.
                    if (QueryNum(data.num) == false)
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.NotExist", "Lang.BatchNumber"));
                        return;
                    }
                }
                var jsonData = JsonConvert.SerializeObject(data);
                // The call posts the JSON to the add endpoint, and only a Status of exactly
                // "success" counts as saved.
                var result = DataRequest.Post<int?>("/fm/cost/addMergedCost", jsonData, 300000, true);                    
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    // Setting DialogResult to true closes a window opened with ShowDialog and
                    // tells the caller the save succeeded.
                    win.DialogResult = true;
                }
                else
                {
                    // On the add path, the server's message is appended to the failure text.
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + result.Message);
                }
            }
            else
            {
                // The update payload also carries id, so the endpoint knows which row to change.
                // Unlike the add path, it skips the provider and duplicate-number checks.
                var data = new
                {
                    id = Id,
                    name = CostName,
                    amount = Money,
                    type = Type,
                    num = CostNo,
                    mark = Lable,
                    memo = Memo,
                    serviceProviderId = ServiceProviderId
                };
                if (string.IsNullOrWhiteSpace(Converter.Convert<string>(CostName)))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.CostName"));
                    return;
                }
                if (string.IsNullOrWhiteSpace(Converter.Convert<string>(Money)))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Money"));
                    return;
                }
                if (string.IsNullOrWhiteSpace(Converter.Convert<string>(Type)))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.AmountTypes"));
                    return;
                }
                if (string.IsNullOrWhiteSpace(Converter.Convert<string>(CostNo)))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.CostNo"));
                    return;
                }
                if (Converter.Convert<int>(data.amount) == 0)
                {
                    MessageBox.Show(Language.Get("Lang.TheAmountCannotBeLessThan0"));
                    return;
                }
                var jsonData = JsonConvert.SerializeObject(data);
                var result = DataRequest.Post<int?>("/fm/cost/updateMergedCost", jsonData, 300000, true);                    
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    win.DialogResult = true;
                }
                else
                {
                    // On the update path, the failure message leaves out the server's text.
                    MessageBox.Show(Language.Get("Lang.SaveFailed"));
                }
            }                
        }
        //总部费用编号是否已经存在
        public bool IsExistNum(string num)
        {
            // Each single quote is doubled so the value stays inside the SQL string literal. For
            // example, A'1 becomes 'A''1'. A null num gives an empty literal, because
            // string.Format writes null as empty.
            string safeNum = num == null ? null : num.Replace("'", "''");
            string sql1 = string.Format("select t.id from t_merged_cost t where t.num='{0}'", safeNum);
            var dt = DataRequest.Query(sql1);
            // Any row with this number counts as a match.
            if (dt.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }
        //批次号是否存在
        public bool QueryNum(string num)
        {
            // The batch number is quoted the same way as in IsExistNum before it is put into the
            // query.
            string safeNum = num == null ? null : num.Replace("'", "''");
            string sql1 = string.Format("select t.batch_num from t_site_forwarding t where t.batch_num='{0}'", safeNum);
            var dt = DataRequest.Query(sql1);
            if (dt.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }
        //关闭窗口
        public void CloseWindown(Window win)
        {
            // The window closes without setting DialogResult, so the caller does not get the true
            // that a successful Save reports.
            win.Close();
        }
    }    
}
