/*
 * Backs a screen for label templates. It lists rows of t_label in a DataTable for a grid, copies
 * the selected row into editable properties, and posts JSON to the label add, update and delete
 * endpoints. SelectionChange must run after Row changes so that Id, Name, Type, TemplateConfig and
 * the size text match that row. Save and Delete then treat a null Id as a record not yet saved.
 * The list query never carries the template file itself. Its bytes are read from disk by
 * SelectFile or fetched by id when saving or downloading, held raw in LocalTemplateFile, and sent
 * as Base64.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using Newtonsoft.Json;
using SYS.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace SYS.ViewModels
{
    /// <summary>
    /// Each property raises its change notification by a literal name, so renaming a property also
    /// needs its string changed.
    /// </summary>
    public class LabelManagementViewModel : NotificationObject
    {

        private DataTable _data;
        private DataRowView _row;
        private int? _selectedIndex;
        /// <summary>
        /// A null Id marks a row that has not been saved yet. It makes Save take the add path and
        /// Delete remove the row locally.
        /// </summary>
        private int? _id;
        private string _name;
        private string _template;
        /// <summary>
        /// Holds the raw template bytes for the current selection, or null when nothing has been
        /// picked or fetched. SelectionChange resets it to null.
        /// </summary>
        private byte[] _localTemplateFile;
        /// <summary>
        /// Holds the byte length reported by the database, which is 0 for a null blob through nvl.
        /// Save and Download use a value above 0 to know that a stored file exists.
        /// </summary>
        private int? _templateFileLength;
        private string _templateConfig;
        private string _type;
        private Visibility _menuVisible;
        #region  属性定义区域
        //页面搜索框
        public Action<string> SearchAction { get; private set; }
        //查询按钮
        public DelegateCommand QueryCommand { get; private set; }
        //添加按钮
        public DelegateCommand AddCommand { get; private set; }
        //删除按钮
        public DelegateCommand DeleteCommand { get; private set; }
        //保存按钮
        public DelegateCommand SaveCommand { get; private set; }
        //选择文件
        public DelegateCommand SelectFileCommand { get; private set; }
        //单元格选中事件
        public DelegateCommand SelectionChangeCommand { get; private set; }
        //下载
        public DelegateCommand DownloadCommand { get; private set; }
        //basesql
        public string BaseSql { get; set; }
        public DataTable Data
        {
            get => _data;
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }
        public DataRowView Row
        {
            get => _row;
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }
        public int? SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                _selectedIndex = value;
                RaisePropertyChanged("SelectedIndex");
            }
        }
        public int? Id
        {
            get => _id;
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }
        public string Template
        {
            get => _template;
            set
            {
                _template = value;
                RaisePropertyChanged("Template");
            }
        }
        public byte[] LocalTemplateFile
        {
            get => _localTemplateFile;
            set
            {
                _localTemplateFile = value;
                RaisePropertyChanged("LocalTemplateFile");
            }
        }
        public int? TemplateFileLength
        {
            get => _templateFileLength;
            set
            {
                _templateFileLength = value;
                RaisePropertyChanged("TemplateFileLength");
            }
        }
        public string TemplateConfig
        {
            get => _templateConfig;
            set
            {
                _templateConfig = value;
                RaisePropertyChanged("TemplateConfig");
            }
        }
        public string Type
        {
            get => _type;
            set
            {
                _type = value;
                RaisePropertyChanged("Type");
            }
        }

        public Visibility MenuVisible
        {
            get => _menuVisible;
            set
            {
                _menuVisible = value;
                RaisePropertyChanged("MenuVisible");
            }
        }
        #endregion
        
        public LabelManagementViewModel()
        {
            // The menu is shown only to users holding W_LabelConfig. Everyone else gets Collapsed.
            if (UserPermition.HasPermition("W_LabelConfig"))
            {
                MenuVisible = Visibility.Visible;
            }
            else
            {
                MenuVisible = Visibility.Collapsed;
            }
            SearchAction = Search;
            QueryCommand = new DelegateCommand(Query);
            AddCommand = new DelegateCommand(Add);
            DeleteCommand = new DelegateCommand(Delete);
            SaveCommand = new DelegateCommand(Save);
            SelectFileCommand = new DelegateCommand(SelectFile);
            SelectionChangeCommand = new DelegateCommand(SelectionChange);
            DownloadCommand = new DelegateCommand(Download);
            // {0} takes an optional where clause. template_file comes back as an empty string, so
            // only its length travels with the list. Rows are ordered by the Chinese pinyin order
            // of name through nlssort.
            BaseSql = @"select t.id,
                                           t.name,
                                           t.type,
                                           '' as template_file,
                                           nvl(dbms_lob.getlength(t.template_file),
                                               0) as template_file_length,
                                           t.template_config
                                      from t_label t {0} order by nlssort( t . name,'NLS_SORT=SCHINESE_PINYIN_M')";
        }


        #region  事件方法
        /// <summary>
        /// Filters by a case-insensitive substring of name and doubles single quotes before placing
        /// the text in the SQL. For example, "ab" becomes where upper(t.name) like '%AB%'. An empty
        /// or null string gives the unfiltered list. Unlike Query, this method does not reset
        /// SelectedIndex or call SelectionChange.
        /// </summary>
        public void Search(string str)
        {
            try
            {
                string andSql = "";
                if (!string.IsNullOrEmpty(str))
                {
                    andSql += string.Format(" where upper(t.name) like '%{0}%'", str.ToUpper().Replace("'", "''"));
                }
                string progress = string.Format(BaseSql, andSql);
         
                if (!string.IsNullOrEmpty(progress))
                {
                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += (object sender, DoWorkEventArgs e) =>
                    {
                        try
                        {
                            // The table that the grid is bound to is cleared on the UI thread.
                            Application.Current.Dispatcher.Invoke(new Action(() => Data?.Clear()));
                            //以下代码是执行后台操作的地方
                            DataTable tableTemp = DataRequest.Query(progress, DataColumnUtils.IsSelectedDefaultFalse);
                            // If the query throws, e.Result stays null, so the completed handler
                            // sets Data to null.
                            e.Result = tableTemp;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };
                    // BackgroundWorker raises RunWorkerCompleted through the synchronization
                    // context of the thread that started it, so Data is assigned there rather than
                    // on the worker thread.
                    backgroundWorker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                    {
                        //任务完成执行的操作
                        Data = (DataTable)e.Result;
                    };
                    backgroundWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

      

        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            try
            {
                // Loads the full list synchronously, then sets SelectedIndex to 0 and calls
                // SelectionChange. The edit fields are filled from whatever Row holds after that.
                // Save calls this method after a successful add or update.
                string sql = string.Format(BaseSql, "");
                Data = DataRequest.Query(sql); 
                SelectedIndex = 0;
                SelectionChange();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public void Add()
        {
            // Data must already be loaded, because the new row is built from its schema. The row
            // goes in at position 0 with a localized default name and type ORDER, and ID is left
            // unset.
            DataRow emptyRow = Data.NewRow();
            emptyRow["NAME"] = Language.Get("Lang.NewItem");
            emptyRow["TYPE"] = "ORDER";
            Data.Rows.InsertAt(emptyRow, 0);
            SelectedIndex = 0;
        }

        public void Delete()
        {
            // A row without Id has never reached the server, so it is removed locally with no
            // confirmation or request.
            if (Id == null && Row != null)
            {
                Data.Rows.Remove(Row.Row);
            }
            else
            {
                // For a saved row, the user confirms first, then the id is posted to
                // /label/delete. The row leaves Data only on success. On failure the server's
                // message is appended to the error text.
                if (Id != null && MessageBox.Show(Language.Get("Lang.Tips.ConfirmDelete", "Lang.PriceList"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                    var o = new
                    {
                        id = Id
                    };
                    var postData = JsonConvert.SerializeObject(o);
                    var result = DataRequest.Post<int?>("/label/delete", postData);
                    if (result.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.DeleteSuccess"));
                        Data.Rows.Remove(Row.Row);
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.DeleteFailed") + ' ' + result.Message);
                    }
                }
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        public void Save()
        {
            try
            {
                // Add path. LocalTemplateFile is checked before the Base64 conversion because
                // Convert.ToBase64String throws on null.
                if (Id == null)//新增
                {

                    if (LocalTemplateFile == null)
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.SurfaceLabelTemplate"));
                        return;
                    }

                    // templateLabelType is always sent as an empty string.
                    var o = new
                    {
                        name = Name,
                        type = Type,
                        templateFile = Convert.ToBase64String(LocalTemplateFile),
                        templateConfig = TemplateConfig,
                        templateLabelType = ""
                    };
                    // The checks run in the order name, type, template, config. The first empty
                    // field stops the save with its own message.
                    if (string.IsNullOrEmpty(o.name))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Code"));
                        return;
                    }
                    if (string.IsNullOrEmpty(o.type))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.SurfaceLabelType"));
                        return; 
                    }
                    // A picked file of zero bytes encodes to an empty string, so this check
                    // rejects it.
                    if (string.IsNullOrEmpty(o.templateFile))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.SurfaceLabelTemplate"));
                        return;
                    }
                    if (string.IsNullOrEmpty(o.templateConfig))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.SurfaceLabelConfig"));
                        return;
                    }
                    var postData = JsonConvert.SerializeObject(o);
                    var result = DataRequest.Post<int?>("/label/add", postData);
                    if (result.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.SaveSuccess"));
                        // Query reloads the whole list and selects the first row again. The new
                        // record therefore appears with the id the database gave it.
                        Query();
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.SaveFailed") + ' ' + result.Message);
                    }
                }
                else //修改
                {

                    // Update path. If no new file was picked but the database holds one, the
                    // stored Base64 text is fetched by id and decoded, so the update resends the
                    // existing template. If the length is null or 0 and no file was picked,
                    // templateFile becomes null and the template check below stops the save.
                    if (LocalTemplateFile == null && TemplateFileLength>0)
                    {
                        var sql = @"select t.template_file from t_label t where t.id = ?";
                        var templateStr = DataRequest.QueryOne<string>(sql, new object[] { Id });
                        LocalTemplateFile = Convert.FromBase64String(templateStr);
                    }

                    var o = new
                    {
                        id = Id,
                        name = Name,
                        type = Type,
                        templateFile = LocalTemplateFile != null ? Convert.ToBase64String(LocalTemplateFile) : null,
                        templateConfig = TemplateConfig,
                        templateLabelType = ""
                    };
                    if (string.IsNullOrEmpty(o.name))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Code"));
                        return;
                    }
                    if (string.IsNullOrEmpty(o.type))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.SurfaceLabelType"));
                        return;
                    }
                    if (string.IsNullOrEmpty(o.templateFile))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.SurfaceLabelTemplate"));
                        return;
                    }
                    if (string.IsNullOrEmpty(o.templateConfig))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.SurfaceLabelConfig"));
                        return;
                    }
                    var postData = JsonConvert.SerializeObject(o);
                    var result = DataRequest.Post<int?>("/label/update", postData);
                    if (result.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.SaveSuccess"));
                        //更新数据
                        Query();
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.SaveFailed") + ' ' + result.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// 单元格选中事件
        /// </summary>
        public void SelectionChange()
        {
            // Clearing first means a file picked while another row was selected is never saved
            // against this one.
            LocalTemplateFile = null;
            if (Row != null)
            {
                // Columns are read from Row by upper-case name. With no row, every field is
                // emptied and Id becomes null.
                Id = Converter.Convert<int?>(Row["ID"]);
                Name = Converter.Convert<string>(Row["NAME"]);
                Type = Converter.Convert<string>(Row["TYPE"]);
                TemplateFileLength = Converter.Convert<int?>(Row["TEMPLATE_FILE_LENGTH"]);
                TemplateConfig = Converter.Convert<string>(Row["TEMPLATE_CONFIG"]);
                // Template shows "--" when no file is stored, and otherwise a size text, for
                // example 2048 bytes gives "2KB".
                if (TemplateFileLength == null || TemplateFileLength == 0)
                {
                    Template = "--";
                }
                else
                {
                    var fileLen = TemplateFileLength ?? 0;
                    Template = FileSize(fileLen);
                }
            }
            else
            {
                Id = null;
                Name = "";
                Type = "";
                TemplateFileLength = null;
                TemplateConfig = "";
                Template = "";
            }
        }

        /// <summary>
        /// Divides by 1024 while the value is at least 1024, counting the steps to pick the unit,
        /// then rounds to a whole number. For example, 1536000 becomes 1500, then 1.46, so i is 2
        /// and the result is "1MB". Values under 1024 stay in bytes, for example 500 gives "500B".
        /// Math.Round rounds halves to even, so 1536 gives 1.5, which rounds to "2KB".
        /// </summary>
        private String FileSize(double size)
        {
            String[] units = new String[] { "B", "KB", "MB", "GB", "TB", "PB" };
            double mod = 1024;
            int i = 0;
            while (size >= mod)
            {
                size /= mod;
                i++;
            }
            return (Math.Round(size) + units[i]);
        }

        /// <summary>
        /// 下载
        /// </summary>
        public void Download()
        {
            // Runs only when a stored file exists. The bytes are fetched again by Id rather than
            // taken from LocalTemplateFile, so a file picked but not saved is never what gets
            // downloaded. Name is offered as the default file name, with .pdf as the default
            // extension.
            if (TemplateFileLength>0)
            {
                try
                {
                    var sql = @"select t.template_file from t_label t where t.id = ?";
                    var templateStr = DataRequest.QueryOne<string>(sql, new object[] { Id });
                    byte[] templateFile = Convert.FromBase64String(templateStr);
                    if (templateFile.Length>0)
                    {
                        SaveFileDialog saveDialog = new SaveFileDialog();
                        saveDialog.FileName = Name;
                        saveDialog.Filter = "pdf files|*.pdf|all files|*.*";
                        saveDialog.DefaultExt = ".pdf";
                        if (saveDialog.ShowDialog() == true)
                        {
                            FileInfo fileinfo = new FileInfo(saveDialog.FileName);
                            FileStream filestream;
                            // An existing file is deleted first because FileInfo.OpenWrite does
                            // not truncate. Otherwise a shorter template would leave the old
                            // file's trailing bytes behind.
                            if (fileinfo.Exists == false)
                            {
                                filestream = fileinfo.OpenWrite();
                            }
                            else
                            {
                                fileinfo.Delete();
                                filestream = fileinfo.OpenWrite();
                            }

                            filestream.Write(templateFile, 0, templateFile.Length);
                            filestream.Close();

                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
               
            }
        }

        public void SelectFile()
        {
            // Only PDF files are offered. The whole file is read into memory, and nothing reaches
            // the server until Save.
            var openDialog = new OpenFileDialog();
            openDialog.Filter = "pdf files|*.pdf";
            if(openDialog.ShowDialog()==true && File.Exists(openDialog.FileName))
            {
                // Template shows the chosen path until the next selection change replaces it with
                // the size text.
                Template = openDialog.FileName;
                LocalTemplateFile = File.ReadAllBytes(openDialog.FileName);
            }
        }
        #endregion
    }
}
