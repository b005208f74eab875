/*
 * Backs a screen for listing, searching, creating, editing, deleting and downloading label records
 * whose template is a PDF stored in the t_label table. Listing goes through BaseSql, which returns
 * only the stored file's length, so the file bytes are fetched by id only when Save or Download
 * needs them. SelectionChange copies the current Row into the edit properties. Save and Delete
 * then act on those properties, and a null Id marks a row that exists only locally. A newly picked
 * file is held in LocalTemplateFile until Save encodes it as Base64 and posts it to the server.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Data;
using Core.Proxy;
using NLog;
using Primary.Utils;
using Primary.ViewModels;
using Primary.Views;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Primary.ViewModels
{
    public class LabelManagementViewModel : NotificationObject
    {
        /// <summary>
        /// Points at Search, so a caller holding only this delegate can run a filtered background
        /// search with a free-text string.
        /// </summary>
        public Action<string> SearchAction { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand SelectFileCommand { get; private set; }
        public DelegateCommand SelectionChangeCommand { get; private set; }
        public DelegateCommand DownloadCommand { get; private set; }

        /// <summary>
        /// Composite-format query whose {0} receives either a WHERE clause or an empty string;
        /// Search and Query fill it with string.Format, so any literal brace added to this text
        /// must be doubled.
        /// </summary>
        public string BaseSql { get; set; }

        private DataTable _data;
        public DataTable Data
        {
            get { return _data; }
            set
            {
                _data = value;
                this.RaisePropertyChanged("Data");
            }
        }

        private DataRowView _row;
        /// <summary>
        /// Row is never assigned inside this class; SelectionChange and Delete read whatever value
        /// has been set on it from outside.
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                this.RaisePropertyChanged("Row");
            }
        }

        private int? _selectedIndex;
        public int? SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                _selectedIndex = value;
                this.RaisePropertyChanged("SelectedIndex");
            }
        }

        private int? _id;

        public int? Id
        {
            get { return _id; }
            set
            {
                _id = value;
                this.RaisePropertyChanged("Id");
            }
        }

        private string _name;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                this.RaisePropertyChanged("Name");
            }
        }

        private string _template;

        public string Template
        {
            get { return _template; }
            set
            {
                _template = value;
                this.RaisePropertyChanged("Template");
            }
        }

        /// <summary>
        /// Bytes of a PDF picked with SelectFile or fetched from the server by Save; null means no
        /// file is waiting to be sent.
        /// </summary>
        private byte[] _localTemplateFile;

        public byte[] LocalTemplateFile
        {
            get { return _localTemplateFile; }
            set
            {
                _localTemplateFile = value;
                this.RaisePropertyChanged("LocalTemplateFile");
            }
        }

        /// <summary>
        /// Stored file length in bytes as reported by the listing query; null or 0 means the record
        /// has no stored file, which Download and Save test before fetching it.
        /// </summary>
        private int? _templateFileLength;

        public int? TemplateFileLength
        {
            get { return _templateFileLength; }
            set
            {
                _templateFileLength = value;
                this.RaisePropertyChanged("TemplateFileLength");
            }
        }

        private string _templateConfig;

        public string TemplateConfig
        {
            get { return _templateConfig; }
            set
            {
                _templateConfig = value;
                this.RaisePropertyChanged("TemplateConfig");
            }
        }

        private string _type;

        public string Type
        {
            get { return _type; }
            set
            {
                _type = value;
                this.RaisePropertyChanged("Type");
            }
        }

        private Visibility _menuVisible;
        public Visibility MenuVisible
        {
            get { return _menuVisible; }
            set
            {
                _menuVisible = value;
                this.RaisePropertyChanged("MenuVisible");
            }
        }


        public LabelManagementViewModel()
        {
            // The menu is hidden unless the user holds the W_LabelConfig permission; every command
            // is then wired to its handler.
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
            // Returns an empty template_file column and the LOB length instead, with nvl turning a
            // missing file into 0, so listing never transfers file contents; rows are sorted by
            // the pinyin order of name.
            BaseSql = @"select t.id,
                                           t.name,
                                           t.type,
                                           '' as template_file,
                                           nvl(dbms_lob.getlength(t.template_file),
                                               0) as template_file_length,
                                           t.template_config
                                      from t_label t {0} order by nlssort( t . name,'NLS_SORT=SCHINESE_PINYIN_M')";
        }

        public void Search(string str)
        {
            try
            {
                string where = "";
                // Matching is case-insensitive and single quotes are doubled inside the literal,
                // so a filter of ab'c becomes where upper(t.name) like '%AB''C%'; an empty filter
                // lists every row.
                if (!string.IsNullOrEmpty(str))
                {
                    where += string.Format(" where upper(t.name) like '%{0}%'", str.ToUpper().Replace("'", "''"));
                }

                string sql = string.Format(BaseSql, where);
                if (!string.IsNullOrEmpty(sql))
                {
                    BackgroundWorker worker = new BackgroundWorker();
                    // The query runs on the worker thread, while clearing the current table is
                    // sent to the UI dispatcher.
                    worker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() => this.Data?.Clear()));
                            DataTable table = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse,true);
                            e.Result = table;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }

                    };
                    // Runs after DoWork; if the query threw, e.Result was never set, so Data
                    // becomes null and Add does nothing until a later query succeeds.
                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        this.Data = e.Result as DataTable;
                    };
                    worker.RunWorkerAsync();    
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Loads all rows synchronously, then points the selection at the first row and copies the
        /// current Row into the edit fields.
        /// </summary>
        public void Query()
        {
            try
            {
                string sql = string.Format(BaseSql, "");
                Data = DataRequest.Query(sql);
                SelectedIndex = 0;
                SelectionChange();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Inserts an unsaved row at the top with no ID and a default type of ORDER; once
        /// SelectionChange copies it, Id is null and Save and Delete treat it as new. Does nothing
        /// before the first load.
        /// </summary>
        public void Add()
        {
            if (Data == null)
            {
                return;
            }
            var row = Data.NewRow();
            row["NAME"] = Language.Get("Lang.NewItem");
            row["TYPE"] = "ORDER";
            Data.Rows.InsertAt(row, 0);
            SelectedIndex = 0;
        }

        /// <summary>
        /// An unsaved row (null Id) is only removed from the table; a stored row is removed locally
        /// only after the user confirms and the server reports success.
        /// </summary>
        public void Delete()
        {
            if (this.Id == null && this.Row != null)
            {
                Data.Rows.Remove(Row.Row);
                return;
            }

            if (this.Id != null)
            {
                MessageBoxResult result = MessageBox.Show(Language.Get("Lang.Tips.ConfirmDelete", "Lang.PriceList"),
                    Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.OK)
                {
                    var entry = new
                    {
                        id = this.Id
                    };
                    string str = JsonConvert.SerializeObject(entry);
                    // Status is compared with the literal success; any other value keeps the row
                    // and shows the server's message.
                    Result<int?> res = DataRequest.Post<int?>("/label/delete", str);
                    if (res.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.DeleteSuccess"));
                        Data.Rows.Remove(Row.Row);
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + res.Message);
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Chooses add when Id is null and update otherwise; in both branches the checks run name,
        /// type, template, config in that order, and the first empty one shows a message and stops
        /// without posting.
        /// </summary>
        public void Save()
        {
            if (this.Id == null)
            {
                // A new record must have a freshly picked file, because there is no stored file to
                // fall back on.
                if (this.LocalTemplateFile == null)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.SurfaceLabelTemplate"));
                    return;
                }
                var entry = new
                {
                    name = this.Name,
                    type = this.Type,
                    templateFile = Convert.ToBase64String(this.LocalTemplateFile),
                    templateConfig = this.TemplateConfig,
                    company_id = ""

                };
                if (string.IsNullOrEmpty(entry.name))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Code"));
                    return;
                }
                if (string.IsNullOrEmpty(entry.type))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.SurfaceLabelType"));
                    return;
                }
                if (string.IsNullOrEmpty(entry.templateFile))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.SurfaceLabelTemplate"));
                    return;
                }
                if (string.IsNullOrEmpty(entry.templateConfig))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.SurfaceLabelConfig"));
                    return;
                }

                var str = JsonConvert.SerializeObject(entry);
                var res = DataRequest.Post<int?>("/label/add", str);
                if (res.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    // Reloading resets the selection to the first row, so the saved record is not
                    // necessarily the one left selected.
                    Query();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + res.Message);
                }
            }
            else
            {
                // When no new file was picked but the record has one stored, it is fetched by Id
                // so the update resends the existing template; a record with neither fails the
                // template check below.
                if (LocalTemplateFile == null && TemplateFileLength > 0)
                {
                    string base64Str = DataRequest.QueryOne<string>("select t.template_file from t_label t where t.id = ?", Id);
                    LocalTemplateFile = Convert.FromBase64String(base64Str);
                }

                var entry = new
                {
                    id = this.Id,
                    name = this.Name,
                    type = this.Type,
                    templateFile = this.LocalTemplateFile == null ? null :  Convert.ToBase64String(this.LocalTemplateFile),
                    templateConfig = this.TemplateConfig,
                    company_id = ""
                };
                if (string.IsNullOrEmpty(entry.name))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Code"));
                    return;
                }
                if (string.IsNullOrEmpty(entry.type))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.SurfaceLabelType"));
                    return;
                }
                if (string.IsNullOrEmpty(entry.templateFile))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.SurfaceLabelTemplate"));
                    return;
                }
                if (string.IsNullOrEmpty(entry.templateConfig))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.SurfaceLabelConfig"));
                    return;
                }

                // The update overwrites the template file with whatever LocalTemplateFile holds.
                // SelectionChange clears it, so a file picked for another row is not sent here.
                var str = JsonConvert.SerializeObject(entry);
                var res = DataRequest.Post<int?>("/label/update", str);
                if (res.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    Query();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + res.Message);
                }
            }
        }

        public void Download()
        {
            // A null length also fails this test, so nothing happens for records without a stored
            // file.
            if (TemplateFileLength > 0)
            {
                try
                {
                    string base64Str = DataRequest.QueryOne<string>("select t.template_file from t_label t where t.id = ?", Id);
                    Byte[] bytes = Convert.FromBase64String(base64Str);
                    // An empty decoded file returns silently without opening the dialog.
                    if (bytes.Length == 0)
                    {
                        return;
                    }


                    // Suggests the record's name as the file name and defaults to a .pdf
                    // extension.
                    SaveFileDialog outDialog = new SaveFileDialog();
                    outDialog.FileName = Name;
                    outDialog.Filter = "pdf files|*.pdf|all files|*.*";
                    outDialog.DefaultExt = ".pdf";
                    if (outDialog.ShowDialog() == true)
                    {

                        FileInfo outFile = new FileInfo(outDialog.FileName);
                        // Deleting first matters because OpenWrite does not truncate, so writing
                        // fewer bytes over a longer existing file would leave its old tail in
                        // place.
                        if (outFile.Exists)
                        {
                            outFile.Delete();
                        }
                        FileStream outFileStream = outFile.OpenWrite();
                        outFileStream.Write(bytes, 0, bytes.Length);
                        outFileStream.Close();
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }

            }
        }

        /// <summary>
        /// Only PDFs can be chosen; Template shows the chosen path and the bytes wait in
        /// LocalTemplateFile until Save.
        /// </summary>
        public void SelectFile()
        {
            var dialog = new OpenFileDialog();
            dialog.Filter = "pdf files|*.pdf";
            if (dialog.ShowDialog() == true)
            {
                if (File.Exists(dialog.FileName))
                {
                    Template = dialog.FileName;
                    LocalTemplateFile = File.ReadAllBytes(dialog.FileName);
                }
            }
        }

        /// <summary>
        /// Drops any picked file, then copies the current Row's columns into the edit properties,
        /// or blanks them when nothing is selected.
        /// </summary>
        public void SelectionChange()
        {
            LocalTemplateFile = null;
            if (Row != null)
            {
                Id = Converter.Convert<int?>(Row["ID"]);
                Name = Converter.Convert<string>(Row["NAME"]);
                Type = Converter.Convert<string>(Row["TYPE"]);
                TemplateFileLength = Converter.Convert<int?>(Row["TEMPLATE_FILE_LENGTH"]);
                TemplateConfig = Converter.Convert<string>(Row["TEMPLATE_CONFIG"]);
                // Template doubles as a display field: -- when there is no stored file, otherwise
                // a readable size from FileSize.
                if (TemplateFileLength == null || TemplateFileLength == 0)
                {
                    Template = "--";
                }
                else
                {
                    Template = FileSize((double)TemplateFileLength);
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
        /// Divides by 1024 until the value drops below 1024, counting the steps to pick the unit;
        /// for 2560, one division gives 2.5 and index 1, and Math.Round, which rounds halves to
        /// even, yields 2KB.
        /// </summary>
        private string FileSize(double size)
        {
            string[] unit = { "B", "KB", "MB", "GB", "TB", "PB" };
            double mod = 1024.0;
            int i = 0;
            while (size >= mod)
            {
                size /= mod;
                i++;
            }

            return Math.Round(size) + unit[i];
        }

    }
}
