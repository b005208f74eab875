/*
 * Backs the dialog that adds or edits one warehouse record. Query branches on Id, so Id has to be
 * set before QueryCommand runs: Query decides which action button is visible and, for an existing
 * Id, loads the row into the bound properties. Save and Update both run Update, which checks the
 * required fields and posts them as JSON to an add or an update endpoint chosen by Id. On success
 * Update sets the window's DialogResult to true. The country picker keeps the full list in
 * SaveDataDes, and SelectDes filters it into DataDes from the Des text and opens the drop-down;
 * errors are shown in message boxes, not thrown.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Core.Proxy;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Data;
using Primary.Models;
using Primary.Data;
using Primary.Utils;

namespace Primary.ViewModels.Sys
{
    class AmazonWarehouseManagementUpdateWindowViewModel : NotificationObject
    {
        // 主键ID
        private long? _id;
        private string _code;
        private string _name;
        private string _country;
        private string _city;
        private string _address;
        private string _zipCode;
        private string _state;
        private string _memo;
        private string _contactPerson;
        private string _contactPhone;

        // 状态
        private int? _status;
        // 创建人
        private string _createUser;
        // 最近更新人
        private string _modifyUser;
        // 创建时间
        private DateTime? _createDate;
        // 最近更新时间
        private DateTime? _modifyDate;

        // 按钮显示隐藏控制
        private string _isShowBtn1;
        /// <summary>
        /// _isShowBtn1 and _isShowBtn2 hold VisibilityModel strings set by Query: Btn1 becomes
        /// visible only for a record with no Id and the add-warehouse permission, Btn2 only for an
        /// existing Id with the update-warehouse permission.
        /// </summary>
        private string _isShowBtn2;
        // 国际检索查询框
        private string _des;
        /// <summary>
        /// _dataDes is the filtered list the drop-down shows; _saveDataDes keeps the unfiltered
        /// list that every search starts from.
        /// </summary>
        private List<Country> _dataDes;
        // 国际检索下拉框选项显示
        private bool _isDropDownOpen;
        // 国际检索保存数据
        private List<Country> _saveDataDes;

        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<Window> UpdateCommand { get; private set; }
        /// <summary>
        /// SaveCommand and UpdateCommand both run Update, and Update itself chooses between add and
        /// update by looking at Id.
        /// </summary>
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand SelectDesCommand { get; private set; }
        public long? Id
        {
            get { return _id; }
            set { _id = value; RaisePropertyChanged("Id"); }
        }
        public int? Status
        {
            get { return _status; }
            set { _status = value; RaisePropertyChanged("Status"); }
        }
        public string Code
        {
            get { return _code; }
            set { _code = value; RaisePropertyChanged("Code"); }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; RaisePropertyChanged("Name"); }
        }
        public string Country
        {
            get { return _country; }
            set { _country = value; RaisePropertyChanged("Country"); }
        }
        public string City
        {
            get { return _city; }
            set { _city = value; RaisePropertyChanged("City"); }
        }
        public string Address
        {
            get { return _address; }
            set { _address = value; RaisePropertyChanged("Address"); }
        }
        public string ZipCode
        {
            get { return _zipCode; }
            set { _zipCode = value; RaisePropertyChanged("ZipCode"); }
        }
        public string State
        {
            get { return _state; }
            set { _state = value; RaisePropertyChanged("State"); }
        }
        public string Memo
        {
            get { return _memo; }
            set { _memo = value; RaisePropertyChanged("Memo"); }
        }
        public string CreateUser
        {
            get { return _createUser; }
            set { _createUser = value; RaisePropertyChanged("CreateUser"); }
        }
        public string ModifyUser
        {
            get { return _modifyUser; }
            set { _modifyUser = value; RaisePropertyChanged("ModifyUser"); }
        }
        public DateTime? CreateDate
        {
            get { return _createDate; }
            set { _createDate = value; RaisePropertyChanged("CreateDate"); }
        }
        public DateTime? ModifyDate
        {
            get { return _modifyDate; }
            set { _modifyDate = value; RaisePropertyChanged("ModifyDate"); }
        }
        public string IsShowBtn1
        {
            get { return _isShowBtn1; }
            set { _isShowBtn1 = value; RaisePropertyChanged("IsShowBtn1"); }
        }
        public string IsShowBtn2
        {
            get { return _isShowBtn2; }
            set { _isShowBtn2 = value; RaisePropertyChanged("IsShowBtn2"); }
        }
        /// <summary>
        /// The search text only takes effect when SelectDesCommand runs, not each time it is set.
        /// </summary>
        public string Des
        {
            get { return _des; }
            set { _des = value; RaisePropertyChanged("Des"); }
        }
        public List<Country> DataDes
        {
            get { return _dataDes; }
            set { _dataDes = value; RaisePropertyChanged("DataDes"); }
        }
        public bool IsDropDownOpen
        {
            get { return _isDropDownOpen; }
            set { _isDropDownOpen = value; RaisePropertyChanged("IsDropDownOpen"); }
        }
        public List<Country> SaveDataDes
        {
            get { return _saveDataDes; }
            set { _saveDataDes = value; RaisePropertyChanged("SaveDataDes"); }
        }
        public string ContactPerson
        {
            get { return _contactPerson; }
            set { _contactPerson = value; RaisePropertyChanged("ContactPerson"); }
        }
        public string ContactPhone
        {
            get { return _contactPhone; }
            set { _contactPhone = value; RaisePropertyChanged("ContactPhone"); }
        }

        public AmazonWarehouseManagementUpdateWindowViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            UpdateCommand = new DelegateCommand<Window>(Update);
            SaveCommand = new DelegateCommand<Window>(Update);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
            SelectDesCommand = new DelegateCommand(SelectDes);
            
            // DataDes and SaveDataDes are filled by two separate provider calls. SelectDes never
            // changes SaveDataDes, so a blank search can always restore the full list from it.
            DataDes = new DynamicDataProvider().Country;
            SaveDataDes = new DynamicDataProvider().Country;
        }

        //国际检索
        private void SelectDes()
        {
            try
            {
                // Blank or whitespace-only text resets the drop-down to the unfiltered list.
                if (string.IsNullOrWhiteSpace(Des))
                {
                    DataDes = SaveDataDes;
                }
                else
                {
                    char[] desc = Des.ToCharArray();
                    // Each character reassigns DataDes, so only the last character decides which
                    // filter applies. For example, "a中" ends on a character in the range below and
                    // filters Cname by "a中", while "中a" ends on 'a' and filters Code or Ename by
                    // "中A".
                    for (int i = 0; i < desc.Length; i++)
                    {
                        // A character code from 0x4E00 to 0x9FBB selects matching on Cname, using
                        // the text exactly as typed.
                        if (desc[i] >= 0x4e00 && desc[i] <= 0x9FBB)
                        {
                            DataDes = SaveDataDes.Where(p => p.Cname.Contains(Des)).ToList();
                        }
                        else
                        {
                            // Other input is upper-cased and trimmed, then matched against Code or
                            // Ename, and entries with an empty Code are dropped. For example, " us
                            // " becomes "US"; Ename is not upper-cased, so that part of the match
                            // is case-sensitive.
                            DataDes = SaveDataDes.Where(P => !string.IsNullOrEmpty(P.Code) && ((P.Code.Contains(Des.ToUpper().Trim())) || P.Ename.Contains(Des.ToUpper().Trim()))).ToList();
                        }
                    }
                }
                // The drop-down is opened after every search, including the blank-text reset.
                IsDropDownOpen = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Closes the window without setting DialogResult, so a ShowDialog caller gets false back.
        /// </summary>
        public void CloseWindown(Window win)
        {
            win.Close();
        }

        /// <summary>
        /// 保存/修改按钮
        /// </summary>
        /// <param name="win"></param>
        private void Update(Window win)
        {
            try
            {
                // Code, Name and Country are checked in that order; only the first missing one is
                // reported and nothing is posted.
                if (string.IsNullOrEmpty(Code))
                {
                    MessageBox.Show(Language.Get("Lang.Validate.Required", Language.Get("Lang.Code")));
                    return;
                }
                if (string.IsNullOrEmpty(Name))
                {
                    MessageBox.Show(Language.Get("Lang.Validate.Required", Language.Get("Lang.Name")));
                    return;
                }
                if (string.IsNullOrEmpty(Country))
                {
                    MessageBox.Show(Language.Get("Lang.Validate.Required", Language.Get("Lang.Country")));
                    return;
                }

                List<dynamic> parameter = new List<dynamic>();
                // Status goes out under the name InitStatus; CreateUser, ModifyUser and the two
                // dates are not sent.
                var dyn = new
                {
                    Id,
                    Code,
                    Name,
                    Country,
                    State,
                    City,
                    ZipCode,
                    ContactPerson,
                    ContactPhone,
                    Address,
                    InitStatus = Status,
                    Memo
                };
                // The record is wrapped in a list, so the JSON body is an array holding one
                // object.
                parameter.Add(dyn);
                string jsonParam = JsonConvert.SerializeObject(parameter);
                Result<int?> ModifyResult = null;
                // A null or 0 Id counts as a new record and goes to the add endpoint; any other Id
                // goes to update. The same test picks the success and failure messages below.
                if (Id == null || Id == 0)
                    ModifyResult = DataRequest.Post<int?>("/amazonWarehouse/add", jsonParam, 300000, true);
                else
                    ModifyResult = DataRequest.Post<int?>("/amazonWarehouse/update", jsonParam, 300000, true);

                // Only the exact status string "success" counts as success; anything else shows
                // the server's Message appended to the failure text.
                if (ModifyResult.Status == "success")
                {
                    if (Id == null || Id == 0)
                    {
                        MessageBox.Show(Language.Get("Lang.SaveSuccess"));
                        // Setting DialogResult on a window opened with ShowDialog closes it and
                        // makes ShowDialog return true.
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.UpdateSuccess"));
                        win.DialogResult = true;
                    }
                }
                else
                {
                    if (Id == null || Id == 0)
                        MessageBox.Show(Language.Get("Lang.SaveFailed") + ModifyResult.Message);
                    else
                        MessageBox.Show(Language.Get("Lang.UpdateFailed") + ModifyResult.Message);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 查询语句所有条件
        /// </summary>
        public void Query()
        {
            try
            {
                // Both buttons are collapsed first, so every call starts from hidden before the
                // permission checks.
                IsShowBtn1 = VisibilityModel.COLLAPSED;
                IsShowBtn2 = VisibilityModel.COLLAPSED;
                string sql;

                // Only a null Id is treated as new here; an Id of 0 takes the load branch, while
                // Update treats 0 as new.
                if (Id == null)
                {
                    if (UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.AddWarehouse")))
                    {
                        IsShowBtn1 = VisibilityModel.VISIBLE;
                    }
                }
                else
                {
                    if (UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.UpdateWarehouse")))
                    {
                        IsShowBtn2 = VisibilityModel.VISIBLE;
                    }

                    sql = string.Format(@"SELECT W.ID,
                                                    W.CODE,
                                                    W.NAME,
                                                    W.COUNTRY,
                                                    W.STATE,
                                                    W.CITY,
                                                    W.ADDRESS,
                                                    W.ZIP_CODE,
                                                    W.CONTACT_PERSON,
                                                    W.CONTACT_PHONE,
                                                    W.STATUS,
                                                    W.CREATE_USER,
                                                    W.CREATE_DATE,
                                                    W.MODIFY_USER,
                                                    W.MODIFY_DATE,
                                                    W.MEMO
                                               FROM T_AMAZON_WAREHOUSE W WHERE 1=1 AND W.ID = {0}", Id);
                    // The single row keyed by ID comes back as a dictionary from column name to
                    // value.
                    Dictionary<string, object> result = DataRequest.QueryDictionary(sql);
                    // A null or empty result leaves all bound properties as they were.
                    if (result != null && result.Count > 0)
                    {
                        // Null string columns become "", and null numeric or date columns stay
                        // null. For example, a row with MEMO null sets Memo to "", and one with
                        // STATUS null sets Status to null.
                        this.Id = Converter.Convert<long?>(result["ID"] == null ? null : result["ID"]);
                        this.Code = Converter.Convert<string>(result["CODE"] == null ? "" : result["CODE"]);
                        this.Name = Converter.Convert<string>(result["NAME"] == null ? "" : result["NAME"]);
                        this.Country = Converter.Convert<string>(result["COUNTRY"] == null ? "" : result["COUNTRY"]);
                        this.State = Converter.Convert<string>(result["STATE"] == null ? "" : result["STATE"]);
                        this.City = Converter.Convert<string>(result["CITY"] == null ? "" : result["CITY"]);
                        this.Address = Converter.Convert<string>(result["ADDRESS"] == null ? "" : result["ADDRESS"]);
                        this.ZipCode = Converter.Convert<string>(result["ZIP_CODE"] == null ? "" : result["ZIP_CODE"]);
                        this.ContactPerson = Converter.Convert<string>(result["CONTACT_PERSON"] == null ? "" : result["CONTACT_PERSON"]);
                        this.ContactPhone = Converter.Convert<string>(result["CONTACT_PHONE"] == null ? "" : result["CONTACT_PHONE"]);
                        this.Memo = Converter.Convert<string>(result["MEMO"] == null ? "" : result["MEMO"]);
                        this.Status = Converter.Convert<int?>(result["STATUS"] == null ? null : result["STATUS"]);
                        this.CreateUser = Converter.Convert<string>(result["CREATE_USER"] == null ? "" : result["CREATE_USER"]);
                        this.ModifyUser = Converter.Convert<string>(result["MODIFY_USER"] == null ? "" : result["MODIFY_USER"]);
                        this.CreateDate = Converter.Convert<DateTime?>(result["CREATE_DATE"] == null ? null : result["CREATE_DATE"]);
                        this.ModifyDate = Converter.Convert<DateTime?>(result["MODIFY_DATE"] == null ? null : result["MODIFY_DATE"]);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
