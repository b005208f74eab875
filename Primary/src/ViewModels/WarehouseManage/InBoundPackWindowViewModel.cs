/*
 * View model for a window that lists the packages of one inbound order and the detail lines of a
 * chosen package, and saves edits to those lines. Loaded reads the order ID from ParaRow and fills
 * DataList from t_package. RowDoubleClick reads the package ID from Row and fills DetailList from
 * t_package_detail. SaveDetail posts each detail line's ID, RECEIVE_QTY and MEMO to the server,
 * one request per line. ParaRow must be set before the window loads, and Row before a
 * double-click.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Utils;
using Primary.Views.WarehouseManage;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace Primary.ViewModels.WarehouseManage
{
    /// <summary>
    /// Holds tracking fields, all as strings; the class neither converts nor checks any value.
    /// </summary>
    class trackItem
    {
        public string city
        {
            get; set;
        }
        public string date
        {
            get; set;
        }
        public string status
        {
            get; set;
        }
        public string state_id
        {
            get; set;
        }
        public string note
        {
            get; set;
        }
        public string error
        {
            get; set;
        }
        public string error_id
        {
            get; set;
        }
        public string tk
        {
            get; set;
        }
        public string tk_iid
        {
            get; set;
        }
    }
    class InBoundPackDetailWindowViewModel : NotificationObject
    {
        public DelegateCommand LoadedCommand { get; set; }
        public DelegateCommand SaveDetailCommand { get; set; }
        public DelegateCommand UnLoadedCommand { get; set; }
        public DelegateCommand RefreshCommand { get; set; }
        public DelegateCommand QueryCommand { get; set; }
        public DelegateCommand RowDoubleClickCommand { get; set; }
        public Action<string> SearchAction { get; set; }
        public DelegateCommand<string> MenuCommand { get; set; }
        /// <summary>
        /// RefreshRow wraps this text as a subquery filtered by id, so it must be a complete SELECT
        /// that returns an id column.
        /// </summary>
        string BaseSql = "";
        string BaseSqlOrder = "T.CREATION_TIME DESC";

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
        private DataTable _detailList;
        public DataTable DetailList
        {
            get { return _detailList; }
            set
            {
                _detailList = value;
                RaisePropertyChanged("DetailList");
            }
        }


        private DataRowView _detailRow;
        public DataRowView DetailRow
        {
            get { return _detailRow; }
            set
            {
                _detailRow = value;
                RaisePropertyChanged("DetailRow");
            }
        }
        private DataRowView _paraRow;
        public DataRowView ParaRow
        {
            get { return _paraRow; }
            set
            {
                _paraRow = value;
                RaisePropertyChanged("ParaRow");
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
       
        private int? _selectedIndex;
        public int? SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                _selectedIndex = value;
                RaisePropertyChanged("SelectedIndex");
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
        /// Only these five commands are created here; QueryCommand, MenuCommand and SearchAction
        /// are left unassigned.
        /// </summary>
        public InBoundPackDetailWindowViewModel()
        {
            LoadedCommand = new DelegateCommand(Loaded);
            SaveDetailCommand = new DelegateCommand(SaveDetail);
            UnLoadedCommand = new DelegateCommand(UnLoaded);
            RefreshCommand = new DelegateCommand(Refresh);
            RowDoubleClickCommand = new DelegateCommand(RowDoubleClick);
        }

        /// <summary>
        /// Sends every line of DetailList as a separate request, collects the failure messages, and
        /// reports success only if none failed.
        /// </summary>
        private void SaveDetail()
        {
            string error = "";
            if (DetailList == null)
            {
                return;
            }
            // With DetailList set but DetailRow null, every line is skipped, error stays empty and
            // the success message still appears.
            foreach (DataRow dRow in DetailList.Rows)
            {
                if (DetailRow == null)
                {
                    continue;
                }
                // Only these three columns go to the server; the ID is converted to int and the
                // other two values are sent as they are.
                Dictionary<string, dynamic> dict = new Dictionary<string, dynamic>
                {
                    {"id" , dRow["ID"].Convert<int>()},
                    { "RECEIVE_QTY", dRow["RECEIVE_QTY"]},
                    { "MEMO", dRow["MEMO"]},
                };
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(dict);
                // Each line is posted on its own, so lines saved before a failure stay saved and
                // the lines after it are still sent.
                var result = DataRequest.Post<int?>("Primary/sendin/package/detail", json, 300000, true);
                // Each failure is shown at once and its message is also appended to error, which
                // then blocks the final success message.
                if (result.Status != "success")
                {
                    error += result.Message;
                    Utils.MessageUtils.SaveFailed(result.Message);
                }
            }
            if (error == "")
            {
                Utils.MessageUtils.SaveSuccess();
                return;
            }
        }
        /// <summary>
        /// Loads the packages of the order whose ID is in ParaRow; the null-conditional lets a null
        /// ParaRow reach the null check instead of throwing.
        /// </summary>
        private void Loaded()
        {
            try
            {
                int? id = (ParaRow?["ID"]).Convert<int>();
                if (id == null)
                {
                    return;
                }
                
                // The order ID is put straight into the SQL text as a number taken from the
                // converted ID.
                DataList = DataRequest.Query(string.Format("SELECT * FROM t_package where sendin_order_id = {0} ", id), DataColumnUtils.IsSelectedDefaultFalse, true);
            }
            catch (Exception)
            {
                throw;
            }
        }
        private void UnLoaded()
        {

        }

        private void Refresh()
        {

        }

        public void Search(string str)
        {
           
        }

        /// <summary>
        /// Loads the detail lines of the package in Row. Row is indexed without a null check, so it
        /// must hold the clicked row first; otherwise the exception is rethrown by the catch.
        /// </summary>
        private void RowDoubleClick()
        {
            try
            {
                int? id = Row["ID"].Convert<int?>();
                if (id == null)
                {
                    return;
                }
                DetailList = DataRequest.Query(string.Format("SELECT * FROM t_package_detail where package_id  ={0}", id), DataColumnUtils.IsSelectedDefaultFalse, true);
            }
            catch (Exception)
            {
                throw;
            }

           
        }

        
        /// <summary>
        /// Reloads one package row by ID and copies its values onto the matching rows of DataList,
        /// leaving the other rows and their order unchanged.
        /// </summary>
        private void RefreshRow(int? id)
        {
            if (id == null)
            {
                return;
            }

            string sql = string.Format(
                        @"select * from
                                            ( {0} ) where id={1} ", BaseSql, id);
            DataTable temp = DataList.Clone();
           
            // The cloned table is replaced by the query result, so the clone's schema is not what
            // gets used.
            temp = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultTrue, true);

            // Rows[0] expects the query to return at least one row; with zero rows it throws, even
            // though temp itself may be null.
            DataRow dRow = temp?.Rows[0];
            // order有多条记录，只刷新id匹配的行
            DataList.Select(string.Format("[ID] = {0}", id)).ToList().ForEach(r =>
            {
                r.ItemArray = dRow.ItemArray; // 替换为查询得到的，id相同的唯一row
            });
        }
        
       
    }
}
