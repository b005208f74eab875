/*
 * Holds a grid of cost-sharing rows and lets the user load them by batch number, add, edit and
 * remove them, then post each one to the server. Query fills the shared DataTable from a database
 * join, and Add and Modify open a CostAllocationWindow dialog and copy its values into a row.
 * Delete removes the rows whose IsSelected flag is true, and Save sends every row as its own JSON
 * request and writes the outcome into that row's RUNRESULT column. Delete, Modify and Save all do
 * nothing until Row, the grid's current selection, is set.
 */
using System;
using System.Windows;
using System.Data;
using System.Collections.Generic;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Commands;
using Core.Proxy;
using Primary.Models;
using Primary.Utils;
using Primary.Views.FM;
using Primary.Views.WIN;

using Newtonsoft.Json;

namespace Primary.ViewModels.FM
{
    class CostSharingViewModel : NotificationObject
    {
        private bool _isLoading = false;
        /// <summary>
        /// Backing table for the grid; its rows are the working set that Add, Modify and Delete
        /// change and that Save posts.
        /// </summary>
        private DataTable _dataTable;
        /// <summary>
        /// Current grid selection; Modify edits it in place, and Delete and Save return at once
        /// while it is null.
        /// </summary>
        private DataRowView _row;

        private int _id;
        private int _type;
        private int _lable;
        private string _costName;
        private string _costNo;
        private string _memo;
        private decimal _money;

        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand ModifyCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; private set; }

