/*
 * Runs a WPF screen that lists service types, edits the selected one and manages its cost
 * configurations and price sheet. Query or Search loads the t_service_type rows into Data.
 * SelectionChange then copies the bound Row into the edit fields and fills the connection property
 * values from the row's API_CONFIG JSON. Save sends those fields back through addType or
 * updateType, using getConfig to turn the properties into JSON again, and then re-runs Query.
 * SelectCost loads the selected type's cost entries into CostData, which AddCost, UpdateCost and
 * DeleteCost change through dialogs or server posts. Upload, Down and Run move the type's Excel
 * price sheet to and from the server and calculate a cost from the inputs held in PriceList.
 */
using Core;
using Newtonsoft.Json;
using Primary.Models;
using Primary.Utils;
using Primary.Views.ServiceProvider;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

namespace Primary.ViewModels.ServiceProvider
{

    /// <summary>
    /// Row is never assigned in this class, so every command that reads Row works on whatever grid
    /// row the view has bound to it at the time of the call.
    /// </summary>
    public class ServiceTypeManagementViewModel : NotificationObject
    {
        #region 参数
        /// <summary>
        /// UpdateCost and DeleteCost act on the CostData rows whose IsSelected column is true,
        /// while AddCost works from the service type row in Row instead.
        /// </summary>
        public DelegateCommand UpdatCosteCommand { get; private set; }
        public DelegateCommand DeleteCostCommand { get; private set; }
        public DelegateCommand AddCostCommand { get; private set; }


        public DelegateCommand AddCommand { get; private set; }

        public DelegateCommand DeleteCommand { get; private set; }

        public DelegateCommand QueryCommand { get; private set; }

        public DelegateCommand SaveCommand { get; private set; }

        public DelegateCommand SelectionChangeCommand { get; private set; }
        /// <summary>
        /// Unlike the commands, this is a plain delegate that takes the search text as its
        /// argument; the constructor points it at Search, and its public setter lets callers
        /// replace it.
        /// </summary>
        public System.Action<string> SearchAction { get; set; }

        public DelegateCommand UploadCommand { get; private set; }

        public DelegateCommand DownloadCommand { get; private set; }

        public DelegateCommand RunCommand { get; private set; }

        public DelegateCommand SelectPriceCommand { get; private set; }



        /// <summary>
        /// UpdateCost and DeleteCost pass each row's IsSelected value through bool.Parse, so every
        /// row needs that column; SelectCost fills the table using the
        /// DataColumnUtils.IsSelectedDefaultFalse option.
        /// </summary>
        private DataTable _costData;
        public DataTable CostData
        {
            get { return _costData; }
            set { _costData = value; base.RaisePropertyChanged("CostData"); }
        }
        private DataRowView _costRow;
        public DataRowView CostRow
        {
            get { return _costRow; }
            set { _costRow = value; base.RaisePropertyChanged("CostRow"); }
        }

        /// <summary>
        /// Mirrors the PRICE_CHECK column as SelectionChange reads it, and Save sends it back as 1
        /// when true and 0 when false.
        /// </summary>
        private bool _isCheck;
        public bool IsCheck
        {
            get { return _isCheck; }
            set { _isCheck = value; base.RaisePropertyChanged("IsCheck"); }
        }


        /// <summary>
        /// Set once in the constructor from the W_ServiceType permission, and ServiceTypeAuth holds
        /// the matching visibility text for bindings.
        /// </summary>
        private bool _isDisplayM;
        public bool IsDisplayM
        {
            get { return _isDisplayM; }
            set { _isDisplayM = value; base.RaisePropertyChanged("IsDisplayM"); }
        }

        private string _serviceTypeAuth;
        public string ServiceTypeAuth
        {
            get { return _serviceTypeAuth; }
            set { _serviceTypeAuth = value; base.RaisePropertyChanged("ServiceTypeAuth"); }
        }
        private DataTable _data;
        public DataTable Data
        {
            get { return _data; }
            set { _data = value; base.RaisePropertyChanged("Data"); }
        }

