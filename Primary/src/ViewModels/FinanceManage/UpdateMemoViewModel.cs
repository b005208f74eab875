/*
 * Backs a dialog that edits the memo of one client bill. The caller sets BillId (and optionally
 * Memo). Save posts both to the update endpoint and closes the window with true on success, and
 * Cancel closes it with false.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using System.Windows;

namespace Primary.ViewModels.FinanceManage
{
    internal class UpdateMemoViewModel : NotificationObject
    {


        private string _memo;
        private string _billId;

        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CancelCommand { get; private set; }
        public string Memo
        {
            get { return _memo; }
            set { _memo = value; RaisePropertyChanged("Memo"); }
        }

        public string BillId
        {
            get { return _billId; }
            set { _billId = value; RaisePropertyChanged("BillId"); }
        }

        public UpdateMemoViewModel()
        {
            SaveCommand = new DelegateCommand<Window>(Save);
            CancelCommand = new DelegateCommand<Window>(Cancel);
        }
        /// <summary>
        /// A null Memo does nothing and leaves the dialog open. An empty memo is still sent.
        /// </summary>
        public void Save(Window win)
        {

            if (Memo != null)
            {
                // The memo is trimmed before sending, so leading and trailing spaces are not
                // saved.
                string _json = JsonConvert.SerializeObject(new { id = BillId, memo = Memo.Trim() });

                var result = DataRequest.Post<object>("/fm/clientBill/update", _json, 300000);
                if (result.Status == "success")
                {
                    MessageBox.Show(Language.Get("Lang.SaveSuccess"));
                    // Setting DialogResult closes a window shown with ShowDialog. On failure the
                    // window stays open so the user can retry.
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.UpdateFailed") + " " + result.Message);
                }
            }
            else { return; }

        }
        public void Cancel(Window win)
        {
            // Closes the dialog with false and posts nothing.
            win.DialogResult = false;
        }
    }
}
