/*
 * Imports a spreadsheet of per-waybill fees into an editable DataTable, checks the fees, and posts
 * them to the server in one batch. Import rebuilds the table through InitDataTable and converts
 * each spreadsheet row. It rejects negative fees and looks up the waybill in T_ORDER to attach
 * order and client details, or a hint message when none is found. Del drops rows whose IsSelected
 * box is checked, and Add walks the remaining rows, validates them again and sends waybill numbers
 * with their fees to the batch update endpoint. All of these share the DataTable property, whose
 * column names are the keys that Import writes and Add reads, while DownloadTemplate copies a
 * blank workbook from the application folder to a place the user picks.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using Newtonsoft.Json;
using Primary.Models;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace Primary.ViewModels.Finance
{
    /// <summary>
    /// View model for the fee import dialog; Save and Close take the Window itself as their
    /// parameter so they can set its DialogResult.
    /// </summary>
    internal class ImportReceiptOrderFeeWindowViewModel : NotificationObject
    {

        /// <summary>
        /// Visibility text for the save button, decided once in the constructor from the user's
        /// permissions.
        /// </summary>
        private string _isHiddenSaveCommand;
        private string _isShowC = "Collapsed";
        /// <summary>
        /// Backing store for DataTable; InitDataTable replaces it with a new instance rather than
        /// clearing it.
        /// </summary>
        private DataTable _dataTable;
        private DataRowView _row;
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }


        public DelegateCommand ImportExeclCommand { get; private set; }
        public DelegateCommand DownloadTemplateCommand { get; private set; }
        public DelegateCommand DateClickCommand { get; private set; }

        public string IsHiddenSaveCommand { get { return _isHiddenSaveCommand; } set { _isHiddenSaveCommand = value; RaisePropertyChanged("IsHiddenSaveCommand"); } }
        public string IsShowC { get { return _isShowC; } set { _isShowC = value; this.RaisePropertyChanged("IsShowC"); } }
        public DataTable DataTable
        {
            get { return _dataTable; }
            // Assigning a new table raises the change notification so bindings pick up the fresh
            // instance; InitDataTable relies on this because it swaps the whole table.
            set { _dataTable = value; RaisePropertyChanged("DataTable"); }
        }
        public DataRowView Row { get { return _row; } set { _row = value; RaisePropertyChanged("Row"); } }
        public ImportReceiptOrderFeeWindowViewModel()
        {
            // The save button starts hidden and becomes visible only when the user holds the
            // add-fee permission, so users without it have no way to trigger Add.
            IsHiddenSaveCommand = VisibilityModel.COLLAPSED;
            if (Core.Proxy.UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.AddFee")))
            {
                IsHiddenSaveCommand = VisibilityModel.VISIBLE;
            }
            // Typed on Window so the view can pass its own window in, letting Add and CloseWindown
            // set DialogResult.
            SaveCommand = new DelegateCommand<Window>(Add);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
            ImportExeclCommand = new DelegateCommand(Import);
            DownloadTemplateCommand = new DelegateCommand(DownloadTemplate);
            DeleteCommand = new DelegateCommand(Del);
            // Builds the empty column layout so the grid has its columns before any file is
            // imported.
            InitDataTable();
        }

        /// <summary>
        /// Replaces DataTable with a new, empty table of fixed columns. The fee columns are
        /// decimal, so values written into them must convert to decimal, and ID, CLIENT_ID and
        /// CLIENT_NAME are filled only when Import's waybill lookup finds an order.
        /// </summary>
        private void InitDataTable()
        {
            DataTable = new DataTable();
            DataTable.Columns.Add("IsSelected", typeof(bool));
            DataTable.Columns.Add("WAYBILL_NUM", typeof(string));
            DataTable.Columns.Add("TOTAL_AMOUNT", typeof(decimal));
            DataTable.Columns.Add("BASE_FEE", typeof(decimal));
            DataTable.Columns.Add("CUSTOMS_FEES", typeof(decimal));
            DataTable.Columns.Add("PICK_FEE", typeof(decimal));
            DataTable.Columns.Add("SHIP_FEE", typeof(decimal));
            DataTable.Columns.Add("PACK_FEE", typeof(decimal));
            DataTable.Columns.Add("CHECK_FEE", typeof(decimal));
            DataTable.Columns.Add("REMOTE_FEE", typeof(decimal));
            DataTable.Columns.Add("OTHER_FEE", typeof(decimal));
            DataTable.Columns.Add("INSURANCE_FEE", typeof(decimal));
            // Holds the message shown for rows whose waybill number is blank or matches no order.
            DataTable.Columns.Add("HINT_INFORMATION", typeof(string));
            DataTable.Columns.Add("ID", typeof(long));
            DataTable.Columns.Add("CLIENT_ID", typeof(long));
            DataTable.Columns.Add("CLIENT_NAME", typeof(string));
        }

        /// <summary>
        /// Setting DialogResult on a window opened with ShowDialog closes it; false tells the
        /// opener that nothing was saved.
        /// </summary>
        public void CloseWindown(Window win)
        {
            win.DialogResult = false;
        }

        /// <summary>
        /// Validates every row before sending anything; the first blank waybill number or negative
        /// fee shows a message and returns, leaving the dialog open and the table unchanged, so the
        /// batch is all or nothing on the client side.
        /// </summary>
        public void Add(Window win)
        {
            try
            {

                if (DataTable == null || DataTable.Rows.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.QueryEmpty"));
                    return;
                }
                // Collects one anonymous object per row; only the waybill number and the nine fees
                // are sent, not the ID or client columns filled by Import.
                List<object> li = new List<object>();
                for (int i = 0; i < DataTable.Rows.Count; i++)
                {
                    var row = DataTable.Rows[i];
                    // A blank waybill blocks the whole save, including rows that Import already
                    // flagged with the hint message for that reason.
                    string WAYBILL_NUM = Converter.Convert<string>(row["WAYBILL_NUM"] == null ? "" : row["WAYBILL_NUM"]);
                    if (string.IsNullOrEmpty(WAYBILL_NUM))
                    {
                        MessageBox.Show(Language.Get("Lang.Validate.Required", Language.Get("Lang.WaybillNumber")));
                        return;
                    }
                    // The checks below skip null values and reject only values below zero, so zero
                    // passes, while for example -0.01 in BASE_FEE stops the save with the base-fee
                    // message.
                    decimal? BASE_FEE = Converter.Convert<decimal?>(row["BASE_FEE"] == null ? 0 : row["BASE_FEE"]);
                    decimal? CUSTOMS_FEES = Converter.Convert<decimal?>(row["CUSTOMS_FEES"] == null ? 0 : row["CUSTOMS_FEES"]);
                    decimal? PICK_FEE = Converter.Convert<decimal?>(row["PICK_FEE"] == null ? 0 : row["PICK_FEE"]);
                    decimal? SHIP_FEE = Converter.Convert<decimal?>(row["SHIP_FEE"] == null ? 0 : row["SHIP_FEE"]);
                    decimal? PACK_FEE = Converter.Convert<decimal?>(row["PACK_FEE"] == null ? 0 : row["PACK_FEE"]);
                    decimal? CHECK_FEE = Converter.Convert<decimal?>(row["CHECK_FEE"] == null ? 0 : row["CHECK_FEE"]);
                    decimal? REMOTE_FEE = Converter.Convert<decimal?>(row["REMOTE_FEE"] == null ? 0 : row["REMOTE_FEE"]);
                    decimal? OTHER_FEE = Converter.Convert<decimal?>(row["OTHER_FEE"] == null ? 0 : row["OTHER_FEE"]);
                    decimal? INSURANCE_FEE = Converter.Convert<decimal?>(row["INSURANCE_FEE"] == null ? 0 : row["INSURANCE_FEE"]);
                    if (BASE_FEE != null)
                    {
                        if (BASE_FEE < 0)
                        {
                            MessageBox.Show(Language.Get("Lang.Validate.InvalidFormat", Language.Get("Lang.BaseFee")));
                            return;
                        }
                    }
                    if (CUSTOMS_FEES != null)
                    {
                        if (CUSTOMS_FEES < 0)
                        {
                            MessageBox.Show(Language.Get("Lang.Validate.InvalidFormat", Language.Get("Lang.CustomsFees")));
                            return;
                        }
                    }
                    if (PICK_FEE != null)
                    {
                        if (PICK_FEE < 0)
                        {
                            MessageBox.Show(Language.Get("Lang.Validate.InvalidFormat", Language.Get("Lang.DeliveryFee")));
                            return;
                        }
                    }
                    if (SHIP_FEE != null)
                    {
                        if (SHIP_FEE < 0)
                        {
                            MessageBox.Show(Language.Get("Lang.Validate.InvalidFormat", Language.Get("Lang.DeliveryCharges")));
                            return;
                        }
                    }
                    if (PACK_FEE != null)
                    {
                        if (PACK_FEE < 0)
                        {
                            MessageBox.Show(Language.Get("Lang.Validate.InvalidFormat", Language.Get("Lang.PackagingFee")));
                            return;
                        }
                    }
                    if (CHECK_FEE != null)
                    {
                        if (CHECK_FEE < 0)
                        {
                            MessageBox.Show(Language.Get("Lang.Validate.InvalidFormat", Language.Get("Lang.InspectionFee")));
                            return;
                        }
                    }
                    if (REMOTE_FEE != null)
                    {
                        if (REMOTE_FEE < 0)
                        {
                            MessageBox.Show(Language.Get("Lang.Validate.InvalidFormat", Language.Get("Lang.RemoteCost")));
                            return;
                        }
                    }
                    if (OTHER_FEE != null)
                    {
                        if (OTHER_FEE < 0)
                        {
                            MessageBox.Show(Language.Get("Lang.Validate.InvalidFormat", Language.Get("Lang.OtherFee")));
                            return;
                        }
                    }
                    if (INSURANCE_FEE != null)
                    {
                        if (INSURANCE_FEE < 0)
                        {
                            MessageBox.Show(Language.Get("Lang.Validate.InvalidFormat", Language.Get("Lang.Insurance")));
                            return;
                        }
                    }
                    // The property names of this anonymous object become the JSON field names, so
                    // renaming one of these locals changes the payload the endpoint receives.
                    var validate = new
                    {
                        WAYBILL_NUM,
                        BASE_FEE,
                        CUSTOMS_FEES,
                        PICK_FEE,
                        SHIP_FEE,
                        PACK_FEE,
                        CHECK_FEE,
                        REMOTE_FEE,
                        OTHER_FEE,
                        INSURANCE_FEE
                    };
                    li.Add(validate);
                }
                // Serialized as a JSON array with one object per table row, in table order.
                var json = JsonConvert.SerializeObject(li);
                var result = DataRequest.Post<int?>("/order/batchUpdateOrderFee", json, 300000);
                // Any status other than "success" keeps the dialog open and shows the server's
                // message, so the user can correct rows and save again.
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    // Closing with true tells the opener that the fees were saved.
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + ":" + result.Message);
                }
            }
            catch (Exception ex)
            {
                // Errors from conversion or the request are shown as raw text; the table has not
                // been modified at this point, so nothing needs undoing.
                MessageBox.Show(ex.Message);
            }
        }
        public void del(Window win)
        {

        }

        /// <summary>
        /// Lets the user pick an .xls or .xlsx file and replaces the table's contents with its
        /// rows. If a row has a negative fee the method shows a message and returns, so the grid
        /// keeps only the rows converted before the failing one, because the table was already
        /// reset.
        /// </summary>
        public void Import()
        {
            OpenFileDialog OpenFileDialog = new OpenFileDialog();
            OpenFileDialog.Filter = "Excel文件|*.xls;*.xlsx";
            if (OpenFileDialog.ShowDialog() == true)
            {
                // Maps header text in the current language to the column names read from the
                // returned table below; Dictionary.Add throws on a repeated key, so the localized
                // labels must all differ, and this runs before the try block.
                Dictionary<string, string> mp = new Dictionary<string, string>();
                mp.Add(Language.Get("Lang.WaybillNumber"), "waybillNum");
                mp.Add(Language.Get("Lang.BaseFee"), "BaseFee");
                mp.Add(Language.Get("Lang.CustomsFees"), "CustomsFees");
                mp.Add(Language.Get("Lang.DeliveryFee"), "DeliveryFee");
                mp.Add(Language.Get("Lang.DeliveryCharges"), "DeliveryCharges");
                mp.Add(Language.Get("Lang.PackagingFee"), "PackagingFee");
                mp.Add(Language.Get("Lang.InspectionFee"), "InspectionFee");
                mp.Add(Language.Get("Lang.RemoteCost"), "RemoteCost");
                mp.Add(Language.Get("Lang.OtherFee"), "OtherFee");
                mp.Add(Language.Get("Lang.Insurance"), "Insurance");

                try
                {
                    // Errors while reading or converting the workbook are reported with the
                    // Excel-error prefix by the catch below.
                    DataTable td = ExcelHelper.ExcelToTable(OpenFileDialog.FileName, mp);
                    // The reset happens only after the file has been read, so a workbook that
                    // fails to load leaves the previous rows in place.
                    InitDataTable();
                    for (int i = 0; i < td.Rows.Count; i++)
                    {
                        var row = td.Rows[i];
                        DataRow dr = DataTable.NewRow();

                        string WAYBILL_NUM = Converter.Convert<string>(row["waybillNum"]);
                        decimal? BASE_FEE = Converter.Convert<decimal?>(row["BaseFee"] == null ? 0 : row["BaseFee"]);
                        decimal? CUSTOMS_FEES = Converter.Convert<decimal?>(row["CustomsFees"] == null ? 0 : row["CustomsFees"]);
                        decimal? PICK_FEE = Converter.Convert<decimal?>(row["DeliveryFee"] == null ? 0 : row["DeliveryFee"]);
                        decimal? SHIP_FEE = Converter.Convert<decimal?>(row["DeliveryCharges"] == null ? 0 : row["DeliveryCharges"]);
                        decimal? PACK_FEE = Converter.Convert<decimal?>(row["PackagingFee"] == null ? 0 : row["PackagingFee"]);
                        decimal? CHECK_FEE = Converter.Convert<decimal?>(row["InspectionFee"] == null ? 0 : row["InspectionFee"]);
                        decimal? REMOTE_FEE = Converter.Convert<decimal?>(row["RemoteCost"] == null ? 0 : row["RemoteCost"]);
                        decimal? OTHER_FEE = Converter.Convert<decimal?>(row["OtherFee"] == null ? 0 : row["OtherFee"]);
                        decimal? INSURANCE_FEE = Converter.Convert<decimal?>(row["Insurance"] == null ? 0 : row["Insurance"]);

                        // Same non-negative rule as Add, applied at import time so bad values
                        // never reach the grid.
                        if (BASE_FEE != null)
                        {
                            if (BASE_FEE < 0)
                            {
                                MessageBox.Show(Language.Get("Lang.Validate.InvalidFormat", Language.Get("Lang.BaseFee")));
                                return;
                            }
                        }
                        if (CUSTOMS_FEES != null)
                        {
                            if (CUSTOMS_FEES < 0)
                            {
                                MessageBox.Show(Language.Get("Lang.Validate.InvalidFormat", Language.Get("Lang.CustomsFees")));
                                return;
                            }
                        }
                        if (PICK_FEE != null)
                        {
                            if (PICK_FEE < 0)
                            {
                                MessageBox.Show(Language.Get("Lang.Validate.InvalidFormat", Language.Get("Lang.DeliveryFee")));
                                return;
                            }
                        }
                        if (SHIP_FEE != null)
                        {
                            if (SHIP_FEE < 0)
                            {
                                MessageBox.Show(Language.Get("Lang.Validate.InvalidFormat", Language.Get("Lang.DeliveryCharges")));
                                return;
                            }
                        }
                        if (PACK_FEE != null)
                        {
                            if (PACK_FEE < 0)
                            {
                                MessageBox.Show(Language.Get("Lang.Validate.InvalidFormat", Language.Get("Lang.PackagingFee")));
                                return;
                            }
                        }
                        if (CHECK_FEE != null)
                        {
                            if (CHECK_FEE < 0)
                            {
                                MessageBox.Show(Language.Get("Lang.Validate.InvalidFormat", Language.Get("Lang.InspectionFee")));
                                return;
                            }
                        }
                        if (REMOTE_FEE != null)
                        {
                            if (REMOTE_FEE < 0)
                            {
                                MessageBox.Show(Language.Get("Lang.Validate.InvalidFormat", Language.Get("Lang.RemoteCost")));
                                return;
                            }
                        }
                        if (OTHER_FEE != null)
                        {
                            if (OTHER_FEE < 0)
                            {
                                MessageBox.Show(Language.Get("Lang.Validate.InvalidFormat", Language.Get("Lang.OtherFee")));
                                return;
                            }
                        }
                        if (INSURANCE_FEE != null)
                        {
                            if (INSURANCE_FEE < 0)
                            {
                                MessageBox.Show(Language.Get("Lang.Validate.InvalidFormat", Language.Get("Lang.Insurance")));
                                return;
                            }
                        }
                        // New rows start unchecked, which gives Del's bool.Parse a value it
                        // accepts.
                        dr["IsSelected"] = false;
                        dr["WAYBILL_NUM"] = Converter.Convert<string>(row["waybillNum"]);
                        // Null fees are stored as 0, so the decimal columns never hold DBNull for
                        // imported rows.
                        dr["BASE_FEE"] = BASE_FEE != null ? BASE_FEE : 0;
                        dr["CUSTOMS_FEES"] = CUSTOMS_FEES != null ? CUSTOMS_FEES : 0;
                        dr["PICK_FEE"] = PICK_FEE != null ? PICK_FEE : 0;
                        dr["SHIP_FEE"] = SHIP_FEE != null ? SHIP_FEE : 0;
                        dr["PACK_FEE"] = PACK_FEE != null ? PACK_FEE : 0;
                        dr["CHECK_FEE"] = CHECK_FEE != null ? CHECK_FEE : 0;
                        dr["REMOTE_FEE"] = REMOTE_FEE != null ? REMOTE_FEE : 0;
                        dr["OTHER_FEE"] = OTHER_FEE != null ? OTHER_FEE : 0;
                        dr["INSURANCE_FEE"] = INSURANCE_FEE != null ? INSURANCE_FEE : 0;
                        // Starts empty so the check after the lookup is false when the waybill is
                        // blank and no query runs.
                        var result = new Dictionary<string, object>();
                        if (WAYBILL_NUM == null || WAYBILL_NUM == "")
                        {
                            dr["HINT_INFORMATION"] = Language.Get("Lang.HintInformation.5");

                        }
                        else
                        {
                            // Looks up the order by exact waybill number; doubling each single
                            // quote keeps a value such as AB'12 inside one SQL string literal as
                            // 'AB''12'. The keys read further down are the aliases in this SELECT.
                            result = DataRequest.QueryDictionary($@"
                                            SELECT
                                                T.ID AS ORDER_ID,
                                                T.WAYBILL_NUM AS WAYBILL_NUM,
                                                T.TOTAL_AMOUNT,
                                                T.CLIENT_ID,
                                                C.NAME AS CLIENT_NAME
                                                FROM T_ORDER T
                                                LEFT JOIN T_CLIENT C ON C.ID =T.CLIENT_ID
                                                WHERE T.WAYBILL_NUM = '{ WAYBILL_NUM.Replace("'", "''") }'");

                            // A missing match leaves ID, CLIENT_ID and CLIENT_NAME empty and shows
                            // the same hint as a blank waybill.
                            if (result == null || result.Count == 0)
                            {
                                dr["HINT_INFORMATION"] = Language.Get("Lang.HintInformation.5");
                            }
                        }
                        // A matched order fills the hidden ID and client columns and sets no hint,
                        // so HINT_INFORMATION stays empty for rows that resolved.
                        if (result != null && result.Count > 0)
                        {
                            dr["ID"] = Converter.Convert<long?>(result["ORDER_ID"]);
                            dr["CLIENT_ID"] = Converter.Convert<long?>(result["CLIENT_ID"]);
                            dr["CLIENT_NAME"] = Converter.Convert<string>(result["CLIENT_NAME"]);

                        }
                        // The row is added only after all of its fee checks have passed.
                        DataTable.Rows.Add(dr);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Language.Get("Lang.ExcelError") + ex.Message);
                }
            }
        }
        /// <summary>
        /// Saves a copy of the blank import workbook, suggesting a file name stamped with today's
        /// date in yyyyMMdd form.
        /// </summary>
        public void DownloadTemplate()
        {
            try
            {
                System.Windows.Forms.SaveFileDialog fileDialog = new System.Windows.Forms.SaveFileDialog();
                fileDialog.Filter = "Excel文件|*.xls;*.xlsx";
                fileDialog.RestoreDirectory = true;
                fileDialog.FileName = "ReceiptOrderFeeTep-" + DateTime.Now.ToString("yyyyMMdd") + ".xlsx";
                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // File.Copy without an overwrite flag throws when the target exists, so a file
                    // the user chose to replace is deleted first.
                    if (System.IO.File.Exists(fileDialog.FileName))
                    {
                        System.IO.File.Delete(fileDialog.FileName);
                    }
                    // The source sits in the application base directory under a name taken from
                    // the language resources, so each language can ship its own template.
                    System.IO.File.Copy(AppDomain.CurrentDomain.BaseDirectory + $"\\{Language.Get("Lang.Template.3")}", fileDialog.FileName);
                    if (System.Windows.MessageBox.Show(Language.Get("Lang.DownloadCompletedOpenNow"), Language.Get("Lang.Title.Hint"), System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                    {
                        // Opens the copy with whatever program the shell associates with its
                        // extension.
                        System.Diagnostics.Process.Start(fileDialog.FileName);
                    }
                }


            }
            catch (Exception ex)
            {
                // Covers dialog, delete, copy and open failures alike, all reported with the
                // Excel-error prefix.
                System.Windows.MessageBox.Show(Language.Get("Lang.ExcelError") + ex.Message);
            }
        }
        /// <summary>
        /// Removes every row whose IsSelected is true. Removing shifts later rows down one index,
        /// so i is stepped back to recheck the slot; e.g. with rows A and B both checked, A goes at
        /// i = 0, i becomes -1, the loop raises it to 0, and B is checked there.
        /// </summary>
        private void Del()
        {
            try
            {
                for (int i = 0; i < DataTable.Rows.Count; i++)
                {
                    var row = DataTable.Rows[i];
                    // A DBNull IsSelected turns into an empty string, which bool.Parse rejects;
                    // the catch then shows the error and stops, and rows removed before that point
                    // stay removed.
                    if (bool.Parse(row["IsSelected"].ToString()))
                    {
                        DataTable.Rows.Remove(row);
                        i--;
                    }

                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
