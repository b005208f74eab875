/*
 * Backs a dialog for viewing and editing one outbound order, with its tracking events and goods
 * lines. Whoever opens it sets Row; the loaded command then uses that row's ID to fill Data with
 * the order joined to its client, TrackData with tracking events and GoodsData with goods lines.
 * Edits bound to Data are posted by the save command, which closes the dialog with a true result
 * on success. The weight update posts the selected goods line's SKU and weight with the waybill
 * number taken from Data. Both save and the weight update read named keys from Data, so they
 * depend on Loaded having filled it first.
 */
using Controls;
using Controls.ViewModels;
using Core.Proxy;
using Export;
using Primary.Models;
using Primary.Utils;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using static Core.Proxy.Converter;

namespace Primary.Views.WarehouseManage
{
    public class OutboundRecordEditViewModel:NotificationObject
    {
        /// <summary>
        /// Backing field for SelectRow, the goods line the weight update acts on.
        /// </summary>
        private DataRowView _selectRow;
        public DelegateCommand<ScrollViewer> LoadedCommand{get;private set;}
        /// <summary>
        /// Sends one SKU weight change for the selected goods line; the buttons for it are shown
        /// only to users with the matching permission.
        /// </summary>
        public DelegateCommand<DataGrid> UpdateSkuWeightCommand { get; private set; }
        //保存
        public DelegateCommand<Window> SaveCommand { get; private set; }
        //关闭
        public DelegateCommand<Window> CloseCommand { get; private set; }

        public DelegateCommand SelectRoleCommand { get; private set; }
        //导出
        public DelegateCommand<DataGrid> ExportsCommand { get; private set; }

        

        /// <summary>
        /// Starts collapsed, so the weight-edit controls stay hidden unless the constructor finds
        /// the permission.
        /// </summary>
        private Visibility _modifySkuWeightVisible = Visibility.Collapsed;
        public Visibility ModifySkuWeightVisible {
            get { return _modifySkuWeightVisible; }
            set { _modifySkuWeightVisible = value;
                this.RaisePropertyChanged("ModifySkuWeightVisible");
            }
        }
        /// <summary>
        /// Bound to the current goods grid row; while it is null the weight update does nothing.
        /// </summary>
        public DataRowView SelectRow
        {
            get { return _selectRow; }
            set { this._selectRow = value;
                this.RaisePropertyChanged("SelectRow");
            }
        }


        
       

        private List<Models.StringEntry> _skuList = new List<Models.StringEntry>();

        public List<Models.StringEntry> SKUList
        {
            get { return _skuList; }
            set { this._skuList = value;
                this.RaisePropertyChanged("SKUList");

            }
        }

        /// <summary>
        /// Checks the permission first so visibility is set before the view binds, then wires the
        /// commands and gives Data an initial value.
        /// </summary>
        public OutboundRecordEditViewModel()
        {
            if (UserPermition.HasPermition("UpdateSkuWeight"))
            {
                ModifySkuWeightVisible = Visibility.Visible;
            }
            LoadedCommand = new DelegateCommand<ScrollViewer>(Loaded);
            SaveCommand = new DelegateCommand<Window>(save);
            UpdateSkuWeightCommand=new DelegateCommand<DataGrid>(UpdateSkuWeight);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
            Data = new Dictionary<string, object>();
            try
            {
                // The condition 1=2 matches no rows, so this query only sets Data to an empty
                // result; the real order is read by Loaded.
                Data = DataRequest.QueryDictionary(System.String.Format("select s.*,c.name from T_SENDIN_ORDER s,t_client c where  1=2"));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // The error is written to the console and rethrown, so a failed query here stops
                // the view model from being created.
                throw;
            }
            
        }

