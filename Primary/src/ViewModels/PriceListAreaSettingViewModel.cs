/*
 * Backs a screen that edits the delivery areas of one price list, whose id is held in Id. Query
 * loads the rows twice: Data feeds the grid, and SaveData keeps the unfiltered copy that Search
 * filters from. Rows are changed in the grid, added by Add, or loaded from Excel by Import. Save
 * then posts the ticked rows to the server, and Delete removes ticked rows by destination name and
 * price id. A second, in-memory list of destinations (SaveDataDes) is filtered into DataDes by
 * SelectDes to fill the destination drop-down. The selected row in Row ties PriceSelect,
 * SelectStatus and the Des property together.
 */
using Controls;
using Controls.ViewModels;
using Core.Proxy;
using Export;
using Microsoft.Win32;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Utils;
using Primary.ViewModels.WIN;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;

namespace Primary.ViewModels
{
    public class PriceListAreaSettingViewModel : Microsoft.Practices.Prism.ViewModel.NotificationObject
    {

        public PriceListAreaSettingViewModel() 
        {

            // Two separate provider instances fill the destination lists. SaveDataDes stays the
            // full list that SelectDes filters from, and DataDes is the list the drop-down
            // currently shows.
            SaveDataDes = new DynamicDataProvider().Destination;
            DataDes = new DynamicDataProvider().Destination;
            QueryCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(Query);
            AddCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(Add);
            SaveCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(Save);
            DeleteCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(Delete);

            SelectDesCommand= new Microsoft.Practices.Prism.Commands.DelegateCommand(SelectDes);
            PriceSelectedCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(PriceSelect);
            ExportCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(Export);
            ImportCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(Import);
            DownloadTemplateCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(DownloadTemplate);
            SelectStatusCommand= new Microsoft.Practices.Prism.Commands.DelegateCommand(SelectStatus);
            // SearchAction is a settable delegate rather than a command, so callers pass the
            // search text straight to Search.
            SearchAction = Search;
        }

        /// <summary>
        /// 查询
        /// </summary>
        public Microsoft.Practices.Prism.Commands.DelegateCommand QueryCommand { get; private set; }


        /// <summary>
        /// 增加
        /// </summary>
        public Microsoft.Practices.Prism.Commands.DelegateCommand AddCommand { get; private set; }

        /// <summary>
        /// 保存
        /// </summary>
        public Microsoft.Practices.Prism.Commands.DelegateCommand SaveCommand { get; private set; } 


        /// <summary>
        /// 删除
        /// </summary>
        public Microsoft.Practices.Prism.Commands.DelegateCommand DeleteCommand { get; private set; } 

        /// <summary>
        /// 选择目的地
        /// </summary>
        public Microsoft.Practices.Prism.Commands.DelegateCommand SelectDesCommand { get; private set; }


        /// <summary>
        /// 更新
        /// </summary>
        public Microsoft.Practices.Prism.Commands.DelegateCommand UpdateCommand { get; private set; }

        /// <summary>
        /// 价格表切换
        /// </summary>
        public Microsoft.Practices.Prism.Commands.DelegateCommand PriceSelectedCommand { get; private set; }
        /// <summary>
        /// 导入
        /// </summary>
        public Microsoft.Practices.Prism.Commands.DelegateCommand ImportCommand { get; private set; }
        /// <summary>
        /// 导出
        /// </summary>
        public Microsoft.Practices.Prism.Commands.DelegateCommand ExportCommand { get; private set; }
        /// <summary>
        /// 下载模板
        /// </summary>
        public Microsoft.Practices.Prism.Commands.DelegateCommand DownloadTemplateCommand { get; private set; }

        /// <summary>
        /// 选择状态
        /// </summary>
        public Microsoft.Practices.Prism.Commands.DelegateCommand SelectStatusCommand { get; private set; }

        /// <summary>
        /// 模糊搜索
        /// </summary>
        public Action<string> SearchAction { get; set; } 

        /// <summary>
        /// Starts as null and is filled only when a row is selected; it does not write back into
        /// the row.
        /// </summary>
        private int? _volumetricMethod = null;
        public int? VolumetricMethod { get { return _volumetricMethod; } set { _volumetricMethod = value; RaisePropertyChanged("VolumetricMethod"); } }

