/*
 * Backs a grid where work orders are entered in bulk. The grid's rows live in a DataTable of nine
 * string columns. Rows come from an Excel import, a clipboard paste or a manually added blank
 * line. Import and Save fill in the client id and name by looking up each waybill number across
 * several order tables. Save walks every row, turns the type text into a numeric type id, skips
 * duplicates already in t_work_order and posts the rest as JSON, writing "1" or "2" and a message
 * into RunResult and RunResultMsg. Loaded has to run before paste or delete, because both use the
 * grid it stores.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using Newtonsoft.Json;
using Primary.Models;
using Primary.Models.Settings;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using BRIVABEX.Models.Settings;
using Column = BRIVABEX.Models.Column;

namespace Primary.ViewModels.WorkOrderManage
{
    using Customer = Primary.Models.Customer;
    /// <summary>
    /// Commands are wired in the constructor, but the grid reference only arrives later through
    /// LoadedCommand.
    /// </summary>
    public class WorkOrderBatchAddViewModel : NotificationObject
    {
        /// <summary>
        /// Filled by Loaded and exposed through WorkOrderTypeData so the view can offer type
        /// choices.
        /// </summary>
        List<IntEntry> _workOrderTypeData;
        /// <summary>
        /// Set only by Loaded; KeyDownPaste and DeleteRow read it for the current selection and
        /// column layout.
        /// </summary>
        DataGrid _dataGrid;
        /// <summary>
        /// Every column is typed string, so whatever is written into ClientId, whether an int or a
        /// name, is stored as text or DBNull.
        /// </summary>
        public DataTable _data;
        public DelegateCommand ImportCommand { get; set; }
        public DelegateCommand KeyDownPasteCommand { get; set; }
        public DelegateCommand DeleteRowCommand { get; set; }
        public DelegateCommand<DataGrid> LoadedCommand { get; set; }
        public DelegateCommand SaveCommand { get; set; }
        public DelegateCommand<DataGrid> DownLoadTemplateCommand { get; set; }
        public DelegateCommand<string> MenuCommand { get; set; }

        public List<IntEntry> WorkOrderTypeData
        {
            get => _workOrderTypeData; set
            {
                _workOrderTypeData = value;
                RaisePropertyChanged("WorkOrderTypeData");
            }
        }
        public DataTable Data
        {
            get => _data;
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }
        /// <summary>
        /// Tri-state value that starts unchecked and raises a change notification whenever it is
        /// set.
        /// </summary>
        private bool? _IsChecked = false;
        public bool? IsChecked
        {
            get => _IsChecked; set
            {
                _IsChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }

        public WorkOrderBatchAddViewModel()
        {
            MenuCommand = new DelegateCommand<string>(Meun);
            KeyDownPasteCommand = new DelegateCommand(KeyDownPaste);
            ImportCommand = new DelegateCommand(Import);
            SaveCommand = new DelegateCommand(Save);
            DownLoadTemplateCommand = new DelegateCommand<DataGrid>(DownLoadTemplate);
            DeleteRowCommand = new DelegateCommand(DeleteRow);
            LoadedCommand = new DelegateCommand<DataGrid>(Loaded);
            // These are the starting column ordinals. KeyDownPaste later reorders them, because
            // paste writes cells by position.
            DataTable dtTemp = new DataTable();
            dtTemp.Columns.Add("WayBillNum", typeof(string));
            dtTemp.Columns.Add("ClientName", typeof(string));
            dtTemp.Columns.Add("ClientId", typeof(string));
            dtTemp.Columns.Add("WorkOrderType", typeof(string));
            dtTemp.Columns.Add("QuestionDescribe", typeof(string));
            dtTemp.Columns.Add("Urgency", typeof(string));
            dtTemp.Columns.Add("Importance", typeof(string));
            dtTemp.Columns.Add("RunResult", typeof(string));
            dtTemp.Columns.Add("RunResultMsg", typeof(string));
            Data = dtTemp;
        }

        public void Import()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Excel文件|*.xls;*.xlsx";
            if (openFileDialog.ShowDialog() == true)
            {
                // Maps the localized header text found in the spreadsheet to table column names.
                // ClientName is mapped, but a row's name is only ever taken from the waybill
                // lookup below.
                Dictionary<string, string> Col = new Dictionary<string, string>();
                Col.Add(Core.Proxy.Language.Get("Lang.ClientName"), "ClientName");
                Col.Add(Core.Proxy.Language.Get("Lang.WayBillNum"), "WayBillNum");
                Col.Add(Core.Proxy.Language.Get("Lang.WorkOrderType"), "WorkOrderType");
                Col.Add(Core.Proxy.Language.Get("Lang.QuestionDescribe"), "QuestionDescribe");
                try
                {
                    DataTable dtExcel = ExcelHelper.ExcelToTable(openFileDialog.FileName, Col, "");
                    // The old rows are cleared before the new ones are added, so an import
                    // replaces the grid's contents instead of appending to them.
                    Data?.Clear();
                    for (int i = 0; i < dtExcel.Rows.Count; i++)
                    {
                        DataRow dr = Data.NewRow();
                        // Runs one database query per spreadsheet row. When the waybill matches no
                        // client, ClientId and ClientName stay empty, and Save tries the lookup
                        // again.
                        Dictionary<string, object> clientInfo = QueryClientName(dtExcel.Rows[i]["WayBillNum"].ToString());
                        if (clientInfo != null)
                        {
                            dr["ClientId"] = clientInfo["id"] == null ? (object)DBNull.Value : clientInfo["id"];
                            dr["ClientName"] = clientInfo["name"] == null ? "" : clientInfo["name"];
                        }
                        // Empty cells come back as DBNull, whose ToString gives an empty string,
                        // so blank cells become "" in the grid.
                        dr["WayBillNum"] = dtExcel.Rows[i]["WayBillNum"] == null ? "" : dtExcel.Rows[i]["WayBillNum"].ToString();
                        dr["WorkOrderType"] = dtExcel.Rows[i]["WorkOrderType"] == null ? "" : dtExcel.Rows[i]["WorkOrderType"].ToString();
                        dr["QuestionDescribe"] = dtExcel.Rows[i]["QuestionDescribe"] == null ? "" : dtExcel.Rows[i]["QuestionDescribe"].ToString();
                        Data.Rows.Add(dr);
                    }
                }
                catch (Exception e)
                {
                    // Any failure while reading the file or copying rows lands here; rows added
                    // before the failure stay in the table.
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.ExcelError") + e.Message);
                    return;
                }

            }
        }

        public void KeyDownPaste()
        {
            // Each DataColumn is moved to the DisplayIndex of the grid column whose SortMemberPath
            // has the same name. Table positions then match what the user sees, so the positional
            // writes below land in the visible columns.
            var dgHeader = _dataGrid.Columns;
            foreach (DataGridColumn col in dgHeader)
            {
                foreach (DataColumn dc in Data.Columns)
                {
                    if (dc.ColumnName == col.SortMemberPath)
                    {
                        dc.SetOrdinal(col.DisplayIndex);
                        break;
                    }
                }
            }
            List<string[]> list = GetExcelPaste();
            if (list != null)
            {
                //行
                int rowindex = 0;
                //列
                int columnindex = 0;
                //选中的第一个单元格坐标  
                var CurrentCellInfo = _dataGrid.SelectedCells;

                // With nothing selected, pasting starts at row 0, column 0; otherwise it starts at
                // the first entry of SelectedCells.
                if (CurrentCellInfo.Count > 0)
                {
                    var SelectInfo = CurrentCellInfo[0];
                    //获取粘贴的索引位置  
                    rowindex = Data.Rows.IndexOf((SelectInfo.Item as System.Data.DataRowView).Row);
                    columnindex = SelectInfo.Column.DisplayIndex;
                }
                for (int i = 0; i < list.Count; i++)
                {
                    if (rowindex >= this.Data.Rows.Count)
                    {
                        Data.Rows.Add(Data.NewRow());
                    }
                    int tempcolumnindex = columnindex;
                    for (int j = 0; j < list[i].Length; j++)
                    {
                        try
                        {
                            // Cells past the last column are dropped. For example, starting at
                            // column 7 of 9, a four-cell line fills columns 7 and 8 only.
                            if (tempcolumnindex >= Data.Columns.Count)
                            {
                                break;
                            }
                            // Trim also strips the '\r' that GetExcelPaste leaves at the end of
                            // each line's last cell.
                            this.Data.Rows[rowindex][tempcolumnindex] = list[i][j].Trim();
                            tempcolumnindex = tempcolumnindex + 1;
                        }
                        catch (Exception e)
                        {
                            // A failed cell write shows the exception and moves to the next column
                            // instead of abandoning the paste.
                            MessageBox.Show(e.ToString());
                            tempcolumnindex = tempcolumnindex + 1;
                        }
                    }
                    rowindex = rowindex + 1;
                }
            }
        }

        /// <summary>
        /// Returns null when the clipboard has no text or reading it fails; KeyDownPaste then does
        /// nothing.
        /// </summary>
        public List<string[]> GetExcelPaste()
        {
            try
            {
                string text = System.Windows.Clipboard.GetText();
                if (string.IsNullOrEmpty(text))
                {
                    return null;
                }
                // Spreadsheet clipboard text separates lines with line breaks and cells with tabs.
                // Trailing breaks are removed first so no empty last row is produced. For example,
                // "a\tb\r\nc\td\r\n" becomes [["a","b\r"],["c","d"]].
                string[] array = text.TrimEnd('\r', '\n').Split('\n');
                List<string[]> list = new List<string[]>();
                for (int i = 0; i < array.Length; i++)
                {
                    string[] array2 = array[i].Split('\t');
                    list.Add(array2);
                }
                return list;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return null;
            }
        }

        public void Loaded(DataGrid dg)
        {
            _dataGrid = dg;
            // The type list is loaded from DynamicDataProvider each time the grid loads.
            WorkOrderTypeData = new Data.DynamicDataProvider().WorkOrderType;
        }

        public void Meun(string parameter)
        {
            // "AddLine" appends a blank row and "Clear" empties the table; any other parameter
            // does nothing.
            if (parameter == "AddLine")
            {
                try
                {
                    DataRow dr = Data.NewRow();
                    Data.Rows.Add(dr);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                    return;
                }
            }
            if (parameter == "Clear")
            {
                Data.Clear();
            }
        }

        /// <summary>
        /// 按照运单号查询客户账号
        /// </summary>
        /// <param name="wayBillNum"></param>
        /// <returns></returns>
        public Dictionary<string, object> QueryClientName(string wayBillNum)
        {
            try
            {
                // Returns null for a blank waybill, for no match and for any exception, so callers
                // treat a failed query the same as a missing client.
                if (String.IsNullOrWhiteSpace(wayBillNum))
                {
                    return null;
                }
                // The trimmed waybill is bound to the ? placeholder through parames instead of
                // being written into the SQL text.
                string where = "";
                List<object> parames = new List<object>();
                if (!String.IsNullOrWhiteSpace(wayBillNum))
                {
                    where += "and p.waybill_num =?";
                    parames.Add(wayBillNum.Trim());
                }
                // A union of four order/client table pairs, so a waybill from any of them resolves
                // to a client; the outer filter then applies to the combined rows.
                string sql = String.Format(@"SELECT *
                                              FROM (select c.auth_id, c.name, o.waybill_num
                                                      from jnettms.t_order o, jnettms.t_client c
                                                     where o.client_id = c.id
                                                     union all 
                                                     select c.auth_id, c.name, o.waybill_num
                                                      from jnettms.t_order_pre o, jnettms.t_client c
                                                     where o.client_id = c.id
                                                    union all
                                                    select c.auth_id, c.name, o.waybill_num
                                                      from jnetwlms.t_sendout_order o, jnetwlms.t_client c
                                                     where o.client_id = c.id
                                                    union all
                                                    select c.auth_id, c.name, o.waybill_num
                                                      from jnetfba.t_order o, jnetfba.t_client c
                                                     where o.client_id = c.id) p
                                             where 1 = 1  {0}", where);
                if (!string.IsNullOrEmpty(sql))
                {
                    System.Data.DataTable rdt = Core.Proxy.DataRequest.Query(sql, parames.ToArray());
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    // Only the first matching row is used. "id" holds AUTH_ID converted to int?,
                    // not the client table's id column, and "name" holds NAME.
                    foreach (DataRow row in rdt.Rows)
                    {
                        int? id = Core.Proxy.Converter.Convert<int?>(row["AUTH_ID"].ToString());
                        string name = row["NAME"].ToString();
                        dict.Add("id", id);
                        dict.Add("name", name);
                        return dict;
                    }
                    return null;
                }
                return null;

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The template's columns come from the saved column settings for this grid's id when any
        /// exist.
        /// </summary>
        public void DownLoadTemplate(DataGrid grid)
        {
            string id = (string)grid.GetValue(Ext.ColumnManager.IdProperty);
            var Setting = Core.Proxy.SerializeUtils.Deserialize<ColumnSettingModel>();
            List<Column> list = new List<Column>();
            // Settings are keyed by the grid's attached ColumnManager id; a missing id or key
            // leaves the list empty.
            if (Setting != null && id != null && Setting.Setting.ContainsKey(id))
            {
                list = Setting.Setting[id];
            }
            List<Export.ExcelGridTextColumn> headers = new List<Export.ExcelGridTextColumn>();
            foreach (var column in list)
            {
                headers.Add(new Export.ExcelGridTextColumn(column.Header, column.Path));
            }
            // With no saved columns, the template falls back to waybill, type and description, the
            // columns Import expects besides the client name.
            if (headers.Count.Equals(0))
            {
                headers.Add(new Export.ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.WayBillNum"), "WayBillNum"));
                headers.Add(new Export.ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.WorkOrderType"), "WorkOrderType"));
                headers.Add(new Export.ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.QuestionDescribe"), "QuestionDescribe"));
            }
            Utils.ExportUtils.DownloadTemplate(headers, Core.Proxy.Language.Get("Lang.BatchAdd"));
        }

        public void Save()
        {
            try
            {
                // Rows are handled one at a time and each gets its own RunResult. An exception on
                // any row ends the loop, and the rows after it keep their previous result.
                foreach (DataRow dr in Data.Rows)
                {
                    // 根据运单号查询客户账号
                    if (Core.Proxy.Converter.Convert<int?>(dr["ClientId"]) == null)
                    {
                        var clientInfo = QueryClientName(dr["WayBillNum"].ToString());
                        if (clientInfo != null)
                        {
                            dr["ClientId"] = clientInfo["id"] == null ? (object)DBNull.Value : clientInfo["id"];
                            dr["ClientName"] = clientInfo["name"] == null ? "" : clientInfo["name"];
                        }
                        else
                        {
                            dr["RunResult"] = "2";
                            dr["RunResultMsg"] = Core.Proxy.Language.Get("Lang.Alert.NotExist", "Lang.Enum.Source.CLIENT");
                            continue;
                        }
                    }
                    //时间
                    string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    //大类
                    int? leibie = null;
                    // The type cell must exactly equal one of fifteen fixed labels, which give ids
                    // 1 to 15. Extra spaces, other wording or DBNull leave leibie null.
                    switch (dr["WorkOrderType"])
                    {
                        case "物流信息查询":
                            leibie = 1;
                            break;
                        case "国内仓库问题":
                            leibie = 2;
                            break;
                        case "货物丢失问题":
                            leibie = 3;
                            break;
                        case "货物破损问题":
                            leibie = 4;
                            break;
                        case "货物退件问题":
                            leibie = 5;
                            break;
                        case "货物赔偿问题":
                            leibie = 6;
                            break;
                        case "货物延误问题":
                            leibie = 7;
                            break;
                        case "货物关务问题":
                            leibie = 8;
                            break;
                        case "货物拦截问题":
                            leibie = 9;
                            break;
                        case "信息修改问题":
                            leibie = 10;
                            break;
                        case "仓储库存问题":
                            leibie = 11;
                            break;
                        case "货物错缺问题":
                            leibie = 12;
                            break;
                        case "纠纷协助问题":
                            leibie = 13;
                            break;
                        case "仓储头程问题":
                            leibie = 14;
                            break;
                        case "包裹到达待取通知":
                            leibie = 15;
                            break;
                    }
                    if (leibie == null)
                    {
                        dr["RunResult"] = "2";
                        dr["RunResultMsg"] = Core.Proxy.Language.Get("Lang.Validate.Mismatch", "Lang.Types");
                    }
                    else if (CheckingWorkOrderIsRepeat(dr["waybillNum"].ToString(), leibie))
                    {
                        dr["RunResult"] = "2";
                        dr["RunResultMsg"] = Core.Proxy.Language.Get("Lang.Alert.Repeat", "Lang.WorkOrder");
                    }
                    else
                    {
                        //封装参数
                        var param = new
                        {
                            clientNumber = dr["ClientId"],
                            channalPlatformId = Core.Proxy.Environmental.Id,
                            waybillNum = dr["waybillNum"],
                            typeId = leibie,
                            source = 1,
                            isLegal = 10,//是否合法
                            workLogType = 1,
                            submitTime = time,
                            question = dr["QuestionDescribe"],
                            submitUserName = Core.Proxy.Environmental.Account
                        };
                        //序列化
                        string paramJson = JsonConvert.SerializeObject(param);
                        // A row counts as successful only when Status is exactly "success"; any
                        // other status marks it "2" with the message the server returned.
                        var result = Core.Proxy.DataRequest.Post<int?>("/workorder/add", paramJson, 300000, true);
                        if (result.Status == "success")
                        {
                            dr["RunResult"] = "1";
                            dr["RunResultMsg"] = Core.Proxy.Language.Get("Lang.RunSuccess");
                        }
                        else
                        {
                            dr["RunResult"] = "2";
                            dr["RunResultMsg"] = result.Message;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        public bool CheckingWorkOrderIsRepeat(string waybillNum, int? typeId)
        {
            // Parameters are bound to the two ? placeholders in order: waybill first, then type
            // id.
            string sql = @"SELECT count(1) num FROM t_work_order t where t.waybill_num=? and t.type_id=?";
            System.Data.DataTable result = Core.Proxy.DataRequest.Query(sql, new object[] { waybillNum, typeId });
            //表中存在数量
            if (Core.Proxy.Converter.Convert<int>(result.Rows[0]["NUM"]) > 0)
            {
                return true;
            }
            return false;
        }
        public int? SelectIdByName(string name)
        {
            // The customer list is fetched once on first use and cached in dt for later calls.
            if (dt == null)
            {
                dt = new Primary.Data.DynamicDataProvider().Client;
            }
            if (dt?.Where(i => i.Name == (name ?? ""))?.ToArray().Length < 0)
            {
                return null;
            }
            // Matching is exact on Name; the Id of the first matching customer is converted to
            // int?, and no match gives null.
            var ClientEntry = dt.Where(i => i.Name == name).ToArray();
            if (ClientEntry.Count() > 0)
            {
                return Core.Proxy.Converter.Convert<int?>(ClientEntry[0].Id);
            }
            return null;
        }
        private List<Customer> dt;
        public void DeleteRow()
        {
            // Several selected cells can belong to the same row, so the set keeps each row once
            // and it is removed once.
            HashSet<System.Data.DataRow> drtNew = new HashSet<System.Data.DataRow>();
            var CurrentCellInfo = _dataGrid?.SelectedCells;
            // Returns without deleting anything if Loaded has not stored a grid yet.
            if (CurrentCellInfo == null)
                return;
            foreach (var select in CurrentCellInfo)
            {
                var dr = (select.Item as System.Data.DataRowView).Row;
                if (!drtNew.Contains(dr)) //检测添加项，无重复项  
                {
                    drtNew.Add(dr);
                }
            }
            foreach (var dr in drtNew)
            {
                Data.Rows.Remove(dr);
            }

        }
    }
}
