/*
 * Loads the forwarding history of the order row held in Row. QueryCommand runs Query, which reads
 * the row's WAYBILL_NUM, builds the SQL text and assigns the result to DataList, newest request
 * first.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Data;

namespace Primary.ViewModels.WarehouseManage
{
    class ForwardingHistoryPageViewModel : NotificationObject
    {
        private DataRowView _row;
        private DataTable _dataList;

        public DelegateCommand QueryCommand { get; private set; }

        public DataRowView Row { get { return _row; } set { _row = value; RaisePropertyChanged("Row"); } }

        public DataTable DataList { get { return _dataList; } set { _dataList = value; RaisePropertyChanged("DataList"); } }

        public ForwardingHistoryPageViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
        }

        private void Query()
        {
            // Single quotes are doubled so the value stays inside the quoted literal, e.g. A'1
            // becomes A''1. Row must be set, because a null Row throws here and nothing catches
            // it.
            string sql = string.Format(
                @"SELECT * FROM t_order_forward t where client_number = '{0}' order by request_time desc", Convert.ToString(this.Row["WAYBILL_NUM"]).Replace("'", "''"));
            DataList = Core.Proxy.DataRequest.Query(sql);
        }
    }
}
