/*
 * Drives a scan-to-accept screen where one input, NO, means different things by state. The first
 * scan becomes StorageBlock. The second becomes BarCode and loads the inbound's expected items
 * into DataList. Every later scan counts one unit of an item code. Save posts the counted rows,
 * with the storage block and barcode, as JSON to /inboundAccept/add; Delete drops selected rows
 * from the local table only; ClearData empties NO and refocuses the input after each step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using NLog;

namespace Primary.ViewModels.OM
{
    public class InboundAcceptAddViewModel : NotificationObject
    {
        public DelegateCommand NOInputCommand { get; private set; }

        public DelegateCommand SaveCommand { get; private set; }

        public DelegateCommand DeleteCommand { get; private set; }

        /// <summary>
        /// Query template whose {0} receives a WHERE clause. STORAGE_BLOCK starts empty and
        /// QUANTITY starts at 0, so loaded rows keep the expected count in PRE_QUANTITY apart from
        /// the scanned count.
        /// </summary>
        public string BaseSql { get; set; }

        private DataTable _dataList;

        public DataTable DataList
        {
            get { return _dataList; }
            set { _dataList = value; RaisePropertyChanged("DataList"); }
        }

        private bool _isTextFocus;

        public bool IsTextFocus
        {
            get { return _isTextFocus; }
            set { _isTextFocus = value; RaisePropertyChanged("IsTextFocus"); }
        }

        private string _no;

        public string NO
        {
            get { return _no; }
            set { _no = value; RaisePropertyChanged("NO"); }
        }

        private string _storageBlock;

        public string StorageBlock
        {
            get { return _storageBlock; }
            set { _storageBlock = value; RaisePropertyChanged("StorageBlock"); }
        }

        private string _barCode;

        public string BarCode
        {
            get { return _barCode; }
            set { _barCode = value; RaisePropertyChanged("BarCode"); }
        }

        private string _message;

        public string Message
        {
            get { return _message; }
            set { _message = value; RaisePropertyChanged("Message"); }
        }

        private bool? _isSuccess;

        public bool? IsSuccess
        {
            get { return _isSuccess; }
            set { _isSuccess = value; RaisePropertyChanged("IsSuccess"); }
        }
        public InboundAcceptAddViewModel()
        {
            this.NOInputCommand = new DelegateCommand(this.NOInput);
            this.SaveCommand = new DelegateCommand(this.Save);
            this.DeleteCommand = new DelegateCommand(this.Delete);
            this.BaseSql = @"
                            select '' storage_block,
                                   t.barcode,
                                   s.code,
                                   sk.name,
                                   a.quantity pre_quantity,
                                   0 quantity
                              from t_inbound t
                              left join t_inbound_item a
                                on t.id = a.inbound_id
                              left join t_storage_item s
                                on a.storage_item_id = s.id
                              left join t_sku sk
                                on a.storage_item_id = sk.storage_item_id {0}
                            ";

            // An always-false condition returns an empty table that still has every column, so
            // NewRow and the grid work before any barcode is scanned.
            this.DataList = Core.Proxy.DataRequest.Query(string.Format(this.BaseSql, "where 1 != 1"), Utils.DataColumnUtils.IsSelectedDefaultFalse, true);
        }
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        public void NOInput()
        {
            try
            {
                // An empty scan changes no state; it only clears the input, refocuses and repeats
                // the current Message below.
                if (!string.IsNullOrEmpty(NO))
                {
                    //存储位
                    if (string.IsNullOrEmpty(StorageBlock))
                    {
                        // The storage block is taken exactly as scanned, with no lookup.
                        this.StorageBlock = NO;
                        ClearData();
                        this.IsSuccess = true;
                        this.Message = Core.Proxy.Language.Get("Lang.Success");
                        Utils.Speech.SpeakAsync(this.Message);
                        return;
                    }
                    if (string.IsNullOrEmpty(BarCode))
                    {
                        this.BarCode = NO;
                        ClearData();
                        this.IsSuccess = true;
                        this.Message = Core.Proxy.Language.Get("Lang.Success");
                        Utils.Speech.SpeakAsync(this.Message);

                        string where;
                        where = " where 1=1 and t.barcode =?";
                        // The barcode is bound through the positional ? placeholder, and the
                        // result replaces DataList with one row per inbound item, whose
                        // PRE_QUANTITY comes from t_inbound_item.
                        this.DataList = Core.Proxy.DataRequest.Query(string.Format(this.BaseSql, where), new object[] { BarCode.ToString() }, Utils.DataColumnUtils.IsSelectedDefaultFalse, true);
                        return;
                    }

                    // Every row whose CODE equals the scan gets one more unit. For example, a
                    // loaded row scanned three times goes from QUANTITY 0 to 3 while PRE_QUANTITY
                    // stays the same. If several rows share the code, each is incremented.
                    if (this.DataList.AsEnumerable().Where(i => i["CODE"].ToString() == NO).ToList().Count > 0)
                    {
                        foreach (DataRow row in this.DataList.Rows)
                        {
                            if (row["CODE"].ToString() == NO)
                            {
                                row["QUANTITY"] = Core.Proxy.Converter.Convert<int?>(row["QUANTITY"])+1;
                            }
                        }
                    }
                    else
                    {
                        // An item code that is not in the list becomes an extra row tied to the
                        // current barcode, with PRE_QUANTITY 0 and QUANTITY 1; its storage block
                        // and name stay empty.
                        var newRow = this.DataList.NewRow();
                        newRow["BARCODE"] = this.BarCode;
                        newRow["CODE"] = NO;
                        newRow["QUANTITY"] = 1;
                        newRow["PRE_QUANTITY"] = 0;
                        this.DataList.Rows.Add(newRow.ItemArray);
                    }

                    // Copying the view into a new table gives DataList a new reference, so the
                    // setter raises a change and the bound grid redraws with the edited
                    // quantities.
                    this.DataList = this.DataList.DefaultView.ToTable();
                }
                // Counting scans leave Message unchanged, so the speech below repeats the last
                // status text.
                ClearData();

                Utils.Speech.SpeakAsync(this.Message);
            }
            catch (Exception objException)
            {
                // Any failure shows the error text and still clears the input, so the next scan
                // can proceed.
                MessageBox.Show(objException.Message);
                ClearData();
            }
        }

        /// <summary>
        /// Does nothing when the table is empty. Each row contributes only its QUANTITY and CODE;
        /// the storage block and barcode are sent once at the top level, together with the fixed
        /// reference values.
        /// </summary>
        public void Save()
        {
            if (this.DataList.Rows.Count > 0)
            {
                var params1 = new List<object>();
                foreach (DataRow i in this.DataList.Rows)
                {                  
                    var param = new
                    {
                        quantity = i["QUANTITY"],                       
                        code = i["CODE"]
                    };
                    params1.Add(param);
                }

                var parameter = new
                {
                    reference = "0",
                    reference2 = "test",
                    barCode = this.BarCode,
                    storageBlock = this.StorageBlock,
                    details = params1
                };

                // The JSON has the shape {reference, reference2, barCode, storageBlock,
                // details:[{quantity, code}, ...]}, using the property names exactly as written in
                // the anonymous types.
                string parameter2 = JsonConvert.SerializeObject(parameter);

                try
                {
                    var result = Core.Proxy.DataRequest.Post<object>("/inboundAccept/add", parameter2, 300000, true);
                    // On success only NO and focus are reset; DataList, StorageBlock and BarCode
                    // keep their values.
                    if (result.Status == "success")
                    {
                        Utils.Toast.Show(Core.Proxy.Language.Get("Lang.SaveSuccess"));
                        ClearData();
                        IsTextFocus = true;
                    }
                    else
                    {
                        // A non-success status shows the server's message in a dialog and leaves
                        // all data as it is.
                        var window = new Controls.TextWindow
                        {
                            Text = result.Message
                        };
                        window.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    var window = new Controls.TextWindow
                    {
                        Text = ex.Message
                    };
                    window.ShowDialog();
                }
            }
        }

        public void Delete()
        {
            // Selection is read from the IsSelected column, whose text must parse as True or
            // False. The ToList copy lets rows be removed without changing the sequence being
            // iterated.
            var DataRows = this.DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
            if (DataRows.Count > 0)
            {
                try
                {
                    foreach (DataRow row in DataRows)
                    {
                        this.DataList.Rows.Remove(row);
                    }

                    // Rebuilding the table makes the binding pick up the removal; nothing is sent
                    // to the server.
                    this.DataList = this.DataList.DefaultView.ToTable();
                    Utils.Toast.Show(Core.Proxy.Language.Get("Lang.DeleteSuccess"));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

            }
            else
            {
                // Shown when no row is ticked.
                MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
            }
        }

        //清理数据
        public void ClearData()
        {
            // Leaves StorageBlock, BarCode and DataList untouched; setting IsTextFocus raises a
            // change so the bound input can take focus again.
            NO = null;
            IsTextFocus = true;
        }
    }
}
