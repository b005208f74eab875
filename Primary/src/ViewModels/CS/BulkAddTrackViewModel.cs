/*
 * Backs a dialog that posts one tracking entry built from its form fields. The constructor fills a
 * one-column name table from a comma-separated config value. It also sets up the commands, loads
 * the track status lists and sets StartTime to the current minute. Track copies status, location
 * texts and code from a modal selection dialog. Save checks the waybill number and standard info,
 * then posts the fields as JSON to "/tracking/add" and closes the dialog on success.
 * SelectTrackingSetting filters DataTrackStatus out of SaveTrackStatus, which stays the unfiltered
 * source.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Utils;
using LineSetting.ViewModels.WIN;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace Primary.ViewModels.CS
{
    /// <summary>
    /// 批量加入轨迹
    /// </summary>
    public class BulkAddTrackViewModel : NotificationObject
    {
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<string> SelectTrackStatusCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand TrackCommand { get; private set; }
        
        public DelegateCommand TimeCommand { get; private set; }
        /// <summary>
        /// Unfiltered status list. SelectTrackingSetting builds DataTrackStatus from it, so
        /// replacing it with a filtered list would make filtered-out entries impossible to get
        /// back.
        /// </summary>
        private List<IntEntry> _saveTrackStatus;
        public List<IntEntry> SaveTrackStatus
        {
            get { return _saveTrackStatus; }
            set { _saveTrackStatus = value; RaisePropertyChanged("SaveTrackStatus"); }
        }
        private List<IntEntry> _dataTrackStatus;
        public List<IntEntry> DataTrackStatus
        {
            get { return _dataTrackStatus; }
            set { _dataTrackStatus = value; RaisePropertyChanged("DataTrackStatus"); }
        }
        private DateTime? _startTime;
        public DateTime? StartTime
        {
            get { return _startTime; }
            set { _startTime = value; RaisePropertyChanged("StartTime"); }
        }
        private string _location;
        public string Location
        {
            get { return _location; }
            set { _location = value; RaisePropertyChanged("Location"); }
        }
        private string _localInfo;
        public string LocalInfo
        {
            get { return _localInfo; }
            set { _localInfo = value; RaisePropertyChanged("LocalInfo"); }
        }
        private string _standardInfo;
        public string StandardInfo
        {
            get { return _standardInfo; }
            set { _standardInfo = value; RaisePropertyChanged("StandardInfo"); }
        }
        private string _trackingStatus;
        public string TrackingStatus
        {
            get { return _trackingStatus; }
            set { _trackingStatus = value; RaisePropertyChanged("TrackingStatus"); }
        }
        private string _memo;
        public string Memo
        {
            get { return _memo; }
            set { _memo = value; RaisePropertyChanged("Memo"); }
        }
        /// <summary>
        /// One "Name" column with one row per comma-separated item of the 'cost.type' config value.
        /// </summary>
        private DataTable _data;
        public DataTable Data
        {
            get { return _data; }
            set { _data = value; RaisePropertyChanged("Data"); }
        }
        private string _waybillNum;
        public string WaybillNum
        {
            get { return _waybillNum; }
            set { _waybillNum = value; RaisePropertyChanged("WaybillNum"); }
        }
        private string _trackCode;
        public string TrackCode
        {
            get { return _trackCode; }
            set { _trackCode = value; RaisePropertyChanged("TrackCode"); }
        }
        public BulkAddTrackViewModel()
        {
            string strSql1 = string.Format(@"select t.value from t_config t where t.key='cost.type'");
            string StrList1 = DataRequest.QueryOne<string>(strSql1);
            // For example, a value of "A,B" gives the two rows "A" and "B". Empty items between
            // commas still become rows.
            string[] sArray = StrList1.Split(',');
            Data = new DataTable();
            Data.Columns.Add("Name", typeof(string));
            foreach (string i in sArray)
            {
                DataRow dataRow = Data.NewRow();
                dataRow["Name"] = Converter.Convert<string>(i);
                Data.Rows.Add(dataRow);
            }
            TrackCommand = new DelegateCommand(Track);
            SaveCommand = new DelegateCommand<Window>(Save);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
            TimeCommand = new DelegateCommand(SelectTime);
            SelectTrackStatusCommand = new DelegateCommand<string>(SelectTrackingSetting);
            DataTrackStatus = new EnumProvider().TrackStatus;
            // SaveTrackStatus keeps the full list so that filtering can always start over from it.
            SaveTrackStatus = new EnumProvider().TrackStatus;
            // Formatting to "yyyy-MM-dd HH:mm" and parsing back drops seconds and fractions, so
            // 14:05:37.2 becomes 14:05:00.
            string curDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            if (DateTime.TryParse(curDateTime, out DateTime tmp_Time))
            {
                this.StartTime = tmp_Time;
            }
        }

        /// <summary>
        /// 轨迹编码
        /// </summary>
        public void Track()
        {
            // The dialog is modal. Its values are copied only when ShowDialog returns true, so
            // cancelling keeps whatever was selected before.
            TrackSelectedWindow trackSelectedWindow = new TrackSelectedWindow();
            var rs = trackSelectedWindow.ShowDialog();
            if (rs == true)
            {
                this.TrackingStatus = (trackSelectedWindow.DataContext as TrackSelectedViewModel).TrackingStatus;
                this.LocalInfo = (trackSelectedWindow.DataContext as TrackSelectedViewModel).LocalInfo;
                this.StandardInfo = (trackSelectedWindow.DataContext as TrackSelectedViewModel).StandardInfo;
                // The code comes from the "CODE" column of the row picked in the dialog.
                this.TrackCode = (trackSelectedWindow.DataContext as TrackSelectedViewModel).DataRow["CODE"].ToString();
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="win"></param>
        public void Save(Window win)
        {
            // With no StartTime, today's date string is converted back, so the time falls to
            // midnight of the current day. The anonymous property names become the JSON keys.
            var result = new
            {
                time = StartTime == null ? Converter.Convert<DateTime?>(DateTime.Now.ToString("yyyy-MM-dd")) : Converter.Convert<DateTime?>(StartTime),
                location = Location,
                localInfo = LocalInfo,
                standardInfo = StandardInfo,
                memo = Memo,
                waybillNum = WaybillNum,
                trackingStatus = TrackingStatus,
            };
            // Checks run in order: the waybill number first, then the event. The first missing
            // field is reported and nothing is posted.
            if (string.IsNullOrWhiteSpace(Converter.Convert<string>(result.waybillNum)))
            {
                MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.WaybillNumber"));
                return;
            }
            // StandardInfo is filled by Track, so an event normally has to be picked in the
            // selection dialog first.
            if (string.IsNullOrWhiteSpace(Converter.Convert<string>(result.standardInfo)))
            {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.Event"));
                return;
            }
            try
            {
                var json = JsonConvert.SerializeObject(result);
                var rs = DataRequest.Post<int?>("/tracking/add", json, 300 * 1000, true);
                // Only the "success" status sets DialogResult and closes the dialog. Any other
                // status shows the server message and leaves the form open for correction.
                if (rs.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    win.DialogResult= true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed")+ ":" + rs.Message);
                }

            }
            catch (Exception e)
            {
                // Errors from serializing or posting are shown as a message, and the window stays
                // open.
                MessageBox.Show(e.Message);
            }

        }
        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="win"></param>
        public void CloseWindown(Window win)
        {
            // Closes without setting DialogResult, so the caller sees the dialog as cancelled.
            win.Close();
        }
        /// <summary>
        /// Resets StartTime to the current minute in the same way as the constructor.
        /// </summary>
        public void SelectTime()
        {
            string curDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            if (DateTime.TryParse(curDateTime, out DateTime tmp_Time))
            {
                this.StartTime = tmp_Time;
            }
        }
        /// <summary>
        /// 物流状态总体查询
        /// </summary>
        /// <param name="text">查询条件</param>
        private void SelectTrackingSetting(string text)
        {
            // Null or empty text restores the full list. Whitespace-only text trims to "", which
            // every name contains, so all entries come back as a new list.
            if (string.IsNullOrEmpty(text))
            {
                DataTrackStatus = SaveTrackStatus;
            }
            else
            {
                // Matching uses string.Contains and is case-sensitive. Input like " Del " is
                // trimmed to "Del" first.
                this.DataTrackStatus = SaveTrackStatus.Where(i => i.Name.Contains(text.Trim().ToString())).ToList();
            }
        }
    }
}
