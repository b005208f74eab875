/*
 * Edits an existing site-forwarding bag: its header fields and its list of waybill item rows.
 * Query reads the header by BagNum into Dic and the bound properties, and loads item rows only
 * when Id is set. It also sets IsEnabled from the user's permission or the stored send status. The
 * user adds rows, removes selected ones, or stamps a batch number. Save then validates the rows
 * and header, posts everything as JSON to the update endpoint, and closes the dialog on success.
 * BagNum and Id must be set before Query runs, and Save does nothing without Id.
 */
using Core.Proxy;
using Primary.Models;
using Primary.Utils;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;

using System.Linq;

namespace Primary.ViewModels
{
    public class SiteForwardingEditViewModel : NotificationObject
    {

        private DataTable _dataTable;
        private Dictionary<String, Object> _dic;
        private string _batchNum;
        private string _sender;
        /// <summary>
        /// Editing starts enabled and stays so until Query reads a permission or send status that
        /// says otherwise.
        /// </summary>
        private bool _isEnabled = true;
        private string _bagNum;
        private string _sendSite;
        private string _receiveSite;
        private string _sendMemo;
        /// <summary>
        /// When there is no Id, Query loads no item rows and Save returns without posting.
        /// </summary>
        private Nullable<int> _id;
        /// <summary>
        /// This is a tri-state flag for the select-all box. Null stands for a mixed selection and
        /// leaves the rows untouched.
        /// </summary>
        private Nullable<bool> _IsSelectAll = false;



        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand BatchNumCommand { get; private set; }
        public DelegateCommand AddLineCommand { get; private set; }
        public DelegateCommand DeleteLineCommand { get; private set; }

        public DataTable DataTable
        {
            get { return _dataTable; }
            set { _dataTable = value; RaisePropertyChanged("DataTable"); }
        }

