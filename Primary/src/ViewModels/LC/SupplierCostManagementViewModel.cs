/*
 * Backs a supplier cost screen with three levels of data: a filtered list of price tables from
 * t_price, the zones of the selected table, and the weight-band price items for one table, zone
 * and cargo type. It also holds an entry form for a single item. Selection flows downward: PriceId
 * drives PriceSelected, which fills Area; PriceId, AreaId and CargoType together drive
 * LoadPriceItem, which fills PriceItem; Row drives PriceItemSelectionChanged, which copies one
 * item into the form fields. Reads go through DataRequest.Query with positional parameters, while
 * writes post JSON to /price endpoints and reload the affected data on success. Visibility
 * properties are plain strings computed from PriceType, PriceItemSelectedIndex or the user's
 * permission, so setters raise change notices for every dependent name.
 */
using AForge.Controls;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.Views;
using Primary.Views.LC;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using static Primary.Utils.ExportUtils;
using static Primary.Utils.ExcelHelper;
using System.Linq;

namespace Primary.ViewModels.LC
{
    public class SupplierCostManagementViewModel : NotificationObject
    {
        /// <summary>
        /// The constructor wires each command to a public method of this class. None has a
        /// CanExecute predicate, so every command stays enabled and the methods do their own
        /// checks.
        /// </summary>
        public DelegateCommand DownloadTemplateCommand { get; private set; }
        public DelegateCommand<string> QueryCommand { get; private set; }
        public DelegateCommand PriceSelectedCommand { get; private set; }
        public DelegateCommand AreaSelectedCommand { get; private set; }
        public DelegateCommand CargoTypeSelectedCommand { get; private set; }
        public DelegateCommand CreateCommand { get; private set; }
        public DelegateCommand ModifyCommand { get; private set; }
        public DelegateCommand CopyCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand PriceDeleteCommand { get; private set; }
        public DelegateCommand PriceItemsDeleteCommand { get; private set; }
        public DelegateCommand AreaSettingCommand { get; private set; }
        public DelegateCommand ClearCommand { get; private set; }
        public DelegateCommand PriceItemSelectionChangedCommand { get; private set; }
        public DelegateCommand<string> ImportCommand { get; private set; }
        public DelegateCommand RefreshCommand { get; private set; }

        /// <summary>
        /// The constructor sets this to Query, so a view can run a name search by passing its text.
        /// It is public and settable, so a caller may replace it.
        /// </summary>
        public Action<string> SearchAction { get; set; }


        /// <summary>
        /// Key of the item being edited. When it is null, the next Save inserts a new item instead
        /// of updating one.
        /// </summary>
        private int? _priceItemId;
        public int? PriceItemId { get { return _priceItemId; } set { _priceItemId = value; RaisePropertyChanged("PriceItemId"); } }

        /// <summary>
        /// The five field-visibility strings follow PriceType. Code 0 shows only the total price
        /// field. Code 1 shows unit price and unit weight. Code 2 adds the first price field to
        /// those. Code 3 adds the additional price field instead. A null or any other code
        /// collapses all five.
        /// </summary>
        public String FirstPriceVisible =>
            PriceType==2?"visible":"Collapsed";
        public String TotalPriceVisible =>
            PriceType == 0 ? "visible" : "Collapsed";
        public String UnitPriceVisible =>
            (PriceType == 1 || PriceType == 2||PriceType == 3) ? "visible" : "Collapsed";
        public String UnitWeightVisible =>
            (PriceType == 1 || PriceType == 2 || PriceType == 3) ? "visible" : "Collapsed";
        public String AdditionalPriceVisible =>
            PriceType == 3 ? "visible" : "Collapsed";





        private int? _priceType;
        /// <summary>
        /// Raising every visibility name here is what makes the form re-layout when a row is
        /// selected, the form is reset or an import sets the type. Any new property computed from
        /// PriceType has to be added to this list.
        /// </summary>
        public int? PriceType { get { return _priceType; } set { _priceType = value;
                RaisePropertyChanged("PriceType");
                RaisePropertyChanged("FirstPriceVisible");
                RaisePropertyChanged("TotalPriceVisible");
                RaisePropertyChanged("UnitPriceVisible");
                RaisePropertyChanged("UnitWeightVisible");
                RaisePropertyChanged("AdditionalPriceVisible");

            } }

