/*
 * Backs a dialog that loads one pickup record by Id, lets the user edit it and saves it as JSON to
 * the "/pickup/addOrUpdate" endpoint. Query reads a single row into the bound properties, Client
 * fills the client fields from a selection dialog, and Update checks those same properties,
 * converts the date and posts them. Update and CloseWindown end the dialog by setting the window's
 * DialogResult, true after a successful save and false on close. Id is the shared key: Query does
 * nothing without it, and Update uses it to choose between update and save messages.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace Primary.ViewModels.CS
{
    /// <summary>
    /// View model for the pickup edit dialog; each property raises a change notification so the
    /// bound controls refresh when Query or Client assigns it.
    /// </summary>
    class PickUpUpdateWindowViewModel : NotificationObject
    {
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand ClientCommand { get; private set; }
        public  DelegateCommand<Window> UpdateCommand { get; private set; }
        public DelegateCommand ClickDateCommand { get; private set; }

 
        /// <summary>
        /// Set once in the constructor from the "W_OrderPickup" permission check, and never changed
        /// afterwards.
        /// </summary>
        private bool _isDisplayM;

        public bool IsDisplayM
        {
            get
            {
                return _isDisplayM;
            }

            set
            {
                _isDisplayM = value;
                RaisePropertyChanged("IsDisplayM");
            }

        }
        /// <summary>
        /// Holds the visibility as text, "Visible" or "Collapsed", mirroring IsDisplayM, so a view
        /// can bind it where a visibility value is expected.
        /// </summary>
        private string _orderPickupAuth;

        public string OrderPickupAuth
        {
            get
            {
                return _orderPickupAuth;
            }

            set
            {
                _orderPickupAuth = value;
                RaisePropertyChanged("OrderPickupAuth");
            }

        }
        /// <summary>
        /// Key of the pickup row; null leaves Query idle, and a value above 0 makes Update report
        /// its result as an update rather than a new save.
        /// </summary>
        private long? _id;

        public long? Id
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }

        }
        /// <summary>
        /// Required by Update, which sends it as milliseconds since the Unix epoch rather than as a
        /// date.
        /// </summary>
        private DateTime? _pickupDate;

        public DateTime? PickupDate
        {
            get
            {
                return _pickupDate;
            }

            set
            {
                _pickupDate = value;
                RaisePropertyChanged("PickupDate");
            }

        }
        /// <summary>
        /// Required by Update; filled either by Query from the stored row or by Client from the
        /// selection dialog, together with ClientName.
        /// </summary>
        private int? _clientId;

        public int? ClientId
        {
            get
            {
                return _clientId;
            }

            set
            {
                _clientId = value;
                RaisePropertyChanged("ClientId");
            }

        }
        private string _clientName;

        public string ClientName
        {
            get
            {
                return _clientName;
            }

            set
            {
                _clientName = value;
                RaisePropertyChanged("ClientName");
            }

        }
        /// <summary>
        /// Required by Update and must pass the digits-only pattern, so negative counts are
        /// rejected.
        /// </summary>
        private int? _pieces;

        public int? Pieces
        {
            get
            {
                return _pieces;
            }

            set
            {
                _pieces = value;
                RaisePropertyChanged("Pieces");
            }

        }
        /// <summary>
        /// Optional; when present its text must match NUMREGEX.
        /// </summary>
        private decimal? _weight;

        public decimal? Weight
        {
            get
            {
                return _weight;
            }

            set
            {
                _weight = value;
                RaisePropertyChanged("Weight");
            }

        }
        private decimal? _volume;

        public decimal? Volume
        {
            get
            {
                return _volume;
            }

            set
            {
                _volume = value;
                RaisePropertyChanged("Volume");
            }

        }
        private string _province;

        public string Province
        {
            get
            {
                return _province;
            }

            set
            {
                _province = value;
                RaisePropertyChanged("Province");
            }

        }
        private string _city;

        public string City
        {
            get
            {
                return _city;
            }

            set
            {
                _city = value;
                RaisePropertyChanged("City");
            }

        }
        private string _address;

        public string Address
        {
            get
            {
                return _address;
            }

            set
            {
                _address = value;
                RaisePropertyChanged("Address");
            }

        }
        private string _contact;

        public string Contact
        {
            get
            {
                return _contact;
            }

            set
            {
                _contact = value;
                RaisePropertyChanged("Contact");
            }

        }
        private string _phone;

        public string Phone
        {
            get
            {
                return _phone;
            }

            set
            {
                _phone = value;
                RaisePropertyChanged("Phone");
            }

        }
        private string _pickupName;

        public string PickupName
        {
            get
            {
                return _pickupName;
            }

            set
            {
                _pickupName = value;
                RaisePropertyChanged("PickupName");
            }

        }
        private string _pickupPhone;

        public string PickupPhone
        {
            get
            {
                return _pickupPhone;
            }

            set
            {
                _pickupPhone = value;
                RaisePropertyChanged("PickupPhone");
            }

        }
        private string _licensePlate;

        public string LicensePlate
        {
            get
            {
                return _licensePlate;
            }

            set
            {
                _licensePlate = value;
                RaisePropertyChanged("LicensePlate");
            }

        }
        /// <summary>
        /// Loaded by Query and sent back unchanged by Update; nothing here validates it.
        /// </summary>
        private int? _status;

        public int? Status
        {
            get
            {
                return _status;
            }

            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }

        }
        private string _memo;

        public string Memo
        {
            get
            {
                return _memo;
            }

            set
            {
                _memo = value;
                RaisePropertyChanged("Memo");
            }

        }
        /// <summary>
        /// Whole string must be one or more digits: a Pieces value of 12 gives "12" and passes, -3
        /// gives "-3" and fails.
        /// </summary>
        private static Regex RGX = new Regex("^[0-9]+$");
        /// <summary>
        /// Digits with an optional fractional part: 12.50 passes, while a negative value such as
        /// -1.5 fails because of the leading sign.
        /// </summary>
        private Regex NUMREGEX = new Regex(@"^\d+(\.\d+)?$");

        /// <summary>
        /// Sets the permission flags before wiring the commands, so the bindings see the final
        /// visibility as soon as the view attaches.
        /// </summary>
        public PickUpUpdateWindowViewModel()
        {
            IsDisplayM = UserPermition.HasPermition("W_OrderPickup");
            if (IsDisplayM)
            {
                OrderPickupAuth = "Visible";

            }
            else
            {
                OrderPickupAuth = "Collapsed";
            }
            QueryCommand = new DelegateCommand(Query);
            UpdateCommand = new DelegateCommand<Window>(Update);
            ClientCommand = new DelegateCommand(Client);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
            ClickDateCommand = new DelegateCommand(ClickDate);
        }

        /// <summary>
        /// Setting DialogResult to false ends the dialog and tells the caller of ShowDialog that
        /// nothing was saved.
        /// </summary>
        public void CloseWindown(Window win)

        {
            win.DialogResult = false;
        }

        /// <summary>
        /// Fills the pickup date with the current local time; Update later converts it to UTC.
        /// </summary>
        private void ClickDate()
        {
            PickupDate = DateTime.Now;
        }

        /// <summary>
        /// Opens the client picker modally and copies its id and name only when it returns true, so
        /// cancelling keeps the previous client; any exception is shown in a message box.
        /// </summary>
        public void Client()
        {
            try
            {

                ClientSelectWindow win = new ClientSelectWindow();
                if (win.ShowDialog() == true)
                {
                    ClientId = win.ClientId;
                    ClientName = win.ClientName;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        private void Query()
        {
            try
            {
                // Without an Id the method returns silently and every field keeps its current
                // value.
                if (!Id.HasValue)
                {

                    return;
                }
                // The left join only matches clients whose feature is not 'test' in any letter
                // case, or is null, so a pickup linked to a 'test' client still loads but with a
                // null client name.
                string sql = string.Format(@"select p.id,
                                                    p.pickup_date,
                                                    p.pieces,
                                                    p.weight,
                                                    p.volume,
                                                    p.province,
                                                    p.city,
                                                    p.address,
                                                    p.contact,
                                                    p.phone,
                                                    p.pickup_name,
                                                    p.pickup_phone,
                                                    p.license_plate,
                                                    p.status,
                                                    p.memo,
                                                    p.client_id,
                                                    c.name as client_name
                                                from t_pickup p
                                                left join (select *
                                                            from t_client c
                                                            where upper(c.feature) != upper('test')
                                                                or c.feature is null) c
                                                on c.id = p.client_id
                                                where 1 = 1
                                                and p.id
                                            ={0} ", Id);
                // The keys read below are the upper-case column names, so renaming a column or
                // alias in the select means changing the matching key here; a missing key throws
                // and ends in the message box.
                Dictionary<string, object> dict = DataRequest.QueryDictionary(sql);
                // Each column is converted to the nullable type of its property, so a null column
                // clears that field; Id is not reassigned from the result.
                PickupDate = Converter.Convert<DateTime?>(dict["PICKUP_DATE"]);
                ClientId = Converter.Convert<int?>(dict["CLIENT_ID"]);
                ClientName = Converter.Convert<string>(dict["CLIENT_NAME"]);
                Pieces = Converter.Convert<int?>(dict["PIECES"]);
                Weight = Converter.Convert<decimal?>(dict["WEIGHT"]);
                Volume = Converter.Convert<decimal?>(dict["VOLUME"]);
                Province = Converter.Convert<string>(dict["PROVINCE"]);
                City = Converter.Convert<string>(dict["CITY"]);
                Address = Converter.Convert<string>(dict["ADDRESS"]);
                Contact = Converter.Convert<string>(dict["CONTACT"]);
                Phone = Converter.Convert<string>(dict["PHONE"]);
                PickupName = Converter.Convert<string>(dict["PICKUP_NAME"]);
                PickupPhone = Converter.Convert<string>(dict["PICKUP_PHONE"]);
                LicensePlate = Converter.Convert<string>(dict["LICENSE_PLATE"]);
                Status = Converter.Convert<int?>(dict["STATUS"]);
                Memo = Converter.Convert<string>(dict["MEMO"]);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);

            }
        }

        public void Update(Window win)
        {
            try
            {
            
                // Checks run in a fixed order (client, pieces, weight, volume, contact, phone,
                // city, address, date), and the first failure shows its message and stops the
                // save; province, pickup name and phone, plate, status and memo are not checked.
                if (!ClientId.HasValue)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.SaveFailed")+ Core.Proxy.Language.Get("Lang.Alert.Required", "Lang.ClientName"));
                    return;
                }

                // Pieces is required, unlike weight and volume, which are checked only when they
                // have a value.
                if (!Pieces.HasValue || !RGX.IsMatch(Pieces.ToString()))
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.SaveFailed")+ Core.Proxy.Language.Get("Lang.PiecesOrFormatError"));
                    return;
                }
                if (Weight.HasValue && !NUMREGEX.IsMatch(Weight.ToString()))
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.SaveFailed") +Core.Proxy.Language.Get("Lang.WeightFormatError"));
                    return;
                }
                if (Volume.HasValue && !NUMREGEX.IsMatch(Volume.ToString()))
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.SaveFailed") +Core.Proxy.Language.Get("Lang.VolumeFormatError"));
                    return;
                }

                // IsNullOrEmpty lets a value of only spaces through, here and in the phone, city
                // and address checks below.
                if (string.IsNullOrEmpty(Contact))
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.SaveFailed") +Core.Proxy.Language.Get("Lang.Alert.Required", "Lang.ContactsUser"));
                    return;
                }
                if (string.IsNullOrEmpty(Phone))
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.SaveFailed")+Core.Proxy.Language.Get("Lang.Alert.Required", "Lang.Phone"));
                    return;
                }
                if (string.IsNullOrEmpty(City))
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.SaveFailed") +Core.Proxy.Language.Get("Lang.Alert.Required", "Lang.City"));
                    return;
                }
                if (string.IsNullOrEmpty(Address))
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.SaveFailed")+ Core.Proxy.Language.Get("Lang.Alert.Required", "Lang.Addr"));
                    return;
                }

                if (!PickupDate.HasValue)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.SaveFailed") +Core.Proxy.Language.Get("Lang.Alert.Required", "Lang.Time"));
                    return;
                }

                DateTime dt = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
                // Ticks are 100-nanosecond units, so dividing by 10000 gives milliseconds since
                // the epoch, dropping any sub-millisecond part: 1970-01-01 00:00:01 UTC is
                // 10,000,000 ticks past the epoch and becomes 1000. ToUniversalTime treats an
                // unspecified kind as local time.
                long timeStamp = (PickupDate.Value.ToUniversalTime().Ticks - dt.Ticks) / 10000;

                // The anonymous type's member names become the JSON keys exactly as written, and
                // null members such as a missing Id are written as null.
                var bean = new
                {
                    id = Id,
                    pickupDate = timeStamp,
                    clientId = ClientId,
                    pieces = Pieces,
                    weight = Weight,
                    volume = Volume,
                    province = Province,
                    city = City,
                    address = Address,
                    contact = Contact,
                    phone = Phone,
                    pickupName = PickupName,
                    pickupPhone = PickupPhone,
                    licensePlate = LicensePlate,
                    status = Status,
                    memo = Memo,
                };
                string data = JsonConvert.SerializeObject(bean);
                // Sends the JSON with the timeout value 300 * 1000, that is 300000; the result's
                // Status and Message decide what the user sees below.
                Result<int?> result = DataRequest.Post<int?>("/pickup/addOrUpdate", data, 300 * 1000,true);

                // A positive Id means an existing record and gets the update messages; a null or
                // non-positive Id gets the save messages. On success DialogResult true ends the
                // dialog, while on failure it stays open with the server message appended.
                if (Id != null && Id > 0)
                {
                    if (result.Status == "success")
                    {
                        Toast.Show(Core.Proxy.Language.Get("Lang.UpdateSuccess"));
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Core.Proxy.Language.Get("Lang.UpdateFailed") + " " + result.Message);
                    }
                }
                else
                {
                    if (result.Status == "success")
                    {
                        Toast.Show(Core.Proxy.Language.Get("Lang.SaveSuccess"));
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Core.Proxy.Language.Get("Lang.SaveFailed") + " " + result.Message);
                    }
                }
                
            }
            catch (Exception e)
            {
                // Any exception from validation, serialisation or the request is shown as its
                // message, and the dialog stays open.
                MessageBox.Show(e.Message);
            }
        }
    }
}
