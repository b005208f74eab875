/*
 * Backs a price maintenance screen that drills down from price lists, to the areas of the chosen
 * price list, to the weight-band price items of the chosen area and cargo type. Reads go through
 * parameterised SQL via DataRequest.Query, and writes are posted as JSON to the /price endpoints.
 * The view feeds selections back through PriceId, AreaId, CargoType and Row, so PriceId must be
 * set before PriceSelected runs, and PriceId, AreaId and CargoType before LoadPriceItem runs.
 * After each write, the affected table is reloaded, or trimmed in place in the case of
 * PriceDelete.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Core.Proxy;
using LineSetting.Utils;
using LineSetting.Views.LC;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace LineSetting.ViewModels
{
    /// <summary>
    /// 此类用于【价格维护界面】
    /// </summary>
    public class PriceListManagementViewModel : NotificationObject
    {
        /// <summary>
        /// 价格子列表中当前被选择索引
        /// </summary>
        private int _priceItemSelectedIndex = -1;

        /// <summary>
        /// 下载模板命令
        /// </summary>
        public DelegateCommand DownloadTemplateCommand { get; private set; }

        /// <summary>
        /// 查询命令
        /// </summary>
        public DelegateCommand<string> QueryCommand { get; private set; }

        /// <summary>
        /// 在价格列表中选中某个价格的时候会执行的命令对象
        /// </summary>

        public DelegateCommand PriceSelectedCommand { get; private set; }

        /// <summary>
        /// 在分区列表中选中某个价格的时候会执行的命令对象
        /// </summary>



        public DelegateCommand AreaSelectedCommand { get; private set; }

        /// <summary>
        /// 提交类型改变的命令
        /// </summary>
        public DelegateCommand CargoTypeSelectedCommand { get; private set; }

        /// <summary>
        /// 创建命令对象
        /// </summary>
        public DelegateCommand CreateCommand { get; private set; }

        /// <summary>
        /// 修改命令对象
        /// </summary>
        public DelegateCommand ModifyCommand { get; private set; }

        /// <summary>
        /// 复制命令对象
        /// </summary>
        public DelegateCommand CopyCommand { get; private set; }

        /// <summary>
        /// 保存命令对象
        /// </summary>
        public DelegateCommand SaveCommand { get; private set; }

        /// <summary> 
        /// 删除价格命令对象
        /// </summary>
        public DelegateCommand PriceDeleteCommand { get; private set; }

        /// <summary>
        /// 删除价格子条目命令对象
        /// </summary>
        public DelegateCommand PriceItemsDeleteCommand { get; private set; }

          

        /// <summary>
        /// Bound to AreaSetting. It opens the area dialog for the selected price list and then
        /// reloads the area table.
        /// </summary>
        public DelegateCommand AreaSettingCommand { get; private set; }

        /// <summary>
        /// 清除命令对象
        /// </summary>
        public DelegateCommand ClearCommand { get; private set; }

        /// <summary>
        /// 价格子条目选择改变的命令对象
        /// </summary>
        public DelegateCommand PriceItemSelectionChangedCommand { get; private set; }

        /// <summary>
        /// 导入命令对象
        /// </summary>
        public DelegateCommand<string> ImportCommand { get; private set; }

        /// <summary>
        /// 最新命令对象
        /// </summary>
        public DelegateCommand RefreshCommand { get; private set; }

        /// <summary>
        /// 查询回调
        /// </summary>
        public Action<string> SearchAction { get; set; }

        /// <summary>
        /// 价格子条目ID
        /// </summary>
        private int? _priceItemId;
        /// <summary>
        /// 价格子条目ID
        /// </summary>
        public int? PriceItemId
        {
            get
            {
                return _priceItemId;
            }
            set
            {
                // A null value sends Save down the create path (/price/addItem). Any other value
                // makes Save update the item with this id (/price/updateItem).
                _priceItemId = value;
                RaisePropertyChanged("PriceItemId");
            }
        }

        /// <summary>
        /// 首价的可见性
        /// </summary>
        public string FirstPriceVisible
        {
            get
            {
                // Each visibility property below is computed from PriceType alone and has no field
                // of its own. A null PriceType collapses every one of them.
                return PriceType == 2 ? "visible" : "Collapsed";
            }
        }

        /// <summary>
        /// 总价的可见性
        /// </summary>
        public string TotalPriceVisible
        {
            get
            {
                // The total price field is shown only for PriceType 0. That is also the type
                // PriceItemSelectionChanged falls back to when no row is selected.
                return PriceType == 0 ? "visible" : "Collapsed";
            }
        }

        /// <summary>
        /// 单价的可见性
        /// </summary>
        public string UnitPriceVisible
        {
            get
            {
                // Types 1, 2 and 3 all use the unit price. For example, PriceType 2 shows first
                // price, unit price and unit weight, but not total price.
                return PriceType == 1 || PriceType == 2 || PriceType == 3 ? "visible" : "Collapsed";
            }
        }

        /// <summary>
        /// 单位重量的可见性
        /// </summary>
        public string UnitWeightVisible
        {
            get
            {
                // This uses the same rule as UnitPriceVisible, so unit weight and unit price
                // always appear and disappear together.
                return PriceType == 1 || PriceType == 2 || PriceType == 3 ? "visible" : "Collapsed";
            }
        }

        /// <summary>
        /// 链加公式的可见性（*CX+DX）
        /// </summary>
        public string AdditionalPriceVisible
        {
            get
            {
                // Only PriceType 3 shows the additional formula inputs, which reuse UnitWeight and
                // UnitPrice as their operands.
                return PriceType == 3 ? "visible" : "Collapsed";
            }
        }


        /// <summary>
        /// 当前的计价类型
        /// 可用于当选择计价类型可用于判断分区的可见性
        /// </summary>
        private int? _priceType;
        public int? PriceType
        {
            get
            {
                return _priceType;
            }
            set
            {
                // The five visibility properties have no setters, so this setter raises them
                // itself. Without these notifications the form would keep the old layout after the
                // type changes.
                _priceType = value;
                RaisePropertyChanged("PriceType");
                RaisePropertyChanged("FirstPriceVisible");
                RaisePropertyChanged("TotalPriceVisible");
                RaisePropertyChanged("UnitPriceVisible");
                RaisePropertyChanged("UnitWeightVisible");
                RaisePropertyChanged("AdditionalPriceVisible");
            }
        }

        /// <summary> 
        /// 开始重量
        /// </summary>
        private decimal? _beginWeight;
        public decimal? BeginWeight
        {
            get
            {
                return _beginWeight;
            }
            set
            {
                _beginWeight = value;
                RaisePropertyChanged("BeginWeight");
            }
        }

        /// <summary>
        /// 结束重量
        /// </summary>
        private decimal? _endWeight;
        public decimal? EndWeight
        {
            get
            {
                return _endWeight;
            }
            set
            {
                _endWeight = value;
                RaisePropertyChanged("EndWeight");
            }
        }

        /// <summary>
        /// 价格
        /// </summary>
        private decimal? _priceValue;
        public decimal? PriceValue
        {
            get
            {
                return _priceValue;
            }
            set
            {
                _priceValue = value;
                RaisePropertyChanged("PriceValue");
            }
        }

        /// <summary>
        /// 单位重量
        /// 同时也作为链加公式中的CX，DX
        /// </summary>
        private decimal? _unitWeight;
        public decimal? UnitWeight
        {
            get
            {
                return _unitWeight;
            }
            set
            {

                _unitWeight = value;
                RaisePropertyChanged("UnitWeight");
            }
        }

        /// <summary>
        /// 单位价格
        /// 同时也作为链加公式中的A，B
        /// </summary>
        private decimal? _unitPrice;
        public decimal? UnitPrice
        {
            get
            {
                return _unitPrice;
            }
            set
            {
                _unitPrice = value;
                RaisePropertyChanged("UnitPrice");
            }
        }

        /// <summary>
        /// 基础查询SQL
        /// </summary>
        public string BaseSql
        {
            // Holds one {0} placeholder. Query fills it with either nothing or a name filter
            // clause before the SQL is sent.
            get; set;
        }

        /// <summary>
        /// 是否具有管理运价的权限
        /// </summary>
        private bool _isDisplayM;
        public bool IsDisplayM
        {
            get
            {
                return _isDisplayM;
            }
            set
            {
                // Set once in the constructor from the "W_Price" permission, together with
                // PriceAuth.
                _isDisplayM = value;
                RaisePropertyChanged("IsDisplayM");
            }

        }

        /// <summary>
        /// 运费查询-->运价管理-->员修改和删除权限
        /// </summary>
        private string _priceAuth;
        public string PriceAuth
        {
            get
            {
                return _priceAuth;
            }
            set
            {
                // Holds the string form of IsDisplayM ("Visible" or "Collapsed") so the view can
                // bind it directly as a visibility.
                _priceAuth = value;
                RaisePropertyChanged("PriceAuth");
            }
        }
        /// <summary>
        /// 当前的价格表查询结果集
        /// </summary>
        private DataTable _price;
        public DataTable Price
        {
            get
            {
                return _price;
            }
            set
            {

                // Query replaces the whole table. PriceDelete instead removes rows from the
                // current table without re-querying.
                _price = value;
                RaisePropertyChanged("Price");
            }
        }

        /// <summary>
        /// 当前价格列表中某个价格所拥有的分区
        /// </summary>
        private DataTable _area;
        public DataTable Area
        {
            get
            {
                return _area;
            }
            set
            {
                // Filled by PriceSelected with one row per distinct area_id, discount and
                // volumetric method for the current PriceId.
                _area = value;
                RaisePropertyChanged("Area");
            }
        }

        /// <summary>
        /// 当前分区中的价格条目
        /// </summary>
        private DataTable _priceItem;
        public DataTable PriceItem
        {
            get
            {
                return _priceItem;
            }
            set
            {
                // Filled by LoadPriceItem. The rows come sorted by begin weight and carry the ID,
                // PRICE_ID, AREA_ID and CARGO_TYPE columns that the delete and edit code read
                // back.
                _priceItem = value;
                RaisePropertyChanged("PriceItem");
            }
        }
        /// <summary>
        /// 当前被选择的价格子条目
        /// </summary>
        private DataRowView _row;
        public DataRowView Row
        {
            get
            {
                return _row;
            }
            set
            {
                // Raises no change notification. PriceItemSelectionChanged and PriceItemsDelete
                // read this value, so the view must set it before invoking either command.
                _row = value;
            }
        }
        /// <summary>
        /// 价格子列表中当前被选择索引--没被选择时为-1
        /// -1时显示“创建”，否则显示“修改”
        /// </summary>
        public int PriceItemSelectedIndex
        {
            get
            {
                return _priceItemSelectedIndex;
            }
            set
            {
                // IsModify and IsAdd are derived from this index, so their notifications are
                // raised here alongside it.
                _priceItemSelectedIndex = value;
                RaisePropertyChanged("PriceItemSelectedIndex");
                RaisePropertyChanged("IsModify");
                RaisePropertyChanged("IsAdd");
            }
        }

        public string IsModify
        {
            // For example, index 3 gives IsModify "Visible" and IsAdd "Collapsed". Index -1
            // reverses both.
            get { return PriceItemSelectedIndex != -1 ? "Visible" : "Collapsed"; }
        }

        public string IsAdd
        {
            // This is always the opposite of IsModify, so exactly one of the two buttons is shown
            // at a time.
            get { return PriceItemSelectedIndex == -1 ? "Visible" : "Collapsed"; }
        }

        /// <summary>
        /// 价格Id
        /// 
        /// </summary>
        private int? _priceId;
        public int? PriceId
        {
            get
            {
                return _priceId;
            }
            set
            {

                // Used as a query parameter by PriceSelected and LoadPriceItem, and required by
                // Save, Modify, Copy, AreaSetting, Import and PriceDelete.
                _priceId = value;
                RaisePropertyChanged("PriceId");
            }
        }

        /// <summary>
        /// 分区Id
        /// </summary>
        private int? _areaId;
        public int? AreaId
        {
            get
            {
                return _areaId;
            }
            set
            {

                // This is the second key for LoadPriceItem. Save requires it, but Import takes the
                // area from each spreadsheet row instead.
                _areaId = value;
                RaisePropertyChanged("AreaId");
            }
        }

        /// <summary>
        /// 提交类型
        /// </summary>
        private int? _cargoType = 1;
        /// <summary>
        /// The backing field starts at 1, so TypePackage is checked when the screen opens. The
        /// setter raises only the three radio flags, not "CargoType" itself.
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
                RaisePropertyChanged(nameof(TypeFile));
                RaisePropertyChanged(nameof(TypePackage));
                RaisePropertyChanged(nameof(TypeBag));
            }
        }

        /// <summary>
        /// 文件类型
        /// </summary>
        public bool? TypeFile
        {
            get
            {
                return _cargoType == 0;
            }
            set
            {
                // Only a true value changes the type. When a radio group unchecks one button
                // (value false), the code set by the newly checked button is left as it is.
                if (value == true)
                {
                _cargoType = 0;
                }
                RaisePropertyChanged(nameof(TypeFile));
                RaisePropertyChanged(nameof(TypePackage));
                RaisePropertyChanged(nameof(TypeBag));
            }
        }

        /// <summary>
        /// 包裹类型
        /// </summary>
        public bool? TypePackage
        {
            get
            {
                return _cargoType == 1;
            }
            set
            {
                // For example, checking this button sets the code to 1. TypeFile and TypeBag then
                // read false, because each flag compares the same field.
                if (value == true)
                {
                _cargoType = 1;
                }
                RaisePropertyChanged(nameof(TypeFile));
                RaisePropertyChanged(nameof(TypePackage));
                RaisePropertyChanged(nameof(TypeBag));
            }
        }

        /// <summary>
        /// 自定义物品类型
        /// </summary>
        public bool? TypeBag
        {
            get
            {
                return _cargoType == 2;
            }
            set
            {
                // This sets the code to 2, the third value that LoadPriceItem and Import send as
                // cargo_type.
                if (value == true)
                {
                _cargoType = 2;
                }
                RaisePropertyChanged(nameof(TypeFile));
                RaisePropertyChanged(nameof(TypePackage));
                RaisePropertyChanged(nameof(TypeBag));
            }
        }

        /// <summary>
        /// 当前价格列表中被选择的分区索引--没被选择时为-1
        /// </summary>
        private int? _areaSelectedIndex;
        public int? AreaSelectedIndex
        {
            get
            {
                return _areaSelectedIndex;
            }
            set
            {
                // PriceSelected resets this to 0 after loading areas, so the first area row
                // becomes the selected one.
                _areaSelectedIndex = value;
                RaisePropertyChanged("AreaSelectedIndex");
            }
        }



        /// <summary>
        /// 构造函数
        /// </summary>
        public PriceListManagementViewModel()
        {
            //根据权限判断按钮的可见性
            IsDisplayM = UserPermition.HasPermition("W_Price");
            // The "W_Price" permission decides whether the management buttons bound to PriceAuth
            // are visible.
            if (IsDisplayM)
            {
                PriceAuth = "Visible";
            }
            else
            {
                PriceAuth = "Collapsed";
            }

            // Each command wraps a public method of this class. Query and Import take the command
            // parameter as their string argument.
            this.QueryCommand = new DelegateCommand<string>(this.Query);
            this.CreateCommand = new DelegateCommand(this.Create);
            this.ModifyCommand = new DelegateCommand(this.Modify);
            this.SaveCommand = new DelegateCommand(this.Save);
            this.CopyCommand = new DelegateCommand(this.Copy);
            this.PriceSelectedCommand = new DelegateCommand(this.PriceSelected);
            this.AreaSelectedCommand = new DelegateCommand(this.AreaSelected);
            this.AreaSettingCommand = new DelegateCommand(this.AreaSetting);
            this.PriceDeleteCommand = new DelegateCommand(this.PriceDelete);
            this.PriceItemSelectionChangedCommand = new DelegateCommand(this.PriceItemSelectionChanged);
            this.PriceItemsDeleteCommand = new DelegateCommand(this.PriceItemsDelete);
            this.DownloadTemplateCommand = new DelegateCommand(this.DownloadTemplate);
            this.ImportCommand = new DelegateCommand<string>(this.Import);
            this.RefreshCommand = new DelegateCommand(this.Refresh);
            this.ClearCommand = new DelegateCommand(this.Clear);
            // Changing the cargo type reloads the item list directly, using the current PriceId
            // and AreaId with the new CargoType.
            this.CargoTypeSelectedCommand = new DelegateCommand(this.LoadPriceItem);
            // Lets outer code run a search without going through QueryCommand.
            this.SearchAction = this.Query;



            // Returns each type-1 price list together with the user and date of its most recently
            // modified item. That item is picked by row_number over modify_date desc, rn = 1. The
            // (+) outer join keeps price lists that have no items, leaving modify_user and
            // modify_date null for them. A fuel fee of 0.15 is rendered as the text "15%", and
            // null or 0 becomes null. attr_fees is a null placeholder that Query fills in. Names
            // are sorted in pinyin order.
            string tmpSql = @"select t.id,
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
                                       null as attr_fees,
                                       pi.modify_user,
                                       pi.modify_date
                                  from t_price t,
                                       (select *
                                                  from ( select pi.price_id,
                                                pi.modify_user,
                                                pi.modify_date,
                                                row_number() over(partition by pi.price_id order by pi.modify_date desc) rn
                                           from T_PRICE_ITEM pi)
                                                 where rn = 1) pi
                                 where t.id = pi.price_id(+)
                                   and t.type = 1 {0} order by nlssort(t.name,'NLS_SORT=SCHINESE_PINYIN_M')";
            this.BaseSql = tmpSql;

        }

        /// <summary>
        /// 查询价格表列表
        /// </summary>
        /// <param name="str">如果输入框不为空则填入查询参数</param>
        public void  Query(string str)
        {
            //生成sql
            object[] args = null;
            // The search text is bound as a parameter and never put into the SQL string. For
            // example, "ab" becomes the argument "%ab%", and {0} becomes "and t.name like ?".
            if (!string.IsNullOrEmpty(str))
            {
                args = new object[] { "%" + str + "%" };
                str = "and t.name like ?";
            }
            
            
            // When str is null or empty, {0} formats to nothing, so the query returns every type-1
            // price list.
            string sql = string.Format(BaseSql, str);
            //查询
            DataTable priceList = args == null
                ? DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse)
                : DataRequest.Query(sql, args, DataColumnUtils.IsSelectedDefaultFalse);

            //生成其他附加费
            foreach (DataRow item in priceList.Rows)
            {

                // Builds the text shown in ATTR_FEES. Each fee that is non-zero and non-null is
                // added as a localized label, a colon and the value. A line break is inserted only
                // when text is already present, so the result has no leading break.
                string str1 = "";
                decimal? customFee = Converter.Convert<decimal?>(item["CUSTOMS_FEE"]);
                // Read as a string because the SQL already turned the fuel fee into a percentage.
                // An empty result here means it was null or zero.
                string fuelFee = Converter.Convert<string>(item["FUEL_FEE"]);
                decimal? pickFee = Converter.Convert<decimal?>(item["PICK_FEE"]);
                decimal? shipFee = Converter.Convert<decimal?>(item["SHIP_FEE"]);
                decimal? packFee = Converter.Convert<decimal?>(item["PACK_FEE"]);
                decimal? checkFee = Converter.Convert<decimal?>(item["CHECK_FEE"]);
                decimal? otherFee = Converter.Convert<decimal?>(item["OTHER_FEE"]);
                // For example, customs fee 10 with pick fee 5, and every other fee zero, produces
                // two lines: the customs label with 10, then the pick label with 5.
                if (customFee != null && customFee != 0)
                {
                    str1 += Language.Get("Lang.CustomsFee") + ":" + customFee;
                }
                if (!string.IsNullOrEmpty(fuelFee))
                {
                    if (!string.IsNullOrEmpty(str1))
                    {
                        str1 += "\r\n";
                    }
                    str1 += Language.Get("Lang.FuelFee") + ":" + fuelFee;
                }
                if (pickFee != null && pickFee != 0)
                {
                    if (!string.IsNullOrEmpty(str1))
                    {
                        str1 += "\r\n";
                    }

                    str1 += Language.Get("Lang.PickFee") + ":" + pickFee;
                }
                if (shipFee != null && shipFee != 0)
                {
                    if (!string.IsNullOrEmpty(str1))
                    {
                        str1 += "\r\n";
                    }
                    str1 += Language.Get("Lang.ShipFee") + ":" + shipFee;
                }
                if (packFee != null && packFee != 0)
                {
                    if (!string.IsNullOrEmpty(str1))
                    {
                        str1 += "\r\n";
                    }
                    str1 += Language.Get("Lang.PackFee") + ":" + packFee;
                }
                if (checkFee != null && checkFee != 0)
                {
                    if (!string.IsNullOrEmpty(str1))
                    {
                        str1 += "\r\n";
                    }
                    str1 += Language.Get("Lang.CheckFee") + ":" + checkFee;
                }
                if (otherFee != null && otherFee != 0)
                {
                    if (!string.IsNullOrEmpty(str1))
                    {
                        str1 += "\r\n";
                    }
                    str1 += Language.Get("Lang.OtherFee") + ":" + otherFee;
                }
                // Overwrites the null placeholder column from the SQL in the same row.
                item["ATTR_FEES"] = str1;
            }
            // Assigned only after every row is filled, so the view receives the finished table in
            // a single change notification.
            this.Price = priceList;
            
        }

        /// <summary>
        /// 选择价格的时候调用该函数
        /// </summary>
        public void PriceSelected()
        {
            // wm_concat joins the names of the rows that share an area_id, discount and volumetric
            // method into one area_name. The discount is shown as a percentage in the same way as
            // the fuel fee.
            string sql = @"select t.area_id,wm_concat(t.name) as area_name,
                                   (case
                                     when t.discount is null or t.discount = 0 then
                                      null
                                     else
                                      (t.discount * 100) || '%'
                                   end) as discount,
                                     t.VOLUMETRIC_METHOD from t_area t where t.price_id = ? group by t.area_id,t.discount,t.VOLUMETRIC_METHOD";

            // Requires PriceId to be set beforehand. The price list selection in the view is
            // expected to have updated it.
            this.Area = DataRequest.Query(sql, new object[] { this.PriceId }, DataColumnUtils.IsSelectedDefaultFalse);
            AreaSelectedIndex = 0;

        }


        /// <summary>
        /// 选择分区的时候调用该函数
        /// </summary>
        public void AreaSelected()
        {
            // Selecting an area only reloads the items. AreaId itself is expected to be updated by
            // the view.
            this.LoadPriceItem();
        }

        /// <summary>
        /// 加载当前分区下的所有价格条目
        /// </summary>
        public void LoadPriceItem()
        {
            // The items are filtered by all three keys, in the order of the parameter array below,
            // and sorted by begin weight so the bands read in ascending order.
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

            // The argument order must match the three placeholders: price_id, area_id, cargo_type.
            this.PriceItem = DataRequest.Query(sql, new object[] { this.PriceId, this.AreaId, this.CargoType }, DataColumnUtils.IsSelectedDefaultFalse);

        }



        /// <summary>
        /// 改变价格子条目中选择对象的时候调用该函数
        /// </summary>
        public void PriceItemSelectionChanged()
        {
            // With no selected row, the form is reset for a new entry. PriceItemId becomes null,
            // so Save creates an item, and PriceType 0 shows only the total price field.
            if (Row == null)
            {
                PriceItemId = null;
                PriceType = 0;
                BeginWeight = null;
                EndWeight = null;
                PriceValue = null;
                UnitWeight = null;
                UnitPrice = null;
                return;
            }

            // Copies the selected item into the form fields. Setting PriceType here also refreshes
            // all five visibility properties.
            PriceItemId = Converter.Convert<int?>(_row["ID"]);
            PriceType = Converter.Convert<int?>(_row["PRICE_TYPE"]);
            BeginWeight = Converter.Convert<decimal?>(_row["BEGIN_WEIGHT"]);
            EndWeight = Converter.Convert<decimal?>(_row["END_WEIGHT"]);
            PriceValue = Converter.Convert<decimal?>(_row["PRICE"]);
            UnitWeight = Converter.Convert<decimal?>(_row["UNIT_WEIGHT"]);
            UnitPrice = Converter.Convert<decimal?>(_row["UNIT_PRICE"]);
        }


        /// <summary>
        /// 保存（修改或者保存）
        /// </summary>
        public void Save()
        {

            // PriceId, AreaId and CargoType are checked in this order. The first one missing
            // produces a message and stops the save.
            if (PriceId == null)
            {
                System.Windows.MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.PriceList"));
                return;
            }

            if (AreaId == null)
            {
                System.Windows.MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.Partition"));
                return;
            }

            if (CargoType == null)
            {
                System.Windows.MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.CargoType"));
                return;
            }

            // Create path. Null price, unit weight and unit price are sent as 0, while begin
            // weight, end weight and price type are required.
            if(PriceItemId == null)
            {//没有选择则创建
                //组合保存价格参数
                var param = new
                {
                    priceId = PriceId,
                    areaId = AreaId,
                    cargoType = CargoType,
                    beginWeight = BeginWeight,
                    endWeight = EndWeight,
                    priceValue = PriceValue == null? 0 : PriceValue,
                    priceType = PriceType,
                    unitWeight = UnitWeight == null ? 0 : UnitWeight,
                    unitPrice = UnitPrice == null ? 0 : UnitPrice,
                    IsBaseProcedure = ""
                };
                //检测保存价格参数
                if (param.beginWeight == null)
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.WeightBegin"));
                    return;
                }

                if (param.endWeight == null)
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.WeightEnd"));
                    return;
                }

                // PriceType is null only when a selected row had a null PRICE_TYPE, because
                // clearing the selection sets it to 0.
                if (param.priceType == null)
                {
                    System.Windows.MessageBox.Show("Invalid price type");
                    return;
                }

                //系列化成JSON
                string jsonParam = JsonConvert.SerializeObject(param);
                //发送Post请求
                var result = DataRequest.Post<int?>("/price/addItem", jsonParam);
                // The response status is compared with the exact string "success". Any other
                // status shows the server message.
                if (result.Status == "success")
                {//成功
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    //刷新界面
                    LoadPriceItem();
                    // After reloading, the form is resynchronised with whatever Row now refers to.
                    this.PriceItemSelectionChanged();
                }
                else
                {//失败
                    System.Windows.MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + result.Message);
                }

            }
            else
            {//选择了则修改
                //组合保存价格参数
                var param = new
                {
                    id = PriceItemId,
                    priceId = PriceId,
                    areaId = AreaId,
                    cargoType = CargoType,
                    beginWeight = BeginWeight,
                    endWeight = EndWeight,
                    priceValue = PriceValue,
                    priceType = PriceType,
                    unitWeight = UnitWeight,
                    unitPrice = UnitPrice,
                    IsBaseProcedure = ""
                };
                //系列化成JSON
                string jsonParam = JsonConvert.SerializeObject(param);

                var result = DataRequest.Post<int?>("/price/updateItem", jsonParam);
                if (result.Status == "success")
                {

                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    //刷新界面
                    LoadPriceItem();
                    this.PriceItemSelectionChanged();
                }
                else
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + result.Message);

                }
            }
           


            
        }

        /// <summary>
        /// 清除
        /// </summary>
        public void Clear()
        {
            // Only resets the index, which switches the button from modify to create. The form
            // fields and PriceItemId change only when PriceItemSelectionChanged runs.
            this.PriceItemSelectedIndex = -1;
        }


        /// <summary>
        /// 创建
        /// </summary>
        public void Create()
        {
            // A null Id puts the edit dialog into new-list mode. The list is reloaded only when
            // the dialog returns true.
            PriceListEditWindow window = new PriceListEditWindow();

            ( window.DataContext as PriceListEditViewModel).Id = null;
            if (window.ShowDialog() == true)
            {
                this.Query("");
            }
           
        }

        /// <summary>
        /// 修改
        /// </summary>
        public void Modify()
        {
            if (this.PriceId == null)
            {
                System.Windows.MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }

            // Unlike Create, the list is reloaded whatever the dialog result.
            PriceListEditWindow window = new PriceListEditWindow();
            (window.DataContext as PriceListEditViewModel).Id = this.PriceId;
            
            window.ShowDialog();
            this.Query("");
        }

        /// <summary>
        /// 复制
        /// </summary>
        public void Copy()
        {
            if (this.PriceId == null)
            {
                System.Windows.MessageBox.Show(Language.Get("Lang.Tips.SelectedItemRequired"));
                return;
            }

            // The copy request always sends priceType 1, the same type that BaseSql lists, so the
            // copy shows up after the reload.
            var param = new
            {
                priceId = this.PriceId,
                priceType = 1,
            };

            string jsonParam = JsonConvert.SerializeObject(param);

            var result = DataRequest.Post<int?>("/price/copy", jsonParam);

            if (result.Status == "success")
            {
                Toast.Show(Language.Get("Lang.DoSuccess"));
                //刷新界面
                this.Query("");


            }
            else
            {
              
                System.Windows.MessageBox.Show(Language.Get("Lang.DoFailed") + " " + result.Message);
            }
        }

        /// <summary>
        /// 分区设置
        /// </summary>
        public void AreaSetting()
        {
            if (this.PriceId == null)
            {
                System.Windows.MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.PriceList"));
                return;
            }

            // Opens the area dialog for this price list. When it closes, the area table is
            // reloaded with PriceSelected, whatever the dialog result.
            PriceListAreaSettingWindow window = new PriceListAreaSettingWindow();
            (window.DataContext as PriceListAreaSettingViewModel).Id = this.PriceId.Value;
            window.ShowDialog();
            this.PriceSelected();
        }




        /// <summary>
        /// 删除价格
        /// </summary>

        public void PriceDelete()
        {
            try
            {
                var list = new List<object>();
                var param = new Dictionary<string, long>();
                // The payload is a JSON array with one {"id": n} object. If PriceId is null,
                // ToString gives an empty string, long.Parse throws, and the catch below shows the
                // exception message.
                param.Add("id", long.Parse(PriceId.ToString()));
                list.Add(param);

                //系列化成JSON
                string jsonParam = JsonConvert.SerializeObject(list);

                // The user must confirm with OK. Cancel returns before anything is posted.
                var dr = System.Windows.MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Permission.R_Price"), Language.Get("Lang.Title.Alert"), System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question ) ;
                if (dr == System.Windows.MessageBoxResult.OK)
                {
                    var result = DataRequest.Post<int?>("/price/delete", jsonParam);


                    if (result.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.DeleteSuccess"));
                        //删除视图中的所有选择项
                        var selectedCollection = Price.AsEnumerable().Where(i => Converter.Convert<int?>(i["ID"]) == PriceId).ToList();
                        foreach (var item in selectedCollection)
                        {
                            Price.Rows.Remove(item);
                        }
                    }
                    else
                    {

                        System.Windows.MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + result.Message);
                    }

                }
                else {
                    return;
                }
                

            }
            catch (Exception ex)
            {
                // Covers parse errors as well as failures inside DataRequest, Converter or the row
                // removal.
                System.Windows.MessageBox.Show(ex.Message);
            }

        }


        /// <summary>
        /// 删除价格子条目
        /// </summary>

        public void PriceItemsDelete()
        {
            try
            {
                //获取当前行
                if (this.Row == null)
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }

                // The same one-element id array as PriceDelete, but no confirmation is asked
                // before posting.
                var list = new List<object>();
                var param = new Dictionary<string, long>();
                param.Add("id", Converter.Convert<long>(this.Row["ID"]));
                list.Add(param);

                //系列化成JSON
                string jsonParam = JsonConvert.SerializeObject(list);

                var result = DataRequest.Post<int?>("/price/deleteItem", jsonParam);

                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.DeleteSuccess"));
                    //刷新界面
                    this.PriceId = Converter.Convert<int?>(this.Row["PRICE_ID"]);
                    this.AreaId = Converter.Convert<int?>(this.Row["AREA_ID"]);
                    this.CargoType = Converter.Convert<int?>(this.Row["CARGO_TYPE"]);
                    this.LoadPriceItem();
                }
                else
                {
  
                    System.Windows.MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + result.Message);
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// 导入（修改或者保存）
        /// </summary>
        public void Import(string type)
        {
            

            // Only PriceId and CargoType are required. AreaId is not, because each imported row
            // carries its own AREA_ID.
            if (PriceId == null)
            {
                System.Windows.MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.PriceList"));
                return;
            }

            if (CargoType == null)
            {
                System.Windows.MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.CargoType"));
                return;
            }


            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Excel文件|*.xls;*.xlsx";
            if (openFileDialog.ShowDialog() == true)
            {
                // Maps the localized column headers expected in the sheet to the column names that
                // the loop below reads.
                var dic = new Dictionary<string, string>();
                dic.Add("IsSelected", "IsSelected");
                dic.Add(Language.Get("Lang.WeightBegin"), "BEGIN_WEIGHT");
                dic.Add(Language.Get("Lang.WeightEnd"), "END_WEIGHT");
                dic.Add(Language.Get("Lang.Price"), "PRICE");
                dic.Add(Language.Get("Lang.Types"), "PRICE_TYPE");
                dic.Add(Language.Get("Lang.UnitWeight"), "UNIT_WEIGHT");
                dic.Add(Language.Get("Lang.UnitPrice"), "UNIT_PRICE");
                dic.Add(Language.Get("Lang.Partition"), "AREA_ID");
                DataTable dt = new DataTable();
                // "ImportMore" passes "Area" as the third argument to ExcelHelper.ExcelToTable,
                // and every other type passes an empty string. Both paths then read AREA_ID from
                // each row.
                if (type == "ImportMore")
                {//如果包含分区
                    dt = ExcelHelper.ExcelToTable(openFileDialog.FileName, dic, "Area");
                    
                }
                else {//如果不包含分区
                    dt = ExcelHelper.ExcelToTable(openFileDialog.FileName, dic, "");
                }

                var list = new List<object>();
                foreach (DataRow dr in dt.Rows)
                {
                    // Maps the type text in the sheet to PriceType codes 0–3. Empty text leaves
                    // PriceType as it already is, from the previous row or the current selection;
                    // unknown text stops the import. Each row's code goes into its payload.
                    switch (dr["PRICE_TYPE"] as string)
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
                            // Whitespace-only text counts as empty here too, so the previous
                            // PriceType carries over to this row.
                            if (string.IsNullOrWhiteSpace(dr["PRICE_TYPE"] as string))
                                break;
                            System.Windows.MessageBox.Show(Language.Get("Lang.Validate.InvalidFormat", "Lang.Types"));
                            // Returning here discards every row collected so far, because nothing
                            // is posted until after the loop. PriceType keeps the last value the
                            // loop set.
                            return;
                    }

                    // Each row becomes one payload. Cells that are empty or fail to convert go
                    // through Converter to nullable values, and the weights are not checked here.
                    var param = new
                    {
                        priceId = PriceId,
                        areaId = Converter.Convert<decimal?>(dr["AREA_ID"]),
                        cargoType = CargoType,
                        beginWeight = Converter.Convert<decimal?>(dr["BEGIN_WEIGHT"]),
                        endWeight = Converter.Convert<decimal?>(dr["END_WEIGHT"]),
                        priceValue = Converter.Convert<decimal?>(dr["PRICE"]),
                        priceType = PriceType,
                        unitWeight = Converter.Convert<decimal?>(dr["UNIT_WEIGHT"]),
                        unitPrice = Converter.Convert<decimal?>(dr["UNIT_PRICE"]),
                        IsBaseProcedure = ""
                    };
                    list.Add(param);
                }

               
                // One OK or Cancel prompt covers the whole batch. Cancel drops every parsed row
                // without posting.
                var dr1 = System.Windows.MessageBox.Show(Language.Get("Lang.ConfirmExportAll"), Language.Get("Lang.Title.Alert"), System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question);
                if (dr1 == System.Windows.MessageBoxResult.OK)
                {
                    //系列化成JSON
                    string jsonParam = JsonConvert.SerializeObject(list);
                    //发送post请求
                    var result = DataRequest.Post<int?>("/price/addBatchItem", jsonParam);
                    //检验响应参数
                    if (result.Status == "success")
                    {//如果成功
                        Toast.Show(Language.Get("Lang.SaveSuccess"));
                        //刷新界面
                        LoadPriceItem();
                        this.PriceItemSelectionChanged();
                    }
                    else
                    {//如果失败
                        System.Windows.MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + result.Message);
                    }
                }
                   
                
            }


        }


        /// <summary>
        /// 下载模板
        /// </summary>
        public void DownloadTemplate()
        {
            PriceTemplateWindow window = new PriceTemplateWindow();
            window.ShowDialog();

            if (window.DialogResult == true)
            {
                // The dialog's view model supplies the template file name.
                string downTemplate = (window.DataContext as ViewModels.LC.PriceTemplateViewModel).PriceTemplate;


                string fileName = string.Format("{0}", downTemplate);
                // The template is read from the ExcelTemplate folder under the current working
                // directory. For a template name "t.xlsx", the path is the current directory
                // followed by "\ExcelTemplate\t.xlsx".
                string path = Environment.CurrentDirectory + string.Format(@"\{0}{1}", @"ExcelTemplate\", downTemplate);

                // fileName is the template name itself and is passed along with the full source
                // path.
                ExportUtils.DownloadTemplate(fileName, path);
            }
        }

        /// <summary>
        /// 刷新
        /// </summary>
        public void Refresh()
        {
            // An empty filter leaves {0} blank, so every type-1 price list is reloaded.
            this.Query("");
        }
    }
}
