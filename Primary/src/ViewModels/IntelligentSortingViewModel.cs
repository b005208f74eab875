/*
 * Backs a screen that lists, searches, adds, edits and deletes sorting rules. Query and Search
 * fill Data by running SQL against t_sorting_rule, and the view's selection fills Row.
 * SelectionChange then copies that row into Id, Name, Description and Rule, and Save and Delete
 * read those fields back, so SelectionChange must run after each selection change. Save and Delete
 * send JSON to /sortingRule endpoints and reload the list with Query after a success. Data starts
 * null, so Add needs Query or Search to have run first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;
using Primary.Models;
using Primary.Utils;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Core.Proxy;

namespace Primary.ViewModels
{
    public class IntelligentSortingViewModel : NotificationObject
    {

        #region UI
        private bool _isDisplayM;

        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand SelectionChangeCommand { get; private set; }

        /// <summary>
        /// Set to Search in the constructor; callers invoke it with the search text, and null or
        /// empty text lists every rule.
        /// </summary>
        public Action<string> SearchAction { get; set; }
        #endregion

        #region Properties

        private string _sortingRuleAuth;

        /// <summary>
        /// 智能排序规则权限：是否可见
        /// </summary>
        public bool IsDisplayM
        {
            get
            {
                return _isDisplayM;
            }
            set
            {
                _isDisplayM = value;
                this.RaisePropertyChanged("IsDisplayM");
            }
        }

        /// <summary>
        /// 智能排序规则权限
        /// </summary>
        public string SortingRuleAuth
        {
            get
            {
                return _sortingRuleAuth;
            }
            set
            {
                this._sortingRuleAuth = value;
                this.RaisePropertyChanged("SortingRuleAuth");
            }
        }

        private DataTable _data;

        /// <summary>
        /// 数据源
        /// </summary>
        public DataTable Data
        {
            get { return _data; }
            set
            {
                _data = value;
                this.RaisePropertyChanged("Data");
            }
        }

        private DataRowView _row;

        /// <summary>
        /// Selected row of Data; SelectionChange reads it, and Delete removes it from the table
        /// when it has no ID.
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                this.RaisePropertyChanged("Row");
            }
        }

        private int? _selectedIndex;
        /// <summary>
        /// Assigned 0 by Search and Add to move the selection to the first row; Query leaves it
        /// unchanged.
        /// </summary>
        public int? SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                _selectedIndex = value;
                this.RaisePropertyChanged("SelectedIndex");
            }
        }

        private int? _id;
        /// <summary>
        /// ID
        /// </summary>
        public int? Id
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
                this.RaisePropertyChanged("Id");
            }
        }

        private bool _isValue;

        /// <summary>
        /// 判断编辑框是否可用
        /// </summary>
        public bool IsValue
        {
            get
            {
                return _isValue;
            }

            set
            {
                _isValue = value;
                RaisePropertyChanged("IsValue");
            }
        }

        private string _name;

        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
                this.RaisePropertyChanged("Name");
            }
        }

        private string _description;

        /// <summary>
        /// 描述
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                _description = value;
                this.RaisePropertyChanged("Description");
            }
        }

        private string _rule;

        /// <summary>
        /// 规则
        /// </summary>
        public string Rule
        {
            get
            {
                return _rule;
            }

            set
            {
                _rule = value;
                this.RaisePropertyChanged("Rule");
            }
        }


        #endregion

        #region Functions

        public IntelligentSortingViewModel()
        {
            // The permission result decides both the boolean flag and the visibility string, which
            // is either "Visible" or "Collapsed".
            string permitionName = "W_SortingRule";
            IsDisplayM = UserPermition.HasPermition(permitionName);
            if (IsDisplayM)
            {
                this.SortingRuleAuth = "Visible";
            }
            else
            {
                this.SortingRuleAuth = "Collapsed";
            }
            this.AddCommand = new DelegateCommand(Add);
            this.DeleteCommand = new DelegateCommand(Delete);
            this.QueryCommand = new DelegateCommand(Query);
            this.SaveCommand = new DelegateCommand(Save);
            this.SelectionChangeCommand = new DelegateCommand(SelectionChange);
            // No data is loaded here, so Data stays null until Query or Search runs.
            this.SearchAction = Search;
        }


        /// <summary>
        /// 智能排序列表数据请求
        /// </summary>
        public void Query()
        {
            try
            {
                // nlssort with SCHINESE_PINYIN_M is an Oracle function that orders names by
                // Chinese pinyin rather than by binary code.
                string strSql = @"
                        select t.id,
                               t.name,
                               t.description,
                               t.rule,
                               t.status,
                               t.create_user,
                               t.create_date,
                               t.modify_user,
                               t.modify_date
                          from t_sorting_rule t order by nlssort(t.name,'NLS_SORT=SCHINESE_PINYIN_M')
                        ";
                Data = DataRequest.Query(strSql, DataColumnUtils.IsSelectedDefaultFalse);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 智能排序列表数据搜索
        /// </summary>
        /// <param name="str"></param>
        public void Search(string str)
        {
            string strWhere = "";
            // Empty text gives the always-true clause, so every rule is listed; unlike Query, no
            // ordering is applied.
            if (string.IsNullOrEmpty(str))
            {
                strWhere = "where 1=1";
            }
            else
            {
                // Single quotes are doubled before being placed in the literal, e.g. O'Neil
                // becomes where t.name like '%O''Neil%'.
                strWhere = string.Format("where t.name like '%{0}%'", str.Replace("'", "''"));
            }
            try
            {
                string strSql = string.Format(@"
                        select t.id,
                               t.name,
                               t.description,
                               t.rule,
                               t.status,
                               t.create_user,
                               t.create_date,
                               t.modify_user,
                               t.modify_date
                          from t_sorting_rule t {0}", strWhere);
                Data = DataRequest.Query(strSql);
                // Runs only after a successful query, putting the selection on the first result.
                SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 添加智能排序规则
        /// </summary>
        public void Add()
        {
            // Throws if Data is still null. The new row has no ID, so after selection it counts as
            // unsaved.
            DataRow row = Data.NewRow();
            // DataTable column lookup falls back to a case-insensitive match, so "Name" here and
            // "NAME" in SelectionChange reach the same column.
            row["Name"] = Language.Get("Lang.NewSortingRule");
            // Inserting at index 0 and then selecting index 0 puts the selection on the new row.
            Data.Rows.InsertAt(row, 0);
            SelectedIndex = 0;
        }

        /// <summary>
        /// 删除智能排序规则
        /// </summary>
        public void Delete()
        {
            // An unsaved row exists only in the local table, so it is removed without a server
            // call or confirmation.
            if (!Id.HasValue && this.Row != null)
            {
                Data.Rows.Remove(this.Row.Row);
                return;
            }

            // With no ID and no selected row, nothing happens.
            if (Id.HasValue)
            {
                //是否删除当前选中数据提示
                MessageBoxResult msbr = MessageBox.Show(Language.Get("Lang.Tips.ConfirmDelete", "Lang.PriceList"),
                  Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);

                //确定删除
                if (msbr == MessageBoxResult.OK)
                {
                    // The endpoint receives an array of ids, here holding one entry, e.g. Id 7 is
                    // sent as [{"id":7}].
                    List<object> list = new List<object>();
                    var obj = new
                    {
                        id = Id,
                    };
                    list.Add(obj);
                    string str = JsonConvert.SerializeObject(list);
                    Result<int?> res = DataRequest.Post<int?>("/sortingRule/delete", str);

                    // Only the exact status string "success" counts as success; the list is then
                    // reloaded from the database.
                    if (res.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.DeleteSuccess"));
                        this.Query();
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + res.Message);
                    }
                }
            }
        }

        /// <summary>
        /// 保存智能排序规则
        /// </summary>
        public void Save()
        {
            // Rule is checked first, so an empty rule is reported even when the name is also
            // missing.
            if (string.IsNullOrEmpty(this.Rule))
            {
                MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Rule"));
                return;
            }

            // A null Id means the selected row was created by Add, so the rule is inserted rather
            // than updated.
            if (!Id.HasValue)
            {
                var dto = new
                {
                    name = Converter.Convert<string>(Name),
                    description = Converter.Convert<string>(Description),
                    rule = Converter.Convert<string>(Rule)
                };
                // Name is checked after conversion and rejects whitespace-only values, whereas
                // Rule is only checked for null or empty.
                if (string.IsNullOrWhiteSpace(dto.name))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Name"));
                    return;
                }

                String str = JsonConvert.SerializeObject(dto);
                Result<int?> res = DataRequest.Post<int?>("/sortingRule/add", str);

                if (res.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    Query();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + res.Message);
                }
                // Returns so that the add path never falls through into the update request.
                return;
            }

            // Updates resend every editable field together with status 1, so the stored status is
            // set to 1 on each save.
            var dtoObj = new
            {
                id = Converter.Convert<int?>(Id),
                name = Converter.Convert<string>(Name),
                description = Converter.Convert<string>(Description),
                rule = Converter.Convert<string>(Rule),
                status=1
            };

            if (!dtoObj.id.HasValue)
            {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.SmartSorting"));
                return;
            }
            String strObj = JsonConvert.SerializeObject(dtoObj);
            Result<int?> resObj = DataRequest.Post<int?>("/sortingRule/update", strObj);

            if (resObj.Status == "success")
            {
                Toast.Show(Language.Get("Lang.SaveSuccess"));
                // Reloading replaces Data with a fresh table, which drops any unsaved rows that
                // Add inserted.
                Query();
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + resObj.Message);
            }
        }

        public void SelectionChange()
        {
            // Each column read goes through Converter, so database nulls in the row are turned
            // into values for the nullable properties.
            if (this.Row != null)
            {
                //ID
                Id = Converter.Convert<int?>(Row["ID"]);
                //名称
                Name = Converter.Convert<string>(Row["NAME"]);
                //描述
                Description = Converter.Convert<string>(Row["DESCRIPTION"]);
                //规则
                Rule = Converter.Convert<string>(Row["RULE"]);
            }
            else
            {
                // Clearing every field when nothing is selected keeps Save and Delete from acting
                // on a previous selection.
                Id = null;
                Name = null;
                Description = null;
                Rule = null;
            }

            // Editing is enabled only for rows that already have an ID; new or absent rows turn
            // IsValue off.
            if (Id.HasValue)
            {
                IsValue = true;
            }
            else
            {
                IsValue = false;
            }
        }

        #endregion
    }
}
