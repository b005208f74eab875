/*
 * Scans accepted-package barcodes one at a time. NOInputCommand runs NOInput, which posts the
 * scanned NO to /acceptPackage/add. On success, NOInput reads the stored row back from
 * t_accept_package and appends it to the on-screen Data table. Every outcome, including an empty
 * scan or an exception, is reported through Hint, which sets Message and IsSuccess, clears NO,
 * asks for focus on the input again and speaks a success or failure word, so the operator can scan
 * the next barcode right away.
 */
using System;
using System.Linq;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Utils;
using Controls;
using Core.Proxy;
using Newtonsoft.Json;
using Primary.Views.OM;
using System.Data;
using System.Windows;
using Primary;

namespace Primary.ViewModels.OM
{
    public class AcceptPackageAddViewModel : NotificationObject
    {
        public DelegateCommand NOInputCommand { get; private set; }
        public AcceptPackageAddViewModel()
        {
            NOInputCommand = new DelegateCommand(NOInput);
            BaseSql = @"select * from t_accept_package t";

            // Appending " where 1 != 1" makes the query return no rows but the full column set of
            // t_accept_package, so Data starts empty yet already has the BARCODE, CREATE_USER,
            // CREATE_DATE and REFERENCE_TYPE columns that NOInput later fills.
            Data = DataRequest.Query(BaseSql + " where 1 != 1", DataColumnUtils.IsSelectedDefaultFalse, true);
        }
        private string _barCode;
        public string BarCode
        {
            get { return _barCode; }
            set { _barCode = value; RaisePropertyChanged("BarCode"); }
        }

        public string BaseSql { get; set; }

        private DataTable _data;
        public DataTable Data
        {
            get { return _data; }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }

        /// <summary>
        /// 订单号
        /// </summary>
        private string _no;
        public string NO
        {
            get { return _no; }
            set { _no = value; RaisePropertyChanged("NO"); }
        }

        private string _storageBlockName;
        public string StorageBlockName
        {
            get { return _storageBlockName; }
            set { _storageBlockName = value; RaisePropertyChanged("StorageBlockName"); }
        }
        /// <summary>
        /// Starts true, and Hint sets it to true after every scan. Because the setter does not
        /// compare values, it raises PropertyChanged even when the value is already true, which
        /// lets the view move focus back to the input.
        /// </summary>
        private bool _isWaybillnumberFocus = true;
        public bool IsWaybillnumberFocus
        {
            get { return _isWaybillnumberFocus; }
            set
            {
                _isWaybillnumberFocus = value;
                RaisePropertyChanged("IsWaybillnumberFocus");
            }
        }

        private string _message;
        public string Message
        {
            get { return _message; }
            set { _message = value; RaisePropertyChanged("Message"); }
        }

        /// <summary>
        /// Null until the first Hint; afterwards true or false, following the last outcome.
        /// </summary>
        private bool? _isSuccess;
        public bool? IsSuccess
        {
            get { return _isSuccess; }
            set { _isSuccess = value; RaisePropertyChanged("IsSuccess"); }
        }

        private void NOInput()
        {
            // An empty or null NO ends here with a failure Hint, so no request is sent.
            if (string.IsNullOrEmpty(NO))
            {
                Hint(Language.Get("Lang.PleaseScanningBarcode"), false);
                return;
            }
            bl<string> bl = new bl<string>(NO);
            try
            {
                string data = JsonConvert.SerializeObject(bl);
                // Posts the JSON with a timeout of 5 * 60 * 1000 = 300,000, five minutes expressed
                // in milliseconds. Only a Status of exactly "success" counts as accepted; any
                // other status shows the server's Message.
                Result<object> result = DataRequest.Post<object>("/acceptPackage/add", data, 5 * 60 * 1000, true);

                if (result.Status == "success")
                {
                    //检入成功
                    string sql = BaseSql + " where t.barcode=?";
                    // The barcode is bound as a ? parameter. If no row comes back, the package
                    // still counts as added, but nothing is appended to the grid.
                    DataTable dt = DataRequest.Query(sql, new object[] { bl.barcode }, DataColumnUtils.IsSelectedDefaultFalse, true);
                    if (dt.Rows.Count > 0)
                    {
                        DataRow dataRow = Data.NewRow();
                        dataRow["BARCODE"] = dt.Rows[0]["BARCODE"];
                        dataRow["CREATE_USER"] = dt.Rows[0]["CREATE_USER"];
                        dataRow["CREATE_DATE"] = dt.Rows[0]["CREATE_DATE"];
                        dataRow["REFERENCE_TYPE"] = dt.Rows[0]["REFERENCE_TYPE"];
                        Data.Rows.Add(dataRow);
                        // ToTable builds a new DataTable, so assigning it goes through the Data
                        // setter and raises PropertyChanged, and the grid rebinds to a table that
                        // includes the new row.
                        Data = Data.DefaultView.ToTable();
                    }
                    this.StorageBlockName = string.Empty;
                    Hint(Language.Get("Lang.AddSuccess"), true);
                }
                else
                {
                    this.StorageBlockName = string.Empty;
                    Hint(Language.Get("Lang.AddFailed") + ": " + result.Message, false);
                }
            }
            catch (Exception ex)
            {
                // Any exception from serialization, the request or the read-back is reported as a
                // failed add, with the exception's message.
                StorageBlockName = string.Empty;
                Hint(Language.Get("Lang.AddFailed") + ": " + ex.Message, false);
            }
        }

        /// <summary>
        /// Called at the end of each NOInput outcome. Clearing NO here means the next scan always
        /// starts from an empty input, whatever happened before.
        /// </summary>
        private void Hint(string message, bool isSuccess)
        {
            Message = message;
            IsSuccess = isSuccess;
            NO = null;
            IsWaybillnumberFocus = true;
            if (IsSuccess == true)
            {
                Speech.SpeakAsync(Language.Get("Lang.Success"));
            }
            else
            {
                Speech.SpeakAsync(Language.Get("Lang.Failed"));
            }
        }
    }
}