        private DataRowView _row;
        public DataRowView Row
        {
            get { return _row; }
            set { _row = value; base.RaisePropertyChanged("Row"); }
        }

        /// <summary>
        /// Query, Search and Add set this to 0 so the bound grid moves its selection to the first
        /// row.
        /// </summary>
        private int? _selectedIndex;
        public int? SelectedIndex
        {
            get { return _selectedIndex; }
            set { _selectedIndex = value; base.RaisePropertyChanged("SelectedIndex"); }
        }

        /// <summary>
        /// A null Id marks the edited row as unsaved, which sends Save to addType and makes Delete
        /// only remove the row locally.
        /// </summary>
        private int? _id;
        public int? Id
        {
            get { return _id; }
            set { _id = value; base.RaisePropertyChanged("Id"); }
        }
        /// <summary>
        /// Holds the full list of price options, while PriceData holds the list shown; SelectPrice
        /// filters the first into the second.
        /// </summary>
        private List<Price> _savePrice;
        public List<Price> SavePrice
        {
            get { return _savePrice; }
            set { _savePrice = value; base.RaisePropertyChanged("SavePrice"); }
        }

        private List<Price> _priceData;
        public List<Price> PriceData
        {
            get { return _priceData; }
            set { _priceData = value; base.RaisePropertyChanged("PriceData"); }
        }

        private string _priceName;
        public string PriceName
        {
            get { return _priceName; }
            set { _priceName = value; base.RaisePropertyChanged("PriceName"); }
        }

        /// <summary>
        /// Query assigns this from each loaded row in turn, so after its loop it holds the last
        /// row's PRICE_ID until SelectionChange sets it again from the selected row.
        /// </summary>
        private int? _priceId;
        public int? PriceId
        {
            get { return _priceId; }
            set { _priceId = value; base.RaisePropertyChanged("PriceId"); }
        }

        private bool _isDropDownOpen;
        public bool IsDropDownOpen
        {
            get { return _isDropDownOpen; }
            set { _isDropDownOpen = value; base.RaisePropertyChanged("IsDropDownOpen"); }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; base.RaisePropertyChanged("Name"); }
        }

        private string _code;
        public string Code
        {
            get { return _code; }
            set { _code = value; base.RaisePropertyChanged("Code"); }
        }

        private string _mm;
        public string Mm
        {
            get { return _mm; }
            set { _mm = value; base.RaisePropertyChanged("Mm"); }
        }

        private int? _serviceProviderId;
        public int? ServiceProviderId
        {
            get { return _serviceProviderId; }
            set { _serviceProviderId = value; base.RaisePropertyChanged("ServiceProviderId"); }
        }


        /// <summary>
        /// Its PropertyList sets which keys are read from and written to the API_CONFIG JSON;
        /// SelectionChange sets it to null when no row is selected.
        /// </summary>
        private ServiceProviderConnectionMessage _serviceProviderConnectionMessage;
        public ServiceProviderConnectionMessage ServiceProviderConnectionMessage
        {
            get { return _serviceProviderConnectionMessage; }
            set { _serviceProviderConnectionMessage = value; base.RaisePropertyChanged("ServiceProviderConnectionMessage"); }
        }

        /// <summary>
        /// Holds the inputs Run sends to the cost calculation and receives the calculated Price;
        /// Upload and SelectionChange set its Path.
        /// </summary>
        private PriceList _priceList;
        public PriceList PriceList
        {
            get { return _priceList; }
            set { _priceList = value; base.RaisePropertyChanged("PriceList"); }
        }
        #endregion

