/*
 * Keeps the header of a service-provider bill in bindable properties and its detail lines in an
 * editable DataTable. Lines come in through AddLine, or through Import, which reads an Excel sheet
 * and maps its localized headings onto the table's column names. DeleteLine drops every checked
 * line. Choosing a currency runs SelectedCurrency, which reads that currency's rate from
 * t_currency through DataRequest into ExchangeRate. AddLine and DeleteLine finish by assigning a
 * copy of the table back to DataTable, so bindings receive a new instance along with a change
 * notification.
 */
using Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using Core.Proxy;
using Microsoft.Practices.Prism.ViewModel;
using System.Data;
using Primary.Models.Settings;
using Primary.Utils;
using System.Collections.Generic;
using Primary.Views.WIN;
using Microsoft.Win32;
using System.Linq;
using Microsoft.Practices.Prism.Commands;

namespace Primary.ViewModels.FM
{
    /// <summary>
    /// Backs the carrier bill entry screen. DataTable has no columns until QueryCommand runs
    /// initDataTable, so AddLine, DeleteLine and Import need that to run first; the window runs
    /// it on Loaded.
    /// </summary>
    class ServiceProviderBillingDetailsViewModel:NotificationObject
    {
        /// <summary>
        /// Wires each command to its method. SaveCommand receives the dialog Window as its
        /// parameter so that Save can close it.
        /// </summary>
        public ServiceProviderBillingDetailsViewModel()
        {
            IsShowC = "Collapsed";
            QueryCommand = new DelegateCommand(initDataTable);
            AddLineCommand = new DelegateCommand(AddLine);
            DeleteLineCommand = new DelegateCommand(DeleteLine);
            CurrencyCommand = new DelegateCommand(SelectedCurrency);
            SaveCommand = new DelegateCommand<Window>(Save);
            ImportCommand = new DelegateCommand(Import);
            DownloadTemplateCommand = new DelegateCommand(DownloadTemplate);
        }

        #region Commands
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand AddLineCommand { get; private set; }
        public DelegateCommand DeleteLineCommand { get; private set; }
        public DelegateCommand ImportCommand { get; private set; }
        public DelegateCommand DownloadTemplateCommand { get; private set; }
        public DelegateCommand CurrencyCommand { get; private set; }
        #endregion

        #region Observable Properties

        private string _billNum;
        /// <summary>
        /// 账单号码
        /// </summary>
        public string BillNum
        {
            get { return _billNum; }
            set
            {
                _billNum = value;
                RaisePropertyChanged("BillNum");
            }
        }
        private int? _serviceProviderId;
        /// <summary>
        /// 运送服务提供商
        /// </summary>
        public int? ServiceProviderId
        {
            get { return _serviceProviderId; }
            set
            {
                _serviceProviderId = value;
                RaisePropertyChanged("ServiceProviderId");
            }
        }
        private int? _matchingMethod;
        /// <summary>
        /// 匹配方式
        /// </summary>
        public int? MatchingMethod
        {
            get { return _matchingMethod; }
            set
            {
                _matchingMethod = value;
                RaisePropertyChanged("MatchingMethod");
            }
        }
        /// <summary>
        /// Save will not close while this is null or empty, and SelectedCurrency uses it to look up
        /// ExchangeRate.
        /// </summary>
        private string _currency;
        /// <summary>
        /// 币制
        /// </summary>
        public string Currency
        {
            get { return _currency; }
            set
            {
                _currency = value;
                RaisePropertyChanged("Currency");
            }
        }
        /// <summary>
        /// Set by SelectedCurrency from the currency table. It keeps its old value when the
        /// currency is cleared or no rate comes back.
        /// </summary>
        private decimal? _exchangeRate;
        /// <summary>
        /// 汇率
        /// </summary>
        public decimal? ExchangeRate
        {
            get { return _exchangeRate; }
            set
            {
                _exchangeRate = value;
                RaisePropertyChanged("ExchangeRate");
            }
        }
        private DateTime? _createDate;
        /// <summary>
        /// 制单日期
        /// </summary>
        public DateTime? CreateDate
        {
            get { return _createDate; }
            set
            {
                _createDate = value;
                RaisePropertyChanged("CreateDate");
            }
        }
        private int? _billingStatus;
        /// <summary>
        /// 账单状态
        /// </summary>
        public int? BillingStatus
        {
            get { return _billingStatus; }
            set
            {
                _billingStatus = value;
                RaisePropertyChanged("BillingStatus");
            }
        }
        private string _memo;
        /// <summary>
        /// 备注
        /// </summary>
        public string Memo
        {
            get { return _memo; }
            set
            {
                _memo = value;
                RaisePropertyChanged("Memo");
            }
        }
        /// <summary>
        /// Holds a Visibility value name as text; both the field and the constructor start it as
        /// Collapsed.
        /// </summary>
        private string _isShowC = "Collapsed";
        public string IsShowC
        {
            get { return _isShowC; }
            set
            {
                _isShowC = value;
                RaisePropertyChanged("IsShowC");
            }
        }
        private DataTable _dataTable;
        /// <summary>
        /// 账单详情
        /// </summary>
        public DataTable DataTable
        {
            get { return _dataTable; }
            set
            {
                _dataTable = value;
                RaisePropertyChanged("DataTable");
            }
        }

