namespace Primary.ViewModels.FM
{
    /// <summary>
    /// Body of /serviceProviderBill/update: the bill ids and the payment status to set on them
    /// (1 paid, 0 unpaid).
    /// </summary>
    public class ServiceProviderBillUpdateParam<T1, T2>
    {
        public T1 ids { get; }
        public T2 status { get; }

        public ServiceProviderBillUpdateParam(T1 ids, T2 status)
        {
            this.ids = ids;
            this.status = status;
        }
    }

    /// <summary>
    /// Body of /order/budgetCost: the waybill number whose cost is estimated.
    /// </summary>
    public class OrderBudgetCostParam<T>
    {
        public T waybillNum { get; }

        public OrderBudgetCostParam(T waybillNum)
        {
            this.waybillNum = waybillNum;
        }
    }
}
