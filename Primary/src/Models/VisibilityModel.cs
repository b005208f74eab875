namespace Primary.Models
{
    /// <summary>
    /// The Visibility texts that view models put in their string properties bound to a
    /// control's Visibility.
    /// </summary>
    public class VisibilityModel
    {
        public const string VISIBLE = "Visible";

        public const string COLLAPSED = "Collapsed";
    }
}
