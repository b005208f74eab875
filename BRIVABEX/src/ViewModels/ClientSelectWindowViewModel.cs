/*
 * Backs a client picker dialog. LoadedCommand and FilterCommand both run Loaded, which reads the
 * client list on a background worker, keeps the clients that match KeyWords, and publishes them as
 * a new DataTable built from a fixed column template. The grid binds each row's IsSelected column.
 * OK walks Data, copies the checked rows' ids, names and rows onto the ClientSelectWindow, then
 * sets its DialogResult. KeyWords is read each time the worker runs, so changing it and invoking
 * FilterCommand rebuilds the list from scratch.
 */
using BRIVABEX.Data;
using BRIVABEX.Models;
using CM.Views.WIN;
using Core;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;

namespace BRIVABEX.ViewModels
{
    /// <summary> 客户选择视图模型 </summary>
    public class ClientSelectWindowViewModel : NotificationObject
    {

        /// <summary> 表格数据 </summary>
        private DataTable _data;

        /// <summary> 关键词 </summary>
        private string _keyWords;

        /// <summary> 正在加载 </summary>
        private bool _isLoading;

        /// <summary> 模板表格 </summary>
        private DataTable _template;

        /// <summary> 加载命令 </summary>
        public DelegateCommand LoadedCommand { get; private set; }

        /// <summary> 筛选命令 </summary>
        public DelegateCommand FilterCommand { get; private set; }

        /// <summary> 确定命令 </summary>
        public DelegateCommand<ClientSelectWindow> OKCommand { get; private set; }

        /// <summary> 取消命令 </summary>
        public DelegateCommand<ClientSelectWindow> CancelCommand { get; private set; }

        /// <summary> 表格数据 </summary>
        public DataTable Data { get => _data; set { _data = value; RaisePropertyChanged("Data"); } }

        /// <summary> 关键词 </summary>
        public string KeyWords { get => _keyWords; set { _keyWords = value; RaisePropertyChanged("KeyWords"); } }

        /// <summary> 正在加载 </summary>
        public bool IsLoading { get => _isLoading; set { _isLoading = value; RaisePropertyChanged("IsLoading"); } }

        /// <summary> 构造函数 </summary>
        public ClientSelectWindowViewModel()
        {
            LoadedCommand = new DelegateCommand(Loaded);
            FilterCommand = new DelegateCommand(Loaded);
            OKCommand = new DelegateCommand<ClientSelectWindow>(OK);
            CancelCommand = new DelegateCommand<ClientSelectWindow>(Cancel);
            // This schema is shared by every load. Loaded clones it, so each result table has
            // these seven columns, with IsSelected as the checkbox column that OK reads.
            _template = new DataTable();
            _template.Columns.Add("ID", typeof(int));
            _template.Columns.Add("NAME", typeof(string));
            _template.Columns.Add("EMAIL", typeof(string));
            _template.Columns.Add("MOBLIE_PHONE", typeof(string));
            _template.Columns.Add("MANAGER_NAME", typeof(string));
            _template.Columns.Add("CREATE_DATE", typeof(string));
            _template.Columns.Add("IsSelected", typeof(bool));
        }


        /// <summary> 加载 </summary>
        public void Loaded()
        {
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += (sender, e) =>
            {
                try
                {
                    this.IsLoading = true;
                    // Clone copies the columns but no rows, so rows from an earlier load never
                    // carry over.
                    DataTable dataTable = _template.Clone();
                    List<Customer> clients = new DynamicDataProvider { Cache = true }.Client;
                    // A null keyword becomes an empty string. That, like whitespace-only input,
                    // turns filtering off and keeps every client.
                    string kw = KeyWords == null ? "" : KeyWords.Trim();
                    foreach (var i in clients)
                    {
                        string name = i.Name ?? "";
                        string email = i.Email ?? "";
                        string mobile = i.MobilePhone ?? "";
                        string manaerName = i.ManagerName ?? "";
                        // Name and manager name match case-insensitively through ToUpper, while
                        // email and mobile match case-sensitively. For example, keyword "ab" keeps
                        // a client named "ABC" but not one whose only hit is an email containing
                        // "AB".
                        if (string.IsNullOrWhiteSpace(kw) || name.ToUpper().IndexOf(kw.ToUpper()) >= 0 || email.IndexOf(kw) >= 0 || mobile.IndexOf(kw) >= 0 || manaerName.ToUpper().IndexOf(kw.ToUpper()) >= 0)
                        {
                            DataRow row = dataTable.NewRow();
                            row["ID"] = i.Id;
                            row["NAME"] = i.Name;
                            row["EMAIL"] = i.Email;
                            row["MOBLIE_PHONE"] = i.MobilePhone;
                            row["MANAGER_NAME"] = i.ManagerName;
                            // A null creation date becomes an empty string; any other date becomes
                            // yyyy-MM-dd text, because the column is string-typed.
                            row["CREATE_DATE"] = i.CreateDate == null ? "" : i.CreateDate.Value.ToString("yyyy-MM-dd");
                            row["IsSelected"] = false;
                            dataTable.Rows.Add(row);
                        }
                    }
                    this.Data = dataTable;
                }
                catch (Exception ex)
                {

                    MessageBox.Show(ex.Message);
                }
            };
            // This runs once DoWork ends, including after a caught exception, so IsLoading always
            // returns to false.
            backgroundWorker.RunWorkerCompleted += (sender, e) =>
            {
                this.IsLoading = false;
            };
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary> 确定 </summary>
        /// <param name="win"> 对话框窗口 </param>
        public void OK(ClientSelectWindow win)
        {
            // Until a load has produced a table, OK does nothing and the dialog stays open.
            if (Data == null)
            {
                return;
            }
            win.MultipleClientId = new List<int?>();
            win.MultipleClientName = new List<string>();
            win.MultipleReturnRow = new List<DataRow>();
            // Rows are visited in table order, so the three lists stay index-aligned: entry n of
            // each list belongs to the same row.
            foreach (DataRow row in Data.Rows)
            {   // id
                int? id = Converter.Convert<int?>(row["ID"]);
                // 姓名
                string name = Converter.Convert<string>(row["NAME"]) ?? "";
                // 是否选中
                bool? IsSelected = Converter.Convert<bool?>(row["IsSelected"]);
                if (IsSelected != null && IsSelected == true)
                {
                    win.MultipleClientId.Add(id);
                    win.MultipleClientName.Add(name);
                    win.MultipleReturnRow.Add(row);

                }
            }
            // The first checked row also fills the single-selection properties. With none checked,
            // ClientId and ClientName are cleared, and DialogResult is still set to true below.
            if (win.MultipleClientId.Count > 0)
            {
                win.ClientId = win.MultipleClientId[0];
                win.ClientName = win.MultipleClientName[0];
                win.ReturnRow = win.MultipleReturnRow[0];
            }
            else
            {
                win.ClientId = null;
                win.ClientName = null;
            }
            // Setting DialogResult closes a dialog shown with ShowDialog and makes that call
            // return true.
            win.DialogResult = true;
        }

        /// <summary> 取消 </summary>
        /// <param name="win"> 对话框窗口 </param>
        public void Cancel(Window win)
        {
            try
            {
                // A null window is ignored, and any error from Close is shown in a message box.
                if (win != null)
                {
                    win.Close();
                }
            }
            catch (Exception e)
            {

                MessageBox.Show(e.Message);
            }

        }
    }
}
