/*
 * Computes a chargeable weight for one order from its measured volume and scale weight, then posts
 * the result to the server. CalculateCommand fills VolumetricWeight, a formula string and
 * BillWeight from the bound inputs. SaveCommand then sends those values with OrderId to the order
 * update endpoint and closes the dialog when the save succeeds. Every property setter raises a
 * change notification, so the window refreshes after each step. BillWeight must already be
 * positive before saving, so calculating (or setting BillWeight) has to come first.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using System;
using System.Windows;
using static Core.Proxy.Language;

namespace Primary.ViewModels.Operate
{
    public class CalculateVolumeWeightWindowViewModel : NotificationObject
    {
        /// <summary>
        /// 计算体积重
        /// </summary>
        public DelegateCommand CalculateCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; private set; }

        public DelegateCommand<Window> CloseCommand { get; private set; }
        /// <summary>
        /// 计费重
        /// </summary>
        private decimal? _billweight;
        private long? _orderId;
        private decimal? _realOrderVolume;
        private decimal? _scaleWeight;
        private decimal? _volumetricWeight;
        private decimal? _volumetricWeightRatio;
        private int? _volumetricWeightType;
        private int? _volumetricWeightMode;
        private string _volumetricWeightDescription;

        public long? OrderId
        {
            get { return _orderId; }
            set { _orderId = value; RaisePropertyChanged("OrderId"); }
        }

        public decimal? RealOrderVolume
        {
            get { return _realOrderVolume; }
            set { _realOrderVolume = value; RaisePropertyChanged("RealOrderVolume"); }
        }

        public decimal? ScaleWeight
        {
            get { return _scaleWeight; }
            set { _scaleWeight = value; RaisePropertyChanged("ScaleWeight"); }
        }
        public decimal? VolumetricWeight
        {
            get { return _volumetricWeight; }
            set { _volumetricWeight = value; RaisePropertyChanged("VolumetricWeight"); }
        }
        public decimal? VolumetricWeightRatio
        {
            get { return _volumetricWeightRatio; }
            set { _volumetricWeightRatio = value; RaisePropertyChanged("VolumetricWeightRatio"); }
        }
        public int? VolumetricWeightType
        {
            get { return _volumetricWeightType; }
            set { _volumetricWeightType = value; RaisePropertyChanged("VolumetricWeightType"); }
        }
        public int? VolumetricWeightMode
        {
            get { return _volumetricWeightMode; }
            set { _volumetricWeightMode = value; RaisePropertyChanged("VolumetricWeightMode"); }
        }

        public string VolumetricWeightDescription
        {
            get { return _volumetricWeightDescription; }
            set { _volumetricWeightDescription = value; RaisePropertyChanged("VolumetricWeightDescription"); }
        }
        public decimal? BillWeight
        {
            get { return _billweight; }
            set { _billweight = value; RaisePropertyChanged("BillWeight"); }
        }

        public CalculateVolumeWeightWindowViewModel()
        {
            int citySetting = 100;
            CalculateCommand = new DelegateCommand(CalculatedBillingWeight);
            SaveCommand = new DelegateCommand<Window>(Update);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
            // The ratio starts at 100, so the factor VolumetricWeightRatio/100 in the calculation
            // is 1 until the user changes it.
            this.VolumetricWeightRatio=citySetting;
        }
        /// <summary>
        /// 计算体积重（计算直接是运单的方法
        /// </summary>
        public void CalculatedBillingWeight()
        {
            try
            {
                decimal num = 0;
            if (ScaleWeight != null && ScaleWeight <= 0)
                    MessageBox.Show(Get("Lang.Msg.order.1"));
            if (RealOrderVolume != null && RealOrderVolume <= 0)
                    MessageBox.Show(Get("Lang.Msg.order.2"));
            if (VolumetricWeightRatio == null)
                    MessageBox.Show(Get("Lang.Msg.order.3"));
            if (VolumetricWeightType == null)
                    MessageBox.Show(Get("Lang.Msg.order.4"));
            if (VolumetricWeightMode == null)
                    MessageBox.Show(Get("Lang.Msg.order.5"));

                // A null RealOrderVolume, VolumetricWeightRatio or VolumetricWeightMode makes its
                // .Value read throw InvalidOperationException, and a mode of 0 throws
                // DivideByZeroException. The catch shows either message and leaves the earlier
                // results unchanged.
                num = RealOrderVolume.Value * 1000000;
            // Volume is scaled by 1,000,000, multiplied by ratio/100, divided by the mode and
            // rounded to 3 decimals. For example, volume 0.02, ratio 100 and mode 5000 give 20000
            // * 1 / 5000 = 4.000.
            VolumetricWeight = decimal.Round(num * (VolumetricWeightRatio.Value / 100) / VolumetricWeightMode.Value, 3);
            // Records the same formula with the actual numbers, e.g.
            // =((0.02*1000000)*(100/100))/5000, and this string is saved with the order.
            VolumetricWeightDescription = string.Format("=(({0}*1000000)*({1}/{2}))/{3}", RealOrderVolume, VolumetricWeightRatio, 100, VolumetricWeightMode);

                // Takes the larger of the two weights: volumetric 4.000 against scale 3.5 gives
                // 4.000. A null ScaleWeight makes the comparison false, so BillWeight becomes null
                // and saving is then refused.
                BillWeight = (VolumetricWeight > ScaleWeight ? VolumetricWeight : ScaleWeight);
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }
        public void CloseWindown(Window win)
        {
            win.Close();
        }

        private void Update(Window win)
        {
            try
            {
                // Refuses to save a null, zero or negative chargeable weight, so the calculation
                // must have produced a positive value first.
                if (BillWeight == null || !(BillWeight > 0))
                {
                    MessageBox.Show(Get("Lang.Weight") + Get("Lang.Msg.Empty"));
                    return;
                }
                // The anonymous object's property names become the JSON keys the server receives.
                var args = JsonConvert.SerializeObject(new
                {
                    OrderId,
                    BillWeight = BillWeight,
                    ScaleWeight,
                    VolumetricWeight,
                    VolumetricWeightRatio,
                    VolumetricWeightType,
                    VolumetricWeightMode,
                    VolumetricWeightDescription
                });
                var result = DataRequest.Post<int?>("/order/update", args, 300000, true);
                // Only the literal status "success" counts as saved. Any other status shows the
                // server's message appended to the failure text and keeps the window open.
                if (result.Status == "success")
                {
                    Toast.Show(Get("Lang.SaveSuccess"));
                    // Setting DialogResult on a window opened with ShowDialog closes it and
                    // returns true to the caller.
                    win.DialogResult = true;
                }
                else
                    MessageBox.Show(Get("Lang.UpdateFailed") + result.Message);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
    }
}
