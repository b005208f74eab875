/*
 * Backs the dialog that creates or edits one contract record, and an optional Id picks between the
 * two modes. When Id is set, Query reads the contract's name, amount range, rate and two period
 * counts from t_contract into the bound properties. Save turns those properties back into a JSON
 * payload, checks that each required value is present and posts it. On success it closes the
 * window with DialogResult true, so the opener can reload its list. Id raises no change
 * notification, so the caller must set it and then run QueryCommand; Cancel closes without a true
 * result.
 */
using Export;
using Microsoft.Practices.Prism.Commands;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Utils;
using Primary.Views.WIN;
using System.Collections.Generic;
using System.Windows;
using Proxy = Core.Proxy;
using ViewModel = Microsoft.Practices.Prism.ViewModel;

namespace Primary.ViewModels.MarketingActivityManagement
{
    /// <summary>
    /// Derives from Prism's NotificationObject so each setter below can call RaisePropertyChanged
    /// and refresh the bound controls one property at a time.
    /// </summary>
    public class ContractEditViewModel : ViewModel.NotificationObject
    {
        private string _name;
        /// <summary>
        /// The two amounts are kept as the raw text of their input boxes and only become numbers
        /// inside Save through ParseAmount. Text that is not a number is therefore not rejected
        /// while typing; it is reported as a missing amount when saving.
        /// </summary>
        private string _amountMin;
        private string _amountMax;
        private decimal? _rate;
        private int? _numberOfPrincipalPeriods;
        private int? _numbeOfBonusPeriods;
        private decimal? _fuelCosts;
        private decimal? _deliveryFee;
        private decimal? _deliveryCharges;
        private decimal? _packagingFee;
        private decimal? _remoteCost;
        private decimal? _inspectionFee;
        private decimal? _otherFee;
        private decimal? _discount;

        /// <summary>
        /// QueryCommand takes no parameter and loads the record named by Id. Save and Cancel
        /// receive the hosting Window from the view so they can set its result and close it.
        /// </summary>
        public DelegateCommand QueryCommand { get; private set; }
        /// <summary>
        /// 保存按钮命令
        /// </summary>
        public DelegateCommand<Window> SaveCommand { get; private set; }
        /// <summary>
        /// 取消按钮命令
        /// </summary>
        public DelegateCommand<Window> CancelCommand { get; private set; }


        public ContractEditViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            this.SaveCommand = new DelegateCommand<Window>(Save);
            this.CancelCommand = new DelegateCommand<Window>(Cancel);
        }

        /// <summary>
        /// Null means a new contract is being created; a value means the row with that id is being
        /// edited. Setting it neither loads nor refreshes anything on its own.
        /// </summary>
        public int? Id { get; set; }

        public string Name
        {
            get { return _name; }
            set
            {
                this._name = value;
                RaisePropertyChanged("Name");
            }
        }

        public string AmountMin
        {
            get { return _amountMin; }
            set
            {
                this._amountMin = value;
                RaisePropertyChanged("AmountMin");
            }
        }

        public string AmountMax
        {
            get { return _amountMax; }
            set
            {
                this._amountMax = value;
                RaisePropertyChanged("AmountMax");
            }
        }

        public decimal? Rate
        {
            get { return _rate; }
            set
            {
                this._rate = value;
                RaisePropertyChanged("Rate");
            }
        }

        public int? NumberOfPrincipalPeriods
        {
            get { return _numberOfPrincipalPeriods; }
            set
            {
                this._numberOfPrincipalPeriods = value;
                RaisePropertyChanged("NumberOfPrincipalPeriods");
            }
        }

        public int? NumbeOfBonusPeriods
        {
            get { return _numbeOfBonusPeriods; }
            set
            {
                this._numbeOfBonusPeriods = value;
                RaisePropertyChanged("NumbeOfBonusPeriods");
            }
        }

        public decimal? FuelCosts
        {
            get { return _fuelCosts; }
            set
            {
                this._fuelCosts = value;
                RaisePropertyChanged("FuelCosts");
            }
        }

        public decimal? DeliveryFee
        {
            get { return _deliveryFee; }
            set
            {
                this._deliveryFee = value;
                RaisePropertyChanged("DeliveryFee");
            }
        }

