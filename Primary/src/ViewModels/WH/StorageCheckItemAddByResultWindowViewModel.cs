/*
 * Backs a dialog where the user records counted stock against book stock and posts the differences
 * as one difference check. Each grid row holds a storage block, goods, book quantity, actual
 * quantity and memo in an editable DataTable. Menu adds or removes rows. Save sends every row with
 * actual minus book as its quantity, plus both raw quantities, to "/check/addDifference". The same
 * window-parameter pattern ends the dialog: a true DialogResult after a successful save, or false
 * on Close. Client opens a client picker and copies the chosen id and name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization.Formatters;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Control = System.Windows.Controls.Control;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.Views.WIN;
using Window = System.Windows.Window;

namespace Primary.ViewModels.WH
{
    internal class StorageCheckItemAddByResultWindowViewModel : NotificationObject
    {
        #region 事件声明

        /// <summary>菜单命令</summary>
        public DelegateCommand<string> MenuCommand { get; set; }
        /// <summary>事件 - 已载入</summary>
        public DelegateCommand LoadedCommand { get; set; }

        /// <summary>事件 - 已释&放</summary>
        public DelegateCommand UnLoadedCommand { get; set; }

        #endregion

        #region 属性声明

        #region 命令



        /// <summary>
        /// 请求客户端
        /// </summary>
        public DelegateCommand ClientCommand { get; private set; }


        /// <summary>
        /// 保存
        /// </summary>
        public DelegateCommand<Window> SaveCommand { get; private set; }

        /// <summary>
        /// 关闭页面
        /// </summary>
        public DelegateCommand<Window> CloseCommand { get; private set; }



        #endregion

        #region 变量



        // 数据集合 
        private DataTable _dataList;
        /// <summary>
        /// 数据集合
        /// </summary>
        public DataTable DataList
        {
            get
            {
                return _dataList;
            }
            set
            {
                _dataList = value;
                RaisePropertyChanged("DataList");
            }
        }

        // 所在行 
        private DataRowView _row;

        /// <summary>
        /// 所在行
        /// </summary>
        public DataRowView Row
        {
            get
            {
                return _row;
            }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }

        /// <summary>
        /// Filled only by Client after the picker dialog returns true.
        /// </summary>
        private int? _clientId;
        /// <summary>
        /// 客户id
        /// </summary>
        public int? ClientId
        {
            get
            {
                return _clientId;
            }
            set
            {
                _clientId = value;
                RaisePropertyChanged("ClientId");
            }
        }

        /// <summary>
        /// Filled only by Client together with ClientId.
        /// </summary>
        private string _clientName;

        /// <summary>
        /// 客户名称
        /// </summary>
        public string ClientName
        {
            get
            {
                return _clientName;
            }
            set
            {
                _clientName = value;
                RaisePropertyChanged("ClientName");
            }
        }
        private string _email;
        /// <summary>
        /// 邮箱
        /// </summary>
        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                _email = value;
                RaisePropertyChanged("Email");
            }
        }
        private int _status;
        /// <summary>
        /// 状态
        /// </summary>
        public int Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }




        private string _Memo;
        public string Memo
        {
            get { return _Memo; }
            set
            {
                _Memo = value;
                RaisePropertyChanged("Memo");
            }
        }

        /// <summary>
        /// Starts as Environmental.Name when the view model is built; Save sends it as the checker
        /// field.
        /// </summary>
        private string _checker = Environmental.Name;
        public string Checker
        {
            get { return _checker; }
            set
            {
                _checker = value;
                RaisePropertyChanged("Checker");
            }
        }

        #endregion
        /// <summary>
        /// Set by the opening window; nothing in this class reads it.
        /// </summary>
        private DataRowView _paraRow;
        /// <summary>
        /// 接受主窗体参数
        /// </summary>
        public DataRowView ParaRow
        {
            get { return _paraRow; }
            set
            {
                _paraRow = value;
                RaisePropertyChanged("ParaRow");
            }
        }


        /// <summary>
        /// Both dates start at construction time and are only changed through binding; Save does
        /// not include either in the posted JSON.
        /// </summary>
        private DateTime _bookTime = DateTime.Now;
        public DateTime BookTime
        {
            get { return _bookTime; }
            set
            {
                _bookTime = value;
                RaisePropertyChanged("BookTime");
            }
        }

        private DateTime _theEndTimeOfTheCount = DateTime.Now;
        public DateTime TheEndTimeOfTheCount
        {
            get { return _theEndTimeOfTheCount; }
            set
            {
                _theEndTimeOfTheCount = value;
                RaisePropertyChanged("TheEndTimeOfTheCount");
            }
        }

        #endregion
        public StorageCheckItemAddByResultWindowViewModel()
        {
            LoadedCommand = new DelegateCommand(Loaded);
            UnLoadedCommand = new DelegateCommand(UnLoaded);
            this.MenuCommand = new DelegateCommand<string>(this.Menu);
            this.SaveCommand = new DelegateCommand<Window>(this.Save);
            this.ClientCommand = new DelegateCommand(this.Client);
            this.CloseCommand = new DelegateCommand<Window>(this.Close);
            // The column names here are the keys Save reads by name. BOOKQUANTITY and
            // ACTUALQUANTITY are typed int, so the DataTable rejects non-integer cell values. The
            // IsSelected column is appended last and is not sent.
            DataList = new DataTable();

            this.DataList.Columns.Add("STORAGEBLOCK", typeof(string));
            this.DataList.Columns.Add("GOODS", typeof(string));
            this.DataList.Columns.Add("BOOKQUANTITY", typeof(int));
            this.DataList.Columns.Add("ACTUALQUANTITY", typeof(int));
            this.DataList.Columns.Add("MEMO", typeof(string));
            this.DataList.Columns.Add(DataColumnUtils.IsSelectedDefaultFalse);
        }


        /// <summary>
        /// aOperType must not be null, since Equals is called on it; strings other than "addrow"
        /// and "delrow" are ignored.
        /// </summary>
        void Menu(string aOperType)
        {
            if (aOperType.Equals("addrow"))
            {
                try
                {
                    // A new row starts with empty cells, and Save sends it as it is.
                    var newRow = DataList.NewRow();
                    DataList.Rows.Add(newRow);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            if (aOperType.Equals("delrow"))
            {
                try
                {
                    // If Row is null or its row is not in this table, the exception is swallowed
                    // and nothing is removed or reported.
                    DataList.Rows.Remove(Row?.Row);
                }
                catch (Exception)
                {
                }
            }

        }
        private void Init(string type)
        {
        }
        /// <summary>
        /// 卸载
        /// </summary>
        private void UnLoaded()
        {
        }

        /// <summary>
        /// 加载
        /// </summary>
        private void Loaded()
        {
            Init("1");
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="win">当前窗体</param>
        public void Save(Window win)
        {
            try
            {
                var details = new List<object>();
                // Every row is posted, with no filter on empty quantities, so blank rows go out
                // with null quantities.
                foreach (DataRow row in DataList.Rows)
                {
                    details.Add(new
                    {
                        goods = row["GOODS"].ToString(),
                        storageBlock = row["STORAGEBLOCK"].ToString(),
                        quantity = row["ACTUALQUANTITY"].ToString().Convert<int?>() - row["BOOKQUANTITY"].ToString().Convert<int?>(),
                        memo = row["MEMO"].ToString(),
                        snapshot_quantity = row["BOOKQUANTITY"].ToString().Convert<int?>(),
                        real_quantity = row["ACTUALQUANTITY"].ToString().Convert<int?>()

                    });
                }
                // check_date is taken from DateTime.Now at save time; ClientId, BookTime and
                // TheEndTimeOfTheCount are not part of the payload.
                var json = JsonConvert.SerializeObject(new { checker = Checker, check_date = DateTime.Now, memo = Memo, order_details = details });
                //生成差异盘点单
                var result = DataRequest.Post<int?>("/check/addDifference", json);
                // Only the exact Status "success" closes the dialog; any other value shows the
                // server Message.
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.AddSuccess"));
                    // Closes the modal window so the opener's ShowDialog returns true; WPF throws
                    // if the window was not shown with ShowDialog.
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.AddFailed") + " " + result.Message);
                }
            }
            catch (Exception ex)
            {
                // Conversion or request errors are shown, and the dialog stays open with its rows.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 关闭页面
        /// </summary>
        public void Close(Window win)
        {
            // Ends the modal dialog as cancelled, so the opener's ShowDialog returns false.
            win.DialogResult = false;
        }

        /// <summary>
        /// The modal picker updates ClientId and ClientName only when it returns true.
        /// </summary>
        public void Client()
        {
            var win = new ClientSelectWindow();
            var state = win.ShowDialog();
            if (state == true)
            {
                this.ClientId = win.ClientId;
                this.ClientName = win.ClientName;
            }
        }
    }


}
