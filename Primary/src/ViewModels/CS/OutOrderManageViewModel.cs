/*
 * Backs the outbound-order management screen: it builds a parameterised SQL query from the filter
 * properties, runs it on a BackgroundWorker and publishes the result as DataList, with TotalCount
 * and TotalWeight derived from that table. Most commands act on the rows whose IsSelected column
 * holds "True": they trim or snapshot the list, pass rows to modal dialogs for batch edits or
 * picking-list generation, or fetch label PDFs and send them to the printer. Dialog-based commands
 * call Query again when the dialog returns true, so the grid reloads after a change. SaveData
 * holds a snapshot that Return puts back into DataList, and its setter is what makes the Return
 * area visible through Visible.
 */
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Ext;
using Primary.Models;
using Primary.Models.Settings;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using Controls.ViewModels;
using Primary.Views.CS;
using BRIVABEX.Models.Settings;
using Column = BRIVABEX.Models.Column;
using Proxy = Core.Proxy;
/// <summary>
///发货订单管理视图模型
/// </summary>
namespace Primary.ViewModels.CS
{
    /// <summary>
    /// Every setter raises PropertyChanged with the property name as a string literal, so renaming
    /// a property also means changing that literal, or bindings to it stop refreshing.
    /// </summary>
    class OutOrderManageViewModel : NotificationObject
    {
        #region  属性
        /// <summary>
        /// Composite-format SQL template assigned in the constructor; Query fills {0} with inner
        /// filter text whose clauses each begin with "and", and {1} with an optional outer where on
        /// the computed rownums column.
        /// </summary>
        private string BaseSql;
        //保存快照数据
        private DataTable _saveData;
        //状态
        private int? _status;
        //业务类型
        private string _businessType;
        //包裹类型
        private int? _packageType;
        //序列号
        private string _numberType = Proxy.Language.Get("Lang.SKU");
        //单号
        private string _waybillNumberOrReferenNo = Proxy.Language.Get("Lang.WaybillNumber");
        //可视性
        private string _visible = "Collapsed";
        //是否显示领取日期
        private bool _visPickingListDate;
        //数据源
        private DataTable _dataList;
        //SKU、包裹编号
        private string _number;
        //时间搜索方式
        private string _timeText = Proxy.Language.Get("Lang.BusinessDate");
        //包裹编号
        private string _packageNumber;
        //开始时间
        private DateTime? _startTime;
        //结束时间
        private DateTime? _endTime;
        //加载动画
        private bool _isLoading;
        //总记录数
        private int _totalCount;
        //总重量
        private string _totalWeight = "0";
        //数据源行
        private DataRowView _row;
        #endregion
        #region 命令

        /// <summary>
        /// 切换SKU、包裹编号查询模式
        /// </summary>
        public DelegateCommand NumberTypeCommand { get; private set; }
        /// <summary>
        /// 切换单号查询模式
        /// </summary>
        public DelegateCommand WaybillNumberOrReferenceNoCommand { get; private set; }
        /// <summary>
        /// 切换时间查询方式
        /// </summary>
        public DelegateCommand TimeTextClickCommand { get; private set; }
        /// <summary>
        /// 查看详细命令
        /// </summary>
        public DelegateCommand OrderDetailsCommand { get; private set; }
        /// <summary>
        /// 查询命令
        /// </summary>
        public DelegateCommand QueryCommand { get; private set; }
        /// <summary>
        /// 生成批次命令
        /// </summary>
        public DelegateCommand GeneratePickingListCommand { get; private set; }
        /// <summary>
        /// 指定批次生成捡货单
        /// </summary>
        public DelegateCommand GenerateSinglePickingListCommand { get; private set; }
        /// <summary>
        /// 通用聚合拣选
        /// </summary>
        public DelegateCommand GeneratePolymerizationPickingListCommand { get; private set; }
        /// <summary>
        /// 批量操作命令
        /// </summary>
        public DelegateCommand UpdateBatchCommand { get; private set; }
        /// <summary>
        /// 打印面单
        /// </summary>
        public DelegateCommand PrintSheetCommand { get; private set; }
        /// <summary>
        /// 导出
        /// </summary>
        public DelegateCommand<DataGrid> ExportCommand { get; private set; }
        /// <summary>
        /// 删除勾选的项
        /// </summary>
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        /// <summary>
        /// 保留勾选的项
        /// </summary>
        public DelegateCommand KeepSelectedItemCommand { get; private set; }
        /// <summary>
        /// 保存数据进行二次结果集运算
        /// </summary>
        public DelegateCommand SaveSelectedCommand { get; private set; }
        /// <summary>
        /// 返回初始快照页面
        /// </summary>
        public DelegateCommand ReturnCommand { get; private set; }
        #endregion
        #region 视图成员

