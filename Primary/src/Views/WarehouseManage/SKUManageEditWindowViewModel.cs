/*
 * Backs a dialog that adds, modifies or views one SKU (goods) record. The opener sets MenuType to
 * "Add", "Mod" or "View" and, for the last two, Row with a G_ID column, before LoadedCommand runs.
 * Load then calls DataInit, which reads the goods row joined to its client and copies each column
 * into the bindable properties that Save later reads. ClientCommand fills ClientId and ClientName
 * from a picker. SaveCommand validates those properties and posts them as a one-item list to
 * "/sku", closing the dialog through DialogResult.
 */
using Primary.Views.WIN;
using System;
using System.Data;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System.Windows;
using Primary.Models;
using Newtonsoft.Json;
using Primary.Utils;
using System.Collections.Generic;

namespace Primary.Views.WarehouseManage
{
    /// <summary>
    /// Row is read only for G_ID; every other form value lives in its own property, so edits never
    /// write back into the caller's DataRow.
    /// </summary>
    class SKUManageEditWindowViewModel:NotificationObject
    {
        public DelegateCommand LoadedCommand { get; set; }

        public DelegateCommand ClientCommand { get; set; }

        public DelegateCommand<Window> SaveCommand { get; set; }

        public DelegateCommand<Window> CancelCommand { get; set; }

        /// <summary>
        /// Starts as a fresh instance so Load can set OkVisibility without a null check; replacing
        /// the whole object raises "Permition" so listeners pick up the new instance.
        /// </summary>
        private MenuPermition _permition = new MenuPermition();
        public MenuPermition Permition {
            get { return _permition; }
            set
            {
                _permition = value;
                this.RaisePropertyChanged("Permition");
            }
        }

        /// <summary>
        /// Supplied by the opener; DataInit uses G_ID to look up the stored item and Save sends it
        /// as id. A null Row makes Save's id null, which the "Add" branch requires and the "Mod"
        /// branch refuses.
        /// </summary>
        private DataRow _row;
        /// <summary>
        /// 编辑对象
        /// </summary>
        public DataRow Row
        {
            get { return _row; }
            set
            {
                _row = value;
                this.RaisePropertyChanged("Row");
            }
        }

        /// <summary>
        /// Mode string compared with case-sensitive Equals: Load checks "Mod" and "View", Client
        /// checks "Mod", Save checks "Add" and "Mod". A value like "mod" matches none of them.
        /// </summary>
        private string _menutype;
        public string MenuType
        {
            get { return _menutype; }
            set
            {
                _menutype = value;
                this.RaisePropertyChanged("MenuType");
            }
        }

        private string _clientName;
        public string ClientName
        {
            get { return _clientName; }
            set
            {
                _clientName = value;
                this.RaisePropertyChanged("ClientName");
            }
        }

        /// <summary>
        /// ClientId is the client value Save validates and posts; ClientName is set alongside it by
        /// DataInit and Client but is not part of the saved object.
        /// </summary>
        private int? _clientId;
        public int? ClientId
        {
            get { return _clientId; }
            set
            {
                _clientId = value;
                this.RaisePropertyChanged("ClientId");
            }
        }

        private bool _readonly;
        /// <summary>
        /// 是否只读
        /// </summary>
        public bool ReadOnly
        {
            get { return _readonly; }
            // The setter ignores the incoming value and always stores true.
            set { _readonly = true; this.RaisePropertyChanged("ReadOnly"); }
        }

        public SKUManageEditWindowViewModel()
        {
            this.LoadedCommand = new DelegateCommand(Load);
            this.ClientCommand = new DelegateCommand(Client);
            this.SaveCommand = new DelegateCommand<Window>(Save);
            this.CancelCommand = new DelegateCommand<Window>(Cancel);
        }

