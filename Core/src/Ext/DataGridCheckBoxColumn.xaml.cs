/*
 * A WPF data grid check box column that loads its markup part through InitializeComponent in its
 * constructor.
 */
namespace Core.Ext
{
	/// <summary>
	/// DataGridCheckBoxColumn
	/// </summary>
	public partial class DataGridCheckBoxColumn : System.Windows.Controls.DataGridCheckBoxColumn
	{
		public DataGridCheckBoxColumn()
		{
			this.InitializeComponent();
		}
	}
}
