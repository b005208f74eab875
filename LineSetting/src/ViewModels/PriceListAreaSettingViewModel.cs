/*
 * Edits the areas of one price list. Query loads them by Id into Data, with an added IsSelected
 * column, and the grid's current row is Row. Save, Update and Delete post JSON to the backend's
 * /area endpoints, then re-query or drop rows when the post succeeds. Des holds the destination
 * text, typed by the user or copied from the row by PriceSelect, and SelectDes narrows DataDes
 * from the full SaveDataDes list as Des changes. Id must be set before Query. Save and Update
 * check Des, AREA_ID and Id before posting.
 */
using System;
using System.Data;
using System.Linq;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json;
using LineSetting.Data;
using LineSetting.Models;
using LineSetting.Utils;

namespace LineSetting.ViewModels
{
    public class PriceListAreaSettingViewModel : NotificationObject
    {
        private string _name;
        private DataTable _data;
        private DataRowView _row;
        private List<Destination> _dataDes;
        private List<Destination> _saveDataDes;
        private bool _isDropDownOpen;

        private string _des;
        private int _status = 1;

        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand SelectDesCommand { get; private set; }
        public DelegateCommand UpdateCommand { get; private set; }
        public DelegateCommand PriceSelectedCommand { get; private set; }


        public PriceListAreaSettingViewModel()
        {
            // SaveDataDes keeps the full destination list and DataDes is the one SelectDes
            // filters, so an empty Des can restore DataDes from SaveDataDes.
            SaveDataDes = new DynamicDataProvider().Destination;
            DataDes = new DynamicDataProvider().Destination;

            QueryCommand = new DelegateCommand(Query);
            AddCommand = new DelegateCommand(Add);
            SaveCommand = new DelegateCommand(Save);
            DeleteCommand = new DelegateCommand(Delete);
            SelectDesCommand = new DelegateCommand(SelectDes);
            UpdateCommand = new DelegateCommand(Update);
            PriceSelectedCommand = new DelegateCommand(PriceSelect);
        }

        #region Propertys

        /// <summary>
        /// Query filters areas by this price list id, and Save, Update and Delete send it as
        /// priceId; 0 stops them with a message or, in Delete, silently.
        /// </summary>
        public int Id { get; set; }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        public DataTable Data
        {
            get => _data;
            set
            {
                _data = value;
                RaisePropertyChanged(nameof(Data));
            }
        }

        public DataRowView Row
        {
            get => _row;
            set
            {
                _row = value;
                RaisePropertyChanged(nameof(Row));
                // Editable is derived from Row, so it is raised here for its bindings to re-read
                // it.
                RaisePropertyChanged("Editable");
            }
        }

        public bool Editable
        {
            get
            {
                if (Row != null)
                {
                    return true;
                }
                return false;
            }
        }

        public List<Destination> DataDes
        {
            get => _dataDes;
            set
            {
                _dataDes = value;
                RaisePropertyChanged(nameof(DataDes));
            }
        }

        public List<Destination> SaveDataDes
        {
            get => _saveDataDes;
            set
            {
                _saveDataDes = value;
                RaisePropertyChanged(nameof(SaveDataDes));
            }
        }

        public bool IsDropDownOpen
        {
            get => _isDropDownOpen;
            set
            {
                _isDropDownOpen = value;
                RaisePropertyChanged(nameof(IsDropDownOpen));
            }
        }

        public string Des
        {
            get => _des;
            set
            {
                _des = value;
                RaisePropertyChanged(nameof(Des));
            }
        }

        public int Status
        {
            get => _status;
            set
            {
                _status = value;
                RaisePropertyChanged(nameof(Status));
            }
        }

        #endregion

        #region methods

