/*
 * Label whose integer NumberType steps through 0 to 4 and wraps back to 0 on each mouse-up, kept
 * as a dependency property so it can be bound or styled.
 */
using System.Windows;
using System.Windows.Controls;

namespace SYS.Ext
{
    /// <summary>
    /// NumberLabel.xaml 的交互逻辑
    /// </summary>
    public partial class NumberLabel : Label
    {
        public static readonly DependencyProperty NumberTypeProperty =
            DependencyProperty.Register("NumberType", typeof(int), typeof(NumberLabel),
                new PropertyMetadata(0));

        public int NumberType
        {
            get => (int)GetValue(NumberTypeProperty);
            set => SetValue(NumberTypeProperty, value);
        }

        public NumberLabel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Parameters default to null so the handler can also be called directly; values outside 0
        /// to 4 are left unchanged, e.g. 7 stays 7.
        /// </summary>
        private void Label_MouseUp(object sender = null, System.Windows.Input.MouseButtonEventArgs e = null)
        {
            if (NumberType == 0)
                NumberType = 1;
            else if (NumberType == 1)
                NumberType = 2;
            else if (NumberType == 2)
                NumberType = 3;
            else if (NumberType == 3)
                NumberType = 4;
            else if (NumberType == 4)
                NumberType = 0;
        }
    }
}
