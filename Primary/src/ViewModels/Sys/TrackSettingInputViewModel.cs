/*
 * Backs a dialog that adds or edits one row of t_tracking_config. The caller sets Id before the
 * dialog opens. For an edit, QueryCommand loads that row into Data and copies each column into the
 * bound properties. Update picks the server call from Id: a null or zero Id posts a new record,
 * and any other Id posts an update. Either call ends the dialog with a true result on success.
 * CloseWindown closes the window without setting a result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Commands;
using Core.Proxy;
using System.Windows;
using Primary.Models;
using Newtonsoft.Json;

namespace Primary.ViewModels.Sys
{
    /// <summary>
    /// 参数设置新增和修改界面
    /// </summary>
    public class TrackSettingInputViewModel : NotificationObject
    {
        public DelegateCommand QueryCommand { get; set; }
        public DelegateCommand<Window> UpdateCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }



        /// <summary>
        /// Id selects the mode. A null or zero Id means a new record, and any other value names the
        /// row to load and update.
        /// </summary>
        private int? _id;
        public int? Id
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        /// <summary>
        /// The add branch of update requires Code to be non-blank. The update branch sends it as it
        /// is.
        /// </summary>
        private string _code;
        public string Code
        {
            get
            {
                return _code;
            }

            set
            {
                _code = value;
                RaisePropertyChanged("Code");
            }
        }

        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        private string _alias;
        public string Alias
        {
            get
            {
                return _alias;
            }

            set
            {
                _alias = value;
                RaisePropertyChanged("Alias");
            }
        }
        /// <summary>
        /// Maps to the tracking_status column when read, and to the tracking_status JSON field when
        /// sent.
        /// </summary>
        private int? _trackStatus;
        public int? TrackStatus
        {
            get
            {
                return _trackStatus;
            }

            set
            {
                _trackStatus = value;
                RaisePropertyChanged("TrackStatus");
            }
        }

        private int? _status;
        public int? Status
        {
            get
            {
                return _status;
            }

            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }

        private string _memo;
        public string Memo
        {
            get
            {
                return _memo;
            }

            set
            {
                _memo = value;
                RaisePropertyChanged("Memo");
            }
        }

        /// <summary>
        /// Holds the raw row from the last Quety call, keyed by upper-case column names. The typed
        /// properties are filled from it.
        /// </summary>
        private Dictionary<string, object> _data;
        public Dictionary<string, object> Data
        {
            get
            {
                return _data;
            }

            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }

        /// <summary>
        /// Holds one of the VisibilityModel string constants rather than a Visibility value. Quety
        /// sets it to COLLAPSED on every call.
        /// </summary>
        private string _isHiddenSaveCommand;
        public string IsHiddenSaveCommand
        {
            get { return _isHiddenSaveCommand; }
            set
            {
                _isHiddenSaveCommand = value;
                RaisePropertyChanged("IsHiddenSaveCommand");
            }
        }

        public TrackSettingInputViewModel()
        {
            QueryCommand = new DelegateCommand(this.Quety);
            UpdateCommand = new DelegateCommand<Window>(this.update);
            CloseCommand = new DelegateCommand<Window>(this.CloseWindown);
        }

        public void Quety()
        {
            IsHiddenSaveCommand = VisibilityModel.COLLAPSED;
            SerializeUtils.Get<Core.LoginSettingModel>();
            try
            {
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
                // The "?" placeholder is filled from Id as a parameter, not by joining it into the
                // SQL text.
                this.Data = DataRequest.QueryDictionary(sql, new object[] { this.Id }, true);
                // Each column is read by its upper-case name and converted to the property's type.
                // A failed lookup or conversion goes to the catch block below and is shown as a
                // message.
                this.Code = Converter.Convert<string>(this.Data["CODE"]);
                this.Name = Converter.Convert<string>(this.Data["NAME"]);
                this.Alias = Converter.Convert<string>(this.Data["ALIAS"]);
                this.Memo = Converter.Convert<string>(this.Data["MEMO"]);
                this.Status = Converter.Convert<int?>(this.Data["STATUS"]);
                this.TrackStatus = Converter.Convert<int?>(this.Data["TRACKING_STATUS"]);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void update(Window win)
        {
            try
            {
                // Example: Id 5 takes the update branch. An Id of null or 0 falls through to the
                // add branch.
                if (this.Id != null && this.Id != 0)
                {
                    #region 修改
                    // The update payload has an id plus every field, with names that match the
                    // columns, such as tracking_status.
                    var data2 = new { id = Converter.Convert<int?>(this.Id), code = Converter.Convert<string>(this.Code), name = Converter.Convert<string>(this.Name), alias = Converter.Convert<string>(this.Alias), tracking_status = Converter.Convert<int?>(this.TrackStatus), status = Converter.Convert<int?>(this.Status), memo = Converter.Convert<string>(this.Memo) };
                    string json2 = JsonConvert.SerializeObject(data2);
                    var result2 = DataRequest.Post<int?>("/tracking/updateTrackingConfig", json2, 300000, true);
                    if (result2.Status == "success")
                    {
                        MessageBox.Show(Language.Get("Lang.UpdateSuccess"));
                        win.DialogResult = true;
                    }
                    else
                    {
                        // The server's Message is appended to the failure text, and the dialog
                        // stays open.
                        MessageBox.Show(Language.Get("Lang.UpdateFailed") + result2.Message);
                    }
                    #endregion

                }
                else
                {
                    // The add payload has no id.
                    var data = new { code = this.Code, name = this.Name, alias = this.Alias, tracking_status=this.TrackStatus, status = this.Status, memo = this.Memo };
                    // A blank or whitespace-only code shows the "required" message and returns
                    // before any post, so the dialog stays open for correction.
                    if (string.IsNullOrWhiteSpace(data.code))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.TrackCode"));
                        return;
                    }
                    string json = JsonConvert.SerializeObject(data);
                    var result = DataRequest.Post<int?>("/tracking/addTrackingConfig", json, 300000, true);
                    if (result.Status == "success")
                    {
                        MessageBox.Show(Language.Get("Lang.SaveSuccess"));
                        // A true DialogResult closes a dialog opened with `ShowDialog` and reports
                        // success to its caller.
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.SaveFailed") + result.Message);
                    }
                }

            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void CloseWindown(Window win)
        {
            // No DialogResult is set, so `ShowDialog` returns false to the caller. The window must
            // not be null.
            win.Close();
        }
    }
}
