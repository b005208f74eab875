/*
 * The window calls Query to fill Data with master waybills in the current MainNumberState,
 * optionally narrowed by a number fragment. Save copies the selected row's ID and number out
 * before closing with a true dialog result.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace Primary.ViewModels
{
    /// <summary>
    /// Picks one master waybill (t_main_waybill) for the check-out scan and the tracking window.
    /// MainNumberState is the status of the master waybills listed; after OK, Id and Num hold the
    /// chosen one.
    /// </summary>
    public class MainNumberSelectViewModel : NotificationObject
    {
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }

        private int _mainNumberState;
        public int MainNumberState { get { return _mainNumberState; } set { _mainNumberState = value; RaisePropertyChanged("MainNumberState"); } }

        private string _number;
        public string Number { get { return _number; } set { _number = value; RaisePropertyChanged("Number"); } }

        private DataTable _data;
        public DataTable Data { get { return _data; } set { _data = value; RaisePropertyChanged("Data"); } }

        private DataRowView _row;
        public DataRowView Row { get { return _row; } set { _row = value; RaisePropertyChanged("Row"); } }

        public int? Id { get; set; }

        public string Num { get; set; }

        public MainNumberSelectViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            SaveCommand = new DelegateCommand<Window>(Save);
            CloseCommand = new DelegateCommand<Window>(Close);
        }

        public void Query()
        {
            try
            {
                // Parameters bind by position: the status goes first because its ? comes first,
                // and the number fragment is added only together with its clause.
                var parameters = new List<object> { MainNumberState };
                string sql = @"select t.id, t.mwb_num, t.out_date, t.out_site, t.status, t.memo, t.create_user, t.create_date
                                 from t_main_waybill t
                                where t.status = ?";
                if (!string.IsNullOrWhiteSpace(Number))
                {
                    parameters.Add(Number.Trim());
                    // The trimmed fragment is wrapped in % on both sides, so 123 matches any
                    // mwb_num containing 123.
                    sql += " and t.mwb_num like '%'||?||'%'";
                }
                sql += " order by t.create_date desc";
                Data = DataRequest.Query(sql, parameters.ToArray());
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void Save(Window win)
        {
            // While no row is selected nothing is set and the window stays open.
            if (Row == null)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            Id = Converter.Convert<int?>(Row["ID"]);
            Num = Converter.Convert<string>(Row["MWB_NUM"]);
            // Setting DialogResult closes a window opened with ShowDialog and makes it return
            // true, so the caller reads Id and Num afterwards.
            win.DialogResult = true;
        }

        public void Close(Window win)
        {
            // Closing without setting DialogResult leaves Id and Num as they were.
            win.Close();
        }
    }
}
