using System.Collections.ObjectModel;

namespace Core
{
    /// <summary>
    /// 一级菜单
    /// </summary>
    public class MenuUL
    {
        /// <summary>
        /// 标题
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 图标
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// 子菜单
        /// </summary>
        public ObservableCollection<MenuLI> LI { get; set; }
    }
}
