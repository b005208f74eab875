/*
 * Backs a dialog that creates or edits one tracking configuration record. The constructor wires
 * each command to its method and fills both status lists from an EnumProvider, so the displayed
 * list starts unfiltered. SelectTrackNetwrok narrows the displayed list by name while the saved
 * list stays whole. When Id has a value, Query loads that row through a parameterized SQL query
 * and copies its columns into the bound properties. update posts the properties as JSON, to the
 * update endpoint when Id is set and to the add endpoint when it is not, and sets the window's
 * DialogResult to true on success, while CloseWindown closes without posting.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using LineSetting.Data;
using LineSetting.Models;
using LineSetting.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;


namespace LineSetting.ViewModels
{
    /// <summary>
    /// 走件网络编辑
    /// </summary>
    public class TrackSettingInputViewModel : NotificationObject
    {
        /// <summary>
        /// Runs SelectTrackNetwrok with the command parameter as the filter text.
        /// </summary>
        public DelegateCommand<string> SelectTrackNetwrokCommand { get; set; }

        public DelegateCommand QueryCommand { get; set; }
        public DelegateCommand<Window> UpdateCommand { get; private set; }

        public DelegateCommand<Window> CloseCommand { get; private set; }

        /// <summary>
        /// Unfiltered status list, so each filter starts again from the full set instead of
        /// narrowing an already filtered result.
        /// </summary>
        private List<IntEntry> _saveTrackStatus;

        public List<IntEntry> SaveTrackStatus
        {
            get { return _saveTrackStatus; }
            set
            {
                _saveTrackStatus = value;
                RaisePropertyChanged("SaveTrackStatus");
            }
        }

        /// <summary>
        /// List currently offered for selection; SelectTrackNetwrok replaces it with a new list
        /// rather than changing it in place.
        /// </summary>
        private List<IntEntry> _dataTrackStatus;

        public List<IntEntry> DataTrackStatus
        {
            get { return _dataTrackStatus; }
            set
            {
                _dataTrackStatus = value;
                RaisePropertyChanged("DataTrackStatus");
            }
        }

        #region 界面绑定属性

        /// <summary>
        /// Null means a new record: Query returns at once and update takes the add branch. A value
        /// names the row to load and selects the update branch.
        /// </summary>
        private int? _id;

        public int? Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        private string _code;

        public string Code
        {
            get { return _code; }
            set
            {
                _code = value;
                RaisePropertyChanged("Code");
            }
        }

        private string _name;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        private string _alias;

        public string Alias
        {
            get { return _alias; }
            set
            {
                _alias = value;
                RaisePropertyChanged("Alias");
            }
        }

        /// <summary>
        /// Nullable so an unset status goes out as null in the add payload.
        /// </summary>
        private int? _trackStatus;

        public int? TrackStatus
        {
            get { return _trackStatus; }
            set
            {
                _trackStatus = value;
                RaisePropertyChanged("TrackStatus");
            }
        }

        private int? _status;

        public int? Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }

        private string _memo;

        public string Memo
        {
            get { return _memo; }
            set
            {
                _memo = value;
                RaisePropertyChanged("Memo");
            }
        }

        private string _visibility;

        /// <summary>
        /// 删除修改按钮隐藏
        /// </summary>
        public string Visibility
        {
            // Derived from Id on every read: Id 5 gives "Visible", while Id 0 or null gives
            // "Collapsed", because a lifted comparison with null is false.
            get
            {
                if (Id > 0) _visibility = "Visible";
                else _visibility = "Collapsed";
                return _visibility;
            }
            set
            {
                _visibility = value;
                RaisePropertyChanged("Visibility");
            }
        }

        #endregion
        /// <summary>
        /// Raw row from Query, read below by upper-case column keys.
        /// </summary>
        private Dictionary<string, object> _data;

        public Dictionary<string, object> Data
        {
            get { return _data; }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }

        public TrackSettingInputViewModel()
        {
            SelectTrackNetwrokCommand = new DelegateCommand<string>(SelectTrackNetwrok);

            QueryCommand = new DelegateCommand(Query);

            UpdateCommand = new DelegateCommand<Window>(update);

            CloseCommand = new DelegateCommand<Window>(CloseWindown);
            EnumProvider enumsource = new EnumProvider();
            DataTrackStatus = enumsource.TrackStatus;
            SaveTrackStatus = enumsource.TrackStatus;
        }

        public void SelectTrackNetwrok(string text)
        {
            // Null or empty text restores the full list. Otherwise it keeps the entries whose Name
            // contains the text, using the case-sensitive string.Contains.
            if (string.IsNullOrEmpty(text))
            {
                DataTrackStatus = SaveTrackStatus;
            }
            else
                DataTrackStatus = SaveTrackStatus.Where(i => i.Name.Contains(text)).ToList();
        }

        /// <summary>
        /// 查询走件网络编辑数据
        /// </summary>
        public void Query()
        {
            // With no id there is nothing to load, so a new-record dialog keeps its empty fields.
            if (!Id.HasValue) return;
            try
            {
                // The single ? placeholder is filled from the parameter array, so Id is passed as
                // a value and is not spliced into the SQL text.
                string sql = @"
                                select t.id,
                                       t.code,
                                       t.name,
                                       t.alias,
                                       t.status,
                                       t.memo,
                                       t.create_user,
                                       t.create_date,
                                       t.modify_user,
                                       t.modify_date,
                                       t.tracking_status
                                  from t_tracking_config t
                                 where 1 = 1  
                                   and t.id = ?";
                // Any exception from the request or from the key lookups below is caught and its
                // message shown. Fields assigned before the failure keep their new values.
                Data = DataRequest.QueryDictionary(sql, new object[] { Id }, true);
                Code = Converter.Convert<string>(Data["CODE"]);
                Name = Converter.Convert<string>(Data["NAME"]);
                Alias = Converter.Convert<string>(Data["ALIAS"]);
                Memo = Converter.Convert<string>(Data["MEMO"]);
                // Both status columns become nullable ints to match the bound properties.
                Status = Converter.Convert<int?>(Data["STATUS"]);
                TrackStatus = Converter.Convert<int?>(Data["TRACKING_STATUS"]);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 提交修改
        /// </summary>
        public void update(Window win)
        {
            // Id alone decides between update and add.
            if (Id.HasValue)
            {
                try
                {
                    // The update payload runs every field through Converter and sends the two
                    // statuses as strings. The add payload below sends them as raw nullable ints.
                    var TrackSetting = new
                    {
                        id = Converter.Convert<int?>(Id),
                        code = Converter.Convert<string>(Code),
                        name = Converter.Convert<string>(Name),
                        alias = Converter.Convert<string>(Alias),
                        trackstatus = Converter.Convert<string>(TrackStatus),
                        status = Converter.Convert<string>(Status),
                        memo = Converter.Convert<string>(Memo)
                    };
                    string json = JsonConvert.SerializeObject(TrackSetting);
                    // The third argument is 5 * 60 * 1000 = 300000.
                    var result = DataRequest.Post<int?>("/tracking/updateTrackingConfig", json, 5 * 60 * 1000, true);
                    // Only the exact status "success" counts as success. Any other value shows the
                    // localized failure text followed by the server's message.
                    if (result.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.UpdateSuccess"));
                        // Setting DialogResult closes a window opened with ShowDialog and returns
                        // true to the caller.
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.UpdateFailed") + result.Message);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else
            {
                try
                {
                    // The add payload has no id field.
                    var TrackSetting = new
                    {
                        code = Code,
                        name = Name,
                        alias = Alias,
                        trackstatus = TrackStatus,
                        status = Status,
                        memo = Memo,
                    };
                    // Code is the only required field here. A null, empty or whitespace-only code
                    // stops before any request and leaves the dialog open.
                    if (string.IsNullOrWhiteSpace(TrackSetting.code))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.TrackCode"));
                        return;
                    }
                    string json = JsonConvert.SerializeObject(TrackSetting);
                    var result = DataRequest.Post<int?>("/tracking/addTrackingConfig", json, 5 * 60 * 1000, true);
                    if (result.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.SaveSuccess"));
                        // Same closing behaviour as the update branch, so the caller can treat add
                        // and update alike.
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.SaveFailed") + result.Message);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// 不提交任何修改关闭窗口
        /// </summary>
        /// <param name="win"></param>
        public void CloseWindown(Window win)
        {
            // Closes without setting DialogResult, so a caller that used ShowDialog gets false.
            win.Close();
        }
    }
}
