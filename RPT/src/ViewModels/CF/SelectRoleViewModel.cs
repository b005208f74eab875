/*
 * Backs the role picking dialog. The constructor fills DataTable with the active roles, sorted by
 * pinyin name, plus an IsSelected tick column. OK joins the names and ids of the ticked rows into
 * the comma-separated RoleName and RoleId, then closes the window with true. Cancel closes it with
 * false and leaves both values as they were.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using RPT.Data;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace RPT.ViewModels.CF
{
    public class SelectRoleViewModel : NotificationObject
    {
        #region 属性

        private DataTable _dataTable;

        private string _roleName;

        private string _roleId;

        /// <summary>
        /// 确定命令
        /// </summary>
        public DelegateCommand<Window> OKCommand { get; private set; }

        /// <summary>
        /// 取消命令
        /// </summary>
        public DelegateCommand<Window> CancelCommand { get; private set; }

        /// <summary>
        /// 表格数据
        /// </summary>
        public DataTable DataTable
        {
            get { return _dataTable; }
            set
            {
                _dataTable = value;
                RaisePropertyChanged("DataTable");
            }
        }

        /// <summary>
        /// 角色名
        /// </summary>
        public string RoleName
        {
            get { return _roleName; }
            set
            {
                _roleName = value;
                RaisePropertyChanged("RoleName");
            }
        }

        /// <summary>
        /// 角色ID
        /// </summary>
        public string RoleId
        {
            get { return _roleId; }
            set
            {
                _roleId = value;
                RaisePropertyChanged("RoleId");
            }
        }

       

        #endregion 属性

       

        public SelectRoleViewModel()
        {
            OKCommand = new DelegateCommand<Window>(OK);
            CancelCommand = new DelegateCommand<Window>(Cancel);
            // Role queries the database on each read, so every new dialog starts with no role
            // ticked.
            DynamicDataProvider DynamicDataProvider = new DynamicDataProvider();
            this.DataTable = DynamicDataProvider.Role;
        }

        public void OK(Window window)
        {
            // Each row's IsSelected value is parsed from its text, so it must read as true or
            // false. ToList never returns null, so only the count decides the branch.
            var ss = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
            if (ss != null && ss.Count > 0)
            {
                List<string> roleName = new List<string>();
                List<string> RoleId = new List<string>();
                foreach(DataRow dr in ss)
                {
                    // The row whose name is Lang.None is left out of both lists. If it is the only
                    // ticked row, RoleName and RoleId become empty, yet the dialog still closes
                    // with true.
                    if (dr["NAME"].ToString() != Language.Get("Lang.None"))
                    {
                        roleName.Add(dr["NAME"].ToString());
                        RoleId.Add(dr["ID"].ToString());
                    }
                        
                }
                // Names and ids are joined in the same row order. Ticking A (id 3) and B (id 7)
                // gives "A,B" and "3,7".
                RoleName = string.Join(",", roleName);
                this.RoleId = string.Join(",", RoleId);
                if (window != null)
                {
                    window.DialogResult = true;
                    window.Close();
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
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
