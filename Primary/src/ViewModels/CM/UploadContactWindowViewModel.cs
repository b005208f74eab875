/*
 * Backs a dialog for choosing one PDF contract file. SelectFile reads the chosen file's whole
 * contents into LocalTemplateFile and records its path. Save hands those bytes to the
 * UploadContact window and closes it with DialogResult true; it does nothing while no file has
 * been picked.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using Primary.Views.CM;
using System.IO;
using System.Windows;

namespace Primary.ViewModels.CM
{
    /// <summary>
    /// 上传合同窗口  视图模型
    /// </summary>
    class UploadContactWindowViewModel: NotificationObject
    {
        //文件路径
        private string _filePath;
        //二进制数据
        private byte[] _localTemplateFile;
        //备注
        private string _memo;
       
        //主键
        private string _billId;

        /// <summary>
        /// 选择文件命令
        /// </summary>
        public DelegateCommand SelectFileCommand { get; private set; }
        /// <summary>
        /// 保存命令
        /// </summary>
        public DelegateCommand< UploadContact> SaveCommand { get; private set; }
        /// <summary>
        /// 取消命令
        /// </summary>
        public DelegateCommand<Window> CancelCommand { get; private set; }
        /// <summary>
        /// 文件路径
        /// </summary>
        public string FilePath { get { return _filePath; } set { _filePath = value; RaisePropertyChanged("FilePath"); } }

        /// <summary>
        /// Holds the entire file in memory, read once when chosen; later changes to the file on
        /// disk are not seen.
        /// </summary>
        public byte[] LocalTemplateFile { get => _localTemplateFile; set { _localTemplateFile = value;RaisePropertyChanged("LocalTemplateFile"); } }
        public string Memo { get => _memo; set { _memo = value;RaisePropertyChanged("Memo"); } }
        public string BillId { get => _billId; set { _billId = value;RaisePropertyChanged("BillId"); } }

        public UploadContactWindowViewModel()
        {
            SelectFileCommand = new DelegateCommand(SelectFile);
            SaveCommand = new DelegateCommand< UploadContact>(Save);
            CancelCommand = new DelegateCommand<Window>(Cancel);

        }
        /// <summary>
        /// 选择PDF文件
        /// </summary>
        public void SelectFile()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "pdf files|*.pdf";

            if (openFileDialog.ShowDialog() == true)
            {
                
                // Path and bytes are set together, only for a file that exists at read time, so
                // FilePath being set implies the bytes were loaded.
                if (File.Exists(openFileDialog.FileName))
                {
                    this.FilePath = openFileDialog.FileName;
                    this.LocalTemplateFile = File.ReadAllBytes(openFileDialog.FileName);
                }

            }

        }

        /// <summary>
        /// 保存
        /// </summary>
        public void Save( UploadContact win)
        {
            // FilePath serves as the has-file test; without a selection the window stays open and
            // nothing is handed over.
            if(this.FilePath == null)
            {
                return;
            }

            win.LocalTemplateFile = this.LocalTemplateFile;
            win.DialogResult = true;

        }

       /// <summary>
        /// 取消
        /// </summary>
        /// <param name="win"></param>
        public void Cancel(Window win)
        {
            // Closes the dialog with DialogResult false, so the caller receives no file bytes.
            win.DialogResult = false;
        }


    }
}
