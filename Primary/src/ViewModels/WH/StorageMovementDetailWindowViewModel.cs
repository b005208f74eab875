/*
 * Shows the lines of one stock movement: for the movement whose ID comes from ParaRow, each item's
 * code and quantity together with the names of its origin and target blocks. Loaded writes that ID
 * into the base SELECT and calls Query. Query adds no filters, hands the page bounds from
 * PageArgument to SqlUtils.ConvertSql and loads the rows into DataList on a BackgroundWorker.
 * ParaRow must therefore be set, with an ID column, before the window's Loaded command runs. The
 * print menu entry checks that exactly one row is ticked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Utils;
using Primary.Views.WH;

namespace Primary.ViewModels.WH
{
    class StorageMovementDetailWindowViewModel : NotificationObject
    {

        /// <summary>
        /// True while the worker fetch runs; the completed handler sets it back to false.
        /// </summary>
        private bool? _isLoading = false;
        private string BaseSql;
        private string BaseSqlOrder;
        private DataTable _dataList;
        private DataRowView _row;
        private int? _selectedIndex;
        private int _totalCount;
        private string _querySql;
        private DataRowView _paraRow;
        /// <summary>
        /// This is the first window size: a type "1" query sets PageArgument.RowsStart to it and
        /// RowsEnd to 0.
        /// </summary>
        private int _pageCount = 5000;
        private MenuPermition _permition = new MenuPermition();
        public DelegateCommand LoadedCommand { get; set; }
        public DelegateCommand UnLoadedCommand { get; set; }
        public DelegateCommand RefreshCommand { get; set; }
        public DelegateCommand<string> QueryCommand { get; set; }
        public DelegateCommand RowDoubleClickCommand { get; set; }
        public Action<string> SearchAction { get; set; }
        public DelegateCommand<string> MenuCommand { get; set; }
        public DelegateCommand DeleteCommand { get; set; }
        public DelegateCommand DetailCommand { get; set; }
        /// <summary>
        /// Setting the table updates TotalCount to its row count, or 0 when the worker result is
        /// null.
        /// </summary>
        public DataTable DataList
        {
            get { return this._dataList; }
            set
            {
                _dataList = value;
                this.TotalCount = value?.Rows.Count ?? 0;
                this.RaisePropertyChanged("DataList");
            }
        }
        public DataRowView Row
        {
            get { return this._row; }
            set
            {
                this._row = value;
                this.RaisePropertyChanged("Row");
            }
        }
        public int? SelectedIndex
        {
            get { return this._selectedIndex; }
            set
            {
                this._selectedIndex = value;
                this.RaisePropertyChanged("SelectedIndex");
            }
        }
        public bool? IsLoading
        {
            get { return this._isLoading; }
            set
            {
                this._isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }
        public int PageCount
        {
            get { return this._pageCount; }
            set
            {
                this._pageCount = value;
                this.RaisePropertyChanged("PageCount");
            }
        }
        public int TotalCount
        {
            set { this._totalCount = value; this.RaisePropertyChanged("TotalCount"); }
            get { return this._totalCount; }
        }
        public string QuerySql
        {
            get { return _querySql; }
            set
            {
                this._querySql = value;
                this.RaisePropertyChanged("QuerySql");
            }
        }
        public DataRowView ParaRow
        {
            get { return _paraRow; }
            set
            {
                this._paraRow = value;
                this.RaisePropertyChanged("ParaRow");
            }
        }

        /// <summary>
        /// Here parameter stays empty and Parameters has no values, since Query adds no filters.
        /// </summary>
        string parameter;
        List<object> Parameters;
        public StorageMovementDetailWindowViewModel()
        {
            this.LoadedCommand = new DelegateCommand(Loaded);
            this.UnLoadedCommand = new DelegateCommand(UnLoaded);
            this.RefreshCommand = new DelegateCommand(Refresh);
            this.QueryCommand = new DelegateCommand<string>(Query);
            this.RowDoubleClickCommand = new DelegateCommand(RowDoubleClick);
            this.SearchAction = new Action<string>(Search);
            this.MenuCommand = new DelegateCommand<string>(Menu);
        }
        private void Loaded()
        {
            this.MenuInit();

            // The left joins keep the movement row even when it has no items, with null item
            // columns. Otherwise each item gives its own row, so t.id repeats once per item.
            BaseSql = @"
                                   SELECT t.id,
                 origin_block.name o_name,
                 target_block.name t_name,
                 i.quantity,
                 si.code, 
                 t.create_user,
                 t.create_date,
                 t.inner_number
            FROM T_STORAGE_MOVEMENT t
            left join T_STORAGE_MOVEMENT_ITEM i
              on t.id = i.storage_movement_id
            left join t_storage_item si
              on i.storage_item_id = si.id
            left join t_storage_block origin_block
              on t.origin_block_id = origin_block.id
            left join t_storage_block target_block
              on t.target_block_id = target_block.id
                         WHERE 1 = 1  and t.id = 
                            "+Converter.Convert<int?>(ParaRow["ID"]).ToString();
            // The format slots are appended after the ID so that Query's string.Format can fill
            // them with the empty filter and the ORDER BY. No other braces may appear in this
            // text.
            BaseSql += "{0} {1}";
            BaseSqlOrder = " ORDER BY t.id";
            // ParaRow["ID"] has already been read above, so Query formats a statement bound to
            // this one movement.
            this.Query("1");
        }
        private void Query(string type)
        {
            try
            {
                parameter = "";
                Parameters = new List<object>();
                // Type "1" gives RowsStart 5000 and RowsEnd 0 with the default PageCount. Each
                // type "2" call then moves both bounds up by 5000, RowsEnd taking the old
                // RowsStart first.
                if (type == "1")//查询
                {
                    PageArgument.RowsStart = this.PageCount;
                    PageArgument.RowsEnd = 0;
                }
                if (type == "2")//刷新
                {
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart = PageArgument.RowsStart + 5000;
                }
                // {0} is filled with the empty filter text and {1} with the ORDER BY clause.
                QuerySql = SqlUtils.ConvertSql(string.Format(BaseSql, parameter, BaseSqlOrder), PageArgument.RowsStart, PageArgument.RowsEnd);
                if (!string.IsNullOrEmpty(this.QuerySql))
                {
                    BackgroundWorker bgw = new BackgroundWorker();
                    bgw.DoWork += (sender, e) =>
                    {
                        try
                        {

                            // DoWork runs on a worker thread, so clearing the bound table is sent
                            // to the UI dispatcher and waits until it is done.
                            Application.Current.Dispatcher.Invoke(new Action(() => DataList?.Clear()));
                            IsLoading = true;
                            DataTable dtTemp = DataRequest.Query(this.QuerySql, Parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse);
                            e.Result = dtTemp;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };
                    bgw.RunWorkerCompleted += (sender, e) =>
                    {
                        // This runs on the UI thread, the thread that started the worker, so the
                        // grid binding updates there.
                        this.DataList = (DataTable)e.Result;
                        IsLoading = false;
                    };
                    bgw.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// The only menu key handled is print, which first requires exactly one checked row.
        /// </summary>
        private void Menu(string aOperType)
        {
            if (aOperType.Equals("print"))
            {
                // A null DataList, or zero or several rows whose IsSelected text parses as true,
                // shows the select-one prompt and returns.
                List<string> idList = DataList?.AsEnumerable().Where(i => bool.Parse((i["IsSelected"].ToString()))).Select(i => i["ID"].ToString()).ToList();
                if (idList == null || idList.Count != 1)
                {
                    MessageBox.Show(Language.TryGet("Lang.PleaseSelectedOne"));
                    return;
                }
            }
        }
        private void UnLoaded()
        {

        }
        private void Refresh()
        {
            // Refresh restarts from the first window.
            Query("1");
        }
        public void Search(string str)
        {

        }
        private void RowDoubleClick()
        {

        }
        /// <summary>
        /// Re-reads rows for one ID and copies them into DataList. The regex strips only the format
        /// slots, so the movement-ID condition already in BaseSql stays part of the inner query.
        /// </summary>
        private void RefreshRow(int? id)
        {
            if (!id.HasValue) return;
            string tempSql = @"select 0 RN,t.* from
                                            ( {0} ) t where t.ID={1} ";
            string SqlStr = string.Format(tempSql, Regex.Replace(BaseSql, @"\{.*\}", ""), id);
            DataTable dtTemp = DataRequest.Query(SqlStr, DataColumnUtils.IsSelectedDefaultTrue); ;
            DataRow dRow = dtTemp?.Rows[0];
            // Because t.id repeats once per item, several grid rows can match, and each of them
            // receives the values of the first fetched row.
            this.DataList.Select(string.Format("[ID] = {0}", id)).ToList().ForEach(r => { r.ItemArray = dRow.ItemArray; });
        }
        private void MenuInit()
        {

        }
        public MenuPermition Permition
        {
            get { return this._permition; }
            set
            {
                this._permition = value;
                this.RaisePropertyChanged("Permition");
            }
        }
        /// <summary>
        /// Visibility flags for the add, modify and delete entries. Each starts as
        /// Visibility.Visible, the enum's default value, until it is set.
        /// </summary>
        public class MenuPermition : NotificationObject
        {
            private System.Windows.Visibility _addVisibleVisibility;
            private System.Windows.Visibility _modVisibleVisibility;
            private System.Windows.Visibility _delVisibleVisibility;
            public System.Windows.Visibility AddVisible
            {
                get { return this._addVisibleVisibility; }
                set
                {
                    this._addVisibleVisibility = value;
                    this.RaisePropertyChanged("AddVisible");
                }
            }
            public System.Windows.Visibility ModVisible
            {
                get { return this._modVisibleVisibility; }
                set
                {
                    this._modVisibleVisibility = value;
                    this.RaisePropertyChanged("ModVisible");
                }
            }
            public System.Windows.Visibility DelVisible
            {
                get { return this._delVisibleVisibility; }
                set
                {
                    this._delVisibleVisibility = value;
                    this.RaisePropertyChanged("DelVisible");
                }
            }
        }
    }
}
