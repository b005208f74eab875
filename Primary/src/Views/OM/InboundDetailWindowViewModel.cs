/*
 * Backs a detail window for one inbound record, whose header row the caller passes in as ParaRow.
 * On load it sets the BaseSql template and runs Query to fill DataList in the background. The
 * template lists the record's items joined to their stock item data, with the summed accepted
 * quantity per item. Save posts the header's ID, acceptance status and memo fields as JSON to
 * /inbound/update and closes the window on success. The print menu command sends the codes of the
 * selected rows to /print/sku, writes the returned base64 PDF under the working directory and
 * opens it with the default program.
 */
using LineSetting;
using Core.Proxy;
using Primary.Utils;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace Primary.Views.OM
{
    class InboundDetailWindowViewModel : NotificationObject
    {
        /// <summary>
        /// The constructor switches this to Visible.
        /// </summary>
        private Visibility _show = Visibility.Collapsed;


        #region 基础属性


        public DelegateCommand LoadedCommand { get; set; }

        public DelegateCommand UnLoadedCommand { get; set; }

        public DelegateCommand RefreshCommand { get; set; }

        public DelegateCommand<string> QueryCommand { get; set; }

        public DelegateCommand RowDoubleClickCommand { get; set; }
        
        public Action<string> SearchAction { get; set; }

        public DelegateCommand<string> MenuCommand { get; set; }

        public DelegateCommand DeleteCommand { get; set; }

        public DelegateCommand DetailCommand { get; set; }

        public DelegateCommand<Window> SaveCommand { get; set; }

        #endregion

        #region 页面属性
        /// <summary>
        /// Show，显示
        /// </summary>
        public Visibility Show
        {
            get { return _show; }
            set { _show = value; RaisePropertyChanged("Show"); }
        }

        private DataTable _dataList = null;
        /// <summary>
        /// 主表
        /// </summary>
        public DataTable DataList
        {
            get { return _dataList; }
            set { _dataList = value; RaisePropertyChanged("DataList"); }
        }

        private Dictionary<string, string> _data = null;
        /// <summary>
        /// 输入项
        /// </summary>
        public Dictionary<string, string> Data
        {
            get { return _data; }
            set { _data = value; }
        }

        private DataRowView _row = null;
        /// <summary>
        /// 选中的一行数据
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            set { _row = value; RaisePropertyChanged("Row"); }
        }


        private int? _selectedIndex = null;
        /// <summary>
        /// 行号
        /// </summary>
        public int? SelectedIndex
        {
            get { return _selectedIndex; }
            set { _selectedIndex = value; RaisePropertyChanged("SelectedIndex"); }
        }


        private bool? _isLoading = false;
        /// <summary>
        /// 加载中。。。
        /// </summary>
        public bool? IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; RaisePropertyChanged("IsLoading"); }
        }

        /// <summary>
        /// Query("1") uses this as the first page's RowsStart, while Query("2") steps by the
        /// literal 5000.
        /// </summary>
        private int _pageCount = 5000;
        /// <summary>
        /// 分页大小：最多5000
        /// </summary>
        public int PageCount
        {
            get { return _pageCount; }
            set { _pageCount = value; RaisePropertyChanged("PageCount"); }
        }

        private int _totalCount;
        /// <summary>
        /// 记录数合计;
        /// </summary>
        public int TotalCount
        {
            get { return _totalCount; }
            set { _totalCount = value; RaisePropertyChanged("TotalCount"); }
        }



        private string _querySql;
        /// <summary>
        /// 查询SQL语句
        /// </summary>
        public string QuerySql
        {
            get { return _querySql; }
            set { _querySql = value; RaisePropertyChanged("QuerySql"); }
        }

        /// <summary>
        /// Must be set before the Loaded command fires, because Loaded runs Query at once and that
        /// reads ParaRow["ID"]. Save also reads its ID, ACCEPT_STATUS and MEMO1 to MEMO5 columns,
        /// so edits bound to this row are what gets saved.
        /// </summary>
        private DataRowView _paraRow;
        /// <summary>
        /// 主表的查询参数
        /// </summary>
        public DataRowView ParaRow
        {
            get { return _paraRow; }
            set { _paraRow = value; RaisePropertyChanged("ParaRow"); }
        }
        #endregion 页面属性




        #region 页面变量


        #region Query

        /// <summary>
        /// 查询基础SQL
        /// </summary>
        private String BaseSql;

        /// <summary>
        /// 排序语句
        /// </summary>
        private String BaseSqlOrder;

        /// <summary>
        /// 拼接主表查询语句的参数
        /// </summary>
        private String parameter;

        /// <summary>
        /// 查询参数
        /// </summary>
        private List<object> Parameters;

        #endregion

        #region Save

        #endregion


        #region 页面交互


        #endregion



        #endregion

        /// <summary>
        /// 构造方法
        /// </summary>
        public InboundDetailWindowViewModel()
        {


            LoadedCommand = new DelegateCommand(Loaded);

            UnLoadedCommand = new DelegateCommand(UnLoaded);

            RefreshCommand = new DelegateCommand(Refresh);

            QueryCommand = new DelegateCommand<string>(Query);

            RowDoubleClickCommand = new DelegateCommand(RowDoubleClick);

            SearchAction = new Action<string>(Search);

            MenuCommand = new DelegateCommand<string>(Menu);

            SaveCommand = new DelegateCommand<Window>(Save);

            Show = Visibility.Visible;
            





        }
        public void Save(Window win)
        {
            try
            {

                // Sends header fields from ParaRow only, not the item grid. The "" + value form
                // turns DBNull or null into an empty string, so every status and exception field
                // is a string; exception and exception1 both carry MEMO1.
                string data = Newtonsoft.Json.JsonConvert.SerializeObject(new
                {
                    id = Converter.Convert<int?>(ParaRow["ID"].ToString()),
                    status = "" + ParaRow["ACCEPT_STATUS"],
                    exception = "" + ParaRow["MEMO1"],
                    exception1 = "" + ParaRow["MEMO1"],
                    exception2 = "" + ParaRow["MEMO2"],
                    exception3 = "" + ParaRow["MEMO3"],
                    exception4 = "" + ParaRow["MEMO4"],
                    exception5 = "" + ParaRow["MEMO5"]
                });
                // Post is typed with int? because this endpoint's Data is read as an optional
                // number; only Status is checked here.
                Result<int?> result = DataRequest.Post<int?>("/inbound/update", data);
                
                if (result.Status == "success")
                {
                    MessageBox.Show(Language.Get("Lang.SaveSuccess"));
                    win.DialogResult = true;
                }
                else
                {
                    // Unlike the entry dialog, the server's message is not shown; the window stays
                    // open.
                    MessageBox.Show(Language.Get("Lang.SaveFailed"));
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        #region mothed
        private void Loaded()
        {

            // BaseSql and BaseSqlOrder must be assigned before Query("1") runs, since Query
            // formats both into the paged SQL.
            MenuInit();



            // {0} receives the filter built in Query and {1} the ORDER BY clause. WHERE 1 = 1 lets
            // every filter start with "and". The acc subquery sums accepted quantities over all
            // acceptances of this inbound for the same storage item, and yields null when there
            // are none; pre is the planned quantity.
            BaseSql = @"
                        SELECT i.storage_item_id,
       i.quantity pre,
       i.ext1,
       i.ext2,
       i.ext3,
       i.ext4,
       i.ext5,
       i.ext6,
       i.memo,
       si.code,
       si.image,
       si.weight,
       si.length,
       si.width,
       si.height,
       si.summary,
       (SELECT sum(ai.quantity) quantity
          FROM T_INBOUND_ACCEPT a
          left join T_INBOUND_ACCEPT_ITEM ai
            on a.id = ai.inbound_accept_id
         where a.inbound_id = i.inbound_id
           and ai.storage_item_id = i.storage_item_id
         group by ai.storage_item_id) acc
  FROM t_Inbound_Item i
  left join t_storage_item si
    on i.storage_item_id = si.id 
                         WHERE 1 = 1  {0} {1}
                            ";

            // Fills the {1} slot; ordering by item id keeps page boundaries stable between the "1"
            // and "2" page requests.
            BaseSqlOrder = "order by i.id";

            Query("1");
        }

        /// <summary>
        /// 查询方法
        /// </summary>
        private void Query(string type)
        {
            // Builds the same filter as the entry dialog: inbound_id bound to ParaRow's ID, then
            // the paged SQL from BaseSql. Type "1" resets to RowsStart = PageCount and RowsEnd =
            // 0. Type "2" advances one page, so 5000/0 becomes 10000/5000. Loading then runs on a
            // BackgroundWorker.
            try
            {
                //拼接sql
                parameter = "";

                Parameters = new List<Object>();



                parameter += " and i.inbound_id =? ";
                Parameters.Add(ParaRow["ID"].ToString());


                if (type == "1")
                {
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }
                if (type == "2")
                {

                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart = PageArgument.RowsStart + 5000;
                }
                //查询数据不为空时,执行查询
                QuerySql = SqlUtils.ConvertSql(string.Format(BaseSql, parameter, BaseSqlOrder), PageArgument.RowsStart, PageArgument.RowsEnd);
                if (!string.IsNullOrEmpty(QuerySql))
                {
                    // Empties the grid while loading; the worker's result replaces the whole table
                    // when it completes.
                    DataList?.Clear();
                    var worker = new BackgroundWorker();
                    worker.DoWork += delegate (object sender, DoWorkEventArgs e)
                    {
                        try
                        {
                            this.IsLoading = true;
                            DataTable result = DataRequest.Query(QuerySql, Parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = result;
                        }
                        catch (Exception c)
                        {
                            // A failure leaves e.Result null, so the completed handler sets
                            // DataList to null and shows the empty-result toast.
                            MessageBox.Show(c.Message);
                        }

                    };
                    // Runs on the UI thread that started the worker, so DataList, TotalCount and
                    // IsLoading change there.
                    worker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
                    {


                        DataList = (DataTable)e.Result;

                        if (DataList == null || DataList.Rows.Count == 0)
                        {
                            Toast.Show(Language.Get("Lang.QueryEmpty"));
                        }

                        if (DataList != null)
                        {
                            TotalCount = DataList.Rows.Count;
                        }
                        this.IsLoading = false;
                    };
                    worker.RunWorkerAsync();

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void Menu(string aOperType)
        {

            // Only "print" is handled. Rows whose IsSelected cell parses as true give their CODE,
            // and with none selected the user is prompted and nothing is sent.
            if (aOperType.Equals("print"))
            {
                var selectedRow = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => (i["CODE"].ToString())).ToList();
                if (selectedRow == null || selectedRow.Count < 1)
                {
                    MessageBox.Show(Language.TryGet("Lang.PleaseSelectedOne"));
                    return;
                }
                // Joins the selected codes for the URL below, so codes A1 and B2 give codes=A1,B2.
                string skus = string.Join(",", selectedRow);

                try
                {
                    // Serialises to an empty JSON object {}; the codes and label type travel in
                    // the URL, not the body.
                    Dictionary<string, Object> data = new Dictionary<string, Object>();
                    var worker = new BackgroundWorker();
                    worker.DoWork += delegate (object sender, DoWorkEventArgs e)
                    {

                        this.IsLoading = true;
                        String param = Newtonsoft.Json.JsonConvert.SerializeObject(data);

                        Result<String> result = DataRequest.Post<String>("/print/sku?type=PDF_4x3&codes=" + skus, param);
                        if (result.Status == "success" && !string.IsNullOrEmpty(result.Data))
                        {

                            String downloadFolderPath = System.Environment.CurrentDirectory + @"\DownloadTemplate";
                            // The name carries a timestamp to the second, so two prints in the
                            // same second write to the same file.
                            String fileName = downloadFolderPath + @"\SKU标签-" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";

                            // Restores '+' characters that URL-style decoding turns into spaces.
                            // FromBase64String skips whitespace, so leaving them would corrupt the
                            // decoded bytes.
                            result.Data = result.Data.Replace(' ', '+');

                            byte[] bit = new MemoryStream(Convert.FromBase64String(result.Data)).ToArray();
                            try
                            {
                                if (!Directory.Exists(downloadFolderPath))
                                {
                                    Directory.CreateDirectory(downloadFolderPath);
                                }
                                // Both File.Create and FileMode.Create create or truncate the
                                // file. The first handle is closed before the stream reopens it
                                // for writing.
                                File.Create(fileName).Close();
                                using (Stream sw = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                                {

                                    sw.Write(bit, 0, bit.Length);
                                    sw.Flush();
                                    sw.Close();

                                }
                                // Set only after a successful write, so the completed handler
                                // launches a file only when one exists; any failure leaves it
                                // null.
                                e.Result = fileName;
                            }
                            catch (Exception a)
                            {
                                MessageBox.Show(a.Message);
                            }

                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.PrintFail") + result.Message);
                        }
                    };
                    worker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
                    {
                        // e.Error is set when DoWork threw, for example a FormatException from the
                        // decode above, which sits outside the inner try. Process.Start on a file
                        // path opens it with its associated program.
                        if (e.Error == null && e.Result != null)
                        {
                            Process.Start((string)e.Result);
                        }
                        this.IsLoading = false;
                    };
                    worker.RunWorkerAsync();

                }
                catch (System.Exception ex)
                {
                    // Only failures while setting up the worker reach this catch, and they are
                    // logged and rethrown. Exceptions inside DoWork surface through e.Error
                    // instead.
                    Console.WriteLine(ex);
                    throw;
                }

            }
        }




        private void UnLoaded()
        {
        }
        private void Refresh()
        {
            // Reloads from the first page window.
            Query("1");
        }
        /// <summary>
        /// 搜索查询
        /// </summary>
        /// <param name="str"></param>
        public void Search(string str)
        {

        }

        private void RowDoubleClick()
        {



        }
        /// <summary>
        /// 刷新行
        /// </summary>
        /// <param name="id"></param>
        private void RefreshRow(int? id)
        {

            // Reloads one row by ID. The greedy regex removes from the first { to the last } on a
            // line, taking both the filter and order slots. The result is wrapped as a subquery
            // filtered on ID, and the returned values are copied over each DataList row whose ID
            // matches. A missing id returns at once.
            if (!id.HasValue)
            {
                return;
            }
            DataTable rt = DataRequest.Query(String.Format(@"select 0 RN,t.* from
                                            ( {0} ) t where t.ID={1} ", Regex.Replace(BaseSql, @"\{.*\}", ""), id), DataColumnUtils.IsSelectedDefaultTrue);
            // rt?.Rows[0] is null only when no table came back, and an empty table throws here.
            // The copy relies on matching column order.
            DataRow dRow = rt?.Rows[0];
            DataList.Select(string.Format("[ID] = {0}", id)).ToList().ForEach(r => r.ItemArray = dRow.ItemArray);

        }

        /// <summary>
        /// 菜单权限
        /// </summary>
        private void MenuInit()
        {
        }
        #endregion


        #region 菜单权限类

        /// <summary>
        /// Each Visibility starts at the enum default, Visible, because MenuInit sets nothing.
        /// </summary>
        private MenuPermition _permition = new MenuPermition();
        /// <summary>
        /// 菜单权限
        /// </summary>
        public MenuPermition Permition
        {
            get { return _permition; }
            set { _permition = value; RaisePropertyChanged("Permition"); }
        }

        public class MenuPermition : NotificationObject
        {

            private Visibility _addVisibleVisibility;
            private Visibility _modVisibleVisibility;
            private Visibility _delVisibleVisibility;
            /// <summary>
            /// 新增按钮权限
            /// </summary>
            public Visibility AddVisible
            {
                get { return _addVisibleVisibility; }
                set { _addVisibleVisibility = value; RaisePropertyChanged("AddVisible"); }
            }
            /// <summary>
            /// 修改按钮权限
            /// </summary>
            public Visibility ModVisible
            {
                get { return _modVisibleVisibility; }
                set { _modVisibleVisibility = value; RaisePropertyChanged("ModVisible"); }
            }
            /// <summary>
            /// 删除菜单权限
            /// </summary>
            public Visibility DelVisible
            {
                get { return _delVisibleVisibility; }
                set { _delVisibleVisibility = value; RaisePropertyChanged("DelVisible"); }
            }
        }
        #endregion



    }
}
