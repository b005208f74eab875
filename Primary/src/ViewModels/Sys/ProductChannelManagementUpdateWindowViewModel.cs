/*
 * Backs the add/edit dialog for one product channel. Query picks which save button to show from
 * the user's permissions, loads the channel row into bindable properties, and loads its linked
 * countries into DataTable. The user then edits fields, rule scripts and the country list, and
 * Update posts everything to the server. A null Id means a new channel: Query turns it into 0, and
 * Update treats 0 or null as an add and any other value as an update. Query has to run before the
 * country commands, because DesSelectionChanged, DeleteCountry and Update all read DataTable, and
 * only Query assigns it.
 */
using Controls;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Utils;
using Primary.Views.Sys;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace Primary.ViewModels.Sys
{
    /// <summary>
    /// Each property setter stores the value and then raises PropertyChanged with the property's
    /// own name, so dialog bindings refresh. No setter compares old and new values, so assigning an
    /// unchanged value still notifies.
    /// </summary>
    class ProductChannelManagementUpdateWindowViewModel : NotificationObject
    {

        #region command
        /// <summary>
        /// Opens the rule editor that edits PriceRule, TariffFeeRule and TaxRefundFeeRule together.
        /// </summary>
        public DelegateCommand PriceRuleCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        /// <summary>
        /// UpdateCommand and SaveCommand both run Update. The window parameter lets Update set
        /// DialogResult on success, which closes the dialog.
        /// </summary>
        public DelegateCommand<Window> UpdateCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; private set; }
        /// <summary>
        /// Closes the window without setting DialogResult, so nothing is saved.
        /// </summary>
        public DelegateCommand<Window> CloseCommand { get; private set; }
        /// <summary>
        /// Filters the country drop-down from the text in Des.
        /// </summary>
        public DelegateCommand SelectDesCommand { get; private set; }
        public DelegateCommand DeleteCountryCommand { get; private set; }
        /// <summary>
        /// Appends the country picked in the drop-down to DataTable.
        /// </summary>
        public DelegateCommand DesSelectionChangedCommand { get; private set; }
        public DelegateCommand OrderValidatedCommand { get; private set; }//弹出验证脚本框

        #endregion

        #region parameter

        /// <summary>
        /// Sent to the server under the key "Validate". Query loads it from VALIDATED and uses "0"
        /// when that column is null.
        /// </summary>
        private int? _validated;
        public int? Validated
        { 
            get { return _validated; } 
            set { 
                _validated = value;
                this.RaisePropertyChanged("Validated");
            } 
        }

        /// <summary>
        /// 渠道ID
        /// </summary>
        private long? _id;
        /// <summary>
        /// Null before Query for a new channel. Query replaces null with 0, and Update posts to the
        /// add endpoint for null or 0 and to the update endpoint otherwise.
        /// </summary>
        public long? Id
        {
            get { return _id; }
            set
            {
                this._id = value;
                this.RaisePropertyChanged("Id");
            }
        }

        /// <summary>
        /// 状态
        /// </summary>
        private int? _status;
        public int? Status
        {
            get { return _status; }
            set
            {
                this._status = value;
                this.RaisePropertyChanged("Status");
            }
        }

        /// <summary>
        /// 渠道代码
        /// </summary>
        private string _code;
        public string Code
        {
            get { return _code; }
            set
            {
                this._code = value;
                this.RaisePropertyChanged("Code");
            }
        }

        /// <summary>
        /// 渠道分类
        /// </summary>
        private int? _type;
        public int? Type
        {
            get { return _type; }
            set
            {
                this._type = value;
                this.RaisePropertyChanged("Type");
            }
        }

        /// <summary>
        /// 递送方式
        /// </summary>
        private int? _deliveryType;
        public int? DeliveryType
        {
            get { return _deliveryType; }
            set
            {
                this._deliveryType = value;
                this.RaisePropertyChanged("DeliveryType");
            }
        }


        /// <summary>
        /// 渠道名称
        /// </summary>
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                this._name = value;
                this.RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        /// 国家ID
        /// </summary>
        private long? _countryId;
        /// <summary>
        /// Set by the drop-down selection, and DesSelectionChanged looks it up in DataDes. It is
        /// also sent in the save payload, but Query does not load it from the channel row.
        /// </summary>
        public long? CountryId
        {
            get { return _countryId; }
            set
            {
                this._countryId = value;
                this.RaisePropertyChanged("CountryId");
            }
        }

        /// <summary>
        /// 是否记收
        /// </summary>
        private int? _isCharge;
        public int? IsCharge
        {
            get { return _isCharge; }
            set
            {
                this._isCharge = value;
                this.RaisePropertyChanged("IsCharge");
            }
        }

        /// <summary>
        /// 描述
        /// </summary>
        private string _instructions;
        public string Instructions
        {
            get { return _instructions; }
            set
            {
                this._instructions = value;
                this.RaisePropertyChanged("Instructions");
            }
        }

        /// <summary>
        /// 提取时间
        /// </summary>
        private string _extractionTime;
        public string ExtractionTime
        {
            get { return _extractionTime; }
            set
            {
                this._extractionTime = value;
                this.RaisePropertyChanged("ExtractionTime");
            }
        }

        /// <summary>
        /// 备注
        /// </summary>
        private string _memo;
        public string Memo
        {
            get { return _memo; }
            set
            {
                this._memo = value;
                this.RaisePropertyChanged("Memo");
            }
        }

        /// <summary>
        /// 创建人
        /// </summary>
        private string _createUser;
        public string CreateUser
        {
            get { return _createUser; }
            set
            {
                this._createUser = value;
                this.RaisePropertyChanged("CreateUser");
            }
        }

        /// <summary>
        /// 修改人
        /// </summary>
        private string _modifyUser;
        public string ModifyUser
        {
            get { return _modifyUser; }
            set
            {
                this._modifyUser = value;
                this.RaisePropertyChanged("ModifyUser");
            }
        }

        /// <summary>
        /// 创建时间
        /// </summary>
        private DateTime? _createDate;
        public DateTime? CreateDate
        {
            get { return _createDate; }
            set
            {
                this._createDate = value;
                this.RaisePropertyChanged("CreateDate");
            }
        }

        /// <summary>
        /// 修改时间
        /// </summary>
        private DateTime? _modifyDate;
        public DateTime? ModifyDate
        {
            get { return _modifyDate; }
            set
            {
                this._modifyDate = value;
                this.RaisePropertyChanged("ModifyDate");
            }
        }


        /// <summary>
        /// 新增显示
        /// </summary>
        private string _isShowBtn1;
        /// <summary>
        /// Holds a VisibilityModel value. Query sets it to visible only for a new channel (null Id)
        /// when the user has the add permission.
        /// </summary>
        public string IsShowBtn1
        {
            get { return _isShowBtn1; }
            set
            {
                this._isShowBtn1 = value;
                this.RaisePropertyChanged("IsShowBtn1");
            }
        }

        /// <summary>
        /// 更新显示
        /// </summary>
        private string _isShowBtn2;
        /// <summary>
        /// Holds a VisibilityModel value. Query sets it to visible only for an existing channel
        /// when the user has the update permission.
        /// </summary>
        public string IsShowBtn2
        {
            get { return _isShowBtn2; }
            set
            {
                this._isShowBtn2 = value;
                this.RaisePropertyChanged("IsShowBtn2");
            }
        }


        /// <summary>
        /// 国家代码
        /// </summary>
        private string _des;
        /// <summary>
        /// Search text typed into the country drop-down. SelectDes reads it to build the filtered
        /// list in DataDes.
        /// </summary>
        public string Des
        {
            get { return _des; }
            set
            {
                this._des = value;
                this.RaisePropertyChanged("Des");
            }
        }

        /// <summary>
        /// 国家代码下拉框数据
        /// </summary>
        private List<Country> _dataDes;
        /// <summary>
        /// The list the drop-down currently shows. SelectDes replaces it with filtered subsets of
        /// SaveDataDes, and DesSelectionChanged finds the selected country by Id in it.
        /// </summary>
        public List<Country> DataDes
        {
            get { return _dataDes; }
            set
            {
                this._dataDes = value;
                this.RaisePropertyChanged("DataDes");
            }
        }

        /// <summary>
        /// 国家代码下拉框列表是否打开
        /// </summary>
        private bool _isDropDownOpen;
        /// <summary>
        /// SelectDes sets this to true after every search, so the filtered results appear at once.
        /// </summary>
        public bool IsDropDownOpen
        {
            get { return _isDropDownOpen; }
            set
            {
                this._isDropDownOpen = value;
                this.RaisePropertyChanged("IsDropDownOpen");
            }
        }

        /// <summary>
        /// 国家
        /// </summary>
        private List<Country> _saveDataDes;
        /// <summary>
        /// The unfiltered country list. SelectDes filters from it and puts it back into DataDes
        /// when the search text is blank.
        /// </summary>
        public List<Country> SaveDataDes
        {
            get { return _saveDataDes; }
            set
            {
                this._saveDataDes = value;
                this.RaisePropertyChanged("SaveDataDes");
            }
        }

        /// <summary>
        /// 禁运表
        /// </summary>
        private DataTable _dataTable;
        /// <summary>
        /// The channel's countries. The code reads the columns CODE, ID, NAME and IsSelected. Only
        /// Query assigns the table; the country commands add and remove its rows in place.
        /// </summary>
        public DataTable DataTable
        {
            get { return _dataTable; }
            set
            {
                this._dataTable = value;
                this.RaisePropertyChanged("DataTable");
            }
        }

        /// <summary>
        /// 当前行数据
        /// </summary>
        private DataRowView _row;
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                this._row = value;
                this.RaisePropertyChanged("Row");
            }
        }


        //验证脚本
        private string _validateRule;
        /// <summary>
        /// JavaScript text edited in OrderValidated and sent unchanged in the save payload.
        /// </summary>
        public string ValidateRule
        {
            get { return _validateRule; }
            set
            {
                this._validateRule = value;
                this.RaisePropertyChanged("ValidateRule");
            }
        }

        //计价规则
        private string _priceRule;
        /// <summary>
        /// Edited in PriceRuleCommd together with TariffFeeRule and TaxRefundFeeRule, and sent as
        /// PriceRule.
        /// </summary>
        public string PriceRule
        {
            get { return _priceRule; }
            set
            {
                this._priceRule = value;
                this.RaisePropertyChanged("PriceRule");
            }
        }

        //清关费规则
        private string _tariffFeeRule;
        /// <summary>
        /// Loaded from CLEARANCE_FEE_RULE and sent to the server under the name ClearanceFeeRule,
        /// not under its own name.
        /// </summary>
        public string TariffFeeRule
        {
            get { return _tariffFeeRule; }
            set
            {
                this._tariffFeeRule = value;
                this.RaisePropertyChanged("TariffFeeRule");
            }
        }

        //退税费规则
        private string _taxRefundFeeRule;
        public string TaxRefundFeeRule
        {
            get { return _taxRefundFeeRule; }
            set
            {
                this._taxRefundFeeRule = value;
                this.RaisePropertyChanged("TaxRefundFeeRule");
            }
        }

        //体积重方式（是否超座）
        private int? _volumetricMethod;
        public int? VolumetricMethod
        {
            get { return _volumetricMethod; }
            set
            {
                this._volumetricMethod = value;
                this.RaisePropertyChanged("VolumetricMethod");
            }
        }

        /// <summary>
        /// 体积重比率
        /// </summary>
        private decimal? _volumetricRatio;
        public decimal? VolumetricRatio
        {
            get { return this._volumetricRatio; }
            set
            {
                this._volumetricRatio = value;
                this.RaisePropertyChanged("VolumetricRatio");
            }
        }

        private int? _volumetricType;
        public int? VolumetricType
        {
            get { return _volumetricType; }
            set
            {
                this._volumetricType = value;
                this.RaisePropertyChanged("VolumetricType");
            }
        }

        private int? _volumetricValidated;
        public int? VolumetricValidated
        {
            get { return _volumetricValidated; }
            set
            {
                this._volumetricValidated = value;
                this.RaisePropertyChanged("VolumetricValidated");
            }
        }

        private int? _insured;
        public int? Insured { get { return _insured; } set { _insured = value; RaisePropertyChanged("Insured"); } } //是否含保险费

        #endregion


        #region 构造函数
        /// <summary>
        /// Wires each command to its handler and fills both country lists. It does not call Query;
        /// the view has to run QueryCommand to load the channel.
        /// </summary>
        public ProductChannelManagementUpdateWindowViewModel()
        {
            this.QueryCommand = new DelegateCommand(this.Query);
            this.UpdateCommand = new DelegateCommand<Window>(this.Update);
            this.SaveCommand = new DelegateCommand<Window>(this.Update);
            this.CloseCommand = new DelegateCommand<Window>(this.CloseWindown);
            this.SelectDesCommand = new DelegateCommand(this.SelectDes);
            this.DeleteCountryCommand = new DelegateCommand(this.DeleteCountry);
            this.DesSelectionChangedCommand = new DelegateCommand(this.DesSelectionChanged);
            this.PriceRuleCommand = new DelegateCommand(this.PriceRuleCommd);
            this.OrderValidatedCommand = new DelegateCommand(this.OrderValidated);

            // Each list gets the result of its own DynamicDataProvider call. SaveDataDes then
            // serves as the fixed source that searches filter from.
            this.DataDes = new DynamicDataProvider().Country;
            this.SaveDataDes = new DynamicDataProvider().Country;
        }

        #endregion

        /// <summary>
        /// 计价规则
        /// </summary>
        public void PriceRuleCommd()
        {
            try
            {

                // The three rule documents are seeded with empty text when a rule is null, so the
                // editor never starts with null text.
                PriceRuleWindow priceRuleWindow = new PriceRuleWindow();
                (priceRuleWindow.DataContext as PriceRuleWindowViewModel).OrderPirceRuleDocument.Text = PriceRule == null ? "" : PriceRule;
                (priceRuleWindow.DataContext as PriceRuleWindowViewModel).TariffFeeRuleDocument.Text = TariffFeeRule == null ? "" : TariffFeeRule;
                (priceRuleWindow.DataContext as PriceRuleWindowViewModel).TaxRefundFeeRuleDocument.Text = TaxRefundFeeRule == null ? "" : TaxRefundFeeRule;
                // ShowDialog returns a nullable bool. Only an explicit true copies the edited
                // texts back, so cancelling or closing the editor keeps the previous rules.
                var dialogResult = priceRuleWindow.ShowDialog();


                if (dialogResult == true)
                {
                    PriceRule = (priceRuleWindow.DataContext as PriceRuleWindowViewModel).OrderPirceRuleDocument.Text;
                    TariffFeeRule = (priceRuleWindow.DataContext as PriceRuleWindowViewModel).TariffFeeRuleDocument.Text;
                    TaxRefundFeeRule = (priceRuleWindow.DataContext as PriceRuleWindowViewModel).TaxRefundFeeRuleDocument.Text;
                }
            }catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }


        public void OrderValidated()
        {
            // Opens an 800 by 500 editable text window with JavaScript highlighting and line
            // numbers, pre-filled with the current ValidateRule.
            Controls.TextWindow txtWin = new Controls.TextWindow();
            txtWin.TextLanguage = "JavaScript";
            txtWin.ShowLineNumbers = true;
            txtWin.Width = 800;
            txtWin.Height = 500;
            txtWin.IsEditable = true;
            txtWin.Text = ValidateRule;
            var result = txtWin.ShowDialog();
            // ValidateRule is replaced only when the dialog returns true, so a cancel leaves the
            // script as it was.
            if (result == true)
            {
                ValidateRule = txtWin.Text;
            }
        }

        /// <summary>
        /// 国家代码下拉框改变
        /// </summary>
        private void DesSelectionChanged()
        {
            // Does nothing when no country is selected. Otherwise it scans DataDes for the entry
            // whose Id matches CountryId and appends that entry to DataTable.
            if (this.CountryId != null)
            {
                foreach (Country D in this.DataDes)
                {
                    if (D.Id == this.CountryId)
                    {
                        //判断换成的目的国在禁运表中是否重复
                        foreach (DataRow dataRow in this.DataTable.Rows)
                        {
                            // Cells in the table are object-typed, so both sides are compared as
                            // strings. For example, CountryId 86 and a cell holding 86 both become
                            // "86" and count as a duplicate.
                            if (this.CountryId.ToString().Equals(dataRow["ID"].ToString()))
                            {
                                // A country already in the table ends the method, so the same
                                // country is never listed twice.
                                return;
                            }
                        }
                        // The new row copies the code, id and Chinese name of the matched country.
                        // IsSelected is not set here.
                        DataRow row = this.DataTable.NewRow();
                        row["CODE"] = D.Code;
                        row["ID"] = D.Id;
                        row["NAME"] = D.Cname;
                        this.DataTable.Rows.Add(row);
                    }
                }
            }
        }

        /// <summary>
        /// 删除禁运国家
        /// </summary>
        private void DeleteCountry()
        {
            try
            {
                // Selected rows are gathered into a list first and removed afterwards, because
                // removing rows while enumerating DataTable.Rows throws an
                // InvalidOperationException.
                var dataRows = new List<DataRow>();
                foreach (DataRow dataRow in this.DataTable.Rows)
                {
                    // The IsSelected cell must hold text that bool.Parse accepts, such as "True"
                    // or "False". A parse failure jumps to the empty catch, so no row is removed
                    // at all.
                    if (bool.Parse(dataRow["IsSelected"].ToString()))
                    {
                        dataRows.Add(dataRow);
                    }
                }
                foreach (DataRow dataRow in dataRows)
                {
                    this.DataTable.Rows.Remove(dataRow);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// 国家代码下拉框查找
        /// </summary>
        private void SelectDes()
        {
            try
            {


                // Blank or whitespace search text restores the full list.
                if (string.IsNullOrWhiteSpace(Des))
                {
                    this.DataDes = this.SaveDataDes;
                }
                else
                {
                    var strings = Des.ToCharArray();
                    for (int i = 0; i < strings.Length; i++)
                    {
                        // For each character of the search text: if its code falls between 0x4e00
                        // and 0x9fbb, the lists are matched on Cname using the raw text. Otherwise
                        // they are matched on Code or Ename using the upper-cased, trimmed text.
                        // Each character reassigns DataDes, so the last character's test decides
                        // the result. For example, "ab" filters on Code/Ename with "AB".
                        if (strings[i] >= 0x4e00 && strings[i] <= 0x9fbb)
                        {
                            this.DataDes = this.SaveDataDes.Where(p => p.Cname.Contains(Des)).ToList();
                        }
                        else
                        {
                            // Entries with an empty Code are left out. The match is a
                            // case-sensitive Contains on the upper-cased text, so it only matches
                            // upper-case parts of Code or Ename.
                            this.DataDes = this.SaveDataDes.Where(p => !string.IsNullOrEmpty(p.Code) && (p.Code.Contains(Des.ToUpper().Trim()) || p.Ename.Contains(Des.ToUpper().Trim()))).ToList();
                        }
                    }
                }
                // Opens the drop-down even when the filter leaves the list empty.
                this.IsDropDownOpen = true;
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
        /// Checks Code, Name, Type and at least one country, in that order. The first missing one
        /// shows a required-field message and stops the save. When all are present, it posts the
        /// channel and its country ids to the server.
        /// </summary>
        private void Update(Window win)
        {
            try
            {
                if (String.IsNullOrEmpty(Code))
                {
                    MessageBox.Show(Language.Get("Lang.Validate.Required", Language.Get("Lang.Code")));
                    return;
                }
                if (String.IsNullOrEmpty(Name))
                {
                    MessageBox.Show(Language.Get("Lang.Validate.Required", Language.Get("Lang.Name")));
                    return;
                }
                if (Type == null)
                {
                    MessageBox.Show(Language.Get("Lang.Validate.Required", Language.Get("Lang.ProductChannel.Type")));
                    return;
                }
                // The country ids come from the ID column of every row in DataTable, turned into
                // strings. Removed rows are no longer in Rows, so they are not sent.
                List<string> countryIds = this.DataTable.AsEnumerable().Select(i => i["ID"].ToString()).ToList();
                if (countryIds.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.Validate.Required", Language.Get("Lang.Country")));
                    return;
                }
                // The server receives a JSON array holding one object, not a bare object.
                List<object> objects = new List<object>();
                var param = new
                {
                    Id = Id,
                    Code = Code,
                    Name = Name,
                    CountryId = CountryId,
                    ExtractionTime = ExtractionTime,
                    Instructions = Instructions,
                    IsCharge = IsCharge,
                    Status = Status,
                    Type = Type,
                    DeliveryType = DeliveryType,
                    Memo = Memo,
                    Validate = Validated,
                    ValidateRule = ValidateRule,
                    countryIds = countryIds,
                    VolumetricMethod = VolumetricMethod,
                    VolumetricRatio = VolumetricRatio,
                    VolumetricValidated = VolumetricValidated,
                    Insured = Insured,
                    VolumetricType = VolumetricType,
                    PriceRule = PriceRule,
                    ClearanceFeeRule = TariffFeeRule,
                    TaxRefundFeeRule = TaxRefundFeeRule
                };
                objects.Add(param);

                String json = JsonConvert.SerializeObject(objects);

                Core.Proxy.Result<int?> result = null;
                // A new channel has Id 0 after Query, so it takes the add branch here.
                if (Id == null || Id == 0)
                {
                    // 300000 is passed as the request's timeout argument.
                    result = DataRequest.Post<int?>("/productChannel/add", json, 300000, true);
                    if (result.Status == "success")
                    {
                        MessageBox.Show(Language.Get("Lang.SaveSuccess"));
                        // Setting DialogResult to true closes the dialog and tells the caller the
                        // save worked. On failure the window stays open and the server's message
                        // is appended to the text shown.
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.SaveFailed") + result.Message);
                    }
                }
                else
                {
                    result = DataRequest.Post<int?>("/productChannel/update", json, 300000, true);
                    if (result.Status == "success")
                    {
                        MessageBox.Show(Language.Get("Lang.UpdateSuccess"));
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.UpdateFailed") + result.Message);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }


        /// <summary>
        /// Hides both buttons first, so a user without the matching permission sees neither. It
        /// then loads the channel row and the channel's active countries.
        /// </summary>
        public void Query()
        {
            try
            {
                IsShowBtn1 = VisibilityModel.COLLAPSED;
                IsShowBtn2 = VisibilityModel.COLLAPSED;
                if (Id == null)
                {
                    if (UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.AddProductChannel")))
                    {
                        IsShowBtn1 = VisibilityModel.VISIBLE;
                    }
                    // Changing a null Id to 0 lets both SQL queries below run. It also sends a
                    // later Update to the add endpoint.
                    Id = 0;
                }
                else
                {
                    if (UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.UpdateProductChannel")))
                    {
                        IsShowBtn2 = VisibilityModel.VISIBLE;
                    }
                }
                // Id is a nullable long put straight into the SQL text. With Id 0 the query is
                // expected to find no row, so the fields keep their current values.
                var Result = DataRequest.QueryDictionary($@"select p.id,
                                                       p.code,
                                                       p.name,
                                                       p.country_id,
                                                       p.description,
                                                       p.extraction_time,
                                                       p.is_charged,
                                                       p.status,
                                                       p.create_user,
                                                       p.create_date,
                                                       p.modify_user,
                                                       p.modify_date,
                                                       p.type,
                                                       p.DELIVERY_TYPE,
                                                       p.VALIDATED,
                                                        p.VALIDATE_RULE,
    
                                                        p.VOLUMETRIC_METHOD,
                                                                                                   
                                                        p.VOLUMETRIC_RATIO,
                                                        p.PUBLISHED,
                                                        p.POSITION,
                                                        p.EXPRESS_MODEL_GROUP,
                                                        p.MANAGER,
                                                        p.PRICE_RULE,
                                                        p.VOLUMETRIC_VALIDATED,
                                                        p.INSURED,
                                                        p.VOLUMETRIC_TYPE,
                                                        p.VOLUMETRIC_RULE,
                                                        p.CLEARANCE_FEE_RULE,
                                                        p.TAX_REFUND_FEE_RULE,
                                                       p.memo
                                                  from t_product_channel p where 1=1 and p.id = {Id}");

                // The properties are set only when a row comes back. Null columns are replaced
                // with "" before conversion, except Id, Status and the two dates, which stay null.
                if (Result != null && Result.Count > 0)
                {
                    Id = Converter.Convert<long?>(Result["ID"] == null ? null : Result["ID"]);
                    Code = Converter.Convert<string>(Result["CODE"] == null ? "" : Result["CODE"]);
                    Name = Converter.Convert<string>(Result["NAME"] == null ? "" : Result["NAME"]);
                    ExtractionTime = Converter.Convert<string>(Result["EXTRACTION_TIME"] == null ? "" : Result["EXTRACTION_TIME"]);
                    IsCharge = Converter.Convert<int?>(Result["IS_CHARGED"] == null ? "" : Result["IS_CHARGED"]);
                    Instructions = Converter.Convert<string>(Result["DESCRIPTION"] == null ? "" : Result["DESCRIPTION"]);
                    Memo = Converter.Convert<string>(Result["MEMO"] == null ? "" : Result["MEMO"]);
                    Type = Converter.Convert<int?>(Result["TYPE"] == null ? "" : Result["TYPE"]);
                    ValidateRule = Converter.Convert<string>(Result["VALIDATE_RULE"] == null ? "" : Result["VALIDATE_RULE"]);

                    PriceRule = Converter.Convert<string>(Result["PRICE_RULE"] == null ? "" : Result["PRICE_RULE"]);
                    TariffFeeRule = Converter.Convert<string>(Result["CLEARANCE_FEE_RULE"] == null ? "" : Result["CLEARANCE_FEE_RULE"]);
                    TaxRefundFeeRule = Converter.Convert<string>(Result["TAX_REFUND_FEE_RULE"] == null ? "" : Result["TAX_REFUND_FEE_RULE"]);

                    // A null VALIDATED column becomes "0", not "", so Validated starts as 0
                    // instead of empty.
                    Validated = Converter.Convert<int?>(Result["VALIDATED"] == null ? "0" : Result["VALIDATED"]);
                    DeliveryType = Converter.Convert<int?>(Result["DELIVERY_TYPE"] == null ? "" : Result["DELIVERY_TYPE"]);
                    Status = Converter.Convert<int?>(Result["STATUS"] == null ? null : Result["STATUS"]);
                    CreateUser = Converter.Convert<string>(Result["CREATE_USER"] == null ? "" : Result["CREATE_USER"]);
                    ModifyUser = Converter.Convert<string>(Result["MODIFY_USER"] == null ? "" : Result["MODIFY_USER"]);
                    CreateDate = Converter.Convert<DateTime?>(Result["CREATE_DATE"] == null ? null : Result["CREATE_DATE"]);
                    ModifyDate = Converter.Convert<DateTime?>(Result["MODIFY_DATE"] == null ? null : Result["MODIFY_DATE"]);
                    VolumetricMethod = Converter.Convert<int?>(Result["VOLUMETRIC_METHOD"] == null ? "" : Result["VOLUMETRIC_METHOD"]);
                    VolumetricRatio = Converter.Convert<decimal?>(Result["VOLUMETRIC_RATIO"] == null ? "" : Result["VOLUMETRIC_RATIO"]);
                    VolumetricValidated = Converter.Convert<int?>(Result["VOLUMETRIC_VALIDATED"] == null ? "" : Result["VOLUMETRIC_VALIDATED"]);
                    Insured = Converter.Convert<int?>(Result["INSURED"] == null ? "" : Result["INSURED"]);
                    VolumetricType = Converter.Convert<int?>(Result["VOLUMETRIC_TYPE"] == null ? "" : Result["VOLUMETRIC_TYPE"]);
                }

                // Selects only links whose status is 1 for this channel. The columns are aliased
                // to NAME, CODE and ID, which match the columns that DesSelectionChanged and
                // Update use.
                string sql = $@"SELECT C.CNAME AS NAME,C.CODE,C.ID FROM T_COUNTRY C 
                LEFT JOIN T_PRODUCT_CHANNEL_COUNTRY  PCC ON PCC.COUNTRY_ID = C.ID WHERE PCC.STATUS=1  AND PCC.PRODUCT_CHANNEL_ID = {(Id == null ? 0 : Id)}";
                // Replaces DataTable with a new table, so any unsaved country edits are discarded.
                // The IsSelectedDefaultFalse argument supplies the IsSelected column that
                // DeleteCountry reads.
                DataTable = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
    }
}
