/*
 * View model for a dialog that looks up an order by a scanned number, lets the user pick a client
 * and a destination country, loads the product channels that serve that country, and submits an
 * automatic FBA order request. QueryOrderbyNum fills the order, client, destination, reference and
 * channel fields from the order tables and reports through IsUpdate whether a match was found.
 * SelectDes filters the country list kept in SaveDataDes into DataDes by the typed text and opens
 * the drop-down, and DesSelectionChanged then reloads ExpressModels for the chosen ConsigneeDes.
 * Add checks the required fields, sends everything through AutoAddFbaOrder and sets the window's
 * DialogResult to true.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using Core.Proxy;

namespace Primary.ViewModels.Operate
{
    class AutoAddOrderWindowViewModel : NotificationObject
    {
        //绑定ClientCommand命令
        public DelegateCommand ClientCommand { get; private set; }

        public DelegateCommand QueryCommand { get; private set; }

        public DelegateCommand DesSelectionChangedCommand { get; private set; }

        public DelegateCommand SelectDesCommand { get; private set; }

        public DelegateCommand<AutoAddOrderWindow> SaveCommand { get; private set; }

        public DelegateCommand<Window> CloseCommand { get; private set; }

        /// <summary>
        /// Has three states: null until a lookup runs, true after QueryOrderbyNum copies a matching
        /// order, and false when the number is blank, no order matches or the query throws.
        /// </summary>
        private bool? _isUpdate;

        public bool? IsUpdate
        {
            get { return _isUpdate; }
            set
            {
                _isUpdate = value;
                this.RaisePropertyChanged("IsUpdate");
            }
        }
        private string _clientName;

        public string ClientName
        {
            set
            {
                _clientName = value;
                this.RaisePropertyChanged("ClientName");
            }
            get { return _clientName; }
        }

        /// <summary>
        /// Set only by QueryOrderbyNum and passed unchanged to AutoAddFbaOrder. A lookup that finds
        /// nothing leaves the value from an earlier match in place.
        /// </summary>
        private long? _orderId;

        public long? OrderId
        {
            get { return _orderId; }
            set
            {
                _orderId = value;
                this.RaisePropertyChanged("OrderId");
            }
        }
        private int? _clientId;

        public int? ClientId
        {
            set
            {
                _clientId = value;
                this.RaisePropertyChanged("ClientId");
            }
            get { return _clientId; }
        }

        /// <summary>
        /// Country code of the receiver. DesSelectionChanged matches it against T_COUNTRY.CODE, and
        /// QueryOrderbyNum fills it from the order's DES column.
        /// </summary>
        private string _consigneeDes;

        public string ConsigneeDes
        {
            get { return _consigneeDes; }
            set
            {
                _consigneeDes = value;
                this.RaisePropertyChanged("ConsigneeDes");
            }
        }

        private string _productChannelCode;

        public string ProductChannelCode
        {
            get { return _productChannelCode; }
            set
            {
                _productChannelCode = value;
                this.RaisePropertyChanged("ProductChannelCode");
            }
        }


        private string _referenceNo;

        public string ReferenceNo
        {
            get { return _referenceNo; }
            set
            {
                _referenceNo = value;
                this.RaisePropertyChanged("ReferenceNo");
            }
        }

        private string _fbaNum;

        public string FbaNum
        {
            get { return _fbaNum; }
            set
            {
                _fbaNum = value;
                this.RaisePropertyChanged("FbaNum");
            }
        }

        private string _packingListNum;
        /// <summary>
        /// 装箱单编號
        /// </summary>
        public string PackingListNum
        {
            get { return _packingListNum; }
            set
            {
                _packingListNum = value;
                this.RaisePropertyChanged("PackingListNum");
            }
        }

        #region 收件人国家
        /// <summary>
        /// List bound to the country drop-down. SelectDes replaces it with filtered lists, while
        /// SaveDataDes keeps the full list as the source for each new search.
        /// </summary>
        private List<Country> _dataDes;

        public List<Country> DataDes
        {
            get { return _dataDes; }
            set
            {
                this._dataDes = value;
                this.RaisePropertyChanged("DataDes");
            }
        }
        private bool _isDropDownOpen;

        public bool IsDropDownOpen
        {
            get { return _isDropDownOpen; }
            set
            {
                _isDropDownOpen = value;
                this.RaisePropertyChanged("IsDropDownOpen");
            }
        }
        #region 保存原始数据
        private List<Country> _saveDataDes;

        public List<Country> SaveDataDes
        {
            get { return _saveDataDes; }
            set
            {
                _saveDataDes = value;
                this.RaisePropertyChanged("SaveDataDes");
            }
        }

        private ObservableCollection<ProductModel> _expressModels;

        public ObservableCollection<ProductModel> ExpressModels
        {
            get { return _expressModels; }
            set
            {
                _expressModels = value;
                this.RaisePropertyChanged("ExpressModels");
            }
        }
        #endregion
        /// <summary>
        /// Text typed into the country box. SelectDes filters on it, and Add refuses to save while
        /// it is blank.
        /// </summary>
        private string _des;

        public string Des
        {
            get { return _des; }
            set
            {
                _des = value;
                this.RaisePropertyChanged("Des");
            }
        }

        #endregion
        public AutoAddOrderWindowViewModel()
        {
            SelectDesCommand = new DelegateCommand(SelectDes);
            DesSelectionChangedCommand = new DelegateCommand(DesSelectionChanged);
            SaveCommand = new DelegateCommand<AutoAddOrderWindow>(Add);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
            ClientCommand = new DelegateCommand(Client);
            // The country list is loaded once for display and once as the unfiltered copy used by
            // SelectDes.
            DataDes = new DynamicDataProvider().Country;
            SaveDataDes = new DynamicDataProvider().Country;
            QueryCommand = new DelegateCommand(QueryOrderbyNum);
        }

        /// <summary>
        /// 客戶查詢
        /// </summary>
        public void Client()
        {
            try
            {
                ClientSelectWindow win = new ClientSelectWindow();
                // The client is copied only when the picker closes with a true result. Cancelling
                // keeps the previous client.
                if (win.ShowDialog() == true)
                {
                    ClientId = Converter.Convert<int?>(win.ClientId);
                    ClientName = win.ClientName;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #region 选择收件人国家
        private void SelectDes()
        {
            try
            {
                // Blank search text restores the full country list.
                if (string.IsNullOrWhiteSpace(Des))
                {
                    DataDes = this.SaveDataDes;
                }
                else
                {
                    char[] chars = Des.ToCharArray();
                    // The filter is reassigned once for each character, so the class of the last
                    // character decides it. For "中A", the Chinese-name filter runs first and is
                    // then replaced by the code/English-name filter.
                    for (int i = 0; i < chars.Length; i++)
                    {
                        // U+4E00 to U+9FBB lies in the CJK unified ideograph range, so such
                        // characters switch the search to the Chinese name.
                        if (chars[i] >= Convert.ToInt32('\u4E00') && chars[i] <= Convert.ToInt32('\u9FBB'))
                        {

                            // Matches the whole untrimmed text as a substring of the Chinese name.
                            DataDes = SaveDataDes.Where(p => p.Cname.Contains(Des)).ToList();
                        }
                        else
                        {
                            // Entries with an empty Code are skipped. The code is compared with
                            // the trimmed, upper-cased text, and the English name with the trimmed
                            // text as typed. Typing "us" therefore matches code "US", while the
                            // English-name test stays case-sensitive.
                            DataDes = SaveDataDes.Where(P => !string.IsNullOrEmpty(P.Code)
                           && (P.Code.Contains(Des.ToUpper().Trim()) || P.Ename.Contains(Des.Trim()))
                            ).ToList();
                        }
                    }

                }
                // The drop-down opens in every branch, including when the full list is restored.
                IsDropDownOpen = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// 收件人改变触发方法
        /// </summary>
        private void DesSelectionChanged()
        {
            // With no country selected nothing is queried and the current channel list stays as it
            // is.
            if (string.IsNullOrEmpty(ConsigneeDes))
            {
                return;
            }
            try
            {
                // Selects active channels (STATUS=1) that have an active channel-country link to
                // the country whose code equals ConsigneeDes. EscapeSql runs before the code is
                // placed in the literal.
                var s = DataRequest.Query($@"SELECT T.ID,
                            T.CODE,
                            T.NAME,
                            T.DELIVERY_TYPE
                        FROM T_PRODUCT_CHANNEL T
                        WHERE T.STATUS=1 AND T.ID IN
                         (SELECT DISTINCT PC.PRODUCT_CHANNEL_ID FROM T_PRODUCT_CHANNEL_COUNTRY PC
                         LEFT JOIN T_COUNTRY C ON  C.ID=PC.COUNTRY_ID WHERE PC.STATUS=1 AND  C.CODE = '{EscapeSql(ConsigneeDes)}' ) ");
                if (s != null && s.Rows.Count > 0)
                {
                    // A new collection is assigned rather than cleared, so the setter raises
                    // ExpressModels and the view rebinds.
                    ExpressModels = new ObservableCollection<ProductModel>();
                    foreach (DataRow dr in s.Rows)
                    {
                        // When the DELIVERY_TYPE cell reads as null, it falls back to 1.
                        ProductModel pm = new ProductModel
                        {
                            Id = Converter.Convert<int?>(dr["ID"] == null ? null : dr["ID"]),
                            Code = Converter.Convert<string>(dr["CODE"] == null ? "" : dr["CODE"]),
                            Name = Converter.Convert<string>(dr["NAME"] == null ? "" : dr["NAME"]),
                            DeliveryType = Converter.Convert<int?>(dr["DELIVERY_TYPE"] == null ? 1 : dr["DELIVERY_TYPE"]),
                        };
                        ExpressModels.Add(pm);
                    }
                }
                else
                {
                    // Assigning an empty list removes channels left over from the previous country
                    // before the message is shown.
                    ExpressModels = new ObservableCollection<ProductModel>();
                    MessageBox.Show(Language.Get("Lang.Msg.ExpressModelIsEmpty"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        public void CloseWindown(Window win)
        {
            win.Close();
        }

        private void Add(AutoAddOrderWindow win)
        {
            try
            {
                // Checks run in this order and stop at the first failure. ClientId and
                // ProductChannelCode are not checked here.
                if (string.IsNullOrWhiteSpace(Des))
                {
                    MessageBox.Show(Language.Get("Lang.Des") + Language.Get("Lang.Msg.Empty"));
                    return;
                }
                if (string.IsNullOrWhiteSpace(FbaNum))
                {
                    MessageBox.Show(Language.Get("Lang.FbaNum") + Language.Get("Lang.Msg.Empty"));
                    return;
                }
                if (string.IsNullOrWhiteSpace(PackingListNum))
                {
                    MessageBox.Show(Language.Get("Lang.Msg.CheckOrderMsg2"));
                    return;
                }

                // IsAutoAdd holds whether the server reported success. DialogResult is set to true
                // either way, so the caller must read IsAutoAdd to learn the outcome.
                win.IsAutoAdd = AutoAddFbaOrder(OrderId, ClientId, ProductChannelCode, FbaNum, ConsigneeDes, ReferenceNo, PackingListNum);
                win.DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 按单号查询订单
        /// </summary>
        public void QueryOrderbyNum()
        {
            // A blank number only sets IsUpdate false. The fields from a previous lookup are kept.
            if (string.IsNullOrWhiteSpace(FbaNum))
            {
                IsUpdate = false;
                return;
            }
            try
            {
                // The number is upper-cased and then quote-escaped. Each column is compared
                // through UPPER, so the match ignores case across the reference, waybill, FBA and
                // tracking numbers.
                string fbaNum = EscapeSql(FbaNum.ToUpper());
                Dictionary<string, object> dic = DataRequest.QueryDictionary($@"SELECT O.ID,
                                                    C.NAME AS CLIENT_NAME,
                                                    O.CLIENT_ID,
                                                    O.REFER_NUM,
                                                    O.DES,
                                                    O.FBA_WAREHOUSING_CODE,
                                                    O.EXPRESS_MODEL_CODE AS PRODUCT_CHANNEL_CODE
                                                    FROM T_ORDER O
                                                    LEFT JOIN T_CLIENT C ON C.ID=O.CLIENT_ID
                                                    WHERE 1 = 1
                                                   AND(UPPER(O.REFER_NUM) = '{fbaNum}'
                                                        OR UPPER(O.WAYBILL_NUM) = '{fbaNum}'
                                                        OR UPPER(O.FBA_NUM) = '{fbaNum}'
                                                        OR UPPER(O.TRACKING_NUM) = '{fbaNum}' )");

                // A missing result or a null ID counts as not found.
                if (dic == null || Converter.Convert<long?>(dic["ID"]) == null)
                {
                    IsUpdate = false;
                    return;
                }
                OrderId = Converter.Convert<long?>(dic["ID"] == null ? null : dic["ID"]);
                ClientName = Converter.Convert<string>(dic["CLIENT_NAME"] == null ? null : dic["CLIENT_NAME"]);
                ClientId = Converter.Convert<int?>(dic["CLIENT_ID"] == null ? null : dic["CLIENT_ID"]);
                ConsigneeDes = Converter.Convert<string>(dic["DES"] == null ? null : dic["DES"]);
                ReferenceNo = Converter.Convert<string>(dic["REFER_NUM"] == null ? "" : dic["REFER_NUM"]);
                ProductChannelCode = Converter.Convert<string>(dic["PRODUCT_CHANNEL_CODE"] == null ? null : dic["PRODUCT_CHANNEL_CODE"]);
                // Set only after every field has been copied, so a binding on IsUpdate sees the
                // full order.
                IsUpdate = true;
            }
            catch (Exception ex)
            {
                // The exception is not shown. The failure shows only as IsUpdate being false.
                IsUpdate = false;
            }
        }

        private static string EscapeSql(string value)
        {
            // Doubles each single quote so the value stays inside a quoted SQL literal, e.g.
            // O'Neil becomes O''Neil. Null is passed through.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// FBA自动操作
        /// </summary>
        public static bool AutoAddFbaOrder(long? orderId, int? clientId, string productChannelCode, string fbaNum, string consigneeDes, string referenceNo, string packingListNum)
        {
            // Sends the seven values as one JSON object to /order/autoAddOrder with a timeout
            // argument of 300000. It returns true only when the response Status is "success", and
            // false for any other status or any exception.
            try
            {
                // Null arguments are serialized as JSON null. The keys "des" and "referNum" carry
                // the consignee country and reference number.
                Dictionary<string, object> postParam = new Dictionary<string, object>
                {
                    { "orderId", orderId},
                    { "clientId" , clientId },
                    { "productChannelCode" ,productChannelCode },
                    { "fbaNum" , fbaNum },
                    { "des" , consigneeDes },
                    { "referNum" , referenceNo},
                    { "packingListNum"  ,packingListNum},
                };

                string postData = JsonConvert.SerializeObject(postParam);
                var rv = DataRequest.Post<int?>("/order/autoAddOrder", postData, 300000);
                if (rv.Status == "success")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
