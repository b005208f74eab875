/*
 * Dialog that marks one main waybill as finished, sending its Id and a Memo to the server. The
 * caller sets Id before the dialog is shown. update validates Id, posts the request, and closes
 * the dialog by setting DialogResult only on success. It does not close for the reply codes 2 and
 * 3, which show their own messages. CloseWindown closes the window without saving.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using System;
using System.Text;
using System.Windows;

namespace Primary.ViewModels.OM
{
    public class CarryOutViewModel : NotificationObject
    {
        private NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        private int? _id;
        private string _memo;

        /// <summary>
        /// 完成总单
        /// </summary>
        public DelegateCommand<Window> UpdateCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 关闭
        /// </summary>
        public DelegateCommand<Window> CloseCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// ID
        /// </summary>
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
        /// 备注
        /// </summary>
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
        /// 构造函数
        /// </summary>
        public CarryOutViewModel()
        {
          
            UpdateCommand = new DelegateCommand<Window>(this.update);
            CloseCommand = new DelegateCommand<Window>(this.CloseWindown);
        }
     
        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="win"></param>
        public void update(Window win)
        {
            try
            {

                // The anonymous object's property names become the JSON keys id and memo.
                var o = new
                {
                    id =Converter.Convert<int?>(Id),
                    memo =  Memo
                };
                // Stops before any request when Id is null, prompting the user to select a main
                // waybill.
                if (o.id == null)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.MainWayBill"));
                    return;
                }

                string json = JsonConvert.SerializeObject(o);
                string url = "/mainwaybill/finish";
                //记录日志
                Result<int?> result = DataRequest.Post<int?>(url, json, 5 * 60 * 1000,true);
          // The log line is written only after Post returns, so a call that throws is not logged
          // here.
          _logger.Debug("完成总单接口："+url+"参数:"+json);
                if (result.Status == "success")
                {
                    // Reply code 2 shows the "please check" prompt and keeps the dialog open.
                    if (result.Data == 2)
                    {
                        MessageBox.Show(Language.Get("Lang.PleaseCheck"));
                        return;
                    }
                    // Reply code 3 shows the completed-order cannot-update message and keeps the
                    // dialog open.
                    if (result.Data == 3)
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.CannotUpdate", "Lang.CompletedOrder"));
                        return;
                    }
#pragma warning disable CS0618 // 类型或成员已过时
                    Toast.Show(Language.Get("Lang.UpdateSuccess"));
#pragma warning restore CS0618 // 类型或成员已过时
                    // Setting DialogResult closes a window opened with ShowDialog and hands true
                    // back to the caller. WPF throws if the window was not shown as a dialog, and
                    // the catch below reports that.
                    win.DialogResult = true;
                }
                else
                {
                    // A non-success status shows a generic failure without the server's message.
                    MessageBox.Show(Language.Get("Lang.UpdateFailed"));
                }


            }
            catch (Exception e )
            {
                MessageBox.Show(e.Message);
            }
           
        }

        /// <summary>
        /// 关闭页面
        /// </summary>
        /// <param name="win"></param>
        public void CloseWindown(Window win)
        {
            win.Close();
        }
    }
}
