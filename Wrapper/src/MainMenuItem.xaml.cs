using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Wrapper.ViewModels;
using ComponentModel = System.ComponentModel;

namespace Wrapper
{
    /// <summary>
    ///     主菜单中的一项.
    /// </summary>
    public partial class MainMenuItem : StackPanel
    {
        /// <summary>
        /// 构造
        /// </summary>
        public MainMenuItem()
        {
            // In the designer InitializeComponent is skipped, so the panel shows empty there
            // instead of loading its XAML.
            if (ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            this.InitializeComponent();
        }

        /// <summary>
        /// The group's children are loaded: its LoadedCommand takes their height once, then
        /// OpenCommand or CloseCommand runs on them whenever IsOpen changes.
        /// </summary>
        private void bd_children_Loaded(object sender, RoutedEventArgs e)
        {
            this.bd_children.Loaded -= this.bd_children_Loaded;
            var menu = (MainMenuViewModel)this.DataContext;
            menu.LoadedCommand.Execute(this.bd_children);
            menu.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == "IsOpen")
                {
                    (menu.IsOpen ? menu.OpenCommand : menu.CloseCommand).Execute(this.bd_children);
                }
            };
        }
    }
}
