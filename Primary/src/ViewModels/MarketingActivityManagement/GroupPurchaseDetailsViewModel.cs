/*
 * Shows one group-purchase activity chosen by Id. Query reads the activity row into the header
 * properties and derives MakeGroupStatus from the used weight against the weight limit and from
 * the end time. It then loads one row per participant into Data, with each participant's items
 * collapsed into a single text and its STATUS replaced by that derived label. Export asks the
 * server for a spreadsheet of the same activity, receives it as Base64 text and writes it to a
 * path the user picks. The constructor binds Export, Query and CloseWindown to commands and loads
 * nothing, so Id must be set and QueryCommand run before the properties hold data.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Windows;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;

using Core.Proxy;

using Primary.Utils;

using System.IO;

using System.Linq;

namespace Primary.ViewModels.MarketingActivityManagement
{
    internal class GroupPurchaseDetailsViewModel : NotificationObject
    {

        public DelegateCommand ExportCommand
        {
            private set;
            get;
        }


        public DelegateCommand ChangeDamagesCommand
        {
            private set;
            get;
        }
        public DelegateCommand QueryCommand
        {
            private set;
            get;
        }

        public DelegateCommand<Window> CloseCommand
        {
            private set;
            get;
        }
        public DelegateCommand<Window> SaveCommand
        {
            private set;
            get;
        }

        private DataTable _saveData;
        public DataTable SaveData
        {
            get
            {
                return this._saveData;
            }
            set
            {
                this._saveData = value;
                this.RaisePropertyChanged("SaveData");
            }
        }


        private int? _isCanShip;

        public int? IsCanShip
        {
            get
            {
                return this._isCanShip;
            }
            set
            {
                this._isCanShip = value;
                this.RaisePropertyChanged("IsCanShip");
            }
        }

        private long? _id;

        public long? Id
        {
            get
            {
                return this._id;
            }
            set
            {
                this._id = value;
                this.RaisePropertyChanged("Id");
            }
        }


        private int? _clientId;

        public int? ClientId
        {
            get
            {
                return this._clientId;
            }
            set
            {
                this._clientId = value;
                this.RaisePropertyChanged("ClientId");
            }
        }

        /// <summary>
        /// Participant rows for display; Query builds the whole table, rewrites each row's STATUS,
        /// and only then assigns it here.
        /// </summary>
        private DataTable _data;

        public DataTable Data
        {
            get
            {
                return this._data;
            }
            set
            {
                this._data = value;
                this.RaisePropertyChanged("Data");
            }
        }

        private string _groupBuyingName;

        public string GroupBuyingName
        {
            get
            {
                return this._groupBuyingName;
            }
            set
            {
                this._groupBuyingName = value;
                this.RaisePropertyChanged("GroupBuyingName");
            }
        }

        /// <summary>
        /// Holds one of three labels set by Query: success when the used weight reaches the limit,
        /// failure when the end time has passed without that, and in progress otherwise.
        /// </summary>
        private string _makeGroupStatus;
        public string MakeGroupStatus
        {
            get
            {
                return this._makeGroupStatus;
            }
            set
            {
                this._makeGroupStatus = value;
                this.RaisePropertyChanged("MakeGroupStatus");
            }
        }

        private string _titile;
        public string Titile
        {
            get
            {
                return this._titile;
            }
            set
            {
                this._titile = value;
                this.RaisePropertyChanged("Titile");
            }
        }

        private int? _groupBuyingStatus;
        public int? GroupBuyingStatus
        {
            get
            {
                return this._groupBuyingStatus;
            }
            set
            {
                this._groupBuyingStatus = value;
                this.RaisePropertyChanged("GroupBuyingStatus");
            }
        }

        private string _groupBuyingPrice;
        public string GroupBuyingPrice
        {
            get
            {
                return this._groupBuyingPrice;
            }
            set
            {
                this._groupBuyingPrice = value;
                this.RaisePropertyChanged("GroupBuyingPrice");
            }
        }

        /// <summary>
        /// The activity's WEIGHT_LIMIT column; Query compares UseWeight against it to pick
        /// MakeGroupStatus.
        /// </summary>
        private decimal? _referenceWeight;
        public decimal? ReferenceWeight
        {
            get
            {
                return this._referenceWeight;
            }
            set
            {
                this._referenceWeight = value;
                this.RaisePropertyChanged("ReferenceWeight");
            }
        }
        /// <summary>
        /// The sum of weight times quantity over every participant item of the activity, as
        /// computed in the first query of Query.
        /// </summary>
        private decimal? _useWeight;
        public decimal? UseWeight
        {
            get
            {
                return this._useWeight;
            }
            set
            {
                this._useWeight = value;
                this.RaisePropertyChanged("UseWeight");
            }
        }

        private string _groupPurchaseProductName;
        public string GroupPurchaseProductName
        {
            get
            {
                return this._groupPurchaseProductName;
            }
            set
            {
                this._groupPurchaseProductName = value;
                this.RaisePropertyChanged("GroupPurchaseProductName");
            }
        }
        /// <summary>
        /// The end time decides between the failure and in-progress labels when the weight limit
        /// has not been reached.
        /// </summary>
        private DateTime? _endTime;
        public DateTime? EndTime
        {
            get
            {
                return this._endTime;
            }
            set
            {
                this._endTime = value;
                this.RaisePropertyChanged("EndTime");
            }
        }

        private DateTime? _startTime;

        public DateTime? StartTime
        {
            get
            {
                return this._startTime;
            }
            set
            {
                this._startTime = value;
                this.RaisePropertyChanged("StartTime");
            }
        }

        private DataRowView _row;
        public DataRowView Row
        {
            get
            {
                return this._row;
            }
            set
            {
                this._row = value;
                this.RaisePropertyChanged("Row");
            }
        }

        public GroupPurchaseDetailsViewModel()
        {
            this.ExportCommand = new DelegateCommand(Export);
            this.QueryCommand = new DelegateCommand(this.Query);
            this.CloseCommand = new DelegateCommand<Window>(CloseWindown);
        }


        public void Export()
        {
            try
            {
                // Only the activity id is sent; the server builds the workbook and returns its
                // bytes.
                object obj = new { id = this.Id };

                var res = DataRequest.Post<object>("/group/download", Newtonsoft.Json.JsonConvert.SerializeObject(obj), 300000);
                // On success, res.Data must be a Base64 string: the string cast or the decode
                // throws otherwise, and the catch below shows that message.
                if (res.Status == "success")
                {
                    System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
                    sfd.Filter = "Excel文件|*.xls;*.xlsx";
                    sfd.RestoreDirectory = true;
                    // The suggested name is the localized Lang.GroupDetails text, then today's
                    // date as yyyyMMdd, then .xlsx, even though the filter also accepts .xls.
                    sfd.FileName = Language.Get("Lang.GroupDetails") + DateTime.Now.ToString("yyyyMMdd") + ".xlsx";
                    // Cancelling the dialog discards the downloaded data without writing anything.
                    if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        byte[] ffdata = Convert.FromBase64String((string)res.Data);
                        // An existing file at the chosen path is removed before the new bytes are
                        // written.
                        if (File.Exists(sfd.FileName))
                        {
                            File.Delete(sfd.FileName);
                        }
                        File.WriteAllBytes(sfd.FileName, ffdata);
                        // The saved file is handed to Process.Start only when the user answers
                        // Yes.
                        if (MessageBox.Show(Language.Get("Lang.DownloadCompletedOpenNow"), Language.Get("Lang.Title.Alert"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            Process.Start(sfd.FileName);
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.DownloadFailed") + res.Message);
                }
            }
            catch (Exception ex)
            {
                // Request, decode, file and launch errors all end up here, and only their message
                // is shown.
                MessageBox.Show(ex.Message);
            }
        }

        public void Query()
        {
            // The activity id is written straight into the SQL text. category_name joins every
            // item category of the activity with wm_concat. useWeight sums weight times quantity
            // across all participants; participants without items add nulls that SUM ignores, and
            // an activity with no participants yields null.
            var Data = DataRequest.Query($@"SELECT t.*,
                                           (SELECT wm_concat(i.category_name)
                                              FROM t_group_activity_item i
                                             where t.id = i.group_activity_id) category_name,
                                           (SELECT sum(pi.weight * pi.quantity)
                                              FROM t_group_participate p 
                                              left join t_group_participate_item pi
                                                on p.id = pi.group_participate_id
                                              where p.group_activity_id = t.id
                                             ) useWeight
                                      FROM t_group_activity t
                                     where t.id={this.Id}", true).Rows;
            // Each row overwrites the same properties, so the last row's values remain; when no
            // row matches, the properties keep whatever they held before.
            foreach (DataRow dr in Data)
            {
                this.GroupBuyingName = Converter.Convert<string>(dr["GROUP_NAME"].ToString());
                this.GroupBuyingStatus = Converter.Convert<int?>(dr["STATUS"].ToString());
                this.GroupBuyingPrice = Converter.Convert<string>(dr["GROUP_PRICE"].ToString());
                this.UseWeight = Converter.Convert<decimal?>(dr["USEWEIGHT"].ToString());
                this.ReferenceWeight = Converter.Convert<decimal?>(dr["WEIGHT_LIMIT"].ToString());
                this.GroupPurchaseProductName = Converter.Convert<string>(dr["CATEGORY_NAME"].ToString());
                this.StartTime = Converter.Convert<DateTime?>(dr["BEGIN_TIME"]);
                this.EndTime = Converter.Convert<DateTime?>(dr["END_TIME"]);
            }

            // For example, UseWeight 120 against a limit of 100 gives success. With nullable
            // operands, > is false if either side is null, but == is true when both are null, so
            // two nulls count as success and a single null does not.
            if (this.UseWeight > this.ReferenceWeight || this.UseWeight == this.ReferenceWeight)
            {

                this.MakeGroupStatus = "拼团成功";
            }
            else
            {
                // For example, UseWeight 80 against a limit of 100 gives failure if EndTime is
                // earlier than now and in progress if it is later; a null EndTime makes the
                // comparison false, so it also gives in progress.
                if (System.DateTime.Now > this.EndTime)
                {
                    this.MakeGroupStatus = "拼团失败";
                }
                else
                {
                    this.MakeGroupStatus = "拼团中";
                }

            }

            // The inner query groups each participant with its items, turning each item into text
            // such as Box(长:10,宽:20,高:30,数量:2,重量:5,价值:100) and joining those with wm_concat; the
            // left joins keep participants that have no items. Rows are sorted newest first before
            // the outer select adds rownum, so the numbers 1, 2, 3 follow that order.
            DataTable dt = DataRequest.Query($@"select tt.*, rownum
                                                      from (select t.*
                                                              from (select gp.name,
                                                                           gp.contact,
                                                                           gp.contact_tel,
                                                                           gp.manager_name,
                                                                           gp.create_date,
                                                                           gp.status,
                                                                           wm_concat(ai.category_name || '('
                                                                                   || '长:' || i.length ||',宽:'
                                                                                   || i.width || ',高:' || i.height ||
                                                                                       ',数量:' || i.quantity || ',重量:' || i.weight ||',价值:' || i.value || ')') items
                                                                      from T_GROUP_PARTICIPATE gp
                                                                      left join T_GROUP_PARTICIPATE_ITEM  i
                                                                        on gp.id = i.group_participate_id
                                                                      left join t_group_activity_item ai
                                                                        on ai.id = i.group_activity_item_id
                                                                     where gp.group_activity_id ={this.Id}
                                                                     group by gp.id,
                                                                              gp.name,
                                                                              gp.contact,
                                                                              gp.contact_tel,
                                                                              gp.manager_name,
                                                                              gp.create_date,
                                                                              gp.status) t
                                                             order by t.create_date desc) tt
                                                    ", Utils.DataColumnUtils.IsSelectedDefaultFalse);
            // Each participant's own STATUS value is replaced by the activity-level label, so
            // every row shows the same text.
            foreach (var item in dt.Rows)
            {
                ((DataRow)item)["STATUS"] = MakeGroupStatus;
            }

            // The table is assigned after the loop, so one change notification carries the
            // finished rows.
            this.Data = dt;
        }


        /// <summary>
        /// Closes the window directly without setting DialogResult.
        /// </summary>
        public void CloseWindown(Window win)
        {
            win.Close();
        }

    }
}