        private decimal? _beginWeight;
        public decimal? BeginWeight { get { return _beginWeight; } set { _beginWeight = value; RaisePropertyChanged("BeginWeight"); } }

        private decimal? _endWeight;
        public decimal? EndWeight { get { return _endWeight; } set { _endWeight = value; RaisePropertyChanged("EndWeight"); } }

        private decimal? _priceValue;
        public decimal? PriceValue { get { return _priceValue; } set { _priceValue = value; RaisePropertyChanged("PriceValue"); } }

        private decimal? _unitWeight;
        public decimal? UnitWeight { get { return _unitWeight; } set { _unitWeight = value; RaisePropertyChanged("UnitWeight"); } }

        private decimal? _unitPrice;
        public decimal? UnitPrice { get { return _unitPrice; } set { _unitPrice = value; RaisePropertyChanged("UnitPrice"); } }

        /// <summary>
        /// Composite format string with a single {0} slot where Query inserts an optional name
        /// filter. It must keep that one placeholder and no other unescaped braces, or
        /// string.Format throws.
        /// </summary>
        public String BaseSql { get; set; }

        
        private bool _isDisplayM;
        public bool IsDisplayM { get { return _isDisplayM; } set { _isDisplayM = value; RaisePropertyChanged("IsDisplayM"); } }

        /// <summary>
        /// Holds "Visible" or "Collapsed" for binding. It is set once in the constructor from
        /// IsDisplayM and is not recomputed if IsDisplayM changes later.
        /// </summary>
        private string _priceAuth;
        public string PriceAuth { get { return _priceAuth; } set { _priceAuth = value; RaisePropertyChanged("PriceAuth"); } }
        
        private DataTable _price;
        /// <summary>
        /// 费用明细
        /// </summary>
        public DataTable Price { get { return _price; } set { _price = value; RaisePropertyChanged("Price"); } }

        private DataTable _area;
        /// <summary>
        /// 分区明细
        /// </summary>
        public DataTable Area { get { return _area; } set { _area = value; RaisePropertyChanged("Area"); } }

        private DataTable _priceItem;
        /// <summary>
        /// 价格明细
        /// </summary>
        public DataTable PriceItem { get { return _priceItem; } set { _priceItem = value; RaisePropertyChanged("PriceItem"); } }

        /// <summary>
        /// The Row setter raises no change notice, so assigning it in code does not update the
        /// view. PriceItemSelectionChanged and PriceItemsDelete read whatever row was last
        /// assigned.
        /// </summary>
        private DataRowView _row;
        /// <summary>
        /// 当前选中行内容
        /// </summary>
        public DataRowView Row { get { return _row; } set { _row = value; } }

        /// <summary>
        /// Starts at -1, meaning no item is selected, so the form opens in add mode with IsAdd
        /// visible and IsModify collapsed. The setter re-raises both names so the buttons swap
        /// whenever the index changes.
        /// </summary>
        private int _priceItemSelectedIndex = -1;
        /// <summary>
        /// 选中行索引
        /// </summary>
        public int PriceItemSelectedIndex
        {
            get { return _priceItemSelectedIndex; }
            set
            {
                _priceItemSelectedIndex = value;
                RaisePropertyChanged("PriceItemSelectedIndex");
                RaisePropertyChanged("IsModify");
                RaisePropertyChanged("IsAdd");
            }
        }
        /// <summary>
        /// 修改显示
        /// </summary>
        public string IsModify => PriceItemSelectedIndex != -1 ? "Visible" : "Collapsed";

        /// <summary>
        /// 添加显示
        /// </summary>
        public string IsAdd => PriceItemSelectedIndex == -1 ? "Visible" : "Collapsed";

        private int? _priceId;
        /// <summary>
        /// 当前价格表ID
        /// </summary>
        public int? PriceId { get { return _priceId; } set { _priceId = value; RaisePropertyChanged("PriceId"); } }

        private int? _areaId;
        /// <summary>
        /// 当前分区表ID
        /// </summary>
        public int? AreaId { get { return _areaId; } set { _areaId = value; RaisePropertyChanged("AreaId"); } }



