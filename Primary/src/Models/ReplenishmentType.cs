namespace Primary.Models
{
    /// <summary>
    /// A replenishment type of DynamicDataProvider.ReplenishmentType.
    /// </summary>
    public class ReplenishmentType
    {
        public string Type { get; set; }
    }
}
