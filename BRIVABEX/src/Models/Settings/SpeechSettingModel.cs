/*
 * Holds spoken-prompt settings: a voice, a speed kept between -10 and 10, three prompt groups for
 * check-in, check-out and forwarding, and one exception prompt. Each prompt getter fills an unset
 * backing field on first read. It passes a fixed key to Core.Proxy.Language.Get and keeps the
 * result. The group getters on SpeechSettingModel create their group the same way. Reading
 * therefore changes state: once a getter has run, its field holds the looked-up text and is saved
 * with the settings. Each key is Lang.Speech, then the group name where there is one, then the
 * property name.
 */
using System;

namespace BRIVABEX.Models.Settings
{
    /// <summary>
    /// Spoken prompt settings. The nested prompt groups are created on first read, so saved data
    /// that lacks a group still yields default prompts.
    /// </summary>
    [Serializable]
    public class SpeechSettingModel
    {
        /// <summary>
        /// Stored as given; null or empty is kept and not replaced with a default, unlike the
        /// prompts.
        /// </summary>
        public string Voice { get; set; }

        /// <summary>
        /// Starts at 0, which is already inside the allowed range, so an instance whose Speed was
        /// never set still holds a valid value.
        /// </summary>
        private int _speed;
        /// <summary>
        /// Clamped to the range -10 to 10. For example, 15 is stored as 10 and -12 as -10.
        /// </summary>
        public int Speed
        {
            get
            {
                return _speed;
            }
            set
            {
                // Both bounds are tested in turn on the same value; any value from -10 to 10, such
                // as 0 or 10, passes both tests unchanged.
                if (value < -10) value = -10;
                if (value > 10) value = 10;
                _speed = value;
            }
        }

        /// <summary>
        /// Stays null until the first read or an explicit assignment.
        /// </summary>
        private CheckIn _checkIn;
        /// <summary>
        /// A null section, whether never set or assigned null, is replaced by a fresh instance with
        /// default prompts.
        /// </summary>
        public CheckIn CheckIn
        {
            get
            {
                // The new group is written back to the field, so later reads return the same
                // object. A change such as settings.CheckIn.OrderRequired = text is therefore kept
                // and not lost on a throwaway instance.
                if (_checkIn == null)
                {
                    _checkIn = new CheckIn();
                }

                return _checkIn;
            }
            set
            {
                // Null is accepted here; the getter replaces it on the next read.
                _checkIn = value;
            }
        }

        private CheckOut _checkOut;
        /// <summary>
        /// Created on first read in the same way as CheckIn, and assigning null likewise brings
        /// back a fresh group with default prompts.
        /// </summary>
        public CheckOut CheckOut
        {
            get
            {
                if (_checkOut == null)
                {
                    _checkOut = new CheckOut();
                }

                return _checkOut;
            }
            set
            {
                _checkOut = value;
            }
        }

        private Forward _forward;
        /// <summary>
        /// Created lazily like CheckIn and CheckOut; its prompts read keys under
        /// Lang.Speech.Forward.
        /// </summary>
        public Forward Forward
        {
            get
            {
                if (_forward == null)
                {
                    _forward = new Forward();
                }

                return _forward;
            }
            set
            {
                _forward = value;
            }
        }

        /// <summary>
        /// Null until it is read or set; the language lookup happens only in the getter.
        /// </summary>
        private string _exception;
        /// <summary>
        /// Only null falls back to the language text. An empty or blank string is kept as is,
        /// unlike the CheckIn, CheckOut and Forward prompts.
        /// </summary>
        public string Exception
        {
            get
            {
                // Example: after an empty string is assigned, every later read returns the empty
                // string. After null is assigned, the next read fetches Lang.Speech.Exception
                // again.
                if (_exception == null)
                {
                    // The looked-up text is cached in the field, so a later language change does
                    // not alter a value already read.
                    _exception = Core.Proxy.Language.Get("Lang.Speech.Exception");
                }

                return _exception;
            }
            // Storing null clears the cached text, so the next read picks up the text for whatever
            // language is current at that time.
            set
            {
                _exception = value;
            }
        }
    }

