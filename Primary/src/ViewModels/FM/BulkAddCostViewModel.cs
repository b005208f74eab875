/*
 * Backs a dialog that posts one cost type with per-waybill amounts in bulk. The constructor loads
 * the selectable cost types from configuration into Data. It also sets up DataAmount as the
 * editable grid of Number, Amount and IsSelected columns. Rows enter DataAmount through AddLine or
 * Import from an Excel file, leave through DeleteLine, and can be exported. Save turns each row
 * that has a number into a JSON item carrying CostType and posts the whole list, closing the
 * dialog with a true result when the server reports success.
 */
namespace Primary.ViewModels.FM {
    using Controls;
    using Controls.ViewModels;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;

    using Core.Proxy;

    using Export;

    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.ViewModel;
    using Microsoft.Win32;

    using NPOI.HSSF.Record;

    using Primary.Utils;
    using Primary.ViewModels.WIN;
    using Primary.Views.WIN;

    internal class BulkAddCostViewModel : NotificationObject {
        #region  

        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand DownloadTemplateCommand { get; private set; }
        public DelegateCommand ImportCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand AddLineCommand { get; private set; }
        public DelegateCommand DeleteLineCommand { get; private set; }

        #endregion

        #region  

        /// <summary>
        /// Cost-type choices, one Name row per entry of the configured list.
        /// </summary>
        private DataTable _data;
        public DataTable Data { get { return this._data; } set { this._data = value; this.RaisePropertyChanged("Data"); } }
        /// <summary>
        /// Editing grid; its IsSelected column marks the rows DeleteLine removes.
        /// </summary>
        private DataTable _dataAmount;
        public DataTable DataAmount { get { return this._dataAmount; } set { this._dataAmount = value; this.RaisePropertyChanged("DataAmount"); } }
        private string _costType;
        public string CostType { get { return this._costType; } set { this._costType = value; this.RaisePropertyChanged("CostType"); } }
        private string _apportionType;
        public string ApportionType { get { return this._apportionType; } set { this._apportionType = value; this.RaisePropertyChanged("ApportionType"); } }
        private decimal _amount;
        public decimal Amount { get { return this._amount; } set { this._amount = value; this.RaisePropertyChanged("Amount"); } }

        private string _waybillNum;
        public string WaybillNum { get { return this._waybillNum; } set { this._waybillNum = value; this.RaisePropertyChanged("WaybillNum"); } }
        #endregion



        public BulkAddCostViewModel() {
            // The config value is a single comma-separated string, so "Freight,Fuel" becomes two
            // Name rows. The query runs synchronously in the constructor, so creating the view
            // model waits for it.
            string sql = string.Format("select t.value from t_config t where t.key='cost.type'");
            string costList = DataRequest.QueryOne<string>(sql, null);
            // Split keeps empty entries, so a trailing or doubled comma adds a row for an empty
            // entry.
            string[] costlists = costList.Split(',');
            Data = new DataTable();
            Data.Columns.Add("Name", typeof(string));
            foreach (var list in costlists) {
                DataRow row = Data.NewRow();
                row["Name"] = Converter.Convert<string>(list);
                Data.Rows.Add(row);
            }


            DataAmount = new DataTable();
            DataAmount.Columns.Add("Number", typeof(string));
            DataAmount.Columns.Add("Amount", typeof(decimal));
            DataAmount.Columns.Add("IsSelected", typeof(bool));
            this.SaveCommand = new DelegateCommand<Window>(this.Save);
            this.CloseCommand = new DelegateCommand<Window>(this.CloseWindown);
            this.DownloadTemplateCommand = new DelegateCommand(this.DownloadTemplate);
            this.ImportCommand = new DelegateCommand(this.Import);
            this.ExportCommand = new DelegateCommand(this.Export);
            this.AddLineCommand = new DelegateCommand(this.AddLine);
            this.DeleteLineCommand = new DelegateCommand(this.DeleteLine);
        }

        public void AddLine() {
            DataRow newRow = DataAmount.NewRow();
            // The bool column converts the string "False" to false, so new rows start unselected.
            newRow["IsSelected"] = "False";
            DataAmount.Rows.Add(newRow);
            // Reassigning DataAmount to a copy built from its default view gives a new table
            // instance and raises DataAmount's change notification. The bound grid then reloads
            // with the new row.
            DataAmount = DataAmount.DefaultView.ToTable();
        }

