/*
 * Shows the boxes of one order with their declared and actual weight and size, and confirms the
 * order's weight on the server. OrderId has to be set before QueryCommand runs, and Query ignores
 * a null or non-positive id. Confirming posts the id. When the cached auto-track configuration has
 * an enabled WEIGHING entry, it then adds a tracking record before closing the dialog with a true
 * result.
 */
using BRIVABEX.Models.Settings;
using Controls;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Models.Settings;
using Primary.Utils;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Collections.Generic;

namespace Primary.ViewModels.Operate
{
    class ConfirmationBoxWeightWindowViewModel : NotificationObject
    {
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<Window> CheckConfirmCommand { get; private set; }
        public DelegateCommand<System.Windows.Window> CloseCommand { get; private set; }

        private string _inputDictionary;
        /// <summary>
        /// Plain property over _inputDictionary without change notification, so bindings do not see
        /// values assigned in code.
        /// </summary>
        public string NumberType
        {
            get
            {
                return _inputDictionary;
            }
            set
            {
                _inputDictionary = value;
            }
        }
        /// <summary>
        /// Reads the stored OrderInputPreSettingModel through SerializeUtils on every access; the
        /// result is not kept.
        /// </summary>
        private OrderInputPreSettingModel SettingValue
        {
            get
            {
                return SerializeUtils.Get<OrderInputPreSettingModel>();
            }
        }
        private long? _orderId;
        public long? OrderId
        {
            get
            {
                return _orderId;
            }
            set
            {
                _orderId = value;
                RaisePropertyChanged(() => OrderId);
            }
        }

        private DataTable _itemBoxsData;
        public DataTable ItemBoxsData
        {
            get
            {
                return _itemBoxsData;
            }
            set
            {
                _itemBoxsData = value;
                RaisePropertyChanged(() => ItemBoxsData);
            }
        }

        /// <summary>
        /// ItemBoxsData starts as an empty table with no columns, so the grid stays blank until
        /// Query loads data.
        /// </summary>
        public ConfirmationBoxWeightWindowViewModel()
        {
            ItemBoxsData = new DataTable();
            QueryCommand = new DelegateCommand(Query);
         CloseCommand = new DelegateCommand<Window>(CloseWindown);
            CheckConfirmCommand = new DelegateCommand<Window>(Add);
        }
    
        /// <summary>
        /// Setting DialogResult closes a window opened with ShowDialog and makes that call return
        /// false.
        /// </summary>
        public void CloseWindown(Window win)
        {
            win.DialogResult = false;
        }

        /// <summary>
        /// Posts OrderId as plain text rather than JSON, so a null OrderId sends an empty string.
        /// Only a "success" status closes the dialog with true. A failed status or an exception
        /// shows Lang.SaveFailed with the reason and leaves the dialog open.
        /// </summary>
        public void Add(Window win)
        {
            try
            {
                Result<int?> res = DataRequest.Post<int?>("/order/weightConfirmation", OrderId.ToString(), 300000, true);
                if (res.Status == "success")
                {
                    // Each early exit below still reports success and closes with true. The
                    // tracking record is added only when the cache exists, holds an entry whose
                    // Action is WEIGHING, and that entry's AutoAdd is true.
                    List<OrderAutoTrack> OrderAutoTrackConfiguration = DataCache.OrderAutoTrack;
                    if(OrderAutoTrackConfiguration == null)
                    {
                        Toast.Show(Language.Get("Lang.SaveSuccess"));
                        win.DialogResult = true;
                        return;

                    }
                    OrderAutoTrack orderAutoTrack = OrderAutoTrackConfiguration.Find(o => "WEIGHING".Equals(o.Action));
                    if (orderAutoTrack == null)
                    {
                        Toast.Show(Language.Get("Lang.SaveSuccess"));
                        win.DialogResult = true;
                        return;
                    }
                    if (orderAutoTrack.AutoAdd == null || orderAutoTrack.AutoAdd == false)
                    {
                        Toast.Show(Language.Get("Lang.SaveSuccess"));
                        win.DialogResult = true;
                        return;
                    }
                    var api = new { orderId = OrderId, trackingAlias = orderAutoTrack.TrackingAlias, content = orderAutoTrack.TrackingName, result = 12 };
                    var track = JsonConvert.SerializeObject(api);
                    // Success is shown whatever trackResult holds, because the weight confirmation
                    // above has already succeeded.
                    Result<int?> trackResult = DataRequest.Post<int?>("/tracking/add", track, 300000, true);
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + res.Message);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Language.Get("Lang.SaveFailed") + ex.Message);
            }
        }

        /// <summary>
        /// Exceptions from the query are shown in a message box instead of leaving the command.
        /// </summary>
        private void Query()
        {
            try
            {
                if (OrderId == null || OrderId <= 0)
                    return;
                QueryAllBoxInfByOrderId(OrderId);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void QueryAllBoxInfByOrderId(long? orderId)
        {
            // Loads every box of the order except those with status 0. The volume and
            // actual_volume columns join the three sizes with '*' and count nulls as 0; for
            // example, length 40, width 30 and a null height give "40*30*0". row_status is 2 when
            // weight differs from actual_weight, with a null actual weight counted as 0, and 1
            // otherwise. A null weight makes the comparison unknown, so it falls to 1.
            string sql = String.Format(@"
                                              select pl.id,
                                                   pl.order_id,
                                                   pl.packing_no,
                                                   pl.weight,
                                                   pl.length,
                                                   pl.width,
                                                   pl.height,
                                                   nvl(pl.length,0) || '*' || nvl(pl.width,0) || '*' || nvl(pl.height,0) as volume,
                                                   pl.actual_weight,
                                                   pl.actual_length,
                                                   pl.actual_width,
                                                   pl.actual_height,
                                                    (case when pl.weight <> nvl(pl.actual_weight,0) then 2 else 1 end) as row_status,
                                                   nvl(pl.actual_length,0) || '*' || nvl(pl.actual_width,0) || '*' || nvl(pl.actual_height,0) as actual_volume
                                                   from t_packing_list pl
                                                   where   pl.status <> 0
                                                    and  pl.order_id = {0}
                                            ", orderId);
            ItemBoxsData = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
        }
    }
}
