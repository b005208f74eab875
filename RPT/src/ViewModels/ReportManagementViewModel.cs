/*
 * Backs a WPF screen for managing report definitions: it loads reports from the database into an
 * in-memory tree, lets the user edit a report's name, SQL, parent, variables and role grants, and
 * posts changes to the server. Query or Search fills two cached tables, then LoadChildren turns
 * the report table into Node trees by filtering on PARENT_ID recursively, starting from 0.
 * Selected copies the chosen node, its variables and its roles into the bound editor properties.
 * Save, Clear and Delete serialize those properties to JSON and post them to /report endpoints.
 * Variable commands change only the local Variables table until Save or Clear sends it.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using RPT.Models;
using RPT.Utils;
using RPT.ViewModels.CF;
using RPT.Views;
using RPT.Views.CF;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace RPT.ViewModels
{
    /// <summary>
    /// The editor properties (Id, Name, ParentId, SQL, Variables, RoleName, RoleId) are the form
    /// state shared by Selected, Save, Clear and Delete, and they match the tree selection only
    /// after Selected has run.
    /// </summary>
    public class ReportManagementViewModel : NotificationObject
    {
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<TreeView> SelectedCommand { get; private set; }
        public DelegateCommand CreateCommand { get; private set; }
        public DelegateCommand ModifyCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand RefreshCommand { get; private set; }
        public DelegateCommand AddVariableCommand { get; private set; }
        public DelegateCommand ModifyVariableCommand { get; private set; }
        public DelegateCommand DeleteVariableCommand { get; private set; }
        public DelegateCommand MoveUpCommand { get; private set; }
        public DelegateCommand MoveDownCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand SelectRoleCommand { get; private set; }
        public DelegateCommand ClearCommand { get; private set; }
        /// <summary>
        /// Lets the view call Search with the typed text without going through a command.
        /// </summary>
        public Action<string> SearchAction { get; set; }

        /// <summary>
        /// Cached report rows (ID, PARENT_ID, NAME, REPORT_SQL) that LoadChildren builds the tree
        /// from; it holds the whole table after Query and only matches plus their ancestors after
        /// Search.
        /// </summary>
        private DataTable ReportDataTable { get; set; }
        /// <summary>
        /// Cached rows of every report's variables, filtered by REPORT_ID in memory when a node is
        /// selected, so Selected throws if neither Query nor Search has run.
        /// </summary>
        private DataTable ReportVariableDataTable { get; set; }

        private ObservableCollection<Node> _data;
        /// <summary>
        /// Root nodes of the report tree; replacing the collection rebuilds the whole TreeView,
        /// while Create and Delete change it in place.
        /// </summary>
        public ObservableCollection<Node> Data
        {
            get
            {
                return _data;
            }
            set
            {
                this._data = value;
                this.RaisePropertyChanged("Data");
            }
        }

        private DataTable _dataPerm;
        /// <summary>
        /// Role rows (NAME, ID) granted to the selected report, refreshed by each Selected call.
        /// </summary>
        public DataTable DataPerm
        {
            get
            {
                return _dataPerm;
            }
            set
            {
                this._dataPerm = value;
                this.RaisePropertyChanged("DataPerm");
            }
        }

        private DataTable _variable;
        /// <summary>
        /// Editable variable grid for the selected report. Its columns are fixed in the
        /// constructor, and MoveUp and MoveDown swap in a new sorted table.
        /// </summary>
        public DataTable Variables
        {
            get
            {
                return _variable;
            }
            set
            {
                this._variable = value;
                this.RaisePropertyChanged("Variables");
            }
        }

        private string _roleName;
        public string RoleName
        {
            get
            {
                return _roleName;
            }
            set
            {
                this._roleName = value;
                // A blank role name also clears RoleId, so callers must set RoleName before
                // RoleId; the reverse order would wipe an id just assigned whenever the name is
                // empty.
                if (string.IsNullOrWhiteSpace(this._roleName))
                {
                    this.RoleId = string.Empty;
                }
                this.RaisePropertyChanged("RoleName");
            }
        }


        private string _roleId;
        /// <summary>
        /// Comma-separated role ids that Save sends as roleId, kept parallel to RoleName.
        /// </summary>
        public string RoleId
        {
            get
            {
                return _roleId;
            }
            set
            {
                this._roleId = value;
                this.RaisePropertyChanged("RoleId");
            }
        }


        private DataRowView _selectedReportVariable;
        /// <summary>
        /// The grid row that ModifyVariable, DeleteVariable, MoveUp and MoveDown act on; null makes
        /// all four return without changes.
        /// </summary>
        public DataRowView SelectedReportVariable
        {
            get
            {
                return _selectedReportVariable;
            }
            set
            {
                _selectedReportVariable = value;
                this.RaisePropertyChanged("SelectedReportVariable");
            }
        }


        private Node _selectedItem = null;
        /// <summary>
        /// Node picked in the tree; Create and Delete use it directly, while Save uses the editor
        /// copies that Selected took from it.
        /// </summary>
        public Node SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                _selectedItem = value;
                this.RaisePropertyChanged("SelectedItem");
            }
        }

        private int? _id;
        /// <summary>
        /// A null Id marks a report not yet stored, which Save posts to /report/add and Delete
        /// removes only locally.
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

        private string _name;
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

        private string _parentName;
        public string ParentName
        {
            get
            {
                return _parentName;
            }
            set
            {
                _parentName = value;
                this.RaisePropertyChanged("ParentName");
            }
        }

        /// <summary>
        /// 0 marks a top-level report, matching the root filter LoadChildren starts from.
        /// </summary>
        private int? _parentId;
        public int? ParentId
        {
            get
            {
                return _parentId;
            }
            set
            {
                _parentId = value;
                this.RaisePropertyChanged("ParentId");
            }
        }

        private string _sql;
        public string SQL
        {
            get
            {
                return _sql;
            }
            set
            {
                _sql = value;
                this.RaisePropertyChanged("SQL");
            }
        }

        /// <summary>
        /// Id of the last saved report, used by LoadChildren to reselect that node after Save
        /// reloads the tree; it is never cleared, so Refresh also reselects it.
        /// </summary>
        private int? TempId { get; set; }
        /// <summary>
        /// Source of DISPLAY_INDEX values for variable rows; it only grows during the session, so
        /// each new row gets a value above every earlier one.
        /// </summary>
        private int Counter { get; set; } = 1;

        public ReportManagementViewModel()
        {
            this.QueryCommand = new DelegateCommand(Query);
            this.SelectedCommand = new DelegateCommand<TreeView>(Selected);
            this.CreateCommand = new DelegateCommand(Create);
            this.ModifyCommand = new DelegateCommand(Modify);
            this.SaveCommand = new DelegateCommand(Save);
            this.DeleteCommand = new DelegateCommand(Delete);
            this.RefreshCommand = new DelegateCommand(Refresh);
            this.AddVariableCommand = new DelegateCommand(AddVariable);
            this.ModifyVariableCommand = new DelegateCommand(ModifyVariable);
            this.DeleteVariableCommand = new DelegateCommand(DeleteVariable);
            this.MoveUpCommand = new DelegateCommand(MoveUp);
            this.MoveDownCommand = new DelegateCommand(MoveDown);
            this.ExportCommand = new DelegateCommand(Export);
            this.SelectRoleCommand = new DelegateCommand(SelectRole);
            this.ClearCommand = new DelegateCommand(Clear);
            this.SearchAction = new Action<string>(Search);
            // Column names and types must match the names Selected, Save, Clear and the variable
            // dialogs read and write; IS_* flags are stored as int.
            this.Variables = new DataTable();
            this.Variables.Columns.Add(new DataColumn("REPORT_ID", typeof(int)));
            this.Variables.Columns.Add(new DataColumn("DISPLAY_INDEX", typeof(int)));
            this.Variables.Columns.Add(new DataColumn("NAME", typeof(string)));
            this.Variables.Columns.Add(new DataColumn("VARIABLE", typeof(string)));
            this.Variables.Columns.Add(new DataColumn("INPUT_TYPE", typeof(string)));
            this.Variables.Columns.Add(new DataColumn("INPUT_DICTIONARY", typeof(string)));
            this.Variables.Columns.Add(new DataColumn("INPUT_ENUM", typeof(string)));
            this.Variables.Columns.Add(new DataColumn("DEFAULT_VALUE", typeof(string)));
            this.Variables.Columns.Add(new DataColumn("IS_DISPLAY", typeof(int)));
            this.Variables.Columns.Add(new DataColumn("IS_EDITABLE", typeof(int)));
            this.Variables.Columns.Add(new DataColumn("IS_REQUIRE", typeof(int)));
            this.Variables.Columns.Add(new DataColumn("MEMO", typeof(string)));
        }

        /// <summary>
        /// Builds the children of parentId from ReportDataTable and recurses into each child, so
        /// the tree depth equals the depth of PARENT_ID links; rows whose parent chain never
        /// reaches 0 are left out of the tree. Each node gets its parent link so later code can
        /// walk up or remove it.
        /// </summary>
        private ObservableCollection<Node> LoadChildren(int? parentId = 0, Node parent = null)
        {
            // The id is formatted as a quoted literal in a DataTable filter expression; a null
            // parentId formats as an empty string and matches no numeric PARENT_ID.
            var rows = ReportDataTable.Select(string.Format("PARENT_ID = '{0}'", parentId));
            ObservableCollection<Node> items = new ObservableCollection<Node>();

            foreach (var row in rows)
            {
                var id = Core.Proxy.Converter.Convert<int?>(row["ID"]);
                var node = new Node();
                node.Id = id;
                node.IsExpanded = true;
                node.ParentId = parentId;
                node.Name = Core.Proxy.Converter.Convert<string>(row["NAME"]);
                node.Parent = parent;
                // Children are built before the TempId check, so the parent chain walked below is
                // already wired for every node on the path.
                node.Children = LoadChildren(id, node);
                node.Tag1 = Core.Proxy.Converter.Convert<string>(row["REPORT_SQL"]);

                // After Save this marks the saved node selected and expands each ancestor, so the
                // tree shows the saved node again.
                if (id == TempId)
                {
                    node.IsExpanded = true;
                    node.IsSelected = true;

                    Node n = node.Parent;
                    while (n != null)
                    {
                        n.IsExpanded = true;
                        n = n.Parent;
                    }
                }
                items.Add(node);
            }
            return items;
        }

        /// <summary>
        /// Opens the role picker and, on OK, copies its comma-separated names and ids into RoleName
        /// and RoleId; nothing is posted until Save.
        /// </summary>
        public void SelectRole()
        {
            var dialog = new SelectRoleWindow();
            var dg = dialog.ShowDialog();
            if (dg == true)
            {
                try
                {
                    string roleName = (dialog.DataContext as SelectRoleViewModel).RoleName;
                    string roleId = (dialog.DataContext as SelectRoleViewModel).RoleId;
                    // Name goes first because the RoleName setter clears RoleId when the name is
                    // blank.
                    this.RoleName = roleName;
                    this.RoleId = roleId;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }

        }

        #region 清空权限方法
        /// <summary>
        /// Posts an update for the current report with an empty roleId to remove its role grants.
        /// Name, SQL, parent and variables are also sent from the current editor state, so any
        /// unsaved edits to those go to the server too. Local role fields are cleared only on
        /// success; a failure leaves them showing the old roles.
        /// </summary>
        public void Clear()
        {
            var list = new List<object>();
            int var_index = 0;

            try
            {
                foreach (DataRow r in Variables.Rows)
                {
                    // Variables are serialized the same way as in Save: REPORT_ID carries the
                    // row's position 0, 1, 2… in the current table order, and ID carries the
                    // report id.
                    list.Add(new
                    {
                        REPORT_ID = var_index++,
                        ID = Id,
                        NAME = Core.Proxy.Converter.Convert<string>(r["NAME"]),
                        VARIABLE = Core.Proxy.Converter.Convert<string>(r["VARIABLE"]),
                        INPUT_TYPE = Core.Proxy.Converter.Convert<string>(r["INPUT_TYPE"]),
                        INPUT_DICTIONARY = Core.Proxy.Converter.Convert<string>(r["INPUT_DICTIONARY"]),
                        INPUT_ENUM = Core.Proxy.Converter.Convert<string>(r["INPUT_ENUM"]),
                        DEFAULT_VALUE = Core.Proxy.Converter.Convert<string>(r["DEFAULT_VALUE"]),
                        IS_DISPLAY = Core.Proxy.Converter.Convert<int>(r["IS_DISPLAY"]),
                        IS_EDITABLE = Core.Proxy.Converter.Convert<int>(r["IS_EDITABLE"]),
                        IS_REQUIRE = Core.Proxy.Converter.Convert<int>(r["IS_REQUIRE"]),
                        MEMO = Core.Proxy.Converter.Convert<string>(r["MEMO"]),
                    });
                }

                // Unlike Save, roleId is sent empty here regardless of RoleId.
                var obj = new
                {
                    id = Id,
                    parent_id = ParentId,
                    name = Name,
                    report_sql = SQL,
                    report_role_id="",
                    roleId = string.Empty,
                    vars = list,
                };

                string json = JsonConvert.SerializeObject(obj);

                var result = Core.Proxy.DataRequest.Post<int?>("/report/update", json);
                // Any status other than "success" counts as failure and shows the server's
                // message.
                if (result.Status == "success")
                {
                    this.RoleName = string.Empty;
                    this.RoleId = string.Empty;
                }
                else
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.SaveFailed") + " " + result.Message);
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.SaveFailed") + ":" + ex.Message);
                return;
            }
        }
        #endregion 清空权限方法

        /// <summary>
        /// Non-empty text loads only the reports whose name contains the text, plus their ancestor
        /// chains, so matches still appear under their parents. Empty text falls back to the full
        /// Query.
        /// </summary>
        public void Search(string str)
        {
            try
            {
                if (!string.IsNullOrEmpty(str))
                {
                    var querySql = @"
                select t.id,
                       t.report_id,
                       t.display_index,
                       t.name,
                       t.variable,
                       t.input_type,
                       t.input_dictionary,
                       t.input_enum,
                       t.default_value,
                       t.is_display,
                       t.is_editable,
                       t.is_require,
                       t.memo
                  from t_report_variable t";
                    // 取全部，在内存中进行层次关系组织，减少数据库访问
                    string sql = "select t.id, t.parent_id, t.name, t.report_sql from t_report t start with  t.name like ? connect by prior parent_id = id";
                    // The text is passed as a bound parameter wrapped in % wildcards, so "abc"
                    // matches any name containing abc.
                    object[] args = new object[] { "%" + str + "%" };
                    // The hierarchical query walks from each matching row up through parent_id, so
                    // two matches under the same parent each return that parent and its ancestors.
                    ReportDataTable = Core.Proxy.DataRequest.Query(sql, args, true);
                    ReportVariableDataTable = Core.Proxy.DataRequest.Query(querySql);

                    ReportDataTable = Core.Proxy.DataRequest.Query(sql, args, true);

                    DataView dv = ReportDataTable.DefaultView;
                    // ToTable with distinct=true removes the ancestor rows repeated by several
                    // matches; otherwise a shared parent would appear twice in the tree. DataTable
                    // column lookup ignores case, so LoadChildren's upper-case names still find
                    // these lower-case columns.
                    ReportDataTable = dv.ToTable(true, "id", "parent_id", "name", "report_sql");

                    // Roots are still read from PARENT_ID 0, so the ancestor chain of each match
                    // must reach a top-level report for it to appear.
                    Data = LoadChildren(0);
                }
                else
                {
                    Query();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reloads both tables in full and rebuilds the whole tree, which drops unsaved nodes added
        /// by Create.
        /// </summary>
        public void Query()
        {
            var querySql = @"
                select t.id,
                       t.report_id,
                       t.display_index,
                       t.name,
                       t.variable,
                       t.input_type,
                       t.input_dictionary,
                       t.input_enum,
                       t.default_value,
                       t.is_display,
                       t.is_editable,
                       t.is_require,
                       t.memo
                  from t_report_variable t";
            // 取全部，在内存中进行层次关系组织，减少数据库访问
            ReportDataTable = Core.Proxy.DataRequest.Query("select t.id, t.parent_id, t.name, t.report_sql from t_report t");
            ReportVariableDataTable = Core.Proxy.DataRequest.Query(querySql);

            // Replacing Data rebuilds the tree; expansion and selection come only from
            // LoadChildren, which expands every node and selects the TempId node.
            Data = LoadChildren(0);
        }

        /// <summary>
        /// Copies the tree selection into the editor properties, rebuilds Variables from the cached
        /// variable table, and loads the report's granted roles from the database.
        /// </summary>
        public void Selected(TreeView tree)
        {
            this.SelectedItem = tree.SelectedItem as Node;
            if (this.SelectedItem == null)//当没有选中任何节点的时候，将控件清空
            {
                this.Id = null;
                this.Name = "";
                this.ParentName = "";
                this.ParentId = null;
                this.SQL = "";
                this.Variables.Rows.Clear();
            }
            else
            {
                this.Id = this.SelectedItem.Id;
                this.Name = this.SelectedItem.Name;
                Node parent = this.SelectedItem.Parent;
                if (parent != null)
                {
                    this.ParentId = parent.Id;
                    this.ParentName = parent.Name;
                }
                else
                {
                    // A top-level node gets ParentId 0 so that Save posts it back as a root
                    // report.
                    this.ParentId = 0;
                    this.ParentName = "";
                }
                this.SQL = this.SelectedItem.Tag1 as string;
                // variable
                this.Variables.Rows.Clear();
                if (Id != null)
                {
                    // Unsaved nodes have a null Id and skip this block, so their variable grid
                    // starts empty.
                    string condition = string.Format("REPORT_ID = '{0}'", Id);
                    var rows = ReportVariableDataTable.Select(condition);
                    foreach (var r in rows)
                    {
                        DataRow row = this.Variables.NewRow();
                        row["REPORT_ID"] = Core.Proxy.Converter.Convert<int?>(r["REPORT_ID"]);
                        // Display indexes continue from Counter rather than the stored value. If
                        // an earlier selection used 1–3, a report with two variables gets 4 and 5.
                        // Only their relative order matters to MoveUp, MoveDown and Save.
                        row["DISPLAY_INDEX"] = Counter++; //重新排序
                        row["NAME"] = Core.Proxy.Converter.Convert<string>(r["NAME"]);
                        row["VARIABLE"] = Core.Proxy.Converter.Convert<string>(r["VARIABLE"]);
                        row["INPUT_TYPE"] = Core.Proxy.Converter.Convert<string>(r["INPUT_TYPE"]);
                        row["INPUT_DICTIONARY"] = Core.Proxy.Converter.Convert<string>(r["INPUT_DICTIONARY"]);
                        row["INPUT_ENUM"] = Core.Proxy.Converter.Convert<string>(r["INPUT_ENUM"]);
                        row["DEFAULT_VALUE"] = Core.Proxy.Converter.Convert<string>(r["DEFAULT_VALUE"]);
                        row["IS_DISPLAY"] = Core.Proxy.Converter.Convert<int?>(r["IS_DISPLAY"]);
                        row["IS_REQUIRE"] = Core.Proxy.Converter.Convert<int?>(r["IS_REQUIRE"]);
                        row["IS_EDITABLE"] = Core.Proxy.Converter.Convert<int?>(r["IS_EDITABLE"]);
                        row["MEMO"] = Core.Proxy.Converter.Convert<string>(r["MEMO"]);
                        this.Variables.Rows.Add(row);

                    }
                }
                //根据报表ID获取这一条报表的授权角色ID
                try
                {
                    string sql = @"
                            select 
                                    r.name,
                                    r.id 
                                    from 
                                    t_report_role t 
                                    left join t_role r 
                                    on t.role_id=r.id 
                                    where t.report_id = ?";

                    // The left join returns one row per grant, and a role missing from t_role
                    // gives a null name and id.
                    DataPerm = Core.Proxy.DataRequest.Query(sql, new object[] { Id }, true);

                    if (DataPerm.Rows.Count > 0)
                    {
                        string roleName = string.Empty;
                        string roleId = string.Empty;
                        foreach (DataRow row in DataPerm.Rows)
                        {
                            roleName += "," + Core.Proxy.Converter.Convert<string>(row["NAME"]);
                            roleId += "," + Core.Proxy.Converter.Convert<string>(row["ID"]);
                        }
                        // Each value was prefixed with a comma, so Substring(1) drops only the
                        // first one: rows (A,1) and (B,2) give ",A,B" and ",1,2", which become
                        // "A,B" and "1,2".
                        this.RoleName = roleName.Substring(1);
                        this.RoleId = roleId.Substring(1);
                    }
                    else
                    {
                        this.RoleName = string.Empty;
                        this.RoleId = string.Empty;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }
        /// <summary>
        /// Serializes the editor state and variables, adds or updates the report on the server
        /// depending on whether Id is null, then reloads the tree and reselects the saved node
        /// through TempId. An empty name stops it before anything is posted.
        /// </summary>
        public void Save()
        {
            var list = new List<object>();
            int var_index = 0;

            foreach (DataRow r in Variables.Rows)
            {
                // REPORT_ID is the row's position in the current table, so after MoveUp or
                // MoveDown (which re-sort the table) the sent order follows DISPLAY_INDEX: three
                // rows go out as 0, 1, 2.
                list.Add(new
                {
                    REPORT_ID = var_index++,
                    ID = Id,
                    NAME = Core.Proxy.Converter.Convert<string>(r["NAME"]),
                    VARIABLE = Core.Proxy.Converter.Convert<string>(r["VARIABLE"]),
                    INPUT_TYPE = Core.Proxy.Converter.Convert<string>(r["INPUT_TYPE"]),
                    INPUT_DICTIONARY = Core.Proxy.Converter.Convert<string>(r["INPUT_DICTIONARY"]),
                    INPUT_ENUM = Core.Proxy.Converter.Convert<string>(r["INPUT_ENUM"]),
                    DEFAULT_VALUE = Core.Proxy.Converter.Convert<string>(r["DEFAULT_VALUE"]),
                    IS_DISPLAY = Core.Proxy.Converter.Convert<int>(r["IS_DISPLAY"]),
                    IS_EDITABLE = Core.Proxy.Converter.Convert<int>(r["IS_EDITABLE"]),
                    IS_REQUIRE = Core.Proxy.Converter.Convert<int>(r["IS_REQUIRE"]),
                    MEMO = Core.Proxy.Converter.Convert<string>(r["MEMO"]),
                });
            }

            var obj = new
            {
                id = Id,
                parent_id = ParentId,
                name = Name,
                report_sql = SQL,
                report_role_id="",
                roleId = RoleId,
                vars = list,
            };

            // Only the name is checked; SQL, parent and variables are sent as they are.
            if (string.IsNullOrEmpty(obj.name))
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Required", "Lang.Name"));
                return;
            }

            string json = JsonConvert.SerializeObject(obj);

            // A null id means the node came from Create and has never been stored.
            if (obj.id == null)
            {
                var result = Core.Proxy.DataRequest.Post<int?>("/report/add", json);
                if (result.Status == "success")
                {
                    Toast.Show(Core.Proxy.Language.Get("Lang.SaveSuccess"));

                    // The server returns the new id, which LoadChildren uses to reselect the node
                    // after Query; nothing is selected if Data is null.
                    TempId = result.Data;
                    Query();
                }
                else
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.SaveFailed") + " " + result.Message);
                }
            }
            else
            {
                var result = Core.Proxy.DataRequest.Post<int?>("/report/update", json);
                if (result.Status == "success")
                {
                    Toast.Show(Core.Proxy.Language.Get("Lang.SaveSuccess"));

                    // For an update the id is already known, so the existing id marks the node for
                    // reselection.
                    TempId = obj.id;
                    Query();
                }
                else
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.SaveFailed") + " " + result.Message);
                }
            }
        }

        /// <summary>
        /// Adds an unsaved placeholder node: at the root when nothing is selected, otherwise under
        /// the selected node. The new node is not selected, so the user must select it to load it
        /// into the editor before Save.
        /// </summary>
        public void Create()
        {
            if (this.SelectedItem == null)
            {
                ObservableCollection<Node> items = this.Data;
                items.Add(new Node()
                {
                    Id = null,
                    ParentId = 0,
                    Name = Core.Proxy.Language.Get("Lang.NewItem"),
                    Children = new ObservableCollection<Node>(),
                    Parent = null,
                    Tag1 = "",
                });
                return;
            }
            // A child needs its parent's stored id as ParentId, so nothing is added under an
            // unsaved node.
            if (SelectedItem.Id == null)
            {
                return;
            }

            // 展开节点
            SelectedItem.IsExpanded = true;

            ObservableCollection<Node> list = this.Data;
            Node item = new Node()
            {
                Id = null,
                ParentId = SelectedItem.Id,
                Name = Core.Proxy.Language.Get("Lang.NewItem"),
                Children = new ObservableCollection<Node>(),
                Parent = SelectedItem,
                Tag1 = "",
            };

            // The child is added only when the selected node has a Children collection;
            // LoadChildren and Create always give it one.
            if (SelectedItem.Children != null)
            {
                SelectedItem.Children.Add(item);
            }
        }

        /// <summary>
        /// Removes the selected report, locally only if it was never saved, or on the server first
        /// when it has an id. A report with children must be emptied first.
        /// </summary>
        public void Delete()
        {
            if (SelectedItem == null)
            {
                return;
            }

            // 未保存的暂不删除
            if (SelectedItem.Id == null)
            {
                if (SelectedItem.Parent != null)
                {

                    SelectedItem.Parent.Children.Remove(SelectedItem);
                }
                else
                {
                    this.Data.Remove(SelectedItem);
                }

                return;
            }

            // The check only covers children present in the loaded tree; after Search, children
            // that did not match are not loaded.
            if (SelectedItem.Children != null && SelectedItem.Children.Count > 0)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseDeleteChildrenFirst"));
                return;
            }

            // Uses the editor Id, which Selected set from this same node.
            var obj = new
            {
                report_id = Id,
            };

            string json = JsonConvert.SerializeObject(obj);
            var result = Core.Proxy.DataRequest.Post<int?>("/report/delete", json);
            if (result.Status == "success")
            {
                // The node is removed from its parent's Children or from the root list, matching
                // where LoadChildren or Create put it.
                if (SelectedItem.Parent != null)
                {

                    SelectedItem.Parent.Children.Remove(SelectedItem);
                }
                else
                {
                    this.Data.Remove(SelectedItem);
                }
            }
            else
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.DeleteFailed") + " " + result.Message);
                return;
            }
        }

        public void Modify()
        {

        }

        /// <summary>
        /// Reloads everything; TempId still holds the last saved id, so that node is reselected.
        /// </summary>
        public void Refresh()
        {
            Query();
        }

        /// <summary>
        /// Opens the variable dialog with all three flags on by default and, on OK, appends a row
        /// to Variables; the row reaches the server only on the next Save.
        /// </summary>
        public void AddVariable()
        {
            var dialog = new ReportVariableWindow();
            // The handler must be attached before ShowDialog, which blocks until the dialog
            // closes; it fills the dialog's model as the window loads.
            dialog.Loaded += ReportVariableAddWindow_Loaded;
            var dg = dialog.ShowDialog();
            if (dg == true)
            {
                ReportVariableViewModel model = dialog.DataContext as ReportVariableViewModel;

                var row = Variables.NewRow();
                // An unsaved report gives a null Id, stored as DBNull.
                row["REPORT_ID"] = NullToDBNull(this.Id);
                // Counter is above every index handed out so far, so the new row sorts after the
                // existing ones.
                row["DISPLAY_INDEX"] = Counter++;
                row["NAME"] = NullToDBNull(model.Name);
                row["VARIABLE"] = NullToDBNull(model.Variable);
                row["INPUT_TYPE"] = NullToDBNull(model.InputType);
                row["INPUT_DICTIONARY"] = NullToDBNull(model.InputDictionary);
                row["INPUT_ENUM"] = NullToDBNull(model.InputEnum);
                row["DEFAULT_VALUE"] = NullToDBNull(model.DefaultValue);
                row["IS_DISPLAY"] = NullToDBNull(model.IsDisplay);
                row["IS_EDITABLE"] = NullToDBNull(model.IsEditable);
                row["IS_REQUIRE"] = NullToDBNull(model.IsRequire);
                row["MEMO"] = NullToDBNull(model.Memo);
                Variables.Rows.Add(row);
            }
        }

        /// <summary>
        /// Fills the dialog from the selected row and, on OK, writes the edited fields back into
        /// that same row; REPORT_ID and DISPLAY_INDEX stay unchanged.
        /// </summary>
        public void ModifyVariable()
        {
            if (SelectedReportVariable == null)
            {
                return;
            }
            var dialog = new ReportVariableWindow();
            dialog.Loaded += ReportVariableModifyWindow_Loaded;
            var dg = dialog.ShowDialog();
            if (dg == true)
            {
                ReportVariableViewModel model = dialog.DataContext as ReportVariableViewModel;

                // Writing through the DataRowView updates the bound grid row in place.
                SelectedReportVariable["NAME"] = NullToDBNull(model.Name);
                SelectedReportVariable["VARIABLE"] = NullToDBNull(model.Variable);
                SelectedReportVariable["INPUT_TYPE"] = NullToDBNull(model.InputType);
                SelectedReportVariable["INPUT_DICTIONARY"] = NullToDBNull(model.InputDictionary);
                SelectedReportVariable["INPUT_ENUM"] = NullToDBNull(model.InputEnum);
                SelectedReportVariable["DEFAULT_VALUE"] = NullToDBNull(model.DefaultValue);
                SelectedReportVariable["IS_DISPLAY"] = NullToDBNull(model.IsDisplay);
                SelectedReportVariable["IS_EDITABLE"] = NullToDBNull(model.IsEditable);
                SelectedReportVariable["IS_REQUIRE"] = NullToDBNull(model.IsRequire);
                SelectedReportVariable["MEMO"] = NullToDBNull(model.Memo);
            }
        }

        /// <summary>
        /// Sets the defaults for a new variable before the user sees the dialog.
        /// </summary>
        private void ReportVariableAddWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var dialog = sender as ReportVariableWindow;
            var model = dialog.DataContext as ReportVariableViewModel;

            model.IsDisplay = true;
            model.IsEditable = true;
            model.IsRequire = true;
        }

        /// <summary>
        /// Copies the selected row into the dialog's model before it is shown.
        /// </summary>
        private void ReportVariableModifyWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var dialog = sender as ReportVariableWindow;
            var model = dialog.DataContext as ReportVariableViewModel;

            model.Name = Core.Proxy.Converter.Convert<string>(SelectedReportVariable["NAME"]);
            model.Variable = Core.Proxy.Converter.Convert<string>(SelectedReportVariable["VARIABLE"]);
            model.InputType = Core.Proxy.Converter.Convert<string>(SelectedReportVariable["INPUT_TYPE"]);
            model.InputDictionary = Core.Proxy.Converter.Convert<string>(SelectedReportVariable["INPUT_DICTIONARY"]);
            model.InputEnum = Core.Proxy.Converter.Convert<string>(SelectedReportVariable["INPUT_ENUM"]);
            model.DefaultValue = Core.Proxy.Converter.Convert<string>(SelectedReportVariable["DEFAULT_VALUE"]);
            // The int flag columns are read as bool for the dialog's check boxes.
            model.IsDisplay = Core.Proxy.Converter.Convert<bool>(SelectedReportVariable["IS_DISPLAY"]);
            model.IsEditable = Core.Proxy.Converter.Convert<bool>(SelectedReportVariable["IS_EDITABLE"]);
            model.IsRequire = Core.Proxy.Converter.Convert<bool>(SelectedReportVariable["IS_REQUIRE"]);
            model.Memo = Core.Proxy.Converter.Convert<string>(SelectedReportVariable["MEMO"]);
        }

        /// <summary>
        /// Removes the underlying row; other rows keep their DISPLAY_INDEX, and the gap does not
        /// matter because only order is used.
        /// </summary>
        public void DeleteVariable()
        {
            if (SelectedReportVariable != null)
            {
                Variables.Rows.Remove(SelectedReportVariable.Row);
            }
        }

        /// <summary>
        /// Swaps DISPLAY_INDEX with the row above, then rebuilds the table in sorted order. With
        /// indexes 5, 6, 7 and the second row selected, the first two become 6 and 5, and sorting
        /// puts the selected row first. The first row has no row above, so nothing is swapped.
        /// </summary>
        public void MoveUp()
        {
            if (SelectedReportVariable == null)
            {
                return;
            }
            int index = Variables.Rows.IndexOf(SelectedReportVariable.Row);
            if (index > 0)
            {
                var temp = Variables.Rows[index - 1]["DISPLAY_INDEX"] as int?;
                var temp1 = Variables.Rows[index]["DISPLAY_INDEX"] as int?;
                Variables.Rows[index]["DISPLAY_INDEX"] = temp;
                Variables.Rows[index - 1]["DISPLAY_INDEX"] = temp1;
            }
            // IndexOf uses physical row order, not the view's sort, so the table is replaced by a
            // sorted copy to keep that order equal to DISPLAY_INDEX order for the next move and
            // for Save.
            Variables.DefaultView.Sort = "DISPLAY_INDEX ASC";
            Variables = Variables.DefaultView.ToTable();
        }

        /// <summary>
        /// Mirror of MoveUp, swapping with the row below.
        /// </summary>
        public void MoveDown()
        {
            if (SelectedReportVariable == null)
            {
                return;
            }
            int index = Variables.Rows.IndexOf(SelectedReportVariable.Row);
            // The index is -1 when the selected row no longer belongs to Variables, and the last
            // row has no row below; both cases skip the swap.
            if (index >= 0 && index < Variables.Rows.Count - 1)
            {
                var temp = Variables.Rows[index]["DISPLAY_INDEX"] as int?;
                var temp1 = Variables.Rows[index + 1]["DISPLAY_INDEX"] as int?;
                Variables.Rows[index]["DISPLAY_INDEX"] = temp1;
                Variables.Rows[index + 1]["DISPLAY_INDEX"] = temp;
            }
            Variables.DefaultView.Sort = "DISPLAY_INDEX ASC";
            Variables = Variables.DefaultView.ToTable();
        }

        public void Export()
        {
            MessageBox.Show("程序员正在玩命开发中");
        }

        /// <summary>
        /// DataRow cells take DBNull.Value for missing values, so nulls from the dialog model or an
        /// unsaved Id are converted before assignment.
        /// </summary>
        private object NullToDBNull(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            return value;
        }
    }
}
