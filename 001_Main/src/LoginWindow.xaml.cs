/*
 * Signs the user in and opens the main application window. The constructor restores saved login
 * settings, and `Window_Loaded` can start `Login` on its own when auto-login is on. `Login` checks
 * the input, then posts the credentials from a `BackgroundWorker`. On success it copies the user's
 * profile into the static `Environmental` holder, saves the settings and runs the external
 * updater. Last, `LoadMainWindow` uses MEF to get an `AppWindow`, builds its menus from the
 * permission codes and shows it. UI changes made from the worker go through the Dispatcher, and
 * the `IsLoading` flag stays true while the worker runs.
 */
using Core;
using Core.Proxy;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Media;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Main.Utils;
using Newtonsoft.Json;
using Primary.Utils;
using Language = Core.Proxy.Language;

namespace Main
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();
            // Reads the saved login settings. The password is put back into the password box only
            // when the remember flag was saved as true.
            var loginSetting = SerializeUtils.Get<LoginSettingModel>();
            txtAccount.Text = loginSetting.Account;
            IsRememberPassword = loginSetting.IsRememberPassword;
            IsAutoLogin = loginSetting.IsAutoLogin;
            if (IsRememberPassword)
            {
                txtPassword.Password = loginSetting.Password;
            }

            // Makes the window its own binding source, so XAML bindings to `IsRememberPassword`,
            // `IsAutoLogin` and `IsLoading` resolve to the dependency properties below.
            DataContext = this;
        }

        /// <summary>
        /// Downloads `Updater.exe` from the configured update server into a `TemporaryFiles`
        /// folder. It replaces the local copy only when that copy is missing or its MD5 differs,
        /// then deletes the temporary folder. Any failure, such as a download error, is shown in a
        /// message box and the method returns normally.
        /// </summary>
        private void CheckUpdateExe()
        {
            //用于检查是否存在新版本 有则下载替换
            try
            {
                string strUpdateServerFile = ConfigurationManager.AppSettings["Update.Server"] + "/Updater.exe";
                string strServerFile = AppDomain.CurrentDomain.BaseDirectory + "TemporaryFiles/Updater.exe";
                string strLocalFile = AppDomain.CurrentDomain.BaseDirectory + "Updater.exe";
                // `DownloadFile` does not create folders, so the target directory must exist
                // first.
                Directory.CreateDirectory(Path.GetDirectoryName(strServerFile));
                WebClient myWebClient = new WebClient();
                myWebClient.DownloadFile(strUpdateServerFile, strServerFile);

                Directory.CreateDirectory(Path.GetDirectoryName(strLocalFile));
                // Short-circuit order matters here: when the local file is missing, `MD5` is never
                // called on it, so the missing file cannot cause the exception it would raise.
                if (!File.Exists(strLocalFile) || MD5(strLocalFile) != MD5(strServerFile))
                {
                    // The `true` argument lets the copy overwrite an existing `Updater.exe`.
                    File.Copy(strServerFile, strLocalFile, true);
                }

                //删除文件夹
                DirectoryInfo info = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + "TemporaryFiles");
                // The recursive delete removes the whole `TemporaryFiles` folder, including the
                // downloaded copy, so each call downloads again.
                info.Delete(true);
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        /// <summary>
        /// Returns the file's MD5 as 32 uppercase hex characters. Each byte is written as two
        /// lowercase hex digits and the whole string is uppercased at the end; for example, byte
        /// 0xAB becomes "ab" and then "AB". Any error is rethrown as a plain `Exception` that
        /// carries the original message.
        /// </summary>
        private static string MD5(string fileName)
        {
            try
            {
                FileStream file = new FileInfo(fileName).OpenRead();
                MD5CryptoServiceProvider md = new MD5CryptoServiceProvider();
                byte[] MD5Hash = md.ComputeHash(file);

                file.Close();

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < MD5Hash.Length; i++)
                {
                    sb.Append(MD5Hash[i].ToString("x2"));
                }

                // Uppercasing makes the result independent of hex letter case, so two hashes of
                // the same content always compare equal.
                return sb.ToString().ToUpper();
            }
            catch (Exception ex)
            {
                throw new Exception("Get md5 fail,error:" + ex.Message);
            }

        }


        /// <summary>
        /// Builds a MEF catalog from this assembly plus every *.dll in the application's base
        /// directory, then fills this window's imports. The only import here is `wd`. A required
        /// import such as `wd` must match exactly one export named "AppWindow"; otherwise MEF
        /// raises a composition exception.
        /// </summary>
        private void Compose()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory;

            // Because `DirectoryCatalog` scans the whole base directory, any DLL placed there can
            // supply the "AppWindow" export.
            var catalog = new AggregateCatalog(
                  new AssemblyCatalog(Assembly.GetExecutingAssembly()),
                  new DirectoryCatalog(path, "*.dll")
                  );
            var container = new CompositionContainer(catalog);
            container.ComposeParts(this);
        }

        /// <summary>
        /// Stays null until `Compose` runs, and `LoadMainWindow` checks it before use.
        /// </summary>
        [Import("AppWindow")]
        private AppWindow wd { get; set; }

        /// <summary>
        /// When auto-login is on, signs in as soon as the window loads, using the account and
        /// password restored by the constructor. `Login` ignores its sender and event arguments, so
        /// passing null is fine.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsAutoLogin)
            {
                Login(null, null);
            }
        }
        // Using a DependencyProperty as the backing store for IsRememberPassword.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsRememberPasswordProperty =
            DependencyProperty.Register("IsRememberPassword", typeof(bool), typeof(LoginWindow), new PropertyMetadata(false));

        /// <summary>
        /// Bound from XAML through `DataContext`. It is read only on the UI thread, and `Login`
        /// copies it into a local before starting the worker.
        /// </summary>
        public bool IsRememberPassword
        {
            get { return (bool)GetValue(IsRememberPasswordProperty); }
            set { SetValue(IsRememberPasswordProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsAutoLogin.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsAutoLoginProperty =
            DependencyProperty.Register("IsAutoLogin", typeof(bool), typeof(LoginWindow), new PropertyMetadata(false));

        /// <summary>
        /// Restored from settings in the constructor and checked once in `Window_Loaded`; `Login`
        /// saves its current value after a successful sign-in.
        /// </summary>
        public bool IsAutoLogin
        {
            get { return (bool)GetValue(IsAutoLoginProperty); }
            set { SetValue(IsAutoLoginProperty, value); }
        }

        /// <summary>
        /// Backing store for the busy indicator: true from the moment the login worker starts until
        /// its completion handler runs.
        /// </summary>
        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register("IsLoading", typeof(bool), typeof(LoginWindow), new PropertyMetadata(false));

        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }

        /// <summary>
        /// Runs the external updater and waits for it to finish. It returns true straight away in
        /// debug builds or when the `Update.Check` setting converts to false. It returns false only
        /// when an exception is caught and shown. If the updater prints the line "Update", this
        /// process ends before the method returns.
        /// </summary>
        private bool UpdateCheck()
        {
            try
            {
                if (DebugHelper.IsDebug)
                {
                    return true;
                }

                bool k = ConfigurationManager.AppSettings["Update.Check"].Convert<bool>();
                if (!k)
                {
                    return true;
                }

                string exePath = AppDomain.CurrentDomain.BaseDirectory;
                string url = ConfigurationManager.AppSettings["Update.Server"];
                // The server URL, the install folder and the path of `FBA.exe` are each
                // Base64-encoded, so spaces or quotes in a path cannot split the space-separated
                // argument list. For example, "abc" is passed as "YWJj".
                string args = string.Format("{0} {1} {2}", ToBase64String(url), ToBase64String(exePath), ToBase64String(exePath + "FBA.exe"));

                var startInfo = new ProcessStartInfo();
                startInfo.FileName = exePath + "Updater.exe";
                startInfo.Arguments = args;
                // Standard output can only be redirected when `UseShellExecute` is false.
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;

                using (Process p = Process.Start(startInfo))
                {
                    // Runs on a thread-pool thread for each output line. Only an exact "Update"
                    // line acts, and it ends the whole application with exit code 0, presumably so
                    // the updater can replace the program's files.
                    p.OutputDataReceived += (s1, e1) =>
                     {
                         if (e1 != null && e1.Data != null && e1.Data.Equals("Update"))
                         {
                             System.Environment.Exit(0);
                         }
                     };
                    // Asynchronous reading must start before `WaitForExit`, or output lines would
                    // not reach the handler while this method waits.
                    p.BeginOutputReadLine();
                    // Blocks the calling thread until the updater exits. `Login` calls this from
                    // its background worker, so the UI thread is not held.
                    p.WaitForExit();
                }

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + ex.HelpLink + ex.Source);
                return false;
            }
        }

        /// <summary>
        /// Starts a sign-in. It first checks that `Constant.BaseUrl` is reachable, then disables
        /// the login button and requires a non-blank account and password; each early exit turns
        /// the button back on. The server call, profile loading and updater run on a
        /// `BackgroundWorker`, and every path re-enables the button or closes the window.
        /// </summary>
        private void Login(object sender, RoutedEventArgs e)
        {

            if (!NetWorkUtils.IsConnected(Constant.BaseUrl))
            {
                MessageBox.Show(Main.Utils.Language.TryGet("Lang.UnAccessable"));
                return;
            }

            login.IsEnabled = false;
            string account = txtAccount.Text;
            string password = txtPassword.Password;
            if (string.IsNullOrWhiteSpace(account))
            {
                login.IsEnabled = true;
                MessageBox.Show(Language.Get("Lang.Validate.Required", "Lang.Account"), Language.Get("Lang.Name.Hint"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (string.IsNullOrWhiteSpace(password))
            {
                login.IsEnabled = true;
                MessageBox.Show(Language.Get("Lang.Validate.Required", "Lang.PassWord"), Language.Get("Lang.Name.Hint"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Dependency properties can only be read on the UI thread, so their values are copied
            // here for the worker to use.
            bool isRememberPassword = IsRememberPassword;
            bool isAutoLogin = IsAutoLogin;

            // Keeps the long login request and the wait for the updater off the UI thread. Inside
            // `DoWork`, controls and the window are touched only through `Dispatcher.Invoke`.
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (s, ev) =>
            {
                try
                {
                    var userModel = new
                    {
                        account = account,
                        password = password
                    };
                    // The entered credentials are stored in `Environmental` before the request is
                    // sent, whatever the outcome.
                    Environmental.Account = userModel.account;
                    Environmental.Password = userModel.password;

                    var json = JsonConvert.SerializeObject(userModel);
                    var result = DataRequest.Post<Dictionary<string, object>>("/user/login", json,
                        300000, true);
                    // Only the exact status "success" counts as a successful sign-in; any other
                    // status falls through to the login-failed message.
                    if (result.Status == "success")
                    {
                        var loginSetting = SerializeUtils.Get<LoginSettingModel>();
                        loginSetting.Account = account;
                        // With remember turned off, an empty password is saved, so on the next
                        // start the constructor leaves the password box blank.
                        loginSetting.Password = isRememberPassword ? password : string.Empty;
                        loginSetting.IsRememberPassword = isRememberPassword;
                        loginSetting.IsAutoLogin = isAutoLogin;
                        string per = (result.Data == null ? "" : result.Data["permission"]).Convert<string>();
                        var listData = result.Data["moduleListMap"];
                        PermissionListUtil.InitPermissionListMap2(listData);

                        // Saves the `LoginSettingModel` settings, so the account and flags just
                        // set are what the constructor reads on the next start.
                        SerializeUtils.Save<LoginSettingModel>(); //保存最后登录的用户
                        var data = result.Data;
                        if (data != null && data.Count > 0)
                        {

                            // These static values are shared with the rest of the program.
                            // `LoadMainWindow` reads `Account` and `Permission` from them.
                            Environmental.Id = data["id"].Convert<string>();
                            Environmental.Name = data["name"].Convert<string>();
                            Environmental.OrganizationName = data["organizationName"].Convert<string>();
                            Environmental.OrganizationId = data["organizationId"].Convert<string>();
                            Environmental.Phone = data["phone"].Convert<string>();
                            Environmental.Email = data["email"].Convert<string>();
                            Environmental.Permission = data["permission"].Convert<string>();

                            // A user without permissions cannot get past this point. The login
                            // window stays visible with the button enabled, and no main window is
                            // built.
                            if (string.IsNullOrEmpty(Environmental.Permission))
                            {
                                MessageBox.Show(Main.Utils.Language.Get("Lang.SettingPermissionOrRole"));
                                this.Dispatcher.Invoke(() =>
                                {
                                    login.IsEnabled = true;
                                });
                                return;
                            }
                            // Oracle query for the user's roles. The (+) outer joins keep a row
                            // even when the user has no roles, and `wm_concat` merges all role
                            // names into one comma-separated value. Single quotes in the name are
                            // doubled so the name stays inside the SQL string literal.
                            var role = DataRequest.QueryDictionary(
                                $@"select u.id, wmsys.wm_concat(r.name) role_name
                                                      from t_user u, t_user_role ur, t_role r
                                                     where u.id = ur.user_id(+)
                                                       and ur.role_id = r.id(+)
                                                       and u.name = '{Environmental.Name?.Replace("'", "''")}'
                                                     group by u.id", true);
                            // If no row comes back, `Environmental.Role` keeps whatever value it
                            // had before.
                            if (role != null)
                            {
                                Environmental.Role = role["ROLE_NAME"].Convert<string>();
                            }
                        }

                        // Hides the login window while the updater runs. If the updater prints
                        // "Update", the process ends while the window is still hidden.
                        this.Dispatcher.Invoke(() =>
                        {
                            Visibility = Visibility.Collapsed;
                        });
                        //首先更新
                        UpdateCheck();
                        // Reached only after the updater has exited without ending the process.
                        // Creating the main window and closing this one must happen on the UI
                        // thread.
                        this.Dispatcher.Invoke(() =>
                        {
                            LoadMainWindow();
                            Close();
                        });
                        return;
                    }

                    //错误的情况
                    this.Dispatcher.Invoke(() =>
                    {
                        // Covers every non-"success" status. The button is turned back on so the
                        // user can retry.
                        login.IsEnabled = true;
                        MessageBox.Show(Language.Get("Lang.LoginFaild"), Language.Get("Lang.LoginFaild.Hint"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    });
                    return;
                }
                catch (Exception ex)
                {
                    // Any exception in the worker, including one from the network call or a
                    // missing key in the response data, ends up here. The button is re-enabled and
                    // the message is shown.
                    this.Dispatcher.Invoke(() =>
                    {
                        login.IsEnabled = true;
                        MessageBox.Show(ex.Message);
                    });
                    return;
                }
            };
            // Runs after every `DoWork` path, including the early returns, so the busy flag is
            // always cleared.
            bw.RunWorkerCompleted += (s, ev) =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    IsLoading = false;
                });
            };
            bw.RunWorkerAsync();
            // Set after `RunWorkerAsync` starts the worker. The completion handler is raised
            // through the UI thread's context, so it cannot clear the flag before this line has
            // run.
            IsLoading = true;
        }

        /// <summary>
        /// Composes MEF parts to get the `AppWindow`, sets its title and user name, builds its menu
        /// tree from the comma-separated codes in `Environmental.Permission`, then shows it and
        /// closes the login window. If no `AppWindow` was imported, nothing is shown.
        /// </summary>
        private void LoadMainWindow()
        {
            Compose();
            if (wd != null)
            {
                // The title depends on the configured "server.url" value: one specific server gets
                // the test-system title, and any other value gets the normal system title.
                if (Language.Get("server.url") == "http://203.0.113.10:8077")
                {
                    wd.AppName = Language.Get("Lang.SystemTest");
                }
                else
                {
                    wd.AppName = Language.Get("Lang.System");
                }

                // Shows the account the user typed, not the name returned by the server.
                wd.LoginUserName = Environmental.Account;

                // Seven top-level groups are created up front, each with an empty item list. All
                // seven are attached to the window later, even if no permission adds an item to
                // them.
                var operate = new MenuUL { Name = Language.Get("Lang.MainMenuItem.OperationManagement"), Icon = "/Primary;component/Resources/Images/Icon2/caozuo.png" };
                operate.LI = new ObservableCollection<MenuLI>();
                //客服管理
                var service = new MenuUL { Name = Language.Get("Lang.MainMenuItem.OrderManagement"), Icon = "/Primary;component/Resources/Images/Icon2/kefu.png" };
                service.LI = new ObservableCollection<MenuLI>();

                //客户管理
                var Customer = new MenuUL { Name = Language.Get("Lang.MainMenuItem.CustomerManagement"), Icon = "/Primary;component/Resources/Images/Icon2/kehu.png" };
                Customer.LI = new ObservableCollection<MenuLI>();

                //财务管理
                var finance = new MenuUL { Name = Language.Get("Lang.MainMenuItem.FinancialManagement"), Icon = "/Primary;component/Resources/Images/Icon2/caiwu.png" };
                finance.LI = new ObservableCollection<MenuLI>();

                //报表统计
                var Report = new MenuUL { Name = Language.Get("Lang.MainMenuItem.ReportStatistics"), Icon = "/Primary;component/Resources/Images/Icon2/baobiao.png" };
                Report.LI = new ObservableCollection<MenuLI>();

                //基础资料
                var Baseinf = new MenuUL { Name = Language.Get("Lang.MainMenuItem.BasicData"), Icon = "/Primary;component/Resources/Images/Icon2/jichu2.png" };
                Baseinf.LI = new ObservableCollection<MenuLI>();

                //系统管理
                var root = new MenuUL { Name = Language.Get("Lang.MainMenuItem.SystemManagement"), Icon = "/Primary;component/Resources/Images/Icon2/xitong.png" };
                root.LI = new ObservableCollection<MenuLI>();

                // Codes are matched exactly and case-sensitively after a plain comma split with no
                // trimming, so a code with a space next to its comma matches nothing.
                var perms = Environmental.Permission.Split(',');
                // These two flags choose which variants of order, tracking, fee and cost pages
                // appear. With only the overseas-warehouse code, only the overseas page is added;
                // with only "Q_FBA", only the FBA page; with both or neither, both pages. For
                // example, with "AddOrder,Q_FBA" the order rule adds only the FBA order page.
                bool hasOverseas = Array.IndexOf(perms, "Q_Overseas_warehouse") >= 0;
                bool hasFba = Array.IndexOf(perms, "Q_FBA") >= 0;
                // Each code is tested against every rule on its own, so one code can add items to
                // several groups. For example, "AddChargeback" adds both the fee page and the
                // chargeback page to the finance group.
                foreach (var num in perms)
                {
                    if (num.ToString() == "CheckBox" || num.ToString() == "CheckConfirmation" || num.ToString() == "DownloadPackinglist")
                    {
                        operate.LI.Add(new MenuLI { Name = "清点", Url = "pack://application:,,,/Primary;component/Views/Operate/CheckBoxsPage.xaml" });
                    }
                    if (num.ToString() == "UpdateBoxWeight" || num.ToString() == "WeightConfirmation")
                    {
                        operate.LI.Add(new MenuLI { Name = "称重", Url = "pack://application:,,,/Primary;component/Views/Operate/OrderWeighedPage.xaml" });
                    }
                    if (num.ToString() == "AddPackage" || num.ToString() == "ImportPackage" || num.ToString() == "PushPackage" || num.ToString() == "PrintPackage")
                    {
                        operate.LI.Add(new MenuLI { Name = "装袋", Url = "pack://application:,,,/Primary;component/Views/Operate/BaggingOffPage.xaml" });
                    }
                    if (num.ToString() == "QueryPackage" || num.ToString() == "DeletePackage")
                    {
                        operate.LI.Add(new MenuLI { Name = "装袋查询", Url = "pack://application:,,,/Primary;component/Views/Operate/BaggingQueryPage.xaml" });
                    }

                    // Any of these order codes adds the order page or pages chosen by the two
                    // flags above.
                    if (num.ToString() == "AddOrder" || num.ToString() == "UpdateOrder" || num.ToString() == "DeleteOrder" || num.ToString() == "ExportOrder" || num.ToString() == "ImportOrder" || num.ToString() == "DoloadOrder" || num.ToString() == "DoloadOrder" || num.ToString() == "DoloadOrder" || num.ToString() == "DoloadOrderBill" || num.ToString() == "DoloadLabelOrder" || num.ToString() == "QueryOrder")
                    {
                        if (hasOverseas && !hasFba)
                        {
                            service.LI.Add(new MenuLI { Name = "海外仓订单", Url = "pack://application:,,,/Primary;component/Views/Service/OverseasWarehouseOrderPage.xaml" });
                        }
                        else if (hasFba && !hasOverseas)
                        {
                            service.LI.Add(new MenuLI { Name = "FBA订单", Url = "pack://application:,,,/Primary;component/Views/Service/OrderListPage.xaml" });
                        }
                        else
                        {
                            service.LI.Add(new MenuLI { Name = "海外仓订单", Url = "pack://application:,,,/Primary;component/Views/Service/OverseasWarehouseOrderPage.xaml" });
                            service.LI.Add(new MenuLI { Name = "FBA订单", Url = "pack://application:,,,/Primary;component/Views/Service/OrderListPage.xaml" });
                        }
                    }
                    if (num.ToString() == "AddSupplierList" || num.ToString() == "UpdateSupplierList" || num.ToString() == "DeleteSupplierList" || num.ToString() == "QuerySupplierList")
                    {
                        service.LI.Add(new MenuLI { Name = "下家清单", Url = "pack://application:,,,/Primary;component/Views/Service/SupplierListPage.xaml" });
                    }
                    // Tracking codes follow the same three-way choice between the overseas page,
                    // the FBA page, or both.
                    if (num.ToString() == "AddTracking" || num.ToString() == "UpdateTracking" || num.ToString() == "DeleteTracking" || num.ToString() == "QueryTracking")
                    {
                        if (hasOverseas && !hasFba)
                        {
                            service.LI.Add(new MenuLI { Name = "海外仓跟踪", Url = "pack://application:,,,/Primary;component/Views/Service/OrderTrackManagementPage.xaml" });
                        }
                        else if (hasFba && !hasOverseas)
                        {
                            service.LI.Add(new MenuLI { Name = "FBA跟踪", Url = "pack://application:,,,/Primary;component/Views/Service/FbaOrderTrackManagementPage.xaml" });
                        }
                        else
                        {
                            service.LI.Add(new MenuLI { Name = "海外仓跟踪", Url = "pack://application:,,,/Primary;component/Views/Service/OrderTrackManagementPage.xaml" });
                            service.LI.Add(new MenuLI { Name = "FBA跟踪", Url = "pack://application:,,,/Primary;component/Views/Service/FbaOrderTrackManagementPage.xaml" });
                        }
                    }
                    if (num.ToString() == "AddPickup" || num.ToString() == "UpdatePickup" || num.ToString() == "FindPickup")
                    {
                        service.LI.Add(new MenuLI { Name = "提货服务", Url = "pack://application:,,,/Primary;component/Views/Service/PickupPage.xaml" });
                    }

                    if (num.ToString() == "W_TrackingConfig" || num.ToString() == "R_TrackingConfig")
                    {
                        service.LI.Add(new MenuLI { Name = "轨迹设置", Url = "pack://application:,,,/Primary;component/Views/Sys/TrackSettingPage.xaml" });
                    }

                    //客户管理
                    if (num.ToString() == "W_ClientAuditing" || num.ToString() == "R_ClientAuditing")
                    {
                        // Pack URIs point into other assemblies (CM, RPT, LineSetting, SYS,
                        // Primary). Each must be loadable when the page is opened, not when this
                        // menu is built.
                        Customer.LI.Add(new MenuLI { Name = "客户注册审核", Url = "pack://application:,,,/CM;component/Views/CustomerRegistrationReviewPage.xaml" });
                    }

                    if (num.ToString() == "AddCustomer" || num.ToString() == "UpdateCustomer" || num.ToString() == "DeleteCustomer" || num.ToString() == "ExportCustomer")
                    {
                        Customer.LI.Add(new MenuLI { Name = "客户资料管理", Url = "pack://application:,,,/Primary;component/Views/Customer/CustomerDataManagementListPage.xaml" });
                    }

                    if (num.ToString() == "W_ClientBalance" || num.ToString() == "ClientCredit" || num.ToString() == "R_Client")
                    {
                        Customer.LI.Add(new MenuLI { Name = "客户费用管理", Url = "pack://application:,,,/Primary;component/Views/Customer/CustomerBalanceInquiryPage.xaml" });
                    }

                    if (num.ToString() == "CustomerPrice")
                    {
                        Customer.LI.Add(new MenuLI { Name = "客户特殊报价", Url = "pack://application:,,,/Primary;component/Views/Customer/CustomerPricePage.xaml" });
                    }

                    //财务管理
                    if (num.ToString() == "QueryFeePrice")
                    {
                        finance.LI.Add(new MenuLI { Name = "查价", Url = "pack://application:,,,/Primary;component/Views/Finance/QueryPricePage.xaml" });
                    }

                    // Fee codes use the same three-way choice between the overseas fee page, the
                    // FBA fee page, or both.
                    if (num.ToString() == "AddFee" || num.ToString() == "UpdateFee" || num.ToString() == "ImportFee" || num.ToString() == "ResetWeight" || num.ToString() == "ResetWeight" || num.ToString() == "AddChargeback")
                    {
                        if (hasOverseas && !hasFba)
                        {
                            finance.LI.Add(new MenuLI { Name = "海外仓费用", Url = "pack://application:,,,/Primary;component/Views/Finance/OrderFeePage.xaml" });
                        }
                        else if (hasFba && !hasOverseas)
                        {
                            finance.LI.Add(new MenuLI { Name = "FBA费用", Url = "pack://application:,,,/Primary;component/Views/Finance/FbaOrderFeePage.xaml" });
                        }
                        else
                        {
                            finance.LI.Add(new MenuLI { Name = "海外仓费用", Url = "pack://application:,,,/Primary;component/Views/Finance/OrderFeePage.xaml" });
                            finance.LI.Add(new MenuLI { Name = "FBA费用", Url = "pack://application:,,,/Primary;component/Views/Finance/FbaOrderFeePage.xaml" });
                        }
                    }

                    if (num.ToString() == "QueryChargeback" || num.ToString() == "AddChargeback")
                    {
                        finance.LI.Add(new MenuLI { Name = "代扣", Url = "pack://application:,,,/Primary;component/Views/Finance/ChargebackPage.xaml" });
                    }

                    if (num.ToString() == "QueryCompensation" || num.ToString() == "AddCompensation" || num.ToString() == "DeleteTrackingConfig")
                    {
                        finance.LI.Add(new MenuLI { Name = "赔款", Url = "pack://application:,,,/Primary;component/Views/Finance/IndemnityPage.xaml" });
                    }

                    // Cost codes use the same three-way choice between the overseas cost page, the
                    // FBA cost page, or both.
                    if (num.ToString() == "QueryCost" || num.ToString() == "AddCost" || num.ToString() == "UpdateCost")
                    {
                        if (hasOverseas && !hasFba)
                        {
                            finance.LI.Add(new MenuLI { Name = "海外仓成本", Url = "pack://application:,,,/Primary;component/Views/Finance/CostManagementPage.xaml" });
                        }
                        else if (hasFba && !hasOverseas)
                        {
                            finance.LI.Add(new MenuLI { Name = "FBA成本", Url = "pack://application:,,,/Primary;component/Views/Finance/FbaCostManagementPage.xaml" });
                        }
                        else
                        {
                            finance.LI.Add(new MenuLI { Name = "海外仓成本", Url = "pack://application:,,,/Primary;component/Views/Finance/CostManagementPage.xaml" });
                            finance.LI.Add(new MenuLI { Name = "FBA成本", Url = "pack://application:,,,/Primary;component/Views/Finance/FbaCostManagementPage.xaml" });
                        }
                    }

                    if (num.ToString() == "ServiceProviderBill")
                    {
                        finance.LI.Add(new MenuLI { Name = "服务商账单", Url = "pack://application:,,,/Primary;component/Views/Finance/ServiceProviderBillPage.xaml" });
                    }

                    if (num.ToString() == "ServiceProviderPay")
                    {
                        finance.LI.Add(new MenuLI { Name = "服务商付款", Url = "pack://application:,,,/Primary;component/Views/Finance/ServiceProviderPaymentPage.xaml" });
                    }

                    if (num.ToString() == "ServiceProviderRefund")
                    {
                        finance.LI.Add(new MenuLI { Name = "服务商退款", Url = "pack://application:,,,/Primary;component/Views/Finance/ServiceProviderRefundPage.xaml" });
                    }

                    //报表统计模块
                    if (num.ToString() == "W_ReportContent")
                    {
                        // Each report page has a single write-permission code of its own.
                        Report.LI.Add(new MenuLI { Name = "报表内容", Url = "pack://application:,,,/RPT;component/Views/ReportRunPage.xaml" });
                    }

                    if (num.ToString() == "W_ReportSettings")
                    {
                        Report.LI.Add(new MenuLI { Name = "报表设置", Url = "pack://application:,,,/RPT;component/Views/ReportManagementPage.xaml" });
                    }

                    if (num.ToString() == "W_ReportDictionarySetting")
                    {
                        Report.LI.Add(new MenuLI { Name = "字典设置", Url = "pack://application:,,,/RPT;component/Views/ReportDictionaryPage.xaml" });
                    }

                    //基础资料
                    if (num.ToString() == "AddProductChannel" || num.ToString() == "UpdateProductChannel" || num.ToString() == "DeleteProductChannel")
                    {
                        Baseinf.LI.Add(new MenuLI { Name = "产品渠道", Url = "pack://application:,,,/Primary;component/Views/Sys/ProductChannelManagementPage.xaml" });
                    }

                    if (num.ToString() == "AddWarehouse" || num.ToString() == "UpdateWarehouse" || num.ToString() == "DeleteWarehouse")
                    {
                        Baseinf.LI.Add(new MenuLI { Name = "亚马逊仓库", Url = "pack://application:,,,/Primary;component/Views/Sys/AmazonWarehouseManagementPage.xaml" });
                    }

                    if (num.ToString() == "AddCountry" || num.ToString() == "UpdateCountry" || num.ToString() == "DeleteCountry")
                    {
                        Baseinf.LI.Add(new MenuLI { Name = "国家管理", Url = "pack://application:,,,/Primary;component/Views/Sys/CountryManagementListPage.xaml" });
                    }

                    if (num.ToString() == "W_ServiceProvider" || num.ToString() == "R_ServiceProvider")
                    {
                        Baseinf.LI.Add(new MenuLI { Name = "服务商管理", Url = "pack://application:,,,/LineSetting;component/Views/ServiceProviderManagementPage.xaml" });
                    }

                    if (num.ToString() == "W_ServiceType" || num.ToString() == "R_ServiceType")
                    {
                        Baseinf.LI.Add(new MenuLI { Name = "服务方式管理", Url = "pack://application:,,,/LineSetting;component/Views/ServiceTypeManagementPage.xaml" });
                    }

                    //组织
                    if (num.ToString() == "W_Organization")
                    {
                        // The system-management group collects the organization, user, tool, role
                        // and settings pages.
                        root.LI.Add(new MenuLI { Name = "组织机构", Url = "pack://application:,,,/SYS;component/Views/OrganizationListPage.xaml" });
                    }

                    if (num.ToString() == "W_User" || num.ToString() == "R_User")
                    {
                        root.LI.Add(new MenuLI { Name = "用户管理", Url = "pack://application:,,,/SYS;component/Views/UserManagementListPage.xaml" });
                    }
                    if (num.ToString() == "W_SystemTool" || num.ToString() == "R_LabelConfig")
                    {
                        root.LI.Add(new MenuLI { Name = "系统工具", Url = "pack://application:,,,/SYS;component/Views/ToolsPage.xaml" });
                    }

                    //角色管理
                    if (num.ToString() == "W_Role")
                    {
                        root.LI.Add(new MenuLI { Name = "角色权限", Url = "pack://application:,,,/Primary;component/Views/Sys/RolePermissionsListPage.xaml" });
                    }

                    //系统设置
                    if (num.ToString() == "W_AutoTrackingConfig" ||
                        num.ToString() == "W_TrackingStatusConfig" ||
                        num.ToString() == "W_ExchangeRate" ||
                        num.ToString() == "R_AutoTrackingConfig" ||
                        num.ToString() == "R_TrackingStatusConfig" ||
                        num.ToString() == "R_ExchangeRate")
                    {
                        root.LI.Add(new MenuLI { Name = "系统设置", Url = "pack://application:,,,/Primary;component/Views/Sys/SystemSettingPage.xaml" });
                    }

                    // The role-permissions page is reachable through "W_Role" above and through
                    // these role-editing codes as well.
                    if (num.ToString() == "AddRole" || num.ToString() == "UpdateRole" || num.ToString() == "DeleteRole")
                    {
                        root.LI.Add(new MenuLI { Name = "角色权限", Url = "pack://application:,,,/Primary;component/Views/Sys/RolePermissionsListPage.xaml" });
                    }

                    root.LI.Add(new MenuLI { Name = "修改密码", Url = "pack://application:,,,/Primary;component/Views/Sys/UpdateUserpassword.xaml" });
                }

                ////菜单添加
                var menus = new ObservableCollection<MenuUL>();
                // The order added here is the order of the top-level menu groups in the main
                // window.
                menus.Add(operate);
                menus.Add(service);
                menus.Add(Customer);
                menus.Add(finance);
                menus.Add(Report);
                menus.Add(Baseinf);
                menus.Add(root);
                // The menus are assigned before `Show`, so the window has its full menu tree when
                // it first appears.
                wd.Menus = menus;

                wd.Show();
                this.Close();
                return;
            }
        }

        /// <summary>
        /// Encodes the text's UTF-8 bytes as Base64 for use on the updater's command line. Null and
        /// empty input both return an empty string; for example, "abc" returns "YWJj".
        /// </summary>
        private string ToBase64String(string value)
        {
            if (value == null || value == "")
            {
                return "";
            }
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(value));
        }
    }
}
