/*
 * Backs the dialog that adds or edits one tracking-map record. The caller sets Id before showing
 * the window: null selects the add path, and a value lets Query load that row from t_tracking_map
 * into the bound properties. Track and SelectNetwork open modal pickers and copy their results
 * into the same properties. update serializes those properties to JSON and posts them to the add
 * or update endpoint. On success update sets DialogResult to true, which closes the dialog and
 * tells the list screen to query again; CloseWindown closes it with no result.
 */
using System;
using System.Windows;
using LineSetting.Data;
using LineSetting.Models;
using Core.Proxy;
using LineSetting.Utils;
using LineSetting.ViewModels.WIN;
using LineSetting.Views.WIN;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Commands;
using System.Data;
using System.Collections.Generic;
using Newtonsoft.Json;
namespace LineSetting.ViewModels
{
    public class TrackMappingInputViewModel : NotificationObject
    {
        /// <summary>
        /// Set once in the constructor from the W_TrackingMap permission; TrackingMapAuth holds the
        /// same answer as a visibility string.
        /// </summary>
        private bool _isDisplayM;
        /// <summary>
        /// Backing field of TrackingMapAuth, not a separate value.
        /// </summary>
        private string _manageAuth;
        private DataTable _trackNetData;
        private string _trackingStatus;
        private string _localInfo;
        private string _standardInfo;
        private int? _id;
        private string _trackNetwork;
        private string _matchExpression;
        /// <summary>
        /// Filled once in the constructor from DynamicDataProvider.TrackingConfig.
        /// </summary>
        private List<StringEntry> _dataTrackingConfig;
        private string _trackCode;
        private string _variableExpression;
        private int? _status;
        private string _memo;
        private string _visibility;
        /// <summary>
        /// Raw row returned by Query, keyed by upper-case column names; the single properties are
        /// copied out of it, and update builds its payload from those properties rather than from
        /// this dictionary.
        /// </summary>
        private Dictionary<string, object> _data;

        #region Property

        public DelegateCommand QueryCommand { get; set; }

        /// <summary>
        /// Both take the dialog window as the command parameter, so the handler can close it or set
        /// its DialogResult.
        /// </summary>
        public DelegateCommand<Window> UpdateCommand { get; private set; }

        public DelegateCommand<Window> CloseCommand { get; private set; }

        public DelegateCommand SelectNetworkCommand { get; private set; }

        public DelegateCommand TrackCommand { get; private set; }

        public bool IsDisplayM
        {
            get
            {
                return this._isDisplayM;
            }
            set
            {
                this._isDisplayM = value;
                this.RaisePropertyChanged("IsDisplayM");
            }
        }

        /// <summary>
        /// String form of IsDisplayM: "Visible" when the permission is held, otherwise "Collapsed".
        /// </summary>
        public string TrackingMapAuth
        {
            get
            {
                return this._manageAuth;
            }
            set
            {
                this._manageAuth = value;
                this.RaisePropertyChanged("TrackingMapAuth");
            }
        }

        /// <summary>
        /// Network list from DynamicDataProvider.ConnectedTrackNetwrok, loaded once in the
        /// constructor.
        /// </summary>
        public DataTable TrackNetData
        {
            get
            {
                return _trackNetData;
            }
            set
            {
                _trackNetData = value;
                RaisePropertyChanged("MyProperty");
            }
        }

        public string TrackingStatus
        {
            get => _trackingStatus;
            set
            {
                _trackingStatus = value;
                RaisePropertyChanged("TrackingStatus");
            }
        }

        public string LocalInfo
        {
            get => _localInfo;
            set
            {
                _localInfo = value;
                RaisePropertyChanged("LocalInfo");
            }
        }

        public string StandardInfo
        {
            get => _standardInfo;
            set
            {
                _standardInfo = value;
                RaisePropertyChanged("StandardInfo");
            }
        }

