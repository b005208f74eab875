/*
 * Shows customer compensation records, built by joining client, goods, compensation, inventory and
 * payment tables, and lets the user filter, trim, edit, import and export them. Filter properties
 * bound to the view feed Query. Query builds an SQL condition string with a matching ordered
 * parameter list, runs it on a BackgroundWorker and puts the result into DataTable. Import reads
 * an Excel sheet and resolves client and goods ids through SelectIdByName and SelectGoodsId. It
 * then posts the valid rows to the server and re-runs Query, and update also re-queries after its
 * edit window is confirmed. RemoveSelectedItem and KeepSelectedItem change only the local table,
 * using its IsSelected column, and Export passes the current table to an export window.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using Newtonsoft.Json;
using Primary.Converters;
using Primary.Ext;
using Primary.Models;
using Primary.Models.Settings;
using Primary.Utils;
using Primary.Views;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Core.Proxy;
using Color = System.Windows.Media.Color;
using Export;
using BRIVABEX.Models.Settings;
using Column = BRIVABEX.Models.Column;

namespace Primary.ViewModels.CustomerManage
{
    using Customer = Primary.Models.Customer;
    using Size = System.Windows.Size;

    public class CustomerCompensationListViewModel : NotificationObject
    {
        public DelegateCommand ClientCommand { get; private set; }
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        public DelegateCommand KeepSelectedItemCommand { get; private set; }
        public DelegateCommand DownloadTemplateCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand UpdateCommand { get; private set; }
        public DelegateCommand ImportCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<DataGrid> ExportCommand { get; private set; }
        private int _totalCount;
        private string _selectionFormat;
        private string _customerService1;
        /// <summary>
        /// Client list loaded on the first SelectIdByName call and reused for every later lookup by
        /// this instance; nothing in this class reloads it.
        /// </summary>
        private List<Customer> ClientData;
        private int? _isAgree;
        private string _skc;
        /// <summary>
        /// Backing field for SKU, holding the raw multi-line text the user enters, which Query
        /// splits into separate codes.
        /// </summary>
        private string _name;
        /// <summary>
        /// Set by Client from the selection window; when not null, Query restricts results to that
        /// client id.
        /// </summary>
        private int? _clientId;
        private string _managename;

        /// <summary>
        /// 是否正在加载中
        /// </summary>
        private bool _isLoading;

        private DataTable _dataTable;
        /// <summary>
        /// Row count of the last query result, set by the worker's completion handler.
        /// </summary>
        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                _totalCount = value;
                this.RaisePropertyChanged("TotalCount");
            }
        }

        public string SelectionFormat
        {
            get => _selectionFormat;
            set
            {
                _selectionFormat = value;
                this.RaisePropertyChanged("SelectionFormat");
            }
        }

        public string CustomerService1
        {
            get => _customerService1;
            set
            {
                _customerService1 = value;
                this.RaisePropertyChanged("CustomerService1");
            }
        }

        /// <summary>
        /// Null means no filter; otherwise the value is compared directly to is_agree, which the
        /// query text maps from 0 and 1 to its display words.
        /// </summary>
        public int? IsAgree
        {
            get => _isAgree;
            set
            {
                _isAgree = value;
                this.RaisePropertyChanged("IsAgree");
            }
        }

        public string SKU
        {
            get => _skc;
            set
            {
                _skc = value;
                this.RaisePropertyChanged("SKU");
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                this.RaisePropertyChanged("Name");
            }
        }

        public int? ClientId
        {
            get => _clientId;
            set
            {
                _clientId = value;
                this.RaisePropertyChanged("ClientId");
            }
        }

        public string Managename
        {
            get => _managename;
            set
            {
                _managename = value;
                this.RaisePropertyChanged("Managename");
            }
        }

        /// <summary>
        /// Set true by the query worker before the database call and false again in its completion
        /// handler.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// 列表
        /// </summary>
        public DataTable DataTable
        {
            get { return _dataTable; }
            set
            {
                // Replacing the whole table, as the query completion and KeepSelectedItem do,
                // raises the change notification so the bound grid rebinds.
                _dataTable = value;
                this.RaisePropertyChanged("DataTable");
            }
        }

        /// <summary>
        /// 选中行
        /// </summary>
        private DataRowView _row;

        /// <summary>
        /// Selected grid row read by update; null means nothing is selected and update only shows a
        /// message.
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                this.RaisePropertyChanged("Row");
            }
        }

        /// <summary>
        /// Values for the ? placeholders of the last built query, in placeholder order; the worker
        /// reads this field when it runs, so the order of Add calls must match the order in which
        /// conditions are appended.
        /// </summary>
        private List<object> parameters = new List<object>();

        public CustomerCompensationListViewModel()
        {
            //表格更新
            this.UpdateCommand = new DelegateCommand(this.update);
            //表格导入
            this.ImportCommand = new DelegateCommand(this.Import);
            //查询
            this.QueryCommand = new DelegateCommand(this.Query);
            //表格导出
            this.ExportCommand = new DelegateCommand<DataGrid>(this.Export);
            //下载模板
            this.DownloadTemplateCommand = new DelegateCommand(this.DownloadTemplate);
            //移除选中行
            this.RemoveSelectedItemCommand = new DelegateCommand(this.RemoveSelectedItem);
            //保留选中行
            this.KeepSelectedItemCommand = new DelegateCommand(this.KeepSelectedItem);
            //客户搜索
            this.ClientCommand = new DelegateCommand(this.Client);
        }

        /// <summary>
        /// Each row is checked, valid rows are sent in one request, and the list is refreshed
        /// afterwards whatever the outcome.
        /// </summary>
        public void Import()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog()
            {
                Filter = "Excel文件|*.xls;*.xlsx"
            };

            // Cancelling either the file dialog or the confirmation leaves everything unchanged.
            if (openFileDialog.ShowDialog() == true)
            {
                if (MessageBox.Show(Language.Get("Lang.Alert.AreYouSure", "Lang.ImportData"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                    // Maps localized header text to internal column names, using the same headers
                    // DownloadTemplate writes, so a filled template matches these keys.
                    Dictionary<string, string> columnList = new Dictionary<string, string>();
                    columnList.Add(Language.Get("Lang.ClientName"), "NAME");
                    columnList.Add(Language.Get("Lang.SKU"), "SKU");
                    columnList.Add(Language.Get("Lang.AssessedValue"), "DECLARE_VALUE");
                    columnList.Add(Language.Get("Lang.EvaluationBasis"), "MEMO");
                    DataTable resultdt = new DataTable();
                    resultdt = ExcelHelper.ExcelToTable(openFileDialog.FileName, columnList);
                    string ErrorMessage = "";
                    List<object> customerCompensation = new List<object>();
                    foreach (DataRow dataTable in resultdt.Rows)
                    {
                        // The property names of this anonymous object become the JSON field names
                        // sent to the server.
                        var newDataTable = new
                        {
                            clientId = SelectIdByName(dataTable["NAME"].ToString()),
                            goodsId = SelectGoodsId(dataTable["SKU"].ToString().Trim()),
                            renvorioDeclareValue = Converter.Convert<decimal>(dataTable["DECLARE_VALUE"].ToString()),
                            memo = dataTable["MEMO"].ToString()
                        };

                        // Checks run in a fixed order and the first failure adds one message line
                        // and skips the row, so a row with an unknown client and an unknown SKU
                        // reports only the client.
                        if (!newDataTable.clientId.HasValue)
                        {
                            ErrorMessage += Language.Get("Lang.Alert.NotExist", "Lang.ClientName");
                            ErrorMessage += "\r\n";
                        }
                        else if (string.IsNullOrWhiteSpace(Converter.Convert<string>(newDataTable.goodsId)))
                        {
                            ErrorMessage += Language.Get("Lang.Alert.NotExist", "Lang.SKU");
                            ErrorMessage += "\r\n";
                        }
                        else if (string.IsNullOrWhiteSpace(Converter.Convert<string>(newDataTable.renvorioDeclareValue)))
                        {
                            ErrorMessage += Language.Get("Lang.Alert.Required", "Lang.Damages");
                            ErrorMessage += "\r\n";
                        }
                        else if (string.IsNullOrWhiteSpace(Converter.Convert<string>(newDataTable.memo)))
                        {
                            ErrorMessage += Language.Get("Lang.Alert.Required", "Lang.Compensation");
                            ErrorMessage += "\r\n";
                        }
                        else
                        {
                            customerCompensation.Add(newDataTable);
                        }
                    }
                    // Only rows that passed every check are serialized, as a single JSON array.
                    var data = JsonConvert.SerializeObject(customerCompensation);
                    // The timeout argument evaluates to 30000 * 10 = 300000.
                    var update = DataRequest.Post<int?>("/goodsCompensation/update", data, 30000 * 10, true);
                    if (update.Status != "success")
                    {
                        // The server's failure text is appended after the per-row messages, so
                        // both appear in one window.
                        ErrorMessage = ErrorMessage + Language.Get("Lang.SaveFailed") + update.Message;
                    }
                    // Any row error or save failure shows the whole text in a window instead of
                    // the success toast.
                    if (!string.IsNullOrEmpty(ErrorMessage))
                    {
                        new Controls.TextWindow()
                        {
                            Text = ErrorMessage
                        }.ShowDialog();
                    }
                    else
                    {
                        Primary.Utils.Toast.Show(Language.Get("Lang.ImportSuccess"));
                    }

                    // Refreshes the grid so imported rows appear, even after partial failure.
                    this.Query();
                }
            }
        }

        /// <summary>
        /// Uses the same headers and column keys as Import's map, so a filled template imports
        /// without renaming.
        /// </summary>
        private void DownloadTemplate()
        {
            List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>()
            {
                new ExcelGridTextColumn(Language.Get("Lang.ClientName"), "NAME"),
                new ExcelGridTextColumn(Language.Get("Lang.SKU"), "SKU"),
                new ExcelGridTextColumn(Language.Get("Lang.AssessedValue"), "DECLARE_VALUE"),
                new ExcelGridTextColumn(Language.Get("Lang.EvaluationBasis"), "MEMO"),

            };
            ExportUtils.DownloadTemplate(columns, Language.Get("Lang.InventoryDataCompensationListTemplate"));

        }

        //重新封装搜索条件
        public void Query()
        {
            try
            {
                //非模糊查询参数
                var q = "";
                // A new list on each call keeps values from earlier queries out of this one.
                parameters = new List<object>();
                // Users with this permission see only rows where they are the manager, with their
                // own name bound as the parameter.
                if (UserPermition.HasPermition("CurstorInfoManagementData"))
                {
                    q += string.Format(@"and t .MANAGER_NAME =?");
                    parameters.Add(Environmental.Name);
                }
                //模糊查询参数
                if (!string.IsNullOrEmpty(CustomerService1))
                {
                    // The || concatenation builds a contains-match around the bound value, so the
                    // user's text stays a parameter and is not written into the SQL text.
                    q += string.Format(@"and t .service_user_name like '%'||?||'%'");
                    parameters.Add(CustomerService1.ToString());
                }
                if (ClientId != null)
                {
                    q += string.Format(@"and t.id=?");
                    parameters.Add(ClientId.ToString());
                }

                if (!string.IsNullOrEmpty(Managename))
                {
                    q += string.Format(@"and t .manager_name like '%'||?||'%'");
                    parameters.Add(Managename.ToString());
                }
                if (IsAgree != null)
                {
                    q += string.Format(@"and is_agree=?");
                    parameters.Add(IsAgree);
                }
                //列表SKC
                List<string> sku = new List<string>();
                if (!string.IsNullOrWhiteSpace(SKU))
                {
                    // Splits the text on CRLF or CR, trims each piece and drops blank entries.
                    foreach (var item in Regex.Split(SKU, "\r\n|\r", RegexOptions.IgnoreCase))
                    {
                        if (!item.ToString().Trim().Equals(""))
                        {
                            string str1 = item.ToString().Trim();
                            sku.Add(str1);
                        }

                    }
                    List<string> skuConditions = new List<string>();
                    // Splits the codes into IN lists of at most 1000 placeholders each; for
                    // example, 2500 codes give lists of 1000, 1000 and 500, joined with OR, with
                    // parameters added in the same order.
                    for (int i = 0; i < sku.Count; i += 1000)
                    {
                        List<string> chunk = sku.Skip(i).Take(1000).ToList();
                        skuConditions.Add(" g.sku in (" + string.Join(",", chunk.Select(x => "?")) + ")");
                        parameters.AddRange(chunk);
                    }
                    // The OR group is wrapped in parentheses so it acts as a single term beside
                    // the preceding AND conditions.
                    q += string.Format(@"and ({0})", string.Join(" or ", skuConditions));
                }

                //SQL语句完整字符串
                string sql = string.Format(@"
                                            select t.id,
                                            t.name, --客户名称,
                                            p.pay_account, --客户账户,
                                            t.mobile_phone, -- 客户联系方式,
                                            t.manager_name, --经办人,
                                            t.service_user_name, --客服,
                                            t.settler_name, --结算,
                                            g.sku, --sku,
                                            g.weight,
                                            g.goods_cn_name, -- 品名,
                                            c.goods_id,
                                            c.declare_value, --评定价值
                                            c.memo, --评定依据
                                            decode(c.is_agree, 0, '不同意', 1, '同意') is_agree, --客户是否同意
                                            i.quantity jnetquantity, -- 仓库库存数量,
                                            c.store_id, --店铺id,
                                            c.store_name, -- 店铺名,
                                            c.product_id, --商品id,
                                            c.quantity, -- 客户提交数量,
                                            c.renvorio_declare_value, --货值,
                                            c.product_link, --商品链接,
                                            c.price_min, --最低价格,
                                            c.price_max, --最高价格,
                                            c.category, --大类,
                                            good_pic --图片链接
                                       from t_client t, t_goods g, tt_goods_compensation c, t_inventory i
                                      ,t_client_payment p
                                      where g.client_id = t.id
                                        and c.goods_id = g.id
                                        and g.id = i.goods_id
                                        and t.id = p.client_id  and depot_code='R02'  and p.bill_type is null {0} ", q);

                if (!string.IsNullOrEmpty(sql))
                {
                    // The query runs on a worker thread so the UI stays responsive; the completion
                    // handler then updates the bound properties.
                    BackgroundWorker bg = new BackgroundWorker();
                    bg.DoWork += (object sender, DoWorkEventArgs e) =>
                    {
                        try
                        {
                            // Clearing goes through the Dispatcher because DoWork runs off the UI
                            // thread and the grid is bound to this table.
                            Application.Current.Dispatcher.Invoke(new Action(() => DataTable?.Clear()));
                            IsLoading = true;
                            var temp = DataRequest.Query(sql, this.parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = temp;
                        }
                        catch (Exception ex)
                        {
                            // After a failure e.Result stays null, so the completion handler sets
                            // DataTable to null and shows the empty-result toast.
                            MessageBox.Show(ex.Message);
                        }
                    };
                    bg.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                    {
                        DataTable = (DataTable)e.Result;
                        if (DataTable == null || DataTable.Rows.Count == 0)
                        {
                            Primary.Utils.Toast.Show(Language.Get("Lang.QueryEmpty"));
                        }

                        if (DataTable != null)
                        {
                            // When the result is null, TotalCount keeps its previous value.
                            TotalCount = DataTable.Rows.Count;
                        }

                        IsLoading = false;
                    };
                    bg.RunWorkerAsync();
                }
            }

            catch (Exception e)
            {
                // This catch covers only building the query and starting the worker; failures
                // during the query are handled inside DoWork.
                MessageBox.Show("查询失败\r\n" + e.Message);
            }
        }
        /// <summary>
        /// Opens the edit window filled from the selected row and re-queries only if the window
        /// returns true.
        /// </summary>
        public void update()
        {
            int? _clientId = null;
            int? _goodsId = null;
            if (Row != null)
            {
                // ID is the client id (t.id in the query) and GOODS_ID comes from the compensation
                // record; both go through Converter to nullable ints.
                _clientId = Converter.Convert<int?>(Row["ID"]);
                _goodsId = Converter.Convert<int?>(Row["GOODS_ID"]);
                string memo = Row["MEMO"].ToString();

                // Values are pushed into the window's view model before ShowDialog; DECLARE_VALUE
                // is passed as the total declared price and MEMO as the editor content.
                CustomerCompensationUpdateWindow compensation = new CustomerCompensationUpdateWindow();
                (compensation.DataContext as CustomerCompensationUpdateViewModel).ClientId = _clientId;
                (compensation.DataContext as CustomerCompensationUpdateViewModel).ClientName = Row["NAME"].ToString();
                (compensation.DataContext as CustomerCompensationUpdateViewModel).SKU = Row["SKU"].ToString();
                (compensation.DataContext as CustomerCompensationUpdateViewModel).InventoryQuantity = Row["JNETQUANTITY"].ToString();
                (compensation.DataContext as CustomerCompensationUpdateViewModel).TotalDeclarePrice = Row["DECLARE_VALUE"].ToString();
                (compensation.DataContext as CustomerCompensationUpdateViewModel).GoodsUrl = Row["PRODUCT_LINK"].ToString();
                (compensation.DataContext as CustomerCompensationUpdateViewModel).GoodsId = _goodsId;
                (compensation.DataContext as CustomerCompensationUpdateViewModel).HtmlEditor = memo;
                if (compensation.ShowDialog() == true)
                {
                    this.Query();
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                return;
            }
        }

        /// <summary>
        /// Deletes every row whose IsSelected column parses as true from the bound table in place.
        /// </summary>
        public void RemoveSelectedItem()
        {
            try
            {
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // ToList takes a snapshot before removing, so the table is not changed while the
                // query still enumerates it; bool.Parse throws on text other than True or False,
                // and the catch below shows that message.
                foreach (DataRow item in DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList())
                {
                    DataTable.Rows.Remove(item);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Keeps only the selected rows by building a new table and swapping it in.
        /// </summary>
        public void KeepSelectedItem()
        {
            try
            {
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                List<DataRow> temp = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable dt = new DataTable();
                // Clone copies the column schema but no rows; ItemArray copies the values into new
                // rows, since a DataRow cannot be added to a second table.
                dt = DataTable.Clone();
                foreach (DataRow item in temp)
                {
                    dt.Rows.Add(item.ItemArray);
                }
                DataTable = dt;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Looks up a goods id by exact SKU; the caller passes the trimmed cell text.
        /// </summary>
        public int? SelectGoodsId(string sku)
        {
            int? _goodsId = null;
            if (sku == null)
            {
                return null;
            }
            DataTable dt = DataRequest.Query(@"SELECT t.id FROM t_goods t where t.sku=?", new object[] { sku }, DataColumnUtils.IsSelectedDefaultFalse, true);
            if (dt != null)
            {
                // When several goods share the SKU, the id from the last returned row wins; no
                // rows, or a null result table, gives null.
                foreach (DataRow r in dt.Rows)
                {
                    _goodsId = Converter.Convert<int>(r["ID"].ToString());
                }
                return _goodsId;
            }
            return null;
        }

        /// <summary>
        /// Resolves a client id by exact, case-sensitive name match against the cached client list.
        /// </summary>
        public int? SelectIdByName(string name)
        {
            if (ClientData == null)
            {
                ClientData = new Data.DynamicDataProvider().Client;
            }
            var client = ClientData?.Where(i => i.Name == (name ?? ""))?.ToArray();
            if(client.Length<0)
            {
                return null;
            }
            // Returns the Id of the first client with that name, or null when none matches.
            var id = ClientData.Where(i => i.Name == name).ToArray();
            if (id.Count() > 0)
            {
                return Converter.Convert<int?>(id[0].Id);
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Exports the current table using the user's saved column layout for this grid, or a fixed
        /// column list when none is saved.
        /// </summary>
        private void Export(DataGrid grid)
        {
            // Reads the page key from the grid's attached ColumnManager.IdProperty; it selects the
            // saved column settings for this grid.
            string pageKey = (string)grid.GetValue(ColumnManager.IdProperty);
            var setting = SerializeUtils.Deserialize<ColumnSettingModel>();
            List<Column> Setting = new List<Column>();
            if (setting != null && pageKey != null && setting.Setting.ContainsKey(pageKey))
            {
                Setting = setting.Setting[pageKey];
            }

            var columns = new List<ExcelGridTextColumn>();
            foreach (var item in Setting)
            {
                columns.Add(new ExcelGridTextColumn(item.Header, item.Path));
            }

            // The fixed list is used only when no saved layout exists and the table has columns;
            // otherwise the user sees a message and nothing opens.
            if (columns.Count.Equals(0))
            {
                if (DataTable == null || DataTable.Columns.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                    return;
                }
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ClientName"), "name"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ClientAccount"), "PAY_ACCOUNT"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.MobliePhone"), "MOBILE_PHONE"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.HandlePerson"), "MANAGER_NAME"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Settler"), "SETTLER_NAME"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.CustomerService1"), "SERVICE_USER_NAME"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.SKU"), "SKU"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Weight"), "WEIGHT"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.GoodsName"), "GOODS_CN_NAME"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ShopName"), "STORE_NAME"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.InventoryQuantity"), "JNETQUANTITY"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.GoodsID"), "PRODUCT_ID"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.CustomerSubmissionQuantity"), "QUANTITY"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.GoodsValue"), "DECLARE_VALUE"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.GoodsUrl"), "PRODUCT_LINK"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.MinPrice"), "PRICE_MIN"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.MaxPrice"), "PRICE_MAX"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.LargeClass"), "CATEGORY"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.GoodsImgUrl"), "GOOD_PIC"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.AssessedValue"), "DECLARE_VALUE"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.EvaluationBasis"), "MEMO"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.IsAgree"), "IS_AGREE"));
            }
            // The export window gets the same DataTable reference and is shown non-modally, so the
            // grid and the window share that table while the window is open.
            var export = new Controls.ExportWindow();
            (export.DataContext as Controls.ViewModels.ExportViewModel).DataSouce = this.DataTable;
            (export.DataContext as Controls.ViewModels.ExportViewModel).Columns = columns;
            (export.DataContext as Controls.ViewModels.ExportViewModel).Name = Language.Get("Lang.InventoryDataCompensationList");
            export.Show();
        }
        /// <summary>
        /// Opens the client picker and, on confirmation, copies the chosen name and id; cancelling
        /// keeps the previous values.
        /// </summary>
        public void Client()
        {
            ClientSelectWindow clientSelect = new ClientSelectWindow();
            //打开客户选择窗口
            if (clientSelect.ShowDialog() == true)
            {
                Name = clientSelect.ClientName;
                // ClientId is what Query filters on; Name is only set here and Query does not use
                // it.
                ClientId = clientSelect.ClientId;
            }
        }
    }
}
