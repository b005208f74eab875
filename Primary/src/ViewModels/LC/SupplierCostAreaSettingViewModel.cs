/*
 * A view model for editing the area rows that belong to one price id (Id). Query fills Data, which
 * the grid edits, and SaveData, which Search filters back into Data. Picking a Row runs
 * PriceSelect, which copies its name and status into Des and Status and decides IsEditable;
 * reading Des writes the name back into the row. Save, Delete and Import take the rows in Data
 * whose IsSelected column is set and send them to the server as JSON, or read them from an Excel
 * sheet. Export and DownloadTemplate hand column lists to the Excel helpers.
 */
using Controls;
using Controls.ViewModels;
using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System.Data;
using System.Windows;
using Core.Proxy;
using Primary.Views.WIN;
using Primary.ViewModels.WIN;
using Microsoft.Win32;
using Primary.Utils;
using Primary.Models;
using Primary.Data;
using System.Linq;
using Newtonsoft.Json;

namespace Primary.ViewModels.LC
{
    /// <summary>
    /// 供应商价格条款设置
    /// </summary>
    public class SupplierCostAreaSettingViewModel : NotificationObject
    {
        //供应商报价 设置

        #region property
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }
        //主界面报价和信息
        private DataTable _data;
        /// <summary>
        /// Table bound to the grid; Save, Delete, Export and Import all work on whatever table this
        /// points to at the time.
        /// </summary>
        public DataTable Data
        {
            get { return _data; }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }
        //主界面报价和信息
        private DataTable _saveData;
        /// <summary>
        /// Rows as loaded by Query; Search reads from it and never changes it by filtering.
        /// </summary>
        public DataTable SaveData
        {
            get { return _saveData; }
            set
            {
                _saveData = value;
                RaisePropertyChanged("SaveData");
            }
        }