        private void Load()
        {
            // MenuType must be set before the window loads; a null MenuType throws here. "Mod" and
            // "View" both load the stored item, "View" also hides the OK button, and any other
            // value such as "Add" leaves the form empty.
            if (MenuType.Equals("Mod"))
            {
                DataInit();
            }
            if (MenuType.Equals("View"))
            {
                Permition.OkVisibility = Visibility.Collapsed;
                DataInit();
            }
        }

        /// <summary>
        /// Expects QueryDictionary to return the single joined row keyed by upper-case column name,
        /// with the client name under its alias CNAME. Any exception, such as no row or a missing
        /// key, is caught with no message. Properties assigned before the failure keep their new
        /// values, and the rest keep what they had.
        /// </summary>
        private void DataInit()
        {
            // With no Row, "Mod" and "View" both open with an empty form and ReadOnly left false.
            if (Row!=null)
            {
                // The form is made read-only before the query, so it stays read-only even if
                // loading the item fails.
                ReadOnly = true;

                try
                {
                    // G_ID is converted to int and placed into the SQL text rather than passed as
                    // a parameter.
                    var item = DataRequest.QueryDictionary(String.Format($"select g.*,c.name cname from T_GOODS g,t_client c  where g.client_id = c.id and " +
                                                                                   $" g.id = {Converter.Convert<int>(Row["G_ID"])}"));
                    // The client columns are copied first, so a failure on a later column still
                    // leaves the client fields filled.
                    ClientId = Converter.Convert<int?>(item["CLIENT_ID"]);
                    ClientName = Converter.Convert<string>(item["CNAME"]);
                    Charged = Converter.Convert<int?>(item["CHARGED"]);
                    DeclareValue = Converter.Convert<double?>(item["DECLARE_VALUE"]);
                    GoodsCnName = Converter.Convert<string>(item["GOODS_CN_NAME"]);
                    GoodsEnName = Converter.Convert<string>(item["GOODS_EN_NAME"]);
                    HsCode = Converter.Convert<string>(item["HS_CODE"]);
                    Weight = Converter.Convert<double?>(item["WEIGHT"]);
                    Mark = Converter.Convert<string>(item["MARK"]);
                    Sku = Converter.Convert<string>(item["SKU"]);
                    Status = Converter.Convert<int?>(item["STATUS"]);
                    Memo = Converter.Convert<string>(item["MEMO"]);
                }
                catch (Exception)
                {
                }
                
            }
        }

