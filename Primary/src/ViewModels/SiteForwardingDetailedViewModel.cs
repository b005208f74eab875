/*
 * Looks up one bag's site-forwarding header and per-waybill piece totals, shows them, and exports
 * the totals to Excel. Query needs a bag number and can also filter by a waybill substring. It
 * fills Dic with the bag's header row and DataTable with one row per waybill. Export writes out
 * whatever DataTable the last successful Query left, so Query has to run first.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Export;
using Primary.Utils;
using Primary.Models;

namespace Primary.ViewModels
{
    /// <summary>
    /// Holds a volumetric flag and an optional weight. Neither property has any logic.
    /// </summary>
    public class IsVolumetric
    {
        public bool VOLUMETRIC { get; set; }
        public decimal? WEIGHT { get; set; }
    }

    public class SiteForwardingDetailedViewModel : NotificationObject
    {
        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }

        private string _wayBillNum;
        public string WayBillNum
        {
            get { return _wayBillNum; }
            set { _wayBillNum = value; RaisePropertyChanged("WayBillNum"); }
        }
        private string _bagNum;
        public string BagNum
        {
            get { return _bagNum; }
            set { _bagNum = value; RaisePropertyChanged("BagNum"); }
        }



        private DataTable _dataTable;
        public DataTable DataTable
        {
            get { return _dataTable; }
            set
            {
                _dataTable = value;
                RaisePropertyChanged("DataTable");
            }
        }

        private Dictionary<String, Object> _dic;
        public Dictionary<String, Object> Dic
        {
            get { return _dic; }
            set
            {
                _dic = value;
                RaisePropertyChanged("Dic");
            }
        }

        public SiteForwardingDetailedViewModel()
        {
            ExportCommand = new DelegateCommand(Export);
            QueryCommand = new DelegateCommand(Query);
            CloseCommand = new DelegateCommand<Window>(Close);
        }

        public void Export()
        {
            // Each column pairs a localized header with a column name returned by sql2 in Query.
            // The computed MATCH column is left out of the export.
            var headers = new List<ExcelGridTextColumn>()
            {
                new ExcelGridTextColumn(Language.Get("Lang.Permission.R_WaybillNum"), "WAYBILL_NUM"),
                new ExcelGridTextColumn(Language.Get("Lang.NumberOfPiecesSent"), "SEND_PIECES"),
                new ExcelGridTextColumn(Language.Get("Lang.NumberOfPiecesReceiving"), "RECEIVE_PIECES"),
            };

            ExportUtils.ToExcel(DataTable, headers, Language.Get("Lang.SiteForwardingWillNumbel"));
        }

        public void Query()
        {
            try
            {
                // With no bag number nothing is queried, and the previous Dic and DataTable stay
                // as they were.
                if (string.IsNullOrWhiteSpace(BagNum))
                {
                    return;
                }

                string where1 = "";
                // The bag number is the first positional parameter, matching the first ? in sql2.
                // The waybill filter is appended after it so the order matches the ? inside
                // where1.
                var paramList1 = new List<Object> { BagNum };

                if (!string.IsNullOrWhiteSpace(WayBillNum))
                {
                    // Concatenating % on both sides gives a substring match: the filter "123"
                    // matches waybill "A1234".
                    where1 += "and i.waybill_num like'%'||?||'%'";
                    paramList1.Add(WayBillNum);
                }
                // The bag number is embedded as a literal, with each single quote doubled so it
                // stays inside the quotes: O'B becomes O''B.
                string sql1 = string.Format(
                     @"
                                select * from t_site_forwarding t
                                     where t.bag_num = '{0}'", BagNum.Replace("'", "''"));

                // Rows are grouped per waybill with summed pieces, and nvl turns a missing sum
                // into 0. MATCH is 1 when the sent and received sums are equal and 2 otherwise.
                // For example, 5 sent and nothing received gives receive_pieces 0 and MATCH 2.
                string sql2 = string.Format(
                      @"
                                select i.waybill_num,
                                       nvl(sum(i.send_pieces), 0) send_pieces,
                                       nvl(sum(i.receive_pieces), 0) receive_pieces,
                                       decode(nvl(sum(i.send_pieces), 0),
                                              nvl(sum(i.receive_pieces), 0),
                                              1,
                                              2) Match
                                  from t_site_forwarding_item i
                                 where i.bag_num = ? {0}
                                 group by i.waybill_num", where1);

                if (!string.IsNullOrEmpty(sql1) && !string.IsNullOrEmpty(sql2))
                {
                    try
                    {
                        // Dic receives the bag's row from t_site_forwarding, and DataTable
                        // receives the per-waybill totals. If the first call throws, DataTable is
                        // not replaced.
                        Dic = DataRequest.QueryDictionary(sql1);
                        DataTable = DataRequest.Query(sql2, paramList1.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                    }
                    catch (Exception ex)
                    {
                        // A failed request shows its message and leaves the earlier results in
                        // place.
                        System.Windows.MessageBox.Show(ex.Message);
                    }

                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }


        }

        /// <summary>
        /// The command parameter must be the window to close.
        /// </summary>
        public void Close(Window win)
        {
            win.Close();
        }

    }
}
