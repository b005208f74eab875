using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace Core
{
    /// <summary>
    /// 配送系统窗体基类
    /// </summary>
    public abstract class AppWindow : Window
    {
        #region Props
        /// <summary>
        /// 应用程序名称
        /// </summary>
        public string AppName { get; set; }

        /// <summary>
        /// 当前登录人姓名
        /// </summary>
        public string LoginUserName { get; set; }

        /// <summary>
        /// 登出回调
        /// </summary>
        public Action LogoutAction { get; set; }

        /// <summary>
        /// 修改选择单位回调
        /// </summary>
        public Action SelectionUnitChangeAction { get; set; }

        /// <summary>
        /// 退出登录
        /// </summary>
        public void Logout()
        {
            if (LogoutAction != null) LogoutAction();
        }

        /// <summary>
        /// 菜单
        /// </summary>
        public ObservableCollection<MenuUL> Menus { get; set; }
        #endregion
    }
}
