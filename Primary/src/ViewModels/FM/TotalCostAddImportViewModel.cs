/*
 * Backs a dialog for entering total-cost detail lines: bill header fields plus an editable
 * DataTable of waybill rows with number of pieces, weight, volume, money and memo. QueryCommand
 * must run first, because it builds the table that AddLine, DeleteLine and Import all write into;
 * before that, DataTable is null. Rows come from manual adding or from an Excel file whose headers
 * match the template DownloadTemplate writes. CurrencyCommand fills ExchangeRate from the currency
 * table. SaveCommand only checks that a currency is set and closes the window, so nothing is
 * stored here.
 */
namespace Primary.ViewModels.FM
{
    using Controls;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using Core.Proxy;
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.ViewModel;
    using Microsoft.Win32;
    using System.Data;
    using Primary.Utils;
    using Export;
    using global::Primary.Views.WIN;
    using System.Windows.Documents;

    /// <summary>
    /// 总账导入(新增)
    /// </summary>
    class TotalCostAddImportViewModel : NotificationObject
    {
        #region 变量

        string _billNum;
        int? _serviceProviderId;
        int? _matchingMethod;
        string _currency;
        decimal? _exchangeRate;
        DateTime? _createDate;
        int? _billingStatus;
        string _memo;
        string _isShowC;

        /// <summary>
        /// Detail rows shown in the grid. AddLine and DeleteLine replace this instance with a fresh
        /// copy, so code holding an older reference sees a stale table.
        /// </summary>
        DataTable _dataTable;

        /// <summary>
        /// The grid's selected row. After AddLine or DeleteLine replace the table, it still points
        /// into the discarded one.
        /// </summary>
        DataRowView _row;

        #endregion

        #region 操作
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand AddLineCommand { get; private set; }
        public DelegateCommand DeleteLineCommand { get; private set; }
        public DelegateCommand ImportCommand { get; private set; }
        public DelegateCommand DownloadTemplateCommand { get; private set; }

        public DelegateCommand CurrencyCommand { get; private set; }
        #endregion

        public TotalCostAddImportViewModel()
        {
            // The flag is held as the text of a visibility name rather than as a bool.
            IsShowC = "Collapsed";
            // The table is only built when this command runs, so it has to fire before any add,
            // delete or import.
            QueryCommand = new DelegateCommand(initDataTable);
            AddLineCommand = new DelegateCommand(AddLine);
            DeleteLineCommand = new DelegateCommand(DeleteLine);
            CurrencyCommand = new DelegateCommand(SelectedCurrency);
            // Save is just the currency check in Add; the window's dialog result is what the
            // caller gets back.
            SaveCommand = new DelegateCommand<Window>(Add);
            ImportCommand = new DelegateCommand(Import);
            DownloadTemplateCommand = new DelegateCommand(DownloadTemplate);
        }

        #region 属性

        public string BillNum
        {
            get
            {
                return _billNum;
            }
            set
            {
                _billNum = value;
                RaisePropertyChanged("BillNum");
            }
        }

        /// <summary>
        /// 服务商ID
        /// </summary>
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

        /// <summary>
        /// 匹配方式
        /// </summary>
        public int? MatchingMethod
        {
            get
            {
                return _matchingMethod;
            }
            set
            {
                _matchingMethod = value;
                RaisePropertyChanged("MatchingMethod");
            }
        }

        /// <summary>
        /// 币种
        /// </summary>
        public string Currency
        {
            get
            {
                return _currency;
            }
            set
            {
                _currency = value;
                RaisePropertyChanged("Currency");
            }
        }

        /// <summary>
        /// 汇率
        /// </summary>
        public decimal? ExchangeRate
        {
            get
            {
                return _exchangeRate;
            }
            set
            {
                _exchangeRate = value;
                RaisePropertyChanged("ExchangeRate");
            }
        }

        /// <summary>
        /// 生成日期
        /// </summary>
        public DateTime? CreateDate
        {
            get
            {
                return _createDate;
            }
            set
            {
                _createDate = value;
                RaisePropertyChanged("CreateDate");
            }
        }

        /// <summary>
        /// 账单状态
        /// </summary>
        public int? BillingStatus
        {
            get
            {
                return _billingStatus;
            }
            set
            {
                _billingStatus = value;
                RaisePropertyChanged("BillingStatus");
            }
        }

        /// <summary>
        /// 备注
        /// </summary>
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

        public string IsShowC
        {
            get
            {
                return _isShowC;
            }
            set
            {
                _isShowC = value;
                RaisePropertyChanged("IsShowC");
            }
        }

