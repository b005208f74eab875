/*
 * Backs a WPF price-check screen: it holds the shipment inputs the view binds to, narrows a
 * destination list as the user types, lets the user pick a client through a modal dialog, and asks
 * the server for price quotes. Each public property raises PropertyChanged under its own name so
 * that bindings refresh. Query validates the inputs, posts them as JSON, and rebuilds DataTable
 * with one row per returned quote. It also leaves the Compute* properties holding the fee
 * breakdown of the last quote it processed. The constructor must run first, because it creates the
 * table columns that Query writes into by name.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace Primary.ViewModels.LC
{
    public class CheckPriceViewModel : NotificationObject
    {
        /// <summary>
        /// Unfiltered destination list. SelectDes always filters from this list, and copies it back
        /// into DesList when the search text is empty.
        /// </summary>
        private List<Destination> _saveDes;

        public DelegateCommand SelectDesCommand { get; private set; }

        public DelegateCommand QueryCommand { get; private set; }

        public DelegateCommand ClientCommand { get; private set; }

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

        private List<Destination> _desList;
        /// <summary>
        /// Destination list currently offered in the drop-down. SelectDes replaces it with a
        /// filtered list on each call.
        /// </summary>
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

        private bool _isDropDownOpen = false;
        /// <summary>
        /// SelectDes sets this to true after filtering so the drop-down opens to show the matches.
        /// Nothing in this class sets it back to false.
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

        /// <summary>
        /// 源数据
        /// </summary>
        private DataTable _dataTable;
        /// <summary>
        /// Result grid. Its columns are fixed in the constructor, and Query clears and refills its
        /// rows on each successful request.
        /// </summary>
        public DataTable DataTable
        {
            get
            {
                return _dataTable;
            }
            set
            {
                _dataTable = value;
                RaisePropertyChanged("DataTable");
            }
        }

        /// <summary>
        /// 选择的行
        /// </summary>
        private DataRowView _row;
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }

        //网点
        private string _inSite;
        public string InSite
        {
            get { return _inSite; }
            set
            {
                _inSite = value;
                RaisePropertyChanged("InSite");
            }
        }

        //长度
        private decimal? _length;
        public decimal? Length
        {
            get { return _length; }
            set
            {
                _length = value;
                RaisePropertyChanged("Length");
            }
        }

        //宽度
        private decimal? _width;
        public decimal? Width
        {
            get { return _width; }
            set
            {
                _width = value;
                RaisePropertyChanged("Width");
            }
        }

        //高度
        private decimal? _height;
        public decimal? Height
        {
            get { return _height; }
            set
            {
                _height = value;
                RaisePropertyChanged("Height");
            }
        }

        //重量
        private decimal? _weight;
        public decimal? Weight
        {
            get { return _weight; }
            set
            {
                _weight = value;
                RaisePropertyChanged("Weight");
            }
        }

        //区域
        private string _city;
        public string City
        {
            get { return _city; }
            set
            {
                _city = value;
                RaisePropertyChanged("City");
            }
        }

        private string _reciverPostcode;
        public string ReciverPostcode
        {
            get { return _reciverPostcode; }
            set
            {
                _reciverPostcode = value;
                RaisePropertyChanged("ReciverPostcode");
            }
        }

        //保价金额
        private decimal? _orderValue;
        public decimal? OrderValue
        {
            get { return _orderValue; }
            set
            {
                _orderValue = value;
                RaisePropertyChanged("OrderValue");
            }
        }

        //货物类别
        private int? _cargType;
        /// <summary>
        /// Required by Query. A null value stops the request with a message.
        /// </summary>
        public int? CargType
        {
            get { return _cargType; }
            set
            {
                _cargType = value;
                RaisePropertyChanged("CargType");
            }
        }

        //快递模式
        public string _expressModelCode;
        public string ExpressModelCode
        {
            get { return _expressModelCode; }
            set
            {
                _expressModelCode = value;
                RaisePropertyChanged("ExpressModelCode");
            }
        }

        //客户名称
        public string _clientName;
        public string ClientName
        {
            get
            {
                return _clientName;
            }
            set
            {
                _clientName = value;
                RaisePropertyChanged("ClientName");
            }
        }

        //客户编码
        public int? _clientId;
        /// <summary>
        /// Sent to the server only when ClientName is non-empty, so clearing the name drops a
        /// previously picked id from the request.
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
                RaisePropertyChanged("ClientId");
            }
        }

        //目的地
        public string _des = "";
        /// <summary>
        /// Starts as an empty string rather than null, so SelectDes can call ToString and
        /// ToCharArray on it before any input. Query refuses to run while it is empty.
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
                RaisePropertyChanged("Des");
            }
        }

        private decimal? _computeBaseFee;
        /// <summary>
        /// The Compute* properties from here down are set only by Query, from the quote rows the
        /// server returns.
        /// </summary>
        public decimal? ComputeBaseFee
        {
            get { return _computeBaseFee; }
            set
            {
                _computeBaseFee = value;
                RaisePropertyChanged("ComputeBaseFee");
            }
        }
        private decimal? _computeCheckFee;
        public decimal? ComputeCheckFee
        {
            get { return _computeCheckFee; }
            set
            {
                _computeCheckFee = value;
                RaisePropertyChanged("ComputeCheckFee");
            }
        }
        private decimal? _computeDiscount;
        public decimal? ComputeDiscount
        {
            get { return _computeDiscount; }
            set
            {
                _computeDiscount = value;
                RaisePropertyChanged("ComputeDiscount");
            }
        }
        private decimal? _computeCustomsFee;
        public decimal? ComputeCustomsFee
        {
            get { return _computeCustomsFee; }
            set
            {
                _computeCustomsFee = value;
                RaisePropertyChanged("ComputeCustomsFee");
            }
        }
        private decimal? _computeFuelFee;
        public decimal? ComputeFuelFee
        {
            get { return _computeFuelFee; }
            set
            {
                _computeFuelFee = value;
                RaisePropertyChanged("ComputeFuelFee");
            }
        }
        private decimal? _computeInsuranceFee;
        public decimal? ComputeInsuranceFee
        {
            get { return _computeInsuranceFee; }
            set
            {
                _computeInsuranceFee = value;
                RaisePropertyChanged("ComputeInsuranceFee");
            }
        }
        private decimal? _computeOtherFee;
        public decimal? ComputeOtherFee
        {
            get { return _computeOtherFee; }
            set
            {
                _computeOtherFee = value;
                RaisePropertyChanged("ComputeOtherFee");
            }
        }
        private decimal? _computePackFee;
        public decimal? ComputePackFee
        {
            get { return _computePackFee; }
            set
            {
                _computePackFee = value;
                RaisePropertyChanged("ComputePackFee");
            }
        }
        private decimal? _computePickFee;
        public decimal? ComputePickFee
        {
            get { return _computePickFee; }
            set
            {
                _computePickFee = value;
                RaisePropertyChanged("ComputePickFee");
            }
        }
        private decimal? _computeRemoteFee;
        public decimal? ComputeRemoteFee
        {
            get { return _computeRemoteFee; }
            set
            {
                _computeRemoteFee = value;
                RaisePropertyChanged("ComputeRemoteFee");
            }
        }
        private decimal? _computeTariffFee;
        public decimal? ComputeTariffFee
        {
            get { return _computeTariffFee; }
            set
            {
                _computeTariffFee = value;
                RaisePropertyChanged("ComputeTariffFee");
            }
        }
        private decimal? _computeNonStandardFee;
        public decimal? ComputeNonStandardFee
        {
            get { return _computeNonStandardFee; }
            set
            {
                _computeNonStandardFee = value;
                RaisePropertyChanged("ComputeNonStandardFee");
            }
        }
        private decimal? _computeShipFee;
        public decimal? ComputeShipFee
        {
            get { return _computeShipFee; }
            set
            {
                _computeShipFee = value;
                RaisePropertyChanged("ComputeShipFee");
            }
        }
        private decimal? _computeTotalFee;
        public decimal? ComputeTotalFee
        {
            get { return _computeTotalFee; }
            set
            {
                _computeTotalFee = value;
                RaisePropertyChanged("ComputeTotalFee");
            }
        }
        /// <summary>
        /// Both lists are read from a DynamicDataProvider. The text filter keeps SaveDes as its
        /// source and only ever reassigns DesList.
        /// </summary>
        public CheckPriceViewModel()
        {
            SaveDes = new DynamicDataProvider().Destination;
            DesList = new DynamicDataProvider().Destination;
            SelectDesCommand = new DelegateCommand(this.SelectDes);
            QueryCommand = new DelegateCommand(this.Query);
            ClientCommand = new DelegateCommand(this.Client);

            // These column names must match the keys Query writes, because assigning to a missing
            // column name throws. The three limit columns are kept as text rather than numbers.
            DataTable = new DataTable();
            DataTable.Columns.Add("IsSelected", typeof(bool));
            DataTable.Columns.Add("estimatedTime", typeof(string));
            DataTable.Columns.Add("expressModel", typeof(string));
            DataTable.Columns.Add("fuelFee", typeof(decimal));
            DataTable.Columns.Add("announceFee", typeof(decimal));
            DataTable.Columns.Add("baseFee", typeof(decimal));
            DataTable.Columns.Add("memo", typeof(string));
            DataTable.Columns.Add("description", typeof(string));
            DataTable.Columns.Add("weightLimit", typeof(string));
            DataTable.Columns.Add("volumeLimit", typeof(string));
            DataTable.Columns.Add("lengthLimit", typeof(string));
        }

        /// <summary>
        /// Filters DesList from SaveDes by the typed text. A character in the CJK range 0x4E00 to
        /// 0x9FBB selects a match on Name; any other character selects a match on Code, with the
        /// text upper-cased and trimmed. The loop re-runs the filter once per character, so the
        /// last character decides which field is searched. For "ab", both passes search Code for
        /// "AB".
        /// </summary>
        private void SelectDes()
        {
            try
            {
                // Empty text restores the full list. The loop below then runs zero times, so the
                // drop-down is not opened.
                if (string.IsNullOrEmpty(Des.ToString()))
                {
                    this.DesList = SaveDes;
                }
                char[] numbers = Des.ToCharArray();
                for (int i = 0; i < numbers.Length; i++)
                {
                    if (numbers[i] >= 0x4E00 && numbers[i] <= 0x9FBB)
                    {
                        // Name matching uses Des exactly as typed, with no trimming or case
                        // change.
                        DesList = SaveDes.Where(p => p.Name.Contains(Des)).ToList();
                    }
                    else
                    {
                        // Entries without a Code are skipped, so Contains is never called on a
                        // null code.
                        DesList = SaveDes.Where(P => !string.IsNullOrEmpty(P.Code) && P.Code.Contains(Des.ToUpper().Trim())).ToList();
                    }
                    IsDropDownOpen = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception during filtering is shown to the user instead of propagating to
                // the binding that triggered the command.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens ClientSelectWindow modally and copies its ClientId and ClientName only when the
        /// dialog returns true. Cancelling or closing the dialog leaves the previous client in
        /// place.
        /// </summary>
        public void Client()
        {
            ClientSelectWindow view = new ClientSelectWindow();
            if (view.ShowDialog() == true)
            {
                this.ClientId = view.ClientId;
                this.ClientName = view.ClientName;
            }
        }

        /// <summary>
        /// Builds the request, checks the required fields, posts to "/order/price/detail", and
        /// turns each returned row into a grid row with a summed price. Server errors and
        /// exceptions from any step are reported in a message box rather than thrown to the caller.
        /// </summary>
        public void Query()
        {
            try
            {
                // Stays null unless a client name is present, so the server receives a null client
                // id for an anonymous price check.
                int? clientId = null;
                if (!string.IsNullOrEmpty(this.ClientName))
                {
                    clientId = this.ClientId;
                }
                // The member names of this anonymous type become the JSON property names, so
                // renaming one changes what the server receives.
                var model = new
                {
                    clientId = clientId,
                    expressModel = this.ExpressModelCode,
                    cargoType = this.CargType,
                    des = this.Des,
                    weight = this.Weight,
                    length = this.Length,
                    width = this.Width,
                    height = this.Height,
                    city = this.City,
                    reciverPostcode = this.ReciverPostcode,
                    orderVal = this.OrderValue,
                    instSite = this.InSite,
                };
                // Checks run in the order destination, weight, cargo type. Only the first missing
                // field is reported, and the method returns without sending a request.
                if (string.IsNullOrEmpty(model.des))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Des"));
                    return;
                }
                else if (model.weight == null)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Weight"));
                    return;
                }
                else if (model.cargoType == null)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.CargoType"));
                    return;
                }
                var json = JsonConvert.SerializeObject(model);
                // The third and fourth arguments are passed to DataRequest.Post unchanged; their
                // meaning is defined by that method.
                Core.Proxy.Result<DataTable> result = DataRequest.Post<DataTable>("/order/price/detail", json, 300000, true);
                // Only the exact status "success" counts as success. Any other value goes to the
                // failure branch.
                if (result.Status == "success")
                {
                    // Old quotes are removed first. A successful reply with no rows therefore
                    // leaves the grid empty, while the Compute* properties keep their values from
                    // the previous query.
                    DataTable.Clear();
                    // One scratch row is reused for every quote. It is never added itself, and
                    // each pass overwrites all its columns before its values are copied into the
                    // table.
                    DataRow row = DataTable.NewRow();
                    if (result.Data.Rows.Count > 0)
                    {
                        foreach (DataRow item in result.Data.Rows)
                        {
                            // The string is converted to the column's bool type when stored, so
                            // each quote starts unselected.
                            row["IsSelected"] = "False";
                            row["estimatedTime"] = Converter.Convert<string>(item["estimatedTime"]);
                            row["expressModel"] = Converter.Convert<string>(item["expressModel"]);
                            // A missing fuel fee is stored as DBNull, because the decimal column
                            // cannot hold a null.
                            row["fuelFee"] = (object)Converter.Convert<decimal?>(item["fuelFee"]) ?? DBNull.Value;
                            // This raw base fee is overwritten further down by the summed price.
                            row["baseFee"] = Converter.Convert<decimal>(item["baseFee"]);
                            row["memo"] = Converter.Convert<string>(item["memo"]);
                            row["weightLimit"] = Converter.Convert<string>(item["weightLimit"]);
                            row["volumeLimit"] = Converter.Convert<string>(item["volumeLimit"]);
                            row["lengthLimit"] = Converter.Convert<string>(item["lengthLimit"]);
                            row["description"] = Converter.Convert<string>(item["description"]);
                            // Each pass overwrites these properties, so after the loop they
                            // describe only the last quote. The DBNull checks turn each missing
                            // fee into 0, so a missing fee adds nothing to the sum.
                            ComputeBaseFee = item["baseFee"]!=DBNull.Value? Converter.Convert<decimal?>(item["baseFee"]):0;
                            ComputeCustomsFee = item["customsFee"] != DBNull.Value ? Converter.Convert<decimal?>(item["customsFee"]) : 0;
                            ComputeFuelFee = item["fuelFee"] != DBNull.Value ? Converter.Convert<decimal?>(item["fuelFee"]) : 0;
                            ComputePickFee = item["pickFee"] != DBNull.Value ? Converter.Convert<decimal?>(item["pickFee"]) : 0;
                            ComputeShipFee = item["shipFee"] != DBNull.Value ? Converter.Convert<decimal?>(item["shipFee"]) : 0;
                            ComputePackFee = item["packFee"] != DBNull.Value ? Converter.Convert<decimal?>(item["packFee"]) : 0;
                            ComputeCheckFee = item["checkFee"] != DBNull.Value ? Converter.Convert<decimal?>(item["checkFee"]) : 0;
                            ComputeRemoteFee = item["remoteFee"] != DBNull.Value ? Converter.Convert<decimal?>(item["remoteFee"]): 0;
                            ComputeInsuranceFee = item["insuranceFee"] != DBNull.Value ? Converter.Convert<decimal?>(item["insuranceFee"]): 0;
                            ComputeOtherFee = item["otherFee"] != DBNull.Value ? Converter.Convert<decimal?>(item["otherFee"]) : 0;
                            ComputeTariffFee = item["tariffFee"] != DBNull.Value ? Converter.Convert<decimal?>(item["tariffFee"]) : 0;
                            ComputeNonStandardFee = item["nonStandardFee"] != DBNull.Value ? Converter.Convert<decimal?>(item["nonStandardFee"]) : 0;
                            decimal? discount = item["discount"] != DBNull.Value ? Converter.Convert<decimal?>(item["discount"]): 0;
                            double price = 0;
                            // The twelve fees are added as decimals, converted to double, and then
                            // converted back. For example, a base fee of 10.5 and a fuel fee of
                            // 1.25, with all others 0, gives 11.75.
                            price = Converter.Convert<double>(ComputeBaseFee + ComputeCheckFee + ComputeCustomsFee + ComputeTariffFee + ComputeNonStandardFee + ComputeFuelFee + ComputeInsuranceFee + ComputeOtherFee + ComputePackFee + ComputePickFee + ComputeRemoteFee + ComputeShipFee);
                            // The same total, rounded to three decimal places, fills both baseFee
                            // and announceFee, so 11.75 shows in both columns.
                            row["baseFee"] = Math.Round(Converter.Convert<decimal>(price),3);
                            row["announceFee"] = Math.Round(Converter.Convert<decimal>(price),3);
                            // ItemArray returns a copy of the scratch row's values. Each Add
                            // therefore creates a new row, and later passes do not change rows
                            // already added.
                            DataTable.Rows.Add(row.ItemArray);
                        }
                    }
                }
                else
                {
                    // The server's message is appended to the localized failure text, and the grid
                    // is emptied so no stale quotes remain.
                    MessageBox.Show(Language.Get("Lang.RunFailed") + ":" + result.Message);
                    DataTable.Clear();
                }
            }
            catch (Exception ex)
            {
                // An exception part-way through the loop leaves in the grid any rows added before
                // it, and the Compute* properties hold the values of the last completed pass.
                MessageBox.Show(Language.Get("Lang.RunFailed") + ":" + ex.Message);
            }
        }
    }
}
