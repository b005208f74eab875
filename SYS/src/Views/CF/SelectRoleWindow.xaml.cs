using System.Windows;

namespace SYS.Views.CF
{
    /// <summary>
    /// SelectRoleWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectRoleWindow : Window
    {
        #region 全局变量
        /// <summary>
        /// Nothing is passed in; the view model reads the roles when it is built, and the caller
        /// takes RoleName and RoleId from it after OK.
        /// </summary>
        public SelectRoleWindow()
        {
            // Named controls exist only once this returns.
            InitializeComponent();
        }
        #endregion
    }
}