        private DataRowView _row;
        /// <summary>
        /// Setting a row runs PriceSelect before the change notices, so Des, Status and IsEditable
        /// already match the new row when the view reads Row and Editable.
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                PriceSelect();
                RaisePropertyChanged("Row");
                RaisePropertyChanged("Editable");
            }
        }

        /// <summary>
        /// Read-only; the Row setter raises its change notice, since nothing else would tell the
        /// view that it changed.
        /// </summary>
        public bool Editable
        {
            get { return Row != null; }
        }

        //代码数据集
        private List<Destination> _dataDes;
        /// <summary>
        /// The destination list the drop-down shows; SelectDes replaces it with a filtered copy of
        /// SaveDataDes.
        /// </summary>
        public List<Destination> DataDes
        {
            get { return _dataDes; }
            set
            {
                _dataDes = value;
                RaisePropertyChanged("DataDes");
            }
        }
        private List<Destination> _saveDataDes;
        /// <summary>
        /// The full destination list that SelectDes filters and falls back to when the typed text
        /// is blank.
        /// </summary>
        public List<Destination> SaveDataDes
        {
            get { return _saveDataDes; }
            set
            {
                _saveDataDes = value;
                RaisePropertyChanged("SaveDataDes");
            }
        }
        //打开代码下拉
        private bool _isDropDownOpen;
        public bool IsDropDownOpen
        {
            get { return _isDropDownOpen; }
            set
            {
                _isDropDownOpen = value;
                RaisePropertyChanged("IsDropDownOpen");
            }
        }

        private string _des;
        /// <summary>
        /// Text bound to the destination box; PriceSelect and SelectDes both go through it.
        /// </summary>
        public string Des
        {
            get
            {
                // Reading Des has a side effect: a non-empty value is written into the NAME column
                // of the selected row, so typed or picked text reaches the row whenever the
                // binding or SelectDes reads it. Null or empty text leaves the row untouched.
                if (!string.IsNullOrEmpty(_des)) {
                    if (Row != null) {
                        Row["NAME"] = _des;
                    }
                }
                return _des;
            }
            set
            {
                _des = value;
                RaisePropertyChanged("Des");
            }
        }

        private bool _isEditable = true;
        /// <summary>
        /// 是否允许修改名称
        /// </summary>
        public bool IsEditable
        {
            // PriceSelect sets this false for rows that carry a PRICE_ID and true for rows without
            // one.
            get { return _isEditable; }
            set
            {
                _isEditable = value;
                RaisePropertyChanged("IsEditable");
            }
        }

        /// <summary>
        /// 状态
        /// </summary>
        private int? _status = 1;
        /// <summary>
        /// Starts at 1, the same value Add and Import give new rows; SelectStatus copies it into
        /// the selected row.
        /// </summary>
        public int? Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }
        #endregion
        /// <summary>
        /// Each command calls the same-named method below with no CanExecute check, so the methods
        /// guard their own preconditions.
        /// </summary>
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand SelectDesCommand { get; private set; }
        public DelegateCommand PriceSelectedCommand { get; private set; }
        public DelegateCommand ImportCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand DownloadTemplateCommand { get; private set; }
        public DelegateCommand SelectStatusCommand { get; private set; }

        //全局主/条款模糊搜索
        public Action<string> SearchAction { get; set; }

        /// <summary>
        /// Price id these areas belong to: the Query parameter, the priceId sent by Save and
        /// Delete, and at 0 it makes Delete return at once.
        /// </summary>
        public int Id { get; set; }


        public SupplierCostAreaSettingViewModel()
        {
            SaveDataDes = new DynamicDataProvider().Destination;
            DataDes = new DynamicDataProvider().Destination;
            QueryCommand = new DelegateCommand(Query);
            AddCommand = new DelegateCommand(Add);
            SaveCommand = new DelegateCommand(Save);
            DeleteCommand = new DelegateCommand(Delete);
            SelectDesCommand = new DelegateCommand(SelectDes);
            PriceSelectedCommand = new DelegateCommand(PriceSelect);
            ExportCommand = new DelegateCommand(Export);
            ImportCommand = new DelegateCommand(Import);
            DownloadTemplateCommand = new DelegateCommand(DownloadTemplate);
            SelectStatusCommand = new DelegateCommand(SelectStatus);
            // Exposes Search so outer code can run the global fuzzy search on this screen.
            SearchAction = new Action<string>(Search);
            
        }
        /// <summary>
        /// Lists every area of price Id, joined to t_des by name; is_valid is 1 when that name has
        /// a t_des row, and a discount of 0 comes back as null.
        /// </summary>
        public void Query()
        {
            string sql = @"
                select t.area_id,
                       t.status,
                       t.name,
                       t.charged_mark,
                       t.estimated_time,
                       t.weight_limit,
                       t.length_limit,
                       t.volume_limit,
                       t.description,
                       t.price_id,
                       t2.code,
                       (case when t2.id is null then 0 else 1 end) as is_valid,
                                   (case
                                     when t.discount is null or t.discount = 0 then
                                      null
                                     else
                                      t.discount
                                   end) as discount
                  from t_area t
                  left join t_des t2
                    on t.name = t2.name
                 where t.price_id = ?";

            // The same query runs twice so that Data and SaveData are two separate tables. Edits
            // act on Data, and SaveData keeps the rows as loaded so that Search filters them and
            // can go back to them.
            Data = DataRequest.Query(sql, new object[] { Id },DataColumnUtils.IsSelectedDefaultFalse, true);
            SaveData = DataRequest.Query(sql, new object[] { Id }, DataColumnUtils.IsSelectedDefaultFalse, true);
        }

        /// <summary>
        /// A non-empty term builds a fresh table from SaveData's matching rows, so edits to the
        /// filtered grid do not reach SaveData.
        /// </summary>
        public void Search(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                var newDatatale = new DataTable();
                newDatatale = SaveData.Clone();
                // NAME is matched against the term as typed, CODE against the term trimmed and
                // upper-cased; e.g. " ab" finds a CODE containing "AB" but only a NAME containing
                // " ab".
                var varlist = SaveData.AsEnumerable().Where(a => a["NAME"].ToString().Contains(str) || a["CODE"].ToString().Contains(str.ToUpper().Trim()));
                foreach (var item in varlist)
                {
                    // ItemArray copies the values; adding the SaveData row itself would fail
                    // because a DataRow can belong to one table only.
                    newDatatale.Rows.Add(item.ItemArray);
                }
                Data = newDatatale;
            }
            else
            {
                // An empty term makes Data and SaveData the same table, so edits, imports and
                // deletes made afterwards also show in SaveData.
                Data = SaveData;
            }
        }

        //保存
        public void Save()
        {
            //获取数据集
            List<DataRow> dateRows = Data.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
            // PRICE_ID of the row in hand. It decides whether that row goes to update or to
            // addBatch.
            int? priceId = 0;
            string warn = "";
            // Only rows whose IsSelected parses as true are saved; with none, the check-data
            // message is shown.
            if (dateRows.Count > 0)
            {
                List<object> list = new List<object>();
                List<object> addList = new List<object>();
                foreach (DataRow row in dateRows)
                {
                    // The routing below uses the row's own PRICE_ID, while the payload's priceId
                    // is always taken from Id.
                    priceId = Converter.Convert<int?>(row["PRICE_ID"]);
                    var data = new
                    {
                        areaId = Converter.Convert<int?>(row["AREA_ID"]),
                        name = Converter.Convert<string>(row["NAME"]),
                        status = Converter.Convert<string>(row["STATUS"]),
                        estimatedTime = Converter.Convert<string>(row["ESTIMATED_TIME"]),
                        weightLimit = Converter.Convert<decimal?>(row["WEIGHT_LIMIT"]),
                        lengthLimit = Converter.Convert<decimal?>(row["LENGTH_LIMIT"]),
                        volumeLimit = Converter.Convert<decimal?>(row["VOLUME_LIMIT"]),
                        priceId = Converter.Convert<int?>(Id),
                        description = Converter.Convert<string>(row["DESCRIPTION"]),
                        chargedMark = Converter.Convert<string>(row["CHARGED_MARK"]),
                        discount = Converter.Convert<decimal?>(row["DISCOUNT"])
                    };
                    // Each selected row is checked before anything is posted, so one message lists
                    // every missing name and partition.
                    if (string.IsNullOrWhiteSpace(data.name))
                    {
                        warn += Language.Get("Lang.Alert.Required", "Lang.Des") + "\r\n";
                    }

                    // An area id of 0 and a missing one both count as no partition.
                    if (data.areaId == 0)
                    {
                        warn += Language.Get("Lang.Alert.Required", "Lang.Partition") + "\r\n";
                    }
                    if(data.areaId == null)
                    {
                        warn += Language.Get("Lang.Alert.Required", "Lang.Partition") + "\r\n";
                    }
                    (priceId != null && priceId > 0 ? list : addList).Add(data);
                }
                // Any warning stops the whole save; neither request is sent.
                if (!string.IsNullOrEmpty(warn))
                {
                    MessageBox.Show(warn);
                    return;
                }
                // Rows with a positive PRICE_ID go to /area/update in one request; rows whose
                // PRICE_ID is null or 0 go to /area/addBatch in a second one.
                if (list.Count > 0)
                {
                    try
                    {
                        string s = JsonConvert.SerializeObject(list);
                        Result<int?> result = Core.Proxy.DataRequest.Post<int?>("/area/update", s, timeout: 300000, alert: true);
                        if (result.Status == "success")
                        {
                            Toast.Show(Language.Get("Lang.UpdateSuccess"));
                            // Reloading here does not affect the add request below, because
                            // addList was built from the rows before this Query.
                            Query();
                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.UpdateFailed") + result.Message);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message);
                    }
                }
                //没有有编号，新定义
                if (addList.Count > 0)
                {
                    try
                    {
                        string s = JsonConvert.SerializeObject(addList);
                        // Runs even when the update request above failed; each request reports its
                        // own result.
                        Result<int?> result = Core.Proxy.DataRequest.Post<int?>("/area/addBatch", s, timeout: 300000, alert: true);
                        if (result.Status == "success")
                        {
                            Toast.Show(Language.Get("Lang.SaveSuccess"));
                            Query();
                        }
                        else
                        {
                            // The add failure is shown in a TextWindow instead of a message box,
                            // so a long server message stays readable.
                            TextWindow window = new TextWindow();
                            window.Text = Language.Get("Lang.SaveFailed") + result.Message;
                            window.ShowDialog();
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message);
                    }
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }

        /// <summary>
        /// 价格表修改
        /// </summary>
        public void PriceSelect()
        {
            // With no row selected nothing changes, so Des, Status and IsEditable keep the
            // previous row's values.
            if (Row != null)
            {
                Des = Converter.Convert<string>(Row["NAME"]); //名称
                Status = Converter.Convert<int?>(Row["STATUS"]);//状态
                //价格模板
                if (Converter.Convert<int?>(Row["PRICE_ID"]) == null)
                {
                    // Only rows without a PRICE_ID let the name be changed; rows with one keep
                    // their NAME.
                    IsEditable = true;
                }
                else
                {
                    IsEditable = false;
                }
            }
        }

        /// <summary>
        /// 导入
        /// </summary>
        public void Import()
        {
            // The grid is emptied only after a file is chosen, so cancelling the dialog leaves
            // Data as it was.
            string warn = string.Empty;
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Excel文件|*.xls;*.xlsx";
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                // The table Data points to is cleared before the file is read, so a sheet that
                // fails to load leaves the grid empty.
                Data.Rows.Clear();
                // Maps the localized header text in the sheet to the DataTable column it fills;
                // the same text keys are used by Export and DownloadTemplate.
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add(Language.Get("Lang.Des"), "NAME");
                dict.Add(Language.Get("Lang.Partition"), "AREA_ID");
                dict.Add(Language.Get("Lang.ExpectArrivalTime"), "ESTIMATED_TIME");
                dict.Add(Language.Get("Lang.LimitWeight"), "WEIGHT_LIMIT");
                dict.Add(Language.Get("Lang.LimitLength"), "LENGTH_LIMIT");
                dict.Add(Language.Get("Lang.LimitVolume"), "VOLUME_LIMIT");
                dict.Add(Language.Get("Lang.Instructions"), "DESCRIPTION");
                dict.Add(Language.Get("Lang.Discount"), "DISCOUNT");
                dict.Add(Language.Get("Lang.IsPowered"), "CHARGED_MARK");
                dict.Add("IsSelected", "IsSelected");
                dict.Add("STATUS", "STATUS");
                dict.Add("", "PRICE_ID");
                try
                {
                    DataTable dt = ExcelHelper.ExcelToTable(dialog.FileName, dict, "");
                    // Data takes its columns from the imported sheet, not from the query. Only
                    // columns named in the mapping above are present afterwards. Rows added later
                    // start unselected, as on a queried table.
                    Data = dt.Clone();
                    Data.Columns["IsSelected"].DefaultValue = false;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Every imported row is given STATUS 1, whatever the sheet holds.
                        dt.Rows[i]["STATUS"] = 1;
                        string name = string.Empty;
                        Dictionary<string, object> des = new Dictionary<string, object>();
                        //检查代码
                        if (!string.IsNullOrWhiteSpace(dt.Rows[i]["NAME"].ToString()))
                        {
                            name = dt.Rows[i]["NAME"].ToString().Trim();
                        }
                        string desSql = @"
                                                select 
                                                t.id,
                                                t.name
                                                from t_des t 
                                                where
                                                t.status = 1 and t.name=? order by t.name asc";
                        // Each name is looked up in the active t_des rows, one query per sheet
                        // row; a blank name is looked up as an empty string.
                        des = DataRequest.QueryDictionary(desSql, new object[] { name }, true);
                        // A name the lookup does not find is listed in the warning and its row is
                        // left out of Data; the other rows are still imported.
                        if (des["NAME"] == null)
                        {
                            warn += string.Format(dt.Rows[i]["NAME"].ToString() + ":" + Language.Get("Lang.Alert.NotExist", "Lang.Des") + "\r\n");
                        }
                        else
                        {
                            Data.Rows.Add(dt.Rows[i].ItemArray);
                        }
                    }

                    // Unknown names are reported together after the loop, in a window that can
                    // hold many lines.
                    if (!string.IsNullOrEmpty(warn))
                    {
                        TextWindow window = new TextWindow();
                        window.Text = warn;
                        window.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Language.Get("Lang.ExcelError") + ex.Message);
                }
            }
        }
        /// <summary>
        /// 导出
        /// </summary>
        public void Export()
        {
            // Only a null Data is refused; an empty table is still passed to the export window.
            if (Data == null)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            // The nine columns here share their header keys with Import's map, so an exported file
            // can be read back by Import.
            List<global::Export.ExcelGridTextColumn> cols = new List<global::Export.ExcelGridTextColumn>();
            cols.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.Des"), "NAME"));
            cols.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.Partition"), "AREA_ID"));
            cols.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.ExpectArrivalTime"), "ESTIMATED_TIME"));
            cols.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.LimitWeight"), "WEIGHT_LIMIT"));
            cols.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.LimitLength"), "LENGTH_LIMIT"));
            cols.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.LimitVolume"), "VOLUME_LIMIT"));
            cols.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.Instructions"), "DESCRIPTION"));
            cols.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.Discount"), "DISCOUNT"));
            cols.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.IsPowered"), "CHARGED_MARK"));

            // The window is shown non-modally and gets the Data table itself, so later changes to
            // the grid's table are visible to it.
            ExportWindow win = new ExportWindow();
            (win.DataContext as ExportViewModel).DataSouce = Data;
            (win.DataContext as ExportViewModel).Columns = cols;
            (win.DataContext as ExportViewModel).Name = Language.Get("Lang.SetPartition");
            win.Show();
        }

        /// <summary>
        /// 模板下载
        /// </summary>
        public void DownloadTemplate()
        {
            List<global::Export.ExcelGridTextColumn> cols = new List<global::Export.ExcelGridTextColumn>();
            cols.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.Des"), "NAME"));
            cols.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.Partition"), "AREA_ID"));
            cols.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.ExpectArrivalTime"), "ESTIMATED_TIME"));
            cols.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.LimitWeight"), "WEIGHT_LIMIT"));
            cols.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.LimitLength"), "LENGTH_LIMIT"));
            cols.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.LimitVolume"), "VOLUME_LIMIT"));
            cols.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.Instructions"), "DESCRIPTION"));
            cols.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.Discount"), "DISCOUNT"));
            cols.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.IsPowered"), "CHARGED_MARK"));
            // The template has the nine export columns plus VOLUMETRIC_METHOD; Import's header map
            // has no entry for this one.
            cols.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.BubbleCountingMethod") , "VOLUMETRIC_METHOD"));
            ExportUtils.DownloadTemplate(cols, Language.Get("Lang.AreaTemplate"));
        }

        /// <summary>
        /// Writes Status into the selected row, so it needs a Row to be selected when the command
        /// runs.
        /// </summary>
        public void SelectStatus()
        {
            Row["STATUS"] = Status;
        }

        /// <summary>
        /// Appends a blank row with STATUS 1 and no PRICE_ID, so Save sends it to /area/addBatch
        /// and PriceSelect lets its name be edited.
        /// </summary>
        public void Add()
        {
            DataRow row = Data.NewRow();
            row["STATUS"] = 1;
            Data.Rows.Add(row);
        }

        public void Delete()
        {
            string warn = "";
            // Id 0 means no price is loaded, and the method returns without a message.
            if (Id == 0)
            {
                return;
            }
            // Selected rows are gathered first, because removing rows from Data.Rows while
            // enumerating it would throw.
            List<DataRow> datas = new List<DataRow>();
            foreach (DataRow row in Data.Rows)
            {
                if (row["IsSelected"].Equals("True"))
                {
                    datas.Add(row);
                }
            }
            foreach (DataRow row in datas)
            {
                var data = new
                {
                    name = row["NAME"] == null ? "" : row["NAME"].ToString(),
                    priceId = Id
                };
                string s = JsonConvert.SerializeObject(data);
                // One delete request per row, keyed by name and Id, not by AREA_ID.
                Result<int?> result = Core.Proxy.DataRequest.Post<int?>("/area/delete", s, timeout: 300000, alert: true);
                if (result.Status == "success")
                {
                    // Only rows the server confirms are removed from the grid; failed rows stay
                    // and are listed.
                    Data.Rows.Remove(row);
                }
                else
                {
                    // Each failed row adds a line of its name followed by the server message.
                    warn += row["NAME"] == null ? "" : row["NAME"].ToString() + result.Message + "\r\n";
                }
            }
            if (warn != "")
            {
                MessageBox.Show(warn);
            }
        }

        private void SelectDes()
        {
            try
            {
                // Reading Des here also writes it into the selected row through the getter.
                if (string.IsNullOrWhiteSpace(Des))
                {
                    DataDes = SaveDataDes;
                }
                else
                {
                    // DataDes is reassigned on every pass, so the last character decides the
                    // search. For example, "A北" ends in a character between 0x4e00 and 0x9fbb,
                    // which filters by Name, while "北A" filters by Code.
                    char[] list = Des.ToCharArray();
                    for (int i = 0; i < list.Length; i++)
                    {
                        //输入的包含汉字就只检索名称，其他都是匹配编号
                        if (list[i] >= 0x4e00 && list[i] <= 0x9fbb)   //汉字的编码是0x4e00-0x9fbb
                        {
                            DataDes = SaveDataDes.Where(p => p.Name.Contains(Des)).ToList();
                        }
                        else
                        {
                            // Codes are matched against the trimmed, upper-cased text, and
                            // destinations without a code never match.
                            DataDes = SaveDataDes.Where(P => !string.IsNullOrEmpty(P.Code) && P.Code.Contains(Des.ToUpper().Trim())).ToList();
                        }
                    }
                }
                // The drop-down opens even when the filter found nothing.
                IsDropDownOpen = true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

    }
}
