/*
 * Code-behind for a WPF user control that exposes three string dependency properties: a
 * background, a title and a number text. Each defaults to an empty string, and each CLR wrapper
 * reads and writes through GetValue and SetValue, so bindings, styles and animations act on the
 * same stored value.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Ext.Board
{
    /// <summary>
    /// CscBoardBlock.xaml 的交互逻辑
    /// </summary>
    public partial class CscBoardBlock : UserControl
    {
        #region DependencyProperty

        /// <summary>
        /// 控件块背景
        /// </summary>
        public static readonly DependencyProperty ControlBackgroundProperty = DependencyProperty.Register(
            "ControlBackground", typeof(string), typeof(CscBoardBlock), new PropertyMetadata(string.Empty));

        /// <summary>
        /// 标题
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(CscBoardBlock), new PropertyMetadata(string.Empty));

        /// <summary>
        /// 号
        /// </summary>
        public static readonly DependencyProperty NumbersProperty = DependencyProperty.Register(
            "Numbers", typeof(string), typeof(CscBoardBlock), new PropertyMetadata(string.Empty));

        #endregion

        /// <summary>
        /// InitializeComponent loads the paired XAML; it must run before any named element from
        /// that markup is used.
        /// </summary>
        public CscBoardBlock()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 控件块背景
        /// </summary>
        public string ControlBackground
        {
            // The cast is valid because the property is registered with type string; an unset
            // value returns the registered empty-string default, not null.
            get => (string) GetValue(ControlBackgroundProperty);
            set => SetValue(ControlBackgroundProperty, value);
        }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title
        {
            get => (string) GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>
        /// 号
        /// </summary>
        public string Numbers
        {
            get => (string) GetValue(NumbersProperty);
            set => SetValue(NumbersProperty, value);
        }
    }
}
