/*
 * Shows and edits the fee lines of one order. Query needs OrderId set first: it loads the order
 * header into Dic and the display properties, sets button visibility from permissions, and reloads
 * Data with the order's T_ORDER_FEE rows plus selection and published-fee columns. AddLine and
 * DeleteLine edit Data and then call ComputingCosts to refresh Amount from the AMOUNT column. Save
 * takes the order id from Dic, so it depends on an earlier Query, and posts every line that has a
 * fee type and is not paid. CalculatedBillingFee and WriteOff call the server and then run Query
 * again, which replaces Data and drops unsaved edits.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace Primary.ViewModels.Finance
{
    class OrderFeeInfoViewModel : Microsoft.Practices.Prism.ViewModel.NotificationObject
    {
        public DelegateCommand CalculatedBillingFeeCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand AddLineCommand { get; private set; }
        public DelegateCommand DeleteLineCommand { get; private set; }
        public DelegateCommand ImportCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }


        /// <summary>
        /// VisibilityModel string for the reset-charged button, set only in Query from the ResetFee
        /// permission.
        /// </summary>
        private string _isHiddenResetChargedCommand;

        public string IsHiddenResetChargedCommand
        {
            get
            {
                return _isHiddenResetChargedCommand;
            }
            set
            {
                _isHiddenResetChargedCommand = value;
                this.RaisePropertyChanged("IsHiddenResetChargedCommand");
            }
        }

        private DataTable _data;

        public DataTable Data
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

        /// <summary>
        /// Single-row result of Query's header SQL, keyed by upper-case column name; Save reads the
        /// order id from its "ID" entry.
        /// </summary>
        private Dictionary<string, object> _dic;

        public Dictionary<string, object> Dic
        {
            get
            {
                return _dic;
            }
            set
            {
                _dic = value;
                this.RaisePropertyChanged("Dic");
            }
        }

        private string _wayBillNumber;

        public string WayBillNumber
        {
            get
            {
                return _wayBillNumber;
            }
            set
            {
                _wayBillNumber = value;
                this.RaisePropertyChanged("WayBillNumber");
            }
        }

        /// <summary>
        /// Shown total: first TOTAL_AMOUNT from the header query, then replaced by ComputingCosts
        /// after each line change.
        /// </summary>
        private decimal? _amount;

        public decimal? Amount
        {
            get
            {
                return _amount;
            }
            set
            {
                _amount = value;
                this.RaisePropertyChanged("Amount");
            }
        }

        private string _waybillNum;

        public string WaybillNum
        {
            get
            {
                return _waybillNum;
            }
            set
            {
                _waybillNum = value;
                this.RaisePropertyChanged("WaybillNum");
            }
        }

        private string _transportNumber;

        public string TransportNumber
        {
            get
            {
                return _transportNumber;
            }
            set
            {
                _transportNumber = value;
                this.RaisePropertyChanged("TransportNumber");
            }
        }

        private int? _orderId;

        public int? OrderId
        {
            get
            {
                return _orderId;
            }
            set
            {
                _orderId = value;
                this.RaisePropertyChanged("OrderId");
            }
        }

        /// <summary>
        /// Copied from the order's IS_PUBLISH column, with 0 when that is null; 1 marks a published
        /// order and switches Query to the published-fee permission rules.
        /// </summary>
        private int? _isPayMent;

        public int? IsPayMent
        {
            get
            {
                return _isPayMent;
            }
            set
            {
                _isPayMent = value;
                this.RaisePropertyChanged("IsPayMent");
            }
        }

        private string _isHiddenUpdateCommand;
        private string _isHiddenWriteOffCommand;

        public string IsHiddenUpdateCommand
        {
            get
            {
                return _isHiddenUpdateCommand;
            }
            set
            {
                _isHiddenUpdateCommand = value;
                this.RaisePropertyChanged("IsHiddenUpdateCommand");
            }
        }

        public string IsHiddenWriteOffCommand
        {
            get
            {
                return _isHiddenWriteOffCommand;
            }
            set
            {
                _isHiddenWriteOffCommand = value;
                this.RaisePropertyChanged("IsHiddenWriteOffCommand");
            }
        }

        private string _fbaNum;

        public string FbaNum
        {
            get
            {
                return _fbaNum;
            }
            set
            {
                _fbaNum = value;
                this.RaisePropertyChanged("FbaNum");
            }
        }

        private string _desCoutry;

        public string DesCoutry
        {
            get
            {
                return _desCoutry;
            }
            set
            {
                _desCoutry = value;
                this.RaisePropertyChanged("DesCoutry");
            }
        }

        private string _fbaDepot;

        public string FbaDepot
        {
            get
            {
                return _fbaDepot;
            }
            set
            {
                _fbaDepot = value;
                this.RaisePropertyChanged("FbaDepot");
            }
        }

        private string _itemDescription;

        public string ItemDescription
        {
            get
            {
                return _itemDescription;
            }
            set
            {
                _itemDescription = value;
                this.RaisePropertyChanged("ItemDescription");
            }
        }


        /// <summary>
        /// Data is null until Query runs, so AddLine, DeleteLine and Save need a Query first.
        /// </summary>
        public OrderFeeInfoViewModel()
        {
            CalculatedBillingFeeCommand = new DelegateCommand(this.CalculatedBillingFee);
            AddLineCommand = new DelegateCommand(this.AddLine);
            DeleteLineCommand = new DelegateCommand(this.DeleteLine);
            QueryCommand = new DelegateCommand(this.Query);
            SaveCommand = new DelegateCommand<Window>(this.Save);
            CloseCommand = new DelegateCommand<Window>(this.CloseWindown);
        
        }

        /// <summary>
        /// Asks the server to recompute this order's fee prices and, on success, reloads through
        /// Query. Example: OrderId 42 posts an empty body to "/fm/orderFee/UpdatePrice/42".
        /// </summary>
        public void CalculatedBillingFee()
        {
         
            try
            {
                Result<int?> result = DataRequest.Post<int?>("/fm/orderFee/UpdatePrice/"+OrderId, "");
                if (result.Status == "success")
                {
                    Query();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + result.Message);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Adds a blank fee line, then replaces Data with a copy so PropertyChanged("Data") is
        /// raised and the grid rebinds. The total is recomputed, though a blank AMOUNT adds
        /// nothing.
        /// </summary>
        public void AddLine()
        {
            DataRow dataRow = Data.NewRow();
            Data.Rows.Add(dataRow);
            Data = Data.DefaultView.ToTable();

            ComputingCosts();
        }

        /// <summary>
        /// Removes the selected lines, except those with IS_PAYMENT equal to 1, which remain even
        /// when checked; the total is then recomputed.
        /// </summary>
        public void DeleteLine()
        {
            // ToList materializes the selection before any row is removed, since removing rows
            // while the query still enumerates Data would throw.
            var rows = Data
                .AsEnumerable()
                .Where(i => (bool.Parse(i["IsSelected"].ToString())))
                .ToList();
            foreach (DataRow item in rows)
            {
                if (Converter.Convert<int?>(item["IS_PAYMENT"]) != 1)
                {
                    Data.Rows.Remove(item);
                }
            }
            ComputingCosts();
        }

        /// <summary>
        /// Sums AMOUNT over the rows where it converts to a decimal and skips the rest. Example:
        /// 10, blank and 5.5 give Amount 15.5.
        /// </summary>
        public void ComputingCosts()
        {
            Amount = Data
            .AsEnumerable()
            .Where(i => Converter.Convert<decimal?>(i["AMOUNT"]).HasValue)
            .Select(i => Converter.Convert<decimal?>(i["AMOUNT"]))
            .Sum();
        }
        public void Query()
        {
            // Exits with nothing loaded when OrderId's string form is null or empty.
            if (string.IsNullOrEmpty(Converter.Convert<string>(OrderId)))
            {
                return;
            }
            // Both buttons start collapsed on each call, so visibility reflects only the current
            // checks and not those of a previous Query.
            IsHiddenUpdateCommand = VisibilityModel.COLLAPSED;
            IsHiddenResetChargedCommand = VisibilityModel.COLLAPSED;
            if (Core.Proxy.UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.UpdateFee")))
            {
                IsHiddenUpdateCommand = VisibilityModel.VISIBLE;
            }
            if (Core.Proxy.UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.ResetFee")))
            {
                IsHiddenResetChargedCommand = VisibilityModel.VISIBLE;
            }
            // Header query for one order. NVL makes TOTAL_AMOUNT 0 when null, DES is the country
            // name joined on the order's des code, and goods_names lists the distinct cargo names
            // across the order's packing lists, comma-joined in name order; e.g. cargo "B", "A",
            // "A" gives "A,B".
            string sql = $@"
                    SELECT      O.ID,
                        O.IS_PUBLISH,
                        O.WAYBILL_NUM,
                        O.TRACKING_NUM,
                        O.FBA_NUM,
                           o.actual_Weight,
                         cc.cname as DES,
                        O.FBA_WAREHOUSING_CODE,
                        NVL(O.TOTAL_AMOUNT, 0) AS TOTAL_AMOUNT,
                        (select listagg(cc.name, ',') within group(order by cc.name) as name from (
                        select  distinct c.name  from T_CARGO c left join T_PACKING_LIST p on p.id = c.PACKING_LIST_ID where p.ORDER_ID ={OrderId}
                                    ) cc) as goods_names
                        FROM T_ORDER O  left join T_COUNTRY cc on cc.CODE = o.des
                           where o.id='{OrderId}'";
            // Dic is read by key below and again in Save; its keys are the upper-case column names
            // and aliases of the query.
            Dic = DataRequest.QueryDictionary(sql, true);
            // A null total becomes 0 before conversion, so Amount starts at 0 rather than null.
            Amount = Converter.Convert<decimal?>(Dic["TOTAL_AMOUNT"] == null ? "0" : Dic["TOTAL_AMOUNT"]);
            WaybillNum = Converter.Convert<string>(Dic["WAYBILL_NUM"]);
            FbaNum = Converter.Convert<string>(Dic["FBA_NUM"]);
            DesCoutry = Converter.Convert<string>(Dic["DES"]);
            FbaDepot = Converter.Convert<string>(Dic["FBA_WAREHOUSING_CODE"]);
            ItemDescription = Converter.Convert<string>(Dic["GOODS_NAMES"]);
            IsPayMent = Converter.Convert<int?>(Dic["IS_PUBLISH"] == null ? 0 : Dic["IS_PUBLISH"]);
            TransportNumber = Converter.Convert<string>(Dic["TRACKING_NUM"]);
            // Lines are ordered by ID; IS_PAYMENT DESC only orders rows with equal IDs. The fee
            // type is aliased ORDER_FEE_TYPE, the name Save reads.
            string sql1 =
                @"SELECT T.ID,T.ORDER_ID,T.UNIT_PRICE,T.TYPE AS ORDER_FEE_TYPE,T.MEMO,T.AMOUNT,T.IS_PAYMENT,T.MODIFY_DATE FROM T_ORDER_FEE T WHERE T.ORDER_ID={0}  ORDER BY T.ID ASC,T.IS_PAYMENT DESC";
            // A null OrderId is formatted as 0.
            string formatSql = string.Format(sql1, OrderId == null ? 0 : OrderId);

            int isUpdatePublishedFee = 0;

            // For a published order, the UpdatePublishedFee permission sets the flag written into
            // the fee rows. The update button then depends on the replenishment and published-fee
            // permissions, and UpdateFee alone no longer decides it.
            if (IsPayMent != null && IsPayMent == 1)
            {
                if (Core.Proxy.UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.UpdatePublishedFee")))
                {
                    isUpdatePublishedFee = 1;
                }

                // Without UpdateFee the button is shown if the user may add replenishments or
                // update published fees.
                if (IsHiddenUpdateCommand.Equals(VisibilityModel.COLLAPSED))
                {
                    if (Core.Proxy.UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.AddReplenishment"))||Core.Proxy.UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.UpdatePublishedFee")))
                    {
                        IsHiddenUpdateCommand = VisibilityModel.VISIBLE;
                    }
                }
                else
                {
                    // With UpdateFee the button stays visible only if AddReplenishment is also
                    // held.
                    if (!Core.Proxy.UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.AddReplenishment")))
                    {
                        IsHiddenUpdateCommand = VisibilityModel.COLLAPSED;
                    }
                }
            }


            // The result gets the IsSelected column from DataColumnUtils and an
            // IS_UPDATE_PUBLISHED_FEE column built from the flag computed above.
            Data = DataRequest.Query(formatSql, new DataColumn[] { DataColumnUtils.IsSelectedDefaultFalse, DataColumnUtils.Create("IS_UPDATE_PUBLISHED_FEE", isUpdatePublishedFee) });

        }
        /// <summary>
        /// Posts {"orderId": id, "data": [...]} to /fm/orderFee/update, each entry holding
        /// orderFeeType, amount, memo and unitPrice. Example: a type-A line with IS_PAYMENT 0 and a
        /// type-B line with IS_PAYMENT 1 send only the A line.
        /// </summary>
        public void Save(Window win)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            // This local hides the OrderId property; the id comes from Dic, so Query must have run
            // and loaded an "ID" entry.
            int? OrderId = Converter.Convert<int?>(Dic["ID"]);
            dic.Add("orderId", OrderId);

            if (Data != null)
            {
                List<Dictionary<string, object>> dataList = new List<Dictionary<string, object>>();

                foreach (DataRow dr in Data.Rows)
                {
                    // Lines with a blank fee type, such as untouched rows from AddLine, are left
                    // out.
                    if (!string.IsNullOrWhiteSpace(Converter.Convert<string>(dr["ORDER_FEE_TYPE"])))
                    {
                        if (dr["IS_PAYMENT"] != null &&
                            Converter.Convert<int?>(dr["IS_PAYMENT"]) == 1) continue;//已比对过的不做更改
                        Dictionary<string, object> item = new Dictionary<string, object>();
                        item.Add("orderFeeType", dr["ORDER_FEE_TYPE"]);
                        item.Add("amount", dr["AMOUNT"]);
                        item.Add("memo", dr["MEMO"]);
                        item.Add("unitPrice", dr["UNIT_PRICE"]);

                        dataList.Add(item);
                    }
                }
                // When Data is null the "data" key is left out of the payload.
                dic.Add("data", dataList);
            }

            try
            {
                // Serialization and the request sit inside the try, so exceptions show as a
                // message box and the window stays open.
                string postData = JsonConvert.SerializeObject(dic);
                Result<int?> result = DataRequest.Post<int?>("/fm/orderFee/update",postData);
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    // Setting DialogResult closes a window opened with ShowDialog and returns true
                    // to its caller.
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + result.Message);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

        }

        public void CloseWindown(Window win)
        {
            win.Close();
        }



        /// <summary>
        /// After a confirmation, marks the selected fee lines as paid on the server, then reloads
        /// through Query.
        /// </summary>
        private void WriteOff()
        {
            try
            {

                // Takes the IDs of the checked rows as strings; rows added by AddLine have no ID
                // yet and give empty strings.
                List<String> ids = Data
                .AsEnumerable()
                .Where(i => (bool.Parse(i["IsSelected"].ToString())))
                .Select(i => i["ID"].ToString())
                .ToList();
                if (ids.Count > 0)
                {
                    if (MessageBox.Show(Language.Get("Lang.ConfirmIsPayMentSelected", "Lang.Order"), Language.Get("Lang.Title.Hint"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        List<long> selectIds = new List<long>();
                        foreach (string item in ids)
                        {
                            // Empty IDs are dropped; every other ID must parse as a long.
                            if (!string.IsNullOrWhiteSpace(item))
                            {
                                selectIds.Add(long.Parse(item.ToString()));
                            }
                        }
                        // Every selected line was unsaved, so the user is asked to save first and
                        // nothing is posted.
                        if (selectIds.Count == 0)
                        {
                            MessageBox.Show(Language.Get("Lang.PleaseSave"));
                            return;
                        }
                        // The body is a JSON array of the numeric IDs, e.g. [12,15].
                        var postData = JsonConvert.SerializeObject(selectIds);
                        Result<int?> result = DataRequest.Post<int?>("/fm/orderFee/writeOff", postData);
                        if (result.Status == "success")
                        {
                            Toast.Show(Language.Get("Lang.DoSuccess"));
                            Query();
                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.DoFailed") + " " + result.Message);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
