namespace Primary.ViewModels.OM
{
    /// <summary>
    /// Which order number ManualSortingViewModel.NOInput matches the scanned lines against; the
    /// value is the NumberType the page picks (its combo box lists them in this order).
    /// </summary>
    public enum NumberTypeEnum
    {
        BY_WAYBILLNUM_TRACKINGNUMBER = 0,
        BY_WAYBILLNUM = 1,
        BY_TRACKINGNUMBER = 2,
        BY_REFERNUM = 3
    }
}
