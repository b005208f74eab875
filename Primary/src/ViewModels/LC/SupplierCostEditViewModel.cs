/*
 * Loads and saves one supplier cost table through a dialog. Query reads the row by Id with a
 * parameterised select and copies the eight columns into bound properties. Save requires Name and
 * posts every field as JSON, to /price/update when Id is set and to /price/add when it is not. Id
 * must be set before Query, and Query must run before an update, because any fee not loaded is
 * sent as null. On success the window closes with DialogResult true; Cancel closes it without a
 * result.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using System.Windows;

namespace Primary.ViewModels.LC
{
    /// <summary>
    /// Edits one supplier cost table, a t_price row of type 2 with its extra fees (the columns
    /// SupplierCostManagementViewModel lists). A null Id means create, any value means update.
    /// </summary>
    public class SupplierCostEditViewModel : NotificationObject
    {
        private string _name;
        /// <summary>
        /// The fees are nullable decimals, so an empty field stays null instead of becoming 0 and
        /// is sent as JSON null.
        /// </summary>
        private decimal? _customsFee;
        private decimal? _fuelFee;
        private decimal? _pickFee;
        private decimal? _shipFee;
        private decimal? _packFee;
        private decimal? _checkFee;
        private decimal? _otherFee;

        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CancelCommand { get; private set; }

        public SupplierCostEditViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            SaveCommand = new DelegateCommand<Window>(Save);
            CancelCommand = new DelegateCommand<Window>(Cancel);
        }

        /// <summary>
        /// A plain property with no change notification. It must be assigned before Query runs, and
        /// it decides between add and update in Save.
        /// </summary>
        public int? Id { get; set; }

        public string Name { get { return _name; } set { _name = value; RaisePropertyChanged("Name"); } }
        public decimal? CustomsFee { get { return _customsFee; } set { _customsFee = value; RaisePropertyChanged("CustomsFee"); } }
        public decimal? FuelFee { get { return _fuelFee; } set { _fuelFee = value; RaisePropertyChanged("FuelFee"); } }
        public decimal? PickFee { get { return _pickFee; } set { _pickFee = value; RaisePropertyChanged("PickFee"); } }
        public decimal? ShipFee { get { return _shipFee; } set { _shipFee = value; RaisePropertyChanged("ShipFee"); } }
        public decimal? PackFee { get { return _packFee; } set { _packFee = value; RaisePropertyChanged("PackFee"); } }
        public decimal? CheckFee { get { return _checkFee; } set { _checkFee = value; RaisePropertyChanged("CheckFee"); } }
        public decimal? OtherFee { get { return _otherFee; } set { _otherFee = value; RaisePropertyChanged("OtherFee"); } }

        /// <summary>
        /// Runs synchronously on the calling thread, with no loading state.
        /// </summary>
        public void Query()
        {
            // A new cost table has nothing to load.
            if (!Id.HasValue)
            {
                return;
            }
            var sql = @"select t.id,
                               t.name,
                               t.customs_fee,
                               t.fuel_fee,
                               t.pick_fee,
                               t.ship_fee,
                               t.pack_fee,
                               t.check_fee,
                               t.other_fee
                          from t_price t
                         where t.id = ?";
            // The ? placeholder is bound positionally to Id.Value rather than formatted into the
            // text. A null result shows a message and leaves every property unchanged.
            var dic = DataRequest.QueryDictionary(sql, new object[] { Id.Value });
            if (dic == null)
            {
                MessageBox.Show(Language.Get("Lang.FailtoGetData"));
                return;
            }
            Name = Converter.Convert<string>(dic["NAME"]);
            CustomsFee = Converter.Convert<decimal?>(dic["CUSTOMS_FEE"]);
            FuelFee = Converter.Convert<decimal?>(dic["FUEL_FEE"]);
            PickFee = Converter.Convert<decimal?>(dic["PICK_FEE"]);
            ShipFee = Converter.Convert<decimal?>(dic["SHIP_FEE"]);
            PackFee = Converter.Convert<decimal?>(dic["PACK_FEE"]);
            CheckFee = Converter.Convert<decimal?>(dic["CHECK_FEE"]);
            OtherFee = Converter.Convert<decimal?>(dic["OTHER_FEE"]);
        }

        public void Save(Window window)
        {
            // Name is the only field checked. Whitespace passes this test, and every fee goes
            // through as it is, null included.
            if (string.IsNullOrEmpty(Name))
            {
                MessageBox.Show(Language.Get("Lang.Validate.Required", "Lang.Name"));
                return;
            }
            // Type 2 keeps the table in the supplier cost list (t.type=2 in its query).
            var param = new
            {
                id = Id,
                name = Name,
                type = 2,
                customsFee = CustomsFee,
                fuelFee = FuelFee,
                pickFee = PickFee,
                shipFee = ShipFee,
                packFee = PackFee,
                checkFee = CheckFee,
                otherFee = OtherFee,
                status = 1,
                memo = ""
            };
            // Status is always 1 and memo is always an empty string, for add and update alike.
            var json = JsonConvert.SerializeObject(param);
            // For example, Id 7 posts {"id":7,...} to /price/update, while a null Id posts
            // {"id":null,...} to /price/add.
            var result = DataRequest.Post<int?>(Id.HasValue ? "/price/update" : "/price/add", json);
            if (result.Status == "success")
            {
                MessageBox.Show(Language.Get("Lang.SaveSuccess"));
                window.DialogResult = true;
                window.Close();
            }
            else
            {
                // On failure the dialog stays open, and the server message follows the localised
                // text after a space.
                MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + result.Message);
            }
        }

        /// <summary>
        /// Closes without setting DialogResult, so a ShowDialog caller receives false.
        /// </summary>
        public void Cancel(Window window)
        {
            window.Close();
        }
    }
}
