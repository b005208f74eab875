/*
 * Turns two optional filters into a parameterized select on t_waybill_number and assigns the
 * result to DataTable, whose setter raises the change notice for the bound view. Add and Import
 * open modal windows and then refresh through Query. Add passes the current ExpressModelCode into
 * the add window first and refreshes only when that dialog returns true. Import refreshes after
 * any close.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Utils;
using Primary.Views.LC;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace Primary.ViewModels
{
    /// <summary>
    /// 运单号管理：lists the waybill numbers kept in t_waybill_number, filtered by delivery mode
    /// and number, and opens the add and import windows.
    /// </summary>
    public class WaybillNumberManagementViewModel : NotificationObject
    {
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand ImportCommand { get; private set; }

        private string _waybillNumAuth;
        public string WaybillNumAuth
        {
            get { return _waybillNumAuth; }
            set { _waybillNumAuth = value; RaisePropertyChanged("WaybillNumAuth"); }
        }

        private string _expressModelCode;
        public string ExpressModelCode
        {
            get { return _expressModelCode; }
            set { _expressModelCode = value; RaisePropertyChanged("ExpressModelCode"); }
        }

        private string _waybillNum;
        public string WaybillNum
        {
            get { return _waybillNum; }
            set { _waybillNum = value; RaisePropertyChanged("WaybillNum"); }
        }

        private DataTable _dataTable;
        public DataTable DataTable
        {
            get { return _dataTable; }
            set { _dataTable = value; RaisePropertyChanged("DataTable"); }
        }

        private DataRowView _row;
        public DataRowView Row
        {
            get { return _row; }
            set { _row = value; RaisePropertyChanged("Row"); }
        }

        public WaybillNumberManagementViewModel()
        {
            // The W_WaybillNum permission shows the add and import buttons, as the menu's
            // W_/R_WaybillNum pair suggests.
            WaybillNumAuth = UserPermition.HasPermition("W_WaybillNum") ? "Visible" : "Collapsed";
            QueryCommand = new DelegateCommand(Query);
            AddCommand = new DelegateCommand(Add);
            ImportCommand = new DelegateCommand(Import);
        }

        public void Query()
        {
            try
            {
                // Each filter adds one "?" clause and one argument in the same order, so
                // placeholders and args stay aligned. For example, ExpressModelCode " SF " and
                // WaybillNum "123" give " and t.express_model_code = ? and t.waybill_num like ?"
                // with args "SF" and "%123%".
                string where = "";
                List<object> args = new List<object>();
                // Null, empty or whitespace-only filters add no clause.
                if (!string.IsNullOrWhiteSpace(ExpressModelCode))
                {
                    where += " and t.express_model_code = ?";
                    args.Add(ExpressModelCode.Trim());
                }
                if (!string.IsNullOrWhiteSpace(WaybillNum))
                {
                    where += " and t.waybill_num like ?";
                    args.Add("%" + WaybillNum.Trim() + "%");
                }
                // "1=1" lets every clause start with " and" whichever filters are present. With no
                // filters, all rows come back sorted by waybill_num.
                string sql = "select t.* from t_waybill_number t where 1=1" + where + " order by t.waybill_num";
                DataTable = DataRequest.Query(sql, args.ToArray());
            }
            catch (Exception ex)
            {
                // On failure the message is shown and DataTable keeps its previous rows.
                MessageBox.Show(ex.Message);
            }
        }

        public void Add()
        {
            WaybillNumberAddWindow win = new WaybillNumberAddWindow();
            (win.DataContext as WaybillNumberAddViewModel).ExpressModelCode = ExpressModelCode;
            if (win.ShowDialog() == true)
            {
                Query();
            }
        }

        public void Import()
        {
            WaybillNumberImportWindow win = new WaybillNumberImportWindow();
            win.ShowDialog();
            // The dialog result is ignored, so the list is reloaded even when the import window is
            // cancelled.
            Query();
        }
    }
}
