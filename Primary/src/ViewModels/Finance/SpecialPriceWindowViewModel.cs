/*
 * Backs a dialog that applies a special unit price to a set of freight fee records. This class
 * never sets Ids, IsPaymentCompleted or the price fields itself, so they come from outside.
 * SaveCommand checks the price and the settled flag, then posts the price with the ids to the
 * server. On success it sets DialogResult to true, which closes the window and returns true from
 * ShowDialog. CloseCommand only closes the window.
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
    /// <summary>
    /// 修改特殊单价
    /// </summary>
    internal class SpecialPriceWindowViewModel : NotificationObject
    {
        /// <summary>
        /// 真实重量
        /// </summary>
        private decimal? _realWeight;
        /// <summary>
        /// 修改是否已结
        /// 1是 0否
        /// </summary>
        private int? _isPaymentCompleted;
        /// <summary>
        /// 单价
        /// </summary>
        private decimal? _unitPrice;
        /// <summary>
        /// 特殊单价
        /// </summary>
        private decimal? _specialPrice;
        /// <summary>
        /// 运费ids
        /// </summary>
        private List<long?> _ids;

        /// <summary>
        /// 保存
        /// </summary>
        public DelegateCommand<Window> SaveCommand { get; private set; }
        /// <summary>
        /// 取消
        /// </summary>
        public DelegateCommand<Window> CloseCommand { get; private set; }
        /// <summary>
        /// 真实重量
        /// </summary>
        public decimal? RealWeight
        {
            get
            {
                return _realWeight;
            }
            set
            {
                _realWeight = value;
                RaisePropertyChanged(nameof(RealWeight));
            }
        }
        /// <summary>
        /// 是否已结
        /// 1是 0否
        /// </summary>
        public int? IsPaymentCompleted
        {
            get
            {
                return _isPaymentCompleted;
            }
            set
            {
                _isPaymentCompleted = value;
                RaisePropertyChanged(nameof(IsPaymentCompleted));
            }
        }
        /// <summary>
        /// 单价
        /// </summary>
        public decimal? UnitPrice
        {
            get
            {
                return _unitPrice;
            }
            set
            {
                _unitPrice = value;
                RaisePropertyChanged(nameof(UnitPrice));
            }
        }
        /// <summary>
        /// 特殊单价
        /// </summary>
        public decimal? SpecialPrice
        {
            get
            {
                return _specialPrice;
            }
            set
            {
                _specialPrice = value;
                RaisePropertyChanged(nameof(SpecialPrice));
            }
        }
        /// <summary>
        /// 运费ids
        /// </summary>
        public List<long?> Ids
        {
            get { return _ids; }
            set { _ids = value; RaisePropertyChanged(nameof(Ids)); }
        }

        /// <summary>
        ///  初始化
        /// </summary>
        public SpecialPriceWindowViewModel()
        {
            // Both commands take a Window as their parameter, so the view has to pass the dialog
            // window itself as CommandParameter.
            SaveCommand = new DelegateCommand<Window>(Update);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
        }
        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="win"></param>
        public void CloseWindown(Window win)
        {
            // Closing this way leaves DialogResult unset, so ShowDialog returns false to the
            // caller.
            win.Close();
        }

        /// <summary>
        ///  保存
        /// </summary>
        /// <param name="win"></param>
        private void Update(Window win)
        {
            try
            {
                // Null, zero and negative prices are all rejected. The price check runs first, so
                // a settled order with no price reports the missing price.
                if (SpecialPrice == null || SpecialPrice <= 0)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.SpecialPrice") + Core.Proxy.Language.Get("Lang.Msg.Empty"));
                    return;
                }
                // Only the value 1 blocks the change; null or 0 let it through.
                if (IsPaymentCompleted == 1)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.OrderSettlNotModified"));
                    return;
                }
                // mode is always 1 and ids carries the whole Ids list, so one request updates
                // every selected fee record.
                var data = JsonConvert.SerializeObject(new
                {
                    specialPrice = SpecialPrice,
                    mode = 1,
                    ids = Ids
                });
                var result = Core.Proxy.DataRequest.Post<int?>("/fm/orderFee/updateReOrderFeeBySpecialUnitPrice", data);
                if (result.Status == "success")
                {
                    Utils.Toast.Show(Core.Proxy.Language.Get("Lang.SaveSuccess"));
                    // Setting DialogResult on a window opened with ShowDialog closes it and makes
                    // ShowDialog return true.
                    win.DialogResult = true;
                }
                else
                {
                    // The server's message is appended to the failure text, and the dialog stays
                    // open so the user can try again.
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.UpdateFailed") + result.Message);
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
