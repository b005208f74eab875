/*
 * Backs a dialog for choosing several service types of one service provider. The caller sets
 * ServiceProvideId, then QueryCommand loads that provider's t_service_type rows into DataTable,
 * where the grid's IsSelected column marks the choices. OK joins the NAME and ID values of the
 * ticked rows with commas into ServiceType and Result and accepts the dialog, so the caller reads
 * those two properties after ShowDialog returns true; Cancel rejects it.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System.Windows;
using Core.Proxy;
using Newtonsoft.Json;
using Primary.Utils;

namespace Primary.ViewModels.LC
{
    public class SelectTypeViewModel : NotificationObject
    {
        private Dictionary<string, object> _data = new Dictionary<string, object>();
        public DelegateCommand<Window> OKCommand { get; private set; }
        public DelegateCommand<Window> CancelCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        private DataTable _dataTable;//服务类型表格数据
        private DataRow _row;
        private string _serviceType;
        private string _result;
        private int? _serviceTypeId;
        private int? _serviceProvideId;
        public DataTable DataTable
        {
            get { return _dataTable; }
            set
            {
                _dataTable = value;
                RaisePropertyChanged("DataTable");
            }
        }
        public DataRow Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }
        public string ServiceType
        {
            get { return _serviceType; }
            set
            {
                _serviceType = value;
                RaisePropertyChanged("ServiceType");
            }
        }
        public string Result
        {
            get { return _result; }
            set
            {
                _result = value;
                RaisePropertyChanged("Result");
            }
        }
        public Dictionary<string, object> Data
        {
            get { return _data; }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }
        public int? ServiceTypeId
        {
            get { return _serviceTypeId; }
            set
            {
                _serviceTypeId = value;
                RaisePropertyChanged("ServiceTypeId");
            }
        }
        //ServiceProvideId
        public int? ServiceProvideId
        {
            get { return _serviceProvideId; }
            set
            {
                _serviceProvideId = value;
                RaisePropertyChanged("ServiceProvideId");
            }
        }
        //构造方法/////////////////////////////////////////////////
        public SelectTypeViewModel()
        {
            OKCommand = new DelegateCommand<Window>(OK);
            CancelCommand = new DelegateCommand<Window>(Cancel);
            QueryCommand = new DelegateCommand(Query);
        }
        public Window Win { get; set; }
        //方法/////////////////////////////////////////////////////
        public void Query()
        {
            //查询选项值
            if (ServiceProvideId.HasValue)
            {
                // Without ServiceProvideId nothing is queried and DataTable stays as it was; a
                // null query result likewise keeps the previous table.
                var sql = string.Format("select * from t_service_type t where t.service_provider_id={0}", ServiceProvideId);
                var tmp = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
                if(tmp!=null)
                {
                    DataTable = tmp;
                }
            }
         }
        public void OK(Window window)
        {
            // Needs Query to have loaded DataTable. bool.Parse accepts only the text True or False
            // in any letter case, so a row whose IsSelected is empty or DBNull makes OK throw.
            List<DataRow> list2 = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
            if (list2 != null && list2.Count > 0)
            {
                List<string> nameList = new List<string>();
                List<string> idList = new List<string>();
                foreach (DataRow row in list2)
                {
                    nameList.Add(row["NAME"].ToString());
                    idList.Add(row["ID"].ToString());
                }
                // E.g. ticked rows (NAME 'A', ID 3) and (NAME 'B', ID 7) give ServiceType 'A,B'
                // and Result '3,7', in the order the rows have in DataTable.
                ServiceType = string.Join(",", nameList);
                Result = string.Join(",", idList);
                // With a null window the selection is still stored in ServiceType and Result; only
                // the closing is skipped.
                if (window != null)
                {
                    window.DialogResult = true;
                    window.Close();
                }
            }
            else
            {
                // With nothing ticked the dialog stays open and both result properties keep their
                // earlier values.
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }
        public void Cancel(Window window)
        {
            if (window != null)
            {
                // DialogResult false tells a ShowDialog caller that nothing was chosen;
                // ServiceType and Result are left unchanged.
                window.DialogResult = false;
                window.Close();
            }
        }
        
    }
}
