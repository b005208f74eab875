/*
 * Searches compensation records joined to their orders and clients, shows them in a DataTable grid
 * with running totals, and lets the user trim, export or add to the results. Query builds a
 * parameterised WHERE clause from the filter properties, pages it through PageArgument and runs it
 * on a BackgroundWorker. Its completion handler either replaces DataList or appends to it, then
 * recomputes TotalCount, TotalFee and TotalWeight. RemoveSelectedItem and KeepSelectedItem filter
 * DataList by its IsSelected column and recompute the same three totals. Add and Client open modal
 * windows, and Add reruns a fresh search when its dialog returns true.
 */
using Controls;
using Controls.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Export;
using Primary.ViewModels.WIN;
using Primary.Views.CM;
using Primary.Views.WIN;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Utils;
using System.Data;

namespace Primary.ViewModels.FM
{
    class IndemnityViewModel : NotificationObject
    {
        private String _createUser;
        private String _managerment;
        private String _customerServicel;
        private String _indemnityType;
        /// <summary>
        /// Size of the first page: Query in mode "1" copies this into PageArgument.RowsStart, so
        /// with the default a fresh search sets RowsStart to 5000.
        /// </summary>
        private int _pageCount = 5000;


        /// <summary>
        /// The string parameter is the query mode: "1" starts a new search, and "2" loads the next
        /// page onto the current rows.
        /// </summary>
        public DelegateCommand<string> QueryCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand ClientCommand { get; private set; }
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        public DelegateCommand KeepSelectedItemCommand { get; private set; }


        /// <summary>
        /// The menu visibility depends on the W_Compensation permission and is checked only here,
        /// when the view model is built, so a later change of permission is not picked up.
        /// </summary>
        public IndemnityViewModel()
        {
            if (Core.Proxy.UserPermition.HasPermition("W_Compensation"))
            {
                MenuVisible = Visibility.Visible;
            }
            else
            {
                MenuVisible = Visibility.Collapsed;
            }
            ExportCommand = new DelegateCommand(Export);
            AddCommand = new DelegateCommand(Add);
            QueryCommand = new DelegateCommand<String>(Query);
            ClientCommand = new DelegateCommand(Client);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
        }

