namespace Primary.Models
{
    /// <summary>
    /// A depot or warehouse of Data/AppData: its code and name, as Utils/CommonUtils reads them.
    /// </summary>
    public class CodeName
    {
        public string code { get; set; }

        public string name { get; set; }
    }
}