        /// <summary>
        /// 货物类型
        /// </summary>
        private int? _cargoType =1;
        /// <summary>
        /// The backing code starts at 1, so TypePackage is checked initially; the three bool
        /// properties are views of the one code, with 0, 1 and 2 in turn. Setting CargoType raises
        /// only the three radio-button names, not CargoType itself.
        /// </summary>
        public int? CargoType { get { return _cargoType; } set { _cargoType = value; RaisePropertyChanged("TypeFile");
                RaisePropertyChanged("TypePackage");
                RaisePropertyChanged("TypeBag");
            } }

        /// <summary>
        /// A radio button that becomes unchecked passes false, which is ignored. Only the button
        /// passing true changes the code, so switching from package to file leaves the code at 0
        /// whichever of the two setters runs first.
        /// </summary>
        public bool? TypeFile { get { return _cargoType == 0; } set {
                if(value==true)
                {
                    _cargoType = 0;
                }
                RaisePropertyChanged("TypeFile");
                RaisePropertyChanged("TypePackage");
                RaisePropertyChanged("TypeBag");
            } }
        public bool? TypePackage { get { return _cargoType == 1; } set {
                if (value == true)
                {
                    _cargoType = 1;
                }
                RaisePropertyChanged("TypeFile");
                RaisePropertyChanged("TypePackage");
                RaisePropertyChanged("TypeBag");
            } }

        public bool? TypeBag { get { return _cargoType == 2; } set {
                if (value == true)
                {
                    _cargoType = 2;
                }
                RaisePropertyChanged("TypeFile");
                RaisePropertyChanged("TypePackage");
                RaisePropertyChanged("TypeBag");
            } }

        /// <summary>
        /// Nullable index into Area. PriceSelected sets it to 0 after each reload, so the first
        /// zone row is selected.
        /// </summary>
        private int? _areaSelectedIndex;
        public int? AreaSelectedIndex { get { return _areaSelectedIndex; } set { _areaSelectedIndex = value; RaisePropertyChanged("AreaSelectedIndex"); } }

