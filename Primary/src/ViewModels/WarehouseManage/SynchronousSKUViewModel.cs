/*
 * Posts one JSON request per entered SKU to the inventory history sync endpoint, using a date
 * range and depot, after checking that every input is filled. Synchronous validates the inputs,
 * formats the dates into the startTime and endTime fields, and splits the SKU text into lines. It
 * then sends the requests on a background worker while a loading window is open, and shows the
 * collected failures, or a success notice, when the worker completes.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.Views.Common;
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Forms;

namespace Primary.ViewModels.WarehouseManage
{
    class SynchronousSKUViewModel: NotificationObject
    {
        public DelegateCommand SynchronousCommand { get; private set; }

        public DelegateCommand<Window> CancelCommand { get; private set; }

        /// <summary>
        /// Date strings sent in each request. Their names become the JSON keys startTime and
        /// endTime.
        /// </summary>
        private string startTime;

        private string endTime;

        private string _Skus;
        public string Skus
        {
            get { return _Skus; }
            set
            {
                _Skus = value;
                RaisePropertyChanged("Skus");
            }
        }

        private DateTime? _startTime;
        public DateTime? StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                RaisePropertyChanged("StartTime");
            }
        }

        private DateTime? _endTime;
        public DateTime? EndTime
        {
            get { return _endTime; }
            set
            {
                _endTime = value;
                RaisePropertyChanged("EndTime");
            }
        }

        private string _depot;
        public string Depot
        {
            get { return _depot; }
            set
            {
                _depot = value;
                RaisePropertyChanged("Depot");
            }
        }

        public SynchronousSKUViewModel()
        {
            CancelCommand = new DelegateCommand<Window>(Cancel);
            SynchronousCommand = new DelegateCommand(Synchronous);
        }

        private void Synchronous()
        {
            // Checks run in this order and stop at the first empty input, so only one missing
            // field is reported per attempt.
            if (String.IsNullOrEmpty(Skus))
            {
                System.Windows.Forms.MessageBox.Show(
                    Language.Get("Lang.Validate.Required", "Lang.Sku"));
                return;
            }
            if (String.IsNullOrEmpty(Depot))
            {
                System.Windows.Forms.MessageBox.Show(
                    Language.Get("Lang.Validate.Required", "Lang.Depot"));
                return;
            }
            if (StartTime == null)
            {
                System.Windows.Forms.MessageBox.Show(
                    Language.Get("Lang.Validate.Required", "Lang.CreationDate"));
                return;
            }
            if (EndTime == null)
            {
                System.Windows.Forms.MessageBox.Show(
                    Language.Get("Lang.Validate.Required", "Lang.Date"));
                return;
            }
            // Both dates are non-null here, so the null branches are never taken. The format drops
            // the time of day and keeps only year, month and day.
            startTime = StartTime.HasValue ? ((DateTime)StartTime).ToString("yyyy-MM-dd") : null;
            endTime = EndTime.HasValue ? ((DateTime)EndTime).ToString("yyyy-MM-dd") : null;

            // Splits on CRLF or a lone CR, so SKUs separated only by LF stay one entry. A trailing
            // newline leaves an empty last entry: "A\r\nB\r\n" gives A, B and an empty string, and
            // each of them is posted.
            string[] skus = Regex.Split(Skus, "\r\n|\r", RegexOptions.IgnoreCase);
            string errMsg = string.Empty;

            LoadingWindow load = new LoadingWindow();
            load.Show();
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                foreach (var item in skus)
                {                 
                    string data = JsonConvert.SerializeObject(new { startTime, endTime, depot = Depot, sku =item });
                    
                    var result = DataRequest.Post<object>("/inventory/history/sync", data, 300000, true);
                    // A failed SKU does not stop the loop. Its message is appended and the next
                    // SKU is still sent.
                    if (result.Status != "success")
                    {
                        errMsg += Language.Get("Lang.InstructionSentFail") + " " + item + ": " +
                                 EH.Parse(result.Message);
                    }
                }
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                // e.Error is set only if DoWork threw, which ends the loop early, so any later
                // SKUs are not sent.
                if (e.Error != null)
                {
                    errMsg += e.Error.Message;
                }
                if (!String.IsNullOrEmpty(errMsg))
                {
                    Primary.Utils.MessageUtils.Show(errMsg);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(
                        Language.Get("Lang.InstructionSent"));
                }                

                // Closes the loading window after either message, so it stays open until the
                // result has been shown.
                load.Close();
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Closes whichever window is passed as the command parameter.
        /// </summary>
        private void Cancel(Window win)
        {
            win.Close();
        }
    }
}
