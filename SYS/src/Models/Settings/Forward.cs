/*
 * Uses the same lazy-default pattern as CheckOut for two prompts, filled from the
 * Lang.Speech.Forward keys when the stored text is blank.
 */
using System;
using Core.Proxy;

namespace SYS.Models.Settings {
    [Serializable]
    public class Forward {
        #region Variables

        /// <summary>
        /// Null until assigned or first read; a blank value is replaced by the Language default on
        /// the next get.
        /// </summary>
        string _inputSuccess;
        string _bag;

        #endregion

        #region Properties

        public string InputSuccess {
            get {
                if ( string.IsNullOrWhiteSpace( _inputSuccess ) ) { _inputSuccess = Language.Get( "Lang.Speech.Forward.InputSuccess" ); }
                return _inputSuccess;
            }
            set { _inputSuccess = value; }
        }

        public string Bag {
            get {
                if ( string.IsNullOrWhiteSpace( _bag ) ) { _bag = Language.Get( "Lang.Speech.Forward.Bag" ); }
                return _bag;
            }
            set { _bag = value; }
        }

        #endregion
    }
}