        public SupplierCostManagementViewModel()
        {
            // The permission check runs once per view model instance. PriceAuth mirrors it as a
            // visibility string for controls that depend on the "W_SupplierCost" permission.
            IsDisplayM = UserPermition.HasPermition("W_SupplierCost");

            if (IsDisplayM)
            {
                PriceAuth = "Visible";
            }
            else
            {
                PriceAuth = "Collapsed";
            }

            QueryCommand = new DelegateCommand<string>(Query);
            AreaSelectedCommand = new DelegateCommand(AreaSelected);
            AreaSettingCommand = new DelegateCommand(AreaSetting);
            // Changing cargo type has no handler of its own. It simply reloads the items for the
            // current table, zone and new CargoType.
            CargoTypeSelectedCommand = new DelegateCommand(LoadPriceItem);
            CreateCommand = new DelegateCommand(Create);ModifyCommand = new DelegateCommand(Modify);
            CopyCommand = new DelegateCommand(Copy);
            SaveCommand = new DelegateCommand(Save);
            PriceSelectedCommand = new DelegateCommand(PriceSelected);
            PriceItemSelectionChangedCommand = new DelegateCommand(PriceItemSelectionChanged);
            PriceDeleteCommand = new DelegateCommand(PriceDelete);
            PriceItemsDeleteCommand = new DelegateCommand(PriceItemsDelete);
            DownloadTemplateCommand = new DelegateCommand(DownloadTemplate);
            ImportCommand = new DelegateCommand<string>(Import);
            RefreshCommand = new DelegateCommand(Refresh);
            ClearCommand = new DelegateCommand(Clear);

            // Query matches Action<string>, so no wrapper is needed.
            SearchAction = Query;


            // Fuel fee is multiplied by 100 and suffixed with '%' in SQL, so 0.15 becomes "15%",
            // while null or 0 becomes null. attr_fees is an empty column that Query fills for each
            // row. The t.type=2 filter uses the same type code that Copy sends. Sorting uses
            // Oracle's NLSSORT with a Chinese pinyin collation.
            BaseSql = @"select t.id,
                                   t.name,
                                   t.customs_fee,
                                   (case
                                     when t.fuel_fee is null or t.fuel_fee = 0 then
                                      null
                                     else
                                      (t.fuel_fee * 100) || '%'
                                   end) as fuel_fee,
                                   t.pick_fee,
                                   t.ship_fee,
                                   t.pack_fee,
                                   t.check_fee,
                                   t.other_fee,
                                   null as attr_fees
                              from t_price t where t.type=2 {0}
                             order by nlssort(t.name,'NLS_SORT=SCHINESE_PINYIN_M')";

        }

        
        /// <summary>
        /// Builds and runs the list query, then composes the fee summary column for each row. An
        /// empty or null search string leaves {0} empty, so every t.type=2 row is returned. Create,
        /// Modify, Copy and Refresh call Query("") to reload the unfiltered list this way.
        /// </summary>
        public void Query(string str)        {
            object[] args = null;
            // The search text goes in as a bound parameter; only the fixed clause is formatted
            // into the SQL. For input "abc" the parameter is "%abc%", which matches any name
            // containing abc.
            if (!string.IsNullOrEmpty(str))
            {
                args = new object[] { "%" + str + "%" };
                str = @"and t.name like ?";
            }
            string sql = string.Format( BaseSql,str);
            // The overload without args is used when there is no filter, since the statement then
            // has no placeholder.
            DataTable dt = args == null
                ? DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse)
                : DataRequest.Query(sql, args, DataColumnUtils.IsSelectedDefaultFalse);
            // Each nonzero numeric fee, and the fuel fee when SQL produced text for it, is
            // appended as "label:value", with CRLF between entries. A row whose fees are all null
            // or zero gets an empty string. Example: customs 10 and pick 5 with the rest zero give
            // "<customs label>:10\r\n<pick label>:5".
            foreach(DataRow row in dt.Rows)
            {
                string strAttributeAndFees = "";
                decimal? CUSTOMS_FEE = Converter.Convert<decimal?>(row["CUSTOMS_FEE"]);
                string FUEL_FEE = Converter.Convert<string>(row["FUEL_FEE"]);
                decimal? PICK_FEE = Converter.Convert<decimal?>(row["PICK_FEE"]);
                decimal? SHIP_FEE = Converter.Convert<decimal?>(row["SHIP_FEE"]);
                decimal? PACK_FEE = Converter.Convert<decimal?>(row["PACK_FEE"]);
                decimal? CHECK_FEE = Converter.Convert<decimal?>(row["CHECK_FEE"]);
                decimal? OTHER_FEE = Converter.Convert<decimal?>(row["OTHER_FEE"]);


                // The separator check is skipped only for the customs fee, because it is always
                // the first entry.
                if (CUSTOMS_FEE != null && CUSTOMS_FEE != 0)
                {
                    strAttributeAndFees = strAttributeAndFees +  Language.Get("Lang.CustomsFee") + ":" + CUSTOMS_FEE;
                }
                // Fuel fee arrives as a string from SQL, so it is tested for emptiness instead of
                // zero; SQL has already turned zero into null.
                if (!string.IsNullOrEmpty(FUEL_FEE))
                {
                    if(!string.IsNullOrEmpty(strAttributeAndFees))
                    {
                        strAttributeAndFees = strAttributeAndFees + "\r\n";
                    }
                    strAttributeAndFees = strAttributeAndFees + Language.Get("Lang.FuelFee") + ":" + FUEL_FEE;
                }
                if (PICK_FEE != null && PICK_FEE != 0)
                {
                    if (!string.IsNullOrEmpty(strAttributeAndFees))
                    {
                        strAttributeAndFees = strAttributeAndFees + "\r\n";
                    }
                    strAttributeAndFees = strAttributeAndFees + Language.Get("Lang.PickFee") + ":" + PICK_FEE;
                }
                if (SHIP_FEE != null && SHIP_FEE != 0)
                {
                    if (!string.IsNullOrEmpty(strAttributeAndFees))
                    {
                        strAttributeAndFees = strAttributeAndFees + "\r\n";
                    }
                    strAttributeAndFees = strAttributeAndFees + Language.Get("Lang.ShipFee") + ":" + SHIP_FEE;
                }
                if (PACK_FEE != null && PACK_FEE != 0)
                {
                    if (!string.IsNullOrEmpty(strAttributeAndFees))
                    {
                        strAttributeAndFees = strAttributeAndFees + "\r\n";
                    }
                    strAttributeAndFees = strAttributeAndFees + Language.Get("Lang.PackFee") + ":" + PACK_FEE;
                }
                if (CHECK_FEE != null && CHECK_FEE != 0)
                {
                    if (!string.IsNullOrEmpty(strAttributeAndFees))
                    {
                        strAttributeAndFees = strAttributeAndFees + "\r\n";
                    }
                    strAttributeAndFees = strAttributeAndFees + Language.Get("Lang.CheckFee") + ":" + CHECK_FEE;
                }
                if (OTHER_FEE != null && OTHER_FEE != 0)
                {
                    if (!string.IsNullOrEmpty(strAttributeAndFees))
                    {
                        strAttributeAndFees = strAttributeAndFees + "\r\n";
                    }
                    strAttributeAndFees = strAttributeAndFees + Language.Get("Lang.OtherFee") + ":" + OTHER_FEE;
                }

                // The value is written into the fetched table before it is assigned to Price, so
                // the view receives complete rows in a single notification.
                row["ATTR_FEES"] = strAttributeAndFees;
            }
            Price = dt;
        }

