/*
 * Backs a shipping price-check screen. It collects parcel dimensions, weight, destination, cargo
 * type, declared value and an optional client, posts them as JSON to the pricing endpoint, and
 * turns each returned quote into a row of DataTable whose fee columns hold the summed charges. Two
 * pairs of lists feed the express-model and destination pickers: DataLine and DesList are the
 * filtered views the screen shows, while SaveLine and SaveDes keep the full lists that every
 * filter starts again from. A modal client picker fills ClientId and ClientName, and Query sends
 * that id only while a client name is present. The Compute* properties hold the fee parts of the
 * quote row processed last.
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
using System.Text;
using System.Windows;

namespace Primary.ViewModels.FM
{
    public class CheckPriceViewModel : NotificationObject
    {
        /// <summary>
        /// Filtered express models shown to the user; SelectExpress replaces this list but never
        /// changes _saveLine.
        /// </summary>
        private List<ExpressModel> _dataLine;
        /// <summary>
        /// Full express-model list loaded in the constructor; SelectExpress always filters this
        /// one, so clearing the search key can restore every entry.
        /// </summary>
        private List<ExpressModel> _saveLine;
        /// <summary>
        /// Full destination list; SelectDes filters it into _desList and hands it back unchanged
        /// when Des is empty.
        /// </summary>
        private List<Destination> _saveDes;
        private List<Destination> _desList;
        /// <summary>
        /// Result grid; its columns are set up once in the constructor, and Query clears and
        /// refills its rows on each call.
        /// </summary>
        private DataTable _dataTable;
        private DataRowView _row;
        private decimal? _length;
        private decimal? _width;
        private decimal? _height;
        private decimal? _weight;
        private string _city;
        private string _reciverPostcode;
        private string _inSite;
        /// <summary>
        /// Sent to the server as insuranceValue.
        /// </summary>
        private decimal? _orderValue;
        private int? _cargType;
        /// <summary>
        /// Sent as expressModelCode; it may be null, and Query does not require it.
        /// </summary>
        public string _expressModelCode;
        public string _clientName;
        /// <summary>
        /// Filled by the client dialog, but Query sends it only while _clientName is non-empty.
        /// </summary>
        public int? _clientId;

        /// <summary>
        /// The Compute* fields hold the fee parts of one result row; Query writes them once per
        /// returned row, so after a multi-row result they show the last row.
        /// </summary>
        private decimal? _computeBaseFee;
        private decimal? _computeCheckFee;
        private decimal? _computeDiscount;
        private decimal? _computeCustomsFee;
        private decimal? _computeFuelFee;
        private decimal? _computeInsuranceFee;
        private decimal? _computeOtherFee;
        private decimal? _computePackFee;
        private decimal? _computePickFee;
        private decimal? _computeRemoteFee;
        private decimal? _computeTariffFee;
        private decimal? _computeNonStandardFee;
        private decimal? _computeShipFee;
        private decimal? _computeTotalFee;

        /// <summary>
        /// Bound to the destination drop-down; SelectDes sets it true once it has filtered on a
        /// non-empty Des.
        /// </summary>
        private bool _isDropDownOpen = false;
        /// <summary>
        /// Starts as an empty string, not null, so SelectDes can call ToString on it and Query's
        /// required-field check fails cleanly before the user types anything.
        /// </summary>
        public string _des = "";
        /// <summary>
        /// 计费查询。
        /// </summary>
        public DelegateCommand QueryCommand { get; private set; }

        /// <summary>
        /// 回车搜索快递接口。
        /// </summary>
        public DelegateCommand<string> SelectExpressCommand { get; private set; }

        /// <summary>
        /// 回车搜索目的地接口。
        /// </summary>
        public DelegateCommand SelectDesCommand { get; private set; }
        /// <summary>
        /// Opens the client picker through Client.
        /// </summary>
        public DelegateCommand ClientCommand { get; private set; }
        public List<ExpressModel> SaveLine
        {
            get { return _saveLine; }
            set
            {
                _saveLine = value;
                RaisePropertyChanged("SaveLine");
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
        
        public List<Destination> SaveDes
        {
            get { return _saveDes; }
            set
            {
                _saveDes = value;
                RaisePropertyChanged("SaveDes");
            }
        }
        public List<Destination> DesList
        {
            get { return _desList; }
            set
            {
                _desList = value;
                this.RaisePropertyChanged("DesList");
            }
        }

        public bool IsDropDownOpen
        {
            get { return _isDropDownOpen; }
            set
            {
                _isDropDownOpen = value;
                RaisePropertyChanged("IsDropDownOpen");
            }
        }
        public DataTable DataTable
        {
            get
            {
                return this._dataTable;
            }
            set
            {
                this._dataTable = value;
                this.RaisePropertyChanged("DataTable");
            }
        }
        public DataRowView Row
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
        public decimal? Length
        {
            get
            {
                return _length;
            }
            set
            {
                _length = value;
                RaisePropertyChanged("Length");
            }
        }
        public decimal? Width
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
                RaisePropertyChanged("Width");
            }
        }
        public decimal? Height
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
                RaisePropertyChanged("Height");
            }
        }
        public decimal? Weight
        {
            get
            {
                return _weight;
            }
            set
            {
                _weight = value;
                RaisePropertyChanged("Weight");
            }
        }
        public string City
        {
            get
            {
                return _city;
            }
            set
            {
                _city = value;
                RaisePropertyChanged("City");
            }
        }
        public string ReciverPostcode
        {
            get
            {
                return _reciverPostcode;
            }
            set
            {
                _reciverPostcode = value;
                RaisePropertyChanged("ReciverPostcode");
            }
        }
        public string InSite
        {
            get
            {
                return _inSite;
            }
            set
            {
                _inSite = value;
                RaisePropertyChanged("InSite");
            }
        }
        public decimal? OrderValue
        {
            get
            {
                return _orderValue;
            }
            set
            {
                _orderValue = value;
                RaisePropertyChanged("OrderValue");
            }
        }
        public int? CargType
        {
            get
            {
                return _cargType;
            }
            set
            {
                _cargType = value;
                RaisePropertyChanged("CargType");
            }
        }
        public string ExpressModelCode
        {
            get
            {
                return _expressModelCode;
            }
            set
            {
                _expressModelCode = value;
                RaisePropertyChanged("ExpressModelCode");
            }
        }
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



        public decimal? ComputeBaseFee
        {
            get
            {
                return _computeBaseFee;
            }
            set
            {
                _computeBaseFee = value;
                RaisePropertyChanged("ComputeBaseFee");
            }
        }
        public decimal? ComputeCheckFee
        {
            get
            {
                return _computeCheckFee;
            }
            set
            {
                _computeCheckFee = value;
                RaisePropertyChanged("ComputeCheckFee");
            }
        }
        public decimal? ComputeDiscount
        {
            get
            {
                return _computeDiscount;
            }
            set
            {
                _computeDiscount = value;
                RaisePropertyChanged("ComputeDiscount");
            }
        }
        public decimal? ComputeCustomsFee
        {
            get
            {
                return _computeCustomsFee;
            }
            set
            {
                _computeCustomsFee = value;
                RaisePropertyChanged("ComputeCustomsFee");
            }
        }
        public decimal? ComputeFuelFee
        {
            get
            {
                return _computeFuelFee;
            }
            set
            {
                _computeFuelFee = value;
                RaisePropertyChanged("ComputeFuelFee");
            }
        }
        public decimal? ComputeInsuranceFee
        {
            get
            {
                return _computeInsuranceFee;
            }
            set
            {
                _computeInsuranceFee = value;
                RaisePropertyChanged("ComputeInsuranceFee");
            }
        }
        public decimal? ComputeOtherFee
        {
            get
            {
                return _computeOtherFee;
            }
            set
            {
                _computeOtherFee = value;
                RaisePropertyChanged("ComputeOtherFee");
            }
        }
        public decimal? ComputePackFee
        {
            get
            {
                return _computePackFee;
            }
            set
            {
                _computePackFee = value;
                RaisePropertyChanged("ComputePackFee");
            }
        }
        public decimal? ComputePickFee
        {
            get
            {
                return _computePickFee;
            }
            set
            {
                _computePickFee = value;
                RaisePropertyChanged("ComputePickFee");
            }
        }
        public decimal? ComputeRemoteFee
        {
            get
            {
                return _computeRemoteFee;
            }
            set
            {
                _computeRemoteFee = value;
                RaisePropertyChanged("ComputeRemoteFee");
            }
        }
        public decimal? ComputeTariffFee
        {
            get
            {
                return _computeTariffFee;
            }
            set
            {
                _computeTariffFee = value;
                RaisePropertyChanged("ComputeTariffFee");
            }
        }
        public decimal? ComputeNonStandardFee
        {
            get
            {
                return _computeNonStandardFee;
            }
            set
            {
                _computeNonStandardFee = value;
                RaisePropertyChanged("ComputeNonStandardFee");
            }
        }
        public decimal? ComputeShipFee
        {
            get
            {
                return _computeShipFee;
            }
            set
            {
                _computeShipFee = value;
                RaisePropertyChanged("ComputeShipFee");
            }
        }
        public decimal? ComputeTotalFee
        {
            get
            {
                return _computeTotalFee;
            }
            set
            {
                _computeTotalFee = value;
                RaisePropertyChanged("ComputeTotalFee");
            }
        }
        /// <summary>
        /// Each list is loaded from its own DynamicDataProvider. Filtering only reassigns DataLine
        /// and DesList, so SaveLine and SaveDes stay the full source lists.
        /// </summary>
        public CheckPriceViewModel()
        {
            SaveDes = new DynamicDataProvider().Destination;
            DesList = new DynamicDataProvider().Destination;
            DataLine = new DynamicDataProvider().ExpressModel;
            SaveLine = new DynamicDataProvider().ExpressModel;
            QueryCommand = new DelegateCommand(Query);
            SelectExpressCommand = new DelegateCommand<string>(SelectExpress);
            SelectDesCommand = new DelegateCommand(SelectDes);
            ClientCommand = new DelegateCommand(Client);
            // Column names match what Query writes. Both baseFee and announceFee receive the same
            // rounded total; fuelFee keeps the single fuel charge.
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
        /// Checks the required inputs, posts the query and rebuilds DataTable from the response,
        /// with one grid row per returned row. A failure status or an exception shows a message
        /// instead of throwing to the caller.
        /// </summary>
        public void Query()
        {
            try
            {
                // The client id goes out only while a client name is shown. If the user clears the
                // name, a ClientId left from an earlier pick is not sent.
                int? id = null;
                if (!string.IsNullOrEmpty(ClientName))
                {
                    id = ClientId;
                }
                // The anonymous type's member names become the JSON field names. City is sent as
                // receiverProvince, OrderValue as insuranceValue and InSite as isInSite.
                var data = new
                {
                    clientId = id,
                    expressModelCode = ExpressModelCode,
                    cargoType = CargType,
                    des = Des,
                    weight = Weight,
                    length = Length,
                    width = Width,
                    height = Height,
                    receiverProvince = City,
                    receiverPostcode = ReciverPostcode,
                    insuranceValue = OrderValue,
                    isInSite = InSite
                };
                // The checks run in the order destination, weight, cargo type. The first missing
                // value shows its message and returns before any request is made, and DataTable
                // keeps its previous rows.
                if (string.IsNullOrEmpty(data.des))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Des"));
                    return;
                }
                if (!data.weight.HasValue)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Weight"));
                    return;
                }
                if(!data.cargoType.HasValue)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.CargoType"));
                    return;
                }
                // Members left null are written as JSON nulls under Newtonsoft's default settings,
                // so optional inputs like the dimensions or the client id still appear in the
                // payload.
                var paramStr = JsonConvert.SerializeObject(data);
                var result = DataRequest.Post<DataTable>("/order/price/detail", paramStr, 300000, true);
                // Only the exact status "success" fills the table. Any other status shows the
                // server message and empties the table.
                if (result.Status == "success")
                {
                    DataTable.Clear();

                    // One row object is made outside the loop and reused. Each pass overwrites its
                    // fields and adds row.ItemArray, which adds a new row built from those values,
                    // so every result gets its own grid row.
                    System.Data.DataRow row = DataTable.NewRow();
                    if (result.Data.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow item in result.Data.Rows)
                        {
                            // Each quote starts unselected; the string is stored in a bool column.
                            row["IsSelected"] = "False";
                            row["estimatedTime"] = Converter.Convert<string>(item["estimatedTime"]);
                            row["expressModel"] = Converter.Convert<string>(item["expressModel"]);
                            // A null fuel fee is stored as DBNull, because a DataRow cannot hold a
                            // C# null.
                            row["fuelFee"] = (object)Converter.Convert<decimal?>(item["fuelFee"]) ?? DBNull.Value;
                            row["memo"] = Converter.Convert<string>(item["memo"]);
                            row["weightLimit"] = Converter.Convert<string>(item["weightLimit"]);
                            row["volumeLimit"] = Converter.Convert<string>(item["volumeLimit"]);
                            row["lengthLimit"] = Converter.Convert<string>(item["lengthLimit"]);
                            row["description"] = Converter.Convert<string>(item["description"]);
                            // A DBNull component becomes 0 rather than null, since a single null
                            // operand would make the whole decimal? sum below null. Every named
                            // column must exist in the response; a missing one throws, and the
                            // outer catch reports it with the rows added so far left in place.
                            decimal? baseFee = (item["baseFee"] == DBNull.Value) ? 0 : Converter.Convert<decimal?>(item["baseFee"]);
                            decimal? customsFee = (item["customsFee"] == DBNull.Value) ? 0 : Converter.Convert<decimal?>(item["customsFee"]);
                            decimal? fuelFee = (item["fuelFee"] == DBNull.Value) ? 0 : Converter.Convert<decimal?>(item["fuelFee"]);
                            decimal? pickFee = (item["pickFee"] == DBNull.Value) ? 0 : Converter.Convert<decimal?>(item["pickFee"]);
                            decimal? shipFee = (item["shipFee"] == DBNull.Value) ? 0 : Converter.Convert<decimal?>(item["shipFee"]);
                            decimal? packFee = (item["packFee"] == DBNull.Value) ? 0 : Converter.Convert<decimal?>(item["packFee"]);  
                            decimal? checkFee = (item["checkFee"] == DBNull.Value) ? 0 : Converter.Convert<decimal?>(item["checkFee"]);
                            decimal? remoteFee = (item["remoteFee"] == DBNull.Value) ? 0 : Converter.Convert<decimal?>(item["remoteFee"]);
                            decimal? insuranceFee = (item["insuranceFee"] == DBNull.Value) ? 0 : Converter.Convert<decimal?>(item["insuranceFee"]);
                            decimal? otherFee = (item["otherFee"] == DBNull.Value) ? 0 : Converter.Convert<decimal?>(item["otherFee"]);
                            decimal? tariffFee = (item["tariffFee"] == DBNull.Value) ? 0 : Converter.Convert<decimal?>(item["tariffFee"]);
                            decimal? nonStandardFee = (item["nonStandardFee"] == DBNull.Value) ? 0 : Converter.Convert<decimal?>(item["nonStandardFee"]);
                            // Discount is read and kept in ComputeDiscount, but it is not part of
                            // the total computed below.
                            decimal? discount = (item["discount"] == DBNull.Value) ? 0 : Converter.Convert<decimal?>(item["discount"]);
                            // These property sets raise change notifications once per result row,
                            // so bound fields update as the loop runs and end on the last row's
                            // values.
                            this.ComputeBaseFee = baseFee;
                            this.ComputeCustomsFee = customsFee;
                            this.ComputeFuelFee = fuelFee;
                            this.ComputePickFee = pickFee;
                            this.ComputeShipFee = shipFee;
                            this.ComputePackFee = packFee;
                            this.ComputeCheckFee = checkFee;
                            this.ComputeRemoteFee = remoteFee;
                            this.ComputeInsuranceFee = insuranceFee;
                            this.ComputeOtherFee = otherFee;
                            this.ComputeTariffFee = tariffFee;
                            this.ComputeNonStandardFee = nonStandardFee;
                            this.ComputeDiscount = discount;
                            double sum = 0;
                            // Adds the twelve charge parts, without discount. Example: baseFee 10,
                            // fuelFee 1.2, shipFee 2.5 and the rest 0 give 13.7.
                            decimal? SumTariffFee = ComputeBaseFee+ComputeCheckFee+ComputeCustomsFee+ComputeTariffFee+ComputeNonStandardFee+ComputeFuelFee
                                +ComputeInsuranceFee+ComputeOtherFee+ComputePackFee+ComputePickFee+ComputeRemoteFee+ComputeShipFee;
                            // The total goes from decimal? to double and back to decimal before
                            // rounding.
                            sum = Converter.Convert<double>(SumTariffFee);
                            // Rounds to three places. Math.Round on decimal rounds halves to even
                            // by default, so 1.2345 becomes 1.234 and 12.34567 becomes 12.346.
                            row["baseFee"] = Math.Round(Converter.Convert<decimal>(sum), 3);
                            // announceFee gets the same rounded total as baseFee.
                            row["announceFee"] = Math.Round(Converter.Convert<decimal>(sum), 3);
                            DataTable.Rows.Add(row.ItemArray);
                        }
                    }
                }
                else
                {
                    // The server message is appended to the localized failure text, and the grid
                    // is emptied so no stale quotes remain.
                    MessageBox.Show(Language.Get("Lang.RunFailed") + ":" + result.Message);
                    DataTable.Clear();
                }
            }
            catch (Exception ex)
            {
                // Conversion, network and missing-column exceptions end here. DataTable keeps
                // whatever rows were added before the throw.
                MessageBox.Show(Language.Get("Lang.RunFailed") + ":" + ex.Message);
            }
        }
        /// <summary>
        /// An empty or null key restores the full list. Otherwise it keeps the models whose Name
        /// contains the key as a case-sensitive substring. Example: the key "EX" keeps "EXPRESS"
        /// and drops "express".
        /// </summary>
        private void SelectExpress(string key)
        {
            if(string.IsNullOrEmpty(key))
            {
                this.DataLine = this.SaveLine;
                return;
            }
            this.DataLine = this.SaveLine.Where(i => i.Name.Contains(key)).ToList();
        }
        /// <summary>
        /// A destination is matched by name when Des holds a character in the CJK Unified
        /// Ideographs range (0x4E00 to 0x9FBB), and by code otherwise. The test runs once per
        /// character and each pass replaces DesList, so the last character decides. Example: "a北"
        /// ends on an ideograph, so the whole "a北" is matched against names.
        /// </summary>
        private void SelectDes()
        {
            try
            {
                if (string.IsNullOrEmpty(Des.ToString()))
                {
                    this.DesList = this.SaveDes;
                }
                else
                {
                    foreach (char c in Des.ToCharArray())
                    {
                        if (c >= 0x4E00 && c <= 0x9FBB)
                        {
                            // The name match uses Des exactly as typed, with no trimming or case
                            // change.
                            this.DesList = (from p in SaveDes where p.Name.Contains(Des) select p).ToList();
                        }
                        else
                        {
                            // The code match upper-cases and trims Des first and skips
                            // destinations with a null or empty Code. Example: " us " searches
                            // codes for "US".
                            this.DesList = (from P in SaveDes where !string.IsNullOrEmpty(P.Code) && P.Code.Contains(Des.ToUpper().Trim()) select P).ToList();
                        }
                        // Opens the drop-down once per character; the list is already filtered, so
                        // the user sees the result of the last pass.
                        this.IsDropDownOpen = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Shows the client picker modally. Only when ShowDialog returns true are the chosen id and
        /// name copied; closing it any other way keeps the previous selection.
        /// </summary>
        public void Client()
        {
            ClientSelectWindow win = new ClientSelectWindow();
            var flag = win.ShowDialog();
            if (flag == true)
            {
                this.ClientId = win.ClientId;
                ClientName = win.ClientName;
            }
        }
    }
}
