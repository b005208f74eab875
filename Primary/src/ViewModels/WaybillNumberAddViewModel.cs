/*
 * Collects an express model code and a waybill number in a dialog, checks that both are filled in,
 * and posts them as JSON to the waybill number add endpoint. Each command receives the dialog
 * window as its parameter. A successful save sets that window's DialogResult to true, which closes
 * it and reports success to the code that opened it, while CloseWindown only closes the window.
 */
using Core.Proxy;
using Newtonsoft.Json;
using Primary.Models;
using Primary.Utils;
using System;
using System.Windows;


namespace Primary.ViewModels
{
    /// <summary>
    /// 运单区间设置-新增视图模型
    /// </summary>
    public class WaybillNumberAddViewModel : Microsoft.Practices.Prism.ViewModel.NotificationObject
    {
        /// <summary>
        /// The command parameter must be the window itself, because Add sets its DialogResult and
        /// CloseWindown closes it.
        /// </summary>
        public Microsoft.Practices.Prism.Commands.DelegateCommand<System.Windows.Window> SaveCommand { get; private set; }
        public Microsoft.Practices.Prism.Commands.DelegateCommand<System.Windows.Window> CloseCommand { get; private set; }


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

        private string _expressModelCode;
        public string ExpressModelCode
        {
            get { return _expressModelCode; }
            set
            {
                _expressModelCode = value;
                this.RaisePropertyChanged("ExpressModelCode");
            }
        }
        /// <summary>
        /// 构造实例
        /// </summary>
        public WaybillNumberAddViewModel()
        {
            SaveCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand<Window>(Add);
            CloseCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand<Window>(CloseWindown);
        }
        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="win"></param>
        public void Add(Window win)
        {
            try
            {
                var tSaveModel = new
                {
                    expressModelCode = Converter.Convert<string>(ExpressModelCode),
                    waybillNum = Converter.Convert<string>(WaybillNum)
                };
                // The express model code is checked first, so when both fields are blank only its
                // alert appears.
                if (string.IsNullOrWhiteSpace(tSaveModel.expressModelCode))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.ExpressModel"));
                    return;
                }
                if (string.IsNullOrWhiteSpace(tSaveModel.waybillNum))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.WaybillNumber"));
                    return;
                }
                // The body has the keys expressModelCode and waybillNum, taken from the anonymous
                // object's member names.
                var json = JsonConvert.SerializeObject(tSaveModel);
                var res = DataRequest.Post<int?>("/waybillnumber/add", json);
                if (res.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    // Setting DialogResult on a window opened with ShowDialog closes it and makes
                    // ShowDialog return true.
                    win.DialogResult = true;
                }
                else
                {
                    // The server's message is not shown here, and the window stays open so the
                    // entries can be corrected.
                    MessageBox.Show(Language.Get("Lang.SaveFailed"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Closing without setting DialogResult makes a ShowDialog call return false.
        /// </summary>
        public void CloseWindown(Window win)
        {
            win.Close();
        }
    }
}
