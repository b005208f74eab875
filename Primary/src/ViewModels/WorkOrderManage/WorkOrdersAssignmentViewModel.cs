/*
 * View model for a dialog that assigns work orders to a support agent. The caller fills DataSouse
 * with work-order rows. Save posts one update per row that sets the handler to CustomerService,
 * status 10, the current time and Memo. After each successful update, Save posts an automatic
 * reply message. When no update fails, Save shows a success toast and sets the window's
 * DialogResult. Every property raises PropertyChanged under its literal name, so a rename must
 * also change that string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using Primary.Data;
using Primary.Models;
using Primary.Utils;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Result = Core.Proxy.Result<int?>;

namespace Primary.ViewModels.WorkOrderManage
{
    /// <summary>
    /// 工单分配页面
    /// </summary>
    public class WorkOrdersAssignmentViewModel : NotificationObject
    {        
        private DataRowView _row;

        /// <summary>
        /// 当前选中行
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

        /// <summary>
        /// 分配客服
        /// </summary>
        public string CustomerService
        {
            get { return _customerService; }
            set
            {
                _customerService = value;
                RaisePropertyChanged("CustomerService");
            }
        }

        /// <summary>
        /// Starts as the current user's Id in text form; Save converts it back to int for handlerId
        /// and memberId.
        /// </summary>
        public string _customerService =Core.Proxy.Environmental.Id.ToString();

        /// <summary>
        /// 摘要说明
        /// </summary>
        public string Memo
        {
            get { return _memo; }
            set
            {
                _memo = value;
                RaisePropertyChanged("Memo");
            }
        }

        public string _memo;

        /// <summary>
        /// 标题
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged("Title");
            }
        }

        public string _title;

        /// <summary>
        /// 是否只读
        /// </summary>
        public bool NewIsReadOnly
        {
            get { return _newIsReadOnly; }
            set
            {
                _newIsReadOnly = value;
                RaisePropertyChanged("NewIsReadOnly");
            }
        }

        public bool _newIsReadOnly = false;

        /// <summary>
        /// 分配客服
        /// </summary>
        public string NewCustomerService
        {
            get { return _newCustomerService; }
            set
            {
                _newCustomerService = value;
                RaisePropertyChanged("NewCustomerService");
            }
        }

        public string _newCustomerService;

        /// <summary>
        /// Id
        /// </summary>
        public int? WorkOrderID
        {
            get { return _workOrderID; }
            set
            {
                _workOrderID = value;
                RaisePropertyChanged("WorkOrderID");
            }
        }

        public int? _workOrderID;


        /// <summary>
        /// Id
        /// </summary>
        public int ClientId
        {
            get { return _clientId; }
            set
            {
                _clientId = value;
                RaisePropertyChanged("ClientId");
            }
        }

        public int _clientId;


        /// <summary>
        /// 分配客数据
        /// </summary>
        public DataTable DataSouse
        {
            get { return _dataSouse; }

            set
            {
                _dataSouse = value;
                RaisePropertyChanged("DataSouse");
            }
        }

        /// <summary>
        /// Save reads the CLIENT_ID and ID columns of each row in this table.
        /// </summary>
        public DataTable _dataSouse;

        /// <summary>
        /// 转交数据源
        /// </summary>
        public List<User> UserData
        {
            get { return _userData; }

            set
            {
                _userData = value;
                RaisePropertyChanged("UserData");
            }
        }

        private List<User> _userData;


        /// <summary>
        /// 构造函数
        /// </summary>
        public WorkOrdersAssignmentViewModel()
        {
            // Both commands receive the owning Window as their parameter, which Save and Cancel
            // use to close it or set DialogResult.
            CancelCommand = new DelegateCommand<Window>(Cancel);//取消命令
            SaveCommand = new DelegateCommand<Window>(Save);//保存命令
            // The user list for the agent choice is loaded once, at construction.
            UserData = new DynamicDataProvider().User;
        }
        
        /// <summary>
        /// 保存命令
        /// </summary>
        public DelegateCommand<Window> SaveCommand
        {
            get; private set;
        }

        /// <summary>
        /// 取消命令
        /// </summary>
        public DelegateCommand<Window> CancelCommand
        {
            get; private set;
        }
        
        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="win"></param>
        public void Save(Window win)
        {
            try
            {
                // Stays null unless an update fails, and null at the end is what marks success. An
                // empty table also leaves it null, giving success without any request.
                string result = null;
                foreach (DataRow item in DataSouse.Rows)
                {
                    // Newtonsoft serializes the member names as JSON keys. lastReplyTime is
                    // DateTime.Now formatted with the "G" pattern and parsed back, which drops
                    // fractional seconds.
                    var users = new
                    {
                        clientId = item["CLIENT_ID"],
                        id = item["ID"],
                        handlerId = Core.Proxy.Converter.Convert<int>(CustomerService),
                        status = 10,
                        lastReplyTime = Core.Proxy.Converter.Convert<DateTime>(DateTime.Now.ToString("G")),
                        memo = Memo
                    };
                    string data = JsonConvert.SerializeObject(users);
                    Result k = Core.Proxy.DataRequest.Post<int?>("/workorder/update", data, 300000, true);
                    // Only the update call's Status decides whether this row succeeded.
                    if (k.Status == "success")
                    {                        
                        // Posts the localized Lang.AutoReplyMsg text to the same work order, with
                        // the newly assigned handler as memberId.
                        var users1= new
                        {
                            woId = item["ID"],
                            memberId = Core.Proxy.Converter.Convert<int>(CustomerService),
                            message = Core.Proxy.Language.Get("Lang.AutoReplyMsg")
                        };

                        string data1 = JsonConvert.SerializeObject(users1);
                         // This reply's result is not read, so it has no effect on the success
                         // outcome.
                         Result K1 = Core.Proxy.DataRequest.Post<int?>("/workorder/msg/add", data1, 300000, true);

                    }                
                    else
                    {
                        // A failed row adds its message and shows its own dialog, and the loop
                        // moves on, so three failures show three dialogs.
                        result += k.Message;
                        MessageBox.Show(Core.Proxy.Language.Get("Lang.SaveFailed"));
                    }
                }

            if (result == null)
            {
                Utils.Toast.Show(Core.Proxy.Language.Get("Lang.SaveSuccess"));//添加成功
                // Setting DialogResult closes a window that was opened with ShowDialog and reports
                // true to the caller.
                win.DialogResult = true;
            }
            }
            catch (Exception ex)
            {
                // An exception, for example from a missing column or a conversion, stops the
                // remaining rows. Rows already updated are not rolled back.
                MessageBox.Show(Core.Proxy.Language.Get("Lang.SaveFailed") + Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="win"></param>
        public void Cancel(Window win)
        {
            // Closes the window, then sets DialogResult. Any exception from either step is caught
            // and ignored.
            try
            {
                win.Close();
                win.DialogResult = true;
            }
            catch (Exception ex)
            {
            }
        }
    }

}
