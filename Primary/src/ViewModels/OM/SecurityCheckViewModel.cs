/*
 * A WPF view model behind a grid of order-check records (t_order_check), with filters, paging,
 * edits, deletes, export and local trimming of rows. The constructor wires the commands, sets
 * permission-based visibility and builds BaseSql, a query template with one {0} slot. Query fills
 * that slot from the bound filter properties with "?" placeholders, takes the row window from the
 * shared static PageArgument and loads the rows on a BackgroundWorker into DataTable. Update,
 * Delete, UpdateRow, Export and the trimming commands all work on that loaded DataTable, and
 * Update and PreOrder also use the grid's current Row. BaseSql uses Oracle syntax: (+) outer
 * joins, TO_DATE, trunc and ||.
 */
using Controls;
using Controls.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Utils;
using Primary.ViewModels.WIN;
using Primary.Views;
using Primary.Views.CS;
using Primary.Views.OM;
using Primary.Views.WIN;

namespace Primary.ViewModels.OM
{
    /// <summary>
    /// Inherits Prism's NotificationObject, so each bound property calls RaisePropertyChanged by
    /// name after storing its value.
    /// </summary>
    public class SecurityCheckViewModel:NotificationObject
    {
        /// <summary>
        /// Query template shared by Query and UpdateRow. Every condition put into {0} must start
        /// with "and", because it follows "where 1 = 1". The inner select computes order_questions
        /// as '是' or '否' from whether t_order_abnormal has a row with the same waybill_num and
        /// type, and order_questions_id as that row's id. Because of the outer join, a check row of
        /// a client whose feature is 'test' (in any case) still appears, but with a null
        /// client_name.
        /// </summary>
        private string BaseSql;
       
