/*
 * Runs the sign-in window and, after a successful sign-in, builds and opens the main application
 * window. At construction it refreshes the local updater program and restores saved sign-in
 * settings. A sign-in posts the credentials on a background worker and then copies the returned
 * profile into the shared Core.Proxy.Environmental state. It also reads the role names with a
 * query, runs the updater and saves the settings. Once the updater returns, LoadMainWindow runs on
 * the UI thread: it composes the main window through MEF, fills its menu groups from the user's
 * permissions, shows it and closes this window. The three dependency properties carry the window's
 * remember, auto-login and busy flags for data binding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Main
{
    /// <summary>
    ///Login.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// 窗体
        /// </summary>
        [Import("AppWindow")]
        private Core.AppWindow wd { get; set; } //MainWindow

        /// <summary>
        /// Order matters here: the controls exist only after InitializeComponent, and the updater
        /// refresh finishes, synchronously, before the saved settings are loaded into the form.
        /// </summary>
        public LoginWindow()
        {
            this.InitializeComponent();

            this.CheckUpdateExe();

            // The saved model supplies the account, the two flags and, only when remembering is
            // on, the stored password.
            Core.LoginSettingModel model = Core.Proxy.SerializeUtils.Get<Core.LoginSettingModel>();

            txtAccount.Text = model.Account;
            this.IsRememberPassword = model.IsRememberPassword;
            this.IsAutoLogin = model.IsAutoLogin;

            if (this.IsRememberPassword)
            {
                // When remembering is off, the password box stays empty even if the model still
                // holds a value.
                txtPassword.Password = model.Password;
            }

            // Makes the window its own binding source, so bindings resolve against
            // IsRememberPassword, IsAutoLogin and IsLoading.
            this.DataContext = this;
        }

        /// <summary>
        /// Fills the [Import("AppWindow")] property wd by building a catalog from this assembly
        /// plus every *.dll in the application's base directory and composing this instance against
        /// it.
        /// </summary>
        private void Compose()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory;
            var catalog = new AggregateCatalog(new ComposablePartCatalog[]{
                new AssemblyCatalog(Assembly.GetExecutingAssembly()),
                new DirectoryCatalog(path, "*.dll")
            });
            CompositionContainer container = new CompositionContainer(catalog);
            // ComposeParts satisfies the imports on this object; LoadMainWindow calls it just
            // before reading wd.
            container.ComposeParts(this);
        }

        /// <summary>
        /// With auto-login saved, signing in starts as soon as the window loads, using the account
        /// and password restored in the constructor; Login ignores both of its arguments, so null
        /// is passed.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.IsAutoLogin)
            {
                this.Login(null, null);
            }
        }

        #region dp:IsRememberPassword IsAutoLogin IsLoading

        //记住密码
        public bool IsRememberPassword
        {
            // Backs the remember-password flag, default false; Login copies it into the saved
            // settings and decides from it whether the password is stored or blanked.
            get { return (bool)GetValue(IsRememberPasswordProperty); }
            set { SetValue(IsRememberPasswordProperty, value); }
        }

        //IsRememberPassword
        public static readonly DependencyProperty IsRememberPasswordProperty =
            DependencyProperty.Register("IsRememberPassword", typeof(bool), typeof(LoginWindow),
                new PropertyMetadata(false));

        //自动登陆
        public bool IsAutoLogin
        {
            // Backs the auto-login flag, default false; Window_Loaded reads it to start signing in
            // without a click.
            get { return (bool)GetValue(IsAutoLoginProperty); }
            set { SetValue(IsAutoLoginProperty, value); }
        }

        //IsAutoLogin
        public static readonly DependencyProperty IsAutoLoginProperty =
            DependencyProperty.Register("IsAutoLogin", typeof(bool), typeof(LoginWindow),
                new PropertyMetadata(false));

        //IsLoading
        public bool IsLoading
        {
            // True while a sign-in worker runs; Login sets it after starting the worker, and the
            // worker's completion handler clears it.
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }

        //IsLoading
        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register("IsLoading", typeof(bool), typeof(LoginWindow),
                new PropertyMetadata(false));

        #endregion

        /// <summary>
        /// Holds the pair that Json.NET turns into the request body; the get-only properties are
        /// serialized under their declared lowercase names, giving {"account":...,"password":...}.
        /// </summary>
        class LoginRequest<T1, T2>
        {
            public T1 account { get; }
            public T2 password { get; }
            /// <summary>
            /// 构造方法
            /// </summary>
            /// <param name="account">账号</param>
            /// <param name="password">密码</param>
            public LoginRequest(T1 account, T2 password)
            {
                this.account = account;
                this.password = password;
            }
        }

        /// <summary>
        /// Handles the sign-in button and auto-login. It checks reachability of the base URL,
        /// validates input on the UI thread, and then does the network and database work in a
        /// BackgroundWorker. Every UI change from that worker is sent back through the Dispatcher.
        /// </summary>
        private void Login(object sender, RoutedEventArgs e)
        {
            // When the server is unreachable the method returns before disabling the button, so
            // nothing needs to be restored.
            if (!Utils.NetWorkUtils.IsConnected(Core.Proxy.Constant.BaseUrl))
            {
                MessageBox.Show(Utils.Language.TryGet("Lang.UnAccessable"));
                return;
            }
            else
            {
                // The button is disabled to block a second sign-in; each exit path below that does
                // not open the main window re-enables it.
                login.IsEnabled = false;
                var account = txtAccount.Text;
                var password = txtPassword.Password;

                // Whitespace-only input counts as empty, so "   " for the account shows the
                // required-field alert and re-enables the button.
                if (string.IsNullOrWhiteSpace(account))
                {
                    login.IsEnabled = true;
                    MessageBox.Show(Utils.Language.Get("Lang.Alert.Required", "Lang.Account"), Utils.Language.Get("Lang.Title.Alert"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                if (string.IsNullOrWhiteSpace(password))
                {
                    login.IsEnabled = true;
                    MessageBox.Show(Utils.Language.Get("Lang.Alert.Required", "Lang.PassWord"), Utils.Language.Get("Lang.Title.Alert"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                // Dependency properties can only be read on the UI thread, so both flags, like the
                // account and password above, are captured here for the worker lambda to use.
                var isRememberPassword = this.IsRememberPassword;
                var isAutoLogin = this.IsAutoLogin;
                var worker = new BackgroundWorker();
                worker.DoWork += (s, ev) =>
                {
                    try
                    {
                        // The request is built inside the worker from the captured strings, so
                        // later edits to the form do not change it.
                        var obj = new LoginRequest<string, string>(account, password);
                        var json = Newtonsoft.Json.JsonConvert.SerializeObject(obj);

                        Core.Proxy.Environmental.Account = obj.account;   //临时添加 系统全局使用
                        Core.Proxy.Environmental.Password = obj.password;

                        // The body is posted to /user/login; the returned Status string decides
                        // the branch, and only the exact value "success" counts as signed in.
                        var result = Core.Proxy.DataRequest.Post<Dictionary<string, object>>("/user/login", json, 5 * 60 * 1000, true);
                        if (result.Status == "success")
                        {
                            // The settings are changed on the object Get returns and then written
                            // with Save; the password is saved only when remembering is on,
                            // otherwise it is stored as an empty string.
                            var setting = Core.Proxy.SerializeUtils.Get<Core.LoginSettingModel>();
                            setting.Account = account;
                            setting.Password = isRememberPassword ? password : string.Empty;
                            setting.IsRememberPassword = isRememberPassword;
                            setting.IsAutoLogin = isAutoLogin;
                            Core.Proxy.SerializeUtils.Save<Core.LoginSettingModel>();

                            // A null or empty Data map skips the profile and role lookup, but the
                            // flow still continues to hiding the window and running the updater.
                            var map = result.Data;
                            if (map != null)
                            {
                                if (map.Count > 0)
                                {
                                    // The Dictionary indexer throws KeyNotFoundException when a
                                    // key such as "name" is missing; the outer catch then
                                    // re-enables the button and shows the message.
                                    Core.Proxy.Environmental.Name = Core.Proxy.Converter.Convert<String>(map["name"]);
                                    Core.Proxy.Environmental.OrganizationName = Core.Proxy.Converter.Convert<String>(map["organizationName"]);
                                    Core.Proxy.Environmental.OrganizationId = Core.Proxy.Converter.Convert<String>(map["organizationId"]);
                                    Core.Proxy.Environmental.Phone = Core.Proxy.Converter.Convert<String>(map["phone"]);
                                    Core.Proxy.Environmental.Email = Core.Proxy.Converter.Convert<String>(map["email"]);
                                    Core.Proxy.Environmental.Permission = Core.Proxy.Converter.Convert<String>(map["permission"]);

                                    // A user with no permission string cannot build any menu, so
                                    // the flow stops here with the button re-enabled and the
                                    // window still visible; IsLoading is cleared by the completion
                                    // handler.
                                    if (String.IsNullOrEmpty(Core.Proxy.Environmental.Permission))
                                    {

                                        MessageBox.Show(Utils.Language.Get("Lang.SettingPermissionOrRole"));
                                        this.Dispatcher.Invoke(() =>
                                        {
                                            login.IsEnabled = true;
                                        });
                                        return;
                                    }

                                    // Builds an Oracle query that outer-joins the user to roles
                                    // and joins the role names with wm_concat. The name is
                                    // inserted as a literal with single quotes doubled, so a'b
                                    // becomes a''b. A null name becomes the empty string.
                                    var sql = String.Format(@"select u.id, wmsys.wm_concat(r.name) role_name
                                                      from t_user u, t_user_role ur, t_role r
                                                     where u.id = ur.user_id(+)
                                                       and ur.role_id = r.id(+)
                                                       and u.name = '{0}'
                                                     group by u.id", (Core.Proxy.Environmental.Name ?? string.Empty).Replace("'", "''"));
                                    var data = Core.Proxy.DataRequest.QueryDictionary(sql, true);
                                    if (data != null)
                                    {
                                        // Oracle returns the unquoted alias role_name in upper
                                        // case, which is why the key is "ROLE_NAME"; when no row
                                        // comes back, Role keeps its current value.
                                        Core.Proxy.Environmental.Role = Core.Proxy.Converter.Convert<String>(data["ROLE_NAME"]);
                                    }
                                }
                            }

                            // The window is hidden, not closed, while the updater runs;
                            // LoadMainWindow closes it later.
                            this.Dispatcher.Invoke(() =>
                            {
                                this.Visibility = Visibility.Hidden;
                            });

                            // UpdateCheck blocks until the updater process exits, which is
                            // acceptable here because this runs on the worker thread. If the
                            // updater reports an update, the whole process ends inside that call.
                            if (!this.UpdateCheck())
                            {

                                // On failure the user is told, but the main window still opens, so
                                // a broken updater does not prevent use of the application.
                                MessageBox.Show(Utils.Language.TryGet("FailToUpdate"));

                                this.Dispatcher.Invoke(() =>
                                {
                                    this.LoadMainWindow();
                                });
                                return;
                            }

                            this.Dispatcher.Invoke(() =>
                            {
                                this.LoadMainWindow();
                            });
                        }
                        else
                        {
                            // Any status other than "success" re-enables the button and shows the
                            // failure alert on the UI thread.
                            this.Dispatcher.Invoke(() =>
                            {
                                login.IsEnabled = true;
                                MessageBox.Show(Utils.Language.Get("Lang.LoginFaild"), Utils.Language.Get("Lang.LoginFaild.Hint"), MessageBoxButton.OK, MessageBoxImage.Hand);
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from the request, the key lookups, the query or the settings
                        // save all end here, so DoWork itself never throws and the completion
                        // handler always runs.
                        this.Dispatcher.Invoke(() =>
                        {
                            login.IsEnabled = true;
                            MessageBox.Show(ex.Message);
                        });
                    }
                };
                // Clears the busy flag after every outcome, including the early return for a
                // missing permission.
                worker.RunWorkerCompleted += (s, ev) =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.IsLoading = false;
                    });
                };
                worker.RunWorkerAsync();

                // The completion event is posted to the UI thread that is running this method, so
                // it cannot run before this line; true is always set before the handler resets it
                // to false.
                this.IsLoading = true;
            }
        }

        /// <summary>
        /// 如果更新文件不存在则更新
        /// </summary>
        private void CheckUpdateExe()
        {
            try
            {
                // The server URL is the Update.Server app setting with "/Updater.exe" appended, so
                // a setting with a trailing slash yields a double slash in the path.
                var serverUrl = $"{ConfigurationManager.AppSettings["Update.Server"]}/Updater.exe";

                var tempSource =
                    AppDomain.CurrentDomain.BaseDirectory + "TemporaryFiles/Updater.exe";
                var target = AppDomain.CurrentDomain.BaseDirectory + "Updater.exe";
                // DownloadFile writes to the given path but does not create folders, so the
                // TemporaryFiles folder is created first; CreateDirectory does nothing when it
                // already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(tempSource));
                WebClient myWebClient = new WebClient();
                myWebClient.DownloadFile(serverUrl, tempSource);//待更新文件地址，下载后保存位置/文件名

                Directory.CreateDirectory(Path.GetDirectoryName(target));
                // The File.Exists test short-circuits, so MD5 is never asked to hash a target that
                // does not exist, since opening it would throw.
                if (!File.Exists(target) || MD5(target) != MD5(tempSource))
                {
                    // Overwrite is true, so an older Updater.exe is replaced in place.
                    File.Copy(tempSource, target, true);
                }

                var a =
                    new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + "TemporaryFiles");
                // Deleting recursively removes the downloaded file along with the folder. Each
                // start therefore downloads afresh.
                a.Delete(true);
            }
            catch (Exception e)
            {
                // Any download, copy or delete failure is only shown to the user; the constructor
                // then continues and loads the saved settings.
                MessageBox.Show(e.Message);
            }
        }


        /// <summary>
        /// count the MD5 of a given file
        /// </summary>
        /// <param name="fileName">the full path of a given file</param>
        /// <returns>return the md5 of a given file</returns>
        private static string MD5(string fileName)
        {
            try
            {
                FileStream file = new FileInfo(fileName).OpenRead();
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

                byte[] md5Info = md5.ComputeHash(file);
                file.Close();

                StringBuilder sb = new StringBuilder();
                foreach (var t in md5Info)
                {
                    sb.Append(t.ToString("x2"));
                }

                // Both sides of the comparison in CheckUpdateExe come from this method, so the
                // upper-case form only needs to be consistent, not matched to any outside format.
                return sb.ToString().ToUpper();
            }
            catch (Exception ex)
            {
                // Wrapping the error keeps the original message in the text but discards the
                // original exception type.
                throw new Exception("Get md5 fail,error:" + ex.Message);
            }
        }

        /// <summary>
        /// Runs the external updater and waits for it. The result is true when checking is skipped
        /// or the updater exits normally, and false when anything throws. If the updater prints the
        /// line "Update", the application terminates instead of returning.
        /// </summary>
        private bool UpdateCheck()
        {
            try
            {
                // In a debug build, or when the Update.Check setting converts to false, no process
                // is started and true is returned.
                if (Utils.DebugHelper.IsDebug) return true;
                bool isUpdate = Core.Proxy.Converter.Convert<bool>(ConfigurationManager.AppSettings["Update.Check"]);
                if (!isUpdate) return true;
                string destDirectory = AppDomain.CurrentDomain.BaseDirectory;
                string updateServerUrl = ConfigurationManager.AppSettings["Update.Server"];
                // The updater gets three arguments, each Base64-encoded: the server URL, the
                // application folder and the path of WLMS.exe inside that folder. The encoding
                // turns spaces in paths into characters that do not split the argument list.
                string mainApplicationPath = $"{destDirectory}WLMS.exe";

                string arguments = string.Format("{0} {1} {2}", this.ToBase64String(updateServerUrl),
                    this.ToBase64String(destDirectory), this.ToBase64String(mainApplicationPath));

                ProcessStartInfo info = new ProcessStartInfo();


                info.FileName = $"{destDirectory}Updater.exe";
                info.Arguments = arguments;
                // Redirecting standard output requires UseShellExecute to be false.
                info.UseShellExecute = false;
                info.RedirectStandardOutput = true;

                using (Process process = Process.Start(info))
                {
                    // Each output line arrives on a thread-pool thread; an exact "Update" line
                    // calls Environment.Exit(0), which ends this process while the updater
                    // continues on its own.
                    process.OutputDataReceived += (s1, e1) =>
                    {
                        if (e1 != null && e1.Data != null && e1.Data.Equals("Update"))
                        {
                            Environment.Exit(0);
                        }
                    };
                    // Asynchronous reading must start after the handler is attached and after
                    // Start; the parameterless WaitForExit also waits for the redirected output to
                    // finish, so no late "Update" line is missed.
                    process.BeginOutputReadLine();
                    process.WaitForExit();
                }

                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show("haha ");
                MessageBox.Show(e.Message);
                // Returning false makes Login show the update-failure message before it still
                // opens the main window.
                return false;
            }
        }

        /// <summary>
        /// Writes the account, password, organization name and the scan-weight setting's Name as a
        /// JSON object to DataFile.dat. The path is relative, so it resolves against the current
        /// working directory, and FileMode.Create truncates any earlier file.
        /// </summary>
        private static void SaveDataToEUB(string account, string password, string organizationName)
        {
            Core.Utils.ScanWeightSettingModel scanWeightSetting =
                Core.Proxy.SerializeUtils.Get<Core.Utils.ScanWeightSettingModel>();
            Hashtable table = new Hashtable();
            table.Add("account", account);
            table.Add("password", password);
            table.Add("organizationName", organizationName);
            table.Add("ScanWeightSetting", scanWeightSetting.Name);
            FileStream savedDataFs = new FileStream("DataFile.dat", FileMode.Create);
            Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
            try
            {
                // The writer is told to leave the stream open, so the finally block is what closes
                // the FileStream in both the success and error paths.
                using (StreamWriter writer = new StreamWriter(savedDataFs, Encoding.UTF8, 1024, true))
                {
                    serializer.Serialize(writer, table);
                }
            }
            catch (Newtonsoft.Json.JsonException ex)
            {
                // Only Json.NET errors are logged here, and they are rethrown to the caller; other
                // exceptions pass straight through, with the finally still closing the file.
                Console.WriteLine("Failed to serialize. Reason: " + ex.Message);
                throw;
            }
            finally
            {
                savedDataFs.Close();
            }
        }


        /// <summary>
        /// Encodes the UTF-8 bytes of the value as Base64, so "abc" (bytes 61 62 63) becomes
        /// "YWJj"; null and the empty string both give "".
        /// </summary>
        private string ToBase64String(string value)
        {
            if (value == null || value == "")
                return "";
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }


        /// <summary>
        /// Composes the main window and sets its title and user name. It then fills six menu groups
        /// from the user's permissions, hands them over, shows the main window and closes this one.
        /// Login calls it on the UI thread after the updater returns.
        /// </summary>
        private void LoadMainWindow()
        {
            this.Compose();
            // If composition leaves wd unset, nothing is shown and this window stays hidden.
            if (wd != null)
            {
                // The "server.url" text from Language is compared with one fixed URL: an exact
                // match selects the test-system title, and any other value selects the normal
                // title.
                if (Core.Proxy.Language.Get("server.url") == "http://203.0.113.10:8097")
                {
                    wd.AppName = Core.Proxy.Language.Get("Lang.SystemTest");
                }
                else
                {
                    wd.AppName = Core.Proxy.Language.Get("Lang.System");
                }

                wd.LoginUserName = Core.Proxy.Environmental.Account;
                // The groups are created first with empty item lists so that the permission checks
                // below can append to them in any order.
                var menus = new System.Collections.ObjectModel.ObservableCollection<Core.MenuUL>();
                Core.MenuUL expressModel = new Core.MenuUL()
                {
                    //线路管理
                    Name = Core.Proxy.Language.Get("Lang.ExpressModelManagement"),
                    Icon = "/Primary;component/Resources/Images/Icon2/xianlu.png",
                };
                expressModel.LI = new System.Collections.ObjectModel.ObservableCollection<Core.MenuLI>();

                Core.MenuUL warehouseManage = new Core.MenuUL()
                {
                    //仓库管理
                    Name = Core.Proxy.Language.Get("Lang.WarehouseManagement"),
                    Icon = "/Primary;component/Resources/Images/Icon2/caozuo.png",
                };
                warehouseManage.LI = new System.Collections.ObjectModel.ObservableCollection<Core.MenuLI>();

                Core.MenuUL customerManage = new Core.MenuUL()
                {
                    //客户管理
                    Name = Core.Proxy.Language.Get("Lang.CustomerManagement"),
                    Icon = "/Primary;component/Resources/Images/Icon2/kefu.png",
                };
                customerManage.LI = new System.Collections.ObjectModel.ObservableCollection<Core.MenuLI>();

                Core.MenuUL financeManage = new Core.MenuUL()
                {
                    //财务管理
                    Name = Core.Proxy.Language.Get("Lang.FinancialManagement"),
                    Icon = "/Primary;component/Resources/Images/Icon2/caiwu.png",
                };
                financeManage.LI = new System.Collections.ObjectModel.ObservableCollection<Core.MenuLI>();
                Core.MenuUL raport = new Core.MenuUL()
                {
                    //统计报表
                    Name = Core.Proxy.Language.Get("Lang.StatisticalReport"),
                    Icon = "/Primary;component/Resources/Images/Icon2/baobiao.png",

                };
                raport.LI = new System.Collections.ObjectModel.ObservableCollection<Core.MenuLI>();
                Core.MenuUL system = new Core.MenuUL()
                {
                    //系统设置
                    Name = Core.Proxy.Language.Get("Lang.SystemManagement"),
                    Icon = "/Primary;component/Resources/Images/Icon2/xitong.png",
                };
                system.LI = new System.Collections.ObjectModel.ObservableCollection<Core.MenuLI>();

                // The permission string is split on commas, so "A,B" gives two rows and an empty
                // string gives one empty row. Report entries below compare the current row
                // exactly, with no trimming and case-sensitively. Every other entry is decided by
                // HasPermition, which does not use the row.
                foreach (var row in Core.Proxy.Environmental.Permission.Split(','))
                {
                    if (Core.Proxy.UserPermition.HasPermition("Expressmodel"))
                    {
                        expressModel.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.DepotManagement"),
                            Url = "pack://application:,,,/Primary;component/Views/LineChinel/WarehouseManagementPage.xaml"
                        });
                    }
                    if (Core.Proxy.UserPermition.HasPermition("Expressmodel"))
                    {
                        expressModel.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.LineChannelSetting"),
                            Url = "pack://application:,,,/Primary;component/Views/LineChinel/ExpressModelListPage.xaml"
                        });
                    }
                    if (Core.Proxy.UserPermition.HasPermition("Des"))
                    {
                        expressModel.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.DestinationSetting"),
                            Url = "pack://application:,,,/Primary;component/Views/LineChinel/DestinationManagementPage.xaml"
                        });
                    }
                    // For pairs such as W_Price and R_Price, either the write or the read
                    // permission alone is enough to show the page.
                    if (Core.Proxy.UserPermition.HasPermition("W_Price") || Core.Proxy.UserPermition.HasPermition("R_Price"))
                    {
                        expressModel.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.PriceListManagement"),
                            Url = "pack://application:,,,/LineSetting;component/Views/PriceListManagementPage.xaml"
                        });
                    }
                    if (Core.Proxy.UserPermition.HasPermition("Depot"))
                    {
                        expressModel.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.WarehouseInfo"),
                            Url = "pack://application:,,,/Primary;component/Views/LineChinel/WarehouseInfo.xaml"
                        });
                    }
                    if (Core.Proxy.UserPermition.HasPermition("WayBillNumber"))
                    {
                        expressModel.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.WaybillNumberManagement"),
                            Url = "pack://application:,,,/Primary;component/Views/LineChinel/WaybillNumberManagementPage.xaml"
                        });
                    }

                    // The cost price page has no permission check, so it is added on every pass of
                    // the loop.
                    expressModel.LI.Add(new Core.MenuLI()
                    {
                        Name = Utils.Language.Get("Lang.CostPriceManagement"),
                        Url = "pack://application:,,,/Primary;component/Views/ServiceProvider/SupplierCostManagementPage.xaml"
                    });

                    if (Core.Proxy.UserPermition.HasPermition("W_ServiceProvider") || Core.Proxy.UserPermition.HasPermition("R_ServiceProvider"))
                    {
                        expressModel.LI.Add(new Core.MenuLI()
                        {
                            //供应商管理
                            Name = Utils.Language.Get("Lang.ServiceProviderManage"),
                            Url = "pack://application:,,,/LineSetting;component/Views/ServiceProviderManagementPage.xaml"
                        });
                    }

                    if (Core.Proxy.UserPermition.HasPermition("W_ServiceType") || Core.Proxy.UserPermition.HasPermition("R_ServiceType"))
                    {
                        expressModel.LI.Add(new Core.MenuLI()
                        {
                            //服务内容管理
                            Name = Utils.Language.Get("Lang.ServiceTypeManage"),
                            Url = "pack://application:,,,/Primary;component/Views/ServiceProvider/ServiceTypeManagementPage.xaml"
                        });

                    }

                    if (Core.Proxy.UserPermition.HasPermition("W_TrackingMap") || Core.Proxy.UserPermition.HasPermition("R_TrackingMap"))
                    {
                        expressModel.LI.Add(new Core.MenuLI()
                        {
                            //轨迹维护
                            Name = Utils.Language.Get("Lang.TrackMap"),
                            Url = "pack://application:,,,/LineSetting;component/Views/TrackMappingPage.xaml"
                        });
                    }
                    if (Core.Proxy.UserPermition.HasPermition("W_TrackingConfig") || Core.Proxy.UserPermition.HasPermition("R_TrackingConfig"))
                    {
                        expressModel.LI.Add(new Core.MenuLI()
                        {
                            //轨迹管理
                            Name = Utils.Language.Get("Lang.TrackManage"),
                            Url = "pack://application:,,,/LineSetting;component/Views/TrackSettingPage.xaml"

                        });
                    }

                    if (Core.Proxy.UserPermition.HasPermition("Goods"))
                    {
                        warehouseManage.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.SKUQuery"),
                            Url = "pack://application:,,,/Primary;component/Views/WarehouseManage/SKUManage/SKUManagePage.xaml"
                        });
                    }
                    if (Core.Proxy.UserPermition.HasPermition("Inventory"))
                    {
                        warehouseManage.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.InventoryQuery"),
                            Url = "pack://application:,,,/Primary;component/Views/WarehouseManage/InventoryQueryPage.xaml"
                        });
                    }
                    if (Core.Proxy.UserPermition.HasPermition("Sendin"))
                    {
                        warehouseManage.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.InboundQuery"),
                            Url = "pack://application:,,,/Primary;component/Views/WarehouseManage/InBoundRecordPage.xaml"
                        });
                    }
                    if (Core.Proxy.UserPermition.HasPermition("InBoundOrderTrack"))
                    {
                        warehouseManage.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.ShippingTrackingManage"),
                            Url = "pack://application:,,,/Primary;component/Views/WarehouseManage/InBoundTrack/InBoundTrackManagePage.xaml"
                        });
                    }

                    if (Core.Proxy.UserPermition.HasPermition("Sendout"))
                    {
                        warehouseManage.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.OutBoundQuery"),
                            Url = "pack://application:,,,/Primary;component/Views/WarehouseManage/OutBoundRecordQueryPage.xaml"
                        });
                    }
                    if (Core.Proxy.UserPermition.HasPermition("OutOrderTrackManage"))
                    {
                        warehouseManage.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.OutOrderTrackManage"),
                            Url = "pack://application:,,,/Primary;component/Views/CustomerManage/OrderTrackManagePage.xaml"
                        });
                    }

                    if (Core.Proxy.UserPermition.HasPermition("W_ClientAuditing") || Core.Proxy.UserPermition.HasPermition("R_ClientAuditing"))
                    {
                        customerManage.LI.Add(new Core.MenuLI()
                        {
                            //客户注册审核
                            Name = Utils.Language.Get("Lang.CustomerRegistrationReview"),
                            Url = "pack://application:,,,/CM;component/Views/CustomerRegistrationReviewPage.xaml"
                        });
                    }
                    // Client balance appears for W_ClientBalance, ClientCredit or R_Client, and
                    // R_Client also unlocks the discount page below.
                    if (Core.Proxy.UserPermition.HasPermition("W_ClientBalance") || Core.Proxy.UserPermition.HasPermition("ClientCredit") || Core.Proxy.UserPermition.HasPermition("R_Client"))
                    {
                        customerManage.LI.Add(new Core.MenuLI()
                        {
                            //客户账户余额查询
                            Name = Utils.Language.Get("Lang.ClientBalance"),
                            Url = "pack://application:,,,/CM;component/Views/CustomerBalanceInquiryPage.xaml"

                        });
                    }

                    if (Core.Proxy.UserPermition.HasPermition("W_ClientDiscount") || Core.Proxy.UserPermition.HasPermition("R_Client"))
                    {
                        customerManage.LI.Add(new Core.MenuLI()
                        {
                            //客户特殊折扣管理
                            Name = Utils.Language.Get("Lang.CustomerSpecialDiscountManagement"),
                            Url = "pack://application:,,,/CM;component/Views/CustomerDiscountManagementPage.xaml"
                        });
                    }


                    if (Core.Proxy.UserPermition.HasPermition("CustomerManagement"))
                    {
                        customerManage.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.CustomerDataManagement"),
                            Url = "pack://application:,,,/Primary;component/Views/CustomerManage/CustomerDataManagementListPage.xaml"
                        });
                    }
                    if (Core.Proxy.UserPermition.HasPermition("CustomerSpecialPriceManagement"))
                    {
                        customerManage.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.CustomerSpecialPriceManagement"),
                            Url = "pack://application:,,,/Primary;component/Views/CustomerManage/CustomerPricePage.xaml"
                        });
                    }
                    if (Core.Proxy.UserPermition.HasPermition("CustomerClaimsManage"))
                    {
                        customerManage.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.CustomerClaimsManage"),
                            Url = "pack://application:,,,/Primary;component/Views/CustomerManage/CustomerClaimsManagementPage.xaml"

                        });
                    }
                    if (Core.Proxy.UserPermition.HasPermition("InventoryDataCompensationList"))
                    {
                        customerManage.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.InventoryDataCompensationList"),
                            Url = "pack://application:,,,/Primary;component/Views/CustomerManage/CustomerCompensationListPage.xaml"
                        });
                    }
                    if (Core.Proxy.UserPermition.HasPermition("BillWarehouse"))
                    {
                        financeManage.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.WarehousingFeeManagement"),
                            Url = "pack://application:,,,/Primary;component/Views/FinanceManage/WarehousingFeeManagePage.xaml"
                        });
                    }
                    if (Core.Proxy.UserPermition.HasPermition("BillSendout"))
                    {
                        financeManage.LI.Add(new Core.MenuLI()
                        {

                            Name = Utils.Language.Get("Lang.ShippingFeeManagement"),
                            Url = "pack://application:,,,/Primary;component/Views/FinanceManage/ShippingFeeManagementPage.xaml"
                        });
                    }
                    if (Core.Proxy.UserPermition.HasPermition("Bill"))
                    {
                        financeManage.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.BillingInquiry"),
                            Url = "pack://application:,,,/Primary;component/Views/FinanceManage/BillIManagePage.xaml"
                        });
                    }
                    if (Core.Proxy.UserPermition.HasPermition("Indemnity"))
                    {
                        financeManage.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.Indemnity"),
                            Url = "pack://application:,,,/Primary;component/Views/FinanceManage/IndemnityPage.xaml"
                        });
                    }
                    if (Core.Proxy.UserPermition.HasPermition("Replenishment"))
                    {
                        financeManage.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.Replenishment"),
                            Url = "pack://application:,,,/Primary;component/Views/FinanceManage/ReplenishmentPage.xaml"
                        });
                    }
                    if (Core.Proxy.UserPermition.HasPermition("ServiceBill"))
                    {
                        financeManage.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.ServiceBill"),
                            Url = "pack://application:,,,/Primary;component/Views/ServiceProvider/ServiceProviderBillPage.xaml"
                        });
                    }
                    if (Core.Proxy.UserPermition.HasPermition("ServiceProviderPayment"))
                    {
                        financeManage.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.ServiceProviderPayment"),
                            Url = "pack://application:,,,/Primary;component/Views/ServiceProvider/ServiceProviderPaymentPage.xaml"
                        });
                    }
                    if (Core.Proxy.UserPermition.HasPermition("ServiceProviderRefund"))
                    {
                        financeManage.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.ServiceProviderRefund"),
                            Url = "pack://application:,,,/Primary;component/Views/ServiceProvider/ServiceProviderRefundPage.xaml"
                        });
                    }
                    if (Core.Proxy.UserPermition.HasPermition("CheckPrice"))
                    {
                        financeManage.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.CheckPrice"),
                            Url = "pack://application:,,,/Primary;component/Views/FinanceManage/CheckPricesPage.xaml"
                        });
                    }
                    if (Core.Proxy.UserPermition.HasPermition("PreliminaryCost"))
                    {
                        financeManage.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.EstimatedCost"),
                            Url = "pack://application:,,,/Primary;component/Views/FinanceManage/EstimatedCostPage.xaml"
                        });
                    }
                    if (Core.Proxy.UserPermition.HasPermition("CostInquiry"))
                    {
                        financeManage.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.CostInquiry"),
                            Url = "pack://application:,,,/Primary;component/Views/FinanceManage/CostInquiryPage.xaml"
                        });
                    }
                    // The three report pages depend on the row text itself rather than
                    // HasPermition, so " W_ReportContent" with a leading space would not match.
                    if (row.ToString() == "W_ReportContent")
                    {
                        raport.LI.Add(new Core.MenuLI()
                        {
                            //报表内容
                            Name = Utils.Language.Get("Lang.ReportContent"),
                            Url = "pack://application:,,,/RPT;component/Views/ReportRunPage.xaml"
                        });
                    }
                    if (row.ToString() == "W_ReportSettings")
                    {
                        raport.LI.Add(new Core.MenuLI()
                        {
                            //报表设置
                            Name = Utils.Language.Get("Lang.ReportSettings"),
                            Url = "pack://application:,,,/RPT;component/Views/ReportManagementPage.xaml"
                        });
                    }
                    if (row.ToString() == "W_ReportDictionarySetting")
                    {
                        raport.LI.Add(new Core.MenuLI()
                        {
                            //字典设置
                            Name = Utils.Language.Get("Lang.DictionarySetting"),
                            Url = "pack://application:,,,/RPT;component/Views/ReportDictionaryPage.xaml"
                        });

                    }
                    if (Core.Proxy.UserPermition.HasPermition("W_Organization"))
                    {
                        system.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.Organization"),
                            Url = "pack://application:,,,/SYS;component/Views/OrganizationListPage.xaml"
                        });
                    }
                    if (Core.Proxy.UserPermition.HasPermition("W_User") || Core.Proxy.UserPermition.HasPermition("R_User"))
                    {
                        system.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.UserManagement"),
                            Url = "pack://application:,,,/SYS;component/Views/UserManagementListPage.xaml"
                        });
                    }
                    // One permission unlocks two pages here, and their names are literal strings
                    // rather than language lookups.
                    if (Core.Proxy.UserPermition.HasPermition("W_SystemTool"))
                    {

                        system.LI.Add(new Core.MenuLI()
                        {
                            Name = "系统工具",
                            Url = "pack://application:,,,/SYS;component/Views/ToolsPage.xaml"
                        });
                        system.LI.Add(new Core.MenuLI()
                        {
                            Name = "系统设置",
                            Url = "pack://application:,,,/Primary;component/Views/CF/SystemSettingPage.xaml"
                        });
                    }

                    if (Core.Proxy.UserPermition.HasPermition("RoleManagement"))
                    {
                        system.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.RolePermissions"),
                            Url = "pack://application:,,,/Primary;component/Views/CF/RolePermissionsListPage.xaml",
                        });
                    }
                    if (Core.Proxy.UserPermition.HasPermition("Permission"))
                    {
                        system.LI.Add(new Core.MenuLI()
                        {
                            Name = Utils.Language.Get("Lang.PemissionManage"),
                            Url = "pack://application:,,,/Primary;component/Views/CF/PermitionManagePage.xaml",

                        });
                    }
                }
                // Groups are added in a fixed order, which sets their order in the main window; a
                // group whose list is empty is still added.
                menus.Add(expressModel);
                menus.Add(warehouseManage);
                menus.Add(customerManage);
                menus.Add(financeManage);
                menus.Add(raport);
                menus.Add(system);

                wd.Menus = menus;
                wd.Show();
                // The main window is shown before this one closes.
                this.Close();
            }
        }

    }
}
