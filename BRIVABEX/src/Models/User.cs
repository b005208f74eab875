/*
 * Holds one user's account, profile, contact and audit fields as a bindable model built on
 * Selectable. Every property is a private field plus a setter that stores the value and then calls
 * RaisePropertyChanged with the property's name, so changes reach bound views. Setters notify even
 * when the new value equals the old one. Getters return the field directly, except CreateDate and
 * ModifyDate, which fill an unset value with the current time when read. No setter validates or
 * converts its input.
 */
using System;
using Core;

namespace BRIVABEX.Models
{
        /// <summary>
        /// Bindable user model. Each setter raises change notification, so bound views update when
        /// any field is assigned.
        /// </summary>
        public class User : Selectable
        {
            /// <summary>
            /// Each field backs one property. The nullable ints and dates let null mean not set,
            /// which is distinct from 0 or a real date.
            /// </summary>
            private string _id;
            private string _account;
            private string _password;
            private string _name;
            private int? _organizationId;
            /// <summary>
            /// Backs Roleid. The field's casing differs from the property's, and only the property
            /// name matters to bindings.
            /// </summary>
            private int? _roleId;
            private string _kind;
            private int? _gender;
            /// <summary>
            /// Birthday is kept as plain text, so no date format is checked or enforced here.
            /// </summary>
            private string _birthday;
            private string _phone;
            private string _email;
            private string _departmant;
            private string _createUser;
            /// <summary>
            /// Stays null until the CreateDate getter first runs or the setter is called. Only the
            /// getter turns null into a time.
            /// </summary>
            private DateTime? _createDate;
            private string _modifyUser;
            private DateTime? _modifyDate;
            /// <summary>
            /// Status is a nullable int, and this class gives no meaning to its values.
            /// </summary>
            private int? _status;
            private string _memo;
            private string _qq;
            private string _wechat;
            private string _msn;
            private string _skype;

            public string Id
            {
                get
                {
                    // Getters return the stored value unchanged, so any field never assigned reads
                    // as null, except the two dates.
                    return _id;
                }
                set
                {
                    _id = value;
                    // The notified name must match the property name exactly, or a binding to that
                    // property misses the update.
                    RaisePropertyChanged("Id");
                }
            }

            /// <summary>
            /// Account and Id are separate values, and neither setter checks uniqueness or
            /// emptiness.
            /// </summary>
            public string Account
            {
                get
                {
                    return _account;
                }
                set
                {
                    _account = value;
                    RaisePropertyChanged("Account");
                }
            }

            /// <summary>
            /// The setter stores the value exactly as given, with the same notification as the
            /// other fields.
            /// </summary>
            public string Password
            {
                get
                {
                    return _password;
                }
                set
                {
                    _password = value;
                    RaisePropertyChanged("Password");
                }
            }

            public string Name
            {
                get
                {
                    return _name;
                }
                set
                {
                    _name = value;
                    RaisePropertyChanged("Name");
                }
            }

            /// <summary>
            /// A null OrganizationId means none was assigned. 0 is a distinct value that this class
            /// does not interpret.
            /// </summary>
            public int? OrganizationId
            {
                get
                {
                    return _organizationId;
                }
                set
                {
                    _organizationId = value;
                    RaisePropertyChanged("OrganizationId");
                }
            }

            /// <summary>
            /// The notification string is "Roleid", matching this property's casing. Renaming one
            /// without the other breaks bindings.
            /// </summary>
            public int? Roleid
            {
                get
                {
                    return _roleId;
                }
                set
                {
                    _roleId = value;
                    RaisePropertyChanged("Roleid");
                }
            }

            /// <summary>
            /// Kind is free text, and no set of allowed values is enforced here.
            /// </summary>
            public string Kind
            {
                get
                {
                    return _kind;
                }
                set
                {
                    _kind = value;
                    RaisePropertyChanged("Kind");
                }
            }

