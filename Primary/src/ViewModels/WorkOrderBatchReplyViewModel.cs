/*
 * Dialog view model that posts one reply message to each work order in WorkOrderIdList. Send
 * builds a JSON body for each id from the id, the current user's id and Msg. It posts these one at
 * a time to the message endpoint and collects any failures. Only when none fail does it show a
 * success toast and close the dialog with DialogResult true. Cancel closes the window without a
 * result.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Primary.ViewModels
{
    /// <summary>
    ///  工单批量回复
    /// </summary>
    public class WorkOrderBatchReplyViewModel : NotificationObject
    {
        private string _msg;
        private List<object> _workOrderIdList;
        public DelegateCommand<Window> SendCommand { get; set; }
        public DelegateCommand<Window> CancelCommand { get; set; }

        public string Msg { get=> _msg; set { _msg = value; this.RaisePropertyChanged(() => this.Msg); } }
        public List<object> WorkOrderIdList { get=> _workOrderIdList; set { _workOrderIdList = value; this.RaisePropertyChanged(() => this.WorkOrderIdList); } }

        public WorkOrderBatchReplyViewModel()
        {
            this.SendCommand = new DelegateCommand<Window>(this.Send);
            this.CancelCommand = new DelegateCommand<Window>(this.Cancel);
        }
        public void Send(Window win)
        {
            try
            {
                string strId = null;
                // WorkOrderIdList must be set before Send runs; if it is null, the loop throws and
                // the catch below shows a failure message.
                foreach (var index in WorkOrderIdList)
                {
                    var data = new
                    {
                        workOrderId = index,
                        userId = Environmental.Id,
                        content = Msg
                    };
                    // Only null is rejected, so an empty string is still sent. The check runs
                    // inside the loop, so with an empty id list nothing is checked and nothing is
                    // posted, and the dialog still reports success.
                    if(data.content == null)
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.ReplyMsg"));
                        return;
                    }
                    string param = JsonConvert.SerializeObject(data);
                    // Each request waits up to 300000 ms, five minutes, before timing out, and the
                    // next id is not posted until this one returns.
                    var result = DataRequest.Post<int?>("/workorder/msg/add", param, timeout: 300000);
                    if (result.Status == "success")
                    {
                        continue;
                    }
                    else
                    {
                        // Appending even a null Data gives an empty string rather than null, so
                        // any non-success reply marks the batch failed. Replies already posted
                        // earlier in the loop are not undone.
                        strId = strId + result.Data;
                    }
                }
                if (strId != null)
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed"));
                    return;
                }
                Toast.Show(Language.Get("Lang.SaveSuccess"));
                win.DialogResult = true;
            }
            catch (Exception)
            {
                // Any exception ends the send with a failure message, and the window stays open.
                MessageBox.Show(Language.Get("Lang.SaveFailed"));
                return;
            }

        }
        public void Cancel(Window win)
        {
            win.Close();
        }
    }
}
