/*
 * Shows the warehouse-fee detail lines of one bill item and lets the user edit or delete the
 * selected lines. Query reads the lines for ItemId into DataList, and the parent bill's volume,
 * billed volume and amount into DataOne and the three summary properties. Menu acts only on rows
 * of DataList whose IsSelected value parses as true and posts each change to the server. A
 * successful update reloads through Query, while a successful delete removes rows from DataList in
 * place. ItemId has to be set before QueryCommand runs, since both SQL statements filter on it.
 */
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace Primary.ViewModels.FinanceManage
{
    internal class WarehouseFeeDetailsViewModel : NotificationObject
    {
        /// <summary>
        /// Runs Query with whatever ItemId holds at that moment.
        /// </summary>
        public DelegateCommand QueryCommand { get; private set; }
        /// <summary>
        /// Takes "Modify" or "Delete" as its parameter; any other string does nothing.
        /// </summary>
        public DelegateCommand<string> MenuCommand { get; private set; }


        /// <summary>
        /// Each Query replaces this table whole. Menu reads selections from it, and Delete edits
        /// its Rows directly.
        /// </summary>
        private DataTable _dataList;
        public DataTable DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;
                RaisePropertyChanged("DataList");
            }
        }

        /// <summary>
        /// Holds the parent bill's summary row. Only its first row is read, to fill Volume,
        /// WeightVolume and Amount.
        /// </summary>
        private DataTable _dataOne;
        public DataTable DataOne
        {
            get { return _dataOne; }
            set
            {
                _dataOne = value;
                RaisePropertyChanged("DataOne");
            }
        }


        /// <summary>
        /// Used both as the detail lines' item_id and as the parent bill's id in Query.
        /// </summary>
        private int? _itemId;
        public int? ItemId
        {
            get { return _itemId; }
            set
            {
                _itemId = value;
                RaisePropertyChanged("ItemId");
            }
        }

        /// <summary>
        /// Raw volume of the parent bill, copied from DataOne.
        /// </summary>
        private decimal? _volume;
        public decimal? Volume
        {
            get { return _volume; }
            set
            {
                _volume = value;
                RaisePropertyChanged("Volume");
            }
        }

        /// <summary>
        /// Billed volume, already rounded by the SQL in Query.
        /// </summary>
        private decimal? _weightVolume;
        public decimal? WeightVolume
        {
            get { return _weightVolume; }
            set
            {
                _weightVolume = value;
                RaisePropertyChanged("WeightVolume");
            }
        }

        private decimal? _amount;
        public decimal? Amount
        {
            get { return _amount; }
            set
            {
                _amount = value;
                RaisePropertyChanged("Amount");
            }
        }

        /// <summary>
        /// Wires both commands to private handlers; nothing is loaded until QueryCommand runs.
        /// </summary>
        public WarehouseFeeDetailsViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            MenuCommand = new DelegateCommand<string>(Menu);
        }

        private void Query()
        {
            #region 查询费用数据
            try
            {
                // ItemId is formatted straight into the SQL text.
                String sql = String.Format(@"       
                                            select 
                                                   a.id,
                                                   a.item_id,
                                                   a.status,
                                                   a.memo,
                                                   a.sku,
                                                   a.sku_age,
                                                   a.weight,
                                                   a.volume,
                                                   a.quantity from t_bill_warehousing_fee_item a where a.item_id={0}",ItemId);

                // Menu later reads an IsSelected column from these rows and parses it as a bool.
                DataList = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
                // An empty result only shows a toast; the summary query below still runs.
                if (DataList == null || DataList.Rows.Count == 0)
                {
                    Toast.Show(Language.Get("Lang.QueryEmpty"));
                }

                // The decode rounds a volume below one up with ceil, and otherwise
                // weight_volume is ceil(volume * 10) / 10. For example, 1.1005 gives
                // ceil(11.005) / 10 = 1.2, and 0.43 gives ceil(0.43) = 1. A volume that is
                // already on a tenth, such as 2.3, stays 2.3.
                String sqlTwo = String.Format(@"select p.volume,
                                                       decode(sign(p.volume - 1), -1, ceil(p.volume), ceil(p.volume * 10) / 10) weight_volume, --计费体积 小于1：向上取整 大于1：如1.1005方 换算成 1.2方
                                                       p.amount from t_client_bill_warehousing_fee p where p.id={0}", ItemId);

                DataOne = DataRequest.Query(sqlTwo, DataColumnUtils.IsSelectedDefaultFalse);
                // With no parent row, the three summary properties keep their previous values.
                if (DataOne.Rows.Count > 0)
                {
                    Volume = Converter.Convert<decimal?>(DataOne.Rows[0]["VOLUME"]);
                    WeightVolume = Converter.Convert<decimal?>(DataOne.Rows[0]["WEIGHT_VOLUME"]);
                    Amount = Converter.Convert<decimal?>(DataOne.Rows[0]["AMOUNT"]);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            #endregion
        }

        /// <summary>
        /// Both branches first collect the rows whose IsSelected text parses as true. With none
        /// selected, a hint is shown and nothing is sent.
        /// </summary>
        private void Menu(string type)
        {
            //修改
            if (type == "Modify")
            {
                #region Modify
               
                    try
                    {
                        List<DataRow> details = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();

                        if (details.Count > 0)
                        {
                            foreach (var item in details)
                            {
                                // Only these seven columns go into the update payload; item_id and
                                // sku are left out.
                                var detailsdata = new
                                {
                                    id = item["ID"],
                                    sku_age = item["SKU_AGE"],
                                    weight = item["WEIGHT"],
                                    volume = item["VOLUME"],
                                    quantity = item["QUANTITY"],
                                    status = item["STATUS"],
                                    memo = item["MEMO"],

                                };

                                try
                                {
                                    String requestJson = JsonConvert.SerializeObject(detailsdata);
                                    // One request is sent per selected row, so three selected rows
                                    // make three calls.
                                    Result<object> result = DataRequest.Post<object>("/fm/clientBill/updateWarehousingFee", requestJson, 300000, true);
                                    if (result.Status == "success")
                                    {
                                        MessageBox.Show(Language.Get("Lang.UpdateSuccess"));
                                        // Reloading replaces DataList, but the loop goes on over
                                        // the row objects captured before the reload.
                                        Query();
                                    }
                                    else
                                    {
                                        // A failed row does not stop the loop; the next selected
                                        // row is still posted.
                                        MessageBox.Show(Language.Get("Lang.UpdateFailed") + " " + EH.Parse(result.Message));
                                    }
                                }
                                catch (Exception e)
                                {
                                    MessageBox.Show(e.Message);
                                    // An exception stops the remaining rows, but rows already
                                    // updated stay updated.
                                    return;
                                }

                            }
                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message);
                    }
               
                #endregion
            }
            //删除
            if (type == "Delete")
            {
                #region 删除
                try
                {
                    List<DataRow> details = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                    if (details.Count > 0)
                    {
                        // Any answer other than OK cancels before a request is built.
                        if (MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected"), Language.Get("Lang.Title.Hint"), MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                            return;

                        List<object> detailslist = new List<object>();
                        List<DataRow> rowlist = new List<DataRow>();
                        foreach (var item in details)
                        {
                            // Each entry serialises to an object with one "id" field, so the body
                            // is a JSON array such as [{"id":5},{"id":7}].
                            var entry = new Dictionary<string, long>();
                            entry.Add("id", long.Parse(item["ID"].ToString()));

                            detailslist.Add(entry);
                            rowlist.Add(item);
                        }
                        try
                        {
                            String requestJson = JsonConvert.SerializeObject(detailslist);
                            // All selected ids go in a single request, unlike Modify, which posts
                            // row by row.
                            Result<object> result = DataRequest.Post<object>("/fm/clientBill/deleteWarehousingFee", requestJson, 300000, true);
                            if (result.Status == "success")
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteSuccess"));
                                // Rows are removed locally instead of re-querying, so the other
                                // rows and their selection state stay as they were. The summary
                                // values are not refreshed here.
                                foreach (var item in rowlist)
                                {
                                    DataList.Rows.Remove(item);
                                }
                            }
                            else
                            {
                                // On failure no row is removed from DataList.
                                MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + EH.Parse(result.Message));
                                return;
                            }
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(e.Message);
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
                #endregion
            }
        }

    }
}
