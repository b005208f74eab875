/*
 * Runs one screen through a fixed cycle. Query and ScanWaybillNumber load a pre-registered
 * shipment into Data and its cargo rows into DataTable. AddPiece and DeletePiece keep the weighed
 * pieces in DataPiece and their total in TotalWeghing. Confirm posts everything to "/order/add",
 * and on success it adds a read-back row to DataSuccess, may print a label, and calls ClearData,
 * so the next step must be a new scan. SaveWaybillNumber marks which waybill is loaded: Query
 * compares scans against it, and Confirm sends it. Settings are read again on each access, so
 * dialog changes apply at once.
 */
using Controls;
using BRIVABEX.Models.Settings;
using Core;
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using NLog;
using Primary.Data;
using Primary.Models;
using Primary.Models.Settings;
using Primary.Utils;
using Primary.Views.CS;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;

namespace Primary.ViewModels
{
    /// <summary>
    /// View model for the order input screen. It loads a pre-registered shipment by waybill number,
    /// collects weighed pieces into DataPiece, posts the order, and adds each saved order to
    /// DataSuccess for listing, export and label printing.
    /// </summary>
    public class OrderInputViewModel : NotificationObject
    {
        #region [ Constructors and Destructors ]

        public OrderInputViewModel()
        {
            // Fields are assigned directly rather than through their properties, so no change
            // notifications are raised while the object is being built.
            _line = "";
            _visibility = "Collapsed";
            _des = "";
            _isDropDownOpen = false;
            counter = 0;
            // The volumetric values start at 0, not null, so VolumetricRatio.Value cannot throw
            // before the first scan. ClearData later sets all three to null.
            _volumetricMethod = 0;
            _volumetricRatio = 0;
            _volumetricType = 0;
            _dataPiece = new DataTable();
            _IsSelectAll = false;
            // Data starts as an empty dictionary, not null, so Confirm's Count check rejects it
            // before any scan. Indexing a missing key on a Dictionary throws KeyNotFoundException,
            // so AddPiece ends in its catch until a waybill has been loaded.
            _data = new Dictionary<string, object>();

            _logger = LogManager.GetCurrentClassLogger();

            #region commands

            // This command receives the filter text as its command parameter, whereas
            // SelectLineCommand reads the Line property instead.
            SelectServiceTypeCommand = new DelegateCommand<string>(SelectServiceType);

            SelectLineCommand = new DelegateCommand(SelectLine);

            // Destinations are loaded once per view model. SelectDes filters DesList from SaveDes
            // and assigns SaveDes back when the text is emptied.
            SaveDes = new DynamicDataProvider().Destination;
            DesList = new DynamicDataProvider().Destination;

            DataTable = new System.Data.DataTable();

            // The "1!=1" condition returns no rows. The query only fetches the cargo column
            // layout, so the grid and the later cargo loop have their columns before any waybill
            // is scanned.
            string sql = string.Format($@"
                                                  select t.id,
                                                         t.order_pre_id,
                                                         t.name,
                                                         t.alias,
                                                         t.sku,
                                                         t.hs_code,
                                                         t.declare_value,
                                                         t.weight,
                                                         t.quantity,
                                                         t.unit,
                                                         t.attribute,
                                                         t.url,
                                                         t.memo
                                                    from t_order_pre_cargo t
                                                   where 1!=1
                                                ");
            // The IsSelected column added by this call is the one IsSelectAll, DeleteLine and
            // Delete read, so even the empty template supports row selection.
            DataTable = Core.Proxy.DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);

            // In-memory table of weighed pieces. "NUM" is the piece number shown to staff, and
            // AddPiece finds the piece to edit by this number.
            DataPiece = new DataTable();
            // DataColumnCollection lookups fall back to case-insensitive matching, which is why
            // AddPiece can address this column as "Num" and the WEIGHING column as "Weighing".
            DataPiece.Columns.Add("NUM", System.Type.GetType("System.Int32"));
            DataPiece.Columns.Add("WEIGHING", System.Type.GetType("System.Decimal"));
            DataPiece.Columns.Add("LENGTH", System.Type.GetType("System.Decimal"));
            DataPiece.Columns.Add("WIDTH", System.Type.GetType("System.Decimal"));
            DataPiece.Columns.Add("HEIGHT", System.Type.GetType("System.Decimal"));
            DataPiece.Columns.Add("WEIGHT", System.Type.GetType("System.Decimal"));
            // AddPiece always writes false here, so DeletePiece's Convert.ToBoolean never meets an
            // unset value for rows that AddPiece created.
            DataPiece.Columns.Add("IsSelected", System.Type.GetType("System.Boolean"));

            // Saved orders of this session, filled only by Confirm after a successful save. Export
            // and Detail read from it.
            DataSuccess = new DataTable();
            // Confirm fills each column from the read-back order query. Detail reads
            // WAYBILLNUMBER, ORDERID and CLIENTID from the selected row, and Print reads
            // WAYBILLNUMBER.
            DataSuccess.Columns.Add("OPERATINGTIME", System.Type.GetType("System.DateTime"));
            DataSuccess.Columns.Add("CLIENTID", System.Type.GetType("System.Int32"));
            DataSuccess.Columns.Add("ORDERID", System.Type.GetType("System.Int32"));
            DataSuccess.Columns.Add("CLIENTNAME", System.Type.GetType("System.String"));
            DataSuccess.Columns.Add("WAYBILLNUMBER", System.Type.GetType("System.String"));
            DataSuccess.Columns.Add("TRANSFERNUMBER", System.Type.GetType("System.String"));
            DataSuccess.Columns.Add("EXPRESSMODE", System.Type.GetType("System.String"));
            DataSuccess.Columns.Add("SERVICETYPE", System.Type.GetType("System.String"));
            DataSuccess.Columns.Add("WEIGHT", System.Type.GetType("System.Decimal"));
            DataSuccess.Columns.Add("DES", System.Type.GetType("System.String"));
            DataSuccess.Columns.Add("IsSelected", System.Type.GetType("System.Boolean"));

            DeleteCommand = new DelegateCommand(Delete);

            // Refresh, Query and Scan all run the same method. Scanning the waybill that is
            // already loaded therefore does nothing, because Query only reloads when the trimmed
            // text differs from SaveWaybillNumber.
            RefreshCommand = new DelegateCommand(Query);
            QueryCommand = new DelegateCommand(Query);
            ConfirmCommand = new DelegateCommand(Confirm);
            ScanCommand = new DelegateCommand(Query);

            // AddPiece either appends a new piece or overwrites an existing one, depending on
            // PieceNum.
            AddPieceCommand = new DelegateCommand(AddPiece);
            DeletePieceCommand = new DelegateCommand(DeletePiece);

            // ClearCommand resets the whole order, while EmptyCommand only clears the piece
            // currently being entered.
            ClearCommand = new DelegateCommand(ClearData);
            EmptyCommand = new DelegateCommand(Empty);

            SettingCommand = new DelegateCommand(Setting);

            WeightInputCommand = new DelegateCommand(WeightInput);

            // Print uses the row selected in the saved list when Row is set, and the waybill text
            // field otherwise.
            PrintCommand = new DelegateCommand(Print);

            AddLineCommand = new DelegateCommand(AddLine);
            DeleteLineCommand = new DelegateCommand(DeleteLine);

            SelectDesCommand = new DelegateCommand(SelectDes);

            ClientCommand = new DelegateCommand(Client);
            ClearClientNameCommand = new DelegateCommand(ClearClientName);


            ExportCommand = new DelegateCommand(Export);

            DetailCommand = new DelegateCommand(Detail);
            #endregion
            // SaveLine and DataLine are separate instances so that filtering DataLine never
            // shrinks the full list kept in SaveLine. The same pattern is used for service types
            // and destinations.
            SaveLine = new DynamicDataProvider(true).ExpressModel;
            DataLine = new DynamicDataProvider(true).ExpressModel;

            // DataServiceType is the list bound for display, and SaveServiceType is the unfiltered
            // copy that SelectServiceType filters from.
            DataServiceType = new DynamicDataProvider().ServiceType;
            SaveServiceType = new DynamicDataProvider().ServiceType;

        }

