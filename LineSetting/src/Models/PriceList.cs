/*
 * Stores one file path and raises a Path change notification on every set, even when the new value
 * equals the old one.
 */
using Microsoft.Practices.Prism.ViewModel;

namespace LineSetting.Models
{
    /// <summary>
    /// 服务方式的成本价格表：Path 为成本价格表文件的路径
    /// </summary>
    public class PriceList : NotificationObject
    {
        private string _path;

        public string Path
        {
            get { return _path; }
            set
            {
                _path = value;
                RaisePropertyChanged("Path");
            }
        }
    }
}
