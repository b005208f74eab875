/*
 * Loads customer records through DynamicDataProvider on a background worker, keeps those matching
 * the KeyWords text, and publishes them as a DataTable whose rows carry an IsSelected flag for a
 * multi-select client picker. LoadedCommand and FilterCommand both run the same load, so every
 * filter rebuilds the table from the provider's full client list. The schema built into _template
 * in the constructor is cloned by each load and read back by OK. OK collects the ticked rows into
 * the ClientSelectWindow's lists and sets its DialogResult, while Cancel only closes the window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.ComponentModel;
using Core.Proxy;
using Primary.Models;
using Microsoft.Practices.Prism.Commands;
using System.Windows;
using System.Windows.Controls;
using Primary.Data;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Views.WIN;

namespace Primary.ViewModels
{
    public class ClientSelectWindowViewModel : NotificationObject
    {
       
        public DelegateCommand LoadedCommand { get; private set; }

        public DelegateCommand FilterCommand { get; private set; }

        /// <summary>
        /// Both window commands receive the dialog itself as their parameter, so results can be
        /// written onto it.
        /// </summary>
        public DelegateCommand<ClientSelectWindow> OKCommand { get; private set; }
        public DelegateCommand<ClientSelectWindow> CancelCommand { get; private set; }

        /// <summary>
        /// Holds only the column schema; Loaded clones it, and Clone copies columns but no rows, so
        /// each load starts from an empty table of the same shape.
        /// </summary>
        private System.Data.DataTable _template;

        private DataTable _data;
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

        private string _keyWords;
        public string KeyWords
        {
            get
            {
                return _keyWords;
            }
            set
            {
                _keyWords = value;
                RaisePropertyChanged("KeyWords");
            }
        }

        private bool _isLoading;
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

        public ClientSelectWindowViewModel()
        {
            this.LoadedCommand = new DelegateCommand(Loaded);
            // Filtering reuses Loaded, so a new keyword means a full reload and rescan rather than
            // a filter over the current table.
            this.FilterCommand = new DelegateCommand(Loaded);


            this.OKCommand = new DelegateCommand<ClientSelectWindow>(OK);
            this.CancelCommand = new DelegateCommand<ClientSelectWindow>(Cancel);

            _template = new System.Data.DataTable();
            _template.Columns.Add("ID", typeof(int));
            _template.Columns.Add("NAME", typeof(string));
            _template.Columns.Add("EMAIL", typeof(string));
            _template.Columns.Add("MOBLIE_PHONE", typeof(string));
            _template.Columns.Add("MANAGER_NAME", typeof(string));
            _template.Columns.Add("CREATE_DATE", typeof(string));
            // Every row starts unticked, and this is the only column OK checks to decide which
            // clients are returned.
            _template.Columns.Add("IsSelected", typeof(bool));
        }

        public void Loaded()
        {
            // IsLoading is cleared in RunWorkerCompleted, which runs after DoWork finishes whether
            // the load succeeded or its exception was caught and shown.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (object sender, DoWorkEventArgs e) =>
            {
                try
                {
                    this.IsLoading = true;
                    System.Data.DataTable table = _template.Clone();
                    DynamicDataProvider provider = new DynamicDataProvider();
                    provider.Cache = true;
                    System.Collections.Generic.List<Primary.Models.Customer> accounts = provider.Client;
                    // A null keyword becomes "", and whitespace-only input fails the
                    // IsNullOrWhiteSpace check below, so every customer is kept.
                    string keyWord = this.KeyWords == null ? "" : this.KeyWords.Trim();
                    foreach (Primary.Models.Customer a in accounts)
                    {
                        // Null fields become "" so the IndexOf checks below can run on them.
                        string no = a.Name ?? "";
                        string email = a.Email ?? "";
                        string mobilePhone = a.MobilePhone ?? "";
                        string manager = a.ManagerName ?? "";
                        // A customer is skipped only when the keyword appears in none of the four
                        // fields. Name and manager are compared upper-cased, but email and phone
                        // as typed: keyword "ab" matches the name "AB Trading", yet would not
                        // match an email that contains only "AB".
                        if (!string.IsNullOrWhiteSpace(keyWord)
                            && ((no.ToUpper().IndexOf(keyWord.ToUpper()) < 0)
                            && (email.IndexOf(keyWord) < 0)
                            && (mobilePhone.IndexOf(keyWord)) < 0) && (manager.ToUpper().IndexOf(keyWord.ToUpper()) < 0))
                        {
                            continue;
                        }
                        DataRow row = table.NewRow();
                        row["ID"] = a.Id;
                        row["NAME"] = a.Name;
                        row["EMAIL"] = a.Email;
                        row["MOBLIE_PHONE"] = a.MobilePhone;
                        row["MANAGER_NAME"] = a.ManagerName;
                        // The column is typed string, so a present date is stored as yyyy-MM-dd
                        // text and a missing one as "".
                        row["CREATE_DATE"] = a.CreateDate == null ? "" : a.CreateDate.Value.ToString("yyyy-MM-dd");
                        row["IsSelected"] = false;
                        table.Rows.Add(row);
                    }

                    // Replacing Data swaps in a new table, so any ticks made on the previous table
                    // are dropped.
                    this.Data = table;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            };

            worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
            {
                this.IsLoading = false;
            };

            worker.RunWorkerAsync();
        }

        public void OK(ClientSelectWindow win)
        {
            // Nothing has loaded yet, so the window stays open and its result properties are
            // untouched.
            if (this.Data == null)
            {
                return;
            }
            // The lists are recreated on each call so that a repeated OK does not keep earlier
            // selections.
            win.MultipleClientId = new List<int?>();
            win.MultipleClientName = new List<string>();
            win.MultipleReturnRow = new List<DataRow>();

            foreach (DataRow row in this.Data.Rows)
            {
                int? id = Converter.Convert<int?>(row["ID"]);
                string name = Converter.Convert<string>(row["NAME"]) ?? "";
                // Any value that does not convert to true counts as unselected.
                bool isSelected = (Converter.Convert<bool?>(row["IsSelected"]) == true);

                if (isSelected)
                {
                    win.MultipleClientId.Add(id);
                    win.MultipleClientName.Add(name);
                    win.MultipleReturnRow.Add(row);
                }
            }

            // The first ticked row in table order also fills the single-selection properties; with
            // rows 2 and 5 ticked, ClientId holds row 2's ID.
            if (win.MultipleClientId.Count > 0)
            {
                win.ClientId = win.MultipleClientId[0];
                win.ClientName = win.MultipleClientName[0];
                win.ReturnRow = win.MultipleReturnRow[0];
            }
            else
            {
                win.ClientId = null;
                win.ClientName = null;
            }

            // Setting DialogResult on a window shown with ShowDialog closes it.
            win.DialogResult = true;
        }

        /// <summary>
        /// Closes without setting DialogResult, so the single and multiple results are not filled.
        /// </summary>
        public void Cancel(Window win)
        {
            try
            {
                if (win != null)
                {
                    win.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

    }
}
