/*
 * Texts for check-out messages, each defaulting to a language resource. Each property getter
 * returns its stored text; when that text is null, empty or whitespace, it looks up the matching
 * Lang.Speech.CheckOut key through Core.Proxy.Language, stores the result and returns it.
 */
namespace Primary.Models.Settings
{
    using System;

    [Serializable]
    public class CheckOut
    {

        /// <summary>
        /// Stays null until the getter or the setter fills it, so a blank value always falls back
        /// to the resource text.
        /// </summary>
        private string _orderRequired;
        /// <summary>
        /// 请输入运单号
        /// </summary>
        public string OrderRequired
        {
            get
            {
                // After the first read, the looked-up text is kept in the field, so a later
                // language switch does not change it on this instance; setting a blank value
                // brings back the lookup on the next read.
                if (string.IsNullOrWhiteSpace(_orderRequired))
                {
                    _orderRequired = Core.Proxy.Language.Get("Lang.Speech.CheckOut.OrderRequired");
                }
                return _orderRequired;
            }
            // Any value is accepted, including null or whitespace, and the getter replaces such a
            // value with the resource text.
            set { _orderRequired = value; }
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
            set { _orderProcessed = value; }
        }

        private string _orderRepeated;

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
            set { _orderRepeated = value; }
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
            set { _multiplePiecesWarn = value; }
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
            set { _inputSuccess = value; }
        }

        private string _serviceReject;

        public string ServiceReject
        {
            get
            {
                // Same fallback as the other properties; if the resource lookup itself returns a
                // blank value, the lookup is repeated on every read.
                if (string.IsNullOrWhiteSpace(_serviceReject))
                {
                    _serviceReject = Core.Proxy.Language.Get("Lang.Speech.CheckOut.ServiceReject");
                }
                return _serviceReject;
            }
            set { _serviceReject = value; }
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
            set { _moneyRequired = value; }
        }

        private string _passRequired;

        public string PassRequired
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_passRequired))
                {
                    _passRequired = Core.Proxy.Language.Get("Lang.Speech.CheckOut.PassRequired");
                }
                return _passRequired;
            }
            set { _passRequired = value; }
        }
    }
}
