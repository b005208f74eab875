/*
 * Only Value raises a change notification; Name is a plain property, so changing it after binding
 * leaves a bound view showing the old name.
 */
using Microsoft.Practices.Prism.ViewModel;

namespace LineSetting.Models
{
    /// <summary>
    /// 服务商接口的一个连接参数；Value 随所选服务方式的配置改变，界面跟随
    /// </summary>
    public class ServiceProviderConnectionProperty : NotificationObject
    {
        public string Name { get; set; }

        private string _value;

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                RaisePropertyChanged("Value");
            }
        }
    }
}
