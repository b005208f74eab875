// Stand-in for ICSharpCode.AvalonEdit.Highlighting.IHighlightingDefinition (not served here).
namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
        string Name { get; }
    }
}