        /// <summary>
        /// Opens a modal client picker and copies the chosen client into ClientId and ClientName. A
        /// null MenuType throws here, as it does in Load.
        /// </summary>
        private void Client()
        {
            //修改状态不能调用  
            if (MenuType.Equals("Mod"))
            {
                // Only "Mod" returns early, so the picker still opens in "View" and "Add" modes.
                return;
            }

            try
            {
                ClientSelectWindow win = new ClientSelectWindow();
                // ClientId and ClientName change only when the picker reports OK; cancelling keeps
                // the previous client.
                if (win.ShowDialog() == true)
                {
                    ClientId = win.ClientId;
                    ClientName = win.ClientName;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
     

        }

        /// <summary>
        /// Sku through Memo are plain notifying properties that hold the form values. Each setter
        /// raises a change notification under its own name, and Save reads them directly.
        /// </summary>
        private string _sku;
        public string Sku
        {
            get { return _sku; }
            set
            {
                _sku = value;
                this.RaisePropertyChanged("Sku");
            }
        }

        private string _goodsCnName;
        public string GoodsCnName
        {
            get { return _goodsCnName; }
            set
            {
                _goodsCnName = value;
                this.RaisePropertyChanged("GoodsCnName");
            }
        }

        private string _goodsEnName;
        public string GoodsEnName
        {
            get { return _goodsEnName; }
            set
            {
                _goodsEnName = value;
                this.RaisePropertyChanged("GoodsEnName");
            }
        }

        private double? _declareValue;
        public double? DeclareValue
        {
            get { return _declareValue; }
            set
            {
                _declareValue = value;
                this.RaisePropertyChanged("DeclareValue");
            }
        }

        private double? _weight;
        public double? Weight
        {
            get { return _weight; }
    set
    {
        _weight = value;
        this.RaisePropertyChanged("Weight");
    }
}

private string _mark;
public string Mark
{
    get { return _mark; }
    set
    {
        _mark = value;
                this.RaisePropertyChanged("Mark");
    }
}

private string _hsCode;
public string HsCode
{
    get { return _hsCode; }
    set
    {
        _hsCode = value;
                this.RaisePropertyChanged("HsCode");
    }
}

/// <summary>
/// Charged, HsCode, Mark and Memo are posted as they are, with no required-field check, so null
/// values are sent.
/// </summary>
private int? _charged;
public int? Charged
{
    get { return _charged; }
    set
    {
        _charged = value;
                this.RaisePropertyChanged("Charged");
    }
}

/// <summary>
/// New items start with status 1 unless DataInit loads a stored status.
/// </summary>
private int? _status = 1;
public int? Status
{
    get { return _status; }
    set
    {
        _status = value;
                this.RaisePropertyChanged("Status");
    }
}

private string _memo;
public string Memo
{
    get { return _memo; }
    set
    {
        _memo = value;
                this.RaisePropertyChanged("Memo");
    }
}

private void Save(Window win)
{

    // The anonymous object's property names become the JSON keys. Row?["G_ID"] yields null when
    // Row is null. For example, "Add" with no Row gives id null and posts, while "Mod" with G_ID
    // 42 gives id 42 and posts.
    var row = new
    {
        id = Converter.Convert<int?>(Row?["G_ID"]),
        clientId=ClientId,
        sku=Sku,
        goodsCnName = GoodsCnName,
        goodsEnName = GoodsEnName,
        declareValue = DeclareValue,
        weight = Weight,
        mark = Mark,
        hsCode = HsCode,
        charged = Charged,
        status = Status,
        memo=Memo
    };
    // Checks run in this order and stop at the first missing field, so the user sees one message
    // at a time.
    if (string.IsNullOrEmpty(row.sku))
    {
        MessageBox.Show(Language.Get("Lang.Sku")+Language.Get("Lang.IsRequired"));
        return;
    }
    // A sku made only of spaces passes the check above, because IsNullOrEmpty tests only for null
    // and zero length.
    if (!row.clientId.HasValue)
    {
        MessageBox.Show(Language.Get("Lang.ClientName") + Language.Get("Lang.IsRequired"));
        return;
    }

    if (string.IsNullOrEmpty(row.goodsCnName))
    {
                MessageBox.Show(Language.Get("Lang.GOODS_CN_NAME") + Language.Get("Lang.IsRequired"));
                return;
    }
    if (string.IsNullOrEmpty(row.goodsEnName))
    {
                MessageBox.Show(Language.Get("Lang.GoodsEnName") + Language.Get("Lang.IsRequired"));
                return;
    }
    if (!row.declareValue.HasValue)
    {
                MessageBox.Show(Language.Get("Lang.DeclaredValue") + Language.Get("Lang.IsRequired"));
                return;
    }

    if (!row.weight.HasValue)
    {
                MessageBox.Show(Language.Get("Lang.Weight") + Language.Get("Lang.IsRequired"));
                return;
    }
    try
    {

        // Only "Add" without an id and "Mod" with an id reach a post. Any other pairing, including
        // "View", falls through and leaves the dialog open with no message.
        if (MenuType.Equals("Add"))
        {
            if (!row.id.HasValue)
            {
                // JsonConvert keeps the property names exactly as written, so the keys are the
                // lower camelCase names declared in row.
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(new List<object>() { row});

                // Add and modify post the same one-item list to the same endpoint; only the
                // presence of id tells them apart.
                var result = DataRequest.Post<BatchResult>("/sku", json,300000);

                if (result.Status == "success")
                {
                    MessageBox.Show(Language.Get("Lang.AddSuccess"));
                    // Setting DialogResult to true closes the modal dialog, and the opener's
                    // ShowDialog returns true.
                    win.DialogResult = true;
                }
                else
                {
                            var message = "";
                            // This loop assumes result.Data is present on failure; each error's
                            // target is parsed as Target to label the message with its SKU.
                            foreach (var er in result.Data.errorList)
                    {
                                // If the target does not parse to an object, the null-conditional
                                // gives an empty SKU label, so the line begins with ":".
                                message += Primary.Utils.ObjectToJson.ToObject<Target>(er.target.ToString())?.sku + ":" + er.message + "\r\n";
                    }

                            MessageBox.Show(Language.Get("Lang.AddFailed") + "\r\n" + message);
                    // Setting DialogResult to false closes the dialog even on failure, so the user
                    // must reopen it to correct and retry.
                    win.DialogResult = false;
                }
            }
        }
        else if (MenuType.Equals("Mod"))
        {
            // Modifying needs the stored id taken from Row; without it nothing is posted.
            if (row.id.HasValue)
            {
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(new List<object>() { row});

                var result = DataRequest.Post<BatchResult>("/sku", json, 300000);
                if (result.Status == "success")
                {
                    MessageBox.Show(Language.Get("Lang.UpdateSuccess"));
                    win.DialogResult = true;
                }
                else
                {
                            var message = "";
                            // Same error formatting as the Add branch, with the same dependence on
                            // result.Data being present.
                            foreach (var er in result.Data.errorList)
                    {
                                message += Primary.Utils.ObjectToJson.ToObject<Target>(er.target.ToString())?.sku + ":" + er.message + "\r\n";
                    }

                            MessageBox.Show(Language.Get("Lang.UpdateFailed")+"\r\n"+ message);
                    win.DialogResult = false;
                }
                   
            }
        }
    }
    catch (Exception e)
    {
                // Failures from posting or from reading result.Data are logged to the console and
                // then rethrown to the command's caller; no message box is shown for them.
                Console.WriteLine(e);
                throw;
    }
}

/// <summary>
/// Closing a modal window without setting DialogResult makes ShowDialog return false, so the opener
/// treats Cancel like a failed save.
/// </summary>
private void Cancel(Window win)
{
    win.Close();
}
    }

    /// <summary>
    /// Holds button visibility for the edit dialog; both values start at Visible, the default of
    /// Visibility.
    /// </summary>
    public class MenuPermition : NotificationObject
    {

        /// <summary>
        /// Load collapses this in "View" mode so the record cannot be saved from a view-only
        /// dialog.
        /// </summary>
        private Visibility _okVisibility;
        public Visibility OkVisibility
        {
            get { return _okVisibility; }
            set
            {
                _okVisibility = value;
                this.RaisePropertyChanged("OkVisibility");
            }
        }

        private Visibility _cancelVisibility;
        public Visibility CancelVisibility
        {
            get { return _cancelVisibility; }
            set
            {
                _cancelVisibility = value;
                this.RaisePropertyChanged("CancelVisibility");
            }
        }
    }

/// <summary>
/// Shape of one SKU row as echoed back in batch error targets; only sku is read here.
/// </summary>
class Target
{
    public int id { get; set; }
    public int clientId { get; set; }
    public string groupId { get; set; }
    public string goodsCnName { get; set; }
    public string goodsEnName { get; set; }
    public string goodsImg { get; set; }
    public string goodsUrl { get; set; }
    public string goodsDir { get; set; }
    public string hsCode { get; set; }
    public string sku { get; set; }
    public decimal? declareValue { get; set; }
    public double weight { get; set; }
    public int charged { get; set; }
    public int status { get; set; }
    public string memo { get; set; }
    public string mark { get; set; }
    public string param { get; set; }
    public string createUser { get; set; }
    public string createDate { get; set; }
    public string modifyUser { get; set; }
    public string modifyDate { get; set; }
    public string inventoryQty { get; set; }
    public string length { get; set; }
    public string width { get; set; }
    public string height { get; set; }
}

}
