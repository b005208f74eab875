/*
 * Backs a WPF order-tracking screen for one order, chosen by Id. It loads the order's waybill
 * header and its tracking items, lets the user fill an edit form, and sends add, update and delete
 * requests as JSON to the /tracking endpoints. Query fills both the header fields and the Data
 * grid. Select copies the chosen Row back into the form fields, which Add and update then
 * serialize. A successful add or update calls Query and then Clear, while delete only reloads. A
 * tracking status can come from a dialog (Track), a typed code (SelectTrackingEnter) or a filtered
 * list (SelectTracking).
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Utils;
using LineSetting.ViewModels.WIN;
using Primary.Views;
using Primary.Views.CS;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Core.Proxy.Converter;
using static Core.Proxy.Language;


namespace Primary.ViewModels
{
    /// <summary>
    /// Exposes every form field as a property that raises change notification, so bindings see
    /// values set by Query, Select, Track and Clear.
    /// </summary>
    public class OrderTrackingViewModel : NotificationObject
    {
        public DelegateCommand QueryCommand { get; set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand UpdateCommand { get; private set; }
        public DelegateCommand ClearCommand { get; private set; }
        public DelegateCommand SelectCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand ViewMessageCommand { get; private set; }
        public DelegateCommand GrabInformationCommand { get; private set; }
        public DelegateCommand RefreshCommand { get; private set; }
        public DelegateCommand<string> SelectTrackStatusCommand { get; set; }
        public DelegateCommand TrackCommand { get; private set; }
        public DelegateCommand TimeCommand { get; private set; }
        public DelegateCommand SelectTrackingEnterCommand { get; private set; }

        #region 物流状态

        /// <summary>
        /// Unfiltered master list of tracking statuses; SelectTracking filters from it into
        /// DataTrackStatus and never changes it.
        /// </summary>
        private List<IntEntry> _saveTrackStatus;
        public List<IntEntry> SaveTrackStatus
        {
            get
            {
                return _saveTrackStatus;
            }
            set
            {
                _saveTrackStatus = value;
                this.RaisePropertyChanged("SaveTrackStatus");
            }
        }

        /// <summary>
        /// List the user actually sees; each SelectTracking call replaces it with a filtered list
        /// or resets it to the master list.
        /// </summary>
        private List<IntEntry> _dataTrackStatus;
        public List<IntEntry> DataTrackStatus
        {
            get
            {
                return _dataTrackStatus;
            }
            set
            {
                _dataTrackStatus = value;
                this.RaisePropertyChanged("DataTrackStatus");
            }
        }

        /// <summary>
        /// True when the current user holds the W_OrderTracking permission; only the constructor
        /// sets it.
        /// </summary>
        private bool _isDisplayM;

        public bool IsDisplayM
        {
            get { return _isDisplayM; }
            set { _isDisplayM = value; this.RaisePropertyChanged("IsDisplayM"); }
        }

        /// <summary>
        /// Holds "Visible" or "Collapsed", the names of WPF Visibility values, so a view can bind
        /// visibility to the permission result.
        /// </summary>
        private string _orderTrackingAuth;

        public string OrderTrackingAuth
        {
            get { return _orderTrackingAuth; }
            set { _orderTrackingAuth = value; this.RaisePropertyChanged("OrderTrackingAuth"); }
        }

        private bool _isDropDownOpen = false;

        public bool IsDropDownOpen
        {
            get { return _isDropDownOpen; }
            set
            {
                _isDropDownOpen = value;
                this.RaisePropertyChanged("IsDropDownOpen");
            }
        }

        #endregion

        #region 快捷拼音
        /// <summary>
        /// A second master/displayed pair in the same pattern, holding tracking configuration
        /// entries; in this class only the constructor assigns them.
        /// </summary>
        private List<StringEntry> _saveDataTrackingConfig;

        public List<StringEntry> SaveDataTrackingConfig
        {
            get => _saveDataTrackingConfig; set
            {
                _saveDataTrackingConfig = value;
                this.RaisePropertyChanged("SaveDataTrackingConfig");
            }
        }

        private List<StringEntry> _dataTrackingConfig;

        public List<StringEntry> DataTrackingConfig
        {
            get => _dataTrackingConfig; set
            {
                _dataTrackingConfig = value;
                this.RaisePropertyChanged("DataTrackingConfig");
            }
        }
        #endregion



        #region 绑定
        /// <summary>
        /// Order whose tracking is shown; Query and both JSON payloads key on it, and Add and
        /// update refuse to post while it is null.
        /// </summary>
        private int? _id;
        public int? Id
        {
            get => _id; set
            {
                _id = value;
                this.RaisePropertyChanged("Id");
            }
        }
        /// <summary>
        /// Tracking items for the order, including the day-gap column computed in Query; Delete
        /// reads its IsSelected and ID columns.
        /// </summary>
        private DataTable _data;
        public DataTable Data
        {
            get => _data; set
            {
                _data = value;
                this.RaisePropertyChanged("Data");
            }
        }
        /// <summary>
        /// Grid row currently chosen; Select reads its columns into the form, and update takes its
        /// ID as the item to change.
        /// </summary>
        private DataRowView _row;

        public DataRowView Row
        {
            get => _row; set
            {
                _row = value;
                this.RaisePropertyChanged("Row");
            }
        }
        private string _waybillNum;
        public string WaybillNum
        {
            get { return _waybillNum; }
            set { _waybillNum = value; RaisePropertyChanged("WaybillNum"); }
        }
        private string _transferNum;
        public string TransferNum
        {
            get { return _transferNum; }
            set { _transferNum = value; RaisePropertyChanged("TransferNum"); }
        }
        private DateTime? _updateTime;
        public DateTime? Updatetime
        {
            get { return _updateTime; }
            set { _updateTime = value; RaisePropertyChanged("Updatetime"); }
        }
        private int? _orderStatus;
        public int? OrderStatus
        {
            get { return _orderStatus; }
            set { _orderStatus = value; RaisePropertyChanged("OrderStatus"); }
        }
        /// <summary>
        /// Tracking network for the order; Query fills it from the express model when one is
        /// present and otherwise from the order itself.
        /// </summary>
        private string _networkConfiguration;

        public string NetworkConfiguration
        {
            get { return _networkConfiguration; }
            set
            {
                _networkConfiguration = value;
                this.RaisePropertyChanged("NetworkConfiguration");
            }
        }

        private string _source;
        public string Source
        {
            get => _source; set
            {
                _source = value;
                this.RaisePropertyChanged("Source");
            }
        }

        private string _trackingStatus;
        public string TrackingStatus
        {
            get => _trackingStatus; set
            {
                _trackingStatus = value;
                this.RaisePropertyChanged("TrackingStatus");
            }
        }

        private string _localInfo;
        public string LocalInfo
        {
            get => _localInfo; set
            {
                _localInfo = value;
                this.RaisePropertyChanged("LocalInfo");
            }
        }

        private string _standardInfo;
        public string StandardInfo
        {
            get => _standardInfo; set
            {
                _standardInfo = value;
                this.RaisePropertyChanged("StandardInfo");
            }
        }

        private DateTime? _time;
        public DateTime? Time
        {
            get => _time; set
            {
                _time = value;
                this.RaisePropertyChanged("Time");
            }
        }

        private string _location;
        public string Location
        {
            get => _location; set
            {
                _location = value;
                this.RaisePropertyChanged("Location");
            }
        }

        private string _memo;
        public string Memo
        {
            get => _memo; set
            {
                _memo = value;
                this.RaisePropertyChanged("Memo");
            }
        }

        /// <summary>
        /// Raw response text of the newest successful tracking log for the waybill; ViewMessage
        /// passes it to the message window.
        /// </summary>
        private string _response;
        public string Response
        {
            get => _response; set
            {
                _response = value;
                this.RaisePropertyChanged("Response");
            }
        }

        /// <summary>
        /// Code of the chosen tracking status; Track sets it, and SelectTrackingEnter reads it to
        /// look up the matching names.
        /// </summary>
        private string _trackCode;
        public string TrackCode
        {
            get => _trackCode; set
            {
                _trackCode = value;
                this.RaisePropertyChanged("TrackCode");
            }
        }
        #endregion
        public OrderTrackingViewModel()
        {
            // The permission is read once at construction, so later permission changes are not
            // reflected until a new instance is created.
            this.IsDisplayM = Core.Proxy.UserPermition.HasPermition("W_OrderTracking");
            if (IsDisplayM)
            {
                OrderTrackingAuth = "Visible";
            }
            else
            {
                OrderTrackingAuth = "Collapsed";
            }
            // Each master/displayed pair is loaded by its own provider call; filtering only
            // reassigns the displayed list, which leaves the Save copy available to restore from.
            this.DataTrackingConfig = new DynamicDataProvider().TrackingConfig;
            this.SaveDataTrackingConfig = new DynamicDataProvider().TrackingConfig;
            this.QueryCommand = new DelegateCommand(this.Query);
            this.AddCommand = new DelegateCommand(this.Add);
            this.UpdateCommand = new DelegateCommand(this.update);
            this.SelectCommand = new DelegateCommand(this.Select);
            this.ClearCommand = new DelegateCommand(this.Clear);
            this.DeleteCommand = new DelegateCommand(this.Delete);
            this.ViewMessageCommand = new DelegateCommand(this.ViewMessage);
            this.GrabInformationCommand = new DelegateCommand(this.GrabInformation);
            this.RefreshCommand = new DelegateCommand(this.Refresh);
            this.TrackCommand = new DelegateCommand(this.Track);
            this.TimeCommand = new DelegateCommand(this.SelectTime);
            this.DataTrackStatus = new EnumProvider().TrackStatus;
            this.SaveTrackStatus = new EnumProvider().TrackStatus;
            this.SelectTrackStatusCommand = new DelegateCommand<string>(this.SelectTracking);
            this.SelectTrackingEnterCommand = new DelegateCommand(this.SelectTrackingEnter);
            // Round-trips the current time through a minute-precision string to drop seconds, so
            // 14:35:27.8 becomes 14:35:00. If parsing fails, Time stays null, and Add and update
            // then fall back to today's date.
            DateTime date;
            string strDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            if (DateTime.TryParse(strDate, out date))
            {
                this.Time = date;
            }


        }
        /// <summary>
        /// 修改物流状态
        /// </summary>
        private void SelectTracking(string text)
        {
            // Null or empty text restores the full list. Otherwise only statuses whose Name
            // contains the trimmed text are kept, compared case-sensitively.
            if (string.IsNullOrEmpty(text))
            {
                this.DataTrackStatus = this.SaveTrackStatus;
            }
            else
                this.DataTrackStatus = this.SaveTrackStatus.Where(i => i.Name.Contains(text.Trim().ToString())).ToList();
        }
        /// <summary>
        /// 输入物流状态代码
        /// </summary>
        private void SelectTrackingEnter()
        {
            try
            {
                Dictionary<string, dynamic> results = new Dictionary<string, dynamic>();
                var parameters = new List<dynamic>();
                // Looks up the typed code through a bound parameter, then copies the entry's
                // status, name and alias into the form. Any exception from the query or the key
                // lookups is shown in a message box, and fields not yet assigned keep their old
                // values.
                string sql = $@"select t.id, t.code, t.name, t.alias, t.tracking_status
                                                      from t_tracking_config t
                                                     where code=?";
                parameters.Add(TrackCode);
                results = Core.Proxy.DataRequest.QueryDictionary(sql, parameters.ToArray());
                    this.TrackingStatus = Convert<string>(results["TRACKING_STATUS"]);
                    this.LocalInfo = Convert<string>(results["NAME"]);
                    this.StandardInfo = Convert<string>(results["ALIAS"]);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// 物流状态
        /// </summary>
        public void Track()
        {
            // The dialog's view model is read only when the user confirms; cancelling or closing
            // the dialog leaves every field unchanged.
            TrackSelectedWindow trackSelectedWindow = new TrackSelectedWindow();
            var dialogResult = trackSelectedWindow.ShowDialog();
            if (dialogResult == true)
            {
                this.TrackingStatus = (trackSelectedWindow.DataContext as TrackSelectedViewModel).TrackingStatus;
                this.LocalInfo = (trackSelectedWindow.DataContext as TrackSelectedViewModel).LocalInfo;
                this.StandardInfo = (trackSelectedWindow.DataContext as TrackSelectedViewModel).StandardInfo;
                // TrackCode is taken from the chosen row's CODE column, so a later
                // SelectTrackingEnter can re-read the same configuration entry.
                this.TrackCode = (trackSelectedWindow.DataContext as TrackSelectedViewModel).DataRow["CODE"].ToString();
            }
        }

        /// <summary>
        /// 修改时间
        /// </summary>
        public void SelectTime()
        {
            // Applies the same minute-precision reset as the constructor, letting the user set
            // Time back to now.
            DateTime date;
            string strDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            if (DateTime.TryParse(strDate, out date))
            {
                this.Time = date;
            }
        }

        #region 订单跟踪方法
        public void Query()
        {
            try
            {
                // The Oracle outer join (+) keeps the order even when it has no matching express
                // model; in that case the express columns come back null.
                string querySQL = $@" 
                                                    select o.waybill_num,
                                                           o.transfer_num,
                                                           o.tracking_network,
                                                           o.status,
                                                           o.modify_date,
                                                           e.tracking_network express_tracking_network
                                                      from t_order o, t_express_model e
                                                     where o.express_model_code = e.code(+) and o.id = '{this.Id}'";
                Dictionary<string, dynamic> result = Core.Proxy.DataRequest.QueryDictionary(querySQL);
                // A null header result leaves the previous header fields in place, but the item
                // list below still reloads.
                if (result != null)
                {
                    this.WaybillNum = result["WAYBILL_NUM"] == null ? "" : result["WAYBILL_NUM"].ToString();
                    this.TransferNum = result["TRANSFER_NUM"] == null ? "" : result["TRANSFER_NUM"].ToString();
                    this.OrderStatus = Convert<int?>(result["STATUS"]);
                    this.Updatetime = Convert<DateTime?>(result["MODIFY_DATE"]);
                    // Prefers the express model's tracking network and falls back to the order's
                    // own, which may itself be null.
                    this.NetworkConfiguration = result["EXPRESS_TRACKING_NETWORK"] == null ? result["TRACKING_NETWORK"]?.ToString() : result["EXPRESS_TRACKING_NETWORK"].ToString();
                }
                // lag gives each item the time of the item before it, ordered by time and then id.
                // trunc of the difference gives the whole days between them, and nvl sets the
                // first item's gap to 0. For example, items 47 hours apart differ by 1.958 days,
                // which truncates to 1.
                string sql = $@"
                                                   select nvl(trunc(tmp.time - atime), 0) day, tmp.*
                                                        from (select lag(i.time, 1, null) over(order by i.time, id) as atime,
                                                                     i.*
                                                                from t_tracking_item i
                                                               where order_id = {this.Id}
                                                               order by i.time ) tmp";
                // The items are requested with IsSelectedDefaultFalse, which matches the
                // IsSelected column that Delete parses.
                this.Data = Core.Proxy.DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        public void Add()
        {
            try
            {
                // A missing Time is replaced by today's date string with no time part, so the item
                // carries only the date rather than no time at all.
                var data = new
                {
                    orderId = Convert<int?>(Id),
                    waybillNum = Convert<string>(WaybillNum),
                    time = (Time == null) ? Convert<DateTime?>(DateTime.Now.ToString("yyyy-MM-dd")) : Convert<DateTime?>(Time),
                    location = Convert<string>(Location),
                    standardInfo = Convert<string>(StandardInfo),
                    localInfo = Convert<string>(LocalInfo),
                    trackingStatus = Convert<string>(TrackingStatus),
                    memo = Convert<string>(Memo),
                };
                // Checks run in this order: order id, event, location, status. The first missing
                // value shows its message and stops without posting.
                if (data.orderId == null)
                {
                    System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Required", "Lang.OrderId"));
                    return;
                }
                if (string.IsNullOrWhiteSpace(Convert<string>(data.standardInfo)))
                {
                    System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Select", "Lang.Event"));
                    return;
                }
                if (string.IsNullOrWhiteSpace(Convert<string>(data.location)))
                {
                    System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Select", "Lang.Location"));
                    return;
                }
                if (string.IsNullOrWhiteSpace(Convert<string>(data.trackingStatus)))
                {
                    System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Selects", "Lang.TrackSate"));
                    return;
                }
                // On success, Query runs before Clear, so the grid reloads with the new item while
                // the form is emptied for the next entry. On failure the form keeps its values so
                // the user can correct them.
                var json = JsonConvert.SerializeObject(data);
                var result = Core.Proxy.DataRequest.Post<int?>("/tracking/add", json);
                if (result.Status == "success")
                {

                    Toast.Show(Core.Proxy.Language.Get("Lang.AddSuccess"));
                    Query();
                    Clear();
                }
                else
                {
                    System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.AddFailed") + result.Message);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }
        #endregion

        #region 订单追踪修改
        public void update()
        {
            try
            {
                // Row must come from a grid selection; a null Row throws here, and the outer catch
                // shows the exception message.
                if (Row["ID"] == null)
                {
                    System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Required", "Lang.OrderId"));
                    return;
                }
                // Unlike Add, the item id comes from the selected row, schedule repeats
                // StandardInfo, and trackingStatus is converted to a nullable int instead of being
                // sent as text.
                var data = new
                {
                    id = long.Parse(Row["ID"].ToString()),
                    orderId = Convert<int?>(Id),
                    time = (Time == null) ? Convert<DateTime?>(DateTime.Now.ToString("yyyy-MM-dd")) : Convert<DateTime?>(Time),
                    location = Convert<string>(Location),
                    standardInfo = Convert<string>(StandardInfo),
                    schedule = Convert<string>(StandardInfo),
                    localInfo = Convert<string>(LocalInfo),
                    trackingStatus = Convert<int?>(TrackingStatus),
                    memo = Convert<string>(Memo),
                };
                // Only order id and event are required here; location and status may be empty on
                // update.
                if (data.orderId == null)
                {
                    System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Required", "Lang.OrderId"));
                    return;
                }
                if (string.IsNullOrWhiteSpace(Convert<string>(data.standardInfo)))
                {
                    System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Select", "Lang.Event"));
                    return;
                }
                // A successful update follows the same reload-then-clear sequence as Add.
                var json = JsonConvert.SerializeObject(data);
                var result = Core.Proxy.DataRequest.Post<int?>("/tracking/update", json);
                if (result.Status == "success")
                {
                    Toast.Show(Core.Proxy.Language.Get("Lang.UpdateSuccess"));
                    Query();
                    Clear();
                }
                else
                {
                    System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.UpdateFailed") + result.Message);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        #endregion
        
        /// <summary>
        /// Resets only the editable item fields; Id, WaybillNum, TransferNum and TrackCode survive,
        /// so the form stays on the same order.
        /// </summary>
        public void Clear()
        {
            Source = null;
            LocalInfo = "";
            Time = null;
            Location = "";
            StandardInfo = "";
            Memo = "";
            TrackingStatus = null;
        }
        public void Delete()
        {
            try
            {
                // Collects the ID of every row whose IsSelected value parses as true; a null Data
                // or an unparsable flag throws into the outer catch.
                var results = Data.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();
                // When nothing is ticked, the user is asked to check data and no request is sent.
                if (results.Count > 0)
                {
                    System.Windows.MessageBoxResult messageBoxResult = System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.ConfirmDeleteSelected","Lang.OrderTrack"), Core.Proxy.Language.Get("Lang.Title.Alert"), System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question);
                    if (messageBoxResult == System.Windows.MessageBoxResult.OK)
                    {
                        var parameters = new List<dynamic>();
                        // Each id becomes its own object, so selected ids 5 and 9 serialize as
                        // [{"id":5},{"id":9}].
                        foreach (var result in results)
                        {
                            var querycondition = new Dictionary<string, long>();
                            querycondition.Add("id", long.Parse(result.ToString()));
                            parameters.Add(querycondition);
                        }
                        try
                        {
                            var json = JsonConvert.SerializeObject(parameters);
                            var result = Core.Proxy.DataRequest.Post<int?>("/tracking/delete", json);
                            // Success reloads the grid but, unlike Add and update, does not clear
                            // the form.
                            if (result.Status == "success")
                            {
                                Toast.Show(Core.Proxy.Language.Get("Lang.DeleteSuccess"));
                                Query();
                            }
                            else
                            {
                                System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.DeleteFailed") + " " + result.Message);
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show(ex.Message);
                            return;
                        }
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));

                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reloads the header and items for the current Id without touching the form.
        /// </summary>
        public void Refresh()
        {
            Query();
        }

        public void Select()
        {
            // Without a selected row there is nothing to copy.
            if (this.Row == null) return;

            try
            {
                // Copies the row into the form so update can edit it. Any failure, such as a
                // missing column or an unconvertible value, is swallowed and leaves the fields
                // assigned so far.
                this.Time = Convert<DateTime?>(Row["TIME"]);
                this.Location = Convert<string>(Row["LOCATION"]);
                this.StandardInfo = Convert<string>(Row["STANDARD_INFO"]);
                this.LocalInfo = Convert<string>(Row["LOCAL_INFO"]);
                this.TrackingStatus = Convert<string>(Row["TRACKING_STATUS"]);
                this.Memo = Convert<string>(Row["MEMO"]);
            }
            catch
            {

            }
        }
        public void ViewMessage()
        {
            try
            {
                DataTable data = new DataTable();
                // Doubling single quotes stops a waybill number that contains an apostrophe from
                // ending the SQL string literal early.
                string waybillNum = this.WaybillNum?.Replace("'", "''");
                // The inner query sorts successful log rows newest first, and rownum=1 on the
                // outer query keeps only that newest row. Applying rownum inside, before the sort,
                // would pick an unordered row instead.
                string trackingLogSQL = $@"select * from (select * from t_tracking_log t 
                                                 where t.result='Success' and t.waybill_num='{waybillNum}' 
                                                  order by t.request_time desc) where rownum=1";
                data = Core.Proxy.DataRequest.Query(trackingLogSQL, DataColumnUtils.IsSelectedDefaultFalse);
                if (data == null) return;
                // At most one row arrives; with none, Response keeps whatever it held before, and
                // that text is what gets shown.
                foreach (DataRow row in data.Rows)
                {
                    this.Response = row["RESPONSE"] == null ? "" : row["RESPONSE"].ToString();
                }
                // Response is handed to the window's view model before ShowDialog, which blocks
                // until the window closes.
                MessageWidow messageWidow = new MessageWidow();
                (messageWidow.DataContext as MessageViewModel).Response = Response;

                messageWidow.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        public void GrabInformation()
        {
            try
            {

                // Sends the waybill number under the key id, wrapped in a one-element array, to
                // /tracking/waybillNum. Success only means the request was accepted, and the grid
                // is not reloaded here.
                var querycondition = new Dictionary<string, dynamic>();
                querycondition.Add("id", this.WaybillNum);
                var parameters = new List<dynamic>();
                parameters.Add(querycondition);
                var json = JsonConvert.SerializeObject(parameters);
                var result = Core.Proxy.DataRequest.Post<dynamic>("/tracking/waybillNum", json);
                if (result.Status == "success")
                {
                    Toast.Show(Core.Proxy.Language.Get("Lang.InstructionSent"));
                }
                else
                {
                    System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.InstructionSentFail") + result.Message);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