        /// <summary>
        /// Passing Id null opens the edit window for a new price table. The list is reloaded only
        /// when the dialog returns true.
        /// </summary>
        public void Create()
        {
            SupplierCostEditWindow win = new SupplierCostEditWindow();
            (win.DataContext as SupplierCostEditViewModel).Id = null;
            if(win.ShowDialog()==true)
            {
                Query("");
            }
        }
        /// <summary>
        /// Requires a selected table. Unlike Create, it reloads the list however the dialog closes.
        /// </summary>
        public void Modify()
        {
            if(!PriceId.HasValue)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            SupplierCostEditWindow win = new SupplierCostEditWindow();
            (win.DataContext as SupplierCostEditViewModel).Id = PriceId;
            win.ShowDialog();
            Query("");
        }

        /// <summary>
        /// Asks the server to duplicate the selected price table; the returned int? value is not
        /// used here. On success both the item grid and the unfiltered list are reloaded.
        /// </summary>
        public void Copy()
        {
            if(!PriceId.HasValue)
            {
                MessageBox.Show(Language.Get("Lang.Tips.SelectedItemRequired"));
                return;
            }

            var data = new
            {
                priceId = PriceId,
                type = 2
            };

            string json = JsonConvert.SerializeObject(data);
            Result<int?> r = DataRequest.Post<int?>("/price/copy", json);
            if (r.Status == "success")
            {
                Toast.Show(Language.Get("Lang.DoSuccess"));
                // LoadPriceItem still uses the source table's PriceId, AreaId and CargoType,
                // because PriceId is not switched to the copy.
                LoadPriceItem();
                Query("");
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.DoFailed") + " " + r.Message);
            }
        }

        /// <summary>
        /// Opens the zone editor for the selected table. Afterwards it reloads Area through
        /// PriceSelected whatever the dialog result, since the zones may have changed.
        /// </summary>
        public void AreaSetting()
        {
            if(!PriceId.HasValue)
            {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.PriceList"));
                return;
            }
            SupplierCostAreaSettingWindow win = new SupplierCostAreaSettingWindow();
            (win.DataContext as SupplierCostAreaSettingViewModel).Id=PriceId.Value;
            win.ShowDialog();
            PriceSelected();
        }
        public void PriceSelected()
        {
            // Groups t_area rows by area_id and discount and joins each group's names with
            // Oracle's wm_concat, so one grid row lists every name that shares a zone and
            // discount. Discount is rendered like the fuel fee: 0.1 becomes "10%", and null or 0
            // becomes null.
            string sql = @"select t.area_id,wm_concat(t.name) as area_name,
                                   (case
                                     when t.discount is null or t.discount = 0 then
                                      null
                                     else
                                      (t.discount * 100) || '%'
                                   end) as discount from t_area t where t.price_id = ? group by t.area_id,discount";
            Area=DataRequest.Query(sql, new object[] { PriceId },DataColumnUtils.IsSelectedDefaultFalse);
            // Index 0 selects the first zone once the table loads. The index is set to 0 even when
            // Area has no rows.
            AreaSelectedIndex = 0;
        }

        public void AreaSelected()
        {
            LoadPriceItem();
        }

