/*
 * Finds orders that are not yet on any client bill, lets the user trim the list, and posts the
 * chosen orders of one client to create a bill. Query builds a SQL filter with positional
 * parameters from the bound filter properties, runs it on a BackgroundWorker, fills DataList, and
 * then recomputes TotalCount, TotalFee and TotalWeight. Add, RemoveSelectedItem and
 * KeepSelectedItem all read the IsSelected column of DataList rows, so they need a query to have
 * loaded data first. Query with "2" adds a further block to the rows already loaded, so it relies
 * on an earlier "1" query. SelectExpress narrows DataLine from the full express model list held in
 * SaveLine.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Utils;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Data.SqlClient;

namespace Primary.ViewModels.FM
{
    internal class BillGeneratePageViewModel : NotificationObject
    {
        private int _totalCount = 0;
		/// <summary>
		/// The totals are kept as text because they come straight from DataTable.Compute. On an
		/// empty table Compute returns DBNull, whose text is an empty string, not "0".
		/// </summary>
		private string _totalFee = "0";
		private string _totalWeight = "0";
        private bool _isLoading = false;
        private int? _orderStatusValue;
        public string _expressModelCode;
        /// <summary>
        /// Holds the full list of express models. DataLine is a filtered view of it and is reset to
        /// it when the filter key is empty.
        /// </summary>
        private List<ExpressModel> _saveLine;
        private List<ExpressModel> _dataLine;
        /// <summary>
        /// Copied into PageArgument.RowsStart on a fresh query. The "2" step adds a fixed 5000
        /// rather than this value.
        /// </summary>
        private int _pageCount = 5000;
        private int? _clientId;
        private string _clientName;
        private DateTime? _beginDate;
        private DateTime? _endDate;
        private string _model;
        private string _waybillNum;
        private string _transferNum;
        private int? _paymentMethod;
        private string _managerName;
        private int? _status;
        private DataTable _dataList;
        private string _settlementMode;
        private DataRowView _row;
        /// <summary>
        /// Set once in the constructor from the W_ClientBill permission. Collapsed hides the bound
        /// menu from users who lack that permission.
        /// </summary>
        private Visibility _menuVisible;
        public DelegateCommand<string> QueryCommand { get; private set; }
        public DelegateCommand<string> SelectExpressCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand ClientCommand { get; private set; }
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        public DelegateCommand KeepSelectedItemCommand { get; private set; }
        public int? OrderStatusValue
        {
            get { return _orderStatusValue; }
            set { _orderStatusValue = value; RaisePropertyChanged("OrderStatusValue"); }
		}
		public string ExpressModelCode
		{
			get { return _expressModelCode; }
			set { _expressModelCode = value; RaisePropertyChanged("ExpressModelCode"); }
        }
        public List<ExpressModel> SaveLine
        {
            get { return _saveLine; }
            set { _saveLine = value; RaisePropertyChanged("SaveLine"); }
        }
        public List<ExpressModel> DataLine
        {
            get { return _dataLine; }
            set { _dataLine = value; RaisePropertyChanged("DataLine"); }
        }
        public int PageCount
        {
            get { return _pageCount; }
            set { _pageCount = value; RaisePropertyChanged("PageCount"); }
        }

		public int TotalCount
		{
			get { return _totalCount; }
			set { _totalCount = value; RaisePropertyChanged("TotalCount"); }
		}

		public string TotalFee
		{
			get { return _totalFee; }
			set { _totalFee = value; RaisePropertyChanged("TotalFee"); }
		}
		public string TotalWeight
		{
			get { return _totalWeight; }
			set { _totalWeight = value; RaisePropertyChanged("TotalWeight"); }
		}
		public bool IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; RaisePropertyChanged("IsLoading"); }
        }
        public DataTable DataList
        {
            get { return _dataList; }
            set { _dataList = value; RaisePropertyChanged("DataList"); }
        }
        public int? ClientId
        {
            get { return _clientId; }
            set { _clientId = value; RaisePropertyChanged("ClientId"); }
        }
        public string ClientName
        {
            get { return _clientName; }
            set { _clientName = value; RaisePropertyChanged("ClientName"); }
        }
        public DateTime? BeginDate
        {
            get { return _beginDate; }
            set { _beginDate = value; RaisePropertyChanged("BeginDate"); }
        }
        public DateTime? EndDate
        {
            get { return _endDate; }
            set { _endDate = value; RaisePropertyChanged("EndDate"); }
        }
        public string Model
        {
            get { return _model; }
            set { _model = value; RaisePropertyChanged("Model"); }
        }
        public string WaybillNum
        {
            get { return _waybillNum; }
            set { _waybillNum = value; RaisePropertyChanged("WaybillNum"); }
        }
        public string TransferNum
        {
            get { return _transferNum; }
            set { _transferNum = value; RaisePropertyChanged("TransferNum"); }
        }
        public string ManagerName
        {
            get { return _managerName; }
            set { _managerName = value; RaisePropertyChanged("ManagerName"); }
        }
        public string SettlementMode
        {
            get { return _settlementMode; }
            set { _settlementMode = value; RaisePropertyChanged("SettlementMode"); }
        }

        public int? PaymentMethod
        {
            get { return _paymentMethod; }
            set { _paymentMethod = value; RaisePropertyChanged("PaymentMethod"); }
        }
        public DataRowView Row
        {
            get { return _row; }
            set { _row = value; RaisePropertyChanged("Row"); }
        }
        public Visibility MenuVisible
        {
            get { return _menuVisible; }
            set { _menuVisible = value; RaisePropertyChanged("MenuVisible"); }
        }
        public BillGeneratePageViewModel()
        {
            if (Core.Proxy.UserPermition.HasPermition("W_ClientBill"))
            {
                MenuVisible = Visibility.Visible;
            }
            else
            {
                MenuVisible = Visibility.Collapsed;
            }
            
            DataLine = new DynamicDataProvider().ExpressModel; ;
            SaveLine = new DynamicDataProvider().ExpressModel;
            QueryCommand = new DelegateCommand<string>(Query);
            AddCommand = new DelegateCommand(Add);
            SelectExpressCommand = new DelegateCommand<string>(SelectExpress);
            ClientCommand = new DelegateCommand(Client);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);    //确认账单移除选中项
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);    //确认账单只剩余选中项  
		}
		/// <summary>
		/// type is "1" for a fresh search and "2" for the next block. Any other value leaves the
		/// page arguments unchanged and neither replaces nor extends DataList with the result.
		/// </summary>
		public void Query(string type)
		{
			try
			{
				// Values are added in the same order as their ? placeholders are appended to
				// sqlWhere, because the placeholders are positional. A new filter must add its
				// parameter at the same point as its placeholder.
				List<object> parameters = new List<object>();
				string sqlWhere = "";
				if (!String.IsNullOrEmpty(ClientName))
				{
					parameters.Add(ClientName.ToUpper());
					sqlWhere += " and  upper(c.client_name) = ?";
				}
				if (BeginDate != null)
				{
					// Formats the date with the invariant culture as yyyy-MM-dd, so the text fits
					// to_date(?,'yyyy-MM-dd').
					string beginTime = BeginDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
					parameters.Add(beginTime);
					sqlWhere += " and trunc(o.create_date) >= to_date(?,'yyyy-MM-dd')";
				}
				if (EndDate != null)
				{
					// The end date is compared with trunc(create_date), so orders from any time on
					// the end day are included.
					string endTime = EndDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
					parameters.Add(endTime);
					sqlWhere += " and trunc(o.create_date) <= to_date(?,'yyyy-MM-dd')";
				}
				if (!string.IsNullOrWhiteSpace(WaybillNum))
				{
					// Several numbers can be entered at once, separated by any whitespace. For
					// example, "A1  B2\nC3" becomes three parameters and the placeholder text
					// ",?,?,?", and Substring(1) drops the leading comma to give "?,?,?". Trim
					// keeps a leading or trailing blank from producing an empty number.
					var array = Regex.Split(WaybillNum.Trim(), "[\\s]+");
					string d = "";
					foreach (var s in array)
					{
						parameters.Add(s);
						d += ",?";
					}
					sqlWhere += string.Format("and o.waybill_num in ({0}) ", d.Substring(1));
				}
				if (!string.IsNullOrWhiteSpace(TransferNum))
				{
					// Splits transfer numbers the same way as the waybill filter, so each
					// whitespace-separated value becomes one IN parameter.
					var array = Regex.Split(TransferNum.Trim(), "[\\s]+");
					string d = "";
					foreach (var s in array)
					{
						parameters.Add(s);
						d += ",?";
					}
					sqlWhere += string.Format("and o.transfer_num in ({0}) ", d.Substring(1));
				}
				// Filters on the code of the joined express model row. Model, below, filters on
				// the order's own express model code column.
				if (!string.IsNullOrEmpty(ExpressModelCode))
				{
					parameters.Add(ExpressModelCode);
					sqlWhere += " and em.code=?";
				}
				if (!String.IsNullOrEmpty(Model))
				{
					parameters.Add(Model);
					sqlWhere += " and  o.express_model_code = ?";
				}
				// The entry 无 is treated like an empty manager name and applies no filter. Any
				// other name is matched as a substring through the LIKE pattern built around the
				// parameter.
				if (!String.IsNullOrEmpty(ManagerName) && "无" != ManagerName)
				{
					parameters.Add(ManagerName);
					sqlWhere += " and   c.manager_name like '%'||?||'%'";
				}
                if (!String.IsNullOrEmpty(SettlementMode))
                {
                    parameters.Add(SettlementMode);
                    sqlWhere += string.Format(" and c.settlement_mode=?");
                }
               
                // Null means any status. A set value is passed as a boxed nullable int.
                if (OrderStatusValue != null)
                {
                    parameters.Add(OrderStatusValue);
                    sqlWhere += " and  o.status = ?";
                }
				// Type "1" starts a fresh query from PageCount. Type "2" fetches the next block:
				// the old start becomes the end and the start moves forward by 5000. For example,
				// a start of 5000 becomes an end of 5000 and a start of 10000.
				if (type == 1.ToString())
				{
					PageArgument.RowsStart = PageCount;
					PageArgument.RowsEnd = 0;
				}
				if (type == 2.ToString())
				{
					PageArgument.RowsEnd = PageArgument.RowsStart;
					PageArgument.RowsStart = PageArgument.RowsStart + 5000;
				}
				// Lists orders whose waybill number appears in no client bill item, joined to the
				// service provider, the express model and a per-client summary. The summary skips
				// clients whose feature is test and needs a t_client_payment row with a null
				// bill_type. It computes total_arrears as open bill amount plus unbilled order
				// amount minus cached balance, floored at zero. For example, bills of 100 and
				// unbilled orders of 50 against a balance of 200 give -50, which shows as 0. Rows
				// come newest first, and both page arguments go to SqlUtils.ConvertSql with the
				// text.
				string sql = SqlUtils.ConvertSql(string.Format(@"
                                                select o.id as order_id,
                                                        o.client_id,
                                                        c.client_name,
                                                        o.express_model_code,
                                                        em.name as express_model_name,
                                                        em.code as express_code,
                                                        sp.service_provider_id,
                                                        sp.name as service_provider_name,
                                                        c.Customer_Balance,
                                                        c.update_date,
                                                        o.weight,
                                                        o.total_amount as amount,
                                                        o.waybill_num,
                                                        o.des,
                                                        o.refer_num,
                                                        o.transfer_num,
                                                        c.settlement_mode,
                                                        c.paydays,
                                                        c.credit_limit,
                                                        c.manager_name,
                                                        c.settler_name,
                                                        c.bill_amount,
                                                        c.total_amount,
                                                        c.remaining_amount,
                                                        c.total_arrears_Two,
                                                        c.total_arrears,
                                                        to_char(o.create_date, 'yyyy-mm-dd hh24:mi') as create_date,
                                                        o.sign_date
                                                   from t_order o
                                                   left join (select s.name, s.id service_provider_id, t.id
                                                                from t_service_provider s
                                                                left join t_service_type t
                                                                  on s.id = t.service_provider_id) sp
                                                     on sp.id = o.service_type_id
                                                   left join t_express_model em
                                                     on em.code = o.express_model_code
                                                   left join (select c.id,
                                                                     c.name client_name,
                                                                     c.settlement_mode,
                                                                     c.paydays,
                                                                     c.credit_limit,
                                                                     c.manager_name,
                                                                     c.settler_name,
                                                                     nvl(ca.amount, 0) Customer_Balance,
                                                                     ca.update_date,
                                                                     nvl(bi.bill_amount, 0) bill_amount,
                                                                     nvl(ob.total_amount, 0) total_amount,
                                                                     nvl(c.credit_limit, 0) - nvl(ob.total_amount, 0) remaining_amount,
                                                                     nvl(bi.bill_amount, 0) + nvl(ob.total_amount, 0) total_arrears_Two,
                                                                     (case
                                                                       when nvl(bi.bill_amount, 0) + nvl(ob.total_amount, 0) -
                                                                            nvl(ca.amount, 0) < 0 then
                                                                        0
                                                                       else
                                                                        nvl(bi.bill_amount, 0) + nvl(ob.total_amount, 0) -
                                                                        nvl(ca.amount, 0)
                                                                     end) total_arrears
                                                                from (select *
                                                                        from t_client c
                                                                       where upper(c.feature) != upper('test')
                                                                          or c.feature is null) c
                                                               inner join t_client_payment p
                                                                  on c.id = p.client_id
                                                                 and p.bill_type is null
                                                                left join t_cache_amount ca
                                                                  on p.pay_account = ca.pay_account
                                                                left join (select nvl(sum(i.amount), 0) bill_amount,
                                                                                 t.client_id
                                                                            from t_client_bill t, t_client_bill_item i
                                                                           where t.id = i.bill_id
                                                                             and t.payment_status <> 1
                                                                             and t.status <> 0
                                                                           group by t.client_id) bi
                                                                  on bi.client_id = c. id
                                                                left join (select sum(o.total_amount) total_amount,
                                                                                 o.client_id
                                                                            from t_order o
                                                                           where not exists
                                                                           (select 1
                                                                                    from t_client_bill      b,
                                                                                         t_client_bill_item i
                                                                                   where b.id = i.bill_id
                                                                                     and i.waybill_num = o.waybill_num
                                                                                     and b.status <> 0)
                                                                           group by o.client_id) ob
                                                                  on ob.client_id = c. id) c
                                                     on o.client_id = c.id
                                                  where not exists (select 1
                                                           from t_client_bill_item cbi
                                                          where cbi.waybill_num = o.waybill_num)
                                                                    {0} ORDER BY O.ID DESC  ", sqlWhere), PageArgument.RowsStart, PageArgument.RowsEnd);
				if (!String.IsNullOrEmpty(sql))
				{
					// The query runs off the UI thread. DoWork hands the table back through
					// e.Result, and RunWorkerCompleted applies it through the synchronization
					// context captured by RunWorkerAsync, which is the UI thread when a command
					// calls Query.
					BackgroundWorker bw = new BackgroundWorker();
					bw.DoWork += (object sender, DoWorkEventArgs e) =>
					{
						try
						{
							if (type == 1.ToString())
							{
								// A fresh query empties the bound table through the dispatcher
								// because a UI element may be bound to it. The null check covers
								// the first query, when no table exists yet.
								Application.Current.Dispatcher.Invoke(new Action(() => DataList?.Clear()));
							}
							IsLoading = true;
							DataTable dt = DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
							e.Result = dt;
						}
						catch (Exception ex)
						{
							// After a failure the message is shown and e.Result stays null. The
							// completed handler then skips the table update and only clears
							// IsLoading.
							MessageBox.Show(ex.Message);
						}
					};
					bw.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
					{
						DataTable dt = (DataTable)e.Result;
						if (dt != null)
						{
							// Type "1" replaces the table outright. Type "2" copies each new row's
							// values into the existing table, first making an empty copy of the
							// schema if nothing was loaded, so earlier rows and their selection
							// stay in place.
							if (type == "1")
							{
								DataList = dt;
							}

							if (type == "2")
							{
								if (DataList == null)
								{
									DataList = dt.Clone();
								}
								foreach (DataRow dr in dt.Rows)
								{
									DataList.Rows.Add(dr.ItemArray);
								}
							}
							// The totals always cover every row in DataList, not just the block
							// that was last fetched.
							TotalCount = DataList.Rows.Count;
							TotalFee = DataList.Compute("sum(amount)", "true").ToString();
							TotalWeight = DataList.Compute("sum(weight)", "true").ToString();
						}
						IsLoading = false;
					};
					bw.RunWorkerAsync();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}
        public void Client()
        {
            // The dialog's client id and name are copied only when it closes with a true result.
            // Cancelling leaves the previous client filter as it was.
            ClientSelectWindow _window = new ClientSelectWindow();
            bool? p = _window.ShowDialog();
            if (p == true)
            {
                ClientId = _window.ClientId;
                ClientName = _window.ClientName;
            }
        }
        private void SelectExpress(string key)
        {
            // An empty key restores the full model list. Otherwise names are matched with
            // String.Contains, which is case-sensitive: key "ab" keeps "xaby" but not "XABY".
            if (string.IsNullOrEmpty(key))
            {
                DataLine = SaveLine;
            }
            else DataLine = SaveLine.Where(i => i.Name.Contains(key)).ToList();
        }
        public void Add()
        {
            try
            {
                 // Each row's IsSelected value is parsed from its text. A missing column, or a
                 // value that is not True or False, throws, and the catch below shows the message.
                 List<DataRow> drlist = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()) == true).ToList();//找出选中的
                if (drlist.Count > 0)
                {
                    // A bill covers one client, so a selection spanning more than one CLIENT_ID is
                    // refused. For example, two rows for client 7 and one for client 9 make two
                    // groups and stop here.
                    int group = drlist.GroupBy(c => c["CLIENT_ID"].ToString()).Count();
                    if (group > 1)
                    {
                        MessageBox.Show(Language.Get("Lang.PleaseCheckTheOneUser"));
                        return;
                    }
                    MessageBoxResult result = MessageBox.Show(Language.Get("Lang.AddBillSelected", "Lang.Order"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.OK)
                    {
						// The client id comes from the first selected row. The group check above
						// ensures that every other selected row has the same client.
						object clientId = drlist[0]["CLIENT_ID"];
						string value = "";
						List<DataRow> dataRows = new List<DataRow>();
						// Order ids are joined with a leading comma that is cut off afterwards.
						// For example, ids 12 and 15 build ",12,15", which becomes "12,15".
						foreach (var dr in drlist)
						{
							value = (value + "," + dr["ORDER_ID"]?.ToString());
							dataRows.Add(dr);
						}
						if (!String.IsNullOrEmpty(value))
						{
							value = value.Substring(1);
						}
						// The begin and end dates are both the current local time from
						// GetTimeStamp, and bill_type is fixed at 1.
						dynamic data = new
						{
							client_id = clientId,
							create_date_begin = GetTimeStamp(),
							create_date_end = GetTimeStamp(),
							bill_type = 1,
							order_ids = value
						};

						string json = JsonConvert.SerializeObject(data);
						var rs = DataRequest.Post<int?>("/fm/clientBill", json, 300000, true);
						// The reply's Status text must equal "success". Any other status shows the
						// failure message with rs.Message and leaves the rows in place.
						if (rs.Status == "success")
						{
							Toast.Show(Language.Get("Lang.AddSuccess"));
							// Billed rows are dropped from the grid locally instead of querying
							// again. A later query would also omit them, because it excludes
							// orders already in a bill item.
							foreach (DataRow dr in dataRows)
							{
								DataList.Rows.Remove(dr);
							}
						}
						else
						{
							MessageBox.Show(Language.Get("Lang.AddFailed") + " " + rs.Message);
						}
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
        public void RemoveSelectedItem()//移除所选项
        {
            try
            {
                // With no table loaded there is nothing selected, so the user is asked to choose
                // data.
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // The selected rows are gathered into a list first, so removing them does not
                // change the row collection while it is being enumerated.
                List<DataRow> drlist = DataList.AsEnumerable().Where(i => Boolean.Parse(i["IsSelected"].ToString()) == true).ToList();//先找出选中的
                foreach (DataRow dr in drlist)
                {
                    DataList.Rows.Remove(dr);
                }
				// The totals are recomputed after removal. If every row was removed, Compute
				// returns DBNull, which shows as empty text.
				TotalCount = DataList.Rows.Count;
				TotalFee = DataList.Compute("sum(amount)", "true").ToString();
				TotalWeight = DataList.Compute("sum(weight)", "true").ToString();
			}
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public void KeepSelectedItem()//只剩余所选项
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                List<DataRow> drlist = DataList.AsEnumerable().Where(i => Boolean.Parse(i["IsSelected"].ToString()) == true).ToList();//先找出选中的
                DataTable dtNew = new DataTable();
                // The first new DataTable is replaced at once by a schema-only copy from Clone, so
                // the kept rows get the same columns, IsSelected included.
                dtNew = DataList.Clone();
                // ItemArray copies the values rather than moving the rows, because a DataRow
                // cannot belong to two tables. If nothing is selected, the result is an empty
                // table.
                foreach (DataRow dr in drlist)
                {
                    dtNew.Rows.Add(dr.ItemArray);
                }
                // Assigning a new table raises the DataList change notification, so anything bound
                // to it picks up the kept rows.
                DataList = dtNew;
				TotalCount = DataList.Rows.Count;
				TotalFee = DataList.Compute("sum(amount)", "true").ToString();
				TotalWeight = DataList.Compute("sum(weight)", "true").ToString();
			}
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
		}
		private static string GetTimeStamp()
		{
			// Uses local time, not UTC, with a 24-hour clock, for both bill date fields in Add.
			return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
		}
	}
}
