namespace Primary.Models
{
    /// <summary>
    /// A row a grid can mark selected; Primary's name for Core.Selectable (Ext/DataGridExt sets IsSelected).
    /// </summary>
    public class Selectable : Core.Selectable
    {
    }
}
