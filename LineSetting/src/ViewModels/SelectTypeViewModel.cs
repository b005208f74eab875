/*
 * Lets the user pick one or more service types of one service provider in a modal dialog, and
 * hands the choice back as two comma-joined strings. The caller sets ServiceProvideId and runs
 * Query, which loads that provider's rows from t_service_type into DataTable. The grid toggles
 * each row's IsSelected column. OK joins the NAME and ID values of the ticked rows into
 * ServiceType and Result and closes with DialogResult true, while Cancel closes with false.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace LineSetting.ViewModels
{
    public class SelectTypeViewModel : NotificationObject
    {
        /// <summary>
        /// Bound grid source. It stays null until Query gets a non-null result, and a later null
        /// result keeps the previous table.
        /// </summary>
        private DataTable _dataTable;
        public DelegateCommand<Window> OKCommand { get; private set; }
        public DelegateCommand<Window> CancelCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        public DataTable DataTable
        {
            get
            {
                return _dataTable;
            }
            set
            {
                _dataTable = value;
                this.RaisePropertyChanged("DataTable");
            }
        }
        private DataRow _row;
        public DataRow Row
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
        private string _serviceType;
        /// <summary>
        /// 资源类型
        /// </summary>
        public string ServiceType
        {
            get
            {
                return _serviceType;
            }
            set
            {
                _serviceType = value;
                this.RaisePropertyChanged("ServiceType");
            }
        }
        private string _result;
        public string Result
        {
            get
            {
                return _result;
            }
            set
            {
                _result = value;
                this.RaisePropertyChanged("Result");
            }
        }
        private Dictionary<string, object> _data = new Dictionary<string, object>();
        public Dictionary<string, object> Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
                this.RaisePropertyChanged("Data");
            }
        }

        private int? _serviceTypeId;
        public int? ServiceTypeId
        {
            get
            {
                return _serviceTypeId;
            }
            set
            {
                _serviceTypeId = value;
                this.RaisePropertyChanged("ServiceTypeId");
            }
        }

        private int? _serviceProvideId;
        public int? ServiceProvideId
        {
            get
            {
                return _serviceProvideId;
            }
            set
            {
                _serviceProvideId = value;
                this.RaisePropertyChanged("ServiceProvideId");
            }
        }

        public SelectTypeViewModel()
        {
            this.OKCommand = new DelegateCommand<Window>(OK);
            this.CancelCommand = new DelegateCommand<Window>(Cancel);
            this.QueryCommand = new DelegateCommand(Query);
        }

        public Window Win
        {
            get;set;
        }
        public void Query()
        {
            // With no provider set the method does nothing, so DataTable keeps whatever it held
            // before.
            if (ServiceProvideId!=null)
            {
                // The id is written straight into the SQL text by string.Format: for
                // ServiceProvideId 12 the statement ends "service_provider_id=12".
                string sql = string.Format("select * from t_service_type t where t.service_provider_id={0}", ServiceProvideId);
                var data = DataRequest.Query(sql, LineSetting.Utils.DataColumnUtils.IsSelectedDefaultFalse);
                if (data!=null)
                {
                    DataTable = data;
                }
            }
        }
        /// <summary>
        /// Requires Query to have filled DataTable with an IsSelected column; a null table shows
        /// the check-data message.
        /// </summary>
        public void OK(Window window)
        {
            // A null table becomes a null list and reaches the message branch, the same as an
            // empty selection. Boolean.Parse accepts only text such as "True" or "False", so each
            // row's IsSelected must hold a bool.
            var datas = DataTable == null ? null : DataTable.AsEnumerable().Where(i => Boolean.Parse(i["IsSelected"].ToString())).ToList();
            if (datas != null && datas.Count > 0)
            {
                List<string> sts = new List<string>();
                List<string> ids = new List<string>();
                foreach (var item in datas)
                {
                    sts.Add(item["NAME"].ToString());
                    ids.Add(item["ID"].ToString());
                }
                // Names and ids are joined in the same row order, so the nth name matches the nth
                // id: ticked rows (A, 3) and (B, 7) give ServiceType "A,B" and Result "3,7".
                this.ServiceType = string.Join(",", sts);
                this.Result = string.Join(",", ids);
                if (window != null)
                {
                    // WPF lets DialogResult be set only on a window opened with ShowDialog, so the
                    // dialog must be shown that way or this line throws.
                    window.DialogResult = true;
                    window.Close();
                }
            }
            else
            {
                System.Windows.MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }

        public void Cancel(Window window)
        {
            if (window != null)
            {
                window.DialogResult = false;
                window.Close();
            }
        }
    }
}
