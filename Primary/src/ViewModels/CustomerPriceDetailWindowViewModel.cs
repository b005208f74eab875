/*
 * Edits which price list applies to each express model for one client. Client lets the user pick a
 * client through ClientSelectWindow, stores its id and name, and reloads. Query fetches that
 * client's T_CLIENT_PRICE rows through DataRequest, together with a selection column. AddLine and
 * DeleteLine edit the table. Save requires a client, a model and a price on every row, and no
 * repeated model. It then posts the client id and the rows as JSON to /client/price and closes the
 * dialog on success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.Views.WIN;
using System.Windows;

namespace Primary.ViewModels
{
    public class CustomerPriceDetailWindowViewModel : NotificationObject
    {
        public DelegateCommand QueryCommand { get; private set; }

        public DelegateCommand<Window> SaveCommand { get; private set; }

        public DelegateCommand<Window> CloseCommand { get; private set; }

        public DelegateCommand AddLineCommand { get; private set; }

        public DelegateCommand DeleteLineCommand { get; private set; }

        public DelegateCommand ClientCommand { get; private set; }


        private int? _PriceId;

        public int? PriceId
        {
            get { return this._PriceId; }
            set { this._PriceId = value; RaisePropertyChanged("PriceId"); }
        }
        
        private bool _isDisplayM;

        public bool IsDisplayM
        {
            get { return this._isDisplayM; }
            set { this._isDisplayM = value; RaisePropertyChanged("IsDisplayM"); }
        }

        private string _clientDiscountAuth;

        public string ClientDiscountAuth
        {
            get { return this._clientDiscountAuth; }
            set { this._clientDiscountAuth = value; RaisePropertyChanged("ClientDiscountAuth"); }
        }

        private DataRowView _row;

        public DataRowView Row
        {
            get { return this._row; }
            set { this._row = value; RaisePropertyChanged("Row"); }
        }

        private DataTable _dataTable;

        public DataTable DataTable
        {
            get { return this._dataTable; }
            set { this._dataTable = value; RaisePropertyChanged("DataTable"); }
        }

        public string _clientName;

        public string ClientName
        {
            get { return this._clientName; }
            set { this._clientName = value; RaisePropertyChanged("ClientName"); }
        }

        public int? _clientId;

        /// <summary>
        /// Set by Client, then used both as the query parameter and as the id in the posted body.
        /// </summary>
        public int? ClientId
        {
            get { return this._clientId; }
            set { this._clientId = value; RaisePropertyChanged("ClientId"); }
        }

        public CustomerPriceDetailWindowViewModel()
        {
            QueryCommand = new DelegateCommand(Query);

            SaveCommand = new DelegateCommand<Window>(Save);

            CloseCommand = new DelegateCommand<Window>(Close);

            AddLineCommand = new DelegateCommand(AddLine);

            DeleteLineCommand = new DelegateCommand(DeleteLine);

            ClientCommand = new DelegateCommand(Client);
        }

        public void Client()
        {
            var win = new ClientSelectWindow();
            var result = win.ShowDialog();
            // Only a true dialog result updates the client. Cancelling keeps the current client
            // and table.
            if (result == true)
            {
                ClientId = win.ClientId;
                ClientName = win.ClientName;
                Query();
            }
        }

        public void Query()
        {
            // The ? placeholder is filled from the object array that Query passes. Save later
            // reads the EXPRESS_MODEL_ID and PRICE_ID columns of this result.
            var sql = @"
                SELECT t.id,
       t.client_id,
       t.express_model_id, 
       t.price_id,
       t.create_user,
       t.create_date,
       t.modify_user,
       t.modify_date,
       t.status,
       t.memo
  FROM T_CLIENT_PRICE t  where 1=1  and t.client_id = ? 
                ";
            try
            {
                // The old table is cleared first. If the request throws, that cleared table stays
                // bound, so the grid shows no rows.
                DataTable?.Clear();
                DataTable = DataRequest.Query(sql, new object[] { ClientId }, DataColumnUtils.IsSelectedDefaultFalse, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void Close(Window win)
        {
            win.Close();
        }

        public void AddLine()
        {
            if (DataTable == null)
            {
                return;
            }
            DataRow row = DataTable.NewRow();

            DataTable.Rows.Add(row);
            // Copying through DefaultView.ToTable and assigning the copy back goes through the
            // property setter, which raises DataTable and lets the grid pick up the new row.
            DataTable = DataTable.DefaultView.ToTable();

        }

        public void DeleteLine()
        {
            if (DataTable == null)
            {
                return;
            }
            // Selected rows are collected before removal so that Rows is not modified while it is
            // being enumerated.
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
            // An empty table is refused, so saving cannot clear all of a client's assignments.
            if (DataTable == null || DataTable.Rows.Count.Equals(0))
            {
                MessageBox.Show(Language.Get("Lang.NoData"));
                return;
            }

            var rows = DataTable.Rows;
           
            if (!ClientId.HasValue)
            {
                MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Client"));
                return;
            }
            // keyMap records each delivery model so a repeated one stops the save before posting.
            Dictionary<int?, bool> keyMap = new Dictionary<int?, bool>();
            List<object> ll = new List<object>();
            // Rows are checked in order, and the first failure shows a message and returns without
            // posting anything.
            foreach (DataRow row in rows)
            {
                var expressModelId = Converter.Convert<int?>(row["EXPRESS_MODEL_ID"]);
                var priceId = Converter.Convert<int?>(row["PRICE_ID"]);

                if (!expressModelId.HasValue)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.ExpressModel"));
                    return;
                }
                if (!priceId.HasValue)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.PriceList"));
                    return;
                }
                // With two rows that both use model 3, the first row records 3 and the second row
                // stops the save.
                if (keyMap.ContainsKey(expressModelId))
                {
                    MessageBox.Show(Language.Get("Lang.Validate.Repeat", "Lang.ExpressModel"));
                    return;
                }
                keyMap[expressModelId] = true;
             


                var obj = new
                {
                    expressModelId = expressModelId,
                    priceId = priceId
                };
                ll.Add(obj);
             
            }
           
            // Posts a body of the form
            // {"id":ClientId,"dataList":[{"expressModelId":..,"priceId":..}]}.
            var postData = new
            {
                id = ClientId,
                dataList = ll
            };
            var jsonString = JsonConvert.SerializeObject(postData);

              var result =DataRequest.Post<int?>("/client/price", jsonString);
            // Only the status "success" closes the dialog. Any other status shows the server
            // message and leaves the window open for another try.
            if (result.Status == "success")
            {
                Toast.Show(Language.Get("Lang.SaveSuccess"));
                win.DialogResult = true;
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.SaveFailed")+" "+result.Message);
             }
        }

    }

}
