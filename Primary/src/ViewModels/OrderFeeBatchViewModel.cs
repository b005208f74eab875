/*
 * Lets a user load a batch of orders by ID, edit their individual fees and weights in a grid, ask
 * the server to recalculate prices, copy the recalculated values back into the editable cells, and
 * post the edited values back to the server. Query fills Data with each fee column twice: an
 * editable column, and a matching _OLD column that starts with the same value and serves as the
 * reference copy. ReCalc overwrites only the _OLD columns with server results. Reset copies _OLD
 * values into the editable columns for checked rows, and Save sends only the editable columns.
 * Query, ReCalc and Reset run their work on a BackgroundWorker and toggle IsLoading around it,
 * while Save runs on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Text.RegularExpressions;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;

namespace Primary.ViewModels
{
    /// <summary>
    /// View model for the batch order-fee screen; all grid state lives in the Data table, which
    /// each command reads or rewrites in place.
    /// </summary>
    public class OrderFeeBatchViewModel : NotificationObject
    {
        private Visibility _feeVisibility;
        public DelegateCommand RefreshCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand ReCalcCommand { get; private set; }
        public DelegateCommand<DataGrid> KeyDownPasteCommand { get; private set; }
        public DelegateCommand<DataGrid> KeyDownDeleteCommand { get; private set; }
        public DelegateCommand ResetCommand { get; private set; }
        /// <summary>
        /// Bound visibility for the fee controls, decided once in the constructor from the user's
        /// permissions and raising change notification on every set.
        /// </summary>
        public Visibility FeeVisibility
        {
            get { return _feeVisibility; }
            set { _feeVisibility = value; RaisePropertyChanged("FeeVisibility"); }
        }
        public OrderFeeBatchViewModel()
        {
            // Users holding the W_Billing permission see the fee controls; everyone else gets
            // Collapsed, so the controls take no layout space rather than just being hidden.
            if (UserPermition.HasPermition("W_Billing"))
            {
                FeeVisibility = Visibility.Visible;
            }
            else
            {
                FeeVisibility = Visibility.Collapsed;
            }
            // Each command calls its method directly with no CanExecute check, so guards such as a
            // null Data are handled inside the methods themselves.
            RefreshCommand = new DelegateCommand(Query);
            SaveCommand = new DelegateCommand(Save);
            ReCalcCommand = new DelegateCommand(ReCalc);
            KeyDownPasteCommand = new DelegateCommand<DataGrid>(KeyDownPaste);
            KeyDownDeleteCommand = new DelegateCommand<DataGrid>(KeyDownDelete);
            ResetCommand = new DelegateCommand(Reset);

        }
        /// <summary>
        /// Raw comma-separated order identifiers typed by the user; Query trims, filters and
        /// normalises them each time it runs.
        /// </summary>
        private string _ids;
        /// <summary>
        /// id
        /// </summary>
        public string Ids
        {
            get
            {
                return _ids;
            }
            set
            {
                _ids = value;
                RaisePropertyChanged("Ids");
            }
        }
    
        private bool _isLoading;
        /// <summary>
        /// 是否加载中
        /// </summary>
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
        /// <summary>
        /// Grid contents. Columns come from the query in Query, and rows are edited in place by
        /// ReCalc, Reset and the paste/delete handlers. Replacing the whole table raises change
        /// notification, but editing cells does not.
        /// </summary>
        private DataTable _data;
        /// <summary>
        /// 查询结果
        /// </summary>
        public DataTable Data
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

        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            // A null, empty or whitespace-only Ids does nothing, and the current table is left as
            // it is.
            if (string.IsNullOrWhiteSpace(this.Ids))
            {
                return;
            }
            // Splitting on commas and skipping blank entries means input such as " A1, ,B-2 "
            // produces the candidates "A1" and "B-2"; the empty middle entry is dropped.
            var idList = Regex.Split(this.Ids.Trim(), ",", RegexOptions.IgnorePatternWhitespace);
            List<string> ids =new List<string>();
            foreach (var item in idList)
            {
                if (item.ToString().Trim().Equals(""))
                {
                    continue;
                }
                var itemStr = item.ToString().Trim();
                // WaybillNumberRule.ReturnNo may map the typed value to another number; a
                // non-empty result replaces the typed text, otherwise the trimmed text is kept as
                // typed.
                var trueWaybillNumber = WaybillNumberRule.ReturnNo(itemStr);
                if (!String.IsNullOrEmpty(trueWaybillNumber))
                {
                    itemStr = trueWaybillNumber;
                }
                // Only values made entirely of letters, digits, underscore or hyphen are kept, so
                // an entry like "x y" or one containing a quote is silently skipped before it
                // reaches the SQL text.
                if (!Regex.IsMatch(itemStr, @"^[\w\-]+$"))
                {
                    continue;
                }
                ids.Add(itemStr);
            }
            // The surviving values become an IN-style condition on o.ID that is embedded into the
            // query text below.
            var where = string.Format("where ({0})", SqlUtils.getOracleSQLIn(ids, "o.ID"));
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                try
                {
                    // This runs on the worker thread. The table is cleared on the UI thread before
                    // the new query runs; setting IsLoading and assigning Data here change bound
                    // state off the UI thread. On error, Data is left empty.
                    Application.Current.Dispatcher.Invoke(new Action(() => this.Data?.Clear()));
                    this.IsLoading = true;
                    // Each decode returns the column's own value either way, so every _OLD column
                    // starts equal to its editable twin; to_number makes both numeric. Reset and
                    // ReCalc depend on these paired names existing with exactly these spellings.
                    var sql = string.Format(@"
                        select o.id,   
                           o.waybill_num,                                
                           o.total_amount,
                           to_number(decode(o.base_fee,0,0,o.base_fee)) as base_fee,
                           to_number(decode(o.fuel_fee,0,0,o.fuel_fee)) as fuel_fee,
                           to_number(decode(o.customs_fee,0,0,o.customs_fee)) as customs_fee,
                           to_number(decode(o.pick_fee,0,0,o.pick_fee)) as pick_fee,
                           to_number(decode(o.ship_fee,0,0,o.ship_fee)) as ship_fee,
                           to_number(decode(o.pack_fee,0,0,o.pack_fee)) as pack_fee,
                           to_number(decode(o.check_fee,0,0,o.check_fee)) as check_fee,
                           to_number(decode(o.remote_fee,0,0,o.remote_fee)) as remote_fee,
                           to_number(decode(o.other_fee,0,0,o.other_fee)) as other_fee,
                           to_number(decode(o.insurance_fee,0,0,o.insurance_fee)) as insurance_fee,
                           to_number(decode(o.tariff_fee,0,0,o.tariff_fee)) as tariff_fee,
                           to_number(decode(o.non_standard_fee,0,0,o.non_standard_fee)) as non_standard_fee,
                           to_number(decode(o.discount,0,0,o.discount)) as discount,
                           to_number(decode(o.volumetric_weight, 0, 0, o.volumetric_weight)) as volumetric_weight,
                           to_number(decode(o.volumetric_weight_mode, 0, 0, o.volumetric_weight_mode)) as volumetric_weight_mode,
                           to_number(decode(o.weight, 0, 0, o.weight)) as weight,
                           to_number(decode(o.total_amount,0,0,o.total_amount)) as total_amount_old,
                           to_number(decode(o.base_fee,0,0,o.base_fee)) as base_fee_old,
                           to_number(decode(o.fuel_fee,0,0,o.fuel_fee)) as fuel_fee_old,
                           to_number(decode(o.customs_fee,0,0,o.customs_fee)) as customs_fee_old,
                           to_number(decode(o.pick_fee,0,0,o.pick_fee)) as pick_fee_old,
                           to_number(decode(o.ship_fee,0,0,o.ship_fee)) as ship_fee_old,
                           to_number(decode(o.pack_fee,0,0,o.pack_fee)) as pack_fee_old,
                           to_number(decode(o.check_fee,0,0,o.check_fee)) as check_fee_old,
                           to_number(decode(o.remote_fee,0,0,o.remote_fee)) as remote_fee_old,
                           to_number(decode(o.other_fee,0,0,o.other_fee)) as other_fee_old,
                           to_number(decode(o.insurance_fee,0,0,o.insurance_fee)) as insurance_fee_old,
                           to_number(decode(o.tariff_fee,0,0,o.tariff_fee)) as tariff_fee_old,
                           to_number(decode(o.non_standard_fee,0,0,o.non_standard_fee)) as non_standard_fee_old,
                           to_number(decode(o.discount,0,0,o.discount)) as discount_old,
                           to_number(decode(o.volumetric_weight, 0, 0, o.volumetric_weight)) as volumetric_weight_old,
                           to_number(decode(o.volumetric_weight_mode, 0, 0, o.volumetric_weight_mode)) as volumetric_weight_mode_old,
                           to_number(decode(o.weight, 0, 0, o.weight)) as weight_old
                       from t_order o
                       {0}", where);
                    // Reset later parses an IsSelected value in every row, so the loaded table
                    // must carry that column.
                    Data = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse,true);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            };
            // Runs after DoWork whether it succeeded or threw into the catch above, so the loading
            // indicator is always cleared.
            worker.RunWorkerCompleted += (sender, e) =>
            {
                this.IsLoading = false;
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// 保存修改
        /// </summary>
        public void Save()
        {
            // Nothing is sent until a query has produced a table.
            if (Data == null)
            {
                return;
            }
            List<object> dataList = new List<object>();
            // Every row is posted, not just the checked ones, and only the editable columns are
            // included. The _OLD columns and TOTAL_AMOUNT are never sent. Cells cleared by
            // KeyDownDelete hold DBNull and go through the same Converter.Convert calls.
            foreach (DataRow item in Data.Rows)
            {
                // The JSON property names (id, baseFee, volumetricMethod, etc.) form the request
                // contract. VOLUMETRIC_WEIGHT_MODE is sent under the name volumetricMethod.
                var order = new
                {
                    id = Converter.Convert<int?>(item["ID"]),
                    baseFee = Converter.Convert<decimal?>(item["BASE_FEE"]),
                    fuelFee = Converter.Convert<decimal?>(item["FUEL_FEE"]),
                    customsFee = Converter.Convert<decimal?>(item["CUSTOMS_FEE"]),
                    pickFee = Converter.Convert<decimal?>(item["PICK_FEE"]),
                    shipFee = Converter.Convert<decimal?>(item["SHIP_FEE"]),
                    packFee = Converter.Convert<decimal?>(item["PACK_FEE"]),
                    checkFee = Converter.Convert<decimal?>(item["CHECK_FEE"]),
                    remoteFee = Converter.Convert<decimal?>(item["REMOTE_FEE"]),
                    otherFee = Converter.Convert<decimal?>(item["OTHER_FEE"]),
                    insuranceFee = Converter.Convert<decimal?>(item["INSURANCE_FEE"]),
                    tariffFee = Converter.Convert<decimal?>(item["TARIFF_FEE"]),
                    nonStandardFee = Converter.Convert<decimal?>(item["NON_STANDARD_FEE"]),
                    discount = Converter.Convert<decimal?>(item["DISCOUNT"]),
                    weight = Converter.Convert<decimal?>(item["WEIGHT"]),
                    volumetricWeight = Converter.Convert<decimal?>(item["VOLUMETRIC_WEIGHT"]),
                    volumetricMethod = Converter.Convert<decimal?>(item["VOLUMETRIC_WEIGHT_MODE"])
                };
                dataList.Add(order);
            }
            try
            {
                string content = JsonConvert.SerializeObject(dataList);
                // The post runs synchronously on the calling thread, so the UI blocks until the
                // server answers or the 300000 timeout argument applies.
                Result<int?> result = DataRequest.Post<int?>("/order/update/fee/batch", content, 300000, true);
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    // Re-querying replaces Data with the saved values, which also resets every
                    // _OLD column to match its editable column.
                    Query();
                }
                else
                {
                    MessageBox.Show($"{Language.Get("Lang.SaveFailed")}{result.Message}");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 重算
        /// </summary>
        public void ReCalc()
        {
            // Recalculation needs loaded rows; with no table the command does nothing.
            if (this.Data == null)
            {
                return;
            }
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                try
                {
                    IsLoading = true;
                    // Rows are sent one at a time, in table order, with one request per row. A
                    // non-success status shows a message and moves on to the next row, but an
                    // exception aborts all remaining rows via the catch below.
                    foreach (DataRow item in Data.Rows)
                    {
                        var waybillNum = Converter.Convert<string>(item["WAYBILL_NUM"]);
                        var postData = new
                        {
                            id = Converter.Convert<int?>(item["ID"])
                        };
                        string content = JsonConvert.SerializeObject(postData);
                        // The response is read as a dictionary keyed by camelCase field names.
                        // Each key read below must be present in that dictionary for the row to be
                        // updated.
                        var result = DataRequest.Post<Dictionary<string, object>>("/order/recalculatePrice", content, 300000, true);
                        if (result.Status == "success")
                        {
                            var data = result.Data;
                            // Only the _OLD columns receive recalculated values, so the user's
                            // edited columns are untouched until Reset copies these values over.
                            // Missing or null values become 0.
                            item["INSURANCE_FEE_OLD"] = Converter.Convert<decimal?>(data["insuranceFee"]) ?? (decimal?)0;
                            item["CUSTOMS_FEE_OLD"] = Converter.Convert<decimal?>(data["customsFee"]) ?? (decimal?)0;
                            item["PICK_FEE_OLD"] = Converter.Convert<decimal?>(data["pickFee"]) ?? (decimal?)0;
                            item["SHIP_FEE_OLD"] = Converter.Convert<decimal?>(data["shipFee"]) ?? (decimal?)0;
                            item["PACK_FEE_OLD"] = Converter.Convert<decimal?>(data["packFee"]) ?? (decimal?)0;
                            item["CHECK_FEE_OLD"] = Converter.Convert<decimal?>(data["checkFee"]) ?? (decimal?)0;
                            item["REMOTE_FEE_OLD"] = Converter.Convert<decimal?>(data["remoteFee"]) ?? (decimal?)0;
                            item["FUEL_FEE_OLD"] = Converter.Convert<decimal?>(data["fuelFee"]) ?? (decimal?)0;
                            item["OTHER_FEE_OLD"] = Converter.Convert<decimal?>(data["otherFee"]) ?? (decimal?)0;
                            item["BASE_FEE_OLD"] = Converter.Convert<decimal?>(data["baseFee"]) ?? (decimal?)0;
                            item["TARIFF_FEE_OLD"] = Converter.Convert<decimal?>(data["tariffFee"]) ?? (decimal?)0;
                            item["NON_STANDARD_FEE_OLD"] = Converter.Convert<decimal?>(data["nonStandardFee"]) ?? (decimal?)0;
                            item["DISCOUNT_OLD"] = Converter.Convert<decimal?>(data["discount"]) ?? (decimal?)0;
                            item["VOLUMETRIC_WEIGHT_OLD"] = Converter.Convert<decimal?>(data["volumetricWeight"]) ?? (decimal?)0;
                            item["VOLUMETRIC_WEIGHT_MODE_OLD"] = Converter.Convert<decimal?>(data["volumetricMethod"]) ?? (decimal?)0;
                            item["WEIGHT_OLD"] = Converter.Convert<decimal?>(data["weight"]) ?? (decimal?)0;
                            var insuranceFee= Converter.Convert<decimal?>(data["insuranceFee"]) ?? (decimal?)0;
                            var customsFee = Converter.Convert<decimal?>(data["customsFee"]) ?? (decimal?)0;
                            var pickFee = Converter.Convert<decimal?>(data["pickFee"]) ?? (decimal?)0;
                            var shipFee = Converter.Convert<decimal?>(data["shipFee"]) ?? (decimal?)0;
                            var packFee = Converter.Convert<decimal?>(data["packFee"]) ?? (decimal?)0;
                            var checkFee = Converter.Convert<decimal?>(data["checkFee"]) ?? (decimal?)0;
                            var remoteFee = Converter.Convert<decimal?>(data["remoteFee"]) ?? (decimal?)0;
                            var fuelFee = Converter.Convert<decimal?>(data["fuelFee"]) ?? (decimal?)0;
                            var otherFee = Converter.Convert<decimal?>(data["otherFee"]) ?? (decimal?)0;
                            var baseFee = Converter.Convert<decimal?>(data["baseFee"]) ?? (decimal?)0;
                            var tariffFee = Converter.Convert<decimal?>(data["tariffFee"]) ?? (decimal?)0;
                            var nonStandardFee = Converter.Convert<decimal?>(data["nonStandardFee"]) ?? (decimal?)0;
                            // The total is the sum of the twelve fees only; discount and the
                            // weight fields are not included. For example, baseFee 10 plus fuelFee
                            // 2.5 with all other fees 0 gives TOTAL_AMOUNT_OLD 12.5. Each term is
                            // already defaulted to 0, so one missing fee does not make the total
                            // null.
                            var totalMoney = insuranceFee + customsFee + pickFee + shipFee + packFee + checkFee + remoteFee + fuelFee + otherFee + baseFee + tariffFee + nonStandardFee;
                            item["TOTAL_AMOUNT_OLD"] = totalMoney ?? (decimal?)0;
                        }
                        else
                        {
                            // The failing row is identified by its waybill number, and the loop
                            // carries on with the remaining rows.
                            MessageBox.Show($"{waybillNum}{Language.Get("Lang.RunFailed")}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                IsLoading = false;
            };
            worker.RunWorkerAsync();
        }
        /// <summary>
        /// 粘贴
        /// </summary>
        /// <param name="dg">视图</param>
        private void KeyDownPaste(DataGrid dg)
        {
            // The whole clipboard text must parse as a single decimal in the current culture. A
            // multi-cell copy such as "1<tab>2" fails to parse, and nothing is pasted.
            var text = Clipboard.GetText();
            decimal num = 0;
            // The same parsed value is written into every selected cell, regardless of which row
            // or column each cell is in.
            if (decimal.TryParse(text, out num))
            {
                foreach (DataGridCellInfo item in dg.SelectedCells)
                {
                    try
                    {
                        // The column's clipboard binding path is used as the DataRow column name.
                        // Any cell whose column lacks a plain Binding, or whose row is not a
                        // DataRowView, throws here, is caught, and is skipped without a message.
                        System.Windows.Data.Binding bind = item.Column.ClipboardContentBinding as System.Windows.Data.Binding;
                        var columnName = bind.Path.Path;
                        (item.Item as System.Data.DataRowView).Row[columnName] = num;
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }
        /// <summary>
        /// Key down删除值
        /// </summary>
        /// <param name="dg">视图</param>
        private void KeyDownDelete(DataGrid dg)
        {
            // Selected cells are set to DBNull rather than 0, using the same binding-path lookup
            // and silent skip as KeyDownPaste.
            foreach (DataGridCellInfo item in dg.SelectedCells)
            {
                try
                {
                    System.Windows.Data.Binding bind = item.Column.ClipboardContentBinding as System.Windows.Data.Binding;
                    var columnName = bind.Path.Path;
                    (item.Item as System.Data.DataRowView).Row[columnName] = DBNull.Value;
                }
                catch (Exception)
                {

                }
            }
        }
        /// <summary>
        /// 重置
        /// </summary>
        private void Reset()
        {
            try
            {
                var errorMsg = "";
                // The query is lazy: Count() below enumerates it once on the calling thread, and
                // the worker enumerates it again. An IsSelected value that Boolean.Parse cannot
                // read, such as an empty one, throws during Count() and is reported by the outer
                // catch.
                var dataList = this.Data?.AsEnumerable().Where(i => Boolean.Parse(i["IsSelected"].ToString()) == true);
                // With no table or no checked rows, the user is asked to check data and no worker
                // starts.
                if (dataList != null && dataList.Count() > 0)
                {
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            IsLoading = true;
                            // For each checked row, the whole table is scanned for rows whose
                            // WAYBILL_NUM compares equal with ==. Each match gets every _OLD value
                            // copied into its editable column, including TOTAL_AMOUNT.
                            foreach (DataRow dataItem in dataList)
                            {
                                for (int i = 0; i < Data.Rows.Count; i++)
                                {
                                    if (Data.Rows[i]["WAYBILL_NUM"] == dataItem["WAYBILL_NUM"])
                                    {
                                        Data.Rows[i]["BASE_FEE"] = Data.Rows[i]["BASE_FEE_OLD"];
                                        Data.Rows[i]["FUEL_FEE"] = Data.Rows[i]["FUEL_FEE_OLD"];
                                        Data.Rows[i]["CUSTOMS_FEE"] = Data.Rows[i]["CUSTOMS_FEE_OLD"];
                                        Data.Rows[i]["PICK_FEE"] = Data.Rows[i]["PICK_FEE_OLD"];
                                        Data.Rows[i]["SHIP_FEE"] = Data.Rows[i]["SHIP_FEE_OLD"];
                                        Data.Rows[i]["PACK_FEE"] = Data.Rows[i]["PACK_FEE_OLD"];
                                        Data.Rows[i]["CHECK_FEE"] = Data.Rows[i]["CHECK_FEE_OLD"];
                                        Data.Rows[i]["REMOTE_FEE"] = Data.Rows[i]["REMOTE_FEE_OLD"];
                                        Data.Rows[i]["OTHER_FEE"] = Data.Rows[i]["OTHER_FEE_OLD"];
                                        Data.Rows[i]["INSURANCE_FEE"] = Data.Rows[i]["INSURANCE_FEE_OLD"];
                                        Data.Rows[i]["TARIFF_FEE"] = Data.Rows[i]["TARIFF_FEE_OLD"];
                                        Data.Rows[i]["NON_STANDARD_FEE"] = Data.Rows[i]["NON_STANDARD_FEE_OLD"];
                                        Data.Rows[i]["DISCOUNT"] = Data.Rows[i]["DISCOUNT_OLD"];
                                        Data.Rows[i]["VOLUMETRIC_WEIGHT"] = Data.Rows[i]["VOLUMETRIC_WEIGHT_OLD"];
                                        Data.Rows[i]["VOLUMETRIC_WEIGHT_MODE"] = Data.Rows[i]["VOLUMETRIC_WEIGHT_MODE_OLD"];
                                        Data.Rows[i]["WEIGHT"] = Data.Rows[i]["WEIGHT_OLD"];
                                        Data.Rows[i]["TOTAL_AMOUNT"] = Data.Rows[i]["TOTAL_AMOUNT_OLD"];
                                    }
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };
                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        // errorMsg is captured by the DoWork closure and is shown only if it holds
                        // text when the worker finishes.
                        if (!String.IsNullOrEmpty(errorMsg))
                        {
                            MessageBox.Show(errorMsg);
                        }
                        IsLoading = false;
                    };
                    worker.RunWorkerAsync();
                }
                else
                {
                    MessageBox.Show($"{Language.Get("Lang.PleaseCheckTheData")}");
                }
            }
            catch (Exception ex)
            {
                // Reached only for failures before the worker starts, mainly while counting
                // checked rows; errors inside the worker go to the inner catch instead.
                IsLoading = false;
                MessageBox.Show(Language.Get("Lang.RunFailed") + ":" + ex.Message);
            }
        }
    }
}
