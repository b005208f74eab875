// Small replacement for Smith.WPF.HtmlEditor's HtmlEditor (the library is not served by NuGet):
// an editor of an HTML text. It edits the HTML source in a multi-line text box rather than
// rendering it; ContentHtml is the text shown and edited, and can be bound.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Smith.WPF.HtmlEditor
{
    public class HtmlEditor : UserControl
    {
        public static readonly DependencyProperty ContentHtmlProperty = DependencyProperty.Register(
            "ContentHtml", typeof(string), typeof(HtmlEditor),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public HtmlEditor()
        {
            var box = new TextBox
            {
                AcceptsReturn = true,
                AcceptsTab = true,
                TextWrapping = TextWrapping.Wrap,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            box.SetBinding(TextBox.TextProperty, new Binding("ContentHtml")
            {
                Source = this,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            Content = box;
        }

        public string ContentHtml
        {
            get { return (string)GetValue(ContentHtmlProperty); }
            set { SetValue(ContentHtmlProperty, value); }
        }
    }
}
