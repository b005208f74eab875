/*
 * Edits one client's settlement terms. The caller sets Id, Query loads that client's settlement
 * mode, pay days and credit limit into the Data dictionary, and update posts the edited values to
 * /client/update, closing the dialog with a true result on success. Query must run after Id is
 * set, because update does nothing while Data is null. The constructor also reads the
 * W_ClientBalance permission into IsDisplayM and a matching Visibility name into
 * ClientBalanceAuth.
 */
using BRIVABEX.Models;
using CM.Views.WIN;
using Core.Messages;
using Core.Proxy;
using CM.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using Core;
using BRIVABEX.ViewModels.WIN;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Export;
using Newtonsoft.Json;


namespace BRIVABEX.ViewModels
{
    /// <summary> 设置信用额度视图模型 </summary>
    public class SetCreditLineViewModel : NotificationObject
    {
        /// <summary> 工具栏权限控制 </summary>
        private bool _isDisplayM;

        /// <summary> 权限传递带视图模型中 </summary>
        private string _clientBalanceAuth;

        /// <summary> 传过来的id </summary>
        private int? _id;

        /// <summary> 传过来的客户姓名 </summary>
        private string _clientName;

        /// <summary>
        /// Map of column names to values filled by Query, bound by the view for editing and read
        /// back by update.
        /// </summary>
        private Dictionary<string, object> _data;

        /// <summary> 查询命令 </summary>
        public DelegateCommand QueryCommand { get; set; }

        /// <summary> 确认命令 </summary>
        public DelegateCommand<Window> UpdateCommand { get; private set; }

        /// <summary> 取消命令 </summary>

        public DelegateCommand<Window> CloseCommand { get; private set; }

        #region 通知属性

        public bool IsDisplayM
        {
            get => _isDisplayM;
            set
            {
                _isDisplayM = value;
                RaisePropertyChanged("IsDisplayM");
            }
        }

        /// <summary>
        /// Either "Visible" or "Collapsed", matching IsDisplayM.
        /// </summary>
        public string ClientBalanceAuth
        {
            get => _clientBalanceAuth;
            set { _clientBalanceAuth = value; RaisePropertyChanged("ClientBalanceAuth"); }
        }

        /// <summary> 传过来的客户Id </summary>
        public int? Id { get => _id; set { _id = value; RaisePropertyChanged("Id"); } }

        /// <summary> 传过来的客户姓名 </summary>
        public string ClientName { get => _clientName; set { _clientName = value; RaisePropertyChanged("ClientName"); } }

        /// <summary> 获取数据 </summary>
        public Dictionary<string, object> Data { get => _data; set { _data = value; RaisePropertyChanged("Data"); } }


        #endregion

        public SetCreditLineViewModel()
        {
            // 工具栏权限控制
            IsDisplayM = UserPermition.HasPermition("W_ClientBalance");
            if (IsDisplayM)
            {
                ClientBalanceAuth = "Visible";
            }
            else
            {
                ClientBalanceAuth = "Collapsed";
            }

            //查询命令
            QueryCommand = new DelegateCommand(Query);
            //确认命令
            UpdateCommand = new DelegateCommand<Window>(update);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);

        }

        #region  自定义方法
        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            try
            {
                // Selects the client row with the given Id; the single ? placeholder is bound to
                // Id.
                string sql = @"
                                 select
		                                c. id as clientid,
		                                c. name as clientname,
		                                c.settlement_mode,
                                        c.paydays,
		                                c.credit_limit
		                                from t_client c where c.id=?";
                // Replaces Data with the result. If the call throws, the previous Data stays in
                // place and the error is shown in a message box.
                this.Data = DataRequest.QueryDictionary(sql, new object[] { Id }, true);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }


        /// <summary> 确认 </summary>
        public void update(Window win)
        {
            // With no loaded data there is nothing to post, so the dialog stays open.
            if (Data != null)
            {
                try
                {
                    // Values are read under the keys SETTLEMENT_MODE, CREDIT_LIMIT and PAYDAYS. A
                    // missing key makes the Dictionary indexer throw KeyNotFoundException, which
                    // the catch shows. The credit limit is sent as a string and pay days as a
                    // nullable int.
                    var param = JsonConvert.SerializeObject(new
                    {
                        id = Converter.Convert<int?>(Id),
                        settlementMode = Converter.Convert<string>(Data["SETTLEMENT_MODE"]),
                        creditLine = Converter.Convert<string>(Data["CREDIT_LIMIT"]),
                        paydays = Converter.Convert<int?>(Data["PAYDAYS"])
                    });
                    var res = DataRequest.Post<int?>("/client/update", param, 300000, true);
                    if (res.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.UpdateSuccess"));
                        // Setting DialogResult to true closes the dialog and tells the caller the
                        // save succeeded.
                        win.DialogResult = true;
                    }
                    else
                    {
                        // On failure the dialog stays open, so the values can be corrected and
                        // sent again.
                        MessageBox.Show(Language.Get("Lang.UpdateFailed") + ":" + res.Message);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Closes without setting DialogResult, so a caller using ShowDialog receives false.
        /// </summary>
        public void CloseWindown(Window win)
        {
            win.Close();
        }
        #endregion
    }
}
