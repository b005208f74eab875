/*
 * Lists client subscription records, each with the client name, concatenated SMS numbers, email
 * addresses and notification items, and lets the user filter, page, add, edit and delete them.
 * Query builds a parameterised SQL filter from ClientName and ManagerMent and loads rows on a
 * BackgroundWorker. Page windows come from the shared PageArgument values. Type "1" starts over
 * and type "2" appends the next block of 5000. Add and Update open an input window and then reload
 * or refresh rows. Delete posts the selected IDs to the server and removes them from DataList.
 * Selection for Update and Delete is read from each row's IsSelected column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Commands;
using Core.Proxy;
using System.ComponentModel;
using System.Data;
using Newtonsoft.Json;
using System.Windows;
using Primary.Views.WIN;
using Primary.Utils;
using Primary.Views.CM;

namespace Primary.ViewModels.CM
{
    class CustomerInformationSubscribeViewModel : NotificationObject
    {
        #region 命令
        public DelegateCommand AddCommand { get; set; }
        public DelegateCommand UpdateCommand { get; set; }
        /// <summary>
        /// The string argument picks the load mode: "1" reloads from the first page and "2" appends
        /// the next page.
        /// </summary>
        public DelegateCommand<string> QueryCommand { get; set; }
        public DelegateCommand DeleteCommand { get; set; }
        public DelegateCommand ClientCommand { get; set; }
        #endregion
        /// <summary>
        /// Matched case-insensitively against the client name; filled by typing or by the client
        /// picker in Client.
        /// </summary>
        private string _ClientName;
        public string ClientName
        {
            get { return _ClientName; }
            set
            {
                _ClientName = value;
                RaisePropertyChanged("ClientName");
            }
        }
        /// <summary>
        /// Matched against c.manager_name as typed, without upper-casing, so this filter is
        /// case-sensitive.
        /// </summary>
        private string _ManagerMent;
        public string ManagerMent
        {
            get { return _ManagerMent; }
            set
            {
                _ManagerMent = value;
                RaisePropertyChanged("ManagerMent");
            }
        }
        private int _totalCount = 0;
        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                _totalCount = value;
                RaisePropertyChanged("TotalCount");
            }
        }
        private string _totalFee = "0";
        public string TotalFee
        {
            get { return _totalFee; }
            set
            {
                _totalFee = value;
                RaisePropertyChanged("TotalFee");
            }
        }
        private string _totalWeight = "0";
        public string TotalWeight
        {
            get { return _totalWeight; }
            set
            {
                _totalWeight = value;
                RaisePropertyChanged("totalWeight");
            }
        }
        /// <summary>
        /// Grid source; Query replaces or extends it, Delete rebuilds it, and UpdateRow edits its
        /// rows in place.
        /// </summary>
        private DataTable _dataList;
        public DataTable DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;
                RaisePropertyChanged("DataList");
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

        private bool? _isLoading = false;
        public bool? IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }
        /// <summary>
        /// 分页加载变量
        /// </summary>
        private int _pageCount = 5000;
        /// <summary>
        /// Size of the first page; later pages always grow the window by a fixed 5000, whatever
        /// this holds.
        /// </summary>
        public int PageCount
        {
            get { return _pageCount; }
            set
            {
                _pageCount = value;
                RaisePropertyChanged("PageCount");
            }
        }
        public CustomerInformationSubscribeViewModel()
        {
            ClientCommand = new DelegateCommand(Client);
            QueryCommand = new DelegateCommand<string>(Query);
            DeleteCommand = new DelegateCommand(Delete);
            AddCommand = new DelegateCommand(Add);
            UpdateCommand = new DelegateCommand(Update);
        }

        /// <summary>
        /// Only a confirmed dialog copies the chosen name; cancelling keeps the current filter
        /// text.
        /// </summary>
        public void Client()
        {
            var win = new ClientSelectWindow();
            var result = win.ShowDialog();
            if (result == true)
            {
                this.ClientName = win.ClientName;
            }
        }
        private void Query(string type)
        {
            try
            {
                var where = "";
                var parameters = new List<Object>();
                // Each filter adds one "?" placeholder and its value in the same order, because
                // the parameters are positional.
                if (!string.IsNullOrEmpty(ClientName))
                {
                    where += string.Format(@"and upper(c.name)  like '%'||?||'%'");
                    parameters.Add(ClientName.ToUpper());
                }
                if (!string.IsNullOrEmpty(ManagerMent))
                {
                    where += string.Format(@"and c.manager_name like'%'||?||'%'");
                    parameters.Add(ManagerMent);
                }
                // First page, with PageCount 5000: RowsStart 5000, RowsEnd 0.
                if (type == "1")
                {
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }
                // Slides the window forward: from 5000/0 it becomes 10000/5000, then 15000/10000,
                // so each call asks for the next 5000 rows.
                if (type == "2")
                {
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart += 5000;
                }

                // The filter text is spliced in after the join condition, so each fragment starts
                // with "and"; the two page bounds are passed to ConvertSql.
                var sql = Primary.Utils.SqlUtils.ConvertSql(@"
                                            select s.id,
                                                    s.create_user,
                                                    s.create_date,
                                                    s.modify_user, 
                                                    s.modify_date,
                                                    c.name,
                                                    (select wm_concat(t.number_value) as number_value
                                                       from T_CLIENT_SUBSCRIBE_NUMBER t
                                                      where t.number_type = 1
                                                        and t.subscribe_id = s.id
                                                      GROUP BY t.subscribe_id) sms,
                                                    (select wm_concat(t.number_value) as number_value
                                                       from T_CLIENT_SUBSCRIBE_NUMBER t
                                                      where t.number_type = 2
                                                        and t.subscribe_id = s.id
                                                      GROUP BY t.subscribe_id) email,
                                                    (select wm_concat(i.item_value) as item_value
                                                       from t_client_subscribe_item i
                                                      where i.subscribe_id = s.id
                                                      GROUP BY i.subscribe_id) Notification
                                               from t_client_subscribe s, t_client c
                                              where s.client_id = c.id " + where + @"
                                              order by s.create_date desc", PageArgument.RowsStart, PageArgument.RowsEnd);
                if (!string.IsNullOrEmpty(sql))
                {
                    // The query runs off the UI thread so the window stays responsive while rows
                    // load.
                    var worker = new BackgroundWorker();
                    worker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            if (type == "1")
                            {
                                // DataList is bound to the UI, so clearing it must go through the
                                // dispatcher from this worker thread.
                                Application.Current.Dispatcher.Invoke(new Action(() => DataList?.Clear()));
                            }
                            IsLoading = true;
                            // Rows arrive with IsSelected defaulting to false, so nothing is
                            // preselected after a load.
                            var dt = Core.Proxy.DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dt;

                        }
                        catch (Exception exp)
                        {
                            MessageBox.Show(exp.Message);
                        }
                    };
                    // Runs back on the UI thread, where DataList can be replaced or extended
                    // directly.
                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        DataTable dt = e.Result as DataTable;
                        if (dt != null)
                        {
                            if (type == "1")
                            {
                                DataList = dt;
                            }
                            if (type == "2")
                            {
                                // With no table yet, an empty copy of the page's schema receives
                                // the rows.
                                DataList = DataList ?? dt.Clone();
                                foreach (DataRow row in dt.Rows)
                                {
                                    // Values are copied with ItemArray because a DataRow cannot
                                    // belong to two tables.
                                    DataList.Rows.Add(row.ItemArray);
                                }
                            }
                            // Counts all loaded rows, not only the latest page.
                            TotalCount = DataList.Rows.Count;
                        }
                        IsLoading = false;
                    };
                    worker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void Delete()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // Boolean.Parse throws if IsSelected holds anything but a true/false text; the
                // outer catch then shows the error.
                var lsrows = (from i in DataList.AsEnumerable()
                              where Boolean.Parse(i["IsSelected"].ToString())
                              select i).ToList();
                if (lsrows.Count > 0)
                {
                    var rows = new List<Object>();
                    var list = new List<DataRow>();
                    var result = MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Order"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.OK)
                    {
                        foreach (var row in lsrows)
                        {
                            // Builds one {"id": n} object per row, so two rows post as
                            // [{"id":12},{"id":15}].
                            var param = new Dictionary<string, long> {
                            {"id", long.Parse(row["ID"].ToString())}
                            };
                            rows.Add(param);
                            list.Add(row);
                        }
                        try
                        {
                            String aStrParam = JsonConvert.SerializeObject(rows);
                            Core.Proxy.Result<int?> results = Core.Proxy.DataRequest.Post<int?>("/message/delete", aStrParam, 300000);
                            if (results.Status == "success")
                            {
                                Primary.Utils.Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                // Local rows are removed only after the server reports success, so
                                // a failed call leaves the grid unchanged.
                                foreach (var list1 in list)
                                {
                                    DataList.Rows.Remove(list1);
                                }
                                // Copying into a new table and assigning it raises
                                // PropertyChanged, so bound views see the new rows and count.
                                DataList = DataList.DefaultView.ToTable();
                                TotalCount = DataList.Rows.Count;
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + results.Message);
                            }

                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                            return;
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
        /// <summary>
        /// A saved record can land anywhere in the date order, so the whole list is reloaded from
        /// the first page.
        /// </summary>
        private void Add()
        {
            var win = new CustomerInformationSubscribeInputWindow();
            var result = win.ShowDialog();
            if (result == true)
            {
                Query("1");
            }
        }
        private void Update()
        {
            if (DataList == null)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            // Several rows may be checked, but only the first selected ID is edited.
            var lsId = (from i in DataList.AsEnumerable()
                        where Boolean.Parse(i["IsSelected"].ToString())
                        select i["ID"].ToString()).ToList();
            if (lsId.Count > 0)
            {
                // The window's DataContext is expected to be an
                // InformationSubscribeInputViewModel; SubscribeId tells it which record to load.
                var win = new CustomerInformationSubscribeInputWindow();
                (win.DataContext as InformationSubscribeInputViewModel).SubscribeId = Core.Proxy.Converter.Convert<int?>(lsId[0].ToString());
                var result = win.ShowDialog();
                if (result == true)
                {
                    // Only the edited row is re-read, which keeps loaded pages and scroll position
                    // instead of reloading everything.
                    UpdateRow(Core.Proxy.Converter.Convert<int?>(lsId[0].ToString()));
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }
        /// <summary>
        /// Runs synchronously on the UI thread, unlike Query, since it fetches a single record.
        /// </summary>
        private void UpdateRow(int? id)
        {
            if (id == null)
                return;
            // The id is an int, so formatting it into the SQL yields only digits; the bounds 10
            // and 0 are passed to ConvertSql.
            var sql = Primary.Utils.SqlUtils.ConvertSql(string.Format(@"
                                            select s.id,
                                                    s.create_user,
                                                    s.create_date,
                                                    s.modify_user, 
                                                    s.modify_date,
                                                    c.name,
                                                    (select wm_concat(t.number_value) as number_value
                                                       from T_CLIENT_SUBSCRIBE_NUMBER t
                                                      where t.number_type = 1
                                                        and t.subscribe_id = s.id
                                                      GROUP BY t.subscribe_id) sms,
                                                    (select wm_concat(t.number_value) as number_value
                                                       from T_CLIENT_SUBSCRIBE_NUMBER t
                                                      where t.number_type = 2
                                                        and t.subscribe_id = s.id
                                                      GROUP BY t.subscribe_id) email,
                                                    (select wm_concat(i.item_value) as item_value
                                                       from t_client_subscribe_item i
                                                      where i.subscribe_id = s.id
                                                      GROUP BY i.subscribe_id) Notification
                                               from t_client_subscribe s, t_client c
                                              where s.client_id = c.id and s.id={0}
                                              order by s.create_date desc", id), 10, 0);
            var table = DataList.Clone();
            // This query marks its row with IsSelected defaulting to true, where Query uses false.
            table = Core.Proxy.DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultTrue, true);
            var row = table != null && table.Rows.Count > 0 ? table.Rows[0] : null;
            // If the record no longer exists, the grid row is left as it was.
            if (row == null)
                return;
            // Overwrites the values of every grid row with this ID in place, so the row keeps its
            // position in DataList.
            DataList.Select($"[ID] = {id}").ToList().ForEach(r => r.ItemArray = row.ItemArray);
        }
    }
}
