/*
 * A WPF view model that shows the reports the current account may run as a tree, builds an input
 * form from each report's variables, and runs the report's SQL with the entered values. The
 * constructor runs Query, which loads the report table and every report's variables and then
 * builds the tree through LoadChildren. Selecting a tree node calls Selected, which fills
 * Variables from the preloaded variable table. Run then substitutes those values into the node's
 * SQL and runs it on a background worker. The two DataTables loaded by Query are shared state:
 * Selected and LoadChildren read them and never reload them.
 */
using Controls;
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Models;
using Primary.Utils;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Speech.Synthesis;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Primary.ViewModels
{
    public class ReportRunViewModel : NotificationObject
    {
        private int Counter
        {
            get;
            set;
        } = 1;

        /// <summary>
        /// Each command is wired in the constructor to the public method of the same name.
        /// </summary>
        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand ExportCSVCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<TreeView> SelectedCommand { get; private set; }
        public DelegateCommand LogCommand { get; private set; }
        public DelegateCommand RefreshCommand { get; private set; }
        public DelegateCommand RunCommand { get; private set; }

        /// <summary>
        /// Holds the rows returned by the hierarchical report query in Query; LoadChildren reads
        /// its ID, NAME, PARENT_ID and REPORT_SQL columns.
        /// </summary>
        private DataTable ReportDataTable { get; set; }

        /// <summary>
        /// Holds the variable definitions of all reports in a single table, so Selected only
        /// filters it by report id instead of querying per selection.
        /// </summary>
        private DataTable ReportVariableDataTable { get; set; }

        private ObservableCollection<Node> _data;
        public ObservableCollection<Node> Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }

        private ObservableCollection<ReportVariable> _variables = new ObservableCollection<ReportVariable>();
        /// <summary>
        /// Replacing the whole collection also raises HasVariables, because that property is
        /// derived from this field. Clearing or adding items does not raise it, so Selected raises
        /// it by hand.
        /// </summary>
        public ObservableCollection<ReportVariable> Variables
        {
            get
            {
                return _variables;
            }
            set
            {
                _variables = value;
                RaisePropertyChanged("Variables");
                RaisePropertyChanged("HasVariables");
            }
        }

        private DataTable _dataUser;
        public DataTable DataUser
        {
            get
            {
                return _dataUser;
            }
            set
            {
                _dataUser = value;
                RaisePropertyChanged("DataUser");
            }
        }

        public bool HasVariables
        {
            get
            {
                // False both for a null collection and for an empty one.
                return _variables != null && _variables.Count > 0;
            }
        }

        private bool _isLoading = false;
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        private DataTable _reportResult;
        public DataTable ReportResult
        {
            get
            {
                return _reportResult;
            }
            set
            {
                _reportResult = value;
                RaisePropertyChanged("ReportResult");
            }
        }

        /// <summary>
        /// The last SQL text handed to the database by Run, after substitution; Log displays it.
        /// </summary>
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
                RaisePropertyChanged("SQL");
            }
        }

        private Node _selectedItem;

        public Node SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                _selectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// Every command must be created before Query runs, because Query fills Data, which a bound
        /// view may read at once.
        /// </summary>
        public ReportRunViewModel()
        {
            ExportCommand = new DelegateCommand(Export);
            ExportCSVCommand = new DelegateCommand(ExportCSV);
            QueryCommand = new DelegateCommand(Query);
            SelectedCommand = new DelegateCommand<TreeView>(Selected);
            LogCommand = new DelegateCommand(Log);
            RefreshCommand = new DelegateCommand(Refresh);
            RunCommand = new DelegateCommand(Run);

            // Loads the tree synchronously during construction, so the database is queried before
            // the view model is returned.
            QueryCommand.Execute();
        }

        /// <summary>
        /// Builds the tree depth first: it picks the rows whose PARENT_ID equals parentId and
        /// recurses with each row's ID. The default of 0 marks top-level reports. For rows (1,0),
        /// (2,1) and (3,1) it returns node 1 with children 2 and 3.
        /// </summary>
        private ObservableCollection<Node> LoadChildren(int? parentId = 0, Node parent = null)
        {
            // The parent id is spliced into a DataTable filter expression, so it compares
            // numerically against the PARENT_ID column.
            DataRow[] dataRows = ReportDataTable.Select("PARENT_ID = " + parentId);
            ObservableCollection<Node> nodes = new ObservableCollection<Node>();
            foreach (DataRow row in dataRows)
            {
                int? id = Converter.Convert<int?>(row["ID"]);
                Node node = new Node();
                node.Id = id;
                node.IsExpanded = (parent == null ? true : false);
                node.ParentId = parentId;
                node.Name = Converter.Convert<string>(row["NAME"]);
                node.Parent = parent;
                // The children are built before this node is added to its list, so the whole
                // subtree exists by the time the caller receives it.
                node.Children = LoadChildren(id, node);
                node.Tag1 = Converter.Convert<string>(row["REPORT_SQL"]);
                // Each node ends up expanded whatever the earlier line set, so the whole tree
                // starts open.
                node.IsExpanded = true;
                node.IsSelected = false;

                // Walks up through every ancestor and marks it expanded.
                for (Node t = node.Parent; t != null; t = t.Parent)
                {
                    t.IsExpanded = true;
                }

                nodes.Add(node);
            }

            return nodes;
        }

        /// <summary>
        /// Depth-first search for the node whose Id equals pid, returning the first match or null.
        /// A null pid returns null at once, so a top-level node asking for its parent gets null.
        /// </summary>
        public Node GetParent(ObservableCollection<Node> collection, int? pid)
        {
            if (!pid.HasValue)
            {
                return null;
            }
            Node p = null;
            foreach (Node node in collection)
            {
                if (node.Id == pid)
                {
                    p = node;
                    break;
                }
                else
                {
                    if (node.Children != null)
                    {
                        // A match found inside a subtree ends the search of the remaining
                        // siblings.
                        p = GetParent(node.Children, pid);
                        if (p != null)
                        {
                            break;
                        }
                    }
                }
            }

            return p;
        }

        public void Query()
        {
            // Fetches the variables of every report with their dictionary SQL joined in by
            // dictionary name. They are ordered by report and display index, so each report's
            // inputs come in form order.
            string sql = @"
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

            // Single quotes are doubled so the account can sit inside a SQL string literal; a null
            // account becomes an empty string.
            string account = (Environmental.Account ?? "").Replace("'", "''");
            // An Oracle hierarchical query. It starts from the reports granted to any role of the
            // account and follows parent_id upward, so every ancestor folder of a permitted report
            // is also returned. DISTINCT drops the ancestors reached from several permitted
            // reports.
            string reportSql = $" \r\n" +
                            $@"select distinct *
                                              from t_report r
                                             start with r.id in (select report_id
                                                                   from t_report_role
                                                                  where role_id in (select role_id
                                                                                      from t_user_role ur
                                                                                      left join t_user u
                                                                                        on u.id = ur.user_id
                                                                                     where u.account = '{account}'))
                                            connect by r.id = prior r.parent_id order by r.parent_id";

            this.ReportDataTable = DataRequest.Query(reportSql);
            // The variable table is loaded before the tree is published, so a selection raised by
            // the new tree finds it ready.
            this.ReportVariableDataTable = DataRequest.Query(sql);
            this.Data = this.LoadChildren(0);
         


        }

        public void Run()
        {
            if (this.ReportResult != null)
            {
                // The rows are cleared in place, so a bound grid empties at once even when Run
                // returns early.
                this.ReportResult.Rows.Clear();
            }
            if (this.SelectedItem == null)
            {
                return;
            }

            string sql = this.SelectedItem.Tag1 as string;



            // The values are substituted in list order, and each one is written into the SQL as a
            // quoted literal.
            foreach (ReportVariable item in this.Variables)
            {
                string variableValue = null;
                int length = 0;
                if (item.InputType.Equals("Dictionary"))
                {
                    string val = item.DictionaryValue ?? "";
                    // Quotes are doubled for the literal, but length counts the raw value: O'Brien
                    // becomes 'O''Brien' with length 7.
                    variableValue = $"'{val.Replace("'", "''")}'";
                    length = val.Length;
                }
                else if (item.InputType.Equals("Enum"))
                {
                    string val = item.EnumValue ?? "";
                    variableValue = $"'{val.Replace("'", "''")}'";
                    length = val.Length;
                }
                else if (item.InputType.Equals("In"))
                {
                    // A comma-separated entry becomes a list of quoted items, and length is the
                    // item count: a, b,,c gives 'a','b','c' with length 3.
                    if (!string.IsNullOrWhiteSpace(item.InValue))
                    {
                        List<string> inList = new List<string>();
                        string[] items = item.InValue.Replace("'", "").Split(new char[] { ',' });
                        for (int i = 0; i < items.Length; i++)
                        {
                            string inValue = (items[i] ?? "").Replace("'", "").Trim();
                            if (!string.IsNullOrWhiteSpace(inValue))
                            {
                                inList.Add($"'{inValue}'");
                            }
                        }
                        variableValue = string.Join(",", inList);
                        length = inList.Count;
                    }
                }
                else if (item.InputType.Equals("Date"))
                {
                    DateTime? val = item.DateTimeValue;
                    if (val != null)
                    {
                        // Dates are sent as quoted yyyy-MM-dd text, so 5 March 2024 becomes
                        // '2024-03-05' with length 10.
                        string str = val?.ToString("yyyy-MM-dd");
                        variableValue = $"'{str}'";
                        length = str.Length;
                    }
                }
                else if (item.InputType.Equals("Number"))
                {
                    if (item.NumberValue.HasValue)
                    {
                        string val = item.NumberValue.ToString();
                        variableValue = $"'{val}'";
                        length = val.Length;
                    }

                }
                else if (item.InputType.Equals("Text"))
                {
                    if (item.TextValue != null)
                    {
                        string val = item.TextValue.Replace("'", "");
                        variableValue = $"'{val}'";
                        length = val.Length;
                    }
                }

                // An input with no value becomes the empty literal '', which is also the marker
                // the required check tests for.
                if (string.IsNullOrWhiteSpace(variableValue))
                {
                    variableValue = "''";
                }

                //是否必填信息
                if (item.IsRequire && variableValue.Equals("''"))
                {
                    MessageBox.Show(string.Format(Language.Get("Lang.Alert.Required"), item.Name));
                    return;
                }

                if (!string.IsNullOrEmpty(item.Variable))
                {
                    // The @name.length form is replaced first. Otherwise the plain @name pass
                    // would rewrite its prefix and leave .length behind. The (?!\w) lookahead
                    // keeps @date from matching inside @date2. The evaluator lambdas insert the
                    // value literally, so a $ in a value is not read as a substitution pattern.
                    sql = Regex.Replace(sql, "@" + Regex.Escape(item.Variable) + @"\.length(?!\w)", m => length.ToString());
                    sql = Regex.Replace(sql, "@" + Regex.Escape(item.Variable) + @"(?!\w)", m => variableValue);
                }

            }

            if (!string.IsNullOrEmpty(sql))
            {
                string account = (Environmental.Account ?? "").Replace("'", "''");
                // The built-in account placeholder is handled after the report variables, with
                // quotes doubled in the same way as in Query.
                sql = sql.Replace("@env_user_account", $"'{account}'");
            }

            if (!string.IsNullOrEmpty(sql))
            {
                // DoWork runs on a pool thread, so the query does not block the UI. Only the error
                // dialog is marshalled back through the dispatcher.
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (object sender, DoWorkEventArgs e) =>
                {
                    try
                    {
                        this.IsLoading = true;
                        // SQL is stored before the query runs, so Log shows the statement even
                        // when it fails.
                        this.SQL = sql;
                        this.ReportResult = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
                    }
                    catch (Exception exception)
                    {
                        // Exceptions are caught inside DoWork, so RunWorkerCompleted always sees a
                        // normal finish and always clears IsLoading.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            TextWindow window = new TextWindow();
                            window.Text = exception.Message;
                            window.ShowDialog();
                        });
                    }
                };

                worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                {
                    this.IsLoading = false;
                };

                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Exports the current result to Excel under the selected report's name, with headers built
        /// from the column names. A null result and a result without columns each get their own
        /// message.
        /// </summary>
        public void Export()
        {
            List<ExcelGridTextColumn> headers = new List<ExcelGridTextColumn>();
            if (ReportResult != null)
            {
                if (ReportResult.Columns.Count > 0)
                {
                    for (int i = 0; i < ReportResult.Columns.Count - 1; i++)
                    {
                        headers.Add(new ExcelGridTextColumn(ReportResult.Columns[i].ToString(), ReportResult.Columns[i].ToString()));
                    }
                    ExportUtils.ToExcel(ReportResult, headers, SelectedItem?.Name);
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

        /// <summary>
        /// The CSV export follows the same checks as Export, and ExportUtils.ToCSV receives only
        /// the table and the report name.
        /// </summary>
        public void ExportCSV()
        {
            List<ExcelGridTextColumn> headers = new List<ExcelGridTextColumn>();
            if (ReportResult != null)
            {
                if (ReportResult.Columns.Count > 0)
                {
                    for (int i = 0; i < ReportResult.Columns.Count - 1; i++)
                    {
                        headers.Add(new ExcelGridTextColumn(ReportResult.Columns[i].ToString(), ReportResult.Columns[i].ToString()));
                    }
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

        /// <summary>
        /// Rebuilds the input form for the node chosen in the tree. Clicking a folder node also
        /// runs here, and a folder's id matches no variable rows, so its form holds only the button
        /// entry.
        /// </summary>
        public void Selected(TreeView tree)
        {
            this.SelectedItem = tree.SelectedItem as Node;
            
            if (this.SelectedItem == null)
            {
                this.Variables.Clear();
                RaisePropertyChanged("HasVariables");
                return;
            }
            

            // The id is quoted in the filter expression, so REPORT_ID is compared through that
            // string literal.
            DataRow[] rows = this.ReportVariableDataTable.Select($"REPORT_ID = '{SelectedItem.Id}'");
            this.Variables.Clear();
            foreach (var row in rows)
            {
                string name = Converter.Convert<string>(row["NAME"]);
                string variable = Converter.Convert<string>(row["VARIABLE"]);
                string inputType = Converter.Convert<string>(row["INPUT_TYPE"]);
                string inputDictionary = Converter.Convert<string>(row["INPUT_DICTIONARY"]);
                string inputDictionarySql = Converter.Convert<string>(row["INPUT_DICTIONARY_SQL"]);
                string inputEnum = Converter.Convert<string>(row["INPUT_ENUM"]);
                string defaultValue = Converter.Convert<string>(row["DEFAULT_VALUE"]);
                // Missing flags default to displayed and editable, and to not required.
                bool isDisplay = Converter.Convert<bool?>(row["IS_DISPLAY"]) ?? true;
                bool isEditable = Converter.Convert<bool?>(row["IS_EDITABLE"]) ?? true;
                bool isRequire = Converter.Convert<bool?>(row["IS_REQUIRE"]) ?? false;

                ReportVariable variable1 = new ReportVariable();
                variable1.Name = name;
                variable1.Variable = variable;
                variable1.InputType = inputType; 
                variable1.DefaultValue = defaultValue;
                variable1.IsDisplay = isDisplay;
                variable1.IsEditable = isEditable;
                variable1.IsRequire = isRequire;
                // Only Dictionary, Enum, Date, Number, In and Text are accepted. Any other type
                // throws, leaving Variables with the entries added so far, because the collection
                // was cleared before the loop.
                if (inputType.Equals("Dictionary"))
                {
                    Dictionary<string, string> dictionary = new Dictionary<string, string>();
                    // Each dictionary variable runs its own query, so a report with several
                    // dictionaries makes several database calls per selection.
                    DataTable table = DataRequest.Query(inputDictionarySql);
                    if (!variable1.IsRequire)
                    {
                        // An optional dictionary gets an empty-key "none" entry first, so the user
                        // can leave it unset and Run sends ''.
                        dictionary.Add("", Language.Get("Lang.None"));
                    }
                    foreach (DataRow r in table.Rows)
                    {
                        var dictionaryKey = Converter.Convert<string>(r["VALUE"]);
                        // Null keys are skipped. For a duplicate VALUE the first NAME read is
                        // kept, because Dictionary.Add would throw on a repeated key.
                        if (dictionaryKey == null || dictionary.ContainsKey(dictionaryKey))
                        {
                            continue;
                        }
                        dictionary.Add(dictionaryKey, Converter.Convert<string>(r["NAME"]));
                    }

                    variable1.InputDictionary = dictionary;
                    if (!string.IsNullOrEmpty(defaultValue))
                    {
                        foreach (KeyValuePair<string, string> entry in dictionary)
                        {
                            // The default may name either the stored key or its display text, and
                            // in both cases the key is selected.
                            if ((entry.Key != null && entry.Key.Equals(defaultValue))
                                || (entry.Value != null && entry.Value.Equals(defaultValue)))
                            {
                                variable1.DictionaryValue = entry.Key;
                                break;
                            }
                        }
                    }


                }
                else if (inputType.Equals("Enum"))
                {
                    List<string> enums = new List<string>();
                    if (!variable1.IsRequire)
                    {
                        // An optional enum gets a blank first choice. The default, however, is
                        // matched only against the listed items, by exact case-sensitive
                        // comparison.
                        enums.Add("");
                    }
                    string[] items = inputEnum.Split(new char[] { ',' }); ;
                    foreach (string item in items)
                    {
                        enums.Add(item);
                    }
                    variable1.InputEnum = enums.ToArray();
                    foreach (string item in items)
                    {
                        if (item != null && item.Equals(defaultValue))
                        {
                            variable1.EnumValue = item;
                            break;
                        }
                    }

                }
                else if (inputType.Equals("Date"))
                {
                    // The default is parsed with the same yyyy-MM-dd pattern that Run uses to
                    // format the date back into SQL.
                    variable1.DateTimeValue = DateUtils.GetTime(defaultValue, "yyyy-MM-dd");
                }
                else if (inputType.Equals("Number"))
                {
                    decimal number = 0;
                    // A default that does not parse as a decimal leaves NumberValue unset, which
                    // Run then sends as ''.
                    if (decimal.TryParse(defaultValue, out number))
                    {
                        variable1.NumberValue = number;
                    }

                }
                else if (inputType.Equals("In"))
                {
                    variable1.InValue = defaultValue;
                }
                else if (inputType.Equals("Text"))
                {
                    variable1.TextValue = defaultValue;
                }
                else
                {
                    throw new Exception("invalid input variable type");
                }

                Variables.Add(variable1);

            }

            //send button
            Variables.Add(new ReportVariable()
            {
                InputType = "Button"
            });

            // Needed because Clear and Add do not go through the Variables setter that raises this
            // property.
            RaisePropertyChanged("HasVariables");

        }

        /// <summary>
        /// Shows the last SQL that Run built.
        /// </summary>
        public void Log()
        {
            TextWindow window = new TextWindow();
            window.Text = this.SQL;
            window.ShowDialog();
        }

        /// <summary>
        /// Runs the selected report again with the values currently entered in the form.
        /// </summary>
        public void Refresh()
        {
            Run();
        }
    }
}