        public decimal? DeliveryCharges
        {
            get { return _deliveryCharges; }
            set
            {
                this._deliveryCharges = value;
                RaisePropertyChanged("DeliveryCharges");
            }
        }

        public decimal? PackagingFee
        {
            get { return _packagingFee; }
            set
            {
                this._packagingFee = value;
                RaisePropertyChanged("PackagingFee");
            }
        }

        public decimal? RemoteCost
        {
            get { return _remoteCost; }
            set
            {
                this._remoteCost = value;
                RaisePropertyChanged("RemoteCost");
            }
        }

        public decimal? InspectionFee
        {
            get { return _inspectionFee; }
            set
            {
                this._inspectionFee = value;
                RaisePropertyChanged("InspectionFee");
            }
        }

        public decimal? OtherFee
        {
            get { return _otherFee; }
            set
            {
                this._otherFee = value;
                RaisePropertyChanged("OtherFee");
            }
        }

        public decimal? Discount
        {
            get { return _discount; }
            set
            {
                this._discount = value;
                RaisePropertyChanged("Discount");
            }
        }

        /// <summary>
        /// Reads one row by id and overwrites the bound fields, each setter raising its own change
        /// notification. With Id null it returns at once and leaves every field as it was.
        /// </summary>
        public void Query()
        {
            if (!Id.HasValue)
            {
                return;
            }
            // 明细数据  
            string sql = string.Format(@"SELECT t.name, t.amount_min, t.amount_max, t.rate, t.periods_p, t.periods_g
                             FROM t_contract t  where t.id = ?");
            // The id goes in as a positional parameter for the ? placeholder instead of being
            // formatted into the text. A null result shows only a localized message and keeps the
            // previous field values.
            Dictionary<string, object> row = Proxy.DataRequest.QueryDictionary(sql, new object[] { Id });
            if (row == null)
            {
                MessageBox.Show(Proxy.Language.Get("Lang.FailtoGetData"));
                return;
            }
            // Name, rate and the two period counts pass through the converter into nullable types.
            // The two amounts are copied as display text because AmountMin and AmountMax are
            // string properties.
            Name = Proxy.Converter.Convert<string>(row["NAME"]);
            AmountMin = row["AMOUNT_MIN"].ToString();
            AmountMax = row["AMOUNT_MAX"].ToString();
            Rate = Proxy.Converter.Convert<decimal?>(row["RATE"]);
            NumberOfPrincipalPeriods = Proxy.Converter.Convert<int?>(row["PERIODS_P"]);
            NumbeOfBonusPeriods = Proxy.Converter.Convert<int?>(row["PERIODS_G"]);

        }


        /// <summary>
        /// Both branches build the same payload apart from the id property that the edit branch
        /// adds. They validate in the same order and post and handle the reply the same way, so a
        /// change to one branch's rules must be repeated in the other to keep add and edit
        /// consistent.
        /// </summary>
        public void Save(Window window)
        {
            if (!Id.HasValue)
            {
                // The amounts are parsed here, so the checks below see null both for an empty box
                // and for text such as "abc". The valid flag is sent as 1 in both branches.
                var customData = new
                {
                    name = Name,
                    amountMin = ParseAmount(AmountMin),
                    amountMax = ParseAmount(AmountMax),
                    periodsP = NumberOfPrincipalPeriods,
                    periodsG = NumbeOfBonusPeriods,
                    rate = Rate,
                    valid = 1,
                };
                // Only null or empty fails here; a name made only of spaces passes.
                if (string.IsNullOrEmpty(customData.name))
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.Validate.Required", "Lang.Name"));
                    return;
                }
                // A null Nullable<T> gives "" from ToString(), so this test means "value missing"
                // (an amount that cannot be read as a number is also null).
                // A 0 amount gives "0" and passes. The checks run in field order and return at the
                // first gap, so the user sees one missing field per attempt.
                if (string.IsNullOrEmpty(customData.amountMin.ToString()))
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.Validate.Required", "Lang.AmountMin"));
                    return;
                }
                if (string.IsNullOrEmpty(customData.amountMax.ToString()))
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.Validate.Required", "Lang.AmountMax"));
                    return;
                }
                if (string.IsNullOrEmpty(customData.periodsP.ToString()))
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.Validate.Required", "Lang.NumberOfPrincipalPeriods"));
                    return;
                }
                if (string.IsNullOrEmpty(customData.periodsG.ToString()))
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.Validate.Required", "Lang.NumbeOfBonusPeriods"));
                    return;
                }
                if (string.IsNullOrEmpty(customData.rate.ToString()))
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.Validate.Required", "Lang.Rate"));
                    return;
                }
                // Anonymous-type property names become the JSON keys as written. For example, name
                // "Basic", amounts "100" and "500", periods 12 and 3 and rate 0.05 give
                // {"name":"Basic","amountMin":100.0,"amountMax":500.0,"periodsP":12,"periodsG":3,"rate":0.05,"valid":1}.
                string param = JsonConvert.SerializeObject(customData);
                Core.Proxy.Result<int?> save = Core.Proxy.DataRequest.Post<int?>("/contract/add", param, 300000, true);
                {
                    // Success is decided only by the Status text equal to "success". Setting
                    // DialogResult true is what makes the opener's ShowDialog return true. In WPF
                    // that assignment also closes a modal window, and it throws if the window was
                    // not opened with ShowDialog.
                    if (save.Status == "success")
                    {
                        MessageBox.Show(Proxy.Language.Get("Lang.SaveSuccess"));
                        window.DialogResult = true;
                        window.Close();
                    }
                    else
                    {
                        // On failure the window stays open with the user's input intact, so it can
                        // be corrected and saved again.
                        MessageBox.Show(Proxy.Language.Get("Lang.SaveFailed") + " " + EH.Parse(save.Message));
                    }
                }
            }
            else
            {
                // Edit mode: same fields as the add payload plus a leading id, which serializes as
                // a number, e.g. {"id":7,"name":...}.
                var customData = new
                {
                    id = Id,
                    name = Name,
                    amountMin = ParseAmount(AmountMin),
                    amountMax = ParseAmount(AmountMax),
                    periodsP = NumberOfPrincipalPeriods,
                    periodsG = NumbeOfBonusPeriods,
                    rate = Rate,
                    valid = 1,
                };

                // Same checks in the same order as the add branch; each returns at the first gap,
                // leaving the window open.
                if (string.IsNullOrEmpty(customData.name))
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.Validate.Required", "Lang.Name"));
                    return;
                }
                if (string.IsNullOrEmpty(customData.amountMin.ToString()))
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.Validate.Required", "Lang.AmountMin"));
                    return;
                }
                if (string.IsNullOrEmpty(customData.amountMax.ToString()))
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.Validate.Required", "Lang.AmountMax"));
                    return;
                }
                if (string.IsNullOrEmpty(customData.periodsP.ToString()))
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.Validate.Required", "Lang.NumberOfPrincipalPeriods"));
                    return;
                }
                if (string.IsNullOrEmpty(customData.periodsG.ToString()))
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.Validate.Required", "Lang.NumbeOfBonusPeriods"));
                    return;
                }
                if (string.IsNullOrEmpty(customData.rate.ToString()))
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.Validate.Required", "Lang.Rate"));
                    return;
                }
                string param = JsonConvert.SerializeObject(customData);
                Core.Proxy.Result<int?> save = Core.Proxy.DataRequest.Post<int?>("/contract/add", param, 300000, true);
                {
                    if (save.Status == "success")
                    {
                        MessageBox.Show(Proxy.Language.Get("Lang.SaveSuccess"));
                        window.DialogResult = true;
                        window.Close();
                    }
                    else
                    {
                        MessageBox.Show(Proxy.Language.Get("Lang.SaveFailed") + " " + EH.Parse(save.Message));
                    }
                }
            }
        }
        /// <summary>
        /// Closes without setting DialogResult, so a modal caller's ShowDialog does not return true
        /// and the list opener does not reload.
        /// </summary>
        public void Cancel(Window window)
        {
            window.Close();
        }

        /// <summary>
        /// Turns box text into a decimal using the current culture's number format; null, empty or
        /// unparsable text gives null. For example, "1500" gives 1500 and "12.5" gives 12.5 under a
        /// culture with a dot decimal separator. "abc" gives null, which Save then reports as a
        /// missing amount.
        /// </summary>
        private static decimal? ParseAmount(string text)
        {
            decimal value;
            if (string.IsNullOrEmpty(text) || !decimal.TryParse(text, out value))
            {
                return null;
            }
            return value;
        }
    }

}