        public void Query()
        {
            // is_valid is 1 when t_des has a row whose name equals the area's name, else 0. The ?
            // placeholder takes Id.
            var sql = @"
                 SELECT t.area_id,
                        t.name,
                        t.status,
                        t.memo,
                        t.create_user,
                        t.create_date,
                        t.modify_user,
                        t.modify_date,
                        t.estimated_time,
                        t.price_id,
                        t.WEIGHT_LIMIT,
                        t.LENGTH_LIMIT,
                        t.VOLUME_LIMIT,
                        t.DESCRIPTION,
                        (case when t2.id is null then 0 else 1 end) as is_valid
                        FROM       t_area t
                  left join t_des t2
                    on t.name = t2.name
                 where t.price_id =?
                ";
            // IsSelectedDefaultFalse builds a new column on each call, since a DataColumn can
            // belong to one DataTable only. Replacing Data discards rows added with Add but not
            // yet saved.
            Data = DataRequest.Query(sql, new object[] { Id}, DataColumnUtils.IsSelectedDefaultFalse);
        }

        public void Save()
        {
            if (Row == null)
            {
                return;
            }

            if (Des == "")
            {
                MessageBox.Show(Language.Get("Lang.Validate.Required", "Lang.Des"));
                return;
            }

            // Any AREA_ID that converts to 0 stops the save with the partition-required message.
            var areaId = Converter.Convert<int>(Row["AREA_ID"].ToString());
            if (areaId == 0)
            {
                MessageBox.Show(Language.Get("Lang.Validate.Required", "Lang.Partition"));
                return;
            }

            if (Id == 0)
            {
                MessageBox.Show(Language.Get("Lang.Validate.Required", "Lang.PriceList"));
                return;
            }

            // name carries Des, the chosen destination, while memo carries the row's own NAME. A
            // DBNull cell is not null, so its ToString gives "".
            var param = new
            {
                areaId = Converter.Convert<int?>(Row["AREA_ID"]),
                name = Des,
                memo = Row["NAME"] == null ? "" : Row["NAME"].ToString(),
                estimatedTime = Row["ESTIMATED_TIME"] ?? "",
                weightLimit = Converter.Convert<decimal?>(Row["WEIGHT_LIMIT"]),
                lengthLimit = Converter.Convert<decimal?>(Row["LENGTH_LIMIT"]),
                volumeLimit = Converter.Convert<decimal?>(Row["VOLUME_LIMIT"]),
                priceId = Id,
                description = Row["DESCRIPTION"] == null ? "" : Row["DESCRIPTION"].ToString()
            };
            try
            {
                //服务器参数
                var json = JsonConvert.SerializeObject(param);
                var result = DataRequest.Post<int?>("/area/add", json);
                if (result.Status == "success")
                {
                    MessageBox.Show(Language.Get("Lang.SaveSuccess"));
                    // Re-reading replaces Data, so the grid shows the server's rows, including the
                    // saved area's is_valid.
                    Query();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + result.Message);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void Update()
        {
            if (Des == "")
            {
                MessageBox.Show(Language.Get("Lang.Validate.Required", "Lang.Des"));
                return;
            }
            try
            {
                var areaId = Converter.Convert<int>(Row["AREA_ID"]);
                if (areaId == 0)
                {
                    MessageBox.Show(Language.Get("Lang.Validate.Required", "Lang.Partition"));
                    return;
                }

                if (Id == 0)
                {
                    MessageBox.Show(Language.Get("Lang.Validate.Required", "Lang.PriceList"));
                    return;
                }

                // Unlike Save, this also sends STATUS, and it converts the limits from their text
                // to non-nullable decimals.
                var param = new
                {
                    areaId = Converter.Convert<int>(Row["AREA_ID"]),
                    name = Des,
                    memo = Row["NAME"] == null ? "" : Row["NAME"].ToString(),
                    status = Converter.Convert<int>(Row["STATUS"]),
                    estimatedTime = Row["ESTIMATED_TIME"] == null ? "" : Row["ESTIMATED_TIME"].ToString(),
                    weightLimit = Converter.Convert<decimal>(Row["WEIGHT_LIMIT"].ToString()),
                    lengthLimit = Converter.Convert<decimal>(Row["LENGTH_LIMIT"].ToString()),
                    volumeLimit = Converter.Convert<decimal>(Row["VOLUME_LIMIT"].ToString()),
                    priceId = Id,
                    description = Row["DESCRIPTION"] == null ? "" : Row["DESCRIPTION"].ToString()
                };
                //服务器参数
                var json = JsonConvert.SerializeObject(param);
                var result = DataRequest.Post<int?>("/area/update", json);
                if (result.Status == "success")
                {
                    MessageBox.Show(Language.Get("Lang.UpdateSuccess"));
                    // A successful update reloads Data as Save does, so the current Row is
                    // replaced along with the table.
                    Query();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.UpdateFailed") + " " + result.Message);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void PriceSelect()
        {
            if (Row != null)
            {

                // This copies the area's name into Des, the text that Save and Update send as
                // name.
                Des = Row["NAME"] == null ? "" : Row["NAME"].ToString();
            }
        }

        public void Add()
        {
           // The new row takes each column's default, so IsSelected is False and the other cells
           // are DBNull until edited. It exists only in Data until Save posts it.
           var row = Data.NewRow();
           Data.Rows.Add(row);
        }

        public void Delete()
        {
            var message = "";
            if (Id == 0)
            {
                return;
            }

            //服务器上执行删除操作
            var deletedList = new List<DataRow>();
            // IsSelected has no DataType, so it holds strings and its false default is stored as
            // "False"; only rows holding the text "True" are deleted. Matching rows are gathered
            // first because removing from Data.Rows while enumerating it would throw.
            foreach (DataRow r in Data.Rows)
            {
                if (r["IsSelected"].Equals("True"))
                {
                    deletedList.Add(r);
                }
            }

            foreach (var r in deletedList)
            {
                //服务器参数
                var param = new
                {
                    name = r["NAME"] == null ? "" : r["NAME"].ToString(),
                    priceId = Id
                };
                var json = JsonConvert.SerializeObject(param);
                // Each area is deleted by name and price list. A success removes it from Data at
                // once, so earlier deletions stay done even if a later one fails.
                var result = DataRequest.Post<int?>("/area/delete", json);
                if (result.Status == "success")
                {
                    Data.Rows.Remove(r);
                }
                else
                {
                    // Failures are collected here and shown in one message after the loop.
                    message = message + (r["NAME"] == null ? "" : r["NAME"].ToString() + " " + result.Message);
                }
                
            }
            if (message != "")
            {
                MessageBox.Show(message);
            }
        }

        #endregion methods

        #region privates

        private void SelectDes()
        {
            try
            {
                if (Des == "")
                {
                    // An empty text shows every destination again.
                    DataDes = SaveDataDes;
                }
                else
                {
                    var Chars = Des.ToCharArray();
                    // Each pass overwrites DataDes, so only the last character picks the filter.
                    // For example, "广州" ends in U+5DDE, inside the CJK ideograph range
                    // 0x4E00–0x9FBB, so names containing the text are matched. "GZ" ends in 'Z',
                    // so codes containing the upper-cased, trimmed text are matched.
                    for (var i = 0; i < Chars.Length; i++)
                    {
                        if (Chars[i] >= 0x4e00 && Chars[i] <= 0x9fbb)
                        {
                            DataDes = SaveDataDes.Where(p => p.Name.Contains(Des)).ToList();
                        }
                        else
                        {
                            DataDes = SaveDataDes.Where(P => !string.IsNullOrEmpty(P.Code) && P.Code.Contains(Des.ToUpper().Trim())).ToList();
                        }
                    }
                }

                // The drop-down opens after every filter, also when nothing matches.
                IsDropDownOpen = true;
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Closes the window given by the caller; nothing is saved first.
        /// </summary>
        public void Cancel(Window window)
        {
            window.Close();
        }

        #endregion privates
    }
}