        /// <summary>
        /// Builds the SQL and its positional parameters side by side, so each "?" appended to where
        /// must be matched by a parameters.Add in the same order. Reordering one block without the
        /// other shifts every later value onto the wrong placeholder. Empty filters add nothing, so
        /// with no filter set only the fixed joins and the client feature test apply.
        /// </summary>
        public void Query(string type)
        {
            try
            {
                List<object> parameters = new List<object>();
                String where = "";
                if (!string.IsNullOrEmpty(ClientName))
                {
                    // The name is upper-cased here and compared against upper(c.name), so this
                    // filter ignores case, and the % on both sides makes it a contains match.
                    parameters.Add("%" + ClientName.ToUpper() + "%");
                    where += "and upper(c.name) like ?";
                }
                if (!string.IsNullOrEmpty(CreateUser))
                {
                    parameters.Add("%" + CreateUser + "%");
                    where += "and  t.create_user like ?";
                }
                if (!string.IsNullOrEmpty(Managerment))
                {
                    parameters.Add("%" + Managerment + "%");
                    where += " and c.manager_name like ?";
                }
                if (!string.IsNullOrEmpty(CustomerServicel))
                {
                    parameters.Add("%" + CustomerServicel + "%");
                    where += " and c.service_user_name like ?";
                }
                if (!string.IsNullOrEmpty(IndemnityType))
                {
                    // The type is matched exactly, with no wildcards.
                    parameters.Add(IndemnityType);
                    where += " and t.type = ?";
                }
                if (!string.IsNullOrWhiteSpace(WaybillNumber))
                {
                    // Splits on any run of whitespace after trimming, so "A1  B2\nC3" yields three
                    // numbers and three "?" placeholders.
                    string[] waybills = Regex.Split(WaybillNumber.Trim(), @"[\s]+");
                    string waybillsString = "";
                    foreach (string waybill in waybills)
                    {
                        parameters.Add(waybill);
                        // Each number gets a leading comma, and Substring(1) below drops the
                        // first, turning ",?,?,?" into "?,?,?" for the IN list. The text is
                        // non-blank after Trim, so at least one number exists and the string is
                        // never empty there.
                        waybillsString += ",?";
                    }
                    where += string.Format("and t.waybill_num in ({0})", waybillsString.Substring(1));
                }
                if (BeginDate.HasValue)
                {
                    // The date string is formatted with the invariant culture as yyyy-MM-dd. For 1
                    // May 2020 this gives "2020-05-01", which the 'yyyy-MM-dd' mask then reads.
                    String dr = this.BeginDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(dr);
                    where += " and trunc(t .create_date)>=to_date(?,'yyyy-MM-dd')";
                }
                if (this.EndDate.HasValue)
                {
                    // Both dates are compared against trunc(create_date), so records created at
                    // any time on the end day are still included.
                    String dt = this.EndDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(dt);
                    where += " and trunc(t .create_date)<=to_date(?,'yyyy-MM-dd')";
                }
                // Fresh search: RowsStart takes PageCount and RowsEnd is reset to 0, so with the
                // default the bounds become 5000 and 0.
                if (type == "1")
                {
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }
                // Next page: the old RowsStart becomes RowsEnd and RowsStart grows by the literal
                // 5000, not by PageCount. For example, after a fresh search (5000, 0) this gives
                // RowsStart 10000 and RowsEnd 5000.
                if (type == "2")
                {
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart += 5000;
                }
                // The WHERE fragments go after the fixed join conditions. The client subquery
                // drops clients whose feature equals 'test' in any letter case and keeps those
                // with no feature. Rows are ordered newest first, and SqlUtils.ConvertSql receives
                // the page bounds together with the text.
                String sql = SqlUtils.ConvertSql(
                    String.Format(@"
                                            select c.name,
                                                   c.manager_name,
                                                   c.service_user_name,
                                                   t.waybill_num,
                                                   t.amount,
                                                   t.create_user,
                                                   t.create_date,
                                                   t.modify_user,
                                                   t.modify_date,
                                                   t.memo,
                                                   t.type,
                                                   o.scale_weight
                                              from T_COMPENSATION t,t_order o,(select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) c where t.waybill_num=o.waybill_num and t.client_id = c.id 
                                              {0} order by t.create_date desc",
                    where), PageArgument.RowsStart, PageArgument.RowsEnd);



                // When ConvertSql returns an empty string, no worker is started and nothing is
                // queried.
                if (!String.IsNullOrEmpty(sql))
                {
                    BackgroundWorker bg = new BackgroundWorker();

                    // Runs on a pool thread. A caught failure leaves e.Result null, which the
                    // completion handler treats as no data.
                    bg.DoWork += (sender, e) =>
                    {
                        try
                        {
                            if (type == "1")
                            {
                                // A fresh search clears the old rows before loading, on the UI
                                // thread, which owns the bound table.
                                Application.Current.Dispatcher.Invoke(new Action(() => this.DataList?.Clear()));
                            }
                            IsLoading = true;
                            // The parameter array comes from the same list filled above, so its
                            // order follows the placeholders in sql.
                            System.Data.DataTable table = Core.Proxy.DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = table;

                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };

                    // RunWorkerCompleted runs on the synchronization context of the thread that
                    // called RunWorkerAsync, so when Query starts on the UI thread, DataList is
                    // replaced or extended there.
                    bg.RunWorkerCompleted += (sender, e) =>
                    {
                        DataTable table = (DataTable)e.Result;
                        if (table != null)
                        {
                            if (type == "1")
                            {
                                DataList = table;
                            }
                            if (type == "2")
                            {
                                // Paging with no earlier results: the appended rows need a table
                                // with the same columns, so the schema is cloned from the page
                                // just loaded.
                                if (DataList == null)
                                {
                                    DataList = table.Clone();
                                }
                                foreach (DataRow row in table.Rows)
                                {
                                    // Rows are copied by value through ItemArray because a DataRow
                                    // cannot belong to two tables.
                                    DataList.Rows.Add(row.ItemArray);
                                }
                            }
                            // The totals always cover every row in DataList, not just the latest
                            // page. With no rows, Compute returns DBNull and the sums show as an
                            // empty string.
                            TotalCount = DataList.Rows.Count;
                            TotalFee = DataList.Compute("sum(amount)", "true").ToString();
                            TotalWeight = DataList.Compute("sum(scale_weight)", "true").ToString();
                        }
                        // IsLoading is cleared even when the table is null, so a failed query
                        // still ends the loading state.
                        IsLoading = false;
                    };
                    bg.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }





        /// <summary>
        /// Opens the entry window modally. Only a true dialog result triggers a fresh search in
        /// mode "1", so a cancelled window leaves the current results as they are.
        /// </summary>
        public void Add()
        {
            IndemnityWindow window = new IndemnityWindow();
            bool? isTrue = window.ShowDialog();
            if (isTrue == true)
            {
                this.Query("1");
            }
        }

        /// <summary>
        /// ClientId and ClientName are both set from the picker only when it returns true. Query
        /// filters on ClientName, not on ClientId.
        /// </summary>
        public void Client()
        {
            ClientSelectWindow clientSelectWindow = new ClientSelectWindow();
            bool? isClose = clientSelectWindow.ShowDialog();
            if (isClose == true)
            {
                ClientId = clientSelectWindow.ClientId;
                ClientName = clientSelectWindow.ClientName;
            }
        }

        /// <summary>
        /// 删除选中行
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
                // Selected rows are collected into a list first, because removing rows while
                // enumerating DataList would change the collection under the enumerator. A DBNull
                // IsSelected value gives "" here, bool.Parse throws on it, and the catch shows
                // that message.
                List<DataRow> rows = DataList.AsEnumerable().Where(i =>
                {
                    return bool.Parse(i["IsSelected"].ToString());
                }).ToList();
                // Rows.Remove works on the same DataList instance, so no new table is assigned and
                // no DataList property change is raised.
                foreach (var row in rows)
                {
                    DataList.Rows.Remove(row);
                }

                TotalCount = DataList.Rows.Count;
                TotalFee = DataList.Compute("sum(amount)", "true").ToString();
                TotalWeight = DataList.Compute("sum(scale_weight)", "true").ToString();
                
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

        }

        /// <summary>
        /// 保留选中行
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
                // Same IsSelected test as RemoveSelectedItem, with the opposite outcome: the
                // selected rows are the ones kept.
                List<DataRow> rows = DataList.AsEnumerable().Where(i =>
                {
                    return bool.Parse(i["IsSelected"].ToString());
                }).ToList();
                // The clone has DataList's columns but no rows, and copying each kept row's
                // ItemArray fills it. Assigning it to DataList then raises a property change so
                // the grid rebinds.
                DataTable cloneTable = new DataTable();
                cloneTable = DataList.Clone();
                foreach (var row in rows)
                {
                    cloneTable.Rows.Add(row.ItemArray);
                }
                DataList = cloneTable;
                TotalCount = DataList.Rows.Count;
                TotalFee = DataList.Compute("sum(amount)", "true").ToString();
                TotalWeight = DataList.Compute("sum(scale_weight)", "true").ToString();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

        }


        private int _totalCount = 0;

        public string CreateUser
        {
            get
            {
                return this._createUser;
            }
            set
            {
                this._createUser = value;
                base.RaisePropertyChanged("CreateUser");
            }
        }

        public string Managerment
        {
            get
            {
                return this._managerment;
            }
            set
            {
                this._managerment = value;
                base.RaisePropertyChanged("Managerment");
            }
        }
        public string CustomerServicel
        {
            get
            {
                return this._customerServicel;
            }
            set
            {
                this._customerServicel = value;
                base.RaisePropertyChanged("CustomerServicel");
            }
        }
        public string IndemnityType
        {
            get
            {
                return this._indemnityType;
            }
            set
            {
                this._indemnityType = value;
                base.RaisePropertyChanged("IndemnityType");
            }
        }


        public int PageCount
        {
            get
            {
                return this._pageCount;
            }
            set
            {
                this._pageCount = value;
                base.RaisePropertyChanged("PageCount");
            }
        }

        /// <summary>
        /// Sums kept as text. They start at "0", and Query and the two filter methods overwrite
        /// them with the Compute result.
        /// </summary>
        private String _totalFee = "0";
        private String _totalWeight = "0";

        public int TotalCount
        {
            get
            {
                return this._totalCount;
            }
            set
            {
                this._totalCount = value;
                base.RaisePropertyChanged("TotalCount");
            }
        }

        public String TotalFee
        {
            get
            {
                return this._totalFee;
            }
            set
            {
                this._totalFee = value;
                base.RaisePropertyChanged("TotalFee");
            }
        }


        public String TotalWeight
        {
            get
            {
                return this._totalWeight;
            }
            set
            {
                this._totalWeight = value;
                base.RaisePropertyChanged("TotalWeight");
            }
        }


        private bool _isLoading = false;
        public bool IsLoading
        {
            get
            {
                return this._isLoading;
            }
            set
            {
                this._isLoading = value;
                base.RaisePropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// Free text holding one or more waybill numbers separated by whitespace, which Query
        /// splits into an IN list.
        /// </summary>
        public String WaybillNumber
        {
            get
            {
                return this._waybillNumber;
            }
            set
            {
                this._waybillNumber = value;
                base.RaisePropertyChanged("WaybillNumber");
            }
        }


        private String _waybillNumber;

        /// <summary>
        /// //订单数据
        /// </summary>
        private DataTable _dataList;

        /// <summary>
        /// Replaced by a fresh search or by KeepSelectedItem, and changed in place by paging, by
        /// clearing and by RemoveSelectedItem. Only replacement raises a property change.
        /// </summary>
        public DataTable DataList
        {
            get
            {
                return this._dataList;
            }
            set
            {
                this._dataList = value;
                base.RaisePropertyChanged("DataList");

            }
        }


        private Int32? _clientId;
        public Int32? ClientId
        {
            get
            {
                return this._clientId;
            }
            set
            {
                this._clientId = value;
                base.RaisePropertyChanged("ClientId");

            }
        }
        private Int32? _billNumber;
        public Int32? BillNumber
        {
            get
            {
                return this._billNumber;
            }
            set
            {
                this._billNumber = value;
                base.RaisePropertyChanged("BillNumber");

            }
        }


        private String _clientName;

        public String ClientName
        {
            get
            {
                return this._clientName;
            }
            set
            {
                this._clientName = value;
                base.RaisePropertyChanged("ClientName");
            }
        }

        private DateTime? _beginDate;

        public DateTime? BeginDate
        {
            get
            {
                return this._beginDate;
            }
            set
            {
                this._beginDate = value;
                base.RaisePropertyChanged("BeginDate");
            }
        }
        private DateTime? _endDate;

        public DateTime? EndDate
        {
            get
            {
                return this._endDate;
            }
            set
            {
                this._endDate = value;
                base.RaisePropertyChanged("EndDate");
            }
        }


        /// <summary>
        /// //客户资料中用户菜单权限控制
        /// </summary>
        private Visibility _menuVisible;
        public Visibility MenuVisible
        {
            get { return this._menuVisible; }
            set
            {
                this._menuVisible = value;
                this.RaisePropertyChanged("MenuVisible");
            }
        }




        /// <summary>
        /// 导出
        /// </summary>
        public void Export()
        {
            // Needs at least one row. Each column pairs a localized header with one of the result
            // column names selected in Query.
            if (DataList == null || DataList.Rows.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ClientName"), "NAME"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Weight"), "SCALE_WEIGHT"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.IndemnityAmount"), "AMOUNT"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.IndemnityType"), "TYPE"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Created"), "CREATE_USER"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.CreateTime"), "CREATE_DATE"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.HandlePerson"), "MANAGER_NAME"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.CustomerService1"), "SERVICE_USER_NAME"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo"), "MEMO"));

            // The three settings are made on the window's ExportViewModel before Show, which opens
            // the window modelessly.
            ExportWindow window = new ExportWindow();
            (window.DataContext as ExportViewModel).DataSouce = DataList;
            (window.DataContext as ExportViewModel).Columns = columns;
            (window.DataContext as ExportViewModel).Name = Language.Get("Lang.Reparations");
            window.Show();
        }


    }


}