        /// <summary>
        /// Loads the items of one table, zone and cargo type, ordered by begin weight. It uses
        /// whatever PriceId, AreaId and CargoType hold at call time, so callers must set those
        /// first.
        /// </summary>
        public void LoadPriceItem()
        {

            string sql = @"
                        select t.price_id,
                               t.area_id,
                               t.cargo_type,
                               t.id,
                               t.begin_weight,
                               t.end_weight,
                               t.price,
                               t.price_type,
                               t.unit_weight,
                               t.unit_price
                          from t_price_item t
                         where t.price_id = ?
                           and t.area_id = ?
                           and t.cargo_type = ?
                      order by t.begin_weight
                        ";
            PriceItem = DataRequest.Query(sql, new object[] { PriceId, AreaId, CargoType },
                DataColumnUtils.IsSelectedDefaultFalse
                );
        }
        /// <summary>
        /// Copies the selected item into the form fields, or resets them when Row is null.
        /// PriceItemId is the key Save uses to choose update over insert, so resetting it to null
        /// puts Save into add mode.
        /// </summary>
        public void PriceItemSelectionChanged()
        {
            if (Row == null)
            {
                PriceItemId = null;
                // Resetting PriceType to 0 rather than null leaves the total price field showing
                // for a new entry.
                PriceType = 0;
                BeginWeight = null;
                EndWeight = null;
                PriceValue = null;
                UnitWeight = null;
                UnitPrice = null;
            }
            else
            {
                PriceItemId = Converter.Convert<int?>(_row["ID"]);
                PriceType = Converter.Convert<int?>(_row["PRICE_TYPE"]);
                BeginWeight = Converter.Convert<decimal?>(_row["BEGIN_WEIGHT"]);
                EndWeight = Converter.Convert<decimal?>(_row["END_WEIGHT"]);
                PriceValue = Converter.Convert<decimal?>(_row["PRICE"]);
                UnitWeight = Converter.Convert<decimal?>(_row["UNIT_WEIGHT"]);
                UnitPrice = Converter.Convert<decimal?>(_row["UNIT_PRICE"]);
            }

        }