        public DataTable DataTable
        {
            get { return _dataTable; }
            set { _dataTable = value; RaisePropertyChanged("DataTable"); }
        }
        public bool IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; RaisePropertyChanged("IsLoading"); }
        }
        public DataRowView Row
        {
            get { return _row; }
            set { _row = value; RaisePropertyChanged("Row"); }
        }
        public int Id
        {
            get { return _id; }
            set { _id = value; RaisePropertyChanged("Id"); }
        }
        public int Type
        {
            get { return _type; }
            set { _type = value; RaisePropertyChanged("Type"); }
        }
        public int Lable
        {
            get { return _lable; }
            set { _lable = value; RaisePropertyChanged("Lable"); }
        }
        public string CostName
        {
            get { return _costName; }
            set { _costName = value; RaisePropertyChanged("CostName"); }
        }
        public string CostNo
        {
            get { return _costNo; }
            set { _costNo = value; RaisePropertyChanged("CostNo"); }
        }
        private string Memo
        {
            get { return _memo; }
            set { _memo = value; RaisePropertyChanged("Memo"); }
        }
        public decimal Money
        {
            get { return _money; }
            set { _money = value; RaisePropertyChanged("Money"); }
        }

        public CostSharingViewModel()
        {
            // Column names here are the keys every method reads and writes, so renaming one means
            // changing them all.
            DataTable = new DataTable();
            DataTable.Columns.Add("IsSelected", typeof(Boolean));
            DataTable.Columns.Add("ID", typeof(decimal));
            DataTable.Columns.Add("AMOUNT", typeof(decimal));
            DataTable.Columns.Add("COST_TYPE", typeof(string));
            DataTable.Columns.Add("WAYBILLNUM", typeof(string));
            DataTable.Columns.Add("TYPE", typeof(string));
            DataTable.Columns.Add("NUM", typeof(string));
            // Added without a type, so it is a string column; Save writes to it as "RunResult",
            // which still finds it because DataRow column lookup ignores case.
            DataTable.Columns.Add("RUNRESULT");

            QueryCommand = new DelegateCommand(Query);
            AddCommand = new DelegateCommand(Add);
            SaveCommand = new DelegateCommand<Window>(Save);
            DeleteCommand = new DelegateCommand(Delete);
            ModifyCommand = new DelegateCommand(Modify);
        }

        public void Query()
        {
            try
            {
                // With no batch number the method returns before touching the table, so rows
                // already shown stay.
                if (string.IsNullOrEmpty(CostNo))
                {
                    return;
                }

                // Single quotes are doubled so a value such as A'1 becomes 'A''1' and stays one
                // SQL literal.
                string sql = string.Format(@"
                                              select t.id, t.amount,t.name, t.type, t.num
                                              from t_merged_cost t
                                              inner join t_site_forwarding c
                                                on t.num = c.batch_num
                                                where c.batch_num = '{0}'", CostNo.Replace("'", "''"));

                DataTable dt = DataRequest.Query(sql);
                // Cleared only after the query returns, so a failing query leaves the old rows in
                // place.
                DataTable.Rows.Clear();


                foreach (DataRow row in dt.Rows)
                {
                    DataRow newRow = DataTable.NewRow();
                    // Only these four columns are filled: COST_TYPE takes the source TYPE, TYPE is
                    // always "order", and ID and IsSelected stay DBNull.
                    newRow["AMOUNT"] = Converter.Convert<decimal>(row["AMOUNT"]);
                    newRow["COST_TYPE"] = row["TYPE"].ToString();
                    newRow["TYPE"] = "order";
                    newRow["NUM"] = row["NUM"].ToString();
                    DataTable.Rows.Add(newRow);
                }



            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void Add()
        {
            CostAllocationWindow costAllocationWindow = new CostAllocationWindow();
            // Only a true result commits; false or null (the dialog closed without confirming)
            // adds nothing.
            bool? Result = costAllocationWindow.ShowDialog();
            if (Result == true)
            {
                DataRow newRow = DataTable.NewRow();

                // New rows start selected, so a later Delete removes them unless the user clears
                // the flag.
                newRow["IsSelected"] = true;

                newRow["AMOUNT"] = costAllocationWindow.Amount;
                newRow["COST_TYPE"] = costAllocationWindow.CostType;
                newRow["WAYBILLNUM"] = costAllocationWindow.WaybillNum;

                newRow["TYPE"] = costAllocationWindow.ApportionType;
                newRow["NUM"] = costAllocationWindow.CostNo;
                DataTable.Rows.Add(newRow);
            }
        }

        public void Modify()
        {
            if (Row == null) { return; }

            // Values go into the dialog through its CostAllocationViewModel, but are read back
            // after it closes through the window's own properties.
            CostAllocationWindow costAllocationWindow = new CostAllocationWindow();
            (costAllocationWindow.DataContext as CostAllocationViewModel).Amount = Converter.Convert<decimal>(Row["AMOUNT"].ToString());
            (costAllocationWindow.DataContext as CostAllocationViewModel).CostType = Row["COST_TYPE"].ToString();
            (costAllocationWindow.DataContext as CostAllocationViewModel).ApportionType = Row["TYPE"].ToString();
            (costAllocationWindow.DataContext as CostAllocationViewModel).CostNo = Row["NUM"].ToString();
            (costAllocationWindow.DataContext as CostAllocationViewModel).WaybillNum = Row["WAYBILLNUM"].ToString();

            bool? Result = costAllocationWindow.ShowDialog();

            if (Result == true)
            {
                // Writing through the DataRowView changes the underlying DataRow, so the grid
                // shows the edit without a refresh.
                Row["IsSelected"] = true;

                Row["AMOUNT"] = costAllocationWindow.Amount;
                Row["COST_TYPE"] = costAllocationWindow.CostType;
                Row["WAYBILLNUM"] = costAllocationWindow.WaybillNum;
                Row["TYPE"] = costAllocationWindow.ApportionType;
                Row["NUM"] = costAllocationWindow.CostNo;
            }
        }

        public void Delete()
        {
            if (Row == null) { return; }
            // Matches are gathered first and removed afterwards, because removing rows while
            // enumerating DataTable.Rows throws.
            List<DataRow> DeleteRow = new List<DataRow>();
            foreach (DataRow row in DataTable.Rows)
            {
                // DBNull gives an empty string and false gives "False", so only rows whose flag is
                // true are removed.
                if (row["IsSelected"].ToString().Equals("True"))
                {
                    DeleteRow.Add(row);
                }
                
            }

            foreach (DataRow each in DeleteRow)
            {
                DataTable.Rows.Remove(each);
            }

            
        }

        public void Save(Window win)
        {
            if (Row == null) { return; }
            // Every row is posted, selected or not, one request per row.
            foreach (DataRow row in DataTable.Rows)
            {
                var item = new
                {
                    costType = row["COST_TYPE"].ToString(),
                    type = row["TYPE"].ToString(),
                    amount = Converter.Convert<decimal>(row["AMOUNT"].ToString()),
                    waybillNum = row["WAYBILLNUM"].ToString(),
                    num = row["NUM"].ToString()
                };
                // The first row whose amount converts to int zero shows the message and ends Save,
                // so rows after it are not posted while rows before it keep their result.
                if (Converter.Convert<int>(item.amount) == 0)
                {
                    MessageBox.Show(Language.Get("Lang.TheAmountCannotBeLessThan0"));
                    return;
                }
                try
                {
                    string json = JsonConvert.SerializeObject(item);
                    // Timeout is 300000 ms, five minutes; the body has the keys costType, type,
                    // amount, waybillNum and num.
                    var result = DataRequest.Post<int?>("/fm/cost/share", json, timeout: 300000);
                    if (result.Status == "success")
                    {
                        // Each row records its own outcome, so after a run the grid shows which
                        // rows succeeded.
                        row["RunResult"] = Language.Get("Lang.RunSuccess");
                    }
                    else
                    {
                        row["RunResult"] = Language.Get("Lang.ExcuteFailed");
                    }
                }
                catch (Exception ex)
                {
                    // A failing request shows its message, but the loop goes on to the next row.
                    MessageBox.Show(ex.Message);
                }
            }
        }
    }
}
