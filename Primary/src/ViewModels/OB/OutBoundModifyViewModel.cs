/*
 * Sends the STATUS of every row in the bound DataSouse table back to the server, one
 * "/outbound/updateStatus" request per row, from a dialog whose Window is passed in as the command
 * parameter. Save runs through all rows before deciding anything: if no row failed it shows a
 * success toast and closes the dialog with DialogResult true, otherwise it lists the failed rows
 * in a text window and leaves the dialog open. DataSouse must be filled by the caller before Save
 * runs.
 */
using Controls;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using System;
using System.Data;
using System.Windows;

namespace Primary.ViewModels.OB
{
    public class OutBoundModifyViewModel:NotificationObject
    {
        #region property
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CancelCommand { get; private set; }
        private DataRowView _row;
        public DataTable _dataSouse;
        public DataRowView Row
        {
            get
            {
                return _row;
            }
            set
            {
                _row = value;
                this.RaisePropertyChanged("Row");
            }
        }
        public DataTable DataSouse
        {
            get { return _dataSouse; }
            set { _dataSouse = value; this.RaisePropertyChanged(nameof(DataSouse)); }
        }
        #endregion
        public OutBoundModifyViewModel()
        {
            CancelCommand = new DelegateCommand<Window>(Cancel);
            SaveCommand = new DelegateCommand<Window>(Save);

        }
        /// <summary>
        /// A failing row does not stop the loop, so every row gets its own request; an empty table
        /// makes no requests and counts as success.
        /// </summary>
        public void Save(Window win)
        {
            try
            {
                // Stays null until a row fails, so the null check after the loop decides between
                // success and the error window.
                string result = null;
                foreach (var item in DataSouse.Rows)
                {
                    // Only the ID and STATUS columns are sent, serialized to JSON as
                    // {"id":…,"status":…}.
                    var param = new
                    {
                        id = ((DataRow)item)["ID"],
                        status = ((DataRow)item)["STATUS"],
                    };
                    try
                    {
                        string postData = JsonConvert.SerializeObject(param);
                        var ma = DataRequest.Post<int?>("/outbound/updateStatus", postData,300000,true);
                        if(ma.Status == "error")
                        {
                            // Each failure appends one line "INNER_NUMBER:message", e.g.
                            // "OB001:not found" followed by a line break, so the error window
                            // lists one failed row per line.
                            result = result + ((DataRow)item)["INNER_NUMBER"].ToString() + ":" + ma.Message + "\r\n";
                        }

                    }
                    catch (Exception ex)
                    {
                        // Exceptions from serialization or the request are reported the same way
                        // as an "error" status, so one bad row cannot stop the remaining rows.
                        result = result + ((DataRow)item)["INNER_NUMBER"].ToString() + ":" + ex.Message + "\r\n";
                    }
                }
                if (result == null)
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    win.DialogResult = true;
                }
                else
                {
                    TextWindow textWindow = new TextWindow() { Text = result };
                    textWindow.ShowDialog();
                }


            }
            catch (Exception ex)
            {

            }


        }
        /// <summary>
        /// Sets DialogResult to true on cancel as well, so the caller gets the same result it gets
        /// after a successful save.
        /// </summary>
        public void Cancel(Window win)
        {
            try
            {
                win.Close();
                win.DialogResult = true;
            }
            catch (Exception ex)
            {

            }
        }
    }
}
