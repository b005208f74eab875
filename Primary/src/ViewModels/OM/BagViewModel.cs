/*
 * Shows a summary grid of the packages in one main waybill, loads the orders inside a chosen
 * package, and prints labels for the ticked packages. Query fills DataTable from MubId. The view's
 * selected row arrives through Row, and SelectedChangeCommand then runs BagDetails to fill
 * DataBagDetail. Print reads the IsSelected and PACKAGE_NUM columns of DataTable and opens a
 * PrintWindow for paper and template choices. It then posts the package numbers to the label
 * service and writes the returned PDF to disk. Query must have filled DataTable with an IsSelected
 * column before Print can find anything to print.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace Primary.ViewModels.OM
{
    public class BagViewModel : NotificationObject
    {

        /// <summary>
        /// Key of the main waybill that Query filters on; while it is null, Query does nothing.
        /// </summary>
        private int? _mubId;
        private DataTable _dataTable;
        /// <summary>
        /// Grid row the view reports as selected; Selected reads its PACKAGE_NUM column.
        /// </summary>
        private DataRowView _row;
        private DataTable _dataBagDetail;
        /// <summary>
        /// 查询命令
        /// </summary>
        public DelegateCommand QueryCommand
        {
            get;
            private set;
        }
        /// <summary>
        ///包裹详细命令
        /// </summary>
        public DelegateCommand BagDetailsCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// 打印
        /// </summary>
        public DelegateCommand PrintCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 绑定选中的
        /// </summary>
        public DelegateCommand SelectedChangeCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// 大包id
        /// </summary>
        public int? MubId
        {
            get
            {
                return _mubId;
            }
            set
            {
                _mubId = value;
                RaisePropertyChanged("MubId");
            }
        }
        /// <summary>
        /// 集包数据
        /// </summary>
        public DataTable DataTable
        {
            get
            {
                return _dataTable;
            }
            set
            {
                _dataTable = value;
                RaisePropertyChanged("DataTable");
            }
        }
        /// <summary>
        /// 选中行
        /// </summary>
        public DataRowView Row
        {
            get
            {
                return _row;
            }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }

        /// <summary>
        /// 包裹详细
        /// </summary>
        public DataTable DataBagDetail
        {
            get
            {
                return _dataBagDetail;
            }
            set
            {
                _dataBagDetail = value;
                RaisePropertyChanged("DataBagDetail");
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public BagViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            PrintCommand = new DelegateCommand(Print);
            SelectedChangeCommand = new DelegateCommand(Selected);
            // Starts with an empty table, so the grid binding and Print's null-conditional read
            // have a non-null table before the first query.
            DataTable = new DataTable();
        }

        /// <summary>
        /// 查询操作
        /// </summary>
        public void Query()
        {
            try
            {
                // No main waybill chosen, so there is nothing to query and the grid keeps what it
                // shows.
                if (MubId == null)
                {
                    return;
                }
                // One summary row per package_num. An item joins an order when its waybill_num
                // equals the order's waybill_num or its transfer_num. total_ticket counts distinct
                // waybills and total_pieces counts joined rows. For example, two item rows on
                // waybill W1 in package P1 give total_ticket 1 and total_pieces 2.
                string sql = @"
                                             select t.package_num,
                                                   sum(o.weight) total_weight,
                                                   count(distinct(t.waybill_num)) total_ticket,
                                                   count(t.waybill_num) total_pieces,
                                                   max(t.modify_date) modify_date
                                              from T_MAIN_WAYBILL_ITEM t, t_order o where( t.waybill_num = o.waybill_num or t.waybill_num = o.transfer_num)
                                            and t.mwb_id=? 
                                            group by t.package_num";

                DataTable dt = DataRequest.Query(sql, new object[] { MubId }, Primary.Utils.DataColumnUtils.IsSelectedDefaultFalse, true);
                // An empty result does not replace the table, so the previous waybill's packages
                // stay on screen.
                if (dt.Rows.Count > 0)
                {
                    DataTable = dt;
                }

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }


        /// <summary>
        /// 根据包裹号查询
        /// </summary>
        /// <param name="packageNum"></param>
        public void BagDetails(string packageNum)
        {
            // Lists the orders whose waybill_num or transfer_num matches an item in the given
            // package. Each order carries its cargo lines, which the subquery t collapses into one
            // row per order_id with wm_concat lists and a summed declare_value. For example, cargo
            // lines of quantity 2 at 5 and quantity 1 at 10 give a declare_value of 20.
            string sql = $@"
  select o.waybill_num,
                 o.transfer_num,
                 o.refer_num,
                 o.scale_weight,
                 o.weight,
                 o.des,
                 o.pieces,
                 e.name express_name,
                 t.*
            from t_main_waybill_item m,
                 t_order             o,
                 
                 (select b.order_id,
                         wmsys.wm_concat(b.name) name,
                         wmsys.wm_concat(b.alias) alias,
                         wmsys.wm_concat(b.sku) sku,
                         wmsys.wm_concat(b.memo) goods_memo,
                         wmsys.wm_concat(b.quantity) quantity,
                         wmsys.wm_concat(b.declare_value) unit_price,
                         sum(b.quantity * b.declare_value) declare_value
                    from t_order_cargo b
                   group by b.order_id) t,
                 t_express_model e
           where o.id = t.order_id
             and o.express_model_code = e.code
             and (m.waybill_num = o.waybill_num or m.waybill_num = o.transfer_num) and m.package_num=?";
            // Unlike Query, this replaces DataBagDetail even when the result has no rows.
            DataBagDetail = DataRequest.Query(sql, new object[]{packageNum}, Primary.Utils.DataColumnUtils.IsSelectedDefaultFalse, true);
        }
        /// <summary>
        /// 打印
        /// </summary>
        private void Print()
        {
            try
            {

                // Keeps the rows whose IsSelected value parses as true and whose PACKAGE_NUM is
                // not empty. bool.Parse throws on any text other than True or False, and the outer
                // catch then shows the error.
                List<string> numList = DataTable?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()) && i["PACKAGE_NUM"].ToString() != "").Select(i => i["PACKAGE_NUM"].ToString()).ToList();
                // The list is null when DataTable is null, and empty when nothing is ticked; both
                // cases ask the user to select a package number.
                if (numList == null || numList.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.BagNumber"));
                    return;
                }
                // Copies the package numbers into an array that is later joined into the request.
                string[] strT = new string[numList.Count];
                #region  获取打印对象
                if (numList.Count > 0)
                {
                    for (int j = 0; j < numList.Count; j++)
                    {
                        strT[j] = numList[j].ToString();
                    }
                }
                #endregion

                #region 打印
                Dictionary<string, Object> dictionary = new Dictionary<string, object>();
                PrintWindow win = new PrintWindow();
                (win.DataContext as PrintViewModel).PaperSizeVisi = "Visible";
                (win.DataContext as PrintViewModel).PrintTempleteVisi = "Visible";
                (win.DataContext as PrintViewModel).Type = "MAIN_ORDER";
                // Runs only when the dialog returns true; cancelling or closing the dialog prints
                // nothing.
                if (win.ShowDialog() == true)
                {
                    string paper = (win.DataContext as PrintViewModel).PaperSize;
                    string source = (win.DataContext as PrintViewModel).OrderSource;
                    string lableName = (win.DataContext as PrintViewModel).LableName;
                    // Comma-joined package numbers, e.g. P1 and P2 become "P1,P2", sent under the
                    // waybillNum key.
                    string waybillNums = string.Join(",", strT);
                    dictionary.Add("waybillNum", waybillNums);
                    dictionary.Add("size", paper);
                    dictionary.Add("type", "PDF");
                    dictionary.Add("source", source);
                    dictionary.Add("labelName", lableName);
                    // The count key is still sent, serialized as JSON null.
                    dictionary.Add("count", null);

                    string data = JsonConvert.SerializeObject(dictionary);

                    // 5 * 60 * 1000 = 300000 is passed as the timeout; the reply Data is expected
                    // to hold the PDF as base64 text.
                    var result = DataRequest.Post<string>("/label/bag", data, 5 * 60 * 1000, true);
                    // Success needs both the success status and a non-empty payload; anything else
                    // shows the print-failure text with the server message.
                    if (result.Status == "success" && !string.IsNullOrEmpty(result.Data))
                    {
                        string Dir = System.Environment.CurrentDirectory;
                        string targetDir = Dir + @"\DownloadTemplate";
                        // The name is stamped to the second, so two prints within the same second
                        // write to the same file and the second overwrites the first.
                        string fileName = targetDir + @"\装袋标签-" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";
                        // A space is not a base64 character, and FromBase64String skips
                        // whitespace. Turning spaces back into '+' keeps every character so the
                        // decoded bytes come out right.
                        result.Data = result.Data.Replace(' ', '+');
                        System.IO.MemoryStream stream = new System.IO.MemoryStream(Convert.FromBase64String(result.Data));
                        byte[] bytes = stream.ToArray();
                        try
                        {
                            if (!System.IO.Directory.Exists(targetDir))
                                System.IO.Directory.CreateDirectory(targetDir);
                            // Creates an empty file and closes it at once; the FileStream below
                            // opens it with FileMode.Create, which truncates it again before the
                            // bytes are written.
                            System.IO.File.Create(fileName).Close();
                            using (System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                            {
                                fs.Write(bytes, 0, bytes.Length);
                                fs.Flush();
                                fs.Close();
                            }
                            // Opens the saved PDF with whatever program the system associates with
                            // the file.
                            System.Diagnostics.Process.Start(fileName);
                        }
                        catch (Exception e)
                        {
                            // File and open errors are reported here and do not reach the outer
                            // catch.
                            MessageBox.Show(e.Message);
                        }
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.PrintFail") +result.Message);
                    }
                }
                #endregion
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// 选择行
        /// </summary>
        private void Selected()
        {
            // With no selected row the details table is left unchanged.
            if (Row != null)
            {
                BagDetails(Row["PACKAGE_NUM"].ToString());
            }
            
        }
    }
}