        /// <summary>
        /// 执行绑定明细数据
        /// </summary>
        public DataTable DataTable
        {
            get
            {
                return _dataTable;
            }
            set
            {
                _dataTable = value;
                RaisePropertyChanged("DataTable");
            }
        }
        /// <summary>
        /// 选中的行
        /// </summary>
        public DataRowView Row
        {
            get
            {
                return _row;
            }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }
        #endregion

        /// <summary>
        /// 初始化数据
        /// </summary>
        void initDataTable()
        {
            // Every call starts a new empty table, so running the query again drops all entered
            // and imported rows. The column names here are the keys that Import, AddLine and
            // DeleteLine index by.
            DataTable = new DataTable();
            // Checkbox column used by DeleteLine to choose rows to remove; it is the only typed
            // column, and the rest are strings.
            DataTable.Columns.Add("IsSelected", typeof(bool));
            DataTable.Columns.Add("WAYBILLNUM", typeof(string));
            DataTable.Columns.Add("NUMBEROFPIECES", typeof(string));
            DataTable.Columns.Add("WEIGHT", typeof(string));
            DataTable.Columns.Add("VOLUME", typeof(string));
            DataTable.Columns.Add("MONEY", typeof(string));
            DataTable.Columns.Add("MEMO", typeof(string));

        }

        public void Add(Window win)
        {
            // Currency is the only required header field; an empty or null value keeps the window
            // open with an alert.
            if (string.IsNullOrEmpty(this.Currency))
            {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.Currency"));
            }
            else
                win.DialogResult = true;
        }

        /// <summary>
        /// 导入数据
        /// </summary>
        public void Import()
        {
            //创建打开文件对话框
            OpenFileDialog fileDialog = new OpenFileDialog();
            //文件类型为excel
            fileDialog.Filter = "Excel文件|*.xls;*.xlsx";
            if (fileDialog.ShowDialog() == true)
            {
                // Maps each localized column header in the sheet to a table column name, for
                // example the text of Lang.Weight to WEIGHT. The keys must match the headers
                // DownloadTemplate writes, or the columns will not line up.
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add(Language.Get("Lang.Permission.R_WaybillNum"), "WAYBILLNUM");
                dic.Add(Language.Get("Lang.NumberOfPieces"), "NUMBEROFPIECES");
                dic.Add(Language.Get("Lang.Weight"), "WEIGHT");
                dic.Add(Language.Get("Lang.Volume"), "VOLUME");
                dic.Add(Language.Get("Lang.Money"), "MONEY");
                dic.Add(Language.Get("Lang.Memo"), "MEMO");

                try
                {
                    // The code below reads the result by the mapped names, such as
                    // DR["WAYBILLNUM"], so it relies on this table using the dictionary values as
                    // column names.
                    DataTable dt = ExcelHelper.ExcelToTable(fileDialog.FileName, dic, "");
                    string ss = "";
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow DR = dt.Rows[i];
                        // Imported rows are added to the existing table rather than replacing it,
                        // so importing the same file twice duplicates its rows.
                        DataRow dr = DataTable.NewRow();
                        dr["IsSelected"] = false;
                        dr["WAYBILLNUM"] = Converter.Convert<string>(DR["WAYBILLNUM"]);

                        // Required fields are checked in a fixed order: waybill, pieces, weight,
                        // volume, then money. Only the first missing one is reported for a row,
                        // and that row is skipped. Memo is optional. A row missing both weight and
                        // money yields one "weight required" line.
                        if (DR["WAYBILLNUM"] == DBNull.Value)
                        {
                            // Each error line begins with the waybill number so the user can find
                            // the row. In this branch the number is the one missing, so the prefix
                            // carries only what the conversion gave for an empty cell.
                            ss = ss + dr["WAYBILLNUM"].ToString() + ":" + Language.Get("Lang.Alert.Required", "Lang.Permission.R_WaybillNum") + "\r\n";
                        }
                        else if (DR["NUMBEROFPIECES"] == DBNull.Value)
                        {
                            ss = ss + dr["WAYBILLNUM"].ToString() + ":" + Language.Get("Lang.Alert.Required", "Lang.NumberOfPieces") + "\r\n";
                        }
                        else if (DR["WEIGHT"] == DBNull.Value)
                        {
                            ss = ss + dr["WAYBILLNUM"].ToString() + ":" + Language.Get("Lang.Alert.Required", "Lang.Weight") + "\r\n";
                        }
                        else if (DR["VOLUME"] == DBNull.Value)
                        {
                            ss = ss + dr["WAYBILLNUM"].ToString() + ":" + Language.Get("Lang.Alert.Required", "Lang.Volume") + "\r\n";
                        }
                        else if (DR["MONEY"] == DBNull.Value)
                        {
                            ss = ss + dr["WAYBILLNUM"].ToString() + ":" + Language.Get("Lang.Alert.Required", "Lang.Money") + "\r\n";
                        }
                        else
                        {
                            // Only rows that passed every check get their values copied and reach
                            // the table; unlike AddLine and DeleteLine, the table is not
                            // reassigned afterwards.
                            dr["NUMBEROFPIECES"] = Converter.Convert<string>(DR["NUMBEROFPIECES"]);
                            dr["MONEY"] = Converter.Convert<string>(DR["MONEY"]);
                            dr["WEIGHT"] = Converter.Convert<string>(DR["WEIGHT"]);
                            dr["VOLUME"] = Converter.Convert<string>(DR["VOLUME"]);
                            dr["MEMO"] = Converter.Convert<string>(DR["MEMO"]);
                            DataTable.Rows.Add(dr);
                        }

                    }

                    // Errors are collected over the whole sheet and shown together after the loop.
                    // Valid rows have already been added, so a partly bad file still imports its
                    // good rows.
                    if (!string.IsNullOrEmpty(ss))
                    {
                        TextWindow i = new TextWindow();
                        i.Text = ss;
                        i.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while reading or filling is reported with its message. Rows
                    // added before the failure stay in the table.
                    MessageBox.Show(Language.Get("Lang.ExcelError") + ex.Message);
                }
            }

        }

