/*
 * Exposes one bindable Data value from a Freezable kept in resources; Freezable resources get an
 * inheritance context, so bindings on Data can reach a DataContext that DataGrid columns cannot.
 */
using System.Windows;

namespace Primary.Utils
{
    /// <summary>
    /// DataGrid加载后执行方法时 无法获取外部的DataContext，防止因无法绑定Command造成的异常，
    /// 故写此类方法， 先写一个Data属性和DataProperty的依赖属性，使用的时候放个MetroTab.Resource里面
    /// 也可以把Resource放在主窗口里面，其他地方要用的要通过x:Key="proxy"获取
    /// </summary>
    public class BindingProxy : Freezable
    {
        /// <summary>
        /// Freezable requires this override; it returns a fresh, empty proxy when WPF copies the
        /// instance.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        public object Data
        {
            get { return (object)GetValue(DataProperty); }

            set { SetValue(DataProperty, value); }
        }

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy));
    }
}