        public ServiceTypeManagementViewModel()
        {
            // The W_ServiceType permission decides once, at construction, whether the editing
            // parts are shown; the flag is not checked again later.
            IsDisplayM = Proxy.UserPermition.HasPermition("W_ServiceType");
            if (IsDisplayM)
            {
                ServiceTypeAuth = "Visible";

            }
            else
            {
                ServiceTypeAuth = "Collapsed";
            }

            UpdatCosteCommand = new DelegateCommand(UpdateCost);
            DeleteCostCommand = new DelegateCommand(DeleteCost);
            AddCostCommand = new DelegateCommand(AddCost);
            AddCommand = new DelegateCommand(Add);
            DeleteCommand = new DelegateCommand(Delete);
            QueryCommand = new DelegateCommand(Query);
            SaveCommand = new DelegateCommand(Save);
            SelectionChangeCommand = new DelegateCommand(SelectionChange);
            SearchAction = new Action<string>(Search);
            UploadCommand = new DelegateCommand(Upload);
            DownloadCommand = new DelegateCommand(Down);
            RunCommand = new DelegateCommand(Run);
            SelectPriceCommand = new DelegateCommand(SelectPrice);
            // Created here so that Run, Upload and SelectionChange can use PriceList members
            // without checking for null.
            PriceList = new PriceList();
        }

        /// <summary>
        /// 添加
        /// </summary>
        public void AddCost()
        {
            AddCostWindow AddCost = new AddCostWindow();
            // A row inserted by Add has no ID yet, so cost entries can only be attached to a
            // service type that has been saved and reloaded.
            if (Row == null || Proxy.Converter.Convert<int?>(Row["ID"]) == null)
            {
                MessageBox.Show(Proxy.Language.Get("Lang.Alert.FirstAdd", "Lang.Enum.OrderEditField.2"));
                return;
            }
            (AddCost.DataContext as AddCostViewModel).ServeTypeId = Proxy.Converter.Convert<int?>(Row["ID"]);
            (AddCost.DataContext as AddCostViewModel).OperType = "Add";
            AddCost.ShowDialog();
            // CostData is reloaded only when the dialog ends with DialogResult false; a result of
            // true leaves the shown list unchanged.
            if (AddCost.DialogResult == false)
            {
                SelectCost(Proxy.Converter.Convert<int>(Row["ID"]));
            }
        }

        /// <summary>
        /// 查询明细
        /// </summary>
        public DataTable SelectCost(int? sid)
        {
            // Joins each cost entry to its price to show the price name, and decode turns type 1
            // and type 2 into labels, leaving TYPE null for other values; for example, a sid of 7
            // gives the filter c.SERVICE_TYPE_ID=7.
            string strSQL = string.Format(
                @"Select c.ID,c.Service_Type_Id,c.name,decode(c.type,1,'成本表',2,'公式') TYPE,
                p.name p_Name,c.COST_FORMULA from t_cost_config c left join t_price p on c.price_id=p.id
                where c.SERVICE_TYPE_ID={0} ", sid
                );
            CostData = Proxy.DataRequest
                .Query(strSQL, DataColumnUtils.IsSelectedDefaultFalse);
            return CostData;
        }


