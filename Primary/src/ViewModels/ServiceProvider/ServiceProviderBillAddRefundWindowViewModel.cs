/*
 * Backs a dialog that adds or edits one service-provider refund batch: header fields plus a
 * DataTable of refund items bound to the view. Init picks the mode. When RefundRow is set, it
 * copies the header from that row and calls Query to load the saved items in the background.
 * Otherwise it loads an empty table that has only the item columns. ImportDetail appends Excel
 * rows checked through GetOrderPrice, Cal sums the rows into the totals, and Delete drops checked
 * rows. Save posts header and items as JSON to the add or update endpoint, again chosen by whether
 * RefundRow is null.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows;


namespace Primary.ViewModels.ServiceProvider
{
  internal class ServiceProviderBillAddRefundWindowViewModel : NotificationObject
  {
    /// <summary>
    /// True while Query's background load is running; cleared when the worker completes.
    /// </summary>
    private bool _isLoading;
    /// <summary>
    /// The refund record being edited. Null means add mode, and Init, Save and Query each branch on
    /// it.
    /// </summary>
    private DataRowView _refundRow;
    private DataTable _dataTable;
    private DataRowView row;
    private int? refundId;
    private int? _serviceProviderId;
    /// <summary>
    /// Defaults to the local time when the view model is created, as 14 digits from year down to
    /// second.
    /// </summary>
    private string _batchNumber = DateTime.Now.ToString("yyyyMMddHHmmss");
    private double? _money;
    private double? _refundAmount;
    private string _memo;
    /// <summary>
    /// Defaults to the creation time; BatchNum and DateClick reset the two defaults to the current
    /// moment.
    /// </summary>
    private DateTime? _refundDate = DateTime.Now;

    public DelegateCommand InitCommand { get; private set; }

    public DelegateCommand CalCommand { get; private set; }

    public DelegateCommand BatchNumClickCommand { get; private set; }

    public DelegateCommand DateClickCommand { get; private set; }

    public DelegateCommand QueryCommand { get; private set; }

    public DelegateCommand<Window> SaveCommand { get; private set; }

    public DelegateCommand DownloadTmpltCommand { get; private set; }

    public DelegateCommand ImportDetailCommand { get; private set; }

    public DelegateCommand DeleteCommand { get; private set; }

    public bool IsLoading
    {
      get
      {
        return this._isLoading;
      }
      set
      {
        this._isLoading = value;
        this.RaisePropertyChanged(nameof (IsLoading));
      }
    }

    /// <summary>
    /// Init reads this only once, so it must be assigned before InitCommand runs for the dialog to
    /// open in edit mode.
    /// </summary>
    public DataRowView RefundRow
    {
      get
      {
        return this._refundRow;
      }
      set
      {
        this._refundRow = value;
        this.RaisePropertyChanged(nameof (RefundRow));
      }
    }

    public DataTable DataTable
    {
      get
      {
        return this._dataTable;
      }
      set
      {
        this._dataTable = value;
        this.RaisePropertyChanged(nameof (DataTable));
      }
    }

    public DataRowView Row
    {
      get
      {
        return this.row;
      }
      set
      {
        this.row = value;
        this.RaisePropertyChanged(nameof (Row));
      }
    }

    public int? RefundId
    {
      get
      {
        return this.refundId;
      }
      set
      {
        this.refundId = value;
        this.RaisePropertyChanged(nameof (RefundId));
      }
    }

    public int? ServiceProviderId
    {
      get
      {
        return this._serviceProviderId;
      }
      set
      {
        this._serviceProviderId = value;
        this.RaisePropertyChanged(nameof (ServiceProviderId));
      }
    }

    public string BatchNumber
    {
      get
      {
        return this._batchNumber;
      }
      set
      {
        this._batchNumber = value;
        this.RaisePropertyChanged(nameof (BatchNumber));
      }
    }

    public double? Money
    {
      get
      {
        return this._money;
      }
      set
      {
        this._money = value;
        this.RaisePropertyChanged(nameof (Money));
      }
    }

    public double? RefundAmount
    {
      get
      {
        return this._refundAmount;
      }
      set
      {
        this._refundAmount = value;
        this.RaisePropertyChanged(nameof (RefundAmount));
      }
    }

    public string Memo
    {
      get
      {
        return this._memo;
      }
      set
      {
        this._memo = value;
        this.RaisePropertyChanged(nameof (Memo));
      }
    }

    public DateTime? RefundDate
    {
      get
      {
        return this._refundDate;
      }
      set
      {
        this._refundDate = value;
        this.RaisePropertyChanged(nameof (RefundDate));
      }
    }

    /// <summary>
    /// No CanExecute delegates are supplied, so every command is always enabled and each handler
    /// does its own checks.
    /// </summary>
    public ServiceProviderBillAddRefundWindowViewModel()
    {
      this.QueryCommand = new DelegateCommand(Query);
      this.DateClickCommand = new DelegateCommand(DateClick);
      this.BatchNumClickCommand = new DelegateCommand(BatchNum);
      this.CalCommand = new DelegateCommand(Cal);
      this.InitCommand = new DelegateCommand(Init);
      this.SaveCommand = new DelegateCommand<Window>(Save);
      this.DownloadTmpltCommand = new DelegateCommand(DownloadTmplt);
      this.ImportDetailCommand = new DelegateCommand(ImportDetail);
      this.DeleteCommand = new DelegateCommand(Delete);
    }

    /// <summary>
    /// Two clicks within the same second produce the same batch number.
    /// </summary>
    private void BatchNum()
    {
      this.BatchNumber = DateTime.Now.ToString("yyyyMMddHHmmss");
    }

    /// <summary>
    /// Totals start at zero and each row's REFUND_AMOUNT and ORDERAMOUNT are added with lifted
    /// nullable arithmetic. If Converter yields null for any cell, that total becomes null and
    /// stays null: 5 + null + 3 gives null. DataTable must already be loaded by Init or Query.
    /// </summary>
    private void Cal()
    {
      this.RefundAmount = new double?(0.0);
      this.Money = new double?(0.0);
      foreach (DataRow row in this.DataTable.Rows)
      {
        this.RefundAmount = this.RefundAmount + Converter.Convert<double?>(row["REFUND_AMOUNT"]);
        this.Money = this.Money + Converter.Convert<double?>(row["ORDERAMOUNT"]);
      }
    }

    private void DateClick()
    {
      this.RefundDate = new DateTime?(DateTime.Now);
    }

    /// <summary>
    /// Edit mode takes the header from the selected refund row; add mode only needs a table whose
    /// columns match what ImportDetail and Save read.
    /// </summary>
    private void Init()
    {
      if (this.RefundRow != null)
      {
        this.RefundId = new int?(Converter.Convert<int>(this.RefundRow.Row["ID"]));
        this.ServiceProviderId = new int?(Converter.Convert<int>(this.RefundRow.Row["SERVICE_PROVIDER_ID"]));
        this.BatchNumber = Converter.Convert<string>(this.RefundRow.Row["BATCH_NUM"]);
        this.Money = Converter.Convert<double?>(this.RefundRow.Row["AMOUNT"]);
        this.RefundDate = Converter.Convert<DateTime?>(this.RefundRow.Row["REFUND_DATE"]);
        this.RefundAmount = Converter.Convert<double?>(this.RefundRow.Row["REFUND_AMOUNT"]);
        this.Memo = Converter.Convert<string>(this.RefundRow.Row["MEMO"]);
        // Query runs asynchronously, so the item table arrives after Init returns.
        this.Query();
      }
      else
      {
        // The 1=2 filter returns no rows but yields the item schema. It includes ORDERAMOUNT and
        // RESULT placeholder columns that ImportDetail fills in.
        string sql = string.Format(@"
                SELECT t.id,
                       t.refund_id,
                       t.waybill_num,
                       t.transfer_num,
                       t.refund_amount,
                       t.description,
                       t.create_user,
                       t.create_date,
                       t.modify_user,
                       t.modify_date,
                       t.status,
                       null ORDERAMOUNT,
                       '' RESULT,
                       t.memo FROM T_SERVICE_PROVIDER_REFUND_ITEM t where 1=2");
        this.DataTable = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
      }
    }

    private void Delete()
    {
      if (this.DataTable == null)
        return;
      // Rows are collected first and removed afterwards, because removing from Rows while a
      // foreach is enumerating it would invalidate the enumerator.
      List<DataRow> dataRowList = new List<DataRow>();
      foreach (DataRow row in this.DataTable.Rows)
      {
        // Boolean.ToString gives "True", so only checked rows match; a DBNull cell gives an empty
        // string and counts as unchecked.
        if (row["IsSelected"].ToString().Equals("True"))
          dataRowList.Add(row);
      }
      foreach (DataRow row in dataRowList)
        this.DataTable.Rows.Remove(row);
    }

    private void ImportDetail()
    {
      // A provider is required because GetOrderPrice compares each item's provider with this one.
      if (!this.ServiceProviderId.HasValue)
      {
        MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.Supply"));
      }
      else
      {
        // Maps the localized spreadsheet header captions to the table's column names; the keys
        // change with the UI language.
        Dictionary<string, string> columnSetting = new Dictionary<string, string>();
        columnSetting.Add(Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM");
        columnSetting.Add(Language.Get("Lang.TransportNumber"), "TRANSFER_NUM");
        columnSetting.Add(Language.Get("Lang.ServiceOrderAmount"), "ORDERAMOUNT");
        columnSetting.Add(Language.Get("Lang.RefundAmount"), "REFUND_AMOUNT");
        columnSetting.Add(Language.Get("Lang.RefundInstruction"), "DESCRIPTION");
        columnSetting.Add(Language.Get("Lang.Memo"), "MEMO");
        foreach (DataRow row1 in ExportUtils.ImportExcel(columnSetting).Rows)
        {
          DataRow row2 = this.DataTable.NewRow();
          string waybillNum = Converter.Convert<string>(row1["WAYBILL_NUM"]);
          string transferNum = Converter.Convert<string>(row1["TRANSFER_NUM"]);
          // The waybill and transfer numbers written to the row come from the matched bill item,
          // not from the spreadsheet cell.
          dynamic orderPrice = this.GetOrderPrice(this.ServiceProviderId, waybillNum, transferNum);
          row2["WAYBILL_NUM"] = orderPrice.waynum;
          row2["TRANSFER_NUM"] = orderPrice.transnum;
          row2["ORDERAMOUNT"] = orderPrice.price;
          row2["REFUND_AMOUNT"] = Converter.Convert<string>(row1["REFUND_AMOUNT"]);
          row2["DESCRIPTION"] = Converter.Convert<string>(row1["DESCRIPTION"]);
          row2["MEMO"] = Converter.Convert<string>(row1["MEMO"]);
          // RESULT shows per row whether the order belongs to the selected provider. The totals
          // are not updated here; Cal must be run after an import.
          row2["RESULT"] = orderPrice.msg;
          this.DataTable.Rows.Add(row2);
        }
      }
    }

    /// <summary>
    /// Finds a bill item by transfer number or waybill number and reports its provider amount, its
    /// canonical numbers and a status message. The parameter array lists transnum before waynum to
    /// match the order of the two placeholders.
    /// </summary>
    private object GetOrderPrice(int? pid, string waynum, string transnum)
    {
      string sql = string.Format("select t.*,b.SERVICE_PROVIDER_ID from T_SERVICE_PROVIDER_BILL_ITEM t,t_service_provider_bill b where t.bill_id = b.id and (t.transfer_num =? or  t.waybill_num= ?) ");
      Dictionary<string, object> result = DataRequest.QueryDictionary(sql, new object[] { transnum, waynum }, true);
      double? price = new double?();
      // The price stays null when the matched item has no provider amount.
      if (result["SERVICE_PROVIDER_AMOUNT"] != null)
        price = Converter.Convert<double?>(result["SERVICE_PROVIDER_AMOUNT"]);
      string waybillNum = Converter.Convert<string>(result["WAYBILL_NUM"]);
      string transferNum = Converter.Convert<string>(result["TRANSFER_NUM"]);
      // Nullable Equals compares values, so an item with provider 7 and pid 7 gives the success
      // text, and any other provider gives the not-an-order text.
      string msg = !Converter.Convert<int?>(result["SERVICE_PROVIDER_ID"]).Equals(pid) ? Language.TryGet("Lang.ThisOrderIsNotAnOrder") : Language.TryGet("Lang.ImportSuccess");
      // ImportDetail reads this anonymous object through dynamic, so the names price, waynum,
      // transnum and msg are bound only at run time and a rename fails only when an import runs.
      return new
      {
        price = price,
        waynum = waybillNum,
        transnum = transferNum,
        msg = msg
      };
    }

    private void DownloadTmplt()
    {
      string templateName = Language.Get("Lang.RefundTemplete");
      // The path is resolved against the process's current working directory, giving <current
      // dir>\ExcelTemplate\<localized template name>.
      string templatePath = Directory.GetCurrentDirectory() + string.Format("\\{0}{1}", "ExcelTemplate\\", Language.Get("Lang.RefundTemplete"));
      ExportUtils.DownloadTemplate(templateName, templatePath);
    }

    /// <summary>
    /// Returns silently when there are no item rows. Money and RefundAmount are sent as they stand,
    /// so they must be recalculated with Cal if rows changed.
    /// </summary>
    private void Save(Window win)
    {
      if (this.DataTable == null || this.DataTable.Rows.Count.Equals(0))
        return;
      List<object> objectList = new List<object>();
      foreach (DataRow row in this.DataTable.Rows)
        objectList.Add(new
        {
          id = new int?(),
          waybillNum = row["WAYBILL_NUM"],
          transferNum = row["TRANSFER_NUM"],
          refundAmount = row["REFUND_AMOUNT"],
          reason = row["DESCRIPTION"],
          memo = row["MEMO"]
        });
      if (this.RefundRow == null)
      {
        var data = new
        {
          serviceProviderId = this.ServiceProviderId,
          batchNum = this.BatchNumber,
          refundDate = this.RefundDate.HasValue ? this.RefundDate.Value.ToString("yyyy-MM-dd HH:mm:ss") : null,
          amount = this.Money,
          refundAmount = this.RefundAmount,
          memo = this.Memo,
          refundItem = objectList
        };
        // Blank provider, totals, batch number or date stops the save with a prompt and sends
        // nothing.
        if (!data.serviceProviderId.HasValue || !data.amount.HasValue || !data.refundAmount.HasValue || string.IsNullOrEmpty(data.batchNum) || string.IsNullOrEmpty(data.refundDate))
        {
          MessageBox.Show(Language.Get("Lang.PleasePerfectInfo"));
          return;
        }
        string data1 = JsonConvert.SerializeObject(data);
        if (DataRequest.Post<int?>("/serviceProviderBill/refund/add", data1, 300000, true).Status == "success")
        {
          Toast.Show(Language.Get("Lang.AddSuccess"));
          // In WPF, setting DialogResult closes a window opened with ShowDialog and returns true
          // to the caller.
          win.DialogResult = new bool?(true);
        }
        else
          MessageBox.Show(Language.Get("Lang.AddFailed"));
      }
      else
      {
        // Same payload as the add branch plus the refund id, posted to the update endpoint.
        var data = new
        {
          id = this.RefundId,
          serviceProviderId = this.ServiceProviderId,
          batchNum = this.BatchNumber,
          refundDate = this.RefundDate.HasValue ? this.RefundDate.Value.ToString("yyyy-MM-dd HH:mm:ss") : null,
          amount = this.Money,
          refundAmount = this.RefundAmount,
          memo = this.Memo,
          refundItem = objectList
        };
        if (!data.id.HasValue || !data.serviceProviderId.HasValue || !data.amount.HasValue || !data.refundAmount.HasValue || string.IsNullOrEmpty(data.batchNum) || string.IsNullOrEmpty(data.refundDate))
        {
          MessageBox.Show(Language.Get("Lang.PleasePerfectInfo"));
          return;
        }
        string data2 = JsonConvert.SerializeObject(data);
        if (DataRequest.Post<int?>("/serviceProviderBill/refund/update", data2, 300000, true).Status == "success")
        {
          // The update branch reuses the add-success and add-failed texts.
          Toast.Show(Language.Get("Lang.AddSuccess"));
          win.DialogResult = new bool?(true);
        }
        else
          MessageBox.Show(Language.Get("Lang.AddFailed"));
      }
    }

    /// <summary>
    /// Reloads the item rows for RefundRow. In add mode the appended 1=2 filter makes the result an
    /// empty table with the same columns.
    /// </summary>
    public void Query()
    {
      try
      {
        List<object> parameters = new List<object>();
        string where = "";
        if (this.RefundRow == null)
        {
          where += "and 1=2 ";
        }
        else
        {
          where += " and t.refund_id = ?";
          // The refund id is passed as a parameter for the single placeholder rather than
          // formatted into the SQL.
          parameters.Add(Converter.Convert<int>(this.RefundRow.Row["ID"]));
        }
        string sql = string.Format(@"
                 SELECT t.id,
        t.refund_id,
        t.waybill_num,
        t.transfer_num,
        t.refund_amount,
        t.description,
        t.create_user,
        t.create_date,
        t.modify_user,
        t.modify_date,
        t.status,
        (SELECT SERVICE_PROVIDER_AMOUNT
           FROM T_SERVICE_PROVIDER_BILL_ITEM
          where (WAYBILL_NUM = t.waybill_num or
                TRANSFER_NUM = t.transfer_num)
            and rownum = 1) ORDERAMOUNT,
        '' RESULT,
        t.memo
   FROM T_SERVICE_PROVIDER_REFUND_ITEM t
  where 1 = 1 {0}
        ", where);
        if (string.IsNullOrEmpty(sql))
          return;
        // The query runs on a worker thread so the dialog stays responsive; IsLoading drives the
        // loading indicator meanwhile.
        BackgroundWorker backgroundWorker = new BackgroundWorker();
        backgroundWorker.DoWork += (sender, e) =>
        {
          try
          {
            // Clears the bound table on the UI thread before the new result arrives.
            DataTable dataTable = this.DataTable;
            if (dataTable != null)
              Application.Current.Dispatcher.Invoke(new Action(() => dataTable.Clear()));
            // IsLoading is raised from the worker thread here but is cleared on the completion
            // handler.
            this.IsLoading = true;
            e.Result = DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
          }
          catch (Exception ex)
          {
            // When the query throws, e.Result stays null, so the completion handler sets DataTable
            // to null.
            MessageBox.Show(ex.Message);
          }
        };
        backgroundWorker.RunWorkerCompleted += (sender, e) =>
        {
          // RunWorkerCompleted runs on the thread that started the worker, here the UI thread, so
          // the bound table can be replaced directly.
          this.DataTable = (DataTable) e.Result;
          this.IsLoading = false;
        };
        backgroundWorker.RunWorkerAsync();
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
      }
    }
  }
}