    /// <summary>
    /// Check-in prompts. A null or whitespace prompt falls back to the language entry, so blanking
    /// a prompt restores its default.
    /// </summary>
    [Serializable]
    public class CheckIn
    {
        /// <summary>
        /// Shares its name with CheckOut.OrderRequired but reads a different key, so the two
        /// prompts can differ.
        /// </summary>
        private string _orderRequired;
        public string OrderRequired
        {
            get
            {
                // Example: after OrderRequired = " ", this test sees only whitespace. The field is
                // overwritten with the language text, and the blank value is gone from the
                // settings.
                if (string.IsNullOrWhiteSpace(_orderRequired))
                {
                    // Once filled, the default is stored in the field and serialized with the
                    // settings from then on.
                    _orderRequired = Core.Proxy.Language.Get("Lang.Speech.CheckIn.OrderRequired");
                }
                return _orderRequired;
            }
            set
            {
                // Any string, blank included, is stored as given; the substitution happens only on
                // read, so a set followed by a get can return a different string.
                _orderRequired = value;
            }
        }

        private string _orderProcessed;
        public string OrderProcessed
        {
            get
            {
                // The test runs on every read, so text made blank at any time is refilled, and not
                // only before the first read.
                if (string.IsNullOrWhiteSpace(_orderProcessed))
                {
                    _orderProcessed = Core.Proxy.Language.Get("Lang.Speech.CheckIn.OrderProcessed");
                }
                return _orderProcessed;
            }
            set
            {
                _orderProcessed = value;
            }
        }

