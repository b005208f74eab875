/*
 * Backs a WPF window where a user picks a main waybill, loads its tracking events into a grid, and
 * adds or deletes events through HTTP posts. Dialogs supply the waybill (SelectMainNumber), the
 * tracking network (SelectNetwork), and the event code with its status and texts (Track, or
 * SelectTrackingEnter by code). These values fill bound properties, which Add then reads back into
 * a JSON body. Id is the shared key: Query, Add and the refresh after a grab all need it set
 * first. Two list pairs each keep a full copy and a filtered copy, and every filter starts again
 * from the full copy.
 */
using Primary.Utils;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using LineSetting.ViewModels.WIN;
using Primary.Views.OM;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace Primary.ViewModels
{
    public class TotalOrderTrackViewModel : NotificationObject
    {
        #region Model
        /// <summary>
        /// Filtered view of the order-track list bound to the UI. SelectOrderTrack rebuilds it from
        /// SaveOrderTracks, so filtering never loses entries.
        /// </summary>
        private List<OrderTrack> _dataOrderTracks;
        /// <summary>
        /// Each command is created in the constructor and calls the method of matching purpose.
        /// None of them has a can-execute check, so every command is always enabled.
        /// </summary>
        public DelegateCommand<string> SelectOrderTracks { get; private set; }
        public DelegateCommand GraspCommand { get; private set; }
        public DelegateCommand SelectNetworkCommand { get; private set; }
        public DelegateCommand SelectTrackingSettingCommand { get; private set; }
        public DelegateCommand SelectMainNumberCommand { get; private set; }
        public DelegateCommand<Window> AddCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand ClearCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand TrackCommand { get; private set; }
        public DelegateCommand TimeCommand { get; private set; }
        public DelegateCommand SelectTrackingEnterCommand { get; private set; }

        public List<OrderTrack> DataOrderTracks
        {
            get { return _dataOrderTracks; }
            set
            {
                _dataOrderTracks = value;
                RaisePropertyChanged("DataOrderTracks");
            }
        }

        private List<OrderTrack> _saveOrderTracks; //单号数据
        /// <summary>
        /// Full, unfiltered source for DataOrderTracks. It is loaded once in the constructor and
        /// never narrowed.
        /// </summary>
        public List<OrderTrack> SaveOrderTracks
        {
            get { return _saveOrderTracks; }
            set
            {
                _saveOrderTracks = value;
                RaisePropertyChanged("SaveOrderTracks");
            }
        }

        private string server_type;
        public string Server_Type
        {
            get { return server_type; }
            set
            {
                server_type = value;
                RaisePropertyChanged("Server_Type");
            }
        }

        /// <summary>
        /// Comma-separated network codes. SelectNetwork builds it, and Grasp sends it as
        /// networkNumber.
        /// </summary>
        private string _trackingNetwork;
        public string TrackingNetwork
        {
            get { return _trackingNetwork; }
            set
            {
                _trackingNetwork = value;
                RaisePropertyChanged("TrackingNetwork");
            }
        }

        private bool _isDropDownOpen = false;
        /// <summary>
        /// Set to true by SelectTrackingSetting after it filters, so the bound combo box opens on
        /// the new matches.
        /// </summary>
        public bool IsDropDownOpen
        {
            get { return _isDropDownOpen; }
            set
            {
                _isDropDownOpen = value;
                RaisePropertyChanged("IsDropDownOpen");
            }
        }

        private List<StringEntry> _saveDataTrackingConfig;
        /// <summary>
        /// Full tracking-config list. SelectTrackingSetting filters from it into
        /// DataTrackingConfig, so each new search sees every entry again.
        /// </summary>
        public List<StringEntry> SaveDataTrackingConfig
        {
            get { return _saveDataTrackingConfig; }
            set
            {
                _saveDataTrackingConfig = value;
                RaisePropertyChanged("SaveDataTrackingConfig");
            }
        }

        private List<StringEntry> _dataTrackingConfig;
        public List<StringEntry> DataTrackingConfig
        {
            get { return _dataTrackingConfig; }
            set
            {
                _dataTrackingConfig = value;
                RaisePropertyChanged("DataTrackingConfig");
            }
        }
        private DataTable _data;
        /// <summary>
        /// Rows from Query: one per tracking event of the chosen waybill. Delete replaces it with a
        /// fresh table after removing a row.
        /// </summary>
        public DataTable Data
        {
            get { return _data; }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }

        private DataRowView _row;
        /// <summary>
        /// Currently selected grid row. Delete reads its ID column and removes this exact row from
        /// Data.
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }

        private int? _totalOrderId;
        public int? TotalOrderId
        {
            get { return _totalOrderId; }
            set
            {
                _totalOrderId = value;
                RaisePropertyChanged("TotalOrderId");
            }
        }

        private int? _id;
        /// <summary>
        /// Id of the selected main waybill. Query returns early while it is null, and Add refuses
        /// to post without it.
        /// </summary>
        public int? Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        private string _mwbNum;
        /// <summary>
        /// Waybill number as text. Grasp converts it with Convert.ToInt64, so "123" becomes 123,
        /// but "" or non-digits throw and are caught there.
        /// </summary>
        public string MwbNum
        {
            get { return _mwbNum; }
            set
            {
                _mwbNum = value;
                RaisePropertyChanged("MwbNum");
            }
        }

        private string _source;
        public string Source
        {
            get { return _source; }
            set
            {
                _source = value;
                RaisePropertyChanged("Source");
            }
        }

        private DateTime? _originalTime;
        public DateTime? OriginalTime
        {
            get { return _originalTime; }
            set
            {
                _originalTime = value;
                RaisePropertyChanged("OriginalTime");
            }
        }

        private string _originalLocation;
        public string OriginalLocation
        {
            get { return _originalLocation; }
            set
            {
                _originalLocation = value;
                RaisePropertyChanged("OriginalLocation");
            }
        }

        private string _localInfo;
        public string LocalInfo
        {
            get { return _localInfo; }
            set
            {
                _localInfo = value;
                RaisePropertyChanged("LocalInfo");
            }
        }

        private DateTime? _time;
        public DateTime? Time
        {
            get { return _time; }
            set
            {
                _time = value;
                RaisePropertyChanged("Time");
            }
        }

        private string _location;
        public string Location
        {
            get { return _location; }
            set
            {
                _location = value;
                RaisePropertyChanged("Location");
            }
        }

        private string _info;
        /// <summary>
        /// Search text for the tracking-setting drop-down. SelectTrackingSetting chooses the Name
        /// or Value filter from its characters.
        /// </summary>
        public string Info
        {
            get { return _info; }
            set
            {
                _info = value;
                RaisePropertyChanged("Info");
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

        private int? _trackingStatus;
        /// <summary>
        /// Status copied from the chosen tracking config, either by Track or by
        /// SelectTrackingEnter, and sent by Add as trackingStatus.
        /// </summary>
        public int? TrackingStatus
        {
            get { return _trackingStatus; }
            set
            {
                _trackingStatus = value;
                RaisePropertyChanged("TrackingStatus");
            }
        }

        private string _standardInfo;
        public string StandardInfo
        {
            get { return _standardInfo; }
            set
            {
                _standardInfo = value;
                RaisePropertyChanged("StandardInfo");
            }
        }

        private string _trackCode;
        /// <summary>
        /// Config code. Track fills it from the dialog's CODE column, and SelectTrackingEnter uses
        /// it as the query parameter.
        /// </summary>
        public string TrackCode
        {
            get { return _trackCode; }
            set
            {
                _trackCode = value;
                RaisePropertyChanged("TrackCode");
            }
        }

        public int? VolumetricMethod { get; set; }

        public decimal? VolumetricRate { get; set; }


        #endregion
        /// <summary>
        /// 构造函数
        /// </summary>
        public TotalOrderTrackViewModel()
        {
            // Each list comes from a new DynamicDataProvider. The full copy and the displayed copy
            // both start with the whole list.
            SaveOrderTracks = new DynamicDataProvider().OrderTracksList;
            DataOrderTracks = new DynamicDataProvider().OrderTracksList;

            SelectOrderTracks = new DelegateCommand<string>(SelectOrderTrack);
            GraspCommand = new DelegateCommand(Grasp);
            SelectNetworkCommand = new DelegateCommand(SelectNetwork);
            QueryCommand = new DelegateCommand(Query);
            SelectTrackingSettingCommand = new DelegateCommand(SelectTrackingSetting);
            SelectMainNumberCommand = new DelegateCommand(SelectMainNumber);
            AddCommand = new DelegateCommand<Window>(Add);
            DeleteCommand = new DelegateCommand(Delete);
            ClearCommand = new DelegateCommand(Clear);
            CloseCommand = new DelegateCommand<Window>(Close);
            SaveDataTrackingConfig = new DynamicDataProvider().TrackingConfig;
            DataTrackingConfig = new DynamicDataProvider().TrackingConfig;
            TrackCommand = new DelegateCommand(Track);
            TimeCommand = new DelegateCommand(SelectTime);
            SelectTrackingEnterCommand = new DelegateCommand(SelectTrackingEnter);

            // Formatting to "yyyy-MM-dd HH:mm" and parsing back drops seconds, so 14:37:52 becomes
            // 14:37:00. If parsing fails, Time keeps its earlier value.
            DateTime time = new DateTime();
            string t = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            if (DateTime.TryParse(t, out time))
            {
                Time = time;
            }
        }

        /// <summary>
        /// 用于过滤跟踪信息
        /// </summary>
        /// <param name="text"></param>
        public void SelectOrderTrack(string text)
        {
            // An empty filter hands back the whole list itself, not a copy. A filter is a
            // substring match on Name and is case-sensitive.
            if (string.IsNullOrEmpty(text))
            {
                DataOrderTracks = SaveOrderTracks;
            }
            else
            {
                DataOrderTracks = SaveOrderTracks.Where(i => i.Name.Contains(text)).ToList();
            }
        }

        public void SelectNetwork()
        {
            TrackNetworkSelectWindow trackNetwork = new TrackNetworkSelectWindow();
            bool? select = trackNetwork.ShowDialog();
            if (select == true)
            {
                // Only an exactly empty string replaces the value with the whole dialog result. A
                // null value also takes this branch, and null plus "A" gives "A". A filled value
                // gets the single chosen code appended after a comma, so "A" plus "B" gives
                // "A,B".
                if (TrackingNetwork != "")
                {
                    string NetworkSelect = (trackNetwork.DataContext as LineSetting.ViewModels.TrackNetworkSelectWindowViewModel).Result;
                    // RemoveEmptyEntries drops blanks, so a result of "B," counts as one code. A
                    // result of "B,C" gives two entries, which are rejected, leaving
                    // TrackingNetwork unchanged.
                    string[] sArray = NetworkSelect.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (!sArray.Count().Equals(1))
                    {
                        MessageBox.Show(Language.Get("Lang.PleaseSelectOneTracknetWork"));
                        return;
                    }

                    TrackingNetwork = string.IsNullOrEmpty(TrackingNetwork) ? sArray[0] : TrackingNetwork + "," + sArray[0];
                }
                else
                {
                    TrackingNetwork = (trackNetwork.DataContext as LineSetting.ViewModels.TrackNetworkSelectWindowViewModel).Result;
                }
            }
        }

        /// <summary>
        /// Asks the server to add the main waybill for the chosen network. On success it reloads
        /// the grid through Query, which does nothing while Id is null.
        /// </summary>
        public void Grasp()
        {
            try
            {
                if (TrackingNetwork == null)
                {
                    MessageBox.Show(Language.Get("Lang.SelectTrackNetwork"));
                }
                long? mwbNum = null;
                string networkNumber = null;

                // Only null skips the conversion. An empty MwbNum, as Clear leaves it, reaches
                // Convert.ToInt64 and throws FormatException, which the catch shows in full.
                if (MwbNum != null)
                {
                    mwbNum = Convert.ToInt64(MwbNum);
                }
                if (TrackingNetwork != null)
                {
                    networkNumber = TrackingNetwork;
                }

                // Serialized with the anonymous member names as keys, e.g.
                // {"mwbNum":123,"networkNumber":"A,B"}. Null members are written as JSON null.
                var autoAdd = new { mwbNum, networkNumber };
                string ST = JsonConvert.SerializeObject(autoAdd);
                Result<int?> aa = DataRequest.Post<int?>("/tracking/autoAddMainWaybill", ST, 300000, true);
                if (aa.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.GraspSuccess"));
                    Query();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.GrabFailure") + ":" + aa.Message);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// 选择操作类型
        /// </summary>
        private void SelectTrackingEnter()
        {
            try
            {
                Dictionary<string, object> trackingConfig = new Dictionary<string, object>();
                List<object> dictparams = new List<object>();
                string dictsql = string.Format(@"select t.id, t.code, t.name, t.alias, t.tracking_status
    from t_tracking_config t
   where code =?");
                // The code is passed as a parameter for the ? placeholder rather than formatted
                // into the SQL text.
                dictparams.Add(TrackCode);
                trackingConfig = DataRequest.QueryDictionary(dictsql, dictparams.ToArray(), true);

                // Keys are read in upper case. If the returned dictionary lacks one of them, its
                // indexer throws, and the catch shows the message with these fields only partly
                // updated.
                TrackingStatus = Converter.Convert<int?>(trackingConfig["TRACKING_STATUS"]);
                LocalInfo = Converter.Convert<string>(trackingConfig["NAME"]);
                StandardInfo = Converter.Convert<string>(trackingConfig["ALIAS"]);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 用于选择跟踪路径
        /// </summary>
        public void Track()
        {
            // Only a true dialog result copies values back, so Cancel leaves every field as it
            // was.
            TrackSelectedWindow trackSelectedWindow = new TrackSelectedWindow();
            bool? result = trackSelectedWindow.ShowDialog();
            if (result == true)
            {

                TrackingStatus = Converter.Convert<int?>((trackSelectedWindow.DataContext as TrackSelectedViewModel).TrackingStatus);
                LocalInfo = (trackSelectedWindow.DataContext as TrackSelectedViewModel).LocalInfo;
                StandardInfo = (trackSelectedWindow.DataContext as TrackSelectedViewModel).StandardInfo;
                // Filling TrackCode here keeps it consistent with the three fields above, because
                // SelectTrackingEnter looks the same config up by this code.
                TrackCode = (trackSelectedWindow.DataContext as TrackSelectedViewModel).DataRow["CODE"].ToString();
            }
        }
        /// <summary>
        /// 选择时间
        /// </summary>
        public void SelectTime()
        {
            // Same minute-truncation as the constructor: seconds are dropped by formatting and
            // reparsing.
            DateTime time = new DateTime();
            string t = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            if (DateTime.TryParse(t, out time))
            {
                Time = time;
            }
        }

        public void Query()
        {
            if (Id == null)
            {
                return;
            }
            //查询物流图执行的方法
            try
            {
                // The left join keeps a waybill with no events as one row holding mwb_num and null
                // tracking columns. Rows are ordered by event time. Id is an int here, so only
                // digits are formatted in.
                string tp = string.Format(@" select t.mwb_num,m.*
                                                      from t_main_waybill t
                                                      left join t_main_waybill_tracking m
                                                        on t.id = m.mwb_id
                                                    where t.id ='{0}' order by m.time", Id);
                // Any failure is swallowed, so Data keeps its previous table.
                Data = DataRequest.Query(tp, DataColumnUtils.IsSelectedDefaultFalse, true);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 物流设置下拉框
        /// </summary>
        private void SelectTrackingSetting()
        {
            try
            {
                // Whitespace restores the full list. Execution still continues: an empty string
                // has no characters, so the loop adds nothing, while a null Info throws at
                // ToCharArray and the outer catch returns.
                if (String.IsNullOrWhiteSpace(Info))
                {
                    DataTrackingConfig = SaveDataTrackingConfig;
                }
                char[] temp = Info.ToCharArray();
                // The filter is rebuilt for each character, so the last character decides which
                // filter stands. For "a到", the Value filter runs first, then the Name filter
                // replaces it.
                foreach (var i in temp)
                {
                    // Characters in this range (the CJK Unified Ideographs block) select the Name
                    // filter. Any other character selects the Value filter.
                    const int startchartindex = 0x4E00, endcharindex = 0x9FBB;

                    if (i >= startchartindex && i <= endcharindex)
                    {
                        // The Name match uses the raw Info, untrimmed and case-sensitive.
                        DataTrackingConfig = SaveDataTrackingConfig.Where(p => p.Name.Contains(Info)).ToList();
                    }
                    else
                    {
                        try
                        {
                            // The Value match upper-cases and trims Info, so " ab" searches for
                            // "AB". Entries with an empty Value are skipped.
                            DataTrackingConfig = SaveDataTrackingConfig.Where(P => !String.IsNullOrEmpty(P.Value) && P.Value.Contains(Info.ToUpper().Trim())).ToList();
                        }
                        catch
                        {
                            return;
                        }
                    }
                    IsDropDownOpen = true;
                }
            }
            catch
            {
                return;
            }
        }

        public void SelectMainNumber()
        {
            // MainNumberState is set before ShowDialog so the dialog's view model has it when the
            // window opens.
            MainNumberSelectWindow win = new MainNumberSelectWindow();
            (win.DataContext as MainNumberSelectViewModel).MainNumberState = 2;
            win.ShowDialog();
            if (win.DialogResult == true)
            {
                MainNumberSelectViewModel selectOrderRU = win.DataContext as MainNumberSelectViewModel;
                // Copying Id and number together keeps the grid, Grasp and Add pointed at the same
                // waybill. Query then loads its events.
                Id = selectOrderRU.Id;
                MwbNum = selectOrderRU.Num;
                Query();
            }
        }

        public void Add(Window win)
        {
            try
            {
                // The JSON keys come from these member names. Without a chosen Time, the current
                // date is formatted without a time of day and converted back, so no time of day is
                // sent.
                var pe = new
                {
                    source = this.Source,
                    time = !Time.HasValue ? Converter.Convert<DateTime?>(DateTime.Now.ToString("yyyy-MM-dd")) : Converter.Convert<DateTime?>(this.Time),
                    location = this.Location,
                    standardInfo = this.StandardInfo,
                    localInfo = this.LocalInfo,
                    trackingStatus = this.TrackingStatus,
                    mwbId = this.Id,
                    memo = this.Memo
                };

                // Checks run in this order: waybill, then event, then location. The first missing
                // value shows its message and stops before anything is posted.
                if (!pe.mwbId.HasValue)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.OrderCollection"));
                    return;
                }
                if (string.IsNullOrWhiteSpace(Converter.Convert<string>(pe.standardInfo)))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.Event"));
                    return;
                }
                if (string.IsNullOrWhiteSpace(Converter.Convert<string>(pe.location)))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.Location"));
                    return;
                }

                string ST = JsonConvert.SerializeObject(pe);
                Result<int?> aa = DataRequest.Post<int?>("/tracking/mainWaybill", ST, 300000, true);
                if (aa.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.AddSuccess"));
                    Query();
                    // ClearOther keeps Id and MwbNum, so the next event can be entered for the
                    // same waybill without choosing it again.
                    ClearOther();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.AddFailed") + aa.Message);
                }
            }
            catch
            {
            }
        }

        public void Delete()
        {
            if (Row != null)
            {
                try
                {
                    // The ID column of the selected grid row identifies the tracking record to
                    // delete on the server.
                    var de = new { id = Converter.Convert<int>(Row["ID"]) };
                    string ST = JsonConvert.SerializeObject(de);
                    Result<int?> aa = DataRequest.Post<int?>("/tracking/deleteMainWaybillTracking", ST, 300000, true);
                    if (aa.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.DeleteSuccess"));
                        // The row is removed locally instead of calling Query. ToTable then builds
                        // a new DataTable in the view's current order, so the setter raises a
                        // change and the grid rebinds.
                        this.Data.Rows.Remove(Row.Row);
                        this.Data = this.Data.DefaultView.ToTable();
                        ClearOther();
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.AddFailed") + aa.Message);
                    }
                }
                catch
                {
                }
            }
        }

        public void Close(Window win)
        {
            win.Close();
        }

        /// <summary>
        /// Resets every input, including Id and MwbNum. Afterwards Query returns early and Add
        /// refuses until a waybill is chosen again. TrackCode and TrackingNetwork are left as they
        /// are.
        /// </summary>
        public void Clear()
        {
            Source = "";
            Id = null;
            MwbNum = "";
            LocalInfo = "";
            StandardInfo = "";
            TrackingStatus = null;
            Info = "";
            Time = null;
            Location = "";
            Memo = "";
        }

        /// <summary>
        /// Same as Clear but keeps Id and MwbNum. Add and Delete use it so the current waybill
        /// stays selected.
        /// </summary>
        public void ClearOther()
        {
            Source = "";
            LocalInfo = "";
            StandardInfo = "";
            TrackingStatus = null;
            Info = "";
            Time = null;
            Location = "";
            Memo = "";
        }

    }
}