        /// <summary>
        /// Id is the price list id. Query filters on it, Save stamps it into every payload as
        /// priceId, and Delete refuses to run while it is 0.
        /// </summary>
        public int Id { get; set; }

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

        /// <summary>
        /// Data is the table the grid shows. After a search it can be a detached copy of SaveData,
        /// and after an import it is a new table built from the sheet.
        /// </summary>
        private DataTable _data;
        public DataTable Data
        {
            get { return _data; }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }
        /// <summary>
        /// SaveData is the last queried result. Search reads from it, and an empty search puts this
        /// same instance back into Data.
        /// </summary>
        private DataTable _saveData;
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
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                // Editable is derived from Row, so its change notice is raised here as well;
                // without it, bindings on Editable would not refresh when the selection changes.
                _row = value;
                if (_row != null)
                {
                    // Selecting a row copies its VOLUMETRIC_METHOD into VolumetricMethod. Save
                    // sends each row's own value.
                    VolumetricMethod = Converter.Convert<int?>(_row["VOLUMETRIC_METHOD"]);
                }

                RaisePropertyChanged("Row");
                RaisePropertyChanged("Editable");
            }
        }

        public bool Editable
        {
            get
            {
                return Row != null;
            }
        }

        /// <summary>
        /// Defaults to true, so before any row is picked the screen is treated as editing a new
        /// row; PriceSelect changes it per row.
        /// </summary>
        private bool _isEditable = true;

        public bool IsEditable
        {
            get { return _isEditable; }
            set 
            {
                _isEditable = value;
                RaisePropertyChanged("IsEditable");
            }
        }

        /// <summary>
        /// Defaults to 1, the same status that Add and Import give new rows.
        /// </summary>
        private int? _status = 1;
        public int? Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }

        /// <summary>
        /// 默认创建目的地
        /// </summary>
        private List<Destination> _dataDes;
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
        public List<Destination> SaveDataDes
        {
            get { return _saveDataDes; }
            set
            {
                _saveDataDes = value;
                RaisePropertyChanged("SaveDataDes");
            }
        }

        /// <summary>
        /// SelectDes sets this to true after filtering so the drop-down opens on the new list.
        /// </summary>
        private bool _isDropDownOpen = false;
        public bool IsDropDownOpen 
        {
            get { return _isDropDownOpen; }
            set 
            {
                _isDropDownOpen = value;
                RaisePropertyChanged("IsDropDownOpen");
            }
        }

        private string _des = null;
        public string Des
        {
            // Reading Des has a side effect: when it holds text and a row is selected, the getter
            // writes that text into the row's NAME column. A binding that reads Des therefore
            // pushes the chosen destination into the grid row.
            get { if (!string.IsNullOrEmpty(_des))
                {
                    if (Row != null)
                    {
                        Row["NAME"] = _des;
                    }
                }
                return _des; }
            set 
            {
                _des = value;
                RaisePropertyChanged("Des");
            }
        }


        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            // Destinations are joined by name, so is_valid is 1 only when some t_des row has
            // exactly this area's name. A discount of 0 or null both come back as null.
            var sql =
                @"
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
                      t.VOLUMETRIC_METHOD,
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
                 where t.price_id = ?
                ";
            // The same query runs twice so that Data and SaveData are separate tables; edits and
            // filters on the grid table do not change the saved copy until Search puts SaveData
            // back.
            Data = DataRequest.Query(sql, new object[] { Id }, DataColumnUtils.IsSelectedDefaultFalse);
            SaveData= DataRequest.Query(sql, new object[] { Id }, DataColumnUtils.IsSelectedDefaultFalse);
        }
        /// <summary>
        /// 查询
        /// </summary>
        public void Search(string str)
        {

            // A null or empty string means no filter, and the grid is pointed back at the SaveData
            // instance itself.
            if (!string.IsNullOrEmpty(str))
            {

                DataTable tb = new DataTable();
                // Clone copies only the schema. Matching rows are then copied by value through
                // ItemArray, so edits made while a filter is active land in this copy and not in
                // SaveData.
                tb=this.SaveData.Clone();
                
                // NAME is matched with the text as typed, but CODE is matched with the text
                // upper-cased and trimmed. For example, " ab" matches a CODE of "XAB1" but not a
                // NAME of "xab".
                var wl = this.SaveData.AsEnumerable().Where(a => a["NAME"].ToString().Contains(str)|| a["CODE"].ToString().Contains(str.ToUpper().Trim()));
                foreach (DataRow a in wl)
                {
                    tb.Rows.Add(a.ItemArray);
                }
                this.Data = tb;
            }
            else
            {
                this.Data=SaveData;
            }
           
        }
        public void Save()
        {
           
            // Only ticked rows are saved. The IsSelected value is parsed from its string form, so
            // it must read "True" or "False".
            var selectedRows = this.Data.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
            // Errors for all selected rows are gathered into one message before anything is sent,
            // so a single bad row blocks the whole save.
            int? priceId = 0;
            string error = "";
            if (selectedRows.Count > 0)
            {
                List< object> list=new List< object>();
                List< object> addList=new List< object>();
                foreach (var p in selectedRows)
                {
                   
                    // Read again for each row and used only to choose the target list. The
                    // payload's own priceId always comes from this.Id.
                    priceId = Converter.Convert<int?>(p["PRICE_ID"]);
                    var param = new
                    {

                        areaId = Converter.Convert<int?>(p["AREA_ID"]),
                        name = Converter.Convert<string>(p["NAME"]),
                        status = Converter.Convert<string>(p["STATUS"]),
                        estimatedTime = Converter.Convert<string>(p["ESTIMATED_TIME"]),
                        weightLimit = Converter.Convert<decimal?>(p["WEIGHT_LIMIT"]),
                        lengthLimit = Converter.Convert<decimal?>(p["LENGTH_LIMIT"]),
                        volumeLimit = Converter.Convert<decimal?>(p["VOLUME_LIMIT"]),
                        priceId = Converter.Convert<int?>(this.Id),
                        description = Converter.Convert<string>(p["DESCRIPTION"]),
                        chargedMark = Converter.Convert<string>(p["CHARGED_MARK"]),
                        discount = Converter.Convert<decimal?>(p["DISCOUNT"]),
                        VolumetricMethod = Converter.Convert<int?>(p["VOLUMETRIC_METHOD"])
                    };
                    if (string.IsNullOrWhiteSpace(param.name))
                    {
                        error += Language.Get("Lang.Alert.Required", "Lang.Des") + "\r\n";
                    }
                    // A partition of 0 and a missing partition give the same message, so an area
                    // id must be present and non-zero to pass.
                    if (param.areaId == 0)
                    {
                        error += Language.Get("Lang.Alert.Required", "Lang.Partition") + "\r\n";
                    }
                    if (param.areaId == null)
                    {
                        error += Language.Get("Lang.Alert.Required", "Lang.Partition") + "\r\n";
                    }
                    (priceId > 0 ? list : addList).Add(param);
                }
                if (!string.IsNullOrEmpty(error))
                {
                    MessageBox.Show(error);
                    return;
                }
                // Each row goes by its own PRICE_ID. Rows that carry a price id go to
                // /area/update. Rows with no PRICE_ID, such as newly added or imported ones,
                // convert to null or 0 and go to /area/addBatch.
                if (list.Count > 0)
                {
                    try
                    {
                        string json = Newtonsoft.Json.JsonConvert.SerializeObject(list);

                        // Both posts can run in one Save. A failed update does not stop the
                        // addBatch call, and each successful call reloads through Query, which
                        // drops any active search filter and unsaved edits.
                        var r = DataRequest.Post<int?>("/area/update", json);
                        if (r.Status == "success")
                        {
                            Toast.Show(Language.Get("Lang.UpdateSuccess"));
                            Query();
                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.UpdateFailed") + r.Message);
                        }
                    }
                    catch (Exception error1)
                    {
                        System.Windows.MessageBox.Show(error1.Message);
                    }

                }
                if (addList.Count > 0)
                {

                    try
                    {
                        string json = Newtonsoft.Json.JsonConvert.SerializeObject(addList);

                        var r = DataRequest.Post<int?>("/area/addBatch", json);
                        if (r.Status == "success")
                        {
                            Toast.Show(Language.Get("Lang.SaveSuccess"));
                            Query();
                        }
                        else
                        {
                            // A failed add is shown in a text window rather than a message box, so
                            // a long server message can be read in full.
                            TextWindow tw = new TextWindow();
                            tw.Text = Language.Get("Lang.SaveFailed")  + r.Message;
                            tw.ShowDialog();

                        }
                    }
                    catch (Exception error2)
                    {
                        System.Windows.MessageBox.Show(error2.Message);
                    }

                }

            }
            else {
                // Shown when no row is ticked; nothing is posted.
                System.Windows.MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }

              
            


        }

        public void PriceSelect()
        {
            // Does nothing when no row is selected.
            if (Row != null)
            {
                // Assigning Des here also means that later reads of Des write the name back into
                // this row's NAME column.
                Des = Converter.Convert<string>(Row["NAME"]);
                Status = Converter.Convert<int?>(Row["STATUS"]);
                // A row without a PRICE_ID, such as one from Add or Import, makes IsEditable true;
                // a row loaded by Query has a price id and makes it false.
                if (Converter.Convert<int?>(Row["PRICE_ID"]) ==null)
                    IsEditable = true;
                else
                    IsEditable = false;
            }
        }
        public void Import()
        {
            // The grid is cleared only after a file is chosen, so cancelling the dialog leaves
            // Data as it was. SaveData keeps the last queried rows, and an empty search
            // restores them.
            string message = string.Empty;
            var dialog = new OpenFileDialog();
            dialog.Filter = "Excel文件|*.xls;*.xlsx";
            if (dialog.ShowDialog() == true)
            {
                Data.Rows.Clear();
                // The keys are the same localized header texts that Export and DownloadTemplate
                // write, so a sheet made from the template maps each column back to its field.
                // Changing one of those lists means changing this one too.
                var dic = new Dictionary<string, string>();
                dic.Add(Language.Get("Lang.Des"), "NAME");
                dic.Add(Language.Get("Lang.Partition"), "AREA_ID");
                dic.Add(Language.Get("Lang.ExpectArrivalTime"), "ESTIMATED_TIME");
                dic.Add(Language.Get("Lang.LimitWeight"), "WEIGHT_LIMIT");
                dic.Add(Language.Get("Lang.LimitLength"), "LENGTH_LIMIT");
                dic.Add(Language.Get("Lang.LimitVolume"), "VOLUME_LIMIT");
                dic.Add(Language.Get("Lang.Instructions"), "DESCRIPTION");
                dic.Add(Language.Get("Lang.Discount"), "DISCOUNT");
                dic.Add(Language.Get("Lang.IsPowered"), "CHARGED_MARK");
                dic.Add(Language.Get("Lang.BubbleCountingMethod"), "VOLUMETRIC_METHOD");
                dic.Add("IsSelected", "IsSelected");
                dic.Add("STATUS", "STATUS");
                dic.Add("", "PRICE_ID");
                try
                {
                    // ExcelHelper receives the header-to-column map and returns a table that uses
                    // the mapped column names.
                    var dt = ExcelHelper.ExcelToTable(dialog.FileName, dic);

                    // Data is replaced by an empty table with the imported schema, so the grid
                    // then shows only imported rows, with no price id, and Save sends them to the
                    // add endpoint.
                    Data = dt.Clone();

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Every imported row starts active (status 1), whatever the sheet holds.
                        // Save later sends it as status.
                        dt.Rows[i]["STATUS"] = 1;
                        /*判断目的地是否存在*/
                        string name = string.Empty;
                       
                        Dictionary<string, object> dicExist = new Dictionary<string, object>();
                        // The name is trimmed before the lookup, but the copied row keeps the
                        // untrimmed NAME from the sheet.
                        if (!string.IsNullOrWhiteSpace(dt.Rows[i]["NAME"].ToString()))
                        {
                            name = dt.Rows[i]["NAME"].ToString().Trim();
                        }
                        var sql = @"
                                                select 
                                                t.id,
                                                t.name
                                                from t_des t 
                                                where
                                                t.status = 1 and t.name=? order by t.name asc";
                        // One query runs for each sheet row, looking for an active destination
                        // (status 1) whose name is exactly the trimmed name.
                        dicExist = DataRequest.QueryDictionary(sql, new object[] { name }, true);

                        // A null NAME entry in the result is taken to mean that no such
                        // destination exists. The row is then skipped and listed in the message
                        // instead of being added.
                        if (dicExist["NAME"] == null)
                        {
                            message += string.Format(dt.Rows[i]["NAME"].ToString() + ":" + Language.Get("Lang.Alert.NotExist", "Lang.Des") + "\r\n");
                        }
                        else
                        {
                            Data.Rows.Add(dt.Rows[i].ItemArray);
                        }
                    }
                    if (!string.IsNullOrEmpty(message))
                    {
                        TextWindow tw = new TextWindow();
                        tw.Text = message;
                        tw.ShowDialog();
                    }
                }
                catch (Exception e)
                {
                    // An exception stops the loop, so rows added before it stay in Data and the
                    // rest of the sheet is not loaded.
                    System.Windows.MessageBox.Show(Language.Get("Lang.ExcelError") + e.Message);
                  
                }
               
            }
        }
        public void Export()
        {

            // Only a null table is refused; an empty table is still passed to the export window.
            if (Data == null)
            {
                System.Windows.MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }

            // Column order and header texts match DownloadTemplate and the keys in Import, so an
            // exported sheet can be imported again.
            var columns = new List<ExcelGridTextColumn> { 
                new ExcelGridTextColumn(Language.Get("Lang.Des"), "NAME"),
                new ExcelGridTextColumn(Language.Get("Lang.Partition"), "AREA_ID"),
                new ExcelGridTextColumn(Language.Get("Lang.ExpectArrivalTime"), "ESTIMATED_TIME"),
                new ExcelGridTextColumn(Language.Get("Lang.LimitWeight"), "WEIGHT_LIMIT"),
                new ExcelGridTextColumn(Language.Get("Lang.LimitLength"), "LENGTH_LIMIT"),
                new ExcelGridTextColumn(Language.Get("Lang.LimitVolume"), "VOLUME_LIMIT"),
                new ExcelGridTextColumn(Language.Get("Lang.Instructions"), "DESCRIPTION"),
                new ExcelGridTextColumn(Language.Get("Lang.Discount"), "DISCOUNT"),
                new ExcelGridTextColumn(Language.Get("Lang.IsPowered"), "CHARGED_MARK"),
                new ExcelGridTextColumn(Language.Get("Lang.BubbleCountingMethod"), "VOLUMETRIC_METHOD"),
                };

            // The window opens without blocking and receives the current Data table, so after a
            // search only the filtered rows are offered for export.
            var win = new ExportWindow();
            (win.DataContext as ExportViewModel).DataSouce = Data;
            (win.DataContext as ExportViewModel).Columns = columns;
            (win.DataContext as ExportViewModel).Name = Language.Get("Lang.SetPartition");
            win.Show();
           
        }
        public void DownloadTemplate()
        {
            var columns = new List<ExcelGridTextColumn> { 
               new ExcelGridTextColumn(Language.Get("Lang.Des"), "NAME"),
                new ExcelGridTextColumn(Language.Get("Lang.Partition"), "AREA_ID"),
                new ExcelGridTextColumn(Language.Get("Lang.ExpectArrivalTime"), "ESTIMATED_TIME"),
                new ExcelGridTextColumn(Language.Get("Lang.LimitWeight"), "WEIGHT_LIMIT"),
                new ExcelGridTextColumn(Language.Get("Lang.LimitLength"), "LENGTH_LIMIT"),
                new ExcelGridTextColumn(Language.Get("Lang.LimitVolume"), "VOLUME_LIMIT"),
                new ExcelGridTextColumn(Language.Get("Lang.Instructions"), "DESCRIPTION"),
                new ExcelGridTextColumn(Language.Get("Lang.Discount"), "DISCOUNT"),
                new ExcelGridTextColumn(Language.Get("Lang.IsPowered"), "CHARGED_MARK"),
                new ExcelGridTextColumn(Language.Get("Lang.BubbleCountingMethod"), "VOLUMETRIC_METHOD"),
                };
            // The template uses the same ten columns as Export. STATUS and PRICE_ID are left out
            // because Import fills them itself.
            ExportUtils.DownloadTemplate(columns, Language.Get("Lang.AreaTemplate"));
        }

        public void SelectStatus() 
        {
            // Copies the status chosen on the screen into the selected grid row, where Save later
            // reads it as the row's STATUS.
            Row["STATUS"] = Status;
        }

        public void Add()
        {
            // The new row gets only STATUS = 1. Its PRICE_ID stays empty, so Save routes it to the
            // add endpoint.
            DataRow dr = Data.NewRow();
            dr["STATUS"] = 1;
            Data.Rows.Add(dr);
        
        }
        public void Delete()
        {
            #region MyRegion
           
            string message = "";
            // With no price list loaded (Id of 0), nothing is deleted and no message is shown.
            if (Id == 0)
            {
                return;
            }
           
                // Selected rows are gathered first and removed in a second loop, because removing
                // rows from Data.Rows while enumerating it would break the enumeration.
                List<DataRow> list = new List<DataRow>();
                foreach (DataRow dr in Data.Rows)
                {
                    // The tick is compared to the string "True", so the cell value must equal that
                    // string for the row to be picked.
                    if (dr["IsSelected"].Equals("True"))
                    {
                        list.Add(dr);
                    }
                }
                foreach (var r in list)
                {
                   
                        // Deletion is keyed by destination name together with this price list's
                        // id, as the other area screens send them. Rows are removed from the grid
                        // one by one, and only after the server reports success.
                        var param = new {name=r["NAME"]==null?"":r["NAME"].ToString(),priceId=Id };


                        string json = Newtonsoft.Json.JsonConvert.SerializeObject(param);

                        // One request is sent per row. A failure does not stop the loop, so later
                        // rows are still tried and the failures are reported together.
                        var result = DataRequest.Post<int?>("/area/delete", json);

                        if (result.Status == "success")
                        {
                            Data.Rows.Remove(r);
                        }
                        else
                        {
                            // Because of how the conditional operator binds, when the NAME value
                            // is null nothing is added, not even the server message; otherwise the
                            // name, message and line break are added.
                            message += r["NAME"] == null ? "" : r["NAME"].ToString() + result.Message + "\r\n";
                        }
                   
                }
               
                if (message != "")
                {
                    System.Windows.MessageBox.Show(message);
                }
            
                #endregion
        }

        private void SelectDes()
        {
            try
            {
                // A blank entry restores the full destination list.
                if (string.IsNullOrWhiteSpace(Des))
                {
                    this.DataDes = SaveDataDes;

                }
                else
                {

                    // Each character re-picks the filter, so the result comes from the last
                    // character checked. A character in the CJK unified ideographs range
                    // (0x4E00–0x9FBB) filters by name; any other character filters by upper-cased,
                    // trimmed code.
                    char[] destination_name = Des.ToCharArray();
                    for (var i = 0; i < destination_name.Length; i++)
                    {

                        if (destination_name[i] >= 0x4E00 && destination_name[i] <= 0x9FBB)  //中文
                        {
                            DataDes = SaveDataDes.Where(p => p.Name.Contains(Des)).ToList();
                        }
                        else
                        {
                            // Destinations without a code are left out of code matches.
                            DataDes = SaveDataDes.Where(P => P.Code != null && P.Code.Contains((Des.ToUpper()).Trim())).ToList();

                        }
                    } 
                }
                // Runs after either branch, so the drop-down also opens when the entry was blank.
                IsDropDownOpen = true;
            }
            catch (Exception error)
            {
                System.Windows.MessageBox.Show(error.Message);
            }

        }
        /// <summary>
        /// Closes whatever window the caller passes in; the view model keeps no reference to it.
        /// </summary>
        public void Cancel(System.Windows.Window window)
        {
            window.Close();
        }
       
    }

    /// <summary>
    /// A plain set of public fields. Json.NET serializes public fields under their declared names,
    /// so an instance would produce the keys areaId, name, memo and so on, as written.
    /// </summary>
    public class AreaAddParam
    {
        public int areaId;

        public string name;

        public string memo;

        public string estimatedTime;

        public decimal weightLimit;

        public decimal lengthLimit;

        public decimal volumeLimit;

        public int priceId;

        public string description;
    }
}
