/*
 * Code-behind for a Label subclass that holds an integer NumberType dependency property starting
 * at 0. Label_MouseUp steps it through 0, 1, 2, 3, 4 and back to 0.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Primary.Ext
{
    /// <summary>
    /// NumberForCSC.xaml 的交互逻辑
    /// </summary>
    public partial class NumberForCSC : Label
    {
        #region DependencyProperty

        /// <summary>
        /// 数字类型
        /// </summary>
        public static readonly DependencyProperty NumberTypeProperty = DependencyProperty.Register(
            "NumberType", typeof(int), typeof(NumberForCSC), new PropertyMetadata(0));

        #endregion

        public NumberForCSC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 数字类型
        /// </summary>
        public int NumberType
        {
            get => (int) GetValue(NumberTypeProperty);
            set => SetValue(NumberTypeProperty, value);
        }

        /// <summary>
        /// 进行切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Label_MouseUp(object sender = null, MouseButtonEventArgs e = null)
        {
            if (NumberType == 0)
            {
                NumberType = 1;
            }
            else if (NumberType == 1)
            {
                NumberType = 2;
            }
            else if (NumberType == 2)
            {
                NumberType = 3;
            }
            else if (NumberType == 3)
            {
                NumberType = 4;
            }
            else if (NumberType == 4)
            {
                NumberType = 0;
            }
        }
    }
}
