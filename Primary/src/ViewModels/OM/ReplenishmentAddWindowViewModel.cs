/*
 * Backs a dialog for adding or editing a replenishment charge on a client's waybill. The Loaded
 * command fills the type list from the charge table and, when a Row is supplied, copies its fields
 * into the bound properties. Typing a waybill number looks up the order's client and fills the
 * client fields, and the client command lets the user pick a client through a selection dialog
 * instead. Save checks the required fields, serializes them to JSON and posts them to the add or
 * update endpoint chosen by OperType, then closes the window through its DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.Views.WIN;

namespace Primary.ViewModels.OM
{
    /// <summary>
    /// Every bound property raises its change notification from its setter, so values assigned from
    /// code also refresh the view.
    /// </summary>
    class ReplenishmentAddWindowViewModel:NotificationObject
    {
        #region 属性

        public DelegateCommand TypesCommand { get; private set; }
        public DelegateCommand LoadedCommand { set; get; }

        public DelegateCommand ClientCommand { set; get; }

        public DelegateCommand<Window> SaveCommand { set; get; }

        public DelegateCommand<Window> CancelCommand { set; get; }

        public DelegateCommand<string> MenuCommand { set; get; }
        /// <summary>
        /// Held as text and posted as typed; it is shown only while IsVisible is Visible.
        /// </summary>
        public string weight;

        public string Weight
        {
            get { return weight; }
            set
            {
                weight = value;
                RaisePropertyChanged("Weight");
            }
        }

        /// <summary>
        /// Starts Collapsed and is switched by the Type setter and by Types.
        /// </summary>
        public Visibility _isVisible = Visibility.Collapsed;

        public Visibility IsVisible
        {
            set
            {
                _isVisible = value;
                RaisePropertyChanged("IsVisible");
            }
            get { return _isVisible; }
        }
        /// <summary>
        /// "Add" or "Mod" picks the endpoint in Save, and "Mod" also locks the client choice; it
        /// must be set before Client or Save runs, because Equals on a null value throws.
        /// </summary>
        public string OperType { set; get; }

        /// <summary>
        /// Filled by DataInit with the distinct non-empty charge types.
        /// </summary>
        private List<string> _repayType;

        public List<string> RepayType { set
            {
                _repayType = value;
                RaisePropertyChanged("RepayType");
            }
            get { return _repayType; }
           }

        #endregion
        #region 权限
        /// <summary>
        /// Visibility of the OK and Cancel buttons; both fields start as Visible, the default value
        /// of the enum.
        /// </summary>
        public class MenuPermition : NotificationObject
        {
            private Visibility _okVisibility;
            private Visibility _cancelVisibility;

            public Visibility OkVisibility
            {
                get { return _okVisibility; }
                set
                {
                    _okVisibility = value;
                    RaisePropertyChanged("OkVisibility");
                }
            }

            public Visibility CancelVisibility
            {
                get { return _cancelVisibility; }
                set
                {
                    _cancelVisibility = value;
                    RaisePropertyChanged("CancelVisibility");

                }
            }
        }
        /// <summary>
        /// Created up front so bindings to Permition's members have an object from the start.
        /// </summary>
        private MenuPermition _permition = new MenuPermition();
        public MenuPermition Permition
        {
            get { return _permition; }
            set
            {
                _permition = value;
                RaisePropertyChanged("Permition");
            }
        }
        #endregion


        /// <summary>
        /// 界面参数
        /// </summary>
        #region
        private int? _Id;

        /// <summary>
        /// Null for a new charge; filled from Row when editing and posted as id.
        /// </summary>
        public int? Id
        {
            get { return _Id; }
            set
            {
                _Id = value;
                RaisePropertyChanged("Id");
            }

        }


        /// <summary>
        /// Save refuses to post while this is null.
        /// </summary>
        private int? _ClientId;

        public int? ClientId
        {
            get { return _ClientId; }
            set
            {
                _ClientId = value;
                RaisePropertyChanged("ClientId");
            }

        }

        private string _ClientName;

        public string ClientName
        {
            get { return _ClientName; }
            set
            {
                _ClientName = value;
                RaisePropertyChanged("ClientName");
            }

        }

        private string _WaybillNum;

        public string WaybillNum
        {
            get { return _WaybillNum; }
            // Setting a non-empty number queries the order's client and overwrites ClientName and
            // ClientId; an empty or null value skips the lookup and leaves them as they were.
            set
            {
                _WaybillNum = value;
                if (!string.IsNullOrEmpty(_WaybillNum))
                {
                    // Joins orders to clients on client id, dropping clients whose feature equals
                    // 'test' in any letter case but keeping those with no feature; single quotes
                    // in the number are doubled so they stay inside the SQL literal.
                    var querySql = string.Format("select c.name,c.id,o.waybill_num from (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) c,t_order o where c.id=o.client_id and o.waybill_num='{0}'", _WaybillNum.Replace("'", "''"));
                    // The result is read by upper-case column keys; when it is null the client
                    // fields keep their current values.
                    var result = Core.Proxy.DataRequest.QueryDictionary(querySql);
                    if (result != null)
                    {
                        ClientName = Core.Proxy.Converter.Convert<string>(result["NAME"]);
                        ClientId = Core.Proxy.Converter.Convert<int?>(result["ID"]);
                    }
                }

                // Raised after the client fields, so their notifications arrive first.
                RaisePropertyChanged("WaybillNum");
            }

        }

        private double? _Amount;

        public double? Amount
        {
            get { return _Amount; }
            set
            {
                _Amount = value;
                RaisePropertyChanged("Amount");
            }

        }

        private string _Description;

        public string Description
        {
            get { return _Description; }
            set
            {
                _Description = value;
                RaisePropertyChanged("Description");
            }

        }

        private string _Type;

        public string Type
        {
            get { return _Type; }
            set
            {
                _Type = value;
                // Compared with the localized name, so the weight field appears for that type in
                // whatever language is active.
                if (_Type == Core.Proxy.Language.Get("Lang.WeightDifferenceFee"))
                {
                    IsVisible = Visibility.Visible;
                }
                else
                {
                    IsVisible = Visibility.Collapsed;
                }

                RaisePropertyChanged("Type");
            }

        }

        private string _ManagerName;

        public string ManagerName
        {
            get { return _ManagerName; }
            set
            {
                _ManagerName = value;
                RaisePropertyChanged("ManagerName");
            }

        }

        /// <summary>
        /// The record being edited; it must be assigned before the Loaded command runs, or the
        /// fields stay empty.
        /// </summary>
        private DataRow _row;

        public DataRow Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }

        }
        #endregion
        /// <summary>
        /// Each command is tied to one handler; the window passes itself as the parameter to Save
        /// and Cancel.
        /// </summary>
        public ReplenishmentAddWindowViewModel()
        {
            LoadedCommand =new DelegateCommand(DataInit); 
            ClientCommand = new DelegateCommand(Client);
            SaveCommand = new DelegateCommand<Window>(Save);
            CancelCommand = new DelegateCommand<Window>(Cancel);
            TypesCommand = new DelegateCommand(Types);
        }

        /// <summary>
        /// A null query result leaves RepayType unchanged; rows whose type converts to an empty
        /// string are skipped.
        /// </summary>
        private void DataInit()
        {
            var repaytypeTable = Core.Proxy.DataRequest.Query("select distinct(type) type from t_charge");
            if (repaytypeTable != null)
            {
                RepayType = new List<string>();
                foreach (DataRow row in repaytypeTable.Rows)
                {
                    if (Core.Proxy.Converter.Convert<string>(row["TYPE"]) != "")
                    {
                        RepayType.Add(Core.Proxy.Converter.Convert<string>(row["TYPE"]));
                    }
                }
            }

            if (Row != null)
            {
                ClientId = Core.Proxy.Converter.Convert<int?>(Row["CLIENT_ID"]);
                ClientName = Core.Proxy.Converter.Convert<string>(Row["CLIENT_NAME"]);
                // Assigned after ClientId and ClientName, so its setter's lookup may replace them
                // with the client found for the order.
                WaybillNum = Core.Proxy.Converter.Convert<string>(Row["WAYBILL_NUM"]);
                Amount = Core.Proxy.Converter.Convert<double?>(Row["AMOUNT"]);
                Description = Core.Proxy.Converter.Convert<string>(Row["DESCRIPTION"]);
                // Going through the property also sets IsVisible to match the loaded type.
                Type = Core.Proxy.Converter.Convert<string>(Row["TYPE"]); ;
                Weight = Core.Proxy.Converter.Convert<string>(Row["WEIGHT"]);
                ManagerName = Core.Proxy.Converter.Convert<string>(Row["MANAGER_NAME"]);
                Id = Core.Proxy.Converter.Convert<int?>(Row["ID"]);
            }
        }

        /// <summary>
        /// In "Mod" mode the client is fixed, so the picker is not opened.
        /// </summary>
        private void Client()
        {
            if (OperType.Equals("Mod"))
            {
                return;
            }
            try
            {
                var winSel = new ClientSelectWindow();
                if (winSel.ShowDialog() == true)
                {
                    ClientName = winSel.ClientName;
                    ClientId = winSel.ClientId;
                    // Read from the picker's returned row; any failure here or in the dialog is
                    // written to the console, and fields not yet assigned keep their earlier
                    // values.
                    ManagerName= winSel.ReturnRow["MANAGER_NAME"].ToString();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        private void Save(Window win)
        {
            // The JSON property names come from these member names, so the server receives id,
            // clientId, waybillNum and the rest as written.
            var model = new
            {
                id = Id,
                clientId = ClientId,
                waybillNum = WaybillNum,
                amount = Amount,
                type = Type,
                weight = Weight,
                managerId = ManagerName,
                description = Description,
                operType = 1 //录入方式 1）手动录入 2）人机发货时自动生成
            };

            // Only the first missing field is reported: with no client and an empty waybill
            // number, just the client message appears and nothing is posted.
            if (model.clientId == null)
            {
                System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Required", "Lang.ClientName"));
                return;
            }
            else if (String.IsNullOrEmpty(model.waybillNum))
            {
                System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Required", "Lang.WaybillNumber"));
                return;
            }
            else if (model.type == null)
            {
                System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.ReplenishmentType") + Core.Proxy.Language.Get("Lang.IsRequired"));
                return;
            }
            else if (model.amount == null)
            {
                System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.ReplenishmentAmount") + Core.Proxy.Language.Get("Lang.IsRequired"));
                return;
            }

            var postJson = JsonConvert.SerializeObject(model);
            try
            {
                // Any OperType other than "Add" or "Mod" passes the checks but posts nothing and
                // leaves the window open.
                if (OperType.Equals("Add"))
                {
                    var result = Core.Proxy.DataRequest.Post<string>("/charge/add", postJson);
                    if (result.Status == "success")
                    {
                        Toast.Show(Core.Proxy.Language.Get("Lang.AddSuccess"));
                        // Setting DialogResult on a window opened with ShowDialog closes it and
                        // returns this value to the caller.
                        win.DialogResult = true;
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.AddFailed") + ":" + result.Message);
                        // The failure is shown first, then the window closes with false.
                        win.DialogResult = false;
                    }
                }
                else if (OperType.Equals("Mod"))
                {
                    var result = Core.Proxy.DataRequest.Post<string>("/charge/update", postJson);
                    if (result.Status == "success")
                    {
                        Toast.Show(Core.Proxy.Language.Get("Lang.UpdateSuccess"));
                        win.DialogResult = true;
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.UpdateFailed") + ":" + result.Message);
                        win.DialogResult = false;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }

        }

        /// <summary>
        /// Closing without setting DialogResult makes ShowDialog return false for the caller.
        /// </summary>
        private void Cancel(Window win)
        {
            win.Close();
        }

        /// <summary>
        /// Applies the same visibility toggle as the Type setter, but compares the current Type
        /// with a fixed literal rather than the localized name.
        /// </summary>
        public void Types()
        {
            if (Type == "重量差异费")
            {
                IsVisible = Visibility.Visible;
            }
            else
            {
                IsVisible = Visibility.Collapsed;
            }
        }
    }
}