        /// <summary>
        /// 修改成本配置
        /// </summary>
        public void UpdateCost()
        {
            // With no cost list loaded, the command ends without any message.
            if (CostData == null)
            {
                return;
            }
            if (CostData.Rows == null)
            {
                return;
            }
            // Several rows may be checked; any checked row of the cost-table type stops the whole
            // edit before the dialog opens.
            List<DataRow> dr = CostData.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()) == true).ToList();
            if (dr.Count > 0)
            {
                foreach (DataRow drr in dr)
                {
                    // Entries of the cost-table type cannot be edited from here. This compares with
                    // the fixed type label from SelectCost's decode, whatever the UI language.
                    if (drr["TYPE"].ToString().Equals("成本表"))
                    {
                        MessageBox.Show(Proxy.Language.Get("Lang.Alert.CannotUpdate", "Lang.Permission.R_Price"));
                        return;
                    }
                }
                // Once the type check passes, only the first checked row is opened for editing,
                // and any other checked rows are ignored.
                AddCostWindow AddCost = new AddCostWindow();
                (AddCost.DataContext as AddCostViewModel).ServeTypeId = Proxy.Converter.Convert<int?>(dr[0]["SERVICE_TYPE_ID"]);
                (AddCost.DataContext as AddCostViewModel).CostId = Proxy.Converter.Convert<int?>(dr[0]["ID"]);
                (AddCost.DataContext as AddCostViewModel).OperType = "Mod";
                AddCost.ShowDialog();
                // Reloads through the edited row's own SERVICE_TYPE_ID instead of Row, so the list
                // refreshes for the type the entry belongs to.
                if (AddCost.DialogResult == false)
                {
                    SelectCost(Proxy.Converter.Convert<int>(dr[0]["SERVICE_TYPE_ID"]));
                }
            }
            else
            {
                MessageBox.Show(Proxy.Language.Get("Lang.PleaseCheckTheSata"));
            }
        }




        /// <summary>
        /// 删除选中成本配置
        /// </summary>
        public void DeleteCost()
        {
            try
            {
                // Any exception in this method, including one raised while reading a CostData that
                // was never loaded, ends in the outer catch, which shows its message.
                List<string> Ids = CostData.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()) == true).Select(i => { return i["ID"].ToString(); }).ToList();
                if (Ids.Count > 0)
                {
                    if (MessageBox.Show(Proxy.Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.AllocationCost"), Proxy.Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        // The request body is a JSON array of single-key objects; for example,
                        // checked IDs "3" and "8" produce [{"id":3},{"id":8}].
                        List<object> paramList = new List<object>();
                        foreach (string id in Ids)
                        {
                            Dictionary<string, long> param = new Dictionary<string, long>();
                            param.Add("id", long.Parse(id.ToString()));
                            paramList.Add(param);
                        }
                        try
                        {
                            //调用后台操作
                            string strParam = JsonConvert.SerializeObject(paramList);
                            var result = Proxy.DataRequest.Post<int?>("/cost/deleteConfig", strParam);
                            if (result.Status == "success")
                            {
                                Primary.Utils.Toast.Show(Proxy.Language.Get("Lang.DeleteSuccess"));
                                // Every row of CostData shares one SERVICE_TYPE_ID because
                                // SelectCost filters on a single type, so the first row gives the
                                // type to reload.
                                SelectCost(Proxy.Converter.Convert<int?>(CostData.Rows[0]["SERVICE_TYPE_ID"]));
                            }
                            else
                            {
                                MessageBox.Show(Proxy.Language.Get("Lang.DeleteFailed") + " " + result.Message);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                            return;
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 过滤报价单
        /// </summary>
        private void SelectPrice()
        {
            // An empty PriceName restores the full list without opening the drop-down. Otherwise
            // names are matched with a case-sensitive substring test; for example, "Ai" keeps
            // "Air" but not "air" or "Sea". If SavePrice is null, the exception is caught and its
            // message shown.
            try
            {
                if (string.IsNullOrEmpty(PriceName))
                {
                    PriceData = SavePrice;
                    return;
                }
                PriceData = SavePrice.Where(p => p.Name.Contains(PriceName)).ToList();
                IsDropDownOpen = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 计算成本
        /// </summary>
        private void Run()
        {
            // Row?[...] makes a missing selection convert to null, so it is handled the same way
            // as an unsaved row.
            if (Proxy.Converter.Convert<int?>(Row?["ID"]) == null)
            {
                MessageBox.Show(Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                return;
            }
            string path = Proxy.Converter.Convert<string>(Row["COST_PRICE_PATH"]);
            // An empty COST_PRICE_PATH means no price sheet is recorded for this type; Upload is
            // what records one, through updateType.
            if (path=="")
            {
                MessageBox.Show(Proxy.Language.Get("Lang.NoCostPrice"));
                return;
            }
            // The server receives the sheet path together with the shipment inputs from PriceList,
            // under these exact JSON property names, and returns the cost as text in Data, which
            // is converted to a nullable decimal.
            var param = new
            {
                path = path,
                weight = PriceList.Weight,
                des = PriceList.Des,
                city = PriceList.City,
                postCode = PriceList.PostCode,
                totalValue = PriceList.TotalValue,
                length= PriceList.Length,
                width= PriceList.Width,
                height= PriceList.Height
            };
            try
            {
                //调用后台成本计算
                string strParam = JsonConvert.SerializeObject(param);
                var result = Proxy.DataRequest.Post<string>("/serviceProvider/calculateCost", strParam);
                if (result.Status == "success")
                {
                    PriceList.Price =Proxy.Converter.Convert<decimal?>(result.Data);
                }
                else
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.ExcuteFailed") + " " + result.Message);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 下载报价单
        /// </summary>
        private void Down()
        {
            var id = Proxy.Converter.Convert<int?>(Row?["ID"]);
            if (id == null)
            {
                MessageBox.Show(Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                return;
            }
            try
            {
                var param = new
                {
                    id = id
                };
                try
                {
                    string strParam = JsonConvert.SerializeObject(param);
                    // On success, Data carries the whole price sheet file encoded as a Base64
                    // string.
                    var result = Proxy.DataRequest.Post<string>("/serviceProvider/downloadPrice", strParam);
                    if (result.Status == "success")
                    {
                        try
                        {
                            // The suggested file name is the type's NAME followed by .xlsx,
                            // whatever format the server-side file has.
                            System.Windows.Forms.SaveFileDialog save = new System.Windows.Forms.SaveFileDialog()
                            {
                                Filter = "Excel文件|*.xls;*.xlsx",
                                RestoreDirectory = true,
                                FileName = Proxy.Converter.Convert<string>(Row["NAME"]) + ".xlsx"
                            };
                            if (save.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                // FileMode.CreateNew throws if the file already exists, so a file
                                // that the user chose to overwrite is deleted first.
                                if (File.Exists(save.FileName))
                                {
                                    File.Delete(save.FileName);
                                }
                                byte[] bt = Convert.FromBase64String(result.Data.ToString());
                                FileStream fs = new FileStream(save.FileName, FileMode.CreateNew);
                                fs.Write(bt, 0, bt.Length);
                                fs.Close();
                                // Process.Start with a file path opens the file in the application
                                // that Windows associates with its extension.
                                if (MessageBox.Show(Proxy.Language.Get("Lang.DownloadCompletedOpenNow"), Proxy.Language.Get("Lang.Title.Alert"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    System.Diagnostics.Process.Start(save.FileName);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(Proxy.Language.Get("Lang.DownloadFailed") + ex.Message);
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show(Proxy.Language.Get("Lang.DownloadFailed") + " " + result.Message);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Proxy.Language.Get("Lang.DownLoadError") + ex.Message);
            }
        }

        /// <summary>
        /// 上传报价单
        /// </summary>
        private void Upload()
        {
            var id = Proxy.Converter.Convert<int?>(Row?["ID"]);
            if (id == null)
            {
                MessageBox.Show(Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                return;
            }
            OpenFileDialog openFile = new OpenFileDialog
            {
                Filter = "Excel文件|*.xls;*.xlsx"
            };
            string fileName = "";
            if (openFile.ShowDialog() == true)
            {
                fileName = openFile.FileName;
            }
            // Cancelling the dialog leaves fileName empty, so nothing is read or sent.
            if (fileName == "") return;
            // The file is read and Base64-encoded on the calling thread before the worker starts,
            // and it is always named NAME plus .xlsx on the server, even when an .xls file was
            // chosen.
            var param = new
            {
                fileName = Proxy.Converter.Convert<string>(Row["NAME"]) + ".xlsx",
                fileData = Convert.ToBase64String(File.ReadAllBytes(fileName))
            };
            string strParam = JsonConvert.SerializeObject(param);
            // Runs on a background thread so the network calls do not block the UI, and
            // IsBackground keeps it from holding the process open.
            new Thread(() =>
            {
                // At most two attempts are made, and only an exception leads to a retry, after a
                // 500 ms pause; a non-success status shows a message and then reaches the break
                // after the try. If both attempts throw, the loop ends and the errors are only
                // written to the console.
                for (int i = 0; i < 2; i++)
                {
                    try
                    {
                        var result = Proxy.DataRequest.Post<string>("/serviceProvider/addCostPrice", strParam);
                        if (result.Status == "success")
                        {
                            // The second call saves the server path returned by the upload on this
                            // service type, sending only the id and the path.
                            var updateParam = new
                            {
                                id = id,
                                path = result.Data
                            };
                            string strupdateParam = JsonConvert.SerializeObject(updateParam);
                            var updateResult = Proxy.DataRequest.Post<string>("/serviceProvider/updateType", strupdateParam);
                            if (updateResult.Status == "success")
                            {
                                // PriceList.Path is updated here, but the Row column
                                // COST_PRICE_PATH is not; Run reads Row, so it sees the new path
                                // once the types are reloaded.
                                PriceList.Path = result.Data;
                                Primary.Utils.Toast.Show(Proxy.Language.Get("Lang.UploadSuccess"));
                                break;
                            }
                            else
                            {
                                MessageBox.Show(Proxy.Language.Get("Lang.UploadFailed"));
                                break;
                            }
                        }
                        else
                        {
                            MessageBox.Show(Proxy.Language.Get("Lang.UploadFailed"));
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        Thread.Sleep(500);
                        continue;
                    }
                    break;
                }
            })
            {
                IsBackground = true
            }.Start();
        }

        /// <summary>
        /// 查找
        /// </summary>
        public void Query()
        {
            // Loads every service type ordered by name, with the same columns Search uses and
            // SelectionChange reads.
            try
            {
                //构造查询语句
                string sql = @"
                        select t.id,
                               t.name,
                               t.memo,
                               t.api_code,
                               t.api_config,
                               t.service_provider_id,
                               t.cost_price_path,
                               t.price_check,
                               t.price_id
                          from t_service_type t order by t.name
                        ";
                Data = Proxy.DataRequest.Query(sql);
                // If Data has no rows, PriceId keeps its previous value.
                foreach (DataRow dr in Data.Rows)
                {
                    PriceId = Proxy.Converter.Convert<int?>(dr["PRICE_ID"]);
                }

                //执行后选中第一行，并触发SelectionChanged以加载其他数据

                //首行选定
                SelectedIndex = 0;
                // SelectionChange reads Row, so the edit fields follow whichever row the view has
                // bound to Row when this call runs.
                SelectionChange();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 搜索
        /// </summary>
        public void Search(string str)
        {
            // An empty search text gives "where 1=1", which returns every row. Otherwise single
            // quotes are doubled inside a LIKE pattern; for example, O'Neil becomes like
            // '%O''Neil%'. Unlike Query, the results are not ordered.
            string crit = "";
            if (string.IsNullOrEmpty(str))
            {
                crit = "where 1=1";
            }
            else
            {
                crit = string.Format("where t.name like '%{0}%'", str.Replace("'", "''"));
            }
            try
            {
                //构造查询语句
                string sql = string.Format(@"
                        select t.id,
                               t.name,
                               t.memo,
                               t.api_code,
                               t.api_config,
                               t.service_provider_id,
                               t.cost_price_path,
                               t.price_check,
                               t.price_id
                          from t_service_type t {0}", crit);
                Data = Proxy.DataRequest.Query(sql);
                //执行后选中第一行，并触发SelectionChanged以加载其他数据

                //首行选定
                SelectedIndex = 0;
                SelectionChange();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public void Add()
        {
            // The new row has only its Name set and no ID, so once it is selected Id becomes null
            // and Save takes the addType branch.
            DataRow dr = Data.NewRow();
            dr["Name"] = Proxy.Language.Get("Lang.NewItem");
            Data.Rows.InsertAt(dr, 0);
            SelectedIndex = 0;
        }

        public void Delete()
        {
            // An unsaved row exists only in Data, so it is removed locally without asking or
            // calling the server; with no Id and no Row, nothing happens.
            if (Id == null && Row != null)
            {
                Data.Rows.Remove(Row.Row);
                return;

            }
            if (Id != null)
            {
                if (MessageBox.Show(Proxy.Language.Get("Lang.Tips.ConfirmDelete", "Lang.ServiceType"), Proxy.Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                    // The server expects an array here as well, so the single id is wrapped in a
                    // one-item list, for example [{"id":12}].
                    var param = new
                    {
                        id = Id
                    };
                    List<object> paramList = new List<object>();
                    paramList.Add(param);
                    string strParam = JsonConvert.SerializeObject(paramList);
                    var result = Proxy.DataRequest.Post<int?>("/serviceProvider/deleteType", strParam);
                    if (result.Status == "success")
                    {
                        Primary.Utils.Toast.Show(Proxy.Language.Get("Lang.DeleteSuccess"));
                        Query();
                    }
                    else
                    {
                        MessageBox.Show(Proxy.Language.Get("Lang.DeleteFailed") + " " + result.Message);
                    }
                }
            }
        }



        /// <summary>
        /// Creates the type when Id is null and updates it otherwise, then re-runs Query on
        /// success, which reloads the list and selects the first row again.
        /// </summary>
        public void Save()
        {
            // Clearing the price text unlinks the price, because PriceId is sent as null.
            if (string.IsNullOrEmpty(PriceName))
            {
                PriceId = null;
            }
            if (Id == null)
            {
                var param = new
                {
                    name = Proxy.Converter.Convert<string>(Name),
                    memo = Proxy.Converter.Convert<string>(Mm),
                    apiCode = Proxy.Converter.Convert<string>(Code),
                    apiConfig = getConfig(),
                    serviceProviderId = Proxy.Converter.Convert<int?>(ServiceProviderId),
                    priceCheck = IsCheck ? 1 : 0,
                    priceId = PriceId
                };
                // The name is required only when creating a type; the update branch sends whatever
                // Name holds.
                if (string.IsNullOrWhiteSpace(param.name))
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.Alert.Required", "Lang.ServiceType"));
                    return;
                }
                string strParam = JsonConvert.SerializeObject(param);
                var result = Proxy.DataRequest.Post<int?>("/serviceProvider/addType", strParam);
                if (result.Status == "success")
                {
                    Primary.Utils.Toast.Show(Proxy.Language.Get("Lang.SaveSuccess"));
                    Query();
                }
                else
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.SaveFailed") + " " + result.Message);
                }
                return;
            }
            else
            {
                // Updates always send status 1 along with the same fields as a create.
                var param = new
                {
                    id = Proxy.Converter.Convert<int?>(Id),
                    status = 1,
                    name = Proxy.Converter.Convert<string>(Name),
                    memo = Proxy.Converter.Convert<string>(Mm),
                    apiCode = Proxy.Converter.Convert<string>(Code),
                    apiConfig = getConfig(),
                    serviceProviderId = Proxy.Converter.Convert<int?>(ServiceProviderId),
                    priceCheck = IsCheck ? 1 : 0,
                    priceId = PriceId
                };
                if (param.id == null)
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.Alert.Select", "Lang.ServiceType"));
                    return;
                }
                string strParam = JsonConvert.SerializeObject(param);
                var result = Proxy.DataRequest.Post<int?>("/serviceProvider/updateType", strParam);
                if (result.Status == "success")
                {
                    Primary.Utils.Toast.Show(Proxy.Language.Get("Lang.SaveSuccess"));
                    Query();
                }
                else
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.SaveFailed") + " " + result.Message);
                }
                return;
            }

        }



        /// <summary>
        /// Copies the selected row into the edit fields, so it must run again whenever Row changes
        /// for the form to stay in step.
        /// </summary>
        public void SelectionChange()
        {
            if (Row != null)
            {
                Id = Proxy.Converter.Convert<int?>(Row["ID"]);
                Name = Proxy.Converter.Convert<string>(Row["NAME"]);
                Code = Proxy.Converter.Convert<string>(Row["API_CODE"]);
                Mm = Proxy.Converter.Convert<string>(Row["MEMO"]);
                ServiceProviderId = Proxy.Converter.Convert<int?>(Row["SERVICE_PROVIDER_ID"]);
                PriceList.Path = Proxy.Converter.Convert<string>(Row["COST_PRICE_PATH"]);
                PriceId = Proxy.Converter.Convert<int?>(Row["PRICE_ID"]);
                // Only a PRICE_CHECK value of 0 clears the box; for example, 1, 2 or a null value
                // all give true.
                int? i = Proxy.Converter.Convert<int?>(Row["PRICE_CHECK"]);
                if (i==0)
                {
                    IsCheck = false;
                }
                else
                {
                    IsCheck = true;
                }
                // API_CONFIG is expected to be a flat JSON object of string values, such as
                // {"user":"a","key":"b"}. Only keys named in PropertyList are used, and any extra
                // keys are ignored.
                var config = Proxy.Converter.Convert<string>(Row["API_CONFIG"]);
                if (!string.IsNullOrWhiteSpace(config))
                {
                    try
                    {
                        var propertyValues = JsonConvert.DeserializeObject<Dictionary<string, string>>(config);
                        // 配置属性
                        if (ServiceProviderConnectionMessage != null && ServiceProviderConnectionMessage.PropertyList != null && propertyValues != null)
                        {
                            foreach (var property in ServiceProviderConnectionMessage.PropertyList)
                            {
                                // A configured property name that is not a key in the stored
                                // API_CONFIG JSON gets a null value.
                                string value;
                                property.Value = propertyValues.TryGetValue(property.Name, out value) ? value : null;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A stored config that cannot be read clears the values of the previous
                        // row and shows the error.
                        ServiceProviderConnectionMessage?.PropertyList?.ForEach(property => property.Value = null);
                        MessageBox.Show(ex.Message);
                    }
                }
                else
                {
                    // clear value
                    // 配置属性
                    if (ServiceProviderConnectionMessage != null && ServiceProviderConnectionMessage.PropertyList != null)
                    {
                        foreach (var property in ServiceProviderConnectionMessage.PropertyList)
                        {
                            property.Value = null;
                        }
                    }

                }
            }
            else
            {
                // PriceId, IsCheck and PriceList.Path are not reset here, and the whole connection
                // message is dropped rather than having its values cleared.
                Id = null;
                Name = null;
                Code = null;
                Mm = null;
                ServiceProviderId = null;
                ServiceProviderConnectionMessage = null;
            }
        }

        /// <summary>
        /// Builds a JSON object from PropertyList names and values; for example, user="a" and
        /// key=null give {"user":"a","key":null}. A missing message or list gives "{}". Property
        /// names must be unique, because Dictionary.Add throws on a duplicate key.
        /// </summary>
        private string getConfig()
        {
            Dictionary<string, string> propertyValues = new Dictionary<string, string>();
            if (ServiceProviderConnectionMessage != null && ServiceProviderConnectionMessage.PropertyList != null)
            {
                foreach (var property in ServiceProviderConnectionMessage.PropertyList)
                {
                    propertyValues.Add(property.Name, property.Value);
                }
            }
            return JsonConvert.SerializeObject(propertyValues);
        }
    }
}