        /// <summary>
        /// Filters the bound service types by the command parameter. A null parameter makes
        /// name.ToString() throw, and the catch shows the exception text instead of changing the
        /// list.
        /// </summary>
        private void SelectServiceType(string name)
        {
            try
            {
                // An empty filter restores the full list. A non-empty filter keeps only names that
                // contain the text.
                if (string.IsNullOrEmpty(name.ToString()))
                {
                    DataServiceType = SaveServiceType;
                }
                else
                {
                    // String.Contains is ordinal and case-sensitive. Example: with names "Air
                    // Express" and "Sea", the text "Air" keeps only "Air Express", while "air"
                    // keeps none. Where builds a new list, so SaveServiceType itself is never
                    // shortened.
                    DataServiceType = SaveServiceType.Where(p => p.Name.Contains(name)).ToList();
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void SelectLine()
        {
            try
            {
                // Same full-list/filtered-list pattern as SelectServiceType, driven by the Line
                // property.
                if (string.IsNullOrEmpty(Line.ToString()))
                {
                    DataLine = SaveLine;
                }
                else
                {
                    // Contains is case-sensitive here as well. A null Line makes Line.ToString()
                    // throw, and the catch reports it.
                    DataLine = SaveLine.Where(p => p.Name.Contains(Line)).ToList();
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// Opens the edit window for the selected saved order. Waybill number, order id and client
        /// id all come from the DataSuccess row.
        /// </summary>
        public void Detail()
        {
            // num stays null when no row is selected, and then only the message is shown.
            string num = null;
            if (Row != null)
            {
                num = Row["WAYBILLNUMBER"].Convert<string>();
                int? waybillid = Row["ORDERID"].Convert<int?>();
                int? clientId = Row["CLIENTID"].Convert<int?>();

                // The dialog's view model receives the order id, waybill number and client id
                // before ShowDialog is called.
                OrderEditingWindow window = new OrderEditingWindow();
                (window.DataContext as OrderEditingViewModel).Id = waybillid;
                (window.DataContext as OrderEditingViewModel).Num = num;
                (window.DataContext as OrderEditingViewModel).ClientId = clientId;
                // ShowDialog blocks until the edit window closes. Afterwards the DataSuccess row
                // is left as it was, and nothing from the edit window is read back into this list.
                window.ShowDialog();
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }

        /// <summary>
        /// The table is rebuilt from its view and reassigned. Assigning a new instance raises the
        /// DataTable change notification, so the bound grid shows the added row.
        /// </summary>
        public void AddLine()
        {
            if (DataTable == null)
            {
                return;
            }
            // The new row has every column unset. DBNull.ToString() returns an empty string, so
            // Confirm sends "" for this row's text fields, while its weight, value and quantity go
            // through Convert.
            DataRow dataRow = DataTable.NewRow();
            DataTable.Rows.Add(dataRow);
            // ToTable copies the view into a new table, so any reference to the old DataTable
            // instance no longer sees later edits.
            DataTable = DataTable.DefaultView.ToTable();

            return;
        }

        public void DeleteLine()
        {
            if (DataTable == null)
            {
                return;
            }

            // Checked rows are gathered in this first pass and removed in a second pass over the
            // list, so the Rows collection is not modified while it is being enumerated.
            var list = new List<DataRow>();
            foreach (DataRow item in DataTable.Rows)
            {
                if (item["IsSelected"].Equals("True"))
                {
                    list.Add(item);
                }
            }
            // Removal only changes the in-memory grid. Nothing is sent to the server, unlike
            // Delete, which posts the ids of checked rows.
            foreach (DataRow item in list)
            {
                DataTable.Rows.Remove(item);
            }
        }

        private void SelectDes()
        {
            try
            {
                // An empty destination text restores the full list and leaves the drop-down as it
                // is.
                if (string.IsNullOrEmpty(Des))
                {
                    DesList = SaveDes;
                    return;
                }

                // Example: Des "ab" contains no CJK characters, so each pass filters on codes
                // containing "AB" and opens the drop-down. The name filter uses Des unchanged,
                // while the code filter upper-cases and trims it.
                var list = Des.ToCharArray();
                for (int i = 0; i < list.Length; i++)
                {
                    // Characters in the CJK Unified Ideographs range filter on the destination
                    // name, and any other character filters on the upper-cased code. Each
                    // character overwrites DesList, so the last character of the text decides
                    // which filter wins.
                    if (list[i] >= 0x4E00 && list[i] <= 0x9FBB)
                    {
                        DesList = SaveDes.Where(p => p.Name.Contains(Des)).ToList();
                    }
                    else
                    {
                        DesList = SaveDes.Where(P => !string.IsNullOrEmpty(P.Code) && P.Code.Contains(Des.ToUpper().Trim())).ToList();
                    }
                    // The drop-down is opened on every pass, so any non-empty text shows the
                    // filtered list, even when that list is empty.
                    IsDropDownOpen = true;
                }
            }
            catch (System.Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }
        }

        public void Client()
        {
            // ClientSelectWindow is modal, and its ClientId and ClientName are read after it
            // closes.
            ClientSelectWindow windows = new ClientSelectWindow();
            bool? dialogResult = windows.ShowDialog();

            // Client fields are only changed when the dialog is accepted, so cancelling keeps the
            // current client.
            if (dialogResult == true)
            {
                // The chosen client replaces the one loaded from the pre-order, and Confirm sends
                // this ClientId.
                ClientId = windows.ClientId;
                ClientName = windows.ClientName;
            }
        }

        public void ClearClientName()
        {
            // Both fields are cleared together, so Confirm then sends a null clientId.
            ClientName = "";
            ClientId = null;
        }

        public void Export()
        {
            // The check is on the cargo table, but the rows exported come from DataSuccess.
            if (DataTable == null || DataTable.Columns.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }

            // Each column pairs a localized header with a DataSuccess column name. Columns not
            // listed here, such as ORDERID and CLIENTID, are left out of the exported file.
            List<ExcelGridTextColumn> Columns = new List<ExcelGridTextColumn>();
            Columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ActualWeight"), "OPERATINGTIME"));
            Columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Client"), "CLIENTNAME"));
            Columns.Add(new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WAYBILLNUMBER"));
            Columns.Add(new ExcelGridTextColumn(Language.Get("Lang.TransportNumber"), "TRANSFERNUMBER"));
            Columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ExpressModel"), "EXPRESSMODE"));
            Columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ServiceType"), "SERVICETYPE"));
            Columns.Add(new ExcelGridTextColumn(Language.Get("Lang.PriceWeight"), "WEIGHT"));
            Columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Des"), "DES"));
            // The file name is built from the waybill currently being worked on, not from the
            // saved rows.
            string name = SaveWaybillNumber + "_" + Language.Get("Lang.MoreThanOneTicket");

            // Show is non-modal, so this method returns while the export window is still open.
            var wnd = new ExportWindow();

            (wnd.DataContext as Controls.ViewModels.ExportViewModel).DataSouce = DataSuccess;
            (wnd.DataContext as Controls.ViewModels.ExportViewModel).Columns = Columns;
            (wnd.DataContext as Controls.ViewModels.ExportViewModel).Name = name;
            wnd.Show();
        }


        /// <summary>
        /// Builds the order from the scanned pre-order (Data), the fee and volume properties, the
        /// cargo grid and the weighed pieces, then posts it. Both result codes 1 and 100 add the
        /// saved order to DataSuccess and reset the form for the next scan.
        /// </summary>
        public void Confirm()
        {
            try
            {
                // Data is null or empty until a waybill has been scanned, and ClearData sets it
                // back to null after each save.
                if (Data == null || Data.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                    return;
                }

                // The request is filled in three stages: values bound on this screen, then fields
                // from the scanned pre-order in Data, then the cargo and piece lists.
                var orderAddParam = new OrderAddParam();

                // ClientId differs from the pre-order's client if the user picked another one
                // through Client, and the bound value is the one sent.
                orderAddParam.clientId = ClientId.Convert<int?>();
                orderAddParam.expressModelCode = ExpressModeCode.Convert<string>();
                orderAddParam.cargoType = CargoType.Convert<int?>();
                // scaleWeight is TotalWeghing, which SavePiece keeps as the sum of the piece
                // weighings. A null total is sent as null.
                orderAddParam.scaleWeight = TotalWeghing.Convert<decimal?>();
                orderAddParam.weight = TotalWeight.Convert<decimal?>();
                orderAddParam.length = TotalLength.Convert<decimal?>();
                orderAddParam.width = TotalWidth.Convert<decimal?>();
                orderAddParam.height = TotalHeight.Convert<decimal?>();
                // VolumetricRatio is held as a whole-number percentage (ScanWaybillNumber
                // multiplies by 100), so it is divided back here. Example: 0.167 from the database
                // shows as 17 and is sent as 0.17. Reading .Value on a null ratio throws, and the
                // outer catch reports it.
                orderAddParam.volumetricWeightRatio = Math.Round(VolumetricRatio.Value / 100, 2);
                // volumetricWeightType comes from Volumetric, the int copy of VOLUMETRIC_TYPE, not
                // from the decimal VolumetricType that is filled from the same column.
                orderAddParam.volumetricWeightType = Volumetric.Convert<int?>();
                orderAddParam.volumetricWeightMode = VolumetricMethod.Convert<int?>();
                orderAddParam.totalAmount = TotalFee.Convert<decimal?>();
                orderAddParam.baseFee = BaseFee.Convert<decimal?>();
                orderAddParam.fuelFee = FuelFee.Convert<decimal?>();
                orderAddParam.customsFee = CustomsFee.Convert<decimal?>();
                orderAddParam.pickFee = PickFee.Convert<decimal?>();
                orderAddParam.shipFee = ShipFee.Convert<decimal?>();
                orderAddParam.packFee = PackFee.Convert<decimal?>();
                orderAddParam.checkFee = CheckFee.Convert<decimal?>();
                orderAddParam.remoteFee = RemoteFee.Convert<decimal?>();
                orderAddParam.otherFee = OtherFee.Convert<decimal?>();
                orderAddParam.insuranceFee = InsuranceFee.Convert<decimal?>();
                orderAddParam.discount = Discount.Convert<decimal?>();
                // Des is the bound destination. The user may have typed over it after the scan
                // filled it from the pre-order.
                orderAddParam.des = Des.Convert<string>();
                orderAddParam.receiverName = Data["RECEIVER_NAME"].Convert<string>();
                orderAddParam.receiverUnit = Data["RECEIVER_UNIT"].Convert<string>();


                // Receiver address is the only Data field that blocks the save here. Other missing
                // fields are sent as null.
                if (Data["RECEIVER_ADDR"] == null)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "收件人地址"));
                    return;
                }

                orderAddParam.receiverAddr = Data["RECEIVER_ADDR"].Convert<string>();
                orderAddParam.receiverCity = Data["RECEIVER_CITY"].Convert<string>();
                orderAddParam.receiverPostcode = Data["RECEIVER_POSTCODE"].Convert<string>();
                orderAddParam.receiverProvince = Data["RECEIVER_PROVINCE"].Convert<string>();
                orderAddParam.receiverCountry = Data["RECEIVER_COUNTRY"].Convert<string>();
                orderAddParam.receiverPhone = Data["RECEIVER_PHONE"].Convert<string>();
                orderAddParam.receiverSms = Data["RECEIVER_SMS"].Convert<string>();
                orderAddParam.receiverEmail = Data["RECEIVER_EMAIL"].Convert<string>();
                orderAddParam.receiverIdNumber = Data["RECEIVER_ID_NUMBER"].Convert<string>();
                orderAddParam.receiverTaxNumber = Data["RECEIVER_TAX_NUMBER"].Convert<string>();
                orderAddParam.senderName = Data["SENDER_NAME"].Convert<string>();
                orderAddParam.senderUnit = Data["SENDER_UNIT"].Convert<string>();
                orderAddParam.senderAddr = Data["SENDER_ADDR"].Convert<string>();
                orderAddParam.senderCity = Data["SENDER_CITY"].Convert<string>();

                orderAddParam.senderPostcode = Data["SENDER_POSTCODE"].Convert<string>();
                orderAddParam.senderProvince = Data["SENDER_PROVINCE"].Convert<string>();
                orderAddParam.senderCountry = Data["SENDER_COUNTRY"].Convert<string>();
                orderAddParam.senderPhone = Data["SENDER_PHONE"].Convert<string>();
                orderAddParam.senderSms = Data["SENDER_SMS"].Convert<string>();
                orderAddParam.senderEmail = Data["SENDER_EMAIL"].Convert<string>();
                // The waybill sent is SaveWaybillNumber, the number whose data was actually
                // loaded, not WaybillNumber, which the user may have edited since the scan.
                orderAddParam.waybillNum = SaveWaybillNumber;
                orderAddParam.referNum = Data["REFER_NUM"].Convert<string>();
                orderAddParam.transferNum = Data["TRANSFER_NUM"].Convert<string>();
                orderAddParam.customsNum = Data["CUSTOMS_NUM"].Convert<string>();
                // pieces is the expected count from the pre-order. The check further down compares
                // it with the number of weighed rows.
                orderAddParam.pieces = Data["PIECES"].Convert<int?>();
                // Pre-orders with no source are sent with a fixed default source value.
                if (Data["SOURCE"] == null)
                {
                    orderAddParam.source = "SOLNEVOApp";
                }
                else
                { orderAddParam.source = Data["SOURCE"].ToString(); }
                orderAddParam.memo = Data["MEMO"].Convert<string>();
                orderAddParam.managerName = Data["MANAGER_NAME"].Convert<string>();
                orderAddParam.trackingNetwork = Data["TRACKING_NETWORK"].Convert<string>();
                // serviceTypeId is taken from the pre-order, and AddPiece already required it
                // before any piece could be added.
                orderAddParam.serviceTypeId = Data["SERVICE_TYPE_ID"].Convert<int?>();
                orderAddParam.operMemo = OperateMemo.Convert<string>();

                orderAddParam.cargoList = new List<OrderCargoAddParam>();
                orderAddParam.orderPiecesList = new List<OrderPieces>();

                #region 货物
                // DataTable is normally non-null here, because ClearData nulls it together with
                // Data, and the Data check above returns first.
                foreach (System.Data.DataRow item in DataTable.Rows)
                {
                    var cargo = new OrderCargoAddParam();
                    // Text cells use ToString, so an unset cell becomes "" rather than null.
                    // Numeric cells go through Convert to nullable values.
                    cargo.name = item["NAME"].ToString();
                    cargo.alias = item["ALIAS"].ToString();
                    cargo.sku = item["SKU"].ToString();
                    cargo.hsCode = item["HS_CODE"].ToString();
                    cargo.weight = item["WEIGHT"].Convert<decimal?>();
                    cargo.declareValue = item["DECLARE_VALUE"].Convert<decimal?>();
                    cargo.quantity = item["QUANTITY"].Convert<int?>();
                    cargo.unit = item["UNIT"].ToString();
                    cargo.url = item["URL"].ToString();
                    cargo.attribute = item["ATTRIBUTE"].ToString();
                    cargo.memo = item["MEMO"].ToString();

                    orderAddParam.cargoList.Add(cargo);
                }
                #endregion

                #region 分件列表
                // At least one weighed piece is required. The cargo list above may be empty.
                if (DataPiece.Rows.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.ScanWeight"));
                    return;
                }
                // Pieces are sent in DataPiece.Rows order, not the view's sorted order. Example:
                // with pieces 1, 2 and 3, deleting 2 and adding a new piece stores the rows as 1,
                // 3, 2, and that is the order posted.
                foreach (System.Data.DataRow item in DataPiece.Rows)
                {
                    var piece = new OrderPieces();
                    piece.length = item["LENGTH"].Convert<decimal?>();
                    piece.width = item["WIDTH"].Convert<decimal?>();
                    piece.height = item["HEIGHT"].Convert<decimal?>();
                    piece.scaleWeight = item["WEIGHING"].Convert<decimal?>();
                    piece.weight = item["WEIGHT"].Convert<decimal?>();
                    orderAddParam.orderPiecesList.Add(piece);
                }
                #endregion

                #region 判断件数和分件数量是否一致
                // A piece count that differs from the number of weighed rows, including a null
                // pieces value, only warns. OK continues the save and Cancel stops it.
                if (!(orderAddParam.pieces == DataPiece.Rows.Count))
                {
                    // Example: a pre-order of 3 pieces with 2 weighed rows asks the question. OK
                    // posts two entries in orderPiecesList, while pieces is still sent as 3.
                    MessageBoxResult MessageBox = System.Windows.MessageBox.Show(Language.Get("Lang.Alert.Inconsistent", "Lang.ScanPieces"),
                        Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (MessageBox == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                }
                #endregion

                // Json.NET writes the property names as they are declared on OrderAddParam, so
                // those lower-case names are the field names the endpoint receives.
                string param = JsonConvert.SerializeObject(orderAddParam);

                // A null result means no response object came back. The form is left as it is,
                // with no message.
                var result = Core.Proxy.DataRequest.Post<ReturnData>("/order/add", param);
                if (result == null)
                {
                    return;
                }
                // Status is compared with the exact string "success". Any other value takes the
                // failure branch, which appends result.Message.
                if (result.Status == "success")
                {
                    // Code 1 counts as saved but also shows the size warning. Code 100 is the
                    // plain success case that shows a toast.
                    if (result.Data.Code.Convert<int>() == 1)
                    {
                        // Message feeds the bound status text. The same text is also shown as a
                        // modal box, which must be closed before the saved row is added.
                        Message = Speech.Setting.CheckIn.SizeRequiredWarn;
                        MessageBox.Show(Speech.Setting.CheckIn.SizeRequiredWarn);

                        // The read-back uses left joins. A missing client, express model or
                        // service type leaves that name null in the listed row instead of dropping
                        // the order, and test clients also come back with null client columns.
                        var dics = new Dictionary<string, object>();
                        // Reads the stored order back by the id returned from the server, so the
                        // listed row shows server-side values such as the creation date and the
                        // final weight.
                        var sql = string.Format($@"
                                                        select o.create_date,
                                                               o.id order_id,
                                                               c.id client_id,
                                                               c.name,
                                                               o.waybill_num,
                                                               o.transfer_num,
                                                               e.name expressName,
                                                               s.name servicceTypeName,
                                                               o.weight,
                                                               o.des
                                                          from t_order o
                                                          left join (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) c
                                                            on o.client_id = c.id
                                                          left join t_express_model e
                                                            on o.express_model_code = e.code
                                                          left join t_service_type s
                                                            on o.service_type_id = s.id
                                                            where o.id={Convert.ToInt32(result.Data.Value.Convert<int>())}");
                        // The dictionary is read with upper-case keys, so the aliases expressName
                        // and servicceTypeName are looked up as EXPRESSNAME and SERVICCETYPENAME.
                        dics = Core.Proxy.DataRequest.QueryDictionary(sql);

                        DataRow dataRow = DataSuccess.NewRow();
                        dataRow["OPERATINGTIME"] = dics["CREATE_DATE"].Convert<DateTime?>();
                        dataRow["CLIENTID"] = dics["CLIENT_ID"].Convert<int?>();
                        dataRow["ORDERID"] = dics["ORDER_ID"].Convert<int>();
                        dataRow["CLIENTNAME"] = dics["NAME"].Convert<string>();
                        dataRow["WAYBILLNUMBER"] = dics["WAYBILL_NUM"].Convert<string>();
                        dataRow["TRANSFERNUMBER"] = dics["TRANSFER_NUM"].Convert<string>();
                        dataRow["EXPRESSMODE"] = dics["EXPRESSNAME"].Convert<string>();
                        dataRow["SERVICETYPE"] = dics["SERVICCETYPENAME"].Convert<string>();
                        dataRow["WEIGHT"] = dics["WEIGHT"].Convert<string>();
                        dataRow["DES"] = dics["DES"].Convert<string>();
                        // Saved rows start unchecked in the list.
                        dataRow["IsSelected"] = false;
                        DataSuccess.Rows.Add(dataRow);

                        //一单多件保存后重置状态
                        if (SettingValue.IsAutoPrint)
                        {
                            // Clearing Row makes Print fall back to WaybillNumber. That field
                            // still holds the number just saved, because ClearData only runs after
                            // Print returns.
                            Row = null;
                            Print();
                        }
                        // ClearData runs whether or not a label was printed, so the next scan
                        // starts from an empty form.
                        ClearData();
                        // Only saves assign this flag, and they always set it to true.
                        IsWaybillnumberFocus = true;
                    }

                    // Each code is tested by its own if on the same value, so at most one branch
                    // runs. A success status with a code outside 1, 100, -1, 2 and 3 shows nothing
                    // and leaves the form as it is.
                    if (result.Data.Code.Convert<int?>() == 100)
                    {
                        var dics = new Dictionary<string, object>();
                        var sql = string.Format($@"
                                                        select o.create_date,
                                                               o.id order_id,
                                                               c.id client_id,
                                                               c.name,
                                                               o.waybill_num,
                                                               o.transfer_num,
                                                               e.name expressName,
                                                               s.name servicceTypeName,
                                                               o.weight,
                                                               o.des
                                                          from t_order o
                                                          left join (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) c
                                                            on o.client_id = c.id
                                                          left join t_express_model e
                                                            on o.express_model_code = e.code
                                                          left join t_service_type s
                                                            on o.service_type_id = s.id
                                                            where o.id={Convert.ToInt32(result.Data.Value.Convert<int>())}");
                        dics = Core.Proxy.DataRequest.QueryDictionary(sql);

                        DataRow dataRow = DataSuccess.NewRow();
                        dataRow["OPERATINGTIME"] = dics["CREATE_DATE"].Convert<DateTime?>();
                        dataRow["CLIENTID"] = dics["CLIENT_ID"].Convert<int?>();
                        dataRow["ORDERID"] = dics["ORDER_ID"].Convert<int>();
                        dataRow["CLIENTNAME"] = dics["NAME"].Convert<string>();
                        dataRow["WAYBILLNUMBER"] = dics["WAYBILL_NUM"].Convert<string>();
                        dataRow["TRANSFERNUMBER"] = dics["TRANSFER_NUM"].Convert<string>();
                        dataRow["EXPRESSMODE"] = dics["EXPRESSNAME"].Convert<string>();
                        dataRow["SERVICETYPE"] = dics["SERVICCETYPENAME"].Convert<string>();
                        dataRow["WEIGHT"] = dics["WEIGHT"].Convert<string>();
                        dataRow["DES"] = dics["DES"].Convert<string>();
                        dataRow["IsSelected"] = false;
                        DataSuccess.Rows.Add(dataRow);

                        //一单多件保存后重置状态
                        if (SettingValue.IsAutoPrint)
                        {
                            // This path prints and resets in the same order as code 1: Print reads
                            // WaybillNumber before ClearData empties it.
                            Row = null;
                            Print();
                        }
                        ClearData();
                        IsWaybillnumberFocus = true;

                        // Unlike code 1, this path ends with a toast instead of a modal box.
                        Primary.Utils.Toast.Show(Language.Get("Lang.DoSuccess"));
                    }

                    // Codes -1, 2 and 3 only set the message. The form keeps its data so staff can
                    // correct it and confirm again.
                    if (result.Data.Code.Convert<int?>() == -1)
                    {
                        Message = Speech.Setting.CheckIn.SizeRequired;
                        MessageBox.Show(Speech.Setting.CheckIn.SizeRequired);
                    }

                    if (result.Data.Code.Convert<int?>() == 2)
                    {
                        Message = Speech.Setting.CheckIn.PassRequired;
                        MessageBox.Show(Speech.Setting.CheckIn.PassRequired);
                    }

                    if (result.Data.Code.Convert<int?>() == 3)
                    {
                        Message = Language.Get("Lang.Speech.CheckIn.AbnormalCost");
                        MessageBox.Show(Message);
                    }
                }
                else
                {
                    // result is non-null here, because the null case returned above.
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + result.Message);
                }

            }
            catch (Exception ex)
            {
                // Any exception is spoken and shown, including one from the read-back query after
                // a successful post. In that case the order is saved, but no row is added to
                // DataSuccess and the form is not reset.
                Speech.SpeakAsync(Speech.Setting.Exception);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns a non-empty message when an order with this waybill number already exists, and
        /// an empty string otherwise. Single quotes are doubled because the number is placed inside
        /// a SQL literal.
        /// </summary>
        public string VerifyTheData(string WaybillNum)
        {
            string message = "";
            var dctButNum = new Dictionary<string, object>();

            // QueryDictionary is read by column name below. A null WAYBILL_NUM is taken to mean no
            // matching order.
            string sqlButNum = string.Format($@"select t.waybill_num,t.create_date from t_order t where t.waybill_num='{WaybillNum?.Replace("'", "''")}'");

            dctButNum = Core.Proxy.DataRequest.QueryDictionary(sqlButNum, true);

            if (dctButNum["WAYBILL_NUM"] != null)
            {
                // The time is formatted to the minute as yyyy-MM-dd HH:mm, so seconds are dropped
                // from the message.
                message = WaybillNum + Language.Get("Lang.Ordered") + " " + Language.Get("Lang.OperationTime") + ":" + (dctButNum["CREATE_DATE"].Convert<DateTime>()).ToString("yyyy-MM-dd HH:mm");
            }

            return message;
        }

        /// <summary>
        /// 查询订单是否拦截
        /// </summary>
        public string Intercept(string WaybillNum)
        {
            // Returns a non-empty message when an active interception (status other than 0)
            // matches the waybill, and an empty string otherwise.
            string message = "";
            var dctButNum = new Dictionary<string, object>();

            // An interception row joins a pre-order when its waybill_num equals either the
            // pre-order's waybill or transfer number, but the last condition still requires
            // t.waybill_num to equal the scanned number. The (+) marker outer-joins t_order, so a
            // pre-order without an order id still matches through nvl(..., 0). The client join is
            // inner, so pre-orders of test clients give no row.
            string sqlButNum = string.Format($@" select t.id,
                                                 t.source,
                                                 t.reason,
                                                 t.description,
                                                 t.create_user,
                                                 t.create_date,
                                                 t.modify_user,
                                                 t.modify_date,
                                                 o.transfer_num,
                                                 t.status,
                                                 t.waybill_num,
                                                 o.client_id,
                                                 o.express_model_code,
                                                 c.name
                                            from t_order_intercept t,
                                                 t_order_pre p,
                                                 t_order o,
                                                 (select *
                                                    from t_client c
                                                   where upper(c.feature) != upper('test')
                                                      or c.feature is null) c
                                           where (t.waybill_num = p.waybill_num or t.waybill_num = p.transfer_num)
                                             and nvl(p.order_id, 0) = o.id(+)
                                             and p.client_id = c.id
                                             and t.status != 0
		                                          and t.waybill_num = '{WaybillNum?.Replace("'", "''")}'");

            dctButNum = Core.Proxy.DataRequest.QueryDictionary(sqlButNum, true);

            if (dctButNum["WAYBILL_NUM"] != null)
            {
                // The time shown is the interception's create_date, not the order's.
                message = WaybillNum + Language.Get("Lang.AlredyIntercept") + " " + Language.Get("Lang.OperationTime") + ":" + (dctButNum["CREATE_DATE"].Convert<DateTime>()).ToString("yyyy-MM-dd HH:mm");
            }

            return message;
        }

        /// <summary>
        /// Handles scan, query and refresh. The first scan loads the waybill. A different number
        /// asks before discarding the current pieces and cargo and loading the new one.
        /// </summary>
        public void Query()
        {
            // These are the volumetric method and ratio values applied when the form is reset for
            // a new waybill.
            int num = 6000;
            // Example of the reset values: a VolumetricRatio of 1 would be sent by Confirm as
            // Math.Round(1 / 100, 2) = 0.01. ScanWaybillNumber overwrites all three volumetric
            // fields, so these values last only if that scan throws before it reaches them.
            int num1 = 1;

            try
            {
                // An empty scan only prompts by voice. The empty string replaces a null so later
                // Trim calls are safe.
                if (string.IsNullOrEmpty(WaybillNumber))
                {
                    WaybillNumber = "";
                    Speech.SpeakAsync(Language.Get("Lang.ScanWaybillNumber"));
                    return;
                }

                // After the first successful load, SaveWaybillNumber equals the trimmed input, so
                // the comparison below is false. If the load failed, the comparison is true and
                // the new-order prompt appears.
                if (string.IsNullOrEmpty(SaveWaybillNumber))
                {
                    // If ScanWaybillNumber found an existing order, ClearData has set both
                    // WaybillNumber and SaveWaybillNumber to "". The comparison below is then
                    // equal, and no prompt follows.
                    ScanWaybillNumber();
                }

                // Example: with A loaded, scanning B prompts. OK clears pieces and cargo and loads
                // B. Cancel keeps A's data even though the text field now shows B, and Confirm
                // would still post A through SaveWaybillNumber.
                if (SaveWaybillNumber != WaybillNumber.Trim())
                {
                    MessageBoxResult MessageBox = System.Windows.MessageBox.Show(Language.Get("Lang.ScanNewOrder"),
                        Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (MessageBox == MessageBoxResult.OK)
                    {
                        // The reset happens before ScanWaybillNumber so that pieces weighed for
                        // the previous waybill can never be submitted with the new one.
                        DataTable.Clear();
                        DataPiece.Clear();
                        // PieceNum 0 means the next AddPiece appends a piece rather than editing
                        // one.
                        PieceNum = 0;

                        Weighing = 0;
                        ScaleWeightText = "";
                        Length = 0;
                        Width = 0;
                        Height = 0;

                        VolumetricMethod = num;
                        VolumetricRatio = num1;
                        VolumetricType = null;

                        TotalVolumetricWeight = 0;
                        TotalWeghing = 0;
                        TotalWeight = 0;
                        TotalVolume = 0;

                        // ScanWaybillNumber reads WaybillNumber, which still holds the new text.
                        ScanWaybillNumber();
                    }
                    else
                    {
                        return;
                    }
                }
            }
            catch (Exception Ex)
            {
                System.Windows.MessageBox.Show($"查询失败\r\n{Ex.Message}");
            }
        }
        /// <summary>
        /// 扫描运单
        /// </summary>
        public void ScanWaybillNumber()
        {
            try
            {
                // The waybill rule may turn the scanned text into a waybill number. An empty
                // result keeps the text as scanned.
                string NO = WaybillNumberRule.ReturnNo(WaybillNumber);
                if (!string.IsNullOrEmpty(NO))
                {
                    WaybillNumber = NO;
                }

                // Both checks run before either message is shown, so the interception query runs
                // even when an order already exists.
                string message = VerifyTheData(WaybillNumber.Trim());

                string Interceptmessage = Intercept(WaybillNumber.Trim());

                // An existing order blocks loading and clears the form. An interception only
                // warns, and loading continues.
                if (message != "")
                {
                    MessageBox.Show(message);
                    Speech.SpeakAsync(Speech.Setting.CheckIn.OrderProcessed);
                    // ClearData also empties WaybillNumber, so the field is ready for the next
                    // scan and Query sees no change to prompt about.
                    ClearData();
                    return;
                }

                if (Interceptmessage != "")
                {
                    MessageBox.Show(Interceptmessage);
                    // Loading continues after this warning, so an intercepted waybill can still be
                    // weighed.
                    Speech.SpeakAsync(Speech.Setting.CheckOut.PassRequired);
                }

                string joinAnd = "";

                // Single quotes are doubled because the number is embedded in a SQL string
                // literal.
                joinAnd += string.Format($"and o.waybill_num='{WaybillNumber.Trim().Replace("'", "''")}'");

                // Only pre-orders with status 1 are loaded. Test clients are excluded by the join,
                // so their client columns come back null.
                var sql = string.Format($@"
                                            select o.id,
                                                   o.transfer_num,
                                                   o.express_model_code,
                                                   o.service_type_id,
                                                   t.name                 service_type_name,
                                                   c.id                   client_id,
                                                   c.name                 cliend_name,
                                                   c.manager_name,
                                                   o.des,
                                                   o.pieces,
                                                   o.cargo_type,
                                                   o.weight,
                                                   o.length,
                                                   o.width,
                                                   o.height,
                                                   o.volume,
                                                   o.refer_num,
                                                   o.customs_num,
                                                   o.source,
                                                   o.receiver_name,
                                                   o.receiver_addr,
                                                   o.receiver_city,
                                                   o.receiver_postcode,
                                                   o.receiver_province,
                                                   o.receiver_country,
                                                   o.receiver_phone,
                                                   o.receiver_sms,
                                                   o.receiver_email,
                                                   o.receiver_id_number,
                                                   o.receiver_tax_number,
                                                   o.receiver_unit,
                                                   o.sender_name,
                                                   o.sender_addr,
                                                   o.sender_city,
                                                   o.sender_province,
                                                   o.sender_country,
                                                   o.sender_postcode,
                                                   o.sender_phone,
                                                   o.sender_sms,
                                                   o.sender_email,
                                                   o.sender_unit,
                                                   o.sender_id_number,
                                                   o.insurance_fee,
                                                   o.memo,
                                                   o.tracking_network,
                                                   e.name                 express_name,
                                                   e.volumetric_method,
                                                   e.volumetric_ratio,
                                                   e.volumetric_type,
                                                   e.volumetric_validated,
                                                   e.validated,
                                                   e.customs_fee,
                                                   e.fuel_fee,
                                                   e.pick_fee,
                                                   e.ship_fee,
                                                   e.pack_fee,
                                                   e.check_fee,
                                                   e.remote_fee,
                                                   e.other_fee,
                                                   e.discount
                                              from t_order_pre o
                                              left join (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) c
                                                on o.client_id = c.id
                                              left join t_service_type t
                                                on o.service_type_id = t.id
                                              left join (select m.code,
                                                                m.name,
                                                                m.volumetric_method,
                                                                m.volumetric_ratio,
                                                                m.volumetric_type,
                                                                m.volumetric_validated,
                                                                m.validated,
                                                                p.customs_fee,
                                                                p.fuel_fee,
                                                                p.pick_fee,
                                                                p.ship_fee,
                                                                p.pack_fee,
                                                                p.check_fee,
                                                                p.remote_fee,
                                                                p.other_fee,
                                                                p.discount
                                                           from t_express_model m
                                                           left join t_price p
                                                             on m.price_list_id = p.id) e
                                                on e.code = o.express_model_code
                                             where o.status = 1
                                             {joinAnd}");

                // Data is replaced as a whole. The rest of this method, AddPiece and Confirm all
                // read the pre-order from here.
                Data = Core.Proxy.DataRequest.QueryDictionary(sql);

                // A missing ID means no pre-order matched. Visi then shows the not-found state,
                // and the cargo query below returns no rows.
                Id = Data["ID"].Convert<int?>();
                if (Id.HasValue)
                {
                    Visi = "Collapsed";
                }
                else
                {
                    Visi = "Visible";
                }

                #region 控件赋值

                // VolumetricValidated is filled from the ratio column, not from
                // volumetric_validated.
                VolumetricValidated = Data["VOLUMETRIC_RATIO"].Convert<int?>();
                // Volumetric and VolumetricType are both filled from VOLUMETRIC_TYPE, one as int
                // and one as decimal. Confirm sends Volumetric.
                Volumetric = Data["VOLUMETRIC_TYPE"].Convert<int?>();
                CargoType = Data["CARGO_TYPE"].Convert<int?>();
                // Des is overwritten by the pre-order's destination, which discards anything typed
                // before the scan.
                Des = Data["DES"].Convert<string>();
                // CLIEND_NAME is the alias spelled in the query above, and the two must stay in
                // step.
                ClientName = Data["CLIEND_NAME"].Convert<string>();
                // ClientId is null when the pre-order belongs to a test client, because the join
                // excludes that client.
                ClientId = Data["CLIENT_ID"].Convert<int?>();
                InsuranceFee = Data["INSURANCE_FEE"].Convert<decimal?>();
                // Discount is rounded to 3 places. A database null leaves the previous Discount in
                // place.
                if (Data["DISCOUNT"] != DBNull.Value)
                {
                    // Example: a discount of 0.12345 becomes 0.123.
                    decimal? discount = Data["DISCOUNT"] != DBNull.Value ? Data["DISCOUNT"].Convert<decimal?>() : decimal.Zero;
                    Discount = System.Math.Round(discount.Convert<decimal>(), 3);
                }

                // ExpressModeCode comes from the pre-order, and AddPiece refuses pieces while it
                // is empty.
                ExpressModeCode = Data["EXPRESS_MODEL_CODE"].Convert<string>();
                VolumetricMethod = Data["VOLUMETRIC_METHOD"].Convert<decimal?>();
                ExpressName = Data["EXPRESS_NAME"].Convert<string>();
                ServiceTypeName = Data["SERVICE_TYPE_NAME"].Convert<string>();
                // Each SettingValue read deserialises the settings again, so this method reads
                // them three times.
                if (SettingValue.IsReadExpressModel)
                {
                    if (!string.IsNullOrEmpty(ExpressName))
                    {
                        Speech.SpeakAsync(ExpressName);
                    }
                }
                if (SettingValue.IsReadServiceType)
                {
                    if (!string.IsNullOrEmpty(ServiceTypeName))
                    {
                        Speech.SpeakAsync(ServiceTypeName);
                    }
                }
                if (SettingValue.IsReadDes)
                {
                    if (!string.IsNullOrEmpty(Des))
                    {
                        Speech.SpeakAsync(Des);
                    }
                }


                // Missing volumetric values default to 0 so the bound fields never stay null after
                // a scan.
                if (!Data["VOLUMETRIC_METHOD"].Convert<decimal?>().HasValue)
                {
                    VolumetricMethod = 0;
                }
                else
                {
                    VolumetricMethod = Data["VOLUMETRIC_METHOD"].Convert<decimal?>();
                }

                if (!Data["VOLUMETRIC_RATIO"].Convert<decimal?>().HasValue)
                {
                    VolumetricRatio = 0;
                }
                else
                {
                    // Math.Round on a decimal rounds halves to even. Example: 0.165 becomes 16.5
                    // and then 16, so Confirm sends 0.16, while 0.175 becomes 17.5 and then 18.
                    VolumetricRatio = Data["VOLUMETRIC_RATIO"].Convert<decimal?>();
                    // Stored as a percentage for display. Confirm divides it by 100 again.
                    VolumetricRatio = Math.Round(VolumetricRatio.Value * 100);
                }

                if (!Data["VOLUMETRIC_TYPE"].Convert<decimal?>().HasValue)
                {
                    // VolumetricType becomes 0 here, whereas Query's reset sets it to null.
                    VolumetricType = 0;
                }
                else
                {
                    VolumetricType = Data["VOLUMETRIC_TYPE"].Convert<decimal?>();
                }


                #endregion
                #region 货物
                string ActualJoinAnd = "";

                // Id is written inside quotes. A null Id formats as an empty string, which gives
                // order_pre_id = ''.
                ActualJoinAnd += string.Format($"and t.order_pre_id ='{Id}'");
                var ActualSql = string.Format($@"
                                                  select t.id,
                                                         t.order_pre_id,
                                                         t.name,
                                                         t.alias,
                                                         t.sku,
                                                         t.hs_code,
                                                         t.declare_value,
                                                         t.weight,
                                                         t.quantity,
                                                         t.unit,
                                                         t.attribute,
                                                         t.url,
                                                         t.memo
                                                    from t_order_pre_cargo t
                                                   where 1=1 {ActualJoinAnd}
                                                ");
                // The cargo grid is replaced by the pre-order's cargo rows, with an IsSelected
                // column defaulting to false.
                DataTable = Core.Proxy.DataRequest.Query(ActualSql, DataColumnUtils.IsSelectedDefaultFalse);
                #endregion

                // The success message and voice prompt also follow an interception warning,
                // because that warning does not stop the load.
                Message = Language.Get("Lang.ScanSuccess");
                Speech.SpeakAsync(Speech.Setting.CheckIn.InputSuccess);
                // Set last, only after every query has succeeded. Query compares against this
                // value to detect a new waybill.
                SaveWaybillNumber = WaybillNumber.Trim();
            }
            catch (Exception Ex)
            {
                // If a first load throws, SaveWaybillNumber stays empty. The next Query then
                // retries the scan, and if that fails again it also shows the new-order prompt.
                System.Windows.MessageBox.Show($"查询失败\r\n{Ex.Message}");
            }
        }

        #endregion

        #region [ Commands ]

        /// <summary>
        /// Adds the currently weighed piece, or overwrites piece PieceNum when PieceNum is
        /// non-zero. The expected piece count, weight, express mode, service type, destination and
        /// cargo type must all be present first.
        /// </summary>
        public void AddPiece()
        {
            // Checks run in a fixed order: expected piece count, count limit for a new piece,
            // scale weight, then express mode, service type, destination and cargo type. The first
            // check that fails sets and speaks Message, or shows a box, and no piece is added.
            try
            {
                // Fails on a missing pieces value, but Data itself being null throws and is
                // swallowed by the catch below.
                if (Data["PIECES"] == null || Data["PIECES"].Convert<int>() == 0)
                {
                    Message = Language.Get("Lang.PleaseEnterTheNumberOfPieces");
                    Speech.SpeakAsync(Message);
                    return;
                }
                // PieceNum is null until its first reset, because the constructor does not assign
                // it. Later resets set 0, and the limit check further down covers both null and 0.
                if (PieceNum == null)
                {
                    // Example: a pre-order of 3 pieces with 3 weighed rows rejects a fourth new
                    // piece.
                    if (DataPiece.Rows.Count == Data["PIECES"].Convert<int>())
                    {
                        Message = Language.Get("Lang.ExceededPieces");
                        Speech.SpeakAsync(Message);
                        return;
                    }
                }

                // After a reset Weighing is null, not 0, because setting ScaleWeightText to ""
                // fails to parse. Both values are therefore rejected.
                if (Weighing == 0 || Weighing == null)
                {
                    Message = Language.Get("Lang.ScanWeight");
                    Speech.SpeakAsync(Message);
                    return;
                }

                if (string.IsNullOrEmpty(ExpressModeCode))
                {
                    MessageBox.Show(Language.Get("Lang.ChooseExpressCode"));
                    return;
                }
                // A service type id that is missing, or that formats as "", blocks the piece,
                // because Confirm sends the id from Data.
                if (Data["SERVICE_TYPE_ID"] == null || Data["SERVICE_TYPE_ID"].ToString() == "")
                {
                    MessageBox.Show(Language.Get("Lang.ChooseServiceType"));
                    return;
                }

                if (string.IsNullOrEmpty(Des))
                {
                    MessageBox.Show(Language.Get("Lang.ChooseDes"));
                    return;
                }
                if (CargoType == null)
                {
                    MessageBox.Show(Language.Get("Lang.ChooseCargoType"));
                    return;
                }
                // The count limit applies only to new pieces, so a full set of pieces can still be
                // re-weighed through this path.
                if ((PieceNum == null || PieceNum == 0) && Data["PIECES"].Convert<int>() == DataPiece.Rows.Count)
                {
                    MessageBox.Show(Language.Get("Lang.ExceededPieces"));
                    return;
                }

                // A non-zero PieceNum selects edit mode, where the matching row is overwritten
                // with the current inputs.
                if (PieceNum != 0 && PieceNum != null)
                {
                    // If no row carries that number, First throws and the catch ends the method,
                    // leaving the table and the inputs unchanged.
                    EnumerableRowCollection<DataRow> where = DataPiece.AsEnumerable().Where(i => int.Parse(i["Num"].ToString()) == PieceNum);
                    if (where != null)
                    {
                        // The row is found by its piece number, not by its position in the table.
                        DataRow dr = where.First();

                        dr.BeginEdit();
                        dr["Num"] = PieceNum;
                        // Unset dimensions are stored as 0, so the piece columns hold numbers
                        // rather than empty values.
                        dr["LENGTH"] = Length == null ? 0 : Length;
                        dr["WIDTH"] = Width == null ? 0 : Width;
                        dr["HEIGHT"] = Height == null ? 0 : Height;
                        dr["Weighing"] = Weighing;
                        dr["IsSelected"] = false;
                        dr.EndEdit();
                    }
                }
                else
                {
                    DataRow dr = DataPiece.NewRow();

                    // SaveNum holds the number of the last deleted piece, so the next new piece
                    // reuses it. The view sort then puts it back in order.
                    if (SaveNum != null && DataPiece.Rows.Count > 0)
                    {
                        // Example: with pieces 1, 2 and 3, deleting 2 sets SaveNum to 2, so the
                        // next new piece is numbered 2 instead of 4.
                        dr["Num"] = SaveNum;
                    }
                    else
                    {
                        // Without a number to reuse, the piece takes the next count. Example: two
                        // existing rows give number 3.
                        dr["Num"] = DataPiece.Rows.Count + 1;
                    }


                    dr["LENGTH"] = Length == null ? 0 : Length;
                    dr["WIDTH"] = Width == null ? 0 : Width;
                    dr["HEIGHT"] = Height == null ? 0 : Height;
                    dr["Weighing"] = Weighing;
                    dr["IsSelected"] = false;
                    DataPiece.Rows.Add(dr);

                    // The sort only orders the bound view. DataPiece.Rows keeps insertion order.
                    DataPiece.DefaultView.Sort = "Num asc";

                    // SaveNum is cleared so that only one new piece reuses a deleted number.
                    SaveNum = null;
                }
                // The total is recalculated from all rows, so an edited piece replaces its old
                // weight instead of adding to it.
                SavePiece();

                // Setting ScaleWeightText after Weighing leaves Weighing null, because "" fails to
                // parse.
                Weighing = 0;
                ScaleWeightText = "";
                Length = 0;
                Width = 0;
                Height = 0;
                // PieceNum 0 returns the next AddPiece to append mode.
                PieceNum = 0;
            }
            catch (Exception Ex)
            {
                // Errors are swallowed without any message to the user.
                string message = Ex.Message;
            }
        }

        /// <summary>
        /// Removes checked pieces and recalculates the scale total. Rows are collected first
        /// because removing rows while enumerating DataRowCollection throws.
        /// </summary>
        public void DeletePiece()
        {
            List<DataRow> Selects = new List<DataRow>();

            foreach (DataRow dr in DataPiece.Rows)
            {
                // Convert.ToBoolean reads the boolean column value, which AddPiece sets to false
                // and the grid's check box may set to true.
                if (Convert.ToBoolean(dr["IsSelected"]) == true)
                {
                    // With several rows checked, only the last row's number is kept for reuse.
                    SaveNum = dr["NUM"].Convert<int>();
                    Selects.Add(dr);
                }
            }

            foreach (var row in Selects)
            {
                DataPiece.Rows.Remove(row);
            }

            // Totals are recalculated after removal. With no rows left, TotalWeghing becomes 0.
            SavePiece();

            // The piece inputs are reset, so a PieceNum that pointed at a removed row is not used
            // for a later edit.
            Weighing = 0;
            ScaleWeightText = "";
            Length = 0;
            Width = 0;
            Height = 0;
            PieceNum = 0;
        }

        /// <summary>
        /// Sums the scale weight of all pieces into TotalWeghing. Lifted nullable addition means
        /// one null weighing makes the total null. Example: 1.5 + null = null.
        /// </summary>
        public void SavePiece()
        {
            // Starting at 0 means an empty table gives 0, not null. Example: weighings of 1.5 and
            // 2.25 give 3.75.
            TotalWeghing = 0;
            if (DataPiece.Rows.Count > 0)
            {
                foreach (DataRow dr in DataPiece.Rows)
                {
                    var oper = TotalWeghing + dr["Weighing"].Convert<decimal?>();
                    TotalWeghing = oper;
                }
            }
        }

        /// <summary>
        /// Resets the form after a save or a blocked scan. Data and DataTable become null, so
        /// Confirm and AddPiece need a new scan before use.
        /// </summary>
        public void ClearData()
        {
            // With Data null, AddPiece throws at its first check and its catch swallows the error,
            // until a new scan fills Data again.
            Data = null;
            DataTable = null;
            // An empty SaveWaybillNumber makes the next Query take the first-load path without a
            // prompt.
            SaveWaybillNumber = "";
            WaybillNumber = "";
            BaseFee = 0;
            FuelFee = 0;
            CustomsFee = 0;
            ShipFee = 0;
            PickFee = 0;
            PackFee = 0;
            CheckFee = 0;
            InsuranceFee = 0;
            RemoteFee = 0;
            OtherFee = 0;
            TariffFee = 0;
            NonStandardFee = 0;
            OperateMemo = "";
            ExpressModeCode = "";
            Discount = 0;
            TotalFee = 0;

            // DataPiece is cleared in place rather than replaced, so the grid bound to it keeps
            // the same table.
            DataPiece.Clear();
            PieceNum = 0;
            Weighing = 0;
            ScaleWeightText = "";
            Length = 0;
            Width = 0;
            Height = 0;
            // The volumetric fields become null here, unlike Query's reset values. Confirm would
            // fail at VolumetricRatio.Value, but Data is null too, so Confirm returns before
            // reaching it.
            VolumetricMethod = null;
            VolumetricRatio = null;
            VolumetricType = null;
            TotalVolumetricWeight = 0;
            // TotalWeghing becomes null, and SavePiece sets it back to a number on the next piece.
            TotalWeghing = null;
            TotalWeight = null;
            TotalVolume = 0;

            CargoType = null;
            // Client, destination and cargo type are cleared as well, so the fields that AddPiece
            // requires must come again from the next scan.
            ClientId = null;
            ClientName = "";
            Des = "";
        }

        /// <summary>
        /// Clears only the current piece inputs. Weighed rows and order data are kept.
        /// </summary>
        public void Empty()
        {
            // Resetting PieceNum to 0 also leaves edit mode, so the next AddPiece appends a piece.
            PieceNum = 0;
            Weighing = 0;
            ScaleWeightText = "";
            Length = 0;
            Width = 0;
            Height = 0;
        }

        public void Setting()
        {
            // The settings dialog is modal, and only an accepted dialog refreshes the binding.
            var wnd = new Primary.Views.OM.OrderInputPreSettingWindow();
            var dialogResult = wnd.ShowDialog();
            if (dialogResult == true)
            {
                // The setting is read from stored settings on each access, so the binding is
                // refreshed by name after the dialog saves.
                RaisePropertyChanged("IsElectronicBalanceWeight");
            }
        }

        public void WeightInput()
        {
            // SettingValue is read fresh here, so turning weight reading off in the settings
            // dialog takes effect on the next input.
            if (SettingValue.IsReadWeight)
            {
                // Weight is spoken only when it is positive and the setting is on.
                if (Weighing != 0 && Weighing > 0)
                {
                    // A null Weighing fails both comparisons, so text that does not parse is not
                    // spoken. decimal.ToString formats with the current culture.
                    Speech.SpeakAsync(Weighing.ToString());
                }
            }
        }

        /// <summary>
        /// Prints the label for the selected saved row, or for the current waybill when no row is
        /// selected. The server returns the PDF as base64, which is written under DownloadTemplate
        /// and opened.
        /// </summary>
        private void Print()
        {
            try
            {
                // The number comes from the selected saved row when there is one. Confirm clears
                // Row before auto-printing, so the number just saved is used.
                string waybillnum = string.Empty;
                if (Row != null)
                {
                    waybillnum = Row["WAYBILLNUMBER"].ToString();
                }
                else
                {
                    waybillnum = WaybillNumber;
                }

                // Whitespace-only numbers are rejected in the same way as empty ones.
                if (string.IsNullOrWhiteSpace(waybillnum))
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }

                var param = new Dictionary<string, object>();
                // The print dialog is set to order mode, with the paper size, order and template
                // choices visible, before ShowDialog opens it.
                var window = new PrintWindow();
                (window.DataContext as PrintViewModel).PaperSizeVisi = "Visible";
                (window.DataContext as PrintViewModel).OrderVisi = "Visible";
                (window.DataContext as PrintViewModel).PrintTempleteVisi = "Visible";
                (window.DataContext as PrintViewModel).Type = "ORDER";
                bool? dialogResult = window.ShowDialog();
                if (dialogResult == true)
                {
                    // The chosen paper size, order source and label name are read only after the
                    // dialog is accepted. Cancel prints nothing.
                    string PaperSize = (window.DataContext as PrintViewModel).PaperSize;
                    string Source = (window.DataContext as PrintViewModel).OrderSource;
                    string LableName = (window.DataContext as PrintViewModel).LableName;
                    // The request asks for a PDF for this waybill with the chosen size, source and
                    // label name.
                    param.Add("waybillNum", waybillnum);
                    param.Add("size", PaperSize);
                    param.Add("type", "PDF");
                    param.Add("source", Source);
                    param.Add("labelName", LableName);
                    string requestParam = JsonConvert.SerializeObject(param);

                    // Null data or a non-success status shows the print failure message together
                    // with the server text.
                    var result = Core.Proxy.DataRequest.Post<string>("/label", requestParam);

                    if (result.Status == "success" && !string.IsNullOrEmpty(result.Data))
                    {
                        // CurrentDirectory is the process working directory, which can differ from
                        // the program's folder, so the file is written under whatever the working
                        // directory is.
                        string currentPath = System.Environment.CurrentDirectory;
                        //定义DownloadTemplate文件夹位置
                        string DownloadTemplatePath = currentPath + "\\DownloadTemplate";

                        // The timestamp down to seconds keeps repeat prints of the same waybill
                        // from overwriting each other. The name uses WaybillNumber even when a
                        // saved row was chosen.
                        string pdfname = DownloadTemplatePath + "\\面单-" + WaybillNumber + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";

                        // Spaces are turned back into '+' because form-style encoding can deliver
                        // the base64 '+' as a space, and Convert.FromBase64String would then
                        // reject the string.
                        result.Data = result.Data.Replace(' ', '+');
                        // FromBase64String throws FormatException on text that is still not valid
                        // base64, and the outer catch shows that message.
                        var stream = new MemoryStream(Convert.FromBase64String(result.Data));

                        var bytes = stream.ToArray();
                        try
                        {
                            // CreateDirectory is only called when the folder does not exist yet.
                            bool isexit = Directory.Exists(DownloadTemplatePath);
                            if (!isexit)
                            {
                                Directory.CreateDirectory(DownloadTemplatePath);
                            }

                            // File.Create makes an empty file and closes it. FileMode.Create then
                            // opens it again and truncates it, so the written bytes are the whole
                            // content.
                            FileStream fs1 = File.Create(pdfname);
                            fs1.Close();
                            using (FileStream fs = new FileStream(pdfname, FileMode.Create, FileAccess.Write))
                            {
                                fs.Write(bytes, 0, bytes.Length);
                                //清空缓冲区、关闭流
                                fs.Flush();
                                fs.Close();
                            }
                            // Opens the file with the shell's default PDF handler.
                            System.Diagnostics.Process.Start(pdfname);
                        }
                        catch (Exception ex)
                        {
                            // A failure to write or open the file is shown, and the method ends.
                            MessageBox.Show(ex.Message);
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.PrintFail") + result.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Sends the ID of each checked cargo grid row to the delete endpoint, then runs Query.
        /// bool.Parse throws on a null IsSelected, and the outer catch reports it.
        /// </summary>
        public void Delete()
        {
            try
            {
                // IDs come from the cargo grid, not from the saved list or the piece table.
                List<string> selcet = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();
                if (selcet.Count > 0)
                {
                    MessageBoxResult MessageBox = System.Windows.MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.CustomerData"),
                        Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (MessageBox == MessageBoxResult.OK)
                    {
                        var list = new List<object>();
                        foreach (var row in selcet)
                        {
                            var dic = new Dictionary<string, long>();
                            // Each id is sent as an object with a single numeric "id". Example:
                            // ids "12" and "15" serialise to [{"id":12},{"id":15}].
                            dic.Add("id", long.Parse(row.ToString()));
                            list.Add(dic);
                        }
                        try
                        {
                            string param = JsonConvert.SerializeObject(list);

                            // The list is posted to "/client/delete". Only a success status leads
                            // to the toast and a Query.
                            var result = Core.Proxy.DataRequest.Post<int?>("/client/delete", param);
                            if (result.Status == "success")
                            {
                                Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                // Query reloads only when WaybillNumber differs from
                                // SaveWaybillNumber, as for any scan.
                                Query();
                            }
                            else
                            {
                                System.Windows.MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + result.Message);
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show(ex.Message);
                            return;
                        }
                    }
                }
                else
                {
                    // With no checked rows, a prompt is shown and nothing is sent.
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        #region [ Properties ]

        /// <summary>
        /// Every command is assigned once in the constructor, and the private setters keep the view
        /// from replacing them.
        /// </summary>
        public DelegateCommand ScanCommand { get; private set; }

        public DelegateCommand<string> SelectServiceTypeCommand { get; private set; }
        public DelegateCommand SelectLineCommand { get; private set; }

        public DelegateCommand SelectDesCommand { get; private set; }


        public DelegateCommand ClientCommand { get; private set; }

        public DelegateCommand ClearClientNameCommand { get; private set; }


        public DelegateCommand DeleteCommand { get; private set; }

        public DelegateCommand RefreshCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand ConfirmCommand { get; private set; }

        public DelegateCommand DetailCommand { get; private set; }

        public DelegateCommand AddPieceCommand { get; private set; }
        public DelegateCommand DeletePieceCommand { get; private set; }

        public DelegateCommand ClearCommand { get; private set; }
        public DelegateCommand EmptyCommand { get; private set; }

        public DelegateCommand SettingCommand { get; private set; }

        public DelegateCommand WeightInputCommand { get; private set; }

        public DelegateCommand PrintCommand { get; private set; }

        public DelegateCommand AddLineCommand { get; private set; }
        public DelegateCommand DeleteLineCommand { get; private set; }

        public DelegateCommand ExportCommand { get; private set; }


        /// <summary>
        /// Line is the filter text for SelectLine. Setting it only raises a notification; filtering
        /// happens when SelectLineCommand runs.
        /// </summary>
        public string Line
        {
            get
            {
                return _line;
            }
            set
            {
                _line = value;
                this.RaisePropertyChanged("Line");
            }
        }
        public string _line;

        /// <summary>
        /// SaveServiceType holds the full list, and filtering never writes to it.
        /// </summary>
        public List<ServiceType> SaveServiceType
        {
            get
            {
                return _saveServiceType;
            }
            set
            {
                _saveServiceType = value;
                this.RaisePropertyChanged("SaveServiceType");
            }
        }
        /// <summary>
        /// Assigning a new list raises the change notification, and that is how filtered results
        /// reach the view.
        /// </summary>
        public List<ServiceType> DataServiceType
        {
            get
            {
                return _dataServiceType;
            }
            set
            {
                _dataServiceType = value;
                this.RaisePropertyChanged("DataServiceType");
            }
        }
        private List<ServiceType> _dataServiceType;
        private List<ServiceType> _saveServiceType;
        public List<ExpressModel> SaveLine
        {
            get
            {
                return _saveLine;
            }
            set
            {
                _saveLine = value;
                this.RaisePropertyChanged("SaveLine");
            }
        }
        public List<ExpressModel> DataLine
        {
            get
            {
                return _dataLine;
            }
            set
            {
                _dataLine = value;
                this.RaisePropertyChanged("DataLine");
            }
        }
        private List<ExpressModel> _dataLine;
        private List<ExpressModel> _saveLine;
        private string _visi;

        /// <summary>
        /// Visi is "Collapsed" when the scan found a pre-order and "Visible" when it did not.
        /// </summary>
        public string Visi
        {
            get
            {
                return _visi;
            }
            set
            {
                _visi = value;
                this.RaisePropertyChanged("Visi");
            }
        }
        private bool _isWaybillnumberFocus;

        /// <summary>
        /// The setter raises a notification on every assignment, even when the value is already
        /// true, so each save signals the view again.
        /// </summary>
        public bool IsWaybillnumberFocus
        {
            get
            {
                return _isWaybillnumberFocus;
            }
            set
            {
                _isWaybillnumberFocus = value;
                this.RaisePropertyChanged("IsWaybillnumberFocus");
            }
        }

        private int? _saveNum;

        /// <summary>
        /// SaveNum holds the number of the last deleted piece until one new piece reuses it.
        /// AddPiece clears it after adding any new piece.
        /// </summary>
        public int? SaveNum
        {
            get
            {
                return _saveNum;
            }

            set
            {
                _saveNum = value;
                this.RaisePropertyChanged("SaveNum");
            }
        }

        private string _message;

        /// <summary>
        /// Message is the status text. AddPiece also speaks it for its piece-count and weight
        /// checks.
        /// </summary>
        public string Message
        {
            get
            {
                return _message;
            }

            set
            {
                _message = value;
                this.RaisePropertyChanged("Message");
            }
        }



        private string _visibility;
        public string Visibility
        {
            get
            {
                return _visibility;
            }
            set
            {
                _visibility = value;
                this.RaisePropertyChanged("Visibility");
            }
        }


        /// <summary>
        /// Volumetric is the int copy of the pre-order's volumetric type, which Confirm sends as
        /// volumetricWeightType.
        /// </summary>
        private int?  _volumetric;

        public int? Volumetric
        {
            get
            {
                return _volumetric;
            }

            set
            {
                _volumetric = value;
                this.RaisePropertyChanged("Volumetric");
            }
        }


        private int? _cargoType;

        /// <summary>
        /// CargoType is loaded from the pre-order and must be non-null before AddPiece accepts a
        /// piece. Confirm sends it as cargoType.
        /// </summary>
        public int? CargoType
        {
            get
            {
                return _cargoType;
            }

            set
            {
                _cargoType = value;
                this.RaisePropertyChanged("CargoType");
            }
        }


        private string _des;

        /// <summary>
        /// Des is both the destination that Confirm sends and the filter text that SelectDes reads.
        /// </summary>
        public string Des
        {
            get
            {
                return _des;
            }

            set
            {
                _des = value;
                this.RaisePropertyChanged("Des");
            }
        }
        /// <summary>
        /// SaveDes is the full destination list, and DesList is the filtered list shown in the
        /// drop-down.
        /// </summary>
        public List<Destination> SaveDes
        {
            get
            {
                return _saveDes;
            }
            set
            {
                _saveDes = value;
                this.RaisePropertyChanged("SaveDes");
            }
        }
        public List<Destination> DesList
        {
            get
            {
                return _desList;
            }
            set
            {
                _desList = value;
                this.RaisePropertyChanged("DesList");
            }
        }
        private List<Destination> _saveDes;
        private List<Destination> _desList;
        private bool _isDropDownOpen;

        /// <summary>
        /// SelectDes sets this to true for any non-empty destination text.
        /// </summary>
        public bool IsDropDownOpen
        {
            get
            {
                return _isDropDownOpen;
            }
            set
            {
                _isDropDownOpen = value;
                this.RaisePropertyChanged("IsDropDownOpen");
            }
        }


        private int? _clientId;

        /// <summary>
        /// ClientId is set by the scan and by the client dialog, and cleared by ClearClientName and
        /// ClearData.
        /// </summary>
        public int? ClientId
        {
            get
            {
                return _clientId;
            }

            set
            {
                _clientId = value;
                this.RaisePropertyChanged("ClientId");
            }
        }


        private string _clientName;

        public string ClientName
        {
            get
            {
                return _clientName;
            }

            set
            {
                _clientName = value;
                this.RaisePropertyChanged("ClientName");
            }
        }

        #region 是否启用电子称

        /// <summary>
        /// Has no setter and no stored field. Setting raises its change notification after the
        /// settings dialog is accepted, so the binding reads the new value.
        /// </summary>
        public bool IsElectronicBalanceWeight { get { return SettingValue.IsElectronicBalanceWeight; } }

        #endregion

        /// <summary>
        /// Deserialised again on every read, so changes saved by the settings window apply at once.
        /// </summary>
        private OrderInputPreSettingModel SettingValue
        {
            get
            {
                return Core.Proxy.SerializeUtils.Get<OrderInputPreSettingModel>();
            }
        }

        private int? counter;


        /// <summary>
        /// SaveWaybillNumber is a plain auto-property, so changing it raises no notification and a
        /// binding to it would not update.
        /// </summary>
        public string SaveWaybillNumber { get; set; }


        private string _operateMemo;

        /// <summary>
        /// OperateMemo is sent as operMemo and cleared after each save.
        /// </summary>
        public string OperateMemo
        {
            get
            {
                return _operateMemo;
            }

            set
            {
                _operateMemo = value;
                this.RaisePropertyChanged("OperateMemo");

            }
        }


        private string _serviceTypeName;

        public string ServiceTypeName
        {
            get
            {
                return _serviceTypeName;
            }

            set
            {
                _serviceTypeName = value;
                this.RaisePropertyChanged("ServiceTypeName");
            }
        }


        private string _expressName;

        public string ExpressName
        {
            get
            {
                return _expressName;
            }

            set
            {
                _expressName = value;
                this.RaisePropertyChanged("ExpressName");
            }
        }


        private string _expressModeCode;

        /// <summary>
        /// ExpressModeCode must be non-empty before AddPiece accepts a piece, and ClearData empties
        /// it.
        /// </summary>
        public string ExpressModeCode
        {
            get
            {
                return _expressModeCode;
            }

            set
            {
                _expressModeCode = value;
                this.RaisePropertyChanged("ExpressModeCode");
            }
        }


        private decimal? _volumetricMethod;

        /// <summary>
        /// VolumetricMethod holds the method value of the pre-order's express model, or 0 when
        /// there is none.
        /// </summary>
        public decimal? VolumetricMethod
        {
            get
            {
                return _volumetricMethod;
            }

            set
            {
                _volumetricMethod = value;
                this.RaisePropertyChanged("VolumetricMethod");
            }
        }


        private decimal? _volumetricRatio;

        /// <summary>
        /// VolumetricRatio holds the ratio times 100, rounded to a whole number. Confirm divides it
        /// by 100 and rounds to 2 places.
        /// </summary>
        public decimal? VolumetricRatio
        {
            get
            {
                return _volumetricRatio;
            }

            set
            {
                _volumetricRatio = value;
                this.RaisePropertyChanged("VolumetricRatio");
            }
        }


        private decimal? _volumetricType;

        /// <summary>
        /// VolumetricType is the decimal copy of VOLUMETRIC_TYPE, while Confirm sends Volumetric
        /// instead.
        /// </summary>
        public decimal? VolumetricType
        {
            get
            {
                return _volumetricType;
            }

            set
            {
                _volumetricType = value;
                this.RaisePropertyChanged("VolumetricType");
            }
        }


        private System.Data.DataTable _dataTable;

        /// <summary>
        /// DataTable is the cargo grid: the empty template from the constructor, the scanned
        /// pre-order's cargo, or null after ClearData.
        /// </summary>
        public System.Data.DataTable DataTable
        {
            get
            {
                return _dataTable;
            }

            set
            {
                _dataTable = value;
                this.RaisePropertyChanged("DataTable");
            }
        }

        private System.Data.DataTable _dataSuccess;

        /// <summary>
        /// DataSuccess grows for the whole session, and ClearData does not touch it.
        /// </summary>
        public System.Data.DataTable DataSuccess
        {
            get
            {
                return _dataSuccess;
            }

            set
            {
                _dataSuccess = value;
                this.RaisePropertyChanged("DataSuccess");
            }
        }


        private System.Data.DataTable _dataPiece;

        /// <summary>
        /// After the constructor, DataPiece is only cleared in place and never reassigned in this
        /// class.
        /// </summary>
        public System.Data.DataTable DataPiece
        {
            get
            {
                return _dataPiece;
            }

            set
            {
                _dataPiece = value;
                this.RaisePropertyChanged("DataPiece");
            }
        }


        private System.Data.DataRowView _row;

        /// <summary>
        /// Row is the selected row of the saved list. Detail and Print read it, and Confirm clears
        /// it before auto-printing.
        /// </summary>
        public System.Data.DataRowView Row
        {
            get
            {
                return _row;
            }

            set
            {
                _row = value;
                this.RaisePropertyChanged("Row");
            }
        }


        private bool? _IsSelectAll;

        public bool? IsSelectAll
        {
            get
            {
                return _IsSelectAll;
            }

            set
            {
                _IsSelectAll = value;
                // A null value, which is the indeterminate check state, leaves each row's
                // selection unchanged.
                if (_IsSelectAll.HasValue && DataTable != null)
                {
                    // Select-all writes into the cargo grid's IsSelected column only, not into
                    // DataPiece or DataSuccess.
                    foreach (System.Data.DataRow dr in DataTable.Rows)
                    {
                        dr["IsSelected"] = value;
                    }
                }
                this.RaisePropertyChanged("IsSelectAll");
            }
        }



        private Dictionary<string, object> _data;

        /// <summary>
        /// Data maps the upper-case column names of the loaded pre-order to their values. It is
        /// empty before the first scan and null after ClearData.
        /// </summary>
        public Dictionary<string, object> Data
        {
            get
            {
                return _data;
            }

            set
            {
                _data = value;
                this.RaisePropertyChanged("Data");
            }
        }


        private string _waybillNumber;

        /// <summary>
        /// WaybillNumber is the editable scan field. ScanWaybillNumber may replace it with the
        /// rule's result, and ClearData empties it.
        /// </summary>
        public string WaybillNumber
        {
            get
            {
                return _waybillNumber;
            }

            set
            {
                _waybillNumber = value;
                this.RaisePropertyChanged("WaybillNumber");
            }
        }


        private int? _id;

        /// <summary>
        /// Id is the pre-order id, or null when no pre-order matched, and the cargo query is keyed
        /// on it.
        /// </summary>
        public int? Id
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
                this.RaisePropertyChanged("Id");
            }
        }


        private int? _volumetricValidated;

        /// <summary>
        /// VolumetricValidated is filled from the ratio column as an int.
        /// </summary>
        public int? VolumetricValidated
        {
            get
            {
                return _volumetricValidated;
            }

            set
            {
                _volumetricValidated = value;
                this.RaisePropertyChanged("VolumetricValidated");
            }
        }


        private decimal? _volumetricWeight;

        public decimal? VolumetricWeight
        {
            get
            {
                return _volumetricWeight;
            }

            set
            {
                _volumetricWeight = value;
                this.RaisePropertyChanged("VolumetricWeight");
            }
        }


        private decimal? _weight;

        public decimal? Weight
        {
            get
            {
                return _weight;
            }

            set
            {
                _weight = value;
                this.RaisePropertyChanged("Weight");
            }
        }


        private int? _pieceNum;

        /// <summary>
        /// A PieceNum of 0 or null means a new piece is appended. Any other value names the piece
        /// to overwrite.
        /// </summary>
        public int? PieceNum
        {
            get
            {
                return _pieceNum;
            }

            set
            {
                _pieceNum = value;
                this.RaisePropertyChanged("PieceNum");
            }
        }


        private decimal? _weighing;

        /// <summary>
        /// Weighing is the current scale weight, and AddPiece rejects both 0 and null.
        /// </summary>
        public decimal? Weighing
        {
            get
            {
                return _weighing;
            }

            set
            {
                _weighing = value;
                this.RaisePropertyChanged("Weighing");
            }
        }

        private string _scaleWeightText;

        /// <summary>
        /// In this class, setting this text is the only path that turns typed or scanned text into
        /// Weighing.
        /// </summary>
        public string ScaleWeightText
        {
            get
            {
                return _scaleWeightText;
            }

            set
            {
                _scaleWeightText = value;
                this.RaisePropertyChanged("ScaleWeightText");

                // Typing or scanning into the text field drives Weighing. Text that cannot be
                // parsed, including "", sets Weighing to null rather than 0.
                decimal bb = 0;
                // Example: "2.5" sets Weighing to 2.5 and "abc" sets it to null. TryParse uses the
                // current culture.
                if (decimal.TryParse(_scaleWeightText, out bb))
                {
                    Weighing = bb;
                }
                else
                {
                    Weighing = null;
                }
            }
        }


        private decimal? _length;

        /// <summary>
        /// Length, Width and Height are the current piece's dimensions. AddPiece stores null ones
        /// as 0 and resets all three to 0 afterwards.
        /// </summary>
        public decimal? Length
        {
            get
            {
                return _length;
            }

            set
            {
                _length = value;
                this.RaisePropertyChanged("Length");
            }
        }


        private decimal? _width;

        public decimal? Width
        {
            get
            {
                return _width;
            }

            set
            {
                _width = value;
                this.RaisePropertyChanged("Width");
            }
        }


        private decimal? _height;

        public decimal? Height
        {
            get
            {
                return _height;
            }

            set
            {
                _height = value;
                this.RaisePropertyChanged("Height");
            }
        }


        private decimal? _volume;

        public decimal? Volume
        {
            get
            {
                return _volume;
            }

            set
            {
                _volume = value;
                this.RaisePropertyChanged("Volume");
            }
        }


        private decimal? _totalLength;

        public decimal? TotalLength
        {
            get
            {
                return _totalLength;
            }

            set
            {
                _totalLength = value;
                this.RaisePropertyChanged("TotalLength");
            }
        }


        private decimal? _totalWidth;

        public decimal? TotalWidth
        {
            get
            {
                return _totalWidth;
            }

            set
            {
                _totalWidth = value;
                this.RaisePropertyChanged("TotalWidth");
            }
        }


        private decimal? _totalHeight;

        public decimal? TotalHeight
        {
            get
            {
                return _totalHeight;
            }

            set
            {
                _totalHeight = value;
                this.RaisePropertyChanged("TotalHeight");
            }
        }


        private decimal? _totalVolume;

        public decimal? TotalVolume
        {
            get
            {
                return _totalVolume;
            }

            set
            {
                _totalVolume = value;
                this.RaisePropertyChanged("TotalVolume");
            }
        }

        private decimal? _totalWeghing;

        /// <summary>
        /// TotalWeghing is the sum of the piece weighings from SavePiece, and Confirm sends it as
        /// scaleWeight.
        /// </summary>
        public decimal? TotalWeghing
        {
            get
            {
                return _totalWeghing;
            }

            set
            {
                _totalWeghing = value;
                this.RaisePropertyChanged("TotalWeghing");
            }
        }

        private decimal? _totalVolumetricWeight;

        public decimal? TotalVolumetricWeight
        {
            get
            {
                return _totalVolumetricWeight;
            }

            set
            {
                _totalVolumetricWeight = value;
                this.RaisePropertyChanged("TotalVolumetricWeight");
            }
        }


        private decimal? _totalWeight;

        /// <summary>
        /// TotalWeight is sent as weight. In this class it is only reset, to 0 for a new waybill
        /// and to null by ClearData.
        /// </summary>
        public decimal? TotalWeight
        {
            get
            {
                return _totalWeight;
            }

            set
            {
                _totalWeight = value;
                this.RaisePropertyChanged("TotalWeight");
            }
        }


        private decimal? _baseFee;

        /// <summary>
        /// BaseFee is sent as baseFee and reset to 0 by ClearData. The pre-order scan does not load
        /// it.
        /// </summary>
        public decimal? BaseFee
        {
            get
            {
                return _baseFee;
            }

            set
            {
                _baseFee = value;
                this.RaisePropertyChanged("BaseFee");
            }
        }

        private decimal? _oldBaseFee;

        public decimal? OldBaseFee
        {
            get
            {
                return _oldBaseFee;
            }

            set
            {
                _oldBaseFee = value;
                this.RaisePropertyChanged("OldBaseFee");
            }
        }


        private decimal? _fuelFee;

        public decimal? FuelFee
        {
            get
            {
                return _fuelFee;
            }

            set
            {
                _fuelFee = value;
                this.RaisePropertyChanged("FuelFee");
            }
        }

        private decimal? _oldFuelFee;

        public decimal? OldFuelFee
        {
            get
            {
                return _oldFuelFee;
            }

            set
            {
                _oldFuelFee = value;
                this.RaisePropertyChanged("OldFuelFee");
            }
        }


        private decimal? _customsFee;

        public decimal? CustomsFee
        {
            get
            {
                return _customsFee;
            }

            set
            {
                _customsFee = value;
                this.RaisePropertyChanged("CustomsFee");
            }
        }

        private decimal? _oldCustomsFee;

        public decimal? OldCustomsFee
        {
            get
            {
                return _oldCustomsFee;
            }

            set
            {
                _oldCustomsFee = value;
                this.RaisePropertyChanged("OldCustomsFee");
            }
        }


        private decimal? _pickFee;

        public decimal? PickFee
        {
            get
            {
                return _pickFee;
            }

            set
            {
                _pickFee = value;
                this.RaisePropertyChanged("PickFee");
            }
        }

        private decimal? _oldPickFeee;

        public decimal? OldPickFee
        {
            get
            {
                return _oldPickFeee;
            }

            set
            {
                _oldPickFeee = value;
                this.RaisePropertyChanged("OldPickFee");
            }
        }


        private decimal? _shipFee;

        public decimal? ShipFee
        {
            get
            {
                return _shipFee;
            }

            set
            {
                _shipFee = value;
                this.RaisePropertyChanged("ShipFee");
            }
        }

        private decimal? _oldShipFee;

        public decimal? OldShipFee
        {
            get
            {
                return _oldShipFee;
            }

            set
            {
                _oldShipFee = value;
                this.RaisePropertyChanged("OldShipFee");
            }
        }


        private decimal? _tariffFee;

        public decimal? TariffFee
        {
            get
            {
                return _tariffFee;
            }

            set
            {
                _tariffFee = value;
                this.RaisePropertyChanged("TariffFee");
            }
        }

        private decimal? _oldTariffFee;

        public decimal? OldTariffFee
        {
            get
            {
                return _oldTariffFee;
            }

            set
            {
                _oldTariffFee = value;
                this.RaisePropertyChanged("OldTariffFee");
            }
        }


        private decimal? _nonStandardFee;

        public decimal? NonStandardFee
        {
            get
            {
                return _nonStandardFee;
            }

            set
            {
                _nonStandardFee = value;
                this.RaisePropertyChanged("NonStandardFee");
            }
        }

        private decimal? _oldNonStandardFee;

        public decimal? OldNonStandardFee
        {
            get
            {
                return _oldNonStandardFee;
            }

            set
            {
                _oldNonStandardFee = value;
                this.RaisePropertyChanged("OldNonStandardFee");
            }
        }


        private decimal? _packFee;

        public decimal? PackFee
        {
            get
            {
                return _packFee;
            }

            set
            {
                _packFee = value;
                this.RaisePropertyChanged("PackFee");
            }
        }

        private decimal? _oldPackFee;

        public decimal? OldPackFee
        {
            get
            {
                return _oldPackFee;
            }

            set
            {
                _oldPackFee = value;
                this.RaisePropertyChanged("OldPackFee");
            }
        }


        private decimal? _checkFee;

        public decimal? CheckFee
        {
            get
            {
                return _checkFee;
            }

            set
            {
                _checkFee = value;
                this.RaisePropertyChanged("CheckFee");
            }
        }

        private decimal? _oldCheckFee;

        public decimal? OldCheckFee
        {
            get
            {
                return _oldCheckFee;
            }

            set
            {
                _oldCheckFee = value;
                this.RaisePropertyChanged("OldCheckFee");
            }
        }


        private decimal? _remoteFee;

        public decimal? RemoteFee
        {
            get
            {
                return _remoteFee;
            }

            set
            {
                _remoteFee = value;
                this.RaisePropertyChanged("RemoteFee");
            }
        }

        private decimal? _oldRemoteFee;

        public decimal? OldRemoteFee
        {
            get
            {
                return _oldRemoteFee;
            }

            set
            {
                _oldRemoteFee = value;
                this.RaisePropertyChanged("OldRemoteFee");
            }
        }


        private decimal? _otherFee;

        public decimal? OtherFee
        {
            get
            {
                return _otherFee;
            }

            set
            {
                _otherFee = value;
                this.RaisePropertyChanged("OtherFee");
            }
        }

        private decimal? _oldOtherFee;

        public decimal? OldOtherFee
        {
            get
            {
                return _oldOtherFee;
            }

            set
            {
                _oldOtherFee = value;
                this.RaisePropertyChanged("OldOtherFee");
            }
        }


        private decimal? _insuranceFee;

        /// <summary>
        /// InsuranceFee is the only fee that ScanWaybillNumber loads, from the pre-order's
        /// INSURANCE_FEE column.
        /// </summary>
        public decimal? InsuranceFee
        {
            get
            {
                return _insuranceFee;
            }

            set
            {
                _insuranceFee = value;
                this.RaisePropertyChanged("InsuranceFee");
            }
        }

        private decimal? _oldInsuranceFee;

        public decimal? OldInsuranceFee
        {
            get
            {
                return _oldInsuranceFee;
            }

            set
            {
                _oldInsuranceFee = value;
                this.RaisePropertyChanged("OldInsuranceFee");
            }
        }


        private decimal? _discount;

        /// <summary>
        /// Discount comes from the price list joined through the express model. ClearData resets it
        /// to 0, so after a save, a database null discount on the next waybill leaves it at 0.
        /// </summary>
        public decimal? Discount
        {
            get
            {
                return _discount;
            }

            set
            {
                _discount = value;
                this.RaisePropertyChanged("Discount");
            }
        }

        private decimal? _oldDiscount;

        public decimal? OldDiscount
        {
            get
            {
                return _oldDiscount;
            }

            set
            {
                _oldDiscount = value;
                this.RaisePropertyChanged("OldDiscount");
            }
        }


        private decimal? _totalFee;

        /// <summary>
        /// TotalFee is sent as totalAmount and reset to 0 after each save.
        /// </summary>
        public decimal? TotalFee
        {
            get
            {
                return _totalFee;
            }

            set
            {
                _totalFee = value;
                this.RaisePropertyChanged("TotalFee");
            }
        }

        private decimal? _oldTotalFee;

        public decimal? OldTotalFee
        {
            get
            {
                return _oldTotalFee;
            }

            set
            {
                _oldTotalFee = value;
                this.RaisePropertyChanged("OldTotalFee");
            }
        }

        private NLog.Logger _logger;

        #endregion
    }
}
