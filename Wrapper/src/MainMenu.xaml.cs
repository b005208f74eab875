/*
 * Main menu items control; the constructor returns before InitializeComponent in the designer, so
 * its XAML content loads only at run time.
 */
using System.Windows;
using System.Windows.Controls;
using Core;
using Wrapper.Models;
using ComponentModel = System.ComponentModel;

namespace Wrapper
{
    /// <summary>
    ///     主菜单.
    /// </summary>
    public partial class MainMenu : ItemsControl
    {
        /// <summary>
        /// 构造.
        /// </summary>
        public MainMenu()
        {
            if (ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            this.InitializeComponent();
        }
    }
}
