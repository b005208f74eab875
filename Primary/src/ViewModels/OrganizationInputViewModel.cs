/*
 * Drives a dialog that creates or edits one row of t_organization. Query loads the row for Id into
 * Data as a dictionary, and Save reads it back through upper-case column keys. Save decides
 * between add and update from Data's ID entry rather than from Id. It then checks the required
 * fields and posts JSON to the server, and on success it sets the window's DialogResult to true.
 * Visibility is derived from Id, so the Id setter also announces a Visibility change.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Core.Proxy;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;

using NLog;

using Newtonsoft.Json;

using Primary.Utils;

namespace Primary.ViewModels
{
    public class OrganizationInputViewModel : NotificationObject
    {
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }

        private int? _id;
        public int? Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                this.RaisePropertyChanged("Id");
                // Visibility has no setter or field of its own, so it is re-announced here for
                // bindings to read it again.
                this.RaisePropertyChanged("Visibility");
            }
        }

        private Dictionary<string, object> _data;
        public Dictionary<string, object> Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
                this.RaisePropertyChanged("Data");
            }
        }

        /// <summary>
        /// Returns Collapsed when Id is null and Visible otherwise, as strings rather than the
        /// Visibility enum.
        /// </summary>
        public string Visibility
        {
            get
            {
                return Id == null ? "Collapsed" : "Visible";
            }
        }

        public OrganizationInputViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            SaveCommand = new DelegateCommand<Window>(Save);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
        }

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
                // Id is passed as the single ? parameter; any failure is shown in a message box
                // and leaves Data unchanged.
                Data = DataRequest.QueryDictionary(sql, new object[] { Id }, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void Save(Window win)
        {
            // There is nothing to save before Query has produced data.
            if (Data == null)
            {
                return;
            }

            try
            {
                // A missing ID key makes the dictionary indexer throw, which the outer catch
                // reports; a null ID selects the add branch.
                var id = Converter.Convert<int?>(Data["ID"]);
                if (id == null)
                {
                    // 新增
                    var organization = new
                    {
                        name = Converter.Convert<string>(Data["NAME"]),
                        alias = Converter.Convert<string>(Data["ALIAS"]),
                        type = Converter.Convert<string>(Data["TYPE"]),
                        address = Converter.Convert<string>(Data["ADDRESS"]),
                        contact = Converter.Convert<string>(Data["CONTACT"]),
                        phone = Converter.Convert<string>(Data["PHONE"]),
                        memo = Converter.Convert<string>(Data["MEMO"])
                    };

                    // 判断数据是否有错
                    if (string.IsNullOrWhiteSpace(organization.name))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Name"));
                        return;
                    }

                    // An add needs a name and a type that are not blank or whitespace; alias,
                    // address, contact, phone and memo may be empty.
                    if (string.IsNullOrWhiteSpace(organization.type))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Types"));
                        return;
                    }


                    // 发送请求
                    var str = JsonConvert.SerializeObject(organization);
                    var res = DataRequest.Post<int?>("/organization/add", str);
                    if (res.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.AddSuccess"));
                        // Setting DialogResult on a WPF window shown with ShowDialog closes it and
                        // hands true back to the opener.
                        win.DialogResult = true;
                    }
                    else
                    {
                        // Only a generic failure text is shown here; the server's message is not
                        // included.
                        MessageBox.Show(Language.Get("Lang.AddFailed"));
                    }
                }
                else
                {
                    // 修改
                    var organization = new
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

                    // 判断数据是否有错
                    if (string.IsNullOrWhiteSpace(organization.name))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Name"));
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(organization.type))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Types"));
                        return;
                    }
                    // Status is required only when updating; the add payload carries no status at
                    // all.
                    if (string.IsNullOrWhiteSpace(organization.status))
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.State"));
                        return;
                    }

                    // 发送请求
                    var str = JsonConvert.SerializeObject(organization);
                    var res = DataRequest.Post<int?>("/organization/update", str);
                    if (res.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.UpdateSuccess"));
                        // As in the add branch, a true DialogResult closes the dialog and signals
                        // success to the opener.
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.UpdateFailed"));
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Closes the window without setting DialogResult, so the opener does not receive true.
        /// </summary>
        public void CloseWindown(Window win)
        {
            win.Close();
        }
    }
}
