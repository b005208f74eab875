/*
 * Backs a dialog that edits one order's memo. OrderId has to be set before QueryCommand runs,
 * because Query reads the stored memo for that id into Memo. SaveCommand sends the id and the
 * edited memo to the order update endpoint and closes the dialog with a true result on success.
 * CloseCommand closes it with no result.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows;
using static Core.Proxy.DataRequest;

namespace Primary.ViewModels.Finance
{
    public class UpdateBillMemoViewModel: NotificationObject
    {
        /// <summary>
        /// 备注
        /// </summary>
        private string _memo;
        /// <summary>
        /// 订单Id
        /// </summary>
        private long?   _orderId;
        /// <summary>
        /// 订单账单属性
        /// </summary>
        private Dictionary<string, object> _data;
        /// <summary>
        /// 保存
        /// </summary>
        public DelegateCommand<Window> SaveCommand    { get; private set; }
        /// <summary>
        /// 取消
        /// </summary>
        public DelegateCommand<Window> CloseCommand   { get; private set; }
        /// <summary>
        /// 查询
        /// </summary>
        public DelegateCommand         QueryCommand   { get; private set; }
        /// <summary>
        /// 备注
        /// </summary>
        public   string                Memo {
            get { return _memo; }
            set
            {
                _memo = value;
                RaisePropertyChanged("Memo");
            }
        }
        /// <summary>
        /// 订单Id
        /// </summary>
        public long?                           OrderId
        {
            get { return _orderId; }
            set
            {
                _orderId = value;
                RaisePropertyChanged("OrderId");
            }
        }
        /// <summary>
        /// 订单账单属性
        /// </summary>
        public Dictionary<string, object>                Data
        {
            get { return _data; }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }
        /// <summary>
        /// 构造方法
        /// </summary>
        public UpdateBillMemoViewModel() {
            // The constructor does not run Query, so the memo loads only when QueryCommand is
            // executed after OrderId is assigned.
            QueryCommand = new DelegateCommand(Query);
            SaveCommand = new DelegateCommand<Window>(Save);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
        }

        /// <summary>
        /// 查询
        /// </summary>
        private void Query() {
            try
            {
                // The column meme3 is read under the alias memo, which Oracle returns upper-cased
                // as MEMO, the key read below.
                string sql = $@"select o.meme3 as memo from t_order o where o.id = {OrderId}";
                var row = Core.Proxy.DataRequest.QueryDictionary(sql);
                // When no row comes back, Memo keeps whatever value it already had.
                if (row != null)
                {
                    Memo = Core.Proxy.Converter.Convert<string>(row["MEMO"]);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="win"></param>
        public void Save(Window win)
        {
            // The body carries only id and memo3, so this dialog sends no other order fields to
            // the update endpoint.
            var arg = new
            {
                #region 参数列表
                id = OrderId,
                memo3 = Memo
                #endregion
            };
            // Empty or whitespace-only memos are refused before any request is sent.
            if (string.IsNullOrWhiteSpace(arg.memo3))
            {
                MessageBox.Show($"{Core.Proxy.Language.Get("Lang.Alert.Required", "Lang.UpdateMemo")}");
                return;
            }
            var data = JsonConvert.SerializeObject(arg);
            var result = Core.Proxy.DataRequest.Post<string>("/order/update", data);
            if (result.Status == "success")
            {
                Utils.Toast.Show(Core.Proxy.Language.Get("Lang.SaveSuccess"));
                // Setting DialogResult closes the dialog and makes ShowDialog return true.
                win.DialogResult = true;
            }
            else
            {
                // On failure the server's message follows the localized text, and the dialog stays
                // open.
                MessageBox.Show($"{Core.Proxy.Language.Get("Lang.SaveFailed")}:{result.Message}");
            }
        }
        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="win"></param>
        public void CloseWindown(Window win)
        {
            // Closing without setting DialogResult makes ShowDialog return false.
            win.Close();
        }
    }
}
