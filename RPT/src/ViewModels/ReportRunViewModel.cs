/*
 * Lists the reports that the current account's roles grant, lets the user choose one, collects
 * values for that report's variables, puts them into the report's SQL, runs the query on a
 * background worker, and exports or shows the result. The constructor runs Query straight away.
 * Query builds the Data tree with LoadChildren and caches every report's variable definitions in
 * ReportVariableDataTable. Selected turns the chosen node's rows into Variables. Run reads those
 * Variables together with SelectedItem.Tag1 to fill ReportResult and SQL, which Export, ExportCSV
 * and Log then read. Selected has to run before Run, or Run works on an empty or stale variable
 * list.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Core.Proxy;
using Core.Utils;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using RPT.Models;
using RPT.Utils;
using Controls;

namespace RPT.ViewModels
{
    public class ReportRunViewModel : NotificationObject
    {
        #region Field

        /// <summary>
        /// Created non-null so that HasVariables and Clear work before any report has been
        /// selected.
        /// </summary>
        private ObservableCollection<ReportVariable> _variables = new ObservableCollection<ReportVariable>();
        /// <summary>
        /// Stays null until Query or Search loads the tree.
        /// </summary>
        private ObservableCollection<Node> _data;
        private DataTable _dataUser;
        private DataTable _reportResult;
        private string _sql;
        private Node _selectedItem;
        private bool _isLoading = false;

        #endregion

        #region Command

        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand ExportCSVCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<TreeView> SelectedCommand { get; private set; }
        public DelegateCommand LogCommand { get; private set; }
        public DelegateCommand RefreshCommand { get; private set; }
        public DelegateCommand RunCommand { get; private set; }
        #endregion

        /// <summary>
        /// The constructor points this at Search, so the view can pass search text to it directly.
        /// </summary>
        public Action<string> SearchAction { get; set; }

        #region Property

        private int Counter { get; set; } = 1;
        /// <summary>
        /// Flat report rows from Query or Search; LoadChildren reads their ID, PARENT_ID, NAME and
        /// REPORT_SQL columns.
        /// </summary>
        private DataTable ReportDataTable { get; set; }
        /// <summary>
        /// Variable definitions for every report, loaded in one query and filtered by REPORT_ID in
        /// Selected.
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

        public ObservableCollection<ReportVariable> Variables
        {
            get { return _variables; }
            set
            {
                _variables = value;
                RaisePropertyChanged("Variables");
                // HasVariables depends on the collection, so replacing it raises that notification
                // as well.
                RaisePropertyChanged("HasVariables");
            }
        }

        public DataTable DataUser
        {
            get { return _dataUser; }
            set
            {
                _dataUser = value;
                RaisePropertyChanged("DataUser");
            }
        }

        public bool HasVariables
        {
            // Selected adds a trailing button entry whenever a report is chosen, so this is true
            // for any selected report, even one with no real variables.
            get { return _variables != null && _variables.Count > 0; }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        public DataTable ReportResult
        {
            get { return _reportResult; }
            set
            {
                _reportResult = value;
                RaisePropertyChanged("ReportResult");
            }
        }

        public string SQL
        {
            get { return _sql; }
            set
            {
                _sql = value;
                RaisePropertyChanged("SQL");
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
        #endregion

        public ReportRunViewModel()
        {
            ExportCommand = new DelegateCommand(this.Export);
            ExportCSVCommand = new DelegateCommand(ExportCSV);
            QueryCommand = new DelegateCommand(Query);
            SelectedCommand = new DelegateCommand<TreeView>(Selected);
            LogCommand = new DelegateCommand(Log);
            RefreshCommand = new DelegateCommand(Refresh);
            RunCommand = new DelegateCommand(Run);

            // Loads the report tree during construction, so the database is queried synchronously
            // as soon as the view model exists.
            QueryCommand.Execute();
            SearchAction = new Action<string>(Search);
        }

        /// <summary>
        /// Builds the tree recursively. It starts from rows whose PARENT_ID is 0 and, for each row,
        /// recurses with that row's ID to collect its children, so every report shown must reach 0
        /// through its parent chain.
        /// </summary>
        private ObservableCollection<Node> LoadChildren(int? parentId = 0, Node parent = null)
        {
            var data = ReportDataTable.Select("PARENT_ID = " + parentId);

            var children = new ObservableCollection<Node>();
            foreach (var dr in data)
            {
                var id = Converter.Convert<int?>(dr["ID"]);

                var node = new Node();
                node.Id = id;
                node.IsExpanded = parent == null ? true : false;
                node.ParentId = parentId;
                node.Name = Converter.Convert<string>(dr["NAME"]);
                node.Parent = parent;
                node.Children = LoadChildren(id, node);
                // The report's SQL template; Run takes it from here and replaces its @
                // placeholders with the entered values.
                node.Tag1 = Converter.Convert<string>(dr["REPORT_SQL"]);
                node.IsExpanded = true;
                node.IsSelected = false;

                // 初始化展开节点
                for (var iter = node.Parent; iter != null; iter = iter.Parent)
                {
                    // Expands every ancestor of the new node, so each branch that has loaded nodes
                    // opens fully in the tree.
                    iter.IsExpanded = true;
                }

                children.Add(node);
            }

            return children;
        }

        /// <summary>
        /// Depth-first search by Id that checks each node before its subtree and returns the first
        /// match, or null when pid is null or nothing matches.
        /// </summary>
        public Node GetParent(ObservableCollection<Node> collection, int? pid)
        {
            if (!pid.HasValue)
            {
                return null;
            }

            Node backNode = null;
            foreach (var node in collection)
            {
                if (node.Id == pid)
                {
                    backNode = node;
                    break;
                }

                if (node.Children != null)
                {
                    backNode = GetParent(node.Children, pid);
                    if (backNode != null)
                    {
                        break;
                    }
                }
            }
            return backNode;
        }

        public void Query()
        {
            // Loads the variable definitions of all reports, ordered by report and display index,
            // with each dictionary's lookup SQL joined in by name.
            var variableSQL = @"
                 select t.id,
                       t.report_id,
                       t.display_index,
                       t.name,
                       t.variable,
                       t.input_type,
                       t.input_dictionary,
                       t1.sql as input_dictionary_sql,
                       t.input_enum,
                       t.default_value,
                       t.is_display,
                       t.is_editable,
                       t.is_require,
                       t.memo
                  from t_report_variable t
                  left join t_report_dictionary t1 on t.input_dictionary = t1.name
                 order by t.report_id, t.display_index";

            // The Oracle hierarchical query starts from the reports granted to the account's roles
            // and, through "prior r.parent_id", climbs to each of their ancestors, so the folders
            // above a granted report appear too. DISTINCT drops the ancestors shared by several
            // granted reports. Quotes in the account name are doubled before it goes into the
            // literal.
            var sql = string.Format(@" 
                                            select distinct *
                                              from t_report r
                                             start with r.id in (select report_id
                                                                   from t_report_role
                                                                  where role_id in (select role_id
                                                                                      from t_user_role ur
                                                                                      left join t_user u
                                                                                        on u.id = ur.user_id
                                                                                     where u.account = '{0}'))
                                            connect by r.id = prior r.parent_id order by r.parent_id", (Environmental.Account ?? "").Replace("'", "''"));

            ReportDataTable = DataRequest.Query(sql);
            ReportVariableDataTable = DataRequest.Query(variableSQL);
            // Replacing Data raises its change notification, so the view rebuilds the tree from
            // the new rows.
            Data = LoadChildren();
        }
        public void Search(string str)
        {
            try
            {
                if (!string.IsNullOrEmpty(str))
                {
                    // Same variable query as Query, reloaded on every search.
                    var variableSQL = @"
                 select t.id,
                       t.report_id,
                       t.display_index,
                       t.name,
                       t.variable,
                       t.input_type,
                       t.input_dictionary,
                       t1.sql as input_dictionary_sql,
                       t.input_enum,
                       t.default_value,
                       t.is_display,
                       t.is_editable,
                       t.is_require,
                       t.memo
                  from t_report_variable t
                  left join t_report_dictionary t1 on t.input_dictionary = t1.name
                 order by t.report_id, t.display_index";

                    // The name filter sits in the start-with clause, so only matching granted
                    // reports are seeds, but their ancestors are still brought in by the
                    // connect-by. For example, the text "sales" keeps the reports whose names
                    // contain "sales" and adds the folders above them.
                    var sql = string.Format(@" 
                                            select distinct *
                                              from t_report r
                                             start with r.id in (select report_id
                                                                   from t_report_role
                                                                  where role_id in (select role_id
                                                                                      from t_user_role ur
                                                                                      left join t_user u
                                                                                        on u.id = ur.user_id
                                                                                     where u.account = '{0}')) and  r.name like '%{1}%'
                                            connect by r.id = prior r.parent_id order by r.parent_id", (Environmental.Account ?? "").Replace("'", "''"), str.Replace("'", "''"));

                    ReportDataTable = DataRequest.Query(sql);
                    ReportVariableDataTable = DataRequest.Query(variableSQL);
                    Data = LoadChildren();
                }
                else
                {
                    // An empty search string restores the full, unfiltered tree.
                    Query();
                }
            }
            catch (Exception ex)
            {
                // Database errors during a search are shown to the user and not thrown on.
                MessageBox.Show(ex.Message);
            }
        }



        public void Run()
        {
            // Old rows are cleared first, so if validation below stops the run, the grid is left
            // empty and not showing the previous result.
            if (ReportResult != null)
            {
                ReportResult.Rows.Clear();
            }

            if (SelectedItem != null)
            {
                string sql = SelectedItem.Tag1 as string;
                // This also goes through the "Button" entry that Selected appends. That type
                // matches no branch and has no Variable name, so it ends up as '' and changes
                // nothing.
                foreach (var variable in Variables)
                {
                    string value = null;
                    int length = 0;

                    //当input类型为Dictionary时，获取其Key值
                    if (variable.InputType.Equals("Dictionary"))
                    {
                        // Dictionary and Enum values are wrapped in quotes with inner quotes
                        // doubled, and the length is the unquoted character count.
                        var tempValue = variable.DictionaryValue ?? "";
                        value = string.Format("'{0}'", tempValue.Replace("'", "''"));
                        length = tempValue.Length;
                    }
                    else if (variable.InputType.Equals("Enum"))
                    {
                        var tempValue = variable.EnumValue ?? "";
                        value = string.Format("'{0}'", tempValue.Replace("'", "''"));
                        length = tempValue.Length;
                    }
                    else if (variable.InputType.Equals("In"))
                    {
                        if (!string.IsNullOrWhiteSpace(variable.InValue))
                        {
                            var parameters = new System.Collections.Generic.List<string>();
                            // Quotes are stripped, the text is split on commas, each part is
                            // trimmed, and empty parts are dropped. For example, "a, 'b',,c"
                            // becomes 'a','b','c' with length 3, which is the item count and not a
                            // character count.
                            var parameterValues = variable.InValue.Replace("'", "").Split(',');
                            for (var i = 0; i < parameterValues.Length; i++)
                            {
                                var par = (parameterValues[i] ?? "").Replace("'", "").Trim();
                                if (!string.IsNullOrWhiteSpace(par))
                                {
                                    parameters.Add(string.Format("'{0}'", par));
                                }
                            }

                            value = string.Join(",", parameters);
                            length = parameters.Count;
                        }
                    }
                    else if (variable.InputType.Equals("Date"))
                    {
                        var tempValue = variable.DateTimeValue;
                        if (tempValue.HasValue)
                        {
                            // Dates are substituted as quoted yyyy-MM-dd strings, with the length
                            // of that text.
                            var val = tempValue.Value.ToString("yyyy-MM-dd");
                            value = string.Format("'{0}'", val);
                            length = val.Length;
                        }
                    }
                    else if (variable.InputType.Equals("Number"))
                    {
                        if (variable.NumberValue.HasValue)
                        {
                            // Numbers are substituted as quoted strings too, so the template's SQL
                            // has to accept a quoted numeric literal.
                            var val = variable.NumberValue.ToString();
                            value = string.Format("'{0}'", val);
                            length = val.Length;
                        }
                    }
                    else if (variable.InputType.Equals("Text"))
                    {
                        if (variable.TextValue != null)
                        {
                            // Text values have their quotes removed, not doubled, before being
                            // wrapped.
                            var val = variable.TextValue.Replace("'", "");
                            value = string.Format("'{0}'", val);
                            length = val.Length;
                        }

                    }

                    // Any variable left without a value becomes the empty literal '', and the
                    // required check below relies on that.
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        value = "''";
                    }

                    // The first required variable found empty stops the whole run with a message
                    // naming it, and no query is sent.
                    if (variable.IsRequire && value.Equals("''"))
                    {
                        MessageBox.Show(string.Format(Language.Get("Lang.Alert.Required"), variable.Name));
                        return;
                    }

                    if (!string.IsNullOrEmpty(variable.Variable))
                    {
                        // The "@name.length" form has to be replaced before the bare "@name" form.
                        // The lookahead (?!\w) stops at the dot, so the bare replacement would
                        // otherwise also match inside "@name.length". The lookahead also keeps
                        // "@name" from matching within a longer name such as "@nameX".
                        sql = Regex.Replace(sql, "@" + Regex.Escape(variable.Variable) + @"\.length(?!\w)", m => length.ToString());
                        // A match evaluator is used so that "$" characters in the value are
                        // inserted literally and not read as regex substitution tokens.
                        sql = Regex.Replace(sql, "@" + Regex.Escape(variable.Variable) + @"(?!\w)", m => value);
                    }
                }

                if (!string.IsNullOrEmpty(sql))
                {
                    // After the report variables are filled in, @env_user_account is replaced with
                    // the current account as a quoted literal.
                    sql = sql.Replace("@env_user_account", string.Format("'{0}'", (Environmental.Account ?? "").Replace("'", "''")));
                }

                if (!string.IsNullOrEmpty(sql))
                {
                    // The query runs off the UI thread, and the errors and the loading flag are
                    // handled in the two handlers below.
                    var backgroundWorker = new BackgroundWorker();

                    backgroundWorker.DoWork += new DoWorkEventHandler((sender, e) =>
                     {
                         try
                         {
                             IsLoading = true;
                             // SQL is set before the query runs, so Log shows the statement even
                             // if the query then fails.
                             SQL = sql;
                             ReportResult = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
                         }
                         catch (Exception ex)
                         {
                             // The exception is caught inside DoWork, so its text is shown in a
                             // modal window, invoked on the UI dispatcher.
                             Application.Current.Dispatcher.Invoke(new Action(() =>
                             {
                                 var textViewWindow = new TextWindow();

                                 textViewWindow.Text = ex.Message;
                                 textViewWindow.ShowDialog();
                             }));
                         }
                     });

                    backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((sender, e) =>
                    {
                        // The error is already handled inside DoWork, so this clears the loading
                        // flag after both successful and failed runs.
                        IsLoading = false;
                    });

                    backgroundWorker.RunWorkerAsync();

                }
            }
        }

        public void Export()
        {
            // The header and the binding name of each export column are both the DataTable column
            // name.
            var columns = new System.Collections.Generic.List<ExcelGridTextColumn>();
            if (ReportResult != null)
            {
                if (ReportResult.Columns.Count > 0)
                {
                    for (var i = 0; i < ReportResult.Columns.Count - 1; i++)
                    {
                        columns.Add(new ExcelGridTextColumn(ReportResult.Columns[i].ToString(), ReportResult.Columns[i].ToString()));
                    }
                    // Passes the selected report's name, or null when no report is selected.
                    ExportUtils.ToExcel(ReportResult, columns, SelectedItem?.Name);
                }
                else
                {
                    // A result table that exists but has no columns gets a different alert from
                    // one that was never produced.
                    MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.Data"));
                }
            }
            else
            {
                // ReportResult stays null until a query started by Run has succeeded.
                MessageBox.Show(Language.Get("Lang.SelectExportData"));
            }
        }

        public void ExportCSV()
        {
            var columns = new System.Collections.Generic.List<ExcelGridTextColumn>();
            if (ReportResult != null)
            {
                if (ReportResult.Columns.Count > 0)
                {
                    for (var i = 0; i < ReportResult.Columns.Count - 1; i++)
                    {
                        columns.Add(new ExcelGridTextColumn(ReportResult.Columns[i].ToString(), ReportResult.Columns[i].ToString()));
                    }

                    // The CSV export gets only the table and the report name.
                    ExportUtils.ToCSV(ReportResult, SelectedItem?.Name);
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.Data"));
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.SelectExportData"));
            }
        }

        public void Selected(TreeView tree)
        {
            // Reads the selection straight from the TreeView passed as the command parameter;
            // anything that is not a Node counts as no selection.
            SelectedItem = tree.SelectedItem as Node;

            if (SelectedItem == null)
            {
                Variables.Clear();
            }
            else
            {
                // Filters the cached variable rows by the node's Id, compared as a string literal
                // in the DataTable filter expression.
                var variables = ReportVariableDataTable.Select(string.Format("REPORT_ID = '{0}'", SelectedItem.Id));

                Variables.Clear();
                foreach (var variableRow in variables)
                {
                    var name = Converter.Convert<string>(variableRow["NAME"]);
                    var variable = Converter.Convert<string>(variableRow["VARIABLE"]);
                    var inputType = Converter.Convert<string>(variableRow["INPUT_TYPE"]);
                    var inputDictionary = Converter.Convert<string>(variableRow["INPUT_DICTIONARY"]);
                    var inputDictionarySQL = Converter.Convert<string>(variableRow["INPUT_DICTIONARY_SQL"]);
                    var inputEnum = Converter.Convert<string>(variableRow["INPUT_ENUM"]);
                    var defaultValue = Converter.Convert<string>(variableRow["DEFAULT_VALUE"]);
                    // When these flags are null in the database, a variable is shown and editable
                    // by default and is not required.
                    var isDisplay = Converter.Convert<bool?>(variableRow["IS_DISPLAY"]) ?? true;
                    var isEditable = Converter.Convert<bool?>(variableRow["IS_EDITABLE"]) ?? true;
                    var isRequire = Converter.Convert<bool?>(variableRow["IS_REQUIRE"]) ?? false;

                    var reportVariable = new ReportVariable();
                    reportVariable.Name = name;
                    reportVariable.Variable = variable;
                    reportVariable.InputType = inputType;
                    reportVariable.DefaultValue = defaultValue;
                    reportVariable.IsDisplay = isDisplay;
                    reportVariable.IsEditable = isEditable;
                    reportVariable.IsRequire = isRequire;

                    if (inputType.Equals("Dictionary"))
                    {
                        var dictionary = new System.Collections.Generic.Dictionary<string, string>();
                        // Each dictionary variable runs its own lookup SQL, so selecting a report
                        // makes one extra database call per dictionary variable.
                        var dictionaryTable = DataRequest.Query(inputDictionarySQL);

                        //输入非必须，则先添加一个空值
                        if (!reportVariable.IsRequire)
                        {
                            dictionary.Add("", Language.Get("Lang.None"));
                        }
                        foreach (DataRow dictionaryRow in dictionaryTable.Rows)
                        {
                            var dictionaryKey = Converter.Convert<string>(dictionaryRow["VALUE"]);
                            // Rows with a null VALUE are skipped, and for a repeated key the first
                            // row's NAME is kept.
                            if (dictionaryKey == null || dictionary.ContainsKey(dictionaryKey))
                            {
                                continue;
                            }
                            dictionary.Add(
                                dictionaryKey,
                                Converter.Convert<string>(dictionaryRow["NAME"])
                                );
                        }

                        reportVariable.InputDictionary = dictionary;

                        //根据defaultValue设置默认值
                        if (!string.IsNullOrEmpty(defaultValue))
                        {
                            // The default value may be given as either the key or the display
                            // name. For example, a default of "Open" selects the key of the row
                            // whose NAME is "Open".
                            foreach (var item in dictionary)
                            {
                                if ((item.Key != null && item.Key.Equals(defaultValue)) ||
                                    (item.Value != null && item.Value.Equals(defaultValue)))
                                {
                                    reportVariable.DictionaryValue = item.Key;
                                    break;
                                }
                            }
                        }
                    }
                    else if (inputType.Equals("Enum"))
                    {
                        var enums = new System.Collections.Generic.List<string>();
                        //如果可以为空，添加空值
                        if (!reportVariable.IsRequire)
                        {
                            enums.Add("");
                        }
                        // Items are split on commas without trimming, so "A, B" produces "A" and "
                        // B", and a default has to match an item exactly, spacing included.
                        var enumValues = inputEnum.Split(',');

                        foreach (var item in enumValues)
                        {
                            enums.Add(item);
                        }

                        reportVariable.InputEnum = enums.ToArray();

                        //根据defaultValue设置默认值
                        foreach (var item in enumValues)
                        {
                            // The default is looked up in the split items only, so an empty
                            // default does not select the blank entry added for optional
                            // variables.
                            if (item != null && item.Equals(defaultValue))
                            {
                                reportVariable.EnumValue = item;
                                break;
                            }
                        }
                    }
                    else if (inputType.Equals("Date"))
                    {
                        // Parses the default text in yyyy-MM-dd format.
                        reportVariable.DateTimeValue = DateUtils.GetTime(defaultValue, "yyyy-MM-dd");
                    }
                    else if (inputType.Equals("Number"))
                    {
                        decimal number = new decimal();
                        // A default that does not parse as a decimal leaves NumberValue unset.
                        if (decimal.TryParse(defaultValue, out number))
                        {
                            reportVariable.NumberValue = number;
                        }
                    }
                    else if (inputType.Equals("In"))
                    {
                        reportVariable.InValue = defaultValue;
                    }
                    else if (inputType.Equals("Text"))
                    {
                        reportVariable.TextValue = defaultValue;
                    }
                    else
                    {
                        // Any input type other than the six handled here throws, which stops
                        // building the list for this report partway through.
                        throw new Exception("invalid input variable type");
                    }

                    Variables.Add(reportVariable);
                }

                //添加一个执行按钮
                Variables.Add(new ReportVariable() { InputType = "Button" });
            }

            // Variables was changed in place and not through its setter, so HasVariables has to be
            // raised here for the view to update.
            RaisePropertyChanged("HasVariables");
        }

        public void Log()
        {
            var textViewWindow = new TextWindow();

            // Shows the last statement sent by Run, or null if nothing has been run yet.
            textViewWindow.Text = SQL;
            textViewWindow.ShowDialog();
        }

        public void Refresh()
        {
            // Reruns the selected report with the variable values currently entered.
            Run();
        }
    }
}
