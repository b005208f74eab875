/*
 * Runs a settings page in which a tree selects what an inner frame shows. The Tag of each
 * TreeViewItem holds a URI string, and selecting the item navigates innerFrame to it. The page is
 * its own DataContext, so markup can bind to the static Visibility properties that show or hide
 * sections. Two of these are always Visible; the rest ask UserPermition.HasPermition for a
 * permission code.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Core.Proxy;
using Primary.Utils;


namespace Primary.Views.CF
{
    /// <summary>
    /// SystemSettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class SystemSettingPage : Page
    {
        public SystemSettingPage()
        {
            InitializeComponent();
            // Binding to the page itself is what exposes the Visibility properties below to the
            // XAML.
            this.DataContext = this;

        }





        public static Visibility SpeechSetVisible
        {
            get
            {
                return Visibility.Visible;
            }
        }

        public static Visibility BalanceSetVisible
        {
            get
            {
                return Visibility.Visible;
            }
        }

        public static Visibility AutoAddTrackVisible
        {
            get
            {
                // Collapsed rather than Hidden, so a section the user lacks this permission for
                // takes no layout space; the same pattern repeats for the other codes.
                if (UserPermition.HasPermition("R_AutoTrackingConfig"))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// 跟踪状态配置
        /// </summary>
        public static Visibility TrackSetVisible
        {
            get
            {
                if (UserPermition.HasPermition("R_TrackingStatusConfig"))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// 扣款配置
        /// </summary>
        public static Visibility DeductionVisible
        {
            get
            {
                if (UserPermition.HasPermition("R_Deduction"))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// 汇率配置
        /// </summary>
        public static Visibility ExchangeRateVisible
        {
            get
            {
                if (UserPermition.HasPermition("R_ExchangeRate"))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }


        /// <summary>
        /// The selection-changed handler skips navigation while innerFrame is still null, so this
        /// Loaded handler sets the first Source from whatever item is selected by then.
        /// </summary>
        void innerFrame_Loaded(object sender, RoutedEventArgs e)
        {
            if (tree != null)
            {
                // Requires a selected TreeViewItem whose Tag holds the target. Relative or
                // absolute URIs are both accepted, for example a relative page path.
                var item = tree.SelectedItem as TreeViewItem;
                innerFrame.Source = new Uri(item.Tag.ToString(), UriKind.RelativeOrAbsolute);
            }
        }

        void tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (innerFrame != null)
            {
                // Every selection change replaces the frame's Source, so the frame always shows
                // the page of the current item.
                var item = tree.SelectedItem as TreeViewItem;
                innerFrame.Source = new Uri(item.Tag.ToString(), UriKind.RelativeOrAbsolute);
            }
        }
    }
}