        public void DeleteLine() {
            // Rows are gathered first and removed afterwards, because removing from Rows while
            // enumerating it would throw.
            List<DataRow> lis = new List<DataRow>();
            foreach (DataRow i in DataAmount.Rows) {
                // A checked bool cell prints as "True"; a false or DBNull cell does not match and
                // the row is kept.
                if (i["IsSelected"].ToString().Equals("True")) {
                    lis.Add(i);
                }
            }
            foreach (DataRow data in lis) {
                DataAmount.Rows.Remove(data);
            }
        }

        #region  
        public void Save(Window win)
        {
            // An empty grid makes Save return without any message.
            if (DataAmount.Rows.Count == 0) return;
            if (string.IsNullOrEmpty(CostType))
            {
                MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.CostType"));
                return;
            }

            List<Dictionary<string, object>> lis1 = new List<Dictionary<string, object>>();

            foreach (DataRow i in DataAmount.Rows)
            {
                // Rows with a blank number are skipped; the rows below them are still sent.
                if (string.IsNullOrWhiteSpace(Converter.Convert<string>(i["Number"]))) continue;
                Dictionary<string, object> dic2 = new Dictionary<string, object>();
                dic2.Add("costType", CostType);
                dic2.Add("amount", i["Amount"]);
                dic2.Add("waybillNum", i["Number"]);
                lis1.Add(dic2);
            }

            try
            {
                // The body is a JSON array such as
                // [{"costType":"Freight","amount":12.5,"waybillNum":"W1"}], one element per row
                // that has a number.
                string postData = Newtonsoft.Json.JsonConvert.SerializeObject(lis1);
                // Posts with a 300000 timeout argument. Only a Status of exactly "success" counts
                // as saved; otherwise the server message is appended to the failure text.
                Result<int?> result = DataRequest.Post<int?>("/fm/cost/add", postData, 300000, true);

                if (result.Status == "success")
                {
                    Utils.Toast.Show(Language.Get("Lang.SaveSuccess"));
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + result.Message);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
         
        }
      
        public void DownloadTemplate() {
            string Databasename = Language.Get("Lang.BatchAddCostTemplate");
            // The template file is looked up in an ExcelTemplate folder under the current working
            // directory, named by the localized template name. The same name is passed as the
            // download name.
            var path = Directory.GetCurrentDirectory() + string.Format("\\{0}{1}", "ExcelTemplate\\", Language.Get("Lang.BatchAddCostTemplate"));
            ExportUtils.DownloadTemplate(Databasename, path);
        }
        public void Import() {

            OpenFileDialog a = new OpenFileDialog();
            // Only .xls and .xlsx files are offered in the picker.
            a.Filter = "Excel文件|*.xls;*.xlsx";
            if (a.ShowDialog() == true)
            {
                // Maps the localized captions to the grid's column names for
                // ExcelHelper.ExcelToTable. The loop below reads the result by those column names.
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add(Language.Get("Lang.Number"), "Number");
                dic.Add(Language.Get("Lang.Money"), "Amount");
                try
                {
                    DataTable _tempData = ExcelHelper.ExcelToTable(a.FileName, dic, "");
                    // Imported rows are appended after the rows already in the grid, not replacing
                    // them.
                    for (int i = 0; i < _tempData.Rows.Count; i++)
                    {
                        DataRow row = DataAmount.NewRow();
                        row["Number"] = _tempData.Rows[i]["Number"] == null ? "" : _tempData.Rows[i]["Number"].ToString();
                        // An empty amount cell is stored as DBNull in the decimal Amount column.
                        row["Amount"] = _tempData.Rows[i]["Amount"] == null || string.IsNullOrEmpty(_tempData.Rows[i]["Amount"].ToString()) ? (object)DBNull.Value : _tempData.Rows[i]["Amount"].ToString(); ;
                        // Rows are added one at a time. If a later amount text cannot be stored in
                        // the decimal Amount column, the catch reports it and the rows already
                        // added stay in the grid.
                        DataAmount.Rows.Add(row);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Language.Get("Lang.ExcelError")+ex.Message);
                }
            }
        }


        public void Export() {
            // Export needs at least one row; otherwise only a data-required tip is shown.
            if (DataAmount == null || DataAmount.Rows.Count == 0) {
                
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
            }
            else {
                List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Number"), "Number"));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Money"), "Amount"));
                // The export window is shown modeless and reads DataAmount directly, exporting its
                // Number and Amount columns.
                ExportWindow win = new ExportWindow();
                (win.DataContext as ExportViewModel).DataSouce = this.DataAmount;
                (win.DataContext as ExportViewModel).Columns = columns;
                (win.DataContext as ExportViewModel).Name = Language.Get("Lang.BatchAddCost");
                win.Show();
            }
        }

        public void CloseWindown(Window win) {
            win.Close();
        }
        #endregion
    }
}
