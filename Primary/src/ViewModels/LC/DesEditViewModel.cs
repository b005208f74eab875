/*
 * Drives an edit dialog for one destination record and its list of postcodes. The view passes its
 * DataGrid through LoadedCommand, which stores it and runs Query to fill Data (the form fields)
 * and PostCodeData (the grid table) for Id. The paste, add-row and delete-row commands then edit
 * PostCodeData through the stored grid, so Loaded must run before any of them. Save turns Data and
 * the postcode rows back into one JSON payload and posts it to an add or an update endpoint,
 * chosen by whether the loaded record has an ID, and accepts the dialog on success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using System.Windows;
using Core.Proxy;
using Primary.Utils;
using System.Windows.Threading;

namespace Primary.ViewModels.LC
{
    public class DesEditViewModel : NotificationObject
    {
        private bool _isDisplayM;//中文
        private string _desAuth;//修改主称权限
        private int? _id;//id
        /// <summary>
        /// Set only by Loaded; KeyDownPaste and DeleteRow read this grid's columns and selection,
        /// so they depend on Loaded having run first.
        /// </summary>
        private DataGrid _dataGrid;//dataGrid
        /// <summary>
        /// Grid table whose POSTCODE and POSTCODETYPE columns Save reads back, and whose column
        /// order KeyDownPaste aligns with the grid.
        /// </summary>
        private DataTable _postCodeData;
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CancelCommand { get; private set; }
        public DelegateCommand<DataGrid> LoadedCommand { get; private set; }
        public DelegateCommand KeyDownPasteCommand { get; private set; }
        public DelegateCommand DeleteRowCommand { get; private set; }
        public DelegateCommand AddRowCommand { get; private set; }
        public bool IsDisplayM
        {
          get { return _isDisplayM; }
          set
          {
            _isDisplayM = value;
            RaisePropertyChanged("IsDisplayM");
          }
        }
        public string DesAuth
        {
          get { return _desAuth; }
          set
          {
            _desAuth = value;
            RaisePropertyChanged("DesAuth");
          }
        }
        public int? Id
        {
          get { return _id; }
          set
          {
            _id = value;
            RaisePropertyChanged("Id");
          }
        }
        //表格
        public DataTable PostCodeData
        {
            get { return _postCodeData; }
            set
            {
                _postCodeData = value;
                RaisePropertyChanged("PostCodeData");
            }
        }
        //输入框数据
        private Dictionary<string, object> _data = new Dictionary<string, object>();
        public Dictionary<string, object> Data
        {
          get { return _data; }
          set
          {
            _data = value;
            RaisePropertyChanged("Data");
          }
        }
        public DesEditViewModel()
        {
          // The W_Des permission is turned into one of two WPF Visibility member names, so view
          // controls can bind their Visibility to DesAuth.
          if (UserPermition.HasPermition("W_Des"))
          {
            DesAuth = "Visible";
          }
          else
          {
            DesAuth = "Collapsed";
          }
          LoadedCommand = new DelegateCommand<DataGrid>(Loaded);
          SaveCommand = new DelegateCommand<Window>(Save);
          CancelCommand = new DelegateCommand<Window>(Cancel);
          KeyDownPasteCommand = new DelegateCommand(KeyDownPaste);
          DeleteRowCommand = new DelegateCommand(DeleteRow);
          AddRowCommand = new DelegateCommand(AddRow);

        }
        /////////////////////////////////////////方法/////////////////////////////////
        //加载编辑的数据
        public void Loaded(DataGrid dg)
        {
            _dataGrid = dg;
            Query();
        }
        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            try
            {
                // Besides the record's own fields, alias joins t.alias with the rows of
                // t_des_alias using ' | ', leaving out rows equal to t.alias ignoring case; e.g.
                // t.alias 'X' with alias rows 'x' and 'Y' gives 'X | Y', and a null t.alias gives
                // only the joined rows.
                string sql = @"
                                 select t.id,
                                       t.name,
                                       t.code,
                                       t.postcode_expression,
                                       t.phone_expression,
                                       t.memo,
                                       t.create_user,
                                       t.create_date,
                                       t.modify_user,
                                       t.modify_date,
                                       t.region,
                                       t.status,
                                       (select count(t3.postcode)
                                          from t_des_postcode t3
                                         where t3.des_id = 0) as postcode_count,
                                       (case
                                         when t.alias is null then
                                          tmp.alias
                                         else
                                          t.alias || ' | ' || tmp.alias
                                       end) alias
                                  from t_des t
                                  left join (select t1.des_id,
                                                    listagg(t1.alias, ' | ') within group(order by des_id) as alias
                                               from t_des_alias t1
                                              inner join t_des t2
                                                 on t1.des_id = t2.id
                                              where (t2.alias is null or upper(t1.alias) != upper(t2.alias))
                                              group by des_id) tmp
                                    on t.id = tmp.des_id
                                 where t.id = ? ";
                //查询单条目的数据
                Dictionary<string, object> data = DataRequest.QueryDictionary(sql, new object[] { Id }, forceKey: true);
                // Save later reads ID, REGION, CODE, NAME, POSTCODE_EXPRESSION, PHONE_EXPRESSION
                // and ALIAS from this dictionary by these upper-case keys.
                Data = data;
                //查询邮编数据
                string sql2 = "";
                // Without an Id or a found record, the 1!=1 query below matches no row, yet still
                // gives the grid a table with the postcode and type columns, ready for AddRow or
                // paste.
                if (Id.HasValue && data != null)
                {
                    // decode turns type 1 into 正常, 2 into 偏远 and any other value into empty text;
                    // Save maps these two labels back to 1 and 2.
                    sql2 = string.Format("select t.postcode,decode(t.type,1,'正常',2,'偏远','') postCodeType from t_des_postcode t where t.des_id={0}", Id);
                }
                else
                {
                    sql2 = "select t.postcode,decode(t.type,1,'正常',2,'偏远','') postCodeType from t_des_postcode t where 1!=1";
                }
                DataTable dataTable = DataRequest.Query(sql2, DataColumnUtils.IsSelectedDefaultFalse, true);
                PostCodeData = dataTable;
               
            }
            catch (Exception ex)
            {
                // A failure is only shown; a property not yet assigned by then keeps its previous
                // value, so PostCodeData can stay null on a first load.
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 保存
        /// </summary>
        public void Save(Window win)
        {
            // Precondition: Query has filled PostCodeData and Data, since both are used here
            // without a null check.
            List<dynamic> post = new List<dynamic>();
            if (PostCodeData.Rows.Count > 0)
            {
                foreach (DataRow row in PostCodeData.Rows)
                {
                    // The type stays null unless the postcode is non-empty and its label is one of
                    // the two known ones, and rows with an empty postcode are still sent; e.g.
                    // POSTCODE '100000' labelled 偏远 becomes {des_id: Id, postcode: '100000', type:
                    // 2}.
                    int? post_type=null;
                    if (!string.IsNullOrEmpty(Converter.Convert<string>(row["POSTCODE"])))
                    {
                        switch (Converter.Convert<string>(row["POSTCODETYPE"]))
                        {
                            case "正常":
                                post_type = 1;
                                break;
                            case "偏远":
                                post_type = 2;
                                break;
                            default:

                                break;
                        }
                    }
                   var postDic = new
                    {
                        des_id=Id,
                        postcode = Converter.Convert<string>(row["POSTCODE"]),
                        type = post_type

                    };
                    post.Add(postDic);
                }
            }
            // The payload id comes from the loaded record's ID entry rather than the Id property
            // and decides below between add and update, while each postcode entry carries the Id
            // property as des_id.
            var data = new
            {
                id = Converter.Convert<int?>(Data["ID"]),
              region = Converter.Convert<string>(Data["REGION"]),
              code = Converter.Convert<string>(Data["CODE"]),
              name = Converter.Convert<string>(Data["NAME"]),
              postcode_expression = Converter.Convert<string>(Data["POSTCODE_EXPRESSION"]),
              phone_expression = Converter.Convert<string>(Data["PHONE_EXPRESSION"]),
              alias = Converter.Convert<string>(Data["ALIAS"]),
              post_codes=post
            };
          // Only a null or empty name is rejected at this point; a name of spaces passes here and
          // is refused later only on the add path.
          if (string.IsNullOrEmpty(data.name)){
            MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Name"));
          }
          else
          {
            //准备数据
            string json = JsonConvert.SerializeObject(data);
            if (!data.id.HasValue)
            {
              if (string.IsNullOrWhiteSpace(data.name))
              {
                MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Name"));
              }
              else
              {
                //新增
                Result<int?> result = DataRequest.Post<int?>("/des/add", json, alert: true);
                // Setting DialogResult on a window shown with ShowDialog also closes it and hands
                // true to the caller; on failure the dialog stays open so the user can retry.
                if (result.Status == "success")
                {
                  Toast.Show(Language.Get("Lang.SaveSuccess"));
                  win.DialogResult = true;
                }
                else
                {
                  MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + result.Message);
                }
              }

            }
            else
            {
                //修改
                Result<int?> result = DataRequest.Post<int?>("/des/update", json, alert: true);
                if (result.Status == "success")
                {
                  Toast.Show(Language.Get("Lang.SaveSuccess"));
                  win.DialogResult = true;
                }
                else
                {
                  MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + result.Message);
                }
            }
          }
        }
        /// <summary>
        /// 关闭
        /// </summary>
            public void Cancel(Window win)
            {
                // Closes without setting DialogResult, so a ShowDialog caller receives false.
                win.Close();
            }
            /// <summary>
            /// 粘贴
            /// </summary>
            public void KeyDownPaste()
            {
                //将datatable的列索引设为和视图一样
                var c = _dataGrid.Columns;
                // Each table column whose name equals a grid column's SortMemberPath is moved to
                // that grid column's DisplayIndex, so a cell's display index can be used directly
                // as a table column index when writing values below.
                foreach (DataGridColumn item in c)
                {
                    foreach (DataColumn item2 in PostCodeData.Columns)
                    {
                        if (item2.ColumnName == item.SortMemberPath)
                        {
                            item2.SetOrdinal(item.DisplayIndex);
                            break;
                        }
                    }
                }
                //获取剪贴板内容
                List<string[]> arr = GetExcelPaste();
                if (arr != null)
                {
                    int start_row_index = 0;
                    int start_col_index = 0;
                    // Pasting starts at the first entry of SelectedCells, or at row 0, column 0
                    // when nothing is selected.
                    var selectedCells = _dataGrid.SelectedCells;
                    if (selectedCells.Count > 0)
                    {
                        var selectedCell = selectedCells[0];
                        start_row_index = PostCodeData.Rows.IndexOf((selectedCell.Item as DataRowView).Row);
                        start_col_index = selectedCell.Column.DisplayIndex;
                    }
                    // Rows past the end are appended one per clipboard line; e.g. with 2 rows and
                    // the start on row 1, pasting three lines fills row 1 and appends rows 2 and
                    // 3.
                    for (int i = 0; i < arr.Count; i++)
                    {
                        if (start_row_index >= PostCodeData.Rows.Count)
                        {
                            PostCodeData.Rows.Add(PostCodeData.NewRow());
                        }
                        int c_index = start_col_index;
                        for (int j = 0; j < arr[i].Length; j++)
                        {
                            try
                            {
                                // Cells beyond the last table column are dropped for that line
                                // only; the next line starts again at the start column.
                                if (c_index >= PostCodeData.Columns.Count)
                                {
                                    break;
                                }
                                // Trim also removes the '\r' left at the end of each line when the
                                // clipboard uses CRLF. A value the column rejects is skipped but
                                // the column index still advances, so later values stay in their
                                // columns.
                                PostCodeData.Rows[start_row_index][c_index] = arr[i][j].Trim();
                                c_index++;
                            }
                            catch (Exception ex)
                            { c_index++; }
                        }
                        start_row_index++;
                    }
                }
            }
            /// <summary>
            /// 获得剪贴板内容
            /// </summary>
            /// <returns></returns>
            public List<string[]> GetExcelPaste()
            {
                try
                {
                    string text = Clipboard.GetText();
                    if (string.IsNullOrEmpty(text))
                    {
                        // A null result tells KeyDownPaste to paste nothing; the catch below
                        // returns null too after showing the error.
                        return null;
                    }
                    // Spreadsheet clipboard text uses '\n' between rows and '\t' between cells.
                    // TrimEnd removes the trailing line break, so no empty last row appears; the
                    // tabs of blank first or last cells stay.
                    string[] rows = text.TrimEnd('\r', '\n').Split('\n');
                    List<string[]> arr = new List<string[]>();
                    for (int i = 0; i < rows.Length; i++)
                    {
                        string[] cols = rows[i].Split('\t');
                        arr.Add(cols);
                    }
                    return arr;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return null;
                }
            }
            //DataGrid删除
            public void DeleteRow()
            {
                // A row appears in SelectedCells once for each of its selected cells, so rows are
                // gathered into a set first and then each is removed exactly once.
                HashSet<DataRow> hash = new HashSet<DataRow>();
                var selectedCells = _dataGrid.SelectedCells;
                foreach (var cell in selectedCells)
                {
                    DataRow row = (cell.Item as DataRowView).Row;
                    if (!hash.Contains(row))
                    {
                        hash.Add(row);
                    }
                }
                foreach (DataRow row in hash)
                {
                    PostCodeData.Rows.Remove(row);
                }
            }
            //DataGrid新增
            public void AddRow()
            {
                try
                {
                    // The new row takes the table's columns; IsSelected must be one of them,
                    // otherwise the error is shown and no row is added.
                    DataRow row = PostCodeData.NewRow();
                    row["IsSelected"] = false;
                    PostCodeData.Rows.Add(row);
                }
                catch (Exception ex)
                {

                    MessageBox.Show(ex.Message);
                }

            }
          }
}
