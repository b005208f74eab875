/*
 * Batch editor for goods records. Rows come from added blank lines or from an imported Excel
 * sheet, with SKU, Chinese name, English name and value columns. Save walks the rows on a
 * background worker and looks up each SKU's goods ID and client ID. It posts one JSON update per
 * row to the /sku endpoint and writes a result code and message back into that row. The _isSaving
 * flag blocks editing, deleting and a second save until the worker completes. IsChecked decides
 * whether empty cells are sent as nulls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Utils;
using Primary.Views.WarehouseManage;
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using Primary.Models;
using Newtonsoft.Json;

namespace Primary.ViewModels.WarehouseManage
{
    /// <summary>
    /// 商品批量修改
    /// </summary>
    class SKUUpdateBatchWindowViewModel: NotificationObject
    {
        /// <summary>
        /// The column names set here are the ones the template, the import mapping and Save all
        /// read, so renaming one means changing all of them.
        /// </summary>
        public SKUUpdateBatchWindowViewModel()
        {
            this.MenuCommand = new DelegateCommand<string>(this.Meun);
            this.SaveCommand = new DelegateCommand(this.Save);
            this.DeleteRowCommand = new DelegateCommand(this.DeleteRow);
            this.LoadedCommand = new DelegateCommand<DataGrid>(this.Loaded);
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add(DataColumnUtils.IsSelected);
            dataTable.Columns.Add("SKU", typeof(string));
            dataTable.Columns.Add("GoodscName", typeof(string));
            dataTable.Columns.Add("GoodsEnName", typeof(string));
            dataTable.Columns.Add("GoodsValue", typeof(string));
            dataTable.Columns.Add("RunResult", typeof(string));
            dataTable.Columns.Add("RunResultMsg", typeof(string));
            this.Data = dataTable;
        }

        DataGrid _dataGrid;
        public DelegateCommand<DataGrid> LoadedCommand { get; set; }
        /// <summary>
        /// Keeps the grid so DeleteRow can read its selected cells.
        /// </summary>
        private void Loaded(DataGrid dg)
        {
            _dataGrid = dg;
        }

        /// <summary>
        /// 右击菜单命令
        /// </summary>
        public DelegateCommand<string> MenuCommand { get; set; }

        /// <summary>
        /// True by default. When true, Save sends empty name or value cells as null. When false, it
        /// sends them as Converter.Convert produces them.
        /// </summary>
        private Nullable<bool> _IsChecked = true;
       /// <summary>
       /// 判断是否对全列赋值标识
       /// </summary>
        public Nullable<bool> IsChecked
        {
            get { return this._IsChecked; }
            set { this._IsChecked = value; this.RaisePropertyChanged("IsChecked"); }
        }

        public DataTable _data;
        /// <summary>
        /// 数据
        /// </summary>
        public DataTable Data
        {
            get { return this._data; }
            set { this._data = value; this.RaisePropertyChanged("Data"); }
        }

        /// <summary>
        /// 菜单
        /// </summary>
        /// <param name="parameter"></param>
        public void Meun(string parameter)
        {
            // While a save runs, every action except the template download is ignored, because
            // changing Data while the worker iterates its rows would break that loop.
            if (_isSaving && parameter != "DownloadTemplate")
            {
                return;
            }
            if (parameter == "AddLine")
            {
                try
                {
                    // New rows start unticked. Replacing Data with a copy from DefaultView.ToTable
                    // assigns a new table instance, which raises the Data change for the binding.
                    DataRow newRow = this.Data.NewRow();
                    newRow["IsSelected"] = false;
                    this.Data.Rows.Add(newRow);
                    this.Data = this.Data.DefaultView.ToTable();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            // The headers come from the language keys, and the bound names match the Data columns,
            // so a downloaded template can be imported back as it is.
            if (parameter == "DownloadTemplate")
            {
                List<ExcelGridTextColumn> excelGridTextColumns = new List<ExcelGridTextColumn>();
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.SKU"), "SKU"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.GOODS_CN_NAME"), "GoodscName"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.GoodsEnName"), "GoodsEnName"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.GoodsValue"), "GoodsValue"));
                ExportUtils.DownloadTemplate(excelGridTextColumns, Language.Get("Lang.MixedChangeTemplate"));
            }

            if (parameter == "Import")
            {
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                dialog.Filter = "Excel文件|*.xls;*.xlsx";
                if (dialog.ShowDialog() == true)
                {
                    // Maps localized header text to column names, so the sheet's headers must
                    // match the texts of the current language.
                    Dictionary<string, string> excelGridTextColumns = new Dictionary<string, string>();
                    excelGridTextColumns.Add(Language.Get("Lang.SKU"), "SKU");
                    excelGridTextColumns.Add(Language.Get("Lang.GOODS_CN_NAME"), "GoodscName");
                    excelGridTextColumns.Add(Language.Get("Lang.GoodsEnName"), "GoodsEnName");
                    excelGridTextColumns.Add(Language.Get("Lang.GoodsValue"), "GoodsValue");

                    try
                    {
                        DataTable dataTable = ExcelHelper.ExcelToTable(dialog.FileName, excelGridTextColumns);
                        // Existing rows are cleared only after the sheet has been read. A file
                        // that fails to parse leaves the grid as it was.
                        this.Data?.Clear();
                        for (int i = 0; i < dataTable.Rows.Count; i++)
                        {
                            DataRow newRow = this.Data.NewRow();
                            // A DBNull cell's ToString gives an empty string, so missing cells
                            // become "".
                            newRow["SKU"] = dataTable.Rows[i]["SKU"] == null ? "" : dataTable.Rows[i]["SKU"].ToString();
                            newRow["GoodscName"] = dataTable.Rows[i]["GoodscName"] == null ? "" : dataTable.Rows[i]["GoodscName"].ToString();
                            newRow["GoodsEnName"] = dataTable.Rows[i]["GoodsEnName"] == null ? "" : dataTable.Rows[i]["GoodsEnName"].ToString();
                            newRow["GoodsValue"] = dataTable.Rows[i]["GoodsValue"] == null ? "" : dataTable.Rows[i]["GoodsValue"].ToString();
                            newRow["IsSelected"] = false;
                            
                            this.Data.Rows.Add(newRow);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(Language.Get("Lang.ExcelError") + ex.Message);
                        return;
                    }
                }
            }
            // Removes all rows but keeps the columns.
            if (parameter == "Clear")
            {
                this.Data.Clear();
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        public DelegateCommand SaveCommand { get; set; }
        private bool _isSaving;
        public void Save()
        {
            // A second Save while one is running returns at once. The completed handler resets the
            // flag.
            if (_isSaving)
            {
                return;
            }
            _isSaving = true;
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += delegate (object sender, DoWorkEventArgs e)
            {
                try
                {
                    foreach (DataRow dataRow in this.Data.Rows)
                    {
                        // A SKU that converts to null marks the row as failed with RunResult "2"
                        // and goes on to the next row.
                        string kjCode = Converter.Convert<string>(dataRow["SKU"]);
                        if (kjCode == null)
                        {
                            dataRow["RunResult"] = "2";
                            dataRow["RunResultMsg"] = Language.Get("Lang.Sku") + Language.Get("Lang.IsRequired");
                        }
                        else
                        {
                            // SelectIdByName returns ID and client-ID pairs flattened into one
                            // list. Fewer than two entries means no goods row has this SKU. With
                            // several matches only the first pair is used, so [5, 10, 8, 12] gives
                            // goodsId 5 and clientId 10.
                            List<object> list= SelectIdByName(kjCode);
                            if (list == null || list.Count < 2)
                            { 
                                dataRow["RunResult"] = "2";
                                dataRow["RunResultMsg"] = Language.Get("Lang.Alert.NotExist", "Lang.Sku");
                                continue;
                            }
                            object product_id_ = list[0];
                            object client_id_= list[1];
                            var _productUpdataDto= new
                            {
                                goodsId = product_id_,  //必填
                                clientId= client_id_,  //必填
                                sku=Converter.Convert<string>(dataRow["SKU"]),//必填
                                goodscName= Converter.Convert<string>(dataRow["GoodscName"]),
                                goodsEnName= Converter.Convert<string>(dataRow["GoodsEnName"]),
                                goodsValue=Converter.Convert<string>(dataRow["GoodsValue"])
                            };
                            // The rebuilt object has the same property names and types, so it is
                            // the same anonymous type and can be reassigned. Here empty cells
                            // become null instead of being converted.
                            if (IsChecked==true)
                            {
                                _productUpdataDto = new
                                {
                                    goodsId = product_id_,  //必填
                                    clientId = client_id_,  //必填
                                    sku = Converter.Convert<string>(dataRow["SKU"]),//必填
                                    goodscName = dataRow["GoodscName"].ToString()=="" ? null: Converter.Convert<string>(dataRow["GoodscName"]),
                                    goodsEnName = dataRow["GoodsEnName"].ToString() == "" ? null : Converter.Convert<string>(dataRow["GoodsEnName"]),
                                    goodsValue=dataRow["GoodsValue"].ToString() == "" ? null : Converter.Convert<string>(dataRow["GoodsValue"])
                                };
                            }
                            // This return ends the whole worker, so rows after this one keep their
                            // previous result columns.
                            if (string.IsNullOrEmpty(_productUpdataDto.sku))
                            {
                                System.Windows.MessageBox.Show(Language.Get("Lang.Sku") + Language.Get("Lang.IsRequired"));
                                return;
                            }

                            // Each row is posted on its own as a one-element array, for example
                            // [{"goodsId":5,"clientId":10,"sku":"A1",...}].
                            String param = JsonConvert.SerializeObject(new List<dynamic>() { _productUpdataDto });

                            var result = DataRequest.Post<BatchResult>("/sku", param, 300000, true);
                            // RunResult "1" means success and "2" means failure. A failure stores
                            // the server message in RunResultMsg.
                            if (result.Status == "success")
                            {
                                dataRow["RunResult"] = "1";
                                dataRow["RunResultMsg"] = Language.Get("Lang.RunSuccess");
                            }
                            else
                            {
                                dataRow["RunResult"] = "2";
                                dataRow["RunResultMsg"] = result.Message;
                            }
                        }
                    }
                    return;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                    return;
                }
            };
            // Clearing the flag here re-enables the menu, delete and Save once the worker has
            // finished or thrown.
            backgroundWorker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
            {
                _isSaving = false;
            };
            backgroundWorker.RunWorkerAsync();
        }
        /// <summary>
        /// Adds ID then CLIENT_ID for every goods row with this SKU. An unknown SKU gives an empty
        /// list.
        /// </summary>
        public List<object> SelectIdByName(string sku)
        {
            Nullable<int> id = default(Nullable<int>);
            Nullable<int> client_id = default(Nullable<int>);
            List<object> list = new List<object>();
            DataTable dt = DataRequest.Query("SELECT t.id,t.client_id FROM t_goods t where t.sku=?",
                new object[] { sku }, DataColumnUtils.IsSelectedDefaultFalse, true);
            foreach (DataRow dataRow in dt.Rows)
            {
                id = new Nullable<int>(Converter.Convert<int>(dataRow["ID"].ToString()));
                client_id = new Nullable<int>(Converter.Convert<int>(dataRow["CLIENT_ID"].ToString()));
                list.Add(id);
                list.Add(client_id);
            }
            return list;
        }

        /// <summary>
        /// 删除行
        /// </summary>
        public DelegateCommand DeleteRowCommand { get; set; }
        /// <summary>
        /// Deletion follows the grid's selected cells, not the IsSelected ticks. A row with several
        /// selected cells is collected once and removed once.
        /// </summary>
        public void DeleteRow()
        {
            if (_isSaving)
            {
                return;
            }
            HashSet<DataRow> rows = new HashSet<DataRow>();
            // Without a stored grid, meaning Loaded never ran, nothing is deleted.
            var items = _dataGrid?.SelectedCells;
            if (items == null)
            {
                return;
            }
            foreach (var item in items)
            {
                var row = (item.Item as DataRowView).Row;
                if (!rows.Contains(row))
                {
                    rows.Add(row);
                }
            }

            foreach (var row in rows)
            {
                Data.Rows.Remove(row);
            }
        }
    }
}