        /// <summary>
        /// Reads the weight and SKU from the selected row and the waybill number from Data, so Data
        /// must already hold WAYBILL_NUM from Loaded or the indexer throws.
        /// </summary>
        private void UpdateSkuWeight(DataGrid grid)
        {
            try
            {
                if (SelectRow!=null)
                {
                    var weight = Converter.Convert<decimal?>(SelectRow["WEIGHT"]);
                    // The endpoint takes a list, so the single change is sent as a one-element
                    // batch.
                    var js = new List<object>
                    {

                        new UpdateRowParameter()
                        {
                            // The property names of UpdateRowParameter are the JSON keys the
                            // server reads.
                            waybillNum = Data["WAYBILL_NUM"].ToString(),
                            sku = Converter.Convert<string>(SelectRow["SKU"]),
                            weight=weight
                        }
                    };

                    var result = DataRequest.Post<BatchResult>("/wlms/sendout/updateWeight", Primary.Utils.ObjectToJson.ToJson(js),300000);

                    if (result.Status == "success")
                    {
                        Primary.Utils.MessageUtils.SaveSuccess();
                    }
                    else
                    {
                        var message = "";
                        // With per-row errors each one becomes a line, for example two errors give
                        // "W1:msg1" and "W2:msg2" on separate lines; without them the result's own
                        // message is shown.
                        if (result.Data!=null)
                        {
                            foreach (var err in result.Data.errorList)
                            {
                                // The error's target is the parameter object echoed back, so it is
                                // parsed as UpdateRowParameter to recover the waybill number; the
                                // null-conditional leaves that part empty when parsing gives null.
                                message += Primary.Utils.ObjectToJson.ToObject<UpdateRowParameter>(err.target.ToString())?.waybillNum + ":" + err.message + "\r\n";
                            }
                           
                        }
                        else
                        {
                            message += result.Message;
                        }
                        MessageBox.Show(Language.Get("Lang.UpdateFailed") + "\r\n" + message);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // Exceptions are logged and rethrown, so a network or key failure escapes the
                // command handler.
                throw;
            }
        }

        private DataTable _operLogData;
        public DataTable OperLogData
        {
            get { return _operLogData; }
            set { _operLogData = value; this.RaisePropertyChanged("OperLogData"); }
        }

        private DataTable _trackData;
        public DataTable TrackData
        {
            get { return _trackData; }
            set { _trackData = value; this.RaisePropertyChanged("TrackData"); }
        }
        private DataTable _goodsData;
        public DataTable GoodsData
        {
            get { return _goodsData; }
            set { _goodsData = value; this.RaisePropertyChanged("GoodsData"); }
        }

        /// <summary>
        /// The outbound record row handed in by the window's opener; its ID column selects the
        /// order that Loaded reads.
        /// </summary>
        private DataRowView _row;
        public DataRowView Row
        {
            get { return _row; }
            set { _row = value; this.RaisePropertyChanged("Row"); }
        }

        /// <summary>
        /// Holds the order columns plus the client name, read and written with upper-case column
        /// keys; the edit fields bind to it and save reads it back.
        /// </summary>
        private Dictionary<string,object> _data;
        public Dictionary<string, object> Data
        {
            get { return _data; }
            set { _data = value; this.RaisePropertyChanged("Data"); }
        }

        /// <summary>
        /// Does nothing when Row is null, so the opener must set Row before the view's loaded event
        /// fires.
        /// </summary>
        public void Loaded(ScrollViewer sc)
        {
            if (Row != null)
            {
                // The ID is bound to each query's ? placeholder as a parameter and never spliced
                // into the SQL text.
                var orderId = Converter.Convert<int?>(Row["ID"]);
                try
                {
                    // The join on client_id adds the client name, so an order whose client row is
                    // missing returns no row.
                    Data = DataRequest.QueryDictionary(
                        System.String.Format(
                           $"select s.*,c.name from T_SENDOUT_ORDER s,t_client c where s.client_id = c.id and  s.id = ?"),

                        new object[] { orderId }.ToArray());
                    // Newest events come first; events with the same time are ordered by
                    // descending id.
                    TrackData = DataRequest.Query(System.String.Format(
                            $"SELECT * FROM t_tracking_item where order_id = ? order by time desc,id desc "),
                        new object[] { orderId }.ToArray(), Primary.Utils.DataColumnUtils.IsSelectedDefaultFalse, true);


                    // Goods columns get a g_ prefix so they can't clash with item columns of the
                    // same name in i.*.
                    GoodsData = 
                        DataRequest.Query(System.String.Format(
                            $"SELECT i.*,g.goods_cn_name g_goods_cn_name,g.goods_en_name g_goods_en_name,g.hs_code g_hs_code,g.declare_value g_declare_value FROM t_sendout_item i, t_goods g where i.goods_id = g.id and " +
                            $" sendout_order_id =  ?"),
                        new object[] { orderId }.ToArray(), Primary.Utils.DataColumnUtils.IsSelectedDefaultFalse, true);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    throw;
                }
                // The scroll happens only after all three queries succeed, since any failure
                // rethrows before this line.
                sc.ScrollToVerticalOffset(616);
            }
        }
        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="grid"></param>
        private void Export(DataGrid grid)
        {

            // With no data or no columns the user gets a prompt and no export window opens.
            if (OperLogData == null || OperLogData.Columns.Count == 0)
            {
               MessageBox.Show(Language.Get("Lang.Tips.DataRequired")); 
            }else{
                // Each column pairs a localized header with a source column name; the name must
                // match a column in OperLogData for its values to appear.
                List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM"));
                // Status codes are turned into localized names through the OutboundStatus resource
                // enum.
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS", new ExcelGridConverter(
                            delegate(object value)
                            {
                                return ResourceUtils.Enum("OutboundStatus",value);
                            }
                        )
                    )
                );
                // Depot codes are exported as depot names.
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Depot"), "DEPOT_CODE", new ExcelGridConverter(
                            delegate(object value) { return CommonUtils.GetDepotNameByCode(value.ToString()); }
                        )
                    )
                );
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Quantity"), "QUANTITY"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Weight"), "ALL_WEIGHT"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Money"), "AMOUNT"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ShipFee"), "SHIP_FEE"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Insuraned"), "INSURANCE"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.OtherFee"), "OTHER_FEE"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReferenceNo"), "REFER_NO"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo"), "MEMO"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.OPER_MEMO"), "OPER_MEMO"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo1"), "MEMO1"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo2"), "MEMO2"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo3"), "MEMO3"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo4"), "MEMO4"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo5"), "MEMO5"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.CREATE_USER"), "CREATE_USER"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.CreationDate"), "CREATE_DATE"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.OUT_DATE"), "OUT_DATE"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.SIGN_DATE"), "SIGN_DATE"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Modifier"), "MODIFY_USER"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.MODIFY_DATE"), "MODIFY_DATE"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.CustomerService1"), "SERVICE_USER_NAME"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Settler"), "SETTLER_NAME"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceivePName"), "RECEIVER_NAME"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceiveAddress"), "RECEIVER_ADDR"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceiveCity"), "RECEIVER_CITY"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceivePostCode"), "RECEIVER_POSTCODE"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceiveProvince"), "RECEIVER_PROVINCE"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceiveCountry"), "RECEIVER_COUNTRY"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.RECEIVER_PHONE"), "RECEIVER_PHONE"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceiverID"), "RECEIVER_IDNUMBER"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceiverTaxNumber"), "RECEIVER_TAXNUMBER"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ISINSURANED"), "INSURANED"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Source"), "SOURCE"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.DispatchNum"), "TRANSFER_NUM"));
                
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ClientName"), "CLI_NAME"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.HandlePerson"), "MANAGER_NAME"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Channel"), "NAME"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.TrackingNetwork"), "TRACKING_NETWORK"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ForwardStatus"), "FORWARDSTATUS"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Info"), "FORWARDMEMO"));

                // The export window is shown modelessly, so this dialog stays usable while
                // exporting.
                ExportWindow win = new ExportWindow();
                (win.DataContext as ExportViewModel).DataSouce = OperLogData;
                (win.DataContext as ExportViewModel).Columns = columns;
                (win.DataContext as ExportViewModel).Name = Language.Get("Lang.OutBoundQuery");
                win.Show();
            }
        }




        /// <summary>
        /// Returns at once when Data is null; otherwise any key missing from Data throws inside the
        /// try and ends up in the message box.
        /// </summary>
        public void save(Window win)
        {
            if (Data == null)
            {
                return;
            }
            try
            {
                
                // Only the receiver, memo, model code and status fields are sent, together with
                // the ID that names the order; the other loaded columns are not posted.
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(new
                {
                    id = Converter.Convert<int?>(Data["ID"]),
                    receiverName = Converter.Convert<string>(Data["RECEIVER_NAME"]),
                    receiveraddr = Converter.Convert<string>(Data["RECEIVER_ADDR"]),
                    receivercity = Converter.Convert<string>(Data["RECEIVER_CITY"]),
                    receiverpostcode = Converter.Convert<string>(Data["RECEIVER_POSTCODE"]),
                    receiverprovince = Converter.Convert<string>(Data["RECEIVER_PROVINCE"]),
                    receivercountry = Converter.Convert<string>(Data["RECEIVER_COUNTRY"]),
                    receiverphone = Converter.Convert<string>(Data["RECEIVER_PHONE"]),
                    receiversms = Converter.Convert<string>(Data["RECEIVER_SMS"]),
                    receiveridnumber = Converter.Convert<string>(Data["RECEIVER_IDNUMBER"]),
                    receivertaxnumber = Converter.Convert<string>(Data["RECEIVER_TAXNUMBER"]),
                    operMemo = Converter.Convert<string>(Data["OPER_MEMO"]),
                    modelCode = Converter.Convert<string>(Data["MODEL_CODE"]),
                    memo = Converter.Convert<string>(Data["MEMO"]),
                    memo1 = Converter.Convert<string>(Data["MEMO1"]),
                    memo2 = Converter.Convert<string>(Data["MEMO2"]),
                    memo3 = Converter.Convert<string>(Data["MEMO3"]),
                    memo4 = Converter.Convert<string>(Data["MEMO4"]),
                    memo5 = Converter.Convert<string>(Data["MEMO5"]),
                    wstatus = Converter.Convert<int?>(Data["STATUS"])
                });


                // The reply wraps an int? payload; only its Status and Message are read here.
                Result<int?> result = DataRequest.Post<int?>("/wlms/sendout/edit",json,300000);


                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.UpdateSuccess"));
                    // Setting DialogResult closes the window and hands true to the caller of
                    // ShowDialog; WPF throws if the window was not opened with ShowDialog, and the
                    // catch below would show that message.
                    win.DialogResult = true;
                }
               else
                {
                    // On a failed status the window stays open so the user can correct the fields
                    // and save again.
                    MessageBox.Show(Language.Get("Lang.UpdateFailed")+":"+ EH.Parse(result.Message));
                }
            }
            catch (Exception e)
            {
                // Exceptions are shown to the user and not rethrown, unlike in Loaded and the
                // weight update.
                MessageBox.Show(e.Message);
                
            }
        }

        /// <summary>
        /// Closes without setting DialogResult, so a caller of ShowDialog gets false and can tell
        /// cancel from a successful save.
        /// </summary>
        public void CloseWindown(Window win)
        {
            win.Close();
        }
    }

    /// <summary>
    /// Shape of one weight change; it is serialized into the posted batch and also parsed back from
    /// each error's target to name the failing waybill.
    /// </summary>
    class UpdateRowParameter{
        public String sku { get; set; }
        public decimal? weight { get; set; }
        public String waybillNum { get; set; }
     }

}
