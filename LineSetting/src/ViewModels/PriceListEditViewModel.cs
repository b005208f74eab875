/*
 * Backs a dialog that creates or edits a price list, with Id choosing the mode. When Id is set,
 * Query loads the name and discount from the t_price table through DataRequest. Save posts Name
 * and Discount as JSON, to the update endpoint when Id is set and to the add endpoint otherwise.
 * Property setters raise change notifications so that bound controls refresh after Query fills
 * them. Save and Cancel receive the hosting window and close it, and only a successful save sets
 * DialogResult.
 */
using System.Linq;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using LineSetting.Data;
using LineSetting.Utils;
using System;
using System.Windows;

namespace LineSetting.ViewModels
{
    public class PriceListEditViewModel : NotificationObject
    {
        private string _name;
        private decimal? _customsFees;
        private decimal? _fuelCosts;
        private decimal? _deliveryFee;
        private decimal? _deliveryCharges;
        private decimal? _packagingFee;
        private decimal? _remoteCost;
        private decimal? _inspectionFee;
        private decimal? _otherFee;
        private decimal? _discount;

        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CancelCommand { get; private set; }

        public PriceListEditViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            SaveCommand = new DelegateCommand<Window>(Save);
            CancelCommand = new DelegateCommand<Window>(Cancel);
        }

        #region Propertys

        /// <summary>
        /// A null Id means a new record, so Query does nothing and Save takes the add path. A value
        /// means an existing record that gets loaded and then updated.
        /// </summary>
        public int? Id { get; set; }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }
        public decimal? CustomsFees
        {
            get => _customsFees;
            set
            {
                _customsFees = value;
                RaisePropertyChanged(nameof(CustomsFees));
            }
        }

        public decimal? FuelCosts
        {
            get => _fuelCosts;
            set
            {
                _fuelCosts = value;
                RaisePropertyChanged(nameof(FuelCosts));
            }
        }

        public decimal? DeliveryFee
        {
            get => _deliveryFee;
            set
            {
                _deliveryFee = value;
                RaisePropertyChanged(nameof(DeliveryFee));
            }
        }

        public decimal? DeliveryCharges
        {
            get => _deliveryCharges;
            set
            {
                _deliveryCharges = value;
                RaisePropertyChanged(nameof(DeliveryCharges));
            }
        }

        public decimal? PackagingFee
        {
            get => _packagingFee;
            set
            {
                _packagingFee = value;
                RaisePropertyChanged(nameof(PackagingFee));
            }
        }

        public decimal? RemoteCost
        {
            get => _remoteCost;
            set
            {
                _remoteCost = value;
                RaisePropertyChanged(nameof(RemoteCost));
            }
        }

        public decimal? InspectionFee
        {
            get => _inspectionFee;
            set
            {
                _inspectionFee = value;
                RaisePropertyChanged(nameof(InspectionFee));
            }
        }

        public decimal? OtherFee
        {
            get => _otherFee;
            set
            {
                _otherFee = value;
                RaisePropertyChanged(nameof(OtherFee));
            }
        }

        public decimal? Discount
        {
            get => _discount;
            set
            {
                _discount = value;
                RaisePropertyChanged(nameof(Discount));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Call this after setting Id so that the bound fields show the stored values. Of the
        /// selected columns, only NAME and DISCOUNT are copied into properties.
        /// </summary>
        public void Query()
        {
            if (!Id.HasValue)
            {
                return;
            }
            // The ? placeholder is filled from the argument array passed to QueryDictionary, not
            // by joining strings.
            var sql = @"select t.id,
      t.name,
      t.discount,
      t.create_user,
      t.create_date,
      t.modify_user,
      t.modify_date,
      t.status,
      t.memo  from t_price t  where t.id = ?";
            var dic = DataRequest.QueryDictionary(sql, new object[] { Id.Value });
            // A null result is treated as a failed fetch, and the current property values are left
            // as they were.
            if (dic == null)
            {
                MessageBox.Show(Language.Get("Lang.FailtoGetData"));
                return;
            }
            // The keys are upper-case column names, so this code depends on the data layer
            // returning names in that case.
            Name = Converter.Convert<string>(dic["NAME"]);
            Discount = Converter.Convert<decimal?>(dic["DISCOUNT"]);
        }
        public void Save(Window window)
        {
            // No Id means insert: the add request sends no id and no status, only the name,
            // discount and an empty memo.
            if (!Id.HasValue)
            {
                var param = new
                {
                    name = Name,
                    discount = Discount,
                    memo = ""
                };
                // The check runs after the anonymous object is built, so an empty name stops the
                // save before any request goes out.
                if (string.IsNullOrEmpty(param.name))
                {
                    MessageBox.Show(Language.Get("Lang.Validate.Required", "Lang.Name"));
                    return;
                }
                //服务器参数
                var json = JsonConvert.SerializeObject(param);
                var result = DataRequest.Post<int?>("/price/add", json);
                if (result.Status == "success")
                {
                    MessageBox.Show(Language.Get("Lang.SaveSuccess"));
                    // Setting DialogResult lets a caller of ShowDialog know the save succeeded and
                    // should reload its data.
                    window.DialogResult = true;
                    window.Close();
                }
                else
                {
                    // On failure the dialog stays open, so the user can correct the values and
                    // save again.
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + result.Message);
                }

                return;
            }

            // The update request also sends status 1 with every save, so editing a record always
            // submits that status.
            var param1 = new
            {
                id = Id,
                name = Name,
                discount = Discount,
                status = 1,
                memo = ""
            };
            if (string.IsNullOrEmpty(param1.name))
            {
                MessageBox.Show(Language.Get("Lang.Validate.Required", "Lang.Name"));
                return;
            }

            //服务器参数
            var json1 = JsonConvert.SerializeObject(param1);
            var result1 = DataRequest.Post<int?>("/price/update", json1);
            if (result1.Status == "success")
            {
                MessageBox.Show(Language.Get("Lang.SaveSuccess"));
                window.DialogResult = true;
                window.Close();
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + result1.Message);
            }
        }

        /// <summary>
        /// The window closes without DialogResult being set, so ShowDialog returns false and the
        /// caller sees no change.
        /// </summary>
        public void Cancel(Window window)
        {
            window.Close();
        }

        #endregion
    }
}
