/*
 * Serializable set of prompt texts for checkout events, one string per message, named after the
 * Lang.Speech.CheckOut keys. Each getter returns the stored text. When that text is null or
 * whitespace, the getter looks up a default through Language.Get under a fixed key and keeps it in
 * the field. Assigning a blank value therefore restores the default on the next read. After the
 * first read, the instance no longer follows later changes in what Language.Get returns for that
 * key.
 */
using System;
using Core.Proxy;

namespace SYS.Models.Settings {
    [Serializable]
    public class CheckOut {
        #region Variables

        /// <summary>
        /// Backing fields hold either custom text or the cached default; each is null until it is
        /// set or first read.
        /// </summary>
        string _orderRequired;
        string _orderProcessed;
        string _orderRepeated;
        string _multiplePiecesWarn;
        string _inputSuccess;
        string _serviceReject;
        string _moneyRequired;
        string _passRequired;

        #endregion

        #region Properties

        public string OrderRequired {
            get {
                if ( string.IsNullOrWhiteSpace( _orderRequired ) ) { _orderRequired = Language.Get( "Lang.Speech.CheckOut.OrderRequired" ); }
                return _orderRequired;
            }
            // Any value is accepted; a null or whitespace value stays until the next get replaces
            // it.
            set { _orderRequired = value; }
        }

        public string OrderProcessed {
            get {
                if ( string.IsNullOrWhiteSpace( _orderProcessed ) ) { _orderProcessed = Language.Get( "Lang.Speech.CheckOut.OrderProcessed" ); }
                return _orderProcessed;
            }
            set { _orderProcessed = value; }
        }

        public string OrderRepeated {
            get {
                if ( string.IsNullOrWhiteSpace( _orderRepeated ) ) { _orderRepeated = Language.Get( "Lang.Speech.CheckOut.OrderRepeated" ); }
                return _orderRepeated;
            }
            set { _orderRepeated = value; }
        }

        public string MultiplePiecesWarn {
            get {
                if ( string.IsNullOrWhiteSpace( _multiplePiecesWarn ) ) { _multiplePiecesWarn = Language.Get( "Lang.Speech.CheckOut.MultiplePiecesWarn" ); }
                return _multiplePiecesWarn;
            }
            set { _multiplePiecesWarn = value; }
        }

        public string InputSuccess {
            get {
                if ( string.IsNullOrWhiteSpace( _inputSuccess ) ) { _inputSuccess = Language.Get( "Lang.Speech.CheckOut.InputSuccess" ); }
                return _inputSuccess;
            }
            set { _inputSuccess = value; }
        }

        public string ServiceReject {
            get {
                if ( string.IsNullOrWhiteSpace( _serviceReject ) ) { _serviceReject = Language.Get( "Lang.Speech.CheckOut.ServiceReject" ); }
                return _serviceReject;
            }
            set { _serviceReject = value; }
        }

        public string MoneyRequired {
            get {
                if ( string.IsNullOrWhiteSpace( _moneyRequired ) ) { _moneyRequired = Language.Get( "Lang.Speech.CheckOut.MoneyRequired" ); }
                return _moneyRequired;
            }
            // Setting the same text as the default is indistinguishable from the cached default
            // afterwards.
            set { _moneyRequired = value; }
        }

        public string PassRequired {
            get {
                if ( string.IsNullOrWhiteSpace( _passRequired ) ) { _passRequired = Language.Get( "Lang.Speech.CheckOut.PassRequired" ); }
                return _passRequired;
            }
            set { _passRequired = value; }
        }

        #endregion
    }
}
