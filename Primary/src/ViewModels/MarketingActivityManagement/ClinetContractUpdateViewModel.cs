/*
 * Shows one client contract's summary and its two payout schedules, the P and G item tables, for
 * the contract whose Id the caller sets. Query fills the summary properties from one joined SQL
 * query, then loads Data_P and Data_G with two more queries. Export sends the same Id to the
 * download endpoint and saves the workbook it returns. Id must be set before either command runs,
 * because all four requests are built from it.
 */
using Core.Proxy;
using Primary.Utils;
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Forms = System.Windows.Forms;

namespace Primary.ViewModels.MarketingActivityManagement
{
    class ClinetContractUpdateViewModel : Microsoft.Practices.Prism.ViewModel.NotificationObject
    {
        #region 命令
        public Microsoft.Practices.Prism.Commands.DelegateCommand ExportCommand { get; private set; }
        public Microsoft.Practices.Prism.Commands.DelegateCommand QueryCommand { get; private set; }
        public Microsoft.Practices.Prism.Commands.DelegateCommand<Window> CloseCommand { get; private set; }
        #endregion

        #region 属性
        private int? _isCanShip;
        public int? IsCanShip
        {
            get { return _isCanShip; }
            set
            {
                _isCanShip = value;
                RaisePropertyChanged("IsCanShip");
            }
        }

        private long? _id;
        /// <summary>
        /// Key of the contract being shown; it is put straight into every query and the export
        /// request.
        /// </summary>
        public long? Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        private int? _clientId;
        public int? ClientId
        {
            get { return _clientId; }
            set
            {
                _clientId = value;
                RaisePropertyChanged("ClientId");
            }
        }

        /// <summary>
        /// P schedule rows from t_client_contract_item_p, one row per period in period order.
        /// </summary>
        private DataTable _data_P;
        public DataTable Data_P
        {
            get { return _data_P; }
            set
            {
                _data_P = value;
                RaisePropertyChanged("Data_P");
            }
        }

        /// <summary>
        /// G schedule rows from t_client_contract_item_g, with the same columns as Data_P.
        /// </summary>
        private DataTable _data_G;
        public DataTable Data_G
        {
            get { return _data_G; }
            set
            {
                _data_G = value;
                RaisePropertyChanged("Data_G");
            }
        }
        private string _clientName;
        public string ClientName
        {
            get { return _clientName; }
            set
            {
                _clientName = value;
                RaisePropertyChanged("ClientName");
            }
        }

        private string _rechargeAmount;
        public string RechargeAmount
        {
            get { return _rechargeAmount; }
            set
            {
                _rechargeAmount = value;
                RaisePropertyChanged("RechargeAmount");
            }
        }

        private string _standardAmount;
        public string StandardAmount
        {
            get { return _standardAmount; }
            set
            {
                _standardAmount = value;
                RaisePropertyChanged("StandardAmount");
            }
        }

        private string _contractName;
        public string ContractName
        {
            get { return _contractName; }
            set
            {
                _contractName = value;
                RaisePropertyChanged("ContractName");
            }
        }

        /// <summary>
        /// Computed in SQL as AMOUNT * RATE / 100; for example, an amount of 1000 at rate 5 gives
        /// 50.
        /// </summary>
        private decimal? _bonusMonney;
        public decimal? BonusMonney
        {
            get { return _bonusMonney; }
            set
            {
                _bonusMonney = value;
                RaisePropertyChanged("BonusMonney");
            }
        }

        private string _numberOfPrincipalPeriods;
        public string NumberOfPrincipalPeriods
        {
            get { return _numberOfPrincipalPeriods; }
            set
            {
                _numberOfPrincipalPeriods = value;
                RaisePropertyChanged("NumberOfPrincipalPeriods");
            }
        }

        private string _numbeOfBonusPeriods;
        public string NumbeOfBonusPeriods
        {
            get { return _numbeOfBonusPeriods; }
            set
            {
                _numbeOfBonusPeriods = value;
                RaisePropertyChanged("NumbeOfBonusPeriods");
            }
        }

        /// <summary>
        /// Shown as "next/total". For example, 3 issued P items give a count of 4, so 12 periods
        /// show as "4/12".
        /// </summary>
        private string _nowPrincipalPeriods;
        public string NowPrincipalPeriods
        {
            get { return _nowPrincipalPeriods; }
            set
            {
                _nowPrincipalPeriods = value;
                RaisePropertyChanged("NowPrincipalPeriods");
            }
        }

        private string _nowBonusPeriods;
        public string NowBonusPeriods
        {
            get { return _nowBonusPeriods; }
            set
            {
                _nowBonusPeriods = value;
                RaisePropertyChanged("NowBonusPeriods");
            }
        }

