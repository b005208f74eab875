/*
 * Backs a dialog for creating or editing a client compensation agreement together with its
 * discount lines per express template. Query must run first: with no Id it builds an empty
 * three-column DiscountData, otherwise it loads the agreement's amounts and dates into the
 * properties and its discount lines into DiscountData. AddLine, DeleteLine and Save all read that
 * table. ChangeDamages recomputes Damages from the other amounts, and Client fills ClientId and
 * ClientName from a selection dialog. Save rejects repeated template codes, then posts either a
 * new agreement or an update and closes the dialog on success.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Utils;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;

namespace Primary.ViewModels.CustomerManage
{
    using Customer = Primary.Models.Customer;
    class CustomerClaimsAddViewModel : NotificationObject
    {
        public DelegateCommand AddLineCommand { get; private set; }
        public DelegateCommand DeleteLineCommand { get; private set; }
        public DelegateCommand ChangeDamagesCommand { get; private set; }
        public DelegateCommand ClientCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand<CustomerClaimsAddWindow> SaveCommand { get; private set; }

        /// <summary>
        /// Save sets this to the same DataTable instance as DiscountData, so the duplicate check in
        /// Save compares the table against itself.
        /// </summary>
        DataTable _saveData;
        public DataTable SaveData
        {
            get { return _saveData; }
            set { _saveData = value; this.RaisePropertyChanged("SaveData"); }
        }


        DataTable _discountData;
        public DataTable DiscountData
        {
            get { return _discountData; }
            set { _discountData = value; this.RaisePropertyChanged("DiscountData"); }
        }

        int? _isCanShip;
        public int? IsCanShip
        {
            get { return _isCanShip; }
            set { _isCanShip = value; this.RaisePropertyChanged("IsCanShip"); }
        }


        int? _status;
        public int? Status
        {
            get { return _status; }
            set { _status = value; this.RaisePropertyChanged("Status"); }
        }
        int? _id;
        public int? Id
        {
            get { return _id; }
            set { _id = value; this.RaisePropertyChanged("Id"); }
        }

        int? _clientId;
        public int? ClientId
        {
            get { return _clientId; }
            set { _clientId = value; this.RaisePropertyChanged("ClientId"); }
        }

        string _memo;
        public string Memo
        {
            get { return _memo; }
            set { _memo = value; this.RaisePropertyChanged("Memo"); }
        }
        string _agreement;
        public string Agreement
        {
            get { return _agreement; }
            set { _agreement = value; this.RaisePropertyChanged("Agreement"); }
        }

        string _clientName;
        public string ClientName
        {
            get { return _clientName; }
            set { _clientName = value; this.RaisePropertyChanged("ClientName"); }
        }
        string _costNo;
        public string CostNo
        {
            get { return _costNo; }
            set { _costNo = value; this.RaisePropertyChanged("CostNo"); }
        }
        DateTime? _startTime;
        public DateTime? StartTime
        {
            get { return _startTime; }
            set { _startTime = value; this.RaisePropertyChanged("StartTime"); }
        }
        DateTime? _endTime;
        public DateTime? EndTime
        {
            get { return _endTime; }
            set { _endTime = value; this.RaisePropertyChanged("EndTime"); }
        }
        decimal? _arrearsAmount;
        public decimal? ArrearsAmount
        {
            get { return _arrearsAmount; }
            set { _arrearsAmount = value; this.RaisePropertyChanged("ArrearsAmount"); }
        }
        /// <summary>
        /// These amounts start at zero rather than null, so ChangeDamages yields a number before
        /// anything is entered or loaded.
        /// </summary>
        decimal? _deductibleAmount = 0.0M;
        public decimal? DeductibleAmount
        {
            get { return _deductibleAmount; }
            set { _deductibleAmount = value; this.RaisePropertyChanged("DeductibleAmount"); }
        }
        decimal? _totalMoney=0.0M;
        public decimal? TotalMoney
        {
            get { return _totalMoney; }
            set { _totalMoney = value; this.RaisePropertyChanged("TotalMoney"); }
        }
        decimal? _compensation=0.0M;
        public decimal? Compensation
        {
            get { return _compensation; }
            set { _compensation = value; this.RaisePropertyChanged("Compensation"); }
        }
        decimal? _damages=0.0M;
        public decimal? Damages
        {
            get { return _damages; }
            set { _damages = value; this.RaisePropertyChanged("Damages"); }
        }
        public CustomerClaimsAddViewModel()
        {

            DeleteLineCommand = new DelegateCommand(DeleteLine);
            AddLineCommand = new DelegateCommand(AddLine);
            QueryCommand = new DelegateCommand(Query);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
            SaveCommand = new DelegateCommand<CustomerClaimsAddWindow>(Save);
            ClientCommand = new DelegateCommand(Client);
            ChangeDamagesCommand = new DelegateCommand(ChangeDamages);
        }

        public void ChangeDamages()
        {

            // Damages is TotalMoney plus Compensation minus DeductibleAmount, and is null if any
            // of the three is null; for example, 100 + 20 - 30 gives 90, while a cleared
            // Compensation gives null.
            decimal? c = (TotalMoney == null || Compensation == null) ? (decimal?)null : TotalMoney.GetValueOrDefault() + Compensation.GetValueOrDefault();
            var i = (c == null || DeductibleAmount == null) ? (decimal?)null : c.GetValueOrDefault() - DeductibleAmount.GetValueOrDefault();
            Damages = i;
        }


        public void Client()
        {
            // The chosen client is copied only when the dialog returns true; cancelling keeps the
            // previous ClientId and ClientName.
            ClientSelectWindow win = new ClientSelectWindow();

            if (win.ShowDialog() == true)
            {
                ClientId = win.ClientId;
                ClientName = win.ClientName;
            }
        }

        /// <summary>
        /// 增加行
        /// </summary>
        public void AddLine()
        {
            // DiscountData must already exist, which Query guarantees. IsSelected is set to false
            // because a new row would otherwise hold DBNull, whose empty ToString text makes
            // bool.Parse in DeleteLine throw.
            DataRow newRow = DiscountData.NewRow();
            newRow["IsSelected"] = false;
            DiscountData.Rows.Add(newRow);
        }

        /// <summary>
        /// 删除行
        /// </summary>
        public void DeleteLine()
        {
            // Selected rows are gathered first and removed afterwards, because removing rows from
            // the collection while enumerating it would throw.
            List<DataRow> lists = new List<DataRow>();
            foreach (DataRow i in DiscountData.Rows)
            {
                // Every row needs IsSelected holding true or false. Any other text makes
                // bool.Parse throw before the removal loop, so nothing is removed.
                if (bool.Parse(i["IsSelected"].ToString()))
                {
                    lists.Add(i);
                }
            }
            foreach (DataRow t in lists)
            {
                DiscountData.Rows.Remove(t);
            }
        }

        public void Query()
        {
            // Without an Id the dialog is for a new agreement. Only an empty discount table with
            // the columns that AddLine and Save use is built, and nothing is fetched.
            if (!Id.HasValue)
            {
                DiscountData = new DataTable();
                DiscountData.Columns.Add("IsSelected", typeof(bool));
                DiscountData.Columns.Add("EXPRESS_MODEL_CODE", typeof(string));
                DiscountData.Columns.Add("DISCOUNT", typeof(string));
                return;
            }
            //查询出赔偿协议信息
            string sqlWhereChild = "";
            // Id is formatted into the Client_id filter of the agreement table.
            string sqlChild = string.Format(@"SELECT * FROM tt_compensation_agreement t where t.Client_id={0}", Id);
            DataTable skuListChild = DataRequest.Query(sqlChild, true);
            // Each returned row overwrites the same properties, so with several rows the last one
            // wins, and with no rows the current values stay.
            foreach (DataRow ii in skuListChild.Rows)
            {
                TotalMoney = Core.Proxy.Converter.Convert<decimal?>(ii["TOTAL_AMOUNT"].ToString());
                Damages = Core.Proxy.Converter.Convert<decimal?>(ii["PC_AMOUNT"].ToString());
                Compensation = Core.Proxy.Converter.Convert<decimal?>(ii["BC_AMOUNT"].ToString());
                DeductibleAmount = Core.Proxy.Converter.Convert<decimal?>(ii["DEDUCTION_AMOUNT"].ToString());
                ArrearsAmount = Core.Proxy.Converter.Convert<decimal?>(ii["ARREARS_AMOUNT"].ToString());
                // The dates are converted from the raw cell values, while the other fields are
                // converted from their ToString text.
                StartTime = Core.Proxy.Converter.Convert<DateTime?>(ii["DEDUCTION_BEGIN_DATE"]);
                EndTime = Core.Proxy.Converter.Convert<DateTime?>(ii["DEDUCTION_END_DATE"]);
                Memo = ii["MEMO"].ToString();
                Status = Core.Proxy.Converter.Convert<int?>(ii["STATUS"].ToString());
                IsCanShip = Core.Proxy.Converter.Convert<int?>(ii["IS_CAN_SHIP"].ToString());
            }

            sqlWhereChild = string.Format("select t.express_model_code,t.discount from tt_compensation_discount t where t.client_id={0}", Id);
            // This replaces the whole discount table, so lines added before the query are dropped.
            DiscountData = DataRequest.Query(sqlWhereChild, DataColumnUtils.IsSelectedDefaultFalse, true);
        }
        public void Save(Views.CustomerManage.CustomerClaimsAddWindow win)
        {
            List<object> ll = new List<object>();
            if (DiscountData != null)
            {
                // Each row's EXPRESS_MODEL_CODE is compared with every later row. The first repeat
                // shows the NoRepeat alert and returns before anything is posted; for codes A, B,
                // A, the check at row 0 finds the match at row 2.
                SaveData = DiscountData;

                //循环遍历快递模板和折扣dt
                for (int i = 0; i < DiscountData.Rows.Count; i++)
                {
                    //得到当前行的快递模板代码和折扣
                    var itemMode = new { expressModelCode = DiscountData.Rows[i]["EXPRESS_MODEL_CODE"].ToString(), discount = DiscountData.Rows[i]["DISCOUNT"].ToString() };
                    //从下一行的快递模板代码开始循环
                    for (int j = i + 1; j < SaveData.Rows.Count; j++)
                    {
                        //如果相等就提升弹出框
                        if (SaveData.Rows[j]["EXPRESS_MODEL_CODE"].ToString() == itemMode.expressModelCode)
                        {
                           

                            MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.NoRepeat"));
                            return;
                        }
                    }
                    // Each line goes into the detail list as its template code and discount, both
                    // as strings.
                    ll.Add(itemMode);
                }
            }
            // A null Id means a new agreement, posted as a one-element list to the batch add
            // endpoint with status fixed at 1. Otherwise the agreement is posted as a single
            // object to the update endpoint, keeping the loaded Status.
            if (Id == null)
            {
                var itemMode = new { clientId = ClientId, totalAmount = TotalMoney, pcAmount = Damages, bcAmount = Compensation, deductionAmount = DeductibleAmount, deductionBeginDate = Core.Proxy.Converter.Convert<DateTime?>(StartTime), deductionEndDate = Core.Proxy.Converter.Convert<DateTime?>(EndTime), memo = Memo, status = 1,arrearsAmount=ArrearsAmount,isCanShip=IsCanShip, detailData = ll };
                // The client check runs after the payload is built but before the request, so a
                // ClientId that converts to blank text stops the save with a required-field alert.
                if (string.IsNullOrWhiteSpace(Core.Proxy.Converter.Convert<string>(ClientId)))
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Required", "Lang.ClientName"));
                    return;
                }
                string SendDataJson = JsonConvert.SerializeObject(new List<object>() { itemMode });
                Result<int?> result = DataRequest.Post<int?>("/compensationAgreement/addBatch", SendDataJson, 300000, true);

                if (result.Status == "success")
                {
                    Toast.Show(Core.Proxy.Language.Get("Lang.SaveSuccess"));
                    // Setting DialogResult on the modal window closes it and makes ShowDialog
                    // return true. On failure the window stays open and the server message is
                    // appended to the alert.
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.SaveFailed") + result.Message);
                }
            }
            else
            {
                //修改赔偿协议
                var itemMode = new { id = Id, totalAmount = TotalMoney, pcAmount = Damages, bcAmount = Compensation, deductionAmount = DeductibleAmount, deductionBeginDate = StartTime, deductionEndDate = EndTime, memo = Memo, status = Status,arrearsAmount=ArrearsAmount,isCanShip=IsCanShip, detailData = ll };
                // The update path checks Id rather than ClientId, but shows the same client-name
                // alert text.
                if (string.IsNullOrWhiteSpace(Core.Proxy.Converter.Convert<string>(Id)))
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.Required", "Lang.ClientName"));
                    return;
                }
                List<object> SendDataJsonList = new List<object>();
                SendDataJsonList.Add(itemMode);
                string SendDataJson = JsonConvert.SerializeObject(itemMode);
                Result<int?> result = DataRequest.Post<int?>("/compensationAgreement/update", SendDataJson, 300000, true);

                if (result.Status == "success")
                {
                    Toast.Show(Core.Proxy.Language.Get("Lang.SaveSuccess"));
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.SaveFailed") + result.Message);
                }
            }
           
        }

        /// <summary>
        /// Returns the Id of the first customer whose Name equals name, converted to int?, or null
        /// when no customer matches.
        /// </summary>
        public int? SelectIdByName(string name)
        {
            if (ClientData == null)//如果items为空，则调用动态数据获取类，获取客户模板临时变量
            {
                // The customer list is fetched once and cached in ClientData for later calls.
                ClientData = new DynamicDataProvider().Client;
            }
            if (ClientData?.Where(i => i.Name == (name ?? "")).ToArray().Length < 0)//如果批量客户模板的名称不等于传过来的名称
            {
                return null;
            }
            var items = ClientData.Where(i => i.Name == name).ToArray();//得到批量客户模板Name等于传过来的名称数据
            if(items.Count()>0)//如果对象大于0
            {
                return Core.Proxy.Converter.Convert<int?>(items[0].Id);//id赋值给Id
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Cache used by SelectIdByName; it stays empty until that method's first call.
        /// </summary>
        List<Customer> ClientData;

        /// <summary>
        /// Closes without setting DialogResult, so a modal ShowDialog returns false.
        /// </summary>
        public void CloseWindown(Window win)
        {
            win.Close();
        }
    }
}
