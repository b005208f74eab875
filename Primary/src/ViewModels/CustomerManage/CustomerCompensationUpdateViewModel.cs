/*
 * Backs a window for editing the compensation record of one client and goods pair. Query selects
 * from tt_goods_compensation by ClientId and GoodsId, keeps the returned row in Data and loads its
 * MEMO column into the editor given as the command parameter. Save depends on Query having filled
 * Data first: it takes the editor's HTML, pairs it with the queried declare value and posts both
 * to the update endpoint. Errors and validation failures are reported in message boxes rather than
 * thrown. Each property raises a change notification so that bound controls refresh.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Models;
using Smith.WPF.HtmlEditor;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Primary.ViewModels.CustomerManage
{
    public class CustomerCompensationUpdateViewModel : NotificationObject
    {
        public DelegateCommand<HtmlEditor> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand<HtmlEditor> QueryCommand { get; private set; }
        private string _contentHtml;
        private int? _clientId;
        private string _htmlEditor;
        private string _clientName;
        private string _sku;
        private string _inventoryQuantity;
        private string _totalDeclarePrice;
        private string _goodsUrl;
        private int? _goodsId;
        private HtmlEditor _editor;

        /// <summary>
        /// Holds the row returned by Query, keyed by upper-case column names as read below; Save
        /// does nothing while this is null.
        /// </summary>
        private Dictionary<string ,object> _data;

        public string ContentHtml
        {
            get => _contentHtml;
            set
            {
                _contentHtml = value;
                this.RaisePropertyChanged("ContentHtml");
            }
        }
        public int? ClientId
        {
            get => _clientId;
            set
            {
                _clientId = value;
                this.RaisePropertyChanged("ClientId");
            }
        }

        public string HtmlEditor
        {
            get => _htmlEditor;
            set
            {
                _htmlEditor = value;
                this.RaisePropertyChanged("HtmlEditor");
            }
        }

        public string ClientName
        {
            get => _clientName;
            set
            {
                _clientName = value;
                this.RaisePropertyChanged("ClientName");
            }
        }

        public string SKU
        {
            get => _sku;
            set
            {
                _sku = value;
                this.RaisePropertyChanged("SKU");
            }
        }

        public string InventoryQuantity
        {
            get => _inventoryQuantity;
            set
            {
                _inventoryQuantity = value;
                this.RaisePropertyChanged("InventoryQuantity");
            }
        }

        public string TotalDeclarePrice
        {
            get => _totalDeclarePrice;
            set
            {
                _totalDeclarePrice = value;
                this.RaisePropertyChanged("TotalDeclarePrice");
            }
        }

        public string GoodsUrl
        {
            get => _goodsUrl;
            set
            {
                _goodsUrl = value;
                this.RaisePropertyChanged("GoodsUrl");
            }
        }

        public int? GoodsId
        {
            get => _goodsId;
            set
            {
                _goodsId = value;
                this.RaisePropertyChanged("GoodsId");
            }
        }

        public HtmlEditor Editor
        {
            get => _editor;
            set
            {
                _editor = value;
                this.RaisePropertyChanged("Editor");
            }
        }

        public Dictionary<string, object> Data
        {
            get => _data;
            set
            {
                _data = value;
                this.RaisePropertyChanged("Data");
            }
        }

        /// <summary>
        /// The commands take their target control as the parameter, so the view has to pass the
        /// HtmlEditor or the Window through its command binding.
        /// </summary>
        public CustomerCompensationUpdateViewModel()
        {

            this.QueryCommand = new DelegateCommand<HtmlEditor>(this.Query);
            this.SaveCommand = new DelegateCommand<HtmlEditor>(this.Save);
            this.CloseCommand = new DelegateCommand<Window>(this.CloseWindown);
        }
        public void Query(HtmlEditor htmlEditor)
        {
            try
            {
                // Both ids are formatted straight into the SQL text, and a null id becomes empty
                // text, so both should be set before Query runs.
                string sql = string.Format(@"select t.renvorio_declare_value, t.memo
                                from tt_goods_compensation t
                                where t.client_id ={0}
                                and t.goods_id = {1}", ClientId, GoodsId);
                Data = DataRequest.QueryDictionary(sql,true);
                // A missing MEMO key or a null value throws here. The catch below reports it, and
                // the editor keeps its previous content.
                htmlEditor.ContentHtml = Data["MEMO"].ToString();
            }
            catch(Exception H)
            {
                MessageBox.Show(H.Message);
            }
            
        }
        public void Save(HtmlEditor win)
        {
            if (Data == null)
            {
                return;
            }
            try {    
                int? c = Converter.Convert<int?>(ClientId);
                int? g = Converter.Convert<int?>(GoodsId);
                string s = win.ContentHtml;
                // The declare value is sent back as it was queried and is not edited in this
                // window; a missing or null entry throws and is reported by the catch.
                var update = new { clientId = c, goodsId = g, renvorioDeclareValue = Data["RENVORIO_DECLARE_VALUE"].ToString(), memo = s };
                // Both required-field checks run before any request is made, so an empty memo
                // never reaches the server.
                if (string.IsNullOrWhiteSpace(update.renvorioDeclareValue))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.AssessedValue"));
                    return;
                }
                if (string.IsNullOrWhiteSpace(update.memo))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.EvaluationBasis"));
                    return;
                }
                // The payload is a JSON array holding one object whose keys follow the anonymous
                // type, for example
                // [{"clientId":5,"goodsId":9,"renvorioDeclareValue":"...","memo":"..."}].
                var data = JsonConvert.SerializeObject(new List<object>() { update });
                // The timeout argument works out to 300000.
                var result = DataRequest.Post<int?>("/goodsCompensation/update", data, 30000 * 10, true);

                // Only the exact status text "success" counts as success. Any other status shows
                // the failure text followed by the server's message.
                if (result.Status == "success")
                {
                    Primary.Utils.Toast.Show(Language.Get("Lang.UpdateSuccess"));
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.UpdateFailed") + result.Message);
                }
            } catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Closes whichever window the view passes as the command parameter.
        /// </summary>
        public void CloseWindown(Window win)
        {
            win.Close();
        }
    }

}
