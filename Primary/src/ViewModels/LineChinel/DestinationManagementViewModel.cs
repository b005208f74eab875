/*
 * Backs a destination list screen: it loads destination rows into a bindable table, lets the user
 * tick rows, and drives add, modify and delete through one string-keyed menu command. Query and
 * Search both build the same row set, with each destination's postcode count and a combined alias,
 * and replace DataTable. Each successful add, modify or delete ends by calling Query to refresh
 * the grid. Selection lives in each row's IsSelected column, which IsSelectAll writes and the
 * delete and modify branches read. Button visibility comes from user permissions read once at
 * construction.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using Microsoft.Practices.Prism.ViewModel;

using Primary.Utils;

using Core.Proxy;
using Newtonsoft.Json;
using Microsoft.Practices.Prism.Commands;
using System.Collections.Generic;


namespace Primary.ViewModels.LineChinel
{
    public class DestinationManagementViewModel : NotificationObject
    {
        #region ViewBindingContext
        /// <summary>
        /// Takes an operation key handled by MenuClick: Ref, Add, Del or Mod; any other key does
        /// nothing.
        /// </summary>
        public DelegateCommand<string> MenuCommand { get; private set; }

        /// <summary>
        /// Points at Search after construction, so the view can call it with the typed search text.
        /// </summary>
        public Action<string> SearchAction { get; set; }

        private DataTable _dataTable;
        public DataTable DataTable
        {
            get { return _dataTable; }
            set { _dataTable = value; this.RaisePropertyChanged("DataTable"); }
        }

        private DataRowView _row;
        public DataRowView Row
        {
            get { return _row; }
            set { _row = value; this.RaisePropertyChanged("Row"); }
        }

        /// <summary>
        /// A null value, as from a three-state check box, only raises the change notice and leaves
        /// rows as they are; true or false is copied into every row's IsSelected.
        /// </summary>
        public Nullable<bool> IsSelectAll
        {
            get { return _IsSelectAll; }
            set
            {
                _IsSelectAll = value;
                if (_IsSelectAll.HasValue && this.DataTable != null)
                {
                    foreach (DataRow item in this.DataTable.Rows)
                    {
                        item["IsSelected"] = value;
                    }
                }
                this.RaisePropertyChanged("IsSelectAll");
            }
        }
        #endregion
        private Nullable<bool> _IsSelectAll = false;

        private MenuPermition _permition = new MenuPermition();



        #region Constructor

        public DestinationManagementViewModel()
        {
            // Permition is already set by its field initializer, so MenuInit can write its
            // visibilities before anything else runs.
            this.MenuInit();
            this.SearchAction = Search;
            this.MenuCommand = new DelegateCommand<string>(this.MenuClick);
            // Running Ref here loads the grid as soon as the view model is built, with no user
            // action needed.
            this.MenuCommand.Execute("Ref");
        }






        private void MenuClick(string aOperType)
        {
            if (aOperType.Equals("Ref"))
            {
                this.Query();
            }
            if (aOperType.Equals("Add"))
            {

                try
                {
                    DestinationEditWindow win = new DestinationEditWindow();
                    // The list is reloaded on every close, whether or not the edit window saved
                    // anything.
                    win.Closed += (sender, e) =>
                    {
                        this.Query();
                    };
                    win.ShowDialog();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

            }
            if (aOperType.Equals("Del"))
            {
                // Collects the ID of each ticked row; with no DataTable loaded the ?. yields null,
                // which the check below reports the same way as an empty selection.
                List<string> lstSelIds = this.DataTable?.AsEnumerable().Where(i =>
                {
                    return bool.Parse(i["IsSelected"].ToString());
                }).Select(i =>
                {
                    return i["ID"].ToString();
                }).ToList();
                if (lstSelIds == null || lstSelIds.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                if (MessageBox.Show(Language.Get("Lang.ConfirmDeleteSelected", "Lang.Des"), Language.Get("Lang.Title.Hint"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                    // Builds one object per ID, so ticked rows with IDs 7 and 9 serialize to
                    // [{"id":7},{"id":9}] for the delete request.
                    List<object> dic = new List<object>();
                    foreach (var item in lstSelIds)
                    {
                        Dictionary<string, long> data = new Dictionary<string, long>();
                        data.Add("id", long.Parse(item.ToString()));
                        dic.Add(data);
                    }
                    //接口数据
                    try
                    {
                        string s = JsonConvert.SerializeObject(dic);
                        var res = DataRequest.Post<int?>("/des/delete", s, 300000);
                        // Only a Status of "success" counts as deleted and triggers the reload;
                        // any other status shows the failure text with the returned message.
                        if (res.Status == "success")
                        {
                            MessageBox.Show(Language.Get("Lang.DeleteSuccess"));
                            this.Query();
                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + EH.Parse(res.Message));
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return;
                    }




                }

            }
            if (aOperType.Equals("Mod"))
            {
                List<string> lstSelIds = this.DataTable?.AsEnumerable().Where(i =>
                {
                    return bool.Parse(i["IsSelected"].ToString());
                }).Select(i =>
                {
                    return i["ID"].ToString();
                }).ToList();
                if (lstSelIds == null || lstSelIds.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // Modify works on exactly one row, so two or more ticked rows are rejected before
                // any window opens.
                if (lstSelIds.Count != 1)
                {
                    MessageBox.Show(Language.Get("Lang.OnlyOneCanBeSelected"));
                    return;
                }

                int? id = Converter.Convert<int?>(lstSelIds[0]);
                // The chosen ID is handed to the edit window's view model before the dialog opens,
                // and the list is reloaded only when the dialog ends with DialogResult true.
                var editWin = new DestinationEditWindow();
                (editWin.DataContext as DestinationEditViewModel).Id = id;
                editWin.ShowDialog();
                if (editWin.DialogResult == true)
                {
                    this.Query();
                }
            }
        }

        /// <summary>
        /// 全部查询
        /// </summary>
        public void Query()
        {
            try
            {

                // Alias joins the destination's own alias with its t_des_alias entries, leaving
                // out any that equal it ignoring case: own alias A with extras a and B gives 'A |
                // B'. With no own alias only the joined extras remain, and with no extras only the
                // own alias. postcode_count counts the destination's t_des_postcode rows, and the
                // most recently modified rows come first.
                string sql = @"
                select t.id,
                       t.name,
                       t.code,
                       t.postcode_expression,
                       t.phone_expression,
                       t.memo,
                       t.create_user,
                       t.create_date,
                       t.modify_user,
                       t.modify_date,
                       t.status,
                       (select count(t3.postcode) from t_des_postcode t3 where t3.des_id = t.id) as postcode_count,
                       (
                         case 
                           when t.alias is not null and tmp.alias is not null then t.alias||' | '||tmp.alias 
                           when t.alias is null then tmp.alias 
                           else t.alias
                          end
                       ) alias
                  from t_des t
             left join 
                      (
                       select t1.des_id,listagg(t1.alias,' | ') within group (order by des_id) as alias 
                         from t_des_alias t1 
                   inner join t_des t2 on t1.des_id = t2.id
                        where (t2.alias is null or upper(t1.alias) != upper(t2.alias)) group by des_id
                      ) tmp
                    on t.id = tmp.des_id order by t.modify_date desc
                            ";

                // Replacing DataTable raises the change notice so the grid rebinds; on failure the
                // old table stays and the error text is shown.
                this.DataTable = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 模糊查询
        /// </summary>
        public void Search(string str)
        {
            string whereSql = "";
            // An empty or null term yields the always-true where 1=1, so Search then matches the
            // same rows as Query.
            if (string.IsNullOrEmpty(str))
            {
                whereSql = "where 1=1";
            }
            else
            {

                // The term is upper-cased and its single quotes doubled before it goes into the
                // literal, so O'Neil becomes '%O''NEIL%' and is matched against both name and
                // code.
                whereSql = $"where t.name like '%{str.ToUpper().Replace("'", "''")}%' or t.code like '%{str.ToUpper().Replace("'", "''")}%'";
            }

            try
            {

                // Same select as Query, with the filter placed after the alias join and before the
                // ordering.
                string sql = $@"
                select t.id,
                       t.name,
                       t.code,
                       t.postcode_expression,
                       t.phone_expression,
                       t.memo,
                       t.create_user,
                       t.create_date,
                       t.modify_user,
                       t.modify_date,
                       t.status,
                       (select count(t3.postcode) from t_des_postcode t3 where t3.des_id = t.id) as postcode_count,
                       (
                         case 
                           when t.alias is not null and tmp.alias is not null then t.alias||' | '||tmp.alias 
                           when t.alias is null then tmp.alias 
                           else t.alias
                          end
                       ) alias
                  from t_des t
             left join 
                      (
                       select t1.des_id,listagg(t1.alias,' | ') within group (order by des_id) as alias 
                         from t_des_alias t1 
                   inner join t_des t2 on t1.des_id = t2.id
                        where (t2.alias is null or upper(t1.alias) != upper(t2.alias)) group by des_id
                      ) tmp
                    on t.id = tmp.des_id {whereSql}  order by t.modify_date desc";

                this.DataTable = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        #endregion

        #region 权限处理
        public MenuPermition Permition
        {
            get { return _permition; }
            set
            {
                _permition = value;
                this.RaisePropertyChanged("Permition");
            }
        }

        /// <summary>
        /// Each visibility starts Collapsed and is only raised to Visible here, one permission code
        /// per button.
        /// </summary>
        private void MenuInit()
        {
            if (Core.Proxy.UserPermition.HasPermition("DesAdd"))
            {
                this.Permition.AddVisible = Visibility.Visible;
            }
            if (Core.Proxy.UserPermition.HasPermition("DesDelete"))
            {
                this.Permition.DelVisible = Visibility.Visible;
            }

            if (Core.Proxy.UserPermition.HasPermition("DesUpdate"))
            {
                this.Permition.ModVisible = Visibility.Visible;

            }
        }

        //权限类
        public class MenuPermition : NotificationObject
        {
            private Visibility _addVisibleVisibility = Visibility.Collapsed;
            public Visibility AddVisible
            {
                get { return _addVisibleVisibility; }
                set
                {
                    _addVisibleVisibility = value;
                    this.RaisePropertyChanged("AddVisible");
                }
            }

            /// <summary>
            /// Backs ModVisible, which MenuInit shows for the DesUpdate permission.
            /// </summary>
            private Visibility _saveVisibleVisibility = Visibility.Collapsed;
            public Visibility ModVisible
            {
                get { return _saveVisibleVisibility; }
                set
                {
                    _saveVisibleVisibility = value;
                    this.RaisePropertyChanged("ModVisible");
                }
            }


            private Visibility _delVisibleVisibility = Visibility.Collapsed;
            public Visibility DelVisible
            {
                get { return _delVisibleVisibility; }
                set
                {
                    _delVisibleVisibility = value;
                    this.RaisePropertyChanged("DelVisible");
                }
            }
        }
        #endregion
    }
}
