namespace Primary.Utils
{
    /// <summary>
    /// Excel 导入: Primary's name for LineSetting's ExcelHelper (ExcelToTable reads a sheet into
    /// a DataTable by its header texts), which Primary's import windows call.
    /// </summary>
    public class ExcelHelper : LineSetting.Utils.ExcelHelper
    {
    }
}