        private string _multiplePiecesWarn;
        public string MultiplePiecesWarn
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_multiplePiecesWarn))
                {
                    _multiplePiecesWarn = Core.Proxy.Language.Get("Lang.Speech.CheckIn.MultiplePiecesWarn");
                }
                return _multiplePiecesWarn;
            }
            set
            {
                _multiplePiecesWarn = value;
            }
        }

        private string _inputSuccess;
        public string InputSuccess
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_inputSuccess))
                {
                    _inputSuccess = Core.Proxy.Language.Get("Lang.Speech.CheckIn.InputSuccess");
                }
                return _inputSuccess;
            }
            set
            {
                _inputSuccess = value;
            }
        }

        private string _weightRequired;
        public string WeightRequired
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_weightRequired))
                {
                    _weightRequired = Core.Proxy.Language.Get("Lang.Speech.CheckIn.WeightRequired");
                }
                return _weightRequired;
            }
            set
            {
                _weightRequired = value;
            }
        }

        private string _sizeRequired;
        public string SizeRequired
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_sizeRequired))
                {
                    _sizeRequired = Core.Proxy.Language.Get("Lang.Speech.CheckIn.SizeRequired");
                }
                return _sizeRequired;
            }
            set
            {
                _sizeRequired = value;
            }
        }

        private string _sizeRequiredWarn;
        public string SizeRequiredWarn
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_sizeRequiredWarn))
                {
                    _sizeRequiredWarn = Core.Proxy.Language.Get("Lang.Speech.CheckIn.SizeRequiredWarn");
                }
                return _sizeRequiredWarn;
            }
            set
            {
                _sizeRequiredWarn = value;
            }
        }

        private string _passRequired;
        public string PassRequired
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_passRequired))
                {
                    _passRequired = Core.Proxy.Language.Get("Lang.Speech.CheckIn.PassRequired");
                }
                return _passRequired;
            }
            set
            {
                _passRequired = value;
            }
        }

        private string _weightDeviation;
        public string WeightDeviation
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_weightDeviation))
                {
                    _weightDeviation = Core.Proxy.Language.Get("Lang.Speech.CheckIn.WeightDeviation");
                }
                return _weightDeviation;
            }
            set
            {
                _weightDeviation = value;
            }
        }

        private string _channeStop;
        /// <summary>
        /// The key spells the name the same way, Lang.Speech.CheckIn.ChanneStop. The key is a
        /// literal, so renaming the property does not change which text is fetched.
        /// </summary>
        public string ChanneStop
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_channeStop))
                {
                    _channeStop = Core.Proxy.Language.Get("Lang.Speech.CheckIn.ChanneStop");
                }
                return _channeStop;
            }
            set
            {
                _channeStop = value;
            }
        }
    }

    /// <summary>
    /// Check-out prompts. They follow the same rule: blank or null means the language default.
    /// </summary>
    [Serializable]
    public class CheckOut
    {
        /// <summary>
        /// Uses the same lazy default as CheckIn.OrderRequired, but with its own CheckOut key.
        /// </summary>
        private string _orderRequired;
        public string OrderRequired
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_orderRequired))
                {
                    _orderRequired = Core.Proxy.Language.Get("Lang.Speech.CheckOut.OrderRequired");
                }
                return _orderRequired;
            }
            set
            {
                _orderRequired = value;
            }
        }

        private string _orderProcessed;
        public string OrderProcessed
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_orderProcessed))
                {
                    _orderProcessed = Core.Proxy.Language.Get("Lang.Speech.CheckOut.OrderProcessed");
                }
                return _orderProcessed;
            }
            set
            {
                _orderProcessed = value;
            }
        }

        private string _orderRepeated;
        /// <summary>
        /// OrderRepeated, ServiceReject and MoneyRequired exist only in this group; like the rest,
        /// they fall back to a key under Lang.Speech.CheckOut.
        /// </summary>
        public string OrderRepeated
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_orderRepeated))
                {
                    _orderRepeated = Core.Proxy.Language.Get("Lang.Speech.CheckOut.OrderRepeated");
                }
                return _orderRepeated;
            }
            set
            {
                _orderRepeated = value;
            }
        }

        private string _multiplePiecesWarn;
        public string MultiplePiecesWarn
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_multiplePiecesWarn))
                {
                    _multiplePiecesWarn = Core.Proxy.Language.Get("Lang.Speech.CheckOut.MultiplePiecesWarn");
                }
                return _multiplePiecesWarn;
            }
            set
            {
                _multiplePiecesWarn = value;
            }
        }

        private string _inputSuccess;
        public string InputSuccess
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_inputSuccess))
                {
                    _inputSuccess = Core.Proxy.Language.Get("Lang.Speech.CheckOut.InputSuccess");
                }
                return _inputSuccess;
            }
            set
            {
                _inputSuccess = value;
            }
        }

        private string _serviceReject;
        public string ServiceReject
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_serviceReject))
                {
                    _serviceReject = Core.Proxy.Language.Get("Lang.Speech.CheckOut.ServiceReject");
                }
                return _serviceReject;
            }
            set
            {
                _serviceReject = value;
            }
        }

        private string _moneyRequired;
        public string MoneyRequired
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_moneyRequired))
                {
                    _moneyRequired = Core.Proxy.Language.Get("Lang.Speech.CheckOut.MoneyRequired");
                }
                return _moneyRequired;
            }
            set
            {
                _moneyRequired = value;
            }
        }

        private string _passRequired;
        public string PassRequired
        {
            get
            {
                // Has the same key suffix as CheckIn.PassRequired but sits under CheckOut, so each
                // stage can speak different text.
                if (string.IsNullOrWhiteSpace(_passRequired))
                {
                    _passRequired = Core.Proxy.Language.Get("Lang.Speech.CheckOut.PassRequired");
                }
                return _passRequired;
            }
            set
            {
                _passRequired = value;
            }
        }

    }

    /// <summary>
    /// Forwarding prompts. They follow the same blank-means-default rule as the other groups.
    /// </summary>
    [Serializable]
    public class Forward
    {
        private string _inputSuccess;
        public string InputSuccess
        {
            get
            {
                // InputSuccess is the only prompt name Forward shares with the other groups, and
                // its key here is Lang.Speech.Forward.InputSuccess.
                if (string.IsNullOrWhiteSpace(_inputSuccess))
                {
                    _inputSuccess = Core.Proxy.Language.Get("Lang.Speech.Forward.InputSuccess");
                }
                return _inputSuccess;
            }
            set
            {
                _inputSuccess = value;
            }
        }

        private string _bag;
        public string Bag
        {
            get
            {
                // Uses the same whitespace test as the other groups: a blank Bag prompt is
                // replaced with the text for Lang.Speech.Forward.Bag on the next read and stays
                // filled afterwards.
                if (string.IsNullOrWhiteSpace(_bag))
                {
                    _bag = Core.Proxy.Language.Get("Lang.Speech.Forward.Bag");
                }
                return _bag;
            }
            set
            {
                _bag = value;
            }
        }
    }
}
