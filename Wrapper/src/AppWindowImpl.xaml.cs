/*
 * Runs the main window: a tab control shows an observable collection of tab view models, and each
 * menu click either opens a new tab whose Frame navigates to the item's page or activates an
 * existing tab for the same page. Every change to the collection goes through
 * TabCollectionChanged, which sets which close-left, close-right and close-other options each tab
 * offers. The close commands remove tabs and then call TryOpenIndex, which reopens the index page
 * when no tabs remain. IsOpen, together with a scan of running processes, keeps the 入库扫描 tab and
 * the external ToolsOfEub process from running at the same time. The window also handles its own
 * maximize, drag, close and logout.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Core;
using Core.Proxy;
using Core.Utils;
using Microsoft.Practices.Prism.Commands;
using Wrapper.Models;
using Wrapper.ViewModels;
using NLog;

namespace Wrapper
{
    /// <summary>
    ///     主窗口.
    /// </summary>
    [Export("AppWindow", typeof(AppWindow))]
    public partial class ImplWindow : AppWindow
    {
        /// <summary>
        ///     表格对象.
        /// </summary>
        private ObservableCollection<MainTabItemViewModel> collection;

        /// <summary>
        /// Pack URI of the default page; TryOpenIndex passes it as the Page of the 首页 menu item so
        /// the index page opens through the normal menu path.
        /// </summary>
        private string indexPage = "pack://application:,,,/Wrapper;component/IndexPage.xaml";

        /// <summary>
        ///     选项卡的容器.
        /// </summary>
        private TabPanel TabPanel;

        /// <summary>
        ///     其他页面是否存在被打开的情况
        /// </summary>
        public bool IsOpen { get; set; } = false;

        /// <summary>
        /// 构造函数.
        /// </summary>
        public ImplWindow()
        {
            this.InitializeComponent();
            this.collection = new ObservableCollection<MainTabItemViewModel>();
            // The subscription is made before any tab is added, so TabCollectionChanged sees every
            // change, including the first tab.
            this.collection.CollectionChanged += this.TabCollectionChanged;
            this.NemuClickCommand = new DelegateCommand<MainMenuItemModel>(this.NemuClick);
            this.CloseActiveTabCommand = new DelegateCommand(this.CloseActiveTab);
            this.ChangeActiveTabCommand = new DelegateCommand(this.ChangeActiveTab);
            this.ChangeSelectionUnitCommand = new DelegateCommand(this.ChangeSelectionUnit);
            this.SignOutClickCommand = new DelegateCommand(this.BtnLogoutClick);
            // Bindings in the XAML resolve against the window itself, which is how they reach the
            // commands and IsMaximized declared here.
            this.DataContext = this;
        }

        /// <summary>
        /// Holds the position and size from before the custom maximize so the next toggle can
        /// restore them; it is an empty Rect until the first maximize.
        /// </summary>
        public Rect NormalSize;

        /// <summary>
        ///     上一次被激活的选项卡.
        /// </summary>
        private MainTabItemViewModel LastItem;

        /// <summary>
        ///     当前被激活的选项卡.
        /// </summary>
        private MainTabItemViewModel CurrentItem;

        /// <summary>
        ///     菜单点击.
        /// </summary>
        public DelegateCommand<MainMenuItemModel> NemuClickCommand { get; private set; }

        /// <summary>
        ///     关闭当前活动的选项卡.
        /// </summary>
        public DelegateCommand CloseActiveTabCommand { get; private set; }

        /// <summary>
        ///     将当前活动的选项卡切换到上一个活动选项卡.
        /// </summary>
        public DelegateCommand ChangeActiveTabCommand { get; private set; }

        /// <summary>
        ///     更改选择单位.
        /// </summary>
        public DelegateCommand ChangeSelectionUnitCommand { get; private set; }

        /// <summary>
        /// 注销应用
        /// </summary>
        public DelegateCommand SignOutClickCommand { get; private set; }

        /// <summary>
        ///     是否最大化窗体.
        /// </summary>
        public bool IsMaximized
        {
            // The dependency property backing lets bindings see changes; its registered default is
            // false.
            get => (bool)this.GetValue(IsMaximizedProperty);
            set => this.SetValue(IsMaximizedProperty, value);
        }

        /// <summary>
        ///     是否最大化窗体依赖属性.
        /// </summary>
        public static readonly DependencyProperty IsMaximizedProperty =
            DependencyProperty.Register("IsMaximized", typeof(bool), typeof(ImplWindow), new PropertyMetadata(false));

        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 打开菜单事件.
        /// </summary>
        /// <param name="arg"></param>
        private void NemuClick(MainMenuItemModel arg)
        {
            // 快录出库 opens no tab: it starts ToolsOfEub.exe from the application's base directory.
            // It is refused while IsOpen says the 入库扫描 tab is open.
            if (arg.Title == "快录出库")
            {
                if (IsOpen)
                {
                    MessageBox.Show("为能正常接收数据，请先关闭入库扫描");
                    return;
                }
   
                Process p = new System.Diagnostics.Process();
                string path = AppDomain.CurrentDomain.BaseDirectory;
                p.StartInfo.FileName = path + @"ToolsOfEub.exe";
                p.Start();
                return;
            }
            else if (arg.Title == "入库扫描")
            {
                // Every running process is checked by name, and the 入库扫描 tab is refused while
                // ToolsOfEub is running. If reading any process name throws, the click is
                // abandoned after a debug log and no tab opens.
                Process[] processList = Process.GetProcesses();

                foreach (Process process in processList)
                {
                    try
                    {
                        if (process.ProcessName == "ToolsOfEub")
                        {
                            MessageBox.Show("为能正常接收数据，请先关闭快录出库");
                            return;
                        }

                    }
                    catch (Exception e)
                    {
                        _logger.Debug("进程关闭失败：" + e.Message);
                        return;
                    }
                }

            }
            // The view model is built before the duplicate check below and is dropped if a tab for
            // the same page already exists.
            var item = new MainTabItemViewModel();
            item.IsActive = true;
            item.Data = arg;

            if (arg.Title == "入库扫描")
            {
                // Marks the scan tab as open; TabCollectionChanged and TabClose clear the flag
                // again.
                IsOpen = true;
            }

            // Each tab owns its own Frame, with the navigation bar hidden, and its Source is the
            // menu item's Page string, read as either a relative or an absolute URI.
            item.Frame = new Frame
            {
                Source = new Uri(item.Data.Page, UriKind.RelativeOrAbsolute),
                Margin = new Thickness(0, 0, 0, 0),
                NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden,
            };
            // Each close command receives the tab's MainMenuItemModel, and the handlers find the
            // target tabs by comparing Title.
            item.CloseCommand = new DelegateCommand<MainMenuItemModel>(this.TabClose);
            item.CloseAllCommand = new DelegateCommand<MainMenuItemModel>(this.TabCloseAll);
            item.CloseOtherCommand = new DelegateCommand<MainMenuItemModel>(this.TabCloseOther);
            item.CloseLeftCommand = new DelegateCommand<MainMenuItemModel>(this.TabCloseLeft);
            item.CloseRightCommand = new DelegateCommand<MainMenuItemModel>(this.TabCloseRight);
            // 查询重名
            foreach (var tab in this.collection)
            {
                // Duplicates are found by Page, not by Title. The existing tab is activated and
                // the new view model is dropped without being added.
                if (item.Data.Page.Equals(tab.Data.Page))
                {
                    tab.IsActive = true;
                    return;
                }
            }

            this.collection.Add(item);
            // 如果选项卡显示不下了给最前面的删除掉.
            while (this.TabPanel != null)
            {
                // This runs only once HeaderPanel_Loaded has set TabPanel. The widths of the
                // TabItem headers are summed and compared with the panel width minus a 200 px
                // reserve, and the oldest tab at index 0 is removed until they fit. For example,
                // with a 1000 px panel and headers totalling 850, 850 is not below 800, so the
                // first tab is removed.
                var uieleCollection = this.TabPanel.Children;
                double width = 0;
                foreach (var child in uieleCollection)
                {
                    var uiele = child as TabItem;
                    if (uiele != null)
                    {
                        width += uiele.ActualWidth;
                    }
                }

                if (width < this.TabPanel.ActualWidth - 200)
                {
                    break;
                }

                this.collection.RemoveAt(0);
            }
        }

        /// <summary>
        /// 主菜单加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mainMenu_Loaded(object sender, RoutedEventArgs e)
        {

            // Each MenuUL becomes a menu group and each of its MenuLI entries a child item wired
            // to NemuClickCommand. Children is created only when a child is first added, so a
            // group with no LI keeps Children null.
            var list = new ObservableCollection<MainMenuViewModel>();
            foreach (MenuUL ul in this.Menus)
            {
                var menu = new MainMenuViewModel
                {
                    Title = ul.Name,
                    Icon = ul.Icon,
                };

                list.Add(menu);
                if (ul.LI != null)
                {
                    foreach (MenuLI li in ul.LI)
                    {
                        if (menu.Children == null)
                        {
                            menu.Children = new ObservableCollection<MainMenuItemViewModel>();
                        }
                        menu.Children.Add(new MainMenuItemViewModel(new MainMenuItemModel(li.Name, li.Url), this.NemuClickCommand));
                    }

                    // Drops later children whose Page repeats an earlier one, keeping the first
                    // occurrence.
                    DiscountM(menu);
                }
            }

            mainMenu.ItemsSource = list;

        }

        /// <summary>
        /// Compares every pair of children. j runs down from the end, so RemoveAt(j) shifts only
        /// entries that were already checked for this i. For example, pages A,B,A,C: with i=0 the
        /// loop removes index 2, leaving A,B,C. It returns the same instance it was given.
        /// </summary>
        private MainMenuViewModel DiscountM(MainMenuViewModel mm)
        {
            if (mm.Children != null)
            {
                for (int i = 0; i < mm.Children.Count; i++)
                {
                    for (int j = mm.Children.Count - 1; j > i; j--)
                    {
                        if (mm.Children[i].Data.Page == mm.Children[j].Data.Page)
                        {
                            mm.Children.RemoveAt(j);
                        }
                    }
                }
            }
            return mm;
        }

        /// <summary>
        ///     单击"最小化".
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnWinMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        ///     单击"最大化".
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnWinMax_Click(object sender, RoutedEventArgs e)
        {
            // The window is put back into the Normal state first, because the maximize here is
            // done by setting the size by hand, not through the system maximized state.
            if (this.WindowState != System.Windows.WindowState.Normal)
            {
                this.WindowState = System.Windows.WindowState.Normal;
            }

            this.IsMaximized = !this.IsMaximized;

            if (this.IsMaximized)
            {

                // 记录下之前窗体的大小和位置
                NormalSize = new Rect(Left, Top, Width, Height);
                // 获取窗体最大化后的大小和位置
                Left = 0;
                Top = 0;
                // The window is sized to the work area, which leaves out the taskbar.
                Rect rcMaxSize = SystemParameters.WorkArea;
                Width = rcMaxSize.Width;
                Height = rcMaxSize.Height;
            }
            else
            {
                // Restores the bounds recorded when the window was last maximized through this
                // method.
                Left = NormalSize.Left;
                Top = NormalSize.Top;
                Width = NormalSize.Width;
                Height = NormalSize.Height;
            }
        }

        /// <summary>
        ///     标题栏双击，拖动.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void winTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click toggles maximize and skips DragMove. A single press starts a drag,
            // which DragMove allows because the left button is down during this event.
            if (e.ClickCount > 1)
            {
                this.btnWinMax_Click(sender, e);
                return;
            }

            this.DragMove();
        }

        /// <summary>
        ///     单击"关闭".
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnWinClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Environment.Exit ends the process right after Close returns, and any exception
                // from either call is swallowed.
                this.Close();
                Environment.Exit(0);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        ///     加载主界面.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The collection is bound here instead of in the constructor, and the index tab opens
            // at once if nothing else has been opened.
            this.tabControl.ItemsSource = this.collection;
            this.TryOpenIndex();
        }

        /// <summary>
        ///     表格是集合改变.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removing the 入库扫描 tab by any close command clears IsOpen, which lets 快录出库 start
            // again.
            if (e.OldItems != null)
            {
                foreach (var old in e.OldItems)
                {
                    var tab = old as MainTabItemViewModel;
                    if (tab != null && tab.Data != null && tab.Data.Title == "入库扫描")
                    {
                        IsOpen = false;
                    }
                }
            }
            if (this.collection.Count == 0)
            {
                return;
            }

            // A single tab has nothing to its left, its right or beside it, so all three options
            // are turned off.
            if (this.collection.Count == 1)
            {
                this.collection[0].EnableCloseLeft = false;
                this.collection[0].EnableCloseRight = false;
                this.collection[0].EnableCloseOther = false;
                return;
            }

            // The first tab can't close left and the last can't close right, while every tab
            // between them gets all three options. For example, with 3 tabs only index 1 has
            // everything enabled.
            var first = this.collection[0];
            var last = this.collection[this.collection.Count - 1];
            first.EnableCloseLeft = false;
            first.EnableCloseRight = true;
            first.EnableCloseOther = true;
            last.EnableCloseLeft = true;
            last.EnableCloseRight = false;
            last.EnableCloseOther = true;
            for (int i = 1; i < this.collection.Count - 1; i++)
            {
                var v = this.collection[i];
                v.EnableCloseLeft = true;
                v.EnableCloseRight = true;
                v.EnableCloseOther = true;
            }
        }

        /// <summary>
        ///     关闭当前活动的选项卡.
        /// </summary>
        private void CloseActiveTab()
        {
            // Closes only the first tab marked IsActive.
            foreach (var item in this.collection)
            {
                if (item.IsActive)
                {
                    this.TabClose(item.Data);
                    break;
                }
            }
        }

        /// <summary>
        ///     将当前活动的选项卡切换到上一个活动选项卡.
        /// </summary>
        private void ChangeActiveTab()
        {
            // Needs both the current and the previous selection, and the previous tab must still
            // be in the collection; otherwise nothing changes.
            if (this.CurrentItem == null || this.LastItem == null ||
                !this.collection.Contains(this.LastItem))
            {
                return;
            }

            this.LastItem.IsActive = true;
        }

        /// <summary>
        ///     更改选择单位.
        /// </summary>
        private void ChangeSelectionUnit()
        {
            // Toggles the shared SelectionUnit resource between FullRow and CellOrRowHeader, and
            // any other value becomes FullRow.
            var value = (SelectionUnitViewModel)this.FindResource("SelectionUnit");
            if (value.Value == DataGridSelectionUnit.FullRow)
            {
                value.Value = DataGridSelectionUnit.CellOrRowHeader;
            }
            else
            {
                value.Value = DataGridSelectionUnit.FullRow;
            }
        }

        /// <summary>
        /// 关闭当前选项卡.
        /// </summary>
        /// <param name="model"></param>
        private void TabClose(MainMenuItemModel model)
        {
            // Closing the 入库扫描 tab ends the whole process with exit code -1, before any tab is
            // removed.
            if (model.Title == "入库扫描")
            {
                IsOpen = false;
                Environment.Exit(-1);
            }
            if (this.collection.Count == 1 && model.Title.Equals(this.indexPage))
            {
                return;
            }

            // Because of the break, only the first tab with a matching Title is removed.
            var ct = new List<MainTabItemViewModel>();
            foreach (var item in this.collection)
            {
                if (item.Data.Title.Equals(model.Title))
                {
                    ct.Add(item);
                    break;
                }
            }

            foreach (var i in ct)
            {
                this.collection.Remove(i);
            }

            // If that was the last tab, TryOpenIndex reopens the index page.
            this.TryOpenIndex();
        }

        /// <summary>
        ///     关闭所有选项卡.
        /// </summary>
        /// <param name="model"></param>
        private void TabCloseAll(MainMenuItemModel model)
        {
            // Keeps tabs whose Title equals the indexPage string and removes all the others.
            var ct = new List<MainTabItemViewModel>();
            foreach (var item in this.collection)
            {
                if (item.Data.Title.Equals(this.indexPage))
                {
                    continue;
                }

                ct.Add(item);
            }

            foreach (var i in ct)
            {
                this.collection.Remove(i);
            }

            this.TryOpenIndex();
        }

        /// <summary>
        ///     关闭除此选项卡.
        /// </summary>
        /// <param name="model"></param>
        private void TabCloseOther(MainMenuItemModel model)
        {
            // Every tab whose Title differs is removed, so all tabs that share the clicked tab's
            // Title stay.
            var ct = new List<MainTabItemViewModel>();
            foreach (var item in this.collection)
            {
                if (!item.Data.Title.Equals(model.Title))
                {
                    ct.Add(item);
                }
            }

            foreach (var i in ct)
            {
                this.collection.Remove(i);
            }

            this.TryOpenIndex();
        }

        /// <summary>
        ///     关闭左侧选项卡.
        /// </summary>
        /// <param name="model"></param>
        private void TabCloseLeft(MainMenuItemModel model)
        {
            // Tabs are collected until the first Title match, so only the tabs before it are
            // removed. If nothing matches, every tab is removed and the index page reopens.
            var ct = new List<MainTabItemViewModel>();
            foreach (var item in this.collection)
            {
                if (item.Data.Title.Equals(model.Title))
                {
                    break;
                }

                ct.Add(item);
            }

            foreach (var i in ct)
            {
                this.collection.Remove(i);
            }

            this.TryOpenIndex();
        }

        /// <summary>
        ///     关闭右侧选项卡.
        /// </summary>
        /// <param name="model"></param>
        private void TabCloseRight(MainMenuItemModel model)
        {
            // flag turns on at the first Title match. Because the add runs before that check, the
            // matching tab is kept and only the tabs after it are collected.
            var ct = new List<MainTabItemViewModel>();
            var flag = false;
            foreach (var item in this.collection)
            {
                if (flag)
                {
                    ct.Add(item);
                }

                if (!flag && item.Data.Title.Equals(model.Title))
                {
                    flag = true;
                }
            }

            foreach (var i in ct)
            {
                this.collection.Remove(i);
            }

            this.TryOpenIndex();
        }

        /// <summary>
        ///     选项卡加载.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HeaderPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Stores the header panel whose widths NemuClick measures when it trims tabs.
            this.TabPanel = sender as TabPanel;
        }

        /// <summary>
        ///     选中选项卡改变.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Records the newly selected tab and the previously selected one for ChangeActiveTab;
            // selections of other item types are ignored.
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                if (e.AddedItems[0] is MainTabItemViewModel)
                {
                    this.CurrentItem = e.AddedItems[0] as MainTabItemViewModel;
                }
            }

            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                if (e.RemovedItems[0] is MainTabItemViewModel)
                {
                    this.LastItem = e.RemovedItems[0] as MainTabItemViewModel;
                }
            }
        }

        /// <summary>
        ///     如果选项卡为空，增加个默认页面.
        /// </summary>
        private void TryOpenIndex()
        {
            if (this.collection.Count == 0)
            {
                // Goes through NemuClick, so the index tab gets the same Frame, close commands,
                // duplicate check and width trimming as any other tab.
                this.NemuClick(new MainMenuItemModel("首页", this.indexPage));
            }
        }

        /// <summary>
        ///     关闭主程序.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_OnClosed(object sender, EventArgs e)
        {
            // Shuts the application down with exit code -1 whenever this window closes.
            Application.Current.Shutdown(-1);
        }

        /// <summary>
        /// 注销按钮
        /// </summary>
        private void BtnLogoutClick()
        {
            try
            {
                // The loaded login settings are saved with IsAutoLogin turned off before the
                // process kills itself. Any failure is shown in a message box, and the process
                // then keeps running.
                var loginSettingModel = SerializeUtils.Get<LoginSettingModel>();
                loginSettingModel.IsAutoLogin = false;
                SerializeUtils.Save<LoginSettingModel>();
                Process p = Process.GetCurrentProcess();
                p.Kill();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
