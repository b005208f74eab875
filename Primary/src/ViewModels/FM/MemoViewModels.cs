/*
 * Holds a plain bill-line record and two small dialog view models that save a memo. Each dialog
 * receives its window as the command parameter, posts a JSON body with an id and a memo, and on
 * success sets DialogResult to true, which closes a window opened with ShowDialog. The caller must
 * set BillId or Id before Save runs, because both are sent as given.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Utils;
using Primary.Views.WIN;
using Primary.Views.FM;
using Newtonsoft.Json;
using Core.Proxy;
using Primary.ViewModels.WIN;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;

namespace Primary.ViewModels.FM
{
    /// <summary>
    /// If filled through NPOIHelper.DataTableToList, each property takes the column of its name,
    /// case ignored; the nullable decimals keep an empty cell as null instead of 0.
    /// </summary>
    public class ServiceProviderBillMergedData
    {
        public string WAYBILLNUM { get; set; }
        public decimal? NUMBEROFPIECES { get; set; }
        public decimal? WEIGHT { get; set; }
        public decimal? VOLUME { get; set; }
        public decimal? MONEY { get; set; }
        public string MEMO { get; set; }
    }

    class UpdateMemoViewModel : NotificationObject
    {
        private string _memo;
        public string Memo { get { return _memo; } set { _memo = value; this.RaisePropertyChanged("Memo"); } }
        private string _billId;
        public string BillId { get { return _billId; } set { _billId = value; this.RaisePropertyChanged("BillId"); } }
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CancelCommand { get; private set; }
        public UpdateMemoViewModel()
        {
            this.SaveCommand = new DelegateCommand<Window>(Save);
            this.CancelCommand = new DelegateCommand<Window>(Cancel);
        }
        public void Save(Window win)
        {
            // A null memo returns with no message, but an empty or all-space memo is still sent.
            if(this.Memo != null)
            {
                // Trim removes outer spaces, so "  late fee " is sent as "late fee".
                var newBill = new { id = BillId, memo = Memo.Trim() };
                string json1 = JsonConvert.SerializeObject(newBill);
                var res = DataRequest.Post<object>("/fm/clientBill/update", json1, 300000, true);
                if (res.Status == "success")
                {
                    MessageBox.Show(Language.Get("Lang.SaveSuccess"));
                    // On failure DialogResult is left unset, so the dialog stays open for another
                    // try.
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.UpdateFailed") + " " + res.Message);
                }
            }else
            {
                return;
            }
        }
        public void Cancel(Window win)
        {
            win.DialogResult = false;
        }
    }

    public class UpdateBillMemoViewModel : NotificationObject
    {
        #region Properties
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        private string _memo;
        public string Memo { get { return _memo; } set { _memo = value; this.RaisePropertyChanged("Memo"); } }
        private int? _id;
        /// <summary>
        /// Visibility is computed from Id, so this setter also raises it to keep the binding
        /// current.
        /// </summary>
        public int? Id { get { return _id; } set { _id = value; this.RaisePropertyChanged("Id"); this.RaisePropertyChanged("Visibility"); } }
        private Dictionary<String, Object> _data;
        public Dictionary<String, Object> Data { get { return _data; } set { _data = value; this.RaisePropertyChanged("Data"); } }
        #endregion Properties
        /// <summary>
        /// Returns the text of a WPF Visibility value; a null Id, for example before the caller
        /// sets it, hides the bound element.
        /// </summary>
        public string Visibility { get { return Id == null ? "Collapsed" : "Visible"; } }
        public UpdateBillMemoViewModel()
        {
            this.SaveCommand = new DelegateCommand<Window>(Save);
            this.CloseCommand = new DelegateCommand<Window>(CloseWindown);
        }
        public void Save(Window win)
        {
            var args = new { id = Id, memo = Memo };
            // Unlike UpdateMemoViewModel, an all-space memo is rejected here, and the memo is sent
            // without trimming.
            if (string.IsNullOrWhiteSpace(args.memo))
            {
                MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.UpdateMemo"));
                return;
            }
            var json1 = JsonConvert.SerializeObject(args);
            var res = DataRequest.Post<string>("/fm/clientBill/updateBillItem", json1, 300000, true);
            if (res.Status == "success")
            {
                Toast.Show(Language.Get("Lang.SaveSuccess"));
                win.DialogResult = true;
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.SaveFailed") + ":" + res.Message);
            }
            return;
        }
        /// <summary>
        /// Closes without setting DialogResult, so ShowDialog returns false to the caller.
        /// </summary>
        public void CloseWindown(Window win)
        {
            win.Close();
        }

    }
}
