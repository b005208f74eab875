/*
 * Backs a dialog where the user types stock-check adjustment rows into an editable DataTable and
 * posts them as one check record. The constructor wires the commands and builds the table schema.
 * Menu adds or removes rows. Save keeps only rows whose quantity converts to a number and signs
 * each quantity by the TYPES column. It then serializes those rows with the checker and memo to
 * JSON and posts them to "/check/add". Save and Close end the dialog through the window passed as
 * the command parameter, so the view must pass its own modally shown window. Client lets the user
 * pick a client and copies the chosen id and name into bindable properties.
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
    internal class StorageCheckItemAddByDiffWindowViewModel : NotificationObject
    {
        #region 事件声明


        /// <summary>事件 - 已载入</summary>
        public DelegateCommand LoadedCommand { get; set; }
        /// <summary>事件 - 已释&放</summary>
        public DelegateCommand UnLoadedCommand { get; set; }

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

        /// <summary>菜单命令</summary>
        public DelegateCommand<string> MenuCommand { get; set; }

        #endregion

        #region 属性声明
        /// <summary>
        /// Starts as Environmental.Name when the view model is built and can be edited by binding;
        /// Save sends it as the checker field.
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
        #region 命令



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

        /// <summary>
        /// Grid's current row, bound from the view; Menu "delrow" removes the DataRow behind it.
        /// </summary>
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
        #endregion
        /// <summary>
        /// Set by the opening window; Init reads its XX and NAME columns, so it must be non-null
        /// before Init runs.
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
        /// Sent as the header memo in Save, separate from each row's MEMO column.
        /// </summary>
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

        private DateTime _bookTime;
        public DateTime BookTime
        {
            get { return _bookTime; }
            set
            {
                _bookTime = value;
                RaisePropertyChanged("BookTime");
            }
        }



        private DateTime _theEndTimeOfTheCount;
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
        public StorageCheckItemAddByDiffWindowViewModel()
        {
            LoadedCommand = new DelegateCommand(Loaded);
            UnLoadedCommand = new DelegateCommand(UnLoaded);
            this.SaveCommand = new DelegateCommand<Window>(this.Save);
            this.ClientCommand = new DelegateCommand(this.Client);
            this.CloseCommand = new DelegateCommand<Window>(this.Close);
            this.MenuCommand = new DelegateCommand<string>(this.Menu);

            // Column names here are the exact keys Save reads, so renaming one here needs the same
            // change in Save; the IsSelected column from DataColumnUtils is added last and Save
            // never reads it.
            DataList = new DataTable();
            this.DataList.Columns.Add("STORAGEBLOCK", typeof(string));
            this.DataList.Columns.Add("GOODS", typeof(string));
            this.DataList.Columns.Add("TYPES", typeof(string));
            this.DataList.Columns.Add("QUANTITY", typeof(int));
            this.DataList.Columns.Add("MEMO", typeof(string));
            this.DataList.Columns.Add(DataColumnUtils.IsSelectedDefaultFalse);
        }

        private void Init(string type)
        {
            // Only when type is "2" and ParaRow's XX column is empty does it set Status to 2 and
            // copy NAME into ClientName; any other type leaves state unchanged.
            if (type == "2" && string.IsNullOrEmpty(ParaRow["XX"].ToString()))
            {
                Status = 2;
                ClientName = ParaRow["NAME"].Convert<string>();
            }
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
        /// aOperType must not be null, since Equals is called on it; strings other than "addrow"
        /// and "delrow" do nothing.
        /// </summary>
        void Menu(string aOperType)
        {
            if (aOperType.Equals("addrow"))
            {
                try
                {
                    // A new row starts with empty cells, so Save skips it until a convertible
                    // QUANTITY is entered.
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
                    // If Row is null or its row is not in this table, any exception is swallowed
                    // silently and the table stays as it was.
                    DataList.Rows.Remove(Row?.Row);
                }
                catch (Exception)
                {
                }
            }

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
                foreach (DataRow row in DataList.Rows)
                {
                    // The cell is read as text and converted; a row whose quantity does not
                    // convert to a value is left out of the posted details.
                    var qty = row["QUANTITY"].ToString().Convert<int?>();
                    if (qty.HasValue)
                    {
                        details.Add(new
                        {
                            goods = row["GOODS"].ToString(),
                            storageBlock = row["STORAGEBLOCK"].ToString(),
                            quantity = row["TYPES"].ToString() == "More" ? qty : -Math.Abs(qty.Value),
                            memo = row["MEMO"].ToString()
                        });
                    }
                }
                // check_date and name are each set from DateTime.Now here, at save time, not from
                // BookTime or TheEndTimeOfTheCount.
                var json = JsonConvert.SerializeObject(new { check_date = DateTime.Now, checker = Checker, name = DateTime.Now, memo = Memo, order_details = details });
                // The reply carries a Status string and a Message; only the exact value "success"
                // counts as accepted.
                var result = DataRequest.Post<int?>("/check/add", json);
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.AddSuccess"));
                    // Setting DialogResult to true closes the modal window and makes its
                    // ShowDialog return true to the opener; WPF throws if the window was not shown
                    // with ShowDialog.
                    win.DialogResult = true;
                }
                else
                {
                    // On rejection the dialog stays open with its rows intact, so the user can
                    // correct them and save again.
                    MessageBox.Show(Language.Get("Lang.AddFailed") + " " + result.Message);
                }
            }
            catch (Exception ex)
            {
                // Errors during conversion, serialization or the request are shown as a message,
                // and the dialog stays open.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 关闭页面
        /// </summary>
        public void Close(Window win)
        {
            // Closes the modal window with ShowDialog returning false, so the opener sees the add
            // as cancelled.
            win.DialogResult = false;
        }

        /// <summary>
        /// The picker is modal; ClientId and ClientName change only when ShowDialog returns true,
        /// and stay unchanged on false or null.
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
