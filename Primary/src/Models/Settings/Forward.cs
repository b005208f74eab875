/*
 * Texts for forwarding messages; each is taken from its own Lang.Speech.Forward resource key
 * whenever the stored value is null, empty or whitespace, and is then kept in its field.
 */
namespace Primary.Models.Settings
{
    using System;

    [Serializable]
    public class Forward
    {

        /// <summary>
        /// 输入成功
        /// </summary>
        private string _inputSuccess;

        public string InputSuccess
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_inputSuccess))
                {
                    _inputSuccess = Core.Proxy.Language.Get("Lang.Speech.Forward.InputSuccess");
                }
                return _inputSuccess;
            }
            // Setting null or whitespace makes the next read fetch the resource text again.
            set { _inputSuccess = value; }
        }

        private string _bag;

        public string Bag
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_bag))
                {
                    _bag = Core.Proxy.Language.Get("Lang.Speech.Forward.Bag");
                }
                return _bag;
            }
            set { _bag = value; }
        }
    }
}
