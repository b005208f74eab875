/*
 * Edits the text stored in t_config under the key track.setting through an AvalonEdit
 * TextDocument. The constructor runs Query at once, so the editor holds the stored value as soon
 * as the view model exists. Save trims the text and posts the key and value. It queries the table
 * again to choose /config/update when a row exists or /config/add when none does, and reloads the
 * text after success.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Practices.Prism.ViewModel;
using Core.Proxy;
using ICSharpCode.AvalonEdit.Document;
using System.Data;
using Core;
using System.Windows;
using Microsoft.Practices.Prism.Commands;
using Primary.Utils;

namespace Primary.ViewModels.SystemSetting
{
    public class TraceRouteSettingViewModel : NotificationObject
    {
        #region private property
        /// <summary>
        /// Created up front so the editor binding and Query's assignment to Text always have a
        /// document to work on.
        /// </summary>
        private TextDocument _remoteCostDocument = new TextDocument();
       

        public TextDocument RemoteCostDocument
        {
            get { return _remoteCostDocument; }
            set
            {
                _remoteCostDocument = value;
                RaisePropertyChanged("RemoteCostDocument");
            }
        }
      
        #endregion

        #region command
        public DelegateCommand SaveCommand { get; set; }
        public DelegateCommand QueryCommand { get; set; }
        #endregion

        
        /// <summary>
        /// 构造函数
        /// </summary>
        public TraceRouteSettingViewModel()
        {
            SaveCommand = new DelegateCommand(Save);
            QueryCommand = new DelegateCommand(Query);            
            // Loads the stored setting during construction; a failing query surfaces from the
            // constructor.
            QueryCommand.Execute();
        }


        private void Query()
        {
            DataTable dt = DataRequest.Query("SELECT * FROM t_config where key = 'track.setting'", Primary.Utils.DataColumnUtils.IsSelectedDefaultFalse);
            // With no stored row, the document keeps its empty text and no error is shown.
            if (dt == null || dt.Rows.Count == 0)
                return;
            string value = Converter.Convert<string>(dt.Rows[0]["VALUE"]);
             // A null VALUE is shown as empty text.
             RemoteCostDocument.Text = value??"";
           
        }

        private void Save()
        {
            // Whitespace-only text counts as empty and is not saved.
            if (string.IsNullOrEmpty(RemoteCostDocument.Text.Trim()))
            {
                MessageBox.Show(Language.TryGet("Lang.CheckBeforeConfirm"));
                return;
            }

           // The saved value is trimmed, so reloading after success shows the text without leading
           // or trailing whitespace.
           Dictionary<string, string> models = new Dictionary<string, string>() { { "key", "track.setting" }, { "value", RemoteCostDocument.Text.Trim() } };
            string data = Newtonsoft.Json.JsonConvert.SerializeObject(models);

            //判断是添加还是更新
            string sql = string.Format("SELECT * FROM t_config where key = 'track.setting'");
            DataTable dt = DataRequest.Query(sql, Primary.Utils.DataColumnUtils.IsSelectedDefaultFalse);
            // Checks for an existing row at save time, so the first save of this key goes to
            // /config/add and every later save goes to /config/update.
            if (dt.Rows.Count > 0)//更新
            {
                Result<int?> result = DataRequest.Post<int?>("/config/update", data, 5 * 60 * 1000, true);
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.UpdateSuccess"));
                    // Reloads from the table so the editor shows the value as stored.
                    Query();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.UpdateFailed") + result.Message);
                }
            }
            else//添加
            {
                Result<int?> result = DataRequest.Post<int?>("/config/add", data, 5 * 60 * 1000, true);
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.AddSuccess"));
                    Query();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.AddFailed") + result.Message);
                }
            }

        }
    }
}
