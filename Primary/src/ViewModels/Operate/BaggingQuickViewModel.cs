/*
 * Backs an editable grid of waybill, box, SKU and quantity rows that the user builds by hand or
 * from an Excel file, then posts every row as JSON to the clearance batch confirmation endpoint.
 * InitCommand must run first. DataTable is null until initDataTable builds its columns, and
 * AddLine, DeleteLine and Import use it without a check. AddLine and DeleteLine replace DataTable
 * with a fresh copy so the bound grid is notified, while Import adds rows to the existing table.
 */
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using Newtonsoft.Json;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;

namespace Primary.ViewModels.Operate
{
    internal class BaggingQuickViewModel : NotificationObject
    {
        public DelegateCommand InitCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; private set; }

        public DelegateCommand<Window> CloseCommand { get; private set; }

        public DelegateCommand AddLineCommand { get; private set; }
        public DelegateCommand DeleteLineCommand { get; private set; }

        public DelegateCommand ImportCommand { get; private set; }
        public DelegateCommand DownloadTemplateCommand { get; private set; }

        private DataTable _dataTable;
        public DataTable DataTable
        {
            get { return _dataTable; }
            set
            {
                _dataTable = value;
                RaisePropertyChanged("DataTable");
            }
        }

        private DataRowView _row;
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }


        private int? _trackingStatus;
        public int? TrackingStatus
        {
            get { return _trackingStatus; }
            set
            {
                _trackingStatus = value;
                RaisePropertyChanged("TrackingStatus");
            }
        }

        private string _trackingAlias;
        public string TrackingAlias
        {
            get { return _trackingAlias; }
            set
            {
                _trackingAlias = value;
                RaisePropertyChanged("TrackingAlias");
            }
        }

        public BaggingQuickViewModel()
        {
            InitCommand = new DelegateCommand(initDataTable);
            AddLineCommand = new DelegateCommand(AddLine);
            DeleteLineCommand = new DelegateCommand(DeleteLine);
            SaveCommand = new DelegateCommand<System.Windows.Window>(Save);
            CloseCommand = new DelegateCommand<System.Windows.Window>(Close);
            ImportCommand = new DelegateCommand(Import);
            DownloadTemplateCommand = new DelegateCommand(DownloadTemplate);
        }

        /// <summary>
        /// All data columns are strings, so values are kept exactly as typed or imported, and only
        /// Quantity is converted, in Save. IsSelected is the one bool column. The length, width and
        /// height columns are read by neither Save nor Import.
        /// </summary>
        private void initDataTable()
        {
            this.DataTable = new DataTable();
            this.DataTable.Columns.Add("IsSelected", typeof(bool));
            this.DataTable.Columns.Add("WaybillNumber", typeof(string));
            this.DataTable.Columns.Add("Leght", typeof(string));
            this.DataTable.Columns.Add("Width", typeof(string));
            this.DataTable.Columns.Add("Height", typeof(string));
            this.DataTable.Columns.Add("BoxNum", typeof(string));
            this.DataTable.Columns.Add("SKU", typeof(string));
            this.DataTable.Columns.Add("Quantity", typeof(string));
        }

        /// <summary>
        /// Sends every row, checked or not, as an object with waybillNumber, boxNum, sku and
        /// quantity. Empty cells become "" through DBNull.ToString, and Quantity goes through
        /// Converter to a nullable decimal. Nothing is sent when DataTable is null.
        /// </summary>
        public void Save(Window win)
        {
            if (DataTable != null)
            {
                var param = new List<object>() { };
                foreach (DataRow obj in DataTable.Rows)
                {
                    var info = new
                    {
                        waybillNumber = obj["WaybillNumber"].ToString(),
                        boxNum = obj["BoxNum"].ToString(),
                        sku = obj["SKU"].ToString(),
                        quantity = Converter.Convert<decimal?>(obj["Quantity"].ToString())
                    };
                    param.Add(info);
                }
                var jsonStr = JsonConvert.SerializeObject(param);
                var response = DataRequest.Post<int?>("/order/clearanceBatchConfirmation", jsonStr, 300000, true);
                // On success only a toast is shown; the window stays open and the grid keeps its
                // rows.
                if (response.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                }
                else
                {
                    MessageBox.Show(response.Message);
                }
            }
        }

        public void Close(Window win)
        {
            win.Close();
        }

        public void Import()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Excel文件|*.xls;*.xlsx";

            if (ofd.ShowDialog() == true)
            {
                // Keys are the localized header texts expected in the sheet and values are the
                // target column names. These are the same pairs DownloadTemplate writes.
                var importFields = new Dictionary<string, string>();
                importFields.Add(Language.Get("Lang.WaybillNumber"), "WaybillNumber");
                importFields.Add(Language.Get("Lang.BoxNum"), "BoxNum");
                importFields.Add(Language.Get("Lang.SKU"), "SKU");
                importFields.Add(Language.Get("Lang.Quantity"), "Quantity");
                try
                {
                    var dataTable = ExcelHelper.ExcelToTable(ofd.FileName, importFields);
                    string errorDesc = "";
                    // Imported rows are appended to whatever rows the grid already holds rather
                    // than replacing them.
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        var row = dataTable.Rows[i];
                        var dataRow = DataTable.NewRow();
                        dataRow["IsSelected"] = false;
                        dataRow["WaybillNumber"] = Converter.Convert<string>(row["WaybillNumber"]);
                        dataRow["BoxNum"] = Converter.Convert<string>(row["BoxNum"]);
                        dataRow["SKU"] = Converter.Convert<string>(row["SKU"]);
                        dataRow["Quantity"] = Converter.Convert<string>(row["Quantity"]);

                        // Fields are checked in the order waybill, box, quantity, SKU. A row is
                        // added only when none of the four is empty, and at most one missing field
                        // is reported per row.
                        if (row["WaybillNumber"] == DBNull.Value)
                        {
                            errorDesc += $"{dataRow["WaybillNumber"]}:{Language.Get("Lang.Alert.Required", "Lang.WaybillNumber")}\r\n";
                        }
                        else if (row["BoxNum"] == DBNull.Value)
                        {
                            errorDesc += $"{dataRow["BoxNum"]}:{Language.Get("Lang.Alert.Required", "Lang.BoxNum")}\r\n";
                        }
                        else if (row["Quantity"] == DBNull.Value)
                        {
                            errorDesc += $"{dataRow["Quantity"]}:{Language.Get("Lang.Alert.Required", "Lang.Quantity")}\r\n";
                        }
                        else if (row["SKU"] == DBNull.Value)
                        {
                            errorDesc += $"{dataRow["SKU"]}:{Language.Get("Lang.Alert.Required", "Lang.SKU")}\r\n";
                        }
                        else
                        {
                            this.DataTable.Rows.Add(dataRow);
                        }
                    }
                    // Errors are gathered across the whole file and shown together in one modal
                    // text window, after the valid rows have been added.
                    if (!string.IsNullOrEmpty(errorDesc))
                    {
                        Controls.TextWindow textWindow = new Controls.TextWindow();
                        textWindow.Text = errorDesc;
                        textWindow.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Language.Get("Lang.ExcelError") + ex.Message);
                    return;
                }
            }
        }

        public void DownloadTemplate()
        {
            var excelTemplateName = Language.Get("Lang.CheckBoxsQuickTemplate");
            // The template is written with the headers that Import reads.
            var templateColumns = new List<ExcelGridTextColumn>
            {
                new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WaybillNumber"),
                new ExcelGridTextColumn(Language.Get("Lang.BoxNum"), "BoxNum"),
                new ExcelGridTextColumn(Language.Get("Lang.SKU"), "SKU"),
                new ExcelGridTextColumn(Language.Get("Lang.Quantity"), "Quantity")
            };
            ExportUtils.DownloadTemplate(templateColumns, excelTemplateName);
        }

        /// <summary>
        /// IsSelected is set from the string "False", which the bool column converts. Copying
        /// through DefaultView.ToTable and assigning DataTable raises PropertyChanged, so the grid
        /// rebinds to the new table.
        /// </summary>
        public void AddLine()
        {
            var row = DataTable.NewRow();
            row["IsSelected"] = "False";
            DataTable.Rows.Add(row);
            DataTable = DataTable.DefaultView.ToTable();
        }

        public void DeleteLine()
        {
            var removeRow = new List<DataRow>();
            // Checked rows are collected first and removed in a second loop, because removing from
            // Rows while enumerating it throws. A row counts as checked when IsSelected renders as
            // "True"; an unset cell renders as empty and the row stays.
            foreach (DataRow row in DataTable.Rows)
            {
                if (row["IsSelected"].ToString().Equals("True"))
                {
                    removeRow.Add(row);
                }
            }
            foreach (var row in removeRow)
            {
                DataTable.Rows.Remove(row);
            }
            DataTable = DataTable.DefaultView.ToTable();
        }
    }
}