        public SecurityCheckViewModel()
        {
            // One permission check sets both the bool IsDisplayM and the string OrderAuth, which
            // carries "Visible" or "Collapsed" for a binding.
            this.IsDisplayM = UserPermition.HasPermition("W_SecurityCheck");
            if (this.IsDisplayM)
            {
                this.OrderAuth = "Visible";
            }
            if (!this.IsDisplayM)
            {
                this.OrderAuth = "Collapsed";
            }
            // Query and Update take their mode from the command parameter: Query uses "1" for a
            // new search and "2" for the next block of rows, and Update uses "Add" for a new
            // record.
            this.QueryCommand = new DelegateCommand<string>(this.Query);
            this.UpdateCommand = new DelegateCommand<string>(this.Update);
            this.DeleteCommand = new DelegateCommand(this.Delete);

            this.ClientCommand = new DelegateCommand(this.Client); 
            this.ExportCommand = new DelegateCommand(this.Export);
            this.RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            this.KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            this.ShowOrderPreCommand = new DelegateCommand(PreOrder);
            this.UpdateBatchMultipleCommand = new DelegateCommand(UpdateBatchMultiple);
            // DataStatus is the list Query reads for the status filter, using each entry's
            // IsSelected and Value.
            EnumProvider enumProvider = new EnumProvider();
            enumProvider.Optional = true;
            this.DataStatus = enumProvider.OrderStatus;
            // The site, question and type choices start on their "none" entry: no filter.
            this.InSite = Language.Get("Lang.None");
            this.QuestionIs = Language.Get("Lang.None");
            this.QuestionType = Language.Get("Lang.None");
            // The two literals match exactly the texts the SQL case expression writes into
            // order_questions, so the chosen value is compared as it stands.
            this.QuestionIsList = new List<string> { Language.Get("Lang.None"), "是", "否" };


            // The outer select wraps the joins as t, so filters can test computed columns such as
            // t.order_questions and t.client_name. The order by create_date desc comes before
            // ConvertSql adds the row window, so later blocks continue in the same order.
            this.BaseSql = @"select *
                  from (select oc.*,
                               o.transfer_num,
                               o.des,
                               e.name express_name,
                               c.name client_name,
                               case
                                 when (select c.id
                                         from t_order_abnormal c
                                        where c.waybill_num = oc.waybill_num
                                          and c.type = oc.type) is null then
                                  '否'
                                 else
                                  '是'
                               end order_questions,
                               (select c.id
                                  from t_order_abnormal c
                                 where c.waybill_num = oc.waybill_num
                                   and c.type = oc.type) order_questions_id
                          from t_order_check   oc,
                               t_order_pre     o,
                               t_express_model e,
                               (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) c
                         where oc.waybill_num = o.waybill_num(+)
                           and o.express_model_code = e.code(+)
                           and o.client_id = c.id(+)) t
                 where 1 = 1 {0}
                 order by t.create_date desc ";
    
        }
        /// <summary>
        /// Builds condition and parameterlist together: each time a "?" is appended, its value is
        /// added at the same step. Binding is by position, so moving one filter block without its
        /// Add shifts every later value. With type "1" the row window is reset, and with "2" it
        /// moves to the next block, whose rows are appended. Any other value keeps the current
        /// PageArgument window.
        /// </summary>
        public void Query(string type)
        {
            try
            {
                string condition = "";
                List<object> parameterlist = new List<object>();

                //检查站点

                if (this.InSite != Language.Get("Lang.None"))
                {
                    // string.Format with no arguments just returns the literal.
                    condition += string.Format("and t.check_in_site =? ");

                    parameterlist.Add(this.InSite);
                }
                //Q&A
                if (this.QuestionIs != Language.Get("Lang.None"))
                {
                    condition += string.Format("and t.order_questions =? ");

                    parameterlist.Add(this.QuestionIs);


                }

                // Compares with t.type, the type column of t_order_check, which is also the key
                // the order_questions subquery matches on.
                if (this.QuestionType != Language.Get("Lang.None"))
                {
                    condition += string.Format("and t.type =? ");

                    parameterlist.Add(this.QuestionType);

                }

                #region
                List<int?> s;
                // The status filter applies only when no selected entry has a null Value. Choosing
                // an entry whose Value is null turns the whole filter off. Example: selected
                // values 1 and 3 add parameters 1 and 3, iss becomes ",?,?", and the condition
                // reads "and t.status in (?,?)".
                if (this.DataStatus != null && !(
                    from i in this.DataStatus
                    where i.IsSelected
                    select i.Value).ToList().Contains(null))
                {

                    s = (
                        from i in this.DataStatus
                        where i.IsSelected
                        select i.Value).ToList();
                    // With no selected entries, no condition is added, so Query never builds an
                    // empty "in ()".
                    if (s.Count > 0 && !s.Contains(null))
                    {
                        string iss = "";
                        foreach (int? i in s)
                        {
                            parameterlist.Add(i);
                            iss += ",?";
                        }
                        if (!iss.Contains(Language.Get("Lang.None")))
                        {
                            condition += string.Format("and t.status in ({0}) ", iss.Substring(1));
                        }
                    }
                }
                
                if (!string.IsNullOrEmpty(this.ClientName))
                {
                    // Case-insensitive contains match: both the column and the value are
                    // upper-cased, and the value is wrapped in '%' by SQL concatenation, not in
                    // C#.
                    condition += String.Format("and upper(t.client_name) like '%'||?||'%'");

                    parameterlist.Add(this.ClientName.ToUpper());
                }

                // Number holds one waybill per line. Trim also drops the '\r' of "\r\n" line ends,
                // and blank lines are skipped. When WaybillNumberRule.ReturnNo gives a non-empty
                // result, that result replaces the typed number.
                if (!string.IsNullOrWhiteSpace(this.Number))
                {
                    List<string> list = new List<string>();

                    string[] res = System.Text.RegularExpressions.Regex.Split(this.Number, "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    foreach (var item in res)
                    {
                        if (item.ToString().Trim().Equals(""))
                        {

                            continue;
                        }
                        string number = item.ToString().Trim();
                        string waybillNumber = WaybillNumberRule.ReturnNo(number);
                        if (!string.IsNullOrEmpty(waybillNumber))
                        {
                            number = waybillNumber;
                        }
                        list.Add(number);
                    }
                    List<string> inGroups = new List<string>();
                    // Oracle allows at most 1000 expressions in one IN list, so the numbers are
                    // split into groups of 1000 that are joined by OR. Example: 2500 numbers give
                    // three IN lists of 1000, 1000 and 500 placeholders. The parentheses around
                    // the OR chain keep it from escaping the other AND conditions.
                    for (int start = 0; start < list.Count; start += 1000)
                    {
                        List<string> chunk = list.Skip(start).Take(1000).ToList();
                        foreach (string n in chunk)
                        {
                            parameterlist.Add(n);
                        }
                        inGroups.Add(" t.waybill_num in (" + string.Join(",", chunk.Select(x => "?")) + ")");
                    }
                        condition += string.Format("and ({0})", string.Join(" or", inGroups));
                }
                #endregion



                if (this.StartTime != null)
                {
                    // Formats the date with the invariant culture as yyyy-MM-dd to fit the
                    // 'yyyy-MM-dd' mask. The date goes into the SQL as text, not as a parameter.
                    string start = this.StartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    string s11 = "TO_DATE(" + "'" + start + "'" + ",'yyyy-MM-dd')";
                    // trunc drops the time part, so StartTime and EndTime are inclusive day
                    // bounds: an EndTime keeps rows created at any hour of that day.
                    condition += string.Format(" AND trunc(t.CREATE_DATE)>={0}", s11);

                }
               

                if (this.EndTime != null)
                {
                   string  end = EndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    string s22 = "TO_DATE(" + "'" + end + "'" + ",'yyyy-MM-dd')";
                    condition += string.Format(" AND trunc(t.CREATE_DATE)<={0}", s22);
                }
                // Combined by AND with the DataStatus list, so when both are set a row must pass
                // both.
                if (this.OrderCheckStatus != null)
                {
                    condition += string.Format("and t.status =? ");
                    parameterlist.Add(this.OrderCheckStatus);
                }

                // PageArgument is static, so its window carries over between calls. A new query
                // sets RowsStart to PageCount (5000 by default) and RowsEnd to 0. Each "2" moves
                // RowsEnd to the old RowsStart and raises RowsStart by a fixed 5000. Example:
                // 5000/0, then 10000/5000, then 15000/10000.
                if (type == "1")
                {
                    Primary.Utils.PageArgument.RowsStart = this.PageCount;
                    Primary.Utils.PageArgument.RowsEnd = 0;
                }
                if (type == "2")
                {
                    Primary.Utils.PageArgument.RowsEnd = Primary.Utils.PageArgument.RowsStart;
                    Primary.Utils.PageArgument.RowsStart = Primary.Utils.PageArgument.RowsStart + 5000;
                }
                // The condition is formatted into BaseSql first, and then ConvertSql gets the
                // whole SQL with the current window values.
                string paginationSql = Primary.Utils.SqlUtils.ConvertSql(string.Format(BaseSql, condition), Primary.Utils.PageArgument.RowsStart, Primary.Utils.PageArgument.RowsEnd);
                if (!string.IsNullOrEmpty(paginationSql))
                {
                    // The database call runs in DoWork off the UI thread. The completed handler
                    // runs back on the calling thread, which is the UI thread when a command
                    // starts it, so it is the only place that may touch the bound table.
                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += delegate(object sender, DoWorkEventArgs e)
                    {
                        try
                        {
                            if (type == "1")
                            {
                                // Clears the bound table on the UI thread before the new rows
                                // arrive.
                                Application.Current.Dispatcher.Invoke(new Action(() => this.DataTable?.Clear()));
                            }
                            this.IsLoading = true;
                            // Delete, RemoveSelectedItem and KeepSelectedItem read an "IsSelected"
                            // column with bool.Parse, so loaded rows must carry it; no code in
                            // this class adds it.
                            DataTable queryst = Core.Proxy.DataRequest.Query(paginationSql, parameterlist.ToArray(), Primary.Utils.DataColumnUtils.IsSelectedDefaultFalse);
                            e.Result = queryst;
                        }
                        catch (Exception ex)
                        {
                            // After an error e.Result stays null, so the completed handler leaves
                            // DataTable as it was and only clears IsLoading.
                            MessageBox.Show(ex.Message);
                        }
                    };

                    bw.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
                    {
                        var d = (DataTable)e.Result;
                        if (d != null)
                        {
                            // "1" replaces the whole table. "2" copies each new row's ItemArray
                            // into the existing table, which keeps the grid's current binding.
                            // TotalCount counts the rows loaded so far, not every row that
                            // matches.
                            if (type == "1")
                            {

                                this.DataTable = d;


                            }
                            if (type == "2")
                            {
                                foreach (DataRow dt in d.Rows)
                                {
                                    this.DataTable.Rows.Add(dt.ItemArray);
                                }
                            }
                            this.TotalCount = this.DataTable.Rows.Count;
                        }
                        this.IsLoading = false;
                    };

                    bw.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// With "Add", opens an empty input dialog and, on OK, reruns a full new query. With any
        /// other value, opens the dialog for the current Row with its ID and waybill number and, on
        /// OK, refreshes only that row through UpdateRow. With no Row it only shows a message.
        /// </summary>
        public void Update(string type)
        {

            if (type == "Add")
            {
                SecurityCheckInputWindow ohi = new SecurityCheckInputWindow();
               
                bool? dialogResult = ohi.ShowDialog();

                if (dialogResult == true)
                {
                    this.Query("1");
                }
            }
            else
            {
                if (this.Row != null)
                {
                    SecurityCheckInputWindow ohi = new SecurityCheckInputWindow();

                    (ohi.DataContext as SecurityCheckInputViewModel).Id = Core.Proxy.Converter.Convert<int?>(this.Row["ID"]);
                    (ohi.DataContext as SecurityCheckInputViewModel).WayBillNumber = Core.Proxy.Converter.Convert<string>(this.Row["WAYBILL_NUM"]);
                    bool? dialogResult = ohi.ShowDialog();

                    if (dialogResult == true)
                    {
                        this.UpdateRow(Core.Proxy.Converter.Convert<int?>(this.Row["ID"]));
                    }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                }
            }
           
        }
        /// <summary>
        /// Opens the batch window without waiting (Show, not ShowDialog), so the grid is not
        /// requeried afterwards.
        /// </summary>
        public void UpdateBatchMultiple()
        {
            SecurityCheckUpdateWindow suw = new SecurityCheckUpdateWindow();


            suw.Show();
        }

        /// <summary>
        /// Deletes the checked rows on the server and then locally. Each row adds {"id": ID} to the
        /// check list, and rows whose ORDER_QUESTIONS is "是" also add {"id": ORDER_QUESTIONS_ID} to
        /// the abnormal list. Both posts are sent, and the second gets "[]" when no row has a
        /// question. Example: three checked rows with one question row send three ids and one id.
        /// Rows leave the grid only when both replies report "success".
        /// </summary>
        public void Delete()
        {
            try
            {
                if (this.DataTable == null)
                {
                    System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }

                // bool.Parse throws on a value that is not "True" or "False", such as DBNull; the
                // outer catch then shows the message.
                List<DataRow> dataRow = this.DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (dataRow.Count > 0)
                {
                    string id = "";
                    List<object> dataList = new List<object>();
                    List<object> orderAbnormalIdList = new List<object>();
                    List<DataRow> deleteRows = new List<DataRow>();
                    MessageBoxResult mbr = System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Order"), Core.Proxy.Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);

                    if (mbr == MessageBoxResult.OK)
                    {
                        foreach (DataRow dr in dataRow)
                        {
                            // A one-entry Dictionary<string, long> serializes as {"id":123}, the
                            // shape of each element both delete posts send.
                            Dictionary<string, long> list = new Dictionary<string, long>();
                            list.Add("id", Int64.Parse(dr["ID"].ToString()));

                            if (dr["ORDER_QUESTIONS"].ToString() == "是")
                            {
                                Dictionary<string, long> oaList = new Dictionary<string, long>();
                                oaList.Add("id", Int64.Parse(dr["ORDER_QUESTIONS_ID"].ToString()));
                                orderAbnormalIdList.Add(oaList);
                            }

                            dataList.Add(list);
                            deleteRows.Add(dr);

                        }


                        try
                        {
                            string jsonStr = JsonConvert.SerializeObject(dataList);
                            string jsonStr2 = JsonConvert.SerializeObject(orderAbnormalIdList);
                            var result = Core.Proxy.DataRequest.Post<int?>("/orderCheck/delete", jsonStr, timeout: 5 * 60 * 1000, alert: true);
                            var result2 = DataRequest.Post<int?>("/orderAbnormal/delete", jsonStr2, timeout: 5 * 60 * 1000, alert: true);

                            if (result.Status == "success" && result2.Status == "success")
                            {
                                Primary.Utils.Toast.Show(Core.Proxy.Language.Get("Lang.DeleteSuccess"));

                                foreach (DataRow deleteRow in deleteRows)
                                {
                                    this.DataTable.Rows.Remove(deleteRow);
                                }
                                // Rebuilding from DefaultView gives a new table instance, so the
                                // setter raises a change and the grid rebinds.
                                this.DataTable = this.DataTable.DefaultView.ToTable();

                            }
                            else
                            {
                                MessageBox.Show(Core.Proxy.Language.Get("Lang.DeleteFailed") + " " + result.Message + result2.Message);
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show(ex.Message);
                            return;
                        }
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reloads one record by ID and copies its values over the matching local rows, so an
        /// edited row stays in place without a new query. The id is an int formatted straight into
        /// the SQL, so only digits enter it. The Clone result is overwritten at once by the query
        /// result. If the record no longer returns, the local row stays unchanged.
        /// </summary>
        private void UpdateRow(int? id)
        {
            if (!id.HasValue) return;
            var paginationContitionCondition = String.Format("and t.id={0}", id);

            var paginationSql = SqlUtils.ConvertSql(String.Format(BaseSql, paginationContitionCondition), 10, 0);
    
            var result = this.DataTable.Clone();
            result = DataRequest.Query(paginationSql, DataColumnUtils.IsSelectedDefaultFalse);

            if (result.Rows.Count > 0)
            {

                var r = result?.Rows[0];

                (from i in DataTable.Select(String.Format("[ID] = {0}", id)) select i).ToList().ForEach((DataRow x) =>
                {
                    // Copying ItemArray needs the same column order as the loaded table. Both come
                    // from BaseSql with the same IsSelected option, so the order matches.
                    x.ItemArray = r.ItemArray;
                });
            }

        }

        /// <summary>
        /// Exports only the rows loaded now, including any trimmed by RemoveSelectedItem or
        /// KeepSelectedItem. Each column pairs a localized header with the upper-case column name
        /// the query returns.
        /// </summary>
        public void Export()
        {
            if (this.DataTable == null || this.DataTable.Columns.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            List<ExcelGridTextColumn> c = new List<ExcelGridTextColumn>();
            c.Add(new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM"));
            c.Add(new ExcelGridTextColumn(Language.Get("Lang.QuestionPiecesType"), "TYPE"));
            c.Add(new ExcelGridTextColumn(Language.Get("Lang.TransportNumber"), "TRANSFER_NUM"));
        
            c.Add(new ExcelGridTextColumn(Language.Get("Lang.ClientName"), "CLIENT_NAME"));
            c.Add(new ExcelGridTextColumn(Language.Get("Lang.Des"), "DES"));
            c.Add(new ExcelGridTextColumn(Language.Get("Lang.ExpressModel"), "EXPRESS_NAME"));
            // STATUS goes through ResourceUtils.Status with the "OrderCheck" group, so the file
            // shows status text rather than the stored number.
            c.Add(new ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS", new ExcelGridConverter((object value) => ResourceUtils.Status("OrderCheck", value))));
            c.Add(new ExcelGridTextColumn(Language.Get("Lang.QuestionPieces"), "ORDER_QUESTIONS")); ;
            c.Add(new ExcelGridTextColumn(Language.Get("Lang.CreateDate"), "CREATE_DATE"));
            c.Add(new ExcelGridTextColumn(Language.Get("Lang.CheckSite"), "CHECK_IN_SITE"));
            ExportWindow exportWindow = new ExportWindow();
            (exportWindow.DataContext as ExportViewModel).DataSouce = this.DataTable;
            (exportWindow.DataContext as ExportViewModel).Columns = c;
            (exportWindow.DataContext as ExportViewModel).Name = Language.Get("Lang.OrderCheck");
            exportWindow.Show();
        }

        /// <summary>
        /// On OK copies the chosen client's id and name. Query filters only on ClientName, so
        /// ClientId by itself changes nothing in a search.
        /// </summary>
        public void Client()
        {
            ClientSelectWindow clientSelectWindow = new ClientSelectWindow();
            bool? dialogResult = clientSelectWindow.ShowDialog();
            if (dialogResult == true)
            {
                this.ClientId = clientSelectWindow.ClientId;
                this.ClientName = clientSelectWindow.ClientName;
            }
        }

        /// <summary>
        /// Opens the pre-record edit window for the current Row's waybill as a modal dialog. The
        /// grid is not refreshed after it closes.
        /// </summary>
        public void PreOrder()
        {
            string waybillNumber = "";
            Dictionary<string, object> order = new Dictionary<string, object>();
            if (this.Row == null)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            waybillNumber = Core.Proxy.Converter.Convert<string>(this.Row["WAYBILL_NUM"]);
            try
            {
                string sql = "select t.id,t.client_id from t_order_pre t where t.waybill_num=?";
                // Looks up the pre-order by the waybill number of the current row. With no match,
                // forceKey gives null ID and CLIENT_ID, and the edit window opens without them. A
                // failed query returns null, and reading "ID" then throws into the catch.
                order = DataRequest.QueryDictionary(sql, new object[] { waybillNumber }, true);
                int? id = Core.Proxy.Converter.Convert<int?>(order["ID"]);
                int? clientId = Core.Proxy.Converter.Convert<int?>(order["CLIENT_ID"]);
                PreRecordEditWindow preRecordEditWindow = new PreRecordEditWindow();
                (preRecordEditWindow.DataContext as PreRecordEditViewModel).Id = id;
                (preRecordEditWindow.DataContext as PreRecordEditViewModel).ClientId = clientId;
                (preRecordEditWindow.DataContext as PreRecordEditViewModel).WaybillNumber = Core.Proxy.Converter.Convert<string>(this.Row["WAYBILL_NUM"]);
                preRecordEditWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Removes the checked rows from the local table only; nothing is deleted on the server.
        /// For an empty table, Compute's sum gives DBNull, so the totals become empty strings. If
        /// the table lacks total_amount or scale_weight, Compute throws after the rows are removed
        /// and TotalCount is set, and the catch shows the message.
        /// </summary>
        public void RemoveSelectedItem()
        {
            try
            {
                if (this.DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                List<DataRow> selectedRows = this.DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                foreach (DataRow selectedRow in selectedRows)
                {
                    this.DataTable.Rows.Remove(selectedRow);
                }
                this.TotalCount = this.DataTable.Rows.Count;
                this.TotalFee = this.DataTable.Compute("sum(total_amount)", "true").ToString();
                this.TotalWeight = this.DataTable.Compute("sum(scale_weight)", "true").ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds a new table with the same columns (Clone copies no rows) and copies the checked
        /// rows into it. With none checked, the grid becomes empty. The new instance goes through
        /// the DataTable setter, so the grid rebinds.
        /// </summary>
        public void KeepSelectedItem()
        {
            try
            {
                if (this.DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                List<DataRow> selectedRows = this.DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                // This new DataTable is replaced on the next line by the Clone.
                DataTable keptTable = new DataTable();
                keptTable = this.DataTable.Clone();
                foreach (DataRow selectedRow in selectedRows)
                {
                    keptTable.Rows.Add(selectedRow.ItemArray);
                }
                this.DataTable = keptTable;
                this.TotalCount = this.DataTable.Rows.Count;
                this.TotalFee = this.DataTable.Compute("sum(total_amount)", "true").ToString();
                this.TotalWeight = this.DataTable.Compute("sum(scale_weight)", "true").ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #region Command
        /// <summary>
        /// Bound from the view; each command calls the method of the same role set up in the
        /// constructor.
        /// </summary>
        public DelegateCommand<string> QueryCommand { get; private set; }

        public DelegateCommand<string> UpdateCommand { get; private set; }


        public DelegateCommand UpdateBatchMultipleCommand { get; private set; }

        
        public DelegateCommand DeleteCommand { get; private set; }

        public DelegateCommand ClientCommand { get; private set; }

        public DelegateCommand ExportCommand { get; private set; }

        public DelegateCommand ShowOrderPreCommand { get; private set; }

        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        public DelegateCommand KeepSelectedItemCommand { get; private set; }

        #endregion

        #region Property

        private string _questionType;
        private string _expressCode;
        private string _questionIs;
        private string _expressName;
        private string _provideId;
        private string _provideName;
        private List<ExpressModel> _dataExpressModel;
        private List<IntEntry> _dataStatus;
        /// <summary>
        /// TotalFee and TotalWeight are strings because they hold the ToString of a Compute sum.
        /// </summary>
        private int _totalCount = 0;
        private string _totalFee = "0";
        private string _totalWeight = "0";

        
        private string _inSite;
        private int? _orderCheckStatus;
        private bool _isDisplayM;
        private string _orderAuth;
        private string _orderDelete;

        public string QuestionType
        {
            get { return _questionType; }
            set
            {
                _questionType = value;
                this.RaisePropertyChanged("QuestionType");
            }
        }
        public string ExpressCode
        {
            get { return _expressCode; }
            set
            {
                _expressCode = value;
                this.RaisePropertyChanged("ExpressCode");
            }
        }
        public string QuestionIs
        {
            get { return _questionIs; }
            set
            {
                _questionIs = value;
                this.RaisePropertyChanged("QuestionIs");
            }
        }
        /// <summary>
        /// The choices of QuestionIs: "none", then the two values of order_questions.
        /// </summary>
        public List<string> QuestionIsList { get; private set; }
        public string ExpressName
        {
            get { return _expressName; }
            set
            {
                _expressName = value;
                this.RaisePropertyChanged("ExpressName");
            }
        }
        public string ProvideId
        {
            get { return _provideId; }
            set
            {
                _provideId = value;
                this.RaisePropertyChanged("ProvideId");
            }
        }
        public string ProvideName
        {
            get { return _provideName; }
            set
            {
                _provideName = value;
                this.RaisePropertyChanged("ProvideName");
            }
        }
        public List<ExpressModel> DataExpressModel
        {
            get
            {
                return this._dataExpressModel;
            }
            set
            {
                this._dataExpressModel = value;
                this.RaisePropertyChanged("DataExpressModel");
            }
        }
        /// <summary>
        /// Entries are read by Query through IsSelected and Value; a selected entry with null Value
        /// turns the status filter off.
        /// </summary>
        public List<IntEntry> DataStatus
        {
            get { return _dataStatus; }
            set
            {
                _dataStatus = value;
                this.RaisePropertyChanged("dataStatus");
            }
        }


        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                _totalCount = value;
                this.RaisePropertyChanged("TotalCount");
            }
        }

        public string TotalFee
        {
            get { return _totalFee; }
            set
            {
                _totalFee = value;
                this.RaisePropertyChanged("TotalFee");
            }
        }

        public string TotalWeight
        {
            get
            {
                return _totalWeight;
            }
            set
            {
                _totalWeight = value;
                this.RaisePropertyChanged("totalWeight");
            }
        }

        public string InSite
        {
            get
            {
                return _inSite;
            }
            set
            {
                _inSite = value;
                this.RaisePropertyChanged("InSite");
            }
        }

        /// <summary>
        /// A single extra status that Query adds as "and t.status =?" when it is not null.
        /// </summary>
        public int? OrderCheckStatus
        {
            get { return _orderCheckStatus; }
            set
            {
                _orderCheckStatus = value;
                RaisePropertyChanged("OrderCheckStatus");
            }
        }

        public bool IsDisplayM
        {
            get { return _isDisplayM; }
            set
            {
                _isDisplayM = value;
                this.RaisePropertyChanged("IsDisplayM");
            }
        }

        public string OrderAuth
        {
            get { return _orderAuth; }
            set
            {
                _orderAuth = value;
                this.RaisePropertyChanged("OrderAuth");
            }
        }

        public string OrderDelete
        {
            get { return _orderDelete; }
            set
            {
                _orderDelete = value;
                this.RaisePropertyChanged("OrderDelete");
            }
        }

        private bool _isLoading = false;
        /// <summary>
        /// Set to true inside DoWork and back to false in the completed handler, including after an
        /// error.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return this._isLoading;
            }
            set
            {
                this._isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }

        private List<Destination> _saveDes;
        public List<Destination> SaveDes
        {
            get
            {
                return this._saveDes;
            }
            set
            {
                this._saveDes = value;
                this.RaisePropertyChanged("SaveDes");
            }
        }

        private List<Destination> _desList; 
        public List<Destination> DesList
        {
            get
            {
                return this._desList;
            }
            set
            {
                this._desList = value;
                this.RaisePropertyChanged("DesList");
            }
        }


        private bool _isDropDownOpen = false;
        public bool IsDropDownOpen
        {
            get
            {
                return this._isDropDownOpen;
            }
            set
            {
                this._isDropDownOpen = value;
                this.RaisePropertyChanged("IsDropDownOpen");
            }
        }

        private DataTable _dataTable;
        /// <summary>
        /// The loaded grid rows. Query, Delete and KeepSelectedItem replace it as a whole through
        /// this setter, while the appended page rows and UpdateRow change it in place and rely on
        /// DataTable's own change events.
        /// </summary>
        public DataTable DataTable
        {
            get
            {
                return this._dataTable;
            }
            set
            {
                this._dataTable = value;
                this.RaisePropertyChanged("DataTable");
            }
        }
        private DataTable _saveData;

        /// <summary>
        /// A non-empty table switches Visible to "Visible". Setting null or an empty table never
        /// switches it back to "Collapsed".
        /// </summary>
        public DataTable SaveData
        {
            get
            {
                return this._saveData;
            }
            set
            {
                this._saveData = value;
                if (_saveData != null && _saveData.Rows.Count > 0)
                {
                    _visible = "Visible";
                    this.RaisePropertyChanged("Visible");
                }
                this.RaisePropertyChanged("SaveData");
            }
        }


        private string _visible = "Collapsed";

        public string Visible { get { return _visible; } set { _visible = value; this.RaisePropertyChanged("visible"); } }

        private DataRowView _row;
        /// <summary>
        /// The grid's current row, read by Update and PreOrder. It indexes the underlying DataRow
        /// by upper-case column names such as "ID" and "WAYBILL_NUM".
        /// </summary>
        public DataRowView Row
        {
            get
            {
                return this._row;
            }
            set
            {
                this._row = value;

                this.RaisePropertyChanged("Row");
            }
        }

        private int _selectedRows;

        public int SelectedRows
        {
            get { return _selectedRows; }
            set
            {
                _selectedRows = value;
                this.RaisePropertyChanged("SelectedRows");
            }
        }

        public int? _serviceProviderId;
        public int? ServiceProviderId
        {
            get { return _serviceProviderId; }
            set
            {
                _serviceProviderId = value;
                this.RaisePropertyChanged("ServiceProviderId");
            }
        }

        public string _expressModelCode;
        public string ExpressModelCode
        {
            get { return _expressModelCode; }
            set
            {
                _expressModelCode = value;
                this.RaisePropertyChanged("ExpressModelCode");
            }
        }

        public string _clientName;
        public string ClientName
        {
            get { return _clientName; }
            set
            {
                _clientName = value;
                this.RaisePropertyChanged("ClientName");
            }
        }

        public int? _clientId;
        public int? ClientId
        {
            get { return _clientId; }
            set
            {
                _clientId = value;
                this.RaisePropertyChanged("ClientId");
            }
        }

        private decimal? _weightStart;
        public decimal? WeightStart
        {
            get { return _weightStart; }
            set
            {
                _weightStart = value;
                this.RaisePropertyChanged("WeightStart");
            }
        }

        private decimal? _weightEnd;
        public decimal? WeightEnd
        {
            get { return _weightEnd; }
            set
            {
                _weightEnd = value;
                this.RaisePropertyChanged("WeightEnd");
            }
        }

        private string _recipient;
        public string Recipient
        {
            get { return _recipient; }
            set
            {
                _recipient = value;
                this.RaisePropertyChanged("Recipient");
            }
        }

        private string _recipientPostCode;
        public string RecipientPostCode
        {
            get { return _recipientPostCode; }
            set
            {
                _recipientPostCode = value;
                this.RaisePropertyChanged("RecipientPostCode");
            }
        }

        private string _managerment;
        public string Managerment
        {
            get { return _managerment; }
            set
            {
                _managerment = value;
                this.RaisePropertyChanged("Managerment");
            }
        }

        private string _customerService1;
        public string CustomerService1
        {
            get { return _customerService1; }
            set
            {
                _customerService1 = value;
                this.RaisePropertyChanged("CustomerService1");
            }
        }

        private int _numberType = 0;
        public int NumberType
        {
            get { return _numberType; }
            set
            {
                _numberType = value;
                this.RaisePropertyChanged("NumberType");
            }
        }

        /// <summary>
        /// Newline-separated waybill numbers that Query splits, trims and filters on.
        /// </summary>
        public string _number;
        public string Number
        {
            get { return _number; }
            set
            {
                _number = value;
                this.RaisePropertyChanged("Number");
            }
        }

        public string _dateType = "业务日期";
        /// <summary>
        /// Query does not read DateType; the date filter always uses CREATE_DATE.
        /// </summary>
        public string DateType
        {
            get { return _dateType; }
            set
            {
                _dateType = value;
                this.RaisePropertyChanged("DateType");
            }
        }
        public DateTime? _startTime;
        /// <summary>
        /// Inclusive lower day bound in Query, written into the SQL as invariant yyyy-MM-dd text.
        /// </summary>
        public DateTime? StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                this.RaisePropertyChanged("StartTime");
            }
        }

        public DateTime? _endTime;
        /// <summary>
        /// Inclusive upper day bound: after trunc, rows created at any time on that day still
        /// match.
        /// </summary>
        public DateTime? EndTime
        {
            get { return _endTime; }
            set
            {
                _endTime = value;
                this.RaisePropertyChanged("EndTime");
            }
        }

      
        
        public string _des = "";
         public string Des
         {
             get { return _des; }
             set
             {
                 _des = value;
                 this.RaisePropertyChanged("Des");
             }
         }


        public int? _status;
        public int? Status
        {
            get { return _status; }
            set
            {
                _status = value;
                this.RaisePropertyChanged("Status");
            }
        }



        private System.Windows.Visibility _isReadOnly;
        public System.Windows.Visibility IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                _isReadOnly = value;
                this.RaisePropertyChanged("IsReadOnly");
            }
        }

        private int _pageCount = 5000;
        /// <summary>
        /// Becomes PageArgument.RowsStart on a new query. The next-block step in Query adds a fixed
        /// 5000 instead of reading this value.
        /// </summary>
        public int PageCount
        {
            get { return _pageCount; }
            set
            {
                _pageCount = value;
                this.RaisePropertyChanged("PageCount");
            }
        }

        #endregion

    }
}
