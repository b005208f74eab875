/*
 * Drives the contract list screen. It loads every row of t_contract into DataList and lets the
 * user narrow, trim or set aside rows by their IsSelected column. It also exports the grid and
 * opens ContractEditWindow to add a contract or view one. Menu dispatches on a command string, and
 * Add and Details reload the whole list through Query only when the edit dialog returns true.
 * SaveSelected copies the ticked rows into SaveData, whose setter switches Visible on; Return puts
 * that copy back as DataList and collapses Visible, so Return restores rows only after a
 * SaveSelected.
 */
using Controls;
using Export;
using Microsoft.Practices.Prism.Commands;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Utils;
using Primary.Views.MarketingActivityManagement;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using Proxy = Core.Proxy;
using ViewModel = Microsoft.Practices.Prism.ViewModel;

namespace Primary.ViewModels.MarketingActivityManagement
{
    public class ContractManagementViewModel : ViewModel.NotificationObject
    {
        /// <summary>
        /// Three visibility flags, each starting as Collapsed and raising its own change
        /// notification when set.
        /// </summary>
        public class MenuPermition : ViewModel.NotificationObject
        {
            private Visibility _modPackVisible = Visibility.Collapsed;
            public Visibility ModPackVisible
            {
                get
                {
                    return _modPackVisible;
                }
                set
                {
                    _modPackVisible = value;
                    RaisePropertyChanged("ModPackVisible");
                }
            }
            private Visibility _forwardToVisible = Visibility.Collapsed;
            public Visibility ForwardToVisible
            {
                get
                {
                    return _forwardToVisible;
                }
                set
                {
                    _forwardToVisible = value;
                    RaisePropertyChanged("ForwardToVisible");
                }
            }

            private Visibility _modVisibility = Visibility.Collapsed;
            public Visibility ModVisible
            {
                get
                {
                    return _modVisibility;
                }
                set
                {
                    _modVisibility = value;
                    RaisePropertyChanged("ModVisible");
                }
            }
        }

        private int _pageCount;
        private DateTime? _endTime;
        private DateTime? _startTime;


        /// <summary>
        /// Read from the language resources once, when the view model is built; it changes later
        /// only if TimeText is assigned.
        /// </summary>
        private string _timeText = Proxy.Language.Get("Lang.CreationTime");
        /// <summary>
        /// Plain text rather than a Visibility value; the code here writes only "Visible" or
        /// "Collapsed" to it.
        /// </summary>
        private string _visible = "Collapsed";
        private DataTable _goodsData;
        private bool? _isLoading = false;
        private string _groupBuyingManageName;
        private int? _groupBuyingStatus;


        /// <summary>
        /// Query runs this text as it stands. The constructor sets it to read every column of every
        /// contract, with no filter or ordering.
        /// </summary>
        private string BaseSql;
        private string BaseSqlOrder;
        /// <summary>
        /// SaveSelectedCommand and ReturnCommand form the set-aside-and-restore pair built on
        /// SaveData.
        /// </summary>
        public DelegateCommand SaveSelectedCommand { get; private set; }
        public DelegateCommand ReturnCommand { get; private set; }
        /// <summary>
        /// Snapshot of ticked rows taken by SaveSelected. Its rows are copied by value into a
        /// cloned table, so later edits to the DataList rows don't reach it until Return makes the
        /// two share one table.
        /// </summary>
        private DataTable _saveData;

        private DataTable _dataList;
        private DataRowView _row;
        private int? _selectedIndex;
        private string _contractPlanName;
        private string _clientName;
        private int? _clientId;
        private string _handlePerson;

        /// <summary>
        /// Keep narrows DataList to the ticked rows; Remove deletes the ticked rows from it.
        /// </summary>
        public DelegateCommand KeepSelectedItemCommand { get; private set; }
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }

