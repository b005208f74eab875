/*
 * Collects client-contract rows in an editable grid and submits them one by one to the server.
 * Rows arrive from an Excel import or are added by hand, and checked rows can be removed. Add
 * posts each complete row to the contract add endpoint and writes a status code and message back
 * into the row. QueryCommand runs initDataTable, which must run first: DataTable stays null until
 * it builds the columns, so every other handler depends on it. After edits the table is swapped
 * for a DefaultView copy, so the property change makes the bound grid reload.
 */
using Core.Proxy;
using Export;
using Microsoft.Win32;
using Newtonsoft.Json;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Primary.ViewModels.MarketingActivityManagement
{
    class ClinetContractBatchAddViewModel : Microsoft.Practices.Prism.ViewModel.NotificationObject
    {

        /// <summary>
        /// Holds a visibility name as text rather than a Visibility value; the constructor sets it
        /// to Collapsed again.
        /// </summary>
        private string _isShowC = "Collapsed";
        #region 命令
        /// <summary>
        /// Despite its name this command fetches nothing; it builds an empty table with the grid's
        /// columns.
        /// </summary>
        public Microsoft.Practices.Prism.Commands.DelegateCommand QueryCommand { get; private set; }
        public Microsoft.Practices.Prism.Commands.DelegateCommand<Window> SaveCommand { get; private set; }
        public Microsoft.Practices.Prism.Commands.DelegateCommand<Window> CloseCommand { get; private set; }
        public Microsoft.Practices.Prism.Commands.DelegateCommand AddLineCommand { get; private set; }
        public Microsoft.Practices.Prism.Commands.DelegateCommand DeleteLineCommand { get; private set; }
        public Microsoft.Practices.Prism.Commands.DelegateCommand ImportCommand { get; private set; }

        public Microsoft.Practices.Prism.Commands.DelegateCommand DownloadTemplateCommand { get; private set; }

        public Microsoft.Practices.Prism.Commands.DelegateCommand CurrencyCommand { get; private set; }

        #endregion
        #region 属性
        private string _clientNum;
        /// <summary>
        /// Row count as text, refreshed by Import and AddLine.
        /// </summary>
        public string ClientNum
        {
            get { return _clientNum; }
            set
            {
                _clientNum = value;
                RaisePropertyChanged("ClientNum");
            }
        }


        private string _totalRechargeAmount;
        /// <summary>
        /// Sum of every parsable RechargeAmount in the whole table; only Import sets it.
        /// </summary>
        public string TotalRechargeAmount
        {
            get { return _totalRechargeAmount; }
            set
            {
                _totalRechargeAmount = value;
                RaisePropertyChanged("TotalRechargeAmount");
            }
        }


        private int? _billingStatus;
        public int? BillingStatus
        {
            get { return _billingStatus; }
            set
            {
                _billingStatus = value;
                RaisePropertyChanged("BillingStatus");
            }
        }

        private string _memo;
        public string Memo
        {
            get { return _memo; }
            set
            {
                _memo = value;
                RaisePropertyChanged("Memo");
            }
        }

        public string IsShowC
        {
            get
            {
                return _isShowC;
            }

            set
            {
                _isShowC = value;
                RaisePropertyChanged("IsShowC");
            }
        }

        private System.Data.DataTable _dataTable;
        /// <summary>
        /// Grid source. It is replaced rather than edited in place whenever the grid must redraw,
        /// so the setter's change notice reaches the view.
        /// </summary>
        public System.Data.DataTable DataTable
        {
            get { return _dataTable; }
            set
            {
                _dataTable = value;
                RaisePropertyChanged("DataTable");
            }
        }

        private System.Data.DataRowView _row;
        public System.Data.DataRowView Row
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
        /// Wires each command to its handler; the grid table does not exist until QueryCommand has
        /// run initDataTable.
        /// </summary>
        public ClinetContractBatchAddViewModel()
        {
            this.IsShowC = "Collapsed";

            this.SaveCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand<Window>(Add);
            this.ImportCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(Import);
            this.DownloadTemplateCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(DownloadTemplate);
            this.AddLineCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(AddLine);
            this.DeleteLineCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(DeleteLine);
            this.QueryCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(initDataTable);
        }

        /// <summary>
        /// Builds the grid schema. Import, Add and DownloadTemplate all use these column names,
        /// including the spelling CliendId, so a rename must be made everywhere. Running it again
        /// drops every row already entered.
        /// </summary>
        private void initDataTable()
        {
            this.DataTable = new DataTable();
            this.DataTable.Columns.Add("IsSelected", typeof(bool));
            this.DataTable.Columns.Add("CliendId", typeof(string));
            this.DataTable.Columns.Add("EntryIntoForceTime", typeof(DateTime));
            this.DataTable.Columns.Add("RechargeAmount", typeof(string));
            this.DataTable.Columns.Add("ContractName", typeof(string));
            this.DataTable.Columns.Add("StandardAmount", typeof(string));
            this.DataTable.Columns.Add("RunResult", typeof(string));
            this.DataTable.Columns.Add("RunResultMsg", typeof(string));
        }

        /// <summary>
        /// Checks and submits each row in turn. RunResult "1" means the server accepted the row and
        /// "2" means the check or the post failed. Each row is handled on its own, so one failure
        /// does not stop the rest.
        /// </summary>
        public void Add(Window win)
        {

            string error = "";
            //遍历
            foreach (DataRow row in DataTable.Rows)
            {
                // A DBNull cell yields an empty string from ToString, so a missing date is caught
                // here before Converter ever sees it.
                if (string.IsNullOrEmpty(row["EntryIntoForceTime"].ToString()))
                {
                    row["RunResult"] = "2";
                    row["RunResultMsg"] = Language.Get("Lang.Alert.Required", "Lang.EntryIntoForceTime");

                }
                else
                {
                    // Only year and month of the start date are sent, so the day is dropped. An
                    // empty StandardAmount becomes null, so the JSON carries null rather than an
                    // empty string.
                    var model = new
                    {
                        clientId = row["CliendId"],
                        amount = row["RechargeAmount"],
                        contractName = row["ContractName"],
                        beginTime = Converter.Convert<DateTime>(row["EntryIntoForceTime"]).ToString("yyyy-MM"),
                        status = 1,
                        qualifiedAmount = row["StandardAmount"].ToString() == "" ? null : row["StandardAmount"].ToString()
                    };
                    string json = JsonConvert.SerializeObject(model);
                    // The fields are checked in this order, and only the first missing one is
                    // reported in the row.
                    if (string.IsNullOrEmpty(model.clientId.ToString()))
                    {
                        row["RunResult"] = "2";
                        row["RunResultMsg"] = Language.Get("Lang.Alert.Required", "Lang.CliendId");
                    }
                    else if (string.IsNullOrEmpty(model.amount.ToString()))
                    {
                        row["RunResult"] = "2";
                        row["RunResultMsg"] = Language.Get("Lang.Alert.Required", "Lang.RechargeAmount");
                    }
                    else if (string.IsNullOrEmpty(model.beginTime.ToString()))
                    {
                        row["RunResult"] = "2";
                        row["RunResultMsg"] = Language.Get("Lang.Alert.Required", "Lang.EntryIntoForceTime");
                    }
                    else if (string.IsNullOrEmpty(model.contractName.ToString()))
                    {
                        row["RunResult"] = "2";
                        row["RunResultMsg"] = Language.Get("Lang.Alert.Required", "Lang.ContractName"); ;
                    }
                    else
                    {
                        // Only rows that pass every check reach the server.
                        var result = DataRequest.Post<int?>("/contract/client/add", json, 300000, true);
                        if (result.Status == "success")
                        {
                            row["RunResult"] = "1";
                            row["RunResultMsg"] = "执行成功";
                        }
                        else
                        {
                            row["RunResult"] = "2";
                            // Two exact server messages are swapped for fixed Chinese texts. Any
                            // other failure message leaves RunResultMsg as it was, holding an
                            // earlier message or nothing.
                            if (result.Message == "The current input contract name does not match the corresponding name of recharge amount!")
                            {
                                row["RunResultMsg"] = "金额不在该合约范围内";
                            }
                            else if (result.Message == "The client has signed the contract")
                            {
                                row["RunResultMsg"] = "该客户已签订合约";
                            }
                            error += Language.Get("Lang.SaveFailed") + " " + result.Message + "\n";
                        }


                    }
               }
               
            }
            // Copying the table fires the DataTable change, so the grid shows the new result
            // columns.
            DataTable = DataTable.DefaultView.ToTable();
        }

        /// <summary>
        /// Adds rows from an Excel file chosen by the user to whatever rows the grid already holds.
        /// </summary>
        public void Import()
        {
            OpenFileDialog openfile = new OpenFileDialog();
            openfile.Filter = "Excel文件|*.xls;*.xlsx";
            bool? ret = openfile.ShowDialog();
            if (ret == true)
            {
                // Maps localized column headers to grid column names, so a sheet only matches when
                // it was written in the current UI language.
                var map = new Dictionary<string, string>();
                map.Add(Language.Get("Lang.CliendId"), "CliendId");
                map.Add(Language.Get("Lang.EntryIntoForceTime"), "EntryIntoForceTime");
                map.Add(Language.Get("Lang.RechargeAmount"), "RechargeAmount");
                map.Add(Language.Get("Lang.ContractName"), "ContractName");
                map.Add(Language.Get("Lang.StandardAmount"), "StandardAmount");


                try
                {
                    var dt = Primary.Utils.ExcelHelper.ExcelToTable(openfile.FileName, map);
                    string msg = ""; //存储必填字段未填错误信息
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr2 = dt.Rows[i];
                        DataRow row = DataTable.NewRow();
                        row["IsSelected"] = false;
                        row["CliendId"] = Converter.Convert<string>(dr2["CliendId"]);
                        // A cell that parses as a number goes through ToDateTimeValue.ToDate. Any
                        // other value is parsed, formatted as yyyy-MM-dd and parsed again, which
                        // drops the time of day.
                        if (dt.Rows[i]["EntryIntoForceTime"] == DBNull.Value)
                        {
                            row["EntryIntoForceTime"] = DBNull.Value;
                        }
                        else
                        {
                            decimal num;
                            if (decimal.TryParse(dt.Rows[i]["EntryIntoForceTime"].ToString(), out num)) //判断是否是数字类型
                            {
                                row["EntryIntoForceTime"] = ToDateTimeValue.ToDate(num);
                            }
                            else
                            {
                                row["EntryIntoForceTime"] = Converter.Convert<DateTime>(Converter.Convert<DateTime>(dt.Rows[i]["EntryIntoForceTime"]).ToString("yyyy-MM-dd"));
                            }
                        }

                        // Rows missing a client id or start date are reported and skipped. They
                        // are never added, so they are not counted in the totals below.
                        if (dr2["CliendId"] == DBNull.Value)
                        {
                            msg = msg + row["CliendId"].ToString() + ":" + Language.Get("Lang.Alert.Required", "Lang.CliendId") + "\r\n";
                            continue;
                        }
                        if (dr2["EntryIntoForceTime"] == DBNull.Value)
                        {
                            msg = msg + row["EntryIntoForceTime"].ToString() + ":" + Language.Get("Lang.Alert.Required", "Lang.EntryIntoForceTime") + "\r\n";
                            continue;
                        }
                        row["RechargeAmount"] = Converter.Convert<decimal?>(dr2["RechargeAmount"]);
                        row["ContractName"] = Converter.Convert<string>(dr2["ContractName"]);

                        row["StandardAmount"] = Converter.Convert<string>(dr2["StandardAmount"]);

                        // Rows are appended, so importing twice doubles the entries.
                        DataTable.Rows.Add(row);
                    }

                    // Every skipped-row message is shown together in one box rather than once per
                    // row.
                    if (!string.IsNullOrEmpty(msg))
                    {
                        MessageUtils.ShowText("", msg); //统一显示在存在错误数据
                    }
                    //数据统计
                    this.ClientNum = DataTable.Rows.Count.ToString();
                    decimal total = 0;
                    foreach (DataRow r in DataTable.Rows)
                    {
                        decimal v;
                        if (decimal.TryParse(r["RechargeAmount"].ToString(), out v)) total += v;
                    }
                    this.TotalRechargeAmount = total.ToString();
                }
                catch (Exception ex)
                {
                    // Any failure while reading the file or building rows ends the import here.
                    // Rows already appended stay in the table.
                    System.Windows.MessageBox.Show(Language.Get("Lang.ExcelError") + ex.Message);
                }
            }
        }

        /// <summary>
        /// The template headers use the same localized names as the Import mapping, so a filled-in
        /// template can be imported back.
        /// </summary>
        public void DownloadTemplate()
        {
            var model = new List<ExcelGridTextColumn>()
            {
                new ExcelGridTextColumn(Language.Get("Lang.CliendId"),"CliendId"),
                new ExcelGridTextColumn(Language.Get("Lang.EntryIntoForceTime"),"EntryIntoForceTime"),
                new ExcelGridTextColumn(Language.Get("Lang.RechargeAmount"),"RechargeAmount"),
                new ExcelGridTextColumn(Language.Get("Lang.StandardAmount"),"StandardAmount"),
                new ExcelGridTextColumn(Language.Get("Lang.ContractName"),"ContractName")
            };
            ExportUtils.DownloadTemplate(model, Language.Get("Lang.ContractPlanTemplate"));
        }
        /// <summary>
        /// Appends a blank, unchecked row. The typed bool column takes the text "False" as false.
        /// </summary>
        public void AddLine()
        {
            var row = DataTable.NewRow();
            // Blank rows still pass through Add's checks, so an empty line is marked as failed and
            // not posted.
            row["IsSelected"] = "False";
            DataTable.Rows.Add(row);
            //更新数据统计
            this.ClientNum = DataTable.Rows.Count.ToString();
            DataTable = DataTable.DefaultView.ToTable();
        }


        /// <summary>
        /// Rows are collected first and removed afterwards, because removing from Rows while
        /// looping over it throws. A checked bool gives the text "True", while a DBNull cell gives
        /// an empty string and is kept.
        /// </summary>
        public void DeleteLine()
        {
            List<DataRow> deletelist = new List<DataRow>();
            foreach (DataRow row1 in DataTable.Rows)
            {
                var selected = row1["IsSelected"].ToString();
                if (selected.Equals("True"))
                {
                    deletelist.Add(row1);
                }
            }
            foreach (DataRow row in deletelist)
            {
                DataTable.Rows.Remove(row);
            }
            // The copy makes the grid redraw without the removed rows.
            DataTable = DataTable.DefaultView.ToTable();
        }
    }
}
