/*
 * Runs a WPF bill inquiry screen. Query turns the filter fields into SQL with positional
 * parameters, runs it on a background worker and keeps the rows in the DataList table that the
 * grid binds to. Most commands either act on the current Row or on the rows whose IsSelected
 * column is true. They then open a dialog with values copied into its view model, or post JSON to
 * a server endpoint and patch the local table when the reply is "success". UpdateRow re-reads one
 * bill after a dialog or server change so dates and counts refresh in place, and SaveSelected and
 * Return share the SaveData table as a snapshot of the list. Paging bounds live in PageArgument,
 * which a type "1" query resets and each type "2" query moves forward by one block.
 */
using Controls;
using Controls.ViewModels;
using Core.Proxy;
using Primary.Ext;
using Primary.Models;
using Primary.Models.Settings;
using ColumnSettingModel = BRIVABEX.Models.Settings.ColumnSettingModel;
using Column = BRIVABEX.Models.Column;
using Primary.Utils;
using Primary.ViewModels.WIN;
using Primary.Views.FM;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using BRIVABEX.Models.Settings;
using MessageBox = System.Windows.MessageBox;
using DataGrid = System.Windows.Controls.DataGrid;

namespace Primary.ViewModels.FM
{
    /// <summary>
    /// Holds the filter fields, the result table and the commands for the bill inquiry page; every
    /// settable property raises a change notification under its own name through
    /// NotificationObject, so the bound view refreshes on each assignment.
    /// </summary>
    class BillInquiryPageViewModel : NotificationObject
    {

        #region 命令  
        /// <summary>
        /// The constructor creates each command once and binds it to a method of this class; the
        /// private setters keep the view from replacing them after construction.
        /// </summary>
        public DelegateCommand ReceivableCommand { get; private set; }

        public DelegateCommand ChangePeriodCommand { get; private set; }

        /// <summary>
        /// The string argument tells Query what to do with the result: "1" replaces the list and
        /// "2" appends to it. Any other value still fetches rows, but it moves no paging bounds and
        /// neither replaces nor appends them.
        /// </summary>
        public DelegateCommand<string> QueryCommand { get; private set; }

        public DelegateCommand AddCommand { get; private set; }

        public DelegateCommand ClientCommand { get; private set; }

        public DelegateCommand DeleteCommand { get; private set; }

        public DelegateCommand DetailedCommand { get; private set; }

        /// <summary>
        /// The command takes the grid itself, so Export can read the column setting id attached to
        /// that grid through ColumnManager.
        /// </summary>
        public DelegateCommand<DataGrid> ExportCommand { get; private set; }

        public DelegateCommand ReleaseCommand { get; private set; }

        /// <summary>
        /// Runs ExportDetailed, which reads BillTemplate to choose between the bill, merged and zip
        /// downloads.
        /// </summary>
        public DelegateCommand ExportDetailedCommand { get; private set; }
        public DelegateCommand ExportMergeDownloadCommand { get; private set; }
        public DelegateCommand ExportZipDownloadCommand { get; private set; }
        /// <summary>
        /// Removes checked rows from the local list only; the server is not called.
        /// </summary>
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }

        public DelegateCommand KeepSelectedItemCommand { get; private set; }

        /// <summary>
        /// SaveSelectedCommand and ReturnCommand work as a pair through SaveData: the first stores
        /// the checked rows and the second puts them back as the list.
        /// </summary>
        public DelegateCommand SaveSelectedCommand { get; private set; }

        public DelegateCommand ReturnCommand { get; private set; }

        /// <summary>
        /// Bound to Num, which moves NumberType one step through the three date modes each time it
        /// runs.
        /// </summary>
        public DelegateCommand NumCommand { get; private set; }

        public DelegateCommand CollectionCommand { get; private set; }

        /// <summary>
        /// Bound to UpdatePaymentStatus, which toggles each bill's payment status instead of
        /// setting one fixed value.
        /// </summary>
        public DelegateCommand PaymentStatusCommand { get; private set; }

        public DelegateCommand UpdateMemoCommand { get; private set; }
        #endregion

        #region 属性
        /// <summary>
        /// Filled once by the constructor with the three localized download labels.
        /// </summary>
        private List<IntEntry> _downLoadTemplate;
        /// <summary>
        /// The choices for the download selector; the chosen text lands in BillTemplate.
        /// </summary>
        public List<IntEntry> DownLoadTemplate
        {
            get
            {
                return _downLoadTemplate;
            }
            set
            {
                _downLoadTemplate = value;
                RaisePropertyChanged("DownLoadTemplate");
            }
        }

        /// <summary>
        /// Holds the label chosen from DownLoadTemplate, compared by text in ExportDetailed.
        /// </summary>
        private string _billTemplate;
        /// <summary>
        /// Must carry exactly the text the constructor put into DownLoadTemplate; a differently
        /// localized or edited string matches no branch in ExportDetailed, and nothing is
        /// downloaded.
        /// </summary>
        public string BillTemplate
        {
            get
            {
                return _billTemplate;
            }
            set
            {
                _billTemplate = value;
                RaisePropertyChanged("BillTemplate");
            }
        }

        /// <summary>
        /// Starts in receipt date mode. Num cycles this value, and Query compares it with the same
        /// three localized labels to choose which date column BeginDate and EndDate limit.
        /// </summary>
        private string _numberType = Language.Get("Lang.ReceiptDate");
        public string NumberType
        {
            get
            {
                return _numberType;
            }
            set
            {
                _numberType = value;
                RaisePropertyChanged("NumberType");
            }
        }
        /// <summary>
        /// Set only by the constructor, from the configured server address.
        /// </summary>
        private Visibility _isVisi;
        public Visibility IsVisi
        {
            get
            {
                return _isVisi;
            }
            set
            {
                _isVisi = value;
                RaisePropertyChanged("IsVisi");
            }
        }
        /// <summary>
        /// Chooses which number column Query searches with the Number text: 0 the waybill number, 1
        /// the transfer number, 2 either one. Any other value makes Query ignore Number entirely.
        /// </summary>
        private int _selectType;
        public int SelectType
        {
            get
            {
                return _selectType;
            }
            set
            {
                _selectType = value;
                RaisePropertyChanged("SelectType");
            }
        }
        /// <summary>
        /// Multi-line input with one waybill or transfer number per line; Query splits it, trims
        /// each line and may swap each entry for the number WaybillNumberRule returns.
        /// </summary>
        private string _number;
        public string Number
        {
            get
            {
                return _number;
            }
            set
            {
                _number = value;
                RaisePropertyChanged("Number");
            }
        }

        /// <summary>
        /// The row count of DataList. It is recomputed after each load and after
        /// RemoveSelectedItem, KeepSelectedItem and Return.
        /// </summary>
        private int _totalCount = 0;
        public int TotalCount
        {
            get
            {
                return _totalCount;
            }
            set
            {
                _totalCount = value;
                RaisePropertyChanged("TotalCount");
            }
        }
        /// <summary>
        /// Kept as text because it is filled from DataTable.Compute(...).ToString(). A sum over an
        /// empty table gives DBNull, which turns into an empty string rather than "0".
        /// </summary>
        private string _totalFee = "0";
        public string TotalFee
        {
            get
            {
                return _totalFee;
            }
            set
            {
                _totalFee = value;
                RaisePropertyChanged("TotalFee");
            }
        }

        /// <summary>
        /// Filled the same way as TotalFee, from the sum of bill_weight over every row in DataList.
        /// </summary>
        private string _totalWeight = "0";
        public string TotalWeight
        {
            get
            {
                return _totalWeight;
            }
            set
            {
                _totalWeight = value;
                RaisePropertyChanged("TotalWeight");
            }
        }
        /// <summary>
        /// A visibility string, "Visible" or "Collapsed", chosen by a permission in the constructor
        /// and passed on to the detail window as DetailBillVisi.
        /// </summary>
        private string _billVisi;
        public string BillVisi
        {
            get
            {
                return _billVisi;
            }
            set
            {
                _billVisi = value;
                RaisePropertyChanged("BillVisi");
            }
        }
        private bool _isDisplayM;
        public bool IsDisplayM
        {
            get
            {
                return _isDisplayM;
            }
            set
            {
                _isDisplayM = value;
                RaisePropertyChanged("IsDisplayM");
            }
        }