        private DateTime? _startTime;
        public DateTime? StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                RaisePropertyChanged("StartTime");
            }
        }

        private DataRowView _row;
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }
        private DateTime? _endTime;
        public DateTime? EndTime
        {
            get { return _endTime; }
            set
            {
                _endTime = value;
                RaisePropertyChanged("EndTime");
            }
        }
        #endregion
        public ClinetContractUpdateViewModel()
        {
            this.ExportCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(this.Export);
            this.QueryCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand( Query);
            this.CloseCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand<Window>(CloseWindown);
        }
        /// <summary>
        /// Asks the server for this contract's workbook. It opens the save dialog only after a
        /// success status, then decodes the returned data and writes it to the chosen path. Server
        /// failures show the returned message, and exceptions show their text.
        /// </summary>
        public void Export()
        {
            try
            {
                var model = new
                {
                id = Id
                };
               var json = Newtonsoft.Json.JsonConvert.SerializeObject(model);
               var result = Core.Proxy.DataRequest.Post<object>("/contract/download", json, 300000, true);
                if (result.Status == "success")
                {
                    System.Windows.Forms.SaveFileDialog saveFileD = new System.Windows.Forms.SaveFileDialog();
                    saveFileD.Filter = "Excel文件|*.xls;*.xlsx";
                    saveFileD.RestoreDirectory = true;
                    // The suggested file name is the client name, a localized label, today's date
                    // as yyyyMMdd and .xlsx.
                    saveFileD.FileName = ClientName + Language.Get("Lang.ContractPlanDetails") + System.DateTime.Now.ToString("yyyyMMdd")+".xlsx";
                    if (saveFileD.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        
                        // Expects result.Data to be a Base64 string. Text that is not valid Base64
                        // throws a FormatException, which the catch below reports.
                        byte[] arr = System.Convert.FromBase64String((string)result.Data);

                        if (File.Exists(saveFileD.FileName))
                        {
                            File.Delete(saveFileD.FileName);
                        }


                        File.WriteAllBytes(saveFileD.FileName, arr);
                        if (System.Windows.MessageBox.Show(Language.Get("Lang.DownloadCompletedOpenNow"), Language.Get("Lang.Title.Alert"), System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                        {
                            // Opens the saved file with the program the system links to its
                            // extension.
                            Process.Start(saveFileD.FileName);
                        }

                    }
                }
                else
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.DownloadFailed") + result.Message);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Fills the summary from the first query, then reloads both schedules. Each summary row
        /// overwrites the properties, so the last row wins; if no row comes back, the old values
        /// stay.
        /// </summary>
        public void Query()
        {
            // Each subquery counts the items already handled and adds one to give the next period
            // number. P counts status 1, and G counts status 1 or 2. The left joins keep the
            // contract row even when its client or contract template is missing.
            string sql = string.Format(@"SELECT t.begin_time,
                               t.end_time,
                               t.qualified_amount,
                               t.amount,
                              (t.AMOUNT * tc.RATE / 100) donation,
                               tc.name,
                               tc.periods_p,
                               tc.periods_g,
                               c.name clientname,
                               c.auth_id,
                               (select count(1)+1 from T_CLIENT_CONTRACT_ITEM_P p where p.CLIENT_CONTRACT_ID=t.id and status = 1) p_count,
                               (select count(1)+1 from T_CLIENT_CONTRACT_ITEM_G p where p.CLIENT_CONTRACT_ID=t.id and (status = 1 or status = 2)) g_count
                          FROM t_client_contract t
                          left join t_client c
                            on t.client_id = c.id
                          left join t_contract tc
                            on t.contract_id = tc.id
                         where t.id ={0}",Id);
            foreach (DataRow row in DataRequest.Query(sql, true).Rows)
            {
                // The lookups use upper-case names because the query's unquoted aliases come back
                // that way.
                ClientName = Converter.Convert<string>(row["CLIENTNAME"].ToString());
                StartTime = Converter.Convert<DateTime?>(row["BEGIN_TIME"].ToString());
                EndTime = Converter.Convert<DateTime?>(row["END_TIME"].ToString());
                RechargeAmount = Converter.Convert<string>(row["AMOUNT"].ToString());
                ContractName = Converter.Convert<string>(row["NAME"].ToString());
                NumberOfPrincipalPeriods = Converter.Convert<string>(row["PERIODS_P"].ToString());
                BonusMonney = Converter.Convert<decimal?>(row["DONATION"].ToString());
                StandardAmount = Converter.Convert<string>(row["QUALIFIED_AMOUNT"].ToString());
                NumbeOfBonusPeriods = Converter.Convert<string>(row["PERIODS_G"].ToString());
                // Builds the "next/total" text from the subquery count and the contract's period
                // total.
                NowPrincipalPeriods = Converter.Convert<string>(row["P_COUNT"].ToString()) + "/" + NumberOfPrincipalPeriods;
                NowBonusPeriods = Converter.Convert<string>(row["G_COUNT"].ToString()) + "/" + NumbeOfBonusPeriods;
            }
            // decode turns status 0 and 1 into fixed labels; any other status gives null.
            string sql1 = string.Format(@"SELECT p.periods,
                                           p.amount,
                                           decode(p.status, 0, '待发放', 1, '已发放') status,
                                           p.memo,
                                           p.ref_num
                                      FROM t_client_contract_item_p p
                                     where p.client_contract_id = {0} order by p.periods",Id);
            Data_P = DataRequest.Query(sql1, DataColumnUtils.IsSelectedDefaultFalse);
            
            // Unlike P, the G schedule has a third status 2 label, and the summary count above
            // includes those status 2 items.
            string sql2 =string.Format( @"SELECT g.periods,
                                           g.amount,
                                           decode(g.status, 0, '待发放', 1, '已发放', 2, '已失效') status,
                                           g.memo,
                                           g.ref_num
                                      FROM t_client_contract_item_g g
                                     where g.client_contract_id = {0} order by g.periods",Id);
            Data_G = DataRequest.Query(sql2, DataColumnUtils.IsSelectedDefaultFalse);
        }
        /// <summary>
        /// Closes the window passed as the command parameter.
        /// </summary>
        public void CloseWindown(Window win)
        {
            win.Close();
        }
    }
}