        /// <summary>
        /// Wires each command to its handler and sets BaseSql. No data is loaded until QueryCommand
        /// or a menu action runs.
        /// </summary>
        public ContractManagementViewModel()
        {
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            SaveSelectedCommand = new DelegateCommand(SaveSelected);
            ReturnCommand = new DelegateCommand(Return);
            ExportCommand = new DelegateCommand(Export);
            QueryCommand = new DelegateCommand<string>(Query);
            RowDoubleClickCommand = new DelegateCommand(RowDoubleClick);
            MenuCommand = new DelegateCommand<string>(Menu);
            EnumProvider enumProvider = new EnumProvider
            {
                Optional = true
            };
            BaseSql = "select * from t_contract";
        }
        /// <summary>
        /// Replaces DataList with a new table holding only the ticked rows, in their original
        /// order. Clone copies the columns without rows, and ItemArray copies the values, so the
        /// new rows are detached from the old table. Example: five rows with two ticked leave a
        /// two-row table.
        /// </summary>
        private void KeepSelectedItem()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                }
                else
                {
                    // Each IsSelected value is read as text and parsed. A DBNull value gives ""
                    // and bool.Parse throws; the catch below shows the message and DataList stays
                    // unchanged.
                    var filteredRows = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                    DataTable dataTable = new DataTable {  };
                    dataTable = DataList.Clone();
                    foreach (var item in filteredRows)
                    {
                        dataTable.Rows.Add(item.ItemArray);
                    }
                    DataList = dataTable;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Deletes the ticked rows from the current table in place instead of replacing it, so the
        /// DataList setter and its change notification are not used.
        /// </summary>
        private void RemoveSelectedItem()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                }
                else
                {
                    // ToList collects the matches first, because removing rows while enumerating
                    // the Rows collection would throw.
                    var filteredRows = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                    foreach (var item in filteredRows)
                    {
                        DataList.Rows.Remove(item);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Copies the ticked rows into SaveData the same way KeepSelectedItem builds its table, but
        /// leaves DataList untouched. With none ticked, SaveData becomes an empty table and Visible
        /// is not changed.
        /// </summary>
        public void SaveSelected()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                }
                else
                {
                    var filteredRows = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                    DataTable dataTable = new DataTable { };
                    dataTable = DataList.Clone();
                    foreach (var item in filteredRows)
                    {
                        dataTable.Rows.Add(item.ItemArray);
                    }
                    SaveData = dataTable;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Restores the snapshot as the list and collapses Visible. Before any SaveSelected,
        /// SaveData is null and so DataList becomes null. Afterwards both properties hold the same
        /// table object, so later in-place edits to DataList also change SaveData.
        /// </summary>
        public void Return()
        {
            try
            {
                DataList = SaveData;
                Visible = "Collapsed";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Stops on a missing or column-less table; an empty table that has columns still proceeds
        /// to the export window.
        /// </summary>
        private void Export()
        {
            if (DataList == null || DataList.Columns.Count == 0)
            {
                MessageBox.Show(Proxy.Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            // Each ExcelGridTextColumn pairs a localized header with a DataList column name, and
            // the list order is the order passed to the export window.
            List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
            columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.CreateTime"), "CREATE_DATE"));
            columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.EntryIntoForceTime"), "BEGIN_TIME"));
            columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.RechargeAmount"), "AMOUNT"));
            columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.PrincipalPhone"), "TELEPHONE"));
            columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.CliendId"), "AUTH_ID"));
            columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.Client"), "CLIENTNAME"));
            columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.HandlePerson"), "MANAGER_NAME"));
            columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.ContractName"), "CONTRACTNAME"));
            columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.InvalidDate"), "END_TIME"));


            // The export window receives this same DataTable instance and a localized name. It
            // opens non-modally, so the list stays usable while it is open.
            Controls.ExportWindow win = new Controls.ExportWindow();
            (win.DataContext as Controls.ViewModels.ExportViewModel).DataSouce = this.DataList;
            (win.DataContext as Controls.ViewModels.ExportViewModel).Columns = columns;
            (win.DataContext as Controls.ViewModels.ExportViewModel).Name = Proxy.Language.Get("Lang.ContractPlanManagement");
            win.Show();
        }
        /// <summary>
        /// Opens the client picker modally and copies its name and id only when ShowDialog returns
        /// true. Cancelling keeps the previous client.
        /// </summary>
        public void Client()
        {
            ClientSelectWindow win = new ClientSelectWindow();
            bool? result = win.ShowDialog();
            if (result == true)
            {
                ClientName = win.ClientName;
                ClientId = win.ClientId;
            }
        }
        public DelegateCommand<string> QueryCommand { get; set; }

        private void Query(string type)
        {
            try
            {
                // Replaces DataList with a fresh table from BaseSql, undoing any narrowing or
                // removal. The selection handlers read an IsSelected column from the rows loaded
                // here. A failed request is shown as a message and the old DataList is kept.
                this.DataList = Core.Proxy.DataRequest.Query(BaseSql, DataColumnUtils.IsSelectedDefaultFalse);
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }
        private void Export(string aOperType)
        {
        }
        /// <summary>
        /// The command parameter must be non-null, because Equals is called on it outside any try.
        /// An unrecognized value does nothing.
        /// </summary>
        private void Menu(string aOperType)
        {
            if (aOperType.Equals("Delete"))///删除
            {
                try
                {      // 找到要删除的数据  
                    // Collects the ID text of the ticked rows; when DataList is null the
                    // null-conditional chain yields null instead of a list.
                    List<string> deleteId = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();

                    List<string> userIds = deleteId;

                    if (userIds.Count > 0)
                    {
                        MessageBox.Show(Proxy.Language.Get("Lang.EnableNotDelete"));
                        return;
                    }

                    if (userIds.Count > 0)
                    {
                        if (MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.User"), Core.Proxy.Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question)
                            == MessageBoxResult.OK)
                        {
                            // The delete payload is a JSON array with one object per id; for
                            // example, ids "3" and "7" give [{"id":3},{"id":7}]. long.Parse
                            // requires each ID to be numeric text.
                            List<object> param = new List<object>();
                            foreach (var id in userIds)
                            {
                                var deleteItem = new Dictionary<string, long>();
                                deleteItem.Add("id", long.Parse(id.ToString()));
                                param.Add(deleteItem);
                            }

                            try
                            {
                                string jsondata = JsonConvert.SerializeObject(param);
                                Core.Proxy.Result<int?> save = Core.Proxy.DataRequest.Post<int?>("/contract/delete", jsondata, 300000, true);
                                {
                                    if (save.Status == "success")
                                    {
                                        // Success is the Status text "success", after which the
                                        // whole list is reloaded through Query.
                                        Toast.Show(Core.Proxy.Language.Get("Lang.DeleteSuccess"));
                                        Query("1");
                                    }
                                    else
                                    {
                                        MessageBox.Show(Core.Proxy.Language.Get("Lang.DeleteFailed") + " " + save.Message);
                                    }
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
                        MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
                    }
                }
                catch (Exception ex) { }
            }
            else if (aOperType.Equals("Add"))///新增
            {
                try
                {
                    // Id is left unset, so the dialog's Save takes its add branch. The list
                    // reloads only when that save succeeded and set DialogResult true.
                    ContractEditWindow win = new ContractEditWindow();

                    bool? result = win.ShowDialog();
                    if (result == true)
                    {
                        Query("1");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);

                }
            }
            else if (aOperType.Equals("Details"))///明细
            {
                try
                {
                    // Id is set before ShowDialog so the dialog works on the selected row, but
                    // setting it does not load the fields by itself. Row must be a selected grid
                    // row with a numeric ID; a null Row or a failed parse throws, and the catch
                    // shows the message.
                    ContractEditWindow win = new ContractEditWindow();
                    (win.DataContext as ContractEditViewModel).Id = int.Parse(this.Row["ID"].ToString());
                    bool? result = win.ShowDialog();
                    if (result == true)
                    {
                        Query("1");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                }
            }
        }
        private void Refresh()
        {
            Query("1");
        }
        /// <summary>
        /// Double-click reuses the Details path, which reads Row, so the grid must have updated Row
        /// before this command runs.
        /// </summary>
        private void RowDoubleClick()
        {
            Menu("Details");
        }
        private void RefreshRow(int? id)
        {
            if (!id.HasValue)
            {
                return;
            }
            string idWhere = string.Format("where id={0} ", BaseSql, id);
            var saveData = this.DataList.Clone();

            this.QuerySql = string.Format(string.Format(BaseSql, idWhere, BaseSqlOrder));

            saveData = Core.Proxy.DataRequest.Query(QuerySql, DataColumnUtils.IsSelectedDefaultTrue, true);

            DataRow dRow = saveData?.Rows[0];

            /// 先取到DataRow、然后table.select  
            this.DataList.Select($"[ID] = {id}").ToList().ForEach(r => { r.ItemArray = dRow.ItemArray; });

        }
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
        private int _totalCount;
        public string QuerySql
        {
            get
            {
                return _querySql;
            }
            set
            {
                _querySql = value;
                RaisePropertyChanged("QuerySql");
            }
        }
        private string _querySql;
        private List<object> parameters;

        public int PageCount
        {
            get
            {
                return this._pageCount;
            }

            set
            {
                this._pageCount = value;
                RaisePropertyChanged("PageCount");
            }
        }

        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime? EndTime
        {
            get
            {
                return this._endTime;
            }

            set
            {
                this._endTime = value;
                RaisePropertyChanged("EndTime");
            }
        }
        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime? StartTime
        {
            get
            {
                return this._startTime;
            }

            set
            {
                this._startTime = value;
                RaisePropertyChanged("StartTime");
            }
        }


        public string GroupBuyingManageName
        {
            get
            {
                return _groupBuyingManageName;
            }

            set
            {
                _groupBuyingManageName = value;
                RaisePropertyChanged("GroupBuyingManageName");
            }
        }
        /// <summary>
        /// 商品状态
        /// </summary>
        public int? GroupBuyingStatus
        {
            get
            {
                return _groupBuyingStatus;
            }

            set
            {
                _groupBuyingStatus = value;
                RaisePropertyChanged("GroupBuyingStatus");
            }
        }
        public string TimeText
        {
            set { _timeText = value; RaisePropertyChanged("TimeText"); }
            get { return _timeText; }
        }

        public string Visible
        {
            set
            {
                _visible = value;
                RaisePropertyChanged("Visible");
            }
            get
            {
                return _visible;
            }
        }



        /// <summary>
        /// Setting a table with at least one row also switches Visible to "Visible", writing the
        /// field directly and raising its notification. A null or empty table leaves Visible as it
        /// was.
        /// </summary>
        public DataTable SaveData
        {
            set
            {
                _saveData = value;
                if (_saveData != null && _saveData.Rows.Count > 0)
                {
                    _visible = "Visible";
                    RaisePropertyChanged("Visible");
                }
                RaisePropertyChanged("SaveData");
            }
            get { return _saveData; }
        }
        /// <summary>
        /// Only replacing the whole table raises DataList; in-place row edits and removals inside
        /// the current table do not pass through this setter.
        /// </summary>
        public DataTable DataList
        {
            set
            {
                _dataList = value;
                RaisePropertyChanged("DataList");
            }
            get { return _dataList; }
        }

        /// <summary>
        /// The grid's current row; the Details path reads its ID column.
        /// </summary>
        public DataRowView Row
        {
            set { _row = value; RaisePropertyChanged("Row"); }
            get { return _row; }
        }

        public int? SelectedIndex
        {
            set
            {
                _selectedIndex = value;
                RaisePropertyChanged("SelectedIndex");
            }
            get
            {
                return _selectedIndex;
            }
        }

        public bool? IsLoading
        {
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
            get
            {
                return _isLoading;
            }
        }
        public string ContractPlanName
        {
            get
            {
                return _contractPlanName;
            }

            set
            {
                _contractPlanName = value;
                RaisePropertyChanged("ContractPlanName");
            }
        }
        public DelegateCommand ExportCommand { set; get; }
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

        public string HandlePerson
        {
            get
            {
                return _handlePerson;
            }

            set
            {
                _handlePerson = value;
                RaisePropertyChanged("HandlePerson");
            }
        }
        public DelegateCommand RowDoubleClickCommand { set; get; }
        public DelegateCommand<string> MenuCommand { set; get; }
    }
}
