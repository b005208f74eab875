/*
 * Backs an add-or-edit dialog for a single organization record. The caller sets Id first.
 * QueryCommand then loads that row from t_organization into the Data dictionary, which Save reads
 * by upper-case column names. Save chooses between the add and update endpoints by the ID value in
 * Data and posts the fields as JSON. On success it sets the window's DialogResult to true, which
 * the organization list checks before refreshing. Visibility is Visible only when Id is set.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using SYS.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SYS.ViewModels
{
    public class OrganizationInputViewModel : NotificationObject
    {
        #region 属性定义区域
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        private int? _id;
        /// <summary>
        /// Setting Id also raises a change for Visibility, because that property is computed from
        /// Id and has no setter of its own.
        /// </summary>
        public int? Id
        {
            get => _id;
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
                RaisePropertyChanged("Visibility");
            }
        }
        private Dictionary<string, object> _data;
        public Dictionary<string, object> Data
        {
            get => _data;
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }
        /// <summary>
        /// Returns the strings "Collapsed" for a new record and "Visible" for an existing one,
        /// rather than a Visibility value.
        /// </summary>
        public string Visibility
        {
            get
            {
                if(Id == null)
                {
                    return "Collapsed";
                }
                else
                {
                    return "Visible";
                }
            }
        }
        #endregion

        public OrganizationInputViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            SaveCommand = new DelegateCommand<Window>(Save);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
        }


        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            try
            {
                string sql = @"
                                select
                                    o.id,
	                                o.name,
	                                o.alias,
	                                o.type,
	                                o.address,
	                                o.contact,
                                    o.status,
                                    o.memo,
	                                o.phone
                                from
	                                t_organization o where o.id = ?";
                // The id is passed as a parameter to the ? placeholder. With a null Id, o.id = ?
                // matches no row.
                Data = DataRequest.QueryDictionary(sql, new object[] { Id }, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="win"></param>
        public void Save(Window win)
        {
            
            // Nothing is saved while Data is null, for example before Query has filled it.
            if (Data == null)
            {
                return;
            }
            try
            {
                // An ID that converts to null selects the add path. Any other value selects the
                // update path.
                var id = Converter.Convert<int?>(Data["ID"]);
                if (id == null)//新增
                {

                    // The add request carries no status field. The update request below carries
                    // one and requires it.
                    var o = new
                    {
                        name = Converter.Convert<string>(Data["NAME"]),
                        alias = Converter.Convert<string>(Data["ALIAS"]),
                        type = Converter.Convert<string>(Data["TYPE"]),
                        address = Converter.Convert<string>(Data["ADDRESS"]),
                        contact = Converter.Convert<string>(Data["CONTACT"]),
                        phone = Converter.Convert<string>(Data["PHONE"]),
                        memo = Converter.Convert<string>(Data["MEMO"])
                    };
                    // IsNullOrWhiteSpace also rejects names made only of spaces.
                    if (string.IsNullOrWhiteSpace(o.name))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Name"));
                        return;
                    }
                    if (string.IsNullOrWhiteSpace(o.type))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Types"));
                        return;
                    }
                    var postData = JsonConvert.SerializeObject(o);
                    var result = DataRequest.Post<int?>("/organization/add", postData);
                    if (result.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.AddSuccess"));
                        // Setting DialogResult on a window shown with ShowDialog closes it and
                        // makes ShowDialog return true, which the caller takes as a signal to
                        // refresh.
                        win.DialogResult = true;
                    }
                    else
                    {
                        // The server's message is not included here, only the localized failure
                        // text.
                        MessageBox.Show(Language.Get("Lang.AddFailed"));
                    }

                }
                else
                {
                    var o = new
                    {
                        id = id,
                        name = Converter.Convert<string>(Data["NAME"]),
                        alias = Converter.Convert<string>(Data["ALIAS"]),
                        type = Converter.Convert<string>(Data["TYPE"]),
                        address = Converter.Convert<string>(Data["ADDRESS"]),
                        contact = Converter.Convert<string>(Data["CONTACT"]),
                        phone = Converter.Convert<string>(Data["PHONE"]),
                        status = Converter.Convert<string>(Data["STATUS"]),
                        memo = Converter.Convert<string>(Data["MEMO"])
                    };
                    if (string.IsNullOrWhiteSpace(o.name))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Name"));
                        return;
                    }
                    if (string.IsNullOrWhiteSpace(o.type))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Types"));
                        return;
                    }
                    if (string.IsNullOrWhiteSpace(o.status))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.State"));
                        return;
                    }
                    var postData = JsonConvert.SerializeObject(o);
                    var result = DataRequest.Post<int?>("/organization/update", postData);
                    if (result.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.UpdateSuccess"));
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.UpdateFailed"));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Closing without setting DialogResult makes ShowDialog return false, so the list does not
        /// reload after a cancel.
        /// </summary>
        public void CloseWindown(Window win)
        {
            win.Close();
        }
    }
}
