/*
 * A user control that shows the results of an SQL query in a paged grid, with an optional search
 * header and pager footer. The query and columns come either from a direct _Init call or, on
 * Loaded, from the DataSql, ColumnNames and ColumnTexts properties split on commas. _Init builds
 * one text column per entry and fills the search combo box. It then hands the SQL to a new
 * DataGridExtViewModel set as DataContext, which runs the count and page queries. The paging and
 * visibility properties copy their values into the named elements tCurPage, rTotalPage,
 * rTotalCount, rPageNum, Header and Footer, both from their CLR setters and from change callbacks.
 */
using Core.Proxy;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Primary.Utils;
namespace  Primary.Base  
{
    public partial class DataGridExt : UserControl
    {
        private const string PAGE_NUM = "100";

        /// <summary>
        /// Each string paging property has a change callback that finds its named element with
        /// FindName and copies the new text there. Values set through SetValue or a binding skip
        /// the CLR setter, so the callback is what updates the display in that case.
        /// </summary>
        public static readonly DependencyProperty CurrentPageProperty = DependencyProperty.Register("CurrentPage", typeof(string), typeof(DataGridExt), new PropertyMetadata(string.Empty, OnCurrentPageChanged));
        public static readonly DependencyProperty TotalPageProperty = DependencyProperty.Register("TotalPage", typeof(string), typeof(DataGridExt), new PropertyMetadata(string.Empty, OnTotalPageChanged));
        public static readonly DependencyProperty ToTalCountProperty = DependencyProperty.Register("TotalCount", typeof(string), typeof(DataGridExt), new PropertyMetadata(string.Empty, OnTotalCountChanged));
        public static readonly DependencyProperty PageNumProperty = DependencyProperty.Register("PageNum", typeof(string), typeof(DataGridExt), new PropertyMetadata(string.Empty, OnPageNumChanged));
        /// <summary>
        /// These two apply their value to the Header DockPanel and the Footer Grid, and both
        /// default to Visible. _Init also reads HeaderVisible to decide whether to fill the search
        /// combo box.
        /// </summary>
        public static readonly DependencyProperty HeaderVisibleProperty = DependencyProperty.Register("HeaderVisible", typeof(System.Windows.Visibility), typeof(DataGridExt), new PropertyMetadata( Visibility.Visible,OnHeaderVisibleChanged));
        public static readonly DependencyProperty PagerVisibleProperty = DependencyProperty.Register("PagerVisible", typeof(System.Windows.Visibility), typeof(DataGridExt), new PropertyMetadata(Visibility.Visible, OnPagerVisibleChanged));

        /// <summary>
        /// These three are read only by the Loaded handler, and only while the control has not yet
        /// been initialized.
        /// </summary>
        public static readonly DependencyProperty DataSqlProperty = DependencyProperty.Register("DataSql", typeof(string), typeof(DataGridExt), new PropertyMetadata(string.Empty, OnDataSqlChanged));
        public static readonly DependencyProperty ColumnTextsProperty = DependencyProperty.Register("ColumnTexts", typeof(string), typeof(DataGridExt), new PropertyMetadata(string.Empty, OnColumnTextChanged));
        public static readonly DependencyProperty ColumnNamesProperty = DependencyProperty.Register("ColumnNames", typeof(string), typeof(DataGridExt), new PropertyMetadata(string.Empty, OnColumnNameChanged));


        //       经线
        //----------------------------------------------------Property
        #region Events Function


        public string CurrentPage
        {
            get
            {
                return (string)GetValue(CurrentPageProperty);
            }
            // Writes both the dependency property and tCurPage directly; when the value really
            // changes, the callback writes the same text to tCurPage a second time.
            set
            {
                this.SetValue(CurrentPageProperty, value);
                this.tCurPage.Text = value;
            }
        }

        /// <summary>
        /// cValue keeps the column list last given to _Init. The sql field below is also set in
        /// _Init, and a non-null sql is what stops the Loaded handler from initializing the control
        /// again.
        /// </summary>
        private List<ColumnKeyValue> cValue;
        // 当前SQL
        private String sql;

