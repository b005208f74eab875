/*
 * Edits a tree of reports, each with a SQL text, an ordered list of input variables and a set of
 * assigned roles, and saves edits through a remote request API. Query loads the whole report and
 * variable tables once, and LoadChildren builds the Node tree from that cache; selecting a node in
 * Selected copies its values into the editor properties, fills Variables and loads the node's
 * roles. Create, Delete and the variable commands change the tree or the Variables table in
 * memory. Save posts the editor state and then calls Query again, using TempId to re-select the
 * saved node in the rebuilt tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.ViewModels.CF;
using Primary.Views.CF;
using Primary.Views.RPT;

namespace Primary.ViewModels
{
    public class ReportManagementViewModel : NotificationObject
    {
        /// <summary>
        /// Root level of the report tree, rebuilt by Query. Create and Delete add and remove nodes
        /// in it, or in a node's Children, without reloading.
        /// </summary>
        private ObservableCollection<Node> _data;
        /// <summary>
        /// Role rows (NAME, ID) of the selected report, replaced on each selection that has a node.
        /// </summary>
        private DataTable _dataPerm;
        private DataTable _variable;
        private string _roleName;
        private string _roleId;
        /// <summary>
        /// Grid row the user has picked in Variables. ModifyVariable, DeleteVariable, MoveUp and
        /// MoveDown act on it and do nothing while it is null.
        /// </summary>
        private DataRowView _selectedReportVariable;
        private Node _selectedItem;
        private int? _id;
        private string _name;
        private string _parentName;
        private int? _parentId;
        private string _sql;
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
        /// Every report row as returned by Query. LoadChildren filters it in memory, so Query must
        /// run before the tree can be built.
        /// </summary>
        private DataTable ReportDataTable { get; set; }
        /// <summary>
        /// Every variable row of every report, cached by Query. Selected filters it by REPORT_ID
        /// rather than querying per report.
        /// </summary>
        private DataTable ReportVariableDataTable { get; set; }
        public ObservableCollection<Node> Data
        {
            get { return _data; }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }

        public DataTable DataPerm
        {
            get { return _dataPerm; }
            set
            {
                _dataPerm = value;
                RaisePropertyChanged("DataPerm");
            }
        }
        public DataTable Variables
        {
            get { return _variable; }
            set
            {
                _variable = value;
                RaisePropertyChanged("Variables");
            }
        }
        public string RoleName
        {
            get { return _roleName; }
            set
            {
                _roleName = value;
                // A blank role name also blanks RoleId, so the two fields cannot disagree after
                // the name is cleared.
                if (string.IsNullOrWhiteSpace(_roleName))
                {
                    RoleId = string.Empty;
                }

                RaisePropertyChanged("RoleName");
            }
        }

        public string RoleId
        {
            get { return _roleId; }
            set
            {
                _roleId = value;
                RaisePropertyChanged("RoleId");
            }
        }

        public DataRowView SelectedReportVariable
        {
            get { return _selectedReportVariable; }
            set
            {
                _selectedReportVariable = value;
                RaisePropertyChanged("SelectedReportVariable");
            }
        }

        public Node SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }
        /// <summary>
        /// Editor copy of the selected node's id. Null means the node has not been saved yet, which
        /// makes Save call the add endpoint instead of update.
        /// </summary>
        public int? Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }
        /// <summary>
        /// Id of the node to expand and select the next time LoadChildren runs. It is set by Save
        /// and never reset, so Refresh selects the same node again.
        /// </summary>
        private int? TempId { get; set; }

        public string Name
        {
            get { return _name; }
            set { _name = value; RaisePropertyChanged("Name"); }
        }

        public string ParentName
        {
            get { return _parentName; }
            set { _parentName = value; RaisePropertyChanged("ParentName"); }
        }

        public int? ParentId
        {
            get { return _parentId; }
            set { _parentId = value; RaisePropertyChanged("ParentId"); }
        }

        public string SQL
        {
            get { return _sql; }
            set { _sql = value; RaisePropertyChanged("SQL"); }
        }

        /// <summary>
        /// Source of DISPLAY_INDEX for rows added by Selected and AddVariable. It starts at 1, only
        /// grows, and is shared by every report the user opens. The values therefore only set the
        /// order of rows; Save renumbers them from 0.
        /// </summary>
        private int Counter { get; set; } = 1;
        public ReportManagementViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            SelectedCommand = new DelegateCommand<TreeView>(Selected);
            CreateCommand = new DelegateCommand(Create);
            ModifyCommand = new DelegateCommand(Modify);
            SaveCommand = new DelegateCommand(Save);
            DeleteCommand = new DelegateCommand(Delete);
            RefreshCommand = new DelegateCommand(Refresh);
            AddVariableCommand = new DelegateCommand(AddVariable);
            ModifyVariableCommand = new DelegateCommand(ModifyVariable);
            DeleteVariableCommand = new DelegateCommand(DeleteVariable);
            MoveUpCommand = new DelegateCommand(MoveUp);
            MoveDownCommand = new DelegateCommand(MoveDown);
            ExportCommand = new DelegateCommand(Export);
            SelectRoleCommand = new DelegateCommand(SelectRole);
            ClearCommand = new DelegateCommand(Clear);

            // Editor table for the selected report's variables. Its columns match those that
            // Selected, AddVariable, Save and Clear read and write. It has no ID column, so saved
            // variables are sent without ids of their own.
            Variables = new DataTable();
            Variables.Columns.Add(new DataColumn("REPORT_ID", typeof(int)));
            Variables.Columns.Add(new DataColumn("DISPLAY_INDEX", typeof(int)));
            Variables.Columns.Add(new DataColumn("NAME", typeof(string)));
            Variables.Columns.Add(new DataColumn("VARIABLE", typeof(string)));
            Variables.Columns.Add(new DataColumn("INPUT_TYPE", typeof(string)));
            Variables.Columns.Add(new DataColumn("INPUT_DICTIONARY", typeof(string)));
            Variables.Columns.Add(new DataColumn("INPUT_ENUM", typeof(string)));
            Variables.Columns.Add(new DataColumn("DEFAULT_VALUE", typeof(string)));
            Variables.Columns.Add(new DataColumn("IS_DISPLAY", typeof(int)));
            Variables.Columns.Add(new DataColumn("IS_EDITABLE", typeof(int)));
            Variables.Columns.Add(new DataColumn("IS_REQUIRE", typeof(int)));
            Variables.Columns.Add(new DataColumn("MEMO", typeof(string)));
        }

        /// <summary>
        /// Builds the subtree under parentId by depth-first recursion over ReportDataTable. The
        /// default of 0 selects the root rows. Top-level nodes start expanded, and each node's Tag1
        /// carries its SQL text for Selected to read.
        /// </summary>
        private ObservableCollection<Node> LoadChildren(int? parentId = 0, Node parent = null)
        {
            // The id is quoted inside a DataTable filter expression. A null parentId formats as an
            // empty string, giving PARENT_ID = ''.
            var rows = ReportDataTable.Select(string.Format("PARENT_ID = '{0}'", parentId));

            var collection = new ObservableCollection<Node>();

            foreach (var row in rows)
            {
                var id = Converter.Convert<int?>(row["ID"]);

                var node = new Node
                {
                    Id = id,
                    IsExpanded = parent == null,
                    ParentId = parentId,
                    Name = Converter.Convert<string>(row["NAME"]),
                    Parent = parent,
                    Tag1 = Converter.Convert<string>(row["REPORT_SQL"])
                };
                // Children are built before this node is added to its collection. A matching
                // descendant found deeper in the tree can still walk up through node.Parent,
                // because each Parent link is set when its node is constructed.
                node.Children = LoadChildren(id, node);

                // Re-selects the last saved report. For example, with TempId 7, report 7 under 3
                // under root 1: node 7 is expanded and selected, and the loop then expands 3 and 1
                // so that 7 is visible.
                if (id == TempId)
                {
                    node.IsExpanded = true;
                    node.IsSelected = true;

                    var temp = node.Parent;

                    while (temp != null)
                    {
                        temp.IsExpanded = true;
                        temp = temp.Parent;
                    }
                }

                collection.Add(node);
            }

            return collection;
        }
        /// <summary>
        /// Opens the role picker and copies its choice into RoleName and RoleId. Nothing is saved
        /// here; Save sends RoleId later. If the dialog's DataContext is not a SelectRoleViewModel,
        /// the `as` cast gives null, and the resulting exception is caught and shown.
        /// </summary>
        public void SelectRole()
        {
            SelectRoleWindow win = new SelectRoleWindow();
            if (win.ShowDialog() == true)
            {
                try
                {
                    string name = (win.DataContext as SelectRoleViewModel).RoleName;
                    string id = (win.DataContext as SelectRoleViewModel).RoleId;
                    // RoleName is set first because a blank name clears RoleId. The assignment
                    // that follows puts the picked id back.
                    RoleName = name;
                    RoleId = id;
                }
                catch (Exception exp)
                {
                    MessageBox.Show(exp.Message);
                }
            }
        }

        /// <summary>
        /// Removes all roles from the selected report by posting the current editor state to the
        /// update endpoint with an empty role_id. Name, SQL, parent and variables are resent as
        /// they stand in the editor. Unlike Save, it does no empty-name check and does not reload
        /// the tree. The role fields are cleared only after the server reports success.
        /// </summary>
        public void Clear()
        {
            if (SelectedItem == null)
            {
                return;
            }

            var variables = new List<object>();
            var counter = 0;

            try
            {
                foreach (DataRow variable in Variables.Rows)
                {
                    // display_index is renumbered 0, 1, 2… in the table's current row order, so
                    // the stored order follows what MoveUp and MoveDown left in Variables.
                    variables.Add(new
                    {
                        display_index = counter++,
                        report_id = Id,
                        name = Converter.Convert<string>(variable["NAME"]),
                        variable = Converter.Convert<string>(variable["VARIABLE"]),
                        input_type = Converter.Convert<string>(variable["INPUT_TYPE"]),
                        input_dictionary = Converter.Convert<string>(variable["INPUT_DICTIONARY"]),
                        input_enum = Converter.Convert<string>(variable["INPUT_ENUM"]),
                        default_value = Converter.Convert<string>(variable["DEFAULT_VALUE"]),
                        is_display = Converter.Convert<int>(variable["IS_DISPLAY"]),
                        is_editable = Converter.Convert<int>(variable["IS_EDITABLE"]),
                        is_require = Converter.Convert<int>(variable["IS_REQUIRE"]),
                        memo = Converter.Convert<string>(variable["MEMO"])
                    });
                }

                var report = new
                {
                    id = Id,
                    parent_id = ParentId,
                    name = Name,
                    report_sql = SQL,
                    memo = "",
                    role_id = string.Empty,
                    variables = variables
                };

                var data = JsonConvert.SerializeObject(report);
                var result = DataRequest.Post<int?>("/report/update", data, 300000, true);

                // The role fields are cleared only after success. On failure they keep the roles
                // the server still holds.
                if (result.Status == "success")
                {
                    RoleName = string.Empty;
                    RoleId = string.Empty;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + result.Message);
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(Language.Get("Lang.SaveFailed") + ":" + exp.Message);
            }

        }


        /// <summary>
        /// Reloads every report and every variable in two queries and rebuilds the whole tree. The
        /// existing Node objects are replaced, so the tree selection is lost unless TempId points
        /// at a node.
        /// </summary>
        public void Query()
        {
            var dataSql = @"select t.id, t.parent_id, t.name, t.report_sql from t_report t";

            var variableSql = @"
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

            ReportDataTable = DataRequest.Query(dataSql);
            ReportVariableDataTable = DataRequest.Query(variableSql);


            // Building starts from the default parentId 0. Only reports whose PARENT_ID is 0, and
            // their descendants, appear in the tree.
            Data = LoadChildren();
        }

        public void Selected(TreeView tree)
        {
            // Clearing the selection blanks Id and the editor fields but leaves the role fields as
            // they were.
            SelectedItem = tree.SelectedItem as Node;
            if (SelectedItem == null)
            {
                Id = null;
                Name = "";
                ParentName = "";
                ParentId = null;
                SQL = "";
                Variables.Rows.Clear();

            }
            else
            {
                // The editor edits copies. Changing Name or SQL does not touch the Node until Save
                // succeeds and Query rebuilds the tree.
                Id = SelectedItem.Id;
                Name = SelectedItem.Name;
                var parent = SelectedItem.Parent;
                if (parent != null)
                {
                    ParentId = parent.Id;
                    ParentName = parent.Name;
                }
                else
                {
                    // A top-level node gets ParentId 0, which is the value LoadChildren uses to
                    // find root rows. A saved root therefore stays at the top level.
                    ParentId = 0;
                    ParentName = "";
                }

                SQL = SelectedItem.Tag1 as string;

                // The table is cleared in place rather than replaced, so grid bindings stay on the
                // same DataTable.
                Variables.Rows.Clear();

                if (Id != null)
                {
                    var criteria = string.Format("REPORT_ID = '{0}'", Id);
                    var rows = ReportVariableDataTable.Select(criteria);


                    foreach (DataRow row in rows)
                    {

                        var newRow = Variables.NewRow();
                        newRow["REPORT_ID"] = Converter.Convert<int?>(row["REPORT_ID"]);
                        // Numbers come from the shared Counter, not from the stored display_index.
                        // The rows keep the order in which Select returns them from the cache.
                        newRow["DISPLAY_INDEX"] = Counter++;
                        newRow["NAME"] = Converter.Convert<string>(row["NAME"]);
                        newRow["VARIABLE"] = Converter.Convert<string>(row["VARIABLE"]);
                        newRow["INPUT_TYPE"] = Converter.Convert<string>(row["INPUT_TYPE"]);
                        newRow["INPUT_DICTIONARY"] = Converter.Convert<string>(row["INPUT_DICTIONARY"]);
                        newRow["INPUT_ENUM"] = Converter.Convert<string>(row["INPUT_ENUM"]);
                        newRow["DEFAULT_VALUE"] = Converter.Convert<string>(row["DEFAULT_VALUE"]);
                        newRow["IS_DISPLAY"] = Converter.Convert<int?>(row["IS_DISPLAY"]);
                        newRow["IS_REQUIRE"] = Converter.Convert<int?>(row["IS_REQUIRE"]);
                        newRow["IS_EDITABLE"] = Converter.Convert<int?>(row["IS_EDITABLE"]);
                        newRow["MEMO"] = Converter.Convert<string>(row["MEMO"]);
                        Variables.Rows.Add(newRow);


                    }
                }

                try
                {
                    var pSql = @"
                            select 
                                    r.name,
                                    r.id 
                                    from 
                                    t_report_role t 
                                    left join t_role r 
                                    on t.role_id=r.id 
                                    where t.report_id = ?";
                    // Unlike the cached tables, roles are fetched from the server on every
                    // selection. This also happens for an unsaved node, whose Id is null.
                    DataPerm = DataRequest.Query(pSql, new object[] { Id }, true);
                    if (DataPerm.Rows.Count > 0)
                    {
                        var namevalue = "";
                        var idvalue = "";

                        foreach (DataRow row in DataPerm.Rows)
                        {
                            namevalue += "," + Converter.Convert<string>(row["NAME"]);
                            idvalue += "," + Converter.Convert<string>(row["ID"]);
                        }

                        // Each value was built with a leading comma, which Substring(1) drops. For
                        // example, roles (Admin, 1) and (Audit, 4) give ",Admin,Audit" and ",1,4",
                        // which become "Admin,Audit" and "1,4".
                        RoleName = namevalue.Substring(1);
                        RoleId = idvalue.Substring(1);

                    }
                    else
                    {
                        RoleName = string.Empty;
                        RoleId = string.Empty;
                    }
                }
                catch (Exception exp)
                {
                    MessageBox.Show(exp.Message);
                }
            }
        }

        /// <summary>
        /// Posts the editor state as one JSON report holding its variables and comma-separated role
        /// ids. Reports with a null Id go to the add endpoint, the rest to update. After success
        /// the tree is reloaded with the saved report re-selected.
        /// </summary>
        public void Save()
        {
            var variables = new List<object>();
            var counter = 0;

            // The counter restarts at 0 here. The stored order is the current row order of
            // Variables, not the DISPLAY_INDEX values in the cells.
            foreach (DataRow variable in Variables.Rows)
            {

                variables.Add(new
                {
                    display_index = counter++,
                    report_id = Id,
                    name = Converter.Convert<string>(variable["NAME"]),
                    variable = Converter.Convert<string>(variable["VARIABLE"]),
                    input_type = Converter.Convert<string>(variable["INPUT_TYPE"]),
                    input_dictionary = Converter.Convert<string>(variable["INPUT_DICTIONARY"]),
                    input_enum = Converter.Convert<string>(variable["INPUT_ENUM"]),
                    default_value = Converter.Convert<string>(variable["DEFAULT_VALUE"]),
                    is_display = Converter.Convert<int>(variable["IS_DISPLAY"]),
                    is_editable = Converter.Convert<int>(variable["IS_EDITABLE"]),
                    is_require = Converter.Convert<int>(variable["IS_REQUIRE"]),
                    memo = Converter.Convert<string>(variable["MEMO"])
                });
            }

            var report = new
            {
                id = Id,
                parent_id = ParentId,
                name = Name,
                report_sql = SQL,
                memo = "",
                role_id = RoleId,
                variables = variables
            };

            // The name check runs after the payload is built. An empty name only shows the alert;
            // nothing is posted and nothing changes.
            if (string.IsNullOrEmpty(report.name))
            {
                MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Name"));
                return;
            }

            var data = JsonConvert.SerializeObject(report);

            // A null id means the node came from Create and has never been stored.
            if (report.id == null)
            {
                var result = DataRequest.Post<int?>("/report/add", data, 300000, true);

                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    // The add endpoint's result data is used as the new report's id. Query then
                    // selects that node through TempId.
                    TempId = result.Data;
                    Query();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + result.Message);
                }
            }
            else
            {
                var result = DataRequest.Post<int?>("/report/update", data, 300000, true);

                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    TempId = report.id;
                    Query();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + result.Message);
                }

            }

        }

        /// <summary>
        /// Adds an unsaved placeholder node with a null Id. With no selection it becomes a new root
        /// with ParentId 0. Otherwise it becomes a child of the selected node, which must already
        /// be saved so that the child gets a real ParentId. The new node is not selected, so the
        /// editor fields still show the previous selection.
        /// </summary>
        public void Create()
        {
            if (SelectedItem == null)
            {
                var collection = Data;

                var node = new Node
                {
                    Id = null,
                    ParentId = 0,
                    Name = Language.Get("Lang.NewItem"),
                    Children = new ObservableCollection<Node>(),
                    Parent = null,
                    Tag1 = ""
                };

                collection.Add(node);
            }
            else
            {
                // An unsaved parent has no id for its child to reference, so nothing is added.
                if (SelectedItem.Id == null)
                {
                    return;
                }
                // The parent is expanded so that the new child is visible.
                SelectedItem.IsExpanded = true;

                var collection = Data;

                var node = new Node
                {
                    Id = null,
                    ParentId = SelectedItem.Id,
                    Name = Language.Get("Lang.NewItem"),
                    Children = new ObservableCollection<Node>(),
                    Parent = SelectedItem,
                    Tag1 = ""
                };

                if (SelectedItem.Children != null)
                {
                    SelectedItem.Children.Add(node);
                }
            }
        }

        /// <summary>
        /// Removes the selected node. An unsaved node is only taken out of the tree. A saved node
        /// is deleted on the server first, and only after success is it removed locally. Editor
        /// fields and Variables are left as they were.
        /// </summary>
        public void Delete()
        {
            if (SelectedItem != null)
            {
                if (SelectedItem.Id == null)
                {
                    if (SelectedItem.Parent != null)
                    {
                        SelectedItem.Parent.Children.Remove(SelectedItem);
                    }
                    else
                    {
                        Data.Remove(SelectedItem);
                    }
                }
                else
                {
                    // Saved reports with children are refused, so a delete never leaves child rows
                    // pointing at a missing parent.
                    if (SelectedItem.Children != null && SelectedItem.Children.Count > 0)
                    {
                        MessageBox.Show(Language.Get("Lang.PleaseDeleteChildrenFirst"));
                        return;
                    }
                    // The id sent is the editor's Id, which Selected copied from this node.
                    var reportVo = new
                    {
                        id = Id
                    };

                    var data = JsonConvert.SerializeObject(reportVo);

                    var result = DataRequest.Post<int?>("/report/delete", data, 300000, true);

                    if (result.Status == "success")
                    {
                        if (SelectedItem.Parent != null)
                        {
                            SelectedItem.Parent.Children.Remove(SelectedItem);
                        }
                        else
                        {
                            Data.Remove(SelectedItem);
                        }
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + result.Message);

                    }

                }

            }

        }

        public void Modify()
        {
        }
        /// <summary>
        /// Because TempId keeps the last saved id, a refresh re-expands and re-selects that report.
        /// </summary>
        public void Refresh()
        {
            Query();
        }




        /// <summary>
        /// Opens the variable dialog with its three flags preset by the Loaded handler. On OK the
        /// dialog's values become a new row at the end of Variables. The row stays in memory until
        /// Save or Clear posts it.
        /// </summary>
        public void AddVariable()
        {
            var win = new ReportVariableWindow();
            // The handler is attached before ShowDialog so that it runs while the modal window
            // loads.
            win.Loaded += ReportVariableAddWindow_Loaded;

            if (win.ShowDialog() == true)
            {
                var viewModel = win.DataContext as ReportVariableViewModel;

                var row = Variables.NewRow();
                // For an unsaved report Id is null, so REPORT_ID is stored as DBNull. Save sends
                // the report's id anyway, not this cell.
                row["REPORT_ID"] = NullToDBNull(Id);
                row["DISPLAY_INDEX"] = Counter++;
                row["NAME"] = NullToDBNull(viewModel.Name);
                row["VARIABLE"] = NullToDBNull(viewModel.Variable);
                row["INPUT_TYPE"] = NullToDBNull(viewModel.InputType);
                row["INPUT_DICTIONARY"] = NullToDBNull(viewModel.InputDictionary);
                row["INPUT_ENUM"] = NullToDBNull(viewModel.InputEnum);
                row["DEFAULT_VALUE"] = NullToDBNull(viewModel.DefaultValue);
                row["IS_DISPLAY"] = NullToDBNull(viewModel.IsDisplay);
                row["IS_EDITABLE"] = NullToDBNull(viewModel.IsEditable);
                row["IS_REQUIRE"] = NullToDBNull(viewModel.IsRequire);
                row["MEMO"] = NullToDBNull(viewModel.Memo);
                Variables.Rows.Add(row);

            }
        }

        /// <summary>
        /// Edits the selected variable row in place through its DataRowView. The dialog is
        /// prefilled by ReportVariableModifyWindow_Loaded. REPORT_ID and DISPLAY_INDEX are left
        /// unchanged, and the changes are kept only in memory until the next Save.
        /// </summary>
        public void ModifyVariable()
        {

            if (SelectedReportVariable == null)
                return;

            var win = new ReportVariableWindow();
            win.Loaded += ReportVariableModifyWindow_Loaded;

            if (win.ShowDialog() == true)
            {
                var viewModel = win.DataContext as ReportVariableViewModel;

                SelectedReportVariable["NAME"] = NullToDBNull(viewModel.Name);
                SelectedReportVariable["VARIABLE"] = NullToDBNull(viewModel.Variable);
                SelectedReportVariable["INPUT_TYPE"] = NullToDBNull(viewModel.InputType);
                SelectedReportVariable["INPUT_DICTIONARY"] = NullToDBNull(viewModel.InputDictionary);
                SelectedReportVariable["INPUT_ENUM"] = NullToDBNull(viewModel.InputEnum);
                SelectedReportVariable["DEFAULT_VALUE"] = NullToDBNull(viewModel.DefaultValue);
                SelectedReportVariable["IS_DISPLAY"] = NullToDBNull(viewModel.IsDisplay);
                SelectedReportVariable["IS_EDITABLE"] = NullToDBNull(viewModel.IsEditable);
                SelectedReportVariable["IS_REQUIRE"] = NullToDBNull(viewModel.IsRequire);
                SelectedReportVariable["MEMO"] = NullToDBNull(viewModel.Memo);
            }


        }

        /// <summary>
        /// Defaults a new variable to displayed, editable and required before the user sees the
        /// dialog.
        /// </summary>
        private void ReportVariableAddWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var win = sender as ReportVariableWindow;
            var viewModel = win.DataContext as ReportVariableViewModel;

            viewModel.IsDisplay = true;
            viewModel.IsEditable = true;
            viewModel.IsRequire = true;

        }
        /// <summary>
        /// Copies the selected row into the dialog. It reads SelectedReportVariable, so it relies
        /// on ModifyVariable having checked that row for null.
        /// </summary>
        private void ReportVariableModifyWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var win = sender as ReportVariableWindow;
            var viewModel = win.DataContext as ReportVariableViewModel;

            viewModel.Name = Converter.Convert<string>(SelectedReportVariable["NAME"]);
            viewModel.Variable = Converter.Convert<string>(SelectedReportVariable["VARIABLE"]);
            viewModel.InputType = Converter.Convert<string>(SelectedReportVariable["INPUT_TYPE"]);
            viewModel.InputDictionary = Converter.Convert<string>(SelectedReportVariable["INPUT_DICTIONARY"]);
            viewModel.InputEnum = Converter.Convert<string>(SelectedReportVariable["INPUT_ENUM"]);
            viewModel.DefaultValue = Converter.Convert<string>(SelectedReportVariable["DEFAULT_VALUE"]);
            // The flags are stored as int columns but edited as bools in the dialog.
            viewModel.IsDisplay = Converter.Convert<bool>(SelectedReportVariable["IS_DISPLAY"]);
            viewModel.IsEditable = Converter.Convert<bool>(SelectedReportVariable["IS_EDITABLE"]);
            viewModel.IsRequire = Converter.Convert<bool>(SelectedReportVariable["IS_REQUIRE"]);
            viewModel.Memo = Converter.Convert<string>(SelectedReportVariable["MEMO"]);
        }

        /// <summary>
        /// Removes the underlying DataRow from Variables. Nothing is sent to the server until Save.
        /// </summary>
        public void DeleteVariable()
        {
            if (SelectedReportVariable != null)
            {
                Variables.Rows.Remove(SelectedReportVariable.Row);
            }

        }

        /// <summary>
        /// Swaps the selected row's DISPLAY_INDEX with the row above, then rebuilds Variables
        /// sorted by that column. For example, indexes 5, 6, 7 with the second row selected become
        /// 6, 5, 7, which sort to second, first, third.
        /// </summary>
        public void MoveUp()
        {
            if (SelectedReportVariable == null)
                return;

            var index = Variables.Rows.IndexOf(SelectedReportVariable.Row);

            // The first row has nothing above it, so no swap happens. The sort and rebuild below
            // still run.
            if (index > 0)
            {

                var otherIndex = Variables.Rows[index - 1]["DISPLAY_INDEX"] as int?;
                var mineIndex = Variables.Rows[index]["DISPLAY_INDEX"] as int?;

                Variables.Rows[index]["DISPLAY_INDEX"] = otherIndex;
                Variables.Rows[index - 1]["DISPLAY_INDEX"] = mineIndex;


            }

            // ToTable copies the sorted view into a new DataTable. Assigning it raises the
            // Variables change, and the grid rebinds to the new order.
            Variables.DefaultView.Sort = "DISPLAY_INDEX ASC";

            Variables = Variables.DefaultView.ToTable();

        }

        /// <summary>
        /// The mirror of MoveUp: the selected row's DISPLAY_INDEX is swapped with the next row's,
        /// and Variables is rebuilt in ascending DISPLAY_INDEX order.
        /// </summary>
        public void MoveDown()
        {
            if (SelectedReportVariable == null)
                return;

            var index = Variables.Rows.IndexOf(SelectedReportVariable.Row);

            // The last row has nothing below it, and a row missing from the table has index -1. In
            // both cases no swap happens.
            if (index >= 0 && index < Variables.Rows.Count - 1)
            {

                var mineIndex = Variables.Rows[index]["DISPLAY_INDEX"] as int?;
                var otherIndex = Variables.Rows[index + 1]["DISPLAY_INDEX"] as int?;


                Variables.Rows[index]["DISPLAY_INDEX"] = otherIndex;
                Variables.Rows[index + 1]["DISPLAY_INDEX"] = mineIndex;

            }

            Variables.DefaultView.Sort = "DISPLAY_INDEX ASC";

            Variables = Variables.DefaultView.ToTable();

        }

        /// <summary>
        /// Only shows a fixed message box and changes no state.
        /// </summary>
        public void Export()
        {
            MessageBox.Show("程序员正在玩命开发中");
        }

        /// <summary>
        /// Maps null to DBNull.Value, the marker DataTable uses for an empty cell, before a dialog
        /// value is written into a DataRow.
        /// </summary>
        private object NullToDBNull(object value)
        {
            return value == null ? DBNull.Value : value;
        }

    }
}