        /// <summary>
        /// Set to true inside DoWork before the request and back to false in RunWorkerCompleted,
        /// whether or not rows came back, so it spans the whole fetch.
        /// </summary>
        private bool _isLoading = false;
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// Filled by Client from the selection dialog. Query filters on ClientName, not on this id.
        /// </summary>
        private int? _clientId;
        public int? ClientId
        {
            get
            {
                return _clientId;
            }
            set
            {
                _clientId = value;
                RaisePropertyChanged("ClientId");
            }
        }
        /// <summary>
        /// Matched exactly but without regard to case, because Query upper-cases both this value
        /// and the name column.
        /// </summary>
        private string _clientName;
        public string ClientName
        {
            get
            {
                return _clientName;
            }
            set
            {
                _clientName = value;
                RaisePropertyChanged("ClientName");
            }
        }
        /// <summary>
        /// Starts as an empty string, so Query adds no memo filter until text is entered.
        /// </summary>
        public string _clientMemo = "";
        public string ClientMemo
        {
            get
            {
                return _clientMemo;
            }
            set
            {
                _clientMemo = value;
                RaisePropertyChanged("ClientMemo");
            }
        }
        /// <summary>
        /// Only the date part is used, formatted as yyyy-MM-dd; NumberType decides which date it
        /// limits.
        /// </summary>
        private DateTime? _beginDate;
        public DateTime? BeginDate
        {
            get
            {
                return _beginDate;
            }
            set
            {
                _beginDate = value;
                RaisePropertyChanged("BeginDate");
            }
        }

        private DateTime? _endDate;
        public DateTime? EndDate
        {
            get
            {
                return _endDate;
            }
            set
            {
                _endDate = value;
                RaisePropertyChanged("EndDate");
            }
        }

        /// <summary>
        /// One bill number per line; Query splits the text on CR or CRLF and trims each piece.
        /// </summary>
        private string _billNum;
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

        private string _waybillNum;
        public string WaybillNum
        {
            get
            {
                return _waybillNum;
            }
            set
            {
                _waybillNum = value;
                RaisePropertyChanged("WaybillNum");
            }
        }

        private string _transferNum;
        public string TransferNum
        {
            get
            {
                return _transferNum;
            }
            set
            {
                _transferNum = value;
                RaisePropertyChanged("TransferNum");
            }
        }

        /// <summary>
        /// Null means no payment status filter; any other value is matched exactly against
        /// bi.payment_status.
        /// </summary>
        private int? _paymentStatus;
        public int? PaymentStatus
        {
            get
            {
                return _paymentStatus;
            }
            set
            {
                _paymentStatus = value;
                RaisePropertyChanged("PaymentStatus");
            }
        }