        /// <summary>
        /// 保存快照数据
        /// </summary>
        public DataTable SaveData
        {
            get { return _saveData; }
            set
            {
                _saveData = value;
                // Only a non-empty snapshot reveals the Return area; assigning null or an empty
                // table leaves Visible as it was. The backing field is written directly, so the
                // PropertyChanged for Visible has to be raised by hand here.
                if(_saveData != null) {
                    if (_saveData.Rows.Count > 0) {
                        _visible = "Visible";
                        RaisePropertyChanged("Visible");
                    }
                }
                
                RaisePropertyChanged("SaveData");
            }
        }
        /// <summary>
        /// 状态
        /// </summary>
        public int? Status
        {
            get { return _status; }
            // Null means no status filter; in that case Query also drops statuses 1 and 2 unless
            // VisPickingListDate is true.
            set { _status = value; RaisePropertyChanged("Status"); }
        }
        /// <summary>
        /// 业务类型
        /// </summary>
        public string BusinessType
        {
            get { return _businessType; }
            // Query compares this value with t.WAREHOUSE_CODE, not with the shipping_type column
            // that BaseSql also exposes under the alias BusinessType.
            set { _businessType = value; RaisePropertyChanged("BusinessType"); }
        }
        /// <summary>
        /// 包裹类型
        /// </summary>
        public int? PackageType
        {
            get { return _packageType; }
            // In Query, 0 keeps one-line orders that have an item of quantity 1 and 1 keeps orders
            // with more than one item line; null or any other value adds no package filter.
            // GeneratePickingList also reads it to pick the dialog quantity.
            set { _packageType = value; RaisePropertyChanged("PackageType"); }
        }
        /// <summary>
        /// SKU、包裹编号
        /// </summary>
        public string NumberType
        {
            get { return _numberType; }
            // Holds one of three localized captions (package number, SKU, mixed) that
            // NumberTypeClick cycles through; Query compares against the same captions, so any
            // other text makes Query add no clause for PackageNumber.
            set { _numberType = value; RaisePropertyChanged("NumberType"); }
        }
        /// <summary>
        /// 获取运单编号还是承运商订单，还是混合查询所有
        /// </summary>
        public string WaybillNumberOrReferenNo
        {
            get { return _waybillNumberOrReferenNo; }
            // Cycled by WaybillNumberOrReferenceNoClick; if the value matches none of the three
            // captions, Query still parses the Number lines but adds no clause for them.
            set { _waybillNumberOrReferenNo = value;RaisePropertyChanged("WaybillNumberOrReferenNo");}
        }
        /// <summary>
        /// 是否显示领取日期
        /// </summary>
        public bool VisPickingListDate
        {
            get { return _visPickingListDate; }
            // When false, Query hides every order already referenced by t_picking_list_item, and
            // also statuses 1 and 2 when Status is null.
            set { _visPickingListDate = value ; RaisePropertyChanged("VisPickingListDate"); }
        }
        /// <summary>
        /// 可视性
        /// </summary>
        public string Visible
        {
            get { return _visible; }
            // Holds the text "Visible" or "Collapsed"; SaveData sets it to "Visible" and Return
            // sets it back to "Collapsed".
            set { _visible = value ; RaisePropertyChanged("Visible"); }
        }
        /// <summary>
        /// 数据源
        /// </summary>
        public DataTable DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;
                // Replaced as a whole by Query, KeepSelectedItem and Return, while
                // RemoveSelectedItem edits the current table in place.
                RaisePropertyChanged("DataList");
            }
        }
        /// <summary>
        /// SKU包裹编号
        /// </summary>
        public string Number
        {
            get { return _number; }
            // Multi-line input: Query splits it on newlines, trims each line and drops blank ones,
            // giving one waybill or reference number per line.
            set { _number = value; RaisePropertyChanged("Number"); }
        }
        /// <summary>
        /// 时间搜搜方式
        /// </summary>
        public string  TimeText
        {
            get { return _timeText; }
            set { _timeText = value; RaisePropertyChanged("TimeText"); }
        }
        /// <summary>
        /// 包裹编号
        /// </summary>
        public string PackageNumber
        {
            get { return _packageNumber; }
            // Multi-line list of package numbers or SKUs, parsed the same way as Number and
            // matched against order items according to NumberType.
            set { _packageNumber = value; RaisePropertyChanged("PackageNumber"); }
        }
        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime? StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                RaisePropertyChanged("StartTime");
            }
        }
        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime? EndTime
        {
            get { return _endTime; }
            set
            {
                _endTime = value;
                RaisePropertyChanged("EndTime");
            }
        }
        /// <summary>
        /// 加载动画
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            // Set to true inside the query worker and reset when the worker completes, whether or
            // not rows came back.
            set { _isLoading = value; RaisePropertyChanged("IsLoading"); }
        }
        /// <summary>
        /// 总数
        /// </summary>
        public int TotalCount
        {
            get { return _totalCount; }
            // Recomputed from DataList.Rows.Count after every query, removal, keep or return, not
            // read from the database.
            set { _totalCount = value; RaisePropertyChanged("TotalCount"); }
        }
        /// <summary>
        /// 总重量
        /// </summary>
        public string TotalWeight
        {
            get { return _totalWeight; }
            // A string because it takes the text of DataTable.Compute over the weight column.
            set { _totalWeight = value;RaisePropertyChanged("TotalWeight"); }
        }
        /// <summary>
        /// 数据源行
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            // The grid's current row; OrderDetails reads its ID, and PrintSheet only runs when it
            // is non-null even though it prints the checked rows.
            set { _row = value; RaisePropertyChanged("Row");}
        }
        #endregion
        #region 方法
        /// <summary>
        /// 构造函数
        /// </summary>
        public OutOrderManageViewModel()
        {
            // No command has a CanExecute delegate, so each handler checks its own preconditions
            // and reports problems with a message box.
            OrderDetailsCommand = new DelegateCommand(OrderDetails);
            QueryCommand = new DelegateCommand(Query);
            WaybillNumberOrReferenceNoCommand = new DelegateCommand(WaybillNumberOrReferenceNoClick);
            TimeTextClickCommand = new DelegateCommand(TimeTextClick);
            NumberTypeCommand = new DelegateCommand(NumberTypeClick);
            GeneratePickingListCommand = new DelegateCommand(GeneratePickingList);
            GenerateSinglePickingListCommand = new DelegateCommand(GenerateSinglePickingList);
            GeneratePolymerizationPickingListCommand = new DelegateCommand(GeneratePolymerizationPicking);
            UpdateBatchCommand = new DelegateCommand(UpdateBatch);
            PrintSheetCommand = new DelegateCommand(PrintSheet);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            SaveSelectedCommand = new DelegateCommand(SaveSelected);
            ReturnCommand = new DelegateCommand(Return);
            // Takes the DataGrid as its parameter so Export can read the grid's column-setting
            // key.
            ExportCommand = new DelegateCommand<DataGrid>(Export);

            // totalSKU sums item quantities and rownums counts item lines per order; weight_Error
            // is |weight − actual_weight| with nulls taken as 0, e.g. weight 2.5 and actual null
            // gives 2.5. The inner query is wrapped in an outer select so {1} can filter on the
            // computed rownums.
            BaseSql = @"select * from(SELECT t.id,
                                           t.client_id,
                                            (SELECT sum(i.quantity) totalSKU
                                             FROM t_out_order_item i
                                             where i.out_order_id = t.id group by i.out_order_id)totalSKU,
                                            (SELECT count(1)
                                              FROM t_out_order_item i
                                             where i.out_order_id = t.id) as rownums,
                                           t.reference_no,
                                           t.receiver_name,
                                           t.receiver_phone,
                                           t.receiver_email,
                                           t.receiver_country_code,
                                           t.receiver_province,
                                           t.receiver_city,
                                           t.receiver_street,
                                           t.receiver_address_one,
                                           t.receiver_address_two,
                                           t.carrier_code,
                                           t.tracking_number,
                                           t.label_url,
                                           t.carrier_name,
                                           t.length,
                                           t.width,
                                           t.height,
                                           t.out_date,
                                           t.create_user,
                                           t.create_date,
                                           t.modify_user,
                                           t.modify_date,
                                           t.status,
                                           t.memo,
                                           t.is_callback,
                                           t.image_id,
                                           t.wms_order_sn,
                                           t.warehouse_code,
                                           t.shipping_type,
                                           t.shipping_type BusinessType,
                                           nvl(t.weight,0) weight,
                                           nvl(t.actual_weight,0) actual_weight,
			                                    abs(nvl(t.weight,0)-nvl(t.actual_weight,0)) weight_Error,
                                           c.name,
                                           c.service_user_name
                                      FROM T_OUT_ORDER t
                                      left join t_client c
                                        on t.client_id = c.id
                                     where 1 = 1 {0} order by t.CREATE_DATE desc) t {1}";
        }

        /// <summary>
        /// 批量操作命令
        /// </summary>
        public void UpdateBatch()
        {
            OutOrderModifyWindow o = new OutOrderModifyWindow();
            //先判断数据源中勾选出来的项是否为待拣选
            if (DataList == null)
            {
                return;
            }
            // Only checked rows in status 3 or 0 go to the dialog; checked rows in other statuses
            // are skipped without notice, and the message appears only when none qualify.
            List<DataRow> list = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()) && (i["STATUS"].ToString() == "3" || i["STATUS"].ToString() == "0")).ToList();
            if (list == null || list.Count == 0)
            {
                MessageBox.Show(Proxy.Language.Get("Lang.PleaseSelectedPickingFailed"));
                return;
            }
            // Clone copies the schema but no rows; only the six columns below are filled, so every
            // other column in the dialog's table is DBNull.
            DataTable dt = DataList.Clone();
            foreach (DataRow item in list)
            {
                try
                {
                    if ((item["STATUS"].ToString() == "3" || item["STATUS"].ToString() == "0"))
                    {
                        DataRow row = dt.NewRow();
                        row["ID"] = item["ID"];
                        row["TRACKING_NUMBER"] = item["TRACKING_NUMBER"];
                        row["STATUS"] = item["STATUS"];
                        row["NAME"] = item["NAME"];
                        row["CREATE_USER"] = item["CREATE_USER"];
                        row["CREATE_DATE"] = item["CREATE_DATE"];
                        dt.Rows.Add(row);
                    }
                }
                catch (Exception)
                {
                }
            }
            (o.DataContext as OutOrderModifyViewModel).DataSouse = dt;
            // Reloads only when the dialog reports success, so a cancelled edit leaves the current
            // list and its checks untouched.
            bool? f = o.ShowDialog();
            if (f == true)
            {
                Query();
            }
        }
        /// <summary>
        /// 切换sku、包裹编号
        /// </summary>
        public void NumberTypeClick()
        {
            // Cycles package number → SKU → mixed → package number; the initial value is SKU, and
            // an unknown caption leaves the value unchanged.
            if (NumberType == Proxy.Language.Get("Lang.PackageNumber"))
            {
                NumberType = Proxy.Language.Get("Lang.SKU");
            }
            else if (NumberType == Proxy.Language.Get("Lang.SKU"))
            {
                NumberType = Proxy.Language.Get("Lang.MixedNumber");
            }
            else if (NumberType ==Proxy.Language.Get("Lang.MixedNumber"))
            {
                NumberType = Proxy.Language.Get("Lang.PackageNumber");
            }
        }
        /// <summary>
        /// 切换货运单或者参考号
        /// </summary>
        public void WaybillNumberOrReferenceNoClick()
        {
            // Cycles waybill number → reference number → mixed → waybill number, which decides the
            // column(s) Query matches Number against.
            if (WaybillNumberOrReferenNo == Proxy.Language.Get("Lang.WaybillNumber"))
            {
                WaybillNumberOrReferenNo = Proxy.Language.Get("Lang.ReferenceNo");
            }
            else if (WaybillNumberOrReferenNo == Proxy.Language.Get("Lang.ReferenceNo"))
            {
                WaybillNumberOrReferenNo = Proxy.Language.Get("Lang.MixedNumber");
            }
            else if (WaybillNumberOrReferenNo == Proxy.Language.Get("Lang.MixedNumber"))
            {
                WaybillNumberOrReferenNo = Proxy.Language.Get("Lang.WaybillNumber");
            }
        }
        /// <summary>
        /// 开始时间和结束时间事件
        /// </summary>
        public void TimeTextClick()
        {
            // Toggles between business date and check-out date, which makes Query filter StartTime
            // and EndTime on CREATE_DATE or OUT_DATE.
            if (TimeText == Proxy.Language.Get("Lang.BusinessDate"))
            {
                TimeText = Proxy.Language.Get("Lang.CheckOutDate");
            }
            else if (TimeText == Proxy.Language.Get("Lang.CheckOutDate"))
            {
                TimeText = Proxy.Language.Get("Lang.BusinessDate");
            }
        }
        /// <summary>
        /// 订单详细编辑
        /// </summary>
        public void OrderDetails()
        {
            // A current grid row is required; checked rows are not used here.
            if (Row == null)
            {
                MessageBox.Show(Proxy.Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            int? id = Proxy.Converter.Convert<int?>(Row["ID"]);
            OrderEditingWindow orderEditingWindow = new OrderEditingWindow();
            (orderEditingWindow.DataContext as OrderEditingViewModel).Id = Proxy.Converter.Convert<int?>(Row["ID"]);
            // Modal, and the list is not reloaded afterwards, so edits show only after the next
            // query.
            orderEditingWindow.ShowDialog();
        }
        /// <summary>
        /// 生成指定批次
        /// </summary>
        public void GenerateSinglePickingList()
        {
            try
            {
                AutoGeneratePickingListWindow o = new AutoGeneratePickingListWindow();
                (o.DataContext as AutoGeneratePickingListViewModel).Type = "Single";
                bool? f = o.ShowDialog();
                if (f == true)
                {
                    // Any exception while opening the dialog is swallowed, so a failure here ends
                    // silently.
                    Query();
                }

            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// 聚合拣选
        /// </summary> 
        public void GeneratePolymerizationPicking()
        {
            try
            {
                AutoGeneratePickingListWindow o = new AutoGeneratePickingListWindow();
                (o.DataContext as AutoGeneratePickingListViewModel).Type = "Polymerization";
                bool? f = o.ShowDialog();
                if (f == true)
                {
                    Query();
                }

            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// 生成批次
        /// </summary>
        public void GeneratePickingList()
        {
            try
            {
                List<object> Id = new List<object>();
                // A null DataList makes AsEnumerable throw, which the catch below shows as a
                // message; when no row is checked the method does nothing.
                List<DataRow> list = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (list.Count > 0)
                {
                    GeneratePickingListWindow o = new GeneratePickingListWindow();

                    // For null or 0 the dialog quantity is the number of checked rows, e.g. 5
                    // checked rows gives "5"; for 1 it is the fixed "16"; any other PackageType
                    // leaves the quantity unset.
                    if (PackageType == 0 || PackageType == null)
                    {
                        (o.DataContext as GeneratePickingListViewModel).Quantity = list.Count.ToString();

                    }
                    else if (PackageType == 1)
                    {
                        (o.DataContext as GeneratePickingListViewModel).Quantity = "16";
                    }
                    (o.DataContext as GeneratePickingListViewModel).Data = list;
                    (o.DataContext as GeneratePickingListViewModel).Type = PackageType;
                    bool? f = o.ShowDialog();
                    if (f == true)
                    {
                        // The list reloads only when the dialog returns true.
                        Query();
                    }
                }

            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }
        /// <summary>
        /// 客户端申请打印批次号ID的捡货单
        /// </summary>
        public void PrintPickingList(string id)
        {
            try
            {
                List<int> data = new List<int>();
                // The single ID is sent as a JSON array, so "42" is posted as [42].
                data.Add(int.Parse(id.ToString()));
                // The download runs on a worker thread and printing happens in RunWorkerCompleted,
                // which is raised after DoWork finishes.
                BackgroundWorker backgroundWorker = new BackgroundWorker();
                backgroundWorker.DoWork += (sender, e) =>
                {
                    var parameter = JsonConvert.SerializeObject(data);
                    // The timeout argument is 30 * 10000 = 300000, passed as is to the request
                    // helper.
                    Proxy.Result<string> msg = Proxy.DataRequest.Post<string>("/picking/print", parameter, 30 * 10000, true);
                    if (msg == null)
                    {
                        MessageBox.Show(Proxy.Language.Get("Lang.DoFailed"));
                    }
                    else
                    {
                        // A success status with empty data is treated as a print failure and shows
                        // the server message.
                        if (msg.Status == "success" && !string.IsNullOrEmpty(msg.Data))
                        {
                            //获取下载路径
                            var Environments = Environment.CurrentDirectory;
                            string DownloadTemplate = Environments + "\\DownloadTemplate";
                            //设置文件路径和文件名
                            string savePath = DownloadTemplate + "\\捡货单-" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";
                            // Convert.FromBase64String skips whitespace, so a space would be
                            // dropped rather than read as '+'; turning spaces back into '+' keeps
                            // every character in the decoded data.
                            msg.Data = msg.Data.Replace(' ', '+');
                            byte[] arrPic = new MemoryStream(Convert.FromBase64String(msg.Data)).ToArray();
                            try
                            {
                                //先检查一下有无此文件夹
                                if (!Directory.Exists(DownloadTemplate))
                                {
                                    Directory.CreateDirectory(DownloadTemplate);
                                }
                                //创建文件，已存在则覆盖
                                File.Create(savePath).Close();
                                using (FileStream fs = new FileStream(savePath, FileMode.Create, FileAccess.Write))
                                {
                                    fs.Write(arrPic, 0, arrPic.Length);
                                    fs.Flush();
                                    fs.Close();
                                }
                                // Result is set only after a successful write, so every failure
                                // path leaves it null.
                                e.Result = savePath;
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                        }
                        else
                        {
                            MessageBox.Show(Proxy.Language.Get("Lang.PrintFail") + msg.Message);
                        }
                    }
                };
                backgroundWorker.RunWorkerCompleted += (sender, e) =>
                {
                    // Error is set only by an exception that escapes DoWork; failures caught
                    // inside DoWork arrive here with a null Result instead.
                    if (e.Error != null)
                    {
                        MessageBox.Show(e.Error.Message);
                        return;
                    }
                    // When Result is null, LoadFromFile fails and the catch just closes the
                    // document, so nothing prints after a failed download.
                    string fileName = e.Result as string;
                    Spire.Pdf.PdfDocument PDDocument = new Spire.Pdf.PdfDocument();
                    try
                    {
                        PDDocument.LoadFromFile(fileName);
                        PrintDocument printDoc = PDDocument.PrintDocument;
                        // StandardPrintController prints without the progress dialog, to the
                        // printer set on the PrintDocument.
                        printDoc.PrintController = new StandardPrintController();
                        printDoc.Print();
                        PDDocument.Close();
                    }
                    catch (Exception)
                    {
                        PDDocument.Close();
                    }
                };
                backgroundWorker.RunWorkerAsync();

            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }


        }

        /// <summary>
        /// 移除选中
        /// </summary>
        public void RemoveSelectedItem()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // The checked rows are collected into a list first, because removing rows while
                // enumerating the table itself would break the enumeration.
                List<DataRow> list = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                foreach (DataRow item in list)
                {
                    // Removes the row from DataList itself, so any other reference to the same
                    // table, such as SaveData after Return, loses it too.
                    DataList.Rows.Remove(item);
                }
                TotalCount = DataList.Rows.Count;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

        }
        /// <summary>
        /// 撤销未选中
        /// </summary>
        public void KeepSelectedItem()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // Builds a new table holding only the checked rows; the previous DataList object
                // is left as it was.
                List<DataRow> list = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable dt = new DataTable();
                dt = DataList.Clone();
                foreach (DataRow item in list)
                {
                    // ItemArray copies the values into a new row, since a DataRow cannot belong to
                    // two tables.
                    dt.Rows.Add(item.ItemArray);
                }
                DataList = dt;
                TotalCount = DataList.Rows.Count;

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

        }
        /// <summary>
        /// 保存快照
        /// </summary>
        public void SaveSelected()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // Copies the checked rows into a separate table, so later edits to DataList do not
                // change the snapshot.
                List<DataRow> list = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable dt = new DataTable();
                dt = DataList.Clone();
                foreach (DataRow item in list)
                {
                    dt.Rows.Add(item.ItemArray);
                }
                // The SaveData setter shows the Return area only if at least one row was checked.
                SaveData = dt;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

        }
        /// <summary>
        /// 返回初始快照页面
        /// </summary>
        public void Return()
        {
            try
            {
                // DataList and SaveData now refer to the same table, so later removals from
                // DataList also change the snapshot.
                DataList= SaveData;
                Visible = "Collapsed";
                // With no snapshot DataList becomes null and this line throws; Visible has already
                // been collapsed by then and the catch shows the message.
                TotalCount = DataList.Rows.Count;

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// 打印面单
        /// </summary>
        public void PrintSheet()
        {
            try
            {
                // Requires a current row, but prints every checked row rather than only Row.
                if (Row != null)
                {
                    List<DataRow> list = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                    foreach (var item in list)
                    {
                        // The label source depends on the server.url text from the language
                        // resources: one configured server sends the PDF as base64 from the /label
                        // endpoint, and any other server uses each order's LABEL_URL.
                        if (Proxy.Language.Get("server.url") == "http://203.0.113.10:8521/")
                        {
                            {
                                var paraments = new
                                {
                                    trackingNumber = item["TRACKING_NUMBER"].ToString(),
                                    source = ""
                                };
                                var parameter = JsonConvert.SerializeObject(paraments);
                                // A null response throws on the next line and reaches the outer
                                // catch, which ends the loop for the remaining rows.
                                Proxy.Result<Object> msg = Proxy.DataRequest.Post<Object>("/label", parameter, 30 * 10000, true);
                                // A non-success status skips this row without a message.
                                if (msg.Status == "success")
                                {
                                   //获取下载路径
                                    var Environments = Environment.CurrentDirectory;
                                    string DownloadTemplate = Environments+ "\\DownloadTemplate";
                                    //设置文件路径和文件名
                                    string savePath = Environments + "\\面单-" + paraments.trackingNumber + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";
                                    // Spaces become '+' again before decoding, because
                                    // FromBase64String would otherwise skip them.
                                    msg.Data = msg.Data.ToString().Replace(' ', '+');
                                    byte[] arrPic = new MemoryStream(Convert.FromBase64String(msg.Data.ToString())).ToArray();
                                    try
                                    {
                                     
                                        //先检查一下有无此文件夹
                                        if (!Directory.Exists(DownloadTemplate))
                                        {
                                            Directory.CreateDirectory(DownloadTemplate);
                                        }
                                        //创建文件，已存在则覆盖
                                        File.Create(savePath).Close();
                                        using (FileStream fs = new FileStream(savePath, FileMode.Create, FileAccess.Write))
                                        {
                                            fs.Write(arrPic, 0, arrPic.Length);
                                            fs.Flush();
                                            fs.Close();
                                        }
                                        Spire.Pdf.PdfDocument PDDocument = new Spire.Pdf.PdfDocument();
                                        if (!File.Exists(savePath))
                                        {
                                            MessageBox.Show(Proxy.Language.Get("Lang.Alert.NotExist", item["TRACKING_NUMBER"].ToString() + ".pdf"));
                                            // A missing file returns from the whole method, so the
                                            // checked rows after this one are not printed.
                                            return;
                                        }
                                        try
                                        {
                                            PDDocument.LoadFromFile(savePath);
                                            PrintDocument printDoc = PDDocument.PrintDocument;
                                            printDoc.PrintController = new StandardPrintController();
                                            printDoc.Print();
                                            PDDocument.Close();
                                        }
                                        catch (Exception)
                                        {
                                            // If printing fails, the PDF is opened with the
                                            // shell's default program so it can be printed by
                                            // hand.
                                            System.Diagnostics.Process.Start(savePath);
                                            PDDocument.Close();
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        MessageBox.Show(e.Message);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Rows without a label URL are skipped without a message.
                            if (!string.IsNullOrEmpty(item["LABEL_URL"].ToString()))
                            {
                                //获取下载路径
                                var Environments = Environment.CurrentDirectory;
                                string DownloadTemplate = Environments + "\\DownloadTemplate";
                                if (!Directory.Exists(DownloadTemplate))
                                {
                                    Directory.CreateDirectory(DownloadTemplate);
                                }
                                // Named after the tracking number only, so a second print of the
                                // same order downloads over the earlier file.
                                string savePath = DownloadTemplate + "\\" + item["TRACKING_NUMBER"].ToString() + ".pdf";
                                var client = new WebClient();
                                // A failed download throws to the outer catch, which stops the
                                // loop and reports the run as failed.
                                client.DownloadFile(item["LABEL_URL"].ToString(), savePath);
                                Spire.Pdf.PdfDocument PDDocument = new Spire.Pdf.PdfDocument();
                                if (!File.Exists(savePath))
                                {
                                    MessageBox.Show(Proxy.Language.Get("Lang.Alert.NotExist", item["TRACKING_NUMBER"].ToString() + ".pdf"));
                                    return;
                                }
                                try
                                {
                                    PDDocument.LoadFromFile(savePath);
                                    PrintDocument printDoc = PDDocument.PrintDocument;
                                    printDoc.PrintController = new StandardPrintController();
                                    printDoc.Print();
                                    PDDocument.Close();
                                }
                                catch (Exception)
                                {
                                    System.Diagnostics.Process.Start(savePath);
                                    PDDocument.Close();
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                // Any exception from the loop ends it, so the rows already handled stay printed
                // and the rest are not.
                MessageBox.Show(Proxy.Language.Get("Lang.RunFailed") + ":" + e.Message);
            }

        }
        /// <summary>
        /// Static and independent of the view model's state; it streams a URL's body into a file
        /// inside path, creating the folder when needed.
        /// </summary>
        public static void HttpDownloadFile(string url, string path, string filename)
        {
            // 设置参数
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            // The file name is joined with "/", which Windows file APIs accept like a backslash.
            path = path + "/" + filename;
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            FileStream fs = null;
            HttpWebRequest httpWebRequest = null;
            HttpWebResponse httpWebResponse = null;
            Stream stream = null;
            // Any exception in the download is swallowed, so the caller gets no signal whether the
            // file was written.
            try
            {
                // Append mode on a path just deleted above starts with an empty file.
                fs = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
                httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse;
                stream = httpWebResponse.GetResponseStream();
                // The body is copied in 1024-byte chunks until Read returns 0, which marks the end
                // of the response stream.
                byte[] bytes = new byte[1024];
                long contentLength = httpWebResponse.ContentLength;
                int length = stream.Read(bytes, 0, bytes.Length);
                long total = 0;
                while (length > 0)
                {
                    fs.Write(bytes, 0, length);
                    total += length;
                    length = stream.Read(bytes, 0, bytes.Length);
                    float progress = (float)total / (float)contentLength;
                }
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                File.Move(path, path);

            }
            catch (Exception ex)
            {
            }
            finally
            {
                // The finally closes the file, response and stream and aborts the request, whether
                // or not the copy succeeded.
                if (fs != null)
                {
                    fs.Close();
                }
                if (httpWebRequest != null)
                {
                    httpWebRequest.Abort();
                }
                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                }
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }
        /// <summary>
        /// 查询方法
        /// </summary>
        public void Query()
        {
            try
            {
                // Whrere collects inner filter clauses that each start with "and"; Order collects
                // an optional outer "where" on rownums.
                string Whrere = "";
                string Order = "";
                // The placeholders are positional "?" marks, so values must be added here in
                // exactly the order their marks appear in the SQL text.
                List<object> parameters = new List<object>();
                // One list serves both Number and PackageNumber, so the item-level clause below
                // binds the Number lines as well as the PackageNumber lines.
                List<string> Str = new List<string>();
                if (!string.IsNullOrWhiteSpace(Number))
                {
                    // Splitting on "\n" and then trimming also strips a trailing "\r", e.g.
                    // "A1\r\nB2\r\n" yields "A1" and "B2", and blank lines are dropped.
                    foreach (var item in Regex.Split(Number, "\n", RegexOptions.IgnoreCase))
                    {
                        if (!item.ToString().Trim().Equals(""))
                        {
                            string str = item.ToString().Trim();
                            Str.Add(str);
                        }
                    }
                    if (WaybillNumberOrReferenNo == Proxy.Language.Get("Lang.WaybillNumber"))
                    {
                        Whrere += string.Format("and ({0}) ",
                       BuildInClause(Str, "t.tracking_number", parameters));
                    }
                    else if (WaybillNumberOrReferenNo == Proxy.Language.Get("Lang.ReferenceNo"))
                    {
                        Whrere += string.Format("and ({0}) ",
                       BuildInClause(Str, "t.REFERENCE_NO", parameters));
                    }
                    else if (WaybillNumberOrReferenNo == Proxy.Language.Get("Lang.MixedNumber"))
                    {
                        // string.Format evaluates its arguments left to right, so the
                        // reference-number values are added to parameters before the
                        // tracking-number values, matching the order of {0} and {1} in the text.
                        Whrere += string.Format("and (({0})  or  ({1})) ",
                       BuildInClause(Str, "t.REFERENCE_NO", parameters), BuildInClause(Str, "t.tracking_number", parameters));
                    }
                }
                if (!string.IsNullOrWhiteSpace(PackageNumber))
                {
                    foreach (var item in Regex.Split(PackageNumber, "\n", RegexOptions.IgnoreCase))
                    {
                        if (!item.ToString().Trim().Equals(""))
                        {
                            string str = item.ToString().Trim();
                            Str.Add(str);
                        }
                    }
                    // The column text opens a subquery, and the extra ")" after {0} closes it; for
                    // one value this gives "and (t.id in(SELECT ... where i.package_number in
                    // (?))) ".
                    if (NumberType == Proxy.Language.Get("Lang.PackageNumber"))
                        Whrere += string.Format("and ({0})) ",
                            BuildInClause(Str, "t.id in(SELECT i.out_order_id FROM t_out_order_item i where i.package_number", parameters));
                    if (NumberType == Proxy.Language.Get("Lang.SKU"))
                        Whrere += string.Format("and ({0})) ",
            BuildInClause(Str, "t.id in(SELECT i.out_order_id FROM t_out_order_item i where i.sku", parameters));
                    // Mixed mode matches the lines against package numbers or SKUs, building the
                    // package-number group first so its parameters come first.
                    if (NumberType == Proxy.Language.Get("Lang.MixedNumber"))
                        Whrere += string.Format("and (({0})) or  ({1}))) ",
                            BuildInClause(Str, "t.id in(SELECT i.out_order_id FROM t_out_order_item i where i.package_number", parameters), BuildInClause(Str, "t.id in(SELECT i.out_order_id FROM t_out_order_item i where i.sku", parameters));
                }
                if (Status != null)
                {
                    // Status is bound after all number parameters, matching its position in the
                    // SQL text.
                    Whrere += string.Format("and t.STATUS=?");
                    parameters.Add(Status);
                }
                if (PackageType != null)
                {
                    if (PackageType == 0)
                    {
                        // Together with rownums = 1 in the outer query, PackageType 0 keeps orders
                        // with a single item line whose quantity is 1.
                        Whrere += string.Format("and exists (SELECT null\r\n                                          FROM t_out_order_item i\r\n                                         where i.out_order_id = t.id\r\n                                           and i.quantity = 1)");
                        Order += string.Format("where t.rownums=1");
                    }
                    if (PackageType == 1)
                    {
                        // rownums is the number of item lines, so this keeps orders with two or
                        // more lines, whatever their quantities.
                        Order += string.Format("where t.rownums>1");
                    }
                }
                if (BusinessType != null)
                {
                    Whrere += string.Format("and t.WAREHOUSE_CODE=?");
                    parameters.Add(BusinessType);
                }
                if (!VisPickingListDate)
                {
                    if (Status == null)
                    {
                        // Without an explicit status, statuses 1 and 2 are hidden in this mode; an
                        // explicit Status overrides that.
                        Whrere += string.Format("and t.STATUS not in (1,2)");
                    }
                    // Orders already referenced by a picking-list item are hidden unless
                    // VisPickingListDate is true.
                    Whrere += string.Format(" and not exists\r\n                               (SELECT *\r\n                                        FROM t_picking_list_item i\r\n                                       where t.id = i.out_order_id)");
                }

                if (StartTime != null)
                {
                    if (TimeText == Proxy.Language.Get("Lang.BusinessDate"))
                    {
                        // The date is formatted with the invariant culture as yyyy-MM-dd, for example
                        // "2024-05-07". The result is inlined into TO_DATE rather than bound as a
                        // parameter.
                        string DateStr = StartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                        string DateStr2 = string.Format("{0}{1}{2}", "TO_DATE('", DateStr, "','yyyy-mm-dd')");
                        // trunc drops the time of day, so the bound is inclusive of the whole
                        // start day whatever time StartTime holds.
                        Whrere += string.Format("AND trunc(t.CREATE_DATE)>={0}", DateStr2);
                    }
                    else if (TimeText == Proxy.Language.Get("Lang.CheckOutDate"))
                    {
                        string DateStr = StartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                        string DateStr2 = string.Format("{0}{1}{2}", "TO_DATE('", DateStr, "','yyyy-mm-dd')");
                        Whrere += string.Format("AND trunc(t.OUT_DATE)>={0}", DateStr2);
                    }

                }
                if (EndTime != null)
                {
                    if (TimeText == Proxy.Language.Get("Lang.BusinessDate"))
                    {
                        string DateStr = EndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                        string DateStr2 = string.Format("{0}{1}{2}", "TO_DATE('", DateStr, "','yyyy-mm-dd')");
                        // Inclusive of the whole end day; when StartTime and EndTime are the same
                        // date, that single day's orders are returned.
                        Whrere += string.Format("AND trunc(t.CREATE_DATE)<={0}", DateStr2);
                    }
                    else if (TimeText == Proxy.Language.Get("Lang.CheckOutDate"))
                    {
                        string DateStr = EndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                        string DateStr2 = string.Format("{0}{1}{2}", "TO_DATE('", DateStr, "','yyyy-mm-dd')");
                        Whrere += string.Format(" AND trunc(t.OUT_DATE)<={0}", DateStr2);
                    }
                }
                // An empty Whrere leaves "where 1 = 1" alone, and an empty Order leaves the outer
                // select unfiltered, returning every order in CREATE_DATE descending order.
                string sql = string.Format(BaseSql, Whrere, Order);
                if (!string.IsNullOrEmpty(sql))
                {
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            // Set from the worker thread; RunWorkerCompleted resets it.
                            IsLoading = true;
                            // The other commands parse an IsSelected column on every row with
                            // bool.Parse, so the table returned here must carry that column.
                            DataTable table = Proxy.DataRequest.Query(
                            sql,
                            parameters.ToArray(),
                            DataColumnUtils.IsSelectedDefaultFalse,
                            true
                            );
                            e.Result = table;
                        }
                        catch (Exception ex)
                        {
                            // A caught failure leaves e.Result null, which keeps the previous
                            // DataList on screen.
                            MessageBox.Show(ex.Message);
                        }
                    };
                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        // When the query failed, table is null and DataList, TotalCount and
                        // TotalWeight keep their earlier values.
                        DataTable table = (DataTable)e.Result;
                        if (table != null)
                        {
                            DataList = table;
                            TotalCount = DataList.Rows.Count;
                            // The filter "true" includes every row; over zero rows Compute returns
                            // DBNull, whose text is an empty string.
                            TotalWeight = DataList.Compute("sum(weight)", "true").ToString();
                        }
                        // Cleared in every case, so a failed query still hides the loading
                        // animation.
                        IsLoading = false;
                    };
                    worker.RunWorkerAsync();
                }

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 生成 IN 条件（每组最多1000个绑定参数）
        /// </summary>
        private static string BuildInClause(List<string> values, string column, List<object> parameters)
        {
            // Groups of at most 1000 marks are joined with " or ", e.g. 2500 values give three
            // groups of 1000, 1000 and 500.
            List<string> parts = new List<string>();
            for (int i = 0; i < values.Count; i += 1000)
            {
                List<string> marks = new List<string>();
                foreach (string value in values.Skip(i).Take(1000))
                {
                    marks.Add("?");
                    // Each value is added to parameters in the same order as its "?" mark, which
                    // keeps positional binding aligned with the SQL text.
                    parameters.Add(value);
                }
                parts.Add(column + " in (" + string.Join(",", marks) + ")");
            }
            // Query only calls this after a non-blank Number or PackageNumber, so values holds at
            // least one entry and the result is never empty.
            return string.Join(" or ", parts);
        }
        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="grid"></param>
        private void Export(DataGrid grid)
        {
            if (DataList == null || DataList.Rows.Count == 0)
            {
                MessageBox.Show(Proxy.Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            // The grid's column-setting key selects which saved column layout to export.
            string ColumnKey = grid.GetValue(ColumnManager.IdProperty) as string;
            ColumnSettingModel data = Proxy.SerializeUtils.Deserialize<ColumnSettingModel>();
            List<Column> Columns = new List<Column>();
            // Without saved settings, a key or an entry for it, Columns stays empty and the
            // default column list below is used.
            if (data != null && ColumnKey != null && data.Setting.ContainsKey(ColumnKey))
            {
                Columns = data.Setting[ColumnKey];
            }
            List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
            foreach (Column column in Columns)
            {
                // The state column is exported through a converter that maps the raw STATUS value
                // to its out-order status text instead of the number.
                if (column.Header.Equals(Proxy.Language.Get("Lang.State")))
                {
                    columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.State"), "STATUS", new ExcelGridConverter((object value) =>
                    {
                        return ResourceUtils.Status("OutOrder", value);
                    })));
                }
                else
                {
                    columns.Add(new ExcelGridTextColumn(column.Header, column.Path));
                }
            }

            // The default list covers fixed column names, so it depends on DataList having these
            // upper-case columns from BaseSql.
            if (columns.Count.Equals(0))
            {
                if (DataList == null || DataList.Columns.Count == 0)
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.Tips.DataRequired"));
                    return;
                }
                columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.WaybillNumber"), "TRACKING_NUMBER"));
                columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.ReferenceNo"), "REFERENCE_NO"));
                columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.TotalNumber"),
            "TOTALSKU"));
                columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.ClientName"),
            "NAME"));
                columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.CustomerService1"),
            "SERVICE_USER_NAME"));
                columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.Length"),
             "LENGTH"));
                columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.Width"),
             "WIDTH"));
                columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.Height"),
             "HEIGHT"));
                columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.Weight"),
            "WEIGHT"));
                columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.InOrderWeight"),
            "ACTUAL_WEIGHT"));
                columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.WeightError"),
            "WEIGHT_ERROR"));
                columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.OutMemo"),
            "MEMO"));
                columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.Recipient"),
            "RECEIVER_NAME"));
                columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.ReceivingCall"),
            "RECEIVER_PHONE"));
                columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.RecipientEmail"),
            "RECEIVER_EMAIL"));
                columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.ReceivingCountry"),
            "RECEIVER_COUNTRY_CODE"));
                columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.ReceivingProvinces"),
            "RECEIVER_PROVINCE"));
                columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.ReceivingCity"),
            "RECEIVER_CITY"));
                columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.ReceiverStreet"),
            "RECEIVER_STREET"));
                columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.ReceiverStreet1"),
            "RECEIVER_ADDRESS_ONE"));
                columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.ReceiverStreet2"),
            "RECEIVER_ADDRESS_TWO"));
                columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.LogisticsProviders"),
            "LABEL_URL"));
                columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.LogisticsProvidersName"),
            "CARRIER_NAME"));
                columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.Created"),
            "CREATE_USER"));
                columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.CreateDate"),
            "CREATE_DATE"));
                columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.CheckOutDate"),
            "OUT_DATE"));
                columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.ModifiedPerson"),
            "MODIFY_USER"));
                columns.Add(new ExcelGridTextColumn(Proxy.Language.Get("Lang.ModifyDate"),
            "MODIFY_DATE"));
            }
            // Non-modal, and it exports the whole DataList, checked or not.
            Controls.ExportWindow win = new Controls.ExportWindow();
            (win.DataContext as ExportViewModel).DataSouce = DataList;
            (win.DataContext as ExportViewModel).Columns = columns;
            (win.DataContext as ExportViewModel).Name = Proxy.Language.Get("Lang.OutOrderManagement");
            win.Show();
        }


        #endregion
    }
}