        private DataRowView _row;

        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// 初始化账单详情
        /// </summary>
        private void initDataTable()
        {
            // Replaces any existing table, so running QueryCommand again discards every line
            // entered or imported so far. Import, AddLine and DeleteLine index rows by these
            // column names, so renaming a column means changing it in each of them.
            DataTable = new DataTable();
            DataTable.Columns.Add("IsSelected", typeof(Boolean));
            DataTable.Columns.Add("SERVICEPROVIDER_NUMBER", typeof(string));
            DataTable.Columns.Add("SERVICEPROVIDER_WEIGHT", typeof(decimal));
            DataTable.Columns.Add("SERVICEPROVIDER_COST", typeof(decimal));
            DataTable.Columns.Add("SERVICEPROVIDER_MEMO", typeof(string));
            DataTable.Columns.Add("MEMO", typeof(string));
        }

        /// <summary>
        /// 确认账单详情
        /// </summary>
        public void Save(Window win)
        {
            // Currency is the only field checked. When it is empty, a localized select-currency
            // alert is shown and the window stays open.
            if (String.IsNullOrEmpty(Currency))
            {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.Currency"));
            }
            else
            {
                win.DialogResult = true;
            }
        }


        /// <summary>
        /// 导入Excel
        /// </summary>
        public void Import()
        {
            // The filter offers both .xls and .xlsx files. Comparing ShowDialog's nullable result
            // to true treats a cancelled or closed dialog as no import.
            var sender = new OpenFileDialog() { Filter = "Excel文件|*.xls;*.xlsx" };
            if (sender.ShowDialog() == true)
            {
                // Keys are the sheet headings in the current UI language and values are the
                // table's column names, so the sheet's headings must be in the language the
                // program is running in. IsSelected and MEMO are not read from the file.
                var column = new Dictionary<string, string>();
                column.Add(Language.Get("Lang.ServiceProviderNumber"), "SERVICEPROVIDER_NUMBER");
                column.Add(Language.Get("Lang.ServiceProviderWeight"), "SERVICEPROVIDER_WEIGHT");
                column.Add(Language.Get("Lang.CostOfServiceProviders"), "SERVICEPROVIDER_COST");
                column.Add(Language.Get("Lang.ServiceProviderMemo"), "SERVICEPROVIDER_MEMO");

                try
                {
                    var table = ExcelHelper.ExcelToTable(sender.FileName, column, "");
                    string str = "";
                    // Imported rows are added after the lines already in the table; they do not
                    // replace them.
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        var item = table.Rows[i];
                        DataRow row = DataTable.NewRow();
                        row["IsSelected"] = false;
                        row["SERVICEPROVIDER_NUMBER"] = Converter.Convert<string>(item["SERVICEPROVIDER_NUMBER"]);
                        // Weight is checked before cost, so a row missing both is reported once,
                        // for weight only. For example, number A1 with an empty weight cell adds
                        // the line "A1:" plus the required-weight alert, and that row stays out of
                        // the table.
                        if (item["SERVICEPROVIDER_WEIGHT"] == DBNull.Value)
                        {
                            str += row["SERVICEPROVIDER_NUMBER"] + ":" + Language.Get("Lang.Alert.Required", "Lang.ServiceProviderWeight") + "\r\n";
                        }
                        else if (item["SERVICEPROVIDER_COST"] == DBNull.Value)
                        {
                            str += row["SERVICEPROVIDER_NUMBER"] + ":" + Language.Get("Lang.Alert.Required", "Lang.ServiceProviderAmount") + "\r\n";
                        }
                        else
                        {
                            // Reached only when both weight and cost are present. Rows that NewRow
                            // built for rejected lines are never added.
                            decimal? cost = Converter.Convert<decimal?>(item["SERVICEPROVIDER_COST"]);
                            row["SERVICEPROVIDER_WEIGHT"] = Converter.Convert<decimal?>(item["SERVICEPROVIDER_WEIGHT"]);
                            row["SERVICEPROVIDER_COST"] = cost;
                            row["SERVICEPROVIDER_MEMO"] = Converter.Convert<string>(item["SERVICEPROVIDER_MEMO"]);
                            DataTable.Rows.Add(row);
                        }
                    }
                    // All problems are shown together in one TextWindow after the loop, and by
                    // then the valid rows have already been added.
                    if (!string.IsNullOrEmpty(str))
                    {
                        TextWindow msg = new TextWindow();
                        msg.Text = str;
                        msg.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    // Rows added before the failure stay in the table. The message is the
                    // localized Excel error text followed by the exception message.
                    MessageBox.Show(Language.Get("Lang.ExcelError") + ex.Message);
                }
            }
        }

