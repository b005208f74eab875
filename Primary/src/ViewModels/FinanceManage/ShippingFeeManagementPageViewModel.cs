/*
 * Lists outbound orders that still owe a shipping-fee bill, and lets the user filter them, page
 * through them, mark them as checked, trim the selection and turn it into a delivery bill for one
 * client. Query turns the filter properties into SQL text plus a positional parameter list,
 * formats them into BaseSql and pages the result with SqlUtils.ConvertSql. It then runs on a
 * BackgroundWorker and hands the table to DataList, whose setter recomputes the totals. Keep,
 * remove, save, mark and bill all read the IsSelected column of DataList. SaveSelected stores a
 * snapshot in SaveData, and Return puts it back. Mark and GenerateBill post to the server row by
 * row or in one batch, and then update the local rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Ext;
using Primary.Models;
using Primary.Models.Settings;
using ColumnSettingModel = BRIVABEX.Models.Settings.ColumnSettingModel;
using Column = BRIVABEX.Models.Column;
using Primary.Utils;
using Primary.Views.WIN;
using BRIVABEX.Models.Settings;

namespace Primary.ViewModels.FinanceManage
{
    /// <summary>
    /// Serves the page through Prism commands and notifying properties. The handlers share
    /// DataList, SaveData, the parameter fields and PageArgument, so they expect to run on the UI
    /// thread, except for the query body inside the worker.
    /// </summary>
    internal class ShippingFeeManagementPageViewModel : NotificationObject
    {
        /// <summary>
        /// Wires each command to its handler and fills in the SQL templates. BaseSql must be set
        /// before Query or UpdateRow runs, because both format it.
        /// </summary>
        public ShippingFeeManagementPageViewModel()
        {
            // The DataGrid arrives as the command parameter so Export can read the grid's column
            // id and find the saved layout.
            ExportCommand = new DelegateCommand<DataGrid>(Export);
            DateCommand = new DelegateCommand(DateClick);
            LoadedCommand = new DelegateCommand(Loaded);
            UnLoadedCommand = new DelegateCommand(UnLoaded);
            RefreshCommand = new DelegateCommand(Refresh);
            QueryCommand = new DelegateCommand<string>(Query);
            RowDoubleClickCommand = new DelegateCommand(RowDoubleClick);
            ClientCommand = new DelegateCommand(Client);
            // SearchAction is exposed as a plain delegate and points at Search, which has an empty
            // body.
            SearchAction = Search;
            MenuCommand = new DelegateCommand<string>(Menu);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            SaveSelectedCommand = new DelegateCommand(SaveSelected);
            ReturnCommand = new DelegateCommand(Return);
            MarkCommand = new DelegateCommand<string>(Mark);
            // The permission check runs once, when the view model is built, so a change in
            // permissions shows only on a new instance.
            MenuInit();
            // {0} takes the filter text built by Query or UpdateRow and {1} the order clause. Only
            // orders not in status 1 or 4, with STATUS_PAYMENT 0 and no type-1 client bill item
            // for their waybill are listed, so an order drops out of this query once it is billed.
            // status_bill is derived from billing_check: null gives 0, 10 gives 1, 5 gives 3,
            // anything else gives 2. SKU is one text per order of "SKU=QTY," pairs sorted by SKU,
            // e.g. "A1=2,B7=1,".
            BaseSql = @"
                       select 
t.id order_id,
t.waybill_num,
       t.client_id,
       t.depot_code,
       --t.sku,
       --t.quantity,
       t.amount,
       t.ship_fee,
       t.insurance,
       t.other_fee,
       t.refer_no,
       t.memo,
       t.oper_memo,
       t.create_user,
       t.create_date,
       t.out_date,
       t.sign_date,
       t.modify_user,
       t.modify_date,
       t.status,
       t.status_ship,
       t.status_fail,
       t.receiver_name,
       t.receiver_addr,
       t.receiver_city,
       t.receiver_postcode,
       t.receiver_province,
       t.receiver_country,
       t.receiver_phone,
       t.receiver_sms,
       t.receiver_idnumber,
       t.receiver_taxnumber,
       t.insuraned,
       t.model_code,
       t.source,
       --t.order_id,
       t.TRANSFER_NUM,
       --d.name depot,
       t.depot_code depot,
       t.billing_check,
       t.status_bill,
       e.name model,
       c.name cname,
       c.settlement_mode,
       c.settler_name,
       nvl((select sum(s.quantity)
             from t_sendout_item s
            where s.sendout_order_id = t.id),
           0) QUANTITY,
       nvl((select sum(s.weight * s.quantity)
             from t_sendout_item s
            where s.sendout_order_id = t.id),
           0) all_weight,
       (SELECT xmlagg(xmlparse(content SKU || '=' || QUANTITY || ',' wellformed) order by SKU).getclobval() SKUQ
          FROM t_sendout_item
         where sendout_order_id = t.id) SKU
  from (select t.id,
               t.waybill_num,
               t.client_id,
               t.amount,
               t.ship_fee,
               t.insurance,
               t.other_fee,
               t.refer_no,
               t.memo,
               t.oper_memo,
               t.create_user,
               t.create_date,
               t.out_date,
               t.sign_date,
               t.modify_user,
               t.modify_date,
               t.status,
               t.status_ship,
               t.status_fail,
               t.receiver_name,
               t.receiver_addr,
               t.receiver_city,
               t.receiver_postcode,
               t.receiver_province,
               t.receiver_country,
               t.receiver_phone,
               t.receiver_sms,
               t.receiver_idnumber,
               t.receiver_taxnumber,
               t.insuraned,
               t.model_code,
               t.source,
               t.TRANSFER_NUM,
               t.depot_code,
               t.STATUS_PAYMENT,
               decode(t.billing_check, null, 0, t.billing_check) billing_check,
               decode(t.billing_check, null, 0, 10, 1, 5, 3, 2) status_bill
          from T_SENDOUT_ORDER t) t,
       t_express_model e,
       t_client c
 where t.status not in (1, 4)
   and t.model_code = e.code
   and t.client_id = c.id
   and not exists (SELECT null
          FROM t_client_bill_item i
         where i.type = 1
           and i.waybill_num = t.waybill_num)
   and t.STATUS_PAYMENT = 0  {0} {1}";
            // Passed as the {1} argument of BaseSql by both Query and UpdateRow, so rows come
            // newest first.
            BaseSqlOrder = @"  order by t.CREATE_DATE desc";
        }

        /// <summary>
        /// Bound with the grid as its parameter; the setter is private, so only the constructor
        /// assigns it.
        /// </summary>
        public DelegateCommand<DataGrid> ExportCommand { get; private set; }

        /// <summary>
        /// Builds the export column list from the saved column layout, or from a fixed default
        /// list, and hands it, together with the current DataList, to an export window.
        /// </summary>
        private void Export(DataGrid grid)
        {
            // A table that has columns but no rows passes this check and is handed to the export
            // window as it is.
            if (DataList == null || DataList.Columns.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }

            // The grid's column id selects the user's saved column layout. When there is none, the
            // full default column list below is exported.
            var tag = (string)grid.GetValue(ColumnManager.IdProperty);
            // Reads the stored column settings for all grids. A null result is handled below, so a
            // user without saved settings falls through to the defaults.
            var columnSettingModel = SerializeUtils.Deserialize<ColumnSettingModel>();
            var columns = new List<Column>();
            // A grid without a column id, or an id with no saved entry, leaves columns empty and
            // leads to the default list.
            if (columnSettingModel != null && tag != null)
            {
                if (columnSettingModel.Setting.ContainsKey(tag))
                {
                    columns = columnSettingModel.Setting[tag];
                }
            }

            var exportColumns = new List<Export.ExcelGridTextColumn>();
            // The exported columns follow the order and headers of the saved layout. Headers are
            // matched against the localized label text, so the comparison depends on the current
            // language.
            foreach (var column in columns)
            {
                // The state and settlement mode columns hold codes, so they are exported through
                // the OutboundStatus and BillingMode enum resources instead of as raw values.
                if (column.Header.Equals(Language.Get("Lang.State")))
                {
                    exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS", value =>
                    {
                        return ResourceUtils.Enum("OutboundStatus", value);
                    }));
                }
                else if(column.Header.Equals(Language.Get("Lang.SettlementMode")))
                {
                    exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.SettlementMode"), "SETTLEMENT_MODE", value =>
                    {
                        return ResourceUtils.Enum("BillingMode", value);
                    }));
                }
                else
                {
                    // Every other saved column is exported with its header and binding path as
                    // stored, with no conversion of the values.
                    exportColumns.Add(new Export.ExcelGridTextColumn(column.Header, column.Path));
                }
            }
            // A saved layout with no columns in it also ends up here, exactly like a missing
            // layout.
            if (exportColumns.Count.Equals(0))
            {
                // The paths are upper-case column names of the query result, such as WAYBILL_NUM
                // and CNAME. A renamed SQL alias has to be changed here too.
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Client"), "CNAME"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.SKU"), "SKU"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Quantity"), "QUANTITY"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Money"), "AMOUNT"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.SHIP_FEE"), "SHIP_FEE"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Insurance"), "INSURANCE"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.OTHER_FEE"), "OTHER_FEE"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.ReferenceNo"), "REFER_NO"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Memo"), "MEMO"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.OPER_MEMO"), "OPER_MEMO"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.CREATE_USER"), "CREATE_USER"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.OUT_DATE"), "OUT_DATE"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.CreationTime"), "CREATE_DATE"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.SIGN_DATE"), "SIGN_DATE"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.MODIFY_USER"), "MODIFY_USER"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.MODIFY_DATE"), "MODIFY_DATE"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS", value =>
                {
                    return ResourceUtils.Enum("OutboundStatus", value);
                }));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.RECEIVER_NAME"), "RECEIVER_NAME"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.RECEIVER_ADDR"), "RECEIVER_ADDR"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.RECEIVER_CITY"), "RECEIVER_CITY"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.RECEIVER_POSTCODE"), "RECEIVER_POSTCODE"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.RECEIVER_PROVINCE"), "RECEIVER_PROVINCE"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.RECEIVER_PHONE"), "RECEIVER_PHONE"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.RECEIVER_IDNUMBER"), "RECEIVER_IDNUMBER"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.RECEIVER_TAXNUMBER"), "RECEIVER_TAXNUMBER"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.ISINSURANED"), "INSURANED"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Model_CODE"), "MODEL_CODE"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.SOURCE"), "SOURCE"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.DISPATCH_NUMBER"), "TRANSFER_NUM"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Depot"), "DEPOT"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Model"), "MODEL"));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.SettlementMode"), "SETTLEMENT_MODE", value =>
                {
                    return ResourceUtils.Enum("BillingMode", value);
                }));
                exportColumns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Settler"), "SETTLER_NAME"));
            }





            // The window is opened with Show, not ShowDialog, so Export returns as soon as the
            // window has been set up.
            var ew = new Controls.ExportWindow();
            (ew.DataContext as Controls.ViewModels.ExportViewModel).DataSouce = DataList;
            (ew.DataContext as Controls.ViewModels.ExportViewModel).Columns = exportColumns;
            (ew.DataContext as Controls.ViewModels.ExportViewModel).Name = Language.Get("Lang.ShippingFeeManagement");
            ew.Show();
        }

        /// <summary>
        /// 选择要保留的数据行
        /// </summary>
        private void KeepSelectedItem()
        {
            // Any failure, including a bool.Parse error on an IsSelected value, is caught and
            // shown as a message box.
            try
            {
                // A null table stops here, before AsEnumerable is called on it.
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // Clone copies only the schema. The selected rows are copied by value into the new
                // table, and assigning it to DataList reruns the totals.
                var checkedRows = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                // This empty table is replaced at once by the schema clone on the next line.
                var dataList = new DataTable();
                dataList = DataList.Clone();
                foreach (var item in checkedRows)
                {
                    dataList.Rows.Add(item.ItemArray);
                }

                // An empty selection leaves an empty table with the same columns, which the setter
                // totals to a row count of zero.
                DataList = dataList;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// 选择要删除的数据行
        /// </summary>
        private void RemoveSelectedItem()
        {
            // Removes the selected rows from DataList in place, so the table object and its
            // binding stay the same.
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }

                // The matches are materialised with ToList first, because removing rows while
                // enumerating the table itself would fail.
                var checkedRows = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                foreach (var item in checkedRows)
                {
                    // Rows.Remove detaches each row from the table. The list still holds the
                    // references, but they are no longer part of DataList.
                    DataList.Rows.Remove(item);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// 保留选中的数据行
        /// </summary>
        public void SaveSelected()
        {
            // Public so it can be called directly as well as through SaveSelectedCommand.
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // Keeps a copy of the selected rows in SaveData for Return, and leaves DataList
                // unchanged.
                var checkedRows = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                var dataList = new DataTable();
                dataList = DataList.Clone();
                foreach (var item in checkedRows)
                {
                    dataList.Rows.Add(item.ItemArray);
                }

                // A selection of zero rows stores an empty table. Because the setter only sets
                // Visible for a non-empty table, the return control is not shown for it.
                SaveData = dataList;

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }


        }
        /// <summary>
        /// 还原数据
        /// </summary>
        public void Return()
        {
            // If SaveSelected has never stored anything, SaveData is null. The DataList setter
            // then throws when it calls Compute, the catch shows the message, and Visible stays as
            // it was.
            try
            {
                // Restores the snapshot taken by SaveSelected. It is the same table object, not a
                // copy.
                DataList = SaveData;
                // Hides the return control until SaveSelected stores another non-empty snapshot.
                Visible = "Collapsed";
            }
            catch (Exception e)
            {

                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// 核对确认按钮
        /// </summary>
        public void Mark(string Parameters)
        {
            // "MarkAsChecked" sends billingCheck 10, which the query shows as status_bill 1. Any
            // other parameter sends 1.
            var markType = new int?(Parameters == "MarkAsChecked" ? 10 : 1);
            // Collects one entry per failed row. Entries are joined with no separator.
            var errorMessage = "";
            if (DataList == null)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                return;
            }
            // The selection is read before any post is made. Rows changed by UpdateRow during the
            // loop are the same DataRow objects, so the loop keeps going over them.
            var dataList = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
            if (dataList.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.SelectedItemRequired"));
                return;
            }
            // Each selected order is posted on its own. A failure is collected with its waybill
            // number and the loop goes on, so one bad row does not stop the rest. Only rows that
            // succeeded are refreshed.
            foreach (var item in dataList)
            {
                // Serialized by Json.NET as an object with id and billingCheck members. id is the
                // raw ORDER_ID cell value.
                var postData = new
                {
                    id = item["ORDER_ID"],
                    billingCheck = markType
                };
                try
                {

                    var json = JsonConvert.SerializeObject(postData);
                    // Posts one order at a time and waits for the reply. With many rows selected
                    // this runs in series on the calling thread.
                    var Result = DataRequest.Post<int?>("/wlms/sendout/edit", json, 300000, true);
                    if (Result.Status == "success")
                    {
                        // Reloads this one order through BaseSql so the grid shows its new
                        // billing_check and status_bill.
                        UpdateRow(new int?(int.Parse(postData.id.ToString())));
                    }
                    else
                    {
                        // Each failure text is the localized save-failed label, then the waybill
                        // number, then the server message, all run together.
                        errorMessage += Language.Get("Lang.SaveFailed") + item["WAYBILL_NUM"].ToString() + Result.Message;
                    }
                }
                catch (Exception e)
                {
                    errorMessage += Language.Get("Lang.SaveFailed") + item["WAYBILL_NUM"].ToString() + e.Message;
                }
            }
            // Failures are shown together in one text window. The success toast appears only when
            // every row succeeded.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                // ShowDialog blocks until the user closes the window with the collected failures.
                new Controls.TextWindow { Text = errorMessage }.ShowDialog();
            }
            else
            {
                Toast.Show(Language.Get("Lang.SaveSuccess"));
            }
        }

        /// <summary>
        /// 根据指定ID刷新DataTable的行数据
        /// </summary>
        private void UpdateRow(int? id)
        {
            if (!id.HasValue)
            {
                return;
            }
            // For an id of 42 the filter text is "and t.id=42". The id is a checked int, so only
            // digits and a sign can enter the SQL.
            var businessFilter = string.Format("and t.id={0}", id);
            // The page arguments 10 and 0 are passed to ConvertSql as they stand; one order id
            // yields at most one row here.
            var sql = SqlUtils.ConvertSql(string.Format(BaseSql, businessFilter, BaseSqlOrder), 10, 0);
            var dt = DataList.Clone();
            // The clone on the previous line is discarded; dt is the fresh query result, fetched
            // on the calling thread.
            dt = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultTrue, true);
            // If the order no longer matches BaseSql, the result has no rows and Rows[0] throws.
            // Inside Mark that exception is caught and the row is reported as failed.
            var row = dt?.Rows[0];
            // Copies the values by ItemArray, so the refreshed row must have the same columns in
            // the same order as DataList. Both come from BaseSql, which makes that hold.
            DataList.Select(string.Format("[ORDER_ID] = {0}", id)).ToList().ForEach(r => r.ItemArray = row.ItemArray);
        }

        /// <summary>
        /// Bound to LoadedCommand with an empty body, so nothing is queried when the page opens.
        /// Rows first appear through QueryCommand or RefreshCommand.
        /// </summary>
        private void Loaded()
        {
        }

        /// <summary>
        /// 按钮设置
        /// </summary>
        private void MenuInit()
        {
            // The generate-bill button is set visible only for users with the BillSendoutAdd
            // permission.
            if (Core.Proxy.UserPermition.HasPermition("BillSendoutAdd"))
            {
                Permition.GenerateBillVisible = Visibility.Visible;
            }
        }

        /// <summary>
        /// Switches which date column StartTime and EndTime filter on. Any other text is left as it
        /// is.
        /// </summary>
        private void DateClick()
        {
            if (DateText == Language.Get("Lang.CreationDate"))
            {
                DateText = Language.Get("Lang.OUT_DATE");
            }
            else if (DateText == Language.Get("Lang.OUT_DATE"))
            {
                DateText = Language.Get("Lang.CreationDate");
            }
        }

        /// <summary>
        /// 选择客户
        /// </summary>
        public void Client()
        {
            var clientSelect = new ClientSelectWindow();
            if (clientSelect.ShowDialog() == true)
            {
                ClientName = clientSelect.ClientName;
            }
        }

        /// <summary>
        /// 查询方法
        /// </summary>
        private void Query(string type)
        {
            try
            {
                // Placeholders are positional, so each value must be added to parameters in the
                // same order its "?" is appended to parameter. Both are rebuilt on every query.
                parameter = "";
                parameters = new List<object>();
                // Matches the client name as a substring. For example, "ac" matches any client
                // whose name contains "ac", and the value is bound rather than pasted into the
                // SQL.
                if (!string.IsNullOrEmpty(ClientName))
                {
                    parameter += " and c.name like '%'||?||'%'";
                    parameters.Add(ClientName);
                }

                // Compares against the derived status_bill column, whose values are 0 to 3.
                if (StatusBill != null)
                {
                    parameter += " and t.status_bill = ?";
                    parameters.Add(StatusBill);
                }
                // Here the value is added before the text. Because both happen before any later
                // filter, the placeholder order still matches.
                if (!string.IsNullOrEmpty(Settler))
                {
                    parameters.Add(Settler);
                    parameter += string.Format(" and c.settler_name like '%'||?||'%'");
                }
                // An exact match on the client's settlement mode code, not a substring match.
                if (!string.IsNullOrEmpty(SettlementMode))
                {
                    parameters.Add(SettlementMode);
                    parameter += string.Format(" and c.settlement_mode=?");
                }
                var listwaybill = new List<string>();
                if (!string.IsNullOrWhiteSpace(WaybillNum))
                {
                    // Each non-blank line of the text box is one waybill. Blank or whitespace-only
                    // lines are dropped.
                    foreach (var s in Regex.Split(WaybillNum, "\r\n|\r", RegexOptions.IgnoreCase))
                    {
                        if (!s.ToString().Trim().Equals(""))
                        {
                            var value = s.ToString().Trim();
                            listwaybill.Add(value);
                        }
                    }
                }

                // With both dates set this is an inclusive range on the creation day. With only
                // one set it matches that single day.
                if (BeginDate != null && EndDate != null)
                {
                    // The dates are compared as yyyy-MM-dd text. That format has a fixed width, so
                    // comparing the text orders the days the same way as the dates.
                    var begindate = string.Format("{0}", BeginDate == null ? null : BeginDate?.ToString("yyyy-MM-dd"));
                    parameters.Add(begindate);
                    parameter += " and to_char(t.create_date,'yyyy-MM-dd')>= ?";

                    var enddate = string.Format("{0}", EndDate == null ? null : EndDate?.ToString("yyyy-MM-dd"));
                    parameters.Add(enddate);
                    parameter += " and to_char(t.create_date,'yyyy-MM-dd') <= ?";
                }
                else
                {
                    if (BeginDate != null || EndDate != null)
                    {
                        // Whichever single date is set is used as an exact creation-day match.
                        var datet = string.Format("{0}", BeginDate != null ? BeginDate?.ToString("yyyy-MM-dd") : EndDate?.ToString("yyyy-MM-dd"));
                        parameters.Add(datet);
                        parameter += " and to_char(t.create_date,'yyyy-MM-dd') = ? ";
                    }
                }
                // The text is not all whitespace, so at least one waybill was kept, and
                // BuildInClause returns at least one non-empty group.
                if (!string.IsNullOrWhiteSpace(WaybillNum))
                {
                    // BuildInClause appends the waybill values to parameters at this point, after
                    // the date values, which matches where its placeholders appear in the text.
                    parameter += string.Format("and ({0})", BuildInClause(listwaybill, "t .waybill_num", parameters));
                }
                var listSku = new List<string>();
                // The SKU box works like the waybill box: one SKU per line, with blank lines
                // dropped.
                if (!string.IsNullOrWhiteSpace(SKU))
                {
                    foreach (var s in Regex.Split(SKU, "\r\n|\r", RegexOptions.IgnoreCase))
                    {
                        if (!s.ToString().Trim().Equals(""))
                        {
                            var value = s.ToString().Trim();
                            listSku.Add(value);
                        }
                    }
                }
                if (!string.IsNullOrWhiteSpace(SKU))
                {
                    // Keeps an order when at least one of its items has a listed SKU. The whole
                    // order comes back, with every one of its SKUs in the SKU column.
                    parameter += string.Format(" and exists (select null from t_sendout_item s where s.sendout_order_id = t.id and ({0}))", BuildInClause(listSku, "s.SKU", parameters));
                }
                if (!string.IsNullOrEmpty(DepotCode))
                {
                    // An exact match on the depot code, bound as a parameter.
                    parameter += " and   t.depot_code  = ?";
                    parameters.Add(DepotCode);
                }

                if (!string.IsNullOrEmpty(ModelCode))
                {
                    // An exact match on the express model code, bound as a parameter.
                    parameter += " and   t.model_code  = ?";
                    parameters.Add(ModelCode);
                }
                // StartTime and EndTime are formatted with the invariant culture as yyyy-MM-dd.
                // The result goes into the SQL as a TO_DATE literal, not as a bound parameter.
                // DateText decides whether create_date or out_date is filtered.
                if (StartTime != null)
                {
                    var STanewt = StartTime.ToString();
                    var STanewt1 = StartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    if (DateText == Language.Get("Lang.CreationDate"))
                    {
                        var sTtime1 = string.Format("{0}{1}{2}", "TO_DATE('", STanewt1, "','yyyy-MM-dd')");
                        // trunc removes the time of day, so an order is included for any time on
                        // the start day.
                        parameter += string.Format(" AND trunc(t.create_date)>={0}", sTtime1);
                    }
                    else
                    {
                        var sTtime1 = string.Format("{0}{1}{2}", "TO_DATE('", STanewt1, "','yyyy-MM-dd')");
                        parameter += string.Format(" AND trunc(t.out_date)>={0}", sTtime1);
                    }

                }

                if (EndTime != null)
                {
                    var ENewt = EndTime.ToString();
                    var ENewt1 = EndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    if (DateText == Language.Get("Lang.CreationDate"))
                    {
                        var eNtime1 = string.Format("{0}{1}{2}", "TO_DATE('", ENewt1, "','yyyy-MM-dd')");
                        // Because of trunc, the whole end day is included, up to its last second.
                        parameter += string.Format(" AND trunc(t.create_date)<={0}", eNtime1);
                    }
                    else
                    {
                        var eNtime1 = string.Format("{0}{1}{2}", "TO_DATE('", ENewt1, "','yyyy-MM-dd')");
                        parameter += string.Format(" AND trunc(t.out_date)<={0}", eNtime1);
                    }
                }

                // Type "1" is a fresh query that starts the row window from PageCount. Type "2"
                // loads the next 5000 rows and appends them. For example, a window start of 5000
                // becomes end 5000 and start 10000.
                if (type == 1.ToString())
                {
                    // The starting row comes from PageCount, and RowsEnd 0 is passed to ConvertSql
                    // for a fresh query.
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }
                if (type == 2.ToString())
                {
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart += 5000;
                }

                // The filter goes in as {0} and the order clause as {1}, and the result is wrapped
                // for paging by ConvertSql.
                QuerySql = string.Format(SqlUtils.ConvertSql(string.Format(BaseSql, parameter, BaseSqlOrder),
                    PageArgument.RowsStart, PageArgument.RowsEnd));

                if (!string.IsNullOrEmpty(QuerySql))
                {
                    // DoWork runs on a worker thread. RunWorkerCompleted comes back on the UI
                    // thread that started the worker, which is why DataList is assigned there.
                    var bk = new BackgroundWorker();
                    bk.DoWork += (sender, e) =>
                    {
                        try
                        {
                            // Only a fresh query empties the current rows. An appended page keeps
                            // them and adds the new rows in RunWorkerCompleted.
                            if (type == 1.ToString())
                            {
                                // DataList is bound to the grid, so it is cleared through the
                                // dispatcher on the UI thread rather than from the worker.
                                Application.Current.Dispatcher.Invoke(new Action(() => DataList?.Clear()));
                            }
                            // Set from the worker thread; RunWorkerCompleted sets it back to false
                            // whether or not the query succeeded.
                            IsLoading = true;
                            // The parameter list is turned into an array here, in the order its
                            // placeholders were appended.
                            var dt = DataRequest.Query(QuerySql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dt;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };
                    bk.RunWorkerCompleted += (sender, e) =>
                    {
                        // e.Result stays null when the query threw, so the old DataList is kept
                        // and only the no-data toast can appear.
                        var dt = e.Result as DataTable;
                        if (dt != null)
                        {
                            // When no table has been loaded yet, an append request is treated like
                            // a fresh load.
                            if (type == "1" || DataList == null)
                            {
                                DataList = dt;
                            }
                            else if (type == "2")
                            {
                                foreach (DataRow row in dt.Rows)
                                {
                                    // Rows are copied by value. The appended block must have the
                                    // same column layout, and it does, because it comes from the
                                    // same BaseSql.
                                    DataList.Rows.Add(row.ItemArray);
                                }
                                // Reassigning runs the setter, which recomputes the totals.
                                DataList = DataList;
                            }
                            // TotalCount is the number of rows loaded so far, which can be less
                            // than the number matching the filter.
                            TotalCount = DataList.Rows.Count;
                        }
                        if (DataList == null || DataList.Rows.Count.Equals(0))
                        {
                            Toast.Show(Language.Get("Lang.Validate.NoData"));
                        }
                        IsLoading = false;

                    };
                    bk.RunWorkerAsync();
                }
            }
            catch (Exception e)
            {

                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// 按钮权限，按钮功能
        /// </summary>
        private void Menu(string aOperType)
        {
            if (aOperType.Equals("GenerateBill"))
            {
                try
                {
                    // bool.Parse throws unless IsSelected reads "True" or "False". The exception
                    // is caught below and its message is shown.
                    var currents = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();

                    // An empty selection shows the select-data prompt instead of the confirmation.
                    if (currents.Count() > 0)
                    {
                        var dialogResult = MessageBox.Show(Language.Get("Lang.ConfirmCreateBillsSelected", "Lang.ShipingFee"), Language.Get("Lang.Title.Hint"),
                           MessageBoxButton.OKCancel, MessageBoxImage.Question);
                        if (dialogResult == MessageBoxResult.OK)
                        {
                            string wayBillNums = "";
                            // Holds the first selected row's client; each later row is compared
                            // against it.
                            long? clientId = null;
                            // The waybill numbers are sent as one comma-separated text with a
                            // trailing comma, e.g. "W1,W2,". A bill belongs to one client, so a
                            // selection of several clients is refused.
                            foreach (var item in currents)
                            {
                                wayBillNums += item["WAYBILL_NUM"].ToString() + ",";
                                // CLIENT_ID is parsed from its text form. A value that is not a
                                // number throws, and the outer catch shows the message.
                                var itemClientId = long.Parse(item["CLIENT_ID"].ToString());
                                if (clientId.HasValue && clientId.Value != itemClientId)
                                {
                                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheOneUser"));
                                    // Stops before anything is posted, so a mixed selection
                                    // creates no bill at all.
                                    return;
                                }
                                clientId = itemClientId;
                            }

                            // Serialized by Json.NET as wayBillNums and clientId. clientId cannot
                            // be null here, because at least one row was read.
                            var postData = new
                            {
                                wayBillNums = wayBillNums,
                                clientId = clientId
                            };
                            try
                            {
                                string json = JsonConvert.SerializeObject(postData);
                                // One request creates the bill for every selected waybill.
                                var result = DataRequest.Post<int?>("/pay/deliveryBill", json, 300000, true);
                                // Rows are removed locally only after the bill is created. A new
                                // query would also leave them out, because they now have a bill
                                // item.
                                if (result.Status == "success")
                                {
                                    foreach (var item in currents)
                                    {
                                        // These rows are removed in place with Rows.Remove, so the
                                        // DataList setter does not run for them.
                                        DataList.Rows.Remove(item);
                                    }
                                    MessageBox.Show(Language.Get("Lang.CreateBillSuccess"));
                                }
                                else
                                {
                                    MessageBox.Show(Language.Get("Lang.CreateBillFailed") + ":" + EH.Parse(result.Message));
                                }
                            }
                            catch (Exception e)
                            {
                                MessageBox.Show(e.Message);
                                // Returning here leaves the selection and DataList as they were,
                                // so the user can try again.
                                return;
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
         
        }

        /// <summary>
        /// Builds "column in (?,?,...)" groups of at most 1000 placeholders, joined with " or ",
        /// because Oracle refuses an IN list longer than 1000. For 2500 values that gives three
        /// groups of 1000, 1000 and 500. The values are appended to args in placeholder order, so
        /// this must be called exactly where its text is appended to the filter.
        /// </summary>
        private static string BuildInClause(List<string> values, string column, List<object> args)
        {
            var groups = new List<string>();
            // An empty list skips the loop and returns an empty string, so callers must pass at
            // least one value.
            for (var i = 0; i < values.Count; i += 1000)
            {
                var chunk = values.Skip(i).Take(1000).ToList();
                // Only "?" placeholders go into the SQL text, never the values themselves.
                groups.Add(column + " in (" + string.Join(",", chunk.Select(v => "?")) + ")");
                args.AddRange(chunk);
            }
            return string.Join(" or ", groups);
        }

        private void UnLoaded()
        {
        }

        /// <summary>
        /// Reruns the query as a fresh load with the filter properties as they are now, and the row
        /// window starts again from PageCount.
        /// </summary>
        private void Refresh()
        {
            Query("1");
        }

        /// <summary>
        /// SearchAction points here; the body is empty, so calling it does nothing.
        /// </summary>
        public void Search(string str)
        {
        }

        private void RowDoubleClick()
        {
        }

        public Action<string> SearchAction { get; set; }

        public DelegateCommand<string> MenuCommand { get; set; }

        public DelegateCommand DateCommand { get; set; }
        
        /// <summary>
        /// Set after each completed query to the number of rows in DataList.
        /// </summary>
        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                _totalCount = value;
                RaisePropertyChanged(() => TotalCount);
            }
        }

        /// <summary>
        /// Read by Query as the first row window start for a fresh load.
        /// </summary>
        public int PageCount
        {
            get { return _pageCount; }
            set
            {
                _pageCount = value;
                RaisePropertyChanged(() => PageCount);
            }
        }

        /// <summary>
        /// Set by the DataList setter from the sum of the amount column. It is null when Converter
        /// gives nothing for an empty sum.
        /// </summary>
        public double? TotalMoney
        {
            get { return _totalMoney; }
            set
            {
                _totalMoney = value;
                RaisePropertyChanged(() => TotalMoney);
            }
        }

        public string SelectionFormat
        {
            get { return _selectionFormat; }
            set
            {
                _selectionFormat = value;
                RaisePropertyChanged(() => SelectionFormat);
            }
        }

        public double? TatalWeight
        {
            get { return _tatalWeight; }
            set
            {
                _tatalWeight = value;
                RaisePropertyChanged(() => TatalWeight);
            }
        }

        /// <summary>
        /// A double holding the row count that the DataList setter copies in.
        /// </summary>
        public double TotalOrder
        {
            get { return _totalOrder; }
            set
            {
                _totalOrder = value;
                RaisePropertyChanged(() => TotalOrder);
            }
        }

        /// <summary>
        /// Holds the text "Visible" or "Collapsed" for the return control, not a Visibility value.
        /// </summary>
        public string Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                this.RaisePropertyChanged("Visible");
            }
        }

        public DataTable SaveData
        {
            get { return _saveData; }
            // A non-empty snapshot makes the Return control visible. Return sets it back to
            // "Collapsed".
            set
            {
                _saveData = value;
                if (_saveData != null && _saveData.Rows.Count > 0)
                {
                    _visible = "Visible";
                    this.RaisePropertyChanged("Visible");
                }
                RaisePropertyChanged(() => SaveData);
            }
        }
        public DataTable DataList
        {
            get { return _dataList; }
            // Every assignment recomputes TotalMoney as the sum of amount and TotalOrder as the
            // row count, so value must not be null. Editing the rows in place does not run this.
            set
            {
                _dataList = value;
                TotalMoney = Converter.Convert<double?>(value.Compute("sum(amount)", "true"));
                TotalOrder = value.Rows.Count;
                RaisePropertyChanged(() => DataList);
            }
        }

        /// <summary>
        /// A view-bound property; nothing in this class reads or writes it apart from its own
        /// getter and setter.
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged(() => Row);
            }
        }

        public int? SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                _selectedIndex = value;
                RaisePropertyChanged(() => SelectedIndex);
            }
        }

        /// <summary>
        /// 查询中
        /// </summary>
        public bool? IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }
        /// <summary>
        /// 权限
        /// </summary>
        public MenuPermition Permition
        {
            get { return _permition; }
            set
            {
                _permition = value;
                RaisePropertyChanged(() => Permition);
            }
        }

        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime? BeginDate
        {
            get { return _beginDate; }
            set
            {
                _beginDate = value;
                RaisePropertyChanged(() => BeginDate);
            }
        }

        public DateTime? EndDate
        {
            get { return _endDate; }
            set
            {
                _endDate = value;
                RaisePropertyChanged(() => EndDate);
            }
        }

        /// <summary>
        /// Holds one of the two localized labels and decides whether StartTime and EndTime filter
        /// create_date or out_date.
        /// </summary>
        public string DateText
        {
            get { return _dateText; }
            set
            {
                _dateText = value;
                RaisePropertyChanged(() => DateText);
            }
        }

        /// <summary>
        /// Filled from the client dialog, then matched as a substring of the client name.
        /// </summary>
        public string ClientName
        {
            get { return _clientName; }
            set
            {
                _clientName = value;
                RaisePropertyChanged(() => ClientName);
            }
        }
        /// <summary>
        /// Multi-line text with one SKU per line; an order matches when any of its items has a
        /// listed SKU.
        /// </summary>
        public string SKU
        {
            get { return _sku; }
            set
            {
                _sku = value;
                RaisePropertyChanged(() => SKU);
            }
        }
        public string DepotCode
        {
            get { return _deptCode; }
            set
            {
                _deptCode = value;
                RaisePropertyChanged(() => DepotCode);
            }
        }
        /// <summary>
        /// Multi-line text with one waybill number per line; more than 1000 entries are split into
        /// several IN groups.
        /// </summary>
        public string WaybillNum
        {
            get { return _waybillNum; }
            set
            {
                _waybillNum = value;
                RaisePropertyChanged(() => WaybillNum);
            }
        }
        public string ModelCode
        {
            get { return _modelCode; }
            set
            {
                _modelCode = value;
                RaisePropertyChanged(() => ModelCode);
            }
        }

        /// <summary>
        /// Formatted as yyyy-MM-dd with the invariant culture and compared against the truncated
        /// date column chosen by DateText.
        /// </summary>
        public DateTime? StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                RaisePropertyChanged(() => StartTime);
            }
        }

        public DateTime? EndTime
        {
            get { return _endTime; }
            set
            {
                _endTime = value;
                RaisePropertyChanged(() => EndTime);
            }
        }

        public int? Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged(() => Status);
            }
        }
        /// <summary>
        /// When it is not null, Query filters on the derived status_bill, where 0 means unchecked
        /// and 1 means marked as checked.
        /// </summary>
        public int? StatusBill
        {
            get { return _statusBill; }
            set
            {
                _statusBill = value;
                RaisePropertyChanged(() => StatusBill);
            }
        }
        /// <summary>
        /// Matched as a substring of the client's settler name.
        /// </summary>
        public string Settler
        {
            get { return _settler; }
            set
            {
                _settler = value;
                RaisePropertyChanged(() => Settler);
            }

        }
        /// <summary>
        /// Matched exactly against the client's settlement mode code.
        /// </summary>
        public string SettlementMode
        {
            get { return _settlementMode; }
            set
            {
                _settlementMode = value;
                RaisePropertyChanged(() => SettlementMode);
            }
        }

        /// <summary>
        /// A notifying holder, so the view can bind to Permition.GenerateBillVisible and be updated
        /// when it changes.
        /// </summary>
        public class MenuPermition : NotificationObject
        {
            private Visibility _generateBillVisible;
            /// <summary>
            /// 生成发货账单按钮
            /// </summary>
            public Visibility GenerateBillVisible
            {
                get { return _generateBillVisible; }
                set
                {
                    _generateBillVisible = value;
                    RaisePropertyChanged(() => GenerateBillVisible);
                }
            }
        }

        public DelegateCommand LoadedCommand { get; set; }

        public DelegateCommand UnLoadedCommand { get; set; }

        public DelegateCommand RefreshCommand { get; set; }

        /// <summary>
        /// Takes "1" for a fresh query or "2" to append the next block of rows.
        /// </summary>
        public DelegateCommand<string> QueryCommand { get; set; }

        public DelegateCommand RowDoubleClickCommand { get; set; }
        public DelegateCommand ClientCommand { get; set; }
        public DelegateCommand SaveSelectedCommand { get; private set; }
        public DelegateCommand ReturnCommand { get; private set; }
        public DelegateCommand KeepSelectedItemCommand { get; private set; }
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        /// <summary>
        /// Takes "MarkAsChecked" to send 10; any other parameter sends 1.
        /// </summary>
        public DelegateCommand<string> MarkCommand { get; private set; }


        /// <summary>
        /// 客户
        /// </summary>
        private string _clientName;
        /// <summary>
        /// SKU
        /// </summary>
        private string _sku;
        /// <summary>
        /// 仓库代码
        /// </summary>
        private string _deptCode;
        /// <summary>
        /// 运单号
        /// </summary>
        private string _waybillNum;
        /// <summary>
        /// 渠道名称
        /// </summary>
        private string _modelCode;
        /// <summary>
        /// 开始日期
        /// </summary>
        private DateTime? _startTime;
        /// <summary>
        /// 结束日期
        /// </summary>
        private DateTime? _endTime;
        /// <summary>
        /// 状态
        /// </summary>
        private int? _status;
        public int? _statusBill;
        private string _settler;
        private string _settlementMode;

        /// <summary>
        /// Starts at 0 so the total shows a number before the first query.
        /// </summary>
        private double? _totalMoney = 0;
        private DataTable _saveData;
        private DataTable _dataList;
        private double? _tatalWeight = 0;

        private int _totalCount;
        private int _pageCount;
        private string _selectionFormat;
        private double _totalOrder;
        private DataRowView _row;
        private int? _selectedIndex;
        /// <summary>
        /// Starts collapsed, so the return control stays hidden until a non-empty snapshot is
        /// saved.
        /// </summary>
        private string _visible = "Collapsed";
        private bool? _isLoading = false;
        private MenuPermition _permition = new MenuPermition();
        private DateTime? _beginDate;
        private DateTime? _endDate;
        /// <summary>
        /// Starts at the creation-date label, so date filters apply to create_date until DateClick
        /// switches them.
        /// </summary>
        private string _dateText = Language.Get("Lang.CreationDate");
        /// <summary>
        /// The filter text that Query rebuilds on each call. UpdateRow does not use it and builds
        /// its own id filter.
        /// </summary>
        private string parameter;
        /// <summary>
        /// Replaced by each Query call; the worker reads it when the query runs.
        /// </summary>
        private List<object> parameters;
        private string _querySql;
        /// <summary>
        /// The SQL template with {0} for filter text and {1} for the order clause, set once in the
        /// constructor.
        /// </summary>
        private string BaseSql;
        private string BaseSqlOrder;

        /// <summary>
        /// Holds the last paged SQL that Query built, with "?" placeholders still in it, and raises
        /// a change so the view can show it.
        /// </summary>
        public string QuerySql
        {
            get { return _querySql; }
            set
            {
                _querySql = value;
                RaisePropertyChanged(() => QuerySql);
            }
        }
    }
}
