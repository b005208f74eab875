/*
 * Edits the extra costs attached to one order and keeps a running total that also counts the
 * service provider bill amounts for that order's waybill. Query reads OrderId, loads the order
 * header into Dic, the provider amounts into ServiceProviderData and the order's cost rows into
 * Data, and then recomputes TotalCost. AddLine, DeleteLine and row selection change Data, and each
 * one ends by calling ComputingCosts, so TotalCost follows every edit. Save turns the rows of Data
 * into a JSON list and posts it, closing the dialog through DialogResult only when the server
 * reports success.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Primary.Utils;
using System.Windows;
using Primary.Data;

namespace Primary.ViewModels.FM
{
    class CostInfoViewModel : NotificationObject
    {
        public DelegateCommand AddLineCommand { get; private set; }
        public DelegateCommand DeleteLineCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand RowSelectedCommand { get; private set; }
        /// <summary>
        /// Holds the editable cost rows the grid binds to; code that builds a new table assigns it
        /// through the property so the change notification fires, rather than replacing the field
        /// directly.
        /// </summary>
        private DataTable _data = null;
        public DataTable Data
        {
            get { return _data; }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }
        /// <summary>
        /// The fixed part of the total: provider bill items matched to the order by waybill number,
        /// reloaded by Query and summed by ComputingCosts.
        /// </summary>
        private DataTable _serviceProviderData = null;
        public DataTable ServiceProviderData
        {
            get { return _serviceProviderData; }
            set
            {
                _serviceProviderData = value;
                RaisePropertyChanged("ServiceProviderData");
            }
        }
        /// <summary>
        /// Column-to-value map of the order header row that Query fetches (waybill number, transfer
        /// number, total amount).
        /// </summary>
        private Dictionary<string, object> _dic;
        public Dictionary<string, object> Dic
        {
            get { return _dic; }
            set
            {
                _dic = value;
                RaisePropertyChanged("Dic");
            }
        }
        private string _wayBillNumber;
        public string WayBillNumber
        {
            get { return _wayBillNumber; }
            set
            {
                _wayBillNumber = value;
                RaisePropertyChanged("WayBillNumber");
            }
        }
        private string _costType;
        public string CostType
        {
            get { return _costType; }
            set
            {
                _costType = value;
                RaisePropertyChanged("CostType");
            }
        }
        private string _apportionType;
        public string ApportionType
        {
            get { return _apportionType; }
            set
            {
                _apportionType = value;
                RaisePropertyChanged("ApportionType");
            }
        }
        private decimal _amount;
        public decimal Amount
        {
            get { return _amount; }
            set
            {
                _amount = value;
                RaisePropertyChanged("Amount");
            }
        }
        private decimal? _totalCost;
        public decimal? TotalCost
        {
            get { return _totalCost; }
            set
            {
                _totalCost = value;
                RaisePropertyChanged("TotalCost");
            }
        }
        /// <summary>
        /// Key for both Query and Save; while it is null, Query returns without loading anything.
        /// </summary>
        private int? _orderId;
        public int? OrderId
        {
            get { return _orderId; }
            set
            {
                _orderId = value;
                RaisePropertyChanged("OrderId");
            }
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public CostInfoViewModel()
        {
            string costTypeSql = String.Format("select t.value from t_config t where t.key='cost.type'");
            string costTypeValue = DataRequest.QueryOne<string>(costTypeSql, null);
            // Split is called on the query result with no null check, so the cost.type config row
            // must exist or construction throws a NullReferenceException.
            string[] costTypes = costTypeValue.Split(',');
            this.Data = new DataTable();
            this.Data.Columns.Add("Name", typeof(String));
            foreach (var cost in costTypes)
            {
                DataRow row = this.Data.NewRow();
                row["Name"] = Converter.Convert<String>(cost);
                this.Data.Rows.Add(row);
            }
            this.Data = new DataTable();
            this.Data.Columns.Add("CostType", typeof(String));
            this.Data.Columns.Add("Amount", typeof(decimal));
            this.Data.Columns.Add("IsSelected", typeof(bool));

            this.ServiceProviderData = new DataTable();

            this.Data = new DataTable();
            this.Data.Columns.Add("ServiceProviderName", typeof(String));
            this.Data.Columns.Add("ServiceProviderAmount", typeof(decimal));
            this.Data.Columns.Add("IsSelected", typeof(bool));

            // The commands are created after both tables exist, so a command fired right after
            // construction finds both tables already created.
            QueryCommand = new DelegateCommand(Query);
            SaveCommand = new DelegateCommand<Window>(Save);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
            AddLineCommand = new DelegateCommand(AddLine);
            DeleteLineCommand = new DelegateCommand(DeleteLine);
            RowSelectedCommand = new DelegateCommand(ComputingCosts);
        }
        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            // A missing order id stops the query before any SQL is built, and the tables keep
            // their current contents.
            if (string.IsNullOrEmpty(Converter.Convert<string>(OrderId))) { return; }
            String sql_1 = String.Format(@"select o.waybill_num,o.transfer_num,o.total_amount from t_order o where o.id='{0}'",OrderId);
            this.Dic = DataRequest.QueryDictionary(sql_1, null, true);

            String sql_2 = String.Format(@"select tp.name                     service_provider_name,
                                                                   pbi.service_provider_amount service_provider_amount
                                                              from t_service_provider_bill_item pbi,
                                                                   t_order o,
                                                                   (select pb.id, sp.name
                                                                      from t_service_provider_bill pb
                                                                      left join t_service_provider sp
                                                                        on pb.service_provider_id = sp.id) tp
                                                             where pbi.bill_id = tp.id
                                                               and pbi.waybill_num = o.waybill_num
                                                               and o.id={0}", OrderId);
            // Each result gets an IsSelected column through
            // DataColumnUtils.IsSelectedDefaultFalse; on Data this is the column DeleteLine
            // checks.
            ServiceProviderData = DataRequest.Query(sql_2, DataColumnUtils.IsSelectedDefaultFalse, true);

            String sql_3 = String.Format(@"select t.order_id,t.cost_type,t.amount from t_cost t where t.order_id={0}",OrderId);
            // The cost query returns order_id, cost_type and amount, but later code reads them as
            // COST_TYPE, Amount and AMOUNT. This works because DataTable looks up a column name
            // without regard to case when no two columns differ only in case.
            this.Data = DataRequest.Query(sql_3, DataColumnUtils.IsSelectedDefaultFalse, true);

            // Runs only after both tables have been replaced, because the total reads from each of
            // them.
            ComputingCosts();
        }
        /// <summary>
        /// 添加行
        /// </summary>
        public void AddLine()
        {
            // The new row starts with null cells; ComputingCosts counts its null amount as zero,
            // and Save skips the row until a cost type is entered.
            DataRow row = this.Data.NewRow();
            this.Data.Rows.Add(row);
            // ToTable copies the rows into a new table, and assigning that table through Data
            // raises the change notification, so the bound grid shows the new row.
            this.Data = this.Data.DefaultView.ToTable();
            ComputingCosts();
        }
        /// <summary>
        /// 删除行
        /// </summary>
        public void DeleteLine()
        {
            // Rows are collected first and removed in a second loop, because removing from Rows
            // while enumerating it throws InvalidOperationException.
            List<DataRow> ds = new List<DataRow>();
            foreach (DataRow dr in this.Data.Rows)
            {
                if(dr["IsSelected"].Equals("True"))
                {
                    ds.Add(dr);
                }
            }
            foreach (DataRow dr1 in ds)
            {
                this.Data.Rows.Remove(dr1);
            }
            // Deletion happens only in memory; the stored costs change only on the next Save.
            ComputingCosts();
        }
        /// <summary>
        /// 保存方法
        /// </summary>
        public void Save(Window win) {
            List<Dictionary<string, object>> models = new List<Dictionary<string, object>>();
            // When no rows are left, one entry with a null cost type and amount is still sent, so
            // the posted list is not empty and still carries the order id.
            if (this.Data.Rows.Count == 0)
            {
                Dictionary<string, object> model = new Dictionary<string, object>();
                model.Add("orderId", OrderId);
                model.Add("costType", null);
                model.Add("amount", null);
                models.Add(model);
            }
            else
            {
                // If every row has a blank cost type, this loop adds nothing and an empty JSON
                // array is posted.
                foreach (DataRow row in Data.Rows)
                {
                    // Rows with a blank cost type are skipped; every other row is still saved.
                    if (string.IsNullOrWhiteSpace(Core.Proxy.Converter.Convert<String>(row["COST_TYPE"]))) { continue; }
                    Dictionary<string, object> model = new Dictionary<string, object>();
                    model.Add("orderId", OrderId);
                    model.Add("costType", row["COST_TYPE"]);
                    model.Add("amount", row["Amount"]);
                    models.Add(model);
                }
            }

            try
            {
                String body = JsonConvert.SerializeObject(models);
                // The outcome is judged by the Status string; only the exact value success counts
                // as saved.
                Core.Proxy.Result<int?> result = DataRequest.Post<int?>("/fm/cost/update", body, 300000, true);
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    // Setting DialogResult closes a window shown with ShowDialog and returns true
                    // to the caller; after a failure or an exception the window stays open so the
                    // user can try again.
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
        /// <summary>
        /// Adds up every provider amount and every cost amount, whatever their IsSelected value,
        /// and counts cells that convert to null as zero. For example, provider amounts 100 and
        /// null with costs 20.5 and 30 give a = 100, b = 50.5 and TotalCost = 150.5.
        /// </summary>
        public void ComputingCosts()
        {

            decimal? a = 0;
            decimal? b = 0;
            foreach (DataRow dr in ServiceProviderData.Rows)
            {
                a = a + (Converter.Convert<decimal?>(dr["service_provider_amount"]) ?? 0);
            }
            foreach (DataRow dr1 in this.Data.Rows)
            {
                b = b + (Converter.Convert<decimal?>(dr1["AMOUNT"]) ?? 0);
            }

            this.TotalCost = a + b;
        }
        /// <summary>
        /// 关闭按钮
        /// </summary>
        public void CloseWindown(Window win)
        {
            // Closes without setting DialogResult, so ShowDialog returns false to the caller and
            // nothing is posted.
            win.Close();
        }
    }
}
