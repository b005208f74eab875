/*
 * Runs the startup login, from checking the entered account to opening the main window. The
 * constructor first refreshes the updater executable and fills the form from saved settings. Login
 * checks input on the UI thread, then posts the credentials on a BackgroundWorker, saves the
 * settings, fills the static Environmental fields and a role string, and sends all control access
 * back through the Dispatcher. After a successful login the window is hidden and UpdateCheck runs
 * the updater and waits for it. LoadMainWindow then composes MEF parts, runs the imported
 * initializers, builds grouped menus from the comma-separated permission codes, shows the imported
 * window and closes this one. Environmental is the shared state, so it must be filled before
 * LoadMainWindow reads Account and Permission.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using Newtonsoft.Json;
using Main.Utils;
using Core.Proxy;
using Core;
using Core.Utils;
using System.Configuration;
using System.Text;
using System.Security.Cryptography;
using System.Diagnostics;
using Language = Main.Utils.Language;

namespace Main
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow : Window
    {
        #region 设置是否记住密码,自动登录属性
        /// <summary>
        /// Registered with a default of false, so a fresh window shows both boxes unchecked until
        /// the constructor copies the saved values in.
        /// </summary>
        public static readonly DependencyProperty IsRememberPasswordProperty =
            DependencyProperty.Register("IsRememberPassword", typeof(bool), typeof(LoginWindow), new PropertyMetadata(false));

        public static readonly DependencyProperty IsAutoLoginProperty =
            DependencyProperty.Register("IsAutoLogin", typeof(bool), typeof(LoginWindow), new PropertyMetadata(false));

        /// <summary>
        /// CLR wrapper over the dependency property. Login copies its value into a local before
        /// starting the worker, because a DependencyObject can only be read on the thread that owns
        /// it.
        /// </summary>
        public bool IsRememberPassword
        {
            get { return (bool)GetValue(IsRememberPasswordProperty); }
            set { SetValue(IsRememberPasswordProperty, value); }
        }

        public bool IsAutoLogin
        {
            get { return (bool)GetValue(IsAutoLoginProperty); }
            set { SetValue(IsAutoLoginProperty, value); }
        }
        #endregion

        #region 设置是否加载属性
        /// <summary>
        /// Set to true right after the worker starts and back to false in RunWorkerCompleted, so it
        /// stays true for the whole background login, success or failure.
        /// </summary>
        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register("IsLoading", typeof(bool), typeof(LoginWindow), new PropertyMetadata(false));

        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }
        #endregion


        /// <summary>
        /// Stays null until Compose runs ComposeParts; LoadMainWindow reads it only after Compose
        /// and does nothing more if no export was found.
        /// </summary>
        [Import("AppWindow")]//这是为了在当我们加载完成所有组建的时候加载主界面
        private Core.AppWindow wd { get; set; }

        /// <summary>
        /// Filled by the same ComposeParts call as wd; Compose then calls Run on each one, in the
        /// order the container enumerates them.
        /// </summary>
        [ImportMany(typeof(Initialize))]//启动任务(如称重设备的收集),组合完成后逐个运行
        private IEnumerable<Initialize> initializes { get; set; }

        /// <summary>
        /// The order matters: InitializeComponent must come first so that txtAccount and
        /// txtPassword exist before they are filled below.
        /// </summary>
        public LoginWindow()
        {

            InitializeComponent();//初始化界面
            // Runs a synchronous download inside the constructor, so the window appears only after
            // it finishes or fails; failures show a message and are not thrown.
            CheckUpdateExe();//检测更新程序
            /**********************************************************
             *首先我们在这里获得登陆序列化信息，
             *为什么要设置这个呢，因为我们登陆界面其实时候用户输入
             *用户名和密码后输入信息就会保存在一个数据中为下次方便登陆
             **********************************************************/
            var loginSettings = SerializeUtils.Get<LoginSettingModel>();
            //我们在这里设置界面默认信息
            txtAccount.Text = loginSettings.Account;//设置用户名默认显示
            IsRememberPassword = loginSettings.IsRememberPassword;//设置密码默认显示
            IsAutoLogin = loginSettings.IsAutoLogin;//设置自动登陆选项

            //这里判断加一载进户密码信息，如果以前选择了保存密码那么在这样这就会自动加在密码信息
            if (IsRememberPassword)
            {
                // The password is filled only when remembering is on; a successful login without
                // remembering saves an empty password, so there is nothing to restore next time.
                txtPassword.Password = loginSettings.Password;
            }

            // Pointing DataContext at the window itself lets bindings in the window resolve
            // against IsRememberPassword, IsAutoLogin and IsLoading.
            this.DataContext = this;
        }

        /// <summary>
        /// Builds a new catalog and container on each call, from the running assembly plus every
        /// *.dll in the base directory, so parts from plugin assemblies can satisfy the imports.
        /// </summary>
        private void Compose()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory;
            var catalog = new AggregateCatalog(new ComposablePartCatalog[] {
                new AssemblyCatalog(Assembly.GetExecutingAssembly()),
                new DirectoryCatalog(path, "*.dll")
            });

            var container = new CompositionContainer(catalog);
            // Fills wd and initializes; if a required import cannot be satisfied, ComposeParts
            // throws, and the exception reaches Login's catch through Dispatcher.Invoke.
            AttributedModelServices.ComposeParts(container, this);
            foreach (var initialize in initializes)
            {
                // Each initializer runs synchronously on the UI thread, because LoadMainWindow is
                // always called through the Dispatcher, so the main window waits for all of them.
                initialize.Run();
            }
        }

        /// <summary>
        /// 窗口加载时进行 自动登录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.IsAutoLogin)
            {
                // Login ignores both of its arguments, so passing null from here behaves like a
                // click.
                this.Login(null, null);
            }
        }



        private void Login(object sender, RoutedEventArgs e)
        {
            // The connectivity check comes before the button is disabled, so an unreachable server
            // leaves the button usable.
            if (!NetWorkUtils.IsConnected(Constant.BaseUrl))
            {
                MessageBox.Show(Utils.Language.TryGet("Lang.UnAccessable"));
                return;
            }
            // Disabling the button blocks a second submit while a request is running; each early
            // return and each failure path turns it back on.
            login.IsEnabled = false;
            string account = this.txtAccount.Text;
            string password = this.txtPassword.Password;
            if (string.IsNullOrWhiteSpace(account))
            {
                login.IsEnabled = true;
                MessageBox.Show(
                    Utils.Language.Get("Lang.Alert.Required", "Lang.Account"),
                    Utils.Language.Get("Lang.Title.Alert"),
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (string.IsNullOrWhiteSpace(password))
            {
                login.IsEnabled = true;
                MessageBox.Show(
                     Utils.Language.Get("Lang.Alert.Required", "Lang.PassWord"),
                    Utils.Language.Get("Lang.Title.Alert"),
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // Copied into locals here because the DoWork lambda runs off the UI thread and cannot
            // read dependency properties.
            bool isRememberPassword = this.IsRememberPassword;
            bool isAutoLogin = this.IsAutoLogin;

            /**********************
             * 我们最这里创建一个后台线程，为什么要创建线程呢？
             * 因为我们这里要登陆我们的后台服务器，这一个过程是比慢的，如果我们在主进程上进行登陆
             * 操作可能会影响我们主窗口的启动，从而影响了使用效果，所以我们后台进行登陆操作。
             * ********************/
            BackgroundWorker worker = new BackgroundWorker();
            // Runs on a thread-pool thread. Any change to a control has to go through
            // this.Dispatcher.Invoke, which also rethrows exceptions from the invoked code back
            // into this try.
            worker.DoWork += (s, ev) =>
            {
                try
                {
                    var loginResultData = new
                    {
                        account = account,
                        password = password
                    };
                    // Produces a body such as {"account":"a","password":"p"}, using the anonymous
                    // object's property names as the JSON keys.
                    string data = JsonConvert.SerializeObject(loginResultData);
                    // Environmental holds the entered credentials from this point on, even if the
                    // server then rejects them.
                    Environmental.Account = loginResultData.account;
                    Environmental.Password = loginResultData.password;
                    var result = DataRequest.Post<Dictionary<string, object>>("/user/login", data);
                    // Only the exact status string "success" counts as a login; any other status
                    // goes to the failure branch below.
                    if (result.Status == "success")
                    {
                        //设置本地序列化信息里的信息
                        var setting = SerializeUtils.Get<LoginSettingModel>();
                        setting.Account = account;
                        setting.Password = isRememberPassword ? password : string.Empty;
                        setting.IsRememberPassword = isRememberPassword;
                        setting.IsAutoLogin = isAutoLogin;
                        SerializeUtils.Save<LoginSettingModel>();

                        // When Data is null or empty, the profile, permission and role steps are
                        // all skipped, but control still reaches the hide-and-load steps below.
                        var ad = result.Data;
                        if(ad != null)
                        {
                            if (ad.Count > 0)
                            {
                                // The Dictionary indexer throws KeyNotFoundException if the server
                                // leaves out any of these six keys; the catch below then shows the
                                // message and turns the button back on.
                                Environmental.Name = Converter.Convert<string>(ad["name"]);
                                Environmental.OrganizationName = Converter.Convert<string>(ad["organizationName"]);
                                Environmental.OrganizationId = Converter.Convert<string>(ad["organizationId"]);
                                Environmental.Phone = Converter.Convert<string>(ad["phone"]);
                                Environmental.Email = Converter.Convert<string>(ad["email"]);
                                Environmental.Permission = Converter.Convert<string>(ad["permission"]);

                                // An account with no permission codes stops here: the button is
                                // turned back on, the window stays visible and the main window is
                                // never loaded.
                                if(string.IsNullOrEmpty(Environmental.Permission)) {
                                    MessageBox.Show(Utils.Language.Get("Lang.SettingPermissionOrRole"));
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        login.IsEnabled = true;
                                    });
                                    return;
                                }
                                
                                // Doubles each single quote so the name fits inside the quoted
                                // literal below, for example ab'c becomes ab''c.
                                string safeName = (Environmental.Name ?? "").Replace("'", "''");
                                // The (+) outer joins keep users that have no role rows, and
                                // wm_concat joins all of a user's role names into one
                                // comma-separated value per user id.
                                var roleData = DataRequest.QueryDictionary($@"select u.id, wmsys.wm_concat(r.name) role_name
                                                      from t_user u, t_user_role ur, t_role r
                                                     where u.id = ur.user_id(+)
                                                       and ur.role_id = r.id(+)
                                                       and u.name = '{safeName}'
                                                     group by u.id");
                                // The role and the saved data file are written only when the query
                                // returned a result; otherwise Environmental.Role keeps its
                                // previous value.
                                if (roleData != null)
                                {
                                    // Oracle returns the unquoted alias role_name in upper case,
                                    // which is why the key is ROLE_NAME.
                                    Environmental.Role = Converter.Convert<string>(roleData["ROLE_NAME"]);

                                    //获取完参数后保存password和account密码
                                    SaveDataToEUB(Environmental.Account, Environmental.Password,Environmental.OrganizationName);
                                }
                            }
                        }
                        this.Dispatcher.Invoke(() =>
                        {
                            // The window is hidden rather than closed, so it stays alive for
                            // LoadMainWindow to close after the main window is shown.
                            this.Visibility = System.Windows.Visibility.Hidden;
                        });
                        // UpdateCheck runs on this worker thread and blocks until the updater
                        // process exits; the updater can end the whole application before this
                        // returns.
                        var isCheckUpdateSucceed = UpdateCheck();
                        // Both branches load the main window; a failed update check only adds a
                        // message first.
                        if (!isCheckUpdateSucceed)
                        {
                            MessageBox.Show(Utils.Language.TryGet("FailToUpdate"));
                            this.Dispatcher.Invoke(() =>
                            {
                                LoadMainWindow();
                            });
                        }
                        else
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                LoadMainWindow();
                            });
                        }
                    }
                    else
                    {
                        //登录失败时恢复登录按钮，并通过一个提示消息来提醒
                        this.Dispatcher.Invoke(() =>
                        {
                            // Covers any non-success status. The button is turned back on and the
                            // error box is shown on the UI thread.
                            login.IsEnabled = true;
                            MessageBox.Show(
                                Utils.Language.Get("Lang.LoginFaild"),
                                Utils.Language.Get("Lang.LoginFaild.Hint"),
                                MessageBoxButton.OK, MessageBoxImage.Error);
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Catches network, parsing, key-lookup and composition errors alike, turns the
                    // button back on and shows the raw exception message.
                    this.Dispatcher.Invoke(() =>
                    {
                        login.IsEnabled = true;
                        MessageBox.Show(ex.Message);
                    });
                }
            };
            worker.RunWorkerCompleted += (s, ev) =>
            {
                // Runs whether DoWork succeeded, failed or returned early, so the loading state is
                // always cleared.
                this.Dispatcher.Invoke(() =>
                {
                    this.IsLoading = false;
                });
            };

            worker.RunWorkerAsync();
            // Set after RunWorkerAsync. Completion is raised back through the UI thread, which is
            // busy in this method until it returns, so IsLoading cannot be cleared before it is
            // set.
            this.IsLoading = true;
        }

        /// <summary>
        /// Downloads Updater.exe into TemporaryFiles, replaces the copy in the base directory only
        /// when it is missing or its hash differs, then deletes the temporary folder.
        /// </summary>
        private void CheckUpdateExe()
        {
            try
            {
                string updateServer = ConfigurationManager.AppSettings["Update.Server"] + "/Updater.exe";
                string tUpdate = AppDomain.CurrentDomain.BaseDirectory + "TemporaryFiles/Updater.exe";
                string exeUpdate = AppDomain.CurrentDomain.BaseDirectory + "Updater.exe";
                // Creates TemporaryFiles if needed, since DownloadFile does not create missing
                // directories.
                Directory.CreateDirectory(Path.GetDirectoryName(tUpdate));
                WebClient MyWebClient = new WebClient();
                MyWebClient.DownloadFile(updateServer, tUpdate);
                Directory.CreateDirectory(Path.GetDirectoryName(exeUpdate));
                // The || short-circuits, so MD5 is computed on the existing executable only when
                // that file is there.
                if (!File.Exists(exeUpdate) || MD5(exeUpdate) != MD5(tUpdate))
                {
                    File.Copy(tUpdate, exeUpdate, true);
                }
                DirectoryInfo dirInfo = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + "TemporaryFiles");
                // Recursive delete removes the downloaded copy and anything else left in
                // TemporaryFiles; it is not reached if an earlier step throws.
                dirInfo.Delete(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 计算文件的MD5值
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private static string MD5(string fileName)
        {
            try
            {
                FileStream file = new FileInfo(fileName).OpenRead();
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                byte[] retVal = md5.ComputeHash(file);
                file.Close();
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    sb.Append(retVal[i].ToString("x2"));
                }
                return sb.ToString().ToUpper();
            }
            catch (Exception ex)
            {
                // Any read or hash failure is rethrown as a plain Exception with the original
                // message attached.
                throw new Exception("Get md5 fail,error:" + ex.Message);
            }
        }


        /**************************************************
         * 
         * 更新检查
         * 
         * ************************************************/
        private bool UpdateCheck()
        {
            try
            {
                if (DebugHelper.IsDebug)
                {
                    return true;
                }
                if (!Converter.Convert<bool>(ConfigurationManager.AppSettings["Update.Check"]))
                {
                    return true;
                }
                string lPath = AppDomain.CurrentDomain.BaseDirectory;
                string url = ConfigurationManager.AppSettings["Update.Server"];
                // Each value is Base64-encoded before being joined with spaces; Base64 output has
                // no spaces, so every value arrives as one argument, for example "ab" is sent as
                // "YWI=".
                string parms = string.Format("{0} {1} {2}", ToBase64String(url), ToBase64String(lPath), ToBase64String(lPath + "TMS.exe"));
                ProcessStartInfo processStartInfo = new ProcessStartInfo()
                {
                    FileName = lPath + "Updater.exe",
                    Arguments = parms,
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                };
                using (var process = Process.Start(processStartInfo))
                {
                    process.OutputDataReceived += (s1, e1) =>
                    {
                        // A line reading exactly "Update" means the updater is about to replace
                        // files, so this process exits at once with code 0.
                        if (e1 != null && e1.Data != null && e1.Data.Equals("Update"))
                        {
                            Environment.Exit(0);
                        }
                    };
                    // Asynchronous reading starts only after the handler is attached. WaitForExit
                    // then blocks the worker until the updater finishes, so the main window waits
                    // for it.
                    process.BeginOutputReadLine();
                    process.WaitForExit();

                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("haha ");
                MessageBox.Show(ex.Message);
                // A false result makes Login show the update-failure message, then load the main
                // window anyway.
                return false;
            }
        }

        // 保存密码和账户到EUB情况
        private static void SaveDataToEUB(string account, string password, string organizationName)
        {
            var scanWeightSetting = SerializeUtils.Get<ScanWeightSettingModel>();   //读取配置文件

            Hashtable params1 = new Hashtable();
            params1.Add("account", account);
            params1.Add("password", password);
            params1.Add("organizationName", organizationName);
            params1.Add("ScanWeightSetting", scanWeightSetting.Name);

            // FileMode.Create replaces any existing file. The relative path resolves against the
            // current working directory, not the base directory used elsewhere.
            FileStream fileStream = new FileStream("DataFile.dat", FileMode.Create);
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            try
            {
                binaryFormatter.Serialize(fileStream, params1);
            }
            catch (SerializationException exception)
            {
                Console.WriteLine("Failed to serialize. Reason: " + exception.Message);
                // The failure is logged to the console and rethrown, so it reaches Login's catch
                // and is shown to the user.
                throw;
            }

            finally
            {
                // The finally closes the stream whether or not serialization succeeded.
                fileStream.Close();
            }
        }

        string ToBase64String(string value)
        {
            // Null and empty both give an empty string; any other text is UTF-8 encoded and then
            // Base64-encoded.
            if (value == null || value == "")
            {
                return "";
            }
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        private void LoadMainWindow()
        {
            // Compose must run first, because wd and the initializers are only filled by
            // composition.
            Compose();
            // Every later step needs the imported window; without an export, no menus are built
            // and nothing is shown.
            if (this.wd != null)
            {
                // 设置APP的名称和登录用户名
                if (Core.Proxy.Language.Get("server.url") == "http://203.0.113.10:8086")
                {
                    // The title resource depends on whether the server.url resource equals one
                    // fixed address.
                    this.wd.AppName = Core.Proxy.Language.Get("Lang.SystemTest");
                }
                else
                {
                    this.wd.AppName = Core.Proxy.Language.Get("Lang.System");
                }
                // Uses the account typed at login, which Login stored in Environmental before
                // sending the request.
                this.wd.LoginUserName = Environmental.Account;

                // All seven groups are created with empty item collections and added to the menu
                // whatever the permissions, so a group can end up with no items.
                ObservableCollection<MenuUL> MenuLIs = new ObservableCollection<MenuUL>();
                MenuUL ump1 = new MenuUL { Name = "操作管理", Icon = "/Primary;component/Resources/Images/Icon2/caozuo.png" };
                ump1.LI = new ObservableCollection<MenuLI>();
                MenuUL ump2 = new MenuUL { Name = "线路渠道管理", Icon = "/Primary;component/Resources/Images/Icon2/xianlu.png" };
                ump2.LI = new ObservableCollection<MenuLI>();
                MenuUL ump3 = new MenuUL { Name = "客户服务", Icon = "/Primary;component/Resources/Images/Icon2/kefu.png" };
                ump3.LI = new ObservableCollection<MenuLI>();
                MenuUL ump4 = new MenuUL { Name = "客户管理", Icon = "/Primary;component/Resources/Images/Icon2/kehu.png" };
                ump4.LI = new ObservableCollection<MenuLI>();
                MenuUL ump5 = new MenuUL { Name = "财务管理", Icon = "/Primary;component/Resources/Images/Icon2/caiwu.png" };
                ump5.LI = new ObservableCollection<MenuLI>();
                MenuUL ump6 = new MenuUL { Name = "统计报表", Icon = "/Primary;component/Resources/Images/Icon2/baobiao.png" };
                ump6.LI = new ObservableCollection<MenuLI>();
                MenuUL ump7 = new MenuUL { Name = "系统管理", Icon = "/Primary;component/Resources/Images/Icon2/xitong.png" };
                ump7.LI = new ObservableCollection<MenuLI>();
                // Environmental.Permission must be non-null here. A value like "W_User,R_User"
                // splits into two codes, and each code is tested against every condition below on
                // its own, so items appear in the order of the codes.
                foreach (string roleinfo in Environmental.Permission.Split(','))
                {
                    // A single W_PreInbound code adds two pages, this one and the one on the next
                    // line.
                    if (roleinfo.ToString() == "W_PreInbound") { ump1.LI.Add(new MenuLI { Name = "入库扫描", Url = "pack://application:,,,/Primary;component/Views/OM/OrderInboundScanPage.xaml" }); }  //扫描
                    if (roleinfo.ToString() == "W_PreInbound") { ump1.LI.Add(new MenuLI { Name = "复重扫描", Url = "pack://application:,,,/Primary;component/Views/OM/OrderReWeighingPage.xaml" }); }    //复重扫描
                    // This entry is added with an empty Url.
                    if (roleinfo.ToString() == "W_ComeOut") { ump1.LI.Add(new MenuLI { Name = "快录出库", Url = "" }); } 
                    if (roleinfo.ToString() == "W_Inbound") { ump1.LI.Add(new MenuLI { Name = "一票多件", Url = "pack://application:,,,/Primary;component/Views/OM/OrderInputPage.xaml" }); }  //一票多件           
                    if (roleinfo.ToString() == "W_Outbound")
                    {
                        // W_Outbound adds both checkout pages. R_MainWaybill adds the second one
                        // again, so holding both codes gives two identical entries.
                        ump1.LI.Add(new MenuLI { Name = "出货扫描", Url = "pack://application:,,,/Primary;component/Views/OM/OrderCheckOutPage.xaml" });
                        ump1.LI.Add(new MenuLI { Name = "出货总单", Url = "pack://application:,,,/Primary;component/Views/OM/OrderCheckOutListPage.xaml" });
                    }
                    if (roleinfo.ToString() == "R_MainWaybill") { ump1.LI.Add(new MenuLI { Name = "出货总单", Url = "pack://application:,,,/Primary;component/Views/OM/OrderCheckOutListPage.xaml" }); }
                    if (roleinfo.ToString() == "W_SiteSend" || roleinfo.ToString() == "W_SiteReceive" || roleinfo.ToString() == "R_SiteForwarding") { ump1.LI.Add(new MenuLI { Name = "站点转发", Url = "pack://application:,,,/Primary;component/Views/OM/SiteForwardingPage.xaml" }); }
                    if (roleinfo.ToString() == "W_SecurityCheck" || roleinfo.ToString() == "R_SecurityCheck") { ump1.LI.Add(new MenuLI { Name = "安检管理", Url = "pack://application:,,,/Primary;component/Views/OM/SecurityCheckPage.xaml" }); }
                    if (roleinfo.ToString() == "W_OperationRecord" || roleinfo.ToString() == "R_OperationRecord") { ump1.LI.Add(new MenuLI { Name = "操作记录", Url = "pack://application:,,,/Primary;component/Views/OM/OperationRecordPage.xaml" }); }
                    if (roleinfo.ToString() == "W_ExpressModel" || roleinfo.ToString() == "R_ExpressModel") { ump2.LI.Add(new MenuLI { Name = "线路渠道设置", Url = "pack://application:,,,/Primary;component/Views/LC/ExpressModelListPage.xaml" }); }
                    if (roleinfo.ToString() == "W_Des" || roleinfo.ToString() == "R_Des") { ump2.LI.Add(new MenuLI { Name = "目的地管理", Url = "pack://application:,,,/Primary;component/Views/LC/DestinationManagementPage.xaml" }); }
                    if (roleinfo.ToString() == "W_Price" || roleinfo.ToString() == "R_Price") { ump2.LI.Add(new MenuLI { Name = "报价表管理", Url = "pack://application:,,,/Primary;component/Views/LC/PriceListManagementPage.xaml" }); }
                    if (roleinfo.ToString() == "W_SupplierCost" || roleinfo.ToString() == "R_SupplierCost") { ump2.LI.Add(new MenuLI { Name = "成本价格管理", Url = "pack://application:,,,/Primary;component/Views/LC/SupplierCostManagementPage.xaml" }); }
                   

                    // The sorting-rule codes add items to two groups, one page in ump3 and one in
                    // ump2.
                    if (roleinfo.ToString() == "W_SortingRule" || roleinfo.ToString() == "R_SortingRule") 
                    { ump3.LI.Add(new MenuLI { Name = "分拣", Url = "pack://application:,,,/Primary;component/Views/OM/ManualSortingPage.xaml" });
                        ump2.LI.Add(new MenuLI { Name = "智能分拣", Url = "pack://application:,,,/Primary;component/Views/LC/IntelligentSortingPage.xaml" });
                    }

                    if (roleinfo.ToString() == "W_ServiceProvider" || roleinfo.ToString() == "R_ServiceProvider") { ump2.LI.Add(new MenuLI { Name = "服务商管理", Url = "pack://application:,,,/Primary;component/Views/LC/ServiceProviderManagementPage.xaml" }); }
                    if (roleinfo.ToString() == "W_ServiceType" || roleinfo.ToString() == "R_ServiceType") { ump2.LI.Add(new MenuLI { Name = "服务方式管理", Url = "pack://application:,,,/Primary;component/Views/LC/ServiceTypeManagementPage.xaml" }); }
                    if (roleinfo.ToString() == "W_WaybillNum" || roleinfo.ToString() == "R_WaybillNum") { ump2.LI.Add(new MenuLI { Name = "运单号管理", Url = "pack://application:,,,/Primary;component/Views/LC/WaybillNumberManagementPage.xaml" }); }
                    if (roleinfo.ToString() == "W_OrderPre" || roleinfo.ToString() == "R_OrderPre") { ump3.LI.Add(new MenuLI { Name = "预录单管理", Url = "pack://application:,,,/Primary;component/Views/CS/PreRecordManagementPage.xaml" }); }
                    if (roleinfo.ToString() == "W_Order" || roleinfo.ToString() == "R_Order") { ump3.LI.Add(new MenuLI { Name = "订单管理", Url = "pack://application:,,,/Primary;component/Views/CS/OrderManagementPage.xaml" }); }
                    if (roleinfo.ToString() == "W_OrderForwarding" || roleinfo.ToString() == "R_OrderForwarding") { ump3.LI.Add(new MenuLI { Name = "订单转发", Url = "pack://application:,,,/Primary;component/Views/CS/OrderTransferPage.xaml" }); }
                    if (roleinfo.ToString() == "W_OrderTracking" || roleinfo.ToString() == "R_OrderTracking") { ump3.LI.Add(new MenuLI { Name = "订单轨迹管理", Url = "pack://application:,,,/Primary;component/Views/CS/OrderTrackManagementPage.xaml" }); }
                    // These tracking pages load from the LineSetting assembly; most other pages
                    // load from Primary.
                    if (roleinfo.ToString() == "W_TrackingConfig" || roleinfo.ToString() == "R_TrackingConfig") { ump3.LI.Add(new MenuLI { Name = "轨迹设置", Url = "pack://application:,,,/LineSetting;component/Views/CS/TrackSettingPage.xaml" }); }
                    if (roleinfo.ToString() == "W_TrackingMap" || roleinfo.ToString() == "R_TrackingMap") { ump3.LI.Add(new MenuLI { Name = "轨迹映射", Url = "pack://application:,,,/LineSetting;component/Views/CS/TrackMappingPage.xaml" }); }
                    // The order-intercept codes add two pages to ump3, one from the OM views
                    // folder and one from CS.
                    if (roleinfo.ToString() == "W_OrderIntercept" || roleinfo.ToString() == "R_OrderIntercept") { ump3.LI.Add(new MenuLI { Name = "问题件管理", Url = "pack://application:,,,/Primary;component/Views/OM/ProblemPieceManagePage.xaml" });
                    ump3.LI.Add(new MenuLI { Name = "截单管理", Url = "pack://application:,,,/Primary;component/Views/CS/OrderCancelManagePage.xaml" }); }

                    if (roleinfo.ToString() == "W_OrderPickup" || roleinfo.ToString() == "R_OrderPickup") { ump3.LI.Add(new MenuLI { Name = "提货服务", Url = "pack://application:,,,/Primary;component/Views/CS/PickupPage.xaml" }); }
                    if (roleinfo.ToString() == "W_ReturnResend" || roleinfo.ToString() == "R_ReturnResend") { ump3.LI.Add(new MenuLI { Name = "退件重发", Url = "pack://application:,,,/Primary;component/Views/CS/ReturnResendPage.xaml" }); }
                    if (roleinfo.ToString() == "W_ClientAuditing" || roleinfo.ToString() == "R_ClientAuditing") { ump4.LI.Add(new MenuLI { Name = "客户注册审核", Url = "pack://application:,,,/Primary;component/Views/CM/CustomerRegistrationReviewPage.xaml" }); }
                    // R_Client matches this condition and the next two, so that one code adds
                    // three customer pages. ClientCredit is compared exactly as written, without a
                    // prefix.
                    if (roleinfo.ToString() == "W_ClientBalance" || roleinfo.ToString() == "ClientCredit" || roleinfo.ToString() == "R_Client") { ump4.LI.Add(new MenuLI { Name = "客户费用管理", Url = "pack://application:,,,/Primary;component/Views/CM/CustomerBalanceInquiryPage.xaml" }); }
                    if (roleinfo.ToString() == "W_ClientDiscount" || roleinfo.ToString() == "R_Client") { ump4.LI.Add(new MenuLI { Name = "客户折扣管理", Url = "pack://application:,,,/Primary;component/Views/CM/CustomerDiscountManagementPage.xaml" }); }
                    if (roleinfo.ToString() == "W_ClientManage" || roleinfo.ToString() == "R_Client") { ump4.LI.Add(new MenuLI { Name = "客户资料管理", Url = "pack://application:,,,/Primary;component/Views/CM/CustomerDataManagementListPage.xaml" }); }
                    if (roleinfo.ToString() == "W_ClientPrice" || roleinfo.ToString() == "R_ClientPrice") { ump4.LI.Add(new MenuLI { Name = "客户特殊报价", Url = "pack://application:,,,/Primary;component/Views/CM/CustomerPricePage.xaml" }); }
                    if (roleinfo.ToString() == "W_ClientInformationSubscription") { ump4.LI.Add(new MenuLI { Name = "客户信息订阅", Url = "pack://application:,,,/Primary;component/Views/CM/CustomerInformationSubscribePage.xaml" }); }
                    if (roleinfo.ToString() == "W_CheckPrices" || roleinfo.ToString() == "R_CheckPrices") { ump5.LI.Add(new MenuLI { Name = "查价", Url = "pack://application:,,,/Primary;component/Views/LC/CheckPricePage.xaml" }); }
                    if (roleinfo.ToString() == "W_ClientBill" || roleinfo.ToString() == "R_ClientBill") { ump5.LI.Add(new MenuLI { Name = "生成账单", Url = "pack://application:,,,/Primary;component/Views/FM/BillGeneratePage.xaml" }); }
                    // R_ClientBill matches both this condition and the previous one, so it adds
                    // both billing pages.
                    if (roleinfo.ToString() == "W_BillManage" || roleinfo.ToString() == "R_ClientBill") { ump5.LI.Add(new MenuLI { Name = "账单管理", Url = "pack://application:,,,/Primary;component/Views/FM/BillInquiryPage.xaml" }); }
                    if (roleinfo.ToString() == "W_Withhold" || roleinfo.ToString() == "R_Withhold") { ump5.LI.Add(new MenuLI { Name = "代扣", Url = "pack://application:,,,/Primary;component/Views/FM/ChargebackPage.xaml" }); }
                    // Either compensation code adds two pages to ump5.
                    if (roleinfo.ToString() == "W_Compensation" || roleinfo.ToString() == "R_Compensation") { ump5.LI.Add(new MenuLI { Name = "赔款", Url = "pack://application:,,,/Primary;component/Views/FM/IndemnityPage.xaml" }); 
                        ump5.LI.Add(new MenuLI { Name = "补款", Url = "pack://application:,,,/Primary;component/Views/OM/ReplenishmentPage.xaml" }); 
                    }
                    if (roleinfo.ToString() == "W_Cost" || roleinfo.ToString() == "R_Cost") { ump5.LI.Add(new MenuLI { Name = "成本查询", Url = "pack://application:,,,/Primary;component/Views/FM/CostInquiryPage.xaml" }); }
                    if (roleinfo.ToString() == "W_EstimatedCost") { ump5.LI.Add(new MenuLI { Name = "预估成本", Url = "pack://application:,,,/Primary;component/Views/FM/EstimatedCostPage.xaml" }); }
                    if (roleinfo.ToString() == "W_ServiceProviderBill" || roleinfo.ToString() == "R_ServiceProviderBill") { ump5.LI.Add(new MenuLI { Name = "服务商账单", Url = "pack://application:,,,/Primary;component/Views/ServiceProvider/ServiceProviderBillPage.xaml" }); }
                    // Either service-provider payment code adds both the payment page and the
                    // refund page.
                    if (roleinfo.ToString() == "W_ServiceProviderPayment" || roleinfo.ToString() == "R_ServiceProviderPayment")
                    {
                        ump5.LI.Add(new MenuLI { Name = "服务商付款", Url = "pack://application:,,,/Primary;component/Views/FM/ServiceProviderPaymentPage.xaml" });
                        ump5.LI.Add(new MenuLI { Name = "服务商退款", Url = "pack://application:,,,/Primary;component/Views/FM/ServiceProviderRefundPage.xaml" });
                    }

                    // The report pages come from the RPT assembly and are reachable only through
                    // W_ codes.
                    if (roleinfo.ToString() == "W_ReportContent") { ump6.LI.Add(new MenuLI { Name = "报表内容", Url = "pack://application:,,,/RPT;component/Views/ReportRunPage.xaml" }); }
                    if (roleinfo.ToString() == "W_ReportSettings") { ump6.LI.Add(new MenuLI { Name = "报表设置", Url = "pack://application:,,,/RPT;component/Views/ReportManagementPage.xaml" }); }
                    if (roleinfo.ToString() == "W_ReportDictionarySetting") { ump6.LI.Add(new MenuLI { Name = "字典设置", Url = "pack://application:,,,/RPT;component/Views/ReportDictionaryPage.xaml" }); }
                    // The system pages from here on load from the SYS assembly, except the role
                    // page, which loads from Primary.
                    if (roleinfo.ToString() == "W_Organization") { ump7.LI.Add(new MenuLI { Name = "组织机构", Url = "pack://application:,,,/SYS;component/Views/OrganizationListPage.xaml" }); }
                    if (roleinfo.ToString() == "W_User") { ump7.LI.Add(new MenuLI { Name = "用户管理", Url = "pack://application:,,,/SYS;component/Views/UserManagementListPage.xaml" }); }
                    // Opens the same page as W_User, so holding both codes lists it twice.
                    if (roleinfo.ToString() == "R_User") { ump7.LI.Add(new MenuLI { Name = "用户管理", Url = "pack://application:,,,/SYS;component/Views/UserManagementListPage.xaml" }); }
                    if (roleinfo.ToString() == "W_LabelConfig") { ump7.LI.Add(new MenuLI { Name = "标签管理", Url = "pack://application:,,,/SYS;component/Views/LabelManagementPage.xaml" }); }
                    // R_LabelConfig opens the tools page, while W_LabelConfig above opens the
                    // label page.
                    if (roleinfo.ToString() == "W_SystemTool" || roleinfo.ToString() == "R_LabelConfig") { ump7.LI.Add(new MenuLI { Name = "系统工具", Url = "pack://application:,,,/SYS;component/Views/CF/ToolsPage.xaml" }); }
                    if (roleinfo.ToString() == "W_Role") { ump7.LI.Add(new MenuLI { Name = "角色权限", Url = "pack://application:,,,/Primary;component/Views/CF/RolePermissionsListPage.xaml" }); }
                    // Any one of these six codes adds one settings entry, so each matching code
                    // adds another copy of the same entry.
                    if (roleinfo.ToString() == "W_AutoTrackingConfig" || roleinfo.ToString() == "W_TrackingStatusConfig" || roleinfo.ToString() == "W_ExchangeRate"
                        || roleinfo.ToString() == "R_AutoTrackingConfig" || roleinfo.ToString() == "R_TrackingStatusConfig" || roleinfo.ToString() == "R_ExchangeRate") { ump7.LI.Add(new MenuLI { Name = "系统设置", Url = "pack://application:,,,/Primary;component/Views/CF/SystemSettingPage.xaml" }); }
                }
                // Groups are added in this fixed order, whatever order the permission codes came
                // in.
                MenuLIs.Add(ump1);
                MenuLIs.Add(ump2);
                MenuLIs.Add(ump3);
                MenuLIs.Add(ump4);
                MenuLIs.Add(ump5);
                MenuLIs.Add(ump6);
                MenuLIs.Add(ump7);
                // Menus and names are set before Show, and this window closes only after the main
                // window is shown.
                this.wd.Menus = MenuLIs;
                ((Window)this.wd).Show();
                this.Close();
            }
        }
    }
}