        private String sql_orinal;
        // 用于总页数设置
        private String ls_pagenum;
        private String ls_curpage;
        private String ls_tpage;
        private String ls_tcount;

        public string TotalPage
        {
            get
            {
                return (string)GetValue(TotalPageProperty);
            }
            set
            {
                this.SetValue(TotalPageProperty, value);
                this.rTotalPage.Text = value;
            }
        }

        public string TotalCount
        {
            get
            {
                return (string)GetValue(ToTalCountProperty);
            }
            set
            {
                this.SetValue(ToTalCountProperty, value);
                this.rTotalCount.Text = value;
            }
        }
        public static void OnTotalPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGridExt dataGridExt  = d as DataGridExt;
            if (dataGridExt != null)
            {
                // The cast relies on rTotalPage being declared as a Run in this control's markup.
                Run run = (Run)dataGridExt.FindName("rTotalPage");
                run.Text = (string)e.NewValue;
                
            }
        }
        private static void OnCurrentPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGridExt dataGridExt = d as DataGridExt;
            if (dataGridExt != null)
            {
                TextBox text = (TextBox)dataGridExt.FindName("tCurPage");
                text.Text = (string)e.NewValue;

            }
        }
        private static void OnTotalCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGridExt dataGridExt = d as DataGridExt;
            if (dataGridExt != null)
            {
                Run run = (Run)dataGridExt.FindName("rTotalCount");
                run.Text = (string)e.NewValue;

            }
        }
        private static void OnPageNumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
             DataGridExt dataGridExt = d as DataGridExt;
             if (dataGridExt != null)
            {
                // rPageNum is cast to a TextBox here, unlike rTotalPage and rTotalCount, which are
                // Runs; the PageNum setter writes the same element.
                TextBox text = (TextBox)dataGridExt.FindName("rPageNum");
                text.Text = (string)e.NewValue;

            }
        }
        private static void OnHeaderVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGridExt dataGridExt = d as DataGridExt;
            if (dataGridExt != null)
            {
                DockPanel panel = (DockPanel)dataGridExt.FindName("Header");
                // The property is registered with type Visibility, so e.NewValue is applied as it
                // is.
                panel.Visibility = (Visibility)e.NewValue;

            }
        }
        private static void OnPagerVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        DataGridExt dataGridExt = d as DataGridExt;
            if (dataGridExt != null)
            {
                Grid grid = (Grid)dataGridExt.FindName("Footer");
                grid.Visibility = (Visibility)e.NewValue;

            }
        }

        private static void OnColumnNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
           
        }
        private static void OnColumnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnDataSqlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        public string PageNum
        {
            get
            {
                return (string)GetValue(PageNumProperty);
            }
            set
            {
                this.SetValue(PageNumProperty, value);
                this.rPageNum.Text = value;
            }
        }

        public string DataSql
        {
            get  { return (string)GetValue(DataSqlProperty); }
            set { this.SetValue(DataSqlProperty, value); }
        }
        public string ColumnNames
        {
            get { return (string)GetValue(ColumnNamesProperty); }
            set { this.SetValue(ColumnNamesProperty, value); }
        }
        public string ColumnTexts
        {
            get { return (string)GetValue(ColumnTextsProperty); }
            set { this.SetValue(ColumnTextsProperty, value); }
        }
        public System.Windows.Visibility HeaderVisible
        {
            get { return (Visibility)GetValue(HeaderVisibleProperty); }
            set { this.SetValue(HeaderVisibleProperty, value); }
        }
        public System.Windows.Visibility PagerVisible
        {
            get { return (Visibility)GetValue(PagerVisibleProperty); }
            set { this.SetValue(PagerVisibleProperty, value); }
        }

        //       纬线
        #endregion

        //经线
        //----------------------------------------------------Private Function
        #region Private Function
        public DataGridExt()
        {
            InitializeComponent();
            // Loaded can fire again when the control is attached to the visual tree again, and the
            // sql == null test keeps that from adding the columns a second time.
            this.Loaded += (s, e) =>
            {
            // All three properties must be non-empty. If any keeps its empty default, nothing
            // happens here and the grid stays empty until _Init is called directly.
            if (sql == null && !DataSql.Equals("")&&!ColumnNames.Equals("")&&!ColumnTexts.Equals(""))
            {


                // Splitting on a comma gives parallel arrays: names "Id,Name" and texts "ID,NAME"
                // make two pairs. Nothing is trimmed, so "Id, Name" keeps the space in " Name".
                // Texts are indexed by the names count, so ColumnTexts needs at least as many
                // entries as ColumnNames, and any extra texts are ignored.
                string[] names = Regex.Split(ColumnNames, ",", RegexOptions.IgnoreCase);
                string[] texts = Regex.Split(ColumnTexts, ",", RegexOptions.IgnoreCase);

                List<ColumnKeyValue> list = new List<ColumnKeyValue>();
                for (int i = 0; i < names.Length; i++)
                {
                    list.Add(new ColumnKeyValue(names[i], texts[i]));

                }
                // Uses the same _Init that code callers use; its ExecResult is discarded.
                _Init(DataSql, list);
           }
            };

        }
        /// <summary>
        /// 接口初始化方法
        /// </summary>
        /// <param name="aSql">前端显示的sql</param>
        /// <param name="aColumnKeyValue">用于显示在combobox里 Combobox的(SelectedValuePath="ColumnText" DisplayMemberPath="ColumnName")</param>
        /// <returns></returns>

        public ExecResult _Init(string aSql, List<ColumnKeyValue> aColumnKeyValue)
        {


            sql = aSql;
            cValue = aColumnKeyValue;
            // The combo box is filled only if the header is visible at this moment. A header made
            // visible later shows an empty combo box.
            if (this.HeaderVisible.Equals( Visibility.Visible))
            {
                cb_condition.ItemsSource = aColumnKeyValue;
                // Entries display ColumnName and give ColumnText as the selected value, the same
                // text each column uses as its binding path.
                cb_condition.SelectedValuePath = "ColumnText";
                cb_condition.DisplayMemberPath = "ColumnName";
                cb_condition.SelectedIndex = 0;
                tb_condition.Text = "";
            }


            // Each call appends to Body.Columns without clearing the columns already there.
            foreach (ColumnKeyValue aKeyValue in aColumnKeyValue)
            {
                DataGridTextColumn column = new DataGridTextColumn();

                column.Header = aKeyValue.ColumnName;
                // ColumnWidth picks the layout. A width of 0 leaves the column out of the grid,
                // though it still appears in the combo box. A width of -1 makes a star column that
                // shares the leftover space. Any other value becomes a fixed width through the
                // DataGridLength conversion, so 120 gives 120 device-independent pixels.
                if (!aKeyValue.ColumnWidth.Equals(0))
                {
                    if (aKeyValue.ColumnWidth.Equals(-1))
                    {
                        column.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                    }
                    else
                    {
                        column.Width = (DataGridLength)aKeyValue.ColumnWidth;
                    }

                    // The binding path is ColumnText, so it must match a column or property name
                    // of the rows the grid shows.
                    column.Binding = new System.Windows.Data.Binding(aKeyValue.ColumnText);
                    Body.Columns.Add(column);
                }
            }

            // A trailing star column with no header and no binding takes the spare width, together
            // with any -1 columns.
            DataGridTextColumn nulColumn = new DataGridTextColumn();
            nulColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);

            Body.Columns.Add(nulColumn);
            // Creating the view model runs the row count and starts loading page 1 in the
            // background. Replacing DataContext drops any earlier view model and its filter.
            this.DataContext = new DataGridExtViewModel(aSql);

            // The only return is success; problems inside the view model show up as message boxes
            // or zero counts instead.
            return ExecResult.SetResultOK();
        }
        #endregion

        public ExecResult _SetPopmenu(List<String> popList)
        {
            // A new menu replaces any earlier one on Body, with one plain text item per string in
            // list order; duplicate strings appear twice.
            ContextMenu menu = new ContextMenu();
            foreach (String value in popList)
            {
                menu.Items.Add(value.ToString());

            }

            this.Body.ContextMenu = menu;
            return ExecResult.SetResultOK();
        }
    }
}
