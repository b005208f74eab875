/*
 * The view model behind a dialog that creates or edits one operation record. The caller sets ID
 * before the dialog opens. QueryCommand then copies that record's columns from t_order_activity
 * into the bound properties. SaveCommand checks the three required fields, turns them into JSON
 * and posts them to the add or update endpoint, depending on whether ID is set. A successful save
 * sets DialogResult to true, and a failure or exception shows a message and leaves the window
 * open.
 */
using Controls.ViewModels;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using System;
using System.Data;

using System.Windows;

namespace Primary.ViewModels.OM
{
    /// <summary>
    /// Backs both the add and the edit dialog: a null ID means a new record, and a set ID means an
    /// edit of that record.
    /// </summary>
    public class OperationRecordAddViewModel : NotificationObject
    {
        /// <summary>
        /// Nothing runs Query at construction, so this command must run after ID has been set, or
        /// it returns without loading anything.
        /// </summary>
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        private int? _id;

        public int? ID
        {
            get { return _id; }
            set
            {
                _id = value;
                this.RaisePropertyChanged("ID");
            }
        }
        private string _waybillNum;

        public string WaybillNum
        {
            get { return _waybillNum; }
            set
            {
                _waybillNum = value;
                this.RaisePropertyChanged("WaybillNum");
            }
        }
        private string _operationType;

        public string OperationType
        {
            get { return _operationType; }
            set
            {
                _operationType = value;
                this.RaisePropertyChanged("OperationType");
            }
        }
        private string _memo;

        public string Memo
        {
            get { return _memo; }
            set
            {
                _memo = value;
                this.RaisePropertyChanged("Memo");
            }
        }
        private string _place;

        public string Place
        {
            get { return _place; }
            set
            {
                _place = value;
                this.RaisePropertyChanged("Place");
            }
        }

        public OperationRecordAddViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            // The save and close commands take the dialog window as their parameter, because a
            // successful save and the close action both act on that window.
            SaveCommand = new DelegateCommand<Window>(Add);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
        }
        /// <summary>
        /// 修改Query
        /// </summary>
        public void Query()
        {

            // With no ID the dialog is in add mode, so the fields keep whatever the user types and
            // nothing is loaded.
            if (!ID.HasValue)
            {
                return;
            }

            // The query only identifies the record to edit. Saving an edit goes through the
            // /orderActivity/update service, not through SQL.
            var sql = string.Format(@"SELECT * FROM t_order_activity t  where t.id={0}", ID);
            // If no row matches, the fields keep their current values, and if several match, the
            // last row read wins. A database NULL becomes an empty string through
            // DBNull.ToString().
            foreach (DataRow row in Core.Proxy.DataRequest.Query(sql).Rows)
            {
                WaybillNum = row["Waybill_Num"].ToString();
                Memo = row["MEMO"].ToString();
                OperationType = row["ACTIVITY_TYPE"].ToString();
                Place = row["PLACE"].ToString();

            }
        }
        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="win"></param>
        public void Add(Window win)
        {
            // The branch is chosen only by ID: null posts to /orderActivity/add, and any value
            // posts to /orderActivity/update with that id.
            if (!ID.HasValue)
            {
                try
                {
                    // The property names here become the JSON field names sent to the service, so
                    // renaming them changes the request body.
                    var item = new
                    {
                        activityType = OperationType.Convert<string>(),
                        waybillNum = WaybillNum.Convert<string>(),
                        memo = Memo.Convert<string>(),
                        place = Place.Convert<string>()
                    };

                    // Checks run in the order type, waybill number, place, and the first empty one
                    // stops the save, so one save reports at most one missing field.
                    // Whitespace-only text counts as missing, so a place of "  " shows the
                    // Location message. Memo is optional.
                    if (string.IsNullOrWhiteSpace(item.activityType))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.OperationType"));
                        return;
                    }
                    if (string.IsNullOrWhiteSpace(item.waybillNum))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.WaybillNumber"));
                        return;
                    }
                    if (string.IsNullOrWhiteSpace(item.place))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Location"));
                        return;
                    }
                    //数据请求
                    string jsonStr = JsonConvert.SerializeObject(item);
                    // Waits up to 300000 (five minutes) for the service. Any reply other than
                    // "success" keeps the dialog open so the user can retry.
                    var res = DataRequest.Post<int?>("/orderActivity/add", jsonStr, 300000, true);
                    if (res.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.SaveSuccess"));
                        // Setting DialogResult closes a window shown with ShowDialog and hands
                        // true back to the caller.
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.SaveFailed"));
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from building, serializing or posting the request end up here,
                    // and the window stays open with the exception text shown.
                    MessageBox.Show(e.Message);
                }
            }
            else
            {
                try
                {
                    // Same body as the add request, plus the id that tells the service which
                    // record to change.
                    var item = new
                    {
                        id = ID,
                        activityType = OperationType.Convert<string>(),
                        waybillNum = WaybillNum.Convert<string>(),
                        memo = Memo.Convert<string>(),
                        place = Place.Convert<string>()
                    };
                    // The edit branch checks the same three fields in the same order as the add
                    // branch, so an edit cannot clear a required value.
                    if (string.IsNullOrWhiteSpace(item.activityType))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.ExpressModel"));
                        return;
                    }
                    if (string.IsNullOrWhiteSpace(item.waybillNum))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.WaybillNumber"));
                        return;
                    }
                    if (string.IsNullOrWhiteSpace(item.place))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Location"));
                        return;
                    }
                    //数据请求
                    string jsonStr = JsonConvert.SerializeObject(item);
                    // Uses the same five-minute timeout and the exact "success" status check as
                    // the add request.
                    var res = DataRequest.Post<int?>("/orderActivity/update", jsonStr, 300000, true);
                    if (res.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.SaveSuccess"));
                        // This hands true back to the caller's ShowDialog, which is how the caller
                        // can tell that a save happened and the list needs refreshing.
                        win.DialogResult = true;
                    }
                    else
                    {
                        // The dialog stays open with the fields unchanged, so the user can correct
                        // them and save again.
                        MessageBox.Show(Language.Get("Lang.SaveFailed"));
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }
        }
        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="win"></param>
        public void CloseWindown(Window win)
        {
            // Closing without setting DialogResult makes ShowDialog return false, so a caller that
            // reloads only on true skips the refresh.
            win.Close();
        }
    }
}