        /// <summary>
        /// Deletes the single item in Row; the payload is a JSON array holding one {"id": n}
        /// object. Any exception, including a failed conversion of ID to long, is caught and shown
        /// in a message box.
        /// </summary>
        public void PriceItemsDelete()
        {
            try
            {
                if (Row == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }

                List<object> data = new List<object>();
                data.Add(new Dictionary<string, long> { { "id", Converter.Convert<long>(Row["ID"]) } });

                string json = JsonConvert.SerializeObject(data);
                Result<int?> r = DataRequest.Post<int?>("/price/deleteItem", json);
                if (r.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.DeleteSuccess"));
                    // PriceId, AreaId and CargoType are taken from the deleted row before
                    // reloading, so the grid refreshes the group that row belonged to even if the
                    // selections changed meanwhile.
                    PriceId = Converter.Convert<int?>(Row["PRICE_ID"]);
                    AreaId = Converter.Convert<int?>(Row["AREA_ID"]);
                    CargoType = Converter.Convert<int?>(Row["CARGO_TYPE"]);
                    LoadPriceItem();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + r.Message);
                }
            }
            catch (Exception e)
            {

                MessageBox.Show(e.Message);
            }

        }

        /// <summary>
        /// Deletes the price table in PriceId and removes its rows from Price locally instead of
        /// re-querying. If PriceId is null, ToString yields an empty string and long.Parse throws
        /// FormatException. The catch then shows that message before any request is sent.
        /// </summary>
        public void PriceDelete()
        {
            try
            {
                List<object> data = new List<object>();
                data.Add(new Dictionary<string, long> { { "id", long.Parse(PriceId.ToString()) } });

                string json = JsonConvert.SerializeObject(data);
                Result<int?> r = DataRequest.Post<int?>("/price/delete", json);
                if (r.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.DeleteSuccess"));
                    // The matches are copied into a list first, because removing rows from the
                    // table while enumerating it would throw.
                    List<DataRow> dataRows = Price.AsEnumerable().Where(i =>
                         Converter.Convert<int?>(i["ID"]) == PriceId).ToList();
                    foreach (DataRow dataRow in dataRows)
                    {
                        Price.Rows.Remove(dataRow);
                    }

                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + r.Message);
                }
            }
            catch (Exception e)
            {

                MessageBox.Show(e.Message);
            }

        }
        /// <summary>
        /// Checks that a table, zone and cargo type are chosen. It then inserts a new item when
        /// PriceItemId is null, or updates that item otherwise, and reloads the grid on success.
        /// </summary>
        public void Save()
        {
            if (!PriceId.HasValue)
            {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.PriceList"));
                return;
            }
            if (!AreaId.HasValue)
            {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.Partition"));
                return;
            }
            if (!CargoType.HasValue)
            {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.CargoType"));
                return;
            }
            if (!PriceItemId.HasValue)
            {
                // For inserts, a null price, unit weight or unit price is sent as 0, while begin
                // weight, end weight and type must be present. The update branch below sends nulls
                // unchanged and skips those checks.
                var data = new
                {
                    priceId = PriceId,
                    areaId = AreaId,
                    cargoType = CargoType,
                    beginWeight = BeginWeight,
                    endWeight = EndWeight,
                    price = PriceValue == null ? 0 : PriceValue,
                    priceType = PriceType,
                    unitWeight = UnitWeight == null ? 0 : UnitWeight,
                    unitPrice = UnitPrice == null ? 0 : UnitPrice,
                    remark="",
                };

                // The checks read the anonymous object's members, which hold the same values as
                // the properties they were taken from.
                if (!data.beginWeight.HasValue)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.WeightBegin"));
                    return;
                }
                if (!data.endWeight.HasValue)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.WeightEnd"));
                    return;
                }
                if (!data.priceType.HasValue)
                {
                    MessageBox.Show("Invalid price type");
                    return;
                }
                string json = JsonConvert.SerializeObject(data);
                Result<int?> r = DataRequest.Post<int?>("/price/addItem", json);
                if (r.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    LoadPriceItem();
                    // After the reload, the form is refilled from Row, or cleared if Row is null,
                    // so the fields match the chosen row again.
                    PriceItemSelectionChanged();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + r.Message);
                }
            }
            else
            {
                var data = new
                {
                    id = PriceItemId,
                    priceId = PriceId,
                    areaId = AreaId,
                    cargoType = CargoType,
                    beginWeight = BeginWeight,
                    endWeight = EndWeight,
                    price = PriceValue,
                    priceType = PriceType,
                    unitWeight = UnitWeight,
                    unitPrice = UnitPrice,
                    remark = "",
                };

                string json = JsonConvert.SerializeObject(data);
                Result<int?> r = DataRequest.Post<int?>("/price/updateItem", json);
                if (r.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    LoadPriceItem();
                    PriceItemSelectionChanged();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + r.Message);
                }
            }

        }
        /// <summary>
        /// Setting the index to -1 swaps the buttons back to add mode through the setter's notices.
        /// It does not itself touch PriceItemId or the form fields.
        /// </summary>
        public void Clear()
        {
            PriceItemSelectedIndex = -1;
        }

        /// <summary>
        /// Reads an Excel sheet into rows and maps each row to an item of the current table and
        /// cargo type. After confirmation it posts them all in one batch request. The zone comes
        /// from each row's AREA_ID cell rather than AreaId, so AreaId is not checked.
        /// </summary>
        public void Import(string type)
        {
            if (!PriceId.HasValue)
            {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.PriceList"));
                return;
            }
            if (!CargoType.HasValue)
            {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.CargoType"));
                return;
            }

            OpenFileDialog op = new OpenFileDialog();
            op.Filter = "Excel文件|*.xls;*.xlsx";//过滤文件类型
            if (op.ShowDialog() == true)
            {
                // Pairs localized header texts with the DataTable column names that the loop below
                // reads. "IsSelected" maps to itself.
                Dictionary<string, string> dicColumns = new Dictionary<string, string>();
                dicColumns.Add("IsSelected", "IsSelected");
                dicColumns.Add(Language.Get("Lang.WeightBegin"),"BEGIN_WEIGHT");
                dicColumns.Add(Language.Get("Lang.WeightEnd"),"END_WEIGHT");
                dicColumns.Add(Language.Get("Lang.Price"),"PRICE");
                dicColumns.Add(Language.Get("Lang.Types"),"PRICE_TYPE");
                dicColumns.Add(Language.Get("Lang.UnitWeight"),"UNIT_WEIGHT");
                dicColumns.Add(Language.Get("Lang.UnitPrice"),"UNIT_PRICE");
                dicColumns.Add(Language.Get("Lang.Partition"),"AREA_ID");
                DataTable dt = new DataTable();
                // "ImportMore" passes "Area" as the third argument to ExcelToTable; any other type
                // passes an empty string.
                if (type == "ImportMore")
                {
                    dt = ExcelHelper.ExcelToTable(op.FileName, dicColumns,"Area");
                }
                else
                {
                    dt = ExcelHelper.ExcelToTable(op.FileName, dicColumns, "");
                }

                // If the sheet yields no rows, the list stays empty, yet the confirmation still
                // appears and an empty array is posted on OK.
                List<object> data = new List<object>();

                foreach (DataRow item in dt.Rows)
                {
                    // The type column holds one of four fixed labels, mapped here to price type
                    // codes 0 to 3 in the same order the visibility properties use. The mapped
                    // value is also written to PriceType, so after an import the entry form shows
                    // the field layout for the last row's type. A blank cell (a merged cell) keeps
                    // the type above it; any other label stops the import before anything is sent.
                    switch (item["PRICE_TYPE"] as string)
                    {
                        case "速查":
                            PriceType = 0;
                            break;
                        case "总乘":
                            PriceType = 1;
                            break;
                        case "递增":
                            PriceType = 2;
                            break;
                        case "直乘":
                            PriceType = 3;
                            break;
                        default:
                            if (string.IsNullOrWhiteSpace(item["PRICE_TYPE"] as string))
                                break;
                            MessageBox.Show(Language.Get("Lang.Validate.InvalidFormat", "Lang.Types"));
                            return;
                    }
                    // Numeric cells, AREA_ID included, go through Converter.Convert<decimal?>.
                    // priceType takes the current PriceType, which holds either the mapped code or
                    // one carried from an earlier row. If the first row's type cell is blank, the
                    // value PriceType had before the import is used.
                    var row = new {
                        priceId = PriceId,
                        areaId = Converter.Convert<decimal?>(item["AREA_ID"]),
                        cargoType = CargoType,
                        beginWeight = Converter.Convert<decimal?>(item["BEGIN_WEIGHT"]),
                        endWeight = Converter.Convert<decimal?>(item["END_WEIGHT"]),
                        price = Converter.Convert<decimal?>(item["PRICE"]),
                        priceType = PriceType,
                        unitWeight = Converter.Convert<decimal?>(item["UNIT_WEIGHT"]),
                        unitPrice = Converter.Convert<decimal?>(item["UNIT_PRICE"]),
                        remark="",
                    };

                    data.Add(row);
                }

                // The prompt appears only after every row has passed the type check. Cancel
                // discards the parsed rows without sending anything.
                MessageBoxResult msgr = MessageBox.Show(Language.Get("Lang.ConfirmExportAll"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (msgr == MessageBoxResult.OK)
                {
                    string json = JsonConvert.SerializeObject(data);
                    Result<int?> r = DataRequest.Post<int?>("/price/addBatchItem", json);
                    if (r.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.SaveSuccess"));
                        LoadPriceItem();
                        PriceItemSelectionChanged();
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + r.Message);
                    }
                }
            }
        }


        /// <summary>
        /// Lets the user pick a template in PriceTemplateWindow and passes its name and file path
        /// to ExportUtils.DownloadTemplate. Nothing happens unless the dialog returns true.
        /// </summary>
        public void DownloadTemplate()
        {
            PriceTemplateWindow win = new PriceTemplateWindow();
            win.ShowDialog();
            if(win.DialogResult==true)
            {
                string workOrderType = (win.DataContext as LineSetting.ViewModels.LC.PriceTemplateViewModel).PriceTemplate;
                string templateName = string.Format("{0}", workOrderType);
                // The path is the process working directory from Directory.GetCurrentDirectory(),
                // followed by \ExcelTemplate\ and the chosen name; for name T it ends in
                // \ExcelTemplate\T. It therefore depends on the working directory, which need not
                // be the executable's folder.
                string excelPath = Directory.GetCurrentDirectory() + string.Format(@"\{0}{1}", "ExcelTemplate\\", workOrderType);

                ExportUtils.DownloadTemplate(templateName,excelPath);
            }
        }

        /// <summary>
        /// Reloads the unfiltered list. Any search text the view still shows is not applied.
        /// </summary>
        public void Refresh()
        {
            Query("");
        }
    }
}
