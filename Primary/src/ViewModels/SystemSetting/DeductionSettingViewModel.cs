/*
 * Loads and saves one raw text value kept under key outbound.check in t_config, shown in an
 * AvalonEdit TextDocument. The constructor runs Query at once, so the editor is filled when the
 * view model is created. Save writes the trimmed text back through /config/update when the key
 * already exists, or /config/add when it does not, then reloads it.
 */
using System.Windows;
using ICSharpCode.AvalonEdit.Document;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Core.Proxy;
using static Primary.Utils.DataColumnUtils;

namespace Primary.ViewModels.SystemSetting
{
    public class DeductionSettingViewModel : NotificationObject
    {
        private TextDocument _remoteCostDocument = new TextDocument();

        #region 属性

        public TextDocument RemoteCostDocument
        {
            get { return _remoteCostDocument; }
            set
            {
                _remoteCostDocument = value;
                this.RaisePropertyChanged("RemoteCostDocument");
            }
        }

        #endregion

        #region 命令

        public DelegateCommand SaveCommand { get; set; }
        public DelegateCommand QueryCommand { get; set; }

        #endregion

        #region 构造函数

        public DeductionSettingViewModel()
        {
            this.SaveCommand = new DelegateCommand(this.Save);
            this.QueryCommand = new DelegateCommand(this.Query);
            // Executing the command calls Query directly, so the document is filled before the
            // constructor returns.
            this.QueryCommand.Execute();
        }

        #endregion

        private void Query()
        {
            var dataTable = DataRequest.Query("SELECT * FROM t_config where key = 'outbound.check'", IsSelectedDefaultFalse);
            // With no row, the editor is left as it was, which is empty on first load.
            if (dataTable == null || dataTable.Rows.Count == 0)
            {
                return;
            }
            string jsonstring = Converter.Convert<string>(dataTable.Rows[0]["VALUE"]);
            // A null VALUE becomes an empty document.
            this.RemoteCostDocument.Text = jsonstring ?? "";
        }

        private void Save()
        {
            // Whitespace-only text counts as empty, and nothing is sent.
            if (string.IsNullOrEmpty(this.RemoteCostDocument.Text.Trim()))
            {
             
                MessageBox.Show(Language.TryGet("Lang.CheckBeforeConfirm"));
                return;
            }

            // The text is sent as stored, with no check of its content; trimming here keeps
            // surrounding blanks out of the saved value.
            var dic = new
            {
                key = "outbound.check",
                value = this.RemoteCostDocument.Text.Trim()
            };

            var data = JsonConvert.SerializeObject(dic);

            var querysql = string.Format("SELECT * FROM t_config where key = 'outbound.check'", 1);
            var dataTable = DataRequest.Query(querysql, IsSelectedDefaultFalse);
            if (dataTable.Rows.Count > 0)
            {
                // 5 * 60 * 1000 is 300000, the same figure the trace-route settings pass to Post.
                Result<int?> res = DataRequest.Post<int?>("/config/update", data, 5 * 60 * 1000, true);
                if (res.Status == "success")
                {
                    Utils.Toast.Show(Language.Get("Lang.UpdateSuccess"));
                    this.Query();
                    return;
                }
                // On failure the server's message follows the localized text, and the editor keeps
                // the unsaved content.
                MessageBox.Show(Language.Get("Lang.UpdateFailed") + res.Message);
                return;
            }
            else
            {
                Result<int?> res = DataRequest.Post<int?>("/config/add", data, 5 * 60 * 1000, true);
                if (res.Status == "success")
                {
                    Utils.Toast.Show(Language.Get("Lang.AddSuccess"));
                    this.Query();
                    return;
                }
                MessageBox.Show(Language.Get("Lang.AddFailed") + res.Message);
                return;
            }
        }
    }
}
