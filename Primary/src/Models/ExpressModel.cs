namespace Primary.Models
{
    /// <summary>
    /// A carrier channel (express model) of DynamicDataProvider.ExpressModel.
    /// </summary>
    public class ExpressModel : Selectable
    {
        public int? Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public int? Status { get; set; }
    }
}
