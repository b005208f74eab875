/*
 * View model for a page that runs one fixed order query and shows the result table. The
 * constructor binds QueryCommand to Query. Query assigns the returned table through the DataTable
 * property so the bound view refreshes, then shows its column and row counts in a message box. Any
 * exception from the request or the count display is caught and only its message is shown.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Data;
using System.Windows;

namespace Primary.ViewModels
{
    public class IndexPageViewModel : NotificationObject
    {
        #region 变量

        private string _serviceProvider;
        private string _expressModel;
        private DataTable _dataTable;

        #endregion

        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand SelectClientCommand { get; private set; }
        public DelegateCommand<object> CallCommand3 { get; private set; }
        public IndexPageViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
        }

        #region 属性
        public string ServiceProvider
        {
            get { return _serviceProvider; }
            set { _serviceProvider = value; RaisePropertyChanged("ServiceProvider"); }
        }
        public string ExpressModel
        {
            get { return _expressModel; }
            set { _expressModel = value; RaisePropertyChanged("ExpressModel"); }
        }
        public DataTable DataTable
        {
            get { return _dataTable; }
            set { _dataTable = value; RaisePropertyChanged("DataTable"); }
        }
        #endregion


        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            try
            {
                // The SQL is a constant with no parameters, so every run returns the same
                // selection of order columns.
                DataTable = Core.Proxy.DataRequest.Query("Select t.client_id,t.waybill_num,t.transfer_num,t.create_date,t.weight,t.status from t_order t");
                // The counts are read after the assignment, so if this line throws, the new table
                // is still bound.
                MessageBox.Show("查询结果 列数：" + DataTable.Columns.Count.ToString()+"\t行数："+ DataTable.Rows.Count.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

       
    }
}