        /// <summary>
        /// Chooses the path taken by update: null means add, any value means edit of that record.
        /// The list view model sets it right after creating the window.
        /// </summary>
        public int? Id
        {
            get => _id;
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        public string TrackNetwork
        {
            get => _trackNetwork;
            set
            {
                _trackNetwork = value;
                RaisePropertyChanged("TrackNetwork");
            }
        }

        public List<StringEntry> DataTrackingConfig
        {
            get => _dataTrackingConfig;
            set
            {
                _dataTrackingConfig = value;
                RaisePropertyChanged("DataTrackingConfig");
            }
        }

        public string MatchExpression
        {
            get => _matchExpression;
            set
            {
                _matchExpression = value;
                RaisePropertyChanged("MatchExpression");
            }
        }

        public string TrackCode
        {
            get => _trackCode;
            set
            {
                _trackCode = value;
                RaisePropertyChanged("TrackCode");
            }
        }

        public string VariableExpression
        {
            get => _variableExpression;
            set
            {
                _variableExpression = value;
                RaisePropertyChanged("VariableExpression");
            }
        }

        public int? Status
        {
            get => _status;
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }

        public string Memo
        {
            get => _memo;
            set
            {
                _memo = value;
                RaisePropertyChanged("Memo");
            }
        }

        public string Visibility
        {
            get
            {
                // Worked out from Id on every read. Id 5 gives "Visible"; Id 0, a negative Id, or
                // null (the lifted comparison is then false) gives "Collapsed". A value given to
                // the setter lasts only until the next read.
                if (Id > 0) _visibility = "Visible"; else _visibility = "Collapsed";
                return _visibility;
            }
            set
            {
                _visibility = value;
                RaisePropertyChanged("Visibility");
            }
        }

        public Dictionary<string, object> Data
        {
            get => _data;
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }
        #endregion

        #region Init
        public TrackMappingInputViewModel()
        {
            // The same permission key the list screen checks in its own constructor.
            IsDisplayM = UserPermition.HasPermition("W_TrackingMap");
            if (IsDisplayM)
                TrackingMapAuth = "Visible";
            else
                TrackingMapAuth = "Collapsed";

            QueryCommand = new DelegateCommand(Query);
            UpdateCommand = new DelegateCommand<Window>(update);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
            SelectNetworkCommand = new DelegateCommand(SelectNetwork);
            TrackCommand = new DelegateCommand(Track);
            // Each list comes from its own DynamicDataProvider instance when the dialog is built.
            DataTrackingConfig = new DynamicDataProvider().TrackingConfig;
            TrackNetData = new DynamicDataProvider().ConnectedTrackNetwrok;
        }
        /// <summary>
        /// 根据找到的结果集查询具体的数据
        /// </summary>
        public void Query()
        {
            try
            {
                // Selects one row by primary key; the ? is filled from the parameter array passed
                // with the query, so Id must be set before Query runs.
                string sql = @"
                                select t1.id,
                            t1.tracking_network,
                            t1.tracking_code,
                            t1.match_expression,
                            t1.variable_expression,
                            t1.status,
                            t1.tracking_status,
                            t1.local_info,
                            t1.standard_info,
                            t1.memo
                       from t_tracking_map t1
                         where 1 = 1  and t1.id=?";
                // Any exception from here on is shown in a message box, and properties not yet
                // assigned keep their earlier values.
                this.Data = DataRequest.QueryDictionary(sql, new object[] { Id }, true);
                TrackNetwork = Converter.Convert<string>(Data["TRACKING_NETWORK"]);
                TrackCode = Converter.Convert<string>(Data["TRACKING_CODE"]);
                MatchExpression = Converter.Convert<string>(Data["MATCH_EXPRESSION"]);
                VariableExpression = Converter.Convert<string>(Data["VARIABLE_EXPRESSION"]);
                // Status is the only numeric field and is read as int?, matching the type of the
                // Status property.
                Status = Converter.Convert<int?>(Data["STATUS"]);
                Memo = Converter.Convert<string>(Data["MEMO"]);
                TrackingStatus = Converter.Convert<string>(Data["TRACKING_STATUS"]);
                LocalInfo = Converter.Convert<string>(Data["LOCAL_INFO"]);
                StandardInfo = Converter.Convert<string>(Data["STANDARD_INFO"]);
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// 添加或更新跟踪映射配置信息
        /// </summary>
        /// <param name="win"></param>
        public void update(Window win)
        {
            //修改
            if (Id.HasValue)
            {

                try
                {
                    // Edit payload: the add payload's fields plus id. Property names are lowercase
                    // and match the t_tracking_map column names, so the JSON reads like
                    // {"id":5,"tracking_network":"...",...}.
                    var obj = new
                    {
                        id = Converter.Convert<int?>(Id),
                        tracking_network = Converter.Convert<string>(TrackNetwork),
                        match_expression = Converter.Convert<string>(MatchExpression),
                        tracking_code = Converter.Convert<string>(TrackCode),
                        variable_expression = Converter.Convert<string>(VariableExpression),
                        status = Converter.Convert<int?>(Status),
                        memo = Converter.Convert<string>(Memo),
                        local_info = LocalInfo,
                        standard_info = StandardInfo,
                        tracking_status = TrackingStatus
                    };
                    // A network equal to the localized text for Lang.None counts as not chosen, so
                    // nothing is posted and the dialog stays open.
                    if (obj.tracking_network.ToString() == Language.Get("Lang.None"))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.TrackingNetwork"));
                        return;
                    }
                    var json = JsonConvert.SerializeObject(obj);
                    // The reply is judged only by its Status string; anything other than "success"
                    // shows the failure text followed by rs.Message and leaves the dialog open for
                    // another try.
                    Result<int?> rs = DataRequest.Post<int?>("/tracking/updateTrackingMap", json, 300000, true);
                    if (rs.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.UpdateSuccess"));
                        // Setting DialogResult on a window opened with ShowDialog closes it and
                        // makes ShowDialog return true, which the list view model waits for before
                        // querying again.
                        win.DialogResult = true;
                        return;
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.UpdateFailed") + rs.Message);
                    }

                }
                catch (Exception ex) { MessageBox.Show(ex.Message); }
            }
            else
            {
                //添加
               
                try
                {
                    // Add payload: the same fields as the edit payload, without id.
                    var obj = new
                    {
                        tracking_network = Converter.Convert<string>(TrackNetwork),
                        match_expression = Converter.Convert<string>(MatchExpression),
                        tracking_code = Converter.Convert<string>(TrackCode),
                        variable_expression = Converter.Convert<string>(VariableExpression),
                        status = Converter.Convert<int?>(Status),
                        memo = Converter.Convert<string>(Memo),
                        local_info = LocalInfo,
                        standard_info = StandardInfo,
                        tracking_status = TrackingStatus
                    };
                    // Checked in this order because ToString on a null network would throw. Null
                    // and the "none" text ask the user to select a network, while blank text
                    // reports the network as required.
                    if (obj.tracking_network == null)
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.TrackingNetwork"));
                        return;
                    }
                    else if (obj.tracking_network.ToString() == Language.Get("Lang.None"))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.TrackingNetwork"));
                        return;
                    }
                    else if (string.IsNullOrWhiteSpace(obj.tracking_network))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.TrackingNetwork"));
                        return;
                    }
                    var json = JsonConvert.SerializeObject(obj);
                    // Same status handling as the edit path, with save messages instead of update
                    // messages.
                    Result<int?> rs = DataRequest.Post<int?>("/tracking/addTrackingMap", json, 300000, true);
                    if (rs.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.SaveSuccess"));
                        win.DialogResult = true;
                        return;
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.SaveFailed") + rs.Message);
                    }

                }
                catch (Exception ex) { MessageBox.Show(ex.Message); }
            }
        }
        /// <summary>
        /// 弹出跟踪选择界面
        /// </summary>
        public void Track()
        {
            // Opens the tracking picker modally. Only a true result copies its tracking status,
            // local info, standard info and track code into this dialog; cancelling leaves the
            // current values.
            TrackSelectedWindow setting = new TrackSelectedWindow();
            var rs = setting.ShowDialog();
            if (rs == true)
            {
                TrackingStatus = (setting.DataContext as TrackSelectedViewModel).TrackingStatus;
                LocalInfo = (setting.DataContext as TrackSelectedViewModel).LocalInfo;
                StandardInfo = (setting.DataContext as TrackSelectedViewModel).StandardInfo;
                TrackCode = (setting.DataContext as TrackSelectedViewModel).Track_code;
            }
        }
        public void SelectNetwork()
        {
            // Network picker. Its Result replaces TrackNetwork only when the dialog returns true.
            TrackNetworkSelectWindow win = new TrackNetworkSelectWindow();
            var rs = win.ShowDialog();
            if (rs == true)
            {
                try
                {
                    // If the DataContext is not a TrackNetworkSelectWindowViewModel, the as cast
                    // yields null, and the exception that follows is shown in a message box.
                    var key = (win.DataContext as TrackNetworkSelectWindowViewModel).Result;
                    TrackNetwork = key;
                }
                catch (Exception ex) { MessageBox.Show(ex.Message); }
            }


        }
        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="win"></param>
        public void CloseWindown(Window win)
        {
            // Closing without setting DialogResult makes ShowDialog return false, so the list
            // screen does not query again.
            win.Close();
        }

        #endregion
    }

}
