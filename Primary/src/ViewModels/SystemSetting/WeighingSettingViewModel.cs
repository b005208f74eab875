/*
 * Picks which scale entry from Global.ScanWeightData to use and keeps the choice in a serialized
 * ScanWeightSettingModel. The constructor shows the stored name, or the first entry's name when
 * none is stored. Save writes the selected item's name into the setting and saves it, then always
 * shows a restart prompt.
 */
using Core;
using Core.Proxy;
using Core.Utils;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System.Collections.Generic;

namespace Primary.ViewModels.SystemSetting
{
    /// <summary>
    /// 安检称重设置ViewModel
    /// </summary>
    public class WeighingSettingViewModel : NotificationObject
    {

        /// <summary>
        /// 保存命令
        /// </summary>
        public DelegateCommand SaveCommand
        {
            get;
            private set;
        }


        private ScanWeight _selectItem;
        public ScanWeight SelectItem
        {
            get
            {
                return _selectItem;
            }
            set
            {
                _selectItem = value;
                RaisePropertyChanged("SelectItem");

            }
        }

        public string Name
        {
            get;
            set;
        }



        public List<ScanWeight> ScanWeightData
        {
            get;
            set;
        }


        /// <summary>
        /// 构造函数
        /// </summary>
        public WeighingSettingViewModel()
        {
            ScanWeightSettingModel setting = SerializeUtils.Get<ScanWeightSettingModel>();
            if (!string.IsNullOrEmpty(setting.Name))
            {
                Name = setting.Name;
            }
            else
            {
                // With no stored name, the first entry in Global.ScanWeightData is shown by
                // default.
                Name = Global.ScanWeightData[0].Name.ToString();
            }
            //读取安检机
            ScanWeightData = Global.ScanWeightData;
            SaveCommand = new DelegateCommand(Save);
        }


        /// <summary>
        /// 保存设置信息
        /// </summary>
        private void Save()
        {
            // With nothing selected, no setting is written, but the restart prompt below still
            // appears.
            if (SelectItem != null)
            {
                // Sets Name on the object returned by Get; the Save call below takes no instance
                // argument.
                ScanWeightSettingModel setting = SerializeUtils.Get<ScanWeightSettingModel>();
                setting.Name = SelectItem.Name;
                //保存成功
                SerializeUtils.Save<ScanWeightSettingModel>();
            }
            //启动提醒消息
            Primary.Utils.Toast.Show(Language.Get("Lang.Restart"));
            
        }
    }
}
