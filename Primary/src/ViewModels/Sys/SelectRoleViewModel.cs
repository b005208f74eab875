/*
 * Lets the user pick roles from the role table that `DynamicDataProvider` returns, then hands the
 * choice back as two comma-separated strings. The table is loaded once, in the constructor, and
 * each row is ticked through its IsSelected column. OK gathers the ticked rows into RoleName and
 * RoleId, then ends the dialog with a true result. Cancel ends it with a false result. A caller
 * reads RoleName and RoleId only after the dialog returns true, because nothing fills them before
 * OK runs.
 */
using System.Windows;
using System.Data;
using Core.Proxy;
using Primary.Data;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Commands;

namespace Primary.ViewModels.Sys
{
    /// <summary>
    /// 模糊搜索角色
    /// </summary>
    public class SelectRoleViewModel : NotificationObject
    {
        public DelegateCommand<Window> OKCommand { get; private set; }
        public DelegateCommand<Window> CancelCommand { get; private set; }

        private Dictionary<string, object> _data = new Dictionary<string, object>();
        public Dictionary<string, object> Data
        {
            get { return _data; }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }

        public SelectRoleViewModel()
        {
            this.OKCommand = new DelegateCommand<Window>(this.OK);
            this.CancelCommand = new DelegateCommand<Window>(this.Cancel);
            // The table is fetched at construction, so every later read of DataTable in OK sees
            // the same rows, with the ticks made through the bound grid.
            this.DataTable = new DynamicDataProvider().Role;
        }

        public Window Win { get; set; }

        public void OK(Window window)
        {
            // Every row must hold a value in IsSelected that `Boolean.Parse` accepts, such as
            // "True" or "False". A DBNull cell turns into an empty string, which throws a
            // `FormatException`, and nothing here catches it.
            var datalist = DataTable.AsEnumerable().Where(i => System.Boolean.Parse(i["IsSelected"].ToString())).ToList();

            if (datalist != null)
            {
                List<string> rolenameList = new List<string>();
                List<string> roleidList = new List<string>();
                foreach (var data in datalist)
                {
                    // The row whose NAME equals the localized "none" text is skipped even when it
                    // is ticked. Names and ids are added together, so the two lists stay in the
                    // same order by index.
                    if (data["NAME"].ToString() != Language.Get("Lang.None"))
                    {
                        rolenameList.Add(data["NAME"].ToString());
                        roleidList.Add(data["ID"].ToString());
                    }
                }

                // Example: ticked rows (Admin, 3), (none, 0) and (Audit, 7) give RoleName
                // "Admin,Audit" and RoleId "3,7". When nothing is ticked, both become empty
                // strings.
                this.RoleName = string.Join(",", rolenameList);
                this.RoleId = string.Join(",", roleidList);

                // With a null window, the results are still stored but no dialog is closed.
                if (window != null)
                {
                    window.DialogResult = true;
                    window.Close();
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
            }
        }

        public void Cancel(Window window)
        {
            // A null window is ignored, so Cancel then does nothing.
            if (window != null)
            {
                window.DialogResult = false;
                window.Close();
            }
        }


        private DataTable _dataTable;
        public DataTable DataTable
        {
            get { return _dataTable; }
            set
            {
                _dataTable = value;
                RaisePropertyChanged("DataTable");
            }
        }

        private DataRow _row;
        public DataRow Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }

        private string _roleName;
        public string RoleName
        {
            get { return _roleName; }
            set
            {
                _roleName = value;
                RaisePropertyChanged("RoleName");
            }
        }

        private string _roleId;
        public string RoleId
        {
            get { return _roleId; }
            set
            {
                _roleId = value;
                RaisePropertyChanged("RoleId");
            }
        }

    }
}
