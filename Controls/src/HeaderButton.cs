using System.Windows.Controls;

namespace Controls
{
    /// <summary>
    /// The button above a DataGrid that opens its column settings: a page hands it to the grid's
    /// ColumnManager.TriggerElement, which wires its Click.
    /// </summary>
    public class HeaderButton : Button
    {
    }
}
