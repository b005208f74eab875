namespace Wrapper.Models
{
    /// <summary>
    /// A menu entry or an open tab: its title and the pack URI of the page it opens.
    /// </summary>
    public class MainMenuItemModel
    {
        public MainMenuItemModel(string title, string page)
        {
            Title = title;
            Page = page;
        }

        public string Title { get; set; }

        public string Page { get; set; }

        public override string ToString()
        {
            return Title;
        }
    }
}