        /// <summary>
        /// 下载导入模板
        /// </summary>
        public void DownloadTemplate()
        {
            // The same localized name is both the suggested file name and the template file to
            // copy, so each UI language needs its own file. With application folder C:\App, the
            // path is C:\App\ExcelTemplate\ plus that name.
            var name = Language.Get("Lang.ServiceProviderBillTemplate");
            // TrimEnd drops the base directory's trailing backslash so that the format's leading
            // backslash does not double it.
            string path = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + String.Format("\\{0}{1}", "ExcelTemplate\\",
                Language.Get("Lang.ServiceProviderBillTemplate"));
            ExportUtils.DownloadTemplate(name, path);
        }
        
        /// <summary>
        /// 添加行
        /// </summary>
        public void AddLine()
        {
            // The new line's other columns stay DBNull until the user fills them in.
            DataRow row = DataTable.NewRow();
            row["IsSelected"] = "False";
            DataTable.Rows.Add(row);
            // The copy made by DefaultView.ToTable becomes the new DataTable, so the setter raises
            // the change with a different instance.
            DataTable = DataTable.DefaultView.ToTable();
        }

        /// <summary>
        /// 删除行
        /// </summary>
        public void DeleteLine()
        {
            // Checked rows are collected first and removed afterwards, because removing rows from
            // DataTable.Rows while enumerating it throws.
            var list = new List<DataRow>();
            foreach (DataRow item in DataTable.Rows)
            {
                // A checked box reads as "True". A line whose box was never set holds DBNull,
                // which becomes an empty string, so the line is kept.
                if (item["IsSelected"].ToString().Equals("True"))
                {
                    list.Add(item);
                }
            }
            foreach (var row in list)
            {
                DataTable.Rows.Remove(row);
            }
            DataTable = DataTable.DefaultView.ToTable();
        }

        /// <summary>
        /// 选择币种的事件
        /// </summary>
        private void SelectedCurrency()
        {
            // An empty currency leaves ExchangeRate untouched.
            if (!String.IsNullOrEmpty(Currency))
            {
                // Single quotes in the name are doubled so they stay inside the SQL literal; for
                // example, a name O'X is sent as 'O''X'.
                string sql =
                    string.Format("select c.exchange_rate from t_currency c where c.name='{0}'", _currency.Replace("'", "''"));

                var dic = DataRequest.QueryDictionary(sql);
                // A null result leaves ExchangeRate at its previous value.
                if (dic != null)
                {
                    ExchangeRate = Converter.Convert<decimal?>(dic["EXCHANGE_RATE"]);
                }
            }
        }
        #endregion
    }
}