            /// <summary>
            /// Gender is stored as a nullable int with no mapping defined in this class.
            /// </summary>
            public int? Gender
            {
                get
                {
                    return _gender;
                }
                set
                {
                    _gender = value;
                    RaisePropertyChanged("Gender");
                }
            }

            public string Birthday
            {
                get
                {
                    return _birthday;
                }
                set
                {
                    _birthday = value;
                    RaisePropertyChanged("Birthday");
                }
            }

            /// <summary>
            /// Phone and Email are stored as given, and no format is checked in this class.
            /// </summary>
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

            public string Email
            {
                get
                {
                    return _email;
                }
                set
                {
                    _email = value;
                    RaisePropertyChanged("Email");
                }
            }

            /// <summary>
            /// Bindings and the change notice use this exact spelling, so both must change
            /// together.
            /// </summary>
            public string Departmant
            {
                get
                {
                    return _departmant;
                }
                set
                {
                    _departmant = value;
                    RaisePropertyChanged("Departmant");
                }
            }

            /// <summary>
            /// CreateUser and ModifyUser are plain strings. Nothing here fills them, unlike the two
            /// date getters that default themselves.
            /// </summary>
            public string CreateUser
            {
                get
                {
                    return _createUser;
                }
                set
                {
                    _createUser = value;
                    RaisePropertyChanged("CreateUser");
                }
            }

            /// <summary>
            /// Reading this property never yields null. An unset date is filled with the current
            /// local time on first read and then kept.
            /// </summary>
            public DateTime? CreateDate
            {
                get
                {
                    // The value is stored without a change notification, so the view sees the
                    // default only through this read, not as an update.
                    if (!_createDate.HasValue) _createDate = DateTime.Now;

                    // Returns the value just filled in, so the first read and all later reads
                    // agree until the setter runs.
                    return _createDate;
                }
                set
                {
                    // Assigning null is allowed, but the next read replaces it with the current
                    // time, so callers never get null back. For example, setting null and then
                    // reading gives DateTime.Now as of that read.
                    _createDate = value;
                    RaisePropertyChanged("CreateDate");
                }
            }

            public string ModifyUser
            {
                get
                {
                    return _modifyUser;
                }
                set
                {
                    _modifyUser = value;
                    RaisePropertyChanged("ModifyUser");
                }
            }

            /// <summary>
            /// Like CreateDate, an unset value becomes the time of the first read, not the time of
            /// the actual modification.
            /// </summary>
            public DateTime? ModifyDate
            {
                get
                {
                    // Once read, the stored value stays fixed. Later reads do not refresh it
                    // unless the setter is called.
                    if (!_modifyDate.HasValue) _modifyDate = DateTime.Now;

                    return _modifyDate;
                }
                set
                {
                    // As with CreateDate, null can be assigned and notified, and the view's next
                    // read after that notification stores and shows the current time.
                    _modifyDate = value;
                    RaisePropertyChanged("ModifyDate");
                }
            }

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

            /// <summary>
            /// Memo is free text, and nothing here limits or trims it.
            /// </summary>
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
            /// Qq, Wechat, Skype and Msn are independent contact handles stored as plain strings,
            /// and any of them may be null.
            /// </summary>
            public string Qq
            {
                get
                {
                    return _qq;
                }
                set
                {
                    _qq = value;
                    RaisePropertyChanged("Qq");
                }
            }

            public string Wechat
            {
                get
                {
                    return _wechat;
                }
                set
                {
                    _wechat = value;
                    RaisePropertyChanged("Wechat");
                }
            }

            public string Skype
            {
                get
                {
                    return _skype;
                }
                set
                {
                    _skype = value;
                    RaisePropertyChanged("Skype");
                }
            }

            /// <summary>
            /// Msn is declared after Skype although its field comes before _skype. The order has no
            /// effect on binding.
            /// </summary>
            public string Msn
            {
                get
                {
                    return _msn;
                }
                set
                {
                    _msn = value;
                    RaisePropertyChanged("Msn");
                }
            }
        }
}
