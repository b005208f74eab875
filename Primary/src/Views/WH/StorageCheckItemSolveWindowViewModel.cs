/*
 * Backs a dialog that resolves a stock-check item. Save reads the item's ID from ParaRow, builds a
 * JSON body from that ID, the memo and a status picked from Fix, and posts it to /check/solve. It
 * closes the dialog with DialogResult true only when the response reports success. Close sets
 * DialogResult false, and the opener must set ParaRow before Save runs.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using System;
using System.Data;
using System.Windows;

namespace Primary.Views.WH
{
    class StorageCheckItemSolveWindowViewModel : NotificationObject
    {
        #region 变量
        public DelegateCommand LoadedCommand { get; set; }
        public DelegateCommand UnLoadedCommand { get; set; }
        public DelegateCommand ClientCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        /// <summary>
        /// Only true selects the "Fix" status; false or null sends "Close", so Save never reads
        /// CloseSolve.
        /// </summary>
        private bool? _fix = false;

        public bool? Fix
        {
            get { return _fix; }
            set
            {
                _fix = value;
                RaisePropertyChanged("Fix");
            }
        }

        private bool? _close = true;

        public bool? CloseSolve
        {
            get { return _close; }
            set
            {
                _close = value;
                RaisePropertyChanged("CloseSolve");
            }
        }

        private string _solution;

        public string Solution
        {
            get { return _solution; }
            set
            {
                _solution = value;
                RaisePropertyChanged("Solution");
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

        private DataRowView _paraRow;

        public DataRowView ParaRow
        {
            get { return _paraRow; }
            set
            {
                _paraRow = value;
                RaisePropertyChanged("ParaRow");
            }
        }
        #endregion

        public StorageCheckItemSolveWindowViewModel()
        {
            LoadedCommand = new DelegateCommand(Loaded);
            UnLoadedCommand = new DelegateCommand(UnLoaded);
            SaveCommand = new DelegateCommand<Window>(Save);
            CloseCommand = new DelegateCommand<Window>(Close);
        }

        void Init(string type)
        {
        }

        private void UnLoaded()
        {

        }
        private void Loaded()
        {
            Init("1");
        }
        public void Save(Window win)
        {
            try
            {
                // A null ParaRow or a missing ID column throws here, and the catch below shows the
                // message.
                var did = Converter.Convert<int?>(ParaRow["ID"]);
                var memo = Memo;
                // Newtonsoft writes the members in declaration order: ID 7, memo "ok" and Fix true
                // give {"id":7,"desc":"ok","status":"Fix"}.
                var solve = new
                {
                    id = did,
                    desc = memo,
                    status = Fix == true ? "Fix" : "Close"
                };

                // An ID that converts to null stops the save before anything is posted.
                if (!solve.id.HasValue)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Id"));

                    return;
                }

                var postData = JsonConvert.SerializeObject(solve);

                var res = DataRequest.Post<int?>("/check/solve", postData, 5 * 60 * 1000, true);

                if (res.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.UpdateSuccess"));
                    // Setting DialogResult on a window opened with ShowDialog closes it and
                    // returns true to the opener; on failure the window stays open so the user can
                    // retry.
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.UpdateFailed") + " " + res.Message);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void Close(Window win)
        {
            // Closes the dialog and returns false, which tells the opener not to refresh.
            win.DialogResult = false;
        }
    }
}