        /// <summary>
        /// Null means no bill status filter; any other value is matched exactly against bi.status.
        /// </summary>
        private int? _status;
        public int? Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }

        /// <summary>
        /// The table behind the grid. Every command that acts on checked rows runs bool.Parse on
        /// the IsSelected cell, so each row needs text there that parses as a boolean. A DBNull
        /// cell becomes an empty string and makes bool.Parse throw.
        /// </summary>
        private DataTable _dataList;
        public DataTable DataList
        {
            get
            {
                return _dataList;
            }
            set
            {
                _dataList = value;
                RaisePropertyChanged("DataList");
            }
        }
        /// <summary>
        /// A snapshot written by SaveSelected and read back by Return.
        /// </summary>
        private DataTable _saveData;
        public DataTable SaveData
        {
            get
            {
                return _saveData;
            }
            set
            {
                _saveData = value;
                // Only a non-empty snapshot shows the return control. Assigning null or an empty
                // table leaves Visible as it was, so only Return hides it again.
                if (_saveData != null && _saveData.Rows.Count > 0)
                {
                    _visible = "Visible";
                    RaisePropertyChanged("Visible");
                }
                RaisePropertyChanged("SaveData");
            }
        }
        /// <summary>
        /// A visibility string for the return control; it starts hidden.
        /// </summary>
        private string _visible = "Collapsed";
        public string Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                _visible = value;
                RaisePropertyChanged("Visible");
            }
        }

        /// <summary>
        /// The grid's current item. Add, Detailed and Receivable act on this single row, while the
        /// other commands use the checked rows instead.
        /// </summary>
        private DataRowView _row;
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

        /// <summary>
        /// The size of the first page: a type "1" query sets RowsStart to this value. Later pages
        /// add a fixed 5000 rather than this value, so changing it alters only the first block.
        /// </summary>
        private int _pageCount = 5000;
        public int PageCount
        {
            get
            {
                return _pageCount;
            }
            set
            {
                _pageCount = value;
                RaisePropertyChanged("PageCount");
            }
        }

        /// <summary>
        /// Matched as a substring of the client's manager name.
        /// </summary>
        private string _manageName;
        public string ManageName
        {
            get
            {
                return _manageName;
            }
            set
            {
                _manageName = value;
                RaisePropertyChanged("ManageName");
            }
        }

        /// <summary>
        /// Matched as a substring of the client's settler name.
        /// </summary>
        private string _settler;
        public string Settler
        {
            get
            {
                return _settler;
            }
            set
            {
                _settler = value;
                RaisePropertyChanged("Settler");
            }
        }
        /// <summary>
        /// Matched exactly against the client's settlement mode.
        /// </summary>
        private string _settlementMode;
        public string SettlementMode
        {
            get
            {
                return _settlementMode;
            }
            set
            {
                _settlementMode = value;
                RaisePropertyChanged("SettlementMode");
            }
        }


        #endregion
        /// <summary>
        /// The server address decides whether IsVisi shows the controls bound to it, and the
        /// permission decides whether deferral and collection controls are visible.
        /// </summary>
        public BillInquiryPageViewModel()
        {


            // A plain string comparison against one fixed server address collapses the IsVisi
            // controls; every other configured value, even the same address written differently,
            // shows them.
            if (Language.Get("server.url") == "http://203.0.113.10:8011")
            {
                IsVisi = Visibility.Collapsed;
            }
            else
            {
                IsVisi = Visibility.Visible;
            }
            // The permission is checked once, here, so a permission change takes effect only when
            // a new view model is built.
            if (Core.Proxy.UserPermition.HasPermition("W_BillDeferredAndCollected"))
            {
                BillVisi = "Visible";
            }
            else
            {
                BillVisi = "Collapsed";
            }
            // Each command gets only an execute delegate and no can-execute check, so every
            // command stays enabled and each method checks its own input.
            QueryCommand = new DelegateCommand<string>(Query);
            AddCommand = new DelegateCommand(Add);
            DeleteCommand = new DelegateCommand(Delete);
            DetailedCommand = new DelegateCommand(Detailed);
            ReceivableCommand = new DelegateCommand(Receivable);
            ChangePeriodCommand = new DelegateCommand(ChangePeriod);
            ReleaseCommand = new DelegateCommand(Release);
            ReturnCommand = new DelegateCommand(Return);
            NumCommand = new DelegateCommand(Num);
            ExportCommand = new DelegateCommand<DataGrid>(Export);
            ExportDetailedCommand = new DelegateCommand(ExportDetailed);
            ExportMergeDownloadCommand = new DelegateCommand(ExportMergeDownload);
            ExportZipDownloadCommand = new DelegateCommand(ExportZipDownload);
            CollectionCommand = new DelegateCommand(Collection);
            PaymentStatusCommand = new DelegateCommand(UpdatePaymentStatus);
            UpdateMemoCommand = new DelegateCommand(UpdateMemo);
            ClientCommand = new DelegateCommand(Client);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            SaveSelectedCommand = new DelegateCommand(SaveSelected);
            // The three entries must match the labels compared in ExportDetailed, or a selection
            // will start no download.
            List<IntEntry> downloadList = new List<IntEntry> {
                new IntEntry{Name=Language.Get("Lang.BillDownload")},
                new IntEntry{Name=Language.Get("Lang.ZipDownload")},
                new IntEntry{Name=Language.Get("Lang.MergeDownload")}
            };
            // Assigning through the property raises DownLoadTemplate, so the selector receives the
            // three options.
            DownLoadTemplate = downloadList;

        }


        /// <summary>
        /// Builds the bill search from the filter fields and runs it on a background worker. The
        /// type "1" starts a fresh page and replaces the list; "2" fetches the next block and
        /// appends it.
        /// </summary>
        public void Query(string type)
        {
            // Exceptions thrown while the SQL is built appear in a message box here; exceptions
            // during the fetch are caught separately inside DoWork.
            try
            {
                // Parameters are positional, so each value must be added in the same order as its
                // "?" appears in whereSql; inserting a condition out of order shifts every later
                // binding.
                List<object> parameters = new List<object>();
                string whereSql = "";
                //客户
                if (!string.IsNullOrEmpty(ClientName))
                {
                    // Upper-casing both the value and the column makes the match ignore case, but
                    // surrounding spaces still have to match.
                    parameters.Add(ClientName.ToUpper());
                    whereSql += " and upper(c.name) = ?";
                }

                if (!string.IsNullOrEmpty(ClientMemo))
                {
                    // The client memo is compared exactly, apart from case, in the same way as the
                    // name.
                    parameters.Add(ClientMemo.ToUpper());
                    whereSql += " and upper(c.memo) = ?";
                }
                // Only one of the three date modes applies, chosen by comparing NumberType with
                // the localized labels, so the labels must match those set in Num.
                if (NumberType == Language.Get("Lang.ReceiptDate"))
                {
                    // Each bound is optional: a begin date alone gives an open-ended range, and
                    // with neither date this mode adds no condition.
                    if (BeginDate != null)
                    {
                        string payDateBeginSql = BeginDate == null ? null : BeginDate.Value.ToString("yyyy-MM-dd");
                        parameters.Add(payDateBeginSql);
                        // Dates are compared as "yyyy-MM-dd" strings, which sort the same as the
                        // dates, so the end date includes the whole of that day.
                        whereSql += " and to_char(bi.bill_date,'yyyy-MM-dd')>= ?";
                    }
                    if (EndDate != null)
                    {
                        string payDateEndSql = EndDate == null ? null : EndDate.Value.ToString("yyyy-MM-dd");
                        parameters.Add(payDateEndSql);
                        whereSql += " and to_char(bi.bill_date,'yyyy-MM-dd')<= ?";
                    }
                }
                // Creation date mode applies the same pair of string comparisons to bi.create_date
                // instead of bi.bill_date.
                if (NumberType == Language.Get("Lang.DateOfGeneration"))
                {
                    if (BeginDate != null)
                    {
                        string payDateBeginSql = BeginDate == null ? null : BeginDate.Value.ToString("yyyy-MM-dd");
                        parameters.Add(payDateBeginSql);
                        whereSql += " and to_char(bi.create_date,'yyyy-MM-dd')>= ?";
                    }
                    if (EndDate != null)
                    {
                        string payDateEndSql = EndDate == null ? null : EndDate.Value.ToString("yyyy-MM-dd");
                        parameters.Add(payDateEndSql);
                        whereSql += " and to_char(bi.create_date,'yyyy-MM-dd')<= ?";
                    }
                }
                // Business date mode filters through the bill's items and their orders instead of
                // a column on the bill itself.
                if (NumberType == Language.Get("Lang.BusinessDate"))
                {
                    if (BeginDate != null)
                    {
                        string payDateBeginSql = BeginDate == null ? null : BeginDate.Value.ToString("yyyy-MM-dd");
                        parameters.Add(payDateBeginSql);
                        // For the business date, a bill matches when any of its items belongs to
                        // an order created on or after the start date; the end date adds a second,
                        // independent membership test.
                        whereSql += string.Format(@"and bi.id in ((select ct.bill_id
                         from t_client_bill_item ct, t_order o
                        where ct.waybill_num = o.waybill_num
                          and to_char(o.create_date, 'yyyy-MM-dd')>=?))");
                    }
                    if (EndDate != null)
                    {
                        string payDateEndSql = EndDate == null ? null : EndDate.Value.ToString("yyyy-MM-dd");
                        parameters.Add(payDateEndSql);
                        whereSql += string.Format(@"and bi.id in ((select ct.bill_id
                         from t_client_bill_item ct, t_order o
                        where ct.waybill_num = o.waybill_num
                          and to_char(o.create_date, 'yyyy-MM-dd')<=?))");
                    }
                }
                //运单/转单
                List<string> Numbers = new List<string>();
                // Input of only spaces or line breaks skips the number filter altogether, so the
                // list passed to BuildInClause below is never empty.
                if (!string.IsNullOrWhiteSpace(Number))
                {
                    // Splitting on "\n" alone leaves a trailing "\r" on Windows line endings; the
                    // Trim below removes it, and blank lines are skipped.
                    string[] mu = Regex.Split(Number, "\n", RegexOptions.IgnoreCase);
                    foreach (string item in mu)
                    {
                        if (item.ToString().Trim().Equals(""))
                        {
                            continue;
                        }
                        string num = item.ToString().Trim();
                        // When the numbering rule yields a non-empty alternative number, that
                        // number replaces the typed one; otherwise the trimmed input is searched
                        // as entered.
                        string chanNo = WaybillNumberRule.ReturnNo(num);
                        if (!string.IsNullOrEmpty(chanNo))
                        {
                            num = chanNo;
                        }
                       
                        Numbers.Add(num);
                    }

                }

                // Example: two typed numbers with SelectType 2 add four parameters, first the two
                // waybill values and then the two transfer values.
                if (SelectType == 2)
                {
                    if (!string.IsNullOrWhiteSpace(Number))
                    {
                        // The waybill chunks are added to the parameter list before the transfer
                        // chunks, matching the order of {0} then {1} in the format string, so the
                        // same numbers are bound twice.
                        string waybillIn = BuildInClause(Numbers, "cbi .waybill_num", parameters);
                        string transferIn = BuildInClause(Numbers, "cbi .transfer_num", parameters);
                        whereSql += string.Format(@"and bi.id in (select cbi.bill_id from t_client_bill_item cbi where ({0} or {1})) ", waybillIn, transferIn);
                    }
                }
                else if (SelectType == 0)
                {
                    // SelectType 0 searches only the waybill column of the bill items.
                    if (!string.IsNullOrWhiteSpace(Number))
                    {
                        whereSql += string.Format(@"and bi.id in (select cbi.bill_id from t_client_bill_item cbi where ({0}))", BuildInClause(Numbers, "cbi.waybill_num", parameters));
                    }
                }
                else if (SelectType == 1)
                {
                    // SelectType 1 searches only the transfer column of the bill items.
                    if (!string.IsNullOrWhiteSpace(Number))
                    {
                        whereSql += string.Format(@"and  bi.id in (select cbi.bill_id from t_client_bill_item cbi where ({0}))", BuildInClause(Numbers, "cbi.transfer_num", parameters));
                    }
                }

                //账单
                List<string> billNum = new List<string>();
                if (!string.IsNullOrWhiteSpace(BillNum))
                {
                    // Bill numbers are split on CRLF or a lone CR, and each piece is trimmed, so
                    // blank lines add no placeholder.
                    string[] mu = Regex.Split(BillNum, "\r\n|\r", RegexOptions.IgnoreCase);
                    foreach (string item in mu)
                    {
                        if (item.ToString().Trim().Equals(""))
                        {
                            continue;
                        }
                        string num = item.ToString().Trim();
                        billNum.Add(num);
                    }
                    // The parentheses keep the "or" between chunks inside this condition. For
                    // example, 1500 bill numbers become two in-tests of 1000 and 500 joined by
                    // "or", and the joined test still sits behind a single "and".
                    whereSql += string.Format("and ({0})", BuildInClause(billNum, " bi.bill_num", parameters));
                }
                //账单的付款状态
                if (PaymentStatus != null)
                {
                    // The nullable value is added as the parameter for this placeholder; only a
                    // non-null status reaches here.
                    parameters.Add(PaymentStatus);
                    whereSql += " and bi.payment_status = ?";
                }
                //账单的状态
                if (Status != null)
                {
                    parameters.Add(Status);
                    whereSql += " and bi.status= ?";
                }

                //客户经办人
                if (!string.IsNullOrEmpty(ManageName))
                {
                    parameters.Add(ManageName);
                    // The value is bound as a parameter and wrapped in % on the database side, so
                    // a % or _ typed by the user still acts as a wildcard inside the pattern.
                    whereSql += string.Format(" and c.manager_name like '%'||?||'%'");
                }

                //客户结算人员
                if (!string.IsNullOrEmpty(Settler))
                {
                    parameters.Add(Settler);
                    whereSql += string.Format(" and c.settler_name like '%'||?||'%'");
                }
                if (!string.IsNullOrEmpty(SettlementMode))
                {
                    parameters.Add(SettlementMode);
                    // Settlement mode is an exact match, unlike the two name filters above.
                    whereSql += string.Format(" and c.settlement_mode=?");
                }

                // Users holding this permission see only bills whose client manager name equals
                // their own account.
                if (Core.Proxy.UserPermition.HasPermition("Q_Bill"))
                {
                    // This condition is added on top of any ManageName filter, so a user with this
                    // permission who types another manager's name gets no rows.
                    parameters.Add(Environmental.Account);
                    whereSql += " and c.manager_name= ?";
                }

                // A new query starts paging from PageCount with RowsEnd 0.
                if (type == "1")
                {

                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }
                // Paging moves forward 5000 rows: the old start becomes the end and the start
                // grows by 5000, so 0 to 5000 becomes 5000 to 10000.
                if (type == "2")
                {
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart = PageArgument.RowsStart + 5000;
                }
                // ConvertSql takes the page bounds, so the raw statement is expected to be wrapped
                // for paging; whereSql is appended after "where 1 = 1", so every fragment must
                // begin with "and".
                string sql = SqlUtils.ConvertSql($@"
                                          select bi.id, --账单ID
       bi.id bill_id,
       bi.create_date, --账单创建日期
       c.id client_id, --客户ID
       c.memo climemo, --客户备注
       concat(c.feature, c.name) client_name, --客户名称
       c.manager_name, --客户经办人
       nvl(p.pay_account, cp.pay_account) pay_account, --支付账号
       bi.bill_num, --账单编号
       bi.bill_type,
       bi.bill_amount, --账单金额
       bi.bill_weight, --账单重量
       bi.bill_count, --账单的订单数量
       bi.status, --账单状态
       bi.payment_status, --账单的付款状态
       c.settlement_mode, --客户的结算方式
       c.paydays, --客户的账期
       bi.bill_date, --账单的截止日期
       c.credit_limit, --客户的授信额度
       nvl(tob.unpublished, 0) TOTAL_AMOUNT, --未发布账单
       nvl(tob.wait_pay, 0) TOTAL_ARRE, --待付账单
       nvl(tob.unpublished, 0) + nvl(tob.wait_pay, 0) TOTAL_ARREARS_TWO, --未发布账单+待付账单
       (case
         when nvl(tob.unpublished, 0) + nvl(tob.wait_pay, 0) -
              nvl(ca.amount, 0) < 0 then
          0
         else
          nvl(tob.unpublished, 0) + nvl(tob.wait_pay, 0) - nvl(ca.amount, 0)
       end) TOTAL_ARREARS, --欠款汇总
       bi.create_user, --账单的创建人
       c.settler_name, --客户的结算人员
       ca.amount Customer_Balance, --客户的余额
       decode(bi.payment_status,
              0,
              null,
              to_char(bi.modify_date, 'YYYY-MM-DD HH24:MI:SS')) pay_update, --账单的核销日期
       ca.update_date, --客户余额更新日期
       bi.memo, --账单备注
       bi.extension, --延期次数
       bi.collection --催收次数
  from (select b.id,
               b.client_id,
               b.create_date,
               b.bill_num,
               b.status,
               b.payment_status,
               b.bill_date,
               b.create_user,
               b.modify_date,
               b.memo,
               b.bill_type,
               sum(i.amount) bill_amount,
               sum(i.weight) bill_weight,
               count(i.id) bill_count,
               (select count(distinct p.id)
                  from t_client_bill_processing p
                 where p.bill_id = b.id
                   and p.type = 1) extension, --延期次数
               (select count(distinct p.id)
                  from t_client_bill_processing p
                 where p.bill_id = b.id
                   and p.type = 2) collection --催收次数
          from t_client_bill b
         inner join t_client_bill_item i
            on b.id = i.bill_id
         group by b.id,
                  b.client_id,
                  b.create_date,
                  b.bill_num,
                  b.status,
                  b.payment_status,
                  b.bill_date,
                  b.create_user,
                  b.modify_date,
                  b.memo,
                  b.bill_type order by b.id desc) bi
 inner join t_client c
    on bi.client_id = c.id
  left join t_client_payment p
    on c.id = p.client_id
   and nvl(bi.bill_type, 0) = nvl(p.bill_type, 0)
  left join t_client_payment cp
    on c.id = cp.client_id
   and cp.bill_type is null
  left join t_cache_amount ca
    on nvl(p.pay_account, cp.pay_account) = ca.pay_account

  left join (select nvl(tcb.client_id, o.client_id) client_id,
                    sum(case
                          when tcb.amount is null then
                           o.total_amount
                        end) unpublished, --未发布账单
                    sum(case
                          when tcb.payment_status = 0 then
                           tcb.amount
                        end) wait_pay --待付账单
               from (select cb.client_id,
                            bi.waybill_num,
                            cb.payment_status,
                            cb.status,
                            bi.amount
                       from t_client_bill cb, t_client_bill_item bi
                      where cb.id = bi.bill_id) tcb
               full join t_order o
                 on o.waybill_num = tcb.waybill_num
                and o.client_id = tcb.client_id
              group by nvl(tcb.client_id, o.client_id)) tob
    on bi.client_id = tob.client_id
 where 1 = 1


{whereSql}", PageArgument.RowsStart, PageArgument.RowsEnd);

                // The query runs only when ConvertSql returns a non-empty string.
                if (!string.IsNullOrEmpty(sql))
                {
                    // Each call creates its own worker, and its handlers capture type, sql and
                    // parameters from this call.
                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += (sender, e) =>
                    {
                        try
                        {

                            if (type == "1")
                            {
                                // A new query empties the current list before fetching, so the
                                // grid shows no stale rows while loading.
                                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => this.DataList?.Clear()));
                            }
                            IsLoading = true;
                            // Passes IsSelectedDefaultFalse, where UpdateRow passes
                            // IsSelectedDefaultTrue; the option sets the starting value of each
                            // row's IsSelected column. The parameters go in as an array in the
                            // order they were added above.
                            DataTable dt = DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            // The table is passed through e.Result to RunWorkerCompleted, which
                            // runs after DoWork finishes.
                            e.Result = dt;
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show(ex.Message);
                        }
                    };
                    backgroundWorker.RunWorkerCompleted += (sender, e) =>
                    {
                        // When the query threw, e.Result stays null and the list and totals are
                        // left unchanged; only the loading flag is cleared.
                        DataTable dt = e.Result as DataTable;
                        if (dt != null)
                        {
                            if (type == "1")
                            {
                                this.DataList = dt;
                            }

                            if (type == "2")
                            {

                                // Appending needs DataList already filled by a type "1" query with
                                // the same columns, because ItemArray values are copied by
                                // position.
                                foreach (DataRow row in dt.Rows)
                                {
                                    // Appended rows are copied by value because a DataRow cannot
                                    // belong to two tables.
                                    DataList.Rows.Add(row.ItemArray);

                                }
                            }
                            // Totals are recomputed over the whole list after appending, so they
                            // cover every page loaded so far.
                            TotalCount = DataList.Rows.Count;
                            // Compute with the filter "true" sums over every row; for example,
                            // amounts of 10, 20.5 and 4 give the text "34.5".
                            TotalFee = DataList.Compute("sum(bill_amount)", "true").ToString();
                            TotalWeight = DataList.Compute("sum(bill_weight)", "true").ToString();
                        }
                        IsLoading = false;
                    };
                    // RunWorkerAsync returns at once, so Query returns before any data arrives,
                    // and the list and totals change later in the completed handler.
                    backgroundWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds an "in" test for a column from a list of values, adds one positional parameter
        /// per value, and returns the SQL fragment for the caller to embed.
        /// </summary>
        private static string BuildInClause(List<string> values, string column, List<object> parameters)
        {
            // Collects one "column in (?,?,...)" test per chunk.
            List<string> parts = new List<string>();
            // Values are split into groups of at most 1000 placeholders joined with "or", so 2500
            // numbers give three groups of 1000, 1000 and 500, each a separate "in (...)" test.
            for (int i = 0; i < values.Count; i += 1000)
            {
                List<string> chunk = values.Skip(i).Take(1000).ToList();
                // Only "?" placeholders go into the SQL text, one per value; the values themselves
                // are bound separately through parameters.
                parts.Add(column + " in (" + string.Join(",", chunk.Select(v => "?")) + ")");
                // Chunk values are appended to the shared parameter list in the same order their
                // placeholders appear, so positional binding stays aligned with the SQL text.
                parameters.AddRange(chunk);
            }
            // With no values the clause becomes "1 = 0", which matches nothing instead of
            // producing an empty "in ()" list that the database would reject.
            return parts.Count == 0 ? "1 = 0" : string.Join(" or ", parts);
        }

        /// <summary>
        /// Opens the client picker as a modal dialog. Only a true result copies the chosen id and
        /// name, so cancelling keeps the previous filter.
        /// </summary>
        public void Client()
        {
            ClientSelectWindow win = new ClientSelectWindow();
            var result = win.ShowDialog();
            if (result == true)
            {
                ClientId = win.ClientId;
                ClientName = win.ClientName;

            }
        }

        /// <summary>
        /// Opens the chargeback window for the current row. Bills with status 1 are refused, and
        /// the row leaves the list once the dialog returns true.
        /// </summary>
        public void Add()
        {
            try
            {
                // Without a current row the method only shows a prompt and does nothing else.
                if (Row == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // These locals share names with the class properties and hide them here, so the
                // dialog gets the row's values, not the filter fields.
                string BillNum = null;
                int? BillId = null;
                int? ClientId = null;
                string PayAccount = "";
                string ClientName = "";
                string BillType = "";
                if (Row != null)
                {
                    // The bill id is read as a non-nullable int, while the client id may be null.
                    BillId = Row["ID"].Convert<int>();
                    BillNum = Row["BILL_NUM"].Convert<string>();
                    ClientId = Row["CLIENT_ID"].Convert<int?>();
                    PayAccount = Row["PAY_ACCOUNT"].Convert<string>();
                    ClientName = Row["CLIENT_NAME"].Convert<string>();
                    BillType = Row["BILL_TYPE"].Convert<string>();
                    var status = Row["STATUS"].Convert<int?>();
                    var paystatus = Row["PAYMENT_STATUS"].Convert<int?>();
                    // Bills with status 1 are turned away with the unpublished message before any
                    // window opens.
                    if (status == 1)
                    {
                        MessageBox.Show(Language.Get("Lang.BillUnpublishNot"));
                        return;
                    }
                }
                // The values are pushed into the dialog's view model before ShowDialog, so they
                // are in place when the window opens. The casts rely on the window's DataContext
                // being an AddChargebackViewModel.
                AddChargebackWindow win = new AddChargebackWindow();
                (win.DataContext as AddChargebackViewModel).ClientId = ClientId;
                (win.DataContext as AddChargebackViewModel).ClientName = ClientName;
                (win.DataContext as AddChargebackViewModel).PayAccount = PayAccount;
                (win.DataContext as AddChargebackViewModel).BillNum = BillNum;
                (win.DataContext as AddChargebackViewModel).BillId = BillId;
                (win.DataContext as AddChargebackViewModel).BillType = BillType;
                var result = win.ShowDialog();
                if (result == true)
                {
                    // Row.Row is the DataRow inside DataList that the current DataRowView wraps;
                    // removing it takes the bill out of the grid without reloading.
                    DataList.Rows.Remove(Row.Row);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Deletes the checked bills. Any checked bill already paid, with payment status 1, stops
        /// the whole request and lists those bills, so nothing is deleted until they are unchecked.
        /// </summary>
        public void Delete()
        {

            try
            {
                // If DataList is null, rows is null and the method does nothing, without a prompt.
                List<DataRow> rows = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (rows != null && rows.Count() > 0)
                {
                    var msg = "";
                    // Nothing is sent until the user confirms with OK.
                    var result = MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Bill"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.OK)
                    {
                        // list holds the request body items; list2 keeps the matching DataRows so
                        // they can be removed locally once the server agrees.
                        List<Object> list = new List<object>();
                        List<DataRow> list2 = new List<DataRow>();
                        foreach (var row in rows)
                        {
                            var status = row["PAYMENT_STATUS"].Convert<int?>();
                            if (status == 1)
                            {
                                msg += (Language.Get("Lang.BillNumber") + ":" + row["BILL_NUM"]?.ToString()) + "" + Language.Get("Lang.Paid") + "\r\n";
                                continue;
                            }
                            // Each id becomes its own object, so two bills serialize as
                            // [{"id":5},{"id":7}].
                            Dictionary<string, long> idList = new Dictionary<string, long>();
                            // The ID cell is parsed from its text form as a long, so a DBNull or
                            // non-numeric ID throws and the outer catch reports it.
                            idList.Add("id", long.Parse(row["ID"].ToString()));
                            list.Add(idList);
                            list2.Add(row);
                        }
                        try
                        {
                            if (!string.IsNullOrEmpty(msg))
                            {
                                MessageBox.Show(msg);
                                return;
                            }
                            var json = JsonConvert.SerializeObject(list);
                            // 5 * 60 * 1000 gives 300000, passed as the request timeout; the other
                            // posts in this class use the same value.
                            Result<int?> res = DataRequest.Post<int?>("/fm/clientBill/delete", json, timeout: 5 * 60 * 1000);

                            // Only the exact status text "success" counts as done; any other
                            // status shows the server's message and leaves the list unchanged.
                            if (res.Status == "success")
                            {
                                Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                foreach (var row in list2)
                                {
                                    DataList.Rows.Remove(row);

                                }
                                // Rebuilding the table from its default view gives the grid a new
                                // DataTable instance, so the binding refreshes after rows are
                                // removed.
                                DataList = DataList.DefaultView.ToTable();
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + res.Message);
                            }
                        }
                        catch (Exception ex)
                        {

                            MessageBox.Show(ex.Message);
                            return;
                        }

                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Opens a detail window for the current row without waiting for it to close.
        /// </summary>
        public void Detailed()
        {
            try
            {
                if (Row != null)
                {
                    // The id is read as int? and widened to long? for the detail view model, with
                    // null passed on as null.
                    int? Id = Row["ID"].Convert<int?>();

                    DetailedBillInquiryWindow win = new DetailedBillInquiryWindow();
                    (win.DataContext as DetailedBillInquiryViewModel).Id = Id == null ? null : (long?)Id;
                    (win.DataContext as DetailedBillInquiryViewModel).ClientId = Row["CLIENT_ID"].Convert<int?>();
                    (win.DataContext as DetailedBillInquiryViewModel).ClientName = Row["CLIENT_NAME"].Convert<string>();
                    (win.DataContext as DetailedBillInquiryViewModel).DeductionDateDetails = Row["BILL_DATE"].Convert<DateTime?>();
                    (win.DataContext as DetailedBillInquiryViewModel).BillNumber = Row["BILL_NUM"].Convert<string>();
                    (win.DataContext as DetailedBillInquiryViewModel).BillingAmount = Row["BILL_AMOUNT"].Convert<decimal?>();
                    (win.DataContext as DetailedBillInquiryViewModel).BillingStatus = Row["STATUS"].Convert<int?>();
                    (win.DataContext as DetailedBillInquiryViewModel).PaymentStatus = Row["PAYMENT_STATUS"].Convert<int?>();
                    (win.DataContext as DetailedBillInquiryViewModel).Memo = Row["MEMO"].Convert<string>();
                    (win.DataContext as DetailedBillInquiryViewModel).ClientId = Row["CLIENT_ID"].Convert<int?>();
                    (win.DataContext as DetailedBillInquiryViewModel).DetailBillVisi = BillVisi;
                    // Show is non-modal, so several detail windows can be open at once, and this
                    // list is not reloaded when they close.
                    win.Show();
                }
                else
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the receivable dialog for the current row with the bill id, client, bill type,
        /// amount and payment status.
        /// </summary>
        public void Receivable()
        {
            if (Row == null)
            {
                System.Windows.MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            // Each cell is turned to text with ToString and then converted to the type the
            // receivable view model expects.
            ReceivableWindow win = new ReceivableWindow();

            (win.DataContext as ReceivableViewModel).BillId = Row["ID"].ToString().Convert<int>();
            (win.DataContext as ReceivableViewModel).ClientId = Row["CLIENT_ID"].ToString().Convert<int>();
            (win.DataContext as ReceivableViewModel).BillType = Row["BILL_TYPE"].ToString();
            (win.DataContext as ReceivableViewModel).AmountReceivable = Row["BILL_AMOUNT"].ToString().Convert<decimal>();
            (win.DataContext as ReceivableViewModel).BillStatus = Row["PAYMENT_STATUS"].ToString().Convert<string>();

            // The dialog's result is not read and the row is not reloaded afterwards.
            win.ShowDialog();
        }

        public void ChangePeriod()
        {
            try
            {
                // Only the first checked bill is extended; its paid status, date and memo are
                // read from that checked row.
                var list = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["BILL_ID"].ToString())?.ToList();
                if (list.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                var checkedRow = DataList.AsEnumerable().First(i => bool.Parse(i["IsSelected"].ToString()));
                // A paid bill, with payment status 1, cannot have its period changed.
                if (checkedRow["PAYMENT_STATUS"].Convert<int?>() == 1)
                {
                    MessageBox.Show(Language.Get("Lang.BillPaid"));
                    return;
                }
                ChangePeriodWindow win = new ChangePeriodWindow();
                string billId = "";
                // Only the first checked id is used, even when several bills are checked.
                billId = list[0].ToString();
                (win.DataContext as ChangePeriodWindowViewModel).BillId = billId;
                (win.DataContext as ChangePeriodWindowViewModel).BillDate = checkedRow["BILL_DATE"].Convert<DateTime?>();
                (win.DataContext as ChangePeriodWindowViewModel).Memo = checkedRow["MEMO"].Convert<string>();
                // Loads the earlier extension records for this bill: type 1 in the processing
                // table, the same type the main query counts as extensions.
                var sql = @"select t.bill_date,
                                                       t.modify_user,
                                                       t.modify_date,
                                                       t.memo from T_CLIENT_BILL_PROCESSING t where t.type=1 and t.bill_id = ?";


                // billId is bound as text to the single placeholder.
                var dt = DataRequest.Query(sql, new object[] { billId }, DataColumnUtils.IsSelectedDefaultFalse, true);
                // A log is handed over only when there is at least one record; otherwise the
                // dialog keeps its own DataLog value.
                if (dt.Rows.Count > 0)
                {
                    (win.DataContext as ChangePeriodWindowViewModel).DataLog = dt;
                }
                (win.DataContext as ChangePeriodWindowViewModel).Isbool = false;
                var result = win.ShowDialog();
                if (result == true)
                {
                    // After the dialog confirms, the row is reloaded from the database so the
                    // changed date and the extension count show.
                    UpdateRow(billId.Convert<int?>());
                }
            }
            catch
            {
                // Any failure, including a null DataList, shows only the retry message, and the
                // exception text is discarded.
                MessageBox.Show(Language.Get("Lang.Retry"));
                return;
            }

        }

        /// <summary>
        /// Publishes the checked bills in a single request and, on success, sets their local status
        /// to 2 without reloading.
        /// </summary>
        private void Release()
        {
            try
            {
                // Without a loaded list the method prompts instead of posting.
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // IDs are sent as text, so two checked bills post as ["12","15"].
                var list = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString())?.ToList();
                if (list.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                var json = JsonConvert.SerializeObject(list);
                Result<object> result = DataRequest.Post<object>("/fm/clientBill/release", json, timeout: 5 * 60 * 1000);
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.ReleasedSuccess"));
                    // Each id scans DataList until its first match, so n checked bills over m rows
                    // take at most n times m comparisons.
                    foreach (var id in list)
                    {
                        foreach (DataRow data in DataList.Rows)
                        {
                            if (data["ID"].ToString() == id.ToString())
                            {
                                data["STATUS"] = 2;
                                break;
                            }

                        }

                    }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.DoFailed") + " " + result.Message);
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sends one collection record, type 2, per checked bill. Unpublished bills, status 1, are
        /// skipped and reported; a thrown request stops the loop and discards collected messages.
        /// </summary>
        public void Collection()
        {
            try
            {
                var msg = "";
                // A null DataList throws here, and the outer catch shows the message.
                List<DataRow> list = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))?.ToList();
                if (list != null && list.Count > 0)
                {
                    foreach (DataRow data in list)
                    {
                        if (data["STATUS"].ToString().Convert<int?>() == 1)
                        {
                            msg += Language.Get("Lang.CollectionFailed") + ":" + Language.Get("Lang.BillNumber") + "[" + data["BILL_NUM"].ToString() + "]:" + Language.Get("Lang.BillUnpublish") + "\r\n";
                            continue;
                        }
                        // deadline and memo repeat the bill's current date and memo; type 2 marks
                        // the record as a collection, the type the main query counts as
                        // collections.
                        var json = JsonConvert.SerializeObject(new
                        {
                            billId = data["ID"].ToString().Convert<int?>(),
                            type = 2,
                            deadline = data["BILL_DATE"].Convert<DateTime?>(),
                            billStatus = data["STATUS"].ToString().Convert<int?>(),
                            memo = data["MEMO"].ToString().Convert<string>()
                        });
                        try
                        {
                            // One request is sent per bill, so a partial failure leaves earlier
                            // bills already recorded.
                            Result<int?> result = DataRequest.Post<int?>("/fm/clientBill/addBillProcessing", json, timeout: 5 * 60 * 1000);
                            if (result.Status == "success")
                            {
                                // Reloading the row picks up the new collection count computed by
                                // the query.
                                UpdateRow(data["ID"].ToString().Convert<int?>());
                            }

                            else
                            {
                                // A rejected request is added to the message list and the loop
                                // goes on to the next bill.
                                msg += Language.Get("Lang.CollectionFailed") + ":" + Language.Get("Lang.BillNumber") + "[" + data["BILL_NUM"].ToString() + "]:" + result.Message + "\r\n";
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(Language.Get("Lang.BillNumber") + "[" + data["BILL_NUM"].ToString() + "]:" + ex.Message);
                            return;
                        }
                    }

                    if (!string.IsNullOrEmpty(msg))
                    {
                        // All skipped and failed bills appear together in one text window after
                        // the loop.
                        TextWindow win = new TextWindow();
                        win.Text = msg;
                        win.ShowDialog();
                    }
                    else
                    {
                        // The success toast appears only when no bill was skipped or rejected.
                        Toast.Show(Language.Get("Lang.CollectionSuccess"));
                    }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Edits the memo of the first checked bill through a dialog, then reloads that bill's row.
        /// </summary>
        public void UpdateMemo()
        {
            try
            {
                // With no list loaded the method returns without any prompt.
                if (DataList == null)
                {
                    return;
                }

                // BILL_ID and ID hold the same value, because the query selects bi.id under both
                // names.
                var list = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["BILL_ID"].ToString())?.ToList();
                if (list.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }

                UpdateMemoWindow win = new UpdateMemoWindow();
                string billId = "";
                billId = list[0].ToString();
                (win.DataContext as UpdateMemoViewModel).BillId = billId;
                (win.DataContext as UpdateMemoViewModel).Memo = DataList.AsEnumerable().First(i => bool.Parse(i["IsSelected"].ToString()))["MEMO"].Convert<string>();
                var result = win.ShowDialog();
                if (result == true)
                {
                    // A true dialog result reloads the row so the new memo shows.
                    UpdateRow(billId.Convert<int?>());
                }
            }
            catch (Exception)
            {

                // The exception is rethrown unchanged, so errors here reach the command's caller
                // instead of a message box.
                throw;
            }



        }

        /// <summary>
        /// Toggles the payment status of each checked published bill whose amount is zero or less:
        /// 0 is sent as 1 and any other value is sent as 0. Bills with a positive amount are
        /// rejected.
        /// </summary>
        public void UpdatePaymentStatus()
        {
            try
            {
                var msg = "";
                // A null DataList throws here, and the catch below shows the full exception text.
                List<DataRow> list = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))?.ToList();

                if (list != null && list.Count > 0)
                {
                    foreach (DataRow data in list)
                    {
                        if (data["STATUS"].ToString().Convert<int?>() == 1)
                        {
                            msg += Language.Get("Lang.UpdateFailed") + ":" + Language.Get("Lang.BillNumber") + "[" + data["BILL_NUM"].ToString() + "]:" + Language.Get("Lang.BillUnpublish") + "\r\n";
                            continue;
                        }
                        // A null amount compared with 0 is false, so an empty amount passes this
                        // check as well. For example, 0 and -3 pass, while 12.50 is rejected.
                        if (data["BILL_AMOUNT"].ToString().Convert<decimal?>() > 0)
                        {
                            msg += Language.Get("Lang.UpdateFailed") + ":" + Language.Get("Lang.BillNumber") + "[" + data["BILL_NUM"].ToString() + "]:" + Language.Get("Lang.UpdatePayStatusFail") + "\r\n";
                            continue;
                        }
                        // Example: payment status 0 sends 1, while 1, any other value or an empty
                        // cell sends 0.
                        int status = 0;
                        if (data["PAYMENT_STATUS"].ToString().Convert<int?>() == 0)
                        {
                            status = 1;
                        }
                        // The request carries the bill's own date and memo back unchanged, with
                        // only the new status.
                        var json = JsonConvert.SerializeObject(new
                        {
                            billId = data["BILL_ID"].ToString().Convert<int?>(),
                            deadline = data["BILL_DATE"].ToString().Convert<DateTime?>(),
                            memo = data["MEMO"].ToString().Convert<string>(),
                            status = status
                        });
                        // One request is sent per eligible bill, so a failure leaves earlier bills
                        // already changed.
                        Result<object> result = DataRequest.Post<object>("/fm/clientBill/update", json, timeout: 5 * 60 * 1000);
                        if (result.Status == "success")
                        {
                            // On success only the local PAYMENT_STATUS cell is patched, matched by
                            // the BILL_ID text; the row is not reloaded.
                            foreach (DataRow data2 in DataList.Rows)
                            {
                                if (data2["BILL_ID"].ToString() == data["BILL_ID"].ToString())
                                {
                                    data2["PAYMENT_STATUS"] = status;
                                    break;
                                }

                            }

                        }
                        else
                        {
                            msg += Language.Get("Lang.UpdateFailed") + ":" + Language.Get("Lang.BillNumber") + "[" + data["BILL_NUM"].ToString() + "]:" + result.Message + "\r\n";
                        }
                    }

                    if (!string.IsNullOrEmpty(msg))
                    {
                        TextWindow win = new TextWindow();
                        win.Text = msg;
                        win.ShowDialog();
                    }
                    else
                    {
                        Toast.Show(Language.Get("Lang.UpdateSuccess"));
                    }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                }
            }
            catch (Exception ex)
            {

                // ex.ToString() shows the exception type and stack trace, not just the message.
                MessageBox.Show(ex.ToString());
            }

        }

        /// <summary>
        /// Cycles through the date modes: receipt date, then creation date, then business date,
        /// then back. Any other value is left unchanged.
        /// </summary>
        public void Num()
        {
            // Each branch returns right after changing the mode, so one call moves exactly one
            // step.
            if (NumberType == Language.Get("Lang.ReceiptDate"))
            {
                NumberType = Language.Get("Lang.DateOfGeneration");
                return;
            }
            else if (NumberType == Language.Get("Lang.DateOfGeneration"))
            {
                NumberType = Language.Get("Lang.BusinessDate");
                return;
            }
            else if (NumberType == Language.Get("Lang.BusinessDate"))
            {
                NumberType = Language.Get("Lang.ReceiptDate");
                return;
            }
        }

        /// <summary>
        /// Exports DataList through a non-modal export window, using the saved column settings for
        /// this grid when there are any and a fixed default column list otherwise.
        /// </summary>
        private void Export(DataGrid grid)
        {
            if (DataList == null || DataList.Rows.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            //这个是为了我们是否设置了动态列
            string columnSettingName = (string)grid.GetValue(ColumnManager.IdProperty);
            // The saved settings map each grid id to its list of columns.
            ColumnSettingModel columnModel = SerializeUtils.Deserialize<ColumnSettingModel>();
            List<Column> columns = new List<Column>();
            // A grid with no ColumnManager id, or with no saved entry under its id, falls back to
            // the default columns below.
            if (columnModel != null && columnSettingName != null && columnModel.Setting.ContainsKey(columnSettingName))
            {
                columns = columnModel.Setting[columnSettingName];
            }
            List<Export.ExcelGridTextColumn> listsColumn = new List<Export.ExcelGridTextColumn>();
            foreach (Column item in columns)
            {
                // Each saved column carries a header and a path; the path names the DataList
                // column exported under that header.
                listsColumn.Add(new Export.ExcelGridTextColumn(item.Header,
                    item.Path));
            }
            // The defaults apply only when no saved columns were found.
            if (listsColumn.Count.Equals(0))
            {
                if (DataList == null || DataList.Columns.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                    return;
                }

                // The default order fixes the spreadsheet column order, starting with the creation
                // date.
                listsColumn.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.DateOfGeneration"), "CREATE_DATE"));
                listsColumn.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.ClientName"), "CLIENT_NAME"));
                listsColumn.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.BillNumber"), "BILL_NUM"));
                listsColumn.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.BillingAmount"), "BILL_AMOUNT"));
                listsColumn.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.QuantityOfOrder"), "BILL_COUNT"));
                // Status codes are turned into display text through the resource lookup, so the
                // export shows names instead of numbers.
                listsColumn.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.BillingStatus"), "STATUS", value =>
                {
                    return ResourceUtils.Status("BillStatus", value);
                }));
                listsColumn.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.PaymentStatus"), "PAYMENT_STATUS", value =>
                {
                    return ResourceUtils.Status("PaymentStatus", value);
                }));
                listsColumn.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.HandlePerson"), "MANAGER_NAME"));

                listsColumn.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Settler"), "SETTLER_NAME"));
            }

            // The export window receives the DataList table itself along with the column list.
            ExportWindow win = new ExportWindow();
            (win.DataContext as ExportViewModel).DataSouce = DataList;
            (win.DataContext as ExportViewModel).Columns = listsColumn;
            (win.DataContext as ExportViewModel).Name = Language.Get("Lang.BillInquiry");
            win.Show();
        }
        /// <summary>
        /// Picks the download form from the selected template label; a label matching none of the
        /// three does nothing.
        /// </summary>
        private void ExportDetailed()
        {
            // Choosing the bill download asks for a spreadsheet, billType 1.
            if (BillTemplate == Language.Get("Lang.BillDownload"))
            {
                DetailTemplate(1);
            }
            if (BillTemplate == Language.Get("Lang.MergeDownload"))
            {
                ExportMergeDownload();
            }
            if (BillTemplate == Language.Get("Lang.ZipDownload"))
            {
                ExportZipDownload();
            }


        }

        /// <summary>
        /// Requests the zip form for the checked bills.
        /// </summary>
        public void ExportZipDownload()
        {

            DetailTemplate(0);
        }
        /// <summary>
        /// Checks that the checked bills belong to one client and that their items join to orders,
        /// then requests the merged spreadsheet.
        /// </summary>
        public void ExportMergeDownload()
        {
            try
            {
                List<DataRow> list = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))?.ToList();
                if (list.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }

                // Merged download needs every checked bill to belong to one client, so grouping by
                // client id must produce a single group.
                var li = list.GroupBy(x => x["CLIENT_ID"]).Select(x => x.First()).ToList();

                // Two or more clients among the checked rows stop the download with a prompt.
                if (li.Count > 1)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheOne"));
                    return;
                }
                List<string> billNum = new List<string>();

                // With a single client group this keeps every checked row's bill number.
                foreach (DataRow data in list)
                {
                    if (data["CLIENT_ID"].ToString() == li[0]["CLIENT_ID"].ToString())
                    {
                        billNum.Add(data["BILL_NUM"].ToString());
                    }
                }
                // Bill numbers are put inside the SQL text, so each single quote is doubled to
                // stay inside the string literal.
                var str = string.Join("','", billNum.Select(n => n.Replace("'", "''")));
                // The quoted numbers become one in-list that both the detail query and the two
                // fallback queries reuse.
                var whereSqlSub = string.Format("t.bill_num in ('{0}')", str);
                var sql = string.Format(@"select t.bill_num,
                                                   i.waybill_num,
                                                   i.transfer_num,
                                                   i.weight,
                                                   i.amount,
                                                   o.discount,
                                                   i.des,
                                                   o.create_date,
                                                   o.refer_num,
                                                   o.insurance_fee,
                                                   e.name express_name,
                                                   (SELECT listagg(name, ',') within group(order by name)
                                                      FROM T_ORDER_CARGO oc
                                                     where oc.order_id = o.id
                                                     group by oc.order_id) goodsName,
                                                   (SELECT listagg(alias, ',') within group(order by name)
                                                      FROM T_ORDER_CARGO oc
                                                     where oc.order_id = o.id
                                                     group by oc.order_id) goodsAlias,
                                                     o.memo
                                              from T_CLIENT_BILL t, t_client_bill_item i, t_order o, t_express_model e
                                             where t.id = i.bill_id
                                               and i.waybill_num = o.waybill_num
                                               and o.express_model_code = e.code
                                               and {0} order by o.create_date desc", whereSqlSub);
                // The merged file is requested only when at least one bill item joins to an order
                // and an express model; otherwise the items with no matching order are listed.
                DataTable dt = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultTrue, true);
                // The rows of dt are not used; only whether there is at least one decides what
                // happens next.
                if (dt.Rows.Count > 0)
                {
                    // DetailTemplate reads the checked ids again on its own, instead of the bill
                    // numbers gathered here.
                    DetailTemplate(2);
                }
                else
                {
                    // Lists every waybill on the checked bills, whether or not an order exists for
                    // it.
                    var sql2 = string.Format(@" select c.waybill_num
                                                              from t_client_bill t, t_client_bill_item c
                                                             where t.id = c.bill_id
                                                               and {0}", whereSqlSub);
                    // Lists the waybills among those that do have an order.
                    var sql3 = string.Format(@"select o.waybill_num
                                                              from t_order o
                                                             where o.waybill_num in
                                                                   (select c.waybill_num
                                                                      from t_client_bill t, t_client_bill_item c
                                                                     where t.id = c.bill_id
                                                                       and {0})", whereSqlSub);
                    DataTable dt1 = DataRequest.Query(sql2, true);
                    DataTable dt2 = DataRequest.Query(sql3, true);
                    // Items missing from the order table are found as the set difference between
                    // bill waybills and order waybills.
                    var list2 = dt1.AsEnumerable().Except(dt2.AsEnumerable(), DataRowComparer.Default).ToList();
                    // Example: bill waybills A, B and C with orders for A and C leave B, which is
                    // listed as having no order.
                    if (list2.Count > 0)
                    {
                        string ss = "";
                        foreach (DataRow data in list2)
                        {
                            // Column 0 is the waybill number selected by the fallback query.
                            ss += data[0].ToString() + ":" + Language.Get("Lang.Validate.OrderNotFound") + "\r\n";
                        }
                        if (!string.IsNullOrEmpty(ss))
                        {
                            TextWindow win = new TextWindow();
                            win.Text = ss;
                            win.ShowDialog();
                        }
                    }
                }


            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Asks the server to build the file for the checked bill ids. The billType 0 gives a zip
        /// archive, and 1 or 2 give a spreadsheet; the result arrives as base64 text.
        /// </summary>
        public void DetailTemplate(int billType)
        {
            try
            {
                // IDs are sent as text, read from the ID column of each checked row.
                var list = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))?.Select(i => i["ID"].ToString()).ToList();
                if (list == null || list.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // Example: two checked ids with billType 2 serialize as
                // {"ids":["12","15"],"billType":2}.
                var obj = new
                {
                    ids = list,
                    billType = billType
                };
                var json = JsonConvert.SerializeObject(obj);
                Result<object> result = DataRequest.Post<object>("/fm/clientBill/downloadExecl", json, timeout: 5 * 60 * 1000);
                if (result.Status == "success")
                {
                    SaveFileDialog sfd = new SaveFileDialog
                    {
                        Filter = "Excel文件|*.xls;*.xlsx",
                        RestoreDirectory = true

                    };
                    // The file name adds the current date as yyyyMMdd to the localized label, with
                    // .zip for billType 0 and .xlsx otherwise.
                    if (billType == 0)
                    {
                        sfd.FileName = Language.Get("Lang.BillingDetails") + DateTime.Now.ToString("yyyyMMdd") + ".zip";
                    }
                    else
                    {
                        sfd.FileName = Language.Get("Lang.BillingDetails") + DateTime.Now.ToString("yyyyMMdd") + ".xlsx";
                    }

                    // This is the Windows Forms save dialog, so its result is compared with
                    // DialogResult.OK.
                    if (sfd.ShowDialog() == DialogResult.OK)
                    {
                        // Data is cast to string, and the base64 text is decoded into the raw file
                        // bytes.
                        string obj2 = (string)result.Data;
                        byte[] buffer = Convert.FromBase64String(obj2);
                        // An existing file at the chosen path is deleted first; WriteAllBytes then
                        // writes the decoded bytes.
                        if (System.IO.File.Exists(sfd.FileName))
                        {
                            System.IO.File.Delete(sfd.FileName);
                        }
                        System.IO.File.WriteAllBytes(sfd.FileName, buffer);
                        // The file is opened only if the user answers Yes.
                        if (System.Windows.MessageBox.Show(Language.Get("Lang.DownloadCompletedOpenNow"), Language.Get("Lang.Title.Alert"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            // Process.Start with a file path opens it in the program associated
                            // with its extension.
                            Process.Start(sfd.FileName);
                        }
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.DownLoadFailed") + result.Message);
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Removes checked rows from the current list only; nothing is deleted on the server, and
        /// the totals are recomputed.
        /// </summary>
        public void RemoveSelectedItem()
        {

            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }

                // ToList takes the checked rows first, so removing them below does not change a
                // collection that is still being enumerated.
                List<DataRow> list = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))?.ToList();

                foreach (var item in list)
                {
                    DataList.Rows.Remove(item);
                }
                // Totals are recomputed over the rows that remain.
                TotalCount = DataList.Rows.Count;
                TotalFee = DataList.Compute("sum(bill_amount)", "true").ToString();
                TotalWeight = DataList.Compute("sum(bill_weight)", "true").ToString();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Replaces the list with a copy holding only the checked rows, so the others can be
        /// brought back only by querying again.
        /// </summary>
        public void KeepSelectedItem()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }

                List<DataRow> list = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))?.ToList();
                DataTable saveData = new DataTable();
                // Clone copies the columns but no rows, so the ItemArray values added below line
                // up by position.
                saveData = DataList.Clone();
                foreach (var item in list)
                {
                    saveData.Rows.Add(item.ItemArray);

                }
                // Assigning a new table gives the grid a fresh DataList instance; the rows dropped
                // here can come back only through a new query.
                DataList = saveData;
                TotalCount = DataList.Rows.Count;
                TotalFee = DataList.Compute("sum(bill_amount)", "true").ToString();
                TotalWeight = DataList.Compute("sum(bill_weight)", "true").ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Copies the checked rows aside; a non-empty copy makes the return control visible through
        /// Visible.
        /// </summary>
        public void SaveSelected()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }

                List<DataRow> list = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))?.ToList();
                DataTable saveData = new DataTable();
                // Clone copies the column layout so the checked rows can be copied in by value.
                saveData = DataList.Clone();
                foreach (var item in list)
                {
                    saveData.Rows.Add(item.ItemArray);

                }
                // Assigning through the property shows the return control when at least one row
                // was copied.
                SaveData = saveData;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Restores the list saved by SaveSelected and hides the return control again.
        /// </summary>
        public void Return()
        {
            try
            {
                // The list becomes the SaveData table itself, not a copy, so later removals from
                // the list also change the saved snapshot until SaveSelected runs again.
                DataList = SaveData;
                Visible = "Collapsed";
                TotalCount = DataList.Rows.Count;
                TotalFee = DataList.Compute("sum(bill_amount)", "true").ToString();
                TotalWeight = DataList.Compute("sum(bill_weight)", "true").ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// Reloads one bill with the same columns as the main query and copies the values into
        /// every matching row in place, keeping its position in the grid.
        /// </summary>
        void UpdateRow(int? id)
        {
            int? Id = id;
            // A null id leaves the list untouched.
            if (Id == null)
            {
                return;
            }

            // id is written into the text as a quoted literal instead of being bound, and
            // ConvertSql gets 10 and 0 as its page bounds. Unlike the main query, the inner select
            // has no order by; with a single bill id the order does not change the result.
            var sql = SqlUtils.ConvertSql(string.Format(@"
                                                            select bi.id, --账单ID
                                                                    bi.id bill_id,
                                                                    bi.create_date, --账单创建日期
                                                                    c.id client_id, --客户ID
                                                                    c.memo climemo, --客户备注
                                                                    concat(c.feature, c.name) client_name, --客户名称
                                                                    c.manager_name, --客户经办人
                                                                    nvl(p.pay_account, cp.pay_account) pay_account, --支付账号
                                                                    bi.bill_num, --账单编号
                                                                    bi.bill_type,
                                                                    bi.bill_amount, --账单金额
                                                                    bi.bill_weight, --账单重量
                                                                    bi.bill_count, --账单的订单数量
                                                                    bi.status, --账单状态
                                                                    bi.payment_status, --账单的付款状态
                                                                    c.settlement_mode, --客户的结算方式
                                                                    c.paydays, --客户的账期
                                                                    bi.bill_date, --账单的截止日期
                                                                    c.credit_limit, --客户的授信额度
                                                                    nvl(tob.unpublished, 0) TOTAL_AMOUNT, --未发布账单
                                                                    nvl(tob.wait_pay, 0) TOTAL_ARRE, --待付账单
                                                                    nvl(tob.unpublished, 0) + nvl(tob.wait_pay, 0) TOTAL_ARREARS_TWO, --未发布账单+待付账单
                                                                    (case
                                                                        when nvl(tob.unpublished, 0) + nvl(tob.wait_pay, 0) -
                                                                            nvl(ca.amount, 0) < 0 then
                                                                        0
                                                                        else
                                                                        nvl(tob.unpublished, 0) + nvl(tob.wait_pay, 0) - nvl(ca.amount, 0)
                                                                    end) TOTAL_ARREARS, --欠款汇总
                                                                    bi.create_user, --账单的创建人
                                                                    c.settler_name, --客户的结算人员
                                                                    ca.amount Customer_Balance, --客户的余额
                                                                    decode(bi.payment_status,
                                                                            0,
                                                                            null,
                                                                            to_char(bi.modify_date, 'YYYY-MM-DD HH24:MI:SS')) pay_update, --账单的核销日期
                                                                    ca.update_date, --客户余额更新日期
                                                                    bi.memo, --账单备注
                                                                    bi.extension, --延期次数
                                                                    bi.collection --催收次数
                                                                from (select b.id,
                                                                            b.client_id,
                                                                            b.create_date,
                                                                            b.bill_num,
                                                                            b.status,
                                                                            b.payment_status,
                                                                            b.bill_date,
                                                                            b.create_user,
                                                                            b.modify_date,
                                                                            b.memo,
                                                                            b.bill_type,
                                                                            sum(i.amount) bill_amount,
                                                                            sum(i.weight) bill_weight,
                                                                            count(i.id) bill_count,
                                                                            (select count(distinct p.id)
                                                                                from t_client_bill_processing p
                                                                                where p.bill_id = b.id
                                                                                and p.type = 1) extension, --延期次数
                                                                            (select count(distinct p.id)
                                                                                from t_client_bill_processing p
                                                                                where p.bill_id = b.id
                                                                                and p.type = 2) collection --催收次数
                                                                        from t_client_bill b
                                                                        inner join t_client_bill_item i
                                                                        on b.id = i.bill_id
                                                                        group by b.id,
                                                                                b.client_id,
                                                                                b.create_date,
                                                                                b.bill_num,
                                                                                b.status,
                                                                                b.payment_status,
                                                                                b.bill_date,
                                                                                b.create_user,
                                                                                b.modify_date,
                                                                                b.memo,
                                                                                b.bill_type) bi
                                                                inner join t_client c
                                                                on bi.client_id = c.id
                                                                left join t_client_payment p
                                                                on c.id = p.client_id
                                                                and nvl(bi.bill_type, 0) = nvl(p.bill_type, 0)
                                                                left join t_client_payment cp
                                                                on c.id = cp.client_id
                                                                and cp.bill_type is null
                                                                left join t_cache_amount ca
                                                                on nvl(p.pay_account, cp.pay_account) = ca.pay_account

                                                                left join (select nvl(tcb.client_id, o.client_id) client_id,
                                                                                sum(case
                                                                                        when tcb.amount is null then
                                                                                        o.total_amount
                                                                                    end) unpublished, --未发布账单
                                                                                sum(case
                                                                                        when tcb.payment_status = 0 then
                                                                                        tcb.amount
                                                                                    end) wait_pay --待付账单
                                                                            from (select cb.client_id,
                                                                                        bi.waybill_num,
                                                                                        cb.payment_status,
                                                                                        cb.status,
                                                                                        bi.amount
                                                                                    from t_client_bill cb, t_client_bill_item bi
                                                                                    where cb.id = bi.bill_id) tcb
                                                                            full join t_order o
                                                                                on o.waybill_num = tcb.waybill_num
                                                                            and o.client_id = tcb.client_id
                                                                            group by nvl(tcb.client_id, o.client_id)) tob
                                                                on bi.client_id = tob.client_id
                                                                where 1 = 1 and bi.id ='{0}'", id), 10, 0);

            // New values use the selected-by-default column, so a refreshed row comes back
            // checked.
            DataTable newRow = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultTrue, true);
            // Only the first returned row supplies the new values.
            var dRow = newRow?.Rows[0];

            // The filter matches on the ID column, so a bill that was narrowed out of the list is
            // simply not updated.
            DataList.Select(string.Format("[ID] = {0}", id)).ToList().ForEach(r =>
            {
                // Assigning ItemArray overwrites every column by position, IsSelected included, so
                // the reloaded table and DataList must have the same column order; both come from
                // the same select list.
                r.ItemArray = dRow.ItemArray;
            });
        }
    }
}
