/*
 * Lists the items of one main waybill, chosen by MubId, joined with their order, cargo, client,
 * express model and service type data, and acts on them through bound commands. Query loads the
 * same result twice: into Data, which the grid shows, and into DataSave, which keeps the full
 * result. Search filters DataSave into a new Data table, and an empty search puts DataSave back.
 * Delete and Print take the rows whose IsSelected column is true and post their waybill or package
 * numbers to the server; Delete then runs Query again, as Add does when its dialog returns true.
 * Print saves the Base64 PDF it gets back under the working directory and opens it, while
 * ExportDetail hands the current Data and a fixed column list to an export window. When MubId is
 * null, Query lists items from every main waybill.
 */
using Controls;
using Controls.ViewModels;
using Core;
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.ViewModels.OM;
using Primary.ViewModels.WIN;
using Primary.Views.OM;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace Primary.ViewModels
{
    /// <summary>
    /// 装车总单详情ViewModel
    /// </summary>
    public class TotalOrderDetailsViewModel : NotificationObject
    {
        #region 属性
        /// <summary>
        /// Holds a visibility name as a string and starts as "Visible"; nothing in this class
        /// changes it, so any hiding comes from whoever sets the property.
        /// </summary>
        private string _deleteVisi = "Visible";

        /// <summary>
        /// 删除按钮显隐
        /// </summary>
        public string DeleteVisi
        {
            get { return _deleteVisi; }
            set
            {
                _deleteVisi = value;
                this.RaisePropertyChanged("DeleteVisi");
            }
        }

        /// <summary>
        /// id
        /// </summary>
        private int? _mubId;
        /// <summary>
        /// Main waybill id. When set, Query keeps only rows with t.mwb_id equal to it, and Add
        /// passes it to the add-item window as Id.
        /// </summary>
        public int? MubId
        {
            get { return _mubId; }
            set
            {
                _mubId = value;
                this.RaisePropertyChanged("MubId");
            }
        }
        /// <summary>
        /// 大包转运单号
        /// </summary>
        private string _mwbNum;
        /// <summary>
        /// Only Add uses this, passing it to the add-item window; Query does not filter on it.
        /// </summary>
        public string MwbNum
        {
            get { return _mwbNum; }
            set
            {
                _mwbNum = value;
                this.RaisePropertyChanged("MwbNum");
            }
        }
        /// <summary>
        /// 小包号
        /// </summary>
        private string _waybillNumber;
        /// <summary>
        /// Optional exact match on the item's waybill_num in Query; a null or empty value adds no
        /// filter.
        /// </summary>
        public string WaybillNumber
        {
            get { return _waybillNumber; }
            set
            {
                _waybillNumber = value;
                this.RaisePropertyChanged("WaybillNumber");
            }
        }
        /// <summary>
        /// 选中行
        /// </summary>
        private DataRowView _row;
        /// <summary>
        /// Current grid row. Print fills its request only when this is non-null, but the numbers it
        /// prints come from the ticked rows, not from this row.
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                this.RaisePropertyChanged("Row");
            }
        }
        /// <summary>
        /// 数据源
        /// </summary>
        private DataTable _data;
        /// <summary>
        /// Table shown in the grid; Search replaces it with a filtered copy. Delete, Print and
        /// ExportDetail all read this table, so they act only on the rows left by the current
        /// filter.
        /// </summary>
        public DataTable Data
        {
            get { return _data; }
            set
            {
                _data = value;
                this.RaisePropertyChanged("Data");
            }
        }
        /// <summary>
        /// 保存备份数据
        /// </summary>
        private DataTable _dataSave;
        /// <summary>
        /// Unfiltered result of the last Query and the source every Search filters from; filtered
        /// copies never remove rows from it.
        /// </summary>
        public DataTable DataSave
        {
            get { return _dataSave; }
            set
            {
                _dataSave = value;
                this.RaisePropertyChanged("DataSave");
            }
        }
        #endregion

        #region 命令绑定
        /// <summary>
        /// 查询
        /// </summary>
        public DelegateCommand QueryCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// 删除
        /// </summary>
        public DelegateCommand DeleteCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// 添加
        /// </summary>
        public DelegateCommand AddCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// 打印
        /// </summary>
        public DelegateCommand PrintCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// 导出明细
        /// </summary>
        public DelegateCommand ExportDetailCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// 搜索
        /// </summary>
        public Action<string> SearchAction { get; set; }
        #endregion

        #region 构造
        public TotalOrderDetailsViewModel()
        {
            // Every command is bound without a can-execute check, so each one can always run;
            // SearchAction points at Search so the view can pass in the search box text.
            this.QueryCommand = new DelegateCommand(this.Query);
            this.AddCommand = new DelegateCommand(this.Add);
            this.DeleteCommand = new DelegateCommand(this.Delete);
            this.PrintCommand = new DelegateCommand(this.Print);
            this.ExportDetailCommand = new DelegateCommand(this.ExportDetail);
            this.SearchAction = this.Search;
        }
        #endregion
        #region 搜索
        /// <summary>
        /// Builds a DataTable filter that matches a substring of the package, waybill or transfer
        /// number. For input 12'3 it becomes package_num like '%12''3%' or waybill_num like
        /// '%12''3%' or transfer_num like '%12''3%'; doubling the quote keeps it inside the
        /// expression's string literal.
        /// </summary>
        public void Search(string str)
        {
            string searchCondition = "";
            if (!string.IsNullOrEmpty(str))
            {
                searchCondition += string.Format(" package_num like '%{0}%' or waybill_num like '%{0}%' or transfer_num like '%{0}%'", str.Replace("'", "''"));//根据搜索框输入的值过滤数据
            }
            else
            {
                // Assigns DataSave itself, not a copy. From then on Data and DataSave are the same
                // table, so ticks made in the grid stay in DataSave for later searches.
                Data = DataSave;
                return;
            }
            try
            {
                // Clone copies only the columns, so the result starts empty with the same schema
                // as DataSave.
                DataTable data = DataSave.Clone();
                DataRow[] row = DataSave.Select(searchCondition);
                foreach (DataRow d in row)
                {
                    // ItemArray copies values into new rows, including each IsSelected value as it
                    // stands in DataSave at this moment.
                    data.Rows.Add(d.ItemArray);
                }
                Data = data;
            }
            catch (Exception ex)
            {
                // Also reached when Query has not run yet and DataSave is null, or when the
                // expression fails to evaluate.
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region 删除
        /// <summary>
        /// Collects WAYBILL_NUM from every ticked row, asks for confirmation, posts the numbers for
        /// deletion and reloads on success.
        /// </summary>
        public void Delete()
        {
            try
            {
                // bool.Parse throws on anything but true or false text, including the empty string
                // a DBNull gives, and the outer catch shows that message. Rows hidden by a search
                // are not considered.
                var list = this.Data.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["WAYBILL_NUM"].ToString()).ToList();
                if (list.Count > 0)
                {
                    MessageBoxResult delResult = MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Order"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (delResult == MessageBoxResult.OK)
                    {
                        List<object> objList = new List<object>();
                        foreach (var str in list)
                        {
                            // Each waybill number becomes an object with a single "id" key, so
                            // ticking A1 and B2 posts [{"id":"A1"},{"id":"B2"}]; the value sent is
                            // WAYBILL_NUM, not the item's id column.
                            Dictionary<string, string> d = new Dictionary<string, string>();
                            d.Add("id", str.ToString());
                            objList.Add(d);
                        }

                        try
                        {
                            string postData = JsonConvert.SerializeObject(objList);
                            Result<int?> result = DataRequest.Post<int?>("/mainwaybill/deleteItem", postData, 300000, true);
                            // Only the exact status text "success" counts. Query then reloads both
                            // tables, which drops any search filter and every tick.
                            if (result.Status == "success")
                            {
                                Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                this.Query();
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + result.Message);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed post is shown here, and the method returns without
                            // reloading.
                            MessageBox.Show(ex.Message);
                            return;
                        }
                    }
                }
                else
                {
                    // Shown when no row is ticked; nothing is sent.
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region 查询
        /// <summary>
        /// Appends optional filters to the WHERE clause of one Oracle statement and loads its
        /// result through DataRequest.Query.
        /// </summary>
        public void Query()
        {
            try
            {
                string condition = "";
                if (MubId.HasValue)
                {
                    // With MubId 5 and WaybillNumber AB'1, the condition becomes " and t.mwb_id =5
                    // and t.waybill_num ='AB''1'"; the doubled quote keeps the value inside the
                    // SQL literal.
                    condition += string.Format(" and t.mwb_id ={0}", MubId);
                }
                if (!string.IsNullOrEmpty(this.WaybillNumber))
                {
                    condition += string.Format(" and t.waybill_num ='{0}'", WaybillNumber.Replace("'", "''"));
                }

                // An item joins an order when its waybill_num equals that order's waybill_num or
                // its transfer_num. Cargo lines are collapsed per order: wm_concat joins names,
                // aliases, SKUs, memos, URLs, declare values and HS codes into lists, quantity is
                // summed, and declare_value is the sum of quantity times declare value. The column
                // named unit_price is the joined list of per-line declare values. Clients whose
                // feature is "test" in any letter case are left out of the client join, so their
                // orders still appear with an empty client_name. The label's receiver address is
                // used when present.
                string sql = string.Format(@"
                                                select t.id,
                                                        t.mwb_id,
                                                        t.package_num,
                                                        t.modify_user,
                                                        t.modify_date,
                                                        t.memo,
                                                        d.*
                                                    from t_main_waybill_item t, (select   o.waybill_num,
                                                                        o.des,
                                                                        o.transfer_num,
                                                                        o.scale_weight,
                                                                        o.weight,
                                                                        e.name              express_name,
                                                                        st.name             service_type_name,
                                                                        o.receiver_name,
                                                                        NVL(ol.receiver_addr, o.receiver_addr) receiver_addr,
                                                                        o.receiver_city,
                                                                        o.receiver_postcode,
                                                                        o.receiver_province,
                                                                        o.receiver_country,
                                                                        o.receiver_phone,
                                                                        o.receiver_sms,
                                                                        o.customs_num,
                                                                        oc.goods_memo,
                                                                        oc.url,
                                                                        oc.name goods_name,
                                                                        oc.alias,
                                                                        oc.sku,
                                                                        oc.quantity,
                                                                        o.pieces,
                                                                        oc.                 unit_price,
                                                                        oc.declare_value,
                                                                        c.name client_name,
                                                                        oc.hs_code
                                                                from t_order o 
                                                                left join t_order_label ol on o.transfer_num=ol.waybill_num
                                                                left join (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) c on o.client_id=c.id
                                                                left join (select b.order_id,
                                                                                    wmsys.wm_concat(b.name) name,
                                                                                    wmsys.wm_concat(b.alias) alias,
                                                                                    wmsys.wm_concat(b.sku) sku,
                                                                                    wmsys.wm_concat(b.memo) goods_memo,
                                                                                    wmsys.wm_concat(b.url) url,
                                                                                    wmsys.wm_concat(b.declare_value) unit_price,
                                                                                    wmsys.wm_concat(b.hs_code) hs_code,
                                                                                   sum(b.quantity) quantity,
                                                                                   sum(b.quantity * b.declare_value) declare_value
                                                                            from t_order_cargo b
                                                                            group by b.order_id) oc
                                                                    on o.id = oc.order_id
                                                                left join t_express_model e
                                                                    on o.express_model_code = e.code
                                                                left join t_service_type st
                                                                    on st.id = o.Service_Type_Id ) d
                                                        where (t.waybill_num = d.waybill_num or t.waybill_num = d.transfer_num) {0}", condition);
                // Running the query twice gives Data and DataSave separate tables, so Search can
                // replace Data while DataSave keeps every row. Delete and Print read an IsSelected
                // column from these rows.
                this.Data = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
                DataSave = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
      
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region 添加
        /// <summary>
        /// 添加
        /// </summary>
        public void Add()
        {
            // Opens the add-item dialog with MubId and MwbNum set on its view model and reloads
            // only when the dialog returns true. Cancelling leaves Data, and any search filter, as
            // they were.
            OrderCheckOutAddItemWindow win = new OrderCheckOutAddItemWindow();
            (win.DataContext as OrderCheckOutAddItemViewModel).Id = this.MubId;
            (win.DataContext as OrderCheckOutAddItemViewModel).MwbNum = this.MwbNum;
            if (win.ShowDialog() == true)
            {
                this.Query(); 
            }
        }
        #endregion
        #region 打印
        /// <summary>
        /// 打印
        /// </summary>
        private void Print()
        {
            // Takes the package numbers of the ticked rows, lets the user pick paper size, source
            // and label in PrintWindow, and posts them to /label/bag. It then saves the Base64 PDF
            // the server returns and opens it.
            try
            {
                // Two ticked rows with P1 and P2 end up as waybillNum "P1,P2" in the request.
                var list = this.Data.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["PACKAGE_NUM"].ToString()).ToList();
                string[] str = new string[list.Count];
                if(list == null || list.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.BagNumber"));
                    return;
                }
                if (list.Count > 0) for (int i = 0; i < list.Count; i++)
                {
                    str[i] = list[i].ToString();
                }
                Dictionary<string, object> dic = new Dictionary<string, object>();
                PrintWindow printWin = new PrintWindow();
                (printWin.DataContext as PrintViewModel).PaperSizeVisi = "Visible";//纸张规格显示
                (printWin.DataContext as PrintViewModel).PrintTempleteVisi = "Visible";//打印模板显示
                (printWin.DataContext as PrintViewModel).Type = "MAIN_ORDER";
                // Nothing is posted unless the print dialog returns true.
                if (printWin.ShowDialog() == true)
                {
                    string paperSize = (printWin.DataContext as PrintViewModel).PaperSize;
                    string orderSource = (printWin.DataContext as PrintViewModel).OrderSource;
                    string lableName = (printWin.DataContext as PrintViewModel).LableName;

                    if (Row != null)
                    {
                        // count is sent as JSON null, and type is always PDF.
                        string str1 = string.Join(",", str);
                        dic.Add("waybillNum", str1);
                        dic.Add("size", paperSize);
                        dic.Add("type", "PDF");
                        dic.Add("source", orderSource);
                        dic.Add("labelName", lableName);
                        dic.Add("count", null);
                    }
                    string data = JsonConvert.SerializeObject(dic);
                    Result<string> result = DataRequest.Post<string>("/label/bag", data, 300000, true);
                    // Success needs both the "success" status and non-empty data; otherwise the
                    // failure text is shown with the server message appended directly after it.
                    if (result.Status == "success" && !string.IsNullOrEmpty(result.Data))
                    {
                        // Environment.CurrentDirectory is the process working directory, which
                        // need not be the executable's folder.
                        string ss = System.Environment.CurrentDirectory;

                        string savePath = ss + "\\DownloadTemplate";

                        // The name is 装袋标签- followed by the local time as yyyyMMddHHmmss. Two
                        // prints within the same second use the same path, and the second replaces
                        // the first.
                        string time = savePath + "\\装袋标签-" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";
                        // FromBase64String skips whitespace, so a '+' that arrived as a space
                        // would be dropped and every byte after it would be wrong; turning spaces
                        // back into '+' prevents that.
                        result.Data = result.Data.Replace(' ', '+');
                        System.IO.MemoryStream stream = new System.IO.MemoryStream(Convert.FromBase64String(result.Data));
                        byte[] bytes = stream.ToArray();
                        try
                        {
                            //创建文件夹
                            bool isExists = System.IO.Directory.Exists(savePath);
                            if (!isExists)
                            {
                                System.IO.Directory.CreateDirectory(savePath);
                            }
                            //创建文件
                            System.IO.FileStream fs = System.IO.File.Create(time);
                            // File.Create returns an open stream, so it is closed at once;
                            // otherwise the FileStream opened next could not get the file.
                            fs.Close();

                            using (System.IO.FileStream fsWrite = new System.IO.FileStream(time, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                            {
                                fsWrite.Write(bytes, 0, bytes.Length);
                                fsWrite.Flush();
                                fsWrite.Close();
                            }
                            // Process.Start with a file path opens the file in the program
                            // associated with .pdf on this machine.
                            System.Diagnostics.Process.Start(time);
                        }
                        catch (Exception ex)
                        {
                            // Shows errors from creating the folder, writing the file or opening
                            // it. Invalid Base64 throws earlier, outside this block, and reaches
                            // the outer catch.
                            MessageBox.Show(ex.Message);
                        }
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.PrintFail") + result.Message);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region 明细
        /// <summary>
        /// 导出
        /// </summary>
        private void ExportDetail()
        {
            // Opens a non-modal export window over the current Data with a fixed list of 27 header
            // and column pairs.
            try
            {
                // The export stops only when there is no table or the table has no columns. A
                // table with columns but no rows, such as an empty search result, is still passed
                // on.
                if (this.Data == null || this.Data.Columns.Count == 0)  //导出前先判断是否还有数据
                {
                    MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                    return;
                }

                // Each entry pairs a translated header with a column name from the query result,
                // written in the upper case Oracle gives unquoted column names.
                List<ExcelGridTextColumn> ExportColumnList = new List<ExcelGridTextColumn>();
                ExportColumnList.Add(new ExcelGridTextColumn(Language.Get("Lang.BagNumber"), "PACKAGE_NUM"));
                ExportColumnList.Add(new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM"));
                ExportColumnList.Add(new ExcelGridTextColumn(Language.Get("Lang.TransportNumber"), "TRANSFER_NUM"));
                ExportColumnList.Add(new ExcelGridTextColumn(Language.Get("Lang.ExpressModel"), "EXPRESS_NAME"));
                ExportColumnList.Add(new ExcelGridTextColumn(Language.Get("Lang.ServiceType"), "SERVICE_TYPE_NAME"));
                ExportColumnList.Add(new ExcelGridTextColumn(Language.Get("Lang.Des"), "DES"));
                ExportColumnList.Add(new ExcelGridTextColumn(Language.Get("Lang.SKU"), "SKU"));
                ExportColumnList.Add(new ExcelGridTextColumn(Language.Get("Lang.CustomsNumber"), "CUSTOMS_NUM"));
                ExportColumnList.Add(new ExcelGridTextColumn(Language.Get("Lang.GooodsName"), "GOODS_NAME"));
                ExportColumnList.Add(new ExcelGridTextColumn(Language.Get("Lang.CargoAlias"), "ALIAS"));
                ExportColumnList.Add(new ExcelGridTextColumn(Language.Get("Lang.ItemLink"), "URL"));
                ExportColumnList.Add(new ExcelGridTextColumn(Language.Get("Lang.CargoMemo"), "GOODS_MEMO"));
                ExportColumnList.Add(new ExcelGridTextColumn(Language.Get("Lang.Weight"), "SCALE_WEIGHT"));
                ExportColumnList.Add(new ExcelGridTextColumn(Language.Get("Lang.PriceWeight"), "WEIGHT"));
                ExportColumnList.Add(new ExcelGridTextColumn(Language.Get("Lang.NumberOfPieces"), "PIECES"));
                ExportColumnList.Add(new ExcelGridTextColumn(Language.Get("Lang.CargoUnitPrice"), "UNIT_PRICE"));
                ExportColumnList.Add(new ExcelGridTextColumn(Language.Get("Lang.CargoQuantity"), "QUANTITY"));
                ExportColumnList.Add(new ExcelGridTextColumn(Language.Get("Lang.DeclaredValue"), "DECLARE_VALUE"));
                ExportColumnList.Add(new ExcelGridTextColumn(Language.Get("Lang.Recipient"), "RECEIVER_NAME"));
                ExportColumnList.Add(new ExcelGridTextColumn(Language.Get("Lang.RecipientAddress"), "RECEIVER_ADDR"));
                ExportColumnList.Add(new ExcelGridTextColumn(Language.Get("Lang.RecipientSms"), "RECEIVER_SMS"));
                ExportColumnList.Add(new ExcelGridTextColumn(Language.Get("Lang.RecipientPhone"), "RECEIVER_PHONE"));
                ExportColumnList.Add(new ExcelGridTextColumn(Language.Get("Lang.RecipientCountry"), "RECEIVER_COUNTRY"));
                ExportColumnList.Add(new ExcelGridTextColumn(Language.Get("Lang.RecipientProvince"), "RECEIVER_PROVINCE"));
                ExportColumnList.Add(new ExcelGridTextColumn(Language.Get("Lang.RecipientCity"), "RECEIVER_CITY"));
                ExportColumnList.Add(new ExcelGridTextColumn(Language.Get("Lang.RecipientPostcode"), "RECEIVER_POSTCODE"));
                ExportColumnList.Add(new ExcelGridTextColumn(Language.Get("Lang.CustomsHsCode"), "HS_CODE"));
                // The window gets the same table object the grid shows, not a copy.
                ExportWindow win = new ExportWindow();
                (win.DataContext as ExportViewModel).DataSouce = this.Data;
                (win.DataContext as ExportViewModel).Columns = ExportColumnList;
                (win.DataContext as ExportViewModel).Name = Language.Get("Lang.ModifyMultipleBatch");
                // Show returns at once, so this method ends while the export window stays open.
                // Any exception thrown before this point is swallowed by the empty catch, and
                // nothing is shown.
                win.Show();
            }
            catch { }
        }
        #endregion

    }
}
