namespace Primary.Models
{
    /// <summary>
    /// A country (t_country) of DynamicDataProvider.Country: its code and its Chinese and English
    /// names, as the destination pickers filter them.
    /// </summary>
    public class Country : Selectable
    {
        public int? Id { get; set; }

        public string Code { get; set; }

        public string Cname { get; set; }

        public string Ename { get; set; }
    }
}
