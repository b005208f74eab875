/*
 * Backs a dialog that adds one item to a client bill, either an ordinary order (waybill number
 * only) or a replenishment order (waybill number, amount and remark). Each command builds an
 * anonymous object from the bound properties, checks the required fields, and posts it as JSON to
 * the same addBillItem endpoint, telling the two kinds apart by itemType 1 or 2. On success it
 * shows a toast and sets the dialog's DialogResult to true. On failure it lists the server's
 * per-field messages, or its general message, in a TextWindow.
 */
using Controls;
using System;
using System.Windows;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Commands;

using Core.Proxy;
using Primary.Utils;
using Primary.Views.WIN;
using Primary.Models;

using Newtonsoft.Json;
using System.Collections.Generic;

namespace Primary.ViewModels.FM
{ 
    class DetailedBillAddViewModel : NotificationObject
    {
        #region 字段
            /// <summary>
            /// Nothing in this class assigns the bill and client ids; they are sent as they are,
            /// and a null one is written to the JSON as null.
            /// </summary>
            private long? _billId;
            private int? _clientId;
            private string _waybillNumberOrdinary;
            private string _waybillNumberReplenishment;
            private decimal? _money;
            private string _description;
        #endregion 字段
        #region 命令
            public DelegateCommand<Window> OrdinaryOrderCommand { get; private set; }
            public DelegateCommand<Window> ReplenishmentOrderCommand { get; set; }

        #endregion 命令
        #region 属性
            public long? BillId
            {
                get { return _billId; } 
                set { _billId = value; RaisePropertyChanged("BillId"); }
            }

            public int? ClientId
            {
                get { return _clientId; }
                set { _clientId = value; RaisePropertyChanged("ClientId"); }
            }

            public string WaybillNumberOrdinary
            {
                get { return _waybillNumberOrdinary; }
                set { _waybillNumberOrdinary = value; RaisePropertyChanged("WaybillNumberOrdinary"); }
            }

            public string WaybillNumberReplenishment
            {
                get { return _waybillNumberReplenishment; }
                set { _waybillNumberReplenishment = value; RaisePropertyChanged("WaybillNumberReplenishment"); }
            }

            public decimal? Money
            {
                get { return _money; }
                set { _money = value; RaisePropertyChanged("Money"); }
            }
            
            public string Description
            {
                get { return _description; }
                set { _description = value; RaisePropertyChanged("Description"); }
            }
        #endregion 属性
            
        public DetailedBillAddViewModel()//构造函数
        {
            // Both commands take the hosting Window so that a successful add can close it.
            OrdinaryOrderCommand = new DelegateCommand<Window>(OrdinaryOrder);
            ReplenishmentOrderCommand = new DelegateCommand<Window>(ReplenishmentOrder);
        }

        #region 方法
        public void OrdinaryOrder(Window win)//新增普通订单
        {
            try
            {
                // The current property values are copied into the item first, and the checks below
                // test that copy.
                var item = new { clientid = ClientId, 
                    billId = BillId, 
                    waybillNum = WaybillNumberOrdinary, 
                    itemType = 1 };

                if (string.IsNullOrEmpty(item.waybillNum))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.WaybillNumber"));
                    return;
                }

                string json = JsonConvert.SerializeObject(item);
                // The reply's Data, when present, is a list of ReturnData entries that describe
                // what failed.
                var result = DataRequest.Post<List<ReturnData>>("/fm/clientBill/addBillItem", json, timeout: 300000);

                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.AddSuccess"));

                    // Setting DialogResult on a window opened with ShowDialog closes it and
                    // returns true to the caller.
                    win.DialogResult = true;
                }
                else
                {
                    // Each ReturnData adds one "Value:Message" line; for example, two entries give
                    // two lines under the failure heading.
                    string message = "";
                    if (result.Data != null)
                    {
                        foreach (ReturnData re in result.Data)
                        {
                            message += re.Value + ":" + re.Message + "\r\n";
                        }
                    }
                    else
                    {
                        // With no per-item data, the server's general message is shown instead.
                        message = result.Message;
                    }

                    TextWindow error = new TextWindow();
                    error.Text = Language.Get("Lang.AddFailed") + "\r\n" + message;
                    error.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Network or serialization errors end up here and are shown in a plain message
                // box.
                MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + ex.Message);
            }
        }

        public void ReplenishmentOrder(Window win)//补充订单
        {
            try
            {
                // itemType 2 marks a replenishment and carries the amount and remark that an
                // ordinary order leaves out.
                var item = new
                {
                    clientid = ClientId, 
                    billId = BillId, 
                    waybillNum = WaybillNumberReplenishment, 
                    amount = Money,
                    remark = Description,
                    itemType = 2 
                };

                if (string.IsNullOrEmpty(item.waybillNum))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.WaybillNumber"));
                    return;
                }
                
                // Only a missing amount is refused; zero or a negative value passes this check.
                if (!item.amount.HasValue)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Money"));
                    return;
                }

                string json = JsonConvert.SerializeObject(item);
                var result = DataRequest.Post<List<ReturnData>>("/fm/clientBill/addBillItem", json, timeout: 300000);
                
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.AddSuccess"));

                    win.DialogResult = true;
                }
                else
                {
                    // Same failure display as OrdinaryOrder, with the TextWindow built separately
                    // in each branch.
                    string errorMsg = "";
                    if (result.Data != null)
                    {
                        foreach (ReturnData re in result.Data)
                        {
                            errorMsg += re.Value + ":" + re.Message + "\r\n";
                        }
                        TextWindow error = new TextWindow();
                        error.Text = Language.Get("Lang.AddFailed") + "\r\n" + errorMsg;
                        error.ShowDialog();
                    }
                    else
                    {
                        TextWindow error = new TextWindow();
                        error.Text = Language.Get("Lang.AddFailed") + "\r\n" + result.Message;
                        error.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + ex.Message);
            }
        }
        #endregion 方法
    }
}
