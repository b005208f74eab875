/*
 * Edits a list of special discount rules that is held as a JSON array string in Special. Query
 * builds a fresh table with a description column, a weight range, three discount columns and a
 * selection column, then DataGridInit fills it from Special and scales each stored fraction by 100
 * for display. AddLine and DeleteLine edit that table in place. Save checks each row, divides the
 * discounts back by 100, writes the rows to Special as JSON and sets the window's dialog result.
 * Special has to be set before Query for existing rules to appear, and Query has to run before the
 * line commands have a table to work on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Utils;
using Newtonsoft.Json.Linq;
using Primary.Views.WIN;

namespace Primary.ViewModels
{
    public class CustomerDiscountSpecialViewModel : NotificationObject
    {
        public DelegateCommand QueryCommand { get; private set; }

        public DelegateCommand DetailCommand { get; private set; }

        /// <summary>
        /// SaveCommand and CloseCommand receive the dialog window as their parameter, so Save can
        /// set its DialogResult and Close can close it.
        /// </summary>
        public DelegateCommand<Window> SaveCommand { get; private set; }

        public DelegateCommand<Window> CloseCommand { get; private set; }

        public DelegateCommand AddLineCommand { get; private set; }

        public DelegateCommand DeleteLineCommand { get; private set; }

        public DelegateCommand ClientCommand { get; private set; }

        private DataRowView _row;

        public DataRowView Row
        {
            get { return this._row; }
            // IsReadOnly is derived from Row, so its change is raised here as well.
            set { this._row = value; RaisePropertyChanged("Row"); RaisePropertyChanged("IsReadOnly"); }
        }

        private DataTable _dataList;

        public DataTable DataList
        {
            get { return this._dataList; }
            set { this._dataList = value; RaisePropertyChanged("DataList"); }
        }

        private DataTable _dataTable;

        public DataTable DataTable
        {
            get { return this._dataTable; }
            set { this._dataTable = value; RaisePropertyChanged("DataTable"); }
        }

        private int? _id;


        public int? Id
        {
            get { return this._id; }
            set { this._id = value; RaisePropertyChanged("Id"); }
        }

        private List<Destination> _dataDes;

        /// <summary>
        /// Filled once in the constructor from DynamicDataProvider.Destination.
        /// </summary>
        public List<Destination> DataDes
        {
            get { return this._dataDes; }
            set { this._dataDes = value; RaisePropertyChanged("DataDes"); }
        }

        public bool IsReadOnly
        {
            // True while no row is set.
            get { return Row == null; }
        }

        private string _special;


        /// <summary>
        /// Holds a JSON array of objects with des, weightBegin, weightEnd, fileDiscount,
        /// pakageDiscount and waterbagDiscount, where the discounts are fractions; an empty string
        /// means there are no rules.
        /// </summary>
        public string Special
        {
            get { return this._special; }
            set { this._special = value; RaisePropertyChanged("Special"); }
        }



        public CustomerDiscountSpecialViewModel()
        {
            DynamicDataProvider dp = new DynamicDataProvider();
            DataDes = dp.Destination;
            QueryCommand = new DelegateCommand(Query);

            SaveCommand = new DelegateCommand<Window>(Save);

            CloseCommand = new DelegateCommand<Window>(Close);

            AddLineCommand = new DelegateCommand(AddLine);

            DeleteLineCommand = new DelegateCommand(DeleteLine);
        }

        public void Query()
        {

            // Each call replaces the table, so unsaved edits are discarded and the rows are
            // rebuilt from Special. Columns added by name alone default to string, so parsed
            // numbers are stored as text, and Save converts them back.
            DataTable = new DataTable();
            DataTable.Columns.Add("DES", typeof(string));
            DataTable.Columns.Add("WEIGHTBEGIN");
            DataTable.Columns.Add("WEIGHTEND");
            DataTable.Columns.Add("FILEDISCOUNT");
            DataTable.Columns.Add("PAKAGEDISCOUNT");
            DataTable.Columns.Add("WATERBAGDISCOUNT");
            DataTable.Columns.Add(DataColumnUtils.IsSelectedDefaultFalse);

            DataGridInit();
        }

        private void DataGridInit()
        {
            // A null or empty Special leaves the table with its columns but no rows.
            if (string.IsNullOrEmpty(Special))
            {
                return;
            }

            DataRow row = null;

            // Special must be a JSON array, because any other JSON value makes this cast throw.
            JArray jArray = (JArray)JsonConvert.DeserializeObject(Special);
            if (jArray != null)
            {
                foreach (JToken token in jArray)
                {
                    row = DataTable.NewRow();
                    row["DES"] = Converter.Convert<string>(token["des"]);
                    row["WEIGHTBEGIN"] = (double?)token["weightBegin"];
                    row["WEIGHTEND"] = (double?)token["weightEnd"];
                    double? fileDis = (double?)token["fileDiscount"];
                    double? pakageDis = (double?)token["pakageDiscount"];
                    double? waterbagDis = (double?)token["waterbagDiscount"];

                    // Fractions are shown as percentages, so 0.15 becomes 15. A missing discount
                    // stays null, because nullable multiplication yields null.
                    row["FILEDISCOUNT"] = fileDis * 100;
                    row["PAKAGEDISCOUNT"] = pakageDis * 100;
                    row["WATERBAGDISCOUNT"] = waterbagDis * 100;

                    DataTable.Rows.Add(row);
                }
            }
        }

        public void Close(Window win)
        {
            // Closes the window without touching Special, so the edits are dropped.
            win.Close();
        }


        public void AddLine()
        {
            DataRow row = DataTable.NewRow();

            DataTable.Rows.Add(row);
        }

        public void DeleteLine()
        {
            List<DataRow> rows = new List<DataRow>();
            foreach (DataRow row in DataTable.Rows)
            {
                if (row["IsSelected"].ToString().Equals("True"))
                {
                    rows.Add(row);
                }
            }
            foreach (var row in rows)
            {
                DataTable.Rows.Remove(row);
            }
        }


        public void Save(Window win)
        {
            // Only a null table is rejected here. An empty table serializes to "[]" and clears
            // Special.
            if (DataTable == null)
            {
                MessageBox.Show(Language.Get("Lang.NoData"));
                return;
            }
            var rows = DataTable.Rows;

            List<object> ll = new List<object>();

            // Rows are checked in order. The first invalid row shows a message and returns, which
            // leaves Special unchanged and the window open.
            foreach (DataRow row in rows)
            {

                string   des = Converter.Convert<string>(row["DES"]);

                double? weightBegin = Converter.Convert<double?>(row["WEIGHTBEGIN"]);

                double? weightEnd =  Converter.Convert<double?>(row["WEIGHTEND"]);
                double? fileDiscount = Converter.Convert<double?>(row["FILEDISCOUNT"]);
                double? pakageDiscount = Converter.Convert<double?>(row["PAKAGEDISCOUNT"]);
                double? waterbagDiscount = Converter.Convert<double?>(row["WATERBAGDISCOUNT"]);

                if (string.IsNullOrEmpty(des) )
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Des"));
                    return;
                }

                // A weight range needs at least one end, and a rule needs at least one of its
                // three discounts.
                if (!weightBegin.HasValue && !weightEnd.HasValue)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Weight"));
                    return;
                }
                if (!fileDiscount.HasValue && !pakageDiscount.HasValue && !waterbagDiscount.HasValue)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Discount"));
                    return;
                }

                // Reverses the display scaling, so 15 becomes 0.15.
                if (fileDiscount.HasValue)
                {
                    fileDiscount = fileDiscount / 100;
                }
                if (pakageDiscount.HasValue)
                {
                    pakageDiscount = pakageDiscount / 100;
                }
                if (waterbagDiscount.HasValue)
                {
                    waterbagDiscount = waterbagDiscount / 100;
                }

                // These property names match the keys that DataGridInit reads, so saved JSON loads
                // back into the same columns.
                var obj = new
                {
                    des = des,
                    weightBegin = weightBegin,
                    weightEnd = weightEnd,
                    fileDiscount = fileDiscount,
                    pakageDiscount = pakageDiscount,
                    waterbagDiscount = waterbagDiscount
                };
                ll.Add(obj);
            }

            var priceString = JsonConvert.SerializeObject(ll);

            
              // An empty list is stored as an empty string, which DataGridInit treats as having no
              // rules.
              Special = priceString == "[]" ? "" : priceString;

            // Setting DialogResult closes a window shown with ShowDialog and makes that call
            // return true.
            win.DialogResult = true;
        }

    }

}
