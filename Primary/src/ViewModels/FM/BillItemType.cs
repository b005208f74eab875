namespace Primary.ViewModels.FM
{
    /// <summary>
    /// The TYPE of a client bill item (t_client_bill_item.type); 2 is a replenishment item, as the
    /// FinanceManage version of the bill detail tests it.
    /// </summary>
    public enum BillItemType
    {
        ReplenishBill = 2
    }
}
