/*
 * Backs a multi-select window for express models with a keyword filter. Both lists come from a
 * DynamicDataProvider with Optional set to true before they are read: SaveData is the full list
 * and DataTable the one shown. Loaded filters SaveData on a BackgroundWorker, matching on Code or
 * Name depending on the keyword text, and OK joins the codes and names of the selected shown items
 * into ResultCode and ResultName.
 */
using Core.Proxy;
using Primary.Data;
using Primary.Models;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.ComponentModel;

namespace Primary.ViewModels.WIN
{
    public class ExpressModelSelectedViewModel : NotificationObject
    {
        public DelegateCommand FilterCommand { get; private set; }
        public DelegateCommand<Window> OKCommand { get; private set; }
        public DelegateCommand<Window> CancelCommand { get; private set; }

        private string _keyWords;
        private List<ExpressModel> _dataTable;
        private List<ExpressModel> _saveData;
        private string _resultCode;
        private string _resultName;
        public string KeyWords
        {
            get { return _keyWords; }
            set
            {
                _keyWords = value;
                RaisePropertyChanged("KeyWords");
            }
        }
        public ExpressModelSelectedViewModel()
        {
            OKCommand = new DelegateCommand<Window>(OK);
            CancelCommand = new DelegateCommand<Window>(Cancel);
            FilterCommand = new DelegateCommand(Loaded);
            DynamicDataProvider dynamicDataProvider = new DynamicDataProvider();
            // Optional is set before ExpressModel is read, so both lists come from the provider
            // configured this way.
            dynamicDataProvider.Optional = true;
            DataTable = dynamicDataProvider.ExpressModel;
            SaveData = dynamicDataProvider.ExpressModel;
        }
        public Window Win { get; set; }
        public void Loaded()
        {
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += (object sender, DoWorkEventArgs e) => {
                try
                {
                    // An empty keyword shows the full list; the loop below then has no characters
                    // and leaves it so.
                    if (string.IsNullOrEmpty(KeyWords.ToString()))
                    {
                        DataTable = SaveData;
                    }
                    // Each pass replaces DataTable, so the last character of KeyWords decides the
                    // match: "SF中" ends inside 0x4E00 to 0x9FBB and filters on Name, while "中SF"
                    // ends outside it and filters on Code.
                    char[] list = KeyWords.ToCharArray();
                    for (int i = 0; i < list.Length; i++)
                    {
                        // 判断字段是否包含中文
                        if (list[i] < 0x4e00 || list[i] > 0x9fbb)
                        {
                            // Code matching trims and upper-cases the keyword but not the codes,
                            // and skips items without a code; typing " sf" searches for "SF".
                            DataTable = SaveData.Where(P => !string.IsNullOrEmpty(P.Code) && P.Code.Contains(KeyWords.ToUpper().Trim())).ToList();
                        }
                        else
                        {
                            // Name matching uses the keyword exactly as typed and is
                            // case-sensitive.
                            DataTable = SaveData.Where(p => p.Name.Contains(KeyWords)).ToList();
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            };
            backgroundWorker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) => {
            };
            backgroundWorker.RunWorkerAsync();
        }
        public void OK(Window window)
        {
            // Only items in the currently shown list count, as read from each item's IsSelected.
            var data = DataTable.Where(a => a.IsSelected).ToList();
            if (data != null)
            {
                List<string> listCode = new List<string>();
                List<string> listName = new List<string>();
                foreach (var item in data)
                {
                    // Code and name are added together, so the Nth entry in ResultCode belongs to
                    // the Nth in ResultName; the localized none entry is left out of both.
                    if (item.Name != Language.Get("Lang.None"))
                    {
                        listCode.Add(item.Code);
                        listName.Add(item.Name);
                    }
                }
                ResultCode = string.Join(",", listCode);
                ResultName = string.Join(",", listName);
                // Results are set even without a window; with one, a true DialogResult tells a
                // ShowDialog caller the choice was confirmed.
                if (window != null)
                {
                    window.DialogResult = true;
                    window.Close();
                }
                
            }                
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }
        public void Cancel(Window window)
        {
            if (window != null)
            {
                // Cancel sets a false result and leaves ResultCode and ResultName as they were.
                window.DialogResult = false;
                window.Close();
            }              
        }
        public List<ExpressModel> DataTable
        {
            get { return _dataTable; }
            set
            {
                _dataTable = value;
                RaisePropertyChanged("DataTable");
            }
        }
        public List<ExpressModel> SaveData
        {
            get { return _saveData; }
            set
            {
                _saveData = value;
                RaisePropertyChanged("SaveData");
            }
        }
        public string ResultCode
        {
            get { return _resultCode; }
            set
            {
                _resultCode = value;
                RaisePropertyChanged("ResultCode");
            }
        }
        public string ResultName
        {
            get { return _resultName; }
            set
            {
                _resultName = value;
                RaisePropertyChanged("ResultName");
            }
        }
    }
}
