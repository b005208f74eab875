/*
 * Backs a dialog that posts one tracking event for a waybill to the server. The constructor reads
 * a comma-separated list of cost types from the t_config table and loads it into a one-column
 * DataTable for the view. Track opens a selection dialog and copies the chosen event's text into
 * the bound properties. Save then checks that a waybill number and an event are present,
 * serializes the fields to JSON and posts them, closing the dialog only when the server answers
 * "success". Each property setter raises PropertyChanged with its own name, so the bound view
 * refreshes on every assignment.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Views.WIN;
using LineSetting.ViewModels.WIN;

namespace Primary.ViewModels.service
{
    public class OrderTrackBulkAddViewModel : NotificationObject
    {

        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand TrackCommand { get; private set; }
        /// <summary>
        /// Builds the cost-type list once, at construction. For a config value of "a,b,c", Split
        /// yields three strings and Data gets three rows with Name "a", "b" and "c", in the stored
        /// order.
        /// </summary>
        public OrderTrackBulkAddViewModel()
        {
            string[] costTypes = DataRequest.QueryOne<string>(string.Format("select t.value from t_config t where t.key='cost.type'")).Split(',');
            var per_usage = costTypes;
            Data = new DataTable();
            Data.Columns.Add("Name", typeof(string));
            foreach (var i in per_usage)
            {
                DataRow dr = Data.NewRow();
                dr["Name"] = Converter.Convert<string>(i);
                Data.Rows.Add(dr);
            }
            // The commands are bound to methods of this instance; Save and Close take the owning
            // Window as their command parameter.
            this.TrackCommand = new DelegateCommand(this.Track);
            this.SaveCommand = new DelegateCommand<Window>(this.Save);
            this.CloseCommand = new DelegateCommand<Window>(this.CloseWindown);
        }
        /// <summary>
        /// Left null until the user picks a time; Save then falls back to the current time.
        /// </summary>
        private DateTime? _startTime;
        public DateTime? StartTime
        {
            set
            {
                _startTime = value;
                RaisePropertyChanged("StartTime");
            }
            get
            {
                return _startTime;
            }
        }
        private string _location;
        public string Location
        {
            set
            {
                _location = value;
                RaisePropertyChanged("Location");
            }
            get
            {
                return _location;
            }
        }
        private string _localInfo;
        public string LocalInfo
        {
            set
            {
                _localInfo = value;
                RaisePropertyChanged("LocalInfo");
            }
            get
            {
                return _localInfo;
            }
        }
        private string _standardInfo;
        public string StandardInfo
        {
            set
            {
                _standardInfo = value;
                RaisePropertyChanged("StandardInfo");
            }
            get
            {
                return _standardInfo;
            }
        }
        private string _info;
        public string Info
        {
            set
            {
                _info = value;
                RaisePropertyChanged("Info");
            }
            get
            {
                return _info;
            }
        }
        private string _trackingName;
        public string TrackingName
        {
            set
            {
                _trackingName = value;
                RaisePropertyChanged("TrackingName");
            }
            get
            {
                return _trackingName;
            }
        }
        private string _trackingStatus;
        public string TrackingStatus
        {
            set
            {
                _trackingStatus = value;
                RaisePropertyChanged("TrackingStatus");
            }
            get
            {
                return _trackingStatus;
            }
        }
        private string _memo;
        public string Memo
        {
            set
            {
                _memo = value;
                RaisePropertyChanged("Memo");
            }
            get
            {
                return _memo;
            }
        }
        /// <summary>
        /// Filled in the constructor with a single string column, Name, and one row per configured
        /// cost type.
        /// </summary>
        private DataTable _data;
        public DataTable Data
        {
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
            get
            {
                return _data;
            }
        }
        /// <summary>
        /// 费用类型
        /// </summary>
        private string _costType;
        /// <summary>
        /// 费用类型
        /// </summary>
        public string CostType
        {
            set
            {
                _costType = value;
                RaisePropertyChanged("CostType");
            }
            get
            {
                return _costType;
            }
        }
        /// <summary>
        /// 分摊方式
        /// </summary>
        private string _apportionType;
        /// <summary>
        /// 分摊方式
        /// </summary>
        public string ApportionType
        {
            set
            {
                _apportionType = value;
                RaisePropertyChanged("ApportionType");
            }
            get
            {
                return _apportionType;
            }
        }
        /// <summary>
        /// 费用
        /// </summary>
        private decimal _amount;
        /// <summary>
        /// 费用
        /// </summary>
        public decimal Amount
        {
            set
            {
                _amount = value;
                RaisePropertyChanged("Amount");
            }
            get
            {
                return _amount;
            }
        }
        /// <summary>
        /// 运单号
        /// </summary>
        private string _waybillNum;
        /// <summary>
        /// 运单号
        /// </summary>
        public string WaybillNum
        {
            set
            {
                _waybillNum = value;
                RaisePropertyChanged("WaybillNum");
            }
            get
            {
                return _waybillNum;
            }
        }

        /// <summary>
        /// Shows TrackSelectedWindow modally and copies values back only when the dialog returns
        /// true. Cancelling or closing it returns false or null and leaves every property as it
        /// was.
        /// </summary>
        public void Track()
        {
            TrackSelectedWindow win = new TrackSelectedWindow();
            bool? result = win.ShowDialog();
            if (result == true)
            {
                // Reads from the dialog's DataContext, cast as TrackSelectedViewModel. Info is
                // filled from the dialog's StandardInfo value, not from a separate field.
                this.TrackingStatus = ((win.DataContext) as TrackSelectedViewModel).TrackingStatus;
                this.LocalInfo = ((win.DataContext) as TrackSelectedViewModel).LocalInfo;
                this.StandardInfo = ((win.DataContext) as TrackSelectedViewModel).StandardInfo;
                this.TrackingStatus = ((win.DataContext) as TrackSelectedViewModel).TrackingStatus;
                this.Info= ((win.DataContext) as TrackSelectedViewModel).StandardInfo;
            }

        }
        /// <summary>
        /// Validates, posts and reports the outcome in a message box. On any validation failure or
        /// server failure the window stays open, so the user can correct the input and try again.
        /// </summary>
        public void Save(Window win)
        {
            // Only these eight fields go into the request body. When StartTime is null, the
            // current time is formatted to whole seconds and that text is converted back to a
            // DateTime? through Converter.
            var obj = new
            {
                startTime = StartTime == null ? Converter.Convert<DateTime?>(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")) : Converter.Convert<DateTime?>(StartTime),
                location = this.Location,
                localInfo =this.LocalInfo,
                standardInfo = this.StandardInfo,
                info= this.Info,
                memo = this.Memo,                
                waybillNum= this.WaybillNum,
                trackingStatus = this.TrackingStatus
            };
            // The waybill number is checked first. Blank or whitespace-only input shows the
            // "required" alert and ends Save before anything is sent.
            if (string.IsNullOrWhiteSpace(Converter.Convert<string>(obj.waybillNum)))
            {
                MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.WaybillNumber"));
                return;
            }
            // standardInfo is normally filled by Track, so an empty value means no event has been
            // picked yet; the user is asked to select one.
            if (string.IsNullOrWhiteSpace(Converter.Convert<string>(obj.standardInfo)))
            {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.Event"));
                return;
            }
            try
            {
                // Serialization and the post share one try block, so an exception from either is
                // shown as its message and the window stays open.
                string postData = JsonConvert.SerializeObject(obj);
                // Success is decided only by the response's Status string equalling "success"; the
                // int? result itself is not read.
                if (DataRequest.Post<int?>("/tracking/batchAdd", postData, 300000, true).Status == "success")
                {
                    MessageBox.Show(Language.Get("Lang.SaveSuccess"));
                    // Setting DialogResult on a window opened with ShowDialog closes it and
                    // returns true to whoever opened it.
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Closes the window without setting DialogResult, so a caller that used ShowDialog gets a
        /// result other than true.
        /// </summary>
        public void CloseWindown(Window win)
        {
            win.Close();
        }
    }
    /// <summary>
    /// A plain holder of string fields for one tracking entry: city, date, status and state id,
    /// note, error and error id, and tk values. Its lower-case and underscore names match JSON keys
    /// of the same spelling when Json.NET maps them.
    /// </summary>
    class trackItem
    {
        public string city { get; set; }
        public string date { get; set; }

        public string status { get; set; }
        public string state_id { get; set; }

        public string note { get; set; }

        public string error { get; set; }

        public string error_id { get; set; }

        public string tk { get; set; }

        public string tk_iid { get; set; }
    }
}