        public Dictionary<String, Object> Dic
        {
            get { return _dic; }
            set { _dic = value; RaisePropertyChanged("Dic"); }
        }
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; RaisePropertyChanged("IsEnabled"); }
        }
        public string BatchNum
        {
            get { return _batchNum; }
            set { _batchNum = value; RaisePropertyChanged("BatchNum"); }
        }
        public string Sender
        {
            get { return _sender; }
            set { _sender = value; RaisePropertyChanged("Sender"); }
        }

        public string BagNum
        {
            get { return _bagNum; }
            set { _bagNum = value; RaisePropertyChanged("BagNum"); }
        }
        public string SendSite
        {
            get { return _sendSite; }
            set { _sendSite = value; RaisePropertyChanged("SendSite"); }
        }
        public string ReceiveSite
        {
            get { return _receiveSite; }
            set { _receiveSite = value; RaisePropertyChanged("ReceiveSite"); }
        }
        public string SendMemo
        {
            get { return _sendMemo; }
            set { _sendMemo = value; RaisePropertyChanged("SendMemo"); }
        }

        public Nullable<int> Id
        {
            get { return _id; }
            set { _id = value; RaisePropertyChanged("Id"); }
        }

        public Nullable<bool> IsSelectAll
        {
            get { return _IsSelectAll; }
            set
            {
                _IsSelectAll = value;
                // True or false is written into the IsSelected cell of every row. Null, or a table
                // that is not loaded yet, changes no row.
                if (_IsSelectAll.HasValue && DataTable != null)
                {
                    foreach (DataRow dr in DataTable.Rows)
                    {
                        dr["IsSelected"] = value;
                    }
                }
                RaisePropertyChanged("IsSelectAll");
            }
        }

        public SiteForwardingEditViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            SaveCommand = new DelegateCommand<Window>(Save);
            CloseCommand = new DelegateCommand<Window>(Close);
            BatchNumCommand = new DelegateCommand(BatchNumLeftClick);
            AddLineCommand = new DelegateCommand(AddLine);
            DeleteLineCommand = new DelegateCommand(DeleteLine);

        }

        public void Query()
        {
            try
            {
                // A null bag number is treated as empty, and single quotes are doubled for the
                // string literal.
                string bagNum = (BagNum ?? "").Replace("'", "''");
                string where = "";
                // The condition 1!=1 matches nothing, so without an Id the item query returns no
                // rows.
                if (!Id.HasValue)
                {
                    where = "where 1!=1";
                }
                else
                {
                    where = string.Format("where t.bag_num = '{0}'", bagNum);
                }
                // The header is always read by bag number, whether or not Id is set.
                string sql1 = string.Format(
                                                          @"
                                                select t.batch_num,
                                                       t.sender,
                                                       t.send_status,
                                                       t.send_site,
                                                       t.receive_site,
                                                       t.bag_num,
                                                       t.send_memo
                                                  from t_site_forwarding t where t.bag_num='{0}'", bagNum);

                string sql2 = string.Format(
                                              @"
                                              select  
                                                        t.id,
                                                        t.bag_num,  
                                                        t.waybill_num, 
                                                        t.send_pieces,
                                                        t.receive_pieces
                                                        from  t_site_forwarding_item t {0}", where);

                if (!string.IsNullOrEmpty(sql1) && !string.IsNullOrEmpty(sql1))
                {
                    try
                    {
                        Dic = DataRequest.QueryDictionary(sql1);
                        DataTable = DataRequest.Query(sql2, DataColumnUtils.IsSelectedDefaultFalse);
                        // Header fields are copied only when a dictionary came back.
                        if (Dic != null)
                        {
                            // A user with W_SiteTransfer can always edit, whatever the send
                            // status.
                            bool isAdmin = Core.Proxy.UserPermition.HasPermition("W_SiteTransfer");

                            if (isAdmin)
                            {
                                IsEnabled = true;
                            }
                            else
                            {
                                // Status 1 enables editing and status 2 disables it. Any other
                                // value leaves IsEnabled as it was: true at first, or whatever an
                                // earlier Query set.
                                switch (Converter.Convert<Int32>(Dic["SEND_STATUS"]))
                                {
                                    case 1:
                                        IsEnabled = true;
                                        break;
                                    case 2:
                                        IsEnabled = false;
                                        break;
                                }
                            }
                            BatchNum = Converter.Convert<String>(Dic["BATCH_NUM"]);
                            Sender = Converter.Convert<String>(Dic["SENDER"]);
                            SendSite = Converter.Convert<String>(Dic["SEND_SITE"]);
                            ReceiveSite = Converter.Convert<String>(Dic["RECEIVE_SITE"]);
                            // BagNum is replaced with the value stored in the header row.
                            BagNum = Converter.Convert<String>(Dic["BAG_NUM"]);
                            SendMemo = Converter.Convert<String>(Dic["SEND_MEMO"]);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Public fields are serialized under these exact names if an instance is sent.
        /// </summary>
        public class SiteForwardingAddParam
        {
            public string batchNum;
            public string bagNum;
            public string sendSite;
            public Nullable<int> sendStatus;
            public string sender;
            public string sendMemo;
            public string receiveSite;
            public Nullable<int> receiveStatus;
            public string receiver;
            public string receiveMemo;
            public Nullable<int> receiveResult;
            public List<SiteForwardingItem> siteForwardingItems;
        }
        /// <summary>
        /// JsonConvert uses these field names as the JSON keys of the update request. Save fills
        /// only id, the header text fields and the items. The status, receive and sendDate fields
        /// go out as null.
        /// </summary>
        public class SiteForwardingUpdateParam
        {
            public Nullable<int> id;
            public string batchNum;
            public string bagNum;
            public string sendSite;
            public Nullable<int> sendStatus;
            public string sender;
            public string sendMemo;
            public string receiveSite;
            public Nullable<int> receiveStatus;
            public string receiver;
            public string receiveMemo;
            public Nullable<int> receiveResult;
            public List<SiteForwardingItem> siteForwardingItems;
            public Nullable<DateTime> sendDate;
        }
        public void Save(Window win)
        {
            // Without an Id there is no message and nothing is posted.
            if (!Id.HasValue)
            {
                return;
            }
            else
            {
                SiteForwardingUpdateParam param = new SiteForwardingUpdateParam();
                param.id = Id;
                param.batchNum = BatchNum;
                param.sender = Sender;
                param.sendSite = SendSite;
                param.receiveSite = ReceiveSite;
                param.bagNum = BagNum;
                param.sendMemo = SendMemo;
                // If no table is loaded, siteForwardingItems stays null and is serialized as null.
                if (DataTable != null)
                {
                    List<SiteForwardingItem> siteForwardingItems = new List<SiteForwardingItem>();
                    // Rows are checked in table order, and the first row missing a waybill number
                    // or send pieces stops the whole save with a prompt.
                    foreach (DataRow dr in DataTable.Rows)
                    {
                        if (string.IsNullOrWhiteSpace(Converter.Convert<String>(dr["WAYBILL_NUM"])))
                        {
                            MessageBox.Show(Language.Get("Lang.Alert.Input", "Lang.Number"));
                            return;
                        }
                        // Only emptiness is checked here. The text is converted to a nullable int
                        // below.
                        if (string.IsNullOrWhiteSpace(Converter.Convert<String>(dr["SEND_PIECES"])))
                        {
                            MessageBox.Show(Language.Get("Lang.Alert.Input", "Lang.NumberOfPiecesSent"));
                            return;
                        }
                        SiteForwardingItem siteForward = new SiteForwardingItem();
                        // Rows added by AddLine have no ID, so their id is sent as null.
                        siteForward.id = Converter.Convert<Nullable<int>>(dr["ID"]);
                        siteForward.bagNum = Converter.Convert<string>(dr["BAG_NUM"]);
                        siteForward.waybillNum = Converter.Convert<string>(dr["WAYBILL_NUM"]);
                        siteForward.sendPieces = Converter.Convert<Nullable<int>>(dr["SEND_PIECES"]);
                        siteForwardingItems.Add(siteForward);
                    }
                    param.siteForwardingItems = siteForwardingItems;
                }

                // The sender, send site and receive site are checked in that order against the
                // literal shown. The first match stops the save with a prompt to choose a value.
                // These checks run only after every row has passed.
                if (param.sender == "无")
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.Sendering"));
                    return;
                }
                else if (param.sendSite == "无")
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.SendSite"));
                    return;
                }
                else if (param.receiveSite == "无")
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.ReceiveSite"));
                    return;
                }
                try
                {
                    string sjson = JsonConvert.SerializeObject(param);
                    Result<Nullable<int>> r = DataRequest.Post<Nullable<Int32>>("/siteForwarding/update", sjson, 300000, true);
                    // The request counts as successful only when the returned status is exactly
                    // "success". Any other status shows the server message and keeps the window
                    // open.
                    if (r.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.UpdateSuccess"));
                        // Setting DialogResult on a window opened with ShowDialog closes it and
                        // returns true to the caller.
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.UpdateFailed") + " " + r.Message);
                    }

                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }


        }

        public void BatchNumLeftClick()
        {
            // The format gives 14 digits, from year down to second. Two clicks within the same
            // second produce the same value.
            BatchNum = DateTime.Now.ToString("yyyyMMddHHmmss");
        }

        public void Close(Window win)
        {
            win.Close();
        }

        public void AddLine()
        {
            // This needs the table that Query loaded. The new row gets the current bag number, and
            // its other cells are DBNull until edited.
            DataRow dr = DataTable.NewRow();
            dr["BAG_NUM"] = BagNum;
            DataTable.Rows.Add(dr);
            // Copying through DefaultView produces a new table instance, so the setter raises
            // DataTable and the bound grid refreshes. Any earlier references to rows then point
            // into the old table.
            DataTable = DataTable.DefaultView.ToTable();
        }

        public void DeleteLine()
        {
            // Matching rows are collected first, because removing rows while enumerating Rows
            // would break the enumeration.
            List<DataRow> rows = new List<DataRow>();

            foreach (DataRow dr in DataTable.Rows)
            {
                // A row is removed only when its IsSelected value equals the string "True".
                if (dr["IsSelected"].Equals("True"))
                {
                    rows.Add(dr);
                }
            }
            foreach (DataRow dr in rows)
            {
                // Removed rows are left out of the item list the next Save sends.
                DataTable.Rows.Remove(dr);
            }
        }
    }
}
