/*
 * Lets a user build a list of waybill numbers with amounts, by typing rows, importing an Excel
 * sheet or both, and posts them in one request as new order fees of a single chosen fee type. The
 * rows live in DataAmount, a DataTable with Number, Amount and IsSelected columns. AddLine,
 * DeleteLine, Import and Export all read or change it, while Data holds the fee-type choices
 * loaded once in the constructor. The constructor also sets the button visibility strings from the
 * user's permissions. Save turns the rows that have a number into JSON and, on success, sets the
 * dialog result of the window passed as the command parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.Data;
using Controls.ViewModels;
using Controls;
using Core.Proxy;
using Export;
using Primary.Models;

namespace Primary.ViewModels.Finance
{
    class OrderFeeBatchAddViewModel : NotificationObject
    {
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand DownloadTemplateCommand { get; private set; }
        public DelegateCommand ImportCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand AddLineCommand { get; private set; }
        public DelegateCommand DeleteLineCommand { get; private set; }

        /// <summary>
        /// Fee-type list loaded in the constructor; Save sends only the selected OrderFeeType
        /// string, not anything from this table.
        /// </summary>
        private DataTable _data;
        /// <summary>
        /// Rows being entered, with the schema built in the constructor; AddLine replaces it with a
        /// new instance, so keep no long-lived reference to the old one.
        /// </summary>
        private DataTable _dataAmount;
        private string _orderFeeType;
        private string _apportionType;
        private decimal _amount;
        private string _waybillNum;
        private long? _orderId;

        /// <summary>
        /// Holds a VisibilityModel value (COLLAPSED or VISIBLE) rather than a bool; both fields
        /// start collapsed and only the permission checks in the constructor open them.
        /// </summary>
        private string _isHiddenUpdateCommand;
        private string _isHiddenExportCommand;
        public DataTable Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
                this.RaisePropertyChanged("Data");
            }
        }
        public DataTable DataAmount
        {
            get
            {
                return _dataAmount;
            }
            set
            {
                _dataAmount = value;
                this.RaisePropertyChanged("DataAmount");
            }
        }

        public string OrderFeeType
        {
            get
            {
                return _orderFeeType;
            }
            set
            {
                this._orderFeeType = value;
                this.RaisePropertyChanged("OrderFeeType");
            }
        }

        public string ApportionType
        {
            get
            {
                return _apportionType;
            }
            set
            {
                this._apportionType = value;
                this.RaisePropertyChanged("ApportionType");
            }
        }

        public decimal Amount
        {
            get
            {
                return _amount;
            }
            set
            {
                this._amount = value;
                this.RaisePropertyChanged("Amount");
            }
        }

        public string WaybillNum
        {
            get
            {
                return _waybillNum;
            }
            set
            {
                this._waybillNum = value;
                this.RaisePropertyChanged("WaybillNum");
            }
        }

        public long? OrderId
        {
            get
            {
                return _orderId;
            }
            set
            {
                this._orderId = value;
                this.RaisePropertyChanged("OrderId");
            }
        }

        public string IsHiddenUpdateCommand
        {
            get
            {
                return _isHiddenUpdateCommand;
            }
            set
            {
                _isHiddenUpdateCommand = value;
                this.RaisePropertyChanged("IsHiddenUpdateCommand");
            }
        }
        public string IsHiddenExportCommand
        {
            get
            {
                return _isHiddenExportCommand;
            }
            set
            {
                _isHiddenExportCommand = value;
                this.RaisePropertyChanged("IsHiddenExportCommand");
            }
        }
        public OrderFeeBatchAddViewModel()
        {

            Data = new DynamicDataProvider(true, false).OrderFeeType;
            {
                IsHiddenUpdateCommand = VisibilityModel.COLLAPSED;
                IsHiddenExportCommand = VisibilityModel.COLLAPSED;
                // Permissions are looked up by the text Language.TryGet returns for each key; the
                // update button appears if either AddFee or UpdateFee is held.
                if (Core.Proxy.UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.AddFee"))
                   || Core.Proxy.UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.UpdateFee")))
                {
                    IsHiddenUpdateCommand = VisibilityModel.VISIBLE;
                }
                // The export button is tied to the ImportFee permission.
                if (Core.Proxy.UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.ImportFee")))
                {
                    IsHiddenExportCommand = VisibilityModel.VISIBLE;
                }
            };
            // These column names must match the ones Save, DeleteLine, Import and Export use:
            // "Number", "Amount" and "IsSelected".
            DataAmount = new DataTable();
            DataAmount.Columns.Add("Number", typeof(string));
            DataAmount.Columns.Add("Amount", typeof(decimal));
            DataAmount.Columns.Add("IsSelected", typeof(bool));

            SaveCommand = new DelegateCommand<Window>(this.Save);
            CloseCommand = new DelegateCommand<Window>(this.CloseWindown);
            DownloadTemplateCommand = new DelegateCommand(this.DownloadTemplate);
            ImportCommand = new DelegateCommand(this.Import);
            ExportCommand = new DelegateCommand(this.Export);
            AddLineCommand = new DelegateCommand(this.AddLine);
            DeleteLineCommand = new DelegateCommand(this.DeleteLine);
        }
        /// <summary>
        /// Appends an empty row with IsSelected false, then swaps DataAmount for a copy so the
        /// property setter raises a change for the bound grid.
        /// </summary>
        public void AddLine()
        {
            DataRow dataRow = DataAmount.NewRow();
            // The bool column converts the string "False" to false on assignment.
            dataRow["IsSelected"] = "False";
            DataAmount.Rows.Add(dataRow);

            // DefaultView.ToTable returns a new DataTable with the same columns and rows;
            // assigning it through the property raises PropertyChanged("DataAmount").
            DataAmount = DataAmount.DefaultView.ToTable();
        }

        /// <summary>
        /// Removes every row whose IsSelected is true. The rows are collected first because
        /// removing from Rows while enumerating it throws.
        /// </summary>
        public void DeleteLine()
        {
            List<DataRow> dataRows = new List<DataRow>();

            foreach (DataRow item in DataAmount.Rows)
            {
                // An unset IsSelected (DBNull) gives an empty string, so that row is never
                // deleted.
                if (item["IsSelected"].ToString().Equals("True"))
                {
                    dataRows.Add(item);
                }
            }
            foreach (DataRow item in dataRows)
            {
                DataAmount.Rows.Remove(item);
            }
        }

        /// <summary>
        /// Validates the rows, builds one JSON entry per row and posts them to /fm/orderFee/add.
        /// Example: rows ("A1", 10) and ("", 5) with fee type "X" yield
        /// [{"orderFeeType":"X","amount":10,"waybillNum":"A1"}].
        /// </summary>
        public void Save(Window win)
        {
            // With no rows at all the method returns without a message and the window stays open.
            if (DataAmount.Rows.Count == 0)
            {
                return;
            }
            if (string.IsNullOrEmpty(OrderFeeType))
            {
                MessageBox.Show(Language.Get("Lang.Validate.Required", "Lang.CostType"));
                return;
            }

            List<Dictionary<string, object>> dataList = new List<Dictionary<string, object>>();
            foreach (DataRow dr in DataAmount.Rows)
            {
                // Rows with a blank or whitespace Number are skipped, so an Amount without a
                // Number is dropped without notice.
                if (string.IsNullOrWhiteSpace(Converter.Convert<string>(dr["Number"])))
                {
                    continue;
                }
                Dictionary<string, object> dic = new Dictionary<string, object>();
                // Every entry carries the same OrderFeeType; rows have no fee type of their own.
                dic.Add("orderFeeType", OrderFeeType);
                dic.Add("amount", dr["Amount"]);
                dic.Add("waybillNum", dr["Number"]);
                dataList.Add(dic);
            }
            try
            {
                // Serialization and the request sit inside the try, so network or server
                // exceptions surface as a message box and the window stays open.
                var postData = JsonConvert.SerializeObject(dataList);
                Result<int?> result = DataRequest.Post<int?>("/fm/orderFee/add", postData);
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    // Setting DialogResult closes a window opened with ShowDialog and returns true
                    // to its caller.
                    win.DialogResult = true;
                }
                else
                {
                    // The localized failure prefix is joined directly to the server's message.
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + result.Message);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

        }

        public void CloseWindown(Window win)
        {
            win.Close();
        }

        public void DownloadTemplate()
        {
            string fileName = Language.Get("Lang.Template.7");
            // Trims a trailing backslash from the base directory so exactly one separator sits
            // before the file name; e.g. base "C:\App\" gives "C:\App\" followed by the name.
            string filePath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + string.Format("\\{0}", fileName);

            ExportUtils.DownloadTemplate(fileName, filePath);
        }

        /// <summary>
        /// Appends the rows read from a chosen .xls or .xlsx file to the existing rows; it does not
        /// clear them first.
        /// </summary>
        public void Import()  //导入文件
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Excel文件|*.xls;*.xlsx";
            if (ofd.ShowDialog() == true)
            {
                // Maps the sheet's header texts to the table's column names, so the sheet's
                // headers must match the current language's Number and Money texts.
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add(Language.Get("Lang.Number"), "Number");
                dic.Add(Language.Get("Lang.Money"), "Amount");
                try
                {
                    DataTable dt = ExcelHelper.ExcelToTable(ofd.FileName, dic);
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr = DataAmount.NewRow();
                        // Values are stored as strings; the decimal Amount column converts the
                        // text when it is assigned.
                        dr["Number"] = dt.Rows[i]["Number"] == null ? "" : dt.Rows[i]["Number"].ToString();
                        dr["Amount"] = dt.Rows[i]["Amount"] == null ? "" : dt.Rows[i]["Amount"].ToString();

                        DataAmount.Rows.Add(dr);
                    }

                }
                catch (Exception ex)
                {
                    // Rows appended before the exception remain in DataAmount.
                    MessageBox.Show(Language.Get("Lang.ExcelError") + ex.Message);
                }
            }
        }

        /// <summary>
        /// Opens a non-modal export window over the current DataAmount that shows only the Number
        /// and Amount columns, under localized headers.
        /// </summary>
        public void Export()
        {
            List<ExcelGridTextColumn> Columns = new List<ExcelGridTextColumn>
            {
                new ExcelGridTextColumn(Language.Get("Lang.Number"), "Number"),
                new ExcelGridTextColumn(Language.Get("Lang.Money"), "Amount"),
            };
            ExportWindow expWindow = new ExportWindow();
            (expWindow.DataContext as ExportViewModel).DataSouce = DataAmount;
            (expWindow.DataContext as ExportViewModel).Columns = Columns;
            (expWindow.DataContext as ExportViewModel).Name = Language.Get("Lang.BulkAddCost");
            expWindow.Show();
        }
    }
}
