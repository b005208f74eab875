/*
 * Lets the user turn logging on or off with a two-item selector: index 0 means on and index 1
 * means off. The constructor reads LogSetting.IsOpen into SelectIndex, and Save writes the choice
 * back and shows a success toast.
 */
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json.Linq;
using Primary.Utils;
using System.Windows;

namespace Primary.ViewModels.SystemSetting
{
    public class LogSettingViewModel : NotificationObject
    {
        public DelegateCommand SaveCommand { get; private set; }
        public int SelectIndex { get; set; }
        public LogSettingViewModel()
        {
            var f = LogSetting.IsOpen;
            SelectIndex = LogSetting.IsOpen ? 0 : 1;
            SaveCommand = new DelegateCommand(Save);
        }

        /// <summary>
        /// 保存
        /// </summary>
        private void Save()
        {
            LogSetting.IsOpen = SelectIndex == 0 ? true : false;
            var f = LogSetting.IsOpen;
            Toast.Show(Language.Get("Lang.SaveSuccess"));
        }
    }
}