        /// <summary>
        /// 下载模板
        /// </summary>
        public void DownloadTemplate()
        {
            // Headers and order match the dictionary in Import, so a filled-in template maps back
            // column for column.
            List<ExcelGridTextColumn> templateColumns = new List<ExcelGridTextColumn>();
            templateColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Permission.R_WaybillNum"), "WAYBILLNUM"));
            templateColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.NumberOfPieces"), "NUMBEROFPIECES"));
            templateColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Weight"), "WEIGHT"));
            templateColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Volume"), "VOLUME"));
            templateColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Money"), "MONEY"));
            templateColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo"), "MEMO"));
            ExportUtils.DownloadTemplate(templateColumns, Language.Get("Lang.TotalCostImportTemplate"));
        }

        /// <summary>
        /// 增加行
        /// </summary>
        public void AddLine()
        {
            DataRow dr = DataTable.NewRow();
            // New rows start unchecked and with every other column empty, so they pass no
            // validation like imported rows do.
            dr["IsSelected"] = "False";
            DataTable.Rows.Add(dr);
            //显示新的数据
            DataTable = DataTable.DefaultView.ToTable();
        }

        /// <summary>
        /// 刪除行
        /// </summary>
        public void DeleteLine()
        {
            // Matching rows are gathered first and removed in a second loop, because removing
            // inside the indexed loop would shift later rows down and skip some.
            List<DataRow> ls = new List<DataRow>();
            for (int i = 0; i < DataTable.Rows.Count; i++)
            {
                // Compares text rather than the bool: a checked cell prints as "True", while an
                // unset cell from DBNull prints empty, so unchecked and never-touched rows both
                // stay.
                if (DataTable.Rows[i]["IsSelected"].ToString().Equals("True"))
                {
                    ls.Add(DataTable.Rows[i]);
                }
            }
            foreach (DataRow item in ls)
            {
                DataTable.Rows.Remove(item);
            }
            // Same rebinding step as AddLine; the previous selection in Row no longer belongs to
            // the new table.
            DataTable = DataTable.DefaultView.ToTable();
        }

        /// <summary>
        /// 根据关联的币别查询汇率
        /// </summary>
        private void SelectedCurrency()
        {
            // With no currency chosen, the lookup is skipped and the last exchange rate stays as
            // it was.
            if (!string.IsNullOrEmpty(_currency))
            {
                // Single quotes in the name are doubled so the value stays inside the SQL literal;
                // a name A'B is sent as 'A''B'.
                string sql = string.Format("select c.exchange_rate from t_currency c where c.name='{0}'", this._currency.Replace("'", "''"));
                var json = DataRequest.QueryDictionary(sql);
                // A null result, such as no matching currency, leaves ExchangeRate unchanged.
                // Otherwise the rate is read under the upper-case key EXCHANGE_RATE.
                if (json != null)
                {
                    ExchangeRate = Converter.Convert<decimal?>(json["EXCHANGE_RATE"]);
                }
            }
        }

    }
}
